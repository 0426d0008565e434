/*
 * Stores tracking events as JSON text in a local SQLite file, next to a single About row that
 * holds a schema version and discarded/sent counters. OpenAsync is the only way to get an
 * instance, since the constructor is private. On first run it creates the folder, file and tables.
 * On later runs it checks the stored version against the Version constant, then wraps the open
 * connection. The instance methods add events, read the newest ones, delete a batch by Id and read
 * or update the About row, all over that one connection, which Dispose closes.
 */
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.Tracking.Database.Model;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selmetra.TORRAFEN.Tracking.Database
{
    class DatabaseConnection : IDisposable
    {
        /// <summary>
        /// Schema version written into About when the file is created; OpenAsync and SetAboutAsync
        /// both require a match.
        /// </summary>
        const int Version = 1;
        /// <summary>
        /// Primary key of the only About row: CreateTablesAsync inserts it and SetAboutAsync
        /// updates by it.
        /// </summary>
        const long SingleRowId = 1;

        public static async Task<DatabaseConnection> OpenAsync(CancellationToken cancel)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)
                    ?? throw new Exception($"can't get directory name for {FilePath}"));

                // The file's existence is checked before CreateFile, so this flag later decides
                // between building the tables and validating the version.
                bool newlyCreated = !File.Exists(FilePath);
                if (newlyCreated)
                {
                    SQLiteConnection.CreateFile(FilePath);
                }

                // DateTimeKind=Utc makes datetimes read back by GetEvents come back as UTC,
                // matching the DateTime.UtcNow values written by AddEventAsync.
                var conn = new SQLiteConnection($"Data Source={DatabaseConnection.FilePath};DateTimeKind=Utc;" +
                    $"PRAGMA journal_mode=WAL;");
                conn.Open();

                if (newlyCreated)
                {
                    try
                    {
                        await CreateTablesAsync(conn, cancel);
                    }
                    catch
                    {
                        // Remove the half-built file so the next open starts from scratch.
                        conn.Dispose();
                        File.Delete(FilePath);
                        throw;
                    }
                }
                else
                {
                    // Reads the About row with the raw connection, because no instance exists yet;
                    // a version other than 1 rejects the file rather than using an unknown schema.
                    var about = await GetAboutAsync(conn, default);
                    if (about.Version != Version)
                    {
                        throw new Exception($"invalid database version {about.Version}, {Version} expected");
                    }
                }

                return new DatabaseConnection(conn);
            }
            catch (Exception ex)
            {
                // Every failure, including the version mismatch, is rewrapped with the file path,
                // and the inner exception keeps the cause.
                throw new Exception($"failed to open database {FilePath}", ex);
            }
        }

        private readonly ILogger log = Log.ForContext<DatabaseConnection>();

        DatabaseConnection(SQLiteConnection conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// Resolves to a fixed events.db inside a fixed subfolder of the per-user
        /// LocalApplicationData folder.
        /// </summary>
        private static string FilePath
        {
            get
            {
                const string dirName = "SelmetraView 2 ScopeMeter";
                const string fileName = "events.db";
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    dirName);
                return Path.Combine(dir, fileName);
            }
        }

        public async Task<About> GetAboutAsync(CancellationToken cancel = default)
        {
            return await GetAboutAsync(conn, cancel);
        }

        /// <summary>
        /// Refuses an About with a different version so the row can't be restamped. The three
        /// integers are formatted straight into the UPDATE text.
        /// </summary>
        public async Task SetAboutAsync(About about, CancellationToken cancel)
        {
            if (about.Version != Version)
            {
                throw new ArgumentException("invalid version", nameof(about));
            }

            string sql =
                $"UPDATE About SET Version={about.Version}," +
                $"Discarded={about.DiscardedEvents}," +
                $"Sent={about.SentEvents} " +
                $"WHERE Id={SingleRowId}";
            using var cmd = new SQLiteCommand(sql, conn);
            await cmd.ExecuteNonQueryAsync(cancel);
        }

        /// <summary>
        /// Builds one IN list from the Ids, e.g. events with Ids 3, 7 and 9 give "DELETE FROM Event
        /// WHERE Id IN (3,7,9)".
        /// </summary>
        public async Task DeleteEventsAsync(IReadOnlyCollection<Event> events, CancellationToken cancel)
        {
            string all = string.Join(",", events.Select(e => e.Id.ToString()));
            string sql = $"DELETE FROM Event WHERE Id IN ({all})";

            using var cmd = new SQLiteCommand(sql, conn);
            await cmd.ExecuteNonQueryAsync(cancel);
        }

        /// <summary>
        /// Returns at most count events, newest Created first, with Ids that can be handed back to
        /// DeleteEventsAsync; in SQLite a negative LIMIT means no limit.
        /// </summary>
        public async Task<IReadOnlyCollection<Event>> GetEvents(int count, CancellationToken cancel)
        {
            var events = new List<Event>();

            string sql = $"SELECT Id, Created, Json FROM Event ORDER BY Created DESC LIMIT {count}";
            using var cmd = new SQLiteCommand(sql, conn);
            using var reader = await cmd.ExecuteReaderAsync(cancel);
            while (await reader.ReadAsync(cancel))
            {
                events.Add(new Event
                {
                    Id = reader.GetInt64(0),
                    Created = reader.GetDateTime(1),
                    Json = reader.GetString(2),
                });
            }

            return events;
        }

        /// <summary>
        /// Each event is stamped with the current UTC time, and its Id comes from AUTOINCREMENT;
        /// the JSON goes in as a parameter rather than as SQL text.
        /// </summary>
        public async Task AddEventAsync(string json, CancellationToken cancel = default)
        {
            // Markers 0 and 1 bracket the insert, so a log with 0 but no 1 shows the insert never
            // completed.
            log.Debug(nameof(AddEventAsync) + 0.ToString());

            var now = DateTime.UtcNow;
            using var cmd = new SQLiteCommand("INSERT INTO Event (Created,Json) VALUES(@created, @json)", conn);
            cmd.Parameters.AddWithValue("@created", now);
            cmd.Parameters.AddWithValue("@json", json);
            cmd.Prepare();
            await cmd.ExecuteNonQueryAsync(cancel);

            log.Debug(nameof(AddEventAsync) + 1.ToString());
        }

        /// <summary>
        /// Static so OpenAsync can call it before an instance exists; columns are read by position
        /// in the order Version, Discarded, Sent from the first row.
        /// </summary>
        static async Task<About> GetAboutAsync(SQLiteConnection conn, CancellationToken cancel)
        {
            const string sql = "SELECT Version, Discarded, Sent from About";
            using var cmd = new SQLiteCommand(sql, conn);
            using var reader = await cmd.ExecuteReaderAsync(cancel);
            await reader.ReadAsync(cancel);

            int version = reader.GetInt32(0);
            int discarded = reader.GetInt32(1);
            int sent = reader.GetInt32(2);
            return new About { Version = version, DiscardedEvents = discarded, SentEvents = sent };
        }

        /// <summary>
        /// Creates About, seeds its single row with the current version and zero counters, then
        /// creates Event. Any failure is rewrapped, and OpenAsync then deletes the file.
        /// </summary>
        static async Task CreateTablesAsync(SQLiteConnection conn, CancellationToken cancel)
        {
            try
            {
                using (var createAbout = new SQLiteCommand(
                    "CREATE TABLE About(" +
                    "Id INTEGER PRIMARY KEY," +
                    "Version int NOT NULL," +
                    "Discarded int NOT NULL," +
                    "Sent int NOT NULL" +
                    ")",
                    conn))
                {
                    await createAbout.ExecuteNonQueryAsync(cancel);
                }

                string insertAbout = $"INSERT INTO About (Id,Version,Discarded,Sent) VALUES ({SingleRowId},{Version},0,0)";
                using (var insertCmd = new SQLiteCommand(insertAbout, conn))
                {
                    await insertCmd.ExecuteNonQueryAsync(cancel);
                }

                // AUTOINCREMENT stops SQLite from reusing the Ids of deleted events for new ones.
                using (var createEvent = new SQLiteCommand(
                    "CREATE TABLE Event(" +
                    "Id INTEGER PRIMARY KEY AUTOINCREMENT," +
                    "Created datetime," +
                    "Json JSON(4096)" +
                    ")",
                    conn))
                {
                    await createEvent.ExecuteNonQueryAsync(cancel);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("failed to initialize", ex);
            }
        }

        public void Dispose()
        {
            conn.Dispose();
        }

        private readonly SQLiteConnection conn;
    }
}
