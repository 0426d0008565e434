/*
 * Adapts System.IO.Ports.SerialPort to IPort with a single channel, converting each byte to and
 * from DATAWORD with Convert.ChangeType. Open parses Identification, in the form
 * "COM3:57600,n,8,1", into port name, baud rate, parity, data bits and stop bits. The DataReceived
 * handler only signals the data wait handle. ReceiveData waits on that handle or the cancel
 * handle, reads every pending byte into dataIn through CheckSerialPortInput, and hands the bytes
 * out over later calls in chunks of up to count words. The isInReadProcedure flag, guarded by
 * mutex, makes an overlapping call return false. The DataProvider path and readrunning only matter
 * when useDataBuffer is true, and nothing in this class sets it, so those checks return early.
 */
#region Using directives

using System;
using System.IO.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using System.Text;

#endregion

namespace  Selmetra.TORRAFEN.BuildingBlocks.Ports
{
    /// <summary>
    /// SerialPort adapter.
    /// </summary>
    public class SerialPort<DATAWORD> : WaitHandling.WaitHandling, IPort<DATAWORD>
    {

        #region METODY   

        /// <summary>
        /// These helpers write only when enablefulllog is true; otherwise the message is dropped.
        /// </summary>
        private void DebugLog(string txt)
        {
            if (!enablefulllog ) return;
            log.Debug(txt);
        }
        private void DebugInfo(string txt)
        {
            if (!enablefulllog) return;
            log.Info(txt);
        }
        private void DebugWarning(string txt)
        {
            if (!enablefulllog) return;
            log.Debug(txt);
        }

        #endregion
        #region FIELD
        /// <summary>
        /// The wrapped driver port. It is created together with the adapter and configured from
        /// Identification only when Open runs.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();
        /// <summary>
        /// Queue used by ReceiveData3 to hold bytes drained from the driver until a later call
        /// pulls them out.
        /// </summary>
        private WaitQueue<byte> inputData = new WaitQueue<byte>();

        private bool enablefulllog = false;

        private bool isDisposed;
        /// <summary>
        /// Indices returned by AddHandle on the base class. They are compared with the result of
        /// WaitForAnyHandle to tell a cancel from arriving data.
        /// </summary>
        private int cancelHandle;
        private int dataHandle;

        private object mutex = new object();
        /// <summary>
        /// Bytes read by CheckSerialPortInput. dataInOffset is the next unread index and
        /// dataInLength the number of valid bytes; null means nothing is buffered.
        /// </summary>
        private byte[] dataIn;
        private int dataInLength;
        private int dataInOffset;

        /// <summary>
        /// Set for the duration of a receive call so that a second call running at the same time is
        /// turned away.
        /// </summary>
        private bool isInReadProcedure;



        /// <summary>
        /// Byte store filled by DataReceivedCallBack1 and read by ReceiveDataFromDataBuffer,
        /// starting at dataStreamReadPosition.
        /// </summary>
        private DataProvider.DataProvider _dataRx =null;

        private int dataStreamReadPosition = 0;





        private bool useDataBuffer = false;
        /// <summary>
        /// In buffered mode this marks a read phase that SendData starts and UnlockSending or
        /// CancelReceive ends.
        /// </summary>
        private bool readrunning = true;

        /// <summary>
        /// Marks the input buffer as empty, so the next ReceiveData reads from the driver again.
        /// </summary>
        private void ResetDataIn()
        {
            dataIn = null;
            dataInLength = 0;
            dataInOffset = 0;
        }
        /// <summary>
        /// Exposes the same flag as ReceiveData3 and ReceiveData. Every access goes through mutex,
        /// the same lock those methods use for their test-and-set.
        /// </summary>
        public bool IsBusy 
        {
            set
            {
                lock (mutex)
                {
                    isInReadProcedure = value;
                }
            }
            get
            {
                lock (mutex)
                {
                    return isInReadProcedure;
                }
            }
        }
        public int ReadPosition()
        {
            return dataStreamReadPosition;
        }
        /// <summary>
        /// Reports the size of the DataProvider store, not of the dataIn buffer.
        /// </summary>
        public int ReadLength()
        {
            return _dataRx.GetLength();
        }


