using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.DefectReporter
{
    /// <summary>
    /// Draws watermark content half transparent over a Control. The adorned element must be a
    /// Control: the constructor casts it and throws otherwise.
    /// </summary>
    class WatermarkAdorner : Adorner
    {
        #region Public Methods

        /// <summary>
        /// Construct the <see cref="WatermarkAdorner"/>.
        /// </summary>
        /// <param name="adornedElement">
        /// The element being adorned.
        /// </param>
        /// <param name="watermark">
        /// The watermark.
        /// </param>
        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            // Mouse input passes through to the control underneath.
            this.IsHitTestVisible = false;

            this.contentPresenter = new ContentPresenter();
            this.contentPresenter.Content = watermark;
            this.contentPresenter.Opacity = 0.5;
            // Offset by the control's left and top margin plus padding, so the watermark starts
            // where the control's own content starts.
            this.contentPresenter.Margin = new Thickness(this.Control.Margin.Left + this.Control.Padding.Left, this.Control.Margin.Top + this.Control.Padding.Top, 0, 0);

            // Item lists other than ComboBox show the watermark centred instead.
            if (this.Control is ItemsControl && !(this.Control is ComboBox))
            {
                this.contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                this.contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Hide the control adorner when the adorned element is hidden.
            var binding = new Binding("IsVisible");
            binding.Source = adornedElement;
            binding.Converter = new BooleanToVisibilityConverter();
            this.SetBinding(VisibilityProperty, binding);
        }
        #endregion //Public Methods

        #region Protected Overrides

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // The only visual child is the content presenter, so GetVisualChild ignores the
                // index.
                return 1;
            }
        }

        #endregion //Protected Overrides

        #region Private Methods

        /// <summary>
        /// Gets the control being adorned.
        /// </summary>
        private Control Control
        {
            get
            {
                return (Control)this.AdornedElement;
            }
        }

        /// <summary>
        /// Gets the visual child at the specified index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The <see cref="Visual"/> child.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            return this.contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The overlay is sized to the control's rendered size rather than the given
            // constraint, so it covers the whole control.
            this.contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
        #endregion //Private Methods

        #region Fields

        private readonly ContentPresenter contentPresenter;

        #endregion //Fields        
    }
}
