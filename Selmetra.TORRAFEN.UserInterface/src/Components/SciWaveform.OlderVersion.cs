/*
 * Turns a list of Waveform records into chart objects: an X axis, one Y axis per primary trace,
 * renderable series, and pan and zoom modifiers. CreateDataSetAndSeries must run first, because it
 * creates XAxis, the series and axis collections, and ChartModifier, which every later method
 * uses. AddWaveform collects records, and ShowWaveforms then rebuilds all axes and series from
 * them. Three dictionaries keyed by position in renderableSeries link each series back to its
 * waveform, its min/max data block and its Y axis. On any axis range change,
 * VisibleRangeChangedEvent rewrites the per-division titles and tick spacing, and in analyze mode
 * it restarts a 500 ms timer that writes each axis's lower bound back as the waveform's Yat0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.FFT;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.DatabaseControl.DataStorage;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.DataSeries.Masks;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// Holds chart state without being a visual element itself; XAxis, YAxes, RenderableSeries and
    /// ChartModifier are null until CreateDataSetAndSeries has run.
    /// </summary>
    public class SciWaveform
    {
        private static ILogger log = Logger.GetLogger(2);
        private int leftChannels;
        private int rightChannels;
        private int measurementCount = 1;
        private ObservableCollection<Waveform> waveforms = new ObservableCollection<Waveform>();
        private AxisCollection yAxes;
        private ObservableCollection<IRenderableSeries> renderableSeries;
        /// <summary>
        /// X window set by SetXAxisRange and read by FillData as the starting X passed to
        /// WaveformData.GetXandYvalues, so SetXAxisRange has to run before any series is filled.
        /// </summary>
        private DoubleRange xRange;
        private bool zoomMode;
        /// <summary>
        /// Set by VisibleRangeChangedEvent while zoomMode is on and cleared when zoom is disabled;
        /// while it is set, StoreYZeroValues writes nothing.
        /// </summary>
        private bool zoomed;
        private bool analyzeMode;
        private bool isScopeRecord;
        /// <summary>
        /// Key is the series' position in renderableSeries; AddYAxis adds the same key to this
        /// dictionary, waveformDataBlockMapping and yAxisMapping, and ShowWaveforms and ClearData
        /// clear all three together, so they stay aligned.
        /// </summary>
        private Dictionary<int, Waveform> waveformMapping = new Dictionary<int, Waveform>();
        private Dictionary<int, WaveformDataBlock> waveformDataBlockMapping = new Dictionary<int, WaveformDataBlock>();
        private ObservableCollection<SpectrumForm> fftwaveforms = new ObservableCollection<SpectrumForm>();
        private Dictionary<int, SpectrumForm> fftformMapping = new Dictionary<int, SpectrumForm>();
        private Dictionary<int, IAxis> yAxisMapping = new Dictionary<int, IAxis>();
        /// <summary>
        /// Index of the most recently created Y axis, with -1 meaning none yet; AddYAxis increments
        /// it before building an axis, so the first axis gets index 0 and id "AxisId0".
        /// </summary>
        private int axisCount = -1;
        /// <summary>
        /// Defaults that SetupAnnotations overwrites from each added waveform; the range handler
        /// divides the visible span by these to get the per-division scale.
        /// </summary>
        private int numberOfYDivisions = 10;
        private int numberOfXDivisions = 12;
        /// <summary>
        /// Created in CreateDataSetAndSeries, so XAxisDragModifierEnabled throws a
        /// NullReferenceException if it is read or written before that call.
        /// </summary>
        private XAxisDragModifier xAxisDragModifier;
        private Random random = new Random();
        private string chartOwner;
        private bool enableScrollBars;
        /// <summary>
        /// Created with the object, unlike the other modifiers, so EnableDisableZoom can reach it
        /// as soon as CreateDataSetAndSeries adds it to ChartModifier.
        /// </summary>
        private RubberBandXyZoomModifier rubberBandXyZoomModifier = new RubberBandXyZoomModifier();
        /// <summary>
        /// Filled by the constructor from one of the two four-entry palettes; AddYAxis indexes it
        /// by channel number, capped at 3.
        /// </summary>
        private Color[] chartColors = new Color[4];

        private Color[] chartColorsDark = new Color[4] {
            Color.FromArgb(byte.MaxValue, byte.MaxValue, (byte) 216, (byte) 25),
            Color.FromArgb(byte.MaxValue, (byte) 0, (byte) 148, byte.MaxValue),
            Color.FromArgb(byte.MaxValue, (byte) 178, (byte) 0, byte.MaxValue),
            Color.FromArgb(byte.MaxValue, (byte) 0, byte.MaxValue, (byte) 33)
        };

        private Color[] chartColorsLight = new Color[4] {
            Color.FromArgb(byte.MaxValue, byte.MaxValue, (byte) 25, (byte) 25),
            Color.FromArgb(byte.MaxValue, (byte) 64, (byte) 131, (byte) 183),
            Color.FromArgb(byte.MaxValue, (byte) 64, (byte) 64, (byte) 64),
            Color.FromArgb(byte.MaxValue, (byte) 39, (byte) 155, (byte) 39)
        };

        /// <summary>
        /// Same RGB values as the line palettes but with alpha 128, so band fills are drawn
        /// half-transparent over the grid.
        /// </summary>
        private Color[] chartBandColors = new Color[4];

        private Color[] chartBandColorsDark = new Color[4] {
            Color.FromArgb((byte) 128, byte.MaxValue, (byte) 216, (byte) 25),
            Color.FromArgb((byte) 128, (byte) 0, (byte) 148, byte.MaxValue),
            Color.FromArgb((byte) 128, (byte) 178, (byte) 0, byte.MaxValue),
            Color.FromArgb((byte) 128, (byte) 0, byte.MaxValue, (byte) 33)
        };

        private Color[] chartBandColorsLight = new Color[4] {
            Color.FromArgb((byte) 128, byte.MaxValue, (byte) 25, (byte) 25),
            Color.FromArgb((byte) 128, (byte) 64, (byte) 131, (byte) 183),
            Color.FromArgb((byte) 128, (byte) 64, (byte) 64, (byte) 64),
            Color.FromArgb((byte) 128, (byte) 39, (byte) 155, (byte) 39)
        };

        /// <summary>
        /// Brush versions of the active palette, used for Y axis tick text and borders so each axis
        /// matches its trace colour.
        /// </summary>
        private SolidColorBrush[] chartBrushes = new SolidColorBrush[4];
        /// <summary>
        /// Debounce timer: each range change in analyze mode restarts it, and its Elapsed handler
        /// stops it, so Yat0 values are stored once, 500 ms after the changes stop.
        /// </summary>
        private System.Timers.Timer storeTimer = new System.Timers.Timer();
        /// <summary>
        /// When true, the X axis range handler is not attached and the X title uses the first
        /// waveform's XScale instead of the visible span; Y axis range changes still run the
        /// handler.
        /// </summary>
        private bool useStaticXScale;

        /// <summary>
        /// Only records the division counts, so the waveform added last decides the grid used for
        /// every scale calculation.
        /// </summary>
        private void SetupAnnotations(int xDiv, int yDiv)
        {
            this.numberOfXDivisions = xDiv;
            this.numberOfYDivisions = yDiv;
        }

        public int NumberOfXDivisions => numberOfXDivisions;
        public int NumberOfYDivisions => numberOfYDivisions;

        /// <summary>
        /// Returns null when there are no waveforms or idx is past the end; for example, with two
        /// waveforms, idx 2 yields null.
        /// </summary>
        public Snapshot GetSnapshotFromWaveForm(int idx = 0)
        {
            if (waveforms == null || idx >= waveforms.Count())
                return null;
            return waveforms[idx].Snapshot;
        }

        /// <summary>
        /// Turns X-axis panning on or off; it starts disabled when CreateDataSetAndSeries creates
        /// it.
        /// </summary>
        public bool XAxisDragModifierEnabled
        {
            get
            {
                return xAxisDragModifier.IsEnabled;
            }

            set
            {
                xAxisDragModifier.IsEnabled = value;
            }
        }

        public Dictionary<int, WaveformDataBlock> WaveformDataBlockMapping => this.waveformDataBlockMapping;
        public Dictionary<int, Waveform> WaveformMapping => this.waveformMapping;
        public Color[] ChartColors { get => chartColors; set => chartColors = value; }
        public Color[] ChartColorsLight { get => chartColorsLight; set => chartColorsLight = value; }
        public Color[] ChartBandColors { get => chartBandColors; set => chartBandColors = value; }
        public Color[] ChartBandColorsLight { get => chartBandColorsLight; set => chartBandColorsLight = value; }
        public bool AnalyzeMode { get => analyzeMode; set => this.analyzeMode = value; }

        /// <summary>
        /// When true, AddWaveform sends records to the spectrum list instead of waveforms, and
        /// AddYAxis returns without creating axes or series.
        /// </summary>
        public bool FFTMode
        {
            get;
            set;
        }

        public bool Zoomed { get => zoomed; set => zoomed = value; }
        public bool ZoomMode { get => zoomMode; set => zoomMode = value; }
        public int LeftChannels { get => leftChannels; set => leftChannels = value; }
        public int LeftReferenceChannels { get; set; }
        public int RightChannels { get => rightChannels; set => rightChannels = value; }
        public int RightReferenceChannels { get; set; }
        public int MeasurementCount { get => measurementCount; set => measurementCount = value; }
        public NumericAxis XAxis { get; set; }
        public ObservableCollection<IRenderableSeries> RenderableSeries { get => renderableSeries; set => renderableSeries = value; }
        public AxisCollection YAxes { get => yAxes; set => yAxes = value; }
        public ModifierGroup ChartModifier { get; set; }
        public ObservableCollection<Waveform> Waveforms { get => waveforms; }


        /// <summary>
        /// useDarkTheme is a local fixed at false, so every instance copies the light palettes; the
        /// colours are copied element by element, so later writes to chartColors leave the palette
        /// arrays untouched.
        /// </summary>
        public SciWaveform(String owner, bool scrollbars, bool staticXScale = false)
        {
            enableScrollBars = scrollbars;
            chartOwner = owner;
            useStaticXScale = staticXScale;
            var useDarkTheme = false;
            for (int i = 0; i < 4; i++)
            {
                if (useDarkTheme)
                {
                    chartBrushes[i] = new System.Windows.Media.SolidColorBrush(chartColorsDark[i]);
                    chartColors[i] = chartColorsDark[i];
                    chartBandColors[i] = chartBandColorsDark[i];
                }
                else
                {
                    chartBrushes[i] = new System.Windows.Media.SolidColorBrush(chartColorsLight[i]);
                    chartColors[i] = chartColorsLight[i];
                    chartBandColors[i] = chartBandColorsLight[i];
                }
            }
            // Subscribed once here, so the store handler runs once per timer tick regardless of
            // how often the timer is restarted.
            storeTimer.Elapsed += new System.Timers.ElapsedEventHandler( this.StoreTimer_Elapsed );
        }

        /// <summary>
        /// Builds the X axis, empty series and axis collections, and the modifier group;
        /// renderableSeries must exist before the EnableDisableZoom(false) call below, because that
        /// runs Rescale, which loops over RenderableSeries.
        /// </summary>
        public void CreateDataSetAndSeries(bool onlyXZoom = false)
        {
            NumericAxis xAxis = new NumericAxis();
            xAxis.AxisBandsFill = Colors.Transparent;
            xAxis.TextFormatting = "0.###";
            xAxis.DrawMajorGridLines = true;
            xAxis.DrawMinorGridLines = true;
            xAxis.DrawMajorTicks = false;
            xAxis.DrawMinorTicks = false;
            // Major grid every 0.02 X units with minor lines every 0.005, giving four minor steps
            // per major step until the range handler's titles change the view.
            xAxis.MajorDelta = 0.02d;
            xAxis.MinorDelta = 0.005d;
            XAxis = xAxis;
            
            if (enableScrollBars)
            {
                // ZoomLimit 0.01 is the smallest viewport the scrollbar can be dragged to.
                XAxis.Scrollbar = new SciChartScrollbar() { ZoomLimit = 0.01 };
            }
            renderableSeries = new ObservableCollection<IRenderableSeries>();
            yAxes = new AxisCollection();
            ChartModifier = new ModifierGroup();

            // Pans the X axis, receives events already handled by other modifiers, and stays off
            // until XAxisDragModifierEnabled is set.
            xAxisDragModifier = new XAxisDragModifier()
            {
                DragMode = AxisDragModes.Pan,
                ReceiveHandledEvents = true,
                IsEnabled = false
            };
            ChartModifier.ChildModifiers.Add(xAxisDragModifier);

          
            rubberBandXyZoomModifier.MouseUp += new MouseButtonEventHandler(RubberBandXyZoomModifier_MouseUp);
            ChartModifier.ChildModifiers.Add(rubberBandXyZoomModifier);

            // Starts with rubber-band zoom off; with no waveforms yet, the Rescale this triggers
            // returns from SetXAxisRange at once and its loop has no series to visit.
            EnableDisableZoom(false); 

            if (!useStaticXScale)
            {
               XAxis.VisibleRangeChanged += VisibleRangeChangedEvent;
            }
        }

        /// <summary>
        /// Empties only the waveform lists; axes, series and the index dictionaries keep their
        /// contents, so the chart still shows the old traces until ShowWaveforms or ClearData runs.
        /// </summary>
        public void ClearWaveforms()
        {
            this.waveforms.Clear();
            this.fftwaveforms.Clear();
        }

        /// <summary>
        /// Resets everything ClearWaveforms does plus axisCount, axes, series and mappings;
        /// YAxisDragModifier entries stay in ChartModifier until ShowWaveforms removes them.
        /// </summary>
        public void ClearData()
        {
            waveforms.Clear();
            fftwaveforms.Clear();
            axisCount = -1;
            if (yAxes != null)
            {
                yAxes.Clear();
            }
            // Removes series from the front one at a time, so observers get an individual Remove
            // notification for each series instead of one Reset.
            while (renderableSeries != null && renderableSeries.Count >= 1)
            {
                IRenderableSeries axis = this.renderableSeries[0];
                this.renderableSeries.Remove(axis);
            }
            waveformMapping.Clear();
            waveformDataBlockMapping.Clear();
            yAxisMapping.Clear();
        }

        /// <summary>
        /// Copies the origin, resolution and scale metadata into a new SpectrumForm; each .Value
        /// requires that field to be set on the waveform.
        /// </summary>
        SpectrumForm CreateSpectrumform(Waveform waveform )
        {
            SpectrumForm fftForm = new SpectrumForm();
            fftForm.Xat0 = waveform.Xat0.Value;
            fftForm.XResolution = waveform.XResolution.Value;
            fftForm.XScale = waveform.XScale.Value;
            fftForm.Yat0 = waveform.Yat0.Value;
            fftForm.YResolution = waveform.YResolution.Value;
            fftForm.YScale = waveform.YScale.Value;

            double scaling = CalculateScalingFactor(waveform.YScale.Value);
           
            return fftForm;
        }

        /// <summary>
        /// Waveforms without a TraceId are ignored; when XDivisions or YDivisions is unset, 12 and
        /// 10 are used.
        /// </summary>
        public void AddFFTForm(Waveform waveform)
        {
            if (waveform.TraceId.HasValue)
            {
                SpectrumForm fftForm = CreateSpectrumform(waveform);
                fftwaveforms.Add(fftForm);
                this.SetupAnnotations((int)waveform.XDivisions.GetValueOrDefault(12), (int)waveform.YDivisions.GetValueOrDefault(10));
            }
        }

        /// <summary>
        /// In FFT mode nothing is added to waveforms, so a later ShowWaveforms finds the list empty
        /// and returns without building series.
        /// </summary>
        public void AddWaveform(Waveform waveform)
        {
            if (FFTMode)
            {
                AddFFTForm(waveform);
                return;
            }
            if (waveform.TraceId.HasValue)
            {
                this.SetupAnnotations((int)waveform.XDivisions.GetValueOrDefault(12), (int)waveform.YDivisions.GetValueOrDefault(10));
                waveforms.Add(waveform);
            }
            if (Waveforms.Count > 0)
            {
                // Recomputed from the first waveform on every call, so adding later records leaves
                // this flag unchanged.
                isScopeRecord = WaveformIsScopeRecord(Waveforms[0]);
            }
        }

        public double CalculateLabelScalingFactor(double scale)
        {
            return SmartNumber.GetMultiplierForLabel(scale);
        }

        /// <summary>
        /// The first argument to SmartNumber.GetString is true only when the unit is seconds and
        /// the scale is at least 1; "/div" is appended to every title.
        /// </summary>
        public string DrawAxisTitle(int unitId, double scale)
        {
            String unitStr = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)unitId);
            return SmartNumber.GetString((unitId == (int)SelmetraUnitID.Seconds) && (scale >= 1.0), scale, unitStr, true) + "/div";
        }

        /// <summary>
        /// Full rebuild: clears axes, per-axis drag modifiers, series and mappings, then recreates
        /// them from waveforms in list order. SetXAxisRange runs before AddYAxis because FillData
        /// reads xRange.
        /// </summary>
        public void ShowWaveforms()
        {
            axisCount = -1;
            YAxes.Clear();
            // ToList copies the matches first, so removing them does not modify the collection
            // being enumerated.
            foreach (var dragModifier in ChartModifier.ChildModifiers.OfType<YAxisDragModifier>().ToList())
                ChartModifier.ChildModifiers.Remove(dragModifier);
            renderableSeries.Clear();
            waveformMapping.Clear();
            waveformDataBlockMapping.Clear();
            yAxisMapping.Clear();

            if (waveforms.Count == 0)
                return;

            SetXAxisRange();
            if (FFTMode)
            {
                this.fftwaveforms.Clear();
            }
            foreach ( var waveform in this.waveforms)
                AddYAxis(waveform);

            // Runs after all axes exist, giving each the range set by its waveform's Yat0 and
            // YScale; axis labels and the X labels are then hidden.
            CalculateYOffset();
            ShowHideAllAxis(Visibility.Collapsed);
            XAxis.DrawLabels = false;
        }

        /// <summary>
        /// Visits axes through the series, so an axis shared by several series is updated once per
        /// series. The border goes on the side facing the plot: a right edge of 1 for left-aligned
        /// axes and a left edge for right-aligned ones.
        /// </summary>
        public void ShowHideAllAxis(Visibility visibility)
        {
            var thickness = new Thickness();
            if ( this.RenderableSeries != null ) {
                for ( int i = 0 ; i < this.RenderableSeries.Count ; i++ ) {
                    IRenderableSeries renderer = this.RenderableSeries.ElementAt<IRenderableSeries>(i);
                    IAxis yAxis = this.YAxes.GetAxisById(renderer.YAxisId, false);

                    if ( yAxis != null ) {
                        thickness = new Thickness(0, 0, 1, 0);
                        if ( yAxis.AxisAlignment == AxisAlignment.Right )
                            thickness = new Thickness(1, 0, 0, 0);

                        if ( visibility == Visibility.Visible ) {
                            ((AxisBase)yAxis).BorderThickness = thickness;
                            ((AxisBase)yAxis).DrawLabels = true;
                            yAxis.DrawMajorTicks = true;
                            yAxis.DrawMinorTicks = true;
                        }
                        else {
                            ((AxisBase)yAxis).BorderThickness = new Thickness(0.0);
                            ((AxisBase)yAxis).DrawLabels = false;
                            yAxis.DrawMajorTicks = false;
                            yAxis.DrawMinorTicks = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores each Y axis to the range defined by its waveform, from Yat0 to Yat0 + YScale ×
        /// divisions. For example, YScale 0.5, Yat0 -2 and 10 divisions give -2 to 3. The loop
        /// relies on the mappings holding every index from 0 to RenderableSeries.Count − 1.
        /// </summary>
        public void Rescale()
        {
            SetXAxisRange();
            for ( int j = this.RenderableSeries.Count, i = 0 ; i < j ; i += 1 ) {
                var dataBlock = this.waveformDataBlockMapping[i];
                float min = dataBlock.Min1;
                float max = dataBlock.Max1;
                float diff = max - min;
                float offset = .05f * diff;
                double divisionValue = waveformMapping[i].YScale.Value*numberOfYDivisions;
                double yZero = waveformMapping[i].Yat0.Value;
                double scalingFactor = 1;
                divisionValue *= scalingFactor;
                yZero *= scalingFactor;
                double minVisibleRange = Math.Min(min - offset, yZero);
                double maxVisibleRange = Math.Max(max + offset, yZero + divisionValue);

                // Reference and persistence traces are drawn on another waveform's axis, so they
                // do not set its range; a type 6 waveform has two series on one axis, and the same
                // range is assigned twice.
                if ( !WaveformIsReferenceTrace(waveformMapping[i]) && !WaveformIsPersistanceTrace(waveformMapping[i]) ) {
                    yAxisMapping[i].VisibleRange = new DoubleRange(yZero, (yZero + divisionValue));
                }
            }
        }

        public void ShowXRange(double xL, double xR)
        {
        }

        /// <summary>
        /// Enabling only arms the rubber-band modifier; disabling also returns every axis to its
        /// waveform-defined range through Rescale and clears Zoomed.
        /// </summary>
        public void EnableDisableZoom(bool enable)
        {
            zoomMode = enable;
            rubberBandXyZoomModifier.ReceiveHandledEvents = enable;
            rubberBandXyZoomModifier.IsEnabled = enable;
            if (!enable)
            {
                this.Rescale();
                this.Zoomed = false;
            }
        }

        /// <summary>
        /// True only when NumberOfSamples equals exactly 300 × 100 = 30000.
        /// </summary>
        public bool WaveformIsScopeRecord(Waveform waveform)
        {
            if (waveform.NumberOfSamples==300*100)
                return true;
            return false;
        }

        /// <summary>
        /// Traces listed here and in WaveformIsReferenceTrace get no axis of their own in AddYAxis
        /// and are skipped by Rescale, CalculateYOffset and the Yat0 range setting.
        /// </summary>
        public bool WaveformIsPersistanceTrace(Waveform waveform)
        {
            Assert.NotNull(waveform.TraceId, "Waveform not specified");
            if (waveform.TraceId == (short)SelmetraWaveformID.ReferenceB||
                waveform.TraceId == (short)SelmetraWaveformID.ReferenceC||
                waveform.TraceId == (short)SelmetraWaveformID.MagPersistence||
                waveform.TraceId == (short)SelmetraWaveformID.AngPersistence)
                return true;
            return false;
        }

        /// <summary>
        /// Besides sharing an axis, reference traces are drawn grey in AddYAxis.
        /// </summary>
        public bool WaveformIsReferenceTrace(Waveform waveform)
        {
            Assert.NotNull(waveform.TraceId, "Waveform not specified");
            if (waveform.TraceId == (short)SelmetraWaveformID.Reference||
                waveform.TraceId == (short)SelmetraWaveformID.ReferenceA||
                waveform.TraceId == (short)SelmetraWaveformID.MagRef||
                waveform.TraceId == (short)SelmetraWaveformID.AngRef)
                return true;
            return false;
        }

        public bool WaveformIsScopeTrace(Waveform waveform)
        {
            Assert.NotNull(waveform.TraceId, "Waveform not specified");
            if (waveform.TraceId == (short)SelmetraWaveformID.Scope|| 
                waveform.TraceId == (short)SelmetraWaveformID.Digital ||
                waveform.TraceId == (short)SelmetraWaveformID.MagScope||
                waveform.TraceId == (short)SelmetraWaveformID.AngScope)
                return true;
            return false;
        }

        public bool WaveformIsTrendTrace(Waveform waveform)
        {
            Assert.NotNull(waveform.TraceId, "Waveform not specified");
            if (waveform.TraceId == (short)SelmetraWaveformID.Trend||
                waveform.TraceId == (short)SelmetraWaveformID.BarGraph||
                waveform.TraceId == (short)SelmetraWaveformID.MagTrend||
                waveform.TraceId == (short)SelmetraWaveformID.AngTrend)
                return true;
            return false;
        }


        /// <summary>
        /// A scope-family trace counts as a reading unless it has exactly 300 or 3000 samples;
        /// non-scope traces always return false.
        /// </summary>
        public bool WaveformIsReadingTrace(Waveform waveform)
        {
            Assert.NotNull( waveform.TraceId , "Waveform not specified" );
            if (WaveformIsScopeTrace(waveform))
            {
                if (waveform.NumberOfSamples != 300 && waveform.NumberOfSamples != 3000) return true;
            }

            return false;
        }

        /// <summary>
        /// Picks a display multiplier from the magnitude of value. In seconds: 0.5 → 100, 0.05 →
        /// 1e3, 9e-7 → 1e6, anything smaller → 1e9, up to 60 → 1, under an hour → 1/60, under a day
        /// → 1/3600, otherwise 1/86400. Minutes below 24 give 1, otherwise 1/24. Hours give 1, and
        /// any other unit gives 0.
        /// </summary>
        public double CalculateTimeScalingFactor(double value, SelmetraUnitID timeUnit)
        {
            double result = 0;
            double tval = Math.Abs(value);

            if ( timeUnit == SelmetraUnitID.Seconds )
            {
                double minute = 60.0;
                double hour = minute * 60.0;
                double day = hour * 24.0;

                if ( tval < 1.0 )
                {
                    if ( tval >= 0.1 )
                    {
                        result = 100;
                    }
                    else if ( tval >= 0.001 )
                    {
                        result = 1e3;
                    }
                    else if ( tval >= 0.0000009 )
                    {
                        result = 1e6;
                    }
                    else
                    {
                        result = 1e9;
                    }
                }
                else if ( tval <= minute )
                {
                    result = 1.0;
                }
                else if ( tval < hour )
                {
                    result = (1.0/minute);
                }
                else if ( tval < day )
                {
                    result = (1.0/hour);
                }
                else
                {
                    result = (1.0/day);
                }
            }
            else if ( timeUnit == SelmetraUnitID.Minutes )
            {
                if ( (tval) < 24 )
                {
                    result = 1.0;
                }
                else
                {
                    // Computed in float, so the stored ratio is the float approximation of 1/24
                    // widened to double.
                    result = (1.0f/24.0f);
                }
            }
            else if ( timeUnit == SelmetraUnitID.Hours )
            {
                result = 1.0;
            }

            return result;
        }

        public double CalculateScalingFactor(double scale)
        {
            return UnitConverter.CalculateScalingFactor(scale);
        }

        /// <summary>
        /// Nudges a per-division scale up to the next whole step when it sits just below one.
        /// Values of 1000 or more, values below 1e-9 and non-positive values pass through
        /// unchanged. Between 1 and 1000, a fractional part above 0.9 rounds up: 4.95 becomes 5,
        /// while 4.5 stays.
        /// </summary>
        public double FixYScaling(double scale)
        {
            double newValue = scale;
            int exponent = 0;
            double mantissa = 0;
            SmartNumber.GetExpMantissa(scale, ref exponent, ref mantissa);
            var diff = mantissa - Math.Floor(mantissa);
            if (scale >= 1e6 || scale >= 1000)
            {
               
            }
            else if ( scale >= 1)
            {
               diff = scale -Math.Floor(scale);
                if (diff > 0.9)
                {
                    newValue = Math.Floor(scale) + 1;
                }
            }
            else if ( scale >= 0.001 ||
                scale >= 0.000001 ||
                scale >= 1e-9  )
            {

                if (diff > 0.99)
                {
                    newValue = ( (int)Math.Floor(mantissa) + 1) * Math.Pow( 10, exponent );
                }
            }
            return newValue;
        }

        /// <summary>
        /// Passes 0 as the fourth argument of ConstructLabel.
        /// </summary>
        public string CalculateUnit(int unitID, double scale, bool addRange = false, bool addValue = false)
        {
            return UnitConverter.ConstructLabel((SelmetraUnitID)unitID, scale, addRange, 0, addValue);
        }

        /// <summary>
        /// Writes each Y axis's current lower bound back as Yat0 for every waveform drawn on that
        /// axis, but only in analyze mode, when not zoomed and with no right-side channels. A type
        /// 6 waveform owns two series on one axis, so its value is stored twice.
        /// </summary>
        public void StoreYZeroValues()
        {
            if ( !zoomed && analyzeMode && rightChannels == 0 ) {
                for ( int i = 0 ; i < this.YAxes.Count ; i++ ) {
                    double oldZeroValue = (double)(this.YAxes[ i ].VisibleRange.Min);
                    string id = this.yAxes[i].Id;

                    foreach ( var rendSeries in RenderableSeries ) {
                        if ( rendSeries.YAxisId == id ) {
                            // The series position is the key into waveformMapping, which is how
                            // the axis is traced back to a stored waveform id.
                            int index = RenderableSeries.IndexOf(rendSeries);
                            Waveform waveform = waveformMapping[index];
                            double scalingFactor = 1;
                            long waveformId = waveform.WaveformId;
                            ViewModelLocator.DataStorage.StoreWaveformYat0(waveformId, oldZeroValue/scalingFactor);
                        }
                    }
                }
            }
        }

        private void AddYAxisFFTMode(Waveform waveform)
        {
        }

        /// <summary>
        /// For scope-family traces, the name is a letter offset from 'A' by the channel number
        /// (channel 2 gives "C"), with channels of 10 or more shown as "X". Trend-family traces use
        /// wfIndex. Anything else is named by source channel, and unlisted channels give an empty
        /// string.
        /// </summary>
        private string GenerateChannelReadingName(Waveform wf, int wfIndex)
        {
            string name = string.Empty;
            SelmetraWaveformID waveformType = (SelmetraWaveformID)(wf.TraceId.Value);
            switch (waveformType)
            {
                case SelmetraWaveformID.Scope:
                case SelmetraWaveformID.MagScope:
                case SelmetraWaveformID.AngScope:
                case SelmetraWaveformID.Digital:
                    string[] channels = { "A", "B", "C", "D", "E", "F", "G", "H" };
                    if (wf.Channel.Value >= 10)
                        return "X";
                    return Char.ConvertFromUtf32('A' + (int)wf.Channel.Value);

                case SelmetraWaveformID.Trend:
                case SelmetraWaveformID.MagTrend:
                case SelmetraWaveformID.AngTrend:
                case SelmetraWaveformID.BarGraph:
                    return wfIndex.ToString();
            }
            switch ((SelmetraSourceChannelID)wf.Channel.Value)
            {
                case SelmetraSourceChannelID.ChanA:
                    name = "A";
                    break;
                case SelmetraSourceChannelID.ChanB:
                    name = "B";
                    break;
                case SelmetraSourceChannelID.ChanC:
                    name = "C";
                    break;
                case SelmetraSourceChannelID.ChanD:
                    name = "D";
                    break;
                case SelmetraSourceChannelID.ChanExt:
                    name = "Ext";
                    break;
                case SelmetraSourceChannelID.ChanAB:
                    name = "AB";
                    break;
                case SelmetraSourceChannelID.ChanBA:
                    name = "BA";
                    break;
            }
            return name;
        }


        /// <summary>
        /// Adds the series for one waveform and, for primary traces, a new Y axis with its own pan
        /// modifier. Reference and persistence traces keep the id of the axis created last, so they
        /// attach to the axis of the primary waveform added before them.
        /// </summary>
        private void AddYAxis(Waveform waveform)
        {
            if (FFTMode)
            {
                AddYAxisFFTMode(waveform);
                return;
            }
            var channel = waveform.Channel;

            // The palettes have four entries, so channels above 3 share the colour of channel 3.
            if (channel > 3)
                channel = 3;
            string axisID = String.Format("AxisId{0}", axisCount);
            var visibility = Visibility.Visible;


            if (!WaveformIsReferenceTrace(waveform)  && !WaveformIsPersistanceTrace(waveform))
            {
                axisCount++;
                axisID = String.Format("AxisId{0}", axisCount);

                var alignment = AxisAlignment.Left;
                var thickness = new Thickness(0, 0, 1, 0);
                // The first leftChannels axes go on the left and the rest on the right; with
                // leftChannels 2, axes 0 and 1 are left-aligned and axis 2 is right-aligned.
                if (axisCount > leftChannels - 1)
                {
                    alignment = AxisAlignment.Right;
                    thickness = new Thickness(1, 0, 0, 0);
                }
                
                var brush = new SolidColorBrush(Color.FromArgb((byte)255, (byte)0, (byte)255, (byte)0));
                {
                    // AutoRange.Never means the range changes only through CalculateYOffset,
                    // Rescale or dragging, and AutoTicks false leaves tick spacing to the deltas
                    // set in VisibleRangeChangedEvent.
                    var yaxis = new NumericAxis()
                    {
                        AutoRange = AutoRange.Never,
                        AxisBandsFill = Colors.Transparent,
                        TextFormatting = "0",
                        TickTextBrush = chartBrushes[channel.Value],
                        BorderBrush = chartBrushes[channel.Value],
                        AxisTitle = "Input " + GenerateChannelReadingName(waveform, axisCount + 1),
                        AxisAlignment = alignment,
                        Id = axisID,
                        DrawMajorGridLines = false,
                        DrawMinorGridLines = false,
                        BorderThickness = thickness,
                        AutoTicks = false,
                        Visibility = visibility,
                    };
                    yaxis.LabelProvider = new CustomLabelFormatter();
                    yaxis.TickProvider = new CustomTickProvider(0);

                    YAxes.Add(yaxis);
                    int axisIndex = YAxes.Count;
                    // Each Y axis shares the X axis handler, so dragging a Y axis also refreshes
                    // its title and label scaling.
                    YAxes[axisIndex-1].VisibleRangeChanged += VisibleRangeChangedEvent;
             
                    // Pans only the axis whose id it carries; ShowWaveforms removes these before
                    // each rebuild so they do not pile up.
                    YAxisDragModifier yaxisDragModifier = new YAxisDragModifier()
                    {
                        DragMode = AxisDragModes.Pan,
                        AxisId = axisID,
                        ReceiveHandledEvents = true,
                    };

                    ChartModifier.ChildModifiers.Add(yaxisDragModifier);
                }
            }

            // Trace type 0 becomes a single line; the index just taken from renderableSeries is
            // the key that ties this series to its waveform, data block and axis.
            if (waveform.TraceType == 0)
            {
                XyDataSeries<double, double> dataSeries = new XyDataSeries<double, double>(0);
                dataSeries.AcceptsUnsortedData = true;
                WaveformDataBlock dataBlock = FillData(dataSeries, null, waveform);
                FastLineRenderableSeries dataset = new FastLineRenderableSeries();
                dataset.Stroke = this.chartColors[channel.Value];
                dataset.YAxisId = axisID;
                dataset.Visibility = visibility;
                dataset.DataSeries = dataSeries;
                if (WaveformIsReferenceTrace(waveform))
                    dataset.Stroke = Colors.Gray;
                // When the series is selected, it is drawn with a fixed highlight colour at
                // thickness 2.
                Style style = new Style(typeof(FastLineRenderableSeries));
                style.Setters.Add(new Setter(BaseRenderableSeries.StrokeProperty, Color.FromArgb((byte)255, (byte)(255) , (byte)(194) , (byte)(12))));
                style.Setters.Add(new Setter(BaseRenderableSeries.StrokeThicknessProperty, 2));
                dataset.SelectedSeriesStyle = style;
                this.renderableSeries.Add(dataset);
                int index = renderableSeries.IndexOf(dataset);
                waveformMapping.Add(index, waveform);
                waveformDataBlockMapping.Add(index, dataBlock);
                yAxisMapping.Add(index, YAxes[axisCount]);
            }

            // Trace type 4 becomes a filled band between two Y values; reference and persistence
            // bands are greyed with a fill of alpha 32 so they sit behind the live traces.
            if (waveform.TraceType == 4)
            {
                XyyDataSeries<double, double> dataSeries = new XyyDataSeries<double, double>();
                WaveformDataBlock dataBlock = FillData( dataSeries, null, waveform);
                FastBandRenderableSeries dataset = new FastBandRenderableSeries();
                dataset.Stroke = this.chartColors[channel.Value];
                dataset.StrokeY1 = this.chartColors[channel.Value];
                dataset.Fill = this.chartBandColors[channel.Value];
                dataset.FillY1 = this.chartBandColors[channel.Value];
                dataset.YAxisId = axisID;
                dataset.Visibility = visibility;
                dataset.DataSeries = dataSeries;

                if (WaveformIsReferenceTrace(waveform) || WaveformIsPersistanceTrace(waveform))
                {
                    dataset.Stroke = Colors.LightGray;
                    dataset.StrokeY1 = Colors.LightGray;
                    dataset.Fill = Color.FromArgb((byte)32, (byte)64, (byte)64, (byte)64);
                    dataset.FillY1 = Color.FromArgb((byte)32, (byte)64, (byte)64, (byte)64);
                }

                Style style = new Style(typeof(FastBandRenderableSeries));
                style.Setters.Add(new Setter(FastBandRenderableSeries.StrokeProperty, Color.FromArgb((byte)255, (byte)(255), (byte)(194), (byte)(12))));
                style.Setters.Add(new Setter(FastBandRenderableSeries.StrokeY1Property, Color.FromArgb((byte)255, (byte)(255), (byte)(194), (byte)(12))));
                style.Setters.Add(new Setter(FastBandRenderableSeries.FillProperty, Color.FromArgb((byte)128, (byte)(255), (byte)(194), (byte)(12))));
                style.Setters.Add(new Setter(FastBandRenderableSeries.FillY1Property, Color.FromArgb((byte)128, (byte)(255), (byte)(194), (byte)(12))));
                style.Setters.Add(new Setter(FastBandRenderableSeries.StrokeThicknessProperty, 2));
                dataset.SelectedSeriesStyle = style;
                this.renderableSeries.Add(dataset);
                int index = renderableSeries.IndexOf(dataset);
                waveformMapping.Add(index, waveform);
                waveformDataBlockMapping.Add(index, dataBlock);
                yAxisMapping.Add(index, YAxes[axisCount]);
            }

            // Trace type 6 draws a band from y and yMax plus a separate line from yMin. Both
            // series are added with the same waveform, data block and axis under consecutive
            // indices, keeping the mappings aligned with renderableSeries.
            if (waveform.TraceType == 6)
            {
                XyyDataSeries<double, double> dataSeries = new XyyDataSeries<double, double>();
                XyDataSeries<double, double> barSeries = new XyDataSeries<double, double>(0);
                WaveformDataBlock dataBlock = FillData( dataSeries, barSeries, waveform );

                FastBandRenderableSeries dataset = new FastBandRenderableSeries();
                dataset.Stroke = this.chartColors[channel.Value];
                dataset.StrokeY1 = this.chartColors[channel.Value];
                dataset.Fill = this.chartBandColors[channel.Value];
                dataset.FillY1 = this.chartBandColors[channel.Value];
                dataset.YAxisId = axisID;
                dataset.Visibility = visibility;
                dataset.DataSeries = dataSeries;

                FastLineRenderableSeries bar = new FastLineRenderableSeries();
                bar.Stroke = this.chartColors[channel.Value];
                bar.YAxisId = axisID;
                bar.Visibility = visibility;
                bar.DataSeries = barSeries;

                Style style = new Style(typeof(FastBandRenderableSeries));
                style.Setters.Add(new Setter(FastBandRenderableSeries.StrokeProperty, Color.FromArgb((byte)255, (byte)(255), (byte)(194), (byte)(12))));
                style.Setters.Add(new Setter(FastBandRenderableSeries.StrokeY1Property, Color.FromArgb((byte)255, (byte)(255), (byte)(194), (byte)(12))));
                style.Setters.Add(new Setter(FastBandRenderableSeries.FillProperty, Color.FromArgb((byte)128, (byte)(255), (byte)(194), (byte)(12))));
                style.Setters.Add(new Setter(FastBandRenderableSeries.FillY1Property, Color.FromArgb((byte)128, (byte)(255), (byte)(194), (byte)(12))));
                style.Setters.Add(new Setter(FastBandRenderableSeries.StrokeThicknessProperty, 2));
                dataset.SelectedSeriesStyle = style;

                Style barStyle = new Style(typeof(FastLineRenderableSeries));
                barStyle.Setters.Add(new Setter(BaseRenderableSeries.StrokeProperty, Color.FromArgb((byte)255, (byte)(255), (byte)(194), (byte)(12))));
                barStyle.Setters.Add(new Setter(BaseRenderableSeries.StrokeThicknessProperty, 2));
                bar.SelectedSeriesStyle = barStyle;
                this.renderableSeries.Add(dataset);

                int index = renderableSeries.IndexOf(dataset);
                waveformMapping.Add(index, waveform);
                waveformDataBlockMapping.Add(index, dataBlock);
                yAxisMapping.Add(index, YAxes[axisCount]);

                this.renderableSeries.Add(bar);
                index = renderableSeries.IndexOf(bar);
                waveformMapping.Add(index, waveform);
                waveformDataBlockMapping.Add(index, dataBlock);
                yAxisMapping.Add(index, YAxes[axisCount]);
            }
        }

        /// <summary>
        /// Sets the X window from the first waveform only: it starts at XZero and spans XDivisions
        /// × XScale. For example, XZero 0, 12 divisions and XScale 0.01 give 0 to 0.12.
        /// </summary>
        private void SetXAxisRange()
        {
            if (waveforms.Count == 0)
                return;
            if (waveforms.Count > 0)
            {
                int xdivisions = waveforms[0].XDivisions.Value;
                int samples = (int)waveforms[0].NumberOfSamples.Value;
                double xres = waveforms[0].XResolution.Value;
                double sFormat = xres*samples / xdivisions;

                double xscale = waveforms[ 0 ].XScale.Value;
                double xat0 = waveforms[ 0 ].XZero.Value;
                double visibleRange = xdivisions * xscale;

                // sometimes when loading lots of waveforms we set the axis width then alter it as if it the waveforms are different
                // we need to reset the visible range back the way it started
                xRange = new DoubleRange(xat0, xat0 + visibleRange);

                XAxis.VisibleRange = xRange;
            }
        }

        /// <summary>
        /// Finds the extent of one sample array and returns false only for null or empty input.
        /// Once a NaN is seen, min and max stay NaN, while min1 and max1 skip NaN samples: {1, NaN,
        /// 3} gives min and max NaN, min1 1 and max1 3. Passing resetminmax false adds the array to
        /// the existing extent.
        /// </summary>
        bool FindMinMax(ref double[] input , ref float min , ref float max , ref float min1 , ref float max1, int underload, int overload, bool resetminmax = true )
        {
            if ( resetminmax ) {
                min = float.MaxValue;
                max = float.MinValue;
                min1 = float.MaxValue;
                max1 = float.MinValue;
            }
            if ( input == null || input.Length == 0 )
                return false;

            bool invalid = false;
            for ( int i = 0 ; i < input.Length && !invalid ; i++ ) {
                if ( double.IsNaN( input[ i ] ) ) {
                    min = float.NaN;
                    max = float.NaN;
                }
                else {
                    if ( min != float.NaN ) {
                        if ( min > (float)input[ i ] )
                            min = (float)input[ i ];
                        if ( max < (float)input[ i ] )
                            max = (float)input[ i ];
                    }
                    if ( min1 > (float)input[ i ] )
                        min1 = (float)input[ i ];
                    if ( max1 < (float)input[ i ] )
                        max1 = (float)input[ i ];
                }
            }
            return true;
        }

        private WaveformDataBlock FillFFTData(IDataSeries<double, double> dataSeries1, SpectrumForm fftForm)
        {
            return new WaveformDataBlock();

        }

        /// <summary>
        /// Gets x and the Y arrays for the waveform, starting at xRange.Min, appends them to the
        /// given series, and returns a data block with the overload, underload and invalid counts
        /// and the value extent. inited becomes true when any extent pass succeeds.
        /// </summary>
        private WaveformDataBlock FillData(IDataSeries<double, double> dataSeries1, IDataSeries<double, double> dataSeries2, Waveform waveform)
        {
            WaveformDataBlock dataBlock = new WaveformDataBlock();
            double[] x = null;
            double[] y = null;
            double[] yMax = null;
            double[] yMin = null;

            long yoffset = 0;

            double dNaN = 9.9e+37;
            float fNaN = (float)dNaN;
            byte[] ce = BitConverter.GetBytes(dNaN);
            byte[] cfe = BitConverter.GetBytes(fNaN);

            // no super fat types created anymore, so replace with overload, underload, and invalid       
            dataBlock.Overload = (int)waveform.OverLoad;
            dataBlock.Underload = (int)waveform.UnderLoad;
            dataBlock.Invalid = (int)waveform.Invalid;

            WaveformData.GetXandYvalues(waveform, xRange.Min, ref x, ref y, ref yMax, ref yMin, ref yoffset, dataBlock.Overload, dataBlock.Underload, dataBlock.Invalid);
            if ( waveform.TraceType == 0 && x != null && x.Length != 0 && y != null && y.Length != 0 ) {
                dataSeries1.Append(x, y);
                if ( FindMinMax( ref y, ref dataBlock.Min, ref dataBlock.Max, ref dataBlock.Min1, ref dataBlock.Max1, dataBlock.Underload, dataBlock.Overload) )
                    dataBlock.inited = true;
            }

            // The three-array Append fills the Y and Y1 columns of the Xyy series used by band
            // renderables; the second FindMinMax passes false so yMax widens the extent of y.
            if ( waveform.TraceType == (short)SelmetraTraceType.Scope && x != null && x.Length != 0 && y != null && y.Length != 0 && yMax != null && yMax.Length != 0) {
                dataSeries1.Append(x, y, yMax);
                if ( FindMinMax( ref y, ref dataBlock.Min, ref dataBlock.Max, ref dataBlock.Min1, ref dataBlock.Max1, dataBlock.Underload, dataBlock.Overload) )   
                    dataBlock.inited = true;
                if ( FindMinMax( ref yMax, ref dataBlock.Min, ref dataBlock.Max, ref dataBlock.Min1, ref dataBlock.Max1, dataBlock.Underload, dataBlock.Overload, false) )
                    dataBlock.inited = true;
            }

            if ( waveform.TraceType == 6 ) {
                if ( x != null && x.Length != 0 && y != null && y.Length != 0 && yMax != null && yMax.Length != 0 ) {
                    dataSeries1.Append(x, y, yMax);
                    if ( FindMinMax( ref y, ref dataBlock.Min, ref dataBlock.Max, ref dataBlock.Min1, ref dataBlock.Max1, dataBlock.Underload, dataBlock.Overload) )
                        dataBlock.inited = true;
                    if ( FindMinMax( ref yMax, ref dataBlock.Min, ref dataBlock.Max, ref dataBlock.Min1, ref dataBlock.Max1, dataBlock.Underload, dataBlock.Overload, false) )
                        dataBlock.inited = true;
                }
                // The reset in the first FindMinMax call here restarts the extent, so when yMin is
                // present the block ends with the combined range of y, yMax and yMin, while
                // dataSeries2 receives only yMin.
                if ( x != null && x.Length != 0 && yMin != null && yMin.Length != 0 ) {
                    dataSeries2.Append(x, yMin);
                    if ( FindMinMax( ref y, ref dataBlock.Min, ref dataBlock.Max, ref dataBlock.Min1, ref dataBlock.Max1, dataBlock.Underload, dataBlock.Overload) )
                        dataBlock.inited = true;
                    if ( FindMinMax( ref yMax, ref dataBlock.Min, ref dataBlock.Max, ref dataBlock.Min1, ref dataBlock.Max1, dataBlock.Underload, dataBlock.Overload, false) )
                        dataBlock.inited = true;
                    if ( FindMinMax( ref yMin, ref dataBlock.Min, ref dataBlock.Max, ref dataBlock.Min1, ref dataBlock.Max1, dataBlock.Underload, dataBlock.Overload, false) )
                        dataBlock.inited = true;
                }
            }
            return dataBlock;
        }

        /// <summary>
        /// Walks waveforms in the same order AddYAxis used, so the j-th primary waveform sets the
        /// j-th axis. For example, YScale 0.2, Yat0 -1 and 10 divisions give -1 to 1.
        /// </summary>
        private void CalculateYOffset()
        {

            int j = 0;

            foreach (var waveform in waveforms)
            {
                double divisionValue = waveform.YScale.Value * numberOfYDivisions;
                double yZero = waveform.Yat0.Value;
                double scalingFactor = 1;
                divisionValue *= scalingFactor;
                yZero *= scalingFactor;

                if (!WaveformIsReferenceTrace(waveform) && !WaveformIsPersistanceTrace(waveform))
                {
                    YAxes[j].VisibleRange = new DoubleRange(yZero, yZero + divisionValue);
                    j++;
                }
            }
        }

        private void RubberBandXyZoomModifier_MouseUp( object sender , MouseButtonEventArgs e )
        {
        }

        /// <summary>
        /// Walks the series and counts runs of consecutive equal axis ids, returning the run number
        /// where axisID first appears, or -1 if no series uses it. For example, ids [AxisId0,
        /// AxisId0, AxisId1] give 1 for AxisId1.
        /// </summary>
        private int FindCorrectWaveform(string axisID)
        {
            int waveformNum = -1;
            int uniqueAxisCount = -1;
            string oldAxisName = "";
            foreach (var r in this.RenderableSeries)
            {
                if (oldAxisName != r.YAxisId )
                {
                    uniqueAxisCount++;
                    oldAxisName = r.YAxisId;
                }
                if (r.YAxisId == axisID)
                    return uniqueAxisCount;
            }
            return waveformNum;
        }

        /// <summary>
        /// Runs for X and Y axis range changes alike and rebuilds every title, not only the changed
        /// axis. For the X axis, a 0.12 span over 12 divisions gives 0.01 per division before
        /// FixYScaling.
        /// </summary>
        private void VisibleRangeChangedEvent(object sender, VisibleRangeChangedEventArgs e)
        {
            if (waveforms.Count == 0)
                return;

            if (zoomMode)
                zoomed = true;

            int unitX = waveforms[0].XUnit.Value;

            double scaleX = useStaticXScale ? waveforms[0].XScale.Value : (double)XAxis.VisibleRange.Diff / numberOfXDivisions;

            XAxis.AxisTitle = DrawAxisTitle(unitX, FixYScaling(scaleX));

            for (int aIndex = 0; aIndex < YAxes.Count; aIndex++)
            {
                Assert.NotNull(this.YAxes[aIndex], "YAxis not available");
                var yRange = this.YAxes[aIndex].VisibleRange;
                
                if (yRange != null)
                {
                    // The per-division value drives the title, the label multiplier and the tick
                    // spacing: a major tick every division and a minor tick every quarter
                    // division.
                    double divScale = FixYScaling((double)yRange.Diff / numberOfYDivisions);
                    int index = FindCorrectWaveform(yAxes[aIndex].Id);
                    if (index >= 0 && yAxes[index] != null && yAxes[index].VisibleRange != null)
                    {
                        // index ≥ 0 means some series uses this axis, so First finds one; its
                        // waveform supplies the Y unit.
                        int unitY = waveformMapping[RenderableSeries.IndexOf(RenderableSeries.First(r => r.YAxisId == yAxes[aIndex].Id))].YUnit.Value;

                        string divStr = DrawAxisTitle(unitY, divScale);
                        YAxes[aIndex].AxisTitle = divStr;

                        // The label formatter goes on the axis at the run position found by
                        // FindCorrectWaveform, which is the same axis as aIndex when axes and
                        // series runs are in the same order.
                        YAxes[index].LabelProvider = new CustomLabelFormatter( CalculateLabelScalingFactor(divScale) );
                        YAxes[aIndex].MinorDelta = divScale / 4;
                        YAxes[aIndex].MajorDelta = divScale;
                        YAxes[aIndex].VisibleRange = yRange;
                    }
                }
            }
            if (analyzeMode)
            {
                // Start followed by setting Interval restarts the 500 ms countdown on each change,
                // so the Yat0 store waits until changes stop.
                storeTimer.Start();
                storeTimer.Interval = 500;
            }
            // Tells whichever view model owns the current mode that the visible range moved.
            if (!FFTMode)
                ViewModelLocator.AnalyzeStatic.VisibleRangeChanged();
            else
                ViewModelLocator.FFTStatic.VisibleRangeChanged();
        }

        #region OldCode
        /// <summary>
        /// Alternative range handler: the Y title joins a 0.### formatted division value with the
        /// unit label from the waveform's own YScale, and the label multiplier also comes from that
        /// YScale rather than from the visible span. The X scale skips FixYScaling.
        /// </summary>
        private void VisibleRangeChangedEvent1(object sender, VisibleRangeChangedEventArgs e)
        {
            if (waveforms.Count == 0)
                return;

            double scaleX = (double)XAxis.VisibleRange.Diff / numberOfXDivisions;

            int unitX = waveforms[0].XUnit.Value;

            XAxis.AxisTitle = DrawAxisTitle(unitX, scaleX);

            if (zoomMode)
                zoomed = true;

            for (int aIndex = 0; aIndex < YAxes.Count; aIndex++)
            {
                Assert.NotNull(this.YAxes[aIndex], "YAxis not available");
                var yRange = this.YAxes[aIndex].VisibleRange;

                if (yRange != null)
                {
                    double divScale = FixYScaling((double)yRange.Diff / numberOfYDivisions);
                    string scale = string.Format("{0:0.###}", divScale);
                    string id = this.yAxes[aIndex].Id;
                    int index = FindCorrectWaveform(id);
                    if (index >= 0 && this.yAxes[index] != null && this.yAxes[index].VisibleRange != null)
                    {
                        // Here the axis run number is used directly as a series index into
                        // waveformMapping.
                        int unit = waveformMapping[index].YUnit.Value;
                        double scalez = waveformMapping[index].YScale.Value;
                        String yLimitStr = CalculateUnit(unit, scalez);
                        YAxes[aIndex].AxisTitle = scale + " " + yLimitStr + "/div";

                        double minY = (double)this.yAxes[index].VisibleRange.Min;
                        double maxY = (double)this.yAxes[index].VisibleRange.Max;
                        double scalingFactor = CalculateScalingFactor(maxY);
                        this.yAxes[index].LabelProvider = new CustomLabelFormatter( CalculateLabelScalingFactor( scalez ) );

                        YAxes[aIndex].MinorDelta = divScale / 4;
                        YAxes[aIndex].MajorDelta = divScale;
                        YAxes[aIndex].VisibleRange = yRange;
                    }
                }
            }
            if (analyzeMode)
            {
                storeTimer.Start();
                storeTimer.Interval = 500;
            }
            if (!FFTMode)
                ViewModelLocator.AnalyzeStatic.VisibleRangeChanged();
            else
                ViewModelLocator.FFTStatic.VisibleRangeChanged();
        }
        #endregion
        /// <summary>
        /// Stops the timer so each burst of range changes stores once. System.Timers raises Elapsed
        /// on a thread-pool thread, so Dispatcher.Invoke runs the store on the UI thread that owns
        /// the axes and blocks until it finishes.
        /// </summary>
        private void StoreTimer_Elapsed( object sender , ElapsedEventArgs e )
        {
            storeTimer.Stop();
            System.Windows.Application.Current.Dispatcher.Invoke(StoreYZeroValues);
        }
    }
}
