/*
 * Writes exported variables into an HDF5 file laid out after the IVI data format. The constructor
 * creates the file, its root "Data_Group" with schema attributes, a committed 16-byte timestamp
 * type and a "Created" timestamp. Those handles are the shared state every write uses, and
 * CloseEverything releases them. Export(CancellationToken) walks the document's layout tree and
 * hands each variable to Export(name, vardata), which builds one trace group with dependent and
 * independent parts. Multidimensional data goes through recursive helpers that number datasets and
 * subgroups with ref counters and add "MultiDimData" and "CellGroup" groups at file root, linked
 * back by object-reference datasets.
 */
using System;
using Keysight.BenchVue.DataManagerShared;
using HDF5DotNet;
using System.Runtime.InteropServices;
using Keysight.BenchVue.DataManager.HDF5Interface;

namespace Keysight.BenchVue.DataManager.FileExport
{
    public class IviFileExport : ExportFilter
    {
        /// <summary>
        /// Handles opened by the constructor. Every write helper needs them open, so all writes
        /// must happen before CloseEverything closes them and sets them back to null.
        /// </summary>
        private H5FileId _file         = null;
        private H5GroupId _top_group = null;
        /// <summary>
        /// Compound type committed as "IviTimestampType". AddTimestampAttributeToGroup writes every
        /// timestamp attribute with it, so it must exist before the first such call.
        /// </summary>
        private H5DataTypeId _timestamp_type = null;

        /// <summary>
        /// These counters are shared by every Export(name, vardata) call on this instance, so the
        /// root-level "MultiDimData&lt;n&gt;" and "CellGroup&lt;n&gt;" names stay unique across all
        /// variables in one file.
        /// </summary>
        private Int32 _data_group_index = 0;
        private Int32 _cell_group_index = 0;

        /// <summary>
        /// The path is made absolute, and ".ivif" is appended unless it is already the extension
        /// (compared case-insensitively). So "out.h5" becomes "out.h5.ivif", while "OUT.IVIF" is
        /// kept as it is.
        /// </summary>
        public IviFileExport(String path, bool overWrite)
        {
            try
            {
                DateTime mark = DateTime.Now;
                System.Diagnostics.Debug.WriteLine("Starting IVI Export");

                String name = System.IO.Path.GetFullPath(path);
                if (!System.IO.Path.GetExtension(name).Equals(".ivif", StringComparison.OrdinalIgnoreCase))
                    name = name + ".ivif";
                // With overWrite false, an existing file stops the export before anything is
                // created. Otherwise ACC_TRUNC below creates the file or empties an existing one.
                if (!overWrite && System.IO.File.Exists(name))
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.EFileAlreadyExists, "Can not export data as file already exist");
                _file = H5F.create(name, H5F.CreateMode.ACC_TRUNC);

                _top_group = H5G.create(_file, "Data_Group");

                HDF5InterfaceHelper.AddStringAttribute(_top_group, "IviSchema", "IviDataGroup");
                HDF5InterfaceHelper.AddStringAttribute(_top_group, "IviSchemaVersion", "1.0.0");
                HDF5InterfaceHelper.AddStringAttribute(_top_group, "Note", "This group contains data that conforms to the IVI File Format and was created by Keysight BenchVue.");

                /*
                  * Create type for saving time
                  */
                _timestamp_type = H5T.create(H5T.CreateClass.COMPOUND, 16);  // 64 bit int seconds, 64 bit int fractional seconds
                // Member s (signed seconds) sits at offset 0 and f (unsigned fractions) at offset
                // 8, together filling the 16 bytes. timestamp_struct mirrors these offsets.
                H5T.insert(_timestamp_type, "s", 0, H5T.H5Type.NATIVE_INT64);
                H5T.insert(_timestamp_type, "f", 8, H5T.H5Type.NATIVE_UINT64);
                // Committing stores the type by name under the root group, so the timestamp
                // attributes in the file refer to a named type.
                H5T.commit(_top_group, "IviTimestampType", _timestamp_type,
                    new H5PropertyListId(H5P.Template.DEFAULT),
                    new H5PropertyListId(H5P.Template.DEFAULT),
                    new H5PropertyListId(H5P.Template.DEFAULT));

                // The "Created" attribute can only be written after the type commit above, because
                // AddTimestampAttributeToGroup writes with _timestamp_type.
                Timestamp.TimestampSingle time = new Timestamp.TimestampSingle(DateTime.Now);
                AddTimestampAttributeToGroup(_top_group, "Created", time);

                System.Diagnostics.Debug.WriteLine("Root Construct time   " + (DateTime.Now - mark).TotalMilliseconds + "ms");

            }
            catch
            {
                // Releases whatever handles were opened before the failure, skipping those still
                // null, and then rethrows the original exception.
                CloseEverything();
                throw;
            }
        }
        /// <summary>
        /// Closes the type, then the group, then flushes and closes the file. Each handle is nulled
        /// once closed, so later calls from Export, Close or the finalizer do nothing further.
        /// </summary>
        private void CloseEverything()
        {
            if (_timestamp_type != null)
            {
                H5T.close(_timestamp_type);
                _timestamp_type = null;
            }

            if (_top_group != null)
            {
                H5G.close(_top_group);
                _top_group = null;
            }

            if (_file != null)
            {
                H5F.flush(_file, H5F.Scope.LOCAL);
                H5F.close(_file);
                _file = null;
            }

        }

