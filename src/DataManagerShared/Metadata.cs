/*
 * Abstract base for bundle metadata items, with a reflective loader that rebuilds them from an
 * HDF5 group. Each subclass serializes itself under its class key and writes itself with
 * SaveToHDF5Group. A static constructor runs once before the type is first used and fills the
 * shared CustomMetadataTypesAndKeysList with custom types found by reflection; AddKeyToList lets
 * instances register more keys later. ReadAllMetadataItemsFromHDF5 walks the group's links,
 * matches each name to a subclass key or a registered custom prefix, and builds each item through
 * that subclass's HDF5 constructor.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVBundleMetadata")]
    public abstract class Metadata : BVBundleItem
    {
        /// <summary>
        /// Subclasses write their value into target; the shown subclasses pass append on to their
        /// attribute or dataset helpers.
        /// </summary>
        internal abstract void SaveToHDF5Group(H5GroupId target, bool append = false);

        #region Old C++ stuff that should not be here

        internal bool PropagateThroughExpressions
        {
            get
            { return _propagate_through_expressions; }
            set
            { _propagate_through_expressions = value; }
        }
        /// <summary>
        /// Starts true; the subclasses shown clear it after a complete write, so later saves can
        /// skip rewriting an existing dataset.
        /// </summary>
        protected bool _must_save_data_completely = true;
        private bool _propagate_through_expressions = true;

        #endregion

        #region Constructors

        /// <summary>
        /// First step of ArgMap deserialization: it only checks that the payload holds this class's
        /// key and throws DataManagerException otherwise; subclasses read the value themselves.
        /// </summary>
        protected Metadata(ArgMap p)
        {
            if (!p.Contains(ArgMapKey))
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.OBSOLETE_DATA_MODEL_METADATAITEM_DESERIALIZED_BAD,
                    "Tried to initialize a new " + this.GetType().ToString() + " from an ArgMap but there wasn't one there.");
        }

        /// <summary>
        /// Runs once before the type is first used, so the custom-type registry is filled before
        /// any HDF5 read consults it.
        /// </summary>
        static Metadata()
        {
            BuildCustomMetadataList();
        }

        protected Metadata() { }

        /// <summary>
        /// Stores the whole value under the class key; each subclass decides its shape through
        /// GetSerializableData.
        /// </summary>
        internal override void AddToArgMap(ArgMap p) { p.Add(ArgMapKey, GetSerializableData()); }

        /// <summary>
        /// Pairs a custom metadata key prefix with the type that handles it; the HDF5 reader
        /// matches link names against ArgMapKey by prefix.
        /// </summary>
        internal struct CustomMetadataTypesAndKeys
        {
            public string ArgMapKey;
            public Type type;
        }

        /// <summary>
        /// Does nothing; HDF5-backed subclasses read the dataset in their own constructors.
        /// </summary>
        internal Metadata(H5DataSetId target) { }

        #endregion

        #region AddToArgMap

        /// <summary>
        /// Ranged variant: serializes only elements in [start_index, stop_index) and stores them
        /// with Put rather than Add.
        /// </summary>
        internal override void AddToArgMap(ArgMap p, long start_index, long stop_index) { p.Put(ArgMapKey, GetSerializableData(start_index, stop_index)); }
        #endregion

        #region Custom Metadata Stuff
        /// <summary>
        /// Shared by all instances and filled both by the static constructor and by AddKeyToList;
        /// keys stay unique, and the first type registered for a key keeps it.
        /// </summary>
        internal static List<CustomMetadataTypesAndKeys> CustomMetadataTypesAndKeysList = new List<CustomMetadataTypesAndKeys>();
        /// <summary>
        /// Walks the base-type chain comparing open generic definitions, so a type derived at any
        /// depth from CustomMetaDataBase&lt;double&gt; or from CustomStringMetadata matches; the
        /// loop ends at object or at a null base.
        /// </summary>
        internal static bool IsCustomMetadataType(Type toCheck)
        {
            for (; toCheck != null && toCheck != typeof(object); toCheck = toCheck.BaseType)
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (typeof(CustomMetaDataBase<>) == cur || typeof(CustomStringMetadata) == cur)
                    return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Rebuilds a bundle from the metadata datasets and subgroups directly under group; a link
        /// whose name or info cannot be read, or that fails to open, is skipped, so the result
        /// holds only the items that could be built.
        /// </summary>
        internal static BVDataBundle ReadAllMetadataItemsFromHDF5(H5GroupId group)
        {
            List<Metadata> items = new List<Metadata>();
            // Links are visited by index in increasing name order, and items are added in that
            // order.
            long numLinks = H5G.getInfo(group).nLinks;
            for (long i = 0; i < numLinks; ++i)
            {
                H5DataSetId dataset = null;
                H5GroupId subgroup = null;
                // Asks the HDF5 library to release its free-list memory before each link is
                // handled.
                H5.GarbageCollect();
                string currentObjName = null;
                try
                {
                    currentObjName = H5L.getNameByIndex(group, ".", H5IndexType.NAME, H5IterationOrder.INCREASING, i);
                }
                catch (H5LgetNameByIndexException)
                {
                    continue;
                }
                H5ObjectInfo objInfo = null;
                try
                {
                    objInfo = H5O.getInfoByName(group, currentObjName);
                }
                catch (H5OgetInfoByNameException)
                {
                    continue;
                }
                // Only datasets and groups can hold metadata; any other object type is skipped.
                if (objInfo.objectType == H5ObjectType.DATASET)
                {
                    try
                    {
                        dataset = H5D.open(group, currentObjName);
                    }
                    catch
                    {
                        if (dataset != null)
                            H5D.close(dataset);
                        continue;
                    }
                }
                else if (objInfo.objectType == H5ObjectType.GROUP)
                {
                    try
                    {
                        subgroup = H5G.open(group, currentObjName);
                    }
                    catch
                    {
                        if (subgroup != null)
                            H5G.close(subgroup);
                        continue;
                    }
                }
                else
                    continue;
                try
                {
                    // Every Metadata subclass in this assembly is tried against the name, so one
                    // link can produce more than one item if several keys match.
                    foreach (Type type in Assembly.GetAssembly(typeof(Metadata)).GetLoadableTypes().Where(type => type.IsSubclassOf(typeof(Metadata))))
                    {
                        // Exact key match: the item is built from the opened dataset or subgroup
                        // through a constructor taking that handle; a type with no such
                        // constructor adds nothing.
                        if (ArgMapKeyForClass(type) == currentObjName)
                        {
                            ConstructorInfo ci_custom = null;
                            if (dataset != null)
                            {
                                ci_custom = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(H5DataSetId) }, null);
                                if (ci_custom != null)
                                    items.Add((Metadata)ci_custom.Invoke(new object[] { dataset }));
                            }
                            else
                            {
                                ci_custom = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(H5GroupId) }, null);
                                if (ci_custom != null)
                                    items.Add((Metadata)ci_custom.Invoke(new object[] { subgroup }));
                            }
                        }
                        else if (currentObjName.StartsWith(ArgMapKeyForClass(type)))
                        {
                            try
                            {
                                if (long.Parse(currentObjName.Substring(ArgMapKeyForClass(type).Count())) != 0)
                                    continue;
                            }
                            catch
                            {
                                continue;
                            }
                            ConstructorInfo ci = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(H5GroupId) }, null);
                            if (ci != null)
                            {
                                Metadata thisMeta = null;
                                // A constructor that throws only drops this candidate type; the
                                // loop goes on with the next one.
                                try { thisMeta = (Metadata)ci.Invoke(new object[] { group }); }
                                catch { continue; }
                                if (thisMeta != null)
                                    items.Add(thisMeta);
                            }
                        }
                    }

                    // Registered custom prefixes are matched next; these types are always built
                    // through an H5DataSetId constructor given the dataset handle.
                    foreach (CustomMetadataTypesAndKeys custom in CustomMetadataTypesAndKeysList)
                    {
                        if (currentObjName.StartsWith(custom.ArgMapKey))
                        {
                            ConstructorInfo ci = custom.type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(H5DataSetId) }, null);
                            if (ci != null)
                                items.Add((Metadata)ci.Invoke(new object[] { dataset }));
                        }
                    }
                }
                finally
                {
                    // Handles opened for this link are closed whatever matched, even if a
                    // constructor threw, so constructors must read everything they need before
                    // returning.
                    if (dataset != null)
                        H5D.close(dataset);
                    if (subgroup != null)
                        H5G.close(subgroup);
                }
            }

            BVDataBundle result = new BVDataBundle();
            foreach (Metadata md in items)
                result.Add(md);

            return result;
        }

        /// <summary>
        /// Metadata is kept in memory only: it never reports data as spooled, spooling does
        /// nothing, and CanAcceptDataWithoutMemoryThrashing always returns false.
        /// </summary>
        internal override bool AllDataHasBeenSpooledToDisk { get { return false; } }
        internal override void SpoolAllDataToDiskImmediately() { }

        /// <summary>
        /// Registers the key with this instance's runtime type unless the key is already listed; a
        /// duplicate is ignored without error.
        /// </summary>
        protected void AddKeyToList(string key)
        {
            CustomMetadataTypesAndKeys c = new CustomMetadataTypesAndKeys();
            c.ArgMapKey = key;
            c.type = GetType();

            foreach (var val in CustomMetadataTypesAndKeysList)
                if (val.ArgMapKey == key)
                    return;
            CustomMetadataTypesAndKeysList.Add(c);
        }

        /// <summary>
        /// Finds each custom metadata subclass in this assembly and reads its static
        /// CustomMetaDataArgmapPrefix field, public or not; types without that field are skipped,
        /// and a key already listed keeps its first type.
        /// </summary>
        static void BuildCustomMetadataList()
        {

            foreach (Type type in Assembly.GetAssembly(typeof(Metadata)).GetLoadableTypes().Where(type => type.IsSubclassOf(typeof(Metadata))))
            {
                if (IsCustomMetadataType(type))
                {
                    FieldInfo fi = type.GetField("CustomMetaDataArgmapPrefix", BindingFlags.NonPublic |
                                            BindingFlags.Static | BindingFlags.Public);
                    if (fi == null)
                        continue;
                    string key = (string)fi.GetValue(null);

                    bool alreadyListed = false;
                    foreach (var val in CustomMetadataTypesAndKeysList)
                        if (val.ArgMapKey == key)
                        {
                            alreadyListed = true;
                            break;
                        }
                    if (alreadyListed)
                        continue;

                    CustomMetadataTypesAndKeys c = new CustomMetadataTypesAndKeys();
                    c.ArgMapKey = key;
                    c.type = type;
                    CustomMetadataTypesAndKeysList.Add(c);
                }
            }

        }

        internal override bool CanAcceptDataWithoutMemoryThrashing(long elementsToAccept) { return false; }
    }
}
