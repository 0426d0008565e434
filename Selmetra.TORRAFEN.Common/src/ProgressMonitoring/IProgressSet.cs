namespace Selmetra.TORRAFEN.Common.ProgressMonitoring
{
    /// <summary>
    /// One segment of a progress monitor, filled by its owner: SetProgress with a fraction 0..1,
    /// or Start and Complete for a segment with an expected duration.
    /// </summary>
    public interface IProgressSet
    {
        void SetProgress(float progress);
        void Start();
        void Complete();
    }
}
