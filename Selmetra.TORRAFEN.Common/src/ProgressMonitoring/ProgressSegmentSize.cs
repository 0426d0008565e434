namespace Selmetra.TORRAFEN.Common.ProgressMonitoring
{
    /// <summary>
    /// The share of a segment in its group, 0..1. The default value means no size: the segment
    /// shares the rest with the other unsized segments.
    /// </summary>
    public struct ProgressSegmentSize
    {
        public ProgressSegmentSize(float size)
        {
            HasSize = true;
            Size = size;
        }

        public bool HasSize { get; }
        public float Size { get; }

        public static implicit operator ProgressSegmentSize(float size) => new ProgressSegmentSize(size);
    }
}
