using Selmetra.TORRAFEN.DatabaseControl;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// A waveform handed to SciChart.SetWaveforms together with its snapshot and the chart side its
    /// Y axis goes to.
    /// </summary>
    public class AlignedWaveform
    {
        public AlignedWaveform(SlimSnapshot snapshot, SlimWaveform waveform, Side side)
        {
            Snapshot = snapshot;
            Waveform = waveform;
            Side = side;
        }

        public SlimSnapshot Snapshot { get; }

        public SlimWaveform Waveform { get; }

        public Side Side { get; }
    }
}
