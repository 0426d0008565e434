using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// FFT properties
    /// </summary>
    internal class FftProperties : TrackProperties
    {
        /// <summary>
        /// number of samples
        /// </summary>
        [JsonPropertyName("samples")]
        public long Samples { get; set; }
    }
}
