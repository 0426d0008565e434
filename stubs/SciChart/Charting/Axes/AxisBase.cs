// Stand-in for the SciChart charting library (SciChart.Charting.Visuals.Axes), written for TORRAFEN.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Themes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// An axis as a plain WPF control: it keeps its settings and visible range and raises
    /// VisibleRangeChanged when the range's Min or Max changes, but draws nothing.
    /// </summary>
    public abstract class AxisBase : ContentControl, IAxis
    {
        public static readonly DependencyProperty IdProperty = Register(nameof(Id), typeof(string), DefaultAxisId);
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(IRange), typeof(AxisBase),
            new PropertyMetadata(null, (d, e) => ((AxisBase)d).OnVisibleRangeChanged((IRange)e.OldValue, (IRange)e.NewValue)));
        public static readonly DependencyProperty MajorDeltaProperty = Register(nameof(MajorDelta), typeof(IComparable), null);
        public static readonly DependencyProperty MinorDeltaProperty = Register(nameof(MinorDelta), typeof(IComparable), null);
        public static readonly DependencyProperty MinorsPerMajorProperty = Register(nameof(MinorsPerMajor), typeof(int), 5);
        public static readonly DependencyProperty AutoTicksProperty = Register(nameof(AutoTicks), typeof(bool), true);
        public static readonly DependencyProperty TextFormattingProperty = Register(nameof(TextFormatting), typeof(string), null);
        public static readonly DependencyProperty AxisTitleProperty = Register(nameof(AxisTitle), typeof(string), null);
        public static readonly DependencyProperty AxisAlignmentProperty = Register(nameof(AxisAlignment), typeof(AxisAlignment), AxisAlignment.Default);
        public static readonly DependencyProperty AutoRangeProperty = Register(nameof(AutoRange), typeof(AutoRange), AutoRange.Once);
        /// <summary>
        /// The Draw flags, the grid line style, the tick text brush and the band fill are only
        /// stored in this stub and draw nothing, while SciChart renders ticks, grid lines, labels
        /// and bands by them.
        /// </summary>
        public static readonly DependencyProperty DrawMajorTicksProperty = Register(nameof(DrawMajorTicks), typeof(bool), true);
        public static readonly DependencyProperty DrawMinorTicksProperty = Register(nameof(DrawMinorTicks), typeof(bool), true);
        public static readonly DependencyProperty DrawMajorGridLinesProperty = Register(nameof(DrawMajorGridLines), typeof(bool), true);
        public static readonly DependencyProperty DrawMinorGridLinesProperty = Register(nameof(DrawMinorGridLines), typeof(bool), true);
        public static readonly DependencyProperty DrawLabelsProperty = Register(nameof(DrawLabels), typeof(bool), true);
        public static readonly DependencyProperty MajorGridLineStyleProperty = Register(nameof(MajorGridLineStyle), typeof(Style), null);
        public static readonly DependencyProperty TickTextBrushProperty = Register(nameof(TickTextBrush), typeof(Brush), null);
        public static readonly DependencyProperty AxisBandsFillProperty = Register(nameof(AxisBandsFill), typeof(Color), Colors.Transparent);
        public static readonly DependencyProperty LabelProviderProperty = DependencyProperty.Register(
            nameof(LabelProvider), typeof(ILabelProvider), typeof(AxisBase),
            new PropertyMetadata(null, (d, e) => ((ILabelProvider)e.NewValue)?.Init((AxisBase)d)));
        public static readonly DependencyProperty TickProviderProperty = DependencyProperty.Register(
            nameof(TickProvider), typeof(ITickProvider), typeof(AxisBase),
            new PropertyMetadata(null, (d, e) => ((ITickProvider)e.NewValue)?.Init((AxisBase)d)));
        public static readonly DependencyProperty ScrollbarProperty = Register(nameof(Scrollbar), typeof(SciChartScrollbar), null);

        public const string DefaultAxisId = "DefaultAxisId";

        private static DependencyProperty Register(string name, Type type, object defaultValue) =>
            DependencyProperty.Register(name, type, typeof(AxisBase), new PropertyMetadata(defaultValue));

        protected AxisBase()
        {
            ModifierAxisCanvas = new AxisCanvas();
        }

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public string Id
        {
            get => (string)GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        public IComparable MajorDelta
        {
            get => (IComparable)GetValue(MajorDeltaProperty);
            set => SetValue(MajorDeltaProperty, value);
        }

        public IComparable MinorDelta
        {
            get => (IComparable)GetValue(MinorDeltaProperty);
            set => SetValue(MinorDeltaProperty, value);
        }

        /// <summary>Minor ticks per major tick when ticks are worked out automatically.</summary>
        public int MinorsPerMajor
        {
            get => (int)GetValue(MinorsPerMajorProperty);
            set => SetValue(MinorsPerMajorProperty, value);
        }

        public bool AutoTicks
        {
            get => (bool)GetValue(AutoTicksProperty);
            set => SetValue(AutoTicksProperty, value);
        }

        public string TextFormatting
        {
            get => (string)GetValue(TextFormattingProperty);
            set => SetValue(TextFormattingProperty, value);
        }

        public string AxisTitle
        {
            get => (string)GetValue(AxisTitleProperty);
            set => SetValue(AxisTitleProperty, value);
        }

        public AxisAlignment AxisAlignment
        {
            get => (AxisAlignment)GetValue(AxisAlignmentProperty);
            set => SetValue(AxisAlignmentProperty, value);
        }

        public AutoRange AutoRange
        {
            get => (AutoRange)GetValue(AutoRangeProperty);
            set => SetValue(AutoRangeProperty, value);
        }

        public bool DrawMajorTicks
        {
            get => (bool)GetValue(DrawMajorTicksProperty);
            set => SetValue(DrawMajorTicksProperty, value);
        }

        public bool DrawMinorTicks
        {
            get => (bool)GetValue(DrawMinorTicksProperty);
            set => SetValue(DrawMinorTicksProperty, value);
        }

        public bool DrawMajorGridLines
        {
            get => (bool)GetValue(DrawMajorGridLinesProperty);
            set => SetValue(DrawMajorGridLinesProperty, value);
        }

        public bool DrawMinorGridLines
        {
            get => (bool)GetValue(DrawMinorGridLinesProperty);
            set => SetValue(DrawMinorGridLinesProperty, value);
        }

        public bool DrawLabels
        {
            get => (bool)GetValue(DrawLabelsProperty);
            set => SetValue(DrawLabelsProperty, value);
        }

        public Style MajorGridLineStyle
        {
            get => (Style)GetValue(MajorGridLineStyleProperty);
            set => SetValue(MajorGridLineStyleProperty, value);
        }

        public Brush TickTextBrush
        {
            get => (Brush)GetValue(TickTextBrushProperty);
            set => SetValue(TickTextBrushProperty, value);
        }

        public Color AxisBandsFill
        {
            get => (Color)GetValue(AxisBandsFillProperty);
            set => SetValue(AxisBandsFillProperty, value);
        }

        public ILabelProvider LabelProvider
        {
            get => (ILabelProvider)GetValue(LabelProviderProperty);
            set => SetValue(LabelProviderProperty, value);
        }

        public ITickProvider TickProvider
        {
            get => (ITickProvider)GetValue(TickProviderProperty);
            set => SetValue(TickProviderProperty, value);
        }

        public SciChartScrollbar Scrollbar
        {
            get => (SciChartScrollbar)GetValue(ScrollbarProperty);
            set => SetValue(ScrollbarProperty, value);
        }

        /// <summary>Canvas over the axis where callers may place their own elements.</summary>
        public AxisCanvas ModifierAxisCanvas { get; }

        /// <summary>The chart this axis belongs to; set by SciChartSurface.</summary>
        public ISciChartSurface ParentSurface { get; set; }

        /// <summary>True when the axis is the chart's x axis; set by SciChartSurface.</summary>
        internal bool IsXAxis { get; set; }

        public bool IsHorizontalAxis
        {
            get
            {
                switch (AxisAlignment)
                {
                    case AxisAlignment.Top:
                    case AxisAlignment.Bottom:
                        return true;
                    case AxisAlignment.Left:
                    case AxisAlignment.Right:
                        return false;
                    default:
                        return IsXAxis;
                }
            }
        }

        /// <summary>
        /// Min..Max of the data series that the chart draws against this axis (x values for an x
        /// axis, y values for a y axis); null when there is no chart or no data.
        /// </summary>
        public IRange DataRange
        {
            get
            {
                if (!(ParentSurface is SciChartSurface surface) || surface.RenderableSeries == null)
                {
                    return null;
                }
                DoubleRange result = null;
                foreach (var series in surface.RenderableSeries)
                {
                    var dataSeries = series?.DataSeries;
                    if (dataSeries == null || dataSeries.Count == 0)
                        continue;
                    string seriesAxisId = IsXAxis ? series.XAxisId : series.YAxisId;
                    if ((seriesAxisId ?? DefaultAxisId) != (Id ?? DefaultAxisId))
                        continue;
                    var ranges = dataSeries as IDataRanges;
                    var range = (IsXAxis ? ranges?.XRange : ranges?.YRange)?.AsDoubleRange();
                    if (range == null || !range.IsDefined)
                        continue;
                    result = result == null
                        ? new DoubleRange(range.Min, range.Max)
                        : new DoubleRange(Math.Min(result.Min, range.Min), Math.Max(result.Max, range.Max));
                }
                return result;
            }
        }

        /// <summary>
        /// This stub returns the merged data range of the series as it is, or the visible range
        /// when there is none, without the GrowBy margins that SciChart adds to the data range it
        /// gives here.
        /// </summary>
        public IRange GetMaximumRange() => DataRange ?? VisibleRange;

        /// <summary>
        /// The calculator is always linear over the visible range, whatever subclass the axis is,
        /// whereas SciChart's logarithmic axes give a logarithmic calculator, so pixel positions
        /// from a log axis would differ here. With no visible range set, this stub maps 0..10
        /// across the axis's actual size, and a vertical axis is built with its pixel direction
        /// reversed.
        /// </summary>
        public ICoordinateCalculator<double> GetCurrentCoordinateCalculator()
        {
            var range = VisibleRange?.AsDoubleRange() ?? new DoubleRange(0, 10);
            bool horizontal = IsHorizontalAxis;
            double size = horizontal ? ActualWidth : ActualHeight;
            return new LinearCoordinateCalculator(range.Min, range.Max, size, !horizontal);
        }

        /// <summary>
        /// Shifts the visible range by the data span of pixelsToScroll pixels: positive values
        /// lower both ends. ClipMode is not applied.
        /// </summary>
        public void Scroll(double pixelsToScroll, ClipMode clipMode)
        {
            var range = VisibleRange?.AsDoubleRange();
            if (range == null)
            {
                return;
            }
            var calc = GetCurrentCoordinateCalculator();
            double offset = pixelsToScroll * range.Diff / calc.ViewportSize;
            VisibleRange = new DoubleRange(range.Min - offset, range.Max - offset);
        }

        /// <summary>Bounds of this axis in the coordinates of relativeTo (its own when that is not possible).</summary>
        public Rect GetBoundsRelativeTo(IHitTestable relativeTo)
        {
            var own = new Rect(0, 0, ActualWidth, ActualHeight);
            if (relativeTo is Visual other && !ReferenceEquals(other, this))
            {
                try
                {
                    return TransformToVisual(other).TransformBounds(own);
                }
                catch (InvalidOperationException)
                {
                }
            }
            return own;
        }

        protected virtual void OnVisibleRangeChanged(IRange oldRange, IRange newRange)
        {
            if (oldRange is INotifyPropertyChanged oldNotifier)
            {
                oldNotifier.PropertyChanged -= OnVisibleRangeMutated;
            }
            if (newRange is INotifyPropertyChanged newNotifier)
            {
                newNotifier.PropertyChanged += OnVisibleRangeMutated;
            }
            // Setting a range equal to the current one (same Min and Max) is no change.
            if (!Equals(oldRange, newRange))
            {
                VisibleRangeChanged?.Invoke(this, new VisibleRangeChangedEventArgs(oldRange, newRange, false));
            }
        }

        /// <summary>A change of Min or Max of the visible range object itself counts as a range change too.</summary>
        private void OnVisibleRangeMutated(object sender, PropertyChangedEventArgs e)
        {
            if (ReferenceEquals(sender, VisibleRange))
            {
                VisibleRangeChanged?.Invoke(this, new VisibleRangeChangedEventArgs(VisibleRange, VisibleRange, false));
            }
        }
    }
}
