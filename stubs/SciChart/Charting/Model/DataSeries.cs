// Stand-in for the SciChart charting library (SciChart.Charting.Model.DataSeries), written for TORRAFEN.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Common.Extensions;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// Holds the points of a series in memory: one x column and a fixed number of y columns.
    /// Ranges are worked out over the values converted to double.
    /// </summary>
    public abstract class DataSeries<TX, TY> : IDataSeries<TX, TY>, IParentSurfaceHolder, IDataRanges
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> xValues;
        private readonly List<TY>[] yColumns;
        private bool isSorted = true;
        private int? fifoCapacity;

        protected DataSeries(int yColumnCount, int capacity)
        {
            xValues = new List<TX>(Math.Max(0, capacity));
            yColumns = new List<TY>[yColumnCount];
            for (int i = 0; i < yColumnCount; i++)
            {
                yColumns[i] = new List<TY>(Math.Max(0, capacity));
            }
        }

        public string SeriesName { get; set; }

        public abstract DataSeriesType DataSeriesType { get; }

        public int Count => xValues.Count;

        public IList<TX> XValues => xValues;

        public IList<TY> YValues => yColumns[0];

        IList IDataSeries.XValues => xValues;

        IList IDataSeries.YValues => yColumns[0];

        protected IList<TY> YColumn(int index) => yColumns[index];

        /// <summary>
        /// Unsorted x values are accepted only when this is set; otherwise appending an x below the
        /// last one throws.
        /// </summary>
        public bool AcceptsUnsortedData { get; set; }

        public int? FifoCapacity
        {
            get => fifoCapacity;
            set
            {
                fifoCapacity = value;
                TrimToFifoCapacity();
            }
        }

        /// <summary>The chart that shows this series; set by the surface when the series is drawn there.</summary>
        Action<RangeMode> IParentSurfaceHolder.InvalidateParentSurface { get; set; }

        IRange IDataRanges.XRange => Count == 0 ? null : RangeOf(new IEnumerable<double>[] { xValues.Select(ToDouble) });

        IRange IDataRanges.YRange => Count == 0 ? null : RangeOf(yColumns.Select(c => c.Select(ToDouble)));

        public IComparable YMin => YExtreme(-1);

        public IComparable YMax => YExtreme(1);

        private TY YExtreme(int sign)
        {
            bool found = false;
            TY result = default(TY);
            foreach (var column in yColumns)
            {
                foreach (var y in column)
                {
                    if (y is double d && double.IsNaN(d))
                        continue;
                    if (!found || Math.Sign(y.CompareTo(result)) == sign)
                    {
                        result = y;
                        found = true;
                    }
                }
            }
            return result;
        }

        public void Append(TX x, params TY[] yValues)
        {
            CheckColumns(yValues.Length);
            AppendPoint(x, yValues);
            TrimToFifoCapacity();
        }

        public void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues)
        {
            CheckColumns(yValues.Length);
            var xs = x.ToList();
            var ys = yValues.Select(c => c.ToList()).ToArray();
            if (ys.Any(c => c.Count != xs.Count))
            {
                throw new InvalidOperationException("x and y columns must have the same length");
            }
            for (int i = 0; i < xs.Count; i++)
            {
                AppendPoint(xs[i], ys.Select(c => c[i]).ToArray());
            }
            TrimToFifoCapacity();
        }

        public void Clear()
        {
            xValues.Clear();
            foreach (var column in yColumns)
            {
                column.Clear();
            }
            isSorted = true;
        }

        public int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact)
        {
            int count = Count;
            if (count == 0 || x == null)
            {
                return -1;
            }
            TX value = ToX(x);
            if (!isSorted)
            {
                return FindIndexUnsorted(value, searchMode);
            }

            // First index whose x is not below value.
            int lo = 0, hi = count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (xValues[mid].CompareTo(value) < 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            bool exact = lo < count && xValues[lo].CompareTo(value) == 0;
            switch (searchMode)
            {
                case SearchMode.Exact:
                    return exact ? lo : -1;
                case SearchMode.RoundUp:
                    // Count when every x is below value.
                    return lo;
                case SearchMode.RoundDown:
                    // -1 when every x is above value.
                    if (exact)
                    {
                        while (lo + 1 < count && xValues[lo + 1].CompareTo(value) == 0)
                            lo++;
                        return lo;
                    }
                    return lo - 1;
                case SearchMode.Nearest:
                default:
                    if (lo == 0)
                        return 0;
                    if (lo == count)
                        return count - 1;
                    double target = ToDouble(value);
                    double below = target - ToDouble(xValues[lo - 1]);
                    double above = ToDouble(xValues[lo]) - target;
                    return above < below ? lo : lo - 1;
            }
        }

        private int FindIndexUnsorted(TX value, SearchMode searchMode)
        {
            double target = ToDouble(value);
            int found = -1;
            double best = double.PositiveInfinity;
            for (int i = 0; i < xValues.Count; i++)
            {
                double xi = ToDouble(xValues[i]);
                double distance;
                switch (searchMode)
                {
                    case SearchMode.Exact:
                        if (xValues[i].CompareTo(value) == 0)
                            return i;
                        continue;
                    case SearchMode.RoundUp:
                        if (xi < target) continue;
                        distance = xi - target;
                        break;
                    case SearchMode.RoundDown:
                        if (xi > target) continue;
                        distance = target - xi;
                        break;
                    default:
                        distance = Math.Abs(xi - target);
                        break;
                }
                if (distance < best)
                {
                    best = distance;
                    found = i;
                }
            }
            if (found < 0 && searchMode == SearchMode.RoundUp)
            {
                return xValues.Count;
            }
            return found;
        }

        /// <summary>Has the chart showing this series redraw, after resetting its ranges as rangeMode says.</summary>
        public void InvalidateParentSurface(RangeMode rangeMode, bool useAnimation = false)
        {
            ((IParentSurfaceHolder)this).InvalidateParentSurface?.Invoke(rangeMode);
        }

        private void CheckColumns(int given)
        {
            if (given != yColumns.Length)
            {
                throw new InvalidOperationException(
                    $"{GetType().Name} takes {yColumns.Length} y value(s) per point, {given} given");
            }
        }

        private void AppendPoint(TX x, TY[] ys)
        {
            if (xValues.Count > 0 && x.CompareTo(xValues[xValues.Count - 1]) < 0)
            {
                if (!AcceptsUnsortedData)
                {
                    throw new InvalidOperationException(
                        "Data appended to the series is not sorted in x; set AcceptsUnsortedData to allow it");
                }
                isSorted = false;
            }
            xValues.Add(x);
            for (int i = 0; i < ys.Length; i++)
            {
                yColumns[i].Add(ys[i]);
            }
        }

        private void TrimToFifoCapacity()
        {
            if (fifoCapacity is int capacity && capacity >= 0 && xValues.Count > capacity)
            {
                int remove = xValues.Count - capacity;
                xValues.RemoveRange(0, remove);
                foreach (var column in yColumns)
                {
                    column.RemoveRange(0, remove);
                }
            }
        }

        private static TX ToX(IComparable x)
        {
            if (x is TX tx)
            {
                return tx;
            }
            return (TX)Convert.ChangeType(x, typeof(TX));
        }

        private static double ToDouble(IComparable value)
        {
            switch (value)
            {
                case double d:
                    return d;
                case DateTime dt:
                    return dt.Ticks;
                case TimeSpan ts:
                    return ts.Ticks;
                default:
                    return Convert.ToDouble(value);
            }
        }

        private static double ToDouble(TX value) => ToDouble((IComparable)value);

        private static double ToDouble(TY value) => ToDouble((IComparable)value);

        /// <summary>Min..Max over the given columns, skipping NaN; NaN..NaN when nothing is left.</summary>
        private static DoubleRange RangeOf(IEnumerable<IEnumerable<double>> columns)
        {
            double min = double.NaN, max = double.NaN;
            foreach (var column in columns)
            {
                foreach (var v in column)
                {
                    if (double.IsNaN(v))
                        continue;
                    if (double.IsNaN(min) || v < min)
                        min = v;
                    if (double.IsNaN(max) || v > max)
                        max = v;
                }
            }
            return new DoubleRange(min, max);
        }
    }

    /// <summary>
    /// Lets the chart showing a data series hand it the chart's invalidation, so the data types
    /// themselves need no WPF.
    /// </summary>
    internal interface IParentSurfaceHolder
    {
        Action<RangeMode> InvalidateParentSurface { get; set; }
    }

    /// <summary>
    /// What an axis's DataRange reads from a data series: Min..Max of the x values, or over all y
    /// columns; null when the series is empty.
    /// </summary>
    internal interface IDataRanges
    {
        IRange XRange { get; }

        IRange YRange { get; }
    }
}
