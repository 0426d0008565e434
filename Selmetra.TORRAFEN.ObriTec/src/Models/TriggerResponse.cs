/*
 * Trigger body. Timestamp recomputes a DateTime of unspecified kind from TimestampEncoded, counted
 * in seconds since the Unix epoch.
 */
using System;
using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public class TriggerResponse
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("trigger status")]
        public bool Status { get; set; }

        [JsonPropertyName("trigger timestamp")]
        public int TimestampEncoded { get; set; }

        [JsonIgnore]
        public DateTime Timestamp => TimestampFactory.FromOffset(TimestampEncoded, DateTimeKind.Unspecified);
    }
}
