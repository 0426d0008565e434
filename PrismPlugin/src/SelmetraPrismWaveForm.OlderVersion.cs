/*
 * Decodes Prism trace records from a binary blob into the inherited traceInfo and traceData, and
 * encodes the sample header back to bytes. DecodeAdminAndSamplesData walks one record at a
 * caller-held offset: it copies the admin fields and then the data-block fields into deques,
 * stores them as rawTraceAdminBlock and rawTraceDataBlock, and passes each to
 * DecodeTraceAdminBlock and DecodeTraceDataBlock, which parse those compact arrays by fixed index.
 * TryDecodeAdminData and TryDecodeTraceData feed the same two decoders from arrays already in
 * compact form. The admin block has to be decoded before the data block, because the scale and
 * zero values the data decoders compute read the resolutions, zeros and division counts the admin
 * decoder stores. The signed and bytesPerValue values set by the data decoders are the widths the
 * encoders later write with.
 */
using System;

using System.Globalization;
using Microsoft.Win32;

using System.Text;

using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;

namespace PrismPlugin
{
    /// <summary>
    /// Prism waveform built on the inherited fields rawTraceAdminBlock, rawTraceDataBlock,
    /// traceInfo, traceData, signed, bytesPerValue and valuesPerSample, which the methods here read
    /// and write as shared state.
    /// </summary>
    public class SelmetraPrismWaveForm : SelmetraWaveform
    {
        /// <summary>
        /// Set once in the constructor; when true, DecodeTraceAdminBlock replaces the year
        /// characters of the recorded timestamp with the current year.
        /// </summary>
        private readonly bool useTimeStampAdjustment;
        /// <summary>
        /// Multiplier in the YScale formula 1000 * YResolution * PrismYPrecission / YDivisions;
        /// with YResolution 0.01 and 10 divisions it gives 3.2.
        /// </summary>
        private const float PrismYPrecission = 3.2F;
        /// <summary>
        /// Gates most of the Debug logging in the decoders; the summary line at the end of
        /// DecodeTraceDataBlock is logged regardless of this flag.
        /// </summary>
        public bool tracedecoding = true;
        /// <summary>
        /// useTSAdjust is kept for DecodeTraceAdminBlock; traceId goes to the base class and is
        /// checked later by ConvertToReferenceWaveform.
        /// </summary>
        public SelmetraPrismWaveForm(SelmetraWaveformID traceId, bool useTSAdjust)
            : base(traceId)
        {
            useTimeStampAdjustment = useTSAdjust;
        }
        /// <summary>
        /// Stores a copy of adminData as the compact admin block and decodes it, so later changes
        /// to the caller's array do not alter the stored block. The array must already be in the
        /// 31-byte layout DecodeTraceAdminBlock reads, starting at the trace process byte; a null
        /// argument throws here because Clone is called outside any try.
        /// </summary>
        public bool TryDecodeAdminData(byte[] adminData)
        {
            rawTraceAdminBlock = (byte[])adminData.Clone();

            return DecodeTraceAdminBlock();
        }
        /// <summary>
        /// Same pattern for the sample block: the array must start at the sample-format byte,
        /// without the three marker bytes, the length field or the two trailing bytes.
        /// </summary>
        public bool TryDecodeTraceData(byte[] traceData)
        {
            rawTraceDataBlock = (byte[])traceData.Clone();

            return DecodeTraceDataBlock();
        }
        /// <summary>
        /// Parses one admin block and the data block after it, starting at offset, and leaves
        /// offset just past the last byte consumed so the caller can continue with the next record
        /// in the same blob. Returns true only when the data block decodes; a missing admin marker
        /// returns false with offset still at that marker, and the caller's timeStamp replaces the
        /// time parsed from the record.
        /// </summary>
        public bool DecodeAdminAndSamplesData(byte[] binaryBlock, ref int offset, DateTime timeStamp)
        {
            bool result = false;
            int count;

            // Collects each block's field bytes, without markers, length fields or trailing bytes,
            // to form the compact arrays the decode methods parse; it is cleared between the two
            // blocks.
            IDeque<byte> dataBuff = new Deque<byte>();
            try
            {
                if (tracedecoding)
                    log.Debug("SelmetraPrismWaveForm::DecodeAdminAndSamplesData - START. Binary blob size is " + binaryBlock.Length + ". Initial offset is " + offset);
                // The admin block marker is 0x23 0x30 0x80; if fewer than three bytes remain, the
                // index access throws and the catch below logs it.
                if (binaryBlock[offset] != 0x23 ||
                    binaryBlock[offset + 1] != 0x30 || binaryBlock[offset + 2] != 0x80)
                {
                    return false;
                }

                // offset moves past the marker only after all three bytes match.
                offset += 3;

                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - header bytes check passed.. Offset is " + offset);

                // The length field is only logged; field positions come from the fixed layout, not
                // from this value.
                ushort blockLength = SelmetraDataConverter.BinToUShort(binaryBlock, offset);//2bytes
                offset += 2;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - blockLength = " + blockLength + ". Offset is " + offset);
                byte checkSum = 
                    0;
                // Five single-byte fields follow, trace process, trace result, misc setup, Y unit
                // and X unit, matching indices 0 to 4 that DecodeTraceAdminBlock reads.
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - trace process = " + binaryBlock[offset - 1] + ". Offset is " + offset);

                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset ++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - trace result = " + binaryBlock[offset - 1] + ". Offset is " + offset);

                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset ++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - misc setup = " + binaryBlock[offset - 1] + ". Offset is " + offset);

                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset ++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - Y unit = " + binaryBlock[offset - 1] + ". Offset is " + offset);

                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset ++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - X unit = " + binaryBlock[offset - 1] + ". Offset is " + offset);

                // Four 3-byte values follow, Y zero, X zero, Y resolution and X resolution;
                // DecodeTraceAdminBlock decodes them with BinToFloat at indices 5, 8, 11 and 14 of
                // the compact array.
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - Y zero loaded. Offset is " + offset);
 
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - X zero loaded. Offset is " + offset);

                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - YResolution zero loaded. Offset is " + offset);

                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                checkSum += binaryBlock[offset]; dataBuff.PushBack(binaryBlock[offset]); //1byte
                offset++;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - XResolution zero loaded. Offset is " + offset);
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - Going Parse timestamp. 14 bytes. Offset is " + offset + ". block length is " + blockLength);
                // The timestamp is 14 characters in yyyyMMddHHmmss form; this string is only
                // logged, and the same bytes are appended below so DecodeTraceAdminBlock can parse
                // them at index 17.
                string dateTime = Encoding.UTF8.GetString(binaryBlock, offset, 14);
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - Raw TimeStamp string is " + dateTime);
                for (count = 0; count < 14; count++) //14 bytes
                {
                    checkSum += binaryBlock[offset + count];
                    dataBuff.PushBack(binaryBlock[offset + count]);
                }
                offset += 14;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - Timestamp data were loaded.Offset is " + offset);
                byte checkSum16Low = binaryBlock[offset];//1byte
                SelmetraDataConverter.BinToUShort(binaryBlock, offset); //2byte
                // The two bytes after the timestamp are stepped over and not added to the compact
                // block.
                offset += 1;
                offset += 1;
                if (tracedecoding)
                    log.Debug("--TraceAdminBlock - checksum loaded . Offset is " + offset);

                // The compact admin block is 5 + 4 * 3 + 14 = 31 bytes.
                rawTraceAdminBlock = dataBuff.PopArray();
                if (tracedecoding)
                    log.Debug("--DecodeAdminAndSamplesData - TraceAdminBlock loaded. going decode . Offset is " + offset);

                // A decode failure, such as a timestamp that does not parse, ends the method with
                // false and offset already past the admin block.
                if (!DecodeTraceAdminBlock())
                {
                    return false;
                }

                if (tracedecoding)
                    log.Debug("--DecodeAdminAndSamplesData - TraceAdminBlock loaded and decoded. Offset is " + offset);
                // Replaces the timestamp DecodeTraceAdminBlock parsed from the record with the
                // caller's value.
                traceInfo.TimeStamp = timeStamp;
            }
            catch (Exception ex)
            {
                // After logging, parsing moves on to the data block, so its marker is checked at
                // whatever offset had been reached when the exception was thrown.
                log.Error("Exception in decoding TraceAdminBlock", ex);
            }
            try
            {
                dataBuff.Clear();
                // The data block marker is 0x23 0x30 0x81; a mismatch returns false with offset
                // pointing at it.
                if (binaryBlock[offset] != 0x23 ||
                    binaryBlock[offset + 1] != 0x30 || binaryBlock[offset + 2] != 0x81)
                {
                    return false;
                }
                offset += 3;
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - header bytes check passed.. Offset is " + offset);

                ushort blockLength = SelmetraDataConverter.BinToUShort(binaryBlock, offset); //2bytes
                offset += 2;
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - blockLength = " + blockLength + ". Offset is " + offset);

                // Sample-format byte: bit 7 marks signed values, bits 4 to 6 give the TraceType
                // and bits 0 to 2 the byte width of every value. For 0x92 that is signed, type
                // field 1 and 2 bytes per value.
                byte bTemp = binaryBlock[offset];//1 byte
                signed = (bTemp & 0x80) > 0;
                bytesPerValue = bTemp & 0x07;
                // SampleFormat keeps the raw byte, so the encoders can write it back unchanged.
                traceData.SampleFormat = bTemp;
                traceData.Type = (TraceType)((bTemp & 0x70) >> 4);
                dataBuff.PushBack(binaryBlock[offset]);
                offset += 1;
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - sampleFormat = " + bTemp + ". bytesPerValue is " + bytesPerValue + ". Offset is " + offset);

                // OverLoad, UnderLoad and Invalid each take bytesPerValue bytes, so with a width
                // of 2 they span six bytes.
                traceData.OverLoad = SelmetraDataConverter.BinToInt(binaryBlock, offset, signed, bytesPerValue);
                for (count = 0; count < bytesPerValue; count++)
                    dataBuff.PushBack(binaryBlock[offset + count]);
                offset += (ushort)bytesPerValue;
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - traceData.OverLoad = " + traceData.OverLoad + ". Offset is " + offset);

                traceData.UnderLoad = SelmetraDataConverter.BinToInt(binaryBlock, offset, signed, bytesPerValue);
                for (count = 0; count < bytesPerValue; count++)
                    dataBuff.PushBack(binaryBlock[offset + count]);
                offset += (ushort)bytesPerValue;
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - traceData.UnderLoad = " + traceData.UnderLoad + ". Offset is " + offset);

                traceData.Invalid = SelmetraDataConverter.BinToInt(binaryBlock, offset, signed, bytesPerValue);
                for (count = 0; count < bytesPerValue; count++)
                    dataBuff.PushBack(binaryBlock[offset + count]);
                offset += (ushort)bytesPerValue;
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - traceData.Invalid = " + traceData.Invalid + ". Offset is " + offset);
                
                // The sample count is always a 2-byte unsigned field, independent of
                // bytesPerValue.
                traceData.NumberOfSamples = SelmetraDataConverter.BinToInt(binaryBlock, offset, false, 2);
                dataBuff.PushBack(binaryBlock[offset]); dataBuff.PushBack(binaryBlock[offset + 1]);

                // Provisional scales from the admin values; when DecodeTraceDataBlock succeeds at
                // the end, it recomputes XScale, YScale and Yat0 and these are replaced. For 600
                // samples, XResolution 0.5 and 12 divisions, XScale here is 25.
                traceInfo.XScale = traceData.NumberOfSamples * traceInfo.XResolution / traceInfo.XDivisions;
                traceInfo.YScale = 1000 * traceInfo.YResolution * PrismYPrecission / traceInfo.YDivisions;

                // Yat0 is the Y zero in ADC counts, less half of a 4096-count range and five Y
                // divisions; YZero -1, YResolution 0.01 and YScale 3.2 give -100 - 2048 - 16 =
                // -2164.
                float yrange = 4096;
                float by0ADC = traceInfo.YZero / traceInfo.YResolution;
                float calculatedZero = by0ADC - yrange / 2 - 5f * traceInfo.YScale;
                traceInfo.Yat0 = calculatedZero;

                offset += 2;
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - traceData.NumberOfSamples = " + traceData.NumberOfSamples + ". Offset is " + offset);
                // Values per sample by trace type: BYTE 1, INTEGER 2, LONG 3, MIN_MAX 2; an
                // unknown type is logged and read as one value per sample.
                switch (traceData.Type)
                {
                    case TraceType.BYTE:
                        valuesPerSample = 1;
                        break;
                    case TraceType.INTEGER:
                        valuesPerSample = 2;
                        break;
                    case TraceType.LONG:
                        valuesPerSample = 3;
                        break;
                    case TraceType.MIN_MAX:
                        valuesPerSample = 2;
                        break;
                    default:
                        valuesPerSample = 1;
                        log.Error(string.Format("Unknown trace type: {0}", traceData.Type));
                        break;
                }
                // Total values to read; 300 INTEGER samples give 600 values, which at 2 bytes each
                // span 1200 bytes of the blob.
                long dataLength = traceData.NumberOfSamples * valuesPerSample;
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - Going load data : dataLength = " + dataLength + ". Offset is " + offset);
                
                // A zero count gives an empty array here; DecodeTraceDataBlock then rejects the
                // count and the method returns false.
                traceData.Samples = new int[dataLength];
                // Samples are decoded straight from the blob, and their bytes are also appended to
                // the compact block rebuilt for DecodeTraceDataBlock.
                for (long index = 0; index < dataLength; index++)
                {
                    traceData.Samples[index] = SelmetraDataConverter.BinToInt(binaryBlock, offset, signed, bytesPerValue);
                    for (count = bytesPerValue - 1; count >= 0; count--)
                        dataBuff.PushBack(binaryBlock[offset + count]);

                    offset += (ushort)bytesPerValue;
                }
                SelmetraDataConverter.BinToUShort(binaryBlock, offset);
                byte checksumLow = binaryBlock[offset];//1byte
                byte calcCecksum = 0;
                ushort calcCecksum1 = 0;
                for (count = 0x2B; count < Math.Min(1972, binaryBlock.Length); count++)
                {
                    calcCecksum1 += binaryBlock[count];
                    calcCecksum += binaryBlock[count];
                }
                if (tracedecoding)
                    log.Debug("++TraceDataBlock - load data loaded. Going skip 2 dummy bytes and DecodeTraceDataBlock: . Offset is " + offset);

                // Steps over the two bytes that end the data block, so offset points at whatever
                // follows this record.
                offset += 1;
                offset += 1;
                rawTraceDataBlock = dataBuff.PopArray();
                // Re-parses the compact block, which sets the final Samples, scale and zero values
                // and decides the method's result.
                result = DecodeTraceDataBlock();
                if (tracedecoding)
                    log.Debug("++TraceDataBlock -  DecodeTraceDataBlock done: . Offset is " + offset);
            }
            catch (Exception ex)
            {
                // Any exception here, such as an index past the end of the blob, is logged with
                // the last offset, and the method returns false because result has not been set
                // yet.
                log.Error("SelmetraPrismWaveForm::DecodeAdminAndSamplesData. Exception in TraceDataBlock. Last know offset was " + offset, ex);
            }
            return result;
        }

