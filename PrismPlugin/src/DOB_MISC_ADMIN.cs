/*
 * Reads five ushort fields from a byte buffer in a fixed order, status first and coupling last.
 * Each BinaryUtils.Read call takes the shared offset by ref, so after LoadFromBytes the offset
 * points past coupling.
 */
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace PrismPlugin
{
    public class DOB_MISC_ADMIN
    {
        private ushort status;
        private ushort filledIndication;
        private ushort triggerStatus;
        private ushort triggerSlope;
        private ushort coupling;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out this.status);
            BinaryUtils.Read(input, ref offset, out this.filledIndication);
            BinaryUtils.Read(input, ref offset, out this.triggerStatus);
            BinaryUtils.Read(input, ref offset, out this.triggerSlope);
            BinaryUtils.Read(input, ref offset, out this.coupling);
        }
    }
}
