using System;
using Keysight.BenchVue.Common.TypeSystem.Interop;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Class used to notify status information for an export action
    /// This is similar to Exception notification handler in that the subscriber is notified to invoke the handler 
    /// The notification provides basic information like the state of the export action
    /// as well as the exception that has been encountered...
    /// </summary>
    public class BVExportStatusNotification
    {
        /// <summary>
        /// This data closure flag is used to indicate that the particular export trigger is a part of
        /// a larger export-all action...We don't want to show these intermediate notifications to the
        /// user but for logging and other notification activities this is used
        /// </summary>
        private bool _subExport;

        /// <summary>
        /// This is useful when raising a notification for sub-exports so that the UI can show a proper caption
        /// </summary>
        private string _subExportFilePath;

        /// <summary>
        /// Curent action state
        /// </summary>
        private ExportActionEnum _actionStatus;

        /// <summary>
        /// Error occured
        /// </summary>
        private BenchVueException _exception;

        /// <summary>
        /// Current percentage complete of the action
        /// </summary>
        private int _percentageComplete;

        /// <summary>
        /// Message to be displayed as progress bar/status messages
        /// </summary>
        private string _message;

        #region ArgMap Tokens

        /// <summary>
        /// These key strings are the format shared by ToArgMap and the ArgMap constructor. Renaming
        /// one breaks reading notifications from the other side.
        /// </summary>
        const string SubExportFilenameKey = "SubExportFilenameKey";
        const string SubExportKey = "SubExportKey";
        const string ActionStatusKey = "ActionStatusKey";
        const string ExceptionKey = "ExceptionKey";
        const string PercentageCompleteKey = "PercentageCompleteKey";
        const string MessageKey = "MessageKey";

        #endregion

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="action"></param>
        public BVExportStatusNotification(ExportActionEnum action, bool subexport = false, string subexportFileName = "")
        {
            this._actionStatus = action;
            this._percentageComplete = 0;
            this._exception = null;
            this._message = "";

            this._subExport = subexport;
            this._subExportFilePath = subexportFileName;
        }

        /// <summary>
        /// A typical error occured event basic constructor
        /// </summary>
        /// <param name="oExp"></param>
        public BVExportStatusNotification(BenchVueException oExp, bool subexport = false, string subexportFileName = "")
        {
            this._actionStatus = ExportActionEnum.errorOccurred;
            // -1 marks an error notification rather than a progress value.
            this._percentageComplete = -1;
            this._exception = oExp;
            this._message = "";

            this._subExport = subexport;
            this._subExportFilePath = subexportFileName;
        }

        public BVExportStatusNotification(int PercentageComplete, bool subexport = false, string subexportFileName = "")
        {
            this._actionStatus = ExportActionEnum.exporting;
            // The percentage is stored as given, without a range check.
            this._percentageComplete = PercentageComplete;
            this._exception = null;
            this._message = "";

            this._subExport = subexport;
            this._subExportFilePath = subexportFileName;
        }

        public BVExportStatusNotification(string msg, bool subexport = false, string subexportFileName = "")
        {
            this._actionStatus = ExportActionEnum.exporting;
            this._percentageComplete = 0;
            this._exception = null;
            this._message = msg;

            this._subExport = subexport;
            this._subExportFilePath = subexportFileName;
        }

        public BVExportStatusNotification(ArgMap oKfmap)
        {
            // ActionStatusKey and PercentageCompleteKey are read without a ContainsKey check.
            // ToArgMap always writes both.
            this._actionStatus = (ExportActionEnum)oKfmap.GetInt(ActionStatusKey);
            if (oKfmap.ContainsKey(SubExportKey))
            {
                this._subExport = oKfmap.GetBool(SubExportKey, false);
            }
            if (oKfmap.ContainsKey(ExceptionKey))
            {
                // The value must be an ArgMap. Anything else becomes null here, and the
                // BenchVueException constructor then calls ContainsKey on it.
                this._exception = new BenchVueException(oKfmap[ExceptionKey] as ArgMap);
            }

            // Keys absent from the map leave the path and message null, unlike the other
            // constructors, which use empty strings.
            if (oKfmap.ContainsKey(SubExportFilenameKey))
            {
                this._subExportFilePath = oKfmap[SubExportFilenameKey] as string;
            }

            if (oKfmap.ContainsKey(MessageKey))
            {
                this._message = oKfmap[MessageKey] as string;
            }
            this._percentageComplete = oKfmap.GetInt(PercentageCompleteKey);
        }

        public BenchVueException ExceptionInfo
        {
            get { return this._exception; }
        }

        public ExportActionEnum Status
        {
            get { return this._actionStatus; }
        }


        public int PercentageComplete
        {
            get { return this._percentageComplete; }
        }

        public string Message
        {
            get { return this._message; }
        }

        public string SubExportFilePath
        {
            get { return this._subExportFilePath; }
        }
        public bool SubExport
        {
            get { return this._subExport; }
        }

        /// <summary>
        /// Each overload builds the matching notification and sends it to the plug-in named by
        /// CallingbenchAppPluginid.
        /// </summary>
        public static void RaiseExportStatusNotification(string CallingbenchAppPluginid, ExportActionEnum action, bool subexport = false, string subexportFileName = "")
        {
            BVExportStatusNotification oNotification = new BVExportStatusNotification(action, subexport, subexportFileName);
            RaiseExportStatusNotification(CallingbenchAppPluginid, oNotification);
        }

        public static void RaiseExportStatusNotification(string CallingbenchAppPluginid, int PercentageComplete, bool subexport = false, string subexportFileName = "")
        {
            BVExportStatusNotification oNotification = new BVExportStatusNotification(PercentageComplete, subexport, subexportFileName);
            RaiseExportStatusNotification(CallingbenchAppPluginid, oNotification);
        }

        public static void RaiseExportStatusNotification(string CallingbenchAppPluginid, BenchVueException oExp, bool subexport = false, string subexportFileName = "")
        {
            BVExportStatusNotification oNotification = new BVExportStatusNotification(oExp, subexport, subexportFileName);
            RaiseExportStatusNotification(CallingbenchAppPluginid, oNotification);
        }

        public static void RaiseExportStatusNotification(string CallingbenchAppPluginid, string Message, bool subexport = false, string subexportFileName = "")
        {
            BVExportStatusNotification oNotification = new BVExportStatusNotification(Message, subexport, subexportFileName);
            RaiseExportStatusNotification(CallingbenchAppPluginid, oNotification);
        }

        static void RaiseExportStatusNotification(string CallingbenchAppPluginid, BVExportStatusNotification oStatus)
        {
            // Without a calling plug-in id there is no one to notify, so the notification is
            // silently dropped.
            if (string.IsNullOrEmpty(CallingbenchAppPluginid))
                return;

            // Failures are only logged, so a notification problem never aborts the export itself.
            try
            {
                SendToPlugin(CallingbenchAppPluginid, oStatus);
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("[exception in RaiseExportStatusNotification ] Failed to communicate  via BenchInteropClientProxy" + e.Message);
            }
        }

        /// <summary>
        /// A new proxy is created for every notification. Kept apart so that a host without WPF,
        /// which cannot load the proxy, fails here, inside the caller's try, and not when the
        /// caller itself is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void SendToPlugin(string CallingbenchAppPluginid, BVExportStatusNotification oStatus)
        {
            BenchAppServiceProxy benchappIterface = new BenchAppServiceProxy(CallingbenchAppPluginid);

            benchappIterface.RaiseDataExportNotification(oStatus);
        }

        public override string ToString()
        {
            // A null exception adds nothing after "Error message: ". Otherwise its ToString gives
            // code, message and stack.
            return "State:" +  this._actionStatus.ToString() +  " Percentage done: " + this._percentageComplete.ToString() + " Error message: " + _exception;
        }

        public virtual ArgMap ToArgMap()
        {
            ArgMap oToArgMap = new ArgMap();

            oToArgMap[ActionStatusKey] = (int)this._actionStatus;
            // The exception's own KingfisherObject is stored, not a copy, so later changes to it
            // show in this map.
            if (this._exception != null)
                oToArgMap[ExceptionKey] = this._exception.KingfisherObject;

            oToArgMap[PercentageCompleteKey] = this._percentageComplete;

            // An empty message or path is left out, and reads back as null.
            if (!string.IsNullOrEmpty(this._message))
                oToArgMap[MessageKey] = this._message;

            if (!string.IsNullOrEmpty(this._subExportFilePath))
                oToArgMap[SubExportFilenameKey] = this._subExportFilePath;

            // SubExportKey is always written, so maps built here always carry the flag.
            oToArgMap[SubExportKey] = this._subExport;

            return oToArgMap;
        }
    }
}
