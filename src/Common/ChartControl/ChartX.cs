using System.Windows;
using System.Windows.Media;


namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Element that hosts the chart core visual
    /// </summary>
    internal class ChartX : System.Windows.UIElement
    {

        private ContainerVisual container;

        private ChartCore core;

        public ChartX()
        {

            container = new ContainerVisual();
            
            // The scrollbar dragging causes the chart to scale over and over until the scaling mode is set to NearestNeighbor.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);

            core = new ChartCore();
            container.Children.Add(core);
            // The container is the only visual child. VisualChildrenCount and GetVisualChild below
            // must stay consistent with it.
            AddVisualChild(container);
        }


        public void render()
        {
            core.render();
        }
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }
        protected override Visual GetVisualChild(int index)
        {
            // The index is not checked, because any index returns the single container.
            return container;
        }
    }
}
