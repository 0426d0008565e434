// Stand-in for the SciChart charting library (SciChart.Charting.Model.DataSeries), written for TORRAFEN.
using System;
using System.Collections;
using System.Collections.Generic;
using SciChart.Charting.Common.Extensions;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>The kind of data a series holds.</summary>
    public enum DataSeriesType
    {
        Xy,
        Xyy,
    }

    /// <summary>How InvalidateParentSurface resets the ranges of the chart showing a series.</summary>
    public enum RangeMode
    {
        None,
        ZoomToFit,
    }

    /// <summary>
    /// A series of points: an x column and one or more y columns of equal length.
    /// </summary>
    public interface IDataSeries
    {
        string SeriesName { get; set; }

        DataSeriesType DataSeriesType { get; }

        /// <summary>Number of points.</summary>
        int Count { get; }

        IList XValues { get; }

        IList YValues { get; }

        /// <summary>Smallest y value over all y columns (NaN skipped); the default y value when there is none.</summary>
        IComparable YMin { get; }

        /// <summary>Largest y value over all y columns (NaN skipped); the default y value when there is none.</summary>
        IComparable YMax { get; }

        bool AcceptsUnsortedData { get; set; }

        /// <summary>When set, appending past this many points drops the oldest ones.</summary>
        int? FifoCapacity { get; set; }

        /// <summary>
        /// Index of the point whose x matches x as searchMode says; -1 when there is none.
        /// </summary>
        int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact);

        void Clear();

        /// <summary>Asks the chart showing this series to redraw, optionally resetting its ranges.</summary>
        void InvalidateParentSurface(RangeMode rangeMode, bool useAnimation = false);
    }

    public interface IDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        new IList<TX> XValues { get; }

        new IList<TY> YValues { get; }

        /// <summary>Appends one point: x and one value per y column.</summary>
        void Append(TX x, params TY[] yValues);

        /// <summary>Appends points: the x column and one column per y column.</summary>
        void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues);
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        void Append(TX x, TY y);

        void Append(IEnumerable<TX> x, IEnumerable<TY> y);
    }

    public interface IXyyDataSeries : IDataSeries
    {
        IList Y1Values { get; }
    }

    public interface IXyyDataSeries<TX, TY> : IDataSeries<TX, TY>, IXyyDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        new IList<TY> Y1Values { get; }

        void Append(TX x, TY y, TY y1);

        void Append(IEnumerable<TX> x, IEnumerable<TY> y, IEnumerable<TY> y1);
    }
}
