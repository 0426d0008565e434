namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// A download from the instrument failed.
    /// </summary>
    public class DownloadFailedMsg
    {
    }
}
