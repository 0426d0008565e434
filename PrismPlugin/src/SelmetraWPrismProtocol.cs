/*
 * Implements a request/response byte protocol: it turns a command frame into a 16-byte header
 * followed by command text and data, and decodes the reply one byte at a time with a receive state
 * machine. ProcessOutputData looks up the command, stores it as lastCommand, sets the expected
 * reply format and sets waitingForResponse. Bytes that arrive while nothing is awaited are only
 * logged, so a command must be encoded before its reply is fed in. A reply is a header carrying a
 * two-byte status and, for formats with data, a second header whose payload size says how many
 * data bytes follow. The decode and encode steps share the state and take lock(this), and any
 * exception while decoding calls Reset, which drops the partial reply and the queued input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;

namespace PrismPlugin
{
    public class SelmetraWPrismProtocol : IProtocol<byte>, IProtocol, IDentifialble
    {
        private static readonly ILogger Log = Logger.GetLogger(2);

        /// <summary>
        /// Result of ParseHeader for the latest 16-byte header. When headerOk is false the start or
        /// type bytes did not match, and payLoadSize is left at 0.
        /// </summary>
        private class PacketHeader
        {
            public bool headerOk;
            public int payLoadSize;
            public int timeOut;
            public bool lastPayloadData;

        }

        /// <summary>
        /// The byte form of the reply status that GetByteResponseFromIntResponse produces and the
        /// NACK debug log prints.
        /// </summary>
        private enum SelmetraResponseStatus
        {
            SelmetraAck = 0x00,
            SelmetraNackSyntaxError = 0x01
        };
        private enum SelmetraResponseStatusInt
        {
            SelmetraAck = 200,
            SelmetraNackSyntaxError = 500
        };
        public const byte Phs = 0x20;
        public const byte Pds = 0x2C;
        public const byte Pas = 0x3B;
        public const byte Pmt = 0x0D;
        public const byte Bst = 0x23;
        /// <summary>
        /// Command table keyed by CommandFrame.ID. ProcessOutputData sends only commands found
        /// here, and the entry it picks sets the reply format the decoder expects.
        /// </summary>
        private readonly Dictionary<long, SelmetraWPrismCommandInfo> commandDictionary;
        public byte[] HeadFlag;
        private SelmetraWPrismCommandInfo lastCommand;
        /// <summary>
        /// Set when a command is encoded and cleared when its reply, a NACK or Reset ends the
        /// exchange. Received bytes are decoded only while this is true.
        /// </summary>
        private bool waitingForResponse;
        private SelmetraWPrismResponseFormat responseFormat;
        /// <summary>
        /// The position within a block header where the two-byte block length starts, copied from
        /// the command entry when the command is encoded.
        /// </summary>
        private int blockLengthInfo;
        private int blockLength;
        /// <summary>
        /// Index of the byte within the part of the reply being read. A state sets it back to 0
        /// when it hands over to the next state.
        /// </summary>
        private int byteCounter;
        private byte checksum;
        private bool lastBlock;
        private ReceiveState receiveState;
        /// <summary>
        /// The state that ReadHeader or DataHeaderReceiving moves to once its 16 bytes pass
        /// ParseHeader.
        /// </summary>
        private ReceiveState receiveStateNext;
        /// <summary>
        /// Holds the 16 bytes of the current header. It is reused for the status header and then
        /// for the data header.
        /// </summary>
        private readonly byte[] header;
        private PacketHeader headerInfo;
        /// <summary>
        /// Bytes taken in since the last completed reply; the count is reported as lost when
        /// decoding fails.
        /// </summary>
        private int undecodedBytes;
        private IDeque<byte> inputBuffer;
        private IDeque<byte> responseData;
        private byte responseStatus;
        private SelmetraSetupNodeCheck selmetraSetupNodeCheck;
        private bool inP;
        /// <summary>
        /// Index of the byte ProcessInputData reads; ProcessInputMultiData moves it through a
        /// multi-byte array.
        /// </summary>
        private int inputOffset;
        private bool resetactivated;

        private enum ReceiveState
        {
            Idle,
            ReadHeader,
            ResponseStatusReceive,
            DataHeaderReceiving,
            DataReceiving,
            BlockHeaderReceiving,
            BlockDataReceiving,
            BlockDirtyDataReceiving,
            ChecksumReceiving,
            TerminatorReceiving
        }

        public SelmetraWPrismProtocol(String identification)
        {
            Identification = identification;

            HeadFlag = new byte[] { 0x55, 0xaa, 0x55, 0xaa, 0x01, 0x03, 0x01, 0x00, 0x0b, 0x00, 0x00, 0x00, 0x2c, 0x81, 0x00, 0x00 };

            commandDictionary = new Dictionary<long, SelmetraWPrismCommandInfo>();
            responseFormat = SelmetraWPrismResponseFormat.NoData;
            blockLength = 0;
            byteCounter = 0;
            checksum = 0;
            lastBlock = false;
            receiveState = ReceiveState.Idle;
            receiveStateNext = ReceiveState.Idle;
            header = new byte[16];
            headerInfo = new PacketHeader();
            undecodedBytes = 0;
            inputBuffer = new Deque<byte>();
            responseData = new Deque<byte>();
            responseStatus = 0x00;
            selmetraSetupNodeCheck = new SelmetraSetupNodeCheck();
            inP = false;
            inputOffset = 0;
            resetactivated = false;

            blockLengthInfo = 0;

            Flawless = true;

            //new Commands
            commandDictionary.Add(0x3F3, new SelmetraWPrismCommandInfo(0x03F3, "GET /DEVICE", SelmetraWPrismResponseFormat.JsonAscii, 0));
            // Every entry has command text and BlockLengthInfo 0, so each registered command goes
            // through the text branch of ProcessOutputData.
            commandDictionary.Add(0x32, new SelmetraWPrismCommandInfo(0x0032, "TRIGGER", SelmetraWPrismResponseFormat.NoData, 0));
            commandDictionary.Add(0x33, new SelmetraWPrismCommandInfo(0x0033, "GET SNAPSHOT/TIME", SelmetraWPrismResponseFormat.BinaryData, 0));
            // "1234" is a placeholder that ProcessOutputData replaces with the first data item (a
            // string or its bytes), so these commands need one.
            commandDictionary.Add(0x34, new SelmetraWPrismCommandInfo(0x0034, "GET SNAPSHOT/1234/SCREEN", SelmetraWPrismResponseFormat.BinaryData, 0));
            commandDictionary.Add(0x35, new SelmetraWPrismCommandInfo(0x0035, "GET SNAPSHOT/1234/SETUP", SelmetraWPrismResponseFormat.BinaryData, 0));
            commandDictionary.Add(0x36, new SelmetraWPrismCommandInfo(0x0036, "GET SNAPSHOT/1234/WAVE", SelmetraWPrismResponseFormat.BinaryData, 0));
            commandDictionary.Add(0x37, new SelmetraWPrismCommandInfo(0x0037, "POST SNAPSHOT/SETUP", SelmetraWPrismResponseFormat.NoData, 0));
            commandDictionary.Add(0x38, new SelmetraWPrismCommandInfo(0x0038, "POST SNAPSHOT/WAVE", SelmetraWPrismResponseFormat.NoData, 0));
            commandDictionary.Add(0x3FF, new SelmetraWPrismCommandInfo(0x3FF, "GET /LIVE/SCREEN", SelmetraWPrismResponseFormat.BinaryData, 0));
            commandDictionary.Add(0x39, new SelmetraWPrismCommandInfo(0x39, "GET /LIVE/READINGS", SelmetraWPrismResponseFormat.JsonAscii, 0));
            commandDictionary.Add(0x3F8, new SelmetraWPrismCommandInfo(0x03F8, "POST/KEYNR", SelmetraWPrismResponseFormat.NoData, 0));

        }

        /// <summary>
        /// Only 200 maps to 0 (SelmetraAck); every other code, for example 404, maps to 1.
        /// </summary>
        private byte GetByteResponseFromIntResponse(int r)
        {
            if (r.Equals(200))
                return 0;
            else return 1;
        }

        public string Identification
        {
            get;
            private set;
        }

        public bool Flawless
        {
            get;
            set;
        }

        public int InputDataSize
        {
            get
            {
                // A fixed size reported to callers; nothing in this class checks received arrays
                // against it.
                return 32768;
            }
        }

        /// <summary>
        /// Drops the reply in progress and every queued input byte. It forgets lastCommand, so
        /// later bytes are only logged as unexpected, and it raises resetactivated for the caller.
        /// byteCounter is left as it is; ProcessOutputData sets it back to 0 before the next reply.
        /// </summary>
        public void Reset()
        {
            lastCommand = null;
            waitingForResponse = false;
            responseStatus = 0x00;
            blockLength = 0;
            lastBlock = false;
            responseData.Clear();
            undecodedBytes = 0;
            receiveState = ReceiveState.Idle;
            inputBuffer.Clear();
            resetactivated = true;

        }

        /// <summary>
        /// Only queues the bytes and so always returns null; nothing is decoded until
        /// ParseInputData takes them off the queue.
        /// </summary>
        public ResponseFrame SaveInputData(byte[] receivedData)
        {
            inputBuffer.PushArray(receivedData);
            return null;
        }

        /// <summary>
        /// Decodes one queued byte per call, so the caller keeps calling until a frame comes back
        /// or the queue is empty. An empty queue gives null.
        /// </summary>
        public ResponseFrame ParseInputData()
        {
            if (inputBuffer.Count == 0)
                return null;

            var bufer = new byte[1];
            bufer[0] = inputBuffer.PopFront();
            return ProcessInputData(bufer);
        }

        /// <summary>
        /// BitConverter reads in the machine's byte order, little-endian on common platforms, so
        /// the bytes AA 55 AA 55 and then 01 03 01 00 give the two expected values. Bytes 8 to 11
        /// are the payload size and bytes 12 and 13 the flags; bytes 14 and 15 are not read.
        /// </summary>
        private void ParseHeader()
        {
            int responseType;
            headerInfo.payLoadSize = 0;
            int startBytes = BitConverter.ToInt32(header, 0);
            responseType = BitConverter.ToInt32(header, 4);

            if ((startBytes != 0x55AA55AA) || (responseType != 0x00010301))
            {
                headerInfo.headerOk = false;
                return;
            }

            headerInfo.payLoadSize = BitConverter.ToInt32(header, 8);
            var flags = BitConverter.ToUInt16(header, 12);
            // Example: the flag bytes 2C 81 read as 0x812C, which gives lastPayloadData true from
            // bit 15 and timeOut 0x12C, that is 300.
            var lastPayLoadBit = flags & 0x8000;
            headerInfo.lastPayloadData = lastPayLoadBit > 0 ? true : false;
            headerInfo.timeOut = flags & 0x7fff;
            headerInfo.headerOk = true;
        }




        public bool IsProcessingInput
        {
            get
            {
                return inP;
            }
        }
        public bool ResetProtocolActivated
        {
            get
            {
                return resetactivated;
            }
            set
            {
                // Any assignment clears the flag, whatever value is given; only Reset sets it.
                resetactivated = false;
            }
        }

        /// <summary>
        /// Feeds the bytes one at a time from offset until a frame comes out or the array ends,
        /// then leaves offset just past the last byte used. Example: in a 10-byte array where a
        /// frame completes at index 4, offset comes back as 5 and the caller calls again for the
        /// rest. If no frame completes, offset becomes 10 and null is returned. A one-byte array is
        /// read from index 0 and offset is not changed.
        /// </summary>
        public ResponseFrame ProcessInputMultiData(byte[] receivedData, ref int offset)
        {
            if (receivedData.Length == 1)
            {
                inputOffset = 0;
                return ProcessInputData(receivedData);
            }
            inputOffset = offset;
            ResponseFrame respn = null;
            while (respn == null && inputOffset < receivedData.Length)
            {
                respn = ProcessInputData(receivedData);
                inputOffset++;
            }
            offset = inputOffset;
            return respn;
        }

        /// <summary>
        /// Takes exactly one byte, receivedData[inputOffset], and moves the receive state forward.
        /// It returns a frame only for the byte that completes a reply or a NACK, and null
        /// otherwise.
        /// </summary>
        public ResponseFrame ProcessInputData(byte[] receivedData)
        {
            inP = true;
            ResponseFrame responseFrame = null;
            bool r = false;
            byte b = 0;

            b = receivedData[inputOffset];
            undecodedBytes++;
            try
            {
                lock (this)
                {
                    if (waitingForResponse)
                    {
                        switch (receiveState)
                        {
                            case ReceiveState.ReadHeader:
                                // byteCounter is already 1 when this state starts, because Idle
                                // stored byte 0. Bytes 1 to 14 are stored, and byte 15 triggers
                                // ParseHeader. A bad header throws, and the catch below resets the
                                // decoder.
                                if (byteCounter == 15)
                                {
                                    header[byteCounter] = b;
                                    ParseHeader();
                                    if (headerInfo.headerOk)
                                    {
                                        receiveState = receiveStateNext;
                                        receiveStateNext = ReceiveState.Idle;
                                        byteCounter = 0;
                                    }
                                    else
                                        throw new SmartException("header flag is bad", this);
                                    break;
                                }
                                header[byteCounter] = b;
                                byteCounter++;
                                break;
                            // The first byte after a command starts the reply. Leftover data is
                            // cleared and the byte becomes header[0]; this relies on byteCounter
                            // being 0, which ProcessOutputData ensures.
                            case ReceiveState.Idle:
                                responseStatus = 0x00;
                                blockLength = 0;
                                lastBlock = false;
                                responseData.Clear();
                                receiveState = ReceiveState.ReadHeader;
                                receiveStateNext = ReceiveState.ResponseStatusReceive;
                                header[0] = b;
                                byteCounter++;
                                break;
                            case ReceiveState.ResponseStatusReceive:
                                // The status header's payload is a two-byte status code sent high
                                // byte first.
                                responseData.PushBack(b);
                                if (byteCounter == 1)
                                {
                                    // The two bytes are swapped before BitConverter so that a
                                    // high-byte-first code reads correctly on a little-endian
                                    // machine: 00 C8 gives 200.
                                    var bb = responseData.PopArray();
                                    byte tmp = bb[0];
                                    bb[0] = bb[1];
                                    bb[1] = tmp;
                                    var rs = BitConverter.ToUInt16(bb, 0);
                                    byteCounter = 0;
                                    // Codes from 200 to 500 are accepted. 200 counts as ACK and
                                    // any other, such as 404, as a NACK; a code outside that range
                                    // throws and resets the decoder.
                                    if (rs >= 200 && rs <= 500)
                                    {
                                        {
                                            responseStatus = GetByteResponseFromIntResponse(rs);
                                            // A command whose text contains SCREEN is treated as
                                            // acknowledged for any accepted code.
                                            if (lastCommand.CommandStr.Contains("SCREEN"))
                                                responseStatus = 0x00;
                                            if (responseStatus != 0x00)
                                            {
                                                receiveState = ReceiveState.Idle;

                                                // A NACK ends the exchange at once with a frame of
                                                // id 2L that carries the status byte; the break
                                                // leaves the switch.
                                                responseFrame = new ResponseFrame(2L, responseStatus);
                                                if (Log.IsDebugEnabled)
                                                {
                                                    Log.Debug(String.Format("Response NACK frame received [ cmd={0}, status={1} ]", (SelmetraWPrismCommands)lastCommand.CommandId, (SelmetraResponseStatus)responseStatus));
                                                }
                                                waitingForResponse = false;
                                                break;
                                            }
                                            // A NoData reply ends after its status; r then
                                            // completes a frame whose data is null.
                                            if (responseFormat == SelmetraWPrismResponseFormat.NoData)
                                            {
                                                r = true;
                                                break;
                                            }
                                            // Otherwise a second 16-byte header follows, and its
                                            // payload size sets how many data bytes to read.
                                            receiveState = ReceiveState.DataHeaderReceiving;
                                            receiveStateNext = ReceiveState.DataReceiving;
                                            byteCounter = 0;
                                            break;
                                        }

                                    }
                                    // Reached for codes outside 200 to 500; the message shows only
                                    // the last byte received.
                                    throw new SmartException("Unknown response id received - 0x" + b.ToString("X"), this);
                                }
                                byteCounter++;
                                break;
                            case ReceiveState.DataHeaderReceiving:

                                // This state starts with byteCounter 0, because the status step
                                // reset it, so all 16 header bytes arrive here.
                                if (byteCounter == 15)
                                {
                                    header[byteCounter] = b;
                                    ParseHeader();
                                    if (headerInfo.headerOk)
                                    {
                                        receiveState = receiveStateNext;
                                        receiveStateNext = ReceiveState.Idle;
                                        byteCounter = 0;
                                    }
                                    else
                                        throw new SmartException("header flag is bad", this);
                                    break;
                                }
                                header[byteCounter] = b;
                                byteCounter++;
                                break;
                            case ReceiveState.DataReceiving:
                                switch (responseFormat)
                                {
                                    // Counts bytes until payLoadSize is reached. With payLoadSize
                                    // 3, bytes one and two are stored, and the third is stored and
                                    // completes the reply. A size of 0 or less still stores one
                                    // byte and completes.
                                    case SelmetraWPrismResponseFormat.BinaryData:
                                        byteCounter++;
                                        if (byteCounter < headerInfo.payLoadSize)
                                        {
                                            responseData.PushBack(b);
                                            break;
                                        }
                                        responseData.PushBack(b);
                                        r = true;
                                        break;
                                    // Same counting as BinaryData; the JSON text is passed on as
                                    // raw bytes.
                                    case SelmetraWPrismResponseFormat.JsonAscii:
                                        byteCounter++;
                                        if (byteCounter < headerInfo.payLoadSize)
                                        {
                                            responseData.PushBack(b);
                                            break;
                                        }
                                        responseData.PushBack(b);
                                        r = true;
                                        break;
                                    case SelmetraWPrismResponseFormat.Ascii:
                                        // An Ascii reply ends at byte 0xF4, which is not stored,
                                        // and payLoadSize is ignored.
                                        if (b == 0xF4)
                                        {
                                            r = true;
                                            break;
                                        }
                                        responseData.PushBack(b);
                                        break;
                                }
                                break;
                            case ReceiveState.BlockHeaderReceiving:
                                // Bit 7 of block header byte 1 marks the last block. The bytes at
                                // blockLengthInfo and blockLengthInfo + 1 give the length high
                                // byte first, so 0x01 and then 0x20 give 0x120.
                                if (byteCounter == 1)
                                {
                                    lastBlock = (b & 0x80) > 0;
                                }
                                if (byteCounter == blockLengthInfo)
                                {
                                    blockLength = (b << 8);
                                }
                                if (byteCounter == blockLengthInfo + 1)
                                {
                                    blockLength |= b;
                                    receiveState = ReceiveState.BlockDataReceiving;
                                    if (Log.IsDebugEnabled)
                                    {
                                        Log.Debug("Block length = 0x" + blockLength.ToString("X"));
                                    }
                                }
                                byteCounter++;
                                break;
                            case ReceiveState.BlockDataReceiving:
                                if (blockLength > 0)
                                {
                                    // An 8-bit running sum of the block bytes that wraps on
                                    // overflow; collecting stops once responseData holds
                                    // blockLength bytes.
                                    checksum += b;
                                    responseData.PushBack(b);
                                    if (responseData.Count == blockLength)
                                    {
                                        if (responseFormat == SelmetraWPrismResponseFormat.BlockVarLength)
                                        {
                                            receiveState = ReceiveState.ChecksumReceiving;
                                        }
                                        if (responseFormat == SelmetraWPrismResponseFormat.BlockFixedLength)
                                        {
                                            receiveState = ReceiveState.TerminatorReceiving;
                                        }
                                    }
                                    break;
                                }
                                // A zero block length throws here, and the catch resets the
                                // decoder.
                                throw new SmartException(string.Format("This response type requires blockLength > 0 but was {0}", blockLength), this);
                        }
                    }
                    else
                    {
                        // Bytes that arrive with no command pending are logged and dropped.
                        Log.Warning(String.Format("Unexpected data: 0x{0}/{1}", b.ToString("X"), b));
                    }
                }

                // A completed reply becomes a frame tagged with the command's ResponseId, and
                // lastBlock is true only if the block header state set it. Clearing lastCommand
                // and waitingForResponse means a new command must be encoded before the next
                // reply.
                if (r)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(String.Format("Response frame received [ cmd={0}, status={1}, datalength={2} ]", (SelmetraWPrismCommands)lastCommand.CommandId, (SelmetraResponseStatus)responseStatus, responseData.Count));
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
                // Any failure, such as a bad header or status, drops the partial reply and all
                // queued input through Reset, and no frame is returned for that byte.
                Log.Warning(String.Format("Unable to process input data :: [ lost bytes={0}, state={1} ]", undecodedBytes, receiveState));
                Reset();
            }
            inP = false;
            return responseFrame;
        }

        /// <summary>
        /// Builds the outgoing frame and prepares the decoder for its reply; an unknown ID logs a
        /// warning, returns null and leaves the decoder state as it was. Layout: eight start bytes,
        /// the payload length as a four-byte Int32 in machine byte order, four flag bytes, then the
        /// command text and any data. Example: TRIGGER with no data has payload length 7 and gives
        /// a 23-byte frame.
        /// </summary>
        public byte[] ProcessOutputData(CommandFrame commandToSend)
        {
            byte[] startBytes = { 0xaa, 0x55, 0xaa, 0x55, 0x01, 0x03, 0x01, 0x00 };
            byte[] responseType = { 0x0b, 0, 0, 0 };
            byte[] flags = { 0x2c, 0x81, 0x00, 0x00 };
            var buffer = new Deque<byte>();
            SelmetraWPrismCommandInfo info;
            byte[] response = null;
            bool textCmd = false;
            lock (this)
            {
                if (commandDictionary.TryGetValue(commandToSend.ID, out info))
                {
                    if (info == null)
                        return null;

                    responseFormat = info.ResponseFormat;
                    blockLengthInfo = info.BlockLengthInfo;
                    // Counters are cleared here so that the Idle and header states start counting
                    // from zero for this reply.
                    byteCounter = 0;
                    blockLength = 0;
                    checksum = 0;
                    string cmdStr = info.CommandStr;

                    // The length counts the characters of the command text, and data bytes are
                    // added to it; for ASCII text this equals the UTF-8 byte count.
                    int payloadDataLength = cmdStr.Length;
                    textCmd = cmdStr.Length > 0;

                    if (textCmd)
                    {
                        // When the placeholder is filled, no data items are appended for these
                        // commands. The first data item may be a string or its bytes.
                        if (info.CommandStr.Contains("1234") && commandToSend.Params.Length > 0)
                        {
                            // Example: "GET SNAPSHOT/1234/WAVE" with the data "7" becomes "GET
                            // SNAPSHOT/7/WAVE", length 19.
                            var strCh = commandToSend.Params.GetString(0);
                            cmdStr = info.CommandStr.Replace("1234", strCh);
                            payloadDataLength = cmdStr.Length;
                        }

                        if (commandToSend.Params != null && commandToSend.Params.Length > 0 && !info.CommandStr.Contains("1234"))
                        {
                            // Each data item is cast to byte[] and appended after the text; an
                            // item of any other type makes the cast throw.
                            foreach (byte[] data in Enumerable.Range(0, commandToSend.Params.Length).Select(commandToSend.Params.GetObject))
                            {
                                payloadDataLength += data.Length;
                                buffer.PushArray(data);
                            }
                        }
                    }
                    else
                    {
                        // A command with empty text sends only its data items.
                        foreach (byte[] data in Enumerable.Range(0, commandToSend.Params.Length).Select(commandToSend.Params.GetObject))
                        {
                            payloadDataLength += data.Length;
                            buffer.PushArray(data);
                        }
                    }

                    if (cmdStr.Length > 0)
                    {
                        // Pushed in front of the data bytes already queued, so the text comes
                        // before the data.
                        buffer.PushArrayFront(Encoding.UTF8.GetBytes(cmdStr)); // tu dziala kodowanie tekstu
                    }
                    // Pushes to the front end up in reverse order, so flags, then length, then
                    // start bytes come out as start bytes, length, flags.
                    buffer.PushArrayFront(flags);
                    SelmetraDataConverter.Int32ToByteArray(payloadDataLength, responseType);
                    var payloadDataLengthArray = BitConverter.GetBytes(payloadDataLength);
                    buffer.PushArrayFront(payloadDataLengthArray);
                    buffer.PushArrayFront(startBytes);

                    // Setting these is what lets the reply bytes be decoded; the decoder is left
                    // waiting even if the frame is never sent.
                    lastCommand = info;
                    waitingForResponse = true;
                    response = buffer.Count > 0 ? buffer.PopArray() : null;
                    if (response != null)
                    {
                        if (textCmd)
                        {

                            // The text log decodes the whole frame, header included, as UTF-8.
                            cmdStr = Encoding.UTF8.GetString(response);
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug(String.Format("Output data : {0}", cmdStr));
                            }
                        }
                        else
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug(String.Format("Output {0} bytes", response.Length));
                            }
                        }
                    }
                }
                else
                {
                    Log.Warning(String.Format("Unable to process output data :: Command {0}", commandToSend.ID));
                }
            }

            return response;
        }

        // IProtocol, as the Device that SelmetraWPrismDevice derives from calls it: the same
        // processing under the names that interface gives it.
        public bool IsDecoding => IsProcessingInput;

        public ResponseFrame Decode(byte[] receivedData, ref int offset)
        {
            ResponseFrame frame = ProcessInputMultiData(receivedData, ref offset);
            // A one-byte array leaves offset where it was; the caller reads on while offset is
            // short of the length, so it is moved past that byte here.
            if (receivedData.Length == 1)
            {
                offset = 1;
            }
            return frame;
        }

        /// <summary>
        /// Wraps the byte in a one-element array, which ProcessInputMultiData reads from index 0.
        /// </summary>
        public ResponseFrame Decode(byte received)
        {
            int offset = 0;
            return ProcessInputMultiData(new[] { received }, ref offset);
        }

        /// <summary>
        /// Encoding also prepares the decoder, so Encode must come before the reply bytes are
        /// decoded.
        /// </summary>
        public byte[] Encode(CommandFrame frame) => ProcessOutputData(frame);
    }
}
