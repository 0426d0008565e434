/*
 * Declares the operations of an instrument: identification and status queries, starting logging,
 * downloads of reports, snapshots, values and screens, and uploads of waveforms, setups and key
 * presses. Most calls return bool with their results in out parameters, while the report list
 * comes back as an array and a waveform upload as YesNoCancel.
 */
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;

namespace Selmetra.TORRAFEN.DeviceManagement.Interfaces {

    public interface ISelmetraDevice : IDevice {
        /// <summary>
        /// The property is settable, so a different repeater can be assigned to the device.
        /// </summary>
        ISelmetraDeviceRepeater Repeater { get; set; }
        string InstrumentTypeName { get; set; }
        int DeviceScreenXDivisions { get; }
        int DeviceScreenYDivisions { get; }
        SelmetraDeviceKeyMode KeyMode { get; }

        bool IsConnected(bool retry);
        void SwitchOn();
        void Cancel();
        bool GetIdentification(out SelmetraIdentification selmetraId);
        string GetDownloadInterface();
        /// <summary>
        /// external defaults to true when the argument is omitted.
        /// </summary>
        bool GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, bool external = true);
        bool GetMeasurementInfo(out SelmetraMeasurementInfo info);
        bool GetSetupInfo(out SelmetraSetupStoreInfo info);
        bool GetChannelInfo(out SelmetraChannelInfo info);

        bool StartWaveformLogging();
        bool StartDataLogging();

        QrReport[] DownloadReportList();
        /// <summary>
        /// Takes a QrReport, the element type of the list that DownloadReportList returns.
        /// </summary>
        bool DownloadReportFiles(QrReport report);
        bool DownloadActiveSnapshot();
        bool DownloadReplaySnapshot();
        bool DownloadStoredSnapshot(int snapshotNumber, string recommendedTitle);
        bool DownloadWaveformLoggingSnapshot(int index, int count);
        bool DownloadValues(SelmetraReadingID[] readingId, out double[] readingValue);
        bool DownloadActiveScreen(IProgressSet progress, out SelmetraScreen screen);

        YesNoCancel UploadReferenceWaveform(SelmetraWaveformID waveformId, SelmetraWaveform waveform);
        bool UploadSetup(int setupNumber, SelmetraSetup setup);
        bool UploadKeyPress(SelmetraKeyID keyId);
    }
}
