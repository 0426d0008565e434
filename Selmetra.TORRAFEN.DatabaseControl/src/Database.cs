/*
 * Opens the application's SQLite database file, upgrades its schema when the stored version is
 * lower than 14, and then exposes the file through an Entity Framework object context. Open asks
 * the SQLite helper's CheckDb for the stored version and runs UpdateDb for each step above it. It
 * then calls UseEntityFramework, which builds the EntityConnection in CreateConnection, creates
 * the selmetraEntities context and registers that context with SimpleIoc. The version-12 step
 * borrows CreateConnection for a short-lived context of its own and disposes that connection; the
 * later UseEntityFramework call replaces the field with a new connection. The instance also
 * answers file-size requests sent over the default WeakReferenceMessenger.
 */
using System;
using System.Data.EntityClient;
using System.Globalization;
using System.IO;
using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.Logger;
using GalaSoft.MvvmLight.Ioc;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using static Selmetra.TORRAFEN.DatabaseControl.WaveformExtension;

namespace Selmetra.TORRAFEN.DatabaseControl;

public class Database : IDisposable
{
    /// <summary>
    /// Schema version this code produces: Open upgrades any file reporting a lower positive
    /// version, and UpdateDb records this number in the version table afterwards.
    /// </summary>
    private const int NewDbVersion = 14;

    private readonly ILogger log = Logger.Log.ForContext<Database>();
    private string dbLocation;
    private string dbLocationInstall = @".\Database\selmetra.sqlite";
    /// <summary>
    /// Raw SQLite access, used for the version check, the schema scripts, the version row and
    /// VACUUM; Dispose releases it first.
    /// </summary>
    protected readonly SQLiteDb sqLiteDb = new();

    private selmetraEntities selmetraDb;
    private EntityConnection? entityConnection;

    /// <summary>
    /// Throws when read before UseEntityFramework has assigned the context, so derived classes get
    /// an exception rather than null.
    /// </summary>
    protected selmetraEntities SelmetraDb => selmetraDb ?? throw new Exception($"{nameof(selmetraDb)} is null");

    public Database()
    {
        // WeakReferenceMessenger holds the recipient only weakly, so this registration does not
        // keep the Database alive by itself; replies come only while something else references it.
        WeakReferenceMessenger.Default.Register<GetDatabaseFileSizeReqMsg>(this, GetDatabaseFileSize);
    }

    /// <summary>
    /// Replies with the size in bytes of the file at dbLocation. Any exception, such as dbLocation
    /// still being null before Open or the file not existing, is logged and answered with 0, so the
    /// request still gets a reply.
    /// </summary>
    private void GetDatabaseFileSize(object r, GetDatabaseFileSizeReqMsg msg)
    {
        try
        {
            msg.Reply(new FileInfo(dbLocation).Length);
        }
        catch (Exception ex)
        {
            log.Error(ex, "GetDatabaseFileSize failed");
            msg.Reply(0);
        }
    }

    /// <summary>
    /// True unless VacuumDb reports -1.
    /// </summary>
    public bool DoVacuum() => sqLiteDb.VacuumDb() != -1;

    /// <summary>
    /// Must run before any use of SelmetraDb, because it stores the path that CreateConnection and
    /// the file-size reply read. A status of 0 or below aborts with an exception, and a positive
    /// status is used as the stored schema version. Example: status 11 makes UpdateDb run the steps
    /// for 12, 13 and 14, while status 14 or higher skips upgrading.
    /// </summary>
    protected void Open(string pathToSelmetraDb)
    {
        dbLocation = pathToSelmetraDb;
        int status = sqLiteDb.CheckDb(dbLocation, dbLocationInstall);
        if (status <= 0)
            throw new Exception($"status {status}");

        log.Debug("database found, " + dbLocation);

        // The upgrade must finish before UseEntityFramework, which replaces the connection that
        // the version-12 step creates and disposes.
        if (status < NewDbVersion) UpdateDb(status);

        UseEntityFramework();
    }

