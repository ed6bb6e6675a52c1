/*
 * Static helpers that act on all shapes of a canvas: clearing the selection, and giving the
 * selected shapes the canvas's line width and color.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.Windows.Input;

    internal static class HelperFunctions
    {
        public static Cursor DefaultCursor
        {
            get { return Cursors.Arrow; }
        }

        public static void UnselectAll(DrawingCanvas drawingCanvas)
        {
            foreach (GraphicsBase g in drawingCanvas.GraphicsList)
            {
                // The IsSelected setter redraws, so the handles vanish at once.
                g.IsSelected = false;
            }
        }

        /// <summary>Gives the selected shapes the canvas's current line width and color.</summary>
        public static void ApplyProperties(DrawingCanvas drawingCanvas)
        {
            foreach (GraphicsBase g in drawingCanvas.GraphicsList)
            {
                if (g.IsSelected)
                {
                    g.LineWidth = drawingCanvas.LineWidth;
                    g.ObjectColor = drawingCanvas.ObjectColor;
                    // Needed because setting LineWidth and ObjectColor does not redraw the shape.
                    g.RefreshDrawing();
                }
            }
        }
    }
}
