/*
 * Gives an application typed methods for sending requests to a named peer over the communications
 * fabric. Each method packs its arguments into an ArgMap under fixed keys and sends it with an id
 * from BenchAppServiceConstants. Methods built on Call get no reply. Methods built on CallWait
 * block until the reply or the timeout; in most of them a missing ErrorCode counts as 0, and a
 * nonzero code becomes an exception built from the reply map. Enum arguments cross the wire as
 * ints, and nested objects travel as their own ArgMaps.
 */
using Keysight.BenchVue.Common.UI.Assets.Wsl;
using Keysight.CommunicationsFabric.Protocol;
using System;
using Application = System.Windows.Application;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    public class BenchAppServiceProxy : ServiceProxyBase, IDisposable
    {
        #region Constructor
        /// <summary>
        /// Set by SetPopInHost; constructing the host starts its background connection to the
        /// client named in the args.
        /// </summary>
        private BenchPopInHost BenchPopInHost;

        public BenchAppServiceProxy(string appName)
            : base(appName, false) { }

        public void SetPopInHost(BenchPopInClientArgs args)
        {
            BenchPopInHost = new BenchPopInHost(args);
        }

        #endregion

        #region App Methods

        /// <summary>
        /// The AppCanCancel flag is sent with Call, so this method gets no reply and cannot learn
        /// whether the close was cancelled.
        /// </summary>
        public void CloseApplication(bool appCanCancel = false)
        {
            var argmap = new ArgMap
            {
                {"AppCanCancel", appCanCancel}
            };
            Call(BenchAppServiceConstants.BenchInteropHostRequestCloseApplication, argmap);
        }

        public void SetAppVisible(bool isVisible)
        {
            var argmap = new ArgMap { { "IsVisible", isVisible } };
            Call(BenchAppServiceConstants.BenchInteropHostRequestAppVisible, argmap);
        }

        public void SetLicenseEnable(bool bEnableAllLiceses)
        {
            var argmap = new ArgMap { { "GlobalLicense", bEnableAllLiceses } };
            Call(BenchAppServiceConstants.BenchInteropHostRequestLicenseEnable, argmap);
        }

        public void Help()
        {
            var argmap = new ArgMap();
            Call(BenchAppServiceConstants.BenchInteropHostRequestHelp, argmap);
        }

        /// <summary>
        /// Blocks for up to Constant.DefaultKFCallTimeout and then hands the reply to
        /// IsAppSafeMessage.FromArgMap, which needs Safe and AppStateCode in the map. A nonzero
        /// ErrorCode throws before that parsing happens.
        /// </summary>
        public IsAppSafeMessage IsAppSafeToPerformOperation(BenchOperation eOperation)
        {
            // The operation travels as its int value, so both sides must agree on the
            // BenchOperation numbering.
            var argmap = new ArgMap { { "BenchOperation", (int)eOperation } };
            var retVal = CallWait(BenchAppServiceConstants.BenchInteropHostRequestIsAppSafeToPerformOperation, argmap, Constant.DefaultKFCallTimeout);
            var errorCode = 0;
            if (retVal.ContainsKey("ErrorCode"))
                errorCode = (int)retVal["ErrorCode"];

            if (errorCode != 0) throw BenchVueException.GetExceptionObject(retVal);

            return IsAppSafeMessage.FromArgMap(retVal);
        }
        #endregion

        #region Skin Methods

        public void AppDataClear()
        {
            var argmap = new ArgMap();
            // The reply is not inspected; the call only waits for it or for the timeout.
            CallWait(BenchAppServiceConstants.BenchInteropHostRequestAppDataClear, argmap, Constant.DefaultKFCallTimeout);
        }

        public void SkinChanged(BenchVueSkinChangedEventArgs skinArgs)
        {
            // The skin arguments are nested as their own ArgMap under a single key.
            var argmap = new ArgMap { { "BenchVueSkinChangedEventArgs", skinArgs.ToArgMap() } };
            CallWait(BenchAppServiceConstants.BenchInteropHostRequestSkinChanged, argmap, Constant.DefaultKFCallTimeout);
        }
        #endregion

        #region Play/Stop Methods
        public void Play(DateTime playTime)
        {
            // ToFileTime turns the time into a Windows file time, a long count of 100-nanosecond
            // intervals in UTC, so the peer receives a plain number. Times earlier than the
            // file-time epoch throw ArgumentOutOfRangeException here.
            var fileTime = playTime.ToFileTime();
            var argmap = new ArgMap { { "TimeData", fileTime } };

            var retVal = CallWait(BenchAppServiceConstants.BenchInteropHostRequestPlay, argmap, Constant.DefaultKFCallTimeout);
            // ErrorCode is optional in the reply and absent means success: a reply of {} returns
            // normally, while {ErrorCode: 5} throws.
            var errorCode = 0;
            if (retVal.ContainsKey("ErrorCode"))
                errorCode = (int)retVal["ErrorCode"];

            if (errorCode != 0) throw BenchVueException.GetExceptionObject(retVal);
        }

        public void Stop()
        {
            var retVal = CallWait(BenchAppServiceConstants.BenchInteropHostRequestStop, new ArgMap(), Constant.DefaultKFCallTimeout);
            var errorCode = 0;
            if (retVal.ContainsKey("ErrorCode"))
                errorCode = (int)retVal["ErrorCode"];

            if (errorCode != 0)
                throw BenchVueException.GetExceptionObject(retVal);
        }
        #endregion

        #region ExportData Methods

        public void RequestCancelExport()
        {
            var argmap = new ArgMap();
            Call(BenchAppServiceConstants.BenchInteropHostRequestCancelExport, argmap);
        }

        public void InitiateExport(BenchInteropExportOptions option, BenchInteropExportTargets target, string strGlobalExportPath = null, CallSuccessCallback oFuncHandler = null)
        {
            var argmap = new ArgMap {
                { "BenchInteropExportOptions", (int)option },
                { "BenchInteropExportTargets", (int)target }
            };
            // The path is added only when non-empty, so null and an empty string both send a map
            // with no BenchInteropExportGlobalPath entry.
            if (!string.IsNullOrEmpty(strGlobalExportPath))
            {
                argmap.Add("BenchInteropExportGlobalPath", strGlobalExportPath);
            }
            Call(BenchAppServiceConstants.BenchInteropHostRequestBenchExport, argmap);
        }
        public bool VerifyExportPrerequisites(BenchInteropExportOptions option, BenchInteropExportTargets target, CallSuccessCallback oFuncHandler = null)
        {
            var argmap = new ArgMap {
                { "BenchInteropExportOptions", (int)option },
                { "BenchInteropExportTargets", (int)target }
            };

            bool bResult = false;
            var retVal = CallWait(BenchAppServiceConstants.BenchInteropHostRequestVerifyExportPrerequiste, argmap, Constant.DefaultKFCallTimeout);
            int errorCode = 0;
            if (retVal.ContainsKey("ErrorCode"))
                errorCode = (int)retVal["ErrorCode"];
            if (errorCode != 0)
            {
                throw BenchVueException.GetExceptionObject(retVal);
            }
            // A successful reply without this key yields false, so a peer that answers with no
            // verdict reads as prerequisites not met.
            if (retVal.ContainsKey(BenchAppServiceConstants.BenchInteropHostRequestVerifyExportPrerequiste))
            {
                bResult = retVal.GetBool(BenchAppServiceConstants.BenchInteropHostRequestVerifyExportPrerequiste);
            }
            return bResult;
        }
        #endregion

        #region State I/O Methods

        /// <summary>
        /// A null timeout becomes Constant.DefaultKFCallTimeout. The request carries no arguments,
        /// and after the error check the whole reply map goes back to the caller, who picks the
        /// state data out by key.
        /// </summary>
        public ArgMap RequestStateFile(TimeSpan? timeOut = null)
        {
            if (timeOut == null)
                timeOut = Constant.DefaultKFCallTimeout;
            var rets = CallWait(BenchAppServiceConstants.BenchInteropHostRequestStateSave, (ArgMap)null, timeOut);
            int errorCode = 0;
            if (rets.ContainsKey("ErrorCode"))
                errorCode = (int)rets["ErrorCode"];
            if (errorCode != 0)
            {
                throw BenchVueException.GetExceptionObject(rets);
            }
            return rets;
        }
        public bool ApplyStateFile(byte[] stateFile)
        {
            var argmap = new ArgMap { { "StateFile", stateFile } };
            // Loading gets a fixed 30-second wait instead of the default timeout. The only value
            // returned is true; an error reported through ErrorCode shows up as an exception
            // instead.
            var rets = CallWait(BenchAppServiceConstants.BenchInteropHostRequestStateLoad, argmap, TimeSpan.FromSeconds(30));
            int errorCode = 0;
            if (rets.ContainsKey("ErrorCode"))
                errorCode = (int)rets["ErrorCode"];
            if (errorCode != 0)
            {
                throw BenchVueException.GetExceptionObject(rets);
            }
            return true;
        }

        #endregion

        public void RaiseDataExportNotification(BVExportStatusNotification oStatus)
        {
            // The export status is nested as its own ArgMap and sent with Call, so no reply is
            // awaited.
            var argmap = new ArgMap { { "BVExportStatusNotification", oStatus.ToArgMap() } };
            Call(BenchAppServiceConstants.BenchInteropHostRequestDataExportNotification, argmap);
        }

        /// <summary>
        /// Follows the same pattern as Stop: it waits for the reply and throws on a nonzero
        /// ErrorCode.
        /// </summary>
        public void RequestDeviceClear()
        {
            var retVal = CallWait(BenchAppServiceConstants.BenchInteropHostRequestDeviceClear, new ArgMap(), Constant.DefaultKFCallTimeout);
            int errorCode = 0;
            if (retVal.ContainsKey("ErrorCode"))
                errorCode = (int)retVal["ErrorCode"];
            if (errorCode != 0)
            {
                throw BenchVueException.GetExceptionObject(retVal);
            }
        }

        public void RequestDeviceRefresh()
        {
            var retVal = CallWait(BenchAppServiceConstants.BenchInteropHostRequestDeviceRefresh, new ArgMap(), Constant.DefaultKFCallTimeout);
            int errorCode = 0;
            if (retVal.ContainsKey("ErrorCode"))
                errorCode = (int)retVal["ErrorCode"];
            if (errorCode != 0)
            {
                throw BenchVueException.GetExceptionObject(retVal);
            }
        }

        #region Bench Index/Title Changed

        /// <summary>
        /// Both the bench index and the title notifications are sent with Call and carry a single
        /// value, under NewIndex or Title.
        /// </summary>
        public void HostRequestBenchIndexChanged(int newIndex)
        {
            var argmap = new ArgMap { { "NewIndex", newIndex } };
            Call(BenchAppServiceConstants.BenchInteropHostRequestSetBenchIndex, argmap);
        }

        public void HostRequestSetTitle(string title)
        {
            var argmap = new ArgMap { { "Title", title } };
            Call(BenchAppServiceConstants.BenchInteropHostRequestSetTitle, argmap);
        }


        #endregion

        /// <summary>
        /// Builds the exception from ErrorCode and, when present, ErrorDescription, using an empty
        /// message otherwise. ErrorCode is read with a direct cast, so the map must contain it as
        /// an int.
        /// </summary>
        void HandleError(ArgMap retVal)
        {
            var errorCode = (int)retVal["ErrorCode"];
            if (errorCode != 0)
            {
                var errorMessage = "";
                if (retVal.ContainsKey("ErrorDescription"))
                    errorMessage = (String)retVal["ErrorDescription"];

                throw new BenchVueException(errorCode, errorMessage);
            }
        }

        public void HostRequestPauseErrorLogging()
        {
            CallWait(BenchAppServiceConstants.BenchInteropHostRequestPauseErrorLogging, new ArgMap(), Constant.DefaultKFCallTimeout);
        }

        public void ChangeLanguage(Resources.enumLanguages language)
        {
            var argmap = new ArgMap { { "Language", (int)language } };
            Call(BenchAppServiceConstants.BenchInteropHostRequestLanguageChange, argmap);
        }

        public void HostRequestPopIn()
        {
            // Sends the top-level pop-in id, not BenchInteropHostRequestPopIn, and waits on it
            // without checking the reply.
            CallWait(BenchAppServiceConstants.BenchInteropHostRequestPopInTopLevel, new ArgMap(), Constant.DefaultKFCallTimeout);
        }

        /// <summary>
        /// The method is empty, so disposing sends nothing to the peer and leaves the host object
        /// from SetPopInHost as it is.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
