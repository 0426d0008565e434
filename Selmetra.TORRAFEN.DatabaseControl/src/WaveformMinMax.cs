/*
 * As MinMaxY fills it, holds one scan over a waveform's Y series: a range that turns NaN if any
 * value was NaN, plus a range over non-NaN values with the position of each.
 */
using SciChart.Core.Extensions;
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.DatabaseControl
{
    public class WaveformMinMax
    {
        public readonly float Min;
        public readonly float Max;

        public readonly float MinNumber;
        public readonly float MaxNumber;

        public readonly int MinNumberIndex;
        public readonly int MaxNumberIndex;

        public WaveformMinMax(float min, float max, float minNumber, float maxNumber, int minIndex, int maxIndex)
        {
            Min = min;
            Max = max;

            MinNumber = minNumber;
            MaxNumber = maxNumber;

            MinNumberIndex = minIndex;
            MaxNumberIndex = maxIndex;
        }
    }
}
