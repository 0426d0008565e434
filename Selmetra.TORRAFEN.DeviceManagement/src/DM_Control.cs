/*
 * Connects device-management events from the control center to the active device, and reports each
 * outcome as a follow-up event or as a DownloadFailedMsg on the WeakReferenceMessenger. The
 * constructor builds the component container and forwards the data collector's new-packet events.
 * It then registers one observer for each handled event ID, and every one of these is dispatched
 * through EventDispatcher. Most handlers resolve ActiveDeviceId through DeviceConfiguration, cast
 * the result to ISelmetraDevice, call one device operation and trigger a result event. The connect
 * and disconnect handlers clear the active ID. The logging and remote-control handlers share the
 * container's ActiveDeviceRepeater, which this class assigns only in the measurement-info,
 * waveform-logging-start and remote-control-start handlers.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;

using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;

using CommunityToolkit.Mvvm.Messaging;

using System;
using System.Collections.Generic;
using System.Threading;
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.DeviceManagement.Components;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;

namespace Selmetra.TORRAFEN.DeviceManagement
{
    /// <summary>
    /// Subsystem that owns the device-management event handlers. Its state is the active device ID
    /// kept here, the component container built in the constructor, and one static flag that gates
    /// remote key presses.
    /// </summary>
    public sealed class DM_Control : Subsystem, IDeviceManagementSubsystem
    {
        #region Properties
        /// <summary>
        /// Logger scoped to DM_Control, used for construction and report-download diagnostics.
        /// </summary>
        private ILogger log = Log.ForContext<DM_Control>();

        /// <summary>
        /// Null means no device has been chosen. This class only ever writes null here, in the
        /// connect and disconnect handlers; any other value arrives through the public setter.
        /// </summary>
        private DeviceIdLegacy? activeDeviceId;
        /// <summary>
        /// Every device lookup in this class passes this value to DeviceConfiguration.GetDevice, so
        /// it decides which device each handler acts on.
        /// </summary>
        public DeviceIdLegacy ActiveDeviceId 
        { 
            // An unset field reads as DeviceIdLegacy.NULL, so callers never receive a null ID,
            // even right after a connect or disconnect.
            get => activeDeviceId ?? DeviceIdLegacy.NULL; 
            // Assigns the backing field directly without validation. Nothing in this class calls
            // this setter.
            set => activeDeviceId = value;
        }
        #endregion
        #region Constructor/Destructor

        /// <summary>
        /// Constructor of the device management subsystem.
        /// </summary>
        /// <param name="subsystemID">ID Of this subsystem</param>
        /// <param name="subsystemContainer">Parent subsystem container.</param>
        public DM_Control(string subsystemID, ISubsystemContainer subsystemContainer, IControlCenter controlCenter)
                                                    : base(subsystemID, subsystemContainer, controlCenter)
        {
            // Observer names and trigger calls below use both the passed ID and the
            // SubsystemId.DeviceManagementSubsystem constant, so the two are expected to match.
            Assert.IsTrue(subsystemID == SubsystemId.DeviceManagementSubsystem, "SubsystemID invalid");

            // The component container is built only when both the subsystem container and the
            // control center are the TORRAFEN variants. The TORRAFEN wrappers below cast without checking,
            // so a non-TORRAFEN parent throws there rather than yielding null.
            if (TORRAFEN_SubsystemContainer != null && TORRAFEN_ControlCenter != null)
            {
                // The two wrapper properties are read before this assignment, and
                // DM_ComponentContainer later casts whatever ComponentContainer holds.
                ComponentContainer = new Components.DM_ComponentContainer (TORRAFEN_SubsystemContainer, TORRAFEN_ControlCenter);
            }

            // Subscribes OnNewDataPacket to the data collector's NewDataPacketEvent. The last
            // argument is null here, whereas every control-center observer below is given
            // EventDispatcher.
            DM_ComponentContainer.DataCollectorObserver = new EventObserver(subsystemID, DM_ComponentContainer.DataCollector.NewDataPacketEvent, OnNewDataPacket, null);

            // Each observer name is the subsystem ID plus "::" and a suffix, and it ties one
            // EventID string to one handler method of this class.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::ConnectEventObserver", EventID.ConnectEvent.ToString(), OnConnect, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::DisconnectEventObserver", EventID.DisconnectEvent.ToString(), OnDisconnect, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::DownloadActiveEventObserver", EventID.DownloadActiveSnapshotEvent.ToString(), OnDownloadActive, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::DownloadReplayEventObserver", EventID.DownloadReplaySnapshotEvent.ToString(), OnDownloadReplay, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::DownloadStoredSnapshotEventObserver", EventID.DownloadStoredSnapshotEvent.ToString(), OnDownloadStoredSnapshot, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::UploadWaveformEventObserver", EventID.UploadReferenceWaveformEvent.ToString(), OnUploadReferenceTrace, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::UploadSetupEventObserver", EventID.UploadSetupEvent.ToString(), OnUploadSetup, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::GetMeasurementInfoEventObserver", EventID.GetMeasurementInfoEvent.ToString(), OnGetMeasurementInfo, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::GetUsedMemoryInfoEventObserver", EventID.GetUsedMemoryInfoEvent.ToString(), OnGetUsedMemoryInfo, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::GetAvailableMemoryInfoEventObserver", EventID.GetAvailableMemoryInfoEvent.ToString(), OnGetAvailableMemoryInfo, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::GetChannelInfoEventObserver", EventID.GetChannelInfoEvent.ToString(), OnGetChannelInfo, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::GetInstrumentModeEventObserver", EventID.GetInstrumentModeEvent.ToString(), OnGetInstrumentMode, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::PrepareDataLoggingEventObserver", EventID.PrepareDataLoggingEvent.ToString(), OnPrepareDataLogging, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::StartDataLoggingEventObserver", EventID.StartDataLoggingEvent.ToString(), OnStartDataLogging, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::StopDataLoggingEventObserver", EventID.StopDataLoggingEvent.ToString(), OnStopDataLogging, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::PrepareWaveformLoggingEventObserver", EventID.PrepareWaveformLoggingEvent.ToString(), OnPrepareWaveformLogging, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::StartWaveformLoggingEventObserver", EventID.StartWaveformLoggingEvent.ToString(), OnStartWaveformLogging, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::StopWaveformLoggingEventObserver", EventID.StopWaveformLoggingEvent.ToString(), OnStopWaveformLogging, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::StartRemoteControlEventObserver", EventID.StartRemoteControlEvent.ToString(), OnStartRemoteControl, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::StopRemoteControlEventObserver", EventID.StopRemoteControlEvent.ToString(), OnStopRemoteControl, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::RemoteKeyPressedEventObserver", EventID.RemoteKeyPressedEvent.ToString(), OnRemoteKeyPressed, EventDispatcher);
            // These two observer names use the handler name as the suffix rather than the
            // "...EventObserver" pattern used above.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::OnDownloadReportList", EventID.DownloadReportListEvent.ToString(), OnDownloadReportList, EventDispatcher);
            ControlCenter.EventControl.CreateObserver(subsystemID + "::OnDownloadReport", EventID.DownloadReportEvent.ToString(), OnDownloadReport, EventDispatcher);

            // Reached only after all observers are registered, so the log line marks a fully wired
            // subsystem.
            log.Debug($"Constructed");
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// Interface providing access to the subsystem container
        /// </summary>
        public TORRAFEN_ISubsystemContainer TORRAFEN_SubsystemContainer
                                            => (TORRAFEN_ISubsystemContainer)SubsystemContainer;

        /// <summary>
        /// Interface providing access to the control center.
        /// </summary>
        public TORRAFEN_IControlCenter TORRAFEN_ControlCenter
                                            => (TORRAFEN_IControlCenter)ControlCenter;

        /// <summary>
        /// Interface providing access to the component container.
        /// </summary>
        public DM_IComponentContainer DM_ComponentContainer
                                            => (DM_IComponentContainer)ComponentContainer;

        /// <summary>
        /// Cancel downloading of replay
        /// </summary>
        public void DownloadCancel()
        {
            // Resolves the active device the same way the download handlers do, so the cancel goes
            // to the device that is currently downloading.
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            // No null check is made and no result event is triggered. The call only asks the
            // device to cancel.
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);
            device.Cancel ();
        }
        /// <summary>
        /// Handler for new data packet received.
        /// </summary>
        /// <param name="sender">Object that triggered the event.</param>
        /// <param name="eventArgs">Event arguments.</param>
        public void OnNewDataPacket(object sender, ParameterEventArgs eventArgs)
        {
            // The same arguments object is passed on unchanged, so the packet payload reaches
            // listeners exactly as the data collector produced it.
            Assert.NotNull(eventArgs, "Event arguments not specified");

            // Re-publishes the data collector's packet as a control-center NewDataPacketEvent,
            // with this subsystem as the source.
            ControlCenter.EventControl.TriggerEvent(EventID.NewDataPacketEvent.ToString(), SubsystemId.DeviceManagementSubsystem, eventArgs);
        }

        public void OnConnect(object sender, ParameterEventArgs eventArgs)
        {
            // Clearing the field before detection starts means ActiveDeviceId reads
            // DeviceIdLegacy.NULL until a new ID is assigned through the setter.
            this.activeDeviceId = null;
            // Detection runs inside the component container; this handler reports no result of its
            // own.
            DM_ComponentContainer.StartDetection();
        }

        public void OnDisconnect(object sender, ParameterEventArgs eventArgs)
        {
            // The container disconnects first, and only then is the active ID cleared, so the
            // disconnect still runs while the old ID is stored.
            DM_ComponentContainer.Disconnect();
            this.activeDeviceId = null;
        }

        public void OnDownloadActive(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);
            
            // On success a DownloadReadyEvent with no arguments is triggered. On failure no
            // control-center event is sent; a DownloadFailedMsg goes to the messenger instead.
            if (device.DownloadActiveSnapshot())
            {
                ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString (), SubsystemId.DeviceManagementSubsystem, null);
            }
            else
            {
                // Sent through the default WeakReferenceMessenger, so only registered recipients
                // of DownloadFailedMsg see the failure.
                WeakReferenceMessenger.Default.Send(new DownloadFailedMsg());
            }
        }

        public void OnDownloadReplay(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);
            // Same success and failure reporting as the active-snapshot download, but using the
            // replay snapshot call.
            if (device.DownloadReplaySnapshot())
            {
                ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString (), SubsystemId.DeviceManagementSubsystem, null);
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new DownloadFailedMsg());
            }
        }
        
        public void OnDownloadStoredSnapshot(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            // Two parameters select a single download of an int ID and a path string. Three
            // parameters select a batch, where index 0 is not read and indexes 1 and 2 hold
            // parallel lists.
            Assert.IsTrue(eventArgs.Parameters.Length == 2 || eventArgs.Parameters.Length == 3, "Event parameters out of range");

            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);
            // Single download: the device result maps directly to either DownloadReadyEvent or
            // DownloadFailedMsg.
            if (eventArgs.Parameters.Length == 2)
            {
                int identifier = eventArgs.Parameters.GetInt(0);
                string psSelmetraPath = eventArgs.Parameters.GetString(1);

                if (device.DownloadStoredSnapshot(identifier, psSelmetraPath))
                {
                    ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString(),
                        SubsystemId.DeviceManagementSubsystem, null);
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new DownloadFailedMsg());
                }
            }
            else
            {
                //複数ダウンロードの場合
                var snapShotIdList = (List<int>)eventArgs.Parameters.GetObject(1);
                // The path list is indexed by position alongside the ID list, so it must have at
                // least as many entries as there are snapshot IDs.
                var savePathList = (List<string>)eventArgs.Parameters.GetObject(2);

                // Position counter that pairs each snapshot ID with the save path at the same
                // index.
                int index = 0;
                // Counts successful downloads. The final outcome depends only on whether this
                // count is greater than zero.
                int downloadTemsSuccessed = 0;
                foreach (int snapshotId in snapShotIdList)
                {
                    var savePath = savePathList[index];
                    if (device.DownloadStoredSnapshot(snapshotId, savePath))
                    {
                        downloadTemsSuccessed++;
                    }
                    index++;
                    // Waits one second after every attempt, including the last one and failed
                    // ones. For example, three IDs take at least three seconds beyond the download
                    // time itself.
                    Thread.Sleep(1000);
                }

                // A single success is enough to report ready. For example, IDs [5, 6, 7] with only
                // 6 succeeding still trigger DownloadReadyEvent; only zero successes send
                // DownloadFailedMsg.
                if (downloadTemsSuccessed >0)
                {
                    ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString(),
                         SubsystemId.DeviceManagementSubsystem, null);
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new DownloadFailedMsg());
                }
            }
        }
        
        public void OnDownloadReportList(object sender, ParameterEventArgs eventArgs)
        {
            // Every failure in here, including a missing device, is logged and not rethrown. No
            // DownloadFailedMsg is sent on this path.
            try
            {
                DeviceConfiguration deviceConfiguration = DM_ComponentContainer.DeviceConfiguration;
                // A null device is turned into an exception so that it lands in the catch block
                // below rather than failing later.
                ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice(ActiveDeviceId) ?? throw new Exception($"device {ActiveDeviceId} is null");

                var reports = device.DownloadReportList();

                // The downloaded report list is passed as the single parameter of
                // ReportListDownloadedEvent.
                ControlCenter.EventControl.TriggerEvent(
                    EventID.ReportListDownloadedEvent.ToString(), 
                    SubsystemId.DeviceManagementSubsystem, 
                    new ParameterEventArgs(new object[] { reports }));
            }
            catch (Exception exception)
            {
                log.Error(exception, "OnDownloadReportList failed");
            }
        }

        public void OnDownloadReport(object sender, ParameterEventArgs eventArgs)
        {
            log.Debug("OnDownloadYorktownReportFiles. START.");

            // The argument checks and the QrReport cast below sit outside the try block, so
            // malformed arguments propagate to the caller instead of being logged.
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            var report = (QrReport)eventArgs.Parameters.GetObject(0);
            try
            {
                DeviceConfiguration deviceConfiguration = DM_ComponentContainer.DeviceConfiguration;
                // As in the report-list handler, a null device is turned into an exception so the
                // catch block handles it.
                ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice(ActiveDeviceId) ?? throw new Exception($"device {ActiveDeviceId} is null");

                var isSuccess = device.DownloadReportFiles(report);

                if (isSuccess)
                {
                    // The same QrReport object that was requested is sent back as the single
                    // parameter, so listeners can tell which report finished.
                    var eventArg = new ParameterEventArgs(new object[] { report });
                    ControlCenter.EventControl.TriggerEvent(
                        EventID.ReportDownloadedEvent.ToString(),
                        SubsystemId.DeviceManagementSubsystem,
                        eventArg);
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new DownloadFailedMsg());
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged as a warning with the message text only. No
                // DownloadFailedMsg is sent for them, unlike a false result.
                log.Warning("Error download yorktown reports. error msg:"+ exception.Message);
            }
        }


        public void OnUploadReferenceTrace(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            // Four parameters are required, but only the waveform ID array at index 0 and the
            // waveform at index 1 are read.
            Assert.IsTrue(eventArgs.Parameters.Length == 4, "Event parameters out of range");

            SelmetraWaveformID[] waveformIds = (SelmetraWaveformID[])eventArgs.Parameters.GetObject(0);
            SelmetraWaveform waveform = (SelmetraWaveform)eventArgs.Parameters.GetObject(1);

            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            int success = 0;
            int failed = 0;
            // The same waveform is uploaded once for each ID in the array, and the loop tallies
            // the outcomes.
            foreach (var waveformId in waveformIds)
            {
                switch (device.UploadReferenceWaveform(waveformId, waveform))
                {
                    // A No result counts neither as success nor as failure.
                    case YesNoCancel.No:
                        break;
                    // A Cancel result is counted as a failure.
                    case YesNoCancel.Cancel:
                        failed++;
                        break;
                    case YesNoCancel.Yes:
                        success++;
                        break;
                    default:
                        // Any other value throws, which ends the loop and triggers no result
                        // event.
                        throw new ArgumentOutOfRangeException();
                }
            }

            EventID eventID;
            // Any failure wins. Otherwise any success gives UploadReadyEvent, and the rest gives
            // UploadCanceledEvent. For example, [Yes, Cancel] gives Failed, [Yes, No] gives Ready,
            // and [No, No] or an empty array gives Canceled.
            if (failed > 0)
            {
                eventID = EventID.UploadFailedEvent;
            }
            else
            {
                eventID = success > 0 ? EventID.UploadReadyEvent : EventID.UploadCanceledEvent;
            }

            ControlCenter.EventControl.TriggerEvent(eventID.ToString(), SubsystemId.DeviceManagementSubsystem, null);

        }

        public void OnUploadSetup(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 2, "Event parameters out of range");

            // Parameter 0 is the storage location and parameter 1 is the setup, and both are
            // passed straight to the device.
            int storageLocation =  eventArgs.Parameters.GetInt(0);
            SelmetraSetup setup = (SelmetraSetup)eventArgs.Parameters.GetObject(1);

            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            // The boolean result of UploadSetup selects UploadReadyEvent or UploadFailedEvent;
            // neither event carries arguments.
            ControlCenter.EventControl.TriggerEvent(device.UploadSetup (storageLocation, setup) ? EventID.UploadReadyEvent.ToString() : EventID.UploadFailedEvent.ToString(), SubsystemId.DeviceManagementSubsystem, null);
        }

        public void OnGetMeasurementInfo(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice(ActiveDeviceId);
            // Binds the container's active repeater to this device before the query, so a later
            // data-logging start or stop uses this device's repeater.
            DM_ComponentContainer.ActiveDeviceRepeater = device.Repeater;

            // The measurement info from the out parameter becomes the only argument of
            // UpdateMeasurementInfoEvent.
            device.GetMeasurementInfo(out var measurementInfo);

            var eventParams = new ParameterEventArgs(new object[]
            {   measurementInfo    });           

            ControlCenter.EventControl.TriggerEvent(EventID.UpdateMeasurementInfoEvent.ToString(),
                SubsystemId.DeviceManagementSubsystem, eventParams);
        }

        public void OnGetUsedMemoryInfo(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            // The used-memory and available-memory handlers make the same GetSetupInfo call and
            // differ only in the event they trigger.
            device.GetSetupInfo(out SelmetraSetupStoreInfo storeInfo);
            var eventParams = new ParameterEventArgs(new object[] { storeInfo });
            ControlCenter.EventControl.TriggerEvent(EventID.UpdateUsedMemoryInfoEvent.ToString(), SubsystemId.DeviceManagementSubsystem, eventParams);
        }

        public void OnGetAvailableMemoryInfo(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            device.GetSetupInfo(out SelmetraSetupStoreInfo storeInfo);
            var eventParams = new ParameterEventArgs(new object[] { storeInfo });
            ControlCenter.EventControl.TriggerEvent(EventID.UpdateAvailableMemoryInfoEvent.ToString(), SubsystemId.DeviceManagementSubsystem, eventParams);
        }
        /// <summary>
        /// Same body as OnGetAvailableMemoryInfo: it triggers UpdateAvailableMemoryInfoEvent with
        /// the store info.
        /// </summary>
        public void OnGetAvailableMemoryInfoS(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            device.GetSetupInfo(out SelmetraSetupStoreInfo storeInfo);
            var eventParams = new ParameterEventArgs(new object[] { storeInfo });
            ControlCenter.EventControl.TriggerEvent(EventID.UpdateAvailableMemoryInfoEvent.ToString(), SubsystemId.DeviceManagementSubsystem, eventParams);

        }

        public void OnGetChannelInfo(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            // Initialised to null before the call; the out parameter assigns its final value.
            SelmetraChannelInfo channelInfo = null;
            device.GetChannelInfo(out channelInfo);
            var eventParams = new ParameterEventArgs(new object[] { channelInfo });
            ControlCenter.EventControl.TriggerEvent(EventID.UpdateChannelInfoEvent.ToString(),
                                                    SubsystemId.DeviceManagementSubsystem, eventParams);
        }

        public void OnGetInstrumentMode(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            // The event fires only when GetInstrumentMode returns true. A false result triggers
            // nothing, so listeners keep their previous mode.
            if (device.GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, true))
            {
                var eventParams = new ParameterEventArgs(new object[] { instrumentMode });
                ControlCenter.EventControl.TriggerEvent(EventID.UpdateInstrumentModeEvent.ToString(), SubsystemId.DeviceManagementSubsystem, eventParams);
            }
        }
        
        public void OnPrepareDataLogging(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            // Preparation calls the device's StartDataLogging. Only a failure is signalled,
            // through PrepareLoggingFailedEvent; success triggers no event.
            if (!device.StartDataLogging())
            {
                ControlCenter.EventControl.TriggerEvent(EventID.PrepareLoggingFailedEvent.ToString(), SubsystemId.DeviceManagementSubsystem, null);
            }
        }

        public void OnStartDataLogging(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 2, "Event parameters out of range");

            // Parameter 0 is the logging interval and parameter 1 is the array of reading IDs, and
            // both are passed to the repeater unchanged.
            int logInterval = eventArgs.Parameters.GetInt(0);
            var readingsMask = (SelmetraReadingID[])eventArgs.Parameters.GetObject(1);

            // Uses whatever repeater is already stored in the container. This handler does not
            // rebind it to the active device.
            DM_ComponentContainer.ActiveDeviceRepeater.StartDataLogging(logInterval, readingsMask);
        }

        public void OnStopDataLogging(object sender, ParameterEventArgs eventArgs)
        {
            // Stops logging on the stored repeater, with no null check and no result event.
            DM_ComponentContainer.ActiveDeviceRepeater.StopDataLogging();
        }
        
        public void OnPrepareWaveformLogging(object sender, ParameterEventArgs eventArgs)
        {
            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice deviceConnector = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            // Same pattern as data-logging preparation: only a false result from the device is
            // reported, as PrepareLoggingFailedEvent.
            if (!deviceConnector.StartWaveformLogging())
            {
                ControlCenter.EventControl.TriggerEvent(EventID.PrepareLoggingFailedEvent.ToString(), SubsystemId.DeviceManagementSubsystem, null);
            }
        }

        public void OnStartWaveformLogging(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            int logInterval = eventArgs.Parameters.GetInt(0);

            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice deviceConnector = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

            // Unlike data logging, the repeater is rebound to the active device's repeater before
            // logging starts.
            DM_ComponentContainer.ActiveDeviceRepeater = deviceConnector.Repeater;
            DM_ComponentContainer.ActiveDeviceRepeater.StartWaveformLogging(logInterval);
        }

        public void OnStopWaveformLogging(object sender, ParameterEventArgs eventArgs)
        {

            // After logging stops, a DownloadReadyEvent with no arguments is triggered.
            DM_ComponentContainer.ActiveDeviceRepeater.StopWaveformLogging();

            ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString(), SubsystemId.DeviceManagementSubsystem, null);
        }

        public void OnStartRemoteControl(object sender, ParameterEventArgs eventArgs)
        {
            Assert.NotNull(eventArgs, "Event arguments not specified");
            Assert.NotNull(eventArgs.Parameters, "Event parameters not specified");
            Assert.IsTrue(eventArgs.Parameters.Length == 1, "Event parameters out of range");

            int nInterval = eventArgs.Parameters.GetInt(0);

            DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
            ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);
            // Rebinds the container's repeater to the active device before starting remote control
            // with the given interval.
            DM_ComponentContainer.ActiveDeviceRepeater = device.Repeater;
            DM_ComponentContainer.ActiveDeviceRepeater.StartRemoteControl(nInterval);
        }

        public void OnStopRemoteControl(object sender, ParameterEventArgs eventArgs)
        {
            // The null-conditional call makes a stop with no stored repeater a no-op rather than
            // an exception.
            DM_ComponentContainer.ActiveDeviceRepeater?.StopRemoteControl();
        }

        /// <summary>
        /// Static, so the flag is shared by every DM_Control instance and not only this one.
        /// </summary>
        private static bool keyProcessing = false;
        public void OnRemoteKeyPressed(object sender, ParameterEventArgs eventArgs)
        {
            // A press that arrives while another is being handled is dropped, not queued.
            if (keyProcessing)
                return;

            // An empty parameter array is ignored without triggering any event.
            if (eventArgs.Parameters.Length > 0)
            {
                // The flag is set before the device lookup, and it is cleared when this block ends,
                // also when it throws.
                keyProcessing = true;
                try
                {
                    // Parameter 0 must be a boxed SelmetraKeyID; the cast throws otherwise, and
                    // the finally block below still clears the flag.
                    SelmetraKeyID key = (SelmetraKeyID)eventArgs.Parameters.GetObject(0);

                    DeviceConfiguration deviceConfiguration  = DM_ComponentContainer.DeviceConfiguration;
                    ISelmetraDevice device = (ISelmetraDevice)deviceConfiguration.GetDevice (ActiveDeviceId);

                    bool scheduled = false;
                    // In concurrent key mode with a repeater present, the key is handed to the
                    // repeater's schedule, and no ready or failed event is triggered here.
                    if (device.KeyMode == SelmetraDeviceKeyMode.Concurrent)
                    {
                        var repeater = device.Repeater;
                        if (repeater != null)
                        {
                            repeater.ScheduleKeyPress(key);
                            scheduled = true;
                        }
                    }

                    // This path is taken when the device is not in concurrent mode or has no
                    // repeater. The key is then uploaded directly, and the result is reported.
                    if (!scheduled)
                    {
                        var success = device.UploadKeyPress(key);

                        // The boolean result of the upload selects KeyPressedReadyEvent or
                        // KeyPressedFailedEvent, and neither event carries arguments.
                        var eventID = success ? EventID.KeyPressedReadyEvent : EventID.KeyPressedFailedEvent;

                        this.ControlCenter.EventControl.TriggerEvent(eventID.ToString(), SubsystemId.DeviceManagementSubsystem, null);
                    }
                }
                finally
                {
                    // Clearing the flag allows the next key press.
                    keyProcessing = false;
                }
            }
        }
        #endregion
    }
}
