/*
 * Formats spectrum X-axis values through Number.Beauty after clamping negatives to zero. Tick
 * labels use the Unknown unit with value and unit joined directly, while cursor labels use Hz with
 * a space between them.
 */
using System;
using Selmetra.BuildingBlocks;
using Selmetra.TORRAFEN.Common;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    /// <summary>
    /// Label provider for the X axis of spectrum chart panes.
    /// </summary>
    class XAxisSpectrumLabelProvider : NumericLabelProvider
    {
        public override string FormatLabel(IComparable dataValue)
        {
            var valToFormat = (double) dataValue;
            // Any negative value is labelled as zero, so no tick or cursor label shows a minus
            // sign.
            if (valToFormat < 0)
            {
                valToFormat = 0;
            }

            // don't use Value_Prefix_Name translations because it contains additional garbage
            var number = Number.Beauty(valToFormat, SelmetraUnit.For(SelmetraUnitId.Unknown));

            return number.PrefixedValueString + number.PrefixedUnit;
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            var valToFormat = (double) dataValue;
            if (valToFormat < 0)
            {
                valToFormat = 0;
            }

            var number = Number.Beauty(valToFormat, SelmetraUnit.For(SelmetraUnitId.Hz));

            return number.PrefixedValueString + " " + number.PrefixedUnit;
        }
    }
}
