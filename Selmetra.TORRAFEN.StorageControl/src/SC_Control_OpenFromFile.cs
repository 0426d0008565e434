/*
 * Imports files chosen by the user into the snapshot data storage, picking a loader by file
 * extension. Execute takes a list of paths, each optionally in the form "path;title", and opens
 * each existing file through one of the Open methods. A cancellation source, wired to the progress
 * bar's cancel message, is shared by all files in one call. Each loader builds Snapshot objects
 * (and, for .fvf files, waveforms and setups), adds them to components.DataStorage, calls
 * SaveChanges, broadcasts SnapshotsCreatedMsg, and reports failures through
 * controlCenter.MessageControl. Progress goes out as ProgressEvent, either directly, through
 * MoveProgressBar, or through a ProgressMonitor for .torrafen and .csv. Recording files (.fvr) go
 * through LoadSnapshotFromRecordingFile, which may instead ask for a range selection when the
 * recording has more data files than the split limit.
 */
namespace Selmetra.TORRAFEN.StorageControl
{
    using Classes;
    using Classes.SelmetraView1;
    using Classes.SelmetraView2;
    using Classes.PrismRecording;
    using Classes.PrismRecording.DataTypes;
    using Common.Messages;
    using Common.ProgressMonitoring;
    using DatabaseControl;
    using Interfaces;
    using Logger;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using SubsystemControl;
    using SubsystemControl.Classes;
    using SubsystemControl.Defines;
    using SubsystemControl.Interfaces;
    using SubsystemControl.Interfaces.UserInterface;
    using BuildingBlocks.EventHandling;
    using BuildingBlocks.Subsystems;
    using BuildingBlocks.Translating;
    using CommunityToolkit.Mvvm.Messaging;
    using System.Collections.ObjectModel;
    using LoadingResult = Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes.PrismRecordingUtils.LoadingResult;

    /// <summary>
    /// Keeps no state between calls beyond the injected services; each Execute call creates its own
    /// cancellation source and a temporary directory per file.
    /// </summary>
    class SC_Control_OpenFromFile
    {
        
        /// <summary>
        /// Logger scoped to this class; the loaders trace each stage through it.
        /// </summary>
        private readonly ILogger log = Log.ForContext<SC_Control_OpenFromFile>();
        /// <summary>
        /// Source of EventControl (progress, ready and range-list events) and MessageControl
        /// (messages shown to the user).
        /// </summary>
        private readonly IControlCenter controlCenter;
        /// <summary>
        /// Used only by OpenFvs, to translate the text part of each PNG file name.
        /// </summary>
        private readonly ITranslationControl translator;
        /// <summary>
        /// Gives access to DataStorage, where the loaders add and save their snapshots, waveforms
        /// and setups.
        /// </summary>
        private readonly SC_IComponentContainer components;
        /// <summary>
        /// Checked for null in OpenFvr; when null, recording snapshots are stored without a
        /// generated preview image.
        /// </summary>
        private readonly IPreviewData previewGenerator;
        /// <summary>
        /// Initializes a new instance of the SC_Control_OpenFromFile class.
        /// </summary>
        public SC_Control_OpenFromFile(IControlCenter controlCenter,
                                        ITranslationControl translator,
                                        SC_IComponentContainer components,
                                        IPreviewData previewGenerator)
        {
            this.controlCenter = controlCenter;
            this.translator = translator;
            this.components = components;
            this.previewGenerator = previewGenerator;
        }

