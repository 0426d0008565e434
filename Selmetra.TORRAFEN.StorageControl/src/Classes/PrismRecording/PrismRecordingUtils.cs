/*
 * Decodes fixed-layout binary recording structures from a byte array, and reads two recording
 * limits from the current user's registry. Each structure has a LoadFromBytes(input, ref offset)
 * method that reads its fields in layout order and leaves offset just past the structure,
 * including the explicit padding skips. Nested structures are decoded by calling the inner loaders
 * one after another on the same offset. Only the read order and the padding skips define the
 * layout, so a reordered read or a changed skip shifts every later field. FLOAT10 values become
 * floats through ToFloat, and SIGNED_TIME turns its seconds into a DateTime.
 */
using System;
using Microsoft.Win32;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using Selmetra.TORRAFEN.StorageControl.Classes;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public static class PrismRecordingUtils
    {
        public enum LoadingResult
        { 
            LR_OK,
            LR_INVALID,
            LR_NEEDSPLIT,
            LR_MAXENABLEDSIZEREACHED
        }

        public const int DefaultSplitRecording = 2;
        private const string FV2Key = "HKEY_CURRENT_USER\\SOFTWARE\\Selmetra\\SelmetraView2";
        public const int DefaultMaxFtpSize = 500;

        public static bool METERUSESNORMALONLY = false;
        public static bool USEBASICVALUECHECK = false;


        public static int PRISMXDIVISIONS = 12;
        public static int PRISMYDIVISIONS = 10;
        public static UInt16 SCOPENEGATIVEOVERLOAD = 0;
        public static UInt16 SCOPEPOSITIVEOVERLOAD = 4095;

        /// <summary>
        /// Extension method where bit 0 is the least significant bit, so 0x05 gives true for bits 0
        /// and 2. For a bitNumber of 8 or more, the shifted mask is cut to a zero byte and the
        /// result is false.
        /// </summary>
        public static bool GetBit(this byte b, int bitNumber)
        {
            return (b & (byte)(1 << bitNumber)) != 0;
        }

        public static int SplitRecordingFiles()
        {
            
          // Registry.GetValue returns null when the key or value is absent, and that selects the
          // default of 2. A value that is present must be stored as a string, because the cast
          // throws for other registry types.
          object regValue = Registry.GetValue(FV2Key, "SplitRecording", null);
            if (null == regValue)
            {
                return DefaultSplitRecording;
            }
            int result;
            // A string that does not parse leaves result at 0, so the method then returns 0 and
            // not the default.
            int.TryParse((string)regValue, out result);
            return result;

        }

        public static int MaxEnabledSizeToDownload()
        {
            // Works like SplitRecordingFiles: an absent value gives 500, a non-numeric string
            // gives 0, and a non-string value makes the cast throw.
            object regValue = Registry.GetValue(FV2Key, "MaxFTPSize", null);
            if (null == regValue)
            {
                return DefaultMaxFtpSize;
            }
            int result;
            int.TryParse((string)regValue, out result);
            return result;
        }
    }
    public class FLOAT10
    {
        public UInt16 underflow;
        public UInt16 overflow;
        public UInt16 normalised;
        public sbyte exponent;
        public Int32 mantissa;

        /// <summary>
        /// Reads 8 bytes: one padding byte, the signed exponent byte, a 16-bit word that is read
        /// and discarded, then the 32-bit mantissa. This matches the 39-of-40 byte count noted in
        /// MR_TR_TRACE_ADMIN, where four of these make up 32 bytes.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            byte pad = 0;
            BinaryUtils.Read(input, ref offset, ref pad);

            BinaryUtils.Read(input, ref offset, ref exponent);

            // The three flags are cleared here and never filled from the input, so after loading,
            // ToFloat takes the numeric path unless a caller sets a flag.
            underflow = overflow = normalised = 0;
            UInt16 tmp = 0;
            BinaryUtils.Read(input, ref offset, ref tmp);

            BinaryUtils.Read(input, ref offset, ref mantissa);
        }

        /// <summary>
        /// Returns mantissa times ten to the power of exponent, building the power by repeated
        /// multiplication, and returns NaN when any flag is nonzero. Exponent 3 with mantissa 25: e
        /// starts at 10, the loop runs for loop values 3 and 2 to reach 1000, and the result is
        /// 25000. Exponent -2: e starts at 0.1 and one step makes it 0.01. Exponent 0 leaves e at
        /// 1.
        /// </summary>
        public float ToFloat()
        {
            float result = float.NaN;
            if (0 == underflow && 0 == overflow && 0 == normalised)
            {
                float e = 1;
                int loop = exponent;
                if (exponent >= 1)
                {
                    e = (float)10;
                    for (; loop > 1; loop--)
                    {
                        e = e * 10;
                    }
                }
                else if (loop <= -1)
                {
                    e = (float)0.1;
                    for (; loop < -1; loop++)
                    {
                        e = e * (float)0.1;
                    }
                }
                result = (float)mantissa * e;
            }
            return result;
        }
    }

    public class SIGNED_TIME
    {
        int seconds;
        int milliseconds;
        int microseconds;
        byte negative;

        public DateTime time; 

        /// <summary>
        /// Reads 16 bytes: three 32-bit counts, the sign byte, then three padding bytes. Only
        /// seconds feeds time, counted from the Unix epoch; milliseconds, microseconds and negative
        /// are stored but not applied to it.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, ref seconds);

            BinaryUtils.Read(input, ref offset, ref milliseconds);

            BinaryUtils.Read(input, ref offset, ref microseconds);

            BinaryUtils.Read(input, ref offset, ref negative);

            time = new DateTime(1970, 1, 1).AddSeconds(seconds);

            offset += 3; // skip padding
        }
    }

    public class DOB_VALUE
    {
        public FLOAT10 value = new FLOAT10();
        public byte status;

        /// <summary>
        /// Reads 10 bytes: the 8-byte FLOAT10, the status byte, then one padding byte.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            value.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, ref status);

            offset += 1; // skip padding
        }
    }

    public class DOB_VALUE_WITH_TIME_STAMP
    {
        FLOAT10 value = new FLOAT10();
        byte status;
        public SIGNED_TIME timeStamp = new SIGNED_TIME();

        /// <summary>
        /// Reads 28 bytes: value and status as in DOB_VALUE but followed by three padding bytes
        /// instead of one, then the 16-byte SIGNED_TIME.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            value.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, ref status);

            offset += 3; // skip padding

            timeStamp.LoadFromBytes(input, ref offset);
        }
    }

    public class DOB_TR_UINT16_PAIR
    {
        public UInt16 minSample;
        public UInt16 maxSample;

        /// <summary>
        /// Returns false without moving offset when fewer than 4 bytes remain; otherwise it reads
        /// the minimum sample, then the maximum. With offset 10 on a 13-byte array, 10 + 4 &gt; 13,
        /// so nothing is read.
        /// </summary>
        public bool LoadFromBytes(byte[] input, ref int offset)
        {
            if (offset + 4 > input.Length)
            {
                return false;
            }

            BinaryUtils.Read(input, ref offset, ref minSample);

            BinaryUtils.Read(input, ref offset, ref maxSample);

            return true;
        }
    }

    public class RFM_IF_TYPE
    {
        private char[] fileName = new char[100]; // of 100 char
        public string fn;
        int fd;

        /// <summary>
        /// Reads the fixed 100-character name buffer and keeps only the text before the first NUL,
        /// so a buffer with no NUL keeps all 100 characters. It then reads the 32-bit fd.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.ReadArray(input, ref offset, ref fileName);

            fn = new string(fileName);

            string[] temp = fn.Split(new char[] {'\0'});
            if (0 != temp.Length)
            {
                fn = temp[0];
            }
            
            BinaryUtils.Read(input, ref offset, ref fd);
        }
    }

    public class MR_TR_TRACE_ADMIN
    {
        public FLOAT10 verticalScale = new FLOAT10();
        public FLOAT10 horizontalScale = new FLOAT10();
        public FLOAT10 verticalOffset = new FLOAT10();
        public FLOAT10 verticalResolution = new FLOAT10();
        public UInt16 gainCorrection;
        public UInt16 posOLValue;
        public UInt16 negOLValue;
        public byte miscAdminStatus;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            verticalScale.LoadFromBytes(input, ref offset);

            horizontalScale.LoadFromBytes(input, ref offset);

            verticalOffset.LoadFromBytes(input, ref offset);

            verticalResolution.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, ref gainCorrection);

            BinaryUtils.Read(input, ref offset, ref posOLValue);

            BinaryUtils.Read(input, ref offset, ref negOLValue);

            BinaryUtils.Read(input, ref offset, ref miscAdminStatus);

            offset += 1; // we've read 39 bytes and the structure size is 40 bytes
        }
    }

    public class MR_INFO_NUM
    {
        public FLOAT10 main = new FLOAT10();
        public MR_TR_TRACE_ADMIN mrTrace = new MR_TR_TRACE_ADMIN();
        public sbyte channel;
        public byte stauts;
        public DOB_VALUE_WITH_TIME_STAMP secMax = new DOB_VALUE_WITH_TIME_STAMP();
        public DOB_VALUE_WITH_TIME_STAMP secAvg = new DOB_VALUE_WITH_TIME_STAMP();
        public DOB_VALUE_WITH_TIME_STAMP secMin = new DOB_VALUE_WITH_TIME_STAMP();

        /// <summary>
        /// The read order below is the binary layout, not the field declaration order. The order
        /// is: channel plus padding, main, the 40-byte trace admin block, status plus padding, then
        /// the maximum, average and minimum values.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, ref channel);
            offset += 3; // we've read 1 byte, size is 4 bytes
            main.LoadFromBytes(input, ref offset);

            mrTrace.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, ref stauts);
            offset += 3; // we've read 1 byte, size is 4 bytes

            secMax.LoadFromBytes(input, ref offset);

            secAvg.LoadFromBytes(input, ref offset);

            secMin.LoadFromBytes(input, ref offset);
        }
    }

    public class RFM_MRBUF_TYPE
    {
        public SIGNED_TIME time = new SIGNED_TIME();
        public FLOAT10 normalValue = new FLOAT10();
        public DOB_VALUE normalMaxValue = new DOB_VALUE();
        public DOB_VALUE normalMinValue = new DOB_VALUE();
        DOB_TR_UINT16_PAIR mrSample = new DOB_TR_UINT16_PAIR();
        sbyte channel;
        sbyte unit;
        sbyte characteristic;
        byte nrOfHorScalings;
        Int32 pack1;
        Int64 index;
        byte stauts;

        /// <summary>
        /// Any exception from the reads becomes a false result. Offset is not restored, so it stays
        /// wherever the failing read left it. The first six reads form a 16-byte header: four
        /// single bytes, the 32-bit pack1 and the 64-bit index.
        /// </summary>
        public bool LoadFromBytes(byte[] input, ref int offset)
        {
            try
            {
                BinaryUtils.Read(input, ref offset, ref channel);

                BinaryUtils.Read(input, ref offset, ref unit);

                BinaryUtils.Read(input, ref offset, ref characteristic);

                BinaryUtils.Read(input, ref offset, ref nrOfHorScalings);

                BinaryUtils.Read(input, ref offset, ref pack1);

                BinaryUtils.Read(input, ref offset, ref index);

                time.LoadFromBytes(input, ref offset);

                normalValue.LoadFromBytes(input, ref offset);

                normalMaxValue.LoadFromBytes(input, ref offset);
                // Two bytes are skipped after each DOB_VALUE, so each min/max entry takes 12 bytes
                // in this record.
                offset += 2;
                normalMinValue.LoadFromBytes(input, ref offset);
                offset += 2;

                BinaryUtils.Read(input, ref offset, ref stauts);

                offset += 1;

                // If fewer than 4 bytes remain, mrSample keeps its earlier values, and offset
                // gains only the 2 trailing padding bytes.
                mrSample.LoadFromBytes(input, ref offset);

                offset += 2;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }

    public class RFM_SR_INFO
    {
        public RFM_EVENT_TYPE[] eveLoc = new RFM_EVENT_TYPE[64];

        public uint eveNum;
        public uint eveSumNum;
        public ushort actRcFileNum;
        public ushort[] pack1 = new ushort[3];
        public ulong totalSamNum;
        public RCFILE[] rcFile = new RCFILE[500];
        public SIGNED_TIME beginTime = new SIGNED_TIME();
        public SIGNED_TIME endTime = new SIGNED_TIME();
        public ushort overSampleFactor;

        public FLOAT10 timeBaseAllIn1 = new FLOAT10();
        public int calZero;
        public int realZero;

        public DOB_TRACE_DATA_OBJECT dobHead = new DOB_TRACE_DATA_OBJECT();
        public DOB_TR_UINT16_PAIR[] dobHeadData = new DOB_TR_UINT16_PAIR[10];

        public char[] ver = new char[20];
        public string verStr;

        /// <summary>
        /// Fills every slot of each fixed array whatever eveNum, actRcFileNum or the other counts
        /// say, so the bytes read do not depend on those counts: 64 events, 500 record-file
        /// entries, 10 sample pairs and 20 version characters. A new element is created before each
        /// load, so loading again replaces earlier entries.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            for (var i = 0; i < 64; i++)
            {
                eveLoc[i] = new RFM_EVENT_TYPE();
                eveLoc[i].LoadFromBytes(input, ref offset);
            }

            BinaryUtils.Read(input, ref offset, ref eveNum);
            BinaryUtils.Read(input, ref offset, ref eveSumNum);
            BinaryUtils.Read(input, ref offset, ref actRcFileNum);
            for (var i = 0; i < 3; i++)
            {
                BinaryUtils.Read(input, ref offset, ref pack1[i]);
            }
            BinaryUtils.Read(input, ref offset, ref totalSamNum);


            for (var i = 0; i < 500; i++)
            {
                rcFile[i] = new RCFILE();
                rcFile[i].LoadFromBytes(input, ref offset);
            }

            beginTime.LoadFromBytes(input, ref offset);
            endTime.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, ref overSampleFactor);

            // overSampleFactor is 16 bits, so these 2 bytes round its slot up to 4 bytes before
            // the FLOAT10.
            offset = offset + 2; //Align

            timeBaseAllIn1.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, ref calZero);
            BinaryUtils.Read(input, ref offset, ref realZero);

            dobHead.LoadFromBytes(input, ref offset);

            for (var i = 0; i < 10; i++)
            {
                dobHeadData[i] = new DOB_TR_UINT16_PAIR();
                dobHeadData[i].LoadFromBytes(input, ref offset);
            }

            // The version text is cut at the first NUL, the same way as the file name in
            // RFM_IF_TYPE.
            BinaryUtils.ReadArray(input, ref offset, ref ver);
            verStr = new string(ver);
            var strs = verStr.Split('\0');
            if (strs.Length > 0)
                verStr = strs[0];
        }
    }
}
