using System;
using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// log reading properties
    /// </summary>
    internal class LogReadingProperties : TrackProperties
    {
        /// <summary>
        /// true if end of log got reached
        /// </summary>
        [JsonPropertyName("finished")]
        public bool Finished { get; set; }

        /// <summary>
        /// time span
        /// </summary>
        [JsonPropertyName("span")]
        public long Span { get; set; }
    }
}
