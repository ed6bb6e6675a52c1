/*
 * Carries one export status update (file name, action, percentage, exception and message) as event
 * data for ExportFilter.ExportStatusEvent. Each typed constructor fixes the status and defaults
 * for its kind of update. ToArgMap and the ArgMap constructor move the same fields across the
 * communications framework under the string keys below.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using System;

namespace Keysight.BenchVue.DataManager
{    
    public class ExportNotificationArg : EventArgs
    {
        #region MemberVariables
        string _exportFileName;
        ExportActionEnum _exportStatus;
        DataManagerException _exception;
        int _percentageComplete;
        string _message;
        #endregion

        #region ArgumentKeys
        /// <summary>
        /// These keys are shared by ToArgMap and the ArgMap constructor, so changing one stops maps
        /// written under the old key from being read.
        /// </summary>
        private const string ExportFileNameKey = "ExportFileNameKey";
        private const string ActionStatusKey = "ActionStatusKey";
        private const string ExceptionKey = "ExceptionKey";
        private const string PercentageCompleteKey = "PercentageCompleteKey";
        private const string MessageKey = "MessageKey";
        #endregion

        public ExportNotificationArg(string fileName, ExportActionEnum action)
        {
            _exportFileName = fileName;
            _exportStatus = action;
            _percentageComplete = 0;
            _exception = null;
            _message = "";
        }

        /// <summary>
        /// Error updates always report errorOccurred, so PercentageComplete is -1 for every update
        /// built from an exception.
        /// </summary>
        public ExportNotificationArg(string fileName, DataManagerException oExp)
        {
            _exportFileName = fileName;
            _exportStatus = ExportActionEnum.errorOccurred;
            _percentageComplete = -1;
            _exception = oExp;
            _message = "";
        }

        /// <summary>
        /// The value is stored as given with no range check, and the status is always exporting.
        /// </summary>
        public ExportNotificationArg(string fileName, int PercentageComplete)
        {
            _exportFileName = fileName;
            _exportStatus = ExportActionEnum.exporting;
            _percentageComplete = PercentageComplete;
            _exception = null;
            _message = "";
        }
        public ExportNotificationArg(string fileName, string msg)
        {
            _exportFileName = fileName;
            _exportStatus = ExportActionEnum.exporting;
            _percentageComplete = 0;
            _exception = null;
            _message = msg;
        }

        /// <summary>
        /// Unlike the other constructors, this one leaves _message null rather than empty when
        /// MessageKey is absent, which is the case whenever ToArgMap was given an empty message.
        /// </summary>
        public ExportNotificationArg(ArgMap kfMap)
        {
            _exportFileName = kfMap[ExportFileNameKey] as string;
            _exportStatus = (ExportActionEnum)kfMap.GetInt(ActionStatusKey);
            _exception = kfMap.GetException();
            if (kfMap.ContainsKey(MessageKey))
                _message = kfMap[MessageKey] as string;
            _percentageComplete = kfMap.GetInt(PercentageCompleteKey);
        }

        public DataManagerException ExceptionInfo
        {
            get
            {
                return _exception;
            }
        }

        public ExportActionEnum Status 
        {
            get
            {
                return _exportStatus;
            }
        }

        public int PercentageComplete
        {
            get
            {
                return _percentageComplete;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }

        public string FileName 
        { 
            get 
            { 
                return _exportFileName; 
            } 
        }


        /// <summary>
        /// A null exception concatenates as empty text, so error-free updates end with an empty
        /// error message.
        /// </summary>
        public override string ToString()
        {
            return "State:" + _exportStatus.ToString() + " Percentage done: " + _percentageComplete + " Error message: " + _exception;
        }

        #region CommunicationsFramework

        public virtual ArgMap ToArgMap()
        {
            ArgMap kfMap = new ArgMap();
            kfMap[ActionStatusKey] = (int)_exportStatus;
            kfMap[ExportFileNameKey] = _exportFileName;
            // Exception and message are written only when present, so the reading side gets null
            // for whichever was left out.
            if (_exception != null)
                kfMap.AddException(_exception);
            kfMap[PercentageCompleteKey] = _percentageComplete;
            if(!string.IsNullOrEmpty(_message))
                kfMap[MessageKey] = _message;
            return kfMap;
        }
        #endregion
    }
}
