/*
 * Reads one recording file entry from a shared by-ref offset: a preallocated 100-byte name buffer,
 * a uint sample count, and start and end times, in that order.
 */
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace PrismPlugin
{
    public class RCFILE
    {
        private byte[] fileName = new byte[100];
        private uint samNum;
        private SIGNED_TIME timeStart = new SIGNED_TIME();
        private SIGNED_TIME timeEnd = new SIGNED_TIME();

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.ReadArray(input, ref offset, ref this.fileName);
            BinaryUtils.Read(input, ref offset, out this.samNum);
            this.timeStart.LoadFromBytes(input, ref offset);
            this.timeEnd.LoadFromBytes(input, ref offset);
        }
    }
}
