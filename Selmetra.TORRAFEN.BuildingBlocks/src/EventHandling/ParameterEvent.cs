using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using System;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Represents a Parameter Event.
    /// </summary>
    public class ParameterEvent : IDentifialble
    {
        /// <summary>
        /// Event delegate.
        /// </summary>
        private event ParameterEventHandler TheEvent;

        /// <summary>
        /// Constructor of ParameterEvent.
        /// </summary>
        /// <param name="identification">Name of the Event.</param>
        public ParameterEvent(string identification)
        {
            // This constructor leaves Sender and Arguments null, so a plain Fire() passes nulls to
            // the handlers.
            Assert.NotNullOrEmpty(identification, "Identification not specified");

            this.Identification = identification;
        }

        /// <summary>
        /// Constructor of ParameterEvent.
        /// </summary>
        /// <param name="identification">Name of the Event.</param>
        public ParameterEvent(string identification, object sender, ParameterEventArgs arguments = null)
        {
            Assert.NotNullOrEmpty(identification, "Identification not specified");

            // NOTE: Arguments can be 'null'!

            this.Identification = identification;

            // The sender may be null here, unlike in Fire(sender, arguments).
            this.Sender = sender;
            this.Arguments = arguments;
        }

        /// <summary>
        /// Returns the name of the Event.
        /// </summary>
        public string Identification { get; private set; }

        /// <summary>
        /// Flawless flag of the Parameter Event.
        /// </summary>
        public bool Flawless { get; set; }

        /// <summary>
        /// Returns the Sender.
        /// </summary>
        public object Sender { get; private set; }

        /// <summary>
        /// Returns the Arguments.
        /// </summary>
        public ParameterEventArgs Arguments { get; private set; }

        /// <summary>
        /// Returns the number of subscriptions.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Returns if the Event is empty.
        /// </summary>
        public bool IsEmpty { get => this.TheEvent == null; }

        /// <summary>
        /// Adds a subscription.
        /// </summary>
        /// <param name="eventHandler">ParameterEvent delegate.</param>
        public void Attach(ParameterEventHandler eventHandler)
        {
            Assert.NotNull(eventHandler, "Event handler not specified");

            this.TheEvent += eventHandler;
            // Counts Attach calls. Attaching the same handler twice gives 2, and that handler then
            // runs twice per Fire.
            this.Count++;
        }

        /// <summary>
        /// Removes a subscription.
        /// </summary>
        /// <param name="eventHandler">ParameterEvent delegate.</param>
        public void Detach(ParameterEventHandler eventHandler)
        {
            Assert.NotNull(eventHandler, "Event handler not specified");

            this.TheEvent -= eventHandler;
            // Drops on every Detach call whether or not the handler was attached. IsEmpty reads
            // the delegate, not Count.
            this.Count--;
        }

        /// <summary>
        /// Fires the ParameterEvent with the stored Sender and Arguments.
        /// </summary>
        public void Fire()
        {
            // With no handlers attached, nothing happens and no exception is raised.
            if (this.TheEvent != null)
            {
                try
                {
                    // Handlers run in attach order on the calling thread. The first one that
                    // throws stops the rest.
                    this.TheEvent(this.Sender, this.Arguments);
                }
                catch (Exception ex)
                {
                    throw new SmartException("Fire failed", ex, this);
                }
            }
        }

        /// <summary>
        /// Fires the ParameterEvent.
        /// </summary>
        /// <param name="sender">Object that fires the event.</param>
        /// <param name="arguments">Arguments to pass to the client when firing the event.</param>
        public void Fire(object sender, ParameterEventArgs arguments = null)
        {
            // Sender and Arguments stay stored after this call, so a later Fire() reuses them.
            Assert.NotNull(sender);

            // NOTE: Arguments can be 'null'!

            this.Sender = sender;
            this.Arguments = arguments;

            this.Fire();
        }
    }
}
