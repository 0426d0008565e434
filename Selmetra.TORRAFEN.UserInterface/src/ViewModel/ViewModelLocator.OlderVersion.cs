/*
 * Keeps one shared instance of each application view model in a static field. Each instance is
 * built on the first read of its ...Static property and is also exposed through instance
 * properties, so bindings on any locator instance reach the same objects. Around that registry sit
 * window-level actions that combine several view models with the UI_Control stored in
 * UserInterfaceControl, which has to be assigned before any member that uses it runs. These
 * actions switch views by hiding all of them and then showing one, copy snapshots to the
 * clipboard, open and save files, list recordings from a connected device over FTP, and run
 * database maintenance. Creating the dialog view model also compares the running executable's file
 * version with a build number read from a remote XML file.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Defines;
using Selmetra.TORRAFEN.BuildingBlocks.FileHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.UserInterface.Defines;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;
using Selmetra.TORRAFEN.UserInterface;
using Selmetra.TORRAFEN.UserInterface.Utils;
using Selmetra.FTP;
using C1.WPF.Theming;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;
#pragma warning disable 1591

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// 
    /// See http://www.mvvmlight.net
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Receives the error text from the two catch blocks in CopyScreenToClipBoard. Other
        /// failures in this class go through UserInterfaceControl.HandleError or the message
        /// control instead.
        /// </summary>
        private static readonly ILogger Log = Logger.GetLogger(LogClasses.UserInterface);

        /// <summary>
        /// Frees the GDI handles made by Bitmap.GetHbitmap during clipboard copies. These handles
        /// are outside garbage collection, so each one must be released here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Backing fields for the lazily built view models. Each stays null until its Create method
        /// or its ...Static getter runs. Only mainVM is ever set back to null, by ClearMain.
        /// </summary>
        private static FrequencySpectrumViewModel fftVM;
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
        /// Device that serves the recording and report lists. While it is null, both download
        /// methods return null without calling it.
        /// </summary>
        public static ISelmetraDevice ConnectedDevice { get; set; } = null;

        /// <summary>
        /// Filled in by CreateDialog the first time the dialog view model is built. Until then
        /// WebLink is null and IsOnWebNewVersion is false.
        /// </summary>
        private static string currentVersion;
        private static string webVersion;
        private static string webLink;
        /// <summary>
        /// The version comparison only ever sets this to true. The fallback paths in CreateDialog
        /// set it to false.
        /// </summary>
        private static bool IsWebVersionNewer;
        public static string WebLink { get { return webLink; } }
        public static bool IsOnWebNewVersion { get { return IsWebVersionNewer; } }

        static ViewModelLocator()
        {
         
        }

        public static DefaultPluginSystem PluginSystem { get; set; }

        /// <summary>
        /// TranslationControl, DataStorage and the file, save, database and message calls below all
        /// dereference this, so it has to be set before any of them is used.
        /// </summary>
        public static UI_Control UserInterfaceControl
        {
            get { return userInterfaceControl; }
            set
            {
                userInterfaceControl = value;
            }
        }

        /// <summary>
        /// Read through on every access, so it follows whatever control center the current
        /// UserInterfaceControl exposes.
        /// </summary>
        public static BuildingBlocks.Translating.ITranslationControl TranslationControl
        {
            get { return UserInterfaceControl.ControlCenter.TranslationControl; }
        }

        public static IDataStorage DataStorage
        {
            get { return UserInterfaceControl.DataStorage; }
        }

        public static bool DatabaseAvailable { get; set; }

        public static bool SilentConnect { get; set; }

        /// <summary>
        /// The first read calls CreateHomePage, and later reads return the same instance. The other
        /// ...Static properties below follow the same pattern with their own Create method.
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

        public static FrequencySpectrumViewModel FFTStatic
        {
            get
            {
                if (fftVM == null)
                {
                    CreateFFT();
                }

                return fftVM;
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

        /// <summary>
        /// The first read also runs the web version lookup inside CreateDialog, so that work
        /// happens on whichever call first touches the dialog.
        /// </summary>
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
        /// Instance wrappers for data binding. Every locator instance forwards to the shared static
        /// view models, so all instances see the same objects.
        /// </summary>
        public AnalyzeViewModel Analyze
        {
            get
            {
                return AnalyzeStatic;
            }
        }

        public FrequencySpectrumViewModel AnalyzeFFT
        {
            get
            {
                return FFTStatic;
            }
        }

        public ConfigurationViewModel Configuration
        {
            get
            {
                return ConfigurationStatic;
            }
        }

        public DataLogViewModel DataLog
        {
            get
            {
                return DataLogStatic;
            }
        }

        public DetailsViewModel Details
        {
            get
            {
                return DetailsStatic;
            }
        }

        public DialogViewModel Dialog
        {
            get
            {
                return DialogStatic;
            }
        }

        public HomePageViewModel HomePage
        {
            get
            {
                return HomePageStatic;
            }
        }

        public MainViewModel Main
        {
            get
            {
                return MainStatic;
            }
        }

        public MenuViewModel Menu
        {
            get
            {
                return MenuStatic;
            }
        }

        public RemoteControlViewModel RemoteControl
        {
            get
            {
                return RemoteControlStatic;
            }
        }

        /// <summary>
        /// Requires the main view model to exist before this call. Afterwards the field is null, so
        /// the next MainStatic read builds a new MainViewModel.
        /// </summary>
        public static void ClearMain()
        {
            mainVM.Cleanup();
            mainVM = null;
        }

        /// <summary>
        /// Calling a Create method again leaves the existing instance in place. These methods can
        /// therefore be called early to build a view model ahead of its first use.
        /// </summary>
        public static void CreateAnalyze()
        {
            if (analyzeVM == null)
            {
                analyzeVM = new AnalyzeViewModel();
            }
        }

        public static void CreateFFT()
        {
            if (fftVM == null)
            {
                fftVM = new FrequencySpectrumViewModel();
            }
        }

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
        /// Besides building the dialog view model, this compares the installed file version with a
        /// remote build number. All of it happens only once, because the whole body sits inside the
        /// dialogVM null check.
        /// </summary>
        public static void CreateDialog()
        {
            if (dialogVM == null)
            {
                dialogVM = new DialogViewModel();

                // The version comes from the application executable in the base directory. This
                // lookup is outside the try below, so an exception here reaches the caller.
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selmetra.TORRAFEN.Application.exe"));

                currentVersion = fvi.FileVersion;
                // Without internet access the web version is set to the current one and no update
                // is reported, the same result as every failure path below.
                if (UserInterfaceControl.InternetAvailable)
                {
                    try
                    {
                        // Any failure while loading or reading the remote file, including
                        // int.Parse on a non-numeric build part, lands in the catch below. That
                        // catch resets the state to "no newer version".
                        XmlFile web_file = new XmlFile("https://updates.example/software/update_pointer.xml");
                        System.Xml.XmlNode parent = null;
                        webVersion = "";

                        // Only children of this node are read. A "build" child supplies the remote
                        // version text, and a "website_url" child supplies the link, which is also
                        // passed to the dialog view model.
                        if (web_file.TryToFindNode(out parent, "flukeview2"))
                        {
                            foreach (System.Xml.XmlNode child in parent.ChildNodes)
                            {
                                web_file.ReadValue(child.Name);

                                if (child.Name == "build")
                                {
                                    webVersion = child.InnerText;
                                }
                                else if (child.Name == "website_url")
                                {
                                    webLink = child.InnerText;
                                    // dialogVM was assigned above, so DialogStatic returns that
                                    // same instance here rather than starting creation again.
                                    DialogStatic.WebLink = webLink;
                                }
                            }

                            // If either value ended up empty, the comparison is skipped, the link
                            // is cleared and no update is reported.
                            if (webVersion == "" || webLink == "")
                            {
                                webVersion = currentVersion;
                                webLink = "";

                                IsWebVersionNewer = false;
                            }
                            else
                            {

                                string[] pts = webVersion.Split(new char[] { '.' });

                                int mj = 0;
                                int mn = 0;
                                int bl = 0;
                                int rs = 0;
                                if (pts.Length > 3)
                                    rs = int.Parse(pts[3]);
                                if (pts.Length > 2)
                                    bl = int.Parse(pts[2]);
                                if (pts.Length > 1)
                                    mn = int.Parse(pts[1]);
                                if (pts.Length > 0)
                                    mj = int.Parse(pts[0]);

                                if (fvi.FileMajorPart < mj)
                                {
                                    IsWebVersionNewer = true;
                                }
                                else if (fvi.FileMajorPart == mj)
                                {
                                    if (fvi.FileMinorPart < mn)
                                    {
                                        IsWebVersionNewer = true;
                                    }
                                    else if (fvi.FileMinorPart == mn)
                                    {
                                        if (fvi.FileBuildPart < bl)
                                        {
                                            IsWebVersionNewer = true;
                                        }
                                        else if (fvi.FileBuildPart == bl)
                                        {
                                            if (fvi.FilePrivatePart < rs)
                                            {
                                                IsWebVersionNewer = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            webVersion = currentVersion;
                            webLink = "";

                            IsWebVersionNewer = false;
                        }
                    }
                    catch
                    {
                        webVersion = currentVersion;
                        webLink = "";

                        IsWebVersionNewer = false;
                    }
                }
                else
                {
                    webVersion = currentVersion;
                    webLink = "";

                    IsWebVersionNewer = false;
                }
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
        /// Only the main view model is cleaned up and dropped. The other cached view models stay
        /// alive.
        /// </summary>
        public static void Cleanup()
        {
            ClearMain();
        }

        /// <summary>
        /// Reading MenuStatic creates the menu view model if needed, so both button methods can be
        /// called before it exists.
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
        /// Draws the snapshot screen into a new bitmap, with the comment taken from the snapshot
        /// wrapped underneath when there is one, and puts it on the clipboard as a WPF
        /// BitmapSource. Success is reported through the message control. Any exception is only
        /// logged.
        /// </summary>
        public static void CopyScreenToClipBoard(SnapshotModel selectedSnapshotModel)
        {
            try
            {
                Image screen = selectedSnapshotModel.Screen;
                Size imageSize = screen.Size;

                string snapshotComment = ExtraInfoTypeHelper.ExtractComment(selectedSnapshotModel.Snapshot.Comments);

                int width = imageSize.Width;
                int height = imageSize.Height;
                Rectangle rect = Rectangle.Empty;

                // The same 12-pixel font is used to measure and to draw, which keeps the reserved
                // space in step with the drawn text. Its Height sets the spacing for each line.
                Font f = new Font("Arial", 12, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
                SolidBrush sb = new SolidBrush(System.Drawing.Color.Black);
                if (!string.IsNullOrEmpty(snapshotComment))
                {
                    // A bitmap the size of the screen exists here only to supply a Graphics object
                    // for measuring.
                    using (Graphics measureGraphics = Graphics.FromImage(new Bitmap(imageSize.Width, imageSize.Height)))
                    {
                        Size measureSize = imageSize;
                        measureSize.Width -= 10;    // padding is 5 on each side
                        // The first out value receives the number of characters that fit. The
                        // second receives the number of lines, and that line count drives the
                        // extra height.
                        measureGraphics.MeasureString(snapshotComment, f, new SizeF(measureSize), StringFormat.GenericTypographic, out int linesfilled, out int lines);

                        // Example: a 640x480 screen whose comment needs 3 lines gives space = 485,
                        // then height = 485 + 3 * f.Height + 10. The text box starts at (5, 485)
                        // and is 630 wide.
                        height += 5;
                        int space = height;

                        height += (lines * f.Height);
                        height += 10;

                        rect = new Rectangle(new Point(5, space), new Size(measureSize.Width, height));
                    }
                }


                // The bitmap keeps the screen size when there is no comment; otherwise it is
                // taller by the reserved text area. The screen is drawn unscaled at the top left.
                using (Bitmap newImage = new Bitmap(width, height))
                {
                    using (Graphics g = Graphics.FromImage(newImage))
                    {
                        Rectangle destRect = new Rectangle(0, 0, imageSize.Width, imageSize.Height);
                        g.DrawImage(screen, destRect, destRect, GraphicsUnit.Pixel);

                        // rect stays Rectangle.Empty when the comment is null or empty, and that
                        // is what skips drawing the text.
                        if (!rect.IsEmpty)
                        {
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            g.DrawString(snapshotComment, f, sb, rect);
                        }
                    }

                    // This inner try logs handle-conversion and clipboard failures under their own
                    // message, separate from drawing failures caught by the outer handler. The
                    // copied message is reported only after the clipboard call returns.
                    try
                    {
                        IntPtr hBitmap = newImage.GetHbitmap();
                        try
                        {
                            System.Windows.Clipboard.SetImage(
                            System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                            hBitmap, IntPtr.Zero,
                            Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()));
                        }
                        finally
                        {
                            // Runs whether or not the conversion or SetImage threw, so the GDI
                            // handle is freed in both cases.
                            DeleteObject(hBitmap);
                        }

                        UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.ImageCopied.ToString(), true);
                    }
                    catch (Exception ex)
                    {
                        string dbg = string.Format("CopyScreenToClipBoard convert bitmap to bitmap source exception message = {0}", ex.Message);
                        Log.Error(dbg);
                    }
                }

                sb.Dispose();
            }
            catch (Exception ex)
            {
                string dbg = string.Format("CopyScreenToClipBoard exception. ex.Message = {0}", ex.Message);
                Log.Error(dbg);
            }
        }

        /// <summary>
        /// Copies the bare screen, without the comment, by encoding it as BMP into memory and
        /// decoding it with a WPF BitmapImage. Nothing is caught here, so failures reach the
        /// caller.
        /// </summary>
        public static void CopyScreen(SnapshotModel selectedSnapshotModel)
        {

            BitmapImage bi3 = new BitmapImage();

            bi3.BeginInit();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            selectedSnapshotModel.Screen.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            // The stream is rewound after saving; otherwise the decoder would start reading from
            // its end.
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            bi3.StreamSource = ms;
            bi3.EndInit();
            System.Windows.Clipboard.SetImage(bi3);
            UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.ImageCopied.ToString(), true);
        }

        /// <summary>
        /// Fixed limit of 10000 samples, used by CopyWaveform.
        /// </summary>
        public static int GetMaximumEnabledSamplesToCopy()
        {
            int MaximumEnabledSamplesToCopy = 10000;
            return MaximumEnabledSamplesToCopy;
        }

        public static int GetMaxNumberOfSamples(SnapshotModel selectedSnapshotModel)
        {
            int retVal = SubsystemControl.Classes.WaveformToCsv.GetMaxNumberOfSamples(selectedSnapshotModel.Snapshot);
            return retVal;
        }

        public static void CopyWaveform(SnapshotModel selectedSnapshotModel)
        {
            int MaximumEnabledSamplesToCopy = GetMaximumEnabledSamplesToCopy();
            // Converts the snapshot waveform to tab-separated text, capped at the sample limit. A
            // null result counts as a failure and is reported without touching the clipboard.
            string waveformAsCsv = SubsystemControl.Classes.WaveformToCsv.Convert(selectedSnapshotModel.Snapshot, '\t', MaximumEnabledSamplesToCopy, 0);
            if (waveformAsCsv == null)
            {
                UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.WaveformCopyfailure.ToString(), true);
            }
            else
            {
                System.Windows.Clipboard.SetText(waveformAsCsv, System.Windows.TextDataFormat.Text);
                UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.WaveformCopied.ToString(), true);
            }
        }

        public static string OpenLogoFromFile()
        {
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                Filter = "All Picture files (*.jpg;*.bmp;*.png)|*.jpg;*.bmp;*.png",
                FilterIndex = 1,
                Multiselect = false
            };

            // Null comes back only when the dialog was not confirmed and no file name is set.
            // Otherwise the first file name is returned.
            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK && fileDialog.FileNames.Length == 0)
            {
                return null;
            }

            return fileDialog.FileNames[0];
        }

        public static void OpenFromFile()
        {
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                Filter = "All TORRAFEN files (*.torrafen;*.fvr;*.fvs;*.fvf)|*.torrafen;*.fvr;*.fvs;*.fvf|TORRAFEN files (*.torrafen)|*.torrafen|FV Recording files (*.FVR)|*.FVR|MDA Report files (*.FVS)|*.FVS|FV1 files (*.FVF)|*.FVF",
                FilterIndex = 1,
                Multiselect = true
            };

            // On confirmation every selected path is forwarded. If the dialog is not confirmed,
            // UserInterfaceControl.OpenFromFile is still called, with a null list.
            DialogResult result = fileDialog.ShowDialog();
            List<string> filesToOpen = null;

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                filesToOpen = new List<string>();

                foreach (string fileName in fileDialog.FileNames)
                {
                    filesToOpen.Add(fileName);
                }
            }

            UserInterfaceControl.OpenFromFile(filesToOpen);
        }

        /// <summary>
        /// Returns the index of a string in a list (-1) if the string is notfound
        /// </summary>
        /// <param name="list">List with strings</param>
        /// <param name="str">String to be found in the list.</param>
        /// <returns></returns>
        private static int GetSIndex(List<string> list, string str)
        {
            int retVal = -1;
            // The loop stops at the first match, so with duplicates the lowest index wins.
            // Example: ["a", "b", "a"] searched for "a" gives 0.
            for (int i = 0; retVal == -1 && i < list.Count; i++)
            {
                if (str == list[i])
                {
                    retVal = i;
                }
            }
            return retVal;
        }

        public static string DownloadYorktownReportsList()
        {
            // Returns null when no device is connected; otherwise returns the device's own result
            // unchanged.
            if (ConnectedDevice == null)
                return null;
            return ConnectedDevice.DownloadYorktownReportsList();
        }

        static public List<string> DownloadRecordingList()
        {
            if (ConnectedDevice == null)
                return null;
            string download_interface = ConnectedDevice.GetDownloadInterface();
            if (download_interface != null)
            {
                if (download_interface.Contains("ftp://"))
                {
                    string[] download_parameters = download_interface.Split(';');
                    if (download_parameters.Length == 5)
                    {
                        SimpleFTPClient ftpClient = new SimpleFTPClient();
                        ftpClient.Host = download_parameters[0];
                        ftpClient.Filter = download_parameters[2];
                        ftpClient.Username = download_parameters[3];
                        ftpClient.Password = download_parameters[4];

                        List<string> list = ftpClient.RetrieveFiles(download_parameters[1], true);
                        if (list != null)
                        {
                            List<string> indexPaths = new List<string>();
                            List<string> indexFiles = new List<string>();
                            List<string> filePaths = new List<string>();
                            foreach (string item in list)
                            {
                                // Example: "/rec/3/data" splits into "", "rec", "3", "data". The
                                // loop below runs for i = 1 only, giving parentPath "/rec" and
                                // index path "/rec/index.txt".
                                string[] itemParts = item.Split('/');
                                string parentPath = "";

                                try
                                {
                                    for (int i = 1; i < itemParts.Length - 2; i++)
                                    {
                                        parentPath += "/" + itemParts[i];
                                    }
                                }
                                catch (Exception ex)
                                {
                                    UserInterfaceControl.HandleError("Unable to create parent folder , an exception was caught", ex);
                                }

                                string indexPath = parentPath + "/index.txt";
                                // indexPaths and indexFiles are parallel lists that cache each
                                // folder's index file, so a folder's index is downloaded once once
                                // it succeeds. A failed download is not cached: it is retried for
                                // the next item in that folder, and actualIndex stays -1.
                                int actualIndex = GetSIndex(indexPaths, indexPath);
                                if (actualIndex == -1)
                                {
                                    // This indexPath is new and should be checked if the index file is present in the server.
                                    try
                                    {
                                        string content = ftpClient.LoadTextFile(indexPath);
                                        indexPaths.Add(indexPath);
                                        indexFiles.Add(content);
                                        actualIndex = indexFiles.Count - 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        UserInterfaceControl.HandleError("Unable to download index file " + indexPath + " , an exception was caught", ex);
                                    }
                                }

                                string[] indexLines = null;

                                try
                                {
                                    string filePath;
                                    // A third path part other than "actual" is a 1-based line
                                    // number in the index file. For "3", line index 2 is read: an
                                    // empty line keeps "rec/3", and any other text gives "rec/"
                                    // plus that text. "actual" maps straight to "rec/actual".
                                    if (itemParts[2] != "actual")
                                    {
                                        int desiredIndex = int.Parse(itemParts[2]) - 1;
                                        indexLines = indexFiles[actualIndex].Split('\n');
                                        if (indexLines[desiredIndex] == "")
                                        {
                                            filePath = itemParts[1] + "/" + itemParts[2];
                                        }
                                        else
                                        {
                                            filePath = itemParts[1] + "/" + indexLines[desiredIndex];
                                        }
                                    }
                                    else
                                    {
                                        filePath = itemParts[1] + "/" + itemParts[2];
                                    }
                                    filePaths.Add(filePath);
                                }
                                catch (System.Exception ex)
                                {
                                    // When an index download failed, indexFiles[-1] throws before
                                    // indexLines is set, so that case takes the first message. Bad
                                    // numbers or lines past the end of the file take the second.
                                    // Either way the item gets no resolved path.
                                    if (indexLines == null)
                                        UserInterfaceControl.HandleError("Unable to read line " + itemParts[2] + " from indexFiles on index " + actualIndex + "indexLines is NULL!!!, an exception was caught", ex);
                                    else
                                        UserInterfaceControl.HandleError("Unable to read line " + itemParts[2] + " from indexFiles on index " + actualIndex + " num of lines is:" + indexLines.Length + ", an exception was caught", ex);
                                }
                            }
                            // Resolved paths are appended after the raw FTP listing instead of
                            // replacing it, and the interface string goes at index 0.
                            foreach (string item in filePaths)
                            {
                                list.Add(item);
                            }
                            list.Insert(0, download_interface);
                        }
                        return list;
                    }
                }
            }
            return null;
        }

        public static void SaveToDatabase(List<SnapshotModel> selectedSnapshotModels)
        {
            // Unwraps each model to its Snapshot, in selection order, and hands the whole batch to
            // UserInterfaceControl in one call.
            List<Snapshot> selectedSnapshots = new List<Snapshot>();

            foreach (SnapshotModel item in selectedSnapshotModels)
            {
                selectedSnapshots.Add(item.Snapshot);
            }

            UserInterfaceControl.SaveToDatabase(selectedSnapshots);
        }

        /// <summary>
        /// With several selections, the dialog suggests a name from the first snapshot. Every
        /// snapshot is then saved as the chosen path with "-index" before the extension, so
        /// "run.torrafen" for two snapshots gives "run-0.torrafen" and "run-1.torrafen".
        /// </summary>
        public static void SaveToFile(List<SnapshotModel> selectedSnapshotModels)
        {
            // Any count other than one takes this batch branch. The first model supplies the
            // suggested name, and the method returns early if that model's snapshot is null.
            if (selectedSnapshotModels.Count != 1)
            {
                Snapshot snapshot = selectedSnapshotModels[0].Snapshot;

                if (snapshot == null)
                {
                    return;
                }

                SaveFileDialog fileDialog = new SaveFileDialog();
                if (snapshot.Title != null)
                {
                    // The characters : / # % + ? ! $ ^ & * in the title are each replaced with
                    // '-'. Example: the title "Run 1: 50%" is suggested as "Run 1- 50-".
                    fileDialog.FileName = snapshot.Title;
                    fileDialog.FileName = fileDialog.FileName.Replace(':', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('/', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('#', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('%', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('+', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('?', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('!', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('$', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('^', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('&', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('*', '-');
                }
                else
                {
                    // Without a title, the suggestion is built from the timestamp as
                    // year-month-day-hour-minute-second with no zero padding and a .TORRAFEN
                    // extension. With neither a title nor a timestamp, the dialog opens with no
                    // name.
                    if (snapshot.TimeStamp != null)
                    {
                        string yearString = snapshot.TimeStamp.Value.Year.ToString();
                        string monthString = snapshot.TimeStamp.Value.Month.ToString();
                        string dayString = snapshot.TimeStamp.Value.Day.ToString();
                        string hourString = snapshot.TimeStamp.Value.Hour.ToString();
                        string minuteString = snapshot.TimeStamp.Value.Minute.ToString();
                        string secondString = snapshot.TimeStamp.Value.Second.ToString();

                        fileDialog.FileName = yearString + "-" + monthString + "-" + dayString + "-" + hourString + "-" + minuteString + "-" + secondString + ".TORRAFEN";
                    }
                }

                bool snapshotWithWaveforms = false;
                bool snapshotWithoutWaveforms = false;

                // Scans every selected snapshot, skipping null ones, to learn whether any has
                // waveforms and whether any has none. The CSV filter is offered only if at least
                // one has waveforms.
                foreach (SnapshotModel snapshotModel in selectedSnapshotModels)
                {
                    Snapshot snapshotL = snapshotModel.Snapshot;

                    if (snapshotL != null)
                    {
                        snapshotWithWaveforms |= (snapshotL.Waveforms != null && snapshotL.Waveforms.Count > 0);
                        snapshotWithoutWaveforms |= (snapshotL.Waveforms == null || snapshotL.Waveforms.Count == 0);
                    }
                }

                fileDialog.Filter = snapshotWithWaveforms ? "TORRAFEN files (*.torrafen)|*.torrafen|Bitmap files (*.bmp)|*.bmp|CSV files (*.csv)|*.csv" : "TORRAFEN files (*.torrafen)|*.torrafen|Bitmap files (*.bmp)|*.bmp";
                fileDialog.FilterIndex = 1;

                DialogResult result = fileDialog.ShowDialog();

                List<Snapshot> snapshotsList = new List<Snapshot>();
                List<string> filePathsList = new List<string>();
                // CSV is the third filter entry, which exists only when waveforms are present.
                // Choosing it while some snapshots lack waveforms shows the alert below, and the
                // save then still goes ahead with all of them.
                bool multipleCSVFileNotSupported = result != System.Windows.Forms.DialogResult.Cancel && snapshotWithWaveforms && (fileDialog.FilterIndex == 3);
                if (result != System.Windows.Forms.DialogResult.Cancel)
                {
                    // Every output name comes from the first chosen file name split at its last
                    // dot. A name without a dot adds nothing to the lists, so nothing is saved.
                    int lastIndex = fileDialog.FileNames[0].LastIndexOf('.');
                    if (lastIndex != -1)
                    {
                        string path = fileDialog.FileNames[0].Substring(0, lastIndex);
                        string extension = fileDialog.FileNames[0].Substring(lastIndex);
                        for (int i = 0; i < selectedSnapshotModels.Count; i++)
                        {
                            snapshot = selectedSnapshotModels[i].Snapshot;
                            string filePath = path + "-" + i + extension;

                            snapshotsList.Add(snapshot);
                            filePathsList.Add(filePath);
                        }
                    }
                }
                if (snapshotsList.Count > 0)
                {

                    // DEF-17708, display dialog if at least one snapshot has Waveform(s) and another does not when 
                    //    multiple csv is selected
                    if (multipleCSVFileNotSupported && snapshotWithoutWaveforms)
                    {
                        DialogStatic.ShowDialogView(DialogID.YesInformationDialog, "SAVECSVALERT");
                    }

                    UserInterfaceControl.SaveToFiles(snapshotsList, filePathsList);
                }

                // The save option is re-enabled however the batch branch ended, including cancel
                // and a name without a dot.
                MenuStatic.SaveEnabled = true;
            }
            else
            {
                // Single selection: the name suggestion and the filter choice follow the same
                // rules as above, based on this one snapshot.
                Snapshot snapshot = selectedSnapshotModels[0].Snapshot;

                SaveFileDialog fileDialog = new SaveFileDialog();
                if (snapshot.Title != null)
                {
                    fileDialog.FileName = snapshot.Title;
                    fileDialog.FileName = fileDialog.FileName.Replace(':', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('/', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('#', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('%', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('+', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('?', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('!', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('$', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('^', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('&', '-');
                    fileDialog.FileName = fileDialog.FileName.Replace('*', '-');
                }
                else
                {
                    if (snapshot.TimeStamp != null)
                    {
                        string yearString = snapshot.TimeStamp.Value.Year.ToString();
                        string monthString = snapshot.TimeStamp.Value.Month.ToString();
                        string dayString = snapshot.TimeStamp.Value.Day.ToString();
                        string hourString = snapshot.TimeStamp.Value.Hour.ToString();
                        string minuteString = snapshot.TimeStamp.Value.Minute.ToString();
                        string secondString = snapshot.TimeStamp.Value.Second.ToString();

                        fileDialog.FileName = yearString + "-" + monthString + "-" + dayString + "-" + hourString + "-" + minuteString + "-" + secondString + ".TORRAFEN";
                    }
                }

                Snapshot snapshotL = selectedSnapshotModels[0].Snapshot;
                bool snapshotWithWaveforms = (snapshotL != null && snapshotL.Waveforms != null && snapshotL.Waveforms.Count > 0);

                fileDialog.Filter = snapshotWithWaveforms ? "TORRAFEN files (*.torrafen)|*.torrafen|Bitmap files (*.bmp)|*.bmp|CSV files (*.csv)|*.csv" : "TORRAFEN files (*.torrafen)|*.torrafen|Bitmap files (*.bmp)|*.bmp";
                fileDialog.FilterIndex = 1;

                if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                {
                    // More than one returned name is reported as a file path error, and the save
                    // option is re-enabled without saving.
                    if (fileDialog.FileNames.Length > 1)
                    {
                        UserInterfaceControl.ControlCenter.MessageControl.ReportMessage("UserInterfaceSubsystem", MessageID.DatabaseFilePathError.ToString(), true);
                        MenuStatic.SaveEnabled = true;                        
                        return;
                    }

                    // After a confirmed single save, the save option is not touched here. It is
                    // re-enabled only on the error and cancel paths.
                    UserInterfaceControl.SaveToFile(snapshot, fileDialog.FileNames[0]);
                }
                else
                {
                    MenuStatic.SaveEnabled = true;
                }
            }
        }

        public static void StartDatabaseMaintanance()
        {
            // The menu is disabled and the dialog shows the vacuum state before the vacuum starts.
            // The menu stays disabled until StopDatabaseMaintanance hides that state and
            // re-enables it.
            MenuStatic.MenuEnabled = false;
            DialogStatic.StartDatabaseVaccuum();

            UserInterfaceControl.StartDatabaseVacuum();
        }

        public static void StopDatabaseMaintanance()
        {
            DialogStatic.StopDatabaseVaccuum();
            MenuStatic.MenuEnabled = true;
        }

        public static void HideAllViews()
        {
            // Reading each ...Static property here creates any view model not yet built. The first
            // call therefore builds all seven view models it touches. The main, menu and dialog
            // view models are not affected.
            HomePageStatic.Show(Visibility.Hidden);
            FFTStatic.FFTVisibility = Visibility.Hidden;
            AnalyzeStatic.AnalyzeVisibility = Visibility.Hidden;
            DetailsStatic.DetailsVisibility = Visibility.Hidden;
            ConfigurationStatic.ConfigurationVisibility = Visibility.Hidden;
            RemoteControlStatic.RemoteControlVisibility = Visibility.Hidden;
            DataLogStatic.DataLogVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// This function will show the home view with the snapshots list which were selected, (if any)
        /// </summary>
        public static void ShowHomePage()
        {
            // Every Show method except ShowDialog hides all views first, so only the requested
            // view stays visible.
            HideAllViews();
            HomePageStatic.Show(Visibility.Visible);
        }

        public static void ShowAnalyzeWaveform()
        {
            HideAllViews();
            AnalyzeStatic.AnalyzeVisibility = Visibility.Visible;
            // The home page's current selection is passed on at call time, so the analysis view
            // shows whichever snapshots are selected there right now.
            AnalyzeStatic.ShowSnapshots(HomePageStatic.SelectedSnapshotModels);

        }

        public static void ShowAnalyzeFfTform()
        {
            HideAllViews();
            FFTStatic.FFTVisibility = Visibility.Visible;
            FFTStatic.ShowSnapshots(HomePageStatic.SelectedSnapshotModels);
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
            // The remote control and data log views set their own visibility inside these calls
            // rather than here.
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

        public static void ShowDialog(DialogID dialogId)
        {
            // Only shows the dialog; unlike the view methods, it does not hide any views.
            DialogStatic.ShowDialogView(dialogId);
        }
    }
}
