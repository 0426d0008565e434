/*
 * Reads the sample header of a trace from one buffer and one by-ref offset that each read moves
 * forward. It reads nine scalar fields in declared order, sampleSize through writePosition, and
 * then the nested DOB_MISC_ADMIN block.
 */
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace PrismPlugin
{
    public class DOB_TR_SAMPLE_ADMIN
    {
        private DOB_MISC_ADMIN miscAdmin = new DOB_MISC_ADMIN();

        private ushort sampleSize;
        private sbyte sampleType;
        private ushort maxNrOfSamples;
        private ushort lastFilledLocation;
        private ushort priviousFilledLocation;
        private ushort isRefWave;
        private ushort nrOfPosOverloadSamples;
        private ushort nrOfNegOverloadSamples;
        private short writePosition;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out this.sampleSize);
            BinaryUtils.Read(input, ref offset, out this.sampleType);
            BinaryUtils.Read(input, ref offset, out this.maxNrOfSamples);
            BinaryUtils.Read(input, ref offset, out this.lastFilledLocation);
            BinaryUtils.Read(input, ref offset, out this.priviousFilledLocation);
            BinaryUtils.Read(input, ref offset, out this.isRefWave);
            BinaryUtils.Read(input, ref offset, out this.nrOfPosOverloadSamples);
            BinaryUtils.Read(input, ref offset, out this.nrOfNegOverloadSamples);
            BinaryUtils.Read(input, ref offset, out this.writePosition);
            // miscAdmin is read last, after writePosition, even though it is declared first. The
            // read order, not the field order, defines the layout, so moving this call shifts
            // where it reads its data.
            this.miscAdmin.LoadFromBytes(input, ref offset);
        }
    }
}
