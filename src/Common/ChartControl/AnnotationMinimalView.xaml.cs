/*
 * A user control that shows one annotation's label as text. Its grid gives the star row and a
 * fixed VerticalGap row to the top and bottom rows, which puts the text either above or below the
 * gap. Callers build it with an annotation, call Update to copy the label into the text block, set
 * TextPlacement, then call CalculateHeight so the control fits the text. TextPlacement stores
 * nothing; it reads its value back from the row heights.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for AnnotationMinimalView.xaml
    /// </summary>
    public partial class AnnotationMinimalView : UserControl
    {
        public Annotation RelatedAnnotation { get; set; }
        public Brush Brush { get; set; }
        public double VerticalGap { get; set; }
        public Line Connection;
        /// <summary>
        /// Top placement always makes TopRow star-sized, so any other TopRow unit reads back as
        /// Bottom.
        /// </summary>
        public VerticalAlignment TextPlacement
        {
            get
            {
                if (TopRow.Height.GridUnitType != GridUnitType.Star)
                    return VerticalAlignment.Bottom;

                return VerticalAlignment.Top;
            }

            set
            {
                HandleTextPlacement(value);
            }

        }

        public AnnotationMinimalView()
        {
            this.InitializeComponent();            
        }

        /// <summary>
        /// VerticalGap must hold 15 before TextPlacement is assigned, because HandleTextPlacement
        /// reads it to size the fixed row. The parameterless constructor leaves the gap at 0 and
        /// Connection null.
        /// </summary>
        public AnnotationMinimalView(Annotation tag)
        {
            this.InitializeComponent();
            this.RelatedAnnotation = tag;

            this.DataContext = this;
            VerticalGap = 15;                       
            Connection = new Line();               
        }

        /// <summary>
        /// Throws if RelatedAnnotation is null, which is the case after the parameterless
        /// constructor.
        /// </summary>
        public void Update()
        {         
            DescriptionText.Text = RelatedAnnotation.Label;
        }

        private void HandleTextPlacement(VerticalAlignment newPlacement)
        {
           // We are just doing top/bottom since it's only used for notices which is left/right already
            if (newPlacement == VerticalAlignment.Top)
            {
                // Top
                Grid.SetRow(DescriptionText, 0);
                TopRow.Height = new GridLength(1, GridUnitType.Star);
                BottomRow.Height = new GridLength(VerticalGap, GridUnitType.Pixel);
                DescriptionText.VerticalAlignment = VerticalAlignment.Bottom;
            }
            else
            {
                // Bottom
                Grid.SetRow(DescriptionText, 2);
                TopRow.Height = new GridLength(VerticalGap, GridUnitType.Pixel);
                BottomRow.Height = new GridLength(1, GridUnitType.Star);
                DescriptionText.VerticalAlignment = VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// Measures the text within the current Width and at most 1000 high, then sets Height to
        /// the text height plus 30 and Width to the text width plus 2. For example, text 40 high
        /// and 120 wide gives Height 70 and Width 122. Because Width shrinks afterwards, a later
        /// call measures against the narrower width.
        /// </summary>
        public void CalculateHeight()
        {       
            // Sets the height based on the height of the text            
            DescriptionText.Width = double.NaN;   
            DescriptionText.Measure(new Size(Width, 1000));
            DescriptionText.Arrange(new Rect(0, 0, Width, 1000));

            DescriptionText.UpdateLayout();
            Height = DescriptionText.ActualHeight + 30;


            // Sets the width to fit the text            
            Width = DescriptionText.ActualWidth + 2;
            
        }
    }
}
