/*
 * Creates a local SQLite database by copying a source file into place when the destination file is
 * missing, then reports the highest version number stored in it. It can also run any non-query SQL
 * statement or a vacuum. CheckDb has to run first, because it sets destDb, and the connection
 * string is built from destDb on every use. Each operation opens a fresh connection into the
 * shared sqliteCon field, does its work and closes it, so operations on one instance are meant to
 * run one after another. ExecuteQuery and VacuumDb log failures and return -1, and return 0 on
 * success.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using ILogger = Selmetra.TORRAFEN.Logger.ILogger;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public class SQLiteDb : IDisposable
    {
        private readonly ILogger log = Log.ForContext<SQLiteDb>();

        /// <summary>
        /// Both paths stay empty until CheckDb stores trimmed copies of its arguments.
        /// </summary>
        private string destDb = string.Empty;
        private string sourceDb = string.Empty;
        /// <summary>
        /// Holds whichever connection OpenDb opened last; CloseDb closes it and Dispose disposes
        /// it.
        /// </summary>
        private SQLiteConnection sqliteCon;

        public void Dispose()
        {
            if (sqliteCon != null)
            {
                sqliteCon.Dispose();
            }
        }

        /// <summary>
        /// Returns the result of GetVersion, which is 0 when the version table has no rows or
        /// cannot be read.
        /// </summary>
        public int CheckDb(string destDb, string sourceDb)
        {
            log.Debug("Checking database");
            this.destDb = destDb.Trim();
            this.sourceDb = sourceDb.Trim();

            if (!File.Exists(this.destDb))
            {
                // database not found in destination.
                // copy it from default db
                log.Debug("Database not found.");
                // The directory comes from the untrimmed parameter; for a bare file name such as
                // "app.db" it is empty and the assertion fails.
                string path = Path.GetDirectoryName(destDb);
                Assert.IsTrue(path.Length > 0, "Directory out of range");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The missing-source check comes after the directory is created, so a failed check
                // can leave a new empty directory behind.
                if (!File.Exists(this.sourceDb))
                {
                    throw new ErrorException("Source database NOT found: " + this.sourceDb);
                }
                
                CopyDb();
                // Checked again after the copy, so a copy that left no file surfaces as an error
                // here rather than later as a failure to open.
                if (!File.Exists(this.destDb))
                {
                    throw new ErrorException("database " + this.destDb + "not found after copy!");
                }
            }
            return GetVersion();
        }

        /// <summary>
        /// Returns 0 on success or -1 after logging the error, the same as InsertInDb.
        /// </summary>
        public int UpdateDb(string sql)
        {
            return ExecuteQuery(sql);
        }

        public int InsertInDb(string sql)
        {
            return ExecuteQuery(sql);
        }

        /// <summary>
        /// SQLite's vacuum command rebuilds the database file; any error is logged and reported as
        /// -1.
        /// </summary>
        public int VacuumDb()
        {
            OpenDb();
            try
            {
                using (var cmd = new SQLiteCommand("vacuum", sqliteCon))
                {
                    cmd.ExecuteNonQuery();
                }
                CloseDb();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return -1;
            }
            return 0;
        }

        private void CopyDb()
        {
            log.Debug("Copy database from " + sourceDb + " to " + destDb);
            // File.Copy without overwrite throws if the destination exists, which CheckDb avoids
            // by copying only when the file is missing.
            File.Copy(sourceDb, destDb);
        }

        private string ConnectionString => "Data Source=" + destDb;

        /// <summary>
        /// The returned connection is already open, is not stored in sqliteCon and belongs to the
        /// caller, who must close it.
        /// </summary>
        public SQLiteConnection OpenConnection()
        {
            SQLiteConnection sqLiteConnection = new SQLiteConnection(ConnectionString);
            sqLiteConnection.Open();
            return sqLiteConnection;
        }

        private void OpenDb()
        {
            sqliteCon = OpenConnection();
        }

        private void CloseDb()
        {
            sqliteCon.Close();
        }

        private int ExecuteQuery(string sql)
        {
            try
            {
                OpenDb();
                var command = new SQLiteCommand(sql, sqliteCon);
                command.ExecuteNonQuery();
                CloseDb();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the largest Number in the version table; rows 1, 3 and 2 give 3. A read error is
        /// logged and the maximum found so far is returned.
        /// </summary>
        private int GetVersion()
        {
            int version = 0;
            OpenDb();
            try
            {
                SQLiteDataReader reader;
                var cmd = new SQLiteCommand("select Number from version", sqliteCon);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    int ver = reader.GetInt32(0);
                    if (ver > version)
                    {
                        version = ver;
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            CloseDb();
            return version;
        }
    }
}
