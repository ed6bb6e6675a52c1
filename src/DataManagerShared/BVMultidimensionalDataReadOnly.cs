/*
 * Holds a block of measured data as independent, dependent and metadata bundles, where the
 * dependent side is either a flat bundle or an array of nested blocks of the same type, so blocks
 * form a tree. The size, spooling and dimension queries walk that tree recursively. AddToArgMap
 * and GetFromArgMap carry a block through an ArgMap as a fixed three-entry list plus two name
 * strings, so the two must stay in step. SaveToHDF5Group and the HDF5 constructor write and read
 * the same group layout. That layout has one subgroup each for independent and dependent data and
 * numbered subgroups for nested blocks, and both methods recurse into the numbered subgroups.
 */
using System;
using System.Collections.Generic;
using Keysight.CommunicationsFabric.Protocol;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    public class BVMultidimensionalDataReadOnly
    {
        /// <summary>
        /// Flat dependent values. The nested constructor sets this to null, and the flat
        /// constructor sets _lower_dimensions_data to null, so a block holds one kind of dependent
        /// data at a time.
        /// </summary>
        private BVDataBundle _dependent_data;
        /// <summary>
        /// Nested blocks one dimension down. A non-null value marks the block as multidimensional,
        /// and the recursive queries walk this array.
        /// </summary>
        private BVMultidimensionalDataReadOnly[] _lower_dimensions_data;
        private BVDataBundle _independent_data;
        private BVDataBundle _metadata;

        public BVDataBundle IndependentData { get { return this._independent_data; } internal set { this._independent_data = value; } }
        public BVDataBundle DependentData { get { return this._dependent_data; } internal set { this._dependent_data = value; } }
        public BVMultidimensionalDataReadOnly[] MultidimensionalData { get { return this._lower_dimensions_data; } internal set { this._lower_dimensions_data = value; } }
        public BVDataBundle Metadata { get{ return this._metadata; } internal set { this._metadata = value; } }

        public Boolean IsMultiDimensional 
        {
            // Decided only by the nested array, so a block built by the nested constructor with a
            // null array counts as flat.
            get { return (this._lower_dimensions_data != null); }
        }

        public string DependentDataName { get { return this._dependent_data_name; } }
        public string IndependentDataName { get { return this._independent_data_name; } }

        /// <summary>
        /// Sums element counts over every item in the dependent, independent and metadata bundles,
        /// plus the recursive totals of nested blocks. For example, a leaf with 100 dependent
        /// values, 100 independent values and one single-element metadata item gives 201. Null
        /// bundles add zero.
        /// </summary>
        public Int64 NumElements
        {
            get
            {
                Int64 accumulator = 0;
                if (this._dependent_data != null)
                {
                    foreach(KeyValuePair<string, BVBundleItem> pair in this._dependent_data)
                    {
                        accumulator += pair.Value.NumElements;
                    }
                }

                if (this._independent_data != null)
                {
                    foreach (KeyValuePair<string, BVBundleItem> pair in this._independent_data)
                    {
                        accumulator += pair.Value.NumElements;
                    }
                }

                if (this._lower_dimensions_data != null)
                {
                    foreach(BVMultidimensionalDataReadOnly data in this._lower_dimensions_data)
                    {
                        accumulator += data.NumElements;
                    }
                }

                if (this._metadata != null)
                {
                    foreach (KeyValuePair<string, BVBundleItem> pair in this._metadata)
                    {
                        accumulator += pair.Value.NumElements;
                    }
                }

                return accumulator;
            }
        }

        /// <summary>
        /// Walks the same parts as NumElements but multiplies each item's count by its element
        /// size. For example, 100 eight-byte dependent values and 100 eight-byte independent values
        /// give 1600. Nested blocks add their own NumBytes, metadata included.
        /// </summary>
        internal Int64 NumBytes
        {
            get
            {
                Int64 accumulator = 0;
                if (this._dependent_data != null)
                {
                    foreach (KeyValuePair<string, BVBundleItem> pair in this._dependent_data)
                    {
                        accumulator += pair.Value.NumElements * pair.Value.SizeOfOneElement;
                    }
                }

                if (this._independent_data != null)
                {
                    foreach (KeyValuePair<string, BVBundleItem> pair in this._independent_data)
                    {
                        accumulator += pair.Value.NumElements * pair.Value.SizeOfOneElement;
                    }
                }

                if (this._lower_dimensions_data != null)
                {
                    foreach (BVMultidimensionalDataReadOnly data in this._lower_dimensions_data)
                    {
                        accumulator += data.NumBytes;
                    }
                }

                if (this._metadata != null)
                {
                    foreach (KeyValuePair<string, BVBundleItem> pair in this._metadata)
                    {
                        accumulator += pair.Value.NumElements * pair.Value.SizeOfOneElement;
                    }
                }

                return accumulator;
            }
        }

        /// <summary>
        /// Spools independent and dependent bundle data, then recurses into nested blocks. Metadata
        /// is not spooled, and HasBeenSpooledToDisk checks the same three parts.
        /// </summary>
        public void SpoolAllDataToDiskImmediately()
        {
            if (this._independent_data != null)
            {
                this._independent_data.GetData().SpoolAllDataToDiskImmediately();
            }
            if(this._dependent_data != null)
            {
                this._dependent_data.GetData().SpoolAllDataToDiskImmediately();
            }
            if(this._lower_dimensions_data != null)
            {
                foreach(BVMultidimensionalDataReadOnly data in this._lower_dimensions_data)
                {
                    data.SpoolAllDataToDiskImmediately();
                }
            }
        }

        public Boolean HasBeenSpooledToDisk
        {
            get 
            {
                // Returns false at the first part found not fully spooled, checking independent,
                // then dependent, then each nested block recursively. Absent parts count as
                // spooled, so a block with nothing set reports true.
                if (this._independent_data != null && !this._independent_data.GetData().AllDataHasBeenSpooledToDisk)
                {
                    return false;
                }
                if (this._dependent_data != null && !this._dependent_data.GetData().AllDataHasBeenSpooledToDisk)
                {
                    return false;
                }
                if (this._lower_dimensions_data != null)
                {
                    foreach (BVMultidimensionalDataReadOnly data in this._lower_dimensions_data)
                    {
                        if (!data.HasBeenSpooledToDisk)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Builds a leaf block whose dependent values are a flat bundle; NumDimensions reports 1
        /// for it.
        /// </summary>
        public BVMultidimensionalDataReadOnly(BVDataBundle dependent, BVDataBundle independent, BVDataBundle metadata, string dependentDataName, string independentDataName)
        {
            this._dependent_data = dependent;
            this._independent_data = independent;
            this._metadata = metadata;
            this._lower_dimensions_data = null;
            this._dependent_data_name = dependentDataName;
            this._independent_data_name = independentDataName;
        }

        /// <summary>
        /// Builds a block whose dependent side is an array of nested blocks, one dimension higher
        /// than them. The independent bundle and metadata are stored at this level beside the
        /// array.
        /// </summary>
        public BVMultidimensionalDataReadOnly(BVMultidimensionalDataReadOnly[] dependent, BVDataBundle independent, BVDataBundle metadata, string dependentDataName, string independentDataName)
        {
            this._independent_data = independent;
            this._dependent_data = null;
            this._metadata = metadata;
            this._lower_dimensions_data = dependent;
            this._dependent_data_name = dependentDataName;
            this._independent_data_name = independentDataName;
        }

        ///<summary>How many dependent dimensions does this data have?</summary>
        public int NumDimensions
        {
            get
            {
                // Depth is followed through the first nested block only, so sibling blocks are
                // expected to share one depth. A block holding three leaves gives 1 + 1 = 2.
                if(this._dependent_data != null)
                {
                    return 1;
                }
                else
                {
                    return 1 + this._lower_dimensions_data[0].NumDimensions;
                }
            }
        }

        ///<summary>Index into multi-dimensional data.</summary>
        public BVMultidimensionalDataReadOnly this[int n]
        {
            get
            {
                if(this._lower_dimensions_data == null)
                {
                    throw new ArgumentException("Tried to index into data that doesn't have any more dimensions.");
                }
                // Only the upper bound is checked here. An index equal to Length or more raises
                // ArgumentException instead of the array's own exception.
                if(n >= this._lower_dimensions_data.Length)
                {
                    throw new ArgumentException("Index out of bounds.");
                }    
                
                return this._lower_dimensions_data[n];
            }
        }


        /// <summary>
        /// Key under which AddToArgMap stores the three-entry list and where GetFromArgMap looks
        /// for it.
        /// </summary>
        const string _multiDimensionDataKey = "BVMultiDimensionData";
        string _dependent_data_name;
        string _independent_data_name;

        ///<summary>Convert data to ArgMap</summary>
        internal void AddToArgMap(ArgMap p)
        {
            // Save independent/dependent/metadata data bundles
            ArgList dataList = new ArgList(3);
            // An empty map is still added when a bundle is absent. This keeps independent at
            // position 0, dependent at 1 and metadata at 2, and GetFromArgMap reads the list by
            // those positions.
            ArgMap independentMap = new ArgMap();
            if(this._independent_data != null)
            {
                independentMap.AddDataBundle(this._independent_data);
            }
            dataList.Add(independentMap);

            ArgMap dependentMap = new ArgMap();
            // A flat dependent bundle wins. The nested array is stored only when there is no
            // bundle, which matches the way GetFromArgMap chooses a constructor.
            if(this._dependent_data != null)
            {
                dependentMap.AddDataBundle(this._dependent_data);
            }
            else if(this._lower_dimensions_data != null)
            {
                dependentMap.AddVarDataArray(this._lower_dimensions_data);
            }
            dataList.Add(dependentMap);

            ArgMap metadata = new ArgMap();
            if(this._metadata != null)
            {
                metadata.AddDataBundle(this._metadata);
            }
            dataList.Add(metadata);

            // The list and the two name strings all go into the caller's map, so one map carries
            // one block.
            p.Add(_multiDimensionDataKey, dataList);


            // Save strings
            p[_indep_data_name_ArgKey] = this.IndependentDataName;
            p[_dep_data_name_ArgKey] = this.DependentDataName;
        }

        ///<summary>Parse Data from ArgMap or return null if no data in argmap</summary>
        internal static BVMultidimensionalDataReadOnly GetFromArgMap(ArgMap p)
        {
            // A missing list, or any missing one of its three maps, makes the whole result null.
            ArgList dataList = p.GetArgList(_multiDimensionDataKey);
            if(dataList == null)
            {
                return null;
            }
            ArgMap independentMap = (ArgMap)dataList.Get(0, null);
            if (independentMap == null)
            {
                return null;
            }
            BVDataBundle independentData = independentMap.GetDataBundle();
            ArgMap dependentMap = (ArgMap) dataList.Get(1, null);
            if (dependentMap == null)
            {
                return null;
            }
            BVDataBundle dependentData = dependentMap.GetDataBundle();
            // Both the bundle and the nested array are read from the dependent map; the choice
            // between them is made below.
            BVMultidimensionalDataReadOnly[] dependentVarData = dependentMap.GetVarDataArray();
            ArgMap metaMap = (ArgMap)dataList.Get(2, null);
            if (metaMap == null)
            {
                return null;
            }
            BVDataBundle meta = metaMap.GetDataBundle();

            // Strings
            String independentName = (String) p[_indep_data_name_ArgKey];
            // The names are read by direct lookup and cast, without the null checks applied to the
            // list.
            String dependentName = (String)p[_dep_data_name_ArgKey];

            BVMultidimensionalDataReadOnly returnedData;
            // Mirrors AddToArgMap. A dependent bundle means a leaf; otherwise the nested array is
            // used, even if it is null.
            if(dependentData != null)
            {
                returnedData = new BVMultidimensionalDataReadOnly(dependentData, independentData, meta, dependentName, independentName);
            }
            else
            {
                returnedData = new BVMultidimensionalDataReadOnly(dependentVarData, independentData, meta, dependentName, independentName);
            }

            return returnedData;
        }

        const string _indep_data_name_ArgKey = "__BV__indep_data_ArgKey";
        const string _dep_data_name_ArgKey = "__BV__dep_data_ArgKey";


        /// <summary>
        /// Writes independent and dependent data each into its own subgroup and dataset, then
        /// writes each nested block into a numbered subgroup by recursion. Both modes have a
        /// create-or-open fallback, so an existing group is appended to and a missing one gets a
        /// fresh dataset. The append flag only decides which of the two is tried first.
        /// </summary>
        internal void SaveToHDF5Group(H5GroupId group, bool append = false)
        {
            // Handles are declared outside the try so the finally block can close whatever was
            // opened before a failure.
            H5GroupId dependentGroup = null;
            H5GroupId independentGroup = null;
            H5GroupId multiGroup = null;

            H5DataSetId independentDataset = null;
            H5DataSetId dependentDataset = null;

            // These names must match the ones the HDF5 constructor reads back.
            const string dep_group_name = "__BV__Dependent_Group";
            const string indep_group_name = "__BV__Independent_Group";
            const string multi_group_name = "__BV__Multidimensional_Group";
            const string indep_dataset_name = "__BV__indep_data";
            const string dep_dataset_name = "__BV__dep_data";
            string multi_group_i;

            try
            {
                if (this.IndependentData != null)
                {
                    if (append)
                    {
                        // Can't add it, so I must open it instead.
                        try
                        {
                            independentGroup = H5G.open(group, indep_group_name);
                            this._independent_data.GetData().AppendToHDF5Dataset(independentGroup, indep_dataset_name, true);
                        }
                        catch (H5GopenException)
                        {
                            // Group doesn't exist yet
                            independentGroup = H5G.create(group, indep_group_name);
                            // Only a fresh save returns a dataset handle that needs closing; the
                            // append paths keep none.
                            independentDataset = this._independent_data.GetData().SaveToHDF5Dataset(independentGroup, indep_dataset_name, false, false);
                        }
                    }
                    else
                    {
                        try
                        {
                            independentGroup = H5G.create(group, indep_group_name);
                            independentDataset = this._independent_data.GetData().SaveToHDF5Dataset(independentGroup, indep_dataset_name, false, false);
                        }
                        catch (H5GcreateException)
                        {
                            // Ok, so group already exists. Open it instead.
                            independentGroup = H5G.open(group, indep_group_name);
                            this._independent_data.GetData().AppendToHDF5Dataset(independentGroup, indep_dataset_name, true);
                        }
                    }
                }

                if (this.DependentData != null)
                {
                    // Do the same thing as above, but with dependent data.
                    if (append)
                    {
                        // Can't add it, so I must open it instead.
                        try
                        {
                            dependentGroup = H5G.open(group, dep_group_name);
                            this._dependent_data.GetData().AppendToHDF5Dataset(dependentGroup, dep_dataset_name, true);
                        }
                        catch (H5GopenException)
                        {
                            // Group doesn't exist yet
                            dependentGroup = H5G.create(group, dep_group_name);
                            dependentDataset = this._dependent_data.GetData().SaveToHDF5Dataset(dependentGroup, dep_dataset_name, false, false);
                        }
                    }
                    else
                    {
                        try
                        {
                            dependentGroup = H5G.create(group, dep_group_name);
                            dependentDataset = this._dependent_data.GetData().SaveToHDF5Dataset(dependentGroup, dep_dataset_name, false, false);
                        }
                        catch (H5GcreateException)
                        {
                            // Ok, so group already exists. Open it instead.
                            dependentGroup = H5G.open(group, dep_group_name);
                            this._dependent_data.GetData().AppendToHDF5Dataset(dependentGroup, dep_dataset_name, true);
                        }
                    }
                }

                if (this.IsMultiDimensional)
                {
                    int index = 0;
                    foreach (BVMultidimensionalDataReadOnly d in this.MultidimensionalData)
                    {
                        // Nested blocks go into groups suffixed by their array position, such as
                        // __BV__Multidimensional_Group0 and __BV__Multidimensional_Group1. The
                        // reader opens them by the same suffixes.
                        multi_group_i = multi_group_name + index.ToString();
                        if (append)
                        {
                            // Can't add it, so I must open it instead.
                            try
                            {
                                multiGroup = H5G.open(group, multi_group_i);                                
                            }
                            catch (H5GopenException)
                            {
                                multiGroup = H5G.create(group, multi_group_i);                                
                            }
                        }
                        else
                        {
                            try
                            {
                                multiGroup = H5G.create(group, multi_group_i);
                            }
                            catch (H5GcreateException)
                            {
                                // Ok, so group already exists. Open it instead.
                                multiGroup = H5G.open(group, multi_group_i);
                            }
                        }
                        // The nested call runs in the default non-append mode. Its
                        // create-then-open fallback still appends when the subgroup already
                        // exists.
                        d.SaveToHDF5Group(multiGroup);
                        index++;
                        // Each subgroup is closed as soon as it is written and the variable is
                        // cleared. The finally block then closes only a subgroup left open by an
                        // exception.
                        H5G.close(multiGroup);
                        multiGroup = null;
                    }
                }

            }
            finally
            {
                // Cleanup closes groups before datasets, the same order as the reader's cleanup.
                if (independentGroup != null)
                {
                    H5G.close(independentGroup);
                }
                if (dependentGroup != null)
                {
                    H5G.close(dependentGroup);
                }
                if (multiGroup != null)
                {
                    H5G.close(multiGroup);
                }
                if (independentDataset != null)
                {
                    H5D.close(independentDataset);
                }
                if (dependentDataset != null)
                {
                    H5D.close(dependentDataset);
                }
            }
        }

        /// <summary>
        /// Rebuilds a block from a group written by SaveToHDF5Group, with each data bundle rebuilt
        /// from a single dataset item. Metadata is not read and stays null.
        /// </summary>
        internal BVMultidimensionalDataReadOnly(H5GroupId group)
        {
            H5GroupId independentGroup = null;
            H5GroupId dependentGroup = null;
            H5GroupId multiGroup = null;

            H5DataSetId independentDataset = null;
            H5DataSetId dependentDataset = null;

            const string dep_group_name = "__BV__Dependent_Group";
            const string indep_group_name = "__BV__Independent_Group";
            const string multi_group_name = "__BV__Multidimensional_Group";
            const string indep_dataset_name = "__BV__indep_data";
            const string dep_dataset_name = "__BV__dep_data";
            
            try
            {
                // nLinks is the number of links held directly in this group.
                Int64 totalLinks = H5G.getInfo(group).nLinks;
                // Each data group read below takes one link. Whatever remains is taken as the
                // number of numbered lower-dimension groups. With 6 links, an independent group
                // and no dependent group, 6 - 1 = 5 groups are read, suffixed 0 to 4.
                Int64 numLowerDims = totalLinks;

                try
                {
                    // A missing group is expected for a block without that part. The exception is
                    // swallowed, leaving the field null and the link count unchanged, because the
                    // decrement runs only after the item is built.
                    independentGroup = H5G.open(group, indep_group_name);
                    independentDataset = H5D.open(independentGroup, indep_dataset_name);
                    BVDataItem independentDataItem = BVDataItem.CreateItemFromHDF5Dataset(independentDataset);
                    BVDataBundle independentDataBundle = new BVDataBundle();
                    independentDataBundle.Add(independentDataItem);
                    this._independent_data = independentDataBundle;
                    numLowerDims--;
                }
                catch (H5GopenException) {/*Doesn't exist, no problem.*/ }
                catch (H5DopenException) {/*Weird, but whatever*/ }
                finally
                {
                    // GarbageCollect runs whether or not the read succeeded.
                    H5.GarbageCollect();
                }

                try
                {
                    dependentGroup = H5G.open(group, dep_group_name);
                    dependentDataset = H5D.open(dependentGroup, dep_dataset_name);
                    BVDataItem dependentDataItem = BVDataItem.CreateItemFromHDF5Dataset(dependentDataset);
                    BVDataBundle dependentDataBundle = new BVDataBundle();
                    dependentDataBundle.Add(dependentDataItem);
                    this._dependent_data = dependentDataBundle;
                    numLowerDims--;
                }
                catch (H5GopenException) {/*Doesn't exist, no problem.*/ }
                catch (H5DopenException) { /*Weird, but whatever*/ }
                finally
                {
                    H5.GarbageCollect();
                }

                // Zero or fewer remaining links means a leaf, so the nested array stays null and
                // IsMultiDimensional is false.
                if (numLowerDims > 0)
                {
                    this._lower_dimensions_data = new BVMultidimensionalDataReadOnly[numLowerDims];
                    for (Int64 i = 0; i < numLowerDims; i++)
                    {
                        try
                        {
                            // Each numbered group is read by this same constructor, recursively,
                            // and closed straight away. A missing group is swallowed, and its slot
                            // stays null.
                            multiGroup = H5G.open(group, multi_group_name + i.ToString());
                            BVMultidimensionalDataReadOnly newData = new BVMultidimensionalDataReadOnly(multiGroup);
                            H5G.close(multiGroup);
                            multiGroup = null;
                            this._lower_dimensions_data[i] = newData;
                        }
                        catch (H5GopenException) { /*Doesn't exist, big problem.*/ }
                    }
                }

            }
            finally
            {
                // Closes whatever handles are still open, including any left by an exception in
                // the reads above.
                if (independentGroup != null)
                {
                    H5G.close(independentGroup);
                }
                if (dependentGroup != null)
                {
                    H5G.close(dependentGroup);
                }
                if (multiGroup != null)
                {
                    H5G.close(multiGroup);
                }
                if (independentDataset != null)
                {
                    H5D.close(independentDataset);
                }
                if (dependentDataset != null)
                {
                    H5D.close(dependentDataset);
                }
            }

        }
    }
}
