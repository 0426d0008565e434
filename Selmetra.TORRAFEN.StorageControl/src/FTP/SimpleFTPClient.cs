using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.FTP
{
    /// <summary>
    /// A small FTP client over FtpWebRequest. Host is the server address with its scheme, e.g.
    /// "ftp://192.168.1.10"; remote paths start at the server's root, e.g. "/wave1/3/file.fvr".
    /// Each call opens its own request; the working directory (CWD) is kept here, and relative
    /// paths are taken from it.
    /// </summary>
    public class SimpleFTPClient
    {
        private readonly ILogger log = Log.ForContext<SimpleFTPClient>();
        private volatile bool isDownloading;
        private long downloadCounter;

        public string Host { get; set; }

        /// <summary>
        /// Empty or null logs in anonymously.
        /// </summary>
        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// End of the file names RetrieveFiles returns, e.g. ".fvr"; empty or null takes every file.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Read and write timeout of the data transfers, in milliseconds.
        /// </summary>
        public int TimeoutRW { get; set; } = 30000;

        /// <summary>
        /// The working directory, "/" at first.
        /// </summary>
        public string CWD { get; private set; } = "/";

        /// <summary>
        /// Bytes received since it was last set, counted while a download runs.
        /// </summary>
        public long DownloadCounter
        {
            get => Interlocked.Read(ref downloadCounter);
            set => Interlocked.Exchange(ref downloadCounter, value);
        }

        /// <summary>
        /// True while the download started by StartDownloadDirectory runs.
        /// </summary>
        public bool IsDownloading => isDownloading;

        /// <summary>
        /// Whether the last directory download fetched every file.
        /// </summary>
        public bool DownloadWasSucessfull { get; private set; }

        /// <summary>
        /// The error that ended the last failed directory download.
        /// </summary>
        public Exception LastError { get; private set; }

        /// <summary>
        /// Makes path the working directory; throws when it can't be listed (e.g. it does not exist,
        /// or the login is refused).
        /// </summary>
        public void ChangeDirectory(string path)
        {
            string dir = ToDirectory(ToAbsolute(path));
            ListNames(dir);
            CWD = dir;
        }

        /// <summary>
        /// The entries of the working directory: with details, their sizes and which are
        /// directories; without, their names only.
        /// </summary>
        public List<FtpDirectoryEntry> ListDirectory(bool details)
        {
            return details ? ListDetails(CWD) : ListNames(CWD).Select(a => new FtpDirectoryEntry { Name = a }).ToList();
        }

        /// <summary>
        /// Downloads remotePath into localFolder as localFileName. Returns false if that fails; the
        /// failure is logged unless failureExpected says it is no error (an optional file).
        /// </summary>
        public bool DownloadFile(string localFolder, string localFileName, string remotePath, bool failureExpected)
        {
            try
            {
                Download(ToAbsolute(remotePath), Path.Combine(localFolder, localFileName));
                return true;
            }
            catch (Exception e)
            {
                if (!failureExpected)
                {
                    log.Warning(e, "FTP download of " + remotePath + " failed");
                }

                return false;
            }
        }

        /// <summary>
        /// The text of a remote file; throws if it can't be read.
        /// </summary>
        public string LoadTextFile(string remotePath)
        {
            using (var response = Open(ToAbsolute(remotePath), WebRequestMethods.Ftp.DownloadFile))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Sum of the sizes of the files in a remote folder; 0 if it can't be listed.
        /// </summary>
        public long GetDirectorySize(string remoteFolder)
        {
            try
            {
                return ListDetails(ToDirectory(ToAbsolute(remoteFolder))).Where(a => !a.IsDirectory).Sum(a => a.Size);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Paths of the files below folder (and its subfolders when recursive) whose names end
        /// with Filter, e.g. "/wave1/3/meterrecord.fvr"; null if the folder can't be listed.
        /// </summary>
        public List<string> RetrieveFiles(string folder, bool recursive)
        {
            try
            {
                var result = new List<string>();
                CollectFiles(ToDirectory(ToAbsolute(folder)), recursive, result);
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads the named files of remoteFolder (all its files when files is null) into
        /// localFolder, on the calling thread. Sets DownloadWasSucessfull and LastError.
        /// </summary>
        public void DownloadDirectoryFiles(string localFolder, string remoteFolder, List<string> files)
        {
            try
            {
                string dir = ToDirectory(ToAbsolute(remoteFolder));
                var names = files ?? ListDetails(dir).Where(a => !a.IsDirectory).Select(a => a.Name).ToList();

                Directory.CreateDirectory(localFolder);
                foreach (var name in names)
                {
                    Download(dir + name, Path.Combine(localFolder, name));
                }

                LastError = null;
                DownloadWasSucessfull = true;
            }
            catch (Exception e)
            {
                LastError = e;
                DownloadWasSucessfull = false;
            }
        }

        /// <summary>
        /// Starts DownloadDirectoryFiles on a background thread; IsDownloading stays true until it
        /// ends.
        /// </summary>
        public void StartDownloadDirectory(string localFolder, string remoteFolder, List<string> files)
        {
            DownloadWasSucessfull = false;
            isDownloading = true;
            var thread = new Thread(() =>
            {
                try
                {
                    DownloadDirectoryFiles(localFolder, remoteFolder, files);
                }
                finally
                {
                    isDownloading = false;
                }
            })
            {
                IsBackground = true,
                Name = "FTP download"
            };
            thread.Start();
        }

        private void CollectFiles(string dir, bool recursive, List<string> result)
        {
            foreach (var entry in ListDetails(dir))
            {
                if (entry.IsDirectory)
                {
                    if (recursive)
                    {
                        CollectFiles(dir + entry.Name + "/", true, result);
                    }
                }
                else if (string.IsNullOrEmpty(Filter) || entry.Name.EndsWith(Filter, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(dir + entry.Name);
                }
            }
        }

        private void Download(string remotePath, string localPath)
        {
            using (var response = Open(remotePath, WebRequestMethods.Ftp.DownloadFile))
            using (var stream = response.GetResponseStream())
            using (var file = File.Create(localPath))
            {
                var buffer = new byte[65536];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, count);
                    Interlocked.Add(ref downloadCounter, count);
                }
            }
        }

        private List<string> ListNames(string dir)
        {
            var result = new List<string>();
            using (var response = Open(dir, WebRequestMethods.Ftp.ListDirectory))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        // Some servers answer with paths; only the name is kept.
                        result.Add(line.Substring(line.LastIndexOf('/') + 1));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a Unix style listing, e.g. "-rw-r--r--  1 ftp ftp  7200 Mar 04 09:05 chA-mr-0001".
        /// </summary>
        private List<FtpDirectoryEntry> ListDetails(string dir)
        {
            var result = new List<FtpDirectoryEntry>();
            using (var response = Open(dir, WebRequestMethods.Ftp.ListDirectoryDetails))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 9 || parts[8] == "." || parts[8] == "..")
                    {
                        continue;
                    }

                    long.TryParse(parts[4], out long size);
                    result.Add(new FtpDirectoryEntry
                    {
                        Name = parts[8],
                        Size = size,
                        IsDirectory = line.StartsWith("d")
                    });
                }
            }

            return result;
        }

        private FtpWebResponse Open(string path, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(new Uri(Host.TrimEnd('/') + path));
            request.Method = method;
            request.UseBinary = true;
            request.KeepAlive = false;
            request.ReadWriteTimeout = TimeoutRW;
            if (!string.IsNullOrEmpty(Username))
            {
                request.Credentials = new NetworkCredential(Username, Password ?? string.Empty);
            }

            return (FtpWebResponse)request.GetResponse();
        }

        private string ToAbsolute(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return CWD;
            }

            path = path.Replace('\\', '/');
            return path.StartsWith("/") ? path : CWD + path;
        }

        private static string ToDirectory(string path) => path.EndsWith("/") ? path : path + "/";
    }
}
