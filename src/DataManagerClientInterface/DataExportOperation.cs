using System;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    /// <summary>
    /// Supports exporting of dataset using the inbuilt layout to the specified file(with path).
    /// </summary>
    public class DataExportOperation
    {        
        private ICommunicationManager _cm;
        private static int _serviceNum = 0;
        private static volatile object _name_lock = new object();
        private readonly string _getServiceNameBase =
            Process.GetCurrentProcess().ProcessName + "BVDataExportService" + Process.GetCurrentProcess().Id.ToString();
        private readonly string _serviceName;
        private volatile bool _exportStarted = false;
        private bool _aborted = false;
        private int _server_thread_id;
        private FileExportTypeEnum _exportType;
        private string _fileNameWithPath;
        private BVDocument _docLayout;
        private bool _openDocumentAfterExport = true;
        private DatasetHandle _dsHandle;
        private int _percentFinished = 0;
        private string _exportMessage = null;
        private bool _is_all_done = false;
        private string _error_message = null;
        private volatile ManualResetEvent exportCompleteEvent = new ManualResetEvent(false);

        /// <summary>
        /// Returns the percentage data export operation complete
        /// </summary>
        public int PercentFinished
        {
            get
            {
                int value = 0;
                // Reports 0 until the started callback has arrived, whatever the last progress
                // value was.
                if (!IsExportStarted)
                {
                    return value;
                }

                lock (this)
                {
                    value = _percentFinished;
                }
                return value;
            }
        }

        /// <summary>
        /// Returns a value indicating whether a data export operation is started.
        /// </summary>
        public bool IsExportStarted
        {
            get
            {
                bool value = false;
                lock (this)
                {
                    value = _exportStarted;
                }
                return value;
            }
        }

        /// <summary>
        /// Returns a value indicating whether a data export operation is complete.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return _is_all_done;
            }
        }

        /// <summary>
        /// Returns a value indicating whether a data export operation is aborted.
        /// </summary>
        public bool Aborted
        {
            get
            {
                return _aborted;
            }
        }

        /// <summary>
        /// Returns the error_message if any during data export operation.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _error_message;
            }
        }        

        /// <summary>
        /// Returns the service name registered by this object. NOTES: internal for tests only
        /// </summary>
        internal string ServiceName
        {
            get
            {
                return _serviceName;
            }
        }

        /// <summary>
        /// Waits unconditionally for DataExport operation to complete. On return, Application message pump will not be serviced and flow of control should be expected to be the same as with a normal function call
        /// </summary>
        public void WaitUntilFinished()
        {
            // Returns after completion, an error or abort callback, a failed start, Abort or
            // finalization.
            exportCompleteEvent.WaitOne();
        }

        /// <summary>
        /// Waits for a DataExport operation to complete, at most for the time given by <paramref name="timeout"/>.
        /// </summary>
        /// <param name="timeout">Specifies the maximum time to wait</param>
        /// <returns>True is the transaction operation is complete</returns>
        public bool WaitUntilFinished(TimeSpan timeout)
        {
            // Returns false if the timeout elapses before any of those events.
            return exportCompleteEvent.WaitOne(timeout);
        }

        /// <summary>
        /// Initializes a DataExportOperation object instance and registers the back-channel service
        /// </summary>
        /// <param name="dsHandle">DatasetHandle object from an existing dataset</param>
        /// <param name="exportType">Export file type as defined in FileExportTypeEnum</param>
        /// <param name="fileNameWithPath">Explicit file name and path for export</param>
        /// <param name="openAfterExport">Whether or not the exported file should be opened for viewing in appropriate viewer when export is complete</param>
        /// <param name="docLayout">BV document layout, if empty uses view defined in the HDF5 dataset being exported</param>
        public DataExportOperation(DatasetHandle dsHandle, FileExportTypeEnum exportType, string fileNameWithPath, bool openAfterExport = true, BVDocument docLayout = null)
        {
            _exportType = exportType;
            _fileNameWithPath = fileNameWithPath;
            _openDocumentAfterExport = openAfterExport;
            _dsHandle = dsHandle;
            _docLayout = docLayout;
            _cm = CommunicationManager.Instance;

            // register a unique service name
            lock ( _name_lock )
            {
                // The counter is shared by all instances in the process, and the base already
                // holds the process name and id. For example, process "Foo" with id 1234 gives
                // "FooBVDataExportService12343" for the third instance.
                Interlocked.Increment( ref _serviceNum );
                _serviceName = _getServiceNameBase + _serviceNum.ToString();
            }
            
            // Start a service that data manager can call back to
            _cm.AddService(_serviceName, GetServiceHandler);
            
            // Wait until service is ready, times out after 30 seconds
            if ( false == CommunicationDirectory.WaitForServiceReady(_serviceName, "service", 30000L) ) 
            {
                throw new DataManagerException( DataManagerException.ErrorNumberEnum.UNABLE_TO_COMPLETE, "Service failed to start up for Data export operation" );            
            }
        }

        /// <summary>
        /// Finalizer to destroy the back-channel service
        /// </summary>
        ~DataExportOperation()
        {
            // The event is set before it is disposed, so any thread still waiting is released.
            _cm.RemoveService(_serviceName, GetServiceHandler);

            exportCompleteEvent.Set();
            exportCompleteEvent.Dispose();
        }

        /// <summary>
        /// Invokes the ExportDataUsingInbuiltLayout method on the DataManager class in BVDataManager namespace. This function should NOT be called by client apps. Use
        /// BeginExportDataUsingInbuiltLayout for DataManager export functionality
        /// </summary>
        internal void StartExport()
        {
            enumLanguages language = StringProvider.GetCurrentThreadLanguage();
            ArgMap theArgs = new ArgMap();
            theArgs.AddNewServiceName( _serviceName );
            theArgs.AddDatasetHandle( _dsHandle );
            theArgs.AddCurrentProcessID();
            // A layout document takes precedence: export type, path and language are sent only
            // when no layout is given.
            if (null != _docLayout)
            {
                theArgs.AddExportLayoutDocument(_docLayout);
            }
            else
            {
                theArgs.AddFileExportType(_exportType);                
                theArgs.AddPath(_fileNameWithPath);
                theArgs.AddLanguage(language);
            }

            // Always sent, whichever branch above was taken.
            theArgs["OpenAfterExport"] = _openDocumentAfterExport;

            // Polls every 100 ms with no upper bound, so this blocks for as long as the proxy
            // reports the data manager busy.
            while (DataManagerClientProxy.DataManagerIsBusy)
            {
                // DataManager is busy, currently processing
                Thread.Sleep(100);
            }

            // Make call to ExportDataUsingInbuiltLayout method on the DataManager in BVDataManager namespace. Note that function will return without providing final export status
            ArgMap replyArgs = DataManagerClientProxy.CallDataManager(_cm, _dsHandle.GetHostingDataManagerService, "ExportDataUsingInbuiltLayout", theArgs);
            // A failed start never produces callbacks, so the event is released here to free any
            // WaitUntilFinished caller before the backend exception is rethrown.
            if (replyArgs.ContainsError())
            {
                _aborted = true;
                _error_message = replyArgs.GetException().Message;
                _cm.RemoveService(_serviceName, GetServiceHandler);
                exportCompleteEvent.Set();
                // throw same exception as in DataManager backend process
                throw replyArgs.GetException();
            }
        }

        /// <summary>
        /// Aborts an BeginExportDataUsingInbuiltLayout operation. Will only work if called between start completion and AllDone. It blocks until the operation ends, normally with an abort response from the back-end DataManager method
        /// </summary>
        public void Abort()
        {
            // Before the started callback there is no thread id to name the export by, and after
            // the completed callback there is nothing to abort, so the data manager is not
            // contacted.
            if (IsComplete || !IsExportStarted)
            {
                return;
            }

            ArgMap theArgs = new ArgMap();
            // The thread id comes from the started callback.
            theArgs.AddThreadID(_server_thread_id);

            // Note that command response is not processed internally and such waits for timeout or response handler is accessed
            DataManagerClientProxy.CallDataManager(_cm, _dsHandle.GetHostingDataManagerService, "AbortExportDataUsingInbuiltLayout", theArgs);

            // Wait until the operation ends: aborted, or completed or failed before the abort reached it
            exportCompleteEvent.WaitOne();
        }

        /// <summary>
        /// DataExportOperation service that handles the callback from DataManager for status changes during a data export operation
        /// </summary>
        /// <param name="svcPath"></param>
        /// <param name="opId"></param>
        /// <param name="payload"></param>
        /// <returns> ArgMap object with status </returns>
        private ArgMap GetServiceHandler(string svcPath, string opId, ArgMap payload)
        {
            ArgMap retValue = new ArgMap();

            // Once the operation is flagged aborted, every later callback throws, so the data
            // manager gets an error reply instead of a status acknowledgement.
            if (_aborted)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.UNABLE_TO_COMPLETE, _error_message = _error_message ?? "Data export was aborted.");
            }

            switch (opId)
            {
                case "ExportDataUsingInbuiltLayoutStatusStarted":
                    {
                        try
                        {
                            lock (this)
                            {
                                _exportStarted = true;                                
                                // This thread id is what later Abort, error and cleanup calls pass
                                // back to identify the export.
                                _server_thread_id = payload.GetThreadID();
                            }
                        }
                        catch (Exception ex)
                        {
                            _error_message = ex.Message;
                            throw new DataManagerException(ex);
                        }
                    }
                    break;

                case "ExportDataUsingInbuiltLayoutStatusContinue":
                    {
                        try
                        {
                            lock (this)
                            {
                                // Percent and message are updated under the same lock that
                                // PercentFinished reads under, so a reader sees one update or the
                                // other, never half.
                                _percentFinished = payload.GetPercentComplete();
                                _exportMessage = payload.GetMessageText();
                            }
                        }
                        catch (Exception ex)
                        {
                            _error_message = ex.Message;
                            throw new DataManagerException(ex);
                        }
                    }
                    break;

                // Errors and aborts end the operation the same way: flag it aborted and release
                // waiters.
                case "ExportDataUsingInbuiltLayoutStatusErrorOccured":
                case "ExportDataUsingInbuiltLayoutStatusAborted":
                    {
                        _aborted = true;
                        if (payload.ContainsError())
                        {
                            // Fire-n-forget to invoke an abort call
                            ArgMap theArgs = new ArgMap();
                            theArgs.AddThreadID(_server_thread_id);
                            // The abort call runs on its own thread so this handler can reply
                            // without waiting on the data manager.
                            var abortThread = new System.Threading.Thread(delegate (object o)
                            {
                                try
                                {
                                    _cm.Call(_cm.ServiceNode, _dsHandle.GetHostingDataManagerService, "AbortExportDataUsingInbuiltLayout", theArgs);
                                }
                                catch
                                {
                                    // Ignore errors at this point, since most of the time it would be due to incorrect listening state of data manager
                                    // which is pointless at this point since the client here is expected to throw an exception following this method
                                }                                
                            });
                            abortThread.Start();

                            // The error message is kept only when the payload carries an
                            // exception; otherwise ErrorMessage keeps its earlier value.
                            if (null != payload.GetException())
                            {
                                _error_message = payload.GetException().Message;
                            }
                        }                            
                        // The operation has ended, so its service is released and the manager no
                        // longer keeps this object alive.
                        _cm.RemoveService(_serviceName, GetServiceHandler);
                        exportCompleteEvent.Set();
                    }
                    break;

                case "ExportDataUsingInbuiltLayoutStatusCompleted":
                    {
                        // Waiters are released before the cleanup call, so WaitUntilFinished can
                        // return while cleanup is still pending.
                        _is_all_done = true;                    
                        _cm.RemoveService(_serviceName, GetServiceHandler);
                        exportCompleteEvent.Set();

                        ArgMap theArgs = new ArgMap();
                        theArgs.AddThreadID(_server_thread_id);

                        // Make call to CompletedExportDataUsingInbuiltLayout. Wait for operation to un-isDataManagerBusy property
                        while (DataManagerClientProxy.DataManagerIsBusy)
                        {
                            // DataManager is busy, currently processing
                            Thread.Sleep(100);
                        }
                        // fire-and-forget to cleanup DataManager process flags on the back channel
                        var cleanUpThread = new System.Threading.Thread (delegate(object o)
                        {
                            try
                            {
                                _cm.Call(_cm.ServiceNode, _dsHandle.GetHostingDataManagerService, "CompletedExportDataUsingInbuiltLayout", theArgs);
                            }
                            catch 
                            {
                            }
                        });
                        cleanUpThread.Start();
                    }
                    break;

                default:
                    // Unknown commands are recorded but not thrown, so the caller still gets an
                    // empty reply.
                    _error_message = "Received an unknown command during a dataset to namespace copy operation.";
                    break;
            }
            return retValue;
        }
    }
}
