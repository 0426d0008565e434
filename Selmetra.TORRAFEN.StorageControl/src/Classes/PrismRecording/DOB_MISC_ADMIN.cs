/*
 * Reads the miscellaneous administration record, which holds only a software version; the value is
 * dropped and only offset moves past it.
 */
using System;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public class DOB_MISC_ADMIN
    {
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            UInt32 dobSwVersion = 0; // 4 bytes
            BinaryUtils.Read(input, ref offset, out dobSwVersion);
        }
    }
}
