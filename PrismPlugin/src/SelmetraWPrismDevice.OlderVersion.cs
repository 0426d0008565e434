namespace PrismPlugin
{
    using Selmetra.FTP;
    using Selmetra.TORRAFEN.BuildingBlocks.Collections;
    using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
    using Selmetra.TORRAFEN.BuildingBlocks.Customization;
    using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
    using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
    using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
    using Selmetra.TORRAFEN.BuildingBlocks.Identification;
    using Selmetra.TORRAFEN.BuildingBlocks.Logging;
    using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
    using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
    using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
    using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
    using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
    using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
    using Selmetra.TORRAFEN.DeviceManagement.Subsystem;
    using Selmetra.TORRAFEN.SubsystemControl.Classes;
    using Selmetra.TORRAFEN.SubsystemControl.Defines;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Selmetra.TORRAFEN.BuildingBlocks.Report;
    using System.IO;

    /// <summary>
    /// Represents the class describing the Selmetra W-Prism device.
    /// </summary>
    internal class SelmetraWPrismDevice : Device<byte>, ISelmetraDevice
    {
        #region Members

        /// <summary>
        /// The logger.
        /// </summary>
        private static ILogger log = Logger.GetLogger(2);

        /// <summary>
        /// The Data Collector.
        /// </summary>
        private IDataCollector<object> dataCollector;

        /// <summary>
        /// The ControlCenter.
        /// </summary>
        private IControlCenter controlCenter;

        /// <summary>
        /// The instrument protocol.
        /// </summary>
        private SelmetraWPrismProtocol protocol;

        /// <summary>
        /// The response data.
        /// </summary>
        private byte[] responseData;

        /// <summary>
        /// The UTC time.
        /// </summary>
        private byte[] utcTime = new byte[4];
        
        /// <summary>
        /// The UTC time as integer.
        /// </summary>
        private uint utcTimeI;

        /// <summary>
        /// The snapshot time stamp.
        /// </summary>
        private DateTime snapshotTimeStamp;

        /// <summary>
        /// Flag to indicate last block updated
        /// </summary>
        private bool lastBlock;

        /// <summary>
        /// Instrument type name
        /// </summary>
        private string intrumentType;

        /// <summary>
        /// Flag to supervise the status of cancel
        /// </summary>
        private bool cancelled;

        /// <summary>
        /// Flag the instrument hold status
        /// </summary>
        private bool instrumentHeld;


        /// <summary>
        /// Flag the need to adjust the timestamp before official software verison 1.0.0
        /// </summary>
        private bool useTimeStampAdjustment = true;


        #region Reference Trace
        /// <summary>
        /// The Deque class holds the Admin Block of the trace.
        /// </summary>
        private IDeque<byte> traceData = new Deque<byte>();

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SelmetraWPrismDevice(IDataCollector<object> dataCollector, SelmetraWPrismProtocol protocol, IControlCenter controlCenter)
            : base("SelmetraPrismDeviceW", protocol, controlCenter.MessageControl)
        {
            // The base constructor runs first and already reads controlCenter.MessageControl. A
            // null controlCenter therefore fails there, before this assertion is reached.
            Assert.NotNull(dataCollector, "DataCollector not specified");
            Assert.NotNull(protocol, "Protocol not specified");
            Assert.NotNull(controlCenter, "ControlCenter not specified");

            this.dataCollector = dataCollector;
            this.protocol = protocol;
            this.controlCenter = controlCenter;
        }

        #endregion

        #region ISelmetraDevice Members

        /// <summary>
        /// Detects the device capabilities.
        /// </summary>
        public void DetectCapabilities()
        {
            // Nothing to do
        }

        /// <summary>
        /// Checks if the specified device capability exists.
        /// </summary>
        /// <param name="capDescription">The capability description.</param>
        /// <returns>True if the specified capability is supported, otherwise false.</returns>
        public bool CheckCapability(string capDescription)
        {
            return false;
        }

        /// <summary>
        /// Gets or sets the instrument type name.
        /// </summary>
        public string InstrumentTypeName
        {
            get { return this.intrumentType; }
            set { this.intrumentType = value; }
        }

        /// <summary>
        /// Gets or sets the repeater.
        /// </summary>
        public ISelmetraDeviceRepeater Repeater { get; set; }

        /// <summary>
        /// Gets the X-division count of the device display.
        /// </summary>
        public int DeviceScreenXDivisions
        {
            get
            {
                return 12;
            }
        }

        /// <summary>
        /// Gets the Y-division count of the device display.
        /// </summary>
        public int DeviceScreenYDivisions
        {
            get
            {
                return 10;
            }
        }

        #endregion

        #region Device management features

        /// <summary>
        /// Detects the instrument.
        /// </summary>
        /// <returns>True if this instrument type is detected, otherwise false.</returns>
        public bool Detect()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Detect");
            }
            // Detection only checks that the port is open; no command is exchanged with the
            // instrument.
            bool result = this.Port.IsOpen();
            return result;

        }

        /// <summary>
        /// This instrument command, instructs the instrument into recording mode.
        /// </summary>
        /// <returns>True if the command was successful, otherwise false.</returns>
        public bool SendTriggerCommand()
        {
            bool result = true;

            if (log.IsDebugEnabled)
            {
                log.Debug("SendTriggerCommand");
            }
            // Every public operation locks on the instance, so only one command exchange with the
            // instrument runs at a time. Monitor locks are reentrant, so nested locking by
            // DownloadTrendPlotSnapshot and by GetInstrumentMode(…, false) cannot deadlock.
            lock (this)
            {
                try
                {
                    // responseData is cleared before commands so that callers can tell "no reply
                    // data" (null) from a reply left over by an earlier command.
                    this.responseData = null;

                    if (this.HandleCommand(new CommandFrame((long)CommandID.CommandTrigger)) != TAcknowledgeType.ACK)
                    {
                        result = false;
                    }



                }
                catch (Exception ex)
                {
                    log.Warning("SendTriggerCommand :: an exception was caught", ex);
                    result = false;
                }
            }

            return result;
        }


        /// <summary>
        /// Geta a fresh binary data block.
        /// Must be executed right after send trigger command and unmodified utcTime
        /// </summary>
        /// <param name="allInOneData"></param>
        /// <returns></returns>
        public bool GetWaveformData(ref byte[] allInOneData)
        {

            bool result = false;

            if (log.IsDebugEnabled)
            {
                log.Debug("GetWaveformData");
            }

            // Precondition: GetFreshSnapshotTime must have run just before. The query carries
            // utcTimeI as decimal text, e.g. 1500000000 is sent as "1500000000".
            string utcTimeSTR = String.Format("{0}", utcTimeI);

            if (this.HandleCommand(new CommandFrame((long)CommandID.CommandQueryWaveform, utcTimeSTR)) == TAcknowledgeType.ACK)
            {
                // The reply array is handed to the caller, and the field is cleared so that the
                // next command does not start from this reply.
                allInOneData = this.responseData;
                this.responseData = null;
                result = true;
            }

            return result;
        }



  
        /// <summary>
        /// Read the Admin Block of the Reference Trace from a well-formed block.
        /// The data block read is stored on the class traceData
        /// </summary>
        /// <returns>True if the extraction was done well, otherwise false.</returns>
        public bool ExtractTraceAdminBlock(byte[] binaryBlock, ref int offset)
        {

            //Make sure traceData is empty
            traceData.Clear();

            // Every admin block of a trace starts with the bytes '#', '0' and 0x80
            // followed by a value of a variable length
            if (binaryBlock[offset + 0] != '#' || binaryBlock[offset + 1] != '0' || binaryBlock[offset + 2] != '\x80')
                return false;

            //Move to the beginning of the length
            offset = offset + 3;

            ushort length = SelmetraDataConverter.BinToUShort(binaryBlock, offset);

            offset = offset + 2;

            // After the five header bytes the layout is: 17 bytes kept in traceData, a 14-byte
            // UTF-8 name, one byte skipped, then a newline skipped. A successful call moves offset
            // by 3 + 2 + 17 + 14 + 1 + 1 = 38. On a header mismatch the method returns before
            // offset moves, with traceData already cleared. There is no bounds check, so a buffer
            // shorter than offset + 38 throws IndexOutOfRangeException.
            for (int i = 0; i < 17; i++)
            {
                traceData.PushBack(binaryBlock[offset]);
                offset = offset + 1;
            }

            // Exactly 14 bytes are decoded, whatever they contain, so padding bytes become part of
            // the string.
            string traceName = System.Text.UTF8Encoding.UTF8.GetString(binaryBlock, offset, 14);

            offset = offset + 14;

            offset = offset + 1;

            //We had a '\n' (0x0a) character at this place in the message, we skip it
            offset = offset + 1;


            return true;
        }

        /// <summary>
        /// Read the Samples Block of the Reference Trace from a well-formed block.
        /// The data block read is stored on the class traceData
        /// </summary>
        /// <returns>True if the extraction was done well, otherwise false.</returns>
        public bool ExtractTraceSamplesBlock(byte[] binaryBlock, ref int offset)
        {
           
            //Make sure traceData is empty
            traceData.Clear();

            // Every samples block of a trace starts with the bytes '#', '0' and 0x81
            // followed by a value of a variable length
            if (binaryBlock[offset + 0] != '#' || binaryBlock[offset + 1] != '0' || binaryBlock[offset + 2] != '\x81')
                return false;

            // The header uses the same marker form as the admin block but with 0x81. With the two
            // length bytes and the one byte copied below, offset moves by 6 in total. Both
            // extractors share traceData, so calling one discards what the other stored.
            offset = offset + 3;

            ushort length = SelmetraDataConverter.BinToUShort(binaryBlock, offset);

            offset = offset + 2;

            traceData.PushBack(binaryBlock[offset + 0]);

            offset = offset + 1;


            return true;
        }


        /// <summary>
        /// Reads one ready-to-use raw recording buffer
        /// </summary>
        /// <param name="binaryBlock">The source buffer</param>
        /// <param name="offset">index on the source buffer.</param>
        /// <param name="timeStamp">The time stamp of the recording.</param>
        /// <param name="channelA">helps to identify the specific recording trace.</param>
        /// <returns>The decoded waveform, or null if the buffer cannot be decoded.</returns>
        public SelmetraPrismWaveForm ExtractWaveForm(byte[] binaryBlock, ref int offset, DateTime timeStamp, bool channelA = true)
        {

            // Channel A maps to WAVEFORM_ID_A and anything else to WAVEFORM_ID_B. The waveform
            // fixes the current useTimeStampAdjustment at construction, so GetFreshSnapshotTime
            // must run before this call to have any effect on it.
            SelmetraPrismWaveForm waveForm = new SelmetraPrismWaveForm(channelA ? SelmetraWaveformID.WAVEFORM_ID_A : SelmetraWaveformID.WAVEFORM_ID_B, useTimeStampAdjustment);

            if (waveForm.tracedecoding)
            {
                SelmetraWaveformID currentID = channelA ? SelmetraWaveformID.WAVEFORM_ID_A : SelmetraWaveformID.WAVEFORM_ID_B;

                log.Debug("SelmetraWPrismDevice::ExtractWaveForm - going extract data from " + currentID + " binaryBlock.Length=" + binaryBlock.Length + ". Initial offset is " + offset);
            }

            // offset is shared with the caller. On success it points past this channel's admin and
            // sample blocks, which is where DownloadSelectedSnapshot starts channel B. On failure
            // it stays where the decoder stopped, and null is returned.
            if (!waveForm.DecodeAdminAndSamplesData(binaryBlock, ref offset, timeStamp))
            {
                if (waveForm.tracedecoding)
                {
                    SelmetraWaveformID currentID = channelA ? SelmetraWaveformID.WAVEFORM_ID_A : SelmetraWaveformID.WAVEFORM_ID_B;
                    log.Debug("SelmetraWPrismDevice::ExtractWaveForm - data extraction from " + currentID + " FAILED. binaryBlock.Length=" + binaryBlock.Length + ". Last known offset is " + offset);
                }
                return null;
            }

            if (waveForm.tracedecoding)
            {
                SelmetraWaveformID currentID = channelA ? SelmetraWaveformID.WAVEFORM_ID_A : SelmetraWaveformID.WAVEFORM_ID_B;
                log.Debug("SelmetraWPrismDevice::ExtractWaveForm - data extraction from " + currentID + " SUCCEED. binaryBlock.Length=" + binaryBlock.Length + ". current offset is " + offset);
            }

            return waveForm;
        }

        /// <summary>
        /// Prepares the device to interchange data about its state
        /// </summary>
        public bool GetFreshSnapshotTime()
        {
            // The trigger is sent first, then the snapshot time is read. There is no lock in this
            // method; the callers in this class call it inside lock(this). If the trigger or the
            // time query fails, utcTimeI and snapshotTimeStamp keep their earlier values.
            bool result = true;
            try
            {
                this.responseData = null;

                if (log.IsDebugEnabled)
                {
                    log.Debug("SendTriggerCommand");
                }



                if (this.HandleCommand(new CommandFrame((long)CommandID.CommandTrigger)) != TAcknowledgeType.ACK)
                {
                    result = false;
                }

                // Get the Unix time
                if (result)
                {
                    // The time query is sent only after an acknowledged trigger; a failed trigger
                    // skips it and the method returns false.
                    if (this.HandleCommand(new CommandFrame((long)CommandID.CommandGetSnapShotTime)) != TAcknowledgeType.ACK)
                    {
                        result = false;
                    }
                    else
                    {
                        // The four reply bytes are joined as two hex digits each, first byte most
                        // significant, and read back as one unsigned 32-bit value. For example,
                        // bytes 0x5A, 0x1B, 0x2C, 0x3D give "5A1B2C3D" and then 0x5A1B2C3D. A
                        // reply shorter than four bytes throws here, and the catch below turns
                        // that into false.
                        string utcTimeSTR = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", this.responseData[0], this.responseData[1], this.responseData[2], this.responseData[3]);
                        // utcTimeI is what GetWaveformData, GetScreen, GetActiveSetup and
                        // GetActiveWaveform send as decimal text with their queries. Every later
                        // query therefore uses the value fixed here until this method runs again.
                        utcTimeI = Convert.ToUInt32(utcTimeSTR, 16);
                        uint snapshotID = utcTimeI;

                        // The value counts seconds from the Unix epoch in UTC.
                        snapshotTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        snapshotTimeStamp = snapshotTimeStamp.AddSeconds(utcTimeI);

                        // This overwrites the flag that SetupTimeStampFlagAdjustment derived from
                        // the software version. After each fresh snapshot the instrument clock
                        // decides: a stamp before the year 2016 turns the adjustment on, and any
                        // later stamp turns it off. Waveforms receive the flag in their
                        // constructor, so only those created after this call see the new value.
                        if (snapshotTimeStamp.Year < 2016)
                        {
                            useTimeStampAdjustment = true;
                        }
                        else
                        {
                            useTimeStampAdjustment = false;
                        }

                        String totalRecordingTimeHKCU = (string)Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Selmetra\\SelmetraView2\\DataPath", "TSD", null);

                        if (useTimeStampAdjustment)
                        {
                            // The year is replaced by the PC's current local year, while month,
                            // day and time of day are kept. The result has
                            // DateTimeKind.Unspecified instead of Utc. A stamp on 29 February
                            // throws here when the current year is not a leap year, and the catch
                            // makes the method return false with utcTimeI and the flag already
                            // updated.
                            snapshotTimeStamp = new DateTime(DateTime.Now.Year, snapshotTimeStamp.Month, snapshotTimeStamp.Day, snapshotTimeStamp.Hour, snapshotTimeStamp.Minute, snapshotTimeStamp.Second);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                log.Warning("SendTriggerCommand :: an exception was caught", ex);
                result = false;
            }

            return result;
        }



        /// <summary>
        /// Switch the instrument on.
        /// </summary>
        public void SwitchOn()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("SwitchOn");
            }
            lock (this)
            {

            }
        }

        /// <summary>
        /// Cancels the device command in progress
        /// </summary>
        public void Cancel()
        {
            // The flag is set before CancelCommand, so code returning from HandleCommand sees
            // cancelled and skips its SmartException. Most public entry points reset cancelled to
            // false, so Cancel affects only an operation already running.
            this.cancelled = true;
            this.CancelCommand();
            this.UpdateUIProgressBar(0, 0, false);
        }

        #endregion

        #region Setup and information download



        /// <summary>
        /// Gets the device identification information.
        /// </summary>
        /// <param name="selmetraId">The device identification information.</param>
        /// <returns>True if the device is detected, otherwise false.</returns>
        public bool GetIdentification(out SelmetraIdentification selmetraId)
        {
            cancelled = false;
            bool result = false;
            selmetraId = null;

            if (log.IsDebugEnabled)
            {
                log.Debug("GetIdentification");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        this.responseData = null;

                        TAcknowledgeType cmdResult = this.HandleCommand(new CommandFrame((long)CommandID.CommandIdentification));

                        if (cmdResult == TAcknowledgeType.ACK)
                        {
                            if (this.responseData != null)
                            {
                                selmetraId = new SelmetraWPrismIdentification();
                                // result comes from SetData, but Model is copied even when SetData
                                // reports false.
                                result = selmetraId.SetData(this.responseData);
                                this.intrumentType = selmetraId.Model;


                                // The software version decides the adjustment until the next
                                // GetFreshSnapshotTime overrides it from the snapshot year. A null
                                // version throws ArgumentNullException, which is caught below, so
                                // the call returns false with selmetraId already filled.
                                this.SetupTimeStampFlagAdjustment(selmetraId.SoftwareVersion);


                                log.Debug(String.Format("Model : {0}, SW Version : {1}", selmetraId.Model, selmetraId.SoftwareVersion));
                            }
                            else
                            {
                                // When cancelled, nothing is thrown and result stays false.
                                if (!cancelled)
                                {
                                    throw new SmartException("GetIdentification failed :: No response received", this);
                                }
                            }
                        }
                        else
                        {
                            if (!cancelled)
                            {
                                throw new SmartException(String.Format("GetIdentification failed :: Invalid command response", cmdResult.ToString()), this);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to GetIdentification :: an exception was caught", ex);
                        result = false;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Gets the interface download information.
        /// </summary>
        /// <returns>The interface download information.</returns>
        public string GetDownloadInterface()
        {
            string result = this.Port.Identification;
            int index = result.IndexOf(":");
            if (index > -1)
            {
                result = result.Substring(0, index);
            }
            result = "ftp://" + result + ";;.fvr;;";
            return result;
        }

        /// <summary>
        /// Gets the instrument mode.
        /// </summary>
        /// <param name="instrumentMode">The instrument mode.</param>
        /// <param name="external">Specifies whether the instrument mode needs to be checked.</param>
        /// <returns>True if the information was downloaded, otherwise false.</returns>
        public bool GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, bool external = true)
        {
            // external is false for calls from this class that already hold the lock and have
            // checked the connection. In that case cancelled is not reset, so a cancel of the
            // outer operation still applies.
            if (external)
            {
                this.cancelled = false;
            }

            bool result;
            instrumentMode = SelmetraInstrumentModeID.INSTRUMENT_MODE_UNKNOWN;

            if (log.IsDebugEnabled)
            {
                log.Debug("GetInstrumentMode");
            }

            lock (this)
            {

                if (external && (!this.CheckConnection()))
                {
                    return false;
                }
                int modeId;

                result = false;


                this.responseData = null;
                if (log.IsDebugEnabled)
                {
                    log.Debug("GetInstrumentMode()");
                }
                // The reply is cast to SelmetraInstrumentModeID without a range check, so an unknown
                // number becomes an undefined enum value, not INSTRUMENT_MODE_UNKNOWN.
                if (this.GetInstrumentProperty(SelmetraPropertyID.PROPERTY_ID_INSTRUMENT_STATE, out modeId))
                {
                    if (this.responseData != null)
                    {
                        instrumentMode = (SelmetraInstrumentModeID)modeId;
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(String.Format("Selmetra Instrument Mode : {0}", instrumentMode));
                        }
                        result = true;
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Gets all the measurements of the device.
        /// </summary>
        /// <param name="info">The measurements of the device.</param>
        /// <returns>True if the information was downloaded, otherwise false.</returns>
        public bool GetMeasurementInfo(out SelmetraMeasurementInfo info)
        {
            this.cancelled = false;
            bool result = false;
            info = null;
            if (log.IsDebugEnabled)
            {
                log.Debug("GetMeasurementInfo");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {

                        info = new SelmetraMeasurementInfo();
                        info.StandaloneChannels = false;

                        TAcknowledgeType cmdResult = this.HandleCommand(new CommandFrame((long)CommandID.CommandGetLiveReadings));
                        if (cmdResult == TAcknowledgeType.ACK)
                        {
                            char[] separators = { ',' };

                            int max = 3;

                            long sets;
                            long rem;

                            // If the reply carried no data, responseData is null and GetString
                            // throws ArgumentNullException, which the catch turns into false.
                            string data = System.Text.UTF8Encoding.UTF8.GetString(responseData);
                            string[] readings = data.Split(separators);

                            // The reply is a flat comma list read in triples: value,
                            // characteristic, unit. Fields after the last full triple are ignored;
                            // for example, 7 fields give sets = 2 and rem = 1.
                            sets = Math.DivRem((long)readings.Length, (long)max, out rem);

                            MeasurementReadingType reading;
                            string resolutionString;

                            int count = 0;

                            for (int i = 0; i < sets; i++)
                            {
                                reading = new MeasurementReadingType();

                                resolutionString = readings[count++];

                                // A value that is not empty and not numeric throws
                                // FormatException, and the catch makes the whole call return
                                // false. An empty value is passed over.
                                if (resolutionString != "")
                                {
                                    double val = double.Parse(resolutionString, NumberStyles.Any, CustomFormatProvider.NumberFormat);

                                }

                                // The first triple becomes reading 11 on source channel 1, and the
                                // second becomes reading 21 on channel 2. Triples after the second
                                // are given no Id or SourceChannel here.
                                if (i == 0)
                                {
                                    reading.Id = (SelmetraReadingID)int.Parse("11", NumberStyles.Any, CustomFormatProvider.NumberFormat);
                                    reading.SourceChannel = (SelmetraSourceChannelID)int.Parse("1", NumberStyles.Any, CustomFormatProvider.NumberFormat);
                                    // readings[i] with i == 0 is the value field of the first
                                    // triple, the same field that readings[i * max] picks for the
                                    // second. The exponent is read from three characters after
                                    // 'E'. For "1.23E-003", 'E' is at 4, Substring(7) is "03", and
                                    // Resolution is 10^-3 = 0.001. For "1.23E-3", Substring(7) is
                                    // empty, int.Parse throws, and the call returns false.
                                    // Math.Abs makes the exponent's sign irrelevant. Without 'E'
                                    // the resolution is 0.01.
                                    int lindex = readings[i].IndexOf("E");

                                    if (lindex > -1)
                                    {
                                        // resolution value is expressed as a power of 10,
                                        // the exponent portion only is expressed as "-x.xxE-y" convetion
                                        lindex = Math.Abs(int.Parse(readings[i].Substring(lindex + 3)));
                                        reading.Resolution = ((float)Math.Pow(10, -lindex));
                                    }
                                    else
                                    {
                                        reading.Resolution = 0.01F;
                                    }

                                }
                                else if (i == 1)
                                {
                                    reading.Id = (SelmetraReadingID)int.Parse("21", NumberStyles.Any, CustomFormatProvider.NumberFormat);
                                    reading.SourceChannel = (SelmetraSourceChannelID)int.Parse("2", NumberStyles.Any, CustomFormatProvider.NumberFormat);
                                    // This is the same rule as above, applied to field 3, the
                                    // value of the second triple.
                                    int lindex = readings[i * max].IndexOf("E");

                                    if (lindex > -1)
                                    {
                                        // resolution value is expressed as a power of 10,
                                        // the exponent portion only is expressed as "-x.xxE-y" convetion
                                        lindex = Math.Abs(int.Parse(readings[i * max].Substring(lindex + 3)));
                                        reading.Resolution = ((float)Math.Pow(10, -lindex));
                                    }
                                    else
                                    {
                                        reading.Resolution = 0.01F;
                                    }
                                }
                                reading.Active = true;

                                // count moves by three per triple (value, characteristic, unit),
                                // so at the top of each pass it equals 3 * i.
                                resolutionString = readings[count++];
                                // Characteristic and unit must be plain integers. They are cast to
                                // their enums without a range check, and a non-numeric field
                                // aborts the call through the catch.
                                reading.Characteristic = (SelmetraCharacteristicID)int.Parse(resolutionString, NumberStyles.Any, CustomFormatProvider.NumberFormat);

                                resolutionString = readings[count++];
                                reading.Unit = (SelmetraUnitID)int.Parse(resolutionString, NumberStyles.Any, CustomFormatProvider.NumberFormat);

                                reading.Presentation = (SelmetraPresentationID)int.Parse("0", NumberStyles.Any, CustomFormatProvider.NumberFormat);

                                info.ReadingList.Add(reading);
                            }


                            result = true;
                        }
                        else
                        {

                            if (!cancelled)
                            {
                                throw new SmartException(String.Format("DownloadMeasurementInfo failed :: invalid command response {0}", cmdResult.ToString()), this);
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to DownloadMeasurementInfo :: an exception was caught", ex);
                        result = false;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Gets all the active channels information from the device.
        /// </summary>
        /// <param name="info">The information about the device channels.</param>
        /// <returns>True if the information was downloaded, otherwise false.</returns>
        public bool GetChannelInfo(out SelmetraChannelInfo info)
        {
            this.cancelled = false;

            bool result = false;
            info = null;
            if (log.IsDebugEnabled)
            {
                log.Debug("GetChannelInfo");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        info = new SelmetraChannelInfo();

                        int total = 4;
                        int actual = 0;
                        SelmetraWaveform waveform = null;

                        // Progress has four steps. actual++ passes the old value, so the updates
                        // report 0, 0, 1, 2, and the final hidden update reports 3.
                        this.UpdateUIProgressBar(total, actual, true);

                        // Channel A is not queried; it is reported as a new TraceInfoType stamped
                        // with the PC's local time.
                        if (this.ChannelEnabled(0))
                        {
                            waveform = new SelmetraPrismWaveForm(SelmetraWaveformID.WAVEFORM_ID_A, useTimeStampAdjustment);
                            TraceInfoType traceInfo = new TraceInfoType();
                            traceInfo.TimeStamp = System.DateTime.Now;
                            waveform.TraceInfo = traceInfo;
                            info.ChannelA = waveform.TraceInfo;
                        }


                        this.UpdateUIProgressBar(total, actual++, true);

                        if (this.ChannelEnabled(1) && this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B, out waveform, true))
                        {
                            info.ChannelB = waveform.TraceInfo;

                        }

                        this.UpdateUIProgressBar(total, actual++, true);


                        this.UpdateUIProgressBar(total, actual++, true);

                        this.UpdateUIProgressBar(total, actual, false);

                        result = true;
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to GetChannelInfo :: an exception was caught", ex);
                        result = false;
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Gets all stored setup information.
        /// </summary>
        /// <param name="info">The information about what is stored in the device.</param>
        /// <param name="all">Specifies whether all setup information will be downloaded.</param>
        /// <returns>True if the information was downloaded, otherwise false.</returns>
        public bool GetSetupInfo(out SelmetraSetupStoreInfo info, bool all)
        {
            this.cancelled = false;

            bool result = false;
            info = null;
            if (log.IsDebugEnabled)
            {
                log.Debug("GetSetupInfo");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        int deepSetupCount = 0;
                        int setupCount = 0;

                        info = new SelmetraSetupStoreInfo();

                        info.CanOpenAllStored = false;
                        // Both counts are zero here, so total is 0, SetupsTotal reports 0, and the
                        // loop does not run. Numbering starts at 1 because GetStoredSetupHeader
                        // rejects 0.
                        int total = deepSetupCount;
                        if (all)
                        {
                            total += setupCount;
                        }

                        info.SetupsTotal = total;
                        this.UpdateUIProgressBar(total, 0, true);

                        SelmetraSetup setup = null;

                        for (int i = 1; i <= total; i++)
                        {
                            // A cancel stops the loop; setups already added stay in info, and the
                            // result is still true.
                            if (cancelled)
                            {
                                break;
                            }

                            if (this.GetStoredSetupHeader(i, out setup))
                            {
                                info.AddSetup(i, setup);
                            }

                            this.UpdateUIProgressBar(total, i, true);
                        }

                        this.UpdateUIProgressBar(total, total, false);

                        result = true;
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to GetSetupInfo :: an exception was caught", ex);
                        result = false;
                    }
                }

            }

            return result;
        }


        #endregion

        #region Download features

        /// <summary>
        /// Starts the waveform logging.
        /// </summary>
        /// <returns>True if the logging was started, otherwise false.</returns>
        public bool StartWaveformLogging()
        {
            this.cancelled = false;
            bool result = false;
            if (log.IsDebugEnabled)
            {
                log.Debug("StartWaveformLogging");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.INSTRUMENT_MODE_UNKNOWN;
                        // If this query fails, modeId stays UNKNOWN, and logging continues as in
                        // an accepted mode.
                        this.GetInstrumentMode(out modeId, false);

                        // Record and trend modes are refused with a message and false; FFT mode is
                        // refused likewise below.
                        if (modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_METER_TREND_PLOT ||
                            modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_TREND_PLOT ||
                            modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_SCOPE_RECORD)
                        {
                            this.controlCenter.MessageControl.ReportMessage(DeviceManagementSubsystem.SubsystemID, MessageID.MESSAGE_NOT_AVAILABLE_IN_RECORD_MODE.ToString(), true);
                            return false;
                        }

                        if (modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_FFT)
                        {
                            this.controlCenter.MessageControl.ReportMessage(DeviceManagementSubsystem.SubsystemID, MessageID.MESSAGE_NOT_AVAILABLE_IN_FFT_MODE.ToString(), true);
                            return false;
                        }

                        SelmetraSnapShotInfo info =
                            new SelmetraSnapShotInfo
                            {
                                Logging = true,
                                Replay = true,
                                Count = -1,
                                Index = 0,
                                First = true
                            };

                        this.dataCollector.AddDataValue("SnapShotInfo", info);

                        SelmetraScreen screen = null;
                        // The queries below send the utcTimeI left by the last
                        // GetFreshSnapshotTime, because this method does not fetch a fresh one.
                        if (this.GetScreen(0, out screen))
                        {
                            this.dataCollector.AddDataValue("Screen", screen);

                            SelmetraSetup setup = null;
                            if (this.GetActiveSetup(out setup))
                            {
                                this.dataCollector.AddDataValue("Setup", setup);
                                setup.TimeStamp = screen.TimeStamp;
                                info.TimeStamp = screen.TimeStamp;

                                SelmetraWaveform waveForm = null;
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_A, out waveForm))
                                {
                                    this.dataCollector.AddDataValue("WaveformA", waveForm);
                                }
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_A_PERSISTENCE, out waveForm))
                                {
                                    this.dataCollector.AddDataValue("WaveformAPersistence", waveForm);
                                }
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B, out waveForm))
                                {
                                    this.dataCollector.AddDataValue("WaveformB", waveForm);
                                }
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B_PERSISTENCE, out waveForm))
                                {
                                    this.dataCollector.AddDataValue("WaveformBPersistence", waveForm);
                                }
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_C, out waveForm))
                                {
                                    this.dataCollector.AddDataValue("WaveformC", waveForm);
                                }
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_C_PERSISTENCE, out waveForm))
                                {
                                    this.dataCollector.AddDataValue("WaveformCPersistence", waveForm);
                                }
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_D, out waveForm))
                                {
                                    this.dataCollector.AddDataValue("WaveformD", waveForm);
                                }
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_D_PERSISTENCE, out waveForm))
                                {
                                    this.dataCollector.AddDataValue("WaveformDPersistence", waveForm);
                                }

                                // The first packet holds the screen, setup and all traces.
                                // GetActiveLoggingSnapshot then builds and dispatches a second
                                // packet with Index and Count set to -1.
                                this.dataCollector.DispatchDataPacket();

                                this.GetActiveLoggingSnapshot(-1, -1);
                            }
                        }

                        // Once the mode check has passed, the result is true even when the screen
                        // or setup fetch failed.
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to StartWaveformLogging :: an exception was caught", ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Starts the data logging.
        /// </summary>
        /// <returns>True if the logging was started, otherwise false.</returns>
        public bool StartDataLogging()
        {
            this.cancelled = false;
            bool result = false;
            if (log.IsDebugEnabled)
            {
                log.Debug("StartDataLogging");
            }

            lock (this)
            {
                // The fresh snapshot time is taken before the connection check, so a disconnected
                // device returns false here without the retry prompt.
                if (!this.GetFreshSnapshotTime())
                {
                    return false;
                }

                if (this.CheckConnection())
                {
                    try
                    {
                        SelmetraSnapShotInfo info =
                            new SelmetraSnapShotInfo
                            {
                                Logging = true,
                                Replay = false,
                                Count = -1,
                                Index = 0,
                                First = true
                            };

                        this.dataCollector.AddDataValue("SnapShotInfo", info);

                        SelmetraScreen screen = null;
                        // screen and setup are null only after a cancel at the start of those
                        // calls. In that case the time stamp lines below throw, and the catch
                        // returns false.
                        this.GetScreen(0, out screen);
                        this.dataCollector.AddDataValue("Screen", screen);

                        SelmetraSetup setup = null;
                        this.GetActiveSetup(out setup);
                        this.dataCollector.AddDataValue("Setup", setup);

                        setup.TimeStamp = screen.TimeStamp;
                        info.TimeStamp = screen.TimeStamp;

                        // When cancelled, nothing is dispatched but result is still true.
                        if (!cancelled)
                        {
                            this.dataCollector.DispatchDataPacket();
                        }

                        result = true;
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to StartDataLogging :: an exception was caught", ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the list of reports stored in the device.
        /// </summary>
        /// <returns>The reports list; empty, reports are not supported.</returns>
        public string DownloadYorktownReportsList()
        {
            return "";
        }

        /// <summary>
        /// Downloads the specified reports from the device.
        /// </summary>
        /// <param name="reportsArray">The reports to download.</param>
        /// <param name="items">The downloaded reports.</param>
        /// <returns>Always false, reports are not supported.</returns>
        public bool DownloadYorktownReports(string reportsArray, out ReportItem[] items)
        {
            items = null;
            return false;
        }

        /// <summary>
        /// Downloads the specified recording files from the device into the temporary folder.
        /// </summary>
        /// <param name="filesToOpen">The remote files to download.</param>
        /// <returns>The local paths of the downloaded files.</returns>
        public List<string> DownloadRecording(List<string> filesToOpen)
        {
            List<string> result = new List<string>();
            SimpleFTPClient ftpClient = new SimpleFTPClient();

            string host = this.Port.Identification;
            int index = host.IndexOf(":");
            if (index > -1)
            {
                host = host.Substring(0, index);
            }

            ftpClient.Host = "ftp://" + host;
            ftpClient.Username = "";
            ftpClient.Password = "";

            // The temp folder is deleted recursively on every call, so files from an earlier
            // download are gone. An IOException or UnauthorizedAccessException here is not caught
            // and reaches the caller.
            if (Directory.Exists(LocationID.CommonFolderTemp))
            {
                log.Debug("SelmetraWPrismDevice-DownloadRecording - Initial Directory.Delete " + LocationID.CommonFolderTemp);
                log.Debug("Directory.Delete " + LocationID.CommonFolderTemp);
                Directory.Delete(LocationID.CommonFolderTemp, true);
            }

            Directory.CreateDirectory(LocationID.CommonFolderTemp);

            foreach (string file in filesToOpen)
            {
                string localFolder = LocationID.CommonFolderTemp;
                // For example, "/rec/day1/run.fvr" splits into "", "rec", "day1", "run.fvr". That
                // gives remoteFolder "/rec/day1", localFolder temp\day1, and a returned path of
                // temp\day1\run.fvr. Only the last folder name is used locally, so remote folders
                // with the same last name share one local folder.
                string[] parts = file.Split(new char[] { '/' });
                string remoteFolder = "";

                // Segment 0 is skipped; with a leading '/' it is the empty string. Empty segments
                // from "//" are dropped.
                for (int i = 1; i < parts.Length - 1; i++)
                {
                    if (parts[i] != "")
                    {
                        remoteFolder = remoteFolder + "/" + parts[i];
                    }
                }

                // A name without '/' goes straight into the temp folder with an empty
                // remoteFolder.
                if (parts.Length > 1)
                {
                    localFolder = Path.Combine(LocationID.CommonFolderTemp, parts[parts.Length - 2]);
                    Directory.CreateDirectory(localFolder);
                }

                result.Add(localFolder + "\\" + parts[parts.Length - 1]);
                // The whole remote folder is downloaded, while the returned list names only the
                // requested file. This method takes no lock and does no connection check.
                ftpClient.DownloadDirectoryFiles(localFolder, remoteFolder, null);
            }

            return result;
        }

        /// <summary>
        /// Downloads the active snapshot.
        /// </summary>
        /// <returns>True if the snapshot was downloaded, otherwise false.</returns>
        public bool DownloadActiveSnapshot()
        {
            this.cancelled = false;
            bool result = false;
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadActiveSnapshot");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        // The mode is set to scope here rather than queried, so the first branch
                        // is taken.
                        SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.INSTRUMENT_MODE_SCOPE;

                        if (modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_SCOPE ||
                            modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_SCOPE_RECORD ||
                            modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_FFT)
                        {
                            SelmetraSetup setup = null;
                            // The snapshot uses a progress range of 6 starting at 0, and the bar
                            // is hidden at 6 of 6 afterward.
                            result = this.DownloadSelectedSnapshot(true, modeId, ref setup, 6, 0);
                            this.UpdateUIProgressBar(6, 6, false);
                        }
                        else if (modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_METER_TREND_PLOT ||
                                 modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_TREND_PLOT)
                        {
                            result = this.DownloadTrendPlotSnapshot();
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to DownloadActiveSnapshot :: an exception was caught", ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads the replay snapshots.
        /// </summary>
        /// <returns>True if the snapshots were downloaded, otherwise false.</returns>
        public bool DownloadReplaySnapshot()
        {
            this.cancelled = false;
            bool result = false;
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadReplaySnapshot");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.INSTRUMENT_MODE_UNKNOWN;
                        this.GetInstrumentMode(out modeId, false);

                        // Replay is offered only in scope mode. An unknown mode from a failed
                        // query also gets the "replay not available" message.
                        if (modeId == SelmetraInstrumentModeID.INSTRUMENT_MODE_SCOPE)
                        {
                            // Hold freezes the display first. Run always returns false and its
                            // result is not checked, so after the download the instrument stays as
                            // Hold left it.
                            if (this.Hold())
                            {
                                SelmetraSnapShotInfo snapShotInfo = null;
                                result = this.DownloadReplaySnapshot(out snapShotInfo);
                                this.Run();
                            }
                        }
                        else
                        {
                            this.controlCenter.MessageControl.ReportMessage(DeviceManagementSubsystem.SubsystemID, MessageID.MESSAGE_REPLAY_NOT_AVAILABLE.ToString(), true);
                            result = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to DownloadReplaySnapshot :: an exception was caught", ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads a stored snapshot.
        /// </summary>
        /// <param name="snapshotNumber">The number of the stored snapshot.</param>
        /// <returns>True if the snapshot was downloaded, otherwise false.</returns>
        public bool DownloadStoredSnapshot(int snapshotNumber)
        {
            this.cancelled = false;
            bool result = false;
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadStoredSnapshot");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        int setupCount;
                        if (this.GetInstrumentProperty(SelmetraPropertyID.PROPERTY_ID_NO_OF_SETUPS, out setupCount))
                        {
                            // Numbers past the regular setup count are moved into the range from
                            // 1000 upward. For example, with 10 setups, snapshot 12 becomes 12 -
                            // 10 + 1000 = 1002. Such numbers are still recalled, but are then
                            // rejected with the "deep memory" exception.
                            if (snapshotNumber > setupCount)
                            {
                                snapshotNumber = snapshotNumber - setupCount + 1000;
                            }

                            SelmetraSetup lastSetup = null;
                            // The current setup is read first and programmed back at the end,
                            // because RecallSetup changes the active setup. Other exceptions thrown
                            // in between jump to the catch and skip that restore.
                            this.GetActiveSetup(out lastSetup);

                            if (this.RecallSetup(snapshotNumber))
                            {
                                if (snapshotNumber < 1000)
                                {
                                    SelmetraInstrumentModeID modeId = SelmetraInstrumentModeID.INSTRUMENT_MODE_UNKNOWN;
                                    this.GetInstrumentMode(out modeId, false);

                                    // The new setup carries only number and instrument type.
                                    // DownloadSelectedSnapshot copies the active value block into
                                    // it, and the snapshot takes its time stamps from this setup.
                                    SelmetraSetup setup = new SelmetraSetup(snapshotNumber, this.intrumentType);
                                    result = this.DownloadSelectedSnapshot(false, modeId, ref setup, 6, 0);
                                    this.UpdateUIProgressBar(6, 6, false);
                                }
                                else
                                {
                                    this.ProgramActiveSetup(lastSetup);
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

                            this.ProgramActiveSetup(lastSetup);
                        }
                        else
                        {
                            if (!cancelled)
                            {
                                throw new SmartException("DownloadStoredSnapshot failed :: unable to get instrument property", this);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to DownloadStoredSnapshot :: an exception was caught", ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads a snapshot from the waveform logging buffer.
        /// </summary>
        /// <param name="index">The start index.</param>
        /// <param name="count">The count.</param>
        /// <returns>False if the device is not connected or an exception was caught, otherwise true.</returns>
        public bool DownloadWaveformLoggingSnapshot(int index, int count)
        {
            this.cancelled = false;
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadWaveformLoggingSnapshot");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        this.GetActiveLoggingSnapshot(index, count);
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to DownloadWaveformLoggingSnapshot :: an exception was caught", ex);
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
        /// Downloads the values of the specified readings.
        /// </summary>
        /// <param name="readingId">The reading ids.</param>
        /// <param name="readingValue">The reading values.</param>
        /// <returns>True if the values were downloaded, otherwise false.</returns>
        public bool DownloadValues(SelmetraReadingID[] readingId, out double[] readingValue)
        {
            // Null or empty id arrays are rejected before the lock is taken.
            Assert.NotNull(readingId, null);
            Assert.IsPositive(readingId.Length, null);

            this.cancelled = false;
            bool result = false;
            readingValue = null;
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadValues");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        readingValue = new double[readingId.Length];

                        int[] prismIds = Array.ConvertAll<SelmetraPrismReadingIDs, int>(
                            Array.ConvertAll<SelmetraReadingID, SelmetraPrismReadingIDs>(readingId, SelmetraPrismReadingConvert.GetFromReadingID),
                            value => (int)value);
                        string ids = string.Join<int>(",", prismIds);
                        byte[] dato = System.Text.UTF8Encoding.UTF8.GetBytes(ids);

                        if (this.HandleCommand(new CommandFrame((long)CommandID.CommandGetLiveReadings)) == TAcknowledgeType.ACK)
                        {
                            if (this.responseData != null)
                            {
                                string[] readings = System.Text.UTF8Encoding.UTF8.GetString(this.responseData).Split(new char[] { ',' });
                                long max = 3;
                                long rem;
                                long sets = Math.DivRem((long)readings.Length, max, out rem);

                                result = true;

                                // sets > 0 needs only three fields. Reading B and the two-value
                                // case also read index 3, so a reply of three fields throws
                                // IndexOutOfRangeException and the call returns false.
                                if (sets > 0)
                                {
                                    // A single id other than READING_ID_A_1 or READING_ID_B_1, or
                                    // three or more ids, leaves the values at 0 with result true.
                                    // Unparsable fields become NaN.
                                    if (readingId.Length == 1)
                                    {
                                        if (readingId[0] == SelmetraReadingID.READING_ID_A_1)
                                        {
                                            if (!double.TryParse(readings[0], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[0]))
                                            {
                                                readingValue[0] = double.NaN;
                                            }
                                        }
                                        else if (readingId[0] == SelmetraReadingID.READING_ID_B_1)
                                        {
                                            if (!double.TryParse(readings[3], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[0]))
                                            {
                                                readingValue[0] = double.NaN;
                                            }
                                        }
                                        result = true;
                                    }
                                    else if (readingId.Length == 2)
                                    {
                                        // With two ids, a slot asking for B gets the second value
                                        // and a slot asking for A gets the first value.
                                        if (!double.TryParse(readings[readingId[0] == SelmetraReadingID.READING_ID_B_1 ? 3 : 0], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[0]))
                                        {
                                            readingValue[0] = double.NaN;
                                        }
                                        if (!double.TryParse(readings[readingId[1] == SelmetraReadingID.READING_ID_A_1 ? 0 : 3], NumberStyles.Any, CustomFormatProvider.NumberFormat, out readingValue[1]))
                                        {
                                            readingValue[1] = double.NaN;
                                        }
                                        result = true;
                                    }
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
                    catch (Exception ex)
                    {
                        log.Warning("Unable to DownloadValues :: an exception was caught", ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads the active screen.
        /// </summary>
        /// <param name="screen">The downloaded screen.</param>
        /// <returns>True if the screen was downloaded, otherwise false.</returns>
        public bool DownloadActiveScreen(out SelmetraScreen screen)
        {
            this.cancelled = false;
            bool result = false;
            screen = null;
            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadActiveScreen");
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {
                        result = this.GetActiveScreen(out screen);
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to DownloadActiveScreen :: an exception was caught", ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        #endregion

        #region Upload features

        /// <summary>
        /// Uploads a reference trace into the instrument memory.
        /// </summary>
        /// <param name="waveformId">The reference trace id.</param>
        /// <param name="waveform">The recording buffer.</param>
        /// <returns>True if the upload was successful, otherwise false.</returns>
        public bool UploadReferenceWaveform(SelmetraWaveformID waveformId, SelmetraWaveform waveform)
        {

            this.cancelled = false;

            bool result = false;
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("UploadReferenceWaveform({0})", waveformId));
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {

                        // The trigger, the snapshot time and the waveform query must run back to
                        // back in this order, because GetWaveformData sends the utcTimeI that
                        // GetFreshSnapshotTime just set.
                        if (!GetFreshSnapshotTime())
                            return false;


                        byte[] activeTraceDataBlob = null;

                        if (!GetWaveformData(ref activeTraceDataBlob))
                            return false;


                        if (waveformId == SelmetraWaveformID.WAVEFORM_ID_REFERENCE_A ||
                            waveformId == SelmetraWaveformID.WAVEFORM_ID_REFERENCE_B)
                        {
                            int offset = 0;

                            SelmetraWaveform reference;

                            // The first trace of the active recording is decoded from offset 0,
                            // stamped with the snapshot time, and used as the source of the
                            // reference.
                            reference = ExtractWaveForm(activeTraceDataBlob, ref offset, this.snapshotTimeStamp);

                            // Only REFERENCE_A continues. REFERENCE_B, like a failed decode, ends
                            // in the "invalid waveform" exception below, which is suppressed when
                            // cancelled and then leaves result false.
                            if (reference != null && waveformId == SelmetraWaveformID.WAVEFORM_ID_REFERENCE_A)
                            {
                                byte[] sampleBlock;

                                // When the conversion reports false, nothing is sent and no
                                // exception is raised, so the method returns false silently.
                                if (reference.ConvertToReferenceWaveform(out sampleBlock))
                                {
                                    IDeque<byte> completeTraceDataBlob = new Deque<byte>();

                                    //
                                    // The complete trace data blob consists of two blocks.
                                    //
                                    // BLOCK #1 begins by a five byte descriptor
                                    // followed by the recording meta data and its checksum
                                    // 
                                    completeTraceDataBlob.PushBack((byte)'#');
                                    completeTraceDataBlob.PushBack((byte)'0');
                                    completeTraceDataBlob.PushBack((byte)'\x80');

                                    // The length goes out as two bytes from
                                    // SelmetraDataConverter.UInt16ToBin. The ushort cast wraps a
                                    // block of 65536 bytes or more, e.g. 65540 bytes give a length
                                    // of 4.
                                    ushort singleBlockLength = (ushort)(reference.RawTraceAdminBlock.Length);

                                    ushort chksum = 0;
                                    byte[] dato;

                                    SelmetraDataConverter.UInt16ToBin(singleBlockLength, out dato);
                                    completeTraceDataBlob.PushArray(dato);

                                    // The checksum is the plain byte sum modulo 65536, wrapped by
                                    // the ushort cast. For example, bytes 0xFF, 0xFF, 0x03 sum to
                                    // 513, which is 0x0201.
                                    foreach (byte b in reference.RawTraceAdminBlock)
                                    {
                                        chksum = (ushort)(chksum + b);
                                    }

                                    completeTraceDataBlob.PushArray(reference.RawTraceAdminBlock);

                                    byte[] chksumBTS;

                                    SelmetraDataConverter.UInt16ToBin(chksum, out chksumBTS);
                                    completeTraceDataBlob.PushArray(chksumBTS);

                                    //
                                    // BLOCK #2 begins by a five byte descriptor
                                    // followed by the recording sample data and its checksum
                                    // 

                                   
                                    completeTraceDataBlob.PushBack((byte)'#');
                                    completeTraceDataBlob.PushBack((byte)'0');
                                    completeTraceDataBlob.PushBack((byte)'\x81');

                                    singleBlockLength = (ushort)(reference.RawTraceDataBlock.Length);
                                    // chksum is reused from block 1 and must restart at zero, or
                                    // the sample checksum would include the admin bytes.
                                    chksum = 0;
                                    SelmetraDataConverter.UInt16ToBin(singleBlockLength, out dato);
                                    completeTraceDataBlob.PushArray(dato);

                                    byte temp;

                                    // The sample checksum follows the same wrapping byte-sum rule,
                                    // over the bytes of sampleBlock.
                                    foreach (byte b in sampleBlock)
                                    {
                                        temp = b;
                                        completeTraceDataBlob.PushBack(temp);
                                        chksum = (ushort)(chksum + temp);
                                    }

                                    SelmetraDataConverter.UInt16ToBin(chksum, out chksumBTS);
                                    completeTraceDataBlob.PushArray(chksumBTS);

                                    completeTraceDataBlob.PopArray();

                                    TAcknowledgeType cmdResult2;

                                    cmdResult2 = this.HandleCommand(new CommandFrame((long)CommandID.CommandProgramWaveformBlock, activeTraceDataBlob));
                                    result = (cmdResult2 == TAcknowledgeType.ACK);

                                    // Upload the buffer to the instrument
                                    if (result)
                                    {
                                        // Transmission passed
                                        result = true;

                                        if (log.IsDebugEnabled)
                                        {
                                            log.Debug(System.String.Format("UploadReferenceWaveform {0} succeeded", waveformId));
                                        }
                                    }
                                    else
                                    {
                                        if (!cancelled)
                                        {
                                            throw new SmartException(System.String.Format("UploadReferenceWaveform {0} failed :: Invalid command response {1}", waveformId, cmdResult2.ToString()), this);
                                        }
                                    }


                                }
                            }
                            else
                            {
                                if (!cancelled)
                                {
                                    throw new SmartException(System.String.Format("UploadReferenceWaveform {0} failed :: invalid wavefrom", waveformId), this);
                                }
                            }

                        }
                        else
                        {
                            if (!cancelled)
                            {
                                throw new SmartException(System.String.Format("UploadReferenceWaveform failed :: not a reference trace", waveformId), this);
                            }
                        }
                        

                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to UploadReferenceWaveform :: an excpetion was caught", ex);
                        result = false;
                    }
                }
            }
            return result;
        }


        public bool UploadSetup(int setupNumber, SelmetraSetup setup)
        {
            this.cancelled = false;
            bool result = false;
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("UploadSetup {0}", setupNumber));
            }

            lock (this)
            {
                if (this.CheckConnection())
                {
                    try
                    {   
                        
                        // Setup number 0 stands for the active setup only: it is programmed
                        // directly and nothing is stored.
                        if (setupNumber != 0)
                        {
                            SelmetraSetup lastSetup = null;

                            UpdateUIProgressBar(4, 0, true);
                            // The steps must run in this order: read the current setup, program
                            // the new one, store the active setup into the slot, then program the
                            // old one back. SaveActiveSetup stores whatever is active, so
                            // programming has to come first. Progress reports steps 0 to 4 and is
                            // then hidden.
                            this.GetActiveSetup(out lastSetup);
                            UpdateUIProgressBar(4, 1, true);
                            result = this.ProgramActiveSetup(setup);
                            UpdateUIProgressBar(4, 2, true);
                            // &= does not short-circuit, so the previous setup is programmed back
                            // even when saving failed; any failed step leaves result false.
                            result &= this.SaveActiveSetup(setupNumber);
                            UpdateUIProgressBar(4, 3, true);
                            result &= this.ProgramActiveSetup(lastSetup);
                            UpdateUIProgressBar(4, 4, true);
                            UpdateUIProgressBar(4, 4, false);
                        }
                        else // just acctive setup update
                        {
                            result = this.ProgramActiveSetup(setup);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warning("Unable to UploadSetup :: an exception was caught", ex);
                    }
                }

            }

            return result;

        }

        private int ConvertSelmetraKeyToPrismKey(SelmetraKeyID keyId)
        {

            // Keys not listed map to 0, which UploadKeyPress treats as unsupported and sends
            // nothing. KEY_ID_USERS and KEY_ID_LOGGER_MENU_ROLL_DOWN both map to 5.
            switch (keyId)
            {
                case SelmetraKeyID.KEY_ID_UTILITY_MENU_USERS_24V:
                    return 4;
                case SelmetraKeyID.KEY_ID_USER_UTILITY_1:
                    return 1;
                case SelmetraKeyID.KEY_ID_USER_UTILITY_2:
                    return 2;
                case SelmetraKeyID.KEY_ID_USER_UTILITY_3:
                    return 3;
                case SelmetraKeyID.KEY_ID_USERS:
                    return 5;
                case SelmetraKeyID.KEY_ID_LOGGER_MENU_ROLL_DOWN:
                    return 5;
                case SelmetraKeyID.KEY_ID_LOGGER_MENU_ROLL_UP:
                    return 6;
                case SelmetraKeyID.KEY_ID_LOGGER_MAIN_ZOOM_OUT:
                    return 18;
                case SelmetraKeyID.KEY_ID_UTILITY_MENU_USERS_12V:
                    return 15;
                case SelmetraKeyID.KEY_ID_LOGGER_MAIN_ZOOM_IN:
                    return 16;
                case SelmetraKeyID.KEY_ID_LEFT_SOFT_KEY:
                    return 19;
                case SelmetraKeyID.KEY_ID_RIGHT_SOFT_KEY:
                    return 17;
                case SelmetraKeyID.KEY_ID_MENUS_HOME:
                    return 7;
                case SelmetraKeyID.KEY_ID_CURSORS_ENTER:
                    return 11;
                case SelmetraKeyID.KEY_ID_RIGHT_ARROW:
                    return 10;
                case SelmetraKeyID.KEY_ID_LEFT_ARROW:
                    return 12;
                case SelmetraKeyID.KEY_ID_UP_ARROW:
                    return 8;
                case SelmetraKeyID.KEY_ID_DOWN_ARROW:
                    return 23;
                case SelmetraKeyID.KEY_ID_APPS:
                    return 13;
                case SelmetraKeyID.KEY_ID_UTILITY_MENU_USERS_1:
                    return 14;
                case SelmetraKeyID.KEY_ID_UTILITY_MENU_USERS_2:
                    return 21;
                case SelmetraKeyID.KEY_ID_UTILITY_MENU_USERS_3:
                    return 24;
            }

            return 0;
        }

        /// <summary>
        /// Uploads the specified key id.
        /// </summary>
        /// <param name="keyId">The code of the key to send.</param>
        /// <returns>True if the key has been executed successfully, otherwise false.</returns>
        public bool UploadKeyPress(SelmetraKeyID keyId)
        {
            // Key id 0 is rejected outright; other ids without a mapping simply return false.
            Assert.IsTrue((int)keyId != 0x00, "KeyId invalid");
            this.cancelled = false;

            bool result = false;
            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("UploadKeyPress {0}", keyId.ToString()));
            }

            lock (this)
            {
                if (this.CheckConnection())
                {

                    int convertValue = ConvertSelmetraKeyToPrismKey(keyId);
                
                    if (convertValue > 0)
                    {

                        // The code is sent as decimal ASCII text, e.g. 23 is sent as the bytes
                        // '2', '3'.
                        string valueString = String.Format("{0}", convertValue);
                        byte[] dato = System.Text.UTF8Encoding.UTF8.GetBytes(valueString);

                        TAcknowledgeType cmdResult = this.HandleCommand(new CommandFrame((long)CommandID.CommandKeyPress, dato));
                        result = cmdResult == TAcknowledgeType.ACK;
                        if (result)
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.Debug(String.Format("UploadKeyPress {0} succeeded", keyId.ToString()));
                            }
                        }
                        else
                        {
                            // A rejected key press is only logged, never thrown, and the method
                            // returns false.
                            if (!this.cancelled)
                            {
                                log.Debug(String.Format("UploadKeyPress {0} failed :: Invalid command response {1}", keyId.ToString(), cmdResult.ToString()));
                            }
                        }
                    }

                }
            }
            return result;
        }


        private void SetupTimeStampFlagAdjustment(string softVersion)
        {
            if (softVersion == null)
            {
                throw new ArgumentNullException("softVersion");
            }

            // The flag is switched on before parsing, so a version that cannot be parsed leaves
            // the adjustment on.
            useTimeStampAdjustment = true;

            try
            {
                log.Debug(softVersion);

                // Extent the string to convert to the [Major.Min.Build] format
                log.Debug(softVersion);
                // Version.Parse needs at least major.minor, so a bare "1" throws and is caught
                // below.
                Version inputVersion = Version.Parse(softVersion);

                int iMajor = inputVersion.Major;
                int iMinor =  inputVersion.Minor;
                int iBuild =  Math.Max(inputVersion.Build, 0);

                inputVersion = new Version(iMajor, iMinor, iBuild);

                Version minorVersion = new Version(1, 0, 0);

                useTimeStampAdjustment = (inputVersion < minorVersion);

            }
            catch (Exception ex)
            {
                log.Error(String.Format("SetupTimeStampFlagAdjustment softVersion= {1}/exception : {0}", ex.Message, softVersion));
            }

        }

        /// <summary>
        /// This instrument command, instructs the instrument to internally alter its recording speed
        /// </summary>
        /// <param name="idx">0:operation speed 500 <--> 1:operation speed 200</param>
        public void ChangeSpeed(int idx)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("ChangeSpeed");
            }

            long command = -1;

            // Any idx other than 0 or 1 leaves command at -1, and nothing is sent.
            switch (idx)
            {
                case 0:
                    command = (long)CommandID.CommandSpeedUp;
                    break;

                case 1:
                    command = (long)CommandID.CommandSpeedDown;
                    break;

            }


            if (command != -1)
            {
                // This goes through SendCommand, not through the HandleCommand override above, so
                // a failed send here does not reset the protocol.
                this.SendCommand(new CommandFrame(command), false);
            }

        }

        #endregion

        /// <summary>
        /// Handles a command on the device.
        /// </summary>
        /// <param name="command">The command to handle.</param>
        /// <returns>The acknowledge type.</returns>
        public override TAcknowledgeType HandleCommand(CommandFrame command)
        {
            Assert.NotNull(command, "Command not specified");

            TAcknowledgeType result = base.HandleCommand(command);
            // The protocol state is reset only after RetryMaxExceeded or SendFailed. NoAnswer,
            // NACK and the other results leave it as it is.
            if ((result == TAcknowledgeType.RetryMaxExceeded) || (result == TAcknowledgeType.SendFailed))
            {
                this.protocol.Reset();
            }

            return result;
        }

        #region Response handling methods


        /// <summary>
        /// Called when the ack frame is received.
        /// </summary>
        /// <param name="parameters">The ack result [ack].</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnAck(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnAck");
            }
            return true;
        }

        /// <summary>
        /// Called when the keypress frame is received.
        /// </summary>
        /// <param name="parameters">The key id that was pressed.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnKeyPress(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnKeyPress");
            }
            return true;
        }


        /// <summary>
        /// Called when querying the device for the setup information frame is received.
        /// </summary>
        /// <param name="parameters">The setup number[snumber].</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnQueryActiveReplayFrameCount(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryActiveReplayFrameCount");
            }
            // Every data handler keeps only parameters[0] as the reply, and callers read
            // responseData after HandleCommand returns ACK.
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when querying the device for the replay information frame is received.
        /// </summary>
        /// <param name="parameters">The setup number[snumber].</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnSetActiveReplayFrame(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnSetActiveReplayFrame");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when the nack frame is received.
        /// </summary>
        /// <param name="parameters">The nack result [nack].</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnNack(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnNack");
            }
            return true;
        }

        /// <summary>
        /// Called when the trigger frame is received and store it as a byte array
        /// </summary>
        /// <param name="parameters">The identification data.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnTrigger(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnPing");
            }

            this.responseData = (byte[])parameters[0];

            return true;
        }

        /// <summary>
        /// Called when the unix timestamp is received and store it as a byte array
        /// </summary>
        /// <param name="parameters">binary string representing the unix timestamp [8 digits as Hex values codified in ASCII].</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnGetSnapshotTime(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnPing");
            }

            this.responseData = (byte[])parameters[0];

            return true;

        }

        /// <summary>
        /// Called when the live reading block is received.
        /// </summary>
        /// <param name="parameters">The identification data.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnGetLiveReadings(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnGetLiveReadings");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when the ping frame is received.
        /// </summary>
        /// <param name="parameters">The modules[1] and mask[n].</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnPing(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnPing");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

 
        /// <summary>
        /// Called when the set speed up frame is received.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnSpeedUp(params object[] parameters)
        {

            if (log.IsDebugEnabled)
            {
                log.Debug("OnSpeedUp");
            }

            this.responseData = (byte[])parameters[0];
            return true;
        }

  

        /// <summary>
        /// Called when switch on the device is received.
        /// </summary>
        /// <param name="parameters">The switch on response.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnSwitchOn(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnSwitchOn");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when downloading a complete block information frame is received.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
         public bool OnProgramWaveFormBlock(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnProgramWaveFormBlock");
            }

            this.responseData = (byte[])parameters[0];
            return true;
        }

         /// <summary>
         /// Called when downloading a complete block information frame is received.
         /// </summary>
         /// <param name="parameters"></param>
         /// <returns>True if the frame was handled, otherwise false.</returns>
         public bool OnProgramWaveFormPrepare(params object[] parameters)
         {
             if (log.IsDebugEnabled)
             {
                 log.Debug("OnProgramWaveFormPrepare");
             }

             this.responseData = (byte[])parameters[0];
             return true;
         }


        /// <summary>
        /// Called when downloading a complete block information frame is received.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
         public bool OnProgramSetupPrepare(params object[] parameters)
         {
             if (log.IsDebugEnabled)
             {
                 log.Debug("OnProgramSetupPrepare");
             }

             this.responseData = (byte[])parameters[0];
             return true;
         }

        /// <summary>
        /// Called when programming the validation of the instrument thath it is the correct setup file being sent
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
         public bool OnProgramSetupBlock(params object[] parameters)
         {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnProgramSetupBlock");
            }

            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when downloading a complete block information frame is received.
        /// </summary>
        /// <param name="parameters">The block information buffer.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnBlock(params object[] parameters)
        {
            // OnBlock expects a second parameter holding the last-block flag, and the cast throws
            // when it is missing or not a bool.
            this.responseData = (byte[])parameters[0];

            // both parameters are included 
            this.lastBlock = (bool)parameters[1];

            if (log.IsDebugEnabled)
            {
                log.Debug("OnBlock - Last=" + this.lastBlock);
            }

            return true;
        }


        /// <summary>
        /// Called when querying the hold status of the device.
        /// </summary>
        /// <param name="parameters">The hold flag [holdFlag].</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnHold(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnHold");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }


        /// <summary>
        /// Called when querying the device identification frame is received.
        /// </summary>
        /// <param name="parameters">The identification data.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnIdentification(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnIdentification");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when querying the device state information frame is received.
        /// </summary>
        /// <param name="parameters">The device state.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnInstrumentStatus(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnInstrumentStatus");
            }

            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when tiggering the device recording information frame is received.
        /// </summary>
        /// <param name="parameters">The instrument responsibility to a trigger.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnArmTrigger(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnArmTrigger");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when querying the CPL version frame is received.
        /// </summary>
        /// <param name="parameters">The version.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnCplVersion(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnCplVersion");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when querying the device for the print information frame is received.
        /// </summary>
        /// <param name="parameters">The print data.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnQueryPrintData(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryPrintData");
            }
            this.responseData = (byte[])parameters[0];
            this.lastBlock = false;
            return true;
        }

        /// <summary>
        /// Called when querying the device for the setup information frame is received.
        /// </summary>
        /// <param name="parameters">The setup information.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnQuerySetup(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQuerySetup");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }


        /// <summary>
        /// Called when querying the device for the measurements information frame is received.
        /// </summary>
        /// <param name="parameters">The measurements information.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnQueryMeasurement(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryMeasurement");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when querying the device for the information frame is received.
        /// </summary>
        /// <param name="parameters">The device information.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnQueryInstrument(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryInstrument");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when querying the device for the value information frame is received.
        /// </summary>
        /// <param name="parameters">The value information.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnQueryValue(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryValue");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }

        /// <summary>
        /// Called when querying the device for the waveform information frame is received.
        /// </summary>
        /// <param name="parameters">The waveform information.</param>
        /// <returns>True if the frame was handled, otherwise false.</returns>
        public bool OnQueryWaveform(params object[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("OnQueryWaveform");
            }
            this.responseData = (byte[])parameters[0];
            return true;
        }


        #endregion

        #region Device specific method overrides

        /// <summary>
        /// Adds the commands for the device.
        /// </summary>
        protected override void AddCommands()
        {

            // Each command is paired with the response id that AddResponses binds to a handler;
            // the second argument differs per command.
            base.AddCommand(new CommandInfo((long)CommandID.CommandIdentification, 10000, 0, (long)ResponseID.ResponseIdentification));
      
            base.AddCommand(new CommandInfo((long)CommandID.CommandTrigger, 10000, 0, (long)ResponseID.ResponseTrigger));
            
            base.AddCommand(new CommandInfo((long)CommandID.CommandGetSnapShotTime, 10000, 0, (long)ResponseID.ResponseGetSnapShotTime));

            base.AddCommand(new CommandInfo((long)CommandID.CommandQueryPrintData, 500000, 0, (long)ResponseID.ResponseQueryPrintData));
            base.AddCommand(new CommandInfo((long)CommandID.CommandQuerySetup, 500000, 0, (long)ResponseID.ResponseSetupFaceplate));

            base.AddCommand(new CommandInfo((long)CommandID.CommandQueryWaveform, 500000, 0, (long)ResponseID.ResponseQueryWaveform));

            base.AddCommand(new CommandInfo((long)CommandID.CommandGetLiveReadings, 500000, 0, (long)ResponseID.ResponseGetLiveReadings));
 

            base.AddCommand(new CommandInfo((long)CommandID.CommandScreenCapture, 500000, 0, (long)ResponseID.ResponseScreenCapture));
            base.AddCommand(new CommandInfo((long)CommandID.CommandProgramSetupBlock, 500000, 0, (long)ResponseID.ResponseProgramSetupBlock));
            base.AddCommand(new CommandInfo((long)CommandID.CommandProgramWaveformBlock, 500000, 0, (long)ResponseID.ResponseProgramWaveformBlock));

            base.AddCommand(new CommandInfo((long)CommandID.CommandKeyPress, 1000, 0, (long)ResponseID.ResponseKeyPress));
        }

        /// <summary>
        /// Adds the responses for the device.
        /// </summary>
        protected override void AddResponses()
        {

            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseAck, this.OnAck));
            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseNack, this.OnNack));

            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseIdentification, this.OnIdentification));

            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseTrigger, this.OnTrigger));


            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseGetSnapShotTime, this.OnGetSnapshotTime));

            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseQueryPrintData, this.OnQueryPrintData));
            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseSetupFaceplate, this.OnQuerySetup));
            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseQueryWaveform, this.OnQueryWaveform));

            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseProgramSetupBlock, this.OnProgramSetupBlock));
            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseProgramWaveformBlock, this.OnProgramWaveFormBlock));

            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseGetLiveReadings, this.OnGetLiveReadings));


            // Screen capture and print data share OnQueryPrintData, so both replies set lastBlock
            // to false.
            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseScreenCapture, this.OnQueryPrintData));


            base.AddResponse(new ResponseInfo((long)ResponseID.ResponseKeyPress, this.OnKeyPress));
        }

        #endregion

        #region Private interface

        /// <summary>
        /// Retrieves the screen data from the instrument.
        /// </summary>
        /// <param name="screen">This device will be shaping the final screen object</param> 
        /// <returns>True if the screen data was retrieved, otherwise false.</returns>
        private bool GetActiveScreen(out SelmetraScreen screen)
        {
            screen = null;

            if (cancelled)
            {
                return false;
            }

            screen = new SelmetraPrismScreen();

            SelmetraPrismScreen screenP = screen as SelmetraPrismScreen;

            int bytesRead;

            if (log.IsDebugEnabled)
            {
                log.Debug("GetActiveScreen");
            }

            if (this.HandleCommand(new CommandFrame((long)CommandID.CommandScreenCapture)) == TAcknowledgeType.ACK)
            {
                

                // The capture reply is copied for the same reason as in GetScreen. An ACK without
                // data leaves responseData null, and that throws here.
                bytesRead = responseData.Length;

                byte[] screenData = new byte[bytesRead];

                for (int i = 0; i < bytesRead; i++)
                {
                    screenData[i] = responseData[i];
                }

                screen.AddBlock(screenData);

                // Convert the screen buffer in a PNG
                screenP.DecodePNG();


                return true;
            }

            return false;
        }

        /// <summary>
        /// Retrieves the screen data from the instrument.
        /// </summary>
        /// <param name="screenNumber">Zero represents the setup shown in the main screen.</param>
        /// <param name="screen">The downloaded screen data.</param>
        /// <returns>True if the screen data was retrieved, otherwise false.</returns>
        private bool GetScreen(int screenNumber, out SelmetraScreen screen)
        {
            screen = null;

            if (cancelled)
            {
                return false;
            }

            // screenNumber is used only in the log; the print-data query is identified by
            // utcTimeI.
            string utcTimeSTR = String.Format("{0}", utcTimeI);



            screen = new SelmetraPrismScreen();

            SelmetraPrismScreen screenP = screen as SelmetraPrismScreen;

            int bytesRead;

            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("GetScreen {0}", screenNumber));
            }

            screenP.TimeStamp = this.snapshotTimeStamp;


            // lastBlock is set before the query, and OnQueryPrintData sets it back to false when
            // the reply arrives.
            this.lastBlock = true;
            bool result = false;

            if (this.HandleCommand(new CommandFrame((long)CommandID.CommandQueryPrintData, utcTimeSTR)) == TAcknowledgeType.ACK)
            {
                bytesRead = responseData.Length;

                // The reply is copied into a new array so that the screen does not share the array
                // referenced by responseData.
                byte[] screenData = new byte[bytesRead];

                for (int i = 0; i < bytesRead; i++)
                {
                    screenData[i] = responseData[i];
                }

                screen.AddBlock(screenData);

                // Convert the screen buffer in a PNG
                screenP.DecodePNG();

                return true;
            }

            return result;
        }

        /// <summary>
        /// Upload the general instrument settings.
        /// </summary>
        /// <param name="setup">The setup.</param>
        /// <returns>True if the setup was downloaded successfully, otherwise false.</returns>
        private bool GetActiveSetup(out SelmetraSetup setup)
        {
            setup = null;

            if (cancelled)
            {
                return false;
            }

            bool result = false;
           
            SelmetraWPrismSetup data = new SelmetraWPrismSetup(0, this.intrumentType);
            setup = data;
            // The setup object is returned non-null in every case except a cancel at entry, and
            // callers use it even when the result is false.
            setup.TimeStamp = this.snapshotTimeStamp;


            byte[] data0 = new byte[] { (byte)'0' };
            this.responseData = null;

            if (log.IsDebugEnabled)
            {
                log.Debug("GetActiveSetup");
            }



            //  query the device
            result = true;

            string utcTimeSTR = String.Format("{0}", utcTimeI);

            TAcknowledgeType cmdResult1 = this.HandleCommand(new CommandFrame((long)CommandID.CommandQuerySetup, utcTimeSTR));
           
            if (cmdResult1 == TAcknowledgeType.ACK)
            {
                if ((this.responseData != null) && (!cancelled))
                {
                    // The set value block will verify if the targe buffer is setups and not scope preset.
                    if (setup.SetValueBlock(this.responseData))
                    {
                        result = setup.DecodeValueBlock();
                    }

                }
            }
            else
            {
                if (!cancelled)
                {
                    // Any non-ACK result other than NoAnswer trips the assertion.
                    Assert.IsTrue(cmdResult1 == TAcknowledgeType.NoAnswer, "Failed to get active setup :: unexpected response");
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Unable to get active setup :: setup not available");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves the specified waveform from the device.
        /// </summary>
        /// <param name="waveformId">The waveform id.</param>
        /// <param name="waveform">The waveform.</param>
        /// <param name="headerOnly">Specifies whether only the header must be downloaded.</param>
        /// <returns>True if the waveform header was downloaded, otherwise false.</returns>
        private bool GetActiveWaveform(SelmetraWaveformID waveformId, out SelmetraWaveform waveform, bool headerOnly = false)
        {
            waveform = null;

            if (cancelled)
            {
                return false;
            }
            bool result = false;

            // The id is right-aligned to two characters: 5 becomes " 5" and 12 stays "12".
            string id = String.Format("{0,2}", (int)waveformId);
            byte[] idData = System.Text.UTF8Encoding.UTF8.GetBytes(id);

            byte[] dataUnits = new byte[] { (byte)'S' };

            byte[] packingId = new byte[] { (byte)'V' };
            byte[] headerData = null;
            byte[] samples = null;

            string utcTimeSTR = String.Format("{0}", utcTimeI);

            this.responseData = null;

            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("GetActiveWaveform({0})", waveformId));
            }

            // The waveform query carries utcTimeI, not the waveform id; idData is used only for
            // the samples request.
            TAcknowledgeType cmdResult = this.HandleCommand(new CommandFrame((long)CommandID.CommandQueryWaveform, utcTimeSTR));

            if (cmdResult == TAcknowledgeType.ACK)
            {
                headerData = this.responseData;
                this.responseData = null;
                if (!cancelled)
                {

                    // With headerOnly, no samples are requested, and AddBlock receives null
                    // samples.
                    if (!headerOnly)
                    {
                        cmdResult = this.HandleCommand(new CommandFrame((long)CommandID.CommandQuerySamples, idData, packingId));

                        if (cmdResult == TAcknowledgeType.ACK)
                        {
                            samples = this.responseData;

                        }
                        else
                        {
                            // A failed samples request throws unless cancelled; the private
                            // callers have no catch, so the exception reaches the public method's
                            // catch.
                            if (!cancelled)
                            {
                                throw new SmartException("Failed to get active waveform data :: invalid command response", this);
                            }
                        }

                    }

                    waveform = new SelmetraPrismWaveForm(waveformId, useTimeStampAdjustment);
                    if (!cancelled && waveform.AddBlock(headerData, samples))
                    {
                        result = waveform.Decode();
                    }
                }
            }
            else
            {
                if (!cancelled)
                {

                    Assert.IsTrue(cmdResult == TAcknowledgeType.NoAnswer, "Failed to get active waveform :: unexpected response");
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Unable to get active waveform header :: waveform not available '" + waveformId + "'");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads the required data for a snapshot in trend mode.
        /// </summary>
        /// <returns>True if the snapshot was updated successfully, otherwise false.</returns>
        private bool DownloadTrendPlotSnapshot()
        {
            if (cancelled)
            {
                return false;
            }

            bool result = true;

            if (log.IsDebugEnabled)
            {
                log.Debug("DownloadTrendPlotSnapshot");
            }
            lock (this)
            {
                try
                {
                    SelmetraSnapShotInfo snapShotInfo = new SelmetraSnapShotInfo();
                    this.dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);
                    // The trend download uses six progress steps and hides the bar at 6 of 6.
                    this.UpdateUIProgressBar(6, 0, true);

                    SelmetraScreen screen = null;
                    if (this.GetScreen(0, out screen))
                    {
                        this.dataCollector.AddDataValue("Screen", screen);
                        snapShotInfo.TimeStamp = screen.TimeStamp;
                        this.UpdateUIProgressBar(6, 1, true);


                        SelmetraSetup setup = null;
                        if (this.GetActiveSetup(out setup))
                        {
                            this.dataCollector.AddDataValue("Setup", setup);
                            setup.TimeStamp = screen.TimeStamp;
                            SelmetraWaveform waveform = null;
                            this.UpdateUIProgressBar(6, 2, true);
                            // Each of the four trend traces is fetched only when its reading slot,
                            // 0 to 3, is enabled.
                            if (this.ReadingEnabled(0))
                            {
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_TREND_PRIMARY, out waveform))
                                {
                                    this.dataCollector.AddDataValue("TrendTraceReading1", waveform);
                                }
                            }
                            this.UpdateUIProgressBar(6, 3, true);
                            if (this.ReadingEnabled(1))
                            {
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_TREND_SECOND, out waveform))
                                {
                                    this.dataCollector.AddDataValue("TrendTraceReading2", waveform);
                                }
                            }
                            this.UpdateUIProgressBar(6, 4, true);
                            if (this.ReadingEnabled(2))
                            {
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_TREND_THIRD, out waveform))
                                {
                                    this.dataCollector.AddDataValue("TrendTraceReading3", waveform);
                                }
                            }
                            this.UpdateUIProgressBar(6, 5, true);
                            if (this.ReadingEnabled(3))
                            {
                                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_TREND_FOURTH, out waveform))
                                {
                                    this.dataCollector.AddDataValue("TrendTraceReading4", waveform);
                                }
                            }
                            this.UpdateUIProgressBar(6, 6, true);
                            if (!cancelled)
                            {
                                this.dataCollector.DispatchDataPacket();
                            }
                            this.UpdateUIProgressBar(6, 6, false);
                        }
                    }

                }
                catch (Exception ex)
                {
                    log.Warning("Unable to DownloadTrendPlotSnapshot :: an exception was caught", ex);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads a snapshot from the logging buffer.
        /// </summary>
        /// <param name="index">The start index.</param>
        /// <param name="count">The count.</param>
        private void GetActiveLoggingSnapshot(int index, int count)
        {
            if (cancelled)
            {
                return;
            }

            SelmetraSnapShotInfo info =
                new SelmetraSnapShotInfo
                {
                    Logging = true,
                    Replay = true,
                    Count = count,
                    Index = index
                };

            this.dataCollector.AddDataValue("SnapShotInfo", info);

            SelmetraWaveform waveForm = null;
             if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_A, out waveForm))
             {
                 this.dataCollector.AddDataValue("WaveformA", waveForm);
                 // Each successful trace overwrites the stamp, so the last trace received, B
                 // persistence if present, sets info.TimeStamp.
                 info.TimeStamp = waveForm.TimeStamp;
             }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_A_PERSISTENCE, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformAPersistence", waveForm);
                info.TimeStamp = waveForm.TimeStamp;
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformB", waveForm);
                info.TimeStamp = waveForm.TimeStamp;
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B_PERSISTENCE, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformBPersistence", waveForm);
                info.TimeStamp = waveForm.TimeStamp;
            }

            if (!cancelled)
            {
                this.dataCollector.DispatchDataPacket();
            }
        }


        /// <summary>
        /// Downloads a snapshot from the replay buffer.
        /// </summary>
        /// <param name="index">The start index.</param>
        /// <param name="count">The count.</param>
        private void GetActiveReplaySnapshot(int index, int count)
        {
            if (cancelled)
            {
                return;
            }

            SelmetraSnapShotInfo info =
                new SelmetraSnapShotInfo
                {
                    Logging = false,
                    Replay = true,
                    Count = count,
                    Index = index,
                    Last = (index == 0)
                };

            this.dataCollector.AddDataValue("SnapShotInfo", info);

            SelmetraScreen screen = null;
            if (this.GetScreen(0, out screen))
            {
                this.dataCollector.AddDataValue("Screen", screen);
                info.TimeStamp = screen.TimeStamp;
            }

            SelmetraWaveform waveForm = null;
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_A, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformA", waveForm);
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_A_PERSISTENCE, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformAPersistence", waveForm);
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformB", waveForm);
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B_PERSISTENCE, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformBPersistence", waveForm);
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_C, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformC", waveForm);
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_C_PERSISTENCE, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformCPersistence", waveForm);
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_D, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformD", waveForm);
            }
            if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_D_PERSISTENCE, out waveForm))
            {
                this.dataCollector.AddDataValue("WaveformDPersistence", waveForm);
            }

            if (!cancelled)
            {
                this.dataCollector.DispatchDataPacket();
            }
        }

        /// <summary>
        /// Retrieves the specified setup from the device.
        /// </summary>
        /// <param name="setupNumber">The number of setup to get.</param>
        /// <param name="setup">The setup.</param>
        /// <returns>True if the setup was upload succesfully, otherwise false.</returns>
        private bool GetStoredSetupHeader(int setupNumber, out SelmetraSetup setup)
        {
            setup = null;

            if (cancelled)
            {
                return false;
            }

            bool result = false;

            string setupSTR = String.Format("{0}", setupNumber);
            byte[] dato = System.Text.UTF8Encoding.UTF8.GetBytes(setupSTR);

            this.responseData = null;

            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("GetStoredSetupHeader({0})", setupNumber));
            }

            // Stored setups are numbered from 1; 0 or a negative number throws a plain Exception.
            if (setupNumber > 0)
            {
                if (this.HandleCommand(new CommandFrame((long)CommandID.CommandGetSetupName, dato)) == TAcknowledgeType.ACK)
                {
                    if (this.responseData != null)
                    {
                        setup = new SelmetraSetup(setupNumber, this.intrumentType);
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
        /// Recalls the specified setup.
        /// </summary>
        /// <param name="setupNumber">The number of the setup.</param>
        /// <returns>True if the setup was successfully recalled, otherwise false.</returns>
        private bool RecallSetup(int setupNumber)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;

            string snumber = String.Format("{0}", setupNumber);
            byte[] dato = System.Text.UTF8Encoding.UTF8.GetBytes(snumber);

            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("RecallSetup({0})", setupNumber));
            }
            // The recall is sent as CommandSwitchOn, with the setup number as decimal ASCII.
            if (this.HandleCommand(new CommandFrame((long)CommandID.CommandSwitchOn, dato)) == TAcknowledgeType.ACK)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Downloads a selected snapshot.
        /// </summary>
        /// <param name="activeSnapshot">Active snapshot otherwise it's off-line.</param>
        /// <param name="modeId">The active mode.</param>
        /// <param name="setup">The associated setup.</param>
        /// <param name="progressTotal">The total value of progress value.</param>
        /// <param name="progressActual">The current value of progress.</param>
        /// <returns>True if a snapshot was succesfully download, otherwise false.</returns>
        private bool DownloadSelectedSnapshot(bool activeSnapshot, SelmetraInstrumentModeID modeId, ref SelmetraSetup setup, int progressTotal, int progressActual)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = true;
            int offset = 0;

            // Progress starts at progressActual and moves one step per phase. From 0 of 6 it
            // reports 0 to 4, and the caller then hides the bar at 6 of 6.
            this.UpdateUIProgressBar(progressTotal, progressActual++, true);

            // A fresh snapshot time is taken, and the waveform buffer is read right after it,
            // before the setup and screen queries, which reuse the same utcTimeI.
            if (!GetFreshSnapshotTime())
                return false;

            //
            // The recording buffer holds all the interesting data including
            // context information (useful to render screenshots), setup, and traces.
            byte[] activeBuffer = null;

            if (!this.GetWaveformData(ref activeBuffer))
                return false;

            if (this.dataCollector != null)
            {
                SelmetraSnapShotInfo info = new SelmetraSnapShotInfo();
                this.dataCollector.AddDataValue("SnapShotInfo", info);
                this.UpdateUIProgressBar(progressTotal, progressActual++, true);

                // With no setup given, the active setup is fetched. With a setup given, its number
                // and type are kept, and only the active value block is copied in and decoded.
                if (setup == null)
                {
                    if (this.GetActiveSetup(out setup))
                    {
                        this.dataCollector.AddDataValue("Setup", setup);
                    }
                }
                else
                {
                    SelmetraSetup setup1=null;
                    if (this.GetActiveSetup(out setup1))
                    {
                        // just copy the valueBlock
                        setup.SetValueBlock(setup1.ValueBlock);
                        setup.DecodeValueBlock();
                        this.dataCollector.AddDataValue("Setup", setup);
                        
                    }
                }

                this.UpdateUIProgressBar(progressTotal, progressActual++, true);
                SelmetraScreen screen = null;
                if (this.GetScreen(0, out screen))
                {
                    this.dataCollector.AddDataValue("Screen", screen);
                }

                this.UpdateUIProgressBar(progressTotal, progressActual++, true);

                // An active snapshot takes the time of the fresh snapshot; a stored one takes the
                // TimeStamp of the given setup. Screen, info and setup must agree so that the
                // collector groups them as one snapshot.
                if (activeSnapshot)
                {
                    info.TimeStamp = this.snapshotTimeStamp;
                    if (setup != null)
                    {
                        setup.TimeStamp = this.snapshotTimeStamp;
                    }
                    screen.TimeStamp = info.TimeStamp;
                }
                else
                {
                    screen.TimeStamp = setup.TimeStamp;
                    info.TimeStamp = setup.TimeStamp;
                }

                //
                // The onscreen context
                if (modeId != SelmetraInstrumentModeID.INSTRUMENT_MODE_FFT || !activeSnapshot)
                {
                    SelmetraWaveform chA = null;

                    chA = ExtractWaveForm(activeBuffer, ref offset, info.TimeStamp);

                    if (chA != null)
                    {
                        this.dataCollector.AddDataValue("WaveformA", chA);
                    }

                    this.UpdateUIProgressBar(progressTotal, progressActual++, true);

                    // Channel B is decoded only when bytes remain after channel A, and it is read
                    // from the offset where A ended.
                    if (offset < activeBuffer.Length)
                    {
                        SelmetraWaveform chB = null;

                        chB = ExtractWaveForm(activeBuffer, ref offset, info.TimeStamp, false);

                        if (chB != null)
                        {
                            this.dataCollector.AddDataValue("WaveformB", chB);
                        }

                    }

                    this.UpdateUIProgressBar(progressTotal, progressActual++, true);


                }

                if (!cancelled)
                {

                    this.dataCollector.DispatchDataPacket();
                }
            }


            return result;
        }

        /// <summary>
        /// Gets the number of replay snap shots containing the replay information.
        /// </summary>
        /// <param name="count">The number of snap shots.</param>
        /// <param name="index">The snap shot.</param>
        /// <returns>True if regrpetd in and oldest positions, otherwise false.</returns>
        private bool GetReplaySnapShotCount(out int count, out int index)
        {
            count = 0;
            index = 0;

            if (cancelled)
            {
                return false;
            }

            bool result = false;

            string data = string.Empty;
            char[] separators = { ',' };
            string[] readings = null;

            if (log.IsDebugEnabled)
            {
                log.Debug("GetReplaySnapShotCount()");
            }

            this.responseData = null;
            if ((this.HandleCommand(new CommandFrame((long)CommandID.CommandGetActiveReplayFrameCount)) == TAcknowledgeType.ACK) && (this.responseData != null))
            {
                // The reply is "count,index"; for example, "5,2" gives count 5 and index 2. Split
                // never returns null. A reply with one field throws IndexOutOfRangeException at
                // readings[1], which the public caller's catch turns into false.
                data = System.Text.UTF8Encoding.UTF8.GetString(responseData);

                readings = data.Split(separators);

                if (readings != null)
                {
                    result = int.TryParse(readings[0], NumberStyles.Any, CustomFormatProvider.NumberFormat, out count);
                    result &= int.TryParse(readings[1], NumberStyles.Any, CustomFormatProvider.NumberFormat, out index);
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads the replay snapshot.
        /// </summary>
        /// <param name="snapShotInfo">The active snapshot information.</param>
        /// <returns>True if the snapshot was downloaded, otherwise false.</returns>
        private bool DownloadReplaySnapshot(out SelmetraSnapShotInfo snapShotInfo)
        {
            snapShotInfo = null;
            if (cancelled)
            {
                return false;
            }

            int actual = 0;
            int total = 0;

            int snapShotCount = 0;
            int currSnapShot = 0;

            if (!this.GetReplaySnapShotCount(out snapShotCount, out currSnapShot))
            {
                return false;
            }

            snapShotInfo =
                new SelmetraSnapShotInfo
                {
                    Replay = true,
                    Count = snapShotCount,
                    Index = 0,
                    First = true
                };

            this.dataCollector.AddDataValue("SnapShotInfo", snapShotInfo);

            // There is one progress step for frame 0 with its setup and one per loop frame, so
            // Count 5 gives 6 steps.
            total = snapShotInfo.Count + 1;

            this.UpdateUIProgressBar(total, actual, true);

            if (this.SetActiveReplaySnapShot(0))
            {
                SelmetraSetup setup = null;
                if (this.GetActiveSetup(out setup))
                {
                    this.dataCollector.AddDataValue("Setup", setup);
                }

                SelmetraScreen screen = null;
                if (this.GetScreen(0, out screen))
                {
                    this.dataCollector.AddDataValue("Screen", screen);
                }

                SelmetraWaveform waveForm = null;
                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_A, out waveForm))
                {
                    this.dataCollector.AddDataValue("WaveformA", waveForm);
                }
                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_A_PERSISTENCE, out waveForm))
                {
                    this.dataCollector.AddDataValue("WaveformAPersistence", waveForm);
                }
                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B, out waveForm))
                {
                    this.dataCollector.AddDataValue("WaveformB", waveForm);
                }
                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_B_PERSISTENCE, out waveForm))
                {
                    this.dataCollector.AddDataValue("WaveformBPersistence", waveForm);
                }
                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_C, out waveForm))
                {
                    this.dataCollector.AddDataValue("WaveformC", waveForm);
                }
                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_C_PERSISTENCE, out waveForm))
                {
                    this.dataCollector.AddDataValue("WaveformCPersistence", waveForm);
                }
                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_D, out waveForm))
                {
                    this.dataCollector.AddDataValue("WaveformD", waveForm);
                }
                if (this.GetActiveWaveform(SelmetraWaveformID.WAVEFORM_ID_D_PERSISTENCE, out waveForm))
                {
                    this.dataCollector.AddDataValue("WaveformDPersistence", waveForm);
                }

                // This needs both the setup and the screen downloads to have returned objects.
                // They are null only after a cancel, and then a NullReferenceException reaches the
                // catch of the public caller.
                screen.TimeStamp = setup.TimeStamp;
                snapShotInfo.TimeStamp = setup.TimeStamp;

                if (!this.cancelled)
                {
                    this.dataCollector.DispatchDataPacket();
                }
            }

            this.UpdateUIProgressBar(total, ++actual, true);

            // Frames run from -(Count - 1) up to 0. With Count 5, i goes -4, -3, -2, -1, 0, and
            // frame 0, already read above, is read again as the last one and marked Last. With
            // Count 0 or 1 the loop runs at most once for frame 0. The method returns true even
            // when frames fail.
            for (int i = -snapShotInfo.Count + 1; i <= 0; i++)
            {
                if (this.SetActiveReplaySnapShot(i))
                {
                    this.GetActiveReplaySnapshot(i, snapShotInfo.Count);
                    this.UpdateUIProgressBar(total, ++actual, true);
                }
            }

            this.UpdateUIProgressBar(total, total, false);

            return true;
        }

        /// <summary>
        /// Sets the active replay snapshot.
        /// </summary>
        /// <param name="snapShotNumber">The replay snapshot number.</param>
        /// <returns>True if the replay snapshot was set, otherwise false.</returns>
        private bool SetActiveReplaySnapShot(int snapShotNumber)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;

            // Negative frame numbers are sent with their sign, e.g. -3 is sent as "-3".
            string snumber = String.Format("{0}", snapShotNumber);
            byte[] dato = System.Text.UTF8Encoding.UTF8.GetBytes(snumber);

            if (log.IsDebugEnabled)
            {
                log.Debug(String.Format("SetActiveReplaySnapShot({0})", snapShotNumber));
            }

            this.responseData = null;

            if (this.HandleCommand(new CommandFrame((long)CommandID.CommandSetActiveReplayFrame, dato)) == TAcknowledgeType.ACK)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Infomer the instrument about the intention of sending a new reference trace data.
        /// </summary>
        /// <param name="waveformId">The ID of the reference trace.</param>
        /// <returns>True if the instrument is prepared for the new data, otherwise false.</returns>
        private bool PrepareDeviceForReferenceTrace(SelmetraWaveformID waveformId)
        {
            if (cancelled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Infomer the instrument about the intention of sending a new setup.
        /// </summary>
        /// <returns>True if the instrument is prepared for the new setup, otherwise false.</returns>
        private bool PrepareDeviceForProgrammingSetup()
        {
            if (cancelled)
            {
                return false;
            }

            // Not required for Wave Prism
            return true;

        }

        /// <summary>
        /// Programs the instrument with the specified active setup.
        /// </summary>
        /// <param name="setup">The required active setup.</param>
        /// <returns>True if the setup was uploaded successfully, otherwise false.</returns>
        private bool ProgramActiveSetup(SelmetraSetup setup)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;
            IDeque<byte> tempBuffer = new Deque<byte>();

            if (this.PrepareDeviceForProgrammingSetup())
            {
                // A null setup throws NullReferenceException here. A non-ACK throws SmartException
                // unless cancelled.
                tempBuffer.PushArray(setup.ValueBlock);

                TAcknowledgeType cmdResult = this.HandleCommand(new CommandFrame((long)CommandID.CommandProgramSetupBlock, tempBuffer.PopArray()));
                result = cmdResult == TAcknowledgeType.ACK;

                // Upload the buffer to the instrument
                if (result)
                {
                    // Transmission passed
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(String.Format("ProgramActiveSetup {0} successful", setup.Description));
                    }
                }
                else
                {
                    if (!this.cancelled)
                    {
                        throw new SmartException(String.Format("ProgramActiveSetup failed :: Invalid command response {0}", cmdResult.ToString()), this);
                    }
                }

            }
            else
            {
                if (!this.cancelled)
                {
                    throw new SmartException("ProgramActiveSetup failed :: unable to prepare device", this);
                }
            }

            return result;
        }

        /// <summary>Sets the save setup.</summary>
        /// <param name="setupNumber">The setup number.</param>
        /// <returns>True if the setup number was succesfully save, otherwise false.</returns>
        private bool SaveActiveSetup(int setupNumber)
        {
            if (cancelled)
            {
                return false;
            }

            string setNo = String.Format("{0}", setupNumber);
            byte[] dato = System.Text.UTF8Encoding.UTF8.GetBytes(setNo);

                    if (log.IsDebugEnabled)
                    {
                        log.Debug(String.Format("SaveActiveSetup {0}", setupNumber));
                    }
                    // The slot number goes out as decimal ASCII, and the active setup is stored
                    // into that slot.
                    return (this.HandleCommand(new CommandFrame((long)CommandID.CommandSaveAsStoreSetupQuery, dato)) == TAcknowledgeType.ACK);

            


        }

        /// <summary>
        /// Downloads the audio settings of the device .
        /// </summary>
        /// <param name="settingId">The setting id.</param>
        /// <param name="subSettingId">The sub setting id.</param>
        /// <param name="value">The value of the setting.</param>
        /// <returns>True if the settings are downloaded successfully, otherwise false.</returns>
        private bool GetSettingValue(SelmetraSettingID settingId, int subSettingId, out int value)
        {
            value = 0;

            if (cancelled)
            {
                return false;
            }
            bool result = false;

            string id = String.Format("{0}", (int)settingId);
            byte[] dato = System.Text.UTF8Encoding.UTF8.GetBytes(id);

            string id1 = String.Format("{0}", subSettingId);
            byte[] dato1 = System.Text.UTF8Encoding.UTF8.GetBytes(id1);

            string data = string.Empty;

            if (this.HandleCommand(new CommandFrame((long)CommandID.CommandGetSystemParameter, dato, dato1)) == TAcknowledgeType.ACK)
            {
                if (this.responseData != null)
                {
                    // The quoted "ANS:" marker is removed before parsing; for example, "ANS:"
                    // followed by 1 parses as 1. Any other text left over makes TryParse fail, and
                    // the method returns false.
                    data = System.Text.UTF8Encoding.UTF8.GetString(this.responseData).Replace("\"ANS:\"", string.Empty);
                    result = int.TryParse(data, NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }


        /// <summary>
        /// Gets whether the specified channel is enabled.
        /// </summary>
        /// <param name="channelId">The channel id.</param>
        /// <returns>True if the specified channel is enabled, otherwise false.</returns>
        private bool ChannelEnabled(int channelId)
        {
            if (cancelled)
            {
                return false;
            }
            // Only channel 0 is ever reported as enabled.
            if (channelId == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets whether the specified reading is enabled.
        /// </summary>
        /// <param name="readingId">The parameter id.</param>
        /// <returns>True if the specified parameter is enabled, otherwise false.</returns>
        private bool ReadingEnabled(int readingId)
        {
            if (cancelled)
            {
                return false;
            }

            bool result = false;
            int val = 0;


            // setup id 300 is only related togeter with the idx 1-4  (the real digital values)
            if (this.GetSettingValue(SelmetraSettingID.SETTING_ID_READING_A, readingId, out val))
            {
                // Only a positive value counts as enabled; 0, a negative value or a failed query
                // means disabled.
                result = val > 0;
            }




            return result;
        }

        /// <summary>
        /// Gets the instrument property value by using the SelmetraPropertyID.
        /// </summary>
        /// <param name="propertyId">The SelmetraPropertyID.</param>
        /// <param name="value">The value of the property.</param>
        /// <returns>True if a response received, otherwise false.</returns>
        private bool GetInstrumentProperty(SelmetraPropertyID propertyId, out int value)
        {
            value = 0;

            if (cancelled)
            {
                return false;
            }
            bool result = false;

            string id = String.Format("{0}", (int)propertyId);
            byte[] dato = System.Text.UTF8Encoding.UTF8.GetBytes(id);
            string data = string.Empty;

            if (this.HandleCommand(new CommandFrame((long)CommandID.CommandGetInstrumentProperty, dato)) == TAcknowledgeType.ACK)
            {
                if (this.responseData != null)
                {
                    // The whole reply must parse as one integer. NumberStyles.Any also allows
                    // white space, sign, thousands separators and currency symbols.
                    result = int.TryParse(System.Text.UTF8Encoding.UTF8.GetString(this.responseData), NumberStyles.Any, CustomFormatProvider.NumberFormat, out value);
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
        /// <param name="progressTotal">The total value of progress value.</param>
        /// <param name="progressActual">The current value of progress.</param>
        /// <param name="show">Specifies whether the progress bar must be shown.</param>
        private void UpdateUIProgressBar(int progressTotal, int progressActual, bool show)
        {
            // After a cancel the bar is always hidden, whatever the caller asked for.
            if (cancelled)
            {
                show = false;
            }
            ParameterEventArgs e = new ParameterEventArgs(new object[] { new Progress(progressTotal, progressActual, show, true) });
            this.controlCenter.EventControl.TriggerEvent(EventID.EVENT_DM_UI_PROGRESS_UPDATE.ToString(), DeviceManagementSubsystem.SubsystemID, e);
        }

        /// <summary>
        /// Checks whether the device is connected to the host, otherwise warns the user.
        /// </summary>
        private bool CheckConnection()
        {
            if (cancelled)
            {
                return false;
            }
            bool connected = true;
            try
            {
                int count = 0;
                // The loop repeats while the port stays closed and the user picks Retry. Any other
                // answer returns false. A cancel during the loop
                // ends it with true, and the callers then stop at their own cancelled checks.
                while (!this.Detect() && (!cancelled))
                {
                    count++;
                    if (this.controlCenter.MessageControl.HandleMessage(DeviceManagementSubsystem.SubsystemID, MessageID.MESSAGE_DEVICE_NOT_CONNECTED.ToString(), MessageButtons.BUTTONS_RETRY_CANCEL, MessageIcon.ICON_MESSAGE_INFORMATION, true) != MessageResult.RESULT_RETRY)
                    {
                        connected = false;
                        break;
                    }
                }

                if (connected && count > 0 && !cancelled)
                {
                    // The "connected successfully" message is shown only when the prompt
                    // appeared more than once.
                    if (count > 1)
                    {
                        this.controlCenter.MessageControl.HandleMessage(DeviceManagementSubsystem.SubsystemID, MessageID.MESSAGE_DEVICE_CONNECTED_SUCCESSFULLY.ToString(), MessageButtons.BUTTONS_OK, MessageIcon.ICON_MESSAGE_INFORMATION, true);
                    }

                    this.controlCenter.EventControl.TriggerEvent(EventID.EVENT_DM_DEVICE_CONNECTED.ToString(), DeviceManagementSubsystem.SubsystemID, null);
                }
            }
            catch (Exception ex)
            {
                log.Warning("Check connection failed", ex);
                connected = false;
            }
            return connected;
        }

        /// <summary>
        /// Freeze the UI in the Instrument.
        /// </summary>
        /// <returns>true if Hold was successful.</returns>
        private bool Hold()
        {

            if (cancelled)
            {
                return false;
            }
            bool result = false;
            if (this.HandleCommand(new CommandFrame((long)CommandID.CommandHold)) == TAcknowledgeType.ACK && (this.responseData != null))
            {
                // The reply is parsed as a decimal integer, and bit 8 is the hold flag. For
                // example, 256 means held and 255 means not held. A non-numeric reply throws
                // FormatException, which the caller's catch handles.
                int holdValue = int.Parse(System.Text.UTF8Encoding.UTF8.GetString(this.responseData));
                holdValue = (holdValue >> 8) & 1;
                this.instrumentHeld = (holdValue == 1);
                if (!this.instrumentHeld)
                {
                    // Freeze is sent only when the instrument is not already held.
                    if (this.HandleCommand(new CommandFrame((long)CommandID.CommandFreeze)) == TAcknowledgeType.ACK)
                    {
                        result = true;
                    }

                }

                result = true;
            }
            return result;
        }


        /// <summary>
        /// Resumes the UI in the Instrument.
        /// </summary>
        /// <returns>Always false, resuming is not supported by this instrument.</returns>
        private bool Run()
        {
            return false;
        }

        #endregion

    }
}
