using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.Logger;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Threading;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
	/// <summary>
	/// This class defines attributes an methods which are used by the concrete command thread.
	/// It implements sending a command to the hardware.
	/// </summary>
	public class CommandModule : ThreadLoop
	{
		private readonly IPort port;
		private readonly WaitQueue<CommandFrame> commandQueue;
		private readonly IProtocol protocol;
		private readonly ILogger log = Log.ForContext<CommandModule>();

		//=====================================================================
		public CommandModule(string identification, IPort port, IProtocol protocol, WaitQueue<CommandFrame> commandQueue, IMessageControl messageControl)
		  : base(identification, ThreadPriority.Normal, messageControl)
		{
			Assert.NotNullOrEmpty(identification, "Identification not specified");
			Assert.NotNull(port, "Port not specified");
			Assert.NotNull(protocol, "Protocol not specified");
			Assert.NotNull(commandQueue, "CommandQueue not specified");
			Assert.NotNull(messageControl, "MessageControl not specified");
			this.port = port;
			this.protocol = protocol;
			this.commandQueue = commandQueue;
		}

		/// <summary>
		/// This method is the command sending execution loop.
		/// </summary>
		protected override int Execute()
		{
			try
			{
				// The one-second timeout lets the loop come back regularly even when no command is
				// queued.
				if (commandQueue.Pull(out CommandFrame commandFrame, 1000))
				{
					
					if (commandFrame != null)
					{
						byte[] data = protocol.Encode(commandFrame);
						// A failed send is only escalated when the port has actually closed;
						// otherwise the command is dropped silently.
						if (port.SendData(commandFrame.Timeout, data))
						{
							// Restarted only after a successful send, so the elapsed time counts
							// from the last transmission.
							commandFrame.RestartInactivityStopwatch();
						}
						else if (!port.IsOpen())
						{
							// Sent once for each failed send while the port stays closed.
							WeakReferenceMessenger.Default.Send(new Selmetra.BuildingBlocks.Ports.PortDisconnectedMsg(port));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and the loop continues, so one bad frame does not stop the
				// thread.
				log.Warning(ex, $"caught by '{Identification}'");
			}
			return 0;
		}

		/// <summary>
		/// This method is used to cancel blocking receive operations of the port.
		/// </summary>
		protected override void CancelExecute()
		{
			// Both blocking waits are cancelled so the thread can stop.
			port.CancelSend();
			commandQueue.CancelPull();
		}
	}
}
