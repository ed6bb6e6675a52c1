using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.Tutorial
{
    /// <summary>
    /// The head of a tutorial arrow: a 20 x 20 triangle whose tip is at its centre, pointing up
    /// before TutorialArrowLine rotates it about that centre.
    /// </summary>
    public class TutorialArrow : ContentControl
    {
        public TutorialArrow()
        {
            Width = 20;
            Height = 20;
            IsHitTestVisible = false;
            RenderTransformOrigin = new Point(0.5, 0.5);
            var head = new Path { Data = Geometry.Parse("M10,10 L4,20 L16,20 Z") };
            head.SetResourceReference(Shape.FillProperty, "Control.Static.Foreground");
            Content = head;
        }
    }
}
