using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Selmetra.TORRAFEN.UserInterface.Components;
using System.IO;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System.Diagnostics;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public class MenuViewModel : ViewModelBase
    {

        /// <summary>
        /// Backing count for NumberOfSelectedSnapshots. The LoggingReady and RemoteControlReady
        /// setters assign it back to that property unchanged, so its setter runs again whenever
        /// either readiness flag changes.
        /// </summary>
        int numberOfSelectedSnapshots;

        /// <summary>
        /// Device detected
        /// </summary>
        private bool deviceDetected = false;

        /// <summary>
        /// Highlight brush shared by all entries. A command paints its own Foreground property with
        /// it after ResetLastActiveButton has put the other entries back to the theme colour. It is
        /// parsed once per instance from an ARGB hex string by BrushConverter.
        /// </summary>
        private System.Windows.Media.Brush selmetraYellow = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFC20E");

        /// <summary>
        /// device ready
        /// </summary>
        private bool deviceReady = true;

        /// <summary>
        /// Starts true. When false, the LoggingReady setter disables Open, Home, Help,
        /// Configuration, Log, Copy and Print. It is also ANDed into the connection-dependent flags
        /// that DeviceDetected and DeviceReady compute.
        /// </summary>
        private bool loggingReady = true;

        /// <summary>
        /// Read as a field, not through the property, by DeviceDetected, DeviceReady and
        /// EnablePrintCopyButtons, so those setters see the value that RemoteControlReady stored
        /// just before rerunning them.
        /// </summary>
        private bool remoteControlReady = true;

        /// <summary>
        /// Only has an effect together with DemoMode on UserInterfaceControl. When both are true,
        /// the SimulateData and DeviceReady setters force Open from device and Log enabled,
        /// overriding the device checks.
        /// </summary>
        private bool simulateData = false;

        /// <summary>
        /// Master switch read by most Enabled getters, which return their own flag ANDed with this
        /// one. Clearing it therefore greys those entries without touching the stored flags, and
        /// they return unchanged once it is set again.
        /// </summary>
        private bool menuEnabled = true;

        /// <summary>
        /// Starts true, so ConnectEnabled reports false until something sets ConnectRunning to
        /// false. Connect and TryToConnect set it back to true through the locator's menu instance
        /// before a connection attempt.
        /// </summary>
        private bool connectRunning = true;

        /// <summary>
        /// Backing value for the private MenuItemFontSize property; the property's setter stores it
        /// and raises its change notification by name.
        /// </summary>
        private int menuItemFontSize = 16;

        /// <summary>
        /// Backing value for the private MenuButtonHeightSize property; it is stored and announced
        /// the same way as the font size above.
        /// </summary>
        private int menuButtonHeightSize = 40;

        #region Menu button attributes
        /// <summary>
        /// Capability flags of the connected instrument. They only act through Visibility or
        /// Enabled getters that return Collapsed or false while the flag is false, whatever the
        /// stored visibility of that entry.
        /// </summary>
        private bool instrumentCanDownloadSaved = false;

        /// <summary>
        /// Gates DownloadYorktownReportVisibility and is also the third condition in
        /// DownloadYorktownReportEnabled.
        /// </summary>
        private bool instrumentCanDownloadYorktownReport = false;

        /// <summary>
        /// Gates DownloadRecordingsVisibility. Its property raises that visibility's name, so the
        /// entry appears or disappears as soon as the capability changes.
        /// </summary>
        private bool instrumentCanDownloadRecordings = false;

        /// <summary>
        /// Gates SaveReferenceToDeviceVisibility only. Whether the entry is usable is decided
        /// separately by the SaveReferenceToDeviceEnabled setter.
        /// </summary>
        private bool instrumentCanSaveReference = false;

        /// <summary>
        /// Gates RemoteControlVisibility. Until it is set, the Remote control entry stays collapsed
        /// even while RemoteControlEnabled is true.
        /// </summary>
        private bool instrumentCanUseRemoteControl = false;

        /// <summary>
        /// Starts false here, but ResetCapabilites sets it to true. It gates both
        /// DownloadReplayEnabled and DownloadReplayVisibility.
        /// </summary>
        private bool instrumentCanDownloadReplay = false;
        #endregion

        #region Menu visibility and foreground attributes
        /// <summary>
        /// Home Button
        /// </summary>
        private Visibility homeVisibility = Visibility.Visible;

        /// <summary>
        /// Home starts enabled. Only RemoteControlReady forces it to true regardless of its value;
        /// LoggingReady copies its own value onto it.
        /// </summary>
        private bool homeEnabled = true;

        private System.Windows.Media.Brush homeForeground = Brushes.White;

        /// <summary>
        /// Connect
        /// </summary>
        private Visibility connectVisibility = Visibility.Visible;

        /// <summary>
        /// Stored part of ConnectEnabled only. The getter also needs menuEnabled and a false
        /// connectRunning before the button reports enabled.
        /// </summary>
        private bool connectEnabled = true;

        private Brush connectForeground = Brushes.White;


        /// <summary>
        /// Disconnect Button
        /// </summary>
        private Visibility disconnectVisibility = Visibility.Collapsed;

        /// <summary>
        /// Disconnect starts hidden and disabled. DeviceDetected and Disconnect always assign the
        /// Connect and Disconnect visibilities as opposites, so one of the two buttons is shown.
        /// </summary>
        private bool disconnectEnabled = false;

        private Brush disconnectForeground = Brushes.White;

        /// <summary>
        /// Open Menu
        /// </summary>
        private Visibility openVisibility = Visibility.Visible;

        /// <summary>
        /// Open starts enabled; LoggingReady and RemoteControlReady copy their value onto it, and
        /// the analyze commands and RemoteControl switch it off.
        /// </summary>
        private bool openEnabled = true;

        private Brush openForeground = Brushes.White;

        /// <summary>
        /// Save visibility and foreground
        /// </summary>
        private Visibility saveVisibility = Visibility.Visible;

        /// <summary>
        /// Save, Copy, Print, Analyze, Remote control and Log start disabled and wait for a
        /// selection or device state to enable them. Open, Home, Configuration, Help and Exit start
        /// enabled.
        /// </summary>
        private bool saveEnabled = false;

        private Brush saveForeground = Brushes.White;

        /// <summary>
        /// Copy
        /// </summary>
        private Visibility copyVisibility = Visibility.Visible;

        private bool copyEnabled = false;

        private Brush copyForeground = Brushes.White;

        /// <summary>
        /// Print
        /// </summary>
        private Visibility printVisibility = Visibility.Visible;

        private bool printEnabled = false;

        private Brush printForeground = Brushes.White;

        /// <summary>
        /// Analyze
        /// </summary>
        private Visibility analyzeVisibility = Visibility.Visible;

        /// <summary>
        /// Set directly by EnableWaveformButtons and CheckMainMenuButtons. LogReadings clears it
        /// when the readings log is shown.
        /// </summary>
        private bool analyzeEnabled = false;

        private Brush analyzeForeground = Brushes.White;

        /// <summary>
        /// Remote Control
        /// </summary>
        private Visibility remoteControlVisibility = Visibility.Visible;

        /// <summary>
        /// Starts false. Besides this flag, RemoteControlVisibility keeps the entry collapsed until
        /// InstrumentCanUseRemoteControl is set.
        /// </summary>
        private bool remoteControlEnabled = false;

        private Brush remoteControlForeground = Brushes.White;

        /// <summary>
        /// View log
        /// </summary>
        private Visibility logVisibility = Visibility.Visible;

        /// <summary>
        /// Rewritten by several setters in turn (DeviceDetected, DeviceReady, LoggingReady, Home,
        /// RemoteControl). The value left by the last of them is what the Log entry and its two
        /// sub-entries show.
        /// </summary>
        private bool logEnabled = false;

        private Brush logForeground = Brushes.White;

        /// <summary>
        /// Configuration
        /// </summary>
        private Visibility configurationVisibility = Visibility.Visible;

        /// <summary>
        /// Configuration starts enabled. LoggingReady and RemoteControlReady copy their value onto
        /// it.
        /// </summary>
        private bool configurationEnabled = true;

        private Brush configurationForeground = Brushes.White;

        /// <summary>
        /// Help
        /// </summary>
        private Visibility helpVisibility = Visibility.Visible;

        /// <summary>
        /// Help starts enabled. Setting HelpEnabled also copies the value onto the Manual and About
        /// sub-entries.
        /// </summary>
        private bool helpEnabled = true;

        private Brush helpForeground = Brushes.White;

        /// <summary>
        /// Exit
        /// </summary>
        private Visibility exitVisibility = Visibility.Visible;

        /// <summary>
        /// Exit starts enabled and is not switched by LoggingReady or RemoteControlReady, unlike
        /// Home, Help and Configuration. Its getter still ANDs it with menuEnabled.
        /// </summary>
        private bool exitEnabled = true;

        private Brush exitForeground = Brushes.White;
        #endregion

        #region Sub menu visibility and foreground

        //OpenFromDevice
        private Visibility openFromDeviceVisibility = Visibility.Collapsed;

        /// <summary>
        /// Written directly, without a change notification, by DownloadRecordings and
        /// DownloadYorktownReport. Those two also clear MenuEnabled, whose empty-name notification
        /// makes the binding re-read OpenFromDeviceEnabled.
        /// </summary>
        private bool openFromDeviceEnabled = false;

        private Brush openFromDeviceForeground = Brushes.White;


        //DownloadActive
        private Visibility downloadActiveVisibility = Visibility.Collapsed;

        /// <summary>
        /// The five download sub-entries start collapsed. OpenFromDevice shows or hides them
        /// together, using downloadActiveVisibility as the state of the whole group.
        /// </summary>
        private bool downloadActiveEnabled = true;

        private Brush downloadActiveForeground = Brushes.White;


        //DownloadReplay
        private Visibility downloadReplayVisibility = Visibility.Collapsed;

        /// <summary>
        /// One of three conditions in DownloadReplayEnabled, next to menuEnabled and
        /// instrumentCanDownloadReplay.
        /// </summary>
        private bool downloadReplayEnabled = true;

        private Brush downloadReplayForeground = Brushes.White;


        //DownloadStored
        private Visibility downloadStoredVisibility = Visibility.Collapsed;

        /// <summary>
        /// Combined with menuEnabled in DownloadStoredEnabled. Visibility of the entry is
        /// separately gated by instrumentCanDownloadSaved.
        /// </summary>
        private bool downloadStoredEnabled = true;

        private Brush downloadStoredForeground = Brushes.White;


        //DownloadRecording
        private Visibility downloadRecordingsVisibility = Visibility.Collapsed;

        /// <summary>
        /// Combined with menuEnabled in DownloadRecordingEnabled. Visibility is separately gated by
        /// instrumentCanDownloadRecordings.
        /// </summary>
        private bool downloadRecordingEnabled = true;

        private Brush downloadRecordingsForeground = Brushes.White;


        //DownloadYorktownReport
        private Visibility downloadYorktownReportVisibility = Visibility.Collapsed;

        /// <summary>
        /// Combined with menuEnabled and the Yorktown report capability in
        /// DownloadYorktownReportEnabled.
        /// </summary>
        private bool downloadYorktownReportEnabled = true;

        private Brush downloadYorktownReportForeground = Brushes.White;


        //OpenFile
        private Visibility openFromFileVisibility = Visibility.Collapsed;

        /// <summary>
        /// Cleared by OpenFromFile together with MenuEnabled, so Open from file stays off until
        /// something sets OpenFromFileEnabled true again.
        /// </summary>
        private bool openFromFileEnabled = true;

        private Brush openFromFileForeground = Brushes.White;



        #region SaveTo Menu's attribute

        //SaveToDevice
        private Visibility saveToDeviceVisibility = Visibility.Collapsed;

        /// <summary>
        /// Setting SaveToDeviceEnabled copies its value onto both device sub-entries, setup and
        /// reference. The reference entry may still turn the value down, depending on the
        /// selection.
        /// </summary>
        private bool saveToDeviceEnabled = true;

        private Brush saveToDeviceForeground = Brushes.White;

        
        //SaveSetup
        private Visibility saveSetupToDeviceVisibility = Visibility.Collapsed;

        /// <summary>
        /// Written by SaveToDeviceEnabled as well as its own property. SaveSetupToDevice greys
        /// device entries by clearing DeviceReady, not this flag.
        /// </summary>
        private bool saveSetupToDeviceEnabled = true;

        private Brush saveSetupToDeviceForeground = Brushes.White;


        //SaveReference Waveform
        private Visibility saveReferenceToDeviceVisibility = Visibility.Collapsed;

        /// <summary>
        /// Only keeps true when the first selected snapshot holds a waveform that the
        /// SaveReferenceToDeviceEnabled setter counts as a reference.
        /// </summary>
        private bool saveReferenceToDeviceEnabled = true;

        private Brush saveReferenceToDeviceForeground = Brushes.White;


        //SaveToDatabase
        private Visibility saveToDatabaseVisibility = Visibility.Collapsed;

        /// <summary>
        /// SaveEnabled gives this the requested value only when DatabaseAvailable is true at the
        /// moment it runs.
        /// </summary>
        private bool saveToDatabaseEnabled = true;

        private Brush saveToDatabaseForeground = Brushes.White;


        //SaveToFile
        private Visibility saveToFileVisibility = Visibility.Collapsed;

        /// <summary>
        /// SaveEnabled copies its value here unchanged; there is no device or database condition
        /// for saving to a file.
        /// </summary>
        private bool saveToFileEnabled = true;

        private Brush saveToFileForeground = Brushes.White;

        #endregion


        #region Copy Menu's attribute
        //CopyScreen
        private Visibility copyScreenVisibility = Visibility.Collapsed;

        /// <summary>
        /// Copy and print sub-entries start disabled. EnablePrintCopyButtons, EnableScreenButtons,
        /// EnableWaveformButtons and the Copy and Print setters switch them.
        /// </summary>
        private bool copyScreenEnabled = false;

        private Brush copyScreenForeground = Brushes.White;


        //CopyWaveform
        private Visibility copyWaveformVisibility = Visibility.Collapsed;

        private bool copyWaveformEnabled = false;

        private Brush copyWaveformForeground = Brushes.White;

        #endregion


        #region Print Menu attributes
        //PrintScreen as Bitmap
        private Visibility printScreenVisibility = Visibility.Collapsed;

        private bool printScreenEnabled = false;

        private Brush printScreenForeground = Brushes.White;


        //PrintWaveform as Bitmap
        private Visibility printWaveformVisibility = Visibility.Collapsed;

        private bool printWaveformEnabled = false;

        private Brush printWaveformForeground = Brushes.White;



        //PrintScreen as Report
        private Visibility printScreenAsReportVisibility = Visibility.Collapsed;

        /// <summary>
        /// The two report variants are enabled only through EnablePrintCopyButtons's third
        /// argument, and only when printing is requested. Outside demo mode, the PrintEnabled
        /// setter leaves them untouched.
        /// </summary>
        private bool printScreenAsReportEnabled = false;

        private Brush printScreenAsReportForeground = Brushes.White;


        //PrintWaveform as Report
        private Visibility printWaveformAsReportVisibility = Visibility.Collapsed;

        private bool printWaveformAsReportEnabled = false;

        private Brush printWaveformAsReportForeground = Brushes.White;

        #endregion


        #region Analyze Menu attributes
        //AnalyzeOverview
        private Visibility analyzeOverviewVisibility = Visibility.Collapsed;

        /// <summary>
        /// Set by EnableOverviewButtons and by the analyze commands. CheckMainMenuButtons reads it
        /// to decide whether the top-level Analyze entry is enabled.
        /// </summary>
        private bool analyzeOverviewEnabled = false;

        private Brush analyzeOverviewForeground = Brushes.White;


        //AnalyzeWaveform
        private Visibility analyzeWaveformVisibility = Visibility.Collapsed;

        /// <summary>
        /// Set by EnableWaveformButtons and by the analyze commands. It is one of the inputs of
        /// CheckMainMenuButtons.
        /// </summary>
        private bool analyzeWaveformEnabled = false;

        private Brush analyzeWaveformForeground = Brushes.White;
        #endregion


        //FFT
        private Visibility analyzeFFTVisibility = Visibility.Collapsed;

        private bool analyzeFFTEnabled = false;

        private Brush analyzeFFTForeground = Brushes.White;


        #region Log Menu attributes
        //ReadingsLog
        private Visibility logReadingsVisibility = Visibility.Collapsed;

        /// <summary>
        /// Only changed through LogEnabled, which copies its value to both log sub-entries at once.
        /// </summary>
        private bool logReadingsEnabled = false;

        private Brush logReadingsForeground = Brushes.White;


        //WaveformLog
        private Visibility logWaveformsVisibility = Visibility.Collapsed;

        private bool logWaveformsEnabled = false;

        private Brush logWaveformsForeground = Brushes.White;
        #endregion


        #region Help Menu attributes

        //Manual
        private Visibility helpManualVisibility = Visibility.Collapsed;

        /// <summary>
        /// Help sub-entries start enabled. HelpEnabled copies its value onto both of them.
        /// </summary>
        private bool helpManualEnabled = true;

        private Brush helpManualForeground = Brushes.White;


        //About
        private Visibility helpAboutVisibility = Visibility.Collapsed;

        private bool helpAboutEnabled = true;

        private Brush helpAboutForeground = Brushes.White;
        #endregion

        #endregion

        /// <summary>
        /// Initializes a new instance of the MenuViewModel class.
        /// </summary>
        public MenuViewModel()
        {
            // Every command wraps one handler of this class and gets no CanExecute delegate. MVVM
            // Light then reports CanExecute as true, so greying an entry is left entirely to the
            // Enabled properties.
            this.HomeCommand = new RelayCommand(Home);
            this.ConnectCommand = new RelayCommand(Connect);
            this.DisconnectCommand = new RelayCommand(Disconnect);
            this.OpenCommand = new RelayCommand(Open);
            this.OpenFromDeviceCommand = new RelayCommand(OpenFromDevice);
            this.DownloadActiveCommand = new RelayCommand(DownloadActive);
            this.DownloadReplayCommand = new RelayCommand(DownloadReplay);
            this.DownloadStoredCommand = new RelayCommand(DownloadStored);
            this.DownloadRecordingCommand = new RelayCommand(DownloadRecordings);
            this.DownloadYorktownReportCommand = new RelayCommand(DownloadYorktownReport);
            this.OpenFileCommand = new RelayCommand(OpenFromFile);
            this.SaveCommand = new RelayCommand(Save);
            this.SaveToDeviceCommand = new RelayCommand(SaveToDevice);
            this.SaveSetupToDeviceCommand = new RelayCommand(SaveSetupToDevice);
            this.SaveReferenceToDeviceCommand = new RelayCommand(SaveReferenceToDevice);
            this.SaveToDatabaseCommand = new RelayCommand(SaveToDatabase);
            this.SaveToFileCommand = new RelayCommand(SaveToFile);
            this.CopyCommand = new RelayCommand(Copy);
            this.CopyScreenCommand = new RelayCommand(CopyScreen);
            this.CopyWaveformCommand = new RelayCommand(CopyWaveform);
            this.PrintCommand = new RelayCommand(Print);
            this.PrintScreenCommand = new RelayCommand(PrintScreen);
            this.PrintWaveformCommand = new RelayCommand(PrintWaveform);
            this.PrintScreenAsReportCommand = new RelayCommand(PrintScreenAsReport);
            this.PrintWaveformAsReportCommand = new RelayCommand(PrintWaveformAsReport);
            this.AnalyzeCommand = new RelayCommand(Analyze);
            this.AnalyzeOverviewCommand = new RelayCommand(AnalyzeOverview);
            this.AnalyzeWaveformCommand = new RelayCommand(AnalyzeWaveform);
            this.AnalyzeFFTCommand = new RelayCommand(AnalyzeFFT);
            this.LogCommand = new RelayCommand(Log);
            this.LogReadingsCommand = new RelayCommand(LogReadings);
            this.LogWaveformsCommand = new RelayCommand(LogWaveforms);
            this.RemoteControlCommand = new RelayCommand(RemoteControl);
            this.ConfigurationCommand = new RelayCommand(Configuration);
            this.HelpCommand = new RelayCommand(Help);
            this.HelpManualCommand = new RelayCommand(HelpManual);
            this.HelpAboutCommand = new RelayCommand(HelpAbout);
            this.ExitCommand = new RelayCommand(Exit);

            // ResetLastActiveButton reads the theme through ViewModelLocator.UserInterfaceControl,
            // so that object must exist before this view model is constructed. The Home highlight
            // that follows is written to the field directly and raises no notification.
            ResetLastActiveButton();
            //button select highlighting
            homeForeground = selmetraYellow;            
        }

        /// <summary>
        /// Private property, so it is only reachable from inside this class. The setter stores the
        /// value and raises its change notification.
        /// </summary>
        private int MenuItemFontSize
        {
            get { return menuItemFontSize; }
            set
            {
                menuItemFontSize = value;
                RaisePropertyChanged("MenuItemFontSize");
            }
        }

        /// <summary>
        /// Private like MenuItemFontSize, with the same store-and-notify setter.
        /// </summary>
        private int MenuButtonHeightSize
        {
            get { return menuButtonHeightSize; }
            set
            {
                menuButtonHeightSize = value;
                RaisePropertyChanged("MenuButtonHeightSize");
            }
        }

        /// <summary>
        /// Recomputes the connection-dependent entries from this flag. Connect is offered only when
        /// no device is detected. Disconnect, Open from device, Remote control and Save to device
        /// are offered only when one is. All of them also need logging and remote control to be
        /// ready. The setter never compares with the old value, so assigning the current value
        /// again is how LoggingReady and RemoteControlReady re-derive these flags.
        /// </summary>
        public bool DeviceDetected
        {
            get { return deviceDetected; }
            set 
            { 
                deviceDetected = value;

                // Example: value false, loggingReady true, remoteControlReady true stores true,
                // but the getter still reports false while connectRunning or !menuEnabled holds.
                ConnectEnabled = !value && LoggingReady && remoteControlReady;
                
                DisconnectEnabled = value && LoggingReady && remoteControlReady;
                OpenFromDeviceEnabled = value && LoggingReady && remoteControlReady;
                RemoteControlEnabled = value && LoggingReady && remoteControlReady;
                // Log ignores remote control here. With a device, logging ready and
                // remoteControlReady false, Log is true after this line. DeviceReady, when rerun
                // after this setter, recomputes Log with the stricter check.
                LogEnabled = value && LoggingReady;
                // Reads the SaveEnabled getter, which is false whenever menuEnabled is false. A
                // device detected while the menu is disabled therefore leaves Save to device off
                // until SaveEnabled or this setter runs again.
                SaveToDeviceEnabled = value && SaveEnabled && LoggingReady && remoteControlReady;

                // Visibility follows the raw flag, not the readiness checks, so Disconnect is
                // shown as soon as a device is detected, even while it is disabled.
                ConnectVisibility = value ? Visibility.Collapsed : Visibility.Visible;
                DisconnectVisibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Read-only pass-through to the locator with no change notification of its own.
        /// SaveEnabled samples it only at the moment Save is enabled.
        /// </summary>
        public bool DatabaseAvailable
        {
            get { return ViewModelLocator.DatabaseAvailable; }
        }        

        /// <summary>
        /// Puts the capability flags back to their defaults: every optional feature off except
        /// replay download, which is on. Each assignment goes through its property, so the
        /// Visibility or Enabled binding that depends on it is refreshed.
        /// </summary>
        public void ResetCapabilites()
        {
            InstrumentCanDownloadSaved = false;
            InstrumentCanDownloadRecordings = false;
            InstrumentCanDownloadYorktownReport = false;
            InstrumentCanSaveReference = false;
            InstrumentCanUseRemoteControl = false;

            InstrumentCanDownloadReplay = true;
        }

        /// <summary>
        /// Recomputes Open from device, Remote control and Log from this flag combined with
        /// DeviceDetected, LoggingReady and remoteControlReady. The download commands and
        /// SaveSetupToDevice set it false, which greys these entries until something sets it true
        /// again.
        /// </summary>
        public bool DeviceReady
        {
            get { return deviceReady; }
            set
            {
                deviceReady = value;                

                // The result also depends on DeviceDetected, so DeviceDetected has to be current
                // before this setter runs. LoggingReady and RemoteControlReady keep that order.
                OpenFromDeviceEnabled = value && DeviceDetected && LoggingReady && remoteControlReady;
                RemoteControlEnabled = value && DeviceDetected && LoggingReady && remoteControlReady;
                LogEnabled = value && DeviceDetected && LoggingReady && remoteControlReady;

                // Demo mode with simulated data overrides the result above, so Open from device
                // and Log stay usable without a device. The same override sits in SimulateData, so
                // it holds whichever of the two setters runs last.
                if(ViewModelLocator.UserInterfaceControl.DemoMode && simulateData)
                {
                    OpenFromDeviceEnabled = true;
                    LogEnabled = true;
                }
            }
        }

        /// <summary>
        /// Global enable for the menu and two home-page controls. Most Enabled getters read
        /// menuEnabled, so this one switch greys or restores them all.
        /// </summary>
        public bool MenuEnabled
        {
            get{return menuEnabled;}
            set 
            { 
                menuEnabled = value;
                // Mirrors the flag onto the home page's filter options and its unsaved-only
                // toggle, so ViewModelLocator.HomePageStatic must already exist when this setter
                // runs.
                ViewModelLocator.HomePageStatic.FilterOptionsEnabled = value;
                ViewModelLocator.HomePageStatic.UnsavedOnlyEnabled = value;
                // An empty property name tells WPF bindings that every property changed. This
                // re-evaluates each getter that reads menuEnabled without raising every name
                // separately.
                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Changes in logging readiness reach almost the whole menu. After storing the flag, the
        /// setter reassigns DeviceDetected, DeviceReady and NumberOfSelectedSnapshots their current
        /// values only to rerun their setters, which fold loggingReady into their results.
        /// </summary>
        public bool LoggingReady
        {
            get { return loggingReady; }
            set 
            { 
                loggingReady = value;
                // Set here and then overwritten by the DeviceDetected and DeviceReady setters just
                // below. DeviceReady runs last, so it decides the final Log value, including the
                // demo override.
                LogEnabled = value;

                // DeviceDetected must run before DeviceReady, because DeviceReady reads
                // DeviceDetected and both write OpenFromDeviceEnabled and RemoteControlEnabled.
                // The later, stricter DeviceReady result is the one that stays.
                DeviceDetected = deviceDetected;
                DeviceReady = deviceReady;
                NumberOfSelectedSnapshots = numberOfSelectedSnapshots;
                OpenEnabled = value;
                HomeEnabled = value;
                HelpEnabled = value;
                ConfigurationEnabled = value;

                // Turning logging off also disables Copy and Print and collapses their
                // sub-entries. Turning it back on does not re-enable them; that needs a later
                // EnablePrintCopyButtons call with true arguments.
                if (!value)
                    EnablePrintCopyButtons(false, false, false);
            }
        }

        /// <summary>
        /// Counterpart of LoggingReady for the remote-control view. It reruns the connection
        /// setters so remoteControlReady is folded in, and drives Open, Help and Configuration from
        /// the new value.
        /// </summary>
        public bool RemoteControlReady
        {
            get { return remoteControlReady; }
            set
            {
                remoteControlReady = value;
                // Like LogEnabled in LoggingReady, this value is overwritten by the DeviceDetected
                // and DeviceReady setters that follow, which also require a detected, ready
                // device.
                RemoteControlEnabled = value;

                DeviceDetected = deviceDetected;
                DeviceReady = deviceReady;
                NumberOfSelectedSnapshots = numberOfSelectedSnapshots;
                OpenEnabled = value;
                // Home stays enabled whatever the value, so it remains clickable while the rest is
                // locked. Home in turn sets RemoteControlReady back to true when logging and the
                // device are ready.
                HomeEnabled = true;
                HelpEnabled = value;
                ConfigurationEnabled = value;
            }
        }

        /// <summary>
        /// Stores the count only. It raises no notification and recomputes nothing, so the
        /// reassignments in the readiness setters change no other state.
        /// </summary>
        public int NumberOfSelectedSnapshots
        {
            get { return numberOfSelectedSnapshots; }
            set
            {
                numberOfSelectedSnapshots = value;                
            }
        }

        /// <summary>
        /// Only the true case in demo mode acts here. Clearing the flag does not disable the two
        /// entries again; that happens on the next DeviceDetected or DeviceReady assignment.
        /// </summary>
        public bool SimulateData
        {
            get { return simulateData; }
            set
            {
                simulateData = value;

                if(ViewModelLocator.UserInterfaceControl.DemoMode && simulateData)
                {
                    OpenFromDeviceEnabled = true;
                    LogEnabled = true;
                }
            }
        }

        /// <summary>
        /// Gets the HomeCommand.
        /// </summary>
        public RelayCommand HomeCommand
        {
            // Set once in the constructor. The private setter keeps outside code from replacing
            // the command the view holds; the other command properties follow the same pattern.
            get;
            private set;
        }

        /// <summary>
        /// Starts a connection attempt with the same steps as the Connect command, except that
        /// SilentConnect is set to true; unlike Connect it is public. It highlights Connect, marks
        /// a connection as running, resets the main view model's detection flags to the detecting
        /// state, and then calls UserInterfaceControl.Connect.
        /// </summary>
        public void TryToConnect()
        {
            ResetLastActiveButton();
            ConnectForeground = selmetraYellow;

            // Setting ConnectRunning on the locator's menu raises ConnectEnabled, which greys
            // Connect until ConnectRunning is cleared again.
            ViewModelLocator.MenuStatic.ConnectRunning = true;
            ViewModelLocator.MainStatic.DeviceDetecting = true;
            ViewModelLocator.MainStatic.DeviceDetected = false;
            ViewModelLocator.MainStatic.DeviceDisconnected = false;
            ViewModelLocator.MainStatic.NoDeviceDetected = false;            
            // This line is the only difference from Connect, which sets SilentConnect to false.
            // Its effect depends on the code that reads the flag.
            ViewModelLocator.SilentConnect = true;

            // Called after every flag above is set, so the main view model is already in the
            // detecting state when the connect request is made.
            ViewModelLocator.UserInterfaceControl.Connect();                     
        }

        /// <summary>
        /// Raises ConnectEnabled rather than its own name, because ConnectEnabled's getter reads
        /// connectRunning and is the value that changes for the Connect button.
        /// </summary>
        public bool ConnectRunning
        {
            get { return connectRunning; }
            set 
            { 
              connectRunning = value;
              RaisePropertyChanged("ConnectEnabled");
            }
        }

        public bool ConnectEnabled
        {
            // Example: connectEnabled true, menuEnabled true, connectRunning true gives false.
            // After ConnectRunning is set false, the same inputs give true.
            get { return connectEnabled && menuEnabled && !connectRunning; }
            set
            {
                connectEnabled = value;
                RaisePropertyChanged("ConnectEnabled");
            }
        }

        public bool DisconnectEnabled
        {
            // Stored flag gated by menuEnabled. DeviceDetected is the main writer and needs a
            // device plus both readiness flags.
            get { return disconnectEnabled && menuEnabled; }
            set
            {
                disconnectEnabled = value;
                RaisePropertyChanged("DisconnectEnabled");
            }
        }

        public bool HomeEnabled
        {
            // Stored flag gated by menuEnabled. LoggingReady copies its value here, and
            // RemoteControlReady sets it to true regardless of its own value.
            get { return homeEnabled && menuEnabled; }
            set
            {
                homeEnabled = value;
                RaisePropertyChanged("HomeEnabled");
            }
        }

        /// <summary>
        /// Sets and gets the home visibility property.
        /// </summary>
        public Visibility HomeVisibility
        {
            get { return homeVisibility; }
            set
            {
                homeVisibility = value;
                RaisePropertyChanged("HomeVisibility");
            }
        }

        public System.Windows.Media.Brush HomeForeground
        {
            get { return homeForeground; }
            set
            {
                homeForeground = value;
                RaisePropertyChanged("HomeForeground");
            }
        }


        /// <summary>
        /// Lets code outside the menu move the highlight to Analyze waveform without calling
        /// ShowAnalyzeWaveform or changing any Enabled flag, as the AnalyzeWaveform command does.
        /// </summary>
        public void SetAnalyzeWaveformButton()
        {
            ResetLastActiveButton();
            AnalyzeWaveformForeground = selmetraYellow;
        }

        public Visibility ConnectVisibility
        {
            get { return connectVisibility; }
            set
            {
                connectVisibility = value;
                RaisePropertyChanged("ConnectVisibility");
            }
        }

        public Visibility DisconnectVisibility
        {
            get { return disconnectVisibility; }
            set
            {
                disconnectVisibility = value;
                RaisePropertyChanged("DisconnectVisibility");
            }
        }

        public System.Windows.Media.Brush ConnectForeground
        {
            get { return connectForeground; }
            set
            {
                connectForeground = value;
                RaisePropertyChanged("ConnectForeground");
            }
        }

        public System.Windows.Media.Brush DisconnectForeground
        {
            get { return disconnectForeground; }
            set
            {
                disconnectForeground = value;
                RaisePropertyChanged("DisconnectForeground");
            }
        }

        /// <summary>
        /// COnnect
        /// </summary>
        public RelayCommand ConnectCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Shows the home page and restores entries that other views switched off. With logging
        /// ready, Open is re-enabled. If the device is also ready, Open from device and Remote
        /// control follow DeviceDetected and RemoteControlReady is reset to true. Log is recomputed
        /// outside the logging check, and all sub-menus are collapsed.
        /// </summary>
        private void Home()
        {
            ResetLastActiveButton();
            HomeForeground = selmetraYellow;

            // The page is shown before any flag changes. Later assignments in this method only
            // adjust which entries are enabled on top of it.
            ViewModelLocator.ShowHomePage();

            if(LoggingReady)
            {
                if(DeviceReady)
                {
                    OpenFromDeviceEnabled = DeviceDetected;
                    RemoteControlEnabled = DeviceDetected;
                    // Setting RemoteControlReady true reruns DeviceDetected and DeviceReady. Those
                    // recompute Open from device and Remote control with the readiness checks,
                    // overwriting the two plain assignments just above.
                    RemoteControlReady = true;
                }
                OpenEnabled = true;
            }
            // Example: device detected and ready gives Log enabled even when logging is not ready,
            // because this line does not check LoggingReady. The getter still ANDs the flag with
            // menuEnabled.
            LogEnabled = DeviceDetected && DeviceReady;

            // Open, Save, Copy, Print, Analyze and Log call Home before their own steps, so this
            // collapse also runs at the start of each of them.
            CollapseAll();           
        }

        /// <summary>
        /// Connection attempt started from the menu button. It runs the same steps as TryToConnect,
        /// but sets SilentConnect to false before calling UserInterfaceControl.Connect.
        /// </summary>
        private void Connect()
        {
            ResetLastActiveButton();
            ConnectForeground = selmetraYellow;

            ViewModelLocator.MenuStatic.ConnectRunning = true;
            ViewModelLocator.MainStatic.DeviceDetecting = true;
            ViewModelLocator.MainStatic.DeviceDetected = false;
            ViewModelLocator.MainStatic.DeviceDisconnected = false;
            ViewModelLocator.MainStatic.NoDeviceDetected = false;
            ViewModelLocator.SilentConnect = false;            

            ViewModelLocator.UserInterfaceControl.Connect();
        }

        /// <summary>
        /// Disconnect command
        /// </summary>
        public RelayCommand DisconnectCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Public, so it can be called outside the Disconnect command too. It sets DeviceDetected
        /// false, marks the main view model as disconnected, and asks UserInterfaceControl to
        /// disconnect.
        /// </summary>
        public void Disconnect()
        {
            ResetLastActiveButton();
            DisconnectForeground = selmetraYellow;

            // Set true before DeviceDetected, whose setter then overwrites it with !false &&
            // LoggingReady && remoteControlReady. It therefore stays false if either readiness
            // flag is false.
            ConnectEnabled = true;
            DeviceDetected = false;

            ViewModelLocator.MainStatic.DeviceDetecting = false;
            ViewModelLocator.MainStatic.DeviceDetected = false;
            ViewModelLocator.MainStatic.DeviceDisconnected = true;
            ViewModelLocator.MainStatic.NoDeviceDetected = false;

            ViewModelLocator.UserInterfaceControl.Disconnect();

            // Blocks the calling thread for 100 ms after the disconnect request and before the
            // Connect and Disconnect visibilities are assigned.
            System.Threading.Thread.Sleep(100);

            // Repeats the swap that the DeviceDetected setter already made with false above.
            ConnectVisibility = Visibility.Visible;
            DisconnectVisibility = Visibility.Collapsed;
        }




        //# OpenMenu View - Open Menu
        #region Open Menu
        /// <summary>
        /// Open Menu
        /// </summary>
        public bool OpenEnabled
        {
            // Stored flag gated by menuEnabled. The analyze commands and RemoteControl clear it;
            // Home, LoggingReady and RemoteControlReady set it again.
            get { return openEnabled && menuEnabled; }
            set
            {
                openEnabled = value;
                RaisePropertyChanged("OpenEnabled");
            }
        }

        public Visibility OpenVisibility
        {
            get { return openVisibility; }
            set
            {
                openVisibility = value;
                // Collapsing Open cascades to its two sub-entries, and OpenFromDeviceVisibility in
                // turn collapses the download entries. Making Open visible reopens none of them.
                if (value == Visibility.Collapsed)
                {
                    OpenFromDeviceVisibility = Visibility.Collapsed;
                    OpenFromFileVisibility = Visibility.Collapsed;

                }
                RaisePropertyChanged("OpenVisibility");
            }
        }

        public Brush OpenForeground
        {
            get { return openForeground; }
            set
            {
                openForeground = value;
                RaisePropertyChanged("OpenForeground");
            }
        }

        public RelayCommand OpenCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Hides every sub-entry and leaves the top-level entries alone. Download active, replay
        /// and stored are not listed because collapsing OpenFromDeviceVisibility already collapses
        /// them.
        /// </summary>
        public void CollapseAll()
        {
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
            DownloadRecordingsVisibility = Visibility.Collapsed;
            DownloadYorktownReportVisibility = Visibility.Collapsed;
        }
        public void ResetLastActiveButton()
        {
            // Entries go back to the theme's text colour: white for "ExpressionDark", black for
            // every other theme. Every command calls this first and then paints its own entry in
            // selmetraYellow, which makes it the highlighted one.
            System.Windows.Media.Brush foregroundColor = Brushes.Black;
            // ThemeSelected is compared as an exact, case-sensitive string, and the chain through
            // UserInterfaceControl and its control center must be non-null.
            if(ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ThemeSelected == "ExpressionDark")
            {
                foregroundColor = Brushes.White;
            }                
            // Each assignment goes through a property setter and raises its own change
            // notification, so one call raises 35 notifications.
            HomeForeground = foregroundColor;
            ConnectForeground = foregroundColor;
            DisconnectForeground = foregroundColor;
            OpenForeground = foregroundColor;
            OpenFromDeviceForeground = foregroundColor;
            DownloadActiveForeground = foregroundColor;
            DownloadReplayForeground = foregroundColor;
            DownloadStoredForeground = foregroundColor;
            OpenFromFileForeground = foregroundColor;
            SaveForeground = foregroundColor;
            SaveToDeviceForeground = foregroundColor;
            SaveSetupToDeviceForeground = foregroundColor;
            SaveReferenceToDeviceForeground = foregroundColor;
            SaveToDatabaseForeground = foregroundColor;
            SaveToFileForeground = foregroundColor;
            CopyForeground = foregroundColor;
            CopyScreenForeground = foregroundColor;
            CopyWaveformForeground = foregroundColor;
            AnalyzeForeground = foregroundColor;
            AnalyzeOverviewForeground = foregroundColor;
            AnalyzeWaveformForeground = foregroundColor;
            AnalyzeFFTForeground = foregroundColor;
            LogForeground = foregroundColor;
            LogReadingsForeground = foregroundColor;
            LogWaveformsForeground = foregroundColor;
            PrintForeground = foregroundColor;
            PrintScreenForeground = foregroundColor;
            PrintWaveformForeground = foregroundColor;
            PrintScreenAsReportForeground = foregroundColor;
            RemoteControlForeground = foregroundColor;
            ConfigurationForeground = foregroundColor;
            HelpForeground = foregroundColor;
            HelpManualForeground = foregroundColor;
            HelpAboutForeground = foregroundColor;
            ExitForeground = foregroundColor;
        }
        #endregion

        //# OpenMenu View - Print Menu
        #region Print Menu
        /// <summary>
        /// Print
        /// </summary>
        public bool PrintEnabled
        {
            // Stored flag gated by menuEnabled. The setter below decides the stored flag and the
            // sub-entry flags.
            get { return printEnabled && menuEnabled; }
            set
            {
                // In demo mode the value is ignored, and Print plus all four sub-entries are
                // forced off. Otherwise the value goes to Print screen and Print waveform only,
                // and the report variants keep what EnablePrintCopyButtons last gave them.
                if (ViewModelLocator.UserInterfaceControl.DemoMode)
                {
                    printEnabled = false;
                    PrintScreenEnabled = false;
                    PrintWaveformEnabled = false;
                    PrintScreenAsReportEnabled = false;
                    PrintWaveformAsReportEnabled = false;
                }
                else
                {
                    printEnabled = value;
                    PrintScreenEnabled = value;
                    PrintWaveformEnabled = value;
                }
                RaisePropertyChanged("PrintEnabled");
            }
        }

        public Visibility PrintVisibility
        {
            get { return printVisibility; }
            set
            {
                printVisibility = value;
                // Collapsing Print also collapses its four sub-entries. Making it visible reopens
                // none of them.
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

        public Brush PrintForeground
        {
            get { return printForeground; }
            set
            {
                printForeground = value;
                RaisePropertyChanged("PrintForeground");
            }
        }

        public RelayCommand PrintCommand
        {
            get;
            private set;
        }

        #endregion


        //# OpenMenu 1 - Analyze Menu
        #region Analyze Menu
        /// <summary>
        /// Analyze
        /// </summary>
        public bool AnalyzeEnabled
        {
            // Set directly by EnableWaveformButtons and derived by CheckMainMenuButtons. Setting
            // it does not change the sub-entries' own flags.
            get { return analyzeEnabled && menuEnabled; }
            set
            {
                analyzeEnabled = value;
                RaisePropertyChanged("AnalyzeEnabled");
            }
        }

        public Visibility AnalyzeVisibility
        {
            get { return analyzeVisibility; }
            set
            {
                analyzeVisibility = value;
                // Collapsing Analyze also collapses its three sub-entries. Making it visible
                // reopens none of them.
                if (value == Visibility.Collapsed)
                {
                    AnalyzeOverviewVisibility = Visibility.Collapsed;
                    AnalyzeWaveformVisibility = Visibility.Collapsed;
                    AnalyzeFFTVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("AnalyzeVisibility");
            }
        }
        public Brush AnalyzeForeground
        {
            get { return analyzeForeground; }
            set
            {
                analyzeForeground = value;
                RaisePropertyChanged("AnalyzeForeground");
            }
        }

        public RelayCommand AnalyzeCommand
        {
            get;
            private set;
        }
        #endregion


        //# OpenMenu 1 - Log Menu
        #region Log Menu
        /// <summary>
        /// View log
        /// </summary>
        public bool LogEnabled
        {
            // Setting it also copies the value onto Log readings and Log waveforms, so the three
            // log entries always change together.
            get { return logEnabled && menuEnabled; }
            set
            {
                logEnabled = value;
                LogReadingsEnabled = value;
                LogWaveformsEnabled = value;
                RaisePropertyChanged("LogEnabled");
            }
        }

        public Visibility LogVisibility
        {
            get { return logVisibility; }
            set
            {
                logVisibility = value;
                // Collapsing Log also collapses its two sub-entries.
                if (value == Visibility.Collapsed)
                {
                    LogReadingsVisibility = Visibility.Collapsed;
                    LogWaveformsVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("LogVisibility");
            }
        }

        public Brush LogForeground
        {
            get { return logForeground; }
            set
            {
                logForeground = value;
                RaisePropertyChanged("LogForeground");
            }
        }

        public RelayCommand LogCommand
        {
            get;
            private set;
        }



        public bool RemoteControlEnabled
        {
            // Stored flag gated by menuEnabled. The connection setters, Home and RemoteControl all
            // write it; the last writer wins.
            get { return remoteControlEnabled && menuEnabled; }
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
                // Capability check first. While InstrumentCanUseRemoteControl is false the getter
                // returns Collapsed even if the stored value is Visible, and that property raises
                // this name so the binding re-reads it.
                if (!instrumentCanUseRemoteControl)
                    return Visibility.Collapsed;

                return remoteControlVisibility; 
            }
            set
            {
                remoteControlVisibility = value;
                RaisePropertyChanged("RemoteControlVisibility");
            }
        }

        public Brush RemoteControlForeground
        {
            get { return remoteControlForeground; }
            set
            {
                remoteControlForeground = value;
                RaisePropertyChanged("RemoteControlForeground");
            }
        }

        public RelayCommand RemoteControlCommand
        {
            get;
            private set;
        }



        public bool ConfigurationEnabled
        {
            // Stored flag gated by menuEnabled. LoggingReady and RemoteControlReady copy their
            // value here.
            get { return configurationEnabled && menuEnabled; }
            set
            {
                configurationEnabled = value;
                RaisePropertyChanged("ConfigurationEnabled");
            }
        }

        public Visibility ConfigurationVisibility
        {
            get { return configurationVisibility; }
            set
            {
                configurationVisibility = value;
                RaisePropertyChanged("ConfigurationVisibility");
            }
        }

        public Brush ConfigurationForeground
        {
            get { return configurationForeground; }
            set
            {
                configurationForeground = value;
                RaisePropertyChanged("ConfigurationForeground");
            }
        }

        public RelayCommand ConfigurationCommand
        {
            get;
            private set;
        }
        #endregion


        //# OpenMenu Help - Help Menu
        #region Help Menu
        public bool HelpEnabled
        {
            // Stored flag gated by menuEnabled. The setter also copies the value onto Manual and
            // About.
            get { return helpEnabled && menuEnabled; }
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
            get { return helpVisibility; }
            set
            {
                helpVisibility = value;
                // Collapsing Help also collapses Manual and About.
                if (value == Visibility.Collapsed)
                {
                    HelpManualVisibility = Visibility.Collapsed;
                    HelpAboutVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("HelpVisibility");
            }
        }

        public Brush HelpForeground
        {
            get { return helpForeground; }
            set
            {
                helpForeground = value;
                RaisePropertyChanged("HelpForeground");
            }
        }

        public RelayCommand HelpCommand
        {
            get;
            private set;
        }


        public bool ExitEnabled
        {
            // Stored flag gated by menuEnabled, so clearing MenuEnabled greys Exit as well.
            get { return exitEnabled && menuEnabled; }
            set
            {
                exitEnabled = value;
                RaisePropertyChanged("ExitEnabled");
            }
        }

        public Visibility ExitVisibility
        {
            get { return exitVisibility; }
            set
            {
                exitVisibility = value;
                RaisePropertyChanged("ExitVisibility");
            }
        }


        public Brush ExitForeground
        {
            get { return exitForeground; }
            set
            {
                exitForeground = value;
                RaisePropertyChanged("ExitForeground");
            }
        }

        public RelayCommand ExitCommand
        {
            get;
            private set;
        }
        #endregion


        /// <summary>
        /// Runs Home first, which shows the home page and collapses every sub-menu. It then removes
        /// Home's highlight, highlights Open and shows Open from device and Open from file.
        /// </summary>
        private void Open()
        {
            Home();
            ResetLastActiveButton();
            OpenForeground = selmetraYellow;

            System.Windows.Visibility openTmp = Visibility.Collapsed;
            // openFromDeviceVisibility is read after Home has run CollapseAll, so at this point it
            // reflects the collapsed state.
            if (openFromDeviceVisibility == Visibility.Collapsed)
                openTmp = Visibility.Visible;

            CollapseAll();
            OpenFromDeviceVisibility = openTmp;
            OpenFromFileVisibility = openTmp;
        }

        /// <summary>
        /// Shows or hides the five download entries of Open from device as one group. There is no
        /// CollapseAll, so the Open group stays visible while this group changes. The
        /// capability-gated getters still hide the replay, stored, recordings and report entries
        /// the instrument lacks.
        /// </summary>
        private void OpenFromDevice()
        {
            ResetLastActiveButton();
            OpenFromDeviceForeground = selmetraYellow;

            System.Windows.Visibility openTmp = Visibility.Collapsed;
            // downloadActiveVisibility stands for the whole group. Collapsed means the group is
            // opened; anything else closes it. Example: a first click shows the five entries, and
            // a second click hides them.
            if (downloadActiveVisibility == Visibility.Collapsed)
                openTmp = Visibility.Visible;

            DownloadActiveVisibility = openTmp;
            DownloadReplayVisibility = openTmp;
            DownloadStoredVisibility = openTmp; 
            DownloadRecordingsVisibility = openTmp;
            DownloadYorktownReportVisibility = openTmp;
        }

        /// <summary>
        /// Starts a download of the active data. It clears the home page selection, sets
        /// DeviceReady false so the device entries are greyed until it is set true again, asks
        /// UserInterfaceControl for the download, and closes the menus.
        /// </summary>
        private void DownloadActive()
        {
            // The home page selection is cleared before anything else, so the selection-driven
            // entries no longer refer to the old snapshots.
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ResetLastActiveButton();
            DownloadActiveForeground = selmetraYellow;

            DeviceReady = false;
            ViewModelLocator.UserInterfaceControl.DownloadActive();
            CollapseAll();
        }

        /// <summary>
        /// Switches only Copy screen and Print screen. The top-level Copy keeps its state until
        /// CheckMainMenuButtons or CopyEnabled recomputes it.
        /// </summary>
        public void EnableScreenButtons(bool enable)
        {
            CopyScreenEnabled = enable;
            PrintScreenEnabled = enable;
        }

        /// <summary>
        /// Turns the waveform-related copy, print and analyze entries on or off together, including
        /// the top-level Analyze entry itself.
        /// </summary>
        public void EnableWaveformButtons(bool enable)
        {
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
        /// Derives the top-level Analyze and Copy entries from their sub-entries: each is enabled
        /// when any of its sub-entries is. The reads go through the getters, so with menuEnabled
        /// false every input and both results are false. Example: Copy screen enabled and Copy
        /// waveform disabled gives Copy enabled.
        /// </summary>
        public void CheckMainMenuButtons()
        {
            AnalyzeEnabled = (AnalyzeOverviewEnabled || AnalyzeWaveformEnabled || AnalyzeFFTEnabled);
            CopyEnabled = (CopyScreenEnabled || CopyWaveformEnabled);
        }

        /// <summary>
        /// Sets Copy and Print, each also needing logging and remote control to be ready, and
        /// collapses the sub-entries of whichever was not requested. Example: (true, false, true)
        /// with both ready enables Copy and its two sub-entries, disables Print, Print screen and
        /// Print waveform, and collapses all four print sub-entries; enablePrintAsReport is
        /// ignored.
        /// </summary>
        public void EnablePrintCopyButtons(bool enableCopy, bool enablePrint, bool enablePrintAsReport)
        {
            CopyEnabled = (enableCopy && LoggingReady && remoteControlReady);
            PrintEnabled = (enablePrint && LoggingReady && remoteControlReady);
            
            // The collapse tests the arguments, not the computed values. A true enableCopy while
            // logging is not ready disables Copy but leaves its sub-entries visible.
            if (!enableCopy)
            {
                CopyScreenVisibility = Visibility.Collapsed;
                CopyWaveformVisibility = Visibility.Collapsed;
            }

            if (!enablePrint)
            {
                PrintScreenVisibility = Visibility.Collapsed;
                PrintWaveformVisibility = Visibility.Collapsed;
                                
                PrintScreenAsReportVisibility = Visibility.Collapsed;
                PrintWaveformAsReportVisibility = Visibility.Collapsed;
            }
            else
            {
                // The report variants are switched only here, and only when printing was
                // requested.
                PrintScreenAsReportEnabled = enablePrintAsReport;
                PrintWaveformAsReportEnabled = enablePrintAsReport;
            }
        }

        /// <summary>
        /// Same sequence as DownloadActive, but for replay data. It greys the device entries
        /// through DeviceReady until something sets it true again.
        /// </summary>
        private void DownloadReplay()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ResetLastActiveButton();
            DownloadReplayForeground = selmetraYellow;

            DeviceReady = false;
            ViewModelLocator.UserInterfaceControl.DownloadReplay();
            CollapseAll();
        }

        /// <summary>
        /// Same sequence as DownloadActive, but it requests the stored snapshot from
        /// UserInterfaceControl.
        /// </summary>
        private void DownloadStored()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ResetLastActiveButton();
            DownloadStoredForeground = selmetraYellow;

            DeviceReady = false;
            ViewModelLocator.UserInterfaceControl.DownloadStoredSnapshot();
            CollapseAll();
        }

        
        /// <summary>
        /// Unlike the other downloads it leaves DeviceReady alone. Instead it disables the whole
        /// menu through the locator's menu instance, which greys the entries that read menuEnabled
        /// until MenuEnabled is set true again.
        /// </summary>
        private void DownloadRecordings()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ResetLastActiveButton();
            DownloadStoredForeground = selmetraYellow;
            openFromDeviceEnabled = false;
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ViewModelLocator.UserInterfaceControl.DownloadStoredRecording();
            CollapseAll();
        }

        /// <summary>
        /// Same steps as DownloadRecordings, but requests the Yorktown report from
        /// UserInterfaceControl.
        /// </summary>
        private void DownloadYorktownReport()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ResetLastActiveButton();
            DownloadStoredForeground = selmetraYellow;
            openFromDeviceEnabled = false;
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ViewModelLocator.UserInterfaceControl.DownloadYorktownReport();
            CollapseAll();
        }

        public bool InstrumentCanDownloadSaved
        {
            get { return instrumentCanDownloadSaved; }
            set
            {
                instrumentCanDownloadSaved = value;
                // Raises DownloadStoredVisibility rather than its own name, because that getter is
                // where the capability takes effect.
                RaisePropertyChanged("DownloadStoredVisibility");                
            }
        }

        public bool InstrumentCanDownloadRecordings
        {
            get { return instrumentCanDownloadRecordings; }
            set
            {
                instrumentCanDownloadRecordings = value;
                // Raises the visibility whose getter reads this capability, so the recordings
                // entry is re-evaluated at once.
                RaisePropertyChanged("DownloadRecordingsVisibility");
            }
        }

        public bool InstrumentCanDownloadYorktownReport
        {
            get { return instrumentCanDownloadYorktownReport; }
            set
            {
                instrumentCanDownloadYorktownReport = value;
                // Raises only the visibility name, although DownloadYorktownReportEnabled reads
                // the capability too.
                RaisePropertyChanged("DownloadYorktownReportVisibility");
            }
        }

        public bool InstrumentCanSaveReference
        {
            get { return instrumentCanSaveReference; }
            set
            {
                instrumentCanSaveReference = value;
                // Raises SaveReferenceToDeviceVisibility, the only getter that reads this
                // capability.
                RaisePropertyChanged("SaveReferenceToDeviceVisibility");
            }
        }

        public bool InstrumentCanUseRemoteControl
        {
            get { return instrumentCanUseRemoteControl; }
            set
            {
                instrumentCanUseRemoteControl = value;
                // Raises RemoteControlVisibility, the only getter that reads this capability.
                RaisePropertyChanged("RemoteControlVisibility");
            }
        }

        public bool InstrumentCanDownloadReplay
        {
            get { return instrumentCanDownloadReplay; }
            set
            {
                instrumentCanDownloadReplay = value;
                RaisePropertyChanged("DownloadReplayEnabled");
            }
        }

        

        //# OpenMenu 1 - OpenFromDevice Sub Menu
        #region OpenFromDevice Sub Menu
        /// <summary>
        /// OpenFromDevice
        /// </summary>
        public bool OpenFromDeviceEnabled
        {
            // Stored flag gated by menuEnabled. The connection setters compute it, and the demo
            // override can force it to true.
            get { return openFromDeviceEnabled && menuEnabled; }
            set
            {
                openFromDeviceEnabled = value;
                RaisePropertyChanged("OpenFromDeviceEnabled");
            }
        }

        public Visibility OpenFromDeviceVisibility
        {
            get { return openFromDeviceVisibility; }
            set
            {
                openFromDeviceVisibility = value;
                // Collapsing the device group also hides its download entries. Making it visible
                // reopens none of them.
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

        public Brush OpenFromDeviceForeground
        {
            get { return openFromDeviceForeground; }
            set
            {
                openFromDeviceForeground = value;
                RaisePropertyChanged("OpenFromDeviceForeground");
            }
        }

        public RelayCommand OpenFromDeviceCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command for OpenFromDevice / DownloadActive button.
        /// </summary>
        public bool DownloadActiveEnabled
        {
            get { return downloadActiveEnabled && menuEnabled; }
            set
            {
                downloadActiveEnabled = value;
                RaisePropertyChanged("DownloadActiveEnabled");
            }
        }

        public Visibility DownloadActiveVisibility
        {
            get { return downloadActiveVisibility; }
            set
            {
                downloadActiveVisibility = value;
                RaisePropertyChanged("DownloadActiveVisibility");
            }
        }

        public Brush DownloadActiveForeground
        {
            get { return downloadActiveForeground; }
            set
            {
                downloadActiveForeground = value;
                RaisePropertyChanged("DownloadActiveForeground");
            }
        }

        public RelayCommand DownloadActiveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command for DownloadReplay.
        /// </summary>
        public bool DownloadReplayEnabled
        {
            // Example: menu enabled but replay capability false gives false, whatever
            // downloadReplayEnabled holds.
            get { return menuEnabled && instrumentCanDownloadReplay && downloadReplayEnabled; }
            set
            {
                RaisePropertyChanged("DownloadReplayEnabled");
            }
        }

        public Visibility DownloadReplayVisibility
        {
            get 
            {
                // Capability check first. Without replay support the entry stays collapsed even
                // inside an opened device group.
                if (!instrumentCanDownloadReplay)
                    return Visibility.Collapsed;

                return downloadReplayVisibility; 
            }
            set
            {
                downloadReplayVisibility = value;
                RaisePropertyChanged("DownloadReplayVisibility");
            }
        }

        public Brush DownloadReplayForeground
        {
            get { return downloadReplayForeground; }
            set
            {
                downloadReplayForeground = value;
                RaisePropertyChanged("DownloadReplayForeground");
            }
        }

        public RelayCommand DownloadReplayCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command for OpenFromDevice / DownloadStored button.
        /// </summary>
        public bool DownloadStoredEnabled
        {
            // Stored flag gated by menuEnabled. The entry can still be hidden by
            // DownloadStoredVisibility when the instrument cannot download saved data.
            get { return menuEnabled && downloadStoredEnabled; }
            set
            {
                RaisePropertyChanged("DownloadStoredEnabled");
            }
        }

        public Visibility DownloadStoredVisibility
        {
            get 
            {
                // Capability check first. While InstrumentCanDownloadSaved is false the stored
                // visibility is ignored.
                if (!instrumentCanDownloadSaved)
                    return Visibility.Collapsed;

                return downloadStoredVisibility; 
            }
            set
            {
                downloadStoredVisibility = value;
                RaisePropertyChanged("DownloadStoredVisibility");
            }
        }

        public Brush DownloadStoredForeground
        {
            get { return downloadStoredForeground; }
            set
            {
                downloadStoredForeground = value;
                RaisePropertyChanged("DownloadStoredForeground");
            }
        }

        public RelayCommand DownloadStoredCommand
        {
            get;
            private set;
        }

        public bool DownloadRecordingEnabled
        {
            // Stored flag gated by menuEnabled. DownloadRecordingsVisibility adds the capability
            // check.
            get { return menuEnabled && downloadRecordingEnabled; }
            set
            {
                RaisePropertyChanged("DownloadRecordingEnabled");
            }
        }

        public Visibility DownloadRecordingsVisibility
        {
            get
            {
                // Capability check first. Without recording support the entry stays collapsed.
                if (!instrumentCanDownloadRecordings)
                    return Visibility.Collapsed;

                return downloadRecordingsVisibility;
            }
            set
            {
                downloadRecordingsVisibility = value;
                RaisePropertyChanged("DownloadRecordingsVisibility");
            }
        }

        public RelayCommand DownloadRecordingCommand
        {
            get;
            private set;
        }

        public bool DownloadYorktownReportEnabled
        {
            // All three conditions must hold, so the Yorktown entry is gated both here and in its
            // visibility getter by the same capability.
            get { return menuEnabled && downloadYorktownReportEnabled && InstrumentCanDownloadYorktownReport; }
            set
            {
                downloadYorktownReportEnabled = value;
                RaisePropertyChanged("DownloadYorktownReportEnabled");
            }
        }

        public Visibility DownloadYorktownReportVisibility
        {
            get
            {
                // Capability check first, as for the other optional downloads.
                if (!instrumentCanDownloadYorktownReport)
                    return Visibility.Collapsed;

                return downloadYorktownReportVisibility;
            }
            set
            {
                downloadYorktownReportVisibility = value;
                RaisePropertyChanged("DownloadYorktownReportVisibility");
            }
        }

        public Brush DownloadYorktownReportForeground
        {
            get { return downloadYorktownReportForeground; }
            set
            {
                downloadYorktownReportForeground = value;
                RaisePropertyChanged("DownloadYorktownReportForeground");
            }
        }

        public RelayCommand DownloadYorktownReportCommand
        {
            get;
            private set;
        }
        #endregion

        //# OpenMenu 1 - OpenFile Sub Menu
        #region OpenFile Sub Menu
        /// <summary>
        /// OpenFile
        /// </summary>
        public bool OpenFromFileEnabled
        {
            // Stored flag gated by menuEnabled. OpenFromFile clears it.
            get { return openFromFileEnabled && menuEnabled; }
            set
            {
                openFromFileEnabled = value;
                RaisePropertyChanged("OpenFromFileEnabled");
            }
        }

        public Visibility OpenFromFileVisibility
        {
            get { return openFromFileVisibility; }
            set
            {
                openFromFileVisibility = value;
                RaisePropertyChanged("OpenFromFileVisibility");
            }
        }

        public Brush OpenFromFileForeground
        {
            get { return openFromFileForeground; }
            set
            {
                openFromFileForeground = value;
                RaisePropertyChanged("OpenFromFileForeground");
            }
        }

        public RelayCommand OpenFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears the selection, disables the whole menu and Open from file, then hands over to the
        /// locator's file-open flow and closes the menus. Both flags stay off until something sets
        /// them true again.
        /// </summary>
        private void OpenFromFile()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ResetLastActiveButton();
            OpenFromFileForeground = selmetraYellow;

            ViewModelLocator.MenuStatic.MenuEnabled = false;
            OpenFromFileEnabled = false;
            
            ViewModelLocator.OpenFromFile();
            CollapseAll();
        }
        #endregion



        //# SaveMenu 1 - Save Sub Menu
        #region Save Sub Menu

        //Command
        private void Save()
        {
            // Runs Home first, which shows the home page and collapses every sub-menu. It then
            // highlights Save and shows Save to device, Save to database and Save to file.
            Home();
            ResetLastActiveButton();
            SaveForeground = selmetraYellow;

            System.Windows.Visibility saveTmp = Visibility.Collapsed;
            // saveToDeviceVisibility is read after Home has run CollapseAll, so it reflects the
            // collapsed state.
            if (saveToDeviceVisibility == Visibility.Collapsed)
                saveTmp = Visibility.Visible;


            CollapseAll();
            SaveToDeviceVisibility = saveTmp;
            SaveToDatabaseVisibility = saveTmp;
            SaveToFileVisibility = saveTmp;
        }


        //SaveToDevice - Visibility, Foreground, Enabled
        public bool SaveToDeviceEnabled
        {
            // Stored flag gated by menuEnabled. SaveEnabled sets it to true only when a device is
            // detected, and DeviceDetected also requires both readiness flags.
            get { return saveToDeviceEnabled && menuEnabled; }
            set
            {
                saveToDeviceEnabled = value;
                // Passing the value on means the reference entry re-checks the current selection
                // each time this is set true.
                SaveSetupToDeviceEnabled = value;
                SaveReferenceToDeviceEnabled = value;
                RaisePropertyChanged("SaveToDeviceEnabled");
            }
        }

        public Visibility SaveToDeviceVisibility
        {
            get { return saveToDeviceVisibility; }
            set
            {
                saveToDeviceVisibility = value;
                // Collapsing Save to device also collapses its setup and reference sub-entries.
                if (value == Visibility.Collapsed)
                {
                    SaveSetupToDeviceVisibility = Visibility.Collapsed;
                    SaveReferenceToDeviceVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("SaveToDeviceVisibility");
            }
        }

        public Brush SaveToDeviceForeground
        {
            get { return saveToDeviceForeground; }
            set
            {
                saveToDeviceForeground = value;
                RaisePropertyChanged("SaveToDeviceForeground");
            }
        }

        public RelayCommand SaveToDeviceCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Shows or hides the setup and reference sub-entries under Save to device. There is no
        /// CollapseAll, so the Save group stays visible. The reference entry is still hidden when
        /// the instrument cannot save references.
        /// </summary>
        private void SaveToDevice()
        {
            ResetLastActiveButton();
            SaveToDeviceForeground = selmetraYellow;

            System.Windows.Visibility saveTmp = Visibility.Collapsed;
            // saveSetupToDeviceVisibility stands for the pair. Collapsed opens both entries;
            // anything else hides both.
            if (saveSetupToDeviceVisibility == Visibility.Collapsed)
                saveTmp = Visibility.Visible;

            SaveSetupToDeviceVisibility = saveTmp;
            SaveReferenceToDeviceVisibility = saveTmp;
        }



        //SaveSetupToDevice - Visibility, Foreground, Enabled
        public bool SaveSetupToDeviceEnabled
        {
            get { return saveSetupToDeviceEnabled && menuEnabled; }
            set
            {
                saveSetupToDeviceEnabled = value;
                RaisePropertyChanged("SaveSetupToDeviceEnabled");
            }
        }

        public Visibility SaveSetupToDeviceVisibility
        {
            get { return saveSetupToDeviceVisibility; }
            set
            {
                saveSetupToDeviceVisibility = value;
                RaisePropertyChanged("SaveSetupToDeviceVisibility");
            }
        }

        public Brush SaveSetupToDeviceForeground
        {
            get { return saveSetupToDeviceForeground; }
            set
            {
                saveSetupToDeviceForeground = value;
                RaisePropertyChanged("SaveSetupToDeviceForeground");
            }
        }

        public RelayCommand SaveSetupToDeviceCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears DeviceReady before anything else, greying the device entries, then requests the
        /// setup information from UserInterfaceControl and closes the menus.
        /// </summary>
        private void SaveSetupToDevice()
        {
            DeviceReady = false;
            ResetLastActiveButton();
            SaveSetupToDeviceForeground = selmetraYellow;

            ViewModelLocator.UserInterfaceControl.GetSetupInfo();
            CollapseAll();
        }



        //SaveReferenceToDevice - Visibility, Foreground, Enabled
        public bool SaveReferenceToDeviceEnabled
        {
            get { return saveReferenceToDeviceEnabled && menuEnabled; }
            set
            {
                // A true value is kept only when the first selected snapshot has a waveform whose
                // TraceId is a multiple of 10. Other selected snapshots are not examined, and an
                // empty selection gives false. Example: TraceIds 11, 12, 20 give true because 20 %
                // 10 is 0; TraceIds 11, 12 give false.
                if (value)
                {
                    bool containsReferenceWaveform = false;
                    // The count check keeps the [0] index below from running on an empty
                    // selection.
                    if (ViewModelLocator.HomePageStatic.SelectedSnapshotModels.Count > 0)
                    {
                        foreach (DatabaseControl.Waveform wf in ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0].Snapshot.Waveforms)
                        {
                            if ((wf.TraceId % 10) == 0)
                                containsReferenceWaveform = true;
                        }
                    }
                    saveReferenceToDeviceEnabled = containsReferenceWaveform;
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
                // Capability check first. Without reference support the entry stays collapsed even
                // when Save to device is opened.
                if (!instrumentCanSaveReference)
                    return Visibility.Collapsed;

                return saveReferenceToDeviceVisibility; 
            }
            set
            {
                saveReferenceToDeviceVisibility = value;
                RaisePropertyChanged("SaveReferenceToDeviceVisibility");
            }
        }

        public Brush SaveReferenceToDeviceForeground
        {
            get { return saveReferenceToDeviceForeground; }
            set
            {
                saveReferenceToDeviceForeground = value;
                RaisePropertyChanged("SaveReferenceToDeviceForeground");
            }
        }

        public RelayCommand SaveReferenceToDeviceCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only moves the highlight and asks UserInterfaceControl for the channel information. It
        /// neither closes the menus nor changes DeviceReady, unlike SaveSetupToDevice.
        /// </summary>
        private void SaveReferenceToDevice()
        {
            ResetLastActiveButton();
            SaveReferenceToDeviceForeground = selmetraYellow;

            ViewModelLocator.UserInterfaceControl.GetChannelInfo();
        }



        //SaveToDatabase - Visibility, Foreground, Enabled
        public bool SaveToDatabaseEnabled
        {
            get { return saveToDatabaseEnabled && menuEnabled; }
            set
            {
                saveToDatabaseEnabled = value;
                RaisePropertyChanged("SaveToDatabaseEnabled");
            }
        }

        public Brush SaveToDatabaseForeground
        {
            get { return saveToDatabaseForeground; }
            set
            {
                saveToDatabaseForeground = value;
                RaisePropertyChanged("SaveToDatabaseForeground");
            }
        }

        public Visibility SaveToDatabaseVisibility
        {
            get { return saveToDatabaseVisibility; }
            set
            {
                saveToDatabaseVisibility = value;
                RaisePropertyChanged("SaveToDatabaseVisibility");
            }
        }

        public RelayCommand SaveToDatabaseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears SaveEnabled before handing the home page selection to the locator, which greys
        /// Save and its sub-entries outside demo mode, then closes the menus.
        /// </summary>
        private void SaveToDatabase()
        {
            ResetLastActiveButton();
            SaveToDatabaseForeground = selmetraYellow;

            SaveEnabled = false;
            ViewModelLocator.SaveToDatabase(ViewModelLocator.HomePageStatic.SelectedSnapshotModels);
            CollapseAll();
        }



        //SaveToFile - Visibility, Foreground, Enabled
        public bool SaveToFileEnabled
        {
            get { return saveToFileEnabled && menuEnabled; }
            set
            {
                saveToFileEnabled = value;
                RaisePropertyChanged("SaveToFileEnabled");
            }
        }

        public Visibility SaveToFileVisibility
        {
            get { return saveToFileVisibility; }
            set
            {
                saveToFileVisibility = value;
                RaisePropertyChanged("SaveToFileVisibility");
            }
        }

        public Brush SaveToFileForeground
        {
            get { return saveToFileForeground; }
            set
            {
                saveToFileForeground = value;
                RaisePropertyChanged("SaveToFileForeground");
            }
        }

        public RelayCommand SaveToFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Same steps as SaveToDatabase, but hands the selection to the locator's file save.
        /// </summary>
        private void SaveToFile()
        {
            ResetLastActiveButton();
            SaveToFileForeground = selmetraYellow;

            SaveEnabled = false;
            ViewModelLocator.SaveToFile(ViewModelLocator.HomePageStatic.SelectedSnapshotModels);
            CollapseAll();
        }
        #endregion


        //Save - Visibility, Foreground, Enabled
        #region Save
        public bool SaveEnabled
        {
            // Stored flag gated by menuEnabled. The setter below derives the three sub-entries
            // from the requested value.
            get { return saveEnabled && menuEnabled; }
            set
            {
                // In demo mode the value is ignored. saveEnabled becomes false and the method
                // returns before raising SaveEnabled, leaving the sub-entries as they were.
                if (ViewModelLocator.UserInterfaceControl.DemoMode)
                {
                    saveEnabled = false;
                    return;
                }
                else
                {
                    saveEnabled = value;
                    // Example: value true, no device detected, database available gives Save to
                    // device off and Save to database and Save to file on.
                    SaveToDeviceEnabled = value && deviceDetected;
                    SaveToDatabaseEnabled = value && DatabaseAvailable;
                    SaveToFileEnabled = value;
                }
                RaisePropertyChanged("SaveEnabled");
            }
        }

        public Visibility SaveVisibility
        {
            get { return saveVisibility; }
            set
            {
                saveVisibility = value;
                // Collapsing Save also collapses its three sub-entries.
                if (value == Visibility.Collapsed)
                {
                    SaveToDeviceVisibility = Visibility.Collapsed;
                    SaveToDatabaseVisibility = Visibility.Collapsed;
                    SaveToFileVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("SaveVisibility");
            }
        }

        public Brush SaveForeground
        {
            get { return saveForeground; }
            set
            {
                saveForeground = value;
                RaisePropertyChanged("SaveForeground");
            }
        }

        public RelayCommand SaveCommand
        {
            get;
            private set;
        }
        #endregion


        //# CopyMenu 1 - Copy Sub Menu
        #region Copy Sub Menu
        //Copy
        public bool CopyEnabled
        {
            get { return copyEnabled && menuEnabled; }
            set
            {
                // In demo mode Copy and both sub-entries are forced off whatever value is passed.
                // Otherwise the value is copied to all three.
                if (ViewModelLocator.UserInterfaceControl.DemoMode)
                {
                    copyEnabled = false;    
                    CopyScreenEnabled = false;
                    CopyWaveformEnabled = false;
                }
                else
                {
                    copyEnabled = value;
                    CopyScreenEnabled = value;
                    CopyWaveformEnabled = value;
                }
                RaisePropertyChanged("CopyEnabled");
            }
        }

        public Visibility CopyVisibility
        {
            get { return copyVisibility; }
            set
            {
                copyVisibility = value;
                // Collapsing Copy also collapses Copy screen and Copy waveform.
                if (value == Visibility.Collapsed)
                {
                    CopyScreenVisibility = Visibility.Collapsed;
                    CopyWaveformVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("CopyVisibility");
            }
        }

        public Brush CopyForeground
        {
            get { return copyForeground; }
            set
            {
                copyForeground = value;
                RaisePropertyChanged("CopyForeground");
            }
        }

        public RelayCommand CopyCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// Runs Home first, which collapses every sub-menu, then highlights Copy and shows Copy
        /// screen and Copy waveform.
        /// </summary>
        private void Copy()
        {
            Home();
            ResetLastActiveButton();
            CopyForeground = selmetraYellow;

            System.Windows.Visibility copyTmp = Visibility.Collapsed;
            if (copyScreenVisibility == Visibility.Collapsed)
                copyTmp = Visibility.Visible;
            
            CollapseAll();  
            CopyScreenVisibility = copyTmp;
            CopyWaveformVisibility = copyTmp;
        }




        //CopyScreen - Visibility, Foreground, Enabled
        public bool CopyScreenEnabled
        {
            get { return copyScreenEnabled && menuEnabled; }
            set
            {
                copyScreenEnabled = value;
                RaisePropertyChanged("CopyScreenEnabled");
            }
        }

        public Visibility CopyScreenVisibility
        {
            get { return copyScreenVisibility; }
            set
            {
                copyScreenVisibility = value;
                RaisePropertyChanged("CopyScreenVisibility");
            }
        }

        public Brush CopyScreenForeground
        {
            get { return copyScreenForeground; }
            set
            {
                copyScreenForeground = value;
                RaisePropertyChanged("CopyScreenForeground");
            }
        }

        public RelayCommand CopyScreenCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// Copies the screen of the first visible page, checked in the order home, details,
        /// analyze. Home and details both use the home page's first selected snapshot; analyze uses
        /// its own. The chosen page's selection must not be empty, since element 0 is read. With
        /// none of these pages visible nothing is copied, but the menus still collapse.
        /// </summary>
        private void CopyScreen()
        {
            ResetLastActiveButton();
            CopyScreenForeground = selmetraYellow;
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


        //CopyWaveform - Visibility, Foreground, Enabled
        public bool CopyWaveformEnabled
        {
            get { return copyWaveformEnabled && menuEnabled; }
            set
            {
                copyWaveformEnabled = value;
                RaisePropertyChanged("CopyWaveformEnabled");
            }
        }

        public Visibility CopyWaveformVisibility
        {
            get { return copyWaveformVisibility; }
            set
            {
                copyWaveformVisibility = value;
                RaisePropertyChanged("CopyWaveformVisibility");
            }
        }

        public Brush CopyWaveformForeground
        {
            get { return copyWaveformForeground; }
            set
            {
                copyWaveformForeground = value;
                RaisePropertyChanged("CopyWaveformForeground");
            }
        }

        public RelayCommand CopyWaveformCommand
        {
            get;
            private set;
        }



        /// <summary>
        /// Copies waveform data of the first selected snapshot of the first visible page, in the
        /// same page order as CopyScreen. The selection must not be empty for the visible page.
        /// </summary>
        private void CopyWaveform()
        {
            ResetLastActiveButton();
            CopyWaveformForeground = selmetraYellow;
            if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible)
            {
                // On the home page only, a message is reported first when the snapshot's largest
                // sample count exceeds the copy limit from the locator. The copy still goes ahead
                // afterwards.
                if (ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0] != null && ViewModelLocator.GetMaxNumberOfSamples(ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0]) > ViewModelLocator.GetMaximumEnabledSamplesToCopy())
                {
                    ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MSG_WAVEFORM_SAMPLES_LIMITED_DOWNLOAD.ToString(), true);
                }
                ViewModelLocator.CopyWaveform(ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0]);
            }
            else if (ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
            {
                ViewModelLocator.CopyWaveform(ViewModelLocator.HomePageStatic.SelectedSnapshotModels[0]);
            }
            else if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
            {
                ViewModelLocator.CopyWaveform(ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels[0]);
            }
            CollapseAll();
        }
        #endregion


        //# PrintMenu 1 - Print Sub Menu
        #region Print Sub Menu
        private void Print()
        {
            // Runs Home first, which collapses every sub-menu, then highlights Print and shows its
            // four sub-entries.
            Home();
            ResetLastActiveButton();
            PrintForeground = selmetraYellow;

            System.Windows.Visibility printTmp = Visibility.Collapsed;
            if (printScreenVisibility == Visibility.Collapsed)
                printTmp = Visibility.Visible;
            
            CollapseAll();  
            PrintScreenVisibility = printTmp;
            PrintWaveformVisibility = printTmp;
            PrintScreenAsReportVisibility = printTmp;
            PrintWaveformAsReportVisibility = printTmp;
        }


        /// <summary>
        /// Copies the print customisation from settings onto the PrintData. Empty or null header
        /// and footer texts become null. A logo is used only when its path is non-empty and the
        /// file exists, in which case the image is loaded as well.
        /// </summary>
        private void CheckCustomPrintParameters(ref PrintData printData)
        {
            //Print header
            String headerText = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintHeaderText;
            printData.CustomPageHeader = (string.IsNullOrEmpty(headerText)) ? null : headerText;

            //Print footer
            String footerText = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintFooterText;
            printData.CustomPageFooter = (string.IsNullOrEmpty(footerText)) ? null : footerText;

            //Logo
            string logoFile = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.CustomLogoImagePath;
            if (!string.IsNullOrEmpty(logoFile) && File.Exists(logoFile))
            {                
                printData.CustomLogoPath = logoFile;
                // Image.FromFile keeps the file locked until the image is disposed. A file that
                // exists but is not a readable image makes it throw, and nothing here catches
                // that.
                printData.CustomLogoPicture = System.Drawing.Image.FromFile(logoFile);
            }
            else
            {
                printData.CustomLogoPath = null;
            }
        }


        //PrintScreen - Visibility, Foreground, Enabled
        public bool PrintScreenEnabled
        {
            get { return printScreenEnabled && menuEnabled; }
            set
            {
                printScreenEnabled = value;
                RaisePropertyChanged("PrintScreenEnabled");
            }
        }

        public Visibility PrintScreenVisibility
        {
            get { return printScreenVisibility; }
            set
            {
                printScreenVisibility = value;
                RaisePropertyChanged("PrintScreenVisibility");
            }
        }

        public Brush PrintScreenForeground
        {
            get { return printScreenForeground; }
            set
            {
                printScreenForeground = value;
                RaisePropertyChanged("PrintScreenForeground");
            }
        }

        public RelayCommand PrintScreenCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds a fresh PrintData for each call, applies the settings, and prints the selection
        /// of the first visible page in the order home, details, analyze. Unlike the copy commands
        /// it leaves the menus open.
        /// </summary>
        private void PrintScreen()
        {
            ResetLastActiveButton();
            PrintScreenForeground = selmetraYellow;

            PrintData printData = new PrintData();
            CheckCustomPrintParameters(ref printData);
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

        //PrintWaveform - Visibility, Foreground, Enabled
        public bool PrintWaveformEnabled
        {
            get { return printWaveformEnabled && menuEnabled; }
            set
            {
                printWaveformEnabled = value;
                RaisePropertyChanged("PrintWaveformEnabled");
            }
        }

        public Visibility PrintWaveformVisibility
        {
            get { return printWaveformVisibility; }
            set
            {
                printWaveformVisibility = value;
                RaisePropertyChanged("PrintWaveformVisibility");
            }
        }

        public Brush PrintWaveformForeground
        {
            get { return printWaveformForeground; }
            set
            {
                printWaveformForeground = value;
                RaisePropertyChanged("PrintWaveformForeground");
            }
        }

        public RelayCommand PrintWaveformCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Same page order as PrintScreen. On the analyze page it first calls PrintSciChart on the
        /// analyze view model and then prints a screen dump of that page's selection.
        /// </summary>
        private void PrintWaveform()
        {
            ResetLastActiveButton();
            PrintWaveformForeground = selmetraYellow;

            PrintData printData = new PrintData();
            CheckCustomPrintParameters(ref printData);
            if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible)
            {
                printData.PrintWaveform(ViewModelLocator.HomePageStatic.SelectedSnapshotModels, false);
            }
            else if (ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
            {
                printData.PrintWaveform(ViewModelLocator.HomePageStatic.SelectedSnapshotModels, false);
            }
            else if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
            {
                ViewModelLocator.AnalyzeStatic.PrintSciChart();
                printData.PrintScreenDump(ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels, false);
            }
        }


        //PrintScreenAsReport - Visibility, Foreground, Enabled
        public bool PrintScreenAsReportEnabled
        {
            get { return printScreenAsReportEnabled && menuEnabled; }
            set
            {
                printScreenAsReportEnabled = value;
                RaisePropertyChanged("PrintScreenAsReportEnabled");
            }
        }

        public Visibility PrintScreenAsReportVisibility
        {
            get { return printScreenAsReportVisibility; }
            set
            {
                printScreenAsReportVisibility = value;
                RaisePropertyChanged("PrintScreenAsReportVisibility");
            }
        }

        public Brush PrintScreenAsReportForeground
        {
            get { return printScreenAsReportForeground; }
            set
            {
                printScreenAsReportForeground = value;
                RaisePropertyChanged("PrintScreenAsReportForeground");
            }
        }

        public RelayCommand PrintScreenAsReportCommand
        {
            get;
            private set;
        }

        private void PrintScreenAsReport()
        {
            ResetLastActiveButton();
            PrintScreenAsReportForeground = selmetraYellow;

            PrintData printData = new PrintData();
            CheckCustomPrintParameters(ref printData);
            int screensPerPage = 1;
            // int.TryParse writes 0 to screensPerPage when parsing fails, so the initial 1 does
            // not survive a bad setting. The clamp below then turns 0 into 1.
            int.TryParse(ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ScreensPerPageValue, System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out screensPerPage);
            // Clamped to the range 1 to 3. Example: "5" gives 3, "abc" gives 0 and then 1, "2"
            // gives 2.
            printData.NumScreensPerPage = Math.Min(Math.Max(1, screensPerPage), 3);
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

        //PrintWaveformAsReport - Visibility, Foreground, Enabled
        public bool PrintWaveformAsReportEnabled
        {
            get { return printWaveformAsReportEnabled && menuEnabled; }
            set
            {
                printWaveformAsReportEnabled = value;
                RaisePropertyChanged("PrintWaveformAsReportEnabled");
            }
        }

        public Visibility PrintWaveformAsReportVisibility
        {
            get { return printWaveformAsReportVisibility; }
            set
            {
                printWaveformAsReportVisibility = value;
                RaisePropertyChanged("PrintWaveformAsReportVisibility");
            }
        }

        public Brush PrintWaveformAsReportForeground
        {
            get { return printWaveformAsReportForeground; }
            set
            {
                printWaveformAsReportForeground = value;
                RaisePropertyChanged("PrintWaveformAsReportForeground");
            }
        }

        public RelayCommand PrintWaveformAsReportCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Same screens-per-page handling as PrintScreenAsReport. On home and details it prints the
        /// waveform with true as the second argument, where PrintWaveform passes false.
        /// </summary>
        private void PrintWaveformAsReport()
        {
            ResetLastActiveButton();
            PrintScreenAsReportForeground = selmetraYellow;

            PrintData printData = new PrintData();
            CheckCustomPrintParameters(ref printData);
            int screensPerPage = 1;
            // Parsed and clamped exactly as in PrintScreenAsReport, giving a value from 1 to 3.
            int.TryParse(ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ScreensPerPageValue, System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out screensPerPage);
            printData.NumScreensPerPage = Math.Min(Math.Max(1, screensPerPage), 3);
            if (ViewModelLocator.HomePageStatic.HomePageVisibility == Visibility.Visible)
            {
                printData.PrintWaveform(ViewModelLocator.HomePageStatic.SelectedSnapshotModels, true);
            }
            else if (ViewModelLocator.DetailsStatic.DetailsVisibility == Visibility.Visible)
            {
                printData.PrintWaveform(ViewModelLocator.HomePageStatic.SelectedSnapshotModels, true);
            }
            else if (ViewModelLocator.AnalyzeStatic.AnalyzeVisibility == Visibility.Visible)
            {
                ViewModelLocator.AnalyzeStatic.PrintSciChart();
                printData.PrintScreenDump(ViewModelLocator.AnalyzeStatic.SelectedSnapShotModels, false);
            }
        }
        #endregion


        //# AnalyzeMenu 1 - Analyze Sub Menu
        #region Analyze Sub Menu
        //Analyze
        public bool AnalyzeOverviewEnabled
        {
            get { return analyzeOverviewEnabled && menuEnabled; }
            set
            {
                analyzeOverviewEnabled = value;
                RaisePropertyChanged("AnalyzeOverviewEnabled");
            }
        }

        public Visibility AnalyzeOverviewVisibility
        {
            get { return analyzeOverviewVisibility; }
            set
            {
                analyzeOverviewVisibility = value;
                RaisePropertyChanged("AnalyzeOverviewVisibility");
            }
        }

        public Brush AnalyzeOverviewForeground
        {
            get { return analyzeOverviewForeground; }
            set
            {
                analyzeOverviewForeground = value;
                RaisePropertyChanged("AnalyzeOverviewForeground");
            }
        }

        public RelayCommand AnalyzeOverviewCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs Home first, which collapses every sub-menu, then highlights Analyze and shows its
        /// sub-entries.
        /// </summary>
        private void Analyze()
        {
            Home();
            ResetLastActiveButton();
            AnalyzeForeground = selmetraYellow;

            System.Windows.Visibility analyzeTmp = Visibility.Collapsed;
            if (analyzeOverviewVisibility == Visibility.Collapsed)
                analyzeTmp = Visibility.Visible;
            
            CollapseAll();  
            AnalyzeOverviewVisibility = analyzeTmp;
            AnalyzeWaveformVisibility = analyzeTmp;
            AnalyzeFFTVisibility = analyzeTmp;
        }




        /// <summary>
        /// Shows the analyze overview and disables Open while analyzing. It also sets Analyze
        /// overview enabled, so the entry stays usable after the view switch.
        /// </summary>
        private void AnalyzeOverview()
        {
            ResetLastActiveButton();
            AnalyzeOverviewForeground = selmetraYellow;
            ViewModelLocator.ShowAnalyzeOverview();
            
            OpenEnabled = false;
            AnalyzeOverviewEnabled = true;
            AnalyzeFFTEnabled = true;
        }


        //AnalyzeWaveform - Visibility, Foreground, Enabled
        public bool AnalyzeWaveformEnabled
        {
            get { return analyzeWaveformEnabled && menuEnabled; }
            set
            {
                analyzeWaveformEnabled = value;
                RaisePropertyChanged("AnalyzeWaveformEnabled");
            }
        }

        public Visibility AnalyzeWaveformVisibility
        {
            get { return analyzeWaveformVisibility; }
            set
            {
                analyzeWaveformVisibility = value;
                RaisePropertyChanged("AnalyzeWaveformVisibility");
            }
        }

        public Brush AnalyzeWaveformForeground
        {
            get { return analyzeWaveformForeground; }
            set
            {
                analyzeWaveformForeground = value;
                RaisePropertyChanged("AnalyzeWaveformForeground");
            }
        }

        public RelayCommand AnalyzeWaveformCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// Shows the analyze waveform view, disables Open and enables the overview and waveform
        /// entries, so the user can switch between the two analyze views.
        /// </summary>
        private void AnalyzeWaveform()
        {
            ResetLastActiveButton();
            AnalyzeWaveformForeground = selmetraYellow;
            ViewModelLocator.ShowAnalyzeWaveform();

            OpenEnabled = false;
            AnalyzeWaveformEnabled = true;
            AnalyzeOverviewEnabled = true;
            AnalyzeFFTEnabled = true;
        }


        //FFT - Visibility, Foreground, Enabled
        public bool AnalyzeFFTEnabled
        {
            get { return false; }
            set
            {
                analyzeFFTEnabled = value;
                RaisePropertyChanged("AnalyzeFFTEnabled");
            }
        }

        public Visibility AnalyzeFFTVisibility
        {
            get { return Visibility.Collapsed; }
            set
            {
                analyzeFFTVisibility = value;
                RaisePropertyChanged("AnalyzeFFTVisibility");
            }
        }

        public Brush AnalyzeFFTForeground
        {
            get { return analyzeFFTForeground; }
            set
            {
                analyzeFFTForeground = value;
                RaisePropertyChanged("AnalyzeFFTForeground");
            }
        }

        public RelayCommand AnalyzeFFTCommand
        {
            get;
            private set;
        }


        private void AnalyzeFFT()
        {
            ResetLastActiveButton();
            AnalyzeFFTForeground = selmetraYellow;
            ViewModelLocator.ShowAnalyzeFfTform();

            OpenEnabled = false;
            AnalyzeWaveformEnabled = true;
            AnalyzeOverviewEnabled = true;
            AnalyzeFFTEnabled = true;
        }
        #endregion

        
        //# LogMenu 1 - Log Sub Menu
        #region Log Sub Menu
        //Log
        private void Log()
        {
            // Runs Home first, which collapses every sub-menu, then highlights Log and shows Log
            // readings and Log waveforms.
            Home();
            ResetLastActiveButton();
            LogForeground = selmetraYellow;

            System.Windows.Visibility logTmp = Visibility.Collapsed;
            if (logReadingsVisibility == Visibility.Collapsed)
                logTmp = Visibility.Visible;

            CollapseAll();  
            LogReadingsVisibility = logTmp;
            LogWaveformsVisibility = logTmp;
        }



        //LogReadings - Visibility, Foreground, Enabled
        public bool LogReadingsEnabled
        {
            get { return logReadingsEnabled && menuEnabled; }
            set
            {
                logReadingsEnabled = value;
                RaisePropertyChanged("LogReadingsEnabled");
            }
        }

        public Visibility LogReadingsVisibility
        {
            get { return logReadingsVisibility; }
            set
            {
                logReadingsVisibility = value;
                RaisePropertyChanged("LogReadingsVisibility");
            }
        }

        public Brush LogReadingsForeground
        {
            get { return logReadingsForeground; }
            set
            {
                logReadingsForeground = value;
                RaisePropertyChanged("LogReadingsForeground");
            }
        }

        public RelayCommand LogReadingsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears the home page selection, then disables Save and Analyze before switching to the
        /// readings log. In demo mode the SaveEnabled setter returns early and only stores false.
        /// </summary>
        private void LogReadings()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ResetLastActiveButton();
            LogReadingsForeground = selmetraYellow;            
            SaveEnabled = false;
            AnalyzeEnabled = false;
            
            ViewModelLocator.ShowLogReadingsView();
        }

        //LogWaveforms - Visibility, Foreground, Enabled
        public bool LogWaveformsEnabled
        {
            get { return logWaveformsEnabled && menuEnabled; }
            set
            {
                logWaveformsEnabled = value;
                RaisePropertyChanged("LogWaveformsEnabled");
            }
        }

        public Visibility LogWaveformsVisibility
        {
            get { return logWaveformsVisibility; }
            set
            {
                logWaveformsVisibility = value;
                RaisePropertyChanged("LogWaveformsVisibility");
            }
        }

        public Brush LogWaveformsForeground
        {
            get { return logWaveformsForeground; }
            set
            {
                logWaveformsForeground = value;
                RaisePropertyChanged("LogWaveformsForeground");
            }
        }

        public RelayCommand LogWaveformsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears the home page selection and shows the waveforms log. Unlike LogReadings it leaves
        /// Save and Analyze as they are.
        /// </summary>
        private void LogWaveforms()
        {
            ViewModelLocator.HomePageStatic.ResetSelectedList();
            ResetLastActiveButton();
            LogWaveformsForeground = selmetraYellow;

            ViewModelLocator.ShowLogWaveformsView();
        }
        #endregion

        //# ViewMenu 2 - Remote Control Sub Menu
        #region Remote Control Sub Menu
        //Remote Control
        private void RemoteControl()
        {
            // Switches to the remote-control view with the device entries locked. Clearing
            // RemoteControlReady reruns the connection setters, which disable Connect, Disconnect,
            // Open from device, Remote control, Save to device and Log, and also disables Open,
            // Help and Configuration; Home stays enabled.
            ResetLastActiveButton();
            RemoteControlForeground = selmetraYellow;
            CollapseAll();

            RemoteControlReady = false;
            // These assignments repeat part of what RemoteControlReady did. They matter in demo
            // mode with simulated data, where DeviceReady's override would otherwise leave Open
            // from device and Log enabled.
            OpenFromDeviceEnabled = false;
            RemoteControlEnabled = false;
            LogEnabled = false;            
            ViewModelLocator.ShowRemoteControl();
            OpenEnabled = false;
        }
        #endregion

        //# ViewMenu 2 - Configuration Sub Menu
        //Configuration
        private void Configuration()
        {
            // Highlights Configuration, closes the menus and asks the locator to show the
            // configuration view. It changes no Enabled flag.
            ResetLastActiveButton();
            ConfigurationForeground = selmetraYellow;
            CollapseAll();

            ViewModelLocator.ShowConfiguration();
        }

        //# ViewMenu 2 - Help Sub Menu
        #region Help Sub Menu
        //Help
        private void Help()
        {
            // Shows or hides Manual and About. Unlike Open or Save it does not call Home, so the
            // visibility read below still reflects the state before this click.
            ResetLastActiveButton();
            HelpForeground = selmetraYellow;

            System.Windows.Visibility helpTmp = Visibility.Collapsed;
            // helpManualVisibility is read before CollapseAll. Example: with the Help group open,
            // helpTmp becomes Collapsed and the group closes; with it closed, the group opens and
            // every other sub-menu is closed.
            if (helpManualVisibility == Visibility.Collapsed)
                helpTmp = Visibility.Visible;
            
            CollapseAll();            
            HelpManualVisibility = helpTmp;
            HelpAboutVisibility = helpTmp;
        }

        //HelpManual - Visibility, Foreground, Enabled
        public bool HelpManualEnabled
        {
            get { return helpManualEnabled && menuEnabled; }
            set
            {
                helpManualEnabled = value;
                RaisePropertyChanged("HelpManualEnabled");
            }
        }

        public Visibility HelpManualVisibility
        {
            get { return helpManualVisibility; }
            set
            {
                helpManualVisibility = value;
                RaisePropertyChanged("HelpManualVisibility");
            }
        }

        public Brush HelpManualForeground
        {
            get { return helpManualForeground; }
            set
            {
                helpManualForeground = value;
                RaisePropertyChanged("HelpManualForeground");
            }
        }

        public RelayCommand HelpManualCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Opens the help manual by handing its file path to Process.Start. A missing file does
        /// nothing. A failure to start a program is logged and shown as a warning dialog.
        /// </summary>
        private void HelpManual()
        {
            ResetLastActiveButton();
            HelpManualForeground = selmetraYellow;

            // GetCurrentDirectory is the process working directory, so the Help folder is looked
            // up relative to it, not necessarily relative to the executable's folder.
            string path = System.IO.Directory.GetCurrentDirectory();
            string fileName = ViewModelLocator.TranslationControl.Translate("SelmetraHelp");
            // The file name comes from translation, so each language can point to its own manual.
            // Example: a working directory of D:\Tool and a translated name of Manual.pdf give
            // D:\Tool\Help\Manual.pdf.
            path = path + "\\Help\\" + fileName;
            if (File.Exists(path))
            {
                try
                {
                    Process.Start(path);
                }
                catch (Exception ex)
                {
                    // Any exception from Process.Start ends up here and is logged with the static
                    // logger before the warning dialog is shown.
                    log.Error("PDF reader program not found!", ex);
                    ViewModelLocator.DialogStatic.ShowDialogView(DialogID.USIF_WARNING_DIALOG, "PdfReaderNotFound");
                }                
            }
        }


        //HelpAbout - Visibility, Foreground, Enabled
        public bool HelpAboutEnabled
        {
            get { return helpAboutEnabled && menuEnabled; }
            set
            {
                helpAboutEnabled = value;
                RaisePropertyChanged("HelpAboutEnabled");
            }
        }

        public Visibility HelpAboutVisibility
        {
            get { return helpAboutVisibility; }
            set
            {
                helpAboutVisibility = value;
                RaisePropertyChanged("HelpAboutVisibility");
            }
        }

        public Brush HelpAboutForeground
        {
            get { return helpAboutForeground; }
            set
            {
                helpAboutForeground = value;
                RaisePropertyChanged("HelpAboutForeground");
            }
        }

        public RelayCommand HelpAboutCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// About window
        /// </summary>
        private void HelpAbout()
        {
            // Highlights About and asks the dialog view model to show the about dialog. It does
            // not close the menus.
            ResetLastActiveButton();
            HelpAboutForeground = selmetraYellow;            
            ViewModelLocator.DialogStatic.ShowDialogView(DialogID.USIF_ABOUT_DIALOG);
        }
        #endregion

        #region Exit
        /// <summary>
        /// Highlights Exit and passes the exit request to the control center's message control,
        /// naming this subsystem as the source.
        /// </summary>
        private void Exit()
        {
            ResetLastActiveButton();
            ExitForeground = selmetraYellow;

            ViewModelLocator.UserInterfaceControl.ControlCenter.MessageControl.ApplicationExit("UserInterfaceSubsystem", false, null);
        }
        #endregion


        /// <summary>
        /// Only calls the base Cleanup, which in MVVM Light unregisters this instance from the
        /// default Messenger. Nothing from this class is released here.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Static logger shared by all instances and obtained for the menu's log ID. HelpManual is
        /// the only member here that writes to it.
        /// </summary>
        private static ILogger log = Logger.GetLogger((ushort)LogID.USIF_MENU);
    }
}
