using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Interface on the thread that handles the events 
    /// </summary>
    public interface IEventControl : IDentifialble
    {
        #region properties
        int EventCount { get; }
        int ObserverCount { get; }
        #endregion

        #region functions
        /// <summary>
        /// Create an event that can be listened by the observers
        /// </summary>
        void CreateEvent(string eventId);
        /// <summary>
        /// Create an observer that listens to an event
        /// </summary>
        void CreateObserver(string observerId, string eventId, ParameterEventHandler eventHandler, IEventDispatcher eventDispatcher = null);
        /// <summary>
        /// Trigger an event
        /// </summary>
        void TriggerEvent(string eventId, string sender, ParameterEventArgs eventArguments);
        /// <summary>
        /// Remove an event
        /// </summary>
        void RemoveEvent(string eventId);
        /// <summary>
        /// Remove an observer
        /// </summary>
        void RemoveObserver(string observerId);
        /// <summary>
        /// Start the observers so they begin receiving triggered events.
        /// </summary>
        void StartObservers();
        /// <summary>
        /// Stop listening
        /// </summary>
        void StopObservers();
        #endregion

    }
}
