/*
 * Three modes for handling channel scale and offset interaction.
 */
namespace Keysight.BenchVue.Common.ChartControl.ViewModel.Composite
{
    public enum ChannelScaleOffsetInteractionMode
    {
        ToChart = 0,
        ToInstrument,
        Manipulative
    }
}
