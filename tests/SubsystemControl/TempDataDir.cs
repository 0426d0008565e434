/*
 * Creates a uniquely named temporary folder and points the settings registry's DataDir at it, so
 * tests read and write Settings.xml there and not in the real data folder. The constructor records
 * the raw DataDir and Lang values before changing anything. Dispose writes those values back,
 * deletes any value that was absent, and then removes the folder with its contents.
 */
using System;
using System.IO;
using Selmetra.TORRAFEN.AppSettings;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// Points the registry's DataDir (where Settings.xml lives) at a new temporary folder; Dispose puts
    /// DataDir and the language back as they were.
    /// </summary>
    internal sealed class TempDataDir : IDisposable
    {
        /// <summary>
        /// Raw registry value taken before the change; null means the value did not exist.
        /// </summary>
        private readonly object dataDir;
        private readonly object language;

        public TempDataDir()
        {
            // Settings must be initialised before RegKeySettings is read.
            AppSettings.InitializeSettings();
            var key = AppSettings.AppRegistryEntries.RegKeySettings;
            dataDir = key.GetValue("DataDir");
            language = key.GetValue("Lang");
            Directory.CreateDirectory(Folder);
            AppSettings.AppRegistryEntries.DataDir = Folder;
        }

        /// <summary>
        /// The property initializer runs before the constructor body, so Folder is already set when
        /// the constructor creates and assigns it.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "torrafen-data-" + Guid.NewGuid());

        public void Dispose()
        {
            var key = AppSettings.AppRegistryEntries.RegKeySettings;
            foreach (var (name, value) in new[] { ("DataDir", dataDir), ("Lang", language) })
            {
                // A value that was absent is removed; false means a missing value does not throw.
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
            Directory.Delete(Folder, true);
        }
    }
}
