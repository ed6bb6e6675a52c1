namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Keysight.BenchVue.Common.UI.Controls.DrawingTools.Resources.Strings;

    /// <summary>
    /// Canvas that annotations are drawn on: the current Tool turns mouse input into shapes
    /// (GraphicsList), each addition is kept for Undo/Redo, and new shapes take LineWidth and
    /// ObjectColor.
    /// </summary>
    public class DrawingCanvas : Canvas
    {
        private readonly Dictionary<ToolType, Tool> tools = new Dictionary<ToolType, Tool>();
        private readonly List<CommandBase> history = new List<CommandBase>();
        private int nextCommand;
        private ToolType tool = ToolType.Pointer;
        private double actualScale = 1;

        public event EventHandler<LanguageEventArgs> LanguageChangeEvent;

        public DrawingCanvas()
        {
            GraphicsList = new VisualCollection(this);
            Background = Brushes.Transparent;
            ClipToBounds = true;
            tools[ToolType.Ellipse] = new ToolEllipse();
            tools[ToolType.Line] = new ToolLine();
            LineWidth = SettingsManager.ApplicationSettings.LineWidth;
            ObjectColor = SettingsManager.ApplicationSettings.ObjectColor;
            DrawingToolStringProvider.Instance.AppStringProvider.LanguageChangeEvent += language =>
            {
                if (LanguageChangeEvent != null)
                    LanguageChangeEvent(this, new LanguageEventArgs(language));
            };
        }

        public VisualCollection GraphicsList { get; private set; }

        public int Count
        {
            get { return GraphicsList.Count; }
        }

        public GraphicsBase this[int index]
        {
            get { return (GraphicsBase)GraphicsList[index]; }
        }

        public ToolType Tool
        {
            get { return tool; }
            set
            {
                tool = value;
                Tool t;
                Cursor = tools.TryGetValue(tool, out t) ? null : HelperFunctions.DefaultCursor;
                if (t != null)
                    t.SetCursor(this);
            }
        }

        public double LineWidth { get; set; }
        public Color ObjectColor { get; set; }
        public double TextFontSize { get; set; }
        public string TextFontFamilyName { get; set; }
        public FontStyle TextFontStyle { get; set; }
        public FontWeight TextFontWeight { get; set; }
        public FontStretch TextFontStretch { get; set; }

        /// <summary>Scale the canvas is shown at; line widths are divided by it to look constant.</summary>
        public double ActualScale
        {
            get { return actualScale; }
            set
            {
                actualScale = value;
                foreach (GraphicsBase g in GraphicsList)
                {
                    g.ActualScale = value;
                    g.RefreshDrawing();
                }
            }
        }

        internal void AddCommandToHistory(CommandBase command)
        {
            history.RemoveRange(nextCommand, history.Count - nextCommand);
            history.Add(command);
            nextCommand = history.Count;
        }

        public void Undo()
        {
            if (nextCommand > 0)
                history[--nextCommand].Undo(this);
        }

        public void Redo()
        {
            if (nextCommand < history.Count)
                history[nextCommand++].Redo(this);
        }

        /// <summary>Lets shapes draw past the canvas's bounds (used while rendering to an image).</summary>
        public void RemoveClip()
        {
            foreach (GraphicsBase g in GraphicsList)
                g.Clip = null;
        }

        /// <summary>Clips every shape to the canvas's current size again.</summary>
        public void RefreshClip()
        {
            foreach (GraphicsBase g in GraphicsList)
                g.Clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
        }

        /// <summary>Draws every shape into the given context.</summary>
        public void Draw(DrawingContext drawingContext)
        {
            foreach (GraphicsBase g in GraphicsList)
                g.Draw(drawingContext);
        }

        protected override int VisualChildrenCount
        {
            get { return GraphicsList.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return GraphicsList[index];
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Tool t;
            if (tools.TryGetValue(tool, out t))
                t.OnMouseDown(this, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Tool t;
            if (tools.TryGetValue(tool, out t))
                t.OnMouseMove(this, e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Tool t;
            if (IsMouseCaptured && tools.TryGetValue(tool, out t))
                t.OnMouseUp(this, e);
        }
    }
}
