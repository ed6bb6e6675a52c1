/*
 * Shows a zoom-out button whose visual state follows the current ZoomInOutType and exposes a
 * Command for the action. Changing ZoomInOutType runs HandleZoomInOutTypeChanged, which calls
 * SetZoomState to pick the normal or XY visual state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keysight.BenchVue.Common.ChartControl.Model;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    /// <summary>
    /// Interaction logic for ZoomOutTool.xaml
    /// </summary>
    public partial class ZoomOutTool : UserControl
    {
        /// <summary>
        /// The callback fires only on a change, so a control left at the default NormalZoom never
        /// reaches SetZoomState through it.
        /// </summary>
        public static readonly DependencyProperty ZoomInOutTypeProperty = DependencyProperty.Register("ZoomInOutType",
            typeof(ZoomInOutType), typeof(ZoomOutTool), new UIPropertyMetadata(ZoomInOutType.NormalZoom, HandleZoomInOutTypeChanged));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ZoomOutTool), new PropertyMetadata(null));

        public static void HandleZoomInOutTypeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ZoomOutTool rot = obj as ZoomOutTool;
            rot.SetZoomState((ZoomInOutType)args.NewValue);
        }

        public ZoomInOutType ZoomInOutType
        {
            get => (ZoomInOutType) GetValue(ZoomInOutTypeProperty);
            set => this.SetValue(ZoomInOutTypeProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand) this.GetValue(CommandProperty);
            set => this.SetValue(CommandProperty, value);
        }

        public ZoomOutTool()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only NormalZoom and XYZoom map to a state; other values leave the state unchanged.
        /// </summary>
        public void SetZoomState(ZoomInOutType type)
        {
            if (type == ZoomInOutType.NormalZoom)
            {
                VisualStateManager.GoToState(this, "NormalZoomState", true);
            }
            else if (type == ZoomInOutType.XYZoom)
            {
                VisualStateManager.GoToState(this, "XYZoomState", true);
            }
        }
    }
}
