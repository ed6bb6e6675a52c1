/*
 * Pairs an integer index with a long value, following the same rules as the double-valued pair.
 * Arithmetic between two instances combines both parts, while a plain number changes only the
 * index. Comparisons, equality and hashing use the index alone. ToArgArray and the ArgMap
 * constructor share the keys Indexer and XPoint, and ToByteArray gives the 12-byte layout that
 * TracePoint reads for this type.
 */
using System;
using System.Collections.Generic;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;

namespace Keysight.BenchVue.Common.TypeSystem
{
	public class IndexedLong
	{
		public IndexedLong (int nIndex, long xPoint)
		{
			_Indexer = nIndex;
			_XPoint = xPoint;
		}

		public IndexedLong (ArgMap args)
		{
			Indexer = (int)args ["Indexer"];
			// The stored XPoint must be a boxed long; an int or double stored under that key makes
			// the unboxing throw.
			XPoint = (long)args ["XPoint"];
		}

		public int Indexer {
			get { return _Indexer; }
			set { _Indexer = value; }
		}

		public long XPoint {
			get { return _XPoint; }
			set { _XPoint = value; }
		}

		public static IndexedLong operator + (IndexedLong c1, IndexedLong c2)
		{
			return new IndexedLong (c1.Indexer + c2.Indexer, c1.XPoint + c2.XPoint);
		}

		public static IndexedLong operator + (IndexedLong c1, int c2)
		{
			return new IndexedLong (c1.Indexer + c2, c1.XPoint);
		}

		public static IndexedLong operator - (IndexedLong c1, IndexedLong c2)
		{
			return new IndexedLong (c1.Indexer - c2.Indexer, c1.XPoint - c2.XPoint);
		}

		public static IndexedLong operator - (IndexedLong c1, int c2)
		{
			return new IndexedLong (c1.Indexer - c2, c1.XPoint);
		}

		public static IndexedLong operator * (IndexedLong c1, IndexedLong c2)
		{
			// Both products use integer arithmetic, so a long value product that is too large
			// wraps unless checked arithmetic is enabled.
			return new IndexedLong (c1.Indexer * c2.Indexer, c1.XPoint * c2.XPoint);
		}

		public static IndexedLong operator * (IndexedLong c1, int c2)
		{
			return new IndexedLong (c1.Indexer * c2, c1.XPoint);
		}

		public static IndexedLong operator * (IndexedLong c1, long c2)
		{
			return new IndexedLong ((int)(c1.Indexer * c2), c1.XPoint);
		}

		public static IndexedLong operator * (IndexedLong c1, double c2)
		{
			// The index product is done as a double and truncated toward zero, so index 5 times
			// 1.5 gives 7.
			return new IndexedLong ((int)(c1.Indexer * c2), c1.XPoint);
		}

		public static IndexedLong operator / (IndexedLong c1, IndexedLong c2)
		{
			// Both divisions are integer divisions, so a zero index or a zero value in c2 throws,
			// and any remainder is dropped.
			return new IndexedLong (c1.Indexer / c2.Indexer, c1.XPoint / c2.XPoint);
		}

		public static IndexedLong operator / (IndexedLong c1, int c2)
		{
			return new IndexedLong (c1.Indexer / c2, c1.XPoint);
		}

		public static IndexedLong operator / (IndexedLong c1, long c2)
		{
			// The quotient of an int and a long is a long, and it is cast back to int.
			return new IndexedLong ((int)(c1.Indexer / c2), c1.XPoint);
		}

		public static IndexedLong operator / (IndexedLong c1, double c2)
		{
			return new IndexedLong ((int)(c1.Indexer / c2), c1.XPoint);
		}

		public static bool operator >(IndexedLong c1, IndexedLong c2)
		{
			if (!Object.Equals (c1, null) && !Object.Equals (c2, null))
				return c1.Indexer > c2.Indexer;

			if (Object.Equals (c1, null))
				if (Object.Equals (c2, null))
					return false;

			return false;
		}

		public static bool operator >=(IndexedLong c1, IndexedLong c2)
		{
			// Two nulls give true here, through ==, even though > returns false for them.
			return c1 > c2 || c1 == c2;
		}

		public static bool operator <(IndexedLong c1, IndexedLong c2)
		{
			if (!Object.Equals (c1, null) && !Object.Equals (c2, null))
				return c1.Indexer < c2.Indexer;

			if (Object.Equals (c1, null))
				if (Object.Equals (c2, null))
					return false;

			return false;
		}

		public static bool operator <=(IndexedLong c1, IndexedLong c2)
		{
			return c1 < c2 || c1 == c2;
		}

		public static bool operator ==(IndexedLong c1, IndexedLong c2)
		{
			if (!Object.Equals (c1, null) && !Object.Equals (c2, null))
				return c1.Indexer == c2.Indexer;

			if (Object.Equals (c1, null) && Object.Equals (c2, null))
				return true;

			return false;
		}

		public static bool operator !=(IndexedLong c1, IndexedLong c2)
		{
			if (!Object.Equals (c1, null) && !Object.Equals (c2, null))
				return !(c1 == c2);

			if (Object.Equals (c1, null) && Object.Equals (c2, null))
				return false;

			return true;
		}

		public override bool Equals (Object obj)
		{
			// A null obj gives false, and an obj of another type makes the cast throw.
			return this == (IndexedLong)obj;
		}

		public override int GetHashCode ()
		{
			// Matches ==, which also ignores XPoint.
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

		public byte[] ToByteArray ()
		{
			List<byte> byteBuff = new List<byte> ();
			byte[] temp;

			// The 4-byte index comes first, then the 8-byte long value.
			temp = BitConverter.GetBytes (_Indexer);
			byteBuff.AddRange (temp);

			temp = BitConverter.GetBytes (_XPoint);
			byteBuff.AddRange (temp);

			return byteBuff.ToArray ();
		}

		private int _Indexer;
		private long _XPoint;
	}
}
