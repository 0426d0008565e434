/*
 * Computes a radix-2 transform by running depth butterfly stages that alternate between the
 * caller's output array and a private scratch array of the same length. Stage i pairs elements a
 * stride of 2^(depth-i) apart. Each output element is the even element plus or minus the
 * coefficient-weighted odd element, the sign set by which half of the stage's bin range the output
 * index falls in.
 */
using System.Numerics;

namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    public sealed class FFTCalculator : AbstractFFTCalculator
    {
        private readonly Complex[] temp;
        public FFTCalculator(long size) : base(size)
        {
            this.temp = new Complex[size];
        }

        protected override void AbstractFFT(Complex[] from, Complex[] to, Complex[] coefficient)
        {
            var depth = this.depth;
            // Picking the first buffer by the parity of depth makes the last stage write into to.
            // Depth 3 starts in temp and writes to, temp, then to; with depth 0 the copy alone
            // fills to.
            var temp1 = (depth % 2 == 0) ? to : temp;
            var temp2 = (depth % 2 == 0) ? temp : to;

            from.CopyTo(temp1, 0); // NOLINT

            for (var i = 1;i <= depth;i++)
            {
                var deltaX = 1L << i;
                var stride = 1L << (depth - i);
                var mask = stride - 1;

                for (long index1 = size - 1, j = 0;j <= index1;j++)
                {
                    var binOrder = j >> (depth - i);
                    var layer = j & mask;

                    // Example with size 8 and i = 1: stride 4, and j = 5 gives binOrder 1 and
                    // layer 1, which takes the subtract branch with newBinOrder 0. So temp2[5] =
                    // temp1[1] - coefficient[0] * temp1[5], while j = 1 gives the matching sum.
                    if (binOrder < deltaX >> 1)
                    {
                        var evenPart = temp1[layer | (binOrder << (depth - i + 1))];
                        var oddPart = temp1[layer | (binOrder << (depth - i + 1)) | stride];
                        var coef = coefficient[(binOrder << (depth - i)) & index1];

                        temp2[j] = evenPart + coef * oddPart;
                    }
                    else
                    {
                        var newBinOrder = binOrder - (deltaX >> 1);
                        var evenPart = temp1[layer | (newBinOrder << (depth - i + 1))];
                        var oddPart = temp1[layer | (newBinOrder << (depth - i + 1)) | stride];
                        var coef = coefficient[(newBinOrder << (depth - i)) & index1];

                        temp2[j] = evenPart - coef * oddPart;
                    }
                }

                var temp = temp2;
                temp2 = temp1;
                temp1 = temp;
            }
        }
    }
}
