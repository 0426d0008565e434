using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using System.Threading;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Represents an EventDispatcher that dispatches queued events in its own thread.
    /// </summary>
    public class EventDispatcher : ThreadLoop, IEventDispatcher
    {
        /// <summary>
        /// Events queued by AddEvent are fired one per Execute call on the dispatcher's own thread.
        /// </summary>
        private readonly WaitQueue<ParameterEvent> eventQueue = new WaitQueue<ParameterEvent>();

        /// <summary>
        /// Constructor of EventDispatcher.
        /// </summary>
        /// <param name="identification">Event Dispatcher identification.</param>
        /// <param name="messageControl">Interface of a Message Control.</param>
        public EventDispatcher(string identification, IMessageControl messageControl) :
            base(identification, ThreadPriority.Normal, messageControl)
        { }

        /// <summary>
        /// Returns the amount of items in the event queue.
        /// </summary>
        public int Count { get => this.eventQueue.Count; }

        /// <summary>
        /// Adds an event into the queue.
        /// </summary>
        /// <param name="eventToAdd">ParameterEvent to add.</param>
        public void AddEvent(ParameterEvent eventToAdd)
        {
            Assert.NotNull(eventToAdd);

            // Queues the event object itself, so the Sender and Arguments it holds at dispatch
            // time are used, not those at queuing time.
            this.eventQueue.Push(eventToAdd);
        }

        /// <summary>
        /// Implementation of the Execute() method.
        /// </summary>
        /// <returns>0 always.</returns>
        protected override int Execute()
        {
            // Pull is given a limit of 1000. If it returns false, nothing is fired and Execute
            // returns 0.
            if (this.eventQueue.Pull(out var parameterEvent, 1000))
            {
                Assert.NotNull(parameterEvent);

                // An exception from a handler leaves Execute as a SmartException.
                parameterEvent.Fire(); // NOTE: Event is fired in the Event Dispatcher's own thread, which keeps the main thread clean.
            }

            return 0;
        }

        /// <summary>
        /// Overrides the CancelExecute() method.
        /// </summary>
        protected override void CancelExecute()
        {
            this.eventQueue.CancelPull();
        }
    }
}
