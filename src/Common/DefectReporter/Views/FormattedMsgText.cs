namespace Keysight.BenchVue.Common.DefectReporter.Views
{
    using Core;

    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Defines a custom User Control to display Formatted text. 
    /// The UserControl with the Formatted text is used on the incident report window.
    /// </summary>
    public class FormattedMsgText : FrameworkElement
    {
        /// <summary>
        /// Always holds exactly one DrawingVisual at index 0. The visual-tree overrides below hand
        /// it to WPF for rendering.
        /// </summary>
        private VisualCollection _children;
        private string _displayText = "";

        /// <summary>
        ///  MaxTextWidth specifies the text block width.
        /// </summary>
        public double MaxTextWidth
        {
            get
            {
                return _MaxTextWidth;
            }
            set
            {
                _MaxTextWidth = value;
            }
        }

        /// <summary>
        ///  MaxTextHeight specifies the text block height.
        /// </summary>
        public double MaxTextHeight
        {
            get
            {
                return _MaxTextHeight;
            }
            set
            {
                _MaxTextHeight = value;
            }
        }

        private double _MaxTextWidth = 585;
        private double _MaxTextHeight = 103;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattedMsgText"/> class.
        /// </summary>
        public FormattedMsgText()
        {
            // The collection parents the visuals to this element. Seeding index 0 here means
            // DisplayString's RemoveAt(0) always has an item to remove.
            _children = new VisualCollection(this);
            _children.Add(CreateDrawingVisualText());
        }

        /// <summary>
        /// Sets the display string.
        /// </summary>
        public String DisplayString
        {
            set
            {
                _displayText = value;
                // The old visual is removed before the new one is added, so there is still exactly
                // one child at index 0.
                _children.RemoveAt(0);
                _children.Add(CreateDrawingVisualText());
            }
            get
            {
                return _displayText;
            }
        }

        /// <summary>
        /// Create a DrawingVisual that contains text.
        /// </summary>
        /// <returns></returns>
        private DrawingVisual CreateDrawingVisualText()
        {
            // Draws the current _displayText once. A later text change needs a new visual from
            // this method.
            DrawingVisual drawingVisual = new DrawingVisual();

            // Retrieve the DrawingContext in order to create new drawing content.
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            // Create the formatted text based on the properties set.
            FormattedText formattedText = new FormattedText(_displayText,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                12.5,
                System.Windows.Media.Brushes.White);


            // Set the Text block height and width so that the
            // text is justified and the wrapping works according to
            // the need.
            formattedText.MaxTextWidth = 585;
            // Text wraps at 585 units wide. Lines beyond 140 units tall are not drawn.
            formattedText.MaxTextHeight = 140;

            // Align the text.
            formattedText.TextAlignment = System.Windows.TextAlignment.Justify;

            // Draw the formatted text into the drawing context.
            drawingContext.DrawText(formattedText, new System.Windows.Point(0, 0));

            // Persist the drawing content.
            drawingContext.Close();

            // Close was called above, so the returned visual already holds its finished content.
            return drawingVisual;
        }

        /// <summary>
        /// Reports the single child so WPF renders it. Without these overrides the drawn text would
        /// not appear.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // The valid range must stay in step with VisualChildrenCount, because WPF asks for
            // indexes 0 to Count-1.
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return _children[index];
        }
    }
}
