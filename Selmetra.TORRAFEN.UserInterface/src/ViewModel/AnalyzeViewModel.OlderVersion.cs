/*
 * Drives an analysis screen that shows one or two stored measurement snapshots as waveforms on a
 * SciChart surface, with a dotted grid drawn as annotations, two draggable vertical cursors, a
 * cursor readout and a datablock of scale and range values. ShowSnapshots fills the snapshot list
 * and raises SetSelectedListEvent. The view's selection then reaches SelectionChanged through
 * SelectionChangedCommand, which counts channels, loads the waveforms into the shared SciWaveform
 * helper, adopts that helper's axes, series and modifier group, and builds the annotations. The
 * annotation collection has a fixed layout: grid lines first, then the two cursors, located
 * through the computed index properties, so annotations must be added in that order. Cursor moves,
 * series selection, cursor toggling and visible-range changes then refresh the readout and
 * datablock through InternalUpdate and UpdateDatablock, while printing and screen copies are
 * handed to the view through events.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Themes;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// Nearly every bound property raises PropertyChanged under its own name, so the view sees each
    /// assignment. Most displayed values are strings that UpdateCursorBlock and UpdateDatablock1
    /// format before storing them.
    /// </summary>
    public class AnalyzeViewModel : ViewModelBase
    {
        private SnapshotCollectionModel model;
        /// <summary>
        /// Holds fresh SnapshotModel wrappers that ShowSnapshots creates around the snapshots it is
        /// given; the collection is cleared and refilled on every call rather than replaced.
        /// </summary>
        private ObservableCollection<SnapshotModel> snapshots = new ObservableCollection<SnapshotModel>();

        /// <summary>
        /// The one waveform helper that all chart work goes through: SelectionChanged loads
        /// waveforms into it and then points XAxis, YAxes, RenderableSeries and ChartModifier at
        /// the objects it owns, so series indices here and in its WaveformMapping and
        /// WaveformDataBlockMapping refer to the same entries.
        /// </summary>
        private SciWaveform sciWaveform = new SciWaveform("AnalyzeViewModel", true, false);

        private NumericAxis xAxis;
        private AxisCollection yAxes;
        private ObservableCollection<IRenderableSeries> renderableSeries;

        private AnnotationCollection annotations = new AnnotationCollection();

        private ModifierGroup chartModifier;

        private string comments = string.Empty;
        private Visibility analyzeVisibility = Visibility.Hidden;
        private Visibility cursorInfoVisibility = Visibility.Collapsed;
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

        /// <summary>
        /// These eight-slot arrays share one layout: indices 0 to 3 belong to the first (left)
        /// measurement's channel buttons and 4 to 7 to the second (right) measurement's, and the
        /// LeftChannel and RightChannel properties are simply views onto these slots.
        /// </summary>
        private Visibility[] channelVisibility = new Visibility[8];
        private Visibility buttonsCenterVisibility = Visibility.Hidden;
        private Visibility sciChartVisibility = Visibility.Hidden;
        private Visibility zoomButtonsVisibility = Visibility.Hidden;
        private Visibility resetZoomButtonVisibility;

        private bool copyButtonEnable = true;
        private bool[] channelChecked = new bool[8];
        /// <summary>
        /// These toggle fields hold the inverse of the bound CursorChecked, AxesChecked,
        /// GridChecked and ZoomChecked properties, whose getters and setters negate them. The
        /// private methods read the fields directly, so true in a field means the feature is on:
        /// for example, axesChecked true shows the axes and gridChecked true shows the grid lines.
        /// </summary>
        private bool cursorChecked;
        private bool axesChecked = true;
        private bool gridChecked = true;
        private bool zoomChecked;

        private bool isScopeRecord;
        /// <summary>
        /// Stays true unless two measurements are loaded and CheckXaxisComponents finds a
        /// difference between their first waveforms; AddExtraInfoSciChart shows the x-at-origin
        /// label only while it is true.
        /// </summary>
        private bool isXaxisTheSame = true;

        /// <summary>
        /// Index of the last series seen selected. SeriesSelectionModifier_SelectionChanged uses it
        /// to reselect that series when a click clears the selection, and to skip refreshes when
        /// the same series is picked again.
        /// </summary>
        private int oldSelectedSerie;
        /// <summary>
        /// Left-button state from the previous mouse move over a cursor, kept so that each move can
        /// be compared with the one before it.
        /// </summary>
        private MouseButtonState lastState;

        private string[] channelName = new string[8];

        /// <summary>
        /// Column-width pairs for the cursor readout: UpdateCursorBlock publishes the short pair
        /// (40 and 70) when the waveform's x scale is below 3600 and the long pair (10 and 150)
        /// otherwise, through PreTimeColumnWidth and TimeColumnWidth.
        /// </summary>
        private int shortTimeColumnWidth = 70;
        private int shortTimeColumnWidth0 = 40;
        private int longTimeColumnWidth = 150;
        private int longTimeColumnWidth0 = 10;
        private int timeColumnWidth = 40;
        private int timeColumnWidth0 = 40;
        private int datablockRow2W = 100;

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
        /// Snapshot ids the view should select when SetSelectedListEvent fires; ShowSnapshots and
        /// AddSelectedSnapshotIds always leave exactly one id in it.
        /// </summary>
        private List<long> selectedSnapshotIDsNew = new List<long>();

        /// <summary>
        /// The grid annotations come first in the collection: X minus 1 vertical lines plus Y plus
        /// 1 horizontal lines, which is X plus Y entries, so the left cursor sits at index Y plus
        /// X. With the defaults X = 12 and Y = 10 that gives 22 grid lines, cursors at 22 and 23,
        /// the zoom slots at 24 and 25, the trigger slot at 26 and a full count of 27.
        /// </summary>
        private int CursorAnnotationLeftIndex
        {
            get
            {
                return numberOfYDivisions - 1 + (numberOfXDivisions + 1);
            }
        }

        /// <summary>
        /// The right cursor is always added straight after the left one in AddAnnotations, so its
        /// slot is the next index.
        /// </summary>
        private int CursorAnnotationRightIndex
        {
            get
            {
                return CursorAnnotationLeftIndex + 1; 
            }
        }

        private int ZoomXLeftAnnotationIndex
        {
            get
            {
                return CursorAnnotationRightIndex + 1;
            }
        }

        private int ZoomXRightAnnotationIndex
        {
            get
            {
                return ZoomXLeftAnnotationIndex + 1;
            }
        }

        /// <summary>
        /// Slot checked by AddTriggerAnnotation; it only moves an existing entry here when the
        /// collection holds exactly NumAllAnnotations items.
        /// </summary>
        private int TriggerAnnotationIndex
        {
            get
            {
                return ZoomXRightAnnotationIndex + 1;
            }
        }

        /// <summary>
        /// The grid line count is the same as the first cursor index, so ShowHideGrid can treat
        /// every entry below it as a grid line.
        /// </summary>
        private int NumGridAnotations
        {
            get
            {
                return CursorAnnotationLeftIndex;
            }
        }

        private int NumAllAnnotations
        {
            get
            {
                return TriggerAnnotationIndex + 1;
            }
        }

        private Brush defaultBrush = Brushes.Black;
        /// <summary>
        /// Light grey background for the x-at-origin label, so it stays readable over the axis
        /// canvas.
        /// </summary>
        private Brush defaultBackgroundBrush = new SolidColorBrush(Color.FromRgb(249, 249, 249));

        private List<SnapshotModel> selectedSnapShotModels = new List<SnapshotModel>();

        /// <summary>
        /// Stores the division counts that every annotation index property is derived from.
        /// SelectionChanged calls it once per loaded waveform, so the last waveform's counts win.
        /// Changing the counts after annotations exist would shift the computed indices away from
        /// the entries they are meant to address.
        /// </summary>
        private void SetupAnnotations(int xDiv, int yDiv)
        {
            numberOfXDivisions = xDiv;
            numberOfYDivisions = yDiv;
        }

        /// <summary>
        /// Position of the x-at-origin TextBlock in XAxis.ModifierAxisCanvas.Children, or -1 when
        /// no label has been added to the current axis.
        /// </summary>
        private int xat0index = -1;

        private static ILogger log = Logger.GetLogger(2);

        #region Constructor, Properties

        /// <summary>
        /// Grid division defaults, used until a loaded waveform supplies its own XDivisions and
        /// YDivisions (which fall back to 12 and 10 when null).
        /// </summary>
        private int numberOfYDivisions = 10;
        private int numberOfXDivisions = 12;


        /// <summary>
        /// Wires the commands and creates empty chart collections and a modifier group, so that the
        /// bindings have non-null targets before the first selection; SelectionChanged later
        /// replaces these with the helper's own objects.
        /// </summary>
        public AnalyzeViewModel()
        {
            SelectionChangedCommand = new RelayCommand<IList>(SelectionChanged);
            ShowHideWFCommand = new RelayCommand<object>(ShowHideWF);
            CursorCommand = new RelayCommand(ShowHideCursorInfo);
            CopyChartScreenCommand = new RelayCommand(CopySciChartScreenToClipboard);
            CopyCommand = new RelayCommand(CopyToClipboard);
            AxesCommand = new RelayCommand(ShowHideAxes);
            GridCommand = new RelayCommand(ShowHideGrid);
            ZoomCommand = new RelayCommand(EnableDisableZoom);
            ZoomInCommand = new RelayCommand(ZoomIn);
            ZoomOutCommand = new RelayCommand(ZoomOut);
            ResetZoomCommand = new RelayCommand(ResetZoom);
            ZoomToRangeCommand = new RelayCommand(ZoomToRange);

            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            YAxes = new AxisCollection();
            ChartModifier = new ModifierGroup();

        }

        public string GridText { get { return ViewModelLocator.TranslationControl.Translate("GridText"); } }
        public string AxesText { get { return ViewModelLocator.TranslationControl.Translate("AxesText"); } }
        public string CursorText { get { return ViewModelLocator.TranslationControl.Translate("CursorText"); } }
        public string CopyDataText { get { return ViewModelLocator.TranslationControl.Translate("CopyData"); } }
        public string CopyScreenText { get { return ViewModelLocator.TranslationControl.Translate("CopyScreen"); } }
        public string ResetZoomText { get { return ViewModelLocator.TranslationControl.Translate("ResetZoom"); } }

        /// <summary>
        /// Created on first access from the shared data storage and kept for the view model's
        /// lifetime; ShowSnapshots uses it to look up replay snapshots.
        /// </summary>
        public SnapshotCollectionModel Model
        {
            get
            {
                return model ?? (model = new SnapshotCollectionModel(ViewModelLocator.DataStorage));
            }
        }

        public RelayCommand<IList> SelectionChangedCommand { get; private set; }
        public RelayCommand<object> ShowHideWFCommand { get; private set; }
        public RelayCommand CursorCommand { get; private set; }
        public RelayCommand CopyChartScreenCommand { get; private set; }
        public RelayCommand CopyCommand { get; private set; }
        public RelayCommand AxesCommand { get; private set; }
        public RelayCommand GridCommand { get; private set; }
        public RelayCommand ResetZoomCommand { get; private set; }
        public RelayCommand ZoomToRangeCommand { get; private set; }
        public RelayCommand ZoomCommand { get; private set; }
        public RelayCommand ZoomInCommand { get; private set; }
        public RelayCommand ZoomOutCommand { get; private set; }






        public int DatablockRow2W
        {
            get { return datablockRow2W; }
            set { datablockRow2W = value; RaisePropertyChanged("DatablockRow2W"); }
        }

        public int PreTimeColumnWidth
        {
            get { return timeColumnWidth0; }
            set { timeColumnWidth0 = value; RaisePropertyChanged("PreTimeColumnWidth"); }
        }

        public int TimeColumnWidth
        {
            get { return timeColumnWidth; }
            set { timeColumnWidth = value; RaisePropertyChanged("TimeColumnWidth"); }
        }

        public string CursorDX
        {
            get { return cursorDX; }
            set { cursorDX = value; RaisePropertyChanged("CursorDX"); }
        }

        public string CursorDYMin
        {
            get { return cursorDYMin; }
            set { cursorDYMin = value; RaisePropertyChanged("CursorDYMin"); }
        }


        public string CursorDYMax
        {
            get { return cursorDYMax; }
            set { cursorDYMax = value; RaisePropertyChanged("CursorDYMax"); }
        }

        public string CursorDYAvg
        {
            get { return cursorDYAvg; }
            set { cursorDYAvg = value; RaisePropertyChanged("CursorDYAvg"); }
        }

        public string CursorX1
        {
            get { return cursorX1; }
            set { cursorX1 = value; RaisePropertyChanged("CursorX1"); }
        }

        public string CursorY1Min
        {
            get { return cursorY1Min; }
            set { cursorY1Min = value; RaisePropertyChanged("CursorY1Min"); }
        }

        public string CursorY1Max
        {
            get { return cursorY1Max; }
            set { cursorY1Max = value; RaisePropertyChanged("CursorY1Max"); }
        }

        public string CursorY1Avg
        {
            get { return cursorY1Avg; }
            set { cursorY1Avg = value; RaisePropertyChanged("CursorY1Avg"); }
        }

        public string CursorX2
        {
            get { return cursorX2; }
            set { cursorX2 = value; RaisePropertyChanged("CursorX2"); }
        }

        public string CursorY2Min
        {
            get { return cursorY2Min; }
            set { cursorY2Min = value; RaisePropertyChanged("CursorY2Min"); }
        }

        public string CursorY2Max
        {
            get { return cursorY2Max; }
            set { cursorY2Max = value; RaisePropertyChanged("CursorY2Max"); }
        }

        public string CursorY2Avg
        {
            get { return cursorY2Avg; }
            set { cursorY2Avg = value; RaisePropertyChanged("CursorY2Avg"); }
        }

        public AnnotationCollection Annotations
        {
            get { return annotations; }
            set { annotations = value; RaisePropertyChanged("Annotations"); }
        }

        public NumericAxis XAxis
        {
            get { return xAxis; }
            set { xAxis = value; RaisePropertyChanged("XAxis"); }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return renderableSeries; }
            set { renderableSeries = value; RaisePropertyChanged("RenderableSeries"); }
        }

        public AxisCollection YAxes
        {
            get { return yAxes; }
            set { yAxes = value; RaisePropertyChanged("YAxes"); }
        }

        public ModifierGroup ChartModifier
        {
            get { return chartModifier; }
            set { chartModifier = value; RaisePropertyChanged("ChartModifier"); }
        }

        public Visibility SciChartVisibility
        {
            get { return sciChartVisibility; }
            set { sciChartVisibility = value; RaisePropertyChanged("SciChartVisibility"); }
        }

        public Visibility AnalyzeVisibility
        {
            get { return analyzeVisibility; }
            set 
            { 
                analyzeVisibility = value; RaisePropertyChanged("AnalyzeVisibility");
                // Any value other than Visible switches the helper out of analyze mode; switching
                // it back on happens only at the end of a successful SelectionChanged.
                if (value != Visibility.Visible)
                {
                    sciWaveform.AnalyzeMode = false;
                }
                
            }
        }

        public bool CopyButtonEnable
        {
            get { return copyButtonEnable; }
            set { copyButtonEnable = value; RaisePropertyChanged("CopyButtonEnable"); }
        }

        public Visibility CursorInfoVisibility
        {
            get { return cursorInfoVisibility; }
            set { cursorInfoVisibility = value; RaisePropertyChanged("CursorInfoVisibility"); }
        }

        public bool CursorChecked
        {
            get { return !cursorChecked; }
            // The bound value is stored inverted, and CopyButtonEnable follows the field, so data
            // copying is offered only while the cursors are shown. For example, ClearAllData
            // assigns CursorChecked = true, which stores false, hides the cursors and disables
            // copying.
            set { cursorChecked = !value; RaisePropertyChanged("CursorChecked"); CopyButtonEnable = cursorChecked; }
        }

        public bool AxesChecked
        {
            get { return !axesChecked; }
            set { axesChecked = !value; RaisePropertyChanged("AxesChecked"); }
        }

        public bool GridChecked
        {
            get { return !gridChecked; }
            set { gridChecked = !value; RaisePropertyChanged("GridChecked"); }
        }

        public bool ZoomChecked
        {
            get { return !zoomChecked; }
            set { zoomChecked = !value; RaisePropertyChanged("ZoomChecked"); }
        }

        public bool LeftChannelAChecked { get { return channelChecked[0]; } set { channelChecked[0] = value; RaisePropertyChanged("LeftChannelAChecked"); } }
        public bool LeftChannelBChecked { get { return channelChecked[1]; } set { channelChecked[1] = value; RaisePropertyChanged("LeftChannelBChecked"); } }
        public bool LeftChannelCChecked { get { return channelChecked[2]; } set { channelChecked[2] = value; RaisePropertyChanged("LeftChannelCChecked"); } }
        public bool LeftChannelDChecked { get { return channelChecked[3]; } set { channelChecked[3] = value; RaisePropertyChanged("LeftChannelDChecked"); } }

        public Visibility LeftChannelAVisibility { get { return channelVisibility[0]; } set { channelVisibility[0] = value; RaisePropertyChanged("LeftChannelAVisibility"); } }
        public Visibility LeftChannelBVisibility { get { return channelVisibility[1]; } set { channelVisibility[1] = value; RaisePropertyChanged("LeftChannelBVisibility"); } }
        public Visibility LeftChannelCVisibility { get { return channelVisibility[2]; } set { channelVisibility[2] = value; RaisePropertyChanged("LeftChannelCVisibility"); } }
        public Visibility LeftChannelDVisibility { get { return channelVisibility[3]; } set { channelVisibility[3] = value; RaisePropertyChanged("LeftChannelDVisibility"); } }

        public bool RightChannelAChecked { get { return channelChecked[4]; } set { channelChecked[4] = value; RaisePropertyChanged("RightChannelAChecked"); } }
        public bool RightChannelBChecked { get { return channelChecked[5]; } set { channelChecked[5] = value; RaisePropertyChanged("RightChannelBChecked"); } }
        public bool RightChannelCChecked { get { return channelChecked[6]; } set { channelChecked[6] = value; RaisePropertyChanged("RightChannelCChecked"); } }
        public bool RightChannelDChecked { get { return channelChecked[7]; } set { channelChecked[7] = value; RaisePropertyChanged("RightChannelDChecked"); } }

        public Visibility RightChannelAVisibility { get { return channelVisibility[4]; } set { channelVisibility[4] = value; RaisePropertyChanged("RightChannelAVisibility"); } }
        public Visibility RightChannelBVisibility { get { return channelVisibility[5]; } set { channelVisibility[5] = value; RaisePropertyChanged("RightChannelBVisibility"); } }
        public Visibility RightChannelCVisibility { get { return channelVisibility[6]; } set { channelVisibility[6] = value; RaisePropertyChanged("RightChannelCVisibility"); } }
        public Visibility RightChannelDVisibility { get { return channelVisibility[7]; } set { channelVisibility[7] = value; RaisePropertyChanged("RightChannelDVisibility"); } }

        public ObservableCollection<SnapshotModel> Snapshots
        {
            get { return snapshots; }
            set { snapshots = value; RaisePropertyChanged("Snapshots"); }
        }

        public Visibility ButtonsCenterVisibility
        {
            get { return buttonsCenterVisibility; }
            set { buttonsCenterVisibility = value; RaisePropertyChanged("ButtonsCenterVisibility"); }
        }

        public Visibility ZoomButtonsVisibility
        {
            get { return zoomButtonsVisibility; }
            set { zoomButtonsVisibility = value; RaisePropertyChanged("ZoomButtonsVisibility"); }
        }

        public Visibility ResetZoomButtonVisibility
        {
            get { return Visibility.Visible; }
            set { resetZoomButtonVisibility = value; RaisePropertyChanged("ResetZoomButtonVisibility"); }
        }

        public List<long> SelectedSnapshotIDsNew
        {
            get
            {
                return selectedSnapshotIDsNew;
            }
            set 
            {
                selectedSnapshotIDsNew = value;
            }
        }

        public string LeftChannel0Name { get { return channelName[0]; } set { channelName[0] = value; RaisePropertyChanged("LeftChannel0Name"); } }
        public string LeftChannel1Name { get { return channelName[1]; } set { channelName[1] = value; RaisePropertyChanged("LeftChannel1Name"); } }
        public string LeftChannel2Name { get { return channelName[2]; } set { channelName[2] = value; RaisePropertyChanged("LeftChannel2Name"); } }
        public string LeftChannel3Name { get { return channelName[3]; } set { channelName[3] = value; RaisePropertyChanged("LeftChannel3Name"); } }

        public string RightChannel0Name { get { return channelName[4]; } set { channelName[4] = value; RaisePropertyChanged("RightChannel0Name"); } }
        public string RightChannel1Name { get { return channelName[5]; } set { channelName[5] = value; RaisePropertyChanged("RightChannel1Name"); } }
        public string RightChannel2Name { get { return channelName[6]; } set { channelName[6] = value; RaisePropertyChanged("RightChannel2Name"); } }
        public string RightChannel3Name { get { return channelName[7]; } set { channelName[7] = value; RaisePropertyChanged("RightChannel3Name"); } }

        public string CursorX1Time
        {
            get { return cursorX1Time; }
            set { cursorX1Time = value; RaisePropertyChanged("CursorX1Time"); }
        }

        public string CursorX2Time
        {
            get { return cursorX2Time; }
            set { cursorX2Time = value; RaisePropertyChanged("CursorX2Time"); }
        }

        public string DatablockName
        {
            get { return datablockName; }
            set { datablockName = value; RaisePropertyChanged("DatablockName"); }
        }

        public string DatablockDate
        {
            get { return datablockDate; }
            set { datablockDate = value; RaisePropertyChanged("DatablockDate"); }
        }

        public string DatablockTime
        {
            get { return datablockTime; }
            set { datablockTime = value; RaisePropertyChanged("DatablockTime"); }
        }

        public string DatablockYScaleValue
        {
            get { return datablockYScaleValue; }
            set { datablockYScaleValue = value; RaisePropertyChanged("DatablockYScaleValue"); }
        }

        public string DatablockYScaleUnit
        {
            get { return datablockYScaleUnit; }
            set { datablockYScaleUnit = value; RaisePropertyChanged("DatablockYScaleUnit"); }
        }

        public string DatablockYat50Value
        {
            get { return datablockYat50Value; }
            set { datablockYat50Value = value; RaisePropertyChanged("DatablockYat50Value"); }
        }

        public string DatablockYat50Unit
        {
            get { return datablockYat50Unit; }
            set { datablockYat50Unit = value; RaisePropertyChanged("DatablockYat50Unit"); }
        }

        public string DatablockXScaleValue
        {
            get { return datablockXScaleValue; }
            set { datablockXScaleValue = value; RaisePropertyChanged("DatablockXScaleValue"); }
        }

        public string DatablockXScaleUnit
        {
            get { return datablockXScaleUnit; }
            set { datablockXScaleUnit = value; RaisePropertyChanged("DatablockXScaleUnit"); }
        }

        public string DatablockXat0Value
        {
            get { return datablockXat0Value; }
            set { datablockXat0Value = value; RaisePropertyChanged("DatablockXat0Value"); }
        }

        public string DatablockXat0Unit
        {
            get { return datablockXat0Unit; }
            set { datablockXat0Unit = value; RaisePropertyChanged("DatablockXat0Unit"); }
        }

        public string DatablockXSizeSelected
        {
            get { return datablockXSizeSelected; }
            set { datablockXSizeSelected = value; RaisePropertyChanged("DatablockXSizeSelected"); }
        }

        public string DatablockXSizeTotal
        {
            get { return datablockXSizeTotal; }
            set { datablockXSizeTotal = value; RaisePropertyChanged("DatablockXSizeTotal"); }
        }

        public string DatablockMaximumValue
        {
            get { return datablockMaximumValue; }
            set { datablockMaximumValue = value; RaisePropertyChanged("DatablockMaximumValue"); }
        }

        public string DatablockMinimumValue
        {
            get { return datablockMinimumValue; }
            set { datablockMinimumValue = value; RaisePropertyChanged("DatablockMinimumValue"); }
        }

        public List<SnapshotModel> SelectedSnapShotModels
        {
            get { return selectedSnapShotModels; }
            set { selectedSnapShotModels = value; }
        }

        #endregion

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when the
        /// view has not subscribed.
        /// </summary>
        public event EventHandler SetSelectedListEvent = (s, e) => { };

        public event EventHandler PrintSciChartEvent = (s, e) => { };

        public event EventHandler CopySciChartEvent = (s, e) => { };

        /// <summary>
        /// Printing is done by the view; this only raises PrintSciChartEvent with a null EventArgs.
        /// </summary>
        public void PrintSciChart()
        {
            PrintSciChartEvent(this, null);
        }

        /// <summary>
        /// Rebuilds the snapshot list and clears the chart, leaving the actual waveform load to the
        /// selection that the view makes after SetSelectedListEvent.
        /// </summary>
        public void ShowSnapshots(List<SnapshotModel> snapshotModels)
        {
            Snapshots.Clear();
                        
            // A single replay snapshot expands to every replay snapshot that the model returns for
            // its id, so the user sees the whole replay set; any other input, including several
            // replay snapshots, is shown as given.
            if (snapshotModels.Count == 1 && snapshotModels[0].Snapshot.IsReplay.Value)       // also show all others 
            {
                int snapshotId = (int)snapshotModels[0].Snapshot.SnapshotId;

                foreach (SnapshotModel snapshotModel in Model.GetReplaySnapshots(snapshotId))
                {
                    SnapshotModel snapShotDisplay = new SnapshotModel(snapshotModel.Snapshot);
                    snapshots.Add(snapShotDisplay);
                }
            }
            else       // show only the selected ones by the user
            {
                foreach (SnapshotModel snapshotModel in snapshotModels)
                {
                    SnapshotModel snapShotDisplay = new SnapshotModel(snapshotModel.Snapshot);
                    snapshots.Add(snapShotDisplay);
                }
            }
            UpdateChannelButtons();

            // The chart data is cleared and the channel buttons are hidden until SelectionChanged
            // loads a new selection.
            sciWaveform.ClearData();
            ButtonsCenterVisibility = Visibility.Hidden;

            // An empty result raises no event; otherwise the first displayed snapshot becomes the
            // only selected id, so the view selects it and triggers SelectionChanged.
            if (snapshots.Count >= 1)
            {
                long newSelectedSnapshotId = snapshots[0].Snapshot.SnapshotId;
                
                SelectedSnapshotIDsNew.Clear();
                SelectedSnapshotIDsNew.Add(newSelectedSnapshotId);
                SetSelectedListEvent(this, null);
            }
        }

        /// <summary>
        /// Replaces any earlier selection with this single id before asking the view to apply it.
        /// </summary>
        public void AddSelectedSnapshotIds(long newId)
        {
            SelectedSnapshotIDsNew.Clear();
            SelectedSnapshotIDsNew.Add(newId);
            SetSelectedListEvent(this, null);
        }

        public void SciChartSurface_Loaded()
        {

        }

        /// <summary>
        /// Redraws the x-at-origin label and reapplies the grid visibility after each render; both
        /// branches leave gridChecked unchanged and differ only in the value that ShowHideGrid then
        /// applies.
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
        /// Range changes are ignored while the analyze view is hidden or collapsed. Otherwise the
        /// datablock, the x-at-origin label and the trigger marker's height are recomputed for the
        /// new visible range.
        /// </summary>
        public void VisibleRangeChanged()
        {
            if (AnalyzeVisibility == Visibility.Collapsed || AnalyzeVisibility == Visibility.Hidden)
            {
                return;
            }

            UpdateDatablock();

            AddExtraInfoSciChart();
            AddTriggerAnnotation();
        }

        #region private methods

        override public void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Entry point for the snapshot list selection. It resets the channel counts, clears the
        /// chart and annotations, checks that the selected snapshots carry waveforms, counts each
        /// measurement's trace and reference channels, and loads every waveform into the helper. It
        /// then adopts the helper's axes and series and builds the grid and cursor annotations in
        /// index order. On any early return the chart stays hidden.
        /// </summary>
        private void SelectionChanged(IList items)
        {
            isXaxisTheSame = true;
            oldSelectedSerie = 0;

            sciWaveform.MeasurementCount = 0;
            sciWaveform.LeftChannels = 0;
            sciWaveform.RightChannels = 0;

            sciWaveform.LeftReferenceChannels = 0;
            sciWaveform.RightReferenceChannels = 0;

            // Only one or two selected items are copied into SelectedSnapShotModels, and the print
            // and copy buttons are reconfigured to match.
            if (items.Count == 1)
            {
                SelectedSnapShotModels.Clear();
                SelectedSnapShotModels.Add((SnapshotModel)items[0]);
                ViewModelLocator.MenuStatic.EnablePrintCopyButtons(true, true, false);
            }
            if (items.Count == 2)
            {
                SelectedSnapShotModels.Clear();
                SelectedSnapShotModels.Add((SnapshotModel)items[0]);
                SelectedSnapShotModels.Add((SnapshotModel)items[1]);
                ViewModelLocator.MenuStatic.EnablePrintCopyButtons(false, true, false);
            }

            //Clear all the data from the chart
            ClearAllData();

            if (items == null)
            {
                SciChartVisibility = Visibility.Hidden;
                return;
            }

            // show chart if channel has waveform
            if ((items.Count == 1 && !SelectedSnapShotModels[0].HasWaveform))
            {
                SciChartVisibility = Visibility.Hidden;
                return;
            }
            // With two measurements, both must carry a waveform; if either lacks one the chart
            // stays hidden.
            if (items.Count == 2)
            {
                if (!SelectedSnapShotModels[0].HasWaveform || !SelectedSnapShotModels[1].HasWaveform)
                {
                    SciChartVisibility = Visibility.Hidden;
                    return;
                }
            }

            // At most two measurements are charted; for example, three selected items still give a
            // count of 2, and only items 0 and 1 are read below.
            sciWaveform.MeasurementCount = items.Count;
            if (sciWaveform.MeasurementCount == 0)
            {
                SciChartVisibility = Visibility.Hidden;
                return;
            }

            // currently we can only select two measurements
            if (sciWaveform.MeasurementCount >= 2)
            {
                sciWaveform.MeasurementCount = 2;
            }

            if (sciWaveform.MeasurementCount >= 1)
            {
                // Left channels are the first measurement's plain trace waveforms (scope, trend,
                // reading or analyzer); these counts decide which channel buttons appear and where
                // the right-hand series begin in RenderableSeries.
                sciWaveform.LeftChannels = ((SnapshotModel)items[0]).Snapshot.Waveforms.Count(s => s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_TRACE ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_TREND_TRACE ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_READING_TRACE ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_TRACE);

                // Reference channels include both the plain and the complex reference types.
                sciWaveform.LeftReferenceChannels = ((SnapshotModel)items[0]).Snapshot.Waveforms.Count(s => s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_REFERENCE ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_TREND_REFERENCE ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_READING_REFERENCE ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_REFERENCE ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_REFERENCE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_TREND_REFERENCE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_READING_REFERENCE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_REFERENCE_COMPLEX);

                // SOME WAVEFORMS ARE OF A DIFFERENT WAVEFORM TYPE
                if (sciWaveform.LeftChannels == 0)
                {
                    sciWaveform.LeftChannels = ((SnapshotModel)items[0]).Snapshot.Waveforms.Count(s =>
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_TRACE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_TREND_TRACE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_READING_TRACE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_TRACE_COMPLEX);
                    // When the snapshot has no plain traces, its complex traces are counted as
                    // channels instead and the reference count is forced to 1.
                    sciWaveform.LeftReferenceChannels = 1;  
                }

            }
            if (sciWaveform.MeasurementCount == 2)
            {
                sciWaveform.RightChannels = ((SnapshotModel)items[1]).Snapshot.Waveforms.Count(s => s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_TRACE ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_TREND_TRACE ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_READING_TRACE ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_TRACE);

                sciWaveform.RightReferenceChannels = ((SnapshotModel)items[1]).Snapshot.Waveforms.Count(s => s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_REFERENCE ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_TREND_REFERENCE ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_READING_REFERENCE ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_REFERENCE ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_REFERENCE_COMPLEX ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_TREND_REFERENCE_COMPLEX ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_READING_REFERENCE_COMPLEX ||
                                  s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_REFERENCE_COMPLEX);

                // SOME WAVEFORMS ARE OF A DIFFERENT WAVEFORM TYPE
                if (sciWaveform.RightChannels == 0)
                {
                    sciWaveform.RightChannels = ((SnapshotModel)items[1]).Snapshot.Waveforms.Count(s =>
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_TRACE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_TREND_TRACE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_READING_TRACE_COMPLEX ||
                                 s.TraceId == (short)SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_TRACE_COMPLEX);
                    sciWaveform.RightReferenceChannels = 1;  
                }

                // Only the first waveform of each measurement is compared; the result decides
                // whether the shared x-at-origin label is shown.
                Waveform wf1 = ((SnapshotModel)items[0]).Snapshot.Waveforms.First();
                Waveform wf2 = ((SnapshotModel)items[1]).Snapshot.Waveforms.First();
                isXaxisTheSame = CheckXaxisComponents(wf1, wf2);
            }

            // Waveforms are added measurement by measurement, each in ascending TraceId order, and
            // this order is what the helper's series and mapping indices follow.
            sciWaveform.ClearWaveforms();
            bool hasWaveform = false;
            for (int i = 0; i < sciWaveform.MeasurementCount; i++)
            {
                int wfIndex = 0;
                foreach (Waveform wf in ((SnapshotModel)items[i]).Snapshot.Waveforms.OrderBy(s => s.TraceId))
                {
                    double XScale = (double)wf.XScale;
                    short XUnit = (short)wf.XUnit;

                    sciWaveform.AddWaveform(wf);

                    // Called for each waveform, so the grid takes the divisions of the last
                    // waveform loaded.
                    SetupAnnotations((int)(wf.XDivisions ?? 12), (int)(wf.YDivisions ?? 10));

                    hasWaveform = sciWaveform.Waveforms != null && sciWaveform.Waveforms.Count > 0;

                    wfIndex++;
                }
            }


            if (hasWaveform)
            {
                // The first loaded waveform decides whether the data set is built as a scope
                // record.
                isScopeRecord = sciWaveform.WaveformIsScopeRecord(sciWaveform.Waveforms[0]);
                sciWaveform.AnalyzeMode = false;
                sciWaveform.CreateDataSetAndSeries(isScopeRecord);
                sciWaveform.ShowWaveforms();

                XAxis = sciWaveform.XAxis;
                // A new axis comes with a new modifier canvas, so any stored label index no longer
                // applies and is reset before AddExtraInfoSciChart runs again.
                xat0index = -1;
                YAxes = sciWaveform.YAxes;
                ChartModifier = sciWaveform.ChartModifier;
                RenderableSeries = sciWaveform.RenderableSeries;
                YAxes = sciWaveform.YAxes;

                // Order matters here: the chart's own grid is switched off, the grid annotations
                // are added first so that they fill indices 0 to X+Y-1, and the cursors then land
                // on the indices that CursorAnnotationLeftIndex and CursorAnnotationRightIndex
                // compute.
                HideRealChartGrid();

                ShowHideAxes();

                AddGridAnnotations();

                AddAnnotations();

                UpdateChannelButtons();
                ButtonsCenterVisibility = Visibility.Visible;

                // init call
                AnalyzeViewModel_AnnotationMouseMove(null, null);

                // This modifier reports clicks on a series, so that
                // SeriesSelectionModifier_SelectionChanged can refresh the readout and datablock
                // for the newly selected series.
                SeriesSelectionModifier ssm = new SeriesSelectionModifier();
                ssm.SelectionChanged += SeriesSelectionModifier_SelectionChanged;
                ChartModifier.ChildModifiers.Add(ssm);

                sciWaveform.AnalyzeMode = true;
                SciChartVisibility = Visibility.Visible;

                // create zoomborder
                ZoomChecked = false;
                // Assigning ZoomChecked = false stores true, so the first call enables zooming;
                // ZoomChecked = true then stores false, so the second call disables it again,
                // leaving zoom off after the chart is built.
                EnableDisableZoom();
                ZoomChecked = true;
                EnableDisableZoom();
            }
        }

        /// <summary>
        /// Returns the view to its no-selection state: annotations are emptied so that the index
        /// layout can be rebuilt from zero, and the toggle fields go back to zoom off, axes on,
        /// grid on and cursors off.
        /// </summary>
        private void ClearAllData()
        {
            Annotations.Clear();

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
        /// Draws the chart grid as dotted gray line annotations in relative coordinates (0 to 1
        /// across the plot area), tied to the first Y axis. Vertical lines are added before
        /// horizontal ones, and together they make up the X+Y entries that the cursor index
        /// properties assume.
        /// </summary>
        private void AddGridAnnotations()
        {
            int count = numberOfXDivisions;
            
            LineAnnotation[] annVert = new LineAnnotation[count - 1];
            
            for (int i = 0; i < count - 1; i++)
            {
                // Only the inner vertical lines are drawn: with 12 divisions, i = 0 to 10 gives
                // positions 1/12 up to 11/12, that is 11 lines.
                double xpos = (double)(i + 1) / count;
                annVert[i] = new LineAnnotation();
                Assert.NotNull(annVert[i], "AnnVert not available");
                annVert[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                annVert[i].YAxisId = YAxes[0].Id;
                annVert[i].X1 = xpos;
                annVert[i].X2 = xpos;
                annVert[i].Y1 = 0;
                annVert[i].Y2 = 1;
                annVert[i].StrokeThickness = 1;
                annVert[i].Stroke = new SolidColorBrush(Colors.Gray);
                annVert[i].StrokeDashArray = new DoubleCollection() { 1, 1 };
                Annotations.Add(annVert[i]);
            }

            int count1 = numberOfYDivisions;
            string debugMessage = "Generated Y grid: ";
            int myCountY = 0;

            // Horizontal lines include both edges: with 10 divisions, i = 0 to 10 gives 0.0, 0.1,
            // up to 1.0, that is 11 lines.
            LineAnnotation[] annHor = new LineAnnotation[count1 + 1];
            
            for (int i = 0; i < count1 + 1;  i++)
            {
                double ypos = (double)i / count1;
                annHor[i] = new LineAnnotation();
                Assert.NotNull(annHor[i], "AnnHor not available");
                annHor[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                annHor[i].YAxisId = YAxes[0].Id;
                annHor[i].X1 = 0;
                annHor[i].X2 = 1;
                annHor[i].Y1 = ypos;
                annHor[i].Y2 = ypos;
                annHor[i].StrokeThickness = 1;
                annHor[i].Stroke = new SolidColorBrush(Colors.Gray);
                annHor[i].StrokeDashArray = new DoubleCollection() { 1, 1 };
                debugMessage = debugMessage + "(" + ypos + ")";
                Annotations.Add(annHor[i]);
                myCountY++;
            }
            debugMessage = debugMessage + " count:[" + myCountY + "]";
        }

        /// <summary>
        /// Places a small arrow at X = 0 along the bottom of the first Y axis's visible range. Its
        /// height is one hundredth of that range: for a range of -5 to 5, Y1 is -5 and Y2 is -4.9.
        /// </summary>
        private void AddTriggerAnnotation()
        {
            // An existing arrow is only moved when the collection holds exactly the full
            // annotation count; otherwise a new arrow is built, provided at least one Y axis
            // exists.
            if (Annotations.Count == NumAllAnnotations)
            {
                Annotations[TriggerAnnotationIndex].Y1 = YAxes[0].VisibleRange.Min;
                Annotations[TriggerAnnotationIndex].Y2 = (double)YAxes[0].VisibleRange.Min + ((double)YAxes[0].VisibleRange.Max - (double)YAxes[0].VisibleRange.Min) / 100.0;
            }
            else                                                    // OPBOUW
            {
                
                if (YAxes.Count > 0)
                {
                    // Draw trigger    
                    double triggerTime = 0.0;
                    LineArrowAnnotation triggerArrow = new LineArrowAnnotation();
                    triggerArrow.YAxisId = YAxes[0].Id;
                    triggerArrow.IsEditable = false;

                    triggerArrow.X1 = triggerTime;
                    triggerArrow.X2 = triggerTime;

                    triggerArrow.Y1 = YAxes[0].VisibleRange.Min;
                    triggerArrow.Y2 = (double)YAxes[0].VisibleRange.Min + ((double)YAxes[0].VisibleRange.Max - (double)YAxes[0].VisibleRange.Min) / 100.0;
                    triggerArrow.Stroke = new SolidColorBrush(Colors.Black);
                    triggerArrow.MinHeight = 30;
                    triggerArrow.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    Annotations.Add(triggerArrow);
                    
                }
                
            }
        }
        
        /// <summary>
        /// Creates the two orange vertical cursors and registers their mouse-move handler. They
        /// start hidden with hidden labels, and ShowHideCursorInfo shows them later when cursors
        /// are switched on.
        /// </summary>
        private void AddAnnotations()
        {
            Brush cursorColor = new SolidColorBrush(Colors.Orange);

            VerticalLineAnnotation cursor0 = new VerticalLineAnnotation();
            // Each cursor starts one fifth of the visible width in from its edge: for a visible
            // range of 0 to 10, cursor 1 is placed at 2 and cursor 2 at 8.
            cursor0.X1 = (double)XAxis.VisibleRange.Min + (double)XAxis.VisibleRange.Diff / 5;
            cursor0.Name = "Cursor0";
            cursor0.YAxisId = YAxes[0].Id;
            cursor0.IsEditable = true;
            cursor0.StrokeThickness = 2;
            cursor0.Stroke = cursorColor;
            cursor0.ShowLabel = true;
            cursor0.VerticalAlignment = VerticalAlignment.Stretch;
            
            VerticalLineAnnotation cursor1 = new VerticalLineAnnotation();
            cursor1.X1 = (double)XAxis.VisibleRange.Max - (double)XAxis.VisibleRange.Diff / 5;
            cursor1.Name = "Cursor1";
            cursor1.YAxisId = YAxes[0].Id;
            cursor1.IsEditable = true;
            cursor1.StrokeThickness = 2;
            cursor1.Stroke = cursorColor;
            cursor1.ShowLabel = true;
            cursor1.VerticalAlignment = VerticalAlignment.Stretch;

            // Adding only while the collection is not past the full count keeps the cursors at
            // their computed indices directly after the grid lines.
            if (annotations.Count <= NumAllAnnotations)
            {
                Annotations.Add(cursor0);
                Annotations.Add(cursor1);
                cursor0.Hide();
                cursor1.Hide();
                cursor0.AnnotationLabels[0].Visibility = Visibility.Hidden;
                cursor1.AnnotationLabels[0].Visibility = Visibility.Hidden;

                // The labels "1" and "2" match the X1 and X2 fields of the cursor readout.
                cursor0.AnnotationLabels[0].Text = "1";
                cursor1.AnnotationLabels[0].Text = "2";

                // The handler is attached through the computed indices, which presumes that the
                // two cursors just added sit exactly there, that is, that the grid lines were
                // added first.
                Assert.IsTrue(CursorAnnotationLeftIndex >= 0, "CursorAnnotationLeftIndex out of range");
                Assert.NotNull(annotations[CursorAnnotationLeftIndex], "Annotations not available");
                ((IPublishMouseEvents)annotations[CursorAnnotationLeftIndex]).MouseMove += new MouseEventHandler(AnalyzeViewModel_AnnotationMouseMove);

                Assert.IsTrue(CursorAnnotationRightIndex >= 0, "CursorAnnotationRightIndex out of range");
                Assert.NotNull(annotations[CursorAnnotationRightIndex], "Annotations not available");
                ((IPublishMouseEvents)annotations[CursorAnnotationRightIndex]).MouseMove += new MouseEventHandler(AnalyzeViewModel_AnnotationMouseMove);
            }

            Brush zoomBorderColor = new SolidColorBrush(Colors.DeepSkyBlue);
        }

        /// <summary>
        /// Keeps a TextBlock on the X axis's modifier canvas that shows the x value at the left
        /// edge of the plot. It creates the label once, stores its child index in xat0index, and
        /// rewrites its text on later calls. When the two measurements' X axes differ it removes
        /// the label instead.
        /// </summary>
        private void AddExtraInfoSciChart()
        {
            string xAtZeroAsString = string.Empty;

            if (sciWaveform.Waveforms != null && sciWaveform.Waveforms.Count > 0)
            {
                // X at 0 is the start of the visible range, or the waveform start when there is no axis yet
                double xAt0 = (xAxis == null) ? (double)sciWaveform.Waveforms[0].XZero : (double)XAxis.VisibleRange.Min;

                if (xAxis != null)
                {
                    double secsPerDiv = Math.Round((double)XAxis.VisibleRange.Diff / sciWaveform.NumberOfXDivisions, 1);
                }
                else
                {
                    double xScale = (double)sciWaveform.Waveforms[0].XScale;
                }


                // Units come from the first loaded waveform; the FU_HH_MM_SS unit selects
                // clock-style formatting in SmartNumber.
                short xUnit = sciWaveform.Waveforms[0].XUnit.Value;
                string xUnitAsString = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)xUnit);



                bool isHmsOrDuration = (xUnit == (short)SelmetraUnitID.FU_HH_MM_SS) ? true : false;
                
                // A start value of exactly 0 is always formatted in the non-clock style.
                xAtZeroAsString = (xAt0 == 0) ? SmartNumber.GetString(false, 0, xUnitAsString, true, false) : SmartNumber.GetString(isHmsOrDuration, xAt0, xUnitAsString, true, false);
                if (XAxis != null && XAxis.ModifierAxisCanvas != null)
                {
                    if (isXaxisTheSame)
                    {
                        TextBlock textBlock = null;
                        // A label that already exists is looked up by its stored index and only
                        // its text is changed, so it is not added twice.
                        if (xat0index > -1)
                        {
                            textBlock = (TextBlock)XAxis.ModifierAxisCanvas.Children[xat0index];
                        }
                        else
                        {
                            textBlock = new TextBlock()
                            {
                                Name = "xat0",
                                Text = "  " + xAtZeroAsString + "  ",
                                Foreground = defaultBrush,
                                Background = defaultBackgroundBrush
                            };

                            // Offsets within the axis canvas: 10 down from the top and 25 to the
                            // left of the canvas origin.
                            AxisCanvas.SetTop(textBlock, 10);
                            AxisCanvas.SetLeft(textBlock, -25);
                            // Children.Add returns the index of the new child, and that index is
                            // what later calls reuse.
                            xat0index = XAxis.ModifierAxisCanvas.Children.Add(textBlock);
                            textBlock = (TextBlock)XAxis.ModifierAxisCanvas.Children[xat0index];
                        }

                        textBlock.Text = "  " + xAtZeroAsString + "  ";
                    }

                    else
                    {
                        // With differing X axes there is no shared start value. The x-at-origin
                        // label is removed if it is there.
                        if (xat0index > -1)
                        {
                            XAxis.ModifierAxisCanvas.Children.RemoveAt(xat0index);
                            xat0index = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles mouse moves on either cursor: a null argument returns at once, and otherwise the
        /// left-button state is saved in lastState and the cursor readout is recomputed, so the
        /// values follow the cursor while it is dragged.
        /// </summary>
        private void AnalyzeViewModel_AnnotationMouseMove(object sender, MouseEventArgs e)
        {
            if (e==null)
            {
                return;
            }

            MouseButtonState currentState = e.LeftButton;
            MouseButtonState previousState = lastState;
            lastState = currentState;
            bool stoppedDragging = (currentState == MouseButtonState.Released && previousState == MouseButtonState.Pressed);
            InternalUpdate();
        }

        private void ShowCursorInfoTrendPlot()
        {
            double y1Min = 0.0;
            double y1Max = 0.0;
            double y2Min = 0.0;
            double y2Max = 0.0;
            double y1Avg = 0.0;
            double y2Avg = 0.0;
            double cursor1 = 0.0;
            double cursor2 = 0.0;

            string serieType;
            int selectedSerie = FindSelectedSerie(out serieType);
            if (selectedSerie < 0)
            {
                return;
            }

            Waveform wf = sciWaveform.WaveformMapping[selectedSerie];


            string yUnit = " " + sciWaveform.CalculateUnit(wf.YUnit.Value, wf.YScale.Value, false, false);

            int count = sciWaveform.RenderableSeries[selectedSerie].DataSeries.Count;
            cursor1 = (double)sciWaveform.RenderableSeries[selectedSerie].DataSeries.XValues[count - 1];

            double cursorX1 = (double)annotations[CursorAnnotationLeftIndex].X1;
            GetMinMaxFromBandSeries(selectedSerie, cursorX1, out y1Min, out y1Max);
            CursorY1Min = FormatString(y1Min);
            CursorY1Max = FormatString(y1Max) + "     ";


            if (sciWaveform.RenderableSeries.Count > (selectedSerie + 1))
            {
                XyDataSeries<double, double> y1AvgDs = (XyDataSeries<double, double>)sciWaveform.RenderableSeries[selectedSerie + 1].DataSeries;
                int idx1 = y1AvgDs.FindIndex(cursorX1, SearchMode.Nearest);
                y1Avg = y1AvgDs.YValues[idx1];
                CursorY1Avg = FormatString(y1Avg) + yUnit;
            }


            double cursorX2 = (double)annotations[CursorAnnotationRightIndex].X1;
            GetMinMaxFromBandSeries(selectedSerie, cursorX2, out y2Min, out y2Max);
            CursorY2Min = FormatString(y2Min);
            CursorY2Max = FormatString(y2Max) + "     ";

            if (sciWaveform.RenderableSeries.Count > (selectedSerie + 1))
            {
                XyDataSeries<double, double> y2AvgDs = (XyDataSeries<double, double>)sciWaveform.RenderableSeries[selectedSerie + 1].DataSeries;
                int idx2 = y2AvgDs.FindIndex(cursorX2, SearchMode.Nearest);
                y2Avg = y2AvgDs.YValues[idx2];
                CursorY2Avg = FormatString(y2Avg) + yUnit;
            }

            CursorDYMin = FormatString(y2Min - y1Min);
            CursorDYMax = FormatString(y2Max - y1Max) + "     ";
            CursorDYAvg = FormatString(y2Avg - y1Avg) + yUnit;

            if (cursorX1 > cursor1)
            {
                CursorY1Min = "---";
                CursorY1Max = "---     ";
                CursorY1Avg = "---" + yUnit;
            }

            if (cursorX2 > cursor1)
            {
                CursorY2Min = "---";
                CursorY2Max = "---     ";
                CursorY2Avg = "---" + yUnit;
            }

            if (cursorX1 > cursor1 || cursorX2 > cursor1)
            {
                CursorDYMin = "---";
                CursorDYMax = "---     ";
                CursorDYAvg = "---" + yUnit;
            }
        }

        /// <summary>
        /// Formats to one decimal place using the current culture, so 3.14159 gives "3.1"; NaN
        /// gives "---". ResetDataBlock and ResetCursorBlock use FormatString(0) as their blank
        /// value.
        /// </summary>
        private string FormatString(double value)
        {
            string format = "{0:0.0}";
            if (double.IsNaN(value))
            {
                return "---";
            }
            return String.Format(format, value);
        }

        /// <summary>
        /// Builds an hour:minute:second string with tenths of a second: 14:05:07.400 gives seconds
        /// 7.4, formatted as "07.4", so the result is "14:05:07.4". The comma replacement keeps a
        /// dot as the separator in cultures that use a decimal comma.
        /// </summary>
        private string FormatTime(DateTime time)
        {
            double x = time.Second + (time.Millisecond / 1000.0);
            string seconds = String.Format("{0:00.0}", x);
            return time.Hour.ToString("00") + ":" + time.Minute.ToString("00") + ":" + seconds.Replace(",", ".");
        }

        private void GetMinMaxFromBandSeries(int selectedSerie, double xVal, out double yMin, out double yMax)
        {
            int drawedSeries = sciWaveform.RenderableSeries[selectedSerie].DataSeries.Count;
            string serType = sciWaveform.RenderableSeries[selectedSerie].DataSeries.ToString();

            XyyDataSeries<double, double> ddsTest = new XyyDataSeries<double, double>();

            XyDataSeries<double, double> dds = new XyDataSeries<double, double>(0);

            double[] xVals = new double[drawedSeries];
            double[] yVals = new double[drawedSeries];

            double temp_YMin = 0;
            double temp_YMax = 0;

            for (int i = 0; i < drawedSeries; i++)
            {
                xVals[i] = (double)sciWaveform.RenderableSeries[selectedSerie].DataSeries.XValues[i];
                yVals[i] = (double)sciWaveform.RenderableSeries[selectedSerie].DataSeries.YValues[i];

                if (i == 0)
                {
                    temp_YMin = xVals[0];
                    temp_YMax = yVals[0];

                    double tmpx = xVals[0];
                    double tmpy = yVals[0];
                }
                else
                {

                    temp_YMin = Math.Min(temp_YMin, xVals[i]);
                    double xItmpYMin = temp_YMin;
                    double xIxVals = xVals[i];
                    temp_YMax = Math.Min(temp_YMax, yVals[i]);
                    double xItmpYMax = temp_YMax;
                    double xIyIVals = yVals[i];

                    double xItmpXMax = Math.Max(temp_YMin, xVals[i]);

                    double xItmpYYMax = Math.Max(temp_YMax, yVals[i]);

                    double qVal = yVals[i];
                }
            }

            int cntDynType = sciWaveform.RenderableSeries[selectedSerie].DataSeries.Count;

            string serType2 = sciWaveform.RenderableSeries[selectedSerie].DataSeries.ToString();

            var xVals2 = sciWaveform.RenderableSeries[selectedSerie].DataSeries.XValues;

            var yVals2 = sciWaveform.RenderableSeries[selectedSerie].DataSeries.YValues;

            
            SciChart.Charting.Model.DataSeries.DataSeriesType type = ((IDataSeries)sciWaveform.RenderableSeries[selectedSerie].DataSeries).DataSeriesType;

            if(type == SciChart.Charting.Model.DataSeries.DataSeriesType.Xyy)
            {
                XyyDataSeries<double, double> serie = (XyyDataSeries<double, double>)sciWaveform.RenderableSeries[selectedSerie].DataSeries;

                int idx1 = serie.FindIndex(xVal, SearchMode.Nearest);
                yMin = serie.YValues[idx1];
                yMax = serie.Y1Values[idx1];
            }
            else if(type == SciChart.Charting.Model.DataSeries.DataSeriesType.Xy)
            {
                XyDataSeries<double, double> serie = (XyDataSeries<double, double>)sciWaveform.RenderableSeries[selectedSerie].DataSeries;

                int idx1 = serie.FindIndex(xVal, SearchMode.Nearest);
                yMin = serie.YValues[idx1];
                yMax = serie.YValues[idx1];
            }
            else
            {
                yMin = yMax = 0;
            }
        }

        /// <summary>
        /// Returns the index of the first series whose IsSelected is set, or -1 when none is. The
        /// out value carries that series' runtime type name, such as "FastBandRenderableSeries",
        /// which UpdateCursorBlock uses to choose how to read Y values.
        /// </summary>
        private int FindSelectedSerie(out string serieType)
        {
            serieType = string.Empty;
            int selectedSerie = -1;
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
        /// axesChecked true shows every axis through the helper, and false collapses them all.
        /// </summary>
        private void ShowHideAxes()
        {
            sciWaveform.ShowHideAllAxis(axesChecked ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Sets the visibility of the first NumGridAnotations annotations, which are the grid
        /// lines: Visible when gridChecked is true and Hidden otherwise. Nothing happens while
        /// fewer annotations exist, for example right after ClearAllData.
        /// </summary>
        private void ShowHideGrid()
        {
            Visibility visibility = Visibility.Hidden;
            if (gridChecked)
            {
                visibility = Visibility.Visible;
            }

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
        /// The chart's built-in grid lines are switched off because AddGridAnnotations draws the
        /// grid as annotations; only the first Y axis is changed.
        /// </summary>
        private void HideRealChartGrid()
        {
            XAxis.DrawMajorGridLines = false;
            XAxis.DrawMinorGridLines = false;

            if(YAxes.Count> 0)
            {
                yAxes[0].DrawMajorGridLines = false;
                yAxes[0].DrawMinorGridLines = false;
            }
        }

        /// <summary>
        /// Passes zoomChecked to the helper and ties the X axis drag modifier to the same flag; the
        /// zoom buttons stay hidden either way.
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
        /// The helper rescales the chart to its data, which is how any zoom is undone.
        /// </summary>
        private void ResetZoom()
        {
            sciWaveform.Rescale(); 

        }


        /// <summary>
        /// Zooms the X axis to the span between the cursors whatever their order: cursors at 8 and
        /// 2 give a visible range of 2 to 8.
        /// </summary>
        private void ZoomToRange() { 
                
            double xLeft = (double)annotations[CursorAnnotationLeftIndex].X1;
            double xRight = (double)annotations[CursorAnnotationRightIndex].X1;

            XAxis.VisibleRange.SetMinMax(Math.Min(xLeft, xRight), Math.Max(xLeft, xRight));
           }

        #region Copy/Paste methods

        /// <summary>
        /// The screen capture itself is left to the view; this only raises CopySciChartEvent.
        /// </summary>
        private void CopySciChartScreenToClipboard()
        {
            CopySciChartEvent(this, null);
        }

        /// <summary>
        /// Copies the samples between the two cursors of the first waveform's snapshot to the
        /// clipboard as tab-separated text. The sample indices come from the first series, chosen
        /// by its type name; the count is capped at the configured maximum, and each outcome is
        /// reported through the message control.
        /// </summary>
        private void CopyToClipboard()
        {
            Snapshot snapshot = sciWaveform.GetSnapshotFromWaveForm(0);

            if (snapshot == null)
            {
                return;
            }

            double xLeft = (double)annotations[CursorAnnotationLeftIndex].X1;
            double xRight = (double)annotations[CursorAnnotationRightIndex].X1;
            // Only line and band series are looked up; for any other series type both indices stay
            // 0, which gives a count of 0.
            string type = RenderableSeries[0].GetType().Name;

            int iLeft = 0, iRight = 0;
            if(type == "FastLineRenderableSeries")
            {
                XyDataSeries<double, double> leftNearest = (XyDataSeries<double, double>)sciWaveform.RenderableSeries[0].DataSeries;
                int a = leftNearest.FindIndex(xLeft, SearchMode.Nearest);
                int b = leftNearest.FindIndex(xRight, SearchMode.Nearest);
                iLeft = a;
                iRight = b;
            }
            if(type == "FastBandRenderableSeries")
            {
                XyyDataSeries<double, double> leftNearest = (XyyDataSeries<double, double>)sciWaveform.RenderableSeries[0].DataSeries;
                int a = leftNearest.FindIndex(xLeft, SearchMode.Nearest);
                int b = leftNearest.FindIndex(xRight, SearchMode.Nearest);
                iLeft = a;
                iRight = b;
            }
            

            // The count is the distance between the two nearest-sample indices: cursors at indices
            // 250 and 100 give 150 samples.
            int xCount = Math.Abs(iRight - iLeft);

            // Above the configured limit the user is shown a confirmation message and the count is
            // cut down to that limit.
            if (xCount > ViewModelLocator.GetMaximumEnabledSamplesToCopy())
            {
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MsgConfirmCopyAmountOfData.ToString(), true);
                xCount = ViewModelLocator.GetMaximumEnabledSamplesToCopy();
            }
            // Conversion starts at the lower of the two indices, so 100 in the example above,
            // whichever cursor lies to the left.
            string csvData = WaveformToCsv.Convert(snapshot, '\t', xCount, Math.Min(iLeft, iRight)); // skipped left

            if (csvData == null)
            {
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MsgNoDataFound.ToString(), true);
                return;
            }

            // Clipboard failures are caught here, logged and reported, so they do not escape the
            // command.
            try
            {
                System.Windows.Clipboard.Clear();
                System.Windows.Clipboard.SetData(DataFormats.Text, csvData);

                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MsgCopyAmountOfDataSuccessful.ToString(), true);
            }
            catch (Exception e)
            {
                log.Error("Error set text to clipboard. " + e.Message);
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MsgErrorCopyAmountOfData.ToString(), true);
            }
        }
        
        #endregion

        /// <summary>
        /// Runs after the cursor toggle has updated cursorChecked. Switching on shows both cursors
        /// and their labels, pulls any cursor that lies outside the visible range back in, and
        /// refreshes the readout. Switching off hides them and clears the series selection. Either
        /// way the datablock is recomputed.
        /// </summary>
        private void ShowHideCursorInfo()
        {
            string serieType;
            int selectedSerie = FindSelectedSerie(out serieType);
            // The readout needs a selected series, so the first series is selected when none is.
            if (selectedSerie < 0)
            {
                if (RenderableSeries[0] != null)
                {
                    RenderableSeries[0].IsSelected = true;
                }
            }
            
            if (cursorChecked)
            {
                CursorInfoVisibility = Visibility.Visible;
                ((VerticalLineAnnotation)Annotations[CursorAnnotationLeftIndex]).Show();
                ((VerticalLineAnnotation)Annotations[CursorAnnotationLeftIndex]).AnnotationLabels[0].Visibility = Visibility.Visible;
                ((VerticalLineAnnotation)Annotations[CursorAnnotationRightIndex]).Show();
                ((VerticalLineAnnotation)Annotations[CursorAnnotationRightIndex]).AnnotationLabels[0].Visibility = Visibility.Visible;

                // A cursor outside the visible X range goes back to its start position one fifth
                // in from its edge, as in AddAnnotations: for a range of 0 to 10, a left cursor at
                // 15 moves to 2.
                if ((double)annotations[CursorAnnotationLeftIndex].X1 < (double)XAxis.VisibleRange.Min || (double)annotations[CursorAnnotationLeftIndex].X1 > (double)XAxis.VisibleRange.Max)
                {
                    annotations[CursorAnnotationLeftIndex].X1 = (double)XAxis.VisibleRange.Min + (double)XAxis.VisibleRange.Diff / 5;
                }
                if ((double)annotations[CursorAnnotationRightIndex].X1 < (double)XAxis.VisibleRange.Min || (double)annotations[CursorAnnotationRightIndex].X1 > (double)XAxis.VisibleRange.Max)
                {
                    annotations[CursorAnnotationRightIndex].X1 = (double)XAxis.VisibleRange.Max - (double)XAxis.VisibleRange.Diff / 5;
                }
                InternalUpdate();
            }
            else
            {
                CursorInfoVisibility = Visibility.Collapsed;
                ((VerticalLineAnnotation)Annotations[CursorAnnotationLeftIndex]).Hide();
                ((VerticalLineAnnotation)Annotations[CursorAnnotationLeftIndex]).AnnotationLabels[0].Visibility = Visibility.Collapsed;
                ((VerticalLineAnnotation)Annotations[CursorAnnotationRightIndex]).Hide();
                ((VerticalLineAnnotation)Annotations[CursorAnnotationRightIndex]).AnnotationLabels[0].Visibility = Visibility.Collapsed;

                // With cursorChecked now false, the selection handler deselects every series;
                // oldSelectedSerie then goes back to 0, so the first series is the one restored
                // later.
                SeriesSelectionModifier_SelectionChanged(null, null);
                oldSelectedSerie = 0;               
            }
            UpdateDatablock();
            InternalUpdate();
        }

        /// <summary>
        /// Shows or hides the series behind one of the eight channel buttons. Buttons 0 to 3 map
        /// straight to series indices 0 to 3. Buttons 4 to 7 map past all the left measurement's
        /// series. A selected series is never hidden: instead the button's checked flag is inverted
        /// and the series stays visible.
        /// </summary>
        private void ShowHideWF(object waveformNr)
        {
            bool selectionChangedCalled = true;                 // When it is not changed by this change, use this functions logic
            int wfNr = Convert.ToInt32(waveformNr);
            int nr = wfNr;
            
            if (RenderableSeries.Count == 0)
            {
                return;
            }

            if (wfNr < 4)
            {
                IRenderableSeries iRsLeft = RenderableSeries.ElementAt(wfNr);
                if (iRsLeft.IsSelected == false)
                {
                    selectionChangedCalled = false;
                    iRsLeft.IsVisible = !iRsLeft.IsVisible;
                }
            }
            if (wfNr >= 4)
            {
                // Right-hand series start after the left measurement's channels and references:
                // with 2 left channels and 1 reference, button 5 maps to series index 3 + 1 = 4.
                int startRight = sciWaveform.LeftChannels + sciWaveform.LeftReferenceChannels;
                wfNr = wfNr - 4;
                IRenderableSeries iRsRight = RenderableSeries.ElementAt(startRight + wfNr);
                if (iRsRight.IsSelected == false)
                {
                    selectionChangedCalled = false;
                    iRsRight.IsVisible = !iRsRight.IsVisible;
                }
            }

            // Reached only when the targeted series is selected; the matching checked property is
            // inverted and the series visibility is left as it was.
            if (selectionChangedCalled)
            {
                switch (nr)
                {
                    case 0: LeftChannelAChecked = !LeftChannelAChecked; break;
                    case 1: LeftChannelBChecked = !LeftChannelBChecked; break;
                    case 2: LeftChannelCChecked = !LeftChannelCChecked; break;
                    case 3: LeftChannelDChecked = !LeftChannelDChecked; break;
                    case 4: RightChannelAChecked = !RightChannelAChecked; break;
                    case 5: RightChannelBChecked = !RightChannelBChecked; break;
                    case 6: RightChannelCChecked = !RightChannelCChecked; break;
                    case 7: RightChannelDChecked = !RightChannelDChecked; break;
                    default: break;
                }
            }
        }

        
        /// <summary>
        /// Reacts to series clicks. With cursors off it deselects every series, so no selection
        /// outlives the cursors. With cursors on it keeps one series selected, reselecting the
        /// previous one if the click cleared the selection, and refreshes the readout and datablock
        /// only when the selected index has changed.
        /// </summary>
        private void SeriesSelectionModifier_SelectionChanged(object sender, EventArgs e)
        {
            IRenderableSeries iRs = ChartModifier.ParentSurface.SelectedRenderableSeries.FirstOrDefault();
            int selectedSerie = -1;
            int serieCount = RenderableSeries.Count;
            if (cursorChecked == false)                             // no cursors shown
            {
                for (int i = 0; i < serieCount; i++)
                {
                    Assert.NotNull(RenderableSeries[i], "RenderableSeries not available");
                    RenderableSeries[i].IsSelected = false;
                }
                return;
            }


            for (int i = 0; i < serieCount; i++)
            {
                Assert.NotNull(RenderableSeries[i], "RenderableSeries not available");
                if (RenderableSeries[i].IsSelected)
                {
                    selectedSerie = i;
                    break;
                }
            }

            // A click on empty chart space clears the selection; the previous series is selected
            // again so that the readout always has a source.
            if (selectedSerie == -1 && oldSelectedSerie >= 0)
            {
                RenderableSeries[oldSelectedSerie].IsSelected = true;
            }

            if (selectedSerie >= 0)
            {
                // Picking the series that is already selected causes no refresh.
                bool change = (!(oldSelectedSerie == selectedSerie));
                oldSelectedSerie = selectedSerie;

                if (change)
                {
                    InternalUpdate();
                    UpdateDatablock();
                }
            }
        }

        /// <summary>
        /// Puts the blank value FormatString(0) into every datablock field, including the name,
        /// date and unit fields.
        /// </summary>
        private void ResetDataBlock()
        {
            string defValue = FormatString(0);
            DatablockName = defValue;
            DatablockDate = defValue;
            DatablockTime = defValue;
            DatablockXScaleValue = defValue;
            DatablockXScaleUnit = defValue;
            DatablockYScaleValue = defValue;
            DatablockYScaleUnit = defValue;
            DatablockYat50Value = defValue;
            DatablockYat50Unit = defValue;
            DatablockXat0Value = defValue;
            DatablockXat0Unit = defValue;
            DatablockXSizeSelected = defValue;
            DatablockXSizeTotal = defValue;
            DatablockMaximumValue = defValue;
            DatablockMinimumValue = defValue;
        }

        /// <summary>
        /// Falls back to the blank datablock whenever UpdateDatablock1 cannot find a selected
        /// series, its Y axis or its waveform.
        /// </summary>
        private void UpdateDatablock()
        {
            if (!UpdateDatablock1())
            {
                ResetDataBlock();
                return;
            }
        }

        /// <summary>
        /// Update graphical representation of the datablock values.
        /// </summary>
        /// <returns>True if valid snapshot otherwise false</returns>
        private bool UpdateDatablock1()
        {
            // Fills the datablock for the selected series: its name and timestamp, both axis
            // titles, the value at the middle of its visible Y range, the x value at the start,
            // the number of visible samples against the total, and the maximum and minimum held in
            // its data block. It returns false and changes nothing when there is no selected
            // series or its Y axis cannot be found.
            string serieType;
            int selectedSerie = FindSelectedSerie(out serieType);
            
            if (selectedSerie == -1)
            {
                return false;
            }

            IRenderableSeries serie = renderableSeries[selectedSerie];
            string axisId = serie.YAxisId;

            IAxis yAxis = sciWaveform.YAxes.GetAxisById(axisId);
            if (yAxis == null)
            {
                return false;
            }

            // Series index and WaveformMapping index are the same because the helper builds both
            // from the same waveform order.
            Waveform wf = sciWaveform.WaveformMapping[selectedSerie];

            DateTime timestamp = (DateTime)wf.TimeStamp;
            DateTime localTime = DateTime.Now;

            if (wf == null)
            {
                return false;
            }

            // These flags look only at the first loaded waveform: a trend trace, or a waveform of
            // exactly 30000 samples, keeps clock-style x values below.
            bool isTrendTrace = false;
            bool trendTraceAsScope8 = false;
            if (sciWaveform.Waveforms.Count > 0)
            {
                // Create timing string if needed
                if (sciWaveform.WaveformIsTrendTrace(sciWaveform.Waveforms[0]))
                {
                    DateTime timestampTrendAsTrace = (DateTime)sciWaveform.Waveforms[0].TimeStamp;
                    isTrendTrace = true;
                }

                // This is a bit ugly but some ScopeTrace waveforms have these features 
                if (sciWaveform.Waveforms[0].NumberOfSamples == 30000)
                {
                    DateTime timestampScope8 = (DateTime)sciWaveform.Waveforms[0].TimeStamp;
                    trendTraceAsScope8 = true;
                }
            }

            int numYdecimals = UnitConverter.NumDecimals(wf.YResolution.Value);
            double start = (double)wf.XZero;
            double xScale = (double)wf.XScale;
            short xUnit = (short)wf.XUnit;
            string xUnitAsString = sciWaveform.CalculateUnit(xUnit, xScale, false, false);
            double xUnitValue = (double)sciWaveform.CalculateLabelScalingFactor(xScale);
            double ystart = (double)wf.YScale;
            short yUnit = (short)wf.YUnit;
            string yUnitAsString = sciWaveform.CalculateUnit(yUnit, ystart, false, false);
            bool isHmsOrDuration = (xUnit == (short)SelmetraUnitID.FU_HH_MM_SS) ? true : false;

            // Clock-style display is dropped for spans under an hour unless one of those flags is
            // set: an FU_HH_MM_SS waveform with an x scale of 60 on a non-trend, non-30000-sample
            // waveform is shown as a plain number.
            if (isHmsOrDuration && xScale < 3600 && !isTrendTrace && !trendTraceAsScope8)
            {
                isHmsOrDuration = false;
            }

            int channel = (int)wf.Channel;
            double sweepLength = (int)wf.NumberOfSamples;


            // The visible sample count is taken from the first index at or after the range start
            // and the last index at or before the range end: indices 100 and 399 give 399 - 100 +
            // 1 = 300.
            int visibleRangeIdxMin = serie.DataSeries.FindIndex(sciWaveform.XAxis.VisibleRange.Min, SearchMode.RoundUp);
            int visibleRangeIdxMax = serie.DataSeries.FindIndex(sciWaveform.XAxis.VisibleRange.Max, SearchMode.RoundDown) - visibleRangeIdxMin + 1;


            IRange axisMaximumRange = yAxis.GetMaximumRange();
            IRange visibeRange = yAxis.VisibleRange ?? axisMaximumRange;
            // Midpoint of the visible Y range, using the axis maximum range when no visible range
            // is set: a range of -5 to 5 gives 0.
            double visibeRangeMiddle = ((double)visibeRange.Min + (double)visibeRange.Max) / 2.0;

            WaveformDataBlock waveformDataBlock = sciWaveform.WaveformDataBlockMapping[selectedSerie];

            // The 1-based series index is passed on, and it appears in the name only for complex
            // traces, as in "Input 3".
            DatablockName = "Input " + GenerateChannelReadingName(wf, selectedSerie + 1);
            DatablockDate = timestamp.ToShortDateString();
            DatablockTime = timestamp.ToLongTimeString();


            // Both scale fields take the full axis title, and the unit fields are left empty.
            string scale;
            scale = sciWaveform.XAxis.AxisTitle;
            string[] s = scale.Split(' ');
            DatablockXScaleValue = scale;
            DatablockXScaleUnit = "";

            scale = yAxis.AxisTitle;
            s = scale.Split(' ');
            DatablockYScaleValue = scale;
            DatablockYScaleUnit = "";

            DatablockYat50Value = UnitConverter.CreateFormattedValue(visibeRangeMiddle, numYdecimals);
            DatablockYat50Unit = yUnitAsString;

            // In the non-clock case the value and the unit alias go into separate fields. In the
            // clock case XZero is added as seconds to the first waveform's timestamp: an XZero of
            // 90 shows a time 1 minute 30 seconds after that timestamp, with date and time in
            // separate fields.
            if (!isHmsOrDuration)
            {
                DatablockXat0Value = SmartNumber.GetString(xUnit == (short)SelmetraUnitID.FU_HH_MM_SS, start, "", true, false);
                string aliasUnit = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)xUnit);
                DatablockXat0Unit = SmartNumber.GetString(false, start, aliasUnit, false, false);
            }
            else
            {
                DateTime newTimestamp = sciWaveform.Waveforms[0].TimeStamp.Value;
                TimeSpan t = TimeSpan.FromSeconds(start);
                newTimestamp += t;
                DatablockXat0Value = newTimestamp.ToShortDateString();
                DatablockXat0Unit = newTimestamp.ToString("HH':'mm':'ss':'fff");
            }
            // The "###" format writes no digits for zero, so an empty visible range shows as an
            // empty string.
            DatablockXSizeSelected = String.Format("{0:###}", visibleRangeIdxMax);
            DatablockXSizeTotal = "(" + sweepLength + ")";

            if (waveformDataBlock != null && waveformDataBlock.inited && float.IsNaN(waveformDataBlock.Max))
            {
                // If we are outside of our time domain set value to N/A,
                // since we loop through all files not just the ones
                // that are visible.
                DatablockMaximumValue = UnitConverter.CreateFormattedValue(double.NaN);
                DatablockMinimumValue = UnitConverter.CreateFormattedValue(double.NaN);
            }
            else
            {
                DatablockMaximumValue = SmartNumber.GetString(false, waveformDataBlock.Max, "", true, false) + yUnitAsString;
                DatablockMinimumValue = SmartNumber.GetString(false, waveformDataBlock.Min, "", true, false) + yUnitAsString;
            }

            return true;
        }

        /// <summary>
        /// Puts the blank value FormatString(0) into the cursor position, time and Y fields; the
        /// average fields are not touched here.
        /// </summary>
        private void ResetCursorBlock()
        {
            string defValue = FormatString(0);
            CursorX1 = defValue;
            CursorX2 = defValue;
            CursorX1Time = defValue;
            CursorX2Time = defValue;
            CursorY1Min = defValue;
            CursorY1Max = defValue;
            CursorY2Min = defValue;
            CursorY2Max = defValue;
            CursorDX = defValue;
            CursorDYMin = defValue;
            CursorDYMax = defValue;
        }

        /// <summary>
        /// Update graphical representation of cursor values.
        /// Show and calculate from and until time of the cursors
        /// </summary>
        /// <returns>True if valid snapshot otherwise false</returns>
        private bool UpdateCursorBlock()
        {
            // Fills the cursor readout for the selected series from the X positions of both cursor
            // annotations: positions and their difference, optional clock times, and the Y values
            // at the nearest sample to each cursor. It returns false when no series is selected or
            // its Y axis is missing, so that InternalUpdate can blank the fields.
            string serieType;
            int selectedSerie = FindSelectedSerie(out serieType);

            if (selectedSerie == -1)
            {
                return false;
            }

            IRenderableSeries serie = renderableSeries[selectedSerie];
            string axisId = serie.YAxisId;
            IAxis yAxis = sciWaveform.YAxes.GetAxisById(axisId);
            
            if (yAxis == null)
            {
                return false;
            }

            Waveform wf = sciWaveform.WaveformMapping[selectedSerie];

            DateTime timestamp = (DateTime)wf.TimeStamp;
            DateTime localTime = DateTime.Now;

            if (wf == null)
            {
                return false;
            }
            
            bool isTrendTrace = false;
            bool trendTraceAsScope8 = false;
            if (sciWaveform.Waveforms.Count > 0)
            {
                // Create timing string if needed
                if (sciWaveform.WaveformIsTrendTrace(sciWaveform.Waveforms[0]))
                {
                    DateTime timestampTrendAsTrace = (DateTime)sciWaveform.Waveforms[0].TimeStamp;
                    isTrendTrace = true;
                }

                // This is a bit ugly but some ScopeTrace waveforms have these features 
                if (sciWaveform.Waveforms[0].NumberOfSamples == 30000)
                {
                    DateTime timestampScope8 = (DateTime)sciWaveform.Waveforms[0].TimeStamp;
                    trendTraceAsScope8 = true;
                }
            }

            int numYdecimals = UnitConverter.NumDecimals(wf.YResolution.Value);
            double start = (double)wf.XZero;
            double xScale = (double)wf.XScale;
            short xUnit = (short)wf.XUnit;
            string xUnitAsString2 = sciWaveform.CalculateUnit(xUnit, xScale, false, false);
            double xUnitValue = (double)sciWaveform.CalculateScalingFactor(xScale);
            double ystart = (double)wf.YScale;
            short yUnit = (short)wf.YUnit;
            string yUnitAsString = sciWaveform.CalculateUnit(yUnit, ystart, false, false);
            // An x scale below 3600 counts as short time; this choice drives both the column
            // widths and the position format below.
            bool isShortTime = xScale < 3600;

            PreTimeColumnWidth = isShortTime ? shortTimeColumnWidth0 : longTimeColumnWidth0;
            TimeColumnWidth = isShortTime ? shortTimeColumnWidth : longTimeColumnWidth;

            

            bool alsoShowTime = isTrendTrace || trendTraceAsScope8;
            double cursorX1 = (double)annotations[CursorAnnotationLeftIndex].X1;
            double cursorX2 = (double)annotations[CursorAnnotationRightIndex].X1;
            double cursorDX = cursorX2 - cursorX1;

            // Short time: positions and their difference are shown as numbers with the x unit
            // alias.
            if (isShortTime)
            {
                string scaleWithSiPrefix = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)xUnit);
                string unitAsStringWithoutSiPrefix = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)xUnit);
                string cursorDXString = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)xUnit);
                CursorX1 = SmartNumber.GetString(xUnit == (short)SelmetraUnitID.FU_HH_MM_SS, cursorX1, scaleWithSiPrefix, true, false);
                CursorX2 = SmartNumber.GetString(xUnit == (short)SelmetraUnitID.FU_HH_MM_SS, cursorX2, scaleWithSiPrefix, true, false);
                CursorDX = SmartNumber.GetString(xUnit == (short)SelmetraUnitID.FU_HH_MM_SS, cursorDX, scaleWithSiPrefix, true, false);
            }
            else
            {
                // Long time: cursor X values are treated as seconds after the waveform timestamp
                // and shown as dates in the configured format.
                DateTime cursor1Time = timestamp + TimeSpan.FromSeconds(cursorX1);
                DateTime cursor2Time = timestamp + TimeSpan.FromSeconds(cursorX2);
                CursorX1 = cursor1Time.ToString(CustomFormatProvider.DateFormat, CustomFormatProvider.CurrentCulture.DateTimeFormat);
                CursorX2 = cursor2Time.ToString(CustomFormatProvider.DateFormat, CustomFormatProvider.CurrentCulture.DateTimeFormat);

                // The formatter only ever receives a positive length, and the sign is added in
                // front: a difference of -30 is shown as "-" followed by the formatted 30.
                CursorDX = (cursorDX > 0) ? UnitConverter.CreateTimeLengthFormatedString(cursorDX) : "-" + UnitConverter.CreateTimeLengthFormatedString(-cursorDX);

            }

            // Trend traces and 30000-sample waveforms also show the clock time of each cursor in
            // brackets, using FormatTime with tenths of a second.
            if (alsoShowTime)
            {
                // Get current absolute time for cursor position
                DateTime cursor1Time = timestamp.AddMilliseconds(cursorX1 * 1000);
                DateTime cursor2Time = timestamp.AddMilliseconds(cursorX2 * 1000);
                CursorX1Time = "(" + FormatTime(cursor1Time) + ")";
                CursorX2Time = "(" + FormatTime(cursor2Time) + ")";
            }
            else
            {
                CursorX1Time = string.Empty;
                CursorX2Time = string.Empty;
            }

            double cursorY1Min = 0;
            double cursorY2Min = 0;
            double cursorY1Max = 0;
            double cursorY2Max = 0;

            string unit = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)yUnit);
            string unit2 = UnitConverter.ConvertUnitToAlias((SelmetraUnitID)yUnit);

            // Band series hold a min and a max per sample (YValues and Y1Values), so both are
            // shown for each cursor. The differences are cursor 2 minus cursor 1, for example a
            // max of 4.0 at cursor 1 and 6.5 at cursor 2 gives 2.5.
            if (serieType == "FastBandRenderableSeries")
            {
                XyyDataSeries<double, double> serie1 = (XyyDataSeries<double, double>)sciWaveform.RenderableSeries[selectedSerie].DataSeries;

                int idx1 = serie1.FindIndex(cursorX1, SearchMode.Nearest);
                cursorY1Min = serie1.YValues[idx1];
                cursorY1Max = serie1.Y1Values[idx1];

                int idx2 = serie1.FindIndex(cursorX2, SearchMode.Nearest);
                cursorY2Min = serie1.YValues[idx2];
                cursorY2Max = serie1.Y1Values[idx2];

                CursorY1Min = SmartNumber.GetString(false, cursorY1Min, unit, true, false);
                CursorY1Max = SmartNumber.GetString(false, cursorY1Max, unit, true, false);
                CursorY2Min = SmartNumber.GetString(false, cursorY2Min, unit, true, false);
                CursorY2Max = SmartNumber.GetString(false, cursorY2Max, unit, true, false);
                CursorDYMin = SmartNumber.GetString(false, cursorY2Min - cursorY1Min, unit, true, false);
                CursorDYMax = SmartNumber.GetString(false, cursorY2Max - cursorY1Max, unit, true, false);
            }
            else
            {
                // A line series has one Y per sample, so only the Min fields carry values and the
                // Max fields are blanked.
                XyDataSeries<double, double> serie1 = (XyDataSeries<double, double>)sciWaveform.RenderableSeries[selectedSerie].DataSeries;

                int idx1 = serie1.FindIndex(cursorX1, SearchMode.Nearest);
                cursorY1Min = serie1.YValues[idx1];
                int idx2 = serie1.FindIndex(cursorX2, SearchMode.Nearest);
                cursorY2Min = serie1.YValues[idx2];

                CursorY1Min = SmartNumber.GetString(false, cursorY1Min, unit, true, false);
                CursorY1Max = "";              
                CursorY2Min = SmartNumber.GetString(false, cursorY2Min, unit, true, false);
                CursorY2Max = "";
                CursorDYMin = SmartNumber.GetString(false, cursorY2Min - cursorY1Min, unit, true, false);
                CursorDYMax = "";
            }
            return true;
        }

        /// <summary>
        /// Every cursor readout refresh goes through here, so that a failed update always leaves
        /// the blank values in place rather than stale ones.
        /// </summary>
        private void InternalUpdate()
        {
            if (!UpdateCursorBlock())
            {
                ResetCursorBlock();
            }
        }

        /// <summary>
        /// Builds the channel part of the datablock name. Plain traces use a letter derived from
        /// the channel number, complex traces use the index passed in, and any other type maps the
        /// source channel ID to a name, with "A" as the fallback.
        /// </summary>
        private string GenerateChannelReadingName(Waveform wf, int wfIndex)
        {
            string channelname = "A";

            switch ((SelmetraWaveformID)wf.TraceId.Value)
            {
                case SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_TRACE:
                case SelmetraWaveformID.WAVEFORM_TYPE_TREND_TRACE:
                case SelmetraWaveformID.WAVEFORM_TYPE_READING_TRACE:
                case SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_TRACE:
                    string[] channelNames = { "A", "B", "C", "D", "E", "F", "G", "H" };
                    // Channel numbers of 10 and above are shown as "X", the letter used for
                    // references.
                    if (wf.Channel.Value >= 10)
                    {
                        return "X";             // for reference
                    }

                    // The letter is counted from "A": channel 0 gives "A" and channel 2 gives "C".
                    return Char.ConvertFromUtf32(65 + wf.Channel.Value);

                case SelmetraWaveformID.WAVEFORM_TYPE_SCOPE_TRACE_COMPLEX:
                case SelmetraWaveformID.WAVEFORM_TYPE_TREND_TRACE_COMPLEX:
                case SelmetraWaveformID.WAVEFORM_TYPE_READING_TRACE_COMPLEX:
                case SelmetraWaveformID.WAVEFORM_TYPE_ANALYZER_TRACE_COMPLEX:
                    return wfIndex.ToString();
                
                default:
                    switch ((SelmetraSourceChannelID)wf.Channel.Value)
                    {
                        case SelmetraSourceChannelID.SOURCE_CHANNEL_A:  channelname = "A"; break;
                        case SelmetraSourceChannelID.SOURCE_CHANNEL_B:  channelname = "B"; break;
                        case SelmetraSourceChannelID.SOURCE_CHANNEL_C:  channelname = "C"; break;
                        case SelmetraSourceChannelID.SOURCE_CHANNEL_D:  channelname = "D"; break;
                        case SelmetraSourceChannelID.SOURCE_CHANNEL_EXT:channelname = "Ext"; break;
                        case SelmetraSourceChannelID.SOURCE_CHANNEL_AB: channelname = "AB"; break;
                        case SelmetraSourceChannelID.SOURCE_CHANNEL_BA: channelname = "BA"; break;
                        default: break;
                    }
                    break;
            }

            return channelname;
        }

        /// <summary>
        /// Returns the name for a source channel ID, or an empty string for any ID not listed.
        /// </summary>
        private string GenerateChannelName(SelmetraSourceChannelID sourceChannel)
        {
            string name = "";
            switch (sourceChannel)
            {
                case SelmetraSourceChannelID.SOURCE_CHANNEL_A:
                    name = "A";
                    break;

                case SelmetraSourceChannelID.SOURCE_CHANNEL_B:
                    name = "B";
                    break;

                case SelmetraSourceChannelID.SOURCE_CHANNEL_C:
                    name = "C";
                    break;

                case SelmetraSourceChannelID.SOURCE_CHANNEL_D:
                    name = "D";
                    break;

                case SelmetraSourceChannelID.SOURCE_CHANNEL_EXT:
                    name = "Ext";
                    break;

                case SelmetraSourceChannelID.SOURCE_CHANNEL_AB:
                    name = "AB";
                    break;

                case SelmetraSourceChannelID.SOURCE_CHANNEL_BA:
                    name = "BA";
                    break;
            }

            return name;
        }

        /// <summary>
        /// Refreshes all eight channel buttons: their visibility follows the helper's left and
        /// right channel counts, their labels come from each trace waveform's channel number, and
        /// every checked flag is reset to true. Every bound property is reassigned at the end so
        /// the view picks up the array changes.
        /// </summary>
        private void UpdateChannelButtons()
        {
            for (int n = 0; n < 8; n++)
            {
                channelVisibility[n] = Visibility.Collapsed;
            }

            for (int n = 0; n < sciWaveform.LeftChannels; n++)
            {
                channelVisibility[n] = Visibility.Visible;
            }

            // Right-hand buttons start at slot 4: with 2 right channels, slots 4 and 5 become
            // visible and 6 and 7 stay collapsed.
            for (int n = 4; n < sciWaveform.RightChannels + 4; n++)
            {
                channelVisibility[n] = Visibility.Visible;
            }

            int wfCount = sciWaveform.Waveforms.Count;
            int leftposition = 0;
            int rightposition = 4;
            // The names are indexed by the waveform's channel number: channel 0 is "A", channel 4
            // "Ext" and channel 6 "BA".
            string[] channelNames = { "A", "B", "C", "D", "Ext", "AB", "BA" };

            for (int i = 0; i < wfCount; i++)
            {
                Waveform wf = sciWaveform.Waveforms[i];
                int traceid = (int)wf.Channel;
                string temp1Name = GenerateChannelName((SelmetraSourceChannelID)wf.Channel);
                string name1 = GenerateChannelReadingName(wf, i);
                string name = wf.Channel.Value < 10 ? Char.ConvertFromUtf32(65 + wf.Channel.Value) : "X";

                // Trace waveforms fill the left slots until the left channel count is reached and
                // then continue from slot 4: with 2 left channels, the third trace waveform is
                // named in slot 4. Reference waveforms take no slot.
                if (sciWaveform.WaveformIsTrendTrace(wf) || sciWaveform.WaveformIsReadingTrace(wf))
                {
                    if (leftposition < sciWaveform.LeftChannels)
                    {
                        channelName[leftposition] = channelNames[traceid];
                        leftposition++;
                    }
                    else
                    {
                        channelName[rightposition] = channelNames[traceid];
                        rightposition++;
                    }
                }
                else if (sciWaveform.WaveformIsScopeTrace(wf))
                {
                    if (leftposition < sciWaveform.LeftChannels)
                    {
                        channelName[leftposition] = channelNames[traceid];
                        leftposition++;
                    }
                    else
                    {
                        channelName[rightposition] = channelNames[traceid];
                        rightposition++;
                    }
                }

                sciWaveform.WaveformIsReferenceTrace(wf);
            }

            LeftChannelAVisibility = channelVisibility[0];
            LeftChannelBVisibility = channelVisibility[1];
            LeftChannelCVisibility = channelVisibility[2];
            LeftChannelDVisibility = channelVisibility[3];
            RightChannelAVisibility = channelVisibility[4];
            RightChannelBVisibility = channelVisibility[5];
            RightChannelCVisibility = channelVisibility[6];
            RightChannelDVisibility = channelVisibility[7];

            // Every channel button starts checked, which matches the state of freshly loaded
            // series.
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
        /// Returns true only when all six X axis properties of the two waveforms are equal, and
        /// false at the first mismatch. Nullable values count as equal when both are null,
        /// following C#'s lifted equality.
        /// </summary>
        private bool CheckXaxisComponents(Waveform wfLeft, Waveform wfRight)
        {
            if (wfLeft.XDivisions != wfRight.XDivisions)
                return (false);
            if (wfLeft.XResolution != wfRight.XResolution)
                return (false);
            if (wfLeft.XScale != wfRight.XScale)
                return (false);
            if (wfLeft.XStep != wfRight.XStep)
                return (false);
            if (wfLeft.XUnit != wfRight.XUnit)
                return (false);
            if (wfLeft.XZero != wfRight.XZero)
                return (false);

            return (true);
        }

        private void DumpSeriesToCsv()
        {
            string dumpToFile = @"c:\dump\test.csv";
            string line = string.Empty;
            if (sciWaveform.MeasurementCount > 1)
            {
                return;
            }


            try
            {
                StreamWriter sr = new StreamWriter(dumpToFile, false, System.Text.Encoding.UTF8);
                if (sr != null)
                {
                    for (int i = 0; i < RenderableSeries[0].DataSeries.Count; i++)
                    {
                        line = string.Empty;
                        foreach (IRenderableSeries rs in RenderableSeries)
                        {
                            IDataSeries ds = rs.DataSeries;
                            if (ds.DataSeriesType == SciChart.Charting.Model.DataSeries.DataSeriesType.Xy)
                            {
                                line += ds.XValues[i] + ";";
                                line += ds.YValues[i] + ";";
                            }
                            if (ds.DataSeriesType == SciChart.Charting.Model.DataSeries.DataSeriesType.Xyy)
                            {
                                IXyyDataSeries wf = (XyyDataSeries<double, double>)ds;
                                line += wf.XValues[i] + ";";
                                line += wf.YValues[i] + ";";
                                line += wf.Y1Values[i] + ";";
                            }
                            line += ";";
                        }
                        sr.WriteLine(line);
                    }
                    sr.Flush();
                    sr.Close();
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
