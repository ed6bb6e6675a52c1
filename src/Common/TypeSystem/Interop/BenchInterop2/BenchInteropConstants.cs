/*
 * Defines the string names used by the bench interop layer: host request names for window control,
 * export, play and pause, state save and load and other actions, host notification names, argument
 * keys and a drag-data key. Every value is spelled exactly like its member name, with the
 * spellings as they stand.
 */
namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    public class BenchInteropConstants
    {
        #region "Request handling"
        /// <summary>
        /// Each value repeats its member name character for character; a new constant should follow
        /// the same pattern so that name and value never diverge.
        /// </summary>
        public const string BenchInteropHostRequestPopIn = "BenchInteropHostRequestPopIn";
        public const string BenchInteropHostRequestPopOut = "BenchInteropHostRequestPopOut";
        public const string BenchInteropHostRequestCloseApplication = "BenchInteropHostRequestCloseApplication";
        public const string BenchInteropHostRequestRestoreChilds = "BenchInteropHostRequestRestoreChilds";
        public const string BenchInteropHostRequestMinimizChilds = "BenchInteropHostRequestMinimizChilds";
        public const string BenchInteropHostRequestWindowActivate = "BenchInteropHostRequestWindowActivate";
        public const string BenchInteropHostRequestAppVisible = "BenchInteropHostRequestAppVisible";
        public const string BenchInteropHostRequestIsAppSafeToPerformOperation = "BenchInteropHostRequestIsAppSafeToPerformOperation";
        public const string BenchInteropHostRequestIsAppPopIn = "BenchInteropHostRequestIsAppPopIn";
        public const string BenchInteropHostRequestAppTitle = "BenchInteropHostRequestAppTitle";

        /// <summary>
        /// Export requests: the export itself, its cancellation and the prerequisite check, kept as
        /// a separate block.
        /// </summary>
        public const string BenchInteropHostRequestBenchExport = "BenchInteropHostRequestBenchExport";
        public const string BenchInteropHostRequestCancelExport = "BenchInteropHostRequestCancelExport";
        public const string BenchInteropHostRequestVerifyExportPrerequiste = "BenchInteropHostRequestVerifyExportPrerequiste";
        
        /// <summary>
        /// Play, pause, state save and load, availability, help, licence enabling and app data
        /// clearing requests.
        /// </summary>
        public const string BenchInteropHostRequestPlay = "BenchInteropHostRequestPlay";
        public const string BenchInteropHostRequestPause = "BenchInteropHostRequestPause";
        public const string BenchInteropHostRequestStateSave = "BenchInteropHostRequestStateSave";
        public const string BenchInteropHostRequestStateLoad = "BenchInteropHostRequestStateLoad";
        public const string BenchInteropHostRequestBenchAvailability = "BenchInteropHostRequestBenchAvailability";
        public const string BenchInteropHostRequestHelp = "BenchInteropHostRequestHelp";
        public const string BenchInteropHostRequestLicenseEnable = "BenchInteropHostRequestLicenseEnable";
        public const string BenchInteropHostRequestAppDataClear = "BenchInteropHostRequestAppDataClear";


        #endregion
        #region "Host notification"
        /// <summary>
        /// Notification names still carry the BenchInteropHostRequest prefix, so the prefix alone
        /// does not tell a request from a notification; only the region does.
        /// </summary>
        public const string BenchInteropHostRequestDeviceClear = "BenchInteropHostRequestDeviceClear";
        public const string BenchInteropHostRequestDeviceRefresh = "BenchInteropHostRequestDeviceRefresh";
        public const string BenchInteropHostRequestSetBenchIndex = "BenchInteropHostRequestSetBenchIndex";
        public const string BenchInteropHostRequestSetTitle = "BenchInteropHostRequestSetTitle";
        public const string BenchInteropHostRequestPauseErrorLogging = "BenchInteropHostRequestPauseErrorLogging";
        #endregion
        #region "Argument names"
        /// <summary>
        /// Argument keys, unlike the request names, have no prefix; ApplicationVersion and
        /// StateFile are plain key names.
        /// </summary>
        public const string ApplicationVersion = "ApplicationVersion";
        public const string StateFile = "StateFile";
        #endregion
        /// <summary>
        /// Sits outside every region; its value also equals its name.
        /// </summary>
        public const string BenchTraceDragDataObject = "BenchTraceDragDataObject";
    }
}
