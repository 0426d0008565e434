/*
 * Checks the error report that LogFileProvider.SaveErrorReport writes: with the registry pointing
 * DataDir at a temporary folder holding two log files, one call must create Logfiles\Errors with
 * exactly one dated folder holding a copy of each log. The registry value is put back, or removed
 * if it was absent, and the folder is deleted even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Selmetra.TORRAFEN.Application;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The error report the program keeps when a fatal error ends it (App.OnExitApplication): the log files
    /// copied into Logfiles\Errors\&lt;date&gt;.
    /// </summary>
    public class ErrorReportTests
    {
        /// <summary>Where LocationID finds the data folder the Logfiles folder lies in.</summary>
        private const string DataPathKey = @"HKEY_CURRENT_USER\SOFTWARE\Selmetra\SelmetraView2\DataPath";

        [Fact]
        public void TheErrorReportKeepsACopyOfEveryLogFile()
        {
            // A fresh GUID-named folder keeps runs from seeing each other's reports.
            var data = Path.Combine(Path.GetTempPath(), "torrafen-report-" + Guid.NewGuid());
            var logs = Directory.CreateDirectory(Path.Combine(data, "Logfiles")).FullName;
            File.WriteAllText(Path.Combine(logs, "logfile.log"), "started");
            File.WriteAllText(Path.Combine(logs, "logfile.log.1"), "fatal error");
            // Registry.GetValue returns null when the key or the value is missing, which the
            // finally block uses to tell "restore" from "remove".
            var before = Registry.GetValue(DataPathKey, "DataDir", null);
            Registry.SetValue(DataPathKey, "DataDir", data);
            try
            {
                // Taken before the call, so the expected folder name uses the same day the report
                // is written on.
                var now = DateTime.Now;
                LogFileProvider.SaveErrorReport();

                var folder = Assert.Single(Directory.GetDirectories(Path.Combine(logs, "Errors")));
                // The folder name is not zero-padded: 6 May 2024 gives "2024-5-6".
                Assert.Equal($"{now.Year}-{now.Month}-{now.Day}", Path.GetFileName(folder));
                var copies = Directory.GetFiles(folder).OrderBy(f => f).ToArray();
                Assert.Equal(2, copies.Length);
                Assert.Matches(@"^ErrorReport_\d\d\.\d\d\.\d\d\.log$", Path.GetFileName(copies[0]));
                // The second copy carries the first one's time stamp plus "_1", e.g.
                // ErrorReport_07.08.09.log and ErrorReport_07.08.09_1.log.
                Assert.Equal(Path.GetFileNameWithoutExtension(copies[0]) + "_1.log", Path.GetFileName(copies[1]));
                // Contents are compared after sorting, so the test does not depend on which log
                // went into which copy.
                Assert.Equal(new[] { "fatal error", "started" }, copies.Select(File.ReadAllText).OrderBy(t => t));
            }
            finally
            {
                if (before == null)
                    Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Selmetra\SelmetraView2\DataPath", true)?.DeleteValue("DataDir", false);
                else
                    Registry.SetValue(DataPathKey, "DataDir", before);
                Directory.Delete(data, true);
            }
        }
    }
}
