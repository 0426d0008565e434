/*
 * Drives an instrument over a frame-based command protocol: it pings it, reads its identification,
 * mode, screen image, setups, waveforms and readings, and uploads setups, reference waveforms and
 * key presses. Public operations clear the shared cancel flag, take the instance lock and confirm
 * the connection through CheckConnection. They then call private helpers that each send one
 * command through HandleCommand and read the reply payload that the On handlers registered in
 * AddResponses leave in responseData. Collected objects go into the data collector under fixed
 * keys such as Screen, Setup and WaveformA, and DispatchDataPacket sends them as one packet.
 * Snapshot downloads hold the instrument first and Run re-arms it afterwards, while progress is
 * reported as ProgressUI events.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Communication;
using Selmetra.TORRAFEN.BuildingBlocks.Communication.Usb;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.Messaging;
using Selmetra.TORRAFEN.BuildingBlocks.Report;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;

using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.Communication;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;

using Selmetra.TORRAFEN.DeviceManagement.Interfaces;

using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace PrismPlugin
{
    /// <summary>
    /// Every operation shares the fields below, and the public methods serialize on lock(this).
    /// That lock is re-entrant for the thread that owns it, so Detect and DownloadTrendPlotSnapshot
    /// can lock again while a caller already holds it. Cancel and the cancelled reset at the top of
    /// most public methods write state outside the lock, so a cancel can reach an operation that is
    /// already running.
    /// </summary>
    internal class SelmetraPrismDevice : Device<byte>, ISelmetraDevice
    {
        /// <summary>
        /// The data collector
        /// </summary>
        private IDataCollector<object> dataCollector;
        /// <summary>
        /// The control center
        /// </summary>
        private IControlCenter controlCenter;
        /// <summary>
        /// The protocol
        /// </summary>
        private SelmetraPrismProtocol protocol;
        /// <summary>
        /// The logger
        /// </summary>
        private static ILogger log = Logger.GetLogger((Int32)LogCategory.deviceDriver);
        /// <summary>
        /// The response data
        /// </summary>
        private byte[] responseData;
        /// <summary>
        /// Set from the second reply parameter in OnBlock, and cleared by OnQueryPrintData and by
        /// GetScreen before each print data query.
        /// </summary>
        private bool lastBlock;
        /// <summary>
        /// Backing field for InstrumentTypeName. Every SelmetraSetup built here is constructed with
        /// its current value, so setups carry null until GetIdentification or the setter assigns a
        /// model.
        /// </summary>
        private String intrumentType;
        /// <summary>
        /// Cancel sets this flag and most public methods clear it on entry. Each private helper
        /// checks it first and returns false or nothing at once, so one Cancel winds down a whole
        /// chain of reads without more traffic. UpdateUIProgressBar also reads it and hides the bar
        /// while it is set.
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// Recomputed by each GetActiveWaveform call that gets past its cancel check: true when the
        /// header query timed out. It therefore describes only the last trace that was asked for.
        /// </summary>
        private bool channelDisabled;
        /// <summary>
        /// Hold sets this when the status bit shows the instrument is already held, or after an
        /// acknowledged hold command. Run and ForceRun clear it after an acknowledged arm trigger,
        /// and Cancel reads it to decide whether a release is needed.
        /// </summary>
        private bool instrumentHeld;
        //Upgraded firmware reports time stamps that require correction.
        //useTimeStampAdjustment is set by GetIdentification();
        private bool useTimeStampAdjustment = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelmetraPrismDevice"/> class.
        /// </summary>
        /// <param name="dataCollector">The data collector.</param>
        /// <param name="protocol">The protocol.</param>
        /// <param name="controlCenter">The control center.</param>
        public SelmetraPrismDevice(IDataCollector<object> dataCollector, SelmetraPrismProtocol protocol, IControlCenter controlCenter)
            : base("SelmetraPrismDevice", protocol, controlCenter.MessageControl)
        {
            // The base constructor call above evaluates controlCenter.MessageControl before these
            // asserts run. A null controlCenter therefore fails in that call with a
            // NullReferenceException, not at this assert.
            Assert.NotNull(dataCollector, "DataCollector not specified");
            Assert.NotNull(protocol, "Protocol not specified");
            Assert.NotNull(controlCenter, "ControlCenter not specified");
            this.dataCollector = dataCollector;
            this.protocol = protocol;
            this.controlCenter = controlCenter;
        }

        /// <summary>
        /// Detects the capabilities.
        /// </summary>
        public void DetectCapabilities()
        {
        }
        /// <summary>
        /// Checks the capability.
        /// </summary>
        /// <param name="capDescription">The cap description.</param>
        public bool CheckCapability(String capDescription)
        {
            // No capability is reported for any description, and DetectCapabilities above sends
            // nothing to the instrument.
            return false;
        }
        /// <summary>
        /// Gets or sets the name of the Instrument Type being Handled
        /// </summary>
        /// <value>
        /// The name of the instrument.
        /// </value>
        public String InstrumentTypeName
        {
            // Overwritten by GetIdentification with the reported model. New SelmetraSetup objects are
            // created with this type.
            get { return intrumentType; }
            set { intrumentType = value; }
        }
        public ISelmetraDeviceRepeater Repeater { get; set; }

        /// <summary>
        /// The screen grid is a fixed 12 by 10 divisions; neither value is read from the
        /// instrument.
        /// </summary>
        public int DeviceScreenXDivisions
        {
            get { return 12; }
        }

        public int DeviceScreenYDivisions
        {
            get { return 10; }
        }

        /// <summary>
        /// Detect the instrument
        /// </summary>
        public bool Detect()
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("Detect");
            }
            bool result = false;
            lock (this)
            {
                // Sends one ping and counts the device as present only on ackAcknowledged. A
                // timeout gets exactly one more ping, while a nack or bad response fails at once,
                // after HandleCommand has already reset the protocol. Example: timeout then
                // acknowledged gives true; two timeouts give false and a warning naming
                // ackTimeout.
                try
                {
                    //ping flukevise
                    TAcknowledgeType response = HandleCommand(new CommandFrame((int)FrameType.FrameIdPing));
                    result = (response == TAcknowledgeType.ackAcknowledged);
                    if ((!result) && (response == TAcknowledgeType.ackTimeout))
                    {
                        response = HandleCommand(new CommandFrame((int)FrameType.FrameIdPing));
                        result = (response == TAcknowledgeType.ackAcknowledged);
                    }
                    if (result)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Detection succeeded");
                        }
                    }
                    else
                    {
                        log.Warning(String.Format("Detection failed: {0}", response));
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the exchange are logged and turned into false here, so they
                    // never reach CheckConnection, which calls Detect in its retry loop.
                    log.Warning("Unable to detect :: an exception was caught", e);
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Switches the instrument on
        /// </summary>
        public void SwitchOn()
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("SwitchOn");
            }
            // No frame is sent. Taking and releasing the lock only makes the caller wait until any
            // operation in progress has finished.
            lock (this)
            {
            }
        }
        /// <summary>
        /// Cancel all communication with the hardware device
        /// </summary>
        public void Cancel()
        {
            // The flag is set before CancelCommand, so every helper that checks it stops issuing
            // commands. The flag is set without the lock, so it takes effect while another
            // operation holds the lock.
            cancelled = true;
            CancelCommand();
            // The progress bar is hidden at once, before the lock is taken, so the UI reflects the
            // cancel while the interrupted operation is still unwinding.
            UpdateUIProgressBar(0, 0, false);
            // Run returns at once while cancelled is set. The flag is lowered just for the call
            // that releases the hold, then raised again so the interrupted operation still stops.
            // The hold is released under the lock, once the interrupted operation has returned.
            lock (this)
            {
                if (instrumentHeld)
                {
                    cancelled = false;
                    Run();
                    cancelled = true;
                }
            }
        }
        /// <summary>
        /// Get the instrument identification
        /// </summary>
        /// <param name="selmetraId"></param>
        public bool GetIdentification(out SelmetraIdentification selmetraId)
        {
            // Clearing the flag on entry means an earlier Cancel affects only the operation that
            // was running at that moment, not this later call. The same pattern opens most public
            // methods below.
            cancelled = false;
            bool result = false;
            selmetraId = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("GetIdentification");
            }
            lock (this)
            {
                // CheckConnection pings and may show a retry prompt to the user. When it gives up,
                // this method returns false with selmetraId still null.
                if (CheckConnection())
                {
                    try
                    {
                        // Clearing the field first keeps a payload left over from an earlier
                        // command from being taken as the identification reply; OnIdentification
                        // fills it again.
                        responseData = null;
                        //send command
                        TAcknowledgeType response = HandleCommand(new CommandFrame((int)FrameType.FrameIdQueryIdentification));
                        if (response == TAcknowledgeType.ackAcknowledged)
                        {
                            if (responseData != null)
                            {
                                //update
                                selmetraId = new SelmetraPrismIdentification();
                                // The return value is SetData's verdict on the payload. The model
                                // and version are still read from the object afterwards, whatever
                                // SetData returned.
                                result = selmetraId.SetData(responseData);
                                // The model is stored as the instrument type even when SetData
                                // fails. New SelmetraSetup objects are created with it.
                                intrumentType = selmetraId.Model;
                                //upgraded firmware reports time stamps that require correction
                                SetupTimeStampFlagAdjustment(selmetraId.SoftwareVersion);
                                log.Debug(String.Format("Model : {0}, SW Version : {1}", selmetraId.Model, selmetraId.SoftwareVersion));
                            }
                            else if (!cancelled)
                            {
                                // These throws happen inside the method's own try block, so they
                                // end in the catch below as a logged false. While cancelled is set
                                // the throw is skipped and false comes back without a warning.
                                throw new SmartException("GetIdentification failed :: No response received", this);
                            }
                        }
                        else if (!cancelled)
                        {
                            throw new SmartException(String.Format("GetIdentification failed :: Invalid command response"), this);
                        }
                    }
                    catch (Exception e)
                    {
                        // selmetraId may already be set when this catch runs, so callers must go by
                        // the return value.
                        log.Warning("Unable to GetIdentification :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the download interface.
        /// </summary>
        public String GetDownloadInterface()
        {
            return null;
        }
        /// <summary>
        /// Gets the instrument mode.
        /// </summary>
        /// <param name="instrumentMode">The instrument mode.</param>
        /// <param name="external">if set to <c>true</c> [external].</param>
        public bool GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, bool external = true)
        {
            // external is false when another operation of this class calls in while it already
            // holds the lock and has checked the connection. In that case cancelled is not reset,
            // so a pending cancel still stops the query, and the connection check is skipped.
            if (external)
            {
                cancelled = false;
            }
            bool result = false;
            // Callers that ignore the return value, StartWaveformLogging, DownloadReplaySnapshot
            // and DownloadStoredSnapshot, act on this RF default whenever the read fails or is
            // cancelled.
            instrumentMode = SelmetraInstrumentModeID.RF;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("GetInstrumentMode");
            }
            lock (this)
            {
                if (external && (!CheckConnection()))
                {
                    return false;
                }
                responseData = null;
                if (log.IsDebugEnabled)
                {
                    log.Debug("GetInstrumentMode()");
                }
                //get property
                int value;
                // GetInstrumentProperty parses the FrameIdQueryInstrument reply as an integer, and
                // the cast to the enum is unchecked. A number with no named member still gives
                // true and an unnamed mode value.
                if (GetInstrumentProperty(SelmetraPropertyID.InstrumentMode, out value) && (responseData != null))
                {
                    instrumentMode = (SelmetraInstrumentModeID)value;
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(String.Format("Selmetra Instrument Mode : {0}", instrumentMode));
                    }
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Get the instrument measurement display info
        /// </summary>
        /// <param name="info"></param>
        public bool GetMeasurementInfo(out SelmetraMeasurementInfo info)
        {
            cancelled = false;
            bool result = false;
            info = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("GetMeasurementInfo");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        // info is created before the query, so a caller whose connection check
                        // passed gets a non-null object even when the method returns false.
                        info = new SelmetraMeasurementInfo();
                        info.StandaloneChannels = false;
                        //send command
                        TAcknowledgeType response = HandleCommand(new CommandFrame((int)FrameType.FrameIdQueryMeasurement));
                        if (response == TAcknowledgeType.ackAcknowledged)
                        {
                            if (responseData != null)
                            {
                                //update information
                                if (info.SetValueBlock(responseData))
                                {
                                    result = info.Decode();
                                }
                                else if (!cancelled)
                                {
                                    throw new SmartException("DownloadMeasurementInfo failed :: unable to set value block", this);
                                }
                            }
                            else if (!cancelled)
                            {
                                throw new SmartException("DownloadMeasurementInfo failed :: no response received", this);
                            }
                        }
                        else if (!cancelled)
                        {
                            throw new SmartException(String.Format("DownloadMeasurementInfo failed :: invalid command response {0}",
Enum.GetName(typeof(TAcknowledgeType), response)), this);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to DownloadMeasurementInfo :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Get the instrument setup store info
        /// </summary>
        /// <param name="info"></param>
        /// <param name="all">Do not populate any information of the setups</param>
        public bool GetSetupInfo(out SelmetraSetupStoreInfo info, bool all)
        {
            cancelled = false;
            bool result = false;
            info = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("GetSetupInfo");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        // No command is sent. Once the connection check passes, the store is
                        // reported as empty with both display options off, and true is returned
                        // straight from inside the lock.
                        info = new SelmetraSetupStoreInfo();
                        info.CanOpenAllStored = false;
                        info.ShowTimestampsInCombo = false;
                        //stored setups are not listed
                        info.SetupsTotal = 0;
                        return true;
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to GetSetupInfo :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the channel information.
        /// </summary>
        /// <param name="info">The information.</param>
        public bool GetChannelInfo(out SelmetraChannelInfo info)
        {
            cancelled = false;
            bool result = false;
            info = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("GetChannelInfo");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        //set progress
                        info = new SelmetraChannelInfo();
                        // Example of the sequence: the bar opens at 0 of 4, the four calls below
                        // report 0, 1, 2 and 3, and the final call passes 4 with show false to
                        // hide it.
                        Int32 TOTAL = 4;
                        Int32 progress = 0;
                        SelmetraWaveform waveform = null;
                        UpdateUIProgressBar(TOTAL, progress, true);
                        // Header-only reads are tried in this order, and the first trace that
                        // answers supplies ChannelA's TraceInfo. A trace whose header times out
                        // counts as disabled and the next id is tried. If none answers, ChannelA
                        // stays unset and the method still returns true.
                        if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace1, out waveform, true))
                        {
                            info.ChannelA = waveform.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace1, out waveform, true))
                        {
                            info.ChannelA = waveform.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.ReferenceTrace1, out waveform, true))
                        {
                            info.ChannelA = waveform.TraceInfo;
                        }
                        // progress++ passes the value before incrementing, which gives the 0 to 3
                        // sequence and leaves progress at 4 for the closing call.
                        UpdateUIProgressBar(TOTAL, progress++, true);
                        UpdateUIProgressBar(TOTAL, progress++, true);
                        UpdateUIProgressBar(TOTAL, progress++, true);
                        UpdateUIProgressBar(TOTAL, progress++, true);
                        UpdateUIProgressBar(TOTAL, progress, false);
                        result = true;
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to GetChannelInfo :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Starts the waveform logging.
        /// </summary>
        public bool StartWaveformLogging()
        {
            cancelled = false;
            bool result = false;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("StartWaveformLogging");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        //get instrument mode
                        SelmetraInstrumentModeID instrumentModeID;
                        // Called with external false because the lock is held and the connection
                        // already checked. The return value is ignored, so a failed read leaves
                        // the RF default, which passes both mode checks below.
                        GetInstrumentMode(out instrumentModeID, false);
                        //check instrument mode
                        if ((instrumentModeID == SelmetraInstrumentModeID.Scope) ||
                             (instrumentModeID == SelmetraInstrumentModeID.TrendPlot) ||
                             (instrumentModeID == SelmetraInstrumentModeID.WaveformRecord))
                        {
                            // The message is reported and false returned before anything is added
                            // to the data collector, so no partial packet is left behind.
                            controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.procedure_not_available_in_current_mode.ToString(), true);
                            return false;
                        }
                        //check instrument mode
                        else if (instrumentModeID == SelmetraInstrumentModeID.WveformMonitor)
                        {
                            controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.config_only_available_in_rms.ToString(), true);
                            return false;
                        }
                        //snap shot info
                        SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo();
                        // This opening packet carries Count -1, Index 0 and First true.
                        // GetActiveLoggingSnapshot below builds its own snapshot info from the
                        // index and count it is given, here -1 and -1. TimeStamp is filled in
                        // later, from the screen.
                        snapShotInfo.Logging = true;
                        snapShotInfo.Replay = true;
                        snapShotInfo.Count = -1;
                        snapShotInfo.Index = 0;
                        snapShotInfo.First = true;
                        dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
                        //snapshot screen
                        SelmetraScreen selmetraScreen = null;
                        // The setup and waveforms are read only when a screen was decoded, and
                        // waveforms only when a setup was read. If either read fails, no packet is
                        // dispatched here and result is still set true.
                        if (GetScreen(0, out selmetraScreen, false))
                        {
                            dataCollector.AddDataValue("Screen", selmetraScreen);
                            //snapshot configuration
                            SelmetraSetup selmetraSetup = null;
                            if (GetActiveSetup(out selmetraSetup))
                            {
                                dataCollector.AddDataValue("Setup", selmetraSetup);
                                //updat timestamps
                                selmetraSetup.TimeStamp = selmetraScreen.TimeStamp;
                                snapShotInfo.TimeStamp = selmetraScreen.TimeStamp;
                                //snapshot waveforms
                                SelmetraWaveform selmetraWaveform = null;
                                //primary waveform channel A
                                if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace1, out selmetraWaveform, false))
                                {
                                    dataCollector.AddDataValue("WaveformA", selmetraWaveform);
                                }
                                //persistence waveform channel A
                                if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace1, out selmetraWaveform, false))
                                {
                                    dataCollector.AddDataValue("WaveformAPersistence", selmetraWaveform);
                                }
                                //primary waveform channel B
                                if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace2, out selmetraWaveform, false))
                                {
                                    dataCollector.AddDataValue("WaveformB", selmetraWaveform);
                                }
                                //persistence waveform channel B
                                if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace2, out selmetraWaveform, false))
                                {
                                    dataCollector.AddDataValue("WaveformBPersistence", selmetraWaveform);
                                }
                                //primary waveform channel C
                                if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace3, out selmetraWaveform, false))
                                {
                                    dataCollector.AddDataValue("WaveformC", selmetraWaveform);
                                }
                                //persistence waveform channel C
                                if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace3, out selmetraWaveform, false))
                                {
                                    dataCollector.AddDataValue("WaveformCPersistence", selmetraWaveform);
                                }
                                //primary waveform channel D
                                if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace4, out selmetraWaveform, false))
                                {
                                    dataCollector.AddDataValue("WaveformD", selmetraWaveform);
                                }
                                //persistence waveform channel D
                                if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace4, out selmetraWaveform, false))
                                {
                                    dataCollector.AddDataValue("WaveformDPersistence", selmetraWaveform);
                                }
                                //Send stuff to the plugin
                                this.dataCollector.DispatchDataPacket();
                                GetActiveLoggingSnapshot(-1, -1);
                            }
                        }
                        result = true;
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to StartWaveformLogging :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Starts the data logging
        /// </summary>
        public bool StartDataLogging()
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("StartDataLogging");
            }
            cancelled = false;
            bool result = false;
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        //snap shot info
                        SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo();
                        snapShotInfo.Logging = true;
                        // Replay is false here, unlike StartWaveformLogging, and no waveforms are
                        // read, so the packet carries only snapshot info, screen and setup.
                        snapShotInfo.Replay = false;
                        snapShotInfo.Count = -1;
                        snapShotInfo.Index = 0;
                        snapShotInfo.First = true;
                        dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
                        SelmetraScreen selmetraScreen = null;
                        // The read results are not checked. Unless a cancel is pending on entry,
                        // both helpers hand back objects even when the read fails, so the screen
                        // and setup added here may be empty or undecoded.
                        GetScreen(0, out selmetraScreen, false);
                        dataCollector.AddDataValue("Screen", selmetraScreen);
                        //A setup for the active view is needed so the data gets saved by the persistence plugin
                        SelmetraSetup selmetraSetup = null;
                        GetActiveSetup(out selmetraSetup);
                        dataCollector.AddDataValue("Setup", selmetraSetup);
                        //updat timestamps
                        selmetraSetup.TimeStamp = selmetraScreen.TimeStamp;
                        snapShotInfo.TimeStamp = selmetraScreen.TimeStamp;

                        // On cancel the dispatch is skipped, but result is still set true below.
                        if (!cancelled)
                        {
                            dataCollector.DispatchDataPacket();
                        }
                        result = true;
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to StartDataLogging :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Downloads the yorktown reports list.
        /// </summary>
        public string DownloadYorktownReportsList()
        {
            // No report list is produced; the text returned is empty.
            return "";
        }

        /// <summary>
        /// Downloads the yorktown reports.
        /// </summary>
        /// <param name="reportsArray">The reports array.</param>
        /// <param name="items">The items.</param>
        public bool DownloadYorktownReports(string reportsArray, out ReportItem[] items)
        {
            items = null;
            // The download fails for any input and hands back a null item array.
            return false;
        }

        /// <summary>
        /// Downloads the recording.
        /// </summary>
        /// <param name="filesToOpen">The files to open.</param>
        public List<string> DownloadRecording(List<string> filesToOpen)
        {
            // A new empty list comes back whatever files were asked for.
            return new List<string>();
        }

        /// <summary>
        /// Downloads the active snapshot
        /// </summary>
        public bool DownloadActiveSnapshot()
        {
            cancelled = false;
            bool result = false;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadActiveSnapshot");
            }
            lock (this)
            {
                // Hold is part of the guard: when it returns false, nothing is downloaded and Run
                // is not called afterwards.
                if (CheckConnection() && Hold())
                {
                    try
                    {
                        //the instrument always works in the same mode
                        SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.WveformCapture;
                        // modeId is a constant, so the capture branch runs.
                        // DownloadSelectedSnapshot gets a null setup, which makes it fetch the
                        // active setup itself, and progress starts at 0 of 6.
                        switch (modeId)
                        {
                            case SelmetraInstrumentModeID.WveformMonitor:
                            case SelmetraInstrumentModeID.WveformCapture:
                            case SelmetraInstrumentModeID.WaveformRecord:
                                {
                                    SelmetraSetup setup = null;
                                    result = DownloadSelectedSnapshot(true, modeId, ref setup, 6, 0);
                                    // DownloadSelectedSnapshot leaves the bar showing 6 of 6; this
                                    // call hides it.
                                    UpdateUIProgressBar(6, 6, false);
                                }
                                break;
                            case SelmetraInstrumentModeID.Scope:
                            case SelmetraInstrumentModeID.TrendPlot:
                                {
                                    result = DownloadTrendPlotSnapshot();
                                }
                                break;
                        }
                        // Run re-arms the instrument only if instrumentHeld is set. When an
                        // exception skips this call, the hold stays until Cancel or a later Run
                        // releases it.
                        Run();
                    }
                    catch (Exception e)
                    {
                        UpdateUIProgressBar(6, 6, false);
                        log.Warning("Unable to DownloadActiveSnapshot :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Downloads the replay snapshot.
        /// </summary>
        public bool DownloadReplaySnapshot()
        {
            cancelled = false;
            bool result = false;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadReplaySnapshot");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        //get instrument mode
                        SelmetraInstrumentModeID instrumentModeID;
                        GetInstrumentMode(out instrumentModeID, false);
                        //check instrument mode
                        if (instrumentModeID == SelmetraInstrumentModeID.WveformCapture)
                        {
                            // The frames are walked only after a successful Hold. Run afterwards
                            // releases the instrument only when this class holds it.
                            if (Hold())
                            {
                                SelmetraSnapShotInfo snapShotInfo;
                                result = DownloadReplaySnapshot(out snapShotInfo);
                                Run();
                            }
                        }
                        else
                        {
                            // Any mode other than capture, including the RF default left by a
                            // failed mode read, ends here with a message and false.
                            controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.replay_not_available_in_current_mode.ToString(), true);
                            result = false;
                        }
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to DownloadReplaySnapshot :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Downloads the stored snapshot.
        /// </summary>
        /// <param name="snapshotNumber">The snapshot number.</param>
        public bool DownloadStoredSnapshot(Int32 snapshotNumber)
        {
            cancelled = false;
            bool result = false;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadStoredSnapshot");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        Int32 _snapshotNumber = snapshotNumber;
                        SelmetraSetup activeSetup = null;
                        //check snapshot number range
                        const Int32 MAX_SETUP_IN_FAST_MEMORY = 20;
                        // Numbers above 20 are shifted into a separate range. Example: 7 and 20
                        // stay as they are, while 21 becomes 21 - 20 + 1000 = 1001 and 25 becomes
                        // 1005.
                        if (_snapshotNumber > MAX_SETUP_IN_FAST_MEMORY)
                        {
                            _snapshotNumber = _snapshotNumber - MAX_SETUP_IN_FAST_MEMORY + 1000;
                        }
                        //recall stored setup
                        if (RecallSetup(_snapshotNumber))
                        {
                            //allow time to settle
                            Thread.Sleep(500);
                            // Hold's result is not checked, and this method never calls Run, so a
                            // hold taken here lasts until Run is called from Cancel or another
                            // operation.
                            Hold();
                            //get snapshot
                            if (_snapshotNumber < 1000)
                            {
                                //get instrument mode
                                SelmetraInstrumentModeID modeId;
                                // The mode is read with external false and its result is not
                                // checked. DownloadSelectedSnapshot is called with activeSnapshot
                                // false, which reads the waveforms in any mode. The setup it gets
                                // carries the slot number, and DownloadSelectedSnapshot copies the
                                // recalled live setup's value block into it, so the slot number
                                // and the current settings end up in one object.
                                GetInstrumentMode(out modeId, false);
                                //get active setup
                                SelmetraSetup setup = new SelmetraSetup(_snapshotNumber, intrumentType);
                                //download snapshot
                                result = DownloadSelectedSnapshot(false, modeId, ref setup, 6, 0);
                                UpdateUIProgressBar(6, 6, false);
                            }
                            else
                            {
                                // Shifted numbers, 1000 and above, are recalled on the instrument
                                // first, then this throw turns the call into a logged false.
                                throw new SmartException("Unable to load a snapshot from deep memory", this);
                            }
                        }
                        else if (!cancelled)
                        {
                            throw new SmartException(String.Format("DownloadStoredSnapshot {0} failed :: unable to recall the requested replay", _snapshotNumber), this);
                        }
                        //reprogram active setup
                        if (activeSetup != null)
                        {
                            ProgramActiveSetup(activeSetup);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to DownloadStoredSnapshot :: an exception was caught", ex);
                        UpdateUIProgressBar(6, 6, false);
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Downloads the waveform logging snapshot.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        public bool DownloadWaveformLoggingSnapshot(Int32 index, Int32 count)
        {
            cancelled = false;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadWaveformLoggingSnapshot");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        // index and count pass unchanged into the packet's snapshot info.
                        // GetActiveLoggingSnapshot has no catch of its own, so a failing trace
                        // read ends in the catch below as false.
                        GetActiveLoggingSnapshot(index, count);
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to DownloadWaveformLoggingSnapshot :: an exception was caught", e);
                        return false;
                    }
                }
            }
            return true;
        }

        public bool DownloadValues(SelmetraReadingID[] readingId, out double[] readingValue)
        {
            // An empty id array is rejected before any traffic, which also keeps readingValue from
            // being a zero-length array.
            Assert.NotNull(readingId, null);
            Assert.IsPositive(readingId.Length, null);
            cancelled = false;
            bool result = false;
            readingValue = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadValues");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        readingValue = new double[readingId.Length];
                        //convert to int array
                        int[] ids = Array.ConvertAll<SelmetraReadingID, Int32>(readingId, value => (Int32)value);
                        //convert to string
                        string list = String.Join(",", ids);
                        // Example: reading ids with values 3 and 7 become the text "3,7", sent as
                        // UTF-8 in a FrameIdQueryMeasurement frame, the same frame that
                        // GetMeasurementInfo sends without data.
                        byte[] data = Encoding.UTF8.GetBytes(list);
                        TAcknowledgeType response = HandleCommand(new CommandFrame((int)FrameType.FrameIdQueryMeasurement, data));
                        if (response == TAcknowledgeType.ackAcknowledged)
                        {
                            if (responseData != null)
                            {
                                // The reply is split on commas and parsed in order into
                                // readingValue. Fewer values than ids leave the rest at 0.0, while
                                // more values than ids run past the array, and the exception turns
                                // the result into false. A single field that fails to parse makes
                                // the whole result false, though the other values stay filled.
                                String[] sValues = System.Text.Encoding.UTF8.GetString(responseData).Split(new char[] { ',' });
                                result = true;
                                for (Int32 i = 0; i < sValues.Length; i++)
                                {
                                    result &= Double.TryParse(sValues[i], System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[i]);
                                }
                            }
                            else if (!cancelled)
                            {
                                throw new SmartException("DownloadValues failed :: No response received", this);
                            }
                        }
                        else if (!cancelled)
                        {
                            throw new SmartException("DownloadValues failed :: Invalid command response", this);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to DownloadValues :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Downloads the active screen.
        /// </summary>
        /// <param name="screen">The screen.</param>
        public bool DownloadActiveScreen(out SelmetraScreen screen)
        {
            cancelled = false;
            bool result = false;
            screen = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadActiveScreen");
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        // Unlike the snapshot downloads, no hold is taken and nothing goes to the
                        // data collector; the decoded screen comes back only through the out
                        // parameter.
                        result = GetScreen(0, out screen, true);
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to DownloadActiveScreen :: an exception was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Uploads the reference waveform.
        /// </summary>
        /// <param name="waveformId">The waveform id.</param>
        /// <param name="waveform">The waveform.</param>
        public bool UploadReferenceWaveform(SelmetraWaveformID waveformId, SelmetraWaveform waveform)
        {
            cancelled = false;
            bool result = false;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("UploadReferenceWaveform({0})", waveformId));
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        // Only the two reference traces can be written; any other id throws below
                        // unless a cancel is pending.
                        if ((waveformId == SelmetraWaveformID.ReferenceTrace1) || (waveformId == SelmetraWaveformID.ReferenceTrace2))
                        {
                            // A waveform with more than 480 samples prompts a yes/no warning. No
                            // returns false from inside the lock without touching the device; Yes
                            // carries on with the conversion.
                            if (waveform.TraceData.NumberOfSamples > 480)
                            {
                                if (controlCenter.MessageControl.HandleMessage("DeviceManagementSubsystem", MessageID.chart_not_supported_by_selmetra_distortion.ToString(), MessageButtons.yesNo, MessageIcon.Warning, true) == MessageResult.No)
                                {
                                    return false;
                                }
                            }
                            //convert waveform to ref waveform
                            byte[] data;
                            // ConvertToReferenceWaveform supplies the bytes. Exactly the first 606
                            // are sent, and an array shorter than that throws
                            // IndexOutOfRangeException in the loop, which the catch below turns
                            // into false.
                            if (waveform.ConvertToReferenceWaveform(out data))
                            {
                                IDeque<Byte> queue = new Deque<byte>();
                                byte pbData;
                                byte dataChecksum = 0x00;
                                UInt16 maxDataBytes = 606;
                                // The prepare command must be acknowledged before the block goes
                                // out. It carries the waveform id as two-character text plus the
                                // data set block type.
                                if (PrepareDeviceForReferenceTrace(waveformId))
                                {
                                    //clear response data
                                    responseData = null;
                                    // The frame is five fixed leading bytes, then the 606 data
                                    // bytes, then one checksum byte: 612 bytes in all.
                                    queue.PushBack(35);
                                    queue.PushBack(48);
                                    queue.PushBack(129);
                                    queue.PushBack(2);
                                    queue.PushBack(94);
                                    for (Int32 i = 0; i < maxDataBytes; i++)
                                    {
                                        pbData = data[i];
                                        queue.PushBack(pbData);
                                        // A byte compound addition wraps modulo 256, so the
                                        // checksum is the low byte of the data sum. Example: 200 +
                                        // 100 leaves 44.
                                        dataChecksum += pbData;
                                    }
                                    queue.PushBack(dataChecksum);
                                    //send command
                                    TAcknowledgeType response = HandleCommand(new CommandFrame((int)FrameType.FrameIdProgramWaveformBlock, queue.PopArray()));
                                    // Success is the acknowledgement alone. OnProgramWaveFormBlock
                                    // stores a payload, but it is not read here.
                                    result = (response == TAcknowledgeType.ackAcknowledged);
                                    if (result)
                                    {
                                        if (log.IsDebugEnabled)
                                        {
                                            log.Debug(String.Format("UploadReferenceWaveform {0} succeeded", waveformId));
                                        }
                                    }
                                    else if (!cancelled)
                                    {
                                        throw new SmartException(String.Format("UploadReferenceWaveform {0} failed :: Invalid command response {1}", waveformId, response), this);
                                    }
                                }
                                else if (!cancelled)
                                {
                                    throw new SmartException(String.Format("UploadReferenceWaveform {0} failed :: unable to prepare device", waveformId), this);
                                }
                            }
                            else if (!cancelled)
                            {
                                throw new SmartException(String.Format("UploadReferenceWaveform {0} failed :: invalid wavefrom", waveformId), this);
                            }
                        }
                        else if (!cancelled)
                        {
                            throw new SmartException(String.Format("UploadReferenceWaveform failed :: not a reference trace", waveformId), this);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to UploadReferenceWaveform :: an excpetion was caught", e);
                        result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Uploads the setup.
        /// </summary>
        /// <param name="setupNumber">The setup number.</param>
        /// <param name="setup">The setup.</param>
        public bool UploadSetup(Int32 setupNumber, SelmetraSetup setup)
        {
            cancelled = false;
            bool result = false;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("UploadSetup {0}", setupNumber));
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    try
                    {
                        // Slot 0 is the live setup: it is programmed directly, and ForceRun then
                        // arms the trigger. Any other number goes through the save-and-restore
                        // sequence below.
                        if (setupNumber != 0)
                        {
                            SelmetraSetup activeSetup;
                            UpdateUIProgressBar(4, 0, true);
                            //save current setup
                            GetActiveSetup(out activeSetup);

                            UpdateUIProgressBar(4, 1, true);
                            //program setup
                            result = ProgramActiveSetup(setup);

                            // result &= keeps any earlier false while the later steps still run. A
                            // ProgramActiveSetup that fails without a cancel throws instead and
                            // skips every step after it.
                            UpdateUIProgressBar(4, 2, true);
                            //save active setup
                            result &= SaveActiveSetup(setupNumber);

                            UpdateUIProgressBar(4, 3, true);
                            //recall setup
                            result &= ProgramActiveSetup(activeSetup);

                            // The bar reaches 4 of 4 and is then hidden by the next call.
                            UpdateUIProgressBar(4, 4, true);
                            UpdateUIProgressBar(4, 4, false);
                        }
                        else
                        {
                            result = ProgramActiveSetup(setup);
                            // ForceRun sends the arm trigger whatever instrumentHeld says and
                            // clears it on acknowledgement. Run, by contrast, sends nothing unless
                            // this class has held the instrument.
                            ForceRun();
                        }
                    }
                    catch (Exception e)
                    {
                        log.Warning("Unable to UploadSetup :: an exception was caught", e);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Maps a key to the number sent to the instrument. Keys not listed return -1, which
        /// UploadKeyPress sends as the text "-1".
        /// </summary>
        private Int32 ConvertSelmetraKeyToPrismKey(SelmetraKeyID keyId)
        {
            switch (keyId)
            {
                case SelmetraKeyID.KEY_UP:
                    return 4;
                case SelmetraKeyID.KEY_CHA:
                    return 1;
                case SelmetraKeyID.KEY_CHB:
                    return 2;
                case SelmetraKeyID.KEY_CHC:
                    return 3;
                case SelmetraKeyID.KEY_CHD:
                    return 5;
                case SelmetraKeyID.KEY_DOWN:
                    return 5;
                case SelmetraKeyID.KEY_CAP:
                    return 6;
                case SelmetraKeyID.KEY_HOLD: //used to run
                    return 16;
                case SelmetraKeyID.KEY_Function: //mode
                    return 19;
                case SelmetraKeyID.KEY_MENU:
                    return 17;
                case SelmetraKeyID.KEY_CANCEL:
                    return 7;
                default:
                    return -1;
            }
        }
        public bool UploadKeyPress(SelmetraKeyID keyId)
        {
            Assert.IsTrue(keyId != SelmetraKeyID.KEY_UNDEFINED, "KeyId invalid");
            cancelled = false;
            bool result = false;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("UploadKeyPress {0}", keyId.ToString()));
            }
            lock (this)
            {
                if (CheckConnection())
                {
                    // The mapped number goes out as decimal text. Example: KEY_MENU maps to 17 and
                    // is sent as the two UTF-8 bytes of "17".
                    string keyIdAsString = String.Format("{0}", ConvertSelmetraKeyToPrismKey(keyId));
                    byte[] keyIdAsData = System.Text.Encoding.UTF8.GetBytes(keyIdAsString);
                    //send command
                    TAcknowledgeType response = HandleCommand(new CommandFrame((int)FrameType.FrameIdKeyPress, keyIdAsData));
                    result = (response == TAcknowledgeType.ackAcknowledged);
                    if (result)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(String.Format("UploadKeyPress {0} failed :: invalid command response {1}", keyId.ToString(), response));
                        }
                    }
                    else if (!cancelled)
                    {
                        // No try/catch surrounds this method, so unlike the other public
                        // operations a rejected key press throws SmartException to the caller
                        // unless a cancel is pending. A failed connection check returns false
                        // instead.
                        throw new SmartException(String.Format("UploadKeyPress {0} failed :: Invalid command response {1}", keyId.ToString(), response), this);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// GetIdentification calls this with the reported software version, and each
        /// SelmetraPrismWaveForm later receives the flag at construction. A null version throws
        /// ArgumentNullException, which GetIdentification's catch turns into a false result.
        /// </summary>
        private void SetupTimeStampFlagAdjustment(String softVersion)
        {
            if (softVersion == null)
                throw new ArgumentNullException("softVersion");
            //timestamps are always adjusted
            useTimeStampAdjustment = true;
            try
            {
                log.Debug(softVersion);
                // The first character is dropped before parsing. Example: "x1.2.3" becomes
                // "1.2.3", which Version.Parse accepts; "1.2" becomes ".2", which it rejects, and
                // the catch logs that as an error. An empty string makes Remove throw, and the
                // same catch swallows it.
                softVersion = softVersion.Remove(0, 1);
                log.Debug(softVersion);
                Version.Parse(softVersion);
                useTimeStampAdjustment = true;
            }
            catch (Exception e)
            {
                log.Error(String.Format("SetupTimeStampFlagAdjustment softVersion= {1}/exception : {0}", e.Message, softVersion));
            }
        }
		
		/// <summary>
		/// Sends nothing and reports success.
		/// </summary>
		public bool TurnGetFullScreenModeOff()
		{
			return true;
		}

        public bool TurnGetFullScreenModeOn()
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("TurnGetFullScreenModeOn");
            }
            try
            {
                // Sends FrameIdCplFullScreen with two text parameters, "10" and "1", each as UTF-8
                // bytes. It takes no lock and does no connection check, and it returns true
                // whatever happens; a rejected reply or an exception is only logged.
                byte[] eventid = Encoding.UTF8.GetBytes("10");
                byte[] fullScreen = Encoding.UTF8.GetBytes("1");
                //send command
                TAcknowledgeType response = HandleCommand(new CommandFrame((int)FrameType.FrameIdCplFullScreen, eventid, fullScreen));
                if (response == TAcknowledgeType.ackAcknowledged)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("TurnGetFullScreenModeOn succeeded");
                    }
                }
                else
                {
                    log.Warning(String.Format("TurnGetFullScreenModeOn failed: {0}", response));
                }
            }
            catch (Exception e)
            {
                log.Warning("Unable to TurnGetFullScreenModeOn :: an exception was caught", e);
            }
            return true;
        }
        public void ChangeSpeed(Int32 idx)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("ChangeSpeed");
            }
            //get speed 
            string speedAsString = String.Format("{0}", idx);
            // idx goes out as decimal text, for example 3 as "3", in a FrameIdCplEventOn frame
            // through SendCommand. No lock is taken and the outcome is not checked.
            byte[] speedAsData = Encoding.UTF8.GetBytes(speedAsString);
            //send command
            SendCommand(new CommandFrame((Int32)FrameType.FrameIdCplEventOn, speedAsData), false);
        }

        /// <summary>
        /// Every exchange in this class goes through here. After the base exchange, a nack or bad
        /// response resets the protocol before the caller sees the result, while timeouts and
        /// acknowledgements leave it alone. Callers read the reply payload from responseData, which
        /// only the On handlers below fill.
        /// </summary>
        public override TAcknowledgeType HandleCommand(CommandFrame command)
        {
            //sanity check
            Assert.NotNull(command, "Command not specified");
            TAcknowledgeType response = base.HandleCommand(command);
            if ((response == TAcknowledgeType.ackNack) || (response == TAcknowledgeType.ackBadResponse))
            {
                protocol.Reset();
            }
            return response;
        }

        /// <summary>
        /// The on cpl full screen.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnCplFullScreen(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnCplFullScreen");
            }
            // This handler leaves responseData untouched, as do OnAck, OnKeyPress and OnNack.
            // Replies to recall, save, key press and the full-screen event therefore give callers
            // no payload, only the acknowledgement.
            return true;    
        }

        /// <summary>
        /// The on ack.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnAck(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnAck");
            }
            return true;
        }

        /// <summary>
        /// The on key press.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnKeyPress(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnKeyPress");
            }
            return true;
        }

        /// <summary>
        /// The on frame count.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnQueryActiveReplayFrameCount(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryActiveReplayFrameCount");
            }
            // parameters[0] must be the payload as a byte array; any other type throws
            // InvalidCastException here. The payload replaces whatever responseData held, and
            // GetReplaySnapShotCount parses it as comma-separated text.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on frame.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnSetActiveReplayFrame(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnSetActiveReplayFrame");
            }
            // Stores the reply to FrameIdSetActiveReplayFrame; SetActiveReplaySnapShot goes by the
            // acknowledgement alone.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on nack.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnNack(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnNack");
            }
            return true;
        }
        
        /// <summary>
        /// The on ping.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnPing(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnPing");
            }
            // Ping payloads also overwrite responseData. GetActiveSetup pings after decoding, so
            // that payload is what responseData holds when it returns.
            responseData = (byte[])parameters[0];
            return true;
        }
        
        /// <summary>
        /// The on speed up.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnSpeedUp(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnSpeedUp");
            }
            // Registered for FrameIdSpeedUp, which AddCommands names as the reply id for
            // FrameIdSpeedUp, FrameIdSpeedDown and FrameIdCplEventOn alike.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on switch on.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnSwitchOn(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnSwitchOn");
            }
            // Stores the reply to FrameIdSwitchOn in the shared field, like the other payload
            // handlers.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on program waveform block.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public bool OnProgramWaveFormBlock(params Object[] parameters)
        {
                //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnProgramWaveFormBlock");
            }
            // Stores the reply to the reference block upload. UploadReferenceWaveform clears
            // responseData before sending and then judges by the acknowledgement.
            responseData = (byte[])parameters[0];
            return true;
        }
        /// <summary>
        /// The on program waveform prepare.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public bool OnProgramWaveFormPrepare(params Object[] parameters)
        {
                //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnProgramWaveFormPrepare");
            }
            // Stores the reply to the prepare command that PrepareDeviceForReferenceTrace sends
            // before the block upload.
            responseData = (byte[])parameters[0];
            return true;
        }
        /// <summary>
        /// The on program setup prepare.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public bool OnProgramSetupPrepare(params Object[] parameters)
        {
                //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnProgramSetupPrepare");
            }
            // Stores the reply to the prepare command that PrepareDeviceForProgrammingSetup sends
            // before ProgramActiveSetup's block.
            responseData = (byte[])parameters[0];
            return true;
        }
        /// <summary>
        /// The on program setup block.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public bool OnProgramSetupBlock(params Object[] parameters)
        {
                //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnProgramSetupBlock");
            }
            // Stores the reply to the setup block sent by ProgramActiveSetup, which judges success
            // by the acknowledgement.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on block.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnBlock(params Object[] parameters)
        {
            // A block reply carries two parameters: the payload and a flag cast to Boolean marking
            // the last block. A missing second entry throws IndexOutOfRangeException and a
            // non-Boolean one throws InvalidCastException.
            responseData = (byte[])parameters[0];
            lastBlock = (Boolean)parameters[1];

            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnBlock - Last=" + lastBlock.ToString());
            }
            return true;
        }

        /// <summary>
        /// The on hold.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnHold(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnHold");
            }
            // Stores the reply to FrameIdHold; Hold decides by the acknowledgement and parses only
            // the status reply.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on identification.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnIdentification(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnIdentification");
            }

            // GetIdentification hands this payload to SetData of a new identification object.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on instrument status.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnInstrumentStatus(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnInstrumentStatus");
            }
            // Hold parses this payload as a decimal integer and reads bit 8 of it.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on arm trigger.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnArmTrigger(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnArmTrigger");
            }
            // Run and ForceRun send the arm trigger and go by the acknowledgement alone.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on cpl version.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnCplVersion(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnCplVersion");
            }
            // Stores the version reply in the shared field like the other payload handlers.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on query print data.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnQueryPrintData(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryPrintData");
            }
            // GetScreen parses this payload as a decimal length, a 0x2C byte, then the image
            // bytes. lastBlock is cleared for this reply type.
            responseData = (byte[])parameters[0];
            lastBlock = false;
            return true;
        }

        /// <summary>
        /// The on query setup.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnQuerySetup(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQuerySetup");
            }
            // Shared by the active setup query and the stored setup header query. GetActiveSetup
            // hands this payload to SetValueBlock.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on query measurement.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnQueryMeasurement(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryMeasurement");
            }
            // Shared by GetMeasurementInfo, which decodes the payload as a value block, and
            // DownloadValues, which splits it as comma-separated text.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on query instrument.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnQueryInstrument(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryInstrument");
            }
            // GetInstrumentProperty parses this payload as a decimal integer.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on query value.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnQueryValue(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryValue");
            }
            // GetSettingValue strips a fixed text prefix from this payload and parses the rest as
            // an integer.
            responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// The on query waveform.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public bool OnQueryWaveform(params Object[] parameters)
        {
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryWaveform");
            }
            // Registered for both trend trace query frames, so header and data set replies land in
            // the same field. GetActiveWaveform copies the header out before it asks for the data
            // set.
            responseData = (byte[])parameters[0];
            return true;
        }
        /// <summary>
        /// Each entry pairs a command frame id with a second frame id, which matches the command
        /// for most entries. FrameIdCplFullScreen pairs with FrameIdCplEventOn, FrameIdNextBlock
        /// with FrameIdBlock, and FrameIdSpeedDown and FrameIdCplEventOn with FrameIdSpeedUp. Every
        /// second id used here has a handler registered in AddResponses.
        /// </summary>
        protected override void AddCommands()
        {
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdCplFullScreen, 1000, 0, (Int32)FrameType.FrameIdCplEventOn, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdPing, 300, 0, (Int32)FrameType.FrameIdPing, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdArmTrigger, 500, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdArmTrigger, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdCplVersion, 500, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdCplVersion, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdSwitchOn, 500, 0, (Int32)FrameType.FrameIdSwitchOn, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdSpeedUp, 500, 0, (Int32)FrameType.FrameIdSpeedUp, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdSpeedDown, 500, 0, (Int32)FrameType.FrameIdSpeedUp, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdCplEventOn, 500, 0, (Int32)FrameType.FrameIdSpeedUp, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdPrepareSetupForProgramming, 1000, 0, (Int32)FrameType.FrameIdPrepareSetupForProgramming, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdProgramSetup, 5000, 0, (Int32)FrameType.FrameIdProgramSetup, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdPrepareWaveformForProgramming, 1000, 0, (Int32)FrameType.FrameIdPrepareWaveformForProgramming, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdProgramWaveformBlock, 2000, 0, (Int32)FrameType.FrameIdProgramWaveformBlock, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdBlock, 5000, 0, (Int32)FrameType.FrameIdBlock, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdNextBlock, 5000, 0, (Int32)FrameType.FrameIdBlock, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdHold, 5000, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdHold, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryIdentification, 3000, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdQueryIdentification, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryInstrumentStatus, 5000, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdQueryInstrumentStatus, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryValue, 1000, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdQueryValue, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryTrendTrace1, 10000, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdQueryTrendTrace1, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryTrendTrace2, 30000, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdQueryTrendTrace2, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryPrintData, 10000, 0, (Int32)FrameType.FrameIdQueryPrintData, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryMeasurement, 1000, 0, (Int32)FrameType.FrameIdQueryMeasurement, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryInstrument, 5000, 0, (Int32)FrameType.FrameIdQueryInstrument, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryActiveSetup, 1000, 0, (Int32)FrameType.FrameIdQueryActiveSetup, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryStoredSetupHeader, 1000, 0, (Int32)FrameType.FrameIdQueryStoredSetupHeader, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdRecallSetup, 5000, 0, (Int32)FrameType.FrameIdRecallSetup, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdSaveSetup, 5000, 0, (Int32)FrameType.FrameIdSaveSetup, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdKeyPress, 1000, 0, (Int32)FrameType.FrameIdKeyPress, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdQueryActiveReplayFrameCount, 1000, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdQueryActiveReplayFrameCount, (Int32)DataDirection.Send));
            base.AddCommand(new CommandInfo((Int32)FrameType.FrameIdSetActiveReplayFrame, 1000, (Int32)AssertionType.Warning, (Int32)FrameType.FrameIdSetActiveReplayFrame, (Int32)DataDirection.Send));
        }

        /// <summary>
        /// Maps each reply frame id to the handler that receives its parameters. Most handlers
        /// store parameters[0] in responseData, which the helper that sent the command reads once
        /// HandleCommand returns.
        /// </summary>
        protected override void AddResponses()
        {
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdCplEventOn, OnCplFullScreen));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdAcknowledge, OnAck));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdArmTrigger, OnArmTrigger));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdCplVersion, OnCplVersion));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdNoAcknowledge, OnNack));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdPing, OnPing));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdSwitchOn, OnSwitchOn));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdSpeedUp, OnSpeedUp));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdPrepareSetupForProgramming, OnProgramSetupPrepare));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdProgramSetup, OnProgramSetupBlock));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdPrepareWaveformForProgramming, OnProgramWaveFormPrepare));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdProgramWaveformBlock, OnProgramWaveFormBlock));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdBlock, OnBlock));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdHold, OnHold));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryIdentification, OnIdentification));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryInstrumentStatus, OnInstrumentStatus));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryValue, OnQueryValue));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryTrendTrace1, OnQueryWaveform));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryTrendTrace2, OnQueryWaveform));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryPrintData, OnQueryPrintData));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryMeasurement, OnQueryMeasurement));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryInstrument, OnQueryInstrument));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryActiveSetup, OnQuerySetup));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryStoredSetupHeader, OnQuerySetup));
            // Recall and save replies go to OnAck, so RecallSetup and SaveActiveSetup judge
            // success by the acknowledgement alone.
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdRecallSetup, OnAck));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdSaveSetup, OnAck));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdKeyPress, OnKeyPress));

            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdQueryActiveReplayFrameCount, OnQueryActiveReplayFrameCount));
            base.AddResponse(new ResponseInfo((Int32)FrameType.FrameIdSetActiveReplayFrame, OnSetActiveReplayFrame));
        }
        /// <summary>
        /// Gets the screen.
        /// </summary>
        /// <param name="screenNumber">The screen number.</param>
        /// <param name="screen">The screen.</param>
        /// <param name="fullScreen">if set to <c>true</c> [full screen].</param>
        private bool GetScreen(Int32 screenNumber, out SelmetraScreen screen, bool fullScreen)
        {
            screen = null;
            // Returning null here, before any traffic, is the one case in which callers get no
            // screen object.
            if (cancelled)
            {
                return false;
            }
            bool result = false;
            // The screen object is created before the query. A failed read therefore hands callers
            // an empty SelmetraPrismScreen, not null. Null comes back only when a cancel is pending
            // on entry.
            screen = new SelmetraPrismScreen();
            SelmetraPrismScreen prismScreen = (SelmetraPrismScreen)screen;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("GetScreen {0}", screenNumber));
            }
            lastBlock = false;
            TAcknowledgeType response = HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryPrintData));
            // A timeout earns one retry; any other failure falls through with result false and an
            // empty screen.
            if (response == TAcknowledgeType.ackTimeout)
            {
                response = HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryPrintData));
            }
            if (response == TAcknowledgeType.ackAcknowledged)
            {
                //organize data - ignore image size and type		
                protocol.Reset();
                int i = 0;
                // The payload begins with the image length as decimal text, ended by the first
                // 0x2C byte. Example: text "1234", the separator at index 4, then image bytes;
                // imageLength is 1234 and bytes 5 to 1238 are copied. Without a separator, result
                // stays false.
                for (; i < responseData.Length; i++)
                {
                    if (responseData[i] == 0x2C)
                        break;
                }
                if (i < responseData.Length)
                {
                    // A prefix that is not a number makes Convert.ToInt32 throw FormatException.
                    // GetScreen has no catch, so the exception reaches the calling operation's
                    // catch.
                    int imageLength = Convert.ToInt32(Encoding.UTF8.GetString(responseData, 0, i));
                    byte[] pbImageData = new byte[imageLength];
                    // Bytes past the stated length are ignored. A length larger than what follows
                    // the separator throws IndexOutOfRangeException to the caller.
                    for (int j = 0; j < imageLength; j++)
                        pbImageData[j] = responseData[i + 1 + j];
                    prismScreen.AddBlock(pbImageData);
                    // The screen is stamped with the host clock, not an instrument time. Callers
                    // copy this stamp onto setup and snapshot info or replace it with a waveform's
                    // stamp.
                    prismScreen.TimeStamp = DateTime.Now;
                    //use WPF to decode png image
                    prismScreen.DecodePNG();
                    result = true;
                }
            }

            return result;
        }
        /// <summary>
        /// Gets the active setup.
        /// </summary>
        /// <param name="setup">The setup.</param>
        private bool GetActiveSetup(out SelmetraSetup setup)
        {
            setup = null;

            if (cancelled) return false;
            bool result = false;
            // The setup exists before the query, so unless a cancel is pending on entry, callers
            // get a non-null setup even when the read fails and false is returned.
            setup = new SelmetraSetup(0, intrumentType);
            setup.TimeStamp = DateTime.Now;
            byte[] commandData = new byte[] { 48 };
            responseData = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("GetActiveSetup");
            }
            //send command
            TAcknowledgeType response = HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryActiveSetup, commandData));
            //load setup
            if (response == TAcknowledgeType.ackAcknowledged)
            {
                // The payload is used only when it is present, no cancel has arrived meanwhile and
                // SetValueBlock accepts it; the return value is then DecodeValueBlock's.
                if ((responseData != null) && (!cancelled) && (setup.SetValueBlock(responseData)))
                {
                    result = true;
                    result = setup.DecodeValueBlock();
                    // The result of this ping is not checked, and its reply overwrites
                    // responseData through OnPing.
                    response = HandleCommand(new CommandFrame((int)FrameType.FrameIdPing));
                }
            }
            else if (!cancelled)
            {
                // A timeout is the only failure that passes this Assert.IsTrue; the debug line
                // below then reports the setup as unavailable and false is returned.
                Assert.IsTrue(response == TAcknowledgeType.ackTimeout, "Failed to get active setup :: unexpected response");
                //report
                if (log.IsDebugEnabled)
                {
                    log.Debug("Unable to get active setup :: setup not available");
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the active waveform.
        /// </summary>
        /// <param name="waveformId">The waveform id.</param>
        /// <param name="waveform">The waveform.</param>
        /// <param name="headerOnly">if set to <c>true</c> [header only].</param>
        private bool GetActiveWaveform(SelmetraWaveformID waveformId, out SelmetraWaveform waveform, bool headerOnly = false)
        {
            waveform = null;
            if (cancelled) return false;
            bool result = false;
            //wavefrom as data
            string waveformIdAsString = String.Format("{0,2}", (Int32)waveformId);
            // The id is right-aligned in two characters. Example: 3 becomes " 3", 12 stays "12",
            // and 123 becomes "123", since the width is only a minimum.
            byte[] waveformIdAsData = Encoding.UTF8.GetBytes(waveformIdAsString);
            // Each trace takes two queries carrying the same id text: FrameIdQueryTrendTrace1 with
            // the header block type, then FrameIdQueryTrendTrace2 with the data set block type.
            byte[] headerData = new byte[] { (byte)TWaveformBlockType.BlockTypeWaveformHeader };
            byte[] datasetData = new byte[] { (byte)TWaveformBlockType.BlockTypeDataSet };
            byte[] headerBlock = null;
            byte[] datasetBlock = null;
            responseData = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("GetActiveWaveform({0})", waveformId));
            }
            //get header
            TAcknowledgeType response = HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryTrendTrace1, waveformIdAsData, headerData));
            //disabled channels will only return a header with all zeroes
            channelDisabled = (response == TAcknowledgeType.ackTimeout);
            // A timed-out header ends the read before the acknowledgement check below, so disabled
            // channels never reach the assertion.
            if (channelDisabled)
            {
                return false;
            }
            log.Info("GetActiveWaveform. Response: " + response.ToString() + "******************************");
            if (response == TAcknowledgeType.ackAcknowledged)
            {
                // The header payload is copied out and the field cleared before the data set
                // query, because both replies arrive through OnQueryWaveform into the same
                // responseData.
                headerBlock = responseData;
                responseData = null;
                // With headerOnly set, datasetBlock stays null and AddBlock receives only the
                // header; GetChannelInfo relies on this to read TraceInfo without fetching
                // samples.
                if (!cancelled)
                {
                    //query waveform
                    if (!headerOnly)
                    {
                        //get data
                        response = HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryTrendTrace2, waveformIdAsData, datasetData));
                        if (response == TAcknowledgeType.ackAcknowledged)
                        {
                            datasetBlock = responseData;
                        }
                        else if (!cancelled)
                        {
                            // There is no catch in this helper, so this exception leaves
                            // GetActiveWaveform and abandons any reads the caller still had
                            // queued.
                            throw new SmartException("Failed to get active waveform data :: invalid command response", this);
                        }
                    }
                    //update
                    waveform = new SelmetraPrismWaveForm(waveformId, useTimeStampAdjustment);
                    // The waveform is built with useTimeStampAdjustment, and Decode's result
                    // becomes the return value only when AddBlock accepts the blocks.
                    if ((!cancelled) && (waveform.AddBlock(headerBlock, datasetBlock)))
                    {
                        result = waveform.Decode();
                    }
                }
            }
            else if (!cancelled)
            {
                // Only a timeout passes this Assert.IsTrue; a nack or bad response has already
                // reset the protocol in HandleCommand.
                Assert.IsTrue(response == TAcknowledgeType.ackTimeout, "Failed to get active waveform :: unexpected response");
                if (log.IsDebugEnabled)
                {
                    log.Debug(String.Format("Unable to get active waveform header :: waveform not available '{0}'", waveformId));
                }
            }
            return result;
        }

        /// <summary>
        /// Downloads the trend plot snapshot.
        /// </summary>
        private bool DownloadTrendPlotSnapshot()
        {
            // The checks below run in order: a missing screen skips everything, a missing setup
            // skips the traces, and the packet is dispatched only when the setup was read.
            if (cancelled) return false;
            bool result = true;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadTrendPlotSnapshot");
            }
            // The caller already holds this lock; taking it again on the same thread does not
            // block.
            lock (this)
            {
                try
                {
                    // Apart from TimeStamp, which is copied from the screen below, this snapshot
                    // info keeps its defaults.
                    SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo();
                    dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
                    UpdateUIProgressBar(6, 0, true);
                    SelmetraScreen selmetraScreen = null;
                    if (GetScreen(0, out selmetraScreen, false))
                    {
                        dataCollector.AddDataValue("Screen", selmetraScreen);
                        snapShotInfo.TimeStamp = selmetraScreen.TimeStamp;
                        UpdateUIProgressBar(6, 1, true);
                        SelmetraSetup selmetraSetup = null;
                        if (GetActiveSetup(out selmetraSetup))
                        {
                            dataCollector.AddDataValue("Setup", selmetraSetup);
                            selmetraSetup.TimeStamp = selmetraScreen.TimeStamp;
                            SelmetraWaveform selmetraWaveform = null;
                            //update 1
                            UpdateUIProgressBar(6, 2, true);
                            // ReadingEnabled asks the instrument with a setting query first, so a
                            // reading that is switched off costs one query and no trace reads.
                            // Indexes 0 to 3 pair with TrendTrace1 to TrendTrace4.
                            if (ReadingEnabled(0) && GetActiveWaveform(SelmetraWaveformID.TrendTrace1, out selmetraWaveform, false))
                            {
                                dataCollector.AddDataValue("TrendTraceReading1", selmetraWaveform);
                            }
                            //update 2
                            UpdateUIProgressBar(6, 3, true);
                            if ((ReadingEnabled(1) && GetActiveWaveform(SelmetraWaveformID.TrendTrace2, out selmetraWaveform, false)))
                            {
                                dataCollector.AddDataValue("TrendTraceReading2", selmetraWaveform);
                            }
                            //update 3
                            UpdateUIProgressBar(6, 4, true);
                            if (ReadingEnabled(2) && GetActiveWaveform(SelmetraWaveformID.TrendTrace3, out selmetraWaveform, false))
                            {
                                dataCollector.AddDataValue("TrendTraceReading3", selmetraWaveform);
                            }
                            //update 4
                            UpdateUIProgressBar(6, 5, true);
                            if (ReadingEnabled(3) && GetActiveWaveform(SelmetraWaveformID.TrendTrace4, out selmetraWaveform, false))
                            {
                                dataCollector.AddDataValue("TrendTraceReading4", selmetraWaveform);
                            }
                            //finish
                            UpdateUIProgressBar(6, 6, true);
                            // Progress reaches 6 of 6 before the dispatch and is hidden
                            // afterwards; a cancel skips the dispatch but result stays true.
                            if (!cancelled)
                            {
                                dataCollector.DispatchDataPacket();
                            }
                            UpdateUIProgressBar(6, 6, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warning("Unable to DownloadTrendPlotSnapshot :: an exception was caught", e);
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the active logging snapshot.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        private void GetActiveLoggingSnapshot(Int32 index, Int32 count)
        {
            // A cancel pending on entry returns without adding anything to the data collector.
            if (cancelled) return;
            // Logging and Replay are both set, and Index and Count come from the caller unchanged.
            SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo();
            snapShotInfo.Logging = true;
            snapShotInfo.Replay = true;
            snapShotInfo.Count = count;
            snapShotInfo.Index = index;
            dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
            // Without a catch here, a data set failure thrown by GetActiveWaveform abandons the
            // remaining traces and the dispatch and passes the exception on to the caller.
            SelmetraWaveform selmetraWaveform = null;
            //primary waveform channel A
            if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace1, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformA", selmetraWaveform);
                // Each trace that is read overwrites TimeStamp, so the snapshot ends up stamped by
                // the last trace read in this order, channel D persistence when present.
                snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
            }
            //persistence waveform channel A
            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace1, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformAPersistence", selmetraWaveform);
                snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
            }
            //primary waveform channel B
            if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace2, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformB", selmetraWaveform);
                snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
            }
            //persistence waveform channel B
            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace2, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformBPersistence", selmetraWaveform);
                snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
            }
            //primary waveform channel C
            if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace3, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformC", selmetraWaveform);
                snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
            }
            //persistence waveform channel C
            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace3, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformCPersistence", selmetraWaveform);
                snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
            }
            //primary waveform channel D
            if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace4, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformD", selmetraWaveform);
                snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
            }
            //persistence waveform channel D
            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace4, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformDPersistence", selmetraWaveform);
                snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
            }
            //notify observers
            if (!cancelled)
            {
                dataCollector.DispatchDataPacket();
            }
        }
        /// <summary>
        /// Gets the active replay snapshot.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        private void GetActiveReplaySnapshot(Int32 index, Int32 count)
        {
            if (cancelled) return;
            SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo();
            snapShotInfo.Logging = false;
            snapShotInfo.Replay = true;
            snapShotInfo.Count = count;
            snapShotInfo.Index = index;
            // Only index 0 is marked Last. DownloadReplaySnapshot walks indexes up to 0, so the
            // final frame of the walk carries the flag. Example: with activeFrame 3 the indexes
            // are -2, -1 and 0, and only the third packet is Last.
            snapShotInfo.Last = (index == 0);
            dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
            SelmetraScreen selmetraScreen = null;
            if (GetScreen(0, out selmetraScreen, false))
            {
                dataCollector.AddDataValue("Screen", selmetraScreen);
                // The snapshot takes the screen's host-clock stamp; unlike the logging snapshot,
                // waveform stamps are not copied here.
                snapShotInfo.TimeStamp = selmetraScreen.TimeStamp;
            }
            SelmetraWaveform selmetraWaveform = null;
            //primary waveform channel A
            if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace1, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformA", selmetraWaveform);
            }
            //persistence waveform channel A
            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace1, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformAPersistence", selmetraWaveform);
            }
            //primary waveform channel B
            if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace2, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformB", selmetraWaveform);
            }
            //persistence waveform channel B
            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace2, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformBPersistence", selmetraWaveform);
            }
            //primary waveform channel C
            if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace3, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformC", selmetraWaveform);
            }
            //persistence waveform channel C
            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace3, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformCPersistence", selmetraWaveform);
            }
            //primary waveform channel D
            if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace4, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformD", selmetraWaveform);
            }
            //persistence waveform channel D
            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace4, out selmetraWaveform, false))
            {
                dataCollector.AddDataValue("WaveformDPersistence", selmetraWaveform);
            }
            if (!cancelled)
            {
                dataCollector.DispatchDataPacket();
            }
        }
        /// <summary>
        /// Gets the stored setup header.
        /// </summary>
        /// <param name="setupNumber">The setup number.</param>
        /// <param name="setup">The setup.</param>
        private bool GetStoredSetupHeader(Int32 setupNumber, out SelmetraSetup setup)
        {
            setup = null;
            if (cancelled) return false;
            bool result = false;
            //setup number as data
            string setupNumberAsString = String.Format("{0}", setupNumber);
            byte[] setupNumberAsData = Encoding.UTF8.GetBytes(setupNumberAsString);
            responseData = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("GetStoredSetupHeader({0})", setupNumber));
            }
            if (setupNumber > 0)
            {
                //send command
                TAcknowledgeType response = HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryStoredSetupHeader, setupNumberAsData));
                if (response == TAcknowledgeType.ackAcknowledged)
                {
                    if (responseData != null)
                    {
                        setup = new SelmetraSetup(setupNumber, intrumentType);
                        result = setup.SetHeaderBlock(responseData);
                    }
                }
            }
            else
            {
                throw new Exception("A stored setup nust have a number > 0");
            }
            return result;
        }
        /// <summary>
        /// Recalls the setup.
        /// </summary>
        /// <param name="setupNumber">The setup number.</param>
        private bool RecallSetup(Int32 setupNumber)
        {
            // The slot number goes out as decimal text and only an acknowledged reply counts.
            // DownloadStoredSnapshot passes numbers up to 20 unchanged and larger ones shifted to
            // 1001 and up.
            if (cancelled) return false;
            bool result = false;
            //setup number as data 
            string setupNumberAsString = String.Format("{0}", setupNumber);
            byte[] setupNumberAsData = Encoding.UTF8.GetBytes(setupNumberAsString);
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("RecallSetup({0})", setupNumber));
            }
            //send command
            if (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdRecallSetup, setupNumberAsData)) == TAcknowledgeType.ackAcknowledged)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Downloads the selected snapshot.
        /// </summary>
        /// <param name="activeSnapshot">if set to <c>true</c> [active snapshot].</param>
        /// <param name="modeId">The mode id.</param>
        /// <param name="setup">The setup.</param>
        /// <param name="progressTotal">The progress total.</param>
        /// <param name="progressActual">The progress actual.</param>
        private bool DownloadSelectedSnapshot(bool activeSnapshot, SelmetraInstrumentModeID modeId, ref SelmetraSetup setup, Int32 progressTotal, Int32 progressActual)
        {
            // Returns true only when no cancel is pending at the end and at least one of setup,
            // screen or channel A or B waveform was captured; the packet is dispatched under the
            // same condition.
            if (cancelled) return false;
            Int32 capturedWaveforms = 0;
            if (dataCollector != null)
            {
                SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo();
                dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
                // Progress example with total 6 and start 0: the calls report 0, 1 and 2 before
                // the waveforms and 3, 4, 5 and 6 after them, reaching the total;
                // DownloadActiveSnapshot and DownloadStoredSnapshot then hide the bar.
                UpdateUIProgressBar(progressTotal, progressActual++, true);
                // A null setup is filled from the live instrument. A setup passed in keeps its own
                // number and instrument type and only takes over the live value block.
                if (setup == null)
                {
                    if (GetActiveSetup(out setup))
                    {
                        dataCollector.AddDataValue("Setup", setup);
                        capturedWaveforms++;
                    }
                }
                else
                {
                    SelmetraSetup activeSetup;
                    if (GetActiveSetup(out activeSetup))
                    {
                        // The live setup's raw value block is copied into the given setup and
                        // decoded again, so the given object's slot number and the live settings
                        // end up together.
                        setup.SetValueBlock(activeSetup.ValueBlock);
                        setup.DecodeValueBlock();
                        dataCollector.AddDataValue("Setup", setup);
                        capturedWaveforms++;
                    }
                }
                UpdateUIProgressBar(progressTotal, progressActual++, true);
                SelmetraScreen selmetraScreen = null;
                if (GetScreen(0, out selmetraScreen, false))
                {
                    dataCollector.AddDataValue("Screen", selmetraScreen);
                    capturedWaveforms++;
                }
                UpdateUIProgressBar(progressTotal, progressActual++, true);
                // For a live snapshot, setup and snapshot info take the screen's host stamp; for a
                // recalled one, screen and snapshot info take the setup's stamp. Channel A below
                // overrides all three when it is read.
                if (activeSnapshot)
                {
                    setup.TimeStamp = selmetraScreen.TimeStamp;
                    snapShotInfo.TimeStamp = selmetraScreen.TimeStamp;
                }
                else
                {
                    selmetraScreen.TimeStamp = setup.TimeStamp;
                    snapShotInfo.TimeStamp = setup.TimeStamp;
                }
                // Waveforms are read unless this is a live snapshot in monitor mode; recalled
                // snapshots read them in every mode, including the RF default left by a failed
                // mode read.
                if ((modeId != SelmetraInstrumentModeID.WveformMonitor) || (!activeSnapshot))
                {
                    SelmetraWaveform selmetraWaveform = null;
                    //primary waveform channel A
                    if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace1, out selmetraWaveform, false))
                    {
                        // Channel A's time stamp becomes the stamp of setup, snapshot info and
                        // screen alike.
                        dataCollector.AddDataValue("WaveformA", selmetraWaveform);
                        setup.TimeStamp = selmetraWaveform.TimeStamp;
                        snapShotInfo.TimeStamp = selmetraWaveform.TimeStamp;
                        selmetraScreen.TimeStamp = selmetraWaveform.TimeStamp;
                        capturedWaveforms++;
                    }
                    if (!cancelled)
                    {
                        UpdateUIProgressBar(progressTotal, progressActual++, true);
                    }
                    //primary waveform channel B
                    if (!cancelled)
                    {
                        // This path reads only the capture traces of channels A and B.
                        if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace2, out selmetraWaveform, false))
                        {
                            dataCollector.AddDataValue("WaveformB", selmetraWaveform);
                            capturedWaveforms++;
                        }
                    }
                    // These three calls advance the bar by three more steps so that it ends at the
                    // total.
                    UpdateUIProgressBar(progressTotal, progressActual++, true);
                    UpdateUIProgressBar(progressTotal, progressActual++, true);
                    UpdateUIProgressBar(progressTotal, progressActual++, true);
                }
                if ((!cancelled) && (capturedWaveforms > 0))
                {
                    dataCollector.DispatchDataPacket();
                }
            }
            return ((!cancelled) && (capturedWaveforms > 0));
        }
        /// <summary>
        /// Gets the replay snap shot count.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <param name="index">The index.</param>
        private bool GetReplaySnapShotCount(out Int32 count, out Int32 index)
        {
            // Both outputs are 0 whenever false comes back before a reply has been parsed.
            count = 0;
            index = 0;
            if (cancelled) return false;
            bool result = false;

            char[] separator = new char[] { ',' };
            String[] frameData = null;
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("GetReplaySnapShotCount()");
            }
            responseData = null;
            // The reply is comma-separated text: the first field goes into count and the second
            // into index. A reply with a single field throws IndexOutOfRangeException to the
            // caller; a field that fails to parse makes the result false.
            if ((HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryActiveReplayFrameCount)) == TAcknowledgeType.ackAcknowledged) && (responseData != null))
            {
                frameData = Encoding.UTF8.GetString(responseData).Split(separator);
                if (frameData != null)
                {
                    result = Int32.TryParse(frameData[0], System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out count);
                    result &= Int32.TryParse(frameData[1], System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out index);
                }
            }
            return result;
        }
        /// <summary>
        /// Downloads the replay snapshot.
        /// </summary>
        /// <param name="snapShotInfo">The snap shot info.</param>
        private bool DownloadReplaySnapshot(out SelmetraSnapShotInfo snapShotInfo)
        {
            snapShotInfo = null;
            if (cancelled) return false;
            Int32 totalFrames = 0;
            Int32 actualFrame = 0;
            Int32 activeFrame = 0;
            Int32 count = 0;
            // Here the first reply field lands in activeFrame and the second in count. Only
            // activeFrame is used below: as the snapshot's Count, the length of the walk and the
            // progress total.
            if (!GetReplaySnapShotCount(out activeFrame, out count))
            {
                return false;
            }
            snapShotInfo = new SelmetraSnapShotInfo();
            snapShotInfo.Replay = true;
            snapShotInfo.Count = activeFrame;
            snapShotInfo.Index = 0;
            snapShotInfo.First = true;
            dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
            // Example: a first field of 5 gives totalFrames 6, one step for the full frame 0 read
            // here and five for the walk below.
            totalFrames = activeFrame + 1;
            UpdateUIProgressBar(totalFrames, actualFrame, true);
            // The first pass selects frame 0 and reads setup, screen and all eight traces into a
            // packet marked First. If the selection fails, that packet is not dispatched, though
            // the walk below still runs.
            if (SetActiveReplaySnapShot(0))
            {
                SelmetraSetup selmetraSetup = null;
                if (GetActiveSetup(out selmetraSetup))
                {
                    dataCollector.AddDataValue("Setup", selmetraSetup);
                }
                SelmetraScreen selmetraScreen = null;
                if (GetScreen(0, out selmetraScreen, false))
                {
                    dataCollector.AddDataValue("Screen", selmetraScreen);
                }
                SelmetraWaveform selmetraWaveform = null;
                //primary waveform channel A
                if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace1, out selmetraWaveform, false))
                {
                    dataCollector.AddDataValue("WaveformA", selmetraWaveform);
                }
                //persistence waveform channel A
                if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace1, out selmetraWaveform, false))
                {
                    dataCollector.AddDataValue("WaveformAPersistence", selmetraWaveform);
                }
                //primary waveform channel B
                if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace2, out selmetraWaveform, false))
                {
                    dataCollector.AddDataValue("WaveformB", selmetraWaveform);
                }
                //persistence waveform channel B
                if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace2, out selmetraWaveform, false))
                {
                    dataCollector.AddDataValue("WaveformBPersistence", selmetraWaveform);
                }
                //primary waveform channel C
                if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace3, out selmetraWaveform, false))
                {
                    dataCollector.AddDataValue("WaveformC", selmetraWaveform);
                }
                //persistence waveform channel C
                if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace3, out selmetraWaveform, false))
                {
                    dataCollector.AddDataValue("WaveformCPersistence", selmetraWaveform);
                }
                //primary waveform channel D
                if (GetActiveWaveform(SelmetraWaveformID.CaptureBufferTrace4, out selmetraWaveform, false))
                {
                    dataCollector.AddDataValue("WaveformD", selmetraWaveform);
                }
                //persistence waveform channel D
                if (GetActiveWaveform(SelmetraWaveformID.PersistenceTrace4, out selmetraWaveform, false))
                {
                    dataCollector.AddDataValue("WaveformDPersistence", selmetraWaveform);
                }
                // Screen and snapshot take the setup's time stamp, replacing the host time
                // GetScreen gave the screen. selmetraSetup and selmetraScreen are null only when a
                // cancel came in during the reads.
                selmetraScreen.TimeStamp = selmetraSetup.TimeStamp;
                snapShotInfo.TimeStamp = selmetraSetup.TimeStamp;
                if (!cancelled)
                {
                    dataCollector.DispatchDataPacket();
                }
            }
            UpdateUIProgressBar(totalFrames, ++actualFrame, true);
            // The walk runs from -(activeFrame - 1) up to 0. Example: activeFrame 5 visits -4, -3,
            // -2, -1 and 0, five frames, which brings actualFrame from 1 to 6 when each selection
            // succeeds. With activeFrame 0 or 1 the loop does not run.
            for (Int32 i = -activeFrame + 1; i <= 0; i++)
            {
                if (SetActiveReplaySnapShot(i))
                {
                    GetActiveReplaySnapshot(i, activeFrame);
                    UpdateUIProgressBar(totalFrames, ++actualFrame, true);
                }
            }
            UpdateUIProgressBar(totalFrames, totalFrames, false);
            // True is returned once the frame count was read, whatever the individual frames did.
            return true;
        }
        /// <summary>
        /// Sets the active replay snap shot.
        /// </summary>
        /// <param name="snapShotNumber">The snap shot number.</param>
        private bool SetActiveReplaySnapShot(int snapShotNumber)
        {
            if (cancelled) return false;
            bool result = false;
            //frame number as data 
            string frameNumberAsString = String.Format("{0}", snapShotNumber);
            // Negative frame numbers keep their sign in the text: -2 goes out as "-2".
            byte[] frameNumberAsData = Encoding.UTF8.GetBytes(frameNumberAsString);
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("SetActiveReplaySnapShot({0})", snapShotNumber));
            }
            //send command
            responseData = null;
            if (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdSetActiveReplayFrame, frameNumberAsData)) == TAcknowledgeType.ackAcknowledged)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Prepares the device for setup reference trace.
        /// </summary>
        /// <param name="waveformId">The waveform id.</param>
        private bool PrepareDeviceForReferenceTrace(SelmetraWaveformID waveformId)
        {
            // Sends the waveform id in the same two-character form GetActiveWaveform uses, plus
            // the data set block type; only an acknowledgement counts.
            if (cancelled) return false;
            bool result = false;
            //waveform number as data
            string waveformIdAsString = String.Format("{0,2}", (Int32)waveformId);
            byte[] waveformIdAsData = Encoding.UTF8.GetBytes(waveformIdAsString);
            byte[] datasetData = new byte[] { (byte)TWaveformBlockType.BlockTypeDataSet };
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("PrepareDeviceForReferenceTrace({0})", waveformId));
            }
            //send command
            if (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdPrepareWaveformForProgramming, waveformIdAsData, datasetData)) == TAcknowledgeType.ackAcknowledged)
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Prepares the device for programming setup.
        /// </summary>
        private bool PrepareDeviceForProgrammingSetup()
        {
            if (cancelled) return false;
            bool result = false;
            //setup number as data
            string setupNumberAsString = String.Format("{0}", 0);
            // The prepare command always names slot 0, the live setup. UploadSetup stores the
            // programmed setup in a numbered slot afterwards with SaveActiveSetup.
            byte[] setupNumberAsData = Encoding.UTF8.GetBytes(setupNumberAsString);
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug("PrepareDeviceForProgrammingSetup");
            }
            //send command
            if (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdPrepareSetupForProgramming, setupNumberAsData))
                == TAcknowledgeType.ackAcknowledged) 
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Programs the active setup.
        /// </summary>
        /// <param name="setup">The setup.</param>
        private bool ProgramActiveSetup(SelmetraSetup setup)
        {
            if (cancelled) return false;
            bool result = false;
            IDeque<Byte> queue = new Deque<byte>();
            if (PrepareDeviceForProgrammingSetup())
            {
                // The frame is two fixed leading bytes followed by setup.ValueBlock unchanged. No
                // checksum is appended, unlike the reference waveform upload.
                queue.PushBack(35);
                queue.PushBack(48);
                queue.PushArray(setup.ValueBlock);
                //send command
                TAcknowledgeType response = HandleCommand(new CommandFrame((int)FrameType.FrameIdProgramSetup, queue.PopArray()));
                result = (response == TAcknowledgeType.ackAcknowledged);
                if (result)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(String.Format("ProgramActiveSetup {0} successful", setup.Description));
                    }
                }
                else if (!cancelled)
                {
                    // A rejected block or a failed prepare throws unless a cancel is pending;
                    // ProgramActiveSetup has no catch, so the calling operation's catch handles
                    // it.
                    throw new SmartException(String.Format("ProgramActiveSetup failed :: Invalid command response {0}", response), this);
                }
            }
            else if (!cancelled)
            {
                throw new SmartException("ProgramActiveSetup failed :: unable to prepare device", this);
            }
            return result;
        }
        /// <summary>
        /// Saves the active setup.
        /// </summary>
        /// <param name="setupNumber">The setup number.</param>
        private bool SaveActiveSetup(Int32 setupNumber)
        {
            // Stores the live setup in the given slot. The number travels as decimal text, and
            // success is the acknowledgement alone, since OnAck stores no payload.
            if (cancelled) return false;
            //setup number as data
            string setupNumberAsString = String.Format("{0}", setupNumber);
            byte[] setupNumberAsData = Encoding.UTF8.GetBytes(setupNumberAsString);
            //logging
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("SaveActiveSetup {0}", setupNumber));
            }
            //send command
            return (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdSaveSetup, setupNumberAsData))
                == TAcknowledgeType.ackAcknowledged);
        }
        /// <summary>
        /// Gets the setting value.
        /// </summary>
        /// <param name="settingId">The setting id.</param>
        /// <param name="subSettingId">The sub setting id.</param>
        /// <param name="value">The value.</param>
        private bool GetSettingValue(SelmetraSettingID settingId, Int32 subSettingId, out Int32 value)
        {
            // The setting id and sub-id each go out as decimal text in separate parameters. value
            // is 0 whenever false comes back.
            value = 0;
            if (cancelled) return false;
            bool result = false;
            //setting id as data
            string settingIdAsString = String.Format("{0}", (Int32)settingId);
            byte[] settingIdAsData = Encoding.UTF8.GetBytes(settingIdAsString);
            string subSettingIdAsString = String.Format("{0}", subSettingId);
            byte[] subSettingIdAsData = Encoding.UTF8.GetBytes(subSettingIdAsString);
            //send command
            if (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryValue, settingIdAsData, subSettingIdAsData))
                == TAcknowledgeType.ackAcknowledged)
            {
                if (responseData != null)
                {
                    // The quoted prefix text is removed wherever it occurs and the rest is parsed.
                    // Example: a reply of "ANS:" in quotes followed by 1 leaves "1", so value is
                    // 1; text left over that does not parse gives false.
                    result = Int32.TryParse(System.Text.Encoding.UTF8.GetString(responseData).Replace("\"ANS:\"", String.Empty), System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Channels the enabled.
        /// </summary>
        /// <param name="channelId">The channel id.</param>
        private bool ChannelEnabled(Int32 channelId)
        {
            if (cancelled) return false;
            bool enabled = false;
            Int32 channelEnabled;
            if (GetSettingValue(SelmetraSettingID.InputChannelOnOff, channelId, out channelEnabled))
            {
                enabled = (channelEnabled > 0);
            }
            return enabled;
        }
        /// <summary>
        /// Readings the enabled.
        /// </summary>
        /// <param name="readingId">The reading id.</param>
        private bool ReadingEnabled(Int32 readingId)
        {
            // Any positive setting value counts as enabled. A failed or cancelled query counts as
            // disabled, so the matching trace is skipped.
            if (cancelled) return false;
            bool enabled = false;
            Int32 readingEnabled;
            if (GetSettingValue(SelmetraSettingID.ActivePhenomenaOnOff, readingId, out readingEnabled))
            {
                enabled = (readingEnabled > 0);
            }
            return enabled;
        }
        /// <summary>
        /// Gets the instrument property.
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        /// <param name="value">The value.</param>
        private bool GetInstrumentProperty(SelmetraPropertyID propertyId, out Int32 value)
        {
            // The property id goes out as decimal text; value stays 0 unless the reply parses.
            value = 0;
            if (cancelled) return false;
            bool result = false;
            //property id as data
            string propertyIdAsString = String.Format("{0}", (Int32)propertyId);
            byte[] propertyIdAsData = Encoding.UTF8.GetBytes(propertyIdAsString);
            //send command
            if (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryInstrument, propertyIdAsData))
                == TAcknowledgeType.ackAcknowledged)
            {
                if (responseData != null)
                {
                    // NumberStyles.Any lets the parse accept surrounding white space and a sign.
                    // Example: a reply of " 3 " gives 3.
                    result = Int32.TryParse(System.Text.Encoding.UTF8.GetString(responseData), System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Updates the UI progress bar.
        /// </summary>
        /// <param name="progressTotal">The progress total.</param>
        /// <param name="progressActual">The progress actual.</param>
        /// <param name="show">if set to <c>true</c> [show].</param>
        private void UpdateUIProgressBar(Int32 progressTotal, Int32 progressActual, bool show)
        {
            // While a cancel is pending every update hides the bar, so loops that keep reporting
            // after Cancel cannot show it again.
            if (this.cancelled)
            {
                show = false;
            }
            ParameterEventArgs args = new ParameterEventArgs(new Progress(progressTotal, progressActual, show, true));
            controlCenter.EventControl.TriggerEvent(EventID.ProgressUI.ToString(), "DeviceManagementSubsystem", args);
        }

        private bool CheckConnection()
        {
            // A cancel pending on entry returns false at once, before any ping or prompt.
            if (cancelled) return false;
            Boolean result = true;
            try
            {
                int RetryConnectionCount = 0;
                do
                {
                    // Detect takes the lock again on the same thread without blocking. A
                    // successful ping, or a cancel arriving meanwhile, returns true at once.
                    // Otherwise the user is asked to retry or cancel, and each Retry pings again.
                    if (this.Detect() || cancelled)
                    {
                        return result;
                    }
                    RetryConnectionCount++;
                } while (controlCenter.MessageControl.HandleMessage(
                  "DeviceManagementSubsystem",
                  MessageID.device_not_connected.ToString(),
                  MessageButtons.retryCancel,
                  MessageIcon.Exclamation,
                  true) ==
                  MessageResult.Retry);

                // The aborted message appears only after at least one retry. Example: a failed
                // ping and then Cancel leaves the count at 1 and shows nothing; a failed ping,
                // Retry, another failure and then Cancel leaves it at 2 and shows the message.
                if (RetryConnectionCount > 1)
                {
                    controlCenter.MessageControl.HandleMessage(
                       "DeviceManagementSubsystem",
                       MessageID.operation_aborted.ToString(),
                       MessageButtons.okOnly,
                       MessageIcon.Exclamation,
                       true);
                }
                
                // Any give-up ends with a ConnectionError event and false, so the calling
                // operation does nothing more.
                controlCenter.EventControl.TriggerEvent(EventID.ConnectionError.ToString(), "DeviceManagementSubsystem", null);
                result = false;
            }
            catch (Exception e)
            {
                log.Warning("Check connection failed", e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Reads the instrument status first, so an instrument that is already held is not sent a
        /// second hold command.
        /// </summary>
        private bool Hold()
        {
            if (cancelled) return false;
            bool result = false;
            if ((HandleCommand(new CommandFrame((Int32)FrameType.FrameIdQueryInstrumentStatus)) == TAcknowledgeType.ackAcknowledged) && (responseData != null))
            {
                // The status reply is decimal text, and bit 8 decides instrumentHeld. Example:
                // "256" gives (256 >> 8) & 1 = 1, already held; "512" gives 2 & 1 = 0, so a hold
                // command follows. Text that is not a number makes Int32.Parse throw
                // FormatException to the caller.
                int state = Int32.Parse(Encoding.UTF8.GetString(responseData));
                state = (state >> 8) & 0x1;
                instrumentHeld = (state == 1);
                if (!instrumentHeld)
                {
                    // Only an acknowledged hold sets instrumentHeld, and with it whether a later
                    // Run sends the arm trigger.
                    if (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdHold)) == TAcknowledgeType.ackAcknowledged)
                    {
                        instrumentHeld = true;
                        result = true;
                    }
                }
                result = true;
            }
            return result;
        }
        /// <summary>
        /// UploadSetup uses this after programming the live setup, when the instrument must run
        /// whatever instrumentHeld says.
        /// </summary>
        private bool ForceRun()
        {
            if (cancelled) return false;
            bool result = false;
            if (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdArmTrigger)) == TAcknowledgeType.ackAcknowledged)
            {
                result = true;
                instrumentHeld = false;
            }
            return result;
        }
        private bool Run()
        {
            if (cancelled) return false;
            bool result = false;
            // Without instrumentHeld no frame is sent and false comes back. An unacknowledged
            // trigger leaves instrumentHeld set, so a later Run tries again.
            if (instrumentHeld && (HandleCommand(new CommandFrame((Int32)FrameType.FrameIdArmTrigger)) == TAcknowledgeType.ackAcknowledged))
            {
                result = true;
                instrumentHeld = false;
            }
            return result;
        }
    }
}
