using System;
using Selmetra.BuildingBlocks;
using Selmetra.TORRAFEN.Common;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    /// <summary>
    /// Label provider for the Y axis of FFT chart panes.
    /// </summary>
    public class FftYAxisLabelProvider : NumericLabelProvider
    {
        private readonly SelmetraUnit unit;

        /// <summary>
        /// A null unit falls back to the Unknown unit, so formatting never gets a null unit.
        /// </summary>
        public FftYAxisLabelProvider(SelmetraUnit unit)
        {
            this.unit = unit ?? SelmetraUnit.For(SelmetraUnitId.Unknown);
        }

        /// <summary>
        /// dataValue must be a boxed double, or the cast throws. Tick labels have no space before
        /// the unit; cursor labels have one.
        /// </summary>
        public override String FormatLabel(IComparable dataValue)
        {
            // don't use Value_Prefix_ShortName translations because it contains additional garbage
            var number = Number.Beauty((double)dataValue, unit);

            return number.PrefixedValueString + number.PrefixedUnit;
        }

        public override String FormatCursorLabel(IComparable dataValue)
        {
            var number = Number.Beauty((double)dataValue, unit);
            return number.PrefixedValueString + " " + number.PrefixedUnit;
        }
    }
}
