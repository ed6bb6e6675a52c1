/*
 * Represents measurement units as pairs of a UnitEnum and a scale factor, either as one scalar
 * value (UnitsSingle) or as a per-element array (UnitsArray) kept in a spoolable array of
 * units_struct. Both forms serialize to an ArgMap holding the unit as short and the scale as
 * double under two fixed keys. They also save to an HDF5 compound type of a little-endian short
 * followed by a double. The static part turns a pair into a display string with an SI prefix, and
 * the CreateInstance overloads pick the subclass from the argument shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;
using HDF5DotNet;
using System.Collections.ObjectModel;
using System.Diagnostics;

using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Collections;

using System.Reflection;


namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVBundleUnits")]
    public abstract class Units : Metadata
    {
        /// <summary>
        /// Scalars store a boxed short and a double under these keys, and arrays store a short[]
        /// and a double[] of equal length.
        /// </summary>
        protected const string _unitsKey = "BVBundleUnits";
        protected const string _unitsScaleKey = "BVBundleUnitsScale";

        // Sub-classes:

        [Serializable, StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct units_struct
        {
            /// <summary>
            /// With Pack = 2 the scale follows the unit directly. SizeOfOneElement reports 10 for
            /// this layout, and the HDF5 compound type uses the same field order and offsets.
            /// </summary>
            public UnitEnum unit;
            public double scale;
            public units_struct(UnitEnum u, double s) { unit = u; scale = s; }
            public units_struct(UnitsSingle u) { unit = u.Unit.unit; scale = u.Unit.scale; }
            /// <summary>
            /// Scales are compared exactly, so 0.001 and a computed 1.0 / 1000 count as equal only
            /// if their bits match. A boxed value of any other type is unequal.
            /// </summary>
            public override bool Equals(Object obj)
            {
                if (obj == null)
                    return false;
                if (obj.GetType() != typeof(units_struct))
                    return false;
                units_struct rhs = (units_struct)obj;

                return (this.unit == rhs.unit) &&
                    (this.scale == rhs.scale);
            }
            public static bool operator ==(units_struct obj1, units_struct obj2)
            {
                return obj1.Equals(obj2);
            }
            public static bool operator !=(units_struct obj1, units_struct obj2)
            {
                return !(obj1 == obj2);
            }
            public override int GetHashCode()
            {
                // Equal structs add equal hashes, which keeps Equals and GetHashCode consistent.
                return unit.GetHashCode() + scale.GetHashCode();
            }
        }

        /// <summary>
        /// Has the same field layout as units_struct. CreateInstance(PackedArrayForHDF5) turns one
        /// into a UnitsSingle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        internal struct PackedArrayForHDF5       // combined array
        {
            public UnitEnum unit;
            public double scale;
            public PackedArrayForHDF5(UnitEnum u, double s) { unit = u; scale = s; }
            public PackedArrayForHDF5(UnitsSingle u) { unit = u.Unit.unit; scale = u.Unit.scale; }
        }



        [Keys("BVBundleUnits", "BVBundleUnitsSingle")]
        public class UnitsSingle : Units
        {
            protected units_struct _unit;
            public units_struct Unit { get { return _unit; } }

            public UnitsSingle(UnitEnum u, double s = 1) { _unit.unit = u; _unit.scale = s; }

            /// <summary>
            /// The values sit in a nested ArgMap under ArgMapKey. The unit is unboxed as short
            /// before the enum cast, matching what GetSerializableData stores.
            /// </summary>
            protected UnitsSingle(ArgMap map)
                : base(map)
            {
                ArgMap @val = (ArgMap)map.Get(ArgMapKey);
                _unit.unit = (UnitEnum)(short)@val.Get(_unitsKey);
                _unit.scale = (double)@val.Get(_unitsScaleKey);
            }
            internal UnitsSingle(units_struct u) { _unit = u; }

            public override long NumElements { get { return 1; } }
            public override bool IsArray { get { return false; } }

            /// <summary>
            /// A scalar has exactly one element, so only index 0 is accepted.
            /// </summary>
            public override BVBundleItem ItemAtIndex(long index)
            {
                if (index != 0)
                    throw new IndexOutOfRangeException("Tried to get a scalar units item with a non-zero index.");

                return (this);
            }
            public override void GetUnit(long index, out UnitEnum unit, out double scale)
            {
                if (index != 0)
                    throw new IndexOutOfRangeException("Non-zero index on scalar units value.");
                unit = _unit.unit;
                scale = _unit.scale;
            }

            /// <summary>
            /// The snapshot is a fresh copy that also carries the snapshot bookkeeping from this
            /// item.
            /// </summary>
            internal override BVBundleItem GetSnapshot()
            {
                UnitsSingle c = (UnitsSingle)Clone();
                c.SetSnapshotDataFrom(this);
                return (c);
            }
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                return (new UnitsSingle(_unit.unit, _unit.scale));
            }
            public override void Append(BVBundleItem item)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.kCannotAppendToScalarValue, "Tried to append onto a scalar Units object.");
            }
            /// <summary>
            /// The cast throws when other is not a UnitsSingle.
            /// </summary>
            internal override bool EqualsOtherData(BVBundleItem other)
            {
                return ((this._unit.unit == ((UnitsSingle)other)._unit.unit) && (this._unit.scale == ((UnitsSingle)other)._unit.scale));
            }


            /// <summary>
            /// The unit is stored as short so the ArgMap constructor can unbox it the same way.
            /// </summary>
            internal override object GetSerializableData()
            {
                short temp = (short)_unit.unit;
                return new ArgMap
                        {
                            { _unitsKey, temp },
                            { _unitsScaleKey, _unit.scale }
                        };
            }
            internal override object GetSerializableData(long start_index, long stop_index)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.kCannotGetPartialArraysOnScalar, "Tried to get a sub-array of units data from a value that's not an array.");
            }

            /// <summary>
            /// Reads every point of the dataset but keeps only the first. An empty dataset makes
            /// read_buffer[0] throw, and in that case the space and type handles are not closed.
            /// </summary>
            internal UnitsSingle(H5DataSetId target)
            {
                H5DataSpaceId myspace_id = H5D.getSpace(target);
                H5DataTypeId type = GetHDF5DataType();
                units_struct[] read_buffer = new units_struct[H5S.getSimpleExtentNPoints(myspace_id)];
                H5Array<units_struct> read_buf = new H5Array<units_struct>(read_buffer);
                H5D.read(target, type, read_buf);

                _unit.unit = read_buffer[0].unit;
                _unit.scale = read_buffer[0].scale;

                H5S.close(myspace_id);
                H5T.close(type);
            }

            /// <summary>
            /// The dataset is requested with zero dimension, so at most one element is ever
            /// written. It is written only when the dataset needs data or a full resave is pending,
            /// and the handles are closed in finally.
            /// </summary>
            internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId type = null;
                H5DataSetId dataset = null;
                try
                {
                    bool do_save;
                    bool extending;
                    dataset = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 0, out type, out do_save, out extending);
                    Debug.Assert(extending == false);       //  because we've asked to create dataset with zero dimension

                    if (do_save || _must_save_data_completely)
                    {
                        // extension not needed because dataset space is of zero dimension
                        units_struct[] buffer = new units_struct[1];
                        buffer[0] = _unit;
                        H5D.write(dataset, type, new H5Array<units_struct>(buffer));
                        _must_save_data_completely = false;        // unneeded; just to keep it clean
                    }
                }
                finally
                {
                    if (type != null)
                        H5T.close(type);
                    if (dataset != null)
                        H5D.close(dataset);
                }
            }

        }
        [Keys("BVBundleUnits", "BVBundleUnitsArray")]
        public class UnitsArray : Units
        {
            /// <summary>
            /// Per-element units and scales. Snapshots share this same object.
            /// </summary>
            ISpoolableDataArray<units_struct> _units;
            public ISpoolableDataArray<units_struct> Units { get { return _units; } }

            // Constructors & the like:

            public UnitsArray(UnitEnum[] u)
            {
                // Each list constructor sizes the storage to the input length and fills it through
                // the indexer, giving scale 1 where none is supplied.
                _units = SpoolableArrayFactory<units_struct>.CreateWithCapacity(u.Length);
                for (long ii = 0; ii < u.Length; ii++)
                    _units[ii] = new units_struct(u[ii], 1);
            }

            public UnitsArray(UnitsSingle[] u)
            {
                _units = SpoolableArrayFactory<units_struct>.CreateWithCapacity(u.Length);
                for (long ii = 0; ii < u.Length; ii++)
                    _units[ii] = u[ii].Unit;
            }

            /// <summary>
            /// Every element must be a UnitsSingle, so an array element makes the cast throw.
            /// </summary>
            public UnitsArray(Units[] u)
            {
                _units = SpoolableArrayFactory<units_struct>.CreateWithCapacity(u.Length);
                for (long ii = 0; ii < u.Length; ii++)
                    _units[ii] = new units_struct(((UnitsSingle)u[ii]).Unit.unit, ((UnitsSingle)u[ii]).Unit.scale);
            }

            /// <summary>
            /// s is read at the same positions as u, so a shorter s throws.
            /// </summary>
            public UnitsArray(UnitEnum[] u, double[] s)
            {
                _units = SpoolableArrayFactory<units_struct>.CreateWithCapacity(u.Length);
                for (long ii = 0; ii < u.Length; ii++)
                    _units[ii] = new units_struct(u[ii], s[ii]);
            }

            internal UnitsArray(long n) { _units = SpoolableArrayFactory<units_struct>.CreateWithCapacity(n); }

            /// <summary>
            /// Expects parallel short[] and double[] under the two keys inside the map stored at
            /// ArgMapKey.
            /// </summary>
            internal UnitsArray(ArgMap map)
                : base(map)
            {
                ArgMap val = (ArgMap)map.Get(ArgMapKey);
                short[] units = (short[])val.Get(_unitsKey);
                double[] scales = (double[])val.Get(_unitsScaleKey);
                _units = SpoolableArrayFactory<units_struct>.CreateWithCapacity(units.Length);
                for (long ii = 0; ii < units.Length; ii++)
                    _units[ii] = new units_struct((UnitEnum)units[ii], scales[ii]);
            }
            // Drivers:

            public override long NumElements { get { return _is_snapshot ? _snapshot_num_elements : _units.LongLength; } }
            /// <summary>
            /// Always an array, even with zero or one element.
            /// </summary>
            public override bool IsArray { get { return true; } }

            /// <summary>
            /// Returns a new scalar copy of the element. Range errors come from the underlying
            /// array.
            /// </summary>
            public override BVBundleItem ItemAtIndex(long index)
            {
                return new UnitsSingle(Units[index].unit, Units[index].scale);
            }

            /// <summary>
            /// The snapshot shares this storage rather than copying it, and its NumElements reads
            /// _snapshot_num_elements instead of the live length. The one-element array made by the
            /// constructor is replaced at once.
            /// </summary>
            internal override BVBundleItem GetSnapshot()
            {
                UnitsArray c = new UnitsArray(1);
                c._units = _units;
                c.SetSnapshotDataFrom(this);
                return (c);
            }


            internal override bool AllDataHasBeenSpooledToDisk
            {
                get { return _units.AllDataHasBeenSpooledToDisk; }
            }


            /// <summary>
            /// Checks against the live length, not against a snapshot's frozen count.
            /// </summary>
            public override void GetUnit(long index, out UnitEnum unit, out double scale)
            {
                if ((index >= Units.LongLength) || (index < 0))
                    throw new IndexOutOfRangeException("Index out of range on units array.");
                unit = Units[index].unit;
                scale = Units[index].scale;
            }

            /// <summary>
            /// A Value of 0 means the same length, and a smaller capacity than the current length
            /// throws. Example: with 5 elements, Clone of 8 reserves 8 and appends the 5 existing
            /// items.
            /// </summary>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))    // if num == 0, same size
            {
                long my_num = num.Value;
                if (my_num == 0)
                {
                    my_num = Units.LongLength;
                }
                if (my_num < Units.LongLength)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.kCloneBundleItemIsNotLongEnough, "Tried to clone an object but didn't reserve enough space for it.");

                UnitsArray c = new UnitsArray(my_num);
                c._units.Append(_units);            // do it this way so we don't Spool
                return (c);
            }



            /// <summary>
            /// Only an exact UnitsArray is accepted, so UnitsSingle or a subclass is rejected.
            /// </summary>
            public override void Append(BVBundleItem item)
            {
                if (item.GetType() != typeof(UnitsArray))
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.kCannotAppendToScalarValue, "Tried to append the wrong type of data to a Units[] item.");
                _units.Append(((UnitsArray)item)._units);      // do it this way so we don't Spool
            }
            internal override bool EqualsOtherData(BVBundleItem other)
            {
                // Two arrays match only when lengths match and every scale and unit matches in
                // order.
                UnitsArray o = (UnitsArray)other;      // this may throw; by design

                if (o.Units.LongLength != Units.LongLength)
                    return (false);
                for (long ii = 0; ii < Units.LongLength; ii++)
                {
                    if (o.Units[ii].scale != Units[ii].scale)
                        return (false);
                    if (o.Units[ii].unit != Units[ii].unit)
                        return (false);
                }
                return (true);
            }

            /// <summary>
            /// Builds the parallel short[] and double[] that the ArgMap constructor reads back.
            /// </summary>
            internal override object GetSerializableData()
            {
                short[] units = new short[Units.LongLength];
                double[] scales = new double[Units.LongLength];
                for (int ii = 0; ii < Units.LongLength; ii++)
                {
                    units[ii] = (short)Units[ii].unit;
                    scales[ii] = Units[ii].scale;
                }
                return new ArgMap
                        {
                            { _unitsKey, units },
                            { _unitsScaleKey, scales }
                        };
            }

            /// <summary>
            /// The range is half-open. Example: start 2 and stop 5 give 3 elements, from indices 2,
            /// 3 and 4.
            /// </summary>
            internal override object GetSerializableData(long start_index, long stop_index)
            {
                short[] units = new short[(stop_index - start_index)];
                double[] scales = new double[(stop_index - start_index)];
                for (int ii = 0; ii < units.Length; ii++)
                {
                    units[ii] = (short)Units[start_index + ii].unit;
                    scales[ii] = Units[start_index + ii].scale;
                }
                return new Dictionary<string, object>(2)
                        {
                            { _unitsKey, units },
                            { _unitsScaleKey, scales }
                        };
            }

            /// <summary>
            /// Writes NumElements points, so a snapshot saves only its frozen count even while the
            /// shared storage grows.
            /// </summary>
            internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId type = null;
                H5DataSetId dataset = null;
                try
                {
                    bool do_save;
                    bool extending;
                    dataset = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 1024, out type, out do_save, out extending);
                    if (do_save || _must_save_data_completely)
                    {
                        _units.SaveToHDF5Dataset(dataset, type, NumElements);
                    }
                    // The full-resave flag is cleared whether or not a write took place.
                    _must_save_data_completely = false;       // unneeded; just to keep it clean
                }
                finally
                {
                    if (type != null)
                        H5T.close(type);
                    if (dataset != null)
                        H5D.close(dataset);
                }
            }

            /// <summary>
            /// Starts from empty storage and lets the spoolable array load the dataset's contents.
            /// </summary>
            internal UnitsArray(H5DataSetId target)
            {
                _units = SpoolableArrayFactory<units_struct>.CreateWithCapacity(0);
                _units.ReadFromHDF5Dataset(target);
            }

        }


        // Abstract members:

        public abstract override long NumElements { get; }
        public abstract override bool IsArray { get; }
        /// <summary>
        /// Reports the unit and scale at index. Scalars accept only 0 and arrays check the range.
        /// </summary>
        public abstract void GetUnit(long index, out UnitEnum unit, out double scale);
        internal abstract override object GetSerializableData();
        internal abstract override object GetSerializableData(long start_index, long stop_index);


        // Static area:

        private struct ScaleFactorStruct
        {
            public readonly int exponent;
            public readonly string name;
            public readonly string prefix;

            public ScaleFactorStruct(int e, string n, string p)
            {
                exponent = e;
                name = n;
                prefix = p;
            }
        }

        /// <summary>
        /// Maps a power-of-ten exponent to its SI prefix name and symbol for display.
        /// </summary>
        private readonly static IList<ScaleFactorStruct> ScaleFactorDisplayData =
        new ReadOnlyCollection<ScaleFactorStruct>(new ScaleFactorStruct[]
	    {
	        new ScaleFactorStruct(0,  "", ""),
	        new ScaleFactorStruct(1,  "deka", "da"),
	        new ScaleFactorStruct(-1,  "deci", "d"),
	        new ScaleFactorStruct(2,  "hecto", "h"),
	        new ScaleFactorStruct(-2,  "centi", "c"),
	        new ScaleFactorStruct(3,  "kilo", "k"),
	        new ScaleFactorStruct(-3,  "milli", "m"),
	        new ScaleFactorStruct(6,  "mega", "M"),
	        new ScaleFactorStruct(-6,  "micro", "μ"),
	        new ScaleFactorStruct(9,  "giga", "G"),
	        new ScaleFactorStruct(-9,  "nano", "n"),
	        new ScaleFactorStruct(12,  "tera", "T"),
	        new ScaleFactorStruct(-12,  "pico", "p"),
	        new ScaleFactorStruct(15,  "peta", "P"),
	        new ScaleFactorStruct(-15,  "femto", "f"),
	        new ScaleFactorStruct(18,  "exa", "E"),
	        new ScaleFactorStruct(-18,  "atto", "a"),
	        new ScaleFactorStruct(21,  "zetta", "Z"),
	        new ScaleFactorStruct(-21,  "zepto", "z"),
	        new ScaleFactorStruct(24,  "yotta", "Y"),
	        new ScaleFactorStruct(-24,  "yocto", "y")
	    });
        /// <summary>
        /// Returns null when log10 of the scale is not within 1e-8 of an integer, or when the
        /// exponent is missing from the table, since First throws and the catch absorbs it.
        /// Example: 1000 gives 3, which gives "k". 2.5 gives about 0.398, which gives null. 1e4
        /// gives 4, which is not in the table, so null.
        /// </summary>
        private static string GetScaleFactorPrefix(double scale)
        {
            double e = Math.Log10(scale);   // find exponent

            if (Math.Abs(e - Math.Floor(e)) > 0.00000001)
                return (null);
            int exp = (int)e;

            string p = null;
            try
            {
                p = ScaleFactorDisplayData.Where(o => o.exponent == exp).First().prefix;
            }
            catch { }

            return (p);

        }

        /// <summary>
        /// Reads the Abbreviation from the UnitEnumDisplayAttribute on the enum member. A missing
        /// name or attribute yields null.
        /// </summary>
        private static string GetUnitDisplayAbbreviation(UnitEnum u)
        {
            try
            {
                return ((UnitEnumDisplayAttribute)typeof(UnitEnum).GetField(Enum.GetName(typeof(UnitEnum), u)).GetCustomAttributes(typeof(UnitEnumDisplayAttribute), false)[0]).Abbreviation;
            }
            catch
            {
                return (null);
            }
        }

        /// <summary>
        /// Example: a scale of 1000 gives "k" followed by the abbreviation. A scale of 2.5 gives
        /// the abbreviation followed by " x 2.5".
        /// </summary>
        public string GetAbbreviatedDisplayString(long index = 0)
        {
            UnitEnum u;
            double s;
            GetUnit(index, out u, out s);
            string p = GetScaleFactorPrefix(s);
            if (p == null)
            {
                if (s == 1)
                    return (GetUnitDisplayAbbreviation(u));
                return (GetUnitDisplayAbbreviation(u) + " x " + s.ToString());
            }
            return p + GetUnitDisplayAbbreviation(u);
        }


        public static UnitsSingle CreateInstance(UnitEnum u)
        {
            return (new UnitsSingle(u));
        }
        public static Units CreateInstance(UnitEnum u, double s)
        {
            return (new UnitsSingle(u, s));
        }
        public static Units CreateInstance(UnitEnum[] u)
        {
            return (new UnitsArray(u));
        }
        public static Units CreateInstance(UnitEnum[] u, double[] s)
        {
            return (new UnitsArray(u, s));
        }
        public static Units CreateInstance(Units[] u)
        {
            return (new UnitsArray(u));
        }
        /// <summary>
        /// Matching is case-insensitive. Plain "volt" maps to ACVolt, and any unknown text yields
        /// NotSpecified with scale 1.
        /// </summary>
        public static UnitsSingle CreateInstance(string s)
        {
            switch (s.ToLower())
            {
                case "sec":
                case "seconds":
                    return (new UnitsSingle(UnitEnum.Seconds, 1));
                case "msec":
                    return (new UnitsSingle(UnitEnum.Seconds, 1e-3));
                case "nsec":
                    return (new UnitsSingle(UnitEnum.Seconds, 1e-9));
                case "usec":
                    return (new UnitsSingle(UnitEnum.Seconds, 1e-6));
                case "psec":
                    return (new UnitsSingle(UnitEnum.Seconds, 1e-12));
                case "volts":
                case "volt":
                case "acvolts":
                case "acvolt":
                    return (new UnitsSingle(UnitEnum.ACVolt, 1));
                case "dcvolts":
                case "dcvolt":
                    return (new UnitsSingle(UnitEnum.DCVolt, 1));
                case "watts":
                    return (new UnitsSingle(UnitEnum.Power, 1));
                default:
                    return (new UnitsSingle(UnitEnum.NotSpecified, 1));
            }
        }
        /// <summary>
        /// Makes an array-form Units with the given capacity.
        /// </summary>
        internal static Units CreateInstance(long n) { return (new UnitsArray(n)); }


        // Constructors:

        protected Units(ArgMap p)
            : base(p)
        {
        }
        protected Units()
            : base()
        { }
        internal static Units CreateInstance(PackedArrayForHDF5 a)
        { return (new UnitsSingle(a.unit, a.scale)); }

        // Drivers:

        public override int SizeOfOneElement { get { return (10); } }       // this is actually packed(2)
        /// <summary>
        /// Element type is reported as Units for both the scalar and the array form.
        /// </summary>
        public override Type TypeOfOneElement { get { return (typeof(Units)); } }

        /// <summary>
        /// The serialized value is stored under this item's ArgMapKey, which is the level the
        /// ArgMap constructors read from.
        /// </summary>
        internal override void AddToArgMap(ArgMap p)
        {
            p.Add(ArgMapKey, GetSerializableData());
        }
        internal override void AddToArgMap(ArgMap p, long start_index, long stop_index)
        {
            p.Put(ArgMapKey, GetSerializableData(start_index, stop_index));
        }
      
        internal override H5DataTypeId GetHDF5DataType() { return (GetHDF5DataTypeForClass()); }
        /// <summary>
        /// Builds a compound type with a little-endian short "UnitEnum" at offset 0 and a
        /// little-endian double "Scale" right after it, with no padding. The caller owns the
        /// returned type and must close it.
        /// </summary>
        internal static H5DataTypeId GetHDF5DataTypeForClass()
        {
            H5DataTypeId etype = H5T.copy(H5T.H5Type.NATIVE_SHORT);
            H5T.setOrder(etype, H5T.Order.LE);
            H5DataTypeId stype = H5T.copy(H5T.H5Type.NATIVE_DOUBLE);
            H5T.setOrder(stype, H5T.Order.LE);
            H5DataTypeId type = H5T.create(H5T.CreateClass.COMPOUND, H5T.getSize(etype) + H5T.getSize(stype));
            H5T.insert(type, "UnitEnum", 0, etype);
            H5T.insert(type, "Scale", H5T.getSize(etype), stype);
            H5T.close(etype);
            H5T.close(stype);
            return (type);
        }

        // Utility:

        internal static Units GetUnitsFromSerializedData(object data)
        {
            // Expects the inner map itself, not one wrapped under ArgMapKey. An array under the
            // unit key produces a UnitsArray of per-element scalars, and anything else produces
            // one UnitsSingle.
            ArgMap map = (ArgMap)data;
            if (typeof(System.Array).IsInstanceOfType(map.Get(_unitsKey)))
            {
                short[] units = (short[])map.Get(_unitsKey);
                double[] scales = (double[])map.Get(_unitsScaleKey);
                Units[] u = new Units[units.Length];
                for (int ii = 0; ii < units.Length; ii++)
                    u[ii] = CreateInstance((UnitEnum)units[ii], scales[ii]);
                return (CreateInstance(u));
            }
            else
            {
                short units = (short)map.Get(_unitsKey);
                double scales = (double)map.Get(_unitsScaleKey);
                return (CreateInstance((UnitEnum)units, scales));
            }
        }
    }
}
