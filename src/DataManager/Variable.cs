using HDF5DotNet;
using Keysight.BenchVue.DataManager.HDF5Interface;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// One measured quantity of a dataset: independent data plus either one dependent Data or an
    /// array of sweep variables, with metadata. The identifier attribute marks its HDF5 group as
    /// this type.
    /// </summary>
    [HDF5Identifier("__BV__Variable")]
    public class Variable : DataManagerItem, IDisposable, IHDF5Interface
    {
        protected int _owning_process;
        protected string _name;
        protected Dataset _owning_dataset;
        protected Data _independent_data;
        protected Data _dependent_data;
        protected Variable[] _multidimensional_dependent_data;
        protected const string VisibilityAttributeName = "__BVVariableVisibility";
        /// <summary>
        /// Guards the data references, the sweep array and the metadata bundle.
        /// </summary>
        internal volatile object _lock_object = new Object();
        bool _is_visible_in_dataset_contents = true;

        public string Name { get { return _name; } }
        internal bool IsVisibleInDatasetContents
        {
            get { return _is_visible_in_dataset_contents; }
            set { _is_visible_in_dataset_contents = value; }
        }

        /// <summary>
        /// False in every instance built by the chained constructors, and forced false on every
        /// snapshot.
        /// </summary>
        internal bool AllowDataUpdatesToBePublished { get; set; }

        protected BVDataBundle _metadata = new BVDataBundle();

        // meta-data changes are typically only made explicitly and only one time.  
        // Datasets that allow new metadata (and stuff) to be added later, will need to call HasNewUnsavedData whenever metadata editing occurs
        

        private List<ManualResetEvent> _update_wait_handles = new List<ManualResetEvent>();
 

        internal Variable(string name, int owner, Dataset owning_dataset)
        {
            _name = name;
            _owning_process = owner;
            _owning_dataset = owning_dataset;
            AllowDataUpdatesToBePublished = false;
        }

        internal Variable(Variable other)
        {
            // Evaluation is awaited before taking other's lock. GetShallowDataSnapshot takes the
            // same lock again on this thread, which Monitor allows.
            other.WaitForEvaluationToFinish();
            lock (other._lock_object)
            {
                _is_visible_in_dataset_contents = other._is_visible_in_dataset_contents;
                _name = other._name;
                _owning_dataset = other._owning_dataset;
                _owning_process = other._owning_process;
                // The fields receive new Data wrappers and a new metadata bundle. Sweep variables
                // are copied recursively through this same constructor.
                other.GetShallowDataSnapshot(out _independent_data, out _dependent_data, out _multidimensional_dependent_data, out _metadata);
                AllowDataUpdatesToBePublished = false;
            }
        }

        internal Variable(Variable other, long index_to_start_copy)
        {
            other.WaitForEvaluationToFinish();
            lock (other._lock_object)
            {
                _is_visible_in_dataset_contents = other._is_visible_in_dataset_contents;
                _name = other._name;
                _owning_dataset = other._owning_dataset;
                _owning_process = other._owning_process;
                other.GetShallowDataSnapshot(out _independent_data, out _dependent_data, out _multidimensional_dependent_data, out _metadata,
                    index_to_start_copy);
                AllowDataUpdatesToBePublished = false;
            }
        }

        internal Variable(string name, int owner, Dataset owning_dataset, DataHandle dependent, DataHandle independent) :
            this(name, owner, owning_dataset)
        {
            _independent_data = owning_dataset.GetDataFromHandle(independent); 
            _dependent_data = owning_dataset.GetDataFromHandle(dependent);
        }

        // used from a BVDataset creation, so no shared memory check necessary
        internal Variable(Data dependent, Data independent = null) : this (null, 0, null)
        {
            _independent_data = independent;
            _dependent_data = dependent;
        }

        // used from a BVDataset creation, so no shared memory check necessary
        internal Variable(BVDataItem dependent, BVDataItem independent = null) : this(null, 0, null)
        {
            BVDataBundle i = new BVDataBundle();
            BVDataBundle d = new BVDataBundle();

            if (dependent != null)
            {
                d.Add(dependent);
                _dependent_data = new Data(0, null, null, d);
            }
            if (independent != null)
            {
                i.Add(independent);
                _independent_data = new Data(0, null, null, i);
            }
        }

        internal Variable(string name, int owner, Dataset owning_dataset, Variable[] dependent, DataHandle independent) : 
            this(name, owner, owning_dataset)
        {
            _independent_data = owning_dataset.GetDataFromHandle(independent);
            _multidimensional_dependent_data = dependent;
        }

        // used from a BVDataset creation, so no shared memory check necessary
        internal Variable(Variable[] dependent, Data independent) : this(null, 0, null)
        {
            _independent_data = independent;
            _multidimensional_dependent_data = dependent;
        }

        public VarHandle GetHandle()
        {
            return new VarHandle(_name, _owning_process, _owning_dataset.GetHandle(), DataManager.GetDMServiceName);
        }


        // snapshots are in-process Read-only copies
        internal override DataManagerItem GetSnapshot()
        {
            // Two stages: the copy constructor takes shallow wrappers, then LoadSnapshotDataFrom
            // swaps each non-null one for a full Data snapshot.
            WaitForDataToUpdateIfNecessary();
            Variable ret = new Variable(this);
            ret.LoadSnapshotDataFrom(this);
            return ret;
        }

        protected void LoadSnapshotDataFrom(Variable other)
        {
            lock (_lock_object)
            {
                // These null checks read the new instance's fields, which mirror other's, so
                // other's matching field is non-null here.
                if (_dependent_data != null)
                {
                    _dependent_data = (Data)other._dependent_data.GetSnapshot();
                }
                if (_independent_data != null)
                {
                    _independent_data = (Data)other._independent_data.GetSnapshot();
                }
                if (_multidimensional_dependent_data != null)
                {
                    for (long i = 0; i < _multidimensional_dependent_data.Length; i++)
                    {
                        // The sweep array was sized from other in the copy constructor, so indexes
                        // line up one to one.
                        _multidimensional_dependent_data[i] = (Variable)other._multidimensional_dependent_data[i].GetSnapshot();
                    }
                }

                // this method would also need any new metadata or data storing within a variable added later

                SetSnapshotDataFrom(other);

                // A snapshot never publishes data updates.
                AllowDataUpdatesToBePublished = false;
            }
        }

        internal virtual Variable CreateSnapshotInstance()
        {
            return new Variable(this);
        }

        internal override DataManagerItem GetSnapshot(long index_to_start_incremental_copy)
        {
            WaitForDataToUpdateIfNecessary();
            // Virtual so a subclass yields its own type. Its data is then replaced with copies
            // that start at index_to_start_incremental_copy.
            Variable ret = CreateSnapshotInstance();
            lock (_lock_object)
            {
                if (_dependent_data != null)
                {
                    ret._dependent_data = (Data)_dependent_data.GetSnapshot(index_to_start_incremental_copy);
                }
                if (_independent_data != null)
                {
                    ret._independent_data = (Data)_independent_data.GetSnapshot(index_to_start_incremental_copy);
                }
                if (_multidimensional_dependent_data != null)
                {
                    for (long i = 0; i < _multidimensional_dependent_data.Length; i++)
                    {
                        ret._multidimensional_dependent_data[i] = (Variable)_multidimensional_dependent_data[i].GetSnapshot(index_to_start_incremental_copy);
                    }
                }

                // this method would also need any new metadata or data storing within a variable added later

                ret.SetSnapshotDataFrom(this);

                ret.AllowDataUpdatesToBePublished = false;
            }

            return ret;
        }

        public bool HasWriteAccess(int processID)
        {
            // Write access is granted only to the exact owning process ID.
            return (processID == _owning_process);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region DeleteNoLongerUsedData;
        private bool _disposed;
        /// <summary>
        /// Notify receiving process that incoming data was just appended only to this item
        /// </summary>
        /// <param name="data_was_appended_only"></param>
        public virtual void NotifyNewDataArrived(bool data_was_appended_only)
        {
        }
        public virtual void KillBackgroundEvaluationBecauseNewDataWillArriveSoon()
        {
        }
        public virtual void WaitForEvaluationToFinish()
        {
        }
        /// <summary>True while an evaluation of this variable is running or due.</summary>
        internal virtual bool IsEvaluationPending { get { return false; } }

        ~Variable()
        {
            // The finalizer passes false, so the managed cleanup runs only from an explicit Dispose.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_lock_object == null) return;

            lock (_lock_object)
            {

                // Snapshot instances take this branch every call, before the _disposed check. Only
                // Data that are themselves snapshots are disposed, and metadata is left untouched.
                // Nulling the fields keeps a repeated call from disposing them twice.
                if (_is_snapshot)
                {
                    if (disposing)
                    {
                        // this is a local, snapshot instance, PROCESS level resources only and only called by destructor
                        if (_independent_data != null && _independent_data.IsSnapshot)
                        {
                            _independent_data.Dispose();
                            _independent_data = null;
                        }
                        if (_dependent_data != null && _dependent_data.IsSnapshot)
                        {
                            _dependent_data.Dispose();
                            _dependent_data = null;
                        }
                        _disposed = true;
                    }
                    return;
                }


                if (!_disposed)
                {
                    if (disposing)
                    {
                        // Dispose managed resources.
                        if (_metadata != null)
                        {
                            _metadata.DisposeContents();
                        }

                        // Only Data flagged as snapshots are disposed here. Non-snapshot Data is
                        // left to whatever else holds it.
                        if (_independent_data != null && _independent_data.IsSnapshot)
                        {
                            _independent_data.Dispose();
                            _independent_data = null;
                        }
                        if (_dependent_data != null && _dependent_data.IsSnapshot)
                        {
                            _dependent_data.Dispose();
                            _dependent_data = null;
                        }
                    }

                    _disposed = true;
                }
            }
        }
        #endregion

        public void AddMetadata(BVDataBundle bundle, bool force_copy)
        {
            lock (_lock_object)
            {
                foreach (KeyValuePair<string, BVBundleItem> kvp in bundle)
                {
                    // Items that are not Metadata are skipped without notice. An existing key is
                    // replaced, not merged.
                    if (kvp.Value is Metadata)
                    {
                        if (_metadata.ContainsKey(kvp.Key)) _metadata.Remove(kvp.Key);
                        if (force_copy)
                        {
                            // Cloning keeps the caller's later edits to its own item out of the
                            // stored entry.
                            _metadata.Add(kvp.Key, kvp.Value.Clone());
                        }
                        else
                        {
                            _metadata.Add(kvp.Key, kvp.Value);
                        }

                        HasNewUnsavedData = true;
                    }
                }
            }
        }

        public void AppendMetadata(BVDataBundle bundle, bool force_copy)
        {
            lock (_lock_object)
            {
                foreach (KeyValuePair<string, BVBundleItem> kvp in bundle)
                {
                    if (kvp.Value is Metadata)
                    {
                        if (_metadata.ContainsKey(kvp.Key))
                        {
                            // An existing key is extended through Metadata.Append rather than
                            // replaced. A new key is added as in AddMetadata.
                            Metadata md = _metadata[kvp.Key] as Metadata;
                            if (force_copy)
                            {
                                md.Append(kvp.Value.Clone());
                            }
                            else
                            {
                                md.Append(kvp.Value);
                            }

                            _metadata[kvp.Key] = md;
                        }
                        else
                        {
                            if (force_copy)
                            {
                                _metadata.Add(kvp.Key, kvp.Value.Clone());
                            }
                            else
                            {
                                _metadata.Add(kvp.Key, kvp.Value);
                            }
                        }
                        HasNewUnsavedData = true;
                    }
                }
            }
        }

        public BVDataBundle GetMetadata()
        {
            lock (_lock_object)
            {
                BVDataBundle ret = new BVDataBundle();
                foreach (var kvp in _metadata)
                {
                    ret.Add(kvp.Key, kvp.Value);
                }
                // A stored NumPoints entry is replaced by one built from the live TotalDataPoints.
                // For example, a stored 100 with 250 points now present returns 250. The returned
                // bundle is new, but its other items are the stored instances.
                if (ret.ContainsKey(BVBundleItem.BundleKeyForClass(typeof(NumPoints))))
                {
                    ret.Remove(BVBundleItem.BundleKeyForClass(typeof(NumPoints)));
                }
                NumPoints blocksize = NumPoints.CreateInstance(TotalDataPoints);
                ret.Add(blocksize.BundleKey, blocksize);
                return ret;
            }
        }

        public BVDataBundle GetMetadata(string bundlekey, string custom_key)
        {
            lock (_lock_object)
            {

                BVDataBundle ret = new BVDataBundle();
                // The NumPoints key never reads stored metadata. It is always computed from
                // TotalDataPoints.
                if (BVBundleItem.BundleKeyForClass(typeof(NumPoints)) == bundlekey)
                {
                    NumPoints blocksize = NumPoints.CreateInstance(TotalDataPoints);
                    ret.Add(blocksize.BundleKey, blocksize);
                }
                else
                {
                    foreach (var kvp in _metadata)
                    {
                        if (kvp.Key == bundlekey || kvp.Key == custom_key) ret.Add(kvp.Key, kvp.Value);
                    }
                }

                return ret;
            }
        }

        

        #region MemoryManagement

        public void TryToFreeMemory(bool try_harder)
        {
            // this data serves no future purpose, but can throw an exception if there is still another variable using the same data
            if (_independent_data != null)
            {
                _independent_data.TryToFreeMemory(try_harder);
            }
            if (_dependent_data != null)
            {
                _dependent_data.TryToFreeMemory(try_harder);
            }
          
        }

        #endregion;;


        #region ResourceData;;
        public static bool VariablesCanBeCombined(Variable v1, Variable v2)
        {
            // They both need to belong to the same dataset obviously if they are to be combined
            if (!v1._owning_dataset.Equals(v2._owning_dataset))
            {
                return false;
            }

            // A multidimensional and non-multidimensional variable cannot be combined.
            if (v1.IsMultidimensional ^ v2.IsMultidimensional) return false;

            // Each multidimensional variable must have the same number of multidimensional dependents
            if (v1.IsMultidimensional)
            {
                if (v1._multidimensional_dependent_data.Length != v2._multidimensional_dependent_data.Length) return false;

                for (long i = 0; i < v1._multidimensional_dependent_data.Length; i++)
                {
                    Variable ii = v1._multidimensional_dependent_data[i];
                    Variable jj = v2._multidimensional_dependent_data[i];
                    if (!Variable.VariablesCanBeCombined(ii, jj))
                    {
                        return false;
                    }
                }
            }
            else
            {
                v1.WaitForEvaluationToFinish();
                v2.WaitForEvaluationToFinish();

                Data d1 = v1._dependent_data;
                Data d2 = v2._dependent_data;
                // The same dependent Data reference (or both null) returns true immediately, so
                // the independent data is not compared in that case.
                if (d1 == d2) return true;

                if ((d1 == null) ^ (d2 == null)) return false;

                if (d1 != null)
                {
                    // Dependent data only needs matching item counts. Independent data below must
                    // also hold the same values.
                    if (d1.NumDataItems != d2.NumDataItems)
                    {
                        return false;
                    }
                }

                d1 = v1._independent_data;
                d2 = v2._independent_data;
                if (d1 == d2) return true;

                if ((d1 == null) ^ (d2 == null)) return false;

                if (d1 != null)
                {
                    if (d1.NumDataItems != d2.NumDataItems)
                    {
                        return false;
                    }
                    if (!d1.ContainsTheSameDataAs(d2)) return false;
                }
            }

            return true;
        }
        #endregion;;


		#region IndependentData;;
        public virtual Data IndependentData
        {
            get
            {
                WaitForEvaluationToFinish();
                return _independent_data;
            }


            set
            {

                lock (_lock_object)
                {
                    _independent_data = value;
                    HasNewUnsavedData = true;
                }
            }
        }
        #endregion;;


		#region DependentData;;
        public virtual Data DependentData
        {
            get
            {
                WaitForEvaluationToFinish();
                return _dependent_data;
            }

            set
            {
                lock (_lock_object)
                {
                    // if they are setting dependent data, and this is a multidimensional variable,
                    // we want to break that link now.  This may be an issue if the dataset stops becoming multidimensional when
                    // the number of sweeps he set specifically is reduced to ONE, when there are no other sweeps,
                    // this cannot be discovered here. It will have to be forgotten somewhere for it to not erroneously
                    // return a non-null value without multidimentionals, since it is a single getter property.
                    if (value != null)
                    {
                        // Dependent data and sweeps are mutually exclusive. Setting non-null
                        // dependent data drops the sweeps, while setting null leaves any sweeps in
                        // place.
                        _multidimensional_dependent_data = null;
                    }
                    _dependent_data = value;
                    HasNewUnsavedData = true;
                }
            }
        }
        #endregion;;



        #region METADATA
        public virtual Data Metadata
        {
            get
            {
                WaitForEvaluationToFinish();

                lock (_lock_object)
                {
                    return new Data(_owning_process, _owning_dataset, "", _metadata);
                }
            }

            set
            {
                lock (_lock_object)
                {
                    // Replaces the whole metadata bundle with the one taken from value.
                    _metadata = value.GetMetadata();
                    HasNewUnsavedData = true;
                }
            }
        }

        #endregion;;

		#region MultidimensionalDependentData;;
        public virtual Variable[] MultidimensionalDependentData
        {
            get
            {
                WaitForEvaluationToFinish();
                return _multidimensional_dependent_data;
            }
            set
            {
                lock (_lock_object)
                {
                    // see not about dependent value about when sweeps objects go away
                    if (value != null)
                    {
                        // Mirror of the DependentData setter: non-null sweeps drop the single
                        // dependent Data, and null leaves it in place.
                        _dependent_data = null;
                    }
                    // HOWEVER, in the case of multidimensional, we want that link to be BROKEN right away.
                    // If you try to set ALL_MULTIDIMENSIONAL with Tranposed data, the prototype for setting the vaules
                    // will pass null for the Dependent (because the convenience must have sweeps and does not [yet] allow for all multidimensional results
                    // with no actual dependent result.  If this is not broken here, it will be lost forever, so breaking it way early.
                    _multidimensional_dependent_data = value;
                }
            }
        }
        public virtual bool IsMultidimensional
        {
            get
            {
                // Block until the expression has been fully calculated, or time out.
                WaitForEvaluationToFinish();
                // Multidimensional means only that the sweep array is non-null, so an empty array
                // still counts.
                return _multidimensional_dependent_data != null;
            }
        }
        #endregion;;

        // This does not duplicate subgroup data, just the references, so it should only be necessary once in a calling method
        protected void GetShallowDataSnapshot(out Data indep, out Data dep, out Variable[] multi, out BVDataBundle meta)
        {
            // wait for relevant update if needed
            WaitForEvaluationToFinish();
            // Pending evaluation and update waits complete before copying, so the wrappers reflect
            // a finished update.
            WaitForDataToUpdateIfNecessary();

            lock (_lock_object)
            {
                if (_independent_data != null)
                {
                    indep = new Data(_independent_data);
                }
                else
                {
                    indep = null;
                }
                if (_dependent_data != null)
                {
                    dep = new Data(_dependent_data);
                }
                else
                {
                    dep = null;
                }
                if (_multidimensional_dependent_data != null)
                {
                    multi = new Variable[_multidimensional_dependent_data.LongLength];
                    for (long j = 0; j < _multidimensional_dependent_data.LongLength; j++)
                    {
                        multi[j] = new Variable(_multidimensional_dependent_data[j]);
                    }
                }
                else
                {
                    multi = null;
                }
                if (_metadata != null)
                {
                    // The bundle is new, but the items in it are the same instances as in
                    // _metadata.
                    meta = new BVDataBundle(_metadata);
                }
                else
                {
                    meta = null;
                }
            }

        }

        // This does not duplicate subgroup data, just the references, so it should only be necessary once in a calling method
        protected void GetShallowDataSnapshot(out Data indep, out Data dep, out Variable[] multi, out BVDataBundle meta, long index_to_start_copy)
        {
            // wait for relevant update if needed
            WaitForEvaluationToFinish();
            WaitForDataToUpdateIfNecessary();

            lock (_lock_object)
            {
                if (_independent_data != null)
                {
                    indep = new Data(_independent_data, index_to_start_copy);
                }
                else
                {
                    indep = null;
                }
                if (_dependent_data != null)
                {
                    dep = new Data(_dependent_data, index_to_start_copy);
                }
                else
                {
                    dep = null;
                }
                if (_multidimensional_dependent_data != null)
                {
                    multi = new Variable[_multidimensional_dependent_data.LongLength];
                    for (long j = 0; j < _multidimensional_dependent_data.LongLength; j++)
                    {
                        multi[j] = new Variable(_multidimensional_dependent_data[j], index_to_start_copy);
                    }
                }
                else
                {
                    multi = null;
                }
                if (_metadata != null)
                {
                    meta = new BVDataBundle(_metadata);
                }
                else
                {
                    meta = null;
                }
            }

        }

        public void AddSweep(Variable new_sweep)
        {
            lock (_lock_object)
            {
                // we actually only support one level of multidimensionality
                if (!IsMultidimensional) return;

                System.Array.Resize(ref _multidimensional_dependent_data, _multidimensional_dependent_data.Length + 1);

                _multidimensional_dependent_data[_multidimensional_dependent_data.Length - 1] = new_sweep;

                HasNewUnsavedData = true;
            }
        }



        public long TotalDataPoints
        {
            get
            {
                long ret = 0;
                // per the interface contract, double-check whether the expression needs to finish evaluating
                WaitForEvaluationToFinish();
                lock (_lock_object)
                {
                    // With sweeps, the count is the recursive sum over every sweep, and
                    // _dependent_data is not consulted. For example, sweeps of 100, 100 and 50
                    // points give 250. With neither sweeps nor dependent data the count is 0.
                    if (_multidimensional_dependent_data != null)
                    {
                        foreach (var sweep in _multidimensional_dependent_data)
                        {
                            ret += sweep.TotalDataPoints;
                        }
                    }
                    else
                    {
                        if (_dependent_data != null)
                        {
                            ret = _dependent_data.NumDataItems;
                        }
                    }
                }
                return ret;
            }
        }

        public virtual BVMultidimensionalDataReadOnly GetData(bool data_only, bool force_copy = false)
        {
            WaitForEvaluationToFinish();
            BVMultidimensionalDataReadOnly ret;
            lock (_lock_object)
            {
                WaitForDataToUpdateIfNecessary();
                lock (_lock_object)
                {
                    // get shallow subscriber copies
                    // subscript with numDataItems
                    Data indep = IndependentData; // indep array only
                    // dependent data is sweep 1
                    BVDataBundle meta = new BVDataBundle(_metadata); // type metadata only

                    BVDataBundle idata = new BVDataBundle();
                    BVDataBundle ddata;
                    string varInd = "";
                    string varDep = "";

                    // Without sweeps, the result holds the dependent and independent bundles and
                    // is named after the dependent Data. With sweeps, each sweep contributes its
                    // own GetData result, and the whole is named after this variable.
                    if (MultidimensionalDependentData == null)
                    {
                        Data Depdata = DependentData;  // single dep array
                        ddata = new BVDataBundle();
                        if (data_only)
                        {
                            if (Depdata != null)
                            {
                                ddata.Add(Depdata.GetJustTheData(force_copy));
                                varDep = Depdata.Name;
                            }
                            if (indep != null)
                            {
                                idata.Add(indep.GetJustTheData(force_copy));
                                varInd = indep.Name;
                            }
                        }
                        else
                        {
                            if (indep != null)
                            {
                                idata = indep.GetEverything(force_copy);    // data arrays and array metadata
                                varInd = indep.Name;
                            }
                            if (Depdata != null)
                            {
                                ddata = Depdata.GetEverything(force_copy);  // data arrays and array metadata
                                varDep = Depdata.Name;
                            }
                        }
                        ret = new BVMultidimensionalDataReadOnly(ddata, idata, data_only ? null : meta, varDep, varInd);
                    }
                    else
                    {

                        // get the everything equivalent with metadata and everything

                        if (data_only)
                        {
                            if (indep != null)
                            {
                                idata.Add(indep.GetJustTheData(force_copy));
                                varInd = indep.Name;
                            }
                        }
                        else
                        {
                            if (indep != null)
                            {
                                idata = indep.GetEverything(force_copy);    // data arrays and array metadata
                                varInd = indep.Name;
                            }
                        }

                        BVMultidimensionalDataReadOnly[] Depdata = new BVMultidimensionalDataReadOnly[MultidimensionalDependentData.LongLength];
                        for (int i = 0; i < MultidimensionalDependentData.LongLength; i++)
                        {
                            Depdata[i] = MultidimensionalDependentData[i].GetData(data_only, force_copy);   // data and subarray metadata, recursive if needed
                        }

                        ret = new BVMultidimensionalDataReadOnly(Depdata, idata, data_only ? null : meta, Name, varInd);
                    }
                }
            }

            return ret;
        }

        public virtual bool DependsOn(Data d)
        {
            List<Data> ds = GetListOfDataDependencies();
            foreach (Data cd in ds)
            {
                if (cd.IsTheSameData(d))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool DependsOn(Variable v)
        {
            if (GetHandle() == v.GetHandle()) return false;  // can't depend on itself
            if (v is Expression) return false; // expressions can't be dependent on anything.
            // Only multidimensional variables can depend on another variable. Any Data shared with
            // v's dependency list counts as a dependency.
            if (!IsMultidimensional) return false; // only multidemnsional variables can be depenent on other "Variables"

            List<Data> ds = v.GetListOfDataDependencies();
            foreach (Data d in ds)
            {
                if (DependsOn(d))
                {
                    return true;
                }
            }

            return false;

        }

        internal virtual List<Data> GetListOfDataDependencies()
        {
            List<Data> ret = new List<Data>();

            lock (_lock_object)
            {
                // The properties used here also wait for evaluation, and they are called while
                // holding _lock_object.
                if (IndependentData != null)
                {
                    ret.Add(IndependentData);
                }
                if (DependentData != null)
                {
                    ret.Add(DependentData);
                }

                if (MultidimensionalDependentData != null)
                {
                    foreach (var sweep in MultidimensionalDependentData)
                    {
                        ret.AddRange(sweep.GetListOfDataDependencies());
                    }
                }
            }

            return ret;
        }

        // As of this writing, Data no longer raises events when data published, as raising these events repeatedly could lead to a deadlock if the GUI's copy thread
        // who might respond to the event, is busy acquiring mroe data.  Instead, the GUI strpes data from 1 copy to the next continuously without worrying about missing data,
        // but it is not saved from one iteration to the next.  In a situation where snapshot data is not being copied continuously in the update thread, but is instead updated in demand,
        // these methods allow the snapshot copies to cause the updater (BVGroup) to wait until it is done using it's shared memory copy before proceeding with the next update.
        // This prevents the race condition and data availability loss), while mainataining the high speed update behavior.
        public void WaitForCopyToFinishAndThenPauseForUpdateEvent(ManualResetEvent wait_for_this)
        {
            // _update_wait_handles has its own lock, separate from _lock_object. The same event
            // can be registered more than once.
            lock (_lock_object)
            {
                lock (_update_wait_handles) // try to be thorough but be specific about which resource is in use by what - more clutter but saves time when debugging.
                {
                    _update_wait_handles.Add(wait_for_this);
                }
            }
        }

        public void RemoveUpdateWait(ManualResetEvent wait_for_this)
        {
            lock (_update_wait_handles) // try to be thorough but be specific about which resource is in use by what - more clutter but saves time when debugging.
            {
                // Removes only the first matching registration.
                _update_wait_handles.Remove(wait_for_this);
            }
        }
        public void WaitForDataToUpdateIfNecessary()
        {
            ManualResetEvent[] wait_handles;
            lock (_update_wait_handles)
            {
                // With no registered events this returns at once without blocking.
                if (_update_wait_handles.Count() == 0) return;
                // The handles are copied under the lock, and the wait happens outside it, so
                // registration and removal are not blocked while waiting.
                wait_handles = _update_wait_handles.ToArray();
            }

            try
            {
                WaitHandle[] wait_handles_as_wait_handles = wait_handles;
                // WaitAll throws on more than 64 handles, or on the same event listed twice. Any
                // failure clears every registration before the exception is rethrown.
                WaitHandle.WaitAll(wait_handles_as_wait_handles);
            }
            catch (Exception)
            {
                lock (_update_wait_handles)
                {
                    _update_wait_handles.Clear();
                }
                throw;

            }
            
        }

        // With some recent HDF5 wrapper update where expressions are getting loaded before their dependent relationships are established
        // the dependent relationships could not be maintained and so they are restored speculatively after loading all variables into the dataset
        // this might also mean that these backwards traditional evaluations might not work, since they may not loaded in the correct pre-requisite order
        public Variable(H5GroupId group, Dataset ds, string name, int owning_process)
        {
            H5DataSetId ds_id = null;
            H5DataSpaceId s_id = null;
            H5DataTypeId tid = null;
            int numEntries;
            Array data;
            string dataname;
            string depname;

            try
            {
                ds_id = H5D.open(group, name);

                s_id = H5D.getSpace(ds_id);

                numEntries = H5S.getSimpleExtentNPoints(s_id);

                // in a String Open..  A DataTypeID...

                tid = H5T.create(H5T.CreateClass.STRING, -1);
                // The string type created with size -1 is variable-length, so each element is read
                // back as a native pointer. PtrToStringAnsi below turns a zero pointer into null,
                // which is how an empty independent or dependent slot comes back.
                data = Array.CreateInstance(typeof(IntPtr), numEntries);
                

                H5Array<IntPtr> ar = new H5Array<IntPtr>((IntPtr[])data);
                H5D.read(ds_id, tid, ar);

                // A group without the visibility attribute defaults to 1, that is, visible.
                IsVisibleInDatasetContents = HDF5AttributeHelper.GetLongAttribute(group, VisibilityAttributeName, 1) != 0;
            }
            finally
            {
                if (tid != null)
                    H5T.close(tid);
                if (s_id != null)
                    H5S.close(s_id);
                if (ds_id != null)
                    H5D.close(ds_id);
            }

            string[] names = new string[numEntries];

            for (long i = 0; i < numEntries; i++)
            {
                names[i] = Marshal.PtrToStringAnsi((IntPtr)data.GetValue(i));
            }

            _name = name;
            _owning_process = owning_process;
            _owning_dataset = ds;

            // Entry 0 is the independent Data name and entry 1 the dependent Data name, matching
            // the layout SaveToHDF5 writes. Fewer than two entries make these indexes throw.
            dataname = names[0];
            depname = names[1];

            // only dependent variable, unless its non multdimensional, then it will contain a second [2] (for dependentdata) element
            // possibly null if this is a multidimensional result only, and it will only contain <2 elements if it has other multidimensionals pointing
            // to this as a dependent (so it had independent - data[0] - and also some number of multidementionals)

            // BVDataset was written without Multidimensional (sweep) datasets, so this exists mostly for legacy reasons.
            if (names.Length < 3)
            {
                Data independent = null;
                Data dependent = null;

                // A null or empty name means that side had no Data when saved, and it stays null.
                if (dataname != null && names[0].Count() > 0)
                {
                    independent = ds.GetDataFromName(dataname);
                }
                if (depname != null && depname.Count() > 0)
                {
                    dependent = ds.GetDataFromName(depname);
                }

                _dependent_data = dependent;
                _independent_data = independent;
                _multidimensional_dependent_data = null;
            }
            else
            {
                Data independent = null;

                if (dataname != null && dataname.Count() > 0)
                {
                    independent = ds.GetDataFromName(dataname);
                }

                // Entries from index 2 on are sweep variable names. Each is resolved through ds,
                // so the result depends on which variables ds already holds when this runs.
                Variable[] deps = new Variable[names.Length - 2];

                for (long i = 2; i < names.Length; i++)
                {
                    deps[i - 2] = ds.GetVarFromName(names[i]);
                }

                _independent_data = independent;
                _dependent_data = null;
                _multidimensional_dependent_data = deps;
            }

            BVDataBundle mybundle = DataManagerShared.Metadata.ReadAllMetadataItemsFromHDF5(group);
            // Items from the file bundle are stored by reference (force_copy false).
            AddMetadata(mybundle, false);

            // AddMetadata set the unsaved flag. Resetting it here marks the loaded state as
            // matching the file, so the next AppendToHDF5 can take the fast path.
            HasNewUnsavedData = false;
            HasBeenSavedOnce = true;

        }

        internal static void GetDataNamesFromHDF5(H5GroupId group, string varname, out string dependent_data_name,
            out string independent_data_name)
        {
            H5DataSetId ds_id = null;
            H5DataSpaceId s_id = null;
            H5DataTypeId tid = null;
            int numEntries;
            Array data;

            try
            {
                ds_id = H5D.open(group, varname);

                s_id = H5D.getSpace(ds_id);

                numEntries = H5S.getSimpleExtentNPoints(s_id);

                // in a String Open..  A DataTypeID...

                tid = H5T.create(H5T.CreateClass.STRING, -1);
                data = Array.CreateInstance(typeof(IntPtr), numEntries);
                

                H5Array<IntPtr> ar = new H5Array<IntPtr>((IntPtr[])data);
                H5D.read(ds_id, tid, ar);
            }
            catch
            {
                independent_data_name = null;
                dependent_data_name = null;
                return;
            }
            finally
            {
                if (tid != null)
                    H5T.close(tid);
                if (s_id != null)
                    H5S.close(s_id);
                if (ds_id != null)
                    H5D.close(ds_id);
            }
            // A single entry, or a names dataset that cannot be read, yields null for both names.
            if (numEntries == 1)
            {
                independent_data_name = null;
                dependent_data_name = null;
                return;
            }

            string[] names = new string[numEntries];

            for (long i = 0; i < numEntries; i++)
            {
                names[i] = Marshal.PtrToStringAnsi((IntPtr)data.GetValue(i));
            }

            independent_data_name = names[0];
            dependent_data_name = names[1];
        }

        public override void AppendToHDF5(H5GroupId target)
        {
            // if this has been saved once, and has data that is existing already, just append the new NumPoints attribute
            if (HasBeenSavedOnce && !HasNewUnsavedData)
            {
                // Fast path for a variable whose names and metadata are already on disk: only the
                // NumPoints attribute is rewritten, and only when the count moved. For example,
                // saved at 100 points and now at 150, it writes 150. Still at 100, it writes
                // nothing.
                long num_pts = TotalDataPoints;
                if (_num_points_at_last_save != num_pts)
                {
                    NumPoints blocksize = NumPoints.CreateInstance(num_pts);
                    H5GroupId mygroup = null;
                    try
                    {

                        try
                        {
                            mygroup = H5G.open(target, Name);
                        }
                        catch (H5GopenException)
                        {
                            // The group is created if it cannot be opened, so the NumPoints
                            // attribute always has a place to go.
                            mygroup = H5G.create(target, Name);
                        }

                        blocksize.SaveToHDF5Group(mygroup, true);
                        _num_points_at_last_save = num_pts;
                    }
                    finally
                    {
                        if (mygroup != null) H5G.close(mygroup);
                    }
                }
            }
            // if its "new" just save everything
            else
            {
                // Anything unsaved goes through a full save in append mode, so an existing group
                // and names dataset are reused rather than duplicated.
                SaveToHDF5(target, true);
            }
        }

        /// <summary>
        /// -1 differs from every real point count, so the first fast-path check after construction
        /// always writes NumPoints.
        /// </summary>
        long _num_points_at_last_save = -1;

        public override void SaveToHDF5(H5LocId target, bool appending = false)
        {
            // Slot layout of the names dataset: 0 holds the independent Data name, 1 the dependent
            // Data name, and 2 onward one sweep variable name each. For example, three sweeps give
            // five entries. The constructor that reads from HDF5 relies on this order.
            int numitems = 2; //dependent and independent data.  I know this is true for now, since expressions only have two args.
            if (IsMultidimensional)
            {
                numitems = numitems + _multidimensional_dependent_data.Count();
            }
            string[] names = new string[numitems];

            names[0] = (_independent_data == null) ? null : _independent_data.Name;
            names[1] = (_dependent_data == null) ? null : _dependent_data.Name;

            if (IsMultidimensional)
            {
                for (int i = 0; i < _multidimensional_dependent_data.Count(); i++)
                {
                    names[i + 2] = _multidimensional_dependent_data[i].Name;
                }
            }

            H5PropertyListId dcpl_id = null;
            H5PropertyListId link_id = null;
            H5PropertyListId lapl_id = null;


            H5GroupId mygroup = null;
            H5DataTypeId tid = null;
            H5DataSpaceId s_id = null;
            H5DataSetId ds_id = null;

            try
            {

                // OPEN OR CREATE the data being saved to .
                try
                {
                    if (appending && HasBeenSavedOnce)
                    {
                        mygroup = H5G.open(target, Name);
                    }
                    else
                    {
                        try
                        {
                            mygroup = H5G.create(target, Name);
                            appending = false;
                        }
                        catch (H5GcreateException)
                        {
                            mygroup = H5G.open(target, Name);
                        }
                    }
                }
                catch
                {

                    // The first attempt failed. When appending, the group is assumed missing and
                    // is created as new. Otherwise it is assumed to exist and is opened in append
                    // mode.
                    if (appending)
                    {
                        mygroup = H5G.create(target, Name);
                        appending = false;
                    }
                    else
                    {
                        mygroup = H5G.open(target, Name);
                        appending = true;
                    }
                }

                // if appending get the dataspace
                // if new, create the dataspace
                tid = H5T.create(H5T.CreateClass.STRING, -1);
                if (!appending)
                {
                    // The maximum size -1 makes the one-dimensional names dataset unlimited, so a
                    // later save can grow it when sweeps are added. HDF5 only allows unlimited
                    // dimensions with a chunked layout, which is why the chunk size of 16 is set.
                    s_id = H5S.create_simple(1, new long[] { numitems }, new long[] { -1 });

                    dcpl_id = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
                    link_id = H5P.create(H5P.PropertyListClass.LINK_CREATE);
                    lapl_id = H5P.create(H5P.PropertyListClass.DATASET_ACCESS);

                    H5P.setChunk(dcpl_id, new long[] { 16 });

                    ds_id = H5D.create(mygroup, Name, tid, s_id, link_id, dcpl_id, lapl_id);

                }
                else
                {
                    ds_id = H5D.open(mygroup, Name);
                    // Resizes the existing names dataset to the current entry count before
                    // writing. For example, a variable saved with 4 entries that has gained a
                    // sweep is extended to 5.
                    H5D.setExtent(ds_id, new long[] { numitems });
                    s_id = H5D.getSpace(ds_id);
                }

                IntPtr[] names_hglobal_pointers = new IntPtr[numitems];

                for (long i = 0; i < numitems; i++)
                {
                    // StringToHGlobalAnsi returns IntPtr.Zero for a null name, which stores an
                    // empty variable-length slot. The free loop below skips those zero pointers.
                    names_hglobal_pointers[i] = Marshal.StringToHGlobalAnsi(names[i]);
                }

                H5D.write(ds_id, tid, new H5Array<IntPtr>(names_hglobal_pointers));
                // free allocated strings used only for instancing their pointers.

                for (long i = 0; i < numitems; i++)
                {
                    if (names_hglobal_pointers[i] != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(names_hglobal_pointers[i]);
                        names_hglobal_pointers[i] = IntPtr.Zero;
                    }
                }

                names_hglobal_pointers = null;

                // Add the visibility attribute
                HDF5AttributeHelper.AddLongAttribute(mygroup, VisibilityAttributeName, IsVisibleInDatasetContents ? 1 : 0, appending);

                // Save the metadata as attributes on the group
                foreach (var x in GetMetadata())
                {
                    try
                    {
                        (x.Value as Metadata).SaveToHDF5Group(mygroup, appending);
                    }
                    catch
                    {
                        // In append mode, a failure writing one metadata attribute is swallowed so
                        // the remaining items are still written. On a freshly created group the
                        // failure propagates.
                        if (!appending) throw;
                    }
                }

                if (!appending)
                {
                    // The identifying attribute is written only when the group is new. A reused
                    // group keeps the one written on the first save.
                    HDF5InterfaceHelper.AddIdentifyingAttribute<Variable>(mygroup);
                }

                // These are set only after a complete save.
                // _num_points_at_last_save is the baseline for AppendToHDF5's fast path.
                HasNewUnsavedData = false;
                HasBeenSavedOnce = true;
                _num_points_at_last_save = TotalDataPoints;
            }
            finally
            {
                // Close the group and dataset that we were using for writing purposes

                if (dcpl_id != null) H5P.close(dcpl_id);
                if (link_id != null) H5P.close(link_id);
                if (lapl_id != null) H5P.close(lapl_id);
                if (mygroup != null) H5G.close(mygroup);
                if (tid != null) H5T.close(tid);
                if (s_id != null) H5S.close(s_id);
                if (ds_id != null) H5D.close(ds_id);
            }
        }

        internal static bool GetVisibilityFlagFromHDF5(H5GroupId group)
        {
            return HDF5AttributeHelper.GetLongAttribute(group, VisibilityAttributeName, 1) > 0;
        }

        public VariableInfo GetVariableInfo()
        {
            VariableInfo ret = new VariableInfo();
            ret.Name = Name;
            ret.Owning_dataset = _owning_dataset.GetHandle();
            if (_independent_data != null)
            {
                ret.Independent_data = _independent_data.GetHandle();
            }
            if (_dependent_data != null)
            {
                ret.Dependent_data = _dependent_data.GetHandle();
            }
            if (_multidimensional_dependent_data != null)
            {
                VarHandle[] otherdeps = new VarHandle[_multidimensional_dependent_data.Length];
                for (int i = 0; i < _multidimensional_dependent_data.Length; i++)
                {
                    otherdeps[i] = _multidimensional_dependent_data[i].GetHandle();
                }
                ret.Multidimensional_dependent_data = otherdeps;
            }
            ret.Is_visible_in_dataset_contents = IsVisibleInDatasetContents;
            BVDataBundle meta = GetMetadata();
            // Removes the NumPoints entry that GetMetadata always adds, so the info carries only
            // the stored descriptive metadata.
            if (meta.ContainsKey(BVBundleItem.BundleKeyForClass(typeof(NumPoints))))
            {
                meta.Remove(BVBundleItem.BundleKeyForClass(typeof(NumPoints)));
            }
            ret.Metadata = meta;
            return ret;
        }

    }
}
