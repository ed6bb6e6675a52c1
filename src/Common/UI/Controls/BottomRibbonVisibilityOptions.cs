using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Options for which parts of the bottom ribbon are shown (the ribbon's views bind to them).
    /// Like BottomRibbonExportOptions, a change is raised through PropertyChanged and Clone gives a
    /// copy. No option is read in this library yet.
    /// </summary>
    public class BottomRibbonVisibilityOptions : ViewModelBase
    {
        public BottomRibbonVisibilityOptions Clone()
        {
            return (BottomRibbonVisibilityOptions)MemberwiseClone();
        }
    }
}
