/*
 * Formats SciChart axis tick labels as values with a unit prefix. Both label creation paths go
 * through FormatLabel, which turns a double into a Number built from the fixed unit and prefix and
 * returns its prefixed text. Any other value type is logged as a warning and shown with ToString,
 * and cursor labels are never unit-formatted.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class CustomLabelFormatter : LabelProviderBase
    {
        public readonly SelmetraUnit Unit;
        private readonly UnitPrefix prefix;
        private readonly ILogger log = Logger.Log.ForContext<CustomLabelFormatter>();

        public CustomLabelFormatter(SelmetraUnit unit, UnitPrefix prefix)
        {
            // Both arguments are required; null for either throws ArgumentNullException, so
            // FormatLabel can rely on them.
            Unit = unit ?? throw new ArgumentNullException(nameof(unit));
            this.prefix = prefix ?? throw new ArgumentNullException(nameof(prefix));
        }

        public override void OnBeginAxisDraw()
        {
        }

        public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            var dataContext = new DefaultTickLabelViewModel();
            // New labels reuse UpdateDataContext, so created and updated ticks are formatted the
            // same way.
            return UpdateDataContext(dataContext, dataValue);
        }

        public override ITickLabelViewModel UpdateDataContext(ITickLabelViewModel labelDataContext,
            IComparable dataValue)
        {
            var formattedString = FormatLabel(dataValue);
            labelDataContext.Text = formattedString;
            return labelDataContext;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            if (dataValue is double d)
            {
                var customNumber = new Number(d, Unit, prefix);
                var prefixedValueString = customNumber.PrefixedValueString;
                return prefixedValueString;
            }

            log.Warning($"formatting of {dataValue} failed");
            return dataValue.ToString();
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return dataValue.ToString();
        }
    }
}
