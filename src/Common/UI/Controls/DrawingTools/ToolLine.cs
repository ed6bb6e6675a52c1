namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.IO;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Draw lines, also move other object
    /// </summary>
    internal class ToolLine : ToolObject
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolLine"/> class.
        /// </summary>
        public ToolLine()
        {
            var myStream = new MemoryStream(Properties.Resources.Line);
            this.ToolCursor = new Cursor(myStream);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Creates a new line on mouse down.
        /// </summary>
        /// <param name="drawingCanvas">The drawing canvas.</param>
        /// <param name="e">Mouse buton state</param>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(drawingCanvas);
            // Starts with a line from the click point to 50 units right and down, e.g. (10,20) to
            // (60,70).
            ToolObject.AddNewObject(drawingCanvas, new GraphicsLine(p, new Point(p.X + 50, p.Y + 50), drawingCanvas.LineWidth, drawingCanvas.ObjectColor,drawingCanvas.ActualScale));
        }

        /// <summary>
        /// Modifies the currently drawn line.
        /// </summary>
        /// <param name="drawingCanvas">The drawing canvas.</param>
        /// <param name="e">Mouse buton state</param>
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;

            // Drags only while the left button is held. The count check avoids indexing an empty
            // canvas.
            if (e.LeftButton == MouseButtonState.Pressed && drawingCanvas.Count != 0)
            {
                // The line just added is last, because AddNewObject appends it; dragging moves its
                // handle number 2.
                drawingCanvas[drawingCanvas.Count - 1].MoveHandleTo(e.GetPosition(drawingCanvas), 2);
            }
        }

        #endregion Public Methods
    }
}
