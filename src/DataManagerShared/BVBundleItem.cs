/*
 * Abstract base for items held in a data bundle. Each item finds its bundle and ArgMap keys from
 * the KeysAttribute on its runtime type, and the static lookups cache those keys per type. It can
 * mark itself as a snapshot of another item, and it compares by reference identity. It also has a
 * helper that opens or creates a one-dimensional HDF5 dataset sized to NumElements, falling back
 * between opening and creating when either fails. Subclasses supply the element layout, cloning,
 * ArgMap serialization and disk spooling.
 */
using System;

namespace Keysight.BenchVue.DataManagerShared
{
    public abstract class BVBundleItem : IBVBundleItemReadOnly, IDisposable
    {
        /// <summary>
        /// Reflects over the runtime type on every call, with no caching. Because inherit is true,
        /// an attribute on a base class also counts. Returns the ArgmapKey of the first
        /// KeysAttribute found, or null if the type has none.
        /// </summary>
        internal virtual string ArgMapKey
        {
            get
            {
                string bundle_argmap_key = null;

                Object[] custom_attributes = this.GetType().GetCustomAttributes(typeof(KeysAttribute), true);
                foreach (Object o in custom_attributes)
                {
                    if (o is KeysAttribute)
                    {
                        bundle_argmap_key = ((KeysAttribute)o).ArgmapKey;
                        break;
                    }
                }
                return bundle_argmap_key;
            }
        }

        /// <summary>
        /// Same lookup as ArgMapKey but returns the attribute's BundleKey, also uncached and null
        /// when no KeysAttribute exists.
        /// </summary>
        internal virtual string BundleKey
        {
            get
            {
                string bundle_argmap_key = null;

                Object[] custom_attributes = this.GetType().GetCustomAttributes(typeof(KeysAttribute), true);
                foreach (Object o in custom_attributes)
                {
                    if (o is KeysAttribute)
                    {
                        bundle_argmap_key = ((KeysAttribute)o).BundleKey;
                        break;
                    }
                }
                return bundle_argmap_key;
            }
        }

        /// <summary>
        /// Per-type caches for the static key lookups. A null result is cached too, so a type
        /// without a KeysAttribute is reflected over only once.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<System.Type, String> _argmap_key_dictionary = new System.Collections.Concurrent.ConcurrentDictionary<System.Type, String>();
        private static System.Collections.Concurrent.ConcurrentDictionary<System.Type, String> _bundle_key_dictionary = new System.Collections.Concurrent.ConcurrentDictionary<System.Type, String>();

        /// <summary>
        /// Returns the cached key if present; otherwise reflects once and stores the result. Two
        /// threads may both miss and both reflect, but they compute the same value, so it does not
        /// matter which TryAdd wins.
        /// </summary>
        internal static String ArgMapKeyForClass(System.Type t)
        {
            String key_name = null;
            if (_argmap_key_dictionary.TryGetValue(t, out key_name))
            {
                return key_name;
            }

            // GetCustomAttectutes call every time seems slow.
            Object[] custom_attributes = t.GetCustomAttributes(typeof(KeysAttribute), true);
            String bundle_argmap_key = null;
            foreach (Object o in custom_attributes)
            {
                if (o is KeysAttribute)
                {
                    bundle_argmap_key = ((KeysAttribute)o).ArgmapKey;
                    break;
                }
            }
            // TryAdd returns false if another thread stored the key first; the value returned here
            // is identical either way.
            _argmap_key_dictionary.TryAdd(t, bundle_argmap_key);
            return bundle_argmap_key;
        }
        /// <summary>
        /// Twin of ArgMapKeyForClass for the BundleKey, backed by its own cache.
        /// </summary>
        internal static String BundleKeyForClass(System.Type t)
        {
            String key_name = null;
            if (_bundle_key_dictionary.TryGetValue(t, out key_name))
            {
                return key_name;
            }
            // GetCustomAttectutes call every time seems slow.
            Object[] custom_attributes = t.GetCustomAttributes(typeof(KeysAttribute), true);
            String bundle_argmap_key = null;
            foreach (Object o in custom_attributes)
            {
                if (o is KeysAttribute)
                {
                    bundle_argmap_key = ((KeysAttribute)o).BundleKey;
                    break;
                }
            }
            _bundle_key_dictionary.TryAdd(t, bundle_argmap_key);
            return bundle_argmap_key;
        }

