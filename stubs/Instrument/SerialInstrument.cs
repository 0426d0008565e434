// Stand-in instrument written for TORRAFEN's tests (no part of the program): answers the T190 /
// Selmetra serial protocol (as T190Protocol and T190Device in DeviceManagement speak it) on a serial
// device, e.g. one end of a pseudo-terminal pair, from the data it holds (InstrumentData). As the
// Prism (PrismPlugin's SelmetraPrismProtocol and SelmetraPrismDevice) it gives its Prism
// identification and Prism trace administration blocks; its other commands are the same.
// Commands are ASCII, parameters after ' ' and separated by ',', ended by CR. Every reply starts with
// a status byte and CR ('0' acknowledge, '1'..'6' not acknowledged), then per command: nothing, ASCII
// text and CR, a list (count CR, then key ',' value CR each), or a block '#' '0' header data checksum
// (sum of the data bytes mod 256) and, for most, CR. Longer screens and report files go in several
// blocks; the command "0" fetches the next one. Key presses, uploads and state changes are printed to
// stdout; the traffic to stderr.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs
{
    public class SerialInstrument
    {
        private const byte Pmt = 13, Bst = 35, Ack = (byte)'0', SyntaxError = (byte)'1', ExecutionError = (byte)'2';

        private readonly Stream port;
        private readonly InstrumentData data;
        private readonly bool prism;
        private byte[] activeSetup;

        // rest of a screen or report file, sent block by block on "0"
        private byte[] pending;
        private int pendingOffset;

        // "PS" or "PW" when a prepare command announced the binary upload that follows
        private string upload;

        public SerialInstrument(Stream port, InstrumentData data, bool prism)
        {
            this.port = port;
            this.data = data;
            this.prism = prism;
            activeSetup = data.InstrumentFile("setup");
        }

        public void Run()
        {
            int first;
            while ((first = port.ReadByte()) >= 0)
            {
                if (first == Bst && upload != null)
                    ReceiveUpload();
                else
                {
                    var line = ReadLine(first);
                    try
                    {
                        Answer(line);
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        // parameters it can't read: as an instrument, a syntax error
                        Console.Error.WriteLine(e.Message);
                        Status(SyntaxError);
                    }
                }
            }
        }

        private string ReadLine(int first)
        {
            var line = new StringBuilder();
            for (int b = first; b != Pmt; b = ReadByte())
                line.Append((char)b);
            return line.ToString();
        }

        private byte ReadByte()
        {
            int b = port.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return (byte)b;
        }

        private void Answer(string line)
        {
            Console.Error.WriteLine("< " + line);
            int space = line.IndexOf(' ');
            string cmd = space < 0 ? line : line.Substring(0, space);
            string[] args = space < 0 ? new string[0] : line.Substring(space + 1).Split(',').Select(a => a.Trim()).ToArray();

            switch (cmd)
            {
                case "":    // ping
                case "SO":  // switch on
                case "PC":  // port speed (Prism): nothing to change on this line
                case "HO":  // hold
                case "AT":  // arm trigger (run)
                    Status(Ack);
                    break;
                case "KY":
                    Record("KEY " + args[0]);
                    Status(Ack);
                    break;
                case "ID":
                    Text(prism ? data.Get("prism", "id") : data.Get("instrument", "id"));
                    break;
                case "CV":
                    Text(data.Get("instrument", "cpl version"));
                    break;
                case "IS":
                    Text(data.Get("instrument", "status"));
                    break;
                case "QI":
                    Text(data.Get("properties", args[0]));
                    break;
                case "QV":
                    Text(data.Get("settings", string.Join(",", args)));
                    break;
                case "QM":
                    if (args.Length == 0)
                        Text(string.Join(",", data.Section("readings").Select(r => r.Key + "," + r.Value)));
                    else
                    {
                        var values = args.Select(id => data.Get("values", id)).ToArray();
                        Text(values.Contains(null) ? null : string.Join(",", values));
                    }
                    break;
                case "RP":
                    if (args.Length == 0)
                        Text(data.Get("instrument", "replay"));
                    else
                    {
                        Record("REPLAY " + args[0]);
                        Status(Ack);
                    }
                    break;
                case "QW":
                    {
                        int id = int.Parse(args[0]);
                        if (!data.HasTrace(id))
                            Status(ExecutionError);
                        else if (args[1] == "S")
                        {
                            var admin = prism ? data.PrismTraceAdmin(id) : data.TraceAdmin(id);
                            Block(new byte[] { 0x80 }, Int(admin.Length, 2), admin, true);
                        }
                        else // length in 4 bytes (T190), in 2 (Prism)
                            Block(new byte[] { 0x90 }, Int(data.TraceSamples(id).Length, prism ? 2 : 4), data.TraceSamples(id), true);
                    }
                    break;
                case "QP":
                    if (args.Length >= 3)
                    {
                        // screen number, "12", image type byte, CR, image option: the option comes as a line of its own
                        Console.Error.WriteLine("< " + ReadLine(ReadByte()));
                        FirstBlock(data.InstrumentFile("old screen"), (last, n) => Concat(Flag(last), Int(n, 2)), true);
                    }
                    else if (args.Length == 1)
                        FirstBlock(data.InstrumentFile("screen"), (last, n) => Concat(Flag(last), Int(n, 4)), true);
                    else
                    {
                        // Prism: the PNG's length, ',', the PNG, CR
                        var png = data.InstrumentFile("screen");
                        Write(Concat(Encoding.ASCII.GetBytes($"0\r{png.Length},"), png, new[] { Pmt }));
                        Console.Error.WriteLine($"> 0 {png.Length},<png>");
                    }
                    break;
                case "QD":
                    Text(data.Get("prism", "drive"));
                    break;
                case "0":
                    if (pending == null)
                        Status(ExecutionError);
                    else
                        NextBlock((last, n) => Concat(Flag(last), Int(n, 2)), true);
                    break;
                case "QS":
                    {
                        int number = int.Parse(args[0]);
                        if (number <= 0)
                        {
                            // active setup: its nodes straight after '#' '0', no length header
                            Write(Concat(new[] { Ack, Pmt, Bst, (byte)'0' }, activeSetup, new[] { Pmt }));
                            Console.Error.WriteLine($"> 0 setup {activeSetup.Length} bytes");
                        }
                        else
                        {
                            var header = data.StoredSetupHeader(number);
                            if (header == null)
                                Status(ExecutionError);
                            else
                                Block(new byte[] { 0x80, (byte)number }, Int(header.Length, 2), header, true);
                        }
                    }
                    break;
                case "RS":
                    Record("RECALL " + args[0]);
                    Status(Ack);
                    break;
                case "SS":
                    Record("SAVE " + args[0]);
                    Status(Ack);
                    break;
                case "PS":
                case "PW":
                    upload = cmd + " " + string.Join(",", args);
                    Status(Ack);
                    break;
                case "QR":
                    if (args.Length == 0)
                        List(data.SectionNames.Where(s => s.StartsWith("report "))
                            .Select(s => s.Substring(7) + "," + data.Get(s, "name")));
                    else if (args.Length == 1)
                        List(data.Section("report " + args[0]).Where(f => f.Key != "name").Select(f => f.Key + "," + f.Value));
                    else
                    {
                        var name = data.Get("report " + args[0], args[1]);
                        int file = int.Parse(args[1]);
                        if (name == null)
                            Status(ExecutionError);
                        else if (data.Series3)
                            FirstBlock(data.File(name), (last, n) => Concat(Flag(last), Int(file, 4), Int(n, 4)), false);
                        else
                            FirstBlock(data.File(name), (last, n) => Concat(Flag(last), Int(file, 2), Int(n, 2)), false);
                    }
                    break;
                default:
                    Status(SyntaxError);
                    break;
            }
        }

        /// <summary>
        /// The binary block after "PS": '#' '0', the setup's nodes, CR; after "PW": '#' '0', a flag
        /// byte, length (2 bytes), the reference trace, checksum, no CR.
        /// </summary>
        private void ReceiveUpload()
        {
            ReadByte(); // '0'
            var received = new List<byte>();
            byte status = Ack;
            if (upload.StartsWith("PS"))
            {
                for (byte start = ReadByte(); start != Pmt; start = ReadByte())
                {
                    var head = new[] { start, ReadByte(), ReadByte(), ReadByte() };
                    int length = head[2] << 8 | head[3];
                    received.AddRange(head);
                    for (int i = 0; i <= length; i++) // data and checksum
                        received.Add(ReadByte());
                }
                activeSetup = received.ToArray();
                Record($"SETUP ({upload}) {Hex(activeSetup)}");
            }
            else
            {
                ReadByte(); // flag
                int length = ReadByte() << 8 | ReadByte();
                for (int i = 0; i < length; i++)
                    received.Add(ReadByte());
                byte checksum = ReadByte();
                if (checksum != Sum(received))
                    status = ExecutionError;
                Record($"REFERENCE ({upload}) {length} bytes, checksum {(status == Ack ? "ok" : "wrong")}");
            }
            upload = null;
            Status(status);
        }

        private void Record(string what)
        {
            Console.WriteLine(what);
            Console.Out.Flush();
        }

        private void Status(byte status)
        {
            Write(new[] { status, Pmt });
            Console.Error.WriteLine("> " + (char)status);
        }

        /// <summary>ASCII reply; a value the instrument does not hold is answered "execution error".</summary>
        private void Text(string text)
        {
            if (text == null)
            {
                Status(ExecutionError);
                return;
            }
            Write(Concat(new[] { Ack, Pmt }, Encoding.ASCII.GetBytes(text), new[] { Pmt }));
            Console.Error.WriteLine("> 0 " + text);
        }

        private void List(IEnumerable<string> items)
        {
            var all = items.ToArray();
            Write(Encoding.ASCII.GetBytes("0\r" + all.Length + "\r" + string.Concat(all.Select(i => i + "\r"))));
            Console.Error.WriteLine($"> 0 list {string.Join(";", all)}");
        }

        private void FirstBlock(byte[] content, Func<bool, int, byte[]> header, bool terminator)
        {
            pending = content;
            pendingOffset = 0;
            NextBlock(header, terminator);
        }

        private void NextBlock(Func<bool, int, byte[]> header, bool terminator)
        {
            int n = Math.Min(data.BlockSize, pending.Length - pendingOffset);
            bool last = pendingOffset + n == pending.Length;
            var chunk = pending.Skip(pendingOffset).Take(n).ToArray();
            pendingOffset += n;
            if (last)
                pending = null;
            Block(new byte[0], header(last, n), chunk, terminator);
        }

        /// <summary>Acknowledge, '#' '0', the header, the data, the checksum and, unless told not, CR.</summary>
        private void Block(byte[] headerStart, byte[] headerRest, byte[] content, bool terminator)
        {
            Write(Concat(new[] { Ack, Pmt, Bst, (byte)'0' }, headerStart, headerRest, content,
                terminator ? new[] { Sum(content), Pmt } : new[] { Sum(content) }));
            Console.Error.WriteLine($"> 0 block header {Hex(Concat(headerStart, headerRest))}, {content.Length} bytes");
        }

        private void Write(byte[] bytes)
        {
            port.Write(bytes, 0, bytes.Length);
            port.Flush();
        }

        private static byte[] Flag(bool last) => new[] { last ? (byte)0x80 : (byte)0 };

        private static byte[] Int(int value, int bytes) =>
            Enumerable.Range(0, bytes).Select(i => (byte)(value >> (8 * (bytes - 1 - i)))).ToArray();

        private static byte Sum(IEnumerable<byte> bytes) => bytes.Aggregate((byte)0, (s, b) => (byte)(s + b));

        private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        private static string Hex(IEnumerable<byte> bytes) => string.Join(" ", bytes.Select(b => b.ToString("X2")));
    }
}
