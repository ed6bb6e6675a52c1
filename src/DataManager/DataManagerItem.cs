using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HDF5DotNet;
using Keysight.BenchVue.DataManager.HDF5Interface;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// Base of the items a dataset holds (Data and Variable): snapshot state, save state and the
    /// HDF5 identifier of each item type.
    /// </summary>
    public abstract class DataManagerItem : IHDF5Interface
    {
        /// <summary>
        /// HDF5 identifier -> item type, read from the HDF5Identifier attributes of the item types.
        /// </summary>
        internal static readonly Dictionary<string, Type> DataManagerItemInfo = ItemTypes()
            .SelectMany(t => t.GetCustomAttributes(typeof(HDF5IdentifierAttribute), false).Cast<HDF5IdentifierAttribute>()
                .Select(a => new KeyValuePair<string, Type>(a.Identifier, t)))
            .ToDictionary(x => x.Key, x => x.Value);

        private static IEnumerable<Type> ItemTypes()
        {
            Type[] types;
            try { types = typeof(DataManagerItem).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }
            return types.Where(t => t != null && typeof(DataManagerItem).IsAssignableFrom(t));
        }

        protected bool _is_snapshot;
        protected DataManagerItem _snapshot_parent;
        private bool _has_new_unsaved_data;
        private bool _has_been_saved_once;

        internal bool IsSnapshot { get { return _is_snapshot; } }

        /// <summary>
        /// Set on a snapshot, the flags are set on the items it was taken from as well, so the live
        /// item knows what a save of its snapshot wrote.
        /// </summary>
        internal bool HasNewUnsavedData
        {
            get { return _has_new_unsaved_data; }
            set { _has_new_unsaved_data = value; if (_is_snapshot) _snapshot_parent.HasNewUnsavedData = value; }
        }

        internal bool HasBeenSavedOnce
        {
            get { return _has_been_saved_once; }
            set { _has_been_saved_once = value; if (_is_snapshot) _snapshot_parent.HasBeenSavedOnce = value; }
        }

        /// <summary>
        /// Marks this item as a snapshot of other and takes over other's save state.
        /// </summary>
        internal void SetSnapshotDataFrom(DataManagerItem other)
        {
            _is_snapshot = true;
            _snapshot_parent = other;
            _has_new_unsaved_data = other._has_new_unsaved_data;
            _has_been_saved_once = other._has_been_saved_once;
        }

        internal abstract DataManagerItem GetSnapshot();
        internal abstract DataManagerItem GetSnapshot(long index_to_start_incremental_copy);
        public abstract void AppendToHDF5(H5GroupId group);
        public abstract void SaveToHDF5(H5LocId target, bool appending = false);
    }
}
