/*
 * Copies one source dataset's data objects, variables and expressions into a named namespace
 * inside a destination dataset, and reports progress to an operation service. Start runs the whole
 * copy on the calling thread. Source objects are read through the source dataset's hosting
 * service, and destination objects are written through the local DataManager. Data is copied first
 * because variables are then linked to the new data handles by source name. A separate Abort call
 * sets _abort, and the worker confirms it by copying it into _has_been_aborted at each checkpoint.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Collections.Generic;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.DataManagerShared;
using Keysight.BenchVue.DataManagerClientInterface;
using System.Threading;

namespace Keysight.BenchVue.DataManager
{
    internal class DatasetCopyToNamespaceHandler : IDisposable
    {
        /// <summary>
        /// Service that receives the Started, Continue, Finished and Aborted messages for this
        /// copy.
        /// </summary>
        internal string _operationServiceName;
        /// <summary>
        /// Process id passed with every destination-side request, and exposed as
        /// receivingProcessId.
        /// </summary>
        int _namespace_owner_process_id;

        DatasetHandle _dsSource;
        DatasetHandle _dsDestination;
        String _namespaceName;
        DatasetHandle _namespaceHandle;
        DataHandle[] _sourceDataHandles;
        VariableInfo[] _sourceVarInfo;
        ExpressionInfo[] _sourceExpInfo;
        /// <summary>
        /// Maps each source data object name to the handle of its copy in the namespace. It is
        /// filled by CopyDataObjects and read when variables are linked to their dependent and
        /// independent data.
        /// </summary>
        SortedDictionary<string, DataHandle> _dataHandleDic;
        /// <summary>
        /// Maps variable names to the handles already created, so a variable reached twice through
        /// dependency recursion is created only once.
        /// </summary>
        SortedDictionary<string, VarHandle> _varHandleDic;

        int _threadId;
        /// <summary>
        /// _abort is the request to stop, and _has_been_aborted is the worker's acknowledgement
        /// that it saw the request; Abort spins until the acknowledgement or _finished_normally is
        /// set.
        /// </summary>
        volatile bool _abort;
        volatile bool _has_been_aborted;
        bool _finished_normally;
        volatile bool _running;
        DataManager _data_manager;

        /// <summary>
        /// Signalled when the copy finishes, when it is aborted and when the handler is disposed.
        /// </summary>
        volatile ManualResetEvent _transferCompleteEvent = new ManualResetEvent(false);

        bool _disposed;

        #region Init

        public DatasetCopyToNamespaceHandler(
            DatasetHandle dsSource, DatasetHandle dsDestination, String namespaceName, String operationServiceName, int namespaceOwnerProcessId, DataManager data_manager)
        {
            _dsSource = dsSource; _dsDestination = dsDestination;
            _namespaceName = namespaceName;
            _operationServiceName = operationServiceName;
            _namespace_owner_process_id = namespaceOwnerProcessId;
            _data_manager = data_manager;
            // Arrays start empty rather than null, so loops and GetVariableInfo see zero entries
            // if Start fails before the lists are fetched.
            _sourceDataHandles = new DataHandle[0];
            _sourceVarInfo = new VariableInfo[0];
            _dataHandleDic = new SortedDictionary<string, DataHandle>();
            _varHandleDic = new SortedDictionary<string, VarHandle>();
            _sourceExpInfo = new ExpressionInfo[0];


        }
        #endregion

        #region Public Properties

        /// <summary>
        /// ManagedThreadId of the thread that ran Start; it stays 0 until Start runs and is sent to
        /// the operation service in the Started message.
        /// </summary>
        public int threadId { get { return _threadId; } }

        #endregion




        public int receivingProcessId
        {
            get { return _namespace_owner_process_id; }
        }

        #region Public methods

        public void Start()
        {
            // Set before any work, so Abort called from now on waits for the worker instead of
            // returning at once.
            _running = true;
            ICommunicationManager client = CommunicationManager.Instance;
            try
            {

                _threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

                // If the operation service is not ready within 60 seconds, the acknowledgement
                // flag is set first. That way the Abort call below does not spin, and it only
                // signals the event and sends Aborted on another thread.
                if (!CommunicationDirectory.WaitForServiceReady(_operationServiceName, "service", 60000))
                {
                    _has_been_aborted = true;
                    Abort();
                    return;
                }

                _sourceDataHandles = new DataHandle[0];
                ArgMap emptyArgs = new ArgMap();
                emptyArgs.AddDatasetHandle(_dsSource);
                // Source-side calls go to the service that hosts the source dataset, with a 30
                // second timeout.
                var results = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode,
                    _dsSource.GetHostingDataManagerService,
                    "ListDataHandle", emptyArgs, 30000);

                if (results.ContainsError())
                {
                    BenchVueLogger.Instance.Log("Error: Failed in accessing source data object list while copying Trace data");
                    throw results.GetException() as Exception;
                }
                _sourceDataHandles = results.GetDataHandleArray();


                // This is an assignment, not a comparison: it copies the abort request into the
                // acknowledgement flag and returns if set. An early return sends no Finished
                // message, and the Aborted message comes from Abort instead.
                if (_has_been_aborted = _abort)
                    return;


                ArgMap args = new ArgMap();
                args.AddThreadID(_threadId);
                args.AddDataHandleArray(_sourceDataHandles);
                // Tells the operation service which data handles will be copied, so it can relate
                // the later percent-complete messages to them; this call uses the default timeout.
                var res = client.CallWait(client.ServiceNode, _operationServiceName, "DatasetCopyToNamespaceStarted", args);

                if (res.ContainsError())
                {
                    BenchVueLogger.Instance.Log("Error: Failed in sending copy started event to service hosted in client proxy operation object");
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.ErrorLogFailedOnStart, res.GetException().Message);
                }


                if (_has_been_aborted = _abort)
                    return;

                ArgMap getArgs = new ArgMap();
                getArgs.AddDatasetHandle(_dsSource);
                getArgs.AddProcessID(_namespace_owner_process_id);
                results = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode,
                    _dsSource.GetHostingDataManagerService,
                    "GetMetadataFromDataset", getArgs, 30000);

                if (results.ContainsError())
                {
                    BenchVueLogger.Instance.Log("Error: Failed in accessing source dataset metadata while copying Trace data");
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.ErrorLogFailedOnStart, results.GetException().Message);
                }

                if (_has_been_aborted = _abort)
                    return;

                BVDataBundle ds_metadata = results.GetDataBundle();


                ArgMap nsArgs = new ArgMap();
                nsArgs.AddName(_namespaceName);
                nsArgs.AddDatasetHandle(_dsDestination);
                nsArgs.AddProcessID(_namespace_owner_process_id);
                // Destination-side requests go straight to the local DataManager's ServiceHandler
                // rather than over the fabric. This request resolves the handle of the named
                // namespace in the destination dataset.
                results = _data_manager.ServiceHandler("GetDatasetNamespaceHandle", nsArgs);
                if (results.ContainsError())
                {
                    BenchVueLogger.Instance.Log("Error: Failed in accessing namespace handle in destination dataset while copying Trace data");
                    throw results.GetException();
                }

                if (_has_been_aborted = _abort)
                    return;

                _namespaceHandle = results.GetDatasetHandle();

                ArgMap nmAddArgs = new ArgMap();
                nmAddArgs.AddDatasetHandle(_namespaceHandle);
                nmAddArgs.AddProcessID(_namespace_owner_process_id);
                nmAddArgs.AddDataBundle(ds_metadata);
                // The source dataset's metadata is attached to the namespace before any objects
                // are copied into it.
                results = _data_manager.ServiceHandler("AddMetadataToDataset", nmAddArgs);
                if (results.ContainsError())
                {
                    BenchVueLogger.Instance.Log("Error: Failed in adding metadata to destination namespace handle in destination dataset while copying Trace data");
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.ErrorLogFailedOnStart, results.GetException().Message);
                }

                // The order matters: variables look up copied data in _dataHandleDic, which
                // CopyDataObjects fills.
                CopyDataObjects();
                CopyVariablesObjects();
                CopyExpressionObjects();
                FinishDatasetCopy();
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("Error: Failed in Dataset copy to namespace handler : {0} at {1}", e.Message, e.StackTrace);
                ArgMap results = new ArgMap();
                // Any failure is reported as a DataManagerException, and other exception types are
                // wrapped in one.
                if (e is DataManagerException || e.GetType().IsSubclassOf(typeof(DataManagerException)))
                {
                    results.AddException((DataManagerException)e);
                } else
                    results.AddException(new DataManagerException(e));
                try
                {
                    // The failure is reported with a fire-and-forget Call, and an error while
                    // sending it is only logged so that the catch block itself does not throw.
                    CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _operationServiceName, "DatasetCopyToNamespaceAborted", results);
                }
                catch (Exception err)
                {
                    BenchVueLogger.Instance.Log("Error: Failed in sending the abort command to service hoasted in operation object in client proxy : {0} at {1}", err.Message, err.StackTrace);
                }

                // Both flags are set so that a concurrent Abort spinning on _has_been_aborted is
                // released.
                _abort = true;
                _has_been_aborted = true;
            }
        }

        private void FinishDatasetCopy()
        {
            // A pending abort request still wins here: the copy is then not marked finished and no
            // Finished message is sent.
            if (_has_been_aborted = _abort)
                return;

            // This is set before the event and the message, so an Abort that arrives now returns
            // without sending Aborted.
            _finished_normally = true;

            if (_transferCompleteEvent != null)
                _transferCompleteEvent.Set();

            ArgMap argMap = new ArgMap();
            CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _operationServiceName, "DatasetCopyToNamespaceFinished", argMap);
        }

        public void Abort()
        {
            BenchVueLogger.Instance.Log("Received Abort command in Dataset Copy To Namespace.");
            // Abort does nothing if Start has not begun, if the copy already finished, or if an
            // abort was already requested. A second Abort call therefore returns at once.
            if (!_running)
                return;
            if (_finished_normally)
                return;
            if (_abort)
                return;


            _abort = true;
            // Wait for the operation to check the abort flag or to finish normally.
            SpinWait.SpinUntil(() => _has_been_aborted || _finished_normally);
            // The copy may have passed its last checkpoint and finished, in which case no abort is
            // reported.
            if (_finished_normally)
                return;

            _transferCompleteEvent.Set();

            // The Aborted message is sent on a new thread, so the caller of Abort does not block
            // on its CallWait; failures are only logged there.
            Thread theThread = new Thread(delegate (object o) {
                try
                {
                    CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _operationServiceName, "DatasetCopyToNamespaceAborted", new ArgMap());
                }
                catch (Exception e)
                {
                    BenchVueLogger.Instance.Log("Error: Failed in aborting Dataset copy to namespace handler : {0} at {1}", e.Message, e.StackTrace);
                }
            });

            theThread.Start();
        }

        #endregion Public methods

        #region Private methods with top level logic

        /// <summary>
        /// Each source data object is read through LargeDataBufferGet and written into the
        /// namespace under the same name. While reading, the method reports percent complete to the
        /// operation service.
        /// </summary>
        private void CopyDataObjects()
        {
            if (_has_been_aborted = _abort)
                return;

            for (int i = 0; i < _sourceDataHandles.Length; ++i)
            {
                LargeDataBufferGet bufferGetter = new LargeDataBufferGet(_sourceDataHandles[i], false);
                bufferGetter.StartGet();
                // The loop waits at most 250 ms at a time and sends a Continue message each time
                // the getter has not completed. For example, a read that takes about one second
                // produces roughly four progress messages before the final one.
                while (!bufferGetter.IsComplete && !bufferGetter.WaitUntilFinished(TimeSpan.FromMilliseconds(250)))
                {
                    ArgMap argMap = new ArgMap();
                    argMap.AddDataHandle(_sourceDataHandles[i]);
                    argMap.AddPercentComplete(bufferGetter.PercentFinished);
                    // Progress is sent with Call and the callbacks; a send failure runs errFunc,
                    // which requests an abort that the next check picks up.
                    CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _operationServiceName, "DatasetCopyToNamespaceContinue", argMap, cbFunc, errFunc);
                    if (_has_been_aborted = _abort)
                    {
                        // The getter is stopped before leaving the wait loop; the check after the
                        // loop then disposes it and returns.
                        bufferGetter.Abort();
                        break;
                    }
                }

                if (_has_been_aborted = _abort)
                {
                    if (bufferGetter != null)
                        bufferGetter.Dispose();
                    bufferGetter = null;
                    return;
                }
                {
                    // A final Continue message is sent after the read completes, so the service
                    // sees the last percentage reported by the getter.
                    ArgMap argMap = new ArgMap();
                    argMap.AddDataHandle(_sourceDataHandles[i]);
                    argMap.AddPercentComplete(bufferGetter.PercentFinished);
                    CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _operationServiceName, "DatasetCopyToNamespaceContinue", argMap, cbFunc, errFunc);
                }
                if (_has_been_aborted = _abort)
                {
                    if (bufferGetter != null)
                        bufferGetter.Dispose();
                    bufferGetter = null;
                    return;
                }


                // The copy is created in the namespace under the source object's name, with the
                // owner process id, from the buffer the getter read.
                ArgMap createArgMap = _data_manager.CreateData(_namespaceHandle, _sourceDataHandles[i].Name, bufferGetter.Data, _namespace_owner_process_id, true);
                if (createArgMap.ContainsError())
                {
                    bufferGetter.Dispose();
                    bufferGetter = null;
                    BenchVueLogger.Instance.Log("Trace Copy to namespace::Error: while Copying Data objects in destination namespace.");
                    throw createArgMap.GetException();
                }

                // The entry is keyed by source name; if two source objects share a name, the later
                // one replaces the earlier entry.
                _dataHandleDic[_sourceDataHandles[i].Name] = createArgMap.GetDataHandle();
                bufferGetter = null;
            }
        }
               
        void CopyVariablesObjects()
        {
            if (_has_been_aborted = _abort)
                return;
            ArgMap emptyArgs = new ArgMap();
            emptyArgs.AddDatasetHandle(_dsSource);
            // The variable list is stored in _sourceVarInfo before any variable is created,
            // because CreateVariableInNameSpace resolves dependent variables by searching it.
            var results = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _dsSource.GetHostingDataManagerService,
                "ListVariableInfo", emptyArgs, 30000);
            if (results.ContainsError())
            {
                BenchVueLogger.Instance.Log("Trace Copy to namespace::Error: While accessing list of variable object fron source dataset.");
                throw results.GetException();
            }
            _sourceVarInfo = results.GetVarInfoArray();
            for (int i = 0; i < _sourceVarInfo.Length; ++i)
            {
                var varInfo = _sourceVarInfo[i];
                // The abort check runs between variables, so a variable already begun is always
                // created completely.
                if (_has_been_aborted = _abort)
                    break;
                CreateVariableInNameSpace(varInfo);
            }
        }

        private void CopyExpressionObjects()
        {
            if (_has_been_aborted = _abort)
                return;

            ArgMap emptyArgs = new ArgMap();
            emptyArgs.AddDatasetHandle(_dsSource);
            var results = CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _dsSource.GetHostingDataManagerService,
                "ListExpressionsInfo", emptyArgs, 30000);
            if (results.ContainsError())
            {
                BenchVueLogger.Instance.Log("Trace Copy to namespace::Error: While accessing list of expression object from source dataset.");
                throw results.GetException();
            }
            // Expressions are copied last, after the variables and data they may refer to already
            // exist in the namespace.
            _sourceExpInfo = results.GetExpressionInfoArray();
            for (int i = 0; i < _sourceExpInfo.Length; ++i)
            {
                var expInfo = _sourceExpInfo[i];
                if (_has_been_aborted = _abort)
                    break;
                // The returned handle is not kept; only failure matters here, and it surfaces as
                // an exception.
                CreateExpressionInNameSpace(expInfo);
            }
        }
        #endregion Private methods with top level logic

        #region Dispose
        ~DatasetCopyToNamespaceHandler()
        {
            // The finalizer also passes true, so it runs the same cleanup of the event.
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are no-ops once _disposed is set.
            if (_disposed)
                return;

            if (disposing)
            {
                try
                {
                    if (_transferCompleteEvent != null)
                    {
                        // The event is set before it is disposed, so any thread waiting on it is
                        // released rather than left blocked on a closed handle; any error here is
                        // swallowed.
                        _transferCompleteEvent.Set();
                        _transferCompleteEvent.Dispose();
                        _transferCompleteEvent = null;
                    }
                }
                catch { }
            }

            _disposed = true;
        }
        #endregion Dispose

        #region Private methods


        /// <summary>
        /// Recreates one expression in the namespace from its name and equation, and throws the
        /// service's exception on error.
        /// </summary>
        private VarHandle CreateExpressionInNameSpace(ExpressionInfo expInfo)
        {
            ArgMap emptyArgs = new ArgMap();
            emptyArgs.AddDatasetHandle(_namespaceHandle);
            emptyArgs.AddVarName(expInfo.Name);
            emptyArgs.AddProcessID(_namespace_owner_process_id);
            emptyArgs.AddExpression(expInfo.Equation);
            var argMap = _data_manager.ServiceHandler("CreateExpression", emptyArgs);
            if (argMap.ContainsError())
            {
                throw argMap.GetException();
            }
            return argMap.GetVarHandle();
        }
        
        /// <summary>
        /// Linear search of _sourceVarInfo for the first entry whose name matches the handle's
        /// name; it returns null when none does.
        /// </summary>
        VariableInfo GetVariableInfo(VarHandle varhandle)
        {
            VariableInfo resVarInfo = null;
            for (int i = 0; i < _sourceVarInfo.Length; ++i)
            {
                var varInfo = _sourceVarInfo[i];
                if (varInfo.Name == varhandle.Name)
                {
                    resVarInfo = varInfo;
                    break;
                }
            }
            return resVarInfo;
        }

        /// <summary>
        /// Creates a variable in the namespace, creating its multidimensional dependent variables
        /// first by recursion. It then attaches data, visibility and metadata. The result is
        /// memoized in _varHandleDic.
        /// </summary>
        private VarHandle CreateVariableInNameSpace(VariableInfo varInfo)
        {
            // A variable already created, either directly or as another variable's dependent, is
            // returned rather than created again.
            if (_varHandleDic.ContainsKey(varInfo.Name))
                return _varHandleDic[varInfo.Name];

            VarHandle varhandle = null;
            
            VarHandle[] dependentHandles = null;
            if (varInfo.Multidimensional_dependent_data != null)
            {
                dependentHandles = new VarHandle[varInfo.Multidimensional_dependent_data.Length];

                for (int x = 0; x < varInfo.Multidimensional_dependent_data.Length; ++x)
                {
                    var dependent = varInfo.Multidimensional_dependent_data[x];
                    var dependentVarInfo = GetVariableInfo(dependent);
                    if (dependentVarInfo == null)
                    {
                        // Every multidimensional dependent must appear in the source variable
                        // list, or the copy fails and Start reports an abort.
                        throw new Exception("Not able to find out dependent variable info object");
                    }
                    dependentHandles[x] = CreateVariableInNameSpace(dependentVarInfo);
                }
            }

            ArgMap emptyArgs = new ArgMap();
            emptyArgs.AddDatasetHandle(_namespaceHandle);
            emptyArgs.AddVarName(varInfo.Name);
            emptyArgs.AddProcessID(_namespace_owner_process_id);

            ArgMap argMap = _data_manager.ServiceHandler("CreateVariable", emptyArgs);
            if (argMap.ContainsError())
            {
                throw argMap.GetException();
            }
            varhandle = argMap.GetVarHandle();

            DataHandle dependentHandle = null;
            // Linked data is found by source name in _dataHandleDic. If the source data was not
            // copied, for example because its name was not in the listed data handles, no link is
            // made and no error is raised.
            if (varInfo.Dependent_data != null
                        && _dataHandleDic.ContainsKey(varInfo.Dependent_data.Name))
                dependentHandle = _dataHandleDic[varInfo.Dependent_data.Name];

            // A single dependent data object takes precedence over multidimensional dependents. If
            // a variable has both, only the data handle is attached, although the dependent
            // variables were still created above.
            if (dependentHandle != null)
            {
                emptyArgs = new ArgMap();
                emptyArgs.AddVarHandle(varhandle);
                emptyArgs.AddDataHandle(dependentHandle);
                emptyArgs.AddProcessID(_namespace_owner_process_id);
                argMap = _data_manager.ServiceHandler("AddDependentData", emptyArgs);
                if (argMap.ContainsError())
                {
                    throw argMap.GetException();
                }
            } 
            else if (dependentHandles != null)
            {
                emptyArgs = new ArgMap();
                emptyArgs.AddVarHandle(varhandle);
                emptyArgs.AddVarArray(new BVVarArray(dependentHandles));
                emptyArgs.AddProcessID(_namespace_owner_process_id);
                argMap = _data_manager.ServiceHandler("AddDependentData", emptyArgs);
                if (argMap.ContainsError())
                {
                    throw argMap.GetException();
                }
            }

            DataHandle independentHandle = null;
            if (varInfo.Independent_data != null
                        && _dataHandleDic.ContainsKey(varInfo.Independent_data.Name))
                independentHandle = _dataHandleDic[varInfo.Independent_data.Name];


            if (independentHandle != null)
            {
                emptyArgs = new ArgMap();
                emptyArgs.AddVarHandle(varhandle);
                emptyArgs.AddDataHandle(independentHandle);
                emptyArgs.AddProcessID(_namespace_owner_process_id);
                argMap = _data_manager.ServiceHandler("AddIndependentData", emptyArgs);
                if (argMap.ContainsError())
                {
                    throw argMap.GetException();
                }
            }

            // A visibility request is sent only for hidden variables.
            if (!varInfo.Is_visible_in_dataset_contents)
            {
                emptyArgs = new ArgMap();
                emptyArgs.AddVarHandle(varhandle);
                emptyArgs.AddProcessID(_namespace_owner_process_id);
                emptyArgs.AddVariableVisibilityFlag(false);
                argMap = _data_manager.ServiceHandler("BVSetVariableVisibilityCommand", emptyArgs);
                if (argMap.ContainsError())
                {
                    throw argMap.GetException();
                }
            }



            if (varInfo.Metadata != null)
            {
                emptyArgs = new ArgMap();
                emptyArgs.AddVarHandle(varhandle);
                emptyArgs.AddProcessID(_namespace_owner_process_id);
                emptyArgs.AddDataBundle(varInfo.Metadata);
                argMap = _data_manager.ServiceHandler("AddMetadataToVar", emptyArgs);
                if (argMap.ContainsError())
                {
                    throw argMap.GetException();
                }
            }


            // The variable is recorded only after all its attachments succeed, so a failed
            // variable is not stored as created.
            _varHandleDic[varInfo.Name] = varhandle;
            return varhandle;
        }
        #endregion Private methods


        #region Callback function

        private void cbFunc(ArgMap argMap)
        {
            // Reads the abort flag and discards the value, so a successful progress send changes
            // no state.
            _ = _abort;
        }

        /// <summary>
        /// Runs when a progress Call fails. It requests an abort, which CopyDataObjects notices at
        /// its next check, and it reports the failure as a CommunicationFabricError. Because _abort
        /// is now set, a later Abort call returns at once.
        /// </summary>
        private void errFunc(string errMsg)
        {
            _abort = true;
            ArgMap argMap = new ArgMap();
            argMap.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.CommunicationFabricError, errMsg));
            try
            {
                CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _operationServiceName, "DatasetCopyToNamespaceAborted", argMap);
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("Error: Failed in ErrFunc while sending abort of Dataset copy to namespace handler : {0} at {1}", e.Message, e.StackTrace);
            }
        }

        #endregion

    }
}
