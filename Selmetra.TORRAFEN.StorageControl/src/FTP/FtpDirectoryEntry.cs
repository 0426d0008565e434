namespace Selmetra.FTP
{
    /// <summary>
    /// One entry of an FTP directory listing.
    /// </summary>
    public class FtpDirectoryEntry
    {
        public string Name { get; set; }

        /// <summary>
        /// Size in bytes; 0 for directories and for listings without details.
        /// </summary>
        public long Size { get; set; }

        public bool IsDirectory { get; set; }
    }
}
