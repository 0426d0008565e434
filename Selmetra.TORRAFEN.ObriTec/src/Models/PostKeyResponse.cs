/*
 * JSON body that PostKey reads after a successful POST. The keys contain spaces, so the properties
 * bind only through their attributes.
 */
using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public class PostKeyResponse
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("post key number")]
        public int Number { get; set; }

        [JsonPropertyName("post key name")]
        public string Name { get; set; }

        [JsonPropertyName("post key status")]
        public bool Status { get; set; }
    }
}
