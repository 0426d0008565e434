namespace Selmetra.TORRAFEN.BuildingBlocks.Ports
{
    using System;
    using System.Net.Sockets;
    using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
    using Selmetra.TORRAFEN.BuildingBlocks.Logging;
    using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
    using Selmetra.TORRAFEN.BuildingBlocks.Sockets;
    using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
    using Selmetra.TORRAFEN.BuildingBlocks.Identification;

    /// <summary>
    /// This is a socket port class.
    /// You can open one using the 'Open' method and close this with the 'Close' method.
    /// </summary>
    public class SocketPort<TDataword> : WaitHandling, IPort<TDataword>, IDisposable, IDentifialble
    {
#region Private attributes
        /// <summary>
        /// Object for logging
        /// </summary>
        private static ILogger log = Logger.GetLogger(2);

        /// <summary>
        /// Is debug functionality enabled
        /// </summary>
        private readonly bool enablefulllog;

        /// <summary>
        /// Cancel handle
        /// </summary>
        private int cancelHandle;

        /// <summary>
        /// Data received handle
        /// </summary>
        private int dataHandle;

        /// <summary>
        /// Is the serialPort already disposed?
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// <para>The data socket</para>
        /// </summary>
        private ConnectedSocket connectedSocket;

        /// <summary>
        /// Input storage to ensure byte sequence
        /// </summary>
        private WaitQueue<byte> inputData;

        /// <summary>
        /// Best effort
        /// Byte array
        /// </summary>
        private byte[] dataIn;

        /// <summary>
        /// Best effort
        /// Valid up to position
        /// </summary>
        private int dataInLength;

        /// <summary>
        /// Best effort
        /// Length of byte array that are NOT used
        /// </summary>
        private int dataInOffset;

        /// <summary>
        /// <para>mutex for the best effort method</para>
        /// </summary>
        private object mutex;

        /// <summary>
        /// <para>flag that indicates that is waiting for data</para>
        /// </summary>
        private bool isInReadProcedure;

        /// <summary>
        /// These helpers log only when enablefulllog is set, and the constructors always set it to
        /// false.
        /// </summary>
        private void DebugLog(string txt)
        {
            if (!this.enablefulllog) return;
            log.Debug(txt);
        }
        private void DebugInfo(string txt)
        {
            if (!this.enablefulllog) return;
            log.Info(txt);
        }
        /// <summary>
        /// Despite its name, this helper writes at debug level.
        /// </summary>
        private void DebugWarning(string txt)
        {
            if (!this.enablefulllog) return;
            log.Debug(txt);
        }

        /// <summary>
        /// Returns the best effort buffer to its empty state, so the next ReceiveData reads the
        /// socket again.
        /// </summary>
        private void ResetDataIn()
        {
            this.dataIn = null;
            this.dataInLength = 0;
            this.dataInOffset = 0;
        }

        /// <summary>
        /// The busy flag is guarded by mutex and keeps two receive calls from running on the same
        /// buffers at once.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                lock (this.mutex) return this.isInReadProcedure;
            }
            set
            {
                lock (this.mutex) this.isInReadProcedure = value;
            }
        }
#endregion End region PRIVATE ATTRIBUTES

        public int ReadPosition()
        {
            return 0;
        }

        public int ReadLength()
        {
            return 0;
        }