        /// <summary>
        /// Parameter 0 must be a List&lt;string&gt; of paths, and parameters 1 to 3, when present,
        /// are read only by OpenFvr. The cast of parameter 0 throws InvalidCastException for any
        /// other type, and that exception is not caught here.
        /// </summary>
        public void Execute(object sender, ParameterEventArgs eventArgs)
        {
            log.Verbose("*************** Entering Execute() fnc ***************");

            // With null arguments, or a parameter count outside 1 to 4, nothing is opened and the
            // progress bar is not closed, but OpenFromFileReadyEvent below still fires.
            if (eventArgs != null && eventArgs.Parameters != null)
            {
                if (eventArgs.Parameters.Length == 1 ||
                    eventArgs.Parameters.Length == 2 ||
                    eventArgs.Parameters.Length == 3 ||
                    eventArgs.Parameters.Length == 4)
                {
                    // Cancellation token
                    using var cts = new CancellationTokenSource(); 
                    var ctsCopy = cts; // local copy for lambda capture
                    // Pressing the progress bar's cancel button cancels cts. Only OpenTorrafen and
                    // OpenCsv receive its token, so the other loaders are not stopped through it.
                    WeakReferenceMessenger.Default.Register<ProgressBarCancelButtonPressedMsg>(this, (r, m) =>
                    {
                        ctsCopy.Cancel();
                    });


                    // An OperationCanceledException stops the whole list: files after the
                    // cancelled one are not opened.
                    try
                    {
                        // An empty list opens nothing and goes straight to closing the progress
                        // bar.
                        List<string> fileList = (List<string>)eventArgs.Parameters.GetObject(0);

                        foreach (string item in fileList)
                        {
                            // A fresh temporary directory for each file. It is disposed at the end
                            // of each iteration, including when continue skips a missing file.
                            // Only OpenBmp and OpenBin use it.
                            using var temp = TempDirectory.Create(true);
                            // An item of the form "path;title" supplies a title that only .fvr
                            // files use. For example, "D:\rec\ScopeRecord.fvr;Run 2" gives file
                            // "D:\rec\ScopeRecord.fvr" and title "Run 2". With no ';', or with
                            // more than one, the whole item is the path and the title is null.
                            string[] fileParts = item.Split(';');
                            string file = (fileParts.Length == 2) ? fileParts[0] : item;
                            string snapshotTitle = (fileParts.Length == 2) ? fileParts[1] : null;

                            log.Debug("Opening from file: " + file + ", inside of Execute() fnc");
                            // A missing file is only logged; the loop moves on to the next item
                            // and no message is shown to the user.
                            if (File.Exists(file))
                            {
                                // The extension is compared in lower case, so ".TORRAFEN" and ".torrafen"
                                // both match.
                                switch (System.IO.Path.GetExtension(file.ToLower()))
                                {
                                    case ".fvr":
                                        // Only .fvr files whose names end in meterrecord.fvr or
                                        // scoperecord.fvr, in any case, are loaded.
                                        // LoadSnapshotFromRecordingFile later treats every name
                                        // not ending in meterrecord.fvr as a scope recording.
                                        if (file.ToLower().EndsWith("meterrecord.fvr") ||
                                            file.ToLower().EndsWith("scoperecord.fvr"))
                                            OpenFvr(file, eventArgs, snapshotTitle);
                                        else
                                            log.Debug("don't know how to open " + file);
                                        break;
                                    case ".fvs":
                                        // OpenFvs imports this file's text plus every PNG in the
                                        // same folder.
                                        OpenFvs(file);
                                        break;
                                    case ".torrafen":
                                        // Runs with a ProgressMonitor and the shared token instead
                                        // of MoveProgressBar.
                                        OpenTorrafen(file, cts.Token);
                                        break;
                                    case ".bmp":
                                        OpenBmp(file, temp);
                                        break;
                                    case ".csv":
                                        OpenCsv(file, cts.Token);
                                        break;
                                    case ".bin":
                                        OpenBin(file, temp);
                                        break;
                                    case ".fvf":
                                        // The .fvf extension is handled by OpenFv1, which also
                                        // stores waveforms and setups.
                                        OpenFv1(file);
                                        break;
                                    default:
                                        log.Debug("don't know how to open " + file);
                                        break;
                                }
                            }
                            else
                            {
                                log.Warning("File: " + file + " doesn't exists, inside of Execute() fnc");
                                continue;
                            }

                            log.Debug("Finished reading file: " + file + ", inside of Execute() fnc");
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Any other exception propagates out of Execute after the finally below.
                        // It then skips both the progress-bar close and the ready event.
                        log.Debug("operation cancelled");
                    }
                    finally
                    {
                        // Runs before cts is disposed at the end of the enclosing block, so a
                        // later cancel message cannot call Cancel on a disposed source.
                        WeakReferenceMessenger.Default.Unregister<ProgressBarCancelButtonPressedMsg>(this);
                    }


                    Thread.Sleep(100);   // yield to DataAdapter to finish Commits

                    // Close progressbar 
                    controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                                            "StorageControlSubsystem",
                                                            new ParameterEventArgs(new Progress(0, 0, false, false)));

                }
            }

            //Trigger event the Current Open View may have been changed
            controlCenter.EventControl.TriggerEvent(EventID.OpenFromFileReadyEvent.ToString(), 
                                                    "StorageControlSubsystem", 
                                                    null);

            log.Verbose("*************** Leaving Execute() fnc ***************");
        }

        /// <summary>
        /// Parameters 1 to 3 carry a selection. With 3 or 4 parameters, indexes 1 and 2 are read,
        /// and index 3 only with 4. With 1 or 2 parameters fileSelectedIdx stays -1, which the
        /// loader treats as "load all files"; it may then answer with LR_NEEDSPLIT.
        /// </summary>
        private void OpenFvr(string file, ParameterEventArgs eventArgs, string snapshotTitle)
        {
            int progressSize = 0;
            int progressStep = -1;
            int fileSelectedIdx = -1;

            // Parameters index 3 exists only with 4 parameters; with exactly 3 it is not read.
            if (eventArgs.Parameters.Length == 3 ||
                eventArgs.Parameters.Length == 4)
            {
                //we have a selection of config.txt options
                progressSize = eventArgs.Parameters.GetInt(1);
                fileSelectedIdx = eventArgs.Parameters.GetInt(2);
                if (eventArgs.Parameters.Length == 4)
                    progressStep = eventArgs.Parameters.GetInt(3);
            }

            List<string> ranges = null;
            int maxFiles = 1; //Default

            // The arguments map by position: fileSelectedIdx becomes numFiles, progressSize
            // becomes firstFileIdx and progressStep becomes numIndexesPerFile. The two out values
            // carry the loader's last progress size and step.
            LoadingResult result = LoadSnapshotFromRecordingFile(file,
                                                       fileSelectedIdx,
                                                       out int loadProgressStep,
                                                       out int loadProgressSize,
                                                       out var snapshot,
                                                       ref ranges,
                                                       ref progressSize,
                                                       ref maxFiles,
                                                       ref progressStep,
                                                       snapshotTitle);
            // Sends one more progress step with the loader's last values. For example, that is
            // size 103 and the step its polling loop reached, or size 5 and step 1 if it stopped
            // before loading data.
            MoveProgressBar(loadProgressSize, ref loadProgressStep);
            // LR_OK stores the snapshot. LR_NEEDSPLIT stores nothing, because the loader has
            // already raised ShowRangesListEvent. Any other result is reported as an invalid file.
            if (result == LoadingResult.LR_OK)
            {
                log.Debug("Adding default screen to recording snapshot");
                if (previewGenerator != null)
                {
                    // The preview is rendered at 320 by 240 into preview.bmp in the common
                    // database folder, read back into Screen, and then the file is deleted. If
                    // generation returns false, the snapshot keeps its current Screen and
                    // HasScreen.
                    if (previewGenerator.GeneratePreviewToFile(snapshot, 320, 240, LocationId.CommonFolderDatabase + "preview.bmp"))
                    {
                        snapshot.HasScreen = true;
                        snapshot.Screen = File.ReadAllBytes(LocationId.CommonFolderDatabase + "preview.bmp");
                        File.Delete(LocationId.CommonFolderDatabase + "preview.bmp");
                    }
                }

                components.DataStorage.AddSnapshot(snapshot, false);
                try
                {
                    //Single SaveChanges() to get snapshotid generated
                    log.Debug("Updating database after load recording");
                    components.DataStorage.SaveChanges();
                    // The created message is sent only after SaveChanges succeeds, so receivers
                    // get a snapshot that has been stored.
                    WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.One(snapshot));
                }
                catch (Exception e)
                {
                    log.Debug("DataStorage.SaveChanges() failed after adding snapshot. Error msg is " + e.Message);
                    result = LoadingResult.LR_INVALID;
                    // Any exception from SaveChanges or from the Send above is reported as a
                    // database connection failure.
                    controlCenter.MessageControl.ReportMessage(
                        "StorageControlSubsystem",
                        MessageID.DatabaseConnectionFailed.ToString(),
                        true);
                }

            }
            else if(result != LoadingResult.LR_NEEDSPLIT)
            {
                //report error only if something wrong
                log.Debug("LoadSnapshotFromRecordingFile finished with LR_INVALID. Seems file is invalid");
                controlCenter.MessageControl.ReportMessage(
                    "StorageControlSubsystem",
                    MessageID.InvalidSelmetraViewFile.ToString(),
                    true);
            }

        }

