/*
 * Finds the serial ports that carry a T190 instrument by matching Windows Plug and Play hardware
 * IDs against a list, and hands connection and identification to the injected device. The
 * constructor builds that list in three steps: the built-in defaults, then an optional one-shot
 * text file in the application directory that replaces them, then the IDs kept in settings under
 * SELMETRA_HW_IDS, merged with the list. AvailablePorts queries WMI for COM-style entities, keeps
 * those whose hardware IDs match, and maps each one to a port name through the base detector. If
 * that query fails, it falls back to every port name the system reports. Each port is then opened
 * at a fixed 19200 baud, 8N1, and the speed is never raised.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.IO.Ports;
using System.Management;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using TORRAFEN_IControlCenter = Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common.TORRAFEN_IControlCenter;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    public class T190Detector : DeviceDetector
    {
        private readonly ILogger log =
            Selmetra.TORRAFEN.Logger.Log.ForContext<T190Detector>();

        private readonly ISelmetraDevice selmetraDevice;

        /// <summary>
        /// Default ID table. The file read below can replace it, and the constructor then extends
        /// or stores it through the settings.
        /// </summary>
        private readonly List<string> selmetraHardwareIds =
            new List<string> { @"USB\VID_0F7E&PID_9022&MI_02",
                               @"USB\VID_1D6B&PID_0104&MI_02",
                               @"FTDIBUS\COMPORT&VID_0F7E&PID_9006" };

        /// <summary>
        /// Settings key that the base class GetHardwareIds and SetHardwareIds use to store this
        /// detector's ID list.
        /// </summary>
        private const string SELMETRA_HW_IDS = "SelmetraIDs";

        // Constructor
        public T190Detector(ISelmetraDevice device,
                                 TORRAFEN_IControlCenter controlCenter)
          : base("T190Detector", device, controlCenter)
        {
            Assert.NotNull(controlCenter, "ControlCenter not specified");

            var fileName = AppContext.BaseDirectory + @"\SelmetraHardwareIDs.txt";
            if (File.Exists(fileName))
            {
                try
                {
                    // Each line of the file becomes one ID. The file is deleted once it has been
                    // read, so it is applied only once, and its list is persisted to settings
                    // right away.
                    var selmetraHdwIds = File.ReadAllLines(fileName);
                    selmetraHardwareIds = new List<string>(selmetraHdwIds);
                    File.Delete(fileName);
                    // Writing before the GetHardwareIds call below means the merge step sees the
                    // file's IDs as the stored list.
                    SetHardwareIds(SELMETRA_HW_IDS, selmetraHardwareIds);
                }
                catch (Exception excp)
                {
                    log.Warning("Constructor T190Detector() fnc, error: " +
                                     excp.Message);
                }
            }

            // Stored IDs come first and any missing defaults are appended. For example, defaults
            // {A,B,C} and stored {A,D} give {A,D,B,C}. The merged list is used in memory only and
            // is not written back here.
            List<string> settingsHwIds = GetHardwareIds(SELMETRA_HW_IDS);
            if (settingsHwIds.Count > 0)
            {
                // add default (locally stored) ids missing in the stored settings
                foreach (var id in selmetraHardwareIds.Except(settingsHwIds))
                {
                    settingsHwIds.Add(id);
                }
                selmetraHardwareIds = settingsHwIds;
            }
            else
             { // no hardware ids stored yet, store the default table
                SetHardwareIds(SELMETRA_HW_IDS, selmetraHardwareIds);
            }

            selmetraDevice = device;
            return;
        }

        //local helper method
        private bool GetPortName(ManagementBaseObject device, out string portName)
        {
            // Query comports for all Selmetra devices by DeviceID name
            string deviceId = (string)device.GetPropertyValue("DeviceID");

            //get the base device detector class to do the job
            return base.GetPortName(deviceId, out portName);
        }


        /// <summary>
        /// Contains on the string array is an exact match, so a device's HardwareID entry must
        /// equal a listed ID character for character. If the property is null, Enumerable.Contains
        /// throws, and AvailablePorts catches that and falls back to all ports.
        /// </summary>
        private bool IsSelmetraDevice(ManagementBaseObject device)
        {
            // Query hardware IDs to identify Selmetra device type
            string[] ids = (string[])device.GetPropertyValue("HardwareID");

            return selmetraHardwareIds.Any(e => ids.Contains(e));
        }
        //end of helper methods


        public override DeviceDetectorId DetectorId
        {
            get { return DeviceDetectorId.Hybrid; }
        }

        protected override string[] AvailablePorts()
        {
            string PortsTrace(IEnumerable<string> ef) { return string.Join(" ", ef); }

            // Read before the WMI query so the list is available both for the fallback return and
            // for the log messages.
            var allPorts = SerialPort.GetPortNames();

            try
            {
                var ports = new List<string>();
                // In the WQL LIKE clause, % is a wildcard, so this selects every PnP entity whose
                // caption contains "(COM" anywhere.
                using (ManagementObjectSearcher searcher =
                       new ManagementObjectSearcher(
                               "SELECT * FROM Win32_PnPEntity where Caption like '%(COM%'"))
                {
                    using (ManagementObjectCollection objs = searcher.Get())
                    {
                        foreach (ManagementBaseObject device in objs)
                        {
                            if (IsSelmetraDevice(device) && GetPortName(device, out var portName))
                            {
                                ports.Add(portName);
                            }
                        }
                    }
                }

                // When some devices match, the ports with no match are listed as the set
                // difference of allPorts minus ports.
                log.Debug(ports.Count == 0
                          ? $"no selmetra devices found on ports {PortsTrace(allPorts)}"
                          : $"selmetra devices found on ports {PortsTrace(ports)}, not on {PortsTrace(allPorts.Where(e => !ports.Contains(e)))}");
                // No match gives an empty array, not the fallback. The full port list is returned
                // only when the detection throws.
                return ports.ToArray();
            }
            catch (Exception excp)
            {
                log.Warning(excp,
                            $"hardware ID detection failed, use ports {PortsTrace(allPorts)}");
                return allPorts;
            }
        }

        protected override SetMaxSpeedResponse SetMaxSpeed(PortSettings currentPortSettings)
        {
            // not supported, keep as is
            return SetMaxSpeedResponse.NoAction;
        }

        /// <summary>
        /// Yields a single setting. For portId "COM3" the string is "COM3:19200,n,8,1".
        /// </summary>
        protected override IEnumerable<PortSettings> GetPortSettings(string portId)
        {
            // USB-COM @ 19200 bps
            yield return (new PortSettings(portId, $"{portId}:19200,n,8,1"));
        }

        protected override bool IsConnected(bool retry)
        {
            log.Debug("IsConnected started");

            bool result = selmetraDevice.IsConnected(retry);

            log.Debug($"IsConnected finished with {result}");

            return result;
        }

        protected override bool GetDeviceId(out SelmetraIdentification id)
        {
            // An identification call that reports success but leaves id null still counts as
            // failure.
            return selmetraDevice.GetIdentification(out id) && id != null;
        }

        protected override DeviceIdLegacy GetDeviceIdLegacy()
        {
            return DeviceIdLegacy.T190;
        }

        protected override bool IsSupported(SelmetraIdentification id)
        {
            // The out value of IsT190 is discarded; only the yes/no answer decides support.
            return id.IsT190(out _);
        }
    }
}