#region Constructors and factory's
        /// <summary>
        /// Constructor of SocketPort.
        /// </summary>
        public SocketPort()
            : base()
        {
            // This constructor leaves both handle indexes at 0 and registers no handles.
            this.Identification = null;
            this.enablefulllog = false;

            // Base class
            this.cancelHandle = 0;
            this.dataHandle = 0;

            // This class
            this.isDisposed = false;

            this.connectedSocket = null;

            // The queue keeps bytes in arrival order for ReceiveData2.
            this.inputData = new WaitQueue<byte>();
            this.dataIn = null;
            this.dataInLength = 0;
            this.dataInOffset = 0;

            this.mutex = new Object();
            this.isInReadProcedure = false;

            // IInputDevice
            this.Flawless = true;
            this.NrOfChannels = 1;
        }

        /// <summary>
        /// Only this constructor registers the cancel and data handles with the base class.
        /// </summary>
        public SocketPort(string portSettings = null)
            : base()
        {
            this.Identification = portSettings;
            this.enablefulllog = false;

            // Base class
            this.cancelHandle = 0;
            this.dataHandle = 0;

            // This class
            this.isDisposed = false;

            this.connectedSocket = null;

            this.inputData = new WaitQueue<byte>();
            this.dataIn = null;
            this.dataInLength = 0;
            this.dataInOffset = 0;

            this.mutex = new Object();
            this.isInReadProcedure = false;

            // IInputDevice
            this.Flawless = true;

            this.NrOfChannels = 1;

            // The handle indexes are assigned here and replace the 0 values set above.
            this.cancelHandle = this.AddHandle(false, false);
            this.dataHandle = this.AddHandle(false, false);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SocketPort()
        {
            this.Dispose(false);
        }
#endregion End region CONSTRUCTORS AND FACTORY'S

#region Properties
        /// <summary>
        /// Gives a documentation of avaible ports.
        /// </summary>
        public static string[] AvailablePorts
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Identification, hier staat de poort instelling in!.
        /// </summary>
        public string Identification { get; private set; }

        /// <summary>
        /// Device is flawless ?.
        /// </summary>
        public bool Flawless { get; set; }

        /// <summary>
        /// Number of channels, what can be the next channel id.
        /// </summary>
        public long NrOfChannels { get; private set; }
#endregion End region PROPERTIES

#region Public methods/Functions
        /// <summary>
        /// Open the socket set by hostname and port.
        /// </summary>
        public bool Open()
        {
            Assert.IsFalse(this.isDisposed);

            bool result = true;

            // null is accepted to force the unit test to a Constructor(string)
            if (this.connectedSocket != null && this.connectedSocket.Connected)
            {
                // Already Open
                if (log.IsDebugEnabled) 
                {
                    log.Debug(String.Format("Port {0} already open", this.Identification));
                }

                return false;
            }

            // hostname:port
            char[] pSeparator = { ':' };
            // Splitting on ':' means an IPv6 literal yields more than two fields and is refused.
            string[] portsetting = this.Identification.Split(pSeparator);
            int help;

            // Test for settings
            if (portsetting == null || portsetting.Length != 2)
            {
                // A wrong field count returns false, whereas a port that is not numeric throws
                // below.
                return false;
            }

            Assert.NotNull(portsetting[0]);
            Assert.NotNull(portsetting[1]);

            result &= int.TryParse(portsetting[1], out help);
            if (result)
            {
                try
                {
                    // Constructing ConnectedSocket opens the connection, and any failure to
                    // connect is reported only as false.
                    connectedSocket = new ConnectedSocket(portsetting[0], help);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                throw new SmartException(
                    String.Format("Invalid socket port settings: '{0}'", this.Identification),
                    this);
            }

            return result;
        }

        /// <summary>
        /// Close Socketsocket port.
        /// </summary>
        public void Close()
        {
            Assert.IsFalse(this.isDisposed);

            // Close port if not already closed
            if (this.IsOpen())
            {
                // CancelSend does no work here; CancelReceive wakes waiters and drains pending
                // input.
                this.CancelSend();
                this.CancelReceive();

                // Close the port locally, with guarantee regarding network traffic
                this.connectedSocket.Dispose();
                // Set to null so that IsOpen reports closed and Open can reconnect later.
                this.connectedSocket = null;

                if (log.IsDebugEnabled)
                {
                    log.Debug(String.Format("Port {0} closed", this.Identification));
                }
            }
            else
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug(String.Format("Port {0} already closed", this.Identification));
                }
            }
        }

        /// <summary>
        /// Reads straight from the socket with no buffering, in the same way as the serial port
        /// version.
        /// </summary>
        public bool ReceiveData1(long channelID, int count, int timeOut, out TDataword[] data)
        {
            Assert.IsFalse(this.isDisposed);
            Assert.IsPositive(timeOut);

            data = null;
            bool succes = false;

            if (this.IsOpen())
            {
                int handle = -1;

                try
                {
                    // Read if the remote side requests to read when AnythingToReceive or below method WaitForAnyHandle()
                    if (!this.connectedSocket.AnythingToReceive)
                    {
                        handle = this.WaitForAnyHandle(timeOut);
                    }

                    int bytesToRead = connectedSocket.BytesToRead;
                    // A cancel drops the available bytes, and a timeout with nothing buffered
                    // returns false.
                    if (bytesToRead > 0 && handle != this.cancelHandle)
                    {
                        // A count of 0 or less, or one beyond what is available, reads all
                        // available bytes.
                        if (count > 0 && count <= bytesToRead)
                        {
                            bytesToRead = count;
                        }

                        // Read the data
                        byte[] values = new byte[bytesToRead];
                        bytesToRead = connectedSocket.Read(values, 0, bytesToRead);

                        // Convert from byte to TDataword
                        data = new TDataword[bytesToRead];
                        for (int iData = 0; iData < bytesToRead; iData++)
                        {
                            data[iData] = (TDataword)Convert.ChangeType(values[iData], typeof(TDataword));
                        }

                        succes = true;
                    }
                }
                catch (Exception e)
                {
                    throw new SmartException("ReceiveData failed", e, this);
                }
            }
            else
            {
                throw new SmartException(String.Format("ReceiveData failed :: Port {0} is closed", this.Identification), this);
            }

            return succes;
        }

        /// <summary>
        /// Reads through the byte queue, moving the whole socket backlog into it first.
        /// </summary>
        public bool ReceiveData2(long channelID, int count, int timeOut, out TDataword[] data)
        {
            Assert.IsFalse(this.isDisposed);
            Assert.IsPositive(timeOut);

            data = null;
            bool succes = false;

            // A concurrent call returns false at once instead of waiting.
            lock (this.mutex)
            {
                if (this.isInReadProcedure)
                {
                    return false;
                }

                this.isInReadProcedure = true;
            }

            if (this.IsOpen())
            {
                byte[] values = null;
                int bytesToRead = 0;

                // Read the data from the socket and write it to the buffer
                int handle = -1;

                try
                {
                    // Only work on the port if no other data has been received previously
                    if (!this.connectedSocket.AnythingToReceive && inputData.Count == 0)
                    {
                        // Wait for input to become available or the wait to be canceled or a timeout to occur
                        handle = this.WaitForAnyHandle(timeOut);
                    }

                    // On cancel both the socket and the queue are emptied before returning.
                    if (handle == this.cancelHandle)
                    {
                        this.FlushInputStream();

                        this.inputData.Clear();
                        // This assigns the field directly, bypassing the lock the IsBusy property
                        // takes.
                        this.isInReadProcedure = false;

                        return false;
                    }

                    if (inputData.Count == 0)
                    {
                        // The loop drains everything readable so the queue holds the complete
                        // backlog in order.
                        while (this.connectedSocket.AnythingToReceive)
                        {
                            bytesToRead = this.connectedSocket.BytesToRead;
                            values = new byte[bytesToRead];
                            int bytesRead = 0;

                            try
                            {
                                bytesRead = this.connectedSocket.Read(values, 0, bytesToRead);
                            }
                            catch (Exception)
                            {
                                this.isInReadProcedure = false;

                                return false;
                            }

                            // Whatever a read returns is queued, a short read included.
                            if (bytesRead > 0)
                            {
                                // Input data synch queue
                                inputData.PushBuffer(values, bytesRead);
                            }
                        }
                    }

                    // Check queued bytes.
                    if (inputData.Count > 0)
                    {
                        bytesToRead = inputData.Count;

                        if (bytesToRead > 0)
                        {
                            // The same count rule applies: 0 or less, or too large, takes
                            // everything that is queued.
                            if (count > 0 && count <= bytesToRead)
                            {
                                bytesToRead = count;
                            }

                            // Read the data using best effort
                            values = new byte[bytesToRead];
                            // The same timeout bounds this pull, which takes from the front of the
                            // queue.
                            inputData.PullBuffer(
                                values,
                                bytesToRead,
                                timeOut);

                            // Convert from byte to TDataword
                            data = new TDataword[bytesToRead];
                            for (int iData = 0; iData < bytesToRead; iData++)
                            {
                                data[iData] = (TDataword)Convert.ChangeType(values[iData], typeof(TDataword));
                            }

                            succes = true;
                        }
                    }                    
                }
                catch (Exception e)
                {
                    this.isInReadProcedure = false;

                    throw new SmartException(
                        "ReceiveData failed", 
                        e, 
                        this);
                }
            }
            else
            {
                this.isInReadProcedure = false;

                throw new SmartException(
                    String.Format("ReceiveData failed :: Port {0} is closed", 
                    this.Identification), 
                    this);
            }

            this.IsBusy = false;

            return succes;
        }

        /// <summary>
        /// Fills dataIn with one socket read. It may be called only when the buffer is empty, and
        /// it returns false on cancel, timeout, error or no data.
        /// </summary>
        private bool CheckSocketPortInput(int timeOut, out bool canceled)
        {
            Assert.IsNull(this.dataIn);
            Assert.IsPositive(timeOut);

            canceled = false;

            if (this.IsOpen())
            {
                int bytesTotal = 0;

                // Read the data from the socket and write it to the buffer
                int handle = -1;

                try
                {
                    // Only work on the port if no other data has been received previously
                    if (!this.connectedSocket.AnythingToReceive && inputData.Count == 0)
                    {
                        // Wait for input to become available or the wait to be canceled or a timeout to occur
                        handle = this.WaitForAnyHandle(timeOut);
                        // The cancel is reported through the out flag, so the caller can drop any
                        // partial buffer.
                        if (handle == this.cancelHandle)
                        {
                            canceled = true;
                            return false;
                        }
                        else if (handle != this.dataHandle)
                        {
                            return false;
                        }
                    }

                    // Only read from port in below procedure
                    bytesTotal = this.connectedSocket.BytesToRead;
                    // The data handle may already have been set with nothing left to read, so this
                    // case returns false.
                    if (bytesTotal == 0)
                    {
                        return false;
                    }

                    this.dataIn = new byte[bytesTotal];
                    int bytesRead = 0;
                    bytesRead = this.connectedSocket.Read(dataIn, 0, bytesTotal);

                    // Read may return fewer bytes than were available, so the valid length comes
                    // from its result.
                    dataInLength = bytesRead;
                    dataInOffset = 0;
                }
                catch (Exception e)
                {
                    // Read errors are logged as a warning but not thrown, and the caller sees no
                    // data.
                    log.Warning(this.Identification + ". Problem read data. exception " + e.Message);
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
        /// Serves reads out of one buffered socket read; the socket is read again only after the
        /// buffer has been used up.
        /// </summary>
        public bool ReceiveData(long channelID, int count, int timeOut, out TDataword[] data)
        {
            Assert.IsFalse(this.isDisposed);
            Assert.IsPositive(timeOut);

            data = null;
            bool succes = false;

            // A concurrent call returns false at once instead of waiting.
            lock (this.mutex)
            {
                if (this.isInReadProcedure)
                {
                    return false;
                }

                this.isInReadProcedure = true;
            }

            bool canceled = false;
            if (dataIn == null)
            {
                // The return value is ignored, and a null dataIn afterwards means there was
                // nothing to read.
                CheckSocketPortInput(timeOut, out canceled);
            }

            if (canceled)
            {
                ResetDataIn();
            }
            else if (dataIn != null)
            {
                // The count is taken as given, so a count of 0 or less returns no data. Example:
                // 10 buffered at offset 4 with count 3 returns bytes 4 to 6.
                int bytesToRead = Math.Min(dataInLength - dataInOffset, count);
                if (bytesToRead > 0)
                {
                    data = new TDataword[bytesToRead];
                    for (int iData = 0; iData < bytesToRead; iData++)
                    {
                        // The offset advances per byte so the next call continues where this one
                        // stopped.
                        data[iData] = (TDataword)Convert.ChangeType(dataIn[dataInOffset], typeof(TDataword));
                        dataInOffset ++;
                    }

                    int bytesLeft = dataInLength-dataInOffset;
                    Assert.IsPositiveOrZero(bytesLeft);
                    // The buffer is released once it is fully used, which lets the next call read
                    // the socket again.
                    if(bytesLeft==0)
                    {
                        ResetDataIn();
                    }
                    
                    succes = true;
                }
            }

            this.IsBusy = false;

            return succes;
        }

        /// <summary>
        /// Is sending bytes possible?
        /// </summary>
        /// <returns>
        /// The answer to the question.
        /// </returns>
        public bool CanSendData()
        {
            Assert.IsFalse(this.isDisposed);

            // Sending is allowed only when nothing is waiting to be received.
            return (this.IsOpen() && !this.connectedSocket.AnythingToReceive);
        }

        public bool UnlockSending()
        {
            return true;
        }

        /// <summary>
        /// Send bytes to Socketsocket port.
        /// </summary>
        public void SendData(long channelID, int timeout, params TDataword[] data)
        {
            Assert.IsFalse(this.isDisposed);

            if (this.IsOpen())
            {
                try
                {
                    byte[] buffer = null;
                    int dataLength = 0;

                    if (data != null)
                    {
                        // Convert from TDataword to byte
                        dataLength = data.Length;
                        buffer = new byte[dataLength];
                        string bufferString = null;

                        for (int i = 0; i < dataLength; i++)
                        {
                            Assert.NotNull(data[i]);

                            // Values outside 0 to 255 throw OverflowException, which the catch
                            // below rethrows as SmartException, so nothing is sent.
                            buffer[i] = (byte)Convert.ChangeType(data[i], typeof(byte));
                            bufferString += string.Format("[{0}] ", buffer[i]);
                        }

                        // Unlike the serial port, the byte dump is built and logged without first
                        // checking the debug level.
                        log.Debug("Data write: " + bufferString);
                        // Write the data
                        this.connectedSocket.Write(buffer, 0, dataLength);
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
                throw new SmartException(
                          String.Format("SendData failed :: Port is closed: {0}", this.Identification),
                          this);
            }
        }

        /// <summary>
        /// Changes the settings of the connection. These settings are the same as in the <see cref="Open()"/> method.
        /// </summary>
        /// <param name="portSettings">
        /// The portsettings defined as a string.
        /// </param>
        public void ChangeSettings(string portSettings)
        {
            Assert.IsFalse(this.isDisposed);
            // Settings may change only while the port is closed; they apply at the next Open.
            Assert.IsFalse(this.IsOpen());

            // Change port settings
            this.Identification = portSettings;
        }

        /// <summary>
        /// Checks if the port is open.
        /// </summary>
        /// <returns>
        /// True if the port is open, otherwise false.
        /// </returns>
        public bool IsOpen()
        {
            Assert.IsFalse(this.isDisposed);

            if (this.connectedSocket == null)
                return false;

            // Reading Connected can throw on a disposed socket, so that case counts as closed.
            try
            {
                return this.connectedSocket.Connected;
            }
            catch (Exception e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Unable to send data to port: " + this.Identification, e);
                }

                return false;
            }
        }

        /// <summary>
        /// Clears internal buffers of the port.
        /// </summary>
        public void Reset()
        {
            Assert.IsFalse(this.isDisposed);
        }

        /// <summary>
        /// Cancels receiving.
        /// </summary>
        public void CancelReceive()
        {
            Assert.IsFalse(this.isDisposed);

            if (this.IsOpen())
            {
                // The cancel handle is signalled first so a waiting reader wakes, and pending
                // socket input is then drained.
                if (this.cancelHandle >= 0)
                {
                    this.SetHandle(this.cancelHandle);
                    FlushInputStream();
                }
            }
        }

        /// <summary>
        /// <para>Flushes all received data</para>
        /// </summary>
        private void FlushInputStream()
        {
            // The drain locks on this instance, not on mutex, so it does not serialise with
            // IsBusy.
            lock (this)
            {
                string txt = "";

                // The received text is discarded, because the loop only serves to empty the
                // socket.
                while (connectedSocket.AnythingToReceive)
                {
                    txt += connectedSocket.Receive(connectedSocket.BytesToRead);
                }
            }
        }

        /// <summary>
        /// Cancels sending.
        /// </summary>
        public void CancelSend()
        {
            Assert.IsFalse(this.isDisposed);
        }

        /// <summary>
        /// Dispose the data set and if necessary clear the used data buffers. 
        /// Closes open resources, such as open connections and deletes unmanaged objects.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }
#endregion End of region PUBLIC METHODS/FUNCTIONS

#region Protected/Virtual/Private methods/functions
        /// <summary>
        /// Dispose the data set and if necessary clear the used data buffers. 
        /// Closes open resources, such as open connections and deletes unmanaged objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The isDisposed guard makes repeated Dispose calls harmless.
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    if (this.IsOpen())
                    {
                        this.Close();
                    }

                    // Dispose SocketPort Object
                    if (this.connectedSocket != null)
                    {
                        this.connectedSocket.Dispose();
                    }
                }

                log.Debug("SocketPort disposed (" + disposing.ToString() + ")");
            }

            // This is set after the cleanup, since Close asserts that the object is not yet
            // disposed.
            this.isDisposed = true;
        }
#endregion End of region PROTECTED/VIRTUAL/PRIVATE METHODS/FUNCTIONS
    }
}
