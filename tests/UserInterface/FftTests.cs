/*
 * Checks two things: how FftWindowSize picks a power-of-two window from a sample count, and how
 * the FFT chart's Y, spectrum and harmonics axes format tick and cursor labels. The interpolated
 * expectations use the current culture's decimal separator.
 */
using System;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Model;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>The FFT's window size and the labels of the FFT chart's axes.</summary>
    public class FftTests
    {
        [Fact]
        public void TheWindowIsTheNearestPowerOfTwoAndTheLargerOneOnATie()
        {
            // 1400 lies 376 from 1024 and 648 from 2048. 1536 lies exactly midway, so the larger
            // window is chosen. 1 gives 2, the smallest window.
            Assert.Equal(1024, FftWindowSize.Find(1400));
            Assert.Equal(2048, FftWindowSize.Find(1536));
            Assert.Equal(2, FftWindowSize.Find(1));
        }

        [Fact]
        public void YLabelsCarryPrefixAndUnitWithASpaceOnlyAtTheCursor()
        {
            var provider = new FftYAxisLabelProvider(SelmetraUnit.For(SelmetraUnitId.VOLT));
            // 0.0025 V shows as 2.5 with an m prefix. Only the cursor label puts a space before
            // the unit.
            Assert.Equal($"{2.5}mV", provider.FormatLabel(0.0025));
            Assert.Equal($"{2.5} mV", provider.FormatCursorLabel(0.0025));
            // With no unit, only the prefix is shown.
            Assert.Equal("3k", new FftYAxisLabelProvider(null).FormatLabel(3000.0));
        }

        [Fact]
        public void SpectrumXLabelsShowNoNegativeFrequencyAndTheCursorNamesHertz()
        {
            var provider = new XAxisSpectrumLabelProvider();
            Assert.Equal($"{1.5}k", provider.FormatLabel(1500.0));
            // A negative frequency is labelled 0.
            Assert.Equal("0", provider.FormatLabel(-20.0));
            Assert.Equal($"{1.5} kHz", provider.FormatCursorLabel(1500.0));
        }

        [Fact]
        public void HarmonicLabelsRoundToTheNearestHarmonicAndHalvesToEven()
        {
            var provider = new XAxisHarmonicsLabelProvider();
            // 2.6 rounds to harmonic 3. 2.5 lies midway and rounds to the even 2.
            Assert.Equal("h3", provider.FormatLabel(2.6));
            Assert.Equal("h2", provider.FormatCursorLabel(2.5));
        }
    }
}
