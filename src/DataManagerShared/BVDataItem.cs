using System;
using System.Numerics;
using System.Reflection;
using System.Linq;

using Keysight.CommunicationsFabric.Protocol;

using Csh5 = HDF5DotNet.H5;
using HDF5DotNet;
using System.Runtime.InteropServices;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// An attribute to help the compiler find the type that a dataitem contains.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    class ContainedTypeAttribute : Attribute
    {
        /// <summary>
        /// Read by the generic CreateDataItem overloads to pick the subclass whose element type
        /// equals T exactly. Derived or convertible types do not match.
        /// </summary>
        Type _type;

        public ContainedTypeAttribute(Type t)
        { _type = t; }

        public Type Type
        { get { return _type; } set { _type = value; } }
    }



    /// <summary>
    /// Represents a single collection of a specific type of data (a BVBundleItem which contains data).
    /// </summary>
    public abstract class BVDataItem : BVBundleItem, IBVDataItemReadOnly
    {
        #region Constants
        /// <summary>
        /// A lower bound on capacity, not an exact size: an item built from 10 values still
        /// reserves 16384 elements.
        /// </summary>
        protected const long MIN_ELEMENTS_TO_ALLOCATE   = 16384;            // Allocation memory by blocks of 16k elements.
        /// <summary>
        /// Name of the attribute that records ArgMapKey on each saved dataset.
        /// GetDataItemTypeFromHDF5Dataset looks it up by this name, so changing it stops files
        /// saved under the old name from loading.
        /// </summary>
        protected const String HDF5ArgMapKeyAttributeName = "__BV_Data_Type_Key__";
        #endregion

        #region Abstract methods
        /// <summary>
        /// Appends another data item to this one.  (The arrays can then be accessed as if they were a single array.)
        /// </summary>
        /// <param name="item">The item to be appended to this one.</param>
        public abstract override void Append(BVBundleItem item);


        /// <summary>
        /// Appends a value from another array to this one.  (The arrays can then be accessed as if they were a single array.)
        /// </summary>
        /// <param name="index">Index of value to copy from <paramref name="item"/>.</param>
        /// <param name="item">The item to be copied from.</param>
        public abstract void Append(IBVDataItemReadOnly item, long index);


        /// <summary>
        /// Gets the value of the specified item as a Complex.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract Complex GetItemAsComplex(long n=0);


        /// <summary>
        /// Gets the value of the specified item as a double.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract double GetItemAsDouble(long n=0);


        /// <summary>
        /// Gets the value of the specified item as a float.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract float GetItemAsFloat(long n=0);


        /// <summary>
        /// Gets the value of the specified item as an int.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract int GetItemAsInt(long n=0);


        /// <summary>
        /// Gets the value of the specified item as an Int64.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract Int64 GetItemAsLong(long n=0);


        /// <summary>
        /// Gets the value of the specified item as a string.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract String GetItemAsString(long n=0);


        /// <summary>
        /// Gets the value of the specified item as a BVVariant.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract BVVariant GetItemAsVariant(long n=0);


        /// <summary>
        /// Gets the value of the specified item as a generic object.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract Object GetItemAsObject(long n=0);


        /// <summary>
        /// Gets the value of the specified item as a <see cref="MinMaxAvgDataPoint"/>.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public abstract MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n=0);


        /// <summary>
        /// Gets a subrange (subarray) of the data.
        /// </summary>
        /// <param name="start">First element to get data from.</param>
        /// <param name="stop">Last element to get data from.</param>
        /// <returns>
        /// A new <see cref="BVDataItem"/> containing data from <paramref name="start"/> to <paramref name="stop"/> inclusive.
        /// </returns>
        public abstract BVDataItem GetIndexRange(long start, long stop);


        /// <summary>
        /// Gets the data from this item.  (Does not copy the data, only returns a reference to it.)
        /// </summary>
        /// <returns>
        /// The internal data array object (The internal data array object (AutoScalingList - not necessarily an array any more)).
        /// </returns>
        internal abstract Object GetDataArrayAsObject();


        /// <summary>
        /// The HDF5 native type for the data this item holds.
        /// </summary>
        /// <returns>
        /// The H5 data type.
        /// </returns>
        internal abstract override H5DataTypeId GetHDF5DataType();


        /// <summary>
        /// Gets a value indicating whether all the data this item has ever been added to has been saved to disk.
        /// </summary>>
        internal abstract override bool AllDataHasBeenSpooledToDisk { get; }


        /// <summary>
        /// Make sure that <paramref name="elementsToAccept"/> can be allocated on the heap, without forcing any of the previously
        /// allocated blocks to be spooled to disk.
        /// </summary>
        /// <param name="elementsToAccept">
        /// The number of elements (of type T) we want to ensure can fit in memory.
        /// </param>
        /// <returns>
        /// True if there is enough RAM, false if not.
        /// </returns>
        internal abstract override bool CanAcceptDataWithoutMemoryThrashing(long elementsToAccept);


        /// <summary>
        /// Deallocates any blocks of memory owned by this item and saves all data to disk.
        /// </summary>
        internal abstract override void SpoolAllDataToDiskImmediately();


        /// <summary>
        /// Reads data from an HDF5 file into this item.
        /// </summary>
        /// <param name="dataset">HDF5 dataset to read from.</param>
        internal abstract void ReadFromHDF5Dataset(H5DataSetId dataset);

        /// <summary>
        /// Saves this item or group in an HDF5 file.
        /// </summary>
        /// <param name="target">The HDF5 file or group with which to target the dataset.</param>
        /// <param name="name">The name under which to save this item.</param>
        /// <param name="data_is_constant_size">False means the next time this dataset is saved it may be appended to.</param>
        /// <returns>
        /// The H5 dataset id.
        /// </returns>
        internal abstract H5DataSetId SaveToHDF5Dataset(H5FileOrGroupId target, String name,
                                                        bool data_is_constant_size=false,
                                                        bool IviCompatible=false);

        /// <summary>
        /// Appends this item to an existing HDF5 dataset in an HDF5 file.
        /// </summary>
        /// <param name="target">File or group containing the item to append to.</param>
        /// <param name="name">The name of the item to append to.</param>
        /// <param name="resave_completely">If true always (re)saves all data.</param>
        internal abstract void AppendToHDF5Dataset(H5FileOrGroupId target, String name, bool resave_completely);


        /// <summary>
        /// Gets a serializable version of the "data" vector.
        /// </summary>
        /// <returns>
        /// A BVDataItem containing the underlying data.
        /// </returns>
        internal abstract override Object GetSerializableData();

        /// <summary>
        /// Returns a reference to the data for this item as an AutoScalingList.  This does NOT make a copy of the data.
        /// </summary>
        /// <typeparam name="T">
        /// The type of data contained by <paramref name="this"/>.
        /// </typeparam>
        /// <returns>
        /// A reference to the data in this item as an <see cref="AutoScalingList{T}"/>.
        /// </returns>
        /// <exception cref="DataManagerException">
        /// Thrown when the data type contained by <paramref name="this"/> does not match <typeparamref name="T"/>.
        /// </exception>
        internal abstract ISpoolableDataArray<T> GetDataAsSpoolableDataArray<T>() where T : struct;


        /// <summary>
        /// Returns true if this is a numeric data item which doesn't have "unique" memory.  Doesn't
        /// count snapshot notes, auto-index items, or items (like BVMinMaxAverageArray, etc) which are
        /// calculated based on other notes.
        /// </summary>>
        internal abstract bool IsCalculatedData
        { get; }


        /// <summary>
        /// Gets a new data item with the unselected elements removed.
        /// </summary>
        /// <param name="trim_array">
        /// One flag per element; item[i] is kept if <paramref name="trim_array"/>[i] is true.
        /// </param>
        /// <returns>
        /// A new item containing only the selected indices.
        /// </returns>
        public abstract BVDataItem Trim(ISpoolableDataArray<bool> trim_array);


        /// <summary>
        /// Creates a new item of the same type as this one but with a larger initial capacity,
        /// also setting other variables (including max elements current spoolable) for optimal performance.
        /// </summary>
        /// <param name="initial_capacity">Initial capacity to set for the new item.</param>
        /// <returns>
        /// A cloned version of <paramref name="this"/> but with initial capacity of <paramref name="initial_capacity"/>.
        /// </returns>
        public abstract BVDataItem GetNewEmptyClone(long initial_capacity);


        /// <summary>
        /// Adds another item of the same type to this one.
        /// </summary>
        /// <param name="d">
        /// Item to add.
        /// </param>
        /// <returns>
        /// A new item and newly allocated array, containing the values of the added items.
        /// </returns>
        internal abstract BVDataItem AddTo(BVDataItem d);


        /// <summary>
        /// Subtracts another item from this one.
        /// </summary>
        /// <param name="d">
        /// Item to subtract.
        /// </param>
        /// <returns>
        /// A new item and newly allocated array, containing the values of the subtracted items.
        /// </returns>
        internal abstract BVDataItem Subtract(BVDataItem d);


        /// <summary>
        /// Multiplies this item by another one.
        /// </summary>
        /// <param name="d">
        /// Item to multiply by.
        /// </param>
        /// <returns>
        /// A new item and newly allocated array, containing the values of the multiplied items.
        /// </returns>
        internal abstract BVDataItem Multiply(BVDataItem d);


        /// <summary>
        /// Divides this item by another one.
        /// </summary>
        /// <param name="d">
        /// Item to divide by.
        /// </param>
        /// <returns>
        /// A new item and newly allocated array, containing the values of the divided items.
        /// </returns>
        internal abstract BVDataItem DivideBy(BVDataItem d);
        #endregion

        
        #region Methods in BVDataItem
        /// <summary>
        /// Tags a dataset with this item's ArgMapKey so that CreateItemFromHDF5Dataset can later
        /// pick the matching subclass.
        /// </summary>
        protected void AddArgmapKeyToHDF5Dataset(H5DataSetId dataset)
        {
            H5DataSpaceId   h5_dataspace        = null;
            H5DataTypeId    h5_datatype         = null;
            H5AttributeId   h5_attribute        = null;
            bool            need_to_create_attr = false;
            try
            {
                // A one-dimensional space of length 1 holds the single key string.
                h5_dataspace = H5S.create_simple(1, new long[]{ 1 });
                h5_datatype  = H5T.create(H5T.CreateClass.STRING, -1);

                try
                {
                    // If creation throws H5AcreateException, the flag is set and nothing is
                    // written, and the exception does not escape this method.
                    h5_attribute = H5A.create(dataset, HDF5ArgMapKeyAttributeName, h5_datatype, h5_dataspace);
                }
                catch (H5AcreateException)
                {
                    need_to_create_attr = true;
                }
                
                if (!need_to_create_attr)
                {
                    IntPtr[] temp = new IntPtr[1];
                    // StringToHGlobalAnsi allocates unmanaged memory outside the garbage
                    // collector. It must be released with FreeHGlobal once the write has returned.
                    temp[0] = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(ArgMapKey);
                
                    // The attribute holds one string pointer, hence an IntPtr array rather than
                    // the string itself.
                    H5A.write<IntPtr>(h5_attribute, h5_datatype, new H5Array<IntPtr>(temp));
                    
                    // Seems to need the pointer to the string to still be there after write().
                    if(temp[0] != IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(temp[0]);
                        temp[0] = IntPtr.Zero;
                    }
                    temp = null;
                }
            }
            finally
            {
                // Each handle is closed only if it was opened, since any H5 call above may throw
                // before later handles are assigned.
                if (h5_dataspace != null)
                { H5S.close(h5_dataspace); }

                if (h5_datatype != null)
                { H5T.close(h5_datatype); }

                if (h5_attribute != null)
                { H5A.close(h5_attribute); }
            }
        }



        /// <summary>
        /// Reads the key written by AddArgmapKeyToHDF5Dataset and maps it back to a concrete
        /// subclass.
        /// </summary>
        static private Type GetDataItemTypeFromHDF5Dataset(H5DataSetId dataset)
        {
            H5AttributeId   h5_attrib = H5A.openByName(dataset, ".", HDF5ArgMapKeyAttributeName);
            IntPtr[]        key_array = new IntPtr[1];

            H5Array<IntPtr> t2 = new H5Array<IntPtr>(key_array);

            H5DataTypeId    h5_datatype = H5T.create(H5T.CreateClass.STRING, -1);

            H5A.read(h5_attrib, h5_datatype, t2);
            // The attribute value arrives as a pointer, and PtrToStringAnsi copies it into a
            // managed string.
            string ret_key = Marshal.PtrToStringAnsi(key_array[0]);

            // The attribute and type handles are closed once the managed copy of the key exists.
            H5A.close(h5_attrib);
            H5T.close(h5_datatype);



            // Find the subclass of BVDataItem which has the correct key and return it

            foreach (Type dataitem_type in
                         Assembly.GetAssembly(typeof(BVDataItem)).GetLoadableTypes().
                                  Where(type => type.IsSubclassOf(typeof(BVDataItem))))
            {
                // Abstract classes and open generic definitions are skipped because Activator
                // cannot create them. The first type whose key matches wins, so keys must be
                // unique among concrete subclasses. The whole assembly is scanned on every call.
                if ((!dataitem_type.IsAbstract && !dataitem_type.IsGenericTypeDefinition) &&
                     (ret_key == ArgMapKeyForClass(dataitem_type) ))
                { return dataitem_type; }
            }


            // Null means no subclass claims the stored key.
            return null;
        }


        /// <summary>
        /// Returns null, not an exception, when the key matches no subclass.
        /// </summary>
        static internal BVDataItem CreateItemFromHDF5Dataset(H5DataSetId dataset)
        {
            Type item_type = GetDataItemTypeFromHDF5Dataset(dataset);
            if (item_type == null)
            {
                return null;
            }

            // The true argument allows a non-public parameterless constructor, such as
            // BVComplexArray's internal one. A subclass with no parameterless constructor makes
            // this throw.
            BVDataItem ret = (BVDataItem) Activator.CreateInstance(item_type, true);
        
            if(ret != null)
            {
                // The item is created first and only then filled from the dataset, so its
                // parameterless construction must not depend on the file.
                ret.ReadFromHDF5Dataset(dataset);
            }
            return ret;
        }


        internal override void AddToArgMap(ArgMap p)
        {
            // Stored under ArgMapKey, the key that the ArgMap constructor checks for.
            p.Put(ArgMapKey, this.GetSerializableData());
        }


        /// <summary>
        /// Add only a subrange of the data to an argmap.
        /// </summary>
        /// <param name="p">Argmap to add the values to.</param>
        /// <param name="start_index">Starting index.</param>
        /// <param name="stop_index">One-beyond-end index for sub-array.</param>
        internal override void AddToArgMap(ArgMap p, long start_index, long stop_index)
        {
            // Writes only the range from start_index up to stop_index under the same key, so the
            // receiver sees a shorter array of the same kind.
            p.Put(ArgMapKey, GetSerializableData(start_index, stop_index));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BVDataItem"/> class.
        /// </summary>
        /// <param name="p">Argmap used to read other properties of the class.</param>
        protected BVDataItem(ArgMap p)
        {
            // Base constructors run before subclass bodies, so a map without the key is rejected
            // before a subclass casts the stored value.
            if (!p.Contains(ArgMapKey))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ArgMap_not_initialized_with_item,
                                               "Tried to initialize a new " + this.GetType().ToString() +
                                               " from an ArgMap but there wasn't one there.");
            }
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="BVDataItem"/> class.
        /// </summary>
        protected BVDataItem()
        {
            // An item starts as its own snapshot parent.
            _snapshot_parent = this;
        }


        /// <summary>
        /// Helper method for generating an object which can be serialized via the XML serializer.
        /// </summary>
        /// <param name="start_index">Starting index of sub-array to add to argmap.</param>
        /// <param name="stop_index">One-beyond-end index of sub-array to add to argmap.</param>
        /// <returns>Object which can be serialized.</returns>
        internal override Object GetSerializableData(long start_index, long stop_index)
        {
            // Base behaviour only: non-array items throw and arrays get null. Array subclasses
            // override this to return their data.
            if (!IsArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.BVDataItem_got_range_from_non_array,
                                               "Tried to get a sub-array of a data item that isn't an array.");
            }
            
            return null;
        }

        /// <summary>
        ///     Grabs a subset of this list and returns a new <see cref="AutoScalingList{T}">list</see> of this subset.
        /// </summary>
        /// <typeparam name="T">
        ///     The underlying type of the dataset
        /// </typeparam>
        /// <param name="start">
        ///     The first value in the subset
        /// </param>
        /// <param name="stop">
        ///     The last value in the subset
        /// </param>
        /// <param name="data">The data to get a sub-array from</param>
        /// <returns>A new <see cref="AutoScalingList{T}">list</see> of T that holds the subset of this list.</returns> 
        protected ISpoolableDataArray<T> GetIndexRange<T>(
            long start, 
            long stop, 
            ISpoolableDataArray<T> data)
        {
            // no data
            if (data.LongLength == 0)
            {
                // An empty source gives an empty result whatever the bounds, never null.
                return SpoolableArrayFactory<T>.CreateWithCapacity(0);
            }

            // clean invalid references
            if (start < 0)
            {
                // Bounds are clamped rather than rejected: with 10 elements, start -3 and stop 20
                // become 0 and 9. A start at or past the end gives an empty result.
                start = 0;
            }

            // start is invalid index
            if (start >= data.LongLength)
            {
                // return empty 
                return SpoolableArrayFactory<T>.CreateWithCapacity(0);
            }

            // stop is invalid index
            if (stop >= data.LongLength)
            {
                stop = data.LongLength - 1;
            }

            // give back the whole thing
            if (start == 0 && stop == data.NumElements - 1)
            {
                // The full range returns data.Clone instead of calling GetRange. For 10 elements,
                // start 0 with stop 9 or beyond lands here.
                return data.Clone;
            }

            // do it
            return data.GetRange(start, stop);
        }

        /// <summary>
        /// Trim array. As input we have 2 arrays:
        /// 1) trim array - holds the list of true/false values for every element in the set.
        /// 2) data - holds one of multiple YData implementations
        /// It returns a new array with the data whose trim flag is true.
        /// Example:
        ///     trim_array = {T, T, F, T, F, T}
        ///     data = {2,4,8,16,32,64}
        ///     return = {2,4,16,64}
        /// </summary>
        /// <typeparam name="T">
        /// the type of the return value and the type of the data value
        /// </typeparam>
        /// <param name="trim_array">
        /// see above
        /// </param>
        /// <param name="data">
        /// see above
        /// </param>
        /// <returns>
        /// see above
        /// </returns>
        protected ISpoolableDataArray<T> Trim<T>(ISpoolableDataArray<bool> trim_array, ISpoolableDataArray<T> data)
        {
            // nothing to trim
            if (trim_array.LongLength == 0 || data.LongLength == 0)
            {
                // An empty flag array or empty data yields an empty result, not null.
                return SpoolableArrayFactory<T>.CreateWithCapacity(0);
            }

            // start by creating a new data set           
            long items = 0;

            // count the items that stay
            for (long i = 0; i < trim_array.NumElements; i++)
            {
                // The first pass counts kept elements so the result is allocated at exactly that
                // size: {T, F, T} gives capacity 2.
                if (trim_array[i])
                {
                    items++;
                }
            }

            // and initialize
            ISpoolableDataArray<T> trimmed_data = SpoolableArrayFactory<T>.CreateWithCapacity(items);

            // holds the builder index of the list
            long builder_index = 0;

            // go through the original data array
            for (long data_index = 0; data_index < data.LongLength; data_index++)
            {
                // see if this element is included or excluded
                if (trim_array[data_index])
                {
                    // save the data associated with this element
                    trimmed_data[builder_index++] = data[data_index];
                }
            }

            // Flags are read by data position, so trim_array needs at least one flag per data
            // element.
            return trimmed_data;
        }
        #endregion





        #region Static functions for creating BVDataItems.
        #region CreateDataItem
        /// <summary>
        /// Creates a new BVDataItem from an array of doubles.
        /// </summary>
        /// <param name="data">
		/// Array of doubles.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(double[] data)
        {
            return new BVDoubleArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of floats.
        /// </summary>
        /// <param name="data">
		/// Array of floats.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(float[] data)
        {
            return new BVFloatArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from an auto scaling list.
        /// </summary>
        /// <param name="data">
		/// Array of doubles.
        /// </param>
        public static BVDataItem CreateDataItem(ISpoolableDataArray<double> data)
        {
            return new BVDoubleArray(data);
        }


        /// <summary>
        /// Creates a new BVDataItem from a double.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A BVDoubleArray with a single-element array inside of it.</returns>
        public static BVDataItem CreateDataItem(double data)
        {
            return new BVDoubleArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of VarHandles.
        /// </summary>
        /// <param name="data">
		/// Array of VarHandles.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(VarHandle[] data)
        {
            return new BVVarArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from a complex number.
        /// </summary>
        /// <param name="data">
		/// A complex number.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(Complex data)
        {
            return new BVComplexArray(data);
        }


        /// <summary>
        /// Creates a new BVDataItem from an array of complex numbers.
        /// </summary>
        /// <param name="data">
		/// Array of complex numbers.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(Complex[] data)
        {
            // A one-element array takes the single-value constructor, the same path as
            // CreateDataItem(Complex). Arithmetic results of length one pass through here too.
            if (data.Length == 1)
            {
                return new BVComplexArray(data[0]);
            }
            else
            {
                return new BVComplexArray(data);
            }
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of complex numbers.
        /// </summary>
        /// <param name="data">
		/// Array of complex numbers.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(ISpoolableDataArray<Complex> data)
        {
            return new BVComplexArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from an int.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A BVIntArray with a single-element array inside of it.</returns>
        public static BVDataItem CreateDataItem(int data)
        {
            // An int argument binds here and a long one to the long overload: CreateDataItem(5)
            // gives a BVIntArray, while CreateDataItem(5L) gives a BVLongArray.
            return new BVIntArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of ints.
        /// </summary>
        /// <param name="data">
		/// Array of ints.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(int[] data)
        {
            // A one-element array goes to the single-value constructor, as CreateDataItem(int)
            // does.
            if(data.Length == 1)
            {
                return new BVIntArray(data[0]);
            }
            else
            {
                return new BVIntArray(data);
            }
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of ints.
        /// </summary>
        /// <param name="data">
		/// Array of ints.
        /// </param>
        public static BVDataItem CreateDataItem(ISpoolableDataArray<int> data)
        {
            return new BVIntArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from a long.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A BVLongArray with a single-element array inside of it.</returns>
        public static BVDataItem CreateDataItem(long data)
        {
            return new BVLongArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of longs.
        /// </summary>
        /// <param name="data">
		/// Array of longs.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(long[] data)
        {
            // A one-element array goes to the single-value constructor, as CreateDataItem(long)
            // does.
            if(data.Length == 1)
            {
                return new BVLongArray(data[0]);
            }
            else
            {
                return new BVLongArray(data);
            }
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of longs.
        /// </summary>
        /// <param name="data">Array of longs.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(ISpoolableDataArray<long> data)
        {
            return new BVLongArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from a single MinMaxAvgDataPoint.
        /// </summary>
        /// <param name="d">The data.</param>
        /// <returns>A BVMinMaxAverageArray with a single-element array inside of it.</returns>
        public static BVDataItem CreateDataItem(MinMaxAvgDataPoint d)
        {
            return new BVMinMaxAverageArray(d);
        }



        /// <summary>
        /// Creates a new BVDataItem from a single MinMaxAvgDataPoint.
        /// </summary>
        /// <param name="min">Min value.</param>
        /// <param name="max">Max value.</param>
        /// <param name="avg">Avg value.</param>
        public static BVDataItem CreateDataItem(double min, double max, double avg)
        {
            // Three int or long arguments bind to the (long, long, long) overload instead and
            // create a BVAutoIndex. Pass doubles, such as 1.0, 2.0 and 1.5, to reach this one.
            return new BVMinMaxAverageArray(min, max, avg);
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of MinMaxAverages.
        /// </summary>
        /// <param name="d">
		/// Array of MinMaxAverages.
        /// </param>
        public static BVDataItem CreateDataItem(MinMaxAvgDataPoint[] d)
        {
            return new BVMinMaxAverageArray(d);
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of MinMaxAverages.
        /// </summary>
        /// <param name="data">
		/// Array of MinMaxAverages.
        /// </param>
        public static BVDataItem CreateDataItem(ISpoolableDataArray<MinMaxAvgDataPoint> data)
        {
            return new BVMinMaxAverageArray(data);
        }



        /// <summary>
        /// Creates an auto-triggering sequence.
        /// </summary>
        /// <param name="start">Index of first element..</param>
        /// <param name="step">Change in index per unit time.</param>
        /// <param name="numElements">Total number of elements.</param>
        /// <returns>
        /// A <see cref="BVDataItem">DataItem</see> with an auto-triggering sequence.
        /// </returns>
        public static BVDataItem CreateDataItem(long start, long step, long numElements)
        {
            return new BVAutoIndex(start, step, numElements);
        }



        /// <summary>
        /// Creates a dataitem of a specific subclass determined by the array's element type.
        /// </summary>
        /// <typeparam name="T">Type of array to create.</typeparam>
        /// <param name="d">Items to set it to.  The array type must match the subclass chosen.</param>
        /// <returns>New data item wrapping buffer of type T, containing a copy of <paramref name="d"/>.</returns>
        /// <exception cref="DataManagerException">Thrown when no data item type contains <typeparamref name="T"/>.</exception>
        public static BVDataItem CreateDataItem<T>(T[] d)
        {
            // Foreach type which is a subclass of BVDataItem in this DLL
            foreach (Type dataitem_type in
                         Assembly.GetAssembly(typeof(BVDataItem)).GetLoadableTypes().
                                  Where(t => t.IsSubclassOf(typeof(BVDataItem))))
            {
                // Foreach ContainedType attribute
                foreach (object o in dataitem_type.GetCustomAttributes(typeof(ContainedTypeAttribute), false))
                {
                    // If the attribute type is the same as the type array we got passed in
                    if (((ContainedTypeAttribute)o).Type == typeof(T))
                    {
                        // Get the constructor which takes an array of that type as it's only argument
                        ConstructorInfo ci = dataitem_type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null,
                                                                          new Type[]{ typeof(T[]) }, null);
                        // The first subclass with a matching attribute and a constructor taking
                        // exactly T[] is used. Non-public constructors count, so internal ones
                        // such as BVComplexArray(Complex[]) are found. Attributes are read without
                        // inheritance, so each subclass must declare its own.
                        if (ci != null)
                        {
                            // Exceptions thrown by the constructor arrive wrapped in
                            // TargetInvocationException. Calls with a statically known Complex,
                            // int or long array bind to the non-generic overloads instead, so only
                            // this path skips their one-element special case.
                            return (BVDataItem)ci.Invoke(new object[] { d });
                        }
                    }
                }
            }

            // We don't know that type of data this is.
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.Unexpected_data_type,
                                           "Unexpected data type.");
        }



        /// <summary>
        /// Creates a dataitem of a specific subclass determined by the array's element type.
        /// </summary>
        /// <typeparam name="T">Type of array to create.</typeparam>
        /// <param name="d">Items to set it to.  The array type must match the subclass chosen.</param>
        /// <returns>New data item wrapping buffer of type T, containing a copy of <paramref name="d"/>.</returns>
        /// <exception cref="DataManagerException">Thrown when no data item type contains <typeparamref name="T"/>.</exception>
        public static BVDataItem CreateDataItem<T>(ISpoolableDataArray<T> d)
        {
            // Foreach type which is a subclass of BVDataItem in this DLL
            foreach (Type dataitem_type in
                         Assembly.GetAssembly(typeof(BVDataItem)).GetLoadableTypes().
                                  Where(t => t.IsSubclassOf(typeof(BVDataItem))))
            {
                // Foreach ContainedType attribute
                foreach (object o in dataitem_type.GetCustomAttributes(typeof(ContainedTypeAttribute), false))
                {
                    // If the attribute type is the same as the type array we got passed in
                    if (((ContainedTypeAttribute)o).Type == typeof(T))
                    {
                        // Get the constructor which takes an array of that type as it's only argument
                        ConstructorInfo ci = dataitem_type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null,
                                                                          new Type[] { typeof(SpoolableDataArray<T>) }, null);
                        // Same search as the T[] overload, but matching a constructor parameter of
                        // SpoolableDataArray<T>.
                        if (ci != null)
                        {
                            return (BVDataItem)ci.Invoke(new object[] { d });
                        }
                    }
                }
            }

            // We don't know that type of data this is.
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.Unexpected_data_type,
                                           "Unexpected data type.");
        }



        /// <summary>
        /// Creates a dataitem of a specific subclass determined by the array's element type.
        /// </summary>
        /// <typeparam name="T">Type of array to create.</typeparam>
        /// <param name="n">Number of items to create.</param>
        /// <returns>New data item wrapping buffer of type T with <paramref name="n"/> elements.</returns>
        /// <exception cref="DataManagerException">Thrown when no data item type contains <typeparamref name="T"/>.</exception>
        public static BVDataItem CreateDataItem<T>(AllocLengthDataType n)
        {
            // Foreach type which is a subclass of BVDataItem in this DLL
            foreach (Type dataitem_type in
                         Assembly.GetAssembly(typeof(BVDataItem)).GetLoadableTypes().
                                  Where(t => t.IsSubclassOf(typeof(BVDataItem))))
            {
                // Foreach ContainedType attribute
                foreach (object o in dataitem_type.GetCustomAttributes(typeof(ContainedTypeAttribute), false))
                {
                    // If the attribute type is the same as the type array we got passed in
                    if (((ContainedTypeAttribute)o).Type == typeof(T))
                    {
                        // Get the constructor which takes an allocation length as it's only argument
                        ConstructorInfo ci = dataitem_type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null,
                                                                          new Type[] { typeof(AllocLengthDataType) }, null);
                        // Same search, with a constructor taking an AllocLengthDataType, such as
                        // BVComplexArray(AllocLengthDataType).
                        if (ci != null)
                        {
                            return (BVDataItem)ci.Invoke(new object[] { n });
                        }
                    }
                }
            }

            // We don't know that type of data this is.
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.Unexpected_data_type,
                                           "Unexpected data type.");
        }



        /// <summary>
        /// Creates a new BVDataItem from a BVVariant.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A BVVariantArray with a single-element array inside of it.</returns>
        public static BVDataItem CreateDataItem(BVVariant data)
        {
            return new BVVariantArray(data);
        }



        /// <summary>
        /// Creates a new BVDataItem from an array of BVVariants.
        /// </summary>
        /// <param name="data">
		/// Array of BVVariants.
        /// </param>
        /// <returns>Appropriate BVDataItem.</returns>
        public static BVDataItem CreateDataItem(BVVariant[] data)
        {
            // A one-element array goes to the single-value constructor, as
            // CreateDataItem(BVVariant) does.
            if(data.Length == 1)
            {
                return new BVVariantArray(data[0]);
            }
            else
            {
                return new BVVariantArray(data);
            }
        }
        #endregion
        #endregion               
    }
}
