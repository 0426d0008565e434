/*
 * Adds a one-call way to set a line series' stroke colour, which is assigned through the
 * BaseRenderableSeries Stroke property.
 */
using System.Windows.Media;

using SciChart.Charting.Visuals.RenderableSeries;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public static class FastLineRenderableSeriesExtension
    {
        public static void SetColor(this FastLineRenderableSeries series, Color color)
        {
            ((BaseRenderableSeries)series).Stroke = color;
        }
    }
}
