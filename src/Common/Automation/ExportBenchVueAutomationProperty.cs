/*
 * Describes an export request for automation: a file name, flags that add the date, time or test
 * number to it, a target directory, the export target as an enumerated property, and a map of the
 * properties to export keyed by code name. Each setter stores its value and raises a change
 * notification through RaiseChanged. ToArgMap writes the settings and each listed property's own
 * ArgMap into one map. PropFromArgMap restores them but rebuilds only Double, Enum and String
 * properties. The constructor marks the property as settable but not readable or sweepable.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Text;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common;
using Keysight.BenchVue.DataManagerShared;
using System.IO;
using System.Net.Http.Headers;

namespace Keysight.BenchVue.Common.Automation
{
    public class ExportBenchVueAutomationProperty : BenchVueAutomationProperty, IExportBenchVueAutomationProperty
    {
        private Dictionary<string, IBenchVueAutomationProperty> _PropertiesList = null;
        private string _ExportFileName = null;
        private bool _IncludeDate = false;
        private bool _IncludeTime = false;
        /// <summary>
        /// The test number is included by default, while date and time stay off until set.
        /// </summary>
        private bool _IncludeTestNumber = true;
        private string _ExportDirectoryPath = null;
        private IEnumBenchVueAutomationProperty _ExportTargetType = null;

        //Properties that are to be exported. Key is the property code name, and value is the BenchVueAutomationProperty object that was passed in 
        public Dictionary<string, IBenchVueAutomationProperty> PropertiesList
        {
            get { return _PropertiesList; }
            set
            {
                _PropertiesList = value;
                RaiseChanged(() => PropertiesList);
            }
        }
        //File name to be used for file.
        public string ExportFileName
        {
            get { return _ExportFileName; }
            set
            {
                _ExportFileName = value;
                RaiseChanged(() => ExportFileName);
            }
        }

        //Flag to add Date to the file name
        public bool IncludeDate
        {
            get { return _IncludeDate; }
            set
            {
                _IncludeDate = value;
                RaiseChanged(() => IncludeDate);
            }
        }

        //Flag to add Time to the file name
        public bool IncludeTime
        {
            get { return _IncludeTime; }
            set
            {
                _IncludeTime = value;
                RaiseChanged(() => IncludeTime);
            }
        }

        //Flag to add Test Number in the file name
        public bool IncludeTestNumber
        {
            get { return _IncludeTestNumber; }
            set
            {
                _IncludeTestNumber = value;
                RaiseChanged(() => IncludeTestNumber);
            }
        }

        //File path where export file will be saved too.
        public string ExportDirectoryPath
        {
            get { return _ExportDirectoryPath; }
            set
            {
                _ExportDirectoryPath = value;
                RaiseChanged(() => ExportDirectoryPath);
            }
        }

        //Location to export too
        public IEnumBenchVueAutomationProperty ExportTargetType
        {
            get { return _ExportTargetType; }
            set
            {
                _ExportTargetType = value;
                RaiseChanged(() => ExportTargetType);
            }
        }

        /// <summary>
        /// Clamps a double to the range decimal can hold. For example, 1e30 exceeds
        /// decimal.MaxValue (about 7.9e28) and comes back as that maximum, while values inside the
        /// range pass through unchanged.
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
        public ExportBenchVueAutomationProperty()
        {
            this.PropertyType = BenchVueAutomationPropertyTypes.Export;
            this.SupportsSet = true;
            this.SupportsGet = this.SupportsSweep = false;
            // An empty map lets ToArgMap enumerate the list before any properties are added.
            this._PropertiesList = new Dictionary<string, IBenchVueAutomationProperty>();
        }

        public override object Value { get; set; }
        public override ArgMap ToArgMap()
        {
            var map = base.ToArgMap();

            map["ExportFileName"] = this._ExportFileName;
            map["IncludeDate"] = this._IncludeDate;
            map["IncludeTime"] = this._IncludeTime;
            map["IncludeTestNumber"] = this._IncludeTestNumber;
            map["ExportDirectoryPath"] = this._ExportDirectoryPath;
            // An export target not yet set is written as null, which PropFromArgMap reads back as null.
            map["ExportTargetType"] = this._ExportTargetType == null ? null : this._ExportTargetType.ToArgMap();

            ArgMap PropertiesList = new ArgMap();
            foreach (KeyValuePair<string, IBenchVueAutomationProperty> pair in this._PropertiesList)
            {
                // Each property serializes itself, so the nested map keeps its PropertyType for
                // PropFromArgMap to dispatch on.
                PropertiesList[pair.Key] = pair.Value.ToArgMap();
            }
            map["PropertiesList"] = PropertiesList;

            return map;
        }

        public override void PropFromArgMap(ArgMap map)
        {
            // Restoring through the public setters raises a change notification for each field,
            // whereas ToArgMap reads the backing fields.
            ExportFileName = map.GetString("ExportFileName");
            IncludeDate = map.GetBool("IncludeDate");
            IncludeTime = map.GetBool("IncludeTime");
            IncludeTestNumber = map.GetBool("IncludeTestNumber");
            ExportDirectoryPath = map.GetString("ExportDirectoryPath");
            // The result is cast to the concrete enum class, so any other property type stored
            // here throws InvalidCastException.
            ExportTargetType = (EnumBenchVueAutomationProperty)BenchVueAutomationProperty.FromArgMap(map.GetArgMap("ExportTargetType"));

            // A fresh map is assigned through the setter, which raises one notification. The
            // entries added below go in through the indexer and raise none.
            PropertiesList = new Dictionary<string, IBenchVueAutomationProperty>();
            ArgMap PropListArgMap = (ArgMap)map["PropertiesList"];
            foreach (string key in PropListArgMap.Keys)
            {
                ArgMap PropArgMap = (ArgMap)PropListArgMap[key];
                // Entries without a PropertyType key are skipped.
                if (PropArgMap.ContainsKey("PropertyType"))
                {
                    var type = (BenchVueAutomationPropertyTypes)PropArgMap.GetInt("PropertyType");
                    // All three handled types are rebuilt the same way through FromArgMap. Any
                    // other type falls through the switch and its entry is left out of the
                    // restored list, so an image property written by ToArgMap, for example, does
                    // not come back.
                    switch (type)
                    {
                        case BenchVueAutomationPropertyTypes.Double:
                            PropertiesList[key] = (IBenchVueAutomationProperty)BenchVueAutomationProperty.FromArgMap((ArgMap)PropListArgMap[key]);
                            break;
                        case BenchVueAutomationPropertyTypes.Enum:
                            PropertiesList[key] = (IBenchVueAutomationProperty)BenchVueAutomationProperty.FromArgMap((ArgMap)PropListArgMap[key]);
                            break;
                        case BenchVueAutomationPropertyTypes.String:
                            PropertiesList[key] = (IBenchVueAutomationProperty)BenchVueAutomationProperty.FromArgMap((ArgMap)PropListArgMap[key]);
                            break;
                    }
                }
            }
        }
    }
}
