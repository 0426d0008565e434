using System;
using System.Numerics;
using System.Collections.Generic;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;

namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    /// <summary>
    /// A module to calculate valid FFTs for a time-domain signal with an arbitrary length
    /// </summary>
    /// <typeparam name="T">The class of the concretely implemented calculator.</typeparam>
    public abstract class FFT<T> where T : AbstractFFTCalculator
    {
        #region Fields

        private static double PRECISION = 0.0000001;
        private class ComplexComparer : IEqualityComparer<Complex>
        {
            #region IEqualityComparer implementation
            public bool Equals(Complex x, Complex y)
            {
                // This tolerance equality is not transitive. With it, a set may keep or merge
                // close values depending on insertion order.
                return ((x - y).Magnitude < FFT<T>.PRECISION);
            }

            /// <summary>
            /// Every value lands in one bucket, so hashed lookups with this comparer scan linearly.
            /// </summary>
            public int GetHashCode(Complex obj)
            {
                // Values that are equal within the tolerance must share a hash code
                return 0;
            }
            #endregion
        }

        #endregion Fields

        #region Methods (1 abstract)

        protected abstract T CreateCalculator(Int64 size);

        #endregion Methods
    }
}