        /// <summary>
        /// Releases the HDF5 handles first and then disposes the document data that the second
        /// constructor stored.
        /// </summary>
        public override void Close()
        {
            CloseEverything();
            if (_Data != null)
            {
                _Data.Dispose();
                _Data = null;
            }
        }

        private ExportDocumentData _Data;
        /// <summary>
        /// Set only by the second constructor. ExportGroup reads datasets through it, so
        /// Export(CancellationToken) needs an instance built that way.
        /// </summary>
        private DataManager _dataManager;

        /// <summary>
        /// Export filter for a document: Export(CancellationToken) writes every variable of its
        /// variable layouts as one trace group named after the variable.
        /// </summary>
        public IviFileExport(DataManager oDataManager, ExportDocumentData oData)
            : this((oData.layoutElement as BVDocument).ExportFilePath, (oData.layoutElement as BVDocument).OverWriteExisting)
        {
            _dataManager = oDataManager;
            _Data = oData;
        }

        /// <summary>
        /// The file is closed here, as the other filters close theirs, since the outcome is
        /// reported before the filter's Close.
        /// </summary>
        public override void Export(System.Threading.CancellationToken oCancellationToken)
        {
            try
            {
                // Cancellation is only checked per layout element inside ExportGroup. After a
                // cancel, the file holds whatever was already written, and the finally still
                // closes it.
                ExportGroup(_Data, oCancellationToken);
            }
            finally
            {
                CloseEverything();
            }
        }

        /// <summary>
        /// Walks the layout tree depth first. Nested groups recurse, each entry of a variable
        /// layout is read from the data manager through its dataset handle and written as one
        /// trace, and any other element type writes nothing.
        /// </summary>
        private void ExportGroup(GroupLayoutData oGroup, System.Threading.CancellationToken oCancellationToken)
        {
            foreach (LayoutData ldData in oGroup.LayoutElementData)
            {
                // Masked elements are skipped. Once cancellation is requested, continue skips
                // every remaining element, nested groups included, instead of leaving the loop.
                if (oCancellationToken.IsCancellationRequested || ldData.layoutElement.IsTargetMasked(FileExportTypeEnum.IVI))
                    continue;
                if (ldData is GroupLayoutData)
                    ExportGroup(ldData as GroupLayoutData, oCancellationToken);
                else if (ldData is VariableLayoutData)
                    foreach (VariableLayoutEntity item in (ldData.layoutElement as VariableLayout).VariableEntries)
                        Export(item.ExportVariable.Name, _dataManager.GetDatasetFromHandle(item.ExportVariable.Dataset).GetVarFromHandle(item.ExportVariable).GetData(false, false));
            }
        }

        /// <summary>
        /// Close does nothing further when Close or Export has already released everything, since
        /// each handle and _Data are nulled once released.
        /// </summary>
        ~IviFileExport()
        {
            Close();
        }

        #region Utility Functions

