/*
 * Encodes T190 commands into bytes and decodes the device's reply one byte at a time through a
 * receive state machine. Encode looks up the command's info, builds the request, picks a block
 * header decoder for that command and moves to the Status state. Decode then moves through Status,
 * Data and, for block replies, BlockHeader, BlockData or BlockDirtyData, Checksum and Terminator
 * until a ResponseFrame is produced. Both share command, commandFrame and blockHeader under
 * lock(this), so Encode must run before reply bytes arrive. A decoding error and a completed reply
 * both return the machine to Idle, which clears all partial state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    
    /// <summary>
    /// Implementation of the protocol for T190 devices
    /// </summary>
    public class T190Protocol : IProtocol, IDentifialble
    {
        private readonly ILogger log = Log.ForContext<T190Protocol>();
        /// <summary>
        /// Command info keyed by command ID; filled once in the constructor and read by Encode.
        /// </summary>
        private readonly Dictionary<SelmetraCommands, SelmetraCommandInfo> commands;
        /// <summary>
        /// Info for the command whose reply is awaited; set by Encode and cleared on entering Idle.
        /// </summary>
        private SelmetraCommandInfo command;
        private CommandFrame commandFrame;
        /// <summary>
        /// Collects reply payload bytes. For block replies it holds only the block data that the
        /// checksum covers, not the prefix or header bytes.
        /// </summary>
        private readonly IDeque<byte> responseBuilder = new Deque<byte>();
        private readonly AbdHeaderDecoder abdHeader = new AbdHeaderDecoder();
        private readonly StatusDecoder status = new StatusDecoder();
        /// <summary>
        /// Constructed with Protocol.Bst; block replies feed it before the ABD header decoder gets
        /// any bytes.
        /// </summary>
        private readonly Skipper skipper = new Skipper(Protocol.Bst);
        private readonly QrArrayDecoder qrArray = new QrArrayDecoder();
        private readonly BlockHeaderDecoderFactory blockHeaderDecoderFactory = new BlockHeaderDecoderFactory();
        /// <summary>
        /// Created by Encode from the command's BlockHeaderType and used for the reply to that
        /// command; its IsLastBlock goes into the decoded frame.
        /// </summary>
        private BlockHeaderDecoder blockHeader;
        /// <summary>
        /// Payload size reported by the block header; BlockData ends when responseBuilder reaches
        /// this count.
        /// </summary>
        private int blockLength;
        /// <summary>
        /// Read once at construction; gates the per-byte and per-block verbose logs.
        /// </summary>
        private readonly bool verboseProtocolData;
        private SelmetraProtocolReceiveState _state;
        private SelmetraProtocolReceiveState State
        {
            get => _state;
            // Entering Idle clears every per-reply field and decoder. Entering BlockHeader resets
            // only the header decoder, the other states have no side effects, and an unknown value
            // throws.
            set
            {
                log.Verbose($"state {value} <- {_state}");
                _state = value;
                switch (value)
                {
                    case SelmetraProtocolReceiveState.Idle:
                        command = null;
                        blockLength = 0;
                        responseBuilder.Clear();
                        status.Reset();
                        blockHeader = null;
                        skipper.Reset();
                        blockHeader?.Reset();
                        abdHeader.Reset();
                        qrArray.Reset();
                        break;
                    case SelmetraProtocolReceiveState.BlockHeader:
                        blockHeader?.Reset();
                        break;
                    case SelmetraProtocolReceiveState.Status:
                    case SelmetraProtocolReceiveState.Data:
                    case SelmetraProtocolReceiveState.BlockData:
                    case SelmetraProtocolReceiveState.BlockDirtyData:
                    case SelmetraProtocolReceiveState.Checksum:
                    case SelmetraProtocolReceiveState.Terminator:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        /// <summary>
        /// Validates BlockDirty setup data node by node; reset when such data starts.
        /// </summary>
        private SelmetraSetupNodeCheck selmetraSetupNodeCheck = new SelmetraSetupNodeCheck();

        public T190Protocol()
        {
            Identification = "T190Protocol";
            Flawless = true;
            verboseProtocolData = AppSettings.AppSettings.AppRegistryEntries.VerboseProtocolData;
            log.Debug($"protocol {nameof(T190Protocol)} created, verbose protocol data = {verboseProtocolData}");

            commands = new Dictionary<SelmetraCommands, SelmetraCommandInfo>();

            // Several commands share a mnemonic (RP, QW, QP, QS, QR) but have distinct IDs and
            // differ in response format or block header type. The ID passed to Encode, not the
            // text sent, therefore decides how the reply is parsed.
            AddCommand(SelmetraCommandInfo.Binary(SelmetraCommands.Ping, true, SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits));         // PING
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.Hold, "HO", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true)); // HOLD
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.KeyPress, "KY", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true));
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.ArmTrigger, "AT", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true)); //AT+
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.CplVersion, "CV", SelmetraResponseFormat.Ascii, BlockHeaderType.Length16Bits, true)); //CV?
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.Identification, "ID", SelmetraResponseFormat.Ascii, BlockHeaderType.Length16Bits, true)); //ID?
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.InstrumentStatus, "IS", SelmetraResponseFormat.Ascii, BlockHeaderType.Length16Bits, true)); //IS?
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryMeasurement, "QM", SelmetraResponseFormat.Ascii, BlockHeaderType.Length16Bits, true)); //QM?
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryInstrument, "QI", SelmetraResponseFormat.Ascii, BlockHeaderType.Length16Bits, true)); //QI?
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryActiveReplayScreenCount, "RP", SelmetraResponseFormat.Ascii, BlockHeaderType.Length16Bits, true));  //RP? 0
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.SetActiveReplayScreen, "RP", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true));  // RP 1, 65535
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryValue, "QV", SelmetraResponseFormat.Ascii, BlockHeaderType.Length16Bits, true));
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryWaveformAdmin, "QW", SelmetraResponseFormat.BlockVarLength, BlockHeaderType.Length16Bits, true)); //QW? 0,-2
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryWaveformData, "QW", SelmetraResponseFormat.BlockVarLength, BlockHeaderType.Length32Bits, true)); //QW? 0,-2
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryPrintData, "QP", SelmetraResponseFormat.BlockVarLength, BlockHeaderType.Length16Bits, true)); // QP?
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QuerySeries3PrintData, "QP", SelmetraResponseFormat.BlockVarLength, BlockHeaderType.Length32Bits, true)); // QP?
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryActiveSetup, "QS", SelmetraResponseFormat.BlockDirty, BlockHeaderType.Qs, true)); // QS? -1
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryStoredSetup, "QS", SelmetraResponseFormat.BlockVarLength, BlockHeaderType.Qs, true)); // QS? 1,999
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.ProceedBlock, "0", SelmetraResponseFormat.BlockVarLength, BlockHeaderType.Length16Bits, true)); // 0
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.SwitchOn, "SO", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true)); // SO
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.RecallSetup, "RS", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true)); // RS
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.SaveSetup, "SS", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true)); // SS

            AddCommand(new SelmetraCommandInfo(SelmetraCommands.ProgramSetupPrepare, "PS", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true)); //PS 0
            AddCommand(SelmetraCommandInfo.Binary(SelmetraCommands.ProgramSetupBlock,  true, SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits)); //PS 0,1032

            AddCommand(new SelmetraCommandInfo(SelmetraCommands.ProgramWaveFormPrepare, "PW", SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits, true)); //PW 0,1,0,0.0
            AddCommand(SelmetraCommandInfo.Binary(SelmetraCommands.ProgramWaveFormBlock, false, SelmetraResponseFormat.NoData, BlockHeaderType.Length16Bits)); //PW 2,write binary

            // QR list replies are parsed by the QrArrayDecoder, while QR file content uses block
            // decoding without a terminator and a header type that differs for Series3.
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryAllReportsList, "QR", SelmetraResponseFormat.QrArray, BlockHeaderType.Length16Bits, true)); // QR? 253,A,0,-1
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryOneReportFilesList, "QR", SelmetraResponseFormat.QrArray, BlockHeaderType.Length16Bits, true)); // QR? 253,A,0,-1,file
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QueryOneReportFileContent, "QR", SelmetraResponseFormat.BlockVarLengthNoTerminator, BlockHeaderType.Qr, true)); // QR? 254,A,0,-1,file 
            AddCommand(new SelmetraCommandInfo(SelmetraCommands.QuerySeries3OneReportFileContent, "QR", SelmetraResponseFormat.BlockVarLengthNoTerminator, BlockHeaderType.Series3Qr, true)); // QR? 254,A,0,-1,file 
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated CommandID, so each ID can be
        /// registered only once.
        /// </summary>
        private void AddCommand(SelmetraCommandInfo info)
        {
            if (info == null)
                throw new ArgumentNullException();
            commands.Add(info.CommandID, info);
        }

        public int HandledCommandsCounter;

        public string Identification { get; private set; }
        public bool Flawless { get; set; }

        /// <summary>
        /// Decode takes one byte per call, which matches the single-byte arrays it accepts.
        /// </summary>
        public int InputDataSize
        {
            get => 1;
        }
        public bool IsDecoding { get; set; }

        /// <summary>
        /// Only a one-byte array is decoded; any other length returns null, and offset is neither
        /// read nor advanced.
        /// </summary>
        public ResponseFrame Decode(byte[] receivedData, ref int offset)
        {
            if (receivedData.Length != 1)
                return null;  // no response
            return Decode(receivedData[0]);
        }
        

        private int decodeSeqNo;
        
        /// <summary>
        /// Advances the state machine by one byte. It returns a frame only when a reply completes
        /// or a NACK arrives; otherwise it returns null.
        /// </summary>
        public ResponseFrame Decode(byte received)
        {
            ResponseFrame result = null;
            try
            {
                // Counts decoded bytes for the verbose log only.
                decodeSeqNo++;
                if (log.IsEnabled(LogEventLevel.Verbose) && verboseProtocolData)
                    log.Verbose($"decode #{decodeSeqNo} {Protocol.GetDebugString(received)} in {State} state for {command?.CommandID} command");
                IsDecoding = true;
                var decoded = false;
                lock (this)
                {
                    // A byte with no command in flight is an error; the catch below logs it and
                    // the machine stays in Idle.
                    if (State == SelmetraProtocolReceiveState.Idle)
                        throw new Exception("no data expected in Idle state");
                    if (command == null || commandFrame == null)
                        throw new Exception("command or commandFrame not set");
                    commandFrame.RestartInactivityStopwatch();
                    switch (State)
                    {
                        case SelmetraProtocolReceiveState.Status:
                            // OnStatus runs only when the status decoder's Push returns true, so a
                            // status may span several bytes.
                            if (status.Push(received))
                            {
                                OnStatus(ref decoded, ref result);
                            }

                            break;
                        case SelmetraProtocolReceiveState.Data:
                            switch (command.ResponseFormat)
                            {
                                case SelmetraResponseFormat.BlockFixedLength:
                                    break;
                                // QR replies store every byte and leave the decision on completion
                                // to the QrArrayDecoder.
                                case SelmetraResponseFormat.QrArray:
                                    responseBuilder.PushBack(received);
                                    decoded = qrArray.Push(received);
                                    break;
                                // ASCII replies end at Protocol.Pmt, which is not stored;
                                // everything before it becomes the frame data.
                                case SelmetraResponseFormat.Ascii:
                                    if (received == Protocol.Pmt)
                                        decoded = true;
                                    else 
                                        responseBuilder.PushBack(received);
                                    break;
                                case SelmetraResponseFormat.BlockVarLength:
                                case SelmetraResponseFormat.BlockVarLengthNoTerminator:
                                    // The byte that completes the skipper is also fed to the ABD
                                    // header decoder in the same call, because the second check
                                    // already sees Completed as true.
                                    if (!skipper.Completed)
                                        skipper.Push(received);
                                    if (skipper.Completed && abdHeader.Push(received))
                                        State = SelmetraProtocolReceiveState.BlockHeader;
                                    break;
                                // Handles the prefix the same way as the length-prefixed block
                                // formats, but a dirty block has no length header; its data is
                                // checked node by node instead.
                                case SelmetraResponseFormat.BlockDirty:
                                    if (!skipper.Completed)
                                        skipper.Push(received);
                                    if (skipper.Completed && abdHeader.Push(received))
                                    {
                                        selmetraSetupNodeCheck.Reset();
                                        State = SelmetraProtocolReceiveState.BlockDirtyData;
                                    }
                                    break;

                                case SelmetraResponseFormat.NoData:
                                    throw new Exception("data in NoData state");
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                            break;
                        case SelmetraProtocolReceiveState.BlockHeader:
                            // The decoder chosen in Encode consumes header bytes until it can
                            // report the block length.
                            if (blockHeader.Push(received))
                            {
                                blockLength = blockHeader.Length;
                                State = SelmetraProtocolReceiveState.BlockData;
                            }
                            break;
                        case SelmetraProtocolReceiveState.BlockData:
                            // Requires the header to report a positive length.
                            Assert.IsTrue(blockLength > 0);
                            responseBuilder.PushBack(received);
                            var progress = commandFrame.Progress;
                            // Progress is the fraction received so far; for example, 512 of 2048
                            // bytes gives 0.25.
                            progress?.SetProgress((float)responseBuilder.Count / blockLength);
                            if (verboseProtocolData)
                                log.Verbose($"block data { responseBuilder.Count} of { blockLength}B");
                            // Only the variable-length block formats can reach this point; the
                            // other formats are rejected as not matching the state.
                            if (responseBuilder.Count == blockLength)
                            {
                                switch (command.ResponseFormat)
                                {
                                    case SelmetraResponseFormat.BlockVarLength:
                                    case SelmetraResponseFormat.BlockVarLengthNoTerminator:
                                        State = SelmetraProtocolReceiveState.Checksum;
                                        break;
                                    case SelmetraResponseFormat.NoData:
                                    case SelmetraResponseFormat.Ascii:
                                    case SelmetraResponseFormat.QrArray:
                                    case SelmetraResponseFormat.BlockFixedLength:
                                    case SelmetraResponseFormat.BlockDirty: 
                                        throw new Exception($"format {command.ResponseFormat} not valid for {nameof(SelmetraProtocolReceiveState.BlockData)}");
                                        
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }

                            break;
                        case SelmetraProtocolReceiveState.BlockDirtyData:
                            responseBuilder.PushBack(received);
                            // Each data byte is stored and then checked; LastOk marks the end of
                            // the setup data, after which only a terminator byte may follow.
                            switch (selmetraSetupNodeCheck.CheckNodeByte(received))
                            {
                                case SelmetraSetupNodeCheck.NodeCheckResult.Busy:
                                case SelmetraSetupNodeCheck.NodeCheckResult.Ok:
                                    break;
                                case SelmetraSetupNodeCheck.NodeCheckResult.Error:
                                    throw new ArgumentException(
                                        $"Invalid node {selmetraSetupNodeCheck.NodeId} detected");
                                case SelmetraSetupNodeCheck.NodeCheckResult.LastOk:
                                    State = SelmetraProtocolReceiveState.Terminator;
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }

                            break;
                        case SelmetraProtocolReceiveState.Checksum:

                            // Compares the received checksum byte, which is itself not stored,
                            // with one computed over the stored block data. On a mismatch the data
                            // is logged as hex and the exception sends the catch below back to
                            // Idle, discarding the reply.
                            var checksum = ByteChecksum.Calculate(responseBuilder.Enumerate());
                            if (received != checksum)
                            {
                                log.Debug($"checksum mismatch data");
                                var remainingBytes = responseBuilder.PopArray();
                                responseBuilder.PushArray(remainingBytes);
                                log.Debug(string.Join(",",
                                    remainingBytes.Select(e => $"{(int) e:X02}")));
                                throw new Exception($"checksum mismatch received 0x{received:X} calculated 0x{checksum:X}");
                            }

                            log.Debug($"checksum match");
                            // Formats without a terminator complete on the checksum byte; the
                            // others need one more Pmt byte.
                            if (command.ResponseFormat == SelmetraResponseFormat.BlockVarLengthNoTerminator)
                                decoded = true;
                            else 
                                State = SelmetraProtocolReceiveState.Terminator;
                            break;
                        case SelmetraProtocolReceiveState.Terminator:
                            // Any byte other than Pmt ends the reply with an error and a reset to
                            // Idle.
                            if (received == Protocol.Pmt)
                                decoded = true;
                            else
                                throw new SmartException("Block termination error - 0x" + received.ToString("X"), this);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    

                    // An empty builder yields null data rather than an empty array, as for an
                    // acknowledged NoData command.
                    if (decoded)
                    {
                        log.Verbose(
                            $"response for command {command.CommandID} received, datalength={responseBuilder.Count}");
                        result = new ResponseFrame((int) command.ResponseID,
                            responseBuilder.Count > 0 
                                ? responseBuilder.PopArray()
                                : null, 
                            blockHeader.IsLastBlock);
                        // Returning to Idle clears the builder and the decoders for the next
                        // command.
                        State = SelmetraProtocolReceiveState.Idle;
                    }
                }
            }
            catch (Exception exc)
            {
                // Every failure, including bytes that arrive in Idle, is handled here: the machine
                // resets and the caller gets null.
                log.Warning(exc, $"decoding error in {State} state for command {command?.CommandID}, reverting to {SelmetraProtocolReceiveState.Idle} state");
                State = SelmetraProtocolReceiveState.Idle;
            }

            // Cleared on both paths, because the catch handles every exception.
            IsDecoding = false;

            return result;
        }

        /// <summary>
        /// Handles a complete status. An ACK either completes a NoData command or moves on to read
        /// data. Any NACK becomes a ResponseNack frame carrying the status, followed by an
        /// immediate return to Idle. Because complete stays false for a NACK, Decode returns the
        /// frame set here without taking its own completion path.
        /// </summary>
        private void OnStatus( ref bool complete, ref ResponseFrame frame)
        {
            var status = this.status.Status;

            switch (status)
            {
                case SelmetraResponseStatus.SelmetraAck:
                    if (command.ResponseFormat == SelmetraResponseFormat.NoData)
                    {
                        complete = true;
                        return;
                    }

                    State = SelmetraProtocolReceiveState.Data;
                    break;
                case SelmetraResponseStatus.SelmetraNackCommError:
                case SelmetraResponseStatus.SelmetraNackSyntaxError:
                case SelmetraResponseStatus.SelmetraNackExecutionError:
                case SelmetraResponseStatus.SelmetraNackUnknown:
                case SelmetraResponseStatus.SelmetraNackTestFailed:
                case SelmetraResponseStatus.SelmetraNackSyncError:
                    frame = new ResponseFrame((int)SelmetraResponses.ResponseNack, this.status.Status);
                    State = SelmetraProtocolReceiveState.Idle;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        


        /// <summary>
        /// Builds the request bytes and prepares the decoder for the reply. Binary commands send
        /// only their parameters, joined by Protocol.Pds. Text commands send the mnemonic and then,
        /// if there are parameters, Protocol.Phs and the parameters joined by Pds. Either kind may
        /// end with Pmt. Example: SetActiveReplayScreen with 1 and 65535 gives RP, Phs, 1, Pds,
        /// 65535, Pmt.
        /// </summary>
        public byte[] Encode(CommandFrame frame)
        {
            lock (this)
            {
                // Stored before the lookup. For an unknown ID, TryGetValue leaves command null and
                // the state is not changed, so a byte that arrives later in a non-Idle state fails
                // Decode's command check.
                commandFrame = frame;
                if (!commands.TryGetValue((SelmetraCommands) (int) frame.ID, out command))
                {
                    log.Warning($"cannot encode unknown command {frame.ID}");
                    return null;
                }

                var builder = new Deque<byte>();

                if (command.IsBinary)
                {
                    for (var i = 0; i < frame.Params.Length; i++)
                    {
                        if(i>0)
                            builder.PushBack(Protocol.Pds);
                        builder.PushArray(frame.Params.GetByteArray(i));
                    }
                    
                }
                else
                {
                    builder.PushArray(command.CommandStrAsBytes);
                    if (frame.Params?.Length > 0)
                    {
                        builder.PushBack(Protocol.Phs);
                        for (var i = 0; i < frame.Params.Length; i++)
                        {
                            if (i > 0)
                                builder.PushBack(Protocol.Pds);
                            builder.PushArray(frame.Params.GetByteArray(i));
                        }
                    }
                }

                if (command.UseRequestPmt)
                    builder.PushBack(Protocol.Pmt);
                // A new header decoder is made for each command so that it matches the header
                // layout of that command's reply.
                blockHeader = blockHeaderDecoderFactory.CreateDecoder(command.BlockHeaderType);
                // Entering Status once the request is built means Decode expects status bytes
                // first for every command.
                State = SelmetraProtocolReceiveState.Status;
                
                var result = builder.PopArray();

                log.Verbose(command.IsBinary
                    ? $"command {command.CommandID} ({frame.ID}) encoded to {result.Length} bytes"
                    : $"command {command.CommandID} ({frame.ID}) encoded to {Encoding.UTF8.GetString(result).Replace("\r", "\\r")}" );

                return result;
            }
        }
        
        /// <summary>
        /// Abandons any reply in progress by clearing all per-reply state.
        /// </summary>
        public void Reset()
        {
            State = SelmetraProtocolReceiveState.Idle;
        }
    }
}
