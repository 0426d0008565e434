/*
 * Holds one instrument trace, identified by a SelmetraWaveformID, and turns its raw bytes into
 * usable data. AddBlock stores copies of the raw admin and data blocks. Decode then parses them
 * into traceInfo (units, scales, zero points, timestamp) and traceData (sample format, the
 * OverLoad, UnderLoad and Invalid values, sample count and samples), which the properties expose.
 * ConvertToReferenceWaveform reads traceData and builds a byte message of resampled points, so the
 * data block must be decoded, or TraceData set, before it is called. The decode methods are
 * protected and virtual, so a subclass can read a different block layout.
 */
using System;
using System.Linq;
using System.Text;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class SelmetraWaveform
    {
        #region fields

        // header data
        protected TraceInfoType traceInfo;

        // waveform data
        protected TraceDataType traceData;

        // identification
        protected SelmetraWaveformID traceId;

        /// <summary>
        /// raw data from instrument - to be decoded later on demand
        /// </summary>
        protected byte[] rawTraceAdminBlock;
        /// <summary>
        /// Copy of the data block passed to AddBlock, parsed by DecodeTraceDataBlock. Both raw
        /// blocks stay null until AddBlock receives a non-null array.
        /// </summary>
        protected byte[] rawTraceDataBlock;

        /// <summary>
        /// Logger is per instance but bound to this type, so every message carries the
        /// SelmetraWaveform context.
        /// </summary>
        readonly ILogger log = Log.ForContext<SelmetraWaveform>();

        #endregion fields


        #region constructor

        /// <summary>
        /// Only the id is set here. traceInfo and traceData get their content from Decode or from
        /// the TraceInfo and TraceData setters.
        /// </summary>
        public SelmetraWaveform(SelmetraWaveformID traceId)
        {
            this.traceId = traceId;
        }

        #endregion constructor


        #region properties

        public DateTime TimeStamp
        {
            get { return this.traceInfo.TimeStamp; }
        }

        public TraceInfoType TraceInfo
        {
            get { return this.traceInfo; }
            set { this.traceInfo = value; }
        }

        /// <summary>
        /// A value set here replaces the decoded data, and ConvertToReferenceWaveform works on
        /// whatever this holds.
        /// </summary>
        public TraceDataType TraceData
        {
            get { return this.traceData; }
            set { this.traceData = value; }
        }

        public SelmetraWaveformID TraceId
        {
            get { return this.traceId; }
        }

        #endregion properties


        #region methods

        #region Decoding data:

        /// <summary>
        /// Receive data from instrument.
        /// </summary>
        /// <param name="rawAdminBlock">TraceAdminBlock data from instrument</param>
        /// <param name="rawDataBlock">TraceDataBlock data from instrument</param>
        /// <returns>true/false</returns>
        public bool AddBlock(byte[] rawAdminBlock, byte[] rawDataBlock)
        {
            bool result = false;

            try
            {
                // A null argument leaves the stored block unchanged, so the blocks can arrive in
                // separate calls, e.g. AddBlock(admin, null) followed by AddBlock(null, data). A
                // failing clone is logged and gives false instead of throwing.
                if (null != rawAdminBlock)
                {
                    this.rawTraceAdminBlock = (byte[])rawAdminBlock.Clone();
                }
                if (null != rawDataBlock)
                {
                    this.rawTraceDataBlock = (byte[])rawDataBlock.Clone();
                }

                result = true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Exception in adding raw trace blocks");
            }
            return result;
        }

        /// <summary>
        /// decode received data
        /// </summary>
        /// <returns>true/false</returns>
        public bool Decode()
        {
            // Result starts false, so with no admin block the method returns false even if the
            // data block decodes. &= uses the non-short-circuit &, so the data block is still
            // decoded after the admin block fails. Admin failing and data succeeding gives false
            // with traceData filled. Both succeeding gives true, and so does the admin block
            // alone.
            bool result = false;


            if (null != this.rawTraceAdminBlock)
            {
                result = DecodeTraceAdminBlock();
            }
            if (null != this.rawTraceDataBlock)
            {
                result &= DecodeTraceDataBlock();
            }

            return result;
        }

        // convert to reference waveform
        /// <summary>
        /// The resulting sample count of a reference waveform.
        /// </summary>
        public virtual short ReferenceWaveformSampleCount => 300;
        /// <summary>
        /// Convert to reference waveform using the Resampler
        /// </summary>
        public virtual byte[] ConvertToReferenceWaveform()
        {
            try
            {
                // Only the four traces and their four envelope variants are accepted. Any other id
                // throws, and the catch below logs and rethrows it.
                if (traceId != SelmetraWaveformID.TraceA && traceId != SelmetraWaveformID.TraceB
                    && traceId != SelmetraWaveformID.TraceC && traceId != SelmetraWaveformID.TraceD
                    && traceId != SelmetraWaveformID.TraceAEnvelope && traceId != SelmetraWaveformID.TraceBEnvelope
                    && traceId != SelmetraWaveformID.TraceCEnvelope && traceId != SelmetraWaveformID.TraceDEnvelope)
                {
                    throw new ArgumentException($"Invalid waveform type {traceId} for converting to reference waveform");
                }

                IDeque<byte> msgBytes = new Deque<byte>();

                // The message header starts with the Value byte of a SampleFormat built from
                // false, 1 and TraceType.Waveform. Three fixed bytes and the encoded point count
                // follow, and the count is the same number the resampler is given.
                SampleFormat referenceFormat = new SampleFormat(false, 1, TraceType.Waveform);
                msgBytes.PushBack(referenceFormat.Value);
                msgBytes.PushBack(0xF7);
                msgBytes.PushBack(9);
                msgBytes.PushBack(0);
                msgBytes.PushArray(NetworkByteOrder.EncodeInt16(ReferenceWaveformSampleCount));

                (int, int)[] sampleArray = new (int, int)[traceData.NumberOfSamples];
                // Each sample becomes a pair. With one value per sample the value is duplicated:
                // 500 values for 500 samples give (v0, v0), (v1, v1) and so on. With two values
                // per sample, consecutive values pair up: 1000 values for 500 samples give (v0,
                // v1), (v2, v3) and so on. The 2L below keeps the doubling in long arithmetic so
                // it can't overflow int.
                if (traceData.Samples.Length == traceData.NumberOfSamples)
                {
                    for (int i = 0; i < traceData.NumberOfSamples; ++i)
                    {
                        sampleArray[i] = (traceData.Samples[i], traceData.Samples[i]);
                    }
                } else if (traceData.Samples.Length == 2L*traceData.NumberOfSamples)
                {
                    for (int i = 0; i < traceData.NumberOfSamples; ++i)
                    {
                        sampleArray[i] = (traceData.Samples[i*2], traceData.Samples[i*2+1]);
                    }
                }
                else
                {
                    // Any other ratio is rejected, e.g. 1500 values for 500 samples is reported as
                    // 1.5.
                    throw new NotImplementedException($"unexpected sample size {(double)traceData.Samples.Length/traceData.NumberOfSamples}");
                }

                Resampler resampler = new Resampler();
                var tuples = resampler.Resample(sampleArray, ReferenceWaveformSampleCount);
               
                // Convert gets each resampled value together with the source trace's Signed and
                // BytesPerValue, and its result is pushed as a single byte.
                var encoder = new SampleFormatUInt8Encoder();
                var refSamples = tuples.Select(sample => (
                    encoder.Convert(sample.Item1, traceData.SampleFormat.Signed, traceData.SampleFormat.BytesPerValue),
                    encoder.Convert(sample.Item2, traceData.SampleFormat.Signed, traceData.SampleFormat.BytesPerValue)
                    ))
                    .ToArray();

                // Two bytes per point, in pair order: with the default 300 points that is 600
                // bytes after the header.
                foreach (var sample in refSamples)
                {
                    msgBytes.PushBack(sample.Item1);
                    msgBytes.PushBack(sample.Item2);
                }

                log.Debug($"waveform {traceData.SampleFormat} with {traceData.NumberOfSamples} samples converted to reference waveform {referenceFormat} with {ReferenceWaveformSampleCount} samples");
                return msgBytes.PopArray();
            }
            catch (Exception ex)
            {
                log.Error(ex, $"converting to uint8 reference waveform from signed={traceData.SampleFormat?.Signed} bytesPerValue={traceData.SampleFormat?.BytesPerValue} failed");
                // throw; rethrows the original exception with its stack trace, so callers still
                // see the failure after it has been logged.
                throw;
            }
        }


        protected virtual bool DecodeTraceAdminBlock()
        {
            bool result = false;

            var currentIdx = 0;
            try
            {
                if (null != this.rawTraceAdminBlock)
                {
                    // Offsets 0, 1 and 2 hold TraceResult, YUnit and XUnit as single bytes, so
                    // YDivisions starts at offset 3.
                    this.traceInfo.TraceResult = this.rawTraceAdminBlock[currentIdx];
                    currentIdx += 1;
                    this.traceInfo.YUnit = (SelmetraUnitId)this.rawTraceAdminBlock[currentIdx];
                    currentIdx += 1;
                    this.traceInfo.XUnit = (SelmetraUnitId)this.rawTraceAdminBlock[currentIdx];
                    currentIdx += 1;

                    // Multi-byte fields pass currentIdx by ref to the converter, and the fixed
                    // step after each call advances it. These steps encode the block layout, so
                    // changing one shifts every later field, the timestamp included.
                    this.traceInfo.YDivisions = (int)SelmetraDataConverter.BinToUShort(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 2;
                    this.traceInfo.XDivisions = (int)SelmetraDataConverter.BinToUShort(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 2;
                    this.traceInfo.YScale = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 3;
                    this.traceInfo.XScale = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 3;
                    this.traceInfo.YStep = (byte)rawTraceAdminBlock[currentIdx];
                    currentIdx += 1;
                    this.traceInfo.XStep = (byte)rawTraceAdminBlock[currentIdx];
                    currentIdx += 1;
                    this.traceInfo.YZero = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 3;
                    this.traceInfo.XZero = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 3;
                    this.traceInfo.YResolution = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 3;
                    this.traceInfo.XResolution = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 3;
                    this.traceInfo.Yat0 = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 3;
                    this.traceInfo.Xat0 = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, ref currentIdx);
                    currentIdx += 3;

                    // The timestamp is 14 UTF-8 characters: a four-digit year, then two digits
                    // each for month, day, hour, minute and second, with no separators. Any other
                    // text throws FormatException, which the catch turns into false.
                    String timeStr = Encoding.UTF8.GetString(rawTraceAdminBlock, currentIdx, 14);
                    traceInfo.TimeStamp = DateTime.ParseExact(timeStr, "yyyyMMddHHmmss", null);

                    // The check avoids building the message, including traceInfo's string form,
                    // unless Verbose logging is on.
                    if (log.IsEnabled(LogEventLevel.Verbose))
                    {
                        log.Verbose($"TraceAdminBlock decoded to {traceInfo}");
                    }
                    result = true;
                }
                else
                {
                    log.Error("TraceAdminBlock empty"); 
                }
            }
            catch (Exception ex)
            {
                // A short block or a bad timestamp lands here, but the traceInfo fields assigned
                // before the failure keep their new values.
                log.Error(ex, "Exception in decoding TraceAdminBlock");
            }
            return result;
        }


        protected virtual bool DecodeTraceDataBlock()
        {
            bool result = false;

            int idx = 0;
            try
            {
                if (null != this.rawTraceDataBlock)
                {
                    int currentIdx = 0;
                    // Byte 0 is the sample format. Its Signed and BytesPerValue decide how every
                    // later value is read.
                    this.traceData.SampleFormat = new SampleFormat(this.rawTraceDataBlock[currentIdx]);
                    currentIdx += 1;
                    // currentIdx is passed by value here, so only the += lines move it. OverLoad,
                    // UnderLoad and Invalid are each BytesPerValue bytes wide.
                    this.traceData.OverLoad = SelmetraDataConverter.BinToInt((byte[])this.rawTraceDataBlock, currentIdx, this.traceData.SampleFormat.Signed, this.traceData.SampleFormat.BytesPerValue);
                    currentIdx += this.traceData.SampleFormat.BytesPerValue;
                    this.traceData.UnderLoad = SelmetraDataConverter.BinToInt((byte[])this.rawTraceDataBlock, currentIdx, this.traceData.SampleFormat.Signed, this.traceData.SampleFormat.BytesPerValue);
                    currentIdx += this.traceData.SampleFormat.BytesPerValue;
                    this.traceData.Invalid = SelmetraDataConverter.BinToInt((byte[])this.rawTraceDataBlock, currentIdx, this.traceData.SampleFormat.Signed, this.traceData.SampleFormat.BytesPerValue);
                    currentIdx += this.traceData.SampleFormat.BytesPerValue;
                    // The count is two bytes read with signed false. With BytesPerValue 2, samples
                    // therefore start at offset 1 + 3*2 + 2 = 9.
                    this.traceData.NumberOfSamples = SelmetraDataConverter.BinToInt((byte[])this.rawTraceDataBlock, currentIdx, false, 2);
                    currentIdx += 2;

                    // The product is computed in long to avoid int overflow. For example, 1000
                    // samples with 2 values per sample at 2 bytes each give 2000 values, needing
                    // 4000 bytes from offset 9. ConvertToReferenceWaveform relies on this length
                    // being one or two times NumberOfSamples.
                    long valCt = (long)traceData.NumberOfSamples*traceData.SampleFormat.TraceType.NumberOfValuesPerSample();
                    this.traceData.Samples = new Int32[valCt];
                    while ( idx < valCt )
                    {
                        traceData.Samples[idx] = SelmetraDataConverter.BinToInt(rawTraceDataBlock, currentIdx, traceData.SampleFormat.Signed, traceData.SampleFormat.BytesPerValue);

                        currentIdx += this.traceData.SampleFormat.BytesPerValue;
                        idx++;
                    }

                    log.Debug($"TraceDataBlock: Type={traceData.SampleFormat.TraceType}, Signed={traceData.SampleFormat.Signed}, BytesPerValue={traceData.SampleFormat.BytesPerValue}, NumberOfSamples={traceData.NumberOfSamples}, ValuesPerSample={traceData.SampleFormat.TraceType.NumberOfValuesPerSample()}");
                    result = true;
                }
                else
                {
                    log.Error("TraceDataBlock empty");
                }
            }
            catch (Exception ex)
            {
                // traceData keeps whatever was assigned before the failure. With a too-short
                // block, Samples is already the new array, and its unread entries are 0.
                log.Error(ex, "SelmetraWaveform::DecodeTraceDataBlock -- Exception in decoding TraceDataBlock");
            }

            return result;
        }


        #endregion Decoding data

        #endregion methods
    }
}
