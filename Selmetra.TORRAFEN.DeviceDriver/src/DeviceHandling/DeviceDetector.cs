/*
 * Base for detectors that run a device scan on a ThreadLoop thread and report what they find. The
 * constructor requires a device with a port. Start clears the cancel flag and starts the loop,
 * whose Execute runs ScanForDevice, and CancelExecute sets that flag and cancels the device's
 * pending command. Subclasses supply the port list, per-port settings, id queries, support check
 * and speed change. Registry access for hardware ids and port names goes through the app registry
 * entries captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Selmetra.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;

namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    public abstract partial class DeviceDetector : ThreadLoop, IDeviceDetector
    {

        private readonly IDevice device;

        private readonly TORRAFEN_IControlCenter controlCenter;

        public DeviceIdLegacy? DeviceId => device?.IdentificationEnum;

        /// <summary>
        /// Volatile because CancelExecute writes it while the scan loop reads it; only Start resets
        /// it to false.
        /// </summary>
        private volatile bool cancelExecute = false;

        public abstract DeviceDetectorId DetectorId { get; }

        private readonly AppRegistryEntries registrySettings;

        protected DeviceDetector(string identification, IDevice device, TORRAFEN_IControlCenter controlCenter)
            : base(identification, ThreadPriority.Normal, controlCenter.MessageControl)
        {
            // Also throws when device itself is null, so later code dereferences device without
            // further checks.
            if (device?.Port == null)
            {
                throw new ArgumentException("device or port not specified");
            }

            this.device = device;
            this.controlCenter = controlCenter;
            registrySettings = AppSettings.AppSettings.AppRegistryEntries;
        }

        /// <summary>
        /// Stops the loop first, then closes the port before stopping the device, the opposite
        /// order to the one OpenPort uses.
        /// </summary>
        public void Disconnect()
        {
            Stop();
            device.Port.Close();
            device.Stop();
        }

        bool IDeviceDetector.IsRunning => State != ThreadLoopState.Idle;

        protected override int Execute()
        {
            return ScanForDevice();
        }

        /// <summary>
        /// Setting the flag ends the scan at its next candidate, and cancelling the device command
        /// interrupts a query already in progress.
        /// </summary>
        protected override void CancelExecute()
        {
            cancelExecute = true;
            device.CancelCommand();
        }

        protected List<string> GetHardwareIds(string hwIdKeyName)
        {
            return registrySettings.GetHardwareIds(hwIdKeyName);
        }

        protected void SetHardwareIds(string hwIdKeyName, List<string> strings)
        {
            registrySettings.SetHardwareIds(hwIdKeyName, strings);
        }

        /// <summary>
        /// The base loop's suspend, resume and counted start are hidden here and throw, leaving
        /// Start and Stop as the only controls.
        /// </summary>
        [Obsolete]
        public new void Suspend()
        {
            throw new ForbiddenException("use only start/stop");
        }

        [Obsolete]
        public new void Resume()
        {
            throw new ForbiddenException("use only start/stop");
        }

        [Obsolete]
        public new int Start(int? c)
        {
            throw new ForbiddenException("use only start/stop");
        }

        /// <summary>
        /// Clearing the flag first keeps a cancel from an earlier run from ending the new scan at
        /// its first candidate.
        /// </summary>
        public new int Start()
        {
            cancelExecute = false;
            return base.Start(1);
        }

        protected abstract string[] AvailablePorts();

        protected abstract SetMaxSpeedResponse SetMaxSpeed(PortSettings currentPortSettings);

        protected abstract IEnumerable<PortSettings> GetPortSettings(string portId);

        protected abstract bool IsConnected(bool retry);

        protected abstract bool GetDeviceId(out SelmetraIdentification id);

        protected abstract DeviceIdLegacy GetDeviceIdLegacy();

        protected abstract bool IsSupported(SelmetraIdentification id);

        /// <summary>
        /// portName is null whenever false is returned, both for an unknown device id and when the
        /// registry read throws.
        /// </summary>
        protected bool GetPortName(string deviceId, out string portName)
        {
            try
            {
                portName = registrySettings.GetPortNameFromCurrentControlSet(deviceId);

                if (portName == null)
                {
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                Logger.Debug($"GetPortName() fnc: Exception message '{exception.Message}'");
                portName = null;
                return false;
            }
        }
    }
}
