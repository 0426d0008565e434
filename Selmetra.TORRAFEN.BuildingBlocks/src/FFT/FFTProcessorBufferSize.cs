namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
        /// <summary>
    /// Enumeration of the fast fourier transform processor buffer sizes.
    /// </summary>
    /// <MetaDataID>{f189f53f-4ead-445b-b79f-78e8b068d59d}</MetaDataID>
    public enum FFTProcessorBufferSize
    {
        /// <summary>
        /// FFT buffer size of 1.
        /// </summary>
        Fft1 = 1,
        /// <summary>
        /// FFT buffer size of 2.
        /// </summary>
        Fft2 = 2,
        /// <summary>
        /// FFT buffer size of 4.
        /// </summary>
        Fft4 = 4,
        /// <summary>
        /// FFT buffer size of 8.
        /// </summary>
        Fft8 = 8,
        /// <summary>
        /// FFT buffer size of 16.
        /// </summary>
        Fft16 = 16,
        /// <summary>
        /// FFT buffer size of 32.
        /// </summary>
        Fft32 = 32,
        /// <summary>
        /// FFT buffer size of 64.
        /// </summary>
        Fft64 = 64,
        /// <summary>
        /// FFT buffer size of 128.
        /// </summary>
        Fft128 = 128,
        /// <summary>
        /// FFT buffer size of 256.
        /// </summary>
        Fft256 = 256,
        /// <summary>
        /// FFT buffer size of 512.
        /// </summary>
        Fft512 = 512,
        /// <summary>
        /// FFT buffer size of 1024.
        /// </summary>
        Fft1024 = 1024,
        /// <summary>
        /// FFT buffer size of 2048.
        /// </summary>
        Fft2048 = 2048,
        /// <summary>
        /// FFT buffer size of 4096.
        /// </summary>
        Fft4096 = 4096,
        /// <summary>
        /// FFT buffer size of 8192.
        /// </summary>
        Fft8192 = 8192,
        /// <summary>
        /// FFT buffer size of 16384.
        /// </summary>
        Fft16384 = 16384,
        /// <summary>
        /// FFT buffer size of 32768.
        /// </summary>
        Fft32768 = 32768,
    }
}
