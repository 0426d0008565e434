/*
 * Worker thread that reads data words from the port channel, feeds them to the protocol and pushes
 * each completed response frame onto the shared response queue. Execute overrides the CustomThread
 * step. Execute1, Execute2 and Execute3 are further receive passes of the same shape, differing in
 * their returned delay, their re-entry guard and whether they unlock port sending after a frame.
 * Each pass asks the port for InputDataSize words with a 1000 timeout. On an exception it pushes a
 * default-constructed ResponseFrame, and when the port is not open it returns 1000 without
 * reading.
 */
using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using System;
using System.Linq;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
    /// <summary>
    /// Class ResponseControlThread
    /// </summary>
    public class ResponseControlThread<DATAWORD> : CustomThread
    {
        #region Fields

        static ILogger log = BuildingBlocks.Logging.Logger.GetLogger();
        /// <summary>
        /// Gates the Debug helpers; when it is false they return without logging.
        /// </summary>
        bool enablefulllog;
        IPort<DATAWORD> port;
        long channelID;
        WaitQueue<ResponseFrame> responseQueue;
        IProtocol<DATAWORD> protocol;

        /// <summary>
        /// Re-entry flag for Execute1: set at the start of a pass and cleared at its end, so an
        /// overlapping call returns the delay without reading.
        /// </summary>
        bool isExecutedProcedure = false;

        /// <summary>
        /// In Execute it marks a receive pass in progress: it is raised after a successful read,
        /// lowered after processing, and reset to 0 on an exception. In Execute3 it accumulates the
        /// number of words received, for logging.
        /// </summary>
        int internalCounter = 0;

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

        /// <summary>
        /// Execute holds this lock for its whole pass, so two passes never run the counter check or
        /// the protocol calls at the same time.
        /// </summary>
        object mutex = new object();
        Deque<DATAWORD> dataqueue = new Deque<DATAWORD>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identification">Identification</param>
        /// <param name="port">Port</param>
        /// <param name="channelID">ChannelID</param>
        /// <param name="protocol">Protocol</param>
        /// <param name="responseQueue">Response queue</param>
        /// <param name="messageControl">Message control</param>
        public ResponseControlThread(string identification,
            IPort<DATAWORD> port,
            long channelID,
            IProtocol<DATAWORD> protocol,
            WaitQueue<ResponseFrame> responseQueue,
            IMessageControl messageControl)
            : base(identification, ThreadPriority.Normal, messageControl)
        {
            // Attributes
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            // channelID is not range-checked here; Device.Attach asserts that it is 0 or greater.
            Assert.NotNull(port, "Port not specified");
            Assert.NotNull(protocol, "Protocol not specified");
            Assert.NotNull(responseQueue, "ResponseQueue not specified");
            Assert.NotNull(messageControl, "MessageControl not specified");

            this.port = port;
            this.channelID = channelID;
            this.protocol = protocol;

            this.responseQueue = responseQueue;
        }

        #endregion

        #region Thread main execution

        /// <summary>
        /// Variant that returns a delay of 10. A frame with an ID of -1 or lower cancels the
        /// pending receive instead of being queued, and any non-null frame unlocks port sending.
        /// </summary>
        protected int Execute1()    // solution 1
        {
            int delay = 10;

            // If a pass is already running, this call skips reading and returns the delay.
            if (isExecutedProcedure) return delay;

            isExecutedProcedure = true;

            DATAWORD[] receivedData;

            int portDataSize = this.protocol.InputDataSize;

            // Port receive
            if (port.IsOpen())
            {
                try
                {
                    // The three conditions short-circuit, so Length is read only for a successful,
                    // non-null receive.
                    if (port.ReceiveData(this.channelID, portDataSize, 1000, out receivedData) &&
                        receivedData != null &&
                        receivedData.Length >= 1)
                    {
                        if (receivedData.Length == 1)
                        {
                            // Protocol reads
                            ResponseFrame receivedFrame = this.protocol.ProcessInputData(receivedData);
                            // Frame completed protocol calls back a response handling to analyse response frame
                            if (receivedFrame != null)
                            {
                                if(receivedFrame.ID > -1)
                                {
                                    this.responseQueue.Push(receivedFrame);
                                }
                                else
                                {
                                    this.port.CancelReceive();
                                }

                                this.port.UnlockSending();
                            }

                        }
                        else // receivedData.Length > 1
                        {
                            // Each frame found in a multi-word read is queued and unlocks sending
                            // on its own, so two frames in one read lead to two UnlockSending
                            // calls.
                            int offset = 0;

                            while (offset < receivedData.Length)
                            {
                                // Protocol reads
                                ResponseFrame receivedFrame = this.protocol.ProcessInputMultiData(receivedData, ref offset);

                                // Frame completed protocol calls back a response handling to analyse response frame
                                if (receivedFrame != null)
                                {
                                    this.responseQueue.Push(receivedFrame);
                                    this.port.UnlockSending();
                                }

                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    log.Warning(string.Format("Exception '{0}' caught by '{1}'", e.Message, Identification));
                    this.responseQueue.Push(new ResponseFrame());
                }
            }
            else
            {
                delay = 1000;
            }


            // Cleared only here; the catch above keeps a receive or protocol exception from
            // skipping this line.
            isExecutedProcedure = false;

            return delay;
        }


        /// <summary>
        /// Variant with a delay of 1 that always passes the received array whole to
        /// ProcessInputData and adds the received word count to internalCounter for the log line.
        /// </summary>
        protected int Execute3()    // solution 3
        {
            int delay = 1;

            DATAWORD[] receivedData;

            int portDataSize = this.protocol.InputDataSize;

            ResponseFrame receivedFrame;

            DATAWORD[] outputData = new DATAWORD[portDataSize];

            // Port receive
            if (port.IsOpen())
            {
                try
                {
                    if (port.ReceiveData(this.channelID, portDataSize, 1000, out receivedData) &&
                        receivedData != null &&
                        receivedData.Length >= 1)
                    {

                        internalCounter += receivedData.Length;

                        // The first word is converted to char only for logging, and a carriage
                        // return is shown as a space so the log line stays on one line. If
                        // DATAWORD cannot be converted, ChangeType throws and the catch below
                        // queues an empty frame.
                        char chr = (char)System.Convert.ChangeType(receivedData[0], typeof(char));
                        if (chr == '\r') chr = ' ';

                        DebugInfo("Port received: " + receivedData[0] + "/" + chr + ". counter = " + internalCounter + ". Length = " + receivedData.Length);

                        // Protocol reads
                        receivedFrame = this.protocol.ProcessInputData(receivedData);
                        // Frame completed protocol calls back a response handling to analyse response frame
                        if (receivedFrame != null)
                        {
                            this.responseQueue.Push(receivedFrame);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warning(string.Format("Exception '{0}' caught by '{1}'", e.Message, Identification));
                    this.responseQueue.Push(new ResponseFrame());
                }
            }
            else
            {
                delay = 1000;
            }


            return delay;
        }

        /// <summary>
        /// Simplest variant: one receive, one ProcessInputData call on the whole array, and a delay
        /// of 0 while the port is open.
        /// </summary>
        protected int Execute2()    // solution 2
        {
            int delay = 0;
            DATAWORD[] receivedData;
            int portDataSize = this.protocol.InputDataSize;

            if (port.IsOpen())
            {
                try
                {
                    // Port receive
                    if (port.ReceiveData(this.channelID, portDataSize, 1000, out receivedData) &&
                        receivedData != null &&
                        receivedData.Length >= 1)
                    {
                        // Protocol reads
                        ResponseFrame receivedFrame = this.protocol.ProcessInputData(receivedData);
                        if (receivedFrame != null)
                        {
                            // Frame completed -> protocol calls back a response handling to analyse response frame
                            this.responseQueue.Push(receivedFrame);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warning(string.Format("Exception '{0}' caught by '{1}'", e.Message, Identification));
                    this.responseQueue.Push(new ResponseFrame());
                }
            }
            else
            {
                delay = 1000;
            }

            return delay;
        }

        /// <summary>
        /// Receive response from port and send to the protocol.
        /// </summary>
        protected override int Execute()
        {
            // The whole pass runs under mutex. It returns 0 after a read, a timeout or a raised
            // counter, and 1000 when the port is closed.
            lock (mutex)
            {
                int delay = 0;

                // While internalCounter is above zero the pass returns 0 at once without touching
                // the port.
                if (internalCounter > 0)
                {
                    return delay;
                }

                DATAWORD[] receivedData = null;

                // Read again on every pass, because a protocol may change InputDataSize between
                // ProcessInputData calls.
                int portDataSize = this.protocol.InputDataSize;

                // Port receive
                if (internalCounter == 0 && port.IsOpen())
                {
                    try
                    {
                        // A false result or a null array leaves internalCounter unchanged and
                        // returns 0.
                        if (port.ReceiveData(this.channelID, portDataSize, 1000, out receivedData) &&
                            receivedData != null)
                        {
                            // An empty array fails this assertion; the catch below then resets the
                            // counter and queues an empty frame.
                            Assert.IsPositive(receivedData.Length);

                            internalCounter++;

                            // Single-word reads go straight to ProcessInputData, which in
                            // FrameProtocol requires exactly InputDataSize words, so this path
                            // fits protocols whose unit is one word.
                            if (receivedData.Length == 1)
                            {
                                int cnt = 0;
                                // Spins without sleeping until the protocol reports that it is not
                                // processing input; cnt only counts the spins.
                                while (this.protocol.IsProcessingInput == true)
                                {
                                    cnt++;
                                    // keep in loop till it returns false
                                }

                                // Protocol reads
                                ResponseFrame receivedFrame = this.protocol.ProcessInputData(receivedData);
                                // Frame completed protocol calls back a response handling to analyse response frame
                                if (receivedFrame != null)
                                {
                                    this.responseQueue.Push(receivedFrame);
                                }

                                DebugWarning(Identification + ". Execute End." +
                                            ((receivedFrame != null) ? "rf.id:" + receivedFrame.ID : "") +
                                            ". internalCounter=" + internalCounter);

                            }
                            else // receivedData.Length > 1
                            {
                                // Multi-word reads are handed out from offset 0. FrameProtocol's
                                // version copies InputDataSize words at a time and returns on the
                                // first frame. With InputDataSize 2 and six words where a frame
                                // completes after words 2 and 3, the first call returns that frame
                                // at offset 4, and the second call consumes words 4 and 5 and
                                // returns null.
                                int offset = 0;

                                // This loop depends on ProcessInputMultiData advancing offset; a
                                // protocol that does not is left after one call.
                                while (offset < receivedData.Length)
                                {
                                    int previousOffset = offset;

                                    // Protocol reads
                                    ResponseFrame receivedFrame = this.protocol.ProcessInputMultiData(receivedData, ref offset);

                                    // Frame completed protocol calls back a response handling to analyse response frame
                                    if (receivedFrame != null)
                                    {
                                        this.responseQueue.Push(receivedFrame);
                                    }

                                    // The check also stops the loop if offset moves backwards.
                                    if (offset <= previousOffset)
                                    {
                                        log.Warning(string.Format("Protocol did not advance offset in '{0}'", Identification));
                                        break;
                                    }
                                }
                            }

                            // Lowered only after the whole array has been processed, so the
                            // counter stays raised for exactly the span of protocol work.
                            internalCounter--;
                        }
                    }
                    catch (Exception e)
                    {
                        // Reset rather than decremented, because the exception can come before the
                        // increment, as with the length assertion, or after it.
                        internalCounter = 0;
                        log.Warning(string.Format("Exception '{0}' caught by '{1}'", e.Message, Identification));
                        // A default-constructed ResponseFrame is queued so that the response queue
                        // still receives an entry for the failed pass.
                        this.responseQueue.Push(new ResponseFrame());
                    }
                }
                else
                {
                    // Port closed: no read is attempted.
                    delay = 1000;
                }

                return delay;
            }
        }

        /// <summary>
        /// Cancel response control thread
        /// </summary>
        protected override void CancelExecute()
        {
            // Cancels a blocked ReceiveData so that the current Execute pass can return.
            port.CancelReceive();
        }

        #endregion
    }
}
