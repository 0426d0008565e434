using Selmetra.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;

namespace PrismPlugin
{
    /// <summary>
    /// Specialized device detector for Selmetra Prism SelmetraPrismDevice.
    /// </summary>
    public class SelmetraPrismDeviceDetector : DeviceDetector
    {
        /// <summary>
        /// Gets the collection of valid devices fill devices.
        /// </summary>
        /// <value>
        /// The collection of valid devices fill devices.
        /// </value>
        public string[] ValidDevicesFillDevices
        {
            get
            {
                return validDeviceIds;
            }
        }

        public string DevicePicture
        {
            get
            {
                return "/PrismPlugin;component/Images/PrismFront.png";
            }
        }

        public string DevicePictureSmall
        {
            get
            {
                return "/PrismPlugin;component/Images/PrismSmall.png";
            }
        }
        private readonly ILogger log = Log.ForContext<SelmetraPrismDeviceDetector>();
        private ISelmetraDevice selmetraDevice;
        private const int InitialSpeed = 1200;
        private const int MaxSpeed = 38400;
        /// <summary>
        /// Key under which the hardware IDs are stored and read back through the base class.
        /// </summary>
        private const string PRISM_HW_IDS = "PrismIDs";

        /// <summary>
        /// Bare model numbers that IsSupported accepts once the "SELMETRA" prefix is stripped.
        /// </summary>
        private string[] validDeviceIds = { "123B", "124B", "125B" };

        /// <summary>
        /// Default hardware IDs used to pick ports; the constructor may replace them with the file
        /// contents or merge them with the IDs held by the base class.
        /// </summary>
        private readonly List<string> hardwareIDsList = new List<string>(new string[] { "FTDIBUS\\COMPORT&VID_0403&PID_6001" });

        /// <summary>
        /// Initializes a new instance of the
        ///     <see cref="SelmetraPrismDeviceDetector">
        ///     SelmetraPrismDeviceDetector
        ///     </see>
        ///     class.
        /// </summary>
        /// <param name="identification">The identification.</param>
        /// <param name="device">The device.</param>
        /// <param name="controlCenter">The control center.</param>
        /// <exception cref="ArgumentNullException">Thrown when a provided argument is null:
        ///     <para>
        ///     <paramref name="identification"/>
        ///     </para>
        ///     <para>
        ///     <paramref name="device"/>
        ///     </para>
        ///     <paramref name="controlCenter"/>
        /// </exception>
        public SelmetraPrismDeviceDetector(string identification, ISelmetraDevice device, TORRAFEN_IControlCenter controlCenter)
            : base(identification, device, controlCenter)
        {
            Assert.NotNull(controlCenter, "ControlCenter not specified");
            string filePath = System.AppContext.BaseDirectory + "\\PrismHardwareIDs.txt";

            //  file format:
            //      each line - HW ID

            //Optional: file: HW ID are in file "PrismHardwareIDs.txt"
            // If file is present HW IDs will be replaced with IDs from file
            if (File.Exists(filePath))
            {
                try
                {
                    string[] lines = File.ReadAllLines(filePath);
                    hardwareIDsList = new List<string>(lines);
                    // The file is deleted right after it is read, so its lines are applied by one
                    // construction only. If the delete throws, the list already holds the file
                    // lines but SetHardwareIds is not reached.
                    File.Delete(filePath);
                    // base class set new information of HW IDs and
                    // base class will inform host about change of HW IDs
                    SetHardwareIds(PRISM_HW_IDS, hardwareIDsList);
                }
                catch (Exception ex)
                {
                    log.Warning("Constructor SelmetraPrismDeviceDetector() fnc, error: " + ex.Message);
                }
            }

            // Stored IDs keep their order and come first; local IDs not already stored are
            // appended, and Except also drops repeats among them. Example: stored {A}, local {A,
            // B, B} gives {A, B}. This merged list is not written back.
            List<string> myList = GetHardwareIds(PRISM_HW_IDS);
            if (myList.Count > 0)
            {
                IEnumerable<string> differenceQuery = hardwareIDsList.Except(myList);
                foreach (string s in differenceQuery)
                {
                    myList.Add(s);
                }
                hardwareIDsList = myList;
            }
            else
            {
                //      if no IDs are obtained from "PrismHardwareIDs.txt" file
                // or there is no "PrismHardwareIDs.txt" file
                // or HW ID file are not valid
                // use hard coded IDs
                SetHardwareIds(PRISM_HW_IDS, hardwareIDsList);
            }

            this.selmetraDevice = device;
        }

        /// <summary>
        /// Gets the device identification.
        /// </summary>
        /// <value>
        /// The device identification.
        /// </value>
        public override DeviceDetectorId DetectorId
        {
            get
            {
                return DeviceDetectorId.Prism;
            }
        }


