/*
 * Drives a WPF logging screen that plots either periodic readings from up to four of ten
 * measurement channels or whole waveform snapshots on a SciChart surface. For readings, Setup asks
 * the control layer for measurement info, UpdateMeasurementInfo fills the channel labels and check
 * boxes, ConfigurationOK turns the checked channels into the parallel lists parameters,
 * selectedUnits and selectedResolution, and PrepareLogging builds one Y axis and one line series
 * per entry. SetDataValues then handles each incoming value map on the UI thread, appending one
 * point per series and widening axes as needed. SetDataValues reads position i of parameters,
 * renderableSeries, YAxes, yAxesScales and anyNonZeroNaNData as one channel, so AddYAxis grows
 * them together and they must be rebuilt together. For waveforms, SetWaveform replaces the whole
 * chart with the snapshot's traces, drawn through the SciWaveform helper.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.DeviceManagement;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Helpers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System.Windows.Media;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class DataLogViewModel : ViewModelBase
    {
        /// <summary>
        /// Size of the channelContent, channelChecked, channelEnabled and channelVisible arrays and
        /// the bound of every loop over them; the view gets one set of ChannelN properties for each
        /// index from 0 to 9.
        /// </summary>
        const int NrOfChannels = 10;
        /// <summary>
        /// Sample interval in milliseconds handed to StartDataLogging and StartWaveformLogging;
        /// CreateWaveforms stores it as XResolution through integer division, 2000 / 1000 = 2.
        /// </summary>
        const int IntervalTime = 2000; //ms
        /// <summary>
        /// Width of the visible X range; CreateDefaultXAxis opens at 0 to 360 and ComputeXAxisRange
        /// keeps that window while t is below 360.
        /// </summary>
        const double WindowSize = 360.0;
        /// <summary>
        /// Step by which ComputeXAxisRange slides the X window once t passes its right edge, and
        /// the major tick spacing of the default X axis, so 360 / 30 gives 12 labelled divisions.
        /// </summary>
        const double ShiftSize = 30.0;

        /// <summary>
        /// FifoCapacity given to each reading series in AddYAxis; once a series holds 720 points,
        /// each append drops the oldest one, so long runs keep a bounded number of points.
        /// </summary>
        int fifoSize = 720;
        Visibility dataLogVisibility = Visibility.Hidden;
        Visibility configurationVisibility;
        Visibility setupButtonVisibility;

        bool setupEnabled = true;
        bool startEnabled;
        bool stopEnabled;
        bool isRunning;
        bool typeEnabled = true;
        /// <summary>
        /// Set by StartDataLoggingNow and cleared by the first SetDataValues call, which uses it to
        /// remove the Initializing annotation, enable Stop and reset the per-axis data flags once
        /// per run.
        /// </summary>
        bool firstDataPacket = true;
        bool configurationOKEnabled = false;
        bool configurationCancelEnabled = true;
        bool channelsEnabled = false;
        /// <summary>
        /// One flag per Y axis, true once that channel has delivered a value that is neither zero
        /// nor NaN; SetDataValues rescales on the first such value and afterwards only when a value
        /// leaves the current range.
        /// </summary>
        ObservableCollection<bool> anyNonZeroNaNData = new ObservableCollection<bool>();
        /// <summary>
        /// Value per Y division for each axis, kept in step with YAxes; SetDataValues stores each
        /// new scale here and reuses it for the axis title while only zeros or NaN have arrived.
        /// </summary>
        ObservableCollection<double> yAxesScales = new ObservableCollection<double>();

        NumericAxis xAxis;
        AxisCollection yAxes;
        ObservableCollection<IRenderableSeries> renderableSeries;
        ModifierGroup chartModifier;

        /// <summary>
        /// Shared waveform helper that supplies the chart colors, axis title text and label scaling
        /// factors and, in waveform mode, the complete set of axes and series that SetWaveformNow
        /// copies into this view model.
        /// </summary>
        SciWaveform sciWaveform = new SciWaveform("DataLogViewModel", false, false);
        AnnotationCollection annotations = new AnnotationCollection();

        int numberOfYDivisions = 8; // For all the configurations we will use 8 Y axis divisions for display.
        int numberOfXDivisons = 12; // In this case we fix the X divisions to 12 always.

        /// <summary>
        /// Number of snapshots drawn since StartWaveformLogging reset it to 0; SetWaveformNow
        /// enables Stop only when it reaches 1.
        /// </summary>
        int snapshotCount = 0;
        /// <summary>
        /// When false, checking channel n also checks channel n - 1 through the property setters,
        /// so checking one channel fills in every unchecked channel below it down to the first one
        /// already checked; UpdateMeasurementInfo copies it from the measurement info.
        /// </summary>
        bool standaloneChannels = false;

        /// <summary>
        /// Index of the ChannelNChecked property set most recently; CheckNrOfChannelsSelected
        /// clears exactly that entry when the selection exceeds four. It starts at -1 before any
        /// channel has been touched.
        /// </summary>
        int lastChannelChecked = -1;
        /// <summary>
        /// Per-channel state for indices 0 to 9; the ChannelN properties read and write these
        /// arrays directly and raise their own change notifications.
        /// </summary>
        string[] channelContent = new string[NrOfChannels];
        bool[] channelChecked = new bool[NrOfChannels];
        bool[] channelEnabled = new bool[NrOfChannels];
        bool[] channelVisible = new bool[NrOfChannels];
        /// <summary>
        /// Filled by ConfigurationOK in ascending channel order, one entry per checked channel, so
        /// entry i belongs to parameters[i] and not to device channel i.
        /// </summary>
        ObservableCollection<SelmetraUnitID> selectedUnits = new ObservableCollection<SelmetraUnitID>();
        ObservableCollection<float> selectedResolution = new ObservableCollection<float>();

        /// <summary>
        /// Rebuilt by SetChannelInfo with one entry per parameter; ChannelNr holds the position in
        /// parameters, which AddYAxis uses to pick the axis id and the color.
        /// </summary>
        ObservableCollection<LogChannelInfo> allChannels;
        /// <summary>
        /// Reading ids requested from the control layer; its length decides how many series
        /// SetDataValues fills per packet, and it stays null until ConfigurationOK runs in reading
        /// mode.
        /// </summary>
        SelmetraReadingID[] parameters;
        bool dataChecked = false;
        /// <summary>
        /// Four colors and brushes, indexed by a channel's chart position; the cap of four checked
        /// channels in CheckNrOfChannelsSelected keeps positions within these arrays.
        /// </summary>
        Color[] chartColors = new Color[4];
        SolidColorBrush[] chartBrushes = new SolidColorBrush[4];
        /// <summary>
        /// Last measurement info accepted by UpdateMeasurementInfo; ConfigurationOK,
        /// CreateWaveforms and the channel naming code index its ReadingList by device channel
        /// number 0 to 9.
        /// </summary>
        SelmetraMeasurementInfo measurementInfo = null;

        /// <summary>
        /// Text and background brushes for the offset label that AddExtraInfoSciChart places on the
        /// X axis canvas.
        /// </summary>
        Brush defaultBrush = Brushes.Black;
        Brush defaultBackgroundBrush = new SolidColorBrush(Color.FromRgb(249, 249, 249));

        /// <summary>
        /// Created only in simulation mode by PrepareLogging and released by StopLogging.
        /// </summary>
        System.Timers.Timer demoTimer = null;

        private static ILogger log = Logger.GetLogger();

        /// <summary>
        /// Copies the helper's palette and wraps its first four colors in brushes, so
        /// SciWaveform.ChartColors needs at least four entries.
        /// </summary>
        public DataLogViewModel()
        {
            chartColors = sciWaveform.ChartColors;
            for (int i = 0; i < 4; i++)
            {
                chartBrushes[i] = new SolidColorBrush(chartColors[i]);
            }

            // Start is bound to PrepareLogging, which builds the chart and asks the control layer
            // to prepare; StartDataLogging and StartWaveformLogging below are separate entry
            // points that call the control layer's start methods.
            ConfigurationOKCommand = new RelayCommand(ConfigurationOK);
            ConfigurationCancelCommand = new RelayCommand(ConfigurationCancel);
            SetupCommand = new RelayCommand(Setup);
            StartCommand = new RelayCommand(PrepareLogging);
            StopCommand = new RelayCommand(StopLogging);

            // Setting DataLoggingEnabled also runs CheckNrOfChannelsSelected; with nothing checked
            // yet this leaves ConfigurationOKEnabled and StartEnabled false.
            DataLoggingEnabled = false;
            WaveformLoggingEnabled = false;
        }

        #region RelaycCommands
        /// <summary>The RelayCommand for ConfigurationOKCommand.</summary>
        public RelayCommand ConfigurationOKCommand
        {
            get;
            private set;
        }

        /// <summary>The RelayCommand for ConfigurationCancelCommand.</summary>
        public RelayCommand ConfigurationCancelCommand
        {
            get;
            private set;
        }

        /// <summary>The RelayCommand for SetupCommand.</summary>
        public RelayCommand SetupCommand
        {
            get;
            private set;
        }

        /// <summary>The RelayCommand for StartCommand.</summary>
        public RelayCommand StartCommand
        {
            get;
            private set;
        }

        /// <summary>The RelayCommand for StopCommand.</summary>
        public RelayCommand StopCommand
        {
            get;
            private set;
        }

        #endregion

        #region Sci Chart Setup

        /// <summary>
        /// Everything in this class changes the collection in place through Add, Clear and
        /// RemoveAt; this setter is the only path that raises a change for the property itself.
        /// </summary>
        public AnnotationCollection Annotations { 
            get 
            {
                return annotations;
            }
            set
            {
                annotations = value;
                RaisePropertyChanged("Annotations");
            }
        }

        /// <summary>
        /// The setter stores the count without raising a change; SetupInitialChart writes the
        /// backing field directly from the connected device.
        /// </summary>
        public int NumXDivisions
        {
            get
            {
                return numberOfXDivisons;
            }

            set
            {
                numberOfXDivisons = value;
            }
        }

        public int NumYDivisions
        {
            get
            {
                return numberOfYDivisions;
            }

            set
            {
                numberOfYDivisions = value;
            }
        }

        /// <summary>
        /// Replaced by CreateDefaultXAxis in reading mode and taken from the SciWaveform helper in
        /// waveform mode; SetDataValues and ComputeXAxisRange read and move its VisibleRange, so it
        /// must be set before data arrives.
        /// </summary>
        public NumericAxis XAxis
        {
            get
            {
                return xAxis;
            }

            set
            {
                xAxis = value;
                RaisePropertyChanged("XAxis");
            }
        }

        /// <summary>
        /// Series i is tied to YAxes[i] through its YAxisId; ShowLogReadingsView sets this to null
        /// until PrepareLogging builds the next set.
        /// </summary>
        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get
            {
                return renderableSeries;
            }

            set
            {
                renderableSeries = value;
                RaisePropertyChanged("RenderableSeries");
            }
        }

        public AxisCollection YAxes
        {
            get
            {
                return yAxes;
            }

            set
            {
                yAxes = value;
                RaisePropertyChanged("YAxes");
            }
        }

        public ModifierGroup ChartModifier
        {
            get
            {
                return chartModifier;
            }

            set
            {
                chartModifier = value;
                RaisePropertyChanged("ChartModifier");
            }
        }

        #endregion

        #region Property Getters / Setters

        /// <summary>
        /// Hidden until one of the two Show methods makes the log area visible.
        /// </summary>
        public Visibility DataLogVisibility
        {
            get
            {
                return dataLogVisibility;
            }
            set
            {
                dataLogVisibility = value;
                RaisePropertyChanged("DataLogVisibility");
            }
        }

        /// <summary>
        /// Panel holding the channel check boxes; Setup and ShowLogReadingsView show it, while
        /// ConfigurationOK, ConfigurationCancel and ShowLogWaveformsView hide it.
        /// </summary>
        public Visibility ConfigurationVisibility
        {
            get
            {
                return configurationVisibility;
            }
            set
            {
                configurationVisibility = value;
                RaisePropertyChanged("ConfigurationVisibility");
            }
        }

        public Visibility SetupButtonVisibility
        {
            get
            {
                return setupButtonVisibility;
            }
            set
            {
                setupButtonVisibility = value;
                RaisePropertyChanged("SetupButtonVisibility");
            }
        }

        /// <summary>
        /// Setup stays disabled while logging is prepared or running and is re-enabled by
        /// StopLogging, ConfigurationCancel, or ConfigurationOK when no channel was chosen.
        /// </summary>
        public bool SetupEnabled
        {
            get
            {
                return setupEnabled;
            }
            set
            {
                setupEnabled = value;
                RaisePropertyChanged("SetupEnabled");
            }
        }

        public bool StartEnabled
        {
            get
            {
                return startEnabled;
            }
            set
            {
                startEnabled = value;
                RaisePropertyChanged("StartEnabled");
            }
        }

        /// <summary>
        /// Enabled by the first reading packet or the first snapshot rather than by PrepareLogging;
        /// StopLogging turns it off again.
        /// </summary>
        public bool StopEnabled
        {
            get
            {
                return stopEnabled;
            }
            set
            {
                stopEnabled = value;
                RaisePropertyChanged("StopEnabled");
            }
        }

        public bool TypeEnabled
        {
            get
            {
                return typeEnabled;
            }
            set
            {
                typeEnabled = value;
                RaisePropertyChanged("TypeEnabled");
            }
        }

        public bool ConfigurationOKEnabled
        {
            get
            {
                return configurationOKEnabled;
            }
            set
            {
                configurationOKEnabled = value;
                RaisePropertyChanged("ConfigurationOKEnabled");
            }
        }

        public bool ConfigurationCancelEnabled
        {
            get
            {
                return configurationCancelEnabled;
            }
            set
            {
                configurationCancelEnabled = value;
                RaisePropertyChanged("ConfigurationCancelEnabled");
            }
        }

        /// <summary>
        /// One property per channel label, each backed by channelContent at its own index;
        /// UpdateMeasurementInfo sets all ten from CreateChannelName, which yields an empty string
        /// for channels the device does not report.
        /// </summary>
        public string Channel0Content
        {
            get
            {
                return channelContent[0];
            }
            set
            {
                channelContent[0] = value;
                RaisePropertyChanged("Channel0Content");
            }
        }

        public string Channel1Content
        {
            get
            {
                return channelContent[1];
            }
            set
            {
                channelContent[1] = value;
                RaisePropertyChanged("Channel1Content");
            }
        }

        public string Channel2Content
        {
            get
            {
                return channelContent[2];
            }
            set
            {
                channelContent[2] = value;
                RaisePropertyChanged("Channel2Content");
            }
        }

        public string Channel3Content
        {
            get
            {
                return channelContent[3];
            }
            set
            {
                channelContent[3] = value;
                RaisePropertyChanged("Channel3Content");
            }
        }

        public string Channel4Content
        {
            get
            {
                return channelContent[4];
            }
            set
            {
                channelContent[4] = value;
                RaisePropertyChanged("Channel4Content");
            }
        }

        public string Channel5Content
        {
            get
            {
                return channelContent[5];
            }
            set
            {
                channelContent[5] = value;
                RaisePropertyChanged("Channel5Content");
            }
        }

        public string Channel6Content
        {
            get
            {
                return channelContent[6];
            }
            set
            {
                channelContent[6] = value;
                RaisePropertyChanged("Channel6Content");
            }
        }

        public string Channel7Content
        {
            get
            {
                return channelContent[7];
            }
            set
            {
                channelContent[7] = value;
                RaisePropertyChanged("Channel7Content");
            }
        }

        public string Channel8Content
        {
            get
            {
                return channelContent[8];
            }
            set
            {
                channelContent[8] = value;
                RaisePropertyChanged("Channel8Content");
            }
        }

        public string Channel9Content
        {
            get
            {
                return channelContent[9];
            }
            set
            {
                channelContent[9] = value;
                RaisePropertyChanged("Channel9Content");
            }
        }

        /// <summary>
        /// The enabled flags follow ReadingList[n].Active through EnableChannel, which also
        /// unchecks a channel it disables.
        /// </summary>
        public bool Channel0Enabled
        {
            get
            {
                return channelEnabled[0];
            }
            set
            {
                channelEnabled[0] = value;
                RaisePropertyChanged("Channel0Enabled");
            }
        }

        public bool Channel1Enabled
        {
            get
            {
                return channelEnabled[1];
            }
            set
            {
                channelEnabled[1] = value;
                RaisePropertyChanged("Channel1Enabled");
            }
        }

        public bool Channel2Enabled
        {
            get
            {
                return channelEnabled[2];
            }
            set
            {
                channelEnabled[2] = value;
                RaisePropertyChanged("Channel2Enabled");
            }
        }

        public bool Channel3Enabled
        {
            get
            {
                return channelEnabled[3];
            }
            set
            {
                channelEnabled[3] = value;
                RaisePropertyChanged("Channel3Enabled");
            }
        }

        public bool Channel4Enabled
        {
            get
            {
                return channelEnabled[4];
            }
            set
            {
                channelEnabled[4] = value;
                RaisePropertyChanged("Channel4Enabled");
            }
        }

        public bool Channel5Enabled
        {
            get
            {
                return channelEnabled[5];
            }
            set
            {
                channelEnabled[5] = value;
                RaisePropertyChanged("Channel5Enabled");
            }
        }

        public bool Channel6Enabled
        {
            get
            {
                return channelEnabled[6];
            }
            set
            {
                channelEnabled[6] = value;
                RaisePropertyChanged("Channel6Enabled");
            }
        }

        public bool Channel7Enabled
        {
            get
            {
                return channelEnabled[7];
            }
            set
            {
                channelEnabled[7] = value;
                RaisePropertyChanged("Channel7Enabled");
            }
        }

        public bool Channel8Enabled
        {
            get
            {
                return channelEnabled[8];
            }
            set
            {
                channelEnabled[8] = value;
                RaisePropertyChanged("Channel8Enabled");
            }
        }

        public bool Channel9Enabled
        {
            get
            {
                return channelEnabled[9];
            }
            set
            {
                channelEnabled[9] = value;
                RaisePropertyChanged("Channel9Enabled");
            }
        }

        /// <summary>
        /// The setter raises no change notification, and UpdateMeasurementInfo overwrites the value
        /// from each new measurement info.
        /// </summary>
        public bool StandaloneChannels
        {
            get
            {
                return standaloneChannels;
            }
            set
            {
                standaloneChannels = value;
            }
        }

        /// <summary>
        /// Channel 0 has no lower neighbour, so it never cascades; like every channel it records
        /// itself as the last one touched and then enforces the four-channel cap.
        /// </summary>
        public bool Channel0Checked
        {
            get
            {
                return channelChecked[0];
            }
            set
            {
                channelChecked[0] = value;
                RaisePropertyChanged("Channel0Checked");
                lastChannelChecked = 0;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// When channels are chained, checking 1 first checks 0 through the Channel0Checked setter;
        /// that nested call runs its own cap check before this setter records 1 as last touched and
        /// checks again. Unchecking never cascades.
        /// </summary>
        public bool Channel1Checked
        {
            get
            {
                return channelChecked[1];
            }
            set
            {
                channelChecked[1] = value;
                if (value && !standaloneChannels && !channelChecked[0])
                {
                    Channel0Checked = true;
                }
                RaisePropertyChanged("Channel1Checked");
                lastChannelChecked = 1;
                CheckNrOfChannelsSelected();
            }
        }

        public bool Channel2Checked
        {
            get
            {
                return channelChecked[2];
            }
            set
            {
                channelChecked[2] = value;
                if (value && !standaloneChannels && !channelChecked[1])
                {
                    Channel1Checked = true;
                }
                RaisePropertyChanged("Channel2Checked");
                lastChannelChecked = 2;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// With chained channels and nothing checked, setting this to true checks 3, then 2, 1 and
        /// 0 through nested setters; the innermost finishes first, so lastChannelChecked ends at 3
        /// and the final cap check counts four, which is allowed.
        /// </summary>
        public bool Channel3Checked
        {
            get
            {
                return channelChecked[3];
            }
            set
            {
                channelChecked[3] = value;
                if (value && !standaloneChannels && !channelChecked[2])
                {
                    Channel2Checked = true;
                }
                RaisePropertyChanged("Channel3Checked");
                lastChannelChecked = 3;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// With 0 to 3 already checked, checking 4 raises the count to five;
        /// CheckNrOfChannelsSelected then clears channelChecked[4] and raises Channel4Checked so
        /// the box unticks again.
        /// </summary>
        public bool Channel4Checked
        {
            get
            {
                return channelChecked[4];
            }
            set
            {
                channelChecked[4] = value;
                if (value && !standaloneChannels && !channelChecked[3])
                {
                    Channel3Checked = true;
                }
                RaisePropertyChanged("Channel4Checked");
                lastChannelChecked = 4;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// With chained channels and nothing checked, setting this checks 5 down to 0; the
        /// innermost Channel0 cap check sees six and clears 0, the Channel1 check sees five and
        /// clears 1, and the rest see four, leaving channels 2 to 5 checked.
        /// </summary>
        public bool Channel5Checked
        {
            get
            {
                return channelChecked[5];
            }
            set
            {
                channelChecked[5] = value;
                if (value && !standaloneChannels && !channelChecked[4])
                {
                    Channel4Checked = true;
                }
                RaisePropertyChanged("Channel5Checked");
                lastChannelChecked = 5;
                CheckNrOfChannelsSelected();
            }
        }

        public bool Channel6Checked
        {
            get
            {
                return channelChecked[6];
            }
            set
            {
                channelChecked[6] = value;
                if (value && !standaloneChannels && !channelChecked[5])
                {
                    Channel5Checked = true;
                }
                RaisePropertyChanged("Channel6Checked");
                lastChannelChecked = 6;
                CheckNrOfChannelsSelected();
            }
        }

        public bool Channel7Checked
        {
            get
            {
                return channelChecked[7];
            }
            set
            {
                channelChecked[7] = value;
                if (value && !standaloneChannels && !channelChecked[6])
                {
                    Channel6Checked = true;
                }
                RaisePropertyChanged("Channel7Checked");
                lastChannelChecked = 7;
                CheckNrOfChannelsSelected();
            }
        }

        public bool Channel8Checked
        {
            get
            {
                return channelChecked[8];
            }
            set
            {
                channelChecked[8] = value;
                if (value && !standaloneChannels && !channelChecked[7])
                {
                    Channel7Checked = true;
                }
                RaisePropertyChanged("Channel8Checked");
                lastChannelChecked = 8;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// Follows the same pattern as the lower channels: a cascade from 9 with nothing checked
        /// ends with only 6 to 9 checked, because each nested cap check from channel 0 upward
        /// clears its own channel until four remain.
        /// </summary>
        public bool Channel9Checked
        {
            get
            {
                return channelChecked[9];
            }
            set
            {
                channelChecked[9] = value;
                if (value && !standaloneChannels && !channelChecked[8])
                {
                    Channel8Checked = true;
                }
                RaisePropertyChanged("Channel9Checked");
                lastChannelChecked = 9;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// The getter translates on every read; the setter ignores its value and only raises a
        /// change, so assigning anything makes the view fetch the translation again.
        /// </summary>
        public string RadioButtonDataContent
        {
            get
            {
                return ViewModelLocator.TranslationControl.Translate("LogReadings");
            }
            set
            {
                RaisePropertyChanged("RadioButtonDataContent");
            }
        }

        public string RadioButtonWaveformContent
        {
            get
            {
                return ViewModelLocator.TranslationControl.Translate("LogWaveforms");
            }
            set
            {
                RaisePropertyChanged("RadioButtonWaveformContent");
            }
        }

        /// <summary>
        /// dataChecked chooses between readings and waveforms in ConfigurationOK, PrepareLogging
        /// and StopLogging; setting it reruns the checked-count check so OK and Start match the
        /// current selection.
        /// </summary>
        public bool DataLoggingEnabled
        {
            get
            {
                return dataChecked;
            }
            set
            {
                dataChecked = value;
                lastChannelChecked = NrOfChannels;
                CheckNrOfChannelsSelected();
            }
        }

        public bool WaveformLoggingEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Resets the chart to one default Y axis and shows the configuration panel. When no run is
        /// active it checks the data log file and fills the channel list: two fixed entries in
        /// simulation mode, otherwise ten Initializing placeholders with only channel 0 enabled
        /// until UpdateMeasurementInfo replaces them. A running session keeps its channel labels.
        /// </summary>
        public void ShowLogReadingsView()
        {
            sciWaveform.ClearWaveforms();
            sciWaveform.ClearData();
            // Set to null so the view shows no series until PrepareLogging builds the new ones.
            RenderableSeries = null;
            SetupInitialChart();

            DataLogVisibility = Visibility.Visible;
            ConfigurationVisibility = Visibility.Visible;
            SetupButtonVisibility = Visibility.Visible;
            SetupEnabled = false;
            // Setting this also runs CheckNrOfChannelsSelected, which sets OK and Start from
            // whatever is still checked from an earlier run.
            DataLoggingEnabled = true;
            WaveformLoggingEnabled = false;
            if (!isRunning)
            {
                
                ViewModelLocator.UserInterfaceControl.CheckDataLogfile();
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
                    string init = ViewModelLocator.TranslationControl.Translate("Initializing");
                    Channel0Content = init;
                    Channel0Enabled = true;
                    Channel1Content = init;
                    Channel1Enabled = false;
                    Channel2Content = init;
                    Channel2Enabled = false;
                    Channel3Content = init;
                    Channel3Enabled = false;
                    Channel4Content = init;
                    Channel4Enabled = false;
                    Channel5Content = init;
                    Channel5Enabled = false;
                    Channel6Content = init;
                    Channel6Enabled = false;
                    Channel7Content = init;
                    Channel7Enabled = false;
                    Channel8Content = init;
                    Channel8Enabled = false;
                    Channel9Content = init;
                    Channel9Enabled = false;
                    ViewModelLocator.UserInterfaceControl.GetMeasurementInfo();
                }
            }
        }

        /// <summary>
        /// Switches to waveform mode: the configuration panel and Setup button are hidden because
        /// snapshots need no channel choice, and Start is enabled straight away.
        /// </summary>
        public void ShowLogWaveformsView()
        {
            sciWaveform.ClearWaveforms();
            sciWaveform.ClearData();
            SetupInitialChart();
            
            DataLogVisibility = Visibility.Visible;
            ConfigurationVisibility = Visibility.Collapsed;
            SetupButtonVisibility = Visibility.Collapsed;
            DataLoggingEnabled = false;
            WaveformLoggingEnabled = true;
            SetupEnabled = false;
            // Comes after DataLoggingEnabled = false, whose channel check sets StartEnabled to
            // false when no channel is checked; this order leaves Start available either way.
            StartEnabled = true;
            StopEnabled = false;
        }

        /// <summary>
        /// Ignores null info and a null ReadingList. Otherwise it copies the chaining mode first,
        /// so the cascades triggered below use the new mode, then labels all ten channels and
        /// enables the active ones.
        /// </summary>
        public void UpdateMeasurementInfo(SelmetraMeasurementInfo measurementInfo)
        {
            if (measurementInfo != null && measurementInfo.ReadingList != null)
            {
                this.measurementInfo = measurementInfo;

                standaloneChannels = measurementInfo.StandaloneChannels;

                Channel0Content = CreateChannelName(measurementInfo, 0);
                Channel1Content = CreateChannelName(measurementInfo, 1);
                Channel2Content = CreateChannelName(measurementInfo, 2);
                Channel3Content = CreateChannelName(measurementInfo, 3);
                Channel4Content = CreateChannelName(measurementInfo, 4);
                Channel5Content = CreateChannelName(measurementInfo, 5);
                Channel6Content = CreateChannelName(measurementInfo, 6);
                Channel7Content = CreateChannelName(measurementInfo, 7);
                Channel8Content = CreateChannelName(measurementInfo, 8);
                Channel9Content = CreateChannelName(measurementInfo, 9);

                // Cleared here and set by EnableChannel when any channel is active.
                channelsEnabled = false;
                Channel0Enabled = EnableChannel(measurementInfo, 0);
                Channel1Enabled = EnableChannel(measurementInfo, 1);

                // Channels 0 and 1 start checked when active, before the others are processed;
                // with chained channels, checking 1 while 0 is inactive still checks 0 through the
                // cascade.
                Channel0Checked = Channel0Enabled;
                Channel1Checked = Channel1Enabled;

                // EnableChannel unchecks each inactive channel through its property setter, so any
                // earlier selection on an inactive channel is cleared.
                Channel2Enabled = EnableChannel(measurementInfo, 2);
                Channel3Enabled = EnableChannel(measurementInfo, 3);
                Channel4Enabled = EnableChannel(measurementInfo, 4);
                Channel5Enabled = EnableChannel(measurementInfo, 5);
                Channel6Enabled = EnableChannel(measurementInfo, 6);
                Channel7Enabled = EnableChannel(measurementInfo, 7);
                Channel8Enabled = EnableChannel(measurementInfo, 8);
                Channel9Enabled = EnableChannel(measurementInfo, 9);

                // CheckNrOfChannelsSelected, called next, overwrites ConfigurationOKEnabled from
                // the checked count, so the final value depends on how many channels are checked.
                ConfigurationOKEnabled = channelsEnabled;
                CheckNrOfChannelsSelected();
            }
        }

        /// <summary>
        /// Rounds a value below 1 to its first significant decimal and a value above 1 to a whole
        /// number; exactly 1 comes back unchanged. Example: 0.0347 is divided by 1, 0.1 and 0.01
        /// until the quotient 3.47 reaches 1, giving i = 2 and the result 0.03. Negative inputs
        /// take the first branch; -5 needs no loop and rounds to -5. Math.Round accepts at most 15
        /// digits, so the input needs a non-zero digit within 15 decimal places.
        /// </summary>
        private double ProperRound(double value, SelmetraUnitID unit)
        {
            double rounded = value;
            if (value < 1)
            {
                int i = 0;
                double ref10 = 1;
                while (Math.Abs(rounded / ref10) < 1)
                {
                    ref10 = ref10 / 10;
                    ++i;
                }
                rounded = Math.Round(rounded, i);
            }
            else if (value > 1)
            {
                rounded = Math.Round(rounded);
            }
            return rounded;
        }

        /// <summary>
        /// Returns the power-of-ten multiple of currentMax that first covers val. Growing: val 37
        /// with max 4 gives 40. Shrinking: the loop divides by ten while val stays below a tenth of
        /// the result, so val 0.3 with max 4 gives 0.4 and val 0.02 gives 0.04. currentMax has to
        /// be positive for either loop to move.
        /// </summary>
        private double FindFirstHigherMax(double val, double currentMax)
        {
            if (val == currentMax)
                return currentMax;

            double result = currentMax;
            if (val > result)
            {
                for (; val > result; result *= 10.0)
                    ;
            }
            else if (val < result)
            {
                for (; val < result/10.0; result /= 10.0)
                    ;
            }
            return result;
        }

        /// <summary>
        /// Runs synchronously on the UI thread through the dispatcher because the chart objects
        /// belong to it; any exception goes to HandleError instead of the caller. ConfigurationOK
        /// and PrepareLogging must have run so that parameters, renderableSeries and YAxes line up.
        /// </summary>
        public void SetDataValues(IValueMap<SelmetraReadingID, double> valueMap)
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    if (firstDataPacket)
                    {
                        // At this point the last annotation is the Initializing text that
                        // PrepareLogging added, so removing the final entry clears it.
                        Annotations.RemoveAt(Annotations.Count - 1);
                        StopEnabled = true;
                        firstDataPacket = false;
                        // The flags are reset for each run so the first real value of every
                        // channel rescales its axis afresh.
                        for (int i = 0; i < anyNonZeroNaNData.Count; i++)
                        {
                            anyNonZeroNaNData[i] = false;
                        }

                    }
                    double t = 0.0;
                    valueMap.TryGetValue(SelmetraReadingID.Time, out t);
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // The cast relies on each series being the XyDataSeries<double, double>
                        // that AddYAxis creates.
                        IDataSeries<double, double> series = (IDataSeries<double, double>)renderableSeries[i].DataSeries;
                        double val = 0;
                        valueMap.TryGetValue(parameters[i], out val);
                        // Values at or beyond the limits are stored as NaN instead of the huge
                        // number itself.
                        if (val >= 9.9E+37) // MAX_VALUE_LIMIT
                        {
                            val = double.NaN;
                        }
                        else if (val <= -9.9E+37) // MIN_VALUE_LIMIT
                        {
                            val = double.NaN;
                        }
                        // Zero counts the same as NaN here: neither triggers a rescale.
                        bool data = val != 0 && !double.IsNaN(val);
                        series.Append(t, val);
                        if (!data)
                        {
                            // While a channel has produced only zeros or NaN, its title is drawn
                            // once, on the very first point, with the scale already stored.
                            if (!anyNonZeroNaNData[i] && series.Count == 1)
                            {
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], yAxesScales[i]);
                            }
                        }
                        else
                        {
                            // After the first real value only growth triggers a rescale: the range
                            // widens when the magnitude exceeds the axis maximum and never
                            // shrinks.
                            double currentMax = (double)YAxes[i].VisibleRange.Max;
                            bool rescale = false;
                            if (!anyNonZeroNaNData[i])
                            {
                                rescale = true;
                                anyNonZeroNaNData[i] = true;
                            }
                            else if (Math.Abs(val) > currentMax)
                            {
                                rescale = true;
                            }

                            if (rescale)
                            {
                                // Example with 8 Y divisions and an axis maximum of 4: val 37
                                // gives newMax 40, four divisions per side and scale 10, so the
                                // axis becomes -40 to 40 with ticks every 10. A first value of 0.3
                                // instead shrinks the maximum to 0.4 and the scale to 0.1.
                                double newMax = FindFirstHigherMax(Math.Abs(val), currentMax);
                                int numDivisions = NumYDivisions / 2;
                                double scale = newMax / numDivisions;
                                int exponent = 0;
                                double mantissa = 1.0;
                                SmartNumber.GetExpMantissa(scale, ref exponent, ref mantissa);
                                yAxesScales[i] = scale;

                                YAxes[i].VisibleRange = new DoubleRange(-newMax, newMax);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], scale);
                                YAxes[i].TickProvider = new CustomTickProvider(scale);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(sciWaveform.CalculateLabelScalingFactor(scale));
                            }
                        }
                    }
                    double xMin = (double)XAxis.VisibleRange.Min;
                    double xMax = (double)XAxis.VisibleRange.Max;
                    // The X window only moves forward; ComputeXAxisRange shifts it by 30 once t
                    // passes its right edge.
                    if (t > xMax)
                    {
                        XAxis.VisibleRange = ComputeXAxisRange(t);
                    }
                }
                catch (Exception e)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to set data values, an exception was caught", e);
                }
            });
        }

        /// <summary>
        /// Alternative reading handler: it fixes each axis range from the magnitude of the
        /// channel's first value and afterwards multiplies both bounds by ten whenever the stored
        /// points leave the range. Like SetDataValues it runs on the UI thread and reports
        /// exceptions through HandleError.
        /// </summary>
        public void SetDataValues1(IValueMap<SelmetraReadingID, double> valueMap)
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    double t = 0;
                    valueMap.TryGetValue(SelmetraReadingID.Time, out t);
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        double val = 0;
                        valueMap.TryGetValue(parameters[i], out val);
                        IDataSeries<double, double> series = (IDataSeries<double, double>)renderableSeries[i].DataSeries;
                        bool firstValue = series.Count == 0;
                        bool overflow = false;
                        // Overflowing values become NaN and are flagged so the first-value code
                        // below can give them a default range.
                        if (val >= 9.9E+37 || val <= -9.9E+37) // MAX_VALUE_LIMIT, MIN_VALUE_LIMIT
                        {
                            val = double.NaN;
                            overflow = true;
                        }
                        else
                        {
                            double seriesMin = (double)series.YMin;
                            double seriesMax = (double)series.YMax;
                            double axisMin = (double)YAxes[i].VisibleRange.Min;
                            double axisMax = (double)YAxes[i].VisibleRange.Max;
                            // The series statistics cover only earlier points, since val is
                            // appended at the end, so an out-of-range value widens the axis on the
                            // following packet. Example: range -4 to 4 with a stored 5.2 becomes
                            // -40 to 40, and the title uses (40 - -40) / 10 = 8.
                            if (!firstValue)
                            {
                                if (seriesMin < axisMin || seriesMax > axisMax)
                                {
                                    axisMin = ProperRound(axisMin * 10, selectedUnits[i]);
                                    axisMax = ProperRound(axisMax * 10, selectedUnits[i]);
                                    YAxes[i].VisibleRange = new DoubleRange(axisMin, axisMax);
                                    YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], (axisMax - axisMin) / 10);
                                    double labelFactor = sciWaveform.CalculateLabelScalingFactor(axisMax);
                                    YAxes[i].LabelProvider = new CustomLabelFormatter(labelFactor);
                                }
                            }
                        }

                        // The first value picks a symmetric range of half the Y divisions, by
                        // integer division, times a power of ten chosen from its magnitude; the
                        // branches cover zero, overflow and decade bands up to 1e9, and a larger
                        // first value leaves the axis as created.
                        if (firstValue)
                        {
                            double valAbs = Math.Abs(val);
                            double ye = numberOfYDivisions / 2;
                            double factor = 1;
                            double sFactor = 1;

                            // Zero gets a tiny range: with 8 divisions ye = 4 × 1e-6, so the axis
                            // spans ±4e-6; the second LabelProvider assignment replaces the first.
                            if (valAbs == 0)
                            {
                                sFactor = 1.0e-6;
                                factor = 1.0e6;
                                ye = ye * sFactor;
                                YAxes[i].LabelProvider = new CustomLabelFormatter(factor);
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], sFactor);
                                double maxY1 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor1 = sciWaveform.CalculateScalingFactor(maxY1 * 10);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor1);   // ij4wtr
                            }
                            else if (overflow || valAbs == 0)
                            {
                                ye = ye * factor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);
                                double minY2 = (double)YAxes[i].VisibleRange.Min;
                                double maxY2 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor2 = sciWaveform.CalculateScalingFactor(maxY2 * 10);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor2);   // ij4wtr
                            }
                            else if (valAbs >= 1 && valAbs <= 10)
                            {
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], sFactor);
                                double maxY4 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor4 = sciWaveform.CalculateScalingFactor(maxY4 * 10);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor4); // 2j9trg
                            }
                            else if (valAbs > 0 && valAbs < 1) 
                            {
                                // The loop counts decimal steps until the value reaches the
                                // shifted scale. Example: 0.03 steps to 0.1 and then 0.01 (div 2),
                                // so sFactor becomes 0.01, the range is ±0.04 for 8 divisions and
                                // labels use a factor of 1000. Counts of 5 to 7 use 1e-6; higher
                                // counts keep the loop's own sFactor.
                                int div = 0;
                                while ((valAbs / sFactor) < 1)
                                {
                                    sFactor /= 10;
                                    factor *= 10;
                                    div++;
                                }
                                if (div == 1)
                                {
                                    sFactor = .1;
                                    factor = 1000;
                                }
                                else if (div == 2)
                                {
                                    sFactor = .01;
                                    factor = 1000;
                                }
                                else if (div <= 3)
                                {
                                    sFactor = .001;
                                    factor = 1000;
                                }
                                else if (div <= 4)
                                {
                                    sFactor = .0001;
                                    factor = 10000;
                                }
                                else if (div < 5)
                                {
                                    sFactor = 1.0e-3;
                                    factor = 1.0e3;
                                }
                                else if (div < 8)
                                {
                                    sFactor = 1.0e-6;
                                    factor = 1.0e6;
                                }
                                ye = ye * sFactor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], sFactor);
                                double minY5 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor5 = sciWaveform.CalculateScalingFactor(minY5 * 10);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(factor);    // 2j45sa
                            }
                            else if (valAbs > 10 && valAbs <= 100)
                            {
                                // Each band above 10 shifts once by its own lower bound, so ye
                                // becomes half the divisions times that bound. Example: 37 gives
                                // factor 10 and a range of ±40.
                                int div = 0;
                                while ((valAbs * sFactor) > 10)
                                {
                                    sFactor /= 10;
                                    factor *= 10;
                                    div++;
                                }
                                ye = ye * factor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);
                                double minY11 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor6 = sciWaveform.CalculateScalingFactor(minY11 * 10);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor6);   // ij2k6s
                            }
                            else if (valAbs > 100 && valAbs <= 1000)
                            {
                                // Example: 370 exceeds 100 once, giving factor 100 and ±400 for 8
                                // divisions. From this band up, the axis maximum itself goes to
                                // CalculateScalingFactor, while the 10-to-100 band passed ten
                                // times it.
                                int div = 0;
                                while (valAbs * sFactor > 100)
                                {
                                    sFactor /= 100;
                                    factor *= 100;
                                    div++;
                                }
                                ye = ye * factor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);
                                double minY12 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor9 = sciWaveform.CalculateScalingFactor(minY12);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor9);   // 1J9Bn
                            }
                            else if (valAbs > 1000 && valAbs <= 10000)
                            {
                                int div = 0;
                                while (valAbs * sFactor > 1000)
                                {
                                    sFactor /= 1000;
                                    factor *= 1000;
                                    div++;
                                }
                                ye = ye * factor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);
                                double minY13 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor8 = sciWaveform.CalculateScalingFactor(minY13);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor8);  // 1jE4Ej
                            }
                            else if (valAbs > 10000 && valAbs <= 100000)
                            {
                                int div = 0;
                                while (valAbs * sFactor > 10000)
                                {
                                    sFactor /= 10000;
                                    factor *= 10000;
                                    div++;
                                }
                                ye = ye * factor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);

                                double minY16 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor15 = sciWaveform.CalculateScalingFactor(minY16);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor15);   //j4tFF
                            }
                            else if (valAbs > 100000 && valAbs <= 1000000)
                            {
                                int div = 0;
                                while (valAbs * sFactor > 100000)
                                {
                                    sFactor /= 100000;
                                    factor *= 100000;
                                    div++;
                                }
                                ye = ye * factor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);
                                double minY17 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor16 = sciWaveform.CalculateScalingFactor(minY17);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor16);  // 2SU9b
                            }
                            else if (valAbs > 1000000 && valAbs <= 10000000)
                            {
                                int div = 0;
                                while (valAbs * sFactor > 1000000)
                                {
                                    sFactor /= 1000000;
                                    factor *= 1000000;
                                    div++;
                                }
                                ye = ye * factor;

                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);
                                double minY18 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor18 = sciWaveform.CalculateScalingFactor(minY18);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor18); // 2ThZbP
                            }
                            else if (valAbs > 10000000 && valAbs <= 100000000)
                            {
                                int div = 0;
                                while (valAbs * sFactor > 10000000)
                                {
                                    sFactor /= 10000000;
                                    factor *= 10000000;
                                    div++;
                                }
                                ye = ye * factor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);
                                double minY19 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor20 = sciWaveform.CalculateScalingFactor(minY19);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor20);  // 2TzTKT
                            }
                            else if (valAbs > 100000000 && valAbs <= 1000000000)
                            {
                                int div = 0;
                                while (valAbs * sFactor > 100000000)
                                {
                                    sFactor /= 100000000;
                                    factor *= 100000000;
                                    div++;
                                }
                                ye = ye * factor;
                                YAxes[i].VisibleRange = new DoubleRange(-ye, ye);
                                YAxes[i].AxisTitle = sciWaveform.DrawAxisTitle((int)selectedUnits[i], factor);
                                double minY20 = (double)YAxes[i].VisibleRange.Max;
                                double scalingFactor21 = sciWaveform.CalculateScalingFactor(minY20);
                                YAxes[i].LabelProvider = new CustomLabelFormatter(scalingFactor21);   // 2TM7Rj
                            }

                            // The first value of channel 0 removes the last annotation, the
                            // Initializing text, and enables Stop; this handler has no
                            // firstDataPacket test and relies on the first-value check instead.
                            if (i == 0)
                            {
                                Annotations.RemoveAt(Annotations.Count - 1);
                                StopEnabled = true;
                            }
                        }

                        // Appended only after the axis is adjusted, so the new point is drawn
                        // against the final range.
                        series.Append(t, val);
                    }
                    // Recomputed on every packet, whereas SetDataValues calls ComputeXAxisRange
                    // only once t passes the right edge.
                    XAxis.VisibleRange = ComputeXAxisRange(t);
                }
                catch (Exception e)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to set data values, an exception was caught", e);
                }
            });
        }

        /// <summary>
        /// Marshals to the UI thread and routes any exception to HandleError.
        /// </summary>
        public void SetWaveform(Snapshot snapshot)
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    SetWaveformNow(snapshot);
                }
                catch (Exception e)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to set waveform, an exception was caught", e);
                }
            });
        }

        /// <summary>
        /// Rebuilds the whole chart from one snapshot: the helper is cleared, every waveform is
        /// added, the helper creates axes and series that are then exposed through this view
        /// model's properties, and dashed annotation lines replace the chart's own grid. An empty
        /// snapshot leaves the chart cleared.
        /// </summary>
        public void SetWaveformNow(Snapshot snapshot)
        {
            snapshotCount++;
            double xmax = 0;
            int xunit = 0;

            // Reset before counting, since the counts below accumulate for each snapshot.
            sciWaveform.LeftChannels = 0;
            sciWaveform.LeftReferenceChannels = 0;

            sciWaveform.ClearWaveforms();
            sciWaveform.ClearData();
            Annotations.Clear();

            bool dataFound = false;
            // xmax and xunit are overwritten for each waveform, so the X axis title uses the scale
            // and unit of the last one.
            foreach (var waveform in snapshot.Waveforms)
            {
                xmax = (double)waveform.XScale;
                xunit = (int)waveform.XUnit;
                sciWaveform.AddWaveform(waveform);
                dataFound = true;
            }

            if (dataFound)
            {
                foreach (var wf in sciWaveform.Waveforms)
                {
                    int? traceId = wf.TraceId;
                    // The helper's left channel and left reference channel counts are tallied from
                    // these fixed trace ids before it builds its data set.
                    if (traceId == 10 || traceId == 20 || traceId == 50 || traceId == 60)
                    {
                        sciWaveform.LeftChannels++;
                    }

                    traceId = wf.TraceId;
                    if (traceId == 13 || traceId == 23 || traceId == 53 || traceId == 63)
                    {
                        sciWaveform.LeftReferenceChannels++;
                    }
                }


                sciWaveform.CreateDataSetAndSeries(false);
                sciWaveform.ShowWaveforms();

                XAxis = sciWaveform.XAxis;
                YAxes = sciWaveform.YAxes;
                ChartModifier = sciWaveform.ChartModifier;
                RenderableSeries = sciWaveform.RenderableSeries;
                sciWaveform.Rescale();
                // Assigned again after Rescale so the binding is notified with the axes as they
                // stand after rescaling.
                YAxes = sciWaveform.YAxes;

                // The grid is drawn as annotations with NumXDivisions by NumYDivisions cells;
                // AddGridAnnotations reads YAxes[0], so the helper must have produced at least one
                // Y axis.
                HideRealChartGrid();
                AddGridAnnotations(NumXDivisions, NumYDivisions);

                // Add the title on the X axis
                XAxis.AxisTitle = sciWaveform.DrawAxisTitle(xunit, xmax);
                sciWaveform.ShowHideAllAxis(Visibility.Visible);

            } // if dataFound

            // The stop buttom is enabled after the first waveform
            if (snapshotCount == 1)
            {
                StopEnabled = true;
            }
        }

      

        /// <summary>
        /// Builds allChannels from the current parameters; ChannelNr is the chart position, not the
        /// device channel. It needs parameters and selectedResolution from ConfigurationOK, which
        /// have equal lengths.
        /// </summary>
        public void SetChannelInfo()
        {
            allChannels = new ObservableCollection<LogChannelInfo>();
            LogChannelInfo channelInfo = default(LogChannelInfo);
            for (int i = 0; i < parameters.Length; i++)
            {
                channelInfo = new LogChannelInfo();
                channelInfo.ChannelNr = i;
                channelInfo.YScale = 1.0f;
                channelInfo.YResolution = selectedResolution[i];
                allChannels.Add(channelInfo);
            }
        }

        /// <summary>
        /// Maps the seven listed ports to 0 to 6; any other value falls through as 0, the same as
        /// Port_A.
        /// </summary>
        private short ConvertSourceChannel(SelmetraSourceChannelID sourceID)
        {
            short source = 0;
            switch (sourceID)
            {
                case SelmetraSourceChannelID.Port_A:
                    source = 0;
                    break;
                case SelmetraSourceChannelID.Port_B:
                    source = 1;
                    break;
                case SelmetraSourceChannelID.Port_C:
                    source = 2;
                    break;
                case SelmetraSourceChannelID.Port_D:
                    source = 3;
                    break;
                case SelmetraSourceChannelID.Port_External:
                    source = 4;
                    break;
                case SelmetraSourceChannelID.Port_AB:
                    source = 5;
                    break;
                case SelmetraSourceChannelID.Port_BA:
                    source = 6;
                    break;
            }
            return source;
        }

        /// <summary>
        /// Stores one NotStored, record-view waveform header in DataStorage for each checked
        /// channel, under the given snapshot id. Unit and resolution come from the device reading
        /// at the channel's own index, with unit scales, a zero origin and the division counts
        /// currently in use.
        /// </summary>
        public void CreateWaveforms(Snapshot parentSnapshot)
        {
            short i = 0;
            for (int channel = 0; channel < NrOfChannels; channel++)
            {
                if (channelChecked[channel])
                {
                    Waveform waveform = new Waveform();

                    waveform.SnapshotId = parentSnapshot.SnapshotId;
                    waveform.Channel = (short)ConvertSourceChannel(measurementInfo.ReadingList[channel].SourceChannel);
                    waveform.TraceType = (int)SelmetraWaveformType.NotStored;
                    waveform.TimeStamp = DateTime.Now;

                    waveform.TraceResult = (int)WFMTrace.ValidTraceResult;
                    waveform.MiscSetup = (int)SelmetraWFMMiscSetup.RecordView;
                    waveform.OverLoad = Waveform.DOH_RangeOver;    //use the same over and under load as the device
                    waveform.UnderLoad = Waveform.DOH_RangeUnder;
                    waveform.Invalid = (int)EmptyWaveformData.DEFAULT_INVALID;
                    waveform.XUnit = (int)SelmetraUnitID.seconds;
                    waveform.YUnit = (short)measurementInfo.ReadingList[channel].Unit;
                    waveform.XDivisions = numberOfXDivisons;
                    waveform.YDivisions = numberOfYDivisions;
                    waveform.XScale = 1;
                    waveform.YScale = 1;
                    waveform.XStep = 1;
                    waveform.YStep = 1;
                    waveform.XZero = 0;
                    waveform.YZero = 0;
                    // Integer division: 2000 / 1000 = 2, so an interval that is not a whole number
                    // of seconds would be truncated.
                    waveform.XResolution = IntervalTime / 1000;
                    waveform.YResolution = (double)measurementInfo.ReadingList[channel].Resolution;
                    waveform.Xat0 = 0;
                    waveform.Yat0 = 0;

                    ViewModelLocator.DataStorage.AddWaveform(waveform);
                    i++;
                }
            }
        }

        public void StartDataLogging()
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    StartDataLoggingNow();
                }
                catch (Exception e)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to start data logging, an exception was caught", e);
                }
            });
        }

        /// <summary>
        /// Resets firstDataPacket before starting so the first packet of this run clears the
        /// Initializing text; parameters must already be set by ConfigurationOK.
        /// </summary>
        public void StartDataLoggingNow()
        {
            firstDataPacket = true;
            ViewModelLocator.UserInterfaceControl.StartDataLogging(IntervalTime, parameters);
            isRunning = true;
        }

        /// <summary>
        /// Resets snapshotCount so the first snapshot of this run enables Stop; unlike
        /// StartDataLogging it calls the control layer directly on the calling thread.
        /// </summary>
        public void StartWaveformLogging()
        {
            ViewModelLocator.UserInterfaceControl.StartWaveformLogging(IntervalTime);
            isRunning = true;
            snapshotCount = 0;
        }

        /// <summary>
        /// Stops logging and then removes the last annotation, which is the "Initializing" text
        /// while no data has arrived; once data has arrived it is left alone.
        /// </summary>
        public void CancelLogging()
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    StopLogging();
                    // The type check leaves grid LineAnnotations in place; a TextAnnotation at the
                    // end is the Initializing text only while no data has arrived.
                    if (Annotations.Count > 0 && Annotations[Annotations.Count - 1] is TextAnnotation)
                    {
                        Annotations.RemoveAt(Annotations.Count - 1);
                    }
                }
                catch (Exception e)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to cancel logging, an exception was caught", e);
                }
            });
        }

        /// <summary>
        /// Each call adds another TextBlock through AddExtraInfoSciChart; with no waveforms loaded
        /// it adds nothing.
        /// </summary>
        public void SciChartSurface_Rendered()
        {
            AddExtraInfoSciChart();
        }
        #endregion

        #region Cleanup

        public override void Cleanup()
        {
            base.Cleanup();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Keeps a 360-wide window: 0 to 360 while t &lt; 360, otherwise the current window moved
        /// right by 30 when t passes its end. Example: window 0 to 360 and t = 362 give 30 to 390;
        /// a t beyond 390 is caught up 30 at a time on later calls.
        /// </summary>
        private DoubleRange ComputeXAxisRange(double t)
        {
            double xMin = (double)XAxis.VisibleRange.Min;
            double xMax = (double)XAxis.VisibleRange.Max;

            if (t < WindowSize)
            {
                return new DoubleRange(0, WindowSize);
            }
            else if (t > (double)XAxis.VisibleRange.Max)
            {
                xMin = (double)XAxis.VisibleRange.Min + ShiftSize;
                xMax = (double)XAxis.VisibleRange.Max + ShiftSize;
            }
            return new DoubleRange(xMin, xMax);
        }

        /// <summary>
        /// Starts the reading chart from scratch: a fresh X axis at 0 to 360, empty series and axis
        /// collections, and cleared per-axis lists, which ShowChannels then refills in step.
        /// </summary>
        void CreateDataSetAndSeries()
        {
            CreateDefaultXAxis();
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            YAxes = new AxisCollection();

            yAxesScales.Clear();
            anyNonZeroNaNData.Clear();
        }

        /// <summary>
        /// Adds one axis and one series per entry of allChannels; with no entries the chart stays
        /// empty.
        /// </summary>
        void ShowChannels()
        {
            YAxes.Clear();
            renderableSeries.Clear();
            if (allChannels.Count == 0)
            {
                return;
            }
            foreach (var channelInfo in allChannels)
            {
                AddYAxis(channelInfo);
            }
        }

        /// <summary>
        /// Grows YAxes, yAxesScales, anyNonZeroNaNData and RenderableSeries by one entry each,
        /// which keeps index i aligned for SetDataValues. The series finds its axis through the id
        /// "AxisId" plus the chart position and keeps at most fifoSize points.
        /// </summary>
        private void AddYAxis(LogChannelInfo channelInfo)
        {
            int channelNr = channelInfo.ChannelNr;

            //Create and AppendData the Y Axis
            NumericAxis yAxis = CreateYAxis(channelNr);
            Visibility visible = Visibility.Visible;

            YAxes.Add(yAxis);
            yAxesScales.Add(1.0);
            anyNonZeroNaNData.Add(false);

            DataSeries<double, double> dataSeries = new XyDataSeries<double, double>();
            dataSeries.FifoCapacity = fifoSize;
            FastLineRenderableSeries rdSeries = new FastLineRenderableSeries()
            {
                Stroke = chartColors[channelNr],
                YAxisId = yAxis.Id,
                Visibility = visible,
                DataSeries = dataSeries
            };

            RenderableSeries.Add(rdSeries);

        }

        /// <summary>
        /// Derives a starting offset from the axis count; for exactly eight axes it also sets
        /// numberOfYDivisions to 9, which CreateYAxis and the range code read from then on. The
        /// loop reads each YScale and advances i.
        /// </summary>
        void CalculateYOffset()
        {
            int nrOfAxis = allChannels.Count;
            int i = 2;
            if (nrOfAxis == 6 || nrOfAxis == 7)
            {
                i = 7 - nrOfAxis;
            }
            if (nrOfAxis == 8)
            {
                numberOfYDivisions = 9;
                i = 0;
            }
            foreach (var channelInfo in allChannels)
            {
                double yScale = channelInfo.YScale;
                i++;
            }
        }

        /// <summary>
        /// Hides the panel and gives Setup back without touching the channel selection.
        /// </summary>
        private void ConfigurationCancel()
        {
            ConfigurationVisibility = Visibility.Collapsed;
            SetupEnabled = true;
        }

        /// <summary>
        /// In reading mode turns the checked boxes into parallel lists in channel order and
        /// prepares logging when at least one is checked. Example: channels 1 and 3 checked give
        /// parameters ReadingList[1].Id and ReadingList[3].Id, drawn at chart positions 0 and 1. In
        /// waveform mode, or with nothing checked, it only hides the panel and re-enables Setup.
        /// </summary>
        private void ConfigurationOK()
        {
            bool startLogging = false;
            if (dataChecked)
            {
                // Create parameters
                int n = 0;
                for (int i = 0; i < NrOfChannels; i++)
                {
                    if (channelChecked[i])
                    {
                        n++;
                    }
                }
                int j;
                selectedUnits.Clear();
                selectedResolution.Clear();
                // The first pass counts so parameters can be sized exactly before the second pass
                // fills it.
                parameters = new SelmetraReadingID[n];
                j = 0;
                for (int i = 0; i < NrOfChannels; i++)
                {
                    if (channelChecked[i])
                    {
                        selectedUnits.Add(measurementInfo.ReadingList[i].Unit);
                        selectedResolution.Add(measurementInfo.ReadingList[i].Resolution);
                        if (ViewModelLocator.UserInterfaceControl.SimulateData)
                        {
                            // Simulation requests the same reading id, True, for every channel.
                            parameters[j++] = SelmetraReadingID.True;  // just pick something for now....
                        }
                        else
                        {
                            parameters[j++] = measurementInfo.ReadingList[i].Id;
                        }
                    }
                }
                if (n > 0)
                {
                    PrepareLogging();
                    startLogging = true;
                }
            }
            ConfigurationVisibility = Visibility.Collapsed;
            // Setup stays disabled once logging is prepared; Start and Stop are both off until the
            // first data enables Stop.
            SetupEnabled = !startLogging;
            StartEnabled = false;
            StopEnabled = false;
        }

        /// <summary>
        /// Prepares either mode without starting acquisition. Simulation builds the reading chart
        /// and runs a one-second timer. Otherwise reading mode builds one axis and series per
        /// parameter and waveform mode keeps the current chart; both ask the control layer to
        /// prepare and add the Initializing overlay, which AddTextAnnotation pins to YAxes[0], so
        /// at least one Y axis must exist.
        /// </summary>
        private void PrepareLogging()
        {
            SetupEnabled = false;
            StartEnabled = false;
            if (ViewModelLocator.UserInterfaceControl.SimulateData)
            {
                CreateDataSetAndSeries();
                SetChannelInfo();
                ShowChannels();
                demoTimer = new System.Timers.Timer();
                demoTimer.Elapsed += new System.Timers.ElapsedEventHandler(DemoTimer_Elapsed);
                demoTimer.Interval = 1000;
                demoTimer.Enabled = true;
                isRunning = true;
            }
            else
            {
                if (dataChecked)
                {
                    CreateDataSetAndSeries();
                    SetChannelInfo();
                    ShowChannels();
                    ViewModelLocator.UserInterfaceControl.PrepareDataLogging();
                    AddTextAnnotation();
                }
                else
                {
                    ViewModelLocator.UserInterfaceControl.PrepareWaveformLogging();
                    AddTextAnnotation();
                }
            }
        }

        /// <summary>
        /// Resets the buttons for a new start and stops whichever source is active; in simulation
        /// it needs the timer created by PrepareLogging. Clearing isRunning lets
        /// ShowLogReadingsView refresh the channel list again.
        /// </summary>
        private void StopLogging()
        {
            SetupEnabled = true;
            StartEnabled = true;
            StopEnabled = false;
            if (ViewModelLocator.UserInterfaceControl.SimulateData)
            {
                demoTimer.Enabled = false;
                demoTimer = null;
            }
            else
            {
                if (dataChecked)
                {
                    ViewModelLocator.UserInterfaceControl.StopDataLogging();
                }
                else
                {
                    ViewModelLocator.UserInterfaceControl.StopWaveformLogging();
                }
            }
            isRunning = false;
        }

        /// <summary>
        /// Requests fresh measurement info from the control layer and opens the configuration
        /// panel, keeping Setup and Start off until a choice is confirmed or cancelled.
        /// </summary>
        void Setup()
        {
            ViewModelLocator.UserInterfaceControl.GetMeasurementInfo();
            ConfigurationVisibility = Visibility.Visible;
            SetupEnabled = false;
            StartEnabled = false;
        }

        /// <summary>
        /// Builds the label for one device channel, or an empty string when the device reports
        /// fewer readings. For channels 0 to 3: Ampere or Volt give unit alias plus translated
        /// characteristic, except the characteristic Diode, which gives the alias alone; unit None
        /// gives the characteristic alone; other units give the alias alone. A known port adds a
        /// prefix such as "1.A: ". Channels 4 to 9 use the translated reading id with a prefix such
        /// as "A: ".
        /// </summary>
        private string CreateChannelName(SelmetraMeasurementInfo measurementInfo, int channel)
        {
            string name = string.Empty;

            int totalChannels = measurementInfo.ReadingList.Count;
            if (channel < totalChannels)
            {
                MeasurementReadingType reading = measurementInfo.ReadingList[channel];
                SelmetraSourceChannelID id = reading.SourceChannel;
                string sourceN = string.Empty;
                switch (id)
                {
                    case SelmetraSourceChannelID.Port_A:
                        sourceN = "A";
                        break;
                    case SelmetraSourceChannelID.Port_B:
                        sourceN = "B";
                        break;
                    case SelmetraSourceChannelID.Port_C:
                        sourceN = "C";
                        break;
                    case SelmetraSourceChannelID.Port_D:
                        sourceN = "D";
                        break;
                    case SelmetraSourceChannelID.Port_External:
                        sourceN = "Ext";
                        break;
                    case SelmetraSourceChannelID.Port_AB:
                        sourceN = "AB";
                        break;
                    case SelmetraSourceChannelID.Port_BA:
                        sourceN = "BA";
                        break;
                }

                if (channel < 4)
                {
                    bool AorV = false;
                    bool measChar = false;
                    string channelUnit = reading.Unit.ToString();
                    string channelChar = reading.Characteristic.ToString();
                    if (channelUnit == SelmetraUnitID.Ampere.ToString() || channelUnit == SelmetraUnitID.Volt.ToString())
                    {
                        measChar = !(channelChar == "Diode");
                    }
                    else if (channelUnit == SelmetraUnitID.None.ToString())
                    {
                        AorV = true;
                    }

                    channelUnit = UnitConverter.ConvertUnitToAlias(reading.Unit);
                    channelChar = ViewModelLocator.TranslationControl.Translate(channelChar);

                    if (measChar)
                    {
                        name = channelUnit + channelChar;
                    }
                    else if (AorV)
                    {
                        name = channelChar;
                    }
                    else
                    {
                        name = channelUnit;
                    }

                    if (sourceN != string.Empty)
                    {
                        name = (channel + 1).ToString() + "." + sourceN + ": " + name;
                    }
                }
                else
                {
                    MeasurementReadingType mrt = measurementInfo.ReadingList[channel];
                    name = mrt.Id.ToString();
                    name = ViewModelLocator.TranslationControl.Translate(name);

                    if (sourceN != string.Empty)
                    {
                        name = sourceN + ": " + name;
                    }
                }
                return name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the reading's Active flag, false past the end of ReadingList. An active channel
        /// sets channelsEnabled; an inactive one is unchecked through its property setter, which
        /// also records it as last touched and reruns the cap check.
        /// </summary>
        private bool EnableChannel(SelmetraMeasurementInfo measurementInfo, int channel)
        {
            int totalChannels = measurementInfo.ReadingList.Count;
            bool channelActive = false;
            if (channel < totalChannels)
            {
                channelActive = measurementInfo.ReadingList[channel].Active;
            }
            if (channelActive)
            {
                channelsEnabled = true;
            }
            else
            {
                switch (channel)
                {
                    case 0:
                        Channel0Checked = false;
                        break;
                    case 1:
                        Channel1Checked = false;
                        break;
                    case 2:
                        Channel2Checked = false;
                        break;
                    case 3:
                        Channel3Checked = false;
                        break;
                    case 4:
                        Channel4Checked = false;
                        break;
                    case 5:
                        Channel5Checked = false;
                        break;
                    case 6:
                        Channel6Checked = false;
                        break;
                    case 7:
                        Channel7Checked = false;
                        break;
                    case 8:
                        Channel8Checked = false;
                        break;
                    case 9:
                        Channel9Checked = false;
                        break;
                }
            }
            return channelActive;
        }

        /// <summary>
        /// Enforces at most four checked channels by clearing the one touched last, then enables OK
        /// and Start when any channel is checked. The count is taken before the clearing, so with
        /// five checked it clears one and still enables both. Only the array entry and the
        /// notification are reset, not the setter, so no cascade runs.
        /// </summary>
        private void CheckNrOfChannelsSelected()
        {
            int nrChecked = 0;
            for (int i = 0; i < NrOfChannels; i++)
            {
                if (channelChecked[i])
                {
                    nrChecked++;
                }
            }
            if (nrChecked > 4)
            {
                channelChecked[lastChannelChecked] = false;
                RaisePropertyChanged("Channel" + lastChannelChecked + "Checked");
            }
            if (nrChecked == 0)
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

        /// <summary>
        /// Adds a large centred Initializing label in relative coordinates, anchored to the first Y
        /// axis. SetDataValues, SetDataValues1 and CancelLogging remove it as the final annotation,
        /// so nothing may be appended after it before data arrives.
        /// </summary>
        private void AddTextAnnotation()
        {
            TextAnnotation textAnnotationInit = new TextAnnotation();

            textAnnotationInit.Text = ViewModelLocator.TranslationControl.Translate("Initializing");
            textAnnotationInit.CoordinateMode = AnnotationCoordinateMode.Relative;
            textAnnotationInit.X1 = 0.5;
            textAnnotationInit.Y1 = 0.5;
            textAnnotationInit.HorizontalAnchorPoint = HorizontalAnchorPoint.Center;
            textAnnotationInit.VerticalAnchorPoint = VerticalAnchorPoint.Center;
            textAnnotationInit.YAxisId = YAxes[0].Id;
            textAnnotationInit.FontSize = 28;

            Annotations.Add(textAnnotationInit);
        }

        /// <summary>
        /// Replaces all annotations with dashed grid lines in relative coordinates. Example: 12 X
        /// divisions give 11 vertical lines at 1/12 to 11/12, and 8 Y divisions give 7 horizontal
        /// lines at 1/8 to 7/8. A division count of 1 gives no lines; every line is tied to
        /// YAxes[0].
        /// </summary>
        private void AddGridAnnotations(int majorXDivisions, int majorYDivisions)
        {
            
            Annotations.Clear();

            // Create the X axis lines
            LineAnnotation[] annVert = new LineAnnotation[majorXDivisions - 1];

            for (int i = 0; i < majorXDivisions - 1; i++)
            {
                double half = ((i + 1d) / majorXDivisions);

                annVert[i] = new LineAnnotation();
                Assert.NotNull(annVert[i], "AnnVert not available");

                annVert[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                annVert[i].YAxisId = YAxes[0].Id;
                annVert[i].X1 = half;
                annVert[i].X2 = half;
                annVert[i].Y1 = 0;
                annVert[i].Y2 = 1;
                annVert[i].StrokeThickness = 1;
                annVert[i].Stroke = new SolidColorBrush(Colors.Gray);
                annVert[i].StrokeDashArray = new DoubleCollection() { 1.0, 1.0 };

                Annotations.Add(annVert[i]);
            }

            // Create the Y axis annotation lines
            LineAnnotation[] annHor = new LineAnnotation[majorYDivisions - 1];

            for (int i = 0; i < majorYDivisions - 1; i++)
            {
                double half = (i + 1d) / majorYDivisions;

                annHor[i] = new LineAnnotation();
                Assert.NotNull(annHor[i], "AnnHor not available");

                annHor[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                annHor[i].YAxisId = YAxes[0].Id;

                annHor[i].X1 = 0;
                annHor[i].X2 = 1;
                annHor[i].Y1 = half;
                annHor[i].Y2 = half;
                annHor[i].StrokeThickness = 1;
                annHor[i].Stroke = new SolidColorBrush(Colors.Gray);
                annHor[i].StrokeDashArray = new DoubleCollection() { 1.0, 1.0 };
                Annotations.Add(annHor[i]);
            }
        }

        /// <summary>
        /// Only the X axis and the first Y axis lose their grid lines; any further Y axes keep
        /// their own settings.
        /// </summary>
        private void HideRealChartGrid()
        {
            // Hide the chart's real grid lines
            XAxis.DrawMajorGridLines = false;
            XAxis.DrawMinorGridLines = false;
            if (YAxes.Count > 0)
            {
                YAxes[0].DrawMajorGridLines = false;
                YAxes[0].DrawMinorGridLines = false;
            }
        }

        /// <summary>
        /// Writes the horizontal offset of the first waveform, scaled and followed by its unit, as
        /// a label at the top left of the X axis overlay canvas. For a scope record it shows the
        /// start of the visible X range as minutes, seconds and milliseconds instead: a minimum of
        /// 75.5 gives "01:15:500". Nothing is added without waveforms or without an axis canvas.
        /// </summary>
        private void AddExtraInfoSciChart()
        {
            if (sciWaveform.Waveforms == null || sciWaveform.Waveforms.Count == 0)
            {
                return;
            }

            string presentString = string.Empty;
          
            if (sciWaveform.Waveforms != null && sciWaveform.Waveforms.Count > 0)
            {
                int xUnit = (int)sciWaveform.Waveforms[0].XUnit;
                double xScale = (double)sciWaveform.Waveforms[0].XScale;

                double factor = sciWaveform.CalculateScalingFactor(xScale);
                string divString = sciWaveform.CalculateUnit(xUnit, xScale, false, false);
                double xZero = (double)sciWaveform.Waveforms[0].XZero * factor;
                presentString = xZero.ToString("F1") + " " + divString;

                if (sciWaveform.WaveformIsScopeRecord(sciWaveform.Waveforms[0]))
                {
                    if (XAxis != null)
                    {
                        TimeSpan tSpan = TimeSpan.FromSeconds((double)XAxis.VisibleRange.Min);
                        presentString = " " + tSpan.ToString(@"mm\:ss\:fff") + " ";
                    }
                }
            }

            TextBlock text = new TextBlock()
            {
                Text = presentString,
                Foreground = defaultBrush,
                Background = defaultBackgroundBrush,
            };

            Canvas.SetTop(text, 10);
            Canvas.SetLeft(text, 0);
            if (XAxis != null && XAxis.ModifierAxisCanvas != null)
            {
                XAxis.ModifierAxisCanvas.Children.Add(text);
            }
        }

        /// <summary>
        /// Reads the division counts from the connected device, or uses 12 by 8 without one, then
        /// resets to the default X axis and a single Y axis for position 0, with yAxesScales and
        /// anyNonZeroNaNData at one entry each. Both Show methods start from this chart.
        /// </summary>
        void SetupInitialChart()
        {
            if (ViewModelLocator.ConnectedDevice != null)
            {
                numberOfXDivisons = ViewModelLocator.ConnectedDevice.DeviceScreenXDivisions;
                numberOfYDivisions = ViewModelLocator.ConnectedDevice.DeviceScreenYDivisions;
            }
            else
            {
                numberOfXDivisons = 12;
                numberOfYDivisions = 8;
            } 

            double yMax = numberOfYDivisions / 2;

            CreateDefaultXAxis();
            YAxes = new AxisCollection();
            yAxesScales.Clear();
            anyNonZeroNaNData.Clear();
            YAxes.Add(CreateYAxis(0)); // Zero
            yAxesScales.Add(1.0);
            anyNonZeroNaNData.Add(false);

        }

        /// <summary>
        /// X axis with a fixed 0 to 360 window and a tick every 30; AutoRange.Never means only
        /// ComputeXAxisRange and the waveform path move it. Its title is fixed text.
        /// </summary>
        private void CreateDefaultXAxis()
        {
            NumericAxis xAxis = new NumericAxis()
            {
                AxisBandsFill = Colors.Transparent,
                TextFormatting = "0.###",
                AxisTitle = "30s/div",
                DrawMajorGridLines = true,
                DrawMinorGridLines = false,
                DrawMajorTicks = true,
                DrawMinorTicks = false,
                BorderThickness = new Thickness(1, 0, 0, 0),
                AutoTicks = false,
                MajorDelta = ShiftSize,
                MinorDelta = 10,
                DrawLabels = true,
                VisibleRange = new DoubleRange(0, WindowSize),
                AutoRange = AutoRange.Never,
                TickProvider = new CustomTickProvider(ShiftSize),
                LabelProvider = new CustomLabelFormatter(1)    // ij28zxs
            };

            XAxis = xAxis;
        }

       /// <summary>
       /// Y axis for one chart position, identified as "AxisId" plus the position so series and
       /// annotations can refer to it. The range is plus or minus half the Y divisions by integer
       /// division: 8 gives ±4 and 9 also gives ±4. Its colors come from chartBrushes, so the
       /// position must be 0 to 3.
       /// </summary>
       private NumericAxis CreateYAxis(int channelNr)
        {
            int yndiv = numberOfYDivisions / 2;
            string id = string.Format("AxisId{0}", channelNr);

            NumericAxis yAxis = new NumericAxis()
            {
                AxisBandsFill = Colors.Transparent,
                TextFormatting = "0",
                TickTextBrush = chartBrushes[channelNr],
                BorderBrush = chartBrushes[channelNr],
                AxisTitle= "",
                AxisAlignment = AxisAlignment.Left,
                Id = id,
                DrawMajorGridLines = true,
                DrawMinorGridLines = false,
                DrawMajorTicks = true,
                DrawMinorTicks = false,
                MinorsPerMajor = 1,
                BorderThickness = new Thickness(0, 0, 1, 0),
                AutoTicks = true,
                MajorDelta = 1,
                VisibleRange = new DoubleRange(-yndiv, yndiv),
                AutoRange = AutoRange.Never,
                TickProvider = new CustomTickProvider(1),    // ij46pu
            };

            return yAxis;
        }

       /// <summary>
       /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread; the
       /// chart-updating entry points in this class marshal through Application.Current.Dispatcher.
       /// </summary>
       private void DemoTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

        }
        #endregion
    }
}