        private bool _is_internal_temporary_object = false;
        /// <summary>
        /// A plain flag; BVDataBundle.AddToArgMap skips items that have it set, so such items are
        /// never written into an ArgMap.
        /// </summary>
        internal bool IsInternalTemporaryObject
        {
            get
            {
                return _is_internal_temporary_object;
            }
            set
            {
                _is_internal_temporary_object = value;
            }
        }

        // May be set by snapshot only. This indicates that the object is a copy of the data (not the actual data)
        protected bool _is_snapshot = false;
        /// <summary>
        /// Element count captured at snapshot time, so later growth of the source does not change
        /// what the snapshot reports.
        /// </summary>
        protected long _snapshot_num_elements;
        protected BVBundleItem _snapshot_parent = null;
        /// <summary>
        /// Parents are flattened to the root item. If A is snapshotted into B and B into C, C's
        /// parent is A, not B.
        /// </summary>
        protected void SetSnapshotDataFrom(BVBundleItem other)
        {
            this._is_snapshot = true;
            this._snapshot_num_elements = other.NumElements;
            this._snapshot_parent = other._snapshot_parent == null ? other : other._snapshot_parent;
        }

        #region IDispose

        /// <summary>
        /// Standard dispose pattern. Dispose(bool) does nothing here, and subclasses override it to
        /// release their resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion

        #region IEquatable

        public override bool Equals(object other)
        {
            if (other is BVBundleItem)
            {
                return Equals((BVBundleItem)other);
            }
            return false;
        }

        /// <summary>
        /// Reference identity only: two distinct items holding the same data are not equal here.
        /// Content comparison is left to EqualsOtherData.
        /// </summary>
        public bool Equals(BVBundleItem obj)
        {
            if ((object)this == (object)obj) return true;
            return false;
        }

        /// <summary>
        /// Uses "is null" rather than == so the check does not recurse into this operator.
        /// </summary>
        public static bool operator ==(BVBundleItem obj1, BVBundleItem obj2)
        {
            // Exactly one side null means not equal.
            if ((obj1 is null) ^ (obj2 is null))
            {
                return false;
            }

            if ((obj1 is null) && (obj2 is null))
            {
                return true;
            }

            // Both are non-null at this point, so the comparison falls to reference equality.
            return obj1.Equals(obj2);
        }

