/*
 * Collects the string identifiers that the pop-in and app-service code pass over the
 * communications fabric, and each value is the same text as its constant name. One entry,
 * BenchInteropBenchPopServiceName, is the default service name that BenchPopInClient and
 * BenchPopInShellServiceProxy fall back to; the rest are operation ids. Ids containing HostRequest
 * travel toward the application side, where BenchAppServiceProxy sends them or BenchPopInClient
 * dispatches them. The two ClientRequest ids go from the application to the pop-in service.
 */
namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    public class BenchAppServiceConstants
    {
        //UI Services
        public const string BenchInteropBenchPopServiceName = "BenchInteropBenchPopServiceName";

        /// <summary>
        /// BenchPopInClient receives these two and answers by raising its HostPopIn or HostPopOut
        /// event.
        /// </summary>
        public const string BenchInteropHostRequestPopIn = "BenchInteropHostRequestPopIn";
        public const string BenchInteropHostRequestPopOut = "BenchInteropHostRequestPopOut";

        public const string BenchInteropHostRequestPopInTopLevel = "BenchInteropHostRequestPopInTopLevel";
        public const string BenchInteropHostRequestWindowActivate = "BenchInteropHostRequestWindowActivate";
        public const string BenchInteropHostRequestAppVisible = "BenchInteropHostRequestAppVisible";
        /// <summary>
        /// BenchPopInClient answers this with an ArgMap whose IsPoppedIn entry is true only while
        /// its State is PoppedIn.
        /// </summary>
        public const string BenchInteropHostRequestIsAppPoppedIn = "BenchInteropHostRequestIsAppPoppedIn";
        public const string BenchInteropHostRequestWindowMoved = "BenchInteropHostRequestWindowMoved";

        public const string BenchInteropClientRequestPopIn = "BenchInteropClientRequestPopIn";
        public const string BenchInteropClientRequestPopOut = "BenchInteropClientRequestPopOut";

        public const string BenchInteropHostRequestBenchExport = "BenchInteropHostRequestBenchExport";
        public const string BenchInteropHostRequestCancelExport = "BenchInteropHostRequestCancelExport";
        /// <summary>
        /// This id is also the reply key that VerifyExportPrerequisites reads its boolean result
        /// from, so the id and the key must stay identical.
        /// </summary>
        public const string BenchInteropHostRequestVerifyExportPrerequiste = "BenchInteropHostRequestVerifyExportPrerequiste";
        public const string BenchInteropHostRequestIsAppSafeToPerformOperation = "BenchInteropHostRequestIsAppSafeToPerformOperation";
        public const string BenchInteropHostRequestCloseApplication = "BenchInteropHostRequestCloseApplication";

        public const string BenchInteropHostRequestPlay = "BenchInteropHostRequestPlay";
        public const string BenchInteropHostRequestStop = "BenchInteropHostRequestStop";
        public const string BenchInteropHostRequestStateLoad = "BenchInteropHostRequestStateLoad";
        public const string BenchInteropHostRequestStateSave = "BenchInteropHostRequestStateSave";
        public const string BenchInteropHostRequestHelp = "BenchInteropHostRequestHelp";
        public const string BenchInteropHostRequestLicenseEnable = "BenchInteropHostRequestLicenseEnable";
        public const string BenchInteropHostRequestLanguageChange = "BenchInteropHostRequestLanguageChange";

        public const string BenchInteropHostRequestAppDataClear = "BenchInteropHostRequestAppDataClear";
        public const string BenchInteropHostRequestDeviceClear = "BenchInteropHostRequestDeviceClear";
        public const string BenchInteropHostRequestDeviceRefresh = "BenchInteropHostRequestDeviceRefresh";

        public const string BenchInteropHostRequestSetBenchIndex = "BenchInteropHostRequestSetBenchIndex";
        public const string BenchInteropHostRequestSetTitle = "BenchInteropHostRequestSetTitle";

        public const string BenchInteropHostRequestPauseErrorLogging = "BenchInteropHostRequestPauseErrorLogging";
        public const string BenchInteropHostRequestDataExportNotification = "BenchInteropHostRequestDataExportNotification";

        public const string BenchInteropHostRequestSkinChanged = "BenchInteropHostRequestSkinChanged";
    }
}
