/*
 * Represents an evenly spaced run of long values (start, start+step, … for a given count) by
 * storing only the start, step and count, and computing each element on request. Element reads,
 * conversions, trimming and arithmetic build values from those three fields, materializing real
 * arrays such as BVLongArray only when a result needs them. Persistence writes the same triple to
 * HDF5: either as one compound record that ReadFromHDF5Dataset and AppendToHDF5Dataset reuse, or,
 * for IVI output, as a "Linear" function group with coefficients and a count. Append only grows
 * the count, so a rewrite through AppendToHDF5Dataset is how a saved dataset keeps up.
 */
using System;
using System.Text;
using System.Numerics;
using Keysight.CommunicationsFabric.Protocol;
using HDF5DotNet;
using System.Linq;

namespace Keysight.BenchVue.DataManagerShared
{
	/// <summary>
	/// This is an optimization to say "This Measurement literally returns 0, 1, 2,3, ... N, with no skipped or duplicated elements.
	/// When you save me to an HDF5 file, save an array literally with the start index (0, 1, etc.) 
	/// and a "step" (the step is 1 in this example since I increment by 1) and a length (N-1).
	/// 
	/// If this is ever displayed to the UI, dynamically create an BVLongArray and return it.  Only do that as you need to, as it wastes memory 
	/// if you copy for no reason.
	/// </summary>
	[Keys("BVBundleData", "BVAutoIndexData")]
	public class BVAutoIndex : BVDataItem
	{
		/// <summary>
		/// Element n is always derived as _start + n * _step; no element values are held in memory.
		/// </summary>
		private long _start;
		private long _step;
		/// <summary>
		/// Count of elements; Append increments it, and it is the only field that changes after
		/// construction apart from HDF5 reads.
		/// </summary>
		private long _num_elements;

		public override long NumElements
		{
			get
			{
				return _num_elements;
			}
		}

		public override Type TypeOfOneElement => typeof(long);

		/// <summary>
		/// A count of 0 or 1 reports as a scalar, not an array.
		/// </summary>
		public override bool IsArray => _num_elements > 1;

		public override int SizeOfOneElement => 8; // 2 UInt32's

		internal override bool IsCalculatedData => true;

		internal override bool AllDataHasBeenSpooledToDisk => false;

		/// <summary>
		/// Builds a one-element BVLongArray holding the computed value, e.g. start 10, step 5,
		/// index 2 gives 20.
		/// </summary>
		public override BVBundleItem ItemAtIndex(long index)
		{
			return new BVLongArray(_start + index * _step);
		}

		/// <summary>
		/// Converts a BVAutoIndex into a spoolable array.  In other words, go from a pointer to an array back to an array.
		/// </summary>
		/// <typeparam name="T">Must be a simple type</typeparam>
		/// <returns>A spoolable array copy of the same data as this object.</returns>
		internal override ISpoolableDataArray<T> GetDataAsSpoolableDataArray<T>()
		{
			// Only long is supported, because every element is computed as a long.
			if (typeof(T) != typeof(long))
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Type mismatch");
			}

			ISpoolableDataArray<long> new_spoolableDataArray = SpoolableArrayFactory<long>.CreateWithAllocLengthDataType(new AllocLengthDataType(NumElements));

			// copy over data
			for (long i = 0; i < NumElements; i++)
			{
				// Goes through the indexer, so each value is start + i * step.
				new_spoolableDataArray[i] = this[i];
			}

			return (ISpoolableDataArray<T>)new_spoolableDataArray;
		}

		internal BVAutoIndex(long start, long step, long num_elements)
		{
			_start = start;
			_step = step;
			_num_elements = num_elements;
		}

		internal BVAutoIndex() : this(0, 0, 0)
		{
		}

		/// <summary>
		/// Copies all three fields, so the clone yields the same sequence and is independent of
		/// later Appends to this object.
		/// </summary>
		protected BVAutoIndex(BVAutoIndex other, AllocLengthDataType num = default(AllocLengthDataType)) 
		{
			_start = other._start;
			_step = other._step;
			_num_elements = other._num_elements;
		}

		protected BVAutoIndex(ArgMap p) : base(p)
		{
			// Expects a long[] of at least three entries ordered start, step, count, the same
			// layout that GetSerializableData produces.
			long[] coefficients = (long[]) p.Get(ArgMapKeyForClass(GetType()));
			_start = coefficients[0];
			_step = coefficients[1];
			_num_elements = coefficients[2];
		}

