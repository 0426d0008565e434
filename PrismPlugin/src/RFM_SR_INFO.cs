/*
 * Decodes a recording information block in a fixed order. It reads 64 event entries, counters, 500
 * recording file entries, begin and end times, timing and zero values, a trace data object with
 * ten value pairs, and a version field of 20 sbytes. Every nested object reads from the same
 * buffer and advances the same offset, so each reader's start depends on all earlier ones.
 */
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using PrismPlugin;

namespace PrismPlugin
{
    public class RFM_SR_INFO
    {
        RFM_EVENT_TYPE[] eveLoc = new RFM_EVENT_TYPE[64];
        uint eveNum;
        uint eveSumNum;
        ushort actRcFileNum;
        ushort[] pack1 = new ushort[3];
        ulong totalSamNum;
        RCFILE[] rcFile = new RCFILE[500];
        SIGNED_TIME beginTime = new SIGNED_TIME();
        SIGNED_TIME endTime = new SIGNED_TIME();
        ushort overSampleFactor;
        FLOAT10 timeBaseAllIn1 = new FLOAT10();
        int calZero;
        int realZero;
        DOB_TRACE_DATA_OBJECT dobHead = new DOB_TRACE_DATA_OBJECT();
        DOB_TR_UINT16_PAIR[] dobHeadData = new DOB_TR_UINT16_PAIR[10];
        sbyte[] ver = new sbyte[20];

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            // Array slots start null, so the first load creates each entry and later loads refill
            // the same objects. The 64 entries take 64 × 5 = 320 ushort reads.
            for(int i=0;i< 64; i++)
            {
                if (this.eveLoc[i] == null)
                {
                    this.eveLoc[i] = new RFM_EVENT_TYPE();
                }
                this.eveLoc[i].LoadFromBytes(input, ref offset);
            }
            BinaryUtils.Read(input, ref offset, out this.eveNum);
            BinaryUtils.Read(input, ref offset, out this.eveSumNum);
            BinaryUtils.Read(input, ref offset, out this.actRcFileNum);
            for(int i=0;i< 3;i++)
            {
                BinaryUtils.Read(input, ref offset, out this.pack1[i]);
            }

            BinaryUtils.Read(input, ref offset, out this.totalSamNum);
            
            // The same create-once pattern fills all 500 RCFILE slots, each taking a name buffer,
            // a count and two times.
            for(int i=0;i< 500;i++)
            {
                if (this.rcFile[i] == null)
                {
                    this.rcFile[i] = new RCFILE();
                }
                this.rcFile[i].LoadFromBytes(input, ref offset);
            }
            this.beginTime.LoadFromBytes(input, ref offset);
            this.endTime.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out this.overSampleFactor);
            this.timeBaseAllIn1.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out this.calZero);
            BinaryUtils.Read(input, ref offset, out this.realZero);


            // dobHead follows realZero and precedes the ten dobHeadData pairs and the version
            // field, which is the last read of the block.
            this.dobHead.LoadFromBytes(input, ref offset);
            for(int i=0;i< 10; i++)
            {
                this.dobHeadData[i].LoadFromBytes(input, ref offset);
            }
            BinaryUtils.ReadArray(input, ref offset, ref ver);
            
        }
    }
}
