using System;
using System.Windows;
using Keysight.BenchVue.Common.Automation;

namespace Keysight.BenchVue.Common.TypeSystem.Utilities
{
    /// <summary>
    /// Drag gesture tests shared by the drag sources: a drag starts once the mouse has moved past the
    /// system's minimum drag distance from where the button went down.
    /// </summary>
    public static class DragDropUtilities
    {
        /// <summary>Start point meaning "no button press recorded".</summary>
        public static readonly Point DragNullPoint = new Point(double.MinValue, double.MinValue);

        public static bool IsDragGesture(Point current, Point start)
        {
            return Math.Abs(current.X - start.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(current.Y - start.Y) > SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>
        /// StartImmediately: any drag gesture; StartOutside: only once the mouse has left the element's
        /// bounds.
        /// </summary>
        public static bool IsAutomationDragGesture(Point current, Point start, Rect elementBounds, BenchVueAutomationDragBehavior behavior)
        {
            if (behavior == BenchVueAutomationDragBehavior.StartOutside)
                return !elementBounds.Contains(current);
            return IsDragGesture(current, start);
        }
    }
}
