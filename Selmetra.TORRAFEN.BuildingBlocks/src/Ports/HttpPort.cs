namespace Selmetra.TORRAFEN.BuildingBlocks.Ports
{
    using System;
    using System.IO.Ports;
    using System.Net.Sockets;
    using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
    using Selmetra.TORRAFEN.BuildingBlocks.Logging;
    using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
    using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
    using Selmetra.TORRAFEN.BuildingBlocks.Identification;

    /// <summary>
    /// This is a HTTP port class.
    /// You can open one using the 'Open' method and close this with the 'Close' method.
    /// </summary>
    public class HttpPort<TDataword> : WaitHandling, IPort<TDataword>, IDisposable, IDentifialble
    { 
        /// <summary>
        /// Always returns 0, because this port keeps no read cursor.
        /// </summary>
        public int ReadPosition()
        {
            return 0;
        }

        /// <summary>
        /// Always returns 0, because this port keeps no buffered length.
        /// </summary>
        public int ReadLength()
        {
            return 0;
        }


#region Private attributes

        /// <summary>
        /// Object for logging
        /// </summary>
        private static readonly ILogger Log = Logger.GetLogger(2);

        /// <summary>
        /// Object for HTTPPort status changes.
        /// </summary>
        private readonly System.IO.Ports.SerialPort httpPort = new System.IO.Ports.SerialPort();

        /// <summary>
        /// Is the HttpPort already disposed?
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Cancel handle
        /// </summary>
        private int cancelHandle;

        /// <summary>
        /// Data received handle
        /// </summary>
        private int dataHandle;

#endregion End region PRIVATE ATTRIBUTES


#region Constructors and factory's

        /// <summary>
        /// Regular constructor of HttpPort.
        /// </summary>
        public HttpPort()
            : base()
        {
            // This port has no settings, so Open cannot run until ChangeSettings supplies them.
            this.Identification = null;
            this.Flawless = true;

            // Only a single channel is offered, so channel ids passed to the methods are ignored.
            this.NrOfChannels = 1;
            // The handle indexes come from the base class; ReceiveData compares against
            // cancelHandle to tell a cancel apart from data or a timeout.
            this.cancelHandle = this.AddHandle(false, false);
            this.dataHandle = this.AddHandle(false, false);

            // Incoming serial data signals dataHandle, which wakes any receiver blocked in
            // WaitForAnyHandle.
            httpPort.DataReceived += new SerialDataReceivedEventHandler(this.DataReceivedCallBack);
        }

        /// <summary>
        /// Regular constructor of HttpPort
        /// </summary>
        /// <param name="portSettings">
        /// The port settings: port name, baudrate, parity letter, databits and stopbits.
        /// </param>
        public HttpPort(string portSettings = null)
            : base()
        {
            // The settings string has the form name:baud:parity:databits:stopbits, and a comma may
            // be used in place of any colon.
            this.Identification = portSettings;
            this.Flawless = true;

            this.NrOfChannels = 1;
            this.cancelHandle = this.AddHandle(false, false);
            this.dataHandle = this.AddHandle(false, false);

            httpPort.DataReceived += new SerialDataReceivedEventHandler(this.DataReceivedCallBack);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~HttpPort()
        {
            // The finalizer passes false so that no managed objects are touched during
            // finalisation.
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
                // Always returns null, so callers must not enumerate it.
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
#endregion End of region PROPERTIES


#region Public methods/Functions

        /// <summary>
        /// _Open the port set by Port-Number.
        /// </summary>
        /// <returns>
        /// Succes of open Http port.
        /// Return true if succeed, eles false.
        /// </returns>
        /// <exception cref="IllegalStateException">
        /// If the connection is disposed.
        /// </exception>
        public bool Open()
        {
            // Every public member asserts that the object is not disposed before doing any work.
            Assert.IsFalse(this.isDisposed);

            bool result = true;

            // Opening twice returns false instead of throwing, and the port stays open as it was.
            if (httpPort.IsOpen)
            {
                // Already Open
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(String.Format("Port {0} already open", this.Identification));
                }

                return false;
            }

            // Portname:PortSpeed:Parity:DataBits:StopBits
            char[] pSeparator = { ':', ',' };
            // Example: "COM3:9600:n:8:1" sets port COM3 at 9600 baud, no parity, 8 data bits and 1
            // stop bit. A null Identification throws NullReferenceException here.
            string[] portsetting = this.Identification.Split(pSeparator);
            int help;

            // Test for settings
            if (portsetting.Length != 5)
            {
                // A wrong field count returns false, whereas bad values in the fields throw
                // SmartException.
                return false;
            }

            Assert.NotNull(portsetting[0]);
            Assert.NotNull(portsetting[1]);
            Assert.NotNull(portsetting[2]);
            Assert.NotNull(portsetting[3]);
            Assert.NotNull(portsetting[4]);

            // Fill the specified settings
            httpPort.PortName = portsetting[0];

            // The &= means a failed parse of the baud rate keeps result false, and this leads to
            // the throw below.
            result &= int.TryParse(portsetting[1], out help);
            if (result)
            {
                httpPort.BaudRate = help;
            }

            // Parity is matched on a single letter regardless of case, and any other letter throws
            // SmartException at once.
            switch (portsetting[2].ToLower())
            {
                case "e":
                    httpPort.Parity = System.IO.Ports.Parity.Even;
                    break;
                case "m":
                    httpPort.Parity = System.IO.Ports.Parity.Mark;
                    break;
                case "n":
                    httpPort.Parity = System.IO.Ports.Parity.None;
                    break;
                case "o":
                    httpPort.Parity = System.IO.Ports.Parity.Odd;
                    break;
                case "s":
                    httpPort.Parity = System.IO.Ports.Parity.Space;
                    break;
                default:
                    throw new SmartException("Invalid parity field", this);
            }

            // The data bits are parsed even when the baud rate failed, but result stays false
            // either way.
            result &= int.TryParse(portsetting[3], out help);
            if (result)
            {
                httpPort.DataBits = help;
            }

            // The value 0 maps to StopBits.None, which SerialPort rejects with
            // ArgumentOutOfRangeException, so that setting never succeeds.
            switch (portsetting[4].ToLower())
            {
                case "0":
                    httpPort.StopBits = System.IO.Ports.StopBits.None;
                    break;
                case "1":
                    httpPort.StopBits = System.IO.Ports.StopBits.One;
                    break;
                case "1.5":
                    httpPort.StopBits = System.IO.Ports.StopBits.OnePointFive;
                    break;
                case "2":
                    httpPort.StopBits = System.IO.Ports.StopBits.Two;
                    break;
                default:
                    throw new SmartException("Invalid stopbits field", this);
            }

            // Open the port when all the settings are correct
            if (result)
            {
                try
                {
                    httpPort.Open();
                    // Stale bytes left in the driver buffers are discarded so the first read holds
                    // only new traffic.
                    httpPort.DiscardInBuffer();
                    httpPort.DiscardOutBuffer();

                    result = httpPort.IsOpen;
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(String.Format("Port {0} opened successfully", this.Identification));
                    }
                }
                catch (Exception e)
                {
                    // An open failure is logged as a warning and reported as false rather than
                    // thrown.
                    Log.Warning(String.Format("Unable to open port {0}", this.Identification), e);

                    result = false;
                }
            }
            else
            {
                throw new SmartException(
                    String.Format("Invalid port settings: '{0}'", this.Identification),
                    this);
            }

            return result;
        }

        /// <summary>
        /// Close Http port.
        /// </summary>
        /// <exception cref="IllegalStateException">
        /// If the connection is disposed.
        /// </exception>
        public void Close()
        {
            Assert.IsFalse(this.isDisposed);

            // Close port if not already closed
            if (this.IsOpen())
            {
                // Both cancels run before the port closes, so a receiver blocked on the cancel
                // handle wakes up first.
                this.CancelSend();
                this.CancelReceive();
                httpPort.Close();

                if (Log.IsDebugEnabled)
                {
                    Log.Debug(String.Format("Port {0} closed", this.Identification));
                }
            }
            else
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(String.Format("Port {0} already closed", this.Identification));
                }
            }
        }

        /// <summary>
        /// Read data from Http port.
        /// </summary>
        /// <param name="count">
        /// Number of bytes to read.
        /// </param>
        /// <param name="timeOut">
        /// Milliseconds before timeout ends.
        /// </param>
        /// <param name="data">
        /// Data that is read from Http port.
        /// </param>
        /// <exception cref="IllegalStateException">
        /// If the connection is disposed.
        /// </exception>
