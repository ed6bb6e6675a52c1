/*
 * Pairs an integer index with a double value and adds arithmetic, ordering and serialization to
 * the pair. Arithmetic with another instance combines both parts, while arithmetic with a plain
 * number changes only the index and keeps the value. Equality, ordering and the hash code look
 * only at the index, so two instances with the same index but different values are equal.
 * ToByteArray writes the layout that TracePoint's byte constructor reads back for this type.
 */
using System;
using System.Collections.Generic;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;

namespace Keysight.BenchVue.Common.TypeSystem
{
	public class IndexedDouble
	{
		public IndexedDouble (int nIndex, double xPoint)
		{
			_Indexer = nIndex;
			_XPoint = xPoint;
		}

		/// <summary>
		/// Both keys are required and are unboxed directly, so the stored objects must already be
		/// an int and a double.
		/// </summary>
		public IndexedDouble (ArgMap args)
		{
			Indexer = (int)args ["Indexer"];
			XPoint = (double)args ["XPoint"];
		}

		public int Indexer {
			get { return _Indexer; }
			set { _Indexer = value; }
		}

		public double XPoint {
			get { return _XPoint; }
			set { _XPoint = value; }
		}

		public static IndexedDouble operator + (IndexedDouble c1, IndexedDouble c2)
		{
			return new IndexedDouble (c1.Indexer + c2.Indexer, c1.XPoint + c2.XPoint);
		}

		public static IndexedDouble operator + (IndexedDouble c1, int c2)
		{
			return new IndexedDouble (c1.Indexer + c2, c1.XPoint);
		}

		public static IndexedDouble operator - (IndexedDouble c1, IndexedDouble c2)
		{
			return new IndexedDouble (c1.Indexer - c2.Indexer, c1.XPoint - c2.XPoint);
		}

		public static IndexedDouble operator - (IndexedDouble c1, int c2)
		{
			return new IndexedDouble (c1.Indexer - c2, c1.XPoint);
		}

		public static IndexedDouble operator * (IndexedDouble c1, IndexedDouble c2)
		{
			return new IndexedDouble (c1.Indexer * c2.Indexer, c1.XPoint * c2.XPoint);
		}

		public static IndexedDouble operator * (IndexedDouble c1, int c2)
		{
			return new IndexedDouble (c1.Indexer * c2, c1.XPoint);
		}

		/// <summary>
		/// The product is computed as a long and then cast to int, which keeps only the low 32 bits
		/// unless checked arithmetic is enabled.
		/// </summary>
		public static IndexedDouble operator * (IndexedDouble c1, long c2)
		{
			return new IndexedDouble ((int)(c1.Indexer * c2), c1.XPoint);
		}

		public static IndexedDouble operator * (IndexedDouble c1, double c2)
		{
			// The product is computed as a double and truncated toward zero, so index 7 times 0.5
			// gives 3.
			return new IndexedDouble ((int)(c1.Indexer * c2), c1.XPoint);
		}

		public static IndexedDouble operator / (IndexedDouble c1, IndexedDouble c2)
		{
			// The integer division throws when c2's index is zero, while the double division gives
			// infinity or NaN instead.
			return new IndexedDouble (c1.Indexer / c2.Indexer, c1.XPoint / c2.XPoint);
		}

		public static IndexedDouble operator / (IndexedDouble c1, int c2)
		{
			return new IndexedDouble (c1.Indexer / c2, c1.XPoint);
		}

		public static IndexedDouble operator / (IndexedDouble c1, long c2)
		{
			return new IndexedDouble ((int)(c1.Indexer / c2), c1.XPoint);
		}

		public static IndexedDouble operator / (IndexedDouble c1, double c2)
		{
			return new IndexedDouble ((int)(c1.Indexer / c2), c1.XPoint);
		}

		public static bool operator >(IndexedDouble c1, IndexedDouble c2)
		{
			// If either operand is null, the result is false, whatever the other operand is.
			if (!Object.Equals (c1, null) && !Object.Equals (c2, null))
				return c1.Indexer > c2.Indexer;

			if (Object.Equals (c1, null))
				if (Object.Equals (c2, null))
					return false;

			return false;
		}

		public static bool operator >=(IndexedDouble c1, IndexedDouble c2)
		{
			// Built from > and ==, so two nulls give true, because == treats them as equal.
			return c1 > c2 || c1 == c2;
		}

		public static bool operator <(IndexedDouble c1, IndexedDouble c2)
		{
			if (!Object.Equals (c1, null) && !Object.Equals (c2, null))
				return c1.Indexer < c2.Indexer;

			if (Object.Equals (c1, null))
				if (Object.Equals (c2, null))
					return false;

			return false;
		}

		public static bool operator <=(IndexedDouble c1, IndexedDouble c2)
		{
			return c1 < c2 || c1 == c2;
		}

		public static bool operator ==(IndexedDouble c1, IndexedDouble c2)
		{
			if (!Object.Equals (c1, null) && !Object.Equals (c2, null))
				return c1.Indexer == c2.Indexer;

			if (Object.Equals (c1, null) && Object.Equals (c2, null))
				return true;

			return false;
		}

		public static bool operator !=(IndexedDouble c1, IndexedDouble c2)
		{
			if (!Object.Equals (c1, null) && !Object.Equals (c2, null))
				return !(c1 == c2);

			if (Object.Equals (c1, null) && Object.Equals (c2, null))
				return false;

			return true;
		}

		public override bool Equals (Object obj)
		{
			// Casting throws if obj is some other type. A null obj gives false, because this is
			// never null here.
			return this == (IndexedDouble)obj;
		}

		public override int GetHashCode ()
		{
			// Returning the index keeps the hash consistent with ==, which also compares only the
			// index.
			return this.Indexer;
		}

		public override string ToString ()
		{
			return "Index:" + _Indexer.ToString () +
				   " Data:" + _XPoint.ToString ();
		}

		public ArgMap ToArgArray ()
		{
			return new ArgMap {
				{ "Indexer", Indexer },
				{ "XPoint", XPoint },
			};
		}

		/// <summary>
		/// Writes 4 bytes of index and then 8 bytes of value, 12 bytes in all, in the machine's
		/// byte order.
		/// </summary>
		public byte[] ToByteArray ()
		{
			List<byte> byteBuff = new List<byte> ();
			byte[] temp;

			temp = BitConverter.GetBytes (_Indexer);
			byteBuff.AddRange (temp);

			temp = BitConverter.GetBytes (_XPoint);
			byteBuff.AddRange (temp);

			return byteBuff.ToArray ();
		}

		private int _Indexer;
		private double _XPoint;
	}
}
