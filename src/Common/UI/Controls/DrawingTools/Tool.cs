/*
 * Abstract contract for drawing tools: handlers for mouse down, move and up on a DrawingCanvas,
 * plus a way to set the cursor that the canvas shows.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.Windows.Input;

    internal abstract class Tool
    {
        #region Public Methods

        public abstract void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e);

        public abstract void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e);

        public abstract void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e);

        public abstract void SetCursor(DrawingCanvas drawingCanvas);

        #endregion Public Methods
    }
}
