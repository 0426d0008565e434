/*
 * Drives an analysis screen where chosen snapshots are plotted on one shared chart: ShowSnapshots
 * fills the snapshot list and picks its first entry, and SnapshotSelectionChangedCommand then
 * plots the waveforms of up to two selected snapshots, the first on the left side and the second
 * on the right. For each plotted waveform that owns a Y axis it builds a channel button, and it
 * adds a trigger marker, an FFT time-domain window and two vertical cursors to the shared
 * Annotations collection. Cursor, selection and FFT handlers all read that collection, the single
 * sciChart wrapper and the selectedSeries field. At most one series is meant to be selected at a
 * time, and the FFT window and the data and cursor blocks follow that series. Zoom, grid and
 * transparency settings go straight to the chart wrapper, and grid and FFT layout choices are also
 * written to Registry.
 */
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Cursors;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Components.Annotations;
using Selmetra.TORRAFEN.UserInterface.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Common.Extensions;
using SciChart.Charting.Model;
using SciChart.Charting.Model.AnnotationsModel;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Image = System.Drawing.Image;
using IRange = SciChart.Data.Model.IRange;
using Size = System.Windows.Size;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// The property setters below use Set and RaisePropertyChanged from the ViewModel base class to
    /// notify bindings.
    /// </summary>
    public class AnalyzeViewModel : ViewModel
    {
        /// <summary>
        /// This is the one chart wrapper that DataBlock, CursorBlock and every command here work
        /// on; XAxis, YAxes and RenderableSeries pass straight through to it.
        /// </summary>
        private readonly Components.SciChart sciChart = new Components.SciChart(true, false);
        private readonly ILogger log = Log.ForContext<AnalyzeViewModel>();

        /// <summary>
        /// Created once per view model; SendDataToFftChart pushes resampled time-domain samples
        /// into it.
        /// </summary>
        public FftChartViewModel FftChart { get; } = new FftChartViewModel();

        /// <summary>
        /// The events start with empty handlers, so PrintSciChart, CopyChartScreenCommand and the
        /// selection code can call Invoke without a null check.
        /// </summary>
        public event EventHandler SetSelectedListEvent = (s, e) => { };
        public event EventHandler PrintSciChartEvent = (s, e) => {};
        public event EventHandler CopySciChartEvent = (s, e) => { };

        /// <summary>
        /// CursorBlock receives a lambda instead of the collection, so it always reads the current
        /// Annotations even after the setter swaps in a new instance.
        /// </summary>
        public AnalyzeViewModel()
        {
            // Starts as an empty group; SnapshotSelectionChangedCommand replaces it with the chart
            // wrapper's own modifier group once waveforms are shown.
            ChartModifier = new ModifierGroup();
            DataBlock = new AnalyzeDataBlockViewModel(sciChart);
            CursorBlock = new AnalyzeCursorBlockViewModel(sciChart, () => Annotations);
        }

        #region properties

        private bool zoomEnabled;
        private bool isScreenDetailVisible;
        private Image screenDetailImage;

        public AnalyzeDataBlockViewModel DataBlock { get; }
        public AnalyzeCursorBlockViewModel CursorBlock { get; }

        public bool IsScreenDetailVisible
        {
            get => isScreenDetailVisible;
            set => Set(ref isScreenDetailVisible, value);
        }

        public string CloseScreenDetailLabel => ViewModelLocator.TranslationControl.Translate("Close");
        /// <summary>
        /// Like every command property here, each read builds a new RelayCommand. This one shows
        /// the snapshot's Screen image in the detail overlay.
        /// </summary>
        public RelayCommand<SnapshotModel> OpenScreenDetailCommand => new RelayCommand<SnapshotModel>(snapshotModel =>
        {
            ScreenDetailImage = snapshotModel.Screen;
            IsScreenDetailVisible = true;
        });

        public Image ScreenDetailImage
        {
            get => screenDetailImage;
            set => Set(ref screenDetailImage, value);
        }

        public RelayCommand CloseScreenDetailCommand => new RelayCommand(() => 
        {
            IsScreenDetailVisible = false;
        });
        /// <summary>
        /// These flags are read from Registry on each get, so a binding sees the current setting
        /// only when it re-reads the property.
        /// </summary>
        public bool EnableDirectX => Registry.IsDirectXEnabled;
        public bool EnableDowngradeException => Registry.IsRenderEngineDowngradeExceptionEnabled;
        public bool EnableImpossibleMode => Registry.IsImpossibleModeEnabled;

        /// <summary>
        /// Picks the high-quality rasterizer surface when the registry flag is set; otherwise it
        /// uses the high-speed one.
        /// </summary>
        public Type FallbackEngine
        {
            get
            {
                if (Registry.HighQualityFallbackEngine)
                    return typeof(SciChart.Drawing.HighQualityRasterizer.HighQualityRenderSurface);
                return typeof(SciChart.Drawing.HighSpeedRasterizer.HighSpeedRenderSurface);
            }
        }

        public string CursorText { get => ViewModelLocator.TranslationControl.Translate("CursorText"); }
        public string CopyDataText { get => ViewModelLocator.TranslationControl.Translate("CopyData"); }
        public string CopyScreenText { get => ViewModelLocator.TranslationControl.Translate("CopyScreen"); }

        private SnapshotCollectionModel model;
        /// <summary>
        /// Built lazily on first read from the shared data storage; ShowSnapshots uses it only to
        /// expand a single replay snapshot.
        /// </summary>
        public SnapshotCollectionModel Model
        {
            get
            {
                return model ?? (model = new SnapshotCollectionModel(ViewModelLocator.DataStorage));
            }
        }

        private AnnotationCollection annotations = new AnnotationCollection();
        /// <summary>
        /// ClearAllData and the selection command change this collection in place. The setter
        /// replaces it wholesale and raises notification, and the cursor lambdas then read the new
        /// instance.
        /// </summary>
        public AnnotationCollection Annotations
        {
            get => annotations;
            set
            {
                annotations = value;
                RaisePropertyChanged(nameof(Annotations));
            }
        }

        /// <summary>
        /// The null-conditional access passes the wrapper's values through as they are; the
        /// selection command re-raises these three names in its finally block so bindings pick up
        /// new series and axes.
        /// </summary>
        public NumericAxis XAxis => sciChart?.XAxis;
        public ObservableCollection<IRenderableSeries> RenderableSeries => sciChart?.RenderableSeries;
        public AxisCollection YAxes => sciChart?.YAxes;

        private ModifierGroup chartModifier;
        public ModifierGroup ChartModifier
        {
            get => chartModifier;
            set
            {
                chartModifier = value;
                RaisePropertyChanged(nameof(ChartModifier));
            }
        }

        private Visibility sciChartVisibility = Visibility.Hidden;
        public Visibility SciChartVisibility
        {
            get => sciChartVisibility;
            set
            {
                sciChartVisibility = value;
                RaisePropertyChanged(nameof(SciChartVisibility));
            }
        }


        private Visibility analyzeVisibility = Visibility.Hidden;
        public Visibility AnalyzeVisibility
        {
            get => analyzeVisibility;
            set
            {
                analyzeVisibility = value;
                RaisePropertyChanged(nameof(AnalyzeVisibility));
                // Only the hide path switches analyze mode off; analyze mode is turned back on in
                // SnapshotSelectionChangedCommand when waveforms are plotted.
                if (value != Visibility.Visible)
                    sciChart.AnalyzeMode = false;  // Habilitar/Desabilitar Zoom no SciChart
            }
        }

        private bool cursorEnabled;
        public bool CursorEnabled
        {
            get => cursorEnabled;
            set
            {
                cursorEnabled = value;
                RaisePropertyChanged(nameof(CursorEnabled));
            }
        }

        public bool ZoomEnabled
        {
            get => zoomEnabled;
            set
            {
                zoomEnabled = value;
                RaisePropertyChanged(nameof(ZoomEnabled));
            }
        }

        /// <summary>
        /// ShowSnapshots clears and refills this collection in place rather than replacing it.
        /// </summary>
        private ObservableCollection<SnapshotModel> snapshots = new ObservableCollection<SnapshotModel>();
        public ObservableCollection<SnapshotModel> Snapshots
        {
            get => snapshots;
            set
            {
                snapshots = value;
                RaisePropertyChanged(nameof(Snapshots));
            }
        }

        public string ListBoxSnapshotsSelectedItem { get; set; }

        private Visibility buttonsCenterVisibility = Visibility.Hidden;
        public Visibility ButtonsCenterVisibility
        {
            get => buttonsCenterVisibility;
            set
            {
                buttonsCenterVisibility = value;
                RaisePropertyChanged(nameof(ButtonsCenterVisibility));
            }
        }

        public ObservableCollection<ChannelButtonViewModel> ChannelButtonsLeftSide { get; } = new ObservableCollection<ChannelButtonViewModel>();
        public ObservableCollection<ChannelButtonViewModel> ChannelButtonsRightSide { get; } = new ObservableCollection<ChannelButtonViewModel>();

        /// <summary>
        /// In this class the list holds one ID at a time: both ShowSnapshots and
        /// AddSelectedSnapshotIds clear it, add a single ID and then raise SetSelectedListEvent.
        /// </summary>
        private List<long> selectedSnapshotIDsNew = new List<long>();
        public List<long> SelectedSnapshotIDsNew
        {
            get => selectedSnapshotIDsNew;
            set => selectedSnapshotIDsNew = value;
        }

        /// <summary>
        /// Holds at most two models, the ones whose waveforms are currently plotted;
        /// SnapshotSelectionChangedCommand refills it on each selection.
        /// </summary>
        private List<SnapshotModel> selectedSnapShotModels = new List<SnapshotModel>();
        public List<SnapshotModel> SelectedSnapShotModels
        {
            get => selectedSnapShotModels;
            set => selectedSnapShotModels = value;
        }

        public bool IsTransparentButtonVisible => Registry.TransparentButtonEnabled;

        #endregion properties


        public void PrintSciChart()
        {
            PrintSciChartEvent.Invoke(this, null);
        }

        private Action reloadCallback;

        /// <summary>
        /// Only one callback is kept, and a later call replaces the earlier one; ShowSnapshots runs
        /// it before touching any state.
        /// </summary>
        public void HookReload(Action reloadCallbackArg)
        {
            reloadCallback = reloadCallbackArg;
        }

        /// <summary>
        /// Rebuilds the list from the given models. If exactly one model is given and it is a
        /// replay, it is expanded into that replay's snapshots; for example, one replay snapshot
        /// with ID 7 lists everything Model.GetReplaySnapshots(7) returns. Otherwise each model is
        /// copied into a new SnapshotModel, so three ordinary snapshots give three entries.
        /// </summary>
        public void ShowSnapshots(List<SnapshotModel> snapshotModels)
        {
            reloadCallback?.Invoke();

            IsScreenDetailVisible = false;
            Snapshots.Clear();
            // The reset lets RefreshFft report FFT usage once again for this new batch of
            // snapshots.
            fftTrackingUploaded = false;
            // Reports how many snapshots were opened and whether any of them is a replay.
            Tracker.OnAnalyzeWaveform(snapshotModels.Count, snapshotModels.Any(b => b.Snapshot.IsReplay == true));

            if (snapshotModels.Count == 1 && snapshotModels[0].Snapshot.IsReplay == true)
            {
                var snapshotId = (int) snapshotModels[0].Snapshot.SnapshotId;
                foreach (var slimSnapshot in Model.GetReplaySnapshots(snapshotId))
                {
                    var snapshotModel = new SnapshotModel(slimSnapshot.Snapshot);
                    Snapshots.Add(snapshotModel);
                }
            }
            else
            {
                foreach (var snapshotModel in snapshotModels)
                {
                    var m = new SnapshotModel(snapshotModel.Snapshot);
                    Snapshots.Add(m);
                }
            }

            // Clears plotted waveforms, channel buttons and FFT state before anything is selected,
            // so nothing from the previous batch stays visible.
            sciChart.Clear();
            ChannelButtonsLeftSide.Clear();
            ChannelButtonsRightSide.Clear();
            ButtonsCenterVisibility = Visibility.Hidden;

            FftEnabled = false;

            // With an empty list the ID list keeps its previous contents and no event is raised;
            // otherwise the first snapshot becomes the single selected ID.
            if (Snapshots.Count >= 1)
            {
                var newId = Snapshots[0].Snapshot.SnapshotId;
                SelectedSnapshotIDsNew.Clear();
                SelectedSnapshotIDsNew.Add(newId);
                SetSelectedListEvent.Invoke(this, null);
            }
        }

        /// <summary>
        /// Replaces the list contents with this one ID, the same way ShowSnapshots does, then
        /// raises the selection event.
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
        /// Each completed render rewrites the X-origin label, so it tracks the current visible
        /// range.
        /// </summary>
        public void SciChartSurface_Rendered()
        {
            AddExtraInfoSciChart();
        }

        /// <summary>
        /// Runs only while the analyze view is visible. It refreshes the data block, the origin
        /// label and the trigger marker's Y span for the new range.
        /// </summary>
        public void VisibleRangeChanged()
        {
            if (AnalyzeVisibility == Visibility.Visible)
            {
                DataBlock.Update();
                AddExtraInfoSciChart();
                AddTriggerAnnotation();
            }
        }



        /// <summary>
        /// Rebuilds the whole chart for a new list selection. It clears everything, plots up to two
        /// snapshots, builds channel buttons, compares X axes and, when anything is plotted, adds
        /// annotations, the selection modifier, zoom and grid. The finally block resets cursors
        /// even if a step throws.
        /// </summary>
        public RelayCommand<IList> SnapshotSelectionChangedCommand => new RelayCommand<IList>(selectedItems =>
        {
            try
            {
                using (var waitCursor = SimpleIoc.Default.GetInstance<ICursors>().StartWait())
                {


                    ClearAllData();

                    // Only items with waveforms count, and only the first two of them. For
                    // example, selecting A (no waveforms), B, C and D plots B on the left and C on
                    // the right, and ignores D.
                    var selectedWaveforms = selectedItems.Cast<SnapshotModel>().Where(b => b.Snapshot.HasWaveforms).Take(2).ToList();

                    // When none of the selected items has waveforms the chart is hidden. It is
                    // shown again further down only if the wrapper ends up holding waveforms.
                    if (!selectedWaveforms.Any() || selectedWaveforms.Any(b => !b.Snapshot.HasWaveforms))
                        SciChartVisibility = Visibility.Hidden;

                    // Reset to true so a single selection shows the origin label; only a
                    // two-snapshot comparison below can set it to false.
                    isXaxisTheSame = true;
                    SelectedSnapShotModels.Clear();
                    SelectedSnapShotModels.AddRange(selectedWaveforms);
                    // Print and copy are enabled only when exactly one waveform snapshot is
                    // selected; the third flag is always passed as false here.
                    ViewModelLocator.MenuStatic.EnablePrintCopyButtons(selectedWaveforms.Count == 1, selectedWaveforms.Count == 1, false);

                    // ------------------------------------------------- Choose Waveforms -------------------------------------------------
                    var waveforms = new List<AlignedWaveform>();

                    // The first snapshot's waveforms all go on the left side and the second
                    // snapshot's all go on the right side; that side later decides which button
                    // column each waveform gets.
                    if (selectedWaveforms.Count > 0)
                    {
                        var snapshot = selectedWaveforms[0].Snapshot;
                        waveforms.AddRange(snapshot.Waveforms.Select(b => new AlignedWaveform(snapshot, b, Side.Left)));
                    }

                    if (selectedWaveforms.Count > 1)
                    {
                        var snapshot = selectedWaveforms[1].Snapshot;
                        waveforms.AddRange(snapshot.Waveforms.Select(b => new AlignedWaveform(snapshot, b, Side.Right)));
                    }

                    // ------------------------------------------------- Start SciCart -------------------------------------------------
                    sciChart.Clear(); // clears waveforms

                    if (waveforms.Any())
                    {
                        sciChart.SetWaveforms(waveforms.ToArray());
                    }

                    // Only waveforms that own a Y axis get a button. Waveforms that reference that
                    // axis join the same button, so one button controls every series drawn on a
                    // shared axis.
                    foreach (var icn in sciChart.Waveforms.Where(b => b.YAxisOwned is not null))
                    {
                        var icns = new List<SciWaveform> {icn};
                        icns.AddRange(icn.ReferencingWaveforms);

                        var channelButton = new ChannelButtonViewModel(XAxis, icns, true);

                        switch (icn.Side)
                        {
                            case Side.Left:
                                ChannelButtonsLeftSide.Add(channelButton);
                                break;

                            case Side.Right:
                                ChannelButtonsRightSide.Add(channelButton);
                                break;

                            // A side other than Left or Right throws out of the command; the
                            // finally block still resets cursors and notifications.
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // check if X axes are compatible, so that we can hide x axis valories (position and sample rate)
                    if (selectedWaveforms.Count > 1)
                    {
                        // Only the first waveform of each snapshot is compared, and the result
                        // decides whether AddExtraInfoSciChart shows or removes the origin label.
                        var wf1 = selectedWaveforms[0].Snapshot.Waveforms.First();
                        var wf2 = selectedWaveforms[1].Snapshot.Waveforms.First();
                        isXaxisTheSame = AreXAxesCompatible(wf1, wf2);
                    }

                    // ------------------------------------------------- END SciCart -------------------------------------------------
                    if (sciChart.Waveforms.Any())
                    {
                        sciChart.AnalyzeMode = false;  // Required by cursor
                        // ClearAllData may have emptied the axis canvas, so the stored label index
                        // is reset and the next render creates a fresh label.
                        xat0Index = -1;

                        ChartModifier = sciChart.ChartModifier;

                        // Annotation order is trigger, then FFT window, then the two cursors;
                        // AddCursorAnnotations leaves both cursors hidden until EnableCursor shows
                        // them.
                        AddTriggerAnnotation();
                        Annotations.Add(new FftTimeDomain(OnFftTimeDomainSelectionChanged));
                        AddCursorAnnotations();

                        ButtonsCenterVisibility = Visibility.Visible;

                        // Series clicks go through SeriesSelectionChanged, which keeps one series
                        // selected while cursors are on and none while they are off.
                        var series = new SeriesSelectionModifier();
                        series.SelectionChanged += SeriesSelectionChanged;
                        ChartModifier.ChildModifiers.Add(series);

                        sciChart.AnalyzeMode = true;  // Required by cursor

                        SciChartVisibility = Visibility.Visible;

                        // Running the zoom command with false and then with true calls
                        // EnableZoom(false) followed by EnableZoom(true), leaving zoom on and the
                        // toggle bound to true.
                        ZoomEnabled = false;
                        ZoomButtonCommand.Execute(null);
                        ZoomEnabled = true;
                        ZoomButtonCommand.Execute(null);

                        // Re-applying the grid mode now that waveforms exist lets the setter show
                        // or hide each new waveform's Y axis.
                        GridMode = Registry.GridMode;
                    }
                }
            }
            finally
            {
                // restart cursor
                EnableCursor(false);
                // EnableCursor(false) has hidden both cursors and deselected every series; these
                // notifications then rebind the view to the rebuilt series and axes.
                RaisePropertyChanged(nameof(RenderableSeries));
                RaisePropertyChanged(nameof(XAxis));
                RaisePropertyChanged(nameof(YAxes));
            }
        });

        /// <summary>
        /// For a snapshot selection change
        /// </summary>
        private void ClearAllData()
        {
            // Cleared in place, which drops the trigger, FFT window and cursor annotations; the
            // selection command recreates them later.
            Annotations.Clear();

            // clean ModifierAxisCanvas
            if (sciChart.XAxis.ModifierAxisCanvas is not null && sciChart.XAxis.ModifierAxisCanvas.Children.Count > 0)
            {
                // The canvas children are removed, so the stored label index would point at
                // nothing and is reset to -1.
                sciChart.XAxis.ModifierAxisCanvas.Children.Clear();
                xat0Index = -1;
            }

            sciChart.Clear();  // clears waveforms
            ChannelButtonsLeftSide.Clear();
            ChannelButtonsRightSide.Clear();
            ButtonsCenterVisibility = Visibility.Hidden;
            // Zoom is turned off and the grid mode is reapplied from Registry so the display
            // starts from the stored setting.
            ZoomEnabled = false;
            GridMode = Registry.GridMode;
        }

        /// <summary>
        /// Reuses the trigger annotation already in Annotations or creates one on the first Y axis
        /// at X = 0. Its Y span then covers the bottom 1% of the visible range; for a visible range
        /// of -5 to 5, Y1 = -5 and Y2 = -5 + 10 / 100 = -4.9. Without any Y axis it does nothing.
        /// </summary>
        private void AddTriggerAnnotation()
        {
            if (YAxes.FirstOrDefault() is IAxis yAxis)
            {
                var triggerAnnotation = Annotations.Trigger();
                if (triggerAnnotation is null)
                {
                    triggerAnnotation = new TriggerAnnotation()
                    {
                        X1 = 0,
                        X2 = 0,
                        YAxisId = yAxis.Id,
                        IsEditable = false,
                        Stroke = new SolidColorBrush(Colors.Black),
                        MinHeight = 30,
                        VerticalAlignment = VerticalAlignment.Bottom
                    };
                    Annotations.Add(triggerAnnotation);
                }

                if (yAxis.VisibleRange is not null)
                {
                    IRange range = yAxis.VisibleRange;
                    triggerAnnotation.Y1 = range.Min;
                    triggerAnnotation.Y2 = (double) range.Min + ((double) range.Max - (double) range.Min) / 100;
                }
            }
        }

        /// <summary>
        /// Reuses an existing cursor on each side or creates one, then hides both. New cursors get
        /// CursorBlock.Refresh as a callback and a lambda that reads selectedSeries at call time
        /// rather than when the cursor is created.
        /// </summary>
        private void AddCursorAnnotations()
        {
            var left = Annotations.LeftCursor();
            if (left is null)
            {
                left = VerticalCursorAnnotation.Create(Side.Left, XAxis, YAxes, CursorBlock.Refresh, () => selectedSeries);
                Annotations.Add(left);
            }
            left.Hide();

            var right = Annotations.RightCursor();
            if (right is null)
            {
                right = VerticalCursorAnnotation.Create(Side.Right, XAxis, YAxes, CursorBlock.Refresh, () => selectedSeries);
                Annotations.Add(right);
            }
            right.Hide();
        }

        /// <summary>
        /// Index of the origin label in XAxis.ModifierAxisCanvas.Children, or -1 when there is no
        /// label. Any code that clears those children must reset it, because the label is read back
        /// by this index.
        /// </summary>
        int xat0Index = -1;
        private readonly Brush defaultBrush = Brushes.Black;
        private readonly Brush defaultBackgroundBrush = new SolidColorBrush(Color.FromRgb(249, 249, 249));
        /// <summary>
        /// Writes the X value at the left edge of the visible range into a label on the X axis
        /// canvas. It uses the visible minimum when the axis exists, otherwise the first waveform's
        /// raw X zero, or 0 if that is null, formatted with the first waveform's X unit.
        /// </summary>
        private void AddExtraInfoSciChart()
        {
            if (sciChart.Waveforms != null && sciChart.Waveforms.Count > 0)
            {
                double xzero;
                if (XAxis is not null)
                    xzero = (double) XAxis.VisibleRange.Min;
                else
                    xzero = sciChart.Waveforms[0].Waveform.GetRawXZero() ?? 0;

                var unitForXAxis = sciChart.Waveforms[0].Waveform.XUnitOrNone();
                var xat0 = SmartNumber.GetIntervalString2020(xzero, unitForXAxis.Id == SelmetraUnitId.Time,
                    unitForXAxis.ToString());

                if (XAxis?.ModifierAxisCanvas is not null)
                {
                    if (isXaxisTheSame)
                    {
                        TextBlock txt;
                        // An existing label is reused by its index. A new one is placed 10 units
                        // down and 25 units left on the canvas, and the index returned by
                        // Children.Add is stored for later calls.
                        if (xat0Index > -1)
                            txt = (TextBlock) XAxis.ModifierAxisCanvas.Children[xat0Index];
                        else
                        {
                            txt = new TextBlock
                            {
                                Name = "xat0",
                                Text = xat0,
                                Foreground = defaultBrush,
                                Background = defaultBackgroundBrush
                            };

                            SciChart.Charting.Themes.AxisCanvas.SetTop(txt, 10);
                            SciChart.Charting.Themes.AxisCanvas.SetLeft(txt, -25);

                            xat0Index = XAxis.ModifierAxisCanvas.Children.Add(txt);
                            txt = (TextBlock) XAxis.ModifierAxisCanvas.Children[xat0Index];
                        }

                        // The text is rewritten on every call, with two leading spaces, including
                        // right after the label is created.
                        txt.Text = "  " + xat0;
                    }
                    else
                    {
                        // While the axes differ, the x-at-origin label is removed if it is there.
                        if (xat0Index > -1)
                        {
                            XAxis.ModifierAxisCanvas.Children.RemoveAt(xat0Index);
                            xat0Index = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SecondaryChartVisible depends on this value, so its notification is raised here as well.
        /// </summary>
        public bool FftEnabled
        {
            get => fftEnabled;
            set
            {
                Set(ref fftEnabled, value);
                RaisePropertyChanged(nameof(SecondaryChartVisible));
            }
        }

        /// <summary>
        /// True only when FFT is enabled and the thumbnail is not collapsed in Registry.
        /// </summary>
        public bool SecondaryChartVisible => FftEnabled && !Registry.FftThumbnailCollapsed;
        /// <summary>
        /// Flips the collapse flag stored in Registry, so the setting is saved, then refreshes the
        /// expander label and the chart visibility that depend on it.
        /// </summary>
        public RelayCommand SecondaryChartExpanderCommand => new RelayCommand(() =>
        {
            Registry.FftThumbnailCollapsed = !Registry.FftThumbnailCollapsed;
            RaisePropertyChanged(nameof(SecondaryChartExpanderLabel));
            RaisePropertyChanged(nameof(SecondaryChartVisible));
        });
        public string SecondaryChartExpanderLabel => Registry.FftThumbnailCollapsed ? "6" : "5";

        public bool FftManualModeEnabled => Registry.FftManualModeEnabled;
        public bool FftManualMode
        {
            get => fftManualMode;
            set => Set(ref fftManualMode, value);
        }

        /// <summary>
        /// Toggles manual mode and refreshes the FFT with a window reset. The time-domain
        /// annotation is editable only in manual mode, so dragging it sends new bounds through
        /// OnFftTimeDomainSelectionChanged.
        /// </summary>
        public RelayCommand FftManualModeCommand => new RelayCommand(() =>
        {
            FftManualMode = !FftManualMode;
            RefreshFft(true);
            Annotations.FftTimeDomain().IsEditable = FftManualMode;
        });
        /// <summary>
        /// Acts on the current FftEnabled value. Enabling forces automatic mode, shows the window,
        /// remembers the cursor state and turns cursors on so a series is selected. Disabling
        /// restores the remembered cursor state and hides the window.
        /// </summary>
        public RelayCommand FftCommand => new RelayCommand(() =>
        {
            var f = Annotations.FftTimeDomain();

            if (FftEnabled)
            {
                FftManualMode = false;
                f.Show();
                wasCursorEnabledBeforeFft = CursorEnabled;
                EnableCursor(true); // need signal peak when calculating fft
                RefreshFft(true);
            }
            else
            {
                EnableCursor(wasCursorEnabledBeforeFft);
                f.Hide();
            }
        });

        // tab: analyze, group: zoom, and its relevant commands
        public RelayCommand ZoomButtonCommand => new RelayCommand(() =>
        {
            sciChart.EnableZoom(ZoomEnabled);
        });

        /// <summary>
        /// Shrinks the visible X range to 0.9 of its size through Resize, without checking any
        /// bounds.
        /// </summary>
        public RelayCommand ZoomInCommand => new RelayCommand(() =>
        {
            sciChart.XAxis.VisibleRange = sciChart.XAxis.VisibleRange.AsDoubleRange().Resize(0.9);
        });

        /// <summary>
        /// Grows the visible range to 1.1 of its size, but falls back to the full data range when
        /// the grown range would not fit inside it. For example, with data 0..10 and visible 0..10,
        /// the grown range exceeds the data, so the view stays at 0..10.
        /// </summary>
        public RelayCommand ZoomOutCommand => new RelayCommand(() =>
        {
            DoubleRange r = sciChart.XAxis.VisibleRange.AsDoubleRange().Resize(1.1);
            DoubleRange d = sciChart.XAxis.DataRange.AsDoubleRange();

            if (d.Contains(r))
                sciChart.XAxis.VisibleRange = r;
            else
                sciChart.XAxis.VisibleRange = sciChart.XAxis.DataRange;
        });

        /// <summary>
        /// Maps each transparency mode to its button image; any other mode throws.
        /// </summary>
        public string TransparencyButtonImageSource
        {
            get
            {
                switch (sciChart.TransparencyMode)
                {
                    case TransparencyMode.Disabled:
                        return @"/Selmetra.TORRAFEN.Application;component/Images/transparency_disabled.png";
                    case TransparencyMode.Enabled:
                        return @"/Selmetra.TORRAFEN.Application;component/Images/transparency_enabled.png";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private GridMode gridMode;
        /// <summary>
        /// Saves the mode to Registry and switches the chart grid on or off. It then shows each
        /// waveform's Y axis only when the mode includes axes and the waveform's channel button is
        /// checked.
        /// </summary>
        public GridMode GridMode
        {
            get => gridMode;
            set
            {
                Set(ref gridMode, value);

                sciChart.ShowGrid(gridMode.IsGridVisible());

                RaisePropertyChanged(nameof(GridButtonImageSource));

                foreach (var waveform in sciChart.Waveforms)
                {
                    // A waveform without a channel button counts as checked, so in Axis mode its
                    // axis is shown, while a waveform whose button is unchecked stays hidden.
                    var showYAxis = gridMode.IsAxisVisible() && (waveform.ChannelButtonOwnedOrReferenced?.Checked ?? true);
                    waveform.ShowYAxis(showYAxis);
                }

                Registry.GridMode = value;
            }
        }

        /// <summary>
        /// Maps each grid mode to its button image; any other mode throws.
        /// </summary>
        public string GridButtonImageSource
        {
            get
            {
                switch (GridMode)
                {
                    case GridMode.None:
                        return @"/Selmetra.TORRAFEN.Application;component/Images/grid_axes_00.png";

                    case GridMode.Grid:
                        return @"/Selmetra.TORRAFEN.Application;component/Images/grid_axes_10.png";

                    case GridMode.Axis:
                        return @"/Selmetra.TORRAFEN.Application;component/Images/grid_axes_01.png";

                    case GridMode.Both:
                        return @"/Selmetra.TORRAFEN.Application;component/Images/grid_axes_11.png";

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Steps to the next grid mode, and the setter applies and saves it.
        /// </summary>
        public RelayCommand ToggleGridCommand => new RelayCommand(() =>
        {
            GridMode = GridMode.GetNext();
        });

        /// <summary>
        /// Steps the chart's transparency mode and refreshes the button image bound to it.
        /// </summary>
        public RelayCommand ToggleTransparencyCommand => new RelayCommand(() =>
        {
            sciChart.TransparencyMode = sciChart.TransparencyMode.GetNext();
            RaisePropertyChanged(nameof(TransparencyButtonImageSource));
        });

        /// <summary>
        /// Every locked Y scale is unlocked first, so ResetScaling resets all axes, and the data
        /// block is then told the zoom was reset.
        /// </summary>
        public RelayCommand ResetZoomCommand => new RelayCommand(() =>
        {
            foreach (var waveform in sciChart.Waveforms)
            {
                if (waveform.YScale != null)
                    waveform.YScale.IsLocked = false;
            }

            sciChart.ResetScaling();

            DataBlock.OnZoomReset();
        });

        /// <summary>
        /// Goes through ViewModelLocator.AnalyzeStatic.FftChart instead of this instance's FftChart
        /// property.
        /// </summary>
        public RelayCommand FftResetZoomCommand => new RelayCommand(() =>
        {
            ViewModelLocator.AnalyzeStatic.FftChart.ZoomToBaseView();
        });
        /// <summary>
        /// Reports either success or a clipboard failure through the message control; on failure
        /// the exception text is also logged.
        /// </summary>
        public RelayCommand FftCopyDataToClipboard => new RelayCommand(() =>
        {
            try
            {
                ViewModelLocator.AnalyzeStatic.FftChart.CopyFftDataToClipboard();
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage(
                    SubsystemId.UserInterfaceSubsystem.ToString(), MessageID.FFT_COPY_SUCCESS.ToString());
            }
            catch (Exception ex)
            {
                log.Error("Error set FFT data into clipboard. " + ex.Message);
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage(
                    SubsystemId.UserInterfaceSubsystem.ToString(), MessageID.COPY_TO_CLIPBOARD_FAILED.ToString());
            }
        });

        public RelayCommand CopyChartScreenCommand => new RelayCommand(() =>
        {
            CopySciChartEvent.Invoke(this, null);
        });



        /// <summary>
        /// Retorna o range de pontos do Waveform equivalente ao cursor selecionado no grafico
        /// </summary>
        /// <returns>Inteiro indicando o indice inicial e o indice final do range do Waveform selecionado</returns>
        private (int begin, int end) GetSelectedRangeForCopyCommand(SciWaveform waveform)
        {
            // Orders the two cursor positions and finds the nearest sample index for each in the
            // waveform's first series. For cursors at 0.3 and 0.1 with samples every 0.1 from 0,
            // it returns (1, 3). Series types other than the two named ones return (0,
            // int.MaxValue), and any exception is logged and returns (0, 0).
            try
            {
                double cursor1 = Annotations.LeftCursor().XDouble;
                double cursor2 = Annotations.RightCursor().XDouble;
                double beginCursor = Math.Min(cursor1, cursor2);
                double endCursor = Math.Max(cursor1, cursor2);

                IRenderableSeries series = waveform.Series.First();
                string seriesType = series.GetType().Name;

                switch (seriesType)
                {
                    // Para o grafico Wave ou Digital
                    case ("FastLineRenderableSeries"):
                        XyDataSeries<double, double> dataSeriesWave = (XyDataSeries<double, double>) series.DataSeries;
                        int indexBeginWave = dataSeriesWave.FindIndex(beginCursor, SearchMode.Nearest);
                        int indexEndWave = dataSeriesWave.FindIndex(endCursor, SearchMode.Nearest);
                        return (indexBeginWave, indexEndWave);

                    // Para o grafico XY
                    case ("FastBandRenderableSeries"):
                        XyyDataSeries<double, double> dataSeriesXY = (XyyDataSeries<double, double>) series.DataSeries;
                        int indexBeginXy = dataSeriesXY.FindIndex(beginCursor, SearchMode.Nearest);
                        int indexEndXy = dataSeriesXY.FindIndex(endCursor, SearchMode.Nearest);
                        return (indexBeginXy, indexEndXy);

                    // para nao dar erro caso nao tenha nenhum graf
                    default:
                        return (0, int.MaxValue);
                }
            }
            catch (Exception e)
            {
                log.Error(e, nameof(GetSelectedRangeForCopyCommand));
                return (0, 0);
            }
        }

        /// <summary>
        /// Copies the samples between the cursors of the selected waveform. The count is |end -
        /// begin| + 1, so indices 1 and 3 copy 3 samples starting at 1, and the (0, 0) error result
        /// copies 1 sample. Nothing happens when no waveform is selected.
        /// </summary>
        public RelayCommand CopyCommand => new RelayCommand(() =>
        {
            var wfr = sciChart.Waveforms.FirstOrDefault(b => b.IsSelected);  // Apenas um waveform pode ser selecionado por vez
            if (wfr is not null)
            {
                // pega o inicio e o fim do waveform dos cursors
                var r = GetSelectedRangeForCopyCommand(wfr);
                int i = r.begin;
                int count = Math.Abs(r.end - i) + 1; // pega a diferença com base no cursor

                new CopyWaveformsToClipboard().Run(wfr.Snapshot, i, count);
            }
        });

        /// <summary>
        /// Applies the CursorEnabled value the toggle has already set.
        /// </summary>
        public RelayCommand CursorButtonCommand => new RelayCommand(() =>
        {
            EnableCursor(CursorEnabled);
        });

        /// <summary>
        /// These move commands do nothing when a cursor does not exist yet, that is, before any
        /// waveforms have been plotted.
        /// </summary>
        public RelayCommand MoveCursor1ToTheLeftCommand => new RelayCommand(() =>
        {
            Annotations.LeftCursor()?.MoveToTheLeft();
        });

        public RelayCommand MoveCursor1ToTheMaxCommand => new RelayCommand(() =>
         {
             Annotations.LeftCursor()?.MoveToTheMax();
         });

        public RelayCommand MoveCursor1ToTheMinCommand => new RelayCommand(() =>
         {
             Annotations.LeftCursor()?.MoveToTheMin();
         });

        public RelayCommand MoveCursor2ToTheRightCommand => new RelayCommand(() =>
        {
            Annotations.RightCursor()?.MoveToTheRight();
        });

        public RelayCommand MoveCursor2ToTheMaxCommand => new RelayCommand(() =>
        {
            Annotations.RightCursor()?.MoveToTheMax();
        });

        public RelayCommand MoveCursor2ToTheMinCommand => new RelayCommand(() =>
        {
            Annotations.RightCursor()?.MoveToTheMin();
        });

        /// <summary>
        /// Does nothing beyond setting the flag unless both cursors exist. Enabling with no series
        /// selected picks the first series of the first checked button with series, left column
        /// first; if there is none, the flag is reverted and the method returns before any refresh.
        /// A cursor outside the visible range moves one fifth in from its edge, so for a range of
        /// 0..10 the left goes to 2 and the right to 8.
        /// </summary>
        public void EnableCursor(bool enable)
        {
            CursorEnabled = enable;

            using (var waitCursor = SimpleIoc.Default.GetInstance<ICursors>().StartWait())
            {
                var left = Annotations.LeftCursor();
                if (left is not null)
                {
                    var right = Annotations.RightCursor();
                    if (right is not null)
                    {
                        if (enable)
                        {
                            if (RenderableSeries.Any() && RenderableSeries.All(b => b.IsSelected == false))
                            {
                                // select first checked button begin from the left side
                                var channelButton = ChannelButtonsLeftSide.FirstOrDefault(b => b.IsChecked && b.Series.Any())
                                                    ?? ChannelButtonsRightSide.FirstOrDefault(b => b.IsChecked && b.Series.Any());

                                if (channelButton is null)
                                {
                                    CursorEnabled = false;
                                    return;
                                }

                                channelButton.Series.First().IsSelected = true;
                            }

                            left.Show();
                            if ((double) left.X1 < (double) XAxis.VisibleRange.Min || (double) left.X1 > (double) XAxis.VisibleRange.Max)
                                left.X1 = (double) XAxis.VisibleRange.Min + (double) XAxis.VisibleRange.Diff / 5;

                            right.Show();
                            if ((double) right.X1 < (double) XAxis.VisibleRange.Min || (double) right.X1 > (double) XAxis.VisibleRange.Max)
                                right.X1 = (double) XAxis.VisibleRange.Max - (double) XAxis.VisibleRange.Diff / 5;
                        }
                        else
                        {
                            // Disabling hides both cursors and clears every series selection.
                            left.Hide();
                            right.Hide();

                            // deselect all
                            foreach (var ch in RenderableSeries)
                                ch.IsSelected = false;
                        }

                        // SingleOrDefault throws if more than one series is selected, so this step
                        // depends on one selection at a time.
                        selectedSeries = RenderableSeries.SingleOrDefault(b => b.IsSelected);  // Apenas um serie pode ser selecionado por vez

                        sciChart.OnSeriesSelectionChanged();
                        DataBlock.Update();
                        CursorBlock.Refresh();
                        RaiseChannelCheckBoxPropertiesChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Last singly selected series. Cursor annotations read it through a lambda, and
        /// SeriesSelectionChanged restores it when a click would leave nothing selected.
        /// </summary>
        private IRenderableSeries selectedSeries;

        /// <summary>
        /// While cursors are on, a click that deselects everything re-selects the previous series,
        /// so a series stays selected; while cursors are off, every selection is cleared. The FFT
        /// then refreshes and resets its window only in automatic mode.
        /// </summary>
        private void SeriesSelectionChanged(object sender, EventArgs e)
        {
            // Apenas um serie pode ser selecionado por vez

            if (CursorEnabled)
            {
                if (RenderableSeries.All(b => b.IsSelected == false))
                    selectedSeries.IsSelected = true;
                CursorBlock.Refresh();
                DataBlock.Update();
            }
            else
            {
                foreach (var ch in RenderableSeries)
                    ch.IsSelected = false;
            }

            selectedSeries = RenderableSeries.SingleOrDefault(b => b.IsSelected);  // Apenas um serie pode ser selecionado por vez

            sciChart.OnSeriesSelectionChanged();

            RaiseChannelCheckBoxPropertiesChanged();

            RefreshFft(!FftManualMode);
        }

        /// <summary>
        /// wasCursorEnabledBeforeFft remembers the cursor state for FftCommand to restore;
        /// fftTrackingUploaded makes FFT usage get reported once per ShowSnapshots call.
        /// </summary>
        private bool fftEnabled;
        private bool fftManualMode;
        private bool wasCursorEnabledBeforeFft;
        private bool fftTrackingUploaded;

        /// <summary>
        /// Works only when FFT is enabled and a waveform is selected. The window ends at the
        /// fundamental-frequency index k when one is found, otherwise at the last sample; for 1000
        /// samples with no fundamental, end = 999. In automatic mode samples 0 through end go to
        /// the FFT chart, while manual mode waits for annotation drags.
        /// </summary>
        private void RefreshFft(bool reset)
        {
            if (FftEnabled)
            {
                var wave = sciChart.Waveforms.SingleOrDefault(b => b.IsSelected);  // Apenas um serie pode ser selecionado por vez
                if (wave is not null)
                {
                    var wf = new FftTimeDomainSeries(wave, wave.Series.Single(b => b.IsSelected));
                    var samp = wf.Wave.SamplesXy;

                    if (!fftTrackingUploaded)
                    {
                        fftTrackingUploaded = true;
                        Tracker.OnFft(samp?.Size ?? 0);
                    }

                    double fundamentalFrequency;
                    int end;
                    int k;
                    end = samp.FindFundamentalFrequency(out fundamentalFrequency, out k, out _) ? k : samp.Size - 1;

                    Annotations.FftTimeDomain().SetWaveform(wf, wave.YAxisOwnedOrReferenced.Id, end, reset);

                    if (!FftManualMode)
                        SendDataToFftChart(samp, 0, end, fundamentalFrequency, wf.Wave.Waveform.YUnitOrNone());
                }
            }
        }

        /// <summary>
        /// Called by the time-domain annotation with its sample bounds; only manual mode forwards
        /// them, with 0 as the fundamental frequency.
        /// </summary>
        private void OnFftTimeDomainSelectionChanged(SamplesXY samples, int x1, int x2, SelmetraUnit unit)
        {
            if (FftManualMode)
                SendDataToFftChart(samples, x1, x2, 0, unit);
        }

        /// <summary>
        /// The inclusive span x2 - x1 + 1 is turned into a window size by FftWindowSize.Find, and
        /// the samples are resampled to that size. For example, bounds 0 and 999 give Find(1000).
        /// </summary>
        private void SendDataToFftChart(SamplesXY samples, int x1, int x2, double fundFreq, SelmetraUnit unit)
        {
            var size = FftWindowSize.Find(x2 - x1 + 1);
            var samples2 = samples.Resample(x1, x2, size);
            FftChart?.SetData(samples2, fundFreq, unit);
        }

        private bool isXaxisTheSame = true;  // used to show or not x axis valories (position and sample rate)

        /// <summary>
        /// Axes count as compatible only when divisions, resolution, scale, step, unit and raw X
        /// zero all match; any difference hides the origin label.
        /// </summary>
        private bool AreXAxesCompatible(SlimWaveform wfLeft, SlimWaveform wfRight)
        {
            if (wfLeft.XDivisions.Value == wfRight.XDivisions.Value
                && wfLeft.XResolution.Value == wfRight.XResolution.Value
                && wfLeft.XScale.Value == wfRight.XScale.Value
                && wfLeft.XStep.Value == wfRight.XStep.Value
                && wfLeft.XUnit.Value == wfRight.XUnit.Value
                && wfLeft.GetRawXZero().Value == wfRight.GetRawXZero())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Makes every channel button on both sides re-raise its property notifications after a
        /// selection change, so its bound checkbox shows the current state.
        /// </summary>
        private void RaiseChannelCheckBoxPropertiesChanged()
        {
            // fix check box binding bug
            foreach (var chBtn in ChannelButtonsLeftSide)
                chBtn.RaisePropertiesChanged();
            foreach (var chBtn in ChannelButtonsRightSide)
                chBtn.RaisePropertiesChanged();
        }
    }
}
