/*
 * Contract for identifiable background workers that can be started, stopped, suspended and
 * resumed.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Customization
{
    public interface ICustomThread : IDentifialble
    {
        void Start();
        void Stop();
        void Suspend();
        void Resume();
    }
}
