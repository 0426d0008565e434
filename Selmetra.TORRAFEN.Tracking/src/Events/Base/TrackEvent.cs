using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.Tracking.Events.Base
{
    /// <summary>
    /// named type to make use generic parameters where needed
    /// </summary>
    /// <typeparam name="TProperties">type with the event properties</typeparam>
    internal class TrackEvent<TProperties> where TProperties : TrackProperties, new()
    {
        /// <summary>
        /// event id
        /// </summary>
        [JsonPropertyName("event")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public EventId Id { get; set; }

        /// <summary>
        /// event properties
        /// </summary>
        [JsonPropertyName("properties")]
        public TProperties Properties { get; set; }
    }
}
