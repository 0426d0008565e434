/*
 * One slot entry of DriveInfoResponse: number, name and raw type string, with Type mapping that
 * string to DriveSlotType.
 */
using System;
using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public class DriveSlotInfo
    {
        [JsonPropertyName("slot")]
        public int Number { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("type")]
        public string TypeEncoded { get; set; }

        [JsonIgnore]
        public DriveSlotType Type
        {
            get
            {
                // The match is exact and case-sensitive. Any other string, null included, throws
                // on every read, and JsonIgnore keeps serialization from calling this getter.
                return TypeEncoded switch
                {
                    "waveform" => DriveSlotType.Waveform,
                    "record" => DriveSlotType.Record,
                    _ => throw new ArgumentException("invalid slot type " + TypeEncoded)
                };
            }
        }
    }

    public enum DriveSlotType
    {
        Waveform = 0,
        Record = 1
    }
}
