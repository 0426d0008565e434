using System;

namespace Selmetra.TORRAFEN.Common.ProgressMonitoring
{
    /// <summary>
    /// Splits a progress bar into segments. A segment with a size takes that fraction of the whole;
    /// segments without a size share what the sized ones leave.
    /// </summary>
    public interface IProgressConfigurator
    {
        IProgressSet AddSegment();
        IProgressSet AddSegment(ProgressSegmentSize size);
        /// <summary>
        /// The getter is read whenever the progress is shown; without a getter the segment is set
        /// through the returned IProgressSet.
        /// </summary>
        IProgressSet AddSegment(Func<float> progressGetter, ProgressSegmentSize size = default);
        /// <summary>
        /// After Start the segment fills with the elapsed time against the expected duration;
        /// Complete fills it.
        /// </summary>
        IProgressSet AddSegment(TimeSpan expectedDuration, ProgressSegmentSize size);
        IProgressConfigurator AddSegmentGroup(ProgressSegmentSize size);
    }
}
