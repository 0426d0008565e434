using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// open file properties
    /// </summary>
    internal class OpenFileProperties : TrackProperties
    {
        /// <summary>
        /// file extension
        /// </summary>
        [JsonPropertyName("ext")]
        public string Ext { get; set; }

        /// <summary>
        /// file size in bytes
        /// </summary>
        [JsonPropertyName("size")]
        public long Size { get; set; }

        /// <summary>
        /// number of files multi selected
        /// </summary>
        [JsonPropertyName("multi")]
        public int Multi { get; set; }
    }
}