        public static bool operator !=(BVBundleItem obj1, BVBundleItem obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Uses the object hash, which stays consistent with the reference-based Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region IBVBundleItem

        public abstract int SizeOfOneElement { get; }
        public abstract System.Type TypeOfOneElement { get; }
        public abstract long NumElements { get; }
        public abstract bool IsArray { get; }

        /// <summary>
        /// The default length argument lets callers clone without giving an allocation length.
        /// </summary>
        public abstract BVBundleItem Clone(AllocLengthDataType n = default(AllocLengthDataType));
        public abstract void Append(BVBundleItem item);
        internal abstract bool EqualsOtherData(BVBundleItem other);
        public abstract BVBundleItem ItemAtIndex(long index);
        
        #endregion

        #region HDF5

        internal abstract HDF5DotNet.H5DataTypeId GetHDF5DataType();

        /// <summary>
        /// Walks the group's links in increasing name order and compares each one to name. If
        /// listing throws, it runs an HDF5 garbage collection and then tries to open the dataset
        /// directly. If that open also throws, the exception leaves this method, because the
        /// finally block only closes the dataset.
        /// </summary>
        private bool DatasetExistsInGroup(HDF5DotNet.H5GroupId group, string name)
        {
            try
            {
                long num_links = HDF5DotNet.H5G.getInfo(group).nLinks;
                for (long i = 0; i < num_links; ++i)
                {
                    string link_name = HDF5DotNet.H5L.getNameByIndex(group, ".", HDF5DotNet.H5IndexType.NAME, HDF5DotNet.H5IterationOrder.INCREASING, i);
                    if (link_name == name)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                // Windows explorer sometimes grabs a dataset right after it was closed, which causes errors
                // for collecting information about them. Damned if I know why the dataset is still open in some
                // other process.  With opening the dataset directly for forced reporting of missing datasets, 
                // windows will try to grab it at an indeterminate time in the future.  Forcing a garbage
                // collection seems to help in some situations.
                HDF5DotNet.H5.GarbageCollect();
                HDF5DotNet.H5DataSetId dataset = null;
                bool have_dataset = false;
                try
                {
                    dataset = HDF5DotNet.H5D.open(group, name);
                    have_dataset = true;
                }
                finally
                {
                    if (dataset != null)
                    {
                        HDF5DotNet.H5D.close(dataset);
                    }
                }
                return have_dataset;
            }
        }

        /// <summary>
        /// The returned dataset and type_id are left open for the caller. need_to_create is true
        /// when a new dataset was created and false when an existing one was opened. The mismatch
        /// flag turns false only when an existing dataset already holds exactly NumElements.
        /// </summary>
        protected HDF5DotNet.H5DataSetId OpenOrCreateHDF5Dataset
            (HDF5DotNet.H5GroupId group, string name, bool appending, long chunksize, out HDF5DotNet.H5DataTypeId type_id, out bool dataset_contents_dont_match_number_of_elements, out bool need_to_create)
        {
            HDF5DotNet.H5DataSpaceId dataspace = null;
            HDF5DotNet.H5DataSetId dataset = null;
            HDF5DotNet.H5PropertyListId plid = null;
            HDF5DotNet.H5PropertyListId access_plist = null;
            HDF5DotNet.H5PropertyListId link_plist = null;
            type_id = null;

            dataset_contents_dont_match_number_of_elements = true;
            need_to_create = true;

            try
            {
                // A chunked dataset gets an unlimited maximum extent (-1) so that setExtent can
                // grow it later; an unchunked one is fixed at NumElements.
                if (chunksize > 0)
                {
                    dataspace = HDF5DotNet.H5S.create_simple(1, new long[] { this.NumElements }, new long[] { -1 });
                }
                else
                {
                    dataspace = HDF5DotNet.H5S.create_simple(1, new long[] { this.NumElements });
                }
                type_id = this.GetHDF5DataType();

                try
                {
                    if (appending && DatasetExistsInGroup(group, name))
                    {
                        dataset = HDF5DotNet.H5D.open(group, name);
                        need_to_create = false;

                        // The creation dataspace is closed before the variable is reused, because
                        // the finally block can only close the last one assigned.
                        HDF5DotNet.H5S.close(dataspace);
                        dataspace = HDF5DotNet.H5D.getSpace(dataset);
                        int curr_nelements = HDF5DotNet.H5S.getSimpleExtentNPoints(dataspace);

                        // Datasets only grow, never shrink. Example: an existing 100-element
                        // dataset with NumElements 150 is extended to 150 and the flag stays true.
                        // At 150 the flag turns false, and at 200 the dataset is left as is with
                        // the flag still true.
                        if (curr_nelements < this.NumElements)
                        {
                            HDF5DotNet.H5D.setExtent(dataset, new long[] { this.NumElements });
                        }
                        else if (curr_nelements == this.NumElements)
                        {
                            dataset_contents_dont_match_number_of_elements = false;
                        }
                    }
                    else
                    {
                        // Clearing appending sends a failed create to the open-existing branch of
                        // the catch below.
                        appending = false;
                        if (chunksize > 0)
                        {
                            plid = HDF5DotNet.H5P.create(HDF5DotNet.H5P.PropertyListClass.DATASET_CREATE);
                            link_plist = HDF5DotNet.H5P.create(HDF5DotNet.H5P.PropertyListClass.LINK_CREATE);
                            access_plist = HDF5DotNet.H5P.create(HDF5DotNet.H5P.PropertyListClass.DATASET_ACCESS);
                            HDF5DotNet.H5P.setChunk(plid, new long[] { chunksize });

                            dataset = HDF5DotNet.H5D.create(group, name, type_id, dataspace, link_plist, plid, access_plist);
                            need_to_create = true;
                        }
                        else
                        {
                            dataset = HDF5DotNet.H5D.create(group, name, type_id, dataspace);
                        }
                    }
                }
                catch
                {
                    // If opening for an append failed, it creates instead. If creating failed, for
                    // example because the name already exists, it opens the existing dataset and
                    // resizes it as above.
                    if (appending)
                    {
                        need_to_create = true;
                        if (chunksize > 0)
                        {
                            plid = HDF5DotNet.H5P.create(HDF5DotNet.H5P.PropertyListClass.DATASET_CREATE);
                            link_plist = HDF5DotNet.H5P.create(HDF5DotNet.H5P.PropertyListClass.LINK_CREATE);
                            access_plist = HDF5DotNet.H5P.create(HDF5DotNet.H5P.PropertyListClass.DATASET_ACCESS);
                            HDF5DotNet.H5P.setChunk(plid, new long[] { chunksize });

                            dataset = HDF5DotNet.H5D.create(group, name, type_id, dataspace, link_plist, plid, access_plist);
                        }
                        else
                        {
                            dataset = HDF5DotNet.H5D.create(group, name, type_id, dataspace);
                        }
                    }
                    else
                    {
                        need_to_create = false;
                        dataset = HDF5DotNet.H5D.open(group, name);

                        HDF5DotNet.H5S.close(dataspace);
                        dataspace = HDF5DotNet.H5D.getSpace(dataset);
                        int curr_nelements = HDF5DotNet.H5S.getSimpleExtentNPoints(dataspace);

                        if (curr_nelements < this.NumElements)
                        {
                            HDF5DotNet.H5D.setExtent(dataset, new long[] { this.NumElements });
                        }
                        else if (curr_nelements == this.NumElements)
                        {
                            dataset_contents_dont_match_number_of_elements = false;
                        }
                    }
                }
            }
            finally
            {
                // Only property lists and the dataspace are released here; the dataset and type_id
                // belong to the caller.
                if (plid != null) HDF5DotNet.H5P.close(plid);
                if (access_plist != null) HDF5DotNet.H5P.close(access_plist);
                if (link_plist != null) HDF5DotNet.H5P.close(link_plist);
                if (dataspace != null) HDF5DotNet.H5S.close(dataspace);
            }
            return dataset;
        }

        #endregion

        #region ArgMap

        /// <summary>
        /// The second overload writes only the elements from start_index to stop_index.
        /// </summary>
        internal abstract void AddToArgMap(Keysight.CommunicationsFabric.Protocol.ArgMap p);
        internal abstract void AddToArgMap(Keysight.CommunicationsFabric.Protocol.ArgMap p, long start_index, long stop_index);

        #endregion

        #region Backing Files
        /// <summary>
        /// Members for items whose data may be spooled to backing files on disk.
        /// </summary>
        internal abstract bool AllDataHasBeenSpooledToDisk { get; }
        internal abstract BVBundleItem GetSnapshot();
        internal abstract object GetSerializableData();
        internal abstract object GetSerializableData(long start_index, long stop_index);
        internal abstract bool CanAcceptDataWithoutMemoryThrashing(long elementsToAccept);
        internal abstract void SpoolAllDataToDiskImmediately();
        #endregion

        protected BVBundleItem()
        {
        }
    }
}
