using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface;
using Selmetra.TORRAFEN.UserInterface.Interfaces;
using Selmetra.TORRAFEN.UserInterface.Themes;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using CommunityToolkit.Mvvm.Messaging;
using static System.IO.Directory;

using WpfApplication = System.Windows.Application;

namespace Selmetra.TORRAFEN.UserInterface
{
    /// <summary>
    /// Class UI Control.
    /// </summary>
    /// <seealso cref="Subsystem" />
    /// <seealso cref="IUserInterfaceSubsystem" />
    /// <seealso cref="IMessageUserInterface" />
    public class UI_Control : Subsystem, IUserInterfaceSubsystem
    {
        private readonly ILogger log = Log.ForContext<UI_Control>();
        /// <summary>
        /// Static, so shared by every instance. SaveReferenceToDevice sets it to 0 right before its
        /// only use.
        /// </summary>
        private static int _setupNr;
        private readonly EventHandlers eventHandlers;

        /// <summary>
        /// Assigned only by Initialize, and only when the cast succeeds.
        /// </summary>
        private Grid mainGrid;
        /// <summary>
        /// Kept per instance, so each UI_Control shows the upgrade warning in Connect at most once.
        /// </summary>
        private bool versionChecked;

        /// <summary>
        /// Initializes a new instance of the <see cref="UI_Control"/> class.
        /// </summary>
        /// <param name="subsystemID">The subsystem ID.</param>
        /// <param name="subsystemContainer">The subsystem container.</param>
        /// <param name="controlCenter">The control center.</param>
        public UI_Control(string subsystemID, ISubsystemContainer subsystemContainer, IControlCenter controlCenter) : base(subsystemID, subsystemContainer, controlCenter)
        {
            versionChecked = false;
            // The constructor accepts only the fixed ID "UserInterfaceSubsystem", which also
            // prefixes every observer name below.
            Assert.IsTrue(subsystemID == "UserInterfaceSubsystem", "SubsystemID invalid");
            // The TORRAFEN properties below use direct casts, so this test fails only when the base
            // containers themselves are null. A container of the wrong type throws
            // InvalidCastException here instead of skipping the block.
            if (TORRAFEN_SubsystemContainer != null && TORRAFEN_ControlCenter != null)
            {
                ComponentContainer = new Components.UI_ComponentContainer(
                    TORRAFEN_SubsystemContainer, TORRAFEN_ControlCenter);
            }

            // Create Event Handlers and start listening for events.
            eventHandlers = new EventHandlers(UI_ComponentContainer, TORRAFEN_ControlCenter, subsystemContainer);
            // Every observer is named subsystemID plus "::" and a suffix, and all use the same
            // EventDispatcher. The handlers are methods of eventHandlers, so it has to be built
            // before the first registration.
            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::DatabaseAvailableEventObserver",
                EventID.DatabaseAvailableEvent.ToString(),
                eventHandlers.OnDatabaseAvailable,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::DatabaseConnectionFailedEventObserver",
                EventID.DatabaseConnectionFailedEvent.ToString(),
                eventHandlers.OnDatabaseConnectionFailed,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::DeviceConnectedEventObserver",
                EventID.DeviceConnectedEvent.ToString(),
                eventHandlers.OnDeviceConnected,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::DeviceDisconnectedEventObserver",
                EventID.DeviceDisconnectedEvent.ToString(),
                eventHandlers.OnDeviceDisconnected,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::NoDeviceDetectedEventObserver",
                EventID.NoDeviceDetectedEvent.ToString(),
                eventHandlers.OnNoDeviceDetected,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::DownloadReadyEventObserver",
                EventID.DownloadReadyEvent.ToString(),
                eventHandlers.OnDownloadReady,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UploadReadyEventObserver",
                EventID.UploadReadyEvent.ToString(),
                eventHandlers.OnUploadReady,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UploadFailedEventObserver",
                EventID.UploadFailedEvent.ToString(),
                eventHandlers.OnUploadFailed,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UploadCanceledEventObserver",
                EventID.UploadCanceledEvent.ToString(),
                eventHandlers.OnUploadCanceled,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::KeyPressedFailedEventObserver",
                EventID.KeyPressedFailedEvent.ToString(),
                eventHandlers.OnKeyPressedFailed,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::ProgressEventObserver",
                EventID.ProgressEvent.ToString(),
                eventHandlers.OnProgress,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateMeasurementInfoEventObserver",
                EventID.UpdateMeasurementInfoEvent.ToString(),
                eventHandlers.OnUpdateMeasurementInfo,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateInstrumentModeEventObserver",
                EventID.UpdateInstrumentModeEvent.ToString(),
                eventHandlers.OnUpdateInstrumentModeInfo,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateUsedMemoryInfoEventObserver",
                EventID.UpdateUsedMemoryInfoEvent.ToString(),
                eventHandlers.OnUpdateUsedMemoryInfo,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateChannelInfoEventObserver",
                EventID.UpdateChannelInfoEvent.ToString(),
                eventHandlers.OnUpdateChannelInfo,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateAvailableMemoryInfoEventObserver",
                EventID.UpdateAvailableMemoryInfoEvent.ToString(),
                eventHandlers.OnUpdateAvailableMemoryInfo,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateDataLoggingInfoEventObserver",
                EventID.UpdateDataLoggingInfoEvent.ToString(),
                eventHandlers.OnUpdateDataLoggingInfo,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::PrepareLoggingFailedEventObserver",
                EventID.PrepareLoggingFailedEvent.ToString(),
                eventHandlers.OnPrepareLoggingFailed,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
               subsystemID + "::UpdateWaveformLoggingInfoEventObserver",
               EventID.UpdateWaveformLoggingInfoEvent.ToString(),
               eventHandlers.OnUpdateWaveformLoggingInfo,
               EventDispatcher);

