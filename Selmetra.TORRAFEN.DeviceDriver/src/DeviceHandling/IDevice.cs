/*
 * Declares what a device offers: attaching to a port on a channel, starting and stopping, sending
 * and handling command frames, cancelling a running command, and looking up command and response
 * information by ID. DeviceConfiguration, DeviceDetector and DeviceRepeater drive devices through
 * these members.
 */
namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling {
	using Selmetra.TORRAFEN.BuildingBlocks;
	using Selmetra.TORRAFEN.BuildingBlocks.Identification;
	using Selmetra.TORRAFEN.BuildingBlocks.Ports;
	using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
    using System;
    using Selmetra.TORRAFEN.DeviceDriver.LayerHandling;
    using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
    using Selmetra.TORRAFEN.BuildingBlocks.Collections;
    using System.Runtime.CompilerServices;


    /**
        Devices must implement this interface
    */
    public interface IDevice<DATAWORD> : IDisposable, IDentifialble {
        IPort<DATAWORD> Port { get; }

        void Attach(IPort<DATAWORD> port, long channelID);
        void Detach();

        void Start();
        void Stop();

        void SendCommand(CommandFrame command, bool waitForResponse = true);
        /// <summary>
        /// DeviceRepeater counts a result of TAcknowledgeType.Acknowledge as success.
        /// </summary>
        TAcknowledgeType HandleCommand( CommandFrame command);
        void CancelCommand();

        CommandInfo GetCommand(long commandID);
        ResponseInfo GetResponse(long responseID);
    }
}
