/*
 * Moves screen images between byte arrays, files and the shared temp folder, and wraps them in
 * Snapshot records. The two CreatePNGSnapshot methods build a new, non-replay snapshot whose time
 * stamp comes from the PNG "Creation Time" text when that text parses. Save writes the parent
 * screen as Screen.bmp and each nested screen as Screen{ReplayIndex}.bmp in the temp folder. Open
 * reads those same names back into the given snapshots and deletes the files, and ZipFile.Save
 * packs them from there. SaveToFile writes the same images next to a chosen file name instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.StorageControl.Classes.PNG;
using System.Drawing.Text;
using System.Globalization;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DatabaseControl;

namespace Selmetra.TORRAFEN.StorageControl.Classes
{
    public class ScreenFile
    {
        static ILogger log = Logger.GetLogger(LoggerId.Storage);

        /// <summary>
        /// The time stamp defaults to the current time and is replaced by the PNG "Creation Time"
        /// text when it parses; a parse error keeps the default. result is never set to false, so
        /// the method returns true or throws, for example when Image.FromStream rejects bytes that
        /// are not an image.
        /// </summary>
        public static bool CreatePNGSnapshotFromMemory(out Snapshot snapshot, byte[] screen)
        {
            bool result = true;
            snapshot = null;
            DateTime time = DateTime.Now;

            Image image = null;
            if (screen.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(screen))
                {
                    image = Image.FromStream(ms);
                }
            }

            // A new stream over the same bytes is needed because the first one was disposed after
            // the image was loaded.
            PngReader pngReader = FileHelper.CreatePngReader(new MemoryStream(screen));
            pngReader.SetCrcCheckDisabled();
            string timestamp = pngReader.GetMetadata().GetTxtForKey("Creation Time");
            if ((timestamp != null) && (timestamp != ""))
            {
                // Commas become spaces before the text is parsed with the current culture's date
                // rules.
                timestamp = timestamp.Replace(',', ' ');
                try
                {
                    DateTime parsedTimeStamp = DateTime.Parse(timestamp, CultureInfo.CurrentCulture);
                    // A parsed year above 2100 is moved back a century, so 2124 becomes 2024.
                    if (parsedTimeStamp.Year > 2100)
                    {
                        parsedTimeStamp = parsedTimeStamp.AddYears(-100);
                    }
                    time = parsedTimeStamp;
                }
                catch (Exception)
                {

                }
            }

            snapshot = new Snapshot();
            snapshot.New = true;
            snapshot.IsReplay = false;
            snapshot.ReplayIndex = 0;
            snapshot.ReplayId = 0;
            snapshot.TimeStamp = time;
            // The image serves only as a check that the bytes decode. An empty array leaves it
            // null, and the snapshot is then marked as having no screen.
            if (image != null)
            {
                snapshot.HasScreen = true;
                snapshot.Screen = screen;
            }
            else
            {
                snapshot.HasScreen = false;
            }
            return (result);
        }

        /// <summary>
        /// Creates a snapshot from a PNG file.
        /// </summary>
        /// <param name="snapshot">Out snapshot value</param>
        /// <param name="pngFile">Fullpath PNG File</param>
        public static bool CreatePNGSnapshot(out Snapshot snapshot, string pngFile)
        {
            bool result = true;
            snapshot = null;

            // This is the only false result; every other path returns true or throws.
            if (!File.Exists(pngFile))
            {
                return false;
            }
            // The file's creation time is the fallback here. Unlike the in-memory variant, no
            // century correction is applied to the parsed text.
            DateTime time = File.GetCreationTime(pngFile);

            Image image = null;
            byte[] buffer = File.ReadAllBytes(pngFile);
            if (buffer.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    image = Image.FromStream(ms);
                }
            }

            PngReader pngReader = FileHelper.CreatePngReader(pngFile);
            pngReader.SetCrcCheckDisabled();
            string timestamp = pngReader.GetMetadata().GetTxtForKey("Creation Time");
            if (!string.IsNullOrEmpty(timestamp))
            {
                timestamp = timestamp.Replace(',', ' ');
                try
                {
                    time = DateTime.Parse(timestamp, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {

                }
            }

            snapshot = new Snapshot();
            snapshot.New = true;
            snapshot.IsReplay = false;
            snapshot.ReplayIndex = 0;
            snapshot.ReplayId = 0;
            snapshot.TimeStamp = time;
            if (image != null)
            {
                snapshot.HasScreen = true;
                snapshot.Screen = buffer;
            }
            else
            {
                snapshot.HasScreen = false;
            }
            return (result);
        }

        /// <summary>
        /// Reads from the file directory the screen files and returns them in an parentSnapshot and an array of nestedSnapshots.
        /// Note: This call will delete the Screen(x).bmp that being openend.
        /// </summary>
        /// <param name="parentSnapshot">parentSnapshot containing the main bmp image</param>
        /// <param name="nestedSnapshots">contains all the other nested screens</param>
        public static bool Open(Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            // Reads the files that Save left in the temp folder. Screen.bmp is deleted whatever it
            // held, so a second call finds no file and returns false.
            bool result = true;

            string screenFile = LocationID.CommonFolderTemp + "Screen.bmp";
            if (!File.Exists(screenFile))
            {
                return false;
            }
            byte[] buffer = File.ReadAllBytes(screenFile);
            if (buffer.Length > 0)
            {
                MemoryStream ms = new MemoryStream(buffer);
                Image image = Image.FromStream(ms);
                // Only 320x240, 480x601 and 480x640 images are accepted. Any other size replaces
                // the screen with the bundled default image, logs a warning and makes the method
                // return false. An empty file also gets the default image but leaves the result
                // true.
                if ((image.Width == 320 && image.Height == 240) ||
                    (image.Width == 480 && image.Height == 601) ||
                    (image.Width == 480 && image.Height == 640))
                {
                    parentSnapshot.HasScreen = true;
                    parentSnapshot.Screen = buffer;
                }
                else
                {
                    parentSnapshot.HasScreen = false;
                    parentSnapshot.Screen = File.ReadAllBytes(".\\Images\\default_screen.bmp");
                    log.Warning("Invalid screen");
                    result = false;
                }

            }
            else
            {
                parentSnapshot.HasScreen = false;
                parentSnapshot.Screen = File.ReadAllBytes(".\\Images\\default_screen.bmp");
            }
            // destroy after use
            File.Delete(screenFile);

            if (nestedSnapshots != null)
            {
                int count = nestedSnapshots.Length;
                // Steps ReplayIndex from the first nested snapshot's value to the last one's while
                // counter walks the array, so the indexes must be ascending and consecutive:
                // indexes 3, 4 and 5 read Screen3.bmp to Screen5.bmp into elements 0 to 2. A
                // non-null array must be non-empty, and every file in the range must exist,
                // because ReadAllBytes throws for a missing file.
                for (int counter = 0, index = (int)nestedSnapshots[0].ReplayIndex; index <= nestedSnapshots[count - 1].ReplayIndex; counter++, index++)
                {
                    string screenFileNested = string.Format("Screen{0}.bmp", index);
                    screenFile = LocationID.CommonFolderTemp + screenFileNested;
                    buffer = File.ReadAllBytes(screenFile);
                    if (buffer.Length > 0)
                    {
                        nestedSnapshots[counter].HasScreen = true;
                        nestedSnapshots[counter].Screen = buffer;
                    }
                    else
                    {
                        nestedSnapshots[counter].HasScreen = false;
                        nestedSnapshots[counter].Screen = File.ReadAllBytes(".\\Images\\default_screen.bmp");
                    }
                    File.Delete(screenFile);
                }
            }

            return result;
        }

        /// <summary>
        /// Saves to a directory filename.bmp and filename-x.bmp.
        /// </summary>
        /// <param name="filename">Fullpath filename to save to </param>
        /// <param name="parentSnapshot">parentSnapshot containing the main bmp image</param>
        /// <param name="nestedSnapshots">nestedSnapshots containing the other nested screens</param>
        public static void SaveToFile(string filename, Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            // Cuts off the last four characters, expected to be ".bmp", to build the nested names:
            // "shot.bmp" with ReplayIndex 3 gives "shot-3.bmp".
            string concstr = filename.Remove(filename.Length - 4);
            FileStream fs = File.Create(filename);
            // When HasScreen is false, the file is still created, but empty.
            if (parentSnapshot.HasScreen.Value)
            {
                fs.Write(parentSnapshot.Screen, 0, parentSnapshot.Screen.Length);
            }
            fs.Close();
            fs.Dispose();
            if (nestedSnapshots != null)
            {
                foreach (Snapshot ns in nestedSnapshots)
                {
                    fs = File.Create(string.Format("{0}-{1}.bmp", concstr, ns.ReplayIndex));
                    if (ns.HasScreen.Value)
                    {
                        fs.Write(ns.Screen, 0, ns.Screen.Length);
                    }
                    fs.Close();
                    fs.Dispose();
                }

            }
        }

        /// <summary>
        /// Saves temporarly to the common temp folder screen files as Screen.bmp and Screen(x).bmp.
        /// </summary>
        /// <param name="parentSnapshot">parentSnapshot containing the main bmp image</param>
        /// <param name="nestedSnapshots">nestedSnapshots containing the other nested screens</param>
        public static void Save(Snapshot parentSnapshot, Snapshot[] nestedSnapshots)
        {
            // Overwrites any earlier Screen.bmp. These are the names that Open and ZipFile.Save
            // look for.
            FileStream fs = File.Create(LocationID.CommonFolderTemp + "Screen.bmp");
            if (parentSnapshot.HasScreen.Value)
            {
                fs.Write(parentSnapshot.Screen, 0, parentSnapshot.Screen.Length);
            }
            fs.Close();
            fs.Dispose();
            if (nestedSnapshots != null)
            {
                foreach (Snapshot ns in nestedSnapshots)
                {
                    fs = File.Create(LocationID.CommonFolderTemp + string.Format("Screen{0}.bmp", ns.ReplayIndex));
                    if (ns.HasScreen.Value)
                    {
                        fs.Write(ns.Screen, 0, ns.Screen.Length);
                    }
                    fs.Close();
                    fs.Dispose();
                }

            }
        }
    }
}
