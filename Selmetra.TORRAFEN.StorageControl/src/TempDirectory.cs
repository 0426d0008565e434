/*
 * Creates numbered scratch directories under a common temp root and removes them again. Create
 * probes subfolders named 0 through 999 and claims the first one that does not exist yet. The
 * returned object deletes its folder on Dispose only when autoDelete was set. DeleteAll clears
 * every file and subfolder under the root, logging each failure and carrying on.
 */
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using System;
using System.IO;
namespace Selmetra.TORRAFEN.StorageControl
{
    internal class TempDirectory : IDisposable
    {
        private readonly ILogger log = Log.ForContext<TempDirectory>();
        static string Root => LocationId.CommonTempFolder;

        // Constructor
        private TempDirectory(string path, bool autoDelete)
        {
            Path = path;
            AutoDelete = autoDelete;
        }

        // Properties
        public bool AutoDelete { get; }
        public string Path { get; }

        public static TempDirectory Create(bool autoDelete = false)
        {
            try
            {
                // Probing stops at the first free number, so with folders 0 and 1 present and 2
                // absent the new folder is Root/2, and numbers freed by deletion are reused.
                for (int i = 0; i < 1000; i++)
                {
                    string path = System.IO.Path.Combine(Root, i.ToString());
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                        return new TempDirectory(path, autoDelete);
                    }
                }
                // Reached only when all 1000 numbered folders exist; the catch below wraps it like
                // any other failure.
                throw new Exception("all positions used");
            }
            catch (Exception ex)
            {
                throw new Exception("can't create temp directory", ex);
            }
        }

        // IDisposable implementation
        public void Dispose()
        {
            if (AutoDelete)
            {
                try
                {
                    // Recursive, so the folder's contents go too; a failure is only logged, so
                    // Dispose does not throw.
                    Directory.Delete(Path, true);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "failed to delete " + Path);
                }
            }
        }

        public static void DeleteAll()
        {
            // A local logger is used because this static method cannot reach the instance field.
            var log = Log.ForContext<TempDirectory>();
            try
            {
                log.Debug("deleting temp directory " + Root);
                if (Directory.Exists(Root))
                {
                    foreach (string f in Directory.GetFiles(Root))
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch (Exception ex) { log.Error(ex, "failed to delete file " + f); }
                    }
                    foreach (string d in Directory.GetDirectories(Root))
                    {
                        // Each entry is tried on its own, so one entry that cannot be deleted does
                        // not stop the rest.
                        try { Directory.Delete(d, true); }
                        catch (Exception ex) { log.Error(ex, "failed to delete directory " + d); }
                    }
                }
            }
            catch (Exception ex) { log.Error(ex, "DeleteAll failed"); }
        }
    }
}
