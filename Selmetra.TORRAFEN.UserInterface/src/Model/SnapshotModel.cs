/*
 * Wraps one SlimSnapshot for data binding. Flags and texts about reports and comments are
 * recomputed on every read from the snapshot's comment string through the ExtraInfoTypeHelper
 * methods. Setup texts are built on the first read of SetupInstrument, SetupName or
 * SetupDescription, and the chart axes, modifiers and series are built on the first read of any
 * chart property. Both builds assign through the property setters, so bound views get change
 * notifications. A chart build that fails is logged and announced with a CorruptedSnapshotMsg
 * rather than thrown.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommunityToolkit.Mvvm.Messaging;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Drawing.HighQualityRasterizer;
using SciChart.Drawing.HighSpeedRasterizer;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    public class SnapshotModel : ViewModelBase
    {
        private readonly ILogger log = Logger.Log.ForContext<SnapshotModel>();
        private NumericAxis xAxis;
        private string setupDescription = string.Empty;
        private string setupInstrument = string.Empty;
        private string setupName = string.Empty;
        private Components.SciChart sciChart;
        private string sciChartTheme;
        /// <summary>
        /// Translated captions are looked up once per instance, at creation, and CreateSetup
        /// combines them into SetupName.
        /// </summary>
        private readonly string setupTranslatedText = ViewModelLocator.TranslationControl.Translate("Setup");
        private readonly string activeTranslatedText = ViewModelLocator.TranslationControl.Translate("Active");
        private readonly string replayTranslatedText = ViewModelLocator.TranslationControl.Translate("Replay");
        private AxisCollection yAxes = new AxisCollection();
        private AnnotationCollection annotations = new AnnotationCollection();
        private SlimSnapshot snapshot;
        private ObservableCollection<IRenderableSeries> renderableSeries;

        private ModifierGroup chartModifier;
        private ObservableCollection<Setup> setups;

        public SnapshotModel(SlimSnapshot snapshot)
        {
            this.Snapshot = snapshot;
        }

        /// <summary>
        /// Render options come from the registry-backed app settings and are read again on every
        /// access.
        /// </summary>
        public bool EnableDirectX => AppSettings.AppSettings.AppRegistryEntries.IsDirectXEnabled;

        public bool EnableDowngradeException =>
            AppSettings.AppSettings.AppRegistryEntries.IsRenderEngineDowngradeExceptionEnabled;

        public bool EnableImpossibleMode => AppSettings.AppSettings.AppRegistryEntries.IsImpossibleModeEnabled;

        /// <summary>
        /// The fallback render surface is the high-quality rasterizer when that setting is on, and
        /// the high-speed one otherwise.
        /// </summary>
        public Type FallbackEngine => AppSettings.AppSettings.AppRegistryEntries.HighQualityFallbackEngine
            ? typeof(HighQualityRenderSurface)
            : (Type)typeof(HighSpeedRenderSurface);

        public AnnotationCollection Annotations
        {
            set
            {
                this.annotations = value;
                RaisePropertyChanged(nameof(Annotations));
            }

            get => this.annotations;
        }

        public SlimSnapshot Snapshot
        {
            get => snapshot;
            private set => snapshot = value;
        }

        /// <summary>
        /// Returns 0 or 1 rather than a bool: a missing snapshot, a null HasScreen or a false
        /// HasScreen all give 0.
        /// </summary>
        public int HasSnapshotScreen => snapshot != null
            ? snapshot.HasScreen == null || snapshot.HasScreen == false
                ? 0
                : 1
            : 0;

        public byte[] ExtractMainScreen => snapshot != null ? Selmetra.TORRAFEN.SubsystemControl.Defines.SnapshotScreenHelper.ExtractMainScreen(snapshot.Screen) : null;

        /// <summary>
        /// IsRegularSnapshot and IsNotPartOfReport use the same test but differ when there is no
        /// snapshot: the first is then false and the second true.
        /// </summary>
        public bool IsRegularSnapshot =>
            snapshot != null && !Selmetra.TORRAFEN.SubsystemControl.Defines.ExtraInfoTypeHelper.ContainsYorktownReportInfo(snapshot.Comments);

        public bool IsReportChild =>
            snapshot != null && ExtraInfoTypeHelper.ContainsYorktownReportChildInfo(snapshot.Comments);

        public bool IsPartOfReport =>
            snapshot != null && ExtraInfoTypeHelper.ContainsYorktownReportInfo(snapshot.Comments);

        public bool IsNotPartOfReport =>
            snapshot == null || !ExtraInfoTypeHelper.ContainsYorktownReportInfo(snapshot.Comments);

        public bool IsSnapshotReport => snapshot != null && ExtraInfoTypeHelper.ContainsYorktownReport(snapshot.Comments);

        public bool IsNotSnapshotReport =>
            snapshot == null || !ExtraInfoTypeHelper.ContainsYorktownReport(snapshot.Comments);

        public string ExtractSnapshotComment => snapshot != null
            ? Selmetra.TORRAFEN.SubsystemControl.Defines.ExtraInfoTypeHelper.ExtractComment(snapshot.Comments)
            : "";

        public string ExtractYorktownReport => snapshot != null
            ? Selmetra.TORRAFEN.SubsystemControl.Defines.ExtraInfoTypeHelper.ExtractYorktownReport(snapshot.Comments)
            : "";

        /// <summary>
        /// Waveform and replay views both require waveforms and are told apart by IsReplay.
        /// </summary>
        public bool IsWaveformType => snapshot != null && snapshot.IsReplay == false && snapshot.HasWaveforms;

        public bool IsReplayType => snapshot != null && snapshot.IsReplay == true && snapshot.HasWaveforms;

        /// <summary>
        /// Joins the parts found with single spaces, e.g. firmware A1 and serial 42 over Wi-Fi give
        /// "FW: A1 S/N: 42 Wi-Fi". Blank version or serial strings are left out. The result is null
        /// only when there is no instrument, and a connection type other than USB or Wi-Fi makes
        /// the getter throw ArgumentOutOfRangeException.
        /// </summary>
        public string SetupInstrumentDetails
        {
            get
            {
                var linesToAdd = new List<string>();

                var di = Snapshot.Instrument;
                if (di != null)
                {
                    var id = di.Id;
                    if (id != null)
                    {
                        if (!string.IsNullOrWhiteSpace(id.SoftwareVersion))
                            linesToAdd.Add($"FW: {id.SoftwareVersion}");

                        if (!string.IsNullOrWhiteSpace(id.SerialNumber))
                            linesToAdd.Add($"S/N: {id.SerialNumber}");
                    }

                    var connectionType = di.DeviceIdLegacy.GetConnectionType();
                    switch (connectionType)
                    {
                        case ConnectionType.USB:
                            linesToAdd.Add("USB");
                            break;
                        case ConnectionType.WiFi:
                            linesToAdd.Add("Wi-Fi");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                }

                return linesToAdd.Any() ? string.Join(" ", linesToAdd) : null;
            }
        }

        public string SetupInstrument
        {
            get
            {
                // A null setups list means CreateSetup has not run yet; afterwards the list is
                // non-null even when empty, so the build runs once.
                if (this.setups == null)
                    CreateSetup();

                return this.setupInstrument;
            }

            set
            {
                this.setupInstrument = value;
                RaisePropertyChanged(nameof(SetupInstrument));
            }
        }

        public string SetupName
        {
            get
            {
                if (this.setups == null)
                    CreateSetup();

                return this.setupName;
            }
            set
            {
                this.setupName = value;
                RaisePropertyChanged(nameof(SetupName));
            }
        }

        public string SetupDescription
        {
            get
            {
                if (this.setups == null)
                    CreateSetup();

                return this.setupDescription;
            }
            set
            {
                this.setupDescription = value;
                RaisePropertyChanged(nameof(SetupDescription));
            }
        }

        public NumericAxis XAxis
        {
            set
            {
                this.xAxis = value;
                RaisePropertyChanged(nameof(XAxis));
            }
            get
            {
                // The chart is built on the first read of XAxis, YAxes, ChartModifier or
                // RenderableSeries. sciChart is assigned first inside CreateWaveforms, so once its
                // constructor succeeds, later reads never rebuild, even if a later step failed.
                if (this.sciChart == null)
                    CreateWaveforms();

                return this.xAxis;
            }
        }

        public string SciChartTheme
        {
            get => this.sciChartTheme;
            set
            {
                this.sciChartTheme = value;
                RaisePropertyChanged(nameof(SciChartTheme));
            }
        }

        public AxisCollection YAxes
        {
            set
            {
                this.yAxes = value;
                RaisePropertyChanged(nameof(YAxes));
            }
            get
            {
                if (this.sciChart == null)
                    CreateWaveforms();

                return this.yAxes;
            }
        }

        public ModifierGroup ChartModifier
        {
            set
            {
                this.chartModifier = value;
                RaisePropertyChanged(nameof(ChartModifier));
            }
            get
            {
                if (this.sciChart == null)
                    CreateWaveforms();
                return this.chartModifier;
            }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            set
            {
                this.renderableSeries = value;
                RaisePropertyChanged(nameof(RenderableSeries));
            }
            get
            {
                if (this.sciChart == null)
                    CreateWaveforms();
                return this.renderableSeries;
            }
        }

        /// <summary>
        /// A null screen flag counts as false.
        /// </summary>
        public bool HasScreen => Snapshot.HasScreen != null && Snapshot.HasScreen.Value;

        public bool HasSetup => Snapshot.Setups.Count > 0;

        /// <summary>
        /// A new Image is decoded from the raw screen bytes on every read.
        /// </summary>
        public Image Screen => Image.FromStream(new MemoryStream(Snapshot.Screen));

        /// <summary>
        /// Copies the snapshot's setups and takes the description, instrument type and name from
        /// the first one; with no setups, all three texts stay empty.
        /// </summary>
        private void CreateSetup()
        {
            this.setups = new ObservableCollection<Setup>();
            foreach (var setup in Snapshot.Setups)
            {
                this.setups.Add(setup);
            }

            if (this.setups.Count > 0)
            {
                this.SetupDescription = this.setups[0].Description;
                this.SetupInstrument = this.setups[0].InstrumentType;
                // Replay snapshots get the translated "Replay Setup" whatever their setup number.
                if (Snapshot.IsReplay == true)
                {
                    this.SetupName = this.replayTranslatedText + " " + this.setupTranslatedText;
                }
                else
                {
                    var isActive = this.setups[0].Number;
                    if (isActive != null)
                    {
                        // Number 0 gives "Active Setup" and any other value gives e.g. "Setup 3";
                        // a null Number leaves the name empty.
                        switch ((int)isActive.Value)
                        {
                            case 0:
                                this.SetupName = this.activeTranslatedText + " " + this.setupTranslatedText;
                                break;
                            default:
                                var setupNumber = (int)isActive;
                                this.SetupName = this.setupTranslatedText + " " + setupNumber;
                                break;
                        }
                    }
                }
            }
        }

        private void CreateWaveforms()
        {
            // The wait cursor is disposed when the block ends, whether or not the build succeeds.
            using (SimpleIoc.Default.GetInstance<Selmetra.TORRAFEN.Common.Cursors.ICursors>().StartWait())
            {
                try
                {
                    this.sciChart = new Components.SciChart(false, true);
                    // Each stored waveform is wrapped as an AlignedWaveform on the left side; with
                    // none, SetWaveforms is skipped and the chart's empty axes are still exposed.
                    List<AlignedWaveform> alignedWaveforms = Snapshot.Waveforms.Select(b => new AlignedWaveform(Snapshot, b, Side.Left)).ToList();
                    if (alignedWaveforms.Any())
                        this.sciChart.SetWaveforms(alignedWaveforms.ToArray());

                    XAxis = this.sciChart.XAxis;
                    YAxes = this.sciChart.YAxes;
                    ChartModifier = this.sciChart.ChartModifier;
                    RenderableSeries = this.sciChart.RenderableSeries;

                    this.sciChart.ResetScaling();
                    // YAxes is assigned again after ResetScaling so its change notification fires
                    // once more with the reset scaling.
                    YAxes = this.sciChart.YAxes;
                }
                catch (Exception e)
                {
                    // Errors are not rethrown: the triggering getter returns whatever had been set
                    // before the failure.
                    log.Error(e, nameof(CreateWaveforms));
                    WeakReferenceMessenger.Default.Send(new CorruptedSnapshotMsg());
                }
            }
        }
    }
}
