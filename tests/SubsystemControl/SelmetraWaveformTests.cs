/*
 * Builds an instrument trace's admin block and data block byte by byte with SelmetraDataConverter,
 * then hands both to SelmetraWaveform. AddBlock takes the pair, Decode parses it into TraceInfo,
 * TimeStamp and TraceData, and WaveformData.ConvertAdCtoUnit turns the counts into units. One test
 * checks a full decode and conversion; the other checks that a time stamp cut short makes Decode
 * fail.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>A trace as the instrument sends it: an admin block and a data block, built here.</summary>
    public class SelmetraWaveformTests
    {
        /// <summary>
        /// The block starts with the byte 1 and the Y and X unit bytes, followed by the fields in a
        /// fixed order. The time stamp text comes last, so a shorter string only shortens the end
        /// of the block.
        /// </summary>
        internal static byte[] AdminBlock(string timeStamp)
        {
            var block = new List<byte> { 1, (byte)SelmetraUnitId.VOLT, (byte)SelmetraUnitId.U_TIME };
            void UShort(ushort value)
            {
                SelmetraDataConverter.UInt16ToBin(value, out var bytes);
                block.AddRange(bytes);
            }
            void Float(float value)
            {
                SelmetraDataConverter.FloatToBin(value, out var bytes);
                block.AddRange(bytes);
            }
            UShort(8); // Y divisions
            UShort(10); // X divisions
            Float(2f); // Y scale
            Float(0.001f); // X scale
            block.Add(1); // Y step
            block.Add(1); // X step
            Float(0.5f); // Y zero
            Float(0f); // X zero
            Float(0.01f); // Y resolution
            Float(0.0001f); // X resolution
            Float(-4f); // Y at 0
            Float(0f); // X at 0
            block.AddRange(Encoding.UTF8.GetBytes(timeStamp));
            return block.ToArray();
        }

        internal static byte[] DataBlock(params int[] samples)
        {
            // The format byte says 2-byte waveform samples. The three marker values follow, then
            // the sample count as an unsigned 16-bit value and the samples at 2 bytes each. A
            // count above 65535 would wrap in the cast.
            var block = new List<byte> { new SampleFormat(true, 2, TraceType.Waveform).Value };
            foreach (var value in new[] { 32000, -32000, -32768 }) // overload, underload, invalid
            {
                SelmetraDataConverter.IntToBin(value, 2, out var bytes);
                block.AddRange(bytes);
            }
            SelmetraDataConverter.UInt16ToBin((ushort)samples.Length, out var count);
            block.AddRange(count);
            foreach (var sample in samples)
            {
                SelmetraDataConverter.IntToBin(sample, 2, out var bytes);
                block.AddRange(bytes);
            }
            return block.ToArray();
        }

        [Fact]
        public void ATraceIsDecodedAndItsCountsConvertedToUnits()
        {
            var waveform = new SelmetraWaveform(SelmetraWaveformID.TraceA);
            // The fourteen digits decode to 2024-05-06 07:08:09, as asserted below.
            Assert.True(waveform.AddBlock(AdminBlock("20240506070809"), DataBlock(0, 100, -100, -32768)));
            Assert.True(waveform.Decode());

            var info = waveform.TraceInfo;
            Assert.Equal((SelmetraUnitId.VOLT, SelmetraUnitId.U_TIME, 8, 10), (info.YUnit, info.XUnit, info.YDivisions, info.XDivisions));
            Assert.Equal((2f, 0.001f, 0.5f, 0.01f, 0.0001f, -4f), (info.YScale, info.XScale, info.YZero, info.YResolution, info.XResolution, info.Yat0));
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), waveform.TimeStamp);
            Assert.Equal(new[] { 0, 100, -100, -32768 }, waveform.TraceData.Samples);
            // The values fit count × YResolution + YZero: 0 gives 0.5, 100 × 0.01 + 0.5 gives 1.5,
            // and -100 gives -0.5. -32768, the invalid marker of the data block, becomes NaN.
            Assert.Equal(new[] { 0.5f, 1.5f, -0.5f, float.NaN }, WaveformData.ConvertAdCtoUnit(waveform));
        }

        [Fact]
        public void AnAdminBlockWithoutItsTimeStampIsNotDecoded()
        {
            var waveform = new SelmetraWaveform(SelmetraWaveformID.TraceA);
            // "2024" has four characters where the full time stamp has fourteen. AddBlock's result
            // goes unchecked; only Decode must fail.
            waveform.AddBlock(AdminBlock("2024"), DataBlock(1, 2));
            Assert.False(waveform.Decode());
        }
    }
}
