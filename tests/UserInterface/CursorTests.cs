/*
 * Tests AnalyzeCursorBlockViewModel. Cursor times are built as offsets in seconds from a fixed
 * stamp. The first test labels the time difference between two cursors and then resets the block.
 * The second checks that Reset also clears the cursor labels.
 */
using System;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>The analyse chart's cursor block: a cursor's X is an offset from the waveform's time stamp.</summary>
    public class CursorTests
    {
        private static readonly DateTime Stamp = new DateTime(2019, 3, 4, 9, 5, 7, 250);
        private static readonly SelmetraUnit Seconds = SelmetraUnit.For(SelmetraUnitId.Second);

        /// <summary>
        /// Builds a high-resolution time that lies the given number of seconds after Stamp.
        /// </summary>
        private static DateTimeHiRes At(double seconds) => new DateTimeHiRes(Stamp, new TimeSpanHiRes(seconds, Seconds));

        [Fact]
        public void TheCursorBlockLabelsTheDistanceAndResetsToZeroValues()
        {
            // Both view-model dependencies are null; the tests touch only labels and Reset. A
            // 0.002 s difference is labelled "2 ms".
            var block = new AnalyzeCursorBlockViewModel(null, null) { Dx = At(0.002).Sub(At(0)) };
            Assert.Equal("2 ms", block.DxLabel);

            block.Reset();
            Assert.Equal(string.Empty, block.DxLabel);
            // Interpolation formats 0.0 in the current culture, so the decimal separator matches
            // what the view model produces.
            Assert.Equal($"{0.0:0.0}", block.DyMin);
        }

        [Fact]
        public void ResettingTheCursorBlockClearsTheCursorTimes()
        {
            var block = new AnalyzeCursorBlockViewModel(null, null) { X1ShortLabel = "2 ms", X2LongLabel = "09:05:07.252" };

            block.Reset();
            Assert.Equal(string.Empty, block.X1ShortLabel);
            // After Reset, X1ShortLabel is an empty string, but X2LongLabel is null.
            Assert.Null(block.X2LongLabel);
        }
    }
}
