using System;
using System.IO;
using System.Text;

namespace TORRAFEN.Tests
{
    /// <summary>Files of the kinds the storage subsystem opens, made here, small.</summary>
    internal static class StorageTestFiles
    {
        /// <summary>Samples of the curve in <see cref="Fvf"/>, as counts; the Y factor is 0.01.</summary>
        public static readonly short[] CurveCounts = new short[50];

        /// <summary>The time of the curve in <see cref="Fvf"/> (OLE Automation date).</summary>
        public const double CurveTime = 45417.5;

        static StorageTestFiles()
        {
            for (var i = 0; i < CurveCounts.Length; i++)
            {
                CurveCounts[i] = (short)(1000 * Math.Sin(i / 5.0));
            }
        }

        /// <summary>
        /// An older version's file (.fvf): some container bytes, then a curve file ("CUR_", version 10) with one
        /// curve "Input A" of 50 samples, shown in one window.
        /// </summary>
        public static byte[] Fvf()
        {
            var buffer = new byte[2048];
            const int f = 16;
            void Put(int offset, object value)
            {
                byte[] bytes;
                switch (value)
                {
                    case short s: bytes = BitConverter.GetBytes(s); break;
                    case int n: bytes = BitConverter.GetBytes(n); break;
                    case double d: bytes = BitConverter.GetBytes(d); break;
                    case string t: bytes = Encoding.ASCII.GetBytes(t); break;
                    default: throw new ArgumentException();
                }

                bytes.CopyTo(buffer, f + offset);
            }

            const int curves = 100, windows = 200, specification = 300, dimensions = 340, x = 400, y = 480, values = 560;
            const int preference = 900, xPreference = 940, yPreference = 1020;
            Put(0, "CUR_");
            Put(4, 10.0);
            Put(12, 45000.0);
            Put(20, curves);
            Put(40, windows);
            Put(curves, (short)1);
            Put(curves + 2, "Input A");
            Put(curves + 14, (short)1);
            Put(curves + 16, specification);
            Put(specification, (short)1);
            Put(specification + 2, CurveTime);
            Put(specification + 10, dimensions);
            Put(dimensions, (short)2);
            Put(dimensions + 2, x);
            Put(dimensions + 6, y);
            void Dimension(int offset, int valuesOffset, string label, short unit, double factor)
            {
                Put(offset, CurveCounts.Length);
                Put(offset + 4, valuesOffset);
                Put(offset + 8, label);
                Put(offset + 20, unit);
                Put(offset + 24, factor);
                Put(offset + 56, (short)3);
                Put(offset + 58, (short)10);
            }

            Dimension(x, 0, "time", 1, 0.02);
            Dimension(y, values, "volt", 3, 0.01);
            Put(values + 2, (short)2);
            for (var i = 0; i < CurveCounts.Length; i++)
            {
                Put(values + 4 + 2 * i, CurveCounts[i]);
            }

            Put(windows, (short)1);
            Put(windows + 10, preference);
            Put(windows + 14, (short)1);
            Put(windows + 16, (short)1);
            Put(preference, (short)2);
            Put(preference + 2, xPreference);
            Put(preference + 6, yPreference);
            Put(xPreference, (short)1);
            Put(xPreference + 2, 0.02);
            Put(xPreference + 34, 1.0);
            Put(xPreference + 52, 1.0);
            Put(yPreference, (short)2);
            Put(yPreference + 2, 0.01);
            Put(yPreference + 26, -10.0);
            Put(yPreference + 34, 10.0);
            Put(yPreference + 44, -10.0);
            Put(yPreference + 52, 10.0);
            return buffer;
        }

        /// <summary>
        /// A setup file (.bin): a database record of a setup with number 3, instrument "T190" and a header
        /// "pump" of 2024-03-04 05:06:07, without values.
        /// </summary>
        public static byte[] Setup()
        {
            var header = Encoding.UTF8.GetBytes("pump\003/04/2024\005:06:07\0");
            var instrument = Encoding.UTF8.GetBytes("T190");
            var blob = new MemoryStream();
            foreach (var n in new[] { 1, 3, header.Length, 0, instrument.Length })
            {
                blob.Write(BitConverter.GetBytes(n), 0, 4);
            }

            blob.Write(header, 0, header.Length);
            blob.Write(instrument, 0, instrument.Length);
            return blob.ToArray();
        }

        /// <summary>The time of the first sample of <see cref="MeterRecording"/>.</summary>
        public static readonly DateTime RecordingStart = new DateTime(2024, 3, 4, 9, 5, 0);

        /// <summary>
        /// A meter recording of an instrument, as it keeps it in a folder: meterrecord.fvr, the info file
        /// of channel A (one data file, 100 samples), the data file (sample i: i, maximum i + 0.5, minimum
        /// i - 0.5, one second apart) and the overview file.
        /// </summary>
        public static void MeterRecording(string folder)
        {
            const string dataFile = "chA-mr-2024-03-04-090500-0001";
            const int samples = 100;
            Directory.CreateDirectory(folder);
            var info = new byte[60456];
            BitConverter.GetBytes(1).CopyTo(info, 8208);
            Encoding.ASCII.GetBytes(dataFile).CopyTo(info, 8212);
            BitConverter.GetBytes((long)samples).CopyTo(info, 60216);
            File.WriteAllBytes(Path.Combine(folder, "chA-mrInfo"), info);

            var data = new byte[72 * samples];
            var start = (int)(RecordingStart - new DateTime(1970, 1, 1)).TotalSeconds;
            for (var i = 0; i < samples; i++)
            {
                var offset = 72 * i;
                BitConverter.GetBytes(start + i).CopyTo(data, offset + 16);
                // FLOAT10 values: a byte, the exponent byte (-2), two bytes, the mantissa
                foreach (var (at, mantissa) in new[] { (32, 100 * i), (40, 100 * i + 50), (52, 100 * i - 50) })
                {
                    data[offset + at + 1] = unchecked((byte)-2);
                    BitConverter.GetBytes(mantissa).CopyTo(data, offset + at + 4);
                }
            }

            File.WriteAllBytes(Path.Combine(folder, dataFile), data);
            File.WriteAllBytes(Path.Combine(folder, "chA-mrAllIn1"), new byte[220]);
            File.WriteAllText(Path.Combine(folder, "meterrecord.fvr"), "meter recording");
        }
    }
}