        /// <summary>
        /// In buffered mode this refuses to restart a read phase that is already running. Otherwise
        /// it begins a new phase from position 0 with an empty store, so a reply is read from its
        /// first byte.
        /// </summary>
        private bool StartReading()
        {
            if (!useDataBuffer)
                return true;
            if (readrunning)
                return false;
            log.Debug(this.Identification + " StartReading()-this.readrunning = true");
            readrunning = true;
            dataStreamReadPosition = 0;
            _dataRx.Clear();
            return true;
        }

        /// <summary>
        /// Returns false if no read phase is running. That return value is what UnlockSending
        /// passes back.
        /// </summary>
        private bool StopReading()
        {
            if (!useDataBuffer)
                return true;
            if (!readrunning)
                return false;
            log.Debug(this.Identification + " StopReading()-this.readrunning = false");
            readrunning = false;
            return true;
        }

        private bool IsReading()
        {
            if (!useDataBuffer)
                return true;
            log.Debug("IsReading() - lock (this.dataLock)");
            log.Debug(this.Identification + " IsReading()-readrunning=" + readrunning);
            return readrunning;

        }
        /// <summary>
        /// Without the buffer, sending is always allowed. In buffered mode it is allowed only while
        /// the port is open and no read phase is running.
        /// </summary>
        public bool CanSendData()
        {
            if (!useDataBuffer)
                return true;
            Assert.IsFalse(isDisposed);
            if (IsOpen())
            {
                if (useDataBuffer)
                {
                    if (readrunning)
                        return false;
                    else
                        return true;
                }
                else
                    return serialPort.BytesToRead == 0;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Ends the read phase, so that CanSendData can allow the next send in buffered mode.
        /// </summary>
        public bool UnlockSending()
        {
            return StopReading();
        }


        private int DataBufferLength()
        {
            return _dataRx.GetLength();
        }

        #endregion FIELD

        #region CONSTRUCTION

        public SerialPort(string portSettings)
        {
            Identification = portSettings;

            Flawless = true;
            NrOfChannels = 1;


            // The cancel handle is registered first and the data handle second. Both indices are
            // stored for comparison with WaitForAnyHandle.
            cancelHandle = AddHandle(false, false);
            dataHandle = AddHandle(false, false);
            // The subscribed handler only signals. The bytes themselves are read on the thread
            // that calls ReceiveData.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedCallBack);

            _dataRx = new DataProvider.DataProvider();
        }

        ~SerialPort()
        {
            Dispose(false);
        }

        #endregion


        #region PROPERTIES 

        /// <summary>
        /// static function used to read available ports
        /// </summary>
        public static string[] AvailablePorts
        {
            get
            {
                // Lists the port names the operating system reports, with no need for an instance.
                return System.IO.Ports.SerialPort.GetPortNames();
            }
        }

        public string Identification { get; private set; }

        public bool Flawless { get; set; }

        public long NrOfChannels { get; private set; }

        #endregion


        #region METHODS

        /// <summary>
        /// Opens the communication port.
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // Returns false if the port is already open, if the settings do not have exactly five
            // fields, or if the driver fails to open. It throws SmartException for a bad parity or
            // stop-bits field, or for a baud rate or data-bits field that is not a number.
            Assert.IsFalse(isDisposed);
            bool retVal = true;

            if (serialPort.IsOpen)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Port {0} already open", Identification));
                }
                return false;
            }
            StopReading();

            // For example, "COM3:57600,n,8,1" splits into COM3, 57600, n, 8 and 1. A string with a
            // different number of fields makes Open return false without throwing.
            char[] splitchars = { ':', ',' };

            // expected fromat e.g. "COM3:57600,n,8,1"
            string[] splitSettings = Identification.Split(splitchars);
            if (splitSettings == null || splitSettings.Length != 5)
            {
                return false;
            }

            Assert.NotNull(splitSettings[0]);
            Assert.NotNull(splitSettings[1]);
            Assert.NotNull(splitSettings[2]);
            Assert.NotNull(splitSettings[3]);
            Assert.NotNull(splitSettings[4]);

            // port number e.g. COM3
            serialPort.PortName = splitSettings[0];

            // baud rate e.g. 57600
            int baudRate;
            // A parse failure is kept in retVal and only throws later, at the final check, after
            // parity and stop bits have been checked. A bad parity field therefore throws first.
            retVal &= int.TryParse(splitSettings[1], out baudRate);
            if (retVal)
            {
                serialPort.BaudRate = baudRate;
            }