		internal override BVBundleItem GetSnapshot()
		{
			BVAutoIndex rtn = new BVAutoIndex(_start, _step, _num_elements);
			rtn.SetSnapshotDataFrom(this);
			return rtn;
		}


		public long this[long n]
		{
			get
			{
				// Only the upper bound is checked; for example, start 10, step 5, count 4 gives n
				// = 3 → 25, while n = 4 throws.
				if (n >= _num_elements )
				{
					throw new ArgumentException("Tried to index into a BVAutoIndex item with an index that's too big.");
				}
				else
				{
					return _start + n * _step;
				}
			}
		}

		/// <summary>
		/// Expands the sequence into a real long array, then hands it to the base Trim with the
		/// boolean mask, so the result is a BVLongArray rather than an auto index.
		/// </summary>
		public override BVDataItem Trim(ISpoolableDataArray<bool> trim_array)
		{

			ISpoolableDataArray<long> unTrimmedArray = SpoolableArrayFactory<long>.CreateWithCapacity(_num_elements);
			for (long i = 0; i < _num_elements; i++)
			{
				unTrimmedArray[i] = _start + i*_step;
			}

			return new BVLongArray(Trim(trim_array, unTrimmedArray));
		}
		public override Complex GetItemAsComplex(long n = 0)
		{
			return (Complex)this[n];
		}
		public override double GetItemAsDouble(long n = 0)
		{
			return this[n];
		}
		public override float GetItemAsFloat(long n = 0)
		{
			// The implicit long-to-float conversion can lose precision for large values.
			return this[n];
		}
		public override Int32 GetItemAsInt(long n = 0)
		{
			return (Int32)this[n];
		}
		public override long GetItemAsLong(long n = 0)
		{
			// Computes the value directly, without the indexer's range check, so any n gives start
			// + n * step.
			return _start + n * _step;
		}
		public override Object GetItemAsObject(long n = 0)
		{
			return this[n];
		}
		public override BVVariant GetItemAsVariant(long n = 0)
		{
			return new BVVariant(GetItemAsLong(n));
		}
		public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n = 0)
		{
			// A single computed value serves as min, max and average alike.
			return new MinMaxAvgDataPoint(this[n], this[n], this[n]);
		}

		public override string GetItemAsString(long n = 0)
		{
			return GetItemAsLong(n).ToString();
		}

		internal override bool EqualsOtherData(BVBundleItem other)
		{
			// Lengths are compared first, so items of unequal length never reach the type-specific
			// checks.
			if(other.NumElements != NumElements)
			{
				return false;
			}

			// An exact type match is required. For another auto index, equality holds only when
			// start, step and count all match.
			if (other.GetType().Equals(GetType()))
			{
				if(_start != ((BVAutoIndex)other)._start)
				{
					return false;
				}
				if (_step != ((BVAutoIndex)other)._step)
				{
					return false;
				}
				if (_num_elements != ((BVAutoIndex)other)._num_elements)
				{
					return false;
				}
				return true;
			}
			else if (other.GetType().Equals(typeof(BVLongArray)) ||
					 other.GetType().Equals(typeof(BVIntArray)))
			{
				if (other.NumElements != NumElements)
				{
					return false;
				}

				for (long i = 0; i < NumElements; i++)
				{
					if (!this[i].Equals(((BVDataItem)other).GetItemAsLong(i)))
					{
						return false;
					}
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		internal override object GetDataArrayAsObject()
		{
			// Fills a fresh long[] of NumElements entries with the computed values.
			long[] array = new long[NumElements];
			for (long i = 0; i < NumElements; i++)
				array[i] = this[i];
			return array;
		}

		public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
		{
			return new BVAutoIndex(this, num);
		}

		public override BVDataItem GetNewEmptyClone(long initial_capacity)
		{
			// The new item has start 0, step 0 and count 0, whatever capacity is requested.
			return new BVAutoIndex(0, 0, 0);
		}

		public override void Append(IBVDataItemReadOnly item, long index)
		{
			// The appended value is not stored; the sequence just extends by one more step, so the
			// new last element is start + (old count) * step.
			_num_elements++;
		}
		// Omit, this overload of Append does nothing
		public override void Append(BVBundleItem item)
		{
		}

		public override Keysight.BenchVue.DataManagerShared.BVDataItem GetIndexRange(long start, long stop)
		{
			// The stop index is inclusive. For example, start 2, step 3, range 1..4 gives start 5,
			// step 3, count 4, which is 5, 8, 11, 14.
			return new BVAutoIndex(_start + start * _step, _step, stop-start+1);
		}

		internal override Object GetSerializableData()
		{
			// Order is start, step, count, matching what the ArgMap constructor reads back.
			return new long[] { _start, _step, _num_elements };
		}

		internal override Object GetSerializableData(long start_index, long stop_index)
		{
			// We always have available room to serialize all of our data since we don't
			// keep the contents in memory
			return (GetSerializableData());
		}

		internal override bool CanAcceptDataWithoutMemoryThrashing(long elementsToAccept)
		{
			return (true);
		}

		internal override void SpoolAllDataToDiskImmediately()
		{
			// We aren't storing any data at all, so there's no other data to page to disk.
		}



		/// <summary>
		/// Builds a 24-byte compound type with three little-endian int64 members, "Start" at offset
		/// 0, "Step" at 8 and "NumElements" at 16. The field order must match the long[] written by
		/// SaveToHDF5Dataset and AppendToHDF5Dataset. The temporary int64 type is closed in finally
		/// because H5T.insert keeps its own copy. The compound type returned is owned by the
		/// caller, who must close it.
		/// </summary>
		internal override H5DataTypeId GetHDF5DataType()
		{
			H5DataTypeId h5_uint64_type = null;
			H5DataTypeId dataset_type = null;

			try
			{
				// Create data type
				h5_uint64_type = H5T.copy(H5T.H5Type.STD_I64LE);
				H5T.setOrder(h5_uint64_type, H5T.Order.LE);
				// If we want to add any more integers we need to also update the dataset writes below!!

				dataset_type = H5T.create(H5T.CreateClass.COMPOUND, 24); // 3 Int64's
				H5T.insert(dataset_type, "Start", 0, h5_uint64_type);
				H5T.insert(dataset_type, "Step", 8, h5_uint64_type);
				H5T.insert(dataset_type, "NumElements", 16, h5_uint64_type);
			}
			finally
			{
				if (!(h5_uint64_type is null))
				{
					H5T.close(h5_uint64_type);
				}
			}
			return dataset_type;
		}

		internal override H5DataSetId SaveToHDF5Dataset(H5FileOrGroupId target, string name, bool data_is_constant_size = false, bool IviCompatible = false)
		{
			// Can't use "using" here; not IDisposable: "using" checks whether it's actually IDisposable or just coincidentally having a Dispose()
			H5DataSpaceId dataspace_id = null;
			H5DataTypeId dataset_type_id = null;
			H5DataSetId dataset_id = null;
			H5GroupId functionGroupId = null;
			H5AttributeId attr_id = null;

			try
			{
				// The default path writes one compound record into a one-element dataset and
				// returns that dataset still open.
				if (!IviCompatible)
				{
					// A single-element dataspace, because the whole descriptor is one compound
					// record.
					dataspace_id = H5S.create_simple(1, new Int64[] { 1 });
					dataset_type_id = GetHDF5DataType();
					// Create dataset and write it.
					dataset_id = H5D.create(target, name, dataset_type_id, dataspace_id);
					H5Array<long> data_array = new H5Array<long>(new long[] { _start, _step, _num_elements });
					H5D.write(dataset_id, dataset_type_id, data_array);

					// Tags the dataset with this class's ArgMap key alongside the record.
					AddArgmapKeyToHDF5Dataset(dataset_id);
				}
				else
				{
					// The IVI path requires target to be a group. It writes attributes on a
					// "Function" subgroup, with the count on the target itself, and creates no
					// dataset, so dataset_id is returned as null.
					functionGroupId = H5G.create((H5GroupId)target, "Function");
					dataspace_id = H5S.create(H5S.H5SClass.SCALAR);
					// The fixed string length equals the 11 ASCII bytes written below.
					dataset_type_id = H5T.create(H5T.CreateClass.STRING, 11); // don't count the null terminator!  It adds a zero when exporting to txt or csv; just use 11
					// Create dataset and write it.
					attr_id = H5A.create(functionGroupId, "IviSchema", dataset_type_id, dataspace_id);
					H5Array<byte> data_array = new H5Array<byte>(Encoding.ASCII.GetBytes("IviFunction"));
					H5A.write(attr_id, dataset_type_id, data_array);

					// Each attribute's space, type and attribute handles are closed before the
					// variables are reused for the next attribute; the last set is closed in
					// finally.
					H5S.close(dataspace_id);
					H5T.close(dataset_type_id);
					H5A.close(attr_id);

					dataspace_id = H5S.create(H5S.H5SClass.SCALAR);
					dataset_type_id = H5T.create(H5T.CreateClass.STRING, 5); // don't count the null terminator!  It adds a zero when exporting to txt or csv; just use 5
																			 // Create dataset and write it.
					attr_id = H5A.create(functionGroupId, "IviSchemaVersion", dataset_type_id, dataspace_id);
					data_array = new H5Array<byte>(Encoding.ASCII.GetBytes("1.0.0"));
					H5A.write(attr_id, dataset_type_id, data_array);

					H5S.close(dataspace_id);
					H5T.close(dataset_type_id);
					H5A.close(attr_id);

					dataspace_id = H5S.create(H5S.H5SClass.SCALAR);
					dataset_type_id = H5T.create(H5T.CreateClass.STRING, 6); // don't count the null terminate;  It adds a zero when exporting to txt or csv; just use 6
																			 // Create dataset and write it.
					attr_id = H5A.create(functionGroupId, "Function", dataset_type_id, dataspace_id);
					data_array = new H5Array<byte>(Encoding.ASCII.GetBytes("Linear"));
					H5A.write(attr_id, dataset_type_id, data_array);

					H5S.close(dataspace_id);
					H5T.close(dataset_type_id);
					H5A.close(attr_id);

					// "Coeff" holds two int64 values, start and step, for the linear function; the
					// count is stored separately as "Count".
					dataspace_id = H5S.create_simple(1, new Int64[] { 2 });
					dataset_type_id = H5T.copy(H5T.H5Type.STD_I64LE);
					// Create dataset and write it.
					attr_id = H5A.create(functionGroupId, "Coeff", dataset_type_id, dataspace_id);
					H5Array<long> coeff_array = new H5Array<long>(new long[] { _start, _step });
					H5A.write(attr_id, dataset_type_id, coeff_array);

					H5S.close(dataspace_id);
					H5T.close(dataset_type_id);
					H5A.close(attr_id);

					dataspace_id = H5S.create(H5S.H5SClass.SCALAR);
					dataset_type_id = H5T.copy(H5T.H5Type.STD_I64LE);
					// Create dataset and write it.
					attr_id = H5A.create((H5GroupId)target, "Count", dataset_type_id, dataspace_id);
					H5Array<long> count_array = new H5Array<long>(new long[] { _num_elements });
					H5A.write(attr_id, dataset_type_id, count_array);
				}
			}
			finally
			{
				if (!(dataset_type_id is null))
				{
					H5T.close(dataset_type_id);
				}
				if (!(dataspace_id is null))
				{
					H5S.close(dataspace_id);
				}
				if (!(attr_id is null))
				{
					H5A.close(attr_id);
				}
				if (!(functionGroupId is null))
				{
					H5G.close(functionGroupId);
				}

				// Asks the HDF5 library to free unused internal memory after every save, on
				// success or failure.
				H5.GarbageCollect();
			}

			return dataset_id;

		}

		/// <summary>
		/// Reopens the existing dataset by name and overwrites its record with the current triple,
		/// since Append may have raised the count since the last save. The dataset and type handles
		/// are both closed here.
		/// </summary>
		internal override void AppendToHDF5Dataset(H5FileOrGroupId target, string name, bool resave_completely)
		{
			H5DataTypeId dataset_type_id = null;
			H5DataSetId dataset_id = null;

			try
			{
				// Create data type and get dataset no matter what.
				dataset_type_id = GetHDF5DataType();
				dataset_id = H5D.open(target, name);

				// Write the data in case it's changed.  We don't know.
				H5Array<long> data_array = new H5Array<long>(new long[] { _start, _step, _num_elements });
				H5D.write(dataset_id, dataset_type_id, data_array);
			}
			finally
			{
				if (!(dataset_id is null))
				{
					H5D.close(dataset_id);
				}
				if (!(dataset_type_id is null))
				{
					H5T.close(dataset_type_id);
				}
			}
		}

		/// <summary>
		/// Reads the record using the dataset's own stored type into a three-long buffer, in the
		/// order start, step, count. The dataset handle passed in is left open for the caller.
		/// </summary>
		internal override void ReadFromHDF5Dataset(H5DataSetId dataset)
		{
			// Can't use "using" here; not IDisposable: "using" checks whether it's actually IDisposable or just coincidentally having a Dispose()
			H5DataSpaceId datasetSpaceId = null;
			H5DataTypeId datasetTypeId = null;

			try
			{
				datasetSpaceId = H5D.getSpace(dataset);
				datasetTypeId = H5D.getType(dataset);

				Int64[] id_bytes = new Int64[3];
				H5Array<Int64> data_array = new H5Array<Int64>(id_bytes);
				H5D.read(dataset, datasetTypeId, data_array);
				_start = id_bytes[0];
				_step = id_bytes[1];
				_num_elements = id_bytes[2];
			}
			finally
			{
				if (!(datasetSpaceId is null))
				{
					H5S.close(datasetSpaceId);
				}
				if (!(datasetTypeId is null))
				{
					H5T.close(datasetTypeId);
				}
			}
		}


		internal override BVDataItem AddTo(BVDataItem d)
		{
			// An empty operand short-circuits: an empty this returns itself, and otherwise an
			// empty d returns d, before any length or type check.
			if (NumElements == 0) return this;
			if (d.NumElements == 0) return d;
			// Lengths must be equal, or one side must have exactly one element, which is then
			// broadcast. For example, lengths 3 and 1 pass, while 3 and 2 throw.
			if ((NumElements != d.NumElements) && (d.NumElements != 1) && (NumElements != 1))
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.eAutoIndexCalculationError,
					"Tried to add a BVAutoIndex and a " + d.GetType().ToString() + " item of different length.");
			}

			BVDataItem returnValue = null;     // big if/else-if statement below assigns this object's value;

			bool right_array_unit_length = (d.NumElements == 1);
			bool left_array_unit_length = (NumElements == 1);
			// For example, this = 0, 1, 2 plus a one-element BVDoubleArray holding 0.5 takes the
			// double branch and yields 0.5, 1.5, 2.5.
			long longerLength = Math.Max(NumElements, d.NumElements);

			if (d is BVStringArray)
			{
				throw new DataManagerException( DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot add strings to numeric data");
			}
			else if (d is BVComplexArray)
			{
				// Complex operands produce a complex result, with each long promoted through
				// GetItemAsComplex.
				Complex[] new_value = new Complex[longerLength];

				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = GetItemAsComplex(left_array_unit_length ? 0 : i) +  d.GetItemAsComplex(right_array_unit_length ? 0 : i);
				}

				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			else if (d is BVDoubleArray || d is BVFloatArray || d is BVMinMaxAverageArray)
			{
				double[] new_value = new double[longerLength];
				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = this[left_array_unit_length ? 0 : i] + d.GetItemAsDouble(right_array_unit_length ? 0 : i);
				}
				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			else
			{
				// Any other type falls to long arithmetic via d.GetItemAsLong, so types whose
				// GetItemAsLong throws, such as BVByteArray, raise that exception here.
				long[] new_value = new long[longerLength];
				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = this[left_array_unit_length ? 0 : i] + d.GetItemAsLong(right_array_unit_length ? 0 : i);
				}
				returnValue = BVDataItem.CreateDataItem(new_value);
			}

			return returnValue;
		}

		/// <summary>
		/// Uses the same empty, length and broadcast rules as AddTo, and the result is this minus
		/// d.
		/// </summary>
		internal override BVDataItem Subtract(BVDataItem d)
		{
			if (NumElements == 0) return this;
			if (d.NumElements == 0) return d;
			if ((NumElements != d.NumElements) && (d.NumElements != 1) && (NumElements != 1))
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.eAutoIndexCalculationError,
					"Tried to subtract a BVAutoIndex and a " + d.GetType().ToString() + " item of different length.");
			}

			BVDataItem returnValue = null;     // big if/else-if statement below assigns this object's value;

			bool right_array_unit_length = (d.NumElements == 1);
			bool left_array_unit_length = (NumElements == 1);
			long longerLength = Math.Max(NumElements, d.NumElements);

			if (d is BVStringArray)
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot subtract strings from numeric data");
			}
			else if (d is BVComplexArray)
			{
				Complex[] new_value = new Complex[longerLength];

				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = GetItemAsComplex(left_array_unit_length ? 0 : i) - d.GetItemAsComplex(right_array_unit_length ? 0 : i);
				}

				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			else if (d is BVDoubleArray || d is BVFloatArray || d is BVMinMaxAverageArray)
			{
				double[] new_value = new double[longerLength];
				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = this[left_array_unit_length ? 0 : i] - d.GetItemAsDouble(right_array_unit_length ? 0 : i);
				}
				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			else
			{
				long[] new_value = new long[longerLength];
				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = this[left_array_unit_length ? 0 : i] - d.GetItemAsLong(right_array_unit_length ? 0 : i);
				}
				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			return returnValue;
		}

		/// <summary>
		/// Uses the same empty, length, broadcast and type dispatch as AddTo, multiplying element
		/// by element.
		/// </summary>
		internal override BVDataItem Multiply(BVDataItem d)
		{
			if (NumElements == 0) return this;
			if (d.NumElements == 0) return d;
			if ((NumElements != d.NumElements) && (d.NumElements != 1) && (NumElements != 1))
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.eAutoIndexCalculationError,
					"Tried to multiply a BVAutoIndex and a " + d.GetType().ToString() + " item of different length.");
			}


			BVDataItem returnValue = null;     // big if/else-if statement below assigns this object's value;

			bool right_array_unit_length = (d.NumElements == 1);
			bool left_array_unit_length = (NumElements == 1);
			long longerLength = Math.Max(NumElements, d.NumElements);

			if (d is BVStringArray)
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot multiply strings with numeric data");
			}
			else if (d is BVComplexArray)
			{
				Complex[] new_value = new Complex[longerLength];

				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = GetItemAsComplex(left_array_unit_length ? 0 : i)* d.GetItemAsComplex(right_array_unit_length ? 0 : i);
				}

				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			else if (d is BVDoubleArray || d is BVFloatArray || d is BVMinMaxAverageArray)
			{
				double[] new_value = new double[longerLength];
				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = this[left_array_unit_length ? 0 : i] * d.GetItemAsDouble(right_array_unit_length ? 0 : i);
				}
				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			else
			{
				long[] new_value = new long[longerLength];
				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = this[left_array_unit_length ? 0 : i] * d.GetItemAsLong(right_array_unit_length ? 0 : i);
				}
				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			return returnValue;
		}


		/// <summary>
		/// Uses the same empty, length, broadcast and type dispatch as AddTo, with this as the
		/// dividend.
		/// </summary>
		internal override BVDataItem DivideBy(BVDataItem d)
		{
			if (NumElements == 0) return this;
			if (d.NumElements == 0) return d;
			if ((NumElements != d.NumElements) && (d.NumElements != 1) && (NumElements != 1))
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.eAutoIndexCalculationError,
					"Tried to divide a BVAutoIndex and a " + d.GetType().ToString() + " item of different length.");
			}

			BVDataItem returnValue = null;     // big if/else-if statement below assigns this object's value;

			bool right_array_unit_length = (d.NumElements == 1);
			bool left_array_unit_length = (NumElements == 1);
			long longerLength = Math.Max(NumElements, d.NumElements);

			if (d is BVStringArray)
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot divide numeric data by a string");
			}
			else if (d is BVComplexArray)
			{
				Complex[] new_value = new Complex[longerLength];

				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = GetItemAsComplex(left_array_unit_length ? 0 : i)/ d.GetItemAsComplex(right_array_unit_length ? 0 : i);
				}

				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			else if (d is BVDoubleArray || d is BVFloatArray || d is BVMinMaxAverageArray)
			{
				double[] new_value = new double[longerLength];
				for (long i = 0; i < longerLength; i++)
				{
					new_value[i] = this[left_array_unit_length ? 0 : i] / d.GetItemAsDouble(right_array_unit_length ? 0 : i);
				}
				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			else
			{
				long[] new_value = new long[longerLength];
				for (long i = 0; i < longerLength; i++)
				{
					// Integer division truncates toward zero, so 7 / 2 gives 3, and a zero divisor
					// in this branch throws DivideByZeroException.
					new_value[i] = this[left_array_unit_length ? 0 : i] / d.GetItemAsLong(right_array_unit_length ? 0 : i);
				}
				returnValue = BVDataItem.CreateDataItem(new_value);
			}
			return returnValue;
		}

	}
}
