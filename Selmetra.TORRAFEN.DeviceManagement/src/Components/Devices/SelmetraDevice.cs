/*
 * Drives one measuring instrument over a command/response protocol. Each public operation checks
 * the connection and sends numbered command frames through HandleCommand. It then reads back the
 * payload that the registered On* response handlers store in responseData, plus lastBlock for
 * multi-block replies. Screens, setups, waveforms and report files are fetched by small private
 * helpers and decoded by their Selmetra* types, then either returned or added under fixed keys to
 * the data collector and dispatched as a packet. A shared cancelled flag is reset by most download
 * and upload entry points, set by Cancel, and checked by the protocol helpers so a running
 * download unwinds quickly.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Report;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.DeviceManagement.Components.Devices;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
	/// <summary>
	/// Device&lt;byte&gt; specialisation whose public members wrap single protocol exchanges or
	/// multi-step download sequences. Most of them catch and log exceptions and report failure as
	/// false or null. UploadKeyPress is the exception: it lets its exceptions reach the caller. All
	/// device traffic runs inside lock(this), which nested calls on the same thread re-enter.
	/// </summary>
	public class SelmetraDevice : Device<byte>, ISelmetraDevice, IDevice<byte>, IDisposable, IDentifialble
	{
		/// <summary>
		/// Read-only and left false by the constructor, so DebugLog, DebugInfo and DebugWarning
		/// return without writing anything. Callers still build the message strings before that
		/// check happens.
		/// </summary>
		private readonly bool enableFullLog = false;

		/// <summary>
		/// Receives snapshot values under string keys such as "Screen", "Setup" and "WaveformA";
		/// every snapshot download adds its values and then calls DispatchDataPacket.
		/// </summary>
		private IDataCollector<object> dataCollector = null;

		/// <summary>
		/// Source of the message dialogs (retry, overwrite, mode errors) and of the progress and
		/// disconnect events raised below.
		/// </summary>
		private IControlCenter controlCenter = null;

		/// <summary>
		/// Same protocol instance given to the base class. HandleCommand clears its incoming-byte
		/// buffer before each command and resets it after a failed response.
		/// </summary>
		private SelmetraProtocol protocol = null;

		/// <summary>
		/// Payload of the most recent response, written by the On* handlers during HandleCommand.
		/// Callers set it to null before a command when they must tell a reply with data from one
		/// without. They must copy it before the next command, because the next reply overwrites
		/// it.
		/// </summary>
		private byte[] responseData = null;

		/// <summary>
		/// Set from the second handler parameter by OnBlock, OnQueryPrintData and
		/// OnOneReportFileContent. The block-reading loops keep requesting command 200 until it
		/// becomes true.
		/// </summary>
		private bool lastBlock = false;

		/// <summary>
		/// Model string taken from the identification reply and passed to every SelmetraSetup
		/// created here. It stays null until GetIdentification succeeds or InstrumentTypeName is
		/// set.
		/// </summary>
		private string instrumentType = null;

		/// <summary>
		/// Set by Cancel and reset at the start of most public operations. Private helpers return
		/// false at once while it is set. Failures that would throw SmartException are not raised
		/// while it is set.
		/// </summary>
		private bool cancelled = false;

		/// <summary>
		/// Records, from the status bit read by Hold, that the instrument was already held. Run
		/// then leaves it held instead of resuming it.
		/// </summary>
		private bool instrumentHeld = false;

		/// <summary>
		/// Cached by DetectCapabilities and reported by CheckCapability for the "MDA" key only.
		/// </summary>
		private bool isMdaCapable;

		private static readonly ILogger log = (Logger.GetLogger(2));

		/// <summary>
		/// Exposes the cached model string; setting it changes the type passed to setups created
		/// afterwards.
		/// </summary>
		public string InstrumentTypeName
		{
			get
			{
				return instrumentType;
			}
			set
			{
				instrumentType = value;
			}
		}

		public ISelmetraDeviceRepeater Repeater
		{
			get;
			set;
		}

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
				return 8;
			}
		}

		private void DebugLog(string txt)
		{
			if (!enableFullLog)
			{
				return;
			}
			log.Debug(txt);
		}

		private void DebugInfo(string txt)
		{
			if (!enableFullLog)
			{
				return;
			}
			log.Info(txt);
		}

		private void DebugWarning(string txt)
		{
			if (!enableFullLog)
			{
				return;
			}
			log.Debug(txt);
		}

		/// <summary>
		/// The base constructor receives controlCenter.MessageControl before the assertions below
		/// run. A null controlCenter therefore fails while that argument is evaluated, not at its
		/// assertion.
		/// </summary>
		public SelmetraDevice(IDataCollector<object> dataCollector, SelmetraProtocol protocol, IControlCenter controlCenter)
			: base("SelmetraDevice", protocol, controlCenter.MessageControl)
		{
			Assert.NotNull(dataCollector, "DataCollector not specified");
			Assert.NotNull(protocol, "Protocol not specified");
			Assert.NotNull(controlCenter, "ControlCenter not specified");
			this.dataCollector = dataCollector;
			this.protocol = protocol;
			this.controlCenter = controlCenter;
		}

		/// <summary>
		/// Asks the instrument for its MDA property; a value above zero marks it capable. A failed
		/// or unparsable query leaves num at 0 and marks it not capable. This method neither checks
		/// the connection nor resets cancelled, so while cancelled is set the query is skipped and
		/// the capability reads false.
		/// </summary>
		public void DetectCapabilities()
		{
			int num = default(int);
			if (GetInstrumentProperty(SelmetraPropertyID.MDA, out num))
			{
				isMdaCapable = num > 0;
			}
			else
			{
				isMdaCapable = false;
			}
		}

		/// <summary>
		/// Exact, case-sensitive comparison: any description other than "MDA" returns false.
		/// </summary>
		public bool CheckCapability(string capDescription)
		{
			if (capDescription == "MDA")
			{
				return isMdaCapable;
			}
			return false;
		}

		/// <summary>
		/// Pings the instrument with command 100 and retries exactly once when the first attempt
		/// times out; any other failure result is not retried. Returns true only for RESULT_OK, and
		/// any exception becomes false. CheckConnection calls this inside its retry loop.
		/// </summary>
		public bool Detect()
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("Detect");
			}
			// CheckConnection calls this while already holding the same lock on the same thread.
			// Monitor locks are reentrant for the owning thread, so this does not block.
			lock (this)
			{
				try
				{
					TAcknowledgeType result = HandleCommand(new CommandFrame(100L));
					if (result == TAcknowledgeType.RESULT_RESPONSE_TIMEOUT)
					{
						result = HandleCommand(new CommandFrame(100L));
					}
					bool flag2 = result == TAcknowledgeType.RESULT_OK;
					if (flag2)
					{
						if (log.IsDebugEnabled)
						{
							log.Debug("Detection succeeded");
						}
					}
					else
					{
						log.Warning("Detection failed: " + result + " on port " + base.Port.Identification);
					}
					return flag2;
				}
				catch (Exception ex)
				{
					log.Warning("Unable to detect :: an exception was caught", ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Sends command 101, then sleeps two seconds while still holding the lock. Any other
		/// device call on this object waits at least that long.
		/// </summary>
		public void SwitchOn()
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("SwitchOn");
			}
			lock (this)
			{
				try
				{
					SendCommand(new CommandFrame(101L), true);
					System.Threading.Thread.Sleep(2000);
				}
				catch (Exception ex)
				{
					log.Warning("Unable to switch on :: an exception was caught", ex);
				}
			}
		}

		/// <summary>
		/// Not guarded by the lock, so another thread can call it while a download holds the lock.
		/// It sets the shared flag that the running loops poll, calls the base CancelCommand, and
		/// hides the progress bar; UpdateUIProgressBar forces show to false once cancelled is set.
		/// </summary>
		public void Cancel()
		{
			cancelled = true;
			CancelCommand();
			UpdateUIProgressBar(0, 0, false);
		}

		/// <summary>
		/// Sends command 1011 and decodes the OnIdentification payload into a
		/// SelmetraIdentification. It also caches the Model as instrumentType for setup objects
		/// created later. Returns the result of SetData. A failed or empty reply throws
		/// SmartException, which the catch turns into false, unless the operation was cancelled.
		/// </summary>
		public bool GetIdentification(out SelmetraIdentification selmetraId)
		{
			cancelled = false;
			bool flag = false;
			selmetraId = null;
			if (log.IsDebugEnabled)
			{
				log.Debug("GetIdentification");
			}
			lock (this)
			{
				if (CheckConnection())
				{
					try
					{
						// Cleared so that a reply without payload is detected below, instead of an
						// older payload being decoded.
						responseData = null;
						TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1011L));
						if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
						{
							if (responseData != null)
							{
								selmetraId = new SelmetraIdentification();
								flag = selmetraId.SetData(responseData);
								instrumentType = selmetraId.Model;
								log.Debug(string.Format("Model : {0}, SW Version : {1}", new object[2]
								{
									selmetraId.Model,
									selmetraId.SoftwareVersion
								}));
							}
							else if (!cancelled)
							{
								throw new SmartException("GetIdentification failed :: No response received", this);
							}
						}
						else if (!cancelled)
						{
							throw new SmartException("GetIdentification failed :: Invalid command response " + tAcknowledgeType, this);
						}
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to GetIdentification :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Requests the report index with command 1041 and returns it as a JSON string: "" when the
		/// instrument reports zero reports, null on any failure. The reply is read as UTF-8 text
		/// "count;id,name;id,name...". For each well-formed entry, the id text goes back as the
		/// argument of a further command 1041, and that reply text becomes the entry's "files".
		/// Example: "2;7,Pump;3,Fan" yields two objects, sorted by id as [{id:3,...},{id:7,...}].
		/// </summary>
		public string DownloadYorktownReportsList()
		{
			cancelled = false;
			string result = null;
			if (log.IsDebugEnabled)
			{
				log.Debug("DownloadYorktownReportsList");
			}
			lock (this)
			{
				if (CheckConnection())
				{
					try
					{
						responseData = null;
						TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1041L));
						if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
						{
							if (responseData != null)
							{
								string[] array = Encoding.UTF8.GetString(responseData).Split(';');
								if (array.Length != 0)
								{
									// int.Parse throws on a non-numeric count, and the catch turns
									// that into a null result.
									int num = int.Parse(array[0]);
									if (num == 0)
									{
										return "";
									}
									// The count must match the number of entries exactly. With
									// "2;7,Pump" the split gives 2 parts instead of 3, this block
									// is skipped, and the method returns null.
									if (array.Length == num + 1)
									{
										JArray jArray = new JArray();
										for (int i = 0; i < num; i++)
										{
											string[] array2 = array[1 + i].Split(',');
											// Entries without exactly one comma are skipped
											// without error, so the array may hold fewer objects
											// than the count.
											if (array2.Length == 2)
											{
												int id = int.Parse(array2[0]);
												byte[] bytes = Encoding.UTF8.GetBytes(array2[0]);
												string text = array2[1];
												JObject item = new JObject
												{
													{
														"id",
														id
													},
													{
														"name",
														text
													}
												};
												// The follow-up uses the same command id with the
												// report id text as argument, and its reply lands in
												// responseData through OnAllReportsList again.
												tAcknowledgeType = HandleCommand(new CommandFrame(1041L, bytes));
												string text2 = "";
												// An entry whose follow-up command fails is left out
												// of the array; only successful replies get a
												// "files" value.
												if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
												{
													text2 = Encoding.UTF8.GetString(responseData);
													item.Add("files", text2);
													jArray.Add(item);
												}
											}
										}
										// Sorting on the id token orders the entries numerically,
										// whatever order the instrument listed them in.
										result = JsonConvert.SerializeObject(new JArray(from obj in jArray
																						orderby obj["id"]
																						select obj));
									}
								}
							}
							else if (!cancelled)
							{
								throw new SmartException("DownloadYorktownReportsList failed :: No response received", this);
							}
						}
						else if (!cancelled)
						{
							throw new SmartException($"DownloadYorktownReportsList failed :: Invalid command response  {tAcknowledgeType}", this);
						}
						return result;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to GetIdentification :: an exception was caught", ex);
						return null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the child token as text, or null when the key is absent.
		/// </summary>
		private string FindChildString(JObject parent, string childname)
		{
			string result = null;
			JToken value = default(JToken);
			if (parent.TryGetValue(childname, out value))
			{
				result = value.ToString();
			}
			return result;
		}

		/// <summary>
		/// Returns the child converted to int, or -1 when the key is absent; a non-integer value
		/// throws from ToObject.
		/// </summary>
		private int FindChildInt(JObject parent, string childname)
		{
			int result = -1;
			JToken value = default(JToken);
			if (parent.TryGetValue(childname, out value))
			{
				result = value.ToObject<int>();
			}
			return result;
		}

		private string RemoveExtension(string filename)
		{
			return Path.GetFileNameWithoutExtension(filename);
		}

		/// <summary>
		/// Takes the JSON produced by DownloadYorktownReportsList and downloads every PNG file of
		/// each report as ReportItems. Each report's "files" text "count;index,name;..." is laid
		/// out into an array by file index. The report name is the .fvs file name without its
		/// extension. Each PNG is fetched with command 1043 and argument "id,index", then with
		/// command 200 blocks until the last one, and is then decoded. items is set only when the
		/// final flag is true.
		/// </summary>
		public bool DownloadYorktownReports(string reportsArray, out ReportItem[] items)
		{
			cancelled = false;
			bool flag = false;
			items = null;
			if (log.IsDebugEnabled)
			{
				log.Debug("DownloadYorktownReports");
			}
			lock (this)
			{
				if (CheckConnection())
				{
					try
					{
						IDeque<ReportItem> deque = new Deque<ReportItem>();
						using (IEnumerator<JToken> enumerator = JArray.Parse(reportsArray).Children().GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								JObject obj = enumerator.Current.ToObject<JObject>();
								FindChildString(obj, "name");
								// A report object without an "id" key gets -1 here and is skipped.
								int num = FindChildInt(obj, "id");
								if (num <= -1)
								{
									continue;
								}
								// A report object without "files" makes FindChildString return
								// null and Split throw; the catch then returns false for the whole
								// call.
								string[] array = FindChildString(obj, "files").Split(';');
								int num2 = int.Parse(array[0]);
								// Files are placed by their listed index, so each index must be
								// below the count. An index at or above it throws
								// IndexOutOfRangeException, caught as false. Example:
								// "3;0,a.fvs;1,p1.png;2,p2.png" fills slots 0..2 and sets text to
								// "a".
								string[] array3 = new string[num2];
								bool flag2 = false;
								string text = null;
								for (int i = 0; i < num2; i++)
								{
									string[] array4 = array[i + 1].Split(',');
									int num3 = int.Parse(array4[0]);
									array3[num3] = array4[1];
									// Extension checks are case-insensitive through ToLower. When
									// several .fvs files are listed, the last one in listing order
									// names the report.
									if (array3[num3].ToLower().EndsWith(".fvs"))
									{
										text = RemoveExtension(array3[num3]);
									}
									if (array3[num3].ToLower().EndsWith(".png"))
									{
										flag2 = true;
									}
								}
								// One report lacking either a PNG or an .fvs file ends the whole
								// call with false and discards the items already collected.
								if (!flag2 || text == null)
								{
									return false;
								}
								// Header item for the report. It is queued only together with the
								// first PNG that downloads, and takes that PNG's timestamp.
								ReportItem item = new ReportItem
								{
									ReportName = text,
									ReportContent = "empty report"
								};
								flag = true;
								bool flag3 = true;
								// The loop stops after the first PNG whose first command fails,
								// because flag turns false. Non-PNG entries only advance the
								// progress bar.
								for (int j = 0; flag && j < array3.Length; j++)
								{
									UpdateUIProgressBar(array3.Length, j, true);
									if (array3[j].ToLower().EndsWith(".png"))
									{
										log.Debug("going download file " + array3[j] + " *****************");
										IDeque<byte> deque2 = new Deque<byte>();
										// For report id 7 and file slot 2, the argument is the
										// UTF-8 text "7,2".
										string s = num + "," + j;
										byte[] bytes = Encoding.UTF8.GetBytes(s);
										SelmetraScreen selmetraScreen = null;
										Thread.Sleep(100);
										TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1043L, bytes));
										if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
										{
											log.Debug("file " + array3[j] + " DOWNLOADED first block ");
											selmetraScreen = new SelmetraScreen();
											// The first reply goes to the screen assembler as
											// well. OnOneReportFileContent set lastBlock from that
											// same reply, so a single-block file skips the loop.
											Assert.IsTrue(selmetraScreen.AddBlock(responseData), "Failed to get screen :: invalid data block");
											// Follow-up blocks come from command 200, handled by
											// OnBlock. The loop ends on the last block, a failed
											// reply or cancellation, and whatever was assembled is
											// then decoded.
											while (!lastBlock && tAcknowledgeType == TAcknowledgeType.RESULT_OK && !cancelled)
											{
												log.Debug($"file {array3[j]}. Proceeding next block");
												tAcknowledgeType = HandleCommand(new CommandFrame(200L));
												if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
												{
													Assert.IsTrue(selmetraScreen.AddBlock(responseData), "Failed to get screen :: invalid data block");
													byte[] array5 = responseData;
													foreach (byte content in array5)
													{
														deque2.PushBack(content);
													}
												}
											}
											byte[] content2 = null;
											// The decode result replaces flag, so a PNG that fails
											// to decode ends the file loop and can make the call
											// return false.
											flag = selmetraScreen.DecodePNGFromReport(ref content2);
											ReportItem item2 = new ReportItem
											{
												ReportName = text,
												ReportFilename = RemoveExtension(array3[j]),
												ReportImage = content2,
												ReportTimeStamp = selmetraScreen.TimeStamp
											};
											// flag3 marks the first PNG of the report. It is
											// queued right after the header item, so the output
											// reads header, then images in slot order.
											if (flag3)
											{
												item.ReportTimeStamp = selmetraScreen.TimeStamp;
												deque.PushBack(item);
												deque.PushBack(item2);
												flag3 = false;
											}
											else
											{
												deque.PushBack(item2);
											}
										}
										else
										{
											flag = false;
										}
									}
									log.Debug("finished download file " + array3[j] + " *****************");
								}
								// Hides the bar after each report; the next report restarts it
								// from zero.
								UpdateUIProgressBar(array3.Length, array3.Length, false);
							}
						}
						// Only the flag left by the last processed report decides whether the
						// collected items are returned.
						if (flag)
						{
							items = deque.PopArray();
						}
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to DownloadYorktownReports :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		public string GetDownloadInterface()
		{
			return "";
		}

		/// <summary>
		/// Reads the instrument mode property. With external true (the default) it acts as a public
		/// entry point: it resets cancelled and checks the connection first. With false it runs as
		/// a step inside another locked operation and skips both. On failure the out value stays
		/// ACTUAL_MEASURING_MODE, and callers that ignore the return value treat that as the mode.
		/// </summary>
		public bool GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, bool external = true)
		{
			if (external)
			{
				cancelled = false;
			}
			bool flag = false;
			instrumentMode = SelmetraInstrumentModeID.ACTUAL_MEASURING_MODE;
			if (log.IsDebugEnabled)
			{
				log.Debug("GetInstrumentMode");
			}
			lock (this)
			{
				if (external && !CheckConnection())
				{
					return false;
				}
				int value = 0;
				responseData = null;
				// responseData is cleared just before, so this also rejects a reply that carried
				// no payload.
				if (GetInstrumentProperty(SelmetraPropertyID.INSTRUMENT_MODE, out value) && responseData != null)
				{
					// The parsed integer is cast straight to the enum. A number with no named
					// member still produces a value, and it matches none of the mode comparisons
					// callers make.
					instrumentMode = (SelmetraInstrumentModeID)value;
					if (log.IsDebugEnabled)
					{
						log.Debug($"Selmetra Instrument Mode : {instrumentMode}");
					}
					flag = true;
				}
			}
			return flag;
		}

		/// <summary>
		/// Sends command 1022 without arguments and hands its payload to SelmetraMeasurementInfo,
		/// returning the result of Decode. DownloadValues uses the same command with arguments;
		/// here it carries none.
		/// </summary>
		public bool GetMeasurementInfo(out SelmetraMeasurementInfo info)
		{
			cancelled = false;
			bool flag = false;
			info = null;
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
						info = new SelmetraMeasurementInfo
						{
							StandaloneChannels = true
						};
						TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1022L));
						if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
						{
							if (responseData != null)
							{
								if (info.SetValueBlock(responseData))
								{
									flag = info.Decode();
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
							throw new SmartException($"DownloadMeasurementInfo failed :: invalid command response {tAcknowledgeType}", this);
						}
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to DownloadMeasurementInfo :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Counts the stored user setups, plus factory setups when all is true, and reads each
		/// setup header in turn into the info object. Example: with 10 user and 5 factory setups,
		/// all true requests headers 1 through 15, all false 1 through 10. Headers that fail to
		/// load are skipped. Cancelling stops the loop, but the method still returns true.
		/// </summary>
		public bool GetSetupInfo(out SelmetraSetupStoreInfo info, bool all)
		{
			cancelled = false;
			bool flag = false;
			info = null;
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
						int value = 0;
						int value2 = 0;
						info = new SelmetraSetupStoreInfo
						{
							CanOpenAllStored = true
						};
						// Both counts must be read; if either fails, SmartException is thrown
						// (unless cancelled) and the catch turns it into false.
						if (GetInstrumentProperty(SelmetraPropertyID.STORAGE_REMEMBER_USER, out value))
						{
							if (GetInstrumentProperty(SelmetraPropertyID.STORAGE_REMEMBER_FACTORY, out value2))
							{
								int num = value;
								if (all)
								{
									num += value2;
								}
								info.SetupsTotal = num;
								UpdateUIProgressBar(num, 0, true);
								for (int i = 1; i <= num; i++)
								{
									if (cancelled)
									{
										break;
									}
									// Setup numbers are sent here as plain sequential values,
									// whereas DownloadStoredSnapshot maps numbers beyond the user
									// count into a separate range before recalling them.
									if (GetStoredSetupHeader(i, out SelmetraSetup setup))
									{
										info.AddSetup(i, setup);
									}
									UpdateUIProgressBar(num, i, true);
								}
								UpdateUIProgressBar(num, num, false);
								flag = true;
							}
							else if (!cancelled)
							{
								throw new SmartException("GetSetupInfo failed :: unable to get instrument property", this);
							}
						}
						else if (!cancelled)
						{
							throw new SmartException("GetSetupInfo failed :: unable to get instrument property", this);
						}
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to GetSetupInfo :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Fills ChannelA..ChannelD with the trace header of each enabled channel; headerOnly is
		/// true, so no sample data is fetched. It tries the active, persistence and reference trace
		/// ids in that order and keeps the first that decodes. Disabled channels, and channels
		/// where no id succeeds, leave their slot unset. Returns true unless an exception occurs.
		/// </summary>
		public bool GetChannelInfo(out SelmetraChannelInfo info)
		{
			cancelled = false;
			bool flag = false;
			info = null;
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
						info = new SelmetraChannelInfo();
						int num = 4;
						int actual = 0;
						SelmetraWaveform waveform = null;
						UpdateUIProgressBar(num, actual, true);
						if (ChannelEnabled(0))
						{
							if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_ACTIVE, out waveform, true))
							{
								info.ChannelA = waveform.TraceInfo;
							}
							else if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_PERSISTENCE, out waveform, true))
							{
								info.ChannelA = waveform.TraceInfo;
							}
							else if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_REFERENCE, out waveform, true))
							{
								info.ChannelA = waveform.TraceInfo;
							}
						}
						UpdateUIProgressBar(num, actual++, true);
						if (ChannelEnabled(1))
						{
							if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_ACTIVE, out waveform, true))
							{
								info.ChannelB = waveform.TraceInfo;
							}
							else if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_PERSISTENCE, out waveform, true))
							{
								info.ChannelB = waveform.TraceInfo;
							}
							else if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_REFERENCE, out waveform, true))
							{
								info.ChannelB = waveform.TraceInfo;
							}
						}
						UpdateUIProgressBar(num, actual++, true);
						if (ChannelEnabled(2))
						{
							if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_ACTIVE, out waveform, true))
							{
								info.ChannelC = waveform.TraceInfo;
							}
							else if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_PERSISTENCE, out waveform, true))
							{
								info.ChannelC = waveform.TraceInfo;
							}
							else if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_REFERENCE, out waveform, true))
							{
								info.ChannelC = waveform.TraceInfo;
							}
						}
						UpdateUIProgressBar(num, actual++, true);
						if (ChannelEnabled(3))
						{
							if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_ACTIVE, out waveform, true))
							{
								info.ChannelD = waveform.TraceInfo;
							}
							else if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_PERSISTENCE, out waveform, true))
							{
								info.ChannelD = waveform.TraceInfo;
							}
							else if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_REFERENCE, out waveform, true))
							{
								info.ChannelD = waveform.TraceInfo;
							}
						}
						UpdateUIProgressBar(num, actual++, true);
						UpdateUIProgressBar(num, actual, false);
						flag = true;
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to GetChannelInfo :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Starts a waveform-logging session. Trend, trend-replay and replay-trace modes are
		/// refused with a start-record message, and an ongoing logging session with its own
		/// message; both cases return false. Otherwise it dispatches one packet with screen, setup
		/// and the active and persistence waveforms of all four channels. A second packet follows
		/// through GetActiveLoggingSnapshot(-1, -1).
		/// </summary>
		public bool StartWaveformLogging()
		{
			cancelled = false;
			bool flag = false;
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
						// external is false because the connection was just checked and cancelled
						// must not be reset in the middle of this operation.
						GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, false);
						if (instrumentMode == SelmetraInstrumentModeID.ACTUAL_TRENDPLOT_REPLAY_MODE || instrumentMode == SelmetraInstrumentModeID.ACTUAL_TRENDPLOT_MODE || instrumentMode == SelmetraInstrumentModeID.ACTUAL_REPLAY_TRACE_MODE)
						{
							controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.MSGID_START_RECORD_NID.ToString(), true);
							return false;
						}
						if (instrumentMode == SelmetraInstrumentModeID.ACTUAL_LOGGING_MODE)
						{
							controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.MSGID_INSTRUMENT_ALREADY_LOGGING.ToString(), true);
							return false;
						}
						// Count is -1 and First is true for the opening packet; Replay is true
						// here, whereas StartDataLogging sends false.
						SelmetraSnapShotInfo data = new SelmetraSnapShotInfo
						{
							Logging = true,
							Replay = true,
							Count = -1,
							Index = 0,
							First = true
						};
						dataCollector.AddDataValue("SnapShotInfo", data);
						SelmetraScreen screen = null;
						// Waveforms and the dispatch happen only when both screen and setup
						// decode, and the setup and info then take the screen's timestamp.
						if (GetScreen(0, out screen))
						{
							dataCollector.AddDataValue("Screen", screen);
							if (GetActiveSetup(out SelmetraSetup setup))
							{
								dataCollector.AddDataValue("Setup", setup);
								setup.TimeStamp = screen.TimeStamp;
								data.TimeStamp = screen.TimeStamp;
								SelmetraWaveform waveform = null;
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_ACTIVE, out waveform, false))
								{
									dataCollector.AddDataValue("WaveformA", waveform);
								}
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_PERSISTENCE, out waveform, false))
								{
									dataCollector.AddDataValue("WaveformAPersistence", waveform);
								}
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_ACTIVE, out waveform, false))
								{
									dataCollector.AddDataValue("WaveformB", waveform);
								}
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_PERSISTENCE, out waveform, false))
								{
									dataCollector.AddDataValue("WaveformBPersistence", waveform);
								}
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_ACTIVE, out waveform, false))
								{
									dataCollector.AddDataValue("WaveformC", waveform);
								}
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_PERSISTENCE, out waveform, false))
								{
									dataCollector.AddDataValue("WaveformCPersistence", waveform);
								}
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_ACTIVE, out waveform, false))
								{
									dataCollector.AddDataValue("WaveformD", waveform);
								}
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_PERSISTENCE, out waveform, false))
								{
									dataCollector.AddDataValue("WaveformDPersistence", waveform);
								}
								dataCollector.DispatchDataPacket();
								// Sends a second packet holding only waveforms, tagged with index
								// and count -1.
								GetActiveLoggingSnapshot(-1, -1);
							}
						}
						flag = true;
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to StartWaveformLogging :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Like StartWaveformLogging, but with Replay false and no mode checks or waveforms: one
		/// packet of screen and setup is dispatched unless cancelled. The read results are ignored.
		/// GetScreen and GetActiveSetup return a fresh undecoded object on failure, and those are
		/// added as they are. They return null only when already cancelled; the TimeStamp access
		/// then throws into the catch, giving false.
		/// </summary>
		public bool StartDataLogging()
		{
			cancelled = false;
			bool flag = false;
			if (log.IsDebugEnabled)
			{
				log.Debug("StartDataLogging");
			}
			lock (this)
			{
				if (CheckConnection())
				{
					try
					{
						SelmetraSnapShotInfo selmetraSnapShotInfo = new SelmetraSnapShotInfo
						{
							Logging = true,
							Replay = false,
							Count = -1,
							Index = 0,
							First = true
						};
						dataCollector.AddDataValue("SnapShotInfo", selmetraSnapShotInfo);
						SelmetraScreen screen = null;
						GetScreen(0, out screen);
						dataCollector.AddDataValue("Screen", screen);
						GetActiveSetup(out SelmetraSetup setup);
						dataCollector.AddDataValue("Setup", setup);
						setup.TimeStamp = screen.TimeStamp;
						selmetraSnapShotInfo.TimeStamp = screen.TimeStamp;
						if (!cancelled)
						{
							dataCollector.DispatchDataPacket();
						}
						flag = true;
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to StartDataLogging :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		public List<string> DownloadRecording(List<string> filesToOpen)
		{
			return new List<string>();
		}

		/// <summary>
		/// Freezes the instrument with Hold, downloads the snapshot that matches its mode, then
		/// resumes it with Run. Replay-screen, replay-trace and logging modes use
		/// DownloadSelectedSnapshot with the live setup. Trend and trend-replay modes use
		/// DownloadTrendPlotSnapshot. Any other mode downloads nothing and returns false, but still
		/// resumes the instrument. Progress runs over six steps and closes at 6 of 6.
		/// </summary>
		public bool DownloadActiveSnapshot()
		{
			cancelled = false;
			bool flag = false;
			if (log.IsDebugEnabled)
			{
				log.Debug("DownloadActiveSnapshot");
			}
			lock (this)
			{
				// If Hold fails, for example with no status reply, nothing is downloaded and Run
				// is never called.
				if (CheckConnection() && Hold())
				{
					log.Debug("Instrument switched to HOLD mode");
					try
					{
						GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, false);
						switch (instrumentMode)
						{
						case SelmetraInstrumentModeID.ACTUAL_REPLAY_SCREEN_MODE:
						case SelmetraInstrumentModeID.ACTUAL_REPLAY_TRACE_MODE:
						case SelmetraInstrumentModeID.ACTUAL_LOGGING_MODE:
						{
							SelmetraSetup setup = null;
							// A null setup tells DownloadSelectedSnapshot to read the live setup
							// itself and add it to the packet.
							flag = DownloadSelectedSnapshot(true, instrumentMode, ref setup, 6, 0);
							UpdateUIProgressBar(6, 6, false);
							break;
						}
						default:
							if (instrumentMode == SelmetraInstrumentModeID.ACTUAL_TRENDPLOT_REPLAY_MODE || instrumentMode == SelmetraInstrumentModeID.ACTUAL_TRENDPLOT_MODE)
							{
								SelmetraSetup setup2 = null;
								flag = DownloadTrendPlotSnapshot(ref setup2);
								UpdateUIProgressBar(6, 6, false);
							}
							break;
						}
						log.Debug("Run Instrument again");
						// Run resumes only if Hold found the instrument running; an instrument
						// that was already held stays held.
						Run();
						log.Debug("Instrument running");
					}
					catch (Exception ex)
					{
						// After an exception the instrument is not resumed. Cancel sets the shared
						// flag, so later helper calls return early until the next public operation
						// resets it.
						log.Warning("Unable to DownloadActiveSnapshot :: an exception was caught", ex);
						UpdateUIProgressBar(6, 6, false);
						Cancel();
						flag = false;
					}
				}
			}
			log.Debug("DownloadActiveSnapshot success = " + flag);
			return flag;
		}

		/// <summary>
		/// Works only in replay-screen mode; in any other mode the user is asked to start replay
		/// and false is returned. The instrument is held for the download and resumed afterwards.
		/// The progress bar is cleared whenever the result is false.
		/// </summary>
		public bool DownloadReplaySnapshot()
		{
			cancelled = false;
			bool flag = false;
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
						GetInstrumentMode(out SelmetraInstrumentModeID value, false);
						if (value == SelmetraInstrumentModeID.ACTUAL_REPLAY_SCREEN_MODE)
						{
							if (Hold())
							{
								// The discard drops the snapshot info; the packets themselves are
								// dispatched inside the private overload.
								flag = DownloadReplaySnapshot(out SelmetraSnapShotInfo _);
								Run();
							}
						}
						else
						{
							controlCenter.MessageControl.ReportMessage("DeviceManagementSubsystem", MessageID.MSGID_START_REPLAY_ID.ToString(), true);
							flag = false;
						}
					}
					catch (Exception ex)
					{
						log.Warning("Unable to DownloadReplaySnapshot :: an exception was caught", ex);
						flag = false;
					}
				}
			}
			if (!flag)
			{
				UpdateUIProgressBar(0, 0, false);
			}
			return flag;
		}

		/// <summary>
		/// Downloads a stored setup's snapshot by recalling that setup onto the instrument and
		/// reading it like a live snapshot, then programs back the setup that was active before.
		/// Numbers above the user-setup count are moved into another range. With 10 user setups,
		/// request 12 becomes 12 - 10 + 1000 = 1002.
		/// </summary>
		public bool DownloadStoredSnapshot(int snapshotNumber)
		{
			cancelled = false;
			bool result = false;
			if (log.IsDebugEnabled)
			{
				log.Debug("DownloadStoredSnapshot. Setup number " + snapshotNumber);
			}
			lock (this)
			{
				if (CheckConnection())
				{
					try
					{
						if (GetInstrumentProperty(SelmetraPropertyID.STORAGE_REMEMBER_USER, out int value))
						{
							if (snapshotNumber > value)
							{
								snapshotNumber = snapshotNumber - value + 1000;
							}
							// The current active setup is read here and programmed back at the
							// end. If the recall fails, the SmartException skips that restore.
							GetActiveSetup(out SelmetraSetup setup);
							Thread.Sleep(100);
							if (RecallSetup(snapshotNumber))
							{
								GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, false);
								// Setup object carrying the stored number.
								// DownloadSelectedSnapshot fills it with the recalled value block,
								// and because activeSnapshot is false the screen and packet take
								// the setup's timestamp.
								SelmetraSetup setup2 = new SelmetraSetup(snapshotNumber, instrumentType);
								switch (instrumentMode)
								{
								case SelmetraInstrumentModeID.ACTUAL_REPLAY_SCREEN_MODE:
								case SelmetraInstrumentModeID.ACTUAL_REPLAY_TRACE_MODE:
								case SelmetraInstrumentModeID.ACTUAL_LOGGING_MODE:
									result = DownloadSelectedSnapshot(false, instrumentMode, ref setup2, 6, 0);
									UpdateUIProgressBar(6, 6, false);
									break;
								default:
									if (instrumentMode == SelmetraInstrumentModeID.ACTUAL_TRENDPLOT_REPLAY_MODE || instrumentMode == SelmetraInstrumentModeID.ACTUAL_TRENDPLOT_MODE)
									{
										result = DownloadTrendPlotSnapshot(ref setup2);
										UpdateUIProgressBar(6, 6, false);
									}
									break;
								}
							}
							else if (!cancelled)
							{
								throw new SmartException($"DownloadStoredSnapshot {snapshotNumber} failed :: unable to recall the requested replay", this);
							}
							// Restores the previous setup even when the mode matched no download
							// branch. ProgramActiveSetup throws if that write fails, so the call
							// then returns false even after a successful download.
							ProgramActiveSetup(setup);
						}
						else if (!cancelled)
						{
							throw new SmartException("DownloadStoredSnapshot failed :: unable to get instrument property", this);
						}
						return result;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to DownloadStoredSnapshot :: an exception was caught", ex);
						return false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sends one waveform packet for the given logging index and count through
		/// GetActiveLoggingSnapshot; it returns false only when an exception is caught.
		/// </summary>
		public bool DownloadWaveformLoggingSnapshot(int index, int count)
		{
			cancelled = false;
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
						GetActiveLoggingSnapshot(index, count);
					}
					catch (Exception ex)
					{
						log.Warning("Unable to DownloadWaveformLoggingSnapshot :: an exception was caught", ex);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reads several numeric readings in one exchange. The reading ids go out as
		/// comma-separated integers with command 1022, and the reply is parsed as comma-separated
		/// numbers in the same order. Example: ids with values 3 and 7 send "3,7", and a reply
		/// "1.5,2" gives {1.5, 2}. The result is true only if every field parses.
		/// </summary>
		public bool DownloadValues(SelmetraReadingID[] readingId, out double[] readingValue)
		{
			// A null or empty id array is rejected by assertion before any device traffic.
			Assert.NotNull(readingId, null);
			Assert.IsPositive(readingId.Length, null);
			cancelled = false;
			bool flag = false;
			readingValue = null;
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
						// Sized by the request. A reply with fewer fields leaves the trailing
						// values at 0.0 and still returns true. A reply with more fields indexes
						// past the end, which is caught as false.
						readingValue = new double[readingId.Length];
						int[] array = Array.ConvertAll(readingId, (SelmetraReadingID value) => (int)value);
						string text = string.Join(",", array);
						byte[] bytes = Encoding.UTF8.GetBytes(text);
						if (HandleCommand(new CommandFrame(1022L, bytes)) == TAcknowledgeType.RESULT_OK)
						{
							if (responseData != null)
							{
								string[] array2 = Encoding.UTF8.GetString(responseData).Split(',');
								flag = true;
								for (int i = 0; i < array2.Length; i++)
								{
									// Parsing uses CustomFormatProvider.NumberFormat with
									// NumberStyles.Any instead of the thread culture. The &= keeps
									// flag false after the first field that fails.
									flag &= double.TryParse(array2[i], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[i]);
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
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to DownloadValues :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Reads screen 0 through GetScreen and returns it decoded. A failed read returns false
		/// together with an undecoded screen object, not null.
		/// </summary>
		public bool DownloadActiveScreen(out SelmetraScreen screen)
		{
			cancelled = false;
			bool result = false;
			screen = null;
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
						return GetScreen(0, out screen);
					}
					catch (Exception ex)
					{
						log.Warning("Unable to DownloadActiveScreen :: an exception was caught", ex);
						return false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Writes a waveform into one of the four reference trace slots; traces over 300 samples
		/// need the user to confirm an overwrite prompt first. The waveform is converted to its
		/// reference byte form and the device is prepared for that trace id with command 1020. Then
		/// a single command 201 frame is sent: five fixed header bytes, the first 606 converted
		/// bytes, and a trailing one-byte sum of those 606 bytes.
		/// </summary>
		public bool UploadReferenceWaveform(SelmetraWaveformID waveformId, SelmetraWaveform waveform)
		{
			cancelled = false;
			bool flag = false;
			if (log.IsDebugEnabled)
			{
				log.Debug($"UploadReferenceWaveform({waveformId})");
			}
			lock (this)
			{
				if (CheckConnection())
				{
					try
					{
						if (waveformId == SelmetraWaveformID.TRACE_A_REFERENCE || waveformId == SelmetraWaveformID.TRACE_B_REFERENCE || waveformId == SelmetraWaveformID.TRACE_C_REFERENCE || waveformId == SelmetraWaveformID.TRACE_D_REFERENCE)
						{
							// && short-circuits, so the dialog appears only for long traces. Only
							// a Cancel answer aborts; any other answer continues.
							if (waveform.TraceData.NumberOfSamples > 300 && controlCenter.MessageControl.HandleMessage("DeviceManagementSubsystem", MessageID.MSGID_OVERWRITE_REFERENCE_TRACE.ToString(), MessageButtons.OKCancel, MessageIcon.Question, true) == MessageResult.CANCEL)
							{
								return false;
							}
							byte[] array = null;
							if (waveform.ConvertToReferenceWaveform(ref array))
							{
								IDeque<byte> deque = new Deque<byte>();
								byte b = 0;
								byte b2 = 0;
								// Exactly this many bytes are copied. A converted array shorter
								// than 606 throws IndexOutOfRangeException, which the catch
								// reports as false.
								ushort num = 606;
								if (PrepareDeviceForReferenceTrace(waveformId))
								{
									responseData = null;
									// The five fixed bytes come before the data and the sum byte,
									// so the frame totals 5 + 606 + 1 = 612 bytes.
									deque.PushBack(35);
									deque.PushBack(48);
									deque.PushBack(129);
									deque.PushBack(2);
									deque.PushBack(94);
									for (int i = 0; i < num; i++)
									{
										b2 = array[i];
										deque.PushBack(b2);
										// Byte addition wraps at 256: data bytes 200 and 100 leave
										// b at 300 - 256 = 44.
										b = (byte)(b + b2);
									}
									deque.PushBack(b);
									TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(201L, deque.PopArray()));
									flag = (tAcknowledgeType == TAcknowledgeType.RESULT_OK);
									if (flag)
									{
										if (log.IsDebugEnabled)
										{
											log.Debug($"UploadReferenceWaveform {waveformId} succeeded");
										}
									}
									else if (!cancelled)
									{
										throw new SmartException($"UploadReferenceWaveform {waveformId} failed :: Invalid command response {tAcknowledgeType}", this);
									}
								}
								else if (!cancelled)
								{
									throw new SmartException($"UploadReferenceWaveform {waveformId} failed :: unable to prepare device", this);
								}
							}
							else if (!cancelled)
							{
								throw new SmartException($"UploadReferenceWaveform {waveformId} failed :: invalid wavefrom", this);
							}
						}
						else if (!cancelled)
						{
							throw new SmartException($"UploadReferenceWaveform {waveformId} failed :: not a reference trace", this);
						}
						return flag;
					}
					catch (Exception ex)
					{
						log.Warning("Unable to UploadReferenceWaveform :: an exception was caught", ex);
						return false;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Setup 0 is the active setup and is programmed directly. Any other number is stored
		/// without changing what the instrument is running. The active setup is read, the new setup
		/// is programmed and saved to the slot, and the old one is programmed back, shown as four
		/// progress steps. The result is true only if all three writes succeed.
		/// </summary>
		public bool UploadSetup(int setupNumber, SelmetraSetup setup)
		{
			cancelled = false;
			bool flag = false;
			if (log.IsDebugEnabled)
			{
				log.Debug($"UploadSetup {setupNumber}");
			}
			lock (this)
			{
				if (CheckConnection())
				{
					try
					{
						if (setupNumber != 0)
						{
							SelmetraSetup setup2 = null;
							UpdateUIProgressBar(4, 0, true);
							GetActiveSetup(out setup2);
							UpdateUIProgressBar(4, 1, true);
							flag = ProgramActiveSetup(setup);
							UpdateUIProgressBar(4, 2, true);
							flag &= SaveActiveSetup(setupNumber);
							UpdateUIProgressBar(4, 3, true);
							flag &= ProgramActiveSetup(setup2);
							UpdateUIProgressBar(4, 4, true);
							UpdateUIProgressBar(4, 4, false);
						}
						else
						{
							flag = ProgramActiveSetup(setup);
						}
					}
					catch (Exception ex)
					{
						// Exceptions, including the SmartException from a failed
						// ProgramActiveSetup, are only logged, and the flag collected so far is
						// returned.
						log.Warning("Unable to UploadSetup :: an exception was caught", ex);
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Sends a single key press as its decimal key id with command 1016. Unlike the other
		/// public operations there is no try/catch here, so a failed reply throws SmartException to
		/// the caller unless the call was cancelled.
		/// </summary>
		public bool UploadKeyPress(SelmetraKeyID keyId)
		{
			// Key id 0 is rejected by assertion before the connection is checked.
			Assert.IsTrue((int)keyId != 0, "KeyId invalid");
			cancelled = false;
			bool flag = false;
			if (log.IsDebugEnabled)
			{
				log.Debug($"UploadKeyPress {keyId}");
			}
			lock (this)
			{
				if (CheckConnection())
				{
					string s = $"{(int)keyId}";
					byte[] bytes = Encoding.UTF8.GetBytes(s);
					TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1016L, bytes));
					flag = (tAcknowledgeType == TAcknowledgeType.RESULT_OK);
					if (flag)
					{
						if (log.IsDebugEnabled)
						{
							log.Debug($"UploadKeyPress {keyId} succeeded");
						}
					}
					else if (!cancelled)
					{
						throw new SmartException($"UploadKeyPress {keyId} failed :: Invalid command response {tAcknowledgeType}", this);
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Every command in this class goes through this override. It first clears the protocol's
		/// incoming-byte buffer, so the buffer holds only bytes of this exchange. After a failed
		/// response or protocol error it resets the protocol before the next command. The base
		/// result is returned unchanged.
		/// </summary>
		public override TAcknowledgeType HandleCommand(CommandFrame command)
		{
			Assert.NotNull(command, "Command not specified");
			DebugWarning($"+{protocol.HandledCommandsCounter} Start Handle command ID:{command.ID} ");
			DebugLog("!!!!!RESET AllIncommingBytes and call base.HandleCommand!!");
			protocol.AllIncommingBytes.Clear();
			TAcknowledgeType tAcknowledgeType = base.HandleCommand(command);
			DebugLog("!!!!!base.HandleCommand result = " + tAcknowledgeType);
			if (tAcknowledgeType == TAcknowledgeType.RESULT_RESPONSE_FAILED || tAcknowledgeType == TAcknowledgeType.RESULT_PROTOCOL_FAILED)
			{
				DebugLog($"SelmetraDevice.HandleCommand {command.ID} has result {tAcknowledgeType}. We go reset protocol!");
				protocol.Reset();
			}
			// HandledCommandsCounter++ sits inside the interpolated string, which is built before
			// DebugWarning checks enableFullLog. The counter therefore advances on every command,
			// even with logging off.
			DebugWarning($"-{protocol.HandledCommandsCounter++} End Handle command ID:{command.ID} result = {tAcknowledgeType}. AllIncommingBytes size is {protocol.AllIncommingBytes.Count}");
			return tAcknowledgeType;
		}

		/// <summary>
		/// Response handlers are called with the reply parameters during HandleCommand. OnAck,
		/// OnNack and OnKeyPress leave responseData untouched, so after those replies it keeps
		/// whatever it held before.
		/// </summary>
		public bool OnAck(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnAck");
			}
			return true;
		}

		public bool OnKeyPress(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnKeyPress");
			}
			return true;
		}

		public bool OnQueryActiveReplayFrameCount(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnQueryActiveReplayFrameCount");
			}
			// parameters[0] is cast to byte[]; every payload handler below relies on that element
			// type.
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnSetActiveReplayFrame(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnSetActiveReplayFrame");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnNack(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnNack");
			}
			return true;
		}

		/// <summary>
		/// Logs only when debug logging and enableFullLog are both on, because the message goes
		/// through DebugLog.
		/// </summary>
		public bool OnPing(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				DebugLog("OnPing");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnSwitchOn(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnSwitchOn");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnProgramWaveFormBlock(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnProgramWaveFormBlock");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnProgramWaveFormPrepare(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnProgramWaveFormPrepare");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnProgramSetupPrepare(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnProgramSetupPrepare");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnProgramSetupBlock(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnProgramSetupBlock");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		/// <summary>
		/// Reply to command 200. parameters[1] carries the last-block flag that stops the screen
		/// and report block loops.
		/// </summary>
		public bool OnBlock(params object[] parameters)
		{
			responseData = (byte[])parameters[0];
			lastBlock = (bool)parameters[1];
			if (log.IsDebugEnabled)
			{
				log.Debug("OnBlock - Last=" + lastBlock);
			}
			return true;
		}

		public bool OnHold(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnHold");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnIdentification(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnIdentification");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnInstrumentStatus(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnInstrumentStatus");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnArmTrigger(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnArmTrigger");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnCplVersion(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnCplVersion");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		/// <summary>
		/// Reply to the first screen command, 1023. It sets lastBlock too, so a screen that fits in
		/// one block needs no command 200.
		/// </summary>
		public bool OnQueryPrintData(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnQueryPrintData");
			}
			responseData = (byte[])parameters[0];
			lastBlock = (bool)parameters[1];
			return true;
		}

		public bool OnQuerySetup(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnQuerySetup");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnQueryMeasurement(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnQueryMeasurement");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnQueryInstrument(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnQueryInstrument");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnQueryValue(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnQueryValue");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnQueryWaveform(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnQueryWaveform");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnAllReportsList(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnAllReportsList");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		public bool OnOneReportFilesList(params object[] parameters)
		{
			if (log.IsDebugEnabled)
			{
				log.Debug("OnOneReportFilesList");
			}
			responseData = (byte[])parameters[0];
			return true;
		}

		/// <summary>
		/// Reply to the report file command 1043; unlike most handlers, it logs without checking
		/// IsDebugEnabled.
		/// </summary>
		public bool OnOneReportFileContent(params object[] parameters)
		{
			log.Debug("OnOneReportFileContent");
			responseData = (byte[])parameters[0];
			lastBlock = (bool)parameters[1];
			return true;
		}

		/// <summary>
		/// Registers every command id this class sends, each with its own parameters; the fourth
		/// argument repeats the command id in every entry. Each id here has a same-id response in
		/// AddResponses, so keep both lists in step when adding a command.
		/// </summary>
		protected override void AddCommands()
		{
			base.AddCommand(new CommandInfo(100L, 250, 1, 100L, 2L));
			base.AddCommand(new CommandInfo(1001L, 500, 1, 1001L, 2L));
			base.AddCommand(new CommandInfo(1002L, 500, 1, 1002L, 2L));
			base.AddCommand(new CommandInfo(101L, 500, 0, 101L, 2L));
			base.AddCommand(new CommandInfo(1018L, 1000, 0, 1018L, 2L));
			base.AddCommand(new CommandInfo(202L, 5000, 0, 202L, 2L));
			base.AddCommand(new CommandInfo(1020L, 1000, 0, 1020L, 2L));
			base.AddCommand(new CommandInfo(201L, 2000, 0, 201L, 2L));
			base.AddCommand(new CommandInfo(200L, 5000, 0, 200L, 2L));
			base.AddCommand(new CommandInfo(1010L, 1000, 1, 1010L, 2L));
			base.AddCommand(new CommandInfo(1011L, 3000, 1, 1011L, 2L));
			base.AddCommand(new CommandInfo(1014L, 2000, 1, 1014L, 2L));
			base.AddCommand(new CommandInfo(1026L, 2000, 1, 1026L, 2L));
			base.AddCommand(new CommandInfo(1027L, 1500, 1, 1027L, 2L));
			base.AddCommand(new CommandInfo(1028L, 15000, 1, 1028L, 2L));
			base.AddCommand(new CommandInfo(1023L, 5000, 0, 1023L, 2L));
			base.AddCommand(new CommandInfo(1022L, 2000, 0, 1022L, 2L));
			base.AddCommand(new CommandInfo(1021L, 2000, 0, 1021L, 2L));
			base.AddCommand(new CommandInfo(1024L, 2000, 0, 1024L, 2L));
			base.AddCommand(new CommandInfo(1025L, 2000, 0, 1025L, 2L));
			base.AddCommand(new CommandInfo(1034L, 5000, 0, 1034L, 2L));
			base.AddCommand(new CommandInfo(1036L, 5000, 0, 1036L, 2L));
			base.AddCommand(new CommandInfo(1016L, 2000, 0, 1016L, 2L));
			base.AddCommand(new CommandInfo(1032L, 2000, 0, 1032L, 2L));
			base.AddCommand(new CommandInfo(1033L, 2000, 0, 1033L, 2L));
			base.AddCommand(new CommandInfo(1041L, 1000, 1, 1041L, 2L));
			base.AddCommand(new CommandInfo(1042L, 1000, 1, 1042L, 2L));
			base.AddCommand(new CommandInfo(1043L, 5000, 1, 1043L, 2L));
		}

		/// <summary>
		/// Maps reply ids to handlers. Ids 1 and 2 go to OnAck and OnNack. Several commands share a
		/// handler: 1027 and 1028 (OnQueryWaveform), 1024 and 1025 (OnQuerySetup), 1034 and 1036
		/// (OnAck).
		/// </summary>
		protected override void AddResponses()
		{
			base.AddResponse(new ResponseInfo(1L, OnAck));
			base.AddResponse(new ResponseInfo(1001L, OnArmTrigger));
			base.AddResponse(new ResponseInfo(1002L, OnCplVersion));
			base.AddResponse(new ResponseInfo(2L, OnNack));
			base.AddResponse(new ResponseInfo(100L, OnPing));
			base.AddResponse(new ResponseInfo(101L, OnSwitchOn));
			base.AddResponse(new ResponseInfo(1018L, OnProgramSetupPrepare));
			base.AddResponse(new ResponseInfo(202L, OnProgramSetupBlock));
			base.AddResponse(new ResponseInfo(1020L, OnProgramWaveFormPrepare));
			base.AddResponse(new ResponseInfo(201L, OnProgramWaveFormBlock));
			base.AddResponse(new ResponseInfo(200L, OnBlock));
			base.AddResponse(new ResponseInfo(1010L, OnHold));
			base.AddResponse(new ResponseInfo(1011L, OnIdentification));
			base.AddResponse(new ResponseInfo(1014L, OnInstrumentStatus));
			base.AddResponse(new ResponseInfo(1026L, OnQueryValue));
			base.AddResponse(new ResponseInfo(1027L, OnQueryWaveform));
			base.AddResponse(new ResponseInfo(1028L, OnQueryWaveform));
			base.AddResponse(new ResponseInfo(1023L, OnQueryPrintData));
			base.AddResponse(new ResponseInfo(1022L, OnQueryMeasurement));
			base.AddResponse(new ResponseInfo(1021L, OnQueryInstrument));
			base.AddResponse(new ResponseInfo(1024L, OnQuerySetup));
			base.AddResponse(new ResponseInfo(1025L, OnQuerySetup));
			base.AddResponse(new ResponseInfo(1034L, OnAck));
			base.AddResponse(new ResponseInfo(1036L, OnAck));
			base.AddResponse(new ResponseInfo(1016L, OnKeyPress));
			base.AddResponse(new ResponseInfo(1032L, OnQueryActiveReplayFrameCount));
			base.AddResponse(new ResponseInfo(1033L, OnSetActiveReplayFrame));
			base.AddResponse(new ResponseInfo(1041L, OnAllReportsList));
			base.AddResponse(new ResponseInfo(1042L, OnOneReportFilesList));
			base.AddResponse(new ResponseInfo(1043L, OnOneReportFileContent));
		}

		/// <summary>
		/// Reads one screen image. Command 1023 goes out with the screen number as text, the text
		/// "12" and three fixed bytes; command 200 blocks follow until the last, each appended to
		/// the SelmetraScreen. It decodes only when the last block arrived without cancellation.
		/// Otherwise it returns false but still hands out the partly filled screen object.
		/// </summary>
		private bool GetScreen(int screenNumber, out SelmetraScreen screen)
		{
			screen = null;
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			string s = $"{screenNumber}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			byte[] bytes2 = Encoding.UTF8.GetBytes("12");
			byte[] bytes3 = new byte[3]
			{
				66,
				13,
				48
			};
			screen = new SelmetraScreen();
			if (log.IsDebugEnabled)
			{
				log.Debug($"GetScreen {screenNumber}");
			}
			// Reset before the first request so that a flag left by an earlier transfer cannot end
			// this loop early.
			lastBlock = false;
			TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1023L, bytes, bytes2, bytes3));
			if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
			{
				Assert.IsTrue(screen.AddBlock(responseData), "Failed to get screen :: invalid data block");
				while (!lastBlock && tAcknowledgeType == TAcknowledgeType.RESULT_OK && !cancelled)
				{
					DebugLog($"GetScreen {screenNumber}. Proceeding next block");
					tAcknowledgeType = HandleCommand(new CommandFrame(200L));
					if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
					{
						Assert.IsTrue(screen.AddBlock(responseData), "Failed to get screen :: invalid data block");
					}
				}
				if (lastBlock && !cancelled)
				{
					if (log.IsDebugEnabled)
					{
						DebugLog($"GetScreen {screenNumber}. Last block received.Decoding image block of {screen.BlockLength} bytes");
					}
					DebugLog($"GetScreen {screenNumber}. Start screen.Decode(). Screen.BlockLength = {screen.BlockLength}");
					result = screen.Decode();
					DebugLog($"GetScreen {screenNumber}. Stop screen.Decode() wit result {result}");
				}
			}
			else if (!cancelled)
			{
				// A failure other than a timeout trips the assertion; a timeout just means no
				// screen is available and yields false.
				Assert.IsTrue(tAcknowledgeType == TAcknowledgeType.RESULT_RESPONSE_TIMEOUT, "Failed to get active screen :: unexpected response");
				if (log.IsDebugEnabled)
				{
					log.Debug("Unable to get screen :: screen not available");
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the active setup with command 1024 and a fixed one-byte argument into a new setup
		/// numbered 0, and returns whether its value block decoded. As with GetScreen, a failed
		/// read still hands out the undecoded setup. Only a cancel before the request yields null.
		/// </summary>
		private bool GetActiveSetup(out SelmetraSetup setup)
		{
			DebugLog(base.Identification + " GetActiveSetup ------------------------------");
			setup = null;
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			setup = new SelmetraSetup(0, instrumentType);
			byte[] array = new byte[1]
			{
				48
			};
			responseData = null;
			TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1024L, array));
			if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
			{
				if (responseData != null && !cancelled && setup.SetValueBlock(responseData))
				{
					result = setup.DecodeValueBlock();
				}
			}
			else if (!cancelled)
			{
				Assert.IsTrue(tAcknowledgeType == TAcknowledgeType.RESULT_RESPONSE_TIMEOUT, "Failed to get active setup :: unexpected response");
				if (log.IsDebugEnabled)
				{
					log.Debug("Unable to get active setup :: setup not available");
				}
			}
			return result;
		}

		/// <summary>
		/// Reads a waveform in two exchanges. Command 1027, with the id and one fixed byte, returns
		/// the header. Unless headerOnly is set, command 1028, with the id and a different fixed
		/// byte, returns the sample data. Both payloads go to SelmetraWaveform.AddBlock and are
		/// decoded. The four persistence ids return false before any traffic.
		/// </summary>
		private bool GetActiveWaveform(SelmetraWaveformID waveformId, out SelmetraWaveform waveform, bool headerOnly = false)
		{
			waveform = null;
			switch (waveformId)
			{
			case SelmetraWaveformID.TRACE_A_PERSISTENCE:
			case SelmetraWaveformID.TRACE_B_PERSISTENCE:
			case SelmetraWaveformID.TRACE_C_PERSISTENCE:
			case SelmetraWaveformID.TRACE_D_PERSISTENCE:
				return false;
			}
			DebugLog($"{base.Identification} GetActiveWaveform {waveformId}");
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			int num = (int)waveformId;
			// The id is right-aligned to width 2: id 5 is sent as " 5", id 12 as "12".
			string s = $"{num,2}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			byte[] bytes2 = new byte[1]
			{
				83
			};
			byte[] bytes3 = new byte[1]
			{
				86
			};
			byte[] array = null;
			byte[] array2 = null;
			responseData = null;
			if (log.IsDebugEnabled)
			{
				log.Debug($"GetActiveWaveform({waveformId})");
			}
			DebugLog(base.Identification + " QueryWaveformAdmin ------------------------------");
			TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1027L, bytes, bytes2));
			if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
			{
				// The header payload must be copied out here, because the data command's reply
				// overwrites responseData.
				array = responseData;
				responseData = null;
				if (!cancelled)
				{
					if (!headerOnly)
					{
						DebugLog(base.Identification + " QueryWaveformData ------------------------------");
						tAcknowledgeType = HandleCommand(new CommandFrame(1028L, bytes, bytes3));
						if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
						{
							array2 = responseData;
						}
						else if (!cancelled)
						{
							throw new SmartException("Failed to get active waveform data :: invalid command response", this);
						}
					}
					// With headerOnly set, array2 stays null and AddBlock receives only the
					// header.
					waveform = new SelmetraWaveform(waveformId);
					if (!cancelled && waveform.AddBlock(array, array2))
					{
						result = waveform.Decode();
					}
				}
			}
			else if (!cancelled)
			{
				// As in GetScreen, a timeout is the only accepted failure; it returns false with
				// no waveform.
				Assert.IsTrue(tAcknowledgeType == TAcknowledgeType.RESULT_RESPONSE_TIMEOUT, "Failed to get active waveform :: unexpected response");
				if (log.IsDebugEnabled)
				{
					log.Debug($"Unable to get active waveform header :: waveform not available '{waveformId}'");
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a trend-plot packet. Screen 0 is required. The setup comes from the caller when
		/// given, otherwise it is read from the instrument. For each enabled trend reading 0..3 the
		/// matching trend waveform is added as TrendTraceReading1..4. Progress moves through 6
		/// steps, and the packet is dispatched unless cancelled. Exceptions are logged and return
		/// false.
		/// </summary>
		private bool DownloadTrendPlotSnapshot(ref SelmetraSetup setup)
		{
			if (cancelled)
			{
				return false;
			}
			bool result = true;
			if (log.IsDebugEnabled)
			{
				DebugLog(base.Identification + " DownloadTrendPlotSnapshot ------------------------------");
			}
			lock (this)
			{
				try
				{
					SelmetraSnapShotInfo data = new SelmetraSnapShotInfo();
					dataCollector.AddDataValue("SnapShotInfo", data);
					UpdateUIProgressBar(6, 0, true);
					SelmetraScreen screen = null;
					if (GetScreen(0, out screen))
					{
						dataCollector.AddDataValue("Screen", screen);
						data.TimeStamp = screen.TimeStamp;
						UpdateUIProgressBar(6, 1, true);
						SelmetraSetup selmetraSetup = setup;
						// A non-null setup is used as given and GetActiveSetup is skipped. The
						// numbered object from DownloadStoredSnapshot therefore goes into the
						// packet without a value block read from the instrument.
						if (selmetraSetup != null || GetActiveSetup(out selmetraSetup))
						{
							dataCollector.AddDataValue("Setup", selmetraSetup);
							selmetraSetup.TimeStamp = screen.TimeStamp;
							SelmetraWaveform waveform = null;
							UpdateUIProgressBar(6, 2, true);
							// ReadingEnabled checks the trend setting at this sub-index. Channel A
							// combines the check and the read in one condition while the others
							// nest them, with the same effect.
							if (ReadingEnabled(0) && GetActiveWaveform(SelmetraWaveformID.TRACE_A_TREND, out waveform))
							{
								DebugLog("TrendTraceReading1");
								dataCollector.AddDataValue("TrendTraceReading1", waveform);
							}
							UpdateUIProgressBar(6, 3, true);
							if (ReadingEnabled(1))
							{
								DebugLog("TrendTraceReading2");
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_TREND, out waveform))
								{
									dataCollector.AddDataValue("TrendTraceReading2", waveform);
								}
							}
							UpdateUIProgressBar(6, 4, true);
							if (ReadingEnabled(2))
							{
								DebugLog("TrendTraceReading3");
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_TREND, out waveform))
								{
									dataCollector.AddDataValue("TrendTraceReading3", waveform);
								}
							}
							UpdateUIProgressBar(6, 5, true);
							if (ReadingEnabled(3))
							{
								DebugLog("TrendTraceReading4");
								if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_TREND, out waveform))
								{
									dataCollector.AddDataValue("TrendTraceReading4", waveform);
								}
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
				catch (Exception ex)
				{
					log.Warning("Unable to DownloadTrendPlotSnapshot :: an exception was caught", ex);
					result = false;
				}
			}
			DebugLog("DownloadTrendPlotSnapshot - success = " + result);
			return result;
		}

		/// <summary>
		/// Sends one waveform-only packet for logging, tagged with index and count. The snapshot
		/// timestamp ends up as that of the last waveform that decoded, in A to D order; with no
		/// waveform at all it stays unset.
		/// </summary>
		private void GetActiveLoggingSnapshot(int index, int count)
		{
			if (cancelled)
			{
				return;
			}
			SelmetraSnapShotInfo data = new SelmetraSnapShotInfo
			{
				Logging = true,
				Replay = true,
				Count = count,
				Index = index
			};
			dataCollector.AddDataValue("SnapShotInfo", data);
			SelmetraWaveform waveform = null;
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_ACTIVE, out waveform))
			{
				dataCollector.AddDataValue("WaveformA", waveform);
				data.TimeStamp = waveform.TimeStamp;
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_PERSISTENCE, out waveform))
			{
				dataCollector.AddDataValue("WaveformAPersistence", waveform);
				data.TimeStamp = waveform.TimeStamp;
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_ACTIVE, out waveform))
			{
				dataCollector.AddDataValue("WaveformB", waveform);
				data.TimeStamp = waveform.TimeStamp;
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_PERSISTENCE, out waveform))
			{
				dataCollector.AddDataValue("WaveformBPersistence", waveform);
				data.TimeStamp = waveform.TimeStamp;
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_ACTIVE, out waveform))
			{
				dataCollector.AddDataValue("WaveformC", waveform);
				data.TimeStamp = waveform.TimeStamp;
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_PERSISTENCE, out waveform))
			{
				dataCollector.AddDataValue("WaveformCPersistence", waveform);
				data.TimeStamp = waveform.TimeStamp;
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_ACTIVE, out waveform))
			{
				dataCollector.AddDataValue("WaveformD", waveform);
				data.TimeStamp = waveform.TimeStamp;
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_PERSISTENCE, out waveform))
			{
				dataCollector.AddDataValue("WaveformDPersistence", waveform);
				data.TimeStamp = waveform.TimeStamp;
			}
			if (!cancelled)
			{
				dataCollector.DispatchDataPacket();
			}
		}

		/// <summary>
		/// Sends one replay packet for the current replay frame: screen 0 plus the active and
		/// persistence waveforms of all four channels. Last is true only for index 0, the final
		/// frame that DownloadReplaySnapshot requests.
		/// </summary>
		private void GetActiveReplaySnapshot(int index, int count)
		{
			if (cancelled)
			{
				return;
			}
			SelmetraSnapShotInfo selmetraSnapShotInfo = new SelmetraSnapShotInfo
			{
				Logging = false,
				Replay = true,
				Count = count,
				Index = index,
				Last = (index == 0)
			};
			dataCollector.AddDataValue("SnapShotInfo", selmetraSnapShotInfo);
			SelmetraScreen screen = null;
			if (GetScreen(0, out screen))
			{
				dataCollector.AddDataValue("Screen", screen);
				selmetraSnapShotInfo.TimeStamp = screen.TimeStamp;
			}
			SelmetraWaveform waveform = null;
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_ACTIVE, out waveform))
			{
				dataCollector.AddDataValue("WaveformA", waveform);
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_PERSISTENCE, out waveform))
			{
				dataCollector.AddDataValue("WaveformAPersistence", waveform);
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_ACTIVE, out waveform))
			{
				dataCollector.AddDataValue("WaveformB", waveform);
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_PERSISTENCE, out waveform))
			{
				dataCollector.AddDataValue("WaveformBPersistence", waveform);
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_ACTIVE, out waveform))
			{
				dataCollector.AddDataValue("WaveformC", waveform);
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_PERSISTENCE, out waveform))
			{
				dataCollector.AddDataValue("WaveformCPersistence", waveform);
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_ACTIVE, out waveform))
			{
				dataCollector.AddDataValue("WaveformD", waveform);
			}
			if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_PERSISTENCE, out waveform))
			{
				dataCollector.AddDataValue("WaveformDPersistence", waveform);
			}
			if (!cancelled)
			{
				dataCollector.DispatchDataPacket();
			}
		}

		/// <summary>
		/// Reads only the header of stored setup setupNumber (command 1025) into a new setup
		/// object. Numbers of 0 or below throw a plain Exception before any traffic; GetSetupInfo
		/// starts at 1, so it never trips this.
		/// </summary>
		private bool GetStoredSetupHeader(int setupNumber, out SelmetraSetup setup)
		{
			setup = null;
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			string s = $"{setupNumber}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			responseData = null;
			if (log.IsDebugEnabled)
			{
				log.Debug($"GetStoredSetupHeader({setupNumber})");
			}
			if (setupNumber > 0)
			{
				// responseData was cleared above, so a reply without payload gives false instead
				// of reusing old data.
				if (HandleCommand(new CommandFrame(1025L, bytes)) == TAcknowledgeType.RESULT_OK && responseData != null)
				{
					setup = new SelmetraSetup(setupNumber, instrumentType);
					result = setup.SetHeaderBlock(responseData);
				}
			}
			else
			{
				throw new Exception("A stored setup nust have a number > 0");
			}
			return result;
		}

		/// <summary>
		/// Recalls a stored setup onto the instrument with command 1034 and returns true only for
		/// RESULT_OK. Callers pass the number already mapped, as DownloadStoredSnapshot does.
		/// </summary>
		private bool RecallSetup(int setupNumber)
		{
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			string s = $"{setupNumber}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			log.Debug($"RecallSetup({setupNumber} START!!)");
			TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1034L, bytes));
			log.Debug("RecallSetup(" + setupNumber + " END!! with result " + tAcknowledgeType);
			if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Collects one full snapshot packet and dispatches it. It holds the screen, the setup and,
		/// for every enabled channel, the active (or else trend) waveform plus the persistence and
		/// reference waveforms. With a null setup the active one is read and returned through ref.
		/// With a given setup only its value block is replaced by the active one, so its number is
		/// kept. Progress starts at progressActual and advances seven times; from 0 it reports 0
		/// through 6 of 6.
		/// </summary>
		private bool DownloadSelectedSnapshot(bool activeSnapshot, SelmetraInstrumentModeID modeId, ref SelmetraSetup setup, int progressTotal, int progressActual)
		{
			log.Debug(base.Identification + " DownloadSelectedSnapshot ------------------------------");
			if (cancelled)
			{
				return false;
			}
			bool result = true;
			if (dataCollector != null)
			{
				SelmetraSnapShotInfo data = new SelmetraSnapShotInfo();
				dataCollector.AddDataValue("SnapShotInfo", data);
				// Two updates in a row move the bar from 0 to 1 before the screen read starts.
				UpdateUIProgressBar(progressTotal, progressActual++, true);
				UpdateUIProgressBar(progressTotal, progressActual++, true);
				SelmetraScreen screen = null;
				if (GetScreen(0, out screen))
				{
					dataCollector.AddDataValue("Screen", screen);
				}
				UpdateUIProgressBar(progressTotal, progressActual++, true);
				if (setup == null)
				{
					if (GetActiveSetup(out setup))
					{
						dataCollector.AddDataValue("Setup", setup);
					}
				}
				else if (GetActiveSetup(out SelmetraSetup setup2))
				{
					setup.SetValueBlock(setup2.ValueBlock);
					setup.DecodeValueBlock();
					dataCollector.AddDataValue("Setup", setup);
				}
				// A live snapshot takes its time from the screen; a stored one stamps the screen
				// with the setup's time instead.
				if (activeSnapshot)
				{
					if (setup != null)
					{
						setup.TimeStamp = screen.TimeStamp;
					}
					data.TimeStamp = screen.TimeStamp;
				}
				else
				{
					screen.TimeStamp = setup.TimeStamp;
					data.TimeStamp = setup.TimeStamp;
				}
				// In logging mode a live snapshot skips all waveforms, so its progress stops at
				// step 2. Stored snapshots always include the waveforms.
				if (modeId != SelmetraInstrumentModeID.ACTUAL_LOGGING_MODE || !activeSnapshot)
				{
					SelmetraWaveform waveform = null;
					if (ChannelEnabled(0))
					{
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_ACTIVE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformA", waveform);
						}
						else if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_TREND, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformA", waveform);
						}
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_PERSISTENCE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformAPersistence", waveform);
						}
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_REFERENCE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformAReference", waveform);
						}
					}
					UpdateUIProgressBar(progressTotal, progressActual++, true);
					if (ChannelEnabled(1))
					{
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_ACTIVE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformB", waveform);
						}
						else if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_TREND, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformB", waveform);
						}
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_PERSISTENCE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformBPersistence", waveform);
						}
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_REFERENCE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformBReference", waveform);
						}
					}
					UpdateUIProgressBar(progressTotal, progressActual++, true);
					if (ChannelEnabled(2))
					{
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_ACTIVE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformC", waveform);
						}
						else if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_TREND, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformC", waveform);
						}
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_PERSISTENCE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformCPersistence", waveform);
						}
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_REFERENCE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformCReference", waveform);
						}
					}
					UpdateUIProgressBar(progressTotal, progressActual++, true);
					if (ChannelEnabled(3))
					{
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_ACTIVE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformD", waveform);
						}
						else if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_TREND, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformD", waveform);
						}
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_PERSISTENCE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformDPersistence", waveform);
						}
						if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_REFERENCE, out waveform, false))
						{
							dataCollector.AddDataValue("WaveformDReference", waveform);
						}
					}
					UpdateUIProgressBar(progressTotal, progressActual++, true);
				}
				if (!cancelled)
				{
					dataCollector.DispatchDataPacket();
				}
			}
			return result;
		}

		/// <summary>
		/// Asks for the replay frame count and current index with command 1032. The reply is
		/// "count,index": "5,2" gives count 5 and index 2. A reply without a comma makes array[1]
		/// throw, which surfaces in the public caller's catch.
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
			char[] separator = new char[1]
			{
				','
			};
			string[] array = null;
			if (log.IsDebugEnabled)
			{
				log.Debug("GetReplaySnapShotCount()");
			}
			responseData = null;
			if (HandleCommand(new CommandFrame(1032L)) == TAcknowledgeType.RESULT_OK && responseData != null)
			{
				array = Encoding.UTF8.GetString(responseData).Split(separator);
				if (array != null)
				{
					result = int.TryParse(array[0], NumberStyles.Any, CustomFormatProvider.NumberFormat, out count);
					result &= int.TryParse(array[1], NumberStyles.Any, CustomFormatProvider.NumberFormat, out index);
				}
			}
			return result;
		}

		/// <summary>
		/// Downloads a whole replay. Frame 0 comes first with its setup, screen and waveforms, with
		/// screen and info stamped with the setup's time. Frames -count+1 through 0 follow via
		/// GetActiveReplaySnapshot. Example: count 3 gives progress total 4, then frame 0, then -2,
		/// -1, 0, reaching 4 of 4. Returns true once the count is known, whatever the later frames
		/// do.
		/// </summary>
		private bool DownloadReplaySnapshot(out SelmetraSnapShotInfo snapShotInfo)
		{
			snapShotInfo = null;
			if (cancelled)
			{
				return false;
			}
			int value = 0;
			int value2 = 0;
			int count = 0;
			int index = 0;
			if (!GetReplaySnapShotCount(out count, out index))
			{
				return false;
			}
			// Index 0 and First true mark the opening packet; GetActiveReplaySnapshot later sends
			// Last for index 0.
			snapShotInfo = new SelmetraSnapShotInfo
			{
				Replay = true,
				Count = count,
				Index = 0,
				First = true
			};
			dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
			value = count + 1;
			UpdateUIProgressBar(value, value2, true);
			if (SetActiveReplaySnapShot(0))
			{
				SelmetraSetup setup = null;
				if (GetActiveSetup(out setup))
				{
					dataCollector.AddDataValue("Setup", setup);
				}
				SelmetraScreen screen = null;
				if (GetScreen(0, out screen))
				{
					dataCollector.AddDataValue("Screen", screen);
				}
				SelmetraWaveform waveform = null;
				if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_ACTIVE, out waveform, false))
				{
					dataCollector.AddDataValue("WaveformA", waveform);
				}
				if (GetActiveWaveform(SelmetraWaveformID.TRACE_A_PERSISTENCE, out waveform, false))
				{
					dataCollector.AddDataValue("WaveformAPersistence", waveform);
				}
				if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_ACTIVE, out waveform, false))
				{
					dataCollector.AddDataValue("WaveformB", waveform);
				}
				if (GetActiveWaveform(SelmetraWaveformID.TRACE_B_PERSISTENCE, out waveform, false))
				{
					dataCollector.AddDataValue("WaveformBPersistence", waveform);
				}
				if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_ACTIVE, out waveform, false))
				{
					dataCollector.AddDataValue("WaveformC", waveform);
				}
				if (GetActiveWaveform(SelmetraWaveformID.TRACE_C_PERSISTENCE, out waveform, false))
				{
					dataCollector.AddDataValue("WaveformCPersistence", waveform);
				}
				if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_ACTIVE, out waveform, false))
				{
					dataCollector.AddDataValue("WaveformD", waveform);
				}
				if (GetActiveWaveform(SelmetraWaveformID.TRACE_D_PERSISTENCE, out waveform, false))
				{
					dataCollector.AddDataValue("WaveformDPersistence", waveform);
				}
				// Setup and screen are null only after a cancel inside this block; the
				// NullReferenceException then reaches the public caller's catch.
				screen.TimeStamp = setup.TimeStamp;
				snapShotInfo.TimeStamp = setup.TimeStamp;
				if (!cancelled)
				{
					dataCollector.DispatchDataPacket();
				}
			}
			value2++;
			UpdateUIProgressBar(value, value2, true);
			// Frames are walked from the oldest, -count+1, up to 0. A frame that cannot be
			// selected is skipped and does not advance the progress.
			for (int i = -count + 1; i <= 0; i++)
			{
				if (SetActiveReplaySnapShot(i))
				{
					GetActiveReplaySnapshot(i, count);
					value2++;
					UpdateUIProgressBar(value, value2, true);
				}
			}
			UpdateUIProgressBar(value, value, false);
			return true;
		}

		/// <summary>
		/// Selects a replay frame by number with command 1033; a negative number is sent as text
		/// with its sign, e.g. "-2".
		/// </summary>
		private bool SetActiveReplaySnapShot(int snapShotNumber)
		{
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			string s = $"{snapShotNumber}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			if (log.IsDebugEnabled)
			{
				log.Debug($"SetActiveReplaySnapShot({snapShotNumber})");
			}
			responseData = null;
			TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1033L, bytes));
			if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Prepares a reference-trace upload with command 1020, sending the trace id right-aligned
		/// to two characters plus one fixed byte.
		/// </summary>
		private bool PrepareDeviceForReferenceTrace(SelmetraWaveformID waveformId)
		{
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			string s = $"{(int)waveformId,2}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			byte[] bytes2 = new byte[1]
			{
				86
			};
			if (log.IsDebugEnabled)
			{
				log.Debug($"PrepareDeviceForReferenceTrace({waveformId})");
			}
			TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1020L, bytes, bytes2));
			if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Prepares setup programming with command 1018 and the argument "0"; ProgramActiveSetup
		/// calls it before every setup write.
		/// </summary>
		private bool PrepareDeviceForProgrammingSetup()
		{
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			string s = $"{0}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			if (log.IsDebugEnabled)
			{
				log.Debug("PrepareDeviceForProgrammingSetup");
			}
			TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(1018L, bytes));
			if (tAcknowledgeType == TAcknowledgeType.RESULT_OK)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Programs a setup as the active one: after preparation, command 202 carries two fixed
		/// bytes followed by the setup's value block. Failures throw SmartException unless
		/// cancelled, so callers must wrap the call in a try. A cancelled call returns false
		/// without touching the setup.
		/// </summary>
		private bool ProgramActiveSetup(SelmetraSetup setup)
		{
			if (cancelled)
			{
				return false;
			}
			bool flag = false;
			IDeque<byte> deque = new Deque<byte>();
			if (PrepareDeviceForProgrammingSetup())
			{
				deque.PushBack(35);
				deque.PushBack(48);
				deque.PushArray(setup.ValueBlock);
				TAcknowledgeType tAcknowledgeType = HandleCommand(new CommandFrame(202L, deque.PopArray()));
				flag = (tAcknowledgeType == TAcknowledgeType.RESULT_OK);
				if (flag)
				{
					if (log.IsDebugEnabled)
					{
						log.Debug($"ProgramActiveSetup {setup.Description} successful");
					}
				}
				else if (!cancelled)
				{
					throw new SmartException($"ProgramActiveSetup failed :: Invalid command response {tAcknowledgeType}", this);
				}
			}
			else if (!cancelled)
			{
				throw new SmartException("ProgramActiveSetup failed :: unable to prepare device", this);
			}
			return flag;
		}

		/// <summary>
		/// Stores the active setup into slot setupNumber with command 1036; true only for
		/// RESULT_OK.
		/// </summary>
		private bool SaveActiveSetup(int setupNumber)
		{
			if (cancelled)
			{
				return false;
			}
			string text = $"{setupNumber}";
			byte[] arg = Encoding.UTF8.GetBytes(text);
			if (log.IsDebugEnabled)
			{
				log.Debug($"SaveActiveSetup {setupNumber}");
			}
			return HandleCommand(new CommandFrame(1036L, arg)) == TAcknowledgeType.RESULT_OK;
		}

		/// <summary>
		/// Reads one integer setting with command 1026, sending the setting and sub-setting ids as
		/// text. Every occurrence of the text ANS: wrapped in double quotes is removed before
		/// parsing, so such a marker followed by 1 parses to 1. A reply without payload, or with
		/// non-numeric text, returns false with value 0.
		/// </summary>
		private bool GetSettingValue(SelmetraSettingID settingId, int subSettingId, out int value)
		{
			value = 0;
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			string s = $"{(int)settingId}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			string s2 = $"{subSettingId}";
			byte[] array = Encoding.UTF8.GetBytes(s2);
			if (HandleCommand(new CommandFrame(1026L, bytes, array)) == TAcknowledgeType.RESULT_OK)
			{
				if (responseData != null)
				{
					result = int.TryParse(Encoding.UTF8.GetString(responseData).Replace("\"ANS:\"", string.Empty), NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// A channel counts as enabled when its trace setting sub-index holds a value above zero. A
		/// failed read or a cancel counts as disabled.
		/// </summary>
		private bool ChannelEnabled(int channelId)
		{
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			int value = 0;
			if (GetSettingValue(SelmetraSettingID.SETTING_TRACE, channelId, out value))
			{
				result = (value > 0);
			}
			return result;
		}

		/// <summary>
		/// Same rule for the trend setting, with readings 0..3 used as the sub-index.
		/// </summary>
		private bool ReadingEnabled(int readingId)
		{
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			int value = 0;
			if (GetSettingValue(SelmetraSettingID.SETTING_TREND, readingId, out value))
			{
				result = (value > 0);
			}
			return result;
		}

		/// <summary>
		/// Reads one integer instrument property with command 1021, sending the property id as
		/// text; the whole payload must parse as an integer.
		/// </summary>
		private bool GetInstrumentProperty(SelmetraPropertyID propertyId, out int value)
		{
			value = 0;
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			string s = $"{(int)propertyId}";
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			if (HandleCommand(new CommandFrame(1021L, bytes)) == TAcknowledgeType.RESULT_OK)
			{
				if (responseData != null)
				{
					result = int.TryParse(Encoding.UTF8.GetString(responseData), NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Raises EV_DISPLAY_PROGRESS with total, current and visibility. Once cancelled is set,
		/// show is forced false, so every later call hides the bar.
		/// </summary>
		private void UpdateUIProgressBar(int progressTotal, int progressActual, bool show)
		{
			if (cancelled)
			{
				show = false;
			}
			ParameterEventArgs e = new ParameterEventArgs(new Progress(progressTotal, progressActual, show, true));
			controlCenter.EventControl.TriggerEvent(EventID.EV_DISPLAY_PROGRESS.ToString(), "DeviceManagementSubsystem", e);
		}

		/// <summary>
		/// Pings via Detect and, when that fails, offers the user Retry or Cancel once. A retry
		/// that fails again ends without a second prompt and shows the disconnected message.
		/// Choosing Cancel at the first prompt skips that message. Either way
		/// EV_DEVICE_DISCONNECTED is raised and false returned. A cancel flagged during the loop
		/// returns true, leaving the caller's helpers to stop on the flag.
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
				int num = 0;
				MessageResult messageResult;
				do
				{
					if (Detect() || cancelled)
					{
						return result;
					}
					num++;
					// Trace: the first failure sets num=1 and shows the RetryCancel dialog. After
					// Retry, a second failure sets num=2, which yields ABORT without a dialog and
					// leaves the loop.
					messageResult = ((num <= 1) ? controlCenter.MessageControl.HandleMessage("DeviceManagementSubsystem", MessageID.MSGID_INSTRUMENT_NOT_CONNECTED.ToString(), MessageButtons.RetryCancel, MessageIcon.Information, true) : MessageResult.ABORT);
				}
				while (messageResult == MessageResult.RETRY);
				if (num > 1)
				{
					controlCenter.MessageControl.HandleMessage("DeviceManagementSubsystem", MessageID.MSGID_INSTRUMENT_DISCONNECTED.ToString(), MessageButtons.OK, MessageIcon.Information, true);
				}
				controlCenter.EventControl.TriggerEvent(EventID.EV_DEVICE_DISCONNECTED.ToString(), "DeviceManagementSubsystem", null);
				return false;
			}
			catch (Exception ex)
			{
				log.Warning("Check connection failed", ex);
				return false;
			}
		}

		/// <summary>
		/// Reads the instrument status with command 1014; bit 8 of the decimal reply says whether
		/// it is already held. Example: 256 gives (256 &gt;&gt; 8) &amp; 1 = 1, so it counts as
		/// held. 255 gives 0, so command 1010 is sent to hold it. A missing reply gives false, and
		/// int.Parse throws on non-numeric text.
		/// </summary>
		private bool Hold()
		{
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			if (HandleCommand(new CommandFrame(1014L)) == TAcknowledgeType.RESULT_OK && responseData != null)
			{
				int num = int.Parse(Encoding.UTF8.GetString(responseData));
				num = ((num >> 8) & 1);
				instrumentHeld = (num == 1);
				if (!instrumentHeld && HandleCommand(new CommandFrame(1010L)) == TAcknowledgeType.RESULT_OK)
				{
					result = true;
				}
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Resumes with command 1001 only if Hold found the instrument running. Otherwise it
		/// returns false and leaves the instrument held.
		/// </summary>
		private bool Run()
		{
			if (cancelled)
			{
				return false;
			}
			bool result = false;
			if (!instrumentHeld && HandleCommand(new CommandFrame(1001L)) == TAcknowledgeType.RESULT_OK)
			{
				result = true;
			}
			return result;
		}
	}
}
