/*
 * Drives a wireless measuring instrument through a command/response protocol and turns its replies
 * into identification, readings, setups, screens and waveforms for a data collector. Most public
 * operations clear the cancel flag, take a lock on the device and check the port. They then send
 * CommandFrames through HandleCommand. The registered On* callbacks store each reply's payload in
 * the shared responseData field, which the caller reads once HandleCommand returns Acknowledge.
 * Snapshot requests carry a device time that GetFreshSnapshotTime fetches, so that call has to
 * come before screen, setup and waveform fetches. Collected parts are added under string keys and
 * sent together by DispatchDataPacket, with progress reported as ProgressEvent and Cancel stopping
 * helpers that check the flag.
 */
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.DeviceManagement;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PrismPlugin
{
	/// <summary>
	/// State is held in fields at the end of the class. The central one is responseData: response
	/// callbacks write it and command methods read it, so only one exchange may run at a time. The
	/// lock(this) blocks in the public methods serialize callers; the private helpers assume the
	/// lock is already held by the method that called them.
	/// </summary>
	internal class SelmetraWPrismDevice : Device, ISelmetraDevice, IDevice, IDisposable, IDentifialble
	{
		/// <summary>
		/// Backed by the same field that GetIdentification fills from the identified model. Setups
		/// built in this class also receive it as their InstrumentType.
		/// </summary>
		public string InstrumentTypeName
		{
			get
			{
				return this.intrumentType;
			}
			set
			{
				this.intrumentType = value;
			}
		}
		public ISelmetraDeviceRepeater Repeater { get; set; }

		/// <summary>
		/// A fixed grid of 12 horizontal divisions; no device state is consulted.
		/// </summary>
		public int DeviceScreenXDivisions
		{
			get
			{
				return 12;
			}
		}

		/// <summary>
		/// A fixed grid of 10 vertical divisions, paired with the 12 horizontal ones above.
		/// </summary>
		public int DeviceScreenYDivisions
		{
			get
			{
				return 10;
			}
		}

		/// <summary>
		/// Key presses are always reported as Concurrent; nothing is queried from the device.
		/// </summary>
		public SelmetraDeviceKeyMode KeyMode
		{
			get
			{
				return SelmetraDeviceKeyMode.Concurrent;
			}
		}

		/// <summary>
		/// The base constructor call reads controlCenter.MessageControl before this body runs. A
		/// null controlCenter therefore fails there with a NullReferenceException and never reaches
		/// the assertion. The three references are kept for the life of the device and are used by
		/// every exchange.
		/// </summary>
		public SelmetraWPrismDevice(IDataCollector<object> dataCollector, SelmetraWPrismProtocol protocol, IControlCenter controlCenter) : base(DeviceIdLegacy.ID_SELMETRA_PRISM_PLUGIN, protocol, controlCenter.MessageControl)
		{
			Assert.NotNull(dataCollector, "DataCollector not specified");
			Assert.NotNull(protocol, "Protocol not specified");
			Assert.NotNull(controlCenter, "ControlCenter not specified");
			this.dataCollector = dataCollector;
			this.protocol = protocol;
			this.controlCenter = controlCenter;
		}

		/// <summary>
		/// Connection state is taken only from whether the port is open. CheckConnection calls this
		/// in a loop until it turns true or the user gives up.
		/// </summary>
		public bool IsConnected(bool retry)
		{
			if (base.Port.IsOpen())
			{
				log.Debug("device connected, port is open");
				return true;
			}
			log.Debug("device disconnected, port is closed");
			return false;
		}

		/// <summary>
		/// Requests the whole waveform payload for the snapshot time held in utcTimeI, sent as
		/// decimal text, so a time of 3600 goes out as "3600". GetFreshSnapshotTime must run first,
		/// or the value of a previous snapshot is sent. On Acknowledge the buffer passes to the
		/// caller and the shared field is cleared, so a later reply-less command cannot be mistaken
		/// for this data. Any other reply leaves allInOneData unchanged and returns false.
		/// </summary>
		public bool GetWaveformData(ref byte[] allInOneData)
		{
			log.Debug("GetWaveformData");
			string @params = string.Format("{0}", this.utcTimeI);
			CommandFrame command = new CommandFrame((long)SelmetraWPrismCommands.GetSnapshotWave, new object[]
			{
				@params
			});
			TAcknowledgeType acknowledge = this.HandleCommand(command);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				allInOneData = this.responseData;
				this.responseData = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Decodes one channel's header and samples, starting at offset. The decoder moves offset
		/// past what it consumed, so calling this for channel A and then channel B with the same
		/// offset reads consecutive records of one buffer. On failure the result is null and offset
		/// stays wherever the decoder stopped; the caller decides whether to try the next channel.
		/// </summary>
		public SelmetraPrismWaveForm ExtractWaveForm(byte[] binaryBlock, ref int offset, DateTime timeStamp, bool channelA = true)
		{
			SelmetraPrismWaveForm selmetraWav = new SelmetraPrismWaveForm(channelA ? SelmetraWaveformID.ScopeTraceA : SelmetraWaveformID.ScopeTraceB);
			SelmetraWaveformID waveId = channelA ? SelmetraWaveformID.ScopeTraceA : SelmetraWaveformID.ScopeTraceB;
			this.log.Debug(string.Format("SelmetraWPrismDevice::ExtractWaveForm - going extract data from {0} binaryBlock.Length={1}. Initial offset is {2}", waveId, binaryBlock.Length, offset));
			if (!selmetraWav.DecodeAdminAndSamplesData(binaryBlock, ref offset, timeStamp))
			{
				this.log.Debug(string.Format("SelmetraWPrismDevice::ExtractWaveForm - data extraction from {0} FAILED. binaryBlock.Length={1}. Last known offset is {2}", waveId, binaryBlock.Length, offset));
				return null;
			}
			this.log.Debug(string.Format("SelmetraWPrismDevice::ExtractWaveForm - data extraction from {0} SUCCEED. binaryBlock.Length={1}. current offset is {2}", waveId, binaryBlock.Length, offset));
			return selmetraWav;
		}

		/// <summary>
		/// A two-step exchange. Trigger must be acknowledged before GetSnapshotTime is sent, and
		/// only the second reply is decoded. The decoded time sets utcTimeI and snapshotTimeStamp,
		/// which later screen, setup and waveform requests read. Any exception, including one from
		/// a reply shorter than four bytes, is logged and becomes false.
		/// </summary>
		public bool GetFreshSnapshotTime()
		{
			bool result = true;
			try
			{
				// Cleared first, so a command that gets no payload leaves null rather than an
				// older command's reply.
				this.responseData = null;
				if (this.log.IsEnabled(LogEventLevel.Debug))
				{
					this.log.Debug("SendTriggerCommand");
				}
				CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.Trigger, new object[0]);
				TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
				if (acknowledge != TAcknowledgeType.Acknowledge)
				{
					result = false;
				}
				else
				{
					commandFrame = new CommandFrame((long)SelmetraWPrismCommands.GetSnapshotTime, new object[0]);
					acknowledge = this.HandleCommand(commandFrame);
					if (acknowledge != TAcknowledgeType.Acknowledge)
					{
						result = false;
					}
					else
					{
						// The first four reply bytes are read as one big-endian number by writing
						// each as two hex digits. Bytes 00 00 0E 10 give "00000E10", which parses
						// to 3600.
						string temp = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", new object[]
						{
							this.responseData[0],
							this.responseData[1],
							this.responseData[2],
							this.responseData[3]
						});
						this.utcTimeI = Convert.ToUInt32(temp, 16);
						// The number is taken as seconds after the Unix epoch in UTC, so 3600
						// becomes one hour past the epoch. The next line moves that moment forward
						// by sixteen calendar years, and the shifted value is what screens and
						// setups are stamped with.
						this.snapshotTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)this.utcTimeI);
						this.snapshotTimeStamp = this.snapshotTimeStamp.AddYears(16);
					}
				}
			}
			catch (Exception e)
			{
				this.log.Warning(e, "GetFreshSnapshotTime");
				result = false;
			}
			return result;
		}

		public void SwitchOn()
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("SwitchOn");
			}
			lock (this)
			{
			}
		}

		/// <summary>
		/// Sets the flag before cancelling the command in flight. When HandleCommand returns, the
		/// helpers see the flag and skip the exceptions they would otherwise throw for a failed
		/// reply. The progress bar is then reset and hidden. No lock is taken, so this can run
		/// while another operation holds the device lock.
		/// </summary>
		public void Cancel()
		{
			this.cancelled = true;
			this.CancelCommand();
			this.UpdateUIProgressBar(0, 0, false);
		}

		/// <summary>
		/// Clears any earlier cancel, then checks the port and sends Identification under the lock.
		/// A reply body is parsed by the identification factory, and the model it reports also
		/// becomes InstrumentTypeName. A missing reply or a refused command throws only when not
		/// cancelled; the catch turns that into false, so a cancelled call also ends with false,
		/// without the exception.
		/// </summary>
		public bool GetIdentification(out SelmetraIdentification selmetraId)
		{
			this.cancelled = false;
			bool result = false;
			selmetraId = null;
			this.log.Debug("GetIdentification");
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						// Cleared so the null test below can tell a real reply from a left-over
						// payload.
						this.responseData = null;
						CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.Identification, new object[0]);
						TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
						if (acknowledge == TAcknowledgeType.Acknowledge)
						{
							if (this.responseData != null)
							{
								result = new SelmetraIdentificationFactory().FromPrismWirelessByteArray(this.responseData, out selmetraId);
								this.intrumentType = selmetraId.Model;
								this.log.Debug(string.Concat(new string[]
								{
									"Model : ",
									selmetraId.Model,
									", SW Version : ",
									selmetraId.SoftwareVersion
								}));
							}
							else if (!this.cancelled)
							{
								throw new SmartException("GetIdentification failed :: No response received", this);
							}
						}
						else if (!this.cancelled)
						{
							throw new SmartException(string.Format("GetIdentification failed :: Invalid command response", new object[]
							{
								acknowledge.ToString()
							}), this);
						}
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to GetIdentification :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		public string GetDownloadInterface()
		{
			string identification = ((IDentifialble)base.Port).Identification;
			int index = identification.IndexOf(":");
			if (index > -1)
			{
				identification = identification.Substring(0, index);
			}
			return "ftp://" + identification + ";;.fvr;;";
		}

		/// <summary>
		/// With external true, the caller-facing form, this clears a pending cancel and confirms
		/// the port first. Internal callers already inside a locked, connected operation pass
		/// false, which skips both, so an earlier Cancel still stops the query. The lock is
		/// reentrant for the same thread, so taking it again from inside another locked method does
		/// not block.
		/// </summary>
		public bool GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, bool external = true)
		{
			if (external)
			{
				this.cancelled = false;
			}
			bool result = false;
			instrumentMode = SelmetraInstrumentModeID.Undefined;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("GetInstrumentMode");
			}
			lock (this)
			{
				if (!external || this.CheckConnection())
				{
					int temp = 0;
					// Cleared so the non-null test after the property query only accepts a reply
					// to this query.
					this.responseData = null;
					if (this.log.IsEnabled(LogEventLevel.Debug))
					{
						this.log.Debug("GetInstrumentMode()");
					}
					// The parse and a non-null reply are both required. The integer property is
					// cast straight to the mode enum, so a number with no named member still
					// produces that raw value.
					if (this.GetInstrumentProperty(SelmetraPropertyID.InstrumentMode, out temp) && this.responseData != null)
					{
						instrumentMode = (SelmetraInstrumentModeID)temp;
						if (this.log.IsEnabled(LogEventLevel.Debug))
						{
							this.log.Debug(string.Format("Selmetra Instrument Mode : {0}", instrumentMode));
						}
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Parses live readings as comma-separated triples of value, characteristic and unit. Only
		/// the first two readings get an Id, a source channel and a resolution; later ones keep
		/// default values for those. Every reading is marked active with Absolute presentation. Any
		/// exception, such as a non-numeric characteristic, is logged and becomes false, with info
		/// already allocated.
		/// </summary>
		public bool GetMeasurementInfo(out SelmetraMeasurementInfo info)
		{
			this.cancelled = false;
			bool result = false;
			info = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("GetMeasurementInfo");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						info = new SelmetraMeasurementInfo
						{
							StandaloneChannels = false
						};
						CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.GetLiveReadings, new object[0]);
						TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
						if (acknowledge == TAcknowledgeType.Acknowledge)
						{
							char[] delimiterChars = new char[]
							{
								','
							};
							int paramsPerReading = 3;
							string[] linesFromBlocks = Encoding.UTF8.GetString(this.responseData).Split(delimiterChars);
							long rem;
							// DivRem counts whole triples and drops the remainder. Seven fields
							// "a,b,c,d,e,f,g" give two readings, and the seventh field is ignored.
							long pageCount = Math.DivRem((long)linesFromBlocks.Length, (long)paramsPerReading, out rem);
							int actualLine = 0;
							for (int i = 0; i < pageCount; i++)
							{
								MeasurementReadingType measurement = default(MeasurementReadingType);
								string value = linesFromBlocks[actualLine++];
								if (!(value == ""))
								{
									double.Parse(value, NumberStyles.Any, CustomFormatProvider.NumberFormat);
								}
								if (i == 0)
								{
									measurement.Id = SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading;
									measurement.SourceChannel = SourceChannelID.InputA;
									// Resolution comes from the exponent in the value text. For
									// "1.234E-003" the E is at index 5, the text from index 8 is
									// "03", so the resolution is 10^-3 = 0.001. Math.Abs makes the
									// exponent's sign irrelevant. A value written without an E
									// gets 0.01.
									int pos = linesFromBlocks[i].IndexOf("E");
									if (pos > -1)
									{
										pos = Math.Abs(int.Parse(linesFromBlocks[i].Substring(pos + 3)));
										measurement.Resolution = (float)Math.Pow(10.0, (double)(-(double)pos));
									}
									else
									{
										measurement.Resolution = 0.01f;
									}
								}
								else if (i == 1)
								{
									measurement.Id = SelmetraReadingID.ScopeMeasurementReading2;
									measurement.SourceChannel = SourceChannelID.InputB;
									// The second reading's value is the first field of its triple,
									// index 3.
									int pos = linesFromBlocks[i * 3].IndexOf("E");
									if (pos > -1)
									{
										pos = Math.Abs(int.Parse(linesFromBlocks[i * paramsPerReading].Substring(pos + 3)));
										measurement.Resolution = (float)Math.Pow(10.0, (double)(-(double)pos));
									}
									else
									{
										measurement.Resolution = 0.01f;
									}
								}
								measurement.Active = true;
								value = linesFromBlocks[actualLine++];
								measurement.Characteristic = (SelmetraCharacteristicID)int.Parse(value, NumberStyles.Any, CustomFormatProvider.NumberFormat);
								value = linesFromBlocks[actualLine++];
								measurement.Unit = (SelmetraUnitId)int.Parse(value, NumberStyles.Any, CustomFormatProvider.NumberFormat);
								measurement.Presentation = SelmetraPresentationID.Absolute;
								info.ReadingList.Add(measurement);
							}
							result = true;
						}
						else if (!this.cancelled)
						{
							throw new SmartException(string.Format("DownloadMeasurementInfo failed :: invalid command response {0}", acknowledge), this);
						}
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to DownloadMeasurementInfo :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sends two drive-info queries, the first with "0" and the second with "external". info
		/// comes back with zero setups and both display flags off. The method returns true once
		/// both exchanges finish without an exception, whatever they were acknowledged with.
		/// </summary>
		public bool GetSetupInfo(out SelmetraSetupStoreInfo info)
		{
			this.cancelled = false;
			bool result = false;
			info = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("GetSetupInfo");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						info = new SelmetraSetupStoreInfo();
						info.CanOpenAllStored = false;
						info.ShowTimestampsInCombo = false;
						info.SetupsTotal = 0;
						byte[] dataBlock = Encoding.UTF8.GetBytes("0");
						byte[] storageParam = Encoding.UTF8.GetBytes("external");
						this.responseData = null;
						CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.GetDriveInfo, new object[]
						{
							dataBlock
						});
						TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
						if (acknowledge == TAcknowledgeType.Acknowledge)
						{
							Encoding.UTF8.GetString(this.responseData);
						}
						commandFrame = new CommandFrame((long)SelmetraWPrismCommands.GetDriveInfo, new object[]
						{
							storageParam
						});
						acknowledge = this.HandleCommand(commandFrame);
						if (acknowledge == TAcknowledgeType.Acknowledge)
						{
							Encoding.UTF8.GetString(this.responseData);
						}
						return true;
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to GetSetupInfo :: an exception was caught");
						result = false;
						return result;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reports progress over four steps. Channel A, when enabled, is described by a new trace
		/// stamped with the local clock rather than data read from the device. ChannelEnabled is
		/// true only for channel 0, so the channel B header query is not sent. Because of the
		/// post-increments, the visible steps go 0, 0, 1, 2 and the final hidden call uses 3.
		/// </summary>
		public bool GetChannelInfo(out SelmetraChannelInfo info)
		{
			this.cancelled = false;
			bool result = false;
			info = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("GetChannelInfo");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						info = new SelmetraChannelInfo();
						int totalSteps = 4;
						int actualStep = 0;
						SelmetraWaveform wav = null;
						this.UpdateUIProgressBar(totalSteps, actualStep, true);
						if (this.ChannelEnabled(0))
						{
							wav = new SelmetraPrismWaveForm(SelmetraWaveformID.ScopeTraceA);
							TraceInfoType trace = new TraceInfoType
							{
								TimeStamp = DateTime.Now
							};
							wav.TraceInfo = trace;
							info.ChannelA = wav.TraceInfo;
						}
						this.UpdateUIProgressBar(totalSteps, actualStep++, true);
						if (this.ChannelEnabled(1) && this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out wav, true))
						{
							info.ChannelB = wav.TraceInfo;
						}
						this.UpdateUIProgressBar(totalSteps, actualStep++, true);
						this.UpdateUIProgressBar(totalSteps, actualStep++, true);
						this.UpdateUIProgressBar(totalSteps, actualStep, false);
						result = true;
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to GetChannelInfo :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Refuses to start in the three trending modes and in LoopWaveform, reporting a different
		/// message for each group. Otherwise it dispatches one packet with screen, setup and
		/// whichever of the eight scope and persistence traces answer. A second packet then comes
		/// from GetActiveLoggingSnapshot. A missing screen or setup skips both packets but still
		/// returns true.
		/// </summary>
		public bool StartWaveformLogging()
		{
			this.cancelled = false;
			bool result = false;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("StartWaveformLogging");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.Undefined;
						// The mode is fetched in internal form, false, because the lock is held
						// and the connection was checked just above.
						this.GetInstrumentMode(out modeId, false);
						if (modeId == SelmetraInstrumentModeID.VibTrending || modeId == SelmetraInstrumentModeID.LoopTrending || modeId == SelmetraInstrumentModeID.VibLoopTrending)
						{
							this.controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.CANNOT_SAVE_AS_TREND_RECALL.ToString(), true);
							result = false;
						}
						else if (modeId == SelmetraInstrumentModeID.LoopWaveform)
						{
							this.controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.COULD_NOT_LOAD_SNAPSHOT.ToString(), true);
							result = false;
						}
						else
						{
							// Snapshot info marks the first frame with Count -1 and Index 0; the
							// follow-up packet below uses -1 for both index and count.
							SelmetraSnapShotInfo capture = new SelmetraSnapShotInfo(base.Info)
							{
								Logging = true,
								Replay = true,
								Count = -1,
								Index = 0,
								First = true
							};
							this.dataCollector.AddDataValue("SnapShotInfo", capture);
							SelmetraScreen screen = null;
							if (this.GetScreen(0, out screen))
							{
								this.dataCollector.AddDataValue("Screen", screen);
								SelmetraSetup setup = null;
								if (this.GetActiveSetup(out setup))
								{
									this.dataCollector.AddDataValue("Setup", setup);
									// Screen and setup join the capture's timestamp set; the
									// waveforms collected below do not.
									capture.TimeStamp.Add(screen);
									capture.TimeStamp.Add(setup);
									SelmetraWaveform wav = null;
									if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out wav, false))
									{
										this.dataCollector.AddDataValue("WaveformA", wav);
									}
									if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out wav, false))
									{
										this.dataCollector.AddDataValue("WaveformAPersistence", wav);
									}
									if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out wav, false))
									{
										this.dataCollector.AddDataValue("WaveformB", wav);
									}
									if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out wav, false))
									{
										this.dataCollector.AddDataValue("WaveformBPersistence", wav);
									}
									if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out wav, false))
									{
										this.dataCollector.AddDataValue("WaveformC", wav);
									}
									if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out wav, false))
									{
										this.dataCollector.AddDataValue("WaveformCPersistence", wav);
									}
									if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out wav, false))
									{
										this.dataCollector.AddDataValue("WaveformD", wav);
									}
									if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out wav, false))
									{
										this.dataCollector.AddDataValue("WaveformDPersistence", wav);
									}
									this.dataCollector.DispatchDataPacket();
									// The follow-up packet carries only scope and persistence
									// traces A and B, each added to its own capture's timestamp
									// set.
									this.GetActiveLoggingSnapshot(-1, -1);
								}
							}
							result = true;
						}
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to StartWaveformLogging :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// GetFreshSnapshotTime runs before the connection check and sets the time that GetScreen
		/// and GetActiveSetup send. The packet holds snapshot info, screen and setup, with the
		/// setup restamped to the screen's time. If a cancel arrives meanwhile the packet is not
		/// dispatched, though true is still returned.
		/// </summary>
		public bool StartDataLogging()
		{
			this.cancelled = false;
			bool result = false;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("StartDataLogging");
			}
			lock (this)
			{
				if (this.GetFreshSnapshotTime())
				{
					if (this.CheckConnection())
					{
						try
						{
							SelmetraSnapShotInfo capture = new SelmetraSnapShotInfo(base.Info)
							{
								Logging = true,
								Replay = false,
								Count = -1,
								Index = 0,
								First = true
							};
							this.dataCollector.AddDataValue("SnapShotInfo", capture);
							SelmetraScreen screen = null;
							this.GetScreen(0, out screen);
							this.dataCollector.AddDataValue("Screen", screen);
							SelmetraSetup setup = null;
							this.GetActiveSetup(out setup);
							this.dataCollector.AddDataValue("Setup", setup);
							setup.TimeStamp = screen.TimeStamp;
							capture.TimeStamp.Add(screen);
							if (!this.cancelled)
							{
								this.dataCollector.DispatchDataPacket();
							}
							result = true;
						}
						catch (Exception e)
						{
							this.log.Warning(e, "Unable to StartDataLogging :: an exception was caught");
							result = false;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// No reports are listed for this instrument; the array is always empty.
		/// </summary>
		public QrReport[] DownloadReportList()
		{
			return new QrReport[0];
		}

		/// <summary>
		/// Report download always reports failure.
		/// </summary>
		public bool DownloadReportFiles(QrReport report)
		{
			return false;
		}

		/// <summary>
		/// The mode here is set to VibWaveform, so the switch takes the snapshot branch.
		/// DownloadSelectedSnapshot then runs with a null setup, six progress steps starting at 0,
		/// and afterwards the bar is hidden at 6 of 6.
		/// </summary>
		public bool DownloadActiveSnapshot()
		{
			this.cancelled = false;
			bool result = false;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("DownloadActiveSnapshot");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.VibWaveform;
						switch (modeId)
						{
						case SelmetraInstrumentModeID.VibWaveform:
						case SelmetraInstrumentModeID.VibLoopWaveform:
						case SelmetraInstrumentModeID.LoopWaveform:
						{
							SelmetraSetup setup = null;
							result = this.DownloadSelectedSnapshot(true, modeId, ref setup, 6, 0, null);
							this.UpdateUIProgressBar(6, 6, false);
							break;
						}
						case SelmetraInstrumentModeID.VibTrending:
						case SelmetraInstrumentModeID.LoopTrending:
							result = this.DownloadTrendPlotSnapshot(null);
							break;
						}
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to DownloadActiveSnapshot :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Replay download is only attempted when the instrument reports Acquisition mode. Any
		/// other mode, including a failed mode query that leaves Undefined, reports the
		/// could-not-load-replay message and returns false.
		/// </summary>
		public bool DownloadReplaySnapshot()
		{
			this.cancelled = false;
			bool result = false;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("DownloadReplaySnapshot");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.Undefined;
						this.GetInstrumentMode(out modeId, false);
						// The inner DownloadReplaySnapshot gives the result; the Run call that
						// follows does not change it.
						if (modeId == SelmetraInstrumentModeID.Acquisition)
						{
							SelmetraSnapShotInfo info = null;
							result = this.DownloadReplaySnapshot(out info);
							this.Run();
						}
						else
						{
							this.controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.COULD_NOT_LOAD_REPLAY.ToString(), true);
							result = false;
						}
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to DownloadReplaySnapshot :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Store numbers beyond the normal count are renumbered into a deep range: with 10 normal
		/// stores, request 12 becomes 12 - 10 + 1000 = 1002. The active setup is read first so it
		/// can be programmed back after the recall. Numbers below 1000 are downloaded as a stored
		/// snapshot. Deep numbers restore the setup and throw, and the catch turns that into false.
		/// </summary>
		public bool DownloadStoredSnapshot(int snapshotNumber, string recommendedTitle)
		{
			this.cancelled = false;
			bool result = false;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("DownloadStoredSnapshot");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						int temp;
						if (this.GetInstrumentProperty(SelmetraPropertyID.SetupStoresNormal, out temp))
						{
							if (snapshotNumber > temp)
							{
								snapshotNumber = snapshotNumber - temp + 1000;
							}
							SelmetraSetup setup = null;
							this.GetActiveSetup(out setup);
							if (this.RecallSetup(snapshotNumber))
							{
								if (snapshotNumber < 1000)
								{
									SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.Undefined;
									this.GetInstrumentMode(out modeId, false);
									// A new setup carrying the recalled number and the instrument
									// type; DownloadSelectedSnapshot replaces only its value block
									// with the active one.
									SelmetraSetup setupInfo = new SelmetraSetup
									{
										Number = snapshotNumber,
										InstrumentType = this.intrumentType
									};
									result = this.DownloadSelectedSnapshot(false, modeId, ref setupInfo, 6, 0, recommendedTitle);
									this.UpdateUIProgressBar(6, 6, false);
								}
								else
								{
									this.ProgramActiveSetup(setup);
									throw new SmartException("Unable to load a snapshot from deep memory", this);
								}
							}
							else if (!this.cancelled)
							{
								throw new SmartException(string.Format("DownloadStoredSnapshot {0} failed :: unable to recall the requested replay", snapshotNumber), this);
							}
							// Reached after a download, or after a failed recall when cancelled.
							// In the cancelled case ProgramActiveSetup returns at once because the
							// flag is set, so no restore is sent.
							this.ProgramActiveSetup(setup);
						}
						else if (!this.cancelled)
						{
							throw new SmartException("DownloadStoredSnapshot failed :: unable to get instrument property", this);
						}
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to DownloadStoredSnapshot :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sends one logging packet for the given index and count. It returns true whenever the
		/// connection check passes and no exception escapes, even if the helper fetched nothing.
		/// Only a failed connection check or an exception gives false.
		/// </summary>
		public bool DownloadWaveformLoggingSnapshot(int index, int count)
		{
			this.cancelled = false;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("DownloadWaveformLoggingSnapshot");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						this.GetActiveLoggingSnapshot(index, count);
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to DownloadWaveformLoggingSnapshot :: an exception was caught");
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Needs at least one reading id. The reply to GetLiveReadings is taken as comma-separated
		/// triples, read by position: field 0 holds reading 1's value and field 3 reading 2's.
		/// Values that do not parse become NaN. Asking for more than two ids leaves the array at
		/// zeros yet still returns true, and an empty reply also returns true with zeros.
		/// </summary>
		public bool DownloadValues(SelmetraReadingID[] readingId, out double[] readingValue)
		{
			Assert.NotNull(readingId, null);
			Assert.IsPositive(readingId.Length, null);
			this.cancelled = false;
			bool result = false;
			readingValue = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("DownloadValues");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						readingValue = new double[readingId.Length];
						int[] nReadingIdArray = Array.ConvertAll<SelmetraPrismReadingIDs, int>(Array.ConvertAll<SelmetraReadingID, SelmetraPrismReadingIDs>(readingId, new Converter<SelmetraReadingID, SelmetraPrismReadingIDs>(SelmetraPrismReadingConvert.GetFromReadingID)), (SelmetraPrismReadingIDs value) => (int)value);
						string text = string.Join<int>(",", nReadingIdArray);
						Encoding.UTF8.GetBytes(text);
						CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.GetLiveReadings, new object[0]);
						TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
						if (acknowledge == TAcknowledgeType.Acknowledge)
						{
							if (this.responseData != null)
							{
								string[] values = Encoding.UTF8.GetString(this.responseData).Split(new char[]
								{
									','
								});
								// Six fields "1.5,3,7,2.25,3,7" give two readings, so reading 1 is
								// 1.5 and reading 2 is 2.25.
								long readingsPerLine = 3L;
								long rem;
								long readingCount = Math.DivRem((long)values.Length, readingsPerLine, out rem);
								result = true;
								if (readingCount > 0L)
								{
									// With one id, any id other than the two handled leaves
									// readingValue[0] at 0.
									if (readingId.Length == 1)
									{
										if (readingId[0] == SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading)
										{
											if (!double.TryParse(values[0], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[0]))
											{
												readingValue[0] = double.NaN;
											}
										}
										else if (readingId[0] == SelmetraReadingID.ScopeMeasurementReading2 && !double.TryParse(values[3], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[0]))
										{
											readingValue[0] = double.NaN;
										}
										result = true;
									}
									else if (readingId.Length == 2)
									{
										// A slot asking for reading 2 gets field 3, a slot asking for reading 1 field 0.
										if (!double.TryParse(values[readingId[0] == SelmetraReadingID.ScopeMeasurementReading2 ? 3 : 0], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[0]))
										{
											readingValue[0] = double.NaN;
										}
										if (!double.TryParse(values[readingId[1] == SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading ? 0 : 3], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[1]))
										{
											readingValue[1] = double.NaN;
										}
										result = true;
									}
								}
							}
							else if (!this.cancelled)
							{
								throw new SmartException("DownloadValues failed :: No response received", this);
							}
						}
						else if (!this.cancelled)
						{
							throw new SmartException("DownloadValues failed :: Invalid command response", this);
						}
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to DownloadValues :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Wraps GetActiveScreen in the usual cancel reset, lock and connection check, and turns
		/// exceptions into false.
		/// </summary>
		public bool DownloadActiveScreen(IProgressSet progress, out SelmetraScreen screen)
		{
			this.cancelled = false;
			bool result = false;
			screen = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("DownloadActiveScreen");
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						result = this.GetActiveScreen(out screen);
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to DownloadActiveScreen :: an exception was caught");
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reference waveform upload always throws, whatever the arguments.
		/// </summary>
		public YesNoCancel UploadReferenceWaveform(SelmetraWaveformID waveformId, SelmetraWaveform waveform)
		{
			throw new FaultyLegacyCodeException();
		}

		/// <summary>
		/// For a non-zero store number it reads the active setup, programs the supplied one, saves
		/// it to the store, then programs the original back, so the instrument ends with its former
		/// setup. The three results are ANDed, so any failed step makes the result false. Store 0
		/// only makes the supplied setup active, without touching stores.
		/// </summary>
		public bool UploadSetup(int setupNumber, SelmetraSetup setup)
		{
			this.cancelled = false;
			bool result = false;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug(string.Format("UploadSetup {0}", setupNumber));
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					try
					{
						if (setupNumber != 0)
						{
							SelmetraSetup sourceSetup = null;
							this.UpdateUIProgressBar(4, 0, true);
							this.GetActiveSetup(out sourceSetup);
							this.UpdateUIProgressBar(4, 1, true);
							result = this.ProgramActiveSetup(setup);
							this.UpdateUIProgressBar(4, 2, true);
							result &= this.SaveActiveSetup(setupNumber);
							this.UpdateUIProgressBar(4, 3, true);
							result &= this.ProgramActiveSetup(sourceSetup);
							this.UpdateUIProgressBar(4, 4, true);
							this.UpdateUIProgressBar(4, 4, false);
						}
						else
						{
							result = this.ProgramActiveSetup(setup);
						}
					}
					catch (Exception e)
					{
						this.log.Warning(e, "Unable to UploadSetup :: an exception was caught");
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Translates keys to the instrument's numeric key codes. Store and Recall share one code.
		/// Any key not listed returns 0, which UploadKeyPress treats as nothing to send.
		/// </summary>
		private int ConvertSelmetraKeyToPrismKey(SelmetraKeyID keyId)
		{
			switch (keyId)
			{
			case SelmetraKeyID.OnOff:
				return 4;
			case SelmetraKeyID.SoftKey1:
				return 1;
			case SelmetraKeyID.SoftKey2:
				return 2;
			case SelmetraKeyID.SoftKey3:
				return 3;
			case SelmetraKeyID.Store:
				return 5;
			case SelmetraKeyID.Recall:
				return 5;
			case SelmetraKeyID.Value:
				return 6;
			case SelmetraKeyID.Spectrum:
				return 18;
			case SelmetraKeyID.Up:
				return 15;
			case SelmetraKeyID.Down:
				return 16;
			case SelmetraKeyID.Left:
				return 19;
			case SelmetraKeyID.Right:
				return 17;
			case SelmetraKeyID.Show:
				return 7;
			case SelmetraKeyID.Plus:
				return 11;
			case SelmetraKeyID.Minus:
				return 10;
			case SelmetraKeyID.DoublePeriscope:
				return 12;
			case SelmetraKeyID.Scope:
				return 8;
			case SelmetraKeyID.Vel:
				return 23;
			case SelmetraKeyID.Plot2:
				return 13;
			case SelmetraKeyID.Acc:
				return 14;
			case SelmetraKeyID.Proc:
				return 21;
			case SelmetraKeyID.Plot3:
				return 24;
			}
			return 0;
		}

		/// <summary>
		/// None is rejected by assertion. An unmapped key returns false without contacting the
		/// device. A mapped code is sent as decimal text, so SoftKey2 maps to 2 and goes out as
		/// "2"; the result is true only on Acknowledge.
		/// </summary>
		public bool UploadKeyPress(SelmetraKeyID keyId)
		{
			Assert.IsTrue(keyId != SelmetraKeyID.None, "KeyId invalid");
			this.cancelled = false;
			bool result = false;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("UploadKeyPress " + keyId.ToString());
			}
			lock (this)
			{
				if (this.CheckConnection())
				{
					int key = this.ConvertSelmetraKeyToPrismKey(keyId);
					if (key > 0)
					{
						string temp = string.Format("{0}", key);
						byte[] keyCode = Encoding.UTF8.GetBytes(temp);
						CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.KeyPress, new object[]
						{
							keyCode
						});
						TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
						result = (acknowledge == TAcknowledgeType.Acknowledge);
						if (result)
						{
							if (this.log.IsEnabled(LogEventLevel.Debug))
							{
								this.log.Debug("UploadKeyPress " + keyId.ToString() + " failed :: invalid command response " + acknowledge.ToString());
							}
						}
						else if (!this.cancelled)
						{
							this.log.Debug("UploadKeyPress " + keyId.ToString() + " failed :: Invalid command response " + acknowledge.ToString());
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// idx 0 and 1 select two fixed commands, and other values send nothing. The frame goes
		/// through SendCommand directly, so the protocol reset in HandleCommand does not apply here
		/// and no reply is read.
		/// </summary>
		public void ChangeSpeed(int idx)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("ChangeSpeed");
			}
			long command = -1L;
			if (idx != 0)
			{
				if (idx == 1)
				{
					command = 103L;
				}
			}
			else
			{
				command = 102L;
			}
			if (command != -1L)
			{
				this.SendCommand(new CommandFrame(command, new object[0]), false);
			}
		}

		/// <summary>
		/// Any Error or TimeOut reply resets the protocol, so the next command starts from a
		/// clean protocol state. The original result is still returned to the caller.
		/// </summary>
		public override TAcknowledgeType HandleCommand(CommandFrame command)
		{
			Assert.NotNull(command, "Command not specified");
			TAcknowledgeType result = base.HandleCommand(command);
			if (result == TAcknowledgeType.Error || result == TAcknowledgeType.TimeOut)
			{
				this.protocol.Reset();
			}
			return result;
		}

		/// <summary>
		/// The Ack, Nack and KeyPress callbacks only log and leave responseData untouched. A
		/// command answered by one of them keeps whatever the caller set before sending, usually
		/// null.
		/// </summary>
		public bool OnAck(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnAck");
			}
			return true;
		}

		public bool OnKeyPress(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnKeyPress");
			}
			return true;
		}

		public bool OnPostCpl(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnPostCpl");
			}
			// The payload callbacks store the first parameter as the reply; the command methods
			// read it after HandleCommand returns.
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnGetDriveInfo(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnGetDriveInfo");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnQueryActiveReplayFrameCount(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnQueryActiveReplayFrameCount");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnSetActiveReplayFrame(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnSetActiveReplayFrame");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		/// <summary>
		/// Nack is registered as the refusal response of every command, so it ends an exchange
		/// without a payload.
		/// </summary>
		public bool OnNack(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnNack");
			}
			return true;
		}

		public bool OnTrigger(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnTrigger");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnGetSnapshotTime(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnGetSnapshotTime");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnGetLiveReadings(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnGetLiveReadings");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnPing(Params parameters)
		{
			this.log.Debug("OnPing");
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnSpeedUp(Params parameters)
		{
			this.log.Debug("OnSpeedUp");
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnSwitchOn(Params parameters)
		{
			this.log.Debug("OnSwitchOn");
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnProgramWaveFormBlock(Params parameters)
		{
			this.log.Debug("OnProgramWaveFormBlock");
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnProgramWaveFormPrepare(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnProgramWaveFormPrepare");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnProgramSetupPrepare(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnProgramSetupPrepare");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnProgramSetupBlock(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnProgramSetupBlock");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		/// <summary>
		/// Besides the payload, the second parameter is recorded as the last-block flag.
		/// </summary>
		public bool OnBlock(Params parameters)
		{
			this.responseData = parameters.GetByteArray(0);
			this.lastBlock = parameters.GetBool(1);
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnBlock - Last=" + this.lastBlock.ToString());
			}
			return true;
		}

		public bool OnIdentification(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnIdentification");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnInstrumentStatus(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnInstrumentStatus");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnArmTrigger(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnArmTrigger");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnCplVersion(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnCplVersion");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnQueryPrintData(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnQueryPrintData");
			}
			this.responseData = parameters.GetByteArray(0);
			// This handler also serves snapshot-screen replies. It clears lastBlock, which
			// GetScreen sets to true just before its request.
			this.lastBlock = false;
			return true;
		}

		public bool OnQuerySetup(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnQuerySetup");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnQueryMeasurement(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnQueryMeasurement");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnQueryInstrument(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnQueryInstrument");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnQueryValue(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnQueryValue");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		public bool OnQueryWaveform(Params parameters)
		{
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("OnQueryWaveform");
			}
			this.responseData = parameters.GetByteArray(0);
			return true;
		}

		/// <summary>
		/// Each entry binds a command id to a timeout value, the response expected on success and
		/// Nack as the refusal. The snapshot, live-reading, print-data and post commands get the
		/// largest timeout, the cpl and drive-info commands a middle one, and key presses the
		/// smallest.
		/// </summary>
		protected override void AddCommands()
		{
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.Identification, 10000, (long)SelmetraWPrismResponses.ResponseIdentification, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.Trigger, 10000, (long)SelmetraWPrismResponses.ResponseTrigger, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.GetSnapshotTime, 10000, (long)SelmetraWPrismResponses.ResponseSnapshotTime, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.GetSnapshotScreen, 500000, (long)SelmetraWPrismResponses.ResponseSnapshotScreen, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.GetSnapshotSetup, 500000, (long)SelmetraWPrismResponses.ResponseSnapshotSetup, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.GetSnapshotWave, 500000, (long)SelmetraWPrismResponses.ResponseSnapshotWave, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.GetLiveReadings, 500000, (long)SelmetraWPrismResponses.ResponseGetLiveReadings, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.QueryPrintData, 500000, (long)SelmetraWPrismResponses.ResponseQueryPrintData, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.PostSnapshotSetup, 500000, (long)SelmetraWPrismResponses.ResponsePostSnapshotSetup, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.PostSnapshotWave, 500000, (long)SelmetraWPrismResponses.ResponsePostSnapshotWave, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.PostCpl, 50000, (long)SelmetraWPrismResponses.ResponsePostCpl, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.GetDriveInfo, 50000, (long)SelmetraWPrismResponses.ResponseGetDriveInfo, (long)SelmetraWPrismResponses.ResponseNack));
			base.AddCommand(new CommandInfo((long)SelmetraWPrismCommands.KeyPress, 3000, (long)SelmetraWPrismResponses.ResponseKeyPress, (long)SelmetraWPrismResponses.ResponseNack));
		}

		/// <summary>
		/// Maps response ids to callbacks. The snapshot-screen and print-data responses both go to
		/// OnQueryPrintData, and the setup and wave post responses reuse the program-block
		/// handlers.
		/// </summary>
		protected override void AddResponses()
		{
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseAck, new ResponseCallback(this.OnAck)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseNack, new ResponseCallback(this.OnNack)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseIdentification, new ResponseCallback(this.OnIdentification)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseTrigger, new ResponseCallback(this.OnTrigger)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseSnapshotTime, new ResponseCallback(this.OnGetSnapshotTime)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseSnapshotScreen, new ResponseCallback(this.OnQueryPrintData)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseSnapshotSetup, new ResponseCallback(this.OnQuerySetup)));
            base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseSnapshotWave, new ResponseCallback(this.OnQueryWaveform)));
            base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponsePostSnapshotSetup, new ResponseCallback(this.OnProgramSetupBlock)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponsePostSnapshotWave, new ResponseCallback(this.OnProgramWaveFormBlock)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseGetLiveReadings, new ResponseCallback(this.OnGetLiveReadings)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseQueryPrintData, new ResponseCallback(this.OnQueryPrintData)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseKeyPress, new ResponseCallback(this.OnKeyPress)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponsePostCpl, new ResponseCallback(this.OnPostCpl)));
			base.AddResponse(new ResponseInfo((long)SelmetraWPrismResponses.ResponseGetDriveInfo, new ResponseCallback(this.OnGetDriveInfo)));
		}

		/// <summary>
		/// Reads the current screen through a print-data query rather than a snapshot time, so it
		/// needs no prior GetFreshSnapshotTime. The reply bytes are copied into a new array, so the
		/// screen owns data apart from the shared field, and are then decoded as PNG.
		/// </summary>
		private bool GetActiveScreen(out SelmetraScreen screen)
		{
			screen = null;
			if (this.cancelled)
			{
				return false;
			}
			screen = new SelmetraPrismScreen();
			SelmetraPrismScreen s = screen as SelmetraPrismScreen;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("GetActiveScreen");
			}
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.QueryPrintData, new object[0]);
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				int length = this.responseData.Length;
				byte[] block = new byte[length];
				for (int j = 0; j < length; j++)
				{
					block[j] = this.responseData[j];
				}
				screen.AddBlock(block);
				s.DecodePNG();
				return true;
			}
			return false;
		}

		/// <summary>
		/// screenNumber is only logged; the request carries utcTimeI, so GetFreshSnapshotTime has
		/// to come first. The screen object is created and stamped before the request, so on a
		/// refusal the result is false while screen is a stamped empty object. Callers must test
		/// the return value, not the out value.
		/// </summary>
		private bool GetScreen(int screenNumber, out SelmetraScreen screen)
		{
			screen = null;
			if (this.cancelled)
			{
				return false;
			}
			string waveformRequestParams = string.Format("{0}", this.utcTimeI);
			screen = new SelmetraPrismScreen();
			SelmetraPrismScreen s = screen as SelmetraPrismScreen;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug(string.Format("GetScreen {0}", screenNumber));
			}
			s.TimeStamp = this.snapshotTimeStamp;
			this.lastBlock = true;
			bool result = false;
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.GetSnapshotScreen, waveformRequestParams);
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				int length = this.responseData.Length;
				byte[] block = new byte[length];
				for (int j = 0; j < length; j++)
				{
					block[j] = this.responseData[j];
				}
				screen.AddBlock(block);
				s.DecodePNG();
				return true;
			}
			return result;
		}

		/// <summary>
		/// result is set true before the request. A refusal, an empty reply or a failed
		/// SetValueBlock therefore still returns true, with a setup that carries only the snapshot
		/// time and instrument type. After the request, only DecodeValueBlock can make it false.
		/// Callers that read setup.TimeStamp depend on this non-null setup.
		/// </summary>
		private bool GetActiveSetup(out SelmetraSetup setup)
		{
			setup = null;
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			// Setup number 0 stands for the active setup, typed with the identified instrument.
			SelmetraWPrismSetup s = new SelmetraWPrismSetup(0, this.intrumentType);
			setup = s;
			setup.TimeStamp = this.snapshotTimeStamp;
			this.responseData = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("GetActiveSetup");
			}
			result = true;
			string waveformRequestParams = string.Format("{0}", this.utcTimeI);
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.GetSnapshotSetup, waveformRequestParams);
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				if (this.responseData != null && !this.cancelled)
				{
					if (this.log.IsEnabled(LogEventLevel.Verbose))
					{
						// Verbose-level dump of the raw setup bytes as space-separated hex pairs,
						// such as "0A FF".
						this.log.Verbose("setup " + string.Join(" ", from r in this.responseData
						select string.Format("{0:X2}", r)));
					}
					if (setup.SetValueBlock(this.responseData))
					{
						result = setup.DecodeValueBlock();
					}
				}
			}
			else if (!this.cancelled)
			{
				// NotAcknowledge is the only refusal expected here. Any other code that was not caused
				// by Cancel trips the assertion.
				Assert.IsTrue(acknowledge == TAcknowledgeType.NotAcknowledge, "Failed to get active setup :: unexpected response");
				if (this.log.IsEnabled(LogEventLevel.Debug))
				{
					this.log.Debug("Unable to get active setup :: setup not available");
				}
			}
			return result;
		}

		/// <summary>
		/// Works in two stages: GetSnapshotWave for the snapshot time, then, unless headerOnly is
		/// set, QueryWaveformData with the id and a read mask. The id is right-aligned in two
		/// characters, so 5 is sent as " 5" and 12 as "12". The local responseData hides the field
		/// and holds only the second reply; with headerOnly it stays null and the waveform gets a
		/// null block.
		/// </summary>
		private bool GetActiveWaveform(SelmetraWaveformID waveformId, out SelmetraWaveform waveform, bool headerOnly = false)
		{
			waveform = null;
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			string temp = string.Format("{0,2}", (int)waveformId);
			byte[] idMask = Encoding.UTF8.GetBytes(temp);
			byte[] readMask = new byte[]
			{
				86
			};
			byte[] responseData = null;
			string waveformRequestParams = string.Format("{0}", this.utcTimeI);
			this.responseData = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug(string.Format("GetActiveWaveform({0})", waveformId));
			}
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.GetSnapshotWave, waveformRequestParams);
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				// The first reply is dropped so the second stage starts from null.
				this.responseData = null;
				if (!this.cancelled)
				{
					if (!headerOnly)
					{
						commandFrame = new CommandFrame((long)SelmetraWPrismCommands.QueryWaveformData, new object[]
						{
							idMask,
							readMask
						});
						acknowledge = this.HandleCommand(commandFrame);
						if (acknowledge == TAcknowledgeType.Acknowledge)
						{
							responseData = this.responseData;
						}
						else if (!this.cancelled)
						{
							throw new SmartException("Failed to get active waveform data :: invalid command response", this);
						}
					}
					waveform = new SelmetraPrismWaveForm(waveformId);
					// The waveform is created even when decoding fails, so callers must go by the
					// boolean result, not by a non-null waveform.
					if (!this.cancelled && waveform.AddBlock(null, responseData))
					{
						result = waveform.Decode();
					}
				}
			}
			else if (!this.cancelled)
			{
				// A NotAcknowledge reply means the waveform is not available and is only logged. Any
				// other failure that was not caused by Cancel trips the assertion.
				Assert.IsTrue(acknowledge == TAcknowledgeType.NotAcknowledge, "Failed to get active waveform :: unexpected response");
				if (this.log.IsEnabled(LogEventLevel.Debug))
				{
					this.log.Debug(string.Format("Unable to get active waveform header :: waveform not available '{0}'", waveformId));
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a trend snapshot of screen, setup and up to four trend traces over six progress
		/// steps. Each trace is fetched only when its reading is switched on, which costs one
		/// setting query per reading. Nothing is dispatched if the screen or setup cannot be
		/// fetched, yet true is returned unless an exception occurs.
		/// </summary>
		private bool DownloadTrendPlotSnapshot(string recommendedTitle)
		{
			if (this.cancelled)
			{
				return false;
			}
			bool result = true;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("DownloadTrendPlotSnapshot");
			}
			// The lock is reentrant, so this nested lock inside a locked caller does not block.
			lock (this)
			{
				try
				{
					SelmetraSnapShotInfo capture = new SelmetraSnapShotInfo(base.Info)
					{
						SnapshotTitle = recommendedTitle
					};
					this.dataCollector.AddDataValue("SnapShotInfo", capture);
					this.UpdateUIProgressBar(6, 0, true);
					SelmetraScreen screen;
					if (this.GetScreen(0, out screen))
					{
						this.dataCollector.AddDataValue("Screen", screen);
						capture.TimeStamp.Add(screen);
						this.UpdateUIProgressBar(6, 1, true);
						SelmetraSetup setup = null;
						if (this.GetActiveSetup(out setup))
						{
							this.dataCollector.AddDataValue("Setup", setup);
							setup.TimeStamp = screen.TimeStamp;
							SelmetraWaveform wav = null;
							this.UpdateUIProgressBar(6, 2, true);
							if (this.ReadingEnabled(0) && this.GetActiveWaveform(SelmetraWaveformID.TrendTraceReadingA, out wav, false))
							{
								this.dataCollector.AddDataValue("TrendTraceReading1", wav);
							}
							this.UpdateUIProgressBar(6, 3, true);
							if (this.ReadingEnabled(1) && this.GetActiveWaveform(SelmetraWaveformID.TrendTraceReadingB, out wav, false))
							{
								this.dataCollector.AddDataValue("TrendTraceReading2", wav);
							}
							this.UpdateUIProgressBar(6, 4, true);
							if (this.ReadingEnabled(2) && this.GetActiveWaveform(SelmetraWaveformID.TrendTraceReadingC, out wav, false))
							{
								this.dataCollector.AddDataValue("TrendTraceReading3", wav);
							}
							this.UpdateUIProgressBar(6, 5, true);
							if (this.ReadingEnabled(3) && this.GetActiveWaveform(SelmetraWaveformID.TrendTraceReadingD, out wav, false))
							{
								this.dataCollector.AddDataValue("TrendTraceReadingD", wav);
							}
							this.UpdateUIProgressBar(6, 6, true);
							if (!this.cancelled)
							{
								this.dataCollector.DispatchDataPacket();
							}
							this.UpdateUIProgressBar(6, 6, false);
						}
					}
				}
				catch (Exception e)
				{
					this.log.Warning(e, "Unable to DownloadTrendPlotSnapshot :: an exception was caught");
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a logging frame from scope and persistence traces A and B only, each also joining
		/// the capture's timestamp set. No screen or setup is fetched, and nothing is dispatched
		/// after a cancel.
		/// </summary>
		private void GetActiveLoggingSnapshot(int index, int count)
		{
			if (this.cancelled)
			{
				return;
			}
			SelmetraSnapShotInfo capture = new SelmetraSnapShotInfo(base.Info)
			{
				Logging = true,
				Replay = true,
				Count = count,
				Index = index
			};
			this.dataCollector.AddDataValue("SnapShotInfo", capture);
			SelmetraWaveform wav = null;
			if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformA", wav);
				capture.TimeStamp.Add(wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformAPersistence", wav);
				capture.TimeStamp.Add(wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformB", wav);
				capture.TimeStamp.Add(wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformBPersistence", wav);
				capture.TimeStamp.Add(wav);
			}
			if (!this.cancelled)
			{
				this.dataCollector.DispatchDataPacket();
			}
		}

		/// <summary>
		/// Builds a replay frame from a screen plus up to eight traces. Last is set only for index
		/// 0, the final frame the loop in DownloadReplaySnapshot visits. Unlike the logging frame,
		/// the waveforms here do not join the timestamp set.
		/// </summary>
		private void GetActiveReplaySnapshot(int index, int count)
		{
			if (this.cancelled)
			{
				return;
			}
			SelmetraSnapShotInfo capture = new SelmetraSnapShotInfo(base.Info)
			{
				Logging = false,
				Replay = true,
				Count = count,
				Index = index,
				Last = (index == 0)
			};
			this.dataCollector.AddDataValue("SnapShotInfo", capture);
			SelmetraScreen screen = null;
			if (this.GetScreen(0, out screen))
			{
				this.dataCollector.AddDataValue("Screen", screen);
				capture.TimeStamp.Add(screen);
			}
			SelmetraWaveform wav = null;
			if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformA", wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformAPersistence", wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformB", wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformBPersistence", wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformC", wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformCPersistence", wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformD", wav);
			}
			if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out wav, false))
			{
				this.dataCollector.AddDataValue("WaveformDPersistence", wav);
			}
			if (!this.cancelled)
			{
				this.dataCollector.DispatchDataPacket();
			}
		}

		/// <summary>
		/// Reads a stored setup's header by number, sent as decimal text. Numbers of 0 or below
		/// throw before anything is sent. A refusal or an empty reply gives false with setup left
		/// null.
		/// </summary>
		private bool GetStoredSetupHeader(int setupNumber, out SelmetraSetup setup)
		{
			setup = null;
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			string temp = string.Format("{0}", setupNumber);
			byte[] dataBlock = Encoding.UTF8.GetBytes(temp);
			this.responseData = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug(string.Format("GetStoredSetupHeader({0})", setupNumber));
			}
			if (setupNumber > 0)
			{
				CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.QueryStoredSetup, new object[]
				{
					dataBlock
				});
				TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
				if (acknowledge == TAcknowledgeType.Acknowledge)
				{
					if (this.responseData != null)
					{
						setup = new SelmetraSetup
						{
							Number = setupNumber,
							InstrumentType = this.intrumentType
						};
						result = setup.SetHeaderBlock(this.responseData);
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
		/// The store number goes out as decimal text; the result is true only on Acknowledge, and
		/// no reply body is read.
		/// </summary>
		private bool RecallSetup(int setupNumber)
		{
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			string temp = string.Format("{0}", setupNumber);
			byte[] dataBlock = Encoding.UTF8.GetBytes(temp);
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug(string.Format("RecallSetup({0})", setupNumber));
			}
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.RecallSetup, new object[]
			{
				dataBlock
			});
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Order matters: the fresh snapshot time is fetched first, then the all-in-one waveform
		/// buffer for that time, and only then setup and screen, which also send that time. When
		/// the caller passes a setup, only its value block is replaced from the active one, keeping
		/// the caller's number and type. Waveform A is decoded from offset 0 and B only if bytes
		/// remain. An active LoopWaveform snapshot skips waveform decoding. Progress goes from
		/// progressActual to progressActual + 5.
		/// </summary>
		private bool DownloadSelectedSnapshot(bool activeSnapshot, SelmetraInstrumentModeID modeId, ref SelmetraSetup setup, int progressTotal, int progressActual, string recommendedTitle)
		{
			if (this.cancelled)
			{
				return false;
			}
			this.UpdateUIProgressBar(progressTotal, progressActual++, true);
			if (!this.GetFreshSnapshotTime())
			{
				return false;
			}
			byte[] allInOneData = null;
			if (!this.GetWaveformData(ref allInOneData))
			{
				return false;
			}
			int offset = 0;
			bool result = true;
			if (this.dataCollector != null)
			{
				SelmetraSnapShotInfo capture = new SelmetraSnapShotInfo(base.Info)
				{
					SnapshotTitle = recommendedTitle
				};
				this.dataCollector.AddDataValue("SnapShotInfo", capture);
				this.UpdateUIProgressBar(progressTotal, progressActual++, true);
				if (setup == null)
				{
					// With no setup supplied, the fetched active setup itself is stored, and it
					// does not join the capture's timestamp set.
					if (this.GetActiveSetup(out setup))
					{
						this.dataCollector.AddDataValue("Setup", setup);
					}
				}
				else
				{
					SelmetraSetup setup2 = null;
					if (this.GetActiveSetup(out setup2))
					{
						setup.SetValueBlock(setup2.ValueBlock);
						setup.DecodeValueBlock();
						capture.TimeStamp.Add(setup);
						this.dataCollector.AddDataValue("Setup", setup);
					}
				}
				this.UpdateUIProgressBar(progressTotal, progressActual++, true);
				SelmetraScreen screen = null;
				if (this.GetScreen(0, out screen))
				{
					this.dataCollector.AddDataValue("Screen", screen);
					capture.TimeStamp.Add(screen);
				}
				this.UpdateUIProgressBar(progressTotal, progressActual++, true);
				if (modeId != SelmetraInstrumentModeID.LoopWaveform || !activeSnapshot)
				{
					SelmetraWaveform waveform = null;
					waveform = this.ExtractWaveForm(allInOneData, ref offset, capture.TimeStamp.Get(), true);
					if (waveform != null)
					{
						this.dataCollector.AddDataValue("WaveformA", waveform);
					}
					this.UpdateUIProgressBar(progressTotal, progressActual++, true);
					// If the buffer holds 2000 bytes and channel A consumed 1000, offset 1000 is
					// below the length, so channel B is decoded. If A consumed everything, B is
					// skipped.
					if (offset < allInOneData.Length)
					{
						SelmetraWaveform waveform2 = null;
						waveform2 = this.ExtractWaveForm(allInOneData, ref offset, capture.TimeStamp.Get(), false);
						if (waveform2 != null)
						{
							this.dataCollector.AddDataValue("WaveformB", waveform2);
						}
					}
					this.UpdateUIProgressBar(progressTotal, progressActual++, true);
				}
				if (!this.cancelled)
				{
					this.dataCollector.DispatchDataPacket();
				}
			}
			return result;
		}

		/// <summary>
		/// The reply is "count,index" text, so "5,2" gives count 5 and index 2. Both fields must
		/// parse for true; a refusal or missing reply leaves both at 0 and returns false.
		/// </summary>
		private bool GetReplaySnapShotCount(out int count, out int index)
		{
			count = 0;
			index = 0;
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			char[] delimiterChars = new char[]
			{
				','
			};
			string[] parameters = null;
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug("GetReplaySnapShotCount()");
			}
			this.responseData = null;
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.QueryActiveReplayScreenCount, new object[0]);
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge && this.responseData != null)
			{
				parameters = Encoding.UTF8.GetString(this.responseData).Split(delimiterChars);
				if (parameters != null)
				{
					result = int.TryParse(parameters[0], NumberStyles.Any, CustomFormatProvider.NumberFormat, out count);
					result &= int.TryParse(parameters[1], NumberStyles.Any, CustomFormatProvider.NumberFormat, out index);
				}
			}
			return result;
		}

		/// <summary>
		/// Dispatches a full packet for replay frame 0 marked First, with the count reported by the
		/// device. It then steps through frames -count+1 to 0, each sent by
		/// GetActiveReplaySnapshot. With count 5 the loop visits -4, -3, -2, -1 and 0, so frame 0
		/// is sent twice, the second time flagged Last. Once the count is known, true is returned
		/// whatever happens to single frames.
		/// </summary>
		private bool DownloadReplaySnapshot(out SelmetraSnapShotInfo info)
		{
			info = null;
			if (this.cancelled)
			{
				return false;
			}
			int progressTotal = 0;
			int progressActual = 0;
			int count = 0;
			int index = 0;
			if (!this.GetReplaySnapShotCount(out count, out index))
			{
				return false;
			}
			info = new SelmetraSnapShotInfo(base.Info)
			{
				Replay = true,
				Count = count,
				Index = 0,
				First = true
			};
			this.dataCollector.AddDataValue("SnapShotInfo", info);
			// One progress step for the opening packet plus one per frame; count 5 gives a total
			// of 6.
			progressTotal = count + 1;
			this.UpdateUIProgressBar(progressTotal, progressActual, true);
			if (this.SetActiveReplaySnapShot(0))
			{
				SelmetraSetup setup;
				if (this.GetActiveSetup(out setup))
				{
					this.dataCollector.AddDataValue("Setup", setup);
					info.TimeStamp.Add(setup);
				}
				SelmetraScreen screen;
				if (this.GetScreen(0, out screen))
				{
					this.dataCollector.AddDataValue("Screen", screen);
					info.TimeStamp.Add(screen);
				}
				SelmetraWaveform wav = null;
				if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out wav, false))
				{
					this.dataCollector.AddDataValue("WaveformA", wav);
					info.TimeStamp.Add(wav);
				}
				if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out wav, false))
				{
					this.dataCollector.AddDataValue("WaveformAPersistence", wav);
					info.TimeStamp.Add(wav);
				}
				if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out wav, false))
				{
					this.dataCollector.AddDataValue("WaveformB", wav);
					info.TimeStamp.Add(wav);
				}
				if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out wav, false))
				{
					this.dataCollector.AddDataValue("WaveformBPersistence", wav);
					info.TimeStamp.Add(wav);
				}
				if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out wav, false))
				{
					this.dataCollector.AddDataValue("WaveformC", wav);
					info.TimeStamp.Add(wav);
				}
				if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out wav, false))
				{
					this.dataCollector.AddDataValue("WaveformCPersistence", wav);
					info.TimeStamp.Add(wav);
				}
				if (this.GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out wav, false))
				{
					this.dataCollector.AddDataValue("WaveformD", wav);
					info.TimeStamp.Add(wav);
				}
				if (this.GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out wav, false))
				{
					this.dataCollector.AddDataValue("WaveformDPersistence", wav);
					info.TimeStamp.Add(wav);
				}
				if (!this.cancelled)
				{
					this.dataCollector.DispatchDataPacket();
				}
			}
			this.UpdateUIProgressBar(progressTotal, ++progressActual, true);
			// Frames are selected one at a time. A frame whose selection is refused is skipped,
			// and progress does not advance for it.
			for (int snapShotNumber = -count + 1; snapShotNumber <= 0; snapShotNumber++)
			{
				if (this.SetActiveReplaySnapShot(snapShotNumber))
				{
					this.GetActiveReplaySnapshot(snapShotNumber, count);
					this.UpdateUIProgressBar(progressTotal, ++progressActual, true);
				}
			}
			this.UpdateUIProgressBar(progressTotal, progressTotal, false);
			return true;
		}

		/// <summary>
		/// Frame numbers may be negative and are sent as decimal text, so -4 goes out as "-4". The
		/// result is true only on Acknowledge.
		/// </summary>
		private bool SetActiveReplaySnapShot(int snapShotNumber)
		{
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			string temp = string.Format("{0}", snapShotNumber);
			byte[] dataBlock = Encoding.UTF8.GetBytes(temp);
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug(string.Format("SetActiveReplaySnapShot({0})", snapShotNumber));
			}
			this.responseData = null;
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.SetActiveReplayScreen, new object[]
			{
				dataBlock
			});
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Preparation consists only of the cancel check; no command is sent.
		/// </summary>
		private bool PrepareDeviceForReferenceTrace(SelmetraWaveformID waveformId)
		{
			return !this.cancelled;
		}

		/// <summary>
		/// As above: the cancel check alone decides whether programming may go ahead.
		/// </summary>
		private bool PrepareDeviceForProgrammingSetup()
		{
			return !this.cancelled;
		}

		/// <summary>
		/// The setup's value block passes through a deque and becomes the single argument of
		/// PostSnapshotSetup. A reply other than Acknowledge throws unless cancelled, so
		/// UploadSetup and DownloadStoredSnapshot see such a failure as an exception.
		/// </summary>
		private bool ProgramActiveSetup(SelmetraSetup setup)
		{
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			IDeque<byte> DataBlock = new Deque<byte>();
			if (this.PrepareDeviceForProgrammingSetup())
			{
				DataBlock.PushArray(setup.ValueBlock);
				byte[] argument = DataBlock.PopArray();
				CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.PostSnapshotSetup, new object[]
				{
					argument
				});
				TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
				result = (acknowledge == TAcknowledgeType.Acknowledge);
				if (result)
				{
					if (this.log.IsEnabled(LogEventLevel.Debug))
					{
						this.log.Debug("ProgramActiveSetup " + setup.Description + " successful");
					}
				}
				else if (!this.cancelled)
				{
					throw new SmartException("ProgramActiveSetup failed :: Invalid command response " + acknowledge.ToString(), this);
				}
			}
			else if (!this.cancelled)
			{
				throw new SmartException("ProgramActiveSetup failed :: unable to prepare device", this);
			}
			return result;
		}

		/// <summary>
		/// The store number is sent as decimal text; the result is true only on Acknowledge.
		/// </summary>
		private bool SaveActiveSetup(int setupNumber)
		{
			if (this.cancelled)
			{
				return false;
			}
			string temp = string.Format("{0}", setupNumber);
			byte[] dataBlock = Encoding.UTF8.GetBytes(temp);
			if (this.log.IsEnabled(LogEventLevel.Debug))
			{
				this.log.Debug(string.Format("SaveActiveSetup {0}", setupNumber));
			}
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.SaveSetup, new object[]
			{
				dataBlock
			});
			return this.HandleCommand(commandFrame) == TAcknowledgeType.Acknowledge;
		}

		/// <summary>
		/// Queries one setting with two textual ids. The reply may start with a quoted "ANS:"
		/// marker, which is removed before parsing, so "\"ANS:\"1" becomes "1" and yields 1. A
		/// refusal, an empty reply or unparsable text gives false with value 0.
		/// </summary>
		private bool GetSettingValue(SelmetraSettingID settingId, int subSettingId, out int value)
		{
			value = 0;
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			string temp = string.Format("{0}", (int)settingId);
			byte[] settingIDParam = Encoding.UTF8.GetBytes(temp);
			temp = string.Format("{0}", subSettingId);
			byte[] subSettingIDParam = Encoding.UTF8.GetBytes(temp);
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.QueryValue, new object[]
			{
				settingIDParam,
				subSettingIDParam
			});
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				if (this.responseData != null)
				{
					result = int.TryParse(Encoding.UTF8.GetString(this.responseData).Replace("\"ANS:\"", string.Empty), NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Only channel 0 is ever treated as enabled, and only while no cancel is pending.
		/// </summary>
		private bool ChannelEnabled(int channelId)
		{
			return !this.cancelled && channelId == 0;
		}

		/// <summary>
		/// A reading counts as on when its setting value is above zero. A failed or refused query
		/// counts as off, so the trend trace for that reading is skipped.
		/// </summary>
		private bool ReadingEnabled(int readingId)
		{
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			int value = 0;
			if (this.GetSettingValue(SelmetraSettingID.ReadingOnOff, readingId, out value))
			{
				result = (value > 0);
			}
			return result;
		}

		/// <summary>
		/// The property is sent as its enum number in text, and the reply is parsed as a whole
		/// integer. A refusal or an empty reply gives false with value 0.
		/// </summary>
		private bool GetInstrumentProperty(SelmetraPropertyID propertyId, out int value)
		{
			value = 0;
			if (this.cancelled)
			{
				return false;
			}
			bool result = false;
			string temp = string.Format("{0}", (int)propertyId);
			byte[] propIDParam = Encoding.UTF8.GetBytes(temp);
			CommandFrame commandFrame = new CommandFrame((long)SelmetraWPrismCommands.QueryInstrument, new object[]
			{
				propIDParam
			});
			TAcknowledgeType acknowledge = this.HandleCommand(commandFrame);
			if (acknowledge == TAcknowledgeType.Acknowledge)
			{
				if (this.responseData != null)
				{
					result = int.TryParse(Encoding.UTF8.GetString(this.responseData), NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Raised as ProgressEvent through the control center. A pending cancel forces the bar
		/// hidden, so progress calls made after Cancel hide it instead of showing a step.
		/// </summary>
		private void UpdateUIProgressBar(int progressTotal, int progressActual, bool show)
		{
			if (this.cancelled)
			{
				show = false;
			}
			ParameterEventArgs eventArgs = new ParameterEventArgs(new object[]
			{
				new Progress(progressTotal, progressActual, show, true)
			});
			this.controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(), "DeviceManagementSubsystem", eventArgs);
		}

		/// <summary>
		/// Loops while the port is closed, asking Retry or Cancel each time. Any answer other than
		/// Retry gives up. A give-up after the first prompt also shows the re-plug message. Giving
		/// up raises DeviceDisconnectedEvent and returns false.
		/// </summary>
		private bool CheckConnection()
		{
			if (this.cancelled)
			{
				return false;
			}
			bool result = true;
			try
			{
				int attempts = 0;
				while (!this.IsConnected(true) && !this.cancelled)
				{
					attempts++;
					if (this.controlCenter.MessageControl.HandleMessage("DeviceManagementSubsystem", MessageID.NOT_CONNECTED_TRY_AGAIN.ToString(), MessageButtons.RetryCancel, MessageIcon.Warning, true) != MessageResult.Retry)
					{
						if (attempts > 1)
						{
							this.controlCenter.MessageControl.HandleMessage("DeviceManagementSubsystem", MessageID.EXTERNAL_DATA_ACQ_PLUGGED_AGAIN.ToString(), MessageButtons.OK, MessageIcon.Warning, true);
						}
						this.controlCenter.EventControl.TriggerEvent(EventID.DeviceDisconnectedEvent.ToString(), "DeviceManagementSubsystem", null);
						result = false;
						break;
					}
				}
			}
			catch (Exception e)
			{
				this.log.Warning(e, "Check connection failed");
				result = false;
			}
			return result;
		}

		private bool Run()
		{
			return !this.cancelled && false;
		}

		private readonly ILogger log = Log.ForContext<SelmetraPrismDevice>();

		private byte[] utcTime = new byte[4];

		/// <summary>
		/// Target of every AddDataValue and DispatchDataPacket call in this class.
		/// </summary>
		private IDataCollector<object> dataCollector;

		private IDeque<byte> traceData = new Deque<byte>();

		/// <summary>
		/// Supplies the message control for prompts and reports and the event control for progress
		/// and disconnect events.
		/// </summary>
		private IControlCenter controlCenter;

		/// <summary>
		/// Reset by HandleCommand after an Error or TimeOut reply.
		/// </summary>
		private SelmetraWPrismProtocol protocol;

		/// <summary>
		/// The single reply buffer shared by all commands. Response callbacks overwrite it, so it
		/// must be read before the next HandleCommand.
		/// </summary>
		private byte[] responseData;

		/// <summary>
		/// Device time from GetFreshSnapshotTime, in seconds. It is sent as decimal text with every
		/// snapshot screen, setup and wave request.
		/// </summary>
		private uint utcTimeI;

		/// <summary>
		/// Shifted time derived from utcTimeI; screens and setups fetched for a snapshot are
		/// stamped with it.
		/// </summary>
		private DateTime snapshotTimeStamp;

		/// <summary>
		/// Set by OnBlock from its second parameter, set true by GetScreen before its request, and
		/// cleared by OnQueryPrintData.
		/// </summary>
		private bool lastBlock;

		/// <summary>
		/// Model string from the last successful identification; it is null until GetIdentification
		/// succeeds.
		/// </summary>
		private string intrumentType;

		/// <summary>
		/// Set by Cancel and cleared at the start of most public operations. Private helpers return
		/// early while it is set, and failures that happen while it is set are not turned into
		/// exceptions.
		/// </summary>
		private bool cancelled;
	}
}
