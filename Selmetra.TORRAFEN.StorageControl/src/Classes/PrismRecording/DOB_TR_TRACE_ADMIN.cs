/*
 * Parses a trace's administration record into public fields that callers read after loading. The
 * record is read in a fixed order through one offset passed by ref: seven signed-byte codes and a
 * pad byte, ten FLOAT10 values, the time of the last reset, then two 16-bit counts and the number
 * of horizontal scalings.
 */
using System;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public class DOB_TR_TRACE_ADMIN
    {
        public FLOAT10 horizontalOffset = new FLOAT10();
        public FLOAT10 verticalOffset = new FLOAT10();
        public FLOAT10 horizontalScale = new FLOAT10();
        public FLOAT10 verticalScale = new FLOAT10();
        public FLOAT10 horizontalResolution = new FLOAT10();
        public FLOAT10 verticalResolution = new FLOAT10();
        public FLOAT10 trendValueResolution = new FLOAT10();
        public FLOAT10 trendUpperScaleValue = new FLOAT10();
        public FLOAT10 trendLowerScaleValue = new FLOAT10();
        public FLOAT10 noiseFloor = new FLOAT10();
        public SIGNED_TIME timeOfLastReset = new SIGNED_TIME();

        public sbyte traceType;
        public sbyte channelId;
        public sbyte triggerSource;
        public sbyte horizontalUnit;
        public sbyte verticalUnit;
        public sbyte presentationType;
        public sbyte characteristic;
        public UInt16 nrOfSamplesInGateTime;
        public UInt16 gainCorrection;
        public sbyte nrOfHorizontalScalings;
 
        /// <summary>
        /// Reads the fields in file order, not declaration order; moving any call shifts every
        /// field after it, and offset ends past the last byte read.
        /// </summary>
        public void LoadFromBytes(byte[] input, ref int offset)
        {
            BinaryUtils.Read(input, ref offset, out traceType);

            BinaryUtils.Read(input, ref offset, out channelId);

            BinaryUtils.Read(input, ref offset, out triggerSource);

            BinaryUtils.Read(input, ref offset, out horizontalUnit);

            BinaryUtils.Read(input, ref offset, out verticalUnit);

            BinaryUtils.Read(input, ref offset, out presentationType);

            BinaryUtils.Read(input, ref offset, out characteristic);
            offset++; // skip pad

            // Ten FLOAT10 values in a row, each reading itself from the shared offset: offsets,
            // scales and resolutions for both axes, then the trend resolution and scale limits,
            // and the noise floor.
            horizontalOffset.LoadFromBytes(input, ref offset);
            verticalOffset.LoadFromBytes(input, ref offset);
            horizontalScale.LoadFromBytes(input, ref offset);
            verticalScale.LoadFromBytes(input, ref offset);
            horizontalResolution.LoadFromBytes(input, ref offset);
            verticalResolution.LoadFromBytes(input, ref offset);
            trendValueResolution.LoadFromBytes(input, ref offset);
            trendUpperScaleValue.LoadFromBytes(input, ref offset);
            trendLowerScaleValue.LoadFromBytes(input, ref offset);
            noiseFloor.LoadFromBytes(input, ref offset);

            // The reset time sits between the floating-point block and the integer tail, so it
            // must be read here.
            timeOfLastReset.LoadFromBytes(input, ref offset);

            BinaryUtils.Read(input, ref offset, out nrOfSamplesInGateTime);

            BinaryUtils.Read(input, ref offset, out gainCorrection);

            BinaryUtils.Read(input, ref offset, out nrOfHorizontalScalings);
        }
    }
}
