/*
 * Wraps the state behind one SciChart surface: an X axis with its rubber-band zoom and pan
 * modifiers, a collection of Y axes, the renderable series, and one SciWaveform wrapper for each
 * aligned input waveform. SetWaveforms is the way data enters and it works only on an empty chart,
 * so Clear must run before data is replaced. It derives division counts, the X range, colours and
 * per-side indices, then adds axes and series and resets scaling and grid. Axis range-change
 * handlers keep the X title and per-wave Y state current and notify the analyze view model. The
 * division counts it stores are shared by grid spacing, tick providers, titles and Y placement.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class SciChart
    {
        private readonly ILogger log = Log.ForContext<SciChart>();

        /// <summary>
        /// Keeps the X axis together with its zoom and drag modifiers so that EnableZoom can switch
        /// all of them at once.
        /// </summary>
        private readonly XAxisData xAxis;
        /// <summary>
        /// Both counts stay zero until SetWaveforms stores them, and it falls back to 12 X and 10 Y
        /// divisions when no waveform supplies a value.
        /// </summary>
        private int numberOfYDivisions;
        private int numberOfXDivisions;
        private TransparencyMode transparencyMode;

        public SciChart(bool enableScrollbars, bool staticXScale = false)
        {
            xAxis = CreateXAxis(enableScrollbars, staticXScale);
            // Starts with zoom and pan switched off, which also runs ResetScaling while the
            // waveform list is still empty.
            EnableZoom(false);
        }

        public bool AnalyzeMode { get; set; }

        public readonly ObservableCollection<IRenderableSeries> RenderableSeries = new ObservableCollection<IRenderableSeries>();
        public readonly AxisCollection YAxes = new AxisCollection();
        public readonly ModifierGroup ChartModifier = new ModifierGroup();
        public ObservableCollection<SciWaveform> Waveforms { get; } = new ObservableCollection<SciWaveform>();
        public SlimSnapshot[] Snapshots { get; private set; } = Array.Empty<SlimSnapshot>();
        
        public NumericAxis XAxis => xAxis.Axis;

        private XAxisData CreateXAxis(bool enableScrollbars, bool staticXScale)
        {
            // The axis draws no labels or ticks, only major grid lines, and AutoTicks is off so
            // that spacing comes from ShowGrid deltas and the custom tick provider.
            var xAxis = new NumericAxis
            {
                AxisBandsFill = Colors.Transparent,
                TextFormatting = "0.###",
                DrawLabels = false,
                DrawMajorGridLines = true,
                DrawMinorGridLines = false,
                DrawMajorTicks = false,
                DrawMinorTicks = false,
                AutoTicks = false,
                Scrollbar = enableScrollbars ? new SciChartScrollbar { ZoomLimit = 0.01 } : null
            };

            // With a static X scale nothing is subscribed, so the X title is never updated and the
            // range is never reset automatically.
            if (!staticXScale)
            {
                xAxis.VisibleRangeChanged += VisibleXRangeChangedEvent;
            }

            // The zoom modifier is added first and the pan modifier second. The constructor's
            // EnableZoom(false) leaves both disabled.
            var zoom = new RubberBandXyZoomModifier();
            zoom.MouseUp += RubberBandXyZoomModifier_MouseUp;

            ChartModifier.ChildModifiers.Add(zoom);

            var drag = new XAxisDragModifier
            {
                DragMode = AxisDragModes.Pan,
                ReceiveHandledEvents = true,
                IsEnabled = false
            };

            ChartModifier.ChildModifiers.Add(drag);

            return new XAxisData(xAxis, zoom, drag);
        }

        /// <summary>
        /// Removes the Y axes and the SmartYPanModifiers. The X axis and its zoom and drag
        /// modifiers stay in place for the next SetWaveforms.
        /// </summary>
        public void Clear()
        {
            Waveforms.Clear();

            YAxes.Clear();
            UnhookYAxes();
            RenderableSeries.Clear();
        }

        /// <summary>
        /// Left axes are inserted at the front, so adding left axis A and then left axis B gives
        /// [B, A, ...]. Right axes are appended in the order they are added.
        /// </summary>
        private void AddYAxis(IAxis yAxis, Side side)
        {
            switch (side)
            {
                case Side.Left:
                    YAxes.Insert(0, yAxis);
                    break;
                case Side.Right:
                    YAxes.Add(yAxis);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Collects the colours already taken so that SciColors can consider them when it picks the
        /// next colour.
        /// </summary>
        private Color[] GetUsedColors() => Waveforms.Select(b => b.Color).ToArray();

        public void SetWaveforms(AlignedWaveform[] waveforms)
        {
            if (Waveforms.Any())
            {
                throw new ArgumentException("waveforms already exist");
            }

            if (waveforms == null || waveforms.Length == 0)
            {
                throw new ArgumentException("no waveforms specified");
            }

            // Distinct keeps each snapshot once even when several waveforms share it.
            Snapshots = waveforms.Select(b => b.Snapshot).Distinct().ToArray();

            GetNumberOfDivisions(waveforms, out numberOfXDivisions, out numberOfYDivisions);

            XAxis.TickProvider = CustomTickProvider.NumberOfDivs(numberOfXDivisions);

            if (!ResetXScaling(waveforms.Select(b => b.Waveform)))
            {
                log.Warning("Failed to compute xRange, using default one");
                XAxis.VisibleRange = new DoubleRange(0, 1);
            }

            // Each SciWaveform receives this range, with a 0..1 fallback, as its default Y range.
            var defaultYRange = SlimWaveform.GetXRangeFromInstrumentOrDefault(waveforms.Select(b => b.Waveform), new DoubleRange(0, 1));

            //Create waveforms
            foreach (var waveform in waveforms)
            {
                // Counts the waves already placed on the same side before this one is added. The
                // first left wave is therefore "Left-0" and the second "Left-1", and the same
                // count is passed again as the position argument.
                int waveformIndex = Waveforms.Count(b => b.Side == waveform.Side);

                var color = SciColors.GetColor(waveform.Waveform, GetUsedColors());

                var wave = new SciWaveform(this,
                    waveform.Snapshot,
                    waveform.Waveform,
                    waveform.Side, color,
                    $"{waveform.Side}-{waveformIndex}",
                    Waveforms.Count(b => b.Side == waveform.Side), transparencyMode, numberOfYDivisions, defaultYRange);
                Waveforms.Add(wave);

                //Create Y axes and assign
                if (wave.YAxisOwned != null)
                {
                    AddYAxis(wave.YAxisOwned, waveform.Side);
                    HookYAxis(wave);
                }
            }

            // Colours are updated in a second pass so that every wave already exists when
            // UpdateColors runs. Series are added only after that.
            foreach (var waveform in Waveforms)
            {
                waveform.UpdateColors();
                RenderableSeries.AddRange(waveform.Series);
            }

            // Order matters here: grid styles need the Y axes to be present, and ShowGrid derives
            // its deltas from the visible ranges that the scaling resets have just set.
            SetGridStyle();
            ResetXScaling();
            ResetYScaling();
            ShowYAxes(true);
            ShowGrid(true);
        }

        public void OnSeriesSelectionChanged()
        {
            foreach (var waveform in Waveforms)
            {
                waveform.OnSelectionChanged();
            }
        }

        private void SetGridStyle()
        {
            // FindResource throws when the resource key is not found in the application's
            // resources.
            var majorStyle = (Style)Application.Current.FindResource("MajorGridLineStyle");

            XAxis.MajorGridLineStyle = majorStyle;

            foreach (var yAxis in YAxes)
            {
                yAxis.MajorGridLineStyle = majorStyle;
            }
        }

        public void ShowGrid(bool show)
        {
            XAxis.AutoTicks = false;
            XAxis.DrawMajorGridLines = show;
            XAxis.DrawMinorGridLines = false;
            // For example, a visible range of 0..1.2 with 12 divisions gives MajorDelta 0.1 and
            // MinorDelta 0.05.
            XAxis.MajorDelta = XAxis.VisibleRange.AsDoubleRange().Diff / numberOfXDivisions;
            XAxis.MinorDelta = XAxis.VisibleRange.AsDoubleRange().Diff / numberOfXDivisions / 2;

            foreach (var yAxis in YAxes)
            {
                var range = yAxis.VisibleRange.AsDoubleRange();

                // An axis whose range does not convert to a DoubleRange keeps its previous tick
                // settings.
                if (range != null)
                {
                    yAxis.AutoTicks = false;
                    yAxis.DrawMajorGridLines = show;
                    yAxis.DrawMinorGridLines = false;
                    yAxis.MajorDelta = range.Diff / numberOfYDivisions;
                    yAxis.MinorDelta = range.Diff / numberOfYDivisions / 2;
                }
                //else do nothing
            }
        }

        /// <summary>
        /// Takes the largest division count across all waveforms and skips null entries. For
        /// example, X divisions of 10 and 8 give 10, and if no waveform sets a positive value the
        /// defaults 12 and 10 apply.
        /// </summary>
        private static void GetNumberOfDivisions(
            System.Collections.Generic.IEnumerable<AlignedWaveform> waveforms,
            out int numberOfXDivisions,
            out int numberOfYDivisions)
        {
            int xDivisions = 0;
            int yDivisions = 0;

            foreach (var w in waveforms)
            {
                if (w?.Waveform?.XDivisions is int xd)
                {
                    if (xd > xDivisions)
                    {
                        xDivisions = xd;
                    }
                }

                if (w?.Waveform?.YDivisions is int yd)
                {
                    if (yd > yDivisions)
                    {
                        yDivisions = yd;
                    }
                }
            }

            numberOfXDivisions = xDivisions > 0 ? xDivisions : 12;
            numberOfYDivisions = yDivisions > 0 ? yDivisions : 10;
        }

        /// <summary>
        /// Subscribes to this wave's Y range changes and adds a pan modifier bound to the wave.
        /// UnhookYAxes removes only the modifiers.
        /// </summary>
        private void HookYAxis(SciWaveform waveform)
        {
            waveform.YAxisOwned.VisibleRangeChanged += VisibleYRangeChangedEvent;
            ChartModifier.ChildModifiers.Add(new SmartYPanModifier(waveform));
        }

        private void UnhookYAxes()
        {
            // ToList takes a snapshot first, because removing items while enumerating
            // ChildModifiers directly would throw.
            foreach (var item in ChartModifier.ChildModifiers.Where(b => b is SmartYPanModifier).ToList())
            {
                ChartModifier.ChildModifiers.Remove(item);
            }
        }

        public string DrawAxisTitle2020(SelmetraUnit unit, double oneDivisionSize)
        {
            // Formats the size of one division followed by "/div".
            return $"{SmartNumber.GetString2020(oneDivisionSize, unit.ToString(), true, true)}/div";
        }

        public string GetXAxisTitle(SelmetraUnit unit, double scale)
        {
            // Any exception from TimeSpanHiRes is logged, and the label is then built by
            // SmartNumber instead, with the flag true only when the unit is seconds.
            try
            {
                return new TimeSpanHiRes(scale, unit).ToString(TimeSpanHiRes.StringType.Abbreviated);
            }
            catch (Exception e)
            {
                log.Error(e, $"failed to use {nameof(TimeSpanHiRes)} for scale {scale} and unit {unit}");
                return SmartNumber.GetIntervalString2020(scale, unit.Id == SelmetraUnitId.Second, unit.ToString(), true, true);
            }
        }

        public void ShowYAxes(bool show)
        {
            foreach (var waveform in Waveforms)
            {
                waveform.ShowYAxis(show);
            }
        }

        public void ResetScaling()
        {
            ResetXScaling();
            ResetYScaling();
        }

        /// <summary>
        /// Leaves the axis unchanged and returns false when no combined range exists.
        /// </summary>
        private bool ResetXScaling(System.Collections.Generic.IEnumerable<SlimWaveform> waveforms)
        {
            if (GetCombinedVisibleXRange(waveforms, out var combined))
            {
                XAxis.VisibleRange = combined;
                return true;
            }

            return false;
        }

        private bool ResetXScaling()
        {
            return ResetXScaling(Waveforms.Select(b => b.Waveform));
        }

        private static bool GetCombinedVisibleXRange(System.Collections.Generic.IEnumerable<SlimWaveform> waveforms, out DoubleRange range)
        {
            // A null default makes a missing range come back as false rather than being replaced
            // with a substitute.
            range = SlimWaveform.GetXRangeFromInstrumentOrDefault(waveforms, null);
            return range != null;
        }

        /// <summary>
        /// A wave fits when its data range lies inside the current visible range of its own Y axis.
        /// A data range that cannot be computed counts as not fitting.
        /// </summary>
        private bool FitsVertically(SciWaveform wave)
        {
            if (!wave.GetYDataRange(XAxis, out DoubleRange waveRange))
            {
                log.Error("can't get y data range for wave");
                return false;
            }

            if (!wave.YAxisOwned.VisibleRange.AsDoubleRange().Contains(waveRange))
            {
                log.Debug($"wave {wave.LogId} doesn't fit vertically, visible range {wave.YAxisOwned.VisibleRange.AsDoubleRange()} wave range {waveRange}");
                return false;
            }

            return true;
        }

        private void ResetYScaling()
        {
            log.Verbose("ResetYScaling called");
            // Only waves with their own axis take part in the fit check and in segment placement,
            // while the reset below runs on every wave.
            var waveforms = Waveforms.Where(b => b.YAxisOwned != null).ToArray();

            foreach (var waveform in Waveforms)
            {
                waveform.ResetYScaling();
            }

            // When any wave does not fit, the waves are stacked in the 0.1..0.9 band of the
            // height. With 4 waves each segment is 0.2, and the last wave goes first at 0.1, the
            // next at 0.3, and so on. waveIndex advances only for waves whose data range is known,
            // so a skipped wave uses up no segment.
            if (!waveforms.All(FitsVertically))
            {
                log.Debug("some waves are not visible, rearrange them");
                int waveIndex = 0;

                double segment = 0.8 / waveforms.Length;

                foreach (var wave in Enumerable.Reverse(waveforms))
                {
                    if (wave.GetYDataRange(XAxis, out var waveRange))
                    {
                        // waveSize is the fraction of the axis range that the data occupies. For
                        // example, data spanning 5 on an axis spanning 100 gives 0.05, which at
                        // index 1 with segment 0.2 places the wave at 0.3..0.35.
                        var waveSize = waveRange.Diff / wave.YAxisOwned.VisibleRange.AsDoubleRange().Diff;
                        var segmentBegin = 0.1 + (waveIndex++) * segment;
                        var segmentEnd = segmentBegin + Math.Min(waveSize, segment);

                        // Data with no vertical extent, such as a flat line, would otherwise get
                        // an empty segment, so it receives a full segment instead.
                        if (Math.Abs(segmentBegin - segmentEnd) < 0.0001)
                        {
                            segmentEnd += segment;
                        }

                        var segmentRange = new DoubleRange(segmentBegin, segmentEnd);
                        log.Debug($"{wave.LogId} placed to segment {segmentRange}");
                        wave.SetYPlacing(XAxis, segmentRange, numberOfYDivisions);
                    }
                }
            }
        }

        /// <summary>
        /// Turning zoom off also resets both scalings, which undoes any zoom or pan the user
        /// applied.
        /// </summary>
        public void EnableZoom(bool enable)
        {
            xAxis.ZoomModifier.ReceiveHandledEvents = enable;
            xAxis.ZoomModifier.IsEnabled = enable;
            xAxis.DragModifier.IsEnabled = enable;

            if(!enable)
            {
                ResetScaling();
            }
        }

        /// <summary>
        /// True only for exactly 30000 samples.
        /// </summary>
        public bool WaveformIsScopeRecord(SlimWaveform waveform) => waveform.NumberOfSamples == 30000;

        public double CalculateScalingFactor(double scale)
        {
            return Scaling.CalculateScalingFactor(scale);
        }

        /// <summary>
        /// Rounds scales that sit just below a whole number up to it. For 1 ≤ scale &lt; 1000, a
        /// fractional part above 0.9 rounds up, so 4.95 becomes 5. For 0.001 ≤ scale &lt; 1, dd is
        /// the scale itself, so 0.95 becomes 1. Between 1e-9 and 1e-6, the mantissa from
        /// GetExpMantissa is rounded up when its fraction exceeds 0.99. Every other scale is
        /// returned unchanged.
        /// </summary>
        public double FixXScaling_Legacy(double scale)
        {
            var fixedScale = scale;

            SmartNumber.GetExpMantissa(scale, out int exp, out double mantissa);
            // This dd is used only by the last branch, because the other branches overwrite it.
            var dd = mantissa - Math.Floor(mantissa);

            if (!(scale >= 1000000.0) && !(scale >= 1000))
            {
                if (scale >= 1f)
                {
                    dd = scale - Math.Floor(scale);

                    if (dd > 0.9)
                    {
                        fixedScale = Math.Floor(scale) + 1;
                    }
                }
                else if (scale >= 0.001)
                {
                    dd = scale - Math.Floor(scale);

                    if (dd > 0.9)
                    {
                        fixedScale = Math.Floor(scale) + 1;
                    }
                }
                else
                {
                    if (!(scale >= 0.000001) && (scale >= 0.000000001) && (dd > 0.99))
                    {
                        fixedScale = ((int)Math.Floor(mantissa) + 1) * Math.Pow(10, exp);
                    }
                }
            }

            return fixedScale;
        }

        public string GetHumanReadableUnitName(SelmetraUnitId unitId, double scale, bool addRange = false, bool addValue = false)
        {
            return UnitConverter.ConstructLabel(unitId, scale, addRange, addValue: addValue);
        }

        private void RubberBandXyZoomModifier_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void VisibleXRangeChangedEvent(object sender, VisibleRangeChangedEventArgs e)
        {
            // For example, a visible range of 0..0.012 with 12 divisions gives 0.001 per division,
            // which is titled in seconds with "/div" appended.
            var xScale = (double)XAxis.VisibleRange.Diff / numberOfXDivisions;
            XAxis.AxisTitle = GetXAxisTitle(SelmetraUnit.For(SelmetraUnitId.Second), FixXScaling_Legacy(xScale)) + "/div";

            // Once the whole data set is visible, the range is snapped back to the combined
            // waveform range.
            if (XAxis.IsAllDataVisible())
            {
                ResetXScaling();
            }

            ViewModelLocator.AnalyzeStatic.VisibleRangeChanged();
        }

        private void VisibleYRangeChangedEvent(object sender, VisibleRangeChangedEventArgs e)
        {
            // SingleOrDefault returns null when no wave owns the sender. e.NewVisibleRange is
            // passed on as null when it is not a DoubleRange.
            var wave = Waveforms.SingleOrDefault(b => b.YAxisOwned == sender);

            if (wave != null)
            {
                wave.OnYVisibleRangeChanged(e.NewVisibleRange as DoubleRange);
            }

            ViewModelLocator.AnalyzeStatic.VisibleRangeChanged();
        }

        /// <summary>
        /// The setter pushes a new value only to waves that already exist. Waves created later
        /// receive the current mode through the SciWaveform constructor in SetWaveforms.
        /// </summary>
        public TransparencyMode TransparencyMode
        {
            get => transparencyMode;

            set
            {
                if(transparencyMode != value)
                {
                    transparencyMode = value;
                    foreach (var item in Waveforms)
                    {
                        item.SetTransparency(value);
                    }
                }
            }
        }

        #region Data holders

        /// <summary>
        /// Immutable grouping of the X axis and its two modifiers, created once in CreateXAxis.
        /// </summary>
        private class XAxisData
        {
            public readonly NumericAxis Axis;
            public readonly RubberBandXyZoomModifier ZoomModifier;
            public readonly XAxisDragModifier DragModifier;

            public XAxisData(NumericAxis axis, RubberBandXyZoomModifier zoomModifier, XAxisDragModifier dragModifier)
            {
                this.Axis = axis;
                this.ZoomModifier = zoomModifier;
                this.DragModifier = dragModifier;
            }
        }

        #endregion
    }
}
