/*
 * JSON body of the device request. System.Text.Json binds each property to the key in its
 * attribute.
 */
using System.Text.Json.Serialization;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public class DiscoverDeviceResponse
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// This key contains a space, so it binds only through the attribute.
        /// </summary>
        [JsonPropertyName("serial number")]
        public string SerialNumber { get; set; }
    }
}
