/*
 * Snapshot time body. Timestamp converts TimestampEncoded seconds since the Unix epoch on each
 * read, so for example 60 gives one minute past the epoch.
 */
using System;
using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public class SnapshotTimeResponse
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("timestamp")]
        public int TimestampEncoded { get; set; }

        [JsonIgnore]
        public DateTime Timestamp => TimestampFactory.FromOffset(TimestampEncoded, DateTimeKind.Unspecified);
    }
}
