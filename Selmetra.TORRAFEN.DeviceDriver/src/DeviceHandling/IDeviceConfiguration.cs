/*
 * Declares a named set of ports and devices that can be attached to each other and then started or
 * stopped all at once, or one at a time by id or by position; DeviceConfiguration implements it.
 */
namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling {
    using Selmetra.TORRAFEN.BuildingBlocks;
    using Selmetra.TORRAFEN.BuildingBlocks.Identification;
    using Selmetra.TORRAFEN.BuildingBlocks.Ports;
    using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
    using System;


    public interface IDeviceConfiguration<DATAWORD> : IDisposable, IDentifialble {
        void AddPort(string portID, IPort<DATAWORD> port);
        IPort<DATAWORD> GetPort(string portID);

        void AddDevice(string deviceID, IDevice<DATAWORD> device);
        IDevice<DATAWORD> GetDevice(string deviceID);

        bool Attach(string deviceID, string portID, long channelID);
        bool Detach(string deviceID);

        // start/stop all devices
        bool Start();
        bool StartDevice(string deviceID);
        bool StopDevice(string deviceID);
        /// <summary>
        /// idx selects a device by its position in enumeration order, not by its id.
        /// </summary>
        bool StartDevice(int idx);
        bool StopDevice(int idx);

        void Stop();
    }
}
