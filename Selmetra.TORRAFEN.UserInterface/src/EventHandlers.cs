/*
 * Turns events from the device, database, transfer and logging subsystems into updates of the
 * shared view models reached through ViewModelLocator, and into message boxes or application exit
 * through the control center's MessageControl. The constructor keeps the component container,
 * control center and subsystem container, and registers with the messenger for port and device
 * disconnect messages. Those messages lead into the same teardown as OnDeviceDisconnected, but
 * only when they name the port or device that is currently connected. Many handlers check the
 * shape of ParameterEventArgs, cast the payload and pass it to one view model; several also
 * re-enable the menu once an operation ends. The messageCount field is shared by the connect,
 * disconnect and no-device handlers, which together step through the not-detected dialogs.
 */
using System;
using Selmetra.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.UserInterface.Interfaces;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Ioc;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.DeviceManagement;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.Tracking;
using Application = System.Windows.Application;
using Visibility = System.Windows.Visibility;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.BuildingBlocks.Report;

namespace Selmetra.TORRAFEN.UserInterface
{
    /// <summary>
    /// Handler methods take a sender and ParameterEventArgs, except OnDownloadFailed, which takes a
    /// DownloadFailedMsg, and the two private messenger callbacks.
    /// </summary>
    public class EventHandlers
    {
        #region ---Properties---

        /// <summary>
        /// The setter is private, so the container passed to the constructor stays fixed for the
        /// life of the instance.
        /// </summary>
        public UI_IComponentContainer ComponentContainer { get; private set; }

        #endregion

        #region ---Variables---

        /// <summary>
        /// The logger is created with this class as its context, so log entries written here carry
        /// that source.
        /// </summary>
        private readonly ILogger log = Log.ForContext<EventHandlers>();

        /// <summary>
        /// Used for message boxes, the application exit and the plugin device map that
        /// OnDeviceConnected consults.
        /// </summary>
        private readonly IControlCenter controlCenter;
        /// <summary>
        /// Only read in the T190 branch of OnDeviceConnected, which looks up the device management
        /// subsystem by name.
        /// </summary>
        private readonly ISubsystemContainer subsystemContainer;
        /// <summary>
        /// Counts not-detected attempts while no dialog mode suppresses them; OnDeviceConnected and
        /// OnDeviceDisconnected set it back to 0, so the hint dialogs start again after any connect
        /// or disconnect.
        /// </summary>
        private int messageCount;

        #endregion

        #region ---Initialization---

        public EventHandlers(UI_IComponentContainer componentContainer, TORRAFEN_IControlCenter controlCenter, ISubsystemContainer subsystemContainer)
        {
            // The subsystem container is stored without a matching check.
            Assert.NotNull(componentContainer, "ComponentContainer not specified");
            Assert.NotNull(controlCenter, "ControlCenter not specified");

            this.ComponentContainer = componentContainer;
            this.controlCenter = controlCenter;
            this.subsystemContainer = subsystemContainer;

            // WeakReferenceMessenger holds the recipient weakly, so these registrations do not
            // keep this instance alive; the toolkit passes the recipient, this object, as the
            // first handler argument, so the sender the callbacks forward is this instance rather
            // than the message's origin.
            WeakReferenceMessenger.Default.Register<PortDisconnectedMsg>(this, OnPortDisconnectedMsg);
            WeakReferenceMessenger.Default.Register<DeviceDisconnectedMsg>(this, OnDeviceDisconnectedMsg);
        }

        #endregion

        #region ---EventHandling---

        /// <summary>
        /// The argument must be null; the flag set here is all that changes.
        /// </summary>
        public void OnDatabaseAvailable(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");
            ViewModelLocator.DatabaseAvailable = true;
        }

        public void OnDatabaseConnectionFailed(object sender, ParameterEventArgs eventArgs)
        {
            // Same null-argument rule as the other parameterless handlers.
            Assert.IsNull(eventArgs, "Event arguments not expected");

            // Show MessageBox

            controlCenter.MessageControl.HandleMessage(
                "UserInterfaceSubsystem",
                MessageID.MB_DatabaseConnectionFailed.ToString(),
                MessageButtons.None,
                MessageIcon.Error,
                true);

            // Close application
            controlCenter.MessageControl.ApplicationExit(
                "UserInterfaceSubsystem",
                true);
        }

