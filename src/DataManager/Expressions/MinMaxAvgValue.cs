/*
 * Wraps one MinMaxAvgDataPoint as an atomic, so such a point can be passed through expressions and
 * turned back into a data item with ToBVDataItem.
 */
using System;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    /// <summary>
    /// This class just represents a MinMaxAvgDataPoint
    /// inside the calculator
    /// </summary>
    internal class MinMaxAvgValue : Atomic
    {
        /// <summary>
        /// The setter can replace the point after construction.
        /// </summary>
        private MinMaxAvgDataPoint _theValue;

        public MinMaxAvgDataPoint Value
        {
            get { return _theValue; }
            set { _theValue = value; }
        }

        public MinMaxAvgValue(MinMaxAvgDataPoint d)
        {
            _theValue = d;
        }

        public override Type GetDataType()
        {
            // Asks the stored point for its runtime type, so this depends on a point being set.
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
