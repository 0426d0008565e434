/*
 * Parses an RFM_MR_INFO block from a byte buffer into fields, some public for callers. Reads run
 * in file order through one offset passed by ref: unit and characteristic, an event table, a fixed
 * table of 500 file entries, indexes, three signed times, scaling values and a closing
 * MR_INFO_NUM.
 */
using System;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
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
            // A null buffer, or an offset at or past its end, leaves every field at its default
            // and offset unchanged; only the starting offset is checked.
            if (null == input)
            {
                return;
            }

            if (offset >= input.Length)
            {
                return;
            }

            BinaryUtils.Read(input, ref offset, out unit);

            BinaryUtils.Read(input, ref offset, out characteristic);            

            // Two bytes after the two codes are skipped without being read.
            offset += 2;

            BinaryUtils.Read(input, ref offset, out eveNum);
            // Exactly 1024 event locations are read whatever eveNum holds, so this part of the
            // block has a fixed size.
            for (int a = 0; a < 1024; a++)
            {              
                BinaryUtils.Read(input, ref offset, out eveLoc[a]);
            }

            eveThreshold.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, out actRcFileNum);
            // All 500 entries are read whatever actRcFileNum says, and each slot gets a new
            // RFM_IF_TYPE, so a second load replaces the earlier entries.
            for (int a = 0; a < 500; a++)
            {
                rcFile[a] = new RFM_IF_TYPE();
                rcFile[a].LoadFromBytes(input, ref offset);
            }

            BinaryUtils.Read(input, ref offset, out pack);

            BinaryUtils.Read(input, ref offset, out lastDataIndex);

            beginTime.LoadFromBytes(input, ref offset);

            lastTime.LoadFromBytes(input, ref offset);

            startupTime.LoadFromBytes(input, ref offset);

            intervalF10.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, out intervalIndex);

            BinaryUtils.Read(input, ref offset, out nrOfHorScalings);

            offset += 2;

            upScaleValue.LoadFromBytes(input, ref offset);

            lowScaleValue.LoadFromBytes(input, ref offset);
            
            upperValue.LoadFromBytes(input, ref offset);

            lowerValue.LoadFromBytes(input, ref offset);

            mrNum.LoadFromBytes(input, ref offset);
        }
    }
}
