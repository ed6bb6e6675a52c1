/*
 * Names bench-level commands, the pop-in state of a bench client, and the two tile kinds, whose
 * Description text matches the member names.
 */
using System.ComponentModel;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    public enum BenchOperation
    {
        /// <summary>
        /// None is value 0, so an unset BenchOperation means no command.
        /// </summary>
        None,
        CloseBench,
        LoadStateFile,
        SaveStateFile,
        DeviceClear,
        DeviceRefresh,
        PopIn,
        LanguageChange,
        RunAutomation,
    }

    public enum BenchPopInClientStates
    {
        PoppedIn,
        PoppedOut,
        InTransit,
    }

    public enum TileStates
    {
        [Description("InstrumentTile")]
        InstrumentTile,
        [Description("ApplicationTile")]
        ApplicationTile,
    }
}
