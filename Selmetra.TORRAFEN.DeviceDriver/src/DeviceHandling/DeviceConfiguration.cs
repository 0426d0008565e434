using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    /// <summary>
    /// Holds ports by string key and devices by DeviceIdLegacy, and starts, stops and disposes them
    /// together.
    /// </summary>
    public class DeviceConfiguration : IDisposable, IDentifialble
    {

        private readonly ILogger log = Log.ForContext<DeviceConfiguration>();

        private readonly Dictionary<string, IPort> portCollection;
        private readonly Dictionary<DeviceIdLegacy, IDevice> deviceCollection;

        private bool isDisposed;

        private bool flawless = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConfiguration"/> class.
        /// </summary>
        public DeviceConfiguration(string identification)
        {
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            Identification = identification;
            portCollection = new Dictionary<string, IPort>();
            deviceCollection = new Dictionary<DeviceIdLegacy, IDevice>();
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="DeviceConfiguration" /> is reclaimed by garbage collection.
        /// </summary>
        /// <remarks>
        /// This disposes any managed or unmanaged resources held directly by <see cref="DeviceConfiguration" />.
        /// </remarks>
        ~DeviceConfiguration()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the identifialble.
        /// </summary>
        /// <value>
        /// The identifialble.
        /// </value>
        public string Identification { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is flawless.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is flawless; otherwise, <c>false</c>.
        /// </value>
        public bool Flawless
        {

            get
            {
                // The own flag is checked first, then every port, then every device. With empty
                // collections the result equals the own flag.
                if (!flawless)
                {
                    return false;
                }

                foreach (var port in portCollection)
                {
                    if (!port.Value.Flawless)
                    {
                        return false;
                    }
                }

                foreach (var device in deviceCollection)
                {
                    if (!device.Value.Flawless)
                    {
                        return false;
                    }
                }

                return true;
            }
            set => flawless = value;
        }

        /// <summary>
        ///Associate a port with the configuration
        /// </summary>
        /// <param name="portID">An identification key</param>
        /// <param name="port">The IPort instance</param>
        public void AddPort(string portID, IPort port)
        {
            Assert.NotNullOrEmpty(portID, "PortID not specified");
            Assert.NotNull(port, "Port not specified");

            // Dictionary.Add throws ArgumentException on a duplicate portID.
            portCollection.Add(portID, port);
        }

        /// <summary>
        /// Getter for a IPort instance according to it's association key in the configuration
        /// </summary>
        /// <param name="portID">An identification key</param>
        /// <returns>the requested IPort instance</returns>
        public IPort GetPort(string portID)
        {
            Assert.NotNullOrEmpty(portID);

            // An unknown ID and a null entry both end in a SmartException; null is never returned.
            if (portCollection.TryGetValue(portID, out var port) && port != null)
            {
                return port;
            }

            throw new SmartException("GetPort failed :: Port not available", this);
        }

        /// <summary>
        /// Associate a device with the configuration
        /// </summary>
        /// <param name="deviceID">An identification key</param>
        /// <param name="device">The device instance</param>
        public void AddDevice(DeviceIdLegacy deviceID, IDevice device)
        {
            Assert.NotNull(device, "Device not specified");
            // Dictionary.Add throws ArgumentException on a duplicate deviceID.
            deviceCollection.Add(deviceID, device);
        }

        /// <summary>
        /// Getter for a device instance according to it's association key in the configuration
        /// </summary>
        /// <param name="deviceID">An identification key</param>
        /// <returns>the requested IDevice instance</returns>
        public IDevice GetDevice(DeviceIdLegacy deviceID)
        {
            if (deviceCollection.TryGetValue(deviceID, out var device) && device != null)
            {
                return device;
            }
            throw new SmartException($"GetDevice failed :: Device not available: {deviceID}", this);

        }

        /// <summary>
        /// Connects a device to a port.
        /// </summary>
        /// <param name="deviceID">The device identifier.</param>
        /// <param name="portID">The port identifier.</param>
        /// <returns></returns>
        public bool Attach(DeviceIdLegacy deviceID, string portID)
        {
            var success = true;

            // Unknown IDs and a device already attached both throw. They are logged and turned
            // into false.
            try
            {
                var device = GetDevice(deviceID);
                var port = GetPort(portID);

                device.Attach(port);
            }
            catch (Exception ex)
            {
                log.Warning(ex, "Unable to connect device");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Start the overall configuration
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            var success = true;
            try
            {
                // Open Ports:
                success = OpenAllPorts();


                // Devices start only if every port opened. One failed port still lets the
                // remaining ports be opened.
                if (success)
                {
                    // Start all devices:
                    StartAllDevices();
                }

            }
            catch (Exception ex)
            {
                // A port already open fails the assertion in OpenAllPorts and ends up here as
                // false.
                log.Warning("Exception '" + ex.Message + "' caught by " + Identification);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Starts a device by ID.
        /// </summary>
        /// <returns></returns>
        public bool StartDevice(DeviceIdLegacy deviceID)
        {
            // Start device:
            var device = GetDevice(deviceID);
            if (device == null)
            {
                return false;
            }
            device.Start();

            return true;
        }

        /// <summary>
        /// Stops a device by ID.
        /// </summary>
        /// <returns></returns>
        public bool StopDevice(DeviceIdLegacy deviceID)
        {
            var device = GetDevice(deviceID);
            if (device == null)
            {
                return false;
            }

            // Stopped before the port is closed, so Device.Stop can still reset the open port.
            device.Stop();

            if (device.Port != null && device.Port.IsOpen())
            {
                device.Port.Close();
            }

            return true;
        }

        /// <summary>
        /// Starts a device by index.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns></returns>
        public bool StartDevice(int idx)
        {
            // The index counts devices in the dictionary's enumeration order. A negative index
            // matches nothing and still returns true.
            if (idx >= deviceCollection.Count)
            {
                return false;
            }

            int i = 0;
            foreach (var item in deviceCollection)
            {
                //Start Device by index
                Assert.NotNull(item.Value, string.Format("Device not available: {0}", item.Key));

                if (i == idx)
                {
                    // Starts only if the port opens; a failed open skips the start but the method
                    // still returns true.
                    if (item.Value.Port.Open())
                    {
                        item.Value.Start();
                    }
                }
                ++i;
            }

            return true;
        }

        /// <summary>
        /// Stops a device by index.
        /// </summary>
        /// <param name="idx">The index.</param>
        /// <returns></returns>
        public bool StopDevice(int idx)
        {
            if (idx >= deviceCollection.Count)
            {
                return false;
            }

            int i = 0;
            foreach (var item in deviceCollection)
            {
                //Stop Device by index
                Assert.NotNull(item.Value, string.Format("Device not available: {0}", item.Key));

                // The port is closed before Stop, so Device.Stop finds it closed and skips its
                // port reset.
                if (i == idx)
                {
                    if (item.Value.Port.IsOpen())
                    {
                        item.Value.Port.Close();
                    }

                    item.Value.Stop();
                }

                ++i;
            }

            return true;
        }


        /// <summary>
        /// Stops the overall configuration
        /// </summary>
        public void Stop()
        {
            // Devices stop first and stop using their ports, then all ports still open are closed.
            try
            {
                // Stop all Devices:
                StopAllDevices();

                // Close all Ports:
                CloseAllPorts();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped, unlike Start, which returns false.
                throw new SmartException("Stop failed", ex, this);
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected bool OpenAllPorts()
        {
            bool success = true;
            foreach (var item in portCollection)
            {
                Assert.NotNull(item.Value, "Port not available: " + item.Key);
                // Opening a port that is already open fails here instead of being skipped.
                Assert.IsFalse(item.Value.IsOpen(), "Port already open: " + item.Key);
                // &= keeps opening the remaining ports after a failure; the result is true only if
                // all opened.
                success &= item.Value.Open();
            }
            return success;
        }

        protected void CloseAllPorts()
        {
            foreach (var item in portCollection)
            {
                Assert.NotNull(item.Value, "Port not available: " + item.Key);
                // Only open ports are closed, so calling this twice is harmless.
                if (item.Value.IsOpen())
                {
                    item.Value.Close();
                }
            }
        }

        protected void StartAllDevices()
        {
            Assert.IsFalse(isDisposed, "DeviceConfiguration already disposed");
            foreach (var item in deviceCollection)
            {
                Assert.NotNull(item.Value, string.Format("Device not available: {0}", item.Key));
                item.Value.Start();
            }
        }

        protected void StopAllDevices()
        {
            Assert.IsFalse(isDisposed, "DeviceConfiguration already disposed");
            foreach (var item in deviceCollection)
            {
                Assert.NotNull(item.Value, string.Format("Device not available: {0}", item.Key));
                item.Value.Stop();
            }
        }

        /// <summary>
        /// Ports are disposed before devices. On the finalizer path nothing is disposed and only
        /// the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // free all allocated ports
                    foreach (var item in portCollection)
                    {
                        Assert.NotNull(item.Value, "Port not available: " + item.Key);
                        item.Value.Dispose();
                    }
                    portCollection.Clear();

                    // free all allocated devices
                    foreach (var item in deviceCollection)
                    {
                        Assert.NotNull(item.Value, string.Format("Device not available: {0}", item.Key));
                        item.Value.Dispose();
                    }
                    deviceCollection.Clear();
                }

                log.Debug($"Device disposed ({disposing})");
            }

            isDisposed = true;
        }

        #endregion
    }
}
