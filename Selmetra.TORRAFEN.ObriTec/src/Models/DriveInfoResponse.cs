/*
 * Drive info body: a uuid and slot entries. Entries stays null if the key is missing.
 */
using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public class DriveInfoResponse
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("entries")]
        public DriveSlotInfo[] Entries { get; set; }
    }
}