    /// <summary>
    /// Any failure is rethrown wrapped in an exception whose message is the method name, with the
    /// cause kept as the inner exception.
    /// </summary>
    public void UseEntityFramework()
    {
        log.Debug("UseEntityFramework");
        try
        {
            CreateConnection();
            Assert.NotNull(entityConnection, "EntityConnection not available");
            selmetraDb = new selmetraEntities(entityConnection);
            // The factory reads the selmetraDb field each time it is resolved, so SimpleIoc
            // callers get whatever context this instance holds at that moment.
            SimpleIoc.Default.Register(() => selmetraDb);
            // Counting the Versions rows forces a first query, so a bad connection or model
            // mapping fails here instead of at some later use.
            var numberOfRecords = selmetraDb.Versions.Count();
            log.Debug($"Nr of records in Version table: {numberOfRecords}");
        }
        catch (Exception ex)
        {
            throw new Exception("UseEntityFramework", ex);
        }
    }

    /// <summary>
    /// Releases the SQLite helper, the object context and the connection in that order; the
    /// null-conditional calls allow for a context or connection that was never created.
    /// </summary>
    public void Dispose()
    {
        sqLiteDb?.Dispose();
        selmetraDb?.Dispose();
        entityConnection?.Dispose();
    }

    /// <summary>
    /// Builds the EF connection for the file at dbLocation and overwrites the entityConnection
    /// field, so Update2DbVersion12 and UseEntityFramework each get a new connection. The metadata
    /// string loads the conceptual, storage and mapping models from embedded resources in the
    /// loaded assemblies. The provider string opens SQLite format 3 with the rollback journal in
    /// DELETE mode. Failures are rethrown wrapped with the method name.
    /// </summary>
    private void CreateConnection()
    {
        try
        {
            var sqlConnectionStringBuilder = new EntityConnectionStringBuilder
            {
                Provider = "System.Data.SQLite",
                Metadata = @"res://*/SelmetraDatabase.csdl|res://*/SelmetraDatabase.ssdl|res://*/SelmetraDatabase.msl",
                ProviderConnectionString = $@"data source={dbLocation};Version=3;Journal Mode=DELETE ;"
            };
            log.Debug("ConnectionString = " + sqlConnectionStringBuilder.ProviderConnectionString);
            entityConnection = new EntityConnection(sqlConnectionStringBuilder.ConnectionString);
        }
        catch (Exception ex)
        {
            throw new Exception(nameof(CreateConnection), ex);
        }
    }

    /// <summary>
    /// Runs each step whose number is above oldDbVersion, in ascending order, because each step
    /// expects the schema that the previous step left. Afterwards one row is added to the version
    /// table with NewDbVersion and the local time, formatted in the invariant culture, whatever the
    /// number of steps that ran.
    /// </summary>
    private void UpdateDb(int oldDbVersion)
    {
        log.Debug($"Updating database from version {oldDbVersion} to version {NewDbVersion}");
        if (oldDbVersion < 2) Update2DbVersion2();
        if (oldDbVersion < 3) Update2DbVersion3();
        if (oldDbVersion < 4) Update2DbVersion4();
        if (oldDbVersion < 5) Update2DbVersion5();
        if (oldDbVersion < 6) Update2DbVersion6();
        if (oldDbVersion < 7) Update2DbVersion7();
        if (oldDbVersion < 8) Update2DbVersion8();
        if (oldDbVersion < 9) Update2DbVersion9();
        if (oldDbVersion < 10) Update2DbVersion10();
        if (oldDbVersion < 11) Update2DbVersion11();
        if (oldDbVersion < 12) Update2DbVersion12();
        if (oldDbVersion < 13) Update2DbVersion13();
        if (oldDbVersion < 14) Update2DbVersion14();
        sqLiteDb.InsertInDb("INSERT INTO version (number,info) VALUES (" + NewDbVersion + ",'Updated on: " +
                            DateTime.Now.ToString(CultureInfo.InvariantCulture) + "')");
        log.Debug("Updating database ready");
    }

