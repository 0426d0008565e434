/*
 * Provides a byte port over a TCP connection whose Identification is a "host:port" string, parsed
 * by Open to build a ConnectedSocket. Reads go through a single buffer: CheckSocketPortInput fills
 * it with what the socket holds, ReceiveBytes hands the unread part over at once, and ReceiveByte
 * hands it out one byte per call. A busy flag guarded by mutex turns a second concurrent receive
 * away until the first clears it through IsBusy. Two wait handles, cancel and data, are registered
 * at construction, and CancelReceive sets the cancel one so a waiting read ends as canceled. Close
 * and Dispose cancel pending work before releasing the socket.
 */
#define EnforceStatusCheck

using System;
using System.Net.Sockets;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Sockets;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.BuildingBlocks.Ports
{
    public class SocketPort : WaitHandling.WaitHandling, IPort, IDisposable, IDentifialble
    {
        #region private data members

        /// <summary>
        /// Timeout handed to WaitForAnyHandle when no bytes are pending; when it expires without a
        /// handle, the read returns with no data.
        /// </summary>
        private const int ReadTimeout = 1000;
        private readonly ILogger log = Log.ForContext<SocketPort>();
        private readonly int cancelHandle;
        private readonly int dataHandle;

        private bool isDisposed;
        private ConnectedSocket connectedSocket;
        /// <summary>
        /// Pending input. Null means nothing is buffered; dataInOffset is the index of the next
        /// unread byte and dataInLength the count of valid bytes.
        /// </summary>
        private byte[] dataIn;
        private int dataInLength;
        private int dataInOffset;

        private readonly object mutex;
        /// <summary>
        /// Set under mutex at the start of each receive and cleared through IsBusy at its end.
        /// </summary>
        private bool isInReadProcedure;

        #endregion


        #region constructors

        public SocketPort(string portSettings = null)
        {
            log.Debug($"SocketPort {portSettings}");
            Identification = portSettings;

            cancelHandle = 0;
            dataHandle = 0;

            isDisposed = false;
            connectedSocket = null;
            dataIn = null;
            dataInLength = 0;
            dataInOffset = 0;
            mutex = new object();
            isInReadProcedure = false;
            Flawless = true;
            NrOfChannels = 1;

            // These are the values CheckSocketPortInput compares against what WaitForAnyHandle
            // returns.
            cancelHandle = AddHandle(false, false);
            dataHandle = AddHandle(false, false);
        }

        /// <summary>
        /// Passes false, so only the log and the disposed flag are touched, not the socket.
        /// </summary>
        ~SocketPort()
        {
            Dispose(false);
        }

        #endregion

        #region IPort members :: IDentifialble Members

        /// <summary>
        /// returns the port settings: e.g. 192.168.0.1:1234
        /// </summary>
        public string Identification { get; private set; }

        /// <summary>
        /// Is set to false when data may be corrupted meaning erroneous data may have been logged.
        /// </summary>
        public bool Flawless { get; set; }

        #endregion


        #region IPort members

        /// <summary>
        /// Returns the number of channels supported by the port.
        /// </summary>
        public long NrOfChannels { get; }

        public bool Open()
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);

            // An already connected port is not reopened; the caller gets false.
            if (connectedSocket != null && connectedSocket.Connected)
            {
                log.Debug($"Port {Identification} already open");
                return false;
            }

            var ipAndPort = Identification.Split(':');
            if (ipAndPort.Length != 2)
            {
                return false;
            }

            Assert.NotNull(ipAndPort[0], Interrogation.Level1);
            Assert.NotNull(ipAndPort[1], Interrogation.Level1);

            int port;
            // Unlike a malformed shape, a non-numeric port throws: "host:abc" raises
            // SmartException.
            if (!int.TryParse(ipAndPort[1], out port))
            {
                throw new SmartException($"Invalid socket port settings: '{Identification}'", this);
            }

            // Every connection failure ends as false. Timeouts are logged at debug, other socket
            // errors as warnings, and anything else as an error.
            try
            {
                connectedSocket = new ConnectedSocket(ipAndPort[0], port);
                log.Debug($"socket {Identification} connected to host {ipAndPort[0]} port {port}");
                return true;
            }
            catch (SocketException e)
            {
                if(e.SocketErrorCode == SocketError.TimedOut)
                {
                    log.Debug($"socket {Identification} timed out");
                    return false;
                }

                log.Warning(e, $"socket {Identification} responds with unexpected  {e.SocketErrorCode}");
                return false;
            }
            catch (Exception e)
            {
                log.Error(e, "unexpected socket error");
                return false;
            }
        }

        public void Close()
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);

            if(IsOpen())
            {
                // Cancellation sets the cancel handle and flushes pending input while the socket
                // still exists. Only then is the socket disposed and dropped, after which IsOpen
                // reports false.
                CancelSend();
                CancelReceive();
                connectedSocket.Dispose();
                connectedSocket = null;

                log.Debug($"socket port {Identification} closed successfully");
            }
        }

        /// <summary>
        /// Requires an empty buffer. It ends in one of three ways: canceled set, dataIn left null
        /// (timeout or nothing to read), or dataIn filled with the bytes read.
        /// </summary>
        private void CheckSocketPortInput(out bool canceled)
        {
            Assert.IsNull(dataIn, Interrogation.Level1);

            canceled = false;

            if (IsOpen())
            {
                try
                {
                    // Waits only when nothing is pending. Cancel and timeout return early; the
                    // data handle falls through to the read.
                    if (!connectedSocket.AnythingToReceive)
                    {
                        int handle = WaitForAnyHandle(ReadTimeout);
                        if (handle == cancelHandle)
                        {
                            canceled = true;
                            return;
                        }

                        if (handle == dataHandle)
                        {
                            // Hold on
                        }
                        else
                        {
                            // timeout, no data available
                            return;
                        }
                    }

                    // compute the number of bytes to read - don't block
                    var bytesToRead = connectedSocket.BytesToRead;
                    // Can still be zero after the data handle fires, so dataIn stays null and the
                    // caller gets nothing.
                    if (bytesToRead == 0)
                    {
                        return;
                    }

                    // The buffer is sized to the reported count, but dataInLength takes what Read
                    // actually returned: 10 reported and 6 read gives length 6 and offset 0.
                    dataIn = new byte[bytesToRead];
                    // read the bytes
                    var bytesRead = connectedSocket.Read(dataIn, 0, bytesToRead);
                    dataInLength = bytesRead;

                    dataInOffset = 0;
                }
                catch(Exception e)
                {
                    // A read failure is logged and the buffer cleared, so the caller sees no data
                    // rather than an exception.
                    log.Warning($"{Identification}. Problem read data. exception {e.Message}");
                    ResetDataIn();
                }
            }
        }

        public bool ReceiveBytes(out byte[] data)
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);

            data = null;
            var retVal = false;

            // Check and set in one locked step: a concurrent second call returns false at once and
            // leaves the buffer alone.
            lock (mutex)
            {
                if (isInReadProcedure)
                {
                    return false;
                }

                isInReadProcedure = true;
            }

            var swCanceled = false;
            // Bytes left over by ReceiveByte are drained first, without touching the socket.
            if (dataIn == null)
            {
                CheckSocketPortInput(out swCanceled);
            }

            if (swCanceled)
            {
                ResetDataIn();
            }
            else if (dataIn != null)
            {
                // The unread bytes pass to the caller and the port forgets the buffer, so the next
                // read allocates a new one.
                var count = dataInLength - dataInOffset;
                // With length 6 and offset 2, four bytes are copied from index 2.
                if (count > 0)
                {
                    data = new byte[count];
                    Array.Copy(dataIn, dataInOffset, data, 0, count);
                    retVal = true;
                }
                ResetDataIn();
            }

            // Clears the busy flag taken above so the next receive can proceed.
            IsBusy = false;

            return retVal;
        }

        /// <summary>
        /// Returns one byte per call and keeps the rest buffered for later calls, falling back to
        /// the socket only when the buffer is empty.
        /// </summary>
        public bool ReceiveByte(out byte data)
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);

            data = 0;
            var retVal = false;

            lock (mutex)
            {
                if (isInReadProcedure)
                {
                    return false;
                }

                isInReadProcedure = true;
            }

            var swCanceled = false;
            if (dataIn == null)
                CheckSocketPortInput(out swCanceled);

            if (swCanceled)
            {
                ResetDataIn();
            }
            else if (dataIn != null)
            {
                // With length 3 and offset 2, this returns dataIn[2] and moves the offset to 3.
                // The rest is then 0, so the buffer resets.
                var bytesAvailable = System.Math.Min(dataInLength - dataInOffset, 1);
                if (bytesAvailable != 0)
                {
                    if (bytesAvailable == 1)
                    {
                        data = dataIn[dataInOffset++];
                        var rest = dataInLength - dataInOffset;
                        Assert.IsPositiveOrZero(rest);
                        if (rest == 0)
                        {
                            ResetDataIn();
                        }
                        retVal = true;
                    }
                }
                else
                {
                    // A buffer with nothing unread is dropped so the next call reads the socket.
                    ResetDataIn();
                }
            }
            IsBusy = false;

            return retVal;
        }

        /// <summary>
        /// A closed port throws. Null data returns false, and a write error is logged at debug and
        /// also returns false.
        /// </summary>
        public bool SendData(int timeout, params byte[] data)
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);

            if(IsOpen())
            {
                try
                {
                    if (data != null)
                    {
                        // Checking the level first avoids building the escaped and hex strings
                        // when debug output is off.
                        if(log.IsEnabled( LogEventLevel.Debug))
                        {
                            log.Debug($"Writing (txt) to {Identification}: {ByteArrayExtension.ToEscapedAsciiString(data)}");
                            log.Debug($"Writing (hex) to {Identification}: {data.ToHexString()}");
                        }

                        connectedSocket.Write(data, 0, data.Length);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    log.Debug(e, $"Unable to send data to port: {Identification}");
                }
            }
            else
            {
                throw new SmartException($"SendData failed :: Port is closed: {Identification}", this);
            }
            return false;
        }

        /// <summary>
        /// Settings can change only while the port is closed; they take effect on the next Open.
        /// </summary>
        public void ChangeSettings(string portSettings)
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);
            Assert.IsFalse(IsOpen(), Interrogation.Level1);

            Identification = portSettings;
        }

        /// <summary>
        /// Any exception while reading Connected counts as closed.
        /// </summary>
        public bool IsOpen()
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);

            if (connectedSocket == null)
            {
                return false;
            }

            try
            {
                return connectedSocket.Connected;
            }
            catch (Exception e)
            {
                if(log.IsEnabled( LogEventLevel.Debug))
                {
                    log.Debug(e, $"Unable to send data to port: {Identification}");
                }
                return false;
            }
        }

        public void Reset(TimeSpan waitTime)
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);
        }

        public void CancelReceive()
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);

            if(IsOpen() && cancelHandle >= 0)
            {
                // A reader waiting in CheckSocketPortInput sees cancelHandle and returns canceled.
                // The flush then discards bytes that would otherwise arrive after the cancel.
                SetHandle(cancelHandle);
                FlushInputStream();
            }
        }

        /// <summary>
        /// Keeps receiving BytesToRead until nothing is pending. It locks on the instance, not on
        /// mutex.
        /// </summary>
        private void FlushInputStream()
        {
            lock(this)
            {
                var dummy = "";

                //clear the input buffer
                while (connectedSocket.AnythingToReceive)
                {
                    dummy += connectedSocket.Receive(connectedSocket.BytesToRead);
                }
            }
        }

        public void CancelSend()
        {
            Assert.IsFalse(isDisposed, Interrogation.Level1);
            // Send is currently synchronous
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns the buffer to the empty state that makes the next receive read the socket.
        /// </summary>
        private void ResetDataIn()
        {
            dataIn = null;
            dataInLength = 0;
            dataInOffset = 0;
        }

        /// <summary>
        /// True while a receive is running. Both receive methods clear it at their end through this
        /// setter.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                lock (mutex)
                {
                    return isInReadProcedure;
                }
            }
            set
            {
                lock(mutex)
                {
                    isInReadProcedure = value;
                }
            }
        }

        #endregion

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// isDisposed is set only after this block because Close and IsOpen assert the port is not
        /// yet disposed. Repeated calls skip the block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (IsOpen())
                    {
                        Close();
                    }
                    connectedSocket?.Dispose();
                }

                log.Debug($"SocketPort disposed ({disposing})");
            }

            isDisposed = true;
        }
        #endregion
    }
}
