/*
 * Drives a Prism instrument through a command and reply protocol for the device-management layer.
 * It sends command frames and collects the reply payloads, then turns them into identification,
 * setup, screen, waveform and measurement objects that are pushed into a data collector as named
 * values and dispatched as packets. Each public operation resets the cancelled flag, takes a lock
 * on the instance and calls private helpers. Each helper sends one or two commands through
 * HandleCommand and reads the payload that an On... handler left in responseData. Cancel can set
 * the flag at any time; most helpers test it first and return false, and the SmartException throws
 * are skipped while it is set.
 */
using System;
using System.Linq;
using System.Text;
using Selmetra.TORRAFEN.Common;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.BuildingBlocks;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DatabaseControl;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;

namespace PrismPlugin
{
	/// <summary>
	/// Prism Device 
	/// </summary>
	internal class SelmetraPrismDevice : Device, Selmetra.TORRAFEN.DeviceManagement.Interfaces.ISelmetraDevice
	{
		/// <summary>
		/// Receives named values such as SnapShotInfo, Screen, Setup and WaveformA through
		/// AddDataValue. Each download adds its values first and calls DispatchDataPacket once at
		/// the end, so the order of adds and dispatches defines what one packet holds.
		/// </summary>
		private IDataCollector<object>			dataCollector						= null;
		private IControlCenter					controlCenter						= null;
		/// <summary>
		/// Kept alongside the base class so that HandleCommand and GetScreen can call Reset on it.
		/// </summary>
		private SelmetraPrismProtocol				protocol							= null;
		/// <summary>
		/// Payload of the most recent reply, written by the On... handlers. Callers set it to null
		/// before a command, so a null afterwards means no payload arrived. Every command shares
		/// this field, so a payload must be read or copied before the next HandleCommand call, as
		/// GetActiveWaveform does with header.
		/// </summary>
		private byte[]							responseData						= null;
		/// <summary>
		/// Set by OnBlock from the reply's second parameter; GetScreen and OnQueryPrintData reset
		/// it to false.
		/// </summary>
		private bool							lastBlock							= false;
		/// <summary>
		/// Model string cached from the identification reply and copied into setups built here, so
		/// setups read before a successful GetIdentification carry whatever value was there before.
		/// </summary>
		private String							intrumentType						= null;
		/// <summary>
		/// True while the unit is taken to be in hold. Hold sets it from status bit 8 or after an
		/// acknowledged hold command, and Run and ForceRun clear it when the arm command is
		/// acknowledged. Run and Cancel send nothing unless it is true.
		/// </summary>
		private bool							instrumentHeld						= false;
		/// <summary>
		/// Set by Cancel, which does not take the lock, and reset to false at the start of most
		/// public operations. Once it is set, the remaining steps of a running operation return
		/// false at their next check, which lets that operation finish and release the lock.
		/// </summary>
		private bool							cancelled							= false;
		/// <summary>
		/// Records whether the last waveform header request got NotAcknowledge; every
		/// GetActiveWaveform call overwrites it.
		/// </summary>
		private bool							channelDisabled						= false;

		private readonly ILogger					log								= Log.ForContext<SelmetraPrismDevice>();

		/// <summary>
		/// constructor 
		/// </summary>
		/// <param name="dataCollector"></param>
		public SelmetraPrismDevice(IDataCollector<object> dataCollector,  SelmetraPrismProtocol protocol, IControlCenter controlCenter)
			: base(DeviceIdLegacy.SelmetraPrism, protocol, controlCenter.MessageControl)
        {
			// The base-constructor call reads controlCenter.MessageControl before these checks
			// run, so a null controlCenter fails there rather than at this assertion.
			Assert.NotNull(dataCollector, "DataCollector not specified");
			Assert.NotNull(protocol, "Protocol not specified");
			Assert.NotNull(controlCenter, "ControlCenter not specified");

			this.dataCollector				= dataCollector;
			this.protocol					= protocol;
			this.controlCenter				= controlCenter;
        }

        /// <summary>
        /// Reads and writes the same field that GetIdentification fills from the model, so a value
        /// set here is replaced by the next successful identification.
        /// </summary>
        public string InstrumentTypeName
        {
            get { return intrumentType; }
            set { intrumentType = value; }
        }

        #region ISelmetraDevice Members



        public Selmetra.TORRAFEN.DeviceManagement.Interfaces.ISelmetraDeviceRepeater Repeater
        {
            get;
            set;
        }

        /// <summary>
        /// The screen grid is fixed at 12 by 10 divisions and does not depend on the connected
        /// model.
        /// </summary>
        public int DeviceScreenXDivisions
        {
            get
            {
                return 12;
            }
        }

        public int DeviceScreenYDivisions
        {
            get
            {
                return 10;
            }
        }

        public Selmetra.TORRAFEN.DeviceManagement.SelmetraDeviceKeyMode KeyMode
        {
            get
            {
                return Selmetra.TORRAFEN.DeviceManagement.SelmetraDeviceKeyMode.Synchronized;
            }
        }


        /// <summary>
        /// With retry set, the ping is repeated once, but only when the first answer is
        /// NotAcknowledge. Any other non-OK answer or an exception returns false at once.
        /// </summary>
        public bool IsConnected(bool retry)
        {
            // The lock is reentrant for the same thread, which lets CheckConnection call this
            // method while a public operation already holds the lock.
            lock (this)
            {
                try
                {
                    TAcknowledgeType response;

                    // Worked case with retry true: the first ping gets NotAcknowledge, the test 1
                    // > 0 passes and retries drops to 0, so the ping is sent again. If that also
                    // gets NotAcknowledge, 0 > 0 fails and the loop ends.
                    int retries = retry ? 1 : 0;

                    do
                    {
                        response = HandleCommand(new CommandFrame(Commands.PING));
                    }
                    while ((response == TAcknowledgeType.NotAcknowledge) && (retries-- > 0));

                    if (response == TAcknowledgeType.Acknowledge)
                    {
                        log.Debug("device connected, ping succeeded");
                        return true;
                    }
                    else
                    {
                        log.Debug(String.Format("device disconnected, ping failed with {0} response", response));
                    }
                }
                catch (Exception e)
                {
                    // An exception from the ping is logged and reported as not connected instead
                    // of being rethrown.
                    log.Error(e, "device disconnected, ping failed");
                }
            }

            return false;
        }

        /// <summary>
        /// Sends no command. It only logs and waits until any operation holding the lock has
        /// finished.
        /// </summary>
        public void SwitchOn()
        {
            log.Debug("SwitchOn");

            lock (this)
            {
            }
        }

        public void Cancel()
        {
			// Set before the lock is taken, so an operation running under the lock sees it at its
			// next check and returns early, which lets Cancel acquire the lock.
			cancelled = true;
			CancelCommand();	// cancels any currently requested command processing
			// Hides the progress bar. With cancelled already true, UpdateUIProgressBar would force
			// show to false anyway.
			UpdateUIProgressBar(0,0,false);

			// Run does nothing while cancelled is set, so the flag is cleared just long enough to
			// release the hold and is then restored. The hold is released under the lock, once the
			// interrupted operation has returned, so it still sees cancelled as true.
			lock (this)
			{
				if (instrumentHeld)
				{
					cancelled = false;
					this.Run();		// run unit if progress has cancelled and it was left in HOLD mode
					cancelled = true;
				}
			}
        }

