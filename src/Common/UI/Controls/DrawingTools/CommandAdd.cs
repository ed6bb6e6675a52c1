namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    /// <summary>An undoable change to the canvas's shapes.</summary>
    internal abstract class CommandBase
    {
        public abstract void Undo(DrawingCanvas drawingCanvas);

        public abstract void Redo(DrawingCanvas drawingCanvas);
    }

    /// <summary>Adding a shape: undo takes it off the canvas, redo puts it back.</summary>
    internal class CommandAdd : CommandBase
    {
        private readonly GraphicsBase graphics;

        public CommandAdd(GraphicsBase graphics)
        {
            this.graphics = graphics;
        }

        public override void Undo(DrawingCanvas drawingCanvas)
        {
            drawingCanvas.GraphicsList.Remove(graphics);
        }

        public override void Redo(DrawingCanvas drawingCanvas)
        {
            HelperFunctions.UnselectAll(drawingCanvas);
            drawingCanvas.GraphicsList.Add(graphics);
        }
    }
}
