/*
 * Wraps one System.Numerics.Complex as an Atomic expression leaf, exposing it as a settable value,
 * its CLR type, a boxed object, and a BVDataItem built by CreateDataItem.
 */
using System;
using System.Numerics;

using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// A Value wrapper representing a single 64-bit complex number.
    /// </summary>
    class ComplexValue:Atomic
    {
        private Complex _theValue;

        public Complex Value
        {
            get { return _theValue; }
            set { _theValue = value; }
        }

        public override bool CanCalculateIncrementally
        {
            get
            {
                return true;
            }
        }

        public ComplexValue(Complex d)
        {
            _theValue = d;
        }

        public override Type GetDataType()
        {
            // Always returns System.Numerics.Complex, because the struct is boxed for GetType.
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
