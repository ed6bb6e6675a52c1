/*
 * Wraps a 64-bit long as an atomic value. Index and IndexRange accept it alongside IntValue when
 * reading index bounds.
 */
using System;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    internal class LongValue : Atomic
    {
        private long _theValue;

        public long Value
        {
            get { return _theValue; }
            set { _theValue = value; }
        }

        public LongValue(long val)
        {
            _theValue = val;
        }

        public override Type GetDataType()
        {
            // Always reports System.Int64, since the field is a long.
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
