namespace Selmetra.TORRAFEN.Common.ProgressMonitoring
{
    /// <summary>
    /// Progress as processed against total units (bytes, samples); 0 while the total is 0.
    /// </summary>
    public class ProgressCalculator
    {
        public ProgressCalculator()
        {
        }

        public ProgressCalculator(long total, long processed = 0)
        {
            Total = total;
            Processed = processed;
        }

        public long Total { get; set; }
        public long Processed { get; set; }

        public float Progress => Total > 0 ? (float)Processed / Total : 0f;
    }
}
