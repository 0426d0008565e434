using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using System;
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Represents an Event Control which manages Events and Observers.
    /// </summary>
    public class EventControl : IDentifialble
    {
        /// <summary>
        /// Keys are event ids with default case-sensitive comparison. A duplicate id makes Add
        /// throw, which reaches the caller as a wrapped SmartException.
        /// </summary>
        private readonly Dictionary<string, ObservableEvent> eventCollection = new Dictionary<string, ObservableEvent>();
        /// <summary>
        /// Observers are keyed by their own id, so several observers can share one event.
        /// </summary>
        private readonly Dictionary<string, IEventObserver> observerCollection = new Dictionary<string, IEventObserver>();

        /// <summary>
        /// Constructor of the Event Control.
        /// </summary>
        /// <param name="identification">Identification of the Event Control.</param>
        public EventControl(string identification)
        {
            this.Identification = identification;
            // Every SmartException raised here passes this control as identifier, so any failed
            // call sets Flawless false.
            this.Flawless = true;
        }

        /// <summary>
        /// Returns the identification of the Event Control.
        /// </summary>
        public string Identification { get; private set; }

        /// <summary>
        /// Flawless flag of the Event Control.
        /// </summary>
        public bool Flawless { get; set; }

        /// <summary>
        /// Read-only property for the event count.
        /// </summary> 
        /// <returns>Number of Events in the Event Control.</returns>
        public int EventCount { get => this.eventCollection.Count; }

        /// <summary>
        /// Read-only property for the observer count.
        /// </summary> 
        /// <returns>Number of Observers in the Event Control.</returns>
        public int ObserverCount { get => this.observerCollection.Count; }

        /// <summary>
        /// Creates and Registers an Event in the Event Control.
        /// </summary>
        /// <param name="eventId">The name of the Event to be added.</param>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while creating and registering the Event.
        /// </exception>
        public void CreateEvent(string eventId)
        {
            // Every failure, including a failed assert, is rethrown as SmartException with the
            // original as inner exception.
            try
            {
                Assert.NotNullOrEmpty(eventId, "EventID not specified");

                this.eventCollection.Add(eventId, new ObservableEvent(eventId));
            }
            catch (Exception ex)
            {
                throw new SmartException("CreateEvent failed", ex, this);
            }
        }

        /// <summary>
        /// Creates and registers an Observer in the Event Control.
        /// </summary>
        /// <param name="observerId">Unique ID of the Observer.</param>
        /// <param name="eventId">The name of the Event.</param>
        /// <param name="eventHandler">The Event Handler delegate of the Event Observer.</param>
        /// <param name="eventDispatcher">Interface of an Event Dispatcher.</param>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while creating and registering the Observers.
        /// </exception>
        public void CreateObserver(string observerId, string eventId, ParameterEventHandler eventHandler, IEventDispatcher eventDispatcher = null)
        {
            try
            {
                Assert.NotNullOrEmpty(observerId, "ObserverID not specified");
                Assert.NotNullOrEmpty(eventId, "EventID not specified");
                Assert.NotNull(eventHandler, "EventHandler not specified");

                // A missing id leaves observableEvent null, and the following assert reports it.
                this.eventCollection.TryGetValue(eventId, out var observableEvent);

                Assert.NotNull(observableEvent, $"Event '{eventId}' not available");

                // A duplicate observerId makes Add throw. A null eventDispatcher is accepted.
                this.observerCollection.Add(observerId, new EventObserver(observerId, observableEvent, eventHandler, eventDispatcher));
            }
            catch (Exception ex)
            {
                throw new SmartException("CreateObserver failed", ex, this);
            }
        }

        /// <summary>
        /// Triggers (fires) an Event.
        /// </summary>
        /// <param name="eventId">The name of the Event.</param>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArguments">Event Arguments.</param>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while Triggering (firing) the Event.
        /// </exception>
        public void TriggerEvent(string eventId, string sender, ParameterEventArgs eventArguments)
        {
            try
            {
                Assert.NotNullOrEmpty(eventId);
                // The sender must be a non-empty string, although the event itself accepts any
                // non-null object.
                Assert.NotNullOrEmpty(sender);

                this.eventCollection.TryGetValue(eventId, out var observableEvent);

                Assert.NotNull(observableEvent, $"Event '{eventId}' not available");

                // Handlers run on the calling thread. A handler exception comes back wrapped in
                // nested SmartExceptions.
                observableEvent?.NotifyObservers(sender, eventArguments);
            }
            catch (Exception ex)
            {
                throw new SmartException("TriggerEvent failed", ex, this);
            }
        }

        /// <summary>
        /// Removes an Event from the Event Control.
        /// </summary>
        /// <param name="eventId">The name of the Event to remove.</param>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while Removing the Event.
        /// </exception>
        public void RemoveEvent(string eventId)
        {
            try
            {
                Assert.NotNullOrEmpty(eventId, "EventID not specified");

                if (!this.eventCollection.TryGetValue(eventId, out var ev))
                {
                    // This exception is caught just below and wrapped again, so the caller sees
                    // "RemoveEvent failed" and both are logged.
                    throw new SmartException($"Event {eventId} not available", this);
                }

                // Observers created for this event stay registered in observerCollection.
                this.eventCollection.Remove(eventId);
            }
            catch (Exception ex)
            {
                throw new SmartException("RemoveEvent failed", ex, this);
            }
        }

        /// <summary>
        /// Removes an Observer from the Event Control.
        /// </summary>
        /// <param name="observerId">The unique name of the Observer to remove.</param>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while Removing the Observer.
        /// </exception>
        public void RemoveObserver(string observerId)
        {
            try
            {
                Assert.NotNullOrEmpty(observerId, "ObserverID not specified");

                if (!this.observerCollection.TryGetValue(observerId, out var observer))
                {
                    throw new SmartException($"Observer not available: {observerId}", this);
                }

                // Only drops the entry; Stop is not called on the observer here.
                this.observerCollection.Remove(observerId);
            }
            catch (Exception ex)
            {
                throw new SmartException("RemoveObserver failed", ex, this);
            }
        }

        /// <summary>
        /// Starts the Observers.
        /// </summary>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while Starting the Observers.
        /// </exception>
        public void StartObservers()
        {
            try
            {
                // Start is called in dictionary order. If one throws, the later ones are not
                // started and the earlier ones are not undone.
                foreach (var observer in this.observerCollection)
                {
                    observer.Value.Start();
                }
            }
            catch (Exception ex)
            {
                throw new SmartException("StartObservers failed", ex, this);
            }
        }

        /// <summary>
        /// Stop the Observers.
        /// </summary>
        /// <exception cref="SmartException">
        /// Thrown when an error occurs while Stopping the Observers.
        /// </exception>
        public void StopObservers()
        {
            try
            {
                // Stop follows the same order. After a throw, the remaining observers are not
                // stopped.
                foreach (var observer in this.observerCollection)
                {
                    observer.Value.Stop();
                }
            }
            catch (Exception ex)
            {
                throw new SmartException("StopObservers failed", ex, this);
            }
        }
    }
}
