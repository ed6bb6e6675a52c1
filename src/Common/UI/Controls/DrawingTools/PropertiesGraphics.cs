/*
 * Plain data classes that mirror the shapes for serialization. The base carries pen width, color
 * and scale, and the subclasses add a box, text with its font, two end points, or a point list.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>Serializable form of a shape (SerializationHelper writes one per shape).</summary>
    public abstract class PropertiesGraphicsBase
    {
        public double LineWidth { get; set; }
        public Color ObjectColor { get; set; }
        public double ActualScale { get; set; }
    }

    public class PropertiesGraphicsRectangle : PropertiesGraphicsBase
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>
    /// Adds no members; the type alone tells an ellipse from a rectangle.
    /// </summary>
    public class PropertiesGraphicsEllipse : PropertiesGraphicsRectangle
    {
    }

    public class PropertiesGraphicsText : PropertiesGraphicsRectangle
    {
        public string Text { get; set; }
        public string TextFontFamilyName { get; set; }
        public double TextFontSize { get; set; }
    }

    public class PropertiesGraphicsLine : PropertiesGraphicsBase
    {
        public Point Start { get; set; }
        public Point End { get; set; }
    }

    /// <summary>
    /// Likewise, an arrow shares the line's end points and is told apart only by its type.
    /// </summary>
    public class PropertiesGraphicsArrow : PropertiesGraphicsLine
    {
    }

    public class PropertiesGraphicsPolyLine : PropertiesGraphicsBase
    {
        public Point[] Points { get; set; }
    }
}
