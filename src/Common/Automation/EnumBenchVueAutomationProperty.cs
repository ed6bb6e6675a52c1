/*
 * Models an enumerated automation property as an integer selection plus per-language tables
 * mapping each index to a display description. CurrentValueDesc translates between the index and
 * the description in the current thread language. When that language has no table, it uses English
 * instead, and Value exposes that description. ToArgMap flattens the tables into nested ArgMaps
 * with string keys, and PropFromArgMap rebuilds them, turning the keys back into languages and
 * integer indexes. The property is read-only toward automation: the constructor enables get and
 * disables set and sweep.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;

namespace Keysight.BenchVue.Common.Automation
{
    public class EnumBenchVueAutomationProperty : BenchVueAutomationProperty, IEnumBenchVueAutomationProperty
    {

        private int _currentValue;
        public int CurrentValue
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;
            }
        }

        private Dictionary<enumLanguages, Dictionary<int, string>> _enumDescriptions;
        public Dictionary<enumLanguages, Dictionary<int, string>> enumDescriptions
        {
            get { return _enumDescriptions; }
            set
            {
                _enumDescriptions = value;
            }
        }

        public Dictionary<int, string> IndexToValue
        {
            get
            {
                // When the current thread language has no table, this returns a new empty
                // dictionary and does not fall back to English as CurrentValueDesc does. A found
                // table is the stored instance, so edits to it change this property.
                Dictionary<int, string> idxToValue = new Dictionary<int, string>();
                enumLanguages currentLanguage = StringProvider.GetCurrentThreadLanguage();
                if (enumDescriptions.ContainsKey(currentLanguage))
                {
                    idxToValue = enumDescriptions[currentLanguage];
                }
                return idxToValue;
            }
        }

        public string CurrentValueDesc
        {
            get
            {
                // This text is returned when there are no tables, when neither the current
                // language nor English has one, or when the chosen table lacks CurrentValue. A
                // table for the current language blocks the English lookup. Example: {0: Off, 1:
                // On} with CurrentValue 1 gives On, and with 5 gives Not Specified.
                string desc = "Not Specified";
                enumLanguages currentLanguage = StringProvider.GetCurrentThreadLanguage();
                if (enumDescriptions != null)
                {
                    if (enumDescriptions.ContainsKey(currentLanguage))
                    {
                        Dictionary<int, string> idxToValue = enumDescriptions[currentLanguage];
                        if (idxToValue.ContainsKey(CurrentValue))
                        {
                            desc = idxToValue[CurrentValue];
                        }
                    }
                    else if (enumDescriptions.ContainsKey(enumLanguages.eEnglish))
                    {
                        Dictionary<int, string> idxToValue = enumDescriptions[enumLanguages.eEnglish];
                        if (idxToValue.ContainsKey(CurrentValue))
                        {
                            desc = idxToValue[CurrentValue];
                        }

                    }
                }
                return desc;
            }
            set
            {
                //Set to an invalid index since the search is now done on description
                CurrentValue = -1;
                enumLanguages currentLanguage = StringProvider.GetCurrentThreadLanguage();
                if (enumDescriptions != null)
                {
                    if (enumDescriptions.ContainsKey(currentLanguage))
                    {
                        Dictionary<int, string> idxToValue = enumDescriptions[currentLanguage];
                        foreach (int key in idxToValue.Keys)
                        {
                            // The first case-insensitive match in key order wins, so setting on
                            // against {0: Off, 1: On} makes CurrentValue 1. Text that matches
                            // nothing leaves CurrentValue at -1.
                            if (string.Compare(idxToValue[key], value, ignoreCase: true) == 0)
                            {
                                CurrentValue = key;
                                return;
                            }
                        }
                    }
                    else if (enumDescriptions.ContainsKey(enumLanguages.eEnglish))
                    {
                        Dictionary<int, string> idxToValue = enumDescriptions[enumLanguages.eEnglish];
                        foreach (int key in idxToValue.Keys)
                        {
                            if (string.Compare(idxToValue[key], value, ignoreCase: true) == 0)
                            {
                                CurrentValue = key;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Constructs the property with defalut values of getters and setters.
        /// </summary>
        public EnumBenchVueAutomationProperty()
        {
            this.PropertyType = BenchVueAutomationPropertyTypes.Enum;
            this.SupportsGet = true;
            this.SupportsSweep = this.SupportsSet = false;
            // An empty table keeps IndexToValue and ToArgMap working before any descriptions are
            // added, since both read the tables without a null check.
            this.enumDescriptions = new Dictionary<enumLanguages, Dictionary<int, string>>();
        }
        /// <summary>
        /// Reading Value yields the localized description, not the index, and assignments through
        /// Value are ignored.
        /// </summary>
        public override object Value { get => this.CurrentValueDesc; set { } }
        public override ArgMap ToArgMap()
        {
            var map = base.ToArgMap();
            map["CurrentValue"] = this.CurrentValue;

            ArgMap enumDescriptionsArgMap = new ArgMap();
            foreach (enumLanguages key in this._enumDescriptions.Keys)
            {
                Dictionary <int, string> oneLanguage = this._enumDescriptions[key];
                ArgMap oneLanguageArgMap = new ArgMap();
                foreach (int index in oneLanguage.Keys)
                {
                    // Index and language keys are written as decimal strings, the language by its
                    // underlying integer, so index 1 with description On is written as "1": On.
                    oneLanguageArgMap[index.ToString()] = oneLanguage[index];
                }
                enumDescriptionsArgMap[((int)key).ToString()] = oneLanguageArgMap;
            }
            map["enumDescriptions"] = enumDescriptionsArgMap;

            return map;
        }

        public override void PropFromArgMap(ArgMap map)
        {
            this.CurrentValue = map.GetInt("CurrentValue");
            // Previous tables are discarded, so languages absent from map are dropped rather than
            // merged.
            this.enumDescriptions = new Dictionary<enumLanguages, Dictionary<int, string>>();
            ArgMap enumDescriptionsArgMap = (ArgMap)map.GetArgMap("enumDescriptions");
            foreach (object keyFromArgMap in enumDescriptionsArgMap.Keys)
            {
                // The ArgMap has converted C# enumLanguages to int or string. In this case, convert it back it to enumLanguages.
                enumLanguages key;
                try
                {
                    // A numeric key is cast to the language. A non-numeric key makes
                    // Convert.ToInt32 throw FormatException and is then parsed as an enum name; if
                    // that parse also fails, key becomes the enum's default value.
                    key = (enumLanguages)Convert.ToInt32((string)keyFromArgMap);
                }
                catch
                {
                    enumLanguages keys;
                    Enum.TryParse<enumLanguages>((string)keyFromArgMap, out keys);
                    key = keys;
                }

                var oneLanguageArgMap = (ArgMap)enumDescriptionsArgMap[(string)keyFromArgMap];
                var oneLanguage = new Dictionary<int, string>();
                foreach (object indexFromArgMap  in oneLanguageArgMap.Keys)
                {
                    // Index keys must be numeric strings, since this conversion sits outside any
                    // try block. When two keys resolve to the same language, the later table
                    // replaces the earlier one.
                    int index = Convert.ToInt32((string)indexFromArgMap);
                    string description = (string)oneLanguageArgMap[(string)indexFromArgMap];
                    oneLanguage[index] = description;
                }
                this.enumDescriptions[key] = oneLanguage;
            }
        }
    }
}
