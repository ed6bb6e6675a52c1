/*
 * Holds one x/y sample of a trace and moves it between three forms: its fields, an ArgMap for the
 * protocol layer, and a packed byte buffer. The ArgMap form stores each axis's .NET type name next
 * to its value. The reader uses that name to choose how to rebuild Complex, IndexedDouble and
 * IndexedLong values, which are sent as nested maps; other types are stored as they are. The byte
 * form carries no type information, so reader and writer must agree on X and Y through the generic
 * arguments alone.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;

namespace Keysight.BenchVue.Common.TypeSystem
{
	/// <summary>
	/// Trace Point 
	/// </summary>
	public class TracePoint<X, Y>
	{
		public TracePoint (X XData, Y YData)
		{
			_YData = YData;
			_XData = XData;
		}

		public TracePoint (ArgMap args)
		{
			// These names are written by ToArgArray under XTracePointType and YTracePointType.
			string XType = (string)args ["XTracePointType"];
			string YType = (string)args ["YTracePointType"];

			// Replacing this prefix lets type names that carry it still match the FullName
			// comparisons below.
			if ((!string.IsNullOrEmpty (XType)) && (XType.Contains ("Agilent")))
				XType = XType.Replace ("Agilent", "Keysight");
			if ((!string.IsNullOrEmpty (YType)) && (YType.Contains ("Agilent")))
				YType = YType.Replace ("Agilent", "Keysight");

			Type tComplex = typeof(Complex);
			Type tIndexedDouble = typeof(IndexedDouble);
			Type tIndexedLong = typeof(IndexedLong);
			// The value is rebuilt only when the name matches the type's full name exactly.
			if (tComplex.FullName.CompareTo (XType) == 0) {
				object tempValue = ((ArgMap)args ["XData"]).ToComplex ();
				_XData = (X)tempValue;
			} else if (tIndexedDouble.FullName.CompareTo (XType) == 0) {
				object tempValue = new IndexedDouble ((ArgMap)args ["XData"]);
				_XData = (X)tempValue;
			} else if (tIndexedLong.FullName.CompareTo (XType) == 0) {
				object tempValue = new IndexedLong ((ArgMap)args ["XData"]);
				_XData = (X)tempValue;
			} else {
				// A null or unmatched name falls through to here, and the stored object must then
				// already be of type X, or the cast throws.
				_XData = (X)args ["XData"];
			}

			if (tComplex.FullName.CompareTo (YType) == 0) {
				object tempValue = ((ArgMap)args ["YData"]).ToComplex ();
				_YData = (Y)tempValue;
			} else if (tIndexedDouble.FullName.CompareTo (YType) == 0) {
				object tempValue = new IndexedDouble ((ArgMap)args ["YData"]);
				_YData = (Y)tempValue;
			} else if (tIndexedLong.FullName.CompareTo (YType) == 0) {
				object tempValue = new IndexedLong ((ArgMap)args ["YData"]);
				_YData = (Y)tempValue;
			} else {
				_YData = (Y)args ["YData"];
			}
		}

		/// <summary>
		/// Reads X and then Y, starting at nOffset and moving a running offset on by each field's
		/// size. For example, a TracePoint&lt;IndexedDouble, double&gt; takes the index from bytes
		/// 0–3, the index's value from bytes 4–11 and Y from bytes 12–19, 20 bytes per point. The
		/// buffer must hold that many bytes past nOffset, or BitConverter throws.
		/// </summary>
		public TracePoint (byte[] Buff, int nOffset, int nByteCount)
		{
			int nCummulatedOffset = 0;

			Type tX_Type = typeof(X);
			// The branch is chosen by the generic type X alone, never by anything in the buffer,
			// so the bytes must have been written for the same X and Y.
			if (tX_Type == typeof(System.Int64)) {
				_XData = (X)(object)BitConverter.ToInt64 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int64);
			} else if (tX_Type == typeof(IndexedLong)) {
				// The 4-byte index comes before the 8-byte value, matching
				// IndexedLong.ToByteArray.
				int i = BitConverter.ToInt32 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int32);

				Int64 d = BitConverter.ToInt64 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int64);

				IndexedLong index = new IndexedLong (i, d);
				_XData = (X)(object)index;
			} else if (tX_Type == typeof(System.Double)) {
				_XData = (X)(object)BitConverter.ToDouble (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(double);
			} else if (tX_Type == typeof(System.Int32)) {
				_XData = (X)(object)BitConverter.ToInt32 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int32);
			} else if (tX_Type == typeof(System.Int16)) {
				_XData = (X)(object)BitConverter.ToInt16 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int16);
			} else if (tX_Type == typeof(System.Single)) {
				_XData = (X)(object)BitConverter.ToSingle (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Single);
			} else if (tX_Type == typeof(System.Decimal)) {
				System.Decimal d = (System.Decimal)BitConverter.ToDouble (Buff, nOffset + nCummulatedOffset);
				_XData = (X)(object)d;
				nCummulatedOffset += sizeof(Decimal);
			} else if (tX_Type == typeof(IndexedDouble)) {
				int i = BitConverter.ToInt32 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int32);

				double d = BitConverter.ToDouble (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(double);

				IndexedDouble index = new IndexedDouble (i, d);
				_XData = (X)(object)index;
			} else {
				// X is checked before any Y bytes are read, so an unsupported X type fails first.
				throw new BenchVueException ("X Axis Data Type not supported !");
			}

			Type tY_Type = typeof(Y);
			if (tY_Type == typeof(System.Double)) {
				_YData = (Y)(object)BitConverter.ToDouble (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(double);
			} else if (tY_Type == typeof(System.Int64)) {
				_YData = (Y)(object)BitConverter.ToInt64 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int64);
			} else if (tY_Type == typeof(System.Int32)) {
				_YData = (Y)(object)BitConverter.ToInt32 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int32);
			} else if (tY_Type == typeof(System.Int16)) {
				_YData = (Y)(object)BitConverter.ToInt16 (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Int16);
			} else if (tY_Type == typeof(System.Single)) {
				_YData = (Y)(object)BitConverter.ToSingle (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(Single);
			} else if (tY_Type == typeof(System.Decimal)) {
				System.Decimal d = (System.Decimal)BitConverter.ToDouble (Buff, nOffset + nCummulatedOffset);
				_YData = (Y)(object)d;
				nCummulatedOffset += sizeof(Decimal);
			} else if (tY_Type == typeof(System.Numerics.Complex)) {
				// A Complex Y takes 16 bytes, the real part followed by the imaginary part.
				double real = BitConverter.ToDouble (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(double);

				double imaginary = BitConverter.ToDouble (Buff, nOffset + nCummulatedOffset);
				nCummulatedOffset += sizeof(double);

				Complex c = new System.Numerics.Complex (real, imaginary);
				_YData = (Y)(object)c;
			} else {
				// Any Y type not listed, such as IndexedDouble, throws.
				throw new BenchVueException ("Y Axis Data Type not supported !");
			}
		}

		public X XData {
			get { return _XData; }
			set { _XData = value; }
		}

		public Y YData {
			get { return _YData; }
			set { _YData = value; }
		}

		public override string ToString ()
		{
			return "X :" + XData + " Y:" + YData;
		}

		/// <summary>
		/// Writes each type name before its value, so the ArgMap constructor can pick the matching
		/// branch to rebuild it.
		/// </summary>
		public ArgMap ToArgArray ()
		{
			ArgMap mTracePoint = new ArgMap ();

			Type tXType = typeof(X);
			Type comlexType = typeof(Complex);
			Type tIndexedDouble = typeof(IndexedDouble);
			Type tIndexedLong = typeof(IndexedLong);

			mTracePoint.Add ("XTracePointType", tXType.FullName);

			if (tXType == comlexType) {
				Complex value = (Complex)((Object)XData);
				mTracePoint.Add ("XData", value.ToArgArray ());
			} else if (tXType == tIndexedDouble) {
				IndexedDouble value = (IndexedDouble)((Object)XData);
				mTracePoint.Add ("XData", value.ToArgArray ());
			} else if (tXType == tIndexedLong) {
				IndexedLong value = (IndexedLong)((Object)XData);
				mTracePoint.Add ("XData", value.ToArgArray ());
			} else {
				mTracePoint.Add ("XData", XData);
			}

			// tXType is reused here to hold Y's type for the second half of the map.
			tXType = typeof(Y);
			mTracePoint.Add ("YTracePointType", tXType.FullName);

			if (tXType == comlexType) {
				Complex value = (Complex)((Object)YData);
				mTracePoint.Add ("YData", value.ToArgArray ());
			} else if (tXType == tIndexedDouble) {
				IndexedDouble value = (IndexedDouble)((Object)YData);
				mTracePoint.Add ("YData", value.ToArgArray ());
			} else if (tXType == tIndexedLong) {
				IndexedLong value = (IndexedLong)((Object)YData);
				mTracePoint.Add ("YData", value.ToArgArray ());
			} else {
				mTracePoint.Add ("YData", YData);
			}

			return mTracePoint;
		}

		/// <summary>
		/// Appends X and then Y with no separator or type tag. Plain numbers use BitConverter in
		/// the machine's byte order, while IndexedLong, IndexedDouble and Complex add their own
		/// ToByteArray output.
		/// </summary>
		public byte[] ToByteArray ()
		{
			List<byte> byteBuff = new List<byte> ();

			Type tX_Type = typeof(X);
			if (tX_Type == typeof(System.Int64)) {
				byte[] temp = BitConverter.GetBytes ((Int64)(Object)(_XData));
				byteBuff.AddRange (temp);
			} else if (tX_Type == typeof(IndexedLong)) {
				byteBuff.AddRange (((IndexedLong)(object)_XData).ToByteArray ());
			} else if (tX_Type == typeof(System.Double)) {
				byte[] temp = BitConverter.GetBytes ((double)(Object)(_XData));
				byteBuff.AddRange (temp);
			} else if (tX_Type == typeof(System.Int32)) {
				byte[] temp = BitConverter.GetBytes ((int)(Object)(_XData));
				byteBuff.AddRange (temp);
			} else if (tX_Type == typeof(System.Int16)) {
				byte[] temp = BitConverter.GetBytes ((short)(Object)(_XData));
				byteBuff.AddRange (temp);
			} else if (tX_Type == typeof(System.Single)) {
				byte[] temp = BitConverter.GetBytes ((Single)(Object)(_XData));
				byteBuff.AddRange (temp);
			} else if (tX_Type == typeof(IndexedDouble)) {
				byteBuff.AddRange (((IndexedDouble)(object)_XData).ToByteArray ());
			} else {
				// Any X type not listed above throws before anything is returned.
				throw new BenchVueException ("X Axis Data Type not supported !");
			}

			Type tY_Type = typeof(Y);
			if (tY_Type == typeof(System.Double)) {
				byte[] temp = BitConverter.GetBytes ((double)(Object)(_YData));
				byteBuff.AddRange (temp);
			} else if (tY_Type == typeof(System.Int64)) {
				byte[] temp = BitConverter.GetBytes ((Int64)(Object)(_YData));
				byteBuff.AddRange (temp);
			} else if (tY_Type == typeof(System.Int32)) {
				byte[] temp = BitConverter.GetBytes ((int)(Object)(_YData));
				byteBuff.AddRange (temp);
			} else if (tY_Type == typeof(System.Int16)) {
				byte[] temp = BitConverter.GetBytes ((short)(Object)(_YData));
				byteBuff.AddRange (temp);
			} else if (tY_Type == typeof(System.Single)) {
				byte[] temp = BitConverter.GetBytes ((Single)(Object)(_YData));
				byteBuff.AddRange (temp);
			} else if (tY_Type == typeof(System.Numerics.Complex)) {
				byte[] temp = ((Complex)((Object)_YData)).ToByteArray ();
				byteBuff.AddRange (temp);
			} else {
				// Any Y type not listed above throws, after the X bytes have already been
				// collected.
				throw new BenchVueException ("Y Axis Data Type not supported !");
			}

			return byteBuff.ToArray ();
		}

		private X _XData;
		private Y _YData;
	}
}