    /// <summary>
    /// Version 2 makes no schema change; the step only writes a log entry.
    /// </summary>
    private void Update2DbVersion2()
    {
        log.Debug("Updating database to version 2");
    }

    /// <summary>
    /// IF NOT EXISTS lets this step pass over a file that already has a Setup table.
    /// </summary>
    private void Update2DbVersion3()
    {
        log.Debug("Updating database to version 3");
        // Setup
        var cmdText = "CREATE TABLE IF NOT EXISTS Setup(SetupId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                      "ScreenId INTEGER, " +
                      "TimeStamp DATETIME, " +
                      "Description TEXT, " +
                      "Number INTEGER, " +
                      "ContentType INTEGER, " +
                      "Data BLOB, " +
                      "FOREIGN KEY(ScreenId) REFERENCES Screen(ScreenId) );";
        sqLiteDb.UpdateDb(cmdText);
    }

    private void Update2DbVersion4()
    {
        log.Debug("Updating database to version 4");
        // Screen
        var cmdText = "ALTER TABLE Screen ADD COLUMN New BOOL";
        // ADD COLUMN leaves existing rows NULL, so the next statement sets New to 0 on all of
        // them.
        sqLiteDb.UpdateDb(cmdText);
        cmdText = "UPDATE Screen SET New=0";
        sqLiteDb.UpdateDb(cmdText);
    }

    /// <summary>
    /// Adds seven text columns to Screen, and existing rows keep NULL in each of them.
    /// </summary>
    private void Update2DbVersion5()
    {
        log.Debug("Updating database to version 5");
        // Screen
        var cmdText = "ALTER TABLE Screen ";
        var mandatoryField = cmdText + "ADD COLUMN Title CHAR";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = cmdText + "ADD COLUMN SubTitle CHAR";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = cmdText + "ADD COLUMN CompanyName CHAR";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = cmdText + "ADD COLUMN CompanyInfo CHAR";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = cmdText + "ADD COLUMN ContactPerson CHAR";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = cmdText + "ADD COLUMN ContactInfo CHAR";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = cmdText + "ADD COLUMN TestDevice CHAR";
        sqLiteDb.UpdateDb(mandatoryField);
    }

    private void Update2DbVersion6()
    {
        log.Debug("Updating database to version 6");
        var cmdText = "ALTER TABLE Setup " + "ADD COLUMN InstrumentType CHAR";
        sqLiteDb.UpdateDb(cmdText);
    }

    private void Update2DbVersion7()
    {
        log.Debug("Updating database to version 7");
        var cmdText = "ALTER TABLE Screen ";
        var mandatoryField = cmdText + "ADD COLUMN IsReplay BOOL";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = cmdText + "ADD COLUMN ReplayIndex INTEGER";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = cmdText + "ADD COLUMN ReplayId INTEGER";
        sqLiteDb.UpdateDb(mandatoryField);
        // Without these updates, existing rows would hold NULL in the three new columns; each
        // column is set to 0.
        mandatoryField = "UPDATE Screen SET IsReplay=0";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = "UPDATE Screen SET ReplayIndex=0";
        sqLiteDb.UpdateDb(mandatoryField);
        mandatoryField = "UPDATE Screen SET ReplayId=0";
        sqLiteDb.UpdateDb(mandatoryField);
    }

    private void Update2DbVersion8()
    {
        log.Debug("Updating database to version 8");
        var cmdText = "ALTER TABLE Screen " + "ADD COLUMN HasScreen BOOL DEFAULT 0";
        sqLiteDb.UpdateDb(cmdText);
        // New rows default HasScreen to 0, but every row already present is marked 1.
        cmdText = "UPDATE Screen SET HasScreen=1";
        sqLiteDb.UpdateDb(cmdText);
    }

    private void Update2DbVersion9()
    {
        log.Debug("Updating database to version 9");
        var cmdText = "ALTER TABLE Waveform " + "ADD COLUMN SampleFormat INTEGER DEFAULT 0";
        sqLiteDb.UpdateDb(cmdText);
        // After this statement, existing rows and new rows alike carry SampleFormat 0.
        cmdText = "UPDATE Waveform SET SampleFormat=0";
        sqLiteDb.UpdateDb(cmdText);
    }

