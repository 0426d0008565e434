using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.LayerHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.DeviceManagement.Components.Devices;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The framing rules, on bytes built here: DeviceDriver's layers (start/stop bytes around a
    /// command code and its checksum) and the T190 serial protocol (status, text reply, binary block
    /// with its header, checksum and terminator), decoded a byte at a time as the port hands them over.
    /// </summary>
    public class ProtocolTests
    {
        private const byte Start = 0x02, Stop = 0x03;

        /// <summary>
        /// DeviceDriver's layers stacked as a protocol: start/stop outermost, then the checksum,
        /// then the command code.
        /// </summary>
        private sealed class FramedProtocol : LayeredProtocol
        {
            public FramedProtocol()
            {
                LayerControl.AddLayer(0, new StartStopLayer(Start, Stop));
                LayerControl.AddLayer(1, new CheckSumLayer());
                LayerControl.AddLayer(2, new CommandLayer());
            }
        }

        private static List<ResponseFrame> Decode(FramedProtocol protocol, params byte[] bytes)
        {
            return bytes.Select(protocol.Decode).Where(e => e != null).ToList();
        }

        private static List<ResponseFrame> Decode(T190Protocol protocol, string text, params byte[] bytes)
        {
            return Encoding.ASCII.GetBytes(text).Concat(bytes).Select(protocol.Decode).Where(e => e != null).ToList();
        }

        [Fact]
        public void ALayeredFrameIsACommandCodeAndItsChecksumBetweenStartAndStop()
        {
            var protocol = new FramedProtocol();

            Assert.Equal(new byte[] { Start, 0x41, 0x41, Stop }, protocol.Encode(new CommandFrame(0x41)));
            // leading noise is dropped; the frame is taken when its last byte arrives
            var frames = Decode(protocol, 0x7F, Start, 0x41, 0x41, Stop);
            Assert.Equal(0x41, Assert.Single(frames).ID);
        }

        [Fact]
        public void ALayeredFrameWithAWrongChecksumOrCutShortIsRefused()
        {
            var protocol = new FramedProtocol();

            Assert.Throws<ErrorException>(() => Decode(protocol, Start, 0x41, 0x42, Stop));
            // the decoder goes on with the next frame
            Assert.Equal(0x43, Assert.Single(Decode(protocol, Start, 0x43, 0x43, Stop)).ID);

            Assert.Empty(Decode(new FramedProtocol(), Start, 0x41, Stop));
        }

        [Fact]
        public void AT190RequestIsItsTextAndParametersAndARefusalIsANack()
        {
            AppSettings.InitializeSettings();
            var protocol = new T190Protocol();

            Assert.Equal("KY 9\r", Encoding.ASCII.GetString(protocol.Encode(new CommandFrame((int)SelmetraCommands.KeyPress, "9"))));
            var ack = Assert.Single(Decode(protocol, "0\r"));
            Assert.Equal((long)SelmetraCommands.KeyPress, ack.ID);

            protocol.Encode(new CommandFrame((int)SelmetraCommands.Identification));
            var text = Assert.Single(Decode(protocol, "0\rSELMETRA 190-204;V11.40\r"));
            Assert.Equal("SELMETRA 190-204;V11.40", Encoding.ASCII.GetString(text.Params.GetByteArray(0)));

            protocol.Encode(new CommandFrame((int)SelmetraCommands.KeyPress, "999"));
            var nack = Assert.Single(Decode(protocol, "1\r"));
            Assert.Equal((long)SelmetraResponses.ResponseNack, nack.ID);
            Assert.Equal(SelmetraResponseStatus.SelmetraNackSyntaxError, nack.Params.GetObject(0));
        }

        [Fact]
        public void AT190BlockIsTakenOnlyWithItsChecksumAndTerminator()
        {
            AppSettings.InitializeSettings();
            var protocol = new T190Protocol();
            var data = new byte[] { 0x82, 0x7F, 0xFF, 0x80, 0x01 };
            byte sum = (byte)data.Sum(e => e);
            // '#' '0', last-block flag, 32-bit length, the data, the checksum, CR
            byte[] Block(byte checksum, int length) =>
                new byte[] { (byte)'#', (byte)'0', 0x90, 0, 0, 0, (byte)data.Length }
                    .Concat(data.Take(length)).Concat(new[] { checksum, (byte)'\r' }).ToArray();
            var request = new CommandFrame((int)SelmetraCommands.QueryWaveformData, Encoding.ASCII.GetBytes("10"), new[] { (byte)'V' });

            Assert.Equal("QW 10,V\r", Encoding.ASCII.GetString(protocol.Encode(request)));
            var block = Assert.Single(Decode(protocol, "0\r", Block(sum, data.Length)));
            Assert.Equal((long)SelmetraCommands.QueryWaveformData, block.ID);
            Assert.Equal(data, block.Params.GetByteArray(0));
            Assert.True(block.Params.GetBool(1));

            protocol.Encode(request);
            Assert.Empty(Decode(protocol, "0\r", Block((byte)(sum + 1), data.Length)));

            protocol.Encode(request);
            Assert.Empty(Decode(protocol, "0\r", Block(sum, data.Length - 1)));

            // a block without its terminator is not complete
            protocol.Encode(request);
            Assert.Empty(Decode(protocol, "0\r", Block(sum, data.Length).Take(7 + data.Length + 1).ToArray()));
        }
    }
}
