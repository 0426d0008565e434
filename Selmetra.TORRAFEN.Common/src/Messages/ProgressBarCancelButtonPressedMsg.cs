namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// Sent on the default messenger when the cancel button of the progress bar is pressed.
    /// </summary>
    public class ProgressBarCancelButtonPressedMsg
    {
    }
}
