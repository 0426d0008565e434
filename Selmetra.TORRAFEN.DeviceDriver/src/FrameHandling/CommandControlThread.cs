/*
 * Worker thread that moves command frames from the shared command queue to the port. Each Execute
 * pass waits for one frame and has the protocol turn it into an array of data words. It then sends
 * that array on the configured channel, using the frame's own timeout. CancelExecute releases both
 * places where a pass can block, the port send and the queue pull. Step logging happens only when
 * enablefulllog is true.
 */
using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using System;
using System.Linq;
using System.Threading;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
    /// <summary>
    /// Class CommandControlThread
    /// </summary>
    public class CommandControlThread<DATAWORD> : CustomThread
    {
        #region Fields

        static ILogger log = BuildingBlocks.Logging.Logger.GetLogger();
        /// <summary>
        /// Gates DebugLog, DebugInfo and DebugWarning; when it is false they return without
        /// logging.
        /// </summary>
        bool enablefulllog;
        IPort<DATAWORD> port;
        long channelID;
        WaitQueue<CommandFrame> commandQueue;
        IProtocol<DATAWORD> protocol;

        #endregion
        #region Debug functions

        void DebugLog(string txt)
        {
            if (!enablefulllog)
            {
                return;
            }

            log.Debug(txt);
        }

        void DebugInfo(string txt)
        {
            if (!enablefulllog)
            {
                return;
            }

            log.Info(txt);
        }

        void DebugWarning(string txt)
        {
            if (!enablefulllog)
            {
                return;
            }

            log.Debug(txt);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identification">Identification</param>
        /// <param name="port">Port</param>
        /// <param name="channelID">ChannelID</param>
        /// <param name="protocol">Protocol</param>
        /// <param name="commandQueue">Command queue</param>
        /// <param name="messageControl">Message control</param>
        public CommandControlThread(string identification,
            IPort<DATAWORD> port,
            long channelID,
            IProtocol<DATAWORD> protocol,
            WaitQueue<CommandFrame> commandQueue,
            IMessageControl messageControl)
            : base(identification, ThreadPriority.Normal, messageControl)
        {
            // channelID is stored without a range check here; Device.Attach asserts that it is 0
            // or greater.
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            Assert.NotNull(port, "Port not specified");
            Assert.NotNull(protocol, "Protocol not specified");
            Assert.NotNull(commandQueue, "CommandQueue not specified");
            Assert.NotNull(messageControl, "MessageControl not specified");

            this.port = port;
            this.channelID = channelID;
            this.protocol = protocol;

            this.commandQueue = commandQueue;
        }

        #endregion
        #region Thread operations

        /// <summary>
        /// Start command control thread
        /// </summary>
        public override void Start()
        {
            // Start sending commands from queue
            base.Start();
        }

        /// <summary>
        /// Stop command control thread
        /// </summary>
        public override void Stop()
        {
            base.Stop();
        }

        /// <summary>
        /// Load command from queue, process output data and send to port
        /// </summary>
        protected override int Execute()
        {
            // Every outcome returns 0. Any exception from the protocol or the port is logged as a
            // warning and does not leave Execute, so that frame is dropped rather than retried.
            try {

                // Pull waits up to 1000 for a frame; a timeout, a cancelled pull or a null frame
                // ends the pass with 0 and sends nothing.
                CommandFrame command;

                // Pull a command from the queue
                if (!commandQueue.Pull(out command, 1000) || command == null) return 0;

                DebugWarning("CommandControlThread pulled command: " + command.ID);

                // The protocol builds the complete word array for this frame; FrameProtocol does
                // so by clearing its OutputDataBuffer and asking ConstructOutputData for the
                // words.
                DATAWORD[] outputData = protocol.ProcessOutputData(command);

                DebugWarning("CommandControlThread pulled command processed by protocol");

                // Send command to port
                DebugWarning("CommandControlThread waiting for port");

                DebugLog("CommandControlThread going send data to port");
                // The whole array goes out in one call, with command.Timeout passed as the send
                // timeout.
                port.SendData(channelID, command.Timeout, outputData);
            }
            catch (Exception e)
            {
                log.Warning(string.Format("Exception '{0}' caught by '{1}'", e.Message, Identification));
            }
            
            return 0;
        }

        /// <summary>
        /// Cancel command control thread
        /// </summary>
        protected override void CancelExecute()
        {
            // The send is cancelled before the pull so that a pass blocked in either call is
            // released.
            port.CancelSend();

            commandQueue.CancelPull();
        }

        #endregion
    }
}
