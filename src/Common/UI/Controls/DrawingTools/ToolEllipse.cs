namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.IO;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Create and modify ellipses, also move other object
    /// </summary>
    internal class ToolEllipse : ToolRectangleBase
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the ToolEllipse class.
        /// </summary>
        public ToolEllipse()
        {
            // The cursor is built from the embedded resource bytes.
            var myStream = new MemoryStream(Properties.Resources.Ellipse);
            this.ToolCursor = new Cursor(myStream);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Creates a new ellipse on mouse down.
        /// </summary>
        /// <param name="drawingCanvas">The drawing canvas.</param>
        /// <param name="e">Mouse buton state</param>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(drawingCanvas);
            // Starts with a 50 by 40 ellipse whose first corner is the click point; for example, a
            // click at (10,20) gives corners (10,20) and (60,60). Width, color and scale come from
            // the canvas.
            ToolObject.AddNewObject(drawingCanvas, new GraphicsEllipse(p.X, p.Y, p.X + 50, p.Y + 40, drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale));
        }

        #endregion Public Methods
    }
}
