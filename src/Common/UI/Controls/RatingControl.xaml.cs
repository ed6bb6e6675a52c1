/*
 * A star rating control that keeps two values. ActualRating is the committed rating. Value is the
 * star count currently shown, which follows the mouse while hovering. A change to either value
 * runs RatingChanged, which checks the first N toggle buttons in the content grid and unchecks the
 * rest. beforeHovering holds the committed rating so that MouseLeave can restore it and a second
 * click on the same star can lower the rating by one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for RatingControl.xaml
    /// </summary>
    public partial class RatingControl : UserControl
    {
        public RatingControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Holds the star count currently shown. The mouse handlers change it to preview a rating
        /// without committing it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(RatingControl), new FrameworkPropertyMetadata(default(int),FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,RatingChanged));
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                // Apply some validation restriction
                if (value < 0)
                {
                    SetValue(ValueProperty, 0);
                }
                else if(value > _max)
                {
                    SetValue(ValueProperty, _max);
                }
                else
                {
                    SetValue(ValueProperty, value);
                }
            }
        }

        /// <summary>
        /// Holds the committed rating. Its changes also update beforeHovering in RatingChanged.
        /// </summary>
        public static readonly DependencyProperty ActualRatingProperty =
                          DependencyProperty.Register("ActualRating", typeof(int), typeof(RatingControl), new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, RatingChanged));
        public int ActualRating
        {
            get { return (int)GetValue(ActualRatingProperty); }
            set
            {
                // Apply some validation restriction
                if (value < 0)
                {
                    SetValue(ActualRatingProperty, 0);
                }
                else if (value > _max)
                {
                    SetValue(ActualRatingProperty, _max);
                }
                else
                {
                    SetValue(ActualRatingProperty, value);
                }
            }
        }

        /// <summary>
        /// Upper bound used by both setters.
        /// </summary>
        private int _max = 5;
        // when the actual property changes, this calls
        // gets called and we change other things in the 
        // user control (the star toggle buttons).
        private static void RatingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var myRating = sender as RatingControl;
            int newValue = (int)e.NewValue;
            // Only a committed rating changes beforeHovering, so hovering over a star leaves the
            // value that MouseLeave restores untouched.
            if (e.Property == ActualRatingProperty)
            {
                myRating.beforeHovering = newValue;
            }

            // Stars are counted by child position: a newValue of 3 checks the ToggleButtons at
            // child indexes 0 to 2 and unchecks every later one. Children that are not
            // ToggleButtons still take up an index.
            var things = ((Grid)myRating.Content).Children;

            ToggleButton tButton = null;
            for (int i = 0; i < newValue; i++)
            {
                tButton = things[i] as ToggleButton;
                if (tButton != null)
                {
                    tButton.IsChecked = true;
                }
            }

            for (int i = newValue; i < things.Count; i++)
            {
                tButton = things[i] as ToggleButton;
                if (tButton != null)
                {
                    tButton.IsChecked = false;
                }
            }
        }



        /// <summary>
        /// The last committed rating, which the click and MouseLeave handlers read.
        /// </summary>
        private int beforeHovering;

        private void ClickEventHandler(object sender, RoutedEventArgs args)
        {
            // get index of clicked star
            int index = int.Parse((sender as ToggleButton).Tag.ToString());

            // if the user clicked on the same star twice
            // step back by one star
            if (index == this.beforeHovering)
            {
                index--;
            }

            // set rating to current star
            this.ActualRating = index;
            this.beforeHovering = index;
        }

        private void ToggleButton_MouseEnter(object sender, MouseEventArgs e)
        {
            int index = int.Parse((sender as ToggleButton).Tag.ToString());
            // Previews the hovered star's number through the clamping setter. RatingChanged then
            // redraws the stars.
            this.Value = index;
        }

        private void ToggleButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the display to the committed rating.
            this.Value = this.beforeHovering;
        }
    }
}
