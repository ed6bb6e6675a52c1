/*
 * Describes an automation property of the AppDatalog kind, configured as set-only, whose Value is
 * the app dataset name with path. ToArgMap extends the base map with the datalog path, the datalog
 * name, the dataset path and an optional per-language stop title. PropFromArgMap reads the same
 * keys back. The base factory calls it only after BaseFromArgMap has filled the shared fields.
 */
using System.Collections.Generic;
using System.Text;

using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.Automation
{
    public class AppDatalogBenchVueAutomationProperty : BenchVueAutomationProperty, IAppDatalogBenchVueAutomationProperty
    {
        private string _datalogPath;
        private string _datalogName;
        private string _appDatasetNameWithPath;
        private Dictionary<enumLanguages, string> _defaultDataloggingStopTitle;

        public string DatalogPath
        {
            get { return _datalogPath; }
            set { _datalogPath = value; }
        }

        public string DatalogName
        {
            get { return _datalogName; }
            set { _datalogName = value; }
        }

        public string AppDatasetNameWithPath
        {
            get { return _appDatasetNameWithPath; }
            set { _appDatasetNameWithPath = value; }
        }
        public Dictionary<enumLanguages, string> DefaultDataloggingStopTitle
        {
            get { return _defaultDataloggingStopTitle; }
            set { _defaultDataloggingStopTitle = value; }
        }

        public AppDatalogBenchVueAutomationProperty()
        {
            SupportsSweep = SupportsGet = false;
            SupportsSet = true;

            // Set is the only enabled operation, so the default view points at it.
            DefaultView = BenchVueAutomationPropertyOperations.Set;
            this.PropertyType = BenchVueAutomationPropertyTypes.AppDatalog;
        }

        public override ArgMap ToArgMap()
        {
            ArgMap map = base.ToArgMap();

            map["DatalogPath"] = this.DatalogPath;
            map["DatalogName"] = this.DatalogName;
            map["AppDatasetNameWithPath"] = this.AppDatasetNameWithPath;
            // A null or empty dictionary writes no key at all, and PropFromArgMap then leaves the
            // current stop title untouched. Languages are keyed by culture name and converted back
            // with ToEnumLanguages on read.
            if ((this.DefaultDataloggingStopTitle != null) && (this.DefaultDataloggingStopTitle.Count > 0))
            {
                ArgMap defaultTitleMap = new ArgMap();
                foreach (KeyValuePair<enumLanguages, string> kvp in this.DefaultDataloggingStopTitle)
                {
                    defaultTitleMap[kvp.Key.ToCultureName()] = kvp.Value;
                }
                map["DefaultDataloggingStopTitle"] = defaultTitleMap;
            }

            return map;
        }
        public override void PropFromArgMap(ArgMap map)
        {
            // Missing keys fall back to empty strings rather than null.
            this.DatalogPath = map.GetString("DatalogPath", "");
            this.DatalogName = map.GetString("DatalogName", "");
            this.AppDatasetNameWithPath = map.GetString("AppDatasetNameWithPath", "");
            // When present, the stop titles replace the whole dictionary instead of merging into
            // it.
            if (map.ContainsKey("DefaultDataloggingStopTitle"))
            {
                Dictionary<enumLanguages, string> titleDictionary = new Dictionary<enumLanguages, string>();
                ArgMap defaultTitleMap = (ArgMap)map["DefaultDataloggingStopTitle"];
                foreach (string keyName in defaultTitleMap.Keys)
                {
                    titleDictionary[keyName.ToEnumLanguages()] = (string)defaultTitleMap[keyName];
                }
                this.DefaultDataloggingStopTitle = titleDictionary;
            }
        }

        /// <summary>
        /// Value is an alias for AppDatasetNameWithPath; the setter casts, so a non-string value
        /// throws InvalidCastException.
        /// </summary>
        public override object Value
        {
            get
            {
                return this._appDatasetNameWithPath;
            }
            set
            {
                _appDatasetNameWithPath = (string)value;
            }
        }
    }
}