        /// <summary>
        /// Managed mirror of the committed timestamp type: an 8-byte s then an 8-byte f, matching
        /// offsets 0 and 8. H5A.write writes it against _timestamp_type, so field order and sizes
        /// must stay in line with those offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct timestamp_struct
        {
            long  s;
            ulong f;
            public timestamp_struct(long sec, ulong fsec)
            {
                this.s = sec;
                this.f = fsec;
            }
        };

        /// <summary>
        /// Writes one scalar attribute of the committed timestamp type on group, holding whole
        /// seconds and 100 ns fractions counted from 1 January 1900.
        /// </summary>
        private void AddTimestampAttributeToGroup(H5GroupId group, String name, Timestamp.TimestampSingle time)
        {
            H5DataSpaceId  space = null;
            H5AttributeId attrib = null;
            try
            {
                space = H5S.create(H5S.H5SClass.SCALAR);

                DateTime given_time = time.GetDateTimeValue();
                // Both DateTime values count 100 ns ticks, so their difference is the time since
                // this epoch in ticks.
                DateTime epoch = new DateTime(1900, 1, 1, new System.Globalization.GregorianCalendar());
                Int64 time_ticks = given_time.Ticks - epoch.Ticks;

                // Example: time_ticks 123456789 gives sec 12 and fractions 3456789 (100 ns
                // units). For times at or after 1900, fractions stays in 0..9999999.
                Int64 sec = time_ticks / TimeSpan.TicksPerSecond;
                UInt64 fractions = (UInt64)(time_ticks % TimeSpan.TicksPerSecond);

                timestamp_struct stimestamp = new timestamp_struct(sec, fractions);

                attrib = H5A.create(group, name, _timestamp_type, space);
                H5A.write(attrib, _timestamp_type, new H5Array<timestamp_struct>(new timestamp_struct[] { stimestamp }));
            }
            finally
            {
                // space and attrib are closed even when H5A.create or H5A.write throws. Handles
                // that stayed null were never opened.
                if (space  != null) H5S.close(space);
                if (attrib != null) H5A.close(attrib);
            }
        }

        /// <summary>
        /// With index -1 the dataset is named "Data", otherwise "Data&lt;index&gt;", so several
        /// items can share one group. "IviTimestamp" and "IviUnit" are created on the group itself
        /// and take the same index suffix.
        /// </summary>
        private void AddDataToExplicitGroup(H5GroupId group, BVDataBundle data, Int32 index = -1)
        {
            H5DataSetId dataset = null;
            H5GroupId child = null;
            try
            {

                // Create data in this group
                if (index == -1)
                    dataset = data.GetData().SaveToHDF5Dataset(group, "Data", true);
                else
                    dataset = data.GetData().SaveToHDF5Dataset(group, "Data" + index.ToString(), true);

                // Look at meta-data. For Timestamp & Units

                // Timestamp          type::metadata::Timestamp
                // Example:
                // ATTRIBUTE "IVITimestamp"
                // @IVIImageUnit = 2006-04-23T16:32:54.54321234
                // END 
                if (data.ContainsMetadata<Timestamp>())
                {
                    // Only the first timestamp item is written. It is cast to TimestampSingle, so
                    // an item of another type makes the cast throw.
                    Timestamp td = data.Get<Timestamp>();
                    AddTimestampAttributeToGroup(group, index == -1 ? "IviTimestamp" : "IviTimestamp" + index.ToString(), (Timestamp.TimestampSingle)td.ItemAtIndex(0));
                }

                // Unit                type::metadata::Units
                // Example:
                // GROUP "IVIUnit"
                // ATTRIBUTE "IVISchema"
                // @IVIImageICFormatType = Unit
                // END 
                // ATTRIBUTE "IVISchemaVersion"
                // @IVIImageSchemaVersion = 1.0.0
                // END 
                // ATTRIBUTE "IVISiUnit"
                // @IVIImageSiBase = "V"
                // END 
                // END 
                if (data.ContainsMetadata<Units>())
                {
                    Units units = data.Get<Units>();
                    // The unit is written as a child group rather than an attribute. Its SIUnit
                    // string is the abbreviated display string of unit 0.
                    child = H5G.create(group, index == -1 ? "IviUnit" : "IviUnit" + index.ToString());
                    HDF5InterfaceHelper.AddStringAttribute(child, "IviSchema", "IviUnit");
                    HDF5InterfaceHelper.AddStringAttribute(child, "IviSchemaVersion", "1.0.0");
                    HDF5InterfaceHelper.AddStringAttribute(child, "SIUnit", units.GetAbbreviatedDisplayString(0));
                }

            } finally
            {
                // Closes the dataset returned by SaveToHDF5Dataset and the unit group. The
                // timestamp attribute is already closed inside its own helper.
                if (dataset != null) H5D.close(dataset);
                if (child   != null) H5G.close(child);
            }

        }

