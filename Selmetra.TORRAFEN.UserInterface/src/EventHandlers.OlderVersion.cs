/*
 * Turns subsystem events about the database, device connection, transfers, logging and the remote
 * screen into updates of the shared view models reached through ViewModelLocator, plus user
 * messages sent through the control center's MessageControl. Every handler has the (sender,
 * ParameterEventArgs) shape. Handlers that expect no payload assert that eventArgs is null.
 * Handlers with a payload assert a parameter array of fixed length and cast its elements to the
 * types they expect. The one mutable instance field, messageCount, is shared by the connection
 * handlers: connect and disconnect reset it, and a no-device result raises it to decide which
 * message to show. Only OnDeviceConnected moves work onto the WPF dispatcher; the other handlers
 * update view models on whatever thread raises the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;
using Selmetra.TORRAFEN.UserInterface.Interfaces;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using DBAssert = Selmetra.TORRAFEN.BuildingBlocks.Assertion.Assert;

namespace Selmetra.TORRAFEN.UserInterface
{
    /// <summary>
    /// The handlers hold no view model references of their own. Every view model is reached through
    /// static members of ViewModelLocator, so each instance of this class changes the same shared
    /// state.
    /// </summary>
    public class EventHandlers
    {
        #region Constructor

        /// <summary>
        /// Both dependencies are checked with DBAssert before being stored. Every handler that
        /// shows a message or exits the application goes through the stored controlCenter.
        /// </summary>
        public EventHandlers(UI_IComponentContainer componentContainer, TORRAFEN_IControlCenter controlCenter)
        {
            DBAssert.NotNull(componentContainer, "ComponentContainer not specified");
            DBAssert.NotNull(controlCenter, "ControlCenter not specified");

            this.componentContainer = componentContainer;
            this.controlCenter = controlCenter;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Takes no payload and only raises the static DatabaseAvailable flag.
        /// </summary>
        public void OnDatabaseAvailable(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.DatabaseAvailable = true;
        }

        /// <summary>
        /// The error alert with an OK button is issued first, and only then is ApplicationExit
        /// requested. A failed database connection therefore ends the application rather than
        /// leaving it running without one.
        /// </summary>
        public void OnDatabaseConnectionFailed(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");
                        
            controlCenter.MessageControl.HandleMessage("UserInterfaceSubsystem",
                MessageID.MSG_DatabaseConnectionFailedAlert.ToString(), MessageButtons.FVMB_OK, MessageIcon.FVMI_Error, true);

            controlCenter.MessageControl.ApplicationExit("UserInterfaceSubsystem", true);
        }

        /// <summary>
        /// Expects exactly one parameter: a Dictionary&lt;string, string&gt; whose first key is the
        /// device type text. The type is classified in a fixed order: plugin map first, then a
        /// trailing "2", then a trailing "4" or "MDA" anywhere, and otherwise a 2-channel default.
        /// </summary>
        public void OnDeviceConnected(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            // These two menu flags are set before the dispatcher call, on the thread that raised
            // the event. Everything after them runs on the UI thread.
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.ConnectRunning = false;

            // Dispatcher.Invoke is synchronous, so the handler returns only after the block below
            // has finished on the UI thread. This needs Application.Current to be non-null.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
             {
                // First() picks one dictionary entry; an empty dictionary makes it throw
                // InvalidOperationException. Only the key is used here, and the value of that
                // entry is ignored.
                string deviceType = ((Dictionary<string, string>)((Object[])eventArgs.Parameters)[0]).First().Key;
                // The brand prefix is removed in both spellings because Replace is case-sensitive.
                // "SELMETRA X" and "Selmetra X" both become "X", which is the key looked up in
                // DevicesMap. Any other casing stays in the key.
                string sanitizedDeviceType = deviceType.Replace("SELMETRA", string.Empty).Trim();
                sanitizedDeviceType = sanitizedDeviceType.Replace("Selmetra", string.Empty).Trim();
                // Logs the unsanitized text, so the brand prefix still shows in the log even
                // though it was stripped for the lookup.
                log.Info("device detected " + deviceType);
                ViewModelLocator.MenuStatic.DeviceDetected = true;
                ViewModelLocator.MainStatic.DeviceDetecting = false;
                ViewModelLocator.MainStatic.DeviceDetected = true;
                ViewModelLocator.MainStatic.DeviceDisconnected = false;
                ViewModelLocator.MainStatic.NoDeviceDetected = false;
                // Detection flags are set to the connected state and the capability flags are
                // given defaults before the branch below. The only branch that changes a
                // capability is the MDA one, through InstrumentCanDownloadYorktownReport.
                ViewModelLocator.ConnectedDevice = null;
                ViewModelLocator.MenuStatic.InstrumentCanDownloadSaved = true;
                ViewModelLocator.MenuStatic.InstrumentCanDownloadRecordings = false;
                ViewModelLocator.MenuStatic.InstrumentCanDownloadYorktownReport = false;
                ViewModelLocator.MenuStatic.InstrumentCanSaveReference = true;
                ViewModelLocator.MenuStatic.InstrumentCanUseRemoteControl = true;
                ViewModelLocator.MenuStatic.InstrumentCanDownloadReplay = true;
                ViewModelLocator.DialogStatic.SelectSnapshot = "StoredSnapshotList";
                // Both image sources are cleared here. The plugin branch sets no image, so a
                // plugin device leaves them empty; the built-in branches assign them again.
                ViewModelLocator.MainStatic.DeviceImageSource = "";
                ViewModelLocator.RemoteControlStatic.DeviceImageSource = "";
                ViewModelLocator.RemoteControlStatic.DeviceKeyLocation = null;

                IPlugin plugin;
                // The map is searched with the sanitized key, but ActivateDevice and DeviceTypeStr
                // receive the original text. For example, "SELMETRA ABC" is looked up as "ABC" and
                // activated as "SELMETRA ABC".
                if (controlCenter.PluginControl.DevicesMap.TryGetValue(sanitizedDeviceType, out plugin))
                {
                    plugin.ActivateDevice(deviceType);
                    ViewModelLocator.DialogStatic.DeviceTypeStr = deviceType;
                    ViewModelLocator.DialogStatic.DeviceType = DeviceType.DT_GenericInstrumentFlukeplugin;
                    // Both dialog device fields are assigned before the view model name
                    // "DialogStatic" is passed to the plugin. The home page and remote control get
                    // the same plugin device type afterwards.
                    plugin.InjectViewModel("DialogStatic");
                    ViewModelLocator.HomePageStatic.DeviceType = DeviceType.DT_GenericInstrumentFlukeplugin;
                    ViewModelLocator.RemoteControlStatic.DeviceType = DeviceType.DT_GenericInstrumentFlukeplugin;
                }
                else if (deviceType.EndsWith("2"))
                {
                    log.Info(deviceType + ": 2 channels");
                    ViewModelLocator.DialogStatic.DeviceType = DeviceType.DT_SELMETRA190_2x2;
                    ViewModelLocator.HomePageStatic.DeviceType = DeviceType.DT_SELMETRA190_2x2;
                    ViewModelLocator.RemoteControlStatic.DeviceType = DeviceType.DT_SELMETRA190_2x2;
                    ViewModelLocator.MainStatic.DeviceImageSource = "/Selmetra.TORRAFEN.UserInterface;component/Images/device_small.png";
                    ViewModelLocator.RemoteControlStatic.DeviceImageSource = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X2.png";
                    ViewModelLocator.RemoteControlStatic.DeviceKeyLocation = null;
                    ViewModelLocator.RemoteControlStatic.ResetScopeMeterScreen();
                }
                else if (deviceType.EndsWith("4") || deviceType.Contains("MDA"))
                {
                    bool isMda = deviceType.Contains("MDA");
                    log.Info(deviceType + ": deviceID.Check if its MDA =" + isMda);
                    ViewModelLocator.MenuStatic.InstrumentCanDownloadYorktownReport = isMda;
                    ViewModelLocator.DialogStatic.DeviceType = isMda ? DeviceType.DT_SELMETRA190_2x4_MDA : DeviceType.DT_SELMETRA190_2x4;
                    ViewModelLocator.HomePageStatic.DeviceType = isMda ? DeviceType.DT_SELMETRA190_2x4_MDA : DeviceType.DT_SELMETRA190_2x4;
                    ViewModelLocator.RemoteControlStatic.DeviceType = isMda ? DeviceType.DT_SELMETRA190_2x4_MDA : DeviceType.DT_SELMETRA190_2x4;
                    ViewModelLocator.MainStatic.DeviceImageSource = isMda ? "/Selmetra.TORRAFEN.UserInterface;component/Images/device_mda_small.png" : "/Selmetra.TORRAFEN.UserInterface;component/Images/device_small.png";
                    ViewModelLocator.RemoteControlStatic.DeviceImageSource = isMda ? "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X4-MDA.png" : "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X4.png"; ;
                    ViewModelLocator.RemoteControlStatic.DeviceKeyLocation = null;
                    ViewModelLocator.RemoteControlStatic.ResetScopeMeterScreen();
                }
                else
                {
                    log.Info(deviceType + ": 2 channels");
                    ViewModelLocator.DialogStatic.DeviceType = DeviceType.DT_SELMETRA190_2x2;
                    ViewModelLocator.HomePageStatic.DeviceType = DeviceType.DT_SELMETRA190_2x2;
                    ViewModelLocator.RemoteControlStatic.DeviceType = DeviceType.DT_SELMETRA190_2x2;
                    ViewModelLocator.MainStatic.DeviceImageSource = "/Selmetra.TORRAFEN.UserInterface;component/Images/device_small.png";
                    ViewModelLocator.RemoteControlStatic.DeviceImageSource = "/Selmetra.TORRAFEN.UserInterface;component/Images/Selmetra190-2X2.png";
                    ViewModelLocator.RemoteControlStatic.DeviceKeyLocation = null;
                    ViewModelLocator.RemoteControlStatic.ResetScopeMeterScreen();
                }
                // Runs after whichever branch was taken. Resetting messageCount means the next run
                // of no-device results starts again from the first message.
                ViewModelLocator.UserInterfaceControl.SimulateData = false;
                messageCount = 0;
            }));
        }

        /// <summary>
        /// Clears only the remote control's device type and ConnectedDevice; the dialog and home
        /// page keep their last device type. The counter is reset before MenuStatic.Disconnect runs
        /// last.
        /// </summary>
        public void OnDeviceDisconnected(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");
            ViewModelLocator.RemoteControlStatic.DeviceType = DeviceType.DT_NONE;
            ViewModelLocator.ConnectedDevice = null;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.ResetCapabilites();
            messageCount = 0;
            ViewModelLocator.MenuStatic.Disconnect();
        }

        /// <summary>
        /// Puts the menu and main view into the "no device" state, whatever the mode. Which notice
        /// follows depends on SilentConnect and DemoMode, checked in that order.
        /// </summary>
        public void OnNoDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");
            ViewModelLocator.MenuStatic.ConnectRunning = false;
            ViewModelLocator.MenuStatic.DeviceDetected = false;
            ViewModelLocator.MenuStatic.ResetCapabilites();
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MainStatic.DeviceDetecting = false;
            ViewModelLocator.MainStatic.DeviceDetected = false;
            ViewModelLocator.MainStatic.DeviceDisconnected = false;
            ViewModelLocator.MainStatic.NoDeviceDetected = true;
            ViewModelLocator.RemoteControlStatic.DeviceType = DeviceType.DT_NONE;
            ViewModelLocator.ConnectedDevice = null;
            // With SilentConnect set, nothing is shown and messageCount is not raised, so silent
            // attempts do not move the message sequence forward.
            if (!ViewModelLocator.SilentConnect)
            {
                // In demo mode the demo notice is shown on every call and the counter stays
                // untouched.
                if (ViewModelLocator.UserInterfaceControl.DemoMode)
                {
                    ViewModelLocator.DialogStatic.ShowDialogView(DialogID.DID_DemoModeNotice);
                }
                else
                {
                    // The count only grows until a connect or disconnect resets it. The first
                    // result reports the no-device message, the second reports the USB mode error,
                    // and the third and later show nothing.
                    messageCount++;
                    if (messageCount == 1)
                    {
                        controlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MSG_SGS_NoDeviceDetected.ToString(), true);
                    }
                    else if (messageCount == 2)
                    {
                        controlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MSG_USB_ModeError.ToString(), true);
                    }
                }
            }
        }

        /// <summary>
        /// Expects one parameter, a Dictionary&lt;string, string&gt;. Its first entry supplies the
        /// device type as key and the device ID as value, and an empty dictionary makes First()
        /// throw.
        /// </summary>
        public void OnInvalidDeviceDetected(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            Dictionary<string, string> devices = (Dictionary<string, string>)((Object[])eventArgs.Parameters)[0];
            string deviceType = devices.First().Key;
            string deviceID = devices.First().Value;
            ViewModelLocator.MenuStatic.ConnectRunning = false;
            ViewModelLocator.MenuStatic.DeviceDetected = false;
            ViewModelLocator.MenuStatic.ResetCapabilites();
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MainStatic.DeviceDetected = false;
            ViewModelLocator.MainStatic.DeviceDetecting = false;
            ViewModelLocator.MainStatic.DeviceDisconnected = false;
            ViewModelLocator.MainStatic.NoDeviceDetected = true;
            ViewModelLocator.DialogStatic.DeviceType = DeviceType.DT_NONE;
            ViewModelLocator.HomePageStatic.DeviceType = DeviceType.DT_NONE;
            ViewModelLocator.RemoteControlStatic.DeviceType = DeviceType.DT_NONE;

            // The view model reset above always happens; SilentConnect suppresses only the
            // message.
            if (!ViewModelLocator.SilentConnect)
            {
                // Builds the text from the translated message followed by the device details. For
                // example, type "ABC" and ID "123" give "<translated text> :ABC (123)".
                string message = controlCenter.TranslationControl.Translate(MessageID.MSG_Connection_IncompatibleDevice.ToString());
                message = message + " :" + deviceType + " (" + deviceID + ")";
                controlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", message, false);
            }

        }

        /// <summary>
        /// Resets the same connection state as the invalid-device case and also clears
        /// ConnectedDevice. The alert is reported whether or not SilentConnect is set.
        /// </summary>
        public void OnMultipleDevicesDetected(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            // The length check counts the parameter array, not the dictionary. An empty dictionary
            // passes and yields only the header text.
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            Dictionary<string, string> devices = (Dictionary<string, string>)((Object[])eventArgs.Parameters)[0];
            ViewModelLocator.MenuStatic.ConnectRunning = false;
            ViewModelLocator.MenuStatic.DeviceDetected = false;
            ViewModelLocator.MenuStatic.ResetCapabilites();
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MainStatic.DeviceDetected = false;
            ViewModelLocator.MainStatic.DeviceDetecting = false;
            ViewModelLocator.MainStatic.DeviceDisconnected = false;
            ViewModelLocator.MainStatic.NoDeviceDetected = true;
            ViewModelLocator.DialogStatic.DeviceType = DeviceType.DT_NONE;
            ViewModelLocator.HomePageStatic.DeviceType = DeviceType.DT_NONE;
            ViewModelLocator.RemoteControlStatic.DeviceType = DeviceType.DT_NONE;
            ViewModelLocator.ConnectedDevice = null;
            
            string message = controlCenter.TranslationControl.Translate(MessageID.MSG_Connection_MultipleInstrumentsAlert.ToString());
            // Appends one line per entry in dictionary enumeration order. For example, entries A/1
            // and B/2 produce "<text>\nA (1)\nB (2)".
            foreach (KeyValuePair<string, string> entry in devices)
            {
                message = message + "\n" + entry.Key + " (" + entry.Value + ")";
            }
            controlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", message, false);

        }

        /// <summary>
        /// Marks the device ready and re-enables the menu before the home page re-evaluates its
        /// main menu buttons, so that check sees the updated flags.
        /// </summary>
        public void OnDownloadReady(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.HomePageStatic.CheckMainMenuButtons();
        }

        /// <summary>
        /// Has no payload assertion, so it accepts any eventArgs and ignores them. The debug lines
        /// bracket the two flag changes.
        /// </summary>
        public void OnReportFilesDownloadReady(object sender, ParameterEventArgs eventArgs)
        {
            log.Debug("EventHandler::OnReportFilesDownloadReady - start");
            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            log.Debug("EventHandler::OnReportFilesDownloadReady - end");
        }


        /// <summary>
        /// Restores the ready and menu flags before reporting the failure, so the menu is usable
        /// again whichever way the download ends.
        /// </summary>
        public void OnDownloadFailed(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            controlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MSG_UpdateSnapshotsFailure.ToString(), true);
        }

        /// <summary>
        /// Has no payload assertion. The menu is re-enabled before the warning dialog is opened.
        /// </summary>
        public void OnDifferrentInstrumentAlert(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.DialogStatic.ShowDialogView(DialogID.DID_DifferrentInstrumentWarning, "DifferrentInstrumentWarning");

        }
        /// <summary>
        /// Only opens the long-waveform dialog and leaves the menu state as it is.
        /// </summary>
        public void OnVeryLongWaveformAlert(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.DialogStatic.ShowDialogView(DialogID.DID_VeryLongWaveformAlert, "CopyLongWaveformWarning");

        }

        /// <summary>
        /// First step of the exit sequence: it only shows the prompt about unsaved snapshots.
        /// </summary>
        public void DatabaseUpdateBeforeExit(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.DialogStatic.ShowDeleteUnsavedSnapshotsBeforeExit();
        }
        /// <summary>
        /// Final step of the exit sequence. The dialog is told the deletion is done before
        /// ApplicationExit is requested, under the source name "DatabaseUpdateBeforeExitDone".
        /// </summary>
        public void DatabaseUpdateBeforeExitDone(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.DialogStatic.DeleteUnsavedSnapshotsBeforeExitDone();
            controlCenter.MessageControl.ApplicationExit("DatabaseUpdateBeforeExitDone", false);
        }
        /// <summary>
        /// Ends the maintenance state once the database vacuum reports completion.
        /// </summary>
        public void DatabaseVaccumDone(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.StopDatabaseMaintanance();
        }

        /// <summary>
        /// Mirrors OnUploadFailed: the same flags are restored, and only the reported message
        /// differs.
        /// </summary>
        public void OnUploadReady(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            //report upload ok
            controlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MSG_RestoreSnapshotsSuccess.ToString(), true);
        }


        public void OnUploadFailed(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.DeviceReady = true;
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            controlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MSG_RestoreSnapshotsFailure.ToString(), true);
        }

        /// <summary>
        /// Re-enables the menu but leaves DeviceReady unchanged, unlike the transfer handlers.
        /// </summary>
        public void OnKeyPressedFailed(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.MenuEnabled = true;

            controlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MSG_RC_KeyPressingFailed.ToString(), true);
        }


        /// <summary>
        /// Expects one Progress object. Maximum is assigned before Value, and Show decides the
        /// visibility of both the bar and the cancel button.
        /// </summary>
        public void OnProgress(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            Progress progress = (Progress)((Object[])eventArgs.Parameters)[0];

            ViewModelLocator.MainStatic.ProgressBarMaximum = progress.Max;
            ViewModelLocator.MainStatic.ProgressBarValue = progress.Actual;
            // Hidden rather than Collapsed, so in WPF the hidden bar still keeps its layout space.
            ViewModelLocator.MainStatic.ProgressBarVisibility = (progress.Show ? Visibility.Visible : Visibility.Hidden);
            // The cancel button is visible only when both Show and Cancel are true. With Show
            // false it is hidden whatever Cancel holds.
            if (progress.Show)
            {
                ViewModelLocator.MainStatic.DownloadCancelVisibility = (progress.Cancel ? Visibility.Visible : Visibility.Hidden);
            }
            else
            {
                ViewModelLocator.MainStatic.DownloadCancelVisibility = Visibility.Hidden;
            }

        }

        public void OnShowRecordingRangeList(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            // Accepts either the list alone (length 1) or the list with a minimum and a maximum
            // (length 3). Any other length fails the assertion.
            DBAssert.IsTrue((((Object[])eventArgs.Parameters).Length == 1) || (((Object[])eventArgs.Parameters).Length == 3), "Event parameters out of range");

            // The first element must be a List<string>. A null element casts to null and is passed
            // on as null.
            List<string> recordings = (List<string>)((Object[])eventArgs.Parameters)[0];
            // The minimum and maximum must be boxed ints; a boxed value of another numeric type
            // makes the unboxing cast throw InvalidCastException. Without them both are 0.
            bool hasRange = ((Object[])eventArgs.Parameters).Length == 3;
            int min = hasRange ? (int)((Object[])eventArgs.Parameters)[1] : 0;
            int max = hasRange ? (int)((Object[])eventArgs.Parameters)[2] : 0;
            ViewModelLocator.DialogStatic.ShowRecordingRangeList(recordings, min, max);
        }

        /// <summary>
        /// Forwards one List&lt;string&gt; of recordings to the dialog, with no range.
        /// </summary>
        public void OnShowRecordingsList(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            List<string> recordings = (List<string>)((Object[])eventArgs.Parameters)[0];
            ViewModelLocator.DialogStatic.ShowRecordingList(recordings);

        }


        /// <summary>
        /// The single parameter is a path string passed straight to the reports list dialog.
        /// </summary>
        public void OnShowReportsList(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event wrong parameters count");
            string path = (string)((Object[])eventArgs.Parameters)[0];
            ViewModelLocator.DialogStatic.ShowReportsList(path);
        }

        /// <summary>
        /// Casts the one parameter to the measurement info type and hands it to the data log view
        /// model.
        /// </summary>
        public void OnUpdateMeasurementInfo(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            SelmetraMeasurementInfo selmetraMeasInfo = (SelmetraMeasurementInfo)((Object[])eventArgs.Parameters)[0];
            ViewModelLocator.DataLogStatic.UpdateMeasurementInfo(selmetraMeasInfo);
        }

        /// <summary>
        /// Checks the payload shape like the other update handlers. The element is cast to the
        /// instrument mode ID type, so a payload of another type throws InvalidCastException.
        /// </summary>
        public void OnUpdateInstrumentModeInfo(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            SelmetraInstrumentModeID selmetraInstrModeID = (SelmetraInstrumentModeID)((Object[])eventArgs.Parameters)[0];
        }
        /// <summary>
        /// Used-memory and available-memory updates carry the same store info type and are routed
        /// to different dialog methods.
        /// </summary>
        public void OnUpdateUsedMemoryInfo(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            SelmetraSetupStoreInfo selmetraStoreInfo = (SelmetraSetupStoreInfo)((Object[])eventArgs.Parameters)[0];
            ViewModelLocator.DialogStatic.UpdateUsedMemoryInfo(selmetraStoreInfo);
        }

        /// <summary>
        /// Forwards the channel info object to the dialog unchanged.
        /// </summary>
        public void OnUpdateChannelInfo(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            SelmetraChannelInfo selmetraChannelInfo = (SelmetraChannelInfo)((Object[])eventArgs.Parameters)[0];
            ViewModelLocator.DialogStatic.UpdateChannelInfo(selmetraChannelInfo);
        }

        public void OnUpdateAvailableMemoryInfo(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            SelmetraSetupStoreInfo selmetraChannelInfo = (SelmetraSetupStoreInfo)((Object[])eventArgs.Parameters)[0];
            ViewModelLocator.DialogStatic.UpdateAvailableMemoryInfo(selmetraChannelInfo);
        }


        /// <summary>
        /// Order matters: waveforms are created from the parent snapshot, the snapshot is added to
        /// the home collection, the menu is disabled and then logging starts. The menu stays
        /// disabled until a handler here, such as OnPrepareLoggingFailed or a save handler, enables
        /// it again.
        /// </summary>
        public void OnUpdateDataLoggingInfo(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            Snapshot parentSnapshot = (Snapshot)((Object[])eventArgs.Parameters)[0];
            DBAssert.NotNull(parentSnapshot, "ParentSnapshot not available");

            ViewModelLocator.DataLogStatic.CreateWaveforms(parentSnapshot);
            ViewModelLocator.HomePageStatic.Model.AddSnapshotToCollection(parentSnapshot);
            ViewModelLocator.MenuStatic.MenuEnabled = false;
            ViewModelLocator.DataLogStatic.StartDataLogging();
        }

        /// <summary>
        /// Has no payload assertion. It re-enables the menu that OnUpdateDataLoggingInfo disabled
        /// and cancels logging.
        /// </summary>
        public void OnPrepareLoggingFailed(object sender, ParameterEventArgs eventArgs)
        {
            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.DataLogStatic.CancelLogging();
        }


        /// <summary>
        /// Unlike data logging, this adds the snapshot and starts waveform logging without creating
        /// waveforms or disabling the menu.
        /// </summary>
        public void OnUpdateWaveformLoggingInfo(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            Snapshot parentSnapshot = (Snapshot)((Object[])eventArgs.Parameters)[0];
            DBAssert.NotNull(parentSnapshot, "ParentSnapshot not available");

            ViewModelLocator.HomePageStatic.Model.AddSnapshotToCollection(parentSnapshot);
            ViewModelLocator.DataLogStatic.StartWaveformLogging();
        }

        /// <summary>
        /// The model is refreshed before the new filter is updated, and the menu buttons are
        /// re-checked last against the refreshed state.
        /// </summary>
        public void OnOpenFromFileReady(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.OpenFromFileEnabled = true;
            ViewModelLocator.HomePageStatic.Model.Refresh();
            ViewModelLocator.HomePageStatic.UpdateNewFilter();
            
            ViewModelLocator.MenuStatic.CheckMainMenuButtons();
        }

        /// <summary>
        /// Saving to the database refreshes the snapshot list and filter; saving to a file only
        /// restores the menu flags.
        /// </summary>
        public void OnSaveToDatabaseReady(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.SaveEnabled = true;
            ViewModelLocator.HomePageStatic.Model.Refresh();
            ViewModelLocator.HomePageStatic.UpdateNewFilter();
        }

        public void OnSaveToFileReady(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");

            ViewModelLocator.MenuStatic.MenuEnabled = true;
            ViewModelLocator.MenuStatic.SaveEnabled = true;
        }

        /// <summary>
        /// Has an effect only when logging is ready: the home page is shown first and the new
        /// filter is applied to it.
        /// </summary>
        public void OnShowUnsavedSnapshots(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.IsNull(eventArgs, "Event arguments not expected");
            if (ViewModelLocator.MenuStatic.LoggingReady)
            {
                ViewModelLocator.ShowHomePage();
                ViewModelLocator.HomePageStatic.SetNewFilter();

            }
        }


        /// <summary>
        /// Adds one non-null snapshot to the home page collection.
        /// </summary>
        public void OnUpdateSnapshot(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            Snapshot newSnapshot = (Snapshot)((Object[])eventArgs.Parameters)[0];
            DBAssert.NotNull(newSnapshot, "NewSnapshot not available");

            ViewModelLocator.HomePageStatic.Model.AddSnapshotToCollection(newSnapshot);
        }

        /// <summary>
        /// Unlike the other handlers, Parameters is cast directly to Snapshot[] rather than to an
        /// object array wrapping one. An object[] payload makes the cast throw, and an empty array
        /// fails the length assertion.
        /// </summary>
        public void OnUpdateMultipleSnapshots(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Snapshot[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Snapshot[])eventArgs.Parameters).Length > 0, "Event parameters out of range");

            Snapshot[] newSnapshots = (Snapshot[])eventArgs.Parameters;
            DBAssert.NotNull(newSnapshots, "NewSnapshots array not available");

            ViewModelLocator.HomePageStatic.Model.AddSnapshotsToCollection(newSnapshots);
        }

        public void OnUpdateRemoteScreen(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            var screenObj = (SelmetraScreen)((Object[])eventArgs.Parameters)[0];
            // A null screen element makes the handler return without touching the remote control
            // view.
            if (screenObj == null) return;

            DBAssert.NotNull(screenObj, "SelmetraScreen not available");

            // Only the screen's Image is forwarded to the remote control view model.
            ViewModelLocator.RemoteControlStatic.UpdateRemoteScreen(screenObj.Image);
        }

        /// <summary>
        /// Expects one value map of readings and rejects a null map before forwarding it.
        /// </summary>
        public void OnUpdateDataLogging(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");

            // The map holds readings by SelmetraReadingID and is passed to the data log view model
            // as it arrives.
            IValueMap<SelmetraReadingID, Double> vm = (IValueMap<SelmetraReadingID, Double>)((Object[])eventArgs.Parameters)[0];
            DBAssert.NotNull(vm, "ValueMap not available");
            
            ViewModelLocator.DataLogStatic.SetDataValues(vm);
        }

        /// <summary>
        /// Forwards one non-null snapshot to the data log view as the current waveform.
        /// </summary>
        public void OnUpdateWaveformLogging(object sender, ParameterEventArgs eventArgs)
        {
            DBAssert.NotNull(eventArgs, "Event arguments not specified");
            DBAssert.NotNull((Object[])eventArgs.Parameters, "Event parameters not specified");
            DBAssert.IsTrue(((Object[])eventArgs.Parameters).Length == 1, "Event parameters out of range");
            Snapshot sn = (Snapshot)((Object[])eventArgs.Parameters)[0];
            DBAssert.NotNull(sn, "Snapshot not available");
            
            ViewModelLocator.DataLogStatic.SetWaveform(sn);
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Static, so every instance writes to the same application-category logger.
        /// </summary>
        private static ILogger log = Logger.GetLogger(LogCategory.Application);

        private UI_IComponentContainer componentContainer;
        private TORRAFEN_IControlCenter controlCenter;
        /// <summary>
        /// Starts at 0 and counts non-silent, non-demo no-device results since the last connect or
        /// disconnect. Its value picks the message in OnNoDeviceDetected.
        /// </summary>
        private int messageCount;

        #endregion
    }
}
