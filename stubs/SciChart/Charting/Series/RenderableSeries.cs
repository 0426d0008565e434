// Stand-in for the SciChart charting library (SciChart.Charting.Visuals.RenderableSeries), written for TORRAFEN.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>A series drawn on a chart: its data, axes, colours and selection state.</summary>
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }

        string XAxisId { get; set; }

        string YAxisId { get; set; }

        /// <summary>The chart's x axis with XAxisId, unless one was set.</summary>
        IAxis XAxis { get; set; }

        /// <summary>The chart's y axis with YAxisId, unless one was set.</summary>
        IAxis YAxis { get; set; }

        bool IsVisible { get; set; }

        bool IsSelected { get; set; }

        Color Stroke { get; set; }

        int StrokeThickness { get; set; }

        Style SelectedSeriesStyle { get; set; }

        /// <summary>The chart showing the series; set by SciChartSurface.</summary>
        ISciChartSurface ParentSurface { get; set; }
    }

    /// <summary>
    /// A series as a plain WPF control: it holds its settings and data and draws nothing.
    /// While IsSelected is set, SelectedSeriesStyle (when made for this type) is its Style.
    /// </summary>
    public abstract class BaseRenderableSeries : ContentControl, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries),
            new PropertyMetadata(null, (d, e) => ((BaseRenderableSeries)d).OnDataSeriesChanged((IDataSeries)e.OldValue, (IDataSeries)e.NewValue)));
        public static readonly DependencyProperty XAxisIdProperty = Register(nameof(XAxisId), typeof(string), AxisBase.DefaultAxisId);
        public static readonly DependencyProperty YAxisIdProperty = Register(nameof(YAxisId), typeof(string), AxisBase.DefaultAxisId);
        public static readonly DependencyProperty StrokeProperty = Register(nameof(Stroke), typeof(Color), Colors.White);
        public static readonly DependencyProperty StrokeThicknessProperty = Register(nameof(StrokeThickness), typeof(int), 1);
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(BaseRenderableSeries),
            new PropertyMetadata(false, (d, e) => ((BaseRenderableSeries)d).ApplySelectedStyle()));
        public static readonly DependencyProperty SelectedSeriesStyleProperty = DependencyProperty.Register(
            nameof(SelectedSeriesStyle), typeof(Style), typeof(BaseRenderableSeries),
            new PropertyMetadata(null, (d, e) => ((BaseRenderableSeries)d).ApplySelectedStyle()));

        protected static DependencyProperty Register(string name, System.Type type, object defaultValue, System.Type ownerType = null) =>
            DependencyProperty.Register(name, type, ownerType ?? typeof(BaseRenderableSeries), new PropertyMetadata(defaultValue));

        private IAxis xAxis;
        private IAxis yAxis;
        private ISciChartSurface parentSurface;
        private bool isVisible = true;
        private Style normalStyle;

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public string XAxisId
        {
            get => (string)GetValue(XAxisIdProperty);
            set => SetValue(XAxisIdProperty, value);
        }

        public string YAxisId
        {
            get => (string)GetValue(YAxisIdProperty);
            set => SetValue(YAxisIdProperty, value);
        }

        public IAxis XAxis
        {
            get
            {
                if (xAxis != null)
                    return xAxis;
                // This surface holds a single x axis, so a series whose XAxisId names any other
                // axis gets null here. In SciChart the axis would be looked up among the surface's
                // XAxes collection.
                var axis = ParentSurface?.XAxis;
                return axis != null && (axis.Id ?? AxisBase.DefaultAxisId) == (XAxisId ?? AxisBase.DefaultAxisId) ? axis : null;
            }
            set => xAxis = value;
        }

        public IAxis YAxis
        {
            get => yAxis ?? ParentSurface?.YAxes?.GetAxisById(YAxisId ?? AxisBase.DefaultAxisId)
                ?? (ParentSurface?.YAxes?.Count == 1 ? ParentSurface.YAxes[0] : null);
            set => yAxis = value;
        }

        /// <summary>Whether the series is drawn (this hides the read-only UIElement.IsVisible).</summary>
        public new bool IsVisible
        {
            // IsVisible is a plain field here, so it cannot be the target of a WPF binding or
            // style setter. In SciChart it is backed by a dependency property.
            get => isVisible;
            set
            {
                isVisible = value;
                parentSurface?.InvalidateElement();
            }
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public Style SelectedSeriesStyle
        {
            get => (Style)GetValue(SelectedSeriesStyleProperty);
            set => SetValue(SelectedSeriesStyleProperty, value);
        }

        public ISciChartSurface ParentSurface
        {
            get => parentSurface;
            set
            {
                parentSurface = value;
                if (DataSeries is IParentSurfaceHolder holder)
                    holder.InvalidateParentSurface = SurfaceInvalidator();
            }
        }

        private void OnDataSeriesChanged(IDataSeries oldSeries, IDataSeries newSeries)
        {
            if (oldSeries is IParentSurfaceHolder oldHolder)
                oldHolder.InvalidateParentSurface = null;
            if (newSeries is IParentSurfaceHolder holder)
                holder.InvalidateParentSurface = SurfaceInvalidator();
            parentSurface?.InvalidateElement();
        }

        /// <summary>What InvalidateParentSurface of the data series does on the chart showing this series.</summary>
        private System.Action<RangeMode> SurfaceInvalidator()
        {
            var surface = parentSurface;
            if (surface == null)
                return null;
            // Only the range mode reaches the chart, and ZoomExtents sets the ranges directly.
            // SciChart can animate this zoom when useAnimation is set.
            return rangeMode =>
            {
                if (rangeMode == RangeMode.ZoomToFit)
                    (surface as SciChartSurface)?.ZoomExtents();
                surface.InvalidateElement();
            };
        }

        private void ApplySelectedStyle()
        {
            // A style made for another series type is not applied.
            if (IsSelected && SelectedSeriesStyle != null
                && (SelectedSeriesStyle.TargetType == null || SelectedSeriesStyle.TargetType.IsInstanceOfType(this)))
            {
                if (!ReferenceEquals(Style, SelectedSeriesStyle))
                    normalStyle = Style;
                Style = SelectedSeriesStyle;
            }
            else if (!IsSelected && SelectedSeriesStyle != null && ReferenceEquals(Style, SelectedSeriesStyle))
            {
                Style = normalStyle;
            }
            parentSurface?.InvalidateElement();
        }
    }

    /// <summary>A line through the points of an Xy series.</summary>
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>A column from zero to each point of an Xy series.</summary>
    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>A band between the Y and Y1 values of an Xyy series.</summary>
    public class FastBandRenderableSeries : BaseRenderableSeries
    {
        public static readonly DependencyProperty StrokeY1Property = Register(nameof(StrokeY1), typeof(Color), Colors.White, typeof(FastBandRenderableSeries));
        public static readonly DependencyProperty FillProperty = Register(nameof(Fill), typeof(Color), Colors.Transparent, typeof(FastBandRenderableSeries));
        public static readonly DependencyProperty FillY1Property = Register(nameof(FillY1), typeof(Color), Colors.Transparent, typeof(FastBandRenderableSeries));

        public Color StrokeY1
        {
            get => (Color)GetValue(StrokeY1Property);
            set => SetValue(StrokeY1Property, value);
        }

        public Color Fill
        {
            get => (Color)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public Color FillY1
        {
            get => (Color)GetValue(FillY1Property);
            set => SetValue(FillY1Property, value);
        }
    }
}
