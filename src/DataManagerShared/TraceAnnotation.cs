/*
 * Stores a list of trace annotations (id, category id, note, data index and last-edit timestamp)
 * and converts it between three forms: TraceAnnotationStruct items in a spoolable array, a nested
 * ArgMap of parallel per-field arrays, and an HDF5 compound dataset. GetSerializableData writes
 * the ArgMap form that the protected ArgMap constructor reads back, and both rely on Timestamp for
 * the timestamp column. GetHDF5DataType builds the compound type used by both the dataset
 * constructor and SaveToHDF5Group. Its member offsets must match the private hdf5struct that
 * marshals each row. Notes cross into HDF5 as unmanaged ANSI string pointers.
 */
using System;
using System.Xml.Serialization;

using HDF5DotNet;
using System.Runtime.InteropServices;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Annotation metadata kept as an array of TraceAnnotationStruct. Callers create it through the
    /// static CreateInstance overloads, because no constructor here is public.
    /// </summary>
    [KeysAttribute("BVTraceAnnotation")]         // Necessary for all metadata that are part of BVTrace bundle to format them uniquely for metadata search
    public class TraceAnnotation : GenericMetaData<TraceAnnotationStruct>
    {
        /// <summary>
        /// Each key names both an ArgMap entry and an HDF5 compound member, so renaming one changes
        /// both stored formats. _catString holds the same text as the id key in
        /// TraceAnnotationCategory.
        /// </summary>
        private const string _noteString = "BVTraceAnnotationNote";
        private const string _dataIndexString = "BVTraceAnnotationDataIndex";
        private const string _idString = "BVTraceAnnotationId";
        private const string _catString = "BVTraceAnnotationCategoryId";
        /// <summary>
        /// Used only as the HDF5 member name. In the ArgMap form, timestamps are stored through
        /// Timestamp.AddToArgMap instead.
        /// </summary>
        private const string _lastEditString = "BVTraceAnnotationLastEditTime";

        //*************************************************************
        // Construction
        //*************************************************************
        [System.Reflection.Obfuscation(Exclude = true)]
        public static TraceAnnotation CreateInstance(TraceAnnotationStruct u) { return new TraceAnnotation(u); }
        public static TraceAnnotation CreateInstance(TraceAnnotationStruct[] u) { return new TraceAnnotation(u); }
        public static TraceAnnotation CreateInstance(int id, int category_id, string note, long index, Timestamp.TimestampSingle last_edit) { return new TraceAnnotation(new TraceAnnotationStruct(id, category_id, note, index, last_edit)); }
        public static TraceAnnotation CreateInstance(int id, int category_id, string note, long index, DateTime last_edit) { return new TraceAnnotation(new TraceAnnotationStruct(id, category_id, note, index, last_edit)); }
        private TraceAnnotation(TraceAnnotationStruct u) : base(u) { }
        private TraceAnnotation(TraceAnnotationStruct[] u) : base(u) { }
        private TraceAnnotation(TraceAnnotation other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n) { }
        /// <summary>
        /// Rebuilds the items from the layout GetSerializableData writes: one array per field
        /// inside the nested map under ArgMapKey, all read at the same index. The count comes from
        /// the note array, so the other arrays must be at least that long.
        /// </summary>
        protected TraceAnnotation(ArgMap map)
        {
            ArgMap contents = (ArgMap)map.Get(ArgMapKey, null);
            string[] notearr = (string[])contents.Get(_noteString);
            long[] dataindexarr = (long[])contents.Get(_dataIndexString);
            int[] idarr = (int[])contents.Get(_idString);
            int[] catarr = (int[])contents.Get(_catString);
            // Timestamps are not stored under _lastEditString. Timestamp reads back the column
            // that AddToArgMap wrote into this same nested map.
            Timestamp times = Timestamp.GetFromArgMap(contents);
            _value = SpoolableArrayFactory<TraceAnnotationStruct>.CreateWithCapacity(notearr.Length);
            for (long i = 0; i < notearr.Length; i++)
            {
                TraceAnnotationStruct newitem = new TraceAnnotationStruct();
                newitem.Note = notearr[i];
                newitem.DataIndex = dataindexarr[i];
                newitem.Id = idarr[i];
                newitem.CategoryId = catarr[i];
                // ItemAtIndex returns an object. It is cast back to TimestampSingle, the element
                // type that Timestamp.CreateInstance received on save.
                newitem.LastEdit = (Timestamp.TimestampSingle)times.ItemAtIndex(i);
                _value[i] = newitem;
            }
        }

        internal override object GetSerializableData()
        {
            return GetSerializableData(0, ArrayValue.LongLength);
        }

        /// <summary>
        /// Copies the items in [start_index, stop_index) into zero-based parallel arrays, one per
        /// field. Example: with 5 items and (1, 4), each array gets 3 entries, taken from items 1,
        /// 2 and 3.
        /// </summary>
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            // Stop must be above start, and neither may pass the length, so any zero-item range
            // throws. With an empty array, the parameterless overload asks for (0, 0) and throws
            // as well.
            if (start_index < 0 || start_index > ArrayValue.LongLength || stop_index <= start_index || stop_index > ArrayValue.LongLength)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_VALUE, "Bad index values getting serializable data for a TraceAnnotation object.");
            ArgMap totalArgMap = new ArgMap();
            ArgMap map = new ArgMap();
            long[] dataindexarr = new long[stop_index - start_index];
            string[] notearr = new string[stop_index - start_index];
            int[] idarr = new int[stop_index - start_index];
            int[] catarr = new int[stop_index - start_index];
            Timestamp.TimestampSingle[] arr = new Timestamp.TimestampSingle[stop_index - start_index];
            for (long i = start_index; i < stop_index; i++)
            {
                dataindexarr[i - start_index] = ArrayValue[i].DataIndex;
                notearr[i - start_index] = ArrayValue[i].Note;
                idarr[i - start_index] = ArrayValue[i].Id;
                catarr[i - start_index] = ArrayValue[i].CategoryId;
                arr[i - start_index] = ArrayValue[i].LastEdit;
            }
            map.Add(_noteString, notearr);
            map.Add(_dataIndexString, dataindexarr);
            map.Add(_idString, idarr);
            map.Add(_catString, catarr);
            // Timestamps go into the same nested map under Timestamp's own keys, where
            // Timestamp.GetFromArgMap finds them on load.
            Timestamp.CreateInstance(arr).AddToArgMap(map);
            // The per-field map is nested inside the returned outer map. The ArgMap constructor
            // reads it back through map.Get(ArgMapKey).
            totalArgMap.Add((System.Collections.IDictionary)map);
            return totalArgMap;
        }

        /// <summary>
        /// Managed mirror of one compound row. Sequential layout with Pack = 2 puts id, cat, index
        /// and time at 0, 4, 8 and 16, the same offsets GetHDF5DataType passes to H5T.insert, with
        /// note right after time. A change here needs the matching change there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct hdf5struct
        {
            public int id;
            public int cat;
            public long index;
            public Timestamp.timestamp_struct time;
            /// <summary>
            /// Pointer to an ANSI string, matching the variable-length string member. It is filled
            /// by StringToHGlobalAnsi on save and read with PtrToStringAnsi on load.
            /// </summary>
            public IntPtr note;
        };

        /// <summary>
        /// The size sums two ints, a long, the timestamp type and the string type. A length of -1
        /// makes a variable-length string type. The temporary types are closed in finally because
        /// the compound keeps its own copies of inserted members. member_type is returned open, and
        /// the caller closes it, as both the dataset constructor and SaveToHDF5Group do.
        /// </summary>
        internal override H5DataTypeId GetHDF5DataType()
        {
            H5DataTypeId str_type = null, time_type = null, member_type = null;
            try
            {
                str_type = H5T.create(H5T.CreateClass.STRING, -1);
                time_type = Timestamp.GetHDF5DataTypeForClass();
                member_type = H5T.create(H5T.CreateClass.COMPOUND, sizeof(int) + sizeof(int) + sizeof(long) + H5T.getSize(str_type) + H5T.getSize(time_type));
                H5T.insert(member_type, _idString, 0, H5T.H5Type.NATIVE_INT);
                H5T.insert(member_type, _catString, 4, H5T.H5Type.NATIVE_INT);
                H5T.insert(member_type, _dataIndexString, 8, H5T.H5Type.NATIVE_LONG);
                // The timestamp follows the long at offset 16, and the note follows the timestamp,
                // so the note offset tracks the timestamp type size.
                H5T.insert(member_type, _lastEditString, 16, time_type);
                H5T.insert(member_type, _noteString, 16 + H5T.getSize(time_type), str_type);
            }
            finally
            {
                if (time_type != null)
                    H5T.close(time_type);
                if (str_type != null)
                    H5T.close(str_type);
            }
            return member_type;
        }

        /// <summary>
        /// Reads every row of the dataset into hdf5struct form through the compound type, then
        /// converts each row into a TraceAnnotationStruct and stores the result as the spoolable
        /// array.
        /// </summary>
        internal TraceAnnotation(H5DataSetId target)
        {
            H5DataTypeId member_type = null;
            H5DataSpaceId file_space_id = null;
            try
            {
                file_space_id = H5D.getSpace(target); // file_space
                member_type = GetHDF5DataType();
                // Number of points across the whole dataspace; it sizes both buffers.
                int total_len = H5S.getSimpleExtentNPoints(file_space_id);
                TraceAnnotationStruct[] local_copy = new TraceAnnotationStruct[total_len];
                hdf5struct[] hdf5_closer_copy = new hdf5struct[total_len];
                H5Array<hdf5struct> reorganizer = new H5Array<hdf5struct>(hdf5_closer_copy);
                H5D.read(target, member_type, reorganizer); // We make reorganizer to assure that the return value is an H5Array.  If we passed hdf5_closer_copy directly, we would get back an hdf5struct[]
                for (int i = 0; i < total_len; i++)
                {
                    local_copy[i].Id = hdf5_closer_copy[i].id;
                    local_copy[i].CategoryId = hdf5_closer_copy[i].cat;
                    local_copy[i].DataIndex = hdf5_closer_copy[i].index;
                    // Rebuilds the timestamp from the stored seconds and nanoseconds.
                    local_copy[i].LastEdit = new Timestamp.TimestampSingle(hdf5_closer_copy[i].time.sec, hdf5_closer_copy[i].time.nsec);
                    local_copy[i].Note = Marshal.PtrToStringAnsi(hdf5_closer_copy[i].note);
                }
                _value = SpoolableArrayFactory<TraceAnnotationStruct>.CreateWithData(local_copy, -1);
            }
            finally
            {
                if (file_space_id != null)
                    H5S.close(file_space_id);
                if (member_type != null)
                    H5T.close(member_type);
            }
        }

        /// <summary>
        /// Writes the whole array only when the dataset was just created or a full save is pending.
        /// Otherwise the call only opens and closes the dataset.
        /// </summary>
        internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
        {
            H5DataTypeId member_type = null;
            H5DataSetId file_dataset = null;
            try
            {
                file_dataset = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128, out member_type, out bool create_mmu, out bool attach_chunked);
                if (create_mmu || _must_save_data_completely)
                {
                    // Copy elements from the full data set into a local copy of appropriate HDF5 format.
                    hdf5struct[] local_copy = new hdf5struct[NumElements];
                    for (long i = 0; i < NumElements; i++)
                    {
                        local_copy[i].id = ArrayValue[i].Id;
                        local_copy[i].cat = ArrayValue[i].CategoryId;
                        local_copy[i].index = ArrayValue[i].DataIndex;
                        local_copy[i].time = ArrayValue[i].LastEdit._timestamp;
                        // Each note is copied into unmanaged memory so its pointer stays valid
                        // while H5D.write reads it.
                        local_copy[i].note = Marshal.StringToHGlobalAnsi(ArrayValue[i].Note);
                    }
                    H5D.write(file_dataset, member_type, new H5Array<hdf5struct>(local_copy));
                    // Free strings

                    for (long i = 0; i < NumElements; i++)
                        if (local_copy[i].note != IntPtr.Zero)
                        {
                            // The unmanaged copies are freed once the write returns, and each
                            // pointer is reset to zero so local_copy holds no pointer to freed
                            // memory.
                            Marshal.FreeHGlobal(local_copy[i].note);
                            local_copy[i].note = IntPtr.Zero;
                        }
                    // Clearing the flag makes later saves skip the full write until the flag is
                    // set again.
                    _must_save_data_completely = false;
                }
            }
            finally
            {
                if (member_type != null)
                    H5T.close(member_type);
                if (file_dataset != null)
                    H5D.close(file_dataset);
            }
        }
    }
}
