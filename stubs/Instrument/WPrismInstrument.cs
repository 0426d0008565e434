// Stand-in instrument written for TORRAFEN's tests (no part of the program): the Wi-Fi Prism, as
// PrismPlugin's SelmetraWPrismProtocol and SelmetraWPrismDevice speak to it over TCP, answered from
// the data the stand-in holds. A packet is a 16-byte header (AA 55 AA 55 01 03 01 00, payload length
// 4 bytes little-endian, flags 2 bytes little-endian with 0x8000 for the last payload, 2 bytes) and
// its payload. A request's payload is the command text and its data; the reply is a header, the
// status (2 bytes big-endian, 200 done, 500 refused) and, for a command with data, a second header
// and the data. Key presses and uploads are printed to stdout; the requests to stderr.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
    public class WPrismInstrument
    {
        private static readonly int[] ChannelTraces = { 10, 20 }; // A, B

        private readonly TcpListener listener;
        private readonly InstrumentData data;

        public WPrismInstrument(int port, InstrumentData data)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.data = data;
        }

        public void Run()
        {
            listener.Start();
            Console.Error.WriteLine($"instrument stand-in (Wi-Fi Prism) on {listener.LocalEndpoint}");
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    try
                    {
                        while (true)
                            Answer(stream, Read(stream, BitConverter.ToInt32(Read(stream, 16), 8)));
                    }
                    catch (EndOfStreamException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void Answer(Stream stream, byte[] payload)
        {
            // the text of the command (and of its data, which only POSTs have)
            var request = Encoding.ASCII.GetString(payload);
            Console.Error.WriteLine("< " + (request.Length > 40 ? request.Substring(0, 40) + "..." : request));
            byte[] reply = null;
            int status = 200;
            if (request == "GET /DEVICE") // the fields as SelmetraWPrismIdentification reads them: application/json:("uuid":"..",...)
                reply = Encoding.UTF8.GetBytes("application/json:(" + string.Join(",", new[] { "uuid", "type", "version", "name" }
                    .Select(k => $"\"{k}\":\"{data.Get("prism", k)}\"")) + ")");
            else if (request == "TRIGGER")
            {
            }
            else if (request == "GET SNAPSHOT/TIME")
            {
                uint time = uint.Parse(data.Get("prism", "timestamp"));
                reply = new[] { (byte)(time >> 24), (byte)(time >> 16), (byte)(time >> 8), (byte)time };
            }
            else if (request == "GET /LIVE/SCREEN" || request.StartsWith("GET SNAPSHOT/") && request.EndsWith("/SCREEN"))
                reply = data.InstrumentFile("screen");
            else if (request.StartsWith("GET SNAPSHOT/") && request.EndsWith("/SETUP"))
                reply = data.InstrumentFile("setup");
            else if (request.StartsWith("GET SNAPSHOT/") && request.EndsWith("/WAVE"))
            {
                // per channel: '#' '0' 0x80 length admin checksum ',' '#' '0' 0x81 length samples checksum; ',' between, CR at the end
                var wave = new MemoryStream();
                foreach (var t in ChannelTraces.Where(data.HasTrace))
                {
                    if (wave.Length > 0)
                        wave.WriteByte((byte)',');
                    var pair = Block(0x80, data.PrismTraceAdmin(t)).Concat(new[] { (byte)',' }).Concat(Block(0x81, data.TraceSamples(t, true))).ToArray();
                    wave.Write(pair, 0, pair.Length);
                }
                wave.WriteByte(13);
                reply = wave.ToArray();
            }
            else if (request == "GET /LIVE/READINGS")
                reply = Encoding.UTF8.GetBytes(data.Get("prism", "readings"));
            else if (request.StartsWith("POST/KEYNR"))
                Record("KEY " + request.Substring("POST/KEYNR".Length));
            else if (request.StartsWith("POST SNAPSHOT/SETUP"))
                Record($"SETUP (POST SNAPSHOT/SETUP) {payload.Length - 19} bytes");
            else if (request.StartsWith("POST SNAPSHOT/WAVE"))
                Record($"WAVE (POST SNAPSHOT/WAVE) {payload.Length - 18} bytes");
            else
                status = 500;

            var answer = Header(2).Concat(new[] { (byte)(status >> 8), (byte)status });
            if (reply != null)
                answer = answer.Concat(Header(reply.Length)).Concat(reply);
            var bytes = answer.ToArray();
            stream.Write(bytes, 0, bytes.Length);
            Console.Error.WriteLine($"> {status} {reply?.Length ?? 0} bytes");
        }

        private static byte[] Header(int length) =>
            new byte[] { 0xAA, 0x55, 0xAA, 0x55, 0x01, 0x03, 0x01, 0x00 }
                .Concat(BitConverter.GetBytes(length)).Concat(new byte[] { 0x00, 0x80, 0x00, 0x00 }).ToArray();

        private static byte[] Block(byte type, byte[] content) =>
            new[] { (byte)'#', (byte)'0', type, (byte)(content.Length >> 8), (byte)content.Length }
                .Concat(content).Concat(new[] { content.Aggregate((byte)0, (s, b) => (byte)(s + b)) }).ToArray();

        private static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
                if ((n = stream.Read(buffer, done, count - done)) == 0)
                    throw new EndOfStreamException();
            return buffer;
        }

        private static void Record(string what)
        {
            Console.WriteLine(what);
            Console.Out.Flush();
        }
    }
}
