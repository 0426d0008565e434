/*
 * Drives one T190 instrument over the T190Protocol link. Public methods build CommandFrame
 * requests and send them through HandleCommand. They then read the reply payload, which the
 * handlers registered in AddResponses leave in the shared responseData field; replies sent in
 * blocks also set lastBlock. Downloaded screens, setups and waveforms are added to the
 * IDataCollector under string keys and sent together by DispatchDataPacket. Public operations take
 * lock(this) and helpers take it again; C# locks are reentrant for the owning thread, so this
 * nesting does not block. A volatile canceled flag, set by Cancel and cleared when most public
 * calls start, makes HandleCommand throw OperationCanceledException.
 */
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks;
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
using Selmetra.TORRAFEN.Common.Cursors;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using static Selmetra.TORRAFEN.Common.Protocol;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;
using GalaSoft.MvvmLight.Ioc;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using SC = Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// Implements ISelmetraDevice on the generic Device base. The command and response tables are
    /// supplied through the AddCommands and AddResponses overrides. Identification must succeed
    /// before the Series 3 command variants are used.
    /// </summary>
    public class T190Device : Device, ISelmetraDevice
    {
        /// <summary>
        /// Logger bound to this class. Many calls are wrapped in IsEnabled checks so the
        /// interpolated message text is only built when Debug output is active.
        /// </summary>
        private readonly ILogger log = Log.ForContext<T190Device>();

        /// <summary>
        /// Snapshot parts are added with AddDataValue under keys such as Screen, Setup or WaveformA
        /// and sent together by DispatchDataPacket. Failure paths call ResetDataValues to drop the
        /// parts of an aborted snapshot.
        /// </summary>
        private readonly IDataCollector<object> dataCollector;

        /// <summary>
        /// Supplies MessageControl for user dialogs and warnings, and EventControl for the progress
        /// and disconnect events raised by UpdateUIProgressBar and CheckConnection.
        /// </summary>
        private readonly IControlCenter controlCenter;

        /// <summary>
        /// Kept alongside the base so that HandleCommand can reset it after a TimeOut or Error
        /// result and read its HandledCommandsCounter for paired log lines.
        /// </summary>
        private readonly T190Protocol protocol;

        /// <summary>
        /// Payload of the most recent response, written by the On... handlers and read by callers
        /// right after HandleCommand returns. Callers set it to null before a command whose reply
        /// may carry no payload. OnAck, OnNack and OnKeyPress leave it as it was, so without that
        /// reset an older array would be read.
        /// </summary>
        private byte[] responseData;

        /// <summary>
        /// Set from the second response parameter by OnBlock, OnQueryPrintData and
        /// OnOneReportFileContent. The block loops in GetScreen and DownloadReportFileContent keep
        /// requesting continuation blocks until it becomes true.
        /// </summary>
        private bool lastBlock;

        /// <summary>
        /// Model string from the last successful identification. It is copied into every
        /// SelmetraSetup built here and also exposed through InstrumentTypeName.
        /// </summary>
        private string instrumentType;

        /// <summary>
        /// Volatile because Cancel writes it without taking the lock while another thread runs a
        /// locked download. Most public methods clear it on entry, so a cancel only affects the
        /// operation in progress and any call made before the next reset.
        /// </summary>
        private volatile bool canceled;

        /// <summary>
        /// Cached identification. It stays null until GetIdentification decodes one, and
        /// IsType190Series3 reads it to choose between command variants.
        /// </summary>
        private SelmetraIdentification id;

        /// <summary>
        /// The three dependencies are asserted non-null before being stored. The base receives the
        /// fixed legacy T190 device ID, the protocol and the control center's message control.
        /// </summary>
        public T190Device(
            IDataCollector<object> dataCollector,
            T190Protocol protocol,
            IControlCenter controlCenter)
            : base(DeviceIdLegacy.T190, protocol, controlCenter.MessageControl)
        {
            Assert.NotNull(dataCollector, "DataCollector not specified");
            Assert.NotNull(protocol, "Protocol not specified");
            Assert.NotNull(controlCenter, "ControlCenter not specified");
            this.dataCollector = dataCollector;
            this.protocol = protocol;
            this.controlCenter = controlCenter;
        }

        /// <summary>
        /// Wraps the instrumentType field. A value set here is replaced by the decoded model on the
        /// next successful GetIdentification.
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

        public ISelmetraDeviceRepeater Repeater { get; set; }

        /// <summary>
        /// Screen grid used by callers to scale traces: 12 horizontal divisions by 8 vertical
        /// divisions.
        /// </summary>
        public int DeviceScreenXDivisions => 12;

        public int DeviceScreenYDivisions => 8;

        public SelmetraDeviceKeyMode KeyMode => SelmetraDeviceKeyMode.Synchronized;

        /// <summary>
        /// True only after identification has decoded a T190 spec whose Series is Series3. While id
        /// is null, the null-conditional yields null, which does not equal true, so the older
        /// command variants are chosen.
        /// </summary>
        private bool IsType190Series3 => id?.IsT190(out T190Spec spec) == true && spec.Series == T190Series.Series3;

        /// <summary>
        /// Probes the link with a single fixed command and reports whether it was acknowledged.
        /// NotAcknowledge, TimeOut and Error all count as disconnected. Any exception is logged as
        /// a warning and reported as false, including the OperationCanceledException that
        /// HandleCommand raises after a cancel. CheckConnection calls this with retry set.
        /// </summary>
        public bool IsConnected(bool retry)
        {
            log.Debug("IsConnected");

            lock (this)
            {
                try
                {
                    TAcknowledgeType rsp;
                    // With retry true the loop can send two requests. retries starts at 1, so the
                    // first test 1 > 0 passes and leaves 0, and the second test fails. Only
                    // NotAcknowledge triggers the repeat; TimeOut or Error ends the loop at once.
                    int retries = retry ? 1 : 0;
                    do
                    {
                        rsp = HandleCommand(new CommandFrame(100));
                    }
                    while (rsp == TAcknowledgeType.NotAcknowledge && retries-- > 0);

                    if (rsp == TAcknowledgeType.Acknowledge)
                    {
                        log.Debug("device connected, ping succeeded");
                        return true;
                    }
                    else
                    {
                        log.Warning($"device disconnected, ping failed with {rsp} response");
                    }
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "device disconnected, ping failed");
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the switch-on command and then blocks for two seconds while still holding the
        /// lock. Other device calls on this object therefore wait out that interval as well.
        /// Exceptions are only logged, so the caller gets no failure signal.
        /// </summary>
        public void SwitchOn()
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("SwitchOn");
            }

            lock (this)
            {
                try
                {
                    SendCommand(new CommandFrame(101), true);
                    Thread.Sleep(2000);
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to switch on :: an exception was caught");
                }
            }
        }

        /// <summary>
        /// Can be called from another thread. It sets the flag, asks the base to abort the command
        /// in flight and hides the progress bar. The running operation then throws at its next
        /// HandleCommand or returns early at its next flag check. The flag stays set until a public
        /// method clears it.
        /// </summary>
        public void Cancel()
        {
            canceled = true;
            CancelCommand();
            UpdateUIProgressBar(0, 0, false);
        }

        /// <summary>
        /// Reads the serial number property as an integer and returns it as decimal text, so 12345
        /// becomes the string 12345. It throws when the property query fails; GetIdentification
        /// catches that so the rest of the identification survives.
        /// </summary>
        private string GetSerialNumber()
        {
            if (!GetInstrumentProperty(SelmetraPropertyID.SerialNumber, out int svalue))
            {
                throw new Exception("GetInstrumentProperty failed");
            }

            return svalue.ToString();
        }

        /// <summary>
        /// Requests the identification block and decodes it with SelmetraIdentificationFactory into
        /// the cached id field, then adds the serial number. It returns false, always with
        /// selmetraId null, on a cancel, a non-ack, a missing payload or a decode failure. A serial
        /// number failure is only logged and identification still succeeds.
        /// </summary>
        public bool GetIdentification(out SelmetraIdentification selmetraId)
        {
            canceled = false;
            selmetraId = null;
            log.Debug("Inside of GetIdentification() fnc, getting device identification (sending 'ID' cmd to: " + Port.Identification + ")");
            lock (this)
            {
                try
                {
                    // Cleared so that an acknowledged reply without payload shows up as null
                    // instead of leaving the array from an earlier command in place.
                    responseData = null;

                    var res = HandleCommand(new CommandFrame(1011));

                    if (res != TAcknowledgeType.Acknowledge)
                    {
                        throw new Exception($"invalid response {res}");
                    }

                    if (responseData == null)
                    {
                        throw new Exception("null response");
                    }

                    // The decoder writes straight into the id field. From this point
                    // IsType190Series3 reflects the new identification, even if a later step
                    // fails.
                    if (!new SelmetraIdentificationFactory().FromType190SerialByteArray(
                        responseData,
                        out id))
                    {
                        throw new Exception("can't decode id");
                    }

                    // The serial number is optional: a failed lookup must not discard an otherwise
                    // valid identification, so its exception is caught and logged here.
                    try
                    {
                        id.SerialNumber = GetSerialNumber();
                    }
                    catch (Exception exception)
                    {
                        log.Error(exception, "GetSerialNumber");
                    }

                    selmetraId = id;
                    // Stored for later SelmetraSetup objects and for InstrumentTypeName.
                    instrumentType = id.Model;

                    log.Debug("Inside of GetIdentification() fnc, Model : " + id.Model + ", SW Version : " + id.SoftwareVersion);

                    return true;
                }
                catch (OperationCanceledException)
                {
                    selmetraId = null;
                    return false;
                }
                catch (Exception ex)
                {
                    selmetraId = null;
                    log.Warning(ex, "GetIdentification");
                    return false;
                }
            }
        }

        /// <summary>
        /// Turns any response other than Acknowledge into an exception, so a chain of commands can
        /// run without checks after each call and fail as a whole in the caller's catch.
        /// </summary>
        private void AssertAck(TAcknowledgeType rsp)
        {
            if (rsp != TAcknowledgeType.Acknowledge)
            {
                throw new Exception($"ack expected but {rsp} received");
            }
        }

        /// <summary>
        /// Two-stage listing. The command without argument returns the report list, and the same
        /// command with a report ID returns that report's files. QrArrayDecoder decodes both
        /// replies into key/value pairs that become QrReport and QrFile objects. Any failure,
        /// including a cancel, is logged and yields an empty array, never null. File contents are
        /// fetched separately by DownloadReportFiles.
        /// </summary>
        public QrReport[] DownloadReportList()
        {
            log.Debug("DownloadReportList");

            canceled = false;
            lock (this)
            {
                try
                {
                    responseData = null;

                    AssertAck(HandleCommand(new CommandFrame(1041)));

                    // responseData is not cleared before this command, so AssertAck is the only
                    // check that the payload belongs to this reply.
                    var reports = QrArrayDecoder.FromBytes(responseData)
                        .GetKeyValuePairs()
                        .Select(e => new QrReport(e.Item1, e.Item2))
                        .ToArray();

                    foreach (var report in reports)
                    {
                        // report.Id is sent as decimal text, so report 7 is requested with the
                        // argument 7.
                        AssertAck(HandleCommand(new CommandFrame(1041, report.Id.ToString())));
                        var files = QrArrayDecoder.FromBytes(responseData)
                            .GetKeyValuePairs()
                            .Select(e => new QrFile(e.Item1, e.Item2))
                            .ToArray();
                        // Files are appended to the report's existing Files collection, so calling
                        // this twice on the same objects is not possible anyway: each call builds
                        // new QrReport instances.
                        report.Files.AddRange(files);
                    }

                    return reports;
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "DownloadReportList");
                    return Array.Empty<QrReport>();
                }
            }
        }

        /// <summary>
        /// Fetches one file in blocks. Series 3 and older instruments use different request
        /// commands with the same argument text; for report 3, file 7 that text is 3,7. The first
        /// reply's payload is appended, then a continuation command is sent until lastBlock is set
        /// or a cancel arrives. All payloads are concatenated in arrival order. It relies on the
        /// caller holding the lock, as DownloadReportFiles does.
        /// </summary>
        private byte[] DownloadReportFileContent(int reportId, int fileId)
        {
            List<byte> response = new List<byte>();

            if (IsType190Series3)
            {
                AssertAck(HandleCommand(new CommandFrame(1045, $"{reportId},{fileId}")));
            }
            else
            {
                AssertAck(HandleCommand(new CommandFrame(1043, $"{reportId},{fileId}")));
            }

            response.AddRange(responseData);

            while (!lastBlock && !canceled)
            {
                AssertAck(HandleCommand(new CommandFrame(200)));
                response.AddRange(responseData);
            }

            return response.ToArray();
        }

        /// <summary>
        /// Downloads each listed file into file.Content, in list order. PNG files are decoded as
        /// report pictures and their TimeStamp becomes the report's, so with several PNGs the last
        /// one wins. It returns false on a cancel, which is checked before each file, on a PNG
        /// decode failure, or on any other error. The finally block hides the progress bar on every
        /// path.
        /// </summary>
        public bool DownloadReportFiles(QrReport report)
        {
            canceled = false;
            log.Debug("DownloadReportFiles");
            lock (this)
            {
                try
                {
                    for (int i = 0; i < report.Files.Count; i++)
                    {
                        if (canceled)
                        {
                            return false;
                        }

                        // Progress counts files finished before this one. With 4 files it reports
                        // 0, 1, 2 and 3 of 4 as each download starts, and the finally block then
                        // hides the bar.
                        UpdateUIProgressBar(report.Files.Count, i, true);

                        var file = report.Files[i];
                        log.Debug($"downloading {file.Name} (reportId={report.Id}, fileId={file.Id})");

                        file.Content = DownloadReportFileContent(report.Id, file.Id);

                        if (file.IsPng)
                        {
                            var screen = new SelmetraScreen(file.Content);
                            if (!screen.DecodePNGFromReport(out var reportPdf))
                            {
                                throw new Exception("decoding png failed");
                            }

                            report.TimeStamp = screen.TimeStamp;
                        }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to DownloadYorktownReports :: an exception was caught");
                    return false;
                }
                finally
                {
                    UpdateUIProgressBar(0, 0, false);
                }
            }
        }

        /// <summary>
        /// Returns the empty string; this device reports no download interface.
        /// </summary>
        public string GetDownloadInterface()
        {
            return string.Empty;
        }

        /// <summary>
        /// With external true, the default for outside callers, it clears the cancel flag and first
        /// runs CheckConnection, which may show a retry dialog. Internal callers already hold the
        /// lock and pass false to skip both. The mode is the integer property cast to
        /// SelmetraInstrumentModeID. On failure it stays Undefined and false is returned. There is
        /// no try/catch, so a cancel thrown by HandleCommand reaches the caller.
        /// </summary>
        public bool GetInstrumentMode(
            out SelmetraInstrumentModeID instrumentMode,
            bool external = true)
        {
            if (external)
            {
                canceled = false;
            }

            bool result = false;
            instrumentMode = SelmetraInstrumentModeID.Undefined;

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("GetInstrumentMode");
            }

            lock (this)
            {
                if (external)
                {
                    if (!CheckConnection())
                    {
                        return false;
                    }
                }

                // Reset so that the null test below tells whether this query produced a payload.
                responseData = null;

                if (GetInstrumentProperty(SelmetraPropertyID.InstrumentMode, out int value))
                {
                    // GetInstrumentProperty has already parsed the payload into value; this test
                    // only confirms the reply carried one before the cast is trusted.
                    if (responseData != null)
                    {
                        instrumentMode = (SelmetraInstrumentModeID)value;
                        if (log.IsEnabled(LogEventLevel.Debug))
                        {
                            log.Debug($"Selmetra Instrument Mode : {instrumentMode}");
                        }

                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the same command number as DownloadValues, but without reading IDs, and decodes
        /// the whole reply into a SelmetraMeasurementInfo with StandaloneChannels set. The info
        /// object is created before the request, so it is non-null even when false is returned.
        /// Errors, including a cancel raised by HandleCommand, are logged as warnings and give
        /// false.
        /// </summary>
        public bool GetMeasurementInfo(out SelmetraMeasurementInfo info)
        {
            canceled = false;

            bool result = false;
            info = null;

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("GetMeasurementInfo");
            }

            lock (this)
            {
                try
                {
                    info = new SelmetraMeasurementInfo { StandaloneChannels = true };

                    var response = HandleCommand(new CommandFrame(1022));
                    if (response == TAcknowledgeType.Acknowledge)
                    {
                        if (responseData != null)
                        {
                            // SetValueBlock stores the raw reply and Decode fills the fields. Only
                            // Decode's result becomes the return value; a rejected block raises
                            // SmartException unless a cancel explains it.
                            if (info.SetValueBlock(responseData))
                            {
                                result = info.Decode();
                            }
                            else if (!canceled)
                            {
                                throw new SmartException(
                                    "DownloadMeasurementInfo failed :: unable to set value block",
                                    this);
                            }
                        }
                        else if (!canceled)
                        {
                            throw new SmartException(
                                    "DownloadMeasurementInfo failed :: no response received",
                                    this);
                        }
                    }
                    else if (!canceled)
                    {
                        throw new SmartException(
                            $"DownloadMeasurementInfo failed :: invalid command response {response}",
                            this);
                    }
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to DownloadMeasurementInfo :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the normal setup store count to the record store count and reads the header of each
        /// slot, numbered from 1. For example, 10 normal and 5 record stores give a total of 15 and
        /// queries for slots 1 to 15. Slots whose header cannot be read are skipped but still
        /// advance the progress bar. If either count query fails, a SmartException is logged and
        /// false is returned.
        /// </summary>
        public bool GetSetupInfo(out SelmetraSetupStoreInfo info)
        {
            canceled = false;
            bool result = false;
            info = null;
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("GetSetupInfo");
            }

            lock (this)
            {
                try
                {
                    info = new SelmetraSetupStoreInfo { CanOpenAllStored = true };
                    if (GetInstrumentProperty(SelmetraPropertyID.SetupStoresNormal, out int StoredSetupSlotCount))
                    {
                        if (GetInstrumentProperty(SelmetraPropertyID.SetupStoresRecord, out int PreConfiguredSetupCount))
                        {
                            int total = StoredSetupSlotCount + PreConfiguredSetupCount;
                            info.SetupsTotal = total;
                            UpdateUIProgressBar(total, 0, true);

                            // Numbering starts at 1 because GetStoredSetupHeader throws for setup
                            // numbers below 1.
                            for (int index = 1; index <= total; index++)
                            {
                                if (canceled)
                                {
                                    break;
                                }

                                if (GetStoredSetupHeader(index, out SelmetraSetup setup))
                                {
                                    info.AddSetup(index, setup);
                                }
                                UpdateUIProgressBar(total, index, true);
                            }

                            // The final update shows total of total and hides the bar in one call.
                            UpdateUIProgressBar(total, total, false);
                            result = true;
                        }
                        else if (!canceled)
                        {
                            throw new SmartException(
                                "GetSetupInfo failed :: unable to get instrument property",
                                this);
                        }
                    }
                    else if (!canceled)
                    {
                        throw new SmartException(
                            "GetSetupInfo failed :: unable to get instrument property",
                            this);
                    }
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to GetSetupInfo :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// For each enabled input A to D it requests waveform headers only. It keeps the TraceInfo
        /// of the first trace GetActiveWaveform reports, trying the scope trace, then the
        /// persistence trace, then the reference trace. A channel that is disabled or has no trace
        /// leaves its property null. The return value only shows whether an exception occurred.
        /// </summary>
        public bool GetChannelInfo(out SelmetraChannelInfo info)
        {
            canceled = false;

            bool result = false;
            info = null;

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("GetChannelInfo");
            }

            lock (this)
            {
                try
                {
                    info = new SelmetraChannelInfo();
                    int progressTotal = 4;
                    int progressCount = 0;
                    UpdateUIProgressBar(progressTotal, progressCount, true);

                    // ChannelEnabled sends one setting query per input, so this method costs four
                    // setting queries plus up to three header queries per enabled channel.
                    if (ChannelEnabled(SourceChannelID.InputA))
                    {
                        if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out SelmetraWaveform trace, true))
                        {
                            info.ChannelA = trace.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out SelmetraWaveform persistenceTrace, true))
                        {
                            info.ChannelA = persistenceTrace.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.ReferenceTraceA, out SelmetraWaveform referenceTrace, true))
                        {
                            info.ChannelA = referenceTrace.TraceInfo;
                        }
                    }
                    // progressCount++ reports the value before the increment. The four updates
                    // after the channels therefore show 0, 1, 2 and 3 of 4, and the final hiding
                    // call shows 4 of 4.
                    UpdateUIProgressBar(progressTotal, progressCount++, true);

                    if (ChannelEnabled(SourceChannelID.InputB))
                    {
                        if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out SelmetraWaveform trace, true))
                        {
                            info.ChannelB = trace.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out SelmetraWaveform persistenceTrace, true))
                        {
                            info.ChannelB = persistenceTrace.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.ReferenceTraceB, out SelmetraWaveform referenceTrace, true))
                        {
                            info.ChannelB = referenceTrace.TraceInfo;
                        }
                    }
                    UpdateUIProgressBar(progressTotal, progressCount++, true);

                    if (ChannelEnabled(SourceChannelID.InputC))
                    {
                        if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out SelmetraWaveform trace, true))
                        {
                            info.ChannelC = trace.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out SelmetraWaveform persistenceTrace, true))
                        {
                            info.ChannelC = persistenceTrace.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.ReferenceTraceC, out SelmetraWaveform referenceTrace, true))
                        {
                            info.ChannelC = referenceTrace.TraceInfo;
                        }
                    }

                    UpdateUIProgressBar(progressTotal, progressCount++, true);
                    if (ChannelEnabled(SourceChannelID.InputD))
                    {
                        if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out SelmetraWaveform trace, true))
                        {
                            info.ChannelD = trace.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out SelmetraWaveform persistenceTrace, true))
                        {
                            info.ChannelD = persistenceTrace.TraceInfo;
                        }
                        else if (GetActiveWaveform(SelmetraWaveformID.ReferenceTraceD, out SelmetraWaveform referenceTrace, true))
                        {
                            info.ChannelD = referenceTrace.TraceInfo;
                        }
                    }
                    UpdateUIProgressBar(progressTotal, progressCount++, true);
                    UpdateUIProgressBar(progressTotal, progressCount, false);

                    result = true;
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to GetChannelInfo :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Rejected in trend plot modes, scope record mode and meter mode, with a message to the
        /// user. Otherwise it builds an opening logging snapshot and collects the screen, the
        /// active setup and the A to D scope and persistence traces. It dispatches that packet and
        /// then builds a second, waveform-only packet. If the screen or the setup is unavailable,
        /// nothing is dispatched. The return value only shows whether an exception occurred.
        /// </summary>
        public bool StartWaveformLogging()
        {
            canceled = false;

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("StartWaveformLogging");
            }

            bool result;
            lock (this)
            {
                try
                {
                    // Called with external false because the lock is already held and the cancel
                    // flag was just cleared. The boolean result is not checked, so on failure the
                    // mode stays Undefined.
                    GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, false);

                    if ((instrumentMode == SelmetraInstrumentModeID.TrendPlotScopeMode)
                        || (instrumentMode == SelmetraInstrumentModeID.TrendPlotMeterMode)
                        || (instrumentMode == SelmetraInstrumentModeID.ScopeRecordMode))
                    {
                        // The two rejections differ only in the message ID shown to the user; both
                        // return false before anything is added to the collector.
                        controlCenter.MessageControl.ReportMessage(
                            SubsystemControl.Defines.SubsystemId.DeviceManagementSubsystem.ToString(),
                            MessageID.F5X5X_NotAvailableForReplay.ToString(),
                            true);
                        return false;
                    }
                    else if (instrumentMode == SelmetraInstrumentModeID.MeterMode)
                    {
                        controlCenter.MessageControl.ReportMessage(
                            SubsystemControl.Defines.SubsystemId.DeviceManagementSubsystem.ToString(),
                            MessageID.F54_NotAvailableForReplay.ToString(),
                            true);
                        return false;
                    }

                    // Count -1 with Index 0 and First set distinguishes this opening packet from
                    // the packets built by GetActiveLoggingSnapshot, which carry the index and
                    // count passed in by the caller.
                    SelmetraSnapShotInfo snapshotInfo = new SelmetraSnapShotInfo(Info)
                    {
                        Logging = true,
                        Replay = true,
                        Count = -1,
                        Index = 0,
                        First = true
                    };
                    dataCollector.AddDataValue("SnapShotInfo", snapshotInfo);

                    if (GetScreen(0, null, out SelmetraScreen screen))
                    {
                        dataCollector.AddDataValue("Screen", screen);
                        snapshotInfo.TimeStamp.Add(screen);

                        if (GetActiveSetup(out SelmetraSetup setup))
                        {
                            dataCollector.AddDataValue("Setup", setup);
                            snapshotInfo.TimeStamp.Add(setup);

                            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out SelmetraWaveform waveform, false))
                            {
                                dataCollector.AddDataValue("WaveformA", waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out waveform, false))
                            {
                                dataCollector.AddDataValue("WaveformAPersistence", waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out waveform, false))
                            {
                                dataCollector.AddDataValue("WaveformB", waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out waveform, false))
                            {
                                dataCollector.AddDataValue("WaveformBPersistence", waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out waveform, false))
                            {
                                dataCollector.AddDataValue("WaveformC", waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out waveform, false))
                            {
                                dataCollector.AddDataValue("WaveformCPersistence", waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out waveform, false))
                            {
                                dataCollector.AddDataValue("WaveformD", waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out waveform, false))
                            {
                                dataCollector.AddDataValue("WaveformDPersistence", waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            // The opening packet is sent before the waveform-only packet below, so
                            // consumers receive screen and setup first.
                            dataCollector.DispatchDataPacket();
                            // Builds and dispatches a second packet with waveforms only, passing
                            // -1 for both index and count.
                            GetActiveLoggingSnapshot(-1, -1);
                        }
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to StartWaveformLogging :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the same opening snapshot as waveform logging, but with Replay false and only the
        /// screen and the setup. The results of GetScreen and GetActiveSetup are not checked, so
        /// whatever objects they returned are added. The packet is dispatched only when no cancel
        /// has arrived; the return value only shows whether an exception occurred.
        /// </summary>
        public bool StartDataLogging()
        {
            canceled = false;

            bool result = false;

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("StartDataLogging");
            }

            lock (this)
            {
                try
                {
                    SelmetraSnapShotInfo snapshotInfo = new SelmetraSnapShotInfo(Info)
                    {
                        Logging = true,
                        Replay = false,
                        Count = -1,
                        Index = 0,
                        First = true
                    };
                    dataCollector.AddDataValue("SnapShotInfo", snapshotInfo);

                    GetScreen(0, null, out SelmetraScreen screen);
                    snapshotInfo.TimeStamp.Add(screen);
                    dataCollector.AddDataValue("Screen", screen);

                    GetActiveSetup(out SelmetraSetup setup);
                    snapshotInfo.TimeStamp.Add(setup);
                    dataCollector.AddDataValue("Setup", setup);

                    if (!canceled)
                    {
                        dataCollector.DispatchDataPacket();
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to StartDataLogging :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the mode, then freezes the instrument with Hold if it is on and not already held.
        /// It downloads by mode: scope and scope record modes with waveforms, meter mode with
        /// screen and setup only, and trend modes through DownloadTrendSnapshot. Undefined and
        /// unknown modes throw. The instrument is not re-armed afterwards. Every failure goes
        /// through the recovery path in the catch block.
        /// </summary>
        public bool DownloadActiveSnapshot()
        {
            canceled = false;
            log.Debug("DownloadActiveSnapshot");
            lock (this)
            {
                try
                {
                    if (!GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, false))
                    {
                        throw new Exception("GetInstrumentMode");
                    }

                    SelmetraInstrumentStatus status = GetInstrumentStatus();
                    // Hold is sent only when the status has InstrumentOn and lacks
                    // InstrumentInHoldMode, so an instrument that is already held gets no second
                    // command.
                    if (status.HasFlag(SelmetraInstrumentStatus.InstrumentOn)
                        && !status.HasFlag(SelmetraInstrumentStatus.InstrumentInHoldMode))
                    {
                        Hold();
                    }

                    switch (instrumentMode)
                    {
                        case SelmetraInstrumentModeID.ScopeMode:
                        case SelmetraInstrumentModeID.MeterMode:
                        case SelmetraInstrumentModeID.ScopeRecordMode:
                            // MeterMode passes false here, so screen and setup are downloaded
                            // without waveforms; the two scope modes pass true.
                            if (!DownloadScopeSnapshot(instrumentMode != SelmetraInstrumentModeID.MeterMode))
                            {
                                throw new Exception("DownloadScopeSnapshot");
                            }

                            break;

                        case SelmetraInstrumentModeID.TrendPlotScopeMode:
                        case SelmetraInstrumentModeID.TrendPlotMeterMode:
                            if (!DownloadTrendSnapshot())
                            {
                                throw new Exception("DownloadTrendSnapshot");
                            }

                            break;

                        case SelmetraInstrumentModeID.Undefined:
                            throw new Exception("SelmetraInstrumentModeID.Undefined");

                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Six of six matches the step count DownloadTrendSnapshot uses, and hides the
                    // bar after either download.
                    UpdateUIProgressBar(6, 6, false);
                    return true;
                }
                catch (Exception ex)
                {
                    // Recovery runs under a wait cursor. Cancel sets the flag and aborts any
                    // command still running, the port reset with a five-second TimeSpan runs
                    // through CatchException.Invoke, collected parts are dropped and the progress
                    // bar is hidden. The flag stays set until the next public call clears it, so
                    // later helpers in this call return early.
                    using (SimpleIoc.Default.GetInstance<ICursors>().StartWait())
                    {
                        log.Error(ex, nameof(DownloadActiveSnapshot));
                        Cancel();
                        CatchException.Invoke(() => Port.Reset(TimeSpan.FromSeconds(5)));
                        dataCollector.ResetDataValues();
                        UpdateUIProgressBar(6, 6, false);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a waveform ID with the collector key under which that waveform is added during a
        /// replay download.
        /// </summary>
        class IdCouple
        {
            public readonly SelmetraWaveformID WaveId;
            public readonly string DataId;

            public IdCouple(SelmetraWaveformID waveId, string dataId)
            {
                WaveId = waveId;
                DataId = dataId;
            }
        }

        /// <summary>
        /// Makes replay frame replayIndex active on the instrument. It then builds a snapshot with
        /// that index, the total count and the first and last flags, and adds the screen and the
        /// waveforms of the channels the filter enables. Each waveform found also overwrites the
        /// screen's TimeStamp, so the screen ends with the timestamp of the last waveform found in
        /// A, B, C, D order. A cancel is rethrown without logging; other errors are logged with the
        /// arguments and rethrown.
        /// </summary>
        void DownloadReplaySnapshot(int replayIndex, int replayCount, bool isFirst, bool isLast, DownloadReplaySnapshotFilter filter)
        {
            try
            {
                if (!SetActiveReplaySnapShot(replayIndex))
                {
                    throw new Exception(nameof(SetActiveReplaySnapShot));
                }

                SelmetraSnapShotInfo snapshotInfo = new SelmetraSnapShotInfo(Info)
                {
                    Logging = false,
                    Replay = true,
                    Count = replayCount,
                    Index = replayIndex,
                    First = isFirst,
                    Last = isLast
                };
                dataCollector.AddDataValue("SnapShotInfo", snapshotInfo);

                SelmetraScreen screen = null;

                // A missing screen is not an error for replay: the frame is still dispatched with
                // its waveforms only.
                if (filter.Screen)
                {
                    if (GetScreen(0, null, out screen))
                    {
                        dataCollector.AddDataValue("Screen", screen);
                        snapshotInfo.TimeStamp.Add(screen);
                    }
                    else
                    {
                        log.Debug($"no screen found for replay {replayIndex}/{replayCount}");
                    }
                }

                // Each enabled input contributes three requests (scope, persistence and
                // reference), in a fixed order that decides which waveform's timestamp the screen
                // keeps.
                var idCouples = new List<IdCouple>();

                if (filter.InputA)
                {
                    idCouples.AddRange(new[]
                    {
                        new IdCouple(SelmetraWaveformID.ScopeTraceA,  "WaveformA"),
                        new IdCouple(SelmetraWaveformID.PersistenceTraceA, "WaveformAPersistence"),
                        new IdCouple(SelmetraWaveformID.ReferenceTraceA, "WaveformAReference"),
                    });
                }

                if (filter.InputB)
                {
                    idCouples.AddRange(new[]
                    {
                        new IdCouple(SelmetraWaveformID.ScopeTraceB,  "WaveformB"),
                        new IdCouple(SelmetraWaveformID.PersistenceTraceB, "WaveformBPersistence"),
                        new IdCouple(SelmetraWaveformID.ReferenceTraceB, "WaveformBReference"),
                    });
                }

                if (filter.InputC)
                {
                    idCouples.AddRange(new[]
                    {
                        new IdCouple(SelmetraWaveformID.ScopeTraceC,  "WaveformC"),
                        new IdCouple(SelmetraWaveformID.PersistenceTraceC, "WaveformCPersistence"),
                        new IdCouple(SelmetraWaveformID.ReferenceTraceC, "WaveformCReference"),
                    });
                }

                if (filter.InputD)
                {
                    idCouples.AddRange(new[]
                    {
                        new IdCouple(SelmetraWaveformID.ScopeTraceD,  "WaveformD"),
                        new IdCouple(SelmetraWaveformID.PersistenceTraceD, "WaveformDPersistence"),
                        new IdCouple(SelmetraWaveformID.ReferenceTraceD, "WaveformDReference"),
                    });
                }

                foreach (var idCouple in idCouples)
                {
                    if (GetActiveWaveform(idCouple.WaveId, out SelmetraWaveform waveform, false))
                    {
                        snapshotInfo.TimeStamp.Add(waveform);
                        dataCollector.AddDataValue(idCouple.DataId, waveform);

                        if (screen != null)
                        {
                            screen.TimeStamp = waveform.TimeStamp;
                        }
                    }
                }

                // Checked before dispatch so that a frame interrupted after its last command is
                // not sent as a complete packet.
                ThrowIfCanceled();
                dataCollector.DispatchDataPacket();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                log.Error(ex, $"{nameof(DownloadReplaySnapshot)} ({replayIndex},{replayCount},{isFirst},{isLast})");
                throw;
            }
        }

        /// <summary>
        /// Only allowed in scope mode. It reads the number of replay frames, queues the active
        /// setup and asks the filter factory which channels and frame range to fetch. It then
        /// downloads frame 0 as the first packet, followed by frames Index1 to Index2 with the last
        /// one flagged. If the instrument was not in hold, Run re-arms it afterwards, also after a
        /// cancel. It returns false on cancel, errors, a wrong mode or zero frames. A null filter
        /// returns true without downloading.
        /// </summary>
        public bool DownloadReplaySnapshot()
        {
            canceled = false;

            log.Debug($"{nameof(DownloadReplaySnapshot)}");

            bool wasInHold = false;

            lock (this)
            {
                try
                {
                    // Declared outside the block below because the count is needed after the wait
                    // cursor of that block has been disposed.
                    int replayCount;

                    {
                        // The inner braces limit the wait cursor to this query phase. It is
                        // disposed before the filter factory is called, and a second block opens a
                        // new cursor for the download itself.
                        using var ready = SimpleIoc.Default.GetInstance<ICursors>().StartWait();

                        ThrowIfCanceled();
                        UpdateUIProgressBar(100, 1, true);
                        if (!GetInstrumentMode(out SelmetraInstrumentModeID instr, false))
                        {
                            throw new Exception("GetInstrumentMode");
                        }

                        if (instr != SelmetraInstrumentModeID.ScopeMode)
                        {
                            controlCenter.MessageControl
                                .ReportMessage(SC.SubsystemId.DeviceManagementSubsystem.ToString(), SC.MessageID.ReplayNotAvailable.ToString(), true);
                            return false;
                        }

                        if (!GetReplaySnapShotCount(out replayCount, out _))
                        {
                            throw new Exception(nameof(GetReplaySnapShotCount));
                        }

                        if (GetActiveSetup(out SelmetraSetup setup))
                        {
                            // The setup is added once, before any frame, so only the first packet
                            // dispatched carries it.
                            dataCollector.AddDataValue("Setup", setup);
                        }

                        UpdateUIProgressBar(0, 0, false);
                    }

                    // Zero frames shows a warning through the messenger instead of opening the
                    // filter, and the method reports false.
                    if (replayCount == 0)
                    {
                        WeakReferenceMessenger.Default.Send(new Selmetra.TORRAFEN.Common.Messages.DisplayWarningMsg("NoDataForReplayAvailable"));
                        return false;
                    }

                    // The factory receives the frame count and the current on/off state of each
                    // input, which decides the filter's InputA to InputD defaults. Its Result is
                    // read directly; a null filter ends the method with true.
                    var filter = SimpleIoc.Default.GetInstance<DownloadReplaySnapshotFilter.IFactory>()
                        .CreateDownloadReplaySnapshotFilter(
                            replayCount,
                            ChannelEnabled(SourceChannelID.InputA),
                            ChannelEnabled(SourceChannelID.InputB),
                            ChannelEnabled(SourceChannelID.InputC),
                            ChannelEnabled(SourceChannelID.InputD))
                        .Result;

                    if (filter is null)
                    {
                        return true;
                    }

                    SelmetraInstrumentStatus status = GetInstrumentStatus();
                    // Recorded before downloading so that the original running state can be
                    // restored both after success and after a cancel.
                    wasInHold = status.HasFlag(SelmetraInstrumentStatus.InstrumentInHoldMode);

                    {
                        using var ready = SimpleIoc.Default.GetInstance<ICursors>().StartWait();

                        UpdateUIProgressBar(filter.Count, 1, true);
                        // Frame 0 is always fetched first with isFirst true and isLast false,
                        // regardless of the filter range.
                        DownloadReplaySnapshot(0, filter.Count, true, false,filter);

                        for (int index = filter.Index1; index <= filter.Index2; index++)
                        {
                            log.Debug($"downloading replay {index} from <{filter.Index1},{filter.Index2}>");
                            ThrowIfCanceled();
                            DownloadReplaySnapshot(index, filter.Count, false, index == filter.Index2,filter);
                            // Progress counts frames within the range. With Index1 3 and Index2 5
                            // it reports 1, 2 and 3 of filter.Count.
                            UpdateUIProgressBar(filter.Count, (index - filter.Index1) + 1, true);
                        }

                        if (!wasInHold)
                        {
                            Run();
                        }

                        return true;
                    }
                }
                catch (OperationCanceledException)
                {
                    log.Debug("canceled");
                    using (SimpleIoc.Default.GetInstance<ICursors>().StartWait())
                    {
                        // The port reset runs through CatchException.Invoke with a five-second
                        // TimeSpan before the device is re-armed.
                        CatchException.Invoke(() => Port.Reset(TimeSpan.FromSeconds(5)));
                        CatchException.Invoke(() =>
                        {
                            // The flag must be cleared first, because Run returns false at once
                            // while canceled is set and HandleCommand would throw again.
                            canceled = false;
                            if (!wasInHold)
                            {
                                if (!Run())
                                {
                                    log.Warning("RUN failed");
                                }
                            }
                        });
                    }
                    dataCollector.ResetDataValues();
                    return false;
                }
                catch (Exception ex)
                {
                    log.Error(ex, "DownloadReplaySnapshot failed");
                    CatchException.Invoke(() => Port.Reset(TimeSpan.FromSeconds(5)));
                    dataCollector.ResetDataValues();
                    return false;
                }
                finally
                {
                    UpdateUIProgressBar(0, 0, false);
                }
            }
        }

        /// <summary>
        /// Temporarily recalls a stored setup into the instrument so it can be downloaded as a
        /// snapshot. The current active setup is read first. If that read succeeded, the finally
        /// block programs it back and calls Run. The downloaded setup gets the requested number and
        /// the instrument type, and the snapshot info gets the recommended title. Snapshot numbers
        /// above the normal store count are remapped before the recall.
        /// </summary>
        public bool DownloadStoredSnapshot(int snapshotNumber, string recommendedTitle)
        {
            canceled = false;

            log.Debug($"DownloadStoredSnapshot {snapshotNumber}");
            lock (this)
            {
                SelmetraSetup activeSetup = null;
                try
                {
                    if (!GetInstrumentProperty(SelmetraPropertyID.SetupStoresNormal, out int total))
                    {
                        throw new Exception("get instrument property failed");
                    }

                    // Numbers beyond the normal stores are shifted into a range offset by 1000.
                    // With 10 normal stores, 12 becomes 12 - 10 + 1000 = 1002, and 10 stays 10.
                    if (snapshotNumber > total)
                    {
                        snapshotNumber = snapshotNumber - total + 1000;
                    }

                    // Reading the active setup is mandatory: without a copy to restore, the method
                    // refuses to overwrite the instrument's active setup with a recall.
                    if (!GetActiveSetup(out activeSetup))
                    {
                        throw new Exception("active setup download failed");
                    }

                    log.Debug($"active setup {activeSetup.TimeStamp} stored for later restore");

                    Thread.Sleep(100);
                    if (!RecallSetup(snapshotNumber))
                    {
                        throw new Exception("recall setup failed");
                    }

                    if (!GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, false))
                    {
                        throw new Exception("GetInstrumentMode");
                    }

                    // The mode is read after the recall, so the mode stored with the recalled
                    // setup decides which download runs.
                    switch (instrumentMode)
                    {
                        case SelmetraInstrumentModeID.ScopeMode:
                        case SelmetraInstrumentModeID.MeterMode:
                        case SelmetraInstrumentModeID.ScopeRecordMode:
                            // The tweak callbacks run on the freshly decoded setup and the new
                            // snapshot info before they are added to the collector. The remapped
                            // snapshotNumber is what the setup records.
                            return this.DownloadScopeSnapshot(
                                instrumentMode != SelmetraInstrumentModeID.MeterMode,
                                setup =>
                                {
                                    setup.Number = snapshotNumber;
                                    setup.InstrumentType = this.instrumentType;
                                },
                                info =>
                                {
                                    info.SnapshotTitle = recommendedTitle;
                                });

                        case SelmetraInstrumentModeID.TrendPlotScopeMode:
                        case SelmetraInstrumentModeID.TrendPlotMeterMode:
                            return this.DownloadTrendSnapshot(
                                setup =>
                                {
                                    setup.Number = snapshotNumber;
                                    setup.InstrumentType = this.instrumentType;
                                },
                                info =>
                                {
                                    info.SnapshotTitle = recommendedTitle;
                                });

                        case SelmetraInstrumentModeID.Undefined:
                            throw new Exception($"invalid mode {instrumentMode}");

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (OperationCanceledException)
                {
                    return false;
                }
                catch (Exception ex)
                {
                    // Warnings are suppressed when the failure follows a cancel, so a user abort
                    // is not logged as an error.
                    if (!canceled)
                    {
                        log.Warning(ex, nameof(DownloadStoredSnapshot));
                    }

                    return false;
                }
                finally
                {
                    // Restore runs on every exit path, including errors and cancel, as long as the
                    // active setup was read before the failure.
                    if (activeSetup is not null)
                    {
                        log.Debug($"restore setup from {activeSetup.TimeStamp}");
                        ProgramActiveSetup(activeSetup);
                        Run();
                    }

                    HideProgressBar();
                }
            }
        }

        /// <summary>
        /// Downloads one waveform-only logging packet tagged with the given index and count. Any
        /// exception is logged and gives false.
        /// </summary>
        public bool DownloadWaveformLoggingSnapshot(int index, int count)
        {
            canceled = false;

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("DownloadWaveformLoggingSnapshot");
            }

            bool result;

            lock (this)
            {
                try
                {
                    GetActiveLoggingSnapshot(index, count);
                    result = true;
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to DownloadWaveformLoggingSnapshot :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the hold command under the lock. Exceptions from the exchange, including a cancel
        /// raised inside HandleCommand, are wrapped in a plain Exception with the original kept as
        /// the inner exception. A non-ack answer also throws. Callers therefore deal with Hold
        /// failures in their generic catch blocks.
        /// </summary>
        public void Hold()
        {
            lock (this)
            {
                TAcknowledgeType response;

                try
                {
                    response = HandleCommand(new CommandFrame(1010));
                }
                catch (Exception ex)
                {
                    throw new Exception("Hold HandleCommand failed", ex);
                }

                if (canceled)
                {
                    throw new OperationCanceledException("Hold canceled");
                }

                if (response != TAcknowledgeType.Acknowledge)
                {
                    throw new Exception($"{nameof(Hold)} invalid response {response}");
                }
            }
        }

        /// <summary>
        /// Queries the status and parses the UTF-8 payload as a decimal integer cast to
        /// SelmetraInstrumentStatus. A payload of 5 becomes the enum value 5, whose bits HasFlag
        /// then tests. It uses the same exception pattern as Hold, and unparsable text makes
        /// int.Parse throw FormatException.
        /// </summary>
        public SelmetraInstrumentStatus GetInstrumentStatus()
        {
            lock (this)
            {
                TAcknowledgeType response;

                try
                {
                    response = HandleCommand(new CommandFrame(1014));
                }
                catch (Exception ex)
                {
                    throw new Exception("GetInstrumentStatus HandleCommand failed", ex);
                }

                if (canceled)
                {
                    throw new OperationCanceledException("GetInstrumentStatus canceled");
                }

                if (response != TAcknowledgeType.Acknowledge)
                {
                    throw new Exception($"{nameof(GetInstrumentStatus)} invalid response {response}");
                }

                return (SelmetraInstrumentStatus)int.Parse(Encoding.UTF8.GetString(responseData));
            }
        }

        /// <summary>
        /// Sends the reading IDs as comma-separated integers; IDs 3 and 12 give the text 3,12. The
        /// comma-separated reply is parsed into readingValue by position using
        /// CustomFormatProvider. result is combined with &amp;= over all fields, so one unparsable
        /// value makes the method return false while the other values stay filled.
        /// </summary>
        public bool DownloadValues(
            SelmetraReadingID[] readingId,
            out double[] readingValue)
        {
            // The asserts reject a null or empty ID array before the cancel flag is touched or the
            // lock is taken.
            Assert.NotNull(readingId);
            Assert.IsPositive(readingId.Length);

            canceled = false;

            bool result = false;
            readingValue = null;

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("DownloadValues");
            }

            lock (this)
            {
                try
                {
                    readingValue = new double[readingId.Length];

                    int[] readingIdInt = Array.ConvertAll<SelmetraReadingID, int>(
                        readingId,
                        value => (int)value);

                    string commandStr = string.Join(",", readingIdInt);
                    byte[] commandBytes = Encoding.UTF8.GetBytes(commandStr);

                    TAcknowledgeType response;

                    response = HandleCommand(new CommandFrame(1022, commandBytes));
                    if (response == TAcknowledgeType.Acknowledge)
                    {
                        if (responseData != null)
                        {
                            string[] sample = (Encoding.UTF8.GetString(responseData)).Split(',');

                            result = true;
                            for (int i = 0; i < sample.Length; i++)
                            {
                                result &= double.TryParse(
                                    sample[i],
                                    NumberStyles.Any,
                                    CustomFormatProvider.NumberFormat,
                                    out readingValue[i]);
                            }
                        }
                        else if (!canceled)
                        {
                            throw new SmartException(
                                "DownloadValues failed :: No response received",
                                this);
                        }
                    }
                    else if (!canceled)
                    {
                        throw new SmartException(
                            "DownloadValues failed :: Invalid command response",
                            this);
                    }
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to DownloadValues :: an exception was caught");
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Fetches screen 0 while reporting into the caller's progress sink. The elapsed time is
        /// logged whether or not the download succeeded. On false, the out screen is still the
        /// object GetScreen created, unless an exception occurred.
        /// </summary>
        public bool DownloadActiveScreen(IProgressSet progress, out SelmetraScreen screen)
        {
            Stopwatch sw = Stopwatch.StartNew();
            log.Verbose("downloading active screen");

            canceled = false;
            screen = null;
            bool result;
            lock (this)
            {
                try
                {
                    result = GetScreen(0, progress, out screen);
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to DownloadActiveScreen :: an exception was caught");
                    result = false;
                }
            }

            log.Verbose($"active screen downloaded in {sw.Elapsed}");
            return result;
        }

        /// <summary>
        /// Accepts only the four reference traces. If the waveform has more samples than a
        /// reference can hold, the user is asked to accept decimation and may cancel. The converted
        /// bytes are sent after a prepare command. It returns Yes on ack, Cancel on a user cancel
        /// or on a non-ack after a cancel, and No on any exception.
        /// </summary>
        public Selmetra.TORRAFEN.Common.YesNoCancel UploadReferenceWaveform(SelmetraWaveformID waveformId, SelmetraWaveform waveform)
        {
            log.Debug($"uploading reference waveform {waveformId}");

            canceled = false;

            lock (this)
            {
                try
                {
                    if (!CheckConnection())
                    {
                        throw new Exception("device not connected");
                    }

                    switch (waveformId)
                    {
                        case SelmetraWaveformID.ReferenceTraceA:
                        case SelmetraWaveformID.ReferenceTraceB:
                        case SelmetraWaveformID.ReferenceTraceC:
                        case SelmetraWaveformID.ReferenceTraceD:
                            {
                                // Decimation is only announced here; ConvertToReferenceWaveform
                                // below produces the reduced data once the user has answered OK.
                                if (waveform.TraceData.NumberOfSamples > waveform.ReferenceWaveformSampleCount)
                                {
                                    if (controlCenter.MessageControl.HandleMessage(
                                        SubsystemId.DeviceManagementSubsystem.ToString(),
                                        MessageID.DeviceManagement_DecimationWarning.ToString(),
                                        MessageButtons.OKCancel,
                                        MessageIcon.Question,
                                        true) == MessageResult.Cancel)
                                    {
                                        return Selmetra.TORRAFEN.Common.YesNoCancel.Cancel;
                                    }
                                }

                                byte[] refTrace = waveform.ConvertToReferenceWaveform();
                                IDeque<byte> commandData = new Deque<byte>();

                                if (!PrepareDeviceForReferenceTrace(waveformId))
                                {
                                    throw new Exception("device preparation failed");
                                }

                                responseData = null;

                                // Frame layout: protocol header, start delimiter, 16-bit length in
                                // network byte order, data, one checksum byte over the data. A
                                // 500-byte trace gives the length bytes 0x01 0xF4.
                                commandData.PushArray(Selmetra.TORRAFEN.Common.Protocol.ArbitraryBinaryDataHeader.ToArray());
                                commandData.PushBack((byte)FrameDelimiter.StartOfArbitraryBinary);
                                commandData.PushArray(NetworkByteOrder.EncodeInt16((short)refTrace.Length));
                                commandData.PushArray(refTrace);
                                commandData.PushBack(ByteChecksum.Calculate(refTrace));

                                TAcknowledgeType response = HandleCommand(
                                    new CommandFrame((int)SelmetraCommands.ProgramWaveFormBlock, commandData.PopArray()));

                                if (response != TAcknowledgeType.Acknowledge)
                                {
                                    if (canceled)
                                    {
                                        return Selmetra.TORRAFEN.Common.YesNoCancel.Cancel;
                                    }
                                    else
                                    {
                                        throw new SmartException(
                                            $"UploadReferenceWaveform {waveformId} failed :: Invalid command response {response}",
                                            this);
                                    }
                                }

                                log.Debug($"reference waveform {waveformId} uploaded");
                                return Selmetra.TORRAFEN.Common.YesNoCancel.Yes;
                            }
                        default:
                            throw new Exception($"invalid waveform id {waveformId}");
                    }
                }
                catch (Exception ex)
                {
                    log.Warning(ex, $"uploading reference waveform failed");
                    return Selmetra.TORRAFEN.Common.YesNoCancel.No;
                }
            }
        }

        /// <summary>
        /// Setup number 0 programs the setup into the active slot directly. Any other number stores
        /// it in that slot without keeping it active: the current setup is read, the new one is
        /// programmed and saved under the number, and the previous one is programmed back. result
        /// is combined with &amp;= over the three steps, and progress moves in four steps.
        /// Exceptions are only logged, leaving result at its last value.
        /// </summary>
        public bool UploadSetup(int setupNumber, SelmetraSetup setup)
        {
            canceled = false;

            bool result = false;

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug($"UploadSetup {setupNumber}");
            }

            lock (this)
            {
                try
                {
                    if (setupNumber != 0)
                    {
                        SelmetraSetup activeSetup = null;
                        UpdateUIProgressBar(4, 0, true);
                        GetActiveSetup(out activeSetup);
                        UpdateUIProgressBar(4, 1, true);
                        result = ProgramActiveSetup(setup);
                        UpdateUIProgressBar(4, 2, true);
                        result &= SaveActiveSetup(setupNumber);
                        UpdateUIProgressBar(4, 3, true);
                        result &= ProgramActiveSetup(activeSetup);
                        UpdateUIProgressBar(4, 4, true);
                        UpdateUIProgressBar(4, 4, false);
                    }
                    else
                    {
                        result = ProgramActiveSetup(setup);
                    }
                }
                catch (Exception ex)
                {
                    log.Warning(ex, "Unable to UploadSetup :: an exception was caught");
                }
            }

            return result;
        }

        /// <summary>
        /// Sends one key code as decimal text, translated to the Series 3 numbering when that
        /// variant is identified. Unlike most public methods it has no try/catch. A non-ack without
        /// a cancel raises SmartException, and a cancel raised by HandleCommand reaches the caller.
        /// </summary>
        public bool UploadKeyPress(SelmetraKeyID keyId)
        {
            // Key ID 0 is rejected before anything is sent.
            Assert.IsTrue((int)keyId != 0, "KeyId invalid");

            canceled = false;

            bool result = false;

            lock (this)
            {
                string keyCode = IsType190Series3
                    ? $"{(int)SelmetraKeyIdTranslator.ToSeries3(keyId)}"
                    : $"{(int)keyId}";
                byte[] commandKeyBytes = Encoding.UTF8.GetBytes(keyCode);

                if (log.IsEnabled(LogEventLevel.Debug))
                {
                    log.Debug($"{nameof(UploadKeyPress)}: {keyId} (KeyCode:{keyCode})");
                }

                TAcknowledgeType response = HandleCommand(
                    new CommandFrame(
                        (int)SelmetraCommands.KeyPress,
                        commandKeyBytes));

                result = response == TAcknowledgeType.Acknowledge;

                if (!result && !canceled)
                {
                    throw new SmartException(
                        $"{nameof(UploadKeyPress)}: {keyId} (KeyCode:{keyCode}) - FAILED :: Invalid command response {response}",
                        this);
                }

                if (log.IsEnabled(LogEventLevel.Debug))
                {
                    log.Debug($"{nameof(UploadKeyPress)}: {keyId} (KeyCode:{keyCode}) - success :: command response {response}");
                }
            }

            return result;
        }

        /// <summary>
        /// Turns the shared flag into OperationCanceledException so that nested helpers unwind to
        /// the caller's cancel handling.
        /// </summary>
        private void ThrowIfCanceled()
        {
            if (canceled)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// The check before sending keeps a canceled operation from sending another command;
        /// HandleCommand already checks again after the exchange.
        /// </summary>
        private TAcknowledgeType HandleCommandThrowIfCancelled(CommandFrame command)
        {
            ThrowIfCanceled();
            TAcknowledgeType response = HandleCommand(command);
            ThrowIfCanceled();
            return response;
        }

        /// <summary>
        /// Every command passes through here. A TimeOut or Error result resets the protocol
        /// state before returning, and a pending cancel always turns into
        /// OperationCanceledException, even after a successful exchange.
        /// </summary>
        public override TAcknowledgeType HandleCommand(CommandFrame command)
        {
            Assert.NotNull(command, "Command not specified");

            // The counter is read here and incremented only in the end message. Both messages of
            // one exchange therefore show the same number n, and the next command logs n + 1.
            log.Verbose($"+{protocol.HandledCommandsCounter} Start Handle command ID:{command.ID} ");
            var result = base.HandleCommand(command);
            log.Verbose("!!!!!base.HandleCommand result = " + result.ToString());

            if (result == TAcknowledgeType.TimeOut || result == TAcknowledgeType.Error)
            {
                log.Verbose($"SelmetraDevice.HandleCommand {command.ID} has result {result}. We go reset protocol!");
                protocol.Reset();
            }
            log.Verbose($"-{protocol.HandledCommandsCounter++} End Handle command ID:{command.ID} result = {result}");

            ThrowIfCanceled();
            return result;
        }

        /// <summary>
        /// Shared by plain acks and by the recall-setup and save-setup replies. It stores no
        /// payload and leaves responseData as it was.
        /// </summary>
        public bool OnAck(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnAck");
            }

            return true;
        }

        /// <summary>
        /// Key press replies carry nothing that is used; responseData keeps its previous value.
        /// </summary>
        public bool OnKeyPress(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnKeyPress");
            }

            return true;
        }

        /// <summary>
        /// Stores the count,index text that GetReplaySnapShotCount splits at the comma.
        /// </summary>
        public bool OnQueryActiveReplayFrameCount(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnQueryActiveReplayFrameCount");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Stores the reply to a frame selection; SetActiveReplaySnapShot only tests the
        /// acknowledge type.
        /// </summary>
        public bool OnSetActiveReplayFrame(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnSetActiveReplayFrame");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// A negative answer is logged and accepted without touching responseData; callers see it
        /// through the NotAcknowledge result.
        /// </summary>
        public bool OnNack(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnNack");
            }

            return true;
        }

        /// <summary>
        /// Logs at Verbose level, since IsConnected can send this probe often.
        /// </summary>
        public bool OnPing(Params parameters)
        {
            log.Verbose("OnPing");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnSwitchOn(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnSwitchOn");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnProgramWaveFormBlock(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnProgramWaveFormBlock");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnProgramWaveFormPrepare(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnProgramWaveFormPrepare");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnProgramSetupPrepare(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnProgramSetupPrepare");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnProgramSetupBlock(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnProgramSetupBlock");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Stores one block and the last-block flag from the second parameter, which ends the block
        /// loops.
        /// </summary>
        public bool OnBlock(Params parameters)
        {
            responseData = parameters.GetByteArray(0);
            lastBlock = parameters.GetBool(1);

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnBlock - Last=" + lastBlock.ToString());
            }

            return true;
        }

        /// <summary>
        /// The payload is decoded afterwards by GetIdentification through
        /// SelmetraIdentificationFactory.
        /// </summary>
        public bool OnIdentification(Params parameters)
        {
            log.Debug("OnIdentification");
            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnHold(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnHold");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// The status payload is parsed as decimal text by GetInstrumentStatus.
        /// </summary>
        public bool OnInstrumentStatus(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnInstrumentStatus");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnArmTrigger(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnArmTrigger");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnCplVersion(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnCplVersion");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Registered for both print-data replies. Like OnBlock, it updates lastBlock from the
        /// second parameter.
        /// </summary>
        public bool OnQueryPrintData(Params parameters)
        {
            log.Debug("OnQueryPrintData");
            responseData = parameters.GetByteArray(0);
            lastBlock = parameters.GetBool(1);

            return true;
        }

        /// <summary>
        /// Registered for both the active-setup and the stored-setup reply; GetActiveSetup and
        /// GetStoredSetupHeader read the payload.
        /// </summary>
        public bool OnQuerySetup(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnQuerySetup");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnQueryMeasurement(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnQueryMeasurement");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Instrument property replies, parsed as decimal integers by GetInstrumentProperty.
        /// </summary>
        public bool OnQueryInstrument(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnQueryInstrument");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Setting value replies; GetSettingValue strips the quoted ANS: marker before parsing.
        /// </summary>
        public bool OnQueryValue(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnQueryValue");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Receives both the admin reply and the data reply of a waveform query. GetActiveWaveform
        /// copies responseData out after the first command so that the second reply does not
        /// overwrite it.
        /// </summary>
        public bool OnQueryWaveform(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnQueryWaveform");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// The report list payload is decoded by QrArrayDecoder in DownloadReportList.
        /// </summary>
        public bool OnAllReportsList(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnAllReportsList");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        public bool OnOneReportFilesList(Params parameters)
        {
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("OnOneReportFilesList");
            }

            responseData = parameters.GetByteArray(0);
            return true;
        }

        /// <summary>
        /// Registered for both file-content replies, the Series 3 one and the older one. lastBlock
        /// drives the loop in DownloadReportFileContent.
        /// </summary>
        public bool OnOneReportFileContent(Params parameters)
        {
            log.Debug("OnOneReportFileContent");

            responseData = parameters.GetByteArray(0);
            lastBlock = parameters.GetBool(1);

            return true;
        }

        /// <summary>
        /// Fills the command table used by the base Device. Each entry repeats the command ID in
        /// the third position and ends with ResponseNack, differing only in the second number. A
        /// command ID missing from this table cannot be matched with these arguments.
        /// </summary>
        protected override void AddCommands()
        {
            AddCommand(new CommandInfo((int)SelmetraCommands.Ping, 250, (int)SelmetraCommands.Ping, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.Hold, 1000, (int)SelmetraCommands.Hold, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.ArmTrigger, 500, (int)SelmetraCommands.ArmTrigger, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.CplVersion, 500, (int)SelmetraCommands.CplVersion, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.SwitchOn, 500, (int)SelmetraCommands.SwitchOn, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.ProgramSetupPrepare, 1000, (int)SelmetraCommands.ProgramSetupPrepare, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.ProgramSetupBlock, 5000, (int)SelmetraCommands.ProgramSetupBlock, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.ProgramWaveFormPrepare, 1000, (int)SelmetraCommands.ProgramWaveFormPrepare, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.ProgramWaveFormBlock, 2000, (int)SelmetraCommands.ProgramWaveFormBlock, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.ProceedBlock, 5000, (int)SelmetraCommands.ProceedBlock, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.Identification, 3000, (int)SelmetraCommands.Identification, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.InstrumentStatus, 2000, (int)SelmetraCommands.InstrumentStatus, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryValue, 2000, (int)SelmetraCommands.QueryValue, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryWaveformAdmin, 1500, (int)SelmetraCommands.QueryWaveformAdmin, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryWaveformData, 15000, (int)SelmetraCommands.QueryWaveformData, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryPrintData, 5000, (int)SelmetraCommands.QueryPrintData, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QuerySeries3PrintData, 10000, (int)SelmetraCommands.QuerySeries3PrintData, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryMeasurement, 2000, (int)SelmetraCommands.QueryMeasurement, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryInstrument, 2000, (int)SelmetraCommands.QueryInstrument, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryActiveSetup, 2000, (int)SelmetraCommands.QueryActiveSetup, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryStoredSetup, 2000, (int)SelmetraCommands.QueryStoredSetup, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.RecallSetup, 5000, (int)SelmetraCommands.RecallSetup, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.SaveSetup, 5000, (int)SelmetraCommands.SaveSetup, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.KeyPress, 2000, (int)SelmetraCommands.KeyPress, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryActiveReplayScreenCount, 2000, (int)SelmetraCommands.QueryActiveReplayScreenCount, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.SetActiveReplayScreen, 2000, (int)SelmetraCommands.SetActiveReplayScreen, (int)SelmetraResponses.ResponseNack));

            AddCommand(new CommandInfo((int)SelmetraCommands.QueryAllReportsList, 1000, (int)SelmetraCommands.QueryAllReportsList, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryOneReportFilesList, 1000, (int)SelmetraCommands.QueryOneReportFilesList, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QueryOneReportFileContent, 5000, (int)SelmetraCommands.QueryOneReportFileContent, (int)SelmetraResponses.ResponseNack));
            AddCommand(new CommandInfo((int)SelmetraCommands.QuerySeries3OneReportFileContent, 5000, (int)SelmetraCommands.QuerySeries3OneReportFileContent, (int)SelmetraResponses.ResponseNack));
        }

        /// <summary>
        /// Maps response IDs to handlers. Several replies share one handler: waveform admin and
        /// data, the two print-data replies, the active and stored setup replies, recall and save
        /// setup (both to OnAck), and the two report file content replies.
        /// </summary>
        protected override void AddResponses()
        {
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseAck, OnAck));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseArmTrigger, OnArmTrigger));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseCplVersion, OnCplVersion));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseNack, OnNack));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponsePing, OnPing));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseHold, OnHold));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseSwitchOn, OnSwitchOn));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseProgramSetupPrepare, OnProgramSetupPrepare));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseProgramSetupBlock, OnProgramSetupBlock));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseProgramWaveFormPrepare, OnProgramWaveFormPrepare));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseProgramWaveFormBlock, OnProgramWaveFormBlock));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseBlock, OnBlock));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseIdentification, OnIdentification));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseInstrumentStatus, OnInstrumentStatus));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryValue, OnQueryValue));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryWaveformAdmin, OnQueryWaveform));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryWaveformData, OnQueryWaveform));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryPrintData, OnQueryPrintData));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQuerySeries3PrintData, OnQueryPrintData));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryMeasurement, OnQueryMeasurement));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryInstrument, OnQueryInstrument));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryActiveSetup, OnQuerySetup));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryStoredSetup, OnQuerySetup));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseRecallSetup, OnAck));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseSaveSetup, OnAck));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseKeyPress, OnKeyPress));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryActiveReplayScreenCount, OnQueryActiveReplayFrameCount));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseSetActiveReplayScreen, OnSetActiveReplayFrame));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryAllReportsList, OnAllReportsList));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryOneReportFilesList, OnOneReportFilesList));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQueryOneReportFileContent, OnOneReportFileContent));
            AddResponse(new ResponseInfo((int)SelmetraResponses.ResponseQuerySeries3OneReportFileContent, OnOneReportFileContent));
        }

        /// <summary>
        /// Validation depends on the variant: Series 3 screens are decoded as PNG, older ones with
        /// Decode. A null screen is invalid.
        /// </summary>
        private bool IsSelmetraScreenPictureValid(SelmetraScreen screen)
            => screen is not null && (IsType190Series3 ? screen.DecodePng() : screen.Decode());

        /// <summary>
        /// Downloads one screen picture in blocks. Series 3 sends a request with only the screen
        /// number; older instruments send the screen number plus format arguments. Blocks are
        /// appended until lastBlock is set, then the picture is checked. It returns false when the
        /// screen is not available or on cancel. AssertException is logged and rethrown; other
        /// exceptions pass through.
        /// </summary>
        private bool GetScreen(int screenNumber, IProgressSet progress, out SelmetraScreen screen)
        {

            CommandFrame CreateReq()
            {
                var screenNumberBytes = Encoding.UTF8.GetBytes(screenNumber.ToString());

                if (IsType190Series3)
                {
                    return new CommandFrame(1044, screenNumberBytes)
                    {
                        Progress = progress,
                    };
                }
                else
                {
                    // The older request carries two more arguments: the text 12 and a three-byte
                    // image format made of vector map, carriage return and the standard option.
                    var lbc = Encoding.UTF8.GetBytes("12");
                    var image_format = new byte[] {
                        (int)SelmetraGraphicsImageType.VectorMap,
                        (int)FrameDelimiter.CarriageReturn,
                        (int)SelmetraGraphicsImageOption.Standard
                    };

                    return new CommandFrame(1023, screenNumberBytes, lbc, image_format)
                    {
                        Progress = progress,
                    };
                }
            }

            // Checks the payload before the response type; both failures raise AssertException,
            // which GetScreen logs and rethrows.
            void ProcessAck(TAcknowledgeType rsp, SelmetraScreen scr)
            {
                if (responseData == null)
                {
                    throw new AssertException("null response");
                }


                if (rsp != TAcknowledgeType.Acknowledge)
                {
                    throw new AssertException($"unexpected response {rsp}");
                }

                scr.AddBlock(responseData);
            }

            // Reset because the loop below must only end on a flag set during this transfer.
            lastBlock = false;

            // Created before the try so the out parameter is set on every return, even when the
            // screen is unavailable or the download is canceled.
            screen = new SelmetraScreen(null);

            try
            {
                log.Debug($"{nameof(GetScreen)} {screenNumber}");

                CommandFrame cmd = CreateReq();

                TAcknowledgeType response = HandleCommandThrowIfCancelled(cmd);

                // NotAcknowledge means no screen and returns false without an exception. TimeOut
                // and Error reach ProcessAck and throw.
                if (response == TAcknowledgeType.NotAcknowledge)
                {
                    log.Debug("screen not available");
                    return false;
                }

                ProcessAck(response, screen);

                while (!lastBlock)
                {
                    log.Verbose("proceeding next block");
                    CommandFrame nextCmd = new CommandFrame((int)SelmetraCommands.ProceedBlock);
                    TAcknowledgeType nextResponse = HandleCommandThrowIfCancelled(nextCmd);
                    ProcessAck(nextResponse, screen);
                }

                if (!(IsSelmetraScreenPictureValid(screen)))
                {
                    throw new AssertException("invalid screen picture");
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                log.Debug("canceled");
                return false;
            }
            catch (AssertException ex)
            {
                log.Error(ex, $"{nameof(GetScreen)} {screenNumber} failed");
                throw;
            }
        }
        /// <summary>
        /// Requests the active setup, stores the raw reply with SetValueBlock and decodes it with
        /// DecodeValueBlock. It returns false with a null setup on cancel, a non-ack, a missing
        /// payload or a failed decode step. Errors are logged unless a cancel is pending.
        /// </summary>
        private bool GetActiveSetup(out SelmetraSetup setup)
        {
            try
            {
                log.Verbose("GetActiveSetup");

                SelmetraSetup s = new SelmetraSetup() { InstrumentType = instrumentType };

                responseData = null;

                var req = new CommandFrame((int)SelmetraCommands.QueryActiveSetup, Encoding.UTF8.GetBytes($"{(int)SelmetraSetupType.Active}"));

                TAcknowledgeType res = HandleCommand(req);
                if (res != TAcknowledgeType.Acknowledge)
                {
                    throw new Exception($"response {res}");
                }

                if (this.responseData == null)
                {
                    throw new Exception($"{nameof(responseData)} is null");
                }

                if (log.IsEnabled(LogEventLevel.Verbose))
                {
                    // Hex dump of the raw setup at Verbose level; bytes 1 and 255 print as 01 FF.
                    log.Verbose("setup " + string.Join(" ", this.responseData.Select(e => $"{e:X2}")));
                }

                if (!s.SetValueBlock(this.responseData))
                {
                    throw new Exception($"{nameof(s.SetValueBlock)}");
                }


                if (!s.DecodeValueBlock())
                {
                    throw new Exception($"{nameof(s.DecodeValueBlock)}");
                }


                setup = s;

                return true;
            }
            catch (OperationCanceledException)
            {
                setup = null;
                return false;
            }
            catch (Exception ex)
            {
                if (!canceled)
                {
                    log.Error(ex, nameof(GetActiveSetup));
                }

                setup = null;
                return false;
            }
        }

        /// <summary>
        /// Persistence trace IDs are answered with false before any command is sent. For other IDs,
        /// the admin query runs first. Unless headerOnly is set, the data query follows, with the
        /// optional progress sink attached. The two payloads are combined into a SelmetraWaveform
        /// and decoded, and the return value is Decode's result. Exceptions from HandleCommand,
        /// including cancel, propagate.
        /// </summary>
        private bool GetActiveWaveform(SelmetraWaveformID waveformId, out SelmetraWaveform waveform, bool headerOnly = false, IProgressSet progress = null)
        {
            waveform = null;

            switch (waveformId)
            {
                case SelmetraWaveformID.PersistenceTraceA:
                case SelmetraWaveformID.PersistenceTraceB:
                case SelmetraWaveformID.PersistenceTraceC:
                case SelmetraWaveformID.PersistenceTraceD:
                    return false;
            }

            log.Verbose(IdentificationEnum.ToString() + " GetActiveWaveform " + waveformId.ToString());
            if (canceled)
            {
                return false;
            }

            bool result = false;

            int waveformIdInt = (int)waveformId;
            // Right-aligned to two characters: ID 5 is sent as a space followed by 5, while 12 is
            // sent unchanged.
            string waveformIdStr = $"{waveformIdInt,2}";
            byte[] commandWaveformIdBytes = Encoding.UTF8.GetBytes(waveformIdStr);

            byte[] requestType = new byte[] { (byte)SelmetraWaveformRequestType.Admin };
            byte[] requestDataType = new byte[] { (byte)SelmetraWaveformRequestDataType.Value };

            byte[] waveformAdmin = null;
            byte[] waveformData = null;

            responseData = null;
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug($"GetActiveWaveform({waveformId})");
            }

            log.Verbose(IdentificationEnum.ToString() + " QueryWaveformAdmin ------------------------------");
            TAcknowledgeType response = HandleCommand(
                new CommandFrame((int)SelmetraCommands.QueryWaveformAdmin,
                commandWaveformIdBytes,
                requestType));

            if (response == TAcknowledgeType.Acknowledge)
            {
                // The admin reply is copied out and responseData cleared, because the data query
                // writes the same field.
                waveformAdmin = responseData;
                responseData = null;


                if (!canceled)
                {
                    if (!headerOnly)
                    {
                        log.Verbose(IdentificationEnum.ToString() + " QueryWaveformData ------------------------------");
                        CommandFrame cmd = new CommandFrame((int)SelmetraCommands.QueryWaveformData,
                                commandWaveformIdBytes,
                                requestDataType)
                        {
                            Progress = progress,
                        };
                        response = HandleCommand(cmd);
                        if (response == TAcknowledgeType.Acknowledge)
                        {
                            waveformData = responseData;
                        }
                        else if (!canceled)
                        {
                            throw new SmartException("Failed to get active waveform data :: invalid command response", this);
                        }
                    }

                    // Created even in header-only mode, with null data passed to AddBlock. The out
                    // parameter can therefore be set while false is returned, so callers rely on
                    // the result, not on null.
                    waveform = new SelmetraWaveform(waveformId);

                    if (!this.canceled)
                    {
                        if (waveform.AddBlock(waveformAdmin, waveformData))
                        {
                            result = waveform.Decode();
                        }
                    }
                }
            }
            else if (!canceled)
            {
                // Any non-ack other than NotAcknowledge, such as TimeOut or Error, fails this
                // assertion when no cancel is pending.
                Assert.IsTrue(response == TAcknowledgeType.NotAcknowledge, "Failed to get active waveform :: unexpected response");

                if (log.IsEnabled(LogEventLevel.Debug))
                {
                    log.Debug($"Unable to get active waveform header :: waveform not available '{waveformId}'");
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads a trend-plot snapshot: snapshot info, screen, active setup and up to four
        /// trend readings. Each reading is fetched only when its ReadingOnOff setting is on. The
        /// optional callbacks adjust the info before it is added and the setup before it is stored.
        /// A missing screen or setup throws. Any exception is logged and gives false, and the
        /// packet is dispatched only without a cancel.
        /// </summary>
        private bool DownloadTrendSnapshot(
            Action<SelmetraSetup> tweakSetup = null,
            Action<SelmetraSnapShotInfo> tweakInfo = null)
        {
            if (canceled)
            {
                return false;
            }

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Verbose(IdentificationEnum.ToString() + " DownloadTrendPlotSnapshot ------------------------------");
            }

            int progress = 0;
            // IncProgress reports the value before incrementing it. The info and the screen report
            // 0 and 1, the explicit update reports 2, the four readings report 2 to 5, and the
            // final call shows 6 of 6 and hides the bar.
            void IncProgress()
            {
                UpdateUIProgressBar(6, progress++, true);
            }

            lock (this)
            {
                try
                {
                    SelmetraSnapShotInfo snapshotInfo = new SelmetraSnapShotInfo(Info);
                    if (tweakInfo != null)
                    {
                        tweakInfo(snapshotInfo);
                    }

                    dataCollector.AddDataValue("SnapShotInfo", snapshotInfo);
                    IncProgress();

                    if (!GetScreen(0, null, out SelmetraScreen screen))
                    {
                        throw new Exception($"{nameof(GetScreen)}");
                    }

                    dataCollector.AddDataValue("Screen", screen);
                    snapshotInfo.TimeStamp.Add(screen);
                    IncProgress();

                    if (!GetActiveSetup(out var setup))
                    {
                        throw new Exception($"{nameof(GetActiveSetup)}");
                    }

                    if (tweakSetup != null)
                    {
                        tweakSetup(setup);
                    }

                    snapshotInfo.TimeStamp.Add(setup);
                    dataCollector.AddDataValue("Setup", setup);
                    UpdateUIProgressBar(6, 2, true);

                    // Reading index i is tested with ReadingOnOff subsetting i, from 0 to 3, and
                    // mapped to its trend trace ID and collector key.
                    foreach (var (readingIndex, waveformId, dataId) in new[] {
                        (0, SelmetraWaveformID.TrendTraceReadingA, "TrendTraceReading1"),
                        (1, SelmetraWaveformID.TrendTraceReadingB, "TrendTraceReading2"),
                        (2, SelmetraWaveformID.TrendTraceReadingC, "TrendTraceReading3"),
                        (3, SelmetraWaveformID.TrendTraceReadingD, "TrendTraceReadingD"),
                    })
                    {
                        if (ReadingEnabled(readingIndex)
                            && GetActiveWaveform(waveformId, out var trending, false))
                        {
                            log.Verbose(waveformId.ToString());
                            dataCollector.AddDataValue(dataId, trending);
                            snapshotInfo.TimeStamp.Add(trending);
                        }

                        IncProgress();
                    }

                    if (!canceled)
                    {
                        dataCollector.DispatchDataPacket();
                    }

                    UpdateUIProgressBar(6, 6, false);

                    return true;
                }
                catch (Exception ex)
                {
                    log.Warning(ex, nameof(DownloadTrendSnapshot));
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a waveform-only logging packet with the given index and count: scope and
        /// persistence traces A to D, but no screen or setup. It returns early when canceled and
        /// dispatches only if no cancel arrived during the downloads.
        /// </summary>
        private void GetActiveLoggingSnapshot(int index, int count)
        {
            if (canceled)
            {
                return;
            }

            SelmetraSnapShotInfo snapshotInfo = new SelmetraSnapShotInfo(Info)
            {
                Logging = true,
                Replay = true,
                Count = count,
                Index = index
            };
            dataCollector.AddDataValue("SnapShotInfo", snapshotInfo);

            SelmetraWaveform waveform = null;

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceA, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformA", waveform);
                snapshotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceA, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformAPersistence", waveform);
                snapshotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceB, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformB", waveform);
                snapshotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceB, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformBPersistence", waveform);
                snapshotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceC, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformC", waveform);
                snapshotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceC, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformCPersistence", waveform);
                snapshotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.ScopeTraceD, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformD", waveform);
                snapshotInfo.TimeStamp.Add(waveform);
            }

            if (GetActiveWaveform(SelmetraWaveformID.PersistenceTraceD, out waveform, false))
            {
                dataCollector.AddDataValue("WaveformDPersistence", waveform);
                snapshotInfo.TimeStamp.Add(waveform);
            }

            if (!canceled)
            {
                dataCollector.DispatchDataPacket();
            }
        }

        /// <summary>
        /// Reads only the header block of stored setup number setupNumber into a new SelmetraSetup
        /// with that number and the current instrument type. It returns false when canceled, on a
        /// non-ack, a missing payload or a rejected header. Numbers below 1 throw.
        /// </summary>
        private bool GetStoredSetupHeader(int setupNumber, out SelmetraSetup setup)
        {
            setup = null;

            if (canceled)
            {
                return false;
            }

            bool result = false;
            string setupNumberStr = $"{setupNumber}";
            byte[] commandSetupNumberBytes = Encoding.UTF8.GetBytes(setupNumberStr);

            responseData = null;
            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug($"GetStoredSetupHeader({setupNumber})");
            }

            if (setupNumber > 0)
            {
                TAcknowledgeType response = HandleCommand(
                    new CommandFrame((int)SelmetraCommands.QueryStoredSetup, commandSetupNumberBytes));

                if ((response == TAcknowledgeType.Acknowledge)
                    && (responseData != null))
                {
                    setup = new SelmetraSetup() { Number = setupNumber, InstrumentType = instrumentType };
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
        /// Recalls stored setup setupNumber into the active slot. The number is sent as decimal
        /// text, and the result is true only on an ack.
        /// </summary>
        private bool RecallSetup(int setupNumber)
        {
            if (canceled)
            {
                return false;
            }

            bool result = false;
            string setupNumberStr = $"{setupNumber}";
            byte[] commandSetupNumberBytes = Encoding.UTF8.GetBytes(setupNumberStr);
            log.Debug($"{nameof(RecallSetup)}({setupNumber} START!!)");

            TAcknowledgeType response = HandleCommand(
                new CommandFrame(
                    (int)SelmetraCommands.RecallSetup,
                    commandSetupNumberBytes));
            log.Debug(($"{nameof(RecallSetup)}({setupNumber} END!! with result {response}"));


            if (response == TAcknowledgeType.Acknowledge)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Downloads the screen, the active setup and, when downloadWaveforms is set, the traces of
        /// each enabled channel into one packet. For each channel it takes the scope trace or else
        /// the trend trace, then the persistence and reference traces. Screen or setup failures do
        /// not stop the download. A ProgressMonitor drives the progress bar. Any exception, cancel
        /// included, is logged and gives false.
        /// </summary>
        private bool DownloadScopeSnapshot(
            bool downloadWaveforms,
            Action<SelmetraSetup> tweakSetup = null,
            Action<SelmetraSnapShotInfo> tweakInfo = null)
        {
            log.Debug($"{IdentificationEnum} DownloadSelectedSnapshot ------------------------------");

            try
            {
                ThrowIfCanceled();

                if (dataCollector is null)
                {
                    throw new Exception($"{nameof(dataCollector)} is null");
                }

                using (var progress = ProgressMonitor.Start(new ProgressBarSetter(controlCenter.EventControl, 5000)))
                {
                    // Progress is split into weighted segments: a timed segment of three seconds
                    // with weight 0.3, the screen download with 0.3, the setup step, and
                    // per-channel segments sharing 0.3 equally; two enabled channels get 0.15
                    // each.
                    var pt1 = progress.AddSegment(TimeSpan.FromSeconds(3), 0.3f);
                    var p1 = progress.AddSegment(0.3f);
                    var p3 = progress.AddSegment(null);

                    SourceChannelID[] channels;
                    IProgressSet[] ps;
                    if (downloadWaveforms)
                    {
                        // GetEnabledChannels is evaluated lazily; ToArray runs the on/off queries
                        // once here, so the segment count and the download loop see the same
                        // channel list.
                        channels = GetEnabledChannels().ToArray();
                        ps = channels.Select(_ => progress.AddSegment(0.3f / channels.Length)).ToArray();
                    }
                    else
                    {
                        channels = null;
                        ps = null;
                    }

                    SelmetraSnapShotInfo snapshotInfo = new SelmetraSnapShotInfo(Info);
                    if (tweakInfo != null)
                    {
                        tweakInfo(snapshotInfo);
                    }

                    dataCollector.AddDataValue("SnapShotInfo", snapshotInfo);

                    pt1.Start();
                    if (GetScreen(0, p1, out SelmetraScreen screen))
                    {
                        dataCollector.AddDataValue("Screen", screen);
                        snapshotInfo.TimeStamp.Add(screen);
                    }
                    pt1.Complete();
                    p1.SetProgress(1);

                    if (GetActiveSetup(out SelmetraSetup setup))
                    {
                        if (tweakSetup != null)
                        {
                            tweakSetup(setup);
                        }

                        dataCollector.AddDataValue("Setup", setup);
                        snapshotInfo.TimeStamp.Add(setup);
                    }

                    p3.SetProgress(1);

                    if (downloadWaveforms)
                    {
                        for (int i = 0; i < channels.Length; i++)
                        {

                            SourceChannelID id = channels[i];
                            IProgressSet p = ps[i];

                            // The trend trace is tried only when no scope trace was returned for
                            // this channel, so one channel never contributes both.
                            if (GetActiveWaveform(id.GetScopeTrace(), out SelmetraWaveform waveform, false, p))
                            {
                                dataCollector.AddDataValue(id.GetScopeTrace().GetDataId(), waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }
                            else if (GetActiveWaveform(id.GetTrendTrace(), out waveform, false, p))
                            {
                                dataCollector.AddDataValue(id.GetTrendTrace().GetDataId(), waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(id.GetPersistenceTrance(), out waveform, false, p))
                            {
                                dataCollector.AddDataValue(id.GetPersistenceTrance().GetDataId(), waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            if (GetActiveWaveform(id.GetReferenceTrance(), out waveform, false, p))
                            {
                                dataCollector.AddDataValue(id.GetReferenceTrance().GetDataId(), waveform);
                                snapshotInfo.TimeStamp.Add(waveform);
                            }

                            p.SetProgress(1);
                        }
                    }

                    if (!canceled)
                    {
                        dataCollector.DispatchDataPacket();
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(DownloadScopeSnapshot));
                return false;
            }
        }

        /// <summary>
        /// Parses the count reply as comma-separated integers; the text 12,3 gives count 12 and
        /// index 3. The result is true only when both fields parse. It returns false with both
        /// outputs 0 when canceled, on a non-ack or on a missing payload.
        /// </summary>
        private bool GetReplaySnapShotCount(out int count, out int index)
        {

            count = 0;
            index = 0;

            if (canceled)
            {
                return false;
            }

            bool result = false;
            char[] separator = new char[] { ',' };

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug("GetReplaySnapShotCount()");
            }


            responseData = null;
            TAcknowledgeType response = HandleCommand(new CommandFrame((int)SelmetraCommands.QueryActiveReplayScreenCount));

            if ((response == TAcknowledgeType.Acknowledge) && (responseData != null))
            {
                string[] sample = (Encoding.UTF8.GetString(responseData)).Split(separator);

                if (sample != null)
                {
                    result = int.TryParse(
                        sample[0],
                        NumberStyles.Any,
                        CustomFormatProvider.NumberFormat,
                        out count);

                    result &= int.TryParse(
                        sample[1],
                        NumberStyles.Any,
                        CustomFormatProvider.NumberFormat,
                        out index);
                }
            }

            return result;
        }

        /// <summary>
        /// Makes replay frame snapShotNumber active by sending it as decimal text. The throwing
        /// variant is used, so a cancel before or after the exchange raises
        /// OperationCanceledException into the replay download.
        /// </summary>
        private bool SetActiveReplaySnapShot(int snapShotNumber)
        {
            if (canceled)
            {
                return false;
            }

            bool result = false;

            string snapShotNumberStr = $"{snapShotNumber}";
            byte[] commandSetNumberBytes = Encoding.UTF8.GetBytes(snapShotNumberStr);


            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug($"{nameof(SetActiveReplaySnapShot)}({snapShotNumber})");
            }

            responseData = null;
            TAcknowledgeType response = HandleCommandThrowIfCancelled(
                new CommandFrame(
                    (int)SelmetraCommands.SetActiveReplayScreen,
                    commandSetNumberBytes));

            if (response == TAcknowledgeType.Acknowledge)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Announces an upload to reference slot waveformId, with the ID padded to two characters
        /// as in GetActiveWaveform. It returns true only on an ack and sends nothing when canceled.
        /// </summary>
        private bool PrepareDeviceForReferenceTrace(SelmetraWaveformID waveformId)
        {
            if (canceled)
            {
                return false;
            }

            string waveformIdStr = $"{(int)waveformId,2}";
            byte[] commandWaveformIdBytes = Encoding.UTF8.GetBytes(waveformIdStr);
            byte[] requestType = new byte[] { (byte)SelmetraWaveformRequestType.Value };

            log.Debug($"{nameof(PrepareDeviceForReferenceTrace)}({waveformId})");

            return HandleCommand(
                new CommandFrame(
                    (int)SelmetraCommands.ProgramWaveFormPrepare,
                    commandWaveformIdBytes,
                    requestType)) == TAcknowledgeType.Acknowledge;
        }

        /// <summary>
        /// Announces that the active setup is about to be programmed; ProgramActiveSetup sends the
        /// setup block only after this is acknowledged.
        /// </summary>
        private bool PrepareDeviceForProgrammingSetup()
        {
            if (canceled)
            {
                return false;
            }

            bool result = false;
            string setupNumberStr = $"{(int)SelmetraSetupType.Active}";
            byte[] commandSetupBytes = Encoding.UTF8.GetBytes(setupNumberStr);

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug($"{nameof(PrepareDeviceForProgrammingSetup)}");
            }

            if (HandleCommand(
                new CommandFrame(
                    (int)SelmetraCommands.ProgramSetupPrepare,
                    commandSetupBytes)) == TAcknowledgeType.Acknowledge)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Two-step upload into the active slot: prepare, then a block made of the characters # and
        /// 0 followed by the setup's ValueBlock. A cancel is logged and gives false, like any other
        /// failure, so callers cannot distinguish the two.
        /// </summary>
        private bool ProgramActiveSetup(SelmetraSetup setup)
        {
            try
            {
                ThrowIfCanceled();

                IDeque<byte> commandData = new Deque<byte>();

                if (!PrepareDeviceForProgrammingSetup())
                {
                    throw new Exception(nameof(PrepareDeviceForProgrammingSetup));
                }

                commandData.PushBack((byte)'#');
                commandData.PushBack((byte)'0');
                commandData.PushArray(setup.ValueBlock);

                CommandFrame command = new CommandFrame(
                    (int)SelmetraCommands.ProgramSetupBlock,
                    commandData.PopArray());

                TAcknowledgeType response = HandleCommand(command);

                if (response != TAcknowledgeType.Acknowledge)
                {
                    throw new Exception($"response {response}");
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                log.Error($"{nameof(ProgramActiveSetup)} canceled");

                return false;
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(ProgramActiveSetup));
                return false;
            }
        }

        /// <summary>
        /// Saves the current active setup into slot setupNumber, sent as decimal text. It returns
        /// true only on an ack and sends nothing when canceled.
        /// </summary>
        private bool SaveActiveSetup(int setupNumber)
        {
            if (canceled)
            {
                return false;
            }

            string setupNumberStr = $"{setupNumber}";
            byte[] commandSetupNumber = Encoding.UTF8.GetBytes(setupNumberStr);

            if (log.IsEnabled(LogEventLevel.Debug))
            {
                log.Debug($"{nameof(SaveActiveSetup)} {setupNumber}");
            }

            TAcknowledgeType response = HandleCommand(
                new CommandFrame(
                    (int)SelmetraCommands.SaveSetup,
                    commandSetupNumber));

            return response == TAcknowledgeType.Acknowledge;
        }

        /// <summary>
        /// Queries setting settingId with subsetting subSettingId, each sent as decimal text, and
        /// parses the integer reply. It returns false with value 0 when canceled, on a non-ack, a
        /// missing payload or unparsable text.
        /// </summary>
        private bool GetSettingValue(SelmetraSettingID settingId, int subSettingId, out int value)
        {
            value = 0;

            if (canceled)
            {
                return false;
            }

            bool result = false;

            string settingIdStr = $"{(int)settingId}";
            byte[] commandSettingBytes = Encoding.UTF8.GetBytes(settingIdStr);

            string subSettingIdStr = $"{subSettingId}";
            byte[] commandSubSettingBytes = Encoding.UTF8.GetBytes(subSettingIdStr);

            TAcknowledgeType response = HandleCommand(
                new CommandFrame(
                    (int)SelmetraCommands.QueryValue,
                    commandSettingBytes,
                    commandSubSettingBytes));

            if (response == TAcknowledgeType.Acknowledge)
            {
                if (responseData != null)
                {
                    // Removes the quoted ANS: marker before parsing, so a reply of "ANS:" in
                    // quotes followed by 1 parses as 1.
                    result = int.TryParse(
                        Encoding.UTF8.GetString(responseData).Replace("\"ANS:\"", string.Empty),
                        NumberStyles.Any,
                        CustomFormatProvider.NumberFormat,
                        out value);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Filters the four inputs through ChannelEnabled. The sequence is lazy, so each
        /// enumeration sends the setting queries again.
        /// </summary>
        private IEnumerable<SourceChannelID> GetEnabledChannels()
        {
            return new SourceChannelID[]
            {
                SourceChannelID.InputA,
                SourceChannelID.InputB,
                SourceChannelID.InputC,
                SourceChannelID.InputD,
            }.Where(ChannelEnabled);
        }

        /// <summary>
        /// A channel counts as enabled when its ChannelOnOff setting reads above 0. A failed query
        /// or a cancel counts as disabled.
        /// </summary>
        private bool ChannelEnabled(SourceChannelID channelId)
        {
            if (canceled)
            {
                return false;
            }

            bool result = false;
            if (GetSettingValue(
                SelmetraSettingID.ChannelOnOff,
                (int)channelId,
                out int state))
            {
                result = state > 0;
            }

            return result;
        }

        /// <summary>
        /// Same rule as ChannelEnabled for ReadingOnOff: a value above 0 means on, and a failed
        /// query or a cancel means off.
        /// </summary>
        private bool ReadingEnabled(int readingId)
        {
            if (canceled)
            {
                return false;
            }

            bool result = false;
            int state = 0;

            if (GetSettingValue(
                SelmetraSettingID.ReadingOnOff,
                readingId,
                out state))
            {
                result = state > 0;
            }

            return result;
        }

        /// <summary>
        /// Queries instrument property propertyId, sent as decimal text, and parses the integer
        /// reply. It returns false with value 0 when canceled, on a non-ack, a missing payload or
        /// unparsable text.
        /// </summary>
        private bool GetInstrumentProperty(SelmetraPropertyID propertyId, out int value)
        {
            value = 0;
            if (canceled)
            {
                return false;
            }

            bool result = false;

            string propertyIdStr = $"{(int)propertyId}";
            byte[] commandPropertyBytes = Encoding.UTF8.GetBytes(propertyIdStr);

            TAcknowledgeType response = HandleCommand(
                new CommandFrame(
                    (int)SelmetraCommands.QueryInstrument,
                    commandPropertyBytes));

            if (response == TAcknowledgeType.Acknowledge)
            {
                if (responseData != null)
                {
                    result = int.TryParse(
                        Encoding.UTF8.GetString(responseData),
                        NumberStyles.Any,
                        CustomFormatProvider.NumberFormat,
                        out value);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends a completed, hidden progress state of one out of one.
        /// </summary>
        private void HideProgressBar()
        {
            UpdateUIProgressBar(1, 1, false);
        }

        /// <summary>
        /// Raises a ProgressEvent for the device management subsystem. While a cancel is pending,
        /// the bar is always reported as hidden, whatever show was passed.
        /// </summary>
        private void UpdateUIProgressBar(int progressTotal, int progressActual, bool show)
        {
            if (canceled)
            {
                show = false;
            }

            ParameterEventArgs eventArgs = new ParameterEventArgs(
                new Progress(
                    progressTotal,
                    progressActual,
                    show,
                    true));

            controlCenter.EventControl.TriggerEvent(
                EventID.ProgressEvent.ToString(),
                SubsystemId.DeviceManagementSubsystem.ToString(),
                eventArgs);
        }

        /// <summary>
        /// Returns true as soon as IsConnected(true) succeeds. The first failure shows a
        /// Retry/Cancel dialog, and Retry loops. A second failure skips the dialog, sets Abort and
        /// shows an extra OK notice. If the user cancels at the first prompt, no notice appears.
        /// Both failure paths raise DeviceDisconnectedEvent and return false. It returns false at
        /// once when canceled on entry.
        /// </summary>
        private bool CheckConnection()
        {
            if (canceled)
            {
                return false;
            }

            bool result = true;
            try
            {
                var prompt = 0;
                int res;
                do
                {
                    if (IsConnected(true) || canceled)
                    {
                        return result;
                    }

                    ++prompt;
                    // prompt reaches 1 on the first failure and shows the dialog; on 2 or more,
                    // Abort is used without asking, so the user is prompted at most once per call.
                    res = prompt <= 1
                        ? (int)controlCenter.MessageControl.HandleMessage(
                            SubsystemId.DeviceManagementSubsystem.ToString(),
                            MessageID.InstrumentComNotAvailable.ToString(),
                            MessageButtons.RetryCancel,
                            MessageIcon.Information,
                            true)
                        : (int)MessageResult.Abort;
                } while (res == (int)MessageResult.Retry);

                if (prompt > 1)
                {
                    controlCenter.MessageControl.HandleMessage(
                        SubsystemId.DeviceManagementSubsystem.ToString(),
                        MessageID.InstrumentComNotAvailableCancel.ToString(),
                        MessageButtons.OK,
                        MessageIcon.Information,
                        true);
                }

                controlCenter.EventControl.TriggerEvent(
                    EventID.DeviceDisconnectedEvent.ToString(),
                    SubsystemId.DeviceManagementSubsystem.ToString(),
                    null);
                result = false;
            }
            catch (Exception ex)
            {
                log.Warning(ex, "Check connection failed");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Sends ArmTrigger to let the instrument run again after a hold. It returns true only on
        /// an ack. It returns false when canceled, so the replay cancel path clears the flag before
        /// calling it. Exceptions are logged, not thrown.
        /// </summary>
        private bool Run()
        {
            try
            {
                if (canceled)
                {
                    return false;
                }

                TAcknowledgeType rsp = HandleCommand(new CommandFrame((int)SelmetraCommands.ArmTrigger));
                if (rsp == TAcknowledgeType.Acknowledge)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(Run));
            }

            return false;
        }
    }
}
