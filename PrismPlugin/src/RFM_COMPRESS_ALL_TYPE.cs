/*
 * Loads 480 value pairs back to back into a fixed array, each pair reading itself from the shared
 * offset.
 */
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using PrismPlugin;

namespace PrismPlugin
{
    public class RFM_COMPRESS_ALL_TYPE
    {
        DOB_TR_UINT16_PAIR[] data = new DOB_TR_UINT16_PAIR[480];

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            for (int i = 0; i < 480; i++)
            {
                this.data[i].LoadFromBytes(input, ref offset);
            }

        }

    }
}