        /// <summary>
        /// Creates a hidden details snapshot from the .fvs text, then one snapshot per PNG in the
        /// same folder. It links them both ways through Comments and announces all of them in one
        /// message. A path with no separator does nothing.
        /// </summary>
        private void OpenFvs(string file)
        {
            string fileDir = "";
            // The parent folder name becomes the replay title, e.g. "...\Run7\info.fvs" gives
            // "Run7". A slash (paths under Mono) counts as a separator too.
            string[] dirs = file.Split('\\', '/');
            if (dirs.Length > 1)
            {
                string replayTitle = dirs[dirs.Length - 2];
                // Rebuilds the parent folder with backslashes and a trailing one; for example,
                // "C:/a/Run7/info.fvs" gives "C:\a\Run7\".
                for (int i = 0; i < dirs.Length - 1; i++)
                {
                    fileDir += dirs[i] + '\\';
                }

                // Only this folder is searched, not subfolders. An empty result still creates and
                // stores the details snapshot.
                string[] files = Directory.GetFiles(fileDir, "*.png");

                // One step for the details snapshot plus one per PNG; for example, 4 PNGs give 5.
                int progressSize = files.Length + 1;
                int progressStep = 0;
                List<Snapshot> snapshotList = new List<Snapshot>();

                string replayInfo = File.ReadAllText(file);

                // The screen comes from a relative Images path, resolved against the process's
                // current directory, as in OpenCsv, OpenBin and OpenBmp. A missing image file
                // throws out of this method.
                Snapshot replayDetailsSnap = new Snapshot()
                {
                    Title = replayTitle,
                    HasScreen = false,
                    Screen = File.ReadAllBytes(Path.Combine("Images","default_screen.bmp")),
                    New = true,
                    IsReplay = false,
                    ReplayIndex = 0,
                    ReplayId = 0,
                    Comments = ExtraInfoTypeHelper.ReplaceYorktownReport(null, replayInfo),
                    TimeStamp = File.GetCreationTime(file),
                    Location = "Hidden"
                };
                snapshotList.Add(replayDetailsSnap);

                components.DataStorage.AddSnapshot(replayDetailsSnap, false);
                // Saved on its own first, so that SnapshotId holds the stored id before it is
                // copied into each PNG snapshot's Comments.
                components.DataStorage.SaveChanges();

                long replayId = replayDetailsSnap.SnapshotId;

                List<long> replaySnapshotIDList = new List<long>();

                MoveProgressBar(progressSize, ref progressStep);

                foreach (string screenFileName in files)
                {
                    // Any exception for one PNG, including from AddSnapshot or SaveChanges, skips
                    // only that file; it is neither logged nor reported.
                    try
                    {
                        Snapshot snapshot = null;
                        // CreatePngSnapshot may leave snapshot null. That PNG is then skipped
                        // without a message, but the progress bar still advances.
                        ScreenFile.CreatePngSnapshot(out snapshot, screenFileName);
                        if (snapshot != null)
                        {
                            snapshot.Title = replayTitle;
                            string[] items = screenFileName.Split('\\', '/');
                            if (items.Length > 0)
                            {
                                // Takes the name up to its first dot. The last two characters are
                                // kept as a suffix and the rest is translated; for example,
                                // "Cursor07.png" gives Translate("Cursor") + " 07". A name shorter
                                // than two characters makes Substring throw, and the untranslated
                                // name is kept.
                                string[] name = items[items.Length - 1].Split('.');
                                string timestampStr = name[0].ToString();
                                string timestampStrTranslation = name[0].ToString();
                                try
                                {
                                    string timestampStrTrimmed = timestampStr.Substring(0, timestampStr.Length - 2);
                                    timestampStrTranslation = translator.Translate(timestampStrTrimmed) + " " + timestampStr.Substring(timestampStr.Length - 2);
                                }
                                catch (Exception)
                                {
                                    //Leave it as is
                                }
                            
                                // Comments starts fresh from null, then receives the details
                                // snapshot's id, which links the child to it.
                                snapshot.Comments = ExtraInfoTypeHelper.ReplaceComment(null, timestampStrTranslation);

                                snapshot.Comments = ExtraInfoTypeHelper.ReplaceYorktownMasterSnapshotID(snapshot.Comments, replayId);
                            }

                            components.DataStorage.AddSnapshot(snapshot, false);
                            // Each PNG snapshot is saved right away so that its SnapshotId can be
                            // collected for the details snapshot.
                            components.DataStorage.SaveChanges();

                            replaySnapshotIDList.Add(snapshot.SnapshotId);
                            snapshotList.Add(snapshot);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    MoveProgressBar(progressSize, ref progressStep);
                }

                // Writes the children's ids into the details snapshot's Comments and saves again.
                // If no PNG is loaded, the details snapshot keeps only the report text.
                if (replaySnapshotIDList.Count > 0)
                {
                    replayDetailsSnap.Comments = ExtraInfoTypeHelper.ReplaceYorktownChildrenSnapshotIDS(replayDetailsSnap.Comments, replaySnapshotIDList.ToArray());

                    components.DataStorage.SaveChanges();
                }

                // snapshotList holds at least the details snapshot added before the loop, so the
                // message is sent whenever the folder was processed.
                if (snapshotList.Count > 0)
                {
                    WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.Multiple(snapshotList));
                }
            }
        }

        /// <summary>
        /// Passes DataStorage, the progress monitor and the token to Fv2Reader and leaves the
        /// reading to it. Nothing is stored, announced or reported by this method directly.
        /// </summary>
        private void OpenTorrafen(string file, CancellationToken cancellation)
        {
            // The same value that OpenCsv passes to its ProgressBarSetter.
            int progressBarState = 5000;
            var progressStarter = new ProgressBarSetter(controlCenter.EventControl, progressBarState);

            // The monitor is disposed when the method returns after reader.Execute, including when
            // that call throws.
            using var progressMonitor = ProgressMonitor.Start(progressStarter);

            var reader = new Fv2Reader(file, controlCenter, components.DataStorage,
                                       progressMonitor, cancellation);
            reader.Execute();
        }

        /// <summary>
        /// Builds an empty snapshot with the default screen and lets SnapshotCsvReader fill it. The
        /// snapshot is stored only when Load returns true.
        /// </summary>
        private void OpenCsv(string file, CancellationToken cancellationToken)
        {
            Snapshot snapshot = new Snapshot
            {
                New = true,
                IsReplay = false,
                ReplayIndex = 0,
                ReplayId = 0,
                TimeStamp = DateTime.Now,
                HasScreen = false,
                Screen = File.ReadAllBytes(Path.Combine("Images", "default_screen.bmp"))
            };

            try
            {
                var progressStarter = new ProgressBarSetter(controlCenter.EventControl, 5000);

                using var progressMonitor = ProgressMonitor.Start(progressStarter);
                // Declared after the monitor, so the reader is disposed first when the try block
                // ends.
                using var loader = new SnapshotCsvReader(file, snapshot, cancellationToken);

                loader.AttachProgressMonitor(progressMonitor);
                // A false result is reported as an invalid file, while a FileLoadException is
                // reported as a wrong CSV format instead. Other exceptions leave this method and
                // reach Execute.
                if (loader.Load())
                {
                    components.DataStorage.AddSnapshot(snapshot, false);
                    components.DataStorage.SaveChanges();
                    WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.One(snapshot));
                }
                else
                {
                    controlCenter.MessageControl.ReportMessage(
                        "StorageControlSubsystem",
                        MessageID.InvalidSelmetraViewFile.ToString(),
                        true);
                }
            }
            catch (FileLoadException)
            {
                controlCenter.MessageControl.ReportMessage(
                        "StorageControlSubsystem",
                        MessageID.InvalidCsvFormat.ToString(),
                        true);
            }
            finally
            {
                WeakReferenceMessenger.Default.Unregister<ProgressBarCancelButtonPressedMsg>(this);
            }
        }

