namespace Keysight.BenchVue.Common.DefectReporter.SystemInfo
{
    /// <summary>
    /// Defines the system queries used when gathering system information.
    /// </summary>
    internal static class SysInfoQueries
    {
        /// <summary>
        /// The flag picks the display field: Operating System shows Caption and Machine shows Name.
        /// </summary>
        public static readonly SysInfoQuery OperatingSystem = new SysInfoQuery("Operating System", "Win32_OperatingSystem", false);

        public static readonly SysInfoQuery Machine = new SysInfoQuery("Machine", "Win32_ComputerSystem", true);
    }
}
