/*
 * Wraps a spoolable array of 32-bit integers as a bundle data item, with the same constructor set,
 * accessors and broadcast arithmetic as the float array. Add, subtract and multiply choose the
 * result type from the other operand in a fixed order. That order is complex first, then double
 * for double or min/max/average items, then float, then Int64, and Int32 for anything else.
 * Division differs: apart from complex and float operands it always produces doubles, so integer
 * division here never truncates.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Linq;
using System.Numerics;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVBundleData", "BVIntArrayData")]
#pragma warning disable 612
    [ContainedType(typeof(Int32))]
#pragma warning restore 612
    public class BVIntArray : GenericDataItemBase<Int32>
    {
        /// <summary>
        /// Bytes per stored element: 4, taken from sizeof(Int32).
        /// </summary>
        public override int SizeOfOneElement
        {
            get { return sizeof(Int32); }
        }

        internal BVIntArray(Int32[] d)
            : base(d)
        {
        }

        /// <summary>
        /// Single-value form, used by ItemAtIndex and by the parameterless constructor.
        /// </summary>
        internal BVIntArray(Int32 d)
            : base(d, 1)
        {
        }

        internal BVIntArray(ISpoolableDataArray<Int32> d) : base(d) { }

        internal BVIntArray()
            : this(0)
        {
        }
               

        protected BVIntArray(BVIntArray other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
        {
        }

        internal BVIntArray(AllocLengthDataType n)
            : base(n)
        {
        }


        /// <summary>
        /// The base constructor runs first, then _theData is replaced by the Int32[] stored in p
        /// under the runtime type's key, with MIN_ELEMENTS_TO_ALLOCATE passed to the factory. An
        /// entry of another array type fails the cast with InvalidCastException.
        /// </summary>
        protected BVIntArray(ArgMap p) : base(p)
        {
            _theData = SpoolableArrayFactory<Int32>.CreateWithData((Int32[])p.Get(ArgMapKeyForClass(GetType())), MIN_ELEMENTS_TO_ALLOCATE);
        }
        

        /// <summary>
        /// Reads _theData directly, not the indexer, and wraps the element in a new single-value
        /// BVIntArray.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index)
        {
            return new BVIntArray(_theData[index]);
        }

        /// <summary>
        /// Converts only element 0; further elements are ignored.
        /// </summary>
        public static implicit operator Int32(BVIntArray d)
        {
            return d._theData[0];
        }


        /// <summary>
        /// Only this direction is declared here; no implicit conversion from BVIntArray to Int32[]
        /// appears in this class.
        /// </summary>
        public static implicit operator BVIntArray(Int32[] d)
        {
            return new BVIntArray(d);
        }


        public override Complex GetItemAsComplex(Int64 n = 0)
        {
            // Widens to a Complex with a zero imaginary part.
            return (System.Numerics.Complex)this[n];
        }


        public override double GetItemAsDouble(Int64 n = 0)
        {
            return this[n];
        }

        /// <summary>
        /// Int32 to float is exact only up to 2^24 in magnitude, so 16777217 becomes 16777216.
        /// </summary>
        public override float GetItemAsFloat(Int64 n = 0)
        {
            return this[n];
        }

        public override Int32 GetItemAsInt(Int64 n = 0)
        {
            return this[n];
        }

        public override Int64 GetItemAsLong(Int64 n = 0)
        {
            return this[n];
        }

        public override object GetItemAsObject(Int64 n = 0)
        {
            return this[n];
        }

        /// <summary>
        /// The variant carries the Int32 itself, unlike the float array, which stores a double.
        /// </summary>
        public override BVVariant GetItemAsVariant(Int64 n = 0)
        {
            return new BVVariant(this.GetItemAsInt(n));
        }

        public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(Int64 n = 0)
        {
            return new MinMaxAvgDataPoint((double)this[n]);
        }
        

        /// <summary>
        /// Copies NATIVE_INT and forces little-endian order, so the stored layout does not follow
        /// the host's native order.
        /// </summary>
        internal override H5DataTypeId GetHDF5DataType()
        {
            H5DataTypeId type = H5T.copy(H5T.H5Type.NATIVE_INT);
            H5T.setOrder(type, H5T.Order.LE);
            return type;
        }

        /// <summary>
        /// Adds d element by element. An empty this returns this; otherwise an empty d returns d.
        /// Example: [1,2,3] plus a one-element BVLongArray [10] takes the Int64 branch and gives
        /// [11,12,13].
        /// </summary>
        internal override BVDataItem AddTo(BVDataItem d)
        {
            if (this.NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }
            // Mismatched lengths are accepted only when one side has exactly one element; that
            // element is reused at every index.
            if ((this.NumElements != d.NumElements) && d.NumElements != 1 && this.NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to add an Int32 array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem sum = null;
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = this.NumElements == 1;
            Int64 numElementsToCreate = Math.Max(this.NumElements, d.NumElements);
            
            // Branch order decides promotion, and strings are rejected only after the length
            // check. A BVFloatArray operand keeps the result in float, so Int32 values above 2^24
            // can round when mixed with floats.
            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_CANNOT_ADD_STRINGS_TO_NUMERIC, "Cannot add strings to numeric data");
            }
            else if (d is BVComplexArray)
            {
                Complex[] retVal = new Complex[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this.GetItemAsComplex(isSingular ? 0 : i) + d.GetItemAsComplex(dIsSingular ? 0 : i);
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            else if ((d is BVDoubleArray) || (d is BVMinMaxAverageArray))
            {
                double[] retVal = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    // The Int32 element widens to double implicitly before the addition.
                    retVal[i] = (this._theData[isSingular ? 0 : i] + d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            else if (d is BVFloatArray)
            {
                float[] retVal = new float[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    // The Int32 element is converted to float before adding, giving a float sum.
                    retVal[i] = (this._theData[isSingular ? 0 : i] + d.GetItemAsFloat(dIsSingular ? 0 : i));
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            else if (d is BVLongArray)
            {
                Int64[] retVal = new Int64[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    // The Int32 element widens to Int64 to match GetItemAsLong, so the sum is
                    // formed in 64 bits and cannot overflow for any pair of an Int32 and a value
                    // that fits in Int32.
                    retVal[i] = (this._theData[isSingular ? 0 : i] + d.GetItemAsLong(dIsSingular ? 0 : i));
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            else
            {
                // The fallback covers Int32 items and any other non-string type, reading d through
                // GetItemAsInt. The sum is a 32-bit addition whose overflow behaviour follows the
                // build's checked or unchecked setting.
                Int32[] retVal = new Int32[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = (this._theData[isSingular ? 0 : i] + d.GetItemAsInt(dIsSingular ? 0 : i));
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            return sum;
        }
        /// <summary>
        /// Computes this minus d with the same empty, length and promotion rules as AddTo, reading
        /// this item's length from _theData.LongLength in the length test. Example: Int32 [5] minus
        /// Int32 [1,2] gives [4,3].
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
            // One side with a single element lets any length pass; otherwise both lengths must
            // agree.
            if (this._theData.LongLength != d.NumElements && d.NumElements != 1 && this.NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to subtract an Int32 array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem retVal = null;
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = this.NumElements == 1;
            Int64 numElementsToCreate = Math.Max(this.NumElements, d.NumElements);
            
            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_CANNOT_SUBTRACT_STRINGS_FROM_NUMERIC, "Cannot subtract strings from numeric data");
            }
            else if (d is BVComplexArray)
            {
                Complex[] temp = new Complex[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    temp[i] = this.GetItemAsComplex(isSingular ? 0 : i) - d.GetItemAsComplex(dIsSingular ? 0 : i);
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            else if ((d is BVDoubleArray) || (d is BVMinMaxAverageArray))
            {
                double[] temp = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    temp[i] = (this._theData[isSingular ? 0 : i] - d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            else if (d is BVFloatArray)
            {
                float[] temp = new float[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    temp[i] = (this._theData[isSingular ? 0 : i] - d.GetItemAsFloat(dIsSingular ? 0 : i));
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            else if (d is BVLongArray)
            {
                Int64[] temp = new Int64[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    temp[i] = (this._theData[isSingular ? 0 : i] - d.GetItemAsLong(dIsSingular ? 0 : i));
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            else
            {
                Int32[] temp = new Int32[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    temp[i] = (this._theData[isSingular ? 0 : i] - d.GetItemAsInt(dIsSingular ? 0 : i));
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            return retVal;
        }

        /// <summary>
        /// Same branching as AddTo with products. In the Int64 branch, 100000 times a long [100000]
        /// gives 10000000000, which fits in Int64 but not in Int32.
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
            if (this._theData.LongLength != d.NumElements && d.NumElements != 1 && this.NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to multiply an Int32 array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem prod = null;            
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = this.NumElements == 1;
            Int64 numElementsToCreate = Math.Max(this.NumElements, d.NumElements);
            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_CANNOT_MULTIPLY_STRINGS_WITH_NUMERIC, "Cannot multiply strings with numeric data");
            }
            else if (d is BVComplexArray)
            {
                Complex[] retVal = new Complex[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this.GetItemAsComplex(isSingular ? 0 : i) * d.GetItemAsComplex(dIsSingular ? 0 : i);
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            else if ((d is BVDoubleArray) || (d is BVMinMaxAverageArray))
            {
                double[] retVal = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = (this._theData[isSingular ? 0 : i] * d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            else if (d is BVFloatArray)
            {
                float[] retVal = new float[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = (this._theData[isSingular ? 0 : i] * d.GetItemAsFloat(dIsSingular ? 0 : i));
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            else if (d is BVLongArray)
            {
                Int64[] retVal = new Int64[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    // Both factors are 64-bit here, since the Int32 element widens to match
                    // GetItemAsLong.
                    retVal[i] = (this._theData[isSingular ? 0 : i] * d.GetItemAsLong(dIsSingular ? 0 : i));
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            else
            {
                Int32[] retVal = new Int32[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    // Int32 times Int32 stays 32-bit, so a large product follows the build's
                    // overflow setting.
                    retVal[i] = (this._theData[isSingular ? 0 : i] * d.GetItemAsInt(dIsSingular ? 0 : i));
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            return prod;
        }

        /// <summary>
        /// There is no Int32 or Int64 branch: any operand other than complex or float is divided as
        /// double. Example: [7] divided by an Int32 [2] gives 3.5, not 3, and dividing by an
        /// integer zero gives infinity or NaN instead of a DivideByZeroException.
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
            if (this._theData.LongLength != d.NumElements && d.NumElements != 1 && this.NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to divide an Int32 array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem quotient = null;
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = this.NumElements == 1;
            Int64 numElementsToCreate = Math.Max(this.NumElements, d.NumElements);
            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_CANNOT_DIVIDE_NUMERIC_DATA_BY_A_STRING, "Cannot divide numeric data by a string");
            }
            else if (d is BVComplexArray)
            {
                Complex[] retVal = new Complex[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this.GetItemAsComplex(isSingular ? 0 : i) / d.GetItemAsComplex(dIsSingular ? 0 : i);
                }
                quotient = BVDataItem.CreateDataItem(retVal);
            }
            else if (d is BVFloatArray)
            {                
                // A float operand gives a float result, with each Int32 converted to float before
                // dividing.
                float[] retVal = new float[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this._theData[isSingular ? 0 : i] / d.GetItemAsFloat(dIsSingular ? 0 : i);
                }
                quotient = BVDataItem.CreateDataItem(retVal);
            }
            else
            {
                // Double, min/max/average, Int32 and Int64 operands all land here and are read
                // through GetItemAsDouble.
                double[] retVal = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this._theData[isSingular ? 0 : i] / d.GetItemAsDouble(dIsSingular ? 0 : i);
                }
                quotient = BVDataItem.CreateDataItem(retVal);
            }
            return quotient;
        }
    }
}