            // partity e.g. none ("N" or "n")
            switch (splitSettings[2].ToLower())
            {
                case "e":
                    serialPort.Parity = Parity.Even;
                    break;
                case "m":
                    serialPort.Parity = Parity.Mark;
                    break;
                case "n":
                    serialPort.Parity = Parity.None;
                    break;
                case "o":
                    serialPort.Parity = Parity.Odd;
                    break;
                case "s":
                    serialPort.Parity = Parity.Space;
                    break;
                default:

                    throw new SmartException("Invalid parity field", this);
            }

            // data bits e.g. 8
            int dataBits;
            retVal &= int.TryParse(splitSettings[3], out dataBits);
            if (retVal)
            {
                serialPort.DataBits = dataBits;
            }

            // stop bits e.g. one ("1")
            switch (splitSettings[4].ToLower())
            {
                case "0":
                    serialPort.StopBits = StopBits.None;
                    break;
                case "1":
                    serialPort.StopBits = StopBits.One;
                    break;
                case "1.5":
                    serialPort.StopBits = StopBits.OnePointFive;
                    break;
                case "2":
                    serialPort.StopBits = StopBits.Two;
                    break;
                default:
                    throw new SmartException("Invalid stopbits field", this);
            }

            // serial port is not supported on all platforms, so exceptions are caught.
            // if the adapter fails to open, "Open" returns false.
            if (retVal)
            {
                try
                {
                    serialPort.Open();

                    // Discarding both buffers right after opening drops any leftover bytes, so the
                    // first read sees only new traffic.
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();

                    retVal = serialPort.IsOpen;
                    if (log.IsDebugEnabled)
                    {
                        log.Info(string.Format("Port {0} opened successfully", Identification));
                    }
                }
                catch (Exception ex)
                {
                    // Open is designed to fail softly here: the driver exception is logged and
                    // Open returns false.
                    log.Warning(string.Format("Unable to open port {0}", Identification), ex);

                    retVal = false;
                }
            }
            else
            {
                throw new SmartException(string.Format("Invalid port settings: '{0}'", Identification), this);
            }

            return retVal;

        }

        /// <summary>
        /// Closes the communication port.
        /// </summary>
        public void Close()
        {
            Assert.IsFalse(isDisposed);

            // CancelReceive signals the cancel handle, so a waiting reader wakes up. It also
            // clears the buffers, which it only does while the port is still open, so it must run
            // before serialPort.Close.
            if (IsOpen())
            {
                CancelSend();
                CancelReceive();

                serialPort.Close();

                if (log.IsDebugEnabled)
                {
                    log.Debug(string.Format("Port {0} closed", Identification));
                }
            }
            else
            {
                if (log.IsDebugEnabled)
                {

                    log.Debug(string.Format("Port {0} already closed", Identification));
                }
            }
        }

        /// <summary>
        /// Get data from data buffer
        /// </summary>
        private bool ReceiveDataFromDataBuffer(long channelID, int count, int timeOut, out DATAWORD[] data)
        {
            // Waits at most 100 regardless of timeOut, then copies bytes from the store starting
            // at dataStreamReadPosition and advances the position. For example, with 10 stored
            // bytes, position 6 and count 8, it returns min(8, 4) = 4 words and the position
            // becomes 10.
            data = null;
            int nrOfDataWordsToRead = count;
            bool retVal = false;

            int handle = -1;

            handle = WaitForAnyHandle(100);


            if ((_dataRx.GetLength() > 0) && (dataStreamReadPosition < _dataRx.GetLength()) && (handle != cancelHandle))
            {
                nrOfDataWordsToRead = System.Math.Min(count, _dataRx.GetLength() - dataStreamReadPosition);

                data = new DATAWORD[nrOfDataWordsToRead];
                DebugLog("***ReceiveDataFromDataBuffer. this._dataRx.GetLength() = " + _dataRx.GetLength() + " this.dataStreamReadPosition = " + dataStreamReadPosition);
                for (int i = 0; i < nrOfDataWordsToRead; i++)
                {
                    data[i] = (DATAWORD)Convert.ChangeType(_dataRx.ReadByte(dataStreamReadPosition), typeof(DATAWORD));
                    log.Debug("--------Going process byte " + string.Format("/{0:X}/  ch:/{1}/", data[i], Convert.ToChar(data[i])) + ". Buffer length is " + _dataRx.GetLength());
                    dataStreamReadPosition++;
                }
                retVal = true;
            }
            else
                retVal = false;


            return retVal;
        }

