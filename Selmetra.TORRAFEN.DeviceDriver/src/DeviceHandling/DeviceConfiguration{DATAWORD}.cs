/*
 * Keeps named ports and devices in two dictionaries and drives them as one set. Callers register
 * them with AddPort and AddDevice, then join a device to a port and channel with Attach. Start
 * opens every port before starting the devices, and Stop stops the devices before closing the
 * ports. Lookups throw a SmartException for an unknown id, while Attach, Detach and Start turn a
 * failure into a logged warning and a false result. Flawless combines the object's own flag with
 * the flags of every registered port and device. Dispose disposes the ports and then the devices,
 * and empties both dictionaries.
 */
namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Selmetra.TORRAFEN.BuildingBlocks;
    using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
    using Selmetra.TORRAFEN.BuildingBlocks.Ports;
    using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
    using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
    using Selmetra.TORRAFEN.BuildingBlocks.Identification;
    using Selmetra.TORRAFEN.BuildingBlocks.Logging;
    using Selmetra.TORRAFEN.BuildingBlocks.Customization;


    public class DeviceConfiguration<DATAWORD> : IDeviceConfiguration<DATAWORD> {
        private static ILogger log = Logger.GetLogger();

        private Dictionary<string, IPort<DATAWORD>> portCollection;
        private Dictionary<string, IDevice<DATAWORD>> deviceCollection;
        private bool isDisposed = false;
        /// <summary>
        /// Changed only through the Flawless setter and read together with the ports' and devices'
        /// own flags, so setting it to true cannot hide a flawed port or device.
        /// </summary>
        private bool flawless = true;

        public DeviceConfiguration(string identification) {
            Assert.NotNullOrEmpty(identification, "Identification not specified");

            Identification = identification;
            portCollection = new Dictionary<string, IPort<DATAWORD>>();
            deviceCollection = new Dictionary<string, IDevice<DATAWORD>>();
        }


        ~DeviceConfiguration() {
            Dispose(false);
        }


        public string Identification {
            get;
            private set;
        }


        public bool Flawless {
            // Returns false as soon as the own flag, any port or any device reports a flaw; with
            // no ports and no devices registered, only the own flag decides.
            get {
                if (!flawless) {
                    return false;
                }
                foreach (KeyValuePair<string, IPort<DATAWORD>> pair in portCollection) {
                    if (pair.Value.Flawless == false) {
                        return false;
                    }
                }
                foreach (KeyValuePair<string, IDevice<DATAWORD>> pair in deviceCollection) {
                    if (!pair.Value.Flawless) {
                        return false;
                    }
                }
                return true;
            }
            set {
                this.flawless = value;
            }
        }

        public void AddPort(string portID, IPort<DATAWORD> port) {
            Assert.NotNullOrEmpty(portID, "PortID not specified");
            Assert.NotNull(port, "Port not specified");

            // Dictionary.Add throws an ArgumentException for an id that is already registered, so
            // each port id can be added once.
            portCollection.Add(portID, port);
        }


        public IPort<DATAWORD> GetPort(string portID) {
            Assert.NotNullOrEmpty(portID, null);
            IPort<DATAWORD> port;
            if (portCollection.TryGetValue(portID, out port)) {
                if (port != null) {
                    return port;
                }
            }
            throw new SmartException("GetPort failed :: Port not available", this);
        }


        public void AddDevice(string deviceID, IDevice<DATAWORD> device) {
            Assert.NotNullOrEmpty(deviceID, "DeviceID not specified");
            Assert.NotNull(device, "Device not specified");

            // As with ports, adding a device id a second time throws from Dictionary.Add.
            deviceCollection.Add(deviceID, device);
        }


        public IDevice<DATAWORD> GetDevice(string deviceID) {
            Assert.NotNullOrEmpty(deviceID, null);
            IDevice<DATAWORD> device;
            if (deviceCollection.TryGetValue(deviceID, out device)) {
                if (device != null) {
                    return device;
                }
            }
            throw new SmartException(string.Format("GetDevice failed :: Device not available: {0}", deviceID), this);
        }


        public bool Attach(string deviceID, string portID, long channelID) {
            bool isFlawless = true;
            // GetDevice and GetPort throw for an unknown id; the catch turns that, or any failure
            // in device.Attach, into a logged warning and a false result.
            try {
                IDevice<DATAWORD> device = GetDevice(deviceID);
                IPort<DATAWORD> port = GetPort(portID);
                device.Attach(port, channelID);
            } catch (Exception e) {
                log.Warning("Unable to connect device", e);
                isFlawless = false;
            }
            return isFlawless;
        }


        public bool Detach(string deviceID) {
            bool isFlawless = true;
            try {
                // An unknown id throws from GetDevice and is reported as false, the same as a
                // failure in the device's own Detach.
                GetDevice(deviceID).Detach();
            } catch (Exception e) {
                log.Warning("Unable to disconnect device", e);
                isFlawless = false;
            }
            return isFlawless;
        }


        /// <summary>
        /// Devices start only if every port opened; a failed open skips all devices. An exception
        /// from a device start is logged, and the result is false.
        /// </summary>
        public bool Start() {
            bool isFlawless = true;
            try {
                // OpenAllPorts tries every port and returns false if any one failed, so a single
                // port that will not open keeps all devices from starting.
                isFlawless = OpenAllPorts();
                if (isFlawless) {
                    StartAllDevices();
                }
            }
            catch (Exception e) {
                log.Warning(string.Format("Exception '{0}' caught by {1}", e.Message, Identification));
                isFlawless = false;
            }
            return isFlawless;
        }

        public bool StartDevice(string deviceID) {
            IDevice<DATAWORD> device = GetDevice(deviceID);
            if (device == null) {
                return false;
            }
            // Only the device is started; its port is not opened here, unlike in StartDevice(int).
            device.Start();
            return true;
        }

        public bool StopDevice(string deviceID) {
            IDevice<DATAWORD> device = GetDevice(deviceID);
            if (device == null) {
                return false;
            }
            device.Stop();
            // The device is stopped before its port is closed.
            if (device.Port.IsOpen()) {
                device.Port.Close();
            }
            return true;
        }

        public bool StartDevice(int idx) {
            // idx is a position in the dictionary's enumeration order, not an id; with three
            // devices, idx 2 picks the third enumerated entry and idx 3 returns false.
            if (idx >= deviceCollection.Count) {
                return false;
            }
            int count = 0;
            foreach (KeyValuePair<string, IDevice<DATAWORD>> pair in deviceCollection) {
                Assert.NotNull(pair.Value, string.Format("Device not available: {0}", pair.Key));
                if (count == idx) {
                    // The port is opened before the device starts; if Open returns false, the
                    // device stays stopped.
                    if (pair.Value.Port.Open()) {
                        pair.Value.Start();
                    }
                }
                count++;
            };
            return true;
        }

        public bool StopDevice(int idx) {
            if (idx >= deviceCollection.Count) {
                return false;
            }
            int count = 0;
            foreach (KeyValuePair<string, IDevice<DATAWORD>> pair in deviceCollection) {
                Assert.NotNull(pair.Value, string.Format("Device not available: {0}", pair.Key));
                if (count == idx) {
                    // Here the port is closed first and the device stopped afterwards, the reverse
                    // of the order in StopDevice(string).
                    if (pair.Value.Port.IsOpen()) {
                        pair.Value.Port.Close();
                    }
                    pair.Value.Stop();
                }
                count++;
            }
            return true;
        }



        public void Stop() {
            try {
                // Devices stop before ports close; an exception from either step is rethrown
                // wrapped in a SmartException that carries this configuration.
                StopAllDevices();
                CloseAllPorts();
            }
            catch (Exception e) {
                throw new SmartException("Stop failed", e, this);
            }
        }


        public void Dispose() {
            Dispose(true);
            // Finalization is suppressed because the ports and devices were already disposed on
            // this path.
            GC.SuppressFinalize(this);
        }


        protected bool OpenAllPorts() {
            bool isFlawless = true;

            foreach (KeyValuePair<string, IPort<DATAWORD>> pair in portCollection) {
                Assert.NotNull(pair.Value, string.Format("Port not available: {0}", pair.Key));
                // Precondition: every port is closed, so calling Start on a configuration that is
                // already started trips this assertion.
                Assert.IsFalse(pair.Value.IsOpen(), string.Format("Port already open: {0}", pair.Key));

                // A bool &= evaluates its right side every time, so every port gets an Open call
                // even after one fails; open results of true, false, true give false with all
                // three attempts made.
                isFlawless &= pair.Value.Open();

            }
            return isFlawless;
        }
        protected void CloseAllPorts() {

            foreach (KeyValuePair<string, IPort<DATAWORD>> pair in portCollection) {
                Assert.NotNull(pair.Value, string.Format("Port not available: {0}", pair.Key));

                if (pair.Value.IsOpen()) {
                    pair.Value.Close();
                }
            }
        }


        protected void StartAllDevices() {
            // Disposal empties both dictionaries, so this guard stops a start or stop on an
            // emptied configuration.
            Assert.IsFalse(isDisposed, "DeviceConfiguration already disposed");


            foreach (KeyValuePair<string, IDevice<DATAWORD>> pair in deviceCollection) {
                Assert.NotNull(pair.Value, string.Format("Device not available: {0}", pair.Key));

                pair.Value.Start();
            }
        }
        protected void StopAllDevices() {
            Assert.IsFalse(isDisposed, "DeviceConfiguration already disposed");

            foreach (KeyValuePair<string, IDevice<DATAWORD>> pair in deviceCollection) {
                Assert.NotNull(pair.Value, string.Format("Device not available: {0}", pair.Key));

                pair.Value.Stop();
            }
        }


        /// <summary>
        /// Only the explicit Dispose path (disposing true) touches ports and devices, since during
        /// finalization those objects may already be finalized; that path only logs. Ports are
        /// disposed before devices.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!isDisposed) {
                if (disposing) {
                    foreach (KeyValuePair<string, IPort<DATAWORD>> pair in portCollection) {
                        Assert.NotNull(pair.Value, string.Format("Port not available: {0}", pair.Key));

                        pair.Value.Dispose();
                    }
                    portCollection.Clear();

                    foreach (KeyValuePair<string, IDevice<DATAWORD>> pair in deviceCollection) {
                        Assert.NotNull(pair.Value, string.Format("Device not available: {0}", pair.Key));

                        pair.Value.Dispose();
                    }
                    deviceCollection.Clear();
                }
                log.Debug("Device disposed (" + disposing.ToString() + ")");
            }
            // Set on every call, so a second Dispose skips both the loops and the log entry.
            isDisposed = true;
        }

    }
}
