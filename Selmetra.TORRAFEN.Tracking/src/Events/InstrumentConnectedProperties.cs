/*
 * Payload of the instrument-connected event, filled by Tracker.OnInstrumentConnected from its
 * arguments. The connection type is written as its enum member name rather than its number.
 */
using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// instument connected properties
    /// </summary>
    internal class InstrumentConnectedProperties : TrackProperties
    {
        [JsonPropertyName("model")]
        public string Model { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonPropertyName("sw")]
        public string SoftwareVersion { get; set; }

        [JsonPropertyName("connection")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ConnectionType Connection { get; set; }
    }
}
