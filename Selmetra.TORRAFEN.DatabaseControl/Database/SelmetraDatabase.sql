-- Creates the template database Database\selmetra.sqlite that SQLiteDb.CheckDb copies to the
-- user's database folder when no database is there yet.
-- It is at layout version 12: the tables as Database.Update2DbVersion11 creates them, with the
-- samples already stored as floats (version 12). On first open, Database runs the upgrade steps
-- 13 and 14 and records version 14, the layout that SelmetraDatabase.ssdl describes.
-- (Steps 12 and below cannot run from Database.Open: step 12 needs the Entity Framework context,
-- which is only made after the upgrade.)
-- Remake it with:  sqlite3 selmetra.sqlite < SelmetraDatabase.sql

CREATE TABLE Version(VersionId INTEGER PRIMARY KEY AUTOINCREMENT, Number INT, Info CHAR);

CREATE TABLE Identification(IdentificationId INTEGER PRIMARY KEY AUTOINCREMENT, Model CHAR, SoftwareVersion CHAR, CreationDate DATETIME, Languages CHAR);

CREATE TABLE Snapshot(SnapshotId INTEGER PRIMARY KEY AUTOINCREMENT, Screen BLOB, TimeStamp DATETIME, Comments CHAR, Location CHAR, New BOOL, Title CHAR, SubTitle CHAR, CompanyName CHAR, CompanyInfo CHAR, ContactPerson CHAR, ContactInfo CHAR, TestDevice CHAR, IsReplay BOOL, ReplayIndex INTEGER, ReplayId INTEGER, HasScreen BOOL );

CREATE TABLE Setup(SetupId INTEGER PRIMARY KEY AUTOINCREMENT, SnapshotId INTEGER, TimeStamp DATETIME, Description TEXT, Number INTEGER, ContentType INTEGER, Data BLOB, InstrumentType CHAR, FOREIGN KEY(SnapshotId) REFERENCES Snapshot(SnapshotId) );

CREATE TABLE Waveform(WaveformId INTEGER PRIMARY KEY AUTOINCREMENT, SnapshotId INTEGER, TimeStamp DATETIME, Channel SMALLINT, TraceResult SMALLINT, MiscSetup SMALLINT, XUnit SMALLINT, YUnit SMALLINT, XDivisions INT, YDivisions INT, XScale FLOAT, YScale FLOAT, XStep SMALLINT, YStep SMALLINT, XZero FLOAT, YZero FLOAT, XResolution FLOAT, YResolution FLOAT, Xat0 FLOAT, Yat0 FLOAT, TraceType SMALLINT, OverLoad INT, UnderLoad INT, Invalid INT, NumberOfSamples INT, Samples BLOB, SampleFormat INTEGER, TraceId SMALLINT, FOREIGN KEY(SnapshotId) REFERENCES Snapshot(SnapshotId) );

INSERT INTO Version (Number, Info) VALUES (12, 'Template database');
