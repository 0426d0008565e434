/*
 * Decodes fixed binary records from a byte array into plain field holders. Each class has a
 * LoadFromBytes that reads its fields in wire order through BinaryUtils, moving a shared offset
 * passed by ref, and passes the same array and offset to its nested records. One call on an outer
 * record therefore walks straight through all of its parts. The offset += n steps skip padding
 * bytes that hold no field, and the order of the reads, not the order the fields are declared in,
 * sets the layout. Most values stay private; only fn, actRcFileNum and rcFile are public.
 */
using System;
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace PrismPlugin
{
    /// <summary>
    /// Eight bytes on the wire if each read moves the offset by its type's width: a UInt16, a byte,
    /// one padding byte and an Int32. The exponent and mantissa are kept as raw values and are not
    /// combined into a number here.
    /// </summary>
    public class FLOAT10
    {
        private UInt16 underflow;
        private byte exponent;
        private Int32 mantissa;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out underflow);
            BinaryUtils.Read(input, ref offset, out exponent);
            // Skips the byte after the exponent so that the Int32 mantissa starts four bytes into
            // the record.
            offset += 1;
            BinaryUtils.Read(input, ref offset, out mantissa);


        }

    }

    /// <summary>
    /// A sixteen-byte record: three Int32 parts, a sign byte and three padding bytes, under the
    /// same width rule as FLOAT10.
    /// </summary>
    public class SIGNED_TIME
    {
        private Int32 seconds;
        private Int32 milliseconds;
        private Int32 microseconds;
        private Byte negative;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out seconds);
            BinaryUtils.Read(input, ref offset, out milliseconds);
            BinaryUtils.Read(input, ref offset, out microseconds);
            BinaryUtils.Read(input, ref offset, out negative);
            // Moves to the end of the 16-byte record; without this step every later field in a
            // containing record would be three bytes off.
            offset += 3;
        }

    }
    /// <summary>
    /// A ten-byte record: an eight-byte FLOAT10, a status byte and one padding byte. RFM_MRBUF_TYPE
    /// skips two more bytes after each one it reads.
    /// </summary>
    public class DOB_VALUE
    {
        private FLOAT10 value = new FLOAT10();
        private byte status;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            value.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out status);
            offset += 1;

        }

    }

    /// <summary>
    /// FLOAT10, status, 3 skipped bytes, then the time stamp, 12 bytes into the record.
    /// </summary>
    public class DOB_VALUE_WITH_TIME_STAMP
    {
        private FLOAT10 value = new FLOAT10();
        private byte status;
        private SIGNED_TIME timeStamp = new SIGNED_TIME();

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            value.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out status);
            // This gap is wider than the single pad byte DOB_VALUE skips, which puts the time
            // stamp at 12. The whole record takes 12 + 16 = 28 bytes.
            offset += 3;
            timeStamp.LoadFromBytes(input, ref offset);


        }

    }

    /// <summary>
    /// Two UInt16 values, four bytes, with no padding of its own; RFM_MRBUF_TYPE adds a two-byte
    /// skip after it.
    /// </summary>
    public class DOB_TR_UINT16_PAIR
    {
        private UInt16 minSample;
        private UInt16 maxSample;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out minSample);
            BinaryUtils.Read(input, ref offset, out maxSample);

        }

    }

    /// <summary>
    /// One file-table entry: a char field of 100 elements followed by an Int32. fn holds the text
    /// up to the first NUL.
    /// </summary>
    public class RFM_IF_TYPE
    {
        public string fn;
        private Int32 fd;
        private char[] fileName = new char[100];

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            // The name field is read first and fd after it, even though fd is declared first.
            BinaryUtils.ReadArray(input, ref offset, ref fileName);

            fn = new string(fileName);
            // Splitting on NUL and keeping the first part drops the padding, so a field holding
            // 'a', 'b' and then 98 NULs gives "ab". A name with no NUL keeps all 100 characters.
            string[] tmpFn = fn.Split(new char[] { '\0' });
            if (tmpFn.Length > 0)
                fn = tmpFn[0];
            BinaryUtils.Read(input, ref offset, out fd);
        }
    }

    /// <summary>
    /// Four FLOAT10 values (32 bytes), three UInt16 values and a byte, 39 bytes in all with no
    /// trailing padding. The next field therefore starts right after miscAdminStatus.
    /// </summary>
    public class MR_TR_TRACE_ADMIN
    {
        private FLOAT10 verticalScale = new FLOAT10();
        private FLOAT10 horizontalScale = new FLOAT10();
        private FLOAT10 verticalOffset = new FLOAT10();
        private FLOAT10 verticalResolution = new FLOAT10();
        private UInt16 gainCorrection;
        private UInt16 posOLValue;
        private UInt16 negOLValue;
        private byte miscAdminStatus;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            verticalScale.LoadFromBytes(input, ref offset);
            horizontalScale.LoadFromBytes(input, ref offset);
            verticalOffset.LoadFromBytes(input, ref offset);
            verticalResolution.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out gainCorrection);
            BinaryUtils.Read(input, ref offset, out posOLValue);
            BinaryUtils.Read(input, ref offset, out negOLValue);
            BinaryUtils.Read(input, ref offset, out miscAdminStatus);
        }
    }

    /// <summary>
    /// Reads a FLOAT10, the trace admin record, a status byte and three time-stamped values. Each
    /// nested load goes on from the offset the one before it left.
    /// </summary>
    public class MR_INFO_NUM
    {
        private FLOAT10 main = new FLOAT10();
        private MR_TR_TRACE_ADMIN mrTrace = new MR_TR_TRACE_ADMIN();
        private byte stauts;
        private DOB_VALUE_WITH_TIME_STAMP secMax = new DOB_VALUE_WITH_TIME_STAMP();
        private DOB_VALUE_WITH_TIME_STAMP secAvg = new DOB_VALUE_WITH_TIME_STAMP();
        private DOB_VALUE_WITH_TIME_STAMP secMin = new DOB_VALUE_WITH_TIME_STAMP();

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            main.LoadFromBytes(input, ref offset);
            mrTrace.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out stauts);
            secMax.LoadFromBytes(input, ref offset);
            secAvg.LoadFromBytes(input, ref offset);
            secMin.LoadFromBytes(input, ref offset);
        }
    }

    public class RFM_MRBUF_TYPE
    {
        private SByte channel;
        private SByte unit;
        private SByte characteristic;
        private byte nrOfHorScalings;
        private Int32 pack1;
        private Int64 index;
        private SIGNED_TIME time = new SIGNED_TIME();
        private FLOAT10 normalValue = new FLOAT10();
        private DOB_VALUE normalMaxValue = new DOB_VALUE();
        private DOB_VALUE normalMinValue = new DOB_VALUE();
        private byte stauts;
        private DOB_TR_UINT16_PAIR mrSample = new DOB_TR_UINT16_PAIR();

        /// <summary>
        /// With the widths above the record takes 72 bytes: 4 single bytes, pack1, index, 16 for
        /// the time, 8 for the value, 12 for each min/max value, 2 for status, and 6 for the sample
        /// pair with its pad.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out channel);
            BinaryUtils.Read(input, ref offset, out unit);
            BinaryUtils.Read(input, ref offset, out characteristic);
            BinaryUtils.Read(input, ref offset, out nrOfHorScalings);
            BinaryUtils.Read(input, ref offset, out pack1);
            BinaryUtils.Read(input, ref offset, out index);
            time.LoadFromBytes(input, ref offset);
            normalValue.LoadFromBytes(input, ref offset);
            normalMaxValue.LoadFromBytes(input, ref offset);
            // Each DOB_VALUE takes 12 bytes here: its own 10 plus these two padding bytes.
            offset += 2;
            normalMinValue.LoadFromBytes(input, ref offset);
            offset += 2;
            BinaryUtils.Read(input, ref offset, out stauts);
            // The status byte and this pad byte take two bytes ahead of the sample pair, which
            // then starts at byte 66.
            offset += 1;
            mrSample.LoadFromBytes(input, ref offset);
            // A trailing pad that brings the record to its 72 bytes, so the next record read from
            // the same offset starts in the right place.
            offset += 2;
        }
    }

    public class RFM_MR_INFO
    {
        private Int64[] eveLoc = new Int64[1024];
        private SByte unit;
        private SByte characteristic;
        private UInt32 eveNum;
        private FLOAT10 eveThreshold = new FLOAT10();
        public UInt32 actRcFileNum;

        public RFM_IF_TYPE[] rcFile = new RFM_IF_TYPE[500];
        private Int32 pack;
        private Int64 lastDataIndex;
        private SIGNED_TIME beginTime = new SIGNED_TIME();
        private SIGNED_TIME lastTime = new SIGNED_TIME();
        private SIGNED_TIME startupTime = new SIGNED_TIME();
        private FLOAT10 intervalF10 = new FLOAT10();
        private byte intervalIndex;
        private byte nrOfHorScalings;
        private FLOAT10 upScaleValue = new FLOAT10();
        private FLOAT10 lowScaleValue = new FLOAT10();
        private FLOAT10 upperValue = new FLOAT10();
        private FLOAT10 lowerValue = new FLOAT10();
        private MR_INFO_NUM mrNum = new MR_INFO_NUM();



        /// <summary>
        /// The tables have fixed sizes: 1024 Int64 event locations and 500 file entries are always
        /// read, whatever eveNum or actRcFileNum hold, so the offset always moves past the full
        /// tables.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out unit);
            BinaryUtils.Read(input, ref offset, out characteristic);
            // Two padding bytes after the two SByte fields put eveNum at byte 4 of the record.
            offset += 2;
            // eveNum is read before the eveLoc table, even though eveLoc is declared first.
            BinaryUtils.Read(input, ref offset, out eveNum);
            for (int i = 0; i < 1024; i++)
                BinaryUtils.Read(input, ref offset, out eveLoc[i]);
            eveThreshold.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out actRcFileNum);
            for (int i = 0; i < 500; i++)
            {
                // Each load replaces all 500 entries with new objects, so no entry from an earlier
                // load is kept.
                rcFile[i] = new RFM_IF_TYPE();
                rcFile[i].LoadFromBytes(input, ref offset);
            }
            BinaryUtils.Read(input, ref offset, out pack);
            BinaryUtils.Read(input, ref offset, out lastDataIndex);
            beginTime.LoadFromBytes(input, ref offset);
            lastTime.LoadFromBytes(input, ref offset);
            startupTime.LoadFromBytes(input, ref offset);
            intervalF10.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out intervalIndex);
            BinaryUtils.Read(input, ref offset, out nrOfHorScalings);
            // Two padding bytes after intervalIndex and nrOfHorScalings, before the four scale and
            // limit values.
            offset += 2;
            upScaleValue.LoadFromBytes(input, ref offset);
            lowScaleValue.LoadFromBytes(input, ref offset);
            upperValue.LoadFromBytes(input, ref offset);
            lowerValue.LoadFromBytes(input, ref offset);
            mrNum.LoadFromBytes(input, ref offset);
        }
    }


    /// <summary>
    /// An object administration record: a 32-byte block kept as raw bytes, type and size fields,
    /// three counters, and then two SIGNED_TIME values.
    /// </summary>
    public class DOB_DATA_OBJECT_ADMIN
    {
        private byte[] idhObjectAdmin = new byte[32];
        private byte objectType;
        private SByte memoryType;
        private UInt16 objectSize;
        private UInt32 modificationStatus;
        private Int32 segmentCount;
        private UInt32 segmentWriteTicks;
        private SIGNED_TIME timeOfLastUpdate = new SIGNED_TIME();
        private SIGNED_TIME localStartupTime = new SIGNED_TIME();

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            // The 32-byte block is kept exactly as read and is not interpreted here.
            BinaryUtils.ReadArray(input, ref offset, ref idhObjectAdmin);
            BinaryUtils.Read(input, ref offset, out objectType);
            BinaryUtils.Read(input, ref offset, out memoryType);
            BinaryUtils.Read(input, ref offset, out objectSize);
            BinaryUtils.Read(input, ref offset, out modificationStatus);
            BinaryUtils.Read(input, ref offset, out segmentCount);
            BinaryUtils.Read(input, ref offset, out segmentWriteTicks);
            timeOfLastUpdate.LoadFromBytes(input, ref offset);
            localStartupTime.LoadFromBytes(input, ref offset);
        }
    }
}
