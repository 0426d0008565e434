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
    /// The stand-in instrument (stubs/Instrument, built beside the tests) run under Mono: serial on
    /// one end of a socat pseudo-terminal pair, or HTTP on a free 127.0.0.1 port. The serial
    /// detector tries the ports SerialPort.GetPortNames() lists, under Mono /dev/ttyS*, /dev/ttyUSB*
    /// and /dev/ttyACM*, so the program's end is linked as a free /dev/ttyUSB&lt;n&gt; (the tests
    /// run as root); Dispose removes the link and ends the processes. The lines the instrument
    /// prints (KEY, SETUP, REFERENCE, RECALL, SAVE, REPLAY) are kept for WaitFor.
    /// </summary>
    internal sealed class StandInInstrument : IDisposable
    {
        private readonly List<Process> processes = new List<Process>();
        private readonly ConcurrentQueue<string> output = new ConcurrentQueue<string>();
        private string folder;
        private string link;
        private Process instrument;

        private StandInInstrument()
        {
        }

        /// <summary>
        /// The /dev/ttyUSB&lt;n&gt; link to the program's end, or the http://127.0.0.1:&lt;port&gt;
        /// address.
        /// </summary>
        public string Address { get; private set; }

        public static StandInInstrument Serial()
        {
            var stub = new StandInInstrument();
            try
            {
                stub.folder = Path.Combine(Path.GetTempPath(), "torrafen-pty-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(stub.folder);
                string program = Path.Combine(stub.folder, "A"), line = Path.Combine(stub.folder, "B");
                stub.Start("socat", $"-d -d pty,raw,echo=0,link={program} pty,raw,echo=0,link={line}");
                stub.Until(() => File.Exists(program) && File.Exists(line));
                for (int n = 0; stub.link == null; n++)
                {
                    using var ln = Process.Start(new ProcessStartInfo("ln", $"-s {program} /dev/ttyUSB{n}")
                    {
                        UseShellExecute = false,
                        RedirectStandardError = true,
                    });
                    ln.WaitForExit();
                    if (ln.ExitCode == 0)
                        stub.link = $"/dev/ttyUSB{n}";
                }
                stub.Address = stub.link;
                stub.StartInstrument("serial", line);
                return stub;
            }
            catch
            {
                stub.Dispose();
                throw;
            }
        }

        public static StandInInstrument Http()
        {
            var stub = new StandInInstrument();
            try
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                stub.Address = $"http://127.0.0.1:{port}";
                stub.StartInstrument("http", port.ToString());
                stub.Until(() =>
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
                return stub;
            }
            catch
            {
                stub.Dispose();
                throw;
            }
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
            instrument = Start("mono", $"\"{exe}\" {mode} {where} \"{data}\"", output.Enqueue);
        }

        private Process Start(string file, string arguments, Action<string> lines = null)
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
                    lines?.Invoke(e.Data);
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
