using System.Drawing.Printing;
using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// print tracking
    /// </summary>
    internal class PrintProperties : TrackProperties
    {
        /// <summary>
        /// type of printout
        /// </summary>
        [JsonPropertyName("type")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PrintType Type { get; set; }

        /// <summary>
        /// paper size
        /// </summary>
        [JsonPropertyName("paper")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public PaperKind Paper { get; set; }

        /// <summary>
        /// number of pages
        /// </summary>
        [JsonPropertyName("pages")]
        public int Pages { get; set; }
    }
}
