/*
 * View model around one stored Snapshot record, giving a view bindable values for its screen
 * image, report markers, first setup and recorded waveforms. Report and comment flags are computed
 * on each read from the snapshot's Comments via ExtraInfoTypeHelper. The setup summary and the
 * chart are built lazily: the first read of any Setup* property runs CreateSetup, and the first
 * read of XAxis, YAxes, ChartModifier or RenderableSeries runs CreateWaveforms. Each builder runs
 * at most once, because it first sets the field its getters test.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using SciChart.Charting.Model;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Selmetra.TORRAFEN.DeviceManagement;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System.Linq;
using Selmetra.TORRAFEN.UserInterface;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    public class SnapshotModel : ViewModelBase
    {
        private static ILogger log = Logger.GetLogger();

        private NumericAxis numAxisLeft1; 

        public SnapshotModel(Snapshot model)
        {
            numAxisLeft1 = new NumericAxis
            {
                AxisBandsFill = Colors.Transparent,
                TextFormatting = "#.0",
                AxisTitle = "Left Axis 1",
                AxisAlignment = AxisAlignment.Left,
                Id = "Left1",
                DrawMajorGridLines = true,
                DrawMinorGridLines = true,
                Visibility = System.Windows.Visibility.Visible
            };
            // Defaults that the Setup* getters return when the snapshot has no setups, since
            // CreateSetup then leaves them unchanged.
            setupDescription = String.Empty;
            setupDateTime = DateTime.Now;
            setupInstrument = String.Empty;
            setupName = String.Empty;
            // Translated words are fetched once here and combined into SetupName by CreateSetup.
            setupTranslatedText = ViewModelLocator.TranslationControl.Translate("Setup");
            activeTranslatedText = ViewModelLocator.TranslationControl.Translate("Active");
            replayTranslatedText = ViewModelLocator.TranslationControl.Translate("Replay");
            yAxes = new AxisCollection();
            rubberBandXyZoomModifier = new RubberBandXyZoomModifier();
            annotations = new AnnotationCollection();
            Snapshot = model;
        }

        private AnnotationCollection annotations;

        public AnnotationCollection Annotations
        {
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

        private Snapshot snapshot;

        public Snapshot Snapshot
        {
            get
            {
                return snapshot;
            }
            private set
            {
                snapshot = value;
            }
        }

        /// <summary>
        /// Returns 1 or 0 rather than a bool, and 0 when there is no snapshot.
        /// </summary>
        public int HasSnapshotScreen
        {
            get
            {
                return snapshot != null ? (snapshot.HasScreen.Value ? 1 : 0) : 0;
            }
        }

        public byte[] ExtractMainScreen
        {
            get
            {
                // Null when there is no snapshot; otherwise whatever SnapshotScreenHelper extracts
                // from the stored screen bytes.
                return snapshot != null ? SnapshotScreenHelper.ExtractMainScreen(snapshot.Screen) : null;            
            }
        }

        /// <summary>
        /// For a non-null snapshot this is the inverse of IsPartOfReport. With no snapshot both are
        /// false, while IsNotPartOfReport is true.
        /// </summary>
        public bool IsRegularSnapshot
        {
            get
            {
                return snapshot != null && !ExtraInfoTypeHelper.ContainsYorktownReportInfo(snapshot.Comments);
            }
        }

        public bool IsReportChild
        {
            get
            {
                return snapshot != null && ExtraInfoTypeHelper.ContainsYorktownReportChildInfo(snapshot.Comments);
            }
        }

        public bool IsPartOfReport
        {
            get
            {
                return snapshot != null && ExtraInfoTypeHelper.ContainsYorktownReportInfo(snapshot.Comments);
            }
        }

        public bool IsNotPartOfReport
        {
            get
            {
                return snapshot == null || !ExtraInfoTypeHelper.ContainsYorktownReportInfo(snapshot.Comments);   
            }
        }

        /// <summary>
        /// Uses ContainsYorktownReport, a different test from the ContainsYorktownReportInfo check
        /// behind the report properties above.
        /// </summary>
        public bool IsSnapshotReport
        {
            get
            {
                return snapshot != null && ExtraInfoTypeHelper.ContainsYorktownReport(snapshot.Comments);
            }
        }

        public bool IsNotSnapshotReport
        {
            get
            {
                return snapshot == null || !ExtraInfoTypeHelper.ContainsYorktownReport(snapshot.Comments);
            }
        }

        public string ExtractSnapshotComment
        {
            get
            {
                return snapshot != null ? ExtraInfoTypeHelper.ExtractComment(snapshot.Comments) : "";
            }
        }


        public string ExtractYorktownReport
        {
            get
            {
                return snapshot != null ? ExtraInfoTypeHelper.ExtractYorktownReport(snapshot.Comments) : "";
            }
        }
        /// <summary>
        /// The two icon flags exclude each other: when waveforms exist, IsReplay picks the replay
        /// icon, otherwise the waveform icon. With no waveforms or no snapshot both are false.
        /// </summary>
        public bool ShowWaveformIcon
        {
            get
            {
                return snapshot != null ? (snapshot.Waveforms.Count > 0 && !snapshot.IsReplay.Value) : false;
            }
        }

        public bool ShowReplayIcon
        {
            get
            {
                return snapshot != null ? (snapshot.Waveforms.Count > 0 && snapshot.IsReplay.Value) : false;
            }
        }

        /// <summary>
        /// Null until the first Setup* read. CreateSetup assigns it before anything else, which
        /// keeps it from running twice.
        /// </summary>
        private ObservableCollection<Setup> setups;
        private DateTime setupDateTime;

        public DateTime SetupDateTime
        {
            get
            {
                if (null == setups)
                    CreateSetup();

                return setupDateTime;
            }
            set
            {
                setupDateTime = value;
                RaisePropertyChanged("SetupDateTime");
            }
        }

        private string setupInstrument;

        public string SetupInstrument
        {
            get
            {
                if (null == setups)
                    CreateSetup();
                return setupInstrument;
            }
            set
            {
                setupInstrument = value;
                RaisePropertyChanged("SetupInstrument");
            }
        }

        private string setupName;

        public string SetupName
        {
            get
            {
                if (null == setups)
                    CreateSetup();

                return setupName;
            }
            set
            {
                setupName = value;
                RaisePropertyChanged("SetupName");
            }
        }

        private string setupDescription;

        public string SetupDescription
        {
            get
            {
                if (null == setups)
                    CreateSetup();

                return setupDescription;
            }
            set
            {
                setupDescription = value;
                RaisePropertyChanged("SetupDescription");
            }
        }

        private string setupTranslatedText, activeTranslatedText, replayTranslatedText;

        /// <summary>
        /// Copies Snapshot.Setups and fills the summary from the first setup only, through the
        /// public setters so each change raises PropertyChanged. The setters don't test setups, so
        /// this causes no re-entry. Requires Snapshot to be set.
        /// </summary>
        private void CreateSetup()
        {
            setups = new ObservableCollection<Setup>();

            foreach (var s in Snapshot.Setups)
                setups.Add(s);

            if (setups.Count > 0)
            {
                SetupDescription = setups[0].Description;
                SetupDateTime = setups[0].TimeStamp.Value;
                SetupInstrument = setups[0].InstrumentType;

                // Naming rule: a replay reads Replay Setup. Otherwise setup number 0 reads Active
                // Setup and any other number n reads Setup n, e.g. Setup 3, each word in its
                // translated form.
                if (Snapshot.IsReplay.Value)
                    SetupName = this.replayTranslatedText + " " + this.setupTranslatedText;
                else
                {
                    var n = setups[0].Number.Value;

                    if (n == 0)
                        SetupName = this.activeTranslatedText + " " + this.setupTranslatedText;
                    else
                        SetupName = setupTranslatedText + " " + n;
                }
            }
        }

        private NumericAxis xAxis;

        /// <summary>
        /// The four chart getters (XAxis, YAxes, ChartModifier, RenderableSeries) build the chart
        /// on first read, so binding any one of them is enough to trigger CreateWaveforms.
        /// </summary>
        public NumericAxis XAxis
        {
            get
            {
                if (null == sciWaveform)
                    CreateWaveforms();
                return xAxis;
            }
            set
            {
                xAxis = value;
                RaisePropertyChanged("XAxis");
            }
        }

        private string sciChartTheme;

        public string SciChartTheme
        {
            get { return this.sciChartTheme; }
            set
            {
                this.sciChartTheme = value;
                RaisePropertyChanged("SciChartTheme");
            }
        }

        private AxisCollection yAxes;

        public AxisCollection YAxes
        {
            get
            {
                if (null == sciWaveform)
                    CreateWaveforms();

                return yAxes;
            }
            set
            {
                yAxes = value;
                RaisePropertyChanged("YAxes");
            }
        }

        private ModifierGroup chartModifier;

        public ModifierGroup ChartModifier
        {
            get
            {
                if (null == sciWaveform)
                    CreateWaveforms();

                return chartModifier;
            }
            set
            {
                chartModifier = value;
                RaisePropertyChanged("ChartModifier");
            }
        }

        private RubberBandXyZoomModifier rubberBandXyZoomModifier;

        private ObservableCollection<IRenderableSeries> renderableSeries;
        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get
            {
                if (null == sciWaveform)
                    CreateWaveforms();

                return renderableSeries;
            }
            set
            {
                renderableSeries = value;
                RaisePropertyChanged("RenderableSeries");
            }
        }

        /// <summary>
        /// These three read Snapshot without a null check, so they expect a snapshot to be present.
        /// </summary>
        public bool HasScreen
        {
            get
            {
                return Snapshot.HasScreen.Value;
            }
        }

        public bool HasWaveform
        {
            get
            {
                return Snapshot.Waveforms.Count > 0;
            }
        }

        public bool HasSetup
        {
            get
            {
                return Snapshot.Setups.Count > 0;
            }
        }

        /// <summary>
        /// Grid divisions used by AddGridAnnotations. The defaults are 12 across and 10 up, and
        /// each waveform overwrites them in CreateWaveforms.
        /// </summary>
        int numberOfYDivisions = 10;
        int numberOfXDivisions = 12;

        /// <summary>
        /// Only stores the division counts; AddGridAnnotations draws the lines later.
        /// </summary>
        private void SetupAnnotations(int xDiv, int yDiv)
        {
            numberOfXDivisions = xDiv;
            numberOfYDivisions = yDiv;
        }

        private void CreateWaveforms()
        {
            // Assigned first so that the chart getters used further down, inside HideRealChartGrid
            // and AddGridAnnotations, see the chart as built and don't start this method again.
            sciWaveform = new SciWaveform("SnapshotModel", false, true);
            sciWaveform.LeftChannels = 4;

            // Waveforms are added ordered by TraceId, then by TraceType descending. Each
            // SetupAnnotations call overwrites the divisions, so the last waveform in this order
            // decides the grid, using 12 and 10 where its values are null.
            foreach (var s in Snapshot.Waveforms.OrderBy(s => s.TraceId).
               ThenByDescending(s => s.TraceType))
            {
                sciWaveform.AddWaveform(s);
                SetupAnnotations(s.XDivisions.GetValueOrDefault(12), s.YDivisions.GetValueOrDefault(10));
            }

            sciWaveform.CreateDataSetAndSeries(false);
            sciWaveform.ShowWaveforms();

            // Goes through the public setters so bound views are notified of the new chart parts.
            this.XAxis = sciWaveform.XAxis;
            this.YAxes = sciWaveform.YAxes;
            this.ChartModifier = sciWaveform.ChartModifier;
            this.RenderableSeries = sciWaveform.RenderableSeries;

            sciWaveform.Rescale();
            // YAxes is read again after Rescale and set again, raising PropertyChanged once more.
            YAxes = sciWaveform.YAxes;

            // Grid lines are replaced only when at least one Y axis exists, because the
            // annotations are bound to the first Y axis's Id.
            if (yAxes.Count > 0)
            {
                HideRealChartGrid();
                AddGridAnnotations();
            }
        }

        private void HideRealChartGrid()
        {
            //Remove chart real grid. 
            XAxis.DrawMajorGridLines = false;
            XAxis.DrawMinorGridLines = false;
            if (yAxes.Count > 0)
            {
                yAxes[0].DrawMajorGridLines = false;
                yAxes[0].DrawMinorGridLines = false;
            }
        }

        /// <summary>
        /// Draws the grid as dotted gray lines in relative coordinates, where 0 to 1 spans the plot
        /// area. Appends to Annotations, so each call adds another full set.
        /// </summary>
        private void AddGridAnnotations()
        {
            var xDivCnt = numberOfXDivisions;
            // Vertical lines go on the interior boundaries only: xDivCnt - 1 lines at
            // (i+1)/xDivCnt, so 12 divisions give 11 lines at 1/12 through 11/12. A count of 0
            // makes the array length negative, which throws.
            var annVert = new LineAnnotation[xDivCnt - 1];

            for (int i = 0; i < xDivCnt - 1; i++)
            {
                var t = (i + 1) / (double)xDivCnt;

                annVert[i] = new LineAnnotation();
                Assert.NotNull(annVert[i], "AnnVert not available");
                annVert[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                annVert[i].YAxisId = YAxes[0].Id;
                annVert[i].X1 = t;
                annVert[i].X2 = t;
                annVert[i].Y1 = 0;
                annVert[i].Y2 = 1;
                annVert[i].StrokeThickness = 1;
                annVert[i].Stroke = new SolidColorBrush(Colors.Gray);
                annVert[i].StrokeDashArray = new DoubleCollection() { 1, 1 };
                Annotations.Add(annVert[i]);
            }

            var yDivCnt = numberOfYDivisions;
            // Horizontal lines include both edges: yDivCnt + 1 lines at i/yDivCnt, so 10 divisions
            // give 11 lines at 0, 0.1 and so on up to 1.
            var annHor = new LineAnnotation[yDivCnt + 1];

            for (int i = 0; i < yDivCnt + 1; i++)
            {
                double t = (double)i / yDivCnt;
               
                annHor[i] = new LineAnnotation();
                Assert.NotNull(annHor[i], "AnnHor not available");
                annHor[i].CoordinateMode = AnnotationCoordinateMode.Relative;
                annHor[i].YAxisId = YAxes[0].Id;
                annHor[i].X1 = 0;
                annHor[i].X2 = 1;
                annHor[i].Y1 = t;
                annHor[i].Y2 = t;
                annHor[i].StrokeThickness = 1;
                annHor[i].Stroke = new SolidColorBrush(Colors.Gray);
                annHor[i].StrokeDashArray = new DoubleCollection() { 1, 1 };
                Annotations.Add(annHor[i]);
            }
        }

        public System.Drawing.Image Screen
        {
            // Decodes the stored screen bytes into a new Image on every read.
            get { return System.Drawing.Image.FromStream(new MemoryStream(Snapshot.Screen)); }
        }

        /// <summary>
        /// Null until CreateWaveforms runs; the chart getters test it to decide whether to build
        /// the chart.
        /// </summary>
        private SciWaveform sciWaveform;
    }
}
