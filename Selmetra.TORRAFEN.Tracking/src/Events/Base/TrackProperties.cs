using System;
using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Tracking.Events.JsonConverters;

namespace Selmetra.TORRAFEN.Tracking.Events.Base
{
    /// <summary>
    /// base event properties class for all events
    /// </summary>
    internal class TrackProperties
    {
        /// <summary>
        /// user timestamp
        /// </summary>
        [JsonPropertyName("time")]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime Time { get; set; }

        /// <summary>
        /// user id
        /// </summary>
        [JsonPropertyName("distinct_id")]
        public string DistinctId { get; set; }

        /// <summary>
        /// company token
        /// </summary>
        [JsonPropertyName("token")]
        public string Token { get; set; }
    }
}
