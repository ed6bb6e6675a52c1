/*
 * Declares the concrete metadata item classes, each tagged with a Keys attribute and built on the
 * generic array, scalar or string bases. Each class hides its constructors behind static
 * CreateInstance factories and declares ArgMap and HDF5 constructors. Each class except
 * ImagePreview also declares the (own type, AllocLengthDataType) copy constructor that cloning
 * needs. MeasurementType stores its enum as an Int32 scalar and converts back when read or
 * printed.
 */
using System;
using System.Reflection;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.CommunicationsFabric;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Integer item. The int factory makes a one-element item and the int[] factory an array.
    /// GetSnapshot on an array falls back to the int[] constructor because no spoolable-array
    /// constructor exists.
    /// </summary>
    [Keys("BVHWChannelID")]
    public class HWChannel : GenericMetaData<int>
    {
        /// <summary>
        /// ItemAtIndex passes a single int, so reflection picks this overload when wrapping one
        /// element.
        /// </summary>
        [Obfuscation(Exclude=true)]
        public static HWChannel CreateInstance(int u)
        {
            return new HWChannel(u);
        }

        public static HWChannel CreateInstance(int[] u)
        {
            return new HWChannel(u);
        }

        private HWChannel(int u) : base(u) { }
        private HWChannel(int[] u) : base(u) { }

        protected HWChannel(ArgMap p) : base(p) { }

        /// <summary>
        /// GenericMetaData.Clone finds this by its (HWChannel, AllocLengthDataType) signature and
        /// always passes n, so the default value is never used there.
        /// </summary>
        private HWChannel(HWChannel other, AllocLengthDataType n = new AllocLengthDataType()) : base(other,n) { }

        internal HWChannel(H5DataSetId attr)
            : base(attr)
        {
        }
    }

    // Attachment type for the screenshot
    [Keys("BVImagePreview")]
    public class ImagePreview : ScreenDump
    {
        /// <summary>
        /// Forwards the bytes and their ScreenDumpType to ScreenDump, which supplies all storage
        /// and save behavior.
        /// </summary>
        public static ImagePreview CreateInstance(byte[] data, ScreenDumpType type)
        {
           return new ImagePreview(data, type);
        }

        internal ImagePreview(ArgMap payload) : base(payload)
        {
        }

        internal ImagePreview(H5DataSetId target) : base(target)
        {
        }

        private ImagePreview(byte[] data, ScreenDumpType type) : base(data, type)
        {
        }
    }

    /// <summary>
    /// Int64 scalar item; its copy constructor accepts only n of 1, as the scalar base requires.
    /// </summary>
    [Keys("BVIndexOfMax")]
    public class IndexOfMax : GenericScalarMetaData<Int64>
    {
        [Obfuscation(Exclude=true)]
        internal static IndexOfMax CreateInstance(Int64 u)
        {
            return new IndexOfMax(u);
        }

        private IndexOfMax(Int64 u) : base(u) { }

        protected IndexOfMax(ArgMap p) : base(p) { }

        private IndexOfMax(IndexOfMax other, AllocLengthDataType n = new AllocLengthDataType()) : base(other, n) { }

        internal IndexOfMax(H5DataSetId attr)
            : base(attr)
        {
        }

    }

    /// <summary>
    /// Int64 scalar item with the same construction and cloning rules as IndexOfMax.
    /// </summary>
    [Keys("BVIndexOfMin")]
    public class IndexOfMin : GenericScalarMetaData<Int64>
    {
        [Obfuscation(Exclude=true)]
        internal static IndexOfMin CreateInstance(Int64 u)
        {
            return new IndexOfMin(u);
        }

        private IndexOfMin(Int64 u) : base(u) { }

        protected IndexOfMin(ArgMap p) : base(p) { }

        private IndexOfMin(IndexOfMin other, AllocLengthDataType n = new AllocLengthDataType()) : base(other, n) { }

        internal IndexOfMin(H5DataSetId attr)
            : base(attr)
        {
        }
    }

    /// <summary>
    /// String item that accepts a single string or an array of strings.
    /// </summary>
    [Keys("BVInstrumentAddress")]
    public class InstrumentAddress : StringMetaDataBase
    {
        [Obfuscation(Exclude=true)]
        public static InstrumentAddress CreateInstance(String u)
        {
            return new InstrumentAddress(u);
        }

        public static InstrumentAddress CreateInstance(String[] u)
        {
            return new InstrumentAddress(u);
        }

        private InstrumentAddress(String u) : base(u) { }

        private InstrumentAddress(String[] u) : base(u) { }

        protected InstrumentAddress(ArgMap p) : base(p) { }

        private InstrumentAddress(InstrumentAddress other, AllocLengthDataType n = new AllocLengthDataType()) : base(other, n) { }

        internal InstrumentAddress(H5DataSetId attr) : base(attr) {}

        /// <summary>
        /// Calls the copy constructor directly rather than through reflection, and passes num on
        /// unchanged, including a default one.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new InstrumentAddress(this, num);
        }
    }

    /// <summary>
    /// String item that offers only a single-string factory, unlike the other instrument string
    /// items here.
    /// </summary>
    [Keys("BVInstrumentClass")]
    public class InstrumentClass : StringMetaDataBase
    {
        [Obfuscation(Exclude=true)]
        public static InstrumentClass CreateInstance(String u)
        {
            return new InstrumentClass(u);
        }

        private InstrumentClass(String u) : base(u) { }

        protected InstrumentClass(ArgMap p) : base(p) { }

        private InstrumentClass(InstrumentClass other, AllocLengthDataType n = new AllocLengthDataType()) : base(other, n) { }

        internal InstrumentClass(H5DataSetId attr) : base(attr) {}

        /// <summary>
        /// Calls the copy constructor directly with num unchanged.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new InstrumentClass(this, num);
        }
    }

    [Keys("BVInstrumentFirmwareVersion")]
    public class InstrumentFirmwareVersion : StringMetaDataBase
    {
        [Obfuscation(Exclude=true)]
        public static InstrumentFirmwareVersion CreateInstance(String u)
        {
            return new InstrumentFirmwareVersion(u);
        }

        public static InstrumentFirmwareVersion CreateInstance(String[] u)
        {
            return new InstrumentFirmwareVersion(u);
        }

        private InstrumentFirmwareVersion(String u)
            : base(u)
        {
        }

        private InstrumentFirmwareVersion(String[] u)
            : base(u)
        {
        }

        protected InstrumentFirmwareVersion(ArgMap p) : base(p) { }

        private InstrumentFirmwareVersion(InstrumentFirmwareVersion other, AllocLengthDataType n = new AllocLengthDataType())
            : base(other, n) { }

        internal InstrumentFirmwareVersion(H5DataSetId attr) : base(attr) { }

        /// <summary>
        /// Calls the copy constructor directly with num unchanged.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new InstrumentFirmwareVersion(this, num);
        }
    }

    [Keys("BVInstrumentModel")]
    public class InstrumentModel : StringMetaDataBase
    {
        [Obfuscation(Exclude=true)]
        public static InstrumentModel CreateInstance(String u)
        {
            return new InstrumentModel(u);
        }

        public static InstrumentModel CreateInstance(String[] u)
        {
            return new InstrumentModel(u);
        }

        private InstrumentModel(String u) : base(u) { }

        private InstrumentModel(String[] u) : base(u) { }

        protected InstrumentModel(ArgMap p) : base(p) { }

        private InstrumentModel(InstrumentModel other, AllocLengthDataType n = new AllocLengthDataType()) : base(other, n) { }

        internal InstrumentModel(H5DataSetId attr) : base(attr) {}

        /// <summary>
        /// Calls the copy constructor directly with num unchanged.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new InstrumentModel(this, num);
        }
    }

    [Keys("BVInstrumentSerialNo")]
    public class InstrumentSerialNo : StringMetaDataBase
    {
        [Obfuscation(Exclude=true)]
        public static InstrumentSerialNo CreateInstance(String u)
        {
            return new InstrumentSerialNo(u);
        }

        public static InstrumentSerialNo CreateInstance(String[] u)
        {
            return new InstrumentSerialNo(u);
        }

        private InstrumentSerialNo(String u) : base(u) { }

        private InstrumentSerialNo(String[] u) : base(u) { }

        protected InstrumentSerialNo(ArgMap p) : base(p) { }

        private InstrumentSerialNo(InstrumentSerialNo other, AllocLengthDataType n = new AllocLengthDataType()) : base(other, n) { }

        internal InstrumentSerialNo(H5DataSetId attr) : base(attr) { }

        /// <summary>
        /// Calls the copy constructor directly with num unchanged.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new InstrumentSerialNo(this, num);
        }
    }

    /// <summary>
    /// Int32 item; it can be created from one value or an array, and it appends and snapshots
    /// through the array-backed base.
    /// </summary>
    [Keys("BVInvalidDataIndexes")]
    public class BVInvalidDataIndexes : GenericMetaData<Int32>
    {
        [Obfuscation(Exclude=true)]
        public static BVInvalidDataIndexes CreateInstance(Int32 u)
        {
            return new BVInvalidDataIndexes(u);
        }

        public static BVInvalidDataIndexes CreateInstance(Int32[] u)
        {
            return new BVInvalidDataIndexes(u);
        }

        private BVInvalidDataIndexes(Int32 u) : base(u) { }
        private BVInvalidDataIndexes(Int32[] u) : base(u) { }

        protected BVInvalidDataIndexes(ArgMap p) : base(p) { }

        private BVInvalidDataIndexes(BVInvalidDataIndexes other, AllocLengthDataType n = new AllocLengthDataType()) : base(other, n) { }

        internal BVInvalidDataIndexes(H5DataSetId attr)
            : base(attr)
        {
        }
    }

    /// <summary>
    /// Stores the enum as a plain Int32 scalar, so the ArgMap and HDF5 forms carry only the number;
    /// for example, Frequency is saved as 6.
    /// </summary>
    [Keys("BVMeasurementType")]
    public class MeasurementType : GenericScalarMetaData<Int32>
    {
        /// <summary>
        /// The numbers are what gets stored, so renumbering a member changes how saved values read
        /// back.
        /// </summary>
        public enum MeasurementTypeEnum
        {
            NotSpecified = 0,
            DCVolt = 1,
            ACVolt = 2,
            DCCurrent = 3,
            ACCurrent = 4,
            Resistance = 5,
            Frequency = 6,
            Temperature = 7,
            Capacitance = 8,
            Continuity = 9,
            Diode = 10,
            FResistance = 11,
            Period = 12,
            Amplitude = 13,
            Percentage = 14,
            Power = 15
        }

        [Obfuscation(Exclude=true)]
        public static MeasurementType CreateInstance(MeasurementTypeEnum u)
        {
            // Casts to Int32 before storing. ArgMap and HDF5 loading accept any Int32, including
            // values with no named member.
            return new MeasurementType((Int32)u);
        }

        private MeasurementType(Int32 u)
            : base(u)
        {
        }

        protected MeasurementType(ArgMap p)
            : base(p)
        {
        }

        private MeasurementType(MeasurementType other, AllocLengthDataType n = new AllocLengthDataType())
            : base(other, n)
        {
        }

        internal MeasurementType(H5DataSetId attr)
            : base(attr)
        {
        }

        public MeasurementTypeEnum GetMeasurementTypeEnum()
        {
            // A plain cast with no check, so an unnamed stored value such as 42 comes back as an
            // enum value with no name.
            return (MeasurementTypeEnum)_value;
        }

        public override string ToString()
        {
            // Enum.GetName returns null for a value with no named member such as 42, so this can
            // return null.
            return Enum.GetName(typeof(MeasurementTypeEnum), GetMeasurementTypeEnum());
        }
    }
}
