/*
 * Supplies a ParallelFFTCalculator of the requested size to the generic FFT base.
 */
namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    public class FFTParallel : FFT<ParallelFFTCalculator>
    {
        protected override ParallelFFTCalculator CreateCalculator(long size)
        {
            return new ParallelFFTCalculator(size);
        }
    }
}
