/*
 * Builds a diagnostic ZIP at a path the user picks in a save dialog. The archive holds an optional
 * description.txt, a copy of every file in the log directory under log/, reg.txt with a recursive
 * dump of three registry keys, and fs.txt with attributes and open-for-read/write probes for files
 * in three application directories. Progress is reported by bytes of log data copied. Any
 * exception, including cancellation or a dismissed dialog, deletes the partly written archive and
 * is rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Microsoft.Win32;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class ShareLogFiles
    {
        public static async Task Run(IProgressSet progressCallback, CancellationToken cancel, string description = null)
        {
            string outputFilePath = null;
            try
            {
                // A null path means the dialog was not confirmed. Throwing
                // OperationCanceledException lets callers treat it like a cancel. outputFilePath
                // is still null here, so the catch below deletes nothing.
                outputFilePath = GetOutputFilePath();
                if (outputFilePath == null)
                    throw new OperationCanceledException();

                // Only files directly in the log directory are included. The array lets the same
                // set be used for the byte total and for the copy loop.
                FileInfo[] logFiles = new DirectoryInfo(AppSettings.AppSettings.AppRegistryEntries.LogFilePath)
                    .EnumerateFiles()
                    .ToArray();

                // Total is the sum of all log file lengths, and Processed grows by each chunk
                // read.
                var progress = new ProgressCalculator
                {
                    Total = logFiles.Sum(b => b.Length)
                };

                // One 65535-byte buffer is reused for every file.
                byte[] buf = new byte[0xffff];
                // FileMode.Create overwrites a file that already exists at the chosen path.
                using (var zipStream = File.Open(outputFilePath, FileMode.Create))
                using (var zipArchive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    // Only a null description skips this entry; an empty string still creates
                    // description.txt.
                    if (description != null)
                    {
                        ZipArchiveEntry settingsEntry = zipArchive.CreateEntry("description.txt");
                        using (var descStream = settingsEntry.Open())
                        using (var descWriter = new StreamWriter(descStream))
                            await descWriter.WriteAsync(description);
                    }

                    // An explicit directory entry; the trailing slash marks it as a folder inside
                    // the archive.
                    zipArchive.CreateEntry("log/");

                    foreach (var fileInfo in logFiles)
                    {
                        ZipArchiveEntry settingsEntry = zipArchive.CreateEntry($"log/{fileInfo.Name}");
                        using (Stream descStream = settingsEntry.Open())
                        using (var fileStream = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            int count;
                            // Progress is reported after every read, including the final read of 0
                            // bytes that ends the loop and writes nothing. The token is passed to
                            // both the read and the write, so cancelling throws here and reaches
                            // the catch.
                            do
                            {
                                count = await fileStream.ReadAsync(buf, 0, buf.Length, cancel);
                                progress.Processed += count;
                                progressCallback?.SetProgress(progress.Progress);
                                await descStream.WriteAsync(buf, 0, count, cancel);
                            } while (count > 0);
                        }
                    }
                    
                    // These dumps take no token, so cancelling does not interrupt them.
                    await ShareRegistry(zipArchive);
                    await ShareFileSystem(zipArchive);
                }
            }
            catch
            {
                // The using blocks have already closed the archive and file stream by the time
                // this runs, so the file is no longer held open by this method when it is deleted.
                if (outputFilePath != null)
                    CatchException.Invoke(() => File.Delete(outputFilePath));

                throw;
            }
        }

        /// <summary>
        /// Prefixes lines with "!!! " and appends the exception text in parentheses. A call with
        /// message "x" and an error gives "!!! x (&lt;exception text&gt;) ".
        /// </summary>
        private static async Task WriteError(string message, TextWriter stream, Exception error = null)
        {
            string s = $"!!! {message}";
            if (error != null)
                s += $" ({error}) ";

            await stream.WriteLineAsync(s);
        }
        /// <summary>
        /// Writes a heading line followed by a directory listing for each of the three
        /// registry-provided directories.
        /// </summary>
        private static async Task ShareFileSystem(ZipArchive zipArchive)
        {
            AppRegistryEntries reg = AppSettings.AppSettings.AppRegistryEntries;

            ZipArchiveEntry settingsEntry = zipArchive.CreateEntry("fs.txt");
            using (Stream entryStream = settingsEntry.Open())
            using (var writer = new StreamWriter(entryStream))
            {
                await writer.WriteLineAsync("DatabaseDir");
                await ShareFileSystemDirectory(reg.GetDatabaseDir, writer);

                await writer.WriteLineAsync("TempDir");
                await ShareFileSystemDirectory(reg.GetTempDir, writer);

                await writer.WriteLineAsync("CommonDataDir");
                await ShareFileSystemDirectory(reg.GetCommonDataDir, writer);
            }
        }
        /// <summary>
        /// Writes seven tab-indented properties. It is also used on directory paths, where Exists
        /// reports false, as the line's own text notes.
        /// </summary>
        private static async Task Share(FileInfo fi, StreamWriter writer)
        {
            await writer.WriteLineAsync("\tFullName = " + fi.FullName);
            await writer.WriteLineAsync($"\tCreationTimeUtc = {fi.CreationTimeUtc}");
            await writer.WriteLineAsync($"\tLastAccessTimeUtc = {fi.LastAccessTimeUtc}");
            await writer.WriteLineAsync($"\tLastWriteTimeUtc = {fi.LastWriteTimeUtc}");
            await writer.WriteLineAsync($"\tIsReadOnly = {fi.IsReadOnly}");
            await writer.WriteLineAsync($"\tAttributes = {fi.Attributes}");
            await writer.WriteLineAsync($"\tExists = {fi.Exists} (always false for dirs)");
        }
        /// <summary>
        /// The read and write probes each open and immediately close the file, and a failure in one
        /// is recorded without skipping the other. FileMode.Open neither creates nor truncates the
        /// file. The outer catch records any other failure under the file's path.
        /// </summary>
        private static async Task ShareFileSystemFile(string path, StreamWriter writer)
        {
            try
            {
                await writer.WriteLineAsync("file: " + path);
                await Share(new FileInfo(path), writer);

                await writer.WriteAsync("\tOpen for read: ");
                try
                {
                    using (var f = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        await writer.WriteLineAsync("success");
                    }
                }
                catch (Exception err)
                {
                    await writer.WriteLineAsync("failure");
                    await WriteError(string.Empty, writer, err);
                }

                await writer.WriteAsync("\tOpen for write: ");
                try
                {
                    using (var f = File.Open(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                    {
                        await writer.WriteLineAsync("success");
                    }
                }
                catch (Exception err)
                {
                    await writer.WriteLineAsync("failure");
                    await WriteError(string.Empty, writer, err);
                }
            }
            catch (Exception ex)
            {
                await WriteError(path, writer, ex);
            }
        }
        /// <summary>
        /// Failures are written into fs.txt instead of being thrown, so a missing or unreadable
        /// directory does not stop the later sections. A failure in Share is wrapped with "dir
        /// &lt;path&gt;" for context. Only files directly in the directory are listed.
        /// </summary>
        private static async Task ShareFileSystemDirectory(string path, StreamWriter writer)
        {
            try
            {
                await writer.WriteLineAsync("dir: " + path);

                try
                {
                    await Share(new FileInfo(path), writer);
                }
                catch (Exception ex)
                {
                    throw new Exception("dir " + path, ex);
                }

                foreach (string file in Directory.EnumerateFiles(path))
                    await ShareFileSystemFile(file, writer);
            }
            catch (Exception ex)
            {
                await WriteError(path, writer, ex);
            }
        }

        /// <summary>
        /// If the registry entries object is null, reg.txt gets one error line and nothing else.
        /// Each null key gets its own error line and the rest are still dumped.
        /// </summary>
        private static async Task ShareRegistry(ZipArchive zipArchive)
        {
            AppRegistryEntries e = AppSettings.AppSettings.AppRegistryEntries;

            ZipArchiveEntry settingsEntry = zipArchive.CreateEntry("reg.txt");
            using (Stream zipStream = settingsEntry.Open())
            using (var writer = new StreamWriter(zipStream))
            {
                if (e == null)
                {
                    await WriteError("AppSettings.AppSettings.AppRegistryEntries is null", writer);
                    return;
                }

                var items = new[]
                {
                    (e.RegKeySettings, "RegKeySettings"),
                    (e.RegKeyLogging, "RegKeyLogging"),
                    (e.RegKeyHardwareIds, "RegKeyHardwareIds"),
                };

                foreach (var tuple in items)
                {
                    RegistryKey key = tuple.Item1;
                    string keyName = tuple.Item2;

                    if (key != null)
                        await ShareKey(key, writer);
                    else
                        await WriteError($"{keyName} is null", writer);
                }
            }
        }

        /// <summary>
        /// Dumps a key depth-first: its bracketed name, then its values sorted by name, then each
        /// subkey in turn. A value that fails to read becomes an error line. A subkey that cannot
        /// be opened is reported and skipped. Each opened subkey is disposed after its own dump
        /// finishes.
        /// </summary>
        private static async Task ShareKey(RegistryKey key, StreamWriter writer)
        {
            await writer.WriteLineAsync("[" + key.Name + "]");

            string[] valueNames = key.GetValueNames().OrderBy(b => b).ToArray();
            foreach (string valName in valueNames)
            {
                try
                {
                    RegistryValueKind kind = key.GetValueKind(valName);
                    object val = key.GetValue(valName);
                    await writer.WriteLineAsync($"\t{valName} = {val} ({kind})");
                }
                catch (Exception e)
                {
                    await WriteError($"exporting value {valName} failed with {e}", writer);
                }
            }

            string[] subKeys = key.GetSubKeyNames();
            foreach (string subKeyName in subKeys)
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                {
                    if (subKey == null)
                    {
                        await WriteError("can't open " + key.Name + @"\" + subKeyName, writer);
                        continue;
                    }

                    await ShareKey(subKey, writer);
                }
            }
        }

        /// <summary>
        /// Suggests a file name made from the current time, with colons replaced by hyphens because
        /// Windows file names cannot contain colons. Returns null unless the dialog ends with OK.
        /// </summary>
        [SuppressMessage("ReSharper", "LocalizableElement")]
        private static string GetOutputFilePath()
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog
            {
                FileName = DateTime.Now.ToIsoDateTimeString(false).Replace(":", "-") + ".zip",
                Filter = "ZIP (*.zip) | *.zip"
            })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    return dialog.FileName;
            }

            return null;
        }
    }
}
