/*
 * Gives the rest of the application its snapshot store by wrapping an SC_DataBase opened on a
 * fixed SQLite file, and most methods just log and delegate. A cached lastStoredTimestamp is
 * refreshed after each call that adds, deletes or saves snapshots, so LastStoredSnapshotTime can
 * answer without a query. Storing a capture is a sequence of calls. StoreSnapshot builds a
 * Snapshot, adds it and hands it back through its out parameter. StoreScreen, StoreSetup and
 * StoreWaveform then attach data to that object, and the last two read its SnapshotId.
 * GetSelmetraSetup and GetSelmetraWaveform go the other way, turning stored rows back into
 * instrument objects and converting float samples back to ADC values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;

namespace Selmetra.TORRAFEN.StorageControl.Components
{
    /// <summary>
    /// Implementing data storage interface
    /// </summary>
    public class SC_DataStorage : IDataStorage, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Owned by this instance and released in Dispose.
        /// </summary>
        private readonly SC_DataBase database;
        /// <summary>
        /// Cached result of GetLatestSnapshotDayOrDefault. It is only as current as the last
        /// refresh, so callers that change the database directly bypass it.
        /// </summary>
        private DateTime lastStoredTimestamp;
        private readonly ILogger log = Log.ForContext<SC_DataStorage>();

        #endregion

        #region Constructor

        public SC_DataStorage()
        {
            // Plain string concatenation adds no separator, so CommonFolderDatabase must already
            // end with one for the file to land inside that folder.
            database = new SC_DataBase(LocationId.CommonFolderDatabase + "selmetra.sqlite");
            lastStoredTimestamp = GetLatestSnapshotDayOrDefault();
        }

        #endregion

        #region Public Methods

        public bool CheckForUnsavedSnapshots()
        {
            log.Debug("CheckForUnsavedSnapshots");
            return database.CheckForUnsavedSnapshots();
        }

        public void DeleteUnsavedSnapshots()
        {
            log.Debug("DeleteUnsavedSnapshots");
            database.DeleteUnsavedSnapshots();
            // Deleting may remove the newest snapshot, so the cached day is re-read.
            lastStoredTimestamp = GetLatestSnapshotDayOrDefault();
        }

        public void SaveUnsavedSnapshots()
        {
            log.Debug("Calling database.SaveUnsavedSnapshots() from SaveUnsavedSnapshots()");
            database.SaveUnsavedSnapshots();
            lastStoredTimestamp = GetLatestSnapshotDayOrDefault();
        }

        /// <summary>
        /// A null list is rejected by the assertion; an empty list is passed through unchanged.
        /// </summary>
        public List<Snapshot> CreateSnapshotList(List<long> selectedSnapshotIDs)
        {
            Assert.NotNull(selectedSnapshotIDs, "SelectedSnapshotIDs not specified");
            log.Debug("CreateSnapshotList");
            return database.CreateSnapshotList(selectedSnapshotIDs);
        }

        /// <summary>
        /// Semi-deleted snapshots are removed before the vacuum, so the vacuum runs on a database
        /// that no longer holds them.
        /// </summary>
        public void DoMaintanance()
        {
            log.Debug("DoMaintanance-Vacuum");
            database.DeleteSemiDeletedSnapshots();
            database.DoVacuum();
        }

        /// <summary>
        /// The list is copied to an array for the database call, and the cache is refreshed
        /// afterwards because the newest snapshot may be among those deleted.
        /// </summary>
        public void DeleteSnapshots(List<Snapshot> listOfSnapshots)
        {
            Assert.NotNull(listOfSnapshots, "ListOfSnapshots not specified");
            log.Debug("DeleteSnapshots");
            database.DeleteSnapshots(listOfSnapshots.ToArray(), false);
            lastStoredTimestamp = GetLatestSnapshotDayOrDefault();
        }

        /// <summary>
        /// Applies the same seven text values to every snapshot in the list; unlike the delete and
        /// save paths, it leaves the cached timestamp alone.
        /// </summary>
        public void ApplyExtraInfo(List<Snapshot> listOfSnapshots, string title,
            string subtitle, string companyname, string companyinfo, string contactperson,
            string contactinfo, string testdevice)
        {
            Assert.NotNull(listOfSnapshots, "ListOfSnapshots not specified");
            log.Debug("ApplyExtraInfo");
            database.ApplyExtraInfo(listOfSnapshots.ToArray(), title, subtitle, companyname, companyinfo,
                contactperson, contactinfo, testdevice);
        }

        /// <summary>
        /// Returns the cached value without touching the database.
        /// </summary>
        public DateTime LastStoredSnapshotTime()
        {
            return lastStoredTimestamp;
        }

        public IReadOnlyCollection<DateTime> GetAllSnapshotTimes()
        {
            return database.GetAllSnapshotTimes();
        }

        public DateTime GetLatestSnapshotDayOrDefault()
        {
            var daytime = database.GetLatestSnapshotDayOrDefault();
            log.Debug("GetLatestSnapshotDayOrDefault : " +
                      daytime.ToString(CultureInfo.InvariantCulture));
            return daytime;
        }

        public SlimSnapshot[] GetSnapshots(DateTime beginTimeStamp, DateTime endTimeStamp)
        {
            log.Debug("GetSnapshots");
            return database.GetSnapshots(beginTimeStamp, endTimeStamp);
        }

        public SlimSnapshot GetSnapshot(long snapshotId)
        {
            return database.GetSnapshot(snapshotId);
        }

        public Snapshot GetFatSnapshot(long snapshotId)
        {
            return database.GetFatSnapshot(snapshotId);
        }

        public SlimSnapshot[] GetReplaySnapshots(int replayId)
        {
            log.Debug($"GetReplaySnapshots for ReplayId: {replayId}");
            return database.GetReplaySnapshots(replayId);
        }

        public Setup GetSetup(long snapshotId)
        {
            log.Debug("GetSetup");
            return database.GetSetup(snapshotId);
        }

        public Waveform GetWaveform(long snapshotId, short traceId)
        {
            log.Debug("GetWaveform");
            return database.GetWaveform(snapshotId, traceId);
        }

        /// <summary>
        /// Dispatches to the matching GetAll method. The result starts as a one-element array
        /// holding null, so an ExtraInfoType outside the eight handled cases returns that array
        /// rather than an empty one.
        /// </summary>
        public string[] GetAllExtraInfo(ExtraInfoType infoType)
        {
            log.Debug($"GetAllExtraInfo of type: {infoType}");
            var result = new string[1];

            switch (infoType)
            {
                case ExtraInfoType.Title:
                    result = GetAllTitles();
                break;
                case ExtraInfoType.SubTitle:
                    result = GetAllSubTitles();
                    break;
                case ExtraInfoType.CompanyName:
                    result = GetAllCompanyNames();
                    break;
                case ExtraInfoType.CompanyInfo:
                    result = GetAllCompanyInfo();
                    break;
                case ExtraInfoType.ContactPerson:
                    result = GetAllContactPersons();
                    break;
                case ExtraInfoType.ContactInfo:
                    result = GetAllContactInfo();
                    break;
                case ExtraInfoType.TestDevice:
                    result = GetAllTestDevices();
                    break;
                case ExtraInfoType.Comments:
                    result = GetAllComments();
                    break;
            }

            return result;
        }

        public string[] GetAllTitles()
        {
            log.Debug("GetAllTitles");
            return database.GetAllTitles();
        }

        public string[] GetAllSubTitles()
        {
            log.Debug("GetAllSubTitles");
            return database.GetAllSubTitles();
        }

        public string[] GetAllCompanyNames()
        {
            log.Debug("GetAllCompanyNames");
            return database.GetAllCompanyNames();
        }

        public string[] GetAllCompanyInfo()
        {
            log.Debug("GetAllCompanyInfo");
            return database.GetAllCompanyInfo();
        }

        public string[] GetAllContactPersons()
        {
            log.Debug("GetAllContactPersons");
            return database.GetAllContactPersons();
        }

        public string[] GetAllContactInfo()
        {
            log.Debug("GetAllContactInfo");
            return database.GetAllContactInfo();
        }

        public string[] GetAllTestDevices()
        {
            log.Debug("GetAllTestDevices");
            return database.GetAllTestDevices();
        }

        public string[] GetAllComments()
        {
            log.Debug("GetAllComments");
            return database.GetAllComments();
        }

        public void StoreWaveformYat0(long waveformId, double yAt0)
        {
            log.Debug("StoreWaveformYat0");
            database.StoreWaveformYat0(waveformId, yAt0);
        }

        /// <summary>
        /// Only non-null title, description and location override the new Snapshot's defaults. A
        /// placeholder screen is loaded until StoreScreen replaces it. The snapshot goes through
        /// AddSnapshot with its default save=false, so it is not written by this call and needs a
        /// later save.
        /// </summary>
        public void StoreSnapshot(SelmetraSnapShotInfo info, out Snapshot snapshot)
        {
            log.Debug("StoreSnapshot");
            snapshot = new Snapshot();

            if (info.SnapshotTitle != null)
            {
                snapshot.Title = info.SnapshotTitle;
            }
            if (info.Description != null)
            {
                snapshot.Comments = info.Description;
            }
            if (info.Location != null)
            {
                snapshot.Location = info.Location;
            }

            // The info's timestamp is read through its Get() accessor, not assigned directly.
            snapshot.TimeStamp = info.TimeStamp.Get();
            snapshot.New = true;
            snapshot.HasScreen = false;
            // The path is relative, so it resolves against the process's current directory, and
            // File.ReadAllBytes throws if the image is not there.
            snapshot.Screen = File.ReadAllBytes(@".\Images\default_screen.bmp");
            snapshot.SetInstrument(info.Instrument);
            snapshot.IsReplay = info.Replay;
            // Logging captures are marked by a fixed SubTitle, which overwrites nothing because
            // the snapshot was just created.
            if (info.Logging)
            {
                snapshot.SubTitle = "LogReadings";
            }
            snapshot.ReplayIndex = info.Index;
            snapshot.ReplayId = info.ReplayID;
            AddSnapshot(snapshot);
        }

        /// <summary>
        /// Changes only the in-memory snapshot and saves nothing. A present image is PNG-encoded
        /// into Screen and sets HasScreen; a null screen or a null image falls back to the same
        /// default bitmap StoreSnapshot uses.
        /// </summary>
        public void StoreScreen(SelmetraScreen selmetraScreen, Snapshot snapshot)
        {
            log.Debug("StoreScreen");
            
            if (selmetraScreen != null && selmetraScreen.Image != null)
            {
                var stream = new MemoryStream();
                selmetraScreen.Image.Save(stream, ImageFormat.Png);
                snapshot.HasScreen = true;
                snapshot.Screen = stream.ToArray();
            }
            else
            {
                snapshot.HasScreen = false;
                snapshot.Screen = File.ReadAllBytes(@".\Images\default_screen.bmp");
            }
        }

        /// <summary>
        /// Does nothing when the snapshot has no setup. It calls database.SaveChanges directly, not
        /// the wrapper below, so exceptions reach the caller and the cached timestamp is not
        /// refreshed.
        /// </summary>
        public void StoreSetupDescription(long snapshotId, string description)
        {
            var setup = GetSetup(snapshotId);
            if (setup != null)
            {
                setup.Description = description;
                database.SaveChanges();
            }
        }

        /// <summary>
        /// Loads the slim snapshot, changes the one field named by infoType and saves. Comments are
        /// merged through ExtraInfoTypeHelper.ReplaceComment instead of being overwritten. Any
        /// exception from the lookup, the edit or the save is logged and not rethrown. The
        /// SaveChanges wrapper also reports failure only through a return value that is ignored
        /// here.
        /// </summary>
        public void StoreExtraInfo(long snapshotId, ExtraInfoType infoType, string text)
        {
            log.Debug("StoreExtraInfo");
            try
            {
                var slimsnap = GetSnapshot((int)snapshotId);
                switch (infoType)
                {
                    case ExtraInfoType.Title:
                        slimsnap.Title = text;
                        break;
                    case ExtraInfoType.SubTitle:
                        slimsnap.SubTitle = text;
                        break;
                    case ExtraInfoType.CompanyName:
                        slimsnap.CompanyName = text;
                        break;
                    case ExtraInfoType.CompanyInfo:
                        slimsnap.CompanyInfo = text;
                        break;
                    case ExtraInfoType.ContactPerson:
                        slimsnap.ContactPerson = text;
                        break;
                    case ExtraInfoType.ContactInfo:
                        slimsnap.ContactInfo = text;
                        break;
                    case ExtraInfoType.TestDevice:
                        slimsnap.TestDevice = text;
                        break;
                    case ExtraInfoType.Comments:
                        slimsnap.Comments = ExtraInfoTypeHelper.ReplaceComment(slimsnap.Comments, text);
                        break;
                }
                SaveChanges();
            }
            catch (Exception ex)
            {
                log.Error(ex, $"{text} stored in Screen with id: {snapshotId}");
            }
        }

        /// <summary>
        /// Reads snapshot.SnapshotId, so it must run after StoreSnapshot. The setup's Content enum
        /// is stored as a long, and the setup is added with save=true, which writes it immediately.
        /// </summary>
        public void StoreSetup(SelmetraSetup selmetraSetup, Snapshot snapshot)
        {
            log.Debug("StoreSetup");
            var setup = new Setup
            {
                SnapshotId = snapshot.SnapshotId,
                Description = selmetraSetup.Description,
                Number = selmetraSetup.Number,
                TimeStamp = selmetraSetup.TimeStamp,
                ContentType = (long)selmetraSetup.Content,
                InstrumentType = selmetraSetup.InstrumentType,
                Data = selmetraSetup.GetDatabaseBlob()
            };
            AddSetup(setup, true);
        }

        /// <summary>
        /// Converts ADC samples to unit floats first. If the conversion returns null, no waveform
        /// row is created and the call returns silently. Otherwise the floats are packed to bytes,
        /// trace info and trace data are copied with narrowing casts to short where the entity
        /// needs them, and the row is added with save=true.
        /// </summary>
        public void StoreWaveform(SelmetraWaveform selmetraWaveform, Snapshot snapshot, SourceChannelID channel)
        {
            log.Debug("StoreWaveform");
            var floatData = WaveformData.ConvertAdCtoUnit(selmetraWaveform);
            if (floatData != null)
            {
                var sampleData = DatabaseControl.DbConverter.FloatToByteArray(floatData);
                var waveform = new Waveform
                {
                    SnapshotId = snapshot.SnapshotId,
                    TimeStamp = selmetraWaveform.TraceInfo.TimeStamp,
                    TraceResult = (short)selmetraWaveform.TraceInfo.TraceResult,
                    MiscSetup = (short)selmetraWaveform.TraceInfo.MiscSetup,
                    XUnit = (short)selmetraWaveform.TraceInfo.XUnit,
                    YUnit = (short)selmetraWaveform.TraceInfo.YUnit,
                    XDivisions = selmetraWaveform.TraceInfo.XDivisions,
                    YDivisions = selmetraWaveform.TraceInfo.YDivisions,
                    XScale = selmetraWaveform.TraceInfo.XScale,
                    YScale = selmetraWaveform.TraceInfo.YScale,
                    XStep = (short)selmetraWaveform.TraceInfo.XStep,
                    YStep = (short)selmetraWaveform.TraceInfo.YStep,
                    XZero = selmetraWaveform.TraceInfo.XZero,
                    YZero = selmetraWaveform.TraceInfo.YZero,
                    XResolution = selmetraWaveform.TraceInfo.XResolution,
                    YResolution = selmetraWaveform.TraceInfo.YResolution,
                    Xat0 = selmetraWaveform.TraceInfo.Xat0,
                    Yat0 = selmetraWaveform.TraceInfo.Yat0,
                    TraceType = (short)selmetraWaveform.TraceData.SampleFormat.TraceType,
                    OverLoad = selmetraWaveform.TraceData.OverLoad,
                    UnderLoad = selmetraWaveform.TraceData.UnderLoad,
                    Invalid = selmetraWaveform.TraceData.Invalid,
                    NumberOfSamples = selmetraWaveform.TraceData.NumberOfSamples,
                    SampleFormat = (long)selmetraWaveform.TraceData.SampleFormat.Value,
                    TraceId = (short)selmetraWaveform.TraceId
                };
                waveform.SetSamples(sampleData);
                waveform.SetChannel(channel);
                AddWaveform(waveform);
            }
        }

        /// <summary>
        /// Returns null when the snapshot has no setup; otherwise it rebuilds the setup from its
        /// stored blob and description.
        /// </summary>
        public SelmetraSetup GetSelmetraSetup(long snapshotId)
        {
            log.Debug("GetSelmetraSetup");
            Setup setup = GetSetup(snapshotId);
            if (setup != null)
            {
                return new SelmetraSetup(setup.Data, setup.Description);
            }

            return null;
        }

        /// <summary>
        /// Returns null unless the row exists and all eight nullable fields checked below have
        /// values. The stored float samples are converted back to ADC integers with the row's
        /// YZero, YResolution and Invalid values. Only TraceData is filled on the result; the
        /// trace-info metadata stored with the row is not copied into it.
        /// </summary>
        public SelmetraWaveform GetSelmetraWaveform(long snapshotId, DatabaseControl.SelmetraWaveformID sourceWaveformId)
        {
            log.Debug("GetSelmetraWaveform");
            // The waveform id enum is narrowed to short to match the TraceId key used when
            // StoreWaveform wrote the row.
            var waveform = GetWaveform(snapshotId, (short)sourceWaveformId);
            if (waveform != null)
            {
                if (waveform.YZero != null)
                {
                    if (waveform.YResolution != null)
                    {
                        if (waveform.Invalid != null)
                        {
                            if (waveform.TraceType != null)
                            {
                                if (waveform.OverLoad != null)
                                {
                                    if (waveform.UnderLoad != null)
                                    {
                                        if (waveform.NumberOfSamples != null)
                                        {
                                            if (waveform.SampleFormat != null)
                                            {
                                                var newWaveform = new SelmetraWaveform(sourceWaveformId);

                                                // The cast to double unwraps the nullable, which the
                                                // null checks above make safe, and the cast to float
                                                // narrows it to what ConvertUniTtoAdc takes.
                                                var yZero = (float)(double)waveform.YZero;
                                                var yResolution = (float)(double)waveform.YResolution;
                                                var invalid =
                                                    (int)waveform.Invalid;
                                                var intData = WaveformData.ConvertUniTtoAdc(DatabaseControl.DbConverter.ByteArrayToFloatArray(waveform.GetSamples()),
                                                    yZero,
                                                    yResolution, invalid);

                                                // The format is stored as a long and narrowed to
                                                // byte, so a stored value above 255 keeps only its
                                                // low 8 bits.
                                                var sampleFormat = new SampleFormat((byte)(long)waveform.SampleFormat);

                                                var newTraceData = new TraceDataType
                                                {
                                                    OverLoad = (int)waveform.OverLoad,
                                                    UnderLoad = (int)waveform.UnderLoad,
                                                    Invalid = (int)waveform.Invalid,
                                                    NumberOfSamples = (long)waveform.NumberOfSamples,
                                                    SampleFormat = sampleFormat,
                                                    Samples = intData
                                                };
                                                newWaveform.TraceData = newTraceData;
                                                return newWaveform;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The log line uses Samples?.Length, so a waveform without sample bytes still logs. save
        /// defaults to true, so the row is written immediately unless the caller opts out.
        /// </summary>
        public void AddWaveform(Waveform waveform, bool save = true)
        {
            Assert.NotNull(waveform, "Waveform not specified");
            log.Debug($"AddWaveform (Channel={waveform.Channel}, NumberOfSamples={waveform.NumberOfSamples}, " +
                      $"NumberOfCompressedBytes={waveform.Samples?.Length}, TraceType={waveform.TraceType}");
            database.AddWaveform(waveform, save);
        }

        public void AddSetup(Setup setup, bool save = true)
        {
            log.Debug("AddSetup");
            database.AddSetup(setup, save);
        }

        /// <summary>
        /// Unlike AddWaveform and AddSetup, save defaults to false here, so a snapshot stays
        /// pending until some later save. The cache is refreshed even so.
        /// </summary>
        public void AddSnapshot(Snapshot snapshot, bool save = false)
        {
            log.Debug("AddSnapshot");
            database.AddSnapshot(snapshot, save);
            lastStoredTimestamp = GetLatestSnapshotDayOrDefault();
        }

        /// <summary>
        /// Re-reads the cached day because the deleted snapshot may have been the newest.
        /// </summary>
        public void DeleteSnapshot(SlimSnapshot snapshot)
        {
            log.Debug("DeleteSnapshot");
            database.DeleteSnapshot(snapshot);
            lastStoredTimestamp = GetLatestSnapshotDayOrDefault();
        }

        /// <summary>
        /// Returns false on any exception instead of throwing. The cached timestamp is refreshed
        /// only after a successful save, so a failed save leaves the previous value.
        /// </summary>
        public bool SaveChanges()
        {
            try
            {
                log.Debug("Calling database.SaveChanges() from SaveChanges() fnc");
                database.SaveChanges();
            }
            catch (Exception e)
            {
                log.Error(e, "SaveChanges");
                return false;
            }
            lastStoredTimestamp = GetLatestSnapshotDayOrDefault();
            return true;
        }

        #endregion

        /// <summary>
        /// Releases the owned database; this instance should not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            database.Dispose();
        }
    }
}
