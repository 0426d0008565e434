using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// remote control properties
    /// </summary>
    internal class RemoteControlProperties : TrackProperties
    {
    }
}
