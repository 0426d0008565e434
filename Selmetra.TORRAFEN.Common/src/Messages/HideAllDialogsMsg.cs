namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// Sent on the default messenger to close every dialog that is open.
    /// </summary>
    public class HideAllDialogsMsg
    {
    }
}
