using System;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Customization
{
    /// <summary>
    /// Interface for a multimedia timer.
    /// </summary>
    /// <MetaDataID>{61CC878E-0302-48F1-9708-B24BE2849635}</MetaDataID>
    public interface ICustomTimer : IDentifialble, IDisposable
    {
        /// <summary>
        /// Attaches the timer handler to the referenced callbackHandler.
        /// </summary>
        /// <param name="callbackHandler"> The reference to the callback handler method.</param>
        void Attach(ParameterEventHandler callbackHandler);
        /// <summary>
        /// Detaches the timer from the referenced callbackHandler.
        /// </summary>
        /// <param name="callbackHandler"> The reference to the callback handler method.</param>
        void Detach(ParameterEventHandler callbackHandler);
        /// <summary>
        /// Starts the timer with the specifyed timer period.
        /// </summary>
        /// <param name="timerPeriod"> The timer period.</param>
        void Start(long timerPeriod);
        /// <summary>
        /// Suspends the timer.
        /// </summary>
        void Suspend();
        /// <summary>
        /// Resume the timer.
        /// </summary>
        void Resume();
        /// <summary>
        /// Stops the timer.
        /// </summary>
        void Stop();
        /// <summary>
        /// Gets or sets the timer period.
        /// </summary>
        /// <value>
        /// The timer period.
        /// </value>
        int TimerPeriod { get; set; }
    }
}
