/*
 * Extracts a zip archive into a directory, with progress reporting and cancellation. Execute first
 * checks that every entry path resolves inside the target directory. It then records each entry's
 * uncompressed size and extracts all entries, silently overwriting existing files.
 * Extract-progress events update per-entry byte counts, which Progress sums. Any failure other
 * than cancellation is logged and returns false, while cancellation propagates as
 * OperationCanceledException.
 */
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.Logger;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;


namespace Selmetra.TORRAFEN.StorageControl.Classes.Zip
{
    public class FileUnzipper
    {
        private readonly ILogger log = Log.ForContext<FileUnzipper>();

        private readonly string filePath;
        private readonly string directory;

        private readonly CancellationToken cancellation;

        private readonly List<ZipEntryItem> items = new List<ZipEntryItem>();

        public FileUnzipper(string filePath, string directory, CancellationToken cancellation)
        {
            this.filePath = filePath;
            this.directory = directory;

            this.cancellation = cancellation;
        }

        public bool Execute()
        {
            try
            {
                using ZipFile zipFile = ZipFile.Read(filePath);

                // All entries are checked before anything is written, so one bad path stops the
                // whole extraction and no file is extracted.
                foreach (ZipEntry entry in zipFile.Entries)
                {
                    EnsureWithinDirectory(directory, entry);
                }

                items.AddRange(zipFile.Entries.Select(a => new ZipEntryItem(a)));

                zipFile.ExtractProgress += OnExtractProgress;
                zipFile.ExtractAll(directory, ExtractExistingFileAction.OverwriteSilently);

                if (cancellation.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                return true;
            } catch (OperationCanceledException)
            {
                throw;
            } catch (Exception e)
            {
                log.Error(e, "open failed");
                return false;
            }
        }

        private static void EnsureWithinDirectory(string directory, ZipEntry entry)
        {
            // An empty directory means the current directory. Trailing separators are trimmed so
            // the prefix below has exactly one.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string basePrefix = baseDir + Path.DirectorySeparatorChar;
            // Leading slashes are stripped so a rooted entry name is combined with the base rather
            // than replacing it. For example, "/a/b.txt" under C:\out resolves to C:\out\a\b.txt.
            string target = Path.GetFullPath(Path.Combine(basePrefix, entry.FileName.TrimStart('/', '\\')));
            // Comparing against the prefix with its trailing separator stops C:\outside\x from
            // passing as inside C:\out. An entry such as "../x.txt" resolves to C:\x.txt and is
            // rejected. The equality test lets an entry that resolves to the directory itself
            // pass.
            if (!target.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(target, baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"entry '{entry.FileName}' lies outside the target directory");
            }
        }

        private void OnExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Events with no matching entry, such as those with a null CurrentEntry, match nothing
            // and are skipped.
            ZipEntryItem item = items.SingleOrDefault(a => a.IsMatch(e));
            item?.Update(e);

            if (cancellation.IsCancellationRequested)
            {
                e.Cancel = true;
            }
        }

        public float Progress => new ProgressCalculator(items.Sum(a => a.Progress.Total), items.Sum(a => a.Progress.Processed)).Progress;

        private class ZipEntryItem
        {
            public readonly ProgressCalculator Progress;

            private readonly ZipEntry entry;

            public ZipEntryItem(ZipEntry entry)
            {
                this.entry = entry;
                Progress = new ProgressCalculator(entry.UncompressedSize);
            }

            public bool IsMatch(ExtractProgressEventArgs e) => ReferenceEquals(entry, e.CurrentEntry);

            public void Update(ExtractProgressEventArgs e)
            {
                // The processed count only moves upward, so a lower byte count in a later event
                // does not reduce progress.
                if (e.BytesTransferred > Progress.Processed)
                {
                    Progress.Processed = e.BytesTransferred;
                }
            }
        }
    }
}
