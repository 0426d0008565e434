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

        public static bool GetBit(this byte b, int bitNumber)
        {
            return (b & (byte)(1 << bitNumber)) != 0;
        }

        public static int SplitRecordingFiles()
        {
            
          object regValue = Registry.GetValue(FV2Key, "SplitRecording", null);
            if (null == regValue)
            {
                return DefaultSplitRecording;
            }
            int result;
            int.TryParse((string)regValue, out result);
            return result;

        }

        public static int MaxEnabledSizeToDownload()
        {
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

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            byte pad = 0;
            BinaryUtils.Read(input, ref offset, ref pad);

            BinaryUtils.Read(input, ref offset, ref exponent);

            underflow = overflow = normalised = 0;
            UInt16 tmp = 0;
            BinaryUtils.Read(input, ref offset, ref tmp);

            BinaryUtils.Read(input, ref offset, ref mantissa);
        }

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
                offset += 2;
                normalMinValue.LoadFromBytes(input, ref offset);
                offset += 2;

                BinaryUtils.Read(input, ref offset, ref stauts);

                offset += 1;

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

    public class RFM_MR_INFO
    {
        Int64[] eveLoc = new Int64[1024];
        FLOAT10 eveThreshold = new FLOAT10();
        public RFM_IF_TYPE[] rcFile = new RFM_IF_TYPE[500];
        public SIGNED_TIME beginTime = new SIGNED_TIME();
        public SIGNED_TIME lastTime = new SIGNED_TIME();
        public SIGNED_TIME startupTime = new SIGNED_TIME();
        public FLOAT10 intervalF10 = new FLOAT10();
        FLOAT10 upScaleValue = new FLOAT10();
        FLOAT10 lowScaleValue = new FLOAT10();
        FLOAT10 upperValue = new FLOAT10();
        FLOAT10 lowerValue = new FLOAT10();
        public MR_INFO_NUM mrNum = new MR_INFO_NUM();

        public sbyte unit;
        public sbyte characteristic;
        UInt32 eveNum;
        public UInt32 actRcFileNum;
        Int32 pack;
        public Int64 lastDataIndex;
        byte intervalIndex;
        byte nrOfHorScalings;
        
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            if (null == input)
            {
                return;
            }

            if (offset >= input.Length)
            {
                return;
            }

            BinaryUtils.Read(input, ref offset, ref unit);

            BinaryUtils.Read(input, ref offset, ref characteristic);            

            offset += 2;

            BinaryUtils.Read(input, ref offset, ref eveNum);
            for (int a = 0; a < 1024; a++)
            {              
                BinaryUtils.Read(input, ref offset, ref eveLoc[a]);
            }

            eveThreshold.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, ref actRcFileNum);
            for (int a = 0; a < 500; a++)
            {
                rcFile[a] = new RFM_IF_TYPE();
                rcFile[a].LoadFromBytes(input, ref offset);
            }

            BinaryUtils.Read(input, ref offset, ref pack);

            BinaryUtils.Read(input, ref offset, ref lastDataIndex);

            beginTime.LoadFromBytes(input, ref offset);

            lastTime.LoadFromBytes(input, ref offset);

            startupTime.LoadFromBytes(input, ref offset);

            intervalF10.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, ref intervalIndex);

            BinaryUtils.Read(input, ref offset, ref nrOfHorScalings);

            offset += 2;

            upScaleValue.LoadFromBytes(input, ref offset);

            lowScaleValue.LoadFromBytes(input, ref offset);
            
            upperValue.LoadFromBytes(input, ref offset);

            lowerValue.LoadFromBytes(input, ref offset);

            mrNum.LoadFromBytes(input, ref offset);
        }
    }

    public class DOB_DATA_OBJECT_ADMIN
    {
        byte[] idhObjectAdmin = new byte[32];
        byte objectType;
        sbyte memoryType;
        UInt16 objectSize;
        UInt32 modificationStatus;
        int segmentCount;
        UInt32 segmentWriteTicks;

        SIGNED_TIME timeOfLastUpdate = new SIGNED_TIME();
        SIGNED_TIME localStartupTime = new SIGNED_TIME();

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.ReadArray(input, ref offset, ref idhObjectAdmin);

            BinaryUtils.Read(input, ref offset, ref objectType);

            BinaryUtils.Read(input, ref offset, ref memoryType);

            BinaryUtils.Read(input, ref offset, ref objectSize);

            BinaryUtils.Read(input, ref offset, ref modificationStatus);

            BinaryUtils.Read(input, ref offset, ref segmentCount);

            BinaryUtils.Read(input, ref offset, ref segmentWriteTicks);

            timeOfLastUpdate.LoadFromBytes(input, ref offset);

            localStartupTime.LoadFromBytes(input, ref offset);
        }
    }

    public class DOB_MISC_ADMIN
    {
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            UInt32 dobSwVersion = 0; // 4 bytes
            BinaryUtils.Read(input, ref offset, ref dobSwVersion);
        }
    }

    public class DOB_TR_TRACE_ADMIN
    {
        public FLOAT10 horizontalOffset = new FLOAT10();
        public FLOAT10 verticalOffset = new FLOAT10();
        public FLOAT10 horizontalScale = new FLOAT10();
        public FLOAT10 verticalScale = new FLOAT10();
        public FLOAT10 horizontalResolution = new FLOAT10();
        public FLOAT10 verticalResolution = new FLOAT10();
        public FLOAT10 trendValueResolution = new FLOAT10();
        public FLOAT10 trendUpperScaleValue = new FLOAT10();
        public FLOAT10 trendLowerScaleValue = new FLOAT10();
        public FLOAT10 noiseFloor = new FLOAT10();
        public SIGNED_TIME timeOfLastReset = new SIGNED_TIME();

        public sbyte traceType;
        public sbyte channelId;
        public sbyte triggerSource;
        public sbyte horizontalUnit;
        public sbyte verticalUnit;
        public sbyte presentationType;
        public sbyte characteristic;
        public UInt16 nrOfSamplesInGateTime;
        public UInt16 gainCorrection;
        public sbyte nrOfHorizontalScalings;
 
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, ref traceType);

            BinaryUtils.Read(input, ref offset, ref channelId);

            BinaryUtils.Read(input, ref offset, ref triggerSource);

            BinaryUtils.Read(input, ref offset, ref horizontalUnit);

            BinaryUtils.Read(input, ref offset, ref verticalUnit);

            BinaryUtils.Read(input, ref offset, ref presentationType);

            BinaryUtils.Read(input, ref offset, ref characteristic);
            offset++; // skip pad

            horizontalOffset.LoadFromBytes(input, ref offset);
            verticalOffset.LoadFromBytes(input, ref offset);
            horizontalScale.LoadFromBytes(input, ref offset);
            verticalScale.LoadFromBytes(input, ref offset);
            horizontalResolution.LoadFromBytes(input, ref offset);
            verticalResolution.LoadFromBytes(input, ref offset);
            trendValueResolution.LoadFromBytes(input, ref offset);
            trendUpperScaleValue.LoadFromBytes(input, ref offset);
            trendLowerScaleValue.LoadFromBytes(input, ref offset);
            noiseFloor.LoadFromBytes(input, ref offset);

            timeOfLastReset.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, ref nrOfSamplesInGateTime);

            BinaryUtils.Read(input, ref offset, ref gainCorrection);

            BinaryUtils.Read(input, ref offset, ref nrOfHorizontalScalings);
        }
    }
}
