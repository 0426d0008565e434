/*
 * Runs a real vsftpd process on the loopback interface, serving a generated meter recording as
 * anonymous read-only files, and checks that the storage subsystem downloads the recording over
 * FTP and opens it as exactly one new snapshot. The constructor builds the file tree and the
 * server config, picks a free port, starts the server and polls until it accepts TCP connections.
 * Dispose kills the server before disposing the host, so the temporary folder it serves is removed
 * last. The test counts the snapshots first, triggers the download, then waits for the open-ready
 * event, because the open runs on the subsystem's thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.DatabaseControl;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// A meter recording downloaded from an instrument's FTP server, here Debian's vsftpd on 127.0.0.1 serving
    /// the recording's files, and opened into the database.
    /// </summary>
    public class FtpRecordingTests : IDisposable
    {
        /// <summary>
        /// Initialized before the constructor body runs, so host.Folder already exists when the FTP
        /// tree and the config are written into it.
        /// </summary>
        private readonly StorageControlHost host = new StorageControlHost();
        private readonly Process server;
        private readonly int port;

        public FtpRecordingTests()
        {
            var root = Path.Combine(host.Folder, "ftp");
            // The recording is placed under rec/set1 of the FTP root, which is why the test asks
            // for /rec/set1/meterrecord.fvr.
            StorageTestFiles.MeterRecording(Path.Combine(root, "rec", "set1"));
            // An empty directory for the secure_chroot_dir setting in the config below.
            var empty = Directory.CreateDirectory(Path.Combine(host.Folder, "empty")).FullName;
            // Binding port 0 lets the operating system pick a free port, and the listener is
            // stopped at once so vsftpd can bind that number; if the port is taken in between and
            // vsftpd ends, the wait below fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var config = Path.Combine(host.Folder, "vsftpd.conf");
            // Anonymous read-only access rooted at the recording tree, on loopback only;
            // background=NO keeps vsftpd in the foreground, so the started process is the server
            // itself and Kill stops it.
            File.WriteAllLines(config, new[]
            {
                "listen=YES", "listen_address=127.0.0.1", "listen_port=" + port, "background=NO",
                "anonymous_enable=YES", "no_anon_password=YES", "anon_root=" + root, "local_enable=NO", "write_enable=NO",
                "pasv_enable=YES", "pasv_address=127.0.0.1", "seccomp_sandbox=NO", "secure_chroot_dir=" + empty,
                "xferlog_enable=NO",
            });
            server = Process.Start(new ProcessStartInfo("vsftpd", config) { UseShellExecute = false });
            // A refused connection while the process still runs just retries every 20 ms, up to 20
            // s; a process that has already exited fails the test at once.
            StorageControlHost.WaitFor(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return true;
                    }
                }
                catch (SocketException)
                {
                    Assert.False(server.HasExited, "vsftpd ended");
                    return false;
                }
            }, "vsftpd");
        }

        public void Dispose()
        {
            // WaitForExit makes sure the server is gone before host.Dispose deletes the folder it
            // serves.
            server.Kill();
            server.WaitForExit();
            host.Dispose();
        }

        [Fact]
        public void AMeterRecordingIsDownloadedAndOpenedAsASnapshot()
        {
            // Skip(before) below takes the snapshots beyond this count, and Single requires
            // exactly one of them.
            var before = host.All().Length;

            host.Control.DownloadFtpRecordings(null, new ParameterEventArgs(new List<string> { "/rec/set1/meterrecord.fvr" },
                "ftp://127.0.0.1:" + port, "", ""));

            // the download asks the subsystem to open what it fetched; that runs on the subsystem's thread
            StorageControlHost.WaitFor(() => host.Raised.Contains("OpenFromFileReadyEvent"), "the recording opened");
            var snapshot = host.All().Skip(before).Single();
            Assert.Equal(StorageTestFiles.RecordingStart, snapshot.TimeStamp);
            var waveform = snapshot.Waveforms.Single();
            // Each of the 100 samples becomes a minimum/maximum pair, so the buffer holds 200
            // floats; for sample 3 the expected pair is 2.5 and 3.5.
            Assert.Equal(100, waveform.NumberOfSamples);
            // each sample as its minimum and maximum
            var expected = Enumerable.Range(0, 100).SelectMany(i => new[] { i - 0.5f, i + 0.5f });
            var values = DbConverter.ByteArrayToFloatArray(waveform.GetDecompressedSamples());
            // Zip stops at the shorter sequence, so the length check on the next line is what
            // catches extra or missing values; 1e-5 absorbs float rounding.
            Assert.All(expected.Zip(values, (e, v) => Math.Abs(e - v)), d => Assert.True(d < 1e-5));
            Assert.Equal(200, values.Length);
        }
    }
}
