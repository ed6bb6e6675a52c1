/*
 * Holds a plain byte sequence in spoolable storage inherited from GenericDataItemBase and exposes
 * it as raw bytes rather than numbers. It can write the bytes to a file, convert implicitly to and
 * from Byte[] and Byte, render them as hex text, and be stored in HDF5 as unsigned chars. Every
 * numeric conversion, per-element numeric getter and arithmetic operation throws
 * DataManagerException with eTypeMismatch. The exceptions are GetItemAsObject and the string form
 * from IConvertible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Markup;
using Keysight.CommunicationsFabric.Protocol;
using System.IO;
using HDF5DotNet;
using csmatio.io;
using csmatio.types;
using dbg = System.Diagnostics.Debug;
using System.Diagnostics;

namespace Keysight.BenchVue.DataManagerShared
{
	/// <summary>
	/// Actually store a byte array
	/// </summary>
	[Keys("BVBundleData", "BVByteArrayData")]
	[ContainedType(typeof(Byte))]
	public class BVByteArray : GenericDataItemBase<Byte>, IConvertible
	{
		public BVByteArray(Byte[] d) : base(d)
		{
		}
		internal BVByteArray(Byte d) : base(d, 1)
		{
		}
		internal BVByteArray() : base()
		{
		}
		internal BVByteArray(ISpoolableDataArray<byte> d) : base(d)
		{
		}
		protected BVByteArray(BVByteArray other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
		{
		}
		internal BVByteArray(AllocLengthDataType n) : base(n)
		{
		}
		/// <summary>
		/// Replaces the storage with a spoolable array built from the byte[] stored under this
		/// class's ArgMap key, allocated with at least MIN_ELEMENTS_TO_ALLOCATE.
		/// </summary>
		internal BVByteArray(ArgMap p) : base(p)
		{
			_theData = SpoolableArrayFactory<byte>.CreateWithData((byte[])p.Get(ArgMapKeyForClass(GetType())), MIN_ELEMENTS_TO_ALLOCATE);
		}

		/// <summary>
		/// SaveBytesToFile saves byte array to a file.
		/// </summary>
		/// <param name="byteDocumentPath">User defined location for where to save file including filename.</param>
		/// <param name="isSilent">False - Show the saved file in windows explorer. True - Do not open windows explorer after saving byte array. (Silent Save)</param>
		public void SaveBytesToFile(string byteDocumentPath, bool isSilent = false)
		{
			// Clears attributes such as read-only first, so the existing file can be deleted
			// before it is rewritten.
			if (File.Exists(byteDocumentPath))
			{
				File.SetAttributes(byteDocumentPath, FileAttributes.Normal);
				File.Delete(byteDocumentPath);
			}
			using (BinaryWriter bm = new BinaryWriter(File.Open(byteDocumentPath, FileMode.Create)))
			{
				// Writes the full contents as one raw block, with no header or length prefix.
				bm.Write(_theData.ToCustomArray);
			}
			if (!isSilent)
			{
				// Unless silent, opens Windows Explorer with the saved file selected.
				System.Diagnostics.Process.Start("explorer.exe", "/select," + byteDocumentPath);
			}
		}
		public override BVBundleItem ItemAtIndex(long index)
		{
			// Wraps the single byte at the index in a new one-element BVByteArray.
			return new BVByteArray(this[index]);
		}

		public static implicit operator Byte[](BVByteArray d)
		{
			return d._theData.ToCustomArray;
		}
		public static implicit operator Byte(BVByteArray d)
		{
			// Converting to one Byte yields only the first stored element.
			return d._theData[0];
		}
		public static implicit operator BVByteArray(Byte[] d)
		{
			return new BVByteArray(d);
		}

		~BVByteArray()
		{
			Dispose(true);
		}

		#region "IConvertible implementation"
		/// <summary>
		/// Reports Object because this is an array, not a primitive, which is why most IConvertible
		/// members below throw.
		/// </summary>
		public TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
		public Boolean ToBoolean(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to boolean");
		}
		public Byte ToByte(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to byte");
		}
		public Char ToChar(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to char");
		}
		public DateTime ToDateTime(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to DateTime");
		}
		public Decimal ToDecimal(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to Decimal");
		}
		public Double ToDouble(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to double");
		}
		public Int16 ToInt16(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to Short");
		}
		public Int32 ToInt32(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to integer");
		}
		public Int64 ToInt64(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to long");
		}
		public SByte ToSByte(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to SByte");
		}
		public Single ToSingle(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to float");
		}
		public String ToString(IFormatProvider provider)
		{
			// Formats the bytes as hyphen-separated hex pairs; for example, bytes 10 and 255
			// become "0A-FF".
			return BitConverter.ToString(((IEnumerable<byte>)_theData).ToArray());
		}
		public Object ToType(Type conversionType, IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to provided type");
		}
		public UInt16 ToUInt16(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to unsigned short");
		}
		public UInt32 ToUInt32(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to unsigned integer");
		}
		public UInt64 ToUInt64(IFormatProvider provider)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert ByteArray to unsigned long");
		}

		#endregion // IConvertible implementation

		internal override H5DataTypeId GetHDF5DataType()
		{
			// Each element maps to HDF5's native unsigned char, matching SizeOfOneElement of 1.
			return H5T.copy(H5T.H5Type.NATIVE_UCHAR);
		}

		public override Int32 SizeOfOneElement => 1;

		public override Complex GetItemAsComplex(long n = 0)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert Byte to complex");
		}
		public override double GetItemAsDouble(long n = 0)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert Byte to double");
		}
		public override float GetItemAsFloat(long n = 0)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert Byte to float");
		}
		public override Int32 GetItemAsInt(long n = 0)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert Byte to int");
		}
		public override long GetItemAsLong(long n = 0)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert Byte to long");
		}
		/// <summary>
		/// The only per-element getter that succeeds, returning the byte boxed as an object.
		/// </summary>
		public override Object GetItemAsObject(long n = 0)
		{
			return this[n];
		}
		public override BVVariant GetItemAsVariant(long n = 0)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert Byte to variant");
		}
		public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n = 0)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot convert Byte to MinMaxAvgDataPoint");
		}

		/// <summary>
		/// Byte arrays take no part in the arithmetic operations; all four of them throw.
		/// </summary>
		internal override BVDataItem AddTo(BVDataItem d)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot Add BVByteArray");
		}
		internal override BVDataItem Subtract(BVDataItem d)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot subtract BVByteArray");
		}
		internal override BVDataItem Multiply(BVDataItem d)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot Multiply BVByteArray");
		}
		internal override BVDataItem DivideBy(BVDataItem d)
		{
			throw new DataManagerException(DataManagerException.ErrorNumberEnum.eTypeMismatch, "Cannot divide BVByteArray");
		}
		public ArgMap ToArgMap()
		{
			// Builds a fresh ArgMap and lets the inherited AddToArgMap fill it with this item's
			// entries.
			var retVal = new ArgMap();
			AddToArgMap(retVal);
			return retVal;
		}
	}
}
