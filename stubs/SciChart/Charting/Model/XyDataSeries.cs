// Stand-in for the SciChart charting library (SciChart.Charting.Model.DataSeries), written for TORRAFEN.
using System;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>A series with one y value per x.</summary>
    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>, IXyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public XyDataSeries() : this(0)
        {
        }

        /// <summary>capacity only reserves room; the series starts empty.</summary>
        public XyDataSeries(int capacity) : base(1, capacity)
        {
        }

        public override DataSeriesType DataSeriesType => DataSeriesType.Xy;

        public void Append(TX x, TY y) => base.Append(x, new[] { y });

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y) => base.Append(x, new[] { y });
    }
}
