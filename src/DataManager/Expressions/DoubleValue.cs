/*
 * Wraps one double as an Atomic expression leaf, with a settable value, its CLR type, a boxed
 * object and a BVDataItem built by CreateDataItem.
 */
using System;
using System.Numerics;

using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// A Value wrapper representing a single 64-bit double-precision real
    /// number.
    /// </summary>
    class DoubleValue:Atomic
    {
        private double _theValue;

        public double Value
        {
            get { return _theValue; }
            set { _theValue = value; }
        }

        public DoubleValue(double d)
        {
            _theValue = d;
        }

        public override Type GetDataType()
        {
            // Always returns System.Double.
            return Value.GetType();
        }

        public override object GetValue()
        {
            return Value;
        }

        public override BVDataItem ToBVDataItem()
        {
            return BVDataItem.CreateDataItem(Value);
        }
    }
}
