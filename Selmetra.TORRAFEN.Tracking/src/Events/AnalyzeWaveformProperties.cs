using Selmetra.TORRAFEN.Tracking.Events.Base;
using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// analyze waveform properties
    /// </summary>
    internal class AnalyzeWaveformProperties : TrackProperties
    {
        /// <summary>
        /// number of snapshots analyzed
        /// </summary>
        [JsonPropertyName("snapshots")]
        public int Snapshots { get; set; }

        /// <summary>
        /// whether the waveform was analyzed from stored file
        /// </summary>
        [JsonPropertyName("isReplay")]
        public bool IsReplay { get; set; }
    }
}