        /// <summary>
        /// Sends the identification command and builds an identification object from its payload.
        /// This is the only public method that fills intrumentType from the device.
        /// </summary>
        public bool GetIdentification(out SelmetraIdentification selmetraId)
        {
            log.Debug("GetIdentification");

            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;
            selmetraId = null;

            lock (this)
            {
                try
                {
                    // Cleared first, so a null after the command means the identification handler
                    // stored nothing.
                    responseData = null;
                    TAcknowledgeType response = HandleCommand(new CommandFrame(Commands.IDENTIFICATION));

                    if (response == TAcknowledgeType.Acknowledge)
                    {
                        if (responseData != null)
                        {
                            // The factory parses the payload into selmetraId, and its model is
                            // then cached for later setups. If selmetraId comes back null, the
                            // next line throws and the catch below turns that into false.
                            result = new SelmetraIdentificationFactory().FromPrismByteArray(responseData, out selmetraId);
                            intrumentType = selmetraId.Model;
                            log.Debug("Model : " + selmetraId.Model + ", SW Version : " + selmetraId.SoftwareVersion);
                        }
                        else
                        {
							if (!cancelled)
							{
								throw new SmartException("GetIdentification failed :: No response received", this);
							}
						}
                    }
                    else
                    {
						// A reply other than Acknowledge counts as an error only when no cancel is
						// pending. After Cancel the method falls through and returns false.
						if (!cancelled)
						{
							throw new SmartException(String.Format("GetIdentification failed :: Invalid command response", response.ToString()), this);
						}
					}
                }
                catch (Exception e)
                {
                    // Every failure ends here, including the SmartExceptions above, and becomes a
                    // false result instead of propagating.
                    log.Warning(e, "Unable to GetIdentification :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        public string GetDownloadInterface()
        {
            // No download interface is reported for this device.
            return null;
        }

        public bool GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, bool external = true)
        {
            // External callers start a fresh operation. Internal callers pass false, so they keep
            // the caller's cancel state and skip CheckConnection, which could otherwise show a
            // retry dialog in the middle of another operation.
            if (external)
            {
                cancelled = false;
            }

            bool result = false;
            instrumentMode = SelmetraInstrumentModeID.Undefined;
            int intValue = 0;

			log.Debug("GetInstrumentMode");

            lock (this)
            {
                // If the connection check fails, the method returns false and instrumentMode stays
                // Undefined.
                if (external && !CheckConnection())
                {
					return false;
                }

                responseData = null;
                log.Debug("GetInstrumentMode()");

                // Needs an acknowledged property query that parses as an integer and a non-null
                // payload. The integer is cast straight to the enum, so a value that the enum does
                // not name still gives true.
                if (GetInstrumentProperty(SelmetraPropertyID.InstrumentMode, out intValue) && (responseData != null))
                {
                    instrumentMode = (SelmetraInstrumentModeID)intValue;
                    log.Debug(String.Format("Selmetra Instrument Mode : {0}", instrumentMode));
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Queries the measurement block and decodes it into a SelmetraMeasurementInfo. The result
        /// is true only when the block was accepted and Decode succeeded.
        /// </summary>
        public bool GetMeasurementInfo(out SelmetraMeasurementInfo info)
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;
            info = null;


            log.Debug("GetMeasurementInfo");

            lock (this)
            {
                try
                {
                    // info is created before the command is sent, so on failure the caller still
                    // receives a non-null object that was never decoded.
                    info = new SelmetraMeasurementInfo();
                    info.StandaloneChannels = false;

                    TAcknowledgeType response = HandleCommand(new CommandFrame(Commands.QUERY_MEASUREMENT));

                    if (response == TAcknowledgeType.Acknowledge)
                    {
                        if (responseData != null)
                        {
                            // SetValueBlock must accept the raw payload before Decode runs, and
                            // the result is whatever Decode returns.
                            if (info.SetValueBlock(responseData))
                            {
                                result = info.Decode();
                            }
                            else
                            {
								if (!cancelled)
								{
									throw new SmartException("DownloadMeasurementInfo failed :: unable to set value block", this);
								}
							}
                        }
                        else
                        {
							if (!cancelled)
							{
								throw new SmartException("DownloadMeasurementInfo failed :: no response received", this);
							}
						}
                    }
                    else
                    {
						if (!cancelled)
						{
							throw new SmartException(String.Format("DownloadMeasurementInfo failed :: invalid command response {0}", response.ToString()), this);
						}
					}
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to DownloadMeasurementInfo :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Parses a comma-separated drive listing after removing all double quotes: a leading
        /// count, then triples of id, name and locked flag. Example: 2,3,"Motor",0,4,"Pump",1
        /// becomes 2,3,Motor,0,4,Pump,1. The loop starts at index 1 and steps by 3, so it reads
        /// (3,Motor,0) and (4,Pump,1). Only setup 3 is added, because setup 4 has a non-zero locked
        /// flag.
        /// </summary>
        private bool ExtractSetupsFromString(ref SelmetraSetupStoreInfo info, String totalString, bool internalMemory)
        {
            totalString = totalString.Replace("\"", "");

            String[] strList = totalString.Split(',');
            int count = 0;

            try
            {
                if (strList.Length == 0)
                {
                    count = 0;
                }
                else
                {
                    count = int.Parse(strList[0]);
                }

                int setups = (strList.Length - 1) / 3;
            }
            catch (Exception)
            {
            }

            // Each triple is parsed inside its own try. A non-numeric id or flag, or a trailing
            // partial triple whose index runs past the array, throws and skips only that triple,
            // and the loop goes on.
            for (int n = 1; n < strList.Length; n += 3)
            {
                try
                {
                    int id = int.Parse(strList[n]);
                    // Ids that do not come from internal memory are shifted by 1000, the same
                    // offset that RecallSetup removes to select store 1. Example: id 5 becomes
                    // 1005.
                    if (!internalMemory)
                    {
                        id += 1000;
                    }

                    String name = strList[n + 1];
                    int locked = int.Parse(strList[n + 2]);

                    if (locked == 0)
                    {
                        SelmetraSetup setup = new SelmetraSetup();
                        setup.Number = id;
                        setup.InstrumentType = this.InstrumentTypeName;
                        setup.Description = ((internalMemory == true) ? "/internal/" : "/external") + name;
                        // Setups are keyed by the possibly shifted id, and SetupsTotal counts only
                        // the unlocked setups that were added.
                        info.AddSetup(id, setup);
                        info.SetupsTotal++;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Always returns true. Parse problems only reduce the number of setups added.
            return true;
        }

        /// <summary>
        /// Builds the setup store listing from one drive query. The store allows opening all stored
        /// setups and hides timestamps in the combo.
        /// </summary>
        public bool GetSetupInfo(out SelmetraSetupStoreInfo info)
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;
            info = null;

            log.Debug("GetSetupInfo");

            lock (this)
            {
                try
                {
                    info = new SelmetraSetupStoreInfo();
                    info.CanOpenAllStored = true;
                    info.ShowTimestampsInCombo = false;
                    info.SetupsTotal = 0;

					byte[] externalMemory = Encoding.UTF8.GetBytes("0");
					byte[] internalMemory = Encoding.UTF8.GetBytes("1");

					responseData = null;

					// The drive query is sent with the one-character argument "0". Its reply is
					// parsed with internalMemory true, so the ids keep their values without the
					// 1000 offset.
					if (HandleCommand(new CommandFrame(Commands.QUERY_DRIVE_INFO, new Object[] { externalMemory })) == TAcknowledgeType.Acknowledge)
					{
						// responseData was cleared above, so an acknowledged reply with no payload
						// makes GetString throw on null, and the catch returns false.
						String responseStr = Encoding.UTF8.GetString(responseData);

						ExtractSetupsFromString(ref info, responseStr, true);
					}

					// The result is true even when the drive query is not acknowledged; info then
					// holds zero setups.
					result = true;
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to GetSetupInfo :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Fills channel A of a SelmetraChannelInfo from a header-only trace read while posting
        /// progress.
        /// </summary>
        public bool GetChannelInfo(out SelmetraChannelInfo info)
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;
            info = null;

            log.Debug("GetChannelInfo");

            lock (this)
            {
                try
                {
                    info = new SelmetraChannelInfo();

                    // updateId is passed as the progress total, so the bar runs out of 4 steps.
                    const int updateId = 4;
                    int updateStep = 0;
                    SelmetraWaveform waveformInfo = null;

                    UpdateUIProgressBar(updateId, updateStep, true);
                    // Tries the scope, persistence and reference traces of channel A in that
                    // order, header only, and takes the trace info of the first one that decodes.
                    // If none decodes, ChannelA stays unset and the method still returns true.
                    if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out waveformInfo, true))
						info.ChannelA = waveformInfo.TraceInfo; 
					else if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out waveformInfo, true))
						info.ChannelA = waveformInfo.TraceInfo; 
					else if (GetActiveWaveform(SelmetraWaveformID.ReferenceTraceA, out waveformInfo, true))
						info.ChannelA = waveformInfo.TraceInfo; 
				    // The post-increments post steps 0, 1, 2 and 3 after the first update at 0.
				    // The last call hides the bar at step 4.
				    UpdateUIProgressBar(updateId, updateStep++, true);

                    UpdateUIProgressBar(updateId, updateStep++, true);

                    UpdateUIProgressBar(updateId, updateStep++, true);

                    UpdateUIProgressBar(updateId, updateStep++, true);

                    UpdateUIProgressBar(updateId, updateStep, false);

                    result = true;
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to GetChannelInfo :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts waveform logging. It sends a first packet with the snapshot header, screen, setup
        /// and all eight traces, then a second packet of traces from GetActiveLoggingSnapshot.
        /// </summary>
        public bool StartWaveformLogging()
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result  = false;

            log.Debug("StartWaveformLogging");

            lock (this)
            {
                try
                {
                    SelmetraInstrumentModeID modeID = SelmetraInstrumentModeID.Undefined;
                    // This internal mode query skips the connection check. If it fails, modeID
                    // stays Undefined and logging goes ahead.
                    GetInstrumentMode(out modeID, false);

                    // In trend plot, fault trap and scope record modes logging is refused with one
                    // message, and range check mode is refused with another. The method returns
                    // false without collecting anything.
                    if ((modeID == SelmetraInstrumentModeID.TrendPlotScopeMode) || (modeID == SelmetraInstrumentModeID.FAULT_TRAP_MODE) || (modeID == SelmetraInstrumentModeID.ScopeRecordMode))
                    {
                        controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.MSG_STARTLOGGING_NOT_POSSIBLE.ToString(), true);
                        return false;
                    }
                    else if (modeID == SelmetraInstrumentModeID.RANGE_CHECK_MODE)
                    {
                        controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.MSG_STARTLOGGING_OR_RANGECHECK.ToString(), true);
                        return false;
                    }

                    // The first packet is marked as logging and replay, with Count -1, Index 0 and
                    // First true.
                    SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo(Info);
                    snapShotInfo.Logging = true;
                    snapShotInfo.Replay = true;
                    snapShotInfo.Count = -1;
                    snapShotInfo.Index = 0;
                    snapShotInfo.First = true;

                    dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);

                    SelmetraScreen screen = null;
                    // Nothing is added beyond SnapShotInfo, and nothing is dispatched, unless both
                    // the screen and the active setup are read. Each of the eight traces is a full
                    // read, and a trace whose header gets NotAcknowledge is left out.
                    if (GetScreen(0, out screen))
                    {
                        dataCollector.AddDataValue("Screen", screen);

						SelmetraSetup setup = null;

						if (GetActiveSetup(out setup))
                        {
                            dataCollector.AddDataValue("Setup", setup);
                            snapShotInfo.TimeStamp.Add(screen);

                            SelmetraWaveform waveform = null;

                            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out waveform))
                            {
                                dataCollector.AddDataValue("WaveformA", waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out waveform))
                            {
                                dataCollector.AddDataValue("WaveformAPersistence", waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out waveform))
                            {
                                dataCollector.AddDataValue("WaveformB", waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out waveform))
                            {
                                dataCollector.AddDataValue("WaveformBPersistence", waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out waveform))
                            {
                                dataCollector.AddDataValue("WaveformC", waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out waveform))
                            {
                                dataCollector.AddDataValue("WaveformCPersistence", waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out waveform))
                            {
                                dataCollector.AddDataValue("WaveformD", waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out waveform))
                            {
                                dataCollector.AddDataValue("WaveformDPersistence", waveform);
                            }

                            dataCollector.DispatchDataPacket();

                            // After the first packet, a second packet with index and count -1
                            // carries a fresh read of all eight traces, each also added to that
                            // packet's timestamps.
                            GetActiveLoggingSnapshot(-1, -1);
                        }
                    }

                    // Returns true whenever no exception escaped, even if the screen or setup
                    // could not be read and nothing was dispatched.
                    result = true;
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to StartWaveformLogging :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts data logging with a packet that holds only the snapshot header, screen and setup.
        /// </summary>
        public bool StartDataLogging()
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result  = false;

            log.Debug("StartDataLogging");

            lock (this)
            {
                try
                {
                    // The header matches waveform logging except that Replay is false.
                    SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo(Info);
                    snapShotInfo.Logging = true;
                    snapShotInfo.Replay = false;
                    snapShotInfo.Count = -1;
                    snapShotInfo.Index = 0;
                    snapShotInfo.First = true;

                    dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);

                    SelmetraScreen screen = null;
                    // The return values are ignored. GetScreen and GetActiveSetup create their
                    // objects before sending, so a failed read still adds an undecoded object, and
                    // only a pending cancel makes them null.
                    GetScreen(0, out screen);
                    dataCollector.AddDataValue("Screen", screen);

                    SelmetraSetup setup = null;
                    GetActiveSetup(out setup);
                    dataCollector.AddDataValue("Setup", setup);

                    snapShotInfo.TimeStamp.Add(screen);

                    // The packet is dispatched only if no cancel arrived during the reads.
                    if (!cancelled)
                    {
                        dataCollector.DispatchDataPacket();
                    }

                    result = true;
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to StartDataLogging :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        public QrReport[] DownloadReportList()
        {
            // Reports are not supported: the list is always empty, and DownloadReportFiles always
            // returns false.
            return new QrReport[0];
        }

        public bool DownloadReportFiles(QrReport report)
        {
            return false;
        }

        public bool DownloadActiveSnapshot()
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;

            log.Debug("DownloadActiveSnapshot");

            lock (this)
            {
                // Hold needs an acknowledged status query with a payload. Without it nothing is
                // read and false is returned. This call sits outside the try, so an exception from
                // Hold leaves the method.
                if (!Hold())
                {
                    return false;
                }

                try
                {
                    SelmetraInstrumentModeID modeID = SelmetraInstrumentModeID.REPLAY_MODE;
                    switch (modeID)
                    {
                        case SelmetraInstrumentModeID.REPLAY_MODE:
                        case SelmetraInstrumentModeID.ScopeRecordMode:
                        case SelmetraInstrumentModeID.RANGE_CHECK_MODE:
                        {
							SelmetraSetup setup = null;
							// A null setup makes the download read a fresh active setup. The
							// progress total is 6, starting at step 0, and the bar is hidden
							// afterwards.
							result = DownloadSelectedSnapshot(true, modeID, ref setup, 6, 0, null);
							UpdateUIProgressBar(6, 6, false);
						}
                        break;

                        case SelmetraInstrumentModeID.TrendPlotScopeMode:
                        case SelmetraInstrumentModeID.FAULT_TRAP_MODE:
                        {
						    result = DownloadTrendPlotSnapshot(null);
						}
						break;

                        default:
                            break;

                    }
                    // Run arms the unit only if instrumentHeld is true. An exception skips this
                    // line, so the unit stays held until Cancel or a later Run.
                    Run();
               }
                catch (Exception e)
                {
                    // Hides the progress bar that the download had shown.
                    UpdateUIProgressBar(6, 6, false);
                    log.Warning(e, "Unable to DownloadActiveSnapshot :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        public bool DownloadReplaySnapshot()
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;

            log.Debug("DownloadReplaySnapshot");

            lock (this)
            {
                try
                {
                    SelmetraInstrumentModeID modeID = SelmetraInstrumentModeID.Undefined;
                    // Only REPLAY_MODE leads to a download. Any other mode, including a failed
                    // query that leaves Undefined, tells the user there are no stored snapshots.
                    GetInstrumentMode(out modeID, false);

                    if (modeID == SelmetraInstrumentModeID.REPLAY_MODE)
                    {
                        if (Hold())
                        {
                            SelmetraSnapShotInfo snapShotInfo = null;

                            // Calls the private overload, which sends the active frame and then
                            // each stored frame as separate packets.
                            result = DownloadReplaySnapshot(out snapShotInfo);

                            Run();
                        }
                    }
                    else
                    {
                        controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.MSG_NO_STORED_SNAPSHOTS.ToString(), true);
                        result = false;
                    }
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to DownloadReplaySnapshot :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        public bool DownloadStoredSnapshot(int snapshotNumber, String recommendedTitle)
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;

            log.Debug("DownloadStoredSnapshot");

            lock (this)
            {
                try
                {
					// Numbers above 20 are mapped into the 1000-offset range that RecallSetup
					// understands. Example: 23 becomes 23 - 20 + 1000 = 1003, which RecallSetup
					// sends as setup 3 in store 1. Numbers of 20 or less go unchanged to store 0.
					int internalStoreDividor = 20;
					if (snapshotNumber > internalStoreDividor)	// beyond the internal store the snapshot is in external memory
					{
						snapshotNumber = snapshotNumber - internalStoreDividor + 1000;
					}

					if (RecallSetup(snapshotNumber))
                    {
                        // Waits half a second after the recall before holding the unit. The result
                        // of Hold is not checked.
                        Thread.Sleep(500);
                        Hold();

						// Only numbers below 1000 are downloaded. A mapped external number is at
						// least 1001 and reaches the SmartException below, which the catch logs
						// and turns into false.
						if (snapshotNumber < 1000)
						{
							SelmetraInstrumentModeID modeID = SelmetraInstrumentModeID.Undefined;
							GetInstrumentMode(out modeID, false);

							SelmetraSetup setup = new SelmetraSetup();
							setup.Number = snapshotNumber;
							setup.InstrumentType = this.intrumentType;

							// The prepared setup is passed by ref, so DownloadSelectedSnapshot
							// fills in its value block instead of creating a new one. The setup
							// keeps the recalled number and instrument type.
							result = DownloadSelectedSnapshot(false, modeID, ref setup, 6, 0, recommendedTitle);
							UpdateUIProgressBar(6, 6, false);
						}
						else
						{
							throw new SmartException("Unable to load a snapshot from deep memory", this);
						}
                    }
                    else
                    {
						if (!cancelled)
						{
							throw new SmartException(String.Format("DownloadStoredSnapshot {0} failed :: unable to recall the requested replay", snapshotNumber), this);
						}
					}
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to DownloadStoredSnapshot :: an exception was caught");
                    UpdateUIProgressBar(6, 6, false);
                    result = false;
                }
            }

            return result;
        }

        public bool DownloadWaveformLoggingSnapshot(int index, int count)
        {
            cancelled = false;			// ensure + reset all command processing is start scenario

            log.Debug("DownloadWaveformLoggingSnapshot");

            lock (this)
            {
                try
                {
					// Sends one packet of all eight traces tagged with the given index and count.
					// Trace reads that fail without throwing leave this method returning true even
					// when no trace was read.
					GetActiveLoggingSnapshot(index, count);
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to DownloadWaveformLoggingSnapshot :: an exception was caught");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the unit for a set of readings in one query and parses the reply into doubles in
        /// the same order.
        /// </summary>
        public bool DownloadValues(SelmetraReadingID[] readingId, out double[] readingValue)
        {
            Assert.NotNull(readingId);
            Assert.IsPositive(readingId.Length);

            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;
            readingValue = null;

            log.Debug("DownloadValues");

            lock (this)
            {
                try
                {
                    readingValue = new double[readingId.Length];

                    // The ids are sent as their enum integers joined by commas. Example: readings
                    // 3 and 7 become the text "3,7" in UTF-8.
                    int[] intValue = Array.ConvertAll(readingId, value => (int) value);

                    String valueStr = String.Join(",", intValue);
                    byte[] buffer = Encoding.UTF8.GetBytes(valueStr);

                    TAcknowledgeType response = HandleCommand(new CommandFrame(Commands.QUERY_MEASUREMENT, new Object[] { buffer }));

                    if (response == TAcknowledgeType.Acknowledge)
                    {
                        if (responseData != null)
                        {
                            String valueString = Encoding.UTF8.GetString(responseData);
                            String[] re = valueString.Split(',');

                            result = true;
                            // Each reply field is parsed in order, and result turns false if any
                            // field fails to parse. A reply with more fields than requested ids
                            // indexes past readingValue and throws, which becomes false in the
                            // catch. Fewer fields leave the remaining values at 0.
                            for (int n = 0; n < re.Length; n++)
                            {
                                result &= double.TryParse(re[n], System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[n]);
                            }
                        }
                        else
                        {
							if (!cancelled)
							{
								throw new SmartException("DownloadValues failed :: No response received", this);
							}
						}
                    }
                    else
                    {
						if (!cancelled)
						{
							throw new SmartException("DownloadValues failed :: Invalid command response", this);
						}
					}
				}
                catch (Exception e)
                {
                    log.Warning(e, "Unable to DownloadValues :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        public bool DownloadActiveScreen(IProgressSet progress, out SelmetraScreen screen)
        {
            log.Debug("DownloadActiveScreen");

            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;
            screen = null;

            lock (this)
            {
                try
                {
                    // Reads screen 0 under the lock; an exception becomes false.
                    result = GetScreen(0, out screen);
                }
                catch (Exception e)
                {
                    log.Warning(e, "Unable to DownloadActiveScreen :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        public YesNoCancel UploadReferenceWaveform(SelmetraWaveformID waveformId, SelmetraWaveform waveform)
        {
            // Always throws, so reference waveforms cannot be uploaded through this device.
            throw new FaultyLegacyCodeException();
        }

        public bool UploadSetup(int setupNumber, SelmetraSetup setup)
        {
            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;

            log.Debug(String.Format("UploadSetup {0}", setupNumber));

            lock (this)
            {
                try
                {
                    // Setup number 0 stands for the active setup: it is programmed and the unit is
                    // armed. Any other number stores the setup in that slot. The setup is loaded
                    // and saved, and then the setup that was active before is loaded again.
                    if (setupNumber != 0)
                    {
						SelmetraSetup restoreSetup = null;

						UpdateUIProgressBar(4, 0, true);
                        // This read must come before ProgramActiveSetup, which replaces the active
                        // setup on the unit. Its result is ignored; a failed read leaves an
                        // undecoded object for the restore step.
                        GetActiveSetup(out restoreSetup);	//store setup currently loaded in unit
                        UpdateUIProgressBar(4, 1, true);

						result = ProgramActiveSetup(setup);	//load setup and save - program is disabled after this
                        UpdateUIProgressBar(4, 2, true);
						// Combined with &=, so the method returns true only when programming,
						// saving and restoring all succeed.
						result &= SaveActiveSetup(setupNumber);
						UpdateUIProgressBar(4, 3, true);
						result &= ProgramActiveSetup(restoreSetup);	//restore setup so results are not affected by deep memory setups
						UpdateUIProgressBar(4, 4, true);
						// Step 4 is posted twice, once shown and once to hide the bar.
						UpdateUIProgressBar(4, 4, false);
					}
                    else
                    {
                        result = ProgramActiveSetup(setup);
                        ForceRun();
                    }
                }
                catch (Exception e)
                {
                    // An exception is logged but not rethrown, and the method returns whatever
                    // result held when the exception was raised.
                    log.Warning(e, "Unable to UploadSetup :: an exception was caught");
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a key id to the numeric code sent in the key-press command. L_1 and F2_KEY share
        /// code 5. Any key not listed maps to -1, which is then sent as the text "-1".
        /// </summary>
        int ConvertSelmetraKeyToPrismKey(SelmetraKeyID keyId)
        {
            switch (keyId)
            {
                case SelmetraKeyID.HOLD_KEY:   return 1;
                case SelmetraKeyID.K_2:   return 2;
                case SelmetraKeyID.K_3:   return 3;
                case SelmetraKeyID.AUTO_KEY:   return 4;
                case SelmetraKeyID.L_1:   return 5;
                case SelmetraKeyID.F2_KEY:   return 5;
                case SelmetraKeyID.START_LOGGING_KEY:   return 6;
                case SelmetraKeyID.HELP_KEY:   return 19;
                case SelmetraKeyID.F4_KEY:   return 17;
                case SelmetraKeyID.ENTER_KEY:   return 7;
                case SelmetraKeyID.MENU_KEY:    return 16;

                default:
                    return -1;
            }
        }

        public bool UploadKeyPress(SelmetraKeyID keyId)
        {
            // None is rejected up front; other unmapped keys still reach the device as -1.
            Assert.IsTrue(keyId != SelmetraKeyID.None, "KeyId invalid");

            cancelled = false;			// ensure + reset all command processing is start scenario
            bool result = false;

            log.Debug(String.Format("UploadKeyPress {0}", keyId));

            lock (this)
            {
                // The code is sent as decimal text. Example: ENTER_KEY becomes "7".
                string keyStr = String.Format("{0}", ConvertSelmetraKeyToPrismKey(keyId));
                byte[] keyCode = Encoding.UTF8.GetBytes(keyStr);
                TAcknowledgeType response = HandleCommand(new CommandFrame(Commands.KEY_PRESS, new Object[] { keyCode }));

                result = (response == TAcknowledgeType.Acknowledge);
                // A rejected key press throws unless a cancel is pending. Nothing here catches the
                // exception, so it reaches the caller.
                if (result == false)
                {
					if (!cancelled)
					{
						throw new SmartException(String.Format("UploadKeyPress {0} failed :: Invalid command response {1}", keyId, response), this);
					}
                }
                else
                {
					log.Debug(String.Format("UploadKeyPress {0} failed :: invalid command response {1}", keyId, response));
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the port-speed command with the speed as decimal text through SendCommand, not
        /// HandleCommand. It takes no lock and then blocks the calling thread for one second.
        /// </summary>
        public void ChangeSpeed(int speed)
        {
            log.Debug(String.Format("ChangeSpeed to {0}", speed));

            byte[] buffer = Encoding.UTF8.GetBytes(String.Format("{0}", speed));
            SendCommand(new CommandFrame((long)SelmetraPrismCommands.SetPortSpeed, new Object[] { buffer }), false);
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Every command in this class goes through this override, so a timeout or error from any
        /// request resets the protocol before the next request is sent. Other acknowledge values,
        /// including NotAcknowledge, leave the protocol untouched; callers treat that value as
        /// "not available" or retry it.
        /// </summary>
        public override TAcknowledgeType HandleCommand(CommandFrame command)
        {
            Assert.NotNull(command, "Command not specified");

			TAcknowledgeType response = base.HandleCommand(command);
            if (response == TAcknowledgeType.TimeOut || response == TAcknowledgeType.Error)
            {
                protocol.Reset();
            }

            return response;
        }

        #endregion
        #region OnResponse Methods

        /// <summary>
        /// Handlers registered in AddResponses. Each returns true, and those that carry data copy
        /// the first reply parameter into responseData for the method that sent the command. This
        /// one, like OnAck, OnNack and OnKeyPress, keeps no payload.
        /// </summary>
        public bool OnCplFullScreen(Params parameters)
        {
            log.Debug("OnCplFullScreen");
            return true;
        }

        /// <summary>
        /// Serves reply code 1 and also the replies to the load-configuration command and code
        /// 1036.
        /// </summary>
        public bool OnAck(Params parameters)
        {
            log.Debug("OnAck");
            return true;
        }

        /// <summary>
        /// No payload is kept; UploadKeyPress looks only at the acknowledge type.
        /// </summary>
        public bool OnKeyPress(Params parameters)
        {
            log.Debug("OnKeyPress");
            return true;
        }

        /// <summary>
        /// GetReplaySnapShotCount parses this payload as two comma-separated integers.
        /// </summary>
        public bool OnQueryActiveReplayFrameCount(Params parameters)
        {
            log.Debug("OnQueryActiveReplayFrameCount");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnSetActiveReplayFrame(Params parameters)
        {
            log.Debug("OnSetActiveReplayFrame");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Serves reply code 2.
        /// </summary>
        public bool OnNack(Params parameters)
        {
            log.Debug("OnNack");
            return true;
        }

        public bool OnPing(Params parameters)
        {
            log.Debug("OnPing");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Serves code 102, which AddCommands also assigns to commands 103 and 104.
        /// </summary>
        public bool OnSpeedUp(Params parameters)
        {
            log.Debug("OnSpeedUp");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnSwitchOn(Params parameters)
        {
            log.Debug("OnSwitchOn");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnProgramWaveFormBlock(Params parameters)
        {
            log.Debug("OnProgramWaveFormBlock");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnProgramWaveFormPrepare(Params parameters)
        {
            log.Debug("OnProgramWaveFormPrepare");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnProgramSetupPrepare(Params parameters)
        {
            log.Debug("OnProgramSetupPrepare");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnProgramSetupBlock(Params parameters)
        {
            log.Debug("OnProgramSetupBlock");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Serves code 200, which AddCommands also assigns to command 203. The second parameter is
        /// stored as lastBlock.
        /// </summary>
        public bool OnBlock(Params parameters)
        {
            responseData = parameters.GetByteArray(0);
            lastBlock = parameters.GetBool(1);
			log.Debug("OnBlock - Last=" + lastBlock.ToString());
            return true;
        }

        /// <summary>
        /// Serves code 1010.
        /// </summary>
        public bool OnHold(Params parameters)
        {
            log.Debug("OnHold");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// GetIdentification hands this payload to the identification factory.
        /// </summary>
        public bool OnIdentification(Params parameters)
        {
            log.Debug("OnIdentification");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Hold reads this payload as a decimal integer and tests bit 8.
        /// </summary>
        public bool OnInstrumentStatus(Params parameters)
        {
            log.Debug("OnInstrumentStatus");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// ExtractSetupsFromString parses this payload as the comma-separated setup list.
        /// </summary>
        public bool OnQueryDriveInfo(Params parameters)
        {
            log.Debug("OnQueryDriveInfo");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnArmTrigger(Params parameters)
        {
            log.Debug("OnArmTrigger");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnCplVersion(Params parameters)
        {
            log.Debug("OnCplVersion");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// GetScreen parses this payload as a decimal length, a field delimiter and that many image
        /// bytes.
        /// </summary>
        public bool OnQueryPrintData(Params parameters)
        {
            log.Debug("OnQueryPrintData");
            responseData = parameters.GetByteArray(0);
            lastBlock = false;
            return true;
        }

        /// <summary>
        /// Shared by the active-setup query and the internal stored-setup query.
        /// </summary>
        public bool OnQuerySetup(Params parameters)
        {
            log.Debug("OnQuerySetup");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Used by both GetMeasurementInfo and DownloadValues, which read the payload differently:
        /// one as a value block, the other as comma-separated numbers.
        /// </summary>
        public bool OnQueryMeasurement(Params parameters)
        {
            log.Debug("OnQueryMeasurement");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// GetInstrumentProperty parses this payload as one integer.
        /// </summary>
        public bool OnQueryInstrument(Params parameters)
        {
            log.Debug("OnQueryInstrument");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnQueryValue(Params parameters)
        {
            log.Debug("OnQueryValue");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Shared by reply codes 1027 and 1028.
        /// </summary>
        public bool OnQueryWaveform(Params parameters)
        {
            log.Debug("OnQueryWaveform");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        #endregion

        #region Prism Helper Methods

        /// <summary>
        /// Registers each command the device may send, keyed by its code. The third value of each
        /// entry is a code that AddResponses maps to a handler. Several commands share one: 105
        /// uses 104, 103 and 104 use 102, and 203 uses 200.
        /// </summary>
        protected override void AddCommands()
        {
            base.AddCommand(new CommandInfo(1010, 5000, 1010, 2));
            base.AddCommand(new CommandInfo(105, 3000, 104, 2));
            base.AddCommand(new CommandInfo(Commands.PING, 300, Commands.PING, 2));
            base.AddCommand(new CommandInfo(1001, 500, 1001, 2));
            base.AddCommand(new CommandInfo(1002, 500, 1002, 2));
            base.AddCommand(new CommandInfo(101, 500, 101, 2));
            base.AddCommand(new CommandInfo(102, 500, 102, 2));
            base.AddCommand(new CommandInfo(103, 500, 102, 2));
            base.AddCommand(new CommandInfo(104, 500, 102, 2));
            base.AddCommand(new CommandInfo(Commands.REQ_PROG_SETUP_PREP, 3000, Commands.REQ_PROG_SETUP_PREP, 2));
            base.AddCommand(new CommandInfo(Commands.PROG_SETUP_BLOCK, 5000, Commands.PROG_SETUP_BLOCK, 2));
            base.AddCommand(new CommandInfo(Commands.REQ_PROG_WAVEFORM_PREP, 3000, Commands.REQ_PROG_WAVEFORM_PREP, 2));
            base.AddCommand(new CommandInfo(201, 2000, 201, 2));
            base.AddCommand(new CommandInfo(200, 5000, 200, 2));
            base.AddCommand(new CommandInfo(203, 5000, 200, 2));
            base.AddCommand(new CommandInfo(Commands.IDENTIFICATION, 3000, Commands.IDENTIFICATION, 2));
            base.AddCommand(new CommandInfo(Commands.INSTRUMENT_STATUS, 5000, Commands.INSTRUMENT_STATUS, 2));
            base.AddCommand(new CommandInfo(1026, 3000, 1026, 2));
            base.AddCommand(new CommandInfo(1027, 10000, 1027, 2));
            base.AddCommand(new CommandInfo(1028, 30000, 1028, 2));
            base.AddCommand(new CommandInfo(1023, 10000, 1023, 2));
            base.AddCommand(new CommandInfo(Commands.QUERY_MEASUREMENT, 3000, Commands.QUERY_MEASUREMENT, 2));
            base.AddCommand(new CommandInfo(Commands.QUERY_INSTRUMENT, 5000, Commands.QUERY_INSTRUMENT, 2));
            base.AddCommand(new CommandInfo(Commands.QUERY_SETUP, 3000, Commands.QUERY_SETUP, 2));
            base.AddCommand(new CommandInfo(Commands.QUERY_INTERNAL_SETUP, 3000, Commands.QUERY_INTERNAL_SETUP, 2));
            base.AddCommand(new CommandInfo(Commands.REQ_LOAD_CONFIGURATION, 5000, Commands.REQ_LOAD_CONFIGURATION, 2));
            base.AddCommand(new CommandInfo(1036, 5000, 1036, 2));
            base.AddCommand(new CommandInfo(Commands.KEY_PRESS, 3000, Commands.KEY_PRESS, 2));
            base.AddCommand(new CommandInfo(Commands.REQ_ACTIVE_REPLAY_FRAME_COUNT, 3000, Commands.REQ_ACTIVE_REPLAY_FRAME_COUNT, 2));
            base.AddCommand(new CommandInfo(Commands.SET_ACTIVE_REPLAY_FRAME, 3000, Commands.SET_ACTIVE_REPLAY_FRAME, 2));
            base.AddCommand(new CommandInfo(Commands.QUERY_DRIVE_INFO, 500000, Commands.QUERY_DRIVE_INFO, 2));

        }

        /// <summary>
        /// Maps each reply code to its handler. Several codes share a handler: 1027 and 1028 go to
        /// OnQueryWaveform, both setup queries go to OnQuerySetup, and code 1, the
        /// load-configuration reply and 1036 go to OnAck.
        /// </summary>
        protected override void AddResponses()
        {
            base.AddResponse(new ResponseInfo(104, OnCplFullScreen));
            base.AddResponse(new ResponseInfo(1, OnAck));
            base.AddResponse(new ResponseInfo(1001, OnArmTrigger));
            base.AddResponse(new ResponseInfo(1002, OnCplVersion));
            base.AddResponse(new ResponseInfo(2, OnNack));
            base.AddResponse(new ResponseInfo(Commands.PING, OnPing));
            base.AddResponse(new ResponseInfo(101, OnSwitchOn));
            base.AddResponse(new ResponseInfo(102, OnSpeedUp));
            base.AddResponse(new ResponseInfo(Commands.REQ_PROG_SETUP_PREP, OnProgramSetupPrepare));
            base.AddResponse(new ResponseInfo(Commands.PROG_SETUP_BLOCK, OnProgramSetupBlock));
            base.AddResponse(new ResponseInfo(Commands.REQ_PROG_WAVEFORM_PREP, OnProgramWaveFormPrepare));
            base.AddResponse(new ResponseInfo(201, OnProgramWaveFormBlock));
            base.AddResponse(new ResponseInfo(200, OnBlock));
            base.AddResponse(new ResponseInfo(1010, OnHold));
            base.AddResponse(new ResponseInfo(Commands.IDENTIFICATION, OnIdentification));
            base.AddResponse(new ResponseInfo(Commands.INSTRUMENT_STATUS, OnInstrumentStatus));
            base.AddResponse(new ResponseInfo(1026, OnQueryValue));
            base.AddResponse(new ResponseInfo(1027, OnQueryWaveform));
            base.AddResponse(new ResponseInfo(1028, OnQueryWaveform));
            base.AddResponse(new ResponseInfo(1023, OnQueryPrintData));
            base.AddResponse(new ResponseInfo(Commands.QUERY_MEASUREMENT, OnQueryMeasurement));
            base.AddResponse(new ResponseInfo(Commands.QUERY_INSTRUMENT, OnQueryInstrument));
            base.AddResponse(new ResponseInfo(Commands.QUERY_SETUP, OnQuerySetup));
            base.AddResponse(new ResponseInfo(Commands.QUERY_INTERNAL_SETUP, OnQuerySetup));
            base.AddResponse(new ResponseInfo(Commands.REQ_LOAD_CONFIGURATION, OnAck));
            base.AddResponse(new ResponseInfo(1036, OnAck));
            base.AddResponse(new ResponseInfo(Commands.KEY_PRESS, OnKeyPress));
            base.AddResponse(new ResponseInfo(Commands.REQ_ACTIVE_REPLAY_FRAME_COUNT, OnQueryActiveReplayFrameCount));
            base.AddResponse(new ResponseInfo(Commands.SET_ACTIVE_REPLAY_FRAME, OnSetActiveReplayFrame));
            base.AddResponse(new ResponseInfo(Commands.QUERY_DRIVE_INFO, OnQueryDriveInfo));

        }

        /// <summary>
        /// Fetches the unit's print data and turns it into a PNG screen image.
        /// </summary>
        private bool GetScreen(int screenNumber, out SelmetraScreen screen)
        {
            screen = null;

            if (cancelled)
            {
                return false;
            }

            bool result = false;
            String screenStr = String.Format("{0}", screenNumber);
            byte[] buffer1 = Encoding.UTF8.GetBytes(screenStr);
            String plotScreenFull = "12";
            byte[] buffer2 = Encoding.UTF8.GetBytes(plotScreenFull);
            byte[] height = { 0x42 };
            byte[] buffer3 = { 0x42, 0x0d, 0x30 };
            // The screen object is created before the request. On failure the caller still gets a
            // non-null, empty screen along with false, and only a pending cancel returns null.
            screen = new SelmetraPrismScreen();
            SelmetraPrismScreen selmetraPrismScreen = screen as SelmetraPrismScreen;
            log.Debug(String.Format("GetScreen {0}", screenNumber));
            lastBlock = false;
            //If we do the request very quickly we can get a dodgy ACK to it. To solve this we ignore the ACK_UNKNOWN command and retry
            TAcknowledgeType response = HandleCommand(new CommandFrame((long)SelmetraPrismCommands.QueryPrintData));
            if (response == TAcknowledgeType.NotAcknowledge)
                response = HandleCommand(new CommandFrame((long)SelmetraPrismCommands.QueryPrintData));

            if (response == TAcknowledgeType.Acknowledge)
            {
                protocol.Reset();
                //Check the first byte
                int n = 0;
                // Scans for the first Protocol.Pds byte; the digits before it give the length of
                // the image data that follows. Example: the text "5", the delimiter, then 5 bytes
                // give n = 1 and length 5, and bytes 2 to 6 are copied.
                for(; n < responseData.Length && responseData[n] != Protocol.Pds;n++ )
				{ }	// search for field delimiter

                // No delimiter means the payload is not in the expected form, and false is
                // returned.
                if (n < responseData.Length)
                {
                    //Convert to string
                    int length = Convert.ToInt32(Encoding.UTF8.GetString(responseData, 0, n));
                    int extra = responseData.Length;

                    //Extract data
                    byte[] screenData = new byte[length];
                    // A length larger than the bytes after the delimiter makes the copy index run
                    // past responseData and throw.
                    for (int index = 0; index < length; index++)
                    {
                        screenData[index] = responseData[index + n + 1];
                    }

					// The bytes are appended as one block, stamped with the local time and decoded
					// as PNG before true is returned.
					selmetraPrismScreen.AddBlock(screenData);	// append image block
					selmetraPrismScreen.TimeStamp = DateTime.Now;
					selmetraPrismScreen.DecodePNG();
					return true;
                }
                else
                {
                    return false;
                }
            }

            // Reached only when the print request was not acknowledged, and returns false.
            return result;
        }

        /// <summary>
        /// Reads and decodes the unit's active setup. The setup is stamped with the local time and
        /// the cached instrument type before the query is sent.
        /// </summary>
        private bool GetActiveSetup(out SelmetraSetup setup)
        {
            setup = null;

            if (cancelled)
            {
                return false;
            }

            bool result = false;
            setup = new SelmetraSetup();
            setup.TimeStamp = System.DateTime.Now;	// default to header block, cos it doesnt have one
            setup.InstrumentType = intrumentType;
            byte[] buffer = { 0x30 };
            responseData = null;

            log.Debug("GetActiveSetup");
            TAcknowledgeType response = HandleCommand(new CommandFrame(Commands.QUERY_SETUP, new Object[] { buffer }));
            if (response == TAcknowledgeType.Acknowledge)
            {
                if (responseData != null)
                {
                    // The value block is kept only if no cancel is pending. The result is then
                    // whatever DecodeValueBlock returns.
                    if (!cancelled && setup.SetValueBlock(responseData))
                    {
                        result = true;

                        result = setup.DecodeValueBlock();
                        // A ping follows a successful decode. Its reply overwrites response and
                        // responseData but does not change result.
                        response = HandleCommand(new CommandFrame(Commands.PING));

                    }
                }
            }
            else if(!cancelled)
            {				
				// Any non-OK reply other than NotAcknowledge fails this assertion.
				// NotAcknowledge itself just means no setup is available.
				Assert.IsTrue(response == TAcknowledgeType.NotAcknowledge, "Failed to get active setup :: unexpected response");
				log.Debug("Unable to get active setup :: setup not available");
            }

            return result;
        }

        private bool GetActiveWaveform(SelmetraWaveformID waveformId, out SelmetraWaveform waveform, bool headerOnly = false)
        {
            waveform = null;

            if (cancelled)
            {
                return false;
            }

            bool result = false;

            // The id is right-aligned in two characters. Example: trace id 3 is sent as " 3" and
            // 12 as "12".
            String waveformIdStr = String.Format("{0,2}", (int)waveformId);
            byte[] buffer1 = Encoding.UTF8.GetBytes(waveformIdStr);
            byte[] buffer2 = { (byte)'S' };
            byte[] buffer3 = { (byte)'V' };
            byte[] header  = null;
            byte[] values  = null;
            responseData = null;

            log.Debug(String.Format("GetActiveWaveform({0})", waveformId));
            TAcknowledgeType response = HandleCommand(new CommandFrame((long)SelmetraPrismCommands.QueryWaveformAdmin, new Object[] { buffer1, buffer2 }));
            // An NotAcknowledge reply to the header request is taken to mean the channel is
            // disabled. It returns false without an assertion and is remembered in
            // channelDisabled.
            channelDisabled = (response == TAcknowledgeType.NotAcknowledge);

            // Because NotAcknowledge returns here, the else branch below is reached only by other
            // replies that are not Acknowledge.
            if (channelDisabled) return false;

            log.Information(String.Format("GetActiveWaveform. Response: {0}******************************", response));
            if (response == TAcknowledgeType.Acknowledge)
            {
                // The header is saved before the data request, which replaces responseData.
                header = responseData;
                responseData = null;
                if (!cancelled)
                {
                    // With headerOnly true no data request is sent and values stays null, so
                    // AddBlock receives just the header.
                    if (!headerOnly)
                    {
                        response = HandleCommand(new CommandFrame((long)SelmetraPrismCommands.QueryWaveformData, new Object[] { buffer1, buffer3 }));
                        if (response == TAcknowledgeType.Acknowledge)
                            values = responseData;
                        else if(!cancelled)
							throw new SmartException("Failed to get active waveform data :: invalid command response", this);
					}
					waveform = new SelmetraPrismWaveForm(waveformId);
                    // waveform is non-null from this point even if AddBlock or Decode fails.
                    // Callers must use the return value, not the out parameter, to know whether
                    // the trace is usable.
                    if (!cancelled && waveform.AddBlock(header, values))
                    {
                        result = waveform.Decode();
                    }
                }
            }
            else if(!cancelled)
            {
				Assert.IsTrue(response == TAcknowledgeType.NotAcknowledge, "Failed to get active waveform :: unexpected response");
				log.Debug(String.Format("Unable to get active waveform header :: waveform not available '{0}'", waveformId));
            }

            return result;
        }

        /// <summary>
        /// Collects a trend plot packet: the screen, the setup and up to four trend readings, each
        /// requested only when its reading is switched on. Nothing is dispatched unless both screen
        /// and setup are read, yet result stays true in that case; only an exception makes it
        /// false.
        /// </summary>
        private bool DownloadTrendPlotSnapshot(String recommendedTitle)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = true;
            log.Debug("DownloadTrendPlotSnapshot");
            // The lock is reentrant, so taking it again here does not block when a public method
            // already holds it on the same thread.
            lock (this)
            {
                try
                {
                    SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo(Info);
                    snapShotInfo.SnapshotTitle = recommendedTitle;
                    dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);

                    UpdateUIProgressBar(6, 0, true);

                    SelmetraScreen screen;
                    if (GetScreen(0, out screen))
                    {
                        dataCollector.AddDataValue("Screen", screen);
                        snapShotInfo.TimeStamp.Add(screen);

                        UpdateUIProgressBar(6, 1, true);
						SelmetraSetup setup = null;
                        if (GetActiveSetup(out setup))
                        {
                            dataCollector.AddDataValue("Setup", setup);
                            setup.TimeStamp = screen.TimeStamp;

                            SelmetraWaveform waveform = null;

                            UpdateUIProgressBar(6, 2, true);

                            // ReadingEnabled sends its own query first, so each reading costs one
                            // round trip, and a disabled reading skips its waveform request.
                            if (ReadingEnabled(0) && (GetActiveWaveform(SelmetraWaveformID.TrendTraceReadingA, out waveform, false)))
                            {
                                dataCollector.AddDataValue("TrendTraceReading1", waveform);
                            }

                            UpdateUIProgressBar(6, 3, true);

                            if (ReadingEnabled(1) && (GetActiveWaveform(SelmetraWaveformID.TrendTraceReadingB, out waveform, false)))
                            {
                                dataCollector.AddDataValue("TrendTraceReading2", waveform);
                            }

                            UpdateUIProgressBar(6, 4, true);

                            if (ReadingEnabled(2) && (GetActiveWaveform(SelmetraWaveformID.TrendTraceReadingC, out waveform, false)))
                            {
                                dataCollector.AddDataValue("TrendTraceReading3", waveform);
                            }

                            UpdateUIProgressBar(6, 5, true);

                            if (ReadingEnabled(3) && (GetActiveWaveform(SelmetraWaveformID.TrendTraceReadingD, out waveform, false)))
                            {
                                dataCollector.AddDataValue("TrendTraceReadingD", waveform);
                            }

                            UpdateUIProgressBar(6, 6, true);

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
                    log.Warning(e, "Unable to DownloadTrendPlotSnapshot :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends one packet with the scope and persistence traces of channels A to D, reading data
        /// as well as headers. Each trace that decodes is also added to the snapshot timestamps.
        /// Index and count pass through unchanged; StartWaveformLogging uses -1 for both.
        /// </summary>
        private void GetActiveLoggingSnapshot(int index, int count)
        {
            if (cancelled)
            {
                return;
            }

            SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo(Info);
            snapShotInfo.Logging = true;
            snapShotInfo.Replay = true;
            snapShotInfo.Count = count;
            snapShotInfo.Index = index;

            dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);

            SelmetraWaveform waveform = null;

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformA", waveform);
                snapShotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformAPersistence", waveform);
                snapShotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformB", waveform);
                snapShotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformBPersistence", waveform);
                snapShotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformC", waveform);
                snapShotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformCPersistence", waveform);
                snapShotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformD", waveform);
                snapShotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformDPersistence", waveform);
                snapShotInfo.TimeStamp.Add(waveform);
            }

            if (!cancelled)
            {
                dataCollector.DispatchDataPacket();
            }
        }

        /// <summary>
        /// Builds the packet for one replay frame after SetActiveReplaySnapShot has selected it:
        /// the screen plus all eight traces. Last is set when index is 0, the final frame of the
        /// walk from 1 - count up to 0. Unlike the logging packet, only the screen feeds the
        /// timestamps.
        /// </summary>
        private void GetActiveReplaySnapshot(int index, int count)
        {
            if (cancelled)
            {
                return;
            }

            SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo(Info);
            snapShotInfo.Logging = false;
            snapShotInfo.Replay = true;
            snapShotInfo.Count = count;
            snapShotInfo.Index = index;
            snapShotInfo.Last = (index == 0);

            dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);

            SelmetraScreen screen;
            if (GetScreen(0, out screen))
            {
                dataCollector.AddDataValue("Screen", screen);
                snapShotInfo.TimeStamp.Add(screen);
            }

            SelmetraWaveform waveform = null;

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformA", waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformAPersistence", waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformB", waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformBPersistence", waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformC", waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformCPersistence", waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformD", waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformDPersistence", waveform);
            }


            if (!cancelled)
            {
                dataCollector.DispatchDataPacket();
            }
        }

        /// <summary>
        /// Reads only the header block of a stored setup. A number of 0 or less throws a plain
        /// Exception instead of returning false. A query that is not acknowledged, or an empty
        /// payload, returns false with setup still null.
        /// </summary>
        private bool GetStoredSetupHeader(int setupNumber, out SelmetraSetup setup)
        {
            setup = null;

            if (cancelled)
            {
                return false;
            }

            bool result = false;
            String buffer = String.Format("{0}", setupNumber);
            byte[] setupNumberStr = Encoding.UTF8.GetBytes(buffer);
            responseData = null;

            log.Debug(String.Format("GetStoredSetupHeader({0})", setupNumber));
            if (setupNumber > 0)
            {
                if (HandleCommand(new CommandFrame(Commands.QUERY_INTERNAL_SETUP, new Object[] { setupNumberStr })) == TAcknowledgeType.Acknowledge)
                {
                    if (responseData != null)
                    {
                        setup = new SelmetraSetup();
                        setup.Number = setupNumber;
                        setup.InstrumentType = intrumentType;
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
        /// Loads a stored setup on the unit. Numbers above 1000 select store 1 after the offset is
        /// removed, so 1003 is sent as "3,1" and 7 as "7,0". Exactly 1000 stays in store 0 as
        /// "1000,0".
        /// </summary>
        private bool RecallSetup(int setupNumber)
        {
			if (cancelled)
			{
				return false;
			}

			bool result = false;
			int store = 0;

			if (setupNumber > 1000)
			{
				setupNumber -= 1000;
				store = 1;
			}

			String buffer = String.Format("{0},{1}", setupNumber, store);
            byte[] setupNumberStr = Encoding.UTF8.GetBytes(buffer);

            log.Debug(String.Format("RecallSetup({0})", setupNumber));
            if (HandleCommand(new CommandFrame(Commands.REQ_LOAD_CONFIGURATION, new Object[] { setupNumberStr })) == TAcknowledgeType.Acknowledge)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Collects the setup, the screen and traces A and B into one packet. With setup null, a
        /// fresh active setup is read and returned through ref. Otherwise the given setup keeps its
        /// own fields and only receives the unit's value block. Returns true only if at least one
        /// item was read and no cancel arrived.
        /// </summary>
        private bool DownloadSelectedSnapshot(bool activeSnapshot, SelmetraInstrumentModeID modeId, ref SelmetraSetup setup, int progressTotal, int progressActual, String recommendedTitle)
        {
            if (cancelled)
            {
                return false;
            }

            int retrievedCount = 0;

            if (dataCollector != null)
            {
                SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo(Info);
                snapShotInfo.SnapshotTitle = recommendedTitle;
                dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);

                // Starting at 0, steps 0, 1 and 2 are posted before the trace block and 3 to 6
                // inside it, which reaches the total of 6 that the callers pass. The path that
                // skips traces stops at step 2.
                UpdateUIProgressBar(progressTotal, progressActual++, true);

                if (setup == null)
                {
                    if (GetActiveSetup(out setup))
                    {
                        dataCollector.AddDataValue("Setup", setup);
                        retrievedCount++;
                    }
                }
                else
				{
                    SelmetraSetup localSetup = null;
                    if (GetActiveSetup(out localSetup))
                    {
                        // The given setup is updated and added only when the local read succeeds;
                        // otherwise it is left out of the packet.
                        setup.SetValueBlock(localSetup.ValueBlock);
                        setup.DecodeValueBlock();
                        dataCollector.AddDataValue("Setup", setup);
                        retrievedCount++;
                    }
                }

                UpdateUIProgressBar(progressTotal, progressActual++, true);

                SelmetraScreen screen;
                if (GetScreen(0, out screen))
                {
                    dataCollector.AddDataValue("Screen", screen);
                    retrievedCount++;
                    snapShotInfo.TimeStamp.Add(screen);
                }

                UpdateUIProgressBar(progressTotal, progressActual++, true);

                snapShotInfo.TimeStamp.Add(setup);

                // Traces are skipped only for an active snapshot in range check mode; a stored
                // snapshot always reads them.
                if (modeId != SelmetraInstrumentModeID.RANGE_CHECK_MODE || !activeSnapshot)
                {
                    SelmetraWaveform waveform = null;

                    if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out waveform))
                    {
                        dataCollector.AddDataValue("WaveformA", waveform);
                        // A decoded trace A sets the time of the setup, the screen and the
                        // snapshot, so these items share its timestamp. If GetScreen failed,
                        // screen is the empty object it created and still gets the time.
                        setup.TimeStamp = waveform.TimeStamp;
                        snapShotInfo.TimeStamp.Add(waveform);
                        screen.TimeStamp = waveform.TimeStamp;
                        retrievedCount++;
                    }

                    if (!cancelled)
                    {
						UpdateUIProgressBar(progressTotal, progressActual++, true);
					}

                    if (!cancelled)
                    {
                        if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out waveform))
                        {
                            dataCollector.AddDataValue("WaveformB", waveform);
                            retrievedCount++;
                        }
					}

					UpdateUIProgressBar(progressTotal, progressActual++, true);
					UpdateUIProgressBar(progressTotal, progressActual++, true);
					UpdateUIProgressBar(progressTotal, progressActual++, true);
				}

                // The packet is dispatched only if something was read.
                if (!cancelled && retrievedCount > 0)
                {
                    dataCollector.DispatchDataPacket();
                }
            }

            return ((!cancelled) && (retrievedCount > 0));
        }

        /// <summary>
        /// Parses a reply of the form count,index. Example: "12,3" gives count 12 and index 3. A
        /// reply without a comma makes values[1] throw, and the exception goes up to the caller.
        /// </summary>
        private bool GetReplaySnapShotCount(out int count, out int index)
        {
            count = 0;
            index = 0;

            if (cancelled)
            {
                return false;
            }

            bool result = false;
            String valueString = string.Empty;
            char[] delimiter = { ',' };
            String[] values = null;

            log.Debug("GetReplaySnapShotCount()");
            responseData = null;
            if (HandleCommand(new CommandFrame(Commands.REQ_ACTIVE_REPLAY_FRAME_COUNT)) == TAcknowledgeType.Acknowledge)
            {
                if (responseData != null)
                {
                    valueString = Encoding.UTF8.GetString(responseData);
                    values = valueString.Split(delimiter);

                    if (values != null)
                    {
                        result  = int.TryParse(values[0], System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out count);
                        result &= int.TryParse(values[1], System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out index);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the selected frame 0 with setup, screen and traces as the first packet. It then
        /// walks frames 1 - count up to 0 and sends each through GetActiveReplaySnapshot, so frame
        /// 0 is read again as the last frame. Example: count 3 gives frames -2, -1 and 0 after the
        /// first packet.
        /// </summary>
        private bool DownloadReplaySnapshot(out SelmetraSnapShotInfo snapShotInfo)
        {
            snapShotInfo = null;

            if (cancelled)
            {
                return false;
            }

            int n = 0;
            int current = 0;
            int count = 0;
            int index = 0;

            // get replay frame count and index to active frame
            if (!GetReplaySnapShotCount(out count, out index))
            {
                return false;
            }

            snapShotInfo = new SelmetraSnapShotInfo(Info);
            snapShotInfo.Replay = true;
            snapShotInfo.Count = count;
            // The first packet has Index 0 and First true; the later packets carry their own frame
            // index and the count.
            snapShotInfo.Index = 0;
            snapShotInfo.First = true;

            dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);

            // The progress total is count + 1: one step for the first packet and one for each
            // frame in the loop.
            n = count + 1;
            UpdateUIProgressBar(n, current, true);

            // read replay data from location of active frame
            if (SetActiveReplaySnapShot(0))
            {
                SelmetraSetup setup;
                if (GetActiveSetup(out setup))
                {
                    dataCollector.AddDataValue("Setup", setup);
                }

                SelmetraScreen screen;
                if (GetScreen(0, out screen))
                {
                    dataCollector.AddDataValue("Screen", screen);
                }

				SelmetraWaveform waveform = null;

				if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out waveform))
				{
					dataCollector.AddDataValue("WaveformA", waveform);
				}

				if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out waveform))
				{
					dataCollector.AddDataValue("WaveformAPersistence", waveform);
				}

				if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out waveform))
				{
					dataCollector.AddDataValue("WaveformB", waveform);
				}

				if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out waveform))
				{
					dataCollector.AddDataValue("WaveformBPersistence", waveform);
				}

				if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out waveform))
				{
					dataCollector.AddDataValue("WaveformC", waveform);
				}

				if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out waveform))
				{
					dataCollector.AddDataValue("WaveformCPersistence", waveform);
				}

				if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out waveform))
				{
					dataCollector.AddDataValue("WaveformD", waveform);
				}

				if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out waveform))
				{
					dataCollector.AddDataValue("WaveformDPersistence", waveform);
				}

				// The screen takes the setup's timestamp, and only the setup feeds this packet's
				// timestamps.
				screen.TimeStamp = setup.TimeStamp;
                snapShotInfo.TimeStamp.Add(setup);

                if (!cancelled)
                {
                    dataCollector.DispatchDataPacket();
                }
            }

            UpdateUIProgressBar(n, ++current, true);

            for (int index1 = 1 - count; index1 <= 0; index1++)
            {
                if (SetActiveReplaySnapShot(index1))
                {
                    GetActiveReplaySnapshot(index1, count);
                    // Progress advances only for frames that could be selected. A failed selection
                    // skips that frame without stopping the loop.
                    UpdateUIProgressBar(n, ++current, true);
                }
            }

            UpdateUIProgressBar(n, n, false);

            // Returns true once the count was read, whatever number of frames was sent.
            return true;
        }

        /// <summary>
        /// Selects a replay frame by its number sent as decimal text. The frame numbers used here
        /// are 0 or negative, so -2 is sent as "-2".
        /// </summary>
        private bool SetActiveReplaySnapShot(int snapShotNumber)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;
            String buffer = String.Format("{0}", snapShotNumber);
            byte[] str = Encoding.UTF8.GetBytes(buffer);

            log.Debug(String.Format("SetActiveReplaySnapShot({0})", snapShotNumber));
            responseData = null;
            if (HandleCommand(new CommandFrame(Commands.SET_ACTIVE_REPLAY_FRAME, new Object[] { str })) == TAcknowledgeType.Acknowledge)
            {	
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sends the waveform-programming preparation, with the id formatted as in
        /// GetActiveWaveform and the letter V; true only on acknowledgement.
        /// </summary>
        private bool PrepareDeviceForReferenceTrace(SelmetraWaveformID waveformId)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;
            String waveformIdStr = String.Format("{0,2}", (int)waveformId);
            byte[] buffer1 = Encoding.UTF8.GetBytes(waveformIdStr);
            byte[] buffer2 = { (byte)'V' };

            log.Debug(String.Format("PrepareDeviceForReferenceTrace({0})", waveformId));
            if (HandleCommand(new CommandFrame(Commands.REQ_PROG_WAVEFORM_PREP, new Object[] { buffer1, buffer2 })) == TAcknowledgeType.Acknowledge)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sends the setup-programming preparation with the argument "0". ProgramActiveSetup needs
        /// this to be acknowledged before it sends the block.
        /// </summary>
        private bool PrepareDeviceForProgrammingSetup()
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;
            String setup = String.Format("{0}", 0);
            byte[] setupStr = Encoding.UTF8.GetBytes(setup);

            log.Debug("PrepareDeviceForProgrammingSetup");
            if (HandleCommand(new CommandFrame(Commands.REQ_PROG_SETUP_PREP, new Object[] { setupStr })) == TAcknowledgeType.Acknowledge)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sends the setup's value block behind two leading bytes in one command. A rejected
        /// preparation or block throws unless a cancel is pending, so callers get true, an
        /// exception, or false after a cancel.
        /// </summary>
        private bool ProgramActiveSetup(SelmetraSetup setup)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;
            IDeque<byte> commandData = new Deque<byte>();

            if (PrepareDeviceForProgrammingSetup())
            {
                commandData.PushBack(0x23);	//file type - setup
                commandData.PushBack(0x30);	//data type - value block
                commandData.PushArray(setup.ValueBlock);
                TAcknowledgeType response = HandleCommand(new CommandFrame(Commands.PROG_SETUP_BLOCK, new Object[] { commandData.PopArray() }));

                result = (response == TAcknowledgeType.Acknowledge);
                if (result == true)
                {
                    log.Debug("ProgramActiveSetup " + setup.Description + " successful");
                }
                else if(!cancelled)
                {
					throw new SmartException(String.Format("ProgramActiveSetup failed :: Invalid command response {0}", response), this);
				}
            }
            else if(!cancelled)
            {
				throw new SmartException("ProgramActiveSetup failed :: unable to prepare device", this);
			}

            return result;
        }

        /// <summary>
        /// Stores whatever setup is active on the unit into the numbered slot. UploadSetup runs it
        /// right after ProgramActiveSetup, so the uploaded setup is the one saved.
        /// </summary>
        private bool SaveActiveSetup(int setupNumber)
        {
            if (cancelled)
            {
                return false;
            }

            String strValue = String.Format("{0}", setupNumber);
            byte[] setupNumberStr = Encoding.UTF8.GetBytes(strValue);

            log.Debug(String.Format("SaveActiveSetup {0}", setupNumber));
            return HandleCommand(new CommandFrame((long)SelmetraPrismCommands.SaveSetup, new Object[] { setupNumberStr })) == TAcknowledgeType.Acknowledge;
        }

        /// <summary>
        /// Queries a setting and sub-setting by their numbers and parses the reply as an integer
        /// after every "ANS:" with its quotes is removed. Example: a reply of "ANS:"1 becomes 1.
        /// </summary>
        private bool GetSettingValue(SelmetraSettingID settingId, int subSettingId, out int value)
        {
            value = 0;

            if (cancelled)
            {
                return false;
            }

            bool result = false;

            String settingIdStr = String.Format("{0}", (int)settingId);
            byte[] buffer1 = Encoding.UTF8.GetBytes(settingIdStr);
            String subSettingIdStr = String.Format("{0}", subSettingId);
            byte[] buffer2 = Encoding.UTF8.GetBytes(subSettingIdStr);
            String valueString = string.Empty;

            if (HandleCommand(new CommandFrame((long)SelmetraPrismCommands.QueryValue, new Object[] { buffer1, buffer2 })) == TAcknowledgeType.Acknowledge)
            {
                if (responseData != null)
                {
                    valueString = Encoding.UTF8.GetString(responseData);
                    valueString = valueString.Replace(@"""ANS:""", String.Empty);
                    result = int.TryParse(valueString, System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// A setting value above 0 counts as on; a failed query counts as off.
        /// </summary>
        private bool ChannelEnabled(int channelId)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;
            int value = 0;

            if (GetSettingValue(SelmetraSettingID.ChannelOnOff, channelId, out value))
            {
                result = (value > 0);
            }

            return result;
        }

        /// <summary>
        /// Same rule as ChannelEnabled, applied to the reading on/off setting.
        /// DownloadTrendPlotSnapshot passes readings 0 to 3.
        /// </summary>
        private bool ReadingEnabled(int readingId)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;
            int value = 0;

            if (GetSettingValue(SelmetraSettingID.ReadingOnOff, readingId, out value))
            {
                result = (value > 0);
            }

            return result;
        }

        /// <summary>
        /// Sends the property id as decimal text and parses the whole reply as one integer. Unlike
        /// GetSettingValue, no prefix is removed, so a reply with any text around the number fails
        /// to parse and gives false.
        /// </summary>
        private bool GetInstrumentProperty(SelmetraPropertyID propertyId, out int value)
        {
            value = 0;

            if (cancelled)
            {
                return false;
            }

            bool result = false;
            String propetyIdStr = String.Format("{0}", (int)propertyId);
            byte[] buffer = Encoding.UTF8.GetBytes(propetyIdStr);
            String valueString = string.Empty;

            if (HandleCommand(new CommandFrame(Commands.QUERY_INSTRUMENT, new Object[] { buffer })) == TAcknowledgeType.Acknowledge)
            {
                if (responseData != null)
                {
                    result = int.TryParse(Encoding.UTF8.GetString(responseData), System.Globalization.NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Raises a progress event for the device-management subsystem. After a cancel every update
        /// goes out with show false, so the bar stays hidden even for steps that ask to show it.
        /// </summary>
        private void UpdateUIProgressBar(int progressTotal, int progressActual, bool show)
        {
			if (cancelled)
			{
				show = false;
			}

			ParameterEventArgs args = new ParameterEventArgs(new Object[] { new Progress(progressTotal, progressActual, show, true) });
            controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(), "DeviceManagementSubsystem", args);
        }

        /// <summary>
        /// Pings with one retry and, while the ping fails, asks the user to retry or cancel.
        /// Returns true as soon as a ping succeeds, and also when a cancel arrives during the loop.
        /// </summary>
        private bool CheckConnection()
        {
            if (cancelled)
            {
                return false;
            }

            bool result = true;

            try
            {
                int retries = 0;
                do
                {
                    if (IsConnected(true) || cancelled )
                    {
                        return result;
                    }

                    retries++;
                }
                while (controlCenter.MessageControl.HandleMessage("DeviceManagementSubsystem", MessageID.MSG_LOST_CONNECTION.ToString(), MessageButtons.RetryCancel, MessageIcon.Information, true) == MessageResult.Retry);

                if (retries > 1)
                {
                    controlCenter.MessageControl.HandleMessage("DeviceManagementSubsystem", MessageID.MSG_RECONNECTED.ToString(), MessageButtons.OK, MessageIcon.Information, true);
                }

                // Reached only after the user declines to retry; the disconnected event is raised
                // and false is returned.
                controlCenter.EventControl.TriggerEvent(EventID.DeviceDisconnectedEvent.ToString(), "DeviceManagementSubsystem", null);

                result = false;
            }
            catch (Exception e)
            {
                log.Warning(e, "Check connection failed");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Sends the arm command whatever instrumentHeld says and clears the flag on
        /// acknowledgement. UploadSetup uses it after programming the active setup.
        /// </summary>
        private bool ForceRun()
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;

            if (HandleCommand(new CommandFrame((long)SelmetraPrismCommands.ArmTrigger)) == TAcknowledgeType.Acknowledge)
            {
                result = true;
                instrumentHeld = false;
            }

            return result;
        }

        /// <summary>
        /// Arms the unit only while instrumentHeld is true and clears the flag on acknowledgement.
        /// False means either nothing was held or the arm command was not acknowledged.
        /// </summary>
        private bool Run()
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;

            if (instrumentHeld)
            {
                if (HandleCommand(new CommandFrame((long)SelmetraPrismCommands.ArmTrigger)) == TAcknowledgeType.Acknowledge)
                {
                    result = true;
                    instrumentHeld = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the status as a decimal integer and takes bit 8 as the hold flag. Example: status
        /// 256 gives (256 &gt;&gt; 8) &amp; 1 = 1, so the unit is already held and no command is
        /// sent. Status 255 gives 0, so the hold command is sent.
        /// </summary>
        private bool Hold()
        {
            if (cancelled)
            { 
                return false;
            }

            bool result = false;

            if (HandleCommand(new CommandFrame(Commands.INSTRUMENT_STATUS)) == TAcknowledgeType.Acknowledge)
            {
                if (responseData != null)
                {
                    String stringData = Encoding.UTF8.GetString(responseData);
                    // int.Parse throws on a status that is not numeric, and the exception goes up
                    // to the caller.
                    int data = int.Parse(stringData);
                    data = ((data >> 8) & 0x1);
                    instrumentHeld = (data == 1) ? true : false;

                    if (!instrumentHeld)
                    {
                        if (HandleCommand(new CommandFrame((long)SelmetraPrismCommands.Hold)) == TAcknowledgeType.Acknowledge)
                        {
                            instrumentHeld = true;
                            result = true;
                        }
                    }
                    // Set whenever a status payload was read, even if the hold command was not
                    // acknowledged; instrumentHeld then stays false.
                    result = true;
                }
            }

            return result;
        }

        #endregion
    }
}
