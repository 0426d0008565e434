using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// app close properties
    /// </summary>
    internal class AppCloseProperties : TrackProperties
    {
        /// <summary>
        /// uptime in second
        /// </summary>
        [JsonPropertyName("uptime")]
        public long Uptime { get; set; }
    }
}
