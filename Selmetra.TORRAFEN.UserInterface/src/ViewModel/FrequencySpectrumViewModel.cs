/*
 * Drives a WPF spectrum chart for one or two selected snapshots. Their waveforms go into a shared
 * SciSpectrumform helper, whose axes, series and modifiers become bound properties. Dashed grid
 * lines, two draggable cursors and a trigger arrow are laid over them. ShowSnapshots fills the
 * snapshot list and raises SetSelectedListEvent; the selection comes back through
 * SelectionChangedCommand, which clears and rebuilds the chart. Annotations are found by position
 * (grid lines, left cursor, right cursor, trigger), so the index properties must match the order
 * in which SelectionChanged adds them. Cursor readouts are recomputed from the selected series at
 * each cursor's X value and published as strings.
 */
#region "  Using  "

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using C1.WPF.Theming;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.FFT;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Configuration;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.Utility;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Numerics;

#endregion

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{

    public class FrequencySpectrumViewModel : ViewModelBase
    {
        /// <summary>
        /// These are column widths for the cursor time readout. TimeColumnWidth compares a new
        /// width against the short value to choose the matching DatablockRow2W.
        /// </summary>
        private const int SHORT_TIME_COLUMN_WIDTH = 70;
        private const int LONG_TIME_COLUMN_WIDTH = 180;
        /// <summary>
        /// These are the DatablockRow2W values paired with the short time column width and with any
        /// other width; TimeColumnWidth picks between them.
        /// </summary>
        private const int SHORT_DATABLOCK_ROW_2_W = 40;
        private const int LONG_DATABLOCK_ROW_2_W = 70;
        /// <summary>
        /// The logger is shared by all instances; CopyToClipboard writes clipboard failures to it.
        /// </summary>
        private static readonly ILogger log = Logger.GetLogger(2);

        /// <summary>
        /// SelectionChanged takes this axis from the helper. AddAnnotations, ShowHideCursorInfo and
        /// HideRealChartGrid read it, so they need a chart to have been built first.
        /// </summary>
        private NumericAxis xAxis;
        private AxisCollection yAxes;
        private ObservableCollection<IRenderableSeries> renderableSeries;
        private ModifierGroup chartModifier;
        private bool cursorChecked;
        private bool zoomChecked;
        private string cursorX1;
        private string cursorX2;
        private string cursorDX;
        private string cursorX1Time;
        private string cursorX2Time;
        private string cursorY1Min;
        private string cursorY2Min;
        private string cursorDYMin;
        private string cursorY1Max;
        private string cursorY2Max;
        private string cursorDYMax;
        private string cursorY1Avg;
        private string cursorY2Avg;
        private string cursorDYAvg;
        private string datablockName;
        private string datablockDate;
        private string datablockTime;
        private string datablockYScaleValue;
        private string datablockYScaleUnit;
        private string datablockYat50Value;
        private string datablockYat50Unit;
        private string datablockXScaleValue;
        private string datablockXScaleUnit;
        private string datablockXat0Value;
        private string datablockXat0Unit;
        private string datablockXSizeSelected;
        private string datablockXSizeTotal;
        private string datablockMaximumValue;
        private string datablockMinimumValue;
        /// <summary>
        /// This is the index into RenderableSeries of the series the readouts were last computed
        /// for. SelectionChanged and hiding the cursors reset it to 0.
        /// SeriesSelectionModifier_SelectionChanged selects it again when a click leaves no series
        /// selected.
        /// </summary>
        private int oldSelectedSerie;
        /// <summary>
        /// This holds the left-button state from the previous cursor mouse-move event, so the
        /// handler can detect a press followed by a release.
        /// </summary>
        private MouseButtonState lastState;

        private string comments = string.Empty;
        /// <summary>
        /// Until FFTVisibility becomes Visible, VisibleRangeChanged returns at once.
        /// </summary>
        private Visibility ffTVisibility = Visibility.Hidden;
        private Visibility cursorInfoVisibility = Visibility.Collapsed;
        /// <summary>
        /// Channel buttons use slots 0 to 3 for the first snapshot's channels and 4 to 7 for the
        /// second's; channelChecked and channelName use the same layout.
        /// </summary>
        private Visibility[] channelVisibility = new Visibility[8];
        private Visibility buttonsCenterVisibility = Visibility.Hidden;
        private Visibility sciChartVisibility = Visibility.Hidden;
        private Visibility zoomButtonsVisibility = Visibility.Hidden;
        private bool copyButtonEnable = true;
        private bool[] channelChecked = new bool[8];
        private string[] channelName = new string[8];
        /// <summary>
        /// The axes and grid backing fields hold the inverse of the bound AxesChecked and
        /// GridChecked values. ShowHideAxes and ShowHideGrid read the fields, so a true field means
        /// shown.
        /// </summary>
        private bool axesChecked = true;
        private bool gridChecked = true;
        /// <summary>
        /// CheckXaxisComponents sets this when two snapshots are shown. When it is false, the X
        /// axis gets a blank title and no trigger arrow is drawn.
        /// </summary>
        private bool isXaxisTheSame = true;
        private ObservableCollection<SnapshotModel> snapshots = new ObservableCollection<SnapshotModel>();
        /// <summary>
        /// The helper owns the waveforms, data series, axes and modifiers. After loading waveforms,
        /// SelectionChanged assigns its XAxis, YAxes, ChartModifier and RenderableSeries to the
        /// bound properties.
        /// </summary>
        private SciSpectrumform sciWaveform = new SciSpectrumform("FrequencySpectrumViewModel");
        /// <summary>
        /// The collection holds grid lines first, then the two cursors, then the trigger arrow, in
        /// that order; the index properties below depend on it.
        /// </summary>
        private AnnotationCollection annotations = new AnnotationCollection();
        private int timeColumnWidth = 180;
        private int datablockRow2W = 60;
        /// <summary>
        /// ShowSnapshots and AddSelectedSnapshotIds each leave exactly one id here before raising
        /// SetSelectedListEvent.
        /// </summary>
        private List<long> selectedSnapshotIDsNew = new List<long>();
        private Brush defaultBrush = Brushes.Black;
        private Brush defaultBackgroundBrush = new SolidColorBrush(Color.FromRgb(249, 249, 249));
        /// <summary>
        /// SelectionChanged fills this list only when one or two items are selected; with any other
        /// count it keeps its previous contents.
        /// </summary>
        private List<SnapshotModel> selectedSnapShotModels = new List<SnapshotModel>();
        /// <summary>
        /// The division counts are overwritten by each waveform loaded, so the last one decides
        /// them. They set how many grid lines exist and therefore where the cursor and trigger
        /// annotations sit.
        /// </summary>
        private int numberOfYDivisions = 10;
        private int numberOfXDivisions = 12;

        /// <summary>
        /// Grid lines fill indexes 0 to numberOfXDivisions + numberOfYDivisions - 1: X divisions
        /// minus one vertical lines plus Y divisions plus one horizontal lines. The left cursor
        /// comes straight after them. With 12 X and 10 Y divisions there are 11 + 11 = 22 grid
        /// lines, so the left cursor is 22, the right cursor 23, the trigger 24, and there are 25
        /// annotations in all.
        /// </summary>
        private int CursorAnnotationLeftIndex
        {
            get { return numberOfYDivisions - 1 + (numberOfXDivisions + 1); }
        }

        private int CursorAnnotationRightIndex
        {
            get { return CursorAnnotationLeftIndex + 1; }
        }

        private int TriggerAnnotationIndex
        {
            get { return CursorAnnotationRightIndex + 1; }
        }

        /// <summary>
        /// This equals the left cursor index, because the grid lines occupy every slot before it.
        /// </summary>
        private int NumGridAnotations
        {
            get { return CursorAnnotationLeftIndex; }
        }

        /// <summary>
        /// AddTriggerAnnotation treats this count as meaning the trigger already exists.
        /// AddAnnotations only adds cursors while the count does not exceed it.
        /// </summary>
        private int NumAllAnnotations
        {
            get { return TriggerAnnotationIndex + 1; }
        }

        /// <summary>
        /// This method only stores the division counts; the grid and the index properties use them
        /// later. It must therefore run before AddGridAnnotations, and calling it after annotations
        /// exist shifts every index.
        /// </summary>
        private void SetupAnnotations(int xDiv, int yDiv)
        {
            numberOfXDivisions = xDiv;
            numberOfYDivisions = yDiv;
        }

        /// <summary>
        /// The event starts with an empty handler, so Invoke never meets a null delegate. It is
        /// raised after SelectedSnapshotIDsNew has been replaced.
        /// </summary>
        public event EventHandler SetSelectedListEvent = (s, e) => { };

        /// <summary>
        /// The chart collections start empty rather than null, so bindings and SelectionChanged
        /// have objects to work with before the first waveform load.
        /// </summary>
        public FrequencySpectrumViewModel()
        {
            SelectionChangedCommand = new RelayCommand<IList>(SelectionChanged);
            ShowHideWFCommand = new RelayCommand<object>(ShowHideWF);
            CursorCommand = new RelayCommand(ShowHideCursorInfo);
            CopyCommand = new RelayCommand(CopyToClipboard);
            AxesCommand = new RelayCommand(ShowHideAxes);
            GridCommand = new RelayCommand(ShowHideGrid);
            ZoomCommand = new RelayCommand(EnableDisableZoom);
            ZoomInCommand = new RelayCommand(ZoomIn);
            ZoomOutCommand = new RelayCommand(ZoomOut);

            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            YAxes = new AxisCollection();

            ChartModifier = new ModifierGroup();
        }

        private SnapshotCollectionModel model;

        /// <summary>
        /// The model is created on first access from the shared data storage; ShowSnapshots asks it
        /// for replay snapshots.
        /// </summary>
        public SnapshotCollectionModel Model => model ?? (model = new SnapshotCollectionModel(ViewModelLocator.DataStorage));

        public RelayCommand<IList> SelectionChangedCommand
        {
            get;
            private set;
        }

        public RelayCommand<object> ShowHideWFCommand
        {
            get;
            private set;
        }

        public RelayCommand CursorCommand
        {
            get;
            private set;
        }

        public RelayCommand CopyCommand
        {
            get;
            private set;
        }

        public RelayCommand AxesCommand
        {
            get;
            private set;
        }

        public RelayCommand GridCommand
        {
            get;
            private set;
        }

        public RelayCommand ZoomCommand
        {
            get;
            private set;
        }

        public RelayCommand ZoomInCommand
        {
            get;
            private set;
        }

        public RelayCommand ZoomOutCommand
        {
            get;
            private set;
        }

        public int DatablockRow2W
        {
            get { return datablockRow2W; }
            set
            {
                datablockRow2W = value;
                RaisePropertyChanged("DatablockRow2W");
            }
        }

        /// <summary>
        /// Setting 70 (SHORT_TIME_COLUMN_WIDTH) also sets DatablockRow2W to 40; any other width,
        /// such as 180, sets it to 70. The row width is notified before TimeColumnWidth itself.
        /// </summary>
        public int TimeColumnWidth
        {
            get { return timeColumnWidth; }
            set
            {
                timeColumnWidth = value;
                if (value == SHORT_TIME_COLUMN_WIDTH)
                {
                    DatablockRow2W = SHORT_DATABLOCK_ROW_2_W;
                }
                else
                {
                    DatablockRow2W = LONG_DATABLOCK_ROW_2_W;
                }
                RaisePropertyChanged("TimeColumnWidth");
            }
        }

        public string CursorDX
        {
            get { return cursorDX; }
            set
            {
                cursorDX = value;
                RaisePropertyChanged("CursorDX");
            }
        }

        public string CursorDYMin
        {
            get { return cursorDYMin; }
            set
            {
                cursorDYMin = value;
                RaisePropertyChanged("CursorDYMin");
            }
        }

        public string CursorDYMax
        {
            get { return cursorDYMax; }
            set
            {
                cursorDYMax = value;
                RaisePropertyChanged("CursorDYMax");
            }
        }

        public string CursorDYAvg
        {
            get { return cursorDYAvg; }
            set
            {
                cursorDYAvg = value;
                RaisePropertyChanged("CursorDYAvg");
            }
        }

        public string CursorX1
        {
            get { return cursorX1; }
            set
            {
                cursorX1 = value;
                RaisePropertyChanged("CursorX1");
            }
        }

        public string CursorY1Min
        {
            get { return cursorY1Min; }
            set
            {
                cursorY1Min = value;
                RaisePropertyChanged("CursorY1Min");
            }
        }

        public string CursorY1Max
        {
            get { return cursorY1Max; }
            set
            {
                cursorY1Max = value;
                RaisePropertyChanged("CursorY1Max");
            }
        }

        public string CursorY1Avg
        {
            get { return cursorY1Avg; }
            set
            {
                cursorY1Avg = value;
                RaisePropertyChanged("CursorY1Avg");
            }
        }

        public string CursorX2
        {
            get { return cursorX2; }
            set
            {
                cursorX2 = value;
                RaisePropertyChanged("CursorX2");
            }
        }

        public string CursorY2Min
        {
            get { return cursorY2Min; }
            set
            {
                cursorY2Min = value;
                RaisePropertyChanged("CursorY2Min");
            }
        }

        public string CursorY2Max
        {
            get { return cursorY2Max; }
            set
            {
                cursorY2Max = value;
                RaisePropertyChanged("CursorY2Max");
            }
        }

        public string CursorY2Avg
        {
            get { return cursorY2Avg; }
            set
            {
                cursorY2Avg = value;
                RaisePropertyChanged("CursorY2Avg");
            }
        }

        /// <summary>
        /// Replacing the collection discards the index layout the cursor and trigger lookups rely
        /// on. ClearAllData empties the existing collection instead.
        /// </summary>
        public AnnotationCollection Annotations
        {
            get { return annotations; }
            set
            {
                annotations = value;
                RaisePropertyChanged("Annotations");
            }
        }

        public NumericAxis XAxis
        {
            get { return xAxis; }
            set
            {
                xAxis = value;
                RaisePropertyChanged("XAxis");
            }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return renderableSeries; }
            set
            {
                renderableSeries = value;
                RaisePropertyChanged("RenderableSeries");
            }
        }

        public AxisCollection YAxes
        {
            get { return yAxes; }
            set
            {
                yAxes = value;
                RaisePropertyChanged("YAxes");
            }
        }

        public ModifierGroup ChartModifier
        {
            get { return chartModifier; }
            set
            {
                chartModifier = value;
                RaisePropertyChanged("ChartModifier");
            }
        }

        public Visibility SciChartVisibility
        {
            get { return sciChartVisibility; }
            set
            {
                sciChartVisibility = value;
                RaisePropertyChanged("SciChartVisibility");
            }
        }

        public Visibility FFTVisibility
        {
            get { return ffTVisibility; }
            set
            {
                ffTVisibility = value;
                RaisePropertyChanged("FFTVisibility");
            }
        }

        public bool CopyButtonEnable
        {
            get { return copyButtonEnable; }
            set
            {
                copyButtonEnable = value;
                RaisePropertyChanged("CopyButtonEnable");
            }
        }

        public Visibility CursorInfoVisibility
        {
            get { return cursorInfoVisibility; }
            set
            {
                cursorInfoVisibility = value;
                RaisePropertyChanged("CursorInfoVisibility");
            }
        }

        /// <summary>
        /// The backing field holds the inverse of the bound value: setting CursorChecked to true
        /// stores false, which ShowHideCursorInfo treats as cursors hidden. CopyButtonEnable
        /// follows the backing field, so copying is enabled only while that field says the cursors
        /// are shown.
        /// </summary>
        public bool CursorChecked
        {
            get { return !cursorChecked; }
            set
            {
                cursorChecked = !value;
                RaisePropertyChanged("CursorChecked");

                CopyButtonEnable = cursorChecked;
            }
        }

        /// <summary>
        /// This stores the inverse of the bound value; ShowHideAxes shows the axes while the field
        /// is true.
        /// </summary>
        public bool AxesChecked
        {
            get { return !axesChecked; }
            set
            {
                axesChecked = !value;
                RaisePropertyChanged("AxesChecked");
            }
        }

        /// <summary>
        /// This stores the inverse of the bound value; ShowHideGrid shows the grid annotations
        /// while the field is true.
        /// </summary>
        public bool GridChecked
        {
            get { return !gridChecked; }
            set
            {
                gridChecked = !value;
                RaisePropertyChanged("GridChecked");
            }
        }

        /// <summary>
        /// This stores the inverse of the bound value; EnableDisableZoom turns zoom and X-axis
        /// dragging on while the field is true.
        /// </summary>
        public bool ZoomChecked
        {
            get { return !zoomChecked; }
            set
            {
                zoomChecked = !value;
                RaisePropertyChanged("ZoomChecked");
            }
        }

        /// <summary>
        /// The eight channel Checked properties read and write channelChecked slots 0 to 7.
        /// UpdateChannelButtons sets all of them to true, and ShowHideWF flips one at a time.
        /// </summary>
        public bool LeftChannelAChecked
        {
            get { return channelChecked[0]; }
            set
            {
                channelChecked[0] = value;
                RaisePropertyChanged("LeftChannelAChecked");
            }
        }

        public bool LeftChannelBChecked
        {
            get { return channelChecked[1]; }
            set
            {
                channelChecked[1] = value;
                RaisePropertyChanged("LeftChannelBChecked");
            }
        }

        public bool LeftChannelCChecked
        {
            get { return channelChecked[2]; }
            set
            {
                channelChecked[2] = value;
                RaisePropertyChanged("LeftChannelCChecked");
            }
        }

        public bool LeftChannelDChecked
        {
            get { return channelChecked[3]; }
            set
            {
                channelChecked[3] = value;
                RaisePropertyChanged("LeftChannelDChecked");
            }
        }

        /// <summary>
        /// Visibility slots 0 to 3 belong to the first snapshot's channels; UpdateChannelButtons
        /// writes all eight slots through these setters.
        /// </summary>
        public Visibility LeftChannelAVisibility
        {
            get { return channelVisibility[0]; }
            set
            {
                channelVisibility[0] = value;
                RaisePropertyChanged("LeftChannelAVisibility");
            }
        }

        public Visibility LeftChannelBVisibility
        {
            get { return channelVisibility[1]; }
            set
            {
                channelVisibility[1] = value;
                RaisePropertyChanged("LeftChannelBVisibility");
            }
        }

        public Visibility LeftChannelCVisibility
        {
            get { return channelVisibility[2]; }
            set
            {
                channelVisibility[2] = value;
                RaisePropertyChanged("LeftChannelCVisibility");
            }
        }

        public Visibility LeftChannelDVisibility
        {
            get { return channelVisibility[3]; }
            set
            {
                channelVisibility[3] = value;
                RaisePropertyChanged("LeftChannelDVisibility");
            }
        }

        /// <summary>
        /// Slots 4 to 7 of channelChecked belong to the second snapshot's channels.
        /// </summary>
        public bool RightChannelAChecked
        {
            get { return channelChecked[4]; }
            set
            {
                channelChecked[4] = value;
                RaisePropertyChanged("RightChannelAChecked");
            }
        }

        public bool RightChannelBChecked
        {
            get { return channelChecked[5]; }
            set
            {
                channelChecked[5] = value;
                RaisePropertyChanged("RightChannelBChecked");
            }
        }

        public bool RightChannelCChecked
        {
            get { return channelChecked[6]; }
            set
            {
                channelChecked[6] = value;
                RaisePropertyChanged("RightChannelCChecked");
            }
        }

        public bool RightChannelDChecked
        {
            get { return channelChecked[7]; }
            set
            {
                channelChecked[7] = value;
                RaisePropertyChanged("RightChannelDChecked");
            }
        }

        public Visibility RightChannelAVisibility
        {
            get { return channelVisibility[4]; }
            set
            {
                channelVisibility[4] = value;
                RaisePropertyChanged("RightChannelAVisibility");
            }
        }

        public Visibility RightChannelBVisibility
        {
            get { return channelVisibility[5]; }
            set
            {
                channelVisibility[5] = value;
                RaisePropertyChanged("RightChannelBVisibility");
            }
        }

        public Visibility RightChannelCVisibility
        {
            get { return channelVisibility[6]; }
            set
            {
                channelVisibility[6] = value;
                RaisePropertyChanged("RightChannelCVisibility");
            }
        }

        public Visibility RightChannelDVisibility
        {
            get { return channelVisibility[7]; }
            set
            {
                channelVisibility[7] = value;
                RaisePropertyChanged("RightChannelDVisibility");
            }
        }

        /// <summary>
        /// ShowSnapshots clears and refills this collection in place, so a collection assigned here
        /// is the one it refills.
        /// </summary>
        public ObservableCollection<SnapshotModel> Snapshots
        {
            get { return snapshots; }
            set
            {
                snapshots = value;
                RaisePropertyChanged("Snapshots");
            }
        }

        public Visibility ButtonsCenterVisibility
        {
            get { return buttonsCenterVisibility; }
            set
            {
                buttonsCenterVisibility = value;
                RaisePropertyChanged("ButtonsCenterVisibility");
            }
        }

        public Visibility ZoomButtonsVisibility
        {
            get { return zoomButtonsVisibility; }
            set
            {
                zoomButtonsVisibility = value;
                RaisePropertyChanged("ZoomButtonsVisibility");
            }
        }

        /// <summary>
        /// The setter raises no change notification; listeners learn of changes through
        /// SetSelectedListEvent.
        /// </summary>
        public List<long> SelectedSnapshotIDsNew
        {
            get { return selectedSnapshotIDsNew; }
            set { selectedSnapshotIDsNew = value; }
        }

        /// <summary>
        /// The names are only read from and written back into channelName. UpdateChannelButtons
        /// assigns each name to itself to raise its notification.
        /// </summary>
        public string LeftChannel0Name
        {
            get { return channelName[0]; }
            set
            {
                channelName[0] = value;
                RaisePropertyChanged("LeftChannel0Name");
            }
        }

        public string LeftChannel1Name
        {
            get { return channelName[1]; }
            set
            {
                channelName[1] = value;
                RaisePropertyChanged("LeftChannel1Name");
            }
        }

        public string LeftChannel2Name
        {
            get { return channelName[2]; }
            set
            {
                channelName[2] = value;
                RaisePropertyChanged("LeftChannel2Name");
            }
        }

        public string LeftChannel3Name
        {
            get { return channelName[3]; }
            set
            {
                channelName[3] = value;
                RaisePropertyChanged("LeftChannel3Name");
            }
        }

        public string RightChannel0Name
        {
            get { return channelName[4]; }
            set
            {
                channelName[4] = value;
                RaisePropertyChanged("RightChannel0Name");
            }
        }

        public string RightChannel1Name
        {
            get { return channelName[5]; }
            set
            {
                channelName[5] = value;
                RaisePropertyChanged("RightChannel1Name");
            }
        }

        public string RightChannel2Name
        {
            get { return channelName[6]; }
            set
            {
                channelName[6] = value;
                RaisePropertyChanged("RightChannel2Name");
            }
        }

        public string RightChannel3Name
        {
            get { return channelName[7]; }
            set
            {
                channelName[7] = value;
                RaisePropertyChanged("RightChannel3Name");
            }
        }

        /// <summary>
        /// This is an empty string unless the time-stamp path of the cursor update runs, and
        /// FormatString(0) when no series is selected.
        /// </summary>
        public string CursorX1Time
        {
            get { return cursorX1Time; }
            set
            {
                cursorX1Time = value;
                RaisePropertyChanged("CursorX1Time");
            }
        }

        public string CursorX2Time
        {
            get { return cursorX2Time; }
            set
            {
                cursorX2Time = value;
                RaisePropertyChanged("CursorX2Time");
            }
        }

        public string DatablockName
        {
            get { return datablockName; }
            set
            {
                datablockName = value;
                RaisePropertyChanged("DatablockName");
            }
        }

        public string DatablockDate
        {
            get { return datablockDate; }
            set
            {
                datablockDate = value;
                RaisePropertyChanged("DatablockDate");
            }
        }

        public string DatablockTime
        {
            get { return datablockTime; }
            set
            {
                datablockTime = value;
                RaisePropertyChanged("DatablockTime");
            }
        }

        public string DatablockYScaleValue
        {
            get { return datablockYScaleValue; }
            set
            {
                datablockYScaleValue = value;
                RaisePropertyChanged("DatablockYScaleValue");
            }
        }

        public string DatablockYScaleUnit
        {
            get { return datablockYScaleUnit; }
            set
            {
                datablockYScaleUnit = value;
                RaisePropertyChanged("DatablockYScaleUnit");
            }
        }

        public string DatablockYat50Value
        {
            get { return datablockYat50Value; }
            set
            {
                datablockYat50Value = value;
                RaisePropertyChanged("DatablockYat50Value");
            }
        }

        public string DatablockYat50Unit
        {
            get { return datablockYat50Unit; }
            set
            {
                datablockYat50Unit = value;
                RaisePropertyChanged("DatablockYat50Unit");
            }
        }

        public string DatablockXScaleValue
        {
            get { return datablockXScaleValue; }
            set
            {
                datablockXScaleValue = value;
                RaisePropertyChanged("DatablockXScaleValue");
            }
        }

        public string DatablockXScaleUnit
        {
            get { return datablockXScaleUnit; }
            set
            {
                datablockXScaleUnit = value;
                RaisePropertyChanged("DatablockXScaleUnit");
            }
        }

        public string DatablockXat0Value
        {
            get { return datablockXat0Value; }
            set
            {
                datablockXat0Value = value;
                RaisePropertyChanged("DatablockXat0Value");
            }
        }

        public string DatablockXat0Unit
        {
            get { return datablockXat0Unit; }
            set
            {
                datablockXat0Unit = value;
                RaisePropertyChanged("DatablockXat0Unit");
            }
        }

        public string DatablockXSizeSelected
        {
            get { return datablockXSizeSelected; }
            set
            {
                datablockXSizeSelected = value;
                RaisePropertyChanged("DatablockXSizeSelected");
            }
        }

        public string DatablockXSizeTotal
        {
            get { return datablockXSizeTotal; }
            set
            {
                datablockXSizeTotal = value;
                RaisePropertyChanged("DatablockXSizeTotal");
            }
        }

        public string DatablockMaximumValue
        {
            get { return datablockMaximumValue; }
            set
            {
                datablockMaximumValue = value;
                RaisePropertyChanged("DatablockMaximumValue");
            }
        }

        public string DatablockMinimumValue
        {
            get { return datablockMinimumValue; }
            set
            {
                datablockMinimumValue = value;
                RaisePropertyChanged("DatablockMinimumValue");
            }
        }

        /// <summary>
        /// The setter replaces the list without notification; SelectionChanged otherwise clears and
        /// refills it in place.
        /// </summary>
        public List<SnapshotModel> SelectedSnapShotModels
        {
            get { return selectedSnapShotModels; }
            set { selectedSnapShotModels = value; }
        }

        public event EventHandler PrintSciChartEvent = (s, e) => { };

        /// <summary>
        /// This raises PrintSciChartEvent with null event arguments; no printing happens in this
        /// class.
        /// </summary>
        public void PrintSciChart()
        {
            PrintSciChartEvent.Invoke(this, null);
        }

        /// <summary>
        /// Rebuilds the snapshot list, wrapping each item in a new SnapshotModel. A single replay
        /// snapshot is replaced by the snapshots Model.GetReplaySnapshots returns for its id. Any
        /// other single snapshot, and every entry of a longer list, is shown as given. The chart is
        /// then cleared, and the first listed snapshot becomes the only selected id. For an empty
        /// list nothing is selected and SetSelectedListEvent is not raised.
        /// </summary>
        public void ShowSnapshots(List<SnapshotModel> snapshotModels)
        {
            Snapshots.Clear();

            if (snapshotModels.Count == 1)
            {

                if (snapshotModels[0].Snapshot.IsReplay == true) //use IsReplay
                {
                    int snapshotID = (int)(snapshotModels[0].Snapshot.SnapshotId);
                    foreach (SnapshotModel ss in Model.GetReplaySnapshots(snapshotID))
                    {
                        SnapshotModel snapshotModel = new SnapshotModel(ss.Snapshot);
                        snapshots.Add(snapshotModel);
                    }
                }
                else
                {
                    foreach (var snapshotModel in snapshotModels)
                    {
                        var snapshotViewModel = new SnapshotModel(snapshotModel.Snapshot);
                        snapshots.Add(snapshotViewModel);
                    }
                }
            }
            else
            {

                foreach (var snapshotModel in snapshotModels)
                {
                    var snapshotViewModel = new SnapshotModel(snapshotModel.Snapshot);
                    snapshots.Add(snapshotViewModel);
                }
            }

            // The channel buttons are refreshed from the helper's current left and right channel
            // counts, which were set by the last SelectionChanged.
            UpdateChannelButtons();

            sciWaveform.ClearData();
            ButtonsCenterVisibility = Visibility.Hidden;

            // The first shown snapshot becomes the single selected id, and listeners are told
            // through the event.
            if (snapshots.Count >= 1)
            {
                long id = snapshots[0].Snapshot.SnapshotId;
                SelectedSnapshotIDsNew.Clear();
                SelectedSnapshotIDsNew.Add(id);
                SetSelectedListEvent.Invoke(this, null);
            }
        }

        /// <summary>
        /// Replaces any current selection with this one id, then notifies listeners the same way
        /// ShowSnapshots does.
        /// </summary>
        public void AddSelectedSnapshotIds(long newId)
        {
            SelectedSnapshotIDsNew.Clear();
            SelectedSnapshotIDsNew.Add(newId);
            SetSelectedListEvent.Invoke(this, null);
        }

        public void SciChartSurface_Loaded()
        {

        }

        /// <summary>
        /// After each render, both branches call ShowHideGrid with gridChecked unchanged, which
        /// reapplies the current grid visibility to the grid annotations.
        /// </summary>
        public void SciChartSurface_Rendered()
        {
            AddExtraInfoSciChart();


            if (gridChecked)
            {
                gridChecked = true;
                ShowHideGrid();
                
            }
            else
            {
                gridChecked = false;
                ShowHideGrid();
            }
        }

        /// <summary>
        /// Does nothing while FFTVisibility is Collapsed or Hidden. Otherwise it refreshes the
        /// datablock and moves the existing trigger arrow to the new Y range. It appends a new
        /// arrow instead when the annotation count differs from NumAllAnnotations.
        /// </summary>
        public void VisibleRangeChanged()
        {
            if (FFTVisibility == Visibility.Collapsed || FFTVisibility == Visibility.Hidden)
            {
                return;
            }
            UpdateDatablock();
            AddExtraInfoSciChart();
            AddTriggerAnnotation();

        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Rebuilds the chart for the items selected in the snapshot list, using at most the first
        /// two. Channel counts come from their trace ids and waveforms load in trace-id order.
        /// Grid, cursor and trigger annotations are then added in the order the index properties
        /// assume. A null or empty selection, or a snapshot without waveform data among one or two
        /// selected items, leaves the chart cleared and hidden.
        /// </summary>
        private void SelectionChanged(IList items)
        {
            // Per-selection state starts over, so the X-axis comparison and cursor series tracking
            // do not carry over from the previous chart.
            isXaxisTheSame = true;
            oldSelectedSerie = 0;

            double xScale = 0;
            int xUnit = 0;
            sciWaveform.MeasurementCount = 0;
            sciWaveform.LeftChannels = 0;
            sciWaveform.RightChannels = 0;

            // The menu button flags passed are (true, true, false) for one item and (false, true,
            // false) for two. Other counts leave both the menu buttons and SelectedSnapShotModels
            // as they were.
            if (items != null && items.Count == 1)
            {
                SelectedSnapShotModels.Clear();
                SelectedSnapShotModels.Add((SnapshotModel)items[0]);
                ViewModelLocator.MenuStatic.EnablePrintCopyButtons(true, true, false);
            }
            if (items != null && items.Count == 2)
            {
                SelectedSnapShotModels.Clear();
                SelectedSnapShotModels.Add((SnapshotModel)items[0]);
                SelectedSnapShotModels.Add((SnapshotModel)items[1]);
                ViewModelLocator.MenuStatic.EnablePrintCopyButtons(false, true, false);
            }

            // Clearing happens before the early returns below, so a rejected selection still
            // leaves an empty, hidden chart with all channel buttons collapsed.
            ClearAllData();

            if (items == null)
            {
                SciChartVisibility = Visibility.Hidden;
                return;
            }

            // SelectedSnapShotModels was filled just above for one or two items, so these index
            // reads are in range.
            if (items.Count == 1 && !SelectedSnapShotModels[0].HasWaveform)
            {
                SciChartVisibility = Visibility.Hidden;
                return;
            }
            if (items.Count == 2)
            {
                if (!SelectedSnapShotModels[0].HasWaveform || !SelectedSnapShotModels[1].HasWaveform)
                {
                    SciChartVisibility = Visibility.Hidden;
                    return;
                }
            }

            // Three or more items are capped to two measurements, so only items[0] and items[1]
            // are drawn.
            sciWaveform.MeasurementCount = items.Count;
            if (sciWaveform.MeasurementCount == 0)
            {
                SciChartVisibility = Visibility.Hidden;
                return;
            }

            if (sciWaveform.MeasurementCount >= 2)
            {
                sciWaveform.MeasurementCount = 2;
            }

            if (sciWaveform.MeasurementCount >= 1)
            {
                // The left channel count is the number of waveforms in the first snapshot with
                // trace id 10, 20, 50 or 60. If none match, the ids 11, 21, 51 and 61 are counted
                // instead. UpdateChannelButtons and ShowHideWF rely on this count to map buttons
                // to series.
                sciWaveform.LeftChannels = ((SnapshotModel)items[0]).Snapshot.Waveforms.Count(s => s.TraceId == 10 ||
                                                                                           s.TraceId == 20 ||
                                                                                           s.TraceId == 50 ||
                                                                                           s.TraceId == 60);
                if (sciWaveform.LeftChannels == 0)
                {
                    sciWaveform.LeftChannels = ((SnapshotModel)items[0]).Snapshot.Waveforms.Count(s => s.TraceId == 11 ||
                                                                                           s.TraceId == 21 ||
                                                                                           s.TraceId == 51 ||
                                                                                           s.TraceId == 61);
                }
            }

            if (sciWaveform.MeasurementCount == 2)
            {
                // The right channel count for the second snapshot uses the same two trace-id sets.
                sciWaveform.RightChannels = ((SnapshotModel)items[1]).Snapshot.Waveforms.Count(s => s.TraceId == 10 ||
                                                                                           s.TraceId == 20 ||
                                                                                           s.TraceId == 50 ||
                                                                                           s.TraceId == 60);
                if (sciWaveform.RightChannels == 0)
                {
                    sciWaveform.RightChannels = ((SnapshotModel)items[1]).Snapshot.Waveforms.Count(s => s.TraceId == 11 ||
                                                                                           s.TraceId == 21 ||
                                                                                           s.TraceId == 51 ||
                                                                                           s.TraceId == 61);
                }

                // Only the first waveform of each snapshot is compared. When their X-axis settings
                // differ, the chart gets no shared X title and no trigger arrow.
                Waveform wfLeft = ((SnapshotModel)items[0]).Snapshot.Waveforms.First();
                Waveform wfRight = ((SnapshotModel)items[1]).Snapshot.Waveforms.First();
                isXaxisTheSame = CheckXaxisComponents(wfLeft, wfRight);
            }

            // Previous waveforms are removed from the helper before the new ones are added.
            sciWaveform.ClearWaveforms();

            //Resolve the X-as labels and Y-Axis label
            bool dataAvailable = false;
            // Waveforms of the first snapshot are added before those of the second, each set in
            // ascending trace id. Every added spectrum overwrites the division counts and the X
            // scale and unit, so the last waveform added decides the grid layout and the X-axis
            // title.
            for (int measCounter = 0; measCounter < sciWaveform.MeasurementCount; measCounter++)
            {
                //Sort the waves on TraceId
                var sortedWaves = ((SnapshotModel)items[measCounter]).Snapshot.Waveforms.OrderBy(s => s.TraceId);

                foreach (var wf in sortedWaves)
                {
                    var spectrum = sciWaveform.AddWaveform(wf);
                    SetupAnnotations(spectrum.XDivisions, spectrum.YDivisions);
                    xScale = spectrum.XScale;
                    xUnit = spectrum.XUnit;
                    dataAvailable = true;
                }
            }

            // Chart objects are taken from the helper only after it has built the series.
            // AddGridAnnotations, AddAnnotations and AddTriggerAnnotation read YAxes[0] and XAxis,
            // so this assignment must come first.
            if (dataAvailable)
            {
                sciWaveform.CreateDataSetAndSeries(false);
                sciWaveform.ShowWaveforms();

                XAxis = sciWaveform.XAxis;
                YAxes = sciWaveform.YAxes;
                ChartModifier = sciWaveform.ChartModifier;
                RenderableSeries = sciWaveform.RenderableSeries;
                YAxes = sciWaveform.YAxes;

                // The axis' own grid lines are switched off and replaced by dashed annotations in
                // relative coordinates. Grid annotations must be added before the cursors, because
                // CursorAnnotationLeftIndex counts them.
                HideRealChartGrid();
                ShowHideAxes();
                AddGridAnnotations();

                // add here the annotation cursors
                AddAnnotations();

                // With matching X axes, the trigger arrow lands at TriggerAnnotationIndex, right
                // after the two cursors. The title is built from the X unit and scale of the last
                // waveform loaded.
                if (isXaxisTheSame)
                {
                    AddTriggerAnnotation();
                    XAxis.AxisTitle = sciWaveform.DrawXaxisTitle(xUnit, xScale);
                }
                else
                {
                    XAxis.AxisTitle = " ";
                }

                UpdateChannelButtons();
                // The mouse-move handler is then called with null arguments and returns from them
                // at once, so no readout is computed at this point.
                ButtonsCenterVisibility = Visibility.Visible;

                // Initialize values in info cursors
                FFTViewModel_AnnotationMouseMove(null, null);

                // A series-selection modifier is added to the modifier group taken from the
                // helper. Its SelectionChanged event drives the cursor readouts when the user
                // clicks a series.
                var seriesSelection = new SeriesSelectionModifier();
                seriesSelection.SelectionChanged += SeriesSelectionModifier_SelectionChanged;
                ChartModifier.ChildModifiers.Add(seriesSelection);

                SciChartVisibility = Visibility.Visible;

                // Wave is not pannable by default
                ZoomChecked = false;
                // Zoom is first enabled and then disabled. This leaves zoom and X-axis dragging
                // off, with the bound ZoomChecked reading true.
                EnableDisableZoom();
                ZoomChecked = true;
                EnableDisableZoom();
            }

        }

        /// <summary>
        /// Resets the chart to an empty state. All annotations are removed, so the index layout
        /// restarts from zero on the next rebuild, and the helper's series are cleared. Channel
        /// buttons follow the helper's channel counts, which SelectionChanged has just set to zero.
        /// The zoom, axes and grid fields are reset directly, without notification. The cursor
        /// toggle goes through CursorChecked, which stores false in cursorChecked and disables
        /// copying.
        /// </summary>
        private void ClearAllData()
        {
            // Clear annotations
            Annotations.Clear();

            // Remove series from sciWaveform
            sciWaveform.ClearData();

            UpdateChannelButtons();

            ButtonsCenterVisibility = Visibility.Hidden;

            zoomChecked = false;
            axesChecked = true;
            gridChecked = true;
            CursorChecked = true;
            CursorInfoVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Adds the dashed grid as annotations in relative coordinates, 0 to 1 across the plot
        /// area. Vertical lines skip both edges: 12 X divisions give 11 lines at 1/12 to 11/12.
        /// Horizontal lines include both edges: 10 Y divisions give 11 lines at 0, 0.1 and so on up
        /// to 1. The total equals numberOfXDivisions + numberOfYDivisions, the count the cursor
        /// index properties assume.
        /// </summary>
        private void AddGridAnnotations()
        {
            int numVert = numberOfXDivisions; // vertical lines between left and rigth
            // numberOfXDivisions must be at least 1, because zero gives a negative array length.
            var annVert = new LineAnnotation[numVert - 1];
            for (int i = 0; i < numVert - 1; i++)
            {
                double x = ((i + 1) / (double)numVert);
                annVert[i] = new LineAnnotation();
                Assert.NotNull(annVert[i], "AnnVert not available");
                annVert[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                // Each line is bound to the first Y axis, so YAxes must not be empty here.
                annVert[i].YAxisId = YAxes[0].Id;
                annVert[i].X1 = x;
                annVert[i].X2 = x;
                annVert[i].Y1 = 0;
                annVert[i].Y2 = 1;
                annVert[i].StrokeThickness = 1;
                annVert[i].Stroke = new SolidColorBrush(Colors.Gray);
                annVert[i].StrokeDashArray = new DoubleCollection { 1, 1 };
                Annotations.Add(annVert[i]);
            }
            // Number of horizontal lines from low to high end of the range

            int numHor = numberOfYDivisions;
            string t1 = "Generated Y grid: ";
            int count = 0;
            var annHor = new LineAnnotation[numHor + 1];
            for (int i = 0; i < numHor + 1; i++)
            {
                double y = ((double)i / (double)numHor);
                annHor[i] = new LineAnnotation();
                Assert.NotNull(annHor[i], "AnnHor not available");
                annHor[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                annHor[i].YAxisId = YAxes[0].Id;
                annHor[i].X1 = 0;
                annHor[i].X2 = 1;
                annHor[i].Y1 = y;
                annHor[i].Y2 = y;
                annHor[i].StrokeThickness = 1;
                annHor[i].Stroke = new SolidColorBrush(Colors.Gray);
                annHor[i].StrokeDashArray = new DoubleCollection { 1, 1 };
                t1 = t1 + ("(" + y + ")");
                Annotations.Add(annHor[i]);
                count++;
            }
            t1 = t1 + " count:[" + count + "]";
        }

        /// <summary>
        /// Keeps an arrow at the bottom of the plot whose height is 1% of the visible Y range. If
        /// the annotation count equals NumAllAnnotations, the existing arrow at
        /// TriggerAnnotationIndex is moved; otherwise a new arrow is appended, provided a Y axis
        /// exists. Example: a visible Y range of -50 to 150 gives Y1 = -50 and Y2 = -50 + 200 / 100
        /// = -48.
        /// </summary>
        private void AddTriggerAnnotation()
        {
            if (Annotations.Count == NumAllAnnotations)
            {

                // This branch assumes the annotation at TriggerAnnotationIndex is the arrow, which
                // holds when grid, cursors and arrow were added in that order.
                Annotations[TriggerAnnotationIndex].Y1 = YAxes[0].VisibleRange.Min;
                Annotations[TriggerAnnotationIndex].Y2 = ((double)YAxes[0].VisibleRange.Min + ((double)YAxes[0].VisibleRange.Max - (double)YAxes[0].VisibleRange.Min) / 100);
            }
            else
            {
                if (YAxes.Count > 0)
                {
                    var triggerPosition = 0.0;
                    // X = 0 is in data space, so the arrow marks X zero of the spectrum. It is not
                    // editable, so the user cannot drag it.
                    var arrowAnnotation = new LineArrowAnnotation
                    {
                        YAxisId = YAxes[0].Id,
                        IsEditable = false,
                        X1 = triggerPosition,
                        X2 = triggerPosition,
                        Y1 = YAxes[0].VisibleRange.Min,
                        Y2 = ((double)YAxes[0].VisibleRange.Min + ((double)YAxes[0].VisibleRange.Max - (double)YAxes[0].VisibleRange.Min) / 100),
                        Stroke = new SolidColorBrush(Colors.Black),
                        MinHeight = 30,
                        VerticalAlignment = VerticalAlignment.Bottom,
                    };
                    Annotations.Add(arrowAnnotation);
                }
            }
        }

        /// <summary>
        /// Creates the two draggable cursor lines, each one fifth of the visible X range in from an
        /// edge: a visible range of 0 to 1000 puts cursor 1 at 200 and cursor 2 at 800. They are
        /// appended only while the count does not exceed NumAllAnnotations, and they start hidden
        /// with labels 1 and 2. Both report mouse moves to FFTViewModel_AnnotationMouseMove, which
        /// recomputes the readouts while a cursor is dragged.
        /// </summary>
        private void AddAnnotations()
        {
            var brush = new SolidColorBrush(Colors.Orange);

            var annotation1 = new VerticalLineAnnotation()
            {
                X1 = (double)XAxis.VisibleRange.Min + (double)XAxis.VisibleRange.Diff / 5,
                Name = "Cursor0",
                YAxisId = YAxes[0].Id,
                IsEditable = true,
                StrokeThickness = 2,
                Stroke = brush,
                ShowLabel = true,
                VerticalAlignment = VerticalAlignment.Stretch,
            };

            var annotation2 = new VerticalLineAnnotation()
            {
                X1 = (double)XAxis.VisibleRange.Max - (double)XAxis.VisibleRange.Diff / 5,
                Name = "Cursor1",
                YAxisId = YAxes[0].Id,
                IsEditable = true,
                StrokeThickness = 2,
                Stroke = brush,
                ShowLabel = true,
                VerticalAlignment = VerticalAlignment.Stretch,
            };

            // This runs right after AddGridAnnotations, so the first cursor lands at
            // CursorAnnotationLeftIndex and the second at CursorAnnotationRightIndex; the lookups
            // below depend on that.
            if (Annotations.Count <= NumAllAnnotations)
            {
                Annotations.Add(annotation1);  // Cursor on position left
                Annotations.Add(annotation2);  // Cursor on position rigth

                annotation1.Hide();
                annotation2.Hide();
                // Labels stay hidden together with the lines; ShowHideCursorInfo shows or
                // collapses both together.
                annotation1.AnnotationLabels[0].Visibility = Visibility.Hidden;
                annotation2.AnnotationLabels[0].Visibility = Visibility.Hidden;
                annotation1.AnnotationLabels[0].Text = "1";
                annotation2.AnnotationLabels[0].Text = "2";

                Assert.IsTrue(CursorAnnotationLeftIndex >= 0, "CursorAnnotationLeftIndex out of range");
                // The mouse-move subscription goes through IPublishMouseEvents on the stored
                // annotations, so dragging either cursor reaches the same handler.
                Assert.NotNull(Annotations[CursorAnnotationLeftIndex], "Annotations not available");
                ((IPublishMouseEvents)Annotations[CursorAnnotationLeftIndex]).MouseMove += FFTViewModel_AnnotationMouseMove;

                Assert.IsTrue(CursorAnnotationRightIndex >= 0, "CursorAnnotationRightIndex out of range");
                Assert.NotNull(Annotations[CursorAnnotationRightIndex], "Annotations not available");
                ((IPublishMouseEvents)Annotations[CursorAnnotationRightIndex]).MouseMove += FFTViewModel_AnnotationMouseMove;

            }
        }

        private void AddExtraInfoSciChart()
        {

        }

        /// <summary>
        /// Recomputes every cursor readout from the selected series. That covers the X position of
        /// both cursors, the Y value at the sample nearest each, and the right-minus-left
        /// differences. Band series (FastBandRenderableSeries) give a min and a max per cursor; any
        /// other type is read as a plain XY series and clears the max column. With no series
        /// selected, every readout is FormatString(0). FFTViewModel_AnnotationMouseMove repeats
        /// these steps, so a change here belongs there too.
        /// </summary>
        private void InternalUpdate()
        {
            // These flags are local and start false, so the readouts below take the scaled-unit
            // path and show no time stamps. unitId 0 and zero digits feed every formatting call.
            bool isPowerSpectrum = false;
            bool isT2AEnabled = false;

            DateTime stampStart = DateTime.Now;

            bool isHighResolution = false;
            int unitId = 0;
            string serieType = string.Empty;
            int digits = 0;

            double yMinLeft = 0;
            double yMinRight = 0;

            double yMaxLeft = 0;
            double yMaxRight = 0;

            int selectedSerie = FindSelectedSerie(out serieType);
            if (selectedSerie >= 0)
            {
                // Cursor X comes straight from the annotation's data-space X1; the cast assumes a
                // numeric X axis.
                double xValue1 = (double)(annotations[CursorAnnotationLeftIndex].X1);
                // display x-Value (left)


                if (isHighResolution)
                {
                    // High Resolution
                    TimeColumnWidth = LONG_TIME_COLUMN_WIDTH;
                    TimeSpan x1TimeSpan = TimeSpan.FromSeconds(xValue1);
                    CursorX1 = "";
                }
                else
                {
                    // The helper picks a unit suffix and a scaling factor for this X value and
                    // unit id; the readout is the scaled value followed by that suffix.
                    TimeColumnWidth = SHORT_TIME_COLUMN_WIDTH;
                    string unit1 =" "+ sciWaveform.CalculateUnit(unitId, xValue1, isLogScale: false);
                    double timeScalingFactor = sciWaveform.CalculateTimeScalingFactor(xValue1, (SelmetraUnitID)unitId);
                    CursorX1 = UnitConverter.CreateFormattedValue(xValue1 * timeScalingFactor) + unit1;
                }

                // display datetime-Values
                CursorX1Time = string.Empty;
                // A time stamp is the current time plus the cursor X taken as seconds, so X = 2.5
                // adds 2500 ms.
                if (isPowerSpectrum || isT2AEnabled)
                {
                    DateTime cursorTimeStart1 = stampStart.AddMilliseconds((xValue1 * 1000));
                    CursorX1Time = @"(" + FormatTime(cursorTimeStart1) + @")";
                }

                if (serieType == "FastBandRenderableSeries")
                {
                    XyyDataSeries<double, double> currentDataSeries = (XyyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                    // A nearest search returns the index of the sample closest to the cursor, so
                    // the readout is that sample's value, not an interpolation. YValues feed the
                    // min column and Y1Values the max column.
                    int index = currentDataSeries.FindIndex(xValue1, SearchMode.Nearest);
                    yMinLeft = currentDataSeries.YValues[index];
                    yMaxLeft = currentDataSeries.Y1Values[index];

                    CursorY1Min = UnitConverter.CreateFormattedValue(yMinLeft, digits);
                    CursorY1Max = UnitConverter.CreateFormattedValue(yMaxLeft, digits) + " ";
                }
                else
                {
                    // Any series that is not a band series is cast to an XY series of doubles;
                    // another data series type would throw here.
                    XyDataSeries<double, double> currentDataSeries = (XyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                    int index = currentDataSeries.FindIndex(xValue1, SearchMode.Nearest);
                    yMinLeft = currentDataSeries.YValues[index];

                    CursorY1Min = UnitConverter.CreateFormattedValue(yMinLeft, digits) + " ";
                    CursorY1Max = string.Empty;
                }




                // The right cursor column repeats the left cursor's steps, using the annotation at
                // CursorAnnotationRightIndex.
                double xValue2 = (double)(annotations[CursorAnnotationRightIndex].X1);

                // display x-Value (right)
                if (isHighResolution)
                {
                    // High Resolution
                    TimeColumnWidth = LONG_TIME_COLUMN_WIDTH;
                }
                else
                {
                    TimeColumnWidth = SHORT_TIME_COLUMN_WIDTH;
                    string unit2 = " " + sciWaveform.CalculateUnit(unitId, xValue2, isLogScale: false);
                    double timeScalingFactor = sciWaveform.CalculateTimeScalingFactor(xValue2, (SelmetraUnitID)unitId);
                    CursorX2 = UnitConverter.CreateFormattedValue(xValue2 * timeScalingFactor) + unit2;
                }

                // display datetime-values
                CursorX2Time = string.Empty;
                if (isPowerSpectrum || isT2AEnabled)
                {
                    DateTime cursorTimeStart2 = stampStart.AddMilliseconds((xValue2 * 1000));
                    CursorX2Time = @"(" + FormatTime(cursorTimeStart2) + @")";
                }

                if (serieType == "FastBandRenderableSeries")
                {
                    XyyDataSeries<double, double> currentDataSeries = (XyyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                    int index = currentDataSeries.FindIndex(xValue2, SearchMode.Nearest);
                    yMinRight = currentDataSeries.YValues[index];
                    yMaxRight = currentDataSeries.Y1Values[index];

                    CursorY2Min = UnitConverter.CreateFormattedValue(yMinRight, digits);
                    CursorY2Max = UnitConverter.CreateFormattedValue(yMaxRight, digits) + " ";
                }
                else
                {
                    XyDataSeries<double, double> currentDataSeries = (XyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                    int index = currentDataSeries.FindIndex(xValue2, SearchMode.Nearest);
                    yMinRight = currentDataSeries.YValues[index];

                    CursorY2Min = UnitConverter.CreateFormattedValue(yMinRight, digits) + " ";
                    CursorY2Max = string.Empty;
                }

                // Show dX
                double dX = xValue2 - xValue1;
                // dX is right cursor minus left cursor, so it is negative when the cursors have
                // been dragged past each other: cursors at 800 and 200 give -600. The
                // high-resolution branch writes the minus sign itself, while the scaled branch
                // passes the signed value to the helper.
                if (isHighResolution && dX != 0)
                {
                    TimeColumnWidth = LONG_TIME_COLUMN_WIDTH;
                    CursorDX = dX > 0 ? UnitConverter.CreateTimeLengthFormatedString(dX) : "-" + UnitConverter.CreateTimeLengthFormatedString(-dX);
                }
                else
                {
                    TimeColumnWidth = SHORT_TIME_COLUMN_WIDTH;
                    string unitidx = " "+ sciWaveform.CalculateUnit(unitId, dX, isLogScale: false);
                    double timeScalingFactor = sciWaveform.CalculateTimeScalingFactor(dX, (SelmetraUnitID)unitId);
                    CursorDX = UnitConverter.CreateFormattedValue(dX * timeScalingFactor) + unitidx;
                }

                // Show dY 
                if (serieType == "FastBandRenderableSeries")
                {
                    // Each dY is right minus left; band series produce both a min and a max
                    // difference.
                    CursorDYMin = UnitConverter.CreateFormattedValue((yMinRight - yMinLeft), digits);
                    CursorDYMax = UnitConverter.CreateFormattedValue((yMaxRight - yMaxLeft), digits) + " ";
                }
                else
                {
                    CursorDYMin = UnitConverter.CreateFormattedValue(yMinRight - yMinLeft, digits) + " ";
                    CursorDYMax = string.Empty;
                }
                // For power spectra, ShowCursorInfoTrendPlot replaces the min, max and average
                // readouts with its own values.
                if (isPowerSpectrum)
                    ShowCursorInfoTrendPlot();
            }
            else
            {
                // No series is selected, so every readout, the time columns included, shows
                // FormatString(0), that is 0.0 in the current culture's notation.
                string strNaN = FormatString(0);
                CursorX1 = strNaN;
                CursorX2 = strNaN;
                CursorX1Time = strNaN;
                CursorX2Time = strNaN;
                CursorY1Min = strNaN;
                CursorY1Max = strNaN;
                CursorY2Min = strNaN;
                CursorY2Max = strNaN;
                CursorDX = strNaN;
                CursorDYMin = strNaN;
                CursorDYMax = strNaN;
            }
        }

        /// <summary>
        /// Handles mouse moves on both cursor lines and recomputes the same readouts as
        /// InternalUpdate, so the values follow a cursor while it is dragged. It also tracks the
        /// left button between calls: isMouseUp is true only when the button is now released and
        /// was pressed on the previous event.
        /// </summary>
        private void FFTViewModel_AnnotationMouseMove(object sender, MouseEventArgs e)
        {
            if (e == null)
            {
                return; // This is needed to correctly start
            }

            // lastState is updated on every call, so the next event compares against this one.
            MouseButtonState newState = e.LeftButton;
            var isMouseUp = (newState == MouseButtonState.Released && lastState == MouseButtonState.Pressed);
            lastState = newState;

            bool isPowerSpectrum = false;
            bool isT2AEnabled = false;

            DateTime stampStart = DateTime.Now;

            bool isHighResolution = false;
            int unitId = 0;
            string serieType = string.Empty;

            int digits = 0;

            double yMinLeft = 0;
            double yMinRight = 0;

            double yMaxLeft = 0;
            double yMaxRight = 0;

            // The sender is cast to VerticalLineAnnotation, so the handler only suits the cursor
            // lines. The readings themselves come from the annotations at the cursor indexes, not
            // from this sender.
            var cursorAnnotation = (VerticalLineAnnotation)sender;
            int selectedSerie = FindSelectedSerie(out serieType);
            if (selectedSerie >= 0)
            {
                // Both cursors are read from fixed indexes, so moving either one refreshes both
                // columns.
                double xValue1 = (double)(Annotations[CursorAnnotationLeftIndex].X1);

                // display x-Value (left)
                if (isHighResolution)
                {
                    // High Resolution
                    TimeColumnWidth = LONG_TIME_COLUMN_WIDTH;
                    TimeSpan x1TimeSpan = TimeSpan.FromSeconds(xValue1);
                    CursorX1 = "";
                }
                else
                {
                    TimeColumnWidth = SHORT_TIME_COLUMN_WIDTH;
                    string unit1 = " " + sciWaveform.CalculateUnit(unitId, xValue1, isLogScale: false);
                    double timeScalingFactor = sciWaveform.CalculateTimeScalingFactor(xValue1, (SelmetraUnitID)unitId);
                    CursorX1 = UnitConverter.CreateFormattedValue(xValue1 * timeScalingFactor) + unit1;
                }

                // display datetime-Values
                CursorX1Time = string.Empty;
                if (isPowerSpectrum || isT2AEnabled)
                {
                    DateTime cursorTimeStart1 = stampStart.AddMilliseconds((xValue1 * 1000));
                    CursorX1Time = @"(" + FormatTime(cursorTimeStart1) + @")";
                }

                if (serieType == "FastBandRenderableSeries")
                {
                    XyyDataSeries<double, double> currentDataSeries = (XyyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                    int index = currentDataSeries.FindIndex(xValue1, SearchMode.Nearest);
                    yMinLeft = currentDataSeries.YValues[index];
                    yMaxLeft = currentDataSeries.Y1Values[index];

                    CursorY1Min = UnitConverter.CreateFormattedValue(yMinLeft, digits);
                    CursorY1Max = UnitConverter.CreateFormattedValue(yMaxLeft, digits) + " ";
                }
                else
                {
                    XyDataSeries<double, double> currentDataSeries = (XyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                    int index = currentDataSeries.FindIndex(xValue1, SearchMode.Nearest);
                    yMinLeft = currentDataSeries.YValues[index];

                    CursorY1Min = UnitConverter.CreateFormattedValue(yMinLeft, digits) + " ";
                    CursorY1Max = string.Empty;
                }

                // The right column follows the same steps as the left, reading the annotation at
                // CursorAnnotationRightIndex.
                double xValue2 = (double)(Annotations[CursorAnnotationRightIndex].X1);

                // display x-Value (right)
                if (isHighResolution)
                {
                    // High Resolution
                    TimeColumnWidth = LONG_TIME_COLUMN_WIDTH;
                    TimeSpan x2TimeSpan = TimeSpan.FromSeconds(xValue2);
                    CursorX2 = "";
                }
                else
                {
                    TimeColumnWidth = SHORT_TIME_COLUMN_WIDTH;
                    string unit2 = " " + sciWaveform.CalculateUnit(unitId, xValue2, isLogScale: false);
                    double timeScalingFactor = sciWaveform.CalculateTimeScalingFactor(xValue2, (SelmetraUnitID)unitId);
                    CursorX2 = UnitConverter.CreateFormattedValue(xValue2 * timeScalingFactor) + unit2;
                }

                // display datetime-values
                CursorX2Time = string.Empty;
                if (isPowerSpectrum || isT2AEnabled)
                {
                    DateTime cursorTimeStart2 = stampStart.AddMilliseconds((xValue2 * 1000));
                    CursorX2Time = @"(" + FormatTime(cursorTimeStart2) + @")";
                }

                if (serieType == "FastBandRenderableSeries")
                {
                    XyyDataSeries<double, double> currentDataSeries = (XyyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                    int index = currentDataSeries.FindIndex(xValue2, SearchMode.Nearest);
                    yMinRight = currentDataSeries.YValues[index];
                    yMaxRight = currentDataSeries.Y1Values[index];

                    CursorY2Min = UnitConverter.CreateFormattedValue(yMinRight, digits);
                    CursorY2Max = UnitConverter.CreateFormattedValue(yMaxRight, digits) + " ";
                }
                else
                {
                    XyDataSeries<double, double> currentDataSeries = (XyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                    int index = currentDataSeries.FindIndex(xValue2, SearchMode.Nearest);
                    yMinRight = currentDataSeries.YValues[index];

                    CursorY2Min = UnitConverter.CreateFormattedValue(yMinRight, digits) + " ";
                    CursorY2Max = string.Empty;
                }

                // Show dX
                double dX = xValue2 - xValue1;
                // The sign handling matches InternalUpdate: crossed cursors give a negative dX.
                if (isHighResolution && dX != 0)
                {
                    TimeColumnWidth = LONG_TIME_COLUMN_WIDTH;
                    var dxConstant = dX > 0 ? UnitConverter.CreateTimeLengthFormatedString(dX) : "-" + UnitConverter.CreateTimeLengthFormatedString(-dX);
                    CursorDX = dxConstant;
                }
                else
                {
                    TimeColumnWidth = SHORT_TIME_COLUMN_WIDTH;
                    string unitidx = " " + sciWaveform.CalculateUnit(unitId, dX, isLogScale: false);
                    double timeScalingFactor = sciWaveform.CalculateTimeScalingFactor(dX, (SelmetraUnitID)unitId);
                    CursorDX = UnitConverter.CreateFormattedValue(dX * timeScalingFactor) + unitidx;
                }

                // Show dY 
                if (serieType == "FastBandRenderableSeries")
                {
                    CursorDYMin = UnitConverter.CreateFormattedValue((yMinRight - yMinLeft), digits);
                    CursorDYMax = UnitConverter.CreateFormattedValue((yMaxRight - yMaxLeft), digits) + " ";
                }
                else
                {
                    CursorDYMin = UnitConverter.CreateFormattedValue(yMinRight - yMinLeft, digits) + " ";
                    CursorDYMax = string.Empty;
                }
                if (isPowerSpectrum)
                    ShowCursorInfoTrendPlot();
            }
            else
            {
                string strNaN = FormatString(0);
                CursorX1 = strNaN;
                CursorX2 = strNaN;
                CursorX1Time = strNaN;
                CursorX2Time = strNaN;
                CursorY1Min = strNaN;
                CursorY1Max = strNaN;
                CursorY2Min = strNaN;
                CursorY2Max = strNaN;
                CursorDX = strNaN;
                CursorDYMin = strNaN;
                CursorDYMax = strNaN;
            }
        }

        /// <summary>
        /// Update trend plot with cusor values to popup.
        /// </summary>
        private void ShowCursorInfoTrendPlot()
        {
            double xMax;
            double yMinLeft1 = 0.0, yMinRight1 = 0.0, yAvgLeft = 0.0, yAvgRight = 0.0;
            double yMaxLeft1 = 0.0, yMaxRight1 = 0.0;

            string serieType = string.Empty;
            // A band series and its average series sit next to each other. A band series selected
            // at index i takes its average from series i + 1. Any other selected series is treated
            // as the average, with its band one index before it. Example: a line series at index 3
            // reads band 2 and average 3; a line series at index 0 gives -1 and the method
            // returns.
            int selectedSerie = FindSelectedSerie(out serieType);
            if (serieType != "FastBandRenderableSeries")
            {
                selectedSerie--;
            }
            if (selectedSerie < 0)
            {
                return;
            }

            string unit = " ";
            // xMax is the last X value of the band series, so the series must hold at least one
            // sample.
            int count = sciWaveform.RenderableSeries[selectedSerie].DataSeries.Count;
            xMax = (double)sciWaveform.RenderableSeries[selectedSerie].DataSeries.XValues[count - 1];

            double cursor1X = (double)(Annotations[CursorAnnotationLeftIndex].X1);

            // GetMinMaxFromBandSeries returns the min and max at the sample nearest the cursor.
            GetMinMaxFromBandSeries(selectedSerie, cursor1X, out yMinLeft1, out yMaxLeft1);
            CursorY1Min = FormatString(yMinLeft1);
            CursorY1Max = FormatString(yMaxLeft1) + "     ";

            // Average readouts are refreshed only when a series follows the band series; otherwise
            // CursorY1Avg keeps its previous text.
            if (sciWaveform.RenderableSeries.Count > selectedSerie + 1)
            {
                XyDataSeries<double, double> currentDataSeries = (XyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie + 1].DataSeries);
                int index = currentDataSeries.FindIndex(cursor1X, SearchMode.Nearest);
                yAvgLeft = currentDataSeries.YValues[index];
                CursorY1Avg = FormatString(yAvgLeft) + unit;
            }

            double cursor2X = (double)(Annotations[CursorAnnotationRightIndex].X1);

            GetMinMaxFromBandSeries(selectedSerie, cursor2X, out yMinRight1, out yMaxRight1);
            CursorY2Min = FormatString(yMinRight1);
            CursorY2Max = FormatString(yMaxRight1) + "     ";

            if (sciWaveform.RenderableSeries.Count > selectedSerie + 1)
            {
                XyDataSeries<double, double> currentDataSeries = (XyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie + 1].DataSeries);
                int index = currentDataSeries.FindIndex(cursor2X, SearchMode.Nearest);
                yAvgRight = currentDataSeries.YValues[index];
                CursorY2Avg = FormatString(yAvgRight) + unit;
            }

            // Min
            CursorDYMin = FormatString(yMinRight1 - yMinLeft1);
            // Max
            CursorDYMax = FormatString(yMaxRight1 - yMaxLeft1) + "     ";
            // Aver
            CursorDYAvg = FormatString(yAvgRight - yAvgLeft) + unit;

            // If axes is cutted then clear info
            if (cursor1X > xMax)
            {
                // A cursor beyond the last X value of the band series gets '---' in its column,
                // and every difference does too if either cursor is beyond it. Example: with data
                // ending at 500 and cursors at 200 and 620, column 1 keeps its values while column
                // 2 and all dY readouts show '---'.
                CursorY1Min = "---";
                CursorY1Max = "---" + "     ";
                CursorY1Avg = "---" + unit;
            }
            if (cursor2X > xMax)
            {
                CursorY2Min = "---";
                CursorY2Max = "---" + "     ";
                CursorY2Avg = "---" + unit;
            }
            if (cursor1X > xMax || cursor2X > xMax)
            {
                CursorDYMin = "---";
                CursorDYMax = "---" + "     ";
                CursorDYAvg = "---" + unit;
            }
        }

        /// <summary>
        /// Formats with one decimal in the current culture, so 3.14159 becomes 3.1. NaN becomes
        /// '---', the same placeholder used for cursors beyond the data.
        /// </summary>
        private string FormatString(double value)
        {
            string format = @"{0:0.0}";
            if (double.IsNaN(value))
            {
                return "---";
            }
            return string.Format(format, value);
        }

        /// <summary>
        /// Produces hours:minutes:seconds with one decimal of seconds, and always uses a dot even
        /// where the culture uses a comma. Example: 14:05:07.400 gives seconds 7.4 and the text
        /// 14:05:07.4.
        /// </summary>
        private string FormatTime(DateTime time)
        {
            double x = time.Second + ((double)time.Millisecond / 1000);
            string val = string.Format("{0:00.0}", x);
            return time.Hour.ToString("00") + ":" + time.Minute.ToString("00") + ":" + (val.Replace(",", "."));
        }

        /// <summary>
        /// Returns the min and max at the sample nearest xVal for the series at selectedSerie. An
        /// Xyy series gives Y and Y1, an Xy series gives the same Y for both, and any other type
        /// gives 0 and 0.
        /// </summary>
        private void GetMinMaxFromBandSeries(int selectedSerie, double xVal, out double yMin, out double yMax)
        {

            int nrOfValues = sciWaveform.RenderableSeries[selectedSerie].DataSeries.Count;
            Type xxx = sciWaveform.RenderableSeries[selectedSerie].DataSeries.GetType();
            XyyDataSeries<double, double> bandSeries = new XyyDataSeries<double, double>();
            XyDataSeries<double, double> waveSerie = new XyDataSeries<double, double>(0);
            double[] xArray = new double[nrOfValues];
            double[] yArray = new double[nrOfValues];
            double xMin = 0;
            double yMinArray = 0;
            double xMax;
            double yMax1;

            // The out results yMin and yMax are set only by the type check after this loop.
            for (int i = 0; i < nrOfValues; i++)
            {
                xArray[i] = (double)sciWaveform.RenderableSeries[selectedSerie].DataSeries.XValues[i];
                yArray[i] = (double)sciWaveform.RenderableSeries[selectedSerie].DataSeries.YValues[i];

                if (i == 0)
                {
                    xMin = xArray[0];
                    yMinArray = yArray[0];
                    xMax = xArray[0];
                    yMax1 = yArray[0];
                }
                else
                {
                    xMin = Math.Min(xMin, xArray[i]);
                    var xTest = xMin;
                    xMax = xArray[i];
                    yMinArray = Math.Min(yMinArray, yArray[i]);
                    var yTest = yMinArray;
                    yMax1 = yArray[i];
                    double tempMax = Math.Max(xMin, xArray[i]);
                    xMax = xArray[i];
                    double tempMax1 = Math.Max(yMinArray, yArray[i]);
                    yMax1 = yArray[i];
                }


            }
            int count = sciWaveform.RenderableSeries[selectedSerie].DataSeries.Count;
            var tt = sciWaveform.RenderableSeries[selectedSerie].DataSeries.ToString();
            var xValues = sciWaveform.RenderableSeries[selectedSerie].DataSeries.XValues;


            var yValues = sciWaveform.RenderableSeries[selectedSerie].DataSeries.YValues;


            // Here the data series type picks the branch, not the renderable series class name
            // used by the string checks elsewhere.
            DataSeriesType type1 = sciWaveform.RenderableSeries[selectedSerie].DataSeries.DataSeriesType;
            if (type1 == DataSeriesType.Xyy)
            {
                XyyDataSeries<double, double> currentDataSeries = (XyyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                int index = currentDataSeries.FindIndex(xVal, SearchMode.Nearest);
                yMin = currentDataSeries.YValues[index];
                yMax = currentDataSeries.Y1Values[index];
            }
            else if (type1 == DataSeriesType.Xy)
            {
                XyDataSeries<double, double> currentDataSeries = (XyDataSeries<double, double>)(sciWaveform.RenderableSeries[selectedSerie].DataSeries);
                int index = currentDataSeries.FindIndex(xVal, SearchMode.Nearest);
                yMin = currentDataSeries.YValues[index];
                yMax = currentDataSeries.YValues[index];
            }
            else
            {
                yMin = 0;
                yMax = 0;
            }
        }

        /// <summary>
        /// Returns the index of the first series with IsSelected set, or -1, together with that
        /// series' runtime class name. Callers compare the name with strings such as
        /// FastBandRenderableSeries, so a subclass or a differently named series type takes their
        /// non-band path.
        /// </summary>
        private int FindSelectedSerie(out string serieType)
        {
            serieType = string.Empty;

            int selectedSerie = -1;
            // Only the first selected series counts; any later selected ones are skipped.
            int serieCount = RenderableSeries.Count;
            for (int i = 0; i < serieCount; i++)
            {
                Assert.NotNull(RenderableSeries[i], "RenderableSeries not available");
                if (RenderableSeries[i].IsSelected)
                {
                    selectedSerie = i;
                    break;
                }
            }
            if (selectedSerie >= 0)
            {
                Assert.NotNull(RenderableSeries[selectedSerie], "RenderableSeries not available");
                Type type = RenderableSeries[selectedSerie].GetType();
                serieType = type.Name;
            }

            return selectedSerie;
        }

        /// <summary>
        /// Shows or collapses every axis through the helper, following the axesChecked field, which
        /// ClearAllData resets to true.
        /// </summary>
        private void ShowHideAxes()
        {
            sciWaveform.ShowHideAllAxis(axesChecked ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Applies gridChecked to the grid annotations at indexes 0 to NumGridAnotations - 1. Each
        /// one is cast to LineAnnotation, so the grid must occupy the first entries. Before the
        /// grid exists, the count check skips the loop.
        /// </summary>
        private void ShowHideGrid()
        {
            var visibility = Visibility.Hidden;
            if (gridChecked)
            {
                visibility = Visibility.Visible;
            }

            // vertical and horizontal lines array
            if (Annotations.Count >= NumGridAnotations)
            {
                for (int i = 0; i < NumGridAnotations; i++)
                {
                    Assert.NotNull(Annotations[i], "Annotations not available");
                    ((LineAnnotation)Annotations[i]).Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// Turns off the axis' own major and minor grid lines on X and on the first Y axis, leaving
        /// the dashed annotation grid as the visible grid.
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

        /// <summary>
        /// Passes zoomChecked to the helper and sets X-axis dragging to match; the zoom buttons
        /// stay hidden in both cases.
        /// </summary>
        private void EnableDisableZoom()
        {
            sciWaveform.EnableDisableZoom(zoomChecked);

            if (zoomChecked)
            {
                sciWaveform.XAxisDragModifierEnabled = true;
                ZoomButtonsVisibility = Visibility.Hidden;
            }
            else
            {
                sciWaveform.XAxisDragModifierEnabled = false;
                ZoomButtonsVisibility = Visibility.Hidden;
            }
        }

        private void ZoomIn()
        {
        }

        private void ZoomOut()
        {
        }

        /// <summary>
        /// Copies the samples between the two cursors of the first waveform as tab-separated text.
        /// The cursor X values become nearest-sample indexes in series 0, and the count is capped
        /// at the configured maximum with a message. WaveformToCsv then converts from the lower
        /// index. Every outcome is reported through the message control: missing data, success or
        /// clipboard error. The cursor annotations must exist, which holds once a chart has been
        /// built.
        /// </summary>
        private void CopyToClipboard()
        {
            Snapshot snapshot = this.sciWaveform.GetSnapshotFromWaveForm(0);
            if (snapshot == null)
            {
                return;
            }

            double xMin = (double)(Annotations[CursorAnnotationLeftIndex].X1);
            double xMax = (double)(Annotations[CursorAnnotationRightIndex].X1);

            // Series 0 decides the index lookup: a line series uses an XY cast and a band series
            // an XYY cast.
            string serieType = ((Object)RenderableSeries[0]).GetType().Name;

            int indexMin = 0, indexMax = 0;
            if (serieType == "FastLineRenderableSeries")
            {
                XyDataSeries<double, double> currentDataSeries = (XyDataSeries<double, double>)(sciWaveform.RenderableSeries[0].DataSeries);
                int minIndex = currentDataSeries.FindIndex(xMin, SearchMode.Nearest);
                int maxIndex = currentDataSeries.FindIndex(xMax, SearchMode.Nearest);
                indexMin = minIndex;
                indexMax = maxIndex;
            }
            else if (serieType == "FastBandRenderableSeries")
            {
                XyyDataSeries<double, double> currentDataSeries = (XyyDataSeries<double, double>)(sciWaveform.RenderableSeries[0].DataSeries);
                int minIndex = currentDataSeries.FindIndex(xMin, SearchMode.Nearest);
                int maxIndex = currentDataSeries.FindIndex(xMax, SearchMode.Nearest);
                indexMin = minIndex;
                indexMax = maxIndex;
            }

            // This is the number of samples between the two nearest indices, and the export starts
            // at the lower of them. Example: indices 100 and 350 give 250 samples starting at index 100.
            // For a series type other than line or band, both indices stay 0 and the count is 0.
            int sampleCount = Math.Abs(indexMax - indexMin);

            // Example: cursor indexes 350 and 100 with a maximum of 200 give a count of 250. That
            // is reported and cut to 200 samples starting at index 100.
            if (sampleCount > ViewModelLocator.GetMaximumEnabledSamplesToCopy())
            {
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem",
                    MessageID.UI_CLIPBOARD_DATA_BUFFER_RESTRICTION.ToString(), true);
                sampleCount = ViewModelLocator.GetMaximumEnabledSamplesToCopy();
            }

            string text = WaveformToCsv.Convert(snapshot, '\t', sampleCount, Math.Min(indexMin, indexMax));
            if (text == null)
            {
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.UI_CLIPBOARD_REFERENCED_DATA_MISSING.ToString(), true);
                return;
            }


            // Clipboard.SetText can throw when another process holds the clipboard; the failure is
            // then logged and reported instead of propagating.
            try
            {
                Clipboard.SetText(text, TextDataFormat.Text);
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.UI_SUCCESS_COPY_TO_CLIPBOARD.ToString(), true);

            }
            catch (Exception exception)
            {
                log.Error("Error set text to clipboard. " + exception.Message);
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.UI_CLIPBOARD_GENERAL_ERROR.ToString(), true);
            }

        }

        /// <summary>
        /// Handles the cursor toggle command. It first makes sure a series is selected, choosing
        /// series 0 if none is. It then shows or hides both cursors and their labels according to
        /// cursorChecked. Shown cursors lying outside the visible X range are moved back to one
        /// fifth in from the matching edge before the readouts are computed.
        /// </summary>
        private void ShowHideCursorInfo()
        {
            string serieType = string.Empty;
            int selectedSerie = FindSelectedSerie(out serieType);
            if (selectedSerie < 0)
            {
                // RenderableSeries must hold at least one series here, because indexing an empty
                // collection throws.
                if (RenderableSeries[0] != null)
                {
                    RenderableSeries[0].IsSelected = true;
                }
            }

            if (cursorChecked)
            {
                // Showing makes the cursor info panel, both lines and both labels visible
                // together.
                CursorInfoVisibility = Visibility.Visible;
                ((VerticalLineAnnotation)Annotations[CursorAnnotationLeftIndex]).Show();
                ((VerticalLineAnnotation)Annotations[CursorAnnotationLeftIndex]).AnnotationLabels[0].Visibility = Visibility.Visible;
                ((VerticalLineAnnotation)Annotations[CursorAnnotationRightIndex]).Show();
                ((VerticalLineAnnotation)Annotations[CursorAnnotationRightIndex]).AnnotationLabels[0].Visibility = Visibility.Visible;

                // Annotation1 not in limits
                if ((double)(Annotations[CursorAnnotationLeftIndex].X1) < (double)(XAxis.VisibleRange.Min) || (double)(Annotations[CursorAnnotationLeftIndex].X1) > (double)(XAxis.VisibleRange.Max))
                {
                    // Example: a visible X range of 100 to 600 puts a stray left cursor at 100 +
                    // 500 / 5 = 200 and a stray right cursor at 600 - 100 = 500.
                    Annotations[CursorAnnotationLeftIndex].X1 = (double)XAxis.VisibleRange.Min + (double)XAxis.VisibleRange.Diff / 5;
                }
                // Annotation2 not in limits
                if ((double)(Annotations[CursorAnnotationRightIndex].X1) < (double)(XAxis.VisibleRange.Min) || (double)(Annotations[CursorAnnotationRightIndex].X1) > (double)(XAxis.VisibleRange.Max))
                {
                    Annotations[CursorAnnotationRightIndex].X1 = (double)(XAxis.VisibleRange.Max) - (double)(XAxis.VisibleRange.Diff) / 5;
                }
                InternalUpdate();
            }
            else
            {
                // Hiding runs the selection handler while cursorChecked is false, which clears
                // IsSelected on every series. The InternalUpdate at the end then finds no
                // selection and writes FormatString(0) into every readout.
                CursorInfoVisibility = Visibility.Collapsed;
                ((VerticalLineAnnotation)Annotations[CursorAnnotationLeftIndex]).Hide();
                ((VerticalLineAnnotation)Annotations[CursorAnnotationLeftIndex]).AnnotationLabels[0].Visibility = Visibility.Collapsed;
                ((VerticalLineAnnotation)Annotations[CursorAnnotationRightIndex]).Hide();
                ((VerticalLineAnnotation)Annotations[CursorAnnotationRightIndex]).AnnotationLabels[0].Visibility = Visibility.Collapsed;
                // Forze to clear cusor rows

                SeriesSelectionModifier_SelectionChanged(null, null);
                oldSelectedSerie = 0;

            }

            UpdateDatablock();
            InternalUpdate();
        }

        /// <summary>
        /// Handles a channel button whose parameter is its number, 0 to 7. Buttons 0 to 3 map to
        /// the series with the same index. Buttons 4 to 7 map past the left channels, to
        /// LeftChannels + number - 4, so with three left channels button 5 toggles series 4. An
        /// unselected series has its visibility flipped. A selected series keeps its visibility,
        /// and the matching Checked property is flipped instead.
        /// </summary>
        private void ShowHideWF(object waveformNr)
        {
            bool isSelected = true;
            int waveFormNumber = Convert.ToInt32(waveformNr);
            // for both columns
            int waveFormNumberBis = waveFormNumber;

            // With no series there is nothing to map the button to.
            if (RenderableSeries.Count == 0)
                return;
            if (waveFormNumber < 4)
            {
                var series = RenderableSeries.ElementAt(waveFormNumber);
                if (!series.IsSelected)
                {
                    isSelected = false;
                    series.IsVisible = !series.IsVisible;
                }
            }
            else
            {
                var series = RenderableSeries.ElementAt(sciWaveform.LeftChannels + waveFormNumber - 4);
                if (!series.IsSelected)
                {
                    isSelected = false;
                    series.IsVisible = !series.IsVisible;
                }
            }

            if (isSelected)
            {
                // waveFormNumberBis equals waveFormNumber; the switch picks the Checked property
                // for that button, and numbers outside 0 to 7 match no case.
                switch (waveFormNumberBis)
                {
                    case 0:
                        LeftChannelAChecked = !LeftChannelAChecked;
                        break;
                    case 1:
                        LeftChannelBChecked = !LeftChannelBChecked;
                        break;
                    case 2:
                        LeftChannelCChecked = !LeftChannelCChecked;
                        break;
                    case 3:
                        LeftChannelDChecked = !LeftChannelDChecked;
                        break;
                    case 4:
                        RightChannelAChecked = !RightChannelAChecked;
                        break;
                    case 5:
                        RightChannelBChecked = !RightChannelBChecked;
                        break;
                    case 6:
                        RightChannelCChecked = !RightChannelCChecked;
                        break;
                    case 7:
                        RightChannelDChecked = !RightChannelDChecked;
                        break;

                }
            }

        }

        /// <summary>
        /// Reacts to series clicks from the selection modifier, and is also called directly with
        /// nulls when the cursors are hidden. With the cursors off it clears every selection.
        /// Otherwise it finds the first selected series; if a click left none selected, the
        /// previous one is selected again so the readouts keep a source. Readouts and the datablock
        /// are refreshed only when the selected index changed, for example from 0 to 2.
        /// </summary>
        private void SeriesSelectionModifier_SelectionChanged(object sender, EventArgs e)
        {
            var series = ChartModifier.ParentSurface.SelectedRenderableSeries.FirstOrDefault();

            int newSelectedSerie = -1;
            int renderableSeriesCount = RenderableSeries.Count;

            if (!cursorChecked)
            {
                for (int i = 0; i < renderableSeriesCount; i++)
                {
                    Assert.NotNull(RenderableSeries[i], "RenderableSeries not available");
                    RenderableSeries[i].IsSelected = false;
                }
                return;
            }

            for (int i = 0; i < renderableSeriesCount; i++)
            {
                Assert.NotNull(RenderableSeries[i], "RenderableSeries not available");
                if (RenderableSeries[i].IsSelected)
                {
                    newSelectedSerie = i;
                    break;
                }
            }

            // No serie selected after unselecting current so reselect old serie
            if (newSelectedSerie == -1 && oldSelectedSerie >= 0)
            {
                // Selecting the old series again does not set newSelectedSerie, so no refresh
                // follows.
                RenderableSeries[oldSelectedSerie].IsSelected = true;
            }

            if (newSelectedSerie >= 0)
            {
                bool isDiffSelection = !(oldSelectedSerie == newSelectedSerie);
                oldSelectedSerie = newSelectedSerie;
                if (isDiffSelection)
                {
                    // Update values when there has beeen a serie selection change.
                    InternalUpdate();
                    UpdateDatablock();
                }
            }
        }

        private void UpdateDatablock()
        {
            string serieType = string.Empty;
            int selectedSerie = FindSelectedSerie(out serieType);
        }

        /// <summary>
        /// Shows one button per loaded channel: slots 0 to LeftChannels - 1 and 4 to 4 +
        /// RightChannels - 1, with all others collapsed. With 3 left and 2 right channels, slots 0,
        /// 1, 2, 4 and 5 are visible. A left count above 4 also marks right slots, and a count
        /// reaching past slot 7 throws on the array index. Every channel is then marked checked,
        /// and each name is assigned to itself to raise its notification.
        /// </summary>
        private void UpdateChannelButtons()
        {
            //channel 0-3 left channels, 4-7 right channels
            for (int i = 0; i < 8; i++)
            {
                channelVisibility[i] = Visibility.Collapsed;
            }
            for (int i = 0; i < sciWaveform.LeftChannels; i++)
            {
                channelVisibility[i] = Visibility.Visible;
            }
            for (int i = 4; i < sciWaveform.RightChannels + 4; i++)
            {
                channelVisibility[i] = Visibility.Visible;
            }

            string[] letters = { "A", "B", "C", "D", "E", "F", "G", "H" };

            LeftChannelAVisibility = channelVisibility[0];
            LeftChannelBVisibility = channelVisibility[1];
            LeftChannelCVisibility = channelVisibility[2];
            LeftChannelDVisibility = channelVisibility[3];
            RightChannelAVisibility = channelVisibility[4];
            RightChannelBVisibility = channelVisibility[5];
            RightChannelCVisibility = channelVisibility[6];
            RightChannelDVisibility = channelVisibility[7];

            LeftChannelAChecked = true;
            LeftChannelBChecked = true;
            LeftChannelCChecked = true;
            LeftChannelDChecked = true;
            RightChannelAChecked = true;
            RightChannelBChecked = true;
            RightChannelCChecked = true;
            RightChannelDChecked = true;

            LeftChannel0Name = channelName[0];
            LeftChannel1Name = channelName[1];
            LeftChannel2Name = channelName[2];
            LeftChannel3Name = channelName[3];
            RightChannel0Name = channelName[4];
            RightChannel1Name = channelName[5];
            RightChannel2Name = channelName[6];
            RightChannel3Name = channelName[7];
        }

        /// <summary>
        /// Returns true when both waveforms have equal X divisions, resolution, scale, step, unit
        /// and zero. SelectionChanged uses the result to decide whether two snapshots share one
        /// X-axis title and the trigger arrow.
        /// </summary>
        private bool CheckXaxisComponents(Waveform wfLeft, Waveform wfRight)
        {
            if (wfLeft.XDivisions.Value == wfRight.XDivisions.Value &&
                wfLeft.XResolution.Value == wfRight.XResolution.Value &&
                wfLeft.XScale.Value == wfRight.XScale.Value &&
                wfLeft.XStep.Value == wfRight.XStep.Value &&
                wfLeft.XUnit.Value == wfRight.XUnit.Value &&
                wfLeft.XZero.Value == wfRight.XZero)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes every series to a semicolon-separated file at a fixed path, and only when one
        /// measurement is loaded. Each row holds sample i of every series: X and Y for an XY
        /// series, or X, Y and Y1 for an XYY series, followed by an extra semicolon. The row count
        /// comes from series 0, so every series needs at least that many samples. Any exception is
        /// caught and ignored, so a failed write shows no message.
        /// </summary>
        private void DumpSeriesToCsv()
        {
            string usb = @"c:\dump\test.csv";
            string dateline = string.Empty;
            if (sciWaveform.MeasurementCount > 1)
            {
                return;
            }
            try
            {
                var mStreamWriter = new StreamWriter(usb, false, Encoding.UTF8);
                if (mStreamWriter != null)
                {


                    for (int i = 0; i < RenderableSeries[0].DataSeries.Count; i++)
                    {
                        dateline = string.Empty;
                        foreach (IRenderableSeries rSeries in RenderableSeries)
                        {
                            IDataSeries series = rSeries.DataSeries;
                            if (series.DataSeriesType == DataSeriesType.Xy)
                            {
                                dateline = dateline + series.XValues[i] + ";";
                                dateline = dateline + series.YValues[i] + ";";
                            }
                            if (series.DataSeriesType == DataSeriesType.Xyy)
                            {
                                var series1 = (IXyyDataSeries)series;
                                dateline = dateline + series1.XValues[i] + ";";
                                dateline = dateline + series1.YValues[i] + ";";
                                dateline = dateline + series1.Y1Values[i] + ";";
                            }
                            dateline = dateline + ";";
                        }
                        mStreamWriter.WriteLine(dateline);
                    }

                    mStreamWriter.Flush();
                    mStreamWriter.Close();
                }
            }
            catch
            {

            }
        }
    }
}
