/*
 * Names the destinations and content kinds offered by the bottom ribbon's export, plus the
 * contract for handling a connection's connect command.
 */
namespace Keysight.BenchVue.Common.UI.ViewModels
{
    /// <summary>
    /// None is the last member, value 8, so a default destination is Clipboard, not None.
    /// </summary>
    public enum BottomRibbonExportDestination
    {
        Clipboard,
        File,
        Email,
        Matlab,
        Excel,
        Word,
        HDF5,
        CSV,
        None,
    }

    public enum BottomRibbonExportType
    {
        Screenshot,
        Data,
        Measurements,
        None,
    }

    /// <summary>
    /// handles the connect command of a connection
    /// </summary>
    public interface IHandleConnectCommand
    {
        /// <summary>
        /// The implementer receives the ConnectionViewModel instance the command belongs to.
        /// </summary>
        void HandleConnectCommand(ConnectionViewModel connectInst);
    }
}
