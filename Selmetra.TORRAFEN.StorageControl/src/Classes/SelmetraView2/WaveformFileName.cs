namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using System.Globalization;

    /// <summary>
    /// Names of the waveform files in a snapshot file: a summary per snapshot and a sample file per
    /// waveform, e.g. Waveforms.json, Samples_0.bin, and for replay 3 Waveforms3.json,
    /// Samples3_0.bin.
    /// </summary>
    internal class WaveformFileName
    {
        public string Summary() => "Waveforms.json";

        public string ReplaySummary(long replayIndex) => string.Format(CultureInfo.InvariantCulture, "Waveforms{0}.json", replayIndex);

        public string Samples(int waveformIndex) => string.Format(CultureInfo.InvariantCulture, "Samples_{0}.bin", waveformIndex);

        public string ReplaySamples(long replayIndex, int waveformIndex) =>
            string.Format(CultureInfo.InvariantCulture, "Samples{0}_{1}.bin", replayIndex, waveformIndex);
    }
}
