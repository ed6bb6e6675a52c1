/*
 * Describes an automation property of the AppEvent kind, set up as get-only. Its Value is the
 * boolean CurrentValue, and it carries an optional per-language description. ToArgMap adds the
 * flag and the description to the base map. PropFromArgMap, called by the base factory after
 * BaseFromArgMap, reads them back.
 */
using System.Collections.Generic;

using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.Automation
{
    public class AppEventBenchVueAutomationProperty: BenchVueAutomationProperty
    {
        public bool CurrentValue;
        private Dictionary<enumLanguages, string> _eventDescription;
        /// <summary>
        /// Defaults to -1; it is not part of ToArgMap or PropFromArgMap, so its value is not
        /// carried through a serialization round trip.
        /// </summary>
        private double _WaitTime = -1;
        public AppEventBenchVueAutomationProperty()
        {
            SupportsSweep = this.SupportsSet = false;
            SupportsGet = true;
            PropertyType = BenchVueAutomationPropertyTypes.AppEvent;
        }
        public override ArgMap ToArgMap()
        {
            ArgMap map = base.ToArgMap();

            map["CurrentValue"] = this.CurrentValue;
            if (this.Description != null)
            {
                ArgMap descriptionMap = new ArgMap();
                foreach (KeyValuePair<enumLanguages, string> kvp in this.Description)
                {
                    descriptionMap[kvp.Key.ToCultureName()] = kvp.Value;
                }
                map["Description"] = descriptionMap;
            }

            return map;
        }

        public override void PropFromArgMap(ArgMap map)
        {
            this.CurrentValue= map.GetBool("CurrentValue");
            if (map.ContainsKey("Description"))
            {
                ArgMap descriptionMap = (ArgMap)map["Description"];
                // The dictionary is created on demand and then merged into. Languages already
                // present but absent from the map keep their old text, while matching languages
                // are overwritten.
                if (this._eventDescription == null)
                {
                    this._eventDescription = new Dictionary<enumLanguages, string>();
                }
                foreach (string keyName in descriptionMap.Keys)
                {
                    this._eventDescription[keyName.ToEnumLanguages()] = (string)descriptionMap[keyName];
                }
            }
        }

        public override object Value
        {
            get
            {
                return this.CurrentValue;
            }
            set
            {
                // This is an unboxing cast: anything but a boxed bool, including null, throws.
                this.CurrentValue = (bool)value;
            }
        }
        public Dictionary<enumLanguages, string> Description
        {
            get
            {
                return _eventDescription;
            }
            set
            {
                _eventDescription = value;
            }
        }
        public double WaitTime
        {
            get
            {
                return _WaitTime;
            }
            set
            {
                _WaitTime = value;
            }
        }
    }
}
