/*
 * Runs the data-log chart screen, which can log either readings or waveforms. In reading mode the
 * user picks up to four readings from the measurement info. Logging starts, and each incoming
 * value map adds one point to every chosen channel. Each channel has its own Y axis, which
 * rescales as values arrive, and its own FIFO line series; the X axis scrolls a fixed time window.
 * UpdateMeasurementInfo must run before ConfigurationOk or CreateWaveforms, because both index the
 * stored ReadingList by channel slot. ConfigurationOk fills parameters, selectedUnits and
 * selectedResolution in slot order. ShowChannels then builds YAxes, RenderableSeries,
 * seriesCollection, yAxesScales and anyNonZeroNaNData to match, and SetDataValues relies on all of
 * these sharing one index. In waveform mode the chart instead shows a logged snapshot's waveforms
 * through the sciChart helper.
 */
namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    using AppSettings;
    using BuildingBlocks;
    using BuildingBlocks.Collections;
    using Common;
    using Components;
    using DatabaseControl;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Ioc;
    using Logger;
    using SciChart.Charting.ChartModifiers;
    using SciChart.Charting.Model;
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Numerics.TickProviders;
    using SciChart.Charting.Visuals.Annotations;
    using SciChart.Charting.Visuals.Axes;
    using SciChart.Charting.Visuals.Axes.LabelProviders;
    using SciChart.Charting.Visuals.RenderableSeries;
    using SciChart.Core.Extensions;
    using SciChart.Data.Model;
    using SciChart.Drawing.HighQualityRasterizer;
    using SciChart.Drawing.HighSpeedRasterizer;
    using SubsystemControl.Classes;
    using SubsystemControl.Defines;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;
    using SerieInfo = Selmetra.TORRAFEN.SubsystemControl.Classes.SerieInfo;

    public class DataLogViewModel : ViewModel
    {
        #region Member Constants

        /// <summary>
        /// Number of channel slots; the per-channel arrays are sized by it, and the Channel0 to
        /// Channel3 properties hard-code its four indices.
        /// </summary>
        private const int NrOfChannels = 4;
        /// <summary>
        /// Passed unchanged to both StartDataLogging and StartWaveformLogging on
        /// UserInterfaceControl.
        /// </summary>
        private const int IntervalTime = 2000; // defines interval time of logging data in milliseconds: 2000ms = 2s => 720 points fit into 1440 seconds

        /// <summary>
        /// Initial X range of CreateDefaultXAxis and the span ComputeXAxisRange keeps until time
        /// passes it; 360 / 30 gives the 12 default X divisions.
        /// </summary>
        private const double WindowSize = 360;          // visible time window in seconds
        /// <summary>
        /// Amount the X window moves per step, and also the fixed major tick spacing of the X axis,
        /// matching its "30s/div" title.
        /// </summary>
        private const double ShiftSize = 30;            // shift 30 seconds
        #endregion

        private readonly ILogger log = Log.ForContext<DataLogViewModel>();

        /// <summary>
        /// FIFO capacity of each channel's data series; once 720 points are held, the oldest point
        /// is dropped for each new one. At one point per 2 s that is 1440 s, four times the visible
        /// window.
        /// </summary>
        private int fifoSize = 720;

        /// <summary>
        /// Helper that draws logged waveforms and builds axis titles; ShowLog*View and SetWaveform
        /// clear it before use.
        /// </summary>
        private readonly SciChart sciChart = new SciChart(enableScrollbars: false, staticXScale: false);
        /// <summary>
        /// Holds the "Initializing" text added by AddTextAnnotation; SetDataValues and
        /// CancelLogging expect that text to be the last entry.
        /// </summary>
        private AnnotationCollection annotations = new AnnotationCollection();

        private Visibility dataLogVisibility = Visibility.Hidden;
        private Visibility configurationVisibility;
        private Visibility setupButtonVisibility;

        private bool setupEnabled = true;
        private bool startEnabled;
        private bool stopEnabled;
        /// <summary>
        /// True from start until StopLogging; ShowLogReadingsView returns early while it is set, so
        /// channel labels and measurement requests are left alone during a run.
        /// </summary>
        private bool isRunning;
        private bool configurationOkEnabled;
        /// <summary>
        /// Set to true by EnableChannel when any reading is active; UpdateMeasurementInfo resets it
        /// first.
        /// </summary>
        private bool channelsEnabled;
        private bool typeEnabled = true;
        private bool configurationCancelEnabled = true;

        /// <summary>
        /// Both division counts are overwritten by SetupInitialChart from the connected device, or
        /// set to 12 x 8 when there is none.
        /// </summary>
        private int numberOfYDivisions = 8;
        private int numberOfXDivisions = 12;

        // resources
        private NumericAxis xAxis;
        /// <summary>
        /// Axes, series and modifiers are bound by the view, so they are replaced through the
        /// properties to raise change notifications.
        /// </summary>
        private AxisCollection yAxes;
        private ObservableCollection<IRenderableSeries> renderableSeries;
        private ModifierGroup chartModifier;

        /// <summary>
        /// When false, checking a channel also checks the one below it (3 implies 2, 2 implies 1, 1
        /// implies 0).
        /// </summary>
        private bool standaloneChannels;

        /// <summary>
        /// These arrays are indexed by channel slot 0..3, not by position in parameters.
        /// </summary>
        private readonly string[] channelContent = new string[NrOfChannels];
        private readonly bool[] channelChecked = new bool[NrOfChannels];
        private readonly bool[] channelEnabled = new bool[NrOfChannels];
        private readonly Color[] channelColors = new Color[NrOfChannels];
        /// <summary>
        /// Index of the checkbox setter that ran last; DataLoggingEnabled stores 10 here, which is
        /// not a channel index.
        /// </summary>
        private int lastChannelChecked = -1;

        /// <summary>
        /// Filled by ConfigurationOk with one entry per checked slot in slot order, so index k
        /// matches parameters[k], YAxes[k] and RenderableSeries[k].
        /// </summary>
        private readonly ObservableCollection<SelmetraUnitId> selectedUnits = new ObservableCollection<SelmetraUnitId>();
        private readonly ObservableCollection<float> selectedResolution = new ObservableCollection<float>();
        /// <summary>
        /// Built by SetChannelInfo from parameters and consumed by ShowChannels to create one Y
        /// axis and series each.
        /// </summary>
        private ObservableCollection<LogChannelInfo> allChannels;
        /// <summary>
        /// Reading ids sent to StartDataLogging; its length is the number of checked channels, and
        /// SetDataValues loops over exactly this many axes.
        /// </summary>
        private SelmetraReadingID[] parameters;
        private readonly Brush defaultBrush = Brushes.Black;
        private readonly Brush defaultBackgroundBrush = new SolidColorBrush(Color.FromRgb(249, 249, 249));

        /// <summary>
        /// True selects reading logging, false waveform logging; PrepareLogging and StopLogging
        /// branch on it.
        /// </summary>
        private bool dataChecked;
        /// <summary>
        /// Set true by StartDataLoggingNow; the first SetDataValues call uses it to drop the
        /// placeholder text, enable Stop and reset per-axis scaling.
        /// </summary>
        private bool firstDataPacket = true;

        private readonly ObservableCollection<bool> anyNonZeroNaNData = new ObservableCollection<bool>();        // to store if signal has at least 1 non zero value, to store that signal is not off/nonexistent
        private readonly ObservableCollection<double> yAxesScales = new ObservableCollection<double>();         // to store number of units per div
        private readonly ObservableCollection<SerieInfo> seriesCollection = new ObservableCollection<SerieInfo>();           // to store specific DataSerie v, a values
        /// <summary>
        /// Stored by UpdateMeasurementInfo; stays null until then, so ConfigurationOk and
        /// CreateWaveforms depend on that call having happened.
        /// </summary>
        private SelmetraMeasurementInfo measurementInfo;

        /// <summary>
        /// Restarted when reading logging is prepared; its elapsed time is reported to Tracker when
        /// logging stops.
        /// </summary>
        private Stopwatch logReadingStopwatch = new Stopwatch();

        /// <summary>
        ///   Reset x and y axis, reset existing
        /// </summary>
        private void ResetNewScaling()
        {
            // Drops all per-axis scaling objects; AddYAxisScaling must then run once per Y axis
            // before SetDataValues indexes seriesCollection.
            seriesCollection.Clear();
        }

        /// <summary>
        ///   For every YAxis of graph add a new value, not static anymore with one serie added
        /// </summary>
        private void AddYAxisScaling()
        {
            // One SerieInfo per Y axis, seeded with the Y division count in effect when the axis
            // is added.
            seriesCollection.Add(new SerieInfo(numberOfYDivisions));
        }

        /// <summary>
        ///   Resets the scaling of the serie at the given index
        /// </summary>
        /// <param name="index"></param>
        private void ResetSeriesScaling(int index)
        {
            // Indices beyond either list are ignored: after SetupInitialChart alone,
            // anyNonZeroNaNData has one entry while seriesCollection can be empty, so index 0 does
            // nothing.
            if (index < seriesCollection.Count && index < YAxes.Count) // check according to the number of distinct y axis
            {
                seriesCollection[index].Reset(numberOfYDivisions);
            }
        }

        /// <summary>
        /// Start is bound to PrepareLogging, not to StartDataLogging; setting DataLoggingEnabled
        /// runs CheckNrOfChannelsSelected, which with nothing checked disables OK and Start.
        /// </summary>
        public DataLogViewModel()
        {
            ConfigurationOKCommand = new RelayCommand(ConfigurationOk);
            ConfigurationCancelCommand = new RelayCommand(ConfigurationCancel);
            SetupCommand = new RelayCommand(Setup);
            StartCommand = new RelayCommand(PrepareLogging);
            StopCommand = new RelayCommand(StopLogging);

            DataLoggingEnabled = false;
            WaveformLoggingEnabled = false;
        }

        public RelayCommand ConfigurationOKCommand { get; }
        public RelayCommand ConfigurationCancelCommand { get; }
        public RelayCommand SetupCommand { get; }
        public RelayCommand StartCommand { get; }
        public RelayCommand StopCommand { get; }

        /// <summary>
        /// Pass-through of registry switches so the chart surface can bind its rendering options.
        /// </summary>
        public bool EnableDirectX => AppSettings.AppRegistryEntries.IsDirectXEnabled;
        public bool EnableDowngradeException => AppSettings.AppRegistryEntries.IsRenderEngineDowngradeExceptionEnabled;
        public bool EnableImpossibleMode => AppSettings.AppRegistryEntries.IsImpossibleModeEnabled;

        // Default rendering type is quality and high speed
        public Type FallbackEngine
        {
            get
            {
                // The registry flag picks the high-quality surface; otherwise the high-speed one
                // is used.
                if (AppSettings.AppRegistryEntries.HighQualityFallbackEngine)
                {
                    return typeof(HighQualityRenderSurface);
                }

                return typeof(HighSpeedRenderSurface);
            }
        }

        public AnnotationCollection Annotations
        {
            get => annotations;

            set
            {
                annotations = value;
                RaisePropertyChanged("Annotations");
            }
        }

        public Visibility DataLogVisibility
        {
            get => dataLogVisibility;

            set
            {
                dataLogVisibility = value;
                RaisePropertyChanged("DataLogVisibility");
            }
        }

        public Visibility ConfigurationVisibility
        {
            get => configurationVisibility;

            set
            {
                configurationVisibility = value;
                RaisePropertyChanged("ConfigurationVisibility");
            }
        }

        public Visibility SetupButtonVisibility
        {
            get => setupButtonVisibility;

            set
            {
                setupButtonVisibility = value;
                RaisePropertyChanged("SetupButtonVisibility");
            }
        }

        public bool SetupEnabled
        {
            get => setupEnabled;

            set
            {
                setupEnabled = value;
                RaisePropertyChanged("SetupEnabled");
            }
        }

        public bool StartEnabled
        {
            get => startEnabled;

            set
            {
                startEnabled = value;
                RaisePropertyChanged("StartEnabled");
            }
        }

        public bool StopEnabled
        {
            get => stopEnabled;

            set
            {
                stopEnabled = value;
                RaisePropertyChanged("StopEnabled");
            }
        }

        public bool TypeEnabled
        {
            get => typeEnabled;

            set
            {
                typeEnabled = value;
                RaisePropertyChanged("TypeEnabled");
            }
        }

        public bool ConfigurationOKEnabled
        {
            get => configurationOkEnabled;

            set
            {
                configurationOkEnabled = value;
                RaisePropertyChanged("ConfigurationOKEnabled");
            }
        }

        public bool ConfigurationCancelEnabled
        {
            get => configurationCancelEnabled;

            set
            {
                configurationCancelEnabled = value;
                RaisePropertyChanged("ConfigurationCancelEnabled");
            }
        }

        /// <summary>
        /// Setter raises no change notification; SetupInitialChart also overwrites the field
        /// directly.
        /// </summary>
        public int NumXDivisions
        {
            get => numberOfXDivisions;

            set
            {
                numberOfXDivisions = value;
            }
        }

        public int NumYDivisions
        {
            get => numberOfYDivisions;

            set
            {
                numberOfYDivisions = value;
            }
        }

        public NumericAxis XAxis
        {
            get => xAxis;

            set
            {
                xAxis = value;
                RaisePropertyChanged("XAxis");
            }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get => renderableSeries;

            set
            {
                renderableSeries = value;
                RaisePropertyChanged("RenderableSeries");
            }
        }

        public AxisCollection YAxes
        {
            get => yAxes;

            set
            {
                yAxes = value;
                RaisePropertyChanged("YAxes");
            }
        }

        public ModifierGroup ChartModifier
        {
            get => chartModifier;

            set
            {
                chartModifier = value;
                RaisePropertyChanged("ChartModifier");
            }
        }

        public string Channel0Content
        {
            get => channelContent[0];
            set
            {
                channelContent[0] = value;
                RaisePropertyChanged("Channel0Content");
            }
        }

        public string Channel1Content
        {
            get => channelContent[1];
            set
            {
                channelContent[1] = value;
                RaisePropertyChanged("Channel1Content");
            }
        }

        public string Channel2Content
        {
            get => channelContent[2];
            set
            {
                channelContent[2] = value;
                RaisePropertyChanged("Channel2Content");
            }
        }

        public string Channel3Content
        {
            get => channelContent[3];
            set
            {
                channelContent[3] = value;
                RaisePropertyChanged("Channel3Content");
            }
        }

        /// <summary>
        /// Derived from the four enabled flags; their setters do not notify for it, so
        /// UpdateMeasurementInfo raises "AnyChannelEnabled" itself.
        /// </summary>
        public bool AnyChannelEnabled
        {
            get
            {
                return Channel0Enabled || Channel1Enabled || Channel2Enabled || Channel3Enabled;
            }
        }

        public bool Channel0Enabled
        {
            get => channelEnabled[0];
            set
            {
                channelEnabled[0] = value;
                RaisePropertyChanged("Channel0Enabled");
            }
        }

        public bool Channel1Enabled
        {
            get => channelEnabled[1];
            set
            {
                channelEnabled[1] = value;
                RaisePropertyChanged("Channel1Enabled");
            }
        }

        public bool Channel2Enabled
        {
            get => channelEnabled[2];
            set
            {
                channelEnabled[2] = value;
                RaisePropertyChanged("Channel2Enabled");
            }
        }

        public bool Channel3Enabled
        {
            get => channelEnabled[3];
            set
            {
                channelEnabled[3] = value;
                RaisePropertyChanged("Channel3Enabled");
            }
        }

        /// <summary>
        /// The setter does not notify; UpdateMeasurementInfo writes the field directly from the
        /// measurement info.
        /// </summary>
        public bool StandaloneChannels
        {
            get => standaloneChannels;
            set
            {
                standaloneChannels = value;
            }
        }

        /// <summary>
        /// Lowest slot, so no other channel is forced on; every checkbox setter ends by
        /// re-evaluating OK and Start.
        /// </summary>
        public bool Channel0Checked
        {
            get => channelChecked[0];

            set
            {
                channelChecked[0] = value;

                RaisePropertyChanged("Channel0Checked");

                lastChannelChecked = 0;
                CheckNrOfChannelsSelected();
            }
        }

        public bool Channel1Checked
        {
            get => channelChecked[1];

            set
            {
                channelChecked[1] = value;

                // Only checking cascades downward; unchecking channel 1 leaves channel 0 as it is.
                // lastChannelChecked ends as 1 because it is written after the nested setter runs.
                if (value)
                {
                    if (!standaloneChannels)
                    {
                        // channel0 should always be checked
                        if (!channelChecked[0])
                        {
                            Channel0Checked = true;
                        }
                    }
                }

                RaisePropertyChanged("Channel1Checked");

                lastChannelChecked = 1;
                CheckNrOfChannelsSelected();
            }
        }

        public bool Channel2Checked
        {
            get => channelChecked[2];

            set
            {
                channelChecked[2] = value;

                // Cascades through the other setters: checking 2 with nothing checked sets 1,
                // whose setter sets 0, so three channels end up checked.
                if (value)
                {
                    if (!standaloneChannels)
                    {
                        // channel1 should be checked
                        if (!channelChecked[1])
                        {
                            Channel1Checked = true;
                        }
                    }
                }

                RaisePropertyChanged("Channel2Checked");

                lastChannelChecked = 2;
                CheckNrOfChannelsSelected();
            }
        }

        public bool Channel3Checked
        {
            get => channelChecked[3];

            set
            {
                channelChecked[3] = value;

                // Checking 3 with nothing checked walks 3 → 2 → 1 → 0, so all four are checked and
                // each raises its own notification.
                if (value)
                {
                    if (!standaloneChannels)
                    {
                        // channel2 should be checked
                        if (!channelChecked[2])
                        {
                            Channel2Checked = true;
                        }
                    }
                }

                RaisePropertyChanged("Channel3Checked");

                lastChannelChecked = 3;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// Switches between reading and waveform mode; any change re-evaluates whether OK and Start
        /// are enabled.
        /// </summary>
        public bool DataLoggingEnabled
        {
            get => dataChecked;

            set
            {
                dataChecked = value;

                lastChannelChecked = 10;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// Set alongside DataLoggingEnabled by the two Show methods; no branch in this class reads
        /// it.
        /// </summary>
        public bool WaveformLoggingEnabled { get; set; }

        public void ShowLogReadingsView()
        {
            // Starts from an empty chart with only the default axes; RenderableSeries is nulled
            // because SetupInitialChart creates no series, and series only return through
            // PrepareLogging.
            sciChart.Clear();
            RenderableSeries = null;
            ResetNewScaling();
            SetupInitialChart();

            DataLogVisibility = Visibility.Visible;
            ConfigurationVisibility = Visibility.Visible;
            SetupButtonVisibility = Visibility.Visible;

            // Setup stays disabled because the configuration panel is already visible.
            SetupEnabled = false;

            DataLoggingEnabled = true;
            WaveformLoggingEnabled = false;

            // During a run the chart is rebuilt, but labels and the measurement request are
            // skipped.
            if (isRunning)
            {
                return;
            }

            ViewModelLocator.UserInterfaceControl.CheckDataLogfile(); // set data logfile if any

            // Simulation uses two fixed labels and needs no measurement info; slots 2 and 3 keep
            // their earlier state.
            if (ViewModelLocator.UserInterfaceControl.SimulateData)
            {
                Channel0Content = "TrueRms";
                Channel0Enabled = true;

                Channel1Content = "Mean";
                Channel1Enabled = true;

                TypeEnabled = false;
            }
            else
            {
                // Placeholder labels until UpdateMeasurementInfo replaces them; only slot 0 stays
                // clickable meanwhile.
                string initializing = ViewModelLocator.TranslationControl.Translate("Initializing");
                Channel0Content = initializing;
                Channel0Enabled = true;

                Channel1Content = initializing;
                Channel1Enabled = false;

                Channel2Content = initializing;
                Channel2Enabled = false;

                Channel3Content = initializing;
                Channel3Enabled = false;

                ViewModelLocator.UserInterfaceControl.GetMeasurementInfo();
            }
        }

        public void ShowLogWaveformsView()
        {
            // Unlike the readings view, RenderableSeries is kept; the configuration panel and
            // Setup are hidden and Start is offered at once.
            sciChart.Clear();
            SetupInitialChart();

            DataLogVisibility = Visibility.Visible;
            ConfigurationVisibility = Visibility.Collapsed;
            SetupButtonVisibility = Visibility.Collapsed;

            DataLoggingEnabled = false;
            WaveformLoggingEnabled = true;

            SetupEnabled = false;

            StartEnabled = true;
            StopEnabled = false;
        }

        /// <summary>
        ///   read measurement data from Service and set channel buttons
        /// </summary>
        /// <param name="measurementInfo"></param>
        public void UpdateMeasurementInfo(SelmetraMeasurementInfo measurementInfo)
        {
            // Without a reading list nothing changes, so labels from ShowLogReadingsView remain.
            if (measurementInfo?.ReadingList == null)
            {
                return;
            }

            // The reading dump is built only when verbose logging is on, to avoid string work
            // otherwise.
            if (log.IsEnabled(LogEventLevel.Verbose))
            {
                int nrOfReadings = measurementInfo.ReadingList.Count;
                string strReadingList = "";
                int i = 1;
                foreach (MeasurementReadingType reading in measurementInfo.ReadingList)
                {
                    strReadingList += $"\n{i++}:\t Active:         {reading.Active}," +
                                        $"\n\t Id:             {reading.Id}," +
                                        $"\n\t SourceChannel:  {reading.SourceChannel}," +
                                        $"\n\t Characteristic: {reading.Characteristic}," +
                                        $"\n\t Presentation:   {reading.Presentation}," +
                                        $"\n\t Unit:           {reading.Unit}";
                }

                log.Verbose($"MeasurementInfo.Count = {nrOfReadings}{strReadingList}\n in {nameof(UpdateMeasurementInfo)}()");
            }

            this.measurementInfo = measurementInfo;
            // Read before the channel setters below, because checking channel 1 consults this
            // flag.
            standaloneChannels = measurementInfo.StandaloneChannels;

            Channel0Content = CreateChannelName(measurementInfo, 0);
            Channel1Content = CreateChannelName(measurementInfo, 1);
            Channel2Content = CreateChannelName(measurementInfo, 2);
            Channel3Content = CreateChannelName(measurementInfo, 3);

            // Colors
            List<Color> usedColors = new List<Color>();

            // we have exactly NrOfReadings colors to choose, and color should be different from another
            for (int i = 0; i < NrOfChannels; i++)
            {
                if (i < measurementInfo.ReadingList.Count)
                {
                    var newColor = SciColors.GetNextTrendColor(usedColors);
                    channelColors[i] = newColor;
                    usedColors.Add(newColor);
                }
            }

            // Checked
            channelsEnabled = false;

            // Slots 0 and 1 are enabled and then checked when active; slots 2 and 3 are only
            // enabled and start unchecked. EnableChannel also unchecks inactive slots.
            Channel0Enabled = EnableChannel(measurementInfo, 0);
            Channel1Enabled = EnableChannel(measurementInfo, 1);
            Channel0Checked = Channel0Enabled;
            Channel1Checked = Channel1Enabled;

            Channel2Enabled = EnableChannel(measurementInfo, 2);
            Channel3Enabled = EnableChannel(measurementInfo, 3);
            // CheckNrOfChannelsSelected runs after this and sets ConfigurationOKEnabled from the
            // checked count, so that is the value OK ends with.
            ConfigurationOKEnabled = channelsEnabled;

            RaisePropertyChanged("AnyChannelEnabled");
            CheckNrOfChannelsSelected();
        }

        public void SetDataValues(IValueMap<SelmetraReadingID, double> valueMap)
        {
            // The value map arrives off the UI thread, so all chart updates run inside the UI
            // thread invoke.
            IUIThread uiThread = SimpleIoc.Default.GetInstance<IUIThread>();
            uiThread.Invoke(() =>
                        {
                            try
                            {
                                if (firstDataPacket) // delete annotation text
                                {
                                    // Removes the last annotation, the "Initializing" text that
                                    // PrepareLogging added, then clears each axis's signal flag
                                    // and scaling so the run starts fresh.
                                    Annotations.RemoveAt(Annotations.Count - 1);
                                    StopEnabled = true;
                                    firstDataPacket = false;

                                    for (int jj = 0; jj < anyNonZeroNaNData.Count; jj++)
                                    {
                                        anyNonZeroNaNData[jj] = false; // intial state of series is not available/off => no signal
                                        ResetSeriesScaling(jj);
                                    }
                                }

                                valueMap.TryGetValue(SelmetraReadingID.READING_TIME, out var t);

                                // Index i walks parameters, YAxes, seriesCollection,
                                // RenderableSeries, selectedUnits and yAxesScales together, so all
                                // must come from the same ShowChannels build.
                                for (int i = 0; i < parameters.Length; i++)
                                {
                                    IAxis curYAxis = YAxes[i];
                                    var serie = seriesCollection[i];                       // scaling for specific Y axis
                                    IDataSeries<double, double> dataSeriesValue = (IDataSeries<double, double>)RenderableSeries[i].DataSeries;

                                    valueMap.TryGetValue(parameters[i], out var value);

                                    // Magnitudes of 9.9e37 or more are treated as no value and
                                    // stored as NaN instead of being plotted.
                                    if (value >= 9.9e+37)
                                    {
                                        value = double.NaN;
                                    }
                                    else if (value <= -9.9e+37)
                                    {
                                        value = double.NaN;
                                    }

                                    // double.Epsilon is the smallest positive double, so only an
                                    // exact zero or NaN counts as no signal.
                                    var nonZeroNonNaNSignal = (Math.Abs(value) > double.Epsilon) && !double.IsNaN(value);
                                    dataSeriesValue.Append(t, value);

                                    if (!nonZeroNonNaNSignal)
                                    {
                                        // The first point of a series that carries no signal still
                                        // gets a title, drawn from the current scale in
                                        // yAxesScales (1 until a real value rescales it).
                                        if (!anyNonZeroNaNData[i]) // set YAxis title on the first value when it carries no signal
                                        {
                                            if (dataSeriesValue.Count == 1)
                                            {
                                                curYAxis.AxisTitle = sciChart.DrawAxisTitle2020(SelmetraUnit.For(selectedUnits[i]), yAxesScales[i]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Recalculate reports a change of scaling; only then are
                                        // range, ticks, labels and the "number/div" title rebuilt.
                                        // For example, a range of 8 over 8 divisions gives 1 per
                                        // division, rounded up to a bookmark value.
                                        if (serie.Recalculate(value))
                                        {
                                            yAxesScales[i] = serie.OneDivSize;

                                            var unit = SelmetraUnit.For(selectedUnits[i]);
                                            YScale yScale = YScale.FromDivSize(serie.VisibleRange.Diff / numberOfYDivisions, unit.Id, YScaleBookmarkMode.RoundUp);

                                            curYAxis.VisibleRange = serie.VisibleRange;
                                            curYAxis.AxisTitle = $"{yScale.Number}/div";
                                            curYAxis.TickProvider = CustomTickProvider.MajorDelta(serie.OneDivSize);
                                            curYAxis.LabelProvider = new CustomLabelFormatter(unit, yScale.Number.Prefix);
                                        }
                                    }
                                }

                                // The X window moves only when time passes its right edge;
                                // otherwise the range stays fixed.
                                double xWindowSize = (double)XAxis.VisibleRange.Max;
                                if (t > xWindowSize)
                                {
                                    XAxis.VisibleRange = ComputeXAxisRange(t);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while adding points goes to HandleError, so it does
                                // not escape the UI thread invoke.
                                ViewModelLocator.UserInterfaceControl.HandleError("Unable to set data values, an exception was caught", ex);
                            }
                        });
        }

        public void SetChannelInfo()
        {
            // Fill-up allChannels from Setup Logging dialog with default values:
            // * Initial values = 1
            allChannels = new ObservableCollection<LogChannelInfo>();

            // ChannelNr is the position in parameters (0..n-1), not the slot number; YScale starts
            // at 1 and the resolution comes from the matching selectedResolution entry.
            for (int i = 0; i < parameters.Length; i++)
            {
                LogChannelInfo channelInfo = new LogChannelInfo
                {
                    ChannelNr = i,
                    YScale = 1,
                    YResolution = selectedResolution[i]
                };
                allChannels.Add(channelInfo);
            }
        }

        public void CreateWaveforms(Snapshot parentSnapshot)
        {
            // Writes one Waveform record under the snapshot for each checked slot, taking unit,
            // resolution and source channel from that slot's reading.
            for (int i = 0; i < NrOfChannels; i++)
            {
                if (channelChecked[i])
                {
                    var reading = measurementInfo.ReadingList[i];

#pragma warning disable S1854
                    // X is time in seconds with step and resolution 1; scales and zero offsets are
                    // left null, and the grid follows the current division counts.
                    Waveform waveform = new Waveform
                    {
                        SnapshotId = parentSnapshot.SnapshotId,
                        TraceType = (short)TraceChartID.MAIN,
                        TimeStamp = DateTime.Now,

                        TraceResult = (short)TraceResultID.VALID,
                        MiscSetup = (short)TraceMiscSetupID.NORMAL,

                        OverLoad = (int)SelmetraValues.ValueOutOfRange,
                        UnderLoad = (int)SelmetraValues.ValueUnderRange,
                        Invalid = (int)SelmetraValues.ValueInvalid,

                        XUnit = (short)SelmetraUnitId.Second,
                        YUnit = (short)reading.Unit,

                        // grid settings for waveform
                        XDivisions = numberOfXDivisions,
                        YDivisions = numberOfYDivisions,

                        XScale = null,
                        YScale = null,

                        XStep = 1,
                        YStep = 1,

                        XZero = null,
                        YZero = null,

                        XResolution = 1,
                        YResolution = reading.Resolution,

                        Xat0 = 0,
                        Yat0 = 0
                    };
#pragma warning restore S1854

                    waveform.SetChannel(reading.SourceChannel);

                    ViewModelLocator.DataStorage.AddWaveform(waveform);
                }
            }
        }

        public void StartDataLogging()
        {
            // Runs the start on the dispatcher and reports failures; with no dispatcher nothing is
            // started.
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    StartDataLoggingNow();
                                }
                                catch (Exception ex)
                                {
                                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to start data logging, an exception was caught", ex);
                                }
                            });
            }
        }

        public void StartDataLoggingNow()
        {
            // Reset before starting so the first packet of this run clears the placeholder and
            // enables Stop.
            firstDataPacket = true;
            ViewModelLocator.UserInterfaceControl.StartDataLogging(IntervalTime, parameters);
            isRunning = true;
        }

        public void StartWaveformLogging()
        {
            // Waveform mode sends no parameter list, only the interval.
            ViewModelLocator.UserInterfaceControl.StartWaveformLogging(IntervalTime);
            isRunning = true;
        }

        /// <summary>
        /// Shows the waveforms of the snapshot just logged in place of the chart's contents; Stop
        /// is enabled once the first one is there.
        /// </summary>
        public void SetWaveform(Snapshot snapshot)
        {
            // Every waveform is aligned to the left side; after drawing, the bound axes and series
            // are switched to the ones the helper built.
            var slimSnapshot = new SlimSnapshot(snapshot);
            sciChart.Clear();
            if (slimSnapshot.HasWaveforms)
            {
                sciChart.SetWaveforms(slimSnapshot.Waveforms.Select(b => new AlignedWaveform(slimSnapshot, b, Side.Left)).ToArray());
            }

            XAxis = sciChart.XAxis;
            YAxes = sciChart.YAxes;
            RenderableSeries = sciChart.RenderableSeries;
            ChartModifier = sciChart.ChartModifier;
            StopEnabled = true;
        }

        public void CancelLogging()
        {
            if (Application.Current.Dispatcher != null)
            {
                // Stops through the same path as the Stop button, on the dispatcher, with errors
                // reported.
                Application.Current.Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    StopLogging();
                                    // This removes the last annotation when it is the
                                    // "Initializing" text, which is there only if no data packet
                                    // has arrived yet.
                                    if (Annotations.Count > 0 && Annotations[Annotations.Count - 1] is TextAnnotation)
                                    {
                                        Annotations.RemoveAt(Annotations.Count - 1); // delete annotation text
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to cancel logging, an exception was caught", ex);
                                }
                            });
            }
        }

        /// <summary>
        /// Called after each chart render to add the X offset label for shown waveforms.
        /// </summary>
        public void SciChartSurface_Rendered()
        {
            AddExtraInfoSciChart();
        }

        /// <summary>
        /// Trace with the range [0, 360]: t = 200 returns [0, 360]; t = 362 returns [30, 390]. Each
        /// call moves the window by one ShiftSize only, however far t is past the maximum.
        /// </summary>
        private DoubleRange ComputeXAxisRange(double t)
        {
            var min = (double)XAxis.VisibleRange.Min;
            var max = (double)XAxis.VisibleRange.Max;

            if (t < WindowSize)   // window starts at 0 s until it is filled
            {
                return new DoubleRange(0.0, WindowSize);
            }

            if (t > (double)XAxis.VisibleRange.Max)
            {
                min = (double)XAxis.VisibleRange.Min + ShiftSize;
                max = (double)XAxis.VisibleRange.Max + ShiftSize;
            }

            return new DoubleRange(min, max);
        }

        /// <summary>
        /// New collection instances are assigned through the properties so the view rebinds; the
        /// per-axis lists are emptied to be refilled by ShowChannels.
        /// </summary>
        private void CreateDataSetAndSeries()
        {
            CreateDefaultXAxis();

            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            YAxes = new AxisCollection();

            yAxesScales.Clear();
            anyNonZeroNaNData.Clear();
        }

        /// <summary>
        /// Rebuilds all axes, series and scaling from allChannels; with no channels the chart is
        /// left without Y axes.
        /// </summary>
        private void ShowChannels()
        {
            YAxes.Clear();
            renderableSeries.Clear();
            ResetNewScaling();

            if (allChannels.Count == 0)
            {
                return;
            }

            foreach (LogChannelInfo channelInfo in allChannels)
            {
                AddYAxis(channelInfo);
            }
        }

        private void AddYAxis(LogChannelInfo channelInfo)
        {
            // The index selects the colour and axis id; the order of the lists below is what keeps
            // every per-axis collection aligned with parameters.
            int index = channelInfo.ChannelNr;
            Color color = channelColors[index];

            NumericAxis yAxis = CreateYAxis(index, color);
            Visibility visibility = Visibility.Visible;

            YAxes.Add(yAxis);
            yAxesScales.Add(1);
            anyNonZeroNaNData.Add(false); // intial state of series is not available/off => no signal
            AddYAxisScaling();

            // Each series is a FIFO capped at fifoSize, so old points are discarded as new ones
            // arrive.
            DataSeries<double, double> dataSeries = new XyDataSeries<double, double>
            {
                FifoCapacity = fifoSize
            };

            FastLineRenderableSeries lineSeries = new FastLineRenderableSeries
            {
                YAxisId = yAxis.Id,
                Visibility = visibility,
                DataSeries = dataSeries
            };

            lineSeries.SetColor(color);

            RenderableSeries.Add(lineSeries);
        }

        private void ConfigurationCancel()
        {
            ConfigurationVisibility = Visibility.Collapsed;
            SetupEnabled = true;
        }

        private void ConfigurationOk()
        {
            // Stays false in waveform mode or with nothing checked, in which case Setup is offered
            // again.
            bool okPressed = false;

            if (dataChecked)
            {
                // Count number of parameters required
                int nrOfRequestedChannels = 0;

                for (int i = 0; i < NrOfChannels; i++)
                {
                    if (channelChecked[i])
                    {
                        nrOfRequestedChannels++;
                    }
                }

                selectedUnits.Clear();
                selectedResolution.Clear();
                // Trace: slots 0 and 2 checked give parameters of length 2 holding the ids of
                // readings 0 and 2, in slot order.
                parameters = new SelmetraReadingID[nrOfRequestedChannels];

                int ndx = 0;

                for (int i = 0; i < NrOfChannels; i++)
                {
                    if (channelChecked[i])
                    {
                        selectedUnits.Add(measurementInfo.ReadingList[i].Unit);
                        selectedResolution.Add(measurementInfo.ReadingList[i].Resolution);

                        // In simulation every requested channel asks for the primary value.
                        if (ViewModelLocator.UserInterfaceControl.SimulateData)
                        {
                            parameters[ndx++] = SelmetraReadingID.READING_PRIMARY_VALUE;
                        }
                        else
                        {
                            parameters[ndx++] = measurementInfo.ReadingList[i].Id;
                        }
                    }
                }

                if (nrOfRequestedChannels > 0)
                {
                    // OK prepares the chart and the control immediately; Start stays disabled, and
                    // Stop is enabled when the first packet arrives.
                    PrepareLogging();
                    okPressed = true;
                }
            }

            ConfigurationVisibility = Visibility.Collapsed;
            SetupEnabled = !okPressed;

            StartEnabled = false;
            StopEnabled = false;
        }

        private void PrepareLogging()
        {
            SetupEnabled = false;
            StartEnabled = false;

            // Simulation builds the chart and marks the run as started without calling the
            // control.
            if (ViewModelLocator.UserInterfaceControl.SimulateData)
            {
                CreateDataSetAndSeries();
                SetChannelInfo();
                ShowChannels();
                isRunning = true;
            }
            else
            {
                if (dataChecked)
                {
                    // The stopwatch and Tracker mark the start of a reading log; the chart must
                    // exist before AddTextAnnotation, which uses YAxes[0].
                    logReadingStopwatch.Restart();
                    Tracker.OnLogReading(false, TimeSpan.Zero);
                    CreateDataSetAndSeries();
                    SetChannelInfo();
                    ShowChannels();
                    ViewModelLocator.UserInterfaceControl.PrepareDataLogging();
                    AddTextAnnotation();

                }
                else
                {
                    // Waveform mode keeps the existing axes, which SetupInitialChart provides for
                    // the placeholder.
                    ViewModelLocator.UserInterfaceControl.PrepareWaveformLogging();
                    AddTextAnnotation();
                }
            }
        }

        private void StopLogging()
        {
            SetupEnabled = true;
            StartEnabled = true;
            StopEnabled = false;

            // In simulation only the button states and isRunning change.
            if (!ViewModelLocator.UserInterfaceControl.SimulateData)
            {
                if (dataChecked)
                {
                    // Tracker is told the run ended and how long it lasted since PrepareLogging.
                    Tracker.OnLogReading(true, logReadingStopwatch.Elapsed);
                    ViewModelLocator.UserInterfaceControl.StopDataLogging();
                }
                else
                {
                    ViewModelLocator.UserInterfaceControl.StopWaveformLogging();
                }
            }

            isRunning = false;
        }

        private void Setup()
        {
            // Requests fresh measurement info and shows the panel; Start stays off until the
            // channels are confirmed.
            ViewModelLocator.UserInterfaceControl.GetMeasurementInfo();

            ConfigurationVisibility = Visibility.Visible;
            SetupEnabled = false;

            StartEnabled = false;
        }

        /// <summary>
        ///   Creates a 'generic' channel name from incoming measurement info
        /// </summary>
        /// <param name="info"></param>
        /// <param name="readingIndex"></param>
        /// <returns></returns>
        private string CreateChannelName(SelmetraMeasurementInfo info, int readingIndex)
        {
            int nrOfReadings = info.ReadingList.Count;

            // Readings past the end of the list yield an empty name.
            if (readingIndex < nrOfReadings)
            {
                MeasurementReadingType reading = info.ReadingList[readingIndex];
                string sourceChannel = reading.SourceChannel.GetLabel();
                string channelName;

                if (readingIndex < NrOfChannels)
                {
                    // For Ampere and Volt readings, unit plus characteristic is used unless the
                    // characteristic is "Diode". Unit "None" uses the characteristic alone, and
                    // any other unit uses the unit alone.
                    bool isLoop = false;
                    bool isDiode = false;
                    string unit = reading.Unit.ToString(); // shorten since used possibly multiple times
                    string characteristics = reading.Characteristic.ToString();

                    // Values supporting Loop and Diode characteristics
                    if (unit == "Ampere" || unit == "Volt")
                    {
                        isDiode = (characteristics != "Diode");
                    }
                    else if (unit == "None")
                    {
                        isLoop = true;
                    }

                    unit = SelmetraUnit.For(reading.Unit).ToString();
                    characteristics = ViewModelLocator.TranslationControl.Translate(characteristics);

                    if (isDiode)
                    {
                        channelName = unit + characteristics;
                    }
                    else if (isLoop)
                    {
                        channelName = characteristics; // "Loop"
                    }
                    else
                    {
                        channelName = unit; // e.g. "Temp"
                    }

                    // Add slot prefix if a source channel is available
                    if (sourceChannel != string.Empty)
                    {
                        channelName = (readingIndex + 1) + "." + sourceChannel + ": " + channelName; // e.g. "1.CH01: Volt"
                    }
                }
                else // (readingIndex >= NrOfChannels)
                {
                    // For indexes of NrOfChannels or more, the translated reading id is used,
                    // prefixed by the source label when there is one.
                    MeasurementReadingType dataType = info.ReadingList[readingIndex];
                    channelName = dataType.Id.ToString();
                    channelName = ViewModelLocator.TranslationControl.Translate(channelName);

                    if (sourceChannel != string.Empty)
                    {
                        channelName = sourceChannel + ": " + channelName;
                    }
                }

                return channelName;
            }

            return string.Empty;
        }

        /// <summary>
        ///   Enables the channel if it has valid input
        /// </summary>
        /// <param name="info"></param>
        /// <param name="channel"></param>
        /// <returns></returns>
        private bool EnableChannel(SelmetraMeasurementInfo info, int channel)
        {
            int nrOfReadings = info.ReadingList.Count;
            bool channelValid = false;

            // Channels with no reading are invalid; otherwise the reading's Active flag decides.
            if (channel < nrOfReadings)
            {
                channelValid = info.ReadingList[channel].Active;
            }

            // Check the channel and set it as active if it has valid input
            if (channelValid)
            {
                // Only sets the flag to true, so one active channel is enough to keep it on for
                // the batch.
                channelsEnabled = true;
            }
            else
            {
                switch (channel)
                {
                    // Unchecking goes through the setter, so its notifications and the OK/Start
                    // re-check also run.
                    case 0: Channel0Checked = false; break;
                    case 1: Channel1Checked = false; break;
                    case 2: Channel2Checked = false; break;
                    case 3: Channel3Checked = false; break;
                    default: log.Error($"invalid channel {channel}"); break;
                }
            }

            return channelValid;
        }

        /// <summary>
        /// OK and Start both follow one rule: enabled when at least one channel is checked,
        /// whatever the mode.
        /// </summary>
        private void CheckNrOfChannelsSelected()
        {
            int nrOfChannelsSelected = 0;
            for (int i = 0; i < NrOfChannels; i++)
            {
                if (channelChecked[i])
                {
                    nrOfChannelsSelected++;
                }
            }

            // Check if maximum of channels is chosen
            if (nrOfChannelsSelected > NrOfChannels)
            {
                channelChecked[lastChannelChecked] = false;
            }

            // Check if no channels are chosen
            if (nrOfChannelsSelected == 0)
            {
                ConfigurationOKEnabled = false;
                StartEnabled = false;
            }
            else
            {
                ConfigurationOKEnabled = true;
                StartEnabled = true;
            }
        }

        private void AddTextAnnotation()
        {
            // Placed at the centre of the chart in relative coordinates and tied to the first Y
            // axis; it is appended last so it can be removed by position.
            TextAnnotation annotationText = new TextAnnotation
            {
                Text = ViewModelLocator.TranslationControl.Translate("Initializing"),
                CoordinateMode = AnnotationCoordinateMode.Relative,
                X1 = 0.5,
                Y1 = 0.5,
                HorizontalAnchorPoint = HorizontalAnchorPoint.Center,
                VerticalAnchorPoint = VerticalAnchorPoint.Center,
                YAxisId = YAxes[0].Id,
                FontSize = 28
            };

            Annotations.Add(annotationText);
        }

        /// <summary>
        /// Clears all annotations, then draws n−1 dashed gray lines in each direction at relative
        /// positions i/n; for 12 X divisions that gives 11 vertical lines at 1/12 … 11/12.
        /// </summary>
        private void AddGridAnnotations(int majorXDivisions, int majorYDivisions)
        {
            Annotations.Clear();

            LineAnnotation[] annVert = new LineAnnotation[majorXDivisions - 1];

            for (int i = 0; i < (majorXDivisions - 1); i++)
            {
                var xPos = (i + 1.0) / majorXDivisions;
                annVert[i] = new LineAnnotation();

                if (annVert[i] != null)
                {
                    annVert[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                    annVert[i].YAxisId = YAxes.First().Id;
                    annVert[i].X1 = xPos;
                    annVert[i].X2 = xPos;
                    annVert[i].Y1 = 0;
                    annVert[i].Y2 = 1;
                    annVert[i].StrokeThickness = 1;
                    annVert[i].Stroke = new SolidColorBrush(Colors.Gray);
                    annVert[i].StrokeDashArray = new DoubleCollection { 1, 1 };

                    annotations.Add(annVert[i]);
                }
            }

            LineAnnotation[] annHor = new LineAnnotation[majorYDivisions - 1];

            for (int i = 0; i < (majorYDivisions - 1); i++)
            {
                var yPos = (i + 1.0) / majorYDivisions;
                annHor[i] = new LineAnnotation();

                if (annHor[i] != null)
                {
                    annHor[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                    annHor[i].YAxisId = YAxes.First().Id;
                    annHor[i].X1 = 0;
                    annHor[i].X2 = 1;
                    annHor[i].Y1 = yPos;
                    annHor[i].Y2 = yPos;
                    annHor[i].StrokeThickness = 1;
                    annHor[i].Stroke = new SolidColorBrush(Colors.Gray);
                    annHor[i].StrokeDashArray = new DoubleCollection { 1, 1 };

                    annotations.Add(annHor[i]);
                }
            }
        }

        /// <summary>
        /// Turns off the axis grid lines; only the first Y axis is touched.
        /// </summary>
        private void HideRealChartGrid()
        {
            XAxis.DrawMajorGridLines = false;
            XAxis.DrawMinorGridLines = false;

            if (YAxes.Count > 0)
            {
                YAxes[0].DrawMajorGridLines = false;
                YAxes[0].DrawMinorGridLines = false;
            }
        }

        private void AddExtraInfoSciChart()
        {
            // Runs only while the helper shows waveforms, that is after SetWaveform.
            if (sciChart.Waveforms == null || sciChart.Waveforms.Count == 0)
            {
                return;
            }

            // X axis in log reading is "READING_TIME"
            string xUnitString = string.Empty;

            if (sciChart.Waveforms != null && sciChart.Waveforms.Count > 0 &&
                                                    sciChart.Waveforms[0] != null && sciChart.Waveforms[0].Waveform.XUnit != null && sciChart.Waveforms[0].Waveform.XScale != null) // check if XUnit and Scale are valid
            {
                // Get axis ZERO position
                var xZero = sciChart.Waveforms[0].Waveform.GetRawXZero();

                if (xZero != null)
                {
                    // The raw X zero is scaled to the unit of the X scale and shown with one
                    // decimal followed by that unit name.
                    var xScale = sciChart.Waveforms[0].Waveform.XScale.Value;
                    double scaleFactorX = sciChart.CalculateScalingFactor(xScale);
                    xZero = sciChart.Waveforms[0].Waveform.GetRawXZero();
                    double xZeroS = (xZero != null ? xZero.Value : 0) * scaleFactorX;

                    SelmetraUnitId unitId = sciChart.Waveforms[0].Waveform.XUnitOrNone().Id;
                    string unit = sciChart.GetHumanReadableUnitName(unitId, xScale);
                    xUnitString = xZeroS.ToString("F1") + " " + unit;

                    // Scope records instead show the start of the visible X range as minutes,
                    // seconds and milliseconds.
                    if (sciChart.WaveformIsScopeRecord(sciChart.Waveforms[0].Waveform) && XAxis != null)
                    {
                        TimeSpan ts = TimeSpan.FromSeconds((double)XAxis.VisibleRange.Min);
                        xUnitString = " " + ts.ToString(@"mm\:ss\:fff") + " ";
                    }
                }
            }

            var txt = new System.Windows.Controls.TextBlock
            {
                Text = xUnitString,
                Foreground = defaultBrush,
                Background = defaultBackgroundBrush
            };

            Canvas.SetTop(txt, 10);

            Canvas.SetLeft(txt, 0);

            // The label is placed 10 px from the top at the left of the X axis overlay canvas,
            // only when that canvas exists.
            if (XAxis != null && XAxis.ModifierAxisCanvas != null) // defines position of x waveform axis only; if XAxis is not empty
            {
                XAxis.ModifierAxisCanvas.Children.Add(txt);
            }
        }

        /// <summary>
        /// Colour of each Y axis's tick text, so a new axis can get a trend colour not already in
        /// use.
        /// </summary>
        private Color[] GetUsedColors()
        {
            return YAxes.Select(b => b.TickTextBrush.ExtractColor()).ToArray();
        }

        /// <summary>
        /// Resets the chart to an X axis and a single Y axis in slot 0 without series; the per-axis
        /// lists get one entry, while seriesCollection is left alone.
        /// </summary>
        private void SetupInitialChart()
        {
            if (ViewModelLocator.ConnectedDevice != null)
            {
                numberOfXDivisions = ViewModelLocator.ConnectedDevice.DeviceScreenXDivisions;
                numberOfYDivisions = ViewModelLocator.ConnectedDevice.DeviceScreenYDivisions;
            }
            else
            {
                numberOfXDivisions = 12;
                numberOfYDivisions = 8;  // NOTE default value used to set up initial chart, regardless of device
            }

            CreateDefaultXAxis();

            YAxes = new AxisCollection();
            yAxesScales.Clear();
            anyNonZeroNaNData.Clear();

            // YAxes was just replaced, so the used-colour list is empty here.
            var color = SciColors.GetNextTrendColor(GetUsedColors());
            YAxes.Add(CreateYAxis(0, color));
            yAxesScales.Add(1);
            anyNonZeroNaNData.Add(false); // intial state of series is not available/off => no signal
        }

        private void CreateDefaultXAxis()
        {
            NumericAxis xAxis = new NumericAxis
            {
                AxisBandsFill = Colors.Transparent,
                TextFormatting = "0.###"
            };

            xAxis.AxisTitle = "30s/div";
            xAxis.DrawMajorGridLines = true;
            xAxis.DrawMinorGridLines = false;
            xAxis.DrawMajorTicks = true;
            xAxis.DrawMinorTicks = false;
            xAxis.BorderThickness = new Thickness(1, 0, 0, 0);

            // Ticks are fixed every ShiftSize and auto-range is off, so the window moves only
            // through ComputeXAxisRange.
            xAxis.AutoTicks = false;
            xAxis.MajorDelta = ShiftSize;
            xAxis.MinorDelta = 10;

            xAxis.DrawLabels = true;
            xAxis.VisibleRange = new DoubleRange(0, WindowSize);
            xAxis.AutoRange = AutoRange.Never;
            xAxis.TickProvider = CustomTickProvider.MajorDelta(ShiftSize);

            XAxis = xAxis;
        }

        private NumericAxis CreateYAxis(int channelNr, Color color)
        {
            // Integer halving gives a symmetric range: 8 divisions give −4..4 at one unit per
            // division, and 7 give −3..3.
            int yRange = NumYDivisions / 2;

            // set YAxis likewise to XAxis visual 
            NumericAxis yAxis = new NumericAxis
            {
                AxisBandsFill = Colors.Transparent,
                TextFormatting = "0",
                AxisTitle = "",
                AxisAlignment = AxisAlignment.Left,
                Id = $"AxisId{channelNr}",
                DrawMajorGridLines = true,
                DrawMinorGridLines = false,
                DrawMajorTicks = true,
                DrawMinorTicks = false,
                MinorsPerMajor = 1,
                BorderThickness = new Thickness(0, 0, 1, 0),
                AutoTicks = true,
                MajorDelta = 1,
                VisibleRange = new DoubleRange(-yRange, yRange),
                AutoRange = AutoRange.Never,
                TickProvider = CustomTickProvider.MajorDelta(1),
            };

            yAxis.SetBrush(new SolidColorBrush(color));

            return yAxis;
        }
    }
}
