/*
 * Tests both instrument protocols and the reading id conversion with no instrument attached: each
 * protocol object encodes command frames into request bytes and decodes reply bytes into response
 * frames. Encode also records the command whose reply is awaited, so each decode test encodes a
 * command first and then feeds its reply; an unknown command, or a reply nobody asked for, yields
 * no frame. The serial protocol is fed one byte at a time, the Wi-Fi one a buffer with an offset
 * that Decode advances. The conversion tests fix which program reading ids map to the instrument's
 * and back.
 */
using System;
using System.Linq;
using System.Text;
using PrismPlugin;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The serial Prism protocol (SelmetraPrismProtocol): a request is the command text, ' ' and the
    /// parameters separated by ',', then CR; a reply is a status digit and CR ('0' acknowledges), then
    /// the data in the command's format.
    /// </summary>
    public class PrismProtocolTests
    {
        private const byte CR = 13;

        /// <summary>
        /// xUnit creates a new test class instance for each test, so each test gets a fresh
        /// protocol and no awaited command carries over.
        /// </summary>
        private readonly SelmetraPrismProtocol protocol = new SelmetraPrismProtocol("test");

        private static byte[] Bytes(string text) => Encoding.ASCII.GetBytes(text);

        /// <summary>
        /// Parts may be strings (taken as ASCII), single bytes or byte arrays; any other part fails
        /// on the cast.
        /// </summary>
        private static byte[] Concat(params object[] parts) =>
            parts.SelectMany(e => e is string s ? Bytes(s) : e is byte b ? new[] { b } : (byte[])e).ToArray();

        /// <summary>
        /// Each string parameter becomes its ASCII bytes, the form these command frames take their
        /// parameters in.
        /// </summary>
        private static CommandFrame Command(SelmetraPrismCommands id, params string[] parameters) =>
            new CommandFrame((long)id, parameters.Select(Bytes).Cast<object>().ToArray());

        /// <summary>
        /// Feeds the reply as the serial port hands it over, one byte at a time, and returns the frames.
        /// </summary>
        private ResponseFrame[] Feed(byte[] reply) =>
            reply.Select(b => protocol.Decode(b)).Where(e => e != null).ToArray();

        [Fact]
        public void ARequestIsTheTextThenTheParametersSeparatedByCommasThenCR()
        {
            // A space follows the command text, and commas join the parameters; a parameter that
            // already contains a comma goes out unchanged, so "11,21" gives "QM 11,21".
            Assert.Equal(Concat("QW 10,S", CR), protocol.Encode(Command(SelmetraPrismCommands.QueryWaveformAdmin, "10", "S")));
            // With no parameters the space is left out as well.
            Assert.Equal(Concat("ID", CR), protocol.Encode(Command(SelmetraPrismCommands.Identification)));
            Assert.Equal(Concat("KY 7", CR), protocol.Encode(Command(SelmetraPrismCommands.KeyPress, "7")));
            Assert.Equal(Concat("QM 11,21", CR), protocol.Encode(Command(SelmetraPrismCommands.QueryMeasurement, "11,21")));
            // the ping is a bare CR, the setup block its data without text
            Assert.Equal(new[] { CR }, protocol.Encode(Command(SelmetraPrismCommands.Ping)));
            // The setup block's bytes go out unchanged, with only a CR appended.
            Assert.Equal(Concat("#0", (byte)0xA0, CR), protocol.Encode(new CommandFrame((long)SelmetraPrismCommands.ProgramSetupBlock, new object[] { Concat("#0", (byte)0xA0) })));
        }

        [Fact]
        public void AnUnknownCommandIsNotEncoded()
        {
            // 4711 is no command the protocol knows, so Encode returns null and, as the feed below
            // shows, no reply is awaited.
            Assert.Null(protocol.Encode(new CommandFrame(4711)));
            // and no reply is awaited
            Assert.Empty(Feed(Concat("0", CR)));
        }

        [Fact]
        public void AnAcknowledgeEndsACommandWithoutData()
        {
            // Encoding makes the key press the awaited command; the reply '0' then CR completes
            // it, with no data parameter.
            protocol.Encode(Command(SelmetraPrismCommands.KeyPress, "7"));
            var frame = Assert.Single(Feed(Concat("0", CR)));
            Assert.Equal((long)SelmetraPrismCommands.KeyPress, frame.ID);
            Assert.Null(frame.Params.GetObject(0));
        }

        [Fact]
        public void ARefusalGivesTheErrorFrameWithTheStatus()
        {
            // A status other than '0' ends the command with frame ID 2, carrying the status byte,
            // here '2'.
            protocol.Encode(Command(SelmetraPrismCommands.QueryValue, "999", "1"));
            var frame = Assert.Single(Feed(Concat("2", CR)));
            Assert.Equal(2L, frame.ID);
            Assert.Equal((byte)'2', frame.Params.GetObject(0));
        }

        [Fact]
        public void AnAsciiReplyIsTheTextUpToCR_TheIdentification()
        {
            protocol.Encode(Command(SelmetraPrismCommands.Identification));
            // The data run from after the status line up to the next CR; the identification is
            // four fields separated by ';'.
            var frame = Assert.Single(Feed(Concat("0", CR, "SELMETRA 124B;V01.20;12345678;en", CR)));
            Assert.Equal((long)SelmetraPrismCommands.Identification, frame.ID);
            var id = new SelmetraPrismIdentification();
            // SetData parses the raw reply text; the model number comes out as "124B" from the
            // model "SELMETRA 124B".
            Assert.True(id.SetData((byte[])frame.Params.GetObject(0)));
            Assert.Equal("SELMETRA 124B", id.Model);
            Assert.Equal("124B", id.ModelNumber);
            Assert.Equal("V01.20", id.SoftwareVersion);
            Assert.Equal("en", id.Languages);
        }

        [Fact]
        public void AnIdentificationWithoutFourFieldsIsRefused()
        {
            var id = new SelmetraPrismIdentification();
            // Three fields instead of four make SetData return false and leave Model unset; null
            // data are refused too.
            Assert.False(id.SetData(Bytes("SELMETRA 124B;V01.20;en")));
            Assert.Null(id.Model);
            Assert.False(id.SetData(null));
        }

        [Fact]
        public void ABlockIsFlagAndLengthThenDataAndItsChecksum()
        {
            var data = new byte[] { 1, 2, 3, 0xFF };
            protocol.Encode(Command(SelmetraPrismCommands.QueryWaveformAdmin, "10", "S"));
            // The layout is '#0', the flag 0x80, a two-byte length 0, 4, the four data bytes,
            // their checksum and CR; the checksum is the byte sum modulo 256: 1 + 2 + 3 + 255 =
            // 261, giving 5.
            var frame = Assert.Single(Feed(Concat("0", CR, "#0", (byte)0x80, (byte)0, (byte)4, data, (byte)5, CR)));
            Assert.Equal((long)SelmetraPrismCommands.QueryWaveformAdmin, frame.ID);
            Assert.Equal(data, frame.Params.GetObject(0));
            Assert.Equal(true, frame.Params.GetObject(1)); // flag 0x80: the last block
        }

        [Fact]
        public void ABlockWithAWrongChecksumIsDroppedAndTheProtocolReset()
        {
            protocol.Encode(Command(SelmetraPrismCommands.QueryWaveformAdmin, "10", "S"));
            // The data 1 and 2 sum to 3, so the checksum 4 is wrong and the block is dropped.
            Assert.Empty(Feed(Concat("0", CR, "#0", (byte)0x80, (byte)0, (byte)2, (byte)1, (byte)2, (byte)4, CR)));
            // reset: nothing is awaited any more
            Assert.Empty(Feed(Concat("0", CR)));
        }

        [Fact]
        public void ABlockNotEndedByCRIsDropped()
        {
            protocol.Encode(Command(SelmetraPrismCommands.QueryWaveformAdmin, "10", "S"));
            // Length 1, data 9 and checksum 9 are right, but 'X' stands where CR must follow, so
            // no frame results.
            Assert.Empty(Feed(Concat("0", CR, "#0", (byte)0x80, (byte)0, (byte)1, (byte)9, (byte)9, (byte)'X')));
        }

        [Fact]
        public void AStatusThatIsNoDigitOrNotFollowedByCRIsDropped()
        {
            protocol.Encode(Command(SelmetraPrismCommands.Identification));
            // A status that is no digit drops the reply.
            Assert.Empty(Feed(Concat("X", CR, "SELMETRA 124B;V01.20;12345678;en", CR)));
            protocol.Encode(Command(SelmetraPrismCommands.Identification));
            // Two digits with no CR between them drop the reply too.
            Assert.Empty(Feed(Concat("0", "0", "SELMETRA 124B;V01.20;12345678;en", CR)));
        }

        [Fact]
        public void TheSetupIsADirtyBlockOfNodesEndedByTheLastNode()
        {
            // node: start (0x20, the last 0xA0), id, length (2 bytes), data, checksum
            var nodes = Concat((byte)0x20, (byte)0x10, (byte)0, (byte)2, (byte)1, (byte)2, (byte)3,
                (byte)0xA0, (byte)0x11, (byte)0, (byte)1, (byte)5, (byte)5);
            // For the active setup, '#0' is followed by nodes instead of one flagged block; the
            // first node's data 1, 2 carry checksum 3, the last node's 5 carry checksum 5.
            protocol.Encode(Command(SelmetraPrismCommands.QueryActiveSetup, "0"));
            var frame = Assert.Single(Feed(Concat("0", CR, "#0", nodes, CR)));
            Assert.Equal((long)SelmetraPrismCommands.QueryActiveSetup, frame.ID);
            // The frame holds only the node bytes, without the leading '#0' and the closing CR.
            Assert.Equal(nodes, frame.Params.GetObject(0));
        }

        [Fact]
        public void ASetupNodeWithAWrongChecksumIsDropped()
        {
            protocol.Encode(Command(SelmetraPrismCommands.QueryActiveSetup, "0"));
            // A single last node whose data 5 carry checksum 6 instead of 5 drops the whole reply.
            Assert.Empty(Feed(Concat("0", CR, "#0", (byte)0xA0, (byte)0x11, (byte)0, (byte)1, (byte)5, (byte)6, CR)));
        }

        [Fact]
        public void TheScreenIsItsLengthACommaThenThatManyBytesAndCR()
        {
            var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 1 };
            protocol.Encode(Command(SelmetraPrismCommands.QueryPrintData));
            // The length "5" counts the PNG bytes after the comma; the frame keeps the length,
            // comma, data and CR just as received.
            var frame = Assert.Single(Feed(Concat("0", CR, "5,", png, CR)));
            Assert.Equal((long)SelmetraPrismCommands.QueryPrintData, frame.ID);
            Assert.Equal(Concat("5,", png, CR), frame.Params.GetObject(0));
        }

        [Fact]
        public void AScreenWhoseLengthIsNoNumberIsDropped()
        {
            protocol.Encode(Command(SelmetraPrismCommands.QueryPrintData));
            // "x5" cannot be read as a number, so the reply gives no frame.
            Assert.Empty(Feed(Concat("0", CR, "x5,", (byte)1, (byte)2, (byte)3, (byte)4, (byte)5, CR)));
        }

        [Fact]
        public void TheDriveInfoIsTheTextBetweenTwoCRs()
        {
            protocol.Encode(Command(SelmetraPrismCommands.QueryDriveInfo, "0"));
            // The drive info is handed over as the text alone, without the CR ending it.
            var frame = Assert.Single(Feed(Concat("0", CR, "2,1,SETUP 1,0", CR)));
            Assert.Equal(Bytes("2,1,SETUP 1,0"), frame.Params.GetObject(0));
        }

        [Fact]
        public void BytesNobodyAskedForAreIgnored()
        {
            // Without an encoded command, even a complete identification reply gives no frame.
            Assert.Empty(Feed(Concat("0", CR, "SELMETRA 124B;V01.20;12345678;en", CR)));
        }
    }

    /// <summary>
    /// The Wi-Fi Prism protocol (SelmetraWPrismProtocol): a packet is a 16-byte header (AA 55 AA 55 01
    /// 03 01 00, the payload length little-endian, flags) and its payload; a request's payload is the
    /// command text and its data, a reply's the status (2 bytes, 200 done) and, for data, a second
    /// header and the data.
    /// </summary>
    public class WPrismProtocolTests
    {
        /// <summary>
        /// A fresh protocol per test, as in the serial tests.
        /// </summary>
        private readonly SelmetraWPrismProtocol protocol = new SelmetraWPrismProtocol("test");

        /// <summary>
        /// Builds a reply header: the eight fixed bytes, the payload length as BitConverter writes
        /// it (little-endian on the usual platforms), the flags low byte first and two zero bytes;
        /// the flags default to 0x8000.
        /// </summary>
        private static byte[] Header(int length, int flags = 0x8000) =>
            new byte[] { 0xAA, 0x55, 0xAA, 0x55, 0x01, 0x03, 0x01, 0x00 }.Concat(BitConverter.GetBytes(length))
                .Concat(new[] { (byte)flags, (byte)(flags >> 8), (byte)0, (byte)0 }).ToArray();

        /// <summary>
        /// A request header carries the flag bytes 2C 81 and is followed by the ASCII command text;
        /// its length counts characters, which for ASCII equals bytes.
        /// </summary>
        private static byte[] Request(string text) =>
            new byte[] { 0xAA, 0x55, 0xAA, 0x55, 0x01, 0x03, 0x01, 0x00 }.Concat(BitConverter.GetBytes(text.Length))
                .Concat(new byte[] { 0x2C, 0x81, 0, 0 }).Concat(Encoding.ASCII.GetBytes(text)).ToArray();

        /// <summary>
        /// The status is written high byte first, so 200 becomes 00 C8; data, if any, follow in a
        /// second header with their own length.
        /// </summary>
        private static byte[] Reply(int status, byte[] data = null) =>
            Header(2).Concat(new[] { (byte)(status >> 8), (byte)status })
                .Concat(data == null ? new byte[0] : Header(data.Length).Concat(data)).ToArray();

        /// <summary>
        /// Each Decode call moves offset past what it consumed; the loop goes on until the whole
        /// buffer is used.
        /// </summary>
        private ResponseFrame[] Feed(byte[] reply)
        {
            var frames = new System.Collections.Generic.List<ResponseFrame>();
            for (int offset = 0; offset < reply.Length;)
            {
                var frame = protocol.Decode(reply, ref offset);
                if (frame != null)
                    frames.Add(frame);
            }
            return frames.ToArray();
        }

        [Fact]
        public void ARequestIsTheHeaderThenTheCommandText()
        {
            // the ids SelmetraWPrismDevice sends
            Assert.Equal(Request("GET /DEVICE"), protocol.Encode(new CommandFrame(1011)));
            Assert.Equal(Request("TRIGGER"), protocol.Encode(new CommandFrame(50)));
            Assert.Equal(Request("GET SNAPSHOT/TIME"), protocol.Encode(new CommandFrame(51)));
            Assert.Equal(Request("GET /LIVE/READINGS"), protocol.Encode(new CommandFrame(57)));
            Assert.Equal(Request("GET /LIVE/SCREEN"), protocol.Encode(new CommandFrame(1023)));
            // data are appended to the text
            Assert.Equal(Request("POST/KEYNR23"), protocol.Encode(new CommandFrame(1016, new object[] { Encoding.UTF8.GetBytes("23") })));
        }

        [Fact]
        public void ASnapshotRequestNamesTheSnapshotTime()
        {
            // the device hands the time as a string or, through CommandFrame(id, string), as its bytes
            Assert.Equal(Request("GET SNAPSHOT/1200392430/WAVE"), protocol.Encode(new CommandFrame(54, new object[] { "1200392430" })));
            // Passing the time as a string parameter or through the string constructor gives the
            // same request.
            Assert.Equal(Request("GET SNAPSHOT/1200392430/SETUP"), protocol.Encode(new CommandFrame(53, "1200392430")));
            Assert.Equal(Request("GET SNAPSHOT/1200392430/SCREEN"), protocol.Encode(new CommandFrame(52, "1200392430")));
        }

        [Fact]
        public void AnUnknownCommandIsNotEncoded()
        {
            // The unknown id gives no bytes here either, and the following reply is not taken as
            // an answer.
            Assert.Null(protocol.Encode(new CommandFrame(4711)));
            Assert.Empty(Feed(Reply(200)));
        }

        [Fact]
        public void AStatus200EndsACommandWithoutData()
        {
            // Status 200 with no second packet ends command 50, the frame carrying its id and no
            // data.
            protocol.Encode(new CommandFrame(50));
            var frame = Assert.Single(Feed(Reply(200)));
            Assert.Equal(50L, frame.ID);
            Assert.Null(frame.Params.GetObject(0));
        }

        [Fact]
        public void DataFollowInASecondPacket_TheIdentification()
        {
            // The reply data are a content type, a colon and a parenthesized list of quoted pairs;
            // the model is taken from name, and the model number comes out as "125b".
            var text = "application/json:(\"uuid\":\"6a1d\",\"type\":\"Prism\",\"version\":\"V01.20\",\"name\":\"Selmetra 125b\")";
            protocol.Encode(new CommandFrame(1011));
            var frame = Assert.Single(Feed(Reply(200, Encoding.UTF8.GetBytes(text))));
            Assert.Equal(1011L, frame.ID);
            var id = new SelmetraWPrismIdentification();
            Assert.True(id.SetData((byte[])frame.Params.GetObject(0)));
            Assert.Equal("Selmetra 125b", id.Model);
            Assert.Equal("125b", id.ModelNumber);
            Assert.Equal("V01.20", id.SoftwareVersion);
        }

        [Fact]
        public void AnIdentificationWithoutItsFourItemsIsRefused()
        {
            // With two of the four items missing, the data are refused, as are null data.
            Assert.False(new SelmetraWPrismIdentification().SetData(Encoding.UTF8.GetBytes("application/json:(\"uuid\":\"6a1d\",\"type\":\"Prism\")")));
            Assert.False(new SelmetraWPrismIdentification().SetData(null));
        }

        [Fact]
        public void AnotherStatusGivesTheErrorFrame()
        {
            protocol.Encode(new CommandFrame(57));
            // Status 500 ends the readings query with frame ID 2 and the parameter 1, where the
            // serial error frame carries the status byte.
            var frame = Assert.Single(Feed(Reply(500)));
            Assert.Equal(2L, frame.ID);
            Assert.Equal((byte)1, frame.Params.GetObject(0));
        }

        [Fact]
        public void AReplyWithABadHeaderOrStatusIsDroppedAndTheProtocolReset()
        {
            protocol.Encode(new CommandFrame(51));
            var bad = Reply(200, new byte[] { 0, 0, 1, 0 });
            // Changing the fifth fixed header byte makes the reply invalid; it is dropped and the
            // protocol reset, so the well-formed reply after it finds nothing awaited and is
            // dropped too.
            bad[4] = 0x02;
            Assert.Empty(Feed(bad));
            Assert.Empty(Feed(Reply(200, new byte[] { 0, 0, 1, 0 })));

            protocol.Encode(new CommandFrame(51));
            // A status of 100 followed by data gives no frame either.
            Assert.Empty(Feed(Reply(100, new byte[] { 0, 0, 1, 0 })));
        }

        [Fact]
        public void TwoRepliesInOneReadGiveTheirFramesInTurn()
        {
            protocol.Encode(new CommandFrame(51));
            var offset = 0;
            // Decode returns the first reply and leaves offset at its end, 16 + 2 + 16 + 4 = 38
            // bytes, ready for a next call.
            var bytes = Reply(200, new byte[] { 0, 0, 1, 0 }).Concat(Reply(200)).ToArray();
            var frame = protocol.Decode(bytes, ref offset);
            Assert.Equal(new byte[] { 0, 0, 1, 0 }, frame.Params.GetObject(0));
            Assert.Equal(Reply(200, new byte[4]).Length, offset);
        }
    }

    /// <summary>
    /// SelmetraPrismReadingConvert: the program's reading ids and the Prism's.
    /// </summary>
    public class PrismReadingConvertTests
    {
        /// <summary>
        /// Readings 1 to 4 must map to the instrument's ids and back again.
        /// </summary>
        [Theory]
        [InlineData(SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading, SelmetraPrismReadingIDs.ScopeMeasurementReading1)]
        [InlineData(SelmetraReadingID.ScopeMeasurementReading2, SelmetraPrismReadingIDs.ScopeMeasurementReading2)]
        [InlineData(SelmetraReadingID.ScopeMeasurementReading3, SelmetraPrismReadingIDs.ScopeMeasurementReading3)]
        [InlineData(SelmetraReadingID.ScopeMeasurementReading4, SelmetraPrismReadingIDs.ScopeMeasurementReading4)]
        public void TheFourReadingsMapBothWays(SelmetraReadingID reading, SelmetraPrismReadingIDs prism)
        {
            Assert.Equal(prism, SelmetraPrismReadingConvert.GetFromReadingID(reading));
            Assert.Equal(reading, SelmetraPrismReadingConvert.GetFromPrismReadingID(prism));
        }

        [Fact]
        public void TheirWireNumbersAreThePrismOnes()
        {
            var readings = new[] { SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading, SelmetraReadingID.ScopeMeasurementReading2,
                SelmetraReadingID.ScopeMeasurementReading3, SelmetraReadingID.ScopeMeasurementReading4 };
            // Cast to int, the instrument ids for readings 1 to 4 are 11, 12, 21 and 22.
            Assert.Equal(new[] { 11, 12, 21, 22 }, readings.Select(e => (int)SelmetraPrismReadingConvert.GetFromReadingID(e)));
        }

        [Fact]
        public void AnyOtherReadingMapsToNone()
        {
            // Readings outside those four, None and an undefined value included, map to None in
            // both directions.
            Assert.Equal(SelmetraPrismReadingIDs.None, SelmetraPrismReadingConvert.GetFromReadingID(SelmetraReadingID.AbsoluteTime));
            Assert.Equal(SelmetraPrismReadingIDs.None, SelmetraPrismReadingConvert.GetFromReadingID(SelmetraReadingID.None));
            Assert.Equal(SelmetraPrismReadingIDs.None, SelmetraPrismReadingConvert.GetFromReadingID((SelmetraReadingID)12345));
            Assert.Equal(SelmetraReadingID.None, SelmetraPrismReadingConvert.GetFromPrismReadingID(SelmetraPrismReadingIDs.AbsoluteTime));
            Assert.Equal(SelmetraReadingID.None, SelmetraPrismReadingConvert.GetFromPrismReadingID(SelmetraPrismReadingIDs.ScopeCursorDeltaTime));
            Assert.Equal(SelmetraReadingID.None, SelmetraPrismReadingConvert.GetFromPrismReadingID(SelmetraPrismReadingIDs.None));
        }
    }
}
