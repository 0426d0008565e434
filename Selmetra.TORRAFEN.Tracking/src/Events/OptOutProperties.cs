using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// opt-out event properties
    /// </summary>
    internal class OptOutProperties : TrackProperties
    {
    }
}
