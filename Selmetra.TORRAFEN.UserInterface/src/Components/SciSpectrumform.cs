/*
 * Holds the SciChart state for a frequency-domain chart: one shared numeric X axis, plus one Y
 * axis and one column series per spectrum, and the pan and rubber-band zoom modifiers.
 * CreateDataSetAndSeries must run first, because it creates the X axis, the axis and series
 * collections, and the modifier group that the other methods use. AddWaveform turns a hertz-based
 * Waveform into a SpectrumForm and queues it in FFTWaveforms. ShowWaveforms then rebuilds every
 * axis, series and index-keyed mapping from that list. Visible range changes on any axis come back
 * through VisibleRangeChangedEvent, which rewrites the per-division axis titles and the tick
 * spacing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ChartModifiers;
using SciChart.Data.Model;
using SciChart.Charting.Model;
using SciChart.Charting.Visuals.Events;
using SciChart.Core.Extensions;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.BuildingBlocks.FFT;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.ViewModel;


namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class SciSpectrumform
    {
        /// <summary>
        /// Source list of spectra in the order they were added. ShowWaveforms walks it to create
        /// axes and series, and item 0 alone supplies the X range and X unit for the whole chart.
        /// </summary>
        ObservableCollection<SciSpectrumFormItem> fftwaveforms = new ObservableCollection<SciSpectrumFormItem>();
        /// <summary>
        /// Keyed by the series' index in RenderableSeries, so the index FindCorrectWaveform returns
        /// for an axis also finds the spectrum's Y unit and scale. Filled by AddYAxis and emptied
        /// on every rebuild.
        /// </summary>
        Dictionary<int, SciSpectrumFormItem> fftwaveformMapping = new Dictionary<int, SciSpectrumFormItem>();
        /// <summary>
        /// Min and max of each spectrum's Y values, under the same series-index key as
        /// fftwaveformMapping.
        /// </summary>
        Dictionary<int, SpectrumformDataBlock> fftwaveformDataBlockMapping = new Dictionary<int, SpectrumformDataBlock>();
        string chartOwner;
        /// <summary>
        /// Count of Y axes placed on the left; axes numbered from this count upward go on the
        /// right.
        /// </summary>
        int leftChannels;
        int measurementCount = 1;
        /// <summary>
        /// Number of the last Y axis created, with -1 meaning none yet. AddYAxis increments it
        /// before building an id, so the first axis after a reset is AxisId0.
        /// </summary>
        int axisCount = -1;
        /// <summary>
        /// Y axis of each series, under the series-index key.
        /// </summary>
        Dictionary<int, IAxis> yAxisMapping = new Dictionary<int, IAxis>();

        // field to support X Range for drawing the axis
        DoubleRange xRange;

        /// <summary>
        /// Division counts used to turn a visible range into a per-division step. AddWaveform
        /// overwrites them through SetupAnnotations, so the last spectrum added sets them for every
        /// axis.
        /// </summary>
        int numberOfYDivisions = 10;
        int numberOfXDivisions = 12;

        // chart background colors
        Color[] chartColors = new Color[4];

        /// <summary>
        /// Opaque trace colors, one per channel 0 to 3; AddYAxis clamps higher channels to the last
        /// entry.
        /// </summary>
        Color[] chartColorsDark = new Color[]
        {
             Color.FromArgb(0xFF, 0xFF, 0xD8, 0x19),
             Color.FromArgb(0xFF, 0x00, 0x94, 0xFF),
             Color.FromArgb(0xFF, 0xB2, 0x00, 0xFF),
             Color.FromArgb(0xFF, 0x00, 0xFF, 0x21),
        };
        Color[] chartColorsLight = new Color[]
        {
             Color.FromArgb(0xFF, 0xFF, 0x19, 0x19),
             Color.FromArgb(0xFF, 0x40, 0x83, 0xB7),
             Color.FromArgb(0xFF, 0x40, 0x40, 0x40),
             Color.FromArgb(0xFF, 0x27, 0x9B, 0x27),
        };
        /// <summary>
        /// Same hues as the trace palettes with alpha 0x80, about half transparent; filled by the
        /// constructor.
        /// </summary>
        Color[] chartBandColors = new Color[4];
        Color[] chartBandColorsDark = new Color[]
        {
             Color.FromArgb(0x80, 0xFF, 0xD8, 0x19),
             Color.FromArgb(0x80, 0x00, 0x94, 0xFF),
             Color.FromArgb(0x80, 0xB2, 0x00, 0xFF),
             Color.FromArgb(0x80, 0x00, 0xFF, 0x21),
        };

        Color[] chartBandColorsLight = new Color[]
        {
             Color.FromArgb(0x80, 0xFF, 0x19, 0x19),
             Color.FromArgb(0x80, 0x40, 0x83, 0xB7),
             Color.FromArgb(0x80, 0x40, 0x40, 0x40),
             Color.FromArgb(0x80, 0x27, 0x9B, 0x27),
        };
        /// <summary>
        /// Brushes built from the chosen palette, used for axis tick text and borders.
        /// </summary>
        SolidColorBrush[] chartBrushes = new SolidColorBrush[4];

        /// <summary>
        /// Created once and reused across CreateDataSetAndSeries calls; switched on and off only
        /// through EnableDisableZoom.
        /// </summary>
        RubberBandXyZoomModifier rubberBandXyZoomModifier = new RubberBandXyZoomModifier();
        /// <summary>
        /// zoomMode mirrors whether rubber-band zoom is enabled. zoomed turns true on the first
        /// range change seen while zoomMode is set, and is cleared when zoom is switched off.
        /// </summary>
        bool zoomMode;
        bool zoomed;

        static ILogger log = Logger.GetLogger(2);

        /// <summary>
        /// Copies one of two palettes into the working color arrays. darkTheme is a local fixed at
        /// false, so the light palette is the one used.
        /// </summary>
        public SciSpectrumform(string owner)
        {
            chartOwner = owner;
            bool darkTheme = false;
            for (int i = 0; i < 4; i++)
            {
                if (darkTheme)
                {
                    chartBrushes[i] = new SolidColorBrush(chartColorsDark[i]);
                    chartColors[i] = chartColorsDark[i];
                    chartBandColors[i] = chartBandColorsDark[i];
                }
                else
                {
                    chartBrushes[i] = new SolidColorBrush(chartColorsLight[i]);
                    chartColors[i] = chartColorsLight[i];
                    chartBandColors[i] = chartBandColorsLight[i];
                }
            }
        }

        public ObservableCollection<SciSpectrumFormItem> FFTWaveforms
        { get { return fftwaveforms; } }

        #region Public Properties

        /// <summary>
        /// Returns the live dictionaries themselves, so callers see later rebuilds and clears.
        /// </summary>
        public Dictionary<int, SpectrumformDataBlock> FFTWaveformDataBlockMapping { get { return fftwaveformDataBlockMapping; } }
        public Dictionary<int, SciSpectrumFormItem> FFTWaveformMapping { get { return fftwaveformMapping; } }
        public int LeftChannels
        {
            get { return leftChannels; }
            set { leftChannels = value; }
        }
        public int RightChannels { get; set; }

        public int MeasurementCount
        {
            get { return measurementCount; }
            set { measurementCount = value; }
        }
        /// <summary>
        /// Scichart XAxis
        /// </summary>
        public NumericAxis XAxis { get; set; }

        /// <summary>
        /// All The YAxes i.e. Left and Right 
        /// </summary>
        public AxisCollection YAxes
        { get { return yAxes; } set { yAxes = value; } }

        AxisCollection yAxes;

        /// <summary>
        /// Collection of Renderable Series => FFT Graphs
        /// </summary>
        public ObservableCollection<IRenderableSeries> RenderableSeries
        { get { return renderableSeries; } set { renderableSeries = value; } }

        ObservableCollection<IRenderableSeries> renderableSeries;

        /// <summary>
        /// Modifier group that allows us to Group Modifiers (dragging axis and rubber band zoom)
        /// </summary>
        public ModifierGroup ChartModifier { get; set; }

        XAxisDragModifier xAxisDragModifier;

        public bool Zoomed
        {
            get { return zoomed; }
            set { zoomed = value; }
        }
        public bool ZoomMode
        {
            get { return zoomMode; }
            set { zoomMode = value; }
        }

        /// <summary>
        /// Reads and writes the X drag modifier directly, so it can only be used after
        /// CreateDataSetAndSeries has created that modifier, which starts disabled.
        /// </summary>
        public bool XAxisDragModifierEnabled
        {
            get { return xAxisDragModifier.IsEnabled; }

            set { xAxisDragModifier.IsEnabled = value; }
        }
        #endregion
        #region Zoom to area

        private void RubberBandXyZoomModifier_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        #endregion



        #region Core Methods - Init & SetWaveforms

        /// <summary>
        /// Only stores the division counts; titles and Y ranges pick them up the next time they are
        /// computed.
        /// </summary>
        private void SetupAnnotations(int xDiv, int yDiv)
        {
            numberOfXDivisions = xDiv;
            numberOfYDivisions = yDiv;
        }
        #endregion // Core logic

        #region Helpers
        /// <summary>
        /// Handler for range changes on the X axis and on every Y axis. The X title is the width of
        /// the visible range divided by the X division count, labelled in the first spectrum's X
        /// unit; for example, a 0 to 1200 window with 12 divisions gives 100 per division.
        /// </summary>
        private void VisibleRangeChangedEvent(object sender, VisibleRangeChangedEventArgs e)
        {
            if (fftwaveforms.Count == 0)
                return;

            // we always have a unified x axis
            double xscale = (double)XAxis.VisibleRange.Diff / numberOfXDivisions;
            int xunit = fftwaveforms[0].FFTForm.XUnit;
            string s = DrawXaxisTitle(xunit, xscale);

            XAxis.AxisTitle = s;

            // While rubber-band zoom is on, any range change counts as a zoom until
            // EnableDisableZoom(false) clears it.
            if (zoomMode)
                zoomed = true;

            // Each Y axis gets a per-division step rounded by FixYScaling; for example, a range of
            // 2300 over 10 divisions is 230, shown as 200.
            for (int i = 0; i < YAxes.Count; i++)
            {
                // case of reordering YAxes, and sizes of waveforms. May have changed.
                Assert.NotNull(YAxes[i], "YAxis not available");
                IRange yrange = YAxes[i].VisibleRange;
                if (yrange != null)
                {
                    var yscale = FixYScaling((double)yrange.Diff / numberOfYDivisions);
                    string x2str = String.Format("{0:0.###}", yscale);

                    var id = YAxes[i].Id;
                    // Series index of this axis, which is also the key into fftwaveformMapping. It
                    // is -1 when no series uses the axis, and then the title and ticks are left as
                    // they were.
                    int waveformidx = FindCorrectWaveform(id);
                    if (waveformidx >= 0)
                    {
                        // find waveform Yunit
                        int yunit = fftwaveformMapping[waveformidx].FFTForm.YUnit;
                        double uscale = fftwaveformMapping[waveformidx].FFTForm.YScale;

                        string unitstr = CalculateUnit(yunit, uscale, false, false);

                        // The title reads as the step with up to three decimals, then the unit
                        // label, then /div.
                        YAxes[i].AxisTitle = x2str + " " + unitstr + "/div";

                        double min = (double)YAxes[waveformidx].VisibleRange.Min;
                        double max = (double)YAxes[waveformidx].VisibleRange.Max;

                        double scalfactor = CalculateScalingFactor(max);

                        YAxes[waveformidx].LabelProvider = new CustomLabelFormatter(1);

                        // Major ticks fall on every division and minor ticks on quarter divisions,
                        // since these axes have AutoTicks off.
                        YAxes[i].MinorDelta = yscale / 4;
                        YAxes[i].MajorDelta = yscale;
                        YAxes[i].VisibleRange = yrange;
                    }
                }
            }

            // Notifies the shared FFT view model once all axes have been updated.
            ViewModelLocator.FFTStatic.VisibleRangeChanged();
        }

        /// <summary>
        /// Returns the position of the first series whose YAxisId equals the given id, or -1 if
        /// none matches. Ids stay distinct within one rebuild because AddYAxis numbers them.
        /// </summary>
        private int FindCorrectWaveform(string axisID)
        {
            int ret = -1;
            int i = 0;
            foreach (var item in RenderableSeries)
            {
                if (item.YAxisId == axisID)
                    return i;

                i++;
            }

            return ret;
        }
        /// <summary>
        /// Resets the X window from the first spectrum only, from Xat0 to Xat0 plus XDivisions
        /// times XResolution; for example, 0, 12 and 100 give 0 to 1200. Does nothing when there
        /// are no spectra.
        /// </summary>
        private void SetXAxisRange()
        {
            if (fftwaveforms.Count == 0)
                return;

            // start with the default window size of 12 divisions.
            int samples = fftwaveforms[0].FFTForm.NumberOfSamples;
            int xDivs = fftwaveforms[0].FFTForm.XDivisions;
            double res = fftwaveforms[0].FFTForm.XResolution;
            double x0 = fftwaveforms[0].FFTForm.Xat0;

            double range = xDivs * res;
            xRange = new DoubleRange(x0, x0 + range);

            XAxis.VisibleRange = xRange;
        }

        /// <summary>
        /// Sets each Y axis to YScale times the Y division count, starting at Yat0, with both
        /// multiplied by the factor UnitConverter returns for YScale. For example, YScale 10, 10
        /// divisions, Yat0 -50 and factor f give -50f to 50f. Axis i is paired with spectrum i,
        /// because ShowWaveforms adds one axis per spectrum in list order.
        /// </summary>
        private void CalculateYOffset()
        {
            int i = 0;
            foreach (SciSpectrumFormItem item in fftwaveforms)
            {
                double scale = item.FFTForm.YScale;
                double range = scale * numberOfYDivisions;
                double offset = item.FFTForm.Yat0;

                // calcscaling factor
                double scalingfactor = CalculateScalingFactor(scale);
                range *= scalingfactor;
                offset *= scalingfactor;

                YAxes[i].VisibleRange = new DoubleRange(offset, offset + range);
                i++;
            }
        }

        /// <summary>
        /// Widens min and max over the input, as floats. With resetminmax they start from
        /// float.MaxValue and float.MinValue; without it, a NaN already in min or max is kept and
        /// true is returned. Null or empty input returns false. The first NaN element sets both to
        /// NaN and ends the scan.
        /// </summary>
        bool FindMinMax(double[] input, ref float min, ref float max, bool resetminmax = true)
        {
            if (resetminmax)
            {
                min = float.MaxValue;
                max = float.MinValue;
            }
            else
            {
                if (float.IsNaN(min) || float.IsNaN(max))
                    return true;
            }

            if (input == null || input.Length == 0)
                return false;

            bool stop = false;
            for (int i = 0; i < input.Length && (!stop); i++)
            {
                if (double.IsNaN(input[i]))
                {
                    min = float.NaN;
                    max = float.NaN;
                    stop = true;
                }
                else
                {
                    min = Math.Min(min, (float)input[i]);
                    max = Math.Max(max, (float)input[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Appends one point per sample, with X values Xat0 + i * XResolution; for example, Xat0
        /// 100 and resolution 0.5 give 100, 100.5, 101. The block is marked inited only when
        /// FindMinMax returns true. A sample count of zero or less appends nothing and returns an
        /// empty block.
        /// </summary>
        SpectrumformDataBlock FillFFTData(IDataSeries<double, double> dataSeries, SpectrumForm fftForm)
        {
            SpectrumformDataBlock returnYMin = new SpectrumformDataBlock();
            if (fftForm.NumberOfSamples <= 0)
                return returnYMin;

            double[] freq = new double[fftForm.NumberOfSamples];
            // Build up the frequency values for the X axis

            for (long i = 0; i < fftForm.NumberOfSamples; i++)
            {
                freq[i] = fftForm.Xat0 + i * fftForm.XResolution;
            }


            // Append the amplitudes for the frequencies
            dataSeries.Append(freq, fftForm.YValues);


            if (FindMinMax(fftForm.YValues, ref returnYMin.Min, ref returnYMin.Max))
            {
                returnYMin.inited = true;
            }

            return returnYMin;
        }

        /// <summary>
        /// Creates the Y axis, its pan modifier, the data series and the column series for one
        /// spectrum, then records them under the new series' index. Dictionary.Add throws on a
        /// repeated key, so the mappings must have been cleared since the last rebuild, as
        /// ShowWaveforms does.
        /// </summary>
        private void AddYAxis(SciSpectrumFormItem waveformitem)
        {
            int channel = waveformitem.WaveForm.Channel.Value;

            // Clamps to 3 so the channel stays inside the four-entry color and brush arrays.
            if (channel > 3)
                channel = 3;

            // Initial setup
            string id = string.Format("AxisId{0}", axisCount);
            Visibility vis1 = Visibility.Visible;

            //  left axis position
            axisCount++;
            id = string.Format("AxisId{0}", axisCount);
            AxisAlignment alignment = AxisAlignment.Left;
            Thickness thick = new Thickness(0, 0, 1, 0);

            // Right axis position
            if (axisCount > LeftChannels - 1)
            {
                alignment = AxisAlignment.Right;
                thick = new Thickness(1, 0, 0, 0);
            }

            // AutoRange Never and AutoTicks off leave range and spacing to CalculateYOffset and
            // VisibleRangeChangedEvent. The title is the channel as a letter counting from A, so A
            // to D after the clamp.
            NumericAxis axis1 = new NumericAxis
            {
                AutoRange = AutoRange.Never,
                AxisBandsFill = Colors.Transparent,
                TextFormatting = "0",
                TickTextBrush = chartBrushes[channel],
                BorderBrush = chartBrushes[channel],
                AxisTitle = ((channel < 10) ? Char.ConvertFromUtf32(65 + channel) : "X"),
                AxisAlignment = alignment,                
                Id = id,
                DrawMajorGridLines = false,
                DrawMinorGridLines = false,
                BorderThickness = thick,
                AutoTicks = false,
                Visibility = vis1,
                LabelProvider = new CustomLabelFormatter(),
                TickProvider = new CustomTickProvider(0)
            };
            NumericAxis xAxis = axis1;
            YAxes.Add(xAxis);
            int xx = YAxes.Count;
            // Each Y axis reports range changes to the same handler as the X axis.
            YAxes[xx-1].VisibleRangeChanged += new EventHandler<VisibleRangeChangedEventArgs>(VisibleRangeChangedEvent);
            // Pan modifier bound by id to this axis, so dragging pans just this axis.
            YAxisDragModifier yAxisDragModifier = new YAxisDragModifier
            {
                DragMode = AxisDragModes.Pan,
                AxisId = id,
                ReceiveHandledEvents = true,
            };
            ChartModifier.ChildModifiers.Add(yAxisDragModifier);
                           
                // Add to list of waveformreps
                SpectrumForm fftform = waveformitem.FFTForm;
                    
                DataSeries<double, double> dataSeries = new XyDataSeries<double, double>();
                SpectrumformDataBlock ydatablock = FillFFTData(dataSeries, fftform);

                // Add renderableseries
                FastColumnRenderableSeries rs = new FastColumnRenderableSeries()
                {
                    Stroke = chartColors[channel],
                    YAxisId = id,
                    Visibility = vis1,
                    DataSeries = dataSeries,

                    SelectedSeriesStyle = new System.Windows.Style(typeof(FastLineRenderableSeries))
                    {
                        Setters = {
                new Setter(FastLineRenderableSeries.StrokeProperty, Color.FromArgb(0xFF, 0xFF, 0xC2, 0x0C)),
                new Setter(FastLineRenderableSeries.StrokeThicknessProperty, 2),

            }
                    }
                };

                // The index after Add is the key for all three mappings, and it matches the order
                // FindCorrectWaveform counts in.
                RenderableSeries.Add(rs);
                int idx = RenderableSeries.IndexOf(rs);
                fftwaveformMapping.Add(idx, waveformitem);
                fftwaveformDataBlockMapping.Add(idx, ydatablock);
                // YAxes[axisCount] is the axis just added, since axisCount and the axis collection
                // are always reset together.
                yAxisMapping.Add(idx, YAxes[axisCount]);
            
        }

        /// <summary>
        /// Calculate the time scalling factor (86400, 1440, 60, 1)
        /// In piped axis mode show seconds first then restart for minutes, hours and days
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public double CalculateTimeScalingFactor(double value, SelmetraUnitID timeUnit)
        {
            // initialize with a default
            double scale = 0.0;

            // calculate the absolute value of our value - we'll us it to compare with
            // limits fixed in magic number hell
            double absValue = Math.Abs(value);

            // if seconds
            if (timeUnit == Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraUnitID.SECOND)
            {
                // calculate some magic numbers for comparison
                double val1 = 60.0;
                // val1 to val3 are seconds per minute, hour and day: 60, 3600 and 86400. Under one
                // second the factor is a power of ten chosen by magnitude (10, 1000, 1e6 or 1e9;
                // for example, 0.05 gives 1000), and below 1e-9, zero included, it stays 0.
                double val2 = val1 * 60.0;
                double val3 = val2 * 24.0;

                // we must make sure that when value is less than 1 we don't after calculations
                // end up with a scale of 0
                if (absValue < 1.0)
                {
                    // calculate order of magnitude
                    if (absValue >= 0.1)
                        scale = 10.0;
                    else if (absValue >= 0.001)
                        scale = 1000.0;
                    else if (absValue >= 0.0000009)
                        scale = 1000000.0;
                    else if (absValue >= 0.000000001)
                        scale = 1000000000.0;
                }
                else
                {
                    // From one second up: at most 60 s stays in seconds, below 3600 converts to
                    // minutes, below 86400 to hours, and anything else to days. For example, 90 s
                    // gives 1/60, shown as 1.5.
                    if (absValue <= val1)
                    {
                        scale = 1.0;
                    }
                    else if (absValue < val2)
                    {
                        scale = 1.0 / val1;
                    }
                    else if (absValue < val3)
                    {
                        scale = 1.0 / val2;
                    }
                    else
                    {
                        scale = 1.0 / val3;
                    }
                }
            }
            // minutes
            else if (timeUnit == Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraUnitID.MINUTE)
            {
                // hours
                if (absValue < 24.0)
                {
                    // Minutes under 24 are kept as they are, otherwise divided by 24. Units other
                    // than second, minute and hour return the initial 0.
                    scale = 1.0;
                }
                else
                {
                    scale = 1.0f / 24.0f;
                }
            }
            // hours
            else if (timeUnit == Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraUnitID.HOUR)
            {
                // days
                scale = 1.0;
            }

            // return calculated scalingfactor
            return scale;
        }

        /// <summary>
        /// Delegates to UnitConverter; CalculateYOffset uses it to scale Y ranges.
        /// </summary>
        public double CalculateScalingFactor(double scale)
        {
            return UnitConverter.CalculateScalingFactor(scale);
        }
        /// <summary>
        /// Snaps steps between 1 and 1000 down to 500, 250, 200, 100, 50, 25 or 20, using
        /// thresholds just under each; for example, 730 gives 500 and 60 gives 50. Steps of 1000 or
        /// more, at or below 19.9, or under 1 come back unchanged, so 12 stays 12.
        /// </summary>
        public double FixYScaling(double scale)
        {
            double returnscale = scale;

            if (scale >= 1000000 || scale >= 1000)
            {
                return scale;
            }
            else if (scale >= 1)
            {
                if (scale > 499.9)
                {
                    returnscale = 500;
                }
                else if (scale > 249.9)
                {
                    returnscale = 250;
                }
                else if (scale > 199.9)
                {
                    returnscale = 200;
                }
                else if (scale > 99.9)
                {
                    returnscale = 100;
                }
                else if (scale > 49.9)
                {
                    returnscale = 50;
                }
                else if (scale > 24.9)
                {
                    returnscale = 25;
                }
                else if (scale > 19.9)
                {
                    returnscale = 20;
                }

            }

            return returnscale;
        }

        /// <summary>
        /// Casts the integer to SelmetraUnitID and asks UnitConverter for the label, passing 0 as
        /// its fourth argument.
        /// </summary>
        public string CalculateUnit(int unitID, double scale, bool addRange = false, bool addValue = false)
        {
            return UnitConverter.ConstructLabel((SelmetraUnitID)unitID, scale, addRange, 0, addValue);
        }

        #endregion

        #region Interface Methods


        /// <summary>
        /// Returns null when the index is at or past the end of the list, or when the item has no
        /// Waveform.
        /// </summary>
        public Snapshot GetSnapshotFromWaveForm(int idx = 0)
        {
            if (fftwaveforms == null || idx >= fftwaveforms.Count)
                return null;

            if (fftwaveforms[idx].WaveForm == null)
                return null;


            return fftwaveforms[idx].WaveForm.Snapshot;
        }
        /// <summary>
        /// Same as CalculateUnit with addRange set; used for the X axis title.
        /// </summary>
        public string DrawXaxisTitle(int unitId, double scale)
        {
            return CalculateUnit(unitId, scale, true);

        }

        /// <summary>
        /// Builds a new X axis, empty series and axis collections, and a modifier group holding the
        /// disabled X drag modifier and the shared rubber-band modifier. EnableDisableZoom(false)
        /// runs before the X range handler is attached, so the Rescale it triggers does not rewrite
        /// titles.
        /// </summary>
        public void CreateDataSetAndSeries(bool onlyXZoom = false)
        {

            XAxis = new NumericAxis
            {
                AxisBandsFill = Colors.Transparent,
                TextFormatting = "0.###",
                DrawMajorGridLines = true,
                DrawMinorGridLines = true,
                DrawMajorTicks = false,
                DrawMinorTicks = false,
                MajorDelta = 0.02,
                MinorDelta = 0.005
            };


            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            YAxes = new AxisCollection();

            ChartModifier = new ModifierGroup();

            xAxisDragModifier = new XAxisDragModifier()
            {
                DragMode = AxisDragModes.Pan,
                ReceiveHandledEvents = true,
                IsEnabled = false,
            };
            ChartModifier.ChildModifiers.Add(xAxisDragModifier);

            // Rubber's Band
            rubberBandXyZoomModifier.MouseUp += new MouseButtonEventHandler(RubberBandXyZoomModifier_MouseUp);
            ChartModifier.ChildModifiers.Add(rubberBandXyZoomModifier);

            EnableDisableZoom(false);

            XAxis.VisibleRangeChanged += new EventHandler<VisibleRangeChangedEventArgs>(VisibleRangeChangedEvent);
        }
        /// <summary>
        /// Empties only the source list; axes, series and mappings stay until ShowWaveforms or
        /// ClearData.
        /// </summary>
        public void ClearWaveforms()
        {
            fftwaveforms.Clear();
        }
        /// <summary>
        /// Resets everything built from the spectra, and sets axisCount back to -1 so the next axis
        /// is AxisId0. Series are removed one at a time, each removal raising its own change
        /// notification instead of a single reset.
        /// </summary>
        public void ClearData()
        {
            fftwaveforms.Clear();

            axisCount = -1;

            if (yAxes != null)
                YAxes.Clear();
            while (renderableSeries != null && renderableSeries.Count >= 1)
            {
                var renseries = renderableSeries[0];
                renderableSeries.Remove(renseries);
            }

            fftwaveformMapping.Clear();
            fftwaveformDataBlockMapping.Clear();
            yAxisMapping.Clear();

        }

        /// <summary>
        /// Add Waveform to List and Allocate Datablock for PlotterData
        /// </summary>
        /// <param name="waveform"></param>
        /// <returns></returns>
        public SpectrumForm AddWaveform(Waveform waveform)
        {
            // Only a waveform with a TraceId and a hertz X unit becomes a spectrum; any other
            // input adds nothing and returns null.
            SpectrumForm spectrumFormOut = null;

            // Fill in Plotter data
            if (waveform.TraceId != null)
            {             

                if (waveform.XUnit == (int)SelmetraUnitID.HERTZ)
                {

                    // Do calculations
                    // make spectrumform

                    SpectrumForm spectrumForm = new SpectrumForm();
                    double[] returnValues;
                    long returnSize=0;

                    // scaling factor to calculate values of Yaxis in dBm positive value
                    // Factor(dBm) = 10 ^ (Ratio at ref level + 10 - Factor(dB))/20
                    // ScalingFactor = Factor(dBm)/Factor(dB)

                    double scalingFactor;
                    // The factor is 10 to the power ceil(YScale/20) + 1. For example, YScale 30
                    // gives ceil(1.5)=2 and so 1000, and YScale -50 gives ceil(-2.5)=-2 and so
                    // 0.1.
                    double power = Math.Ceiling((double)(waveform.YScale.Value / 20.0));
                    scalingFactor = Math.Pow(10.0, (power + 1.0));

                    // Fills returnValues and returnSize from the waveform, passing its overload,
                    // underload and invalid flags and the factor.
                    WaveformData.GetYValuesForFFT(waveform, out returnValues, out returnSize, waveform.OverLoad.Value, waveform.UnderLoad.Value, waveform.Invalid.Value, scalingFactor);
                    double sampleRate = 1.0 / waveform.XResolution.Value;

                    // Sample count times XResolution, passed to InitFromValues as its second
                    // argument; for example, 1024 samples at 0.5 gives 512.
                    double xAt0 = returnSize * waveform.XResolution.Value;

                    spectrumForm.InitFromValues(returnValues, xAt0, waveform.YUnit.Value, scalingFactor, waveform.YResolution.Value, waveform.YDivisions.Value);
                    fftwaveforms.Add(new SciSpectrumFormItem(waveform, spectrumForm));
                    
                    // A Y division count of 0 on the spectrum falls back to the waveform's own
                    // count.
                    SetupAnnotations(spectrumForm.XDivisions, ((spectrumForm.YDivisions == 0) ? waveform.YDivisions.Value : spectrumForm.YDivisions));
                    spectrumFormOut = spectrumForm;
                }

             
            }
            return spectrumFormOut;
        }


        /// <summary>
        /// Rescale:
        ///  Fit data to axi
        /// </summary>
        public void Rescale()
        {
            // Returns the X axis to the default window built by SetXAxisRange.
            SetXAxisRange();

            int count = RenderableSeries.Count;

            for (int i = 0; i < count; i++)
            {
                double scale = fftwaveformMapping[i].FFTForm.YScale;
                double range = scale * numberOfYDivisions;
                double offset = 0.0;

                // calcscaling factor
                double scalingfactor = CalculateScalingFactor(scale);
                offset *= scalingfactor;

            }
        }

        #endregion // Interface Methods

        /// <summary>
        /// Enable Disable Zoom
        /// </summary>
        /// <param name="enable"></param>
        public void EnableDisableZoom(bool enable)
        {
            // Set before Rescale so that the range change Rescale causes is not counted as a zoom
            // by VisibleRangeChangedEvent.
            zoomMode = enable;

            rubberBandXyZoomModifier.ReceiveHandledEvents = enable;
            rubberBandXyZoomModifier.IsEnabled = enable;

            // if not zooming then reset the axes
            if (!enable)
            {
                // Turning zoom off resets the X window and clears Zoomed.
                Rescale();
                Zoomed = false;
            }
        }


        /// <summary>
        /// Rebuilds the chart from FFTWaveforms. Axes, Y pan modifiers, series and mappings are
        /// cleared first, because the mappings use Dictionary.Add keyed by series index. With no
        /// spectra the chart is left empty. Otherwise it sets the X range, adds one axis and series
        /// per spectrum, sets the Y ranges, then hides axis decorations and X labels.
        /// </summary>
        public void ShowWaveforms()
        {
            // Must be happening on the calling thread to ensure correct transfer of data

            axisCount = -1;
            YAxes.Clear();
            // ToList copies the matches first, so the modifier collection is not changed while it
            // is being enumerated.
            foreach (var dragModifier in ChartModifier.ChildModifiers.OfType<YAxisDragModifier>().ToList())
                ChartModifier.ChildModifiers.Remove(dragModifier);
            renderableSeries.Clear();

            fftwaveformMapping.Clear();
            fftwaveformDataBlockMapping.Clear();

            yAxisMapping.Clear();
            if (fftwaveforms.Count == 0)
                return;

            SetXAxisRange();
            foreach (SciSpectrumFormItem item in fftwaveforms)
            {
                AddYAxis(item);

            }
            CalculateYOffset();
            // The axes keep their layout; only borders, labels and ticks are hidden until
            // ShowHideAllAxis(Visible) is called.
            ShowHideAllAxis(Visibility.Collapsed);
            XAxis.DrawLabels = false;
        }

        /// <summary>
        /// For each series, finds its Y axis by id. Visible turns on labels, ticks and a border on
        /// the plot-facing side (the right edge for a left axis, the left edge for a right axis);
        /// any other value removes them. The axes' own Visibility property is never changed here.
        /// </summary>
        public void ShowHideAllAxis(Visibility visibility)
        {
            Thickness thick;

            thick = new Thickness();
            if (RenderableSeries != null)
            {
                for (int i = 0; i < RenderableSeries.Count; ++i)
                {
                    IRenderableSeries item = RenderableSeries.ElementAt(i);
                    IAxis yAxis = YAxes.GetAxisById(item.YAxisId);
                    if (yAxis != null)
                    {
                        thick = new Thickness(0, 0, 1, 0);
                        if (yAxis.AxisAlignment == AxisAlignment.Right)
                        {
                            thick = new Thickness(1, 0, 0, 0);
                        }
                        if (visibility == Visibility.Visible)
                        {
                            ((AxisBase)yAxis).BorderThickness = thick;
                            ((AxisBase)yAxis).DrawLabels = true;
                            yAxis.DrawMajorTicks = true;
                            yAxis.DrawMinorTicks = true;
                        }
                        else
                        {
                            ((AxisBase)yAxis).BorderThickness = new Thickness(0);
                            ((AxisBase)yAxis).DrawLabels = false;
                            yAxis.DrawMajorTicks = false;
                            yAxis.DrawMinorTicks = false;
                        }

                    }
                }
            }
        }
    }
}