        /// <summary>
        /// Reads straight from the driver, and waits only when nothing is pending. A count from 1
        /// up to the pending number reads exactly count bytes; any other count reads everything
        /// pending. With 5 bytes pending, count 3 reads 3 and count 8 reads 5.
        /// </summary>
        public bool ReceiveData1(long channelID, int count, int timeOut, out DATAWORD[] data)
        {
            Assert.IsFalse(isDisposed);
            Assert.IsPositive(timeOut);

            // initialize the response buffer to return
            data = null;
            bool retVal = false;
            bool enableLog = false;

            if (IsOpen())
            {
                if (useDataBuffer)
                    return ReceiveDataFromDataBuffer(channelID, count, timeOut, out data);

                byte[] bytes = null;
                int nrOfBytes = 0;
                int handle = -1;
                try
                {
                    // When bytes are already pending there is no wait, so handle stays -1, and the
                    // cancel test below cannot match.
                    if (serialPort.BytesToRead == 0)
                    {
                        handle = WaitForAnyHandle(timeOut);
                    }

                    nrOfBytes = serialPort.BytesToRead;

                    if (nrOfBytes > 0 && handle != cancelHandle)
                    {
                        // if requested number of data smaller or equal to nr of dataword,
                        // set nrOfData to Rxcount, else the requested smaller number.
                        if ((count > 0) && (count <= nrOfBytes))
                        {
                            nrOfBytes = count;
                        }

                        bytes = new byte[nrOfBytes];
                        // Read can return fewer bytes than asked for, so the result array is sized
                        // by the returned number.
                        nrOfBytes = serialPort.Read(bytes, 0, nrOfBytes);

                        data = new DATAWORD[nrOfBytes];

                        string txt = null;
                        for (int i = 0; i < nrOfBytes; i++)
                        {
                            data[i] = (DATAWORD)Convert.ChangeType(bytes[i], typeof(DATAWORD));
                            if (enableLog)
                                txt += string.Format("[{0}] ", data[i]);
                        }
                        if (txt != null)
                            DebugLog("Data read: " + txt);
                        retVal = true;
                    }
                }
                catch (Exception e)
                {
                    throw new SmartException("ReceiveData failed", e, this);
                }
            }
            else
            {
                throw new SmartException(string.Format("ReceiveData failed :: Port {0} is closed", Identification), this);
            }

            return retVal;
        }



        /// <summary>
        /// Follows the same steps as ReceiveData1, without the buffered branch and the logging.
        /// </summary>
        public bool ReceiveData2(long channelID, int count, int timeOut, out DATAWORD[] data)
        {
            Assert.IsFalse(isDisposed);
            Assert.IsPositive(timeOut);

            // initialize the response buffer to return
            data = null;
            bool retVal = false;

            if (IsOpen())
            {
                byte[] bytes = null;
                int nrOfBytes = 0;

                int handle = -1;
                try
                {
                    if (serialPort.BytesToRead == 0)
                    {
                        handle = WaitForAnyHandle(timeOut);
                    }

                    nrOfBytes = serialPort.BytesToRead;

                    if (nrOfBytes > 0 && handle != cancelHandle)
                    {

                        // if requested number of data smaller or equal to nr of dataword,
                        // set nrOfData to Rxcount, else the requested smaller number.
                        if ((count > 0) && (count <= nrOfBytes))
                        {
                            nrOfBytes = count;
                        }

                        bytes = new byte[nrOfBytes];
                        nrOfBytes = serialPort.Read(bytes, 0, nrOfBytes);

                        data = new DATAWORD[nrOfBytes];

                        for (int i = 0; i < nrOfBytes; i++)
                        {
                            data[i] = (DATAWORD)Convert.ChangeType(bytes[i], typeof(DATAWORD));
                        }
                        retVal = true;
                    }
                }
                catch (Exception e)
                {
                    throw new SmartException("ReceiveData failed", e, this);
                }
            }
            else
            {
                throw new SmartException(string.Format("ReceiveData failed :: Port {0} is closed", Identification), this);
            }

            return retVal;
        }


