using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace Selmetra.TORRAFEN.AppSettings
{
    public enum CompressionLevel
    {
        None = 0,
        BestSpeed,
        BestCompression
    }

    public static class AppSettings
    {
        /// <summary>
        ///  Reads the SelmetraViewVersion from the executing assembly;
        ///  create the AppFullVersion combining SelmetraView with CodeSourcesRevision
        /// </summary>
        public static void InitializeSettings()
        {
            string productVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            // Drop the last component of the file version
            SelmetraViewVersion = productVersion.Substring(0, productVersion.LastIndexOf(Convert.ToChar(".", CultureInfo.InvariantCulture)));
            string strSvnRev = CodeSourcesRevision.CommitDate.ToString(CultureInfo.CurrentCulture) + "  CR[" + CodeSourcesRevision.Revision.ToString() +
                "/" + CodeSourcesRevision.Modifier + "]";
            AppFullVersion = productVersion + "  " + strSvnRev;
            AppRegistryEntries = new AppRegistryEntries(SelmetraViewVersion, true);
        }

        /// <summary>
        /// Recovers the version info of this assembly
        /// </summary>
        /// <value>Returns the file version of the executing assembly without its last component</value>
        public static string SelmetraViewVersion { get; private set; }

        public static string AppFullVersion { get; private set; }

        public static bool IsLoggingOk { get; set; } = false;

        public static string LogFileName { get; set; }

        public static string AppGuiName =>
            /*
            * Do not change this to a constant, as we need to take c#'s static string
            * interning into account.
            */
            "SelmetraView 2 ScopeMeter";

        public static AppRegistryEntries AppRegistryEntries { get; private set; }

        public static bool IsDebug()
        {
#if DEBUG
            return true;
#else
            return false;
#endif
        }

    }

    internal static class CodeSourcesRevision
    {
        /// <summary>
        /// SelmetraView full revision
        /// </summary>
        internal static string Revision
        {
            get
            {
                return "68541c5";
            }
        }

        /// <summary>
        /// SelmetraView commit date
        /// </summary>
        internal static DateTime CommitDate
        {
            get
            {
                DateTime currentTime = DateTime.Now;
                if (!string.IsNullOrEmpty(" 2022-05-03 20:16:33 +0200"))
                {
                    currentTime = DateTime.Parse(" 2022-05-03 20:16:33 +0200", CultureInfo.CurrentCulture);
                }

                return currentTime;
            }
        }

        /// <summary>
        /// The modification state of the source
        /// </summary>
        internal static string Modifier
        {
            get
            {
                return "";
            }
        }
    }
}
