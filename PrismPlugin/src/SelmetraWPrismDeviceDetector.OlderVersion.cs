using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace PrismPlugin
{
    /// <summary>
    /// This class provides detection of the Selmetra Wireless Prism device.
    /// </summary>
    public class SelmetraWPrismDeviceDetector : DeviceDetector<byte>, ISelmetraDeviceDetector
    {
        /// <summary>
        /// Compared with the model after every "Selmetra" is removed and the ends trimmed; the match
        /// is exact and case-sensitive.
        /// </summary>
        private string[] validDeviceIds = { "123b", "124b", "125b" };

        private string[] devicePictures = { "/PrismPlugin;component/Images/Prism Wifi Front.png" };

        /// <summary>
        /// The only port entry, as address:port; AvailablePorts returns this array unchanged.
        /// </summary>
        private string[] portSettings = { "192.168.80.1:5432" };

        private ISelmetraDevice selmetraDevice;
        private TORRAFEN_IControlCenter controlCenter;

        private int lastValidPostSettingsID;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identification">identification string for this DeviceDetector</param>
        /// <param name="device">device that will be used in this detection routine and must have been added to the device list when the class was initialised</param>
        /// <param name="controlCenter">control center</param>
        public SelmetraWPrismDeviceDetector(string identification, ISelmetraDevice device, TORRAFEN_IControlCenter controlCenter) :
                             base(identification, (IDevice<byte>)device, controlCenter.MessageControl)
        {
            Assert.NotNull(controlCenter, "ControlCenter not specified");

            selmetraDevice = device;
            this.controlCenter = controlCenter;

            // Each detector outcome is forwarded to the control center's event control as a
            // DeviceManagementSubsystem event.
            DeviceDetectedEvent.Attach(OnDeviceDetected);
            NoDeviceDetectedEvent.Attach(OnNoDeviceDetected);
            InvalidDeviceDetectedEvent.Attach(OnInvalidDeviceDetected);
            MultipleDevicesDetectedEvent.Attach(OnMultipleDevicesDetected);
            DeviceDisconnectedEvent.Attach(OnDeviceDisconnected);
        }

        /// <summary>
        /// Implementation of the base abstract functions for the various properties
        /// </summary>

        public string[] ValidDevicesFillDevices
        {
            get { return validDeviceIds; }
        }

        public ISelmetraDeviceDetector NextDetector { get; set; }

        public string[] DevicePictures
        {
            get { return devicePictures; }
        }

        protected override string[] AvailablePorts()
        {
            return portSettings;
        }

        protected override string PortSettings(string portID)
        {
            // portID is not used; the entry picked by the last SetPortSettings call is returned.
            return portSettings[lastValidPostSettingsID];
        }

        protected override int NumPortSettings()
        {
            // One setting per port, matching the single entry in portSettings.
            return 1;
        }

        protected override void SetPortSettings(int idx)
        {
            lastValidPostSettingsID = idx;
        }

        /// <summary>
        /// Change the speed of the currently detected device
        /// </summary>
        /// <param name="idx"></param>
        protected override void HandlePortSettingsOnDevice(int idx)
        {
            // Only a SelmetraPrismDevice takes a speed change; any other device is left as it is.
            var dev = selmetraDevice as SelmetraPrismDevice;
            if (dev != null)
            {
                dev.ChangeSpeed(idx);
            }
        }

        protected override bool DetectDevice()
        {
            return selmetraDevice.Detect();
        }

        protected override string DeviceType()
        {
            SelmetraIdentification selmetraIdentification;

            selmetraDevice.GetIdentification(out selmetraIdentification);

            // With no identification the model is empty, so ValidDevice finds no match.
            return selmetraIdentification != null ? selmetraIdentification.Model : string.Empty;
        }

        protected override bool ValidDevice(string deviceType)
        {
            // For example "Selmetra 124b" becomes "124b".
            deviceType = deviceType.Replace("Selmetra", string.Empty).Trim();

            return Array.IndexOf(validDeviceIds, deviceType) > -1;
        } 

        protected override void SwitchDeviceOn()
        {
            selmetraDevice.SwitchOn();
        }

        // Device detection routine
        private void OnDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            controlCenter.EventControl.TriggerEvent(EventID.Device_Detected.ToString(), "DeviceManagementSubsystem", eventArgs);
        }

        private void OnNoDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            // While a further detector is chained, Detecting_Device is reported; only the last
            // detector reports Devices_NotFound.
            controlCenter.EventControl.TriggerEvent(NextDetector != null ? EventID.Detecting_Device.ToString() : EventID.Devices_NotFound.ToString(), 
                "DeviceManagementSubsystem", eventArgs);
        }

        private void OnInvalidDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            // Same chaining rule as for no device: only the last detector reports Devices_Invalid.
            controlCenter.EventControl.TriggerEvent(NextDetector != null ? EventID.Detecting_Device.ToString() : EventID.Devices_Invalid.ToString(),
                "DeviceManagementSubsystem", eventArgs);            
        }

        private void OnMultipleDevicesDetected(object sender, ParameterEventArgs eventArgs)
        {
            controlCenter.EventControl.TriggerEvent(EventID.Device_MultipleDevices.ToString(), "DeviceManagementSubsystem", eventArgs);
        }

        /// <summary>
        /// A disconnect raises no event here.
        /// </summary>
        private void OnDeviceDisconnected(object sender, ParameterEventArgs eventArgs)
        {
        }
    }
}
