/*
 * Encodes commands as byte frames for a device and decodes its replies through a byte-by-byte
 * state machine. ProcessOutputData looks up the outgoing command in the command table and writes
 * its text, arguments and a CR terminator. It also stores the command's expected response format,
 * which arms the decoder. Incoming bytes reach the decoder through SaveInputData followed by
 * repeated ParseInputData calls, through ProcessInputMultiData scanning an array, or through
 * ProcessInputData directly; each decoding step consumes one byte and yields a ResponseFrame only
 * when a complete reply or a NACK has been recognised. All paths share the same decoding fields,
 * so a command must be sent before its reply is fed in, and a decoding error resets the state and
 * drops the rest of that reply until the next send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmetra.TORRAFEN.DeviceDriver;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.DeviceManagement.Components.Devices;
using Selmetra.TORRAFEN.SubsystemControl.Classes;

namespace PrismPlugin
{
    /// <summary>
    /// Implements the byte-oriented IProtocol for one device connection; an instance tracks a
    /// single outstanding command in lastCommand and decodes its reply, so sending a second command
    /// before the first reply finishes replaces the expected format mid-reply.
    /// </summary>
    public class SelmetraPrismProtocol : IProtocol<byte>, IDentifialble
    {
        /// <summary>
        /// Shared by all instances; the Debug helpers below write to it only when full logging is
        /// on.
        /// </summary>
        private static ILogger log = Logger.GetLogger(2);

        /// <summary>
        /// Phs separates the command text from its first argument in ProcessOutputData, while Pds
        /// joins arguments and, in Ascii1 replies, ends the length prefix.
        /// </summary>
        public const byte Phs = 0x20; // ' ' Command/Response frame header
        public const byte Pds = 0x2C; // ',' Data Separator
        public const byte Pas = 0x3B; // ';' Data Array Token
        public const byte Pmt = 0x0D; // CR terminator
        /// <summary>
        /// In block replies the decoder discards everything before this byte and counts header
        /// positions from the byte after it.
        /// </summary>
        public const byte Bst = 0x23; // '#' Block Format Start Token

        /// <summary>
        /// Status digit that starts each reply: the decoder accepts '0' to '6', treats only
        /// SelmetraAck as success and turns any other digit into a NACK frame carrying that digit.
        /// </summary>
        private enum SelmetraResponseStatus
        {
            SelmetraAck = 0x30, // '0'
            SelmetraNackSyntaxError = 0x31, // '1'
            SelmetraNackExecutionError = 0x32, // '2'
            SelmetraNackSyncError = 0x33, // '3'
            SelmetraNackCommError = 0x34, // '4'
            SelmetraNackUnknown = 0x35, // '5'
            SelmetraNackTestFailed = 0x36 // '6'
        };

        /// <summary>
        /// Idle waits for the status digit and ResponseStatusReceived for its CR. DataReceiving
        /// dispatches on responseFormat, and the Block states walk the header, payload, checksum
        /// and final CR in that order.
        /// </summary>
        private enum ReceiveState
        {
            Idle,
            ResponseStatusReceived,
            DataReceiving,
            BlockHeaderReceiving,
            BlockDataReceiving,
            BlockDirtyDataReceiving,
            ChecksumReceiving,
            TerminatorReceiving
        };

        /// <summary>
        /// Maps a command ID to its wire text, response format and block length info; filled once
        /// in the constructor and only read afterwards.
        /// </summary>
        private Dictionary<long, SelmetraPrismCommandInfo> commandDictionary = new Dictionary<long, SelmetraPrismCommandInfo>();
        /// <summary>
        /// Private and never reassigned in the class, so DebugLog, DebugInfo and DebugWarning
        /// return without logging.
        /// </summary>
        private bool enablefulllog = false;

        private void DebugLog(string txt)
        {
            if (!enablefulllog) return;
            log.Debug(txt);
        }

        private void DebugInfo(string txt)
        {
            if (!enablefulllog) return;
            log.Info(txt);
        }

        private void DebugWarning(string txt)
        {
            if (!enablefulllog) return;
            log.Debug(txt);
        }
        /// <summary>
        /// Command whose reply is being decoded; set by ProcessOutputData and cleared at the end of
        /// a frame or by Reset. Its ResponseId labels the finished frame.
        /// </summary>
        private SelmetraPrismCommandInfo lastCommand = null;

        /// <summary>
        /// Gate for the decoder: true from ProcessOutputData until a frame or NACK completes or
        /// Reset runs. Bytes arriving while it is false are only logged.
        /// </summary>
        private bool waitingForResponse = false;

        /// <summary>
        /// Copied from the command at send time; the Ascii1 branch overwrites it with
        /// BlockFixedLength1 in the middle of a reply, and the next send restores it from the
        /// table.
        /// </summary>
        private SelmetraPrismResponseFormat responseFormat = SelmetraPrismResponseFormat.NoData;
        /// <summary>
        /// Meaning depends on the format: for BlockVarLength it is the header position of the high
        /// length byte, for BlockFixedLength the payload length, and for BlockFixedLength1 the
        /// length parsed from the reply.
        /// </summary>
        private int blockLengthInfo = 0;
        /// <summary>
        /// Payload length that BlockDataReceiving waits for, compared against responseData.Count.
        /// </summary>
        private int blockLength = 0;
        /// <summary>
        /// Position counter reused by several states; zeroed on send and at each '#' block start.
        /// </summary>
        private int byteCounter = 0;
        /// <summary>
        /// Eight-bit sum of payload bytes, wrapping modulo 256; zeroed only by ProcessOutputData.
        /// </summary>
        private byte checksum = 0;
        /// <summary>
        /// Set from bit 7 of the block header and passed into the ResponseFrame; Idle clears it and
        /// Reset sets it.
        /// </summary>
        private bool lastBlock = false;

        private ReceiveState receiveState1 = ReceiveState.Idle;
        /// <summary>
        /// Every assignment goes through this property so that each state change shows up in the
        /// full debug log.
        /// </summary>
        private ReceiveState receiveState
        {
            get { return receiveState1; }
            set { receiveState1 = value; DebugLog(" changing receive state to " + value); }
        }
        /// <summary>
        /// Bytes consumed since the last finished frame, reported as lost bytes when decoding
        /// fails.
        /// </summary>
        private int undecodedBytes = 0;
        private byte responseStatus = 0;

        /// <summary>
        /// Every byte of the reply in progress, cleared only when a frame completes in
        /// ProcessInputData.
        /// </summary>
        private List<byte> undecodedBytesList = new List<byte>();

        /// <summary>
        /// Guarded by processingLockObject and exposed through IsProcessingInput so other threads
        /// can see whether a decoding step is running.
        /// </summary>
        private bool isProcessingInput;
        /// <summary>
        /// True after Reset until the next ProcessOutputData call; bytes decoded in between log a
        /// warning.
        /// </summary>
        private bool resetactivated = false;
        /// <summary>
        /// Bytes stored by SaveInputData and drained one at a time by ParseInputData; Reset
        /// discards whatever is still queued.
        /// </summary>
        private IDeque<byte> inputBuffer = new Deque<byte>();

        /// <summary>
        /// Accumulates the payload of the reply in progress; Idle clears it and the finished frame
        /// takes its bytes.
        /// </summary>
        private IDeque<byte> responseData = new Deque<byte>();

        /// <summary>
        /// Judges each byte of a BlockDirty payload and reports when the node data has ended or is
        /// invalid.
        /// </summary>
        private SelmetraSetupNodeCheck selmetraSetupNodeCheck = new SelmetraSetupNodeCheck();
        /// <summary>
        /// Guards isProcessingInput; ProcessInputData1 holds it for its whole run, while
        /// ProcessInputData and ProcessOutputData lock on the instance instead.
        /// </summary>
        private object processingLockObject = new object();

        /// <summary>
        /// Public record of every byte passed to ProcessInputData, never cleared by this class;
        /// when it is empty, the next byte is logged as the start of a new reply.
        /// </summary>
        public List<byte> AllIncommingBytes = new List<byte>();

        /// <summary>
        /// Registers each command the protocol can send. Dictionary.Add throws on a duplicate key,
        /// so every command ID must be distinct. Several entries share the same text, such as the
        /// two RP, QW and QS entries, and differ only in response format, so the way a reply is
        /// parsed depends on which ID is sent, not on the text.
        /// </summary>
        public SelmetraPrismProtocol(string identification)
        {
            Identification = identification;
            // Set here and not changed anywhere else in this class.
            Flawless = true;

            commandDictionary.Add((long)SelmetraPrismCommands.Md, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Md, "MD", SelmetraPrismResponseFormat.NoData, 0));
            // An empty command text makes ProcessOutputData send only the data items and the CR,
            // without a command prefix or space.
            commandDictionary.Add((long)SelmetraPrismCommands.Break, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Break, string.Empty, SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.Ky, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Ky, "KY", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.At, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.At, "AT", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.Cv, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Cv, "CV", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.Ho, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Ho, "HO", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.Id, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Id, "ID", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.Is, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Is, "IS", SelmetraPrismResponseFormat.Ascii, 2));
            commandDictionary.Add((long)SelmetraPrismCommands.Qm, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Qm, "QM", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.Qi, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Qi, "QI", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.RpMeasure, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.RpMeasure, "RP", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.RpOperate, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.RpOperate, "RP", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.Qv, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Qv, "QV", SelmetraPrismResponseFormat.Ascii, 0));
            // A BlockVarLength reply is accepted only when the command's BlockLengthInfo is above
            // zero; otherwise the first data byte after the ACK line throws and the decoder
            // resets.
            commandDictionary.Add((long)SelmetraPrismCommands.QwDirectFormat, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QwDirectFormat, "QW", SelmetraPrismResponseFormat.BlockVarLength, 2));
            commandDictionary.Add((long)SelmetraPrismCommands.QwTextFormat, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QwTextFormat, "QW", SelmetraPrismResponseFormat.Ascii, 2));
            // Ascii1 replies start as text and switch to a fixed-length tail once a comma ends the
            // length prefix.
            commandDictionary.Add((long)SelmetraPrismCommands.Qp, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.Qp, "QP", SelmetraPrismResponseFormat.Ascii1, 0));
            // BlockDirty replies end when selmetraSetupNodeCheck reports success, not at a length
            // given in the reply.
            commandDictionary.Add((long)SelmetraPrismCommands.QsDirty, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QsDirty, "QS", SelmetraPrismResponseFormat.BlockDirty, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.QsBlock, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QsBlock, "QS", SelmetraPrismResponseFormat.BlockVarLength, 3));
            // The command text here is "0", so a frame with data is that text, a space and the
            // comma-joined arguments.
            commandDictionary.Add((long)SelmetraPrismCommands.QioDataValue, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QioDataValue, "0", SelmetraPrismResponseFormat.BlockVarLength, 2));

            commandDictionary.Add((long)SelmetraPrismCommands.SoOperateInterface, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.SoOperateInterface, "SO", SelmetraPrismResponseFormat.NoData, 0));
            // The number is part of the command text, so a frame without data is sent as that text
            // and CR alone.
            commandDictionary.Add((long)SelmetraPrismCommands.PcB1200, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PcB1200, "PC 1200", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.PcB19200, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PcB19200, "PC 19200", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.PcB, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PcB, "PC", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.RsOutputToZero, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.RsOutputToZero, "RS", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.SsOutputOffOnFrontPanelRelease, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.SsOutputOffOnFrontPanelRelease, "SS", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.PsPressOk, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PsPressOk, "PS", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.QioDataValueNoConfirmation, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QioDataValueNoConfirmation, string.Empty, SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.PwWatchdog, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PwWatchdog, "PW", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.QioDataValueConfirmation, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QioDataValueConfirmation, string.Empty, SelmetraPrismResponseFormat.NoData, 0));


        }

        #region IProtocol Members
        public string Identification { get; private set; }

        public bool Flawless { get; set; }

        /// <summary>
        /// The decoder handles one byte per step, matching ParseInputData and
        /// ProcessInputMultiData, which feed it single-byte arrays.
        /// </summary>
        public int InputDataSize
        {
            get { return 1; }
        }

        /// <summary>
        /// Both accessors take processingLockObject; ProcessInputData1 sets this while already
        /// holding that lock, which Monitor allows on the same thread.
        /// </summary>
        public bool IsProcessingInput
        {
            get
            {
                lock (processingLockObject)
                {
                    return isProcessingInput;
                }
            }
            private set
            {
                lock (processingLockObject)
                {
                    isProcessingInput = value;
                }
            }
        }

        public bool ResetProtocolActivated
        {
            get { return resetactivated; }
            set { resetactivated = false; }
        }

        /// <summary>
        /// Returns the decoder to Idle and stops waiting for a reply. It runs after any decoding
        /// exception, so the remaining bytes of that reply are then logged as unexpected. It leaves
        /// responseFormat, blockLengthInfo, byteCounter, checksum and undecodedBytesList as they
        /// are; ProcessOutputData re-initialises all of these except the list on the next send.
        /// </summary>
        public void Reset()
        {
            DebugLog("!!!!!!!!!!!!!!!!!!RESETING SelmetraPrismProtocol!!!");
            lastCommand = null;
            waitingForResponse = false;
            responseStatus = 0;
            blockLength = 0;
            // Idle sets this back to false when the next reply starts.
            lastBlock = true;
            responseData.Clear();
            undecodedBytes = 0;
            receiveState = ReceiveState.Idle;
            // Queued bytes from SaveInputData are dropped as well and are never decoded.
            inputBuffer.Clear();
            // Stays true until ProcessOutputData clears it, so ResetProtocolActivated reports that
            // a reset happened since the last send.
            resetactivated = true;
        }

        /// <summary>
        /// Always returns null; a frame can only come from a later ParseInputData call.
        /// </summary>
        public ResponseFrame SaveInputData(byte[] receivedData)
        {
            // Only stores the bytes; ParseInputData decodes them one by one.
            inputBuffer.PushArray(receivedData);
            return null;
        }

        /// <summary>
        /// Decodes at most one queued byte per call and returns null when the queue is empty or the
        /// reply is still incomplete, so a caller must keep calling until the queue is empty to see
        /// every frame.
        /// </summary>
        public ResponseFrame ParseInputData()
        {
            ResponseFrame responseFrame = null;
            if (inputBuffer.Count > 0)
            {
                // PopFront takes the oldest byte, so bytes are decoded in arrival order.
                var receivedData = new byte[1] { inputBuffer.PopFront() };
                responseFrame = ProcessInputData(receivedData);
            }
            return responseFrame;
        }

        int inputOffset;
        /// <summary>
        /// Decodes bytes from offset onward until one completes a frame, then writes back the index
        /// after that byte so the caller can resume. For example, with ten bytes, offset 0 and a
        /// frame finishing at index 3, it returns that frame and sets offset to 4. If no frame
        /// finishes, offset becomes the array length and null is returned.
        /// </summary>
        public ResponseFrame ProcessInputMultiData(byte[] receivedData, ref int offset)
        {
            // A one-byte array is decoded directly and offset is left unchanged; inputOffset is
            // zeroed because ProcessInputData1 reads at that index.
            if (receivedData.Length == 1)
            {
                inputOffset = 0;
                return ProcessInputData(receivedData);
            }

            inputOffset = offset;
            ResponseFrame result = null;

            // Stops at the first frame so that bytes of a following reply stay unconsumed for the
            // next call.
            while (result == null && inputOffset < receivedData.Length)
            {
                result = ProcessInputData(new byte[1] { receivedData[inputOffset] });
                inputOffset++;
            }

            offset = inputOffset;
            return result;
        }

        /// <summary>
        /// Debug-log bookkeeping only: lastCount is the size of AllIncommingBytes after the
        /// previous byte, and internalCounter counts decoding steps.
        /// </summary>
        int lastCount = 0;
        int internalCounter = 0;

        /// <summary>
        /// Decodes one byte, receivedData[0]; any further bytes in the array only affect a log
        /// line. The byte drives the state machine only while a command awaits its reply. The
        /// method returns a ResponseFrame when that byte finishes an ACK reply or its CR completes
        /// a NACK, and null otherwise. Any exception from decoding is caught, logged with the count
        /// of lost bytes, and followed by Reset.
        /// </summary>
        public ResponseFrame ProcessInputData(byte[] receivedData)
        {
            {
                IsProcessingInput = true;
                // An empty history list marks the first byte seen, so the consistency counter
                // starts again from zero.
                if (AllIncommingBytes.Count == 0)
                {
                    DebugWarning("RESETING lastCount, new command? this.waitingForResponse = " + waitingForResponse.ToString() + " this.receiveState=" + receiveState + " received data size is " + receivedData.Length + " received data: " + receivedData[0]);

                    lastCount = 0;
                }
                internalCounter++;
                if (receivedData.Length > 1)
                {
                    DebugLog(string.Format("received data buffer length = {0}", receivedData.Length));
                }

                ResponseFrame responseFrame = null;
                bool endOfFrame = false;
                byte data = 0;
                data = receivedData[0];

                undecodedBytesList.Add(data);
                AllIncommingBytes.Add(data);

                // Because lastCount is set to the list size after each byte, this mismatch shows
                // only when AllIncommingBytes is changed from outside between calls.
                if (lastCount != AllIncommingBytes.Count - 1)
                {
                    DebugLog("!!!!!!!!!!!!!!!! LASTCOUNT = " + lastCount + " DataBuffer = " + AllIncommingBytes.Count);
                }

                lastCount = AllIncommingBytes.Count;

                DebugWarning("***************** ProcessInputData BEGIN ************ internalCounter=" + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X") + " *********************");
                DebugLog("******* AllIncommingBytes size = " + AllIncommingBytes.Count + " data = 0x" + data.ToString("X") + " InternalCounter = " + internalCounter + " waitingForResponse = " + waitingForResponse.ToString());

                // Counted before decoding so that a failing byte is included in the lost-bytes
                // count.
                undecodedBytes++;
                try
                {
                    // Locks on the instance, the same lock ProcessOutputData takes, so a send
                    // cannot change the expected format while a byte is being decoded.
                    lock (this)
                    {
                        if (resetactivated)
                        {
                            log.Warning("ProcessInputData after reset");
                        }

                        // Bytes with no command outstanding are dropped; this includes the rest of
                        // a reply after a decoding error.
                        if (waitingForResponse)
                        {

                            switch (receiveState)
                            {
                                // Start of a reply: clears the previous reply's status, length,
                                // last-block flag and payload before reading the status digit.
                                case ReceiveState.Idle:
                                    responseStatus = 0;
                                    blockLength = 0;
                                    lastBlock = false;
                                    responseData.Clear();
                                    // A CR seen here while byteCounter is still 0, as it is after
                                    // a send, is skipped as a stray terminator; any byte outside
                                    // '0' to '6' aborts the reply.
                                    if ((byteCounter == 0) && (data == Pmt))
                                    {
                                        receiveState = ReceiveState.Idle;
                                    }
                                    else if ((data >= '0') && (data <= '6'))
                                    {
                                        responseStatus = data;
                                        receiveState = ReceiveState.ResponseStatusReceived;
                                    }
                                    else
                                        throw new SmartException("Unknown response id received - 0x" + data.ToString("X"), this);
                                    break;
                                case ReceiveState.ResponseStatusReceived:
                                    // The status digit must be followed directly by CR, so an ACK
                                    // for a NoData command is just the two bytes '0' and CR.
                                    if (data == '\r')
                                    {
                                        // Any non-ACK digit ends the reply at once with a NACK
                                        // frame carrying the status byte; lastCommand stays set
                                        // and the endOfFrame handling below does not run.
                                        if (responseStatus != (byte)SelmetraResponseStatus.SelmetraAck)
                                        {
                                            receiveState = ReceiveState.Idle;

                                            responseFrame = new ResponseFrame((long)ResponseId.SelmetraNack, responseStatus);
                                            if (log.IsDebugEnabled)
                                            {
                                                log.Debug(string.Format("Response NACK frame received [ cmd={0}, status={1} ]", (SelmetraPrismCommands)lastCommand.CommandId, (SelmetraResponseStatus)responseStatus));
                                            }
                                            waitingForResponse = false;
                                        }
                                        else if (responseFormat == SelmetraPrismResponseFormat.NoData)
                                        {
                                            // An ACK for a NoData command is complete with this CR
                                            // and yields a frame without payload.
                                            endOfFrame = true;
                                        }
                                        else
                                            receiveState = ReceiveState.DataReceiving;
                                    }
                                    else
                                        throw new SmartException("Unknown terminator received - 0x" + data.ToString("X"), this);
                                    break;
                                // Data after the ACK line is parsed according to the response
                                // format copied from the command at send time.
                                case ReceiveState.DataReceiving:
                                    switch (responseFormat)
                                    {
                                        // Text reply: every byte up to the next CR is payload; the
                                        // CR itself is not stored.
                                        case SelmetraPrismResponseFormat.Ascii:
                                            if (data == '\r')
                                            {
                                                endOfFrame = true;
                                            }
                                            else
                                                responseData.PushBack(data);
                                            break;
                                        case SelmetraPrismResponseFormat.Ascii1:
                                            // The comma ends a decimal length prefix; for example,
                                            // the text 12 followed by a comma gives
                                            // blockLengthInfo 12. Non-numeric text makes
                                            // Convert.ToInt32 throw, which resets the decoder.
                                            if (data == Pds)
                                            {
                                                // The prefix is taken out for parsing and pushed
                                                // back along with the comma, so the final payload
                                                // still begins with the length and comma.
                                                byte[] array = responseData.PopArray();
                                                int length = Convert.ToInt32(Encoding.UTF8.GetString(array));
                                                responseData.PushArray(array);
                                                responseData.PushBack(data);
                                                // Later bytes of this reply are then handled by the
                                                // fixed-length branch below.
                                                responseFormat = SelmetraPrismResponseFormat.BlockFixedLength1;
                                                blockLengthInfo = length;
                                                byteCounter = 0;
                                            }
                                            else
                                                responseData.PushBack(data);
                                            break;
                                        // Stores bytes until byteCounter exceeds the parsed
                                        // length, so blockLengthInfo plus one bytes follow the
                                        // comma; with length 12, the 13th byte is stored too and
                                        // ends the frame. A length of 0 makes the first byte
                                        // throw.
                                        case SelmetraPrismResponseFormat.BlockFixedLength1:
                                            if (blockLengthInfo > 0)
                                            {
                                                responseData.PushBack(data);
                                                byteCounter++;
                                                if (byteCounter > blockLengthInfo)
                                                {
                                                    endOfFrame = true;
                                                }
                                            }
                                            else
                                                throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                            break;
                                        // Variable-length block: bytes before '#' are discarded,
                                        // and '#' starts the header with byteCounter at 0 for the
                                        // next byte.
                                        case SelmetraPrismResponseFormat.BlockVarLength:
                                            if (blockLengthInfo > 0)
                                            {
                                                if (data == Bst)
                                                {
                                                    byteCounter = 0;
                                                    receiveState = ReceiveState.BlockHeaderReceiving;
                                                }
                                            }
                                            else
                                                throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                            break;
                                        // Fixed-length block: '#' sets the expected payload length
                                        // to blockLengthInfo. The byte after '#' is skipped, since
                                        // byteCounter goes from 0 to 1 on '#' and the next byte
                                        // switches to BlockDataReceiving without being stored.
                                        case SelmetraPrismResponseFormat.BlockFixedLength:
                                            if (blockLengthInfo > 0)
                                            {
                                                if (data == Bst)
                                                {
                                                    byteCounter = 0;
                                                    blockLength = blockLengthInfo;
                                                }
                                                if (byteCounter == 1)
                                                    receiveState = ReceiveState.BlockDataReceiving;
                                                else
                                                    byteCounter++;
                                            }
                                            else
                                                throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                            break;
                                        // Dirty block: '#' and the byte after it are handled as in
                                        // the fixed-length branch, and the node checker is then
                                        // reset so each block is judged from its start.
                                        case SelmetraPrismResponseFormat.BlockDirty:
                                            if (data == Bst)
                                            {
                                                byteCounter = 0;
                                            }
                                            if (byteCounter == 1)
                                            {
                                                selmetraSetupNodeCheck.Reset();
                                                receiveState = ReceiveState.BlockDirtyDataReceiving;
                                            }
                                            else
                                                byteCounter++;
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                // Header positions count from 0 at the first byte after '#'.
                                // Position 1 carries the last-block flag in bit 7, and positions
                                // blockLengthInfo and blockLengthInfo plus one carry the payload
                                // length, high byte first. With blockLengthInfo 2 and header bytes
                                // 00 81 01 02, lastBlock becomes true and blockLength 0x0102,
                                // which is 258. Header bytes are neither stored nor summed.
                                case ReceiveState.BlockHeaderReceiving:
                                    if (byteCounter == 1)
                                        lastBlock = (data & 0x80) > 0;
                                    if (byteCounter == blockLengthInfo)
                                        blockLength = data << 8;
                                    if (byteCounter == blockLengthInfo + 1)
                                    {
                                        blockLength |= data;
                                        receiveState = ReceiveState.BlockDataReceiving;
                                        if (log.IsDebugEnabled)
                                        {
                                            log.Debug("Blocklength = 0x" + blockLength.ToString("X"));
                                        }
                                    }
                                    byteCounter++;
                                    break;
                                // Payload bytes are summed into checksum and stored until
                                // responseData holds blockLength of them; a zero length aborts the
                                // reply.
                                case ReceiveState.BlockDataReceiving:
                                    if (blockLength > 0)
                                    {
                                        // The byte sum wraps; for example, payload bytes 0xF0 and
                                        // 0x20 give checksum 0x10.
                                        checksum += data;
                                        responseData.PushBack(data);
                                        // responseData was cleared in Idle and header bytes are
                                        // not stored, so its count is the payload length received
                                        // so far.
                                        if (responseData.Count == blockLength)
                                        {
                                            // Only the variable-length format is followed by a
                                            // checksum byte; the fixed-length format goes straight
                                            // to the CR.
                                            if (responseFormat == SelmetraPrismResponseFormat.BlockVarLength)
                                                receiveState = ReceiveState.ChecksumReceiving;
                                            if (responseFormat == SelmetraPrismResponseFormat.BlockFixedLength)
                                                receiveState = ReceiveState.TerminatorReceiving;
                                        }
                                    }
                                    else
                                        throw new SmartException(string.Format("This response type requires blockLength > 0 but was {0}", blockLength), this);
                                    break;
                                // Every dirty byte is stored and passed to the checker. Once it
                                // reports success only the CR is expected, and a failed check
                                // aborts the reply with the node id.
                                case ReceiveState.BlockDirtyDataReceiving:
                                    responseData.PushBack(data);
                                    SelmetraSetupNodeCheck.NodeCheckResult result = selmetraSetupNodeCheck.CheckNodeByte(data);
                                    if (result == SelmetraSetupNodeCheck.NodeCheckResult.dnrcr_Success)
                                    {
                                        receiveState = ReceiveState.TerminatorReceiving;
                                    }
                                    else if (result == SelmetraSetupNodeCheck.NodeCheckResult.dnrcr_Failed)
                                        throw new SmartException(string.Format("Invalid node detected, id={0}", selmetraSetupNodeCheck.NodeId), this);
                                    break;
                                // The single byte after a variable-length payload must equal the
                                // wrapped sum of the payload bytes.
                                case ReceiveState.ChecksumReceiving:
                                    if (checksum == data)
                                        receiveState = ReceiveState.TerminatorReceiving;
                                    else
                                        throw new SmartException("Invalid checksum 0x" + data.ToString("X"), this);
                                    break;
                                // Block replies end with CR; any other byte here aborts the reply.
                                case ReceiveState.TerminatorReceiving:
                                    if (data == Pmt)
                                    {
                                        endOfFrame = true;
                                    }
                                    else
                                        throw new SmartException("Block termination error - 0x" + data.ToString("X"), this);
                                    break;
                            }
                        }
                        else
                            log.Warning("Unexpected data: 0x" + data.ToString("X"));
                    }

                    // A finished reply becomes a frame labelled with the command's ResponseId;
                    // without a lastCommand no frame is built. Either way the decoder returns to
                    // Idle and stops waiting, so further bytes are ignored until the next send.
                    if (endOfFrame)
                    {
                        if (log.IsDebugEnabled)
                        {
                            DebugLog(
                                lastCommand == null ?
                                string.Format("Last command is null??. Response frame received [ status={0}, datalength={1} ]", (SelmetraResponseStatus)responseStatus, responseData.Count)
                                : string.Format("Response frame received [ cmd={0}, status={1}, datalength={2} ]", (SelmetraCommands)lastCommand.CommandId, (SelmetraResponseStatus)responseStatus, responseData.Count));

                        }
                        if (lastCommand != null)
                        {
                            DebugLog(string.Format("Creating ResponseFrame [ cmd={0}, datalength={1} ]", (SelmetraCommands)lastCommand.CommandId, responseData.Count));

                            // An empty payload is passed as null rather than as an empty array.
                            responseFrame = new ResponseFrame(lastCommand.ResponseId, responseData.Count > 0 ? responseData.PopArray() : null, lastBlock);
                        }
                        else
                        {
                            responseFrame = null;
                        }
                        receiveState = ReceiveState.Idle;
                        undecodedBytes = 0;
                        undecodedBytesList.Clear();
                        lastCommand = null;
                        waitingForResponse = false;

                    }
                }
                catch (Exception e)
                {
                    // Any exception from the state machine ends up here, so decoding errors never
                    // reach the caller; the returned frame stays null unless it was set before the
                    // failure.
                    log.Warning(string.Format("Unable to process input data :: [ lost bytes={0}, state={1} ]. Exception message is {2}.", undecodedBytes, receiveState, e.Message));

                    Reset();
                }

                if (responseFrame == null)
                    DebugLog("ProcessInputDataN - processing input END. InternalCounter = " + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X") + ". State = " + receiveState + " NO RESPONSE FRAME");
                else
                    DebugLog("ProcessInputData - processing input END. InternalCounter = " + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X") + ". State = " + receiveState + " 1 RESPONSE FRAME");


                // While an ID reply is still being collected, its payload so far is decoded as
                // text for the full debug log. After a frame finishes lastCommand is null, so this
                // runs only mid-reply.
                if ((lastCommand != null) && (lastCommand.CommandId == (long)SelmetraPrismCommands.Id) && (responseData.Count > 0))
                {
                    var dqCloned = responseData.Clone();
                    var serialNumber = Encoding.UTF8.GetString(dqCloned.PopArray());
                    DebugWarning("Identification string was " + serialNumber + " internalCounter=" + internalCounter + " LinternalCounter=" + internalCounter);
                }
                // Cleared on every path, including after a caught exception.
                IsProcessingInput = false;

                DebugWarning("***************** ProcessInputData END ************ internalCounter=" + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X") + " *********************");
                return responseFrame;
            }
        }

        /// <summary>
        /// Runs the same state machine as ProcessInputData, with four differences: it holds
        /// processingLockObject for the whole call, reads the byte at inputOffset instead of index
        /// 0, logs every byte, and does not record bytes in AllIncommingBytes or
        /// undecodedBytesList.
        /// </summary>
        public ResponseFrame ProcessInputData1(byte[] receivedData)
        {
            lock (processingLockObject)
            {
                IsProcessingInput = true;
                internalCounter++;
                if (receivedData.Length > 1)
                {
                    DebugLog(string.Format("received data buffer length = {0}", receivedData.Length));
                }

                ResponseFrame responseFrame = null;
                bool endOfFrame = false;
                byte data = 0;

                // inputOffset is the field ProcessInputMultiData leaves behind, so a one-byte
                // array needs it at 0, which is what ProcessInputMultiData sets for single bytes.
                data = receivedData[inputOffset];
                log.Debug("received " + data + ". undecodedBytes=" + undecodedBytes);

                undecodedBytes++;
                try
                {
                    lock (this)
                    {
                        if (resetactivated)
                        {
                            log.Warning("ProcessInputData after reset");
                        }

                        if (waitingForResponse)
                        {

                            // State handling matches ProcessInputData case by case; the byte
                            // layouts are described there.
                            switch (receiveState)
                            {
                                case ReceiveState.Idle:
                                    responseStatus = 0;
                                    blockLength = 0;
                                    lastBlock = false;
                                    responseData.Clear();
                                    if ((byteCounter == 0) && (data == Pmt))
                                    {
                                        receiveState = ReceiveState.Idle;
                                    }
                                    else if ((data >= '0') && (data <= '6'))
                                    {
                                        responseStatus = data;
                                        receiveState = ReceiveState.ResponseStatusReceived;
                                    }
                                    else
                                        throw new SmartException("Unknown response id received - 0x" + data.ToString("X"), this);
                                    break;
                                case ReceiveState.ResponseStatusReceived:
                                    if (data == '\r')
                                    {
                                        if (responseStatus != (byte)SelmetraResponseStatus.SelmetraAck)
                                        {
                                            receiveState = ReceiveState.Idle;

                                            responseFrame = new ResponseFrame((long)ResponseId.SelmetraNack, responseStatus);
                                            if (log.IsDebugEnabled)
                                            {
                                                log.Debug(string.Format("Response NACK frame received [ cmd={0}, status={1} ]", (SelmetraPrismCommands)lastCommand.CommandId, (SelmetraResponseStatus)responseStatus));
                                            }
                                            waitingForResponse = false;
                                        }
                                        else if (responseFormat == SelmetraPrismResponseFormat.NoData)
                                        {
                                            endOfFrame = true;
                                        }
                                        else
                                            receiveState = ReceiveState.DataReceiving;
                                    }
                                    else
                                        throw new SmartException("Unknown terminator received - 0x" + data.ToString("X"), this);
                                    break;
                                case ReceiveState.DataReceiving:
                                    switch (responseFormat)
                                    {
                                        case SelmetraPrismResponseFormat.Ascii:
                                            if (data == '\r')
                                            {
                                                endOfFrame = true;
                                            }
                                            else
                                                responseData.PushBack(data);
                                            break;
                                        case SelmetraPrismResponseFormat.Ascii1:
                                            if (data == Pds)
                                            {
                                                byte[] array = responseData.PopArray();
                                                int length = Convert.ToInt32(Encoding.UTF8.GetString(array));
                                                responseData.PushArray(array);
                                                responseData.PushBack(data);
                                                responseFormat = SelmetraPrismResponseFormat.BlockFixedLength1;
                                                blockLengthInfo = length;
                                                byteCounter = 0;
                                            }
                                            else
                                                responseData.PushBack(data);
                                            break;
                                        case SelmetraPrismResponseFormat.BlockFixedLength1:
                                            if (blockLengthInfo > 0)
                                            {
                                                responseData.PushBack(data);
                                                byteCounter++;
                                                if (byteCounter > blockLengthInfo)
                                                {
                                                    endOfFrame = true;
                                                }
                                            }
                                            else
                                                throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                            break;
                                        case SelmetraPrismResponseFormat.BlockVarLength:
                                            if (blockLengthInfo > 0)
                                            {
                                                if (data == Bst)
                                                {
                                                    byteCounter = 0;
                                                    receiveState = ReceiveState.BlockHeaderReceiving;
                                                }
                                            }
                                            else
                                                throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                            break;
                                        case SelmetraPrismResponseFormat.BlockFixedLength:
                                            if (blockLengthInfo > 0)
                                            {
                                                if (data == Bst)
                                                {
                                                    byteCounter = 0;
                                                    blockLength = blockLengthInfo;
                                                }
                                                if (byteCounter == 1)
                                                    receiveState = ReceiveState.BlockDataReceiving;
                                                else
                                                    byteCounter++;
                                            }
                                            else
                                                throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                            break;
                                        case SelmetraPrismResponseFormat.BlockDirty:
                                            if (data == Bst)
                                            {
                                                byteCounter = 0;
                                            }
                                            if (byteCounter == 1)
                                            {
                                                selmetraSetupNodeCheck.Reset();
                                                receiveState = ReceiveState.BlockDirtyDataReceiving;
                                            }
                                            else
                                                byteCounter++;
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case ReceiveState.BlockHeaderReceiving:
                                    if (byteCounter == 1)
                                        lastBlock = (data & 0x80) > 0;
                                    if (byteCounter == blockLengthInfo)
                                        blockLength = data << 8;
                                    if (byteCounter == blockLengthInfo + 1)
                                    {
                                        blockLength |= data;
                                        receiveState = ReceiveState.BlockDataReceiving;
                                        if (log.IsDebugEnabled)
                                        {
                                            log.Debug("Blocklength = 0x" + blockLength.ToString("X"));
                                        }
                                    }
                                    byteCounter++;
                                    break;
                                case ReceiveState.BlockDataReceiving:
                                    if (blockLength > 0)
                                    {
                                        checksum += data;
                                        responseData.PushBack(data);
                                        if (responseData.Count == blockLength)
                                        {
                                            if (responseFormat == SelmetraPrismResponseFormat.BlockVarLength)
                                                receiveState = ReceiveState.ChecksumReceiving;
                                            if (responseFormat == SelmetraPrismResponseFormat.BlockFixedLength)
                                                receiveState = ReceiveState.TerminatorReceiving;
                                        }
                                    }
                                    else
                                        throw new SmartException(string.Format("This response type requires blockLength > 0 but was {0}", blockLength), this);
                                    break;
                                case ReceiveState.BlockDirtyDataReceiving:
                                    responseData.PushBack(data);
                                    SelmetraSetupNodeCheck.NodeCheckResult result = selmetraSetupNodeCheck.CheckNodeByte(data);
                                    if (result == SelmetraSetupNodeCheck.NodeCheckResult.dnrcr_Success)
                                    {
                                        receiveState = ReceiveState.TerminatorReceiving;
                                    }
                                    else if (result == SelmetraSetupNodeCheck.NodeCheckResult.dnrcr_Failed)
                                        throw new SmartException(string.Format("Invalid node detected, id={0}", selmetraSetupNodeCheck.NodeId), this);
                                    break;
                                case ReceiveState.ChecksumReceiving:
                                    if (checksum == data)
                                        receiveState = ReceiveState.TerminatorReceiving;
                                    else
                                        throw new SmartException("Invalid checksum 0x" + data.ToString("X"), this);
                                    break;
                                case ReceiveState.TerminatorReceiving:
                                    if (data == Pmt)
                                    {
                                        endOfFrame = true;
                                    }
                                    else
                                        throw new SmartException("Block termination error - 0x" + data.ToString("X"), this);
                                    break;
                            }
                        }
                        else
                            log.Warning("Unexpected data: 0x" + data.ToString("X"));
                    }

                    // Ends the frame as ProcessInputData does, except that undecodedBytesList is
                    // left untouched.
                    if (endOfFrame)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(string.Format("Response frame received [ cmd={0}, status={1}, datalength={2} ]", (SelmetraPrismCommands)lastCommand.CommandId, (SelmetraResponseStatus)responseStatus, responseData.Count));
                        }
                        responseFrame = new ResponseFrame(lastCommand.ResponseId, responseData.Count > 0 ? responseData.PopArray() : null, lastBlock);
                        receiveState = ReceiveState.Idle;
                        undecodedBytes = 0;
                        lastCommand = null;
                        waitingForResponse = false;
                    }
                }
                catch (Exception)
                {
                    // Same recovery as in ProcessInputData, but without the exception message in
                    // the log.
                    log.Warning(string.Format("Unable to process input data :: [ lost bytes={0}, state={1} ]", undecodedBytes, receiveState));
                    Reset();
                }
                IsProcessingInput = false;
                return responseFrame;
            }
        }


        /// <summary>
        /// Builds the wire bytes for one command and arms the decoder for its reply. A command with
        /// text is sent as the bytes from GetCommandByteArray, then, if there is data, a space and
        /// the items joined by commas, then CR; with items A and B that is the command bytes, a
        /// space, A, a comma, B and CR. A command with empty text sends only the comma-joined items
        /// and CR. Unknown IDs are logged and null is returned, and nothing but the reset flag
        /// changes.
        /// </summary>
        public byte[] ProcessOutputData(CommandFrame commandToSend)
        {
            IDeque<byte> buffer = new Deque<byte>();

            SelmetraPrismCommandInfo commandInfo = null;
            byte[] outputData = null;

            lock (this)
            {
                // The lookup and state changes happen under the same instance lock the decoder
                // takes, so a byte is never decoded against a half-set format.
                if (commandDictionary.TryGetValue(commandToSend.ID, out commandInfo))
                {
                    if (commandInfo != null)
                    {
                        // These fields must hold the new command's values before its reply
                        // arrives, because the decoder reads them from the first data byte onward.
                        responseFormat = commandInfo.ResponseFormat;
                        blockLengthInfo = commandInfo.BlockLengthInfo;
                        byteCounter = 0;
                        blockLength = 0;
                        checksum = 0;

                        // Whether the command has text decides both the frame layout and whether
                        // the debug log shows the frame as text or as a byte count.
                        bool isText = commandInfo.CommandStr.Length > 0;
                        if (isText)
                        {
                            buffer.PushArray(commandInfo.GetCommandByteArray());
                            if ((commandToSend.Data != null) && (commandToSend.Data.Length > 0))
                            {
                                buffer.PushBack(Phs);
                                for (int i = 0; i < commandToSend.Data.Length; i++)
                                {
                                    // Each data item must be a byte array; the cast throws for
                                    // anything else, and the exception is not caught in this
                                    // method.
                                    buffer.PushArray((byte[])commandToSend.Data[i]);
                                    if (i < commandToSend.Data.Length - 1)
                                        buffer.PushBack(Pds);
                                }
                            }

                        }
                        else
                        {
                            // In this layout no space precedes the first item.
                            for (int i = 0; i < commandToSend.Data.Length; i++)
                            {
                                buffer.PushArray((byte[])commandToSend.Data[i]);
                                if (i < commandToSend.Data.Length - 1)
                                    buffer.PushBack(Pds);
                            }
                        }
                        // Every frame ends with CR, which is the only byte sent when a textless
                        // command has an empty Data array.
                        buffer.PushBack(Pmt);

                        // From here on, incoming bytes are decoded as this command's reply.
                        lastCommand = commandInfo;
                        waitingForResponse = true;

                        // buffer always holds at least the CR here, so outputData is never null at
                        // this point.
                        outputData = buffer.Count > 0 ? buffer.PopArray() : null;

                        if (outputData != null)
                        {
                            if (isText)
                            {
                                var text = Encoding.UTF8.GetString(outputData);
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug(string.Format("Output data : {0}", text));
                                }
                            }
                            else
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug(string.Format("Output {0} bytes", outputData.Length));
                                }
                            }
                        }
                    }
                }
                else
                    log.Warning(string.Format("Unable to process output data :: Command {0}", commandToSend.ID));

                // Cleared even for unknown commands, which ends the after-reset warnings in the
                // decoder.
                resetactivated = false;
            }
            return outputData;
        }

        #endregion
    }
}
