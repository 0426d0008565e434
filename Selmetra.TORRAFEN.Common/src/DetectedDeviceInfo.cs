using Newtonsoft.Json;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// What is known about a detected instrument; a snapshot keeps it as JSON in its Instrument column.
    /// </summary>
    public class DetectedDeviceInfo
    {
        /// <summary>
        /// port is null for an instrument not reached through a port (HTTP).
        /// </summary>
        public DetectedDeviceInfo(SelmetraIdentification id, PortSettings port, DeviceIdLegacy deviceIdLegacy)
        {
            Id = id;
            Port = port;
            DeviceIdLegacy = deviceIdLegacy;
        }

        public SelmetraIdentification Id { get; }

        public PortSettings Port { get; }

        public DeviceIdLegacy DeviceIdLegacy { get; }

        /// <summary>
        /// The T190 reached over Wi-Fi (HTTP).
        /// </summary>
        public bool IsT190Series3Wireless()
        {
            return DeviceIdLegacy == DeviceIdLegacy.T190Http;
        }

        /// <summary>
        /// The Prism reached over USB (serial).
        /// </summary>
        public bool IsPrismSerial()
        {
            return DeviceIdLegacy == DeviceIdLegacy.SelmetraPrism;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static DetectedDeviceInfo FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DetectedDeviceInfo>(json);
        }
    }
}
