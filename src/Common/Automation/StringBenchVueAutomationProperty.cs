/*
 * Wraps a text automation property that can be read and set, serializing its text under
 * CurrentValue.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Text;

namespace Keysight.BenchVue.Common.Automation
{
    public class StringBenchVueAutomationProperty : BenchVueAutomationProperty, IStringBenchVueAutomationProperty
    {

        
        private string _currentValue;
        public string CurrentValue
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;
            }
        }

        /// <summary>
        /// Constructs the property with defalut values of getters and setters.
        /// </summary>
        public StringBenchVueAutomationProperty()
        {
            this.PropertyType = BenchVueAutomationPropertyTypes.String;
            this.SupportsGet = this.SupportsSet = true;
            // The value starts empty rather than null, so a fresh instance serializes an empty
            // string.
            this.CurrentValue = "";
        }
        public override ArgMap ToArgMap()
        {
            var map = base.ToArgMap();

            map["CurrentValue"] = this.CurrentValue;
            return map;
        }
        public override void PropFromArgMap(ArgMap map)
        {
            this.CurrentValue = map.GetString("CurrentValue");
        }

        /// <summary>
        /// Values set through Value are converted with ToString and trimmed, so " abc " becomes
        /// "abc" and null becomes empty. Assigning CurrentValue directly keeps any whitespace as
        /// given.
        /// </summary>
        public override object Value { get => this.CurrentValue; set { if (value != null) this.CurrentValue = value.ToString().Trim(); else this.CurrentValue = "";  } }
    }
}