        /// <summary>
        /// Creates a subgroup named by index under group. It is marked IviImplicit when the data is
        /// calculated and IviExplicit otherwise. The bundle is then written inside with no index,
        /// so its names are "Data", "IviTimestamp" and "IviUnit".
        /// </summary>
        private void AddDataToTraceGroup(H5GroupId group, BVDataBundle data, Int32 index)
        {
            H5GroupId subgroup = null, implicit_array_group = null, explicit_array_group = null;
            try
            {
                // Add a group for this data
                subgroup = H5G.create(group, index.ToString());

                /* Do we use an explicit or implicit schema?


                ARRAY "IVIExplicitArray"
                /0 {PARENT(0):OBJ_REFERENCE, "0", PARENT(0):OBJ_REFERENCE, "1"}     // Implicit
                GROUP "0" {                                    // Explicit. Currently unused because we do not export NDimensional Data
                  GROUP "IviUnit_0" -                                 Same as above
                  DATASET "IviData_0" -                           Same as above 
                  ATTRIBUTE "IviSchema" -- IviExplicit                "IviImplicit"
                  ATTRIBUTE "IviSchemaVersion" -- 1.0.0               1.0.0
                }
                DATASET "IviData_0" 
                DATASET "IviData_1" 
                DATASET "IviData_2" 
                ATTRIBUTE "IviSchema" - IviExplicitArray -- Not Needed
                ATTRIBUTE "IviSchemaVersion" - 1.0.0 -- Not Needed
                */

                // Designate this as an implicit data set
                if (data.GetData().IsCalculatedData)
                    HDF5InterfaceHelper.AddStringAttribute(subgroup, "IviSchema", "IviImplicit");    // You might have two dimensions or one, but this is implicit in your data
                else 
                    HDF5InterfaceHelper.AddStringAttribute(subgroup, "IviSchema", "IviExplicit");
                HDF5InterfaceHelper.AddStringAttribute(subgroup, "IviSchemaVersion", "1.0.0");

                AddDataToExplicitGroup(subgroup, data);

            } 
            finally
            {
                if (subgroup              != null) H5G.close(subgroup);
                if (implicit_array_group  != null) H5G.close(implicit_array_group);
                if (explicit_array_group  != null) H5G.close(explicit_array_group);
            }

        }

