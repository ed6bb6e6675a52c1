/*
 * Defines the canvas shapes as WPF visuals that redraw themselves. GraphicsBase holds pen color,
 * width and scale. It draws the subclass's shape through DrawShape and then, when the shape is
 * selected, a square at each handle. GraphicsRectangleBase keeps four edges and maps eight handles
 * onto them, GraphicsEllipse draws an ellipse inside that box, and GraphicsLine uses two end
 * points. Geometry, selection and clip changes end in RefreshDrawing, but the LineWidth and
 * ObjectColor setters do not, so callers redraw after setting those two.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// A shape drawn on the DrawingCanvas. It renders itself into its own visual; a selected shape
    /// also shows its handles. Line width is kept constant on screen by dividing by ActualScale.
    /// </summary>
    public abstract class GraphicsBase : DrawingVisual
    {
        /// <summary>
        /// Handle side in screen units; Draw divides it by ActualScale, so at scale 2 a handle is
        /// 3.5 units wide in shape coordinates.
        /// </summary>
        private const double HandleSize = 7;
        private bool isSelected;
        private Geometry clip;

        /// <summary>
        /// Does not render, since the subclass coordinates are not set yet; each derived
        /// constructor calls RefreshDrawing after assigning them.
        /// </summary>
        protected GraphicsBase(double lineWidth, Color objectColor, double actualScale)
        {
            LineWidth = lineWidth;
            ObjectColor = objectColor;
            ActualScale = actualScale;
        }

        public double LineWidth { get; set; }
        public Color ObjectColor { get; set; }
        public double ActualScale { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; RefreshDrawing(); }
        }

        public Geometry Clip
        {
            get { return clip; }
            set { clip = value; RefreshDrawing(); }
        }

        /// <summary>Number of handles the shape can be resized by.</summary>
        public abstract int HandleCount { get; }

        /// <summary>Handle position, numbered from 1.</summary>
        public abstract Point GetHandle(int handleNumber);

        public abstract void MoveHandleTo(Point point, int handleNumber);

        public abstract void Move(double deltaX, double deltaY);

        /// <summary>Puts the shape's coordinates in canonical order after it was drawn.</summary>
        public virtual void Normalize()
        {
        }

        public abstract PropertiesGraphicsBase CreateSerializedObject();

        protected abstract void DrawShape(DrawingContext drawingContext, Pen pen);

        protected Pen CreatePen()
        {
            // Width 2 at ActualScale 4 gives a 0.5-unit pen; a scale of zero or below falls back
            // to 1 so the division never yields an infinite or negative width.
            return new Pen(new SolidColorBrush(ObjectColor), LineWidth / (ActualScale > 0 ? ActualScale : 1));
        }

        public void Draw(DrawingContext drawingContext)
        {
            // The clip is pushed before anything is drawn, so the handles are clipped too; the Pop
            // below runs only when a clip was pushed, keeping push and pop paired.
            if (clip != null)
                drawingContext.PushClip(clip);
            DrawShape(drawingContext, CreatePen());
            if (isSelected)
            {
                var size = HandleSize / (ActualScale > 0 ? ActualScale : 1);
                for (int i = 1; i <= HandleCount; i++)
                {
                    var p = GetHandle(i);
                    // The outline is a seventh of the side, so it is one screen unit at any scale;
                    // offsetting by half the side centres the square on the handle point.
                    drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Black, size / 7),
                        new Rect(p.X - size / 2, p.Y - size / 2, size, size));
                }
            }
            if (clip != null)
                drawingContext.Pop();
        }

        public void RefreshDrawing()
        {
            // RenderOpen discards the visual's previous content, and disposing the context commits
            // the new drawing, so each call fully replaces what was shown.
            using (var dc = RenderOpen())
            {
                Draw(dc);
            }
        }
    }

    /// <summary>A shape bounded by a rectangle with eight handles, numbered clockwise from top-left.</summary>
    public abstract class GraphicsRectangleBase : GraphicsBase
    {
        protected GraphicsRectangleBase(double left, double top, double right, double bottom, double lineWidth, Color objectColor, double actualScale)
            : base(lineWidth, objectColor, actualScale)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            // Renders only once all four edges are set, because GetHandle and DrawShape read them.
            RefreshDrawing();
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Rect Rectangle
        {
            // A Rect built from two points spans both whatever their order, so the box stays valid
            // while a drag has Left past Right before Normalize runs.
            get { return new Rect(new Point(Left, Top), new Point(Right, Bottom)); }
        }

        public override int HandleCount
        {
            get { return 8; }
        }

        public override Point GetHandle(int handleNumber)
        {
            double xCenter = (Left + Right) / 2, yCenter = (Top + Bottom) / 2;
            switch (handleNumber)
            {
                case 1: return new Point(Left, Top);
                case 2: return new Point(xCenter, Top);
                case 3: return new Point(Right, Top);
                case 4: return new Point(Right, yCenter);
                case 5: return new Point(Right, Bottom);
                case 6: return new Point(xCenter, Bottom);
                case 7: return new Point(Left, Bottom);
                // Handle 8, the left middle; any number outside 1 to 7 also lands here.
                default: return new Point(Left, yCenter);
            }
        }

        public override void MoveHandleTo(Point point, int handleNumber)
        {
            // Each handle moves the edges it lies on: a corner changes two edges and a middle
            // handle one. Handle 5 sets both Right and Bottom, which grows a new shape while it is
            // dragged out. Numbers outside 1 to 8 change nothing.
            if (handleNumber == 1 || handleNumber == 7 || handleNumber == 8)
                Left = point.X;
            if (handleNumber == 3 || handleNumber == 4 || handleNumber == 5)
                Right = point.X;
            if (handleNumber == 1 || handleNumber == 2 || handleNumber == 3)
                Top = point.Y;
            if (handleNumber == 5 || handleNumber == 6 || handleNumber == 7)
                Bottom = point.Y;
            RefreshDrawing();
        }

        public override void Move(double deltaX, double deltaY)
        {
            Left += deltaX;
            Right += deltaX;
            Top += deltaY;
            Bottom += deltaY;
            RefreshDrawing();
        }

        public override void Normalize()
        {
            // Restores Left ≤ Right and Top ≤ Bottom after a drag crossed an edge; Left 50, Right
            // 10 becomes Left 10, Right 50.
            if (Left > Right)
            {
                var t = Left; Left = Right; Right = t;
            }
            if (Top > Bottom)
            {
                var t = Top; Top = Bottom; Bottom = t;
            }
            RefreshDrawing();
        }
    }

    public class GraphicsEllipse : GraphicsRectangleBase
    {
        public GraphicsEllipse(double left, double top, double right, double bottom, double lineWidth, Color objectColor, double actualScale)
            : base(left, top, right, bottom, lineWidth, objectColor, actualScale)
        {
        }

        protected override void DrawShape(DrawingContext drawingContext, Pen pen)
        {
            var r = Rectangle;
            // The centre is the box midpoint and the radii are half its width and height; a null
            // brush draws only the outline.
            drawingContext.DrawEllipse(null, pen, new Point(r.Left + r.Width / 2, r.Top + r.Height / 2), r.Width / 2, r.Height / 2);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            // Only geometry and pen values are copied, not selection or clip.
            return new PropertiesGraphicsEllipse { Left = Left, Top = Top, Right = Right, Bottom = Bottom, LineWidth = LineWidth, ObjectColor = ObjectColor, ActualScale = ActualScale };
        }
    }

    /// <summary>A straight line; handle 1 is its start, handle 2 its end.</summary>
    public class GraphicsLine : GraphicsBase
    {
        public GraphicsLine(Point start, Point end, double lineWidth, Color objectColor, double actualScale)
            : base(lineWidth, objectColor, actualScale)
        {
            Start = start;
            End = end;
            RefreshDrawing();
        }

        public Point Start { get; set; }
        public Point End { get; set; }

        public override int HandleCount
        {
            get { return 2; }
        }

        public override Point GetHandle(int handleNumber)
        {
            // Any number other than 1 returns End, matching MoveHandleTo.
            return handleNumber == 1 ? Start : End;
        }

        public override void MoveHandleTo(Point point, int handleNumber)
        {
            if (handleNumber == 1)
                Start = point;
            else
                End = point;
            RefreshDrawing();
        }

        public override void Move(double deltaX, double deltaY)
        {
            Start = new Point(Start.X + deltaX, Start.Y + deltaY);
            End = new Point(End.X + deltaX, End.Y + deltaY);
            RefreshDrawing();
        }

        protected override void DrawShape(DrawingContext drawingContext, Pen pen)
        {
            drawingContext.DrawLine(pen, Start, End);
        }

        public override PropertiesGraphicsBase CreateSerializedObject()
        {
            return new PropertiesGraphicsLine { Start = Start, End = End, LineWidth = LineWidth, ObjectColor = ObjectColor, ActualScale = ActualScale };
        }
    }
}
