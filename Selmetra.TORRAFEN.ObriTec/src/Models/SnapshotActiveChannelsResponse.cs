using System.Text.Json.Serialization;


namespace Selmetra.TORRAFEN.ObriTec.Models
{
    /// <summary>
    /// Maps the "A Active" to "D Active" JSON fields; the property names must keep the spaces.
    /// </summary>
    public class SnapshotActiveChannelsResponse
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("A Active")]//A Active bool
        public bool IsActiveA { get; set; }

        [JsonPropertyName("B Active")]//B Active bool
        public bool IsActiveB { get; set; }

        [JsonPropertyName("C Active")]//C Active bool
        public bool IsActiveC { get; set; }

        [JsonPropertyName("D Active")]//D Active bool
        public bool IsActiveD { get; set; }
    }
}