#region Be careful with overload ReadData
        /// <returns>
        /// Succes of reading characters.
        /// </returns>
        public bool ReceiveData(long channelId, int count, int timeOut, out TDataword[] data)
        {
            Assert.IsFalse(this.isDisposed);
            // The timeout must be positive, and it bounds the wait only when no bytes are buffered
            // yet.
            Assert.IsPositive(timeOut);

            data = null;
            bool succes = false;

            if (this.IsOpen())
            {
                int handle = -1;

                try
                {
                    // Wait for input to become available or the wait to be canceled or a timeout to occur
                    if (httpPort.BytesToRead == 0)
                    {
                        // The wait ends with the index of the handle that was set, or some other
                        // value on timeout.
                        handle = this.WaitForAnyHandle(timeOut);
                    }

                    // Receive data
                    int bytesToRead = httpPort.BytesToRead;

                    // Make sure data is available so it can be read
                    if (bytesToRead > 0 && handle != this.cancelHandle)
                    {
                        // A count of 0 or less, or one larger than what is buffered, reads
                        // everything available. Example: 10 buffered and count 4 reads 4, count 20
                        // reads 10.
                        if (count > 0 && count <= bytesToRead)
                        {
                            bytesToRead = count;
                        }

                        byte[] values = new byte[bytesToRead];
                        // Read may return fewer bytes than asked for, so the result array is sized
                        // by the actual count.
                        bytesToRead = httpPort.Read(values, 0, bytesToRead);

                        // Convert from byte to TDataword
                        data = new TDataword[bytesToRead];
                        for (int iData = 0; iData < bytesToRead; iData++)
                        {
                            // Each byte is converted through Convert.ChangeType, so TDataword must
                            // be IConvertible and able to hold 0 to 255.
                            data[iData] = (TDataword)Convert.ChangeType(values[iData], typeof(TDataword));
                        }

                        succes = true;
                    }
                }
                catch (Exception e)
                {
                    // Every failure, including a bad conversion, is rethrown as SmartException
                    // with the cause attached.
                    throw new SmartException("ReceiveData failed", e, this);
                }
            }
            else
            {
                throw new SmartException(String.Format("ReceiveData failed :: Port {0} is closed", this.Identification), this);
            }

            return succes;
        }
