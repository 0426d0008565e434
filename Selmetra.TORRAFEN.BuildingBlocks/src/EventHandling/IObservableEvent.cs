using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Definition of an observable event interface.
    /// </summary>
    /// <MetaDataID>{42fd4111-f3f9-4bad-be1d-54dfce4fb295}</MetaDataID>
    public interface IObservableEvent:IDentifialble
    {
        /// <summary>
        /// Gets a value indicating whether [has observers].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [has observers]; otherwise, <c>false</c>.
        /// </value>
        /// <MetaDataID>{9143eb4f-508c-4411-8186-bf5047c2b6d8}</MetaDataID>
        bool HasObservers { get; }
        /// <summary>
        /// Subscribes the passed observer.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <MetaDataID>{311e6291-3fb3-4aee-b3d8-6dad85d65bba}</MetaDataID>
        void Subscribe(IEventObserver observer);
        /// <summary>
        /// Unsubscribes the passed observer.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <MetaDataID>{5827572e-ec06-4c15-b3ca-d39c3ea2209f}</MetaDataID>
        void UnSubscribe(IEventObserver observer);
        /// <summary>
        /// Notifies all the subscribed observers that an event happened.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="ParameterEventArgs"/> instance containing the event data.</param>
        /// <MetaDataID>{1086ec18-4ec1-4a14-bbf0-29dfd2b7ea2a}</MetaDataID>
        void NotifyObservers(object sender, ParameterEventArgs eventArgs);
    }
}
