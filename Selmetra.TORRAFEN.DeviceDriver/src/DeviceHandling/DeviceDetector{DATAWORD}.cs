/*
 * Scans for a device by trying each port with each port settings index, then watches the
 * connection, all on the CustomThread it derives from. TryToConnect switches the mode to scanning
 * and resumes the thread; Execute dispatches on the mode, and the two waiting modes suspend the
 * thread until the next call. A scan that ends with exactly one valid device fires
 * DeviceDetectedEvent and waits for MonitorConnection. Monitoring repeats DetectDevice at the
 * given interval and returns to waiting for a scan when the link is given up. Subclasses supply
 * the port list, the settings and the detection steps through the abstract members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling {
    public abstract class DeviceDetector<DATAWORD> : CustomThread, IDeviceDetector {
        private static ILogger log = BuildingBlocks.Logging.Logger.GetLogger();

        /// <summary>
        /// Thread state: WaitingToScan and WaitingToMonitor suspend the thread, and the other two
        /// modes do work on each Execute pass.
        /// </summary>
        private enum Mode {
            WaitingToScan = 0,
            ScanningForDevices = 1,
            WaitingToMonitor = 2,
            MonitoringConnection = 3
        };

        private IPort<DATAWORD> port;
        private IDevice<DATAWORD> device;
        private int monitorInterval;
        /// <summary>
        /// Found devices, keyed by device type with the port id as value; refilled on each scan and
        /// passed as the event payload.
        /// </summary>
        private Dictionary<string, string> detectedDevices;
        /// <summary>
        /// Set by CancelExecute and cleared by TryToConnect; the scan checks it before each port,
        /// and a cancelled scan fires no result event.
        /// </summary>
        private bool cancelExecute;
        private Mode detectionMode;   
        private IMessageControl messageControl;


        /// <summary>
        /// Hooks used by the scan: AvailablePorts lists port ids, NumPortSettings gives how many
        /// indices SetPortSettings accepts, PortSettings(portID) gives the string passed to
        /// IPort.ChangeSettings, and DetectDevice, DeviceType and ValidDevice probe and judge the
        /// device.
        /// </summary>
        protected abstract string[] AvailablePorts();
        protected abstract int NumPortSettings();
        protected abstract void SetPortSettings(int idx);
        protected abstract void HandlePortSettingsOnDevice(int idx);
        protected abstract string PortSettings(string portID);
        protected abstract bool DetectDevice();
        protected abstract string DeviceType();
        protected abstract bool ValidDevice(string deviceType);
        protected abstract void SwitchDeviceOn();


        public DeviceDetector(string identification, 
                              IDevice<DATAWORD> device, 
                              IMessageControl messageControl = null) : base(identification, System.Threading.ThreadPriority.Normal, messageControl) {
            Assert.NotNull(device, "Device not specified");
            Assert.NotNull(device.Port, "Port not specified");

            this.device = device;
            // The detector keeps the port reference it was given at construction and does not read
            // device.Port again.
            this.port = device.Port;
            this.messageControl = messageControl;

            detectedDevices = new Dictionary<string, string>();
            detectionMode = Mode.WaitingToScan;
            // Default pause between connection checks; MonitorConnection replaces it.
            monitorInterval = 1000;

            DeviceDetectedEvent = new ParameterEvent(Identification + ".DeviceDetectedEvent");
            NoDeviceDetectedEvent = new ParameterEvent(Identification + ".NoDeviceDetectedEvent");
            InvalidDeviceDetectedEvent = new ParameterEvent(Identification + ".NoDeviceDetectedEvent");
            MultipleDevicesDetectedEvent = new ParameterEvent(Identification + ".MultipleDevicesDetectedEvent");
            DeviceDisconnectedEvent = new ParameterEvent(Identification + ".DeviceDisconnectedEvent");
        }


        public ParameterEvent DeviceDetectedEvent { get; private set; }
        public ParameterEvent NoDeviceDetectedEvent { get; private set; }
        public ParameterEvent InvalidDeviceDetectedEvent { get; private set; }
        public ParameterEvent MultipleDevicesDetectedEvent { get; private set; }
        public ParameterEvent DeviceDisconnectedEvent { get; private set; }


        public string DeviceID {
            get {
                if( device == null) {
                    return "";
                }
                return device.Identification;
            }
        }


        /// <summary>
        /// The device's id when the device is also a plain IDevice, as the Selmetra devices are.
        /// </summary>
        public DeviceIdLegacy? DeviceId => (device as IDevice)?.IdentificationEnum;

        public virtual DeviceDetectorId DetectorId => DeviceDetectorId.DetectorNotInit;

        /// <summary>
        /// True while a scan or the connection watch is under way.
        /// </summary>
        public bool IsRunning => detectionMode == Mode.ScanningForDevices || detectionMode == Mode.MonitoringConnection;

        /// <summary>
        /// Starts the thread on a scan, whose outcome comes through the events above. The thread's
        /// id is not known here, so 0 is returned.
        /// </summary>
        int IDeviceDetector.Start() {
            // The mode is set to scanning before the thread starts, so Execute finds
            // ScanningForDevices.
            TryToConnect();
            Start();
            return 0;
        }


        public void TryToConnect() {
            cancelExecute = false;
            detectionMode = Mode.ScanningForDevices;
            Resume();
        }


        public void MonitorConnection(int interval) {
            // Ignored unless a scan has just found one valid device; in any other mode the
            // interval is not stored either.
            if( detectionMode == Mode.WaitingToMonitor) {
                monitorInterval = interval;
                detectionMode = Mode.MonitoringConnection;
                Resume();
            }
        }


        public void Disconnect() {

            Suspend();

            port.Close();
            device.Stop();
            
            // Back in WaitingToScan, MonitorConnection has no effect until another scan finds a
            // device.
            detectionMode = Mode.WaitingToScan;

            DeviceDisconnectedEvent.Fire();
        }

        protected override int Execute() {
            int waitTime = 0;

            // The returned wait time is 0 after a scan and in the waiting modes, monitorInterval
            // while the link holds, and 0 once the link is given up.
            switch( detectionMode) {
                case Mode.WaitingToScan:
                    Suspend();
                    break;
                case Mode.ScanningForDevices:
                    waitTime = ScanningForDevices();
                    break;
                case Mode.WaitingToMonitor:
                    Suspend();
                    break;
                case Mode.MonitoringConnection:
                    waitTime = MonitoringConnection();
                    break;
            }
            
            return waitTime;
        }


        protected override void CancelExecute() {
            cancelExecute = true;
            device.CancelCommand();
        }

        private int ScanningForDevices() {
            int waitTime = 0;

            // Results of the previous scan are dropped.
            detectedDevices.Clear();
            foreach (string portID in this.AvailablePorts()) {
                if(this.cancelExecute == true) {
                    break;
                }

                int nrOfPortSettingsComposition = this.NumPortSettings();
                int idx;
                int indexOfValidDevice = -1;
                // Each settings index is applied and the port reopened; after a valid answer at
                // idx, HandlePortSettingsOnDevice(idx + 1) prepares the device for the next index,
                // and indexOfValidDevice ends as the last index that answered validly.
                for (idx=0; idx < nrOfPortSettingsComposition; idx ++) {
                    this.SetPortSettings(idx);

                    if (this.OpenPort( portID, false)) {
                        if (this.DetectDevice()) {
                            string deviceType = this.DeviceType();

                            if (this.ValidDevice(deviceType)) {
                                indexOfValidDevice = idx;
                                if (idx < nrOfPortSettingsComposition - 1) {
                                    this.HandlePortSettingsOnDevice(idx + 1);
                                }
                            } else {
                                indexOfValidDevice = -1;
                                // An invalid type ends the settings loop for this port, because
                                // idx is set to the count and the loop increment moves past it. It
                                // also drops any earlier valid index, so the port adds nothing.
                                idx = nrOfPortSettingsComposition;
                            }
                        }
                    }
                }

                // Check port settings are only a composition 
                // Let a device detect if it uses some other port settings
                if (indexOfValidDevice > -1) {
                    // When the last valid answer came before the last index, the device is probed
                    // again in the port's current state. A type already found on an earlier port
                    // gets the port id appended to its key, so a second X on port P is stored as
                    // "X P".
                    if (indexOfValidDevice < nrOfPortSettingsComposition - 1) {
                        if (this.DetectDevice() == true) {
                            string deviceType = this.DeviceType();

                            if (!string.IsNullOrEmpty(deviceType)) {
                                log.Debug("Adding device " + deviceType + " to detectedDevices array");
                                detectedDevices.Add(detectedDevices.ContainsKey(deviceType) ? deviceType + " " + portID : deviceType, portID);
                            }
                        }
                    } else {
                        // A valid answer at the last index adds the device under its plain type
                        // and breaks the port loop, so later ports are not scanned.
                        string deviceType = this.DeviceType();

                        if (!string.IsNullOrEmpty(deviceType)) {
                            log.Debug("Adding device " + deviceType + " to detectedDevices array");
                            detectedDevices.Add(deviceType, portID);
                            break;
                        }
                    }
                }
            }

            // Without a cancel, one entry that ValidDevice accepts fires DeviceDetectedEvent and
            // moves to WaitingToMonitor; one rejected entry, several entries or none fire their
            // own event and leave the mode at WaitingToScan.
            detectionMode = Mode.WaitingToScan;
            if (this.cancelExecute == false) {
                if (detectedDevices.Count == 1) {
                    KeyValuePair<string, string> item = detectedDevices.First();
                    if (ValidDevice(item.Key)) {
                        log.Info("Device detected!! " + detectedDevices.First().Key);
                        DeviceDetectedEvent.Fire(Identification, new ParameterEventArgs(detectedDevices));
                        detectionMode = Mode.WaitingToMonitor;
                    }
                    else {
                        InvalidDeviceDetectedEvent.Fire(Identification, new ParameterEventArgs(detectedDevices));
                    }
                } else if (detectedDevices.Count > 1) {
                    MultipleDevicesDetectedEvent.Fire(Identification, new ParameterEventArgs(detectedDevices));
                } else if (detectedDevices.Count == 0) {
                    // Unlike the other result events, this one carries null instead of the
                    // dictionary.
                    NoDeviceDetectedEvent.Fire(Identification, null);
                }
            }
            return waitTime;
        }

        private int MonitoringConnection() {
            int waitTime = monitorInterval;

            MessageResult messageResult;

            do {
                // While the device answers, each pass ends here and the thread waits
                // monitorInterval before the next check.
                if (DetectDevice()) {
                    return waitTime;
                }
                messageResult = MessageResult.Cancel;
                // Without a message control the result stays Cancel, so one failed check drops the
                // connection; with a message control, Retry repeats the check at once.
                if (messageControl != null) {
                    messageResult = messageControl.HandleMessage(Identification, "ConnectionLost", MessageButtons.RetryCancel, MessageIcon.Warning, true);
                }
            } while (messageResult == MessageResult.Retry);

            // A result other than Retry or Cancel keeps the monitoring mode, and the next check
            // follows after the interval.
            if (messageResult == MessageResult.Cancel) {
                DeviceDisconnectedEvent.Fire(Identification, new ParameterEventArgs(detectedDevices));
                detectionMode = Mode.WaitingToScan;
                waitTime = 0;
            }

            return waitTime;
        }


        private bool OpenPort( string portID, bool switchOn) {
            bool isOpen = false;

            try {
                if (port != null) {
                    // The device is stopped and the port closed before new settings are applied;
                    // the device restarts only if the port opens again.
                    device.Stop();
                    if( port.IsOpen()) {
                        port.Close();
                    }
                    port.ChangeSettings(PortSettings(portID));
           
                   
                    if (port.Open()) {
                        device.Start();
                        // The scan passes false, so SwitchDeviceOn is never called during a scan.
                        if (switchOn) {
                            SwitchDeviceOn();
                        }
                        isOpen = true;
                    }
                }
            } catch (Exception e) {
                // An exception from ChangeSettings, Open or the device calls is logged and counted
                // as a failed open rather than rethrown.
                log.Error("exception when trying change settings on port " + portID + ". Exception message is " + e.Message);
                return false;
            }
            return isOpen;
        }
    }
}
