using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// event properties for save file
    /// </summary>
    internal class SaveFileProperties : TrackProperties
    {
        /// <summary>
        /// file extension or empty if user canceled
        /// </summary>
        [JsonPropertyName("ext")]
        public string Ext { get; set; }

        /// <summary>
        /// number of snapshots saved
        /// </summary>
        [JsonPropertyName("snapshots")]
        public int Snapshots { get; set; }
    }
}
