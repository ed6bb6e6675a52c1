/*
 * Wraps a 32-bit int as an atomic value; Index and IndexRange accept it as an index or range
 * bound.
 */
using System;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    internal class IntValue : Atomic
    {
        private int _theValue;

        public int Value
        {
            get { return _theValue; }
            set { _theValue = value; }
        }

        public IntValue(int val)
        {
            _theValue = val;
        }

        public override Type GetDataType()
        {
            // Always reports System.Int32, since the field is an int.
            return _theValue.GetType();
        }

        public override Object GetValue()
        {
            return Value;
        }

        public override BVDataItem ToBVDataItem()
        {
            return BVDataItem.CreateDataItem(Value);
        }
    }
}
