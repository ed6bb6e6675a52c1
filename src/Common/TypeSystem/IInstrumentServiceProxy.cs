using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// service proxy for accessing the instrument list of the bench
    /// </summary>
    public interface IInstrumentServiceProxy : IBenchVueServiceProxyBase, IDisposable
    {
        /// <summary>
        /// occurs when the instrument list is updated
        /// </summary>
        event EventHandler<InstrumentManagerListChangedEventArgs> InstrumentListUpdateEvent;

        /// <summary>
        /// occurs when the refresh in progress state changes
        /// </summary>
        event EventHandler<InstrumentManagerIsRefreshInProgressEventArgs> IsRefreshInProgressChanged;

        /// <summary>
        /// occurs when the show only favorites setting changes
        /// </summary>
        event EventHandler<ShowOnlyFavortiesChangedEventArgs> ShowOnlyFavoritesChanged;

        void NotifyResourceIsAbleToConnect(InstrumentResource instrumentResource, bool isAbleToConnect);

        List<InstrumentResource> GetIDNInformation(List<InstrumentResource> resources);

        void DeviceClear(List<InstrumentResource> resources);

        InstrumentResource GetResource(string Address);

        void SetSimulationMode(bool simulated);

        void SetShowOnlyFavorites(bool showOnlyFavorites);

        /// <summary>
        /// Both sizes default to 0 when omitted. The order is height then width, the reverse of
        /// GetAppIcons, so check positional arguments.
        /// </summary>
        List<InstrumentResource> GetResourceIcons(List<InstrumentResource> resources, int height = 0, int width = 0);

        List<InstrumentResource> GetResourceList();

        bool IsRefreshInProgress();

        bool IsShowOnlyFavorites();

        bool IsSimulationMode();

        void RefreshOnStartup();

        List<IOLibraryInfo> GetIOLibraries();

        void LaunchIOLibraryGUI(IOLibraryVendor vendor);
    }

    /// <summary>
    /// List of instrument service operations
    /// </summary>
    public enum InstrumentServiceOperation
    {
        /// <summary>
        /// Lock operations have no matching method on this proxy; they appear only as operation
        /// identifiers.
        /// </summary>
        UnLockResource,
        LockResourceWait,
        LockResource,
        GetLockStatus,
        GetLockOwner,
        IsShowOnlyFavorites,
        NotifyResourceIsAbleToConnect,
        IDNResources,
        ListResources,
        GetResource,
        IsRefreshInProgress,
        GetInstIcon,
        Refresh,
        DeviceClear,
        IsSimulationMode,
        ListAllSupportedResources,
        ResetSimulatedInstrumentListToDefault,
        RequestInstrumentMetaDataRefresh,
        SetSimulationMode,
        LaunchIOLibraryGUI,
        InsertSimulatedInstrument,
        SetShowOnlyFavorites,
        RefreshOnStartup,
        GetIOLibrariesInfo,
    }

    /// <summary>
    /// List of instrument service topics
    /// </summary>
    public enum InstrumentServiceTopic
    {
        /// <summary>
        /// Only three of these topics have a matching event on the proxy. Bench index and the two
        /// simulation topics have none there.
        /// </summary>
        InstrumentListUpdateEvent,
        IsRefreshInProgressEvent,
        BenchIndexChangedEvent,
        ShowOnlyFavoritesChangedEvent,
        SimulationModeChangedEvent,
        SimulationRequestModeChangedEvent,
    }
}
