using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.UserInterface.Components;
using SciChart.Data.Model;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>The vertical scale of a trace (YScale) and the Y axis arithmetic of the waveform chart (SciWaveformYAxisHelper).</summary>
    public class YScaleTests
    {
        private static double Div(double divSize, YScaleBookmarkMode mode) =>
            YScale.FromDivSize(divSize, SelmetraUnitId.VOLT, mode).Number.Value;

        [Fact]
        public void ADivisionSizeIsPutOnTheOneTwoFiveStepsByMode()
        {
            Assert.Equal(0.5, Div(0.34, YScaleBookmarkMode.Closest), 12); // nearest by ratio, not by difference
            Assert.Equal(0.5, Div(0.3, YScaleBookmarkMode.Squeeze), 12);
            Assert.Equal(0.1, Div(0.3, YScaleBookmarkMode.Inflate), 12);
            Assert.Equal(5, Div(2.1, YScaleBookmarkMode.RoundUp), 12);
            Assert.Equal(2, Div(2, YScaleBookmarkMode.RoundUp), 12);
        }

        [Fact]
        public void AVisibleRangeGivesAStepScaleAndTheRangeOfThatScaleAroundTheSameCentre()
        {
            var scale = YScale.FromVisibleRange(new DoubleRange(0, 7), 8, SelmetraUnitId.VOLT, YScaleBookmarkMode.Model, out var normalized);
            Assert.Equal("1 V", scale.Number.ToString());
            Assert.Equal((-0.5, 7.5), (normalized.Min, normalized.Max));
        }

        [Fact]
        public void AScaleTypedInItsPrefixKeepsThatPrefix()
        {
            var scale = YScale.FromDivSize(0.002, SelmetraUnitId.VOLT).ChangePrefixedValue(5);
            Assert.Equal(0.005, scale.Number.Value, 12);
            Assert.Equal("5 mV", scale.Number.ToString());
        }

        [Fact]
        public void TicksSplitTheRangeIntoDivisionsIncludingBothEnds()
        {
            Assert.Equal(new[] { -5.0, -2.5, 0, 2.5, 5 }, new SciWaveformYAxisHelper().GetTicks(new DoubleRange(-5, 5), 4));
        }

        [Fact]
        public void ARangeOverZeroIsScrolledSoThatTheTickNearestZeroLandsOnIt()
        {
            var range = new SciWaveformYAxisHelper().ScrollYForPrettyLabels(new DoubleRange(-4.3, 5.7), 10, YScale.FromDivSize(1, SelmetraUnitId.VOLT));
            Assert.Equal(-4.0, range.Min, 9);
            Assert.Equal(6.0, range.Max, 9);
        }

        [Fact]
        public void ARangeBesideZeroHasBothEndsFlooredInTheScalePrefix()
        {
            var range = new SciWaveformYAxisHelper().ScrollYForPrettyLabels(new DoubleRange(0.0017, 0.0112), 10, YScale.FromDivSize(0.002, SelmetraUnitId.VOLT));
            Assert.Equal(0.001, range.Min, 12);
            Assert.Equal(0.011, range.Max, 12);
        }
    }
}
