using System;
using System.Linq; // Needed for LINQ
using System.Collections.Generic;

using csmatio.io;
using csmatio.types;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Items are keyed by bundle key. The data item sits under _dataKeyString, other items under
    /// their BundleKey, and custom metadata under its name with the argmap prefix removed.
    /// </summary>
    [Serializable()]
    public class BVDataBundle : Dictionary<string, BVBundleItem>
    {
        /// <summary>
        /// GetData looks up this key, so a data item rebuilt by GetFromArgMap is only found if its
        /// BundleKey equals this string.
        /// </summary>
        internal const string _dataKeyString = "BVBundleData";
        internal const string _accuracyKeyString = "BVBundleAccuracy";
        internal const string _unitsKeyString = "BVBundleUnits";
        internal const string _timestampKeyString = "BVBundleTimestamp";
        internal const string _timestampAccuracyKeyString = "BVBundleTimestampAccuracy";
        internal const string _metadataKeyString = "BVBundleMetadata";
        internal const string _channelIDKeyString = "BVChannelIDMetaData";

        #region Serialization
        /// <summary>
        /// Needed so the Dictionary base can be deserialized.
        /// </summary>
        protected BVDataBundle(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion

        #region Construction
        /// <summary>
        /// Builds the type table once. Any exception here makes BVDataBundle unusable through
        /// TypeInitializationException.
        /// </summary>
        static BVDataBundle()
        {
            _BundleTypeList = GetBundleItemTypeList();
        }

        public BVDataBundle()
        {
        }

        /// <summary>
        /// This is a shallow copy, so both bundles share the same items. DisposeContents on one
        /// disposes the other's items.
        /// </summary>
        public BVDataBundle(BVDataBundle other)
            : base(other)
        {
        }

        /// <summary>
        /// Null values are skipped, and the bundle is empty afterwards.
        /// </summary>
        public void DisposeContents()
        {
            foreach (KeyValuePair<string, BVBundleItem> kvp in this)
            {
                if (kvp.Value != null)
                {
                    kvp.Value.Dispose();
                }
            }
            this.Clear();
        }
        #endregion

        #region Type-specialized Add methods

        // This method is templated to allow this Add to only be used with BVBundleItem types.  
        //  This allows for the next two adds to be disambiguated between function overloads.
        private void Add<T> (T item, string key) where T: BVBundleItem
        {
            // Reports a duplicate as DataManagerException rather than the dictionary's
            // ArgumentException.
            if (this.ContainsKey(key))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_FAILURE, "Tried to add " + typeof(T).ToString() + " to a bundle that already contains an item of the same type.");
            }
            base.Add(key, item);
        }

        private void Add<T> (T item) where T : BVBundleItem
        {
            string key = item.BundleKey;
            Add<T>(item, key);
        }

        /// <summary>
        /// Add an item to the bundle. The bundle must not already contain an item of the same type.
        /// </summary>
        public void Add(BVBundleItem item)
        {
            // A duplicate key throws ArgumentException from the dictionary. A null item throws on
            // reading BundleKey.
            string key = item.BundleKey;
            base.Add(key, item);
        }

        // This overload permits calling Add with BVDataItem and no longer needing a disambiguating type parameter.  
        public void Add(BVDataItem item)
        {
            // The data item is always stored under _dataKeyString, whatever its own BundleKey.
            this.Add<BVDataItem>(item, _dataKeyString);
        }
        #endregion

        public bool containsData
        {
            get
            {
                return this.ContainsKey(_dataKeyString);
            }
        }

        // Gets the sum of NumElements over all items in the bundle.  
        //  This allows BVDataBundle to be used as if it were a BVDataItem.
        public long GetTotalElements()
        {
            // Every value must be non-null, unlike DisposeContents, which tolerates nulls.
            long retValue = 0;

            foreach (KeyValuePair<string, BVBundleItem> kvp in this)
            {
                retValue += kvp.Value.NumElements;
            }

            return retValue;
        }

        #region Getters
        public List<string> GetKeys()
        {
            Dictionary<string, BVBundleItem>.KeyCollection allKeys = this.Keys;
            // The list is a copy, so later changes to the bundle do not affect it.
            List<string> retArray = new List<string>(allKeys.Count);

            // Copy the the key strings over into new array.
            foreach (string thisItem in allKeys)
            {
                retArray.Add(thisItem);
            }

            return retArray;
        }

        /// <summary>
        /// Amortized search for specified item derived from BVBundleItem. 
        /// This will return the first item it finds of the specified type.
        /// </summary>
        /// <param name="key">Use the console to determine what the key value is for a
        /// a particular metadata you wish to fetch</param>
        /// <returns>BVBundleItem. May be null if it doesn't find the item with the specified key.</returns>
        public BVBundleItem GetValue(string key)
        {
            // The exact key is tried first, then each custom metadata prefix plus key in list
            // order, and the first hit wins. A null key is swallowed by the catch. The prefix pass
            // then looks up each bare prefix, since concatenating null yields the prefix alone.
            BVBundleItem retVal = null;

            try
            {
                this.TryGetValue(key, out retVal);
            }
            catch
            {
            }

            if (retVal == null) // Try the metadata types
            {
                foreach (Metadata.CustomMetadataTypesAndKeys t in Metadata.CustomMetadataTypesAndKeysList)
                {
                    try
                    {
                        this.TryGetValue(t.ArgMapKey + key, out retVal);
                    }
                    catch
                    {
                    }
                    if (retVal != null) break;

                }
            }

            return retVal;
        }

        /// <summary>
        /// Amortized search for specified item derived from BVBundleItem. 
        /// This will return the first item it finds of the specified type.
        /// </summary>
        /// <typeparam name="T">Must be a type derived from BVBundleItem</typeparam>
        /// <returns>BVBundleItem of type T. May be null if it doesn't find the item with the specified key.</returns>
        private T Get<T>(string key) where T : BVBundleItem
        {
            // A missing key gives null. An item of another type fails the cast and also gives
            // null.
            try
            {
                BVBundleItem temp;
                this.TryGetValue(key, out temp);
                return (T)temp;
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Amortized search for Metadatum item of the specified key.
        /// This will return the first item it finds, no magick here.
        /// </summary>
        /// <typeparam name="T">Must be a type derived from Metadatum</typeparam>
        /// <returns>BVBundleItem of type T. May be null if it doesn't find the item with the specified key.</returns>
        public T Get<T>() where T : Metadata
        {
            // If T carries no KeysAttribute, the key is null, TryGetValue throws, and Get returns
            // null.
            string key = BVBundleItem.BundleKeyForClass(typeof(T));
            return this.Get<T>(key);
        }

        public bool ContainsMetadata<T>() where T : Metadata
        {
            // Unlike Get, a null key here throws ArgumentNullException to the caller.
            string key = BVBundleItem.BundleKeyForClass(typeof(T));
            return this.ContainsKey(key);
        }

        /// <summary>
        /// Amortized search for data item. 
        /// This will return the first item it finds, no magick here.
        /// </summary>
        /// <returns>BVDataItem. This will be null if it doesn't find the item with the specified key.</returns>
        public BVDataItem GetData()
        {
            return Get<BVDataItem>(_dataKeyString);
        }

        #endregion

        /// <summary>
        /// Removing inside foreach invalidates the enumerator, so each pass removes one key and
        /// restarts. The loop ends on a pass that removes nothing, and the cost is quadratic in the
        /// count.
        /// </summary>
        internal void RemoveEverythingExcept(String bundlekey, String custom_key)
        {
            bool anyRemoved = false;
            do
            {
                anyRemoved = false;
                foreach (var i in this)
                {
                    if ((i.Key != bundlekey) && (i.Key != custom_key))
                    {
                        this.Remove(i.Key);
                        anyRemoved = true;
                        break;
                    }
                }
            } while (anyRemoved);
        }

        // Metadata
        #region Construction

        /// <summary>
        /// Creates a dictionary of viable types associated with their internal keys.
        /// </summary>
        /// <returns>Dictionary of viable types, key of which correspond to their associated Add name, Get <type> and serialized name.</returns>
        private static Dictionary<string, Type> GetBundleItemTypeList()
        {
            Dictionary<string, Type> retVal = new Dictionary<string, Type>();

            foreach (Type t in System.Reflection.Assembly.GetAssembly(typeof(BVBundleItem)).GetLoadableTypes())
            {
                // Custom metadata types are keyed by prefix in GetFromArgMap instead. Abstract
                // types and open generics cannot be instantiated.
                if ((!Metadata.IsCustomMetadataType(t)) && (!t.IsAbstract) && (!t.IsGenericTypeDefinition) && t.IsSubclassOf(typeof(BVBundleItem)))
                {
                    // A type with no KeysAttribute gives a null key and throws
                    // ArgumentNullException. Two types sharing an ArgMapKey throw
                    // ArgumentException. Either one fails the static constructor.
                    retVal.Add(BVBundleItem.ArgMapKeyForClass(t), t);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns null, not an empty bundle, when no key matched.
        /// </summary>
        internal static BVDataBundle GetFromArgMap(Keysight.CommunicationsFabric.Protocol.ArgMap p)
        {
            BVDataBundle retVal = new BVDataBundle();

            // Add the bundle items
            foreach (String k in p.Keys)
            {
                if (_BundleTypeList.ContainsKey(k))
                {
                    Type t;
                    _BundleTypeList.TryGetValue(k, out t);
                    // Each registered type needs a constructor, public or not, that takes the
                    // whole ArgMap.
                    BVBundleItem metadatum = (BVBundleItem)Activator.CreateInstance(t,
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { p }, null);
                    // metadatum is typed BVBundleItem, so this picks Add(BVBundleItem) and keys by
                    // BundleKey. A duplicate throws.
                    retVal.Add(metadatum);
                }
            }

            // Add the metadata types (Iterate through entire argmap and find keys that match metadata Prefixes)
            //  We iterate through the argmap, not the metadata types, because the metadata has to come out of the argmap (DLL) in any case.
            ICollection<string> Keys = p.Keys;
            // Keys and values are walked in step, so this relies on p.Keys and p.Values
            // enumerating in matching order.
            ICollection<object> Values = p.Values;
            var KeyEnumerator = Keys.GetEnumerator();
            var ValueEnumerator = Values.GetEnumerator();

            while (KeyEnumerator.MoveNext())
            {
                ValueEnumerator.MoveNext();

                String key = KeyEnumerator.Current;
                foreach (Metadata.CustomMetadataTypesAndKeys t in Metadata.CustomMetadataTypesAndKeysList)
                {
                    // StartsWith without a comparison type is culture-sensitive. key is reassigned
                    // on a match, so later prefixes are tested against the stripped remainder. The
                    // type needs a constructor taking exactly (string, runtime type of the value).
                    // If none exists, or the value is null, this throws NullReferenceException. A
                    // stripped name already in the bundle throws ArgumentException.
                    if (key.StartsWith(t.ArgMapKey))
                    {
                        // This key matches a super metadata type.  A match will be counter-indicated by something when
                        //  the Metadata dll is deserialized into a BVDataBundle.  The check for "is the bundle count
                        //  of metadata == 1", during deserialization, will not happen because it would be rare for two 
                        //  metadata types to have the same ArgMapKey and the same type for the metadatum -- and they wont get
                        //  put in the dictionary again anyway.
                        key = key.Substring(t.ArgMapKey.Length);

                        // Better find a constructor with (string, *).
                        Metadata m = (Metadata)t.type.GetConstructor(
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                            new Type[] { typeof(System.String), ValueEnumerator.Current.GetType() }, null).Invoke(
                            new object[] { key, ValueEnumerator.Current });

                        // We dont use Add because we cant disambiguate it against adding a BVBundleItem.  that is because
                        //  the item has generic type metadata, and cant be enforced to be type metadata when using the Add method.
                        retVal.Add(key, m);
                    }
                }
            }

            if (retVal.Count == 0) return null;
            return retVal;
        }
        #endregion

        #region Serialization 

        /// <summary>
        /// Temporary internal items are left out, and every value must be non-null.
        /// </summary>
        public void AddToArgMap(Keysight.CommunicationsFabric.Protocol.ArgMap p)
        {
            foreach (KeyValuePair<string, BVBundleItem> kvp in this)
            {
                if (!kvp.Value.IsInternalTemporaryObject)
                {
                    kvp.Value.AddToArgMap(p);
                }
            }
        }

        #endregion
        #region Data members

        // Key for this is string, since each entry will be dependent upon it's label with the type (ArgmapKey)
        private static Dictionary<string, Type> _BundleTypeList;
        #endregion
    }
}
