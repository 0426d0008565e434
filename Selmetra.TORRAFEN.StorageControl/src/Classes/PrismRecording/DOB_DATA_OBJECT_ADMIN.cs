/*
 * Parses a data object's administration record from a byte buffer into private fields. It reads a
 * 32-byte id block, the type, memory type, size, modification status, segment count and write
 * ticks, then two signed times.
 */
using System;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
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

        /// <summary>
        /// offset is shared by ref through every read, so the call order fixes the layout read; on
        /// return it points just past the record, ready for the next reader.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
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
