/*
 * Holds automation properties in a tree: each group has its own properties and nested subgroups,
 * plus a title resolved per language the same way as the property title. Callers build the tree
 * with AddProperty and AddGroup. RemovePropertyRecursive removes a property from every level, and
 * GetFlatList flattens the tree. ToArgMap and the static FromArgMap serialize the whole tree
 * recursively, delegating each property to BenchVueAutomationProperty's own map conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.Automation
{
    public class BenchVueAutomationPropertyGroup : ViewModelBase
    {
        private string _Title;
        private List<BenchVueAutomationProperty> _Properties;
        private List<BenchVueAutomationPropertyGroup> _Groups;

        private Dictionary<enumLanguages, string> _defaultTitleDictionary = new Dictionary<enumLanguages, string>(); 

        public string Title
        {
            get
            {
                // Same fallback as the property title: the explicit title, then the current thread
                // language, then English.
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
            // Private, so only FromArgMap sets an explicit title.
            private set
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
        public List<BenchVueAutomationProperty> Properties
        {
            get { return _Properties; }
            set
            {
                _Properties = value;
                this.RaiseChanged(() => this.Properties);
            }
        }
        public List<BenchVueAutomationPropertyGroup> Groups
        {
            get { return _Groups; }
            set
            {
                _Groups = value;
                this.RaiseChanged(() => this.Groups);
            }
        }

        #region Public Methods
        /// <summary>
        /// Both lists start empty, so the add, remove, flatten and serialize methods can iterate
        /// without null checks.
        /// </summary>
        public BenchVueAutomationPropertyGroup()
            : base()
        {
            this.Properties = new List<BenchVueAutomationProperty>();
            Groups = new List<BenchVueAutomationPropertyGroup>();
        }

        public void AddProperty(BenchVueAutomationProperty property)
        {
            this.Properties.Add(property);
        }
        public void AddGroup(BenchVueAutomationPropertyGroup group)
        {
            this.Groups.Add(group);
        }

        /// <summary>
        /// Membership goes through BenchVueAutomationProperty.Equals, so a different instance with
        /// the same UniqueID is removed too. List.Remove drops only the first match in each group's
        /// list, and then every subgroup is searched.
        /// </summary>
        public void RemovePropertyRecursive(BenchVueAutomationProperty property)
        {
            if (this.Properties.Contains(property))
            {
                this.Properties.Remove(property);
            }

            foreach (BenchVueAutomationPropertyGroup group in this.Groups)
            {
                group.RemovePropertyRecursive(property);
            }
        }

        /// <summary>
        /// The walk is depth-first and pre-order: a group's own properties come before those of its
        /// subgroups. For example, root [A] with subgroups G1 [B] and G2 [C] yields A, B, C.
        /// </summary>
        public List<BenchVueAutomationProperty> GetFlatList()
        {
            List<BenchVueAutomationProperty> flatList = new List<BenchVueAutomationProperty>();
            flatList.AddRange(this.Properties);
            foreach (BenchVueAutomationPropertyGroup group in this.Groups)
            {
                flatList.AddRange(group.GetFlatList());
            }
            return flatList;
        }
        #endregion

        #region Seralization
        public ArgMap ToArgMap()
        {
            ArgMap map = new ArgMap();

            ArgList propList = new ArgList();
            foreach (BenchVueAutomationProperty prop in this.Properties)
            {
                propList.Add(prop.ToArgMap());
            }

            ArgList groupList = new ArgList();
            foreach (BenchVueAutomationPropertyGroup group in this.Groups)
            {
                groupList.Add(group.ToArgMap());
            }

            // Writes the resolved Title, not the raw field. A title taken from DefaultTitle in the
            // current language therefore comes back from FromArgMap as an explicit title.
            map["Title"] = this.Title;
            map["Properties"] = propList;
            map["Groups"] = groupList;

            ArgMap defaultTitleMap = new ArgMap();

            foreach (KeyValuePair<enumLanguages, string> kvp in _defaultTitleDictionary)
            {
                defaultTitleMap[kvp.Key.ToCultureName()] = kvp.Value;
            }

            // Always written, even when empty, because FromArgMap casts this entry without
            // checking for it.
            map["DefaultTitles"] = defaultTitleMap;

            return map;
        }

        public static BenchVueAutomationPropertyGroup FromArgMap(ArgMap map)
        {
            BenchVueAutomationPropertyGroup obj = new BenchVueAutomationPropertyGroup();

            // Missing Properties or Groups lists are tolerated and leave the corresponding lists
            // empty.
            ArgList propList = map.GetArgList("Properties");
            if (propList != null)
            {
                foreach (ArgMap propMap in propList)
                {
                    // BenchVueAutomationProperty.FromArgMap returns null for a type it has no case
                    // for, and that null is added as is.
                    obj.Properties.Add(
                        BenchVueAutomationProperty.FromArgMap(propMap)
                        );
                }
            }

            ArgList groupList = map.GetArgList("Groups");
            if (groupList != null)
            {
                foreach (ArgMap groupMap in groupList)
                {
                    obj.Groups.Add(BenchVueAutomationPropertyGroup.FromArgMap(groupMap));
                }
            }

            obj.Title = map.GetString("Title");
            var _defaultTitleDictionary = new Dictionary<enumLanguages, string>();
            ArgMap defaultTitleMap = (ArgMap)map["DefaultTitles"];
            foreach (string keyName in defaultTitleMap.Keys)
            {
                _defaultTitleDictionary[keyName.ToEnumLanguages()] = (string)defaultTitleMap[keyName];
            }
            // The title dictionary is built separately and assigned whole.
            obj.DefaultTitle = _defaultTitleDictionary;


            return obj;
        }
        #endregion
    }
}
