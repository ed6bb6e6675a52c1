using System;

using Keysight.CommunicationsFabric.Protocol;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
	/// <summary>
	/// Metadata that indices a TraceType of an object (analog, digital)
	/// </summary>
	[Keys(" BVTraceType")]
	public class TraceType : Metadata
	{
		/// <summary>
		/// Type of data represented by a trace or events.
		/// </summary>
		public enum TraceTypeEnum : short
		{
			/// <summary>
			/// unknown
			/// </summary>
			NotSpecified = -1,
			/// <summary>
			/// array of analog data
			/// </summary>
			AnalogTrace = 0,
			/// <summary>
			/// array of points with timespacings defined by XIncrement
			/// </summary>
			Function,
			/// <summary>
			/// array of points defined by byte array
			/// </summary>
			WaveformMemory,
			/// <summary>
			/// array of points defined by byte array
			/// </summary>
			DigitalTrace,
			/// <summary>
			/// nested bundle of all events
			/// </summary>
			MeasurementTrace
		}

		/// <summary>
		/// arbitrary string constant to associate with this class or the ArgMap prefix to describe tag for storage
		/// </summary>
		protected const string _traceTypeKey = " BVTraceType";

		/// <summary>
		/// Stored and read as a short, matching the enum's underlying type.
		/// </summary>
		private TraceTypeEnum _type;

		/// <summary>
		/// create an instance of the enum type
		/// </summary>
		/// <param name="t">enumtype</param>
		/// <returns></returns>
		public static TraceType CreateInstance(TraceTypeEnum t)
		{
			return new TraceType(t);
		}

		/// <summary>Exposes the data of this object.</summary>
		public TraceTypeEnum Value
		{
			get => _type;
		}

		/// <summary>
		/// manages the serialization of the data between disk and memory
		/// </summary>
		/// <param name="p">data previously generated on</param>
		protected TraceType(ArgMap p)
			: base(p)
		{
			// The stored value must be a boxed short; unboxing any other type, even int, throws
			// InvalidCastException. An unknown number becomes an undefined enum value without
			// error.
			short t = (short)p.Get(" BVTraceType");
			_type =(TraceTypeEnum)t;
		}

		/// <summary>
		/// protected constructor
		/// </summary>
		protected TraceType() { }

		/// <summary>
		/// create an object already filled
		/// </summary>
		/// <param name="t">data for the metadata</param>
		internal TraceType(TraceTypeEnum t)
		{
			this._type = t;
		}

		/// <summary>
		/// For compatibility with bundle probing.
		/// </summary>
		public override long NumElements
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// For compatibility with bundle probing.
		/// </summary>
		public override int SizeOfOneElement
		{
			get
			{
				return sizeof(short);
			}
		}

		/// <summary>
		/// For compatibility with bundle probing.
		/// </summary>
		public override Type TypeOfOneElement
		{
			get
			{
				return typeof(TraceTypeEnum);
			}
		}

		/// <summary>
		/// For compatibility with bundle probing.
		/// </summary>
		public override bool IsArray
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Allows indexing into the item like a 1 dimensional array.
		/// </summary>
		/// <param name="index">item of interest</param>
		/// <returns>only one item for this simple class</returns>
		public override BVBundleItem ItemAtIndex(long index)
		{
			if (index != 0)
			{
				throw new IndexOutOfRangeException("Tried to get a scalar TraceType item with a non-zero index.");
			}

			// Returns this item itself rather than a copy; _type is only assigned in constructors.
			return this;
		}

		/// <summary>
		/// Save a copy of this bundle item that's accessible via index 0.
		/// </summary>
		/// <returns>BVBundleItem</returns>
		internal override BVBundleItem GetSnapshot()
		{
			TraceType retVal = (TraceType)this.Clone();
			retVal.SetSnapshotDataFrom(this);
			return retVal;
		}

		/// <summary>
		/// Create a copy of this BVBundleItem for purpose such as formatting.
		/// </summary>
		/// <returns></returns>
		public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
		{
			return new TraceType(_type); 
		}

		/// <summary>
		/// Throws an exception. Can't append onto these.
		/// </summary>
		/// <param name="item"></param>
		public override void Append(BVBundleItem item)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.OBJECT_IS_INCOMPATIBLE, "Tried to append onto a scalar TraceType object.");
		}

		/// <summary>
		/// Compares the trace type with that of another TraceType item.
		/// </summary>
		/// <param name="other">item to compare with</param>
		/// <returns>true if both hold the same trace type</returns>
		internal override bool EqualsOtherData(BVBundleItem other)
		{
			// Callers must pass a TraceType; any other item makes the cast throw
			// InvalidCastException instead of returning false.
			return _type == ((TraceType)other)._type;
		}

		#region LBOC Serialization Methods
		// Note: PLEASE look at BVBundleItem.GetDesignatedItemsFromMap() before changing the return type of this. May require a change there!
		//       If the return type changes here, it needs to be updated there.
		/// <summary>
		/// Meant to convert from TraceType to a value for serialization.
		/// </summary>
		/// <returns></returns>
		internal override object GetSerializableData()
		{
			// The numeric value is what gets stored. NotSpecified is -1 and AnalogTrace is 0, then
			// Function is 1 up to MeasurementTrace at 4 by position, so inserting or reordering
			// members changes what stored data means.
			return (short)_type;
		}

		internal override object GetSerializableData(long start_index, long stop_index)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.ITEM_ACCESSED_OUT_OF_BOUNDS, "Tried to get a sub-array of TraceType data from a value that's not an array.");
		}

		internal override H5DataTypeId GetHDF5DataType()
		{
			return GetHDF5DataTypeForClass();
		}

		internal static H5DataTypeId GetHDF5DataTypeForClass()
		{
			// Two bytes, matching SizeOfOneElement and the enum's short storage, so enum arrays
			// can be read and written directly with this type.
			return H5T.copy(H5T.H5Type.NATIVE_SHORT);  // C# maps from enum -> short
		}

		internal TraceType(H5DataSetId target)
		{
			// Get the type of this dataset dynamically.
			var dataSpace = H5D.getSpace(target);
			H5DataTypeId h5type = this.GetHDF5DataType();

			// Read data from the dataset.
			TraceTypeEnum[] myData = new TraceTypeEnum[H5S.getSimpleExtentNPoints(dataSpace)];
			H5Array<TraceTypeEnum> myDataH5 = new H5Array<TraceTypeEnum>(myData);
			H5D.read<TraceTypeEnum>(target, h5type, myDataH5);

			// Convert from 1-element array to this value.
			this._type = myData[0];

			// Close HDF5 types
			H5S.close(dataSpace);
			H5T.close(h5type);
		}

		internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
		{
			H5DataTypeId h5type = null;
			H5DataSetId dsetid = null;
			try
			{
				bool must_write_type_info;
				bool must_extend_dataset;

				dsetid = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 0, out h5type, out must_extend_dataset, out must_write_type_info);
				
				// Writes only when the dataset was extended or a full save is pending. Clearing
				// the flag means a repeat save writes nothing unless the dataset is extended
				// again.
				if (must_extend_dataset == true || _must_save_data_completely == true)
				{
					TraceTypeEnum[] data_buffer = new TraceTypeEnum[1];
					data_buffer[0] = _type;
					H5D.write<TraceTypeEnum>(dsetid, h5type, new H5Array<TraceTypeEnum>(data_buffer));
					_must_save_data_completely = false;
				}
			}
			finally
			{
				if (h5type != null)
				{
					H5T.close(h5type);
				}

				if (dsetid != null)
				{
					H5D.close(dsetid);
				}
			}
		}
		#endregion  // LBOC Serialization Methods
	}
}
