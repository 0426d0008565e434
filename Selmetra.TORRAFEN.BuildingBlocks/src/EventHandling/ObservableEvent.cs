using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using System;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Represents an Observable Event.
    /// </summary>
    public class ObservableEvent : IObservableEvent, IDentifialble
    {
        /// <summary>
        /// A sender is not fixed at creation; sender and arguments are stored anew on each notify.
        /// </summary>
        private readonly ParameterEvent internalEvent;

        /// <summary>
        /// Constructor of ObservableEvent.
        /// </summary>
        /// <param name="identification">Name of the Event.</param>
        public ObservableEvent(string identification)
        {
            Assert.NotNullOrEmpty(identification, "Identification not specified");

            // Cleared when an Error or Fatal exception names this event as identifier.
            this.Flawless = true;

            this.internalEvent = new ParameterEvent(identification, null);
        }

        /// <summary>
        /// Returns the name of the Event.
        /// </summary>
        public string Identification { get => this.internalEvent.Identification; }

        /// <summary>
        /// Flawless flag of the Observable Event.
        /// </summary>
        public bool Flawless { get; set; }

        /// <summary>
        /// Returns if the Event has observers.
        /// </summary>
        public bool HasObservers { get => !this.internalEvent.IsEmpty; }

        /// <summary>
        /// Subscribes an Observer.
        /// </summary>
        /// <param name="observer">A delegate of type EventObserver</param>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while subscribing the Observer.
        /// </exception>
        public void Subscribe(IEventObserver observer)
        {
            try
            {
                // Attaches the observer's OnEvent method. A null observer fails here, and the
                // failure is wrapped.
                this.internalEvent.Attach(observer.OnEvent);
            }
            catch (Exception ex)
            {
                throw new SmartException("Subscribe failed", ex, this);
            }
        }

        /// <summary>
        /// UnSubscribes an Observer.
        /// </summary>
        /// <param name="observer">A delegate of type EventObserver</param>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while Un-Subscribing the Observer.
        /// </exception>
        public void UnSubscribe(IEventObserver observer)
        {
            try
            {
                // Removal matches by delegate equality (same target and method), so a freshly
                // built OnEvent delegate finds the attached one.
                this.internalEvent.Detach(observer.OnEvent);
            }
            catch (Exception ex)
            {
                throw new SmartException("UnSubscribe failed", ex, this);
            }
        }

        /// <summary>
        /// Notifies the Observers (triggers the event).
        /// </summary> 
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while Notifying the Observers.
        /// </exception>
        public void NotifyObservers(object sender, ParameterEventArgs eventArgs)
        {
            try
            {
                // Stores sender and arguments on the shared ParameterEvent, then invokes. A null
                // sender fails the assert in Fire.
                this.internalEvent.Fire(sender, eventArgs);
            }
            catch (Exception ex)
            {
                throw new SmartException("NotifyObservers failed", ex, this);
            }
        }
    }
}
