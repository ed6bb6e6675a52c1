/*
 * Represents a Boolean automation property: a current value plus, for each language, display
 * titles for the true and false states. TrueMask and FalseMask read the title for the current
 * thread language, falling back first to English and then to an empty string. Their internal
 * setters write under that same language and raise a change notification. ToArgMap writes the
 * value and both title dictionaries keyed by culture name, and PropFromArgMap rebuilds them by
 * replacing the dictionaries wholesale. Value boxes and unboxes CurrentValue for generic callers.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.CommunicationsFabric.Protocol;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// BoolBenchVueAutomationProperty
    /// </summary>
    public class BoolBenchVueAutomationProperty : BenchVueAutomationProperty, IBoolBenchVueAutomationProperty
    {
        #region Fields
        private bool _currentValue;
        /// <summary>
        /// The constructor creates both title dictionaries empty; the mask getters, setters and
        /// ToArgMap index or enumerate them, so they are expected to stay non-null.
        /// </summary>
        private Dictionary<enumLanguages, string> _trueMaskTitles;
        private Dictionary<enumLanguages, string> _falseMaskTitles;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// BoolBenchVueAutomationProperty
        /// </summary>
        public BoolBenchVueAutomationProperty()
            : base()
        {
            SupportsSweep = false;
            TrueMaskTitles = new Dictionary<enumLanguages, string>();
            FalseMaskTitles = new Dictionary<enumLanguages, string>();
            this.PropertyType = BenchVueAutomationPropertyTypes.Bool;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// The current value of the bool.
        /// </summary>
        public bool CurrentValue
        {
            get { return _currentValue; }

            set { _currentValue = value; }
        }

        /// <summary>
        /// Mask Title for FalseMask in current UILanguage
        /// </summary>
        public string FalseMask
        {
            get
            {
                string result = "";

                enumLanguages currentLanguage = StringProvider.GetCurrentThreadLanguage();
                // Lookup order is current thread language, then English, then an empty string. For
                // example, with a title only in English and a different thread language, the
                // English title is returned.
                if (FalseMaskTitles.ContainsKey(currentLanguage))
                {
                    // When the application ID contains "pathwave" in any letter case, the stored
                    // title is turned into bytes with the system default encoding and those bytes
                    // are decoded as UTF-8; the English fallback branch is not re-encoded this
                    // way.
                    if (BenchApplication.ApplicationID.ToLower().Contains("pathwave"))
                    {
                        var bytes = System.Text.Encoding.Default.GetBytes(FalseMaskTitles[currentLanguage]);
                        result = System.Text.Encoding.UTF8.GetString(bytes);
                    }
                    else
                    {
                        result = FalseMaskTitles[currentLanguage];
                    }
                    
                }
                else if (FalseMaskTitles.ContainsKey(enumLanguages.eEnglish))
                {
                    result = FalseMaskTitles[enumLanguages.eEnglish];
                }
                return result;
            }

            internal set
            {
                enumLanguages currentLanguage = StringProvider.GetCurrentThreadLanguage();
                // Writes under the current thread language only, adding or overwriting that one
                // entry and leaving other languages as they are.
                FalseMaskTitles[currentLanguage] = value;
                // Only FalseMask is reported as changed; assigning FalseMaskTitles directly raises
                // no notification.
                this.RaiseChanged<string>(() => this.FalseMask);
            }
        }

        /// <summary>
        /// Mask Title for TrueMask in current UILanguage
        /// </summary>
        public string TrueMask
        {
            get
            {
                string result = "";

                enumLanguages currentLanguage = StringProvider.GetCurrentThreadLanguage();
                // Same lookup order and same "pathwave" re-encoding as FalseMask.
                if (TrueMaskTitles.ContainsKey(currentLanguage))
                {
                    if (BenchApplication.ApplicationID.ToLower().Contains("pathwave"))
                    {
                        var bytes = System.Text.Encoding.Default.GetBytes(TrueMaskTitles[currentLanguage]);
                        result = System.Text.Encoding.UTF8.GetString(bytes);
                    }
                    else
                    {
                        result = TrueMaskTitles[currentLanguage];
                    }
                }
                else if (TrueMaskTitles.ContainsKey(enumLanguages.eEnglish))
                {
                    result = TrueMaskTitles[enumLanguages.eEnglish];
                }
                return result;
            }

            internal set
            {
                enumLanguages currentLanguage = StringProvider.GetCurrentThreadLanguage();
                TrueMaskTitles[currentLanguage] = value;
                this.RaiseChanged<string>(() => this.TrueMask);
            }
        }

        /// <summary>
        /// Dictionary with true mask titles
        /// </summary>
        public Dictionary<enumLanguages, string> TrueMaskTitles
        {
            get { return _trueMaskTitles; }
            set { _trueMaskTitles = value; }
        }

        /// <summary>
        /// Dictionary with false mask titles
        /// </summary>
        public Dictionary<enumLanguages, string> FalseMaskTitles
        {
            get { return _falseMaskTitles; }
            set { _falseMaskTitles = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// ToArgMap
        /// </summary>
        /// <returns></returns>
        public override Keysight.CommunicationsFabric.Protocol.ArgMap ToArgMap()
        {
            ArgMap argmap = base.ToArgMap();

            // CurrentValue is always written, and PropFromArgMap reads it back with GetBool.
            argmap["CurrentValue"] = this.CurrentValue;

            ArgMap trueMap = new ArgMap();
            foreach (KeyValuePair<enumLanguages, string> item in TrueMaskTitles)
            {
                // Language keys are written as culture names via ToCultureName, and both mask maps
                // are written even when empty.
                trueMap[item.Key.ToCultureName()] = item.Value;
            }
            argmap["TrueMask"] = trueMap;

            ArgMap falseMap = new ArgMap();
            foreach (KeyValuePair<enumLanguages, string> item in FalseMaskTitles)
            {
                falseMap[item.Key.ToCultureName()] = item.Value;
            }
            argmap["FalseMask"] = falseMap;

            return argmap;
        }

        /// <summary>
        ///  Builds the present argmap from an input ArgMap
        /// </summary>
        /// <param name="map">source argmap</param>
        public override void PropFromArgMap(ArgMap map)
        {
            // Expects CurrentValue, TrueMask and FalseMask entries; the mask entries are cast
            // straight to ArgMap with no presence check.
            CurrentValue = map.GetBool("CurrentValue");

            // Each mask gets a fresh dictionary that replaces the old one, so languages absent
            // from the map are dropped, not kept.
            Dictionary<enumLanguages, string> maskTitles = new Dictionary<enumLanguages, string>();
            ArgMap contentMap = (ArgMap)map["TrueMask"];
            foreach (string key in contentMap.Keys)
            {
                // ToEnumLanguages reverses the ToCultureName conversion used by ToArgMap.
                maskTitles[key.ToEnumLanguages()] = (string)contentMap[key];
            }
            this.TrueMaskTitles = maskTitles;

            maskTitles = new Dictionary<enumLanguages, string>();
            contentMap = (ArgMap)map["FalseMask"];
            foreach (string key in contentMap.Keys)
            {
                maskTitles[key.ToEnumLanguages()] = (string)contentMap[key];
            }
            this.FalseMaskTitles = maskTitles;
        }

        public override object Value
        {
            get
            {
                return this.CurrentValue;
            }
            set
            {
                // Unboxing requires a boxed bool: null throws NullReferenceException and any other
                // type throws InvalidCastException.
                this.CurrentValue = (bool)value;
            }
        }
        #endregion Methods
    }
}
