using System;
using System.Numerics;

using Keysight.CommunicationsFabric.Protocol;

using Csh5 = HDF5DotNet.H5;
using HDF5DotNet;


namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// This wrapper contains arrays of complex numbers.
    /// </summary>
    [KeysAttribute("BVBundleData", "BVComplexArrayData")]
    [ContainedType(typeof(System.Numerics.Complex))]
    public class BVComplexArray : GenericDataItemBase<System.Numerics.Complex>
    {
        #region Public Methods
            
        /// <summary>
        /// Gets the size of one element (in memory, in bytes).
        /// </summary>
        /// <value>
        /// The size of one element.
        /// </value>
        public override int SizeOfOneElement
        {
            get
            {
                // 16 bytes, because a System.Numerics.Complex holds two 8-byte doubles.
                return 16;
            }
        }
        #endregion Public Methods


        #region Implicit conversions


        public override BVBundleItem ItemAtIndex(long index)
        {
            // Wraps the single element at index in a new one-element item.
            return new BVComplexArray(_theData[index]);
        }

        public static implicit operator System.Numerics.Complex[](BVComplexArray d)
        {
            return d._theData.ToCustomArray;
        }


        public static implicit operator System.Numerics.Complex(BVComplexArray d)
        {
            // Only the first element is converted; the rest are dropped.
            return d._theData[0];
        }


        public static implicit operator BVComplexArray(System.Numerics.Complex[] d)
        {
            return new BVComplexArray(d);
        }
        #endregion


        #region Value getters
        /// <summary>
        /// Gets the value of the specified item as a Complex.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public override Complex GetItemAsComplex(long n=0)
        {
            return this[n];
        }

        /// <summary>
        /// Gets the value of the specified item as a double.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public override double GetItemAsDouble(long n=0)
        {
            // Conversions to real types use the magnitude, so phase and sign are lost: 3+4i gives
            // 5, and -2 gives 2.
            return this[n].Magnitude;
        }

        /// <summary>
        /// Gets the value of the specified item as a float.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public override float GetItemAsFloat(long n=0)
        {
            return (float)this[n].Magnitude;
        }

        /// <summary>
        /// Gets the value of the specified item as an int.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public override int GetItemAsInt(long n=0)
        {
            // The cast truncates toward zero, so a magnitude of 5.9 gives 5.
            return (int)this[n].Magnitude;
        }

        /// <summary>
        /// Gets the value of the specified item as an Int64.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public override Int64 GetItemAsLong(long n=0)
        {
            return (Int64)this[n].Magnitude;
        }

        /// <summary>
        /// Gets the value of the specified item as a generic object.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public override Object GetItemAsObject(long n=0)
        {
            return this[n];
        }

        /// <summary>
        /// Gets the value of the specified item as a BVVariant.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public override BVVariant GetItemAsVariant(long n=0)
        {
            // Goes through GetItemAsComplex, so the variant keeps both parts, unlike the
            // real-valued getters.
            return new BVVariant(GetItemAsComplex(n));
        }

        /// <summary>
        /// Gets the value of the specified item as a <see cref="MinMaxAvgDataPoint"/>.
        /// </summary>
        /// <param name="n">
        /// The index of the requested data value.
        /// </param>
        /// <returns>
        /// The value of the specified item in the array.
        /// </returns>
        public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n=0)
        {
            // Always throws, for any index.
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.Cant_convert_type_to_other_type,
                                           "Can't convert a Complex to a MinMaxAvgDataPoint.");
        }
        #endregion




        #region Serialization-related methods
        /// <summary>
        /// Helper method for generating an object which can be serialized via the XML serializer.
        /// </summary>
        /// <returns>
        /// The data in a form that can be serialized.
        /// </returns>
        internal override System.Object GetSerializableData()
        {
            // Serializes the whole array in the interleaved layout that the ArgMap constructor
            // reads back.
            return GetSerializableData(0, _theData.NumElements);
        }

        /// <summary>
        /// Helper method for generating an object which can be serialized via the XML serializer.
        /// </summary>
        /// <param name="start_index">
        /// Starting index of values to get.
        /// </param>
        /// <param name="stop_index">
        /// One-beyond-end index of items to get.
        /// </param>
        /// <returns>
        /// The data in a form that can be serialized.
        /// </returns>
        internal override System.Object GetSerializableData(long start_index, long stop_index)
        {
            // Each complex value becomes two doubles, real then imaginary, so the buffer is twice
            // the range length: {1+2i, 3+4i} gives {1, 2, 3, 4}.
            double[] ret = new double[(stop_index - start_index) * 2];

            long n = 0;
            for (long i = start_index; i < stop_index; i++)
            {
                ret[n++] = _theData[i].Real;
                ret[n++] = _theData[i].Imaginary;
            }

            return ret;
        }
        #endregion




        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BVComplexArray"/> class.
        /// </summary>
        /// <param name="n">
        /// Number of elements of this array.
        /// </param>
        internal BVComplexArray(AllocLengthDataType n)
        : base(n)
        {
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="BVComplexArray"/> class.
        /// </summary>
        /// <param name="data">
        /// Data to initialize this array with.
        /// </param>
        internal BVComplexArray(System.Numerics.Complex[] data)
        : base(data)
        {
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="BVComplexArray"/> class.
        /// </summary>
        /// <param name="d">
        /// Data to initialize this array with.
        /// </param>
        internal BVComplexArray(ISpoolableDataArray<System.Numerics.Complex> d)
        : base(d)
        {
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="BVComplexArray"/> class.
        /// </summary>
        /// <param name="d">
        /// Data to initialize this array with.
        /// </param>
        internal BVComplexArray(Complex d)
        : base(d, 1)
        {
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="BVComplexArray"/> class.
        /// </summary>
        internal BVComplexArray()
        : this(new Complex(0, 0))
        {
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="BVComplexArray"/> class.
        /// </summary>
        /// <param name="other">
        /// Other item to initialize this array with.
        /// </param>
        /// <param name="n">
        /// Number of elements to allocate for the new item.  (If -1, just use the same size as <paramref name="other"/>).
        /// </param>
        protected BVComplexArray(BVComplexArray other, AllocLengthDataType n=default(AllocLengthDataType))
        : base(other, n)
        {
        }




        /// <summary>
        /// Initializes a new instance of the <see cref="BVComplexArray"/> class.
        /// </summary>
        /// <param name="p">
        /// Item initializes this item.
        /// </param>
        protected BVComplexArray(ArgMap p)
        : base(p)
        {
            // A Complex Array is sent as a sequence of doubles.
            double[] temp = (double[])p.Get(ArgMapKeyForClass(this.GetType()));
            // Reverses GetSerializableData: 2k doubles give k complex values. Capacity is at least
            // MIN_ELEMENTS_TO_ALLOCATE, so a map holding 6 doubles still reserves 16384 elements,
            // of which 3 are filled.
            _theData = SpoolableArrayFactory<System.Numerics.Complex>.CreateWithCapacity(
                      Math.Max(MIN_ELEMENTS_TO_ALLOCATE, temp.Length / 2));

            // The doubles must come in real, imaginary pairs, each pair filling one element in
            // order.
            for (int i = 0, n = 0; i<temp.Length; i += 2, n++)
            {
                _theData[n] = new Complex(temp[i], temp[i + 1]);
            }
        }
        #endregion




        /// <summary>
        /// Gets a native HDF5 data type for this item's data.
        /// </summary>
        /// <returns>
        /// The HDF5 data type.
        /// </returns>
        internal override H5DataTypeId GetHDF5DataType()
        {
            // The element type is a copy, so setting its byte order leaves the predefined type
            // untouched.
            H5DataTypeId element_type = H5T.copy((H5T.H5Type)28);
            H5T.setOrder(element_type, H5T.Order.LE);
            // The compound is exactly two elements wide, with Real at offset 0 and Imaginary
            // directly after it and no padding. These field names are what saved files contain.
            H5DataTypeId complex_type = H5T.create(H5T.CreateClass.COMPOUND, 2 * H5T.getSize(element_type));

            H5T.insert(complex_type, "Real", 0, element_type);
            H5T.insert(complex_type, "Imaginary", H5T.getSize(element_type), element_type);
            H5T.setOrder(complex_type, H5T.Order.LE);
            // The compound keeps its own copy of each member type, so element_type can be closed
            // once both fields are inserted.
            H5T.close(element_type);

            // The caller owns the returned handle and must close it.
            return complex_type;
        }

        /// <summary>
        /// Adds element by element and always returns a new BVComplexArray, whatever the type of d,
        /// because d is read through GetItemAsComplex. A one-element operand is applied to every
        /// element of the other side: {1, 2, 3} + {10} gives {11, 12, 13}. Lengths that differ,
        /// with neither side holding exactly one element, throw Invalid_array_lengths.
        /// </summary>
        internal override BVDataItem AddTo(BVDataItem d)
        {
            BVDataItem ret;

            checked
            {
                // An empty operand short-circuits before any length or type check. If this is
                // empty, it is returned as is rather than a new item.
                if (NumElements == 0)
                {
                    return this;
                }



                // An empty d is returned itself, so the result's type then follows d and not this
                // class.
                if (d.NumElements == 0)
                {
                    return d;
                }



                // Broadcasting rule: the two lengths must match unless either side holds exactly
                // one element.
                if ((_theData.LongLength != d.NumElements) && (d.NumElements != 1) && (NumElements != 1))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Invalid_array_lengths,
                                                   "Tried to add a complex array and a " +
                                                   d.GetType().ToString() + " item of different length.");
                }



                // The length check runs first, so a string array of the wrong length reports
                // Invalid_array_lengths rather than the string error.
                if (d is BVStringArray)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Cant_do_arithmatic_operations_with_strings,
                                                   "Cannot add strings to numeric data");
                }



                // A one-element side keeps reading index 0. When both sides hold one element, the
                // loop runs once.
                bool need_to_adjust_arg_length  = (d.NumElements == 1);
                bool need_to_adjust_this_length = (NumElements == 1);
                long elements_to_add            = Math.Max(NumElements, d.NumElements);

                Complex[] ret_array = new System.Numerics.Complex[elements_to_add];
                for (long i = 0; i < elements_to_add; i++)
                {
                    ret_array[i] = _theData[need_to_adjust_this_length ? 0 : i] + d.GetItemAsComplex(need_to_adjust_arg_length ? 0 : i);
                }



                // The Complex[] overload turns a one-element result into a single-value item.
                ret = BVDataItem.CreateDataItem(ret_array);

            }

            return ret;
        }


        /// <summary>
        /// Same rules as AddTo. The order is this minus d, so {5} - {1, 2} gives {4, 3}.
        /// </summary>
        internal override BVDataItem Subtract(BVDataItem d)
        {
            BVDataItem ret;


            checked
            {
                if (NumElements == 0)
                {
                    return this;
                }



                if (d.NumElements == 0)
                {
                    return d;
                }



                if ((_theData.LongLength != d.NumElements) && (d.NumElements != 1) && (NumElements != 1))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Invalid_array_lengths,
                                                   "Tried to subtract a complex array and a " +
                                                   d.GetType().ToString() + " item of different length.");
                }



                if (d is BVStringArray)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Cant_do_arithmatic_operations_with_strings,
                                                   "Cannot subtract strings from numeric data");
                }



                bool need_to_adjust_arg_length  = (d.NumElements == 1);
                bool need_to_adjust_this_length = (NumElements == 1);
                long elements_to_subtract       = Math.Max(NumElements, d.NumElements);

                Complex[] ret_array = new System.Numerics.Complex[elements_to_subtract];
                for (long i = 0; i < elements_to_subtract; i++)
                {
                    ret_array[i] = _theData[need_to_adjust_this_length ? 0 : i] - d.GetItemAsComplex(need_to_adjust_arg_length ? 0 : i);
                }



                ret = BVDataItem.CreateDataItem(ret_array);

            }

            return ret;
        }


        /// <summary>
        /// Same rules as AddTo, using complex multiplication per element: (1+2i) times (3+4i) gives
        /// -5+10i.
        /// </summary>
        internal override BVDataItem Multiply(BVDataItem d)
        {
            BVDataItem ret;

            checked
            {
                if (NumElements == 0)
                {
                    return this;
                }



                if (d.NumElements == 0)
                {
                    return d;
                }



                if ((_theData.LongLength != d.NumElements) && (d.NumElements != 1) && (NumElements != 1))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Invalid_array_lengths,
                                                   "Tried to multiply a complex array and a " +
                                                   d.GetType().ToString() + " item of different length.");
                }



                if (d is BVStringArray)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Cant_do_arithmatic_operations_with_strings,
                                                   "Cannot multiply strings with numeric data");
                }



                bool need_to_adjust_arg_length  = (d.NumElements == 1);
                bool need_to_adjust_this_length = (NumElements == 1);
                long elements_to_multiply       = Math.Max(NumElements, d.NumElements);

                Complex[] ret_array = new System.Numerics.Complex[elements_to_multiply];
                for (long i = 0; i < elements_to_multiply; i++)
                {
                    ret_array[i] = _theData[need_to_adjust_this_length ? 0 : i] * d.GetItemAsComplex(need_to_adjust_arg_length ? 0 : i);
                }



                ret = BVDataItem.CreateDataItem(ret_array);

            }

            return ret;
        }

        /// <summary>
        /// Same rules as AddTo. The order is this divided by d, so {8, 6} / {2} gives {4, 3}.
        /// </summary>
        internal override BVDataItem DivideBy(BVDataItem d)
        {
            BVDataItem ret;

            checked
            {
                if (NumElements == 0)
                {
                    return this;
                }



                if (d.NumElements == 0)
                {
                    return d;
                }



                if ((_theData.LongLength != d.NumElements) && (d.NumElements != 1) && (NumElements != 1))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Invalid_array_lengths,
                                                   "Tried to divide a complex array and a " +
                                                   d.GetType().ToString() + " item of different length.");
                }



                if (d is BVStringArray)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Cant_do_arithmatic_operations_with_strings,
                                                   "Cannot divide numeric data by a string");
                }



                bool need_to_adjust_arg_length  = (d.NumElements == 1);
                bool need_to_adjust_this_length = (NumElements == 1);
                long elements_to_divide         = Math.Max(NumElements, d.NumElements);

                Complex[] ret_array = new System.Numerics.Complex[elements_to_divide];
                for (long i = 0; i < elements_to_divide; i++)
                {
                    ret_array[i] = _theData[need_to_adjust_this_length ? 0 : i] / d.GetItemAsComplex(need_to_adjust_arg_length ? 0 : i);
                }



                ret = BVDataItem.CreateDataItem(ret_array);

            }

            return ret;
        }
    }
}
