/*
 * Stores a list of trace annotation categories (id, color string, label and visibility flag) and
 * converts it between three forms: TraceAnnotationCategoryStruct items, a nested ArgMap of
 * parallel per-field arrays, and an HDF5 compound dataset. GetSerializableData writes the ArgMap
 * form that the protected ArgMap constructor reads back, and both use the same key constants.
 * GetHDF5DataType defines the compound type used by the dataset constructor and SaveToHDF5Group.
 * Its offsets must match the private hdf5struct that marshals each row. Color and label go to HDF5
 * as unmanaged ANSI string pointers, allocated before a write and freed after it.
 */
using System;
using System.Xml.Serialization;

using HDF5DotNet;
using System.Runtime.InteropServices;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Plain serializable value for one category. The constructor only assigns the four public
    /// fields.
    /// </summary>
    [Serializable]
    public struct TraceAnnotationCategoryStruct
    {
        public int ID;              // ID value linking to the corresponding trace annotation
        public bool IsVisible;       // Whether the categories should appear by default in the UI by their color
        public string Color;         // Hex string
        public string Label;         // Label name
        public TraceAnnotationCategoryStruct(int id, string color, string label, bool is_visible)
        {
            ID = id;
            Color = color;
            Label = label;
            IsVisible = is_visible;
        }
    }

    /// <summary>
    /// Category metadata kept as an array of TraceAnnotationCategoryStruct. It is created through
    /// the static CreateInstance overloads, since no constructor is public.
    /// </summary>
    [KeysAttribute("BVTraceAnnotationCategory")]         // Necessary for all metadata that are part of BVTrace bundle to format them uniquely for metadata search
    public class TraceAnnotationCategory : GenericMetaData<TraceAnnotationCategoryStruct>
    {
        /// <summary>
        /// These keys name both the ArgMap entries and the HDF5 compound members, so renaming one
        /// changes both stored formats.
        /// </summary>
        private const string _labelString = "BVTraceAnnotationCategoryLabel";
        private const string _colorString = "BVTraceAnnotationCategoryColor";
        /// <summary>
        /// Holds the same text as the category key in TraceAnnotation, so both classes name their
        /// category-id column alike.
        /// </summary>
        private const string _idString = "BVTraceAnnotationCategoryId";
        private const string _isVisibleString = "BVTraceAnnotationCategoryIsVisible";

        //*************************************************************
        // Construction
        //*************************************************************
        [System.Reflection.Obfuscation(Exclude = true)]
        public static TraceAnnotationCategory CreateInstance(TraceAnnotationCategoryStruct u) { return new TraceAnnotationCategory(u); }
        public static TraceAnnotationCategory CreateInstance(TraceAnnotationCategoryStruct[] u) { return new TraceAnnotationCategory(u); }
        public static TraceAnnotationCategory CreateInstance(int id, string color, string label, bool is_visible) { return new TraceAnnotationCategory(new TraceAnnotationCategoryStruct(id, color, label, is_visible)); }
        private TraceAnnotationCategory(TraceAnnotationCategoryStruct u) : base(u) { }
        private TraceAnnotationCategory(TraceAnnotationCategoryStruct[] u) : base(u) { }
        private TraceAnnotationCategory(TraceAnnotationCategory other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n) { }
        /// <summary>
        /// Inverse of GetSerializableData. It reads the nested map under ArgMapKey and builds one
        /// struct per index. The count comes from the id array, so the color, label and visibility
        /// arrays must be at least that long.
        /// </summary>
        protected TraceAnnotationCategory(ArgMap map)
        {
            ArgMap contents = (ArgMap)map.Get(ArgMapKey, null);
            int[] idarr = (int[])contents.Get(_idString);
            string[] colorarr = (string[])contents.Get(_colorString);
            string[] labelarr = (string[])contents.Get(_labelString);
            bool[] visiblearr = (bool[])contents.Get(_isVisibleString);

            // Capacity is set to the id count before items are assigned by index.
            _value = SpoolableArrayFactory<TraceAnnotationCategoryStruct>.CreateWithCapacity(idarr.Length);
            for(long i = 0; i < idarr.Length; i++)
            {
                TraceAnnotationCategoryStruct newitem = new TraceAnnotationCategoryStruct();
                newitem.ID = idarr[i];
                newitem.Color = colorarr[i];
                newitem.Label = labelarr[i];
                newitem.IsVisible = visiblearr[i];
                _value[i] = newitem;
            }
        }

        internal override object GetSerializableData()
        {
            return GetSerializableData(0, ArrayValue.LongLength);
        }

        /// <summary>
        /// Copies the items in [start_index, stop_index) into four zero-based parallel arrays.
        /// Example: with 4 categories and (0, 2), each array holds the fields of items 0 and 1.
        /// </summary>
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            // Both bounds must lie within the array and stop must be above start, so empty ranges
            // throw. That includes the (0, 0) range the parameterless overload passes for an empty
            // array.
            if (start_index < 0 || start_index > ArrayValue.LongLength || stop_index <= start_index || stop_index > ArrayValue.LongLength)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_VALUE, "Bad index values getting serializable data for a TraceAnnotationCategory object.");
            ArgMap totalArgMap = new ArgMap();
            ArgMap map = new ArgMap();
            int[] idarr = new int[stop_index - start_index];
            string[] colorarr = new string[stop_index - start_index];
            string[] labelarr = new string[stop_index - start_index];
            bool[] visiblearr = new bool[stop_index - start_index];
            for (long i = start_index; i < stop_index; i++)
            {
                idarr[i - start_index] = ArrayValue[i].ID;
                colorarr[i - start_index] = ArrayValue[i].Color;
                labelarr[i - start_index] = ArrayValue[i].Label;
                visiblearr[i - start_index] = ArrayValue[i].IsVisible;
            }
            map.Add(_idString, idarr);
            map.Add(_colorString, colorarr);
            map.Add(_labelString, labelarr);
            map.Add(_isVisibleString, visiblearr);
            // The per-field map is nested in an outer map, where the ArgMap constructor finds it
            // through ArgMapKey.
            totalArgMap.Add((System.Collections.IDictionary)map);
            return totalArgMap;
        }

        /// <summary>
        /// Managed mirror of one compound row. Pack = 1 leaves no padding, so color starts right
        /// after the 4-byte id, label after color, and is_visible after label. These are the
        /// offsets GetHDF5DataType uses, so the two must change together.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct hdf5struct
        {
            public int id;
            public IntPtr color;
            public IntPtr label;
            /// <summary>
            /// Stored in HDF5 as a native signed char, one byte per row.
            /// </summary>
            public bool is_visible;
        };

        /// <summary>
        /// Builds the compound row type: a native int, two variable-length string members and a
        /// signed-char flag, packed back to back. Example: if each string type is 8 bytes, the
        /// offsets are 0, 4, 12 and 20, and the size is 4 + 1 + 8 + 8 = 21.
        /// </summary>
        internal override H5DataTypeId GetHDF5DataType()
        {
            H5DataTypeId str_type1 = null, str_type2 = null, member_type = null;
            try
            {
                // Each string member gets its own string type. Both are closed in finally because
                // the compound keeps its own copies. member_type is returned open, and the caller
                // closes it.
                str_type1 = H5T.create(H5T.CreateClass.STRING, -1);
                str_type2 = H5T.create(H5T.CreateClass.STRING, -1);
                member_type = H5T.create(H5T.CreateClass.COMPOUND, sizeof(int) + sizeof(bool) + H5T.getSize(str_type1) + H5T.getSize(str_type2));
                H5T.insert(member_type, _idString, 0, H5T.H5Type.NATIVE_INT);
                H5T.insert(member_type, _colorString, 4, str_type1);
                H5T.insert(member_type, _labelString, 4 + H5T.getSize(str_type1), str_type2);
                H5T.insert(member_type, _isVisibleString, 4 + H5T.getSize(str_type1) + H5T.getSize(str_type2), H5T.H5Type.NATIVE_SCHAR);
            }
            finally
            {
                if (str_type1 != null)
                    H5T.close(str_type1); 
                if (str_type2 != null)
                    H5T.close(str_type2);
            }
            return member_type;
        }

        /// <summary>
        /// Reads every row of the dataset into hdf5struct form through the compound type, converts
        /// each row into a TraceAnnotationCategoryStruct, and stores the result as the spoolable
        /// array.
        /// </summary>
        internal TraceAnnotationCategory(H5DataSetId target)
        {
            H5DataTypeId member_type = null;
            H5DataSpaceId file_space_id = null;
            try
            {
                file_space_id = H5D.getSpace(target); // file_space
                member_type = GetHDF5DataType();
                // The point count of the whole dataspace sizes both buffers.
                int total_len = H5S.getSimpleExtentNPoints(file_space_id);
                TraceAnnotationCategoryStruct[] local_copy = new TraceAnnotationCategoryStruct[total_len];
                hdf5struct[] hdf5_closer_copy = new hdf5struct[total_len];
                H5Array<hdf5struct> reorganizer = new H5Array<hdf5struct>(hdf5_closer_copy);
                H5D.read(target, member_type, reorganizer); // We make reorganizer to assure that the return value is an H5Array.  If we passed hdf5_closer_copy directly, we would get back an hdf5struct[]
                for (int i = 0; i < total_len; i++)
                {
                    local_copy[i].ID = hdf5_closer_copy[i].id;
                    // Color and label are copied out of the unmanaged strings produced by the
                    // read.
                    local_copy[i].Color = Marshal.PtrToStringAnsi(hdf5_closer_copy[i].color);
                    local_copy[i].Label = Marshal.PtrToStringAnsi(hdf5_closer_copy[i].label);
                    local_copy[i].IsVisible = hdf5_closer_copy[i].is_visible;
                }
                _value = SpoolableArrayFactory<TraceAnnotationCategoryStruct>.CreateWithData(local_copy, -1);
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
        /// Rewrites the whole array only when the dataset was just created or a full save is
        /// pending. Otherwise it only opens and closes the dataset.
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
                        local_copy[i].id = ArrayValue[i].ID;
                        // Both strings are copied into unmanaged ANSI memory so their pointers
                        // stay valid through H5D.write.
                        local_copy[i].color = Marshal.StringToHGlobalAnsi(ArrayValue[i].Color);
                        local_copy[i].label = Marshal.StringToHGlobalAnsi(ArrayValue[i].Label);
                        local_copy[i].is_visible = ArrayValue[i].IsVisible;
                    }
                    H5D.write(file_dataset, member_type, new H5Array<hdf5struct>(local_copy));
                    // Free strings

                    for (long i = 0; i < NumElements; i++)
                    {
                        // Each string is freed separately after the write, and its pointer is
                        // reset to zero.
                        if (local_copy[i].color != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(local_copy[i].color);
                            local_copy[i].color = IntPtr.Zero;
                        }
                        if (local_copy[i].label != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(local_copy[i].label);
                            local_copy[i].label = IntPtr.Zero;
                        }
                    }
                    // Clearing the flag makes later saves skip the write until the flag is set
                    // again.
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
