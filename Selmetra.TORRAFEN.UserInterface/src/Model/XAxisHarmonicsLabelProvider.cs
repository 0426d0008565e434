/*
 * Formats X-axis values of a harmonics chart as harmonic numbers, with the same "h" label for axis
 * ticks and cursor.
 */
using System;
using Selmetra.BuildingBlocks;
using Selmetra.TORRAFEN.Common;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    /// <summary>
    /// Label provider for XAxisHarmonics chart pane.
    /// </summary>
    internal class XAxisHarmonicsLabelProvider : NumericLabelProvider
    {
        public override String FormatLabel(IComparable dataValue)
        {
            return FormatHarmonicLabel((double) dataValue);
        }

        public override String FormatCursorLabel(IComparable dataValue)
        {
            return FormatHarmonicLabel((double) dataValue);
        }


        private String FormatHarmonicLabel(double valToFormat)
        {
            // Math.Round rounds halfway values to even: 3.4 gives "h3", 2.5 gives "h2" and 3.5
            // gives "h4".
            return String.Format("h{0}", Convert.ToInt32(Math.Round(valToFormat, 0)));
        }
    }
}
