/*
 * Holds the bindable state of the main menu and its drop-down submenus, and the commands the
 * buttons run. Each button has an enabled flag, a visibility and a foreground flag that a command
 * sets for itself after clearing all the others. Most Enabled getters AND their own field with
 * menuEnabled, so MenuEnabled can grey the whole menu while each field keeps its value. Device
 * detection and the DeviceReady, LoggingReady and RemoteControlReady setters recompute the
 * device-related flags from one another. Top-level commands usually go Home, clear every
 * highlight, then set their submenu items after CollapseAll. Leaf commands hand the work to
 * ViewModelLocator and UserInterfaceControl, and instrument capability flags override the
 * visibility of several items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Globalization;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using GalaSoft.MvvmLight.Messaging;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.Tracking;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;


namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class MenuViewModel : ViewModel
    {
        // ReSharper disable once MemberCanBePrivate.Local
        private readonly ILogger log = Selmetra.TORRAFEN.Logger.Log.ForContext<MenuViewModel>();

        private int numberOfSelectedSnapshots;
        /// <summary>
        /// The readiness flags start true. Until a device, logging or remote-control event clears
        /// one, the checks in SetDeviceDetected, DeviceReady and EnablePrintCopyButtons are decided
        /// only by detection and by the arguments passed in.
        /// </summary>
        private bool deviceReady = true;
        private bool loggingReady = true;
        private bool remoteControlReady = true;
        /// <summary>
        /// Written only in SetDeviceDetected, from whether the info passed there was non-null, and
        /// read through the DeviceDetected property.
        /// </summary>
        private bool deviceDetected;
        /// <summary>
        /// Paired with demo mode in the DeviceReady and SimulateData setters. When both hold,
        /// OpenFromDevice and Log are forced on after the normal computation.
        /// </summary>
        private bool simulateData;
        /// <summary>
        /// Instrument capability flags. Their setters raise change for the visibility or enabled
        /// property whose getter reads them, because the view binds to those getters and not to
        /// these flags.
        /// </summary>
        private bool instrumentCanDownloadSaved;
        private bool instrumentCanDownloadYorktownReport;
        private bool instrumentCanDownloadRecordings;
        private bool instrumentCanSaveReference;
        private bool instrumentCanUseRemoteControl;
        private bool instrumentCanDownloadReplay;

        /// <summary>
        /// Last value passed to SetDeviceDetected, and null when no device is known. The
        /// IsT190Series3Wireless and IsPrismSerial guards in the commands read this field, while
        /// SaveSetupToDevice reads the separate DeviceInfo auto property.
        /// </summary>
        private DetectedDeviceInfo deviceInfo;

        private Visibility homeVisibility;
        private bool homeForeground;
        /// <summary>
        /// Master switch. Most Enabled getters return their own field AND this flag, so clearing it
        /// greys those items. Each field keeps its own value for when the menu is enabled again.
        /// </summary>
        private bool menuEnabled = true;
        /// <summary>
        /// Starts true, so ConnectEnabled reads false until ConnectRunning is cleared. Connect and
        /// TryToConnect set it true again before asking for a connection.
        /// </summary>
        private bool connectRunning = true;
        private bool homeEnabled = true;
        private bool connectEnabled = true;
        private Visibility connectVisibility;
        private bool connectForeground;
        private bool disconnectEnabled;
        /// <summary>
        /// Disconnect starts collapsed and Connect visible. SetDeviceDetected and Disconnect swap
        /// the two.
        /// </summary>
        private Visibility disconnectVisibility = Visibility.Collapsed;
        private bool disconnectForeground;
        private bool openEnabled = true;
        private Visibility openVisibility;
        private bool openForeground;
        private bool saveEnabled;
        private Visibility saveVisibility;
        private bool saveForeground;
        private bool copyEnabled;
        private Visibility copyVisibility;
        private bool copyForeground;
        private bool printEnabled;
        private Visibility printVisibility;
        private bool printForeground;
        private Visibility analyzeVisibility;
        private bool analyzeEnabled;
        private bool analyzeForeground;
        private bool remoteControlEnabled;
        private Visibility remoteControlVisibility;
        private bool remoteControlForeground;
        private bool logEnabled;
        private Visibility logVisibility;
        private bool logForeground;
        private bool configurationEnabled = true;
        private Visibility configurationVisibility;
        private bool configurationForeground;
        private bool helpEnabled = true;
        private Visibility helpVisibility;
        private bool helpForeground;
        private bool exitEnabled = true;
        private Visibility exitVisibility;
        private bool exitForeground;

        private bool openFromDeviceEnabled;
        /// <summary>
        /// Submenu items start collapsed. The toggling commands show them and CollapseAll hides
        /// them again.
        /// </summary>
        private Visibility openFromDeviceVisibility = Visibility.Collapsed;
        private bool openFromDeviceForeground;

        /// <summary>
        /// The download items start enabled. Their getters still AND this with menuEnabled, and for
        /// replay and the report item also with the instrument capability.
        /// </summary>
        private bool downloadActiveEnabled = true;
        private Visibility downloadActiveVisibility = Visibility.Collapsed;
        private bool downloadActiveForeground;

        private bool downloadReplayEnabled = true;
        private Visibility downloadReplayVisibility = Visibility.Collapsed;
        private bool downloadReplayForeground;

        private bool downloadStoredEnabled = true;
        private Visibility downloadStoredVisibility = Visibility.Collapsed;
        private bool downloadStoredForeground;

        private bool downloadRecordingEnabled = true;
        private Visibility downloadRecordingsVisibility = Visibility.Collapsed;

        private bool downloadYorktownReportEnabled = true;
        private Visibility downloadYorktownReportVisibility = Visibility.Collapsed;
        private bool downloadYorktownReportForeground;

        private bool openFromFileEnabled = true;
        private Visibility openFromFileVisibility = Visibility.Collapsed;
        private bool openFromFileForeground;

        private bool saveToDeviceEnabled;
        private Visibility saveToDeviceVisibility = Visibility.Collapsed;
        private bool saveToDeviceForeground;

        private bool saveSetupToDeviceEnabled;
        private Visibility saveSetupToDeviceVisibility = Visibility.Collapsed;
        private bool saveSetupToDeviceForeground;

        private bool saveReferenceToDeviceEnabled;
        private Visibility saveReferenceToDeviceVisibility = Visibility.Collapsed;
        private bool saveReferenceToDeviceForeground;

        private bool saveToDatabaseEnabled;
        private Visibility saveToDatabaseVisibility = Visibility.Collapsed;
        private bool saveToDatabaseForeground;

        private bool saveToFileEnabled;
        private Visibility saveToFileVisibility = Visibility.Collapsed;
        private bool saveToFileForeground;

        private bool copyScreenEnabled;
        private Visibility copyScreenVisibility = Visibility.Collapsed;
        private bool copyScreenForeground;

        private bool copyWaveformEnabled;
        private Visibility copyWaveformVisibility = Visibility.Collapsed;
        private bool copyWaveformForeground;

        private bool printScreenEnabled;
        private Visibility printScreenVisibility = Visibility.Collapsed;
        private bool printScreenForeground;

        private bool printWaveformEnabled;
        private Visibility printWaveformVisibility = Visibility.Collapsed;
        private bool printWaveformForeground;

        private bool printScreenAsReportEnabled;
        private Visibility printScreenAsReportVisibility = Visibility.Collapsed;
        private bool printScreenAsReportForeground;

        private bool printWaveformAsReportEnabled;
        private Visibility printWaveformAsReportVisibility = Visibility.Collapsed;
        private bool printWaveformAsReportForeground;

        private bool analyzeOverviewEnabled;
        private Visibility analyzeOverviewVisibility = Visibility.Collapsed;
        private bool analyzeOverviewForeground;

        private bool analyzeWaveformEnabled;
        private Visibility analyzeWaveformVisibility = Visibility.Collapsed;
        private bool analyzeWaveformForeground;

        private bool analyzeFFTEnabled;
        private Visibility analyzeFFTVisibility = Visibility.Collapsed;
        private bool analyzeFFTForeground;

        private bool logReadingsEnabled;
        private Visibility logReadingsVisibility = Visibility.Collapsed;
        private bool logReadingsForeground;

        private bool logWaveformsEnabled;
        private Visibility logWaveformsVisibility = Visibility.Collapsed;
        private bool logWaveformsForeground;

        private bool helpManualEnabled = true;
        private Visibility helpManualVisibility = Visibility.Collapsed;
        private bool helpManualForeground;

        private bool helpAboutEnabled = true;
        private Visibility helpAboutVisibility = Visibility.Collapsed;
        private bool helpAboutForeground;

#region Getter/Setter

        /// <summary>
        /// Raises change for DownloadStoredVisibility rather than for this property, because that
        /// getter collapses the item whenever this flag is false.
        /// </summary>
        public bool InstrumentCanDownloadSaved
        {
            get => instrumentCanDownloadSaved;
            set
            {
                instrumentCanDownloadSaved = value;
                RaisePropertyChanged(nameof(DownloadStoredVisibility));
            }
        }
        public bool InstrumentCanDownloadRecordings
        {
            get => instrumentCanDownloadRecordings;
            set
            {
                instrumentCanDownloadRecordings = value;
                RaisePropertyChanged(nameof(DownloadRecordingsVisibility));
            }
        }
        /// <summary>
        /// The report item's visibility and enabled getters both read this flag, so both are
        /// notified.
        /// </summary>
        public bool InstrumentCanDownloadYorktownReport
        {
            get => instrumentCanDownloadYorktownReport;
            set
            {
                instrumentCanDownloadYorktownReport = value;
                RaisePropertyChanged(nameof(DownloadYorktownReportVisibility));
                RaisePropertyChanged(nameof(DownloadYorktownReportEnabled));
            }
        }
        public bool InstrumentCanSaveReference
        {
            get => instrumentCanSaveReference;
            set
            {
                instrumentCanSaveReference = value;
                RaisePropertyChanged(nameof(this.SaveReferenceToDeviceVisibility));
            }
        }
        public bool InstrumentCanUseRemoteControl
        {
            get => instrumentCanUseRemoteControl;
            set
            {
                instrumentCanUseRemoteControl = value;
                RaisePropertyChanged(nameof(this.RemoteControlVisibility));
            }
        }
        /// <summary>
        /// Notifies DownloadReplayEnabled, whose getter requires this flag to be true.
        /// </summary>
        public bool InstrumentCanDownloadReplay
        {
            get => instrumentCanDownloadReplay;
            set
            {
                instrumentCanDownloadReplay = value;
                RaisePropertyChanged(nameof(DownloadReplayEnabled));
            }
        }
        #endregion

        //---------------------------------------------------------------
        public void ResetCapabilites()
        {
            // Applies the no-instrument capability set through the property setters rather than
            // the fields. That way every dependent visibility and enabled binding is notified.
            InstrumentCanDownloadSaved = false;
            InstrumentCanDownloadRecordings = false;
            InstrumentCanDownloadYorktownReport = false;
            InstrumentCanSaveReference = false;
            InstrumentCanUseRemoteControl = false;
            InstrumentCanDownloadReplay = true; // all except legacy
        }

        public bool MenuEnabled
        {
            get 
            { 
                return menuEnabled; 
            }
            set 
            {
                // Besides storing the master switch, the value is mirrored to the home page's
                // filter-options and unsaved-only controls.
                menuEnabled = value;
                ViewModelLocator.HomePageStatic.FilterOptionsEnabled = value;
                ViewModelLocator.HomePageStatic.ShowUnsavedOnlyEnabled = value;
                // An empty property name tells WPF bindings that every property may have changed.
                // This refreshes all the Enabled getters that fold in menuEnabled, which get no
                // change event of their own here.
                RaisePropertyChanged(string.Empty);

                // Whatever value was assigned, the main view's DownloadActiveEnabled is set true
                // on every assignment.
                ViewModelLocator.MainStatic.DownloadActiveEnabled = true;
            }
        }

        public bool ConnectRunning
        {
            get
            {
                return connectRunning;
            }
            set
            {
                connectRunning = value;
                // Raises change for ConnectEnabled, whose getter reads this flag. No event is
                // raised for ConnectRunning itself.
                RaisePropertyChanged("ConnectEnabled");
            }
        }

        public bool ConnectEnabled
        {
            get 
            { 
                // Three conditions must hold: the field, the master switch and no running attempt.
                // For example, connectEnabled true, menu on and connectRunning true gives false;
                // once ConnectRunning is cleared it gives true.
                return connectEnabled && menuEnabled && !connectRunning;
            }
            set 
            {
                connectEnabled = value;
                RaisePropertyChanged("ConnectEnabled");
            }
        }

        public bool DisconnectEnabled
        {
            get
            {
                return disconnectEnabled && menuEnabled;
            }
            set
            {
                disconnectEnabled = value;
                RaisePropertyChanged("DisconnectEnabled");
            }
        }

        /// <summary>
        /// Separate from the deviceInfo field. SetDeviceDetected writes only the field, while
        /// SaveSetupToDevice reads Id.Model from this property.
        /// </summary>
        public DetectedDeviceInfo DeviceInfo { get; set; }

        public bool HomeEnabled
        {
            get 
            {
                return homeEnabled && menuEnabled;
            }
            set 
            {
                homeEnabled = value;
                RaisePropertyChanged("HomeEnabled");
            }
        }

        public Visibility HomeVisibility
        {
            get
            {
                return homeVisibility;
            }
            set
            {
                homeVisibility = value;
                RaisePropertyChanged("HomeVisibility");
            }
        }

        public bool HomeForeground
        {
            get 
            {
                return homeForeground;
            }
            set
            {
                homeForeground = value;
                RaisePropertyChanged("HomeForeground");
            }
        }

        public RelayCommand HomeCommand { get; private set; }
        
        public Visibility ConnectVisibility
        {
            get
            {
                return connectVisibility;
            }
            set
            {
                connectVisibility = value;
                RaisePropertyChanged("ConnectVisibility");
            }
        }

        public Visibility DisconnectVisibility
        {
            get
            {
                return disconnectVisibility;
            }
            set
            {
                disconnectVisibility = value;
                RaisePropertyChanged("DisconnectVisibility");
            }
        }

        public bool ConnectForeground
        {
            get 
            {
                return connectForeground;
            }
            set
            {
                connectForeground = value;
                RaisePropertyChanged("ConnectForeground");
            }
        }

        public bool DisconnectForeground
        {
            get
            {
                return disconnectForeground;
            }
            set
            {
                disconnectForeground = value;
                RaisePropertyChanged("DisconnectForeground");
            }
        }

        /// <summary>
        /// Returns a new RelayCommand on every get, unlike the commands created once in the
        /// constructor. Each one logs the press before calling Connect.
        /// </summary>
        public RelayCommand ConnectCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    log.Debug("connect button pressed");

                    Connect();
                });
            }
        }

        public RelayCommand DisconnectCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    log.Debug("disconnect button pressed");

                    Disconnect();
                });
            }
        }
        
        public bool OpenEnabled
        {
            get 
            {
                return openEnabled && menuEnabled;
            }
            set
            {
                openEnabled = value;
                RaisePropertyChanged("OpenEnabled");
            }
        }
        
        public Visibility OpenVisibility
        {
            get
            {
                return openVisibility;
            }
            set
            {
                openVisibility = value;
                // Collapsing Open also collapses both of its submenu items. Showing Open does not
                // show them; the Open command sets them itself.
                if (value == Visibility.Collapsed)
                {
                    OpenFromDeviceVisibility = Visibility.Collapsed;
                    OpenFromFileVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("OpenVisibility");
            }
        }

        public bool OpenForeground
        {
            get 
            {
                return openForeground;
            }
            set
            {
                openForeground = value;
                RaisePropertyChanged("OpenForeground");
            }
        }
        
        public RelayCommand OpenCommand { get; private set; }

        public bool SaveEnabled
        {
            get 
            {
                return saveEnabled && menuEnabled;
            }
            set 
            {
                // In demo mode Save stays off whatever value is assigned. The setter returns
                // before its children are touched and before change is raised.
                if (ViewModelLocator.UserInterfaceControl.DemoMode)
                {
                    saveEnabled = false;
                    return;
                }
                else
                {
                    saveEnabled = value;
                    // The children derive from the value: saving to the device also needs a
                    // detected device, and saving to the database needs an available database. For
                    // example, true with no device but with a database gives SaveToDevice false,
                    // SaveToDatabase true and SaveToFile true. SaveToDeviceEnabled also passes the
                    // value on to its own two children.
                    SaveToDeviceEnabled = value && DeviceDetected;
                    SaveToDatabaseEnabled = value && DatabaseAvailable;
                    SaveToFileEnabled = value;
                }
                RaisePropertyChanged("SaveEnabled");
            }
        }
        
        public Visibility SaveVisibility
        {
            get
            {
                return saveVisibility;
            }
            set
            {
                saveVisibility = value;
                // Collapsing Save collapses its three items. SaveToDeviceVisibility in turn
                // collapses the setup and reference items.
                if (value == Visibility.Collapsed)
                {
                    SaveToDeviceVisibility = Visibility.Collapsed;
                    SaveToDatabaseVisibility = Visibility.Collapsed;
                    SaveToFileVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("SaveVisibility");
            }
        }
        
        public bool SaveForeground
        {
            get 
            {
                return saveForeground;
            }
            set
            {
                saveForeground = value;
                RaisePropertyChanged("SaveForeground");
            }
        }

        public RelayCommand SaveCommand { get; private set; }

        public bool CopyEnabled
        {
            get 
            {
                return copyEnabled && menuEnabled;
            }
            set 
            { 
                // The chained assignment runs right to left. The value goes through the
                // CopyWaveformEnabled and CopyScreenEnabled setters, raising their changes, and
                // then into the field. Demo mode forces all three false.
                if (ViewModelLocator.UserInterfaceControl.DemoMode)
                {
                    copyEnabled = CopyScreenEnabled = CopyWaveformEnabled = false;                      
                }
                else
                {
                    copyEnabled = CopyScreenEnabled = CopyWaveformEnabled = value;
                }
                RaisePropertyChanged("CopyEnabled");
            }
        }

        public Visibility CopyVisibility
        {
            get
            {
                return copyVisibility;

            }
            set
            {
                copyVisibility = value;
                if (value == Visibility.Collapsed)
                {
                    CopyScreenVisibility = Visibility.Collapsed;
                    CopyWaveformVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("CopyVisibility");
            }
        }

        public bool CopyForeground
        {
            get 
            {
                return copyForeground;
            }
            set
            {
                copyForeground = value;
                RaisePropertyChanged("CopyForeground");
            }
        }

        public RelayCommand CopyCommand { get; private set; }
        
        public bool PrintEnabled
        {
            get 
            {
                return printEnabled && menuEnabled;
            }
            set 
            {
                // Demo mode clears all five print flags. Otherwise only screen and waveform
                // printing follow the value, and the two as-report items are left for
                // EnablePrintCopyButtons to set.
                if (ViewModelLocator.UserInterfaceControl.DemoMode)
                {
                    printEnabled = PrintScreenEnabled = PrintWaveformEnabled = PrintScreenAsReportEnabled = PrintWaveformAsReportEnabled = false;
                }
                else
                {
                    printEnabled = PrintScreenEnabled = PrintWaveformEnabled = value;
                }
                RaisePropertyChanged("PrintEnabled");
            }
        }

        public Visibility PrintVisibility
        {
            get
            {
                return printVisibility;

            }
            set
            {
                printVisibility = value;
                // Collapsing Print collapses all four print items.
                if (value == Visibility.Collapsed)
                {
                    PrintScreenVisibility = Visibility.Collapsed;
                    PrintWaveformVisibility = Visibility.Collapsed;
                    PrintScreenAsReportVisibility = Visibility.Collapsed;
                    PrintWaveformAsReportVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("PrintVisibility");
            }
        }

        public bool PrintForeground
        {
            get 
            {
                return printForeground;
            }
            set
            {
                printForeground = value;
                RaisePropertyChanged("PrintForeground");
            }
        }

        public RelayCommand PrintCommand { get; private set; }

        public bool AnalyzeEnabled
        {
            get 
            {
                return analyzeEnabled && menuEnabled;
            }
            set
            {
                analyzeEnabled = value;
                RaisePropertyChanged("AnalyzeEnabled");
            }
        }

        public Visibility AnalyzeVisibility
        {
            get
            {
                return analyzeVisibility;
            }
            set
            {
                analyzeVisibility = value;
                if (value == Visibility.Collapsed)
                {
                    AnalyzeOverviewVisibility = Visibility.Collapsed;
                    AnalyzeWaveformVisibility = Visibility.Collapsed;
                    AnalyzeFFTVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("AnalyzeVisibility");
            }
        }

        public bool AnalyzeForeground
        {
            get 
            {
                return analyzeForeground;
            }
            set
            {
                analyzeForeground = value;
                RaisePropertyChanged("AnalyzeForeground");
            }
        }

        public RelayCommand AnalyzeCommand { get; private set; }

        public bool LogEnabled
        {
            get 
            {
                return logEnabled && menuEnabled;
            }
            set 
            {
                // LogEnabled cascades to both log items, so enabling Log also re-enables readings
                // and waveform logging.
                logEnabled = value;
                LogReadingsEnabled = value;
                LogWaveformsEnabled = value;
                RaisePropertyChanged("LogEnabled");
            }
        }

        public Visibility LogVisibility
        {
            get
            {
                return logVisibility;
            }
            set
            {
                logVisibility = value;
                if (value == Visibility.Collapsed)
                {
                    LogReadingsVisibility = Visibility.Collapsed;
                    LogWaveformsVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("LogVisibility");
            }
        }

        public bool LogForeground
        {
            get 
            {
                return logForeground;
            }
            set
            {
                logForeground = value;
                RaisePropertyChanged("LogForeground");
            }
        }

        public RelayCommand LogCommand { get; private set; }

        public bool RemoteControlEnabled
        {
            get 
            {
                return remoteControlEnabled && menuEnabled;
            }
            set
            {
                remoteControlEnabled = value;
                RaisePropertyChanged("RemoteControlEnabled");
            }
        }

        public Visibility RemoteControlVisibility
        {
            get
            {
                // The capability overrides the stored value. Without remote-control capability the
                // item is collapsed whatever was set, and the stored value shows again once the
                // capability is set.
                return instrumentCanUseRemoteControl == false
                    ? Visibility.Collapsed
                    : this.remoteControlVisibility;
            }
            set
            {
                remoteControlVisibility = value;
                RaisePropertyChanged("RemoteControlVisibility");
            }
        }

        public bool RemoteControlForeground
        {
            get 
            {
                return remoteControlForeground;
            }
            set
            {
                remoteControlForeground = value;
                RaisePropertyChanged("RemoteControlForeground");
            }
        }

        public RelayCommand RemoteControlCommand { get; private set; }

        public bool ConfigurationEnabled
        {
            get 
            {
                return configurationEnabled && menuEnabled;
            }
            set
            {
                configurationEnabled = value;
                RaisePropertyChanged("ConfigurationEnabled");
            }
        }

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

        public bool ConfigurationForeground
        {
            get 
            {
                return configurationForeground;
            }
            set
            {
                configurationForeground = value;
                RaisePropertyChanged("ConfigurationForeground");
            }
        }

        public RelayCommand ConfigurationCommand { get; private set; }

        public bool HelpEnabled
        {
            get 
            {
                return helpEnabled && menuEnabled;
            }
            set 
            {
                helpEnabled = value;
                HelpManualEnabled = value;
                HelpAboutEnabled = value;
                RaisePropertyChanged("HelpEnabled");
            }
        }

        public Visibility HelpVisibility
        {
            get
            {
                return helpVisibility;

            }
            set
            {
                helpVisibility = value;
                // Collapsing Help also collapses the manual, about and troubleshooting items.
                if (value == Visibility.Collapsed)
                {
                    HelpManualVisibility = Visibility.Collapsed;
                    HelpAboutVisibility = Visibility.Collapsed;
                    TroubleshootingVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("HelpVisibility");
            }
        }

        public bool HelpForeground
        {
            get 
            {
                return helpForeground;
            }
            set
            {
                helpForeground = value;
                RaisePropertyChanged("HelpForeground");
            }
        }
        
        public RelayCommand HelpCommand { get; private set; }

        public bool ExitEnabled
        {
            get 
            {
                return exitEnabled && menuEnabled;
            }
            set 
            {
                exitEnabled = value;
                RaisePropertyChanged("ExitEnabled");
            }
        }

        public Visibility ExitVisibility
        {
            get
            {
                return exitVisibility;
            }
            set
            {
                exitVisibility = value;
                RaisePropertyChanged("ExitVisibility");
            }
        }

        public bool ExitForeground
        {
            get 
            {
                return exitForeground;
            }
            set
            {
                exitForeground = value;
                RaisePropertyChanged("ExitForeground");
            }
        }
        
        public RelayCommand ExitCommand { get; private set; }

        public bool OpenFromDeviceEnabled
        {
            get 
            {
                return openFromDeviceEnabled && menuEnabled;
            }
            set 
            {
                openFromDeviceEnabled = value;
                RaisePropertyChanged("OpenFromDeviceEnabled");
            }
        }

        public Visibility OpenFromDeviceVisibility
        {
            get
            {
                return openFromDeviceVisibility;
            }
            set
            {
                openFromDeviceVisibility = value;
                // Collapsing open-from-device cascades to the download items. Because of this,
                // CollapseAll also hides the download items it does not list itself.
                if (value == Visibility.Collapsed)
                {
                    DownloadActiveVisibility = Visibility.Collapsed;
                    DownloadReplayVisibility = Visibility.Collapsed;
                    DownloadStoredVisibility = Visibility.Collapsed;
                    DownloadRecordingsVisibility = Visibility.Collapsed;
                    downloadYorktownReportVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("OpenFromDeviceVisibility");
            }
        }

        public bool OpenFromDeviceForeground
        {
            get
            {
                return openFromDeviceForeground;
            }
            set
            {
                openFromDeviceForeground = value;
                RaisePropertyChanged("OpenFromDeviceForeground");
            }
        }

        public RelayCommand OpenFromDeviceCommand { get; private set; }

        public bool DownloadActiveEnabled
        {
            get 
            {
                return downloadActiveEnabled && menuEnabled;
            }
            set
            {
                downloadActiveEnabled = value;
                RaisePropertyChanged("DownloadActiveEnabled");
            }
        }

        public Visibility DownloadActiveVisibility
        {
            get
            {
                return downloadActiveVisibility;
            }
            set
            {
                downloadActiveVisibility = value;
                RaisePropertyChanged("DownloadActiveVisibility");
            }
        }

        public bool DownloadActiveForeground
        {
            get
            {
                return downloadActiveForeground;
            }
            set
            {
                downloadActiveForeground = value;
                RaisePropertyChanged("DownloadActiveForeground");
            }
        }

        public RelayCommand DownloadActiveCommand { get; private set; }

        public bool DownloadReplayEnabled
        {
            get 
            {
                // Needs the master switch, the replay capability and the item's own flag all to be
                // true.
                return menuEnabled && instrumentCanDownloadReplay && downloadReplayEnabled;
            }
            set
            {
                RaisePropertyChanged("DownloadReplayEnabled");
            }
        }

        public Visibility DownloadReplayVisibility
        {
            get
            {
                // Without replay capability the item is collapsed whatever OpenFromDevice set. The
                // stored value shows through again once the capability is true.
                return false == this.instrumentCanDownloadReplay
                    ? Visibility.Collapsed
                    : this.downloadReplayVisibility;
            }
            set
            {
                downloadReplayVisibility = value;
                RaisePropertyChanged("DownloadReplayVisibility");
            }
        }

        public bool DownloadReplayForeground
        {
            get
            {
                return downloadReplayForeground;
            }
            set
            {
                downloadReplayForeground = value;
                RaisePropertyChanged("DownloadReplayForeground");
            }
        }

        public RelayCommand DownloadReplayCommand { get; private set; }

        public bool DownloadStoredEnabled
        {
            get 
            {
                // Needs only the master switch and its own flag. The saved-download capability is
                // checked by the visibility getter instead.
                return menuEnabled && downloadStoredEnabled;
            }
            set 
            {
                RaisePropertyChanged("DownloadStoredEnabled");
            }
        }

        public Visibility DownloadStoredVisibility
        {
            get
            {
                // Same capability override as replay, keyed on instrumentCanDownloadSaved.
                return instrumentCanDownloadSaved == false
                    ? Visibility.Collapsed
                    : this.downloadStoredVisibility;
            }
            set
            {
                downloadStoredVisibility = value;
                RaisePropertyChanged("DownloadStoredVisibility");
            }
        }

        public bool DownloadStoredForeground
        {
            get
            {
                return downloadStoredForeground;
            }
            set
            {
                downloadStoredForeground = value;
                RaisePropertyChanged("DownloadStoredForeground");
            }
        }

        public RelayCommand DownloadStoredCommand { get; private set; }

        public bool DownloadRecordingEnabled
        {
            get 
            {
                // Like stored downloads, enabled needs only the master switch and its flag, and
                // visibility carries the recordings capability.
                return menuEnabled && downloadRecordingEnabled;
            }
            set
            {
                RaisePropertyChanged("DownloadRecordingEnabled");
            }
        }

        public Visibility DownloadRecordingsVisibility
        {
            get
            {
                // Collapsed whenever the instrument cannot download recordings, whatever
                // OpenFromDevice set.
                return instrumentCanDownloadRecordings == false
                    ? Visibility.Collapsed
                    : this.downloadRecordingsVisibility;
            }
            set
            {
                downloadRecordingsVisibility = value;
                RaisePropertyChanged("DownloadRecordingsVisibility");
            }
        }

        public RelayCommand DownloadRecordingCommand { get; private set; }

        public bool DownloadYorktownReportEnabled
        {
            get
            {
                // Requires the master switch, the item's own flag and the report capability. The
                // capability setter notifies this property as well.
                return menuEnabled
                    && downloadYorktownReportEnabled
                    && InstrumentCanDownloadYorktownReport;
            }
            set
            {
                downloadYorktownReportEnabled = value;
                RaisePropertyChanged(nameof(DownloadYorktownReportEnabled));
            }
        }

        public Visibility DownloadYorktownReportVisibility
        {
            get
            {
                return false == instrumentCanDownloadYorktownReport
                    ? Visibility.Collapsed
                    : this.downloadYorktownReportVisibility;
            }
            set
            {
                downloadYorktownReportVisibility = value;
                RaisePropertyChanged(nameof(DownloadYorktownReportVisibility));
            }
        }

        public bool DownloadYorktownReportForeground
        {
            get
            {
                return downloadYorktownReportForeground;
            }
            set
            {
                downloadYorktownReportForeground = value;
                RaisePropertyChanged(nameof(this.DownloadYorktownReportForeground));
            }
        }

        public RelayCommand DownloadYorktownReportCommand
        {
            get
            {
                // Builds a new command on each get. If deviceInfo.IsT190Series3Wireless() is true,
                // only the warning is shown. Otherwise the selection is emptied, DownloadStored is
                // highlighted, the whole menu is disabled and the report list download is started.
                return new RelayCommand(() =>
                {
                    // Check before disabling the menu.
                    if (this.deviceInfo?.IsT190Series3Wireless() ?? false)
                    {
                        // This is not supported in T190 Series 3 WiFi models.
                        ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, "NotAvailableOnWifi", true);
                        return;
                    }

                    ViewModelLocator.HomePageStatic.ResetSelectedList();  // Empty list to DownloadStoredSnapshot.

                    DeselectAllButtons();
                    DownloadStoredForeground = true;
                    // Written to the field directly, so no event is raised. The MenuEnabled
                    // assignment just after raises change for all properties, which refreshes this
                    // binding too.
                    this.openFromDeviceEnabled = false;
                    ViewModelLocator.MenuStatic.MenuEnabled = false;
                    // Called after the menu is disabled, so the menu is already greyed when the
                    // report list download starts. CollapseAll then closes the open submenus.
                    ViewModelLocator.UserInterfaceControl.DownloadReportList();
                    CollapseAll();
                });
            }
        }

        public bool OpenFromFileEnabled
        {
            get 
            {
                return openFromFileEnabled && menuEnabled;
            }
            set 
            {
                openFromFileEnabled = value;
                RaisePropertyChanged("OpenFromFileEnabled");
            }
        }

        public Visibility OpenFromFileVisibility
        {
            get 
            {
                return openFromFileVisibility;
            }
            set 
            {
                openFromFileVisibility = value;
                RaisePropertyChanged("OpenFromFileVisibility");
            }
        }

        public bool OpenFromFileForeground
        {
            get
            {
                return openFromFileForeground;
            }
            set
            {
                openFromFileForeground = value;
                RaisePropertyChanged("OpenFromFileForeground");
            }
        }

        public RelayCommand OpenFileCommand { get; private set; }

        public bool SaveToDeviceEnabled
        {
            get 
            {
                return saveToDeviceEnabled && menuEnabled;
            }
            set
            {
                // Setting this also passes the same value to the setup and reference items. The
                // reference setter may still store false after checking the selection.
                saveToDeviceEnabled = value;
                SaveSetupToDeviceEnabled = value;
                SaveReferenceToDeviceEnabled = value;
                RaisePropertyChanged("SaveToDeviceEnabled");
            }
        }

        public Visibility SaveToDeviceVisibility
        {
            get
            {
                return saveToDeviceVisibility;
            }
            set
            {
                saveToDeviceVisibility = value;
                // Collapsing device saving collapses its two children.
                if (value == Visibility.Collapsed)
                {
                    SaveSetupToDeviceVisibility = Visibility.Collapsed;
                    SaveReferenceToDeviceVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("SaveToDeviceVisibility");
            }
        }

        public bool SaveToDeviceForeground
        {
            get
            {
                return saveToDeviceForeground;
            }
            set
            {
                saveToDeviceForeground = value;
                RaisePropertyChanged("SaveToDeviceForeground");
            }
        }

        public RelayCommand SaveToDeviceCommand { get; private set; }

        public bool SaveSetupToDeviceEnabled
        {
            get 
            {
                return saveSetupToDeviceEnabled && menuEnabled;
            }
            set
            {
                saveSetupToDeviceEnabled = value;
                RaisePropertyChanged("SaveSetupToDeviceEnabled");
            }
        }

        public Visibility SaveSetupToDeviceVisibility
        {
            get
            {
                return saveSetupToDeviceVisibility;
            }
            set
            {
                saveSetupToDeviceVisibility = value;
                RaisePropertyChanged("SaveSetupToDeviceVisibility");
            }
        }

        public bool SaveSetupToDeviceForeground
        {
            get
            {
                return saveSetupToDeviceForeground;
            }
            set
            {
                saveSetupToDeviceForeground = value;
                RaisePropertyChanged("SaveSetupToDeviceForeground");
            }
        }

        public RelayCommand SaveSetupToDeviceCommand { get; private set; }

        public bool SaveReferenceToDeviceEnabled
        {
            get
            {
                return saveReferenceToDeviceEnabled && menuEnabled;
            }
            set
            {
                // Enabling depends on the current selection; disabling always stores false.
                if (value)
                {
                    var enableExport = false;
                    var snapshots = ViewModelLocator.HomePageStatic.SelectedSnapshotModels;

                    // Only the first selected snapshot is inspected. With no selection the result
                    // stays false.
                    if (snapshots.Count > 0)
                    {
                        foreach (var waveform in snapshots[0].Snapshot.Waveforms)
                        {
                            // A waveform qualifies when its TraceId is a multiple of 10. For
                            // example, ids 11 and 20 give true, while ids 11 and 12 give false.
                            // The loop keeps going after a match, but the result cannot change
                            // back.
                            if (waveform.TraceId % 10 == 0)
                            {
                                enableExport = true;
                            }
                        }
                    }

                    // Stores the result of the check rather than the assigned true, so setting
                    // true can leave the item disabled.
                    saveReferenceToDeviceEnabled = enableExport;
                    RaisePropertyChanged("SaveReferenceToDeviceEnabled");
                }
                else
                {
                    saveReferenceToDeviceEnabled = value;
                    RaisePropertyChanged("SaveReferenceToDeviceEnabled");
                }
            }
        }

        public Visibility SaveReferenceToDeviceVisibility
        {
            get
            {
                // Without the save-reference capability the item is collapsed whatever is stored.
                return instrumentCanSaveReference
                    ? this.saveReferenceToDeviceVisibility
                    : Visibility.Collapsed;
            }

            set
            {
                saveReferenceToDeviceVisibility = value;
                RaisePropertyChanged("SaveReferenceToDeviceVisibility");
            }
        }

        public bool SaveReferenceToDeviceForeground
        {
            get 
            {
                return saveReferenceToDeviceForeground;
            }
            set
            {
                saveReferenceToDeviceForeground = value;
                RaisePropertyChanged("SaveReferenceToDeviceForeground");
            }
        }

        public RelayCommand SaveReferenceToDeviceCommand { get; private set; }

        public bool SaveToDatabaseEnabled
        {
            get
            {
                return saveToDatabaseEnabled && menuEnabled;
            }
            set
            {
                saveToDatabaseEnabled = value;
                RaisePropertyChanged("SaveToDatabaseEnabled");
            }
        }

        public bool SaveToDatabaseForeground
        {
            get
            {
                return saveToDatabaseForeground;
            }
            set
            {
                saveToDatabaseForeground = value;
                RaisePropertyChanged("SaveToDatabaseForeground");
            }
        }

        public Visibility SaveToDatabaseVisibility
        {
            get
            {
                return saveToDatabaseVisibility;
            }
            set
            {
                saveToDatabaseVisibility = value;
                RaisePropertyChanged("SaveToDatabaseVisibility");
            }
        }

        public RelayCommand SaveToDatabaseCommand { get; private set; }

        public bool SaveToFileEnabled
        {
            get 
            {
                return saveToFileEnabled && menuEnabled;
            }
            set 
            {
                saveToFileEnabled = value;
                RaisePropertyChanged("SaveToFileEnabled");
            }
        }
        
        public Visibility SaveToFileVisibility
        {
            get 
            {
                return saveToFileVisibility;
            }
            set 
            {
                saveToFileVisibility = value;
                RaisePropertyChanged("SaveToFileVisibility");
            }
        }
        
        public bool SaveToFileForeground
        {
            get 
            {
                return saveToFileForeground;
            }
            set 
            {
                saveToFileForeground = value;
                RaisePropertyChanged("SaveToFileForeground");
            }
        }

        public RelayCommand SaveToFileCommand { get; private set; }

        public bool CopyScreenEnabled
        {
            get 
            {
                return copyScreenEnabled && menuEnabled;
            }
            set 
            {
                copyScreenEnabled = value;
                RaisePropertyChanged("CopyScreenEnabled");
            }
        }
        
        public Visibility CopyScreenVisibility
        {
            get 
            {
                return copyScreenVisibility;
            }
            set
            {
                copyScreenVisibility = value;
                RaisePropertyChanged("CopyScreenVisibility");
            }
        }

        public bool CopyScreenForeground
        {
            get 
            {
                return copyScreenForeground;
            }
            set 
            {
                copyScreenForeground = value;
                RaisePropertyChanged("CopyScreenForeground");
            }
        }

        public RelayCommand CopyScreenCommand { get; private set; }

        public bool CopyWaveformEnabled
        {
            get 
            {
                return copyWaveformEnabled && menuEnabled;
            }
            set 
            {
                copyWaveformEnabled = value;
                RaisePropertyChanged("CopyWaveformEnabled");
            }
        }
        
        public Visibility CopyWaveformVisibility
        {
            get 
            {
                return copyWaveformVisibility;
            }
            set 
            {
                copyWaveformVisibility = value;
                RaisePropertyChanged("CopyWaveformVisibility");
            }
        }
        
        public bool CopyWaveformForeground
        {
            get 
            {
                return copyWaveformForeground;
            }
            set 
            {
                copyWaveformForeground = value;
                RaisePropertyChanged("CopyWaveformForeground");
            }
        }

        public bool PrintScreenEnabled
        {
            get 
            {
                return printScreenEnabled && menuEnabled;
            }
            set 
            {
                printScreenEnabled = value;
                RaisePropertyChanged("PrintScreenEnabled");
            }
        }

        public Visibility PrintScreenVisibility
        {
            get 
            {
                return printScreenVisibility;
            }
            set 
            {
                printScreenVisibility = value;
                RaisePropertyChanged("PrintScreenVisibility");
            }
        }

        public bool PrintScreenForeground
        {
            get 
            {
                return printScreenForeground;
            }
            set 
            {
                printScreenForeground = value;
                RaisePropertyChanged("PrintScreenForeground");
            }
        }

        public RelayCommand PrintScreenCommand { get; private set; }

        public bool PrintWaveformEnabled
        {
            get 
            {
                return printWaveformEnabled && menuEnabled;
            }
            set
            {
                printWaveformEnabled = value;
                RaisePropertyChanged("PrintWaveformEnabled");
            }
        }

        public Visibility PrintWaveformVisibility
        {
            get 
            {
                return printWaveformVisibility;
            }
            set 
            {
                printWaveformVisibility = value;
                RaisePropertyChanged("PrintWaveformVisibility");
            }
        }
        
        public bool PrintWaveformForeground
        {
            get 
            {
                return printWaveformForeground;
            }
            set 
            {
                printWaveformForeground = value;
                RaisePropertyChanged("PrintWaveformForeground");
            }
        }

        //--- PrintWaveformCommand ---
        public RelayCommand PrintWaveformCommand
        {
            get
            {
                // Builds a new command on each get. It highlights waveform printing and fills
                // header, footer and logo into a fresh PrintData. It then prints the home page
                // selection only when that list has at least one item.
                return new RelayCommand(() =>
                {
                    // Handle Visual
                    DeselectAllButtons();
                    PrintWaveformForeground = true;

                    // Handle Prints
                    PrintData printData = new PrintData();
                    CheckCustomPrintParameters(ref printData);
                    try
                    {
                        List<SnapshotModel> snapshotListForPrint = ViewModelLocator.HomePageStatic.SelectedSnapshotModels;
                        if (snapshotListForPrint.Any())
                        {
                            printData.PrintWaveform(snapshotListForPrint);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unwraps to the innermost exception so the reported text is the root
                        // cause and not a wrapper's message. The other print commands use the same
                        // pattern.
                        while (ex.InnerException != null)
                        {
                            ex = ex.InnerException;
                        }
                        ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", ex.Message, false);
                    }
                });
            }
        }

        public bool PrintScreenAsReportEnabled
        {
            get
            {
                return printScreenAsReportEnabled && menuEnabled;
            }
            set
            {
                printScreenAsReportEnabled = value;
                RaisePropertyChanged("PrintScreenAsReportEnabled");
            }
        }

        public Visibility PrintScreenAsReportVisibility
        {
            get
            {
                return printScreenAsReportVisibility;
            }
            set
            {
                printScreenAsReportVisibility = value;
                RaisePropertyChanged("PrintScreenAsReportVisibility");
            }
        }

        public bool PrintScreenAsReportForeground
        {
            get
            {
                return printScreenAsReportForeground;
            }
            set
            {
                printScreenAsReportForeground = value;
                RaisePropertyChanged("PrintScreenAsReportForeground");
            }
        }

        public RelayCommand PrintScreenAsReportCommand { get; private set; }

        public bool PrintWaveformAsReportEnabled
        {
            get
            {
                return printWaveformAsReportEnabled && menuEnabled;
            }
            set
            {
                printWaveformAsReportEnabled = value;
                RaisePropertyChanged("PrintWaveformAsReportEnabled");
            }
        }

        public Visibility PrintWaveformAsReportVisibility
        {
            get
            {
                return printWaveformAsReportVisibility;
            }
            set
            {
                printWaveformAsReportVisibility = value;
                RaisePropertyChanged("PrintWaveformAsReportVisibility");
            }
        }

        public bool PrintWaveformAsReportForeground
        {
            get
            {
                return printWaveformAsReportForeground;
            }
            set
            {
                printWaveformAsReportForeground = value;
                RaisePropertyChanged("PrintWaveformAsReportForeground");
            }
        }

        public RelayCommand PrintWaveformAsReportCommand { get; private set; }

        public bool AnalyzeOverviewEnabled
        {
            get 
            {
                return analyzeOverviewEnabled && menuEnabled;
            }
            set 
            {
                analyzeOverviewEnabled = value;
                RaisePropertyChanged("AnalyzeOverviewEnabled");
            }
        }

        public Visibility AnalyzeOverviewVisibility
        {
            get 
            {
                return analyzeOverviewVisibility;
            }
            set
            {
                analyzeOverviewVisibility = value;
                RaisePropertyChanged("AnalyzeOverviewVisibility");
            }
        }

        public bool AnalyzeOverviewForeground
        {
            get 
            {
                return analyzeOverviewForeground;
            }
            set
            {
                analyzeOverviewForeground = value;
                RaisePropertyChanged("AnalyzeOverviewForeground");
            }
        }

        public RelayCommand AnalyzeOverviewCommand { get; private set; }

        public bool AnalyzeWaveformEnabled
        {
            get 
            {
                return analyzeWaveformEnabled && menuEnabled;
            }
            set 
            {
                analyzeWaveformEnabled = value;
                RaisePropertyChanged("AnalyzeWaveformEnabled");;
            }
        }

        public Visibility AnalyzeWaveformVisibility
        {
            get 
            {
                return analyzeWaveformVisibility;
            }
            set 
            {
                analyzeWaveformVisibility = value;
                RaisePropertyChanged("AnalyzeWaveformVisibility");
            }
        }

        public bool AnalyzeWaveformForeground
        {
            get 
            {
                return analyzeWaveformForeground;
            }
            set 
            {
                analyzeWaveformForeground = value;
                RaisePropertyChanged("AnalyzeWaveformForeground");
            }
        }

        public RelayCommand AnalyzeWaveformCommand { get; private set; }

        public bool AnalyzeFFTEnabled
        {
            get
            {
                return false;
            }
            set 
            {
                analyzeFFTEnabled = value;
                RaisePropertyChanged("AnalyzeFFTEnabled");
            }
        }

        public Visibility AnalyzeFFTVisibility
        {
            get 
            {
                return Visibility.Collapsed;
            }
            set 
            {
                analyzeFFTVisibility = value;
                RaisePropertyChanged("AnalyzeFFTVisibility");
            }
        }

        public bool AnalyzeFFTForeground
        {
            get 
            {
                return analyzeFFTForeground;
            }
            set 
            {
                analyzeFFTForeground = value;
                RaisePropertyChanged("AnalyzeFFTForeground");
            }
        }

        public RelayCommand AnalyzeFFTCommand { get; private set; }

        public bool LogReadingsEnabled
        {
            get 
            {
                return logReadingsEnabled && menuEnabled;
            }
            set 
            {
                logReadingsEnabled = value;
                RaisePropertyChanged("LogReadingsEnabled");
            }
        }

        public Visibility LogReadingsVisibility
        {
            get 
            {
                return logReadingsVisibility;
            }
            set 
            {
                logReadingsVisibility = value;
                RaisePropertyChanged("LogReadingsVisibility");
            }
        }

        public bool LogReadingsForeground
        {
            get 
            {
                return logReadingsForeground;
            }
            set 
            {
                logReadingsForeground = value;
                RaisePropertyChanged("LogReadingsForeground");
            }
        }

        public RelayCommand LogReadingsCommand { get; private set; }

        public bool LogWaveformsEnabled
        {
            get 
            {
                return logWaveformsEnabled && menuEnabled;
            }
            set
            {
                logWaveformsEnabled = value;
                RaisePropertyChanged("LogWaveformsEnabled");
            }
        }

        public Visibility LogWaveformsVisibility
        {
            get 
            {
                return logWaveformsVisibility;
            }
            set 
            {
                logWaveformsVisibility = value;
                RaisePropertyChanged("LogWaveformsVisibility");
            }
        }

        public bool LogWaveformsForeground
        {
            get 
            {
                return logWaveformsForeground;
            }
            set 
            {
                logWaveformsForeground = value;
                RaisePropertyChanged("LogWaveformsForeground");
            }
        }

        public RelayCommand LogWaveformsCommand { get; private set; }

        public bool HelpManualEnabled
        {
            get 
            {
                return helpManualEnabled && menuEnabled;
            }
            set 
            {
                helpManualEnabled = value;
                RaisePropertyChanged("HelpManualEnabled");
            }
        }

        public Visibility HelpManualVisibility
        {
            get 
            {
                return helpManualVisibility;
            }
            set 
            {
                helpManualVisibility = value;
                RaisePropertyChanged("HelpManualVisibility");
            }
        }

        public bool HelpManualForeground
        {
            get 
            {
                return helpManualForeground;
            }
            set 
            {
                helpManualForeground = value;
                RaisePropertyChanged("HelpManualForeground");
            }
        }

        public RelayCommand HelpManualCommand { get; private set; }

        public bool HelpAboutEnabled
        {
            get 
            {
                return helpAboutEnabled && menuEnabled;
            }
            set 
            {
                helpAboutEnabled = value;
                RaisePropertyChanged("HelpAboutEnabled");
            }
        }

        private bool troubleshootingEnabled = true;
        public bool TroubleshootingEnabled
        {
            get
            {
                return troubleshootingEnabled && menuEnabled;
            }
            set
            {
                Set(ref troubleshootingEnabled, value, nameof(TroubleshootingEnabled));
            }
        }

        private bool IsDeveloperMode => false;

        private Visibility troubleshootingVisibility = Visibility.Collapsed;
        public Visibility TroubleshootingVisibility
        {
            get
            {
                return troubleshootingVisibility;
            }
            set
            {
                Set(ref troubleshootingVisibility, value, nameof(TroubleshootingVisibility));
            }
        }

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

        private bool troubleshootingForeground;
        public bool TroubleshootingForeground
        {
            get
            {
                return troubleshootingForeground;
            }
            set
            {
                Set(ref troubleshootingForeground, value, nameof(TroubleshootingForeground));
            }
        }

        /// <summary>
        /// Read from Registry.Troubleshoot on every get. No change is raised, so a binding sees the
        /// value as it was when it read it.
        /// </summary>
        public bool TroubleshootWindowEnabledForCustomer
        {
            get
            {
                return Registry.Troubleshoot;
            }
        }

        public bool HelpAboutForeground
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

        public RelayCommand HelpAboutCommand { get; private set; }
        
        //-------------------------------------------------------------------

        public MenuViewModel()
        {
            // Wire up the commands
            // MenuView
            HomeCommand = new RelayCommand(Home);
            // The commands for the menu buttons are created once here. Connect, Disconnect,
            // CopyWaveform, PrintWaveform, the report download, Troubleshooting and the debugging
            // commands are instead getters that build a new command on each read.
            OpenCommand = new RelayCommand(Open);
            SaveCommand = new RelayCommand(Save);
            CopyCommand = new RelayCommand(Copy);
            PrintCommand = new RelayCommand(Print);
            AnalyzeCommand = new RelayCommand(Analyze);
            LogCommand = new RelayCommand(Log);
            RemoteControlCommand = new RelayCommand(RemoteControl);
            ConfigurationCommand = new RelayCommand(Configuration);
            HelpCommand = new RelayCommand(Help);
            ExitCommand = new RelayCommand(Exit);
            // OpenMenu
            OpenFromDeviceCommand = new RelayCommand(OpenFromDevice);
            DownloadActiveCommand = new RelayCommand(DownloadActive);
            DownloadReplayCommand = new RelayCommand(DownloadReplay);
            DownloadStoredCommand = new RelayCommand(DownloadStored);
            DownloadRecordingCommand = new RelayCommand(DownloadRecordings);
            OpenFileCommand = new RelayCommand(OpenFromFile);
            // SaveMenu
            SaveToDeviceCommand = new RelayCommand(SaveToDevice);
            SaveSetupToDeviceCommand = new RelayCommand(SaveSetupToDevice);
            SaveReferenceToDeviceCommand = new RelayCommand(SaveReferenceToDevice);
            SaveToDatabaseCommand = new RelayCommand(SaveToDatabase);
            SaveToFileCommand = new RelayCommand(SaveToFile);
            // CopyMenu
            CopyScreenCommand = new RelayCommand(CopyScreen);
            // PrintMenu
            PrintScreenCommand = new RelayCommand(PrintScreen);
            PrintScreenAsReportCommand = new RelayCommand(PrintScreenAsReport);
            PrintWaveformAsReportCommand = new RelayCommand(PrintWaveformAsReport);
            // AnalyzeMenu
            AnalyzeOverviewCommand = new RelayCommand(AnalyzeOverview);
            AnalyzeWaveformCommand = new RelayCommand(AnalyzeWaveform);
            AnalyzeFFTCommand = new RelayCommand(AnalyzeFFT);
            // LogMenu
            LogReadingsCommand = new RelayCommand(LogReadings);
            LogWaveformsCommand = new RelayCommand(LogWaveforms);
            // HelpMenu
            HelpManualCommand = new RelayCommand(HelpManual);
            HelpAboutCommand = new RelayCommand(HelpAbout);

            // Starts with only Home highlighted.
            DeselectAllButtons();
            HomeForeground = true;      

            //--- Register Method ---
            WeakReferenceMessenger.Default.Register<CorruptedSnapshotMsg>(this, OnCorrupterSnapshot);
        }
        /// <summary>
        /// Handler for CorruptedSnapshotMsg, registered in the constructor with the weak-reference
        /// messenger, so the registration alone does not keep this view model alive. It goes Home,
        /// which resets the menus and shows the home page, then sends an InvalidData warning with
        /// no exception attached.
        /// </summary>
        private void OnCorrupterSnapshot(object recipient, TORRAFEN.Common.Messages.CorruptedSnapshotMsg message)
        {
            Home();

            WeakReferenceMessenger.Default.Send(new DisplayWarningMsg("InvalidData", null));
        }
        public void SetDeviceDetected(DetectedDeviceInfo deviceInfo)
        {
            // A null info means no device. Disconnect calls this with null, and the readiness
            // setters call it again with the stored info.
            bool detected = (deviceInfo != null);
            deviceDetected = detected;
            this.deviceInfo = deviceInfo;
            
            //--- gray all device related buttons ---
            ConnectEnabled = !detected && LoggingReady && remoteControlReady;
            DisconnectEnabled = detected && LoggingReady && remoteControlReady;
            OpenFromDeviceEnabled = detected && LoggingReady && remoteControlReady;
            RemoteControlEnabled = detected && LoggingReady && remoteControlReady;
            LogEnabled = detected && LoggingReady;
            // SaveEnabled here is the getter, which already includes menuEnabled, so a greyed menu
            // at this moment stores false for SaveToDevice. The setter also updates the setup and
            // reference items.
            SaveToDeviceEnabled = detected && SaveEnabled && LoggingReady && remoteControlReady;

            // Connect and Disconnect swap visibility according to detection.
            ConnectVisibility = detected ? Visibility.Collapsed : Visibility.Visible;
            DisconnectVisibility = detected ? Visibility.Visible : Visibility.Collapsed;
            RaisePropertyChanged(nameof(DeviceDetected));
        }

        /// <summary>
        /// Read-only view of the field that SetDeviceDetected writes; that method raises change for
        /// this property.
        /// </summary>
        public bool DeviceDetected => deviceDetected;

        /// <summary>
        /// Read through to ViewModelLocator on every get; no change is raised from here.
        /// </summary>
        public bool DatabaseAvailable => ViewModelLocator.DatabaseAvailable;

        public bool DeviceReady
        {
            get { return deviceReady; }
            set 
            {
                deviceReady = value;
                // The device items are recomputed from the new value, detection and both readiness
                // flags. For example, value false turns all three off whatever else holds. No
                // change is raised for DeviceReady itself.
                OpenFromDeviceEnabled = value && DeviceDetected && LoggingReady && remoteControlReady;
                RemoteControlEnabled = value && DeviceDetected && LoggingReady && remoteControlReady;
                LogEnabled = value && DeviceDetected && LoggingReady && remoteControlReady;

                // lower window download settings
                ViewModelLocator.MainStatic.DownloadActiveEnabled = value;

                // Demo mode with simulated data overrides the result, so these two items stay
                // usable without a device.
                if (ViewModelLocator.UserInterfaceControl.DemoMode && simulateData)
                {
                    OpenFromDeviceEnabled = true;
                    LogEnabled = true;
                }
            }
        }

        public bool LoggingReady
        {
            get
            {
                return loggingReady;
            }
            set
            {
                // Order matters here. LogEnabled follows the value first, then SetDeviceDetected
                // and the DeviceReady reassignment recompute it, and the last assignment wins. For
                // example, value true with the device detected and ready and remote control ready
                // ends with Log true; with remote control busy it ends false.
                loggingReady = value;
                LogEnabled = value;                
                SetDeviceDetected(deviceInfo);
                // Reassigning the current value runs the DeviceReady setter again, so the device
                // items are rebuilt under the new logging state.
                DeviceReady = deviceReady;
                NumberOfSelectedSnapshots = numberOfSelectedSnapshots;
                // Open, Home, Help and Configuration follow logging readiness directly.
                OpenEnabled = value;
                HomeEnabled = value;
                HelpEnabled = value;
                ConfigurationEnabled = value;
                // When logging stops, copy and print are switched off and their items collapsed.
                // When it returns true they are not turned back on here.
                if(!value)
                {
                    EnablePrintCopyButtons(false, false, false);
                }
            }
        }

        public bool RemoteControlReady
        {
            get
            {
                return remoteControlReady;
            }
            set
            {
                // Does the same rebuild as LoggingReady, but for remote-control readiness. The
                // stored device info and DeviceReady are applied again so that flags computed
                // under the old state are replaced.
                remoteControlReady = value;
                RemoteControlEnabled = value;
                SetDeviceDetected(deviceInfo);
                DeviceReady = deviceReady;
                NumberOfSelectedSnapshots = numberOfSelectedSnapshots;
                OpenEnabled = value;
                // Home is set enabled whatever the value, so it stays available while remote
                // control is active.
                HomeEnabled = true;
                HelpEnabled = value;
                ConfigurationEnabled = value;
            }
        }
        
        public int NumberOfSelectedSnapshots
        {
            get
            {
                return numberOfSelectedSnapshots;
            }
            set
            {
                numberOfSelectedSnapshots = value;
            }
        }

        public bool SimulateData
        {
            get
            {
                return simulateData;
            }
            set
            {
                // Turning simulation on in demo mode enables OpenFromDevice and Log at once.
                // Turning it off changes nothing until DeviceReady or SetDeviceDetected runs
                // again.
                simulateData = value;
                if (ViewModelLocator.UserInterfaceControl.DemoMode && simulateData)
                {
                    OpenFromDeviceEnabled = true;
                    LogEnabled = true;
                }
            }
        }
        //-----------------------------------------------------------------
        //-----------------------------------------------------------------
        //Menu Activities
        public void TryToConnect()
        {
            //Splashscreen pushed connect
            DeselectAllButtons();
            // Uses the same steps and order as Connect, differing only in setting SilentConnect
            // true. The steps are: highlight, mark connecting (ConnectEnabled then reads false),
            // tell the main view detection has started, then ask the control layer to connect.
            ConnectForeground = true;
            ViewModelLocator.MenuStatic.ConnectRunning = true;
            ViewModelLocator.MainStatic.OnDeviceDetecting();
            ViewModelLocator.SilentConnect = true;
            ViewModelLocator.UserInterfaceControl.Connect();
        }

        public void SetAnalyzeWaveformButton()
        {
            DeselectAllButtons();
            AnalyzeWaveformForeground = true;
        }

        public void EnableScreenButtons(bool enable)
        {
            // Sets only the child items; the Copy and Print parents are set by
            // CheckMainMenuButtons and EnablePrintCopyButtons.
            CopyScreenEnabled = enable;
            PrintScreenEnabled = enable;
        }

        public void EnableWaveformButtons(bool enable)
        {
            // The Analyze parent and the waveform copy, print and analyze items all follow the
            // argument together.
            AnalyzeEnabled = enable;
            CopyWaveformEnabled = enable;
            PrintWaveformEnabled = enable;
            AnalyzeWaveformEnabled = enable;
            AnalyzeFFTEnabled = enable;
        }

        public void EnableOverviewButtons(bool enable)
        {
            AnalyzeOverviewEnabled = enable;
        }

        /// <summary>
        /// Called after switching between the HomePage and Analyze views to make sure that
        /// the Analyze and Copy buttons are in the correct state.
        /// </summary>
        public void CheckMainMenuButtons()
        {
            // Uses the getters, so a child counts only while menuEnabled is also on. The
            // CopyEnabled setter then passes the result to both copy children: for example, screen
            // true and waveform false gives Copy true and leaves both children true.
            AnalyzeEnabled = AnalyzeOverviewEnabled 
                || AnalyzeWaveformEnabled 
                || AnalyzeFFTEnabled;
            CopyEnabled = CopyScreenEnabled || CopyWaveformEnabled;
        }

        public void EnablePrintCopyButtons(bool enableCopy, bool enablePrint, bool enablePrintAsReport)
        {
            // Both parents also need logging and remote-control readiness. For example, enableCopy
            // true while remote control is busy leaves Copy false, yet its items are not
            // collapsed, because collapsing depends only on the raw arguments.
            CopyEnabled = enableCopy && LoggingReady && remoteControlReady;
            PrintEnabled = enablePrint && LoggingReady && remoteControlReady;

            if (enableCopy == false)
            {
                CopyScreenVisibility = Visibility.Collapsed;
                CopyWaveformVisibility = Visibility.Collapsed;
            }

            if (enablePrint == false)
            {
                PrintScreenVisibility = Visibility.Collapsed;
                PrintWaveformVisibility = Visibility.Collapsed;
                PrintScreenAsReportVisibility = Visibility.Collapsed;
                PrintWaveformAsReportVisibility = Visibility.Collapsed;
            }
            else
            {
                // Report printing is set only when print is requested. With enablePrint false
                // these two flags keep their previous values, and only their items are collapsed.
                PrintScreenAsReportEnabled = enablePrintAsReport;
                PrintWaveformAsReportEnabled = enablePrintAsReport;
            }
        }
        //-------------------------------------------------------
        //  -=Home Command=-
        private void Home()
        {
            // Highlights Home and shows the home page before restoring state.
            DeselectAllButtons();
            HomeForeground = true;
            ViewModelLocator.ShowHomePage();

            // When logging is ready, Open is re-enabled. When the device is also ready, its items
            // follow detection and RemoteControlReady is set true, which rebuilds what
            // RemoteControl disabled.
            if (LoggingReady)
            {
                if (DeviceReady)
                {
                    OpenFromDeviceEnabled = DeviceDetected;
                    RemoteControlEnabled = DeviceDetected;
                    RemoteControlReady = true;

                }
                OpenEnabled = true;
            }

            // Evaluated outside the logging check, so detected and ready gives true even when
            // logging is not ready.
            LogEnabled = DeviceDetected && DeviceReady;
            // Every submenu is closed, so commands that set a submenu after calling Home start
            // from all items collapsed.
            CollapseAll();
        }

        //      Connect Command
        private void Connect()
        {
            // Runs with SilentConnect false; TryToConnect is the variant that sets it true.
            DeselectAllButtons();
            ConnectForeground = true;
            ViewModelLocator.MenuStatic.ConnectRunning = true;
            ViewModelLocator.MainStatic.OnDeviceDetecting();
            ViewModelLocator.SilentConnect = false;
            ViewModelLocator.UserInterfaceControl.Connect();
        }

        //      Disconnect Command
        public void Disconnect()
        {
            DeselectAllButtons();
            DisconnectForeground = true;
            // ConnectEnabled is set true here, but SetDeviceDetected(null) just after recomputes
            // it from logging and remote-control readiness.
            ConnectEnabled = true;
            //Normalize the UI - call in order
            SetDeviceDetected(null);
            // The control layer is told to disconnect only after the UI flags have been cleared
            // and the main view notified.
            ViewModelLocator.MainStatic.OnDeviceDisconnected();
            ViewModelLocator.UserInterfaceControl.Disconnect();
            // Blocks the calling thread for 100 ms before the final visibility reset.
            System.Threading.Thread.Sleep(100);
            // Sets again what SetDeviceDetected(null) already set, this time after the control
            // layer has been called.
            ConnectVisibility = Visibility.Visible;
            DisconnectVisibility = Visibility.Collapsed;
        }
        //      Open Command
        private void Open()
        {
            // Home runs first, so the home page is shown and the readiness-dependent items are
            // restored before the submenu is set.
            Home();
            DeselectAllButtons();
            OpenForeground = true;
            Visibility tempFlag = Visibility.Collapsed;
            if (openFromDeviceVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;
            // CollapseAll closes every other submenu before the two open items are set from
            // tempFlag.
            CollapseAll();
            OpenFromDeviceVisibility = tempFlag;
            OpenFromFileVisibility = tempFlag;
        }

        private void OpenFromDevice()
        {
            DeselectAllButtons();
            OpenFromDeviceForeground = true;
            Visibility tempFlag = Visibility.Collapsed;
            // Toggle in which DownloadActive's field stands for the whole group: collapsed shows
            // all five items, anything else hides them. The replay, stored, recordings and report
            // getters still collapse the items whose capability flag is false.
            if (downloadActiveVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;

            DownloadActiveVisibility = tempFlag;
            DownloadReplayVisibility = tempFlag;
            DownloadStoredVisibility = tempFlag;
            DownloadRecordingsVisibility = tempFlag;
            DownloadYorktownReportVisibility = tempFlag;
        }

        private void DownloadActive()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();  // Empty list
            DeselectAllButtons();
            DownloadActiveForeground = true;
            // DeviceReady false greys open-from-device, remote control and log until DeviceReady
            // is set true again.
            DeviceReady = false;
            ViewModelLocator.UserInterfaceControl.DownloadActive();
            CollapseAll(); //active can be a long time
        }

        private void DownloadReplay()
        {
            // Check before disabling the menu.
            if (this.deviceInfo?.IsT190Series3Wireless() ?? false)
            {
                // This is not supported in T190 Series 3 WiFi models.
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, "NotAvailableOnWifi", true);
                return;
            }

            ViewModelLocator.HomePageStatic.ResetSelectedList();  // Empty list
            DeselectAllButtons();
            DownloadReplayForeground = true;
            // Marks the device busy in the same way as DownloadActive. Replay starts only after
            // the guard, so a guarded device keeps its menu state.
            DeviceReady = false;
            ViewModelLocator.UserInterfaceControl.DownloadReplay();
            CollapseAll(); //active can be a long time
        }

        private void DownloadStored()
        {
            // Check before disabling the menu.
            if (this.deviceInfo?.IsT190Series3Wireless() ?? false)
            {
                // This is not supported in T190 Series 3 WiFi models.
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, "NotAvailableOnWifi", true);
                return;
            }

            ViewModelLocator.HomePageStatic.ResetSelectedList();  // Empty list to DownloadStoredSnapshot.

            DeselectAllButtons();
            DownloadStoredForeground = true;
            // Marks the device busy before starting the stored-snapshot download.
            DeviceReady = false;
            ViewModelLocator.UserInterfaceControl.DownloadStoredSnapshot();
            CollapseAll();
        }

        private void DownloadRecordings()
        {
            // Check before disabling the menu.
            if (this.deviceInfo?.IsPrismSerial() ?? false)
            {
                // This is not supported on USB due to the amount of data.
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, "NotAvailableOnUsb", true);
                return;
            }

            ViewModelLocator.HomePageStatic.ResetSelectedList();  // Empty list to DownloadStoredSnapshot.

            DeselectAllButtons();
            // Highlights the DownloadStored item. The whole menu is disabled here rather than
            // DeviceReady cleared. The open-from-device field is cleared without its own event,
            // and the MenuEnabled change that follows refreshes all bindings.
            DownloadStoredForeground = true;
            this.openFromDeviceEnabled = false;
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ViewModelLocator.UserInterfaceControl.DownloadStoredRecording();
            CollapseAll();
        }


        private void OpenFromFile()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();  // Empty list to DownloadStoredSnapshot.

            DeselectAllButtons();
            OpenFromFileForeground = true;
            // Disables the whole menu and this item before the file open starts.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            OpenFromFileEnabled = false;
            ViewModelLocator.OpenFromFile();
            CollapseAll();
        }

        //      Save Command
        private void Save()
        {
            // Goes Home first, as Open does, then sets the three save items after CollapseAll.
            Home();
            DeselectAllButtons();
            SaveForeground = true;
            Visibility tempFlag = Visibility.Collapsed;
            if (saveToDeviceVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;
            CollapseAll();
            SaveToDeviceVisibility = tempFlag;
            SaveToDatabaseVisibility = tempFlag;
            SaveToFileVisibility = tempFlag;
        }

        private void SaveToDevice()
        {
            DeselectAllButtons();
            SaveToDeviceForeground = true;
            Visibility tempFlag = Visibility.Collapsed;
            // Toggle keyed on the setup item: collapsed shows both items, anything else hides
            // both. The reference item's getter still collapses it when the instrument lacks the
            // save-reference capability.
            if (saveSetupToDeviceVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;
            SaveSetupToDeviceVisibility = tempFlag;
            SaveReferenceToDeviceVisibility = tempFlag;
        }

        private void SaveSetupToDevice()
        {
            // Check that the instrument is supporting and that there is device information before
            // disabling the menu.
            if (this.deviceInfo?.IsT190Series3Wireless() ?? false)
            {
                // This is not supported in T190 Series 3 WiFi models.
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, "NotAvailableOnWifi", true);
                return;
            }

            // Marks the device busy before validation, so the warning path below also leaves the
            // device items greyed.
            DeviceReady = false;

            // Check that the selected model has setup data and it is from the same instrument.

            SnapshotModel model = null;

            // Selects the source by view. The home and details views use the home page selection,
            // the analyze view uses its own, and with none of them visible the model stays null
            // and the warning is shown.
            if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible
                || ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
            {
                // Requires at least one selected snapshot, since [0] on an empty list throws.
                model = ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0];
            }
            else if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
            {
                model = ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels[0];
            }
            
            // Goes on only with setup data whose SetupInstrument equals the connected model read
            // from DeviceInfo.Id.Model.
            if (model != null
                && model.HasSetup
                && this.DeviceInfo.Id.Model.Equals(model.SetupInstrument))
            {
                DeselectAllButtons();
                SaveSetupToDeviceForeground = true;
                // Only requests setup info from the control layer.
                ViewModelLocator.UserInterfaceControl.GetSetupInfo();
            }
            else
            {
                this.log.Information("Missing setup data or setup data is from different instrument type, inside of SaveSetupToDevice().");
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.SaveSetupCantBeUsedOnTargetInstrument, "DifferentInstrumentWarning", true);
            }

            CollapseAll();
        }

        private void SaveReferenceToDevice()
        {
            // Check before disabling the menu.
            if (this.deviceInfo?.IsT190Series3Wireless() ?? false)
            {
                // This is not supported in T190 Series 3 WiFi models.
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, "NotAvailableOnWifi", true);
                return;
            }

            DeselectAllButtons();
            SaveReferenceToDeviceForeground = true;
            // Only requests channel info. The submenus are left open and DeviceReady is untouched.
            ViewModelLocator.UserInterfaceControl.GetChannelInfo();
        }

        private void SaveToDatabase()
        {
            DeselectAllButtons();
            SaveToDatabaseForeground = true;
            // Cleared before the selection is handed over, which also clears the three save items
            // through the setter outside demo mode.
            SaveEnabled = false;
            ViewModelLocator.SaveToDatabase(ViewModelLocator.HomePageStatic.SelectedSnapshotModels);
            CollapseAll();
        }

        private void SaveToFile()
        {
            DeselectAllButtons();
            SaveToFileForeground = true;
            SaveEnabled = false;
            ViewModelLocator.SaveToFile(ViewModelLocator.HomePageStatic.SelectedSnapshotModels);
            CollapseAll();
        }

        //      Copy Command
        private void Copy()
        {
            Home();
            DeselectAllButtons();
            CopyForeground = true;
            Visibility tempFlag = Visibility.Collapsed;
            if (copyScreenVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;
            CollapseAll();
            CopyScreenVisibility = tempFlag;
            CopyWaveformVisibility = tempFlag;
        }
        private void CopyScreen()
        {
            DeselectAllButtons();
            CopyScreenForeground = true;
            // Selects the source by visible view, checking home, then details, then analyze;
            // details also copies from the home selection. If none is visible nothing is copied.
            // Each branch takes [0], so the chosen list must not be empty.
            if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible)
            {
                ViewModelLocator.CopyScreenToClipBoard(ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0]);
            }
            else if (ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
            {
                ViewModelLocator.CopyScreenToClipBoard(ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0]);
            }
            else if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
            {
                ViewModelLocator.CopyScreenToClipBoard(ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels[0]);
            }
                
            CollapseAll();
        }

        private SnapshotModel GetCopyWaveformSnapshotModel()
        {
            if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible 
                || ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
            {
                // FirstOrDefault gives null for an empty selection. Null is also returned when
                // none of the views listed here is visible.
                return ViewModelLocator.HomePageStatic.SelectedSnapshotModels.FirstOrDefault();
            }

            if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
            {
                return ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels.FirstOrDefault();
            }

            return null;
        }

        public RelayCommand CopyWaveformCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Read before DeselectAllButtons. snapshot is null when no model was found,
                    // and that null is passed on to Run.
                    var snapshot = this.GetCopyWaveformSnapshotModel()?.Snapshot;

                    DeselectAllButtons();
                    CopyWaveformForeground = true;

                    var copyService = new CopyWaveformsToClipboard();
                    // Requests samples from 0 up to Registry.CopySamplesLimit.
                    copyService.Run(
                        snapshot,
                        startSample: 0,
                        endSample: Registry.CopySamplesLimit);

                    CollapseAll();
                });
            }
        }

        //      Print Command
        private void Print()
        {
            // Goes Home first, then sets the four print items after CollapseAll.
            Home();
            DeselectAllButtons();
            PrintForeground = true;
            Visibility tempFlag = Visibility.Collapsed;
            if (printScreenVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;
            CollapseAll();
            PrintScreenVisibility = tempFlag;
            PrintWaveformVisibility = tempFlag;
            PrintScreenAsReportVisibility = tempFlag;
            PrintWaveformAsReportVisibility = tempFlag;
        }

        /// <summary>
        /// Every print path calls this on a fresh PrintData before printing, filling page header,
        /// footer and logo from the settings.
        /// </summary>
        private void CheckCustomPrintParameters(ref PrintData printData)
        {
            //set custome page header and footer if avaialble
            string data = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintHeaderText;
            // Empty or null header text becomes null, so PrintData never receives an empty string.
            // The footer is handled the same way.
            printData.CustomPageHeader = string.IsNullOrEmpty(data) ? null : data;

            data = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintFooterText;
            printData.CustomPageFooter = string.IsNullOrEmpty(data) ? null : data;

            data = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.CustomLogoImagePath;
            // The logo is loaded only when the path is set and the file exists. Otherwise only
            // CustomLogoPath is cleared, and CustomLogoPicture keeps whatever the new PrintData
            // holds.
            if (!string.IsNullOrEmpty(data) && System.IO.File.Exists(data))
            {
                printData.CustomLogoPath = data;
                printData.CustomLogoPicture = System.Drawing.Image.FromFile(data);
            }
            else
            {
                printData.CustomLogoPath = null;
            }
        }

        private void PrintScreen()   // Print visible items as images
        {
            DeselectAllButtons();
            PrintScreenForeground = true;

            PrintData printData = new PrintData();
            CheckCustomPrintParameters(ref printData);

            try
            {
                // Uses the same view order as CopyScreen, and with none of the listed views
                // visible nothing is printed. Any failure is unwrapped to its innermost exception
                // and reported through MessageControl.
                if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible)
                {
                    printData.PrintScreen(ViewModelLocator.HomePageStatic.SelectedSnapshotModels, false, false);
                }
                else if (ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
                {
                    printData.PrintScreen(ViewModelLocator.HomePageStatic.SelectedSnapshotModels, false, false);
                }
                else if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
                {
                    printData.PrintScreen(ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels, false, false);
                }
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", ex.Message, false);
            }
        }

        private void PrintScreenAsReport()
        {
            DeselectAllButtons();
            PrintScreenAsReportForeground = true;

            var printData = new PrintData();
            CheckCustomPrintParameters(ref printData);

            int screenPerPage;

            // If parsing fails, TryParse leaves screenPerPage at 0, which the clamp below turns
            // into 1.
            int.TryParse(ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ScreensPerPageValue,
                         NumberStyles.Any,
                         CustomFormatProvider.NumberFormat,
                         out screenPerPage);
            try
            {
                // Clamped to the range 1 to 3. For example, "2" gives 2, "5" gives 3, and "0",
                // "-4" or text that does not parse gives 1.
                printData.NumScreensPerPage = Math.Min(Math.Max(1,screenPerPage), 3);

                if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible)
                {
                    printData.PrintScreenAsReport(ViewModelLocator.HomePageStatic.SelectedSnapshotModels);
                }
                else if (ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
                {
                    printData.PrintScreenAsReport(ViewModelLocator.HomePageStatic.SelectedSnapshotModels);
                }
                else if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
                {
                    printData.PrintScreenAsReport(ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels);
                }
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", ex.Message, false);
            }
        }

        private void PrintWaveformAsReport()
        {
            DeselectAllButtons();
            PrintScreenAsReportForeground = true;


            PrintData printData = new PrintData();
            CheckCustomPrintParameters(ref printData);

            try
            {
                // The home and details views print the home selection as waveforms. The analyze
                // view instead prints its chart first and then a screen dump of its own selection.
                if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible)
                {
                    printData.PrintWaveform(ViewModelLocator.HomePageStatic.SelectedSnapshotModels);
                }
                else if (ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
                {
                    printData.PrintWaveform(ViewModelLocator.HomePageStatic.SelectedSnapshotModels);
                }
                else if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
                {
                    ViewModelLocator.AnalyzeStatic.PrintSciChart();
                    printData.PrintScreenDump(ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels,false);                    
                }
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", ex.Message, false);
            }
        }
        //      Analyze Command
        private void Analyze()
        {
            Home();
            DeselectAllButtons();
            // Goes Home first, then sets the analyze items after CollapseAll.
            AnalyzeForeground = true;
            Visibility tempFlag = Visibility.Collapsed;
            if (analyzeOverviewVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;
            CollapseAll();
            AnalyzeOverviewVisibility = tempFlag;
            AnalyzeWaveformVisibility = tempFlag;
            AnalyzeFFTVisibility = tempFlag;
        }

        private void AnalyzeOverview()
        {
            DeselectAllButtons();
            // Shows the overview, disables Open while analyzing, and re-enables the overview and
            // FFT items.
            AnalyzeOverviewForeground = true;
            ViewModelLocator.ShowAnalyzeOverview();
            OpenEnabled = false;
            AnalyzeOverviewEnabled = true;
            AnalyzeFFTEnabled = true;
        }
        
        private void AnalyzeWaveform()
        {
            try
            {
                // Any exception while switching to the waveform view sends the user Home, which
                // resets the submenus and readiness-dependent items. A warning carrying the
                // exception is then sent.
                DeselectAllButtons();
                AnalyzeWaveformForeground = true;
                ViewModelLocator.ShowAnalyzeWaveform();
                OpenEnabled = false;
                AnalyzeWaveformEnabled = true;
                AnalyzeOverviewEnabled = true;
                AnalyzeFFTEnabled = true;
            }
            catch (Exception ex)
            {
                // home resets all of the panes and brings up home.
                this.Home();
                WeakReferenceMessenger.Default.Send(new DisplayWarningMsg("InvalidData", ex));
            }
        }

        /// <summary>
        /// The FFT is the analyse view's FFT chart (the older separate FFT screen is gone): the
        /// waveform view is shown and its FFT turned on as its FFT button does.
        /// </summary>
        private void AnalyzeFFT()
        {
            // AnalyzeWaveform runs first, and its highlight is then cleared so only the FFT item
            // is highlighted. FFT is switched on only if the analyze view is visible and FFT is
            // off, so repeating the command does not run FftCommand again.
            AnalyzeWaveform();
            DeselectAllButtons();
            AnalyzeFFTForeground = true;
            if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible && !ViewModelLocator.AnalyzeStatic.FftEnabled)
            {
                ViewModelLocator.AnalyzeStatic.FftEnabled = true;
                ViewModelLocator.AnalyzeStatic.FftCommand.Execute(null);
            }
        }

        //      Log Command
        private void Log()
        {
            // Goes Home first, then sets both log items after CollapseAll.
            Home();
            DeselectAllButtons();
            LogForeground = true;
            Visibility tempFlag = Visibility.Collapsed;
            if (logReadingsVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;
            CollapseAll();
            LogReadingsVisibility = tempFlag;
            LogWaveformsVisibility = tempFlag;
        }

        private void LogReadings()
        {
            // Check before disabling the menu.
            if (this.deviceInfo?.IsT190Series3Wireless() ?? false)
            {
                // This is not supported in T190 Series 3 WiFi models.
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, "NotAvailableOnWifi", true);
                return;
            }

            ViewModelLocator.HomePageStatic.ResetSelectedList();  // Empty list

            DeselectAllButtons();
            LogReadingsForeground = true;
            // Save and Analyze are turned off before the readings view is shown.
            SaveEnabled = false;
            AnalyzeEnabled = false;
            ViewModelLocator.ShowLogReadingsView();
        }

        private void LogWaveforms()
        {
            // Empties the selection and shows the waveform logging view, without marking the
            // device busy.
            ViewModelLocator.HomePageStatic.ResetSelectedList();  // Empty list
            DeselectAllButtons();
            LogWaveformsForeground = true;
            ViewModelLocator.ShowLogWaveformsView();
        }

        //      Remote Control Command
        private void RemoteControl()
        {
            DeselectAllButtons();
            RemoteControlForeground = true;
            CollapseAll();
            // RemoteControlReady false runs its rebuild. Connect, Disconnect, open-from-device,
            // remote control, log and save-to-device end up false, as do Open, Help and
            // Configuration, while Home stays enabled. Home later sets RemoteControlReady true
            // again.
            RemoteControlReady = false;
            OpenFromDeviceEnabled = false;
            RemoteControlEnabled = false;
            LogEnabled = false;
            ViewModelLocator.ShowRemoteControl();
            // Open is cleared again after the view is shown.
            OpenEnabled = false;
            Tracker.OnRemoteControl();
        }
        
        //      Configuration Command
        private void Configuration()
        {
            DeselectAllButtons();
            // Collapses the submenus and shows the configuration view; no readiness flags change.
            ConfigurationForeground = true;
            CollapseAll();
            ViewModelLocator.ShowConfiguration();
        }
        
        //      Help Command
        private void Help()
        {
            DeselectAllButtons();
            HelpForeground = true;
            // Help does not call Home, so it toggles. The first press sees the manual item
            // collapsed and shows all three items; a second press sees it visible, so CollapseAll
            // runs and all three stay collapsed.
            Visibility tempFlag = Visibility.Collapsed;
            if (helpManualVisibility == Visibility.Collapsed)
                tempFlag = Visibility.Visible;
            CollapseAll();
            HelpManualVisibility = tempFlag;
            HelpAboutVisibility = tempFlag;
            TroubleshootingVisibility = tempFlag;
        }

        private void HelpManual()
        {
            DeselectAllButtons();
            HelpManualForeground = true;
            //--- open pdf file ---
            string exePath = System.IO.Directory.GetCurrentDirectory();
            string tempString = "SelmetraHelp"; 
            // The file name is the translation of this key, so it follows the current translation
            // setting.
            string helpFile = ViewModelLocator.TranslationControl.Translate(tempString);

            var location = exePath + "\\Help\\" + helpFile;

            // Use default pdf reader
            if (System.IO.File.Exists(location))
            {
                try
                {
                    // Starts the file with Process.Start. A missing file does nothing, and a
                    // failure to start is logged and shown as a warning.
                    System.Diagnostics.Process.Start(location);
                }
                catch (Exception e)
                {
                    log.Error(e, "PDF reader program not found!");
                    ViewModelLocator.DialogStatic.ShowDialogView(DialogID.Warning, "PdfReaderNotFound", true);
                }
            }
        }

        public RelayCommand TroubleshootingCommand
        {
            get
            {
                // Builds a new command on each get. It highlights the item and opens the
                // troubleshooting dialog.
                return new RelayCommand(() =>
                {
                    DeselectAllButtons();
                    this.TroubleshootingForeground = true;

                    ViewModelLocator.DialogStatic.ShowDialogView(SubsystemControl.Defines.DialogID.Troubleshooting);
                });
            }
        }

        private void HelpAbout()
        {
            DeselectAllButtons();
            HelpAboutForeground = true;
            ViewModelLocator.DialogStatic.ShowDialogView(DialogID.About);
        }

        //      Exit Command
        private void Exit()
        {
            DeselectAllButtons();
            ExitForeground = true;
            // Exit is handed to MessageControl rather than closing a window here.
            ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ApplicationExit("UserInterfaceSubsystem", false, null);
        }

        public void CollapseAll()
        {
            // Collapses every submenu item, each through its setter so bindings update. The
            // open-from-device cascade also collapses the active, replay and stored download items
            // that are not listed here. Top-level buttons are left as they are.
            OpenFromDeviceVisibility = Visibility.Collapsed;
            OpenFromFileVisibility = Visibility.Collapsed;
            SaveToDeviceVisibility = Visibility.Collapsed;
            SaveSetupToDeviceVisibility = Visibility.Collapsed;
            SaveReferenceToDeviceVisibility = Visibility.Collapsed;
            SaveToDatabaseVisibility = Visibility.Collapsed;
            SaveToFileVisibility = Visibility.Collapsed;
            AnalyzeOverviewVisibility = Visibility.Collapsed;
            AnalyzeWaveformVisibility = Visibility.Collapsed;
            CopyScreenVisibility = Visibility.Collapsed;
            CopyWaveformVisibility = Visibility.Collapsed;
            LogReadingsVisibility = Visibility.Collapsed;
            LogWaveformsVisibility = Visibility.Collapsed;
            AnalyzeFFTVisibility = Visibility.Collapsed;
            PrintScreenVisibility = Visibility.Collapsed;
            PrintWaveformVisibility = Visibility.Collapsed;
            PrintScreenAsReportVisibility = Visibility.Collapsed;
            PrintWaveformAsReportVisibility = Visibility.Collapsed;
            HelpManualVisibility = Visibility.Collapsed;
            HelpAboutVisibility = Visibility.Collapsed;
            TroubleshootingVisibility = Visibility.Collapsed;
            DownloadRecordingsVisibility = Visibility.Collapsed;
            DownloadYorktownReportVisibility = Visibility.Collapsed;

        }

        public void DeselectAllButtons()
        {
            // Clears the highlight flags so a command can then set exactly its own. Each setter
            // raises change even when the flag was already false.
            HomeForeground = false;
            ConnectForeground = false;
            DisconnectForeground = false;
            OpenForeground = false;
            OpenFromDeviceForeground = false;
            DownloadActiveForeground = false;
            DownloadReplayForeground = false;
            DownloadStoredForeground = false;
            OpenFromFileForeground = false;
            SaveForeground = false;
            SaveToDeviceForeground = false;
            SaveSetupToDeviceForeground = false;
            SaveReferenceToDeviceForeground = false;
            SaveToDatabaseForeground = false;
            SaveToFileForeground = false;
            CopyForeground = false;
            CopyScreenForeground = false;
            CopyWaveformForeground = false;
            AnalyzeForeground = false;
            AnalyzeOverviewForeground = false;
            AnalyzeWaveformForeground = false;
            AnalyzeFFTForeground = false;
            LogForeground = false;
            LogReadingsForeground = false;
            LogWaveformsForeground = false;
            PrintForeground = false;
            PrintScreenForeground = false;
            PrintWaveformForeground = false;
            PrintScreenAsReportForeground = false;
            RemoteControlForeground = false;
            ConfigurationForeground = false;
            HelpForeground = false;
            HelpManualForeground = false;
            HelpAboutForeground = false;
            TroubleshootingForeground = false;
            ExitForeground = false;
        }

        public void OnThemeChanged()
        {
            // A theme change clears every highlight, including Home's.
            DeselectAllButtons();
        }

        /// <summary>
        /// Gets the visibility of the controls to log richtext.
        /// </summary>
        /// <value> The write bookmark to log visibility. </value>
        public System.Windows.Visibility WriteBookmarkToLogVisibility
        {
            get
            {
                // Visible only while a debugger is attached. It is read on each get, and no change
                // is raised.
                return System.Diagnostics.Debugger.IsAttached ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets the text of the log message.
        /// </summary>
        /// <value> The write bookmark to log text. </value>
        public string WriteBookmarkToLogText { get; set; }

        /// <summary>
        /// Gets the reload snapshots command.
        /// </summary>
        /// <value> The reload snapshots command. </value>
        public RelayCommand ReloadSnapshotsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Reloads the home page's snapshot collection.
                    ViewModelLocator.HomePageStatic.Snapshots.ReloadSnapshots();
                });
            }
        }

        public RelayCommand TestCommand
        {
            get
            {
                // Opens the ListView dialog; the method it wraps runs synchronously.
                return new RelayCommand(this.TestCommandAsync);
            }
        }

        private void TestCommandAsync()
        {
            ViewModelLocator.DialogStatic.ShowDialogView(DialogID.ListView);
        }

        public RelayCommand RunGarbageCollectorCommand
        {
            get
            {
                // Forces a full, blocking garbage collection of all generations when run.
                return new RelayCommand(GC.Collect);
            }
        }

        public RelayCommand WriteBookmarkToLogCommand
        {
            get
            {
                // Surrounds the user's text with lines of hash signs so the entry stands out in
                // the log.
                return new RelayCommand(() =>
                {
                    // seeking a logged message easier.
                    this.log.Information("\n#\n#\n# Bookmark " + this.WriteBookmarkToLogText + "\n#\n#\n");
                });
            }
        }
    }
}
