using System;
using System.Windows;
using Keysight.BenchVue.Common.Automation;

namespace Keysight.BenchVue.Common.TypeSystem.Utilities
{
    /// <summary>
    /// When a mouse move starts a drag. DragNullPoint marks "no drag started" (a value no real
    /// point has, and that compares equal to itself).
    /// </summary>
    public static class DragDropUtilities
    {
        public static readonly Point DragNullPoint = new Point(double.MinValue, double.MinValue);

        /// <summary>The mouse moved past the system's drag distance from where the button went down.</summary>
        public static bool IsDragGesture(Point current, Point start)
        {
            return Math.Abs(current.X - start.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(current.Y - start.Y) > SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>As IsDragGesture; StartOutside waits until the mouse leaves the element's bounds.</summary>
        public static bool IsAutomationDragGesture(Point current, Point start, Rect elementRect, BenchVueAutomationDragBehavior behavior)
        {
            if (behavior == BenchVueAutomationDragBehavior.StartOutside)
                return !elementRect.Contains(current);
            return IsDragGesture(current, start);
        }
    }
}
