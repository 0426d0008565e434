/*
 * Checks how the waveform charts label and place their axis ticks. CustomLabelFormatter renders
 * tick values in the axis's unit prefix and cursor values as raw numbers. CustomTickProvider
 * builds ticks from a number of divisions or from a fixed step. SciWaveformYAxisHelper shifts a Y
 * range so its ticks fall on round values. Axis is a bare IAxisParams that gives the tick
 * providers only the fields they read.
 */
using System;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.UserInterface.Components;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>The labels and ticks of the waveform charts' axes (CustomLabelFormatter, CustomTickProvider, SciWaveformYAxisHelper).</summary>
    public class AxisLabelAndTickTests
    {
        private sealed class Axis : IAxisParams
        {
            public IRange VisibleRange { get; set; }
            public IComparable MajorDelta { get; set; }
            public IComparable MinorDelta { get; set; }
            public bool AutoTicks { get; set; }
            public string TextFormatting { get; set; }
        }

        [Fact]
        public void TickLabelsShowTheValueInTheAxisPrefixAndCursorLabelsTheRawValue()
        {
            var formatter = new CustomLabelFormatter(SelmetraUnit.For(SelmetraUnitId.VOLT), UnitPrefix.For(UnitPrefixId.Milli));
            // With a milli prefix, 0.25 becomes "250"; the test also expects 7 to stay "7".
            Assert.Equal("250", formatter.FormatLabel(0.25));
            Assert.Equal("7", formatter.FormatLabel(7));
            // Cursor labels use the value's plain ToString, which depends on the current culture
            // and has no prefix.
            Assert.Equal(0.25.ToString(), formatter.FormatCursorLabel(0.25));
        }

        [Fact]
        public void AReusedTickLabelGetsOnlyItsTextReplaced()
        {
            var formatter = new CustomLabelFormatter(SelmetraUnit.For(SelmetraUnitId.VOLT), UnitPrefix.For(UnitPrefixId.Kilo));
            var label = new DefaultTickLabelViewModel { Text = "old" };
            // The same view model comes back, and only its Text changes: 2000 V in kilo shows as
            // "2".
            Assert.Same(label, formatter.UpdateDataContext(label, 2000.0));
            Assert.Equal("2", label.Text);
        }

        [Fact]
        public void DivisionsSplitTheVisibleRangeAndTheLastTickIsTheFirstAboveIt()
        {
            var axis = new Axis { VisibleRange = new DoubleRange(0, 10) };
            // Range 0..10 in 5 divisions gives a step of 2. Ticks run from 0 up to 12, the first
            // one above the maximum. No minor ticks are produced.
            Assert.Equal(new[] { 0.0, 2, 4, 6, 8, 10, 12 }, CustomTickProvider.NumberOfDivs(5).GetMajorTicks(axis));
            Assert.Empty(CustomTickProvider.NumberOfDivs(5).GetMinorTicks(axis));
        }

        [Fact]
        public void AFixedStepOfZeroFallsBackToTheAxisOwnMajorDelta()
        {
            var axis = new Axis { VisibleRange = new DoubleRange(-1, 1), MajorDelta = 1.0 };
            // A step of 0.5 from -1 ends at 1.5. With no step given, the axis's MajorDelta of 1 is
            // used, giving -1, 0, 1, 2.
            Assert.Equal(new[] { -1.0, -0.5, 0, 0.5, 1, 1.5 }, CustomTickProvider.MajorDelta(0.5).GetMajorTicks(axis));
            Assert.Equal(new[] { -1.0, 0, 1, 2 }, CustomTickProvider.MajorDelta().GetMajorTicks(axis));
        }

        [Fact]
        public void AnAxisWithoutAVisibleRangeGivesNoTicks()
        {
            var axis = new Axis { VisibleRange = null };
            Assert.Empty(CustomTickProvider.NumberOfDivs(4).GetMajorTicks(axis));
        }

        [Fact]
        public void ARangeOverZeroIsScrolledSoThatTheTickNearestZeroLandsOnIt()
        {
            // -4.3..5.7 crosses zero with 1 V divisions. It is shifted by +0.3 so the ticks fall
            // on whole volts: -4..6.
            var range = new SciWaveformYAxisHelper().ScrollYForPrettyLabels(new DoubleRange(-4.3, 5.7), 10, YScale.FromDivSize(1, SelmetraUnitId.VOLT));
            Assert.Equal(-4.0, range.Min, 9);
            Assert.Equal(6.0, range.Max, 9);
        }

        [Fact]
        public void ARangeBesideZeroHasBothEndsFlooredInTheScalePrefix()
        {
            // 1.7 mV..11.2 mV does not cross zero, so each end is floored in millivolts: 1 mV and
            // 11 mV.
            var range = new SciWaveformYAxisHelper().ScrollYForPrettyLabels(new DoubleRange(0.0017, 0.0112), 10, YScale.FromDivSize(0.002, SelmetraUnitId.VOLT));
            Assert.Equal(0.001, range.Min, 12);
            Assert.Equal(0.011, range.Max, 12);
        }
    }
}
