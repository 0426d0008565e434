namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// Sent on the default messenger when a download from the instrument failed.
    /// </summary>
    public class DownloadFailedMsg
    {
    }
}
