using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Defines an interface for an event dispatcher. The event dispatcher implements a thread loop, which runs
    /// in a new therad and dispatching the events in it.
    /// </summary>
    /// <MetaDataID>{ac667c43-5769-4fe4-ac43-c50db6ea6007}</MetaDataID>
    public interface IEventDispatcher: IThreadLoop , IDentifialble
    {
        /// <summary>
        /// Adds the passed event to the event queue for dispatching.
        /// </summary>
        /// <param name="theEvent"> The event to be added.</param>
        /// <MetaDataID>{6c7e5544-bc1c-49b0-9dcf-5674eb973c81}</MetaDataID>
        void AddEvent(ParameterEvent theEvent);
        /// <summary>
        /// Gets the number of queued events in the event dispatcher.
        /// </summary>
        /// <value>
        /// The number of queued events.
        /// </value>
        int Count { get; }
    }
}
