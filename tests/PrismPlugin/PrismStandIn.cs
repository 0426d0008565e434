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
    /// The stand-in instrument (stubs/Instrument, built beside the tests) run under Mono as the Prism:
    /// serial ("serial-prism") on one end of a socat pseudo-terminal pair, the program's end linked as a
    /// free /dev/ttyUSB&lt;n&gt; (the port names the Prism detector falls back to under Mono; the tests
    /// run as root), or the Wi-Fi Prism ("wprism") on a free 127.0.0.1 port. The lines it prints on
    /// stdout (KEY, ...) are kept in Output, the requests it receives (stderr "&lt; ...") in Requests.
    /// </summary>
    internal sealed class PrismStandIn : IDisposable
    {
        private readonly List<Process> processes = new List<Process>();
        private readonly List<string> folders = new List<string>();
        private readonly ConcurrentQueue<string> output = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<string> errors = new ConcurrentQueue<string>();
        private string link;

        private PrismStandIn()
        {
        }

        /// <summary>
        /// The port the program is to use: the /dev/ttyUSB&lt;n&gt; link or "127.0.0.1:&lt;port&gt;".
        /// </summary>
        public string Address { get; private set; }

        public IEnumerable<string> Output => output;

        public IEnumerable<string> Requests => requests;

        public static PrismStandIn Serial()
        {
            var standIn = new PrismStandIn();
            string folder = Path.Combine(Path.GetTempPath(), "torrafen-prism-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            standIn.folders.Add(folder);
            string a = Path.Combine(folder, "A"), b = Path.Combine(folder, "B");
            var socat = standIn.Start("socat", $"-d -d pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}");
            socat.BeginOutputReadLine();
            socat.BeginErrorReadLine();
            Until(() => File.Exists(a) && File.Exists(b));
            standIn.link = Enumerable.Range(0, 100).Select(n => $"/dev/ttyUSB{n}").First(e => !File.Exists(e) && !IsLink(e));
            using (var ln = Process.Start(new ProcessStartInfo("ln", $"-s {a} {standIn.link}") { UseShellExecute = false }))
                ln.WaitForExit();
            standIn.Address = standIn.link;
            standIn.StartInstrument("serial-prism", b);
            return standIn;
        }

        public static PrismStandIn WPrism()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var standIn = new PrismStandIn { Address = $"127.0.0.1:{port}" };
            standIn.StartInstrument("wprism", port.ToString());
            return standIn;
        }

        private void StartInstrument(string mode, string where)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Instrument.exe");
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var instrument = Start("mono", $"\"{exe}\" {mode} {where} \"{data}\"");
            instrument.OutputDataReceived += (s, e) => { if (e.Data != null) output.Enqueue(e.Data); };
            instrument.ErrorDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                errors.Enqueue(e.Data);
                if (e.Data.StartsWith("< ", StringComparison.Ordinal))
                    requests.Enqueue(e.Data.Substring(2));
            };
            instrument.BeginOutputReadLine();
            instrument.BeginErrorReadLine();
            // ready when it says where it listens (the serial line then set raw), so that no request
            // is sent before
            Until(() => errors.Any(e => e.StartsWith("instrument stand-in", StringComparison.Ordinal)));
        }

        /// <summary>
        /// Waits until the instrument has printed a line (stdout) starting with the text.
        /// </summary>
        public string WaitFor(string start, int timeoutMs = 5000)
        {
            string line = null;
            Until(() => (line = output.FirstOrDefault(e => e.StartsWith(start, StringComparison.Ordinal))) != null, timeoutMs);
            return line;
        }

        private static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        private Process Start(string file, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            processes.Add(process);
            return process;
        }

        private static bool IsLink(string path)
        {
            try
            {
                return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
            }
            catch (IOException)
            {
                return false;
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
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
                process.Dispose();
            }
            foreach (var folder in folders)
                Directory.Delete(folder, true);
        }
    }
}
