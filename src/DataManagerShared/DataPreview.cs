/*
 * Carries a preview of a data set: a read-only multidimensional data object together with its
 * point count, measurement unit, measurement type, hardware channel count and trace type. A
 * preview is built from explicit values or from matching metadata in a data bundle. It can be
 * rebuilt from a nested ArgMap or an HDF5 group, and is written back in the same two forms under
 * the same names. It counts as a single non-array element, and ranged serialization, an HDF5
 * element type and Append are not supported. Equality and Clone both work through the data
 * object's reference, not its contents.
 */
using System;
using HDF5DotNet;
using System.Linq;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVDataPreview")]
    public class DataPreview : Metadata
    {
        private BVMultidimensionalDataReadOnly _value = null;
        /// <summary>
        /// These five names are used both as ArgMap entry keys and as HDF5 attribute names, so the
        /// readers and writers below must stay in step with them.
        /// </summary>
        private string _numpoints_key = "BVDataPreviewNumPoints";
        private string _measunit_key = "BVDataPreviewTypeOfMeasUnit";
		private string _meastype_key = "BVDataPreviewTypeOfMeasDataType";
        private string _channels_key = "BVDataPreviewNumChannels";
        private string _vartype_key = "BVDataPreviewVarTraceType";

        public BVMultidimensionalDataReadOnly Value
        {
            get { return _value; }
        }
		public long NoOfDataPoints { get; internal set; }
		public UnitEnum MeasDataUnit { get; internal set; }
		public  MeasurementType.MeasurementTypeEnum MeasType { get; internal set; }
        public int HWChannels { get; internal set; }
        public TraceType.TraceTypeEnum VariableTraceType { get; internal set; }

        /// <summary>
        /// This ctor is used by internal BV code.  Developer should not use this ctor as it may change without any notification.
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        [System.Reflection.Obfuscation(Exclude = true)]
        public static DataPreview CreateInstance(BVMultidimensionalDataReadOnly u, long num_points, MeasurementType.MeasurementTypeEnum meastype, UnitEnum dataunit, int channels, TraceType.TraceTypeEnum tracetype)
        {
            return new DataPreview(u, num_points, meastype, dataunit, channels, tracetype);
        }
        /// <summary>
        /// Fields missing from the bundle, or all of them for a null bundle, keep the defaults: 0
        /// points, -1 channels, and NotSpecified for unit, measurement type and trace type.
        /// </summary>
        public static DataPreview CreateInstance(BVMultidimensionalDataReadOnly u, BVDataBundle mdata)
        {						
			long num_points = 0;
			UnitEnum measUnit = UnitEnum.NotSpecified;
			MeasurementType.MeasurementTypeEnum measType = MeasurementType.MeasurementTypeEnum.NotSpecified;
            int channels = -1;
            TraceType.TraceTypeEnum trace_type = TraceType.TraceTypeEnum.NotSpecified;
			if(mdata!=null)
			{
				if (mdata.ContainsMetadata<NumPoints>())
					num_points = mdata.Get<NumPoints>().Value;
				if (mdata.ContainsMetadata<Units>())
				{

					double dummy;
					// Only the unit at index 0 is taken, and the second value returned is
					// discarded.
					mdata.Get<Units>().GetUnit(0, out measUnit, out dummy);
				}
				if(mdata.ContainsMetadata<HWChannel>())
				{
					channels = mdata.Get<HWChannel>().Value;
				}
                if (mdata.ContainsMetadata<TraceType>())
                {
                    trace_type = mdata.Get<TraceType>().Value;
                }
				if (mdata.ContainsMetadata<MeasurementType>())
					measType = mdata.Get<MeasurementType>().GetMeasurementTypeEnum();
            }
			return new DataPreview(u, num_points, measType, measUnit, channels, trace_type);
        }
        /// <summary>
        /// Every constructor sets PropagateThroughExpressions to false.
        /// </summary>
        internal DataPreview(BVMultidimensionalDataReadOnly u, long num_points,MeasurementType.MeasurementTypeEnum meastype, UnitEnum measunit, int channels, TraceType.TraceTypeEnum tracetype)
        {
            _value = u;
			NoOfDataPoints  = num_points;
			MeasDataUnit = measunit;
            HWChannels = channels;
            VariableTraceType = tracetype;
			MeasType = meastype;
            PropagateThroughExpressions = false;
        }

        protected DataPreview(CommunicationsFabric.Protocol.ArgMap payload)
            :base(payload)
        {
            // The preview's fields live in their own sub-map under ArgMapKey, the shape
            // GetSerializableData builds. Each field is read with the width it was written with:
            // points as long, unit and trace type as short, measurement type and channels as int.
            var p = payload.GetArgMap(ArgMapKey);
            _value = p.GetVarData();            
			NoOfDataPoints = p.GetLong(_numpoints_key);
			MeasDataUnit  = (UnitEnum)p.GetShort(_measunit_key,(short)UnitEnum.NotSpecified);
            MeasType = (MeasurementType.MeasurementTypeEnum)p.GetInt(_meastype_key, (int)MeasurementType.MeasurementTypeEnum.NotSpecified);
            // Here a missing channel count defaults to 1, whereas the bundle and HDF5 paths
            // default to -1.
            HWChannels = p.GetInt(_channels_key,1);
            VariableTraceType = (TraceType.TraceTypeEnum)p.GetShort(_vartype_key,(short)TraceType.TraceTypeEnum.NotSpecified);
            PropagateThroughExpressions = false;
        }
        /// <summary>
        /// In HDF5 every descriptor is a long attribute on the group, and each is cast back to its
        /// enum or int here.
        /// </summary>
        internal DataPreview(H5GroupId group)
        {
            _value = new BVMultidimensionalDataReadOnly(group);
            NoOfDataPoints = HDF5AttributeHelper.GetLongAttribute(group,_numpoints_key,0);
            HWChannels = (int)HDF5AttributeHelper.GetLongAttribute(group, _channels_key,-1);
            MeasDataUnit = (UnitEnum )HDF5AttributeHelper.GetLongAttribute(group,_measunit_key, (long)UnitEnum.NotSpecified);
            MeasType = (MeasurementType.MeasurementTypeEnum)HDF5AttributeHelper.GetLongAttribute(group, _meastype_key, (long)MeasurementType.MeasurementTypeEnum.NotSpecified);
            VariableTraceType = (TraceType.TraceTypeEnum)HDF5AttributeHelper.GetLongAttribute(group, _vartype_key, (long)TraceType.TraceTypeEnum.NotSpecified);
            PropagateThroughExpressions = false;
        }
        internal override  void SaveToHDF5Group(H5GroupId target, bool append = false )
        {
            // Writes only while a full save is pending; the flag is cleared afterwards either way,
            // so a second call writes nothing until the flag is set again.
            if (_must_save_data_completely)
            {
                H5GroupId group = null;
                try
                {
					// With append, the group is opened and created if absent; without it, creation
					// is tried first and an existing group is opened instead. Both paths end with
					// a group.
					if (append)
						try
						{
							group = H5G.open(target, ArgMapKey);
						}
						catch (H5GopenException _)
						{
							group = H5G.create(target, ArgMapKey);
						}
					else
						try
						{
							group = H5G.create(target, ArgMapKey);
						}
						catch (H5GcreateException _)
						{
							group = H5G.open(target, ArgMapKey);
						}
					Value.SaveToHDF5Group(group, append );
                    HDF5AttributeHelper.AddLongAttribute(group, _numpoints_key, NoOfDataPoints, append );
					HDF5AttributeHelper.AddLongAttribute(group, _channels_key, HWChannels, append);
					HDF5AttributeHelper.AddLongAttribute(group, _measunit_key, (long)MeasDataUnit, append );
					HDF5AttributeHelper.AddLongAttribute(group, _meastype_key, (long)MeasType, append );
                    HDF5AttributeHelper.AddLongAttribute(group, _vartype_key, (long)VariableTraceType, append );
                }
                finally
                {
                    if (group != null)
                        H5G.close(group);
                    // Runs after the group is closed, even when writing threw.
                    H5.GarbageCollect(); 
                }
            }
            _must_save_data_completely = false;
        }
        public override Type TypeOfOneElement
        {
            get { return typeof(BVMultidimensionalDataReadOnly); }
        }
        public override long NumElements
        {
            get { return 1; }
        }
        public override int SizeOfOneElement
        {
            // Since there is a single element, the size of one element is the byte count of the
            // whole data object.
            get { return (int)_value.NumBytes; }
        }
        /// <summary>
        /// Any index returns this item, because the preview is its own single element.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index)
        {
            return this;
        }
        public override bool IsArray
        {
            get { return false; }
        }
        /// <summary>
        /// The field widths written here must match the reads in the ArgMap constructor.
        /// </summary>
        internal override object GetSerializableData()
        {
            var map = new CommunicationsFabric.Protocol.ArgMap();
            _value.AddToArgMap(map);
            map.Add(_numpoints_key, NoOfDataPoints);
            map.Add(_measunit_key, (short)MeasDataUnit);
            map.Add(_channels_key, HWChannels);
            map.Add(_vartype_key, (short)VariableTraceType);
            map.Add(_meastype_key, (int)MeasType);
            return map;
        }
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            throw new NotSupportedException();
        }
        internal override H5DataTypeId GetHDF5DataType()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Two previews are equal only when they hold the very same data object. The descriptors
        /// are not compared, so previews with equal descriptors but different data objects are
        /// unequal.
        /// </summary>
        internal override bool EqualsOtherData(BVBundleItem other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (other.GetType() != GetType())
                return false;
            if (ReferenceEquals(_value, ((DataPreview)other).Value))
                    return true;

            return false;

        }


        /// <summary>
        /// Makes a copy of this metadata, sets it to the record cache snapshot state, and returns it.
        /// </summary>
        internal override BVBundleItem GetSnapshot()
        {
            // The clone is then given this item's snapshot state.
            var snapshot = Clone();
            ((DataPreview)snapshot).SetSnapshotDataFrom(this);
            return snapshot;
        }


        /// <summary>
        ///  See BVBundleItem.Clone(). This will clone all the data behind the bundle item. This is distinct from the 
        /// Freeze method.
        /// </summary>
        /// <param name="n">Number of elements: 1 for a scalar and n for an array. </param>
        /// <returns>BVBundleItem </returns>
        public override BVBundleItem Clone(AllocLengthDataType n = new AllocLengthDataType())
        {
            // The clone refers to the same data object as this one, and only the descriptor values
            // are passed anew. The length argument is not used.
            return new DataPreview(_value, NoOfDataPoints, MeasType, MeasDataUnit, HWChannels, VariableTraceType);
        }

        /// <summary>
        /// Not supported for this metadata.
        /// </summary>
        public override void Append(BVBundleItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Spooling is skipped when the data object reports it has already been spooled.
        /// </summary>
        internal override void SpoolAllDataToDiskImmediately()
        {
            if (!_value.HasBeenSpooledToDisk)
                _value.SpoolAllDataToDiskImmediately();
        }
        internal override bool AllDataHasBeenSpooledToDisk
        {
            get
            { 
                return _value.HasBeenSpooledToDisk;
            }
        }
    }
}
