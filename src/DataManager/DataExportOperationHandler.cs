using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.IO;

using Keysight.CommunicationsFabric.Protocol;
using Keysight.CommunicationsFabric.IO;

using Keysight.BenchVue.DataManagerShared;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// This is the class which deals with the individual export requests.
    /// The service instance, on receiving a request for export of data, will create an instance of this class, 
    ///     pass all required information to it, start a background task and
    ///     then respond to client requesting export that the export operation is ready for request.
    /// On receiving the 'export-start' command, this handler object launching the requested export operation and 
    ///     responding to client with status till it receives an abort request or completes exporting content.
    /// </summary>
    public class DataExportOperationHandler : IDisposable
    {
        internal string _serviceName;

        private int _exporting_process_id;

        Keysight.BenchVue.Common.Resources.enumLanguages _language;
        DatasetHandle _dsHandle;
        FileExportTypeEnum _exportType;
        string _fileNameWithPath;
        bool _openAfterExport;

        CancellationTokenSource _cancellationTokenSource;
        CancellationToken _cancellationToken;

        BVDocument _documentLayout;

        ExportFilter _exportFilter;

        int _threadId;
        volatile bool _abort;
        bool _finished_normally;
        volatile bool _running;

        DataManager _data_manager;
        #region constructors
        /// <summary>
        /// Constructor that uses the static ExportLayout created document configuration at dataset.
        /// This constructor useful when exporting from server-side(desktop) where we know ExportLayout is present in dataset.
        /// </summary>
        /// <param name="dsHandle"></param>
        /// <param name="document"></param>
        /// <param name="service_name"></param>
        /// <param name="namespaceOwnerProcessId"></param>
        /// <param name="data_manager"></param>
        public DataExportOperationHandler(DatasetHandle dsHandle, BVDocument document, string service_name, int namespaceOwnerProcessId, DataManager data_manager)
        {
            _dsHandle = dsHandle;

            _documentLayout = document;

            _fileNameWithPath = document.ExportFilePath;

            _openAfterExport = document.OpenDocAfterExporting;

            _serviceName = service_name;

            _exportType = document.ExportFileType;

            _exporting_process_id = namespaceOwnerProcessId;

            _data_manager = data_manager;
        }

        /// <summary>
        /// Constructor used when a specific document is not given; the document layout is then read from the dataset metadata.
        /// </summary>
        /// <param name="dsHandle"></param>
        /// <param name="exportType"></param>
        /// <param name="fileNameWithPath"></param>
        /// <param name="openAfterExport"></param>
        /// <param name="service_name"></param>
        /// <param name="namespaceOwnerProcessId"></param>
        /// <param name="data_manager"></param>
        public DataExportOperationHandler(DatasetHandle dsHandle, FileExportTypeEnum exportType, string fileNameWithPath, bool openAfterExport, string service_name, int namespaceOwnerProcessId, DataManager data_manager)
        {
            _dsHandle = dsHandle;
            _fileNameWithPath = fileNameWithPath;
            _serviceName = service_name;
            _exportType = exportType;
            _exporting_process_id = namespaceOwnerProcessId;
            _openAfterExport = openAfterExport;

            _data_manager = data_manager;
        }
        #endregion

        /// <summary>
        /// Represents the language in which error message needs to be generated.
        /// </summary>
        public Keysight.BenchVue.Common.Resources.enumLanguages Language
        {
            get { return _language; }
            set { _language = value; }
        }

        /// <summary>
        /// Gets the thread identifier of exporting thread.
        /// </summary>
        public int threadId { get { return _threadId; } }
        /// <summary>
        /// returns the process ID where actual exporting takes place, currently this will be same as process of service-instance.
        /// </summary>
        public int exportingProcessId { get { return _exporting_process_id; } }

        /// <summary>
        /// This returns at once and runs the export on a background task. Each call creates a new
        /// token source, so it is meant to be called once per handler.
        /// </summary>
        public void Start()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            // This is set before the task starts, so an Abort that arrives before the task runs
            // still cancels the token.
            _running = true;

            Task.Factory.StartNew(() =>
            {
                // hold on to your socks make sure BusManager is initialized.
                CommunicationManager cm = CommunicationManager.Instance;

                // make sure that the service hanging around to listen for our requests is ready before doing anything
                if (!CommunicationDirectory.WaitForServiceReady(_serviceName, "service", 60 * 1000))
                {
                    Abort();
                    return;
                }

                try
                {
                    Export();
                }
                catch (Exception e)
                {
                    ArgMap args = new ArgMap();
                    // A DataManagerException is passed as is. Anything else is wrapped so the
                    // service always receives a DataManagerException.
                    if (e is DataManagerException || e.GetType().IsSubclassOf(typeof(DataManagerException)))
                        args.AddException((e as DataManagerException));
                    else
                        args.AddException(new DataManagerException(e));

                    try
                    {
                        // If the service cannot be reached, there is nowhere left to report to, so
                        // the failure is dropped.
                        CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _serviceName, "ExportDataUsingInbuiltLayoutStatusAborted", args);
                    }
                    catch (Exception) { }

                    // This marks the operation as ended so that a later Abort does nothing.
                    _abort = true;
                }
            }, 
            _cancellationToken);
        }

        void Export()
        {
            //No need to check for _serviceName.IsNullOrEmpty(), if its empty the communication Call would thrown ArgumentException
            //and cause app exit after complete the background task.

            if (this._documentLayout == null)
                AccessExportDocumentLayout();

            // This is still null when the dataset has no ExportLayout metadata or no layout for
            // this export type. The exception is thrown before the try below, so Start's catch
            // reports it as aborted.
            if (this._documentLayout == null)
                throw new Exception("Export document layout is not attached as metadata at dataset level for requested export type.");

            // These fields are overwritten from the handler's own values, so this handler's
            // request wins over what a stored layout holds.
            _documentLayout.ReferenceDataset = _dsHandle;
            _documentLayout.ExportFilePath = this._fileNameWithPath;
            // The handler's Language replaces whatever the document held. Unless Language was set
            // before Start, this is the enum's default value.
            _documentLayout.Language = this._language;
            _documentLayout.PluginName = "";//we are not going to change existing layout class to point to a different plugin, instead default plugin used in that layout will be used.
            _documentLayout.OpenDocAfterExporting = this._openAfterExport;

            try
            {
                // This must be recorded before exportStart is raised, because that status sends
                // the thread ID to the service.
                this._threadId = Thread.CurrentThread.ManagedThreadId;

                // changing language for child thread
                StringProvider.ChangeCurrentThreadLanguage(_documentLayout.Language);
                // Failures inside the status handler are reported to the service and set _abort
                // but are not rethrown, so the export goes on even if this start notification
                // fails.
                _exportFilter_ExportStatusEvent(this, new ExportNotificationArg(this._fileNameWithPath, ExportActionEnum.exportStart));

                string status = Keysight.BenchVue.Common.Resources.CommonStringProvider.Instance.AppStringProvider.GetString("AccessingDataToExport");
                _exportFilter_ExportStatusEvent(this, new ExportNotificationArg(this._fileNameWithPath, status));

                //for now plugins are not there, so override exportmanager logic and instantiate export filter directly.
                this._exportFilter = ExportFilter.CreateExportFilter(this._data_manager, this._documentLayout);
                // The handler is subscribed only after creation, so status raised while the filter
                // is being created is not forwarded.
                this._exportFilter.ExportStatusEvent += new EventHandler<ExportNotificationArg>(_exportFilter_ExportStatusEvent);

                // This observes the token that Abort cancels. The finally block then reports the
                // outcome.
                this._exportFilter.Export(this._cancellationToken);
            }
            catch (Keysight.BenchVue.DataManagerShared.DataManagerException de)
            {
                _exportFilter_ExportStatusEvent(this, new ExportNotificationArg(this._fileNameWithPath, de));
                //In all other exceptions _exportFilter_ExportStatusEvent would be called which sets ErrorOccured flag. 
                //For any reason if the export filter raised an event notification about the error before setting ErrorOccured, 
                //attempt to set the flag again, ideally this should not do anything at all.
                this._exportFilter.ErrorOccurred = true;
            }
            catch (System.Exception e)
            {
                Keysight.BenchVue.DataManagerShared.DataManagerException de = null;
                // The disk-full and license checks look at the innermost exception's message
                // before the type checks, so a wrapped IOException can still get the specific
                // localized text. Other IO errors keep their own message.
                if (e.GetBaseException().Message.IsDiskFullMessage())
                    de = new DataManagerException(DataManagerException.ErrorNumberEnum.IOError, Keysight.BenchVue.Common.Resources.CommonStringProvider.Instance.AppErrorMsgProvider.GetString(DataManagerException.IOError_DiskFull.ToString()));
                else if (e.GetBaseException().Message.IsLicenseExpiredMessage())
                    de = new DataManagerException(DataManagerException.ErrorNumberEnum.LicenseExpired, Keysight.BenchVue.Common.Resources.CommonStringProvider.Instance.AppErrorMsgProvider.GetString(DataManagerException.IOError_LicenseExpired.ToString()));
                else if (e is IOException || e is CommunicationIOException)
                    de = new DataManagerException(DataManagerException.ErrorNumberEnum.IOGeneralError, e.Message); // General IO Error - simply show message.
                else
                    de = new DataManagerException(e);

                _exportFilter_ExportStatusEvent(this, new ExportNotificationArg(this._fileNameWithPath, de));
                //In all other exceptions _exportFilter_ExportStatusEvent would be called which sets ErrorOccured flag. 
                //For any reason if the export filter raised an event notification about the error before setting ErrorOccured, 
                //attempt to set the flag again, ideally this should not do anything at all.
                this._exportFilter.ErrorOccurred = true;
            }
            finally
            {
                try
                {
                    // Cancellation and errors are both reported as exportCancelled, so after an
                    // errorOccurred report the service also receives an aborted status. Completed
                    // is sent only when neither happened.
                    if (this._cancellationToken.IsCancellationRequested || this._exportFilter.ErrorOccurred)
                    {
                        _exportFilter_ExportStatusEvent(this, new ExportNotificationArg(this._fileNameWithPath, ExportActionEnum.exportCancelled));
                    }
                    else
                    {
                        _exportFilter_ExportStatusEvent(this, new ExportNotificationArg(this._fileNameWithPath, ExportActionEnum.exportCompleted));
                    }
                }
                catch { }

                if (_exportFilter != null)
                {
                    try
                    {
                        this._exportFilter.Close();

                        // After a normal close the field is null, so the unsubscribe in Dispose
                        // fails and its catch swallows the failure.
                        this._exportFilter = null;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// This maps each export status to a service call. CallWait blocks, so each status is
        /// acknowledged before the export continues. An error result is turned into an exception
        /// and handled below.
        /// </summary>
        private void _exportFilter_ExportStatusEvent(object sender, ExportNotificationArg e)
        {
            try
            {
                ArgMap args = new ArgMap();

                var status = e.Status;

                switch (status)
                {
                    case ExportActionEnum.exportStart:
                        {
                            args.AddThreadID(_threadId);
                            var result = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _serviceName, "ExportDataUsingInbuiltLayoutStatusStarted", args);

                            if (result.ContainsError())
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.UnableToAccessExportService, result.GetException().Message);

                            break;
                        }
                    case ExportActionEnum.exporting:
                        {
                            args.AddMessageText(e.Message);
                            args.AddPercentComplete(e.PercentageComplete);

                            var result = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _serviceName, "ExportDataUsingInbuiltLayoutStatusContinue", args);

                                if (result.ContainsError())
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.UnableToAccessExportService, result.GetException().Message);

                                break;
                        }
                    case ExportActionEnum.exportCompleted:
                        {
                            // This is set before the completion call so that an Abort arriving
                            // while the completion report is in flight is ignored rather than
                            // cancelling finished work.
                            _finished_normally = true;
                            var result = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _serviceName, "ExportDataUsingInbuiltLayoutStatusCompleted", args);

                            if (result.ContainsError())
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.UnableToAccessExportService, result.GetException().Message);

                            break;
                        }
                    case ExportActionEnum.exportCancelled:
                        {
                            // Setting _abort first makes later Abort requests no-ops.
                            this._abort = true;
                            var result = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _serviceName, "ExportDataUsingInbuiltLayoutStatusAborted", args);

                            if (result.ContainsError())
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.UnableToAccessExportService, result.GetException().Message);

                            break;
                        }
                    case ExportActionEnum.errorOccurred:
                        {
                            this._abort = true;
                            args.AddException(e.ExceptionInfo);
                            var result = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _serviceName, "ExportDataUsingInbuiltLayoutStatusErrorOccured", args);

                            if (result.ContainsError())
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.UnableToAccessExportService, result.GetException().Message);

                            break;
                        }

                }
            }
            catch (Exception ex)
            {
                // Any failure here, including an error returned by the service, is sent once more
                // as an error status. If that send fails too, it is dropped.
                ArgMap args = new ArgMap();
                if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                    args.AddException((ex as DataManagerException));
                else
                    args.AddException(new DataManagerException(ex));

                try
                {
                    CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _serviceName, "ExportDataUsingInbuiltLayoutStatusErrorOccured", args);
                }
                catch (Exception) { }

                this._abort = true;
                return;
            }

            return;
        }

        /// <summary>
        /// This API is implemented for following scenarios.
        /// 1. If the export thread is not running, just ignore the call.
        /// 2. If Export is completed normally then ignore the abort call, dont do anything. In next call from fileservice, this background thread would be exited gracefully.
        ///     For example, while SaveAs document, the service would end as soon as exporting completed, while exporting-server has already sent first response about abort,status started etc.,
        ///     so 'exportCompleted' would be in flight, FIFO is no guaranteed, so exporting server will wait for second reponse to come back, so wait for second request 'abort' to come in and move ahead. 
        ///     No exception/error should be thrown.
        /// 3. Abort is already requested, just ignore this call.
        /// </summary>
        public void Abort()
        {
            // These checks make repeated, late or premature abort requests harmless no-ops. Only
            // the first Abort during a running, unfinished export cancels the token.
            if (!this._running)
                return;

            if (this._finished_normally)
                return;

            if (this._abort)
                return;

            this._abort = true;
            // The filter's Export observes this cancellation, and Export's finally then reports
            // exportCancelled.
            this._cancellationTokenSource.Cancel();
        }

        ~DataExportOperationHandler()
        {
            // Do not re-create Dispose clean-up code here.
            Dispose(true); //here true may cause issues, but other wise if GC got this object before stack object, stack op would fail
        }
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // This guard makes a second Dispose call a no-op.
            if (_disposed) { return; }
            if (disposing)
            {
                try
                {
                    // The unsubscribe is wrapped in a try because the filter may already be null
                    // here.
                    this._exportFilter.ExportStatusEvent -= new EventHandler<ExportNotificationArg>(_exportFilter_ExportStatusEvent);
                }
                catch { }
            }
            _disposed = true;
        }
        private bool _disposed = false;

        /// <summary>
        /// This reads the ExportLayout metadata from the dataset through the data manager. An error
        /// response is rethrown. A missing bundle or missing ExportLayout leaves _documentLayout
        /// null, which Export turns into an exception.
        /// </summary>
        private void AccessExportDocumentLayout()
        {
            //we need to access ExportLayout from dataset which is located in memory managed by our service.

            ArgMap args = new ArgMap();

            args.AddDatasetHandle(this._dsHandle);
            args.AddProcessID(this.exportingProcessId);
            // The metadata is looked up by the bundle key of the ExportLayout class.
            args.AddName(BVBundleItem.BundleKeyForClass(typeof(ExportLayout)));

            ArgMap resp = _data_manager.ServiceHandler("GetMetadataFromDataset", args);

            if (resp.ContainsError())
                throw resp.GetException();

            BVDataBundle db = resp.GetDataBundle();

            if (db != null)
            {
                var documentInformation = db.Get<ExportLayout>();

                if (documentInformation != null)
                {
                    // Only the layout for the requested export type is taken from the stored
                    // ExportLayout.
                    _documentLayout = documentInformation.GetDocumentLayout(_exportType);
                }
            }
        }
    }
}
