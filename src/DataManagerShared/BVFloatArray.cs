/*
 * Wraps a spoolable array of single-precision floats as a bundle data item, with conversions and
 * element-wise arithmetic. Constructors fill _theData from a whole array, a single value, another
 * item, a preallocated length or an ArgMap entry, and every reader goes through the indexer or
 * _theData. Each arithmetic method follows the same steps. It returns an empty operand unchanged
 * and rejects lengths that differ unless one side has a single element. It then rejects string
 * operands, picks the result element type from the other operand, and builds a new item through
 * BVDataItem.CreateDataItem.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Linq;
using System.Numerics;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVBundleData", "BVFloatArrayData")]
#pragma warning disable 612
    [ContainedType(typeof(Single))]
#pragma warning restore 612
    public class BVFloatArray : GenericDataItemBase<float>
    {
        /// <summary>
        /// Bytes per stored element: 4, taken from sizeof(float).
        /// </summary>
        public override int SizeOfOneElement
        {
            get { return sizeof(float); }
        }

        /// <summary>
        /// Reads one element through the indexer and wraps it in a new single-value BVFloatArray,
        /// so the returned item holds the value rather than referring back to this array.
        /// </summary>
        public override BVBundleItem ItemAtIndex(Int64 index)
        {
            return new BVFloatArray(this[index]);
        }

        internal BVFloatArray(float[] d)
            : base(d)
        {
        }

        /// <summary>
        /// Single-value form, used by ItemAtIndex and by the parameterless constructor below.
        /// </summary>
        internal BVFloatArray(float d)
            : base(d, 1)
        {
        }

        /// <summary>
        /// Delegates to the single-value constructor with 0f.
        /// </summary>
        internal BVFloatArray()
            : this(0f)
        {
        }

        internal BVFloatArray(ISpoolableDataArray<float> d)
            : base(d)
        {
        }

        protected BVFloatArray(BVFloatArray other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
        {
        }

        internal BVFloatArray(AllocLengthDataType n)
            : base(n)
        {
        }

        /// <summary>
        /// The base constructor runs first, then _theData is replaced by the float[] stored in p
        /// under the key for the runtime type, so a subclass reads its own key.
        /// MIN_ELEMENTS_TO_ALLOCATE is passed to the factory. An entry that is not a float[] fails
        /// the cast with InvalidCastException.
        /// </summary>
        protected BVFloatArray(ArgMap p) : base(p)
        {
            _theData = SpoolableArrayFactory<float>.CreateWithData((float[])p.Get(ArgMapKeyForClass(GetType())), MIN_ELEMENTS_TO_ALLOCATE);
        }

        /// <summary>
        /// Lets a BVFloatArray be passed where a float[] is expected, handing out the data through
        /// ToCustomArray.
        /// </summary>
        public static implicit operator float[](BVFloatArray d)
        {
            return d._theData.ToCustomArray;
        }

        /// <summary>
        /// Reads only element 0; any further elements are ignored by this conversion.
        /// </summary>
        public static implicit operator float(BVFloatArray d)
        {
            return d._theData[0];
        }


        /// <summary>
        /// Lets a float[] be assigned directly to a BVFloatArray through the internal array
        /// constructor.
        /// </summary>
        public static implicit operator BVFloatArray(float[] d)
        {
            return new BVFloatArray(d);
        }

        /// <summary>
        /// The float widens to a Complex with a zero imaginary part.
        /// </summary>
        public override Complex GetItemAsComplex(Int64 n = 0)
        {
            return (System.Numerics.Complex)this[n];
        }

        public override float GetItemAsFloat(Int64 n = 0)
        {
            return this[n];
        }

        public override double GetItemAsDouble(Int64 n = 0)
        {
            return this[n];
        }

        /// <summary>
        /// The (int) cast truncates toward zero: 2.7f gives 2 and -2.7f gives -2.
        /// </summary>
        public override int GetItemAsInt(Int64 n = 0)
        {
            return (int)this[n];
        }

        public override Int64 GetItemAsLong(Int64 n = 0)
        {
            return (Int64)this[n];
        }

        public override object GetItemAsObject(Int64 n = 0)
        {
            return this[n];
        }

        /// <summary>
        /// Widens through GetItemAsFloat to double, so the variant always carries a double, not a
        /// float.
        /// </summary>
        public override BVVariant GetItemAsVariant(Int64 n = 0)
        {
            return new BVVariant((double)GetItemAsFloat(n));
        }

        public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(Int64 n = 0)
        {
            // Builds the data point from the single value converted to double.
            return new MinMaxAvgDataPoint((double)this[n]);
        }


        /// <summary>
        /// H5T.copy returns a new, modifiable datatype id instead of the predefined NATIVE_FLOAT
        /// handle. Unlike the integer arrays, no byte order is set, so the native order applies.
        /// </summary>
        internal override HDF5DotNet.H5DataTypeId GetHDF5DataType()
        {
            return H5T.copy(H5T.H5Type.NATIVE_FLOAT);
        }


        /// <summary>
        /// Adds d element by element. An empty this returns this; otherwise an empty d returns d,
        /// so an empty operand wins whatever the other length. Example: [1,2,3] plus a one-element
        /// BVDoubleArray [0.5] takes the double branch and passes [1.5,2.5,3.5] to CreateDataItem.
        /// </summary>
        internal override BVDataItem AddTo(BVDataItem d)
        {
            if (NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }
            // Lengths must match unless either side holds exactly one element, which is then
            // reused at every index. This check runs before the type checks, so a string item of
            // mismatched length raises the length error, not the string error.
            if ((NumElements != d.NumElements) && d.NumElements != 1 && NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to add a float array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem sum = null;
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = NumElements == 1;
            // Result length is the longer side; with one side singular it equals the other side's
            // length.
            Int64 numElementsToCreate = Math.Max(NumElements, d.NumElements);

            // The order of the type tests sets the promotion. Complex wins over double, and any
            // other non-string item, including integer arrays, falls to the float branch.
            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_CANNOT_ADD_STRINGS_TO_NUMERIC, "Cannot add strings to numeric data");
            }
            else if (d is BVComplexArray)
            {
                System.Numerics.Complex[] retVal = new System.Numerics.Complex[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    // The ternaries pin a singular side to element 0, so [2] plus complex [1+i, 3]
                    // gives [3+i, 5].
                    retVal[i] = this.GetItemAsComplex(isSingular ? 0 : i) + d.GetItemAsComplex(dIsSingular ? 0 : i);
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            else if ((d is BVDoubleArray) || (d is BVMinMaxAverageArray))
            {
                double[] retVal = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    // The float element widens to double before adding, so the sum keeps double
                    // precision.
                    retVal[i] = this._theData[isSingular ? 0 : i] + d.GetItemAsDouble(dIsSingular ? 0 : i);
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            else
            {
                // The fallback reads d through GetItemAsFloat, so an Int32 or Int64 operand is
                // converted to float and the result stays float.
                float[] retVal = new float[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this._theData[isSingular ? 0 : i] + d.GetItemAsFloat(dIsSingular ? 0 : i);
                }
                sum = BVDataItem.CreateDataItem(retVal);
            }
            return sum;
        }
        /// <summary>
        /// Computes this minus d with the same empty, length and type rules as AddTo, reading this
        /// item's length from _theData.LongLength in the length test. Example: singular [10] minus
        /// a float [1,2,3] gives [9,8,7].
        /// </summary>
        internal override BVDataItem Subtract(BVDataItem d)
        {
            if (NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }
            if (this._theData.LongLength != d.NumElements && d.NumElements != 1 && NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to subtract a float array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem retVal = null;
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = NumElements == 1;
            Int64 numElementsToCreate = Math.Max(NumElements, d.NumElements);

            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_CANNOT_SUBTRACT_STRINGS_FROM_NUMERIC, "Cannot subtract strings from numeric data");
            }
            else if (d is BVComplexArray)
            {
                System.Numerics.Complex[] temp = new System.Numerics.Complex[numElementsToCreate];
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
                    temp[i] = this._theData[isSingular ? 0 : i] - d.GetItemAsDouble(dIsSingular ? 0 : i);
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            else
            {
                float[] temp = new float[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    temp[i] = this._theData[isSingular ? 0 : i] - d.GetItemAsFloat(dIsSingular ? 0 : i);
                }
                retVal = BVDataItem.CreateDataItem(temp);
            }
            return retVal;
        }

        /// <summary>
        /// Same branching as AddTo with products. A one-element operand scales every element:
        /// [1,2,3] times [2] gives [2,4,6].
        /// </summary>
        internal override BVDataItem Multiply(BVDataItem d)
        {
            if (NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }
            if (this._theData.LongLength != d.NumElements && d.NumElements != 1 && NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to multiply a float array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem prod = null;            
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = NumElements == 1;
            Int64 numElementsToCreate = Math.Max(NumElements, d.NumElements);

            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_CANNOT_MULTIPLY_STRINGS_WITH_NUMERIC, "Cannot multiply strings with numeric data");
            }
            else if (d is BVComplexArray)
            {
                System.Numerics.Complex[] retVal = new System.Numerics.Complex[numElementsToCreate];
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
                    retVal[i] = this._theData[isSingular ? 0 : i] * d.GetItemAsDouble(dIsSingular ? 0 : i);
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            else
            {
                float[] retVal = new float[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this._theData[isSingular ? 0 : i] * d.GetItemAsFloat(dIsSingular ? 0 : i);
                }
                prod = BVDataItem.CreateDataItem(retVal);
            }
            return prod;
        }

        /// <summary>
        /// Same branching as AddTo, dividing this by d. Float and double division by zero give
        /// infinity or NaN instead of throwing: [1,0] divided by float [0] gives [Infinity, NaN].
        /// Complex operands use System.Numerics.Complex division.
        /// </summary>
        internal override BVDataItem DivideBy(BVDataItem d)
        {
            if (NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }
            if (this._theData.LongLength != d.NumElements && d.NumElements != 1 && NumElements != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to divide a float array and a " + d.GetType().ToString() + " item of different length.");
            }

            BVDataItem quotient = null;
            bool dIsSingular = (d.NumElements == 1);
            bool isSingular = NumElements == 1;
            Int64 numElementsToCreate = Math.Max(NumElements, d.NumElements);
            if (d is BVStringArray)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_CANNOT_DIVIDE_NUMERIC_DATA_BY_A_STRING, "Cannot divide numeric data by a string");
            }
            else if (d is BVComplexArray)
            {
                System.Numerics.Complex[] retVal = new System.Numerics.Complex[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this.GetItemAsComplex(isSingular ? 0 : i) / d.GetItemAsComplex(dIsSingular ? 0 : i);
                }
                quotient = BVDataItem.CreateDataItem(retVal);
            }
            else if ((d is BVDoubleArray) || (d is BVMinMaxAverageArray))
            {
                double[] retVal = new double[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this._theData[isSingular ? 0 : i] / d.GetItemAsDouble(dIsSingular ? 0 : i);
                }
                quotient = BVDataItem.CreateDataItem(retVal);
            }
            else
            {
                float[] retVal = new float[numElementsToCreate];
                for (Int64 i = 0; i < numElementsToCreate; i++)
                {
                    retVal[i] = this._theData[isSingular ? 0 : i] / d.GetItemAsFloat(dIsSingular ? 0 : i);
                }
                quotient = BVDataItem.CreateDataItem(retVal);
            }
            return quotient;
        }
    }
}
