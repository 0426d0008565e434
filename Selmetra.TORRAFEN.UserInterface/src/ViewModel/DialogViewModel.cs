/*
 * Drives the application's modal dialogs from one view model. Each dialog has its own Visibility
 * property that the view binds to, plus the shared DialogVisibility. ShowDialogView turns one
 * dialog on and HideAllDialogs turns all of them off. Device and download code calls the public
 * Show and Update methods with data such as recording lists, reports, setup slots and channel
 * info; these fill observable collections on the UI dispatcher and then show the matching dialog.
 * The user's choice comes back through RelayCommands whose handlers read the selected index, call
 * UserInterfaceControl or DataStorage through ViewModelLocator, and close every dialog. The replay
 * filter, tracking consent and activation dialogs are awaited instead: the method shows the
 * dialog, awaits the child view model's result on a worker task, and hides all dialogs in a
 * finally block.
 */
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// Implements DownloadReplaySnapshotFilter.IFactory. CreateDownloadReplaySnapshotFilter below
    /// produces the filter by showing the filter dialog and awaiting the user's answer.
    /// </summary>
    public class DialogViewModel : ViewModel, DownloadReplaySnapshotFilter.IFactory
    {
        private readonly ILogger log = TORRAFEN.Logger.Log.ForContext<DialogViewModel>();
        private Visibility deleteSnapshotInfoVisibility = Visibility.Hidden;
        private Visibility demoInfoVisibility = Visibility.Hidden;
        private Visibility dialogVisibility = Visibility.Hidden;
        private Visibility selmetraViewActivationVisibility = Visibility.Hidden;
        private Visibility dBVacuumVisibility = Visibility.Hidden;
        private Visibility snapshotListVisibility = Visibility.Hidden;
        private Visibility trackingConsentVisibility = Visibility.Hidden;
        private Visibility downloadReplayFilterVisibility = Visibility.Hidden;
        private Visibility recordingRangesListVisibility = Visibility.Hidden;
        /// <summary>
        /// Most dialog flags start Hidden. The save reference and save setup flags start Collapsed,
        /// which also gives up their layout space. HideAllDialogs later sets all of them to Hidden,
        /// so after the first close they behave like the rest.
        /// </summary>
        private Visibility saveReferenceVisibility = Visibility.Collapsed;
        private Visibility saveSetupVisibility = Visibility.Collapsed;
        private Visibility simulateVisibility = Visibility.Hidden;
        private Visibility warningVisibility = Visibility.Hidden;
        private Visibility helpAboutVisibility = Visibility.Hidden;
        private Visibility troubleshootingVisibility = Visibility.Hidden;
        private Visibility upgradeVisibility = Visibility.Hidden;
        private Visibility differentInstrumentVisibility = Visibility.Hidden;
        private Visibility longWaveformWarningVisibility = Visibility.Hidden;
        private Visibility updateDatabaseBeforeExitVisibility = Visibility.Hidden;
        private Visibility multiEditVisibility = Visibility.Hidden;
        /// <summary>
        /// Backs both SnapshotStartButtonEnabled and RecordingStartButtonEnabled, so disabling the
        /// recording start button also changes the value the snapshot start property returns.
        /// </summary>
        private bool snapshotStartButtonEnabled = true;
        private string deleteSnapshotContent = string.Empty;
        private string warningContent = string.Empty;
        private string helpAboutContent = string.Empty;
        private string webLink = string.Empty;
        /// <summary>
        /// Rebuilt from the first selected snapshot's final waveforms each time
        /// SaveReferenceVisibility becomes Visible.
        /// </summary>
        private ObservableCollection<string> availableWaveforms = new ObservableCollection<string>();
        private ObservableCollection<string> setupLocations = new ObservableCollection<string>();
        /// <summary>
        /// Backs both StoredRecordings and StoredSubRecordings, so the recording list and the range
        /// list fill and clear the same collection.
        /// </summary>
        private ObservableCollection<string> storedRecordings = new ObservableCollection<string>();
        private bool reference0Enabled;
        private bool reference1Enabled;
        private bool reference2Enabled;
        private bool reference3Enabled;
        private bool reference0Checked;
        private bool reference1Checked;
        private bool reference2Checked;
        private bool reference3Checked;
        private DeviceTypeHashLegacy deviceType;
        private int selectedSetupLocationIndex;
        private int selectedRecordingIndex;
        private int selectedWaveformIndex;
        private string selectedWaveformValue;
        /// <summary>
        /// Full list from ShowRecordingList. Entry 0 is a ';'-separated header containing the
        /// server address. The rest is read as n identifiers followed by n display names: the
        /// display list takes the second half, and DownloadRecordingStart maps display index k back
        /// to entry k+1.
        /// </summary>
        private List<string> storedRecordingFiles;
        private List<string> storedRecordingRangesList;
        /// <summary>
        /// Number of files in one range. Range k starts at file k * numFilePerPart, and only
        /// numIndexesPerFile travels on to the file-based open call.
        /// </summary>
        private int numFilePerPart;
        private int numIndexesPerFile;
        private string meSnapshotTitle = "";
        private string meSnapshotSubTitle = "";
        private string meSnapshotCompanyName = "";
        private string meSnapshotCompanyInfo;
        private string meSnapshotContactPerson = "";
        private string meSnapshotContactInfo = "";
        private string meSnapshotTestDevice = "";
        /// <summary>
        /// First snapshot of the selection when the multi-edit dialog opened, used only to prefill
        /// its edit fields. It is null when nothing was selected.
        /// </summary>
        private Snapshot firstSelectedSnapshot;
        private int selectedReportNameIndex;
        /// <summary>
        /// Array last passed to ShowReportsList. DownloadReport looks up the chosen entry here by
        /// its display name.
        /// </summary>
        private QrReport[] reports;
        /// <summary>
        /// Cancel source shared with the progress bar. OnProgressBarCancel calls Cancel, and
        /// ShareLogFilesAsync calls Reset before and after each run and passes its Token to the
        /// share operation.
        /// </summary>
        private readonly ManualResetCancellationTokenSource progressBarCancel = new ManualResetCancellationTokenSource();
        private bool enableDownloadReportButton;

        /// <summary>
        /// Holds one name per entry of reports, in the same order, or a single translated
        /// placeholder when there are no reports.
        /// </summary>
        public ObservableCollection<string> ReportNames { get; } = new ObservableCollection<string>();
        private Visibility reportsListVisibility = Visibility.Hidden;
        private bool helpAboutOkCommandEnabled;
        private int selectedSubRecordingIndex;
        private bool recordingPartStartButtonEnabled;

        public string DeviceTypeStr { get; set; } = "";
        /// <summary>
        /// Last channel info given to UpdateChannelInfo. It is kept only for readers of this
        /// property; the reference checkboxes are updated from the argument directly.
        /// </summary>
        public SelmetraChannelInfo ChannelInfo { get; private set; }

        /// <summary>
        /// Define the view (DownloadSnapshotView, DownloadRecordingListView, DownloadRecordingListView) being displayed
        /// </summary>
        public string SelectSnapshot { get; set; } = "StoredSnapshotList";

        /// <summary>
        /// View model for the download replay filter dialog (<see cref="View.DownloadReplayFilterView"/>).
        /// </summary>
        public DownloadReplayFilterViewModel DownloadReplayFilterViewModel { get; } = new DownloadReplayFilterViewModel();

        /// <summary>
        /// View model for the tracking consent dialog (<see cref="View.TrackingConsentView"/>).
        /// </summary>
        public TrackingConsentViewModel TrackingConsentViewModel { get; } = new TrackingConsentViewModel();

        /// <summary>
        /// View model for the SelmetraView activation dialog (<see cref="View.SelmetraViewActivationView"/>).
        /// </summary>
        public ActivationViewModel ActivationViewModel { get; } = new ActivationViewModel();

        /// <summary>
        /// View model for troubleshooting page.
        /// </summary>
        public TroubleshootingViewModel TroubleshootingViewModel { get; } = new TroubleshootingViewModel();

        /// <summary>
        /// Constructor of DialogViewModel
        /// </summary>
        public DialogViewModel()
        {
            // The stored snapshot list calls back into the same start and cancel commands the view
            // binds to. Because those properties build a new RelayCommand on every read, each
            // callback executes a fresh command instance.
            SelectStoredSnapshotViewModel = new SelectStoredSnapshotViewModel(
                startCallback: () => DownloadSnapshotStartCommand.Execute(null),
                cancelCallback: () => DownloadSnapshotCancelCommand.Execute(null));

            // The false argument is MvvmLight's keepTargetAlive, so each command holds its handler
            // through a weak reference to this instance. These commands are built once here,
            // unlike the expression-bodied commands further down, which build a new instance on
            // every read.
            UpdateVersionOkCommand = new RelayCommand(OnUpgradeVerionOk, false);
            DeleteCancelCommand = new RelayCommand(DeleteCancel, false);
            DeleteOkCommand = new RelayCommand(DeleteOk, false);

            DemoCommand = new RelayCommand(Demo, false);
            DemoOkCommand = new RelayCommand(DemoOk, false);

            DownloadRecodingCancelCommand = new RelayCommand(DownloadRecordingCancel, false);
            DownloadRecordingStartCommand = new RelayCommand(DownloadRecordingStart, false);
            DownloadRecordingPartStartCommand = new RelayCommand(DownloadRecordingRangeStart, false);
            DownloadRecodingPartCancelCommand = new RelayCommand(DownloadRecordingRangeCancel, false);
            DownloadReportCommand = new RelayCommand(DownloadReport, false);
            CancelDownloadReportCommand = new RelayCommand(CancelDownloadReport, false);

            SaveReferenceCancelCommand = new RelayCommand(SaveReferenceCancel, false);
            SaveReferenceOkCommand = new RelayCommand(SaveReferenceOk, false);

            SaveSetupCancelCommand = new RelayCommand(SaveSetupCancel, false);
            SaveSetupOkCommand = new RelayCommand(SaveSetupOk, false);

            SimulateYesCommand = new RelayCommand(SimulateYes, false);
            SimulateNoCommand = new RelayCommand(SimulateNo, false);

            WarningOkCommand = new RelayCommand(WarningOk, false);

            MEditOkCommand = new RelayCommand(MEditOk, false);
            MEditCancelCommand = new RelayCommand(MEditCancel, false);

            // WeakReferenceMessenger keeps only a weak reference to this recipient, and Send
            // invokes the handlers synchronously on the sender's thread.
            WeakReferenceMessenger.Default.Register<DisplayWarningMsg>(this, OnDisplayWarningMsg);
            WeakReferenceMessenger.Default.Register<ProgressBarCancelButtonPressedMsg>(this, OnProgressBarCancel);
            WeakReferenceMessenger.Default.Register<HideAllDialogsMsg>(this, OnHideAllDialogs);
        }

        private void OnDisplayWarningMsg(object recipient, DisplayWarningMsg message)
        {
            // The message carries a translation key, not finished text. For a key whose text is
            // "Save failed" and an error whose message is "Disk full", the dialog reads "Save
            // failed (Disk full)".
            string msg = Translate(message.MessageKey);
            Exception error = message.Error;
            if (error != null)
            {
                msg += " (" + error.StripTargetInvocationException().Message + ")";
            }

            // Passes translate false because msg is already translated; translating again would
            // look up the finished sentence as if it were a key.
            ShowDialogView(DialogID.Warning, msg, false);
        }
        private void OnHideAllDialogs(object recipient, HideAllDialogsMsg message)
        {
            HideAllDialogs();
        }

        /// <summary>
        /// True as soon as any channel checkbox is checked. Each Reference*Checked setter raises a
        /// change for this property so the OK button's binding re-reads it.
        /// </summary>
        public bool SaveReferenceOkEnabled => Reference0Checked || Reference1Checked || Reference2Checked || Reference3Checked;
        public RelayCommand UpdateVersionOkCommand { private set; get; }
        public RelayCommand DeleteCancelCommand { private set; get; }
        public RelayCommand DeleteOkCommand { private set; get; }
        public RelayCommand DemoCommand { private set; get; }
        public RelayCommand DemoOkCommand { private set; get; }
        public RelayCommand DownloadRecordingStartCommand { private set; get; }
        public RelayCommand DownloadRecodingCancelCommand { private set; get; }

        public RelayCommand DownloadRecordingPartStartCommand { private set; get; }
        public RelayCommand DownloadRecodingPartCancelCommand { private set; get; }

        public RelayCommand DownloadReportCommand { private set; get; }
        public RelayCommand CancelDownloadReportCommand { private set; get; }

        public RelayCommand HelpCommand => new RelayCommand(() => { });
        public RelayCommand SaveReferenceOkCommand { private set; get; }
        public RelayCommand SaveReferenceCancelCommand { private set; get; }
        public RelayCommand SaveSetupCancelCommand { private set; get; }
        public RelayCommand SaveSetupOkCommand { private set; get; }
        public RelayCommand SimulateNoCommand { private set; get; }
        public RelayCommand SimulateYesCommand { private set; get; }
        public RelayCommand WarningOkCommand { private set; get; }
        /// <summary>
        /// Returns a new command on every read and closes all dialogs, not only About. Whether the
        /// button is usable is driven by the separate HelpAboutOkCommandEnabled property, because
        /// this command has no CanExecute.
        /// </summary>
        public RelayCommand HelpAboutOkCommand => new RelayCommand(HideAllDialogs);

        /// <summary>
        /// Turned on when About is shown and held off by ShareLogFilesAsync while log files are
        /// being shared.
        /// </summary>
        public bool HelpAboutOkCommandEnabled
        {
            get { return helpAboutOkCommandEnabled; }
            set { Set(ref helpAboutOkCommandEnabled, value); }
        }

        /// <summary>
        /// Both acknowledgement commands simply close every dialog.
        /// </summary>
        public RelayCommand NotAvailableOnWifiOkCommand => new RelayCommand(HideAllDialogs);
        public RelayCommand NotAvailableOnUsbOkCommand => new RelayCommand(HideAllDialogs);
        public RelayCommand MEditCancelCommand { private set; get; }
        public RelayCommand MEditOkCommand { private set; get; }

        /// <summary>
        /// Reads and writes the same storedRecordings field as StoredRecordings. Assigning either
        /// replaces the collection for both, but only the assigned property's name is raised.
        /// </summary>
        public ObservableCollection<string> StoredSubRecordings
        {
            set
            {
                storedRecordings = value;
                RaisePropertyChanged(nameof(StoredSubRecordings));
            }
            get => storedRecordings;
        }

        public ObservableCollection<string> StoredRecordings
        {
            set
            {
                storedRecordings = value;
                RaisePropertyChanged(nameof(StoredRecordings));
            }
            get => storedRecordings;
        }

        public ObservableCollection<string> AvailableWaveforms
        {
            set
            {
                availableWaveforms = value;
                RaisePropertyChanged(nameof(AvailableWaveforms));
            }
            get => availableWaveforms;
        }

        public Visibility DeleteSnapshotInfoVisibility
        {
            set
            {
                deleteSnapshotInfoVisibility = value;
                RaisePropertyChanged(nameof(DeleteSnapshotInfoVisibility));
            }
            get => deleteSnapshotInfoVisibility;
        }

        /// <summary>
        /// The seven MeSnapshot* values are the multi-edit fields. ShowMultiEditDialog prefills
        /// them and MEditOk writes the same values to every selected snapshot.
        /// </summary>
        public string MeSnapshotTitle
        {
            set
            {
                meSnapshotTitle = value;
                RaisePropertyChanged(nameof(MeSnapshotTitle));
            }
            get => meSnapshotTitle;
        }

        public string MeSnapshotSubTitle
        {
            set
            {
                meSnapshotSubTitle = value;
                RaisePropertyChanged(nameof(MeSnapshotSubTitle));
            }
            get => meSnapshotSubTitle;
        }

        public string MeSnapshotCompanyName
        {
            set
            {
                meSnapshotCompanyName = value;
                RaisePropertyChanged(nameof(MeSnapshotCompanyName));
            }
            get => meSnapshotCompanyName;
        }

        public string MeSnapshotCompanyInfo
        {
            set
            {
                meSnapshotCompanyInfo = value;
                RaisePropertyChanged(nameof(MeSnapshotCompanyInfo));
            }
            get => meSnapshotCompanyInfo;
        }

        public string MeSnapshotContactPerson
        {
            set
            {
                meSnapshotContactPerson = value;
                RaisePropertyChanged(nameof(MeSnapshotContactPerson));
            }
            get => meSnapshotContactPerson;
        }

        public string MeSnapshotContactInfo
        {
            set
            {
                meSnapshotContactInfo = value;
                RaisePropertyChanged(nameof(MeSnapshotContactInfo));
            }
            get => meSnapshotContactInfo;
        }

        public string MeSnapshotTestDevice
        {
            set
            {
                meSnapshotTestDevice = value;
                RaisePropertyChanged(nameof(MeSnapshotTestDevice));
            }
            get => meSnapshotTestDevice;
        }

        /// <summary>
        /// Choosing a device type also resets the setup slot names and the availability of
        /// reference slots 2 and 3 to match that model.
        /// </summary>
        public DeviceTypeHashLegacy DeviceType
        {
            set
            {
                deviceType = value;
                switch (deviceType)
                {
                    // Two-slot model: only the active setup and one stored setup are offered, and
                    // reference slots 2 and 3 are disabled.
                    case DeviceTypeHashLegacy.F190XX2:
                        DeviceTypeStr = "Selmetra190_XX2";
                        SetupLocations = new ObservableCollection<string> {
                            "Active",
                            "Setup1"
                        };
                        Reference2Enabled = false;
                        Reference3Enabled = false;
                        break;
                    // Four-slot models offer three stored setups and enable all four reference
                    // slots.
                    case DeviceTypeHashLegacy.F190XX4:
                        DeviceTypeStr = "Selmetra190_XX4";
                        SetupLocations = new ObservableCollection<string> {
                            "Active",
                            "Setup1",
                            "Setup2",
                            "Setup3"
                        };
                        Reference2Enabled = true;
                        Reference3Enabled = true;
                        break;
                    // Same slots as the plain four-slot model; only DeviceTypeStr differs. A type
                    // with no case here only updates the field, so DeviceTypeStr, the slot list
                    // and the enabled flags keep their previous values. DeviceTypeStr is a plain
                    // auto-property, so its assignment raises no change notification.
                    case DeviceTypeHashLegacy.F190XX4MDA:
                        DeviceTypeStr = "Selmetra190_XX4_MDA";
                        SetupLocations = new ObservableCollection<string> {
                            "Active",
                            "Setup1",
                            "Setup2",
                            "Setup3"
                        };
                        Reference2Enabled = true;
                        Reference3Enabled = true;
                        break;
                }
            }
            get => deviceType;
        }

        /// <summary>
        /// Shared dialog visibility. ShowDialogView sets it Visible before turning on the specific
        /// dialog, and HideAllDialogs sets it Hidden.
        /// </summary>
        public Visibility DialogVisibility
        {
            set
            {
                dialogVisibility = value;
                RaisePropertyChanged(nameof(DialogVisibility));
            }
            get => dialogVisibility;
        }

        public Visibility DemoInfoVisibility
        {
            set
            {
                demoInfoVisibility = value;
                RaisePropertyChanged(nameof(DemoInfoVisibility));
            }
            get => demoInfoVisibility;
        }

        public Visibility SelmetraViewActivationVisibility
        {
            set
            {
                selmetraViewActivationVisibility = value;
                RaisePropertyChanged(nameof(SelmetraViewActivationVisibility));
            }
            get => selmetraViewActivationVisibility;
        }

        public Visibility DbVacuumVisibility
        {
            set
            {
                dBVacuumVisibility = value;
                RaisePropertyChanged(nameof(DbVacuumVisibility));
            }
            get => dBVacuumVisibility;
        }

        /// <summary>
        /// The Reference*Enabled flags are written both by the DeviceType setter and by
        /// UpdateChannelInfo, so whichever runs last decides which checkboxes can be used.
        /// </summary>
        public bool Reference0Enabled
        {
            set
            {
                reference0Enabled = value;
                RaisePropertyChanged(nameof(Reference0Enabled));
            }
            get => reference0Enabled;
        }

        public bool Reference1Enabled
        {
            set
            {
                reference1Enabled = value;
                RaisePropertyChanged(nameof(Reference1Enabled));
            }
            get => reference1Enabled;
        }

        public bool Reference2Enabled
        {
            set
            {
                reference2Enabled = value;
                RaisePropertyChanged(nameof(Reference2Enabled));
            }
            get => reference2Enabled;
        }

        public bool Reference3Enabled
        {
            set
            {
                reference3Enabled = value;
                RaisePropertyChanged(nameof(Reference3Enabled));
            }
            get => reference3Enabled;
        }

        /// <summary>
        /// Besides its own name, this setter raises SaveReferenceOkEnabled, which is derived from
        /// all four checkboxes; the other three Checked setters do the same.
        /// </summary>
        public bool Reference0Checked
        {
            set
            {
                reference0Checked = value;
                RaisePropertyChanged(nameof(Reference0Checked));
                RaisePropertyChanged(nameof(SaveReferenceOkEnabled));
            }
            get => reference0Checked;
        }

        public bool Reference1Checked
        {
            set
            {
                reference1Checked = value;
                RaisePropertyChanged(nameof(Reference1Checked));
                RaisePropertyChanged(nameof(SaveReferenceOkEnabled));
            }
            get => reference1Checked;
        }

        public bool Reference2Checked
        {
            set
            {
                reference2Checked = value;
                RaisePropertyChanged(nameof(Reference2Checked));
                RaisePropertyChanged(nameof(SaveReferenceOkEnabled));
            }
            get => reference2Checked;
        }

        public bool Reference3Checked
        {
            set
            {
                reference3Checked = value;
                RaisePropertyChanged(nameof(Reference3Checked));
                RaisePropertyChanged(nameof(SaveReferenceOkEnabled));
            }
            get => reference3Checked;
        }

        public Visibility SnapshotListVisibility
        {
            set
            {
                snapshotListVisibility = value;
                RaisePropertyChanged(nameof(SnapshotListVisibility));
            }
            get => snapshotListVisibility;
        }

        /// <summary>
        /// MvvmLight's Set raises PropertyChanged only when the value actually changes, whereas the
        /// hand-written setters in this class raise it on every assignment.
        /// </summary>
        public Visibility TrackingConsentVisibility
        {
            set { Set(ref trackingConsentVisibility, value); }
            get => trackingConsentVisibility;
        }

        public Visibility DownloadReplayFilterVisibility
        {
            set { Set(ref downloadReplayFilterVisibility, value); }
            get => downloadReplayFilterVisibility;
        }

        public Visibility RecordingRangesListVisibility
        {
            set
            {
                recordingRangesListVisibility = value;
                RaisePropertyChanged(nameof(RecordingRangesListVisibility));
            }
            get => recordingRangesListVisibility;
        }

        public Visibility ReportsListVisibility
        {
            set
            {
                reportsListVisibility = value;
                RaisePropertyChanged(nameof(ReportsListVisibility));
            }
            get => reportsListVisibility;
        }

        public bool EnableDownloadReportButton
        {
            set
            {
                enableDownloadReportButton = value;
                RaisePropertyChanged(nameof(EnableDownloadReportButton));
            }
            get => enableDownloadReportButton;
        }

        /// <summary>
        /// Writes the same snapshotListVisibility field as SnapshotListVisibility, so showing the
        /// recording list also changes what SnapshotListVisibility returns, though only
        /// FvrListVisibility's change is raised.
        /// </summary>
        public Visibility FvrListVisibility
        {
            set
            {
                snapshotListVisibility = value;
                RaisePropertyChanged(nameof(FvrListVisibility));
            }
            get => snapshotListVisibility;
        }

        /// <summary>
        /// Shares snapshotStartButtonEnabled with SnapshotStartButtonEnabled and raises only its
        /// own name.
        /// </summary>
        public bool RecordingStartButtonEnabled
        {
            set
            {
                snapshotStartButtonEnabled = value;
                RaisePropertyChanged(nameof(RecordingStartButtonEnabled));
            }
            get => snapshotStartButtonEnabled;
        }

        public bool SnapshotStartButtonEnabled
        {
            set
            {
                snapshotStartButtonEnabled = value;
                RaisePropertyChanged(nameof(SnapshotStartButtonEnabled));
            }
            get => snapshotStartButtonEnabled;
        }

        /// <summary>
        /// Showing this dialog also rebuilds the waveform choices. Hiding it, for example through
        /// HideAllDialogs, leaves the list as it was.
        /// </summary>
        public Visibility SaveReferenceVisibility
        {
            set
            {
                saveReferenceVisibility = value;
                RaisePropertyChanged(nameof(SaveReferenceVisibility));
                if (value == Visibility.Visible)
                {
                    AvailableWaveforms.Clear();
                    // Requires at least one selected snapshot, because it reads index 0 of the
                    // home page's selected snapshot models.
                    foreach (var waveform in ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0].Snapshot.Waveforms)
                    {
                        // Waveforms without a trace id or channel are skipped, so they never
                        // appear as a choice.
                        if (waveform != null && waveform.TraceId.HasValue && waveform.Channel.HasValue)
                        {
                            // Check for final waveform
                            if (waveform.TraceId % 10 == 0)
                            {
                                string str = ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("SendWaveform");
                                // The channel number becomes a letter by offset from 'A': channel
                                // 0 gives "A" and channel 2 gives "C". SaveReferenceOk later reads
                                // this last letter back, so the label must keep ending with it.
                                str += " " + ((char)('A' + waveform.Channel)).ToString();
                                AvailableWaveforms.Add(str);
                            }
                        }
                    }
                    // Preselects the first waveform every time the dialog opens.
                    SelectedWaveformIndex = 0;
                }
            }

            get => saveReferenceVisibility;
        }

        /// <summary>
        /// Backs the save setup dialog through saveSetupVisibility.
        /// </summary>
        public Visibility SetupListVisibility
        {
            set
            {
                saveSetupVisibility = value;
                RaisePropertyChanged(nameof(SetupListVisibility));
            }
            get => saveSetupVisibility;
        }

        /// <summary>
        /// Index into SetupLocations as UpdateAvailableMemoryInfo builds it: 0 is the active setup
        /// and i is stored setup i. SaveSetupOk passes this number on unchanged.
        /// </summary>
        public int SelectedSetupLocationIndex
        {
            set
            {
                selectedSetupLocationIndex = value;
                RaisePropertyChanged(nameof(SelectedSetupLocationIndex));
            }

            get => selectedSetupLocationIndex;
        }

        /// <summary>
        /// Chosen range number. DownloadRecordingRangeStart multiplies it by numFilePerPart to get
        /// the first file.
        /// </summary>
        public int SelectedSubRecordingIndex
        {
            set { Set(ref selectedSubRecordingIndex, value); }
            get => selectedSubRecordingIndex;
        }

        /// <summary>
        /// Position in the displayed recording names. Adding 1 gives the matching identifier in
        /// storedRecordingFiles.
        /// </summary>
        public int SelectedRecordingIndex
        {
            set
            {
                selectedRecordingIndex = value;
                RaisePropertyChanged(nameof(SelectedRecordingIndex));
            }
            get => selectedRecordingIndex;
        }

        public int SelectedWaveformIndex
        {
            set
            {
                selectedWaveformIndex = value;
                RaisePropertyChanged(nameof(SelectedWaveformIndex));
            }
            get => selectedWaveformIndex;
        }

        public int SelectedReportNameIndex {
            get  => selectedReportNameIndex;
            set
            {
                selectedReportNameIndex = value;
                RaisePropertyChanged(nameof(SelectedReportNameIndex));
            }
            
        }

        /// <summary>
        /// Text of the chosen waveform label. SaveReferenceOk derives the channel from its last
        /// character.
        /// </summary>
        public string SelectedWaveformValue
        {
            set
            {
                selectedWaveformValue = value;
                RaisePropertyChanged(nameof(SelectedWaveformValue));
            }
            get => selectedWaveformValue;
        }

        public ObservableCollection<string> SetupLocations
        {
            set
            {
                setupLocations = value;
                RaisePropertyChanged(nameof(SetupLocations));
            }

            get => setupLocations;
        }

        public Visibility SimulateVisibility
        {
            set
            {
                simulateVisibility = value;
                RaisePropertyChanged(nameof(SimulateVisibility));
            }
            get => simulateVisibility;
        }

        public Visibility WarningVisibility
        {
            set
            {
                warningVisibility = value;
                RaisePropertyChanged(nameof(WarningVisibility));
            }
            get => warningVisibility;
        }

        /// <summary>
        /// Also raises both tracking consent properties, so the About view re-reads the stored
        /// consent every time it opens or closes.
        /// </summary>
        public Visibility HelpAboutVisibility
        {
            set
            {
                helpAboutVisibility = value;
                RaisePropertyChanged(nameof(HelpAboutVisibility));
                RaisePropertyChanged(nameof(IsTrackingEnabled));
                RaisePropertyChanged(nameof(TrackingConsentAgreed));
            }
            get => helpAboutVisibility;
        }

        public Visibility TroubleshootingVisibility
        {
            set { Set(ref troubleshootingVisibility, value); }
            get => troubleshootingVisibility;
        }

        public Visibility UpgradeVisibility
        {
            set
            {
                upgradeVisibility = value;
                RaisePropertyChanged(nameof(UpgradeVisibility));
            }
            get => upgradeVisibility;
        }

        public Visibility DifferentInstrumentVisibility
        {
            set
            {
                differentInstrumentVisibility = value;
                RaisePropertyChanged(nameof(DifferentInstrumentVisibility));
            }
            get => differentInstrumentVisibility;
        }
        public Visibility LongWaveformWarningVisibility
        {
            set
            {
                longWaveformWarningVisibility = value;
                RaisePropertyChanged(nameof(LongWaveformWarningVisibility));
            }
            get => longWaveformWarningVisibility;
        }
        public Visibility UpdateDatabaseBeforeExitVisibility
        {
            set
            {
                updateDatabaseBeforeExitVisibility = value;
                RaisePropertyChanged(nameof(UpdateDatabaseBeforeExitVisibility));
            }
            get => updateDatabaseBeforeExitVisibility;
        }

        public Visibility MultiEditVisibility
        {
            set
            {
                multiEditVisibility = value;
                RaisePropertyChanged(nameof(MultiEditVisibility));
            }
            get => multiEditVisibility;
        }

        public string DeleteSnapshotContent
        {
            set
            {
                deleteSnapshotContent = value;
                RaisePropertyChanged(nameof(DeleteSnapshotContent));
            }
            get => deleteSnapshotContent;
        }

        public string WarningContent
        {
            set
            {
                warningContent = value;
                RaisePropertyChanged(nameof(WarningContent));
            }
            get => warningContent;
        }

        public string HelpAboutContent
        {
            set
            {
                helpAboutContent = value;
                RaisePropertyChanged(nameof(HelpAboutContent));
            }
            get => helpAboutContent;
        }

        /// <summary>
        /// Replaces the "[link]" placeholder in WarningContent when the upgrade dialog is shown. An
        /// empty value leaves the placeholder in place.
        /// </summary>
        public string WebLink
        {
            set
            {
                webLink = value;
                RaisePropertyChanged(nameof(WebLink));
            }
            get => webLink;
        }

        public bool RecordingPartStartButtonEnabled
        {
            set { Set(ref recordingPartStartButtonEnabled, value); }
            get => recordingPartStartButtonEnabled;
        }

        /// <summary>
        /// Show dialog view
        /// </summary>
        public void ShowDialogView(DialogID dialogId)
        {
            // Does not hide other dialogs first; callers that switch dialogs rely on
            // HideAllDialogs. A DialogID with no case below turns on only DialogVisibility.
            var visible = Visibility.Visible;
            DialogVisibility = visible;
            switch (dialogId)
            {
                case DialogID.DownloadReportQR:
                    {
                        ReportsListVisibility = visible;
                        break;
                    }
                case DialogID.DatabaseVacuum:
                    {
                        DbVacuumVisibility = visible;
                        break;
                    }
                case DialogID.Activation:
                    {
                        SelmetraViewActivationVisibility = visible;
                        break;
                    }
                case DialogID.DemoMode:
                    {
                        DemoInfoVisibility = visible;
                        break;
                    }
                case DialogID.DeleteConfirmation:
                    {
                        // The confirmation text is translated again on every show, so it follows
                        // the current language.
                        DeleteSnapshotContent = ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("DeleteSnapshotInfo");
                        DeleteSnapshotInfoVisibility = visible;
                        break;
                    }
                case DialogID.DownloadSnapshot:
                    {
                        SnapshotListVisibility = visible;
                        break;
                    }
                case DialogID.DownloadReplaySnapshotFilter:
                    {
                        DownloadReplayFilterVisibility = visible;
                        break;
                    }
                case DialogID.DownloadRecording:
                    {
                        FvrListVisibility = visible;
                        break;
                    }
                case DialogID.DownloadRecordingRanges:
                    {
                        RecordingRangesListVisibility = visible;
                        break;
                    }
                case DialogID.Warning:
                    {
                        WarningVisibility = visible;
                        break;
                    }
                case DialogID.SaveReference:
                    {
                        SaveReferenceVisibility = visible;
                        break;
                    }
                case DialogID.SaveSetup:
                    {
                        SetupListVisibility = visible;
                        break;
                    }
                case DialogID.Simulate:
                    {
                        SimulateVisibility = visible;
                        break;
                    }
                case DialogID.About:
                    {
                        // Fills two placeholders. In demo mode a template "Version [version]
                        // [mode]" becomes "Version " followed by AppFullVersion and then "[Demo]",
                        // with the word Demo translated.
                        string str = ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("HelpAboutInfo");
                        str = str.Replace("[version]", Selmetra.TORRAFEN.AppSettings.AppSettings.AppFullVersion);

                        string demoMode = ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate(ViewModelLocator.UserInterfaceControl.DemoMode ? "Demo" : "Active");
                        str = str.Replace("[mode]", "[" + demoMode + "]");
                        HelpAboutContent = str;
                        HelpAboutVisibility = visible;
                        // Re-enables the OK button each time About opens, in case it was left off.
                        HelpAboutOkCommandEnabled = true;
                        break;
                    }
                case DialogID.TrackingConsent:
                    {
                        TrackingConsentVisibility = visible;
                        break;
                    }
                case DialogID.Troubleshooting:
                    {
                        TroubleshootingVisibility = visible;
                        // Refreshes the troubleshooting data on every show instead of keeping what
                        // it held the last time.
                        TroubleshootingViewModel.Refresh();
                        break;
                    }
                case DialogID.UpgradeVersion:
                    {
                        UpgradeVisibility = visible;
                        // The substitution edits WarningContent in place, so the caller must set
                        // the text with the "[link]" placeholder beforehand, usually through the
                        // overload that takes warningText. Once replaced, showing the dialog again
                        // finds no placeholder.
                        if (WebLink != "")
                        {
                            string tmp = WarningContent;
                            tmp = tmp.Replace("[link]", WebLink);
                            WarningContent = tmp;
                        };
                        break;
                    }
                case DialogID.DifferentInstrument:
                    {
                        DifferentInstrumentVisibility = visible;
                        break;
                    }
                case DialogID.LongWaveform:
                    {
                        LongWaveformWarningVisibility = visible;
                        break;
                    }
                case DialogID.UpdateDatabaseBeforeExit:
                    {
                        UpdateDatabaseBeforeExitVisibility = visible;
                        break;
                    }
                case DialogID.MultiEdit:
                    {
                        MultiEditVisibility = visible;
                        break;
                    }
            }
        }

        /// <summary>
        /// A null or empty warningText keeps the previous WarningContent. With translate left at
        /// true, warningText is treated as a translation key; pass false for text that is already
        /// final.
        /// </summary>
        public void ShowDialogView(DialogID dialogId, string warningText, bool translate = true)
        {
            if (!string.IsNullOrEmpty(warningText))
            {
                WarningContent = translate
                    ? ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate(warningText)
                    : warningText;
            }

            ShowDialogView(dialogId);
        }

        public void ShowDeleteUnsavedSnapshotsBeforeExit()
        {
            // Shows the wait dialog first and then starts deleting unsaved snapshots.
            // DeleteUnsavedSnapshotsBeforeExitDone closes the dialog when that work reports back.
            ShowDialogView(DialogID.UpdateDatabaseBeforeExit, translate: true, warningText: "UpdateDatabaseBeforeExit");
            ViewModelLocator.UserInterfaceControl.DeleteUnsavedSnapshotsAndExit();
        }

        public void DeleteUnsavedSnapshotsBeforeExitDone()
        {
            HideAllDialogs();
        }

        /// <summary>
        /// Paired with StopDatabaseVaccuum, which closes the vacuum dialog by hiding all dialogs.
        /// </summary>
        public void StartDatabaseVaccuum()
        {
            ShowDialogView(DialogID.DatabaseVacuum);
        }

        public void StopDatabaseVaccuum()
        {
            HideAllDialogs();
        }

        public void ShowMultiEditDialog()
        {
            // The snapshot list is built from the home page's current selection, and only its
            // first entry prefills the dialog.
            List<Snapshot> snapshotList = ViewModelLocator.DataStorage.CreateSnapshotList(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs);
            this.firstSelectedSnapshot = (snapshotList.Count > 0) ? snapshotList[0] : null;

            ShowDialogView(DialogID.MultiEdit);
            // Dispatcher.Invoke runs the block synchronously on the UI thread, so the bound fields
            // are filled before this method returns. Errors inside go to HandleError instead of
            // propagating.
            if (System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // With no selection the fields get fixed defaults instead of snapshot
                            // values.
                            if (this.firstSelectedSnapshot == null)
                            {
                                MeSnapshotTitle = "a";
                                MeSnapshotSubTitle = "b";
                                MeSnapshotCompanyName = "";
                                MeSnapshotCompanyInfo = "";
                                MeSnapshotContactPerson = "";
                                MeSnapshotContactInfo = "";
                                MeSnapshotTestDevice = "";
                            }
                            else
                            {
                                MeSnapshotTitle = this.firstSelectedSnapshot.Title;
                                MeSnapshotSubTitle = this.firstSelectedSnapshot.SubTitle;
                                MeSnapshotCompanyName = firstSelectedSnapshot.CompanyName;
                                MeSnapshotCompanyInfo = this.firstSelectedSnapshot.CompanyInfo;
                                MeSnapshotContactPerson = firstSelectedSnapshot.ContactPerson;
                                MeSnapshotContactInfo = this.firstSelectedSnapshot.ContactInfo;
                                MeSnapshotTestDevice = this.firstSelectedSnapshot.TestDevice;
                            }
                        }
                        catch (Exception ex)
                        {
                            ViewModelLocator.UserInterfaceControl.HandleError("Update Edit boxes in MultiEdit failed , an exception was caught", ex);
                        }
                    }
                );
            }
        }

        public void ShowRecordingRangeList(List<string> recordingRangesList, int nFilePerPart, int nIndexesPerFile)
        {
            // Needs the source entry plus at least two ranges. A null list or one with fewer than
            // 3 entries is ignored, and no dialog is shown.
            if (recordingRangesList == null || recordingRangesList.Count < 3)
            {
                return;
            }

            // These three values are kept for DownloadRecordingRangeStart, which runs later when
            // the user presses start.
            storedRecordingRangesList = recordingRangesList;
            numFilePerPart = nFilePerPart;
            numIndexesPerFile = nIndexesPerFile;

            ShowDialogView(DialogID.DownloadRecordingRanges);
            if (System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Update UI elements with recording ranges.
                                // starts at index 1 since 0 just holds directory information 
                                StoredSubRecordings.Clear();
                                for (int i = 1; i < storedRecordingRangesList.Count; i++)
                                {
                                    StoredSubRecordings.Add(storedRecordingRangesList[i]);
                                }

                                // The start button is enabled only once the list holds real
                                // ranges.
                                RecordingPartStartButtonEnabled = true;
                                if (StoredSubRecordings.Count == 0)
                                {
                                    RecordingPartStartButtonEnabled = false;
                                    StoredSubRecordings.Add(ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("NoRecordingAvailable"));
                                }
                                // Preselects the first range so a start without any user choice
                                // uses range 0.
                                SelectedSubRecordingIndex = 0;
                            }
                            catch (Exception ex)
                            {
                                ViewModelLocator.UserInterfaceControl.HandleError("Unable to update recording ranges info, an exception was caught", ex);
                            }
                        }
                );
            }
        }

        public void ShowRecordingList(List<string> recordingList)
        {
            if (recordingList == null)
            {
                return;
            }

            var file = recordingList[0];
            if (file?.Contains("ftp://") == true) //FTP
            {
                storedRecordingFiles = recordingList;
                ShowDialogView(DialogID.DownloadRecording);
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Update UI elements with recordings.
                                // starts at index 0 which contains file list header information
                                StoredRecordings.Clear();
                                // Skips the header and the identifier half and shows only the
                                // display names. With 7 entries, i starts at 1 + 6 / 2 = 4, so
                                // entries 4, 5 and 6 are shown while 1 to 3 stay as identifiers.
                                for (int i = 1 + (storedRecordingFiles.Count - 1) / 2; i < storedRecordingFiles.Count; i++)
                                {
                                    StoredRecordings.Add(storedRecordingFiles[i]);
                                }

                                RecordingStartButtonEnabled = true;
                                // With only the header present nothing is added, so a translated
                                // "no recording" line is shown and the start button is turned off.
                                if (StoredRecordings.Count == 0)
                                {
                                    RecordingStartButtonEnabled = false;
                                    StoredRecordings.Add(ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("NoRecordingAvailable"));
                                }
                                SelectedRecordingIndex = 0;
                            }
                            catch (Exception ex)
                            {
                                ViewModelLocator.UserInterfaceControl.HandleError("Unable to update recordings info, an exception was caught", ex);
                            }
                        }
                );
            }
        }

        public void ShowReportsList(QrReport[] reports)
        {
            try
            {
                // Runs the whole update on the UI thread, because it changes bound collections and
                // opens the dialog.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Keeps the array so DownloadReport can map the chosen name back to its
                    // report.
                    this.reports = reports;
                    ReportNames.Clear();
                    if (reports.Any())
                    {
                        EnableDownloadReportButton = true;
                        ReportNames.AddRange(reports.Select(b => b.Name));
                    }
                    else
                    {
                        // An empty array still opens the dialog, showing a translated placeholder
                        // with the download button disabled.
                        EnableDownloadReportButton = false;
                        ReportNames.Add(ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl
                            .Translate("NoReportsAvailable"));
                    }

                    // Preselects the first entry, which is either the first report or the
                    // placeholder.
                    SelectedReportNameIndex = 0;

                    ShowDialogView(DialogID.DownloadReportQR);
                });
            }
            catch(Exception ex)
            {
                // Failures are only logged as warnings; the user sees no dialog in that case.
                log.Warning(ex, "ShowReportsList");
            }
        }

        public void UpdateUsedMemoryInfo(SelmetraSetupStoreInfo memInfo)
        {
            if (System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Hands the memory info to the snapshot selection view model
                                // before the dialog becomes visible. When no dispatcher exists,
                                // nothing is shown.
                                SelectStoredSnapshotViewModel.Set(memInfo);
                                ShowDialogView(DialogID.DownloadSnapshot);
                            }
                            catch (Exception ex)
                            {
                                ViewModelLocator.UserInterfaceControl.HandleError("Unable to update used memory info, an exception was caught", ex);
                            }
                        }
                );
            }
        }

        public void UpdateAvailableMemoryInfo(SelmetraSetupStoreInfo setupInfo)
        {
            // A null setupInfo shows nothing.
            if (setupInfo != null)
            {
                // Opens the dialog first; the synchronous Invoke that follows fills the slot list
                // right after.
                ShowDialogView(DialogID.SaveSetup);
                if (System.Windows.Application.Current.Dispatcher != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    SetupLocations.Clear();
                                    SetupLocations.Add("Active setup");
                                    // Slot numbers run from 1 to SetupsTotal, so the list index
                                    // equals the setup number. With SetupsTotal 3 and only setup 2
                                    // stored with timestamps on, the list is "Active setup",
                                    // "Setup 1: ", "Setup 2: " plus description and timestamp, and
                                    // "Setup 3: ".
                                    for (int i = 1; i <= setupInfo.SetupsTotal; i++)
                                    {
                                        // retrieve setup item from dictionary
                                        string description = string.Empty;
                                        if (setupInfo.StoredSetups.ContainsKey(i))
                                        {
                                            var theSetup = setupInfo.StoredSetups[i];

                                            description = string.Empty;
                                            // The description and timestamp are shown only when
                                            // ShowTimestampsInCombo is set; otherwise even a
                                            // stored setup shows an empty description.
                                            if (setupInfo.ShowTimestampsInCombo)
                                            {
                                                description += $"{theSetup.Description}  {theSetup.TimeStamp}";
                                            }
                                        }

                                        SetupLocations.Add("Setup " + i.ToString() + ": " + description);
                                    }
                                    SelectedSetupLocationIndex = 0;
                                }
                                catch (Exception ex)
                                {
                                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to update available memory info, an exception was caught", ex);
                                }
                            }
                    );
                }
            }
        }

        public void UpdateChannelInfo(SelmetraChannelInfo channelInfo)
        {
            ChannelInfo = channelInfo;
            Reference0Enabled = channelInfo.ChannelAEnabled;
            Reference1Enabled = channelInfo.ChannelBEnabled;
            Reference2Enabled = channelInfo.ChannelCEnabled;
            Reference3Enabled = channelInfo.ChannelDEnabled;
            // The &= keeps a check only if its channel is still enabled. A checked box for a
            // channel that is now off becomes false, and an unchecked box stays unchecked.
            Reference0Checked &= channelInfo.ChannelAEnabled;
            Reference1Checked &= channelInfo.ChannelBEnabled;
            Reference2Checked &= channelInfo.ChannelCEnabled;
            Reference3Checked &= channelInfo.ChannelDEnabled;
            if (System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                // Showing SaveReference goes through SaveReferenceVisibility's
                                // setter, which rebuilds the waveform list from the first selected
                                // snapshot.
                                ShowDialogView(DialogID.SaveReference);
                            }
                            catch (Exception ex)
                            {
                                ViewModelLocator.UserInterfaceControl.HandleError("Unable to update channel info, an exception was caught", ex);
                            }
                        }
                );
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        #region private_methods
        #region hide_all_dialogs
        /// <summary>
        /// Sets each dialog flag this class holds to Hidden, including the shared DialogVisibility.
        /// Contents, lists and selections are kept, so a dialog reopened without new data shows
        /// what it held before. The awaited dialog methods call this in finally, so it also closes
        /// any other dialog that was open.
        /// </summary>
        public void HideAllDialogs()
        {
            UpgradeVisibility = Visibility.Hidden;
            DeleteSnapshotInfoVisibility = Visibility.Hidden;
            DemoInfoVisibility = Visibility.Hidden;
            SelmetraViewActivationVisibility = Visibility.Hidden;
            SnapshotListVisibility = Visibility.Hidden;
            TrackingConsentVisibility = Visibility.Hidden;
            DownloadReplayFilterVisibility = Visibility.Hidden;
            FvrListVisibility = Visibility.Hidden;
            RecordingRangesListVisibility = Visibility.Hidden;
            SaveReferenceVisibility = Visibility.Hidden;
            SetupListVisibility = Visibility.Hidden;
            SimulateVisibility = Visibility.Hidden;
            WarningVisibility = Visibility.Hidden;
            HelpAboutVisibility = Visibility.Hidden;
            TroubleshootingVisibility = Visibility.Hidden;
            DialogVisibility = Visibility.Hidden;
            DifferentInstrumentVisibility = Visibility.Hidden;
            LongWaveformWarningVisibility = Visibility.Hidden;
            UpdateDatabaseBeforeExitVisibility = Visibility.Hidden;
            DbVacuumVisibility = Visibility.Hidden;
            ReportsListVisibility = Visibility.Hidden;
            MultiEditVisibility = Visibility.Hidden;
        }
        #endregion

        #region demo
        /// <summary>
        /// Swaps the activation dialog for the demo notice while DialogVisibility stays Visible.
        /// </summary>
        private void Demo()
        {
            SelmetraViewActivationVisibility = Visibility.Hidden;
            DemoInfoVisibility = Visibility.Visible;
            // From here on, the About dialog's mode placeholder reads as Demo.
            ViewModelLocator.UserInterfaceControl.DemoMode = true;
        }

        private void DemoOk()
        {
            HideAllDialogs();
        }
        #endregion

        #region upgrade
        private void OnUpgradeVerionOk()
        {

        }
        #endregion

        #region delete
        private void DeleteOk()
        {
            // Deletes the current selection, then reloads the snapshot list and reapplies the
            // filter, so the home page no longer shows the removed entries when the dialog closes.
            List<Snapshot> snapshotList = ViewModelLocator.DataStorage.CreateSnapshotList(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs);
            ViewModelLocator.DataStorage.DeleteSnapshots(snapshotList);
            ViewModelLocator.HomePageStatic.Snapshots.ReloadSnapshots();
            ViewModelLocator.HomePageStatic.UpdateNewFilter();
            HideAllDialogs();
        }

        private void DeleteCancel()
        {
            HideAllDialogs();
        }
        #endregion

        #region multi edit
        private void MEditOk()
        {
            // Uses the selection at the time OK is pressed, and every snapshot in it receives the
            // same seven values from the edit fields.
            List<Snapshot> snapshotList = ViewModelLocator.DataStorage.CreateSnapshotList(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs);
            ViewModelLocator.DataStorage.ApplyExtraInfo(snapshotList,
            MeSnapshotTitle,
            MeSnapshotSubTitle,
            MeSnapshotCompanyName,
            MeSnapshotCompanyInfo,
            MeSnapshotContactPerson,
            MeSnapshotContactInfo,
            MeSnapshotTestDevice);
            HideAllDialogs();
        }

        private void MEditCancel()
        {
            HideAllDialogs();
        }
        #endregion

        #region download_snapshot
        /// <summary>
        /// Builds a new command on every read. Cancelling sets the menu's DeviceReady and
        /// MenuEnabled back to true before closing the dialogs.
        /// </summary>
        public RelayCommand DownloadSnapshotCancelCommand => new RelayCommand(() =>
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            HideAllDialogs();
        }, false);

        public RelayCommand DownloadSnapshotStartCommand => new RelayCommand(() =>
        {
            var downloadFileIDs = new List<int>();
            var setupLocations = new List<string>();
            // Collects the key and setup location of each snapshot ticked in the stored snapshot
            // list, keeping the two lists in the same order.
            foreach (var j in SelectStoredSnapshotViewModel.Snapshots.Where(b => b.IsSelected))
            {
                downloadFileIDs.Add(j.Key);
                // Drops the storage prefixes, so "/internal/Setup1" becomes "Setup1".
                setupLocations.Add(j.Setup.Description.Replace("/internal/", string.Empty).Replace("/external/", string.Empty));
            }

            ViewModelLocator.UserInterfaceControl.DownloadStoredSnapshots(downloadFileIDs, setupLocations);
            HideAllDialogs();
        }, false);
        #endregion

        #region download_recording_ranges
        /// <summary>
        /// Like the other download cancels, it sets the menu's DeviceReady and MenuEnabled back to
        /// true.
        /// </summary>
        private void DownloadRecordingRangeCancel()
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            HideAllDialogs();
        }
        #endregion

        #region download_recording
        private void DownloadRecordingCancel()
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            HideAllDialogs();
        }

        public async Task<DownloadReplaySnapshotFilter> CreateDownloadReplaySnapshotFilter(int replayCount, bool inputAEnabled, bool inputBEnabled, bool inputCEnabled, bool inputDEnabled)
        {
            try
            {
                // Shows the filter dialog before awaiting, so the user can answer while GetFilter
                // waits.
                ShowDialogView(DialogID.DownloadReplaySnapshotFilter);
                // Task.Run moves the wait for the user's answer onto a worker task instead of the
                // caller's thread.
                return await Task.Run(async () => await DownloadReplayFilterViewModel.GetFilter(replayCount, inputAEnabled, inputBEnabled, inputCEnabled, inputDEnabled));
            }
            finally
            {
                // The dialogs close whether the filter was produced, cancelled or failed.
                HideAllDialogs();
            }
        }
        private void DownloadRecordingRangeStart()
        {
            // A negative index opens nothing, but the dialogs still close below.
            if (SelectedSubRecordingIndex >= 0)
            {
                List<string> recordingIdFilename = new List<string>();
                if (storedRecordingRangesList[0].ToLower().Contains("ftp://"))
                {
                    // FTP download
                    var fileList = storedRecordingRangesList[0].Split(';');
                    // The last ';'-separated part is the path of the recording to fetch, while
                    // parts 0 to 2 are passed on as connection values.
                    var ftpFileDir = fileList[fileList.Length - 1];    // Recoding file to download 
                    var tmpHash = ftpFileDir.Split('/');
                    // Uses the second-to-last path segment as the local name, so "x/abc/file"
                    // gives "abc". A path without '/' is used whole.
                    var folderName = (tmpHash.Length > 1) ? tmpHash[tmpHash.Length - 2] : ftpFileDir;   // hash folder as filenam   
                    recordingIdFilename.Add(ftpFileDir + ";" + folderName);

                    // The range becomes a file offset and count: range 2 with 10 files per part
                    // starts at file 20 and fetches 10 files.
                    ViewModelLocator.UserInterfaceControl.OpenFromFtpRange(recordingIdFilename, fileList[0], fileList[1], fileList[2], SelectedSubRecordingIndex * numFilePerPart, numFilePerPart);
                }
                else
                {
                    // USB download
                    recordingIdFilename.Add(storedRecordingRangesList[0]);
                    // Same offset and count as the server route, plus numIndexesPerFile, with the
                    // source entry passed unchanged.
                    ViewModelLocator.UserInterfaceControl.OpenRangeFromFile(recordingIdFilename, SelectedSubRecordingIndex * numFilePerPart, numFilePerPart, numIndexesPerFile);
                }
            }

            HideAllDialogs();
        }

        private void DownloadRecordingStart()
        {
            if (SelectedRecordingIndex >= 0)
            {
                var file = storedRecordingFiles[0];
                if (file?.Contains("ftp://") == true) //FTP
                {
                    // Get all the required parts for the FTP download
                    var fileList = file.Split(';');
                    // Only a five-part header starts a download, using parts 0, 3 and 4. Any other
                    // count just closes the dialogs.
                    if (fileList.Length == 5)
                    {
                        // A display name of the form "x/y" gives the folder name "y". Any other
                        // shape is used whole.
                        var tmpHash = StoredRecordings[SelectedRecordingIndex].Split('/');
                        var folderName = (tmpHash.Length == 2) ? tmpHash[1] : StoredRecordings[SelectedRecordingIndex];
                        // Get the selected recording file name
                        List<string> newRecordingIds = new List<string>
                        {
                            storedRecordingFiles[SelectedRecordingIndex + 1] + ";" + folderName
                        };

                        ViewModelLocator.UserInterfaceControl.OpenFromFtp(newRecordingIds, fileList[0], fileList[3], fileList[4]);
                    }
                }
            }

            HideAllDialogs();
        }
        #endregion

        #region download_report
        /// <summary>
        /// A negative index does nothing and leaves the dialog open.
        /// </summary>
        private void DownloadReport()
        {
            if (SelectedReportNameIndex >= 0)
            {
                try
                {
                    var reportName = ReportNames[SelectedReportNameIndex];
                    // Single throws when no report or more than one report has this name, for
                    // example when the placeholder line is selected. The catch below then takes
                    // the cancel path.
                    var report = reports.Single(b => b.Name == reportName);
                    ViewModelLocator.UserInterfaceControl.DownloadReport(report);
                    // On success the dialogs close here; on failure CancelDownloadReport closes
                    // them and restores the menu.
                    HideAllDialogs();
                }
                catch(Exception ex)
                {
                    log.Warning(ex, "DownloadReport");
                    CancelDownloadReport();
                }
            }
        }

        /// <summary>
        /// Sets DeviceReady and MenuEnabled back to true, then closes every dialog.
        /// </summary>
        private void CancelDownloadReport()
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            HideAllDialogs();
        }
        #endregion

        #region warning
        private void WarningOk()
        {
            HideAllDialogs();
        }
        #endregion

        #region save_reference
        private void SaveReferenceOk()
        {
            string str = SelectedWaveformValue;
            // Turns the label's last letter back into a channel number by subtracting 'A', so a
            // label ending in "C" gives 2, which selects WaveformCFinal.
            var channelKey = Convert.ToChar(str.Substring(str.Length - 1, 1)) - 'A';
            SelmetraWaveformID finalWaveformId = SelmetraWaveformID.Unknown;
            switch (channelKey)
            {
                case 0:
                    {
                        {
                            finalWaveformId = SelmetraWaveformID.WaveformAFinal;
                            break;
                        }
                    }
                case 1:
                    {
                        finalWaveformId = SelmetraWaveformID.WaveformBFinal;
                        break;
                    }
                case 2:
                    {
                        finalWaveformId = SelmetraWaveformID.WaveformCFinal;
                        break;
                    }
                case 3:
                    {
                        finalWaveformId = SelmetraWaveformID.WaveformDFinal;
                        break;
                    }
                default:
                    {
                        // For a letter outside A to D the error is logged, finalWaveformId stays
                        // Unknown, and the save below still runs if any slot is checked.
                        log.Error(String.Format("invalid channel {0}", channelKey));
                        break;
                    }
            }
            // Checkbox k maps to reference slot k+1: Reference0Checked adds Reference1 and
            // Reference3Checked adds Reference4.
            var references = new List<SelmetraWaveformID>();
            if (Reference0Checked)
            {
                references.Add(SelmetraWaveformID.Reference1);
            }

            if (Reference1Checked)
            {
                references.Add(SelmetraWaveformID.Reference2);
            }

            if (Reference2Checked)
            {
                references.Add(SelmetraWaveformID.Reference3);
            }

            if (Reference3Checked)
            {
                references.Add(SelmetraWaveformID.Reference4);
            }

            // With no slot checked nothing is sent and the dialog stays open.
            if (references.Count > 0)
            {
                // Uses the first selected snapshot as the source of the waveform.
                ViewModelLocator.UserInterfaceControl.SaveReferenceToDevice(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs[0], finalWaveformId, references.ToArray());
                HideAllDialogs();
            }
        }

        private void SaveReferenceCancel()
        {
            HideAllDialogs();
        }
        #endregion

        #region save_setup
        /// <summary>
        /// Closes the dialogs and sets only DeviceReady back to true.
        /// </summary>
        private void SaveSetupCancel()
        {
            HideAllDialogs();
            ViewModelLocator.MenuStatic.DeviceReady = true;
        }

        private void SaveSetupOk()
        {
            List<Snapshot> snapshotList = ViewModelLocator.DataStorage.CreateSnapshotList(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs);
            if (snapshotList != null && snapshotList.Count > 0)
            {
                var setupID = snapshotList[0].SnapshotId;
                // Sends the first selected snapshot to the chosen slot, where index 0 is the
                // active setup and i is stored setup i.
                ViewModelLocator.UserInterfaceControl.SaveSetupToDevice(setupID, selectedSetupLocationIndex);
            }
            else
            {
                // When nothing is selected no save starts, so the device is marked ready again
                // here.
                ViewModelLocator.MenuStatic.DeviceReady = true;
            }
            HideAllDialogs();
        }
        #endregion

        #region simulate
        private void SimulateNo()
        {
            // Declining turns off simulation only on UserInterfaceControl and leaves the menu's
            // flag untouched.
            ViewModelLocator.UserInterfaceControl.SimulateData = false;
            HideAllDialogs();
        }

        private void SimulateYes()
        {
            // Accepting sets the flag on both UserInterfaceControl and the menu.
            ViewModelLocator.UserInterfaceControl.SimulateData = true;
            ViewModelLocator.MenuStatic.SimulateData = true;
            HideAllDialogs();
        }
        #endregion
        #endregion
        /// <summary>
        /// Built once in the constructor with callbacks into the download snapshot commands.
        /// </summary>
        public SelectStoredSnapshotViewModel SelectStoredSnapshotViewModel { get; }

        /// <summary>
        /// Render and activate the tracking consent dialog.
        /// </summary>
        /// <remarks>
        /// Intended to be called by <see cref="UserInterfaceControl"/>.
        /// </remarks>
        public async Task<Tracking.TrackingConsent> GetTrackingConsent()
        {
            try
            {
                ShowDialogView(DialogID.TrackingConsent);
                // Same pattern as the filter dialog: show first, await the consent on a worker
                // task, and always close the dialogs in finally.
                return await Task.Run(async () => await TrackingConsentViewModel.GetConsent());
            }
            finally
            {
                HideAllDialogs();
            }
        }

        /// <summary>
        /// Render and activate the SelmetraView activation dialog.
        /// </summary>
        /// <remarks>
        /// Intended to be called by <see cref="UserInterfaceControl"/>.
        /// </remarks>
        public async Task<bool> Activate()
        {
            try
            {
                ShowDialogView(DialogID.Activation);
                // Returns the activation view model's result and closes all dialogs whether
                // activation succeeded, failed or threw.
                return await Task.Run(async () => await ActivationViewModel.Activate());
            }
            finally
            {
                HideAllDialogs();
            }
        }

        private void OnProgressBarCancel(object recipient, ProgressBarCancelButtonPressedMsg message)
        {
            // Cancels whatever share run currently holds the token. A cancel that arrives between
            // runs is followed by the Reset at the start of the next run.
            progressBarCancel.Cancel();
        }

        #region trouble shooting and change consent

        /// <summary>
        /// Implementation of the ViewModel ShareLogFilesCommand
        /// </summary>
        public RelayCommand ShareLogFilesCommand => new RelayCommand(ShareLogFilesAsync);


        /// <summary>
        /// Determination of whether tracking has been enabled.
        /// </summary>
        public bool IsTrackingEnabled => Registry.TrackingConsent == Tracking.TrackingConsent.Yes;


        /// <summary>
        /// Implementation of the ViewModel DisableTrackingCommand
        /// </summary>
        public RelayCommand DisableTrackingCommand => new RelayCommand(async () =>
        {
            // Order matters: the tracker is told to opt out first, then the stored consent becomes
            // No, then the registered consent consumer is informed.
            await Tracker.OnOptOut();
            Registry.TrackingConsent = Tracking.TrackingConsent.No;
            await SimpleIoc.Default.GetInstance<Tracking.ITrackingConsentConsumer>().ChangeConsent(Tracking.TrackingConsent.No);
            // Raises both consent properties so the About view updates at once without being
            // reopened.
            RaisePropertyChanged(nameof(IsTrackingEnabled));
            RaisePropertyChanged(nameof(TrackingConsentAgreed));
        });

        /// <summary>
        /// Share log files label.
        /// </summary>
        public string ShareLogFilesLabel => Translate("ShareLogFiles");

        /// <summary>
        /// Perform share for log file operation.
        /// </summary>
        public async void ShareLogFilesAsync()
        {
            // Declared async void for use as a command handler. Each exception is caught inside,
            // so none escapes to the caller.
            try
            {
                // Keeps the About OK button off while sharing runs; the finally block turns it
                // back on.
                HelpAboutOkCommandEnabled = false;
                progressBarCancel.Reset();
                // The progress monitor is disposed when the share finishes or throws, because it
                // is held in a using block.
                using (var progress = ProgressMonitor.Start(new ProgressBarSetter(ViewModelLocator.UserInterfaceControl.ControlCenter.EventControl, 5000)))
                {
                    await ShareLogFiles.Run(progress.AddSegment(), progressBarCancel.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // Intentionally left empty
            }
            catch (Exception ex)
            {
                // ex.Message goes through Translate, because the overload's translate flag
                // defaults to true.
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, ex.Message);
            }
            finally
            {
                HelpAboutOkCommandEnabled = true;
                // Resets the cancel source again after the run, so a cancel pressed during this
                // run does not carry over.
                progressBarCancel.Reset();
            }
        }

        /// <summary>
        /// Determination of whether tracking has been agreed.
        /// </summary>
        public bool TrackingConsentAgreed => Registry.TrackingConsent == Tracking.TrackingConsent.Yes;

        /// <summary>
        /// Each label is translated again on every read, so it follows the current language.
        /// </summary>
        public string TrackingConsentOptOutTitle => Translate("TrackingConsentOptOutTitle");
        public string TrackingConsentOptOutDescription => Translate("TrackingConsentOptOutDescription");
        public string TrackingConsentOptOut => Translate("TrackingConsentOptOut");

        public string FlukesPrivacyPolicy => Translate("FlukesPrivacyPolicy");

        /// <summary>
        /// Process.Start receives the translated privacy policy address, so each language can point
        /// to its own page.
        /// </summary>
        public RelayCommand FlukesPrivacyPolicyCommand => new RelayCommand(() =>
            System.Diagnostics.Process.Start(Translate("FlukesPrivacyPolicyUrl")));

        public string HelpAboutTrademarks => Translate("HelpAboutTrademarks");

        #endregion
    }
}
