/*
 * Decodes the trace header block from a buffer through a shared by-ref offset: seven sbyte codes,
 * ten FLOAT10 values, one SIGNED_TIME and three trailing scalars, read back to back. The nested
 * FLOAT10 and SIGNED_TIME objects are created together with the header. Each fills itself through
 * its own LoadFromBytes on the same offset, so it advances that offset just as the plain reads do.
 * The whole layout is the call order in LoadFromBytes.
 */
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace PrismPlugin
{
    public class DOB_TR_TRACE_ADMIN
    {
        private sbyte traceType;
        private sbyte channelId;
        private sbyte triggerSource;
        private sbyte horizontalUnit;
        private sbyte verticalUnit;
        private sbyte presentationType;
        private sbyte characteristic;

        /// <summary>
        /// These objects are created once with the header and refilled in place by every
        /// LoadFromBytes call, so repeated loads reuse the same instances.
        /// </summary>
        private FLOAT10 horizontalOffset = new FLOAT10();
        private FLOAT10 verticalOffset = new FLOAT10();
        private FLOAT10 horizontalScale = new FLOAT10();
        private FLOAT10 verticalScale = new FLOAT10();
        private FLOAT10 horizontalResolution = new FLOAT10();
        private FLOAT10 verticalResolution = new FLOAT10();
        private FLOAT10 trendValueResolution = new FLOAT10();
        private FLOAT10 trendUpperScaleValue = new FLOAT10();
        private FLOAT10 trendLowerScaleValue = new FLOAT10();
        private FLOAT10 noiseFloor = new FLOAT10();

        private SIGNED_TIME timeOfLastReset = new SIGNED_TIME();

        private ushort nrOfSamplesInGateTime;
        private ushort gainCorrection;
        private sbyte nrOfHorizontalScalings;

        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out this.traceType);
            BinaryUtils.Read(input, ref offset, out this.channelId);
            BinaryUtils.Read(input, ref offset, out this.triggerSource);
            BinaryUtils.Read(input, ref offset, out this.horizontalUnit);
            BinaryUtils.Read(input, ref offset, out this.verticalUnit);
            BinaryUtils.Read(input, ref offset, out this.presentationType);
            BinaryUtils.Read(input, ref offset, out this.characteristic);
            this.horizontalOffset.LoadFromBytes(input, ref offset);
            this.verticalOffset.LoadFromBytes(input, ref offset);
            this.horizontalScale.LoadFromBytes(input, ref offset);
            this.verticalScale.LoadFromBytes(input, ref offset);
            this.horizontalResolution.LoadFromBytes(input, ref offset);
            this.verticalResolution.LoadFromBytes(input, ref offset);
            this.trendValueResolution.LoadFromBytes(input, ref offset);
            this.trendUpperScaleValue.LoadFromBytes(input, ref offset);
            this.trendLowerScaleValue.LoadFromBytes(input, ref offset);
            this.noiseFloor.LoadFromBytes(input, ref offset);
            // The single SIGNED_TIME sits between the ten FLOAT10 values and the three scalars.
            // However many bytes it consumes decides where nrOfSamplesInGateTime starts.
            this.timeOfLastReset.LoadFromBytes(input, ref offset);
            BinaryUtils.Read(input, ref offset, out this.nrOfSamplesInGateTime);
            BinaryUtils.Read(input, ref offset, out this.gainCorrection);
            BinaryUtils.Read(input, ref offset, out this.nrOfHorizontalScalings);
        }
    }
}