        /// <summary>
        /// Expects parameter 0 to be a DetectedDeviceInfo, and optionally parameter 1 to be an
        /// IPort and parameter 2 an ISelmetraDevice. Menu flags and tracking are updated on the
        /// calling thread, and the device-specific view model setup runs inside Dispatcher.Invoke.
        /// </summary>
        public void OnDeviceConnected(object sender, ParameterEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // The two throws below are the only ways out of this check; after it, deviceInfo is
            // non-null.
            DetectedDeviceInfo deviceInfo;

            // An empty parameter list and a parameter 0 of the wrong type both end in the same
            // ArgumentException.
            if (args.Parameters.Length > 0)
            {
                var fst = args.Parameters.GetObject(0);
                deviceInfo = fst as DetectedDeviceInfo;
                if (deviceInfo == null)
                {
                    throw new ArgumentException("DetectedDeviceInfo expected", nameof(args));
                }
            }
            else
            {
                throw new ArgumentException("DetectedDeviceInfo expected", nameof(args));
            }

            // When parameter 1 is missing or is not an IPort, ConnectedPort keeps whatever value
            // it already had, unlike ConnectedDevice below, which is cleared.
            if (args.Parameters.Length > 1)
            {
                if (args.Parameters.GetObject(1) is IPort connectedPort)
                {
                    ViewModelLocator.ConnectedPort = connectedPort;
                }
            }

            // For example, with two parameters the length test fails and ConnectedDevice becomes
            // null even if a device was set before.
            if (args.Parameters.Length > 2 && args.Parameters.GetObject(2) is ISelmetraDevice selmetraDevice)
            {
                ViewModelLocator.ConnectedDevice = selmetraDevice;
            }
            else
            {
                ViewModelLocator.ConnectedDevice = null;
            }

            #region Tracking
            // The tracking call is made before the dispatcher block, so it happens even when no
            // dispatcher is available and the UI setup is skipped.
            SimpleIoc.Default.GetInstance<ITrackingEventConsumer>()
                .OnInstrumentConnected(deviceInfo.Id.ModelNumber, deviceInfo.Id.SoftwareVersion, deviceInfo.DeviceIdLegacy.GetConnectionType());
            #endregion

            // Leaves the connect-in-progress state: the menu is usable again and the connect
            // indicator is off.
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.ConnectRunning = false;

            // Without a dispatcher the whole view model setup below is skipped; the ConnectedPort
            // and ConnectedDevice values and the menu flags set above stay as they are.
            if (Application.Current.Dispatcher != null)
            {
                // Invoke runs the lambda on the UI thread and waits for it, so these view model
                // properties are set where the bound controls live.
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        ViewModelLocator.MenuStatic.DeviceInfo = deviceInfo;

                        var model = deviceInfo.Id.Model;
                        log.Information("device detected " + model);

                        // The menu and the main view are told about the device before the
                        // capability flags and the device-type branches run.
                        ViewModelLocator.MenuStatic.SetDeviceDetected(deviceInfo);
                        ViewModelLocator.MainStatic.OnDeviceDetected(deviceInfo);

                        // determine if device supports reports and legacy operating mode
                        ViewModelLocator.MenuStatic.InstrumentCanDownloadSaved = true;
                        // Recordings download starts off disabled here; these lines leave it
                        // false.
                        ViewModelLocator.MenuStatic.InstrumentCanDownloadRecordings = false; // determined later
                        // Only the T190 branch below can switch the Yorktown report download on.
                        ViewModelLocator.MenuStatic.InstrumentCanDownloadYorktownReport = false; // determined later
                        ViewModelLocator.MenuStatic.InstrumentCanSaveReference = true;
                        ViewModelLocator.MenuStatic.InstrumentCanUseRemoteControl = true;
                        // Saved data, reference saving, remote control and replay start enabled
                        // for every supported device.
                        ViewModelLocator.MenuStatic.InstrumentCanDownloadReplay = true;

                        // set default search filter value
                        ViewModelLocator
                            .DialogStatic
                            .SelectSnapshot = "StoredSnapshotList";

                        // Image sources and key location are cleared first, so a device that does
                        // not set them does not show images left over from the previous device.
                        ViewModelLocator.MainStatic.DeviceImageSource = string.Empty;
                        ViewModelLocator.RemoteControlStatic.DeviceImageSource = string.Empty;
                        ViewModelLocator.RemoteControlStatic.DeviceKeyLocation = null;

                        // Plugins keyed by model number take precedence; the T190 check below is
                        // reached only when no plugin is registered for this model number.
                        if (controlCenter.PluginControl.DevicesMap.TryGetValue(deviceInfo.Id.ModelNumber, out var devicePlugin))
                        {
                            // The plugin is activated with the model name before it receives the
                            // dialog view model's name.
                            devicePlugin.ActivateDevice(model);

                            ViewModelLocator.DialogStatic.DeviceTypeStr = model;
                            // The plugin path always uses the Model device type, whatever the
                            // connected model is.
                            ViewModelLocator.DialogStatic.DeviceType = Selmetra.TORRAFEN.Common.DeviceTypeHashLegacy.Model;

                            // Only the dialog view model's name is handed over; the plugin
                            // resolves it itself.
                            devicePlugin.InjectViewModel(nameof(ViewModelLocator.DialogStatic));

                            //these values are only used by T190 and Model instruments - not by conventional
                            ViewModelLocator.HomePageStatic.DeviceType = Selmetra.TORRAFEN.Common.DeviceTypeHashLegacy.Model;
                            // The plugin path leaves DeviceImageSource empty and DeviceKeyLocation
                            // null, as set above.
                            ViewModelLocator.RemoteControlStatic.DeviceType = Selmetra.TORRAFEN.Common.DeviceTypeHashLegacy.Model;
                        }
                        else if (deviceInfo.Id.IsT190(out T190Spec t190Spec))
                        {
                            // IsT190 fills t190Spec, which supplies the channel count, flavor,
                            // series, device type and image sources used below.
                            log.Information($"{model}: {t190Spec.Channels} channels, {t190Spec.Flavor} flavor, {t190Spec.Series}");

                            // The direct cast requires the subsystem registered under this name to
                            // be a DM_Control.
                            var dmControl = (DM_Control)subsystemContainer.GetSubsystemInterface("DeviceManagementSubsystem");
                            
                            // Device management is told which legacy id is now active before the
                            // view models switch device type.
                            dmControl.ActiveDeviceId = deviceInfo.DeviceIdLegacy;

                            // All three view models receive the same device type from the spec.
                            ViewModelLocator.DialogStatic.DeviceType = t190Spec.DeviceType;
                            ViewModelLocator.HomePageStatic.DeviceType = t190Spec.DeviceType;
                            ViewModelLocator.RemoteControlStatic.DeviceType = t190Spec.DeviceType;

                            // The main view gets the small image and the remote control view the
                            // big one.
                            ViewModelLocator.MainStatic.DeviceImageSource = t190Spec.SmallImageSource;
                            ViewModelLocator.RemoteControlStatic.DeviceImageSource = t190Spec.BigImageSource;

                            // determine if starOs version
                            ViewModelLocator.MenuStatic.InstrumentCanDownloadYorktownReport = t190Spec.Flavor == T190Flavor.Digital;

                            // The key location stays null, as already set before the branch.
                            ViewModelLocator.RemoteControlStatic.DeviceKeyLocation = null; // T190 DOES have the keys in the lower half of the screen for 8XT's, but we don't need them

                            // The remote screen is reset with a flag that is true only for Series3
                            // devices.
                            ViewModelLocator.RemoteControlStatic.ResetScopeMeterScreen(t190Spec.Series == T190Series.Series3);
                        }
                        else
                        {
                            //throw an error because we can't handle the device
                            throw new ArgumentException("unexpected device type " + deviceInfo.Id.Model);
                        }

                        //just in case
                        ViewModelLocator.UserInterfaceControl.SimulateData = false;
                        // A successful connect restarts the not-detected dialog sequence; when the
                        // else branch throws, this reset and the SimulateData line above are not
                        // reached.
                        messageCount = 0;
                    });
            }
        }

        /// <summary>
        /// Also called by the two messenger callbacks with null arguments, which satisfies the null
        /// assertion.
        /// </summary>
        public void OnDeviceDisconnected(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");

            // Clears the connection state and restores the menu to its idle state; unlike
            // OnNoDeviceDetected it shows no dialog.
            ViewModelLocator.RemoteControlStatic.DeviceType = DeviceTypeHashLegacy.NoDevice;
            ViewModelLocator.ConnectedDevice = null;
            ViewModelLocator.ConnectedPort = null;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.ConnectRunning = false;
            // Capabilities are reset before Disconnect is called on the menu view model.
            ViewModelLocator.MenuStatic.ResetCapabilites();
            // Restarts the not-detected dialog sequence for the next connection attempt.
            messageCount = 0;

            ViewModelLocator.MenuStatic.Disconnect();
        }

        /// <summary>
        /// The comparison uses == on the stored device, so a message about any device other than
        /// the connected one is ignored.
        /// </summary>
        private void OnDeviceDisconnectedMsg(object sender, DeviceDisconnectedMsg msg)
        {
            // When no device is connected, ConnectedDevice is null and only a message carrying a
            // null device would match.
            if (ViewModelLocator.ConnectedDevice == msg.Device)
            {
                OnDeviceDisconnected(sender, null);
            }            
        }

        /// <summary>
        /// Same pattern as the device callback, keyed on the stored port.
        /// </summary>
        private void OnPortDisconnectedMsg(object sender, PortDisconnectedMsg msg)
        {
            // A port message can still match after a device message if ConnectedPort was not
            // cleared, but OnDeviceDisconnected clears both, so a second teardown needs the port
            // to have been set again.
            if (ViewModelLocator.ConnectedPort == msg.Port)
            {
                OnDeviceDisconnected(sender, null);
            }
        }
        /// <summary>
        /// Unlike OnDeviceDisconnected, this handler does not reset messageCount, so repeated
        /// failed attempts step through the dialogs below.
        /// </summary>
        public void OnNoDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");

            // Connection state is cleared first, whether or not a dialog follows.
            ViewModelLocator.MenuStatic.ConnectRunning = false;
            ViewModelLocator.MenuStatic.SetDeviceDetected(null);
            ViewModelLocator.MenuStatic.ResetCapabilites(); // ensure indicator is reset when no instrument is connected
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MainStatic.OnNoDeviceDetected();
            ViewModelLocator.RemoteControlStatic.DeviceType = DeviceTypeHashLegacy.NoDevice;
            ViewModelLocator.ConnectedDevice = null;
            ViewModelLocator.ConnectedPort = null;

            // With SilentConnect set, no dialog is shown and messageCount is not incremented.
            if (!ViewModelLocator.SilentConnect)
            {
                // Demo mode shows the simulator dialog on every attempt and also leaves the count
                // untouched.
                if (ViewModelLocator.UserInterfaceControl.DemoMode)
                {
                    // demo mode, show message box
                    ViewModelLocator.DialogStatic.ShowDialogView(DialogID.MessageBoxDeviceNotDetectedSwitchSimulator);
                }
                else
                {
                    // The count rises on each failed attempt that reaches this branch.
                    ++messageCount;
                    // Example: the first failure gives 1 and the turned-on hint, the second gives
                    // 2 and the USB cable hint, and a third gives 3 and matches no case, so
                    // nothing is shown until a connect or disconnect resets the count.
                    switch (messageCount)
                    {
                        case 1:
                            // show message box with check device connected info
                            ViewModelLocator.DialogStatic.ShowDialogView(DialogID.MessageBoxDeviceNotDetectedData, "MakeSureYourDeviceIsTurnedOn", true);
                            break;
                        case 2:
                            ViewModelLocator.DialogStatic.ShowDialogView(DialogID.MessageBoxDeviceNotDetectedData, "TryReconnectingYourUSBCable", true);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the device ready and re-enables the menu, then has the home page recheck its main
        /// menu buttons.
        /// </summary>
        public void OnDownloadReady(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");

            // DeviceReady and MenuEnabled are both set back to true at the end of each download
            // and upload outcome handled below.
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.HomePageStatic.CheckMainMenuButtons();
        }

        /// <summary>
        /// Restores the same two menu flags as OnDownloadReady without checking the arguments or
        /// rechecking the buttons.
        /// </summary>
        public void OnReportDownloaded(object sender, ParameterEventArgs eventArgs)
        {
            log.Debug("EventHandler::OnReportFilesDownloadReady - start");

            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;

            log.Debug("EventHandler::OnReportFilesDownloadReady - end");
        }

        /// <summary>
        /// Restores the menu before reporting, so the menu is usable again while the message is on
        /// screen.
        /// </summary>
        public void OnDownloadFailed(object sender, DownloadFailedMsg msg )
        {
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;

            controlCenter.MessageControl.ReportMessage(
                 "UserInterfaceSubsystem",
                 MessageID.MB_DownloadFailed.ToString(),
                 true);

        }

        /// <summary>
        /// Shows a warning dialog; the arguments are not read.
        /// </summary>
        public void OnVeryLongWaveformAlert(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.DialogStatic.ShowDialogView(DialogID.MessageBoxCopyLongWaveformWarning, "CopyLongWaveformWarning", true);
        }

        /// <summary>
        /// Opens the dialog that asks about deleting unsaved snapshots before the application
        /// closes.
        /// </summary>
        public void DatabaseUpdateBeforeExit(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.DialogStatic.ShowDeleteUnsavedSnapshotsBeforeExit();
        }

        /// <summary>
        /// Closes that dialog first, then exits.
        /// </summary>
        public void DatabaseUpdateBeforeExitDone(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.DialogStatic.DeleteUnsavedSnapshotsBeforeExitDone();

            controlCenter.MessageControl.ApplicationExit(nameof(DatabaseUpdateBeforeExitDone), false); //force exit without ping new Exit Event (loop)
        }

        /// <summary>
        /// Ends database maintenance in the view model locator once vacuuming is done.
        /// </summary>
        public void DatabaseVaccumDone(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.StopDatabaseMaintanance();
        }

        /// <summary>
        /// Restores the menu flags before the upload-ready message is reported.
        /// </summary>
        public void OnUploadReady(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            // show upload ready message box

            controlCenter.MessageControl.ReportMessage(
                 "UserInterfaceSubsystem",
                 MessageID.MB_UploadReady.ToString(),
                 true);
        }


        /// <summary>
        /// Same order as the ready case: flags first, then the failure message.
        /// </summary>
        public void OnUploadFailed(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;

            // show upload failed message box
            controlCenter.MessageControl.ReportMessage(
                 "UserInterfaceSubsystem",
                 MessageID.MB_UploadFailed.ToString(),
                 true);
        }

        /// <summary>
        /// A cancel only restores the menu flags; it shows no message and does not check the
        /// arguments.
        /// </summary>
        public void OnUploadCanceled(object sender, ParameterEventArgs eventArgs)
        {
            
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
        }

        /// <summary>
        /// Only MenuEnabled is restored here; DeviceReady is not touched.
        /// </summary>
        public void OnKeyPressedFailed(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.MenuEnabled = true;
            // show key pressed failed message box
            controlCenter.MessageControl.ReportMessage(
                 "UserInterfaceSubsystem",
                 MessageID.MB_KeyPressedFailed.ToString(),
                 true);
        }

        /// <summary>
        /// Parameter 0 is cast straight to Progress, so any other type fails with an
        /// InvalidCastException.
        /// </summary>
        public void OnProgress(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            var progress = (Progress)eventArgs.Parameters.GetObject(0);
            // Maximum is set before Value.
            ViewModelLocator.MainStatic.ProgressBarMaximum = progress.Max;
            ViewModelLocator.MainStatic.ProgressBarValue = progress.Actual;
            // Hidden keeps the bar's layout space in WPF, whereas Collapsed would remove it.
            ViewModelLocator.MainStatic.ProgressBarVisibility = progress.Show ? Visibility.Visible : Visibility.Hidden;

            // Example: Show true and Cancel false show the bar without the cancel button; Show
            // false hides both, whatever Cancel holds.
            if (progress.Show)
            {
                ViewModelLocator.MainStatic.ProgressBarCancelButtonVisibility = progress.Cancel ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                ViewModelLocator.MainStatic.ProgressBarCancelButtonVisibility = Visibility.Hidden;
            }
        }

        #endregion

        #region ---Download Request---

        /// <summary>
        /// Opens the dialog for choosing a recording range.
        /// </summary>
        public void OnShowRecordingRangeList(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            // Only counts of 1 and 3 pass this check; a count of 2 is rejected.
            Assert.IsTrue(eventArgs.Parameters.Length == 1 || eventArgs.Parameters.Length == 3, "Event parameters out of range");

            // Parameter 0 must be a List<string>. When present, parameters 1 and 2 are read as the
            // start and end ids passed on to the dialog; otherwise both are 0.
            var rangeList = (List<string>)eventArgs.Parameters.GetObject(0);

            // GetInt reads parameters 1 and 2 as ints; for example, parameters (list, 5, 12) give
            // a start of 5 and an end of 12.
            int fIdStart = eventArgs.Parameters.Length == 3 ? eventArgs.Parameters.GetInt(1) : 0;
            int fIdEnd = eventArgs.Parameters.Length == 3 ? eventArgs.Parameters.GetInt(2) : 0;

            ViewModelLocator.DialogStatic.ShowRecordingRangeList(rangeList, fIdStart, fIdEnd);
        }

        // Called after user has selected a range for Recordings
        // This is to Download QR Reports that contain Recordings, not necessarily the {QR, xml} 'Recordings' type
        public void OnShowRecordingsList(object sender, ParameterEventArgs eventArgs)
        {
            // Same argument checks as the range handler, but exactly one parameter is allowed.
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            // The file list is passed to the dialog unchanged.
            var fileList = (List<string>)eventArgs.Parameters.GetObject(0);

            ViewModelLocator.DialogStatic.ShowRecordingList(fileList);
        }

        /// <summary>
        /// Expects a single QrReport array and shows it in the reports list dialog.
        /// </summary>
        public void OnReportListDownloaded(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event wrong parameters count");
            var qrReports = (QrReport[])eventArgs.Parameters.GetObject(0);
            ViewModelLocator.DialogStatic.ShowReportsList(qrReports);
        }

        /// <summary>
        /// Passes one SelmetraMeasurementInfo to the data log view model.
        /// </summary>
        public void OnUpdateMeasurementInfo(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            var measurementInfo = (SelmetraMeasurementInfo)eventArgs.Parameters.GetObject(0);
            ViewModelLocator.DataLogStatic.UpdateMeasurementInfo(measurementInfo);
        }

        /// <summary>
        /// Requires exactly one parameter.
        /// </summary>
        public void OnUpdateInstrumentModeInfo(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");
        }

        /// <summary>
        /// Used and available memory both arrive as SelmetraSetupStoreInfo; this one goes to
        /// UpdateUsedMemoryInfo.
        /// </summary>
        public void OnUpdateUsedMemoryInfo(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            SelmetraSetupStoreInfo usedMemoryInfo = (SelmetraSetupStoreInfo)eventArgs.Parameters.GetObject(0);

            ViewModelLocator.DialogStatic.UpdateUsedMemoryInfo(usedMemoryInfo);
        }

        /// <summary>
        /// Passes one SelmetraChannelInfo to the dialog view model.
        /// </summary>
        public void OnUpdateChannelInfo(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            SelmetraChannelInfo channelInfo = (SelmetraChannelInfo)eventArgs.Parameters.GetObject(0);

            ViewModelLocator.DialogStatic.UpdateChannelInfo(channelInfo);
        }

        /// <summary>
        /// Same payload type as the used-memory handler, routed to UpdateAvailableMemoryInfo
        /// instead.
        /// </summary>
        public void OnUpdateAvailableMemoryInfo(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            SelmetraSetupStoreInfo availableMemoryInfo = (SelmetraSetupStoreInfo)eventArgs.Parameters.GetObject(0);

            ViewModelLocator.DialogStatic.UpdateAvailableMemoryInfo(availableMemoryInfo);
        }

        /// <summary>
        /// Starts data logging for the snapshot passed in.
        /// </summary>
        public void OnUpdateDataLoggingInfo(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            var parentSnapshot = (Snapshot)eventArgs.Parameters.GetObject(0);
            Assert.NotNull(parentSnapshot, "ParentSnapshot not available");

            // Waveforms are created and the snapshot is added to the home page list before logging
            // starts.
            ViewModelLocator.DataLogStatic.CreateWaveforms(parentSnapshot);
            ViewModelLocator.HomePageStatic.Snapshots.AddSnapshot(parentSnapshot);
            // The menu stays disabled during logging; OnPrepareLoggingFailed is one handler here
            // that sets it back to true.
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ViewModelLocator.DataLogStatic.StartDataLogging();
        }

        /// <summary>
        /// Undoes the menu lock set when logging was prepared and cancels logging in the data log
        /// view model.
        /// </summary>
        public void OnPrepareLoggingFailed(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.DataLogStatic.CancelLogging();
        }

        /// <summary>
        /// Unlike the data logging path, this one neither creates waveforms nor disables the menu.
        /// </summary>
        public void OnUpdateWaveformLoggingInfo(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            var parentSnapshot = (Snapshot)eventArgs.Parameters.GetObject(0);
            Assert.NotNull(parentSnapshot, "ParentSnapshot not available");

            ViewModelLocator.HomePageStatic.Snapshots.AddSnapshot(parentSnapshot);
            ViewModelLocator.DataLogStatic.StartWaveformLogging();
        }

        /// <summary>
        /// After opening from a file, the menu and the open command are re-enabled, and the
        /// snapshot list is refreshed and refiltered so the new data appears.
        /// </summary>
        public void OnOpenFromFileReady(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.OpenFromFileEnabled = true;
            ViewModelLocator.HomePageStatic.Snapshots.Refresh();
            ViewModelLocator.HomePageStatic.UpdateNewFilter();
            ViewModelLocator.MenuStatic.CheckMainMenuButtons();
        }

        /// <summary>
        /// Refreshes and refilters the snapshot list after saving to the database, like the
        /// open-from-file path.
        /// </summary>
        public void OnSaveToDatabaseReady(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.SaveEnabled = true;
            ViewModelLocator.HomePageStatic.Snapshots.Refresh();
            ViewModelLocator.HomePageStatic.UpdateNewFilter();
        }

        /// <summary>
        /// Saving to a file only restores the menu and save command; the snapshot list is not
        /// refreshed.
        /// </summary>
        public void OnSaveToFileReady(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.SaveEnabled = true;
        }

        /// <summary>
        /// Does nothing unless the menu reports LoggingReady.
        /// </summary>
        public void OnShowUnsavedSnapshots(object sender, ParameterEventArgs eventArgs)
        {
            Assert.IsNull(eventArgs, "Event arguments not expected");

            // Execute show unsaved, request when problems during start up
            if (ViewModelLocator.MenuStatic.LoggingReady)
            {
                // The home page is shown first, then limited to unsaved snapshots.
                ViewModelLocator.ShowHomePage();
                ViewModelLocator.HomePageStatic.ShowUnsavedOnly = true;
            }
        }

        /// <summary>
        /// Expects one SelmetraScreen and passes its image to the remote control view.
        /// </summary>
        public void OnUpdateRemoteScreen(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            var screen = (SelmetraScreen)eventArgs.Parameters.GetObject(0);
            // A null payload returns before any update.
            if (screen == null)
            {
                return;     //this is a DMM-only instrument - no image allowed
            }
            Assert.NotNull(screen, "SelmetraScreen not available");

            // Only the Image property of the screen reaches the remote control view model.
            ViewModelLocator.RemoteControlStatic.UpdateRemoteScreen(screen.Image);
        }

        /// <summary>
        /// Passes one value map of reading ids to doubles to the data log view model.
        /// </summary>
        public void OnUpdateDataLogging(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            // The map is cast and passed on as is.
            IValueMap<SelmetraReadingID, double> valueMap = (IValueMap<SelmetraReadingID, double>)eventArgs.Parameters.GetObject(0);
            Assert.NotNull(valueMap, "ValueMap not available");

            ViewModelLocator.DataLogStatic.SetDataValues(valueMap);
        }

        /// <summary>
        /// Applies one waveform snapshot to the data log view model on the UI thread.
        /// </summary>
        public void OnUpdateWaveformLogging(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            var waveformSnapshot = (Snapshot)eventArgs.Parameters.GetObject(0);
            Assert.NotNull(waveformSnapshot, "Snapshot not available");

            // Without a dispatcher the snapshot is dropped and nothing is updated.
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        // An exception from SetWaveform is caught here and passed to HandleError,
                        // so it does not reach the thread that raised the event.
                        try
                        {
                            ViewModelLocator.DataLogStatic.SetWaveform(waveformSnapshot);
                        }
                        catch (Exception e)
                        {
                            ViewModelLocator.UserInterfaceControl.HandleError("Unable to set waveform, an exception was caught", e);
                        }
                    });
            }
        }

        #endregion
    }
}
