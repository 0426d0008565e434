using System.Threading.Tasks;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Which replay snapshots to download, Index1 to Index2 (0 is the latest, -1 the one before),
    /// and what of each: the screen and the inputs.
    /// </summary>
    public class DownloadReplaySnapshotFilter
    {
        /// <summary>
        /// Asks the user for a filter; null when the user cancels.
        /// </summary>
        public interface IFactory
        {
            Task<DownloadReplaySnapshotFilter> CreateDownloadReplaySnapshotFilter(int replayCount, bool inputAEnabled, bool inputBEnabled, bool inputCEnabled, bool inputDEnabled);
        }

        public DownloadReplaySnapshotFilter(int index1, int index2, bool screen, bool inputA, bool inputB, bool inputC, bool inputD)
        {
            Index1 = index1;
            Index2 = index2;
            Screen = screen;
            InputA = inputA;
            InputB = inputB;
            InputC = inputC;
            InputD = inputD;
        }

        public int Index1 { get; }

        public int Index2 { get; }

        /// <summary>
        /// How many snapshots the range holds.
        /// </summary>
        public int Count => Index2 - Index1 + 1;

        public bool Screen { get; }

        public bool InputA { get; }

        public bool InputB { get; }

        public bool InputC { get; }

        public bool InputD { get; }
    }
}
