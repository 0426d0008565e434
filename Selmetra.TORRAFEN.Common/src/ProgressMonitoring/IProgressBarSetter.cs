namespace Selmetra.TORRAFEN.Common.ProgressMonitoring
{
    /// <summary>
    /// Shows an overall progress fraction (0..1) to the user and hides it again.
    /// </summary>
    public interface IProgressBarSetter
    {
        void Show(float progress);
        void Hide();
    }
}