    private void Update2DbVersion10()
    {
        log.Debug("Updating database to version 10");
        var cmdText = "ALTER TABLE Waveform " + "ADD COLUMN TraceId SMALLINT DEFAULT 0";
        sqLiteDb.UpdateDb(cmdText);
    }

    /// <summary>
    /// Rebuilds the three tables: each is renamed to *_old, the new definition is created and the
    /// rows are copied across. This renames Screen to Snapshot, ScreenId to SnapshotId, and
    /// Screen_old's Image and DTime to Snapshot's Screen and TimeStamp. Row ids are copied
    /// unchanged, so the SnapshotId values in Setup and Waveform still match their Snapshot rows.
    /// </summary>
    private void Update2DbVersion11()
    {
        log.Debug("Updating database to version 11");
        // Rename 
        sqLiteDb.UpdateDb("ALTER TABLE Screen RENAME TO Screen_old");
        sqLiteDb.UpdateDb("ALTER TABLE Setup RENAME TO Setup_old");
        sqLiteDb.UpdateDb("ALTER TABLE Waveform RENAME TO Waveform_old");
        // Recreate
        sqLiteDb.UpdateDb("CREATE TABLE Snapshot(SnapshotId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                             "Screen BLOB, " +
                             "TimeStamp DATETIME, " +
                             "Comments CHAR, " +
                             "Location CHAR, " +
                             "New BOOL, " +
                             "Title CHAR, " +
                             "SubTitle CHAR, " +
                             "CompanyName CHAR, " +
                             "CompanyInfo CHAR, " +
                             "ContactPerson CHAR, " +
                             "ContactInfo CHAR, " +
                             "TestDevice CHAR, " +
                             "IsReplay BOOL, " +
                             "ReplayIndex INTEGER, " +
                             "ReplayId INTEGER, " +
                             "HasScreen BOOL );");   
        sqLiteDb.UpdateDb("CREATE TABLE Setup(SetupId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                             "SnapshotId INTEGER, " +
                             "TimeStamp DATETIME, " +
                             "Description TEXT, " +
                             "Number INTEGER, " +
                             "ContentType INTEGER, " +
                             "Data BLOB, " +
                             "InstrumentType CHAR, " +
                             "FOREIGN KEY(SnapshotId) REFERENCES Snapshot(SnapshotId) );");   
        sqLiteDb.UpdateDb("CREATE TABLE Waveform(WaveformId INTEGER PRIMARY KEY AUTOINCREMENT, " +
                             "SnapshotId INTEGER, " +
                             "TimeStamp DATETIME, " +
                             "Channel SMALLINT, " +
                             "TraceResult SMALLINT, " +
                             "MiscSetup SMALLINT, " +
                             "XUnit SMALLINT, " +
                             "YUnit SMALLINT, " +
                             "XDivisions INT, " +
                             "YDivisions INT, " +
                             "XScale FLOAT, " +
                             "YScale FLOAT, " +
                             "XStep SMALLINT, " +
                             "YStep SMALLINT, " +
                             "XZero FLOAT, " +
                             "YZero FLOAT, " +
                             "XResolution FLOAT, " +
                             "YResolution FLOAT, " +
                             "Xat0 FLOAT, " +
                             "Yat0 FLOAT, " +
                             "TraceType SMALLINT, " +
                             "OverLoad INT, " +
                             "UnderLoad INT, " +
                             "Invalid INT, " +
                             "NumberOfSamples INT, " +
                             "Samples BLOB, " +
                             "SampleFormat INTEGER, " +
                             "TraceId SMALLINT, " +
                             "FOREIGN KEY(SnapshotId) REFERENCES Snapshot(SnapshotId) );");   
        // Fill Snapshot = copy from Screen_old
        sqLiteDb.UpdateDb("INSERT INTO Snapshot(SnapshotId, Screen, TimeStamp, Comments, Location, New, Title, SubTitle, CompanyName, CompanyInfo, ContactPerson, ContactInfo, TestDevice, IsReplay, ReplayIndex, ReplayId, HasScreen)" +
                          "SELECT ScreenId, Image, DTime, Comments, Location, New, Title, SubTitle, CompanyName, CompanyInfo, ContactPerson, ContactInfo, TestDevice, IsReplay, ReplayIndex, ReplayId, HasScreen FROM Screen_old;");
        // Fill Setup = copy from Setup_old
        sqLiteDb.UpdateDb("INSERT INTO Setup(SetupId, SnapshotId, TimeStamp, Description, Number, ContentType, Data, InstrumentType)" +
                          "SELECT SetupId, ScreenId, TimeStamp, Description, Number, ContentType, Data, InstrumentType FROM Setup_old;");
        // Fill Waveform = copy from Waveform_old
        sqLiteDb.UpdateDb("INSERT INTO Waveform(WaveformId, SnapshotId, TimeStamp, Channel, TraceResult, MiscSetup, XUnit, YUnit, XDivisions, YDivisions, XScale, YScale, XStep, YStep, XZero, YZero, XResolution, YResolution, Xat0, Yat0, TraceType, OverLoad, UnderLoad, Invalid, NumberOfSamples, Samples, SampleFormat, TraceId)" +
                          "SELECT WaveformId, ScreenId, TimeStamp, Channel, TraceResult, MiscSetup, XUnit, YUnit, XDivisions, YDivisions, XScale, YScale, XStep, YStep, XZero, YZero, XResolution, YResolution, Xat0, Yat0, TraceType, OverLoad, UnderLoad, Invalid, NumberOfSamples, Samples, SampleFormat, TraceId FROM Waveform_old;");
        // Clean up
        sqLiteDb.UpdateDb("DROP TABLE Setup_old");
        sqLiteDb.UpdateDb("DROP TABLE Waveform_old");
        // Screen_old, the table that the old child rows' ScreenId values referred to, is dropped
        // last, after both child tables.
        sqLiteDb.UpdateDb("DROP TABLE Screen_old");
    }

