// Stand-in for the SciChart charting library (SciChart.Charting.Visuals.Axes), written for TORRAFEN.
using System;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>Where an axis sits around the chart.</summary>
    public enum AxisAlignment
    {
        Default,
        Left,
        Right,
        Top,
        Bottom,
    }

    /// <summary>When an axis fits its visible range to the data by itself.</summary>
    public enum AutoRange
    {
        Once,
        Never,
    }

    /// <summary>What tick and label providers read from an axis.</summary>
    public interface IAxisParams
    {
        IRange VisibleRange { get; set; }

        IComparable MajorDelta { get; set; }

        IComparable MinorDelta { get; set; }

        bool AutoTicks { get; set; }

        string TextFormatting { get; set; }
    }

    public interface IAxisCore : IAxisParams
    {
        string Id { get; set; }

        bool IsHorizontalAxis { get; }

        /// <summary>Min..Max of the data drawn against this axis; null when there is none.</summary>
        IRange DataRange { get; }

        ILabelProvider LabelProvider { get; set; }

        ITickProvider TickProvider { get; set; }

        event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        /// <summary>The range that shows all data, or the visible range when there is no data.</summary>
        IRange GetMaximumRange();
    }

    public interface IAxis : IAxisCore, IHitTestable
    {
        string AxisTitle { get; set; }

        AxisAlignment AxisAlignment { get; set; }

        bool DrawMajorTicks { get; set; }

        bool DrawMinorTicks { get; set; }

        bool DrawMajorGridLines { get; set; }

        bool DrawMinorGridLines { get; set; }

        Style MajorGridLineStyle { get; set; }

        Brush TickTextBrush { get; set; }

        double Height { get; set; }

        ISciChartSurface ParentSurface { get; set; }

        /// <summary>Maps data values to pixels for the axis's current size and visible range.</summary>
        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();

        /// <summary>Moves the visible range by the data span of pixelsToScroll pixels.</summary>
        void Scroll(double pixelsToScroll, ClipMode clipMode);
    }
}
