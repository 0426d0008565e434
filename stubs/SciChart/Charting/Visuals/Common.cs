// Stand-in for the SciChart charting library (SciChart.Charting, SciChart.Charting.Visuals), written for TORRAFEN.
using System;
using System.Windows;
using SciChart.Data.Model;

namespace SciChart.Charting
{
    /// <summary>How a scrolled range is held to the data.</summary>
    public enum ClipMode
    {
        None,
    }
}

namespace SciChart.Charting.Visuals
{
    /// <summary>An element whose bounds can be given relative to another.</summary>
    public interface IHitTestable
    {
        Rect GetBoundsRelativeTo(IHitTestable relativeTo);
    }

    /// <summary>When a surface draws after a change.</summary>
    public enum RenderPriority
    {
        Normal,
        Low,
        Immediate,
    }
}

namespace SciChart.Charting.Visuals.Events
{
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldVisibleRange, IRange newVisibleRange, bool isAnimating)
        {
            OldVisibleRange = oldVisibleRange;
            NewVisibleRange = newVisibleRange;
            IsAnimating = isAnimating;
        }

        public IRange OldVisibleRange { get; }

        public IRange NewVisibleRange { get; }

        public bool IsAnimating { get; }
    }
}