        /// <summary>
        /// Drains every pending byte from the driver into inputData, but only when the queue is
        /// empty. It then pulls up to count bytes from the queue, and the rest stay queued for
        /// later calls.
        /// </summary>
        public bool ReceiveData3(long channelID, int count, int timeOut, out DATAWORD[] data)
        {
            Assert.IsFalse(isDisposed);
            Assert.IsPositive(timeOut);

            // initialize the response buffer to return
            data = null;
            bool retVal = false;
            lock (mutex)
            {
                if (isInReadProcedure)
                    return false;

                isInReadProcedure = true;
            }
            if (IsOpen())
            {
                byte[] bytes = null;
                int nrOfBytes = 0;

                try
                {
                    int handle = -1;
                    // Waits only when both the driver and the queue are empty; otherwise it goes
                    // on with what is already there.
                    if ((serialPort.BytesToRead == 0) && (inputData.Count == 0))
                    {
                        handle = WaitForAnyHandle(timeOut);
                    }
                    // On a cancel, the driver input and the queued bytes are both discarded, and
                    // the busy flag is cleared before returning.
                    if (handle == cancelHandle)
                    {
                        CancelReceive();
                        inputData.Clear();
                        isInReadProcedure = false;
                        return false;
                    }

                    if (inputData.Count == 0)
                    {
                        while (serialPort.BytesToRead > 0)
                        {
                            nrOfBytes = serialPort.BytesToRead;
                            bytes = new byte[nrOfBytes];

                            int read = 0;
                            int r = 0;
                            try
                            {
                                r = serialPort.Read(bytes, read, nrOfBytes);
                                read += r;
                                // A single Read may return only part of the requested bytes, so
                                // the loop keeps reading until nrOfBytes have arrived.
                                while (read < nrOfBytes)
                                {
                                    r = serialPort.Read(bytes, read, nrOfBytes - read);
                                    read += r;
                                }
                            }
                            catch (Exception e)
                            {

                                log.Warning(Identification + " exception " + e.Message);

                                isInReadProcedure = false;
                                return false;
                            }

                            if (read != nrOfBytes)
                                log.Warning(Identification + " count of readed bytes " + read + " is different like bytesToRead = " + nrOfBytes);

                            // push the received data bytes into the data in buffer
                            inputData.PushBuffer(bytes, read);
                        }
                    }

                    // pull all data from the RxBuffer, if there is data.
                    if (inputData.Count > 0)
                    {
                        nrOfBytes = inputData.Count;

                        // pull the number of data words from the serial port buffer
                        if (nrOfBytes > 0)
                        {
                            // if requested number of data smaller or equal to nr of dataword,
                            // set nrOfData to Rxcount, else the requested smaller number.
                            if ((count > 0) && (count <= nrOfBytes))
                            {
                                nrOfBytes = count;
                            }
                            bytes = new byte[nrOfBytes];
                            // A pull that returns 0 means no bytes were obtained within the
                            // timeout, so data stays null.
                            if (inputData.PullBuffer(bytes, nrOfBytes, timeOut) == 0)
                                retVal = false;
                            else
                            {
                                data = new DATAWORD[nrOfBytes];
                                for (int i = 0; i < nrOfBytes; i++)
                                {
                                    data[i] = (DATAWORD)Convert.ChangeType(bytes[i], typeof(DATAWORD));
                                }
                                retVal = true;
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    isInReadProcedure = false;
                    throw new SmartException("ReceiveData failed", e, this);
                }
            }
            else
            {
                isInReadProcedure = false;
                throw new SmartException(string.Format("ReceiveData failed :: Port {0} is closed", Identification), this);
            }
            // Every exit path clears the flag; a path that skipped it would make all later calls
            // return false.
            isInReadProcedure = false;
            return retVal;
        }

        /// <summary>
        /// Precondition: dataIn is null. The method waits only when nothing is pending. A cancel
        /// sets canceled and returns false, and so does a timeout or any other handle. Otherwise it
        /// reads all pending bytes into a new dataIn. A driver exception is logged and the buffer
        /// is reset instead of the exception being thrown.
        /// </summary>
        private bool CheckSerialPortInput(int timeOut, out bool canceled)
        {
            Assert.IsNull(dataIn);
            Assert.IsPositive(timeOut);

            canceled = false;
            if (IsOpen())
            {
                int nrOfBytes = 0;
                int handle = -1;
                try
                {
                    if (serialPort.BytesToRead == 0)
                    {
                        handle = WaitForAnyHandle(timeOut);
                        if (handle == cancelHandle)
                        {
                            canceled = true;
                            return false;
                        }
                        if (handle != dataHandle)
                        {
                            return false;
                        }
                    }

                    nrOfBytes = serialPort.BytesToRead;
                    if (nrOfBytes == 0)
                    {
                        return false;
                    }

                    dataIn = new byte[nrOfBytes];
                    int index = 0;
                    // Read may deliver fewer bytes than the array holds, so dataInLength records
                    // the actual count.
                    index = serialPort.Read(dataIn, 0, nrOfBytes);
                    dataInLength = index;
                    dataInOffset = 0;

                }
                catch (Exception e)
                {
                    log.Warning(Identification + ". Problem read data. exception " + e.Message);
                    ResetDataIn();
                    return false;
                }



            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// The main receive path. It refills dataIn only when it is empty, then copies
        /// min(remaining, count) words. For example, 10 bytes read with count 4 come out over three
        /// calls as 4, 4 and 2 words; the fourth call reads the driver again. A count of zero or
        /// less returns false and keeps the buffer.
        /// </summary>
        public bool ReceiveData(long channelID, int count, int timeOut, out DATAWORD[] data)
        {
            Assert.IsFalse(isDisposed);
            Assert.IsPositive(timeOut);

            // initialize the response buffer to return
            data = null;
            bool retVal = false;
            // Testing and setting the flag under one lock means two threads cannot both get past
            // this point.
            lock (mutex)
            {
                if (isInReadProcedure)
                    return false;
                isInReadProcedure = true;
            }

            {
                {
                    bool canceled = false;
                    // A closed port is not checked here. CheckSerialPortInput returns false for
                    // it, but bytes already in dataIn are still handed out.
                    if (dataIn == null)
                    {
                        CheckSerialPortInput(timeOut, out canceled);
                    }
                    // canceled can only be set by the refill, so this clears the buffer state
                    // after a cancelled wait.
                    if (canceled)
                    {
                        ResetDataIn();
                    }
                    else if (dataIn != null)
                    {
                        var nrOfBytes = System.Math.Min(dataInLength - dataInOffset, count);
                        if (nrOfBytes > 0)
                        {
                            data = new DATAWORD[nrOfBytes];
                            for (int i = 0; i < nrOfBytes; i++)
                            {
                                data[i] = (DATAWORD)Convert.ChangeType(dataIn[dataInOffset], typeof(DATAWORD));
                                dataInOffset++;
                            }
                            // Once every byte is consumed, the buffer is released so that the next
                            // call reads from the driver.
                            int d = dataInLength - dataInOffset;
                            Assert.IsPositiveOrZero(d);
                            if (d == 0)
                            {
                                ResetDataIn();
                            }

                            retVal = true;
                        }
                    }

                }
            }

            // Cleared through the locked setter, so the next caller can enter.
            IsBusy = false;
            return retVal;
        }

        /// <summary>
        /// Sends data to the SerialPort.
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="timeout"></param>
        /// <param name="data"></param>
        public void SendData(long channelID, int timeout, params DATAWORD[] data)
        {

            Assert.IsFalse(isDisposed);

            if (IsOpen())
            {
                byte[] bytes = null;
                int nrOfDataWordsToSend = 0;

                try
                {
                    if (data != null)
                    {
                        nrOfDataWordsToSend = data.Length;

                        bytes = new byte[nrOfDataWordsToSend];
                        string txt = null;
                        for (int i = 0; i < nrOfDataWordsToSend; i++)
                        {
                            Assert.NotNull(data[i]);
                            bytes[i] = (byte)Convert.ChangeType(data[i], typeof(byte));
                            txt += Convert.ToChar(bytes[i]).ToString();
                        }

                        DebugLog(this.Identification + ". Data write: " + txt);
                        StartReading();
                        serialPort.Write(bytes, 0, nrOfDataWordsToSend);
                    }
                }
                catch (Exception e)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Unable to send data to port: " + this.Identification, e);
                    }

                    throw new SmartException("SendData failed", e, this);
                }
            }
            else
            {
                throw new SmartException(string.Format("SendData failed :: Port is closed: {0}", this.Identification), this);
            }
        }

        /// <summary>
        /// change the settings of the communication port.
        /// The settings are not changed if the port is already open
        /// </summary>
        /// <param name="portSettings"></param>
        public void ChangeSettings(string portSettings)
        {
            Assert.IsFalse(isDisposed);
            // Open reads Identification only when it opens the port, so new settings take effect
            // at the next Open. The assert rejects the change while the port is open.
            Assert.IsFalse(IsOpen());

            Identification = portSettings;
        }

        /// <summary>
        /// Checks if the communication port is open
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            Assert.IsFalse(isDisposed);

            return serialPort.IsOpen;
        }

        /// <summary>
        /// reset the communication port.
        /// </summary>
        public void Reset()
        {
            // Clears the driver buffers and the DataProvider store, but not dataIn or inputData.
            // Nothing is done while the port is closed.
            Assert.IsFalse(isDisposed);

            if (IsOpen())
            {
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                _dataRx.Clear();
            }
        }

        /// <summary>
        /// cancel receiving from the communication port.
        /// </summary>
        public void CancelReceive()
        {
            // Signals the cancel handle so that a pending WaitForAnyHandle returns it, then
            // discards the driver input and the store. StopReading runs even when the port is
            // closed.
            Assert.IsFalse(isDisposed);

            if (IsOpen())
            {
                if (cancelHandle >= 0)
                {
                    SetHandle(cancelHandle);
                }
                serialPort.DiscardInBuffer();
                dataStreamReadPosition = 0;
                _dataRx.Clear();
            }
            StopReading();
        }

        /// <summary>
        /// cancel sending on the communication port.
        /// </summary>
        public void CancelSend()
        {
            // Only discards output the driver has not sent yet; a write already under way is not
            // interrupted here.
            Assert.IsFalse(isDisposed);

            if (IsOpen())
            {
                serialPort.DiscardOutBuffer();
            }

        }

        #endregion


        #region IDisposable Members



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Close runs before the flag is set, because it asserts that the port is not disposed. On
        /// the finalizer path the driver port is left alone and the call only logs and sets the
        /// flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // dispose managed resources

                    if (IsOpen())
                    {
                        Close();
                    }

                    serialPort.Dispose();

                }

                log.Debug("SerialPort disposed (" + disposing + ")");
            }
            isDisposed = true;

        }

        #endregion

        /// <summary>
        /// Event handler for when data is received on the serial port
        /// </summary>
        private void DataReceivedCallBack1(object sender, SerialDataReceivedEventArgs e)
        {
            DebugLog("------------DataReceivedCallBack  START--------------------");
            if (dataHandle >= 0)
            {
                SetHandle(dataHandle);
            }
            if (!useDataBuffer)
            {
                DebugLog("!useDataBuffer");
                return;
            }

            try
            {
                int len = serialPort.BytesToRead;
                DebugLog("&&&&&Incoming data on serial port : length = " + len);
                if (len > 0)
                {
                    byte[] rxBuf = new byte[len];
                    len = serialPort.Read(rxBuf, 0, len);
                    string s = Encoding.Default.GetString(rxBuf);
                    // Invoke runs the append on the application's dispatcher thread and blocks
                    // until it is done, so the store is only changed on that thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _dataRx.AddBytes(rxBuf, 0, len);

                        DebugLog("++++++++++++++receivedDataBuffer.Count=" + len);
                    }));
                }
                else
                {
                    DebugLog("DataReceivedCallBack - empty data received");
                }
            }
            catch (Exception e1)
            {
                log.Warning(this.Identification + "DataReceivedCallBack Exception=" + e1.Message);
            }
            DebugLog("------------DataReceivedCallBack  END--------------------");
        }

        /// <summary>
        /// Only wakes a waiting reader. The bytes stay in the driver buffer until ReceiveData reads
        /// them on its own thread.
        /// </summary>
        private void DataReceivedCallBack(object sender, SerialDataReceivedEventArgs e)
        {
            if (dataHandle >= 0)
            {
                SetHandle(dataHandle);
            }
        }

        #region FIELD

        /// <summary>
        /// Uses the open generic type, so every DATAWORD instantiation logs under the same logger.
        /// </summary>
        private static readonly ILogger log = Logging.Logger.GetLogger(typeof(SerialPort<>));
        #endregion
    }
}
