/*
 * Open parses the settings and opens either a SerialPort or, after an IOException on Unix, a raw
 * libc descriptor. It then starts a background Read thread that polls whichever of the two is
 * open. The reader and the callers share the queue and the dataReceived event: each received chunk
 * is enqueued and the event set, while ReceiveByte, Reset and CancelReceive take bytes from the
 * queue or wait on and signal the event. SendData writes from the caller's thread. Open and Close
 * serialize on portLock; the receive and send methods don't take it.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.BuildingBlocks.Ports
{
    /// <summary>
    /// The serial (USB-COM) port of the instruments. Settings are "port:baud,parity,databits,stopbits",
    /// e.g. "COM3:19200,n,8,1" or "/dev/ttyUSB0:19200,n,8,1"; they take effect at the next Open.
    /// While open, a reader thread moves the received bytes into a queue, from which ReceiveByte
    /// takes them one at a time, waiting up to a second for one to arrive.
    /// Under Mono, System.IO.Ports can't open a pseudo-terminal (it fails setting the modem lines,
    /// which a pseudo-terminal lacks); there the port is opened as a plain terminal device through
    /// the C library, the line settings being those the terminal already has.
    /// </summary>
    public class SelmetraSerialPort : IPort
    {
        /// <summary>
        /// This is how long ReceiveByte waits when the queue is empty.
        /// </summary>
        private const int ReceiveTimeout = 1000;
        /// <summary>
        /// This is the SerialPort read timeout and the poll timeout, so the reader checks reading
        /// at least every 100 ms; Close waits five times this, 500 ms, for the reader to end.
        /// </summary>
        private const int ReaderPollTimeout = 100;

        private readonly ILogger log = Log.ForContext<SelmetraSerialPort>();
        private readonly SelmetraSerialPortQueue queue = new SelmetraSerialPortQueue();
        /// <summary>
        /// Auto-reset: a Set releases one wait. A Set made while nobody waits is kept for the next
        /// WaitOne.
        /// </summary>
        private readonly AutoResetEvent dataReceived = new AutoResetEvent(false);
        private readonly object portLock = new object();

        private SerialPort serialPort;
        /// <summary>
        /// -1 means no descriptor is open; only the Unix fallback in Open sets a value of 0 or
        /// more.
        /// </summary>
        private int terminal = -1;
        private Thread reader;
        /// <summary>
        /// The field is volatile so the reader thread sees Close's false without taking a lock.
        /// </summary>
        private volatile bool reading;
        private bool isDisposed;

        public SelmetraSerialPort(string portSettings = null)
        {
            Identification = portSettings;
            Flawless = true;
        }

        /// <summary>
        /// The port settings, e.g. "COM3:19200,n,8,1".
        /// </summary>
        public string Identification { get; private set; }

        public bool Flawless { get; set; }

        /// <summary>
        /// False when the port is already open, the settings are not understood or the port won't
        /// open.
        /// </summary>
        public bool Open()
        {
            lock (portLock)
            {
                // An open port is left as it is; the caller has to Close it before reopening with
                // new settings.
                if (IsOpen())
                {
                    log.Debug($"Port {Identification} already open");
                    return false;
                }

                // For example, "/dev/ttyUSB0:19200,n,8,1" splits at its last colon into the name
                // "/dev/ttyUSB0" and the fields 19200, n, 8, 1. A null Identification gives -1, so
                // fields is null and Open returns false.
                var separator = Identification?.LastIndexOf(':') ?? -1;
                var fields = separator < 0 ? null : Identification.Substring(separator + 1).Split(',');
                // Only the baud rate and data bits are checked here; unknown parity or stop-bit
                // text falls back to None and One in ToParity and ToStopBits.
                if (fields == null || fields.Length != 4
                    || !int.TryParse(fields[0], out var baudRate)
                    || !int.TryParse(fields[2], out var dataBits))
                {
                    log.Warning($"Invalid port settings '{Identification}'");
                    return false;
                }

                try
                {
                    // With ReadTimeout set, Read throws a TimeoutException about every 100 ms
                    // while the line is idle, and Read swallows it.
                    serialPort = new SerialPort(Identification.Substring(0, separator), baudRate, ToParity(fields[1]), dataBits, ToStopBits(fields[3]))
                    {
                        ReadTimeout = ReaderPollTimeout
                    };
                    serialPort.Open();
                    // Bytes that were buffered before the port opened are dropped.
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                }
                catch (IOException exception) when (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // This releases the half-opened SerialPort and nulls the field, so IsOpen then
                    // goes by the descriptor and the reader thread gets null as its state.
                    CloseSerialPort();
                    // O_NOCTTY keeps the device from becoming the process's controlling terminal.
                    // O_NONBLOCK makes read and write return at once, which leaves the waiting to
                    // poll in ReadTerminal and WriteTerminal.
                    terminal = open(Identification.Substring(0, separator), ReadWrite | NoControllingTerminal | NonBlocking);
                    if (terminal < 0)
                    {
                        log.Debug($"Unable to open port {Identification}: {exception.Message}");
                        return false;
                    }
                }
                catch (Exception exception)
                {
                    log.Debug($"Unable to open port {Identification}: {exception.Message}");
                    CloseSerialPort();
                    return false;
                }

                // Bytes left over from an earlier opening are dropped.
                queue.Clear();
                reading = true;
                reader = new Thread(Read) { Name = "SelmetraSerialPort " + Identification, IsBackground = true };
                // The thread gets the port object that is current now (null in terminal mode), so
                // it picks its source once rather than reading the field.
                reader.Start(serialPort);

                log.Debug($"Port {Identification} opened");
                return true;
            }
        }

        public void Close()
        {
            lock (portLock)
            {
                // When nothing is open this returns early, so a second Close does nothing.
                if (serialPort == null && terminal < 0)
                {
                    return;
                }

                reading = false;
                // The join is bounded at 500 ms. If the reader is still inside a read when the
                // handle closes, its exception arrives with reading false and isn't logged.
                reader?.Join(5 * ReaderPollTimeout);
                reader = null;
                CloseSerialPort();
                // This wakes a ReceiveByte that is waiting, so it gives up at once instead of
                // sitting out its second.
                CancelReceive();

                log.Debug($"Port {Identification} closed");
            }
        }

        public bool ReceiveByte(out byte word)
        {
            // Queued bytes are handed out without checking whether the port is still open.
            if (queue.Dequeue(out word))
            {
                return true;
            }

            if (!IsOpen())
            {
                return false;
            }

            // The wait's result is ignored and the second Dequeue decides. It returns false after
            // a second of silence, or sooner when CancelReceive fires or a leftover Set for bytes
            // already taken releases the wait.
            dataReceived.WaitOne(ReceiveTimeout);
            return queue.Dequeue(out word);
        }

        /// <summary>
        /// False when the port is closed or the bytes can't be written within timeout milliseconds.
        /// </summary>
        public bool SendData(int timeout, params byte[] data)
        {
            // The terminal path comes first. Open's fallback nulls serialPort before it sets
            // terminal, so at most one of the two is ever in use.
            if (terminal >= 0 && data != null)
            {
                return WriteTerminal(timeout, data);
            }

            // A local copy is used because Close may null the field meanwhile; writing to a port
            // closed in between throws, and the catch below handles it.
            var port = serialPort;
            if (port == null || !port.IsOpen || data == null)
            {
                return false;
            }

            try
            {
                // A timeout of zero or less means the write may wait forever.
                port.WriteTimeout = timeout > 0 ? timeout : SerialPort.InfiniteTimeout;
                port.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception exception)
            {
                log.Debug(exception, $"Unable to send data to port: {Identification}");
                return false;
            }
        }

        public void ChangeSettings(string portSettings)
        {
            Identification = portSettings;
        }

        public bool IsOpen()
        {
            // When a SerialPort object exists it decides, open or not; otherwise the libc
            // descriptor decides.
            return serialPort?.IsOpen ?? terminal >= 0;
        }

        /// <summary>
        /// Drops what was received and waits until the instrument has been silent for
        /// silenceThreshold, dropping what still arrives meanwhile.
        /// </summary>
        public void Reset(TimeSpan silenceThreshold)
        {
            // For example, with a 200 ms threshold, each chunk that arrives sets the event, so the
            // wait returns true and the loop clears again. Only 200 ms with no Set ends the loop,
            // and a Set left from before costs one extra round. A closed port ends the loop at
            // once.
            do
            {
                queue.Clear();
            }
            while (IsOpen() && dataReceived.WaitOne(silenceThreshold));

            // Anything enqueued just before the last wait timed out is dropped.
            queue.Clear();
        }

        /// <summary>
        /// Drops the received bytes and wakes a ReceiveByte that is waiting.
        /// </summary>
        public void CancelReceive()
        {
            queue.Clear();
            dataReceived.Set();
        }

        public void CancelSend()
        {
            try
            {
                // Only a SerialPort has an output buffer to discard; writes to the terminal can't
                // be cancelled here.
                if (serialPort?.IsOpen == true)
                {
                    serialPort.DiscardOutBuffer();
                }
            }
            catch (Exception exception)
            {
                log.Debug(exception, $"Unable to discard the output of port: {Identification}");
            }
        }

        public void Dispose()
        {
            // This guard keeps a second Dispose from disposing the event again.
            if (!isDisposed)
            {
                Close();
                dataReceived.Dispose();
                isDisposed = true;
            }
        }

        private void Read(object state)
        {
            var port = (SerialPort)state;
            // Each pass moves up to 4096 bytes into the queue as one chunk, with one Set for the
            // whole chunk.
            var buffer = new byte[4096];

            while (reading)
            {
                try
                {
                    // A null port means terminal mode.
                    var count = port != null ? port.Read(buffer, 0, buffer.Length) : ReadTerminal(buffer);
                    if (count > 0)
                    {
                        queue.Enqueue(buffer, count);
                        dataReceived.Set();
                    }
                }
                catch (TimeoutException)
                {
                }
                catch (Exception exception)
                {
                    // An error that comes after Close cleared reading is expected and ignored. Any
                    // other error is logged, and the 100 ms pause keeps a lasting error from
                    // spinning the loop.
                    if (reading)
                    {
                        log.Warning(exception, $"Reading port {Identification} failed");
                        Thread.Sleep(ReaderPollTimeout);
                    }
                }
            }
        }

        private void CloseSerialPort()
        {
            try
            {
                // Failures are only logged, and the field is nulled in any case.
                serialPort?.Close();
                serialPort?.Dispose();
            }
            catch (Exception exception)
            {
                log.Debug(exception, $"Unable to close port {Identification}");
            }
            serialPort = null;

            if (terminal >= 0)
            {
                close(terminal);
                terminal = -1;
            }
        }

        /// <summary>
        /// Waits up to ReaderPollTimeout for bytes from the terminal; 0 when none came.
        /// </summary>
        private int ReadTerminal(byte[] buffer)
        {
            var fds = new[] { new PollFd { Fd = terminal, Events = PollIn } };
            // poll returns 0 on a timeout and -1 on an error; both become 0 bytes, and the reader
            // simply loops again.
            if (poll(fds, 1, ReaderPollTimeout) <= 0)
            {
                return 0;
            }

            var count = read(terminal, buffer, (IntPtr)buffer.Length);
            // With O_NONBLOCK, a read that finds nothing fails with EAGAIN, which counts as 0
            // bytes. Any other error becomes an IOException that Read catches and logs.
            if (count < 0 && Marshal.GetLastWin32Error() != TryAgain)
            {
                throw new IOException($"reading terminal failed ({Marshal.GetLastWin32Error()})");
            }

            // A count of -1 from EAGAIN is turned into 0 here.
            return Math.Max(count, 0);
        }

        private bool WriteTerminal(int timeout, byte[] data)
        {
            var written = 0;
            while (written < data.Length)
            {
                // write takes bytes from the start of the array, so the unwritten rest is copied
                // first. For example, if 6 of 10 bytes are written, the next call gets the 4 bytes
                // that began at index 6.
                var rest = new byte[data.Length - written];
                Array.Copy(data, written, rest, 0, rest.Length);
                var count = write(terminal, rest, (IntPtr)rest.Length);
                if (count > 0)
                {
                    written += count;
                }
                else if (count < 0 && Marshal.GetLastWin32Error() != TryAgain)
                {
                    log.Debug($"Unable to send data to port: {Identification} ({Marshal.GetLastWin32Error()})");
                    return false;
                }
                else if (poll(new[] { new PollFd { Fd = terminal, Events = PollOut } }, 1, timeout > 0 ? timeout : -1) <= 0)
                {
                    return false;
                }
            }

            return true;
        }

        // The C library on Linux (flags and error numbers as there)
        private const int ReadWrite = 0x2;
        private const int NoControllingTerminal = 0x100;
        private const int NonBlocking = 0x800;
        private const short PollIn = 0x1;
        private const short PollOut = 0x4;
        private const int TryAgain = 11;

        /// <summary>
        /// The sequential layout matches the C struct pollfd: int fd, short events, short revents.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        /// <summary>
        /// SetLastError makes Marshal.GetLastWin32Error return the errno of the call.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern int write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);

        /// <summary>
        /// Matching ignores case. "n", and any letter not listed, gives Parity.None.
        /// </summary>
        private static Parity ToParity(string parity)
        {
            switch (parity.ToLowerInvariant())
            {
                case "e": return Parity.Even;
                case "m": return Parity.Mark;
                case "o": return Parity.Odd;
                case "s": return Parity.Space;
                default: return Parity.None;
            }
        }

        /// <summary>
        /// Matching is exact text. "1", and anything not listed, gives StopBits.One.
        /// </summary>
        private static StopBits ToStopBits(string stopBits)
        {
            switch (stopBits)
            {
                case "1.5": return StopBits.OnePointFive;
                case "2": return StopBits.Two;
                default: return StopBits.One;
            }
        }
    }
}
