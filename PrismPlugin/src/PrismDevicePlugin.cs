/*
 * Connects two instruments to the device management subsystem: one attached to the port id
 * SelmetraPort and one on a socket port. It keeps a device, detector and repeater object for each.
 * The expected order is that DmControl is set first, then InjectDeviceCompomentsContainer
 * registers both devices and builds their detectors and repeaters. After that, Devices and
 * DevicesW hand out the detectors' device names, and ActivateDevice later picks the active device
 * from a device type string. ActivateDevice, DeactivateDevice and InjectViewModel write capability
 * flags and device images into the static view models through ViewModelLocator. For the socket
 * instrument, an FTP listing decides whether recordings can be downloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceManagement;
using Selmetra.TORRAFEN.DeviceManagement.Components;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using System.Diagnostics.CodeAnalysis;

namespace PrismPlugin
{
    class PrismDevicePlugin : IPlugin
    {
        /// <summary>
        /// These fields stay null until InjectDeviceCompomentsContainer runs. Each device field is
        /// an as-cast of the registered instance, so it also stays null if the registry returns
        /// another type.
        /// </summary>
        private SelmetraPrismDevice device = null;
        private SelmetraPrismDeviceDetector detector = null;
        private SelmetraPrismDeviceRepeater repeater = null;

        private SelmetraWPrismDevice deviceW = null;
        private SelmetraWPrismDeviceDetector detectorW = null;
        private SelmetraWPrismDeviceRepeater repeaterW = null;

        private DM_ComponentContainer dmContainer;

        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId = "0#", Justification = "The name identifies specific device.")]
        public PrismDevicePlugin()
        {
            this.DmControl = null;
        }

        /// <summary>
        /// Set from outside after construction. ActivateDevice, DeactivateDevice and
        /// InjectViewModel dereference it, so it must be assigned before any of them is called.
        /// </summary>
        public DM_Control DmControl { get; set; }

        /// <summary>
        /// Always throws NotSupportedException, as Destroy and Dispose below do; setup happens
        /// through InjectDeviceCompomentsContainer instead.
        /// </summary>
        public bool Initialize()
        {
            throw new System.NotSupportedException();
        }

        public bool Destroy()
        {
            throw new System.NotSupportedException();
        }

        public bool Dispose()
        {
            throw new System.NotSupportedException();
        }


        public void InjectSubsystem(string subsystemID)
        {

        }

        /// <summary>
        /// This method is called once in a while, to inject connectivity specific settings into an existing
        /// device management sub system. This is only called when the corresponding plugin is active.
        /// </summary>
        /// <param name="container">The engine device management sub system.</param>
        public void InjectDeviceCompomentsContainer(DM_ComponentContainer container)
        {
            // Both key locations are built here and only read later by InjectViewModel, which
            // hands one of them to the remote control view model depending on the active device.
            keyLocation = new SelmetraPrismKeyLocation("SelmetraPrism");
            keyLocationW = new SelmetraWPrismKeyLocation("SelmetraWPrism");

            //adding ports
            string devicePortId = "SelmetraPort";
            // The serial device is registered under its DeviceId key and attached to
            // devicePortId.
            container.DeviceConfiguration.AddDevice(DeviceId.SelmetraPrismDevice, new SelmetraPrismDevice(container.DataCollector, new SelmetraPrismProtocol("SelmetraPrismProtocol"), container.ControlCenter));
            container.DeviceConfiguration.Attach(DeviceId.SelmetraPrismDevice, devicePortId);

            // The device is read back from the configuration, so the detector and repeater work on
            // the registered instance. If it is not a SelmetraPrismDevice, the as cast leaves device
            // null.
            ISelmetraDevice tmpDevice = container.DeviceConfiguration.GetDevice(DeviceId.SelmetraPrismDevice) as ISelmetraDevice;
            device = tmpDevice as SelmetraPrismDevice;
            // The detector wraps tmpDevice, the object GetDevice returned for this DeviceId,
            // rather than the instance passed to AddDevice.
            detector = new SelmetraPrismDeviceDetector("SelmetraPrismDeviceDetector", tmpDevice, container.ControlCenter);
            //add detector not active
            container.AddDeviceDetector(detector);

            // The repeater is wired in both directions: the device holds it through
            // tmpDevice.Repeater, and the container holds it through AddDeviceRepeater.
            repeater = new SelmetraPrismDeviceRepeater(container.DeviceConfiguration.GetDevice(DeviceId.SelmetraPrismDevice) as ISelmetraDevice, container.ControlCenter.EventControl);
            tmpDevice.Repeater = repeater;
            container.AddDeviceRepeater(repeater);

            // The socket port is registered under socketPortId here, before Attach links the W
            // device to that id. The serial port id used above is not added in this method.
            string socketPortId = "SelmetraSocketPort";
            container.DeviceConfiguration.AddPort(socketPortId, new SocketPort("Not yet specified"));
            container.DeviceConfiguration.AddDevice(DeviceId.SelmetraPrismDeviceW, new SelmetraWPrismDevice(container.DataCollector, new SelmetraWPrismProtocol("SelmetraWPrismProtocol"), container.ControlCenter));
            container.DeviceConfiguration.Attach(DeviceId.SelmetraPrismDeviceW, socketPortId);

            // Same pattern as the serial device: read back, as-cast to the concrete W type, wrap
            // in a detector and a repeater, and register both.
            ISelmetraDevice tmpDeviceW = container.DeviceConfiguration.GetDevice(DeviceId.SelmetraPrismDeviceW) as ISelmetraDevice;
            deviceW = tmpDeviceW as SelmetraWPrismDevice;
            detectorW = new SelmetraWPrismDeviceDetector("SelmetraWPrismDeviceDetector", tmpDeviceW, container.ControlCenter);
            //add detector not active
            container.AddDeviceDetector(detectorW);

            repeaterW = new SelmetraWPrismDeviceRepeater(container.DeviceConfiguration.GetDevice(DeviceId.SelmetraPrismDeviceW) as ISelmetraDevice, container.ControlCenter.EventControl);
            tmpDeviceW.Repeater = repeaterW;
            container.AddDeviceRepeater(repeaterW);
            dmContainer = container;
        }

        /// <summary>
        /// This method gets called when this plugin has been activated to a specific device type.
        /// </summary>
        /// <param name="devType">The type of the device (that activated this plugin).</param>
        public void ActivateDevice(string devType)
        {
            // default settings and capabilities
            ViewModelLocator.MenuStatic.InstrumentCanDownloadSaved = false;
            // Every capability flag is reset to false first, so a flag set by an earlier
            // activation does not carry over. Only the FTP check below can turn recordings back
            // on.
            ViewModelLocator.MenuStatic.InstrumentCanDownloadRecordings = false;
            ViewModelLocator.MenuStatic.InstrumentCanDownloadYorktownReport = false;
            ViewModelLocator.MenuStatic.InstrumentCanSaveReference = false;
            ViewModelLocator.MenuStatic.InstrumentCanUseRemoteControl = false;
            ViewModelLocator.MenuStatic.InstrumentCanDownloadReplay = false;
            ViewModelLocator.DialogStatic.SelectSnapshot = "SelectSnapshotPrism";

            // An exact, case-sensitive match on "Selmetra 125b" selects the socket device. Any
            // other string, including null, falls to the else branch and selects the serial
            // device.
            if (devType == "Selmetra 125b")
            {
                //detect active device
                DmControl.ActiveDeviceId = DeviceId.SelmetraPrismDeviceW;
                //set active device for GUI elements
                ViewModelLocator.ConnectedDevice = deviceW as ISelmetraDevice;

                //check if file download is possible
                string cplVersion = deviceW.GetDownloadInterface();

                // GetDownloadInterface is called outside both try blocks, so an exception from it
                // leaves ActivateDevice. A null result simply keeps recordings disabled.
                if (cplVersion != null)
                {
                    try
                    {
                        log.Info("WPrism activate. Going check if we can download recordings");

                        if (cplVersion.Contains("ftp://"))
                        {
                            string[] cplParts = cplVersion.Split(';');
                            // The text must split on ';' into exactly five parts, used as host,
                            // directory, filter, user name and password. Four separators give five
                            // parts and pass; three or five separators skip the check without
                            // logging.
                            if (cplParts.Length == 5)
                            {
                                // Only parts 0 to 2 are logged, so the user name and password in
                                // parts 3 and 4 stay out of the log.
                                log.Info(string.Join(";", cplParts, 0, 3));

                                Selmetra.FTP.SimpleFTPClient client = new Selmetra.FTP.SimpleFTPClient
                                {
                                    Host = cplParts[0],
                                    Filter = cplParts[2],
                                    Username = cplParts[3],
                                    Password = cplParts[4]
                                };

                                log.Debug("WPrism - trying retrieve files list " + cplParts[1]);
                                // Any exception from ChangeDirectory or ListDirectory is caught
                                // here and logged at debug level, and recordings stay disabled
                                // from the reset above.
                                try
                                {
                                    //throws exception when wrong ftpLogin or ftpPassword
                                    client.ChangeDirectory(cplParts[1]);
                                    //throws exception if no file found
                                    List<Selmetra.FTP.FtpDirectoryEntry> entries = client.ListDirectory(false);

                                    // Only a null list is rejected, so an empty list still enables
                                    // recordings.
                                    if (entries != null)
                                    {
                                        log.Debug("WPrism - ftp client returned list with " + entries.Count + " files");
                                        ViewModelLocator.MenuStatic.InstrumentCanDownloadRecordings = true;
                                        log.Debug("WPrism - download recordings is enabled");
                                    }
                                    else
                                    {
                                        log.Debug("WPrism - ftp client returned null files list without any exception");
                                    }
                                }
                                catch (Exception e)
                                {
                                    log.Debug("WPrism - Prism activate device Selmetra 125b. Error when trying download files from ftp server. Recordings are disabled. Error was " + e.Message);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // This handler catches failures outside the listing calls, such as
                        // building the client from the parts, with the same result: recordings
                        // stay disabled.
                        log.Debug("WPrism - Error when trying download files from ftp server. Recordings are disabled. Error was " + e.Message);
                    }
                }
            }
            else
            {
                DmControl.ActiveDeviceId = DeviceId.SelmetraPrismDevice;
                ViewModelLocator.ConnectedDevice = device as ISelmetraDevice;
                ViewModelLocator.MenuStatic.InstrumentCanUseRemoteControl = false;
            }
        }

        /// <summary>
        /// This method gets called when this plugin has been deactivated. This means the connectivity with a specific device type is severed.
        /// </summary>
        public void DeactivateDevice()
        {
            // DeviceIdLegacy.NULL means no device is active until the next ActivateDevice.
            DmControl.ActiveDeviceId = DeviceIdLegacy.NULL;

            // default settings and capabilities for all instruments
            ViewModelLocator.MenuStatic.ResetCapabilites();

        }

        /// <summary>
        /// Returns the serial detector's device names. detector is assigned only in
        /// InjectDeviceCompomentsContainer, so reading this earlier throws NullReferenceException;
        /// DevicesW below has the same rule for detectorW.
        /// </summary>
        public string[] Devices
        {
            get { return this.detector.ValidDevicesFillDevices; }
        }

        public string[] DevicesW
        {
            get { return this.detectorW.ValidDevicesFillDevices; }
        }




        public void InjectViewModel(string viewModelName)
        {

            // Only the view model name "DialogStatic" is handled; any other name leaves everything
            // unchanged.
            if (viewModelName == "DialogStatic")
            {
                string devType = ViewModelLocator.DialogStatic.DeviceTypeStr;
                // The active device is looked up again through DmControl.ActiveDeviceId and
                // compared by reference with the instances kept at injection time. The local
                // device shadows the field, so the field is reached as this.device.
                ISelmetraDevice device = DmControl.DM_ComponentContainer.DeviceConfiguration.GetDevice(DmControl.ActiveDeviceId) as ISelmetraDevice;

                // default settings and capabilities
                ViewModelLocator.DialogStatic.SetupLocations = new ObservableCollection<string> { "Active", "Setup1" };
                ViewModelLocator.DialogStatic.Reference2Enabled = false;
                ViewModelLocator.DialogStatic.Reference3Enabled = false;

                // deviceW is tested first. Each matching branch sets that detector's picture and
                // key location and disables saved and replay downloads.
                if (device == deviceW)
                {
                    ViewModelLocator.MainStatic.DeviceImageSource = detectorW.DevicePicture;
                    ViewModelLocator.RemoteControlStatic.DeviceImageSource = detectorW.DevicePicture;
                    ViewModelLocator.RemoteControlStatic.DeviceKeyLocation = keyLocationW;
                    ViewModelLocator.MenuStatic.InstrumentCanDownloadSaved = false;
                    ViewModelLocator.MenuStatic.InstrumentCanDownloadReplay = false;
                }
                else if (device == this.device)
                {
                    ViewModelLocator.MainStatic.DeviceImageSource = detector.DevicePicture;
                    ViewModelLocator.RemoteControlStatic.DeviceImageSource = detector.DevicePicture;
                    ViewModelLocator.RemoteControlStatic.DeviceKeyLocation = keyLocation;
                    ViewModelLocator.MenuStatic.InstrumentCanDownloadSaved = false;
                    ViewModelLocator.MenuStatic.InstrumentCanDownloadReplay = false;
                }
                else
                {
                    // For any other result of the lookup, saved downloads are enabled, and the
                    // images and key location keep their previous values.
                    ViewModelLocator.MenuStatic.InstrumentCanDownloadSaved = true;
                }

                ViewModelLocator.RemoteControlStatic.SetScopeMeterScreen(1203f , 1912f, 286f, 285f, 924f, 1115f);

            }

        }

        private static readonly ILogger log = Logger.GetLogger(2);
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "This is maintained here for future feature usage/correction.")]
        private SelmetraPrismKeyLocation keyLocation;
        private SelmetraWPrismKeyLocation keyLocationW;
    }
}
