using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Customization
{
    /// <summary>
    /// Interface of a thread loop.
    /// </summary>
    /// <MetaDataID>{97c09f06-ef30-4b4b-96d8-44a8bafc30bd}</MetaDataID>
    public interface IThreadLoop : IDentifialble
    {
        /// <summary>
        /// Start the thread loop and return the thread id.
        /// </summary>
        /// <param name="numberOfExecutions">The number of loop executions. If null
        /// run until stopped.</param>
        int Start(int? numberOfExecutions = null);
        /// <summary>
        /// Stops the thread loop.
        /// </summary>
        void Stop();
        /// <summary>
        /// Suspends the thread loop.
        /// </summary>
        void Suspend();
        /// <summary>
        /// Resumes the thread loop.
        /// </summary>
        void Resume();
    }
}
