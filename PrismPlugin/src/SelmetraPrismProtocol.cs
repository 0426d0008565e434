/*
 * Turns Prism command frames into bytes and rebuilds each reply into a ResponseFrame, one byte at
 * a time. Encode looks up the frame ID in the command table the constructor builds. It writes the
 * command text, the parameters and a terminator, and stores that command's reply format as state
 * shared with Decode. Decode passes each incoming byte through a state machine: status byte, then
 * any data or block header, block data, checksum and final terminator. A finished reply clears the
 * pending command, and bytes that arrive with nothing pending are only logged. Any exception
 * during decoding drops the partial reply through Reset.
 */
namespace PrismPlugin {

    using Selmetra.TORRAFEN.BuildingBlocks.Collections;
    using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
    using Selmetra.TORRAFEN.BuildingBlocks.Identification;
    using Selmetra.TORRAFEN.Common;
    using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
    using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
    using Selmetra.TORRAFEN.DeviceManagement.Components.Devices;
    using Selmetra.TORRAFEN.Logger;
    using Selmetra.TORRAFEN.SubsystemControl.Classes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class SelmetraPrismProtocol : IProtocol, IDentifialble {

        private readonly ILogger log = Log.ForContext<SelmetraPrismProtocol>();

        #region ENUMS

        /// <summary>
        /// The values 48 to 54 are the status bytes 0x30 to 0x36 that the Idle state accepts. Only
        /// SelmetraAck lets a reply go on to carry data; every other value ends the reply as a NACK
        /// frame.
        /// </summary>
        private enum SelmetraResponseStatus {
            SelmetraAck = 48,
            SelmetraNackSyntaxError = 49,
            SelmetraNackExecutionError = 50,
            SelmetraNackSyncError = 51,
            SelmetraNackCommError = 52,
            SelmetraNackUnknown = 53,
            SelmetraNackTestFailed = 54
        }

        /// <summary>
        /// Every reply starts at Idle and passes through ResponseStatusReceived. The data,
        /// block-header, block-data and checksum states are used only by the reply formats that
        /// need them. TerminatorReceiving expects the closing terminator after block or node data.
        /// </summary>
        private enum ReceiveState {
            Idle,
            ResponseStatusReceived,
            DataReceiving,
            BlockHeaderReceiving,
            BlockDataReceiving,
            BlockDirtyDataReceiving,
            ChecksumReceiving,
            TerminatorReceiving,
        }

        #endregion ENUMS        

        #region VARIABLES

        /// <summary>
        /// Gates DebugLog, DebugInfo and DebugWarning; while it is false those helpers write
        /// nothing, but direct log calls still go out.
        /// </summary>
        private bool enablefulllog = false;

        /// <summary>
        /// Keyed by the SelmetraPrismCommands value cast to long, which must equal CommandFrame.ID for
        /// Encode to find the entry.
        /// </summary>
        private Dictionary<long, SelmetraPrismCommandInfo> commandDictionary = new Dictionary<long, SelmetraPrismCommandInfo>();

        /// <summary>
        /// Set by Encode and cleared when a frame completes or Reset runs; its ResponseId becomes
        /// the ID of the decoded ResponseFrame.
        /// </summary>
        private SelmetraPrismCommandInfo lastCommand = null;
        /// <summary>
        /// Decode runs the state machine only while this is true; Encode sets it, and a completed
        /// frame, a NACK or Reset clears it.
        /// </summary>
        private bool waitingForResponse = false;
        /// <summary>
        /// Copied from the command table by Encode. The Ascii1 case switches it to
        /// BlockFixedLength1 partway through a reply, and that lasts until the next Encode copies a
        /// fresh value.
        /// </summary>
        private SelmetraPrismResponseFormat responseFormat = SelmetraPrismResponseFormat.NoData;

        /// <summary>
        /// Its meaning depends on the format: for BlockVarLength it is the header index of the high
        /// length byte, for BlockFixedLength the block length itself, and for BlockFixedLength1 the
        /// count parsed from the reply text.
        /// </summary>
        private int blockLengthInfo = 0;
        /// <summary>
        /// Number of data bytes in the current block, built from two header bytes with the high
        /// byte first; for example, 0x01 then 0x20 gives 0x0120, which is 288 bytes.
        /// </summary>
        private int blockLength = 0;
        /// <summary>
        /// A position counter that several states reuse: the header byte index, the bytes after a
        /// block start or data separator, or the QdData bytes. Encode zeroes it for each command.
        /// </summary>
        private int byteCounter = 0;
        /// <summary>
        /// Byte-wide sum of the block data bytes, wrapping modulo 256; for example, 0xF0 plus 0x20
        /// gives 0x10. Only Encode resets it.
        /// </summary>
        private byte checksum = 0;
        /// <summary>
        /// Taken from bit 7 of header byte 1 and passed into the ResponseFrame; the Idle state sets
        /// it false and Reset sets it true.
        /// </summary>
        private bool lastBlock = false;

        /// <summary>
        /// Counts the terminators in a QdData reply: the one after the status byte counts as 1, and
        /// the second one ends the frame.
        /// </summary>
        private int numPmts = 0;

        private List<byte> undecodedBytesList = new List<byte>();
        /// <summary>
        /// Every received byte is appended here. Decode compares the count with lastCount and logs
        /// when the list changed by anything other than that one byte.
        /// </summary>
        public List<byte> AllIncommingBytes = new List<byte>();
        private ReceiveState receiveState1 = ReceiveState.Idle;

        private IDeque<byte> inputBuffer = new Deque<byte>();
        /// <summary>
        /// Holds the bytes of the reply being decoded; it is cleared in Idle and drained by
        /// PopArray into the ResponseFrame.
        /// </summary>
        private IDeque<byte> responseData = new Deque<byte>();

        private int undecodedBytes = 0;
        /// <summary>
        /// Status byte of the current reply, between 0x30 and 0x36 once set.
        /// </summary>
        private byte responseStatus = 0x00;
        /// <summary>
        /// Checks BlockDirty reply bytes one at a time; its LastOk result ends the data and its
        /// Error result aborts the reply.
        /// </summary>
        private SelmetraSetupNodeCheck selmetraSetupNodeCheck = new SelmetraSetupNodeCheck();
        /// <summary>
        /// lastCount and internalCounter feed only the diagnostic log lines in Decode.
        /// </summary>
        private int lastCount = 0;
        private int internalCounter = 0;

        /// <summary>
        /// Every state change goes through this setter, so each transition appears in the full log.
        /// </summary>
        private ReceiveState receiveState {
            get {
                return receiveState1;
            }
            set {
                receiveState1 = value;
                DebugLog(" changing receive state to " + value.ToString());
            }
        }

        #endregion VARIABLES

        #region LOGGING FUNCTIONS

        /// <summary>
        /// These helpers return at once unless enablefulllog is true; DebugWarning writes at Debug
        /// level, the same level as DebugLog.
        /// </summary>
        private void DebugLog(string txt) {
            if (!enablefulllog) {
                return;
            }
            log.Debug(txt);
        }


        private void DebugInfo(string txt) {
            if (!enablefulllog) {
                return;
            }
            log.Information(txt);
        }

        private void DebugWarning(string txt) {
            if (!enablefulllog) {
                return;
            }
            log.Debug(txt);
        }
        #endregion LOGGING FUNCTIONS

        #region CONSTRUCTOR

        /// <summary>
        /// Instantiate a new Prism protocol handler.
        /// </summary>
        /// <param name="identification">Identification for the protocol.</param>
        public SelmetraPrismProtocol(string identification) {
            Identification = identification;
            Flawless = true;

            // Keys are enum values cast to long, and Dictionary.Add throws on a repeated key, so
            // each enum value can be added only once. The fourth argument becomes blockLengthInfo;
            // formats that never read it get 0.
            commandDictionary.Add((long)SelmetraPrismCommands.HO, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.HO, "HO", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.MD, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.MD, "MD", SelmetraPrismResponseFormat.NoData, 0));
            // An empty command string makes Encode send only the frame parameters and the
            // terminator; the same holds for FF and NULL.
            commandDictionary.Add((long)SelmetraPrismCommands.MS, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.MS, string.Empty, SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.KY, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.KY, "KY", SelmetraPrismResponseFormat.NoData, 0));