    private void Update2DbVersion12()
    {
        // Rewrites every waveform's samples from raw int32 counts to float values; runs on a
        // short-lived Entity Framework context of its own, released when the step ends.
        CreateConnection();
        // The entityConnection field reassigned by CreateConnection is disposed when this step
        // ends; UseEntityFramework creates a new connection later.
        using var upgradeConnection = entityConnection!;
        using var upgradeDb = new selmetraEntities(upgradeConnection);
        // Changes are tracked on each entity and written together by the single SaveChanges call
        // after the loop.
        foreach (var waveform in upgradeDb.Waveforms)
        {
            // Blobs are read as 4-byte integers, so a blob whose length is not a multiple of 4
            // loses its trailing bytes.
            var samples = ByteToInt32Array(waveform.Samples);
            var waveFormData = new float[samples.Length];
            var yZeroValue = (float)waveform.YZero!;
            var yResolution = (float)waveform.YResolution!;
            var j = 0;
            foreach (var value in samples)
            {
                // A raw value becomes NaN when it is int.MinValue or int.MaxValue, equals Invalid,
                // is at or below UnderLoad, or is at or above OverLoad.
                if (value > int.MinValue
                    && value < int.MaxValue
                    && value != waveform.Invalid
                    && !(value <= waveform.UnderLoad)
                    && !(value >= waveform.OverLoad))
                {
                    // Example: YZero 1.5, YResolution 0.5 and raw value 4 give 1.5 + 4 × 0.5 =
                    // 3.5.
                    waveFormData[j++] = yZeroValue + value * yResolution;
                }
                else
                {
                    waveFormData[j++] = float.NaN;
                }
            }
            var convertedSamples = FloatToByteArray(waveFormData);
            waveform.SetSamples(convertedSamples);
        }
        upgradeDb.SaveChanges();
    }

