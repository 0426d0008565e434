using System;
using System.IO.Ports;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace PrismPlugin
{
    /// <summary>
    /// Handle device detection and removal
    /// </summary>
    public class SelmetraPrismDeviceDetector : DeviceDetector<byte>, ISelmetraDeviceDetector
    {
        // Valid device IDs
        private string[] validDeviceIds =  new string[] {
                "123B",
                "124B",
                "125B"
        };

        // The devices have a single unique picture
        private string[] devicePictures = new string[] {
                "/PrismPlugin;component/Images/Prism Front.png",
        };

        // Port settings in order of preference
        private string[] portSettings = new string[]
        {
            ":1200,n,8,1",
            ":38400,n,8,1"
        };

        /// <summary>
        /// Returns a list of device IDs in the correct format to be shown in the FILL dialog
        /// </summary>
        public string[] ValidDevicesFillDevices
        {
            get
            {
                // Returns the field itself, so a caller that changes this array also changes the
                // list ValidDevice checks.
                return validDeviceIds;
            }
        }

        /// <summary>
        /// Gets detecting devices pictures
        /// </summary>
        public string[] DevicePictures
        {
            get
            {
                return devicePictures;
            }

        }

        private ISelmetraDevice selmetraDevice;
        private TORRAFEN_IControlCenter controlCenter;

        protected static ILogger log = Logger.GetLogger(2);

        /// <summary>
        /// Index into portSettings. It starts at 0, so PortSettings uses 1200 baud until
        /// SetPortSettings picks another entry.
        /// </summary>
        private int lastValidPostSettingsID;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelmetraPrismDeviceDetector"/> class.
        /// </summary>
        /// <param name="identification">Identification.</param>
        /// <param name="device">Device.</param>
        /// <param name="controlCenter">Control center.</param>
        public SelmetraPrismDeviceDetector(string identification, ISelmetraDevice device, TORRAFEN_IControlCenter controlCenter) :
            base(identification, device, controlCenter.MessageControl)
        {
            Assert.NotNull(controlCenter, "ControlCenter not specified");

            selmetraDevice = device;
            this.controlCenter = controlCenter;

            // Add event handlers
            DeviceDetectedEvent.Attach(new ParameterEventHandler(OnDeviceDetected));
            NoDeviceDetectedEvent.Attach(new ParameterEventHandler(OnNoDeviceDetected));
            InvalidDeviceDetectedEvent.Attach(new ParameterEventHandler(OnInvalidDeviceDetected));
            MultipleDevicesDetectedEvent.Attach(new ParameterEventHandler(OnMultipleDevicesDetected));
            DeviceDisconnectedEvent.Attach(new ParameterEventHandler(OnDeviceDisconnected));
        }

        /// <summary>
        /// Gets the next detector in the detection chain, if any, or null
        /// </summary>
        /// <value>The next detector or null.</value>
        public ISelmetraDeviceDetector NextDetector { get; set; }

        /// <summary>
        /// Ports are listed again on every call, so ports plugged in after startup are found.
        /// </summary>
        protected override string[] AvailablePorts()
        {
            return SerialPort.GetPortNames();
        }

        protected override string PortSettings(string portID)
        {
            // Joins the port with the selected settings, e.g. "COM3" + ":1200,n,8,1" gives
            // "COM3:1200,n,8,1".
            return portID + portSettings[lastValidPostSettingsID];
        }

        protected override int NumPortSettings()
        {
            // The number of settings to try. Every index passed to SetPortSettings and
            // HandlePortSettingsOnDevice must be below this.
            return portSettings.Length;
        }

        protected override void SetPortSettings(int idx)
        {
            // Stored so that later PortSettings calls use this speed.
            lastValidPostSettingsID = idx;
        }

        protected override void HandlePortSettingsOnDevice(int idx)
        {
            SelmetraPrismDevice device = this.selmetraDevice as SelmetraPrismDevice;
            // Takes the baud rate from the settings string: ":38400,n,8,1" splits at ',' into
            // ":38400", then at ':' into "" and "38400". Each entry must start with ":<baud>," or
            // this throws. The parse runs before the type check, so it throws even for other
            // device types.
            int baudRate = Int32.Parse(portSettings[idx].Split(new char[] { ',' })[0].Split(new char[] { ':' })[1]);
            // The speed is changed only on a SelmetraPrismDevice. Other devices are left as they are.
            if (device != null)
            {
                device.ChangeSpeed(baudRate);
            }
        }

        /// <summary>
        /// Detect device on defined port
        /// </summary>
        /// <returns><c>true</c> if device is detected, <c>false</c> otherwise.</returns>
        protected override bool DetectDevice()
        {
            log.Warning("SelmetraPrismDeviceDetector - Detect start");
            bool success = selmetraDevice.Detect();
            log.Warning("SelmetraPrismDeviceDetector - Detect End : " + (success ? "SUCCEED" : "FAILED"));
            return success;
        }

        /// <summary>
        /// Obtains the device type
        /// </summary>
        /// <returns>The device type.</returns>
        protected override string DeviceType()
        {
            Selmetra.TORRAFEN.SubsystemControl.Classes.SelmetraIdentification identification;
            selmetraDevice.GetIdentification(out identification);
            // A null identification gives an empty model, which is not in validDeviceIds, so
            // ValidDevice rejects it.
            if (identification != null)
                return identification.Model;

            return string.Empty;
        }

        /// <summary>
        /// Checks if the detected device type is valid
        /// </summary>
        /// <returns><c>true</c> if is a valid device, <c>false</c> otherwise.</returns>
        /// <param name="deviceType">Device type.</param>
        protected override bool ValidDevice(string deviceType)
        {
            //Remove SELMETRA prefix before comparing
            deviceType = deviceType.Replace("SELMETRA", string.Empty).Trim();

            // The match is exact and case-sensitive after "SELMETRA" is removed, e.g. "SELMETRA 123B"
            // gives "123B". "Selmetra 123B" is rejected, and a null type throws in Replace.
            return Array.IndexOf(validDeviceIds, deviceType) > -1;
        }

        /// <summary>
        /// Switches the device on
        /// </summary>
        protected override void SwitchDeviceOn()
        {
            selmetraDevice.SwitchOn();
        }

        /// <summary>
        /// Called on device detected, informs the control center of the
        /// successful detection of the device.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Event arguments.</param>
        private void OnDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            log.Info("Prism Device detected!!");
            this.controlCenter.EventControl.TriggerEvent(EventID.DeviceManagementSuccess.ToString(), "DeviceManagementSubsystem", eventArgs);
        }

        /// <summary>
        /// Raises the no device detected event.
        /// If it has a NextDetector, raises that detector event, otherwise informs
        /// that there was no device detected.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Event arguments.</param>
        private void OnNoDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            // With a next detector, DetectImager passes detection on down the chain. Only the last
            // detector reports NoDeviceDetected.
            this.controlCenter.EventControl.TriggerEvent(NextDetector !=
                null ? EventID.DetectImager.ToString() : EventID.NoDeviceDetected.ToString(),
                    "DeviceManagementSubsystem", eventArgs);
        }

        /// <summary>
        /// Raises the invalid device detected event.
        /// If it has a NextDetector, raises that detector, otherwise informs
        /// that there was a detection error
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Event arguments.</param>
        private void OnInvalidDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            // An unsupported model also passes on to the next detector. Only the last one reports
            // DeviceDetectionImpossible.
            this.controlCenter.EventControl.TriggerEvent(NextDetector !=
                null ? EventID.DetectImager.ToString() : EventID.DeviceDetectionImpossible.ToString(), "DeviceManagementSubsystem", eventArgs);
        }

        /// <summary>
        /// Raises the multiple devices detected event.
        /// Informs that there was more than one device connected
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Event arguments.</param>
        private void OnMultipleDevicesDetected(object sender, ParameterEventArgs eventArgs)
        {
            this.controlCenter.EventControl.TriggerEvent(EventID.MultipleDevicesDetected.ToString(), "DeviceManagementSubsystem", eventArgs);
        }

        /// <summary>
        /// Raises the device disconnected event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Event arguments.</param>
        private void OnDeviceDisconnected(object sender, ParameterEventArgs eventArgs)
        {
        }
    }
}
