/*
 * Stores incoming measurement packets as snapshots and moves snapshots and recordings between the
 * device, an FTP server, downloaded reports and export files. The constructor binds each handler
 * to a named control-center event, plus a messenger registration for failed downloads. Handlers
 * share state: replay and logging mirror the flags of the latest packet, parentSnapshot holds the
 * first snapshot of a running replay or logging sequence, and dataLogFile lives from a valid
 * start-logging event until the stop event. Recording downloads land in a temporary directory and
 * are passed on as an open-from-file event, and saves pick the export format from the file
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Selmetra.BuildingBlocks.Report;
using Selmetra.FTP;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.StorageControl.Classes;
using Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording;
using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;
using Selmetra.TORRAFEN.StorageControl.Components;
using Selmetra.TORRAFEN.StorageControl.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using CommunityToolkit.Mvvm.Messaging;
using Assertion = Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.StorageControl
{
    /*! \if Documentation_SourceCode */
    public sealed class SC_Control : Subsystem, IStorageControlSubsystem
    {
        /// <summary>
        /// The constructor asserts that the ID it receives equals this value, and every event and
        /// message this class raises names it as the sender.
        /// </summary>
        private const string SUBSYSTEM_ID = "StorageControlSubsystem";
        /// <summary>
        /// Compared with the lower-cased result of Path.GetExtension, so the value has to keep its
        /// leading dot and stay lower case; it is also appended to paths whose extension maps to no
        /// export mode.
        /// </summary>
        private const string ExtTorrafen = ".torrafen";
        /// <summary>
        /// Selects the CSV export in GetSaveSnapshotMode; the same dot and case rule applies as for
        /// the constant above.
        /// </summary>
        private const string ExtCsv = ".csv";

        /// <summary>
        /// Ends any replay or logging sequence: with parentSnapshot null, the next packet gets
        /// ReplayID 0, and packets with a negative index are dropped until a new parent is set.
        /// Called when a download finishes or fails, so a stale parent does not link snapshots from
        /// a later download. dataLogFile is left as it is.
        /// </summary>
        private void Reset()
        {
            replay = false;
            logging = false;
            parentSnapshot = null;
        }

        /// <summary>
        /// Handed to each new open-from-file helper in OnOpenFromFile; the constructor sets it to
        /// null, so previews depend on a caller assigning it.
        /// </summary>
        public IPreviewData PreviewGenerator { get; set; }

        /// <summary>
        /// Overwritten from every packet that carries snapshot info. replay decides whether the
        /// First and Last flags move parentSnapshot, and logging decides whether the UI hears about
        /// each stored snapshot or only when logging stops.
        /// </summary>
        private bool replay = false, logging = false;
        /// <summary>
        /// Non-null only between a start-logging event that has two parameters, non-null reading
        /// IDs and an existing parentSnapshot, and the next stop-logging event; update events are
        /// ignored while it is null.
        /// </summary>
        private LogDataFile dataLogFile;
        /// <summary>
        /// Set from the snapshot stored for the first packet of a replay or logging sequence. Its
        /// SnapshotId becomes the ReplayID of every following packet, and stop-logging writes the
        /// logged readings into it. Cleared by the Last flag, Reset, stop-logging and
        /// stop-waveform-logging.
        /// </summary>
        private Snapshot parentSnapshot = null;
        /// <summary>
        /// Logger for this class; OnDataPacket and the save path log failures through it instead of
        /// rethrowing them.
        /// </summary>
        readonly ILogger log = Log.ForContext<SC_Control>();
        /// <summary>
        /// Gates the extra debug lines in DownloadFtpRecordings; as a readonly field set to true,
        /// those lines are always written.
        /// </summary>
        private readonly bool recordingdebugenabled = true;

        /// <summary>
        /// Builds the component container and registers the event observers. Storage is not touched
        /// here, so the handlers are the first code to reach DataStorage.
        /// </summary>
        public SC_Control(string subsystemID, ISubsystemContainer subsystemContainer, IControlCenter controlCenter) :
            base(subsystemID, subsystemContainer, controlCenter)
        {
            // An ID other than the constant fails the assertion, because the constant is also used
            // as the sender of every event this class triggers.
            Assertion.Assert.IsTrue(subsystemID == SUBSYSTEM_ID, "SubsystemID invalid");

            // Both properties cast the base values with as; if either cast gives null, this
            // constructor assigns no component container.
            if ((TORRAFEN_SubsystemContainer != null) && (TORRAFEN_ControlCenter != null))
            {
                ComponentContainer = new SC_ComponentContainer(TORRAFEN_SubsystemContainer, TORRAFEN_ControlCenter);
            }

            // Cleared explicitly; OnOpenFromFile passes this value through unchanged.
            PreviewGenerator = null;

            // Define event observers

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "CheckDataLogfileEventObserver", EventID.CheckDataLogfile.ToString(), OnCheckDataLogfile, EventDispatcher);

            // Each observer name joins the subsystem ID and a label with '::', and every handler
            // is run through EventDispatcher. The same pattern repeats for each event below.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "DataPacketEventObserver", EventID.NewDataPacketEvent.ToString(), OnDataPacket, EventDispatcher);

            // A finished download resets the sequence state through OnDownloadReady;
            // DownloadFtpRecordings itself triggers this event on its error paths.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "DownloadReadyEventObserver", EventID.DownloadReadyEvent.ToString(), OnDownloadReady, EventDispatcher);

            // The three data-logging events drive dataLogFile: start creates it, update appends
            // readings, and stop writes the readings into parentSnapshot and disposes it.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "StartDataLoggingEventObserver", EventID.StartDataLoggingEvent.ToString(), OnStartDataLogging, EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "StopDataLoggingEventObserver", EventID.StopDataLoggingEvent.ToString(), OnStopDataLogging, EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "UpdateDataLoggingEventObserver", EventID.UpdateDataLoggingEvent.ToString(), OnUpdateDataLogging, EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "StopWaveformLoggingEventObserver", EventID.StopWaveformLoggingEvent.ToString(), OnStopWaveformLogging, EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "OpenFromFileEventObserver", EventID.OpenFromFileEvent.ToString(), OnOpenFromFile, EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "SaveToDatabaseEventObserver", EventID.SaveToDatabaseEvent.ToString(), OnSaveToDatabase, EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "SaveToFileEventObserver", EventID.SaveToFileEvent.ToString(), OnSaveToFile, EventDispatcher);

            // Recording downloads over FTP go through DownloadFtpRecordings, which can in turn
            // raise a range dialog event, progress events and an open-from-file event.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "DownloadFTPRecordingsEventObserver", EventID.DownloadFTPRecordings.ToString(), this.DownloadFtpRecordings, EventDispatcher);

            // Deletes snapshots still marked unsaved and then raises the matching done event.
            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "DeleteUnsavedSnapshotsEvent", EventID.DeleteUnsavedSnapshotsAndExitEvent.ToString(), DeleteUnsavedSnapshotsAndExit, EventDispatcher);

            ControlCenter.EventControl.CreateObserver(subsystemID + "::" + "DatabaseVaccumEvent", EventID.DatabaseVaccumEvent.ToString(), OnDatabaseVacuum, EventDispatcher);

            // A downloaded report becomes one master snapshot plus one snapshot per PNG file in
            // OnReportDownloaded.
            ControlCenter.EventControl.CreateObserver($"{subsystemID}::DownloadReportFilesReady", EventID.ReportDownloadedEvent.ToString(), OnReportDownloaded, EventDispatcher);

            // Download failures arrive as a messenger message rather than an event; the handler
            // resets state just as a finished download does. The messenger holds this instance
            // only weakly.
            WeakReferenceMessenger.Default.Register<DownloadFailedMsg>(this, OnDownloadFailed);

            log.Debug("Constructed");
        }

        /// <summary>
        /// Typed view of the base container; as returns null when the base object does not
        /// implement the richer interface.
        /// </summary>
        public TORRAFEN_ISubsystemContainer TORRAFEN_SubsystemContainer
        {
            get { return SubsystemContainer as TORRAFEN_ISubsystemContainer; }
        }

        public TORRAFEN_IControlCenter TORRAFEN_ControlCenter
        {
            get { return ControlCenter as TORRAFEN_IControlCenter; }
        }

        public SC_IComponentContainer SC_ComponentContainer
        {
            get { return ComponentContainer as SC_IComponentContainer; }
        }

        /// <summary>
        /// Shortcut to the storage owned by the component container; most handlers reach the same
        /// object through SC_ComponentContainer.DataStorage directly.
        /// </summary>
        public IDataStorage DataStorage
        {
            get { return SC_ComponentContainer.DataStorage; }
        }

        #region Test functions

        /// <summary>
        /// Runs storage maintenance synchronously and then announces completion with null
        /// arguments, so a waiting caller learns only that the work finished.
        /// </summary>
        public void OnDatabaseVacuum(object sender, ParameterEventArgs eventArgs)
        {
            SC_ComponentContainer.DataStorage.DoMaintanance();
            ControlCenter.EventControl.TriggerEvent(EventID.DatabaseVaccumDoneEvent.ToString(), SUBSYSTEM_ID, null);
        }

        #endregion


        #region Event handlers

        /// <summary>
        /// Turns one data packet into stored records: a snapshot first, then its screen, up to
        /// sixteen waveforms and the setup, all attached to that snapshot. Packet items are
        /// optional and looked up by fixed string keys; anything missing stays null and is skipped,
        /// except the screen. Afterwards it moves parentSnapshot for replay sequences and raises
        /// logging events for logging sequences. Any exception is logged as a warning and the rest
        /// of the packet is lost.
        /// </summary>
        public void OnDataPacket(object sender, ParameterEventArgs eventArgs)
        {
            // The as cast yields null for a missing or mistyped argument; the first TryGetValue
            // then throws inside the try, and the outer catch logs it.
            IDataPacket<object> dataPacket = eventArgs.Parameters.GetObject(0) as IDataPacket<object>;

            try
            {
                // Reused as the out target for every lookup below.
                object dpItem; //all the data taken from event

                SelmetraSnapShotInfo snapShotInfo = null;
                // Without this item nothing is stored at all, because the storage block further
                // down requires snapShotInfo.
                if (dataPacket.TryGetValue("SnapShotInfo", out dpItem))
                {
                    snapShotInfo = (SelmetraSnapShotInfo)dpItem;

                    // Set before the snapshot is stored, so the stored record points at the
                    // running sequence. Example: with parentSnapshot.SnapshotId 42 the packet gets
                    // ReplayID 42; with no running sequence it gets 0.
                    snapShotInfo.ReplayID = parentSnapshot != null ? parentSnapshot.SnapshotId : 0;
                    replay = snapShotInfo.Replay;
                    // These two flags persist across packets and steer the tail of this method and
                    // the data-logging handlers.
                    logging = snapShotInfo.Logging;

                    // A negative index with no running sequence is dropped before anything is
                    // stored. Example: Index -1 after Reset returns here, while Index -1 with a
                    // replay parent set is stored as part of that replay.
                    if (snapShotInfo.Index < 0 && parentSnapshot == null)
                    {
                        return;
                    }
                }

                // Each lookup follows the same pattern: a missing key leaves the variable null,
                // while a value of another type makes the cast throw, and the outer catch then
                // discards the whole packet.
                SelmetraSetup setup = null;
                if (dataPacket.TryGetValue("Setup", out dpItem))
                {
                    setup = (SelmetraSetup)dpItem;
                }

                SelmetraScreen selmetraScreen = null;
                if (dataPacket.TryGetValue("Screen", out dpItem))
                {
                    selmetraScreen = (SelmetraScreen)dpItem;
                }

                // Channel A items are the live trace, the persistence trace and the reference
                // trace; B, C and D below repeat the same three keys.
                SelmetraWaveform selmetraWaveform1A = null;
                if (dataPacket.TryGetValue("WaveformA", out dpItem))
                {
                    selmetraWaveform1A = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1APersistence = null;
                if (dataPacket.TryGetValue("WaveformAPersistence", out dpItem))
                {
                    selmetraWaveform1APersistence = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1AReference = null;
                if (dataPacket.TryGetValue("WaveformAReference", out dpItem))
                {
                    selmetraWaveform1AReference = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1B = null;
                if (dataPacket.TryGetValue("WaveformB", out dpItem))
                {
                    selmetraWaveform1B = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1BPersistence = null;
                if (dataPacket.TryGetValue("WaveformBPersistence", out dpItem))
                {
                    selmetraWaveform1BPersistence = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1BReference = null;
                if (dataPacket.TryGetValue("WaveformBReference", out dpItem))
                {
                    selmetraWaveform1BReference = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1C = null;
                if (dataPacket.TryGetValue("WaveformC", out dpItem))
                {
                    selmetraWaveform1C = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1CPersistence = null;
                if (dataPacket.TryGetValue("WaveformCPersistence", out dpItem))
                {
                    selmetraWaveform1CPersistence = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1CReference = null;
                if (dataPacket.TryGetValue("WaveformCReference", out dpItem))
                {
                    selmetraWaveform1CReference = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1D = null;
                if (dataPacket.TryGetValue("WaveformD", out dpItem))
                {
                    selmetraWaveform1D = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1DPersistence = null;
                if (dataPacket.TryGetValue("WaveformDPersistence", out dpItem))
                {
                    selmetraWaveform1DPersistence = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveform1DReference = null;
                if (dataPacket.TryGetValue("WaveformDReference", out dpItem))
                {
                    selmetraWaveform1DReference = (SelmetraWaveform)dpItem;
                }

                // The trend readings map to channels A to D in order; the fourth uses the key
                // ending in D rather than 4.
                SelmetraWaveform selmetraWaveformTrend1 = null;
                if (dataPacket.TryGetValue("TrendTraceReading1", out dpItem))
                {
                    selmetraWaveformTrend1 = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveformTrend2 = null;
                if (dataPacket.TryGetValue("TrendTraceReading2", out dpItem))
                {
                    selmetraWaveformTrend2 = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveformTrend3 = null;
                if (dataPacket.TryGetValue("TrendTraceReading3", out dpItem))
                {
                    selmetraWaveformTrend3 = (SelmetraWaveform)dpItem;
                }

                SelmetraWaveform selmetraWaveformTrend4 = null;
                if (dataPacket.TryGetValue("TrendTraceReadingD", out dpItem))
                {
                    selmetraWaveformTrend4 = (SelmetraWaveform)dpItem;
                }

                // Packets without snapshot info end here having stored nothing, even when they
                // carry waveforms or a setup.
                if (snapShotInfo != null) //when it is here, there are lots of items there
                {
                    Snapshot snapShot;

                    // The snapshot is stored before its children because every child call below
                    // takes it as the owner; if storage hands back null, no children are stored
                    // and no UI message is sent.
                    SC_ComponentContainer.DataStorage.StoreSnapshot(snapShotInfo, out snapShot); //store first item

                    try
                    {
                        if (snapShot != null)
                        {
                            // Stored without a null check, so a packet lacking a screen still
                            // passes null to storage; any exception thrown here skips all
                            // remaining items through the catch below.
                            SC_ComponentContainer.DataStorage.StoreScreen(selmetraScreen, snapShot);

                            if (selmetraWaveform1A != null)
                            {
                                // Only the live channel A trace has its own try, so its failure is
                                // logged with the '3:' prefix and the other items are still
                                // stored; a failure in any later store call jumps to the '1:'
                                // catch and skips everything after it.
                                try
                                {
                                    SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1A, snapShot,
                                        SourceChannelID.InputA);
                                }
                                catch (Exception e1)
                                {
                                    log.Warning("3:" + e1.Message);

                                }
                            }

                            // Persistence and reference traces are filed under the same channel as
                            // the live trace.
                            if (selmetraWaveform1APersistence != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1APersistence, snapShot,
                                    SourceChannelID.InputA);
                            }

                            if (selmetraWaveform1AReference != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1AReference, snapShot,
                                    SourceChannelID.InputA);
                            }

                            if (selmetraWaveform1B != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1B, snapShot,
                                    SourceChannelID.InputB);
                            }

                            if (selmetraWaveform1BPersistence != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1BPersistence, snapShot,
                                    SourceChannelID.InputB);
                            }

                            if (selmetraWaveform1BReference != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1BReference, snapShot,
                                    SourceChannelID.InputB);
                            }

                            if (selmetraWaveform1C != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1C, snapShot,
                                    SourceChannelID.InputC);
                            }

                            if (selmetraWaveform1CPersistence != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1CPersistence, snapShot,
                                    SourceChannelID.InputC);
                            }

                            if (selmetraWaveform1CReference != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1CReference, snapShot,
                                    SourceChannelID.InputC);
                            }

                            if (selmetraWaveform1D != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1D, snapShot,
                                    SourceChannelID.InputD);
                            }

                            if (selmetraWaveform1DPersistence != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1DPersistence, snapShot,
                                    SourceChannelID.InputD);
                            }

                            if (selmetraWaveform1DReference != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveform1DReference, snapShot,
                                    SourceChannelID.InputD);
                            }

                            if (selmetraWaveformTrend1 != null)
                            {
                                // Trend traces reuse the channel IDs, so storage receives them
                                // under the same channels as the live traces of A to D.
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveformTrend1, snapShot, SourceChannelID.InputA);
                            }

                            if (selmetraWaveformTrend2 != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveformTrend2, snapShot, SourceChannelID.InputB);
                            }

                            if (selmetraWaveformTrend3 != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveformTrend3, snapShot, SourceChannelID.InputC);
                            }

                            if (selmetraWaveformTrend4 != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreWaveform(selmetraWaveformTrend4, snapShot, SourceChannelID.InputD);
                            }


                            // The setup is stored last, after all waveforms.
                            if (setup != null)
                            {
                                SC_ComponentContainer.DataStorage.StoreSetup(setup, snapShot);
                            }

                            // Single snapshots update the UI at once; during logging the UI is
                            // told once, when OnStopDataLogging sends the parent snapshot.
                            if (!logging)
                            {
                                WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.One(snapShot));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Catches failures from screen, waveform and setup storage; the replay and
                        // logging steps below still run with whatever snapShot holds.
                        log.Warning("1:" + e.Message);
                    }

                    // For replays, First makes the stored snapshot the parent of later packets and
                    // Last ends the sequence. A packet flagged both First and Last leaves
                    // parentSnapshot null, and a null snapShot on a First packet also leaves it
                    // null.
                    if (replay)
                    {
                        try
                        {
                            if (snapShotInfo.First)
                            {
                                parentSnapshot = snapShot;
                            }

                            if (snapShotInfo.Last)
                            {
                                parentSnapshot = null;
                            }
                        }
                        catch (Exception e2)
                        {
                            log.Warning("2:" + e2.Message);
                        }
                    }

                    // For logging, the first packet sets the parent and raises an info event
                    // carrying it: waveform-logging info when the packet is also a replay,
                    // data-logging info otherwise. Later replay packets each raise an
                    // update-waveform event with their own snapshot, and later non-replay packets
                    // raise nothing here.
                    if (logging)
                    {
                        if (snapShotInfo.First)
                        {
                            parentSnapshot = snapShot;

                            // eventArgs is reused as a local; the incoming arguments are not
                            // needed past this point.
                            eventArgs = new ParameterEventArgs(parentSnapshot);

                            //moveTo log-event
                            ControlCenter.EventControl.TriggerEvent(
                                snapShotInfo.Replay
                                    ? EventID.UpdateWaveformLoggingInfoEvent.ToString()
                                    : EventID.UpdateDataLoggingInfoEvent.ToString(), SUBSYSTEM_ID, eventArgs);
                        }
                        else if (snapShotInfo.Replay)
                        {
                            // The snapshot is wrapped in an object array here, unlike the First
                            // case, which passes the snapshot straight to the constructor.
                            eventArgs = new ParameterEventArgs(new Object[] { snapShot });

                            //moveTo log-event
                            ControlCenter.EventControl.TriggerEvent(EventID.UpdateWaveformLoggingEvent.ToString(),
                                SUBSYSTEM_ID, eventArgs);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Covers the packet cast, the item casts, snapshot storage and the logging events;
                // the warning text carries only the exception message.
                log.Warning("OnDataPacket exception:" + e.Message);
            }

            // Skipped when a packet is dropped at the negative-index check, since that return
            // leaves the method early.
            log.Debug("OnRawDataPacket");
        }

        /// <summary>
        /// Messenger callback for a failed download; clears replay, logging and parentSnapshot so
        /// the next download starts fresh.
        /// </summary>
        public void OnDownloadFailed(object sender, DownloadFailedMsg msg)
        {
            Reset();
        }

        /// <summary>
        /// Event callback for a finished download, including the error cases in
        /// DownloadFtpRecordings that trigger it; performs the same reset.
        /// </summary>
        public void OnDownloadReady(object sender, ParameterEventArgs eventArgs)
        {
            Reset();
        }

        #region Data logging

        /// <summary>
        /// Handles a log data file left on disk. The user is asked whether to import it; on yes,
        /// the snapshot whose ID the file records is loaded, filled from the file, saved and
        /// announced to the UI. The file is then deleted whatever the answer and whether or not the
        /// import worked, so the question comes up once per leftover file.
        /// </summary>
        public void OnCheckDataLogfile(object sender, ParameterEventArgs eventArgs)
        {
            if (LogDataFile.Exists())
            {
                if (ControlCenter.MessageControl.HandleMessage(SUBSYSTEM_ID, MessageID.LogDataDetected.ToString(),
                        MessageButtons.YesNo, MessageIcon.Warning, true) == MessageResult.Yes)
                {
                    // The target snapshot is identified by the ID stored in the file itself, not
                    // by parentSnapshot.
                    long snapshotID = LogDataFile.SnapshotID();

                    try
                    {
                        // A null result means no snapshot was found for that ID; nothing is
                        // imported and no error is shown, but the file is still deleted below.
                        Snapshot currentSnapshot = SC_ComponentContainer.DataStorage.GetFatSnapshot(snapshotID);

                        if (currentSnapshot != null)
                        {
                            LogDataFile.ReadData(currentSnapshot, log);

                            // Persisted before notifying, so the UI is told about data that
                            // storage already holds.
                            SC_ComponentContainer.DataStorage.SaveChanges();
                            WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.One(currentSnapshot));
                        }
                    }
                    catch (Exception e)
                    {
                        // An import failure is reported to the user and logged, and the deletion
                        // below still runs.
                        ControlCenter.MessageControl.ReportMessage(SUBSYSTEM_ID,
                            MessageID.LogDataImportFailed.ToString(), true);
                        log.Warning(e, "Unable to import log data");
                    }
                }

                // Runs on both the yes and the no path, after any import attempt.
                try
                {
                    LogDataFile.Delete();
                }
                catch (Exception e)
                {
                    ControlCenter.MessageControl.ReportMessage(SUBSYSTEM_ID,
                        MessageID.LogDataDeleteFailed.ToString(), true);
                    log.Warning(e, "Unable to delete log data");
                }
            }
        }

        /// <summary>
        /// Expects exactly two parameters, of which only index 1, the reading IDs, is read. Logging
        /// starts only if a parent snapshot already exists, which the first packet of a logging
        /// sequence sets in OnDataPacket, so that packet has to arrive before this event. With any
        /// other parameter count dataLogFile is set to null, so later update and stop events do
        /// nothing.
        /// </summary>
        public void OnStartDataLogging(object sender, ParameterEventArgs eventArgs)
        {
            if ((eventArgs != null) && (eventArgs.Parameters != null) && eventArgs.Parameters.Length == 2)
            {
                // The direct cast throws for a value of another type; this method has no catch, so
                // the exception goes back to the event dispatch.
                SelmetraReadingID[] readingIDs = (SelmetraReadingID[])eventArgs.Parameters.GetObject(1);

                if ((readingIDs != null) && (parentSnapshot != null))
                {
                    //create a new out file
                    dataLogFile = new LogDataFile();
                    // The new file is bound to the current parent and to the readings that update
                    // events will supply.
                    dataLogFile.Start(parentSnapshot, readingIDs);
                }
            }
            else
            {
                dataLogFile = null;
            }
        }

        /// <summary>
        /// Finishes a logging run: stops the file, copies its readings into the parent snapshot,
        /// saves, tells the UI, then clears the parent and disposes the file. Without an active
        /// dataLogFile nothing happens, which also covers start events that were ignored.
        /// </summary>
        public void OnStopDataLogging(object sender, ParameterEventArgs eventArgs)
        {
            if (dataLogFile != null)
            {
                dataLogFile.Stop();
                // Reads through the static LogDataFile entry point, the same one used for leftover
                // files in OnCheckDataLogfile, after the instance has been stopped.
                LogDataFile.ReadData(parentSnapshot, log);

                SC_ComponentContainer.DataStorage.SaveChanges();
                WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.One(parentSnapshot));

                //close the logfile
                parentSnapshot = null;
                // Disposed only after the data has been read and saved; the field is then nulled,
                // so a second stop event does nothing.
                dataLogFile.Dispose();
                dataLogFile = null;
            }
        }

        /// <summary>
        /// Parameter 0 holds the readings as a map from reading ID to value; they are written only
        /// while a log file is active, and a null map is ignored.
        /// </summary>
        public void OnUpdateDataLogging(object sender, ParameterEventArgs eventArgs)
        {
            if (eventArgs != null && eventArgs.Parameters != null && eventArgs.Parameters.Length >= 1)
            {
                // The direct cast throws on a value of another type, and this method has no catch.
                IValueMap<SelmetraReadingID, double> readings = (IValueMap<SelmetraReadingID, double>)eventArgs.Parameters.GetObject(0);

                if (readings != null && dataLogFile != null)
                {
                    dataLogFile.LogData(readings);
                }
            }
        }

        /// <summary>
        /// Ends a waveform logging run by dropping the parent; later packets with a negative index
        /// are then discarded until a new parent is set.
        /// </summary>
        public void OnStopWaveformLogging(object sender, ParameterEventArgs eventArgs)
        {
            parentSnapshot = null;
        }

        #endregion

        #region SelmetraView functions

        /// <summary>
        /// Removes snapshots still flagged as unsaved, then raises the done event, which fires even
        /// if nothing was deleted.
        /// </summary>
        public void DeleteUnsavedSnapshotsAndExit(object sender, ParameterEventArgs eventArgs)
        {
            SC_ComponentContainer.DataStorage.DeleteUnsavedSnapshots();

            ControlCenter.EventControl.TriggerEvent(EventID.DeleteUnsavedSnapshotsAndExitDoneEvent.ToString(), SUBSYSTEM_ID, null);
        }

        /// <summary>
        /// Downloads device recordings over FTP. Parameters are 0: list of recording paths, 1:
        /// host, 2: user name, 3: password, and optionally 4: index of the first data file and 5:
        /// number of data files. For each recording the info file is read, and one with too many
        /// data files raises a range dialog event instead of downloading. Otherwise files go into a
        /// temporary directory, progress is reported, and the downloaded .fvr files are passed on
        /// in an open-from-file event. Any other parameter count does nothing.
        /// </summary>
        public void DownloadFtpRecordings(object sender, ParameterEventArgs eventArgs)
        {
            log.Debug("SC_Control::DownloadFTPRecordings - **START**");

            if (eventArgs != null && eventArgs.Parameters != null)
            {
                if (eventArgs.Parameters.Length == 4 ||eventArgs.Parameters.Length == 6 )
                {
                    // One client serves every recording in the request, so host and credentials
                    // are set once.
                    SimpleFTPClient ftpClient = new SimpleFTPClient();

                    // Both stay zero when only four parameters arrive, which requests the whole
                    // recording.
                    int firstFileToDownload = 0;
                    int numFilesToDownload = 0;

                    if (eventArgs.Parameters.Length == 6)
                    {
                        firstFileToDownload = eventArgs.Parameters.GetInt(4);
                        numFilesToDownload = eventArgs.Parameters.GetInt(5);
                    }

                    // -1 disables splitting, so a request that already names a file range is never
                    // split again; otherwise the threshold comes from the recording utilities.
                    // Example: with 6 parameters and 10 files the value is -1, with 4 parameters
                    // it is the configured threshold.
                    int splitRecordingFiles = numFilesToDownload > 0 ? -1 : PrismRecordingUtils.SplitRecordingFiles();

                    List<string> recordings = (List<string>)eventArgs.Parameters.GetObject(0);

                    ftpClient.Host = eventArgs.Parameters.GetString(1);
                    ftpClient.Username = eventArgs.Parameters.GetString(2);
                    ftpClient.Password = eventArgs.Parameters.GetString(3);

                    // Host, user and password, each followed by a semicolon; the split path puts
                    // this in front of the recording path as the first entry of the range list.
                    string ftpFolderAsString = eventArgs.Parameters.GetString(1) + ";" + eventArgs.Parameters.GetString(2) + ";" + eventArgs.Parameters.GetString(3) + ";";

                    if (recordingdebugenabled)
                        log.Debug("SC_Control::DownloadFTPRecordings - going download files from " + ftpClient.Host);

                    // All recordings in the request share one temporary directory, and the using
                    // block disposes it when the method leaves the block, including through the
                    // early returns below.
                    using (var folder = TempDirectory.Create())
                    {
                        foreach (string recording in recordings)
                        {
                            //workaroud - we have to deal with list that contains all recordings and optionaly list names of recordings
                            string[] items = recording.Split(';');
                            // An entry is either a bare path or 'path;list name'. Only exactly two
                            // parts are split, so an entry with more semicolons is kept whole as
                            // the path. Example: '/data/rec1/meterrecord.fvr;Morning' gives that
                            // path and the list name 'Morning'.
                            string recordingFolder = items.Length == 2 ? items[0] : recording;
                            string recordingListName = items.Length == 2 ? items[1] : null;

                            // Stays null unless the info file supplies a file list; a null list is
                            // passed to StartDownloadDirectory as is.
                            List<string> filesToDownload = null;

                            // Zero means the size is not yet known; it is filled from the info
                            // file or, failing that, from the server below.
                            long totalbytes = 0;

                            String recordingDataFolder = folder.Path;

                            // The remote folder is built from the segments between the first and
                            // the last one, skipping empty segments. Example:
                            // '/data/rec1/meterrecord.fvr' splits into '', 'data', 'rec1' and
                            // 'meterrecord.fvr', giving '/data/rec1'. A path without '/' gives an
                            // empty remote folder.
                            string[] folders = recordingFolder.Split('/');

                            string remoteFolder = "";

                            for (int i = 1; i < folders.Length - 1; i++)
                            {
                                if (folders[i] != "")
                                    remoteFolder += "/" + folders[i];
                            }

                            // The local subfolder is named after the segment just before the file
                            // name, 'rec1' in the example above; for a path without '/', files go
                            // straight into the temporary directory.
                            if (folders.Length > 1)
                            {
                                recordingDataFolder = Path.Combine(folder.Path, folders[(folders.Length) - 2]);

                                if (recordingdebugenabled)
                                    log.Debug("SC_Control::DownloadFTPRecordings - Creating folder " + recordingDataFolder);

                                Directory.CreateDirectory(recordingDataFolder);
                            }

                            // Starts as OK; only a failed info load or a needed split changes it.
                            PrismRecordingUtils.LoadingResult result = PrismRecordingUtils.LoadingResult.LR_OK;

                            // The suffix test ignores case and picks the meter or the scope
                            // reader; a path ending in neither skips both and relies on the
                            // directory size below.
                            if (recordingFolder.ToLower().EndsWith("meterrecord.fvr"))
                            {
                                PrismMeterRecordingInfoFile meterRecording = null;


                                if (recordingdebugenabled)
                                    log.Debug("SC_Control::DownloadFTPRecordings - going download meter recording" + recordingFolder);

                                try
                                {
                                    // The remote folder ends in '/' and the local output folder in
                                    // '\'.
                                    meterRecording = new PrismMeterRecordingInfoFile
                                    {
                                        RecordingName = recordingListName,
                                        DataFolder = remoteFolder + "/",
                                        OutputDataFolder = recordingDataFolder + "\\"
                                    };

                                    // Init reads the recording's info through the FTP client. A
                                    // false result or an exception marks the recording invalid, so
                                    // neither the split nor the download branch runs and the size
                                    // check below falls back to the remote directory size.
                                    if (!meterRecording.Init(ftpClient))
                                    {
                                        if (recordingdebugenabled)
                                            log.Debug("SC_Control::DownloadFTPRecordings - No meter recording info file found in " + recordingDataFolder);

                                        result = PrismRecordingUtils.LoadingResult.LR_INVALID;
                                    }
                                }
                                catch (Exception e)
                                {
                                    log.Error("SC_Control::DownloadFTPRecordings - Error when trying load info files in " + recordingDataFolder + " error:" + e.Message);
                                    result = PrismRecordingUtils.LoadingResult.LR_INVALID;
                                }

                                // A split is offered only when loading worked, splitting is
                                // enabled and channel A has more data files than the threshold.
                                // Example: a threshold of 20 with 45 files needs a split, while
                                // exactly 20 files does not.
                                if (result == PrismRecordingUtils.LoadingResult.LR_OK && splitRecordingFiles > -1 && meterRecording.DataFilesChannelA.Count > splitRecordingFiles )
                                {
                                    result = PrismRecordingUtils.LoadingResult.LR_NEEDSPLIT;

                                    if (recordingdebugenabled)
                                        log.Debug("SC_Control::DownloadFTPRecordings - Check if we need split files - YES WE NEED");

                                    List<string> listTemp = new List<string>();

                                    // The list's first entry is the connection text followed by
                                    // the recording path; the range start times follow it.
                                    string ftpString = ftpFolderAsString + recordingFolder;

                                    listTemp.Add(ftpString);

                                    int idx = 0;

                                    if (recordingdebugenabled)
                                        log.Debug("SC_Control::DownloadFTPRecordings - Prepare list of all files with timestamps - START");

                                    // idx counts files within the current range and wraps at the
                                    // threshold, so the files at positions 0, threshold, twice the
                                    // threshold and so on each start a range. Example: a threshold
                                    // of 20 with 45 files gives ranges starting at files 0, 20 and
                                    // 40, so three start entries.
                                    foreach ( string fileName in meterRecording.DataFilesChannelA )
                                    {
                                        if (idx == 0)
                                        {
                                            string fullFileName = fileName;

                                            if (recordingdebugenabled)
                                                log.Debug("SC_Control::DownloadFTPRecordings - We are going add this file to output: " + fullFileName);

                                            // The start time comes from the file name: after
                                            // splitting on '-', fields 2, 3 and 4 are read as
                                            // year, month and day, and the first six characters of
                                            // field 5 as hour, minute and second. A name with
                                            // fewer fields or non-numeric text throws here,
                                            // outside the try above, and the exception leaves this
                                            // method.
                                            string[] fileParts = fullFileName.Split('-');

                                            if (recordingdebugenabled)
                                                log.Debug(String.Format("SC_Control::DownloadFTPRecordings - Get timestamp from parts. we have {0}", fileParts.Length));

                                            DateTime time = new DateTime(
                                                int.Parse(fileParts[2]),
                                                int.Parse(fileParts[3]),
                                                int.Parse(fileParts[4]),
                                                int.Parse(fileParts[5].Substring(0, 2)),
                                                int.Parse(fileParts[5].Substring(2, 2)),
                                                int.Parse(fileParts[5].Substring(4, 2))
                                                );

                                            if (recordingdebugenabled)
                                                log.Debug(String.Format("SC_Control::DownloadFTPRecordings - Get timestamp from parts. DONE. :{0}", time));

                                            // Formatted with the current culture, so the text in
                                            // the dialog follows the user's regional settings.
                                            listTemp.Add("Start: " + time.ToString(System.Globalization.CultureInfo.CurrentCulture));
                                        }

                                        idx++;

                                        if (idx == splitRecordingFiles)
                                            idx = 0;

                                    }

                                    if (recordingdebugenabled)
                                        log.Debug("SC_Control::DownloadFTPRecordings - Prepare list of all files with timestamps - DONE");

                                    /**************TRIGGER FIXED ID EVENT WITH PERAMETERS ***************/

                                    log.Debug("SC_Control::DownloadFTPRecordings - START SELECT RANGE DIALOG");

                                    // Arguments are the list, the range size and the value 1.
                                    ParameterEventArgs selmetraRecordingDialogEventArgs = new ParameterEventArgs(
                                        listTemp,
                                        splitRecordingFiles,
                                        1
                                        );

                                    // After this event the break leaves the loop over recordings,
                                    // so recordings later in the same request are not processed
                                    // and nothing is downloaded in this call.
                                    ControlCenter.EventControl.TriggerEvent(EventID.ShowRangesListEvent.ToString(), SUBSYSTEM_ID, selmetraRecordingDialogEventArgs);

                                    /********************************************************************/

                                    break;
                                }
                                else
                                    if (result == PrismRecordingUtils.LoadingResult.LR_OK && numFilesToDownload > -1)
                                {
                                    // Reached when loading worked and no split is needed; the
                                    // default numFilesToDownload of 0 passes the test. The info
                                    // file and the channel A combined file come first, and the
                                    // channel B one only for two-channel recordings.
                                    ftpClient.DownloadFile(recordingDataFolder, "meterrecord.fvr", remoteFolder + "/meterrecord.fvr", false);
                                    ftpClient.DownloadFile(recordingDataFolder, "chA-mrAllIn1", remoteFolder + "/chA-mrAllIn1", false);

                                    if (meterRecording.NumChannels == 2)
                                        ftpClient.DownloadFile(recordingDataFolder, "chB-mrAllIn1", remoteFolder + "/chB-mrAllIn1", false);

                                    // The first-file index and count narrow the data files; for a
                                    // four-parameter request both are 0.
                                    meterRecording.CheckDataFiles(firstFileToDownload, numFilesToDownload, recordingDataFolder);

                                    // The size and the file names from the info file drive the
                                    // size checks and the file list handed to the client.
                                    totalbytes = meterRecording.GetDataFilesSize();

                                    filesToDownload = meterRecording.GetDataFiles();
                                 }
                                }
                            else
                            {
                                // Scope recordings follow the same steps as meter recordings, with
                                // their own file names.
                                if (recordingFolder.ToLower().EndsWith("scoperecord.fvr"))
                                {

                                    PrismScopeRecordingInfoFile scopeRecording = null;

                                    try
                                    {
                                        if (recordingdebugenabled)
                                            log.Debug("SC_Control::DownloadFTPRecordings - going download scope recording" + recordingFolder);

                                        scopeRecording = new PrismScopeRecordingInfoFile
                                        {
                                            RecordingName = recordingListName,
                                            DataFolder = remoteFolder + "/",
                                            OutputDataFolder = recordingDataFolder + "\\"
                                        };

                                        if (recordingdebugenabled)
                                            log.Debug("SC_Control::DownloadFTPRecordings - Downloading scope recording info from  folder " + scopeRecording.DataFolder + " to folder " + scopeRecording.OutputDataFolder);


                                        if (!scopeRecording.Init(ftpClient))
                                        {
                                            log.Debug("No scope meter recording info file found in " + recordingDataFolder);
                                            result = PrismRecordingUtils.LoadingResult.LR_INVALID;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        log.Error("SC_Control::DownloadFTPRecordings - Error when trying load info files in " + recordingDataFolder + " error:" + e.Message);
                                        result = PrismRecordingUtils.LoadingResult.LR_INVALID;
                                    }

                                    // Same split test and range list as for meter recordings.
                                    if (result == PrismRecordingUtils.LoadingResult.LR_OK && splitRecordingFiles > -1 && scopeRecording.DataFilesChannelA.Count > splitRecordingFiles)
                                    {
                                        List<string> listTemp = null;

                                        result = PrismRecordingUtils.LoadingResult.LR_NEEDSPLIT;

                                        if (recordingdebugenabled)
                                            log.Debug("SC_Control::DownloadFTPRecordings - Check if we need split files - YES WE NEED");

                                        /**************TRIGGER FIXED ID EVENT WITH PERAMETERS ***************/
                                        listTemp = new List<string>();

                                        string ftpString = ftpFolderAsString + recordingFolder;

                                        listTemp.Add(ftpString);

                                        int idx = 0;

                                        foreach (string fileName in scopeRecording.DataFilesChannelA)
                                        {
                                            if (idx == 0)
                                            {
                                                string fullFileName = fileName;

                                                if (recordingdebugenabled)
                                                    log.Debug("SC_Control::DownloadFTPRecordings - We are going add this file to output: " + fullFileName);

                                                string[] fileParts = fullFileName.Split('-');

                                                if (recordingdebugenabled)
                                                    log.Debug(String.Format("SC_Control::DownloadFTPRecordings - Get timestamp from parts. we have {0}", fileParts.Length));

                                                // Unlike the meter case, the year comes from channel
                                                // A's begin time in the info file rather than from
                                                // field 2; month, day and time are parsed from the
                                                // name as before.
                                                DateTime time = new DateTime(
                                                    scopeRecording.ChannelAInfo.beginTime.time.Year,
                                                    int.Parse(fileParts[3]),
                                                    int.Parse(fileParts[4]),
                                                    int.Parse(fileParts[5].Substring(0, 2)),
                                                    int.Parse(fileParts[5].Substring(2, 2)),
                                                    int.Parse(fileParts[5].Substring(4, 2))
                                                    );

                                                if (recordingdebugenabled)
                                                    log.Debug(String.Format("SC_Control::DownloadFTPRecordings - Get timestamp from parts. DONE. :{0}", time));

                                                listTemp.Add("Start: " + time.ToString(System.Globalization.CultureInfo.CurrentCulture));
                                            }
                                            idx++;

                                            if (idx == splitRecordingFiles)
                                                idx = 0;

                                        }

                                        if (recordingdebugenabled)
                                            log.Debug("SC_Control::DownloadFTPRecordings - Prepare list of all files with timestamps - DONE");

                                        ParameterEventArgs selmetraRecordingDialogEventArgs = 
                                            new ParameterEventArgs(
                                                listTemp,
                                                splitRecordingFiles, 
                                                1
                                        );

                                        log.Debug("SC_Control::DownloadFTPRecordings - START SELECT RANGE DIALOG");

                                        ControlCenter.EventControl.TriggerEvent(EventID.ShowRangesListEvent.ToString(), SUBSYSTEM_ID, selmetraRecordingDialogEventArgs);
                                        
                                        /********************************************************************/

                                        break;
                                    }
                                    else
                                        if (result == PrismRecordingUtils.LoadingResult.LR_OK && numFilesToDownload > -1)
                                    {
                                            log.Debug("SC_Control::DownloadFTPRecordings - Downloading scope overview file info from  folder " + remoteFolder + " to folder " + recordingDataFolder);

                                            // Scope recordings use their own overview and combined
                                            // file names, and channel B is fetched only for two
                                            // channels.
                                            ftpClient.DownloadFile(recordingDataFolder, "scoperecord.fvr", remoteFolder + "/scoperecord.fvr", false);
                                            ftpClient.DownloadFile(recordingDataFolder, "chA-srAllIn1", remoteFolder + "/chA-srAllIn1", false);

                                            if (scopeRecording.NumChannels == 2)
                                                ftpClient.DownloadFile(recordingDataFolder, "chB-srAllIn1", remoteFolder + "/chB-srAllIn1", false);

                                            scopeRecording.CheckDataFiles(firstFileToDownload, numFilesToDownload, recordingDataFolder);

                                            totalbytes = scopeRecording.GetDataFilesSize();

                                            filesToDownload = scopeRecording.GetDataFiles();
                                        }
                                }
                             }

                            // Falls back to the server's size for the whole remote folder when the
                            // info file gave none, such as after an invalid load or for a path
                            // that is neither meter nor scope.
                            if (totalbytes == 0)
                            {
                                totalbytes = ftpClient.GetDirectorySize(remoteFolder);
                            }

                            // Integer division truncates. Example: 3,000,000 bytes gives 2, which
                            // is then compared with the configured maximum.
                            int size = (int)(totalbytes / 1024000);
                            long diskFreeSpace = FileUtils.GetDiskSpace(recordingDataFolder);

                            // Zero bytes, even after the fallback, is reported as a lost
                            // connection. The ready event, which this class also observes, resets
                            // the sequence state, and return ends the whole request, skipping any
                            // remaining recordings.
                            if (totalbytes == 0)
                            {
                                ControlCenter.MessageControl.ReportMessage(SUBSYSTEM_ID, MessageID.DeviceConnectionLost.ToString(), true);
                                ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString(), SUBSYSTEM_ID, null);
                                return;
                            }

                            // Each abort path below reports a message, raises the ready event and
                            // returns in the same way.
                            if (size > AppSettings.AppSettings.AppRegistryEntries.MaxFtpSize)
                            {
                                ControlCenter.MessageControl.ReportMessage(SUBSYSTEM_ID, MessageID.TooLargeDataToDownload.ToString(), true);
                                ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString(), SUBSYSTEM_ID, null);
                                return;
                            }

                            // The raw byte count is compared with the free space reported for the
                            // local folder.
                            if (totalbytes > diskFreeSpace)
                            {
                                ControlCenter.MessageControl.ReportMessage(SUBSYSTEM_ID, MessageID.DiskFull.ToString(), true);
                                ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString(), SUBSYSTEM_ID, null);
                                return;
                            }


                            bool asyncDownload = true;

                            // Reset before each recording, so progress is measured per recording.
                            ftpClient.DownloadCounter = 0;

                            if (asyncDownload)
                            {
                                int maxProgress = 100;
                                int currentProgess = 0;
                                // Example: 2,000,000 bytes gives 20,000 bytes per percent, so a
                                // counter of 150,000 maps to 7 percent.
                                double bytesPerPercent = totalbytes / 100.0;

                                // The first event reports 0, and the post-increment leaves
                                // currentProgess at 1, so the next event fires once the computed
                                // percent reaches 2.
                                ParameterEventArgs progressEventArgs = new ParameterEventArgs(
                                    new Progress(maxProgress, currentProgess++, true, false));

                                ControlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                    SUBSYSTEM_ID, progressEventArgs);

                                log.Debug("SC_Control::DownloadFTPRecordings - ftpClient starts downloading");

                                try
                                {
                                    ftpClient.TimeoutRW = 500;
                                    // Starts the download and returns while it runs; the loop
                                    // below watches it until IsDownloading turns false.
                                    ftpClient.StartDownloadDirectory(recordingDataFolder, remoteFolder, filesToDownload);

                                    // Polls without pausing; an event is raised only when the
                                    // integer percent rises, so a recording produces at most about
                                    // one hundred progress events.
                                    while (ftpClient.IsDownloading)
                                    {
                                        int newProgress = (int)(ftpClient.DownloadCounter / bytesPerPercent);
                                        
                                        if (newProgress > currentProgess)
                                        {
                                            currentProgess = newProgress;

                                            progressEventArgs = new ParameterEventArgs(
                                            new Progress(maxProgress, currentProgess, true, false));

                                            ControlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                                SUBSYSTEM_ID, progressEventArgs);
                                        }
                                    }

                                    // A failed download is reported and the ready event raised,
                                    // but the method goes on: the closing progress event is still
                                    // sent, and the file listing below yields nothing.
                                    if (!ftpClient.DownloadWasSucessfull)
                                    {
                                        log.Debug("SC_Control::DownloadFTPRecordings - MT downloading failed wit error :" + ftpClient.LastError.Message);
                                        ControlCenter.MessageControl.ReportMessage(SUBSYSTEM_ID, MessageID.DownloadFailed.ToString(), true);
                                        ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString(), SUBSYSTEM_ID, null);
                                    }

                                    // Closing progress event at the maximum, sent after success
                                    // and failure alike.
                                    progressEventArgs = new ParameterEventArgs(
                                        new Progress(
                                            maxProgress,
                                            maxProgress ,
                                            false,
                                            true));

                                    ControlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                        SUBSYSTEM_ID, progressEventArgs);
                                }
                                catch (Exception e)
                                {
                                    // An exception from the client is reported the same way as an
                                    // unsuccessful download; the file listing below then depends
                                    // on the client's DownloadWasSucessfull flag.
                                    log.Error("SC_Control::DownloadFTPRecordings - Error downloading from ftp. Exception " + e.Message);
                                    ControlCenter.MessageControl.ReportMessage(SUBSYSTEM_ID, MessageID.DownloadFailed.ToString(), true);
                                    ControlCenter.EventControl.TriggerEvent(EventID.DownloadReadyEvent.ToString(), SUBSYSTEM_ID, null);
                                }
                            }
                            else
                            {
                                ftpClient.DownloadDirectoryFiles(recordingDataFolder, remoteFolder, null);
                            }

                            // The local folder is listed only after a successful download;
                            // otherwise no open event is raised for this recording.
                            string[] files = ftpClient.DownloadWasSucessfull ? Directory.GetFiles(recordingDataFolder) : null;

                            List<string> fvrList = new List<string>();

                            if (files != null && files.Length > 0)
                            {
                                foreach (var item in files)
                                {
                                    // Only .fvr files are passed on, matched without regard to
                                    // case, each tagged with ';' and the list name; a null list
                                    // name concatenates as empty text, leaving a trailing ';'.
                                    if (item.ToLower().EndsWith(".fvr"))
                                        fvrList.Add(item + ";" + recordingListName );
                                }

                                // A request that named a file range forwards the first index and
                                // the count; otherwise only the list and 0 are sent. Both go out
                                // with the user-interface subsystem named as sender.
                                if (numFilesToDownload > 0)
                                {
                                    log.Debug(String.Format("SC_Control::DownloadFTPRecordings - Data downloaded, send event {0} firstFileIdx={1} numFiles = {2}", EventID.OpenFromFileEvent, firstFileToDownload, numFilesToDownload));

                                    ParameterEventArgs parameters = new ParameterEventArgs(fvrList, firstFileToDownload, numFilesToDownload, 1);

                                    ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFileEvent.ToString(), "UserInterfaceSubsystem", parameters);
                                }
                                else
                                {
                                    log.Debug(String.Format("SC_Control::DownloadFTPRecordings - Data downloaded, send event {0}", EventID.OpenFromFileEvent));
                                    
                                    ParameterEventArgs parameters = new ParameterEventArgs(fvrList, 0);

                                    ControlCenter.EventControl.TriggerEvent(EventID.OpenFromFileEvent.ToString(), "UserInterfaceSubsystem", parameters);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The master's comments come from the text of the first non-PNG file; a report without one
        /// gives an empty string.
        /// </summary>
        private static string GetMasterComments(QrReport report)
        {
            var qrMaster = report.Files.FirstOrDefault(a => !a.IsPng);
            if (qrMaster != null) return qrMaster.ContentAsString;

            return string.Empty;
        }

        /// <summary>
        /// Builds a child snapshot's comment from its file name: the first run of letters followed
        /// by digits is split into a type, which is translated, and a number. Example: 'A0.png'
        /// gives type 'A' and number '0', so the text is the translation of 'A', a space and '0'.
        /// With no such run, the file content as text is used instead. The result is then tagged
        /// with the master snapshot ID.
        /// </summary>
        private string GetFileComments(QrFile file, long masterSnapshotId)
        {
            //cleanup the filename to get the type A0 D2 C...
            string nameWithoutType;

            // Matches anywhere in the name, so 'scrD12' yields 'scrD' and '12', and only the first
            // match counts.
            var rx = new Regex(@"([a-zA-Z]+)(\d+)");
            var match = rx.Match(Path.GetFileNameWithoutExtension(file.Name));

            if (match.Success)
            {
                string type = match.Groups[1].Value;
                string n = match.Groups[2].Value;
                nameWithoutType = translator.Translate(type) + " " + n;
            }
            else
            {
                //just take the whole current value
                nameWithoutType = file.ContentAsString;
            }

            string comment = ExtraInfoTypeHelper.ReplaceComment(null, nameWithoutType);
            comment = ExtraInfoTypeHelper.ReplaceYorktownMasterSnapshotID(comment, masterSnapshotId);

            return comment;
        }

        /// <summary>
        /// Stores a downloaded report as one master snapshot with a default screen and the report
        /// text, then one snapshot per PNG file linked back to the master. It then writes the
        /// children's IDs into the master's comments and sends a single UI message for all of them.
        /// A null argument or a null report fails the assertions.
        /// </summary>
        public void OnReportDownloaded(object sender, ParameterEventArgs eventArgs)
        {
            Assertion.Assert.NotNull(eventArgs, "Event arguments not specified");

            QrReport report = (QrReport)eventArgs.Parameters.GetObject(0);

            Assertion.Assert.NotNull(report, "Event arguments report is null");

            log.Debug($"OnReportDownloaded, report {report.Name} with {report.Files.Count} files");


            List<Snapshot> snapshots = new List<Snapshot>();

            // The screen bytes are read from a path relative to the current working directory; a
            // missing file throws and stops the handler before anything is stored.
            Snapshot snapshotMaster = new Snapshot()
            {
                Title = report.Name,
                HasScreen = false,
                Screen = File.ReadAllBytes(@".\Images\default_screen.bmp"),
                New = true,
                IsReplay = false,
                ReplayIndex = 0,
                ReplayId = 0,
                TimeStamp = report.TimeStamp,
                Location = "Hidden",
                Comments = ExtraInfoTypeHelper.ReplaceYorktownReport(null, GetMasterComments(report))
            };
            // The master stays first in the list, which the Skip(1) below relies on.
            snapshots.Add(snapshotMaster);


            //first master snapshot
            SC_ComponentContainer.DataStorage.AddSnapshot(snapshotMaster);
            // Saved before the children are built, since each child's comment reads
            // snapshotMaster.SnapshotId.
            SC_ComponentContainer.DataStorage.SaveChanges();

            var qrScreens = report.Files.Where(a => a.IsPng).ToArray();


            foreach (QrFile qrFile in qrScreens)
            {
                // Each PNG becomes a snapshot of its own, titled with the report name.
                Snapshot subShot = ScreenFile.CreatePngSnapshotFromMemory(qrFile.Content);
                subShot.Title = report.Name;
                subShot.Comments = GetFileComments(qrFile, snapshotMaster.SnapshotId);

                SC_ComponentContainer.DataStorage.AddSnapshot(subShot);
                // Saved one at a time so that each child's SnapshotId is available when the
                // master's comments are updated below.
                SC_ComponentContainer.DataStorage.SaveChanges();

                snapshots.Add(subShot);
            }

            //update the master with the subsnapshotids
            if (snapshots.Count > 1)
            {
                // Adds every child ID, in file order, to the master's comments; the master object
                // is changed in place, and SaveChanges follows without another add.
                snapshotMaster.Comments = ExtraInfoTypeHelper.ReplaceYorktownChildrenSnapshotIDS(snapshotMaster.Comments, snapshots.Skip(1).Select(a => a.SnapshotId).ToArray());

                SC_ComponentContainer.DataStorage.SaveChanges();
            }

            //finally update the UI
            if (snapshots.Count > 0)
            {
                // The list always holds at least the master, so this message is always sent.
                WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.Multiple(snapshots));
            }
        }
        
        /// <summary>
        /// A fresh helper is created per event with the current translator, container and preview
        /// generator, so no helper state carries over between opens.
        /// </summary>
        public void OnOpenFromFile(object sender, ParameterEventArgs eventArgs)
        {
            new SC_Control_OpenFromFile(ControlCenter, translator, SC_ComponentContainer, PreviewGenerator).Execute(sender, eventArgs);
        }

        #region Save

        /// <summary>
        /// Marks the selected snapshots as saved by clearing their New flag, together with every
        /// replay child of a replay snapshot, then persists everything with one SaveChanges. The
        /// count only feeds the debug log. The ready event fires even when the arguments have the
        /// wrong shape.
        /// </summary>
        public void OnSaveToDatabase(object sender, ParameterEventArgs eventArgs)
        {
            if (eventArgs != null && eventArgs.Parameters != null && eventArgs.Parameters.Length == 1)
            {
                var selectedSnapshots = (List<SlimSnapshot>)eventArgs.Parameters.GetObject(0);

                int count = 0;

                foreach (SlimSnapshot item in selectedSnapshots)
                {
                    if (item.IsReplay == true)
                    {
                        // The snapshot ID is narrowed to int for the lookup.
                        SlimSnapshot[] replays = SC_ComponentContainer.DataStorage.GetReplaySnapshots((int)item.SnapshotId);

                        foreach (SlimSnapshot replay in replays)
                        {
                            replay.New = false;
                        }
                        // Example: one replay snapshot with five children gives a count of 6.
                        count += replays.Length;
                    }

                    // Flags are changed on the passed objects, and the single SaveChanges below
                    // stores them.
                    item.New = false;

                    count++;
                }

                log.Debug($"Calling {nameof(SC_ComponentContainer)}.{nameof(DataStorage)}.{nameof(SC_DataStorage.SaveChanges)}() for save {count} snapshots, inside of {nameof(OnSaveToDatabase)}() fnc");

                SC_ComponentContainer.DataStorage.SaveChanges();
            }

            ControlCenter.EventControl.TriggerEvent(EventID.SaveToDatabaseReadyEvent.ToString(), SUBSYSTEM_ID, null);
        }

        /// <summary>
        /// Two parameters mean one snapshot and one path; more than two mean a list of snapshots
        /// and a list of file names paired by index. Each export runs in turn, and the ready event
        /// fires afterwards, also for any other argument shape.
        /// </summary>
        public void OnSaveToFile(object sender, ParameterEventArgs eventArgs)
        {
            if (eventArgs != null && eventArgs.Parameters != null && eventArgs.Parameters.Length == 2)
            {
                var item = (SlimSnapshot)eventArgs.Parameters.GetObject(0);
                var filePath = eventArgs.Parameters.GetString(1);

                SaveSnapshot(filePath, item);
            }
            else if (eventArgs != null && eventArgs.Parameters != null && eventArgs.Parameters.Length > 2)
            {
                var selectedSnapshots = (List<SlimSnapshot>)eventArgs.Parameters.GetObject(0);
                var selectedFileNames = (List<string>)eventArgs.Parameters.GetObject(1);

                // The loop runs over the snapshot count, so the name list needs at least as many
                // entries; a shorter list throws when indexed.
                for (int cnt = selectedSnapshots.Count, idx = 0; idx < cnt; idx++)
                {
                    SaveSnapshot(selectedFileNames[idx], selectedSnapshots[idx]);
                }
            }

            ControlCenter.EventControl.TriggerEvent(EventID.SaveToFileReadyEvent.ToString(), SUBSYSTEM_ID, null);
        }

        /// <summary>
        /// Export kinds chosen by GetSaveSnapshotMode and switched on in SaveSnapshot.
        /// </summary>
        private enum SaveSnapshotMode
        {
            ExportTorrafen,
            ExportCsv,
            ExportImage
        }

        /// <summary>
        /// Picks the export mode from the extension, ignoring case. An unknown extension is logged
        /// and saved as torrafen with ".torrafen" appended. Example: "shot.xyz" becomes "shot.xyz.torrafen".
        /// </summary>
        private void GetSaveSnapshotMode(string filePath, out SaveSnapshotMode mode, out ImageFormat format,
            out string normalizedFilePath)
        {
            // Path.GetExtension keeps the leading dot and gives an empty string for a name without
            // one, which lands in the default branch. Example: 'shot' becomes 'shot' plus the
            // default extension.
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ExtTorrafen:
                    format = null;
                    mode = SaveSnapshotMode.ExportTorrafen;
                    normalizedFilePath = filePath;
                    return;
                case ExtCsv:
                    format = null;
                    mode = SaveSnapshotMode.ExportCsv;
                    normalizedFilePath = filePath;
                    return;
                default:
                    // Image formats are looked up from the file name; a failed lookup leaves the
                    // switch and reaches the fallback below.
                    if (ImageFormatExtension.TryGetFormatFromFileName(filePath, out format))
                    {
                        mode = SaveSnapshotMode.ExportImage;
                        normalizedFilePath = filePath;
                        return;
                    }

                    break;
            }

            log.Error($"can't get mode, using {SaveSnapshotMode.ExportTorrafen} instead");
            mode = SaveSnapshotMode.ExportTorrafen;
            normalizedFilePath = filePath + ExtTorrafen;
            format = null;
        }

        /// <summary>
        /// Shows the bar as complete, waits 100 ms on the calling thread, then sends a zero-sized
        /// progress to hide it.
        /// </summary>
        private void HideProgressBar()
        {
            var finishedProgressArgs = new ParameterEventArgs(new Progress(1, 1, true, true));
            ControlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(), SUBSYSTEM_ID, finishedProgressArgs);
            Thread.Sleep(100);
            var hiddenProgressArgs = new ParameterEventArgs(new Progress(0, 0, false, true));
            ControlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(), SUBSYSTEM_ID, hiddenProgressArgs);
        }

        /// <summary>
        /// Exports one snapshot, with its replay children if it is a replay, in the format picked
        /// from the path. A progress bar's cancel button can stop the native and CSV exports
        /// through the cancellation token. Cancelled or failed exports are logged and the output
        /// file deleted; nothing is rethrown, so callers go on to the next snapshot. The progress
        /// bar is hidden at the end in every case.
        /// </summary>
        private void SaveSnapshot(string selectedFilePath, SlimSnapshot snapshot)
        {
            // filePath differs from the selected path when the fallback has appended the default
            // extension.
            GetSaveSnapshotMode(selectedFilePath, out var mode, out var imageFormat, out var filePath);
            log.Debug($"SaveSnapshot to {filePath} mode={mode} imageFormat={imageFormat} started");

            // Removes the partly written output; a failed delete is logged, not thrown, so the
            // outer handling still finishes.
            void DeleteFileIfPossible()
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    log.Warning(e, $"failed to delete {filePath}");
                }
            }

            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    // ReSharper disable once AccessToDisposedClosure
                    var ctsCopy = cts;
                    // The cancel message is tied to this export's token only while it runs; the
                    // finally block unregisters it so the next SaveSnapshot call can register
                    // again, which the messenger refuses for a recipient already registered for
                    // the same message type.
                    WeakReferenceMessenger.Default.Register<ProgressBarCancelButtonPressedMsg>(this,
                        (r, m) => ctsCopy.Cancel());

                    SlimSnapshot[] replays = null;
                    // Only replay snapshots load their children; others export with replays set to
                    // null.
                    if (snapshot.IsReplay == true)
                    {
                        replays = SC_ComponentContainer.DataStorage.GetReplaySnapshots((int)snapshot.SnapshotId);
                    }

                    switch (mode)
                    {
                        case SaveSnapshotMode.ExportTorrafen:
                            // Progress and the token are given to the writer, and the monitor is
                            // disposed when the write ends or throws.
                            using (var pm = ProgressMonitor.Start(new ProgressBarSetter(ControlCenter.EventControl, 5000)))
                            {
                                var writer = new Fv2Writer(filePath, snapshot, replays, pm, cts.Token);
                                writer.Execute();
                            }

                            break;
                        case SaveSnapshotMode.ExportCsv:
                            using (var pm = ProgressMonitor.Start(new ProgressBarSetter(ControlCenter.EventControl, 5000)))
                            {
                                SaveCsvSnapshot(filePath, snapshot, replays, pm, cts.Token);
                            }

                            break;
                        case SaveSnapshotMode.ExportImage:
                            // Image export gets neither progress nor the token, so it cannot be
                            // cancelled.
                            ScreenFile.SaveToFile(filePath, imageFormat, snapshot, replays);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation raised by the writers lands here, and the partial file is removed.
                log.Debug("cancelled");
                DeleteFileIfPossible();
            }
            catch (Exception exception)
            {
                // Any other failure is logged with its exception and the file removed; the error
                // is not shown to the user here.
                log.Error(exception, $"saving to {filePath} failed");
                DeleteFileIfPossible();
            }
            finally
            {
                // Runs after the using block has disposed the token source.
                WeakReferenceMessenger.Default.Unregister<ProgressBarCancelButtonPressedMsg>(this);
            }


            log.Debug($"{nameof(SaveSnapshot)} finished");

            // Called after every export, including image exports that never started a monitor.
            HideProgressBar();
        }

        /// <summary>
        /// Writes the snapshot to filePath and each replay child to its own file beside it, named
        /// '&lt;name&gt;-&lt;ReplayIndex&gt;.csv'. Example: 'out\run.csv' with a child of replay
        /// index 3 also creates 'out\run-3.csv'. All streams are opened before writing and disposed
        /// in finally, also on failure or cancellation.
        /// </summary>
        private void SaveCsvSnapshot(string filePath, SlimSnapshot snapshot, SlimSnapshot[] replays, IProgressConfigurator progressCfg, CancellationToken cancellation)
        {
            FileStream mainFile = null;
            var replayStreams = new List<FileStream>();
            try
            {
                mainFile = File.Create(filePath);

                if (replays != null)
                {
                    foreach (var replay in replays)
                    {
                        var directory = Path.GetDirectoryName(filePath);
                        // GetDirectoryName gives null for a root path; the empty string makes
                        // Combine yield just the file name.
                        if (directory == null)
                        {
                            directory = string.Empty;
                        }

                        var fileName = $"{Path.GetFileNameWithoutExtension(filePath)}-{replay.ReplayIndex}.csv";

                        var replayFile = Path.Combine(directory, fileName);

                        // File.Create overwrites an existing file of the same name.
                        replayStreams.Add(File.Create(replayFile));
                    }
                }



                // Replay streams are passed in the same order as replays, so stream i belongs to
                // replay i.
                var writer = new SnapshotCsvWriter(snapshot, mainFile,
                    replays,
                    replayStreams.Cast<Stream>().ToArray(),
                    cancellation,
                    progressCfg: progressCfg);

                writer.Execute();
            }
            finally
            {
                mainFile?.Dispose();
                foreach (var fileStream in replayStreams)
                {
                    fileStream.Dispose();
                }
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
