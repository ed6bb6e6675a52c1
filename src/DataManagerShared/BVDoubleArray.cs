/*
 * Keeps doubles in a spoolable array through the shared generic base. It adds the double
 * conversions, the HDF5 native double type and element-wise arithmetic. Each arithmetic operator
 * goes through one Combine step, which picks a double or a complex result from the other operand's
 * type.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Numerics;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Double-precision array item, the widest real type: arithmetic with it gives doubles, or
    /// complex values when the other operand is complex.
    /// </summary>
    [Keys("BVBundleData", "BVDoubleArrayData")]
    [ContainedType(typeof(Double))]
    public class BVDoubleArray : GenericDataItemBase<double>
    {
        public override int SizeOfOneElement { get { return sizeof(double); } }

        internal BVDoubleArray(double[] d) : base(d) { }
        internal BVDoubleArray(double d) : base(d, 1) { }
        /// <summary>
        /// The parameterless form holds one element, 0.0, not an empty array.
        /// </summary>
        internal BVDoubleArray() : this(0.0) { }
        internal BVDoubleArray(ISpoolableDataArray<double> d) : base(d) { }
        /// <summary>
        /// The base class builds copies and empty items of this type by reflection, through this
        /// constructor and the AllocLengthDataType one.
        /// </summary>
        protected BVDoubleArray(BVDoubleArray other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num) { }
        internal BVDoubleArray(AllocLengthDataType n) : base(n) { }
        protected BVDoubleArray(ArgMap p) : base(p)
        {
            // The base constructor leaves the data unset. The values are the double[] stored under
            // the key of the runtime type.
            _theData = SpoolableArrayFactory<double>.CreateWithData((double[])p.Get(ArgMapKeyForClass(GetType())), MIN_ELEMENTS_TO_ALLOCATE);
        }

        /// <summary>
        /// Returns a new one-element array holding the value at that index.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index) { return new BVDoubleArray(this[index]); }

        public static implicit operator double[](BVDoubleArray d) { return d._theData.ToCustomArray; }
        public static implicit operator double(BVDoubleArray d) { return d._theData[0]; }
        public static implicit operator BVDoubleArray(double[] d) { return new BVDoubleArray(d); }

        public override Complex GetItemAsComplex(long n = 0) { return this[n]; }
        public override double GetItemAsDouble(long n = 0) { return this[n]; }
        public override float GetItemAsFloat(long n = 0) { return (float)this[n]; }
        /// <summary>
        /// The int and long casts truncate toward zero: 3.7 gives 3, and -3.7 gives -3.
        /// </summary>
        public override int GetItemAsInt(long n = 0) { return (int)this[n]; }
        public override long GetItemAsLong(long n = 0) { return (long)this[n]; }
        public override object GetItemAsObject(long n = 0) { return this[n]; }
        public override BVVariant GetItemAsVariant(long n = 0) { return new BVVariant(this[n]); }
        public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n = 0) { return new MinMaxAvgDataPoint(this[n]); }

        /// <summary>
        /// H5T.copy gives a new type handle, which the caller closes.
        /// </summary>
        internal override H5DataTypeId GetHDF5DataType() { return H5T.copy(H5T.H5Type.NATIVE_DOUBLE); }

        /// <summary>
        /// This item is the left operand: Subtract gives this - d, and DivideBy gives this / d.
        /// </summary>
        internal override BVDataItem AddTo(BVDataItem d) { return Combine(d, "add", (a, b) => a + b, (a, b) => a + b); }
        internal override BVDataItem Subtract(BVDataItem d) { return Combine(d, "subtract", (a, b) => a - b, (a, b) => a - b); }
        internal override BVDataItem Multiply(BVDataItem d) { return Combine(d, "multiply", (a, b) => a * b, (a, b) => a * b); }
        internal override BVDataItem DivideBy(BVDataItem d) { return Combine(d, "divide", (a, b) => a / b, (a, b) => a / b); }

        /// <summary>
        /// Element-wise, with the same rules as the other numeric arrays: an empty operand is the
        /// result, a single element is used at every position, other lengths must match.
        /// </summary>
        private BVDataItem Combine(BVDataItem d, string verb, Func<double, double, double> op, Func<Complex, Complex, Complex> complexOp)
        {
            // The checks run in this order, so an empty operand is returned itself, not a copy,
            // before the length or string checks. An empty string array is therefore returned
            // without an error.
            if (NumElements == 0) return this;
            if (d.NumElements == 0) return d;
            // Lengths must match unless either side has exactly one element. For example, lengths
            // 3 and 1 pass, but 3 and 2 throw.
            if (NumElements != d.NumElements && d.NumElements != 1 && NumElements != 1)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH, "Tried to " + verb + " a double array and a " + d.GetType().ToString() + " item of different length.");
            if (d is BVStringArray)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.Cant_do_arithmatic_operations_with_strings, "Cannot " + verb + " strings and numeric data");
            long count = Math.Max(NumElements, d.NumElements);
            bool isSingular = NumElements == 1, dIsSingular = d.NumElements == 1;
            // A complex operand gives a complex result. Otherwise, for example, [1, 2, 3] + [10]
            // gives the doubles [11, 12, 13].
            if (d is BVComplexArray)
            {
                Complex[] c = new Complex[count];
                for (long i = 0; i < count; i++)
                    c[i] = complexOp(this[isSingular ? 0 : i], d.GetItemAsComplex(dIsSingular ? 0 : i));
                return BVDataItem.CreateDataItem(c);
            }
            double[] r = new double[count];
            for (long i = 0; i < count; i++)
                r[i] = op(this[isSingular ? 0 : i], d.GetItemAsDouble(dIsSingular ? 0 : i));
            return BVDataItem.CreateDataItem(r);
        }
    }
}