        /// <summary>
        /// Writes one dataset per element of vardata into a new root-level group named groupname,
        /// with names "0", "1", … in element order. It then writes under group a 1-D dataset named
        /// datasetname that holds object references to them.
        /// </summary>
        private void CreateIndependentCellGroup(H5GroupId group, BVMultidimensionalDataReadOnly vardata, String groupname, String datasetname)
        {
            H5GroupId subgroup = null;
            H5DataSetId dataset = null;
            H5DataSpaceId dataspace = null;
            H5DataTypeId datatype = null;

            Int32 count = 0;
            // One reference slot per element. count fills the slots in the same order in which the
            // datasets are named.
            ObjectReference[] references = new ObjectReference[(long)vardata.MultidimensionalData.Length];

            try
            {
                // This group is created at file root, not under group, so the reference dataset
                // written below is what ties the cell data to its trace.
                subgroup = H5G.create(_file, groupname);

                foreach (BVMultidimensionalDataReadOnly independen_element in vardata.MultidimensionalData)
                {
                    if (independen_element.IndependentData != null)
                    {
                        dataset = independen_element.IndependentData.GetData().SaveToHDF5Dataset(subgroup, count.ToString(), true);
                        H5D.close(dataset);
                        dataset = null;
                    }
                    else
                    {
                        BVDataItem item;

                        // The generated item's length comes from the element: its sub-element
                        // count when multidimensional, else its DependentData element count.
                        if (independen_element.IsMultiDimensional)
                            item = BVDataItem.CreateDataItem(0, 1, (long)independen_element.MultidimensionalData.Length);
                        else
                            item = BVDataItem.CreateDataItem(0, 1, independen_element.DependentData.GetData().NumElements);

                        dataset = item.SaveToHDF5Dataset(subgroup, count.ToString(), true);
                        H5D.close(dataset);
                        dataset = null;
                    }


                    references[count] = H5R.createObjectReference(subgroup, count.ToString());
                    count++;
                }

                // The element count sets the dataspace length. For example, 3 elements give a
                // dataset of 3 references to "0", "1" and "2".
                dataspace = H5S.create_simple(1, new long[] { references.Length });
                datatype = H5T.copy(H5T.H5Type.STD_REF_OBJ);
                dataset = H5D.create(group, datasetname, H5T.H5Type.STD_REF_OBJ, dataspace);
                H5Array<ObjectReference> array = new H5Array<ObjectReference>(references);
                H5D.write(dataset, datatype, array);
                H5D.close(dataset);
                dataset = null;
            } finally
            {
                if (datatype != null) H5T.close(datatype);
                if (dataspace != null) H5S.close(dataspace);
                if (dataset != null) H5D.close(dataset);
                if (subgroup != null) H5G.close(subgroup);
            }
        }


