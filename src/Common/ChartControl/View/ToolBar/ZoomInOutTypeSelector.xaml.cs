/*
 * Groups bindable settings for a zoom-type chooser: the selected ZoomInOutType plus a header and
 * label and tooltip text for the normal and XY options. None of the properties has a change
 * callback, so setting them only stores the value. Layout and any visual reaction come from the
 * markup loaded by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Keysight.BenchVue.Common.ChartControl.Model;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    /// <summary>
    /// Interaction logic for ZoomInOutTypeSelector.xaml
    /// </summary>
    public partial class ZoomInOutTypeSelector : UserControl
    {
        /// <summary>
        /// Defaults to NormalZoom; the same enum drives the visual state of ZoomInTool and
        /// ZoomOutTool, so binding all three to one source keeps them consistent.
        /// </summary>
        public static readonly DependencyProperty ZoomInOutTypeProperty = DependencyProperty.Register("ZoomInOutType",
            typeof(ZoomInOutType), typeof(ZoomInOutTypeSelector), new PropertyMetadata(ZoomInOutType.NormalZoom));

        /// <summary>
        /// The header and the option text and tooltip properties all default to null, so nothing is
        /// shown for them until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ZoomInOutTypeSelector), new PropertyMetadata(null));

        public static readonly DependencyProperty ZoomInOutSelectorNormalProperty = DependencyProperty.Register("ZoomInOutSelectorNormal", typeof(string), typeof(ZoomInOutTypeSelector), new PropertyMetadata(null));

        public static readonly DependencyProperty ZoomInOutSelectorNormalToolTipProperty = DependencyProperty.Register("ZoomInOutSelectorNormalToolTip", typeof(string), typeof(ZoomInOutTypeSelector), new PropertyMetadata(null));

        public static readonly DependencyProperty ZoomInOutSelectorXYProperty = DependencyProperty.Register("ZoomInOutSelectorXY", typeof(string), typeof(ZoomInOutTypeSelector), new PropertyMetadata(null));

        public static readonly DependencyProperty ZoomInOutSelectorXYToolTipProperty = DependencyProperty.Register("ZoomInOutSelectorXYToolTip", typeof(string), typeof(ZoomInOutTypeSelector), new PropertyMetadata(null));

        /// <summary>
        /// A plain wrapper with no validation; any ZoomInOutType value is accepted and stored.
        /// </summary>
        public ZoomInOutType ZoomInOutType
        {
            get => (ZoomInOutType) GetValue(ZoomInOutTypeProperty);
            set => this.SetValue(ZoomInOutTypeProperty, value);
        }

        public string Header
        {
            get => (string) GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string ZoomInOutSelectorNormal
        {
            get => (string) GetValue(ZoomInOutSelectorNormalProperty);
            set => SetValue(ZoomInOutSelectorNormalProperty, value);
        }

        public string ZoomInOutSelectorNormalToolTip
        {
            get => (string) GetValue(ZoomInOutSelectorNormalToolTipProperty);
            set => SetValue(ZoomInOutSelectorNormalToolTipProperty, value);
        }

        public string ZoomInOutSelectorXY
        {
            get => (string) GetValue(ZoomInOutSelectorXYProperty);
            set => SetValue(ZoomInOutSelectorXYProperty, value);
        }

        public string ZoomInOutSelectorXYToolTip
        {
            get => (string) GetValue(ZoomInOutSelectorXYToolTipProperty);
            set => SetValue(ZoomInOutSelectorXYToolTipProperty, value);
        }
        /// <summary>
        /// Only loads the markup; no handlers or defaults are set here.
        /// </summary>
        public ZoomInOutTypeSelector()
        {
            this.InitializeComponent();
        }
    }
}
