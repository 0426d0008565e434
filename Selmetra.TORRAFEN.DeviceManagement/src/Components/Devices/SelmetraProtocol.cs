/*
 * Turns command frames into device byte sequences and rebuilds the device's reply one byte at a
 * time through a receive state machine. ProcessOutputData looks up the command ID in
 * commandDictionary and writes the command bytes. It also arms the parser by storing the response
 * format, block length info and lastCommand, and by setting waitingForResponse. ProcessInputData
 * then passes each byte through the states: a status byte, a terminator, and then text, array or
 * block data depending on the format. This goes on until a ResponseFrame is built, or until a bad
 * byte makes it log and call Reset. Both methods change the shared parsing fields under
 * lock(this), and a reply is parsed only after its command has gone through ProcessOutputData.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DeviceDriver.DataLinks;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using System;
using System.Collections.Generic;
using System.Text;
namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// An instance tracks one outstanding command at a time, because lastCommand, responseFormat
    /// and the receive fields describe a single reply in progress.
    /// </summary>
    public class SelmetraProtocol : IProtocol<byte>, IDentifialble
    {
        /// <summary>
        /// Written after the command bytes and before the first parameter, and only when the
        /// command has parameters.
        /// </summary>
        public const byte Phs = 32;

        /// <summary>
        /// Separates consecutive parameters in an outgoing command; no separator follows the last
        /// parameter.
        /// </summary>
        public const byte Pds = 44;

        /// <summary>
        /// Pushed into array response data after the count and between elements, in place of the
        /// Pmt bytes that ended them on the wire.
        /// </summary>
        public const byte Pas = 59;

        /// <summary>
        /// Ends every outgoing command, the status part of each reply, each text value, and block
        /// replies that carry a terminator.
        /// </summary>
        public const byte Pmt = 13;

        /// <summary>
        /// Marks the start of a block reply; in the variable-length block formats every byte before
        /// it is discarded.
        /// </summary>
        public const byte Bst = 35;

        /// <summary>
        /// Shared by all instances; only the Debug* helpers below depend on enablefulllog, while
        /// the other calls write directly.
        /// </summary>
        private static ILogger log = Logger.GetLogger();
        /// <summary>
        /// Flukes acknowledge status responses
        /// </summary>
        private enum SelmetraResponseStatus
        {
            /// <summary>
            /// Status byte values are contiguous, so the Idle state accepts any byte from
            /// SelmetraAck to SelmetraNackTestFailed as a status. Adding a code outside this range
            /// needs the range check changed too.
            /// </summary>
            SelmetraAck = 48,
            SelmetraNackSyntaxError = 49,
            SelmetraNackExecutionError = 50,
            SelmetraNackSyncError = 51,
            SelmetraNackCommError = 52,
            SelmetraNackUnknown = 53,
            SelmetraNackTestFailed = 54,
        }
        /// <summary>
        /// The different states of data receiving
        /// </summary>       
        private enum ReceiveState
        {
            /// <summary>
            /// Waiting for the first byte of a reply, which must be a status code.
            /// </summary>
            Idle,
            /// <summary>
            /// Status seen; the only byte accepted next is Pmt.
            /// </summary>
            ResponseStatusReceived,
            /// <summary>
            /// The first phase for each format: text until Pmt, the array count, or the lead-in to
            /// a block.
            /// </summary>
            DataReceiving,
            /// <summary>
            /// Array elements after the count; each Pmt closes one element.
            /// </summary>
            ArrayDataReceiving,
            /// <summary>
            /// Bytes after Bst, up to and including the low byte of the length.
            /// </summary>
            BlockHeaderReceiving,
            /// <summary>
            /// Payload bytes are stored until responseData holds blockLength bytes.
            /// </summary>
            BlockDataReceiving,
            /// <summary>
            /// Bytes go to selmetraSetupNodeCheck, which decides where the block ends, instead of a
            /// length header.
            /// </summary>
            BlockDirtyDataReceiving,
            /// <summary>
            /// Exactly one byte is taken after the payload; for BlockVarLengthNoTerminator that
            /// byte completes the frame.
            /// </summary>
            ChecksumReceiving,
            /// <summary>
            /// The only byte accepted here is the final Pmt.
            /// </summary>
            TerminatorReceiving
        }

        /// <summary>
        /// Command dictionary to easily find command info based on command unique id
        /// </summary> 
        private Dictionary<long, SelmetraCommandInfo> commandDictionary = new Dictionary<long, SelmetraCommandInfo>();

        /// <summary>
        /// Nothing in this class sets it to true, so the three Debug* helpers write nothing;
        /// callers still build their message strings before the check.
        /// </summary>
        private bool enablefulllog = false;
        /// <summary>
        /// Logs at Debug level only while enablefulllog is true.
        /// </summary>
        private void DebugLog(string txt)
        {
            if (!enablefulllog)
            {
                return;
            }
            log.Debug(txt);
        }

        /// <summary>
        /// Logs at Info level only while enablefulllog is true.
        /// </summary>
        private void DebugInfo(string txt)
        {
            if (!enablefulllog)
            {
                return;
            }
            log.Info(txt);
        }

        /// <summary>
        /// Writes at Debug level under the same flag as DebugLog.
        /// </summary>
        private void DebugWarning(string txt)
        {
            if (!enablefulllog)
            {
                return;
            }
            log.Debug(txt);
        }

        /// <summary>
        /// The command whose reply is being parsed. ProcessOutputData sets it, and a completed
        /// frame or Reset clears it. Its ResponseID becomes the ID of the frame that is built.
        /// </summary>
        private SelmetraCommandInfo lastCommand = null;

        /// <summary>
        /// Gates ProcessInputData: while this is false, incoming bytes are only logged as
        /// unexpected and are not parsed.
        /// </summary>
        private bool waitingForResponse = false;

        /// <summary>
        /// Copied from the command entry in ProcessOutputData; it selects the branch taken in
        /// DataReceiving and in the later states.
        /// </summary>
        private SelmetraResponseFormat responseFormat;

        // Number of bytes used for the length information at top of block responses
        private int blockLengthInfo = 0;

        /// <summary>
        /// Payload size, read from the header as the high byte shifted left by 8 and ORed with the
        /// low byte, so it is at most 65535. For BlockFixedLength it is blockLengthInfo itself.
        /// </summary>
        private int blockLength = 0;

        /// <summary>
        /// Position within a block header, counted from 0 at the byte after Bst; the fixed and
        /// dirty formats also use it to step over two lead-in bytes.
        /// </summary>
        private int byteCounter = 0;

        /// <summary>
        /// arrayCounter counts the elements closed by Pmt in ArrayDataReceiving, and arraySize is
        /// the element count parsed from the first value.
        /// </summary>
        private int arrayCounter = 0;
        private int arraySize = 0;

        /// <summary>
        /// Running byte sum of the payload, which wraps modulo 256; ProcessOutputData zeroes it for
        /// each command.
        /// </summary>
        private byte checksum = 0;

        /// <summary>
        /// Working deque used to temporary store array size string when using array values type responses
        /// </summary>
        private IDeque<byte> tempresponseData = new Deque<byte>();
        /// <summary>
        /// The received status of given command from device
        /// </summary>
        private byte responseStatus = 0;
        /// <summary>
        /// Storage for response data between receiving complete
        /// </summary>
        public List<byte> AllIncommingBytes = new List<byte>();
        /// <summary>
        /// Payload of the reply in progress. The Idle state clears it when a reply starts, and it
        /// becomes the frame data when the reply completes, or null if it is empty.
        /// </summary>
        private IDeque<byte> responseData = new Deque<byte>();

        /// <summary>
        /// Backing field; the receiveState property logs every transition through DebugLog.
        /// </summary>
        private ReceiveState receiveStateValue = ReceiveState.Idle;

        private ReceiveState receiveState
        {
            get { return receiveStateValue; }
            set
            {
                receiveStateValue = value;
                DebugLog(" changing receive state to " + value);
            }
        }

        /// <summary>
        /// undecodedBytesList and undecodedBytes hold the bytes received since the last completed
        /// frame; the count is reported as lost bytes when parsing fails.
        /// </summary>
        private List<byte> undecodedBytesList = new List<byte>();
        private int undecodedBytes = 0;

        /// <summary>
        /// Used only by BlockDirty: it is reset when the payload begins, then judges each byte to
        /// decide where the node ends or whether it is invalid.
        /// </summary>
        private SelmetraSetupNodeCheck selmetraSetupNodeCheck = new SelmetraSetupNodeCheck();
        // Will be set to true on last block in multi block responses
        private bool lastBlock = false;


        /// <summary>
        /// Starts error free and fills commandDictionary. Dictionary.Add throws on a duplicate key,
        /// so every ID must be unique, while one command string may appear under several IDs with
        /// different reply parsing (RP, QW, QS, QR). blockLengthInfo gives the header position of
        /// the length high byte.
        /// </summary>
        public SelmetraProtocol(string identification)
        {
            Identification = identification;
            Flawless = true;

            // Add empty frame
            commandDictionary.Add(100L, new SelmetraCommandInfo(100L, string.Empty, SelmetraResponseFormat.NoData));
            // Add KY (Invalidate calibration onboard)
            commandDictionary.Add(1016L, new SelmetraCommandInfo(1016L, "KY", responseFormat: SelmetraResponseFormat.NoData));
            // Add AT (Calibration)
            commandDictionary.Add(1001L, new SelmetraCommandInfo(1001L, "AT", responseFormat: SelmetraResponseFormat.NoData));
            // Add CV (Calibration verify)
            commandDictionary.Add(1002L, new SelmetraCommandInfo(1002L, "CV", SelmetraResponseFormat.Ascii));
            // Add HO (Hello - rapid)
            commandDictionary.Add(1010L, new SelmetraCommandInfo(1010L, "HO", SelmetraResponseFormat.Ascii));
            // Add ID (Identify)
            commandDictionary.Add(1011L, new SelmetraCommandInfo(1011L, "ID", SelmetraResponseFormat.Ascii));
            // Add IS (Setup identification)
            commandDictionary.Add(1014L, new SelmetraCommandInfo(1014L, "IS", SelmetraResponseFormat.Ascii, blockLengthInfo: 2));
            // Add QM (Query measurement)
            commandDictionary.Add(1022L, new SelmetraCommandInfo(1022L, "QM", SelmetraResponseFormat.Ascii));
            // Add QI (Query measurement independent group)
            commandDictionary.Add(1021L, new SelmetraCommandInfo(1021L, "QI", SelmetraResponseFormat.Ascii));
            // Add RP (Retrieve process info) master
            commandDictionary.Add(1032L, new SelmetraCommandInfo(1032L, "RP", SelmetraResponseFormat.Ascii));
            // Add RP (Retrieve process info) subbs
            commandDictionary.Add(1033L, new SelmetraCommandInfo(1033L, "RP", SelmetraResponseFormat.NoData));
            // Add QV (Query value)
            commandDictionary.Add(1026L, new SelmetraCommandInfo(1026L, "QV", SelmetraResponseFormat.Ascii));
            // Add QW ( Query Waveform ) - Small buffer
            commandDictionary.Add(1027L, new SelmetraCommandInfo(1027L, "QW", SelmetraResponseFormat.BlockVarLength, blockLengthInfo: 2));
            // Add QW ( Query Waveform ) - Large buffer
            commandDictionary.Add(1028L, new SelmetraCommandInfo(1028L, "QW", SelmetraResponseFormat.BlockVarLength, blockLengthInfo: 4));
            // Add QP (Query process)
            commandDictionary.Add(1023L, new SelmetraCommandInfo(1023L, "QP", SelmetraResponseFormat.BlockVarLength, blockLengthInfo: 2));
            // Add QS (Setup query) node
            commandDictionary.Add(1024L, new SelmetraCommandInfo(1024L, "QS", SelmetraResponseFormat.BlockDirty));
            // Add QS (Setup query) header
            commandDictionary.Add(1025L, new SelmetraCommandInfo(1025L, "QS", SelmetraResponseFormat.BlockVarLength, blockLengthInfo: 3));
            // Add INTERNAL_MEMORY_TEST
            commandDictionary.Add(200L, new SelmetraCommandInfo(200L, "0", SelmetraResponseFormat.BlockVarLength, blockLengthInfo: 2));
            // Add SO (Stop operation)
            commandDictionary.Add(101L, new SelmetraCommandInfo(101L, "SO", SelmetraResponseFormat.NoData));
            // Add RS (Remote sense)
            commandDictionary.Add(1034L, new SelmetraCommandInfo(1034L, "RS", SelmetraResponseFormat.NoData));
            // Add SS (Start stop)
            commandDictionary.Add(1036L, new SelmetraCommandInfo(1036L, "SS", SelmetraResponseFormat.NoData));
            // Add PS (Process start)
            commandDictionary.Add(1018L, new SelmetraCommandInfo(1018L, "PS", SelmetraResponseFormat.NoData));
            // Add RESET
            commandDictionary.Add(202L, new SelmetraCommandInfo(202L, string.Empty, SelmetraResponseFormat.NoData));
            // Add PW (Process write)
            commandDictionary.Add(1020L, new SelmetraCommandInfo(1020L, "PW", SelmetraResponseFormat.NoData));
            // Add BUSY
            commandDictionary.Add(201L, new SelmetraCommandInfo(201L, string.Empty, SelmetraResponseFormat.NoData));
            // Add (Request Results) QR - Ascii array
            commandDictionary.Add(1041L, new SelmetraCommandInfo(1041L, "QR", SelmetraResponseFormat.AsciiArray));
            // Add (Request Custom Results) QR - Ascii array
            commandDictionary.Add(1042L, new SelmetraCommandInfo(1042L, "QR", SelmetraResponseFormat.AsciiArray));
            // Add (Request Custom Results) QR - Block response
            commandDictionary.Add(1043L, new SelmetraCommandInfo(1043L, "QR", SelmetraResponseFormat.BlockVarLengthNoTerminator, blockLengthInfo: 4));
        }
        /// <summary>
        /// Identification 
        /// </summary>
        public string Identification { get; private set; }
        /// <summary>
        /// Error free state 
        /// </summary>
        public bool Flawless { get; set; }

        // Incoming data is only one byte
        public int InputDataSize { get { return 1; } }

        /// <summary>
        /// Set by Reset so that outside code can see the protocol was restarted.
        /// </summary>
        private bool resetactivated = false;
        public bool ResetProtocolActivated
        {
            get { return resetactivated; }
            set { resetactivated = false; }
        }
        /// <summary>
        /// Resets the protocol to initial state. 
        /// Usually used when detector searches for next device
        /// </summary>
        public void Reset()
        {
            // Clears the command and parse state, so any later bytes are only logged as unexpected
            // until ProcessOutputData sends a new command; the catch block in ProcessInputData
            // calls it after any parsing failure.
            log.Debug("!!!!!!!!!!!!!!!!!!RESETING SelmetraProtocol!!!");
            lastCommand = null;
            waitingForResponse = false;
            responseStatus = 0;

            blockLength = 0;
            // Left true here; the Idle state sets it back to false when the next reply starts.
            lastBlock = true;
            responseData.Clear();

            undecodedBytes = 0;
            undecodedBytesList.Clear();
            receiveState = ReceiveState.Idle;
            resetactivated = true;
        }
        /// <summary>
        /// Hands the buffer straight to ProcessInputData, so only its first byte is parsed.
        /// </summary>
        public ResponseFrame SaveInputData(byte[] receivedData)
        {
            return ProcessInputData(receivedData);
        }
        public ResponseFrame ParseInputData()
        {
            return null;
        }
        public ResponseFrame ProcessInputMultiData(byte[] receivedData, ref int offset)
        {
            if (receivedData.Length == 1)
            {
                return ProcessInputData(receivedData);
            }
            return null;
        }
        /// <summary>
        /// A separate lock object, so IsProcessingInput can be read while ProcessInputData holds
        /// lock(this).
        /// </summary>
        private object processingLockObject = new Object();
        private bool isProcessingInput = false;

        /// <summary>
        /// True from the start to the end of each ProcessInputData call, including the path through
        /// the catch block.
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
        /// <summary>
        /// Counters used only in log messages: internalCounter counts calls, and lastCount is the
        /// size of AllIncommingBytes after the previous call.
        /// </summary>
        int internalCounter = 0;
        int lastCount = 0;
        int lastInternalCounter = 0;
        public int HandledCommandsCounter = 0;
        /// <summary>
        /// Process incoming bytes
        /// </summary>
        /// <param name="receivedData"></param>
        /// <returns></returns>
        public ResponseFrame ProcessInputData(byte[] receivedData)
        {
            // ProcessInputData consumes one byte per call and returns a frame only on the byte
            // that completes a reply or a NACK; otherwise it returns null.
            IsProcessingInput = true;
            // Until something empties AllIncommingBytes, this check holds only for the very first
            // byte, because this class only appends to the list.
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
            bool responseFrameReady = false;
            byte data = 0;
            // Only index 0 is used. An empty array makes this read throw before the try block, so
            // that exception reaches the caller instead of calling Reset.
            data = receivedData[0];
            undecodedBytesList.Add(data);
            AllIncommingBytes.Add(data);

            // Printing small log info lines
            if (lastCount != AllIncommingBytes.Count - 1)
            {
                DebugLog("!!!!!!!!!!!!!!!! LASTCOUNT = " + lastCount + " DataBuffer = " + AllIncommingBytes.Count);
            }
            lastCount = AllIncommingBytes.Count;
            DebugWarning("***************** ProcessInputData BEGIN ************ internalCounter=" + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X") + " *********************");
            DebugLog("******* AllIncommingBytes size = " + AllIncommingBytes.Count + " data = 0x" + data.ToString("X") + " InternalCounter = " + internalCounter + " waitingForResponse = " + waitingForResponse.ToString());
            // Counts the bytes received since the last completed frame, so that a failure can
            // report how many were dropped.
            undecodedBytes++;
            try
            {
                // Matches the lock in ProcessOutputData, so a new command cannot re-arm
                // responseFormat, blockLengthInfo and the counters halfway through a byte.
                lock (this)
                {
                    if (waitingForResponse)
                    {
                        DebugWarning("*** receiveState = " + receiveState + " *** InternalCounter = " + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X"));
                        switch (receiveState)
                        {
                            // Every reply starts here, so the per-reply fields are cleared before
                            // the status check. A byte outside the SelmetraAck to
                            // SelmetraNackTestFailed range throws and ends in Reset.
                            case ReceiveState.Idle:
                                // Minor initialization
                                responseStatus = 0;

                                blockLength = 0;
                                lastBlock = false;
                                responseData.Clear();

                                // Selmetra response status range
                                if (data >= (byte)SelmetraResponseStatus.SelmetraAck && data <= (byte)SelmetraResponseStatus.SelmetraNackTestFailed)
                                {
                                    responseStatus = data;
                                    receiveState = ReceiveState.ResponseStatusReceived;
                                }
                                else
                                {
                                    throw new SmartException("Unknown response id received - 0x" + data.ToString("X"), this);
                                }
                                break;
                            // A NACK yields a frame with ID 2 that holds the status byte and ends
                            // the wait at once. An ACK either completes a NoData reply or moves on
                            // to the data phase.
                            case ReceiveState.ResponseStatusReceived:
                                // End response byte
                                if (data == SelmetraProtocol.Pmt)
                                {
                                    if (responseStatus != (byte)SelmetraResponseStatus.SelmetraAck)
                                    {
                                        receiveState = ReceiveState.Idle;
                                        responseFrame = new ResponseFrame(2L, responseStatus);

                                        if (log.IsDebugEnabled)
                                        {
                                            log.Debug(string.Format("Response NACK frame received [ cmd={0}, status={1} ]", (SelmetraCommands)lastCommand.CommandID, (SelmetraResponseStatus)responseStatus));
                                        }
                                        waitingForResponse = false;
                                    }
                                    else
                                    {
                                        if (responseFormat == SelmetraResponseFormat.NoData)
                                        {
                                            responseFrameReady = true;
                                        }
                                        else
                                        {
                                            DebugLog(ReceiveState.ResponseStatusReceived + "->" + ReceiveState.DataReceiving);
                                            receiveState = ReceiveState.DataReceiving;
                                            // tempresponseData must start empty, because it
                                            // collects only the text of the array count.
                                            if (responseFormat == SelmetraResponseFormat.AsciiArray)
                                            {
                                                tempresponseData.Clear();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    throw new SmartException("Unknown terminator received - 0x" + data.ToString("X"), this);
                                }
                                break;
                            // Example: with a count of 3, the bytes '3' Pmt 'a' Pmt 'b' Pmt 'c'
                            // Pmt leave responseData as '3' Pas 'a' Pas 'b' Pas 'c'. The last
                            // element's Pmt completes the frame instead of adding a separator. A
                            // count of 0 still waits for one Pmt.
                            case ReceiveState.ArrayDataReceiving:
                                if (responseFormat == SelmetraResponseFormat.AsciiArray)
                                {
                                    if (data == Pmt)
                                    {
                                        arrayCounter++;
                                        if (arrayCounter < arraySize)
                                        {
                                            responseData.PushBack(Pas);
                                        }
                                        else
                                        {
                                            responseFrameReady = true;
                                        }
                                    }
                                    else
                                    {
                                        responseData.PushBack(data);
                                    }
                                }
                                break;
                            case ReceiveState.DataReceiving:
                                switch (responseFormat)
                                {
                                    // The first value is the element count, so its bytes go into
                                    // both deques. On Pmt the count text is parsed, and an empty
                                    // or non-numeric count completes the frame at once with just
                                    // that text followed by Pas.
                                    case SelmetraResponseFormat.AsciiArray:
                                        // End of value
                                        if (data == Pmt)
                                        {
                                            responseData.PushBack(Pas);
                                            receiveState = ReceiveState.ArrayDataReceiving;

                                            // Minor initialization
                                            arrayCounter = 0;
                                            arraySize = 0;

                                            // Array size
                                            if (tempresponseData.Count > 0)
                                            {
                                                string ascii = Encoding.UTF8.GetString(tempresponseData.PopArray());
                                                if (Int32.TryParse(ascii, out arraySize))
                                                {
                                                    arraySize = Int32.Parse(ascii);
                                                }
                                                else
                                                { // Bad values?
                                                    responseFrameReady = true;
                                                }
                                            }
                                            else
                                            { // Bad values?
                                                responseFrameReady = true;
                                            }
                                        }
                                        else
                                        {
                                            responseData.PushBack(data);
                                            tempresponseData.PushBack(data);
                                        }
                                        break;
                                    case SelmetraResponseFormat.Ascii:
                                        // End response byte
                                        if (data == SelmetraProtocol.Pmt)
                                        {
                                            responseFrameReady = true;
                                        }
                                        else
                                        {
                                            responseData.PushBack(data);
                                        }
                                        break;
                                    // The entry must give blockLengthInfo above 0; otherwise the
                                    // throw leads to Reset. Bytes keep being discarded until Bst
                                    // arrives.
                                    case SelmetraResponseFormat.BlockVarLength:
                                    case SelmetraResponseFormat.BlockVarLengthNoTerminator:
                                        if (blockLengthInfo > 0)
                                        {
                                            // The block begin sign
                                            if (data == SelmetraProtocol.Bst)
                                            {
                                                byteCounter = 0;
                                                receiveState = ReceiveState.BlockHeaderReceiving;
                                            }
                                        }
                                        else
                                        {
                                            throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                        }
                                        break;
                                    // Trace: Bst sets byteCounter to 0 and blockLength to
                                    // blockLengthInfo, then byteCounter is incremented to 1. The
                                    // next byte finds byteCounter at 1, switches the state and is
                                    // not stored, so the payload starts with the byte after it.
                                    case SelmetraResponseFormat.BlockFixedLength:
                                        if (blockLengthInfo > 0)
                                        {
                                            // The block begin sign
                                            if (data == SelmetraProtocol.Bst)
                                            {
                                                byteCounter = 0;
                                                blockLength = blockLengthInfo;
                                            }

                                            // Skip block sign header
                                            if (byteCounter == 1)
                                            {
                                                receiveState = ReceiveState.BlockDataReceiving;
                                            }
                                            else
                                            {
                                                byteCounter++;
                                            }
                                        }
                                        else
                                        {
                                            throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                        }
                                        break;
                                    // Uses the same two-byte lead-in as BlockFixedLength, but no
                                    // length is known: the node checker is reset and decides where
                                    // the data ends.
                                    case SelmetraResponseFormat.BlockDirty:
                                        // The block begin sign
                                        if (data == SelmetraProtocol.Bst)
                                        {
                                            byteCounter = 0;
                                        }

                                        // Skip block sign header
                                        if (byteCounter == 1)
                                        {
                                            selmetraSetupNodeCheck.Reset();
                                            receiveState = ReceiveState.BlockDirtyDataReceiving;
                                        }
                                        else
                                        {
                                            byteCounter++;
                                        }
                                        break;
                                }
                                break;
                            // Positions count from 0 at the byte after Bst. Position 1 holds the
                            // last-block flag in bit 7, position blockLengthInfo holds the high
                            // byte of the length and blockLengthInfo+1 the low byte. With 2, the
                            // bytes x 0x80 0x01 0x2C set the flag and give blockLength 0x0100 |
                            // 0x2C = 300. With 4, positions 2 and 3 are skipped.
                            case ReceiveState.BlockHeaderReceiving:
                                // Last block flag
                                if (byteCounter == 1)
                                {
                                    // We have the different sub bb msb flags header alternatives handling between last block response message formats in this if statement.
                                    if (responseFormat == SelmetraResponseFormat.BlockVarLengthNoTerminator) // QR response subbB is exception
                                    {
                                        // The flag bit is not read for this format, so every block
                                        // of such a reply is reported as the last.
                                        lastBlock = true; // Lets set a default...
                                    }
                                    else
                                    {
                                        lastBlock = (data & 0x80) > 0;
                                    }

                                    if (lastBlock)
                                    {
                                        log.Debug("Last block found");
                                    }
                                }

                                if (byteCounter == blockLengthInfo)
                                {
                                    blockLength = data << 8;
                                }

                                if (byteCounter == blockLengthInfo + 1)
                                {
                                    blockLength = blockLength | data;
                                    receiveState = ReceiveState.BlockDataReceiving;
                                    DebugLog(ReceiveState.BlockHeaderReceiving + " second byte from block length at position " + byteCounter + " state changed to " + ReceiveState.BlockDataReceiving);
                                    DebugLog("$$$$$$$$$$$ Blocklength = 0x" + blockLength.ToString("X") + "/" + blockLength);
                                }

                                byteCounter++;
                                break;
                            case ReceiveState.BlockDataReceiving:
                                // A header length of 0 throws here, so an empty block ends in
                                // Reset. Because responseData was cleared in Idle, its Count is
                                // the number of payload bytes received so far.
                                if (blockLength > 0)
                                {
                                    checksum += data;

                                    responseData.PushBack(data);
                                    DebugLog("@@@@@ " + ReceiveState.BlockDataReceiving + " - responseData.Count = " + responseData.Count + "/" + blockLength);
                                    if (responseData.Count == blockLength)
                                    {
                                        // The variable formats expect one checksum byte next, and
                                        // the fixed format expects the terminator directly.
                                        if (responseFormat == SelmetraResponseFormat.BlockVarLength ||
                                            responseFormat == SelmetraResponseFormat.BlockVarLengthNoTerminator)
                                        {
                                            receiveState = ReceiveState.ChecksumReceiving;
                                        }
                                        if (responseFormat == SelmetraResponseFormat.BlockFixedLength)
                                        {
                                            receiveState = ReceiveState.TerminatorReceiving;
                                        }
                                    }
                                }
                                else
                                {
                                    throw new SmartException(string.Format("This response type requires blockLength > 0 but was {0}", blockLength), this);
                                }
                                break;
                            case ReceiveState.BlockDirtyDataReceiving:
                                // User should know what is dirty data.
                                {
                                    responseData.PushBack(data);
                                    // The checker sees each byte after it has been stored, so the
                                    // byte that ends the node is kept in the payload.
                                    SelmetraSetupNodeCheck.NodeCheckResult checkResult = selmetraSetupNodeCheck.CheckNodeByte(data);
                                    switch (checkResult)
                                    {
                                        case SelmetraSetupNodeCheck.NodeCheckResult.BlockNodeDone:
                                            receiveState = ReceiveState.TerminatorReceiving;
                                            break;
                                        case SelmetraSetupNodeCheck.NodeCheckResult.BlockNodeDataInvalid:
                                            throw new SmartException(string.Format("Invalid node detected, id={0}", selmetraSetupNodeCheck.NodeId), this);
                                    }
                                }
                                break;
                            case ReceiveState.ChecksumReceiving:
                                // The byte in this state is neither stored nor compared with
                                // checksum.
                                if (responseFormat == SelmetraResponseFormat.BlockVarLengthNoTerminator)
                                {
                                    responseFrameReady = true;
                                }
                                else
                                {
                                    receiveState = ReceiveState.TerminatorReceiving;
                                }
                                break;
                            case ReceiveState.TerminatorReceiving:
                                // A byte other than Pmt throws, which logs the lost bytes and
                                // resets.
                                if (data == SelmetraProtocol.Pmt)
                                {
                                    responseFrameReady = true;
                                }
                                else
                                {
                                    throw new SmartException("Block termination error - 0x" + data.ToString("X"), this);
                                }
                                break;
                        }
                    }
                    else
                    {
                        log.Warning("Unexpected data: 0x" + data.ToString("X"));
                    }
                }

                // Reached only in the same call that marked the reply complete; the frame carries
                // lastCommand.ResponseID, the payload and lastBlock.
                if (responseFrameReady)
                {
                    if (log.IsDebugEnabled)
                    {
                        if (lastCommand == null)
                        {
                            DebugLog(string.Format("Last command is null??. Response frame received [ status={0}, datalength={1} ]", (SelmetraResponseStatus)responseStatus, responseData.Count));
                        }
                        else
                        {
                            DebugLog(string.Format("Response frame received [ cmd={0}, status={1}, datalength={2} ]", (SelmetraCommands)lastCommand.CommandID, (SelmetraResponseStatus)responseStatus, responseData.Count));
                        }
                    }

                    // Build the response object                    
                    if (lastCommand != null)
                    {
                        DebugLog(string.Format("Creating ResponseFrame [ cmd={0}, datalength={1} ]", (SelmetraCommands)lastCommand.CommandID, responseData.Count));
                        responseFrame = new ResponseFrame(lastCommand.ResponseID,
                            responseData.Count > 0 ? responseData.PopArray() : null,
                            lastBlock);
                    }
                    else
                    {
                        // With no lastCommand, no frame is returned even though the reply is
                        // complete, but the state is still cleared below.
                        responseFrame = null;
                    }
                    // Clearing lastCommand and waitingForResponse means the next reply needs
                    // another ProcessOutputData call; any extra bytes are logged as unexpected.
                    receiveState = ReceiveState.Idle;
                    undecodedBytes = 0;
                    undecodedBytesList.Clear();

                    lastCommand = null;
                    waitingForResponse = false;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the SmartExceptions above, is logged with the count of
                // dropped bytes and the state it happened in; Reset then discards the partial
                // reply.
                log.Warning(string.Format("Unable to process input data :: [ lost bytes={0}, state={1} ]. Exception message is {2}.", undecodedBytes, receiveState, e.Message));
                Reset();
            }

            // Printing small log info lines
            if (responseFrame == null)
            {
                DebugLog("ProcessInputDataN - processing input END. InternalCounter = " + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X") + ". State = " + receiveState + " NO RESPONSE FRAME");
            }
            else
            {
                DebugLog("ProcessInputData - processing input END. InternalCounter = " + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X") + ". State = " + receiveState + " 1 RESPONSE FRAME");
            }
            // Debug aid for command 1011: the text gathered so far is logged while its reply is
            // still arriving, because lastCommand is cleared once the reply completes.
            if (this.lastCommand != null && this.lastCommand.CommandID == 1011 && responseData.Count > 0)
            {
                IDeque<byte> cloned = responseData.Clone();
                string candidate = Encoding.UTF8.GetString(cloned.PopArray());
                DebugWarning("Identification string was " + candidate + " internalCounter=" + internalCounter + " LinternalCounter=" + internalCounter);
            }
            // Cleared after the catch block, so it is reset whether or not parsing failed.
            IsProcessingInput = false;

            // Printing small log info lines
            DebugWarning("***************** ProcessInputData END ************ internalCounter=" + internalCounter + " LinternalCounter=" + internalCounter + " IsProcessingInput=" + IsProcessingInput.ToString() + " data = 0x" + data.ToString("X") + " *********************");
            lastInternalCounter = internalCounter;
            return responseFrame;
        }


        /// <summary>
        /// Convert command frame to bytes 
        /// </summary>
        /// <param name="commandToSend"></param>
        /// <returns></returns>
        public byte[] ProcessOutputData(CommandFrame commandToSend)
        {
            // Holds the bytes being built for this command.
            IDeque<byte> data = new Deque<byte>();

            SelmetraCommandInfo cmdInfo = null;
            byte[] byteArrayData = null;
            string stringCommand = string.Empty;
            bool empty = false;

            lock (this)
            {
                // Translate command number to device defined command structure
                if (commandDictionary.TryGetValue(commandToSend.ID, out cmdInfo) && cmdInfo != null)
                {
                    // These settings arm the parser for this command's reply, so ProcessOutputData
                    // must run before the bytes of that reply are parsed.
                    responseFormat = cmdInfo.ResponseFormat;
                    blockLengthInfo = cmdInfo.BlockLengthInfo;

                    // Minor initialization
                    byteCounter = 0;
                    // Counters and checksum start at zero for each command, because the block
                    // states read them from the first reply byte onward.
                    blockLength = 0;
                    checksum = 0;

                    DebugLog("ProcessOutputData: Start process command " + cmdInfo.CommandStr);

                    // The variable named empty is true when the command string has characters.
                    // Example: QV with parameters p1 and p2 gives 'QV' Phs p1 Pds p2 Pmt, and QV
                    // with none gives 'QV' Pmt.
                    empty = cmdInfo.CommandStr.Length > 0;
                    if (empty)
                    {
                        data.PushArray(cmdInfo.GetCommandByteArray());

                        if (commandToSend.Data != null && commandToSend.Data.Length > 0)
                        {
                            data.PushBack(Phs);
                            for (int i = 0; i < commandToSend.Data.Length; i++)
                            {
                                // Each parameter object must be a byte[]; any other type makes
                                // this cast throw, and nothing in this method catches it.
                                data.PushArray((byte[])commandToSend.Data[i]);
                                if (i < (commandToSend.Data.Length - 1))
                                {
                                    data.PushBack(Pds);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Entries whose command string is empty (IDs 100, 201, 202) send only the
                        // parameters. Data is read without a null check here, so it must be set.
                        for (int i = 0; i < commandToSend.Data.Length; i++)
                        {
                            data.PushArray((byte[])commandToSend.Data[i]);
                            if (i < commandToSend.Data.Length - 1)
                            {
                                data.PushBack(Pds);
                            }
                        }
                    }

                    // The terminator is always added, even when nothing precedes it.
                    data.PushBack(Pmt);

                    // This is now in wait for response state until response is received
                    lastCommand = cmdInfo;
                    // From here every incoming byte is parsed against this command; any earlier
                    // command still waiting is replaced.
                    waitingForResponse = true;

                    // Create output byte buffer
                    byteArrayData = data.Count > 0 ? data.PopArray() : null;
                    if (byteArrayData != null && log.IsDebugEnabled)
                    {
                        if (empty)
                        {
                            stringCommand = Encoding.UTF8.GetString(byteArrayData);
                            DebugLog(string.Format("ProcessOutputData: Output data : {0}", stringCommand));
                        }
                        else
                        {
                            DebugLog(string.Format("ProcessOutputData: Output {0} bytes", byteArrayData.Length));
                        }
                    }
                }
                else
                {
                    // The parser state is not touched on this path.
                    log.Warning(string.Format("ProcessOutputData: Unable to process output data :: Command {0}", commandToSend.ID));
                }
            }
            DebugLog("ProcessOutputData: End process command " + (cmdInfo != null ? cmdInfo.CommandStr : string.Empty));
            return byteArrayData;
        }
    }
}
