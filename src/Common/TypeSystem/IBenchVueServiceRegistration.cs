using Keysight.BenchVue.Common.Licensing;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Exports supported by this plugin.
    /// </summary>
    public enum BenchInteropExportOptions { Screenshot, Data, ByteData, Traces, Measurements,AllBenchApps, All, None }


    /// <summary>
    /// Possible app command lines that bench exposes
    /// </summary>
    public enum ApplicationCommandLineType
    {
        /// <summary>
        /// Unknown is 0, so an unset field reads as Unknown, not GenericISApp.
        /// </summary>
        Unknown,
        GenericISApp
    }
}