        /// <summary>
        /// Parses the 31-byte compact admin block into traceInfo by fixed index. Returns false when
        /// no block is stored or when any step throws, including a timestamp that does not match
        /// yyyyMMddHHmmss; fields parsed before a failure stay set.
        /// </summary>
        protected override bool DecodeTraceAdminBlock()
        {
            bool result = false;
            string dateTime = string.Empty;
            int count = 0;

            try
            {
                if (rawTraceAdminBlock != null)
                {
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - START rawTraceAdminBlock length is  " + 
                            rawTraceAdminBlock.Length + ". Offset is " + count);

                    // count is the read index into the compact block and starts at the trace
                    // process byte.
                    traceInfo.TraceProcess = rawTraceAdminBlock[count];
                    count++;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - TraceProcess " + 
                            traceInfo.TraceProcess + ". Offset is " + count);

                    traceInfo.TraceResult = rawTraceAdminBlock[count];
                    count++;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - TraceResult " + 
                            traceInfo.TraceResult + ". Offset is " + count);

                    traceInfo.MiscSetup = rawTraceAdminBlock[count];
                    count++;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - MiscSetup " + 
                            traceInfo.MiscSetup + ". Offset is " + count);

                    traceInfo.YUnit = (SelmetraUnitID)rawTraceAdminBlock[count];
                    count++;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - YUnit " + 
                            traceInfo.YUnit + ". Offset is " + count);

                    traceInfo.XUnit = (SelmetraUnitID)rawTraceAdminBlock[count];
                    count++;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - XUnit " + 
                            traceInfo.XUnit + ". Offset is " + count);
                        
                    // Each float takes three bytes in this layout, so count steps by 3.
                    traceInfo.YZero = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, count); 
                    count += 3;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - YZero " + 
                            traceInfo.YZero.ToString(CultureInfo.InvariantCulture) + ". Offset is " + count);

                    traceInfo.XZero = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, count); 
                    count += 3;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - XZero " + 
                            traceInfo.XZero.ToString(CultureInfo.InvariantCulture) + ". Offset is " + count);

                    traceInfo.YResolution = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, count);
                    // YStep and XStep are fixed at 1 whenever the matching resolution is read.
                    traceInfo.YStep = 1; 
                    count += 3;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - YResolution " + 
                            traceInfo.YResolution.ToString(CultureInfo.InvariantCulture) + ". Offset is " + count);
                    
                    traceInfo.XResolution = SelmetraDataConverter.BinToFloat(rawTraceAdminBlock, count);
                    traceInfo.XStep = 1; 
                    count += 3;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - XResolution " + 
                            traceInfo.XResolution.ToString(CultureInfo.InvariantCulture) + ". Offset is " + count);

                    // The 14 timestamp characters start at index 17, after the five single bytes
                    // and the four 3-byte values.
                    dateTime = Encoding.UTF8.GetString(rawTraceAdminBlock, count, 14);
                    if (tracedecoding)
                        log.Debug("--**TraceAdminBlock - Raw TimeStamp string is " + dateTime + 
                        ". useTimeStampAdjustment is " + useTimeStampAdjustment.ToString() + ". Offset is " + count);

                    string _TSD = (string)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Selmetra\\SelmetraView2\\DataPath", "TSD", null);
                    
                    // The first four characters are replaced by DateTime.Now.Year, so only month,
                    // day and time come from the record; a leap-day record can then fail to parse
                    // in a non-leap year.
                    if (useTimeStampAdjustment)
                    {
                        dateTime = DateTime.Now.Year + dateTime.Substring(4);
                    }
                    if (tracedecoding)
                        log.Debug("--**TraceAdminBlock - Going parse timestamp " + dateTime + 
                            " using by using command DateTime.ParseExact(dateTime, yyyyMMddHHmmss, null).");
                    // ParseExact with a null provider uses the current culture and throws
                    // FormatException when the string does not fit the pattern or names an invalid
                    // date; the catch below turns that into a false result.
                    traceInfo.TimeStamp = DateTime.ParseExact(dateTime, "yyyyMMddHHmmss", null);
                    if (tracedecoding)
                        log.Debug("--**TraceAdminBlock - Parsed timestamp is " + traceInfo.TimeStamp);
                    // Grid of 10 vertical and 12 horizontal divisions; the scales set here span
                    // the whole grid, resolution times divisions, and are replaced when a data
                    // block is decoded afterwards.
                    traceInfo.YDivisions = 10;
                    traceInfo.XDivisions = 12;
                    traceInfo.XScale = traceInfo.XResolution * traceInfo.XDivisions;
                    traceInfo.YScale = traceInfo.YResolution * traceInfo.YDivisions;
                    if (tracedecoding)
                        log.Debug("--**DecodeTraceAdminBlock - DONE");

                    result = true;
                }
                else
                {
                    log.Error("TraceAdminBlock empty");
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in decoding TraceAdminBlock", ex);
            }

            return result;
        }

        /// <summary>
        /// Copies the sample header values and a clone of the sample array from other, so later
        /// edits to either array do not affect the other. Type, signed, bytesPerValue,
        /// valuesPerSample and traceInfo keep this instance's values, and a null Samples on other
        /// throws because nothing here catches it.
        /// </summary>
        public override bool ReplaceSamples(SelmetraWaveform other)
        {
            traceData.SampleFormat = other.TraceData.SampleFormat;
            traceData.OverLoad = other.TraceData.OverLoad;
            traceData.UnderLoad = other.TraceData.UnderLoad;
            traceData.Invalid = other.TraceData.Invalid;
            traceData.NumberOfSamples = other.TraceData.NumberOfSamples;
            traceData.Samples = (int[])other.TraceData.Samples.Clone();

            return true;
        }

        /// <summary>
        /// Serializes traceData into binData only for the eight IDs listed below; any other ID
        /// returns false with binData null. The layout is the format byte, then OverLoad,
        /// UnderLoad, Invalid and NumberOfSamples at bytesPerValue bytes each, then two bytes per
        /// sample.
        /// </summary>
        public override bool ConvertToReferenceWaveform(out byte[] binData)
        {
            bool result = false;
            int count = 0;
            byte[] bytes;
            IDeque<byte> memBuilder = new Deque<byte>();

            binData = null;

            try
            {
                if (traceId == SelmetraWaveformID.POD ||
                    traceId == SelmetraWaveformID.HORIZ_PRESSURE ||
                    traceId == SelmetraWaveformID.DPU ||
                    traceId == SelmetraWaveformID.GRID ||
                    traceId == SelmetraWaveformID.REF_POD ||
                    traceId == SelmetraWaveformID.REF_HORIZ_PRESSURE ||
                    traceId == SelmetraWaveformID.REF_DPU ||
                    traceId == SelmetraWaveformID.REF_GRID)
                {
                    memBuilder.PushBack(traceData.SampleFormat);

                    SelmetraDataConverter.IntToBin(traceData.OverLoad, bytesPerValue, out bytes);
                    memBuilder.PushArray(bytes);

                    SelmetraDataConverter.IntToBin(traceData.UnderLoad, bytesPerValue, out bytes);
                    memBuilder.PushArray(bytes);

                    SelmetraDataConverter.IntToBin(traceData.Invalid, bytesPerValue, out bytes);
                    memBuilder.PushArray(bytes);

                    SelmetraDataConverter.IntToBin((int)traceData.NumberOfSamples, bytesPerValue, out bytes);
                    memBuilder.PushArray(bytes);

                    count = traceData.Samples.Length;
                    for (int index = 0; index < count; index++)
                    {
                        // Each sample contributes index 1 and then index 0 of the IntToBin output;
                        // if IntToBin returns fewer than two bytes, the index 1 access throws and
                        // the catch below returns false.
                        SelmetraDataConverter.IntToBin(traceData.Samples[index], bytesPerValue, out bytes);
                        memBuilder.PushBack(bytes[1]);
                        memBuilder.PushBack(bytes[0]);
                    }

                    binData = memBuilder.PopArray();

                    result = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in converting to reference waveform", ex);
            }

            return result;
        }

        /// <summary>
        /// Builds the sample-format byte and the OverLoad, UnderLoad and Invalid values, each
        /// bytesPerValue bytes wide, into outArray, using the width set by the last data decode.
        /// </summary>
        public override bool EncodeTraceDataBlock(out byte[] outArray)
        {
            byte[] intArray;
            outArray = null;

            bool result = false;
            IDeque<byte> memBuilder = new Deque<byte>();
            memBuilder.PushBack(traceData.SampleFormat);

            SelmetraDataConverter.IntToBin(traceData.OverLoad, bytesPerValue, out intArray);
            memBuilder.PushArray(intArray);

            SelmetraDataConverter.IntToBin(traceData.UnderLoad, bytesPerValue, out intArray);
            memBuilder.PushArray(intArray);

            SelmetraDataConverter.IntToBin(traceData.Invalid, bytesPerValue, out intArray);
            memBuilder.PushArray(intArray);

            outArray = memBuilder.PopArray();
            return result;
        }

        /// <summary>
        /// Parses the compact data block, which holds a format byte, three limit values of
        /// bytesPerValue bytes, a 2-byte sample count and then count * valuesPerSample values, and
        /// fills traceData before deriving the display scales. Returns false when no block is
        /// stored, when the count is zero or when a step throws; anything set before the failure
        /// stays set.
        /// </summary>
        protected override bool DecodeTraceDataBlock()
        {
            bool result = false;
            int arrIndex = 0;
            byte sampleFormat = 0;
            long dataLength = 0;

            int num = 0;

            try
            {
                if (rawTraceDataBlock != null)
                {
                    /*
                     a byte: - sampleformat
                     3 integers: OverLoad, UnderLoad, Invalid
                     */
                    arrIndex = 0;
                    if (tracedecoding)
                        log.Debug("++**DecodeTraceDataBlock - START rawTraceDataBlock length is  " + rawTraceDataBlock.Length + ". Offset is " + arrIndex);
                    // Uses the same bit layout as the format byte in DecodeAdminAndSamplesData;
                    // the signed and bytesPerValue values set here are what the encoders write
                    // with later.
                    sampleFormat = rawTraceDataBlock[arrIndex];
                    signed = (sampleFormat & 0x80) > 0;
                    bytesPerValue = sampleFormat & 0x07;
                    traceData.SampleFormat = sampleFormat;
                    traceData.Type = (TraceType)((sampleFormat & 0x70) >> 4);
                    arrIndex++;
                    if (tracedecoding)
                        log.Debug("++**DecodeTraceDataBlock - Type is  " + traceData.Type + ". Offset is " + arrIndex);

                    traceData.OverLoad = SelmetraDataConverter.BinToInt(rawTraceDataBlock, arrIndex, signed, bytesPerValue);
                    arrIndex += bytesPerValue;
                    if (tracedecoding)
                        log.Debug("++**DecodeTraceDataBlock - OverLoad is  " + traceData.OverLoad + ". Offset is " + arrIndex);

                    traceData.UnderLoad = SelmetraDataConverter.BinToInt(rawTraceDataBlock, arrIndex, signed, bytesPerValue);
                    arrIndex += bytesPerValue;
                    if (tracedecoding)
                        log.Debug("++**DecodeTraceDataBlock - UnderLoad is  " + traceData.UnderLoad + ". Offset is " + arrIndex );

                    traceData.Invalid = SelmetraDataConverter.BinToInt(rawTraceDataBlock, arrIndex, signed, bytesPerValue);
                    arrIndex += bytesPerValue;
                    if (tracedecoding)
                        log.Debug("++**DecodeTraceDataBlock - Invalid is  " + traceData.Invalid + ". Offset is " + arrIndex );

                    // A zero count returns false before Samples is reassigned, so Samples keeps
                    // its previous contents.
                    traceData.NumberOfSamples = SelmetraDataConverter.BinToInt(rawTraceDataBlock, arrIndex, false, 2);
                    if (traceData.NumberOfSamples == 0)
                    {
                        if (tracedecoding)
                            log.Debug("++**DecodeTraceDataBlock - NumberOfSamples is 0 load FAILED");
                        return false;
                    }
                    arrIndex += 2;
                    if (tracedecoding)
                        log.Debug("++**DecodeTraceDataBlock - NumberOfSamples is  " + traceData.NumberOfSamples + ". Offset is " + arrIndex );

                    float yygain = 40.0F;
                    switch (traceData.Type)
                    {
                        case TraceType.BYTE:
                            valuesPerSample = 1;
                            break;
                        case TraceType.INTEGER:
                            valuesPerSample = 2;
                            yygain = 40;
                            break;
                        case TraceType.LONG:
                            valuesPerSample = 3;
                            break;
                        case TraceType.MIN_MAX:
                            valuesPerSample = 2;
                            break;
                        default:
                            valuesPerSample = 1;
                            log.Error(string.Format("Unknown trace type: {0}", traceData.Type));
                            break;
                    }

                    dataLength = traceData.NumberOfSamples * valuesPerSample;

                    if (tracedecoding)
                        log.Debug("++**DecodeTraceDataBlock -  Going load Data from buffer. dataLength is  " + dataLength + 
                            ". rawTraceDataBlockLength is " + rawTraceDataBlock.Length + ". Offset is " + arrIndex);
                    traceData.Samples = new int[dataLength];

                    int minADC = int.MaxValue;
                    int maxADC = int.MinValue;
                    for (; num < dataLength; num++)
                    {
                        traceData.Samples[num] = SelmetraDataConverter.BinToInt(
                            rawTraceDataBlock, arrIndex, signed, bytesPerValue);

                        minADC = Math.Min(minADC, traceData.Samples[num]);
                        maxADC = Math.Max(maxADC, traceData.Samples[num]);

                        arrIndex += bytesPerValue;
                    }
                    if (tracedecoding)
                        log.Debug("++**DecodeTraceDataBlock -  Data Loaded . Offset is " + arrIndex);

                    // XScale comes from the record's total duration, sample count times
                    // XResolution, passed to SmartNumber with PrismRecordingUtils.PRISMXDIVISIONS;
                    // 600 samples at 0.5 pass a total of 300.
                    float totalTime = traceData.NumberOfSamples * traceInfo.XResolution;
                    float XSCALE = PrismRecordingUtils.PRISMXDIVISIONS;
                    double TD = SmartNumber.CalculateTimeScalePerDivision(totalTime, (int)XSCALE);  
                    double testByGain = traceData.NumberOfSamples / yygain;
                    
                    traceInfo.XScale = (float)TD;

                    // YDivisions is the 10 set by DecodeTraceAdminBlock when that ran first; a
                    // zero YDivisions gives a non-finite float rather than an exception.
                    traceInfo.YScale = 1000 * traceInfo.YResolution * PrismYPrecission / traceInfo.YDivisions;
                    traceInfo.Yat0 = traceInfo.YZero;
                    traceInfo.Xat0 = traceInfo.XZero;

                    // Yat0 starts from the ADC midpoint 2048, shifted by the zero offset in counts
                    // and less five Y divisions: YZero -1, YResolution 0.01 and YScale 3.2 give
                    // curZero 100, y0ADC (2048 - 100) * 0.01 = 19.48 and Yat0 19.48 - 16 = 3.48.
                    // Because of Math.Abs, YZero 1 and -1 give the same result.
                    float curZero = Math.Abs(traceInfo.YZero / traceInfo.YResolution);
                    float y0ADC = (2048f /*ADCMIDLE*/ - curZero) * traceInfo.YResolution;
                    float YAt0 = y0ADC - 5 * traceInfo.YScale; // 5 divisions at 0 screen
                    traceInfo.Yat0 = YAt0;
                    log.Debug(string.Format("TraceDataBlock Decoded: Type={0}, Signed={1}, BytesPerValue={2}, NumberOfSamples={3}, ValuesPerSample={4}",
                        traceData.Type, signed, bytesPerValue, traceData.NumberOfSamples, valuesPerSample));

                    result = true;
                }
                else
                {
                    log.Error("TraceDataBlock empty");
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including reads past the end of the compact block, are logged with
                // the last index reached, and the method returns false.
                log.Error("SelmetraPrismWaveForm::DecodeTraceDataBlock. Exception in TraceDataBlock. Last know offset was " + arrIndex, ex);
            }

            return result;
        }
    }
}
