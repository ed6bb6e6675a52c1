/*
 * Holds a spoolable array of strings within the same data-item model as the numeric arrays.
 * Numeric getters parse the text and fall back to 0 on any failure. Complex and min/max/average
 * conversions always throw, while the string, object and variant getters return the text
 * unchanged. Of the arithmetic methods, only AddTo works: it concatenates element-wise with
 * one-element broadcasting, and the other three throw.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.DataManagerShared;




namespace Keysight.BenchVue.DataManagerShared
{
	/*** START USER CODE <<BVBundleItem_class_BVStringArray_>> ***/
	[KeysAttribute("BVBundleData", "BVStringArrayData")]
	[ContainedType(typeof(string))]
	/*** END USER CODE <<BVBundleItem_class_BVStringArray_>> ***/
	public class BVStringArray : GenericDataItemBase<string>
	{
		public override int SizeOfOneElement { get { return 30; } }  

		/*** START USER CODE <<BVBundleItem_BVStringArray_>> ***/
		// ------------------- Constructors 
		internal BVStringArray(string[] d) : base(d)
		{
		}
		internal BVStringArray(string d) : base(d, 1)
		{
		}
		/// <summary>
		/// Literal 0 can bind only to the AllocLengthDataType overload here.
		/// </summary>
		internal BVStringArray() : this(0) 
		{
		}
		internal BVStringArray(ISpoolableDataArray<string> d) : base(d)
		{
		}

		protected BVStringArray(BVStringArray other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
		{
		}

        internal BVStringArray(AllocLengthDataType n) : base(n)
        {
        }

		protected BVStringArray(ArgMap p) : base(p)
		{
			_theData = SpoolableArrayFactory<string>.CreateWithData((string[])p.Get(ArgMapKeyForClass(base.GetType())), 10);
		}

		// -------------------- Methods 
		public override BVBundleItem ItemAtIndex(long index)
		{
			// Wraps one string in a new one-element array.
			return new BVStringArray(_theData[index]);
		}

        public override System.Numerics.Complex GetItemAsComplex(long n = 0)
		{
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, "Cannot turn a string into a complex number");
		}


		public override double GetItemAsDouble(long n = 0)
		{
			// The bare catch turns every exception raised in the try, including one from the
			// indexer, into 0. Double.Parse uses the current culture, so a text like "1,5" can
			// parse differently depending on locale.
			try
			{
                return Double.Parse(this[n]);
			}
			catch
			{
				return 0;
			}
		}

		public override float GetItemAsFloat(long n = 0)
		{
			try
			{
                return float.Parse(this[n]);
			}
			catch
			{
				return 0;
			}
		}

		public override int GetItemAsInt(long n = 0)
		{
			try
			{
                // Text such as "2.5", or a number outside the int range, fails to parse and
                // returns 0.
                return int.Parse(this[n]);
			}
			catch
			{
				return 0;
			}
		}

		public override long GetItemAsLong(long n = 0)
		{
			try
			{
                return long.Parse(this[n]);
			}
			catch
			{
				return 0;
			}
		}

		public override object GetItemAsObject(long n = 0)
		{
			return this[n];
		}

		public override BVVariant GetItemAsVariant(long n = 0)
		{
            // The variant holds the text itself, unlike the numeric arrays, whose variants hold a
            // number.
            return new BVVariant(GetItemAsString(n));
		}

        public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n = 0)
		{
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, 
											"Cannot turn a string into a min/max/avg value");
		}

		public override string GetItemAsString(long n = 0)
		{
			return this[n];
		}

		// -------------------- Protected methods 
		internal override bool EqualsOtherData(BVBundleItem other)
		{
			// Not equal when other is not a string array or has another length. Otherwise every
			// element must match by string value, and two null elements count as equal.
			if (!(other is BVStringArray))
			{
				return false;
			}
			else
			{
				if (other.NumElements != NumElements)
				{
					return false;
				}
				for (long i = 0; i < NumElements; i++)
				{
					if (this[i] != (other as BVStringArray)[i])
						return false;
				}
			}
			return true;
		}

		internal override H5DataTypeId GetHDF5DataType()
		{
			// Size -1 requests a variable-length HDF5 string type.
			return H5T.create(H5T.CreateClass.STRING, -1);
		}

        internal override BVDataItem AddTo(BVDataItem d)
        {
            // An empty operand on either side returns that empty item itself.
            if (this.NumElements == 0)
            {
                return this;
            }
            if (d.NumElements == 0)
            {
                return d;
            }

            if (this.NumElements != d.NumElements && (d.NumElements != 1 && this.NumElements != 1))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NOT_IMPLEMENTED,
                        "Tried to add a BVStringArray and a " + d.GetType().ToString()
                        + " item of different length.");
            }
            bool dMustStayConstant = d.NumElements == 1;
            bool thisMustStayConstant = this.NumElements == 1;
            long numElementsInResult = Math.Max(this.NumElements, d.NumElements);

            string[] data = new string[numElementsInResult];
            for (long i = 0; i < numElementsInResult; i++)
            {
                // Concatenates, reusing a one-element side at index 0, so ["a", "b"] plus ["x"]
                // gives ["ax", "bx"]. The other operand is turned into text by its own
                // GetItemAsString.
                data[i] = this[thisMustStayConstant ? 0 : i] + d.GetItemAsString(dMustStayConstant ? 0 : i);
            }

            return BVDataItem.CreateDataItem<string>(data);
        }

        internal override BVDataItem Subtract(BVDataItem d)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, "Cannot subtract strings");
        }

        internal override BVDataItem Multiply(BVDataItem d)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, "Cannot multiple strings");
        }

        internal override BVDataItem DivideBy(BVDataItem d)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.VALUECONVERSION, "Cannot divide strings");
        }
        /*** END USER CODE <<BVBundleItem_BVStringArray_>> ***/
	}


}