            // OpenFromFile triggers this same event, with null arguments, when it is given no file
            // list.
            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::OpenFromFileReadyEventObserver",
                EventID.OpenFromFileReadyEvent.ToString(),
                eventHandlers.OnOpenFromFileReady,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::SaveToDatabaseReadyEventObserver",
                EventID.SaveToDatabaseReadyEvent.ToString(),
                eventHandlers.OnSaveToDatabaseReady,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::SaveToFileReadyEventObserver",
                EventID.SaveToFileReadyEvent.ToString(),
                eventHandlers.OnSaveToFileReady,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::ShowUnsavedSnapshotsEventObserver",
                EventID.ShowUnsavedSnapshots.ToString(),
                eventHandlers.OnShowUnsavedSnapshots,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateRemoteScreenEventObserver",
                EventID.UpdateRemoteScreenEvent.ToString(),
                eventHandlers.OnUpdateRemoteScreen,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateDataLoggingEventObserver",
                EventID.UpdateDataLoggingEvent.ToString(),
                eventHandlers.OnUpdateDataLogging,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::UpdateWaveformLoggingEventObserver",
                EventID.UpdateWaveformLoggingEvent.ToString(),
                eventHandlers.OnUpdateWaveformLogging,
                EventDispatcher);

            // DownloadStoredRecording triggers this same event, passing the recordings list as its
            // parameter.
            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::ShowRecordingListEvent",
                EventID.ShowRecordingListEvent.ToString(),
                eventHandlers.OnShowRecordingsList,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::ShowRecordingRangesListEvent",
                EventID.ShowRangesListEvent.ToString(),
                eventHandlers.OnShowRecordingRangeList,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::VeryLongWaveformAlert",
                EventID.VeryLongWaveformAlert.ToString(),
                eventHandlers.OnVeryLongWaveformAlert,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::DatabaseUpdateEvent",
                EventID.DatabaseUpdateBeforeExitEvent.ToString(),
                eventHandlers.DatabaseUpdateBeforeExit,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::DatabaseUpdatedEventDone",
                EventID.DeleteUnsavedSnapshotsAndExitDoneEvent.ToString(),
                eventHandlers.DatabaseUpdateBeforeExitDone,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::DatabaseVaccumDoneEvent",
                EventID.DatabaseVaccumDoneEvent.ToString(),
                eventHandlers.DatabaseVaccumDone,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::OnReportListDownloaded",
                EventID.ReportListDownloadedEvent.ToString(),
                eventHandlers.OnReportListDownloaded,
                EventDispatcher);

            ControlCenter.EventControl.CreateObserver(
                subsystemID + "::OnReportDownloaded",
                EventID.ReportDownloadedEvent.ToString(),
                eventHandlers.OnReportDownloaded,
                EventDispatcher);

            // Published after all observers exist, so anything that reads
            // ViewModelLocator.UserInterfaceControl from here on reaches this instance.
            // WeakReferenceMessenger holds this instance weakly, so the DownloadFailedMsg
            // registration does not by itself keep UI_Control alive.
            ViewModelLocator.UserInterfaceControl = this;
            // Register message: DownloadFailedMsg
            WeakReferenceMessenger.Default.Register<DownloadFailedMsg>(this, eventHandlers.OnDownloadFailed);

            // The theme is applied to WpfApplication.Current, so the WPF Application object has to
            // exist before this subsystem is created.
            new ThemeAdapter().GetSelectedTheme().Apply(WpfApplication.Current);
        }

        /// <summary>
        /// Gets the data storage.
        /// </summary>
        /// <value>The data storage.</value>
        public IDataStorage DataStorage => TORRAFEN_SubsystemContainer.StorageControlSubsystem.DataStorage;

        /// <summary>
        /// Gets the subsystem container
        /// </summary>
        public TORRAFEN_ISubsystemContainer TORRAFEN_SubsystemContainer => (TORRAFEN_ISubsystemContainer)SubsystemContainer;

        /// <summary>
        /// Gets the control center.
        /// </summary>
        /// <value>The control center.</value>
        public TORRAFEN_IControlCenter TORRAFEN_ControlCenter => (TORRAFEN_IControlCenter)ControlCenter;

        /// <summary>
        /// Gets the component container.
        /// </summary>
        /// <value>The component container.</value>
        public UI_IComponentContainer UI_ComponentContainer => (UI_IComponentContainer)ComponentContainer;

        /// <summary>
        /// Gets a bool parameter indicating if Demo Mode is enabled
        /// </summary>
        public bool DemoMode { get; set; }

        /// <summary>
        /// Gets a bool parameter indicating if selected Demo Measurement Mode is enabled
        /// </summary>
        public bool SimulateData { get; set; }

        /// <summary>
        /// Initializes the specified grid.
        /// </summary>
        /// <param name="grid">The grid.</param>
        /// <exception cref="Exception">Failed to initialize</exception>
        public void Initialize(object grid)
        {
            Assert.NotNull(grid, "MainGrid not specified");
            Assert.IsFalse(IsDisposed, "'Subsystem already disposed");

            // An argument that is not a Grid, or a failure in Initialize, is logged and thrown on.
            try
            {
                mainGrid = (Grid)grid;
                ViewModelLocator.MainStatic.Initialize(mainGrid);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to initialize");
                throw new Exception("Failed to initialize", ex);
            }
        }

        /// <summary>
        /// Creates the preview data.
        /// </summary>
        /// <value>The measurement preview generator.</value>
        public IPreviewData CreatePreviewGenerator()
        {
            // A new PreviewData is returned on every call, and nothing is cached.
            return new Components.PreviewData();
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="messageButtons">The message buttons.</param>
        /// <param name="messageIcon">The message icon.</param>
        /// <returns>MessageResult.</returns>
        public MessageResult ShowMessage(string caption, string message, MessageButtons messageButtons, MessageIcon messageIcon)
        {
            // Both texts are required. An empty caption or message fails here before any thread
            // check.
            Assert.NotNullOrEmpty(caption, "Caption not specified");
            Assert.NotNullOrEmpty(message, "Message not specified");

            var result = default(MessageResult);

            // CheckAccess is true only on the dispatcher's own thread, where the box can be shown
            // directly.
            if (WpfApplication.Current != null && WpfApplication.Current.Dispatcher != null && WpfApplication.Current.Dispatcher.CheckAccess())
            {
                result = (MessageResult)System.Windows.Forms.MessageBox.Show(message, caption, (System.Windows.Forms.MessageBoxButtons)messageButtons, (System.Windows.Forms.MessageBoxIcon)messageIcon);
            }
            else if (WpfApplication.Current != null && WpfApplication.Current.Dispatcher != null)
            {
                // Invoke is synchronous, so result is assigned before the method returns. From any
                // other thread the call blocks until the user closes the box.
                WpfApplication.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => result = (MessageResult)System.Windows.Forms.MessageBox.Show(message, caption, (System.Windows.Forms.MessageBoxButtons)messageButtons, (System.Windows.Forms.MessageBoxIcon)messageIcon)));
            }

            // With no WPF application or dispatcher, nothing is shown and default(MessageResult)
            // is returned, so the value does not then come from the user.
            return result;
        }

        /// <summary>
        /// Handles the error.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public void HandleError(string errorMessage, Exception innerException)
        {
            // Flawless is cleared before the error is reported. Nothing in this class sets it back
            // to true.
            Flawless = false;

            ControlCenter.MessageControl.ReportError(
                SubsystemID,
                errorMessage,
                innerException);
        }

        /// <summary>
        /// Connect to instrument
        /// </summary>
        public void Connect()
        {
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.ConnectRunning = true;
            // versionChecked limits the upgrade warning to the first Connect of this instance
            // while a newer version is flagged. Later connects skip it.
            if (ViewModelLocator.IsOnWebNewVersion && (!versionChecked))
            {
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.UpgradeWarningDialog, "UpgradeWarning", true);
                versionChecked = true;
            }

            // ConnectEvent is triggered whether or not the warning was shown.
            ControlCenter.EventControl.TriggerEvent(EventID.ConnectEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Disconnect from instrument
        /// </summary>
        public void Disconnect()
        {
            ControlCenter.EventControl.TriggerEvent(EventID.DisconnectEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Download active snapshot from instrument
        /// </summary>
        public void DownloadActive()
        {
            // Demo data is used only when both DemoMode and SimulateData are true. Either flag
            // alone falls through to the device event.
            if (DemoMode && SimulateData)
            {
                // DownloadDemoFile goes through OpenFromFile, which clears the selection and
                // disables the menu itself when the demo file exists.
                DownloadDemoFile(DemoType.Active);
                // DeviceReady is set even when the demo file is missing and nothing was opened.
                ViewModelLocator.MenuStatic.DeviceReady = true;
                return;
            }

            // The selection is cleared before the event is sent, so no snapshot IDs stay selected
            // once the download starts.
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
            // The menu is disabled here, and nothing in this method enables it again.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ControlCenter.EventControl.TriggerEvent(EventID.DownloadActiveSnapshotEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Dowload cancel
        /// </summary>
        public void DownloadCancel()
        {
            // Calls the device subsystem directly instead of raising an event, so the cancel runs
            // on the caller's thread.
            TORRAFEN_SubsystemContainer.DeviceManagementSubsystem.DownloadCancel();
        }

        /// <summary>
        /// Download replay snapshot from instrument
        /// </summary>
        public void DownloadReplay()
        {
            if (DemoMode && SimulateData)
            {
                // Same demo rule as DownloadActive, using the replay demo file.
                DownloadDemoFile(DemoType.Replay);
                ViewModelLocator.MenuStatic.DeviceReady = true;
                return;
            }

            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ControlCenter.EventControl.TriggerEvent(EventID.DownloadReplaySnapshotEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Download 1 slote snapshot from instrument
        /// </summary>
        public void DownloadStoredSnapshot()
        {
            if (DemoMode && SimulateData)
            {
                // In demo mode the menu is disabled first. OpenFromFile disables it again when the
                // file exists.
                ViewModelLocator.MenuStatic.MenuEnabled = false;
                DownloadDemoFile(DemoType.Stored);
                ViewModelLocator.MenuStatic.DeviceReady = true;
                return;
            }

            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ControlCenter.EventControl.TriggerEvent(EventID.GetUsedMemoryInfoEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Downloads the report list.
        /// </summary>
        public void DownloadReportList()
        {
            // No demo branch here: DownloadReportListEvent is always triggered, whatever DemoMode and
            // SimulateData are.
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ControlCenter.EventControl.TriggerEvent(EventID.DownloadReportListEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Download recording from instrument
        /// </summary>
        public void DownloadStoredRecording()
        {
            // The recording demo reuses the stored (trend) demo file.
            if (DemoMode && SimulateData)
            {
                DownloadDemoFile(DemoType.Stored);
                ViewModelLocator.MenuStatic.DeviceReady = true;
                return;
            }

            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();

            List<string> ranges = null;
            try
            {
                ranges = ViewModelLocator.DownloadRecordingList();
            }
            catch (Exception ex)
            {
                // HandleError also clears Flawless, and ranges stays null, so the check below
                // sends nothing.
                ViewModelLocator.UserInterfaceControl.HandleError("Unable to download recordings list, an exception was caught", ex);
            }

            // A null list, whether from the exception above or returned as null, sends no event
            // and leaves the menu enabled. An empty list is not null and still triggers the event.
            if (ranges != null)
            {
                ViewModelLocator.MenuStatic.MenuEnabled = false;
                ParameterEventArgs eventArgs = new ParameterEventArgs(ranges);
                ControlCenter.EventControl.TriggerEvent(EventID.ShowRecordingListEvent.ToString(), SubsystemID, eventArgs);
            }
        }

        /// <summary>
        /// Downloads the stored snapshot using the snapshot ID's.
        /// </summary>
        /// <param name="snapshotIDs">The snapshot ids.</param>
        /// <param name="recommendedTitles">The recommended titles for the snapshots.</param>
        public void DownloadStoredSnapshots(List<int> snapshotIDs, List<string> recommendedTitles)
        {
            // Unlike the other download methods, this one leaves SelectedSnapshotIDs as they are.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ParameterEventArgs eventArgs = new ParameterEventArgs(-1, snapshotIDs, recommendedTitles);
            // The event goes through ViewModelLocator.UserInterfaceControl, which the constructor
            // set to this instance.
            ViewModelLocator.UserInterfaceControl.ControlCenter.EventControl.TriggerEvent(
                EventID.DownloadStoredSnapshotEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Downloads the Range.
        /// </summary>
        /// <param name="filesToOpen">The list of files to open in the range.</param>
        /// <param name="startFile">The start file in the list.</param>
        /// <param name="filesCount">Number of files to open.</param>
        /// <param name="numIndexesPerFile">The number of indexes per file.</param>
        public void OpenRangeFromFile(List<string> filesToOpen, int startFile, int filesCount, int numIndexesPerFile)
        {
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            // Carries the list with start index, count and indexes per file. OpenFromFile sends
            // the same event with the file list alone.
            ParameterEventArgs eventArgs = new ParameterEventArgs(filesToOpen, startFile, filesCount, numIndexesPerFile);
            ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFileEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Open snapshot from file
        /// </summary>
        /// <param name="filesToOpen">Full path of the Snapshot file</param>
        public void OpenFromFile(List<string> filesToOpen)
        {
            // Null selects the dialog path below, which leaves the selection and menu untouched.
            // An empty list is not null and still takes the range path.
            if (filesToOpen != null)
            {
                ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
                ViewModelLocator.MenuStatic.MenuEnabled = false;
                ParameterEventArgs eventArgs = new ParameterEventArgs(filesToOpen);
                ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFileEvent.ToString(), SubsystemID, eventArgs);
            }
            else
            {
                // Open from dialog
                ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFileReadyEvent.ToString(), SubsystemID, null);
            }
        }

        /// <summary>
        /// Opens multiple snapshots from FTP server
        /// </summary>
        /// <param name="filesToOpen">String list of file names to be downoaded from FTP Server.</param>
        /// <param name="ftpHost">The ftp host.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">Password for user.</param>
        /// <param name="startFile">The start file in the list. (Index less or greater)</param>
        /// <param name="filesCount">Number of indexes to download. (Index less or greater)</param>
        public void OpenFromFtpRange(List<string> filesToOpen, string ftpHost, string username, string password, int startFile, int filesCount)
        {
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
            ViewModelLocator.MenuStatic.MenuEnabled = false;

            ParameterEventArgs eventArgs = new ParameterEventArgs(filesToOpen, ftpHost, username, password, startFile, filesCount);
            // The SEND and SENT lines bracket the trigger, so a log with SEND but no SENT shows
            // that TriggerEvent did not return.
            log.Debug(string.Format("UI_Control::OpenFromFTPRange - SEND event {0}", EventID.DownloadFTPRecordings));
            ControlCenter.EventControl.TriggerEvent(EventID.DownloadFTPRecordings.ToString(), SubsystemID, eventArgs);
            log.Debug(string.Format("UI_Control::OpenFromFTPRange - event {0} SENT", EventID.DownloadFTPRecordings));
        }

        /// <summary>
        /// Opens a snapshot from FTP
        /// </summary>
        /// <param name="filesToOpen">The string that contains the file name</param>
        /// <param name="ftpHost">Ftp host server</param>
        /// <param name="username">Username for login</param>
        /// <param name="password">Password for user</param>
        public void OpenFromFtp(List<string> filesToOpen, string ftpHost, string username, string password)
        {
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ParameterEventArgs eventArgs = new ParameterEventArgs(filesToOpen, ftpHost, username, password);
            // Same event as OpenFromFtpRange, but without start file and count.
            ControlCenter.EventControl.TriggerEvent(EventID.DownloadFTPRecordings.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Downloads the report.
        /// </summary>
        /// <param name="report">The report.</param>
        public void DownloadReport(QrReport report)
        {
            ViewModelLocator.HomePageStatic.SelectedSnapshotIDs.Clear();
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ControlCenter.EventControl.TriggerEvent(EventID.DownloadReportEvent.ToString(), SubsystemID, new ParameterEventArgs(report));
        }

        /// <summary>
        /// Deletes the unsaved snapshots and exit.
        /// </summary>
        public void DeleteUnsavedSnapshotsAndExit()
        {
            ControlCenter.EventControl.TriggerEvent(EventID.DeleteUnsavedSnapshotsAndExitEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Check the data logfile
        /// </summary>
        public void CheckDataLogfile()
        {
            // download the data logfile
            ControlCenter.EventControl.TriggerEvent(EventID.CheckDataLogfile.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Get measurement info
        /// </summary>
        public void GetMeasurementInfo()
        {
            // get measurement info
            ControlCenter.EventControl.TriggerEvent(EventID.GetMeasurementInfoEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Get setup info
        /// </summary>
        public void GetSetupInfo()
        {
            // get setup info
            ControlCenter.EventControl.TriggerEvent(EventID.GetAvailableMemoryInfoEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Get Channel Info
        /// </summary>
        public void GetChannelInfo()
        {
            // get channel status info
            ControlCenter.EventControl.TriggerEvent(EventID.GetChannelInfoEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Start data logging
        /// </summary>
        public void PrepareDataLogging()
        {
            // prepare start DataLogging
            ViewModelLocator.MenuStatic.LoggingReady = false;
            // LoggingReady is cleared before the prepare event. StopDataLogging sets it back to
            // true.
            ControlCenter.EventControl.TriggerEvent(EventID.PrepareDataLoggingEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// The data logging start using a predefined set of parameters.
        /// </summary>
        /// <param name="intervalTime">Polling intervals time</param>
        /// <param name="parameters">List of parameters to be saved in data logging</param>
        public void StartDataLogging(int intervalTime, SelmetraReadingID[] parameters)
        {
            // trigger the startDataLoggingEvent
            ParameterEventArgs eventArgs = new ParameterEventArgs(intervalTime, parameters);
            ControlCenter.EventControl.TriggerEvent(EventID.StartDataLoggingEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// The data logging stop use it.
        /// </summary>
        public void StopDataLogging()
        {
            // trigger the stopDataLoggingEvent
            ControlCenter.EventControl.TriggerEvent(EventID.StopDataLoggingEvent.ToString(), SubsystemID, null);
            // These menu flags change only after the stop event has been triggered.
            // StopWaveformLogging restores LoggingReady alone.
            ViewModelLocator.MenuStatic.LoggingReady = true;
            ViewModelLocator.MenuStatic.AnalyzeEnabled = false;
            ViewModelLocator.MenuStatic.SaveEnabled = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
        }

        /// <summary>
        /// Start Waveform logging
        /// </summary>
        public void PrepareWaveformLogging()
        {
            // prepare to start.
            ViewModelLocator.MenuStatic.LoggingReady = false;
            // Cleared before the prepare event. StopWaveformLogging sets it back to true.
            ControlCenter.EventControl.TriggerEvent(EventID.PrepareWaveformLoggingEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Waveform logging started
        /// </summary>
        /// <param name="intervalTime">The interval time.</param>
        public void StartWaveformLogging(int intervalTime)
        {
            // trigger the startWaveformLoggingEvent
            ParameterEventArgs eventArgs = new ParameterEventArgs(intervalTime);
            ControlCenter.EventControl.TriggerEvent(EventID.StartWaveformLoggingEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Waveform logging stopped
        /// </summary>
        public void StopWaveformLogging()
        {
            // trigger the stopWaveformLoggingEvent
            ControlCenter.EventControl.TriggerEvent(EventID.StopWaveformLoggingEvent.ToString(), SubsystemID, null);
            ViewModelLocator.MenuStatic.LoggingReady = true;
        }

        /// <summary>
        /// Remote Control started
        /// </summary>
        /// <param name="intervalTime">The interval time.</param>
        public void StartRemoteControl(int intervalTime)
        {
            ParameterEventArgs eventArgs = new ParameterEventArgs(intervalTime);
            ControlCenter.EventControl.TriggerEvent(EventID.StartRemoteControlEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Stop Remote control
        /// </summary>
        public void StopRemoteControl()
        {
            ControlCenter.EventControl.TriggerEvent(EventID.StopRemoteControlEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Press virtual key
        /// </summary>
        /// <param name="keyId">The virtual key id.</param>
        public void RemoteKeyPressed(SelmetraKeyID keyId)
        {
            // trigger the remoteKeyPressedEvent
            ParameterEventArgs eventArgs = new ParameterEventArgs(keyId);
            ControlCenter.EventControl.TriggerEvent(EventID.RemoteKeyPressedEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Save snapshot to the database.
        /// </summary>
        /// <param name="selectedSnapshots">The selected snapshots.</param>
        public void SaveToDatabase(List<SlimSnapshot> selectedSnapshots)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ParameterEventArgs eventArgs = new ParameterEventArgs(selectedSnapshots);
            ControlCenter.EventControl.TriggerEvent(EventID.SaveToDatabaseEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Tells the database subsystem to start the database vacuum process.
        /// </summary>
        public void StartDatabaseVacuum()
        {
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ControlCenter.EventControl.TriggerEvent(EventID.DatabaseVaccumEvent.ToString(), SubsystemID, null);
        }

        /// <summary>
        /// Save snapshot to file
        /// </summary>
        /// <param name="snapshotToSave">Snapshot to save</param>
        /// <param name="filePath">File path and name where the snapshot should be written.</param>
        public void SaveToFile(SlimSnapshot snapshotToSave, string filePath)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ParameterEventArgs eventArgs = new ParameterEventArgs(snapshotToSave, filePath);
            ControlCenter.EventControl.TriggerEvent(
                EventID.SaveToFileEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Save multiple snapshots as file
        /// </summary>
        /// <param name="selectedSnapshots">The selected snapshots to save.</param>
        /// <param name="filenames">The filenames.</param>
        public void SaveToFiles(List<SlimSnapshot> selectedSnapshots, List<string> filenames)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ParameterEventArgs eventArgs = new ParameterEventArgs(
                selectedSnapshots, filenames, filenames);
            ControlCenter.EventControl.TriggerEvent(
                EventID.SaveToFileEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Save reference to device
        /// </summary>
        /// <param name="snapshotId">ID of the snapshot containing the reference setup</param>
        /// <param name="sourceWaveformId">ID of the waveform to use as reference</param>
        /// <param name="referenceWaveformIDs">The target waveform ids to save the reference value to.</param>
        public void SaveReferenceToDevice(long snapshotId, SelmetraWaveformID sourceWaveformId, SelmetraWaveformID[] referenceWaveformIDs)
        {
            // A null array throws on Length before the assertion runs. An empty one fails the
            // assertion, so nothing is read from storage or sent.
            Assert.IsPositive(referenceWaveformIDs.Length, "No destination waveforms specified");
            // The waveform and the setup are both read from the same stored snapshot.
            var fromSelmetraWaveform = DataStorage.GetSelmetraWaveform(snapshotId, sourceWaveformId);
            var fromSelmetraSetup = DataStorage.GetSelmetraSetup(snapshotId);

            _setupNr = 0; // erase the setup nr; the reference is saved based on the currently selected setup.
            ParameterEventArgs eventArgs = new ParameterEventArgs(referenceWaveformIDs, fromSelmetraWaveform, _setupNr, fromSelmetraSetup);

            // The menu is disabled only after both storage reads, so a read that throws leaves it
            // enabled.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ControlCenter.EventControl.TriggerEvent(EventID.UploadReferenceWaveformEvent.ToString(), SubsystemID, eventArgs);
        }

        /// <summary>
        /// Save a setup to the device.
        /// </summary>
        /// <param name="snapshotId">ID of the snapshot containing the setup to save.</param>
        /// <param name="setupNr">The setup number of the device to use for saving.</param>
        public void SaveSetupToDevice(long snapshotId, int setupNr)
        {
            var fromSelmetraSetup = DataStorage.GetSelmetraSetup(snapshotId);
            // Without a stored setup for this snapshot, nothing is uploaded and the menu stays
            // enabled. A message is reported instead.
            if (fromSelmetraSetup != null)
            {
                ParameterEventArgs eventArgs = new ParameterEventArgs(setupNr, fromSelmetraSetup);
                ViewModelLocator.MenuStatic.MenuEnabled = false;
                ControlCenter.EventControl.TriggerEvent(EventID.UploadSetupEvent.ToString(), SubsystemID, eventArgs);
            }
            else
            {
                ControlCenter.MessageControl.ReportMessage(SubsystemID, MessageID.SetupUploadWithoutDownloadMessage.ToString(), true);
            }
        }

        /// <summary>
        /// This function locates a DemoFile to populate HomePage
        /// </summary>
        /// <param name="demo">demoType</param>
        private void DownloadDemoFile(DemoType demo)
        {
            // The demo path is built from the process's current directory, not the executable's
            // folder, so it follows the working directory. Example: with a current directory of
            // D:\Tool, the replay file is D:\Tool\Demo\SnapshotReplayDemo.torrafen.
            var workingDir = GetCurrentDirectory();
            // The active demo file is the default, so DemoType.Active and DemoType.All both open
            // it.
            var fileName = workingDir + "\\Demo\\SnapshotActiveDemo2017.torrafen";
            if (demo == DemoType.Replay)
            {
                fileName = workingDir + "\\Demo\\SnapshotReplayDemo.torrafen";
            }

            if (demo == DemoType.Stored)
            {
                fileName = workingDir + "\\Demo\\SnapshotTrendDemo.torrafen";
            }

            // A missing demo file is skipped silently: no event is sent and the caller is not
            // told.
            if (System.IO.File.Exists(fileName))
            {
                List<string> fileList = new List<string>()
                {
                    fileName,
                };
                // Routed through OpenFromFile, so the demo file opens the same way as a file the
                // user picked.
                OpenFromFile(fileList);
            }
        }

        /// <summary>
        /// Enumeration for different DemoType
        /// </summary>
        private enum DemoType
        {
            /// <summary>
            /// All Demo Type.
            /// </summary>
            All = 0,

            /// <summary>
            /// Active Demo Type.
            /// </summary>
            Active = 1,

            /// <summary>
            /// Replay Demo Type.
            /// </summary>
            Replay = 2,

            /// <summary>
            /// Stored (Trend) Demo Type.
            /// </summary>
            Stored = 3,
        }
    }
}
