/*
 * Groups several named properties into one automation property, keeping per name a selected index,
 * a current value, per-language titles, and per-language tables mapping option indices to
 * description text. ToArgMap writes each of these four dictionaries as nested ArgMaps.
 * PropFromArgMap rebuilds all four from scratch, so a loaded map fully replaces earlier state.
 * Languages are written as the integer value of enumLanguages and option indices as decimal
 * strings, and both are parsed back with Convert.ToInt32, so the two methods must stay in step.
 * The public setters raise change notifications, but PropFromArgMap bypasses them for the list and
 * current values.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.CommunicationsFabric.Protocol;
using System.Collections.Generic;
using System.Linq;


namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// MultipleBenchVueAutomationProperty
    /// </summary>
    public class MultipleBenchVueAutomationProperty : BenchVueAutomationProperty, IMultipleBenchVueAutomationProperty
    {
        #region Fields
        /// <summary>
        /// Maps each property name to its selected index.
        /// </summary>
        private Dictionary<string, int> _PropertiesList;
        /// <summary>
        /// Nested as name, then language, then option index, then description text, mirroring the
        /// PropertiesDescriptions ArgMap written by ToArgMap.
        /// </summary>
        private Dictionary<string, Dictionary<enumLanguages, Dictionary<int, string>>> _PropertiesDescriptions;
        private Dictionary<string, Dictionary<enumLanguages, string>> _PropertiesTitleDictionary;
        /// <summary>
        /// Values are stored and serialized as plain objects, with no conversion in either
        /// direction.
        /// </summary>
        private Dictionary<string, object> _CurrentValues;

        #endregion Fields

        #region Constructor
        /// <summary>
        /// MultipleBenchVueAutomationProperty
        /// </summary>
        public MultipleBenchVueAutomationProperty()
            : base()
        {
            PropertyType = BenchVueAutomationPropertyTypes.MultipleProperties;
            SupportsGet = true;
            // The chained assignment turns off both Set and Sweep, leaving only Get.
            SupportsSet = SupportsSweep = false;
            // Starting every dictionary empty lets ToArgMap enumerate the list and current values,
            // which it does without null checks.
            _PropertiesList = new Dictionary<string, int>();
            _PropertiesTitleDictionary = new Dictionary<string, Dictionary<enumLanguages, string>>();
            _PropertiesDescriptions = new Dictionary<string, Dictionary<enumLanguages, Dictionary<int, string>>>();
            _CurrentValues = new Dictionary<string, object>();
        }
        #endregion Constructor


        #region Properties

        /// <summary>
        /// Return the Groups' list structured as dictGroups[GroupUniqueName] = index of selected group 
        /// </summary>
        public Dictionary<string, int> PropertiesList
        {
            get { return _PropertiesList; }
            // Each setter replaces the whole dictionary and raises a change notification; editing
            // the returned dictionary in place raises nothing.
            set
            {
                _PropertiesList = value;
                this.RaiseChanged(() => this.PropertiesList);
            }
        }

        /// <summary>
        /// Return the CurrentValues dictionary
        /// </summary>
        public Dictionary<string, object> CurrentValues
        {
            get { return _CurrentValues; }
            set
            {
                _CurrentValues = value;
                this.RaiseChanged(() => this.CurrentValues);
            }
        }

        /// <summary>
        /// Return the Properties' description structured as Loc structure
        /// </summary>
        public Dictionary<string, Dictionary<enumLanguages, Dictionary<int, string>>> PropertiesDescriptions
        {
            get { return _PropertiesDescriptions; }
            set
            {
                _PropertiesDescriptions = value;
                this.RaiseChanged(() => this.PropertiesDescriptions);
            }
        }

        /// <summary>
        /// Populate the Groups' dictionary as Dict[GroupUniqueName][EnumLanguageCurrentSelected]
        /// </summary>
        public Dictionary<string, Dictionary<enumLanguages, string>> PropertiesTitleDictionary
        {
            get { return _PropertiesTitleDictionary; }
            set
            {
                _PropertiesTitleDictionary = value;
                this.RaiseChanged(() => this.PropertiesTitleDictionary);
            }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Clamps a double into the range a decimal can hold. For example, 1e30 exceeds
        /// decimal.MaxValue (about 7.9e28) and comes back as that maximum; NaN fails both
        /// comparisons and is returned unchanged.
        /// </summary>
        protected double DecimalCoerce(double d)
        {
            if (d > System.Convert.ToDouble(decimal.MaxValue))
            {
                return System.Convert.ToDouble(decimal.MaxValue);
            }
            else if (d < System.Convert.ToDouble(decimal.MinValue))
            {
                return System.Convert.ToDouble(decimal.MinValue);
            }
            return d;
        }

        /// <summary>
        /// Value for the automation class.       
        /// </summary>
        public override object Value { get; set; }

        /// <summary>
        /// ToArgMap
        /// </summary>
        /// <returns></returns>
        public override Keysight.CommunicationsFabric.Protocol.ArgMap ToArgMap()
        {
            ArgMap argmap = base.ToArgMap();

            // Serialize the Group's list
            ArgMap prp = new ArgMap();
            foreach (KeyValuePair<string, int> pair in _PropertiesList)
            {
                // Selected indices are written as their int values.
                prp[pair.Key] = pair.Value;
            }
            argmap["PropertiesList"] = prp;

            //Serialize the current values for the properties
            ArgMap crtVals = new ArgMap();
            foreach (KeyValuePair<string, object> pair in _CurrentValues)
            {
                crtVals[pair.Key] = pair.Value;
            }
            argmap["CurrentValues"] = crtVals;

            // Serialize the dictionary <UniqueName, Dictionary<enumLanguages, Title>>
            if (PropertiesTitleDictionary != null)
            {

                // Titles are written only when the dictionary is non-null, which it may not be
                // after the public setter assigns null.
                ArgMap groupsArgMap = new ArgMap();

                foreach (KeyValuePair<string, Dictionary<enumLanguages, string>> pair in this.PropertiesTitleDictionary)
                {
                    var argmaptranslationdict = new ArgMap();
                    foreach (var propertyOptionTitle in pair.Value)
                    {
                        // The language key is the enum's integer value as a string, unlike the
                        // culture names used by the other property types; a language whose enum
                        // value is 2 is written under "2".
                        argmaptranslationdict[((int)propertyOptionTitle.Key).ToString()] = propertyOptionTitle.Value;
                    }
                    groupsArgMap[pair.Key] = argmaptranslationdict;
                }

                argmap["PropertiesTitles"] = groupsArgMap;
            }

            //Serialize the dictionary <UniqueName, Dictionary<enumLanguages, Dictionary<int, string> >>
            if (PropertiesDescriptions != null)
            {

                ArgMap propertiesArgMap = new ArgMap();

                foreach (var pair in this.PropertiesDescriptions.Keys)
                {
                    var dictPropertyDescription = PropertiesDescriptions[pair];
                    var argmaptranslationdict = new ArgMap();
                    foreach (var translation in dictPropertyDescription.Keys)
                    {
                        var dictValueTranslation = dictPropertyDescription[translation];
                        var argmapOptions = new ArgMap();

                        foreach (var valueTranslation in dictValueTranslation.Keys)
                        {
                            // Option indices become decimal strings, so option 3 is written under
                            // "3", and PropFromArgMap parses them back with Convert.ToInt32.
                            argmapOptions[valueTranslation.ToString()] = dictValueTranslation[valueTranslation];

                        }
                        // For each property the nesting is language key, then option index, then
                        // description text.
                        argmaptranslationdict[((int)translation).ToString()] = argmapOptions;

                    }
                    propertiesArgMap[pair] = argmaptranslationdict;
                }

                argmap["PropertiesDescriptions"] = propertiesArgMap;
            }

            return argmap;
        }

        /// <summary>
        ///  Builds the present argmap from an input ArgMap
        /// </summary>
        /// <param name="map">source argmap</param>
        public override void PropFromArgMap(ArgMap map)
        {

            // The list and current values are rebuilt by assigning the fields directly, so no
            // change notification is raised for them. Both entries are cast to ArgMap with no
            // presence check, so the map is expected to contain them.
            _PropertiesList = new Dictionary<string, int>();
            ArgMap prp = (ArgMap)map["PropertiesList"];
            foreach (string key in prp.Keys)
            {
                // Convert.ToInt32 turns the stored index back into an int whatever numeric type it
                // comes back as; a value outside the int range throws OverflowException.
                _PropertiesList[key] = System.Convert.ToInt32(prp[key]);
            }

            _CurrentValues = new Dictionary<string, object>();
            ArgMap crtVals = (ArgMap)map["CurrentValues"];
            foreach (string key in crtVals.Keys)
            {
                _CurrentValues[key] = crtVals[key];
            }


            // Titles and descriptions are reset through the notifying setters before filling, so
            // an absent section leaves them empty instead of null or stale. Entries are then added
            // to the new dictionary in place without further notifications.
            this.PropertiesTitleDictionary = new Dictionary<string, Dictionary<enumLanguages, string>>();

            // A null result from GetArgMap skips this section.
            var argmaptranslationdict = map.GetArgMap("PropertiesTitles");
            if (argmaptranslationdict != null)
            {
                foreach (string key in argmaptranslationdict.Keys)
                {
                    var keys = (ArgMap)argmaptranslationdict[key];
                    var dict = new Dictionary<enumLanguages, string>();
                    foreach (string k in keys.Keys)
                    {
                        // Parses the integer language key written by ToArgMap and casts it to
                        // enumLanguages; a non-numeric key throws FormatException.
                        var translatedKey = (enumLanguages)System.Convert.ToInt32(k);
                        var translatedValue = (string)keys[k];
                        dict[translatedKey] = translatedValue;
                    }
                    this.PropertiesTitleDictionary[key] = dict;
                }
            }

            this.PropertiesDescriptions = new Dictionary<string, Dictionary<enumLanguages, Dictionary<int, string>>>();

            var argmaptranslationdictProperties = map.GetArgMap("PropertiesDescriptions");
            if (argmaptranslationdictProperties != null)
            {
                foreach (string propnamekey in argmaptranslationdictProperties.Keys)
                {
                    var translationkeys = (ArgMap)argmaptranslationdictProperties[propnamekey];
                    Dictionary<enumLanguages, Dictionary<int, string>> dict1 = new Dictionary<enumLanguages, Dictionary<int, string>>();
                    foreach (string translation in translationkeys.Keys)
                    {
                        var translatedKey = (enumLanguages)System.Convert.ToInt32(translation);
                        var optionANDvalue = (ArgMap)translationkeys[translation];
                        Dictionary<int, string> dict2 = new Dictionary<int, string>();
                        foreach (string op in optionANDvalue.Keys)
                        {
                            // Option keys go back to ints, so "3" becomes 3.
                            var valX = System.Convert.ToInt32(op);
                            var val = (string)optionANDvalue[op];
                            dict2[valX] = val;
                        }

                        dict1[translatedKey] = dict2;
                    }

                    this.PropertiesDescriptions[propnamekey] = dict1;
                }
            }
        }

        #endregion Methods
    }
}
