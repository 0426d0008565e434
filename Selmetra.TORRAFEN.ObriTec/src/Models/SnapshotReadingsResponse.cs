using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    /// <summary>
    /// Up to four readings, each split into flat value, channel, characteristic and unit fields
    /// rather than an array.
    /// </summary>
    public class SnapshotReadingsResponse
    {
        [JsonPropertyName("uuid")]//UUID string
        public string Uuid { get; set; }

        /// <summary>
        /// A missing value deserializes as 0, which cannot be told apart from a real zero reading.
        /// </summary>
        [JsonPropertyName("reading 1 value")]//Reading 1 value float
        public float Value1 { get; set; }

        [JsonPropertyName("reading 1 channel")]//Reading 1 channel string
        public string Channel1 { get; set; }

        [JsonPropertyName("reading 1 characteristic")]//Reading 1 characteristic string
        public string Characteristic1 { get; set; }

        [JsonPropertyName("reading 1 unit")]//Reading 1 unit string
        public string Unit1 { get; set; }

        [JsonPropertyName("reading 2 value")]//Reading 2 value float
        public float Value2 { get; set; }

        [JsonPropertyName("reading 2 channel")]//Reading 2 channel string
        public string Channel2 { get; set; }

        [JsonPropertyName("reading 2 characteristic")]//Reading 2 characteristic string
        public string Characteristic2 { get; set; }

        [JsonPropertyName("reading 2 unit")]//Reading 2 unit string
        public string Unit2 { get; set; }

        [JsonPropertyName("reading 3 value")]//Reading 3 value float
        public float Value3 { get; set; }

        [JsonPropertyName("reading 3 channel")]//Reading 3 channel string
        public string Channel3 { get; set; }

        [JsonPropertyName("reading 3 characteristic")]//Reading 3 characteristic string
        public string Characteristic3 { get; set; }

        [JsonPropertyName("reading 3 unit")]//Reading 3 unit string
        public string Unit3 { get; set; }

        [JsonPropertyName("reading 4 value")]//Reading 4 value float
        public float Value4 { get; set; }

        [JsonPropertyName("reading 4 channel")]//Reading 4 channel string
        public string Channel4 { get; set; }

        [JsonPropertyName("reading 4 characteristic")]//Reading 4 characteristic string
        public string Characteristic4 { get; set; }

        [JsonPropertyName("reading 4 unit")]//Reading 4 unit string 
        public string Unit4 { get; set; }
    }
}
