/*
 * Builds the two visuals of a tutorial pointer: a rotated TutorialArrow head placed at the end
 * point, and a one-pixel Path line from the start point that stops short of the head. Create must
 * run before Arrow or Path is read, because both fields are replaced on every call and the caller
 * adds them to a canvas.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.Tutorial
{
    public class TutorialArrowLine
    {
        public TutorialArrow Arrow;
        public Path Path;
        public void Create(Point start, Point end)
        {
            double xdif = end.X - start.X;
            double ydif = end.Y - start.Y;

            // When ydif is 0 the division gives an infinity and Atan returns plus or minus pi/2;
            // when both differences are 0 it gives NaN.
            double angle = Math.Atan(xdif / ydif);
            double anglePos = Math.Atan(Math.Abs(xdif) / Math.Abs(ydif));
            // Converts the radian angle to degrees, the unit RotateTransform takes.
            double angleDeg = angle * 57.29577951308232d;
            double xoff = 10 * Math.Sin(anglePos);
            double yoff = 10 * Math.Cos(anglePos);

            // Each branch picks the head's rotation for one direction and turns the 10-unit offset
            // so it points from the end back toward the start. For start (0,0) and end (10,10),
            // angle is 45, the second branch gives 135 degrees and xoff = yoff = -7.07, so the
            // line stops at (2.93,2.93).
            if (end.Y > start.Y && end.X < start.X)
            {
                angleDeg *= -1;
                angleDeg += 180;
                var temp = yoff;
                yoff = xoff;
                xoff = -1*temp;
            }
            else if(end.X > start.X && end.Y > start.Y)
            {
                angleDeg *= -1;
                angleDeg += 180;
                var temp = yoff;
                yoff = -1* xoff;
                xoff = -1 * temp;
            }
            else if (end.X < start.X && end.Y < start.Y)
            {
                angleDeg *= -1;
                var temp = yoff;
                yoff = xoff;
                xoff = temp;
            }
            else
            {
                angleDeg *= -1;
                var temp = yoff;
                yoff = -1* xoff;
                xoff = temp;
            }
            
           
            
            Arrow = new TutorialArrow();
            Arrow.RenderTransform = new RotateTransform(angleDeg);
            Canvas.SetTop(Arrow, (end.Y - 10));
            Canvas.SetLeft(Arrow, (end.X - 10));
            Panel.SetZIndex(Arrow, 1);

            Path = new Path();
            Path.Data = Geometry.Parse(
                String.Format(System.Globalization.CultureInfo.InvariantCulture, "M{0},{1} L {2},{3}", (start.X  + xoff/10),(start.Y + yoff/10), end.X + xoff, end.Y + yoff));

            Path.StrokeThickness = 1;

            Path.Stroke = Path.FindResource("Control.Static.Foreground") as Brush;
            
            Panel.SetZIndex(Path, 1);

        }
        private double toRad(double ang)
        {
            return 0.01745329251994329444 * ang;
        }

    }
    

}
