using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The stand-in instrument (stubs/Instrument, built beside the tests) run under Mono in one of its
    /// modes: serial ("serial", or "serial-prism" as the Prism) on one end of a socat pseudo-terminal
    /// pair, or on a free 127.0.0.1 port (HTTP "http", or the Wi-Fi Prism "wprism"). The serial
    /// detectors try the ports SerialPort.GetPortNames() lists, under Mono /dev/ttyS*, /dev/ttyUSB*
    /// and /dev/ttyACM*, so the program's end is linked as a free /dev/ttyUSB&lt;n&gt; (the tests
    /// run as root); Dispose removes the link and ends the processes. The lines the instrument
    /// prints on stdout (KEY, SETUP, REFERENCE, RECALL, SAVE, REPLAY) are kept for WaitFor, the
    /// requests it receives (stderr "&lt; ...") in Requests.
    /// </summary>
    internal sealed class StandInInstrument : IDisposable
    {
        private readonly List<Process> processes = new List<Process>();
        private readonly ConcurrentQueue<string> output = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
        private volatile bool listening;
        private string folder;
        private string link;
        private Process instrument;

        private StandInInstrument()
        {
        }

        /// <summary>
        /// The port the program is to use: the /dev/ttyUSB&lt;n&gt; link or "127.0.0.1:&lt;port&gt;".
        /// </summary>
        public string Address { get; private set; }

        public IEnumerable<string> Requests => requests;

        public static StandInInstrument Start(string mode)
        {
            var standIn = new StandInInstrument();
            try
            {
                if (mode.StartsWith("serial", StringComparison.Ordinal))
                    standIn.StartOnSerialLine(mode);
                else
                    standIn.StartOnLocalPort(mode);
                return standIn;
            }
            catch
            {
                standIn.Dispose();
                throw;
            }
        }

        private void StartOnSerialLine(string mode)
        {
            folder = Path.Combine(Path.GetTempPath(), "torrafen-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string program = Path.Combine(folder, "A"), line = Path.Combine(folder, "B");
            Run("socat", $"-d -d pty,raw,echo=0,link={program} pty,raw,echo=0,link={line}");
            Until(() => File.Exists(program) && File.Exists(line));
            for (int n = 0; link == null; n++)
            {
                var ln = Run("ln", $"-s {program} /dev/ttyUSB{n}");
                ln.WaitForExit();
                if (ln.ExitCode == 0)
                    link = $"/dev/ttyUSB{n}";
            }
            Address = link;
            StartInstrument(mode, line);
            // ready when it says where it listens (the serial line then set raw), so that no request
            // is sent before
            Until(() => listening);
        }

        private void StartOnLocalPort(string mode)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Address = $"127.0.0.1:{port}";
            StartInstrument(mode, port.ToString());
            // ready when it takes a connection (the HTTP one says where it listens before it does)
            Until(() =>
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Ends the instrument alone: the line stays, so the program's port stays open and nothing
        /// answers on it.
        /// </summary>
        public void StopAnswering()
        {
            instrument.Kill();
            instrument.WaitForExit(5000);
        }

        /// <summary>
        /// The lines the instrument has printed that start with the text, once there are count of
        /// them or the timeout has passed.
        /// </summary>
        public string[] WaitFor(string start, int count = 1, int timeoutMs = 5000)
        {
            string[] lines = null;
            Until(() => (lines = output.Where(e => e.StartsWith(start, StringComparison.Ordinal)).ToArray()).Length >= count,
                timeoutMs, false);
            return lines;
        }

        private void StartInstrument(string mode, string where)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Instrument.exe");
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            instrument = Run("mono", $"\"{exe}\" {mode} {where} \"{data}\"", output.Enqueue, line =>
            {
                if (line.StartsWith("< ", StringComparison.Ordinal))
                    requests.Enqueue(line.Substring(2));
                else if (line.StartsWith("instrument stand-in", StringComparison.Ordinal))
                    listening = true;
            });
        }

        private Process Run(string file, string arguments, Action<string> outputLine = null, Action<string> errorLine = null)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            processes.Add(process);
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                    outputLine?.Invoke(e.Data);
            };
            process.ErrorDataReceived += (s, e) =>
            {
                if (e.Data != null)
                    errorLine?.Invoke(e.Data);
            };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private void Until(Func<bool> condition, int timeoutMs = 10000, bool required = true)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                {
                    if (required)
                        throw new TimeoutException("the stand-in instrument did not start");
                    return;
                }
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            if (link != null)
                File.Delete(link);
            foreach (var process in Enumerable.Reverse(processes))
            {
                try
                {
                    if (!process.HasExited)
                        process.Kill();
                    process.WaitForExit(5000);
                }
                catch (InvalidOperationException)
                {
                }
                process.Dispose();
            }
            if (folder != null)
                Directory.Delete(folder, true);
        }
    }
}
