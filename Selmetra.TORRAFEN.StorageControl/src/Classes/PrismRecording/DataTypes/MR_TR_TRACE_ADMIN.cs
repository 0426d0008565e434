/*
 * Fills four FLOAT10 scale and offset values, three ushort values and a status byte from a byte
 * buffer. It reads them in declaration order and moves a caller-owned offset forward, so it can
 * run inside a larger record loader such as MR_INFO_NUM.
 */
using System;
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes
{
    public class MR_TR_TRACE_ADMIN
    {
        public FLOAT10 verticalScale = new FLOAT10();
        public FLOAT10 horizontalScale = new FLOAT10();
        public FLOAT10 verticalOffset = new FLOAT10();
        public FLOAT10 verticalResolution = new FLOAT10();
        public ushort gainCorrection;
        public ushort posOLValue;
        public ushort negOLValue; 
        public Byte miscAdminStatus;

        public void LoadFromBytes(Byte[] input, ref int offset)
        {
            verticalScale.LoadFromBytes(input, ref offset);
            horizontalScale.LoadFromBytes(input, ref offset);
            verticalOffset.LoadFromBytes(input, ref offset);
            verticalResolution.LoadFromBytes(input, ref offset);
            // These three ushort reads must stay in this order; swapping them would assign the
            // wrong bytes to each field.
            BinaryUtils.Read(input, ref offset, out gainCorrection);
            BinaryUtils.Read(input, ref offset, out posOLValue);
            BinaryUtils.Read(input, ref offset, out negOLValue);
            BinaryUtils.Read(input, ref offset, out miscAdminStatus);
            offset += 1; //AdminSpareValue   byt UInt8
        }
    }
  }
