namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using System.Threading;

    /// <summary>
    /// Reads the waveforms of a snapshot and of its replays from the files of an unpacked
    /// snapshot file in directory.
    /// </summary>
    internal interface IWaveformFileReader
    {
        bool Load(DatabaseControl.Snapshot snapshot, DatabaseControl.Snapshot[] replays, string directory, CancellationToken cancel);
    }
}
