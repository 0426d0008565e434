/*
 * Decodes a Prism trace from a response buffer, where the admin block and the samples block are
 * each framed as "#0", a header byte, a length-prefixed body and a checksum byte, with a comma
 * between them. DecodeAdminAndSamplesData stores the raw bodies, then DecodeTraceAdminBlock fills
 * traceInfo and DecodeTraceDataBlock fills traceData and derives the axis scales. The data decode
 * reads XDivisions, YDivisions, YResolution and YZero, which the admin decode sets, so the admin
 * block must be decoded first. The offset is passed by reference, so several traces in one buffer
 * can be read in turn.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using System;

namespace PrismPlugin
{
    /// <summary>
    /// Waveform class for Selmetra Prism device
    /// </summary>
    /// <seealso cref="Selmetra.TORRAFEN.SubsystemControl.Classes.SelmetraWaveform" />
    public class SelmetraPrismWaveForm : SelmetraWaveform
    {
        private readonly ILogger log = Log.ForContext<SelmetraPrismWaveForm>();

        /// <summary>
        /// A factor in the YScale formula in DecodeTraceDataBlock, used together with 1000 and the
        /// vertical division count.
        /// </summary>
        private const float PrismYPrecision = 3.2f;

        private enum TraceDataBlockMode
        {
            BigEndianSamples,
            LittleEndianSamples
        };

        public SelmetraPrismWaveForm(SelmetraWaveformID traceId)
            : base(traceId)
        {}

        /// <summary>
        /// Returns false when either block fails or the separator is wrong, but throws when the
        /// byte after the samples is neither a final CR nor a comma. The offset is only advanced on
        /// success.
        /// </summary>
        public bool DecodeAdminAndSamplesData(byte[] binaryBlock, ref int offset, DateTime timeStamp)
        {
            log.Debug("DecodeAdminAndSamplesData");

            if (log.IsEnabled(LogEventLevel.Verbose))
            {
                log.Verbose(binaryBlock.ToHexString());
            }

            // The reader starts at the caller's offset, not at zero, and each local helper below
            // consumes bytes from it in sequence.
            var reader = new SelmetraDataByteArrayReader(binaryBlock, offset);

            void VerifyHashZero()
            {
                if (!reader.ReadBytes(2).ContentEquals(new byte[] { 0x23, 0x30 }))
                {
                    throw new Exception("#0 expected");
                }
            }

            void VerifyBlockHeader(byte blockHeader)
            {
                if (((byte)reader.ReadByte()) != blockHeader)
                {
                    throw new Exception($"bad block_header, {blockHeader} expected");
                }
            }

            // The body is preceded by a ushort length, so a length of 64 returns the next 64
            // bytes.
            byte[] ReadBlock()
            {
                ushort blockLength = reader.ReadUshort();
                return reader.ReadBytes(blockLength);
            }

            // A mismatch is only logged, and decoding continues with the received bytes.
            void VerifyChecksum(byte[] block, string logHeader)
            {
                byte checksum = (byte)reader.ReadByte();
                byte calculatedChecksum = ByteChecksum.Calculate(block);
                if (calculatedChecksum != checksum)
                {
                    log.Warning(
                        $"wrong {logHeader} checksum, received 0x{checksum:X2} calculated 0x{calculatedChecksum:X2}");
                }
            }

            // the admin block bytes: #0 admin_block_header xx(2bytes) admin_block ccs
            // #0 2 bytes
            // admin_block_header 1 byte, always 128
            // xx 2 bytes, the length of the admin_block one
            // admin_block xx bytes, data
            // ccs 1 byte, checksum

            try
            {
                VerifyHashZero();
                VerifyBlockHeader(0x80);
                rawTraceAdminBlock = ReadBlock();
                VerifyChecksum(rawTraceAdminBlock, "trace_admin");

                // DecodeTraceAdminBlock reports parse failures by returning false. That result is
                // turned into an exception here, so the same catch logs it and returns false.
                if (!DecodeTraceAdminBlock())
                {
                    throw new Exception("DecodeTraceAdminBlock");
                }

                // The caller's timeStamp replaces the one parsed from the admin block.
                traceInfo.TimeStamp = timeStamp;

            }
            catch (Exception ex)
            {
                log.Error(ex, "trace_admin decoding failed");
                return false;
            }

            if ((byte)reader.ReadByte() != ',') // separator 1 byte
            {
                log.Error("invalid trace_admin/trace_samples separator, ','(0x2C) expected");
                return false;
            }

            try
            {
                VerifyHashZero();
                VerifyBlockHeader(0x81);
                rawTraceDataBlock = ReadBlock();
                VerifyChecksum(rawTraceDataBlock, "trace_samples");

                // Only this path asks for byte swapping. The override without arguments decodes
                // without swapping.
                if (!DecodeTraceDataBlock(swapSampleBytes: true))
                {
                    throw new Exception("DecodeTraceDataBlock");
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "trace_samples decoding failed");
                return false;
            }

            // This byte shows whether more traces follow: with nothing left it must be CR, and
            // otherwise it must be the comma before the next admin block.
            var newByte = (byte)reader.ReadByte();
            if ((reader.RemainingBytes == 0) && (newByte != '\r'))
            {
                throw new Exception("invalid trace_samples trailer, CR expected");
            }

            if ((reader.RemainingBytes != 0) && (newByte != ','))
            {
                throw new Exception("invalid trace_samples trailer, comma before next admin block expected");
            }

            // Leaves offset just past that trailer byte, ready for the next call on the same
            // buffer.
            offset = reader.Offset;

            return true;
        }

        protected override bool DecodeTraceAdminBlock()
        {
            log.Debug("DecodeTraceAdminBlock");

            try
            {
                if (rawTraceAdminBlock == null)
                {
                    throw new Exception("rawTraceAdminBlock is null");
                }

                // Field order in the admin body is five single bytes, then four floats, then a
                // 14-character timestamp.
                var reader = new SelmetraDataByteArrayReader(rawTraceAdminBlock, 0);

                traceInfo.TraceProcess = reader.ReadByte();
                traceInfo.TraceResult = reader.ReadByte();
                traceInfo.MiscSetup = reader.ReadByte();
                traceInfo.YUnit = (SelmetraUnitId)reader.ReadByte();
                traceInfo.XUnit = (SelmetraUnitId)reader.ReadByte();
                traceInfo.YZero = reader.ReadFloat();
                traceInfo.XZero = reader.ReadFloat();
                traceInfo.YResolution = reader.ReadFloat();
                // According to specification, these fields are not relevant for PRISM
                traceInfo.YStep = 1;
                traceInfo.XResolution = reader.ReadFloat();
                // According to specification, these fields are not relevant for PRISM
                traceInfo.XStep = 1;

                var ts = reader.ReadUtf8String(14);

                log.Debug($"timestamp {ts}");

                traceInfo.TimeStamp = DateTime.ParseExact(ts, "yyyyMMddHHmmss", null);
                // The parsed time is shifted forward by 16 years before it is stored.
                traceInfo.TimeStamp = traceInfo.TimeStamp.AddYears(16);

                // A fixed grid of 12 horizontal and 10 vertical divisions, which the scale
                // calculations in DecodeTraceDataBlock rely on.
                traceInfo.XDivisions = 12;
                traceInfo.YDivisions = 10;

                if (log.IsEnabled(LogEventLevel.Debug))
                {
                    log.Debug("traceInfo:" + traceInfo);
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "DecodeTraceAdminBlock");
            }

            return false;
        }

        public override short ReferenceWaveformSampleCount
        {
            get { throw new FaultyLegacyCodeException(); }
        }

        public override byte[] ConvertToReferenceWaveform()
        {
            throw new FaultyLegacyCodeException();
        }

        protected override bool DecodeTraceDataBlock()
        {
            return DecodeTraceDataBlock(swapSampleBytes: false);
        }

        /// <summary>
        /// Reads a sample format byte, three marker values in that format, a short sample count and
        /// then the samples. Any exception is logged and yields false.
        /// </summary>
        private bool DecodeTraceDataBlock(bool swapSampleBytes)
        {
            log.Debug("DecodeTraceDataBlock");

            try
            {
                if (rawTraceDataBlock == null)
                {
                    throw new Exception("rawTraceDataBlock is null");
                }

                var reader = new SelmetraDataByteArrayReader(rawTraceDataBlock, 0);

                int ReadSample() => reader.ReadInt(traceData.SampleFormat.Signed, traceData.SampleFormat.BytesPerValue);

                int[] ReadSamples(long count)
                {
                    if (count == 0)
                    {
                        throw new Exception("NumberOfSamples is 0");
                    }

                    var samples = new int[count];

                    var byteData = new byte[traceData.SampleFormat.BytesPerValue];
                    for (int i = 0; i < count; ++i)
                    {
                        for (int j = 0; j < traceData.SampleFormat.BytesPerValue; ++j)
                        {
                            // With swapping, bytes are stored in reverse order: for 2 bytes per
                            // value, the first byte read goes to index 1 and the second to index
                            // 0, before BinToInt converts the buffer.
                            var index = swapSampleBytes ? traceData.SampleFormat.BytesPerValue - 1 - j : j;
                            byteData[index] = reader.ReadByte();
                        }

                        var value = SelmetraDataConverter.BinToInt(byteData, 0,
                            traceData.SampleFormat.Signed, traceData.SampleFormat.BytesPerValue);

                        samples[i] = value;
                    }

                    return samples;
                }

                // The sample format must be read first, because ReadSample and ReadSamples take
                // signedness and width from it.
                traceData.SampleFormat = new SampleFormat(reader.ReadByte());
                traceData.OverLoad = ReadSample();
                traceData.UnderLoad = ReadSample();
                traceData.Invalid = ReadSample();

                traceData.NumberOfSamples = reader.ReadShort();

                // The number of values read is the sample count times the values per sample of the
                // trace type, so 500 samples with 2 values each reads 1000 integers. A count of
                // zero throws, and the method returns false.
                traceData.Samples = ReadSamples(traceData.NumberOfSamples * traceData.SampleFormat.TraceType.NumberOfValuesPerSample());
                traceInfo.XScale = (float)new SelmetraPrismTimeBaseHeuristic().FindTimeBase(traceInfo.XDivisions, traceInfo.XResolution, traceData.NumberOfSamples);
                // Example: a YResolution of 0.01 with 10 divisions gives 1000 × 0.01 × 3.2 / 10 =
                // 3.2 before DefaultRounding.
                traceInfo.YScale = (1000f * traceInfo.YResolution * SelmetraPrismWaveForm.PrismYPrecision) / ((float)traceInfo.YDivisions);
                traceInfo.YScale = (float)Scaling.DefaultRounding(traceInfo.YScale);

                traceInfo.Xat0 = traceInfo.XZero;
                // Example: YZero -5 and YResolution 0.01 give valueOfZero 500 and zero = (2048 −
                // 500) × 0.01 = 15.48. With a YScale of 3.2, Yat0 = 15.48 − 16 = −0.52, which is
                // half the grid height below zero.
                var valueOfZero = Math.Abs(traceInfo.YZero / traceInfo.YResolution);
                var zero = (2048f - valueOfZero) * traceInfo.YResolution;
                traceInfo.Yat0 = zero - (traceInfo.YScale * traceInfo.YDivisions / 2f);

                if (log.IsEnabled(LogEventLevel.Debug))
                {
                    log.Debug("traceInfo:" + traceInfo);
                    log.Debug("traceData:" + traceData);
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "DecodeTraceDataBlock");
            }

            return false;
        }
    }
}
