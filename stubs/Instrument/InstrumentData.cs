// Stand-in instrument written for TORRAFEN's tests (no part of the program): the data the stand-in
// holds, read from its data folder (instrument.ini and the files it names), and the byte forms the
// instrument gives them (trace administration and sample blocks, stored setup headers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs
{
    public class InstrumentData
    {
        private readonly string folder;
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public InstrumentData(string folder)
        {
            this.folder = folder;
            Dictionary<string, string> section = null;
            foreach (var raw in System.IO.File.ReadAllLines(Path.Combine(folder, "instrument.ini")))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("["))
                {
                    section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    sections[line.Trim('[', ']').Trim()] = section;
                    continue;
                }
                int eq = line.IndexOf('=');
                section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>A value of a section, null when it is not held.</summary>
        public string Get(string section, string key) =>
            sections.TryGetValue(section, out var s) && s.TryGetValue(key, out var v) ? v : null;

        public IReadOnlyDictionary<string, string> Section(string section) =>
            sections.TryGetValue(section, out var s) ? s : new Dictionary<string, string>();

        public IEnumerable<string> SectionNames => sections.Keys;

        public byte[] File(string name) => System.IO.File.ReadAllBytes(Path.Combine(folder, name));

        public byte[] InstrumentFile(string key) => File(Get("instrument", key));

        public bool Series3 => Get("instrument", "series3") == "yes";

        public int BlockSize => int.Parse(Get("instrument", "block size"));

        /// <summary>Stored setup header: description, date, time and an empty part, NUL-separated.</summary>
        public byte[] StoredSetupHeader(int number)
        {
            var header = Get("stored setups", number.ToString());
            return header == null ? null : Encoding.UTF8.GetBytes(string.Join("\0", header.Split('|')) + "\0");
        }

        public bool HasTrace(int id) => sections.ContainsKey("trace " + id);

        /// <summary>
        /// Trace administration block: three bytes (result, y unit, x unit), y and x divisions (2 bytes
        /// each, big-endian), the floats of 3 bytes each (mantissa 2 bytes, power of ten 1 byte) with the
        /// two step bytes after the scales, and the 14-character time.
        /// </summary>
        public byte[] TraceAdmin(int id)
        {
            var f = Get("trace " + id, "admin").Split(',').Select(s => s.Trim()).ToArray();
            var b = new List<byte> { byte.Parse(f[0]), byte.Parse(f[1]), byte.Parse(f[2]) };
            b.AddRange(Int16(int.Parse(f[3])));
            b.AddRange(Int16(int.Parse(f[4])));
            b.AddRange(Float(f[5]));
            b.AddRange(Float(f[6]));
            b.Add(byte.Parse(f[7]));
            b.Add(byte.Parse(f[8]));
            for (int i = 9; i <= 14; i++)
                b.AddRange(Float(f[i]));
            b.AddRange(Encoding.ASCII.GetBytes(f[15]));
            return b.ToArray();
        }

        /// <summary>
        /// Prism trace administration block: five bytes (process, result, misc setup, y unit, x unit),
        /// y and x zero, y and x resolution as 3-byte floats, and the 14-character time.
        /// </summary>
        public byte[] PrismTraceAdmin(int id)
        {
            var f = Get("trace " + id, "prism admin").Split(',').Select(s => s.Trim()).ToArray();
            var b = new List<byte>(f.Take(5).Select(byte.Parse));
            for (int i = 5; i <= 8; i++)
                b.AddRange(Float(f[i]));
            b.AddRange(Encoding.ASCII.GetBytes(f[9]));
            return b.ToArray();
        }

        /// <summary>
        /// Trace sample block: format byte, overload, underload and invalid values, sample count (2 bytes),
        /// the samples; values big-endian in the width the format byte gives (low four bits). The Wi-Fi
        /// Prism sends the samples (only they) little-endian.
        /// </summary>
        public byte[] TraceSamples(int id, bool littleEndian = false)
        {
            var section = "trace " + id;
            byte format = Convert.ToByte(Get(section, "format"), 16);
            int width = format & 0x0F;
            var limits = Get(section, "limits").Split(',').Select(int.Parse).ToArray();
            var samples = Get(section, "samples").Split(',').Select(int.Parse).ToArray();
            var b = new List<byte> { format };
            foreach (var v in limits)
                b.AddRange(Value(v, width));
            b.AddRange(Int16(samples.Length));
            foreach (var v in samples)
                b.AddRange(littleEndian ? Value(v, width).Reverse() : Value(v, width));
            return b.ToArray();
        }

        private static byte[] Int16(int v) => new[] { (byte)(v >> 8), (byte)v };

        private static byte[] Value(int v, int width) => width == 1 ? new[] { (byte)v } : Int16(v);

        /// <summary>A decimal as mantissa (signed 2 bytes) times ten to a signed byte power: 0.001 is 10000e-7.</summary>
        private static byte[] Float(string text)
        {
            decimal v = decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            int e = -20;
            decimal m = v * 100000000000000000000m;
            while (Math.Abs(Math.Round(m)) > 32767)
            {
                m /= 10;
                e++;
            }
            short mantissa = (short)Math.Round(m);
            return new[] { (byte)(mantissa >> 8), (byte)mantissa, (byte)(sbyte)(mantissa == 0 ? 0 : e) };
        }
    }
}
