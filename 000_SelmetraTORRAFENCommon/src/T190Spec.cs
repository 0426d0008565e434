using System;
using System.Linq;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// What a T190's model number tells: its generation and its number of input channels.
    /// </summary>
    public class T190Spec
    {
        /// <summary>
        /// The Series 2 models, those the older serial detector accepts.
        /// </summary>
        private static readonly string[] Series2Models =
            { "190-060", "190-102", "190-104", "190-202", "190-204", "190-502", "190-504", "MDA-510", "MDA-550", "190-062" };

        private T190Spec(T190Series series, int channels)
        {
            Series = series;
            Channels = channels;
        }

        public T190Series Series { get; }

        public int Channels { get; }

        /// <summary>
        /// A model number "190-…" or "MDA-…" is a T190: one of the Series 2 models or else a Series 3.
        /// Those ending in 4 and the MDA have four channels, the others two. Anything else gives
        /// false and a null spec.
        /// </summary>
        public static bool TryCreate(string modelNumber, out T190Spec spec)
        {
            spec = null;

            if (modelNumber == null
                || !(modelNumber.StartsWith("190-", StringComparison.Ordinal) || modelNumber.StartsWith("MDA-", StringComparison.Ordinal)))
            {
                return false;
            }

            spec = new T190Spec(
                Series2Models.Contains(modelNumber) ? T190Series.Series2 : T190Series.Series3,
                modelNumber.EndsWith("4", StringComparison.Ordinal) || modelNumber.StartsWith("MDA-", StringComparison.Ordinal) ? 4 : 2);
            return true;
        }
    }
}
