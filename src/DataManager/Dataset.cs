using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Keysight.BenchVue.DataManager.HDF5Interface;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using HDF5DotNet;
using TraceType = Keysight.BenchVue.DataManagerShared.TraceType;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// A class that holds variables and data
    /// </summary>
    public class Dataset
    {
        /// <summary>
        /// The unique identifier of a process that created a dataset.
        /// Either the main app or a transient test execution app
        /// </summary>
        protected int _owning_process;
        /// <summary>
        /// The unique identifier of the process that created the dataset in the datamanager.
        /// This doesn't need to be an app.
        /// </summary>
        private int _dm_owning_process;
        /// <summary>
        /// The object owns the state that indicates a file export or import operations
        /// has started and is not yet completed.
        /// </summary>
        private volatile bool _file_operation_in_progress;
        /// <summary>
        /// If the last import or export was not successful, this contains any exception message
        /// </summary>
        private string _last_file_operation_error;

        /// <summary>
        /// Starts at 100, so a dataset that never ran a file operation reports as complete.
        /// </summary>
        private volatile int _file_operation_progress_percent = 100;

        private BVDataBundle _metadata = new BVDataBundle();

        /// <summary>
        /// The dataset this snapshot was taken from, if this dataset is a snapshot.
        /// </summary>
        private Dataset _snapshot_parent;

        /// <summary>
        /// Set when this dataset is a snapshot; file operation state is then kept by the parent.
        /// </summary>
        private bool _is_snapshot;

        /// <summary>
        /// The name of the Dataset which should be unique in terms of code
        /// compared to other dataset names. This cannot be null or empty.
        /// </summary>
        /// <value>
        /// The name of the current BVDataSeries
        /// </value>
        public String Name { get; set; }

        /// <summary>
        /// The path of the Dataset to disk. This can be null
        /// or empty.
        /// </summary>
        /// <value>
        /// The path to the underlying file that this set may be saved to or loaded
        /// from. This can be null or empty.
        /// </value>
        public String Path { get; set; }

        /// <summary>
        /// The process id of the owner of this dataset.  Will be set to
        /// -1 if created by the DataManager.
        /// </summary>
        /// <value>
        /// The ID of the owning process of this dataset
        /// </value>
        public int Owner { get { return _owning_process; } }

        /// <summary>
        /// The unique identifier of the process that created the dataset in the datamanager.
        /// This doesn't need to be an app.
        /// </summary>
        public int DmOwner { get { return _dm_owning_process; } }

        /// <summary>
        /// Indicates how far the current export, or import operation has progressed through
        /// the current dataset. If the dataset is empty, reports 100 percent.
        /// Set/reset to 0 when a merge or export command has been received.
        /// The percent complete can be queried while the operation is in progress.
        /// </summary>
        public int FileOperationProgressPercent
        {
            get
            {
                // A snapshot forwards all file-operation state to the dataset it was taken from. A
                // save running on a snapshot therefore reports through the live dataset that
                // clients poll.
                if ( !_is_snapshot )
                {
                    return _file_operation_progress_percent;
                }
                else
                {
                    return _snapshot_parent._file_operation_progress_percent;
                }
            }
            private set
            {
                var val = value;
                // Values are clamped only from above. Example: 100 * 11 / 10 = 110 is stored as
                // 100.
                if ( val > 100)
                    val = 100;
                if ( _is_snapshot)
                {
                    _snapshot_parent._file_operation_progress_percent = val;
                }
                else
                {
                    _file_operation_progress_percent = val;
                }
            }
        }

        /// <summary>
        /// Tells if an export or import is in progress. Set/reset by the import and export commands.
        /// </summary>
        public bool FileOperationInProgress
        {
            get
            {
                if ( !_is_snapshot )
                {
                    return _file_operation_in_progress;
                }
                else
                {
                    return _snapshot_parent._file_operation_in_progress;
                }
            }
            private set
            {
                if (_is_snapshot)
                {
                    _snapshot_parent._file_operation_in_progress = value;
                }
                else
                {
                    _file_operation_in_progress = value;
                }
            }
        }

        /// <summary>
        /// The percent is zeroed before the in-progress flag is raised. Both fields are volatile,
        /// so a poller that sees the flag set does not pair it with the previous operation's 100.
        /// </summary>
        internal void FileOperationProgressPercentReset()
        {
            FileOperationProgressPercent = 0;
            FileOperationInProgress = true;
        }

        /// <summary>
        /// Ends a background save or restore that failed: its message becomes the last file error.
        /// </summary>
        internal void HandleFileOperationException(Exception ex)
        {
            LastFileOperationErrorMessage = ex.Message;
            FileOperationInProgress = false;
            FileOperationProgressPercent = 100;
        }

        /// <summary>
        /// Contains any import or export exception, if any, following the last export or import operation.
        /// </summary>
        public string LastFileOperationErrorMessage
        {
            get
            {
                if ( !_is_snapshot )
                {
                    return _last_file_operation_error;
                }
                else
                {
                    return _snapshot_parent._last_file_operation_error;
                }
            }
            private set
            {
                if ( _is_snapshot )
                {
                    _snapshot_parent._last_file_operation_error = value;
                }
                else
                {
                    _last_file_operation_error = value;
                }
            }
        }

        internal bool IsBeingDeleted 
        { 
            get
            {
                return _is_being_deleted;
            }
            set
            { 
                _is_being_deleted = value; 
            }
        }
        internal Thread DatasetRestoreAsyncThread { get; set; }
        /// <summary>
        /// Volatile, so the memory-freeing loops see a deletion flag set from another thread
        /// between items.
        /// </summary>
        protected volatile bool _is_being_deleted = false;

        /// <summary>
        /// A relative path resolves against the process's current directory, which the HDF5 file
        /// paths in this class switch for a time. With a null or empty path, only the name is
        /// resolved. The .hdf5 suffix is added by the file paths, not here.
        /// </summary>
        internal static string GetFullDatasetPath(string path, string name)
        {
            return System.IO.Path.GetFullPath((path != null && path.Length > 0)
                                                ? System.IO.Path.Combine(path, name)
                                                : name);
        }

        internal string GetFullPath()
        {
            return _combined_path;
        }

        // The combined path is the path and name of the dataset
        protected string _combined_path;

        //Data and Variable Dictionaries
        class DataDictionary : ConcurrentDictionary<string, Data>
        {
            public DataDictionary(IEqualityComparer<string> comp) : base(comp) { }
        }

        class VariableDictionary : ConcurrentDictionary<VarHandle, Variable>
        {
            /// <remarks>VarHandle.GetEqualityComparer defines and returns an IEqualityComparer that checks it's ok
            /// to compare a BVHandle with a VarHandle.  That way we can use the same dictionary to index variable objects
            /// by both varhandles and the base bvhandle</remarks>
            public VariableDictionary(IEqualityComparer<BVHandle> comp) : base(comp) { }
        }

        private DataDictionary DataDict { get; set; }
        private VariableDictionary VarDict { get; set; }

        /// <summary>
        /// Returns a bool telling if the datelog contains both data and variables
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Namespaces are not counted, so a dataset holding only namespaces reports empty.
                return DataDict.Count == 0 && VarDict.Count == 0;
            }
        }

        //Retrieve Information

        /// <summary>
        /// Returns an array containing the handles of each Variable
        /// in the underlying data structure
        /// </summary>
        /// <remarks>
        /// We return a BVVarArray because it is serializable.
        /// </remarks>
        /// <returns></returns>
        public BVVarArray GetVarHandleList()
        {
            // Includes expressions, unlike GetAllVariableHandles.
            return new BVVarArray(VarDict.Keys.ToArray());
        }

        /// <summary>
        /// Returns all Variables stored within the dataset.
        /// </summary>
        /// <param name="include_namespaces">If set to true, and the current dataset is not a
        /// namespace dataset, then namespaces present within the dataset will also be searched.</param>
        public Variable[] GetVarList(bool include_namespaces)
        {
            // AddNamespace refuses nesting, so the recursion below goes only one level deep.
            var varlist = VarDict.Values.ToList();

            if ( include_namespaces )
            {
                foreach ( var ns in _namespaces )
                {
                    varlist.AddRange(ns.GetVarList(include_namespaces));
                }
            }
            return varlist.ToArray();
        }

        /// <summary>
        /// Returns a deep copy of the Dataset object
        /// </summary>
        /// <returns>A deep copy of the Dataset object</returns>
        internal Dataset GetSnapshot()
        {
            // Lock order is DataManager.SnapshotLock first, then the static
            // _dataset_contents_lock_obj. Any code that takes both must take them in this order,
            // or two threads can deadlock. The contents lock is shared by every Dataset and by
            // GetDatasetContentsFromDisk, so a snapshot of any dataset waits for an on-disk
            // contents scan that is already running. A background evaluation takes SnapshotLock
            // too, so expressions are waited for before it is held.
            foreach (var v in VarDict.Values) v.WaitForEvaluationToFinish();
            lock (DataManager.SnapshotLock)
            {
                Dataset snapshot = null;
                lock (_dataset_contents_lock_obj)
                {
                    // copy the dataset
                    snapshot = new Dataset(Name, Path, Owner);

                    fill_in_snapshot_values(snapshot);

                    // Namespaces are added by reference, not copied. A snapshot therefore shares
                    // its namespace objects with the live dataset, and exporting the snapshot
                    // writes the namespaces' current contents rather than a frozen copy.
                    foreach ( var ns in _namespaces )
                    {
                        snapshot._namespaces.Add(ns);
                    }
                }
                return snapshot;
            }
        }

        protected internal void fill_in_snapshot_values(Dataset snapshot)
        {
            // copy the data
            foreach (KeyValuePair<string, Data> kvp in DataDict)
            {
                // Keys are kept as they are, so lookups by handle name work the same on the
                // snapshot. Each value is copied through its own GetSnapshot.
                snapshot.DataDict.TryAdd(kvp.Key, kvp.Value.GetSnapshot() as Data);
            }

            // copy each variable using a custom snapshot method
            foreach (KeyValuePair<VarHandle, Variable> kvp in VarDict)
            {
                snapshot.VarDict.TryAdd(kvp.Key, kvp.Value.GetSnapshot() as Variable);
            }

            // copy each metada item
            snapshot._metadata.Clear();

            // The Clear just above removes the StartTime that the snapshot's constructor added.
            // The copy therefore carries the parent's start time, not the moment the snapshot was
            // taken.
            foreach (var kvp in _metadata)
            {
                // The cast needs every value in _metadata to be Metadata. AddMetadata and
                // AppendMetadata only store Metadata items, and the constructor adds a StartTime,
                // so the rule holds. The save paths rely on the same rule.
                var metadaClone = (Metadata)kvp.Value.GetSnapshot();
                {
                    snapshot._metadata.Add(kvp.Key, metadaClone);
                }
            }
            // Together these route the snapshot's progress, in-progress flag and error message to
            // this dataset. They also make the snapshot's Clear leave the shared namespaces and
            // the metadata contents alone.
            snapshot._is_snapshot = true;
            snapshot._snapshot_parent = this;
            snapshot._combined_path = _combined_path;

            // The list starts empty and GetSnapshot then fills it with this dataset's own
            // namespace objects. This is why Clear must not clear the namespaces of a snapshot.
            snapshot._namespaces = new List<DatasetNamespace>(_namespaces.Count);
        }

        // Dataset Namespaces
        private List<DatasetNamespace> _namespaces = new List<DatasetNamespace>();

        #region underlying hdf5 reading/writing methods

        // HDF5 file structure
        private static volatile Object _HDF5_lock_object = new Object();  // lock any usage of the hdf5 file id.

        private const string _HDF5_data_group_id_name = "__BV_Dataset__Data__";
        private const string _HDF5_variable_group_id_name = "__BV_Dataset__Variables__";
        private const string _HDF5_output_order_dataset_name = "__BV__OutputOrder__";
        private const string _HDF5_dataset_attributes_group_name = "__BV__Dataset_Attributes__";
        private const string _HDF5_namespace_group_name = "__BV__Dataset_Namespaces";

        private static volatile int _dataset_contents_progress_percent;

        //Used for temporary files in cases where the output HDF5 file path contains
        //characters outside of the ASCII set. In this case we move the HDF5 file to
        //a path with no special characters, do all our work there, and then move it
        //back during the finally clause.
        private static int _temp_file_suffix = 0;
        private const string _temp_file_name = "__BV_Temp_data_file_";


        internal static int GetContentsProgress()
        {
            return _dataset_contents_progress_percent;
        }


        /// <summary>
        /// Flags any character above 255. A path with only characters up to 255, such as 'é' (233),
        /// is used as is. One containing a character such as 'Ω' (937) goes through the temporary
        /// name instead.
        /// </summary>
        private static bool string_contains_extended_character(string s)
        {
            return s.Any(c => { return c > 255; });
        }

        public static void ResetHDF5()
        {
            // Taking the shared HDF5 lock keeps the library from being closed in the middle of a
            // read or write. Every file path in this class runs under this same lock.
            lock ( _HDF5_lock_object )
            {
                HDF5DotNet.H5.Close();
            }
        }
        #endregion

        #region serialization stuff

        /// <summary>
        /// This lock is static, so one lock covers all datasets. GetSnapshot holds it while
        /// copying, and GetDatasetContentsFromDisk holds it for a whole file scan.
        /// </summary>
        static protected object _dataset_contents_lock_obj = new object();

        /// <summary>
        /// Explicitly calls the dispose method on all variables and datasets
        /// </summary>
        public void Clear()
        {
            // Each Dispose is wrapped separately. One failing item then does not stop the rest
            // from being disposed or the dictionaries from being emptied.
            foreach (KeyValuePair<VarHandle, Variable> v in VarDict)
            {
                try
                {
                    v.Value.Dispose();
                }
                catch
                { }
            }
            VarDict.Clear();

            foreach (KeyValuePair<string, Data> d in DataDict)
            {
                try
                {
                    d.Value.Dispose();
                }
                catch
                { }
            }
            DataDict.Clear();

            // A snapshot's namespace list holds the live dataset's namespace objects, so only the
            // dataset that owns them clears them.
            if ( !_is_snapshot )
            {
                foreach ( var ds_ns in _namespaces )
                {
                    try
                    {
                        ds_ns.Clear();
                    }
                    catch { }
                }
            }
            _namespaces.Clear();

            // A snapshot only drops its metadata entries; it does not dispose them.
            if ( !_is_snapshot )
            {
                try
                {
                    _metadata.DisposeContents();
                }
                catch { }
            }
            _metadata.Clear();
        }

        /// <summary>
        /// Runs on the finalizer thread and disposes whatever variables and data are still in the
        /// dictionaries, including a snapshot's copies.
        /// </summary>
        ~Dataset()
        {
            this.Clear();
        }

        #endregion



        /// <summary>
        /// Dataset Constructor
        /// </summary>
        /// <param name="name">The name of the Dataset. Must be non-empty.</param>
        /// <param name="path">The path to write/read the Dataset to/from (can be empty)</param>
        /// <param name="owning_process">The process id of the base that owns the Dataset.  Use -1 for the DataManager app. </param>
        public Dataset(String name, String path, int owning_process)
        {
            // The new dataset is owned by owning_process, which alone gets write access through
            // HasWriteAccess.
            Name = name;
            Path = path;

            _combined_path = GetFullDatasetPath(path, name);

            if (name.Length == 0)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.emptyOrNullString, "Dataset must have a name.");

            _owning_process = owning_process;
            // Records the process running this code, apart from the owner passed in, which may be
            // -1.
            _dm_owning_process = Process.GetCurrentProcess().Id;
            DataDict = new DataDictionary(new BVHandle.BVStringEqualityComparer());
            VarDict = new VariableDictionary(BVHandle.GetEqualityComparer());

            // Every new dataset starts with a StartTime of its creation. Loading a file replaces
            // it, and a snapshot takes the parent's start time instead.
            _metadata.Add(StartTime.CreateInstance(System.DateTime.Now));
        }


        /// <summary>
        /// Returns a dataset handle that can be shared with client applications
        /// </summary>
        /// <returns></returns>
        public virtual DatasetHandle GetHandle()
        {
            return new DatasetHandle(_combined_path, _owning_process, DataManager.GetDMServiceName);
        }

        /// <summary>
        /// Tells if the process has write access to variables and data in the dataset.
        /// </summary>
        /// <param name="proc"></param>
        /// <returns></returns>
        public bool HasWriteAccess(int proc)
        {
            // Only the exact owner id passes this check.
            return proc == _owning_process;
        }

        //
        // Data data items
        //
        /// <summary>
        /// Adds a DataItem to the DataSeries.
        /// </summary>
        /// <remarks>Throws an exception if an item with this name already exists in the
        /// dataset</remarks>
        /// <param name="d">The DataItem to add</param>
        public void AddDataToDataset(Data d)
        {
            // If this fails, we already have that key defined 
            DataHandle dh = d.GetHandle();
            // Items are keyed by the handle's Name. DeleteData and GetDataFromName look items up
            // by Data.Name, so the two must be equal.
            bool result = DataDict.TryAdd(dh.Name, d);
            if (!result)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.alreadyExists, "Attempted to create a data value with the same name as one that already exists.");
        }

        /// <summary>
        /// Removes a DataObject from the Dataset
        /// </summary>
        /// <remarks>Throws an exception when the data object being deleted is still used by one or
        /// more variables</remarks>
        /// <param name="d">The data object to remove</param>
        public void DeleteData(Data d)
        {
            // Data referenced by any variable cannot be removed. The item is looked up by its
            // Name, which must equal the handle name it was added under.
            if (AnythingDependsOn(d))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.operationFailed,
                                         "Can't delete data item '" + d.Name + "' because a variable depends on it.");
            }
            else if (!DataDict.TryRemove(d.Name, out d))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.dataItemNotFound, "Attempt to remove data that wasn't there.");
            }
            //data is not disposed here just removed from the dictionary
        }


        /// <summary>
        /// Tells if the Dataset contains  the giving DataSet object.
        /// </summary>
        /// <param name="d">The Dataset to find</param>
        /// <returns>True if the Dataset is in the DataItemObject, false otherwise</returns>
        public bool Contains(Data d)
        {
            // When nothing matches, FirstOrDefault yields a default pair whose Value is null,
            // which gives false. Items are compared with ==.
            return (from item in DataDict where item.Value == d select item).FirstOrDefault().Value != null;
        }

        /// <summary>
        /// Returns an array containing the names of each DataItem in the underlying
        /// ICollection
        /// </summary>
        /// <returns>A string array containing the names of the data items</returns>
        public List<string> GetDataList()
        {
            List<string> list = new List<string>();

            foreach (KeyValuePair<string, Data> kvp in DataDict.ToArray())
            {
                list.Add(kvp.Value.Name);
            }

            return list;
        }

        /// <summary>
        /// Returns the handles of all the data items in the dataset.
        /// </summary>
        /// <returns>An array of data handles for the data items</returns>
        public DataHandle[] GetAllDataHandles()
        {
            List<DataHandle> hlist = new List<DataHandle>();

            foreach (KeyValuePair<string, Data> kvp in DataDict.ToArray())
            {
                hlist.Add(kvp.Value.GetHandle());
            }

            return hlist.ToArray();
        }

        /// <summary>
        /// Provides access to a DataItem based on a handle
        /// </summary>
        /// <param name="dh">A data handle matching the name and dataset of the DataItem</param>
        /// <returns>A pointer to the named DataItem</returns>
        public Data GetDataFromHandle(DataHandle dh)
        {
            Data d;
            bool result = DataDict.TryGetValue(dh.Name, out d);
            if (!result)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.dataItemNotFound, "Attempt to access a data object that wasn't in the dataset.");
            return d;
        }

        /// <summary>
        /// Appends a DataStruct containing one (and only one) DataItem to the DataSeries
        /// </summary>
        /// <param name="dh">The handle for the DataItem</param>
        /// <param name="d">The DataStruct containing the DataItem</param>
        public void AppendData(DataHandle dh, BVDataBundle d)
        {
            Data d1;
            bool result = DataDict.TryGetValue(dh.Name, out d1);
            if (!result)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.dataItemNotFound, "Tried to append data to a data value that doesn't exist.");
            d1.AppendData(d);
        }

        /// <summary>
        /// Replaces a DataItem in the DataSet
        /// Used for saving and recalling datasets
        /// </summary>
        /// <param name="dh">The handle for which to replac</param>
        /// <param name="d">The DataItem to replace with</param>
        public void ReplaceData(DataHandle dh, Data d)
        {
            Data oldvalue;
            bool result = DataDict.TryGetValue(dh.Name, out oldvalue);
            if (!result)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.dataItemNotFound,
                                         "Tried to replace the data in a data value that doesn't exist.");
            DataDict.TryUpdate(dh.Name, oldvalue, d);
        }

        /// <summary>
        /// Tells if any variable in the dataset depends on the given data
        /// </summary>
        /// <param name="d">The data to check whether any variable depends on</param>
        /// <returns>True if at least one variable depends on the given data, false otherwise</returns>
        public bool AnythingDependsOn(Data d)
        {
            foreach (KeyValuePair<VarHandle, Variable> v in VarDict)
            {
                if (v.Value.DependsOn(d))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to free as much memory as possible after an import has finished.
        /// </summary>
        /// <param name="try_harder">Set to true if the import has just ended
        /// or there is an out of memory situation</param>
        public void TryToFreeMemory(bool try_harder)
        {
            // Tell variables to free their data
            foreach (KeyValuePair<VarHandle, Variable> v in VarDict)
            {
                // Checked before each item, so a dataset being deleted stops freeing memory
                // part-way through.
                if (IsBeingDeleted)  // abort if we are killing dataset
                    return;
                v.Value.TryToFreeMemory(try_harder);
            }

            // Tell data to free it's contents
            foreach (KeyValuePair<string, Data> d in DataDict)
            {
                if (IsBeingDeleted)  // abort if we are killing dataset
                    return;
                d.Value.TryToFreeMemory(try_harder);
            }

            // Free memory for each namespace
            foreach ( var ns in _namespaces )
            {
                // Adds 50 ms per namespace; with 20 namespaces the method sleeps at least 1 s.
                Thread.Sleep(50);
                ns.TryToFreeMemory(try_harder);
            }
        }

        /// <summary>
        /// Attempts to free as aggressively as possible, including discarding
        /// variable values and obscuring data for plotting and formatted output.
        /// </summary>
        public void FreeMaximumMemory()
        {
            // Tell data to free everything
            foreach (KeyValuePair<string, Data> d in DataDict)
            {
                if (IsBeingDeleted)  // abort if we are killing dataset
                {
                    return;
                }
                // Adds 50 ms per data item, so 200 items take at least 10 s. The namespace loop
                // below has no such pause and no IsBeingDeleted check.
                Thread.Sleep(50);
                d.Value.FreeMaximumMemory();
            }

            // Free memory for each namespace
            foreach (var ns in _namespaces)
            {
                ns.FreeMaximumMemory();
            }
        }

        /// <summary>
        /// This deletes all items in this dataset owned by the given 
        /// application, ignoring dependency rules.
        /// </summary>
        /// <param name="process_id">The process id of the owner of the variables and data to delete</param>
        public void DeleteAllDataOwnedBy(int process_id)
        {
            // Variables go first. After each deletion the scan restarts, so a variable refused
            // earlier because another owned variable depended on it is retried once that dependent
            // is gone. The loop ends after a pass that deletes nothing; variables still depended
            // on by others stay.
            bool keepgoing = false;
            bool didsomething;

            do
            {
                didsomething = false;
                foreach (KeyValuePair<VarHandle, Variable> kvp in VarDict)
                {
                    try
                    {
                        if (kvp.Key.IsOwnedBy(process_id))
                        {
                            DeleteVariable(kvp.Key);
                            didsomething = true;
                            break;
                        }
                    }
                    catch (DataManagerException)
                    { }
                }
            } while (didsomething == true);

            var undeletable = new List<Data>();
            while (!keepgoing)
            {
                try
                {
                    // First throws InvalidOperationException once no untried writable data item is
                    // left, which ends this loop.
                    KeyValuePair<string, Data> kvp = DataDict.First(target => target.Value.HasWriteAccess(process_id) && !undeletable.Contains(target.Value));
                    undeletable.Add(kvp.Value);
                    // A transfer still running into the item is aborted before the item is
                    // removed.
                    if ( kvp.Value.dataTransferInProgress )
                    {
                        kvp.Value.AbortLongDataTransfer();
                    }

                    DeleteData(kvp.Value);
                }
                catch (InvalidOperationException)
                {
                    keepgoing = true;
                }
                catch (DataManagerException)
                { }
            }

            // Take out the selected namespace if it was owned by the given application
            foreach ( var ns in _namespaces )
            {
                try
                {
                    if (ns.HasWriteAccess( process_id))
                    {
                        DeleteNamespace(ns);
                        // Only the first owned namespace is removed. The break is needed because
                        // DeleteNamespace changes the list this foreach enumerates, and continuing
                        // would make the next step throw.
                        break;
                    }
                }
                catch( DataManagerException)
                {}
            }
        }


        /// <summary>
        /// Add a variable to the datalog
        /// </summary>
        /// <param name="v"></param>
        public void AddVariableToDataset(Variable v)
        {
            // If this fails, we already have that key defined 
            VarHandle vh = v.GetHandle();
            bool result = VarDict.TryAdd(vh, v);
            if (!result)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.alreadyExists, "Attempted to create a variable with the same name as one that already exists.");
        }

        /// <summary>
        /// Attempt to remove a variable with a given name
        /// </summary>
        /// <param name="vh">The VarHandle to remove</param>
        public void DeleteVariable(VarHandle vh)
        {
            // GetVarFromHandle throws variableNotFound for an unknown handle, before the
            // dependency check runs.
            Variable v = GetVarFromHandle(vh);

            if (OtherVariablesDependOn(v))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.operationFailed,
                                         "Cannot delete variable '" + v.Name + "' because other variables depend on it.");
            }
            else
            {
                if ( !VarDict.TryRemove(vh, out v) )
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.variableNotFound, "Attempt to remove a variable that wasn't in the dataset.");
                }
                // Note: we are not calling the destructor.  In a snapshot this variable might still be used.
            }
        }

        /// <summary>
        /// Tells if the Dataset contains  the giving DataSet object.
        /// </summary>
        /// <param name="v">The Dataset to find</param>
        /// <returns>True if the Dataset is in the DataItemObject, false otherwise</returns>
        public bool Contains(Variable v)
        {
            return (from item in VarDict where item.Value == v select item).FirstOrDefault().Value != null;
        }

        /// <summary>
        /// Returns the names of all pure (non-expression) Variables, in this Dataset.
        /// </summary>
        /// <param name="filter_by_visibility_flag">If set to true, only variables that have the isVisibleInDatasetContents
        /// flag set to true will be returned</param>
        /// <returns>A list of the names of all variables in this Dataset</returns>
        public List<string> GetVariableList(bool filter_by_visibility_flag = false )
        {
            List<string> list = new List<string>();
            Variable[] alist = VarDict.Values.ToArray();
            foreach (Variable v in alist)
            {
                if ( !(v is Expression) )
                {
                    if (v.IsVisibleInDatasetContents == true || filter_by_visibility_flag == false)
                    {
                        list.Add(v.Name);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the handles of all pure(non-expression) Variables, in this Dataset.
        /// </summary>
        /// <param name="filter_by_visibility_flag">If set to true, only variables that have the isVisibleInDatasetContents
        /// flag set to true will be returned</param>
        /// <returns>A list of the handles of all variables in this Dataset</returns>
        public VarHandle[] GetAllVariableHandles(bool filter_by_visibility_flag = false)
        {
            List<VarHandle> list = new List<VarHandle>();
            Variable[] alist = VarDict.Values.ToArray();
            foreach (Variable v in alist)
            {
                if (!(v is Expression))
                {
                    if (v.IsVisibleInDatasetContents == true || filter_by_visibility_flag == false)
                    {
                        list.Add(v.GetHandle());
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns a snapshot of information about all pure(non-expression) variables in this Dataset.
        /// </summary>
        /// <param name="filter_by_visibility_flag">If set to true, only variables that have the isVisibleInDatasetContents
        /// flag set to true will be returned</param>
        /// <returns>An array of VariableInfo that contains the information requested</returns>
        public VariableInfo[] GetAllVariableInfo(bool filter_by_visibility_flag = false )
        {
            List<VariableInfo> list = new List<VariableInfo>();
            Variable[] alist = VarDict.Values.ToArray();
            foreach (Variable v in alist)
            {
                if ( !(v is Expression) )
                {
                    if (v.IsVisibleInDatasetContents == true || filter_by_visibility_flag == false)
                    {
                        list.Add(v.GetVariableInfo());
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns a snapshot of information about all expressions in this Dataset.
        /// </summary>
        /// <returns>An array of ExpressionInfo that contains the information requested</returns>
        public ExpressionInfo[] GetAllExpressionInfo()
        {
            List<ExpressionInfo> list = new List<ExpressionInfo>();
            Variable[] alist = VarDict.Values.ToArray();
            foreach (Variable v in alist)
            {
                if ( v is Expression )
                {
                    Expression e = (v as Expression);
                    list.Add(e.GetExpressionInfo());
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns the names of all Expressions, in this Dataset.
        /// </summary>
        /// <param name="filter_by_visibility_flag">If set to true, only variables that have the isVisibleInDatasetContents
        /// flag set to true will be returned</param>
        /// <returns>A list of the names of all variables in this Dataset</returns>
        public List<string> GetExpressionList(bool filter_by_visibility_flag = false)
        {
            List<string> list = new List<string>();
            Variable[] alist = VarDict.Values.ToArray();
            foreach (Variable v in alist)
            {
                if ( v is Expression)
                {
                    if (v.IsVisibleInDatasetContents == true || filter_by_visibility_flag == false)
                    {
                        list.Add(v.Name);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Provides access to the variables in the dataset based on the name.  Should only
        /// use for testing
        /// </summary>
        /// <param name="name">The name of the variable to retrieve</param>
        /// <returns>A pointer to the named variable</returns>
        public Variable GetVarFromName(string name)
        {
            // Linear scan that returns null rather than throwing when no variable has that name.
            // If several share a name, whichever the dictionary yields first is returned.
            return (from item in VarDict where item.Value.Name == name select item).FirstOrDefault().Value;
        }

        /// <summary>
        /// Provides access to the datas in the dataset based on the name.  Should only
        /// use for testing
        /// </summary>
        /// <param name="name">The name of the data item to retrieve</param>
        /// <returns>A pointer to the named data</returns>
        public Data GetDataFromName(string name)
        {
            return (from item in DataDict where item.Value.Name == name select item).FirstOrDefault().Value;
        }

        /// <summary>
        /// Provides access to the variables in the dataset based on the name
        /// </summary>
        /// <param name="vh">A variable handle matching the name and dataset of the variable</param>
        /// <returns>A pointer to the named variable</returns>
        public Variable GetVarFromHandle(VarHandle vh)
        {
            Variable v;
            bool result = VarDict.TryGetValue(vh, out v);
            if ( !result )
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.variableNotFound, "Attempt to access a variable '" + vh._key + "' that wasn't in the dataset.");
            return v;
        }

        /// <summary>
        /// This deletes all the variables in this dataset owned by the given 
        /// application, ignoring dependency rules.
        /// </summary>
        /// <param name="process_id">The process id of the owner of the variables to delete</param>
        public void DeleteAllVariablesOwnedBy(int process_id)
        {
            bool keepgoing = false;

            while (!keepgoing)
            {
                try
                {
                    // A DataManagerException from DeleteVariable, such as when another variable
                    // depends on this one, is not caught here and leaves the method.
                    KeyValuePair<VarHandle, Variable> kvp = VarDict.First(target => target.Key.IsOwnedBy(process_id));
                    DeleteVariable(kvp.Key);
                }
                catch (InvalidOperationException)
                {
                    keepgoing = true;
                }
            }

            // Namespaces are handled after this dataset's own variables, each deleting its own
            // owned variables.
            foreach (var ns in _namespaces)
            {
                ns.DeleteAllVariablesOwnedBy(process_id);
            }
        }

        /// <summary>
        /// Checks to see if any variables in the dataset depend on the given variable
        /// </summary>
        /// <param name="v">The variable to check for dependencies on</param>
        /// <returns>True if some variable in the dataset depends on the given variable</returns>
        public bool OtherVariablesDependOn(Variable v)
        {
            foreach (KeyValuePair<VarHandle, Variable> kvp in VarDict)
            {
                if (kvp.Value.DependsOn(v))
                {
                    return true;
                }
            }

            return false;
        }

        #region Copy-on-Write Thread Synchronization
        /// <summary>
        /// Lets each variable that depends on a data item about to change finish its current copy,
        /// then pauses it. The scan includes variables in namespaces. Handles from other datasets
        /// are skipped by the first comparison, which also keeps GetDataFromHandle from throwing
        /// dataItemNotFound for them. Undo the pause with RemoveWaitFromUpdatedVariables, passing
        /// the same event.
        /// </summary>
        internal void WaitForVariablesToFinishCopiesAndPauseThem(DataHandle[] data_to_be_updated, ManualResetEvent wait_for_this)
        {
            DatasetHandle outer_ds = GetHandle();


            foreach (Variable v in GetVarList(true) )
            {
                foreach (DataHandle d in data_to_be_updated)
                {
                    if (d.Dataset == outer_ds && v.DependsOn(GetDataFromHandle(d)))
                    {
                        v.WaitForCopyToFinishAndThenPauseForUpdateEvent(wait_for_this);
                        break;  //the variable shouldn't depend on another data item in the array
                    }
                }
            }
        }

        /// <summary>
        /// Clears the wait from every variable, paused or not, and then from every namespace.
        /// </summary>
        internal void RemoveWaitFromUpdatedVariables(ManualResetEvent wait_for_this)
        {
            foreach (KeyValuePair<VarHandle, Variable> kvp in VarDict)
            {
                kvp.Value.RemoveUpdateWait(wait_for_this);
            }

            foreach ( var ds_ns in _namespaces)
            {
                ds_ns.RemoveWaitFromUpdatedVariables(wait_for_this);
            }
        }
        #endregion

        #region Dataset Contents Functions

        /// <summary>
        /// Scans a saved file without loading it. It checks the versions of the data and variable
        /// groups, reads the visible variable and expression names with their display names, then
        /// the dataset metadata. A missing output order or metadata group leaves those parts empty
        /// instead of failing. Progress goes to the static _dataset_contents_progress_percent,
        /// which every dataset shares, so callers serialize through GetDatasetContentsFromDisk.
        /// </summary>
        private static DatasetContents get_contents_of_saved_file(string path, string name, int max_items_to_return)
        {
            _dataset_contents_progress_percent = 0;
            H5FileId fileHandle = null;
            H5GroupId g = null;

            string variable_group_id_name = _HDF5_variable_group_id_name;

            DatasetContents output = new DatasetContents();

            var full_path_and_name = "";

            lock (_HDF5_lock_object)
            {
                //Used for temporary files in cases where the output HDF5 file path contains
                //characters outside of the ASCII set. In this case we move the HDF5 file to
                //a path with no special characters, do all our work there, and then move it
                //back during the finally clause.
                string real_name_and_path = null;
                string original_dir = null;

                try
                {

                    full_path_and_name = GetFullDatasetPath(path, name);
                    if (!full_path_and_name.ToLower().EndsWith(".hdf5"))
                    {
                        full_path_and_name += ".hdf5";
                    }

                    //Check to see if file name is outside acceptable ASCII range, as determined by
                    //cursory examination of the HDF5 API. If so, we move it to a temp location.
                    //Note that this operation is not 100% reliable because itt does not guarantee that
                    //there's not another file at the temp path, but this should be extremely unlikely.

                    if (string_contains_extended_character(full_path_and_name))
                    {
                        real_name_and_path = full_path_and_name;
                        // The temporary name is relative, so it resolves inside the file's own
                        // directory once the current directory is switched below. Example: the
                        // first redirect in a process uses __BV_Temp_data_file_0.hdf5, the next
                        // one _1. The counter is only touched under _HDF5_lock_object.
                        full_path_and_name = _temp_file_name + _temp_file_suffix.ToString() + ".hdf5";
                        _temp_file_suffix++;

                        original_dir = Directory.GetCurrentDirectory();
                        // SetCurrentDirectory is process-wide. Until the finally block restores
                        // it, every relative path in the process resolves against this directory,
                        // including those passed to GetFullDatasetPath.
                        Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(real_name_and_path));
                        File.Move(System.IO.Path.GetFileName(real_name_and_path), full_path_and_name);
                    }

                    // On a redirected path this checks the temporary name, which now holds the
                    // file.
                    if (!H5F.is_hdf5(full_path_and_name))
                    {
                        _dataset_contents_progress_percent = 100;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, "Cannot open " + full_path_and_name);
                    }

                    try
                    {
                        fileHandle = H5F.open(full_path_and_name, H5F.OpenMode.ACC_RDONLY);
                    }
                    catch
                    {
                        _dataset_contents_progress_percent = 100;
                        throw;
                    }

                    try
                    {
                        g = H5G.open(fileHandle, _HDF5_data_group_id_name);
                    }
                    catch
                    {
                        // If the file isn't a HDF5 structure, g will be invalid and attempting
                        // to close it will throw an exception, so only call close if g is valid.
                        H5F.close(fileHandle); fileHandle = null;
                        if (g != null)
                        {
                            H5G.close(g); g = null;
                        }
                        _dataset_contents_progress_percent = 100;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, full_path_and_name + " is not a valid datalog file");
                    }
                    //Validate the save file version and abort if bad or newer than supported
                    int fileversion = HDF5InterfaceHelper.GetVersionFromHDF(g);
                    // Version 0 means the version attribute is absent. Readers accept 1 and 2, and
                    // 2 is what save_to_hdf5_location writes.
                    if (fileversion == 0)
                    {
                        H5G.close(g);  g = null;
                        _dataset_contents_progress_percent = 100;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, "HDF5 file did not contain a BenchVue dataset (data group version number is missing)");
                    }
                    if (fileversion > 2)
                    {
                        H5G.close(g);  g = null;

                        _dataset_contents_progress_percent = 100;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.unsupportedFileVersion,
                                                 "File was saved with a newer version the BenchVue and cannot be read with this older version.");
                    }
                    H5G.close(g);  g = null;

                    try
                    {
                        g = H5G.open(fileHandle, variable_group_id_name);
                    }
                    catch
                    {
                        // If the file isn't a HDF5 structure, g will be invalid and attempting
                        // to close it will throw an exception, so only call close if g is valid.
                        H5F.close(fileHandle); fileHandle = null;
                        if (g != null)
                        {
                            H5G.close(g);
                        }
                        _dataset_contents_progress_percent = 100;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, "HDF5 file did not contain a BenchVue dataset (variable group is missing).");
                    }

                    //Validate the save file version and abort if bad or newer than supported
                    int varfileversion = HDF5InterfaceHelper.GetVersionFromHDF(g);
                    if (varfileversion == 0)
                    {
                        H5G.close(g); g = null;
                        _dataset_contents_progress_percent = 100;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, "HDF5 file did not contain a BenchVue dataset (variable group version number is missing)");
                    }
                    if (varfileversion > 2)
                    {
                        H5G.close(g); g = null;
                        _dataset_contents_progress_percent = 100;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.unsupportedFileVersion,
                                                 "File was saved with a newer version the BenchVue and cannot be read with this older version.");
                    }

                    // Read in the names of existing data in the order they were output in
                    H5DataSetId outputOrder = null;
                    H5DataSpaceId outputOrderSpace = null;
                    H5DataTypeId vlenString = null;
                    try
                    {
                        //Read in the name of the variables in the order they were saved in
                        outputOrder = H5D.open(g, _HDF5_output_order_dataset_name);
                        outputOrderSpace = H5D.getSpace(outputOrder);
                        int extentpoints = H5S.getSimpleExtentNPoints(outputOrderSpace);

                        //in the following we use a type of IntPtr instead of char[] because
                        //a) any String type won't work with the H5Array argument for the H5D.read operation
                        //b) any array of string types won't work either, and
                        //c) IntPtr (and nint) is the only type that successfully marshals from the C++ side after
                        //the data is read.  We then need to use this marshalling routine to get the underlying
                        //strings.  You can use a char[] if the C++ string is really small. But char * as char[]
                        //doesn't have a valid size to copy all the data it contains.  We need to pad our own
                        //dim char arrays with nulls and then the marshalling doesn't work.

                        
                        vlenString = H5T.create(H5T.CreateClass.STRING, -1);
                        var tmp = Array.CreateInstance(typeof(System.IntPtr), extentpoints);
                        H5Array<IntPtr> outputNames = new H5Array<IntPtr>((IntPtr[])tmp);
                        H5D.read(outputOrder, vlenString, outputNames);


                        List<string> names = new List<string>();
                        List<string> displayNames = new List<string>();
                        // The cap limits how many stored names are examined, not how many are
                        // returned. Hidden entries within the cap are skipped, so fewer than
                        // max_items_to_return names can come back.
                        if (extentpoints > max_items_to_return)
                        {
                            extentpoints = max_items_to_return;
                        }

                        var no_of_points = extentpoints;
                        for (long i = 0; i < no_of_points; i++)
                        {
                            var ss = Marshal.PtrToStringAnsi((IntPtr)tmp.GetValue(i));
                            if (ss != null)
                            {
                                string display_name = ss;

                                H5GroupId gid = null;
                                try
                                {
                                    gid = H5G.open(g, ss);

                                    H5DataSetId did = null;
                                    try
                                    {
                                        // A display name is optional; without one the stored name
                                        // is shown.
                                        string namekey = BVBundleItem.ArgMapKeyForClass(typeof(DisplayName));
                                        if (H5L.Exists(gid, namekey))
                                        {
                                            did = H5D.open(gid, namekey);
                                            display_name = (new DisplayName(did)).Value;
                                        }
                                    }
                                    finally
                                    {
                                        if (did != null)
                                            H5D.close(did);
                                    }

                                    System.Type current_item_type = HDF5InterfaceHelper.GetDatasetType(gid);
                                    // Only entries with their visibility flag set are listed. This
                                    // matches what GetDatasetContents returns for a loaded
                                    // dataset.
                                    if (current_item_type == typeof(Expression))
                                    {
                                        if (Expression.GetVisibilityFlagFromHDF5(gid))
                                        {
                                            names.Add(ss);
                                            displayNames.Add(display_name);
                                        }
                                    }
                                    else // It's a variable
                                    {
                                        if (Variable.GetVisibilityFlagFromHDF5(gid))
                                        {
                                            names.Add(ss);
                                            displayNames.Add(display_name);
                                        }
                                    }
                                }
                                finally
                                {
                                    {
                                        if (gid != null)
                                        {
                                            H5G.close(gid); gid = null;
                                        }
                                        H5.GarbageCollect();
                                    }
                                }
                                // Divides by the capped count plus one, so the loop stays below
                                // 100 and the finally sets 100 once the file is closed. Example:
                                // with 4 names, progress runs 20, 40, 60, 80.
                                int percent = (int)((i + 1) * 100 / (extentpoints + 1));
                                if (percent >= 100)
                                    percent = 99;
                                _dataset_contents_progress_percent = percent;
                            }
                        }
                        //This is a bruteforce job converting to arrays to add the names and display names to the lists
                        string[] newNames = names.ToArray();
                        string[] newDisplayNames = displayNames.ToArray();
                        for (int i = 0; i < newNames.Length; i++)
                        {
                            output.VariableNames.Add(newNames[i]);
                            output.DisplayNames.Add(newDisplayNames[i]);
                        }
                    }
                    catch (H5DopenException)
                    {
                        // We already checked the version above
                    }
                    finally
                    {
                        if (g != null)
                        {
                            H5G.close(g); g = null;
                        }
                        if (vlenString != null)
                            H5T.close(vlenString);
                        if (outputOrderSpace != null)
                            H5S.close(outputOrderSpace);
                        if (outputOrder != null)
                            H5D.close(outputOrder);
                    }

                    // Read in metadata Items
                    try
                    {
                        g = H5G.open(fileHandle, _HDF5_dataset_attributes_group_name);
                        BVDataBundle oMetaData = Metadata.ReadAllMetadataItemsFromHDF5(g);
                        // Metadata keys are passed as stored, without the prefix stripping
                        // GetDatasetMetaData applies to a loaded dataset.
                        LoadDatasetInfoFromMetadata(output, oMetaData, path, name);
                    }
                    catch (H5AopenByNameException)
                    {
                    }
                    catch (H5GopenException)
                    {
                        // Ignore
                    }
                    finally
                    {
                        if (g != null)
                        {
                            H5G.close(g); g = null;
                        }
                    }
                }
                finally
                {
                    // Set first, so that a failure anywhere above still ends at 100 for pollers.
                    _dataset_contents_progress_percent = 100;
                    if (g != null)
                    { H5G.close(g); }

                    if (fileHandle != null)
                    { H5F.close(fileHandle); }

                    H5.GarbageCollect();

                    if (real_name_and_path != null)
                    {
                        // Both names here are relative to the switched directory. This move must
                        // therefore run before the current directory is restored below.
                        File.Move(full_path_and_name, System.IO.Path.GetFileName(real_name_and_path));
                    }

                    if (original_dir != null)
                    {
                        Directory.SetCurrentDirectory(original_dir);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Returns the preview image and data from the variable
        /// </summary>
        /// <param name="path">The path to the DataLog.</param>
        /// <param name="name">The name of the DataLog.</param>
        /// <param name="varname">The name of the variable.</param>
        /// <param name="image">The image preview for the variable or null if no image preview exists.</param>
        /// <param name="data">The data preview for the variable or null if no data preview exists.</param>
        /// <param name="previewInfo">The trace preview information for the variable or null if none exists.</param>
        internal static void ReadVariablePreviewData(string path, string name, string varname, out ImagePreview image, out DataPreview data, out TracePreviewInfo previewInfo)
        {
            // Reads one variable's metadata from a saved file, and its raw data when no stored
            // preview exists. All three outputs stay null when the variable group or its metadata
            // cannot be read. Only the variable group's version is checked here.
            H5FileId fileHandle = null;

            string real_name_and_path = null;
            string original_dir = null;
            string full_path_and_name = null;

            DatasetContents output = new DatasetContents();
            data = null;
            image = null;
            previewInfo = null;

            lock (_HDF5_lock_object)
            {
                try
                {
                    full_path_and_name = GetFullDatasetPath(path, name);
                    if (!full_path_and_name.ToLower().EndsWith(".hdf5"))
                    {
                        full_path_and_name += ".hdf5";
                    }

                    //Check to see if file name is outside acceptable ASCII range, as determined by
                    //cursory examination of the HDF5 API. If so, we move it to a temp location.
                    //Note that this operation is not 100% reliable because itt does not guarantee that
                    //there's not another file at the temp path, but this should be extremely unlikely.

                    if (string_contains_extended_character(full_path_and_name))
                    {
                        real_name_and_path = full_path_and_name;
                        full_path_and_name = _temp_file_name + _temp_file_suffix.ToString() + ".hdf5";
                        _temp_file_suffix++;

                        original_dir = Directory.GetCurrentDirectory();
                        Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(real_name_and_path));
                        File.Move(System.IO.Path.GetFileName(real_name_and_path), full_path_and_name);
                    }

                    if (!H5F.is_hdf5(full_path_and_name))
                    {
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, "Cannot open " + full_path_and_name);
                    }

                    fileHandle = H5F.open(full_path_and_name, H5F.OpenMode.ACC_RDONLY);

                    H5GroupId g = null;

                    //Open variable group
                    try
                    {
                        g = H5G.open(fileHandle, _HDF5_variable_group_id_name);
                    }
                    catch
                    {
                        H5F.close(fileHandle); fileHandle = null;
                        if (g != null)
                        {
                            H5G.close(g);
                        }
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, "HDF5 file did not contain a BenchVue dataset (variable group is missing).");
                    }

                    //Validate the save file version and abort if bad or newer than supported
                    int varfileversion = HDF5InterfaceHelper.GetVersionFromHDF(g);
                    if (varfileversion == 0)
                    {
                        H5G.close(g);
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, "HDF5 file did not contain a BenchVue dataset (variable group version number is missing)");
                    }
                    if (varfileversion > 2)
                    {
                        H5G.close(g);
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.unsupportedFileVersion,
                                                 "File was saved with a newer version the BenchVue and cannot be read with this older version.");
                    }

                    BVDataBundle metadata = null;

                    //read tracepreviewinfo, preview image data  and preview data into respective class objects + num pts, hardware channel,
                    //trace type, units and measurement type is
                    try
                    {
                        metadata = read_variable_metadata(g, varname);

                        if (metadata != null)
                        {
                            if (metadata.ContainsMetadata<TracePreviewInfo>())
                                previewInfo = metadata.Get<TracePreviewInfo>();

                            if (metadata.ContainsMetadata<ImagePreview>())
                                image = metadata.Get<ImagePreview>();

                            if (metadata.ContainsMetadata<DataPreview>())
                                data = metadata.Get<DataPreview>();

                            if (data != null)
                            {
                                // Fields still holding their unset values are filled from the
                                // variable's own metadata items: 0 points, channel -1,
                                // NotSpecified trace type, no unit and notSpecified measurement.
                                // Values already present in the preview are kept.
                                if (data.NoOfDataPoints == 0 && metadata.ContainsMetadata<NumPoints>())
                                    data.NoOfDataPoints = metadata.Get<NumPoints>().Value;

                                if (data.HWChannels == -1 && metadata.ContainsMetadata<HWChannel>())
                                    data.HWChannels = metadata.Get<HWChannel>().Value;

                                if (data.VariableTraceType == TraceType.TraceTypeEnum.NotSpecified && metadata.ContainsMetadata<TraceType>())
                                    data.VariableTraceType = metadata.Get<TraceType>().Value;

                                if (data.MeasDataUnit == UnitEnum.NotSpecified && metadata.ContainsMetadata<Units>())
                                {
                                    //We set index 0 to get the unit enum
                                    double dt1 = 0;
                                    UnitEnum enum1;
                                    // Only the unit at index 0 is used; the second value returned
                                    // with it is discarded.
                                    metadata.Get<Units>().GetUnit(0, out enum1, out dt1);
                                    data.MeasDataUnit = enum1;
                                }
                                if (data.MeasType == MeasurementType.MeasurementTypeEnum.NotSpecified && metadata.ContainsMetadata<MeasurementType>())
                                {
                                    data.MeasType = metadata.Get<MeasurementType>().GetMeasurementTypeEnum();
                                }
                            }
                        }
                    }
                    catch (H5DopenException)
                    {
                    }
                    //if both images and data is null and data points less than 100 KB , read the data and save into data preview class
                    try
                    {
                        // Fallback when neither an image nor a data preview is stored. A preview
                        // is built from the raw x and y data, but only for at most 100 * 1024 =
                        // 102,400 points, and only when NumPoints is present.
                        if (image == null && data == null && metadata != null && metadata.ContainsMetadata<NumPoints>() && metadata.Get<NumPoints>().Value <= 100 * 1024)
                        {
                            H5GroupId groupId = null;
                            try
                            {
                                groupId = H5G.open(g, varname);
                                string x = null;
                                string y = null;

                                // Both data names must be found; a variable lacking either gets no
                                // fallback preview.
                                Variable.GetDataNamesFromHDF5(groupId, varname, out x, out y);
                                H5G.close(groupId);
                                groupId = null;
                                if (x != null && y != null)
                                {
                                    H5GroupId dg = null;
                                    H5GroupId ds = null;
                                    try
                                    {
                                        // Any failure while reading the raw data is swallowed and
                                        // leaves data null. The finally closes whichever groups
                                        // were opened.
                                        dg = H5G.open(fileHandle, _HDF5_data_group_id_name);

                                        ds = H5G.open(dg, x);
                                        var xdata = Data.GetDataFromHDF5Group(ds, x);

                                        H5G.close(ds);
                                        ds = null;

                                        ds = H5G.open(dg, y);
                                        var ydata = Data.GetDataFromHDF5Group(ds, y);

                                        H5G.close(ds);
                                        ds = null;

                                        if (xdata != null && ydata != null)
                                        {
                                            BVDataBundle xdb = new BVDataBundle();
                                            BVDataBundle ydb = new BVDataBundle();
                                            BVDataBundle zdb = new BVDataBundle();
                                            xdb.Add(xdata);
                                            ydb.Add(ydata);
                                            BVMultidimensionalDataReadOnly trace = new BVMultidimensionalDataReadOnly(xdb, ydb, zdb, x, y);
                                            data = DataPreview.CreateInstance(trace, metadata);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        if (dg != null)
                                        {
                                            H5G.close(dg);
                                        }
                                        if (ds != null)
                                        {
                                            H5G.close(ds);
                                        }
                                    }
                                }
                                // Both returns pass through the enclosing finally blocks, which
                                // close the variable group, the file and any temporary rename.
                                return;
                            }
                            finally
                            {
                                if (groupId != null)
                                {
                                    H5G.close(groupId);
                                }
                                groupId = null;
                            }
                        }
                        return;
                    }
                    finally
                    {
                        if (g != null)
                        {
                            H5G.close(g); g = null;
                        }
                    }
                }
                finally
                {
                    if (fileHandle != null)
                    { H5F.close(fileHandle); }

                    H5.GarbageCollect();

                    if (real_name_and_path != null)
                    {
                        // As in get_contents_of_saved_file, the file is moved back before the
                        // directory is restored, because both names are relative to it.
                        File.Move(full_path_and_name, System.IO.Path.GetFileName(real_name_and_path));
                    }

                    if (original_dir != null)
                    {
                        Directory.SetCurrentDirectory(original_dir);
                    }

                }
            }
        }

        /// <summary>
        /// Returns null when the variable's group cannot be opened or its metadata cannot be read;
        /// every failure is swallowed.
        /// </summary>
        static private BVDataBundle read_variable_metadata(H5GroupId group, string variable_name)
        {
            H5GroupId sub_group = null;
            BVDataBundle metadata = null;
            try
            {
                sub_group = H5G.open(group, variable_name);

                BVDataBundle oMetaData = Metadata.ReadAllMetadataItemsFromHDF5(sub_group);
                metadata = oMetaData;
            }
            catch
            {
            }
            finally
            {
                if (sub_group != null)
                {
                    H5G.close(sub_group); sub_group = null;
                }
            }
            return metadata;
        }

        /// <summary>
        /// Builds one item from its HDF5 group by reflection. The stored type needs an instance
        /// constructor, public or not, taking (H5GroupId, Dataset, string, int). Groups with no
        /// recognised type or no such constructor are skipped without error, and a built item that
        /// is neither Data nor Variable is dropped. New items are owned by this dataset's owner. A
        /// name already present makes the Add call throw alreadyExists, and the finally still
        /// closes the group.
        /// </summary>
        private void read_dataset_contents(H5GroupId group, string objectName)
        {
            H5GroupId dsg = null;
            try
            {
                dsg = H5G.open(group, objectName);
            }
            catch
            {
                // If the file isn't a HDF5 structure, g will be invalid and attempting
                // to close it will throw an exception, so only call close if g is valid.
                if (dsg != null)
                {
                    H5G.close(dsg);
                }
                // A child that cannot be opened is skipped rather than failing the whole load.
                return;
            }

            System.Type currentType = HDF5InterfaceHelper.GetDatasetType(dsg);
            if (currentType == null)
            {
                H5G.close(dsg);
                return;
            }

            try
            {
                ConstructorInfo constructor = currentType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new System.Type[] { typeof(H5GroupId), typeof(Dataset), typeof(string), typeof(int) }, null);

                if (constructor != null)
                {
                    DataManagerItem mynewdatasetitem = (DataManagerItem)constructor.Invoke(new object[] { dsg, this, objectName, _owning_process });
                    if (mynewdatasetitem is Data)
                    {
                        AddDataToDataset(mynewdatasetitem as Data);
                    }
                    else if (mynewdatasetitem is Variable)
                    {
                        AddVariableToDataset(mynewdatasetitem as Variable);
                    }
                }
            }
            finally
            {
                H5G.close(dsg);
            }
        }

        /// <summary>
        /// Loads one dataset body from a location: the file root, or one namespace's group. Data is
        /// read first, so the data items are already in this dataset when the variable
        /// constructors, which receive this dataset, run. Metadata comes last. Both groups must
        /// carry version 1 or 2. Raising the version that save_to_hdf5_location writes needs
        /// matching checks here, in get_contents_of_saved_file and in ReadVariablePreviewData.
        /// </summary>
        void read_from_HDF5_location(H5LocId location, DataManager theDataManager, int num_objects_to_read, ref int num_objects_read, bool reportProgress = true)
        {
            H5GroupId dataGroup = null;
            try
            {
                dataGroup = H5G.open(location, _HDF5_data_group_id_name);
            }
            catch
            {
                // If the file isn't a HDF5 structure, g will be invalid and attempting
                // to close it will throw an exception, so only call close if g is valid.
                if (dataGroup != null)
                {
                    H5G.close(dataGroup);
                }
                if (reportProgress)
                {
                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                    LastFileOperationErrorMessage = "HDF5 file did not contain a BenchVue dataset (data group is missing).";
                }
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, LastFileOperationErrorMessage);
            }

            //Validate the save file version and abort if bad or newer than supported
            int fileversion = HDF5InterfaceHelper.GetVersionFromHDF(dataGroup);
            if (fileversion == 0)
            {
                if (reportProgress)
                {
                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                    LastFileOperationErrorMessage = "HDF5 file did not contain a BenchVue dataset (data group version number is missing)";
                }
                H5G.close(dataGroup);
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, LastFileOperationErrorMessage);
            }
            if (fileversion > 2)
            {
                if (reportProgress)
                {
                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                    LastFileOperationErrorMessage = "File was saved with a newer version the BenchVue and cannot be read with this older version.";
                }
                H5G.close(dataGroup);
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.unsupportedFileVersion, LastFileOperationErrorMessage);
            }


            ulong numDataLinks = 0;
            try
            {
                numDataLinks = (ulong)H5G.getInfo(dataGroup).nLinks;
            }
            catch
            {
                // File may have been saved using D.3.0.0 or earier, where missing file progress messages were not updated
                // The call above will error out, so record the actual number of data objects in the group from the call below.
                numDataLinks = H5G.getNumObjects(dataGroup);
            }

            for (ulong i = 0; i < numDataLinks; i++)
            {
                H5.GarbageCollect();
                // Data items are taken by increasing link name, not in the order they were
                // written.
                string s2 = H5L.getNameByIndex(dataGroup, ".", H5IndexType.NAME, H5IterationOrder.INCREASING, i);
                read_dataset_contents(dataGroup, s2);

                theDataManager.RunMemoryManagementThread();

                if (reportProgress)
                {
                    // Example: with 10 steps in total, the third data item gives 100 * 3 / 10 =
                    // 30. num_objects_read is passed by ref, so the caller continues counting from
                    // here.
                    FileOperationProgressPercent = 100 * ++num_objects_read / num_objects_to_read;
                }
            }

            H5G.close(dataGroup);
            dataGroup = null;
            // Read in All Variables
            try
            {
                dataGroup = H5G.open(location, _HDF5_variable_group_id_name);
            }
            catch
            {
                // If the file isn't a HDF5 structure, g will be invalid and attempting
                // to close it will throw an exception, so only call close if g is valid.
                if (dataGroup != null)
                {
                    H5G.close(dataGroup);
                }
                // The data items already read are discarded when the variable group is missing, so
                // this failure leaves an empty dataset rather than a half-filled one.
                Clear();
                if (reportProgress)
                {
                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                    LastFileOperationErrorMessage = "HDF5 file did not contain a BenchVue dataset (variable group is missing).";
                }
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, LastFileOperationErrorMessage);
            }

            //Validate the save file version and abort if bad or newer than supported
            int varfileversion = HDF5InterfaceHelper.GetVersionFromHDF(dataGroup);
            if (varfileversion == 0)
            {
                if (reportProgress)
                {
                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                    LastFileOperationErrorMessage = "HDF5 file did not contain a BenchVue dataset (variable group version number is missing)";
                }
                H5G.close(dataGroup);
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, LastFileOperationErrorMessage);
            }
            if (varfileversion > 2)
            {
                if (reportProgress)
                {
                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                    LastFileOperationErrorMessage = "File was saved with a newer version the BenchVue and cannot be read with this older version.";
                }
                H5G.close(dataGroup);
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.unsupportedFileVersion, LastFileOperationErrorMessage);
            }

            H5.GarbageCollect();

            // Read in all variables in the output order if available
            H5DataSetId outputOrder = null;
            H5DataSpaceId outputOrderSpace = null;
            H5DataTypeId vlenString = null;
            // Variables are loaded only through the output-order list. If that dataset is absent,
            // the H5DopenException below is swallowed and no variables are read at all. Reading in
            // stored order puts every variable after the ones it depends on.
            try
            {
                //Read in the name of the variables in the order they were saved in
                outputOrder = H5D.open(dataGroup, _HDF5_output_order_dataset_name);
                outputOrderSpace = H5D.getSpace(outputOrder);
                int extentpoints = H5S.getSimpleExtentNPoints(outputOrderSpace);

                //in the following we use a type of IntPtr instead of char[] because
                //a) any String type won't work with the H5Array argument for the H5D.read operation
                //b) any array of string types won't work either, and
                //c) IntPtr (and nint) is the only type that successfully marshals from the C++ side after
                //the data is read.  We then need to use this marshalling routine to get the underlying
                //strings.  You can use a char[] if the C++ string is really small. But char * as char[]
                //doesn't have a valid size to copy all the data it contains.  We need to pad our own
                //dim char arrays with nulls and then the marshalling doesn't work.

                vlenString = H5T.create(H5T.CreateClass.STRING, -1);
                var tmp = Array.CreateInstance(typeof(System.IntPtr), extentpoints);
                H5Array<IntPtr> outputNames = new H5Array<IntPtr>((IntPtr[])tmp);
                H5D.read(outputOrder, vlenString, outputNames);


                string[] names = new string[extentpoints];

                for (long i = 0; i < extentpoints; i++)
                {
                    names[i] = Marshal.PtrToStringAnsi((IntPtr)tmp.GetValue(i));
                }

                for (long i = 0; i < names.Length; i++)
                {
                    read_dataset_contents(dataGroup, names[i]);
                    H5.GarbageCollect();
                }
            }
            catch (H5DopenException)
            {
                // Ignore, variables were saved out of order with proper output order which is already confirmed
                // to be a supported version.
            }
            finally
            {
                if (vlenString != null)
                    H5T.close(vlenString);
                if (outputOrderSpace != null)
                    H5S.close(outputOrderSpace);
                if (outputOrder != null)
                    H5D.close(outputOrder);
            }

            H5G.close(dataGroup);
            dataGroup = null;

            H5.GarbageCollect();
            // The whole variable group counts as one progress step, however many variables it
            // holds.
            if ( reportProgress )
                FileOperationProgressPercent = 100 * ++num_objects_read / num_objects_to_read;

            // Read in metadata
            try
            {
                dataGroup = H5G.open(location, _HDF5_dataset_attributes_group_name);
                BVDataBundle oMetaData = Metadata.ReadAllMetadataItemsFromHDF5(dataGroup);
                // AddMetadata replaces items with the same key, so values from the file win over
                // any already present.
                AddMetadata(oMetaData);
            }
            catch (H5AopenByNameException)
            {
                // Ignore
            }
            catch (H5GopenException)
            {
                // Ignore
            }
            finally
            {
                if (dataGroup != null)
                {
                    H5G.close(dataGroup);
                }
                H5.GarbageCollect();
            }
        }


        /// <summary>
        /// Populates the Dataset by reading from an HDF 5 file
        /// </summary>
        /// <param name="theDataManager">The data manager of this Dataset</param>
        public virtual void ReadFromHDF5(DataManager theDataManager)
        {
            H5FileId fileHandle = null;
            
            string real_name_and_path = null;
            string original_dir = null;
            string full_path_and_name  = null;
            
            lock (_HDF5_lock_object)
            {
                try
                {
                    FileOperationInProgress = true;
                    LastFileOperationErrorMessage = null;

                    full_path_and_name = _combined_path;

                    if (!full_path_and_name.ToLower().EndsWith(".hdf5"))
                    {
                        full_path_and_name += ".hdf5";
                    }

                    //Check to see if file name is outside acceptable ASCII range, as determined by
                    //cursory examination of the HDF5 API. If so, we move it to a temp location.
                    //Note that this operation is not 100% reliable because itt does not guarantee that
                    //there's not another file at the temp path, but this should be extremely unlikely.

                    if (string_contains_extended_character(full_path_and_name))
                    {
                        real_name_and_path = full_path_and_name;
                        full_path_and_name = _temp_file_name + _temp_file_suffix.ToString() + ".hdf5";
                        _temp_file_suffix++;

                        original_dir = Directory.GetCurrentDirectory();
                        Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(real_name_and_path));
                        File.Move(System.IO.Path.GetFileName(real_name_and_path), full_path_and_name);
                    }

                    if (!H5F.is_hdf5(full_path_and_name))
                    {
                        FileOperationInProgress = false;
                        LastFileOperationErrorMessage = "Tried to open a file but it isn't an HDF5 file.";
                        FileOperationProgressPercent = 100;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, LastFileOperationErrorMessage);
                    }

                    fileHandle = H5F.open(full_path_and_name, H5F.OpenMode.ACC_RDONLY);

                    H5GroupId g = null;

                    // Counts one step per link in the data, variable and namespace groups, and
                    // starts at 1 so the divisor stays above zero for an empty file. The loader,
                    // however, advances one step per data item, one for the whole variable group
                    // and one per namespace. Example: 3 data items, 4 variables and 2 namespaces
                    // give 10 steps. Progress shows 30 after the data, 40 after the variables and
                    // 60 after the namespaces, and the finally sets 100.
                    int num_objects_to_import = 1;
                    int num_objects_imported = 0;
                    //Grab all count of all the objects to scan the dataset
                    try
                    {
                        //Open all three object count
                        g = H5G.open(fileHandle, _HDF5_data_group_id_name);
                        num_objects_to_import += (int)(H5G.getInfo(g).nLinks);
                        H5G.close(g); g = null;
                        g = H5G.open(fileHandle, _HDF5_variable_group_id_name);
                        num_objects_to_import += (int)(H5G.getInfo(g).nLinks);
                        H5G.close(g); g = null;
                        // Files saved without namespaces throw here. The empty catch keeps the
                        // counts already taken from the data and variable groups.
                        g = H5G.open(fileHandle, _HDF5_namespace_group_name);
                        num_objects_to_import += (int)(H5G.getInfo(g).nLinks);
                        H5G.close(g); g = null;
                    }
                    catch
                    { }
                    finally
                    {
                        if ( g != null )
                        {
                            H5G.close(g);
                        }
                    }

                    // Existing contents are discarded only after the file has passed is_hdf5 and
                    // opened. A path that is not an HDF5 file therefore leaves the dataset
                    // unchanged.
                    Clear();
                    H5.GarbageCollect();
                    try
                    {
                        read_from_HDF5_location(fileHandle, theDataManager, num_objects_to_import, ref num_objects_imported );
                    }
                    catch
                    {
                        H5F.close(fileHandle);
                        fileHandle = null;
                        throw;
                    }

                    // Load all the data in dataset namespaces
                    H5GroupId dsg = null;
                    try
                    {
                        // Read the namespace names out of the group
                        g = H5G.open(fileHandle, _HDF5_namespace_group_name);
                        // Without a namespace group the open throws, and the outer empty catch
                        // skips namespace loading.
                        ulong max_ns_count = (ulong)H5G.getInfo(g).nLinks;
                        for ( ulong i = 0; i < max_ns_count; i++)
                        {
                            try
                            {
                                // Namespaces are taken in the library's native link order, while
                                // data items are taken by increasing name.
                                string nsname = H5L.getNameByIndex(fileHandle, _HDF5_namespace_group_name, H5IndexType.NAME,
                                                                    H5IterationOrder.NATIVE, i);
                                dsg = H5G.open(g, nsname);
                                DatasetHandle ns = AddNamespace(nsname, Owner);
                                // Namespaces are read with reportProgress off, so their reads
                                // neither set nor reset this progress. One step per namespace is
                                // counted here instead, on the shared counter.
                                theDataManager.GetDatasetFromHandle(ns).read_from_HDF5_location(dsg, theDataManager, num_objects_to_import, ref num_objects_imported, false);
                                H5G.close(dsg);
                                dsg = null;
                                FileOperationProgressPercent = 100 * ++num_objects_imported / num_objects_to_import;
                            }
                            catch (Exception ex)
                            {
                                if (dsg != null)
                                {
                                    H5G.close(dsg);
                                }
                                dsg = null;
                                // The exception thrown below is caught by the empty catch around
                                // the loop. A failed namespace therefore stops the remaining
                                // namespace reads and leaves its message in
                                // LastFileOperationErrorMessage, but ReadFromHDF5 still returns
                                // normally. The namespace already added by AddNamespace stays in
                                // the dataset with whatever was read before the failure.
                                BenchVueLogger.Instance.Log("[Dataset::ReadFromHDF5] failed to read namespace : {0}, at {1}", ex.Message, ex.StackTrace);
                                FileOperationInProgress = false;
                                FileOperationProgressPercent = 100;
                                LastFileOperationErrorMessage = "Failed to read namespace in HDF5 file";
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.badFileContents, LastFileOperationErrorMessage);
                            }
                        }
                    }
                    catch
                    {
                        //Ignore
                    }
                    finally
                    {
                        if (dsg != null)
                        {
                            H5G.close(dsg);
                        }
                        if (g != null)
                        {
                            H5G.close(g);
                        }
                    }
                }
                finally
                {
                    if (fileHandle != null)
                    { H5F.close(fileHandle); }

                    H5.GarbageCollect();
                    if (real_name_and_path != null)
                    {
                        // The move back uses relative names, so it must stay ahead of the
                        // directory restore below.
                        File.Move(full_path_and_name, System.IO.Path.GetFileName(real_name_and_path));
                    }

                    if (original_dir != null)
                    {
                        Directory.SetCurrentDirectory(original_dir);
                    }

                    // Reset on every exit, including after exceptions, so pollers never see an
                    // operation left running.
                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                }
            }
        }

        /// <summary>
        /// Exports the current Dataset into an HDF 5 file, forcing a the data save for all data and
        /// variables, and replacing any existing file at the dataset's path.
        /// </summary>
        public virtual void SaveAsHDF5()
        {
            // By using a snapshot, we don't have to hold up other requests until save is complete
            Dataset tmp = GetSnapshot();

            // This call runs on the snapshot, so its progress and errors reach this dataset
            // through _snapshot_parent. The StopTime that ExportAsHDF5 stamps goes into the
            // snapshot's metadata, so this dataset's own metadata never receives it.
            tmp.ExportAsHDF5(Path, Name);

            // Free up memory in the snapshot and exit
            tmp.Clear();
        }

        /// <summary>
        /// Appends the current Dataset into an HDF 5 file, if one exists already and adds any new data.
        /// If a dataset doesn't exist the behavior is the same as SaveAsHDF5.
        /// </summary>
        public virtual void AppendToHDF5()
        {
            // By using a snapshot, we don't have to hold up other requests until save is complete
            Dataset tmp = GetSnapshot();

            // This calls the private AppendToHDF5(path, filename) overload on the snapshot. As
            // with a save, the StopTime it may stamp stays in the snapshot.
            tmp.AppendToHDF5(Path,Name);

            // Free up memory in the snapshot and exit
            tmp.Clear();
        }

        /// <summary>
        /// Writes every variable of this dataset into group_id, then records the write order in the
        /// output-order dataset. Readers load variables strictly in that recorded order, so each
        /// expression or multidimensional variable must be written after everything it depends on.
        /// Precondition: dependencies among those variables form no cycle. With a cycle no entry
        /// qualifies and the outer while loop never exits.
        /// </summary>
        private void SaveVariablesToHDF5Group(H5GroupId group_id, bool append, int num_items_to_save, ref int num_items_saved)
        {
            List<Variable> vars = VarDict.Values.ToList();

            List<string> varNames = new List<string>(vars.Count());

            while (vars.Count() > 0)
            {
                // Plain variables are written out right away. Expressions and multidimensional
                // variables are only written out once none of the variables they depend on
                // remain in the list. After each write we go back to the top of the list.

                foreach (Variable curVar in vars)
                {
                    bool found_dependency = false;

                    // Plain variables skip the dependency scan and are written as they come in the
                    // list. Only expressions and multidimensional variables wait until none of
                    // their dependencies remain unwritten.
                    if (curVar is Expression || curVar.IsMultidimensional)
                    {
                        foreach (Variable otherVar in vars)
                        {
                            if (curVar != otherVar)
                            {
                                if (curVar.DependsOn(otherVar))
                                {
                                    found_dependency = true;
                                }
                            }
                        }
                    }
                    if (!found_dependency)
                    {
                        if (append)
                        {
                            curVar.AppendToHDF5(group_id);
                        }
                        else
                        {
                            curVar.SaveToHDF5(group_id, appending: false);
                        }
                        varNames.Add(curVar.Name);
                        // Removing from vars while the foreach still enumerates it would make the
                        // next MoveNext throw InvalidOperationException. The break below ends this
                        // enumeration at once, and the while loop starts a fresh one over the
                        // shortened list.
                        vars.Remove(curVar);

                        // Example: with 4 data items already counted and 10 steps in total, the
                        // third variable written gives 100 * 7 / 10 = 70.
                        FileOperationProgressPercent = 100 * (++num_items_saved) / num_items_to_save;

                        // The list was modified, so start again from the top
                        break;
                    }
                }
            }
            // varNames now holds the names in write order. For example, it is [x, y, expr] when
            // expr depends on x and y, and the readers replay that order.
            if (varNames.Count > 0)
            {
                H5DataTypeId vlenString  = null;
                H5DataSpaceId outputOrderSpace = null;
                H5DataSpaceId dims_space = null;
                H5DataSetId outputOrder = null;
                H5PropertyListId dcpl  = null;
                H5PropertyListId createAPL = null;
                H5PropertyListId datasetCPL = null;
                H5PropertyListId extensibleCreateAPL = null;

                try
                {
                    if (append)
                    {
                        //we most likely appended data and need to update the list to reflect any new variables
                        try
                        {
                            outputOrder = H5D.open(group_id, _HDF5_output_order_dataset_name);
                            // The whole name list is rewritten from index 0. The extent is set to
                            // exactly this dataset's variable count, which can grow or shrink the
                            // stored list.
                            H5D.setExtent(outputOrder, new long[] { varNames.Count });
                            outputOrderSpace = H5D.getSpace(outputOrder);
                            vlenString = H5D.getType(outputOrder);
                        }
                        catch (H5DopenException) //new file group never received the _HDF5_output_order_dataset_name
                        {
                            outputOrder = null;
                        }
                    }
                    //This is either a new file or the output_order dataset doesnt exist in the first place somehow...
                    if (outputOrder == null)
                    {
                        try
                        {
                            vlenString = H5T.create(H5T.CreateClass.STRING, -1);

                            // Make the dataspace extensible so that it can grow when appending
                            outputOrderSpace = H5S.create_simple(1, new long[] { varNames.Count() }, new long[] { -1 });

                            // The -1 maximum passed to create_simple above makes the dataspace
                            // unlimited, so setExtent can resize it on a later append. HDF5
                            // accepts an unlimited dimension only with a chunked layout, which is
                            // set on dcpl below.
                            dcpl = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
                            createAPL = H5P.create(H5P.PropertyListClass.LINK_CREATE);
                            datasetCPL = H5P.create(H5P.PropertyListClass.DATASET_ACCESS);

                            H5P.setChunk(dcpl, new long[] { 2048} ); //2048 was set as a BVHDF chunk size
                            outputOrder = H5D.create(group_id, _HDF5_output_order_dataset_name, vlenString, outputOrderSpace, createAPL, dcpl, datasetCPL);
                        }
                        catch (H5DcreateException)
                        {
                            // In append mode the open-and-extend attempt above has already failed
                            // to find the dataset. A create failure is then rethrown instead of
                            // being retried the same way.
                            if (append)
                            {
                                throw;
                            }
                            // The output order already exists, so extend it instead
                            outputOrder = H5D.open(group_id, _HDF5_output_order_dataset_name);
                            H5D.setExtent(outputOrder, new long[] { varNames.Count });
                            outputOrderSpace = H5D.getSpace(outputOrder);
                            vlenString = H5D.getType(outputOrder);
                        }
                    }

                    var tmp = new IntPtr[varNames.Count()];
                    var names = varNames.ToArray();

                    for (long i = 0; i < varNames.Count(); i++)
                    {
                        // The variable-length string type is written from an array of pointers, so
                        // each name is copied into unmanaged ANSI memory. The loop after the write
                        // frees every block and zeroes its slot.
                        tmp[i] = Marshal.StringToHGlobalAnsi(names[i]);
                    }
                    H5D.write(outputOrder, vlenString, new H5Array<IntPtr>(tmp));

                    for (long i = 0; i < varNames.Count(); i++)
                    {
                        if (tmp[i] != System.IntPtr.Zero)
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(tmp[i]);
                            tmp[i] = System.IntPtr.Zero;
                        }
                    }

                    tmp = null;
                    names = null;
                }
                finally
                {
                    if (dcpl != null)
                    {
                        H5P.close(dcpl);
                    }
                    if (createAPL != null)
                    {
                        H5P.close(createAPL);
                    }
                    if (datasetCPL != null)
                    {
                        H5P.close(datasetCPL);
                    }
                    if (vlenString != null)
                        H5T.close(vlenString);
                    if (outputOrderSpace != null)
                        H5S.close(outputOrderSpace);
                    if (outputOrder != null)
                        H5D.close(outputOrder);

                    if (extensibleCreateAPL != null)
                    {
                        H5P.close(extensibleCreateAPL);
                    }
                    if (dims_space != null)
                    {
                        H5S.close(dims_space);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one dataset body into location, in this order: the data group, the variable group
        /// (both tagged version 2), then the attributes group with every metadata item. H5G.create
        /// fails when a group of that name already exists, so location must be a fresh file or a
        /// new namespace group.
        /// </summary>
        private void save_to_hdf5_location(H5FileOrGroupId location, int num_items_to_save, ref int num_items_saved)
        {
            //Create group to store all data series
            H5GroupId dataGroup = H5G.create(location, _HDF5_data_group_id_name);

            //Put version information on the data group
            HDF5InterfaceHelper.AddVersionToHDF(dataGroup, 2);

            foreach (Data d in DataDict.Values.ToArray())
            {
                Console.WriteLine("Writing data object '" + d.Name + "' to HDF5 file.");
                d.SaveToHDF5(dataGroup, appending: false);
                FileOperationProgressPercent = 100 * ++num_items_saved / num_items_to_save;
            }

            H5F.flush(location, H5F.Scope.GLOBAL);

            //this call is needed to garbage collect the un closed objects that represent the hdf5 around here (amongst other places)
            H5.GarbageCollect();

            H5G.close(dataGroup);

            // Create a group to store all the variable data
            dataGroup = H5G.create(location, _HDF5_variable_group_id_name);

            //Put version information on the data group
            HDF5InterfaceHelper.AddVersionToHDF(dataGroup, 2);

            // We need to output the variables based on dependencies.  If we don't have
            // all the dependencies written out, then that serialization is incorrect.
            SaveVariablesToHDF5Group(dataGroup, append: false, num_items_to_save: num_items_to_save, num_items_saved: ref num_items_saved);

            H5G.close(dataGroup);
            dataGroup = null;

            try
            {
                dataGroup = H5G.create(location, _HDF5_dataset_attributes_group_name);
                foreach (var kvp in _metadata)
                {
                    ((Metadata)kvp.Value).SaveToHDF5Group(dataGroup, false);
                }
            }
            finally
            {
                if (dataGroup != null)
                {
                    H5G.close(dataGroup); dataGroup = null;
                }
            }
        }

        /// <summary>
        /// Exports a Dataset into an HDF 5 file, forcing a the data save for all variables
        /// and data, and replacing any existing file at the given path.
        /// </summary>
        /// <param name="path">The directory to export the file into</param>
        /// <param name="filename">The name of the file to export</param>
        public void ExportAsHDF5(String path, string filename)
        {
            string real_name_and_path = null;
            string original_dir = null;
            string full_path_and_name = null;
            lock (_HDF5_lock_object)
            {
                // Always save out stop time (in case we save the file twice?)
                if (!_metadata.ContainsMetadata<StopTime>() || !_metadata.Get<StopTime>().HasBeenUpdatedByApp)
                {
                    // StopTime is stamped with the current time unless the app has set it itself,
                    // so each save records when it ran.
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(StopTime.CreateInstance(System.DateTime.Now));
                    AddMetadata(bundle);
                }

                H5FileId fileId = null;
                try
                {
                    // Progress steps are one per data item and variable, plus one per namespace
                    // group with its own items. Example: 2 data items and 3 variables with no
                    // namespaces give 6 steps. After all five writes the bar shows 100 * 5 / 6 =
                    // 83, and the finally sets 100.
                    int numObjects = VarDict.Count() + DataDict.Count() + 1; // one for all the data
                    foreach (DatasetNamespace ns in _namespaces)
                    {
                        numObjects += ns.DataDict.Count + ns.VarDict.Count + 1; // one for all the data in the namespace
                    }

                    int objectsSaved = 0;

                    LastFileOperationErrorMessage = null;
                    FileOperationInProgress = true;
                    FileOperationProgressPercent = 0;

                    try
                    {
                        full_path_and_name = GetFullDatasetPath(path, filename);
                    }
                    catch (Exception e)
                    {
                        BenchVueLogger.Instance.Log("[Dataset]Exception thrown trying to get full dataset path: " + e.Message);
                        LastFileOperationErrorMessage = e.Message;
                        FileOperationInProgress = false;
                        FileOperationProgressPercent = 100;
                        // Returns without throwing; the failure is reported only through
                        // LastFileOperationErrorMessage.
                        return;
                    }

                    if (!full_path_and_name.ToLower().EndsWith(".hdf5"))
                    {
                        full_path_and_name += ".hdf5";
                    }

                    //Check to see if file name is outside acceptable ASCII range, as determined by
                    //cursory examination of the HDF5 API. If so, we write to a temp location and
                    //move the file to its real name afterwards.
                    //Note that this operation is not 100% reliable because itt does not guarantee that
                    //there's not another file at the temp path, but this should be extremely unlikely.

                    if (string_contains_extended_character(full_path_and_name))
                    {
                        // Nothing is moved in here. The file is created under the temporary name
                        // and only renamed to its real name in the finally block.
                        real_name_and_path = full_path_and_name;
                        full_path_and_name = _temp_file_name + _temp_file_suffix.ToString() + ".hdf5";
                        _temp_file_suffix++;

                        original_dir = Directory.GetCurrentDirectory();
                        Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(real_name_and_path));
                    }

                    try
                    {
                        // ACC_TRUNC replaces any existing file at this path.
                        fileId = H5F.create(full_path_and_name,
                                         H5F.CreateMode.ACC_TRUNC);
                    }
                    catch (Exception e)
                    {
                        BenchVueLogger.Instance.Log("[Dataset] Exception thrown trying to create H5F: " + e.Message);
                        // One retry: the old file is deleted and creation is tried again. A second
                        // failure falls through to the outer catch.
                        File.Delete(full_path_and_name);
                        fileId = H5F.create(full_path_and_name, H5F.CreateMode.ACC_TRUNC);
                    }

                    // Top-level data, variables and metadata go first. Each namespace then gets
                    // its own child group under the namespace group, laid out the same way.
                    save_to_hdf5_location(fileId, numObjects, ref objectsSaved);

                    //Flushing the entire file after the items are saved
                    H5F.flush((H5Id)fileId, H5F.Scope.GLOBAL);
                    H5.GarbageCollect();

                    H5GroupId nsgroup = null;
                    try
                    {
                        nsgroup = H5G.create(fileId, _HDF5_namespace_group_name);
                        foreach (DatasetNamespace ns in _namespaces)
                        {
                            H5GroupId cur_group = null;
                            try
                            {
                                cur_group = H5G.create(nsgroup, ns.Name);
                                // Namespace items advance the same shared counter through ref.
                                // Their percent is written through the namespace's own progress
                                // property.
                                ns.save_to_hdf5_location(cur_group, numObjects, ref objectsSaved);
                            }
                            finally
                            {
                                if (cur_group != null)
                                {
                                    H5G.close(cur_group); cur_group = null;
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (nsgroup != null)
                        {
                            H5G.close(nsgroup);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the try block are logged and recorded here, not thrown to
                    // the caller. Callers must check LastFileOperationErrorMessage after an
                    // export.
                    BenchVueLogger.Instance.Log("[Dataset]Exception thrown trying to export data to HDF5: " + e.Message);
                    LastFileOperationErrorMessage = e.Message;
                }
                finally
                {
                    // Close out any remaining groups, attributes and datasets
                    if (fileId != null)
                    {
                        H5F.flush((H5Id)fileId, H5F.Scope.GLOBAL);
                        H5F.close(fileId);
                        H5.GarbageCollect();
                    }
                    if (real_name_and_path != null)
                    {
                        // The newly written temporary file takes the real name here. This happens
                        // while the switched directory is still current.
                        File.Move(full_path_and_name, System.IO.Path.GetFileName(real_name_and_path));
                    }

                    if (original_dir != null)
                    {
                        Directory.SetCurrentDirectory(original_dir);
                    }
                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                }
            }
        }


        /// <summary>
        /// Appends this dataset's items into an existing file. The data and variable groups must
        /// already exist, since H5G.open throws otherwise.
        /// </summary>
        private void append_to_HDF5_location(H5LocId location, int num_items_to_save, ref int num_items_saved)
        {
            H5GroupId g = null;

            // Open the group that stores all the data series data
            g = H5G.open(location, _HDF5_data_group_id_name);

            foreach (KeyValuePair<string, Data> curData in DataDict)
            {
                curData.Value.AppendToHDF5(g);
                FileOperationProgressPercent = 100 * ++num_items_saved / num_items_to_save;
            }
            H5G.close(g);
            g = null;

            // Open the group that stores all the variable data
            g = H5G.open(location, _HDF5_variable_group_id_name);

            SaveVariablesToHDF5Group(g, append: true, num_items_to_save: num_items_to_save, num_items_saved: ref num_items_saved);

            H5G.close(g);
            g = null;
            H5F.flush(location, H5F.Scope.GLOBAL);
            H5.GarbageCollect();
            try
            {
                // A file without an attributes group gets one created here.
                g = H5G.open(location, _HDF5_dataset_attributes_group_name);
            }
            catch
            {
                g = H5G.create(location, _HDF5_dataset_attributes_group_name);
            }

            H5F.flush(location, H5F.Scope.GLOBAL);
            H5.GarbageCollect();

            foreach (var kvp in _metadata)
            {
                // Each metadata item is appended on its own; one that fails is skipped so the rest
                // are still written.
                try
                {
                    ((Metadata)kvp.Value).SaveToHDF5Group(g, true);
                }
                catch
                { }
            }
            H5G.close(g);
            g = null;


            //Flushing the entire file after the items are saved
            H5F.flush(location, H5F.Scope.GLOBAL);
            H5.GarbageCollect();
        } //end of append_to_HDF5_location

        /// <summary>
        /// Appends a Dataset into an HDF 5 file, forcing a the data save only new or modified item,
        /// If it doesn't exist the behavior is the same as ExportAsHDF5.
        /// </summary>
        /// <param name="path">The directory to export the file into</param>
        /// <param name="filename">The name of the file to export</param>
        private void  AppendToHDF5(String path, string filename)
        {
            // Falls back to a full ExportAsHDF5 in three cases: the file does not exist, it cannot
            // be opened read-write, or an item throws needToSaveEntireDataset.
            string real_name_and_path = null;
            string original_dir = null;
            string full_path_and_name = null;
            lock (_HDF5_lock_object)
            {
                if (!_metadata.ContainsMetadata<StopTime>() || !_metadata.Get<StopTime>().HasBeenUpdatedByApp)
                {
                    BVDataBundle bundle = new BVDataBundle();
                    bundle.Add(StopTime.CreateInstance(System.DateTime.Now));
                    AddMetadata(bundle);
                    bundle.Clear();
                    bundle = null;
                }

                H5FileId fileId = null;
                H5GroupId cur_group = null;

                try
                {
                    int numObjects = VarDict.Count() + DataDict.Count() + 1; // one for all the data
                    foreach (DatasetNamespace ns in _namespaces)
                    {
                        numObjects += ns.DataDict.Count + ns.VarDict.Count + 1; // one for all the data in the namespace
                    }

                    int objectsSaved = 0;

                    LastFileOperationErrorMessage = null;
                    FileOperationInProgress = true;
                    FileOperationProgressPercent = 0;

                    try
                    {
                        full_path_and_name = GetFullDatasetPath(path, filename);
                    }
                    catch (Exception e)
                    {
                        BenchVueLogger.Instance.Log("[DataSet] failed to get full dataset path : " + e.Message +" "+e.StackTrace);
                        LastFileOperationErrorMessage = e.Message;
                        FileOperationInProgress = false;
                        FileOperationProgressPercent = 100;
                        return;
                    }

                    if (!full_path_and_name.ToLower().EndsWith(".hdf5"))
                    {
                        full_path_and_name += ".hdf5";
                    }

                    // The existence check uses the real path, before any temporary rename. Monitor
                    // locks are reentrant, so the ExportAsHDF5 call below takes _HDF5_lock_object
                    // again on this thread without blocking.
                    if (!File.Exists(full_path_and_name))
                    {
                        // if there is no existing file, then append is the same as export
                        ExportAsHDF5(path, filename);
                        return;
                    }

                    //Check to see if file name is outside acceptable ASCII range, as determined by
                    //cursory examination of the HDF5 API. If so, we move it to a temp location.
                    //Note that this operation is not 100% reliable because itt does not guarantee that
                    //there's not another file at the temp path, but this should be extremely unlikely.

                    if (string_contains_extended_character(full_path_and_name))
                    {
                        real_name_and_path = full_path_and_name;
                        full_path_and_name = _temp_file_name + _temp_file_suffix.ToString() + ".hdf5";

                        original_dir = Directory.GetCurrentDirectory();
                        Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(real_name_and_path));
                        File.Move(System.IO.Path.GetFileName(real_name_and_path), full_path_and_name);

                        // Unlike the other paths, the suffix is advanced only after the move
                        // succeeds. A failed move leaves the same temporary name for the next
                        // attempt.
                        _temp_file_suffix++;
                    }

                    try
                    {
                        fileId = H5F.open(full_path_and_name,
                                        H5F.OpenMode.ACC_RDWR);
                    }
                    catch
                    {
                        // for some reason, we can't open the HDF5 file, so assume it's broken, and
                        // write it out anew.
                        BenchVueLogger.Instance.Log("[Dataset] Failed to open HDF5 file. Exporting as HDF5...");
                        ExportAsHDF5(path, filename);
                        return;
                    }

                    append_to_HDF5_location(fileId, numObjects, ref objectsSaved);

                    H5GroupId ns_groupId = null;
                    try
                    {
                        try
                        {
                            ns_groupId = H5G.open(fileId, _HDF5_namespace_group_name);
                        }
                        catch (H5GopenException)
                        {
                            ns_groupId = H5G.create(fileId, _HDF5_namespace_group_name);
                        }

                        foreach (DatasetNamespace ns in _namespaces)
                        {
                            cur_group = null;
                            try
                            {
                                try
                                {
                                    // A namespace group already in the file is opened and closed
                                    // without writing. Only namespaces new to the file are saved,
                                    // each with a full save_to_hdf5_location.
                                    cur_group = H5G.open(ns_groupId, ns.Name);
                                }
                                catch (H5GopenException)
                                {
                                    cur_group = H5G.create(ns_groupId, ns.Name);
                                    ns.save_to_hdf5_location(cur_group, numObjects, ref objectsSaved);
                                }
                                if (cur_group != null)
                                {
                                    H5G.close(cur_group);
                                }
                                cur_group = null;
                                H5F.flush(fileId, H5F.Scope.GLOBAL);
                                H5.GarbageCollect();
                            }
                            finally
                            {
                                if (cur_group != null)
                                {
                                    H5G.close(cur_group);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (ns_groupId != null)
                        {
                            H5G.close(ns_groupId);
                        }
                        if (cur_group != null)
                        {
                            H5G.close(cur_group);
                        }
                    }

                }
                catch (DataManagerException ex)
                {
                    BenchVueLogger.Instance.Log("[Dataset] Problem with HDF5File append operation: " + ex.Message + " " + ex.StackTrace);
                    // The handles are closed and nulled before re-exporting. The finally then does
                    // not close them a second time, and ExportAsHDF5 can recreate the file.
                    if (ex.ErrorNumber == DataManagerException.ErrorNumberEnum.needToSaveEntireDataset)
                    {
                        if (fileId != null)
                        {
                            H5F.close(fileId);
                        }
                        if (cur_group != null)
                        {
                            H5G.close(cur_group);
                        }
                        fileId = null;
                        cur_group = null;
                        ExportAsHDF5(path, filename);
                    }
                    else
                    {
                        // Other DataManagerExceptions record the error and propagate. Exceptions
                        // of other types propagate without setting LastFileOperationErrorMessage,
                        // though the finally still clears the in-progress flag.
                        LastFileOperationErrorMessage = ex.Message;
                        FileOperationInProgress = false;
                        FileOperationProgressPercent = 100;
                        throw;
                    }
                }
                finally
                {
                    if (cur_group != null)
                    {
                        H5G.close(cur_group);
                    }

                    if (fileId != null)
                    {
                        // Flush the data to the disk
                        H5F.flush(fileId, H5F.Scope.GLOBAL);
                        // Close out any remaining groups, attributes and datasets
                        H5F.close(fileId);
                        H5.GarbageCollect();
                    }

                    if (real_name_and_path != null)
                    {
                        // The move back runs before the directory restore, because both names are
                        // relative to the switched directory.
                        File.Move(full_path_and_name, System.IO.Path.GetFileName(real_name_and_path));
                    }

                    if (original_dir != null)
                    {
                        Directory.SetCurrentDirectory(original_dir);
                    }

                    FileOperationInProgress = false;
                    FileOperationProgressPercent = 100;
                }
            }
        }
        #endregion

        // Methods for maintaining most recent checkpoint values
        public void AddMetadata(BVDataBundle bundle)
        {
            lock (_metadata)
            {
                foreach (var kvp in bundle)
                {
                    if (kvp.Value is Metadata)
                    {
                        if (_metadata.ContainsKey(kvp.Key))
                            _metadata.Remove(kvp.Key);

                        // An item with the same key is replaced, not merged; AppendMetadata is the
                        // merging path.
                        _metadata.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        public void AppendMetadata(BVDataBundle bundle, bool force_copy = false)
        {
            lock (_metadata)
            {
                foreach (var kvp in bundle)
                {
                    if (kvp.Value is Metadata)
                    {
                        if (_metadata.ContainsKey(kvp.Key))
                        {
                            Metadata current = _metadata[kvp.Key] as Metadata;
                            // Appends into the stored item in place. Without force_copy the
                            // caller's own item is appended or stored, so later changes the caller
                            // makes to it show up here.
                            if (force_copy)
                                current.Append(kvp.Value.Clone());
                            else
                                current.Append(kvp.Value);

                            _metadata[kvp.Key] = current;
                        }
                        else
                        {
                            if (force_copy)
                                _metadata.Add(kvp.Key, kvp.Value.Clone());
                            else
                                _metadata.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }
        public BVDataBundle GetMetadata()
        {
            lock (_metadata)
            {
                // A new bundle holding the same item objects; the items themselves are not copied.
                BVDataBundle bundle = new BVDataBundle();
                foreach (var kvp in _metadata)
                {
                    bundle.Add(kvp.Key, kvp.Value);
                }
                return bundle;
            }
        }

        internal DatasetContents GetDatasetContents(long max_items_to_return = Int64.MaxValue, string path = null, string name = null)
        {
            if (path == null)
            {
                path = Path;
            }
            if (name == null)
            {
                name = Name;
            }

            DatasetContents output = new DatasetContents();
            if (output == null)
            {
                return output;
            }

            // Get the meta-data
            BVDataBundle oMetaData = GetDatasetMetaData();
            if (oMetaData != null)
            {
                LoadDatasetInfoFromMetadata(output, oMetaData, path, name);
            }

            // Get the Non-Expression Variables
            List<string> varList = this.GetVariableList(filter_by_visibility_flag: true);

            // Get the Expressions
            varList.AddRange(this.GetExpressionList(filter_by_visibility_flag: true));

            // Non-expression variables come first, so a cap drops expressions first. The int cast
            // cannot overflow, because it runs only when max_items_to_return is below
            // varList.Count, which is an int.
            if (varList.Count > max_items_to_return)
            {
                varList = varList.GetRange(0, (int)max_items_to_return);
            }

            // For each variable
            foreach (string name_of_var in varList)
            {
                output.VariableNames.Add(name_of_var);
                // GetVarFromName returns null for an unknown name. The names here come from this
                // dataset's own variable lists.
                DisplayName dn = GetVarFromName(name_of_var).GetMetadata().Get<DisplayName>();

                if (dn != null)
                {
                    output.DisplayNames.Add(dn.Value);
                }
                else
                {
                    output.DisplayNames.Add(name_of_var);
                }
            } //end for each variable

            if (!string.IsNullOrEmpty(output.AppModel))
            {
                if (output.AppModel.Contains("Agilent"))
                {
                    output.AppModel = output.AppModel.Replace("Agilent", "Keysight");
                }
            }

            output.NamespaceNames = GetNamespaceNames();
            return output;
        }

        private static void LoadDatasetInfoFromMetadata(DatasetContents contents, BVDataBundle oMetaData, string path, string name)
        {
            contents.TestName = name;
            // PrimaryFile is the combined path without the .hdf5 suffix that the file paths add.
            contents.PrimaryFile = GetFullDatasetPath(path, name);

            if (oMetaData.ContainsMetadata<ApplicationID>())
                contents.AppModel = oMetaData.Get<ApplicationID>().Value;

            if (oMetaData.ContainsMetadata<InstrumentModel>())
            {
                List<string> temp = new List<string>();
                foreach (string val in oMetaData.Get<InstrumentModel>().ArrayValue)
                {
                    temp.Add(val);
                }
                contents.Instruments = temp;
            }
            if (oMetaData.ContainsKey("HWChannelCount"))
            {
                // HWChannelCount is stored as a long custom item and narrowed to int here.
                contents.NoOfChannel = (int)((CustomLongMetadata)oMetaData.GetValue("HWChannelCount")).Value;
            }

            if (oMetaData.ContainsMetadata<StartTime>())
                contents.DateAndTimeOfCreation = oMetaData.Get<StartTime>().GetDateTimeValue();

            if (oMetaData.ContainsMetadata<StopTime>())
                contents.DateAndTimeWhenStopped = oMetaData.Get<StopTime>().GetDateTimeValue();

            if (oMetaData.ContainsMetadata<ImagePreview>())
            {
                ImagePreview oMetaItem = oMetaData.Get<ImagePreview>();
                contents.ScreenDumpData = oMetaItem.GetData();
                contents.ScreenDumpDataType = oMetaItem.ScreenDumpType;
            }

            if (oMetaData.ContainsMetadata<DataPreview>())
                contents.PreviewData = oMetaData.Get<DataPreview>().Value;
        }

        private BVDataBundle GetDatasetMetaData()
        {
            BVDataBundle bundle = new BVDataBundle();
            try
            {
                var md = GetMetadata();
                if (md != null)
                {
                    foreach (var key in md.Keys)
                    {
                        bool found = false;
                        foreach(var typeIdPair in Metadata.CustomMetadataTypesAndKeysList)
                        {
                            if (key.StartsWith(typeIdPair.ArgMapKey))
                            {
                                // Custom metadata keys carry a type prefix. Removing it lets
                                // LoadDatasetInfoFromMetadata find items by their bare key: a key
                                // made of a listed ArgMapKey followed by HWChannelCount is stored
                                // as HWChannelCount.
                                string k = key.Substring(typeIdPair.ArgMapKey.Length);
                                bundle[k] = md[key];
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            bundle[key] = md[key];
                    }
                }
            }
            catch
            {
            }
            return bundle;
        }

        private BVDataBundle GetVariableMetaData(Variable v)
        {
            BVDataBundle bundle = new BVDataBundle();
            try
            {
                var md = v.GetMetadata();
                if (md != null)
                {
                    foreach (var key in md.Keys)
                    {
                        bool found = false;
                        foreach (var typeIdPair in Metadata.CustomMetadataTypesAndKeysList)
                        {
                            if (key.StartsWith(typeIdPair.ArgMapKey))
                            {
                                string k = key.Substring(typeIdPair.ArgMapKey.Length);
                                bundle[k] = md[key];
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            bundle[key] = md[key];
                    }
                }
            }
            catch
            {
            }
            return bundle;
        }

        internal static DatasetContents GetDatasetContentsFromDisk(string path, string name, int max_items_to_return)
        {
            // Holds the static contents lock, so only one on-disk scan runs at a time and the
            // shared progress value belongs to that scan.
            lock (_dataset_contents_lock_obj)
            {
                return get_contents_of_saved_file(path, name, max_items_to_return);
            }
        }

        /// <summary>
        /// Resets the progress of the contents retrieval to zero percent
        /// </summary>
        internal static void ResetContentsProgress()
        {
            _dataset_contents_progress_percent = 0;
        }
        #region Dataset Namespaces


        /// <summary>
        /// Adds a new dataset namespace to the current dataset.
        /// </summary>
        /// <remarks>
        /// Dataset namespaces are stored within HDF5 files within a special group. They can be retrieved
        /// using a NamespaceHandle to a DatasetHandle, through a prior call to GetNamespaceHandle.
        /// <para/>
        /// The owned_process string is the path of a client app that owns this dataset namespace.  This
        /// client app will have WRITE access to the dataset and any variables or data in the dataset.
        /// The connection handle, or MATLAB instance can create a LOCKED dataset, so that
        /// all clients only get READ access to the dataset. It is strongly advocated that the top
        /// level app (such as BenchVue) be used as the owned process (not the dataset series app).
        /// <para/>
        /// The owning process is determined at the request command layer, and shouldn't need to be
        /// specified by the calling application.
        /// </remarks>
        /// <param name="name">The unique name of the dataset namespace within the parent dataset to be created</param>
        /// <param name="owning_process">The unique process id of the calling application</param>
        /// <returns>The handle to the newly created dataset namespace</returns>
        public DatasetHandle AddNamespace( string name, int owning_process)
        {
            // Nesting is refused, which keeps GetVarList and the namespace loops one level deep.
            if (this is DatasetNamespace)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.namespaceNestingError, "Nested Dataset Namespaces are not supported.");
            }
            if (GetNamespace(name) != null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.namespaceAlreadyExists, "A namespace with the name '" + name + "' already exists in this dataset.");
            }

            // The namespace takes this dataset's Path and is written inside this dataset's file,
            // under the namespace group.
            DatasetNamespace sds = new DatasetNamespace(name, Path, owning_process, this);
            lock (_namespaces)
            {
                _namespaces.Add(sds);
            }

            return sds.GetHandle();
        }

        /// <summary>
        /// Removes a dataset namespace from the current dataset.
        /// </summary>
        /// <param name="ns">The dataset namespace to delete</param>
        public void DeleteNamespace( DatasetNamespace ns )
        {
            lock (_namespaces)
            {
                try
                {
                    _namespaces.Remove(ns);
                }
                catch
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.namespaceDeleteFailed, "Cannot delete the dataset namespace that doesn't exist in the dataset.");
                }

                 var th = new Thread(delegate(Object o)
                 {
                     try {
                         ns.Clear();
                     } catch { }
                      } );
                 th.Start();
            }
        }

        /// <summary>
        /// This returns the indicated namespace dataset from this dataset
        /// </summary>
        /// <param name="name">The name of the namespace dataset to retrieve</param>
        /// <returns>The dataset, or null if the namespace dataset isn't found</returns>
        internal DatasetNamespace GetNamespace( string name)
        {
            lock (_namespaces)
            {
                DatasetNamespace output = null;
                try
                {
                    output = _namespaces.Find(o => o.Name == name);
                }
                catch
                {
                    output = null;
                }
                return output;
            }
        }

        /// <summary>
        /// This returns the handle to the indicated namespace dataset from this dataset
        /// </summary>
        /// <param name="name">The name of the namespace dataset to retrieve</param>
        /// <returns>The namespace handle</returns>
        public DatasetHandle GetNamespaceHandle( string name )
        {
            DatasetNamespace ds = null;
            lock (_namespaces)
            {
                try
                {
                    ds = _namespaces.Find(o => o.Name == name);
                }
                catch
                {
                    ds = null;
                }
            }
            if (ds == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.namespaceNotFound,
                    "The namespace '" + name + "' does not exist in the dataset.");
            }
            return ds.GetHandle();
        }

        internal List<string> GetNamespaceNames()
        {
            var names = new List<string>(_namespaces.Count);
            foreach ( var ds in _namespaces)
            {
                names.Add(ds.Name);
            }
            return names;
        }

        #endregion Dataset Namespaces
    }

}
