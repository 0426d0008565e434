using System;

namespace Selmetra.TORRAFEN.Common
{
    public static class DeviceIdLegacyExtension
    {
        /// <summary>
        /// The HTTP T190 and the Wi-Fi Prism are reached over Wi-Fi, the others over USB.
        /// </summary>
        public static ConnectionType GetConnectionType(this DeviceIdLegacy deviceId)
        {
            switch (deviceId)
            {
                case DeviceIdLegacy.T190:
                case DeviceIdLegacy.SelmetraPrism:
                    return ConnectionType.USB;
                case DeviceIdLegacy.T190Http:
                case DeviceIdLegacy.ID_SELMETRA_PRISM_PLUGIN:
                    return ConnectionType.WiFi;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceId), deviceId, null);
            }
        }

        /// <summary>
        /// Only the HTTP T190 speaks HTTP; the others speak the instruments' command protocol.
        /// </summary>
        public static ProtocolType GetProtocolType(this DeviceIdLegacy deviceId)
        {
            switch (deviceId)
            {
                case DeviceIdLegacy.T190:
                case DeviceIdLegacy.SelmetraPrism:
                case DeviceIdLegacy.ID_SELMETRA_PRISM_PLUGIN:
                    return ProtocolType.Tcpip;
                case DeviceIdLegacy.T190Http:
                    return ProtocolType.Http;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceId), deviceId, null);
            }
        }
    }
}
