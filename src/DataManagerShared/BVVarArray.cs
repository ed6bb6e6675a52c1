/*
 * Wraps VarHandle references in VarHandleStruct elements so they can live in the generic spoolable
 * array, and exposes them as an enumerable of VarHandle. Implicit conversions and the private
 * helpers move between plain VarHandle arrays and the struct array. Every numeric, complex,
 * min/max/average and variant getter throws TYPECONVERSION, so elements are reached only through
 * GetItemAsObject, the indexer or enumeration. Serialization writes each handle into its own
 * ArgMap inside an ArgList, the shape the ArgMap constructor reads back through
 * VarHandle.GetVarHandleFromArgmap.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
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
	/*** START USER CODE <<BVBundleItem_class_BVVarArray_>> ***/
	[KeysAttribute("BVBundleData", "BVVarArrayData")]
	[ContainedType(typeof(VarHandle))]    
	
	/*** END USER CODE <<BVBundleItem_class_BVVarArray_>> ***/
	public class BVVarArray : GenericDataItemBase<VarHandleStruct>, IEnumerable, IEnumerable<VarHandle>
	{
		/// <summary>
		/// Evaluates to 20.
		/// </summary>
		public override int SizeOfOneElement { get { return (1 << 2) * 5; } }  

		/*** START USER CODE <<BVBundleItem_BVVarArray_>> ***/
		private sealed class VarArrayEnumerator : IEnumerator<VarHandle>
		{
			/// <summary>
			/// Starts before the first element, so Current is null until the first MoveNext.
			/// </summary>
			private long _index = -1;
			VarHandleStruct[] _data;
			BVVarArray _theOriginalObject;

			public VarArrayEnumerator(BVVarArray target)
			{
				// Keeps the array returned by ToCustomArray; elements are read from it, and the
				// live object is consulted only for its length.
				_data = target._theData.ToCustomArray;
				_theOriginalObject = target;
			}

			void IDisposable.Dispose()
			{
				
			}
			public bool MoveNext()
			{
				// Throws InvalidOperationException when the live length differs from the held
				// array's length; only a change in length is detected.
				if (_data.Length != _theOriginalObject._theData.LongLength)
				{
					throw new InvalidOperationException();
				}
				_index++;
				// Returns false once the index passes the end; the index keeps growing on later
				// calls.
				return _index < _data.Length;
			}

			public void Reset()
			{
				// Check to make sure that the object being enumerated over wasn't changed
				if (_data.Length != _theOriginalObject._theData.LongLength)
				{
					throw new InvalidOperationException();
				}
				_index = -1;
			}

			public VarHandle Current
			{
				get
				{
					// Yields null instead of throwing before the start, past the end, or after a
					// length change.
					if (_index < 0)
						return null;
					if (_index >= _data.Length)
						return null;
					if (_data.Length != _theOriginalObject._theData.LongLength)
						return null;
					return _data[_index].var;
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}
		}
        
        private static VarHandleStruct[] MakeVarStructArray(VarHandle[] d)
        {
            VarHandleStruct[] rval = new VarHandleStruct[d.Length];
            for (long i = 0; i < d.Length; i++)
            {
                // Only the var field of each struct is set, so each element carries the same
                // handle reference as the input.
                rval[i].var = d[i];
            }
            return rval;
        }
        private static VarHandleStruct[] MakeVarStructArray(VarHandle d)
        {
            VarHandleStruct[] rval = new VarHandleStruct[1];
            rval[0].var = d;
            return rval;
        }
        // Convert the Data to an array of var handles
        private VarHandle[] MakeVarHandleArray()
        {
            // Builds a new array holding the same handle references, so changing the returned
            // array does not alter this object.
            VarHandle[] newData = new VarHandle[this.NumElements];
            for (long i = 0; i < this.NumElements; i++)
            {
                newData[i] = this[i].var;
            }
            return newData;
        }
        internal BVVarArray(VarHandle[] d) : base(MakeVarStructArray(d))
        {
        }

		internal BVVarArray(VarHandle d) : base(MakeVarStructArray(d))
		{
		}
		
		protected BVVarArray(BVVarArray other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
		{
		}

		internal BVVarArray(ArgMap p) : base(p)
		{
			// Reads an ArgList stored under this class's key, with one ArgMap per handle, using
			// null as the default when the key is absent.
			ArgList varhandles = (ArgList)p.Get(ArgMapKeyForClass(base.GetType()), null);
            VarHandle[] theHandles = new VarHandle[varhandles.Count];
            long i = 0;
            foreach (object am in varhandles)
            {
                // Each entry is cast to ArgMap and turned back into a handle in list order.
                theHandles[i++] = VarHandle.GetVarHandleFromArgmap((ArgMap)am);
            }
            _theData = SpoolableArrayFactory<VarHandleStruct>.CreateWithData(MakeVarStructArray(theHandles), -1);
        }

        // ########################  Static casting functions  #####################

        // implicit operator to convert BVVarArray to VarHandle[] 
        public static implicit operator VarHandle[] (BVVarArray d)
        {
            // A null BVVarArray converts to a null handle array.
            if (d == null)
                return null;
            return d.MakeVarHandleArray();
        }

        // implicit operator to convert VarHandle[] to BVVarArray
        public static implicit operator BVVarArray(VarHandle[] d)
        {
            return new BVVarArray(d);
        }

        //#################### Methods for getting/converting single elements from this object ##########################
        public override System.Numerics.Complex GetItemAsComplex(long n = 0)
		{
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.TYPECONVERSION, "Can't convert a VarHandle to a Complex.");
        }


		public override double GetItemAsDouble(long n = 0)
		{
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.TYPECONVERSION, "Can't convert a VarHandle to a double.");
        }

		public override float GetItemAsFloat(long n = 0)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.TYPECONVERSION, "Can't convert a VarHandle to a float.");
        }

		public override int GetItemAsInt(long n = 0)
		{
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.TYPECONVERSION, "Can't convert a VarHandle to an int.");
        }

		public override long GetItemAsLong(long n = 0)
		{
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.TYPECONVERSION, "Can't convert a VarHandle to a long.");
        }

		public override object GetItemAsObject(long n = 0)
		{
			// Returns the stored element, a boxed VarHandleStruct, not the VarHandle inside it.
			return this[n];
		}

        public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n = 0)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.TYPECONVERSION, "Can't convert a VarHandle to a MinMaxAvgDataPoint.");
        }

		public override BVVariant GetItemAsVariant(long n = 0)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.TYPECONVERSION, "Can't convert a VarHandle to a BVVariant.");
        }

        public IEnumerator<VarHandle> GetEnumerator()
        {
            // Each call creates a fresh enumerator over the data as it is at that moment.
            return new BVVarArray.VarArrayEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        internal override bool EqualsOtherData(BVBundleItem other)
        {
			if (!(other is BVVarArray) || other.NumElements != NumElements)
			{
				return false;
			}
			for(int i=0; i< NumElements; i++)
			{
				// Compares each pair after casting both handles to BVHandle, so equality follows
				// whatever != that type defines.
				if(((BVHandle)this[i].var != (BVHandle)(other as BVVarArray)[i].var))
				{
					return false;		
				}
			}
			return true;
        }


        // ------------------ Serialize
        internal override object GetSerializableData()
        {
            ArgList serializable = new ArgList();
            for (long i = 0; i < this.NumElements; i++)
            {
                ArgMap am = new ArgMap();
                // Each handle writes itself into a new ArgMap through AddToArgMap, and the list
                // keeps element order.
                this[i].var.AddToArgMap(am);
                serializable.Add(am);
            }
            return serializable;
        }
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            ArgList serializable = new ArgList();

            // stop_index is exclusive: start 1 and stop 3 serialize elements 1 and 2.
            for (long i = start_index; i < stop_index; i++)
            {
                ArgMap am = new ArgMap();
                this[i].var.AddToArgMap(am);
                serializable.Add(am);
            }
            return serializable;
        }

        // ------------------ Deserialize
        // see the constructor of this class, which is implemented earlier in this class.

        internal override H5DataTypeId GetHDF5DataType()
        {
            throw new System.NotFiniteNumberException();
        }

        // Private constructor
        private BVVarArray(AllocLengthDataType n) : base (n)
        {

        }

        /*** END USER CODE <<BVBundleItem_BVVarArray_>> ***/

	}
}
