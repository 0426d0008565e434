// Stand-in for the SciChart charting library (SciChart.Core.Utility.Mouse), written for TORRAFEN.
using System;
using System.Windows;

namespace SciChart.Core.Utility.Mouse
{
    [Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 4,
    }

    /// <summary>A mouse event as the chart hands it to its modifiers.</summary>
    public class ModifierMouseArgs : EventArgs
    {
        public ModifierMouseArgs(Point mousePoint, MouseButtons mouseButtons)
        {
            MousePoint = mousePoint;
            MouseButtons = mouseButtons;
        }

        /// <summary>Position relative to the chart.</summary>
        public Point MousePoint { get; }

        public MouseButtons MouseButtons { get; }

        /// <summary>Set by a modifier that consumed the event.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>An element whose mouse events can be subscribed to.</summary>
    public interface IPublishMouseEvents
    {
        event System.Windows.Input.MouseEventHandler MouseMove;
    }
}
