/*
 * Rounds a sample count to the nearest power of two between 2 and 2^30, for use as a window size.
 */
using System;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class FftWindowSize
    {
        public int Size { get; }

        private FftWindowSize(int size)
        {
            Size = size;
        }

        public static int Find(int samples)
        {
            int ret = 0;
            int min = Int32.MaxValue;

            // Scans from the largest power down, and only a strictly smaller distance replaces the
            // pick, so ties go to the larger size: 3 gives 4, 1000 gives 1024, and zero gives 2.
            for (int i = 1 << 30; i >= 2; i >>= 1)
            {
                int diff = Math.Abs(i - samples);

                if (diff < min)
                {
                    ret = i;
                    min = diff;
                }
            }

            return ret;
        }
    }
}
