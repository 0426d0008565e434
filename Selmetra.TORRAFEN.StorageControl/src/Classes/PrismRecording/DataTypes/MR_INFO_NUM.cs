/*
 * Decodes one record from a byte buffer by reading its fields in a fixed layout order. The same
 * offset is passed by reference through the nested loaders, so each one starts where the previous
 * one stopped.
 */
using System;
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes
{
    public class MR_INFO_NUM
    {
        public FLOAT10 main = new FLOAT10();
        public MR_TR_TRACE_ADMIN mrTrace = new MR_TR_TRACE_ADMIN();
        public DOB_VALUE_WITH_TIME_STAMP secMax = new DOB_VALUE_WITH_TIME_STAMP();
        public DOB_VALUE_WITH_TIME_STAMP secAvg = new DOB_VALUE_WITH_TIME_STAMP();
        public DOB_VALUE_WITH_TIME_STAMP secMin = new DOB_VALUE_WITH_TIME_STAMP();
        public SByte channel;
        public byte stauts;

        public void LoadFromBytes(Byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out channel);
            // Skips three bytes after the one-byte channel value; without this, every later field
            // would be read from the wrong position.
            offset += 3;
            main.LoadFromBytes(input, ref offset);
            mrTrace.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out stauts);
            offset += 3;
            secMax.LoadFromBytes(input, ref offset);
            secAvg.LoadFromBytes(input, ref offset);
            secMin.LoadFromBytes(input, ref offset);
        }
    }
}
