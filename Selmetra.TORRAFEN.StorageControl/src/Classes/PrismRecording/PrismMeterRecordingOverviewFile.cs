/*
 * Loads a recording's overview traces from DataFolder; channel A's file is required and channel
 * B's is optional. Each file is decoded into a DOB_TRACE_DATA_OBJECT. Its traceAdmin codes are
 * cast to presentation, characteristic and unit IDs and copied, together with scales and
 * resolutions, into the channel's trace info. The sample format is set to envelope, with a fixed
 * grid of 8 horizontal by 10 vertical divisions.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System.IO;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public class PrismMeterRecordingOverviewFile
    {
        /// <summary>
        /// The names are appended to DataFolder by concatenation, so DataFolder must end with a
        /// separator.
        /// </summary>
        public const string OVRAFILE = "chA-mrAllIn1";
        public const string OVRBFILE = "chB-mrAllIn1";

        public string DataFolder = null;

        //overview channel A
        public DOB_TRACE_DATA_OBJECT TraceDataA = null;
        public TraceInfoType TraceInfoA;
        public TraceDataType TraceDataTypeA;
        public SelmetraPresentationID PresentationA;
        public SelmetraCharacteristicID CharecteristicA;
        public SelmetraReadingID readingIDA;

        //overview channel B
        public DOB_TRACE_DATA_OBJECT TraceDataB = null;
        public TraceInfoType TraceInfoB;
        public TraceDataType TraceDataTypeB;
        public SelmetraPresentationID PresentationB;
        public SelmetraCharacteristicID CharecteristicB;
        public SelmetraReadingID readingIDB;

        /// <summary>
        /// Returns false when DataFolder is unset or channel A's file is missing; returns true with
        /// channel B untouched when only channel A's file exists.
        /// </summary>
        public bool LoadOverview()
        {
            if (DataFolder == null)
            {
                return false;
            }

            string DataAFile = DataFolder + OVRAFILE;
            string DataBFile = DataFolder + OVRBFILE;

            if (!File.Exists(DataAFile))
            {
                return false;
            }

            // Each buffer is parsed from offset 0; LoadFromBytes advances startPos, which is why
            // it is reset before channel B.
            int startPos = 0;

            TraceDataA = new DOB_TRACE_DATA_OBJECT();

            byte[] bytesA = File.ReadAllBytes(DataAFile);

            TraceDataA.LoadFromBytes(bytesA, ref startPos);

            TraceDataTypeA.SampleFormat = Selmetra.TORRAFEN.DatabaseControl.SampleFormat.Envelope;

            // The raw traceAdmin codes are cast straight to the enum types, with no range check.
            PresentationA = (SelmetraPresentationID)TraceDataA.traceAdmin.traceType;
            CharecteristicA = (SelmetraCharacteristicID)TraceDataA.traceAdmin.characteristic;

            TraceInfoA.XDivisions = 8;
            TraceInfoA.XUnit = (SelmetraUnitId)TraceDataA.traceAdmin.horizontalUnit;
            TraceInfoA.XScale = TraceDataA.traceAdmin.horizontalScale.ToFloat();
            TraceInfoA.XResolution = TraceDataA.traceAdmin.horizontalResolution.ToFloat();

            TraceInfoA.YDivisions = 10;
            TraceInfoA.YUnit = (SelmetraUnitId)TraceDataA.traceAdmin.verticalUnit;
            TraceInfoA.YScale = TraceDataA.traceAdmin.verticalScale.ToFloat();
            TraceInfoA.YResolution = TraceDataA.traceAdmin.verticalResolution.ToFloat();

            if (!File.Exists(DataBFile))  //ch B is not always available
            {
                return true;
            }

            startPos = 0;

            // TraceDataB is replaced only when channel B's file exists; otherwise it keeps its
            // previous value, which is null on a fresh instance.
            TraceDataB = new DOB_TRACE_DATA_OBJECT();

            byte[] bytesB = File.ReadAllBytes(DataBFile);

            TraceDataB.LoadFromBytes(bytesB, ref startPos);

            TraceDataTypeB.SampleFormat = Selmetra.TORRAFEN.DatabaseControl.SampleFormat.Envelope;

            PresentationB = (SelmetraPresentationID)TraceDataB.traceAdmin.traceType;
            CharecteristicB = (SelmetraCharacteristicID)TraceDataB.traceAdmin.characteristic;

            TraceInfoB.XDivisions = 8;
            TraceInfoB.XUnit = (SelmetraUnitId)TraceDataB.traceAdmin.horizontalUnit;
            TraceInfoB.XScale = TraceDataB.traceAdmin.horizontalScale.ToFloat();
            TraceInfoB.XResolution = TraceDataB.traceAdmin.horizontalResolution.ToFloat();

            TraceInfoB.YDivisions = 10;
            TraceInfoB.YUnit = (SelmetraUnitId)TraceDataB.traceAdmin.verticalUnit;
            TraceInfoB.YScale = TraceDataB.traceAdmin.verticalScale.ToFloat();
            TraceInfoB.YResolution = TraceDataB.traceAdmin.verticalResolution.ToFloat();

            return true;
        }
    }
}
