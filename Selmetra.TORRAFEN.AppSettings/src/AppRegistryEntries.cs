/*
 * Stores the application's per-user settings in the Windows registry, and returns a fixed default
 * whenever a value is absent. The constructor opens a version-specific key and its Settings,
 * Logging and HardwareIDs subkeys. Most properties then read or write one of those three keys on
 * every access, with nothing cached. Many properties go through private typed helpers that default
 * to the Settings key and use the property name as the registry value name; others call
 * RegistryKey directly with named constants. Passing saveDefaults writes the effective value of
 * many settings back, so the registry holds explicit entries. A few members reach outside the
 * versioned key: the HKLM common data directory, device port names under CurrentControlSet, and an
 * activation key shared by all versions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

using Selmetra.TORRAFEN.Logger;

using System.Drawing.Printing;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.AppSettings
{
    /// <summary>
    /// Instances keep three writable registry keys open for their lifetime. Every getter goes to
    /// the registry, so several instances built with the same version string see each other's
    /// writes at once.
    /// </summary>
    public class AppRegistryEntries
    {
        #region constants
        private const string REGISTRY_SUBKEY_SOFTWARE = "Software";
        private const string COMPANY_NAME = "Selmetra";
        private const string APP_BASE_NAME = "SelmetraView2";
        /// <summary>
        /// Used both as a registry path below Software and, through DEFAULT_LOG_DIR and DataPath,
        /// as a folder path, so changing it moves the settings key and the default folders
        /// together.
        /// </summary>
        private const string FLUKEVIEW_BASE_REG_KEY = COMPANY_NAME +"\\"+ APP_BASE_NAME;
        private const string DATA_PATH = "DataPath";
        private const string COMMON_DATA_DIR = "CommonDataDir";

        /// <summary>
        /// An instance field computed once per object from static AppSettings members, giving for
        /// example Documents\Selmetra\{AppGuiName} {version}. It is only the fallback for DataDir,
        /// and SaveRegKeys never writes it.
        /// </summary>
        private readonly string DEFAULT_DATA_DIR = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), 
                                                                           COMPANY_NAME, 
                                                                           AppSettings.AppGuiName + " " + AppSettings.SelmetraViewVersion);

        private const string SUBKEY_LOGGING = "Logging";
        private const string SUBKEY_SETTINGS = "Settings";
        private const string SUBKEY_HARDWARE_IDS = "HardwareIDs";
        private const string DATA_DIR = "DataDir";
        private const string DATABASE_DIR = "DatabaseDir";
        private const string TEMP_DIR = "TempDir";
        private const string DEFAULT_DATABASE_DIR = "Database";
        private const string SPLIT_RECORDING = "SplitRecording";
        private const int DEFAULT_SPLIT_RECORDING = 2;
        private const string MAX_FTP_SIZE = "MaxFTPSize";
        private const string LANGUAGE = "Lang";
        private const string DEFAULT_LANGUAGE = "ENU";
        private const string SESSION_FILTER_SINGLE_DAY_MODE = "SessionFilterSingleDayMode";
        private const string ALLOWED_ANY_IMG_SIZE = "AllowedAnyImageSize";
        private const int DEFAULT_ALLOWED_ANY_IMG = 0;
        private const string PRINT_PAGE_LAYOUT = "PrintPageLayout";
        private const int DEFAULT_PRINT_PAGE_LAYOUT = 0;

        private const string COUNT_OF_HARMONICS_TO_DISPLAY = "CountOfHarmToDisplay";
        private const int DEFAULT_COUNT_OF_HARMONICS = 100;

        /// <summary>
        /// Relative by design: GetTempDir joins it to the user's temp folder, and SaveRegKeys
        /// stores this relative form rather than a resolved path.
        /// </summary>
        private readonly string DEFAULT_TEMP_DIR = System.IO.Path.Combine("Selmetra", "SelmetraView2", "DataTmp");

        // LOGGING specific constants
        private const string LOG_PATH = "LogPath";
        private const string IS_RELATIVE_LOG_PATH = "IsRelativePath";
        private const string LOG_BASE_NAME = "LogBaseName";
        private const string LOG_FILE_EXTENSION = "LogFileExtension";
        private const string LOG_FILE_SIZE_LIMIT = "LogFileSizeLimit";
        private const string MAX_SIZE_ON_DISK_PERCENT = "MaxSizeOnDiskInPercentage";
        private const string MIN_FREE_DISK_SIZE = "MinFreeDiskSize";
        private const string ACTIVATE_LOG_DIR = "LogActivateDir";

        /// <summary>
        /// The same relative text as the registry base path, so with IsRelativeLogPath at its
        /// default the log folder becomes %TEMP%\Selmetra\SelmetraView2.
        /// </summary>
        private const string DEFAULT_LOG_DIR = FLUKEVIEW_BASE_REG_KEY;
        private const string DEFAULT_ACTIVATE_LOG_DIR = "Activate";
        private const string DEFAULT_LOG_BASE_NAME = APP_BASE_NAME;
        private const string DEFAULT_LOG_FILE_EXTENSION = "log";
        /// <summary>
        /// Kept as a string because MaxLogSizeOnDiskPercentage stores the fraction as REG_SZ and
        /// parses it with the invariant culture.
        /// </summary>
        private const string DEFAULT_MAX_SIZE_ON_DISK_PERCENT = "0.2";

        //50 MB
        private const uint DEFAULT_LOG_FILE_SIZE_LIMIT = 50 * 1024 * 1024;
        /// <summary>
        /// 52,428,800 bytes. It is declared int, but MinFreeDiskSize widens it to Int64 and stores
        /// it as a QWord.
        /// </summary>
        private const int DEFAULT_MIN_FREE_DISK_SIZE = 50 * 1024 * 1024;

        /// <summary>
        /// Every log call in this class is first gated on AppSettings.IsLoggingOk, so failures here
        /// can go unreported when that flag is false.
        /// </summary>
        private readonly ILogger log = Log.ForContext<AppRegistryEntries>();

        private const string FALLBACK_ENGINE_HQ_OPTIMIZATION = "FallbackEngHighQualityOptim";
        private const string ENABLED_DIRECTX = "EnabledDirectX";
        private const string ENABLED_IMPOSSIBLE_MODE = "EnabledImpossibleMode";
        private const string ENABLE_DOWNGRADE_EXCEPTION = "EnableDowngradeException";
        /// <summary>
        /// These integer flags are read back as booleans, where any non-zero DWord means enabled.
        /// </summary>
        private const int DEFAULT_FALLBACK_ENGINE_HQ_OPTIM = 1;
        private const int DEFAULT_ENABLE_DIRECTX = 1;
        private const int DEFAULT_ENABLE_IMPOS_MODE = 1;
        private const int DEFAULT_ENABLE_DOWNGRADE_EXCEPTION = 0;
        #endregion


        #region constructor
        /// <summary>
        /// Opens the version key and its three subkeys with CreateSubKey, which creates any missing
        /// key and returns it writable. Any failure throws before the object can be used. With
        /// saveDefaults true it then writes absent values, so the registry records the effective
        /// settings.
        /// </summary>
        public AppRegistryEntries(string selmetraViewVersion, bool saveDefaults = false)
        {
            // Each version gets its own key under HKCU\Software\Selmetra\SelmetraView2, so settings
            // are kept separately for every version string passed in.
            var selmetraViewKey = Registry.CurrentUser.CreateSubKey(REGISTRY_SUBKEY_SOFTWARE + "\\" + FLUKEVIEW_BASE_REG_KEY + "\\" + selmetraViewVersion);

            // CreateSubKey can return null instead of a key, and nothing below could work without
            // it.
            if (selmetraViewKey == null)
            {
                throw new Exception("Cannot read from registry");
            }

            RegKeySettings = selmetraViewKey.CreateSubKey(SUBKEY_SETTINGS);
            RegKeyLogging = selmetraViewKey.CreateSubKey(SUBKEY_LOGGING);
            RegKeyHardwareIds = selmetraViewKey.CreateSubKey(SUBKEY_HARDWARE_IDS);
            // All three subkeys must exist, because every property dereferences them without a
            // further null check.
            if (RegKeySettings == null || RegKeyLogging == null || RegKeyHardwareIds == null)
            {
                throw new Exception("Cannot read from registry");
            }

            // SaveRegKeys runs last because it reads and writes through the three subkey fields
            // assigned above.
            if (saveDefaults)
            {
                SaveRegKeys();
            }
        }
        #endregion

        /// <summary>
        /// Public, so callers can reach values that no property wraps. It is the same open key the
        /// properties use, so writes through it are seen by them immediately.
        /// </summary>
        public readonly RegistryKey RegKeyLogging;
        public readonly RegistryKey RegKeySettings;
        public readonly RegistryKey RegKeyHardwareIds;

        /// <summary>
        /// Full (absolute) path to the base of Data directory, where all files are backed up.
        /// </summary>
        public string DataDir
        {
            get
            {
                // Returns the stored string, or DEFAULT_DATA_DIR when no DataDir value exists. The
                // setter writes REG_SZ, and it is the only code here that saves DataDir.
                return (string)RegKeySettings.GetValue(DATA_DIR, DEFAULT_DATA_DIR);
            }
            set
            {
                RegKeySettings.SetValue(DATA_DIR, value);
            }
        }

        /// <summary>
        /// The full path to the common data directory.
        /// </summary>
        public string GetCommonDataDir
        {
            get
            {
                string commonDataDir = null;
                // Path.Combine with a single argument returns it unchanged, so this is the plain
                // registry path. It uses the static AppSettings.SelmetraViewVersion, not the
                // version passed to the constructor.
                string localCommonDataDir = System.IO.Path.Combine(REGISTRY_SUBKEY_SOFTWARE + "\\" + FLUKEVIEW_BASE_REG_KEY + "\\" + AppSettings.SelmetraViewVersion + "\\" + SUBKEY_SETTINGS);
                // OpenSubKey opens the key read-only and returns null when it is absent. A missing
                // key and a missing CommonDataDir value both give a null result.
                RegistryKey commonKey = Registry.LocalMachine.OpenSubKey(localCommonDataDir);
                if (commonKey != null)
                {
                    commonDataDir = (string)commonKey.GetValue(COMMON_DATA_DIR, null);
                }
                return commonDataDir;
            }
        }

        /// <summary>
		/// There are cases when we need to know if there is user defined data directory, to determine 
        /// to call AppDataDir_Form or not. 
        /// </summary>
        public bool IsDataDirSet
        {
            get
            {
                // Only an explicit non-empty value counts. Unlike DataDir, this ignores
                // DEFAULT_DATA_DIR, so a fresh profile reports false.
                return !string.IsNullOrEmpty((string)RegKeySettings.GetValue(DATA_DIR, null));
            }
        }

        /// <summary>
        /// The full path to cached database directory.
        /// </summary>
        public string GetDatabaseDir
        {
            get
            {
                var path = (string)RegKeySettings.GetValue(DATABASE_DIR, DEFAULT_DATABASE_DIR);

                // A relative value such as the default Database is placed under DataDir: DataDir
                // C:\Data gives C:\Data\Database. An absolute but non-normalized value such as
                // C:/Data fails IsFullPath yet still comes back as itself, because Path.Combine
                // returns its second argument when that argument is rooted.
                if (IsFullPath(path))
                {
                    return path;
                }

                return System.IO.Path.Combine(DataDir, path);
            }

            // Private, so only SaveRegKeys writes it. It must receive the raw relative or absolute
            // value, not the resolved path the getter returns.
            private set
            {
                RegKeySettings.SetValue(DATABASE_DIR, value);
            }
        }

        public string GetTempDir
        {
            get
            {
                var path = (string)RegKeySettings.GetValue(TEMP_DIR, DEFAULT_TEMP_DIR);

                // Same resolution rule as GetDatabaseDir, except that a relative path is rooted at
                // the temp folder instead of DataDir.
                if (IsFullPath(path))
                {
                    return path;
                }

                // A relative temp directory is resolved under Path.GetTempPath(), for example
                // %TEMP%\Selmetra\SelmetraView2\DataTmp.
                return System.IO.Path.Combine(System.IO.Path.GetTempPath(), path);
            }

            // Written only by SaveRegKeys, with the raw DEFAULT_TEMP_DIR rather than a resolved
            // path.
            private set
            {
                RegKeySettings.SetValue(TEMP_DIR, value);
            }
        }

        public int CopySamplesLimit
        {
            get
            {
                // Stored as a DWord named CopySamplesLimit in Settings, defaulting to 10000. The
                // value name comes from nameof, so renaming the property strands values already
                // saved under the old name; the same holds for every nameof-keyed property here.
                return GetInt32(10000, keyName: nameof(CopySamplesLimit));
            }
            set
            {
                SetInt32(value, keyName: nameof(CopySamplesLimit));
            }
        }

        public int CountOfHarmonics
        {
            get
            {
                // Convert.ToInt32 also accepts a numeric string value, while a non-numeric string
                // throws instead of falling back to 100.
                return Convert.ToInt32(RegKeySettings.GetValue(COUNT_OF_HARMONICS_TO_DISPLAY, DEFAULT_COUNT_OF_HARMONICS));
            }
            set
            {
                RegKeySettings.SetValue(COUNT_OF_HARMONICS_TO_DISPLAY,  value, RegistryValueKind.DWord);
            }
        }

        public int GetSplitRecording
        {
            get
            {
                // Returns 2 when absent. The private setter is used only by SaveRegKeys.
                return Convert.ToInt32(RegKeySettings.GetValue(SPLIT_RECORDING, DEFAULT_SPLIT_RECORDING));
            }
            private set
            {
                RegKeySettings.SetValue(SPLIT_RECORDING, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Size in MB of maximum send size in one part
        /// </summary>
        public int MaxFtpSize
        {
            get
            {
                // Returns 650 when absent, in the MB unit the summary gives.
                return GetInt32(650, keyName: nameof(MaxFtpSize));
            }
            set
            {
                SetInt32(value, keyName: nameof(MaxFtpSize));
            }
        }

        public string UiLanguage
        {
            get
            {
                // Defaults to ENU. The value is stored as a plain string with no check against any
                // list of languages.
                return (string)RegKeySettings.GetValue(LANGUAGE, DEFAULT_LANGUAGE);
            }
            set
            {
                RegKeySettings.SetValue(LANGUAGE, value);
            }
        }

        /// <summary>
        /// The session filter can either work in default mode (start and end), or single day mode. The user can toggle
        /// between the modes in the Options Menu. In single day mode, the duration of the filter is exactly one day,
        /// and the UI changes accordingly. The alternate (default) mode allows the user to select (almost) any interval.
        /// </summary>
        public bool SessionFilterSingleDayMode
        {
            get
            {
                // Stored under the Logging subkey rather than Settings. Any non-zero DWord reads
                // as true.
                return Convert.ToInt32(RegKeyLogging.GetValue(SESSION_FILTER_SINGLE_DAY_MODE, 0)) != 0;
            }
            set
            {
                RegKeyLogging.SetValue(SESSION_FILTER_SINGLE_DAY_MODE, value, RegistryValueKind.DWord);
            }
        }

        public bool IsAllowedAnyImageSize
        {
            get
            {
                // Also kept under Logging. It defaults to 0, meaning false, until a non-zero value
                // is stored.
                return Convert.ToInt32(RegKeyLogging.GetValue(ALLOWED_ANY_IMG_SIZE, DEFAULT_ALLOWED_ANY_IMG)) != 0;
            }
            private set
            {
                RegKeyLogging.SetValue(ALLOWED_ANY_IMG_SIZE, value, RegistryValueKind.DWord);
            }
        }

        public bool PrintPageLayout
        {
            get
            {
                // Although typed bool, this is stored as a 0 or 1 DWord in Settings and defaults
                // to false.
                return Convert.ToInt32(RegKeySettings.GetValue(PRINT_PAGE_LAYOUT, DEFAULT_PRINT_PAGE_LAYOUT)) != 0;
            }
            private set
            {
                RegKeySettings.SetValue(PRINT_PAGE_LAYOUT, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// The default layout of the octagon displayed on top of the graph
        /// </summary>
        public GridMode GridMode
        {
            get
            {
                // Stored as a DWord and cast straight to GridMode without checking that the value
                // is defined, unlike the GetEnum-backed properties. The default comes from
                // GridModeExtension.GetDefault().
                return (GridMode)GetInt32((int)GridModeExtension.GetDefault(), keyName: nameof(GridMode));
            }
            set
            {
                SetInt32((int)value, keyName: nameof(GridMode));
            }
        }

        /// <summary>
        /// Whether we should import the transparent button whenever we open a PNM file that has the transparent flag on
        /// </summary>
        public bool TransparentButtonEnabled
        {
            get
            {
                // GetBool treats only values above zero as true, so a stored -1 reads false here.
                // The Convert.ToInt32(...) != 0 properties would read the same -1 as true.
                return GetBool(false, keyName: nameof(TransparentButtonEnabled));
            }
            private set
            {
                SetBool(value, keyName: nameof(TransparentButtonEnabled));
            }
        }

        public bool Troubleshoot
        {
            get
            {
                return GetBool(false, keyName: nameof(Troubleshoot));
            }
            private set
            {
                SetBool(value, keyName: nameof(Troubleshoot));
            }
        }

        public int PrintDpi
        {
            get
            {
                // Returns 0 when absent. Like the print settings below, it has a private setter
                // and is rewritten by SaveRegKeys.
                return GetInt32(0, keyName: nameof(PrintDpi));
            }
            private set
            {
                SetInt32(value, keyName: nameof(PrintDpi));
            }
        }

        /// <summary>
        /// The print font sizes default, in declaration order, to 12, 24, 12, 16, 14, 12 and 10.
        /// Each is a DWord in Settings named after its property.
        /// </summary>
        public int PrintHeaderFontSize
        {
            get
            {
                return GetInt32(12, keyName: nameof(PrintHeaderFontSize));
            }
            private set
            {
                SetInt32(value, keyName: nameof(PrintHeaderFontSize));
            }
        }


        public int PrintTitleFontSize
        {
            get
            {
                return GetInt32(24, keyName: nameof(PrintTitleFontSize));
            }
            private set
            {
                SetInt32(value, keyName: nameof(PrintTitleFontSize));
            }
        }


        public int PrintTimestampFontSize
        {
            get
            {
                return GetInt32(12, keyName: nameof(PrintTimestampFontSize));
            }
            private set
            {
                SetInt32(value, keyName: nameof(PrintTimestampFontSize));
            }
        }


        public int PrintSubTitleFontSize
        {
            get
            {
                return GetInt32(16, keyName: nameof(PrintSubTitleFontSize));
            }
            private set
            {
                SetInt32(value, keyName: nameof(PrintSubTitleFontSize));
            }
        }

        public int PrintDescriptionFontSize
        {
            get
            {
                return GetInt32(14, keyName: nameof(PrintDescriptionFontSize));
            }
            private set
            {
                SetInt32(value, keyName: nameof(PrintDescriptionFontSize));
            }
        }

        public int PrintReportTimestampFontSize
        {
            get
            {
                return GetInt32(12, keyName: nameof(PrintReportTimestampFontSize));
            }
            private set
            {
                SetInt32(value, keyName: nameof(PrintReportTimestampFontSize));
            }
        }

        public int PrintReportDescriptionFontSize
        {
            get
            {
                return GetInt32(10, keyName: nameof(PrintReportDescriptionFontSize));
            }
            private set
            {
                SetInt32(value, keyName: nameof(PrintReportDescriptionFontSize));
            }
        }

        public string PrintFontFamily
        {
            get
            {
                // Defaults to Arial. Any string is accepted; nothing here checks that the font
                // exists.
                return GetString("Arial", keyName: nameof(PrintFontFamily));
            }
            private set
            {
                SetString(value, keyName: nameof(PrintFontFamily));
            }
        }

        public PaperKind PrintPaperKind
        {
            get
            {
                // Stored as the enum name, such as Letter. A missing, misspelled, differently
                // cased or numeric value reads back as Letter.
                return GetEnum(PaperKind.Letter, keyName: nameof(PrintPaperKind));
            }
            set
            {
                SetEnum(value, keyName: nameof(PrintPaperKind));
            }
        }

        public Tracking.TrackingConsent TrackingConsent
        {
            get
            {
                // Returns Unknown until a defined TrackingConsent name is saved.
                return GetEnum(Tracking.TrackingConsent.Unknown, keyName: nameof(TrackingConsent));
            }
            set
            {
                SetEnum(value, keyName: nameof(TrackingConsent));
            }
        }

        public string TrackingId
        {
            get
            {
                // GetString returns null when the value is missing or is not a string, so callers
                // must handle null.
                return GetString(null, keyName: nameof(TrackingId));
            }
            set
            {
                SetString(value, keyName: nameof(TrackingId));
            }
        }

        /// <summary>
        /// Address of the usage-tracking service handed to the Tracker; not set (null) keeps the
        /// uploader's own address.
        /// </summary>
        public string TrackingUrl
        {
            get
            {
                return GetString(null, keyName: nameof(TrackingUrl));
            }
            set
            {
                SetString(value, keyName: nameof(TrackingUrl));
            }
        }

        /// <summary>
        /// Base address of the instrument's Wi-Fi (HTTP) interface handed to the HTTP client; not
        /// set (null) keeps the client's own address.
        /// </summary>
        public string InstrumentHttpUrl
        {
            get
            {
                return GetString(null, keyName: nameof(InstrumentHttpUrl));
            }
            set
            {
                SetString(value, keyName: nameof(InstrumentHttpUrl));
            }
        }

        /// <summary>
        /// Address ("host:port") of the Wi-Fi Prism instrument handed to its detector; not set (null)
        /// keeps the detector's own address.
        /// </summary>
        public string InstrumentWPrismAddress
        {
            get
            {
                return GetString(null, keyName: nameof(InstrumentWPrismAddress));
            }
            set
            {
                SetString(value, keyName: nameof(InstrumentWPrismAddress));
            }
        }

        public bool FftThumbnailCollapsed
        {
            get
            {
                // Defaults to true, so the thumbnail starts collapsed until false is saved.
                return GetBool(true, keyName: nameof(FftThumbnailCollapsed));
            }
            set
            {
                SetBool(value, keyName: nameof(FftThumbnailCollapsed));
            }
        }

        public bool FftManualModeEnabled
        {
            get
            {
                return GetBool(false, keyName: nameof(FftManualModeEnabled));
            }
            set
            {
                SetBool(value, keyName: nameof(FftManualModeEnabled));
            }
        }

        public CompressionLevel FileCompression
        {
            get
            {
                // Stored as the CompressionLevel name, falling back to BestSpeed for anything
                // unreadable.
                return GetEnum(CompressionLevel.BestSpeed, keyName: nameof(FileCompression));
            }
            set
            {
                SetEnum(value, keyName: nameof(FileCompression));
            }
        }
        
        /// <summary>
        /// Computes log file path
        /// </summary>
        public string LogFilePath
        {
            // A relative log path is resolved against the user's temp folder. With the defaults
            // this gives %TEMP%\Selmetra\SelmetraView2.
            get => IsRelativeLogPath
                // if log path is relative, we need to create absolute path
                ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), LogPath)
                : LogPath;
        }

        public bool IsRelativeLogPath
        {
            get
            {
                // Defaults to 1, meaning relative, so LogFilePath joins LogPath to the temp
                // folder.
                return Convert.ToInt32(RegKeyLogging.GetValue(IS_RELATIVE_LOG_PATH, 1)) != 0;
            }
            private set
            {
                RegKeyLogging.SetValue(IS_RELATIVE_LOG_PATH, value, RegistryValueKind.DWord);
            }
        }

        public string LogPath
        {
            get
            {
                // Whether this path is treated as relative depends only on IsRelativeLogPath, not
                // on the form of the path itself.
                var path = (string)RegKeyLogging.GetValue(LOG_PATH, DEFAULT_LOG_DIR);

                return path;
            }

            private set
            {
                RegKeyLogging.SetValue(LOG_PATH, value);
            }
        }

        public bool VerboseProtocolData
        {
            get
            {
                // RegKeyLogging is passed explicitly because the helpers otherwise use the
                // Settings key.
                return GetBool(false, RegKeyLogging, nameof(VerboseProtocolData));
            }
            private set
            {
                SetBool(value, RegKeyLogging, nameof(VerboseProtocolData));
            }
        }

        public bool VerbosePortData
        {
            get
            {
                return GetBool(false, RegKeyLogging, nameof(VerbosePortData));
            }
            private set
            {
                SetBool(value, RegKeyLogging, nameof(VerbosePortData));
            }
        }

        /// <summary>
        /// INI path for SelmetraView.
        /// </summary>
        public string DataPath
        {
            get
            {
                // The default is built with a literal separator: Documents\Selmetra\SelmetraView2.
                string defaultDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + FLUKEVIEW_BASE_REG_KEY;
                // Getter only; nothing in this class writes DataPath, so the default is rebuilt on
                // each read while no value exists.
                return (string)RegKeySettings.GetValue(DATA_PATH, defaultDataPath);
            }
        }

        public string LogBaseName
        {
            get
            {
                return (string)RegKeyLogging.GetValue(LOG_BASE_NAME, DEFAULT_LOG_BASE_NAME);
            }
            private set
            {
                RegKeyLogging.SetValue(LOG_BASE_NAME, value);
            }
        }


        public string LogFileExtension
        {
            get
            {
                return (string)RegKeyLogging.GetValue(LOG_FILE_EXTENSION, DEFAULT_LOG_FILE_EXTENSION);
            }
            private set
            {
                RegKeyLogging.SetValue(LOG_FILE_EXTENSION, value);
            }
        }

        public int LogFileSizeLimit
        {
            get
            {
                // Defaults to 52,428,800 bytes, taken from a uint constant. Convert.ToInt32
                // accepts it because it fits in an int.
                return Convert.ToInt32(RegKeyLogging.GetValue(LOG_FILE_SIZE_LIMIT, DEFAULT_LOG_FILE_SIZE_LIMIT));
            }
            private set
            {
                RegKeyLogging.SetValue(LOG_FILE_SIZE_LIMIT, value, RegistryValueKind.DWord);
            }
        }


        /// <summary>
        /// Gets a value indicating whether this <see cref="AppRegistryEntries"/> is logging.
        /// </summary>
        /// <value>
        /// <c>true</c> if logging; otherwise, <c>false</c>.
        /// </value>
        public bool LogEnabled
        {
            get
            {
                // Defaults to true and is stored in Logging as a 0 or 1 DWord.
                return GetBool(true, RegKeyLogging, nameof(LogEnabled));
            }
            private set
            {
                SetBool(value, RegKeyLogging, nameof(LogEnabled));
            }
        }

        /// <summary>
        /// Gets the value of log level. This is how much information will be logged.
        /// </summary>
        public LogEventLevel LogEventLevel
        {
            // Stored as the level's name in Logging. Anything that is not a defined name reads as
            // Error.
            get => GetEnum(LogEventLevel.Error, RegKeyLogging, nameof(LogEventLevel));

            set => SetEnum(value, RegKeyLogging, nameof(LogEventLevel));
        }

        public float MaxLogSizeOnDiskPercentage
        {
            get
            {
                // The stored value must be a string. Text that fails invariant-culture parsing,
                // for example 0,2, falls back to 0.2.
                if (!float.TryParse((string)RegKeyLogging.GetValue(MAX_SIZE_ON_DISK_PERCENT, DEFAULT_MAX_SIZE_ON_DISK_PERCENT),
                     System.Globalization.NumberStyles.Float,
                     System.Globalization.CultureInfo.InvariantCulture,
                     out float retValue))
                {
                    retValue = 0.2f;
                }

                return retValue;
            }

            private set
            {
                // Written with the invariant culture so that the getter can parse it back on any
                // locale.
                RegKeyLogging.SetValue(MAX_SIZE_ON_DISK_PERCENT, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public Int64 MinFreeDiskSize
        {
            get
            {
                // Accepts either a DWord or a QWord value, because Convert.ToInt64 widens.
                // Defaults to 52,428,800.
                return Convert.ToInt64(RegKeyLogging.GetValue(MIN_FREE_DISK_SIZE, DEFAULT_MIN_FREE_DISK_SIZE));
            }

            private set
            {
                RegKeyLogging.SetValue(MIN_FREE_DISK_SIZE, value, RegistryValueKind.QWord);
            }
        }

        public string ActivateLogDir
        {
            get
            {
                // Defaults to Activate and is stored as a plain string in Logging.
                return (string)RegKeyLogging.GetValue(ACTIVATE_LOG_DIR, DEFAULT_ACTIVATE_LOG_DIR);
            }
            private set
            {
                RegKeyLogging.SetValue(ACTIVATE_LOG_DIR, value);
            }
        }

        public bool IsDirectXEnabled
        {
            get
            {
                // Defaults to 1, so DirectX stays enabled unless a zero is stored.
                return Convert.ToInt32(RegKeySettings.GetValue(ENABLED_DIRECTX, DEFAULT_ENABLE_DIRECTX)) != 0;
            }
            private set
            {
                RegKeySettings.SetValue(ENABLED_DIRECTX, value, RegistryValueKind.DWord);
            }
        }

        public bool IsImpossibleModeEnabled
        {
            get
            {
                // Defaults to 1 and reads as enabled until a zero is stored.
                return Convert.ToInt32(RegKeySettings.GetValue(ENABLED_IMPOSSIBLE_MODE, DEFAULT_ENABLE_IMPOS_MODE)) != 0;
            }
            private set
            {
                RegKeySettings.SetValue(ENABLED_IMPOSSIBLE_MODE, value, RegistryValueKind.DWord);
            }
        }

        public bool IsRenderEngineDowngradeExceptionEnabled
        {
            get
            {
                // Defaults to 0, the only one of these four render flags that starts disabled.
                return Convert.ToInt32(RegKeySettings.GetValue(ENABLE_DOWNGRADE_EXCEPTION, DEFAULT_ENABLE_DOWNGRADE_EXCEPTION)) != 0;
            }
            private set
            {
                RegKeySettings.SetValue(ENABLE_DOWNGRADE_EXCEPTION, value, RegistryValueKind.DWord);
            }
        }

        public bool HighQualityFallbackEngine
        {
            get
            {
                // Defaults to 1. SaveRegKeys writes it only when absent.
                return Convert.ToInt32(RegKeySettings.GetValue(FALLBACK_ENGINE_HQ_OPTIMIZATION, DEFAULT_FALLBACK_ENGINE_HQ_OPTIM)) != 0;
            }
            private set
            {
                RegKeySettings.SetValue(FALLBACK_ENGINE_HQ_OPTIMIZATION, value, RegistryValueKind.DWord);
            }
        }

        public DeviceDetectorId PreferredDeviceDetector
        {
            get
            {
                // Returns DetectorNotInit when no defined detector name is saved.
                return GetEnum(DeviceDetectorId.DetectorNotInit, keyName: nameof(PreferredDeviceDetector));
            }
            set
            {
                SetEnum(value, keyName: nameof(PreferredDeviceDetector));
            }
        }

        public List<string> GetHardwareIds(string hwIdKeyName)
        {
            // CreateSubKey creates the named subkey if it is missing, so even this read leaves an
            // empty key behind.
            RegistryKey key = RegKeyHardwareIds.CreateSubKey(hwIdKeyName);
            if (key != null)
            {
                return ReadStrings(key);
            }
            else
            {
                if (AppSettings.IsLoggingOk)
                    log.Warning("Failed create of registry key: " + hwIdKeyName + " inside of AppRegistryEntries.GetHardwareIds");
            }
            // An empty list is returned both when the key could not be created and when it holds
            // no values.
            return new List<string>();
        }

        public void SetHardwareIds(string hwIdKeyName, List<string> strings)
        {
            RegistryKey key = RegKeyHardwareIds.CreateSubKey(hwIdKeyName);
            if (key != null)
            {
                // Replaces the stored list, except that an empty list leaves the previous values
                // in place, as WriteStrings shows.
                WriteStrings(key, strings);
            }
            else
            {
                if (AppSettings.IsLoggingOk)
                    log.Warning("Failed create of registry key: " + hwIdKeyName + " inside of AppRegistryEntries.SetHardwareIds");
            }
        }

        /// <summary>
        /// Gets the port name from hardware id key.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public string GetPortNameFromCurrentControlSet(string deviceId)
        {
            // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\{deviceId}\Device Parameters\PortName = "COM4"
            var regPath = "SYSTEM\\CurrentControlSet\\Enum\\" + deviceId + "\\Device Parameters";
            if (AppSettings.IsLoggingOk) log.Verbose("GetPortNameFromCurrentControlSet() fnc: registry path: " + regPath);
            // Reads HKLM read-only. Null is returned when the device key or its PortName value
            // does not exist.
            RegistryKey deviceKey = Registry.LocalMachine.OpenSubKey(regPath);
            if (deviceKey != null)
            {
                return (string)deviceKey.GetValue("PortName", null);
            }
            return null;
        }

        /// <summary>
        /// These names sit under Software\Selmetra\SelmetraView2, outside the versioned key, so all
        /// versions share one activation key per root.
        /// </summary>
        private const string ACTIVATION = "Activation";
        private const string ACTIVATION_KEY_NAME = "Key";

        /// <summary>
        /// Specifies the root of where to save the activation key. Only two values are allowed "HKLM" or "HKCU".
        /// </summary>
        /// <param name="registryRoot"> The root of where to save the activation key. Only two values are allowed "HKLM" or "HKCU"</param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool WriteActivationKey(string registryRoot, string value)
        {
            RegistryKey root;
            // Only the exact, case-sensitive strings HKLM and HKCU are accepted. Anything else is
            // logged and returns false without touching the registry.
            switch (registryRoot)
            {
                case "HKLM":
                    root = Registry.LocalMachine;
                    break;
                case "HKCU":
                    root = Registry.CurrentUser;
                    break;
                default:
                    if (AppSettings.IsLoggingOk)
                        log.Error("Failed create of Activation key - NOT set registry root!  ( Inside of AppRegistryEntries.WriteActivationKey");
                    return false;
            }

            // This is not wrapped in try/catch, so an exception from CreateSubKey or SetValue,
            // such as lacking write access to HKLM, reaches the caller.
            RegistryKey key = root.CreateSubKey("Software\\"+ COMPANY_NAME + "\\"+ APP_BASE_NAME + "\\" + ACTIVATION);
            if (key != null)
            {
                key.SetValue(ACTIVATION_KEY_NAME, value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the activation key (flex lock key) from the registry 
        /// </summary>
        /// <param name="registryRoot">The root of where to save the activation key. Only two values are allowed "HKLM" or "HKCU"</param>
        /// <returns></returns>
        public string ReadActivationKey(string registryRoot)
        {
            // Any exception, including lack of access, yields null, the same result as a missing
            // key or value.
            try
            {
                RegistryKey root;
                switch (registryRoot)
                {
                    case "HKLM":
                        root = Registry.LocalMachine;
                        break;
                    case "HKCU":
                        root = Registry.CurrentUser;
                        break;
                    default:
                        if (AppSettings.IsLoggingOk)
                            log.Error("Failed create of Activation key - NOT set registry root!  ( Inside of AppRegistryEntries.WriteActivationKey");
                        return null;
                }

                //local settings are in Registry.CurrentUser.CreateSubKey(...)
                //System settings  are in Registry.LocalMachine.CreateSubKey(...);
                RegistryKey key = root.OpenSubKey("Software\\"+ COMPANY_NAME + "\\" + APP_BASE_NAME + "\\" + ACTIVATION);
                // key is null when the Activation subkey does not exist, and the null-conditional
                // operator then gives null.
                return (string)key?.GetValue(ACTIVATION_KEY_NAME, null);
            }
            catch
            {
                return null;
            }
        }

        #region Private methods
        /// <summary>
        /// When some parameter is not set, this will make sure it is set.
        /// </summary>
        private void SaveRegKeys()
        {
            // generic logger init settings
            LogEnabled = LogEnabled;
            // The level is read and written back as its name, so an invalid stored level becomes
            // Error at this point.
            LogEventLevel = LogEventLevel;

            // serilog file logger settings
            if (RegKeyLogging.GetValue(IS_RELATIVE_LOG_PATH, null) == null) IsRelativeLogPath = IsRelativeLogPath;
            if (RegKeyLogging.GetValue(LOG_PATH, null) == null) LogPath = LogPath;
            if (RegKeyLogging.GetValue(LOG_BASE_NAME, null) == null) LogBaseName = LogBaseName;
            if (RegKeyLogging.GetValue(LOG_FILE_EXTENSION, null) == null) LogFileExtension = LogFileExtension;
            if (RegKeyLogging.GetValue(MAX_SIZE_ON_DISK_PERCENT, null) == null) MaxLogSizeOnDiskPercentage = MaxLogSizeOnDiskPercentage;
            if (RegKeyLogging.GetValue(MIN_FREE_DISK_SIZE, null) == null) MinFreeDiskSize = MinFreeDiskSize;
            if (RegKeyLogging.GetValue(LOG_FILE_SIZE_LIMIT, null) == null) LogFileSizeLimit = LogFileSizeLimit;
            if (RegKeyLogging.GetValue(ACTIVATE_LOG_DIR, null) == null) ActivateLogDir = ActivateLogDir;

            if (RegKeySettings.GetValue(ENABLED_IMPOSSIBLE_MODE, null) == null) IsImpossibleModeEnabled = IsImpossibleModeEnabled;
            if (RegKeySettings.GetValue(ENABLE_DOWNGRADE_EXCEPTION, null) == null) IsRenderEngineDowngradeExceptionEnabled = IsRenderEngineDowngradeExceptionEnabled;
            if (RegKeySettings.GetValue(ENABLED_DIRECTX, null) == null) IsDirectXEnabled = IsDirectXEnabled;
            if (RegKeySettings.GetValue(FALLBACK_ENGINE_HQ_OPTIMIZATION, null) == null) HighQualityFallbackEngine = HighQualityFallbackEngine;

            // Writes the raw default instead of GetDatabaseDir = GetDatabaseDir, because the
            // getter returns the resolved absolute path, which would fix the folder to the current
            // DataDir.
            if (RegKeySettings.GetValue(DATABASE_DIR, null) == null) GetDatabaseDir = DEFAULT_DATABASE_DIR;
            if (RegKeySettings.GetValue(TEMP_DIR, null) == null) GetTempDir = DEFAULT_TEMP_DIR;
            if (RegKeySettings.GetValue(SPLIT_RECORDING, null) == null) GetSplitRecording = GetSplitRecording;

            if (RegKeySettings.GetValue(LANGUAGE, null) == null) UiLanguage = UiLanguage;
            if (RegKeyLogging.GetValue(ALLOWED_ANY_IMG_SIZE, null) == null) IsAllowedAnyImageSize = IsAllowedAnyImageSize;
            if (RegKeySettings.GetValue(PRINT_PAGE_LAYOUT, null) == null) PrintPageLayout = PrintPageLayout;
            if (RegKeySettings.GetValue(COUNT_OF_HARMONICS_TO_DISPLAY, null) == null) CountOfHarmonics = CountOfHarmonics;

            // miscelanous
            CopySamplesLimit = CopySamplesLimit;
            // These always write, so a numeric string stored by hand becomes a DWord, and a value
            // that cannot be converted throws here.
            Troubleshoot = Troubleshoot;
            FftManualModeEnabled = FftManualModeEnabled;
            MaxFtpSize = MaxFtpSize;
            GridMode = GridMode;
            FileCompression = FileCompression;
            TransparentButtonEnabled = TransparentButtonEnabled;
            PreferredDeviceDetector = PreferredDeviceDetector;
            VerboseProtocolData = VerboseProtocolData;
            VerbosePortData = VerbosePortData;
            TrackingConsent = TrackingConsent;
            PrintDpi = PrintDpi;
            PrintHeaderFontSize = PrintHeaderFontSize;
            PrintTitleFontSize = PrintTitleFontSize;
            PrintTimestampFontSize = PrintTimestampFontSize;
            PrintSubTitleFontSize = PrintSubTitleFontSize;
            PrintDescriptionFontSize = PrintDescriptionFontSize;
            PrintReportTimestampFontSize = PrintReportTimestampFontSize;
            PrintReportDescriptionFontSize = PrintReportDescriptionFontSize;
            PrintFontFamily = PrintFontFamily;
        }

        /// <summary>
        /// The key defaults to Settings, and the value name defaults to the caller's name through
        /// CallerMemberName. Using as gives null for a non-string value instead of throwing, and
        /// defaultValue is returned only when the value is absent.
        /// </summary>
        private string GetString(string defaultValue, RegistryKey key = null, [CallerMemberName] string keyName = null)
        {
            return (key ?? RegKeySettings).GetValue(keyName, defaultValue) as string;
        }

        private void SetString(string value, RegistryKey key = null, [CallerMemberName] string keyName = null)
        {
            (key ?? RegKeySettings).SetValue(keyName, value, RegistryValueKind.String);
        }

        private bool GetBool(bool defaultValue, RegistryKey key = null, [CallerMemberName] string keyName = null)
        {
            // The default is passed on as 1 or 0, so a missing value returns the given default
            // unchanged.
            return GetInt32(defaultValue ? 1 : 0, key, keyName) > 0;
        }

        private void SetBool(bool value, RegistryKey key = null, [CallerMemberName] string keyName = null)
        {
            SetInt32(value ? 1 : 0, key, keyName);
        }

        private int GetInt32(int defaultValue, RegistryKey key = null, [CallerMemberName] string keyName = null)
        {
            // Convert.ToInt32 handles DWord ints and numeric strings. A QWord above the int range
            // throws OverflowException.
            return Convert.ToInt32((key ?? RegKeySettings).GetValue(keyName, defaultValue));
        }

        private void SetInt32(int value, RegistryKey key = null, [CallerMemberName] string keyName = null)
        {
            (key ?? RegKeySettings).SetValue(keyName, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// The struct and IConvertible constraint still admits non-enum types such as int, hence
        /// this runtime check.
        /// </summary>
        private T GetEnum<T>(T defaultValue, RegistryKey key = null, [CallerMemberName] string keyName = null) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
               throw new ArgumentException("T must be an enumerated type");
            }

            string value = GetString(null, key, keyName);

            // Enum.IsDefined with a string matches exact names only. A numeric string such as 2,
            // which TryParse accepts, is therefore still rejected, as are flag combinations and
            // differently cased names. A null value fails TryParse.
            if (Enum.TryParse<T>(value, out var retval) && Enum.IsDefined(typeof(T), value))
            {
                return retval;
            }

            return defaultValue;
        }

        private void SetEnum<T>(T value, RegistryKey key = null, [CallerMemberName] string keyName = null) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
               throw new ArgumentException("T must be an enumerated type");
            }
            // Undefined values, such as a cast from an unlisted number, are rejected before
            // anything is written, so each stored name reads back through GetEnum.
            if (!Enum.IsDefined(typeof(T), value))
            {
                throw new ArgumentException($"invalid value {value} for type {typeof(T)}");
            }

            SetString(value.ToString(), key, keyName);
        }

        private List<string> ReadStrings(RegistryKey key)
        {
            List<string> retVal = new List<string>();
            foreach (var child in key.GetValueNames())
            {
                // Every value in the key must be a string; the cast throws on any other type.
                retVal.Add((string)key.GetValue(child));
            }
            return retVal;
        }

        private void WriteStrings(RegistryKey key, List<string> strings)
        {
            // An empty list skips the delete, so the old values remain and GetHardwareIds keeps
            // returning them.
            if (strings.Count > 0)
            {
                DeleteValues(key);
            }
            int i = 0;
            foreach (var str in strings)
            {
                // Names are two-digit indices 00, 01 and so on up to 99; a longer list continues
                // with 100. Because everything was deleted first, no value from a longer previous
                // list survives.
                key.SetValue((i++).ToString("D2"), str);
            }
        }

        private void DeleteValues(RegistryKey key)
        {
            foreach (var child in key.GetValueNames())
            {
                key.DeleteValue(child);
            }
        }

        private bool IsFullPath(string path)
        {
            try
            {
                // True only for a path that is already absolute and normalized. C:\Data matches
                // itself, while Database resolves against the working directory and differs. A
                // value GetFullPath rejects, such as null, gives false.
                return System.IO.Path.GetFullPath(path).Equals(path);
            }
            catch
            {
                return false;
            }
        }
    }
    #endregion
}
