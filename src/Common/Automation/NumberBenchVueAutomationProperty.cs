/*
 * Holds a numeric automation property with a current value, minimum and maximum bounds and a
 * display precision, and it can be read, set and swept. Setters for the value, bounds and
 * precision raise change notifications. ToArgMap and PropFromArgMap round-trip those four fields
 * by name.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.Common.Automation
{
    public class NumberBenchVueAutomationProperty : BenchVueAutomationProperty, INumberBenchVueAutomationProperty
    {
        /// <summary>
        /// IsPW is not written by ToArgMap or read by PropFromArgMap, so it does not survive
        /// serialization here.
        /// </summary>
        private bool _IsPW { get; set; } = false;
        public bool IsPW { get { return this._IsPW; } set { this._IsPW = value; } }

        private double _CurrentValue = 0.0f;
        public double CurrentValue { get { return this._CurrentValue; } set { _CurrentValue = value; DecimalCoerce(value); RaiseChanged(() => CurrentValue); } }

        private double _MinValue = 0.0f;
        public double MinValue { get { return this._MinValue; } set { _MinValue = value; DecimalCoerce(value); RaiseChanged(() => MinValue); } }

        private double _MaxValue = 0.0f;
        public double MaxValue { get { return this._MaxValue; } set { _MaxValue = value; DecimalCoerce(value); RaiseChanged(() => MaxValue); } }

        private int _Precision = 3;
        public int Precision { get { return this._Precision; } set { _Precision = value; RaiseChanged(() => Precision); } }

        /// <summary>
        /// Returns d clamped to the decimal range: anything above decimal.MaxValue (about 7.9e28)
        /// returns that maximum, and anything below decimal.MinValue returns that minimum.
        /// </summary>
        protected double DecimalCoerce(double d)
        {
            if (d > ((double)decimal.MaxValue))
                return (double)decimal.MaxValue;
            if (d < ((double)decimal.MinValue))
                return (double)decimal.MinValue;
            return d;
        }

        /// <summary>
        /// Constructs the property with defalut values of getters and setters.
        /// </summary>
        public NumberBenchVueAutomationProperty()
        {
            this.PropertyType = BenchVueAutomationPropertyTypes.Double;
            this.SupportsGet = this.SupportsSet = this.SupportsSweep = true;
        }

        public override object Value { get => this.CurrentValue; set { if (value != null) this.CurrentValue = Convert.ToDouble(value); else this.CurrentValue = (double)0.0f; } }

        public override ArgMap ToArgMap()
        {
            var map = base.ToArgMap();

            map["CurrentValue"] = this.CurrentValue;
            map["MinValue"] = this.MinValue;
            map["MaxValue"] = this.MaxValue;
            map["Precision"] = this.Precision;
            return map;
        }

        public override void PropFromArgMap(ArgMap map)
        {
            // Each assignment goes through a setter, so restoring raises four change
            // notifications.
            this.CurrentValue = map.GetFloat64("CurrentValue");
            this.MinValue = map.GetFloat64("MinValue");
            this.MaxValue = map.GetFloat64("MaxValue");
            this.Precision = map.GetInt("Precision");
        }
    }
}
