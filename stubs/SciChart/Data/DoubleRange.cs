// Stand-in for the SciChart charting library (SciChart.Data.Model), written for TORRAFEN.
using System;
using System.Globalization;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range of doubles. Min and Max may be set freely; nothing keeps Min below Max.
    /// </summary>
    public class DoubleRange : Range<double>
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max) : base(min, max)
        {
        }

        /// <summary>Max - Min, e.g. 2..5 gives 3.</summary>
        public override double Diff => Max - Min;

        /// <summary>False when Min or Max is NaN or infinite.</summary>
        public override bool IsDefined =>
            !double.IsNaN(Min) && !double.IsInfinity(Min) && !double.IsNaN(Max) && !double.IsInfinity(Max);

        public override bool IsZero => Math.Abs(Max - Min) <= double.Epsilon;

        /// <summary>This range itself.</summary>
        public override DoubleRange AsDoubleRange() => this;

        public override object Clone() => new DoubleRange(Min, Max);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "DoubleRange Min={0}, Max={1}", Min, Max);
    }
}
