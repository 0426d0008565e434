/*
 * Packs the files directly inside a directory into one zip archive, and reports progress and
 * honours cancellation while doing so. Execute deletes any existing archive and adds each file at
 * the archive root, recording its size. It then saves the archive, and during the save DotNetZip's
 * save-progress event updates each entry's byte count. Progress sums those counts against the
 * recorded sizes. On cancellation the event stops the save, and Execute then throws
 * OperationCanceledException.
 */
using Selmetra.TORRAFEN.Common.ProgressMonitoring;

using Ionic.Zip;
using Ionic.Zlib;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;


namespace Selmetra.TORRAFEN.StorageControl.Classes.Zip
{
    internal class DirectoryZipper
    {
        private readonly string directory;
        private readonly string file;

        private readonly CancellationToken cancellation;

        private readonly List<ZipEntryItem> items = new List<ZipEntryItem>();

        public DirectoryZipper(string directory, string file, CancellationToken cancellation)
        {
            this.directory = directory;
            this.file = file;

            this.cancellation = cancellation;
        }

        public void Execute()
        {
            // Clearing items makes Progress start from zero on each run.
            items.Clear();

            // File.Delete does not throw for a missing file, so this only removes an archive left
            // from an earlier run.
            File.Delete(file);

            using (var zipFile = new ZipFile(file))
            {
                zipFile.CompressionLevel = GetCompressionLevel();
                zipFile.SaveProgress += OnSaveProgress;

                // Directory.GetFiles without options lists only top-level files, so subdirectories
                // are not included.
                foreach (var path in Directory.GetFiles(directory))
                {
                    // The archive path "\" places every entry at the archive root.
                    ZipEntry entry = zipFile.AddFile(path, @"\");
                    long total = new FileInfo(path).Length;
                    items.Add(new ZipEntryItem(entry, total));
                }

                zipFile.Save();

                // A cancelled save returns without an error, so cancellation has to be turned into
                // an exception here.
                if (cancellation.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        private void OnSaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (e.BytesTransferred > 0)
            {
                ZipEntry entry = e.CurrentEntry;

                if (entry is not null)
                {
                    // Single matches by reference; every entry passed by the event was added in
                    // Execute, so exactly one item is expected.
                    ZipEntryItem item = items.Single(a => ReferenceEquals(a.Entry, entry));
                    item.Progress.Processed = e.BytesTransferred;
                }
            }

            if (cancellation.IsCancellationRequested)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Sums all entries' bytes processed against their total uncompressed size.
        /// </summary>
        public float Progress => new ProgressCalculator(items.Sum(a => a.Progress.Total), items.Sum(a => a.Progress.Processed)).Progress;

        private static CompressionLevel GetCompressionLevel()
        {
            CompressionLevel result;
            switch (AppSettings.AppSettings.AppRegistryEntries.FileCompression)
            {
                case AppSettings.CompressionLevel.None:
                    result = CompressionLevel.None;
                    break;

                case AppSettings.CompressionLevel.BestSpeed:
                    result = CompressionLevel.BestSpeed;
                    break;

                case AppSettings.CompressionLevel.BestCompression:
                    result = CompressionLevel.BestCompression;
                    break;

                default:
                    // A compression setting without a mapping throws before the archive is
                    // created.
                    throw new ArgumentOutOfRangeException();
            }
            return result;
        }

        private class ZipEntryItem
        {
            public readonly ProgressCalculator Progress;

            public readonly ZipEntry Entry;

            public ZipEntryItem(ZipEntry entry, long uncompressedFileSize)
            {
                Entry = entry;
                Progress = new ProgressCalculator(uncompressedFileSize);
            }
        }
    }
}
