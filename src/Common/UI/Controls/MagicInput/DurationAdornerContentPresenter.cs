using System.Windows;

namespace Keysight.BenchVue.Common.UI.Controls.MagicInput
{
    /// <summary>
    /// Adorner over one field of a duration input; holds the up/down buttons shown for that field.
    /// </summary>
    public class DurationAdornerContentPresenter : AdornerContentPresenter
    {
        public DurationAdornerContentPresenter(UIElement adornedElement) : base(adornedElement)
        {
        }

        public UpDownButtonAdorner UpDownAdorner { get; set; }
    }
}