            commandDictionary.Add((long)SelmetraPrismCommands.AT, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.AT, "AT", SelmetraPrismResponseFormat.NoData, 0));
            // Ascii replies collect data up to the next terminator.
            commandDictionary.Add((long)SelmetraPrismCommands.CV, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.CV, "CV", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.ID, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.ID, "ID", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.IS, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.IS, "IS", SelmetraPrismResponseFormat.Ascii, 2));

            commandDictionary.Add((long)SelmetraPrismCommands.QM, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QM, "QM", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.QI, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QI, "QI", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.RP, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.RP, "RP", SelmetraPrismResponseFormat.Ascii, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.PP, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PP, "RP", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.QV, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QV, "QV", SelmetraPrismResponseFormat.Ascii, 0));
            // BlockVarLength with 2 places the length bytes at header indexes 2 and 3, counted
            // from the byte after the block start.
            commandDictionary.Add((long)SelmetraPrismCommands.QW, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QW, "QW", SelmetraPrismResponseFormat.BlockVarLength, 2));
            commandDictionary.Add((long)SelmetraPrismCommands.QW20, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QW20, "QW", SelmetraPrismResponseFormat.BlockVarLength, 2));
            // Ascii1 starts as text and becomes a counted block once a data separator arrives, as
            // handled in the DataReceiving case.
            commandDictionary.Add((long)SelmetraPrismCommands.QP, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QP, "QP", SelmetraPrismResponseFormat.Ascii1, 0));
            // QS replies are checked node by node with SelmetraSetupNodeCheck. QSv reads the same
            // command as a variable block with the length one header byte later.
            commandDictionary.Add((long)SelmetraPrismCommands.QS, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QS, "QS", SelmetraPrismResponseFormat.BlockDirty, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.QSv, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QSv, "QS", SelmetraPrismResponseFormat.BlockVarLength, 3));

            // MAD goes out as the text 0, and its reply is read as a variable-length block.
            commandDictionary.Add((long)SelmetraPrismCommands.MAD, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.MAD, "0", SelmetraPrismResponseFormat.BlockVarLength, 2));
            commandDictionary.Add((long)SelmetraPrismCommands.SO, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.SO, "SO", SelmetraPrismResponseFormat.NoData, 0));
            // The argument is part of the command text here, unlike PC below, which sends only PC
            // unless the frame carries parameters.
            commandDictionary.Add((long)SelmetraPrismCommands.sh1200, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.sh1200, "PC 1200", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.sh19200, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.sh19200, "PC 19200", SelmetraPrismResponseFormat.NoData, 0));

            commandDictionary.Add((long)SelmetraPrismCommands.PC, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PC, "PC", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.RS, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.RS, "RS", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.SS, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.SS, "SS", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.PS, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PS, "PS", SelmetraPrismResponseFormat.NoData, 0));

            commandDictionary.Add((long)SelmetraPrismCommands.FF, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.FF, string.Empty, SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.PW, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.PW, "PW", SelmetraPrismResponseFormat.NoData, 0));
            commandDictionary.Add((long)SelmetraPrismCommands.NULL, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.NULL, string.Empty, SelmetraPrismResponseFormat.NoData, 0));

            // A QdData reply ends at the second terminator, counting the one after the status
            // byte.
            commandDictionary.Add((long)SelmetraPrismCommands.QD, new SelmetraPrismCommandInfo((long)SelmetraPrismCommands.QD, "QD", SelmetraPrismResponseFormat.QdData, 0));
        }

        #endregion CONSTRUCTOR

        #region IDentifialble INTERFACE

        public string Identification { get; private set; }

        #endregion IDentifialble INTERFACE

        #region IProtocol IMPLEMENTATION

        /// <summary>
        /// Hints whether or not this protocol is currently capable of handling data in a 'flawless' 
        /// manner.
        /// </summary>
        /// <remarks>
        /// Returns true, if all bytes (so far) have been processed without issues. False, otherwise.
        /// </remarks>
        public bool Flawless { get; set; }

        //We need to decode one byte at a time
        public int InputDataSize {
            get {
                return 1;
            }
        }

        /// <summary>
        /// True only while Decode(byte) runs. It is set outside the lock, so it shows that a call
        /// is in progress, not that a reply is partly decoded.
        /// </summary>
        public bool IsDecoding {
            get;set;
        }
        /// <summary>
        /// Resets the state of the protocol.
        /// </summary>
        public void Reset() {

            // Also called from Decode's catch block. Clearing waitingForResponse means later bytes
            // are only logged until the next Encode. responseFormat, blockLengthInfo, byteCounter
            // and checksum are left for that Encode to reset.
            DebugLog("!!!!!!!!!!!!!!!!!!RESETING SelmetraPrismProtocol!!!");

            //Reset all vars to initial state
            lastCommand = null;
            waitingForResponse = false;
            responseStatus = 0x00;
            blockLength = 0;
            // The Idle state sets lastBlock false at the start of every reply, so this true value
            // never reaches a frame.
            lastBlock = true;
            responseData.Clear();

            undecodedBytes = 0;
            receiveState = ReceiveState.Idle;

            inputBuffer.Clear();
        }

        /// <summary>
        /// Decodes input data according to this protocol specifications.
        /// </summary>
        /// <param name="receivedData">The input data byte sequence.</param>
        /// <returns>A response frame or null.</returns>
        public ResponseFrame Decode(byte[] receivedData, ref int offset) {
            // A one-byte array is decoded without reading or advancing offset. A longer array is
            // read from offset until a frame completes, leaving offset just past that frame's last
            // byte so the caller can resume. For example, a 10-byte array whose frame ends at
            // index 6 returns with offset 7.
            if(receivedData.Length==1) { return Decode(receivedData[0]);  }            
            else {
                ResponseFrame result = null;
                while (result == null && offset < receivedData.Length) {
                    result = Decode(receivedData[offset++]);
                }
                return result;
            }
        }

        public ResponseFrame Decode(byte received) {
            // do a basic decoding before moving on to a 'more thorough' decoding
            IsDecoding = true;
            if(AllIncommingBytes.Count==0) {
                lastCount = 0;
            }
            internalCounter++;
            ResponseFrame result = null;

            Boolean gotFrame = false;
            byte dataFromAsync = received;
            undecodedBytesList.Add(dataFromAsync);
            AllIncommingBytes.Add(dataFromAsync);
            
            // After this byte is added, lastCount should be exactly one behind the count. Any
            // other gap means the list changed between calls, and it is only logged.
            if(lastCount!=AllIncommingBytes.Count-1) {
                DebugLog("!!!!!!!!!!!!!!!! LASTCOUNT = " + lastCount.ToString() + " DataBuffer = " + AllIncommingBytes.Count.ToString());
            }
            lastCount = AllIncommingBytes.Count;
            DebugWarning("***************** ProcessInputData BEGIN ************ internalCounter=" + internalCounter.ToString() + " LinternalCounter=" + internalCounter.ToString() + " IsProcessingInput=" + IsDecoding + " data = 0x" + dataFromAsync.ToString("X") + " *********************");
            DebugLog("******* AllIncommingBytes size = " + AllIncommingBytes.Count + " data = 0x" + dataFromAsync.ToString("X") + " InternalCounter = " + internalCounter.ToString() + " waitingForResponse = " + waitingForResponse.ToString());
            // Counts the bytes of the unfinished reply; if decoding fails, this count is reported
            // as lost bytes.
            undecodedBytes++;
            try {
                // The state machine runs under the same lock as Encode, so a new command cannot
                // change the reply format while a byte is being decoded.
                lock (this) {
                    if (waitingForResponse) {
                        switch (receiveState) {
                            case ReceiveState.Idle:                                
                                //Reset data from previous response
                                responseStatus = 0x00;
                                blockLength = 0x00;
                                lastBlock = false;
                                responseData.Clear();
                                // A terminator that arrives while byteCounter is still at the 0
                                // that Encode left is skipped, so stray terminators before the
                                // status byte do not fail the reply.
                                if(byteCounter==0 && dataFromAsync==Selmetra.TORRAFEN.Common.Protocol.Pmt) {
                                    receiveState = ReceiveState.Idle;
                                }else if(dataFromAsync >= 0x30 && dataFromAsync <= 0x36) {
                                    responseStatus = dataFromAsync;
                                    receiveState = ReceiveState.ResponseStatusReceived;
                                } else {
                                    throw new SmartException("Unknown response id received - 0x" + dataFromAsync.ToString("X"), this);
                                }
                                break;
                            case ReceiveState.ResponseStatusReceived:
                                // The status byte must be followed directly by a terminator.
                                if (dataFromAsync == Protocol.Pmt) {
                                    // A non-ACK status ends the reply at once with a frame of ID 2
                                    // that carries the status, whatever the command's format.
                                    // lastCommand stays set on this path.
                                    if (responseStatus != (int)SelmetraResponseStatus.SelmetraAck) {
                                        receiveState = ReceiveState.Idle;
                                        result = new ResponseFrame(2L, responseStatus);
                                        log.Debug(string.Format("NACK received [ cmd={0}, status={1} ]", (SelmetraPrismCommands)lastCommand.CommandId, (SelmetraResponseStatus)responseStatus));
                                        waitingForResponse = false;
                                    } else {
                                        //Decode extended response
                                        if (responseFormat == SelmetraPrismResponseFormat.NoData) {
                                            // A NoData reply is complete after the status and its
                                            // terminator, for example 0x30 followed by the
                                            // terminator.
                                            gotFrame = true;
                                        } else {
                                            receiveState = ReceiveState.DataReceiving;
                                            // The terminator after the status counts as the first
                                            // one for QdData.
                                            numPmts = 1;
                                        }
                                    }
                                } else {
                                    throw new SmartException("Unknown terminator received - 0x" + dataFromAsync.ToString("X"), this);
                                }
                                break;
                            case ReceiveState.DataReceiving:
                                switch (responseFormat) {
                                    // Bytes before the second terminator become the data, and
                                    // neither terminator is stored.
                                    case SelmetraPrismResponseFormat.QdData:
                                        byteCounter++;
                                        if (dataFromAsync == Protocol.Pmt) {
                                            numPmts++;
                                            if (numPmts == 2) {
                                                gotFrame = true;
                                            }
                                        } else {
                                            if (numPmts == 1) {
                                                responseData.PushBack(dataFromAsync);
                                            }
                                        }
                                        break;
                                    // Plain text reply: data runs up to the next terminator, which
                                    // is not stored.
                                    case SelmetraPrismResponseFormat.Ascii:
                                        if (dataFromAsync == Protocol.Pmt) {
                                            gotFrame = true;
                                        } else {
                                            responseData.PushBack(dataFromAsync);
                                        }
                                        break;
                                    case SelmetraPrismResponseFormat.Ascii1:
                                        //This will handle the mixed response example: QP - "Data<US>5058.49322288337<US>bar<US>"
                                        //This works for 20JVIde, in some instruments ex: 20PS - "51f0,-51f0;mbar"
                                        if (dataFromAsync == Protocol.Pds) {
                                            // The text gathered so far is read as a decimal count
                                            // and then put back together with the separator, so
                                            // the frame keeps every byte. For example, 12 followed
                                            // by the separator switches to BlockFixedLength1
                                            // expecting 12. Text that Convert.ToInt32 cannot parse
                                            // throws, and the catch resets the decoder.
                                            byte[] tmpData = responseData.PopArray();
                                            int blockLengthRead = Convert.ToInt32(Encoding.UTF8.GetString(tmpData));

                                            responseData.PushArray(tmpData);
                                            responseData.PushBack(dataFromAsync);

                                            responseFormat = SelmetraPrismResponseFormat.BlockFixedLength1;
                                            blockLengthInfo = blockLengthRead;
                                            byteCounter = 0;
                                        } else {
                                            responseData.PushBack(dataFromAsync);
                                        }
                                        break;
                                    // Stores every following byte, whatever its value, and
                                    // completes once byteCounter exceeds the count; with a count
                                    // of 3, the fourth byte after the separator ends the frame.
                                    case SelmetraPrismResponseFormat.BlockFixedLength1:
                                        if (blockLengthInfo > 0) {
                                            responseData.PushBack(dataFromAsync);
                                            byteCounter++;
                                            if (byteCounter > blockLengthInfo) {
                                                gotFrame = true;
                                            }
                                        } else {
                                            throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                        }
                                        break;
                                    // Bytes before the block start byte are skipped.
                                    // blockLengthInfo must be positive because it locates the
                                    // length bytes in the header.
                                    case SelmetraPrismResponseFormat.BlockVarLength:
                                        if (blockLengthInfo > 0) {
                                            if (dataFromAsync == Protocol.Bst) {
                                                byteCounter = 0;
                                                receiveState = ReceiveState.BlockHeaderReceiving;
                                            }
                                        } else {
                                            throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                        }
                                        break;
                                    // When the block start arrives, blockLength is taken from
                                    // blockLengthInfo. The next byte is passed over without being
                                    // stored or summed, and then data collection begins.
                                    case SelmetraPrismResponseFormat.BlockFixedLength:
                                        if (blockLengthInfo > 0) {
                                            //Block header should come right after response data
                                            if (dataFromAsync == Protocol.Bst) {
                                                byteCounter = 0;
                                                blockLength = blockLengthInfo;
                                            }

                                            if (byteCounter == 1) {
                                                receiveState = ReceiveState.BlockDataReceiving;
                                            } else {
                                                byteCounter++;
                                            }
                                        } else {
                                            throw new SmartException(string.Format("This response type requires blockLengthInfo > 0 but was {0}", blockLengthInfo), this);
                                        }
                                        break;
                                    // Enters the same way as BlockFixedLength, but the data length
                                    // is not known in advance: the node checker is reset and
                                    // decides where the data ends.
                                    case SelmetraPrismResponseFormat.BlockDirty:
                                        //Block header should come right after response data
                                        if (dataFromAsync == Protocol.Bst) {
                                            byteCounter = 0;
                                        }
                                        if (byteCounter == 1) {
                                            selmetraSetupNodeCheck.Reset();
                                            receiveState = ReceiveState.BlockDirtyDataReceiving;
                                        } else {
                                            byteCounter++;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // byteCounter is 0 for the first byte after the block start, and byte
                            // 0 is never read. Byte 1 carries the last-block flag; bytes
                            // blockLengthInfo and blockLengthInfo+1 carry the high and low length
                            // bytes. With 2 these are bytes 2 and 3, and with 3 (QSv) bytes 3 and
                            // 4.
                            case ReceiveState.BlockHeaderReceiving:
                                if (byteCounter == 1) {
                                    //Header byte 1, bit 7 indicates last block, bits 0-6 indicates block no.
                                    lastBlock = (dataFromAsync & 0x80) > 0;
                                }
                                if (byteCounter == blockLengthInfo) {
                                    //First byte of length
                                    blockLength = dataFromAsync << 8;
                                }
                                if (byteCounter == blockLengthInfo + 1) {
                                    //Second byte of length
                                    blockLength = blockLength | dataFromAsync;
                                    receiveState = ReceiveState.BlockDataReceiving;
                                    log.Debug(string.Format("Blocklength = 0x{0:X}", blockLength));
                                }
                                byteCounter++;
                                break;
                            case ReceiveState.BlockDataReceiving:
                                // Each data byte is added to the checksum and stored. responseData
                                // was cleared in Idle and no block format stores bytes before this
                                // state, so its count equals the number of block bytes received so
                                // far.
                                if (blockLength > 0) {
                                    checksum += dataFromAsync;
                                    responseData.PushBack(dataFromAsync);
                                    if (responseData.Count == blockLength) {
                                        if (responseFormat == SelmetraPrismResponseFormat.BlockVarLength) {
                                            receiveState = ReceiveState.ChecksumReceiving;
                                        }
                                        //Did we receive all block data?
                                        if (responseFormat == SelmetraPrismResponseFormat.BlockFixedLength) {
                                            receiveState = ReceiveState.TerminatorReceiving;
                                        }
                                    }
                                } else {
                                    throw new SmartException(string.Format("This response type requires blockLength > 0 but was {0}", blockLength), this);
                                }
                                break;
                            case ReceiveState.BlockDirtyDataReceiving:
                                // Each byte is stored before it is checked, so the byte that
                                // completes the last node is part of the frame.
                                responseData.PushBack(dataFromAsync);
                                SelmetraSetupNodeCheck.NodeCheckResult rslt = selmetraSetupNodeCheck.CheckNodeByte(dataFromAsync);
                                if (rslt == SelmetraSetupNodeCheck.NodeCheckResult.LastOk) {
                                    receiveState = ReceiveState.TerminatorReceiving;
                                } else if (rslt == SelmetraSetupNodeCheck.NodeCheckResult.Error) {
                                    throw new SmartException(string.Format("Invalid node detected, id={0}", selmetraSetupNodeCheck.NodeId), this);
                                }
                                break;
                            case ReceiveState.ChecksumReceiving:
                                // One checksum byte follows the data and must equal the wrapped
                                // sum of the data bytes.
                                if (checksum == dataFromAsync) {
                                    receiveState = ReceiveState.TerminatorReceiving;
                                } else {
                                    throw new SmartException("Invalid checksum 0x" + dataFromAsync.ToString("X"), this);
                                }
                                break;
                            case ReceiveState.TerminatorReceiving:
                                // A block reply must end with a terminator; any other byte
                                // discards the reply.
                                if (dataFromAsync == Protocol.Pmt) {
                                    gotFrame = true;
                                } else {
                                    throw new SmartException("Block termination error - 0x" + dataFromAsync.ToString("X"), this);
                                }
                                break;
                            default:
                                break;
                        }
                    } else {
                        //Expecting an unsolicited event or test data message, or possibly responses to commands other than ours (i.e. in an RS232 chain)
                        log.Warning(string.Format("Unexpected data: 0x{0:X}", dataFromAsync));
                    }
                }

                // The frame is built after the lock has been released.
                if (gotFrame) {
                    if (log.IsEnabled(LogEventLevel.Debug)) {
                        if (lastCommand == null) {
                            DebugLog(string.Format("Last command is null??. Response frame received [ status={0}, datalength={1} ]", (SelmetraResponseStatus)responseStatus, responseData.Count));
                        } else {
                            DebugLog(string.Format("Response frame received [ cmd={0}, status={1}, datalength={2} ]", (SelmetraCommands)lastCommand.CommandId, (SelmetraResponseStatus)responseStatus, responseData.Count));
                        }
                    }
                    //See what command was last sent and 'decode' the response accordingly.
                    if (lastCommand != null) {
                        DebugLog(string.Format("Creating ResponseFrame [ cmd={0}, datalength={1} ]", (SelmetraCommands)lastCommand.CommandId, responseData.Count));
                        // An empty reply gives a null data array rather than an empty one.
                        // lastBlock is set only by a BlockVarLength header and is false for every
                        // other format.
                        result = new ResponseFrame(lastCommand.ResponseId, responseData.Count > 0 ? responseData.PopArray() : null, lastBlock);
                    } else {
                        result = null;
                    }
                    // Clearing waitingForResponse and lastCommand means the next bytes are only
                    // logged until Encode sends another command.
                    receiveState = ReceiveState.Idle;
                    undecodedBytes = 0;
                    undecodedBytesList.Clear();
                    lastCommand = null;
                    waitingForResponse = false;
                }
            } catch (Exception E) {
                // Any exception in the state machine, such as a bad status, terminator, checksum,
                // node or length, discards the partial reply, and this byte returns null.
                log.Warning(string.Format("Unable to process input data :: [ lost bytes={0}, state={1} ]. Exception message is {2}.", undecodedBytes, receiveState,E.Message));
                Reset();
            }
            if (result == null) {
                DebugLog("ProcessInputDataN - processing input END. InternalCounter = " + internalCounter.ToString() + " LinternalCounter=" + internalCounter.ToString() + " IsProcessingInput=" + IsDecoding + " data = 0x" + dataFromAsync.ToString("X") + ". State = " + receiveState.ToString() + " NO RESPONSE FRAME");
            } else {
                DebugLog("ProcessInputData - processing input END. InternalCounter = " + internalCounter.ToString() + " LinternalCounter=" + internalCounter.ToString() + " IsProcessingInput=" + IsDecoding + " data = 0x" + dataFromAsync.ToString("X") + ". State = " + receiveState.ToString() + " 1 RESPONSE FRAME");
            }
            // Diagnostic only: it logs a clone of responseData so the real buffer stays intact. A
            // completed frame clears lastCommand, so this fires only while an ID reply is partly
            // received.
            if (lastCommand != null && lastCommand.CommandId == (long)SelmetraPrismCommands.ID && responseData.Count > 0) {
                var responsedata = responseData.Clone();
                string val = Encoding.UTF8.GetString(responsedata.PopArray());
                DebugWarning("Identification string was " + val + " internalCounter=" + internalCounter.ToString());
            }
            IsDecoding = false;
            DebugWarning("***************** ProcessInputData END ************ internalCounter=" + internalCounter.ToString() + " IsProcessingInput=" + IsDecoding + " data = 0x" + dataFromAsync.ToString("X") + " *********************");
            return result;
        }

        /// <summary>
        /// Encodes output data according to this protocol specifications.
        /// </summary>
        /// <param name="frame">The command frame.</param>
        /// <returns>A byte sequence representing the encoded command.</returns>
        public byte[] Encode(CommandFrame frame) {
            IDeque<byte> output = new Deque<byte>();
            SelmetraPrismCommandInfo commandInfo = null;

            byte[] encoded = null;

            lock (this) {
                // A frame ID missing from the table produces a warning and a null result, and
                // leaves the decoder state untouched.
                if (commandDictionary.TryGetValue(frame.ID, out commandInfo)) {
                    if (commandInfo != null) {
                        // The reply settings are overwritten even if an earlier reply is still
                        // being decoded, and its remaining bytes are then read with this command's
                        // format. Send the next command only after the previous reply has produced
                        // a frame or failed.
                        responseFormat = commandInfo.ResponseFormat;
                        blockLengthInfo = commandInfo.BlockLengthInfo;
                        byteCounter = 0x00;
                        blockLength = 0;
                        checksum = 0;

                        // With command text, the layout is the text, then (if there are
                        // parameters) the Phs byte and the parameters separated by Pds. For
                        // example, QW with parameters A and B gives QW, Phs, A, Pds, B, followed
                        // by the terminator added below.
                        if (commandInfo.CommandStr.Length > 0) {
                            output.PushArray(commandInfo.GetCommandByteArray());

                            //Only add parameters if there are some
                            if (frame.Params != null && frame.Params.Length > 0) {
                                //Add params if there are any
                                output.PushBack(Protocol.Phs);
                                for (int i = 0; i < frame.Params.Length; i++) {
                                    output.PushArray(frame.Params.GetByteArray(i));
                                    //Add < valueSeparator > if not last parameter
                                    if (i < frame.Params.Length - 1) {
                                        output.PushBack(Protocol.Pds);
                                    }
                                }
                            }
                        } else if (frame.Params != null) {
                            //Direct command handling
                            for (int i = 0; i < frame.Params.Length; i++) {
                                // Empty command text sends the parameters alone, still separated
                                // by Pds but with no Phs byte.
                                output.PushArray(frame.Params.GetByteArray(i));
                                //Add < valueSeparator > if not last parameter
                                if (i < frame.Params.Length - 1) {
                                    output.PushBack(Protocol.Pds);
                                }
                            }
                        }

                        //Add terminator
                        output.PushBack(Protocol.Pmt);

                        // lastCommand and waitingForResponse prepare Decode for the reply. The
                        // terminator is always appended, so output is never empty here and a known
                        // ID always yields a non-null array.
                        lastCommand = commandInfo;
                        waitingForResponse = true;
                        encoded = output.Count > 0 ? output.PopArray() : null;
                    }
                } else {
                    log.Warning(string.Format("Unable to process output data :: Command {0}", frame.ID));
                }
            }
            return encoded;
        }

        #endregion IProtocol IMPLEMENTATION
    }
}
