namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.Windows.Input;

    /// <summary>Tools drawing a shape bounded by a rectangle: dragging moves its bottom-right handle.</summary>
    internal abstract class ToolRectangleBase : ToolObject
    {
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;

            if (e.LeftButton == MouseButtonState.Pressed && drawingCanvas.Count != 0 && drawingCanvas.IsMouseCaptured)
            {
                drawingCanvas[drawingCanvas.Count - 1].MoveHandleTo(e.GetPosition(drawingCanvas), 5);
            }
        }
    }
}