        /// <summary>
        /// Provides a list of all available ports
        /// </summary>
        /// <returns>List of all available ports</returns>
        protected override string[] AvailablePorts()
        {
            List<string> availablePorts = new List<string>();
            ManagementObjectCollection objCol = null;
            string[] portNames;
            try
            {
                // Only PnP entities whose caption contains "(COM" are examined; their HardwareID
                // entries are then matched against the list.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity where Caption like '%(COM%'"))
                {
                    // The searcher can be disposed once Get returns; the collection is disposed
                    // separately on both the success and the failure path.
                    objCol = searcher.Get();
                }

                foreach (ManagementObject dev in objCol)
                {
                    // A null HardwareID makes the loop throw, which ends in the fallback below.
                    portNames = (string[])dev.GetPropertyValue("HardwareID");
                    for (int i = 0; i < portNames.Length; i++)
                    {
                        string portName = portNames[i];
                       
                        foreach (string hwId in hardwareIDsList)
                        {
                            // Exact, case-sensitive match. Each matching pair adds the port, so
                            // one entity matching two listed IDs is added twice.
                            if (hwId.Equals(portName))
                            {
                                string deviceId = (string)dev.GetPropertyValue("DeviceID");
                                if (GetPortName(deviceId, out string port))
                                {
                                    availablePorts.Add(port);
                                }
                            }
                        }
                    }
                }
                objCol.Dispose();    
            }
            catch(Exception ex)
            {
                if (objCol != null)
                {
                    objCol.Dispose();
                }
                log.Warning("Prism: AvailablePorts() fnc: Failed to search COM port depend on HardwareIDs, error: " + ex.Message + "\tWill try to use 'emergency' list of COM ports.");
                // On any failure, every serial port name reported by the system is returned
                // without hardware ID filtering.
                portNames = SerialPort.GetPortNames();
                return portNames;
            }

            log.Debug("Prism: AvailablePorts() fnc, available ports: " + string.Join(", ", availablePorts) + ".");
            return availablePorts.ToArray();
        }

        /// <summary>
        /// Returns a collection of PortSettings which are suitable for communicating with
        /// the overridden DeviceDetector Subclass. PacketSerial Port Protocol is to be used.
        /// </summary>
        /// <param name="portId">Port id.</param>
        /// <returns>Collection of port settings.</returns>
        protected override IEnumerable<PortSettings> GetPortSettings(string portId)
        {
            // Yielded in this order: the initial speed first, then the maximum speed.
            yield return GetPortSetting(portId, InitialSpeed);
            yield return GetPortSetting(portId, MaxSpeed);
        }

        /// <summary>
        /// Gets the port setting.
        /// </summary>
        /// <param name="portId">Port id.</param>
        /// <param name="speed">Speed.</param>
        /// <returns>Port settings.</returns>
        private static PortSettings GetPortSetting(string portId, int speed)
        {
            // Example: port "COM3" at 38400 gives "COM3:38400,n,8,1", meaning no parity, 8 data
            // bits and 1 stop bit.
            return new PortSettings(
                portId,
                string.Format("{0}:{1},n,8,1", portId, speed));
        }

        /// <summary>
        /// Returns true if the device is connected and responding.
        /// </summary>
        /// <param name="retry">Action set retry if fails.</param>
        /// <returns>If success returns true else false.</returns>
        protected override bool IsConnected(bool retry)
        {
            return selmetraDevice != null && selmetraDevice.IsConnected(retry);
        }

        /// <summary>
        /// Returns true if the device Id for the device has been successfully determined.
        /// </summary>
        /// <param name="id">Selmetra identification object.</param>
        /// <returns>If success returns true else false.</returns>
        protected override bool GetDeviceId(out SelmetraIdentification id)
        {
            // Fails when the device call fails or when it yields a null identification.
            return selmetraDevice.GetIdentification(out id) && (id != null);
        }

        /// <summary>
        /// Returns the legacy device ID. Required for backwards compatibilty
        /// </summary>
        /// <returns>Device identification legacy.</returns>
        protected override DeviceIdLegacy GetDeviceIdLegacy()
        {
            return DeviceIdLegacy.SelmetraPrism;
        }

        /// <summary>
        /// Sets the device into maximum speed if the port settings are currently not on maximum speed.
        /// </summary>
        /// <returns>Set max speed response.</returns>
        /// <exception cref="Exception">Failed to set max speed.</exception>
        /// <param name="currentPortSettings">Current port settings.</param>
        protected override SetMaxSpeedResponse SetMaxSpeed(PortSettings currentPortSettings)
        {
            // Only a SelmetraPrismDevice is switched; any other device type gets NoAction.
            if (selmetraDevice is SelmetraPrismDevice prismDevice)
            {
                PortSettings newPortSettings = GetPortSetting(currentPortSettings.Id, MaxSpeed);
                // Full setting strings are compared. At 38400 already, nothing is done; otherwise
                // the device is switched first and the caller must reconnect with the new
                // settings.
                if (currentPortSettings.Settings != newPortSettings.Settings)
                {
                    prismDevice.ChangeSpeed(MaxSpeed);
                    return SetMaxSpeedResponse.Reconnect(newPortSettings);
                }
            }
            return SetMaxSpeedResponse.NoAction;
        }

        /// <summary>
        /// Checks if device is supported.
        /// </summary>
        /// <param name="id">Selmetra identification object.</param>
        /// <returns>If success returns true else false.</returns>
        protected override bool IsSupported(SelmetraIdentification id)
        {
            // A null id or a null model counts as unsupported.
            if (null != id?.Model)
            {
                // Example: "SELMETRA 125B" becomes "125B" and matches. The prefix removal is
                // case-sensitive.
                var modelWithoutPrefix = id.Model.Replace("SELMETRA", string.Empty).Trim();
                return Array.IndexOf(validDeviceIds, modelWithoutPrefix) > -1;
            }
            return false;
        }
    }
}
