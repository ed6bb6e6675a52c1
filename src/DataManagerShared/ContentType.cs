/*
 * Defines ContentType, a scalar metadata item whose value is one ContentTypeEnum held as a 16-bit
 * short. It implements the metadata contract for a single element: index 0 is the only valid
 * index, appending and sub-ranges throw, and serialization returns the short. It moves to and from
 * HDF5 as a one-element dataset of native shorts, and the argument-map constructor reads it under
 * the same key string as its Keys attribute, leading space included.
 */
using System;
using System.Linq;
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
	[Keys(" BVContentType")]
	public class ContentType : Metadata
	{
		public enum ContentTypeEnum : short
		{
			/// <summary>
			/// Value of any instance whose type was never set, such as one made by the
			/// parameterless constructor.
			/// </summary>
			NotSpecified = -1,
            Byte = 0,
            Boolean = 1,
            Integer = 2,
            Double = 3,
            String = 4,
            Image = 5,
            ByteArray = 6,
            NamespaceReference = 7,
			VariableReference = 8,
			DataReference = 9,
			DatalogReference = 10,
            Variant = 11
        };

        protected const string _contentTypeKey = " BVContentType";

        public static ContentType CreateInstance(ContentTypeEnum t)
        {
            return new ContentType(t);
        }

        public ContentTypeEnum Value => _type;

	    private ContentTypeEnum _type { get; set; } = ContentTypeEnum.NotSpecified;
		
        protected ContentType(ArgMap p) : base(p)
        {
	        // The map value is converted to short and then to the enum; a stored 3 gives Double.
	        var temp = p.Get(_contentTypeKey);
	        var t = (short) temp;

	        _type = (ContentTypeEnum) t;
        }

	    protected ContentType() { }
        internal ContentType(ContentTypeEnum t)
        {
	        _type = t;
        }

        # region Metadata abstract implementation
        public override long NumElements => 1;

        public override int SizeOfOneElement => sizeof(short);

        public override Type TypeOfOneElement => typeof(ContentTypeEnum);

        public override bool IsArray => false;
        
        public override BVBundleItem ItemAtIndex(long index)
        {
            // Only index 0 exists, and it returns this item itself rather than a copy.
            if (0 != index)
                throw new IndexOutOfRangeException("Tried to get a scalar ContentType item with a non-zero index.");
            return this;
        }

	    internal override BVBundleItem GetSnapshot()
	    {
		    // Copies the value through CreateInstance, then lets the base carry over its snapshot
		    // state onto the new item.
		    var copy = CreateInstance(_type);
		    copy.SetSnapshotDataFrom(this);

		    return copy;
        }

        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
	        return new ContentType(_type);
        }

        public override void Append(BVBundleItem item)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.CannotAppend, "Tried to append onto a scalar ContentType object.");
        }

        internal override bool EqualsOtherData(BVBundleItem other)
        {
            // Compares only the enum values; other is cast to ContentType, so it must be one.
            return _type == ((ContentType)other)._type;
        }

        internal override object GetSerializableData()
        {
            return (short)_type;
        }

        internal override object GetSerializableData(long start_index, long stop_index)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.ScalarAccessError, "Tried to get a sub-array of ContentType data from a value that's not an array.");
        }
        #endregion

        internal override H5DataTypeId GetHDF5DataType()
        {
            return GetHDF5DataTypeForClass();
        }

        /// <summary>
        /// Returns a fresh copy of the native short type; the caller owns it and must close it with
        /// H5T.close, as the dataset constructor does.
        /// </summary>
        internal static H5DataTypeId GetHDF5DataTypeForClass()
        {
            // For some reason mapping a C# enum to an HDF5 enum does not work.
            // It seems to include much more data than the underlying H5T.H5TClass.ENUM.
            // http://www.hdfgroup.org/HDF5/doc/RM/RM_H5T.html#Datatype-Copy
            return H5T.copy(H5T.H5Type.NATIVE_SHORT);
        }

		# region External Creator (reconstruct from file)
		// ctor to reconstruct from an HDF5 DataSet
	    internal ContentType(H5DataSetId target)
	    {
		    // Only the first point is kept, so the dataset needs at least one point; the space and
		    // type handles are closed after the read.
		    var space_id = H5D.getSpace(target);
		    var data_type_id = GetHDF5DataType();

		    var data = new ContentTypeEnum[H5S.getSimpleExtentNPoints(space_id)];
		    var hdf5_data = new H5Array<ContentTypeEnum>(data);

		    H5D.read(target, data_type_id, hdf5_data);
		    _type = data[0];

		    H5S.close(space_id);
		    H5T.close(data_type_id);
	    }
		# endregion

		#region HDF5 Save

	    internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
	    {
		    H5DataTypeId data_type_id = null;
		    H5DataSetId dest_id = null;

		    try
		    {
			    // Opens or creates the dataset under this item's key; the type and dataset handles
			    // it returns are closed in finally even if the write throws.
			    dest_id = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 0, out data_type_id, out var save_is_appending, out var recreate_attr);

			    // Data is written only when appending or when a full save is pending; clearing the
			    // flag afterwards lets later non-appending saves skip the write.
			    if (save_is_appending || _must_save_data_completely)
			    {
                    var data = new[] { _type };
				    var data2D = new H5Array<ContentTypeEnum>(data);

				    H5D.write(dest_id, data_type_id, data2D);
				    _must_save_data_completely = false;
			    }
		    }
		    finally
		    {
                // Free any unmanaged objects here.
                if (data_type_id != null)
                    H5T.close(data_type_id);

			    if (dest_id != null)
				    H5D.close(dest_id);
		    }
	    }

	    #endregion
	}
}
