/*
 * Supplies the single-threaded FFTCalculator of the requested size to the generic FFT base.
 */
namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    public class FFTRegular : FFT<FFTCalculator>
    {
        protected override FFTCalculator CreateCalculator(long size)
        {
            return new FFTCalculator(size);
        }
    }
}
