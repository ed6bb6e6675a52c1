/*
 * Forms the abstract base for automation properties: identity, capability flags, units, display
 * options, a per-language default title and an optional owning application. Subclasses supply
 * Value and PropFromArgMap. ToArgMap writes the shared fields, and subclasses append their own.
 * The static FromArgMap picks a subclass from the PropertyType number, then calls BaseFromArgMap
 * for the shared fields and PropFromArgMap for the subclass fields, in that order. Equality and
 * hashing go by UniqueID, which combines the owning application's id with the property id.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;


using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Automation
{
    public abstract class BenchVueAutomationProperty : ModelBase, IBenchVueAutomationProperty
    {
        /// <summary>
        /// This is the owning application. Its UniqueId prefixes UniqueID, so changing it changes
        /// this property's identity and hash.
        /// </summary>
        private IBenchVueAutomationApplication _Application;

        private string _Title;
        private string _propertyId;
        private string _UserComment;

        private bool _SupportsGet;
        private bool _SupportsSet;
        private bool _SupportsSweep;

        private ArgMap _PropertyMetaData;

        private BenchVueAutomationPropertyTypes _PropertyType;
        private BenchVueAutomationPropertyOperations _DefaultView;

        private string _Units;
        private List<string> _SupportedUnits;

        private Dictionary<enumLanguages, string> _defaultTitleDictionary;

        private bool _ShowPrefix = true;
        private bool _ShowPopup = true;

        #region Caching and Design
        /// <summary>
        /// Round-tripped through the map under the key "Initialized".
        /// </summary>
        public bool DesignInitialized
        {
            get;
            set;
        }

        public string AddToSequenceHeaderString
        {
            get
            {
                // Resolved from the resources on each read.
                return Resources.Resources.CommonStrings.AutomationAddToSequence;
            }
        }

        public abstract object Value
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Starts with an empty title dictionary, an empty metadata map and an empty unit list, so
        /// ToArgMap can iterate them without null checks. No application is attached.
        /// </summary>
        public BenchVueAutomationProperty()
        {
            this.DesignInitialized = false;
            _Application = null;
            _defaultTitleDictionary = new Dictionary<enumLanguages, string>();
            this.PropertyMetaData = new ArgMap();
            _SupportedUnits = new List<string>();
        }


        #region Public Properties
        public string Title
        {
            get
            {
                // Resolution order: an explicit title wins; otherwise the entry for the current
                // thread language in DefaultTitle, then the English entry. With no explicit title
                // and no matching entry, the getter returns the stored null or empty value.
                string localTitle = _Title;
                if (string.IsNullOrEmpty(localTitle))
                {
                    var language = StringProvider.GetCurrentThreadLanguage();
                    if (DefaultTitle.ContainsKey(language))
                    {
                        localTitle = DefaultTitle[language];
                    }
                    else if (DefaultTitle.ContainsKey(enumLanguages.eEnglish))
                    {
                        localTitle = DefaultTitle[enumLanguages.eEnglish];
                    }
                }
                return localTitle;
            }
            set
            {
                _Title = value;
                this.RaiseChanged(() => this.Title);
            }
        }
        public Dictionary<enumLanguages, string> DefaultTitle
        {
            get
            {
                return _defaultTitleDictionary;
            }
            set
            {
                _defaultTitleDictionary = value;
            }
        }
        /// <summary>
        /// User comment is an ad-hoc user label.
        /// </summary>
        public string UserComment
        {
            get
            {
                return _UserComment;
            }
            set
            {
                _UserComment = value;
            }
        }

        public string UniqueID
        {
            // Prefixes the property id with the application's UniqueId when one is attached. For
            // example, application "App1//Plug2" and property "Volt" give "App1//Plug2//Volt".
            // Without an application, the id is the property id alone.
            get {
                // makes this property unique across instances.
                string id = "";
                if (this.BenchApplication != null)
                {
                    id = this.BenchApplication.UniqueId + "//";
                }
                id += _propertyId;
                return id;
            }
        }

        public IBenchVueAutomationApplication BenchApplication
        {
            get { return _Application; }
            set { _Application = value; this.RaiseChanged(() => this.BenchApplication); }
        }


        
        public bool SupportsGet
        {
            get { return _SupportsGet; }
            set { _SupportsGet = value; this.RaiseChanged(() => this.SupportsGet); }
        }
        public bool SupportsSet
        {
            get { return _SupportsSet; }
            set { _SupportsSet = value; this.RaiseChanged(() => this.SupportsSet); }
        }
        public bool SupportsSweep
        {
            get { return _SupportsSweep; }
            set { _SupportsSweep = value; this.RaiseChanged(() => this.SupportsSweep); }
        }
       
        public ArgMap PropertyMetaData
        {
            get { return _PropertyMetaData; }
            set { _PropertyMetaData = value; this.RaiseChanged(() => this.PropertyMetaData); }
        }

        public BenchVueAutomationPropertyTypes PropertyType
        {
            get { return _PropertyType; }
            set { _PropertyType = value; this.RaiseChanged(() => this.PropertyType); }
        }

        public BenchVueAutomationPropertyOperations DefaultView
        {
            get { return _DefaultView; }
            set { _DefaultView = value; this.RaiseChanged(() => this.DefaultView); }
        }

        /// <summary>
        /// The default unit. In conjunction with SupportedUnits.
        /// </summary>
        public string Units
        {
            get { return _Units; }
            set { _Units = value; this.RaiseChanged(() => this.Units); }
        }
        /// <summary>
        /// If this list is notnull, this is a list of units that the end user can specify in their sequence.
        /// </summary>
        public List<string> SupportedUnits
        {
            get { return _SupportedUnits; }
            set { _SupportedUnits = value; this.RaiseChanged(() => this.SupportedUnits); }
        }
        /// <summary>
        /// Show dynamic prefixes in the UI
        /// </summary>
        public bool ShowPrefix
        {
            get { return _ShowPrefix; }
            set { _ShowPrefix = value; this.RaiseChanged(() => this.ShowPrefix); }
        }

        /// <summary>
        /// Show item in the UI.
        /// </summary>
        public bool ShowPopup
        {
            get { return _ShowPopup; }
            set { _ShowPopup = value; this.RaiseChanged(() => this.ShowPopup); }
        }

        public string PropertyID
        {
            get { return _propertyId; }
            set { _propertyId = value; this.RaiseChanged(() => this.PropertyID); }
        }
       
        #endregion
        #region Equality Compare
        /// <summary>
        /// Equal when the other object is a BenchVueAutomationProperty with the same UniqueID,
        /// compared ordinally. An empty UniqueID falls back to base equality. List.Contains and
        /// List.Remove in the property group rely on this.
        /// </summary>
        public override bool Equals(object obj)
        {
            // prevent not-null empty
            if (string.IsNullOrEmpty(this.UniqueID))
            {
                return base.Equals(obj);
            }
            else
            {
                return (obj is BenchVueAutomationProperty) &&
                    this.UniqueID.Equals(((BenchVueAutomationProperty)obj).UniqueID);
            }
        }
        /// <summary>
        /// Kept in step with Equals: the same UniqueID gives the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // prevent not-null empty
            if (string.IsNullOrEmpty(this.UniqueID))
            {
                return base.GetHashCode();
            }
            return this.UniqueID.GetHashCode();
        }

        #endregion
        /// <summary>
        /// Raises a change notification with an empty property name instead of a single named one.
        /// </summary>
        public void ForceNotify()
        {
            OnPropertyChanged(string.Empty);
        }

        #region Serialization
        /// <summary>
        /// Only an explicit title is written. A title resolved from DefaultTitle is therefore not
        /// frozen into the map, and the language fallback still works after reading it back.
        /// </summary>
        public virtual ArgMap ToArgMap()
        {
            ArgMap map = new ArgMap();
            if (!string.IsNullOrEmpty(this._Title))
            {
                map["Title"] = this._Title;
            }
            map["PropertyID"] = this.PropertyID;

            map["SupportsGet"] = this.SupportsGet;
            map["SupportsSet"] = this.SupportsSet;
            map["SupportsSweep"] = this.SupportsSweep;

            // Enums are written as their int values and BaseFromArgMap casts them back, so the
            // numeric values of these enums must stay stable.
            map["PropertyType"] = (int)this.PropertyType;
            map["PropertyMetaData"] = this.PropertyMetaData;
            map["DefaultView"] = (int)this.DefaultView;
            map["Units"] = this.Units;
            // A null or empty unit list writes no key, and BaseFromArgMap then keeps the empty
            // list set by the constructor.
            if ((this.SupportedUnits != null) && (this.SupportedUnits.Count > 0))
            {
                map["SupportedUnits"] = this.SupportedUnits;
            }

            map["ShowPrefix"] = this.ShowPrefix;
            map["ShowPopup"] = this.ShowPopup;
            map["Initialized"] = this.DesignInitialized;

            // Languages are keyed by culture name and converted back with ToEnumLanguages on read.
            // The key is always written, even when empty, because BaseFromArgMap casts
            // map["DefaultTitles"] without checking for it.
            ArgMap defaultTitleMap = new ArgMap();
            foreach (KeyValuePair<enumLanguages, string> kvp in _defaultTitleDictionary)
            {
                defaultTitleMap[kvp.Key.ToCultureName()] = kvp.Value;
            }
            map["DefaultTitles"] = defaultTitleMap;

            // The owning application is nested as its own map. Without one, no key is written and
            // the property reads back with no application.
            if (this.BenchApplication != null)
            {
                map["BenchApplication"] = this.BenchApplication.ToArgMap();
            }
            return map;
        }

        /// <summary>
        /// Restores the shared fields. FromArgMap calls it before PropFromArgMap, and it is
        /// protected so that only the factory path and subclasses use it.
        /// </summary>
        protected void BaseFromArgMap(ArgMap map)
        {
            // Without a Title key, the explicit title stays unset and the getter falls back to
            // DefaultTitle.
            if (map.ContainsKey("Title"))
            {
                _Title = map.GetString("Title");
            }
            this.PropertyID = map.GetString("PropertyID");
            this.SupportsGet = map.GetBool("SupportsGet");
            this.SupportsSet = map.GetBool("SupportsSet");
            this.SupportsSweep = map.GetBool("SupportsSweep");
            this.PropertyType = (BenchVueAutomationPropertyTypes)map.GetInt("PropertyType");
            this.PropertyMetaData = map.GetArgMap("PropertyMetaData");
            this.DefaultView = (BenchVueAutomationPropertyOperations)map.GetInt("DefaultView");
            this.Units = map.GetString("Units");
            if (map.ContainsKey("SupportedUnits"))
            {
                // The "as" cast yields null when GetList returns something other than a
                // List<string>.
                this.SupportedUnits = map.GetList<string>("SupportedUnits") as List<string>;
            }
            this.ShowPrefix = map.GetBool("ShowPrefix");
            this.ShowPopup = map.GetBool("ShowPopup");
            this.DesignInitialized = map.GetBool("Initialized");

            // The dictionary is replaced rather than merged, so titles from before the call are
            // dropped.
            this._defaultTitleDictionary = new Dictionary<enumLanguages, string>();
            ArgMap defaultTitleMap = (ArgMap)map["DefaultTitles"];
            foreach (string keyName in defaultTitleMap.Keys)
            {
                this._defaultTitleDictionary[keyName.ToEnumLanguages()] = (string)defaultTitleMap[keyName];
            }

            if (map.ContainsKey("BenchApplication"))
            {
                ArgMap appMap = (ArgMap)map["BenchApplication"];
                // The application is always rebuilt as a concrete BenchVueAutomationApplication.
                this.BenchApplication = BenchVueAutomationApplication.FromArgMap(appMap);
            }
        }
        public abstract void PropFromArgMap(ArgMap map);
        /// <summary>
        /// A null map gives null. State and ByteArray both produce a
        /// BinaryBenchVueAutomationProperty. A type number with no case leaves obj null, and null
        /// is returned without reading anything else.
        /// </summary>
        public static BenchVueAutomationProperty FromArgMap(ArgMap map)
        {
            if (map == null)
            {
                return null;
            }

            BenchVueAutomationPropertyTypes propType = (BenchVueAutomationPropertyTypes)map.GetInt("PropertyType");
            BenchVueAutomationProperty obj = null;

            switch (propType)
            {
                case BenchVueAutomationPropertyTypes.String:
                    obj = new StringBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.Bool:
                    obj = new BoolBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.Command:
                    obj = new CommandBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.Double:
                    obj = new NumberBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.Enum:
                    obj = new EnumBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.Image:
                    obj = new ImageBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.State:
                case BenchVueAutomationPropertyTypes.ByteArray:
                    obj = new BinaryBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.AppDatalog:
                    obj = new AppDatalogBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.DataArray:
                    obj = new DataArrayBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.AppEvent:
                    obj = new AppEventBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.MultipleProperties:
                    obj = new MultipleBenchVueAutomationProperty();
                    break;

                case BenchVueAutomationPropertyTypes.Export:
                    obj = new ExportBenchVueAutomationProperty();
                    break;

            }

            if (obj != null)
            {
                // Base fields are read first, then the subclass's. Subclasses such as the datalog
                // property do not call BaseFromArgMap themselves, so this order is what fills
                // their shared fields.
                obj.BaseFromArgMap(map);
                obj.PropFromArgMap(map);
            }
            return obj;
        }

        #endregion
    }
}
