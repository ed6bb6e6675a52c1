/*
 * Stores a spoolable array of min/max/average points, each made of three doubles, inside the
 * data-item model of its generic base. Scalar getters and all four arithmetic methods read only
 * the average field. An arithmetic result is therefore a plain double or complex array, and the
 * min and max values are dropped. GetSerializableData flattens the points into consecutive min,
 * max, average triples, which is the layout the ArgMap constructor regroups into points.
 * GetHDF5DataType describes one point as a 24-byte compound. The arithmetic methods share one
 * shape: shortcuts for empty operands, a length check that lets a one-element operand broadcast,
 * then an element-wise loop.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.DataManagerShared;




namespace Keysight.BenchVue.DataManagerShared
{
	/*** START USER CODE <<BVBundleItem_class_BVMinMaxAverageArray_>> ***/
	[KeysAttribute("BVBundleData", "BVMinMaxAvgArrayData")]
	[ContainedType(typeof(MinMaxAvgDataPoint))]    


	
	/*** END USER CODE <<BVBundleItem_class_BVMinMaxAverageArray_>> ***/
	public class BVMinMaxAverageArray : GenericDataItemBase<MinMaxAvgDataPoint>
	{

		/// <summary>
		/// Three doubles of 8 bytes each, so 24 bytes per point.
		/// </summary>
		public override int SizeOfOneElement { get { return 3 * sizeof(double); } }

		public override BVBundleItem ItemAtIndex(long index)
		{
			// Wraps the point at index in a new one-element array through the single-point
			// constructor, which passes a count of 1 to the base.
			return new BVMinMaxAverageArray(_theData[index]);
		}

		/*** START USER CODE <<BVBundleItem_BVMinMaxAverageArray_>> ***/
		internal BVMinMaxAverageArray(MinMaxAvgDataPoint[] d) : base(d)
		{
		}

		internal BVMinMaxAverageArray(MinMaxAvgDataPoint d) : base(d, 1)
		{
		}

		internal BVMinMaxAverageArray(double min, double max, double average) : base (new MinMaxAvgDataPoint(min, max, average), 1024*16)
		{
		}
		
		internal  BVMinMaxAverageArray(ISpoolableDataArray<MinMaxAvgDataPoint> d) : base(d)
		{
		}

		/// <summary>
		/// Chains to the min/max/average constructor with all three values set to zero.
		/// </summary>
		internal BVMinMaxAverageArray() : this(0, 0, 0)
		{
		}

		protected BVMinMaxAverageArray(BVMinMaxAverageArray other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
		{
		}

        internal BVMinMaxAverageArray(AllocLengthDataType n) :base(n)
        {
        }


		protected BVMinMaxAverageArray(ArgMap p) : base(p)
		{
			// Reads the flat double array stored under this class's key. base.GetType() still
			// returns the runtime type, so a subclass looks up its own key.
			double[] data = (double[])p.Get(ArgMapKeyForClass(base.GetType()));
            // Each point takes three doubles, so the point count is the length divided by 3. For
            // example, [1, 5, 3, 2, 6, 4] becomes two points: (min 1, max 5, avg 3) and (min 2,
            // max 6, avg 4).
            MinMaxAvgDataPoint[] mmaPoints = new MinMaxAvgDataPoint[data.Length / 3];
            long j = 0;
            // i walks the flat array in steps of three while j counts points. Offsets 0, 1 and 2
            // within a triple are min, max and average, the same order GetSerializableData writes.
            for (long i = 0; i < data.Length; i += 3)
            {
                mmaPoints[j].min = data[i];
                mmaPoints[j].max = data[i + 1];
                mmaPoints[j].average = data[i + 2];
                j++;
            }
			// Replaces what the base constructor stored with a spoolable array built from the
			// parsed points.
			_theData = SpoolableArrayFactory<MinMaxAvgDataPoint>.CreateWithData(mmaPoints, MIN_ELEMENTS_TO_ALLOCATE);
		}

		// ########################  Static casting functions  #####################

		// implicit operator to convert array of MinMaxAvgDataPoint to BVMinMaxAverageArray
		public static implicit operator BVMinMaxAverageArray(MinMaxAvgDataPoint[] d)
		{
			// Casting a MinMaxAvgDataPoint[] goes through the array constructor, so a plain point
			// array can be passed wherever this type is expected.
			return new BVMinMaxAverageArray(d);
		}

		//#################### Methods for getting/converting single elements from this object ##########################
		public override System.Numerics.Complex GetItemAsComplex(long n = 0)
		{
			// Like every scalar getter here, this reads only the average, widened to a complex
			// number with a zero imaginary part.
			return (System.Numerics.Complex)this[n].average;
		}


		public override double GetItemAsDouble(long n = 0)
		{
			return this[n].average;
		}

		public override float GetItemAsFloat(long n = 0)
		{
			return (float)this[n].average;
		}

		public override int GetItemAsInt(long n = 0)
		{
			// The cast truncates toward zero, so an average of 2.7 gives 2 and -2.7 gives -2;
			// GetItemAsLong below behaves the same way.
			return (int)this[n].average;
		}

		public override long GetItemAsLong(long n = 0)
		{
			return (long)this[n].average;
		}

		public override object GetItemAsObject(long n = 0)
		{
			// Returns the boxed average double, not the whole point.
			return this[n].average;
		}

		public override BVVariant GetItemAsVariant(long n = 0)
		{
			// Goes through GetItemAsDouble, so the variant holds the average as a double.
			return new BVVariant(GetItemAsDouble(n));
		}

		public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n = 0)
		{
			// This is the only getter that keeps min and max; it returns the stored point itself.
			return this[n];
		}


		internal override object GetSerializableData()
		{
            // Allocates three doubles per element, so an empty array yields an empty double array.
            double[] serializationData = new double[this.NumElements * 3];
            long j = 0;
            for (long i = 0; i < serializationData.Length; i += 3)
            {
                serializationData[i] = _theData[j].min;
                serializationData[i + 1] = _theData[j].max;
                serializationData[i + 2] = _theData[j].average;
                j++;
            }

			return serializationData;
		}
		internal override object GetSerializableData(long start_index, long stop_index)
		{
            // stop_index is exclusive: start 2 and stop 5 give 9 doubles holding elements 2, 3 and
            // 4 as min, max, average triples.
            double[] serializationData = new double[ 3 * (stop_index - start_index) ];
            long j = start_index;
            for (long i = 0; i < serializationData.Length; i += 3)
			{   
				serializationData[i] = _theData[j].min;
				serializationData[i + 1] = _theData[j].max;
				serializationData[i + 2] = _theData[j].average;
				j++;
			}
			return serializationData;
		}


		internal override H5DataTypeId GetHDF5DataType()
		{
			// Copies the native double type and forces little-endian order, so each field has a
			// fixed byte layout.
			H5DataTypeId typeDouble = H5T.copy(H5T.H5Type.NATIVE_DOUBLE);
			H5T.setOrder(typeDouble, H5T.Order.LE);
			// Builds one compound record of 24 bytes; the inserts below place Min at offset 0,
			// Average at offset 8 and Max at offset 16.
			H5DataTypeId tid = H5T.create(H5T.CreateClass.COMPOUND, 3 * sizeof(double));
			H5T.insert(tid, "Min", 0, typeDouble);
			H5T.insert(tid, "Average", sizeof(double), typeDouble);
			H5T.insert(tid, "Max", 2 * sizeof(double), typeDouble);
			// The temporary double type is released once inserted; the compound id is returned
			// open to the caller.
			H5T.close(typeDouble);
			return tid;
		}

        internal override BVDataItem AddTo(BVDataItem d)
        {
            // An empty operand short-circuits on either side: the empty item itself is returned
            // instead of a new result.
            if (this.NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }

            // Throws only when the lengths differ and neither side has exactly one element; a
            // one-element side is broadcast instead.
            if (this.NumElements != d.NumElements && (d.NumElements != 1 && this.NumElements != 1))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NOT_IMPLEMENTED,
                        "Tried to add a min/max/avg array and a " + d.GetType().ToString()
                        + " item of different length.");
            }
            BVDataItem tmp = null;
            // A one-element side is read at index 0 on every pass. For example, this with 3 points
            // plus d with 1 value gives 3 results, each an average plus d's single value.
            bool dMustStayConstant = d.NumElements == 1;
            bool thisMustStayConstant = this.NumElements == 1;
            long numElementsInResult = Math.Max(this.NumElements, d.NumElements);

            // The string check runs after the length check, so a string operand of incompatible
            // length raises NOT_IMPLEMENTED rather than VALUECONVERSION.
            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, "Cannot add strings to numeric data");
            }
            else if (d is BVComplexArray)
            {
                // A complex operand makes the result complex, with the average widened through
                // GetItemAsComplex.
                System.Numerics.Complex[] data = new System.Numerics.Complex[numElementsInResult];
                for (long i = 0; i < numElementsInResult; i++)
                {
                    data[i] = this.GetItemAsComplex(thisMustStayConstant ? 0 : i) + d.GetItemAsComplex(dMustStayConstant ? 0 : i);
                }
                tmp = BVDataItem.CreateDataItem(data);
            }
            else
            {
                // Any other operand is read through its own GetItemAsDouble, so its type decides
                // whether that conversion works or throws; the result is a double array.
                double[] data = new double[numElementsInResult];
                for (long i = 0; i < numElementsInResult; i++)
                {
                    data[i] = _theData[thisMustStayConstant ? 0 : i].average + d.GetItemAsDouble(dMustStayConstant ? 0 : i);
                }
                tmp = BVDataItem.CreateDataItem(data);
            }
            return tmp;
        }

        /// <summary>
        /// Same flow as AddTo with the operand order kept: each result is this average minus d's
        /// value.
        /// </summary>
        internal override BVDataItem Subtract(BVDataItem d)
        {
            if (this.NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }

            if (_theData.LongLength != d.NumElements && (d.NumElements != 1 && this.NumElements != 1))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NOT_IMPLEMENTED,
                        "Tried to subtract a min/max/avg array and a " + d.GetType().ToString()
                        + " item of different length.");
            }
            BVDataItem tmp = null;
            bool dMustStayConstant = d.NumElements == 1;
            bool thisMustStayConstant = this.NumElements == 1;
            long numElementsInResult = Math.Max(this.NumElements, d.NumElements);

            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, "Cannot subtract strings from numeric data");
            }
            else if (d is BVComplexArray)
            {
                System.Numerics.Complex[] data = new System.Numerics.Complex[numElementsInResult];
                for (long i = 0; i < numElementsInResult; i++)
                {
                    data[i] = this.GetItemAsComplex(thisMustStayConstant ? 0 : i) - d.GetItemAsComplex(dMustStayConstant ? 0 : i);
                }
                tmp = BVDataItem.CreateDataItem(data);
            }
            else
            {
                double[] data = new double[numElementsInResult];
                for (long i = 0; i < numElementsInResult; i++)
                {
                    data[i] = _theData[thisMustStayConstant ? 0 : i].average - d.GetItemAsDouble(dMustStayConstant ? 0 : i);
                }
                tmp = BVDataItem.CreateDataItem(data);
            }
            return tmp;
        }

        /// <summary>
        /// Same flow as AddTo, producing products of the averages with d's values.
        /// </summary>
        internal override BVDataItem Multiply(BVDataItem d)
        {
            if (this.NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }

            if (_theData.LongLength != d.NumElements && (d.NumElements != 1 && this.NumElements != 1))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NOT_IMPLEMENTED,
                        "Tried to multiply a min/max/avg array and a " + d.GetType().ToString()
                        + " item of different length.");
            }
            BVDataItem tmp = null;
            bool dMustStayConstant = d.NumElements == 1;
            bool thisMustStayConstant = this.NumElements == 1;
            long numElementsInResult = Math.Max(this.NumElements, d.NumElements);

            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, "Cannot multiply strings with numeric data");
            }
            else if (d is BVComplexArray)
            {
                System.Numerics.Complex[] data = new System.Numerics.Complex[numElementsInResult];
                for (long i = 0; i < numElementsInResult; i++)
                {
                    data[i] = this.GetItemAsComplex(thisMustStayConstant ? 0 : i) * d.GetItemAsComplex(dMustStayConstant ? 0 : i);
                }
                tmp = BVDataItem.CreateDataItem(data);
            }
            else
            {
                double[] data = new double[numElementsInResult];
                for (long i = 0; i < numElementsInResult; i++)
                {
                    data[i] = _theData[thisMustStayConstant ? 0 : i].average * d.GetItemAsDouble(dMustStayConstant ? 0 : i);
                }
                tmp = BVDataItem.CreateDataItem(data);
            }
            return tmp;
        }

        /// <summary>
        /// Same flow as AddTo, dividing this by d. In the double branch a zero divisor gives
        /// infinity or NaN under IEEE rules, not an exception.
        /// </summary>
        internal override BVDataItem DivideBy(BVDataItem d)
        {
            if (this.NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }

            if (_theData.LongLength != d.NumElements && (d.NumElements != 1 && this.NumElements != 1))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NOT_IMPLEMENTED,
                        "Tried to divide a min/max/avg array and a " + d.GetType().ToString()
                        + " item of different length.");
            }
            BVDataItem tmp = null;
            bool dMustStayConstant = d.NumElements == 1;
            bool thisMustStayConstant = this.NumElements == 1;
            long numElementsInResult = Math.Max(this.NumElements, d.NumElements);

            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, "Cannot divide numeric data by a string");
            }
            else if (d is BVComplexArray)
            {
                System.Numerics.Complex[] data = new System.Numerics.Complex[numElementsInResult];
                for (long i = 0; i < numElementsInResult; i++)
                {
                    data[i] = this.GetItemAsComplex(thisMustStayConstant ? 0 : i) / d.GetItemAsComplex(dMustStayConstant ? 0 : i);
                }
                tmp = BVDataItem.CreateDataItem(data);
            }
            else
            {
                double[] data = new double[numElementsInResult];
                for (long i = 0; i < numElementsInResult; i++)
                {
                    data[i] = _theData[thisMustStayConstant ? 0 : i].average / d.GetItemAsDouble(dMustStayConstant ? 0 : i);
                }
                tmp = BVDataItem.CreateDataItem(data);
            }
            return tmp;
        }
        /*** END USER CODE <<BVBundleItem_BVMinMaxAverageArray_>> ***/
    }


}
