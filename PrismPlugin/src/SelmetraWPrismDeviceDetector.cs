/*
 * Supplies the base DeviceDetector with a single network address, through both AvailablePorts and
 * GetPortSettings, and a SetMaxSpeed that does nothing. Connection checks and identification go to
 * the injected ISelmetraDevice. IsSupported accepts an identification only when its ModelNumber is
 * listed in validDeviceIds.
 */
using System;
using System.Collections.Generic;
using Selmetra.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;

namespace PrismPlugin
{
    public class SelmetraWPrismDeviceDetector : DeviceDetector
    {
        /// <summary>
        /// IsSupported compares id.ModelNumber against these with Array.IndexOf, so a match must be
        /// exact and case-sensitive. ValidDevicesFillDevices returns this same array.
        /// </summary>
        private readonly string[] validDeviceIds = new string[] { "123b", "124b", "125b" };
        private readonly ISelmetraDevice selmetraDevice;
        /// <summary>
        /// The only candidate address, used by both AvailablePorts and GetPortSettings, unless the
        /// setting InstrumentWPrismAddress names another (Address).
        /// </summary>
        private const string Port = "192.168.80.1:5432";
        /// <summary>
        /// Re-evaluated on every access, so AvailablePorts and GetPortSettings read the setting
        /// each time. Only a null setting falls back to Port.
        /// </summary>
        private static string Address => Selmetra.TORRAFEN.AppSettings.AppSettings.AppRegistryEntries.InstrumentWPrismAddress ?? Port;

        public string[] ValidDevicesFillDevices
        {
            get { return validDeviceIds; }
        }

        public string DevicePicture
        {
            get
            {
                return "/PrismPlugin;component/Images/PrismWifiFront.png";
            }
        }

        public string DevicePictureSmall
        {
            get
            {
                return "/PrismPlugin;component/Images/PrismSmall.png";
            }
        }

        /// <summary>
        /// The device is handed to the base as IDevice and also kept in selmetraDevice for the
        /// ISelmetraDevice calls below.
        /// </summary>
        public SelmetraWPrismDeviceDetector(string identification, ISelmetraDevice device, TORRAFEN_IControlCenter controlCenter)
            : base(identification, (IDevice)device, controlCenter)
        {
            Assert.NotNull(controlCenter, "ControlCenter not specified");
            selmetraDevice = device;
        }

        public override DeviceDetectorId DetectorId
        {
            get
            {
                return DeviceDetectorId.SelmetraDevice;
            }
        }

        protected override string[] AvailablePorts()
        {
            return new string[] { Address };
        }

        protected override IEnumerable<PortSettings> GetPortSettings(string r)
        {
            // The r argument is ignored. Exactly one PortSettings is yielded, with Address passed
            // as both constructor arguments.
            yield return new PortSettings(Address, Address);
        }

        protected override Selmetra.DeviceDriver.DeviceHandling.SetMaxSpeedResponse SetMaxSpeed(PortSettings currentPortSettings)
        {
            // Always answers NoAction, without reading currentPortSettings.
            return Selmetra.DeviceDriver.DeviceHandling.SetMaxSpeedResponse.NoAction;
        }

        protected override bool IsConnected(bool retry)
        {
            return selmetraDevice.IsConnected(retry);
        }

        protected override bool GetDeviceId(out Selmetra.TORRAFEN.Common.SelmetraIdentification id)
        {
            // A true result from GetIdentification still counts as failure when it leaves id null.
            return selmetraDevice.GetIdentification(out id) && (null != id);
        }

        protected override DeviceIdLegacy GetDeviceIdLegacy()
        {
            return DeviceIdLegacy.ID_SELMETRA_PRISM_PLUGIN;
        }

        protected override bool IsSupported(SelmetraIdentification id)
        {
            // Example: a non-null Model with ModelNumber "124b" gives true, while a null Model
            // gives false even when ModelNumber is listed.
            return (null != id) && (null != id.Model) && Array.IndexOf(validDeviceIds, id.ModelNumber) > -1;
        }
    }
}
