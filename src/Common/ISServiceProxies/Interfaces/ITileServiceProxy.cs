using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using System;

namespace Keysight.BenchVue.Common.ISServiceProxies.Interfaces
{
    /// <summary>
    /// GetTileForApp defaults to a timeout of 0, which blocks with no limit. Pass a positive
    /// timeout wherever the caller must not hang.
    /// </summary>
    public interface ITileServiceProxy : IBenchVueServiceProxyBase
    {
        /// <summary>
        /// Called when the tile list is updated e.g. due to moving or adding a tile. 
        /// You will have to check for View mode on this event to move the tiles in the current view.
        /// </summary>
        event EventHandler<TileListUpdatedEventArgs> TileListUpdated;


        /// <summary>
        /// A tile has been updated, on Heart beat interval. Please refer to IBenchInterop2 interface definition on what can be updated.
        /// </summary>
        event EventHandler<TileUpdatedEventArgs> TileUpdated;

        /// <summary>
        /// Deprecated - This event does not behave as a one-time app launch event. Please use IAppLaunchMonitor
        /// or use proper timeout to block Tile Service.
        /// </summary>
        event EventHandler<TileAppLaunchdEventArgs> TileAppLaunched;


        /// <summary>
        /// Moves the tile to the specified position. This could wrap around, so you don't have to bother on negative or over the list count indices.
        /// </summary>
        /// <param name="tile"></param>
        /// <param name="newIndex"></param>
        void MoveTile(TileModel tile, int newIndex);


        /// <summary>
        /// Gets the requested tile block until the tile is created, for maximum of timeout seconds. If 0 is specified, it means block infinitely.
        /// </summary>
        /// <param name="timeout">maximum wait time in seconds</param>
        /// <returns>TileModel to pass to other methods, null if not found in time</returns>
        TileModel GetTileForApp(string appID, int timeout = 0);

        /// <summary>
        /// Takes a TileModel such as GetTileForApp returns. Check it for null first, since that
        /// call returns null on timeout.
        /// </summary>
        void SubscribeToTileEvents(TileModel tile);

    }
}
