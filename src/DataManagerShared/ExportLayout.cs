/*
 * Keeps an ordered list of export-type and document-layout pairs as one bundle metadata item, and
 * moves that list between memory, ArgMap form and an HDF5 dataset. Pairs arrive through the
 * factory methods, Add or Append, and GetDocumentLayout returns the document of the first pair
 * whose export type matches. When serialized, each pair becomes an ArgMap entry keyed by the
 * export type's name, with the document's own ArgMap as its value. When read back, the code walks
 * the enum's values and rebuilds a document for each name it finds. In HDF5 the encoded map is a
 * single byte dataset named ArgMapKey, and the reader looks for the layouts under
 * _exportLayoutKey.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Tuple equality compares items with Equals, and BVDocument equality is reference identity. So
    /// two pairs match only when their export types are equal and they hold the very same document
    /// object.
    /// </summary>
    public class ExportTypeToExportLayoutTuple : Tuple<FileExportTypeEnum, BVDocument>
    {
        public ExportTypeToExportLayoutTuple(FileExportTypeEnum exportType, BVDocument documentLayout) : base(exportType, documentLayout) { }
    }

    [Keys(" BVExportlayoutMetadata")]
    public class ExportLayout : Metadata
    {
        protected const string _exportLayoutKey = " BVExportlayoutMetadata";

        /// <summary>
        /// Pairs are kept in insertion order, and the same export type may appear more than once.
        /// </summary>
        private List<ExportTypeToExportLayoutTuple> _documentLayouts;
        public static ExportLayout CreateInstance()
        {
            return new ExportLayout();
        }
        public static ExportLayout CreateInstance(FileExportTypeEnum exportType, BVDocument documentLayout)
        {
            return new ExportLayout(exportType, documentLayout);
        }
        internal static ExportLayout CreateInstance(ExportTypeToExportLayoutTuple val)
        {
            return new ExportLayout(val.Item1, val.Item2);
        }
        internal static ExportLayout CreateInstance(List<ExportTypeToExportLayoutTuple> val)
        {
            return new ExportLayout(val);
        }
        /// <summary>
        /// Stores the caller's list itself, so later changes to that list show up in this item;
        /// Clone passes a newly built list instead.
        /// </summary>
        internal ExportLayout(List<ExportTypeToExportLayoutTuple> val)
        {
            _documentLayouts = val;
        }
        protected ExportLayout()
        {
            _documentLayouts = new List<ExportTypeToExportLayoutTuple>();
        }
        internal ExportLayout(FileExportTypeEnum exportType, BVDocument documentLayout) : this()
        {
            _documentLayouts.Add(new ExportTypeToExportLayoutTuple(exportType, documentLayout));
        }

        /// <summary>
        /// Visits the enum values in Enum.GetValues order, not the map's order, and skips map keys
        /// that are not enum names. If a nested map names no type, CreateInstance returns null and
        /// a null document is stored for that export type.
        /// </summary>
        private void ReadDataFromArgMap(ArgMap p)
        {
            var values = Enum.GetValues(typeof(FileExportTypeEnum));
            for (int i = 0; i < values.Length; i++)
            {
                FileExportTypeEnum exportType = (FileExportTypeEnum)values.GetValue(i);
                if (p.ContainsKey(exportType.ToString()))
                {
                    BVDocument doc = (BVDocument)LayoutElement.CreateInstance(p.GetArgMap(exportType.ToString()));
                    _documentLayouts.Add(new ExportTypeToExportLayoutTuple(exportType, doc));
                }
            }
        }

        /// <summary>
        /// The layouts sit one level down, under _exportLayoutKey, not at the top of p.
        /// </summary>
        protected ExportLayout(ArgMap p) : this()
        {
            ArgMap payload = p.GetArgMap(_exportLayoutKey);
            ReadDataFromArgMap(payload);
        }

        public List<ExportTypeToExportLayoutTuple> Value { get { return _documentLayouts; } }
        public override long NumElements { get { return _documentLayouts.Count(); } }
        public override int SizeOfOneElement { get { return 80; } }
        public override Type TypeOfOneElement { get { return typeof(ExportTypeToExportLayoutTuple); } }

        /// <summary>
        /// Two or more pairs count as an array; zero or one pair does not.
        /// </summary>
        public override bool IsArray { get { return _documentLayouts.Count() > 1; } }

        /// <summary>
        /// Returns a new single-pair ExportLayout that shares the stored BVDocument. With 2 pairs,
        /// index 2 throws kIndexOutOfBounds.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index)
        {
            if (index >= _documentLayouts.Count())
                throw new DataManagerShared.DataManagerException(DataManagerShared.DataManagerException.ErrorNumberEnum.kIndexOutOfBounds, "Index is out of bounds");
            var value = _documentLayouts.ElementAt((int)index);
            return new ExportLayout(value.Item1, value.Item2);
        }

        /// <summary>
        /// The snapshot gets its own list but refers to the same document objects;
        /// SetSnapshotDataFrom then runs with this instance as the source.
        /// </summary>
        internal override BVBundleItem GetSnapshot()
        {
            var snapshot = Clone();
            ((ExportLayout)snapshot).SetSnapshotDataFrom(this);
            return snapshot;
        }

        /// <summary>
        /// Shallow copy: the new list holds the same tuple and document references as this one.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new ExportLayout(new List<ExportTypeToExportLayoutTuple>(_documentLayouts));
        }

        /// <summary>
        /// Adds the other layout's pairs after these ones without merging. If an export type
        /// appears twice, GetDocumentLayout still returns the earlier pair's document.
        /// </summary>
        public override void Append(BVBundleItem item)
        {
            if (item as ExportLayout == null)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.kMismatchDataBlockTypes, "Tried to append something that's not a ExportLayout object onto a ExportLayout object.");
            _documentLayouts.AddRange((item as ExportLayout)._documentLayouts);
        }
        public void Add(ExportTypeToExportLayoutTuple docLayout)
        {
            _documentLayouts.Add(docLayout);
        }

        /// <summary>
        /// Linear search that stops at the first match; returns null when no pair has that export
        /// type.
        /// </summary>
        public BVDocument GetDocumentLayout(FileExportTypeEnum exportType)
        {
            BVDocument docLayout = null;
            foreach (ExportTypeToExportLayoutTuple docTuple in _documentLayouts)
            {                
                if (docTuple.Item1 == exportType)
                {
                    docLayout = docTuple.Item2;
                    break;
                }
            }
            return docLayout;
        }
        /// <summary>
        /// Uses the same upper-bound check as ItemAtIndex, but returns the stored pair itself
        /// rather than a wrapping ExportLayout.
        /// </summary>
        public ExportTypeToExportLayoutTuple this[int index]
        {
            get
            {
                if (index >= NumElements)
                    throw new DataManagerShared.DataManagerException(DataManagerShared.DataManagerException.ErrorNumberEnum.kIndexOutOfBounds, "Index is out of bounds");

                return _documentLayouts.ElementAt(index);
            }
        }

        /// <summary>
        /// Order is ignored: the counts must match and each of the other item's pairs must be found
        /// here. Containment is checked in one direction only, so with duplicates, [A, A, B] and
        /// [A, B, B] count as equal.
        /// </summary>
        internal override bool EqualsOtherData(BVBundleItem other)
        {
            if (!(other is ExportLayout))
                return false;
            if (_documentLayouts.Count() != ((ExportLayout)other)._documentLayouts.Count())
                return false;
            foreach (var docTuple in ((ExportLayout)other)._documentLayouts)
            {
                if (!_documentLayouts.Contains(docTuple))
                    return false;
            }
            return true;
        }

        internal override object GetSerializableData()
        {
            // Covers indices 0 to Count-1 inclusive; for an empty list the range is 0 to -1, which
            // yields an empty map.
            return GetSerializableData(0, _documentLayouts.Count() - 1);
        }
        /// <summary>
        /// Both bounds are inclusive. With 3 pairs, start 1 and stop 2 emit the second and third
        /// pairs, each keyed by its export type's name.
        /// </summary>
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            var map = new ArgMap();
            int i = 0;
            int j = 0;
            foreach (var docTuple in _documentLayouts)
            {
                if (i >= start_index && i <= stop_index)
                {
                    var exportType = docTuple.Item1;
                    var doc = docTuple.Item2;
                    map.Add(exportType.ToString(), doc.ToArgMap());
                    j++;
                }
                i++;
            }
            return map;
        }

        /// <summary>
        /// Each call returns a new copy of the type, which the caller must close with H5T.close, as
        /// both HDF5 methods here do.
        /// </summary>
        internal override HDF5DotNet.H5DataTypeId GetHDF5DataType()
        {
            return H5T.copy(H5T.H5Type.NATIVE_CHAR);
        }
        /// <summary>
        /// Reads the whole dataset as bytes, decodes them with LxiBinaryObjectCoder into an ArgMap,
        /// and loads the layouts from its _exportLayoutKey entry. The dataspace and type are closed
        /// in finally even when decoding throws; the dataset handle stays with the caller.
        /// </summary>
        internal ExportLayout(HDF5DotNet.H5DataSetId dataset) : this()
        {
            H5DataSpaceId space_id = null;
            H5DataTypeId type_id = null;
            _documentLayouts = new List<ExportTypeToExportLayoutTuple>();

            try
            {
                space_id = H5D.getSpace(dataset);
                long num_data_points = H5S.getSimpleExtentNPoints(space_id);
                type_id = GetHDF5DataType();
                // One byte per data point, matching the one-dimensional byte dataset that
                // SaveToHDF5Group writes.
                byte[] data = new byte[num_data_points];
                H5D.read<byte>(dataset, type_id, new H5Array<byte>(data));
                var data_arg_map = LxiBinaryObjectCoder.ArgMapFromBytes(data);
                ReadDataFromArgMap(data_arg_map.GetArgMap(_exportLayoutKey));
            }

            finally
            {
                if (space_id != null)
                    H5S.close(space_id);

                if (type_id != null)
                    H5T.close(type_id);
            }

        }

        /// <summary>
        /// Encodes this item to an ArgMap and then to bytes, and writes them to the dataset named
        /// ArgMapKey, creating it when absent.
        /// </summary>
        internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
        {
            H5DataSetId paged_group_id = null;
            H5DataSpaceId space_id = null;
            H5DataTypeId datatype_id = null;
            
            ArgMap map = new ArgMap();
            this.AddToArgMap(map);
            byte[] data = LxiBinaryObjectCoder.EncodeToBytes(map);       

            try
            {
                bool dataset_exists = HDF5AttributeHelper.DatasetExistsInGroup(target, ArgMapKey);
                if (dataset_exists)
                {
					try
					{
						paged_group_id = H5D.open(target, ArgMapKey);
						space_id = H5D.getSpace(paged_group_id);
						datatype_id = GetHDF5DataType();
						// The dataspace is created without a maximum size, so it cannot grow. When
						// the byte count changes, the old dataset is unlinked and a new one is
						// created at the new length before writing.
						if (H5S.getSimpleExtentNPoints(space_id) != data.Length)
						{
							H5D.close(paged_group_id);
							paged_group_id = null;
							H5S.close(space_id);
							space_id = null;
							H5L.Delete(target, ArgMapKey);
							space_id = H5S.create_simple(1, new long[] { data.Length });
							paged_group_id = H5D.create(target, ArgMapKey, datatype_id, space_id);
						}
					}
					catch
					{
						// Closes whatever was opened so far, then rethrows the original exception.
						if (paged_group_id != null)
							H5D.close(paged_group_id);
						paged_group_id = null;
						if (space_id != null)
							H5S.close(space_id);
						space_id = null;
						if (datatype_id != null)
							H5T.close(datatype_id);
						throw;
					}
				}
                else
                {
                    try
                    {
                        datatype_id = GetHDF5DataType();
                        space_id = H5S.create_simple(1, new long[] { data.Length });
                        paged_group_id = H5D.create(target, ArgMapKey, datatype_id, space_id);
                    }
                    catch
                    {
                        if (paged_group_id != null)
                            H5D.close(paged_group_id);
                        paged_group_id = null;
                        if (space_id != null)
                            H5S.close(space_id);
                        space_id = null;
                        if (datatype_id != null)
                            H5T.close(datatype_id);
                        throw;
                    }
                }               
                // Both branches leave paged_group_id sized to data.Length, so the write always
                // covers the whole encoded map.
                H5D.write<byte>(paged_group_id, datatype_id, new H5Array<byte>(data));
            }
            finally
            {
                if (datatype_id != null)
                    H5T.close(datatype_id);
                if (space_id != null)
                    H5S.close(space_id);
                if (paged_group_id != null)
                    H5D.close(paged_group_id);
            }
        }
    }
}
