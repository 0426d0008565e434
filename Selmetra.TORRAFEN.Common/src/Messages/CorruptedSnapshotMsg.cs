namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// Sent on the default messenger when a stored snapshot's data can't be read.
    /// </summary>
    public class CorruptedSnapshotMsg
    {
    }
}
