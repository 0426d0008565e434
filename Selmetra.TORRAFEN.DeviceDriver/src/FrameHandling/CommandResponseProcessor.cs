using System;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
	/// <summary>
	/// This class defines attributes an methods which are used by the concrete response thread.
	/// It implements reading a command response from hardware.
	/// </summary>
	public class CommandResponseProcessor : ThreadLoop
	{
		private readonly IPort port;
		private readonly WaitQueue<ResponseFrame> responseQueue;
		private readonly IProtocol protocol;
		private readonly ILogger log = Log.ForContext<CommandResponseProcessor>();

		//=====================================================================
		public CommandResponseProcessor(string identification, IPort port, IProtocol protocol, WaitQueue<ResponseFrame> responseQueue, IMessageControl messageControl)
		  : base(identification, ThreadPriority.Normal, messageControl)
		{
			Assert.NotNullOrEmpty(identification, "Identification not specified");
			Assert.NotNull(port, "Port not specified");
			Assert.NotNull(protocol, "Protocol not specified");
			Assert.NotNull(responseQueue, "ResponseQueue not specified");
			Assert.NotNull(messageControl, "MessageControl not specified");
			this.port = port;
			this.protocol = protocol;
			this.responseQueue = responseQueue;
		}

		private readonly object executeLock = new object();

		/// <summary>
		/// This method is the response handling execution loop.
		/// </summary>
		protected override int Execute()
		{
			// Serialises Execute calls so that only one decode runs at a time.
			lock (executeLock)
			{
				if (!port.IsOpen())
				{
					// A closed port returns a positive value instead of busy-polling the port.
					return 1000;
				}

				try
				{
					if (port is SocketPort socketPort)
					{
						if (socketPort.ReceiveBytes(out byte[] recData))
						{
							int offset = 0;
							// This loop terminates only if Decode advances offset, as the base Decode
							// does.
							while (offset < recData.Length)
							{
								ResponseFrame frame = protocol.Decode(recData, ref offset);
								if (frame != null)
								{
									responseQueue.Push(frame);
								}
							}
						}
					}
					else
					{
						if (port.ReceiveByte(out byte receivedData))
						{
							// Waits until a decode running elsewhere has finished, polling every
							// millisecond.
							while (protocol.IsDecoding)
							{
								Thread.Sleep(TimeSpan.FromMilliseconds(1));
							}
							ResponseFrame frame = protocol.Decode(receivedData);
							// Push frame to frame queue if available
							if (frame != null)
							{
								responseQueue.Push(frame);
							}
						}
					}
				}
				catch (Exception ex)
				{
					log.Warning(ex, $"caught by '{Identification}'");
					// An empty frame with ID -1 is queued so that the handler reports an error for
					// it.
					responseQueue.Push(new ResponseFrame());
				}
				return 0;
			}
		}

		/// <summary>
		/// This method is used to cancel blocking receive operations of the port.
		/// </summary>
		protected override void CancelExecute()
		{
			port.CancelReceive();
		}
	}
}
