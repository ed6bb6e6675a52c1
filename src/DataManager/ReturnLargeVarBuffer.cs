/*
 * Sends a Variable to a service as nested long transfers. Start waits for the service and for
 * evaluation, then builds child transfers under the variable's lock: a ReturnLargeDataBuffer each
 * for dependent data, independent data and metadata, and a nested ReturnLargeVarBuffer per
 * multidimensional dependent variable. It opens the transfer with the combined element count. For
 * each part present, it asks the service for a sub-transfer, gives the child the returned service
 * name and runs the child's Start on the same thread, in the order independent, dependent,
 * metadata, then multidimensional. Abort stops the children, waits for Start to reach a stopping
 * point and sends AbortLongVariableRetrieval.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.DataManagerShared;
using System.Threading;

namespace Keysight.BenchVue.DataManager
{
    class ReturnLargeVarBuffer : IDisposable
    {
        /// <summary>
        /// Child transfers, created by InitializeDataTransferObjects. Each stays null when the
        /// variable lacks that part, and metadata also stays null when _justTheData is set.
        /// </summary>
        private ReturnLargeDataBuffer _outgoing_indep_data;
        private ReturnLargeDataBuffer _outgoing_dep_data;
        private ReturnLargeVarBuffer[] _outgoing_multi_data;
        private ReturnLargeDataBuffer _outgoing_metadata;
        private string _serviceName;
        private int _receiver_process_id;
        private int _threadId;
        private Variable _theVarObject;
        /// <summary>
        /// When true, metadata is not sent, and the flag is passed to each child's snapshot.
        /// </summary>
        private bool _justTheData;
        /// <summary>
        /// Cached at construction; the abort paths call CommunicationManager.Instance directly
        /// instead.
        /// </summary>
        private ICommunicationManager _cm;
        private volatile bool _abort;
        /// <summary>
        /// Set by the checks in Start and always by its finally block; Abort spins on it.
        /// </summary>
        private volatile bool _has_been_aborted;
        /// <summary>
        /// Set just before FinishLongVariableTransfer is sent, and by Abort's background thread.
        /// </summary>
        private volatile bool _isFinished;
        private DataManager _data_manager;
        private bool _disposed = false;

        public int receivingProcessId
        {
            get
            {
                return _receiver_process_id;
            }
        }
        public int threadId
        {
            get
            {
                return _threadId;
            }
        }
        public bool IsFinished
        {
            get
            {
                return _isFinished;
            }
        }
        /// <summary>
        /// Only stores its arguments; the children are built when Start runs.
        /// </summary>
        public ReturnLargeVarBuffer(string service_name, bool justTheData, Variable theVarObject, int receivingProcessId, DataManager data_manager)
        {
            _theVarObject = theVarObject;
            _justTheData = justTheData;
            _serviceName = service_name;
            _receiver_process_id = receivingProcessId;
            _cm = CommunicationManager.Instance;
            _data_manager = data_manager;
        }
        ~ReturnLargeVarBuffer()
        {
            this.Dispose(true);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposing a child data transfer also sets its TransferCompleteEvent, releasing anything
        /// that waits on it; nested variable transfers dispose their own children.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (_outgoing_indep_data != null)
                            _outgoing_indep_data.Dispose();
                        if (_outgoing_dep_data != null)
                            _outgoing_dep_data.Dispose();
                        if (_outgoing_multi_data != null)
                            foreach (ReturnLargeVarBuffer tempObject in _outgoing_multi_data)
                                tempObject.Dispose();
                        if (_outgoing_metadata != null)
                            _outgoing_metadata.Dispose();
                    }
                    catch { }   // ignore any exceptions causing the dispose
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Sums the element counts of all parts, nested variables included, and is 0 until
        /// InitializeDataTransferObjects has run. For example, 1000 dependent, 1000 independent and
        /// 5 metadata elements give 2005.
        /// </summary>
        public long GetTotalElements()
        {
            long total_elements = 0;

            if (_outgoing_dep_data != null)
                total_elements += _outgoing_dep_data.GetTotalElements();

            if (_outgoing_indep_data != null)
                total_elements += _outgoing_indep_data.GetTotalElements();

            if (_outgoing_metadata != null)
                total_elements += _outgoing_metadata.GetTotalElements();

            if (_outgoing_multi_data != null)
                foreach (ReturnLargeVarBuffer obj in _outgoing_multi_data)
                    total_elements += obj.GetTotalElements();

            return total_elements;

        }

        /// <summary>
        /// Builds the child transfers. Nested variable transfers are initialised here too, so
        /// GetTotalElements counts their elements before StartLongVariableTransfer is sent.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", MessageId = "Keysight.BenchVue.DataManager.ReturnLargeDataBuffer..ctor(System.String,System.Boolean,Keysight.BenchVue.DataManager.Data,System.Int32,Keysight.BenchVue.DataManager.DataManager)")]
        private void InitializeDataTransferObjects()
        {
            // The varObject can have a Task, but doesn't need to wait for it
            // This is like the late binding approach that we use for all data
            // returns.  Note that we get the totalbufferelements early enough
            // in the process that all data will be available for transfer.
            _theVarObject.WaitForDataToUpdateIfNecessary();
            // Reading all parts under the variable's lock object holds off any other code that
            // locks that object while the snapshots are taken.
            lock (_theVarObject._lock_object)
            {
                if (_theVarObject.DependentData != null)
                    _outgoing_dep_data = new ReturnLargeDataBuffer(_serviceName, _justTheData, _theVarObject.DependentData, receivingProcessId, _data_manager);
                if (_theVarObject.IndependentData != null)
                    _outgoing_indep_data = new ReturnLargeDataBuffer(_serviceName, _justTheData, _theVarObject.IndependentData, receivingProcessId, _data_manager);
                if (_theVarObject.Metadata != null && !_justTheData)
                    _outgoing_metadata = new ReturnLargeDataBuffer(_serviceName, _justTheData, _theVarObject.Metadata, receivingProcessId, _data_manager);
                if (_theVarObject.MultidimensionalDependentData != null)
                {
                    // One nested transfer per multidimensional dependent variable, built with this
                    // service name; Start later replaces that name with the one returned by
                    // StartMultidimensionalDataTransfer.
                    _outgoing_multi_data = new ReturnLargeVarBuffer[_theVarObject.MultidimensionalDependentData.Count()];
                    for (int i = 0; i < _outgoing_multi_data.Count(); i++)
                    {
                        Variable multiVar = _theVarObject.MultidimensionalDependentData[i];
                        _outgoing_multi_data[i] = new ReturnLargeVarBuffer(_serviceName, _justTheData, multiVar, receivingProcessId, _data_manager);
                        _outgoing_multi_data[i].InitializeDataTransferObjects();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole variable transfer. Exceptions, including the 30-second timeout waiting
        /// for the service, are caught and reported to the service as AbortLongRetrieval, and
        /// errors in that call are ignored.
        /// </summary>
        public void Start()
        {
            /// This will be started in its own thread.
            try
            {
                _threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

                if (!CommunicationDirectory.WaitForServiceReady(_serviceName, "service", 30000L))
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_LONG_RETRIEVAL_TIMEOUT, "Timeout waiting for the custom data manager service for large data retrieval.");

                // Evaluation must finish before the parts are read.
                _theVarObject.WaitForEvaluationToFinish();
                InitializeDataTransferObjects();
                var p = new ArgMap();
                // Before any data is sent, the service gets the combined element count, which
                // kinds of part exist and, for multidimensional data, how many nested variables
                // follow.
                p.AddDataBufferSize(GetTotalElements());
                p.AddIsMultidimensional(_outgoing_multi_data != null);
                p.AddHasDependentData(_outgoing_dep_data != null);
                p.AddHasIndependentData(_outgoing_indep_data != null);
                p.AddThreadID(_threadId);
                if (_outgoing_multi_data != null)
                {
                    p.AddNumMultidimensionalItems(_outgoing_multi_data.Count());
                }

                // The reply is not checked; an exception from the call ends Start through the
                // catch.
                _cm.CallWait(_cm.ServiceNode, _serviceName, "StartLongVariableTransfer", p);

                // Assigning _abort to _has_been_aborted tells a waiting Abort that Start has
                // stopped here.
                if ((_has_been_aborted = _abort))
                    return;

                if (_outgoing_indep_data != null)
                {
                    p = new ArgMap();
                    _theVarObject.IndependentData.GetHandle()?.AddToArgMap(p); // expression results have no handle
                    // Each Start…Transfer reply names a new service for that part, and the child
                    // is pointed at it before its Start runs.
                    p = _cm.CallWait(_cm.ServiceNode, _serviceName, "StartIndependentDataTransfer", p);
                    _outgoing_indep_data._serviceName = p.GetNewServiceName();
                    // Runs on this thread and returns when the part is sent or stopped; the next
                    // step still runs unless this object's own _abort is set.
                    _outgoing_indep_data.Start();

                    if ((_has_been_aborted = _abort))
                        return;
                }
                if (_outgoing_dep_data != null)
                {
                    p = new ArgMap();
                    _theVarObject.DependentData.GetHandle()?.AddToArgMap(p);
                    p = _cm.CallWait(_cm.ServiceNode, _serviceName, "StartDependentDataTransfer", p);
                    _outgoing_dep_data._serviceName = p.GetNewServiceName();
                    _outgoing_dep_data.Start();

                    if ((_has_been_aborted = _abort))
                        return;
                }
                if (_outgoing_metadata != null)
                {
                    p = new ArgMap();
                    p = _cm.CallWait(_cm.ServiceNode, _serviceName, "StartVariableMetadataTransfer", p);
                    _outgoing_metadata._serviceName = p.GetNewServiceName();
                    _outgoing_metadata.Start();

                    if ((_has_been_aborted = _abort))
                        return;
                }
                if (_outgoing_multi_data != null)
                {
                    // Each nested variable gets its own sub-transfer and runs its full Start,
                    // which builds its children again from its variable.
                    foreach (ReturnLargeVarBuffer obj in _outgoing_multi_data)
                    {
                        p = new ArgMap();
                        p = _cm.CallWait(_cm.ServiceNode, _serviceName, "StartMultidimensionalDataTransfer", p);
                        obj._serviceName = p.GetNewServiceName();
                        obj.Start();

                        if ((_has_been_aborted = _abort))
                            return;
                    }
                }
                // Marked finished before the finish message, which is sent with no argument map.
                _isFinished = true;
                _cm.CallWait(_cm.ServiceNode, _serviceName, "FinishLongVariableTransfer", null);
            }
            catch (Exception ex)
            {
                // Reports the failure message to this object's service.
                var argmap = new ArgMap();
                argmap.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DM_LONG_RETRIEVAL_ABORTED, ex.Message));
                try
                {
                    CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _serviceName, "AbortLongRetrieval", argmap);
                }
                catch { }
            }
            finally
            {
                // Start has stopped, so an Abort waiting on this flag may go on.
                _has_been_aborted = true;
            }
        }
        
        /// <summary>
        /// Stops this transfer and all its children; a second call returns at once. Children are
        /// aborted first, so a Start blocked inside a child's transfer can return and reach a
        /// check.
        /// </summary>
        public void Abort()
        {
            if (_abort)
                return;

            _abort = true;
            if (_outgoing_indep_data != null)
                _outgoing_indep_data.Abort();
            if (_outgoing_dep_data != null)
                _outgoing_dep_data.Abort();
            if (_outgoing_metadata != null)
                _outgoing_metadata.Abort();
            if (_outgoing_multi_data != null)
                foreach (ReturnLargeVarBuffer obj in _outgoing_multi_data)
                    if (obj != null)
                        obj.Abort();

            // _has_been_aborted is set at checks that follow StartLongVariableTransfer and when
            // Start returns. An Abort made earlier waits until Start reaches one.
            SpinWait.SpinUntil(() => _has_been_aborted);

            // On a new thread, so the caller does not wait for the service; IsFinished becomes
            // true once the abort is under way.
            Thread t = new Thread(delegate (object o)
            {
                try
                {
                    _isFinished = true;
                    var argmap = new ArgMap();
                    CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _serviceName, "AbortLongVariableRetrieval", argmap);
                }
                catch { }
            });
            t.Start();
        }
            
    }
}
