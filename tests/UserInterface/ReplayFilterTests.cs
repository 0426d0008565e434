/*
 * Tests the dialog model that chooses which replay snapshots to download. GetFilter blocks on a
 * worker task until the Start or Cancel command answers it, which Answer provides. Index 0 is the
 * latest snapshot, and older ones have lower negative numbers. Start is enabled only when the
 * first index is not above the second and at least one input is chosen.
 */
using System;
using System.Threading.Tasks;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>Choosing which replay snapshots to download (DownloadReplayFilterViewModel, DownloadReplaySnapshotFilter).</summary>
    public class ReplayFilterTests
    {
        /// <summary>GetFilter blocks until Start or Cancel; the command is repeated until it returns, as a signal given before GetFilter waits is cleared.</summary>
        private static DownloadReplaySnapshotFilter Answer(DownloadReplayFilterViewModel model, Task<DownloadReplaySnapshotFilter> filter, bool start)
        {
            // Polls for 50 ms per try and gives up after 100 tries, about five seconds.
            for (var tries = 0; !filter.Wait(50); tries++)
            {
                Assert.True(tries < 100, "GetFilter did not return");
                (start ? model.StartCommand : model.CancelCommand).Execute(null);
            }
            return filter.Result;
        }

        [Fact]
        public void EveryStoredSnapshotIsOfferedAndStartGivesTheWholeRangeWithTheEnabledInputs()
        {
            var model = new DownloadReplayFilterViewModel();
            // Count 3, with inputs A to D given as true, false, true, false.
            var filter = Answer(model, Task.Run(() => model.GetFilter(3, true, false, true, false)), true);

            Assert.Equal(new[] { 0, -1, -2 }, model.IndexItems);
            // Index1 is the oldest (-2), Index2 the latest (0), and Count is 3. Screen comes back
            // true.
            Assert.Equal((-2, 0, 3), (filter.Index1, filter.Index2, filter.Count));
            Assert.Equal((true, true, false, true, false), (filter.Screen, filter.InputA, filter.InputB, filter.InputC, filter.InputD));
        }

        [Fact]
        public void CancelGivesNoFilterAndNoSnapshotsAreRefused()
        {
            var model = new DownloadReplayFilterViewModel();
            Assert.Null(Answer(model, Task.Run(() => model.GetFilter(1, true, true, true, true)), false));
            // A count of zero is refused. GetAwaiter().GetResult() rethrows the exception itself
            // rather than an AggregateException.
            Assert.Throws<ArgumentOutOfRangeException>(() => model.GetFilter(0, true, true, true, true).GetAwaiter().GetResult());
        }

        [Fact]
        public void StartNeedsTheLowerIndexFirstAndAnInputAndMarksWhatIsWrong()
        {
            // Index1 -1 is above Index2 -3, so Start is disabled and the index border, not the
            // input border, is 2 thick.
            var model = new DownloadReplayFilterViewModel { InputB = true, SelectedIndex1 = -1, SelectedIndex2 = -3 };
            Assert.Equal((false, 2, 0), (model.IsStartCommandEnabled, model.IndexErrorBorderThickness, model.InputErrorBorderThickness));

            // Equal indexes are allowed.
            model.SelectedIndex2 = -1;
            Assert.True(model.IsStartCommandEnabled);

            // With no input chosen, only the input border is marked.
            model.InputB = false;
            Assert.Equal((false, 0, 2), (model.IsStartCommandEnabled, model.IndexErrorBorderThickness, model.InputErrorBorderThickness));
        }

        [Fact]
        public void AllIndexesSelectsFromTheOldestToTheLatest()
        {
            var model = new DownloadReplayFilterViewModel { IndexItems = new System.Collections.Generic.List<int> { 0, -1, -2, -3 }, SelectedIndex1 = -1, SelectedIndex2 = -1 };
            model.AllIndexesCommand.Execute(null);
            // Selects the lowest item (-3) as Index1 and the highest (0) as Index2.
            Assert.Equal((-3, 0), (model.SelectedIndex1, model.SelectedIndex2));
        }
    }
}