        /// <summary>
        /// Unless recurse_only is set, first writes vardata's own independent data as trace
        /// subgroup index, or a generated item when it has none. index is shared by ref across the
        /// recursion, so nested calls and their siblings each take the next free name in group.
        /// </summary>
        private void AddMultidimensionalIndependentData(H5GroupId group, BVMultidimensionalDataReadOnly vardata, ref Int32 index, bool recurse_only)
        {
            H5GroupId subgroup = null;
            bool using_a_virtual_cell_group = false;

            try
            {
                if (!recurse_only)
                {
                    if (vardata.IndependentData != null)
                    {
                        AddDataToTraceGroup(group, vardata.IndependentData, index++);
                    } else
                    {
                        // Without its own independent data, a one-item bundle from
                        // CreateDataItem(0, 1, n) is written. n is the sub-element count when
                        // multidimensional, or else the dependent element count.
                        BVDataBundle dbundle = new BVDataBundle();
                        BVDataItem nobutsafe = null;
                        if (vardata.IsMultiDimensional)
                            nobutsafe = BVDataItem.CreateDataItem(0, 1, (long)vardata.MultidimensionalData.Length);
                        else
                            nobutsafe = BVDataItem.CreateDataItem(0, 1, vardata.DependentData.GetData().NumElements);


                        dbundle.Add(nobutsafe);
                        AddDataToTraceGroup(group, dbundle, index++);
                    }
                }

                if (vardata.IsMultiDimensional)
                {
                    // Loop through checking to see if any element has an independent and if so, whether all elements are the same independent data.

                    bool can_we_just_store_one_copy = true;
                    // Compares each adjacent pair, and any difference clears the flag. Two null
                    // independents count as equal only when they would generate the same item: the
                    // same multidimensionality and the same dependent element count or sub-element
                    // count. Two non-null ones must pass EqualsOtherData.
                    for (long i = 1; i < vardata.MultidimensionalData.Length; i++)
                    {
                        BVMultidimensionalDataReadOnly var_element1 = vardata.MultidimensionalData[i - 1];
                        BVMultidimensionalDataReadOnly var_element2 = vardata.MultidimensionalData[i];

                        BVDataBundle ind_element1 = var_element1.IndependentData;
                        BVDataBundle ind_element2 = var_element2.IndependentData;

                        if ((ind_element1 == null) && (ind_element2 != null))
                        {
                            can_we_just_store_one_copy = false;
                            break;
                        }
                        else if ((ind_element2 == null) && (ind_element1 != null))
                        {
                            can_we_just_store_one_copy = false;
                            break;
                        }
                        else if ((ind_element1 == null) && (ind_element2 == null))
                        {
                            if (var_element1.IsMultiDimensional != var_element2.IsMultiDimensional)
                            {
                                can_we_just_store_one_copy = false;
                                break;
                            }
                            else if (!var_element1.IsMultiDimensional)
                            {
                                if (var_element1.DependentData.GetData().NumElements != var_element2.DependentData.GetData().NumElements)
                                {
                                    can_we_just_store_one_copy = false;
                                    break;
                                }
                            }
                            else if (var_element1.MultidimensionalData.Length != var_element2.MultidimensionalData.Length)
                            {
                                can_we_just_store_one_copy = false;
                                break;
                            }
                        }
                        else if (!ind_element1.GetData().EqualsOtherData(ind_element2.GetData()))
                        {
                            can_we_just_store_one_copy = false;
                            break;
                        }
                    }

                    // Example: index is 0, and vardata has its own independent data plus three 1-D
                    // elements with no independent data and 100 dependent values each. The own
                    // data becomes subgroup "0" and the shared copy built from element 0 becomes
                    // "1", leaving index at 2. The recursive calls below then write nothing, since
                    // their elements are not multidimensional.
                    if (can_we_just_store_one_copy)
                    {
                        if (vardata.MultidimensionalData[0].IndependentData != null)
                        {
                            AddDataToTraceGroup(group, vardata.MultidimensionalData[0].IndependentData, index++);
                        } else
                        {
                            BVDataBundle dbundle = new BVDataBundle();
                            BVDataItem nobutsafe = null;
                            if (vardata.MultidimensionalData[0].IsMultiDimensional)
                                nobutsafe = BVDataItem.CreateDataItem(0, 1, (long)vardata.MultidimensionalData[0].MultidimensionalData.Length);
                            else
                                nobutsafe = BVDataItem.CreateDataItem(0, 1, vardata.MultidimensionalData[0].DependentData.GetData().NumElements);

                            dbundle.Add(nobutsafe);
                            AddDataToTraceGroup(group, dbundle, index++);
                        }

                        using_a_virtual_cell_group = true;
                    } else
                    {
                        // Differing elements go to a root-level "CellGroup<n>" with one dataset
                        // per element. group gets a reference dataset named after the current
                        // index, which then advances just as a trace subgroup would.
                        CreateIndependentCellGroup(group, vardata, "CellGroup" + _cell_group_index.ToString(), index.ToString());
                        _cell_group_index++;
                        index++;
                        using_a_virtual_cell_group = true;
                    }

                    // Each element is visited with recurse_only true because its own independent
                    // data is already covered by the shared copy or the cell group. Only its
                    // sub-elements are processed further.
                    foreach (BVMultidimensionalDataReadOnly independent_data in vardata.MultidimensionalData)
                    {
                        AddMultidimensionalIndependentData(group, independent_data, ref index, using_a_virtual_cell_group);
                    }
                }
            }
            finally
            {
                if (subgroup != null) H5G.close(subgroup);
            }
        }


