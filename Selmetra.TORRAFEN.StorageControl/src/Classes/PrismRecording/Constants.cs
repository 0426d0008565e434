/*
 * Defines the code values for trace, sample status, input, presentation and units, plus classes
 * that rebuild binary records from a byte array. Each LoadFromBytes reads its fields in
 * declaration order through BinaryUtils and advances one offset passed by ref. Callers can
 * therefore chain loaders: the offset left by one read is where the next one starts. Fixed offset
 * skips step over padding bytes, and nested admin objects fill themselves in turn.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;


namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public enum DOB_TR : int
    {
        DOB_TR_NORMAL = 0x01,
        DOB_TR_MINMAX = 0x02
    }

    /*******************************************************/
    public enum DOB_TR_ : int
    {
        /// <summary>
        /// Numbering starts at 1, so the values run from INT8 = 1 to UINT16_SAMPLE_PAIR = 10, and 0
        /// has no name.
        /// </summary>
        DOB_TR_INT8 = 0x01,
        DOB_TR_UINT8,
        DOB_TR_INT16,
        DOB_TR_UINT16,
        DOB_TR_INT32,
        DOB_TR_UINT32,
        DOB_TR_INT8_SAMPLE_PAIR,
        DOB_TR_UINT8_SAMPLE_PAIR,
        DOB_TR_INT16_SAMPLE_PAIR,
        DOB_TR_UINT16_SAMPLE_PAIR
    };

    public enum DOB_VALUE_STATUSS : int
    {
        DOB_VALUE_NONE = 0,
        DOB_VALUE_VALID = 1,
        DOB_VALUE_INACCURATE = 2,
        DOB_VALUE_SUSPECTED = 3,
        DOB_VALUE_FROZEN = 4,
        DOB_VALUE_UNDETERMINED = 5,
        DOB_VALUE_POS_OVERLOAD = 6,
        DOB_VALUE_NEG_OVERLOAD = 7
    };


    public enum TMPInput : int
    {
        INPUT_A,
        INPUT_B,
        INPUT_REF1,
        INPUT_REF2,
        INPUT_EXT,
        NO_INPUT
    };

    /// <summary>
    /// Names share values: P_TOTAL = 0 restarts the count, so P_FUNDAMENTAL = 1 = P_RELATIVE and
    /// P_LOGARITHMIC = 2. The number alone does not tell which group is meant. The later levels run
    /// 9 to 12.
    /// </summary>
    public enum TMPPresentation : int
    {
        P_ABSOLUTE = 0,
        P_RELATIVE,
        P_TOTAL = 0,
        P_FUNDAMENTAL,
        P_LOGARITHMIC,
        P_LINEAR = 4,
        P_FAHRENHEIT = 6,
        P_CELSIUS = 8,
        P_BIAS_LEVEL = 9,
        P_HIGH_LEVEL,
        P_LOW_LEVEL,
        P_PKPK_LEVEL,
        P_DONT_CARE = 0xF
    }

    public enum TMPUnits : int
    {
        U_NONE = 0,
        U_VOLT,
        U_AMPERE,
        U_OHM,
        U_WATT,
        U_FARAD,
        U_KELVIN,
        U_SECOND,
        U_HOUR,
        U_DAY,
        U_HERTZ,
        U_DEGREE,
        U_DEGREE_CELSIUS,
        U_DEGREE_FAHRENHEIT,
        U_PERCENTAGE,
        U_DBM50,
        U_DBM600,
        U_DBV,
        U_DBA,
        U_DBW,
        U_PF,      /**< Power Factor */
        U_VAR,     /**< Reactive Power */
        U_VA,      /**< Apparent Power */
        U_RPM,     /**< Rotations Per Minute */
        U_K_FACTOR,
        U_THD,     /**< Total Harmonic Distortion */
        /// <summary>
        /// Counting on from U_NONE = 0 gives U_MAX_UNIT = 29, so U_DONT_CARE = 0x1E (30) is the
        /// next value in any case.
        /// </summary>
        U_ANGLE, U_REL_RMS, U_REL_FUND, U_MAX_UNIT, U_DONT_CARE = 0x1E
    }



    /*******************************************************/

    public class DOB_TR_SAMPLE_ADMIN
    {
        public ushort sampleSize;
        public sbyte sampleType;

        public ushort maxNrOfSamples;

        public ushort nrOfSamples;
        public ushort lastFilledLocation;
        public ushort priviousFilledLocation;
        public ushort isRefWave;

        public ushort nrOfPosOverloadSamples;
        public ushort nrOfNegOverloadSamples;
        public short writePosition;

        public DOB_MISC_ADMIN miscAdmin = new DOB_MISC_ADMIN();

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out sampleSize);
            BinaryUtils.Read(input, ref offset, out sampleType);
            // Skips one padding byte after the signed byte, so maxNrOfSamples and the ushorts
            // after it start two bytes past sampleType's end.
            offset = offset + 1;

            BinaryUtils.Read(input, ref offset, out maxNrOfSamples);
            BinaryUtils.Read(input, ref offset, out nrOfSamples);
            BinaryUtils.Read(input, ref offset, out lastFilledLocation);
            BinaryUtils.Read(input, ref offset, out priviousFilledLocation);
            BinaryUtils.Read(input, ref offset, out isRefWave);

            BinaryUtils.Read(input, ref offset, out nrOfPosOverloadSamples);
            BinaryUtils.Read(input, ref offset, out nrOfNegOverloadSamples);
            BinaryUtils.Read(input, ref offset, out writePosition);

            // The misc block follows writePosition directly, so it must stay the last read.
            miscAdmin.LoadFromBytes(input, ref offset);
        }
    }

    public class DOB_TRACE_DATA_OBJECT
    {
        public DOB_DATA_OBJECT_ADMIN objectAdmin = new DOB_DATA_OBJECT_ADMIN();
        public DOB_TR_TRACE_ADMIN traceAdmin = new DOB_TR_TRACE_ADMIN();
        public DOB_TR_SAMPLE_ADMIN sampleAdmin = new DOB_TR_SAMPLE_ADMIN();

        public uint[] sampleValues = new uint[1];

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            objectAdmin.LoadFromBytes(input, ref offset);
            traceAdmin.LoadFromBytes(input, ref offset);

            // Skips three bytes between the trace admin and the sample admin. Without this skip,
            // every later field would be read three bytes early.
            offset = offset + 3; //Align

            sampleAdmin.LoadFromBytes(input, ref offset);

            // sampleValues has one element, so only the first uint sample is taken from the
            // buffer.
            for (var i = 0; i < 1; i++)
            {
                BinaryUtils.Read(input, ref offset, out sampleValues[i]);
            }
        }
    }

    public class RFM_EVENT_TYPE
    {
        private ushort[] pack1 = new ushort[3];

        private ushort len;
        private ulong begin;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            // len and the three ushorts take eight bytes, which puts begin eight bytes after the
            // record start.
            BinaryUtils.Read(input, ref offset, out len);

            for (var i = 0; i < 3; i++)
            {
                BinaryUtils.Read(input, ref offset, out pack1[i]);
            }

            BinaryUtils.Read(input, ref offset, out begin);
        }
    }


    public class RCFILE
    {
        public char[] fileName = new char[100];
        public uint samNum;
        public string fn;
        public SIGNED_TIME timeStart = new SIGNED_TIME();
        public SIGNED_TIME timeEnd = new SIGNED_TIME();

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            // Reads a fixed block of 100 chars whatever the name length, so the offset moves by
            // the same amount for every record.
            BinaryUtils.ReadArray(input, ref offset, ref fileName);
            fn = new string(fileName);
            // Keeps the text before the first NUL, so "ab\0\0…" becomes "ab". With no NUL, all 100
            // chars stay. Split always returns at least one element.
            var strs = fn.Split('\0');
            if (strs.Length > 0)
                fn = strs[0];
            BinaryUtils.Read(input, ref offset, out samNum);

            timeStart.LoadFromBytes(input, ref offset);
            timeEnd.LoadFromBytes(input, ref offset);
        }

    }



    public class RFM_COMPRESS_ALL_TYPE
    {
        private DOB_TR_UINT16_PAIR[] data = new DOB_TR_UINT16_PAIR[480];

        private ushort wPos;
        private double accmulateCnt;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            // Each of the 480 pairs is a new object filled in place, one after another.
            for (var i = 0; i < 480; i++)
            {
                data[i] = new DOB_TR_UINT16_PAIR();
                data[i].LoadFromBytes(input, ref offset);
            }

            BinaryUtils.Read(input, ref offset, out wPos);
            // After the two-byte wPos, six bytes are skipped, so accmulateCnt starts eight bytes
            // after the pair block ends.
            offset = offset + 6;//Align
            BinaryUtils.Read(input, ref offset, out accmulateCnt);
        }
    }
}
