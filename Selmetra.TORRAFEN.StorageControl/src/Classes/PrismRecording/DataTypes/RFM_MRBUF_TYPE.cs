/*
 * Decodes one buffer record from bytes in a fixed field order: header values, a time stamp, a
 * normal value with its max and min, a status byte and a sample pair. Padding between some fields
 * is skipped. Any exception during reading makes LoadFromBytes return false instead of throwing.
 */
using System;
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes
{
    public class RFM_MRBUF_TYPE
    {
        private SByte channel;
        private SByte unit;
        private SByte characteristic;
        private byte nrOfHorScalings;      
        private int pack1; 
        private long index;
        public SIGNED_TIME time =new SIGNED_TIME();
        public FLOAT10 normalValue = new FLOAT10();
        public DOB_VALUE normalMaxValue = new DOB_VALUE();
        public DOB_VALUE normalMinValue = new DOB_VALUE();
        private DOB_TR_UINT16_PAIR mrSample = new DOB_TR_UINT16_PAIR();
        private byte stauts;

        public bool LoadFromBytes(Byte[] input, ref int offset)
        {
            // On failure, the caller's offset may already have been moved forward, so it cannot be
            // reused as the start of the record.
            try
            {
                BinaryUtils.Read(input, ref offset, out channel);
                BinaryUtils.Read(input, ref offset, out unit);
                BinaryUtils.Read(input, ref offset, out characteristic);
                BinaryUtils.Read(input, ref offset, out nrOfHorScalings);
                BinaryUtils.Read(input, ref offset, out  pack1);
                BinaryUtils.Read(input, ref offset, out index);
                time.LoadFromBytes(input, ref offset);
                normalValue.LoadFromBytes(input, ref offset);
                normalMaxValue.LoadFromBytes(input, ref offset);
                offset += 2; //skip 2 bytes of padding
                normalMinValue.LoadFromBytes(input, ref offset);
                offset += 2; //skip 2 bytes of padding
                BinaryUtils.Read(input, ref offset, out stauts);
                offset += 1; //skip byte of padding

                mrSample.LoadFromBytes(input, ref offset);
                offset += 2; //skip 2 bytes of padding
            }
            catch (Exception)
            {
                return false;
            }
            
            // Reached only when every read and nested load completed without an exception.
            return true;
        }
    }
  }
