// Stand-in for the SciChart charting library (SciChart.Data.Model), written for TORRAFEN.
using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range Min..Max of comparable values, as axes and data series hand it out.
    /// </summary>
    public interface IRange : ICloneable
    {
        IComparable Min { get; set; }

        IComparable Max { get; set; }

        /// <summary>Max - Min.</summary>
        IComparable Diff { get; }

        /// <summary>True when Min and Max are both real numbers.</summary>
        bool IsDefined { get; }

        /// <summary>True when Min equals Max.</summary>
        bool IsZero { get; }

        /// <summary>The same range as a DoubleRange.</summary>
        DoubleRange AsDoubleRange();

        /// <summary>Sets Min and Max of this range and returns it.</summary>
        IRange SetMinMax(IComparable min, IComparable max);
    }
}
