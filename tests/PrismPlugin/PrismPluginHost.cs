using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// DeviceManagement and the Prism plug-in (DeviceManagementHost with the Wi-Fi Prism's address, and
    /// the Wi-Fi address at a closed local port, where the HTTP detector finds nothing at once),
    /// each event triggered returning the first watched event that follows it.
    /// </summary>
    internal sealed class PrismPluginHost : DeviceManagementHost
    {
        public PrismPluginHost(DeviceDetectorId preferred, string wprismAddress, params EventID[] watched)
            : base(preferred, "http://127.0.0.1:9", wprismAddress, watched)
        {
        }

        /// <summary>
        /// Triggers the event as the user interface does and returns the first watched event that
        /// follows it, or (null, null) after the timeout.
        /// </summary>
        public (EventID? Id, ParameterEventArgs Args) Trigger(EventID command, int timeoutMs, params object[] parameters)
        {
            base.Trigger(command, parameters);
            return Next(timeoutMs);
        }

        /// <summary>
        /// Connects, then does what the user interface does on DeviceConnectedEvent for a plug-in's
        /// instrument: finds the plug-in by the model number in the plug-in system's DevicesMap, and
        /// (as the plug-in's ActivateDevice does, whose view-model half needs WPF) makes the detected
        /// device DeviceManagement's active one. Returns the detected device's information.
        /// </summary>
        public DetectedDeviceInfo Connect(int timeoutMs, out IPlugin plugin)
        {
            var info = (DetectedDeviceInfo)base.Connect(timeoutMs).Parameters.GetObject(0);
            Assert.True(Plugins.DevicesMap.TryGetValue(info.Id.ModelNumber, out plugin), "no plug-in for " + info.Id.ModelNumber);
            return info;
        }
    }
}