        /// <summary>
        /// Reads snapshots, waveforms and setups from one .fvf file. It stores the snapshots first
        /// to get their ids, then rewrites each waveform's and setup's SnapshotId from a list index
        /// into the stored id.
        /// </summary>
        private void OpenFv1(string file)
        {
            Collection<Snapshot> snapshotList = new Collection<Snapshot>();
            Collection<Waveform> waveformList = new Collection<Waveform>();
            Collection<Setup> setupList = new Collection<Setup>();
            int progressSize = 6; // Hard coded 6 items to look nice
            int progressStep = 0;

            // Send events to bring progress bar and welcome window
            MoveProgressBar(progressSize, ref progressStep);

            // Open fills the three collections passed in. On false nothing is stored, the
            // invalid-file message is shown, and OpenFromFileReadyEvent is raised here as well as
            // by Execute after the loop.
            bool result = FVFFile.Open(file, snapshotList, waveformList, setupList);

            if (result)
            {
                if (snapshotList != null)
                {
                    // Restarts the bar with one step per item; for example, 2 snapshots, 3
                    // waveforms and 1 setup give 6.
                    progressSize = snapshotList.Count + waveformList.Count + setupList.Count;
                    progressStep = 0;
                    // Send events to bring progress bar and welcome window
                    MoveProgressBar(progressSize, ref progressStep);
                    
                    // Holds the id of the latest replay snapshot with ReplayIndex 0, and the
                    // replay snapshots that follow it get this id. The file must therefore list a
                    // master before its other replay snapshots; a replay snapshot that comes
                    // before any master gets 0.
                    long replayMasterId = 0;
                    foreach (Snapshot snapshot in snapshotList)
                    {
                        components.DataStorage.AddSnapshot(snapshot, false);
                        // IsReplay is nullable, and a snapshot without a value makes .Value throw
                        // InvalidOperationException.
                        if (snapshot.IsReplay.Value)
                        {
                            if (snapshot.ReplayIndex == 0)
                            {
                                // Need to save to token value of SnapshotId
                                components.DataStorage.SaveChanges();
                                // Valid only because SaveChanges ran just before; the same pattern
                                // is used in OpenFvs.
                                replayMasterId = snapshot.SnapshotId;
                            }
                            else
                            {
                                snapshot.ReplayId = replayMasterId;
                            }
                        }
                        
                        // Send events to bring progress bar and welcome window
                        MoveProgressBar(progressSize, ref progressStep);
                    }
                    // Saves the remaining snapshots, including the ReplayId values set above,
                    // before their ids are used for waveforms and setups.
                    components.DataStorage.SaveChanges();
                    
                    if (waveformList != null)
                    {
                        foreach (Waveform waveform in waveformList)
                        {
                            // Redirect snapshotId
                            int snapshotIndex = (int)waveform.SnapshotId;
                            // SnapshotId arrives as a position in snapshotList; for example, 2
                            // becomes the stored id of the third snapshot. A position outside the
                            // list throws ArgumentOutOfRangeException.
                            waveform.SnapshotId = snapshotList[snapshotIndex].SnapshotId;

                            components.DataStorage.AddWaveform(waveform, false);

                            // Send events to bring progress bar and welcome window
                            MoveProgressBar(progressSize, ref progressStep);
                        }
                    }
                    
                    if (setupList != null)
                    {
                        foreach (Setup setup in setupList)
                        {
                            // Redirect snapshotId
                            int snapshotIndex = (int)setup.SnapshotId;
                            // The same index-to-id rewrite as for waveforms, and it needs the same
                            // save of the snapshots first.
                            setup.SnapshotId = snapshotList[snapshotIndex].SnapshotId;

                            components.DataStorage.AddSetup(setup, false);

                            // Send events to bring progress bar and welcome window
                            MoveProgressBar(progressSize, ref progressStep);
                        }
                    }

                    // Stores all waveforms and setups in one save, before the snapshots are
                    // announced.
                    components.DataStorage.SaveChanges();

                    WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.Multiple(snapshotList));
                }
            }
            else
            {
                controlCenter.MessageControl.ReportMessage(
                    "StorageControlSubsystem",
                    MessageID.InvalidSelmetraViewFile.ToString(),
                    true);
                //Trigger event the Current Open View may have been changed
                controlCenter.EventControl.TriggerEvent(EventID.OpenFromFileReadyEvent.ToString(), 
                                                        "StorageControlSubsystem", 
                                                        null);
            }
        }
        
        /// <summary>
        /// Loads one file into a new snapshot through SetupFile.Load, which is given the temporary
        /// folder rather than the file path.
        /// </summary>
        private void OpenBin(string file, TempDirectory temp)
        {
            int progressSize = 6; // Hard coded 6 items to look nice
            int progressStep = 0;

            MoveProgressBar(progressSize, ref progressStep);

            string temBinPath = System.IO.Path.Combine(temp.Path, "Setup.bin");
            // SetupFile.Load receives only temp.Path, so this copy under the name Setup.bin is how
            // the chosen file reaches it. Any earlier copy is overwritten.
            File.Copy(file, temBinPath, true);

            Snapshot snapshot = new Snapshot
            {
                New = true,
                IsReplay = false,
                ReplayIndex = 0,
                ReplayId = 0,
                TimeStamp = DateTime.Now,
                HasScreen = false,
                Screen = File.ReadAllBytes(Path.Combine("Images", "default_screen.bmp"))
            };

            bool result = SetupFile.Load(snapshot, temp.Path);

            // Send events to bring progress bar and welcome window
            MoveProgressBar(progressSize, ref progressStep);

            // Progress shows step 0, then 1, and on success 2, out of 6. On failure the last event
            // shows step 1, and Execute closes the bar later.
            if (result)
            {
                components.DataStorage.AddSnapshot(snapshot, false);
                components.DataStorage.SaveChanges();

                // Send events to bring progress bar and welcome window
                MoveProgressBar(progressSize, ref progressStep);

                WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.One(snapshot));
            }
            else
            {
                controlCenter.MessageControl.ReportMessage(
                    "StorageControlSubsystem",
                    MessageID.InvalidSelmetraViewFile.ToString(),
                    true);
            }
        }

        /// <summary>
        /// Same flow as OpenBin, except that the file is copied as Screen.bmp, read by
        /// ScreenFile.Load, and HasScreen is set to true before loading.
        /// </summary>
        private void OpenBmp(string file, TempDirectory temp)
        {
            int progressSize = 6; // Hard coded 6 items to look nice
            int progressStep = 0;

            // Send events to bring progress bar and welcome window
            MoveProgressBar(progressSize, ref progressStep);

            string tempBMPPath = System.IO.Path.Combine(temp.Path, "Screen.bmp");
            // Copied under the fixed name Screen.bmp into this file's own temporary folder, which
            // is the only location passed to ScreenFile.Load.
            File.Copy(file, tempBMPPath, true);

            Snapshot snapshot = new Snapshot
            {
                New = true,
                IsReplay = false,
                ReplayIndex = 0,
                ReplayId = 0,
                TimeStamp = DateTime.Now,
                HasScreen = true,
                Screen = File.ReadAllBytes(Path.Combine("Images","default_screen.bmp"))
            };

            bool result = ScreenFile.Load(snapshot, null, temp.Path);

            // Send events to bring progress bar and welcome window
            MoveProgressBar(progressSize, ref progressStep);

            // As in OpenBin, the bar reaches at most step 2 of 6 here and is closed by Execute.
            if (result)
            {
                components.DataStorage.AddSnapshot(snapshot, false);
                components.DataStorage.SaveChanges();

                // Send events to bring progress bar and welcome window
                MoveProgressBar(progressSize, ref progressStep);

                WeakReferenceMessenger.Default.Send(SnapshotsCreatedMsg.One(snapshot));
            }
            else
            {
                controlCenter.MessageControl.ReportMessage(
                    "StorageControlSubsystem",
                    MessageID.InvalidSelmetraViewFile.ToString(),
                    true);
            }
        }

        /// <summary>
        /// Loads a meter or scope recording folder into one parent snapshot. When the recording has
        /// more channel A data files than the split limit, it instead raises ShowRangesListEvent
        /// and returns LR_NEEDSPLIT. Each stage (info file, overview file, data) runs in its own
        /// try. Any exception turns the result into LR_INVALID, and the later stages are skipped
        /// because they run only while the result is LR_OK.
        /// </summary>
        private LoadingResult LoadSnapshotFromRecordingFile(string file,
                                                            int numFiles,
                                                            out int progressStep,
                                                            out int progressSize,
                                                            out Snapshot parentSnapshot,
                                                            ref List<string> ranges,
                                                            ref int firstFileIdx,
                                                            ref int maxfiles,
                                                            ref int numIndexesPerFile,
                                                            string snapshotTitlePrefix)
        {
            log.Debug("SC_Control::LoadSnapshotFromRecordingFile - Starting LoadSnapshotFromRecordingFile with file" + file);
            LoadingResult result = LoadingResult.LR_OK;
            progressStep = 1;   // upper bounds for each progress like number of files to be read
            // The caller receives this size 5 and step 1 whenever loading stops before the data
            // stage.
            progressSize = 5;
            parentSnapshot = null;

            // choose all files
            if (numFiles <= 0)
            {
                // numFiles of 0 or less means the whole recording, so the selection outputs are
                // reset and firstFileIdx 0 reaches PrepareSnapshot. With a positive numFiles, the
                // caller's firstFileIdx is kept.
                ranges = null;
                numIndexesPerFile = -1;
                firstFileIdx = 0;
            }
            log.Debug("SC_Control::LoadSnapshotFromRecordingFile - Check if we need split files");
            maxfiles = 1; //No split by default if SplitRecordingFiles() goes wrong
            try
            {
                log.Debug("SC_Control::LoadSnapshotFromRecordingFile - maxfiles = numFiles > 0 ? -1 : PrismRecordingUtils.SplitRecordingFiles();");
                // A positive numFiles is a selection already made, so maxfiles -1 turns off the
                // split check; otherwise SplitRecordingFiles gives the limit.
                maxfiles = numFiles > 0 ? -1 : PrismRecordingUtils.SplitRecordingFiles();
                log.Debug("SC_Control::LoadSnapshotFromRecordingFile - maxfiles = numFiles > 0 ? -1 : PrismRecordingUtils.SplitRecordingFiles();-DONE");
            }
            catch (Exception ex)
            {
                // ex.InnerException can be null here, so the outer message is used in that case.
                log.Error(string.Format("SC_Control::LoadSnapshotFromRecordingFile - maxfiles read from registry failed. max file now is set to {0} exception message is {1}", maxfiles, ex.InnerException?.Message ?? ex.Message));
                maxfiles = 1; //No split by default if SplitRecordingFiles() goes wrong
            }

            //FOLDER
            string dataFolder = "";
            // Keeps everything up to and including the last separator, e.g.
            // "C:\rec\x\MeterRecord.fvr" gives "C:\rec\x\". A slash (paths under Mono) counts as a
            // separator too; the folder is rebuilt with backslashes.
            string[] dirs = file.Split('\\', '/');
            for (int i = 0; i < dirs.Length - 1; i++)
            {
                dataFolder += dirs[i] + '\\';
            }

            // The comparison ignores case. Names ending in meterrecord.fvr use the meter classes,
            // and every other name uses the scope classes.
            if (file.ToLower().EndsWith("meterrecord.fvr"))
            {
                log.Debug("SC_Control::LoadSnapshotFromRecordingFile -  starting load meter recording with file" + file);
                PrismMeterRecordingInfoFile recordingInfo = null;
                PrismMeterRecordingDataFile dataParser = null;
                PrismMeterRecordingOverviewFile meterOverviewFile = null;
                double factor = 1;

                //recording file 
                try
                {
                    recordingInfo = new PrismMeterRecordingInfoFile { DataFolder = dataFolder, RecordingName = snapshotTitlePrefix };
                    // A false Init sets LR_INVALID, but the statements below still run; only the
                    // split and prepare branches are gated on LR_OK.
                    if (!recordingInfo.Init())
                    {
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - No meter recording info file found in " + dataFolder);

                        result = LoadingResult.LR_INVALID;
                    }

                    //DETERMINE MAX NUM OF FILES
                    maxfiles = numFiles > 0 ? -1 : PrismRecordingUtils.SplitRecordingFiles();

                    log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - Check if we need split files - DONE. maxfiles = {0} data files is {1}", maxfiles, recordingInfo.DataFilesChannelA.Count));
                    // Splits when the limit is active and exceeded; for example, a limit of 4 with
                    // 10 data files. With a limit of 0, any non-empty recording splits.
                    if (result == LoadingResult.LR_OK &&
                        maxfiles > -1 &&
                        recordingInfo.DataFilesChannelA.Count > maxfiles)
                    {
                        result = LoadingResult.LR_NEEDSPLIT;
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - Check if we need split files - YES WE NEED");

                        // The list starts with the file path, then gets one "Start: <time>" entry
                        // per group of maxfiles files. For example, a limit of 4 with 10 files
                        // adds entries for files 0, 4 and 8. With a limit of 0, only the first
                        // file gets an entry.
                        ranges = new List<string> { file };
                        int iter = 0;
                        numIndexesPerFile = 0;
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - Prepare list of all files with timestamps");
                        // For meter recordings each file counts as one index; the scope branch
                        // uses SamplesACount0 instead.
                        numIndexesPerFile = 1;
                        //Add range of all the files as strings
                        foreach (var f in recordingInfo.DataFilesChannelA)
                        {
                            if (iter == 0)
                            {
                                var dataFilename = f;

                                log.Debug("SC_Control::LoadSnapshotFromRecordingFile - We are going add timestamp from file " + dataFilename + " to output: ");
                                // Parts 3 and 4 are month and day, and the first six characters of
                                // part 5 are hours, minutes and seconds; the year comes from the
                                // channel A begin time. For example, parts "03", "15" and "142530"
                                // give 15 March, 14:25:30. Missing or non-numeric parts throw, and
                                // the load becomes LR_INVALID.
                                string[] strSplit = dataFilename.Split('-');

                                log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - Get timestamp from parts. filename has {0}", strSplit.Length));
                                // Overwrites the channel A begin time on recordingInfo with the
                                // start of each group, not just a local value.
                                recordingInfo.ChannelAInfo.beginTime.time = new DateTime(recordingInfo.ChannelAInfo.beginTime.time.Year,
                                        int.Parse(strSplit[3]),
                                        int.Parse(strSplit[4]),
                                        int.Parse(strSplit[5].Substring(0, 2)),
                                        int.Parse(strSplit[5].Substring(2, 2)),
                                        int.Parse(strSplit[5].Substring(4, 2)));
                                DateTime dt = recordingInfo.ChannelAInfo.beginTime.time;

                                log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - Get timestamp from parts. DONE. :{0}", dt));
                                ranges.Add("Start: " + dt);

                            }

                            iter++;
                            if (iter == maxfiles)
                            {
                                iter = 0;
                            }
                        }

                        // Trigger event to show ranges list box
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - Trigger event : Start dialog EventID.ShowRangesListEventfor meter recording ");
                        // Hands ranges, maxfiles and numIndexesPerFile to the range-list dialog;
                        // no data is loaded on this call.
                        ParameterEventArgs eventArgsRangesList = new ParameterEventArgs(ranges, maxfiles, numIndexesPerFile);
                        controlCenter.EventControl.TriggerEvent(EventID.ShowRangesListEvent.ToString(),
                                                    "StorageControlSubsystem",
                                                    eventArgsRangesList);
                    }
                    else if (result == LoadingResult.LR_OK)
                    {
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - going prepare snapshot");
                        // Prepares the parent snapshot for the selected files; with numFiles of 0
                        // or less, firstFileIdx is 0 here.
                        recordingInfo.PrepareSnapshot(out parentSnapshot, firstFileIdx, numFiles);

                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - going prepare snapshot - DONE");
                        // factor is 1% of the samples to load, so LoadCounter / factor is a
                        // percentage. For example, 50,000 samples give a factor of 500, and 12,345
                        // loaded gives step 24.
                        factor = recordingInfo.GetNumSamplesToLoad() / 100.0;    // first reached number of samples to load.
                        progressSize = 100 + 3; // reached number of samples to load + 3
                        progressStep = 0;
                        // Send events to bring progress bar
                        ParameterEventArgs eventArgs = new ParameterEventArgs(new Progress(progressSize, progressStep++, true, false));
                        // Sends step 0, after which progressStep becomes 1 for the overview stage.
                        controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                                                "StorageControlSubsystem",
                                                                eventArgs);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("SC_Control::LoadSnapshotFromRecordingFile - cant read PrismMeterRecordingInfoFile Inner exception: " + ex.Message);

                    result = LoadingResult.LR_INVALID;
                }

                try
                {
                    if (result == LoadingResult.LR_OK)
                    {
                        meterOverviewFile = new PrismMeterRecordingOverviewFile() { DataFolder = dataFolder };
                        // The overview is loaded here and passed to StartFillSnapshot below; its
                        // completion is sent as step 1.
                        meterOverviewFile.LoadOverview();

                        ParameterEventArgs eventArgs = new ParameterEventArgs(new Progress(progressSize, progressStep++, true, false));
                        controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                                                "StorageControlSubsystem",
                                                                eventArgs);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("SC_Control::LoadSnapshotFromRecordingFile - cant read PrismMeterRecordingOverviewFile Inner exception: " + ex.Message);

                    result = LoadingResult.LR_INVALID;
                }

                try
                {
                    if (result == LoadingResult.LR_OK)
                    {
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - ***************DATA PARSING STARTS**************");

                        dataParser = new PrismMeterRecordingDataFile();

                        dataParser.LoadCounter = 0;
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - StartFillSnapshot in separate thread");
                        // The loop below polls IsLoading, so this call returns while loading goes
                        // on.
                        dataParser.StartFillSnapshot(recordingInfo, meterOverviewFile, parentSnapshot, 0);

                        // Polls without pausing until IsLoading turns false. An event is sent only
                        // when the percentage passes the last step, so the bar only moves forward
                        // and sends about 100 updates at most.
                        while (dataParser.IsLoading)
                        {
                            //update progress bar
                            int curr = (int)(dataParser.LoadCounter / factor);
                            if (curr > progressStep) //Update progress bar if need.
                            {
                                progressStep = curr;
                                ParameterEventArgs eventArgs = new ParameterEventArgs(new Progress(progressSize, progressStep, true, false));
                                controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                                                        "StorageControlSubsystem",
                                                                        eventArgs);
                            }
                        }
                        log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - FillSnapshot finished with result {0}", dataParser.LoadingResult));
                        // The parser's bool outcome decides the final result. parentSnapshot is
                        // returned even on LR_INVALID, but OpenFvr stores it only on LR_OK.
                        result = dataParser.LoadingResult ? LoadingResult.LR_OK : LoadingResult.LR_INVALID;

                    }
                }
                catch (Exception ex)
                {
                    log.Error("SC_Control::LoadSnapshotFromRecordingFile - cant read PrismMeterRecordingDataFile Inner exception: " + ex.Message);

                    result = LoadingResult.LR_INVALID;
                }
            }
            else //scope data is recording from scope not a meter
            {
                log.Debug("SC_Control::LoadSnapshotFromRecordingFile -  starting load scope recording with file" + file);
                PrismScopeRecordingInfoFile recordingInfo = null;

                double factor = 1;
                int samplesToLoad = 0;

                //recording file
                try
                {
                    // Same stages as the meter branch, except that the overview is loaded only for
                    // progress and is not passed to the data parser.
                    recordingInfo = new PrismScopeRecordingInfoFile { DataFolder = dataFolder, RecordingName = snapshotTitlePrefix };

                    log.Debug("SC_Control::LoadSnapshotFromRecordingFile - -recordingInfo.Init() . recordingInfo.DataFolder = " + recordingInfo.DataFolder);

                    if (!recordingInfo.Init())
                    {
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - -No scope recording info file found in " + dataFolder);

                        result = LoadingResult.LR_INVALID;
                    }
                    log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - -recordingInfo.Init() - result={0}", result));

                    //DETERMINE MAX NUM OF FILES
                    maxfiles = numFiles > 0 ? -1 : PrismRecordingUtils.SplitRecordingFiles();

                    if (result == LoadingResult.LR_OK &&
                        maxfiles > -1 &&
                        recordingInfo.DataFilesChannelA.Count > maxfiles)
                    {
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - Record needs be split");
                        result = LoadingResult.LR_NEEDSPLIT;

                        ranges = new List<string> { file };
                        int iter = 0;
                        numIndexesPerFile = 0;
                        // For scope recordings numIndexesPerFile is SamplesACount0 from the info
                        // file.
                        numIndexesPerFile = recordingInfo.SamplesACount0;
                        // Add range of all the files as strings
                        foreach (string file1 in recordingInfo.DataFilesChannelA)
                        {
                            if (iter == 0)
                            {
                                var fileName = file1;

                                log.Debug("SC_Control::LoadSnapshotFromRecordingFile - -We are going add timestamp from scope data file " + fileName + " to output. ");
                                string[] strList = fileName.Split('-');

                                log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - -Get timestamp from parts. filename has {0}", strList.Length));
                                // Scope data file names also carry the year. Part 2 is the year,
                                // parts 3 and 4 are month and day, and part 5 starts with hours,
                                // minutes and seconds. Unlike the meter branch, the info file's
                                // begin time is left unchanged.
                                DateTime dataFileTimestamp = new DateTime(int.Parse(strList[2]),
                                        int.Parse(strList[3]),
                                        int.Parse(strList[4]),
                                        int.Parse(strList[5].Substring(0, 2)),
                                        int.Parse(strList[5].Substring(2, 2)),
                                        int.Parse(strList[5].Substring(4, 2)));
                                log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - -Get timestamp from parts. DONE. :{0}", dataFileTimestamp));
                                ranges.Add("Start: " + dataFileTimestamp);

                                log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - -Adding info to split combo fop, file {0} with range info Start: {1}",
                                    fileName, dataFileTimestamp));
                            }

                            iter++;
                            if (iter == maxfiles)
                            {
                                iter = 0;
                            }
                        }

                        // Trigger event to show ranges list box
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - -Trigger event : Start dialog EventID.ShowRangesListEvent for scope recording ");
                        ParameterEventArgs eventArgsRangesList = new ParameterEventArgs(ranges, maxfiles, numIndexesPerFile);
                        controlCenter.EventControl.TriggerEvent(EventID.ShowRangesListEvent.ToString(),
                                                    "StorageControlSubsystem",
                                                    eventArgsRangesList);

                    }
                    else if (result == LoadingResult.LR_OK)
                    {
                        log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - -scope recordingInfo.PrepareSnapshot firstFileIdx={0} numFiles={1}", firstFileIdx, numFiles));
                        recordingInfo.PrepareSnapshot(out parentSnapshot, firstFileIdx, numFiles);
                        samplesToLoad = recordingInfo.GetNumSamplesToLoad();
                        log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - -scope recordingInfo.PrepareSnapshot samplesToLoad={0}", samplesToLoad));
                        // Same percentage scheme as for meters; for example, 2,000,000 samples
                        // give a factor of 20,000.
                        factor = samplesToLoad / 100.0;
                        progressSize = 100 + 3; // reached number of samples to load + 3
                        progressStep = 0;
                        // Send events to bring progress bar
                        ParameterEventArgs eventArgs = new ParameterEventArgs(new Progress(progressSize, progressStep++, true, false));
                        controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                                                "StorageControlSubsystem",
                                                                eventArgs);
                    }
                }
                catch (Exception ex)
                {
                    log.Error("SC_Control::LoadSnapshotFromRecordingFile - -cant read PrismScopeRecordingInfoFile Inner exception: " + ex.Message);

                    result = LoadingResult.LR_INVALID;
                }

                try
                {
                    if (result == LoadingResult.LR_OK)
                    {
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - - scope recordingOverview.LoadOverview() start");
                        PrismScopeRecordingOverviewFile recordingOverview = new PrismScopeRecordingOverviewFile { DataFolder = dataFolder };
                        recordingOverview.LoadOverview();
                        ParameterEventArgs eventArgs = new ParameterEventArgs(new Progress(progressSize, progressStep++, true, false));
                        controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                                                "StorageControlSubsystem",
                                                                eventArgs);
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - - scope recordingOverview.LoadOverview() end");

                    }
                }
                catch (Exception ex)
                {
                    log.Error("SC_Control::LoadSnapshotFromRecordingFile - cant read PrismScopeRecordingOverviewFile Inner exception: " + ex.Message);

                    result = LoadingResult.LR_INVALID;
                }

                //Read Actual Data
                try
                {
                    if (result == LoadingResult.LR_OK)
                    {
                        PrismScopeRecordingDataFile dataParser = new PrismScopeRecordingDataFile();

                        dataParser.LoadCounter = 0;
                        log.Debug("SC_Control::LoadSnapshotFromRecordingFile - - scope dataParser.StartFillSnapshot multi threaded read data  start");
                        // Same call as in the meter branch, without the overview file.
                        dataParser.StartFillSnapshot(recordingInfo,
                                                     parentSnapshot,
                                                     0);

                        while (dataParser.IsLoading)
                        {
                            //update progress bar
                            int curr = (int)(dataParser.LoadCounter / factor);
                            if (curr > progressStep) //Update progress bar if need.
                            {
                                progressStep = curr;
                                ParameterEventArgs eventArgs = new ParameterEventArgs(new Progress(progressSize, progressStep, true, false));
                                controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(),
                                                                        "StorageControlSubsystem",
                                                                        eventArgs);
                            }
                        }


                        // As for meters, the parser's bool outcome alone decides between LR_OK and
                        // LR_INVALID.
                        result = dataParser.LoadingResult ? LoadingResult.LR_OK : LoadingResult.LR_INVALID;
                        log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - dataParser.StartFillSnapshot finished. Result = {0}", result));

                    }
                }
                catch (Exception ex)
                {
                    log.Error("SC_Control::LoadSnapshotFromRecordingFile - cant read PrismScopeRecordingDataFile Inner exception: " + ex.Message);

                    result = LoadingResult.LR_INVALID;
                }
            }

            log.Debug(string.Format("SC_Control::LoadSnapshotFromRecordingFile - Exiting LoadSnapshotFromRecordingFile with file{0} and result {1}", file, result));
            return result;
        }

        /// <summary>
        /// Sends the caller's current step and then increments it through ref; for example, step 0
        /// is shown and the caller's variable becomes 1. The step is never checked against the
        /// size.
        /// </summary>
        private void MoveProgressBar(int progressSize, ref int progressStep)
        {
            ParameterEventArgs eventArgs = new ParameterEventArgs(new Progress(progressSize, progressStep++, true, false));
            controlCenter.EventControl.TriggerEvent(EventID.ProgressEvent.ToString(), "StorageControlSubsystem", eventArgs);
        }
    }
}
