using System;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>The arithmetic of the analyse chart's cursors: a cursor's X is an offset from the waveform's time stamp.</summary>
    public class CursorTests
    {
        private static readonly DateTime Stamp = new DateTime(2019, 3, 4, 9, 5, 7, 250);
        private static readonly SelmetraUnit Seconds = SelmetraUnit.For(SelmetraUnitId.Second);

        private static DateTimeHiRes At(double seconds) => new DateTimeHiRes(Stamp, new TimeSpanHiRes(seconds, Seconds));

        [Fact]
        public void TheDistanceBetweenCursorsKeepsNanosecondsAndIsShownWithAPrefix()
        {
            var dx = At(0.000001125).Sub(At(0.000000125));
            Assert.Equal(1e-6, dx.Seconds, 15);
            Assert.Equal("1 µs", dx.ToString(TimeSpanHiRes.StringType.Unspecified));
            Assert.Equal("-1.25ms", new TimeSpanHiRes(-0.00125, Seconds).ToString(TimeSpanHiRes.StringType.Minimal));
        }

        [Fact]
        public void SpansFromAMinuteOnAreWrittenInMinutesAndHoursAndNoTimeUnitIsRefused()
        {
            Assert.Equal("01h 02m 05.5s", new TimeSpanHiRes(3725.5, Seconds).ToString(TimeSpanHiRes.StringType.Short));
            Assert.Equal("30m00s", new TimeSpanHiRes(0.5, SelmetraUnit.For(SelmetraUnitId.U_HR)).ToString(TimeSpanHiRes.StringType.Minimal));
            Assert.Throws<ArgumentException>(() => new TimeSpanHiRes(1, SelmetraUnit.For(SelmetraUnitId.VOLT)));
        }

        [Fact]
        public void ACursorTimeIsTheStampPlusTheOffsetCarriedIntoTheNextSecond()
        {
            Assert.Equal("09:05:07.250000125", At(0.000000125).ToString(false));
            Assert.Equal("2019-03-04 09:05:08.100000000", At(0.85).ToString(true));
        }

        [Fact]
        public void TheCursorBlockLabelsTheDistanceAndResetsToZeroValues()
        {
            var block = new AnalyzeCursorBlockViewModel(null, null) { Dx = At(0.002).Sub(At(0)) };
            Assert.Equal("2 ms", block.DxLabel);

            block.Reset();
            Assert.Equal(string.Empty, block.DxLabel);
            Assert.Equal($"{0.0:0.0}", block.DyMin);
        }
    }
}
