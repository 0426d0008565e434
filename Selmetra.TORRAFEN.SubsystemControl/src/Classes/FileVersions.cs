using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

using System.Diagnostics;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// This class is used for checking file versions in configuration files.
    /// </summary>
    public class FileVersions
    {
        private static ILogger log = BuildingBlocks.Logging.Logger.GetLogger(typeof(FileVersions));

        /// <summary>
        /// List of file names to check.
        /// </summary>
        private static String[] assemblyNames = new[] { "Selmetra.TORRAFEN.Application.exe", 
                                                        "Selmetra.BuildingBlocks.dll",
                                                        "Selmetra.DeviceDriver.dll", 
                                                        "Selmetra.TranslationControl.dll", 
                                                        "Selmetra.TORRAFEN.DatabaseControl.dll",
                                                        "Selmetra.TORRAFEN.SubsystemControl.dll", 
                                                        "Selmetra.TORRAFEN.DeviceManagement.dll",
                                                        "Selmetra.TORRAFEN.UserInterface.dll", 
                                                        "Selmetra.TORRAFEN.StorageControl.dll",
                                                        "C1.WPF.DateTimeEditors.4.dll",
                                                        "C1.WPF.Extended.4.dll",
                                                         "C1.WPF.OutlookBar.4.dll",
                                                        "C1.WPF.Theming.4.dll",
                                                         "C1.WPF.Theming.ExpressionDark.4.dll",
                                                        "C1.WPF.Theming.ExpressionLight.4.dll",
                                                         "GalaSoft.MvvmLight.Extras.WPF4.dll",
                                                        "GalaSoft.MvvmLight.WPF4.dll",
                                                         "log4net.dll",
                                                        "SQLite.Designer.dll",
                                                         "System.Data.SQLite.dll",
                                                        "System.Windows.Interactivity.dll" };

        /// <summary>
        /// Check for a list of libraries if file version number is equal to internal product version number.
        /// </summary>
        /// <param name="enableLog">Should it be logge in log file.</param>
        public static bool CheckVersionNumbers(bool enableLog = false)
        {
            var result = true;
            for (int i = 0; i < assemblyNames.Length; i++)
            {
                string msg;
                try
                {
                    // Names are relative, so they are resolved against the application's base
                    // directory, not the process's current directory.
                    var vInfo = FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyNames[i]));
                    // The message passed to the assertion still describes a missing version
                    // resource.
                    Assert.NotNull(vInfo, "VersionInfo not available");

                    msg = $"{assemblyNames[i]}: File version: {vInfo.FileVersion} - Product version: {vInfo.ProductVersion}";
                    // Found files are logged only when enableLog is set, but missing files are
                    // always logged as errors.
                    if (enableLog) log.Info(msg);
                }
                catch (System.IO.FileNotFoundException)
                {
                    msg = $"{assemblyNames[i]}: File not found!";
                    log.Error(msg);
                    // Every name is checked even after a failure, so one call logs all missing
                    // files. Versions are only logged, never compared, so the result is false only
                    // when a file is missing.
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes assembly information in logs.
        /// </summary>
        public static void LogAllVersionNumbers()
        {
            // The boolean result is discarded, so callers learn of missing files only from the
            // error log.
            CheckVersionNumbers(true);
        }
    }
}
