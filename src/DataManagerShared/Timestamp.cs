using System;
using System.Reflection;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Numerics;
using csmatio;


using HDF5DotNet;

using Keysight.BenchVue.DataManagerShared;

using Keysight.CommunicationsFabric.Protocol;


using ArgMap = Keysight.CommunicationsFabric.Protocol.ArgMap;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// The base class for timestamp objects.
    /// </summary>
    [Keys(new string[]{"BVBundleTimestamp"})]
    public abstract class Timestamp : Metadata
    {
        /// <summary>
        /// The command map key for a timestamp.
        /// </summary>
        protected const String _timestamp_key = "BVBundleTimestamp";

        /// <summary>
        /// Gets the number of elements in this object, complex values count as one. Overridden from <see cref="BVBundleItem.NumElements"/>.
        /// </summary>
        public abstract override Int64 NumElements { get; }

        /// <summary>
        /// Gets the indicator of if this is an array of values or a scalar value.  Overridden from <see cref="BVBundleItem.IsArray"/>.
        /// </summary>
        public abstract override Boolean IsArray { get; }

        /// <summary>
        /// This gets the internal object data that is to be sent and saved.
        /// </summary>
        /// <returns>The serializable data object.</returns>
        internal override abstract object GetSerializableData();

        /// <summary>
        /// This returns a segment of the serializable data, in the form of a serializable object. This supports behavior
        /// like spooled or partial loading of data.
        /// </summary>
        /// <returns>The serializable data.</returns>
        /// <param name="start_index">The first object to get.</param>
        /// <param name="stop_index">End of the range of objects to get (exclusive upper bound).</param>
        internal override abstract object GetSerializableData(Int64 start_index, Int64 stop_index);

        /// <summary>
        /// Gets the size of one element (Timestmap) in bytes.
        /// </summary>
        /// <value>The size of one element in bytes.</value>
        public override Int32 SizeOfOneElement { get { return sizeof(Int64) + sizeof(Int32); } }

        /// <summary>
        /// Gets the type of one element.
        /// </summary>
        /// <value>The type of one element. Here, <see cref="Timestamp"/>.</value>
        public override Type TypeOfOneElement { get { return typeof(Timestamp); } }

        /// <summary>
        /// Creates a single timestamp item from a DateTime object.
        /// </summary>
        /// <returns>The created object.</returns>
        /// <param name="d">The timestamp.</param>
        public static Timestamp CreateInstance(System.DateTime d)
        {
            // Always produces a TimestampSingle. The DateTime constructor of TraceAnnotationStruct
            // casts the result on that basis.
            return new TimestampSingle(d);
        }

        /// <summary>
        /// Creates a timestamp item from a collection of DateTime objects.
        /// </summary>
        /// <returns>The created object.</returns>
        /// <param name="d">The timestamps.</param>
        public static Timestamp CreateInstance(System.DateTime[] d)
        {
            // Always a TimestampArray, even for zero or one DateTime. Unlike the TimestampSingle[]
            // overload, one entry is not turned into a scalar.
            return new TimestampArray(d);
        }

        // Builds from scalar timestamps. Exactly one entry gives a TimestampSingle holding a copy
        // of its value. Zero or several entries give a TimestampArray. A null array throws
        // NullReferenceException on the Length check.
        public static Timestamp CreateInstance(TimestampSingle[] d)
        {
            if(d.Length == 1)
            {
                return new TimestampSingle(d[0]._timestamp);
            }
            else
            {
                // Need to create a single long[]
                return new TimestampArray(d);
            }
        }

        /// <summary>
        /// Creates a BenchVue object from an ArgMap.
        /// </summary>
        /// <returns>The new object created from the ArgMap.</returns>
        /// <param name="p">The ArgMap.</param>
        internal static Timestamp GetFromArgMap(ArgMap p)
        {
            // Picks the concrete subclass by reflection. Every subclass of Timestamp in this
            // assembly is tried, and the first whose key appears in the map builds the object.
            // Returns null when no key matches.
            Timestamp result = null;
            foreach (var c in from i in Assembly.GetAssembly(typeof(Timestamp)).GetLoadableTypes() where i.IsSubclassOf(typeof(Timestamp)) select i)
            {
                String key = ArgMapKeyForClass(c);
                if (p.Contains(key))
                {
                    // The ArgMap constructors are protected, so NonPublic is needed in the binding
                    // flags. A subclass without such a constructor makes GetConstructor return
                    // null, and the Invoke call then throws.
                    result = (Timestamp)c.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(ArgMap) }, null).Invoke(new object[] { p });
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a timestamp object from a serialized string.
        /// </summary>
        /// <returns>The new timestamp object.</returns>
        /// <param name="s">The serializable string.</param>
        internal static Timestamp GetFromString(String s)
        {
            // Text forms: one timestamp is "SEC NSEC", and several are such pairs separated by
            // '/'. Each piece is parsed on its own, and the pieces are combined through
            // CreateInstance.
            if(s.Contains("/"))
            {
                // Deal witht he array case
                var vals = s.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                TimestampSingle[] val_objs = new TimestampSingle[vals.Count()];
                for(long i=0; i<vals.Count(); i++)
                {
                    // A piece holds no '/', so this call always takes the scalar branch and the
                    // cast holds.
                    val_objs[i] = (TimestampSingle)GetFromString(vals[i]);
                }

                return CreateInstance(val_objs);
            }
            else
            {
                // "5 12" gives seconds 5 and nanoseconds 12, and "5" leaves nanoseconds at 0.
                // Empty or non-numeric text makes Parse throw FormatException. Values outside the
                // Int64 or Int32 range throw OverflowException.
                var vals = s.Split(' ');
                Int64 sec = 0;
                Int32 nsec = 0;
                if(vals.Count() > 0)
                {
                    sec = Int64.Parse(vals[0]);
                }
                if(vals.Count() > 1)
                {
                    nsec = Int32.Parse(vals[1]);
                }
                return new TimestampSingle(sec, nsec);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Timestamp"/> class.
        /// </summary>
        /// <param name="p">The ArgMap that contains a serialized timestamp.</param>
        protected Timestamp(ArgMap p) : base(p)
        {
            // Every ArgMap constructor of a subclass runs this check first. A map lacking the key
            // fails here with a DataManagerException before any cast of its value.
            if(!p.Contains(ArgMapKey))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleLoadFromArgMapTimestamp, "Tried to initialize a new timestamp from an ArgMap but there wasn't a timestamp there.");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Timestamp"/> class.
        /// </summary>
        protected Timestamp() {}

        internal override H5DataTypeId GetHDF5DataType()
        {
            return GetHDF5DataTypeForClass();
        }

        // The compound is 12 bytes, with Seconds at offset 0 and Nanoseconds at offset 8. This
        // matches the Pack = 2 layout of timestamp_struct and SizeOfOneElement, so changing one
        // side alone corrupts reads and writes. The caller owns the returned handle and must close
        // it.
        internal static H5DataTypeId GetHDF5DataTypeForClass()
        {
            H5DataTypeId timestamp = H5T.create(H5T.CreateClass.COMPOUND, sizeof(Int64) + sizeof(Int32));
            H5T.insert(timestamp, "Seconds", 0, H5T.H5Type.NATIVE_INT64);
            H5T.insert(timestamp, "Nanoseconds", sizeof(Int64), H5T.H5Type.NATIVE_INT32);
            return timestamp;
        }

        // Writes every element as a (Seconds, Nanoseconds) pair. It writes only when the dataset
        // reports changed data or a full save was requested, and the full-save flag is cleared
        // only after the write succeeds. Both handles are closed in finally, also when the write
        // throws.
        internal override void SaveToHDF5Group(H5GroupId target, Boolean append = false)
        {
            H5DataTypeId stringType = null;
            H5DataSetId dset = null;

            try
            {
                Boolean data_changed;
                Boolean attributes_changed;
                dset = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128, out stringType, out data_changed, out attributes_changed);

                if (data_changed || _must_save_data_completely)
                {
                    timestamp_struct[] times = new timestamp_struct[NumElements];
                    // Each element goes through ItemAtIndex, which must return a TimestampSingle
                    // for the cast to hold.
                    for (int i = 0; i < NumElements; i++)
                    {
                        times[i].sec = ((TimestampSingle)this.ItemAtIndex(i)).seconds;
                        times[i].nsec = ((TimestampSingle)this.ItemAtIndex(i)).nanoseconds;
                    }
                    H5Array<timestamp_struct> chunk = new H5Array<timestamp_struct>(times);

                    H5D.write(dset, stringType, chunk);

                    times = null;
                    _must_save_data_completely = false;
                }
            }
            finally
            {
                if(stringType != null)
                {
                    H5T.close(stringType);
                }
                if(dset != null)
                {
                    H5D.close(dset);
                }
            }
        }

        /// <summary>
        /// A class to represent a scalar timestamp.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        internal struct timestamp_struct
        {
            /// <summary>
            /// Pack = 2 leaves no padding after the 4-byte nsec, so the struct is 12 bytes instead
            /// of the default 16, the same as the HDF5 compound type. Field order is part of that
            /// layout.
            /// </summary>
            public Int64 sec;
            public int nsec;

            /// <summary>
            /// Goes through the TimestampSingle DateTime constructor, so both conversions from
            /// DateTime always agree.
            /// </summary>
            public static implicit operator timestamp_struct(DateTime t)
            {
                return new TimestampSingle(t)._timestamp;
            }

            public timestamp_struct(Int64 secdata, int nsecdata)
            {
                this.sec = secdata;
                this.nsec = nsecdata;
            }

            /// <summary>
            /// Only a boxed timestamp_struct can compare equal. Null or any other type gives false,
            /// even a TimestampSingle with the same value.
            /// </summary>
            public override Boolean Equals(Object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj.GetType() == typeof(timestamp_struct)))
                {
                    return false;
                }

                // Safe because of the GetType check
                timestamp_struct o = (timestamp_struct)obj;

                return sec == o.sec && nsec == o.nsec;
            }

            public static bool operator ==(timestamp_struct obj1, timestamp_struct obj2)
            {
                return obj1.Equals(obj2);
            }

            public static bool operator !=(timestamp_struct obj1, timestamp_struct obj2)
            {
                return !(obj1 == obj2);
            }

            /// <summary>
            /// Equal structs always give equal hashes. Different values can sum to the same hash,
            /// which only slows lookups.
            /// </summary>
            public override int GetHashCode()
            {
                return sec.GetHashCode() + nsec.GetHashCode();
            }
        }

        /// <summary>
        /// A class to represent a scalar timestamp.
        /// </summary>
        [Keys(new string[]{"BVBundleTimestamp", "BVBundleTimestampSingle"})]
        public class TimestampSingle : Timestamp
        {
            // This is a value type, so copying it out, as the array constructors do, copies the
            // time and not a reference.
            internal timestamp_struct _timestamp;

            /// <summary>
            /// Gets the number of seconds in the timestamp.
            /// </summary>
            /// <value>The number of seconds in the timestamp.</value>
            public Int64 seconds { get { return _timestamp.sec; } }

            /// <summary>
            /// Gets the number of nanoseconds in the timestamp.
            /// </summary>
            /// <value>The number of nanoseconds in the timestamp.</value>
            public int nanoseconds { get { return _timestamp.nsec; } }

            /// <summary>
            /// Initializes a new instance of the <see cref="TimestampSingle"/> class.
            /// </summary>
            /// <param name="p">An <see cref="ArgMap"/> containing a serialized timestamp object.</param>
            protected TimestampSingle(ArgMap p) : base(p)
            {
                // Expects an Int64[] of at least two entries, {seconds, nanoseconds}, as
                // GetSerializableData writes. Any other array type makes the cast throw
                // InvalidCastException, and a shorter array throws IndexOutOfRangeException.
                var ts = (Int64[])p.Get(ArgMapKey);
                this._timestamp.sec = ts[0];
                this._timestamp.nsec = (Int32)ts[1];
            }

            // Exact inverse of the DateTime constructor. With 25,000,000 ticks (2.5 s) past the
            // start value, the constructor stores 2 and 500,000,000, and 2 s + 500,000,000 ns give
            // back 25,000,000 ticks. A result outside the DateTime range throws
            // ArgumentOutOfRangeException.
            public DateTime GetDateTimeValue()
            {
                DateTime unixStart = new DateTime(1970,1,1,new GregorianCalendar());
                unixStart = unixStart.AddTicks(-350000);
                DateTime result = new DateTime(seconds*TimeSpan.TicksPerSecond + nanoseconds/100 + unixStart.Ticks);
                return result;
            }

            /// <summary>
            /// Converts the value of this instance to its equivalent string representation. This overrides <see cref="BVBundleItem.ToString"/>
            /// </summary>
            /// <returns>The string representation of the value of this instance. It has the form "(SEC STEP) (NSEC STEP)."</returns>
            public override String ToString()
            {
                // Seconds 5 and nanoseconds 12 give "5 12", the form the scalar branch of
                // GetFromString parses.
                return this.seconds + " " + this.nanoseconds;
            }

            /// <summary>
            /// Gets the number of elements in this object, complex values count as one. Overridden from <see cref="BVBundleItem.NumElements"/>.
            /// </summary>
            /// <value>Always 1.</value>
            public override Int64 NumElements { get { return 1; } }

            /// <summary>
            /// Gets the indicator of if this is an array of values or a scalar value.  Overridden from <see cref="BVBundleItem.IsArray"/>.
            /// </summary>
            /// <value>Always false.</value>
            public override Boolean IsArray { get { return false; } }


            /// <summary>
            /// Gets the item at the specified index. Overridden from <see cref="BVBundleItem.ItemAtIndex"/>.
            /// </summary>
            /// <returns>The current object. Because we are a scalar value, no subsetting can occur.</returns>
            /// <param name="index">The only acceptable value is 0, or an exception is thrown.</param>
            public override BVBundleItem ItemAtIndex(Int64 index)
            {
                // Index 0 returns this instance itself, not a copy.
                if (index != 0)
                {
                    throw new IndexOutOfRangeException("Tried to get a scalar timestamp with a non-zero index.");
                }
                else
                {
                    return this;
                }
            }

            /// <summary>
            /// Gets a snapshot of this object.
            /// </summary>
            /// <returns>The snapshot.</returns>
            internal override BVBundleItem GetSnapshot()
            {
                // Clone gives an independent copy of the value, so the snapshot keeps the time it
                // had when taken.
                BVBundleItem result = this.Clone();
                ((TimestampSingle)result).SetSnapshotDataFrom(this);
                return result;
            }

            /// <summary>
            /// Clone this object into an object of same type.  This overrides <see cref="BVBundleItem.Clone"/>
            /// </summary>
            /// <returns>The clone.</returns>
            /// <param name="num">Ignored.</param>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                // The num argument is ignored, because a scalar clone always holds one value.
                return new TimestampSingle(_timestamp.sec, _timestamp.nsec);
            }

            /// <summary>
            /// This is not a valid operation because this object is a scalar. Overridden from <see cref="BVBundleItem.Append"/>.
            /// </summary>
            /// <param name="item">The value.</param>
            public override void Append(BVBundleItem item)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleAppnedWrongDataType, "Tried to append data onto a scalar timestamp object.");
            }

            internal override Boolean EqualsOtherData(BVBundleItem other)
            {
                // Other must be a TimestampSingle, or the cast throws InvalidCastException. Both
                // seconds and nanoseconds must match exactly.
                TimestampSingle other_val = (TimestampSingle)other;
                if (this.seconds != other_val.seconds)
                {
                    return false;
                }
                if (this.nanoseconds != other_val.nanoseconds)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// This gets the internal object data that is to be sent and saved.
            /// </summary>
            /// <returns>The serializable data object. In this implementation, we get an Array of Int64.</returns>
            internal override object GetSerializableData()
            {
                // Seconds 5 and nanoseconds 12 give {5, 12}. Nanoseconds are widened to Int64 so
                // the array has one element type. The ArgMap constructor reads this layout back.
                Array result = Array.CreateInstance(typeof(Int64), 2);
                result.SetValue(_timestamp.sec, 0);
                result.SetValue((Int64)_timestamp.nsec, 1);
                return result;
            }

            /// <summary>
            /// This returns a segment of the serializable data, in the form of a serializable object. This supports behavior
            /// like spooled or partial loading of data. Overridden from <see cref="BVBundleItem.GetSerializableData(Int64, Int64)"/>
            /// </summary>
            /// <returns>Nothing, an exception is always thrown.</returns>
            /// <param name="start_index">Ignored.</param>
            /// <param name="stop_index">Ignored.</param>
            internal override object GetSerializableData(Int64 start_index, Int64 stop_index)
            {
                // This should not ever happen, timestamps are scalars
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleGetTimestampSerializableSlice, "Tried to get a sub-array of timestamp data from a value that's not an array.");
            }

            // Stores both parts as given, with no range check or normalisation of the nanosecond
            // part.
            internal TimestampSingle(Int64 seconds, Int32 nanoseconds)
            {
                _timestamp.sec = seconds;
                _timestamp.nsec = nanoseconds;
            }

            internal TimestampSingle(DateTime t)
            {
                DateTime unixStart = new DateTime(1970,1,1,new GregorianCalendar());
                unixStart = unixStart.AddTicks(-350000);
                // The difference in ticks (100 ns each) is split by truncating division into
                // seconds and nanoseconds. For example, 25,000,000 ticks give 2 and 500,000,000,
                // and -25,000,000 give -2 and -500,000,000.
                Int64 ticks = t.Ticks - unixStart.Ticks;
                _timestamp.sec = ticks / TimeSpan.TicksPerSecond;
                _timestamp.nsec = (Int32)(ticks % TimeSpan.TicksPerSecond * 100);
            }

            internal TimestampSingle(timestamp_struct t)
            {
                this._timestamp.sec = t.sec;
                this._timestamp.nsec = t.nsec;
            }

            internal TimestampSingle(H5DataSetId target)
            {
                // Reads every point of the dataset but keeps only the first. An empty dataset
                // makes t[0] throw IndexOutOfRangeException.
                H5DataSpaceId dataspace = H5D.getSpace(target);
                H5DataTypeId type = GetHDF5DataType();

                timestamp_struct[] t = new timestamp_struct[H5S.getSimpleExtentNPoints(dataspace)];
                H5Array<timestamp_struct> h5_timestamp = new H5Array<timestamp_struct>(t);

                H5D.read(target, type, h5_timestamp);

                this._timestamp.sec = t[0].sec;
                this._timestamp.nsec = t[0].nsec;

                H5S.close(dataspace);
                H5T.close(type);
            }
        }

        /// <summary>
        /// A class for an array of timestamps.
        /// </summary>
        [Keys(new string[]{"BVBundleTimestamp", "BVBundleTimestampArray"})]
        class TimestampArray : Timestamp
        {
            // Holds the values. A snapshot shares this same array with its source instead of
            // copying it.
            ISpoolableDataArray<timestamp_struct> _timestamps;

            /// <summary>
            /// Gets the number of elements in this object, complex values count as one. Overridden from <see cref="BVBundleItem.NumElements"/>.
            /// </summary>
            /// <value>The number of timestamps.</value>
            public override Int64 NumElements
            {
                get
                {
                    // A snapshot shares the live array, which keeps growing through Append. Its
                    // count therefore comes from the stored snapshot length instead of the array.
                    if(!this._is_snapshot)
                    {
                        return this._timestamps.LongLength;
                    }
                    else
                    {
                        return this._snapshot_num_elements;
                    }
                }
            }

            /// <summary>
            /// Gets the indicator of if this is an array of values or a scalar value. Overridden from <see cref="BVBundleItem.IsArray"/> .
            /// </summary>
            /// <value>Always true.</value>
            public override Boolean IsArray { get { return true; } }

            /// <summary>
            /// Initializes a new instance of the <see cref="TimestampArray"/> class.
            /// </summary>
            /// <param name="p">An <see cref="ArgMap"/> containing a serialized timestamp object.</param>
            protected TimestampArray(ArgMap p) : base(p)
            {
                // Expects a flat Int64[] of (seconds, nanoseconds) pairs, so {5, 12, 6, 0} gives
                // the two timestamps (5, 12) and (6, 0). An odd length throws
                // IndexOutOfRangeException on the last pair.
                var ts = (Int64[])p.Get(ArgMapKey);
                this._timestamps = SpoolableArrayFactory<timestamp_struct>.CreateWithCapacity(ts.Length/2);

                long j = 0;
                for (int i = 0; i < ts.Length; i+=2)
                {
                    _timestamps[j++] = new timestamp_struct(ts[i], (Int32)ts[i+1]);
                }
            }

            /// <summary>
            /// Converts the value of this instance to its equivalent string representation. This overrides <see cref="BVBundleItem.ToString"/>
            /// </summary>
            /// <returns>The string representation of the value of this instance.</returns>
            public override String ToString()
            {
                // Every pair is followed by '/', including the last, so (5, 12) and (6, 0) give "5
                // 12/6 0/". An empty array gives an empty string.
                String result = String.Empty;
                foreach (var val in _timestamps)
                {
                    result += val.sec + " " + val.nsec + "/";
                }
                return result;
            }

            /// <summary>
            /// Gets the item at the specified index. This overrides <see cref="BVBundleItem.ItemAtIndex"/>
            /// </summary>
            /// <returns>The item.</returns>
            /// <param name="index">The location of the item to get.</param>
            public override BVBundleItem ItemAtIndex(Int64 index)
            {
                // Returns a new TimestampSingle holding a copy, so changing it leaves the array
                // untouched.
                return new TimestampSingle(this._timestamps[index]);
            }

            /// <summary>
            /// Gets a snapshot of this object.
            /// </summary>
            /// <returns>The snapshot.</returns>
            internal override BVBundleItem GetSnapshot()
            {
                // The array allocated by this constructor is dropped at once, and the snapshot
                // then points at the source's array.
                TimestampArray result = new TimestampArray(1);
                result._timestamps = this._timestamps;
                result.SetSnapshotDataFrom(this);
                return result;
            }

            /// <summary>
            /// Clone this object into an object of same type. This overrides <see cref="BVBundleItem.Clone"/>
            /// </summary>
            /// <returns>The clone.</returns>
            /// <param name="num">Size of clone.</param>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                // A num of 0 means the same length as now. A value below the current length throws
                // DataManagerException.
                long i = num.Value;
                if (i == 0)
                {
                    i = _timestamps.LongLength;
                }

                if (i < _timestamps.LongLength)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleCloneBadAlloc, "Tried to clone an object but didn't reserve enough space for it.");
                }

                // Call constructor of same data type
                TimestampSingle[] _timestamps2 = new
                    TimestampSingle[_timestamps.LongLength];

                // Values are copied one by one, so the clone shares no storage with this object.
                for (long j = 0; j < _timestamps.LongLength; j++)
                {
                    _timestamps2[j] = new TimestampSingle(this._timestamps[j]);
                }
                return new TimestampArray(_timestamps2);
            }

            /// <summary>
            /// Append the specified data onto this object. Overridden from <see cref="BVBundleItem.Append"/>
            /// </summary>
            /// <param name="item">The data to append.</param>
            public override void Append(BVBundleItem item)
            {
                // Only an exact TimestampArray is accepted. A TimestampSingle or any subclass is
                // rejected with DataManagerException.
                if (!item.GetType().Equals(typeof(TimestampArray)))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleAppnedWrongDataType, "Tried to append the wrong type of data to a Timestamp[] item.");
                }

                _timestamps.Append(((TimestampArray)item)._timestamps);
            }

            internal override Boolean EqualsOtherData(BVBundleItem other)
            {
                // Counts are compared first. A non-TimestampArray with the same count still makes
                // the cast below throw.
                if (this.NumElements != other.NumElements)
                {
                    return false;
                }
                TimestampArray other_val = (TimestampArray)other;

                for (Int64 i = 0; i < this.NumElements; i++)
                {
                    // Uses timestamp_struct equality, so both seconds and nanoseconds must match.
                    if (!(this._timestamps[i] == other_val._timestamps[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="TimestampArray"/> class.
            /// </summary>
            /// <param name="n">An array of n timestamps</param>
            public TimestampArray(Int64 n)
            {
                // Reserves capacity for n values without writing any.
                this._timestamps = SpoolableArrayFactory<timestamp_struct>.CreateWithCapacity(n);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="TimestampArray"/> class.
            /// </summary>
            /// <param name="t">An array of <see cref="DateTime"/> items.</param>
            internal TimestampArray(DateTime[] t)
            {
                this._timestamps = SpoolableArrayFactory<timestamp_struct>.CreateWithCapacity(t.Length);

                for (long i = 0; i < t.Length; i++)
                {
                    // Each value uses the same DateTime conversion as TimestampSingle, so scalar
                    // and array results agree.
                    _timestamps[i] = new TimestampSingle(t[i])._timestamp;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="TimestampArray"/> class.
            /// </summary>
            /// <param name="t">An array of <see cref="TimestampSingle"/> items.</param>
            public TimestampArray(TimestampSingle[] t)
            {
                this._timestamps = SpoolableArrayFactory<timestamp_struct>.CreateWithCapacity(t.Length);

                for (long i = 0; i < t.Length; i++)
                {
                    _timestamps[i] = t[i]._timestamp;
                }
            }

            /// <summary>
            /// This gets the internal object data that is to be sent and saved. Overridden from <see cref="BVBundleItem.GetSerializableData()"/>.
            /// </summary>
            /// <returns>The serializable data object. Here we get a variable sized array of Int64s.</returns>
            internal override object GetSerializableData()
            {
                return GetSerializableData(0, NumElements);
            }

            /// <summary>
            /// This returns a segment of the serializable data, in the form of a serializable object. This supports behavior
            /// like spooled or partial loading of data. Overridden from <see cref="BVBundleItem.GetSerializableData()"/>
            /// </summary>
            /// <returns>The serializable data. Here we get a variable sized array of Int64s.</returns>
            /// <param name="start_index">The first object to get.</param>
            /// <param name="stop_index">End of the range of objects to get (exclusive upper bound).</param>
            internal override object GetSerializableData(Int64 start_index, Int64 stop_index)
            {
                // Returns 2*(stop - start) longs with seconds and nanoseconds interleaved, so
                // start 1 and stop 3 give {sec1, nsec1, sec2, nsec2}. Equal indices give an empty
                // array. A stop below start makes the length negative, and Array.CreateInstance
                // throws.
                Array result = Array.CreateInstance(typeof(long), 2 * (stop_index-start_index));
                long j = 0;

                for (long i = start_index; i < stop_index; i++)
                {
                    result.SetValue(_timestamps[i].sec, j++);
                    result.SetValue((long)_timestamps[i].nsec, j++);
                }

                return result;
            }

            internal TimestampArray(H5DataSetId target)
            {
                // Starts with capacity 1, and then the dataset is read into the array.
                this._timestamps = SpoolableArrayFactory<timestamp_struct>.CreateWithCapacity(1);
                _timestamps.ReadFromHDF5Dataset(target);
            }

            internal override void SaveToHDF5Group(H5GroupId target, Boolean append = false)
            {
                H5DataTypeId stringType = null;
                H5DataSetId dset = null;

                try
                {
                    Boolean data_changed;
                    Boolean attributes_changed;
                    dset = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128, out stringType, out data_changed, out attributes_changed);

                    // Writing is delegated to the spoolable array, limited to NumElements values.
                    if (data_changed || _must_save_data_completely)
                    {
                        this._timestamps.SaveToHDF5Dataset(dset, stringType, NumElements);
                    }

                    // Unlike the scalar path, the full-save flag is cleared here even when nothing
                    // was written.
                    _must_save_data_completely = false;
                }
                finally
                {
                    if(stringType != null)
                    {
                        H5T.close(stringType);
                    }
                    if(dset != null)
                    {
                        H5D.close(dset);
                    }
                }
            }
        }
    }
}
