// Stand-in for the SciChart charting library (SciChart.Charting.ChartModifiers), written for TORRAFEN.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>Something that acts on a chart's mouse input.</summary>
    public interface IChartModifier
    {
        ISciChartSurface ParentSurface { get; set; }

        bool IsEnabled { get; set; }

        /// <summary>When set, events already handled by another modifier still reach this one.</summary>
        bool ReceiveHandledEvents { get; set; }

        void OnModifierMouseDown(ModifierMouseArgs e);

        void OnModifierMouseUp(ModifierMouseArgs e);

        void OnModifierMouseMove(ModifierMouseArgs e);
    }

    /// <summary>
    /// Base of the modifiers as plain WPF elements: they get the chart's mouse input through the
    /// OnModifier... methods and reach the chart's axes through ParentSurface.
    /// </summary>
    public abstract class ChartModifierBase : ContentControl, IChartModifier
    {
        private ISciChartSurface parentSurface;

        public virtual ISciChartSurface ParentSurface
        {
            get => parentSurface;
            set => parentSurface = value;
        }

        public bool ReceiveHandledEvents { get; set; }

        public IAxis XAxis => ParentSurface?.XAxis;

        public IEnumerable<IAxis> YAxes => (IEnumerable<IAxis>)ParentSurface?.YAxes ?? Enumerable.Empty<IAxis>();

        /// <summary>The chart area, for GetBoundsRelativeTo.</summary>
        public IHitTestable RootGrid => ParentSurface;

        public IAxis GetYAxis(string axisId) => ParentSurface?.YAxes?.GetAxisById(axisId);

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }
    }
}
