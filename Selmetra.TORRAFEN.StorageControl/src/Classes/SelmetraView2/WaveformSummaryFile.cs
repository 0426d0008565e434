/*
 * Writes and reads a WaveformSummary as indented JSON with Newtonsoft.Json, one whole file at a
 * time.
 */
namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using System;
    using System.IO;
    using System.Threading;
    using Newtonsoft.Json;

    /// <summary>
    /// Stores a WaveformSummary as JSON text (fields and properties).
    /// </summary>
    internal static class WaveformSummaryFile
    {
        public static void Save(WaveformSummary summary, string filePath, CancellationToken cancellation)
        {
            // Cancellation is checked once, before writing, so a cancel stops the save before the
            // file is touched.
            if (cancellation.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            File.WriteAllText(filePath, JsonConvert.SerializeObject(summary, Formatting.Indented));
        }

        public static WaveformSummary Load(string filePath)
        {
            // Load takes no token and can't be cancelled.
            return JsonConvert.DeserializeObject<WaveformSummary>(File.ReadAllText(filePath));
        }
    }
}
