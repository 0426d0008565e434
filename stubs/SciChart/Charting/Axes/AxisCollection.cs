// Stand-in for the SciChart charting library (SciChart.Charting.Visuals.Axes), written for TORRAFEN.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SciChart.Charting.Visuals.Axes
{
    public class AxisCollection : ObservableCollection<IAxis>
    {
        /// <summary>The axis with this id; null when there is none, unless assertAxisExists asks for an exception.</summary>
        public IAxis GetAxisById(string axisId, bool assertAxisExists = false)
        {
            var axis = this.FirstOrDefault(a => a != null && a.Id == axisId);
            if (axis == null && assertAxisExists)
            {
                throw new InvalidOperationException($"no axis with id '{axisId}'");
            }
            return axis;
        }
    }
}
