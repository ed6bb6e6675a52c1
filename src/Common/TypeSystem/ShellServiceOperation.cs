/*
 * Collects the names of requests the desktop shell serves, bench and data browser shell requests,
 * the shell's settings tabs and main views with their display text, and the tile service's
 * operations and published topics.
 */
using System.ComponentModel;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum ShellServiceOperation
    {
        ShowTabRequest,
        FocusRequest,
        KillRequest,
        GetInstrumentNumberRequest,
        GetWindowHandleRequest,
        ShowSettingsRequest,
        GlobalLicenseRequest,
        SelectAppRequest,
        CancelExport,
        RequestRefresh,
        RequestCurrentBenchVueSkin,
        RequestAppsInUpdation,
        RequestIsAppUpdationInProgress,
        GetAnalyticsIsOptedFor,
        RequestGetAppLocalInstalledVersionSupported,
        IsApplicationReady,
    }

    public enum BenchShellServiceOperation
    {
        BenchAppExportProgressUpdate,
        BenchMoveToAppTab,
    }

    public enum DataBrowserShellServiceOperation
    {
        OpenDataBrowserWindow,
    }

    /// <summary>
    /// Description equals each member name, and these values start at 0, independent of
    /// PCShellTabViewVisible.
    /// </summary>
    public enum PCShellSettingsTabs
    {
        [Description("Update")]
        Update,
        [Description("Email")]
        Email,
        [Description("Mobile")]
        Mobile,
        [Description("Privacy")]
        Privacy,
    }

    /// <summary>
    /// Update here is value 8 while PCShellSettingsTabs.Update is 0, so converting between the two
    /// enums by number picks the wrong member; DataManager's Description carries a space, "Data
    /// Manager".
    /// </summary>
    public enum PCShellTabViewVisible
    {
        [Description("None")]
        None,
        [Description("Bench")]
        Bench,
        [Description("Library")]
        Library,
        [Description("Applications")]
        Applications,
        [Description("Store")]
        Store,
        [Description("Settings")]
        Settings,
        [Description("Data Manager")]
        DataManager,
        [Description("ApplicationDescriptionView")]
        ApplicationDescriptionView,
        [Description("Update")]
        Update,
        [Description("WhatsNew")]
        WhatsNew,
        [Description("Home")]
        Home,
    }

    /// <summary>
    /// Tile operations are requests, while TileServiceTopic below names notifications about tiles.
    /// </summary>
    public enum TileServiceOperation
    {
        GetTileForApp,
        MoveTile,
        GetTiles,
    }

    public enum TileServiceTopic
    {
        TileAppLaunched,
        TileListUpdated,
    }
}
