/*
 * Looks up, inside a chart's modifier group, the Y-pan modifier bound to a given axis.
 */
using System.Linq;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
     public static class ModifierGroupExt
    {
        public static SmartYPanModifier GetSmartYPanModifier(this ModifierGroup group, NumericAxis axis)
        {
            var modifiers = group.ChildModifiers.Where(m => m is SmartYPanModifier);

            foreach (var m in modifiers)
            {
                AxisDragModifierBase mod = (AxisDragModifierBase)m;

                // Matches on axis Id; with a null axis the comparison is against null, so a
                // modifier with no AxisId matches. Returns the first match, or null when none is
                // found.
                if (mod.AxisId == axis?.Id)
                {
                    return (SmartYPanModifier)mod;
                }
            }
            return null;
        }
    }
}
