/*
 * Drives the real Tracker against a local TrackingService and checks both what was uploaded and
 * what stays in the SQLite events.db. xUnit creates a new instance for each test, so each test
 * gets its own data folder and its own free port. The constructor points XDG_DATA_HOME at that
 * folder, finds a port and starts the service, and Dispose undoes all three. Each test starts a
 * tracker, records events and stops it. It then checks the service's received bodies through Sent
 * and the Event and About tables through Query.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Selmetra.TORRAFEN.Tracking;
using Stubs;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// Through the real Tracker, Uploader and DatabaseConnection, against the tracking stand-in on
    /// 127.0.0.1. The database goes to a fresh LocalApplicationData (XDG_DATA_HOME under Mono) per test.
    /// StopAsync's final pass does the upload, so no test waits for the uploader's minute-long sleeps.
    /// </summary>
    public class TrackingTests : IDisposable
    {
        /// <summary>
        /// Saved so Dispose can restore it; it may be null.
        /// </summary>
        private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string dataHome = Path.Combine(Path.GetTempPath(), "torrafen-tracking-" + Guid.NewGuid());
        private readonly string url;
        private readonly TrackingService service;

        public TrackingTests()
        {
            // Must be set before anything resolves LocalApplicationData, which Query and the
            // tracker both use.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            // Port 0 makes the OS choose a free loopback port. The listener is stopped right away
            // so TrackingService can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            service = new TrackingService($"http://127.0.0.1:{port}/");
            // Uploads are accepted only on /track. RefusedUploadKeepsTheEvent relies on this by
            // appending "s".
            url = $"http://127.0.0.1:{port}/track";
        }

        public void Dispose()
        {
            // The service is disposed before the folder is deleted; the recursive delete removes
            // events.db as well.
            service.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            Directory.Delete(dataHome, true);
        }

        /// <summary>
        /// Opens the tracker's database under the redirected data folder and returns the first
        /// column of the first row as a long, which suits COUNT(*) and flag columns.
        /// </summary>
        private long Query(string sql)
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SelmetraView 2 ScopeMeter", "events.db");
            using var conn = new SQLiteConnection($"Data Source={file}");
            conn.Open();
            using var cmd = new SQLiteCommand(sql, conn);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Joins all URL-decoded bodies with newlines, so one Contains check covers every upload.
        /// </summary>
        private string Sent => string.Join("\n", service.Received.Select(WebUtility.UrlDecode));

        [Fact]
        public async Task EventIsRecordedUploadedAndMarkedSent()
        {
            using (var tracker = new Tracker(Tracker.GenerateTrackingId(), TrackingConsent.Yes, url))
            {
                await tracker.StartAsync(CancellationToken.None);
                await tracker.OnAppClose(TimeSpan.FromSeconds(42));
                // StopAsync's final upload pass is what sends the event.
                await tracker.StopAsync();
            }

            Assert.Contains("\"event\":\"AppClose\"", Sent);
            // A sent event is removed from Event, and About.Sent is set to 1.
            Assert.Equal(0, Query("SELECT COUNT(*) FROM Event"));
            Assert.Equal(1, Query("SELECT Sent FROM About"));
        }

        [Fact]
        public async Task NothingIsRecordedOrSentAfterOptOut()
        {
            using (var tracker = new Tracker(Tracker.GenerateTrackingId(), TrackingConsent.Yes, url))
            {
                await tracker.StartAsync(CancellationToken.None);
                // OptOut is recorded while consent is still Yes, so it is uploaded. The AppClose
                // that follows the switch to No must be neither stored nor sent.
                await tracker.OnOptOut();
                await tracker.ChangeConsent(TrackingConsent.No);
                await tracker.OnAppClose(TimeSpan.FromSeconds(42));
                await tracker.StopAsync();
            }

            Assert.Contains("\"event\":\"OptOut\"", Sent);
            Assert.DoesNotContain("AppClose", Sent);
            Assert.Equal(0, Query("SELECT COUNT(*) FROM Event"));
        }

        [Fact]
        public async Task AFirstStartCancelledWhileTheDatabaseIsMadeLeavesNoBrokenDatabase()
        {
            using (var cancelled = new Tracker(Tracker.GenerateTrackingId(), TrackingConsent.Yes, url))
            {
                // The token is already cancelled, so StartAsync stops during its first database
                // setup. The second tracker must still be able to create the database in the same
                // folder and upload.
                await cancelled.StartAsync(new CancellationToken(true));
            }

            using (var tracker = new Tracker(Tracker.GenerateTrackingId(), TrackingConsent.Yes, url))
            {
                await tracker.StartAsync(CancellationToken.None);
                await tracker.OnAppClose(TimeSpan.FromSeconds(42));
                await tracker.StopAsync();
            }

            Assert.Contains("\"event\":\"AppClose\"", Sent);
        }

        [Fact]
        public async Task RefusedUploadKeepsTheEvent()
        {
            // an address where the service takes no uploads: refused (404)
            using (var tracker = new Tracker(Tracker.GenerateTrackingId(), TrackingConsent.Yes, url + "s"))
            {
                await tracker.StartAsync(CancellationToken.None);
                await tracker.OnAppClose(TimeSpan.FromSeconds(42));
                await tracker.StopAsync();
            }

            // The failed upload leaves the event in Event and About.Sent at 0.
            Assert.Empty(service.Received);
            Assert.Equal(1, Query("SELECT COUNT(*) FROM Event"));
            Assert.Equal(0, Query("SELECT Sent FROM About"));
        }
    }
}
