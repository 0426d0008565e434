/*
 * Keeps one shared instance of each main view model in static fields and creates each one lazily
 * on the first read of its *Static property; instance properties expose the same objects again. It
 * also holds app-wide state: the connected port and device, the UI_Control object that most
 * helpers call into, and version values set when the dialog view model is built. Beside that are
 * helpers for file dialogs, clipboard copies, database maintenance, a recording list fetched over
 * FTP, and switching between views.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Selmetra.BuildingBlocks;
using Selmetra.FTP;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Common;
using static Selmetra.TORRAFEN.Common.DownloadReplaySnapshotFilter;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;
using Selmetra.TORRAFEN.Tracking;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using SciChart.Charting.Model.DataSeries;
using Size = System.Drawing.Size;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class ViewModelLocator
    {
        private static readonly ILogger log = Log.ForContext<ViewModelLocator>();
        /// <summary>
        /// Cached view models. Each Create method fills its field only while it is null, and
        /// ClearMain is the only member that sets one back to null, so every other read returns the
        /// same instance.
        /// </summary>
        private static AnalyzeViewModel analyzeVM;
        private static ConfigurationViewModel configurationVM;
        private static UI_Control userInterfaceControl;
        private static DataLogViewModel dataLogVM;
        private static DetailsViewModel detailsVM;
        private static DialogViewModel dialogVM;
        private static HomePageViewModel homePageVM;
        private static MainViewModel mainVM;
        private static MenuViewModel menuVM;
        private static RemoteControlViewModel remoteControlVM;
        /// <summary>
        /// Filled only by CreateDialog, which reads the current version from the executable and
        /// sets the web values to that version, an empty link and false; no other member changes
        /// them.
        /// </summary>
        private static String currentVersion;
        private static String webVersion;
        private static String webLink;
        private static Boolean IsWebVersionNewer;


        private static BuildingBlocks.Ports.IPort connectedPort;

        public static BuildingBlocks.Ports.IPort ConnectedPort
        {
            get { return connectedPort; }
            set { connectedPort = value; }
        }

        /// <summary>
        /// DownloadRecordingList returns null whenever no device is set here.
        /// </summary>
        private static DeviceManagement.Interfaces.ISelmetraDevice connectedDevice;

        public static DeviceManagement.Interfaces.ISelmetraDevice ConnectedDevice
        {
            get { return connectedDevice; }
            set { connectedDevice = value; }
        }

        static ViewModelLocator()
        {
            ConnectedDevice = null;
        }

        /// <summary>
        /// Until CreateDialog has run, WebLink reads null and IsOnWebNewVersion reads false.
        /// </summary>
        public static string WebLink
        {
            get { return webLink; }
        }

        public static bool IsOnWebNewVersion
        {
            get { return IsWebVersionNewer; }
        }

        public static DefaultPluginSystem PluginSystem { get; set; }

        /// <summary>
        /// Must be set before TranslationControl, DataStorage or any helper below that calls into
        /// it; those members dereference it directly and throw NullReferenceException while it is
        /// null.
        /// </summary>
        public static UI_Control UserInterfaceControl
        {
            get { return userInterfaceControl; }
            set { userInterfaceControl = value; }
        }

        public static BuildingBlocks.Translating.ITranslationControl TranslationControl
        {
            get { return userInterfaceControl.ControlCenter.TranslationControl; }
        }

        public static IDataStorage DataStorage => userInterfaceControl.DataStorage;

        public static bool DatabaseAvailable { get; set; }
        public static bool SilentConnect { get; set; }

        /// <summary>
        /// The first read creates the view model through CreateHomePage, and later reads return the
        /// cached one; the other *Static getters below follow the same pattern.
        /// </summary>
        public static HomePageViewModel HomePageStatic
        {
            get
            {
                if (homePageVM == null)
                {
                    CreateHomePage();
                }
                return homePageVM;
            }
        }

        public static AnalyzeViewModel AnalyzeStatic
        {
            get
            {
                if (analyzeVM == null)
                {
                    CreateAnalyze();
                }
                return analyzeVM;
            }
        }

        public static ConfigurationViewModel ConfigurationStatic
        {
            get
            {
                if (configurationVM == null)
                {
                    CreateConfiguration();
                }
                return configurationVM;
            }
        }

        public static DetailsViewModel DetailsStatic
        {
            get
            {
                if (detailsVM == null)
                {
                    CreateDetails();
                }
                return detailsVM;
            }
        }

        public static DialogViewModel DialogStatic
        {
            get
            {
                if (dialogVM == null)
                {
                    CreateDialog();
                }
                return dialogVM;
            }
        }

        public static MainViewModel MainStatic
        {
            get
            {
                if (mainVM == null)
                {
                    CreateMain();
                }
                return mainVM;
            }
        }

        public static MenuViewModel MenuStatic
        {
            get
            {
                if (menuVM == null)
                {
                    CreateMenu();
                }
                return menuVM;
            }
        }

        public static RemoteControlViewModel RemoteControlStatic
        {
            get
            {
                if (remoteControlVM == null)
                {
                    CreateRemoteControl();
                }
                return remoteControlVM;
            }
        }

        public static DataLogViewModel DataLogStatic
        {
            get
            {
                if (dataLogVM == null)
                {
                    CreateDataLog();
                }
                return dataLogVM;
            }
        }

        /// <summary>
        /// Instance properties only forward to the static getters, so every ViewModelLocator
        /// instance exposes the same shared view models.
        /// </summary>
        public AnalyzeViewModel Analyze
        {
            get { return AnalyzeStatic; }
        }

        public ConfigurationViewModel Configuration
        {
            get { return ConfigurationStatic; }
        }

        public DataLogViewModel DataLog
        {
            get { return DataLogStatic; }
        }

        public DetailsViewModel Details
        {
            get { return DetailsStatic; }
        }

        public DialogViewModel Dialog
        {
            get { return DialogStatic; }
        }

        public HomePageViewModel HomePage
        {
            get { return HomePageStatic; }
        }

        public MainViewModel Main
        {
            get { return MainStatic; }
        }

        public MenuViewModel Menu
        {
            get { return MenuStatic; }
        }

        public RemoteControlViewModel RemoteControl
        {
            get { return RemoteControlStatic; }
        }

        /// <summary>
        /// Calls Cleanup on the main view model and drops it, so the next MainStatic read builds a
        /// new one. It needs mainVM to exist, because it is dereferenced without a null check.
        /// </summary>
        public static void ClearMain()
        {
            mainVM.Cleanup();
            mainVM = null;
        }

        /// <summary>
        /// Each Create method does nothing when its view model already exists, so calling it twice
        /// is harmless.
        /// </summary>
        public static void CreateAnalyze()
        {
            if (analyzeVM == null)
            {
                analyzeVM = new AnalyzeViewModel();
            }
        }

        /// <summary>
        /// Resolved from the default SimpleIoc container on every access rather than cached; a
        /// tracking consumer must be registered before open or save tracking runs.
        /// </summary>
        static ITrackingEventConsumer Tracker => SimpleIoc.Default.GetInstance<ITrackingEventConsumer>();

        public static void CreateConfiguration()
        {
            if (configurationVM == null)
            {
                configurationVM = new ConfigurationViewModel();
            }
        }

        public static void CreateDataLog()
        {
            if (dataLogVM == null)
            {
                dataLogVM = new DataLogViewModel();
            }
        }

        public static void CreateDetails()
        {
            if (detailsVM == null)
            {
                detailsVM = new DetailsViewModel();
            }
        }


        /// <summary>
        /// Only on first creation is the dialog view model also registered as the IFactory and are
        /// the version fields filled.
        /// </summary>
        public static void CreateDialog()
        {
            if (dialogVM == null)
            {
                dialogVM = new DialogViewModel();

                // The factory lambda returns this same instance each time IFactory is resolved.
                SimpleIoc.Default.Register<IFactory>(() => dialogVM);
                // The version comes from the application executable in the base directory. If
                // reading it throws, the exception leaves with dialogVM already set, so later
                // calls skip this block.
                currentVersion = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selmetra.TORRAFEN.Application.exe")).FileVersion;
                // No remote check is made here: the web version equals the current one, the link
                // is empty and the newer flag stays false.
                webVersion = currentVersion;
                webLink = "";
                IsWebVersionNewer = false;
            }
        }


        public static void CreateHomePage()
        {
            if (homePageVM == null)
            {
                homePageVM = new HomePageViewModel();
            }
        }

        public static void CreateMain()
        {
            if (mainVM == null)
            {
                mainVM = new MainViewModel();
            }
        }

        public static void CreateMenu()
        {
            if (menuVM == null)
            {
                menuVM = new MenuViewModel();
            }
        }

        public static void CreateRemoteControl()
        {
            if (remoteControlVM == null)
            {
                remoteControlVM = new RemoteControlViewModel();
            }
        }

        /// <summary>
        /// Only the main view model is cleaned up; the other cached view models stay alive.
        /// </summary>
        public static void Cleanup()
        {
            ClearMain();
        }

        /// <summary>
        /// Reading MenuStatic creates the menu view model if needed, so enabling or disabling
        /// buttons works even before anything else has created it.
        /// </summary>
        public static void EnableButtons()
        {
            MenuStatic.MenuEnabled = true;
        }

        public static void DisableButtons()
        {
            MenuStatic.MenuEnabled = false;
        }

        /// <summary>
        /// Copies a snapshot's screen image to the clipboard, with its comment text drawn under the
        /// image when there is one. Any exception is logged and swallowed, so the only sign of
        /// failure is the missing success message.
        /// </summary>
        public static void CopyScreenToClipBoard(SnapshotModel selectedSnapshotModel)
        {
            try
            {
                var image = selectedSnapshotModel.Screen;
                var imgSize = image.Size;
                string comment = SubsystemControl.Defines.ExtraInfoTypeHelper.ExtractComment(selectedSnapshotModel.Snapshot.Comments);
                var combinedWidth = imgSize.Width;
                var combinedHeight = imgSize.Height;
                var commentSpace = Rectangle.Empty;
                Font fontF = new Font("Arial", 12, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
                SolidBrush brushX = new SolidBrush(System.Drawing.Color.Black);
                // Without a comment, commentSpace stays empty, the canvas keeps the image size and
                // no text is drawn.
                if (!string.IsNullOrEmpty(comment))
                {
                    // This bitmap only supplies a Graphics object for measuring the wrapped
                    // comment; nothing is drawn on it.
                    using (Graphics g = Graphics.FromImage(new System.Drawing.Bitmap(imgSize.Width, imgSize.Height)))
                    {
                        int charactersCount = 0, linesCount = 0;
                        Size maxSize = imgSize;
                        const int horPadding = 10;
                        // The comment wraps within the image width minus 10 pixels of horizontal
                        // padding.
                        maxSize.Width -= horPadding;
                        // linesCount receives the number of lines the text needs when wrapped to
                        // maxSize, and that sets how much height the comment adds.
                        g.MeasureString(comment, fontF, maxSize, StringFormat.GenericTypographic, out charactersCount, out linesCount);
                        int topPadding = 5;
                        // Canvas height is image height + 5 + lines × font height + 10. For
                        // example, a 600-pixel image, 3 lines and a font height of 14 put the text
                        // top at 605 and give a total of 605 + 42 + 10 = 657.
                        combinedHeight += topPadding;
                        int commentY = combinedHeight;
                        int bottomPadding = 10;
                        combinedHeight += linesCount * fontF.Height;
                        combinedHeight += bottomPadding;
                        // The text box starts 5 pixels from the left, the same value as the top
                        // padding, at the measured text top.
                        commentSpace = new Rectangle(new System.Drawing.Point(topPadding, commentY), new Size(maxSize.Width, combinedHeight));
                    }
                }


                // The canvas is as wide as the image and as tall as the image plus any comment
                // area.
                using (System.Drawing.Bitmap canvas = new System.Drawing.Bitmap(combinedWidth, combinedHeight))
                {
                    using (Graphics g = Graphics.FromImage(canvas))
                    {
                        Rectangle originalImageSpace = new Rectangle(0, 0, imgSize.Width, imgSize.Height);
                        // Source and destination rectangles are the same, so the image is copied
                        // at full size to the top-left corner.
                        g.DrawImage(image, originalImageSpace, originalImageSpace, GraphicsUnit.Pixel);
                        if (!commentSpace.IsEmpty)
                        {
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            g.DrawString(comment, fontF, brushX, commentSpace);
                        }
                    }
                    // GetHbitmap returns a GDI handle that the caller must free; the finally block
                    // releases it whether or not the clipboard step succeeds.
                    IntPtr hBitmap = canvas.GetHbitmap();
                    try
                    {
                        // The handle is turned into a WPF BitmapSource for Clipboard.SetImage
                        // before the finally block releases it, and success is reported only when
                        // this does not throw.
                        System.Windows.Clipboard.SetImage(Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()));
                        UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.IMAGECLIPBOARD.ToString(), true);
                    }
                    catch (Exception exbmc)
                    {
                        log.Error("CopyScreenToClipBoard convert bitmap to bitmap source exception message = " + exbmc.Message);
                    }
                    finally
                    {
                        Utils.ImageUtils.DeleteObject(hBitmap);
                    }
                }
                brushX.Dispose();

            }
            catch (Exception ex)
            {
                log.Error("CopyScreenToClipBoard exception. ex.Message = " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the screen image without a comment: it encodes the image as BMP into a memory
        /// stream and loads that into a WPF BitmapImage. Unlike CopyScreenToClipBoard it catches
        /// nothing, so failures reach the caller.
        /// </summary>
        public static void CopyScreen(SnapshotModel selectedSnapshotModel)
        {
            var img = new BitmapImage();
            img.BeginInit();
            MemoryStream ms = new MemoryStream();
            selectedSnapshotModel.Screen.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            // Save leaves the stream at its end, so the stream is rewound for the image to decode
            // from the first byte.
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            img.StreamSource = ms;
            img.EndInit();
            System.Windows.Clipboard.SetImage(img);
            UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.IMAGECLIPBOARD.ToString(), true);
        }

        /// <summary>
        /// Returns null only when the dialog result is not OK and no file name is set; otherwise it
        /// returns the first selected path.
        /// </summary>
        public static string OpenLogoFromFile()
        {
            OpenFileDialog openLogoFileDialog = new OpenFileDialog()
            {
                Filter = "All Picture files (*.jpg;*.bmp;*.png)|*.jpg;*.bmp;*.png",
                FilterIndex = 1,
                Multiselect = false
            };
            if (!(openLogoFileDialog.ShowDialog() == DialogResult.OK || openLogoFileDialog.FileNames.Length > 0))
            {
                return null;
            }
            return openLogoFileDialog.FileNames[0];
        }

        /// <summary>
        /// Lets the user pick one or more files, awaits tracking for each file in turn with the
        /// total count, then hands the list to UserInterfaceControl.
        /// </summary>
        public static async void OpenFromFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Each entry is a description|pattern pair joined with '|'; FilterIndex is 1-based, so
            // 1 selects the first, all-files entry.
            openFileDialog.Filter =
                string.Join("|",
                    "All files|*.torrafen;*.FVR;*.FVS;*.csv;*.FVF",
                    "TORRAFEN files|*.torrafen",
                    "FV Recording files|*.FVR",
                    "MDA Report files|*.FVS",
                    "CSV files|*.csv",
                    "FV1 files|*.FVF");

            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = true;

            var res = openFileDialog.ShowDialog();

            List<string> filesToOpen = null;

            if (res == DialogResult.OK)
            {
                filesToOpen = openFileDialog.FileNames.ToList();

                foreach (var file in filesToOpen)
                {
                    await TrackOpenFromFile(file, filesToOpen.Count);
                }
            }

            // Called even when the dialog was cancelled, in which case filesToOpen is null.
            UserInterfaceControl.OpenFromFile(filesToOpen);
        }

        /// <summary>
        /// Reports extension, size and selection count for one file. Any failure, such as a file
        /// that no longer exists or a tracker error, is logged and swallowed so that opening still
        /// proceeds.
        /// </summary>
        private static async Task TrackOpenFromFile(string file, int multi)
        {
            try
            {
                var filesize = new FileInfo(file).Length;
                var extension = Path.GetExtension(file);

                await Tracker.OnOpenFile(extension, filesize, multi);
            }
            catch(Exception ex)
            {
                log.Error(ex, nameof(TrackOpenFromFile));
            }
        }

        /// <summary>
        /// Linear search that returns the position of the first exact match or -1. The loop stops
        /// at the first hit, so ["a", "b", "a"] with "a" gives 0.
        /// </summary>
        private static int GetSIndex(List<string> list, string str)
        {
            int retVal = -1;

            for (int i = 0; retVal == -1 && i < list.Count; i++)
            {
                if (str == list[i])
                {
                    retVal = i;
                }
            }

            return retVal;
        }

        public static List<string> DownloadRecordingList()
        {
            if (ConnectedDevice == null)
            {
                return null;
            }

            string processedFileName;
            processedFileName = ConnectedDevice.GetDownloadInterface();


            if (processedFileName != null && processedFileName.Contains("ftp://"))
            {
                // Field 0 is the host, field 1 the path passed to RetrieveFiles, field 2 the
                // filter, and fields 3 and 4 the username and password.
                string[] ftpParts = processedFileName.Split(';');
                if (ftpParts.Length == 5)
                {
                    SimpleFTPClient ftpClient = new SimpleFTPClient()
                    {
                        Host = ftpParts[0],
                        Filter = ftpParts[2],
                        Username = ftpParts[3],
                        Password = ftpParts[4],

                    };

                    // A null result from the FTP client is returned as is, without the index step.
                    List<string> downloadedFiles = ftpClient.RetrieveFiles(ftpParts[1], true);

                    if (downloadedFiles != null)
                    {
                        // indexFilesNames and indexFilesInfo run in parallel, position for
                        // position, as a cache of index files already loaded; indexTypes collects
                        // the derived entries.
                        List<string> indexFilesNames = new List<string>();
                        List<string> indexFilesInfo = new List<string>();
                        List<string> indexTypes = new List<string>();

                        // upgrade downloaded file list with the real recorings
                        // from directory .../wave* folders. There are index
                        // file names in wave* folders. When index files are
                        // found, they are downloaded and appendended to the 
                        // downloaded file list

                        foreach (string element in downloadedFiles)
                        {
                            // Example: "/rec/3/data.bin" splits to ["", "rec", "3", "data.bin"].
                            // The loop below joins the parts from position 1 up to but not
                            // including the last two, giving "/rec", so the index file becomes
                            // "/rec/index.txt".
                            string[] SplittedFileName = element.Split('/');

                            // construct path string back
                            string actualPath = "";

                            // get parent folder from file path
                            try
                            {
                                for (int i = 1; i < SplittedFileName.Length - 2; i++)
                                {
                                    actualPath = actualPath + "/" + SplittedFileName[i];
                                }
                            }
                            catch (Exception ex2)
                            {
                                UserInterfaceControl.HandleError("Unable to create parent folder , an exception was caught", ex2);
                            }

                            // get index file of parent folder
                            string indexName;
                            indexName = actualPath + "/index.txt";

                            int sIndex;
                            // check for existance of index file
                            sIndex = GetSIndex(indexFilesNames, indexName);

                            // Each index file is downloaded only once; later files from the same
                            // folder reuse the cached text through sIndex.
                            if (sIndex == -1)
                            {
                                // download index lines
                                try
                                {
                                    // If this download throws, the error is reported, nothing is
                                    // cached and sIndex stays -1. For a numbered entry the lookup
                                    // in the next block then fails and is reported there, and the
                                    // file gets no derived entry.
                                    string indexContent = ftpClient.LoadTextFile(indexName);
                                    // add file name and index file info to list
                                    indexFilesNames.Add(indexName);
                                    indexFilesInfo.Add(indexContent);

                                    // position on inserted line
                                    sIndex = indexFilesInfo.Count - 1;
                                }
                                catch (Exception ex2)
                                {
                                    UserInterfaceControl.HandleError("Unable to download index file " + indexName + " , an exception was caught", ex2);
                                }
                            }

                            // split string to get matching line from index file
                            string[] listLines = null;
                            try
                            {
                                // A second segment of "actual" needs no index file and yields
                                // "rec/actual" for "/rec/actual/...".
                                string toInsert = "actual";

                                // actuals has index unequal actual
                                if (SplittedFileName[2] != toInsert)
                                {
                                    int actualIndex = int.Parse(SplittedFileName[2]) - 1;
                                    listLines = indexFilesInfo[sIndex].Split('\n');

                                    // correct the recordings index from 1-n to 0-o
                                    if (listLines[actualIndex] == "")
                                    {
                                        toInsert = SplittedFileName[1] + "/" + SplittedFileName[2];
                                    }
                                    else
                                    {
                                        toInsert = SplittedFileName[1] + "/" + listLines[actualIndex];
                                    }
                                }
                                else
                                {
                                    toInsert = SplittedFileName[1] + "/" + toInsert;
                                }

                                // Only files that get through this block add an entry, so
                                // indexTypes can hold fewer entries than downloadedFiles.
                                indexTypes.Add(toInsert);
                            }
                            catch (Exception ex2)
                            {
                                // The message differs by whether the index text had already been
                                // split into lines when the failure happened.
                                if (listLines == null)
                                {
                                    UserInterfaceControl.HandleError("Unable to read line " + SplittedFileName[2] + " from indexFiles on index " + sIndex.ToString() + "indexLines is NULL!!!, an exception was caught", ex2);
                                }
                                else
                                {
                                    UserInterfaceControl.HandleError("Unable to read line " + SplittedFileName[2] + " from indexFiles on index " + sIndex.ToString() + " num of lines is:" + listLines.Length.ToString() + ", an exception was caught", ex2);
                                }
                            }
                        }

                        // Derived entries go after all retrieved names, in the order of the files
                        // they came from.
                        foreach (var index in indexTypes)
                        {
                            downloadedFiles.Add(index);
                        }

                        // The full interface string is placed at position 0, ahead of every file
                        // name.
                        downloadedFiles.Insert(0, processedFileName);
                    }

                    return downloadedFiles;
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the snapshot of each selected model, in selection order, to UserInterfaceControl;
        /// models are not checked for null snapshots here.
        /// </summary>
        public static void SaveToDatabase(List<SnapshotModel> selectedSnapshotModels)
        {
            List<SlimSnapshot> slimSnapshotList = new List<SlimSnapshot>();

            foreach (SnapshotModel model in selectedSnapshotModels)
            {
                slimSnapshotList.Add(model.Snapshot);
            }

            UserInterfaceControl.SaveToDatabase(slimSnapshotList);
        }

        /// <summary>
        /// Order is fixed: TORRAFEN is filter 1, images filter 2, CSV filter 3. SaveToFile treats
        /// FilterIndex 3 as CSV.
        /// </summary>
        private static string GetSaveToFileDialogueFilter(bool waveforms)
        {
            // The formats array always has three entries, so the image filter is always added. The
            // CSV filter becomes the third entry only when waveforms is true; otherwise there are
            // just two filters.
            var formats = new System.Drawing.Imaging.ImageFormat[]
            {
                System.Drawing.Imaging.ImageFormat.Png,
                System.Drawing.Imaging.ImageFormat.Bmp,
                System.Drawing.Imaging.ImageFormat.Jpeg,
            };

            List<String> filters = new List<string>()
            {
                "TORRAFEN files (*.torrafen)|*.torrafen",
            };

            if (formats.Any())
            {
                // The image filter lists one pattern per format, joined with ';', under a single
                // description.
                filters.Add(
                    "Image files|" + string.Join(";",
                        formats.Select(
                            b => "*" + b.GetFileNameExtension()
                        )
                    )
                );
            }

            if (waveforms)
            {
                filters.Add("CSV files (*.csv)|*.csv");
            }

            // The filters are joined with '|' into the description|pattern sequence that
            // FileDialog.Filter expects.
            return String.Join("|", filters);
        }

        /// <summary>
        /// Shows a save dialog for the selected snapshots. With one selection it saves a single
        /// file under the chosen name; with any other count it saves every selection under the
        /// chosen name plus a position suffix. Both branches read element 0, so the list must not
        /// be empty.
        /// </summary>
        public static void SaveToFile(List<SnapshotModel> selectedSnapshotModels)
        {
            if (selectedSnapshotModels.Count != 1)
            {
                // The first snapshot supplies the default name; if it is null the method returns
                // without re-enabling Save.
                SlimSnapshot selectedSnapshot = selectedSnapshotModels[0].Snapshot;

                if (selectedSnapshot == null)
                {
                    return;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();

                // The default name is the title with "/internal/" and "/external/" removed and
                // each invalid file-name character replaced by '-', so "/internal/rec:1" becomes
                // "rec-1".
                if (selectedSnapshot.Title != null)
                {
                    saveFileDialog.FileName = selectedSnapshot.Title;
                    saveFileDialog.FileName = saveFileDialog.FileName.Replace("/internal/", String.Empty);
                    saveFileDialog.FileName = saveFileDialog.FileName.Replace("/external/", String.Empty);
                    saveFileDialog.FileName = string.Join("-", saveFileDialog.FileName.Split(Path.GetInvalidFileNameChars()));
                }
                else if (selectedSnapshot.TimeStamp.HasValue)
                {
                    string year = ((DateTime)selectedSnapshot.TimeStamp).Year.ToString("0000");
                    string month = ((DateTime)selectedSnapshot.TimeStamp).Month.ToString("00");
                    string day = ((DateTime)selectedSnapshot.TimeStamp).Day.ToString("00");
                    string hour = ((DateTime)selectedSnapshot.TimeStamp).Hour.ToString("00");
                    string minute = ((DateTime)selectedSnapshot.TimeStamp).Minute.ToString("00");
                    string second = ((DateTime)selectedSnapshot.TimeStamp).Second.ToString("00");

                    saveFileDialog.FileName = year + "-" + month + "-" + day + "_" + hour + "-" + minute + "-" + second + ".TORRAFEN";
                }

                // A selection with waveforms sets listHasWaveforms and one without sets
                // listHasScreenshots, so both can be true; null snapshots count toward neither.
                var listHasWaveforms = false;
                var listHasScreenshots = false;
                foreach (var snapshotModel in selectedSnapshotModels)
                {
                    var snapshot = snapshotModel.Snapshot;
                    if (snapshot != null)
                    {
                        if (snapshot.HasWaveforms)
                            listHasWaveforms = true;
                        else
                            listHasScreenshots = true;
                    }
                }
                saveFileDialog.Filter = GetSaveToFileDialogueFilter(listHasWaveforms);
                saveFileDialog.FilterIndex = 1;

                var result = saveFileDialog.ShowDialog();

                List<SlimSnapshot> snapshotList = new List<SlimSnapshot>();
                List<string> filenameList = new List<string>();

                // CSV is chosen only when the dialog was not cancelled, the list has waveforms and
                // the user picked the third filter, which exists only in that case.
                var saveWaveformsCsv = result != DialogResult.Cancel
                    && listHasWaveforms
                    && saveFileDialog.FilterIndex == 3;

                if (result != DialogResult.Cancel)
                {
                    // Each snapshot gets the chosen name plus "-<index>" before the extension:
                    // "rec.torrafen" becomes "rec-0.torrafen", "rec-1.torrafen" and so on. With no '.' in the
                    // name, nothing is saved.
                    int index = saveFileDialog.FileNames[0].LastIndexOf('.');
                    string extension = string.Empty;
                    if (index != -1)
                    {
                        string preExtension = saveFileDialog.FileNames[0].Substring(0, index);
                        extension = saveFileDialog.FileNames[0].Substring(index);

                        // Every model gets a file name, including ones with a null snapshot; the
                        // suffix is the model's position in the selection.
                        for (int fileIndex = 0; fileIndex < selectedSnapshotModels.Count; fileIndex++)
                        {
                            selectedSnapshot = selectedSnapshotModels[fileIndex].Snapshot;
                            string name = preExtension + "-" + fileIndex + extension;
                            snapshotList.Add(selectedSnapshot);
                            filenameList.Add(name);
                        }
                    }

                    if (snapshotList.Count > 0)
                    {
                        // A mixed selection saved as CSV shows a warning first, and saving still
                        // goes ahead.
                        if (saveWaveformsCsv && listHasScreenshots)
                        {
                            DialogStatic.ShowDialogView(DialogID.SnapshotSaveWarning, "SAVECSVALERT", true);
                        }

                        Tracker.OnSaveFile(extension, snapshotList.Count);

                        UserInterfaceControl.SaveToFiles(snapshotList, filenameList);
                    }
                }

                // Save is re-enabled on every path of this branch after the dialog, including
                // cancel and a name without '.'.
                MenuStatic.SaveEnabled = true;
            }
            else
            {
                // Single selection: this snapshot's Title is read without a null check, so the
                // snapshot must be non-null here.
                SlimSnapshot selectedSnapshot = selectedSnapshotModels[0].Snapshot;
                SaveFileDialog saveFileDialog = new SaveFileDialog();

                if (selectedSnapshot.Title != null)
                {
                    saveFileDialog.FileName = selectedSnapshot.Title;
                    saveFileDialog.FileName = saveFileDialog.FileName.Replace("/internal/", String.Empty);
                    saveFileDialog.FileName = saveFileDialog.FileName.Replace("/external/", String.Empty);
                    saveFileDialog.FileName = string.Join("-", saveFileDialog.FileName.Split(Path.GetInvalidFileNameChars()));
                }
                else if (selectedSnapshot.TimeStamp.HasValue)
                {
                    string year = ((DateTime)selectedSnapshot.TimeStamp).Year.ToString("0000");
                    string month = ((DateTime)selectedSnapshot.TimeStamp).Month.ToString("00");
                    string day = ((DateTime)selectedSnapshot.TimeStamp).Day.ToString("00");
                    string hour = ((DateTime)selectedSnapshot.TimeStamp).Hour.ToString("00");
                    string minute = ((DateTime)selectedSnapshot.TimeStamp).Minute.ToString("00");
                    string second = ((DateTime)selectedSnapshot.TimeStamp).Second.ToString("00");
                    saveFileDialog.FileName = year + "-" + month + "-" + day + "_" + hour + "-" + minute + "-" + second + ".torrafen";
                }

                SlimSnapshot snapshot = selectedSnapshotModels[0].Snapshot;

                // The CSV filter appears only when this snapshot has waveforms; the file name is
                // passed on as chosen, whichever filter was picked.
                bool hasWaveforms = snapshot != null && snapshot.HasWaveforms;
                saveFileDialog.Filter = GetSaveToFileDialogueFilter(hasWaveforms);
                saveFileDialog.FilterIndex = 1;

                if (saveFileDialog.ShowDialog() != DialogResult.Cancel)
                {
                    // More than one returned name is reported as not supported, and nothing is
                    // saved.
                    if (saveFileDialog.FileNames.Length > 1)
                    {
                        UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.MULTIPLEFILESNOTSUPPORTED.ToString(), true);
                    }
                    else
                    {
                        string fileName = saveFileDialog.FileNames[0];
                        
                        Tracker.OnSaveFile(Path.GetExtension(fileName), 1);

                        UserInterfaceControl.SaveToFile(selectedSnapshot, fileName);
                        // A started save returns here before SaveEnabled is set; in this branch
                        // only cancel and the multi-name case re-enable Save.
                        return;
                    }
                }
                MenuStatic.SaveEnabled = true;
            }
        }

        /// <summary>
        /// The menu stays disabled from here until StopDatabaseMaintanance enables it again; the
        /// dialog is told first, then the vacuum is started.
        /// </summary>
        public static void StartDatabaseMaintanance()
        {
            MenuStatic.MenuEnabled = false;
            DialogStatic.StartDatabaseVaccuum();
            UserInterfaceControl.StartDatabaseVacuum();
        }

        /// <summary>
        /// Reverses StartDatabaseMaintanance: the dialog's vacuum state ends first, then the menu
        /// is enabled again.
        /// </summary>
        public static void StopDatabaseMaintanance()
        {
            DialogStatic.StopDatabaseVaccuum();
            MenuStatic.MenuEnabled = true;
        }

        /// <summary>
        /// Reading each *Static property creates any of these six view models not yet built, so the
        /// first call constructs all of them.
        /// </summary>
        public static void HideAllViews()
        {
            HomePageStatic.Show(Visibility.Hidden);
            AnalyzeStatic.AnalyzeVisibility = Visibility.Hidden;
            DetailsStatic.DetailsVisibility = Visibility.Hidden;
            ConfigurationStatic.ConfigurationVisibility = Visibility.Hidden;
            RemoteControlStatic.RemoteControlVisibility = Visibility.Hidden;
            DataLogStatic.DataLogVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Every Show method hides all views first, so only the view it shows stays visible.
        /// </summary>
        public static void ShowHomePage()
        {
            HideAllViews();
            HomePageStatic.Show(Visibility.Visible);
        }

        public static void ShowAnalyzeWaveform()
        {
            HideAllViews();
            AnalyzeStatic.AnalyzeVisibility = Visibility.Visible;
            // The analyze view receives the home page's selection as it is at this moment.
            AnalyzeStatic.ShowSnapshots(HomePageStatic.SelectedSnapshotModels);
        }

        public static void ShowAnalyzeOverview()
        {
            HideAllViews();
            DetailsStatic.DetailsVisibility = Visibility.Visible;
            DetailsStatic.ShowSnapshots(HomePageStatic.SelectedSnapshotModels);
        }

        public static void ShowConfiguration()
        {
            HideAllViews();
            ConfigurationStatic.ConfigurationVisibility = Visibility.Visible;
        }

        public static void ShowRemoteControl()
        {
            HideAllViews();
            // The remote control and data log views are shown through their own methods rather
            // than through a visibility property set here.
            RemoteControlStatic.ShowRemoteControlView();
        }

        public static void ShowLogReadingsView()
        {
            HideAllViews();
            DataLogStatic.ShowLogReadingsView();
        }

        public static void ShowLogWaveformsView()
        {
            HideAllViews();
            DataLogStatic.ShowLogWaveformsView();
        }

        /// <summary>
        /// Delegates to the dialog view model and creates it on first use.
        /// </summary>
        public static void ShowDialog(DialogID dialogId)
        {
            DialogStatic.ShowDialogView(dialogId);
        }
    }
}
