/*
 * Reads one event entry as five ushort values from a buffer at a shared by-ref offset: len, three
 * pack1 words and begin.
 */
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using PrismPlugin;

namespace PrismPlugin
{
    public class RFM_EVENT_TYPE
    {
        ushort len;
        ushort[] pack1 = new ushort[3];
        ushort begin;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out this.len);
            for (int i = 0; i < 3; i++)
            {
                BinaryUtils.Read(input, ref offset, out this.pack1[i]);
            }
            BinaryUtils.Read(input, ref offset, out this.begin);


        }
    }
}
