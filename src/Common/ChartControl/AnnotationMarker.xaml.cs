/*
 * A WPF content control that draws the marker for one annotation. It keeps the annotation it
 * stands for, exposes a Brush dependency property for coloring, and turns left and right mouse
 * presses on its main grid into MarkerClicked and MarkerRightClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for AnnotationMarker.xaml
    /// </summary>
    public partial class AnnotationMarker : ContentControl
    {
        #region DependencyProperties

        /// <summary>
        /// Registered with no metadata, so the value starts as null until something sets it. The
        /// Brush wrapper below reads and writes through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = 
            DependencyProperty.Register("Brush", typeof(Brush), typeof(AnnotationMarker));

        #endregion

        public event EventHandler MarkerClicked;
        public event EventHandler MarkerRightClicked;

        // WPF doesn't have a 'color' property on Path, which is what we want
        // to control. So make a proxy thing.
        public Brush Brush {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public Annotation RelatedAnnotation
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves RelatedAnnotation null and DataContext unset.
        /// </summary>
        public AnnotationMarker()
        {
            this.InitializeComponent();
            
        }

        public AnnotationMarker(Annotation tag) 
        {
            this.InitializeComponent();
            this.RelatedAnnotation = tag;
            

            // Makes bindings in the control's markup resolve against this control's own
            // properties, such as Brush.
            this.DataContext = this;
         

        }

        /// <summary>
        /// Handlers get this marker as sender and null event args. Handled is set for every button,
        /// even when nobody listens, so the press never bubbles to the chart underneath.
        /// </summary>
        private void MainGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MarkerClicked != null && e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                MarkerClicked(this, null);
            }

            if (MarkerRightClicked != null && e.ChangedButton == System.Windows.Input.MouseButton.Right)
            {
                MarkerRightClicked(this, null);
                e.Handled = true;
            }

            e.Handled = true;
        }
    }
}
