/*
 * Gives a band series one stroke colour for both its lines and one fill colour for both fill
 * areas, set in a single call.
 */
using System.Windows.Media;

using SciChart.Charting.Visuals.RenderableSeries;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public static class FastBandRenderableSeriesExtension
    {
        public static void SetColor(this FastBandRenderableSeries series, Color stroke, Color fill)
        {
            ((BaseRenderableSeries)series).Stroke = stroke;
            series.StrokeY1 = stroke;
            series.Fill = fill;
            series.FillY1 = fill;
        }
    }
}
