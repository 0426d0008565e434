using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// Copies a snapshot's waveform samples to the clipboard as text, in the rows of the CSV export
    /// separated by tabs, so that they paste into a spreadsheet. The copy starts at startSample and
    /// holds at most endSample samples (the callers pass the sample count there).
    /// </summary>
    public class CopyWaveformsToClipboard
    {
        public void Run(SlimSnapshot snapshot, int startSample, int endSample)
        {
            // Nothing is copied without a snapshot (no selection).
            if (snapshot == null)
                return;

            var output = new MemoryStream();
            var writer = new SnapshotCsvWriter(snapshot, output, null, null, CancellationToken.None,
                separator: '\t', skip: startSample, take: endSample, writePreamble: false);
            writer.Execute();

            Clipboard.SetText(Encoding.UTF8.GetString(output.ToArray()));
            ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage(
                "UserInterfaceSubsystem", MessageID.WaveformCopiedToClipboard.ToString(), true);
        }
    }
}