#endregion Be careful with overload ReadData

        /// <summary>
        /// Is sending bytes possible?
        /// </summary>
        /// <returns>
        /// The answer to the question.
        /// </returns>
        /// <exception cref="IllegalStateException">
        /// If the connection is disposed.
        /// </exception>
        public bool CanSendData()
        {
            Assert.IsFalse(this.isDisposed);

            // Sending is allowed only when no unread input is waiting.
            return (this.IsOpen() && httpPort.BytesToRead == 0);
        }

        public bool UnlockSending()
        {
            return true;
        }

        /// <summary>
        /// Send bytes to Http port.
        /// </summary>
        /// <param name="data">
        /// Bytes to send.
        /// </param>
        /// <exception cref="IllegalStateException">
        /// If the connection is disposed.
        /// </exception>
        public void SendData(long channelID, int timeout, params TDataword[] data)
        {
            Assert.IsFalse(this.isDisposed);

            if (this.IsOpen())
            {
                try
                {
                    if (data != null)
                    {
                        // Convert from TDataword to byte
                        int dataLength = data.Length;
                        byte[] buffer = new byte[dataLength];
                        string bufferString = null;

                        for (int i = 0; i < dataLength; i++)
                        {
                            // A value type element is never null, so this check applies only when
                            // TDataword is a reference type.
                            Assert.NotNull(data[i]);
                            // Values outside 0 to 255 throw OverflowException, which the catch
                            // below rethrows as SmartException, so nothing is sent.
                            buffer[i] = (byte)Convert.ChangeType(data[i], typeof(byte));

                            if (Log.IsDebugEnabled)
                            {
                                // The byte dump is built only when debug logging is on, to avoid
                                // string work otherwise.
                                bufferString += String.Format("[{0}] ", buffer[i]);
                            }
                        }

                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("Data write: " + bufferString);
                        }

                        httpPort.Write(buffer, 0, dataLength);
                    }
                }
                catch (Exception e)
                {
                    // Send failures are logged at debug level and rethrown as SmartException
                    // with the cause attached.
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Unable to send data to port: " + this.Identification, e);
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
        /// <exception cref="IllegalStateException">
        /// If the connection has already been <see cref="Open()"/> or is <see cref="isDisposed"/>.
        /// </exception>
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

            // Always returns true, so every IsOpen guard in this class passes even before Open.
            return (true);
        }

        /// <summary>
        /// Clears internal buffers of the port.
        /// </summary>
        public void Reset()
        {
            Assert.IsFalse(this.isDisposed);

            if (this.IsOpen())
            {
                httpPort.DiscardInBuffer();
                httpPort.DiscardOutBuffer();
            }
        }

        /// <summary>
        /// Cancels receiving.
        /// </summary>
        public void CancelReceive()
        {
            Assert.IsFalse(this.isDisposed);

            if (this.IsOpen())
            {
                if (this.cancelHandle >= 0)
                {
                    this.SetHandle(this.cancelHandle);
                }

                // The cancel signal is set before the input is discarded, so a waiting reader sees
                // the cancel and does not read partial data.
                httpPort.DiscardInBuffer();
            }
        }

        /// <summary>
        /// Cancels sending.
        /// </summary>
        public void CancelSend()
        {
            Assert.IsFalse(this.isDisposed);

            if (this.IsOpen())
            {
                httpPort.DiscardOutBuffer();
            }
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
                    // Only on the disposing path are managed members touched, because during
                    // finalisation they may already be collected.
                    if (this.IsOpen())
                    {
                        this.Close();
                    }

                    // Dispose HTTPPort Object
                    httpPort.Dispose();
                }

                Log.Debug("HttpPort disposed (" + disposing.ToString() + ")");
            }

            // This is set after the cleanup, since Close asserts that the object is not yet
            // disposed.
            this.isDisposed = true;
        }

        /// <summary>
        /// Callback that is called when data is received on the serialport
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void DataReceivedCallBack(object sender, SerialDataReceivedEventArgs e)
        {
            // A negative index means no handle was registered, so there is nothing to signal.
            if (this.dataHandle >= 0)
            {
                this.SetHandle(this.dataHandle);
            }
        }
#endregion End of region PROTECTED/VIRTUAL/PRIVATE METHODS/FUNCTIONS

    }
}
