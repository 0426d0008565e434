/*
 * Drives the dialog layer of the user interface. Each dialog is a panel whose Visibility property
 * the view binds to. ShowDialogView shows a panel inside one shared DialogVisibility container,
 * and HideAllDialogs resets all panels together. Callers push device or database data in through
 * the public Show and Update methods, which keep it in private fields, fill bound lists on the UI
 * dispatcher and then show the matching panel. The commands created in the constructor read the
 * user's selection back, map the selected row to the stored data (setup ids, recording files,
 * report objects, reference channels) and pass the result to ViewModelLocator.UserInterfaceControl
 * or DataStorage before hiding everything, so the fill call must come before its start command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32; // for the registry operation
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.CommonTypes.Exception;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.UserInterface.Controls;
using Selmetra.TORRAFEN.SubsystemControl.Classes;

using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// View model behind the dialog views; ViewModelBase from MvvmLight supplies
    /// RaisePropertyChanged and Cleanup.
    /// </summary>
    public class DialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Per-user registry key read only by the HelpAbout case, which appends its CodeRevision
        /// value to the file version.
        /// </summary>
        private const string CodeRevisionRegistryKey = @"HKEY_CURRENT_USER\SOFTWARE\Selmetra\SelmetraView2\";
        
        /// <summary>
        /// Static logger shared by all instances; it records warnings from report parsing and
        /// report download.
        /// </summary>
        private static ILogger log = Logger.GetLogger(2);

        /// <summary>
        /// Colour names for the delete and help-about texts; the constructor overwrites both from
        /// the current theme.
        /// </summary>
        private string deleteSnapshotForeground = "White";
        private string helpAboutForeground = "White";

        /// <summary>
        /// Wires each command to its private handler, then picks text colours: when ThemeSelected
        /// equals "ExpressionDark" both foregrounds become "White", otherwise "Black". The theme is
        /// read once here, so a later theme change does not update these two properties.
        /// </summary>
        public DialogViewModel()
        {
            UpdateVersionOkCommand = new RelayCommand(OnUpgradeVerionOk);
            ActivationCommand = new RelayCommand(Activate);
            DeleteCancelCommand = new RelayCommand(DeleteCancel);
            DeleteOKCommand = new RelayCommand(DeleteOK);
            DemoCommand = new RelayCommand(Demo);
            DemoOKCommand = new RelayCommand(DemoOK);
            DownloadSnapshotCancelCommand = new RelayCommand(DownloadSnapshotCancel);
            DownloadSnapshotStartCommand = new RelayCommand(DownloadSnapshotStart);
            DownloadRecodingCancelCommand = new RelayCommand(DownloadRecordingCancel);
            DownloadRecordingStartCommand = new RelayCommand(DownloadRecordingStart);
            DownloadRecordingPartStartCommand = new RelayCommand(DownloadRecordingRangeStart);
            DownloadRecodingPartCancelCommand = new RelayCommand(DownloadRecordingRangeCancel);
            DownloadReportCommand = new RelayCommand(DownloadReport);
            CancelDownloadReportCommand = new RelayCommand(CancelDownloadReport);
            HelpCommand = new RelayCommand(Help);
            SaveReferenceCancelCommand = new RelayCommand(SaveReferenceCancel);
            SaveReferenceOKCommand = new RelayCommand(SaveReferenceOK);
            SaveSetupCancelCommand = new RelayCommand(SaveSetupCancel);
            SaveSetupOKCommand = new RelayCommand(SaveSetupOK);
            SimulateYesCommand = new RelayCommand(SimulateYes);
            SimulateNoCommand = new RelayCommand(SimulateNo);
            WarningOKCommand = new RelayCommand(WarningOK);
            HelpAboutOKCommand = new RelayCommand(HelpAboutOK);
            MEditOKCommand = new RelayCommand(MEditOK);
            MEditCancelCommand = new RelayCommand(MEditCancel);

            // Dynamic color
            bool IsInDarkMode = (ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ThemeSelected == "ExpressionDark") ? true : false;
            DeleteSnapshotForeground = (IsInDarkMode) ? "White" : "Black";
            HelpAboutForeground = (IsInDarkMode) ? "White" : "Black";
        }

        public RelayCommand UpdateVersionOkCommand
        {
            get;
            private set;
        }

        public RelayCommand ActivationCommand
        {
            get;
            private set;
        }

        public RelayCommand DeleteCancelCommand
        {
            get;
            private set;
        }

        public RelayCommand DeleteOKCommand
        {
            get;
            private set;
        }

        public RelayCommand DemoCommand
        {
            get;
            private set;
        }

        public RelayCommand DemoOKCommand
        {
            get;
            private set;
        }

        public RelayCommand DownloadSnapshotStartCommand
        {
            get;
            private set;
        }

        public RelayCommand DownloadSnapshotCancelCommand
        {
            get;
            private set;
        }

        public RelayCommand DownloadRecordingStartCommand
        {
            get;
            private set;
        }

        public RelayCommand DownloadRecodingCancelCommand
        {
            get;
            private set;
        }

        public RelayCommand DownloadRecordingPartStartCommand
        {
            get;
            private set;
        }

        public RelayCommand DownloadRecodingPartCancelCommand
        {
            get;
            private set;
        }

        public RelayCommand HelpCommand
        {
            get;
            private set;
        }

        public RelayCommand SaveReferenceOKCommand
        {
            get;
            private set;
        }

        public RelayCommand SaveReferenceCancelCommand
        {
            get;
            private set;
        }

        public RelayCommand SaveSetupCancelCommand
        {
            get;
            private set;
        }

        public RelayCommand SaveSetupOKCommand
        {
            get;
            private set;
        }

        public RelayCommand SimulateNoCommand
        {
            get;
            private set;
        }

        public RelayCommand SimulateYesCommand
        {
            get;
            private set;
        }

        public RelayCommand WarningOKCommand
        {
            get;
            private set;
        }

        public RelayCommand HelpAboutOKCommand
        {
            get;
            private set;
        }

        public RelayCommand MEditCancelCommand
        {
            get;
            private set;
        }

        public RelayCommand MEditOKCommand
        {
            get;
            private set;
        }

        public RelayCommand DownloadReportCommand
        {
            get;
            private set;
        }

        public RelayCommand CancelDownloadReportCommand
        {
            get;
            private set;
        }

        //
        // Public Properties
        //

        private bool activationButtonEnabled;
        /// <summary>
        /// Set only by CheckActivationKeys, so it follows the validity of the three key parts as
        /// they are typed.
        /// </summary>
        public bool ActivationButtonEnabled
        {
            get
            {
                return activationButtonEnabled;
            }
            set
            {
                activationButtonEnabled = value;
                RaisePropertyChanged("ActivationButtonEnabled");
            }
        }

        /// <summary>
        /// Backing collection for both StoredSubRecordings and StoredRecordings; each getter
        /// returns this same instance.
        /// </summary>
        private ObservableCollection<string> storedRecordings = new ObservableCollection<string>();  
        /// <summary>
        /// Reads and writes the same field as StoredRecordings, so the range list and the full
        /// recording list are one collection; assigning here raises only the StoredSubRecordings
        /// change name.
        /// </summary>
        public ObservableCollection<string> StoredSubRecordings
        {
            get
            {
                return storedRecordings;
            }
            set
            {
                storedRecordings = value;
                RaisePropertyChanged("StoredSubRecordings");
            }
        }
        public ObservableCollection<string> StoredRecordings
        {
            get
            {
                return storedRecordings;
            }
            set
            {
                storedRecordings = value;
                RaisePropertyChanged("StoredRecordings");
            }
        }

        /// <summary>
        /// Rows of the snapshot download list, built by UpdateUsedMemoryInfo; their order must
        /// match the walk in DownloadSnapshotStart.
        /// </summary>
        private ObservableCollection<string> storedSnapshots = new ObservableCollection<string>();
        public ObservableCollection<string> StoredSnapshots
        {
            get
            {
                return storedSnapshots;
            }
            set
            {
                storedSnapshots = value;
                RaisePropertyChanged("StoredSnapshots");
            }
        }

        /// <summary>
        /// Filled when SaveReferenceVisibility becomes Visible; each entry ends with the channel
        /// letter that SaveReferenceOK reads back.
        /// </summary>
        private ObservableCollection<string> availableWaveforms = new ObservableCollection<string>();
        public ObservableCollection<string> AvailableWaveforms
        {
            get
            {
                return availableWaveforms;
            }
            set
            {
                availableWaveforms = value;
                RaisePropertyChanged("AvailableWaveforms");
            }
        }

        public string DeleteSnapshotForeground
        {
            get
            {
                return deleteSnapshotForeground;
                
            }
            set
            {
                deleteSnapshotForeground = value;
                RaisePropertyChanged("DeleteSnapshotForeground");
            }
        }

        public string HelpAboutForeground
        {
            get
            {
                return helpAboutForeground;

            }
            set
            {
                helpAboutForeground = value;
                RaisePropertyChanged("HelpAboutForeground");
            }
        }

        /// <summary>
        /// Shown by the DeleteSnapshot case after DeleteSnapshotContent has been translated.
        /// </summary>
        private Visibility deleteSnapshotInfoVisibility = Visibility.Hidden;
        public Visibility DeleteSnapshotInfoVisibility
        {
            get
            {
                return deleteSnapshotInfoVisibility;
            }
            set
            {
                deleteSnapshotInfoVisibility = value;
                RaisePropertyChanged("DeleteSnapshotInfoVisibility");
            }
        }

        /// <summary>
        /// Edit-box values of the multi-edit dialog: ShowMultiEditDialog fills them from the first
        /// selected snapshot, and MEditOK writes them to every selected snapshot.
        /// </summary>
        private string meSnapshotTitle = "";
        public string MESnapshotTitle
        {
            get
            {
                return meSnapshotTitle;
            }
            set
            {
                meSnapshotTitle = value;
                RaisePropertyChanged("MESnapshotTitle");
            }
        }

        private string meSnapshotSubTitle = "";
        public string MESnapshotSubTitle
        {
            get
            {
                return meSnapshotSubTitle;
            }
            set
            {
                meSnapshotSubTitle = value;
                RaisePropertyChanged("MESnapshotSubTitle");
            }
        }

        private string meSnapshotCompanyName = "";
        public string MESnapshotCompanyName
        {
            get
            {
                return meSnapshotCompanyName;
            }
            set
            {
                meSnapshotCompanyName = value;
                RaisePropertyChanged("MESnapshotCompanyName");
            }
        }

        /// <summary>
        /// Unlike the other multi-edit fields, this one starts as null rather than an empty string.
        /// </summary>
        private string meSnapshotCompanyInfo;
        public string MESnapshotCompanyInfo
        {
            get
            {
                return meSnapshotCompanyInfo;
            }
            set
            {
                meSnapshotCompanyInfo = value;
                RaisePropertyChanged("MESnapshotCompanyInfo");
            }
        }

        private string meSnapshotContactPerson = "";
        public string MESnapshotContactPerson
        {
            get
            {
                return meSnapshotContactPerson;
            }
            set
            {
                meSnapshotContactPerson = value;
                RaisePropertyChanged("MESnapshotContactPerson");
            }
        }

        private string meSnapshotContactInfo = "";
        public string MESnapshotContactInfo
        {
            get
            {
                return meSnapshotContactInfo;
            }
            set
            {
                meSnapshotContactInfo = value;
                RaisePropertyChanged("MESnapshotContactInfo");
            }
        }

        private string meSnapshotTestDevice = "";
        public string MESnapshotTestDevice
        {
            get
            {
                return meSnapshotTestDevice;
            }
            set
            {
                meSnapshotTestDevice = value;
                RaisePropertyChanged("MESnapshotTestDevice");
            }
        }

        /// <summary>
        /// Written by the DeviceType setter; its own setter raises no change notification, so bound
        /// views only see a new value when they read it again.
        /// </summary>
        private string deviceTypeStr = "";
        public string DeviceTypeStr
        {
            get
            {
                return deviceTypeStr;
            }
            set
            {
                deviceTypeStr = value;
            }
        }

        /// <summary>
        /// Holds a combo name; like DeviceTypeStr, its setter raises no change notification.
        /// </summary>
        private string selectSavedSnashotComboname = "StoredSnapshotList";

        public string SelectSnapshot
        {
            get
            {
                return selectSavedSnashotComboname;
            }
            set
            {
                selectSavedSnashotComboname = value;
            }
        }

        private DeviceType deviceType;
        /// <summary>
        /// Setting the type also resets dependent state: the name string, the setup location list,
        /// and whether references C and D can be chosen. An unlisted type hits default and changes
        /// nothing beyond the stored value. For example, XX2 gives two locations (Active, Setup1)
        /// and disables references 2 and 3, while both XX4 variants give four locations and enable
        /// them.
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
                switch (deviceType)
                {
                    default:
                        break;

                    case DeviceType.Selmetra190_XX2:
                        DeviceTypeStr = "Selmetra190_XX2";
                        SetupLocations = new ObservableCollection<string>()
                        {   "Active", "Setup1"};
                        Reference2Enabled = false;
                        Reference3Enabled = false;
                        break;

                    case DeviceType.Selmetra190_XX4:
                        DeviceTypeStr = "Selmetra190_XX4";
                        SetupLocations = new ObservableCollection<string>()
                        { "Active", "Setup1", "Setup2", "Setup3"};
                        Reference2Enabled = true;
                        Reference3Enabled = true;
                        break;

                    case DeviceType.Selmetra190_XX4_MDA:
                        DeviceTypeStr = "Selmetra190_XX4_MDA";
                        SetupLocations = new ObservableCollection<string>()
                        { "Active", "Setup1", "Setup2", "Setup3" };
                        Reference2Enabled = true;
                        Reference3Enabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Outer container of all dialogs: ShowDialogView makes it Visible before the specific
        /// panel, and HideAllDialogs hides it along with the panels.
        /// </summary>
        private Visibility dialogVisibility = Visibility.Hidden;
        public Visibility DialogVisibility
        {
            get
            {
                return dialogVisibility;
            }
            set
            {
                dialogVisibility = value;
                RaisePropertyChanged("DialogVisibility");
            }
        }

        private Visibility demoInfoVisibility = Visibility.Hidden;
        public Visibility DemoInfoVisibility
        {
            get
            {
                return demoInfoVisibility;
            }
            set
            {
                demoInfoVisibility = value;
                RaisePropertyChanged("DemoInfoVisibility");
            }
        }

        private Visibility selmetraViewActivationVisibility = Visibility.Hidden;
        public Visibility SelmetraViewActivationVisibility
        {
            get
            {
                return selmetraViewActivationVisibility;
            }
            set
            {
                selmetraViewActivationVisibility = value;
                RaisePropertyChanged("SelmetraViewActivationVisibility");
            }
        }

        private Visibility dBVacuumVisibility = Visibility.Hidden;
        public Visibility DBVacuumVisibility
        {
            get
            {
                return dBVacuumVisibility;
            }
            set
            {
                dBVacuumVisibility = value;
                RaisePropertyChanged("DBVacuumVisibility");
            }
        }

        /// <summary>
        /// Whether each reference channel A to D can be chosen; UpdateChannelInfo sets all four
        /// from the channel flags, and the DeviceType setter also sets C and D.
        /// </summary>
        private bool reference0Enabled = false;
        public bool Reference0Enabled
        {
            get
            {
                return reference0Enabled;
            }
            set
            {
                reference0Enabled = value;
                RaisePropertyChanged("Reference0Enabled");
            }
        }

        private bool reference1Enabled = false;
        public bool Reference1Enabled
        {
            get
            {
                return reference1Enabled;
            }
            set
            {
                reference1Enabled = value;
                RaisePropertyChanged("Reference1Enabled");
            }
        }

        private bool reference2Enabled = false;
        public bool Reference2Enabled
        {
            get
            {
                return reference2Enabled;
            }
            set
            {
                reference2Enabled = value;
                RaisePropertyChanged("Reference2Enabled");
            }
        }

        private bool reference3Enabled = false;
        public bool Reference3Enabled
        {
            get
            {
                return reference3Enabled;
            }
            set
            {
                reference3Enabled = value;
                RaisePropertyChanged("Reference3Enabled");
            }
        }

        /// <summary>
        /// The user's reference choices; SaveReferenceOK builds its target channel array from these
        /// four flags in A to D order.
        /// </summary>
        private bool reference0Checked = false;
        public bool Reference0Checked
        {
            get
            {
                return reference0Checked;
            }
            set
            {
                reference0Checked = value;
                RaisePropertyChanged("Reference0Checked");
            }
        }

        private bool reference1Checked = false;
        public bool Reference1Checked
        {
            get
            {
                return reference1Checked;
            }
            set
            {
                reference1Checked = value;
                RaisePropertyChanged("Reference1Checked");
            }
        }

        private bool reference2Checked = false;
        public bool Reference2Checked
        {
            get
            {
                return reference2Checked;
            }
            set
            {
                reference2Checked = value;
                RaisePropertyChanged("Reference2Checked");
            }
        }

        private bool reference3Checked = false;
        public bool Reference3Checked
        {
            get
            {
                return reference3Checked;
            }
            set
            {
                reference3Checked = value;
                RaisePropertyChanged("Reference3Checked");
            }
        }

        private Visibility snapshotListVisibility = Visibility.Hidden;
        public Visibility SnapshotListVisibility
        {
            get
            {
                return snapshotListVisibility;
            }
            set
            {
                snapshotListVisibility = value;
                RaisePropertyChanged("SnapshotListVisibility");
            }
        }

        private Visibility recordingRangesListVisibility = Visibility.Hidden;
        public Visibility RecordingRangesListVisibility
        {
            get
            {
                return recordingRangesListVisibility;
            }
            set
            {
                recordingRangesListVisibility = value;
                RaisePropertyChanged("RecordingRangesListVisibility");
            }
        }

        /// <summary>
        /// Shares snapshotListVisibility with SnapshotListVisibility, so showing the recording list
        /// also sets the snapshot list's field, and hiding one hides the other; each setter raises
        /// only its own name.
        /// </summary>
        public Visibility FVRListVisibility
        {
            get
            {
                return snapshotListVisibility;
            }
            set
            {
                snapshotListVisibility = value;
                RaisePropertyChanged("FVRListVisibility");
            }
        }

        /// <summary>
        /// Backing field of both RecordingStartButtonEnabled and SnapshotStartButtonEnabled;
        /// whichever list was filled last decides its value.
        /// </summary>
        private bool snapshotStartButtonEnabled = true;
        public bool RecordingStartButtonEnabled
        {
            get
            {
                return snapshotStartButtonEnabled;
            }
            set
            {
                snapshotStartButtonEnabled = value;
                RaisePropertyChanged("RecordingStartButtonEnabled");
            }
        }

        public bool SnapshotStartButtonEnabled
        {
            get
            {
                return snapshotStartButtonEnabled;
            }
            set
            {
                snapshotStartButtonEnabled = value;
                RaisePropertyChanged("SnapshotStartButtonEnabled");
            }
        }


        private Visibility saveReferenceVisibility = Visibility.Collapsed;
        public Visibility SaveReferenceVisibility
        {
            get
            {
                return saveReferenceVisibility;
            }
            // Becoming Visible rebuilds the waveform choices from the first selected snapshot, so
            // SelectedSnapshotModels must have at least one entry at that moment. Setting Hidden,
            // as HideAllDialogs does, leaves the list untouched.
            set
            {
                saveReferenceVisibility = value;
                RaisePropertyChanged("SaveReferenceVisibility");
                if (value == Visibility.Visible)
                {
                    AvailableWaveforms.Clear();
                    foreach (DatabaseControl.Waveform waveform in ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0].Snapshot.Waveforms)
                    {
                        // Only waveforms whose TraceId is a multiple of 10 are offered: TraceId 20
                        // is kept and 21 is skipped. The label ends with the channel as a letter,
                        // so Channel 0 gives A and Channel 2 gives C.
                        if (waveform.TraceId % 10 == 0)
                        {
                            AvailableWaveforms.Add(ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("SendWaveform") + " " + (char)(waveform.Channel + 'A'));
                        }
                    }
                    // The selection returns to the first entry each time the list is rebuilt.
                    SelectedWaveformIndex = 0;
                }
            }
        }

        private Visibility saveSetupVisibility = Visibility.Collapsed;
        public Visibility SetupListVisibility
        {
            get
            {
                return saveSetupVisibility;
            }
            set
            {
                saveSetupVisibility = value;
                RaisePropertyChanged("SetupListVisibility");
            }
        }

        /// <summary>
        /// Row 0 is the active setup and row n is stored slot n, as UpdateAvailableMemoryInfo
        /// builds them, so SaveSetupOK passes the index straight on as the location number.
        /// </summary>
        private int selectedSetupLocationIndex = 0;
        public int SelectedSetupLocationIndex
        {
            get
            {
                return selectedSetupLocationIndex;
            }
            set
            {
                selectedSetupLocationIndex = value;
                RaisePropertyChanged("SelectedSetupLocationIndex");
            }
        }

        /// <summary>
        /// Shared by the full recording list and the range list; both start commands treat a
        /// negative value as no selection.
        /// </summary>
        private int selectedRecordingIndex = 0;
        public int SelectedRecordingIndex
        {
            get
            {
                return selectedRecordingIndex;
            }
            set
            {
                selectedRecordingIndex = value;
                RaisePropertyChanged("SelectedRecordingIndex");
            }
        }

        /// <summary>
        /// Row in StoredSnapshots; DownloadSnapshotStart shifts it by one when the first row is the
        /// all-snapshots entry.
        /// </summary>
        private int selectedSnapshotIndex = 0;
        public int SelectedSnapshotIndex
        {
            get
            {
                return selectedSnapshotIndex;
            }
            set
            {
                selectedSnapshotIndex = value;
                RaisePropertyChanged("SelectedSnapshotIndex");
            }
        }

        private int selectedWaveformIndex = 0;
        public int SelectedWaveformIndex
        {
            get
            {
                return selectedWaveformIndex;
            }
            set
            {
                selectedWaveformIndex = value;
                RaisePropertyChanged("SelectedWaveformIndex");
            }
        }

        /// <summary>
        /// Text of the chosen AvailableWaveforms row; SaveReferenceOK reads only its last
        /// character.
        /// </summary>
        private string selectedWaveformValue;
        public string SelectedWaveformValue
        {
            get
            {
                return selectedWaveformValue;
            }
            set
            {
                selectedWaveformValue = value;
                RaisePropertyChanged("SelectedWaveformValue");
            }
        }

        /// <summary>
        /// Replaced by the DeviceType setter, and cleared and refilled by
        /// UpdateAvailableMemoryInfo; whichever runs last decides the rows.
        /// </summary>
        private ObservableCollection<string> setupLocations = new ObservableCollection<string>();
        public ObservableCollection<string> SetupLocations
        {
            get
            {
                return setupLocations;
            }
            set
            {
                setupLocations = value;
                RaisePropertyChanged("SetupLocations");
            }
        }

        private Visibility simulateVisibility = Visibility.Hidden;
        public Visibility SimulateVisibility
        {
            get
            {
                return simulateVisibility;
            }
            set
            {
                simulateVisibility = value;
                RaisePropertyChanged("SimulateVisibility");
            }
        }

        private Visibility warningVisibility = Visibility.Hidden;
        public Visibility WarningVisibility
        {
            get
            {
                return warningVisibility;
            }
            set
            {
                warningVisibility = value;
                RaisePropertyChanged("WarningVisibility");
            }
        }

        private Visibility helpAboutVisibility = Visibility.Hidden;
        public Visibility HelpAboutVisibility
        {
            get
            {
                return helpAboutVisibility;
            }
            set
            {
                helpAboutVisibility = value;
                RaisePropertyChanged("HelpAboutVisibility");
            }
        }

        private Visibility upgradeVisibility = Visibility.Hidden;
        public Visibility UpgradeVisibility
        {
            get
            {
                return upgradeVisibility;
            }
            set
            {
                upgradeVisibility = value;
                RaisePropertyChanged("UpgradeVisibility");
            }
        }

        private Visibility differrentInstrumentVisibility = Visibility.Hidden;
        public Visibility DifferrentInstrumentVisibility
        {
            get
            {
                return differrentInstrumentVisibility;
            }
            set
            {
                differrentInstrumentVisibility = value;
                RaisePropertyChanged("DifferrentInstrumentVisibility");
            }
        }

        private Visibility longWaveformWarningVisibility = Visibility.Hidden;
        public Visibility LongWaveformWarningVisibility
        {
            get
            {
                return longWaveformWarningVisibility;
            }
            set
            {
                longWaveformWarningVisibility = value;
                RaisePropertyChanged("LongWaveformWarningVisibility");
            }
        }

        /// <summary>
        /// Shown by ShowDeleteUnsavedSnapshotsBeforeExit while unsaved snapshots are removed.
        /// </summary>
        private Visibility updateDatabaseBeforeExitVisibility = Visibility.Hidden;
        public Visibility UpdateDatabaseBeforeExitVisibility
        {
            get
            {
                return updateDatabaseBeforeExitVisibility;
            }
            set
            {
                updateDatabaseBeforeExitVisibility = value;
                RaisePropertyChanged("UpdateDatabaseBeforeExitVisibility");
            }
        }

        private Visibility multiEditVisibility = Visibility.Hidden;
        public Visibility MultiEditVisibility
        {
            get
            {
                return multiEditVisibility;
            }
            set
            {
                multiEditVisibility = value;
                RaisePropertyChanged("MultiEditVisibility");
            }
        }

        // do not save the value, only update the part of the activationkey when changed
        private string activationKey1 = string.Empty;
        /// <summary>
        /// Each of the three key parts revalidates the combined key on every change, so the
        /// activation button tracks the input while it is typed.
        /// </summary>
        public string ActivationKey1
        {
            get
            {
                return activationKey1;
            }
            set
            {
                activationKey1 = value;
                RaisePropertyChanged("ActivationKey1");

                CheckActivationKeys();
            }
        }

        private string activationKey2 = string.Empty;
        public string ActivationKey2
        {
            get
            {
                return activationKey2;
            }
            set
            {
                activationKey2 = value;
                RaisePropertyChanged("ActivationKey2");
                CheckActivationKeys();
            }
        }

        private string activationKey3 = string.Empty;
        public string ActivationKey3
        {
            get
            {
                return activationKey3;
            }
            set
            {
                activationKey3 = value;
                RaisePropertyChanged("ActivationKey3");
                CheckActivationKeys();
            }
        }

        /// <summary>
        /// Filled with the translated DeleteSnapshotInfo text each time the delete dialog opens.
        /// </summary>
        private string deleteSnapshotContent = string.Empty;
        public string DeleteSnapshotContent
        {
            get
            {
                return deleteSnapshotContent;
            }
            set
            {
                deleteSnapshotContent = value;
                RaisePropertyChanged("DeleteSnapshotContent");
            }
        }

        /// <summary>
        /// Set from a translation key by the two-argument ShowDialogView; the UpgradeAvailable case
        /// then fills its [link] placeholder.
        /// </summary>
        private string warningContent = string.Empty;
        public string WarningContent
        {
            get
            {
                return warningContent;
            }
            set
            {
                warningContent = value;
                RaisePropertyChanged("WarningContent");
            }
        }

        private string helpAboutContent = string.Empty;
        public string HelpAboutContent
        {
            get
            {
                return helpAboutContent;
            }

            set
            {
                helpAboutContent = value;
                RaisePropertyChanged("HelpAboutContent");
            }
        }

        /// <summary>
        /// Used only when not empty, to replace [link] in WarningContent as the upgrade dialog
        /// opens.
        /// </summary>
        private string webLink = string.Empty;
        public string WebLink
        {
            get
            {
                return webLink;
            }

            set
            {
                webLink = value;
                RaisePropertyChanged("WebLink");
            }
        }
        //
        // Public Method(s)
        //
        public void ShowDialogView(DialogID dialogID)
        {
            // Shows the outer container first and then the one panel for dialogID. Other panels
            // are never hidden here, so an earlier dialog stays visible unless HideAllDialogs ran.
            // An unlisted id only shows the empty container.
            Visibility newVisibility = Visibility.Visible;

            DialogVisibility = newVisibility;

            switch (dialogID)
            {
                default:
                    break;

                case DialogID.LongWaveformWarning:
                    LongWaveformWarningVisibility = newVisibility;
                    break;

                case DialogID.ReportsList:
                    ReportsListVisibility = newVisibility;
                    break;

                case DialogID.DBVacuum:
                    DBVacuumVisibility = newVisibility;
                    break;

                case DialogID.Activation:
                    SelmetraViewActivationVisibility = newVisibility;
                    break;

                case DialogID.ActivateDemo:
                    DemoInfoVisibility = newVisibility;
                    break;

                case DialogID.DeleteSnapshot:
                    // The text is translated again on every show.
                    DeleteSnapshotContent = ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("DeleteSnapshotInfo");
                    DeleteSnapshotInfoVisibility = newVisibility;
                    break;

                case DialogID.DownloadSnapshot:
                    SnapshotListVisibility = newVisibility;
                    break;

                case DialogID.DownloadRecording:
                    // This sets the field shared with SnapshotListVisibility.
                    FVRListVisibility = newVisibility;
                    break;

                case DialogID.DownloadRecordingRanges:
                    RecordingRangesListVisibility = newVisibility;
                    break;
                   
                case DialogID.Warning:
                    WarningVisibility = newVisibility;
                    break;

                case DialogID.SaveReferenceToInstrument:
                    // Setting this Visible makes the setter rebuild AvailableWaveforms.
                    SaveReferenceVisibility = newVisibility;
                    break;

                case DialogID.SaveSetupToInstrument:
                    SetupListVisibility = newVisibility;
                    break;

                case DialogID.Simulate:
                    SimulateVisibility = newVisibility;
                    break;

                case DialogID.HelpAbout:
                    // Builds the about text from the file version of the application executable in
                    // the base directory. The translated template must hold a [version]
                    // placeholder, which is replaced with the file version, a space and the
                    // CodeRevision registry value. GetValue yields the given empty default when
                    // the value is missing and null when the key itself is missing, and string
                    // concatenation treats null as empty.
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selmetra.TORRAFEN.Application.exe"));
                    Assert.NotNull(info, "VersionInfo not available");
                    string text = ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("HelpAboutInfo");
                    String codeRevision = (String)Registry.GetValue(CodeRevisionRegistryKey, "CodeRevision", "");

                    text = text.Replace("[version]", info.FileVersion + " " + codeRevision + (""));
                    HelpAboutContent = text;
                    HelpAboutVisibility = newVisibility;
                    break;

                case DialogID.UpgradeAvailable:
                    UpgradeVisibility = newVisibility;
                    // Replaces [link] in the current WarningContent, so the warning text must
                    // already be set, as the two-argument overload does. Because the replaced text
                    // is written back, a second show finds no placeholder unless WarningContent is
                    // set again.
                    if (WebLink != "")
                    {
                        string str = WarningContent;
                        str = str.Replace("[link]", WebLink);
                        WarningContent = str;
                    }
                    break;

                case DialogID.DifferentInstrument:
                    DifferrentInstrumentVisibility = newVisibility;
                    break;

                // DetectAnother uses the same panel as DifferentInstrument.
                case DialogID.DetectAnother:
                    DifferrentInstrumentVisibility = newVisibility;
                    break;

                case DialogID.UpdateDatabaseBeforeExit:
                    UpdateDatabaseBeforeExitVisibility = newVisibility;
                    break;

                case DialogID.MultiEdit:
                    MultiEditVisibility = newVisibility;
                    break;
            }
        }
        /// <summary>
        /// Sets WarningContent before showing, so cases that read it, such as UpgradeAvailable, see
        /// the new text. A null or empty key keeps the previous text.
        /// </summary>
        public void ShowDialogView(DialogID dialogID, string warningText)
        {
            if (!String.IsNullOrEmpty(warningText))
            {
                WarningContent = ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate(warningText);
            }
            ShowDialogView(dialogID);
        }
        /// <summary>
        /// Shows the exit panel first, then asks UserInterfaceControl to delete unsaved snapshots
        /// and exit; DeleteUnsavedSnapshotsBeforeExitDone hides the panel again.
        /// </summary>
        public void ShowDeleteUnsavedSnapshotsBeforeExit()
        {
            ShowDialogView(DialogID.UpdateDatabaseBeforeExit, "UpdateDatabaseBeforeExit");
            ViewModelLocator.UserInterfaceControl.DeleteUnsavedSnapshotsAndExit();
        }

        public void DeleteUnsavedSnapshotsBeforeExitDone()
        {
            HideAllDialogs();
        }
        /// <summary>
        /// StartDatabaseVaccuum and StopDatabaseVaccuum bracket a database vacuum with the DBVacuum
        /// panel; the stop call hides every dialog, not just this one.
        /// </summary>
        public void StartDatabaseVaccuum()
        {
            ShowDialogView(DialogID.DBVacuum);
        }
        public void StopDatabaseVaccuum()
        {
            HideAllDialogs();
        }

        /// <summary>
        /// Loads the selected snapshots only to prefill the edit boxes from the first one; MEditOK
        /// later applies the typed values to all selected snapshots.
        /// </summary>
        public void ShowMultiEditDialog()
        {
            List<Snapshot> viewSnapshots = ViewModelLocator.DataStorage.CreateSnapshotList(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs);
            firstSelectedSnapshot = null;
            if (viewSnapshots.Count > 0)
            {
                firstSelectedSnapshot = viewSnapshots[0];
            }

            ShowDialogView(DialogID.MultiEdit);

            // Field updates go through Dispatcher.Invoke, which blocks until the UI thread has run
            // them; errors go to HandleError and are not thrown to the caller.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (firstSelectedSnapshot == null) // only happens in debug / system maintenance mode
                    {
                        MESnapshotTitle = "a"; // cannot edit to empty
                        MESnapshotSubTitle = "b";
                        MESnapshotCompanyName = "";
                        MESnapshotCompanyInfo = "";
                        MESnapshotContactPerson = "";
                        MESnapshotContactInfo = "";
                        MESnapshotTestDevice = "";
                    }
                    else
                    {
                        MESnapshotTitle = firstSelectedSnapshot.Title;
                        MESnapshotSubTitle = firstSelectedSnapshot.SubTitle;
                        MESnapshotCompanyName = firstSelectedSnapshot.CompanyName;
                        MESnapshotCompanyInfo = firstSelectedSnapshot.CompanyInfo;
                        MESnapshotContactPerson = firstSelectedSnapshot.ContactPerson;
                        MESnapshotContactInfo = firstSelectedSnapshot.ContactInfo;
                        MESnapshotTestDevice = firstSelectedSnapshot.TestDevice;
                    }
                }
                catch (Exception ex)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Update Edit boxes in MultiEdit failed , an exception was caught", ex);
                }
            });
        }
        
        /// <summary>
        /// Expects entry 0 to be a file path or a semicolon-separated ftp source, and the remaining
        /// entries to be part names; lists with fewer than 3 entries are ignored and nothing is
        /// shown. The part sizes are kept for DownloadRecordingRangeStart, which turns the selected
        /// row into a file offset.
        /// </summary>
        public void ShowRecordingRangeList(List<string> recordingRangesList, int numFilePerPart, int numIndexesPerFile)
        {
            if (recordingRangesList == null || recordingRangesList.Count < 3)
                return;
            // Stored before the list is filled, so the range start command reads the same source
            // entry that produced the rows.
            storedRecordingRangesList = recordingRangesList; 
            this.numFilePerPart = numFilePerPart; 
            this.numIndexesPerFile = numIndexesPerFile;
            ShowDialogView(DialogID.DownloadRecordingRanges);

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Clears and fills the collection shared with StoredRecordings, so any
                    // full-recording rows are replaced.
                    StoredSubRecordings.Clear();
                    for (int i = 1; i < storedRecordingRangesList.Count; i++) //first name is the file id just skip it
                    {
                        StoredSubRecordings.Add(storedRecordingRangesList[i]);
                    }

                    RecordingStartButtonEnabled = true;

                    // Checks StoredRecordings, which is the same collection that was just filled.
                    if (StoredRecordings.Count == 0)
                    {
                        RecordingStartButtonEnabled = false;
                        StoredRecordings.Add(ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("NoRecordingAvailable"));
                    }
                    SelectedRecordingIndex = 0;
                }
                catch (Exception ex)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to update recording ranges info, an exception was caught", ex);
                }

            });
        }

        public void ShowRecordingList(List<string> recordingList)
        {
            if (recordingList == null)
                return;

            if (recordingList[0] != null && recordingList[0].Contains("ftp://"))
            {
                ShowDialogView(DialogID.DownloadRecording);
                storedRecordingFiles = recordingList;
                // The entries after the source are taken as two halves and only the second half is
                // listed. With 7 entries, offset = 1 + 6 / 2 = 4, so entries 4, 5 and 6 appear;
                // with 6 entries, integer division gives 1 + 2 = 3, so entries 3 to 5 appear.
                int offset = 1 + (storedRecordingFiles.Count - 1) / 2;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        StoredRecordings.Clear();
                        for (int i = offset; i < storedRecordingFiles.Count; i++)
                        {
                            StoredRecordings.Add(storedRecordingFiles[i]);
                        }

                        RecordingStartButtonEnabled = true;

                        // An empty result gets a placeholder row and a disabled start button, so
                        // the list is never blank.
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
                });
            }
        }

        /// <summary>
        /// Returns the token's text for childname, or null when the object has no such property.
        /// </summary>
        private string FindChildString(JObject parent, string childname){
            string child=null;
            JToken value;

            if (parent.TryGetValue(childname, out value))
                child = value.ToString();

            return child;
        }

        /// <summary>
        /// A null argument is ignored. An empty string counts as an empty array, which shows the
        /// dialog with a NoReportsAvailable row and a disabled download button. Text that does not
        /// parse as a JSON array is logged as a warning and no dialog appears. The parsed array is
        /// kept in reportsObj so DownloadReport can pick the selected object by position.
        /// </summary>
        public void ShowReportsList(String reportsJSON){
            if (reportsJSON == null)
                return;

            try
            {
                JArray json = new JArray();

                if (reportsJSON == "")
                    json = new JArray();
                else
                    json = JArray.Parse(reportsJSON);

                if (json.Type == JTokenType.Array)
                {
                    reportsObj = json;
                    ShowDialogView(DialogID.ReportsList);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            StoredReports.Clear();
                            foreach (JToken reportObj in reportsObj.Children())
                            {
                                // Each row is the report's name property; a report without one
                                // adds a null row, which keeps row positions aligned with
                                // reportsObj.
                                String reportName = FindChildString(reportObj.ToObject<JObject>(), "name");
                                StoredReports.Add(reportName);
                            }

                            EnableDownloadReportButton = true;
                            if (StoredReports.Count == 0)
                            {
                                EnableDownloadReportButton = false;
                                StoredReports.Add(ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("NoReportsAvailable"));
                            }
                            // The selection returns to the first row on each fill.
                            SelectedReportIndex = 0;
                        }
                        catch (Exception ex)
                        {
                            ViewModelLocator.UserInterfaceControl.HandleError("Unable to update recordings infoinfo, an exception was caught", ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                log.Warning("Error show reports list dialog. error:" + ex.Message);
            }
        }

        /// <summary>
        /// Stores the info for DownloadSnapshotStart, shows the snapshot list, and fills its rows
        /// on the UI thread; the row order must match the order in which DownloadSnapshotStart
        /// walks StoredSetups.
        /// </summary>
        public void UpdateUsedMemoryInfo(SelmetraSetupStoreInfo memoryInfo)
        {
            this.memoryInfo = memoryInfo;
            ShowDialogView(DialogID.DownloadSnapshot);

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    StoredSnapshots.Clear();
                    // The all-snapshots row is added first only when opening all is allowed and at
                    // least one setup exists; when present, it shifts every later row by one.
                    if(this.memoryInfo.CanOpenAllStored && this.memoryInfo.StoredSetups.Count > 0)
                    {
                        StoredSnapshots.Add(ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("AllStoredSnapshots"));
                    }

                    foreach (var setup in this.memoryInfo.StoredSetups)
                    {
                        // Each row is the setup description followed by two spaces.
                        string description = setup.Value.Description + "  ";
                        StoredSnapshots.Add(description);
                    }

                    SnapshotStartButtonEnabled = true;
                    // SetupsUsed, not the row count, decides the placeholder row and the disabled
                    // start button.
                    if (this.memoryInfo.SetupsUsed == 0)
                    {
                        SnapshotStartButtonEnabled = false;
                        StoredSnapshots.Add(ViewModelLocator.UserInterfaceControl.ControlCenter.TranslationControl.Translate("NoSnapshotsAvailable"));

                    }
                    // Resets to row 0, which is the all-snapshots entry when that row was added.
                    SelectedSnapshotIndex = 0;
                }
                catch (Exception ex)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to update used memory info, an exception was caught", ex);
                }

            });
        }

        /// <summary>
        /// A null argument does nothing. This call also replaces memoryInfo, the field
        /// DownloadSnapshotStart reads.
        /// </summary>
        public void UpdateAvailableMemoryInfo(SelmetraSetupStoreInfo setupInfo)
        {
            if (setupInfo != null)
            {
                memoryInfo = setupInfo;
                ShowDialogView(DialogID.SaveSetupToInstrument);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        SetupLocations.Clear();
                        SetupLocations.Add("Active setup");
                        // Lists every slot from 1 to SetupsTotal, filled or not, so row numbers
                        // equal slot numbers. For example, SetupsTotal 3 with only slot 2 stored
                        // and timestamps on gives "Active setup", "Setup 1: ", "Setup 2: " plus
                        // description, two spaces and timestamp, then "Setup 3: ".
                        for (int i = 1; i <= setupInfo.SetupsTotal; i++)
                        {
                            string timestamp = string.Empty;
                            if (setupInfo.StoredSetups.ContainsKey(i))
                            {
                                SelmetraSetup setup = setupInfo.StoredSetups[i];
                                timestamp = string.Empty;
                                // Without ShowTimestampsInCombo, a stored slot looks the same as
                                // an empty one.
                                if (setupInfo.ShowTimestampsInCombo)
                                {
                                    timestamp = setup.Description + "  " + setup.TimeStamp;
                                }
                            }
                            SetupLocations.Add("Setup " + i + ": " + timestamp);
                        }
                        SelectedSetupLocationIndex = 0;
                    }
                    catch (Exception ex)
                    {
                        ViewModelLocator.UserInterfaceControl.HandleError("Unable to update available memory info, an exception was caught", ex);
                    }

                });
            }
        }

        /// <summary>
        /// Copies the four channel flags into the reference Enabled properties on the caller's
        /// thread, then shows the save-reference dialog on the UI thread, where the
        /// SaveReferenceVisibility setter builds the waveform list.
        /// </summary>
        public void UpdateChannelInfo(SelmetraChannelInfo channelInfo)
        {
            this.channelInfo = channelInfo;
            Reference0Enabled = channelInfo.ChannelAEnabled;
            Reference1Enabled = channelInfo.ChannelBEnabled;
            Reference2Enabled = channelInfo.ChannelCEnabled;
            Reference3Enabled = channelInfo.ChannelDEnabled;

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ShowDialogView(DialogID.SaveReferenceToInstrument);
                }
                catch (Exception ex)
                {
                    ViewModelLocator.UserInterfaceControl.HandleError("Unable to update channel info, an exception was caught", ex);
                }

            });

        }

        #region Private Methods
        /// <summary>
        /// Last store info from either UpdateUsedMemoryInfo or UpdateAvailableMemoryInfo;
        /// DownloadSnapshotStart maps rows through it, so the used-memory call must set it before
        /// that command runs.
        /// </summary>
        private SelmetraSetupStoreInfo memoryInfo;
        private SelmetraChannelInfo channelInfo;
        // Files Stored in Recording
        private List<string> storedRecordingFiles;
        /// <summary>
        /// Entry 0 is the source (a file path or an ftp source); later entries are the part names
        /// listed in the range dialog.
        /// </summary>
        private List<string> storedRecordingRangesList;
        /// <summary>
        /// Files per part; DownloadRecordingRangeStart multiplies it by the selected row to get the
        /// first file.
        /// </summary>
        private int numFilePerPart;
        private int numIndexesPerFile;
        /// <summary>
        /// Source of the multi-edit prefill; set by ShowMultiEditDialog, and null when nothing is
        /// selected.
        /// </summary>
        private Snapshot firstSelectedSnapshot;
        private int selectedReportIndex;
        /// <summary>
        /// Report objects from the last ShowReportsList, in the same order as the StoredReports
        /// rows.
        /// </summary>
        private JArray reportsObj;
        private bool enableDownloadReportButton;
        public ObservableCollection<string> StoredReports
        {
            get
            {
                return storedReports;
            }
            set
            {
                storedReports = value;
                RaisePropertyChanged("StoredReports");
            }
        }
        public int SelectedReportIndex
        {
            get
            {
                return selectedReportIndex;
            }
            set
            {
                selectedReportIndex = value;
                RaisePropertyChanged("SelectedReportIndex");
            }
        }


        private ObservableCollection<string> storedReports = new ObservableCollection<string>();
        private Visibility reportsListVisibility = Visibility.Hidden;

        public Visibility ReportsListVisibility
        {
            get
            {
                return reportsListVisibility;
            }
            set
            {
                reportsListVisibility = value;
                RaisePropertyChanged("ReportsListVisibility");
            }
        }

        public bool EnableDownloadReportButton
        {
            get
            {
                return enableDownloadReportButton;
            }
            set
            {
                enableDownloadReportButton = value;
                RaisePropertyChanged("EnableDownloadReportButton");
            }
        }


        
        /// <summary>
        /// Resets every panel and the outer container to Hidden; handlers call it last, after their
        /// other work. Hiding SaveReferenceVisibility skips the waveform rebuild, which only runs
        /// for Visible.
        /// </summary>
        private void HideAllDialogs()
        {
            UpgradeVisibility = Visibility.Hidden;
            DeleteSnapshotInfoVisibility = Visibility.Hidden;
            DemoInfoVisibility = Visibility.Hidden;
            SelmetraViewActivationVisibility = Visibility.Hidden;
            SnapshotListVisibility = Visibility.Hidden;
            FVRListVisibility = Visibility.Hidden;
            RecordingRangesListVisibility = Visibility.Hidden;
            SaveReferenceVisibility = Visibility.Hidden;
            SetupListVisibility = Visibility.Hidden;
            SimulateVisibility = Visibility.Hidden;
            WarningVisibility = Visibility.Hidden;
            HelpAboutVisibility = Visibility.Hidden;
            DialogVisibility = Visibility.Hidden;
            DifferrentInstrumentVisibility = Visibility.Hidden;
            LongWaveformWarningVisibility = Visibility.Hidden;
            UpdateDatabaseBeforeExitVisibility = Visibility.Hidden;
            DBVacuumVisibility = Visibility.Hidden;
            ReportsListVisibility = Visibility.Hidden;
            MultiEditVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Switches from the activation panel to the demo info inside the still-visible container
        /// and turns on demo mode right away, before the user confirms with DemoOK.
        /// </summary>
        private void Demo()
        {

            SelmetraViewActivationVisibility = Visibility.Hidden;
            DemoInfoVisibility = Visibility.Visible;
            ViewModelLocator.UserInterfaceControl.DemoMode = true;
        }

        private void DemoOK()
        {
            HideAllDialogs();
        }

        private void Help()
        {
        }

        private void OnUpgradeVerionOk()
        {
        }

        // Activation Key
        private void Activate()
        {
            // Writes the same combined form that CheckActivationKeys validated: the parts trimmed
            // and joined by " - ".
            ActivationKey.WriteActivationKey(activationKey1.Trim() + " - " + activationKey2.Trim() + " - " + activationKey3.Trim());
            HideAllDialogs();
        }

        /// <summary>
        /// Builds the combined key from the trimmed parts and enables the activation button only if
        /// it validates. For example, " ab ", "cd" and "ef" become "ab - cd - ef"; empty parts
        /// still produce the separators.
        /// </summary>
        private void CheckActivationKeys()
        {
            string activationKey = activationKey1.Trim() + " - " + activationKey2.Trim() + " - " + activationKey3.Trim();
            ActivationButtonEnabled = ActivationKey.IsActivationKeyValid(activationKey);
        }

        // Delete Snapshot
        private void DeleteOK()
        {
            // Deletes every selected snapshot, then rebuilds the home page collection and filter
            // so the deleted ones leave the view before the dialog closes.
            List<Snapshot> viewSnapshots = ViewModelLocator.DataStorage.CreateSnapshotList(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs);
            ViewModelLocator.DataStorage.DeleteSnapshots(viewSnapshots);
            ViewModelLocator.HomePageStatic.Model.CreateNewCollection();
            ViewModelLocator.HomePageStatic.UpdateNewFilter();
            HideAllDialogs();
        }

        private void DeleteCancel()
        {
            HideAllDialogs();
        }

        // MultiEdit
        private void MEditOK()
        {
            // Writes all seven edit fields to every selected snapshot, including fields the user
            // left as prefilled from the first one.
            List<Snapshot> viewSnapshots = ViewModelLocator.DataStorage.CreateSnapshotList(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs);
            ViewModelLocator.DataStorage.ApplyExtraInfo(viewSnapshots, MESnapshotTitle, MESnapshotSubTitle,MESnapshotCompanyName, MESnapshotCompanyInfo, MESnapshotContactPerson, MESnapshotContactInfo, MESnapshotTestDevice);
            HideAllDialogs();
        }

        private void MEditCancel()
        {
            HideAllDialogs();
        }


        /// <summary>
        /// Cancelling a download hands control back: the device is marked ready and the menu
        /// enabled before the dialogs close.
        /// </summary>
        private void DownloadSnapshotCancel()
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;

            HideAllDialogs();
        }

        /// <summary>
        /// Maps the chosen row back to a setup id by walking StoredSetups in the same order
        /// UpdateUsedMemoryInfo used. With the all-snapshots row present, row 0 collects every id
        /// for DownloadStoredSnapshots and row n means setup n-1; without it, row n is setup n. For
        /// example, with ids 3, 5 and 8 and the all row, row 2 gives id 5; without it, row 2 gives
        /// 8. If no setup matches, id 0 is requested.
        /// </summary>
        private void DownloadSnapshotStart()
        {
            int actualSnapshotIndex = 0;
            int i = 0;
            bool haveAllSnapshot = memoryInfo.CanOpenAllStored;
            // setupIds is null when the all row cannot exist, which sends the request down the
            // single-snapshot path.
            List<int> setupIds = haveAllSnapshot ? new List<int>() : null;
            foreach (var setup in memoryInfo.StoredSetups)
            {
                int currentId = setup.Key;
                if (haveAllSnapshot && SelectedSnapshotIndex == 0)
                {
                    setupIds.Add(currentId);
                    continue;
                }
                else
                {
                    if(i == (haveAllSnapshot ? SelectedSnapshotIndex - 1 : SelectedSnapshotIndex))
                    {
                        actualSnapshotIndex = currentId;
                        break;
                    }
                }

                i++;
            }

            // An empty id list, from the all row with no stored setups, also falls back to the
            // single download.
            if (setupIds == null || setupIds.Count == 0)
            {
                ViewModelLocator.UserInterfaceControl.DownloadStoredSnapshot(actualSnapshotIndex);
            }
            else
            {
                ViewModelLocator.UserInterfaceControl.DownloadStoredSnapshots(setupIds);
            }
            HideAllDialogs();
        }

        private void DownloadRecordingRangeCancel()
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;

            HideAllDialogs();
        }

        private void DownloadRecordingCancel()
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;

            HideAllDialogs();
        }

        /// <summary>
        /// When no row is selected, it only closes the dialogs. Row n requests numFilePerPart files
        /// starting at n * numFilePerPart; with 10 files per part, row 2 starts at file 20 and
        /// takes 10.
        /// </summary>
        private void DownloadRecordingRangeStart()
        {
            if (SelectedRecordingIndex < 0)  // there nothing to download FR/
            {
            }
            else
            {
                List<string> recordingList = new List<string>();
                // An ftp source is split on ';': fields 0, 1 and 2 go to OpenFromFTPRange and the
                // last field is the file name. A local source is passed as the single file, along
                // with numIndexesPerFile.
                if (storedRecordingRangesList[0].ToLower().Contains("ftp://"))
                {
                    String[] ftpUrl = storedRecordingRangesList[0].Split(';');
                    recordingList.Add(ftpUrl[ftpUrl.Length - 1]);
                    ViewModelLocator.UserInterfaceControl.OpenFromFTPRange(recordingList, ftpUrl[0], ftpUrl[1], ftpUrl[2], SelectedRecordingIndex*numFilePerPart, numFilePerPart);

                }
                else
                {
                    recordingList.Add(storedRecordingRangesList[0]);
                    ViewModelLocator.UserInterfaceControl.OpenRangeFromFile(recordingList, SelectedRecordingIndex * numFilePerPart, numFilePerPart, numIndexesPerFile);
                }
             
            }
            HideAllDialogs();
        }

        private void DownloadRecordingStart()
        {
            if (SelectedRecordingIndex < 0)  // there nothing to download FR/
            {
            }
            else
            {
                // Needs storedRecordingFiles from ShowRecordingList. The entry must split into
                // exactly five ';' fields, of which fields 0, 3 and 4 are passed to OpenFromFTP;
                // any other shape closes the dialogs without opening anything.
                String ftp = storedRecordingFiles[0];
                if (ftp != null && ftp.Contains("ftp://"))
                {
                    String[] ftpUrl = ftp.Split(';');
                    if (ftpUrl.Length == 5)
                    {
                        // Takes the file at SelectedRecordingIndex + 1 in storedRecordingFiles.
                        List<string> recordingList = new List<string>(){storedRecordingFiles[SelectedRecordingIndex+1]} ;
                        ViewModelLocator.UserInterfaceControl.OpenFromFTP(recordingList, ftpUrl[0], ftpUrl[3], ftpUrl[4]);
                    }
                }
                
            }

            HideAllDialogs();
        }

        /// <summary>
        /// Sends the report at SelectedReportIndex as a one-element JSON array, so row 1 gives an
        /// array holding the second report object. Any exception is logged and handled like a
        /// cancel, which re-enables the menu. A negative index does nothing and leaves the dialog
        /// open.
        /// </summary>
        private void DownloadReport()
        {
            if (SelectedReportIndex >= 0)
            {
                try
                {
                    JArray reportsSelected = new JArray();
                    int index = 0;
                    foreach (JToken reportObj in reportsObj.Children())
                    {
                        if (index == SelectedReportIndex)
                        {
                            reportsSelected.Add(reportObj.ToObject<JObject>());
                        }
                        index++;
                    }
                    string reportSelectedJSON = JsonConvert.SerializeObject(reportsSelected);
                    ViewModelLocator.UserInterfaceControl.DownloadSelectedReports(reportSelectedJSON);
                    HideAllDialogs();
                }
                catch (Exception ex)
                {
                    log.Warning("Error get report details from. error" + ex.Message);
                    CancelDownloadReport();
                }
            }
        }

        /// <summary>
        /// Restores device readiness and the menu, then closes the dialogs; DownloadReport also
        /// calls it on failure.
        /// </summary>
        private void CancelDownloadReport()
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            HideAllDialogs();
        }

        private void WarningOK()
        {
            HideAllDialogs();
        }

        private void HelpAboutOK()
        {
            HideAllDialogs();
        }

        private void SaveReferenceOK()
        {
            // get the letter
            String selValue = SelectedWaveformValue;
            // Reads the channel letter from the end of the chosen label and turns it into an
            // offset from 'A': A maps to WAVE10, B to WAVE20, C to WAVE50 and D to WAVE60. Any
            // other letter leaves waveformID at 0.
            int chIndex = Convert.ToChar(selValue.Substring(selValue.Length - 1, 1)) - 'A';
            SelmetraWaveformID waveformID = 0;
            switch (chIndex)
            {
                case 0: waveformID = SelmetraWaveformID.WAVE10; break;
                case 1: waveformID = SelmetraWaveformID.WAVE20; break;
                case 2: waveformID = SelmetraWaveformID.WAVE50; break;
                case 3: waveformID = SelmetraWaveformID.WAVE60; break;
            }

            // The target array is sized to the number of checked references and filled in A to D
            // order: B and D checked give [REFB, REFD], and none checked gives an empty array.
            int iA = Reference0Checked ? 1 : 0;
            int iB = Reference1Checked ? 1 : 0;
            int iC = Reference2Checked ? 1 : 0;
            int iD = Reference3Checked ? 1 : 0;
            SelmetraWaveformID[] channels = new SelmetraWaveformID[iA + iB + iC + iD];
            int iChannel = 0;
            if (iA == 1) channels[iChannel++] = SelmetraWaveformID.REFA;
            if (iB == 1) channels[iChannel++] = SelmetraWaveformID.REFB;
            if (iC == 1) channels[iChannel++] = SelmetraWaveformID.REFC;
            if (iD == 1) channels[iChannel++] = SelmetraWaveformID.REFD;

            // Only the first selected snapshot is used as the source.
            ViewModelLocator.UserInterfaceControl.SaveReferenceToDevice(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs[0], waveformID, channels);

            HideAllDialogs();
        }

        private void SaveReferenceCancel()
        {
            HideAllDialogs();
        }

        /// <summary>
        /// Restores only DeviceReady, not MenuEnabled, unlike the download cancels.
        /// </summary>
        private void SaveSetupCancel()
        {
            HideAllDialogs();
            ViewModelLocator.MenuStatic.DeviceReady = true;
        }

        /// <summary>
        /// Sends the first selected snapshot to the chosen location; with no selection, it only
        /// marks the device ready again. Either way, the dialogs close afterwards.
        /// </summary>
        private void SaveSetupOK()
        {
            List<Snapshot> viewSnapshots = ViewModelLocator.DataStorage.CreateSnapshotList(ViewModelLocator.HomePageStatic.SelectedSnapshotIDs);

            // Snapshot is null when waveform display is not shown.
            if (viewSnapshots != null && viewSnapshots.Count > 0)
            {
                long snapshotID = viewSnapshots[0].SnapshotId;
                int setupLocation = SelectedSetupLocationIndex;

                ViewModelLocator.UserInterfaceControl.SaveSetupToDevice(snapshotID, setupLocation);
            }
            else
            {
                ViewModelLocator.MenuStatic.DeviceReady = true;
            }
            HideAllDialogs();
        }

        /// <summary>
        /// No clears only the UserInterfaceControl flag, while Yes sets both that flag and the
        /// menu's flag.
        /// </summary>
        private void SimulateNo()
        {
            ViewModelLocator.UserInterfaceControl.SimulateData = false;
            HideAllDialogs();
        }

        private void SimulateYes()
        {
            ViewModelLocator.UserInterfaceControl.SimulateData = true;
            ViewModelLocator.MenuStatic.SimulateData = true;
            HideAllDialogs();
        }
        #endregion

        /// <summary>
        /// Calls ViewModelBase.Cleanup; this class releases nothing of its own here.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

        }
    }
}
