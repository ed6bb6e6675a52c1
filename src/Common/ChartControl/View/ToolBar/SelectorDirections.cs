/*
 * Two-valued orientation enums for the offset and scale selectors.
 */
namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    public enum OffsetSelectorDirection
    {
        Horizontal = 0,
        Vertical
    }

    public enum ScaleSelectorDirection
    {
        Horizontal = 0,
        Vertical
    }
}
