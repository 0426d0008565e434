// Stand-in for the SciChart charting library (SciChart.Charting.Model.DataSeries), written for TORRAFEN.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>A series with two y values per x (Y and Y1), e.g. the lower and upper edge of a band.</summary>
    public class XyyDataSeries<TX, TY> : DataSeries<TX, TY>, IXyyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public XyyDataSeries() : this(0)
        {
        }

        public XyyDataSeries(int capacity) : base(2, capacity)
        {
        }

        public override DataSeriesType DataSeriesType => DataSeriesType.Xyy;

        public IList<TY> Y1Values => YColumn(1);

        IList IXyyDataSeries.Y1Values => (IList)YColumn(1);

        public void Append(TX x, TY y, TY y1) => base.Append(x, new[] { y, y1 });

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y, IEnumerable<TY> y1) => base.Append(x, new[] { y, y1 });
    }
}
