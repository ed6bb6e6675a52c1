/*
 * Holds one screen capture as encoded image bytes plus its ScreenDumpType, counted as a single
 * element whose size is the byte count. The bytes live in a spoolable array and move three ways:
 * as a nested ArgMap holding the type as a short and the bytes, as an HDF5 dataset with the type
 * in a long attribute, and as an image file through System.Drawing. After constructing, cloning or
 * comparing, it calls RespondToMemoryReleaseEvent on each array it touched.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Drawing;
using System.IO;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVScreenDump")]
    public class ScreenDump : Metadata
    {
        private ISpoolableDataArray<byte> _theScreenDump;
        /// <summary>
        /// Keys inside the nested ArgMap; the type key also names the HDF5 attribute.
        /// </summary>
        const string _argmap_key_for_data_type = "BVScreenDumpDataType";
        const string _argmap_key_for_data = "BVScreenDumpData";

        public ScreenDumpType ScreenDumpType { get; internal set; }

        public static ScreenDump CreateInstance(byte[] data, ScreenDumpType type)
        { return new ScreenDump(data, type); }

        public override bool IsArray { get { return false; } }
        public override long NumElements { get { return 1; } }
        /// <summary>
        /// Byte length of the image, narrowed to int.
        /// </summary>
        public override int SizeOfOneElement { get { return (int)_theScreenDump.LongLength; } }
        public override System.Type TypeOfOneElement { get { return typeof(byte[]); } }

        private ScreenDump()
        { }
        protected ScreenDump(byte[] data, ScreenDumpType type)
        {
            _theScreenDump = SpoolableArrayFactory<byte>.CreateWithData(data, -1);
            ScreenDumpType = type;
            _theScreenDump.RespondToMemoryReleaseEvent();
        }

        /// <summary>
        /// Reads the nested ArgMap stored under this class's key; a missing type entry yields enum
        /// value 0.
        /// </summary>
        internal ScreenDump(ArgMap payload) : base(payload)
        {
            ArgMap m = payload.GetArgMap(ArgMapKeyForClass(GetType()));
            _theScreenDump = SpoolableArrayFactory<byte>.CreateWithData((byte[])m.Get(_argmap_key_for_data), -1);
            ScreenDumpType = (ScreenDumpType)m.GetShort(_argmap_key_for_data_type, (short)0);
            _theScreenDump.RespondToMemoryReleaseEvent();
        }

        /// <summary>
        /// The snapshot is a full clone that also carries this item's snapshot data.
        /// </summary>
        internal override BVBundleItem GetSnapshot()
        {
            ScreenDump toReturn = (ScreenDump)this.Clone();
            toReturn.SetSnapshotDataFrom(this);
            return toReturn;
        }

        private static volatile object _lock_object = new object();

        /// <summary>
        /// The length argument is ignored; the new item gets the array's Clone and the same dump
        /// type.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType n = default(AllocLengthDataType))
        {
            ScreenDump toReturn = new ScreenDump()
            {
                _theScreenDump = this._theScreenDump.Clone,
                ScreenDumpType = this.ScreenDumpType
            };
            _theScreenDump.RespondToMemoryReleaseEvent();
            toReturn._theScreenDump.RespondToMemoryReleaseEvent();
            return toReturn;
        }

        /// <summary>
        /// Equal means same runtime type, same dump type and identical bytes; the same object
        /// returns true before the bytes are compared one by one.
        /// </summary>
        internal override bool EqualsOtherData(BVBundleItem other)
        {
            if (this.GetType() != other.GetType())
                return false;

            if (NumElements != other.NumElements)
                return false;

            if (this == other)
                return true;

            if (ScreenDumpType != ((ScreenDump)other).ScreenDumpType)
                return false;

            if (_theScreenDump.LongLength != ((ScreenDump)other)._theScreenDump.LongLength)
                return false;

            for (long i = 0; i < _theScreenDump.LongLength; ++i)
            {
                if (_theScreenDump[i] != ((ScreenDump)other)._theScreenDump[i])
                    return false;
            }
            _theScreenDump.RespondToMemoryReleaseEvent();
            ((ScreenDump)other)._theScreenDump.RespondToMemoryReleaseEvent();
            return true;
        }

        /// <summary>
        /// C_S1 is HDF5's one-byte character type, so the image is stored as a one-dimensional
        /// dataset with one character per byte.
        /// </summary>
        internal override H5DataTypeId GetHDF5DataType() { return H5T.copy(H5T.H5Type.C_S1); }

        /// <summary>
        /// Appending and ranged serialization throw NotImplementedException; an item holds exactly
        /// one dump.
        /// </summary>
        public override void Append(BVBundleItem item) { throw new NotImplementedException(); }
        /// <summary>
        /// Only index 0 exists, and it returns this item itself.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index)
        {
            if (index != 0)
                throw new NotImplementedException();
            return this;
        }

        internal override object GetSerializableData() { return new ArgMap { { _argmap_key_for_data_type, (short)ScreenDumpType }, { _argmap_key_for_data, GetData() } }; }
        internal override object GetSerializableData(long start_index, long stop_index) { throw new NotImplementedException(); }
        /// <summary>
        /// Only index 0 is accepted; it returns the bytes as a plain array.
        /// </summary>
        public byte[] GetData(long index = 0)
        {
            if (index != 0)
                throw new NotImplementedException();
            return _theScreenDump.ToCustomArray;
        }

        /// <summary>
        /// Decodes the stored bytes with System.Drawing and saves to the path; the stream stays
        /// open while the image is in use, as GDI+ requires, and is disposed after it.
        /// </summary>
        public void SaveImageToFile(string imageDocumentPath)
        {
            using (MemoryStream data = new MemoryStream(GetData()))
            using (Image screenDump = Image.FromStream(data))
            {
                screenDump.Save(imageDocumentPath);
            }
        }

        /// <summary>
        /// Reads the bytes from the dataset and the dump type from its attribute, passing 0 as the
        /// helper's default.
        /// </summary>
        internal ScreenDump(H5DataSetId dataset)
        {
            _theScreenDump = SpoolableArrayFactory<byte>.CreateWithCapacity(0);
            _theScreenDump.ReadFromHDF5Dataset(dataset);
            ScreenDumpType = (ScreenDumpType)(short)HDF5AttributeHelper.GetLongAttribute(dataset, _argmap_key_for_data_type, 0);
            _theScreenDump.RespondToMemoryReleaseEvent();
        }

        /// <summary>
        /// Writes the bytes to a dataset named by the class key and sized to the byte count, then
        /// adds the type attribute.
        /// </summary>
        internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
        {
            byte[] data = GetData();
            H5DataSpaceId space = null;
            H5DataTypeId datatype = null;
            H5DataSetId dataset = null;
            try
            {
                space = H5S.create_simple(1, new long[] { data.Length });
                datatype = GetHDF5DataType();
                // If creation fails, the dataset is reopened and overwritten only while
                // _must_save_data_completely is set; otherwise the handles are released and
                // nothing is written.
                try { dataset = H5D.create(target, ArgMapKey, datatype, space); }
                catch
                {
                    if (_must_save_data_completely)
                        dataset = H5D.open(target, ArgMapKey);
                    else
                    {
                        if (space != null)
                            H5S.close(space);
                        if (datatype != null)
                            H5T.close(datatype);
                        if (dataset != null)
                            H5D.close(dataset);
                        // Nulling the handles stops the finally block from closing them a second
                        // time.
                        space = null;
                        datatype = null;
                        dataset = null;
                        return;
                    }
                }

                H5Array<byte> dataForHDF5 = new H5Array<byte>(data);
                H5D.write(dataset, datatype, dataForHDF5);

                HDF5AttributeHelper.AddLongAttribute(dataset, _argmap_key_for_data_type, (short)ScreenDumpType, append);
                // After one full write, a later save that cannot create the dataset returns
                // without rewriting it.
                _must_save_data_completely = false;
            }
            finally
            {
                if (space != null)
                    H5S.close(space);
                if (datatype != null)
                    H5T.close(datatype);
                if (dataset != null)
                    H5D.close(dataset);
            }
        }
    }
}
