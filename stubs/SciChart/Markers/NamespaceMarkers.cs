// Stand-in for the SciChart charting library, written for TORRAFEN.
// The program's files import these namespaces but use none of their types; each marker below only
// makes its namespace exist.

namespace SciChart.Charting.Model.ChartSeries
{
    internal static class NamespaceMarker
    {
    }
}

namespace SciChart.Charting.Model.AnnotationsModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace SciChart.Charting.Model.DataSeries.Masks
{
    internal static class NamespaceMarker
    {
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    internal static class NamespaceMarker
    {
    }
}

namespace SciChart.Charting.Visuals.TradeChart
{
    internal static class NamespaceMarker
    {
    }
}

namespace SciChart.Core.Model
{
    internal static class NamespaceMarker
    {
    }
}

namespace SciChart.Data.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace SciChart.Data.Numerics
{
    internal static class NamespaceMarker
    {
    }
}