    /// <summary>
    /// Rebuilds Waveform with the same columns and copies every row. The only declared type that
    /// differs from the version-11 definition is NumberOfSamples, now INTEGER instead of INT.
    /// </summary>
    private void Update2DbVersion13()
    {
        // Rename 
        sqLiteDb.UpdateDb("ALTER TABLE Waveform RENAME TO Waveform_old");
        // Recreate
        sqLiteDb.UpdateDb(
            "CREATE TABLE Waveform(WaveformId INTEGER PRIMARY KEY AUTOINCREMENT, SnapshotId INTEGER, TimeStamp DATETIME, Channel SMALLINT, TraceResult SMALLINT, MiscSetup SMALLINT, XUnit SMALLINT, YUnit SMALLINT, XDivisions INT, YDivisions INT, XScale FLOAT, YScale FLOAT, XStep SMALLINT, YStep SMALLINT, XZero FLOAT, YZero FLOAT, XResolution FLOAT, YResolution FLOAT, Xat0 FLOAT, Yat0 FLOAT, TraceType SMALLINT, OverLoad INT, UnderLoad INT, Invalid INT, NumberOfSamples INTEGER, Samples BLOB, SampleFormat INTEGER, TraceId SMALLINT, FOREIGN KEY(SnapshotId) REFERENCES Snapshot(SnapshotId) );");
        sqLiteDb.UpdateDb("INSERT INTO Waveform(WaveformId, SnapshotId, TimeStamp, Channel, TraceResult, MiscSetup, XUnit, YUnit, XDivisions, YDivisions, XScale, YScale, XStep, YStep, XZero, YZero, XResolution, YResolution, Xat0, Yat0, TraceType, OverLoad, UnderLoad, Invalid, NumberOfSamples, Samples, SampleFormat, TraceId)" +
                          "SELECT WaveformId, SnapshotId, TimeStamp, Channel, TraceResult, MiscSetup, XUnit, YUnit, XDivisions, YDivisions, XScale, YScale, XStep, YStep, XZero, YZero, XResolution, YResolution, Xat0, Yat0, TraceType, OverLoad, UnderLoad, Invalid, NumberOfSamples, Samples, SampleFormat, TraceId FROM Waveform_old;");
        // Clean up
        sqLiteDb.UpdateDb("DROP TABLE Waveform_old");
    }

    /// <summary>
    /// SQLite accepts JSON as a declared type name, and existing rows get NULL in the new column.
    /// </summary>
    private void Update2DbVersion14()
    {
        sqLiteDb.UpdateDb("ALTER TABLE Snapshot ADD Instrument JSON NULL");
    }

    /// <summary>
    /// Splits the array into consecutive 4-byte groups and decodes each with BitConverter in the
    /// machine's byte order. For example, 10 bytes give 2 integers and the last 2 bytes are
    /// ignored; an empty array gives an empty result.
    /// </summary>
    private int[] ByteToInt32Array(byte[] byteArray)
    {
        Assert.NotNull(byteArray, null);

        var numberArray = byteArray.Length / 4;
        var intArray = new int[numberArray];
        var intBytes = new byte[4];
        for (var i = 0; i < numberArray; i++)
        {
            var idx = i * 4;
            intBytes[0] = byteArray[idx];
            intBytes[1] = byteArray[idx + 1];
            intBytes[2] = byteArray[idx + 2];
            intBytes[3] = byteArray[idx + 3];
            var intValue = BitConverter.ToInt32(intBytes, 0);
            intArray[i] = intValue;
        }

        return intArray;
    }

    /// <summary>
    /// Uses the same layout as ByteToInt32Array, but for floats: each value takes 4 bytes in
    /// machine byte order, so 3 floats produce 12 bytes.
    /// </summary>
    private byte[] FloatToByteArray(float[] floatArray)
    {
        var byteArray = new byte[floatArray.Length * 4];
        var j = 0;
        foreach (var value in floatArray)
        {
            var floatBytes = BitConverter.GetBytes(value);
            byteArray[j] = floatBytes[0];
            byteArray[j + 1] = floatBytes[1];
            byteArray[j + 2] = floatBytes[2];
            byteArray[j + 3] = floatBytes[3];
            j += 4;
        }

        return byteArray;
    }
}
