/*
 * Acts as the user interface subsystem: it turns user actions into events on the control center
 * and routes the control center's replies back to its event handlers. The constructor builds the
 * component container and the EventHandlers instance, then registers one observer per event of
 * interest. Each observer is bound to a method on that EventHandlers instance and delivered
 * through this subsystem's EventDispatcher. The constructor then publishes this instance through
 * ViewModelLocator and loads the theme, in that order, because UseThemes reads its settings back
 * through that locator. Most public methods clear the home page selection, disable the menu and
 * trigger a request event whose ParameterEventArgs array holds the values in a fixed order. When
 * DemoMode and SimulateData are both set, the download methods open bundled demo files through
 * OpenFromFile instead of asking the device.
 */
using System;
using C1.WPF.Theming.ExpressionDark;
using C1.WPF.Theming.ExpressionLight;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface;
using Selmetra.TORRAFEN.UserInterface.Components;
using Selmetra.TORRAFEN.UserInterface.Interfaces;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace Selmetra.TORRAFEN.UserInterface
{
    /// <summary>
    /// Definition of userinterface subsystem
    /// </summary>
    public class UI_Control : Subsystem, IUserInterfaceSubsystem
    {
        #region ---------- Fields ----------
        // Get the logger for this class
        private static ILogger log = Logger.GetLogger();

        /// <summary>
        /// Static, so it is shared by every instance. SaveReferenceToDevice resets it to 0 and then
        /// places it in the event payload. The int is boxed into the object array at that moment,
        /// so the value sent is 0 whatever happens to the field afterwards.
        /// </summary>
        static int setupNr = 0;

        /// <summary>
        /// Contains all event handlers connected to this subsystem.
        /// </summary>
        private EventHandlers eventHandlers;

        /// <summary>
        /// Assigned only in Initialize, by casting its argument, and handed on to MainStatic there.
        /// </summary>
        Grid mainGrid;

        /// <summary>
        /// Makes Connect show the upgrade warning at most once per instance, no matter how many
        /// times Connect is called.
        /// </summary>
        bool versionChecked = false;

        /// <summary>
        /// Chooses which demo file DownloadDemoFile opens. Replay and Stored each pick their own
        /// file, and any other value gets the active-snapshot demo.
        /// </summary>
        enum DemoType
        {
            All,
            Active,
            Replay,
            Stored
        }
        #endregion

        #region ---------- Constructors and Destructors ----------

        /// <summary>
        /// Constructor of userinterface subsystem.
        /// </summary>
        /// <param name="subsystemID">Id of the userinterface subsystem</param>
        /// <param name="subsystemContainer">The subsystem's container used by this subsystem.</param>
        /// <param name="controlCenter">The subsystem's controlcenter used by this subsystem.</param>
        public UI_Control(string subsystemID, ISubsystemContainer subsystemContainer, IControlCenter controlCenter)
            : base(subsystemID, subsystemContainer, controlCenter)
        {
            // The ID must equal the member name UserInterfaceSubsystem. The same ID prefixes every
            // observer name registered below, so the prefixes stay consistent with the sender name
            // the methods use when triggering events.
            Assert.IsTrue(subsystemID == nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem), "SubsystemID invalid");

            // The typed properties use explicit casts. A null base value therefore arrives here as
            // null, while a base value of the wrong type throws InvalidCastException before this
            // check finishes. If either value is null, ComponentContainer is left as the base
            // constructor set it.
            if (TORRAFEN_SubsystemContainer != null &&
                TORRAFEN_ControlCenter != null)
            {
                // The UI component container receives both the typed subsystem container and the
                // typed control center, so components created through it can reach the other
                // subsystems.
                this.ComponentContainer = new UI_ComponentContainer(TORRAFEN_SubsystemContainer, TORRAFEN_ControlCenter);
            }

            //Create instance of event handlers.
            this.eventHandlers = new EventHandlers(this.UI_ComponentContainer, this.TORRAFEN_ControlCenter);

            // Register observers for events to this subsystem.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DatabaseAvailableEventObserver),
                EventID.DatabaseAvailableEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnDatabaseAvailable),
                this.EventDispatcher);

            // Every registration follows the same pattern. The observer name is "subsystemID::"
            // plus the member name taken by nameof, and the event key is the enum member's
            // ToString. The handler is a ParameterEventHandler bound to the shared eventHandlers
            // instance. Passing EventDispatcher lets this subsystem's dispatcher, rather than the
            // sender, decide where the handler runs.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DatabaseConnectionFailedEventObserver),
                EventID.DatabaseConnectionFailedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnDatabaseConnectionFailed),
                this.EventDispatcher);

            // The device observers in this group each cover one connection outcome reported by the
            // device side: connected, disconnected, no device, an invalid device or several
            // devices. Each outcome goes to its own handler.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DeviceConnectedEventObserver),
                EventID.DeviceConnectedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnDeviceConnected),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DeviceDisconnectedEventObserver),
                EventID.DeviceDisconnectedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnDeviceDisconnected),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.NoDeviceDetectedEventObserver),
                EventID.NoDeviceDetectedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnNoDeviceDetected),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.InvalidDeviceDetectedEventObserver),
                EventID.InvalidDeviceDetectedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnInvalidDeviceDetected),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.MultipleDevicesDetectedEventObserver),
                EventID.MultipleDevicesDetectedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnMultipleDevicesDetected),
                this.EventDispatcher);

            // The download and upload observers in this group pair a ready event with a failed
            // event. Handlers for both outcomes must exist for any path that disables the menu
            // before requesting a transfer, or that path has nowhere to continue.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DownloadReadyEventObserver),
                EventID.DownloadReadyEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnDownloadReady),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DownloadFailedEventObserver),
                EventID.DownloadFailedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnDownloadFailed),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UploadReadyEventObserver),
                EventID.UploadReadyEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUploadReady),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UploadFailedEventObserver),
                EventID.UploadFailedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUploadFailed),
                this.EventDispatcher);

            // KeyPressedFailed is the failure event for the KeyPressedEvent that RemoteKeyPressed
            // triggers.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.KeyPressedFailedEventObserver),
                EventID.KeyPressedFailedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnKeyPressedFailed),
                this.EventDispatcher);

            // From here on, a series of Update observers feeds progress and device information
            // into the handlers: measurement, instrument mode, memory, channel and logging state.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.ProgressEventObserver),
                EventID.ProgressEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnProgress),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateMeasurementInfoEventObserver),
                EventID.UpdateMeasurementInfoEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateMeasurementInfo),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateInstrumentModeEventObserver),
                EventID.UpdateInstrumentModeEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateInstrumentModeInfo),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateUsedMemoryInfoEventObserver),
                EventID.UpdateUsedMemoryInfoEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateUsedMemoryInfo),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateChannelInfoEventObserver),
                EventID.UpdateChannelInfoEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateChannelInfo),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateAvailableMemoryInfoEventObserver),
                EventID.UpdateAvailableMemoryInfoEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateAvailableMemoryInfo),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateDataLoggingInfoEventObserver),
                EventID.UpdateDataLoggingInfoEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateDataLoggingInfo),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.PrepareLoggingFailedEventObserver),
                EventID.PrepareLoggingFailedEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnPrepareLoggingFailed),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateWaveformLoggingInfoEventObserver),
                EventID.UpdateWaveformLoggingInfoEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateWaveformLoggingInfo),
                this.EventDispatcher);

            // These ready observers cover the outcomes of OpenFromFile, SaveToDatabase and
            // SaveToFile. OpenFromFile also triggers OpenFromFileReadyEventObserver itself when it
            // is given a null list.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.OpenFromFileReadyEventObserver),
                EventID.OpenFromFileReadyEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnOpenFromFileReady),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.SaveToDatabaseReadyEventObserver),
                EventID.SaveToDatabaseReadyEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnSaveToDatabaseReady),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.SaveToFileReadyEventObserver),
                EventID.SaveToFileReadyEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnSaveToFileReady),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.ShowUnsavedSnapshotsEventObserver),
                EventID.ShowUnsavedSnapshotsEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnShowUnsavedSnapshots),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateSnapshotEventObserver),
                EventID.UpdateSnapshotEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateSnapshot),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateMultipleSnapshotsObserver),
                EventID.UpdateMultipleSnapshotsObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateMultipleSnapshots),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateRemoteScreenEventObserver),
                EventID.UpdateRemoteScreenEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateRemoteScreen),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateDataLoggingEventObserver),
                EventID.UpdateDataLoggingEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateDataLogging),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.UpdateWaveformLoggingEventObserver),
                EventID.UpdateWaveformLoggingEventObserver.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnUpdateWaveformLogging),
                this.EventDispatcher);

            // From here, the event keys no longer end in Observer, and the handler names do not
            // always start with On. Registration is purely by the string key, so the names must
            // match the trigger side exactly as spelled, including the handler name
            // OnDifferrentInstrumentAlert.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DifferentInstrumentAlert),
                EventID.DifferentInstrumentAlert.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnDifferrentInstrumentAlert),
                this.EventDispatcher);

            // This subsystem also triggers ShowRecordingListEvent itself in
            // DownloadStoredRecording. The list it fetched therefore comes back to
            // OnShowRecordingsList through this observer.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.ShowRecordingListEvent),
                EventID.ShowRecordingListEvent.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnShowRecordingsList),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.ShowRecordingRangesListEvent),
                EventID.ShowRecordingRangesListEvent.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnShowRecordingRangeList),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.VeryLongWaveformAlert),
                EventID.VeryLongWaveformAlert.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnVeryLongWaveformAlert),
                this.EventDispatcher);

            // DatabaseUpdateEvent and DatabaseUpdatedEventDone are bound to handlers that are not
            // named after the events. Go by these bindings, not by the names, when tracing what
            // runs.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DatabaseUpdateEvent),
                EventID.DatabaseUpdateEvent.ToString(),
                new ParameterEventHandler(this.eventHandlers.DatabaseUpdateBeforeExit),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DatabaseUpdatedEventDone),
                EventID.DatabaseUpdatedEventDone.ToString(),
                new ParameterEventHandler(this.eventHandlers.DatabaseUpdateBeforeExitDone),
                this.EventDispatcher);

            // The observer key here is DatabaseVaccumDoneEvent, spelled as the enum spells it.
            // StartDatabaseVacuum triggers a different member, DatabaseVacuumStartEvent.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DatabaseVaccumDoneEvent),
                EventID.DatabaseVaccumDoneEvent.ToString(),
                new ParameterEventHandler(this.eventHandlers.DatabaseVaccumDone),
                this.EventDispatcher);

            // Report listing and report file downloads complete through these two observers.
            // DownloadReportFilesReady pairs with the DownloadReportFilesEvent that
            // DownloadSelectedReports triggers.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.ShowReportsListEvent),
                EventID.ShowReportsListEvent.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnShowReportsList),
                this.EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + nameof(EventID.DownloadReportFilesReady),
                EventID.DownloadReportFilesReady.ToString(),
                new ParameterEventHandler(this.eventHandlers.OnReportFilesDownloadReady),
                this.EventDispatcher);

            // Must come before UseThemes. UseThemes reads and writes the theme setting through
            // ViewModelLocator.UserInterfaceControl, so reversing the two lines would make it use
            // whatever instance the locator held before, or none.
            ViewModelLocator.UserInterfaceControl = this;

            // UseThemes dereferences Application.Current, so the WPF application must already
            // exist when this subsystem is constructed.
            UseThemes();
        }
        #endregion
        
        #region ---------- Properties ----------

        /// <summary>
        /// Resolved through the container on every access, with no caching. SaveReferenceToDevice
        /// and SaveSetupToDevice always reach whatever storage subsystem the container currently
        /// holds.
        /// </summary>
        public IDataStorage DataStorage
        {
            get
            {
                return this.TORRAFEN_SubsystemContainer.StorageControlSubsystem.DataStorage;
            }
        }

        /// <summary>
        /// The explicit cast returns null when the base container is null and throws
        /// InvalidCastException when it is some other container type.
        /// </summary>
        public TORRAFEN_ISubsystemContainer TORRAFEN_SubsystemContainer
        {
            get { return (TORRAFEN_ISubsystemContainer) base.SubsystemContainer; }
        }

        /// <summary>
        /// The same cast rule applies: a null base control center gives null, and a non-TORRAFEN
        /// control center throws.
        /// </summary>
        public TORRAFEN_IControlCenter TORRAFEN_ControlCenter
        {
            get { return (TORRAFEN_IControlCenter)base.ControlCenter; }
        }

        /// <summary>
        /// Returns null if the constructor did not create a component container and the base class
        /// left it null.
        /// </summary>
        public UI_IComponentContainer UI_ComponentContainer
        {
            get { return (UI_IComponentContainer)base.ComponentContainer; }
        }

        /// <summary>
        /// The demo branch runs only when both DemoMode and SimulateData are true. For example,
        /// DemoMode true with SimulateData false takes the normal device request path.
        /// </summary>
        public bool DemoMode { get; set; }
        public bool SimulateData { get; set; }
        #endregion

        #region ---------- Methods ----------

        /// <summary>
        /// The argument must be a Grid. The null and disposed checks run outside the try; a failed
        /// cast or an exception from MainStatic.Initialize is logged and thrown on.
        /// </summary>
        public void Initialize(object mainGrid)
        {
            Assert.NotNull(mainGrid, "MainGrid not specified");
            Assert.IsFalse(IsDisposed, "'Subsystem already disposed");

            try
            {
                this.mainGrid = (Grid)mainGrid;
                // MainStatic is initialised with the same Grid that was just stored in the field.
                ViewModelLocator.MainStatic.Initialize(this.mainGrid);
            }
            catch (Exception ex)
            {
                log.Error("Failed to initialize", ex);
                throw new Exception("Failed to initialize", ex);
            }
        }

        /// <summary>
        /// Asserts run first, and the result starts as Cancel. On the UI thread the box is shown
        /// directly. From any other thread, Dispatcher.Invoke runs the box on the UI thread and
        /// blocks the caller until the user answers. With no Application.Current, nothing is shown
        /// and Cancel is returned.
        /// </summary>
        public MessageResult ShowMessage(string caption, string message, MessageButtons messageButtons, MessageIcon messageIcon)
        {
            //Force the message to displayed by executing it in the main thread in case we are running in a background thread.
            Assert.NotNullOrEmpty(caption, "Caption not specified");
            Assert.NotNullOrEmpty(message, "Message not specified");

            MessageResult result = MessageResult.Cancel;
            if (Application.Current != null &&
                Application.Current.Dispatcher.CheckAccess())
            {
                // These are plain numeric enum casts. MessageButtons, MessageIcon and
                // MessageResult must keep the same underlying values as the WinForms
                // MessageBoxButtons, MessageBoxIcon and DialogResult, or the wrong buttons, icon
                // or answer appear.
                result = (MessageResult)System.Windows.Forms.MessageBox.Show(message, caption, (System.Windows.Forms.MessageBoxButtons)messageButtons, (System.Windows.Forms.MessageBoxIcon)messageIcon);
            }
            else
            {
                if (Application.Current != null)
                {
                    // Invoke is synchronous. The lambda writes result on the UI thread, and the
                    // write is complete before Invoke returns and result is read below.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        result = (MessageResult)System.Windows.Forms.MessageBox.Show(message, caption, (System.Windows.Forms.MessageBoxButtons)messageButtons, (System.Windows.Forms.MessageBoxIcon)messageIcon);
                    }));
                }
            }
            return result;
        }

        public void HandleError(string errorMessage, Exception innerException)
        {
            // Marks the subsystem as no longer flawless. Nothing in this class sets Flawless back
            // to true. The error is then reported under this subsystem's name.
            this.Flawless = false;
            this.ControlCenter.MessageControl.ReportError(nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem), errorMessage, innerException);
        }

        public void Connect()
        {
            // The menu is enabled and ConnectRunning is set before the connection request goes
            // out, so the menu reflects a connection in progress while the request is handled.
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.ConnectRunning = true;

            // Shows the upgrade dialog only when the locator reports a newer version and this
            // instance has not shown it yet. versionChecked is set after the dialog call returns.
            if (ViewModelLocator.IsOnWebNewVersion && !versionChecked)
            {
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.UpgradeWarningDialog, "UpgradeWarning");
                versionChecked = true;
            }

            // Every request in this class uses the subsystem name as the sender. This one carries
            // no arguments.
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestDeviceConnectedEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void Disconnect()
        {
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestDeviceDisconnectedEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void DownloadActive()
        {
            // The nested ifs amount to DemoMode && SimulateData. In the demo branch, OpenFromFile,
            // reached through DownloadDemoFile, does the selection clearing and menu disabling
            // when the demo file exists. If the file is missing, only DeviceReady is set.
            if (DemoMode)
            {
                if (SimulateData)
                {
                    DownloadDemoFile(DemoType.Active);
                    ViewModelLocator.MenuStatic.DeviceReady = true;
                    return;
                }
            }
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            // The menu is disabled before the request. Nothing on this path in this class enables
            // it again.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestDownloadActiveSnapshotEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void DownloadCancel()
        {
            // A direct call into the device management subsystem rather than an event. It runs
            // synchronously on the caller's thread.
            this.TORRAFEN_SubsystemContainer.DeviceManagementSubsystem.DownloadCancel();
        }

        public void DownloadReplay()
        {
            if (DemoMode)
            {
                if (SimulateData)
                {
                    // Opens the replay demo file, following the same pattern as DownloadActive.
                    DownloadDemoFile(DemoType.Replay);
                    ViewModelLocator.MenuStatic.DeviceReady = true;
                    return;
                }
            }
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            ViewModelLocator.MenuStatic.MenuEnabled = false;
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestDownloadReplaySnapshotEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void DownloadStoredSnapshot()
        {
            if (DemoMode)
            {
                if (SimulateData)
                {
                    // Unlike the other demo branches, this one disables the menu explicitly before
                    // opening the demo file. The menu therefore stays disabled even when the demo
                    // file is missing and OpenFromFile is never reached.
                    ViewModelLocator.MenuStatic.MenuEnabled = false;
                    DownloadDemoFile(DemoType.Stored);
                    ViewModelLocator.MenuStatic.DeviceReady = true;
                    return;
                }
            }
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // The normal path asks the device for the stored trend snapshot.
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestDownloadTrendSnapshotEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        /// <summary>
        /// Has no demo branch, so the report request is triggered even when DemoMode and
        /// SimulateData are set.
        /// </summary>
        public void DownloadYorktownReport()
        {
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            ViewModelLocator.MenuStatic.MenuEnabled = false;
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestDownloadInstrumentReportsEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void DownloadStoredRecording()
        {
            if (DemoMode)
            {
                if (SimulateData)
                {
                    // Uses the same stored-trend demo file as DownloadStoredSnapshot.
                    DownloadDemoFile(DemoType.Stored);
                    ViewModelLocator.MenuStatic.DeviceReady = true;
                    return;
                }
            }
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            // The list is fetched synchronously through the locator before any event is triggered.
            // If the fetch throws, the list stays null.
            List<string> recordingList = null;
            try
            {
                recordingList = ViewModelLocator.DownloadRecordingList();
            }
            catch(Exception ex)
            {
                // ViewModelLocator.UserInterfaceControl is the instance the constructor published,
                // so this reports through the same HandleError and marks the subsystem as not
                // flawless.
                ViewModelLocator.UserInterfaceControl.HandleError("Unable to download recordings list, an exception was caught", ex);
            }
            // Only a null list stops the flow, and in that case the menu is left as it was. An
            // empty list is not null, so it still disables the menu and triggers the event.
            if (recordingList != null)
            {
                ViewModelLocator.MenuStatic.MenuEnabled = false;
                // The whole list is the first and only payload element. This class's own observer
                // for ShowRecordingListEvent receives it.
                ParameterEventArgs param = new ParameterEventArgs(new object[] { recordingList });
                this.ControlCenter.EventControl.TriggerEvent(EventID.ShowRecordingListEvent.ToString(),
                    nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                    param);
            }
        }

       public void DownloadStoredSnapshot(int snapshotID)
       {
            // Does not clear the home page selection, unlike the parameterless overload.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // The payload is a single element, for example [42] for snapshot 42.
            ParameterEventArgs param = new ParameterEventArgs(new object[] { snapshotID });
            ViewModelLocator.UserInterfaceControl.ControlCenter.EventControl.TriggerEvent(EventID.RequestDownloadStoredSnapshotEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
       }


        public void DownloadStoredSnapshots(List<int> snapshotIDs)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // Shares RequestDownloadStoredSnapshotEvent with the single-ID overload, but sends two
            // elements: -1 first, then the whole list. For example, IDs {3, 7} give [-1, {3, 7}].
            ParameterEventArgs param = new ParameterEventArgs(new object[] { -1,  snapshotIDs });
            ViewModelLocator.UserInterfaceControl.ControlCenter.EventControl.TriggerEvent(EventID.RequestDownloadStoredSnapshotEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        public void OpenRangeFromFile(List<string> filesToOpen, int startFile, int filesCount, int numIndexesPerFile)
        {
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // Sends four elements on the same OpenFromFileEvent that OpenFromFile uses with one
            // element. For example, files f, start 0, count 10 and 5 indexes per file give [f, 0,
            // 10, 5].
            ParameterEventArgs args = new ParameterEventArgs(new object[] { filesToOpen, startFile, filesCount, numIndexesPerFile});
            this.ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFileEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                args);
        }
        public void OpenFromFile(List<string> filesToOpen)
        {
            // Only null skips opening. An empty list still clears the selection, disables the menu
            // and triggers OpenFromFileEvent.
            if (filesToOpen != null)
            {
                // Clear any pending selected items
                ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

                ViewModelLocator.MenuStatic.MenuEnabled = false;
                ParameterEventArgs args = new ParameterEventArgs(new object[] { filesToOpen });
                this.ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFileEvent.ToString(),
                    nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                    args);
            }
            else 
                this.ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFileReadyEventObserver.ToString(), 
                    nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                    null);
        }

        public void OpenFromFTPRange(List<string> filesToOpen, string ftpHost, string username, string password, int startFile, int filesCount)
        {
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // The payload order is files, host, user name, password, start, count. The last two
            // elements are what set it apart from the four-element payload of OpenFromFTP on the
            // same event.
            ParameterEventArgs args = new ParameterEventArgs(new object[] { filesToOpen, ftpHost, username, password, startFile, filesCount });
            // These two debug lines are written immediately before and after TriggerEvent, so the
            // log shows whether the trigger call itself returned.
            log.Debug("UI_Control::OpenFromFTPRange - SEND event " + EventID.OpenFromFtpEvent);
            this.ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFtpEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                args);
            log.Debug("UI_Control::OpenFromFTPRange - event " + EventID.OpenFromFtpEvent + " SENT");
        }

        public void OpenFromFTP(List<string> filesToOpen, string ftpHost, string username, string password)
        {
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // The four-element payload is files, host, user name and password, with no range.
            ParameterEventArgs args = new ParameterEventArgs(new object[] { filesToOpen, ftpHost, username, password });
            this.ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFtpEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                args);
        }

        public void DownloadSelectedReports(string jsonlist)
        {
            // Clear any pending selected items
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // The string is passed on unchanged as the only payload element. No parsing happens
            // here.
            ParameterEventArgs args = new ParameterEventArgs(new object[] { jsonlist });
            this.ControlCenter.EventControl.TriggerEvent(EventID.DownloadReportFilesEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                args);
        }

        public void DeleteUnsavedSnapshotsAndExit()
        {
            // Triggers the request with no arguments and changes no menu state.
            this.ControlCenter.EventControl.TriggerEvent(EventID.DeleteUnsavedSnapshotsAndExitEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void CheckDataLogfile()
        {
            this.ControlCenter.EventControl.TriggerEvent(EventID.CheckDataLogfileEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        /// <summary>
        /// GetMeasurementInfo, GetSetupInfo and GetChannelInfo each only trigger a request event
        /// with no arguments and return nothing.
        /// </summary>
        public void GetMeasurementInfo()
        {
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestMeasurementConfigEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void GetSetupInfo()
        {
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestSetupInfoEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void GetChannelInfo()
        {
            this.ControlCenter.EventControl.TriggerEvent(EventID.RequestChannelInfoEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void PrepareDataLogging()
        {
            // LoggingReady is cleared before the prepare request is triggered. StopDataLogging
            // sets it again.
            ViewModelLocator.MenuStatic.LoggingReady = false;
            this.ControlCenter.EventControl.TriggerEvent(EventID.PrepareDataLoggingEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void StartDataLogging(int intervalTime, SelmetraReadingID[] parameters)
        {
            // The payload is the interval followed by the array of readings to log, in that order.
            ParameterEventArgs param = new ParameterEventArgs(new object[] { intervalTime, parameters });
            this.ControlCenter.EventControl.TriggerEvent(EventID.StartDataLoggingEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        public void StopDataLogging()
        {
            // The stop request is triggered first. The menu flags below are then set right away,
            // whatever the outcome of the request.
            this.ControlCenter.EventControl.TriggerEvent(EventID.StopDataLoggingEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);

            // After stopping, logging is ready again, analyse is disabled, save is enabled and the
            // menu is re-enabled.
            ViewModelLocator.MenuStatic.LoggingReady = true;
            ViewModelLocator.MenuStatic.AnalyzeEnabled = false;
            ViewModelLocator.MenuStatic.SaveEnabled = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
        }

        public void PrepareWaveformLogging()
        {
            // This is the waveform counterpart of PrepareDataLogging and also clears LoggingReady
            // first.
            ViewModelLocator.MenuStatic.LoggingReady = false;
            this.ControlCenter.EventControl.TriggerEvent(EventID.PrepareWaveformLoggingEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void StartWaveformLogging(int intervalTime)
        {
            // The interval is the only payload element.
            ParameterEventArgs param = new ParameterEventArgs(new object[] { intervalTime });
            this.ControlCenter.EventControl.TriggerEvent(EventID.StartWaveformLoggingEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        public void StopWaveformLogging()
        {
            this.ControlCenter.EventControl.TriggerEvent(EventID.StopWaveformLoggingEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);

            // Only LoggingReady is restored here. The other menu flags that StopDataLogging sets
            // are left unchanged.
            ViewModelLocator.MenuStatic.LoggingReady = true;
        }
        public void StartRemoteControl(int intervalTime)
        {
            // The interval is the only element of the remote control start payload.
            ParameterEventArgs param = new ParameterEventArgs(new object[] { intervalTime });
            this.ControlCenter.EventControl.TriggerEvent(EventID.StartRemoteControlEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        public void StopRemoteControl()
        {
            this.ControlCenter.EventControl.TriggerEvent(EventID.StopRemoteControlEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void RemoteKeyPressed(SelmetraKeyID keyID)
        {
            // The key ID is the only payload element. A failure comes back through the
            // KeyPressedFailed observer.
            ParameterEventArgs param = new ParameterEventArgs(new object[] { keyID });
            this.ControlCenter.EventControl.TriggerEvent(EventID.KeyPressedEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        public void SaveToDatabase(List<Snapshot> selectedSnapshots)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // The whole list of selected snapshots is sent as a single payload element.
            ParameterEventArgs param = new ParameterEventArgs(new object[] { selectedSnapshots });
            this.ControlCenter.EventControl.TriggerEvent(EventID.SaveToDatabaseEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        public void StartDatabaseVacuum()
        {
            // The menu is disabled before the vacuum request. This class does not enable it again
            // on this path.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            this.ControlCenter.EventControl.TriggerEvent(EventID.DatabaseVacuumStartEvent.ToString(),
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                null);
        }

        public void SaveToFile(Snapshot snapshotToSave, string filePath)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = false;

            // The payload is the snapshot followed by the target path.
            ParameterEventArgs param = new ParameterEventArgs(new object[] { snapshotToSave, filePath });
            this.ControlCenter.EventControl.TriggerEvent(EventID.SaveToFileEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        public void SaveToFiles(List<Snapshot> selectedSnapshots, List<string> filenames)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // Shares SaveToFileEvent with SaveToFile but carries the lists instead of a single
            // snapshot and path.
            ParameterEventArgs param = new ParameterEventArgs(new object[] { selectedSnapshots, filenames, filenames });
            this.ControlCenter.EventControl.TriggerEvent(EventID.SaveToFileEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        public void SaveReferenceToDevice(long snapshotId, SelmetraWaveformID soureWaveformID, SelmetraWaveformID[] referenceWaveformIDs)
        {
            // At least one destination waveform is required. For example, an empty array has
            // length 0 and fails this assert before any storage access.
            Assert.IsPositive(referenceWaveformIDs.Length, "No destination waveforms specified");

            // The source waveform and the setup are both read from storage for the same
            // snapshotId. The resulting payload order is destinations, waveform, setup number,
            // setup.
            SelmetraWaveform referenceWaveform = DataStorage.GetSelmetraWaveform(snapshotId, soureWaveformID);
            SelmetraSetup referenceSetup = DataStorage.GetSelmetraSetup(snapshotId);
            setupNr = 0;
            ParameterEventArgs param = new ParameterEventArgs(new object[] { referenceWaveformIDs, referenceWaveform, setupNr, referenceSetup });

            // The menu is disabled only after the storage reads succeed. An exception in those
            // reads leaves the menu as it was.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            this.ControlCenter.EventControl.TriggerEvent(EventID.SaveToDeviceEvent.ToString(), 
                nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                param);
        }

        /// <summary>
        /// The parameter setupNr hides the static field of the same name, so the static field is
        /// not touched here.
        /// </summary>
        public void SaveSetupToDevice(long snapshotId, int setupNr)
        {
            SelmetraSetup setup = DataStorage.GetSelmetraSetup(snapshotId);
            // A setup found in storage is sent with its setup number. When none is found, a
            // SaveSetupFailed message is reported instead, and neither the menu nor any event is
            // touched.
            if (setup != null)
            {
                ParameterEventArgs param = new ParameterEventArgs(new object[] { setupNr, setup });

                ViewModelLocator.MenuStatic.MenuEnabled = false;
                this.ControlCenter.EventControl.TriggerEvent(EventID.SaveSetupToDeviceEvent.ToString(), 
                    nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                    param);
            }
            else
                this.ControlCenter.MessageControl.ReportMessage(
                    nameof(TORRAFEN_SubsystemName.UserInterfaceSubsystem),
                    MessageID.SaveSetupFailed.ToString(), 
                    true);
        }

        private void DownloadDemoFile(DemoType demo)
        {
            // Demo files are looked up under the process's current working directory. This can
            // differ from the executable's folder, which UseThemes uses for its style files.
            string path = Directory.GetCurrentDirectory();
            string snapshot = path + @"\Demo\SnapshotActiveDemo2017.torrafen";

            // The active-snapshot file is the default. Replay and Stored replace it, and every
            // other DemoType value keeps it.
            if(demo == DemoType.Replay)
                snapshot = path + @"\Demo\SnapshotReplayDemo.torrafen";
            if(demo == DemoType.Stored)
                snapshot = path + @"\Demo\SnapshotTrendDemo.torrafen";

            // A missing demo file is silently skipped. Nothing is opened and no message is shown.
            if (File.Exists(snapshot))
            {
                List<string> filesToOpen = new List<string> { snapshot };
                OpenFromFile(filesToOpen);
            }
        }

        private void UseThemes()
        {
            // The switch below sets this to the style file matching the chosen theme.
            string currentStyleFile = string.Empty;

            // The chosen theme is read through the locator, which the constructor must already
            // have pointed at this instance.
            string themeToUse = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ThemeSelected;

            log.Debug("Using theme: " + themeToUse);

            C1.WPF.Theming.C1Theme currentTheme = null;

            // Only the exact strings "ExpressionDark" and "ExpressionLight" match. Any other
            // value, including a different letter case, falls back to the dark theme and writes
            // "ExpressionDark" back to the setting.
            switch (themeToUse)
            {
                case "ExpressionDark":
                    currentTheme = new C1ThemeExpressionDark();
                    currentStyleFile = @"SelmetraExpressionDark.xaml";
                    break;
                case "ExpressionLight":
                    currentTheme = new C1ThemeExpressionLight();
                    currentStyleFile = @"SelmetraExpressionLight.xaml";
                    break;
                default:
                    currentTheme = new C1ThemeExpressionDark();
                    currentStyleFile = @"SelmetraExpressionDark.xaml";
                    ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ThemeSelected = "ExpressionDark";
                    break;
            }

            if (currentTheme != null)
            {
                // Merges the component library's theme resources first. The style file merged
                // later wins for keys that both define, because WPF searches later merged
                // dictionaries first.
                Application.Current.Resources.MergedDictionaries.Add(C1.WPF.Theming.C1Theme.GetCurrentThemeResources(currentTheme));
                // In WPF, keys in the application's own dictionary take precedence over merged
                // ones. Removing these four keys lets lookups reach the versions in the merged
                // style file.
                Application.Current.Resources.Remove("SelmetraStyle");
                Application.Current.Resources.Remove("TooltipBackgroundBrush");
                Application.Current.Resources.Remove("SnapshotForegroundBrush");
                Application.Current.Resources.Remove("SnapshotBackgroundBrush");

                // Style files are located relative to the entry assembly's folder, in a Styles
                // subfolder.
                string path = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string path2 = path + @"\Styles\" + currentStyleFile;

                // A missing style file throws SmartException outside the try below. The exception
                // therefore leaves UseThemes and the constructor that called it.
                if (File.Exists(path2))
                    log.Debug("Using stylefile: " + path2);
                else
                    throw new SmartException(string.Format("Style file not available: '{0}'", path2), this);

                try
                {
                    FileStream fs = new FileStream(path2, FileMode.Open, FileAccess.Read);

                    log.Debug("Reading stylefile: " + path2);

                    // The file's root element must be a ResourceDictionary. Any other root, or
                    // invalid XAML, throws and is caught below.
                    ResourceDictionary resources = (ResourceDictionary)XamlReader.Load(fs);

                    log.Debug("Merge dictionary!");

                    Application.Current.Resources.MergedDictionaries.Add(resources);

                    log.Debug("Dictionary merged!");

                    fs.Close();
                }
                catch (Exception ex)
                {
                    // Load and merge errors are only logged. The C1 theme stays merged and the
                    // four removed keys stay removed.
                    log.Error("Error opening stylefile!", ex);
                }
            }
        }

        #endregion
    }
}
