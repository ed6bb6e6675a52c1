/*
 * Keeps one named data item of a dataset as a map from bundle key to an ordered list of buffer
 * pieces. It controls how values get in, how pieces are merged to save memory, and how the item is
 * written to and read back from an HDF5 group. AppendData, ReplaceData and the
 * Start/Continue/Finish long transfer all queue their bundle in a cached action list.
 * CommitCachedData replays that queue under DataManager.SnapshotLock, then the object lock, then
 * the list lock; when the item is part of an update sequence the replay is left to a later
 * CommitCachedData call. The _data_transfer_in_progress flag rejects overlapping writes and makes
 * Dispose wait, and snapshots keep a parent that several flag setters also write to. AppendToHDF5
 * adds only new data to an existing group when it can, otherwise falls back to SaveToHDF5, and
 * afterwards may spool pieces to disk on a background thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HDF5DotNet;
using Keysight.BenchVue.DataManagerShared;
using Keysight.BenchVue.DataManager.HDF5Interface;
using Keysight.BenchVue.DataManager.Expressions;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// The members _is_snapshot, _snapshot_parent, HasBeenSavedOnce and HasNewUnsavedData used
    /// below are not declared here and come from DataManagerItem. Both Dispose and the finalizer
    /// drop cached expression data held for this object.
    /// </summary>
    [HDF5Identifier("__BV__Data")]
    public class Data : DataManagerItem, IDisposable, IHDF5Interface
    {
        /// <summary>
        /// Guards _dataBundle and the transfer flags. When both locks are needed, the code takes
        /// DataManager.SnapshotLock first and this one second, so that order has to be kept to
        /// avoid deadlocks.
        /// </summary>
        private volatile object _lock_object = new object();

        private string _name;
        private Dataset _owning_dataset;
        /// <summary>
        /// HasWriteAccess returns true only for this id, and StartLongDataTransfer replaces it with
        /// the id of the sending process.
        /// </summary>
        private int _owning_process_id;

        /// <summary>
        /// Live store. Each key maps to an ordered list of pieces, and an overall index is found by
        /// subtracting piece lengths in turn (see ItemAtIndex). GetData hands out the stored list
        /// itself, so methods such as GetJustTheData edit this list in place.
        /// </summary>
        private AppendableDataBundle _dataBundle;

        /// <summary>
        /// Built by ContinueLongDataTransfer without a lock, then handed to the cached action list
        /// by FinishLongDataTransfer.
        /// </summary>
        private AppendableDataBundle _incoming_data_bundle = null;
        /// <summary>
        /// Chooses appendMultiple (true) or replaceMultiple (false) when the long transfer
        /// finishes.
        /// </summary>
        private bool _append_incoming_data = false;
        /// <summary>
        /// True while a commit or a long transfer is running. New writes throw while it is set, the
        /// two memory-freeing methods return at once, and an owning object's Dispose waits for it
        /// to clear.
        /// </summary>
        private volatile bool _data_transfer_in_progress = false;
        /// <summary>
        /// Static, so it is shared by every Data instance. TryToFreeMemory(true) sets it, and while
        /// it is set, single-bundle appends are packed into the last piece.
        /// </summary>
        private static volatile bool _pack_arriving_data = false;

        // Set true if the number of data items is going to stay the same from save to save
        private bool _dataSizeIsConstant = false;

		/// <summary>
		/// When true, pieces are spooled to disk once the item has been saved (see TryToFreeMemory,
		/// FreeMemorySpaceIfOKToSpoolAfterSave and the loading constructor).
		/// </summary>
		private bool _canSpoolToDiskAfterDatalogIsSaved = false;
        
        public bool dataTransferInProgress { get { return _data_transfer_in_progress; } }
        public string Name { get { return _name; } }

		static Data()
		{
		}
        /// <summary>
        /// Sums NumElements over the pieces, so an empty list gives 0 and pieces of 100 and 50
        /// elements give 150.
        /// </summary>
        private static long CountItems(List<BVBundleItem> l)
        {
            long count = 0;
            foreach (BVBundleItem i in l)
                count += i.NumElements;

            return count;
        }
        /// <summary>
        /// Counts only the main "BVBundleData" pieces. When there is no main data, GetData returns
        /// an empty list, so the result is 0.
        /// </summary>
        public long NumDataItems
        {
            get
            {
                long ret_val = 0;
                lock (_lock_object)
                {
                    ret_val = CountItems(_dataBundle.GetData());                	
                }
                return ret_val;
            }
        }

        /// <summary>
        /// Checks go from cheapest to most expensive: the same object, the same bundle, a
        /// piece-by-piece shallow match, the element counts, then an element-by-element comparison.
        /// </summary>
        public bool ContainsTheSameDataAs(Data other)
        {
            // Same object.
            if (this == other)
                return true;

            // Same bundle object.
            if (_dataBundle == other._dataBundle)
                return true;

            // Same pieces by reference, or pieces that match one by one in count and content.
            if (_dataBundle.DataIsAShallowCopyOf(other._dataBundle))
                return true;

            // Each NumDataItems read takes the lock separately, and the loop condition below reads
            // it again on every pass.
            if (NumDataItems != other.NumDataItems)
                return false;

            // now do it the old fashioned way
            for (long i = 0; i < NumDataItems; i++)
            {
                // Each GetDataAtIndex call walks the pieces from the start, so this comparison
                // costs more as the number of pieces grows.
                if (!this.GetDataAtIndex(i).EqualsOtherData(other.GetDataAtIndex(i)))
                    return false;
            }

            return true;
       	}
        
        /// <summary>
        /// The setter also writes the immediate parent's field when this object is a snapshot, so
        /// the flag survives after the snapshot is gone.
        /// </summary>
        internal bool DataSizeIsConstant
		{
			get { return _dataSizeIsConstant; }
			set {
				// Only the direct parent's field is written. A chain of snapshots is not followed
				// further, unlike MustSaveAllData.
				if (this._is_snapshot)
				{
					((Data)this._snapshot_parent)._dataSizeIsConstant = value;
				}
				_dataSizeIsConstant = value; 
			}
		}
        
        /// <summary>
        /// Writes through to the immediate snapshot parent, the same way DataSizeIsConstant does.
        /// </summary>
        internal bool CanSpoolToDiskAfterDatalogIsSaved
		{
			get { return _canSpoolToDiskAfterDatalogIsSaved; }
			set
			{
				if (this._is_snapshot)
				{
					((Data)this._snapshot_parent)._canSpoolToDiskAfterDatalogIsSaved = value;
				}
				_canSpoolToDiskAfterDatalogIsSaved = value; 
			}
		}
        
		/// <summary>
		/// Used as the pack argument for every commit. Unlike the flags around it, this setter does
		/// not write through to a snapshot parent.
		/// </summary>
		private bool _use_single_memory_buffer = true;
        internal bool UseSingleMemoryBuffer
		{
			get { return _use_single_memory_buffer; }
			set { _use_single_memory_buffer = value; }
		}
        
		/// <summary>
		/// Starts true, so the first save writes everything. The replace commits set it back to
		/// true, and successful saves clear it.
		/// </summary>
		private bool _must_save_all_data = true;
		private bool MustSaveAllData
		{
			get { return _must_save_all_data; }
			// The recursion goes through the parent's property, so the value climbs the whole
			// snapshot chain up to the root.
			set {
				_must_save_all_data = value; 
				if (this._is_snapshot)
				{
					((Data)this._snapshot_parent).MustSaveAllData = value;
				}
			}
		}       		
		
		/// <summary>
		/// Names of the boolean attributes that SaveToHDF5 writes on the group and the loading
		/// constructor reads back.
		/// </summary>
		private const string UseSingleMemoryBufferAttribute = "__BV__Use_single_memory_buffer";
		private const string CanSpoolToDiskAfterDatalogIsSavedAttribute = "__BV__Can_spool_to_disk_after_datalog_save";
		private const string DataSizeIsConstantAttribute = "__BV__Data_size_is_constant";

        #region Public methods
        /// <summary>
        /// First() throws InvalidOperationException when there are no main-data pieces. This method
        /// does not take the lock.
        /// </summary>
        public System.Type GetDataType()
        {
            return _dataBundle.GetData().First().TypeOfOneElement;
        }


        #region Methods to retrieve the data stored in this object
        /// <summary>
        /// These index getters do not lock. ItemAtIndex throws DataManagerException for a missing
        /// key and IndexOutOfRangeException for an index past the element count.
        /// </summary>
        public BVDataItem GetDataAtIndex(long index)
        {
            return _dataBundle.GetDataAtIndex(index);
        }

        public Accuracy GetAccuracyAtIndex(long index)
        {
            return _dataBundle.GetAccuracyAtIndex(index);
        }

        public Timestamp GetTimestampAtIndex(long index)
        {
            return _dataBundle.GetTimestampAtIndex(index);
        }

        public Units GetUnitsAtIndex(long index)
        {
            return _dataBundle.GetUnitsAtIndex(index);
        }

        public TimestampAccuracy GetTimestampAccuracyAtIndex(long index)
        {
            return _dataBundle.GetTimestampAccuracyAtIndex(index);
        }

        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// Starts with an empty bundle. The owning dataset may be null, in which case GetHandle
        /// returns null and AppendData commits immediately.
        /// </summary>
        public Data(int owning_process, Dataset owning_dataset, string name)
            : base()
        {
            _name = name;

            _dataBundle = new AppendableDataBundle();

            _owning_process_id = owning_process;
            _owning_dataset = owning_dataset;

        }

        /// <summary>
        /// Appends without packing, so each key of the given bundle becomes a one-piece list.
        /// </summary>
        public Data(int owning_process, Dataset owning_dataset, string name, BVDataBundle data_bundle)
            : this(owning_process, owning_dataset, name)
        {
            _dataBundle.Append(data_bundle, false);
        }

        /// <summary>
        /// Shallow copy: the copy gets new lists but holds the same piece objects as other.
        /// </summary>
        public Data(Data other)
            : this(other._owning_process_id, other._owning_dataset, other.Name)
        {
            this._dataBundle.Append(other.GetShallowDataSnapshot(false), false);
        }

        /// <summary>
        /// Copies the item with its main data merged into a single piece that starts at the given
        /// element; see the two-argument GetShallowDataSnapshot.
        /// </summary>
        public Data(Data other, long index_to_start_copy_at)
            : this(other._owning_process_id, other._owning_dataset, other.Name)
        {
            this._dataBundle.Append(other.GetShallowDataSnapshot(false, index_to_start_copy_at), false);
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Does this object allow the given process to modify it?
        /// </summary>
        /// <param name="proc_id"></param>
        /// <returns></returns>
        public bool HasWriteAccess(int proc_id)
        {
            // Compares only process ids. StartLongDataTransfer can change the stored owner.
            return proc_id == _owning_process_id;
        }

        public DataHandle GetHandle()
        {
            // Returns null when there is no owning dataset, so callers have to handle a null
            // handle.
            return _owning_dataset == null ? null : new DataHandle(_name, _owning_process_id, _owning_dataset.GetHandle(), DataManager.GetDMServiceName);
        }
        #endregion

        #region Methods used to clone this object

        /// <summary>
        /// Clears the dictionary without disposing the pieces. The pieces may still be shared with
        /// shallow copies and with values returned earlier.
        /// </summary>
        private void EmptyLists()
        {
            if (_dataBundle != null)
                _dataBundle.Clear();
        }
        /// <summary>
        /// The bundle built by the copy constructor is replaced by one in which each piece is
        /// snapshotted through its own GetSnapshot. Three flags are then copied.
        /// _use_single_memory_buffer is not copied, so the copy keeps the initializer value true.
        /// </summary>
        internal override DataManagerItem GetSnapshot()
        {
            lock (_lock_object)
            {
                Data ret_val = new Data(this);
                ret_val._dataBundle = this._dataBundle.GetSnapshot();

                ret_val.SetSnapshotDataFrom(this);
                ret_val._must_save_all_data = this._must_save_all_data;
				ret_val._dataSizeIsConstant = this._dataSizeIsConstant;
				ret_val._canSpoolToDiskAfterDatalogIsSaved = this._canSpoolToDiskAfterDatalogIsSaved;

                return ret_val;
            }
        }
        /// <summary>
        /// Example: with main pieces of 100 and 50 elements and a start index of 120, the new Data
        /// holds a single 30-element main piece, which is then snapshotted piece by piece.
        /// </summary>
        internal override DataManagerItem GetSnapshot(long index_to_start_incremental_copy)
        {
            lock (_lock_object)
            {
                Data ret_val = new Data(this, index_to_start_incremental_copy);
                ret_val._dataBundle = ret_val._dataBundle.GetSnapshot();

                ret_val.SetSnapshotDataFrom(this);
                ret_val._must_save_all_data = this._must_save_all_data;
				ret_val._dataSizeIsConstant = this._dataSizeIsConstant;
				ret_val._canSpoolToDiskAfterDatalogIsSaved = this._canSpoolToDiskAfterDatalogIsSaved;

                return ret_val;
            }
        }

        /// <summary>
        /// Follows both snapshot chains up to their roots and compares the roots by reference, so
        /// two snapshots of one item compare equal.
        /// </summary>
        public bool IsTheSameData(Data d)
        {
            Data l = this;
            while (l._is_snapshot)
                l = (Data)(l._snapshot_parent);

            Data r = d;
            while (r._is_snapshot)
                r = (Data)(r._snapshot_parent);

            return l == r;
        }

        ~Data()
        {
            Keysight.BenchVue.DataManager.Expressions.ExpressionTreeItem.DeleteCachedExpressionDataFor(this);
        }

        /// <summary>
        /// The cached expression data is dropped even when Dispose(true) has already run once, and
        /// SuppressFinalize keeps the finalizer from doing it again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            ExpressionTreeItem.DeleteCachedExpressionDataFor(this);

            GC.SuppressFinalize(this);
        }

        bool _disposed = false;
        /// <summary>
        /// Disposes each piece of each key, then empties the bundle. A second call returns
        /// immediately. When disposing is false, nothing is released and _disposed stays false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock_object)
            {
                if (_disposed)
                    return;

                // A snapshot does not wait for transfers, because writes only ever go to the
                // owning object.
                if (_is_snapshot)
                {
                    // Snapshot path: releases its own pieces and empties its bundle, without
                    // touching the parent.
                    if (disposing)
                    {
                        if (_dataBundle != null)
                        {
                            foreach (var kvp in _dataBundle)
                            {
                                foreach (var v in kvp.Value)
                                {
                                    v.Dispose();
                                }
                            }
                        }

                        _disposed = true;
                        EmptyLists();
                    }
                    return;
                }

				// we need to wait until any outstanding sends to people
				// have been completed.
				while (_data_transfer_in_progress)
					System.Threading.Monitor.Wait(_lock_object, 1);

                // With disposing true, each piece is disposed, _disposed is set, and the bundle is
                // emptied.
                if (disposing)
                {
                    if (_dataBundle != null)
                    {
                        foreach (var kvp in _dataBundle)
                        {
                            foreach (var v in kvp.Value)
                            {
                                v.Dispose();
                            }
                        }
                    }

                    _disposed = true;
                    EmptyLists();
                }
            }
        }
        #endregion
        #region Methods that allow the data in this object to be changed

        /// <summary>
        /// Kinds of queued write. The single forms carry a BVDataBundle and the Multiple forms an
        /// AppendableDataBundle from a long transfer.
        /// </summary>
        private enum ActionEnum
        {
            append,
            replace,
            appendMultiple,
            replaceMultiple
        };

        /// <summary>
        /// Pending writes in arrival order, each paired with the action to apply. CommitCachedData
        /// empties the list.
        /// </summary>
        private List<KeyValuePair<object, ActionEnum>> _cached_data_list = new List<KeyValuePair<object, ActionEnum>>();

        /// <summary>
        /// Locks the list itself. Every caller shown here also holds _lock_object at this point.
        /// </summary>
        private void AddToCachedData(Object theData, ActionEnum action)
        {
            lock (_cached_data_list)
            {
                _cached_data_list.Add(new KeyValuePair<object, ActionEnum>(theData, action));
            }
        }

        /// <summary>
        /// Replays the queue in order, so queuing an append of A and then a replace with B leaves
        /// only B. A replace empties the bundle without disposing pieces, forces the next save to
        /// rewrite everything, and drops cached expression data. Single appends pack when the
        /// static flag or the single-buffer option is set, while Multiple appends pack only with
        /// the single-buffer option. The method ends by clearing _data_transfer_in_progress even
        /// when it was set by a long transfer.
        /// </summary>
        internal void CommitCachedData()
        {
            lock (DataManager.SnapshotLock)
            {
                lock (_lock_object)
                {
                    lock (_cached_data_list)
                    {
                        foreach (KeyValuePair<object, ActionEnum> i in _cached_data_list)
                        {
                            switch (i.Value)
                            {
                                case ActionEnum.append:
                                    _dataBundle.Append((BVDataBundle)i.Key, _pack_arriving_data ||  _use_single_memory_buffer );
                                    break;
                                case ActionEnum.replace:
                                    EmptyLists();
                                    _dataBundle.Append((BVDataBundle)i.Key, _pack_arriving_data || _use_single_memory_buffer);
                                    MustSaveAllData = true;
                                    ExpressionTreeItem.DeleteCachedExpressionDataFor(this);
                                    break;
                                case ActionEnum.appendMultiple:
                                    _dataBundle.Append((AppendableDataBundle)i.Key, _use_single_memory_buffer);

                                    break;
                                case ActionEnum.replaceMultiple:
                                    EmptyLists();
                                    _dataBundle.Append((AppendableDataBundle)i.Key, _use_single_memory_buffer);
                                    MustSaveAllData = true;
                                    ExpressionTreeItem.DeleteCachedExpressionDataFor(this);
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Set even when the queue was empty.
                        HasNewUnsavedData = true;
                        _cached_data_list.Clear();

                        _data_transfer_in_progress = false;
                    }
                }
            }
        }

        /// <summary>
        /// Throws while a transfer is running. Otherwise it queues the bundle and commits it at
        /// once, unless the item is in an update sequence, in which case the bundle waits in the
        /// queue.
        /// </summary>
        public void AppendData(BVDataBundle data)
        {
            lock (DataManager.SnapshotLock)
            lock (_lock_object)
            {
                if (_data_transfer_in_progress)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.dataTransferInUse, "Attempt to append data to a data object that is already accepting a data transfer.");
                }

                AddToCachedData(data, ActionEnum.append);

                // Data with no owning dataset has no handle, so it is committed at once.
                if ((_owning_dataset == null) || !DataManager.IsPartOfUpdateSequence(this.GetHandle()))
                {
                    // While the flag is set, FreeMaximumMemory and TryToFreeMemory, which read it
                    // before taking the lock, return instead of blocking. The finally block resets
                    // the flag even if the commit throws.
                    _data_transfer_in_progress = true;
                    try
                    {
                        CommitCachedData();
                        HasNewUnsavedData = true;
                    }
                    finally
                    {
                        _data_transfer_in_progress = false;
                    }
                }
            }
        }


        /// <summary>
        /// Follows the same steps as AppendData but queues a replace. Here the flag is reset by
        /// CommitCachedData and again afterwards, with no try/finally.
        /// </summary>
        public void ReplaceData(BVDataBundle data)
        {
            lock (DataManager.SnapshotLock)
            {
                lock (_lock_object)
                {
                    if (_data_transfer_in_progress)
                    {
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.dataTransferInUse, "Attempt to replace data in a data object that is currently accepting a data transfer.");
                    }
                    AddToCachedData(data, ActionEnum.replace);

                    if (!DataManager.IsPartOfUpdateSequence(this.GetHandle()))
                    {
                        _data_transfer_in_progress = true;
                        CommitCachedData();
                        HasNewUnsavedData = true;
                        _data_transfer_in_progress = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stores only values that are Metadata and ignores everything else. Each stored value
        /// replaces any list already under that key with a one-piece list. This goes straight to
        /// the bundle: it bypasses the queue and the transfer check, and does not take
        /// SnapshotLock.
        /// </summary>
        public void AddMetadata(BVDataBundle bundle)
        {
            lock (_lock_object)
            {
                foreach (var i in bundle)
                {
                    if (i.Value is BenchVue.DataManagerShared.Metadata)
                    {
                        if (_dataBundle.ContainsKey(i.Key))
                            _dataBundle.Remove(i.Key);

                        List<BVBundleItem> l = new List<BVBundleItem>(1);
                        l.Add(i.Value);
                        _dataBundle.Add(i.Key, l);
                        HasNewUnsavedData = true;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Merges every key that has more than one piece into one piece. The first piece is cloned
        /// with the total element count of the key, the clone takes the first piece's place, and
        /// each remaining piece is appended to the clone and then removed. If any clone fails, the
        /// method returns and leaves the remaining keys unmerged.
        /// </summary>
        public void FreeMaximumMemory()
        {
            if (_data_transfer_in_progress)
                return;

            lock (_lock_object)
            {
                foreach (var kvp in _dataBundle)
                {
                    // Only lists are edited here, never the dictionary, so the enumeration over
                    // _dataBundle stays valid.
                    if (kvp.Value.LongCount() > 1)
                    {
                        BVBundleItem x = kvp.Value.First();

                        BVBundleItem new_one = null;
                        try
                        {
                            new_one = x.Clone(CountItems(kvp.Value));
                        }
                        catch (InsufficientMemoryException)
                        {
                            if (new_one != null)
                                new_one.Dispose();
                            return;
                        }
                        catch (OutOfMemoryException)
                        {
                            if (new_one != null)
                                new_one.Dispose();
                            return;
                        }
                        catch (Exception)
                        {
                            // no one cares, no harm has been done
                            return;
                        }
                        kvp.Value.Remove(x);
                        while (kvp.Value.LongCount() > 0)
                        {
                            BVBundleItem y = kvp.Value.First();
                            new_one.Append(y);
                            kvp.Value.Remove(y);
                        }
                        kvp.Value.Add(new_one);
                    }
                }
            }
        }

        /// <summary>
        /// 16 * 1024 * 1024 = 16,777,216. It is compared against NumElements * SizeOfOneElement for
        /// each piece.
        /// </summary>
        const long _largest_item_to_attempt_to_clone = 16 * 1024 * 1024;
        /// <summary>
        /// Sets the shared pack flag for all instances. For each key, it then merges at most one
        /// adjacent pair of pieces per call: the first pair in which neither piece is spooled and
        /// both are below the size limit. Example: for pieces of 20M, 1M and 2M, the first pair is
        /// skipped because the 20M piece exceeds the limit, and the 1M and 2M pieces become one 3M
        /// piece. If spooling after save is allowed and the item has been saved, the main-data
        /// pieces are then spooled.
        /// </summary>
        public void TryToFreeMemory(bool try_harder)
        {
            if (_data_transfer_in_progress)
                return;

            lock (_lock_object)
            {
                if (try_harder)
                    _pack_arriving_data = true;
                else
                    _pack_arriving_data = false;

                foreach (var kvp in _dataBundle)
                {
                    if (kvp.Value.Count > 1)
                    {
                        // A count above one means the first MoveNext always lands on a piece.
                        IEnumerator<BVBundleItem> e = kvp.Value.GetEnumerator();
                        e.MoveNext();
                        BVBundleItem prev = null;
                        BVBundleItem current = null;
                        // Advances one pair at a time while the pair cannot be merged. When the
                        // end of the list is reached, the loop exits with current set to null.
                        do
                        {
                            current = null;
                            prev = e.Current;

                            if (!e.MoveNext())
                                break;

                            current = e.Current;

                        } while ((prev.AllDataHasBeenSpooledToDisk || 
                                    current.AllDataHasBeenSpooledToDisk ||
                                prev.NumElements*prev.SizeOfOneElement >= _largest_item_to_attempt_to_clone
                                || current.NumElements * current.SizeOfOneElement >= _largest_item_to_attempt_to_clone));

                        // No pair qualified for this key.
                        if (current == null) continue;

                        BVBundleItem new_one = null;
                        try
                        {
                            // The clone is sized for both pieces and then receives the second. A
                            // failure skips only this key.
                            new_one = prev.Clone(prev.NumElements + current.NumElements);

                            new_one.Append(current);
                        }
                        catch (OutOfMemoryException)
                        {
                            if (new_one != null)
                                new_one.Dispose();
                            continue;
                        }
                        catch (Exception)
                        {
                            if (new_one != null)
                                new_one.Dispose();
                            continue;
                        }
                        // The enumerator is no longer used at this point, so the list can be
                        // edited. The merged piece goes in at prev's position, and then both
                        // originals are removed.
                        kvp.Value.Insert(kvp.Value.IndexOf(prev), new_one);
                        kvp.Value.Remove(prev);
                        kvp.Value.Remove(current);
                    }
                }

				// Spooling runs inline here, under the lock, for main-data pieces only.
				if (CanSpoolToDiskAfterDatalogIsSaved && HasBeenSavedOnce)
				{
					foreach (var x in _dataBundle.GetData())
					{
                        if (!x.AllDataHasBeenSpooledToDisk)
                        {
                            x.SpoolAllDataToDiskImmediately();
                        }
					}
				}
            }
        }

        #region Methods that allow large data to be appended in pieces
        /// <summary>
        /// Throws if a transfer is already running. Otherwise it sets the flag under the lock, then
        /// outside the lock creates a fresh incoming bundle, records whether the result will append
        /// or replace, and makes the sender the owning process.
        /// </summary>
        public bool StartLongDataTransfer(int sending_process_id, bool append)
        {
            bool ret_val = true;
            lock (_lock_object)
            {
                if (_data_transfer_in_progress)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.dataTransferInUse, "Tried to start sending data to a data object that is already in the middle of accepting data.");
                }
                if (_data_transfer_in_progress)
                {
                    ret_val = false;
                }

                _data_transfer_in_progress = true;
            }

            if (!ret_val)
                return ret_val;

            _incoming_data_bundle = new AppendableDataBundle();
            _append_incoming_data = append;
            _owning_process_id = sending_process_id;

            return ret_val;
        }

        /// <summary>
        /// Requires an active transfer. Appending with pack true folds each new value into the last
        /// piece of its key and disposes the source, so each key stays a single piece.
        /// </summary>
        public void ContinueLongDataTransfer(BVDataBundle data)
        {
            if (!_data_transfer_in_progress)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.badDataTransferSequence, "Tried to continue data transfer to a data object that isn't currently accepting data.");
            }

            // lock is not needed here because it's only going on this one thread

            //	_incoming_data have no reference to anything else yet
            //  so no one can possibly be looking at them, so no harm
            //	in appending to it without locking.

            _incoming_data_bundle.Append(data, true);
        }

        /// <summary>
        /// Queues the whole incoming bundle as one Multiple action and commits it unless the item
        /// is in an update sequence. In both cases the transfer flag is cleared afterwards.
        /// </summary>
        public void FinishLongDataTransfer()
        {
            if (!_data_transfer_in_progress)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.badDataTransferFinishSequence, "Tried to finish data transfer to a data object that isn't currently accepting data.");
            }

            lock (DataManager.SnapshotLock)
            lock (_lock_object)
            {
                AddToCachedData(_incoming_data_bundle, _append_incoming_data ? ActionEnum.appendMultiple : ActionEnum.replaceMultiple);

                if (!DataManager.IsPartOfUpdateSequence(GetHandle()))
                    CommitCachedData();

                _data_transfer_in_progress = false;
            }
        }

        /// <summary>
        /// Drops the incoming pieces and clears the flag. The owning process id set by
        /// StartLongDataTransfer is not restored.
        /// </summary>
        public void AbortLongDataTransfer()
        {
            lock (_lock_object)
            {
                if (_incoming_data_bundle != null)
                    _incoming_data_bundle.Clear();

                _incoming_data_bundle = null;
                _data_transfer_in_progress = false;
            }
        }

        #endregion

        #region Methods to return data in a form not used by internal DataManager functions
        /// <summary>
        /// No pieces gives an empty integer item. One piece is returned as it is, still shared,
        /// unless force_copy is set. Otherwise the first piece is cloned with the total count and
        /// the rest are appended, so pieces of 3 and 4 elements give one item of 7.
        /// </summary>
        private static BVBundleItem GetAllDataInOneBuffer(List<BVBundleItem> tempdata, bool force_copy = false)
        {
            if ((tempdata == null) || (tempdata.Count() == 0))
                return new BVIntArray(new AllocLengthDataType(0));

            if ((tempdata.Count() == 1) && !force_copy)
                return tempdata.First();

            BVBundleItem ret_val = tempdata.First().Clone(CountItems(tempdata));

            bool start_with_second_item = false;

            foreach (var x in tempdata)
            {
                if (start_with_second_item)
                {
                    ret_val.Append(x);
                }
                else
                {
                    // The first piece is skipped because the clone already holds it.
                    start_with_second_item = true;
                }
            }

            return ret_val;
        }

        /// <summary>
        /// Copies the piece list under the lock and merges the pieces outside it, so a long merge
        /// does not block writers. When the merge produced a new item, the lock is taken again and
        /// the live pieces that were merged are replaced by that item, but only if they have not
        /// changed. Example: a copy of [A,B] against a live list of [A,B,C] leaves the live list as
        /// [x,C].
        /// </summary>
        public BVDataItem GetJustTheData(bool force_copy = false)
        {
            AppendableDataBundle aa;
            lock (_lock_object)
            {
                aa = new AppendableDataBundle(this._dataBundle);
            }
            BVDataItem x = (BVDataItem)GetAllDataInOneBuffer(aa.GetData(), force_copy);

            // in the case where we can modify the underlying Data object,
            // go ahead and clear out later items to free memory.
            if ((aa.GetData().Count() > 1) && !force_copy)
            {
                lock (_lock_object)
                {
                    List<BVBundleItem> db = _dataBundle.GetData();
                    List<BVBundleItem> aad = aa.GetData();
                    int db_count = db.Count();
                    int aad_count = aad.Count();
                    bool one_is_a_shallow_copy_of_other = false;

                    // A live list shorter than the copy means pieces were removed or replaced, so
                    // nothing is swapped.
                    if (db_count >= aad_count)
                    {
                        // check to see if the underlying data has changed since
                        // we first did the copy for returning because we only
                        // free memory if they data has not changed (the first
                        // few data may not have changed if it's a shifting window)
                        one_is_a_shallow_copy_of_other = true;
                        for (int i = 0; i < aad_count; i++)
                        {
                            BVBundleItem l = db.ElementAt(i);
                            BVBundleItem r = aad.ElementAt(i);
                            // Reference comparison: a replace or a merge puts in new piece
                            // objects.
                            if (l != r)
                            {
                                one_is_a_shallow_copy_of_other = false;
                                break;
                            }

                            // yet another way to make sure it hasn't been modified
                            if (l.NumElements != r.NumElements)
                            {
                                one_is_a_shallow_copy_of_other = false;
                                break;
                            }
                        }
                    }

                    if (one_is_a_shallow_copy_of_other)
                    {
                        List<BVBundleItem> items_to_redo = null;
                        // Pieces added after the copy are kept, in order, behind the merged item.
                        if (db_count > aad_count)
                        {
                            items_to_redo = new List<BVBundleItem>(db_count - aad_count);

                            for (int i = aad_count; i < db_count; i++)
                            {
                                items_to_redo.Add(db.ElementAt(i));
                            }
                        }
                        // db is the live list inside _dataBundle, so clearing it changes the
                        // stored data directly.
                        db.Clear();
                        db.Add(x);
                        if (items_to_redo != null)
                            db.AddRange(items_to_redo);
                        // Otherwise, leave the items there because there
                        // are other threads out there building copies
                        // that we'd have to wait for (That's referred
                        // to in the case where x is not the first item
                        // of a bundle).  We'll try again next time.
                    }
                }
            }
            return x;
        }
     
        /// <summary>
        /// Works like GetJustTheData but for every key. A shallow copy is merged key by key outside
        /// the lock. Then, for each key whose live list still begins with the same unchanged
        /// pieces, those pieces are replaced by the merged item placed in the result.
        /// </summary>
        public BVDataBundle GetEverything(bool force_copy = false)
        {
            BVDataBundle ret_val = new BVDataBundle();

            AppendableDataBundle aa;
            lock (_lock_object)
            {
                aa = GetShallowDataSnapshot(false);
            }

            foreach (var x in aa)
            {
                ret_val.Add(x.Key, GetAllDataInOneBuffer(x.Value, force_copy));
            }

            if (!force_copy)
            {
                // in the case where we can modify the underlying Data object,
                // go ahead and clear out later items to free memory.
                lock (_lock_object)
                {
                    foreach (var kvp in aa)
                    {
                        List<BVBundleItem> db = kvp.Value;
                        List<BVBundleItem> the_other;

                        // Keys removed since the copy was taken are skipped.
                        if (_dataBundle.TryGetValue(kvp.Key, out the_other))
                        {
                            int db_count = db.Count();
                            int ao_count = the_other.Count();
                            // A single live piece was already returned as it is, so there is
                            // nothing to merge.
                            if (ao_count > 1)
                            {
                                int aad_count = db.Count();

                                bool one_is_a_shallow_copy_of_other = false;

                                if (ao_count >= aad_count)
                                {
                                    // check to see if the underlying data has changed since
                                    // we first did the copy for returning because we only
                                    // free memory if they data has not changed (the first
                                    // few data may not have changed if it's a shifting window)
                                    one_is_a_shallow_copy_of_other = true;
                                    for (int i = 0; i < aad_count; i++)
                                    {
                                        BVBundleItem l = db.ElementAt(i);
                                        BVBundleItem r = the_other.ElementAt(i);
                                        if (l != r)
                                        {
                                            one_is_a_shallow_copy_of_other = false;
                                            break;
                                        }

                                        // yet another way to make sure it hasn't been modified
                                        if (l.NumElements != r.NumElements)
                                        {
                                            one_is_a_shallow_copy_of_other = false;
                                            break;
                                        }
                                    }
                                }

                                if (one_is_a_shallow_copy_of_other)
                                {
                                    List<BVBundleItem> items_to_redo = null;
                                    if (ao_count > db_count)
                                    {
                                        items_to_redo = new List<BVBundleItem>(ao_count - db_count);

                                        for (int i = db_count; i < ao_count; i++)
                                        {
                                            items_to_redo.Add(the_other.ElementAt(i));
                                        }
                                    }

                                    the_other.Clear();
                                    // The live list now starts with the same object that the
                                    // caller receives in ret_val.
                                    the_other.Add(ret_val[kvp.Key]);
                                    if (items_to_redo != null)
                                        the_other.AddRange(items_to_redo);
                                    // Otherwise, leave the items there because there
                                    // are other threads out there building copies
                                    // that we'd have to wait for (That's referred
                                    // to in the case where x is not the first item
                                    // of a bundle).  We'll try again next time.
                                }
                            }
                        }
                    }
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Returns new lists that hold the same piece objects as the live bundle.
        /// </summary>
        internal AppendableDataBundle GetShallowDataSnapshot(bool justTheData)
        {
            AppendableDataBundle ret_val;
            lock (_lock_object)
            {
                ret_val = new AppendableDataBundle(this._dataBundle);
            }

            // Removes every key other than "BVBundleData". The enumeration restarts after each
            // removal, because removing an entry inside foreach would invalidate the enumerator.
            if (justTheData)
            {
                bool found_it;
                do
                {
                    found_it = false;
                    foreach (var kvp in ret_val)
                    {
                        if (kvp.Key != "BVBundleData")
                        {
                            ret_val.Remove(kvp.Key);
                            found_it = true;
                            break;
                        }
                    }
                } while (found_it);
            }


            return ret_val;
        }

        /// <summary>
        /// Shallow snapshot such that starting 
        /// For this to work, index_to_start_at better not include incremental appends on the
        /// normal "data" key.  If it does, it will include data previous to that on the fly.
        /// 
        /// To use this, I should only call it when I am sure that nothing is appending on the fly.
        /// For example, when there's no on the fly stuff and I have the data manager "locked"
        /// </summary>
        /// <param name="justTheData"></param>
        /// <param name="index_to_start_at"></param>
        /// <returns></returns>
        internal AppendableDataBundle GetShallowDataSnapshot(bool justTheData, long index_to_start_at)
        {
            // data_pieces is the list stored in ret_val. Removing the key below keeps this list
            // object alive, so it can be trimmed and the key re-added with a single piece.
            AppendableDataBundle ret_val = GetShallowDataSnapshot(justTheData);
            List<BVBundleItem> data_pieces = ret_val.GetData();
            if (data_pieces.Count == 0)
            {
                // we can't start at a given index, can we?
                // caller can check if size is 0 to know that something
                // went wrong in their subsequent use of this data
                // so I guess I'll return the empty list for things to be cool.
                return ret_val;
            }
            ret_val.Remove("BVBundleData");

            // first get rid of any whole treated objects that are before the start point...
            while (data_pieces.ElementAt(0).NumElements <= index_to_start_at)
            {
                // Drops whole pieces that end at or before the start point. With pieces of 100 and
                // 50 and an index of 120, the first is dropped and the index becomes 20. An index
                // of exactly 100 also drops the first piece and leaves an index of 0. If every
                // piece is dropped, the result has no main-data key.
                index_to_start_at -= data_pieces.ElementAt(0).NumElements;
                data_pieces.RemoveRange(0, 1);

                if (data_pieces.Count == 0)
                    break;
            }

            if (data_pieces.Count > 0)
            {
                // Cloning keeps the appends below from changing the shared piece.
                BVDataItem x = (BVDataItem)data_pieces.ElementAt(0).Clone();
                data_pieces.RemoveRange(0, 1);

                while (data_pieces.Count > 0)
                {
                    x.Append(data_pieces.ElementAt(0));
                    data_pieces.RemoveRange(0, 1);
                }

                // now x is the result of appending all the relevant data pieces together.

                // lastly, chop off the excess at the beginning.
                x = x.GetIndexRange(index_to_start_at, x.NumElements - 1);

                // In the example above, GetIndexRange(20, 49) leaves 30 elements.
                ret_val.Add("BVBundleData", new List<BVBundleItem>() { x });

            }

			return ret_val;
        }
				

        /// <summary>
        /// Merges each Metadata key into one item, cloning the first piece so the stored pieces are
        /// not changed. Any stored NumPoints is removed, and a fresh NumPoints built from
        /// NumDataItems is added in its place.
        /// </summary>
        public BVDataBundle GetMetadata()
        {
            BVDataBundle ret_val = new BVDataBundle();
            lock (_lock_object)
            {
                foreach (var kvp in this._dataBundle)
                {
                    if (kvp.Value.First() is BenchVue.DataManagerShared.Metadata)
                    {
                        BVBundleItem newb = kvp.Value.First().Clone();
                        for (int i = 1; i < kvp.Value.Count; i++)
                        {
                            newb.Append(kvp.Value[i]);
                        }
                        ret_val.Add(kvp.Key, newb);
                    }
                }
                if (ret_val.ContainsKey(BVBundleItem.BundleKeyForClass(typeof(BenchVue.DataManagerShared.NumPoints))))
                    ret_val.Remove(BVBundleItem.BundleKeyForClass(typeof(BenchVue.DataManagerShared.NumPoints)));

                BenchVue.DataManagerShared.NumPoints n = BenchVue.DataManagerShared.NumPoints.CreateInstance(this.NumDataItems);
                ret_val.Add(n.BundleKey, n);
            }
            return ret_val;
        }
        #endregion
#region HDF serialization implementation
        /// <summary>
        /// After a first save with no full rewrite pending, nothing is written when the size is
        /// constant or there is nothing new, but spooling is still attempted. Otherwise
        /// GetEverything merges the pieces, and the main data and metadata are appended to the
        /// existing group. If there is no main data, the item has never been saved, or the group
        /// cannot be opened, SaveToHDF5 is used instead.
        /// </summary>
        public override void AppendToHDF5(H5GroupId group)
        {
            if (HasBeenSavedOnce && !MustSaveAllData)
            {
                if (DataSizeIsConstant)
                {
                    FreeMemorySpaceIfOKToSpoolAfterSave();
                	return;
                }
                else
                {
                    // Don't save again if we haven't been asked to save again
                    if (!HasNewUnsavedData)
                    {
                        FreeMemorySpaceIfOKToSpoolAfterSave();
                        return;
                    }
                }
            }

            // Besides building the bundle to write, this also compacts the live pieces as a side
            // effect.
            BVDataBundle dbd = GetEverything();
            BVDataItem dd = dbd.GetData();
                
            H5GroupId f = null;

            try
            {
                // Without main data there is nothing to append to: SaveToHDF5 writes the empty
                // marker and the metadata anew.
                if (HasBeenSavedOnce && dd != null)
                {
					f = H5G.open(group, _name);
				}
                else
                {
                    SaveToHDF5(group);
                	return;
                }
            }
            catch(Exception)
            { 
                SaveToHDF5(group);
            	return;
            }

            try
            {
                // MustSaveAllData is passed through here and cleared only after the main dataset
                // is written.
                dd.AppendToHDF5Dataset(f, _name, MustSaveAllData);
                MustSaveAllData = false;

                foreach (var kvp in dbd)
                {
                    if (kvp.Value is BenchVue.DataManagerShared.Metadata)
                    {
                        try 
						{
							((BenchVue.DataManagerShared.Metadata)kvp.Value).SaveToHDF5Group(f, true);
						}
						catch	// don't really mind if we can't save missing Metadata correctly, just don't want an exception to go all the way
						{
						}
                    }
                }
            }
            catch (DataManagerException e)
            {
                try
                {
                    // The main dataset is deleted and the flags are reset, so the recursive call
                    // takes the SaveToHDF5 path. That path handles the group that already exists.
                    if (e.ErrorNumber == DataManagerException.ErrorNumberEnum.needToSaveEntireDataset)
                    {
						H5L.Delete(f, _name);
						HasBeenSavedOnce = false;
						HasNewUnsavedData = true;
						MustSaveAllData = true;
                        AppendToHDF5(group);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch 
                {
                    throw e;
                    // throw e will add a new entry to the stack trace, which
                    // may not be wanted here, but doing a simple "throw" would
                    // propagate the exception that we've just caught from
                    // the second call to AppendToHDF5 above, which would not be
                    // the original exception.
                }
            }
            finally
            {
                if (f != null)
                    H5G.close(f);
            }
            // Reached only after a successful append or a successful recursive save.
            HasNewUnsavedData = false;
            HasBeenSavedOnce = true;

			FreeMemorySpaceIfOKToSpoolAfterSave();
		}

        /// <summary>
        /// A snapshot passes the request up to its parent, so only the root spools its own pieces.
        /// Whether to spool is decided by the first main-data piece alone. The spooling thread then
        /// spools every unspooled piece of every key under the lock, and being a background thread
        /// it does not keep the process alive.
        /// </summary>
        private void FreeMemorySpaceIfOKToSpoolAfterSave()
        {
            if (_is_snapshot)
            {
                ((Data)_snapshot_parent).FreeMemorySpaceIfOKToSpoolAfterSave();
                return;
            }

            if (CanSpoolToDiskAfterDatalogIsSaved && !dataTransferInProgress)
            {
                if (_dataBundle.GetData().Count > 0 && !_dataBundle.GetData().First().AllDataHasBeenSpooledToDisk)
                {
					(new System.Threading.Thread(() =>
						{
							lock (_lock_object)
							{
								foreach (var x in _dataBundle)
								{
									foreach (var y in x.Value)
									{
										if (!y.AllDataHasBeenSpooledToDisk)
										{
                                            y.SpoolAllDataToDiskImmediately();
                                        }
									}
								}
							}
						}){ IsBackground = true}).Start();
                }
            }
        }
        
        /// <summary>
        /// Writes the whole item as a new group named _name. If creating the group fails, it
        /// deletes and recreates the group, and as a last resort opens the existing one. The group
        /// receives the main dataset or an empty marker, each Metadata item, the identifying
        /// attribute and three flag attributes, and the method then marks everything as saved.
        /// </summary>
        public override void SaveToHDF5(H5LocId target, bool appending = false)
        {
			BVDataBundle dbd = GetEverything();

            H5GroupId f = null;
            try
            {
                f = H5G.create(target, _name);
            }
            catch (H5GcreateException)
            {
                // In cases where you are saving to an existing datalog, this can
                // happen if the datalog was closed incorrectly or some other extreme
                // problem.  In this case, recreate with silence if you can to work
                // around the problem instead of throwing exception.
                try
                {
                    H5L.Delete(target as H5GroupId, _name);
                    f = H5G.create(target, _name);
                }
                catch
                {// fall back to opening the group that is already there
                    f = H5G.open(target, _name);
                }
            }

            BVDataItem dd = dbd.GetData();

            H5DataSetId did = null;

            if (dd == null)
            {
                // no main data for this data item, save an empty data space
                // to indicate that fact.

                H5DataSpaceId spi = null;
                H5DataTypeId	tid = null;
                try
                {
                    // A rank-0 dataspace reads back as a dimension array of length 0. The loading
                    // constructor and GetDataFromHDF5Group take that as "no main data".
                    spi = H5S.create_simple(0, new long[0]);
                    tid = H5T.copy(H5T.H5Type.NATIVE_INT);
                    try
                    {
                        did = H5D.create(f, _name, tid, spi);
                    }
                    catch (H5DcreateException)
                    {
                        // The marker dataset already exists, so it is reused.
                        did = H5D.open(f, _name);
                    }
                }
                finally
                {
                    if (spi != null)
                        H5S.close(spi);
                    if (tid != null)
                        H5T.close(tid);
                    if (did != null)
                        H5D.close(did);
                }
            }
            else
            {
                // there is main data, so save it with this function
                try
                {
                    // DataSizeIsConstant is passed on to the dataset writer together with the
                    // data.
                    did = dd.SaveToHDF5Dataset(f, _name, this.DataSizeIsConstant);
                }            
                finally
                {
				    if (did != null)
					    H5D.close(did);
                }
            }

			//	when we get here we have already saved the main data, if any

			foreach (var kvp in dbd)
           {
                if (kvp.Value is BenchVue.DataManagerShared.Metadata)
                {
                    ((BenchVue.DataManagerShared.Metadata)kvp.Value).SaveToHDF5Group(f, false);
                }
            }

            // Metadata errors propagate here, unlike in AppendToHDF5, which ignores them.
            HDF5InterfaceHelper.AddIdentifyingAttribute<Data>(f);
			HDF5InterfaceHelper.AddBooleanAttribute(f, UseSingleMemoryBufferAttribute, UseSingleMemoryBuffer);
			HDF5InterfaceHelper.AddBooleanAttribute(f, CanSpoolToDiskAfterDatalogIsSavedAttribute, CanSpoolToDiskAfterDatalogIsSaved);
			HDF5InterfaceHelper.AddBooleanAttribute(f, DataSizeIsConstantAttribute, DataSizeIsConstant);

            H5G.close(f);
            HasNewUnsavedData = false;
            HasBeenSavedOnce = true;
			MustSaveAllData = false;

			FreeMemorySpaceIfOKToSpoolAfterSave();            
		}
#endregion
#region Constructor only will be used to deserialize from file format
        /// <summary>
        /// Rebuilds an item from a group that SaveToHDF5 wrote. It reads the main dataset unless
        /// that dataset is the empty marker, reads all metadata items, reads the three flags, and
        /// stores every value as a one-piece list. The item is then marked as saved with no new
        /// data and, if allowed, spooled at once.
        /// </summary>
        public Data(H5GroupId group, Dataset ds, string name, int owning_process)
            : this(owning_process, ds, name)
        {
            H5DataSetId di = null;
            BVDataItem di_val = null;
            try
            {
                di = H5D.open(group, name);
                long[] x = H5S.getSimpleExtentDims(H5D.getSpace(di));
                if (x.Count() > 0)
                    di_val = BVDataItem.CreateItemFromHDF5Dataset(di);
            }
            finally
            {
                if (di != null)
                    H5D.close(di);
            }

            BVDataBundle found_things = BenchVue.DataManagerShared.Metadata.ReadAllMetadataItemsFromHDF5(group);

            // The second arguments match the field initializers: true, false and false.
            UseSingleMemoryBuffer = group.GetBooleanAttribute(UseSingleMemoryBufferAttribute, true);
            CanSpoolToDiskAfterDatalogIsSaved = group.GetBooleanAttribute(CanSpoolToDiskAfterDatalogIsSavedAttribute, false);
            DataSizeIsConstant = group.GetBooleanAttribute(DataSizeIsConstantAttribute, false);

            if (di_val != null)
            {
                found_things.Add(di_val);
            }
            // Nothing is appended when neither main data nor metadata was found.
            if (found_things.Count() > 0)
            {
                this._dataBundle.Append(found_things, false);
            }

            this.HasNewUnsavedData = false;
            this.HasBeenSavedOnce = true;


        	if (CanSpoolToDiskAfterDatalogIsSaved)
			{
				foreach (var x in _dataBundle.GetData())
				{
                    x.SpoolAllDataToDiskImmediately();
				}
			}
		}

		/// <summary>
		/// Reads the main dataset the same way as the loading constructor but without building a
		/// Data, and returns null for the empty marker.
		/// </summary>
		static internal BVDataItem GetDataFromHDF5Group(H5GroupId group, string name)
		{
            H5DataSetId di = null;
            BVDataItem di_val = null;
            try
            {
                di = H5D.open(group, name);
                long[] x = H5S.getSimpleExtentDims(H5D.getSpace(di));
                if (x.Count() > 0)
                    di_val = BVDataItem.CreateItemFromHDF5Dataset(di);
            }
            finally
            {
                if (di != null)
                    H5D.close(di);
            }

			return di_val;
		}
#endregion

        /// <summary>
        /// Map from bundle key to an ordered list of pieces. Copies share piece objects, and
        /// appends either add pieces or fold them into the last one.
        /// </summary>
        internal class AppendableDataBundle : Dictionary<string, List<BVBundleItem>>
        {
            public AppendableDataBundle()
            {
            }

            public AppendableDataBundle(BVDataBundle d)
            {
                this.Append(d, false);
            }

            /// <summary>
            /// Gives new lists that hold the same piece objects.
            /// </summary>
            public AppendableDataBundle(AppendableDataBundle other)
            {
                foreach (var kvp in other)
                {
                    List<BVBundleItem> nl = new List<BVBundleItem>(kvp.Value.Count());

                    foreach (var b in kvp.Value)
                    {
                        nl.Add(b);
                    }
                    this.Add(kvp.Key, nl);
                }
            }

            /// <summary>
            /// Example: with pieces of 100 and 50 elements, an index of 120 passes the first piece,
            /// becomes 20, and returns item 20 of the second piece.
            /// </summary>
            BVBundleItem ItemAtIndex(String key, long index)
            {
                List<BVBundleItem> l;
                if (!this.TryGetValue(key, out l))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.badDataKeyOnGet, "Tried to retrieve a data item with a key that doesn't exist.");
                }

                // This check against the total means the walk below never runs past the last
                // piece.
                if (index >= CountItems(l))
                {
                    throw new IndexOutOfRangeException("Tried to index into a variable's data with an index that is out of range.");
                }

                IEnumerator<BVBundleItem> e = l.GetEnumerator();
                e.MoveNext();
                while (index >= e.Current.NumElements)
                {
                    index -= e.Current.NumElements;
                    e.MoveNext();
                }

                return (e.Current).ItemAtIndex(index);
            }

            /// <summary>
            /// For an existing key, the new value is folded into the last piece and then disposed
            /// when packing is requested, when the last piece can take it without memory thrashing,
            /// or when the list already has more than 5000 pieces. Otherwise it is added as a new
            /// piece. A new key gets a one-piece list.
            /// </summary>
            public void Append(BVDataBundle d, bool pack)
            {
                foreach (string k in d.GetKeys())
                {
                    List<BVBundleItem> l;
                    if (this.TryGetValue(k, out l))
                    {
                        // add it onto the end of the bundle at that key
                        BVBundleItem appending_this = d.GetValue(k);
                        BVBundleItem lastone = l.Last();
                        if (pack 
                            || lastone.CanAcceptDataWithoutMemoryThrashing(appending_this.NumElements)  // basically just memory alignment, given we're using SingleMemoryBuffer mode
                            || l.Count() > 5000)
                        {
                            lastone.Append(appending_this);
                            appending_this.Dispose();
                        }
                        else
                        {
                            l.Add(d.GetValue(k));
                        }
                    }
                    else
                    {
                        // add a new bundle item
                        l = new List<BVBundleItem>(1);
                        l.Add(d.GetValue(k));
                        this.Add(k, l);
                    }
                }
            }


            /// <summary>
            /// With pack set, each incoming piece is appended to the last existing piece and
            /// disposed. Without it, the pieces are added and shared with d. For a new key, d's
            /// list object is adopted directly, so packing collapses that shared list to its first
            /// piece.
            /// </summary>
            public void Append(AppendableDataBundle d, bool pack)
            {
                foreach (string k in d.Keys)
                {
                    List<BVBundleItem> l;
                    if (this.TryGetValue(k, out l))
                    {
                        // add it onto the end of the bundle at that key
                        if (pack)
                        {
                            IEnumerable<BVBundleItem> ist = d.GetValueList(k);
                            foreach (BVBundleItem nk in ist)
                            {
                                l.Last().Append(nk);
                                nk.Dispose();
                            }
                        }
                        else
                        {
                            l.AddRange(d.GetValueList(k));
                        }
                    }
                    else
                    {
                        // add a new bundle item
                        l = d.GetValueList(k);
                        if (pack)
                        {
                            BVBundleItem[] a = l.ToArray();
                            if (a.Length > 1)
                            {
                                for (long i = 1; i < a.Length; i++)
                                {
                                    a[0].Append(a[i]);
                                    a[i].Dispose();
                                }
                            }
                            l.Clear();
                            l.Add(a[0]);
                        }
                        this.Add(k, l);
                    }
                }
            }

            // used for testing
            public long GetTotalElements()
            {
                // Counts every key, metadata included, not just the main data.
                long ret_val = 0;

                foreach (var x in this)
                {
                    foreach (var y in x.Value)
                    {
                        ret_val += y.NumElements;
                    }
                }

                return ret_val;
            }

            /// <summary>
            /// Each piece goes through its own GetSnapshot, and the lists are new.
            /// </summary>
            public AppendableDataBundle GetSnapshot()
            {
                AppendableDataBundle ret_val = new AppendableDataBundle();
                foreach (var kvp in this)
                {
                    List<BVBundleItem> l = new List<BVBundleItem>(kvp.Value.Count);
                    foreach (BVBundleItem bvb in kvp.Value)
                    {
                        l.Add(bvb.GetSnapshot());
                    }
                    ret_val.Add(kvp.Key, l);
                }
                return ret_val;
            }

			// used for preventing wasted work in expressions.  We may rewrite a data
			// set with the same data that it already has.  This recognizes that case.
            public bool DataIsAShallowCopyOf(AppendableDataBundle other)
            {
                // Same bundle object.
                if (this == other)
                    return true;

                List<BVBundleItem> l = this.GetData();
                List<BVBundleItem> r = other.GetData();

                if (l == r) // only possible if they are both "no data here"
                    return true;

                // Compares piece counts, not element counts. The same data split into pieces
                // differently returns false here, and ContainsTheSameDataAs then falls through to
                // its element comparison.
                if (l.LongCount() != r.LongCount())
                    return false;

                var al = l.ToArray();
                var ar = r.ToArray();

                for (long i = 0; i < l.LongCount(); i++)
                {
                    // Pieces that are the same object are accepted without further checks. Pieces
                    // that differ are compared first by count and then by content.
                    if (al[i] != ar[i])
                    {
						if (al[i].NumElements != ar[i].NumElements)
						{
							return false;
						}
						if (!al[i].EqualsOtherData(ar[i]))	// actually this is enough, but that may be cpu intensive compared to above check
						{
							return false;
						}
                    }
                }
                return true;
            }

            /// <summary>
            /// When the key is missing, this returns a new empty list that is not stored, so
            /// changes made to that list are lost.
            /// </summary>
            private List<BVBundleItem> GetValueList(string key)
            {
                List<BVBundleItem> l;
                this.TryGetValue(key, out l);
                if (l == null)
                    l = new List<BVBundleItem>(1);
                return l;
            }

            /// <summary>
            /// Behaves the same as GetValueList: a missing key gives a new, unstored empty list.
            /// </summary>
            private List<BVBundleItem> GetValue(string key)
            {
                List<BVBundleItem> l;
                this.TryGetValue(key, out l);
                if (l == null)
                    l = new List<BVBundleItem>(1);
                return l;
            }

            #region public accessors for important keys
            /// <summary>
            /// Returns the stored list itself when the main key is present.
            /// </summary>
            public List<BVBundleItem> GetData()
            {
                return GetValue("BVBundleData");
            }
            public BVDataItem GetDataAtIndex(long index)
            {
                return (BVDataItem)(ItemAtIndex("BVBundleData", index));
            }

            public List<BVBundleItem> GetUnits()
            {
                return GetValue("BVBundleUnits");
            }
            public Units GetUnitsAtIndex(long index)
            {
                return (Units)(ItemAtIndex("BVBundleUnits", index));
            }

            public List<BVBundleItem> GetAccuracy()
            {
                return GetValue("BVBundleAccuracy");
            }
            public Accuracy GetAccuracyAtIndex(long index)
            {
                return (Accuracy)(ItemAtIndex("BVBundleAccuracy", index));
            }

            public List<BVBundleItem> GetTimestamp()
            {
                return GetValue("BVBundleTimestamp");
            }
            public Timestamp GetTimestampAtIndex(long index)
            {
                return (Timestamp)(ItemAtIndex("BVBundleTimestamp", index));
            }
            public List<BVBundleItem> GetTimestampAccuracy()
            {
                return GetValue("BVBundleTimestampAccuracy");
            }
            public TimestampAccuracy GetTimestampAccuracyAtIndex(long index)
            {
                return (TimestampAccuracy)(ItemAtIndex("BVBundleTimestampAccuracy", index));
            }
            #endregion

        }
    }
}