        /// <summary>
        /// Writes every non-multidimensional leaf of vardata, depth first, as
        /// "Data&lt;start_index&gt;" with any timestamp and unit metadata, incrementing start_index
        /// per leaf. Nested calls share that counter and write into the root call's group.
        /// </summary>
        private void AddMultidimensionalDependentData(H5GroupId group, BVMultidimensionalDataReadOnly vardata, ref Int32 start_index, bool root_level_call)
        {
            H5GroupId subgroup = null;
            H5GroupId owner    = null;
            H5DataSetId dataset = null;
            H5DataSpaceId dataspace = null;
            H5DataTypeId datatype = null;

            try
            {
                // Only the root call creates "MultiDimData<n>" at file root and advances
                // _data_group_index. A nested call is handed that group and writes its leaves
                // there.
                if (root_level_call)
                {
                    subgroup = H5G.create(_file, "MultiDimData" + _data_group_index);
                    _data_group_index++;
                }

                foreach (BVMultidimensionalDataReadOnly element in vardata.MultidimensionalData)
                {
                    if (element.IsMultiDimensional)
                        AddMultidimensionalDependentData(subgroup ?? group, element, ref start_index, false);
                    else
                        AddDataToExplicitGroup(subgroup ?? group, element.DependentData, start_index++);
                }

                // Example: two 1-D elements followed by one element with two 1-D sub-elements give
                // leaves Data0 to Data3 and a start_index of 4, so four references are built.
                // Names are rebuilt from 0, which matches because Export starts the counter at 0.
                if (root_level_call)
                {
                    // Write a dataset that links all the dependent data

                    ObjectReference[] references = new ObjectReference[start_index];
                    for (Int32 i = 0; i < start_index; i++)
                    {
                        String name = "Data" + i;
                        references[i] = H5R.createObjectReference(subgroup, name);
                    }

                    // Group "0" under the passed group is the explicit entry point. It holds the
                    // reference dataset "Data" pointing into the root-level MultiDimData group.
                    owner = H5G.create(group, "0");
                    HDF5InterfaceHelper.AddStringAttribute(owner, "IviSchema", "IviExplicit");
                    HDF5InterfaceHelper.AddStringAttribute(owner, "IviSchemaVersion", "1.0.0");

                    datatype = H5T.copy(H5T.H5Type.STD_REF_OBJ);
                    dataspace = H5S.create_simple(1, new long[1] { start_index });
                    dataset = H5D.create(owner, "Data", datatype, dataspace);
                    H5Array<ObjectReference> array = new H5Array<ObjectReference>(references);
                    H5D.write(dataset, datatype, array);
                }
            } finally
            {
                if (owner != null) H5G.close(owner);
                if (dataspace != null) H5S.close(dataspace);
                if (datatype != null) H5T.close(datatype);
                if (subgroup != null) H5G.close(subgroup);
                if (dataset != null) H5D.close(dataset);
            }
        }

        /// <summary>
        /// Creates a trace group named after the variable under Data_Group. Plain dependent data
        /// goes to "Dependent"; multidimensional data goes to "MultidimensionalData", which holds
        /// references into a root-level MultiDimData group. Independent data is written only when
        /// the variable has its own independent bundle.
        /// </summary>
        public override void Export(String name, BVMultidimensionalDataReadOnly vardata)
        {
            H5GroupId trace_group = null, independent = null, dependent = null, multi_dim_group = null;
            try
            {

                // Step 1: You're standing in a trace_group that already exists

                trace_group = H5G.create(_top_group, name);

                // Step 2: Add some information about trace_group
                HDF5InterfaceHelper.AddStringAttribute(trace_group, "IviSchema", "IviTrace");
                HDF5InterfaceHelper.AddStringAttribute(trace_group, "IviSchemaVersion", "1.0.0");

                // Step 3: Add a dependent group
                dependent = H5G.create(trace_group, "Dependent");

                // Step 4: Is it multidimensional?
                if (vardata.IsMultiDimensional)
                {
                    // Multidimensional dependent data goes under "MultidimensionalData" in the
                    // trace group, not under the trace's "Dependent" group.
                    multi_dim_group = H5G.create(trace_group, "MultidimensionalData");

                    Int32 index = 0;
                    // On this path, the "Dependent" group created above stays empty.
                    AddMultidimensionalDependentData(multi_dim_group, vardata, ref index, true);

                }
                else
                {
                    // Plain dependent data becomes subgroup "0" of "Dependent".
                    AddDataToTraceGroup(dependent, vardata.DependentData, 0);
                }

                // Step 5: Add a independent group
                if (vardata.IndependentData != null)
                {
                    independent = H5G.create(trace_group, "Independent");
                    // The index starts at 0 for each variable, so the subgroup names inside
                    // "Independent" restart per trace, unlike the root-level group counters.
                    Int32 index = 0;

                    // For multidimensional data, the variable's own bundle becomes "0" and the
                    // element independents follow, as laid out by
                    // AddMultidimensionalIndependentData.
                    if (vardata.IsMultiDimensional)
                        AddMultidimensionalIndependentData(independent, vardata, ref index, false);
                    else
                        AddDataToTraceGroup(independent, vardata.IndependentData, 0);
                }
            } finally
            {
                // Every group opened above is closed, even when a write throws. Groups never
                // created stay null and are skipped.
                if (multi_dim_group != null) H5G.close(multi_dim_group);
                if (trace_group != null) H5G.close(trace_group);
                if (dependent != null) H5G.close(dependent);
                if (independent != null) H5G.close(independent);
            }
        }

        #endregion
    }
}
