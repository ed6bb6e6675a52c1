/*
 * Shared base for tools that create one shape per mouse gesture. On mouse down, AddNewObject
 * selects the new shape, clips it to the canvas, appends it and captures the mouse. Move handlers
 * can then change the canvas's last item. OnMouseUp finishes that item, records it for undo, and
 * switches the canvas back to the pointer tool.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    internal abstract class ToolObject : Tool
    {
        #region Fields

        private Cursor toolCursor;

        #endregion Fields
        #region Protected Properties

        protected Cursor ToolCursor
        {
            get { return toolCursor; }
            set { toolCursor = value; }
        }

        #endregion Protected Properties
        #region Public Methods

        /// <summary>
        /// Set mode to pointer on mouse up.
        /// </summary>
        /// <param name="drawingCanvas">The drawing canvas.</param>
        /// <param name="e">Mouse buton state</param>
        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            // The last item of the canvas is taken to be the shape created on mouse down, because
            // AddNewObject appends it to the end of the list.
            if (drawingCanvas.Count > 0)
            {
                drawingCanvas[drawingCanvas.Count - 1].Normalize();
                // The add command is recorded only after Normalize, so the history holds the shape
                // in its final form.
                drawingCanvas.AddCommandToHistory(new CommandAdd(drawingCanvas[drawingCanvas.Count - 1]));
            }

            drawingCanvas.Tool = ToolType.Pointer;
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
            drawingCanvas.ReleaseMouseCapture();
        }

        #endregion Public Methods

        protected static void AddNewObject(DrawingCanvas drawingCanvas, GraphicsBase o)
        {
            HelperFunctions.UnselectAll(drawingCanvas);
            o.IsSelected = true;
            // The clip fixes the canvas size at creation time, so parts of the shape outside the
            // current canvas area are not drawn.
            o.Clip = new RectangleGeometry(new Rect(0, 0, drawingCanvas.ActualWidth, drawingCanvas.ActualHeight));
            drawingCanvas.GraphicsList.Add(o);
            // Mouse capture keeps move and up events on the canvas even if the pointer leaves it,
            // and OnMouseUp releases it.
            drawingCanvas.CaptureMouse();
        }

        #region Public Methods
        public override void SetCursor(DrawingCanvas drawingCanvas)
        {
            drawingCanvas.Cursor = this.toolCursor;
        }

        #endregion Public Methods
    }
}
