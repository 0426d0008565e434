/*
 * Extends DoubleRange with a Source tag saying whether a range came from SciChart or from code.
 * FromSource copies Min and Max and sets the tag; the parameterless constructor leaves Source at
 * its default, SciChart.
 */
using SciChart.Data.Model;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class DoubleRangeWithSource : DoubleRange
    {
        public enum ESource
        {
            SciChart,
            Code
        }

        public DoubleRangeWithSource()
        {
        }

        public DoubleRangeWithSource(DoubleRange range) : base(range.Min, range.Max)
        {
        }

        public ESource Source { get; private set; }

        public static DoubleRangeWithSource FromSource(DoubleRange range, ESource source)
        {
            return new DoubleRangeWithSource(range)
            {
                Source = source
            };
        }
    }
}
