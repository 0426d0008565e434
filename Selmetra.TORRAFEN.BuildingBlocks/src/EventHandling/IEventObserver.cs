using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Defines an interface for an event observer.
    /// </summary>
    /// <MetaDataID>{77d8d161-24e4-4ccf-a4c9-30cd6e68d3ec}</MetaDataID>
    public interface IEventObserver : IDentifialble
    {
        /// <summary>
        /// Perform a start tasks before receiving events.
        /// </summary>
        /// <MetaDataID>{54d21682-c7ef-4de2-bbec-d7e5d16e67bc}</MetaDataID>
        void Start();
       /// <summary>
       /// The event handler to be called when event arrived.
       /// </summary>
       /// <param name="sender">The event sender</param>
       /// <param name="eventArgs">The event arguments.</param>
        /// <MetaDataID>{1ef7e44c-3269-4c77-9f76-2aa7a726e205}</MetaDataID>
        void OnEvent(object sender, ParameterEventArgs eventArgs);
        /// <summary>
        /// Perform a stop tasks when not receiving events anymore.
        /// </summary>
        /// <MetaDataID>{cbfe2a85-9129-4b5b-acf8-9f69a0c23665}</MetaDataID>
        void Stop();
    }
}
