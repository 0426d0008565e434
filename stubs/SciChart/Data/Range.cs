// Stand-in for the SciChart charting library (SciChart.Data.Model), written for TORRAFEN.
using System;
using System.ComponentModel;

namespace SciChart.Data.Model
{
    /// <summary>
    /// Base of the typed ranges: holds Min and Max and raises PropertyChanged when they change.
    /// Two ranges are equal when their Min and Max are.
    /// </summary>
    public abstract class Range<T> : IRange, INotifyPropertyChanged where T : IComparable
    {
        private T min;
        private T max;

        protected Range()
        {
        }

        protected Range(T min, T max)
        {
            this.min = min;
            this.max = max;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Min
        {
            get => min;
            set
            {
                min = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Min)));
            }
        }

        public T Max
        {
            get => max;
            set
            {
                max = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Max)));
            }
        }

        public abstract T Diff { get; }

        public abstract bool IsDefined { get; }

        public virtual bool IsZero => Min.CompareTo(Max) == 0;

        IComparable IRange.Min
        {
            get => Min;
            set => Min = ToT(value);
        }

        IComparable IRange.Max
        {
            get => Max;
            set => Max = ToT(value);
        }

        IComparable IRange.Diff => Diff;

        public abstract DoubleRange AsDoubleRange();

        public abstract object Clone();

        /// <summary>Sets both ends, then raises one PropertyChanged for the whole range.</summary>
        public IRange SetMinMax(IComparable min, IComparable max)
        {
            this.min = ToT(min);
            this.max = ToT(max);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            return this;
        }

        public override bool Equals(object obj) =>
            obj is IRange other && Equals(Min, other.Min) && Equals(Max, other.Max);

        public override int GetHashCode() => ((Min?.GetHashCode() ?? 0) * 397) ^ (Max?.GetHashCode() ?? 0);

        public override string ToString() => $"{Min}, {Max}";

        private static T ToT(IComparable value) => value is T t ? t : (T)Convert.ChangeType(value, typeof(T));
    }
}
