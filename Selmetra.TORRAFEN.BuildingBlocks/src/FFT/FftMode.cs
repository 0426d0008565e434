namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    /// <summary>
    /// Giving the mode of the FFT processor.
    /// </summary>
    /// <MetaDataID>{3f6d6866-3f29-4c6d-9540-735b5d3e0a86}</MetaDataID>
    public enum FftMode
    {
        /// <summary>
        /// Forward FFT
        /// </summary>
        Forward,
        /// <summary>
        /// Backward FFT
        /// </summary>
        Backward
    }
}
