// Stand-in for the SciChart charting library (SciChart.Charting.Numerics.TickProviders), written for TORRAFEN.
using System;
using System.Collections.Generic;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Numerics.TickProviders
{
    /// <summary>Works out where an axis puts its ticks.</summary>
    public interface ITickProvider
    {
        /// <summary>Called when the provider is given to an axis.</summary>
        void Init(IAxisCore axis);
    }

    /// <summary>Base of the typed tick providers.</summary>
    public abstract class TickProvider<T> : ITickProvider where T : IComparable
    {
        public virtual void Init(IAxisCore axis)
        {
        }

        public abstract IList<T> GetMinorTicks(IAxisParams axis);

        public abstract IList<T> GetMajorTicks(IAxisParams axis);
    }
}
