/*
 * Wraps one waveform of a snapshot for display in a SciChart chart: it converts the waveform's
 * samples, builds the renderable series that suit its trace type, and manages a numeric y axis.
 * Trend, reading and scope traces own a y axis and a channel button. Any other waveform borrows
 * the axis of the owning waveform with the same side and channel, found through the parent chart.
 * Series are created on first access and need that axis to exist, so owning waveforms must create
 * their axes before any series is read. Every y-range change ends in SetYVisibleRange, which
 * updates YScale and the axis together and tags the range as set by code, so
 * OnYVisibleRangeChanged can tell it apart from user panning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.UserInterface.Model;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class SciWaveform
    {
        /// <summary>
        /// Parent chart, used to find sibling waveforms, the chart modifier and the shared x axis.
        /// </summary>
        private readonly SciChart parent;
        private readonly ILogger log = Logger.Log.ForContext<SciWaveform>();

        public readonly SlimSnapshot Snapshot;
        public readonly SlimWaveform Waveform;
        public readonly SamplesXYy SamplesXYy;

        /// <summary>
        /// Cache for the merged samples, filled on the first read of SamplesXy.
        /// </summary>
        private SamplesXY samplesXy = null;

        public SamplesXY SamplesXy => samplesXy ?? (samplesXy = SamplesXYy.MergeY());

        /// <summary>
        /// Filled on the first read of Series. UpdateColors iterates this field directly, so it
        /// relies on Series having been read before.
        /// </summary>
        private IReadOnlyCollection<IRenderableSeries> series;
        /// <summary>
        /// Current volts-per-division style scale of the owned axis. It is set only by SetYScale
        /// and SetYVisibleRange and stays null until one of them runs.
        /// </summary>
        public YScale YScale { get; private set; }

        public IReadOnlyCollection<IRenderableSeries> Series
        {
            get 
            { 
                if (series == null)
                {
                    if (YAxisOwnedOrReferenced == null)
                        throw new Exception("YAxis doesn't exist. Series should not be called before all y axes are created.");
                    // ToList runs the yield-based factory once, so the same series objects are
                    // reused. Without it, each enumeration would build new series that are not on
                    // the chart.
                    series = CreateSeries().ToList();
                }
                return series;
            }
        }

        public SciWaveform ReferencedWaveform
        {
            get
            {
                // Finds the owning waveform with the same side and channel. SingleOrDefault throws
                // if more than one owner matches, and the check below throws if none does.
                var refWfm = parent.Waveforms.SingleOrDefault(b => b.YAxisOwned != null && b.Side == Side && b.Waveform.Channel == Waveform.Channel);
                if (refWfm == null)
                    throw new Exception("referenced waveform not found");
                return refWfm;
            }
        }

        public readonly Side Side;
        public readonly Color Color;
        public readonly int SideIndex;

        /// <summary>
        /// Decides whether GetNormalizedSeriesColor makes the stroke and fill transparent.
        /// </summary>
        private TransparencyMode transparencyMode;
        /// <summary>
        /// Fixed at construction and used by scaling, stretching and label alignment. SetYPlacing
        /// takes its own division count instead.
        /// </summary>
        private readonly int numberOfYDivisions;

        public void SetTransparency(TransparencyMode aTransparencyMode)
        {
            // Recolors only on a real change, avoiding needless brush updates.
            if (transparencyMode != aTransparencyMode)
            {
                transparencyMode = aTransparencyMode;
                UpdateColors();
            }
        }

        public string LogId
        {
            // Example: the third waveform on the left side gives "Left:2".
            get { return $"{Side}:{SideIndex}"; }
        }
        public IEnumerable<SciWaveform> ReferencingWaveforms
        {
            get
            {
                // Only an axis owner can have referencing waveforms, so asking a referencing
                // waveform throws.
                if (YAxisOwned == null)
                    throw new Exception("reference to reference not allowed");
                return parent.Waveforms.Where(b => b.YAxisOwned == null && b.Side == Side && b.Waveform.Channel == Waveform.Channel);
            }
        }
        public SciWaveform(SciChart parent, SlimSnapshot snapshot, SlimWaveform waveform, Side side, Color color, string id, int sideIndex, TransparencyMode transparencyMode, int numberOfYDivisions, DoubleRange instrumentXRange)
        {
            this.parent = parent;
            this.Snapshot = snapshot;
            this.Waveform = waveform;
            // Shifts x by the instrument range minimum when one is given, otherwise by 0.
            this.SamplesXYy = SamplesXYy.FromWaveform(waveform, instrumentXRange?.Min ?? 0);
            
            // Runs only after the samples have been converted into SamplesXYy, which from then on
            // holds the data used for display.
            waveform.DetachSamples();
            
            this.Side = side;
            this.Color = color;
            this.SideIndex = sideIndex;
            this.transparencyMode = transparencyMode;
            this.numberOfYDivisions = numberOfYDivisions;

            // Only these trace types get their own channel button and axis. Every other waveform
            // leaves YAxisOwned null and becomes a referencing waveform.
            if (waveform.IsTrendTrace() || waveform.IsReadingTrace() || waveform.IsScopeTrace())
            {
                ChannelButtonOwned = new ChannelButton(this, sideIndex) { Checked = true };
                var unit  = waveform.YUnitOrNone();
                YAxisOwned = CreateYAxis($"{ChannelButtonOwned.Name}-{side}", id, side, unit, numberOfYDivisions);
                // ResetYScaling reads Series, which is allowed here because YAxisOwned was just
                // assigned.
                ResetYScaling();
            }
        }

        private readonly SciWaveformYAxisHelper yHelper = new SciWaveformYAxisHelper();

        public NumericAxis YAxisOwned { get; }
        /// <summary>
        /// ReferencedWaveform only matches waveforms that own an axis, so the recursion resolves in
        /// one step.
        /// </summary>
        public NumericAxis YAxisOwnedOrReferenced => YAxisOwned ?? ReferencedWaveform?.YAxisOwnedOrReferenced ?? throw new Exception("YAxisOwnedOrReferenced axis not specified");
        public ChannelButton ChannelButtonOwned { get; }
        public ChannelButton ChannelButtonOwnedOrReferenced => ChannelButtonOwned ?? ReferencedWaveform?.ChannelButtonOwnedOrReferenced;

        public void ShowYAxis(bool show)
        {
            YAxisOwnedOrReferenced.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowSeries(bool show)
        {
            foreach (var series in Series)
                series.IsVisible = show;
        }

        /// <summary>
        /// Reading this builds the series if they do not exist yet.
        /// </summary>
        public bool IsSelected => Series.Any(b => b.IsSelected);

        private Brush DefaultYAxisBrush => new SolidColorBrush(Color);
        public Brush CurrentYAxisBrush
        {
            get
            {
                // The axis is highlighted when this waveform is selected, when any waveform
                // sharing its axis is selected, or, for a referencing waveform, when its owner is
                // selected.
                var isSelected =
                    IsSelected 
                    ||
                    (
                        YAxisOwned != null 
                        && ReferencingWaveforms.Any(b => b.IsSelected)
                    )
                    ||
                    (
                        YAxisOwned == null 
                        && ReferencedWaveform.IsSelected
                    )
                    ;

                return isSelected
                    ? SciColors.SelectedBrush
                    : DefaultYAxisBrush
                    ;
            }
        }

        private (Color stroke, Color fill) GetNormalizedSeriesColor()
        {
            // Selection overrides the default colors. Transparency is then applied to both stroke
            // and fill.
            var normalizedSeriesColor = IsSelected ? (SciColors.SelectedColor, SciColors.SelectedColor) : DefaultSeriesColor;
            switch (transparencyMode)
            {
                case TransparencyMode.Disabled:
                    return (normalizedSeriesColor.Item1, normalizedSeriesColor.Item2);
                case TransparencyMode.Enabled:
                    return (normalizedSeriesColor.Item1.Transparent(), normalizedSeriesColor.Item2.Transparent());
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Owners draw stroke and fill in their own color. Referencing waveforms get a transparent
        /// stroke and the shared reference fill color.
        /// </summary>
        private (Color stroke, Color fill) DefaultSeriesColor => YAxisOwned != null ? (Color, Color) : (Color.Transparent(), SciColors.ReferenceWaveColor);
        public void OnSelectionChanged()
        {
            UpdateColors();
        }

        public void UpdateColors()
        {
            // The axis brush is shared, so a referencing waveform recolors its owner's axis.
            YAxisOwnedOrReferenced.SetBrush(CurrentYAxisBrush);
            foreach (var series in this.series)
            {
                var (stroke, fill) = GetNormalizedSeriesColor();
                switch (series)
                {
                    case FastBandRenderableSeries band:
                        band.SetColor(stroke, fill);
                        break;
                    case FastLineRenderableSeries line:
                        line.SetColor(stroke);
                        break;
                    default:
                        // Other series types keep their current colors; they are only logged.
                        log.Error($"unexpected series type {series.GetType()}");
                        break;
                }
            }
        }

        private static AxisAlignment GetYAxisAlignment(Side side)
        {
            switch (side)
            {
                case Side.Left: return AxisAlignment.Left;
                case Side.Right: return AxisAlignment.Right;
                default:
                    throw new ArgumentOutOfRangeException(nameof(side), side, null);
            }
        }

        /// <summary>
        /// AutoRange is Never, so the visible range changes only through SetYVisibleRange or user
        /// interaction. The ticks come from a fixed number of divisions.
        /// </summary>
        private NumericAxis CreateYAxis(string title, string id, Side side, SelmetraUnit unit, int numberOfDivs)
        {
            NumericAxis axis = new NumericAxis
            {
                AutoRange = AutoRange.Never,
                TextFormatting = "0",
                AxisTitle = title,
                AxisAlignment = GetYAxisAlignment(side),
                Opacity = 1d,
                Id = id,

                DrawMajorGridLines = false, 
                DrawMinorGridLines = false,
                
                BorderThickness = side == Side.Right 
                    ? new Thickness(1, 0, 0, 0) 
                    : new Thickness(0, 0, 1, 0)
                ,
                AutoTicks = false,
                Visibility = Visibility.Visible,
                
                TickProvider = CustomTickProvider.NumberOfDivs(numberOfDivs),

                AxisBandsFill = Colors.Transparent,
                
                LabelProvider = new CustomLabelFormatter(unit, UnitPrefix.For(UnitPrefixId.None))
            };
            return axis;
        }

        private IEnumerable<IRenderableSeries> CreateSeries()
        {
            // Unsupported trace types produce no series. Then GetYDataRange returns false, and
            // ResetYScaling falls back to a 0..divisions range, because All over an empty set is
            // true.
            switch (Waveform.TraceTypeEnum())
            {
                case TraceType.Waveform:
                    return CreateSeriesForWaveform();
                case TraceType.Envelope:
                    return CreateSeriesForEnvelope();
                case TraceType.MinMaxAvg:
                    return CreateSeriesForMinMaxAvg();
                case TraceType.MinMax:
                    return CreateSeriesForMinMax();
                case TraceType.Multiacquire:
                case TraceType.Spectre:
                case TraceType.Fft:
                case TraceType.LoggingSnapshot:
                default:
                    log.Error($"unexpected trace type {Waveform.TraceTypeEnum()}");
                    break;
            }
            return Array.Empty<IRenderableSeries>();
        }

        public bool GetYDataRange(NumericAxis xAxis, out DoubleRange yDataRange)
        {
            return GetYDataRange(xAxis.VisibleRange.AsDoubleRange(), out yDataRange);
        }
        /// <summary>
        /// Collects the y extent of each data series within the x window. Xyy series contribute
        /// both their Y and Y1 ranges. The seed is an undefined NaN range, so with no data series
        /// the result stays undefined and false is returned.
        /// </summary>
        private bool GetYDataRange(DoubleRange xRange, out DoubleRange yDataRange)
        {
            var ranges = new List<DoubleRange>();
            foreach (var i in Series.Select(b => b.DataSeries))
            {
                switch (i)
                {
                    case XyDataSeries<double, double> xy:
                        ranges.Add(xy.GetYRange(xRange));
                        break;
                    case XyyDataSeries<double, double> xyy:
                        ranges.Add(xyy.GetYRange(xRange));
                        ranges.Add(xyy.GetY1Range(xRange));
                        break;
                }
            }
            yDataRange = ranges.Aggregate(new DoubleRange(double.NaN, double.NaN), (current, range) => current.Merge(range));
            return yDataRange.IsDefined;
        }

        public void SetYScale(NumericAxis xAxis, YScale yScale)
        {
            // Needs a previous YScale, because the old edge distances are divided by its value.
            if (YAxisOwned != null && GetYDataRange(xAxis, out var xyRange))
            {
                // Keeps the data's average fixed and scales the distance of each old edge from it
                // by new/old scale. Example: old range 0..10, average 4, scale 1 to 2 gives edges
                // 4-4*2=-4 and 4+6*2=16.
                var avg = xyRange.Avg();
                var oldRange = YAxisOwned.VisibleRange.AsDoubleRange();

                var old2Avg = (oldRange.Max - avg) / YScale.Number.Value;
                var avg2Old = (avg - oldRange.Min) / YScale.Number.Value;

                var max = avg + old2Avg * yScale.Number.Value;
                var min = avg - avg2Old * yScale.Number.Value;
                
                // Assigned before ScrollYForPrettyLabels so the helper and the log see the new
                // scale.
                YScale = yScale;
                var normilized = new DoubleRange(min, max);
                normilized = yHelper.ScrollYForPrettyLabels(normilized, numberOfYDivisions, YScale);
                SetYVisibleRange(normilized, yScale);
            }
        }
   
        /// <summary>
        /// The position gives, as fractions 0..1 of the axis height, where the data's min and max
        /// should sit.
        /// </summary>
        public void SetYPlacing(NumericAxis xAxis, DoubleRange position, int aNumberOfYDivisions)
        {
            if (YAxisOwned != null)
            {
                
                if (position.Min < 0 || position.Min > 1 || position.Max < 0 || position.Max > 1)
                    throw new ArgumentOutOfRangeException(nameof(position));
                
                if (GetYDataRange(xAxis, out var data))
                {
                    // Example: data 2..6 placed at 0.25..0.75 gives a full height of 4/0.5=8. That
                    // adds 2 below and 2 above, so the range is 0..8 and the data fills the middle
                    // half.
                    var voltage = position.Diff;
                    var divVoltage = data.Diff / voltage;
                
                    var diffMax = (1 - position.Max) * divVoltage;
                    var diffMin = position.Min * divVoltage;

                    var scrollRange = new DoubleRange(data.Min - diffMin, data.Max + diffMax);
                    YScale scale;
                    // Flat data gives a zero-height range. A fixed range starting at -1 and
                    // spanning one unit per division is used instead, and its normalized output is
                    // discarded.
                    if (scrollRange.IsZero)
                    {
                        scrollRange = new DoubleRange(-1, -1 + aNumberOfYDivisions);
                        scale = YScale.FromVisibleRange(scrollRange, aNumberOfYDivisions, Waveform.YUnitOrNone().Id, YScaleBookmarkMode.Clipboard, out var _);
                    }
                    else
                    {
                        // The scale is picked from the requested range, and scrollRange is
                        // replaced by the normalized range before being aligned for labels.
                        scale = YScale.FromVisibleRange(scrollRange, aNumberOfYDivisions, Waveform.YUnitOrNone().Id, YScaleBookmarkMode.Clipboard, out scrollRange);
                        scrollRange = yHelper.ScrollYForPrettyLabels(scrollRange, aNumberOfYDivisions, scale);
                    }

                    log.Verbose($"{nameof(SetYPlacing)} {LogId} is going to change y range to {scrollRange}");
                    SetYVisibleRange(scrollRange, scale);
                }
                else
                {
                    log.Warning($"{nameof(SetYPlacing)} {LogId} failed");
                }
            }
        }
        private void SetYVisibleRange(DoubleRange range, YScale scale)
        {
            // Local formatters used only to make the log text null-safe.
            string rng(DoubleRange i) => i == null ? "<>" : $"<{i.Min},{i.Max}>"; 
            
            string scl(YScale i) => i == null ? "-" : $"{i.Number}";
            var oldRange = YAxisOwned.VisibleRange as DoubleRange;
            
            // With no scale given, one is derived from the range, and the range is replaced by its
            // normalized form so it fits whole divisions.
            if (scale == null)
            {
                scale = YScale.FromVisibleRange(range, numberOfYDivisions, Waveform.YUnitOrNone().Id, YScaleBookmarkMode.Model, out var normilized);
                log.Verbose($"{nameof(SetYVisibleRange)}\nold {rng(oldRange)}\noldScale {scl(YScale)}\nreq {rng(range)}\nnorm {rng(normilized)} \nnormScale {scl(scale)}");
                range = normilized;
            }
            else
            {
                log.Verbose($"{nameof(SetYVisibleRange)}\nold {rng(oldRange)}\noldScale {scl(YScale)}\nreq {rng(range)}\nreqScale {scl(scale)}");
            }
         
            YScale = scale;
            YAxisOwned.AxisTitle = $"{scale.Number}/div";
            YAxisOwned.LabelProvider = new CustomLabelFormatter(Waveform.YUnitOrNone(), scale.Number.Prefix);
            // Minor ticks fall at a quarter of a division. Example: 2 per division gives minor
            // ticks every 0.5.
            YAxisOwned.MinorDelta = scale.Number.Value/4;
            YAxisOwned.MajorDelta = scale.Number.Value;
            // Tagged as set by code, so the change event it raises is ignored by
            // OnYVisibleRangeChanged instead of being processed again.
            YAxisOwned.VisibleRange = DoubleRangeWithSource.FromSource(range, DoubleRangeWithSource.ESource.Code);
        }

        public void OnYVisibleRangeChanged(DoubleRange range)
        {
            log.Verbose($"{nameof(OnYVisibleRangeChanged)} <{range.Min},{range.Max}>");
            // Changes this class made itself come back tagged with source Code and are skipped.
            if (range is DoubleRangeWithSource drs && drs.Source == DoubleRangeWithSource.ESource.Code)
                return;
            // A missing pan modifier counts as no drag.
            var isDragActive = parent.ChartModifier.GetSmartYPanModifier(YAxisOwnedOrReferenced)?.PopIsMouseDragActive() ?? false;
            // A locked scale or an active drag keeps the current scale, so only the offset moves.
            // Otherwise a null scale makes SetYVisibleRange derive a new scale from the range.
            var scl = YScale.IsLocked | isDragActive ? YScale : null;
            SetYVisibleRange(range, scl);
        }

        private IEnumerable<IRenderableSeries> CreateSeriesForMinMaxAvg()
        {
            // The first data series feeds the min/max band, and the second feeds the average line.
            WaveformSamplesSciChartExport.CreateSciChartDataSeries(SamplesXYy, out var dataSeries1, out var dataSeries2);

            var series1 = new FastBandRenderableSeries { YAxisId = YAxisOwnedOrReferenced.Id, Visibility = Visibility.Visible, DataSeries = dataSeries1 };
            var series2 = new FastLineRenderableSeries { YAxisId = YAxisOwnedOrReferenced.Id, Visibility = Visibility.Visible, DataSeries = dataSeries2 };
            
            var selectedSeriesStyle = new Style(typeof (FastBandRenderableSeries));
            // The selected style uses one highlight color, opaque for the strokes and at half
            // alpha for the fills, with a 2-pixel stroke.
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.StrokeProperty, Color.FromArgb(255, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.StrokeY1Property, Color.FromArgb(255, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.FillProperty, Color.FromArgb(128, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.FillY1Property, Color.FromArgb(128, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.StrokeThicknessProperty, 2));
            series1.SelectedSeriesStyle = selectedSeriesStyle;
            var selectedLineStyle = new Style(typeof(FastLineRenderableSeries));
            selectedLineStyle.Setters.Add(new Setter(FastLineRenderableSeries.StrokeProperty, Color.FromArgb(255, 255, 194, 12)));
            selectedLineStyle.Setters.Add(new Setter(FastLineRenderableSeries.StrokeThicknessProperty, 2));
            series2.SelectedSeriesStyle = selectedLineStyle;

            yield return series1;
            yield return series2;
        }
        private IEnumerable<IRenderableSeries> CreateSeriesForMinMax()
        {
            // Only the band is built. The second data series is discarded.
            WaveformSamplesSciChartExport.CreateSciChartDataSeries(SamplesXYy, out var dataSeries1, out _);

            var series1 = new FastBandRenderableSeries { YAxisId = YAxisOwnedOrReferenced.Id, Visibility = Visibility.Visible, DataSeries = dataSeries1 };
            
            var selectedSeriesStyle = new Style(typeof (FastBandRenderableSeries));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.StrokeProperty, Color.FromArgb(255, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.StrokeY1Property, Color.FromArgb(255, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.FillProperty, Color.FromArgb(128, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.FillY1Property, Color.FromArgb(128, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastBandRenderableSeries.StrokeThicknessProperty, 2));
            series1.SelectedSeriesStyle = selectedSeriesStyle;

            yield return series1;
        }
        private IEnumerable<IRenderableSeries> CreateSeriesForWaveform()
        {
            WaveformSamplesSciChartExport.CreateSciChartDataSeries(SamplesXYy, out var dataSeries, out var _);
            
            // Lets the data series take x values that are not in ascending order.
            dataSeries.AcceptsUnsortedData=true;

            var selectedSeriesStyle = new Style(typeof(FastLineRenderableSeries));
            
            selectedSeriesStyle.Setters.Add(new Setter(FastLineRenderableSeries.StrokeProperty, Color.FromArgb(255, 255, 194, 12)));
            selectedSeriesStyle.Setters.Add(new Setter(FastLineRenderableSeries.StrokeThicknessProperty, 2));
            
            yield return new FastLineRenderableSeries
            {
                YAxisId = YAxisOwnedOrReferenced.Id,
                            
                Visibility = Visibility.Visible,
                SelectedSeriesStyle = selectedSeriesStyle, 
                DataSeries = dataSeries, 
            };
        }

        private IEnumerable<IRenderableSeries> CreateSeriesForEnvelope()
        {
            WaveformSamplesSciChartExport.CreateSciChartDataSeries(SamplesXYy, out var dataSeries1, out var _);

            var yes = new FastBandRenderableSeries { YAxisId = YAxisOwnedOrReferenced.Id, Visibility = Visibility.Visible, DataSeries = dataSeries1 };
            // Reference and persistence traces are drawn with a 1-pixel stroke.
            if (Waveform.IsReferenceTrace() || Waveform.IsPersistanceTrace())
                yes.StrokeThickness = 1;
            yield return yes;
        }
        private static bool IsSeriesEmptyOrNaN(IRenderableSeries series)
        {
            // Returns false as soon as one y value is a double that is not NaN. An empty series,
            // or one whose values are all NaN or not doubles, counts as empty.
            if (series.DataSeries.Count > 0 && series.DataSeries.YValues.Count > 0)
            {
                foreach (var i in series.DataSeries.YValues)
                {
                    if (i is double d)
                    {
                        if (!double.IsNaN(d))
                        {
                            return false;
                        }
                    }
                }
            }
            
            return true;
        }

        public void ResetYScaling()
        {
            if (YAxisOwned != null)
            {
                // Without drawable data, the range becomes 0..divisions and SetYVisibleRange
                // derives the scale from it.
                if (Series.All(IsSeriesEmptyOrNaN))
                {
                    SetYVisibleRange(new DoubleRange(0,Waveform.YDivisionsOrDefault()), null);
                    return;
                }
                
                    // Uses the waveform's stored scale and bottom value. Example: bottom -5, 1 per
                    // division and 10 divisions give -5..5.
                    var scale = Waveform.YScaleOrDefault();
                    var range = new DoubleRange(
                        Waveform.YAt0OrDefault(),
                        Waveform.YAt0OrDefault() + scale.Number.Value * Waveform.YDivisionsOrDefault()
                    );
                    SetYVisibleRange(range, scale);
            }
        }

        public void BeautifyYAxis()
        {
                // Does nothing for referencing waveforms or before any scale is set. Otherwise it
                // only shifts the current range for aligned labels and keeps the scale.
                if (YAxisOwned?.VisibleRange is DoubleRange range && YScale!=null)
                {
                    var visibleRange = yHelper.ScrollYForPrettyLabels(range, numberOfYDivisions, YScale);
                    SetYVisibleRange(visibleRange, YScale);
                }
        }

        public void Inflate()
        {
            // Steps the scale through its bookmark list. SetYScale keeps the data average in
            // place.
            if (YAxisOwned != null)
                SetYScale(parent.XAxis, YScale.Bookmark(YScaleBookmarkMode.Inflate));
        }

        public void Squeeze()
        {
            if (YAxisOwned != null)
                SetYScale(parent.XAxis, YScale.Bookmark(YScaleBookmarkMode.Squeeze));
        }

        public void Stretch()
        {
            // Fits the axis to the data within the visible x window, enlarged with Resize(1.15),
            // then picks a scale and aligns the labels. Nothing happens when no y data range is
            // defined.
            if (YAxisOwned != null && GetYDataRange(parent.XAxis, out var yRng))
            {
                yRng = yRng.Resize(1.15);
                var yScale = YScale.FromVisibleRange(yRng, numberOfYDivisions, Waveform.YUnitOrNone().Id, YScaleBookmarkMode.Model, out yRng);
                yRng = yHelper.ScrollYForPrettyLabels(yRng, numberOfYDivisions, yScale);
                SetYVisibleRange(yRng, yScale);
            }
            
            
        }
    }
}
