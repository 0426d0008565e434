/*
 * Extension methods for a chart numeric axis: one applies one brush to both tick labels and
 * border, the other compares the visible range with the data range.
 */
using System.Collections.Concurrent;
using Selmetra.TORRAFEN.Common;


namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{

    public static class NumericAxisExtension {
        public static void SetBrush(this SciChart.Charting.Visuals.Axes.NumericAxis axis, System.Windows.Media.Brush brush)
        {
            axis.TickTextBrush = brush;
            axis.BorderBrush = brush;
        }

        /// <summary>
        /// Returns true only when both ranges exist and are equal; a missing range on either side
        /// gives false.
        /// </summary>
        public static bool IsAllDataVisible(this SciChart.Charting.Visuals.Axes.NumericAxis axis) {
            var dataRange = axis.DataRange?.AsDoubleRange();
            if (dataRange != null){
                var dispRange = axis.VisibleRange?.AsDoubleRange();
                if (dispRange !=null) {
                    if(dataRange.IsEqual(dispRange)){
                        return true;
                    } else {
                        return false;
                    }
                }

            }
            return false;
        }
    }
}
