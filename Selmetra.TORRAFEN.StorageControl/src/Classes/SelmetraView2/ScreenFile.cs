/*
 * Moves screen images between a snapshot directory and `Snapshot` objects, and builds snapshots
 * from standalone PNG files or PNG bytes. `Load` lists the screen files with `ScreenFileName`. It
 * gives the file without a replay index to the main snapshot and matches the others to replays by
 * `ReplayIndex`, putting in a default bitmap when a file is absent or rejected. `Save` writes the
 * raw bytes back under names from `ScreenFileName`. The PNG builders take their timestamp from a
 * "Creation Time" text entry through `DetectTimeStamp`, and `SaveToFile` re-encodes images to a
 * chosen format.
 */
namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using DatabaseControl;
    using Selmetra.TORRAFEN.Logger;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using Selmetra.TORRAFEN.StorageControl.Classes.PNG;

    public class ScreenFile
    {
        private static readonly ILogger log = Selmetra.TORRAFEN.Logger.Log.ForContext<ScreenFile>();

        /// <summary>
        /// Rejects both null and zero-length input with `ArgumentNullException`. The bytes are
        /// stored unchanged and `HasScreen` is always true, because nothing here decodes the image.
        /// The result of `DetectTimeStamp` is ignored, so a missing or unparsable creation time
        /// leaves `TimeStamp` at the current time.
        /// </summary>
        public static Snapshot CreatePngSnapshotFromMemory(byte[] screen)
        {
            if (screen == null || screen.Length == 0) { throw new ArgumentNullException(); }

            var reader = FileHelper.CreatePngReader(new MemoryStream(screen));
            DetectTimeStamp(reader, out var timestamp);

            var pngSnapshot = new Snapshot
            {
                New = true,
                IsReplay = false,
                ReplayIndex = 0,
                ReplayId = 0,
                HasScreen = true,
                Screen = screen,
                TimeStamp = timestamp
            };

            return pngSnapshot;
        }

        /// <summary>
        /// Returns false, with `snapshot` null, only when the file does not exist. Otherwise it
        /// returns true. A zero-length file gives a snapshot with `HasScreen` false. Undecodable
        /// image data makes `Image.FromStream` throw out of this method.
        /// </summary>
        public static bool CreatePngSnapshot(out Snapshot snapshot, string pngFile)
        {
            snapshot = null;

            if (!File.Exists(pngFile)) { return false; }

            Image img = null;
            var screenBytes = File.ReadAllBytes(pngFile);
            if (screenBytes.Length != 0)
            {
                using (var memoryStream = new MemoryStream(screenBytes))
                {
                    // The decoded image serves only as a check that the bytes are an image; the
                    // stored screen is the original file bytes.
                    img = Image.FromStream(memoryStream);
                }
            }

            if (!DetectTimeStamp(FileHelper.CreatePngReader(pngFile), out var timestamp))
            {
                // When there is no parsable "Creation Time" entry, the file system creation time
                // is used instead of the current time.
                timestamp = File.GetCreationTime(pngFile);
            }

            snapshot = new Snapshot
            {
                New = true,
                IsReplay = false,
                ReplayIndex = 0,
                ReplayId = 0,
                TimeStamp = timestamp
            };

            if (img != null)
            {
                snapshot.HasScreen = true;
                snapshot.Screen = screenBytes;
            }
            else
            {
                snapshot.HasScreen = false;
            }

            return true;
        }

        private static byte[] GetDefaultScreen()
        {
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "default_screen.bmp"));
        }

        /// <summary>
        /// Expects day-month-year before a single comma and hour:minute:second after it; any fields
        /// after the seconds are ignored. Returns false when the entry is missing, the layout does
        /// not match, or a number is out of range. In every case `timestamp` still holds a value.
        /// </summary>
        private static bool DetectTimeStamp(PngReader pngReader, out DateTime timestamp)
        {
            pngReader.SetCrcCheckDisabled();
            // Set before any check, so every false return still leaves the current time in
            // `timestamp`.
            timestamp = DateTime.Now;
            var s = pngReader.GetMetadata().GetTxtForKey("Creation Time");
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            try
            {
                // If there is not exactly one comma, the layout check fails and the method falls
                // through to return false.
                var items = s.Split(new Char[] { ',' });
                if (items.Length == 2)
                {
                    var dmy = items[0].Split(new char[] { '-' });
                    if (dmy.Length == 3)
                    {
                        var hms = items[1].Split(new char[] { ':' });
                        if (hms.Length >= 3)
                        {
                            int d = Convert.ToInt32(dmy[0]);
                            int m = Convert.ToInt32(dmy[1]);
                            int y = Convert.ToInt32(dmy[2]);
                            int h = Convert.ToInt32(hms[0]);
                            int mi = Convert.ToInt32(hms[1]);
                            int sec = Convert.ToInt32(hms[2]);
                            timestamp = new DateTime(y, m, d, h, mi, sec);
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Accepts only five exact width×height pairs, and orientation matters: 480x640 passes, but
        /// 640x480 is logged as invalid and rejected. Null or empty input returns false without
        /// logging. Data that cannot be decoded is logged as an error and returns false.
        /// </summary>
        private static bool IsImageSizeAccepted(byte[] bytes)
        {
            try
            {
                if (bytes != null && bytes.Length != 0)
                {
                    using (var memoryStream = new MemoryStream(bytes))
                    {
                        using (var it = Image.FromStream(memoryStream))
                        {

                            var res =
                                it.Width == 320 && it.Height == 240 ||
                                it.Width == 480 && it.Height == 601 ||
                                it.Width == 480 && it.Height == 640 ||
                                it.Width == 1124 && it.Height == 769 ||
                                it.Width == 1280 && it.Height == 800;

                            if (!res)
                            {
                                log.Warning(string.Format("invalid screen size {0}x{1}", it.Width, it.Height));
                            }

                            return res;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "image validation failed");
            }

            return false;
        }

        /// <summary>
        /// When the file exists, `bytes` is always filled, even if the size check then fails. The
        /// caller sees false in that case but does not use the bytes. A null path or a missing file
        /// gives null bytes and false.
        /// </summary>
        private static bool TryLoadImage(string path, bool validateSize, out byte[] bytes)
        {
            if (path != null && File.Exists(path))
            {
                bytes = File.ReadAllBytes(path);
                return !validateSize || ScreenFile.IsImageSizeAccepted(bytes);
            }

            bytes = null;
            return false;
        }

        /// <summary>
        /// Only the main screen is checked against the accepted sizes, and only when the
        /// `IsAllowedAnyImageSize` setting is off. Replay screens are never size-checked. The
        /// return value reflects only the main screen. A replay with no matching file keeps
        /// whatever `HasScreen` and `Screen` it already had.
        /// </summary>
        public static bool Load(Snapshot snapshot, 
                                Snapshot[] replays, 
                                string directory
        )
        {
            var screens = ScreenFileName.FindScreenFiles(directory).ToArray();

            // `SingleOrDefault` throws if more than one screen file lacks a replay index.
            var mainScreen = screens.SingleOrDefault(a => a.ReplayIndex == null);
            if (mainScreen != null && TryLoadImage(mainScreen.Path, !AppSettings.AppSettings.AppRegistryEntries.IsAllowedAnyImageSize, out var mainscreenBytes))
            {
                snapshot.HasScreen = true;
                snapshot.Screen = mainscreenBytes;
            }
            else
            {
                snapshot.HasScreen = false;
                // Loading the default image is a file read from the program's folder; a missing
                // file throws here.
                snapshot.Screen = ScreenFile.GetDefaultScreen();
            }

            if (replays != null)
            {
                foreach (var file in screens.Where(a => a.ReplayIndex != null))
                {
                    // If several replays share a `ReplayIndex`, only the first one gets the image.
                    var replay = replays.FirstOrDefault(a => a.ReplayIndex == file.ReplayIndex);

                    if (replay != null)
                    {
                        if (TryLoadImage(file.Path, false, out var screenshotData))
                        {
                            replay.HasScreen = true;
                            replay.Screen = screenshotData;
                        }
                        else
                        {
                            replay.HasScreen = false;
                            replay.Screen = ScreenFile.GetDefaultScreen();
                        }
                    }
                    else
                    {
                        ScreenFile.log.Error($"snapshot for replay index {file.ReplayIndex} not found in entity model");
                    }
                }
            }

            // `HasScreen` is assigned on both branches above, so `.Value` always has a value here.
            return snapshot.HasScreen.Value;
        }

        /// <summary>
        /// Decodes the bytes and encodes them again in `format`. A failure is logged and rethrown,
        /// so the caller stops before writing any remaining images.
        /// </summary>
        private static void SaveImageToFile(string filePath, ImageFormat format, byte[] data)
        {
            try
            {
                using (var memoryStream = new MemoryStream(data))
                {
                    var img1 = Image.FromStream(memoryStream);
                    img1.Save(filePath, format);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, $"Failed to write image to {filePath} in {format} format");
                throw;
            }
        }

        /// <summary>
        /// The main image goes to `filename`, and each replay goes to the base name plus "-" plus
        /// its index. For example, "shot.png" with replay index 3 becomes "shot-3.png". A null
        /// index formats as empty, giving "shot-.png". Snapshots whose `HasScreen` is null or false
        /// are skipped.
        /// </summary>
        public static void SaveToFile(string filename,
                                  ImageFormat format,
                                  SlimSnapshot parentSnapshot,
                                  SlimSnapshot[] nestedSnapshots
        )
        {
            var ext = Path.GetExtension(filename);
            // For a name with no extension, `ext` is empty and `nameonly` is the whole name.
            var nameonly = filename.Remove(filename.Length - ext.Length, ext.Length);

            if (parentSnapshot.HasScreen is bool)
            {
                if (parentSnapshot.HasScreen == true)
                {
                    SaveImageToFile(filename, format, parentSnapshot.Screen);
                }
            }

            if (nestedSnapshots != null)
            {
                foreach (var nestedSnapshot in nestedSnapshots)
                {
                    if (nestedSnapshot.HasScreen is bool)
                    {
                        if (nestedSnapshot.HasScreen == true)
                        {
                            string fileName = string.Format("{0}-{1}{2}", nameonly, nestedSnapshot.ReplayIndex, ext);
                            SaveImageToFile(fileName, format, nestedSnapshot.Screen);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the stored bytes without re-encoding, overwriting existing files. Replays with a
        /// null `ReplayIndex` are skipped silently, so their screens are not saved.
        /// </summary>
        public static void Save(SlimSnapshot snapshot, SlimSnapshot[] replays, string directory)
        {
            if (snapshot.HasScreen is bool)
            {
                if (snapshot.HasScreen == true)
                {
                    File.WriteAllBytes(Path.Combine(directory, ScreenFileName.GetScreenFileName(null)), snapshot.Screen);
                }
            }

            if (replays != null)
            {
                foreach (var replay in replays)
                {
                    if (replay.HasScreen == true)
                    {
                        if (replay.ReplayIndex is long ridx)
                        {
                            var name = ScreenFileName.GetScreenFileName(ridx);
                            File.WriteAllBytes(Path.Combine(directory, name), replay.Screen);
                        }
                    }
                }
            }
        }
    }
}
