/*
 * Wraps a spoolable array of 64-bit integers as a bundle data item, with the same constructors,
 * element accessors and broadcast arithmetic as the Int32 and float arrays. Add, subtract and
 * multiply give complex for complex operands and double for double, min/max/average or float
 * operands. Otherwise they give an Int64 result, computed in double and cast back. Division gives
 * complex for complex operands and double for everything else, so integer division never truncates
 * here.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Linq;
using System.Numerics;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVBundleData", "BVLongArrayData")]
#pragma warning disable 612
    [ContainedType(typeof(Int64))]
#pragma warning restore 612
    public class BVLongArray : GenericDataItemBase<Int64>
    {
        /// <summary>
        /// Bytes per stored element: 8, taken from sizeof(Int64).
        /// </summary>
        public override int SizeOfOneElement
        {
            get { return sizeof(Int64); }
        }

        internal BVLongArray(Int64[] d)
            : base(d)
        {
        }

        /// <summary>
        /// Single-value form, used by ItemAtIndex and by the parameterless constructor.
        /// </summary>
        internal BVLongArray(Int64 d)
            : base(d, 1)
        {
        }

        internal BVLongArray()
            : this(0)
        {
        }

        internal BVLongArray(ISpoolableDataArray<Int64> d) : base(d) { }

        protected BVLongArray(BVLongArray other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
        {
        }

        internal BVLongArray(AllocLengthDataType n)
            : base(n)
        {
        }

        /// <summary>
        /// The base constructor runs first, then _theData is replaced by the Int64[] stored in p
        /// under the runtime type's key, with MIN_ELEMENTS_TO_ALLOCATE passed to the factory. An
        /// Int32[] entry fails this cast with InvalidCastException.
        /// </summary>
        protected BVLongArray(ArgMap p) : base(p)
        {
            _theData = SpoolableArrayFactory<Int64>.CreateWithData((Int64[])p.Get(ArgMapKeyForClass(GetType())), MIN_ELEMENTS_TO_ALLOCATE);
        }
        

        /// <summary>
        /// Reads _theData directly and wraps the element in a new single-value BVLongArray.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index)
        {
            return new BVLongArray(_theData[index]);
        }

        /// <summary>
        /// Converts only element 0; further elements are ignored.
        /// </summary>
        public static implicit operator Int64(BVLongArray d)
        {
            return d._theData[0];
        }


        /// <summary>
        /// The source is an Int32[], not Int64[]. LINQ widens each element into a new Int64 array,
        /// so later changes to the source array do not reach the item.
        /// </summary>
        public static implicit operator BVLongArray(Int32[] d)
        {
            return new BVLongArray(d.Select(item => (Int64)item).ToArray());
        }

        public override Complex GetItemAsComplex(Int64 n = 0)
        {
            return (System.Numerics.Complex)this[n];
        }

        public override double GetItemAsDouble(Int64 n = 0)
        {
            return this[n];
        }

        /// <summary>
        /// long to float keeps about 24 significant bits, so large values round to the nearest
        /// representable float.
        /// </summary>
        public override float GetItemAsFloat(Int64 n = 0)
        {
            return this[n];
        }

        /// <summary>
        /// Narrowing cast; for values outside the Int32 range the result depends on the checked or
        /// unchecked context.
        /// </summary>
        public override Int32 GetItemAsInt(Int64 n = 0)
        {
            return (Int32)this[n];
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
        /// The variant carries the Int64 value itself, read through GetItemAsLong.
        /// </summary>
        public override BVVariant GetItemAsVariant(Int64 n = 0)
        {
            return new BVVariant(this.GetItemAsLong(n));
        }

        public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(Int64 n = 0)
        {
            return new MinMaxAvgDataPoint((double)this[n]);
        }
        

        /// <summary>
        /// Copies NATIVE_LLONG and forces little-endian order, matching the Int32 array's handling.
        /// </summary>
        internal override H5DataTypeId GetHDF5DataType()
        {
            H5DataTypeId type = H5T.copy(H5T.H5Type.NATIVE_LLONG);
            H5T.setOrder(type, H5T.Order.LE);
            return type;
        }

        /// <summary>
        /// Adds d with the same empty-operand and broadcast rules as the other arrays. Example:
        /// [1,2,3] plus a BVFloatArray [0.5] gives doubles [1.5,2.5,3.5], because here float
        /// operands are promoted to double rather than kept as float.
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
            // Lengths must match unless one side has exactly one element.
            if ((this.NumElements != d.NumElements) && d.NumElements != 1 && this.NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to add an Int64 array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem sum = null;        
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = this.NumElements == 1;
            Int64 numElementsToCreate = Math.Max(this.NumElements, d.NumElements);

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
            else if ((d is BVDoubleArray) || (d is BVMinMaxAverageArray) || (d is BVFloatArray))
            {
                // Float, double and min/max/average operands are all read through GetItemAsDouble.
                double[] retVal = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = (this._theData[isSingular ? 0 : i] + d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            else
            {
                // Int32, Int64 and any other non-string items land here. The sum is formed in
                // double and cast back to Int64, truncating toward zero. Double holds integers
                // exactly only up to 2^53, so larger sums can differ from pure integer addition.
                Int64[] retVal = new Int64[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = (Int64)(this._theData[isSingular ? 0 : i] + d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            return sum;
        }
        /// <summary>
        /// Computes this minus d with AddTo's rules. Example: [10,20] minus an Int32 [3] passes
        /// through double and gives Int64 [7,17].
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
            if (this._theData.LongLength != d.NumElements && d.NumElements != 1 && this.NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to subtract an Int64 array and a " + d.GetType().ToString() + " item of different length.");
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
            else if ((d is BVDoubleArray) || (d is BVMinMaxAverageArray) || (d is BVFloatArray))
            {
                double[] temp = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    temp[i] = (this._theData[isSingular ? 0 : i] - d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            else
            {
                Int64[] temp = new Int64[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    temp[i] = (Int64)(this._theData[isSingular ? 0 : i] - d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            return retVal;
        }

        /// <summary>
        /// Products follow AddTo's branching. Example: [4] times a float [2.5] gives double [10],
        /// and [4] times an Int64 [3] gives Int64 [12] through a double product.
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
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to multiply an Int64 array and a " + d.GetType().ToString() + " item of different length.");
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
            else if ((d is BVDoubleArray) || (d is BVMinMaxAverageArray) || (d is BVFloatArray))
            {
                double[] retVal = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = (this._theData[isSingular ? 0 : i] * d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            else
            {
                Int64[] retVal = new Int64[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    // The product is formed in double before the cast, so the 2^53 exactness limit
                    // applies to the product, not to the factors.
                    retVal[i] = (Int64)(this._theData[isSingular ? 0 : i] * d.GetItemAsDouble(dIsSingular ? 0 : i));
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            return prod;
        }

        /// <summary>
        /// Any operand other than complex is divided as double. So [7] divided by a long [2] gives
        /// 3.5, and division by an integer zero gives infinity or NaN without throwing.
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
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to divide an Int64 array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem quotient = null;         
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = this.NumElements == 1;
            Int64 numElementsToCreate = Math.Max(this.NumElements, d.NumElements);
            
            // Strings are rejected only after the empty and length checks above.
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
            else
            {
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
