/*
 * Extension methods on ArgMap that write typed values (names, paths, flags, handles, arrays,
 * exceptions) under fixed string keys and read them back with matching getters. Scalars go under a
 * single key. Collections become an ArgList or ArgMap of per-item sub-maps. Handles, bundles and
 * other structured types write and read themselves through their own AddToArgMap and
 * FromArgMap-style code. Each Add method pairs with a Get method that uses the same key, so a key
 * or encoding change must be made to both. When a key is absent, getters return a fixed default,
 * null or an empty array, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.BenchVue.Common.Resources;
using Keysight.CommunicationsFabric.Protocol;


namespace Keysight.BenchVue.DataManagerShared
{
    internal static class ArgMapExtensions
    {
        /// <summary>
        /// Every getter finds its value by one of these strings, so changing a string breaks any
        /// reader or writer still using the old one.
        /// </summary>
        const string MultiDimArrayKey = "BVMultiDimensionalArray";
        const string _export_layout_document_string = "BVExportDocumentLayout";
        const string name_string = "BVName";
        const string path_string = "BVPath";
        const string data_buffer_size_string = "BVBufferSize";
        const string data_buffer_type_string = "BVDataType";
        const string new_service_name_string = "BVNewServiceName";
        const string append_string = "BVAppend";
        const string thread_id_string = "BVThreadId";
        const string process_id_string = "BVProcessId";
        const string dm_process_id_string = "BVDmProcessId";
        const string is_multidimensional_string = "BVIsMultidimensional";
        const string num_multidimensional_items_string = "BVNumMultidimensionalItems";
        const string has_dependent_data_string = "BVHasDependentData";
        const string has_independent_data_string = "BVHasIndependentData";
        const string expression_string = "BVExpression";
        const string name_list_string = "BVNameList";
        const string file_export_type_string = "BVFileExportType";
        const string dataset_existence_string = "BVDatasetExists";
        const string dataset_event_string = "BVDatasetEvent";
        static readonly string dataset_info_list_string = "BVDatasetInfoList";
        static readonly string percent_complete_string = "BVPercentComplete";
        static readonly string message_text_string = "BVMessageText";
        private const string multiple_update_data_string = "BVMultipleUpdateData";
        static readonly string data_is_constant_string = "BVDataIsConstantSize";
        static readonly string allow_data_to_spool_to_disk_after_datalog_write_string = "BVAllowDataToSpoolAfterDatalogSaved";
        static readonly string use_single_memory_buffer_string = "BVUseSingleMemoryBuffer";
        static readonly string check_memory_only_string = "BVCheckInMemoryOnly";
        static readonly string get_data_only_string = "BVGetDataOnly";
        private static readonly string drive_root_string = "BVDriveRootName";
        private static readonly string drive_free_bytes_string = "BVDriveFreeBytes";
        static readonly string publish_var_updates_string = "BVPublishVarUpdates";
        static readonly string max_items_to_return_string = "BVMaxItemsToReturn";
        static readonly string variable_visibility_flag_string = "BVVariableVisibilityFlag";
        static readonly string dataset_copy_source_dataset_handle = "BVDatasetCopySourceDatasetHandle";
        static readonly string dataset_copy_destination_dataset_handle = "BVDatasetCopyDestinationDatasetHandle";

        static readonly string thread_language = "BVThreadLanguage";

        static readonly string exception_string = "BVException";
        static readonly string exception_number_string = "BVExceptionNumber";
        static readonly string exception_message_string = "BVExceptionMessage";
        static readonly string exception_stack_string = "BVExceptionStack";

        static readonly string data_string = "BVData";
        static readonly string data_name_string = "BVDataName";
        static readonly string data_array_string = "BVDataHandleArray";
        static readonly string data_creation_request_array_string = "BVDataCreationRequestArray";
        static readonly string var_name_string = "BVVarName";
        static readonly string var_creation_request_array_string = "BVVariableCreationRequestArray";
        static readonly string _var_info_collection_string = "BVVarInfoCollection";
        static readonly string _expression_info_collection_string = "BVExpressionInfoCollection";

        #region Visualization Extensions

        /// <summary>
        /// The value writes its own entries straight into p, so two values added to the same map
        /// would share keys; AddVarDataArray avoids that by giving each item its own sub-map.
        /// </summary>
        internal static void AddVarData(this ArgMap p, BVMultidimensionalDataReadOnly d)
        {
            d.AddToArgMap(p);
        }

        internal static BVMultidimensionalDataReadOnly GetVarData(this ArgMap p)
        {
            return BVMultidimensionalDataReadOnly.GetFromArgMap(p);
        }

        /// <summary>
        /// Each item is written into a fresh sub-map and appended in array order, so item k ends up
        /// at list position k. GetVarDataArray reads the list back in the same order.
        /// </summary>
        internal static void AddVarDataArray(this ArgMap p, BVMultidimensionalDataReadOnly[] d)
        {
            ArgList multiDimDataList = new ArgList();
            long keyIndex = 0;
            foreach(BVMultidimensionalDataReadOnly dataItem in d)
            {
                ArgMap subMap = new ArgMap();
                // The array is read through a running index that moves in step with the foreach,
                // so the sub-maps come out in the same order as d.
                subMap.AddVarData(d[keyIndex++]);
                multiDimDataList.Add(subMap);
            }

            p.Add(MultiDimArrayKey, multiDimDataList);
        }

        internal static BVMultidimensionalDataReadOnly[] GetVarDataArray(this ArgMap p)
        {
            // Reads back what AddVarDataArray wrote: one sub-map per item. Null when none was sent.
            ArgList multiDimDataList = p.GetArgList(MultiDimArrayKey, null);
            if (multiDimDataList == null)
                return null;
            return multiDimDataList.Cast<ArgMap>().Select(m => m.GetVarData()).ToArray();
        }

        internal static void AddVarArray(this ArgMap p, BVVarArray v)
        {
            v.AddToArgMap(p);
        }

        /// <summary>
        /// Returns null when the map has no BVVarArray entry. The check uses the key the class
        /// reports for itself, so a map without it is never passed to the BVVarArray constructor.
        /// </summary>
        internal static BVVarArray GetVarArray(this ArgMap p)
        {
            if (!p.ContainsKey(BVBundleItem.ArgMapKeyForClass(typeof(BVVarArray))))
                return null;

            return new BVVarArray(p);
        }
#endregion

        /// <summary>
        /// The document is stored as a nested map under a single key. GetExportLayoutDocument
        /// rebuilds it from that map.
        /// </summary>
        internal static void AddExportLayoutDocument(this ArgMap p, BVDocument doc)
        {
            p[_export_layout_document_string] = doc.ToArgMap();
        }

        /// <summary>
        /// Returns null when the key is absent. Otherwise LayoutElement.CreateInstance rebuilds the
        /// element from the nested map, and the result is cast to BVDocument.
        /// </summary>
        internal static BVDocument GetExportLayoutDocument(this ArgMap p)
        {
            BVDocument doc = null;

            if (p.ContainsKey(_export_layout_document_string))
            {
                doc = (BVDocument)LayoutElement.CreateInstance(p[_export_layout_document_string] as ArgMap);
            }

            return doc;
        }

        /// <summary>
        /// Source and destination each go into their own sub-map under their own key, so the two
        /// handles never share one map even though both are written through AddDatasetHandle.
        /// </summary>
        internal static void AddDatasetCopySourceDatasetHandle(this ArgMap p, DatasetHandle datasetHandle)
        {
            ArgMap subMap = new ArgMap();
            subMap.AddDatasetHandle(datasetHandle);

            p[dataset_copy_source_dataset_handle] = subMap;
        }

        /// <summary>
        /// Reads the nested map written by AddDatasetCopySourceDatasetHandle and rebuilds the
        /// handle from it.
        /// </summary>
        internal static DatasetHandle GetDatasetCopySourceDatasetHandle(this ArgMap p)
        {
            return (p[dataset_copy_source_dataset_handle] as ArgMap).GetDatasetHandle();
        }

        internal static void AddDatasetCopyDestinationDatasetHandle(this ArgMap p, DatasetHandle datasetHandle)
        {
            ArgMap subMap = new ArgMap();
            subMap.AddDatasetHandle(datasetHandle);

            p[dataset_copy_destination_dataset_handle] = subMap;
        }

        /// <summary>
        /// The destination counterpart of GetDatasetCopySourceDatasetHandle, read from its own
        /// nested map.
        /// </summary>
        internal static DatasetHandle GetDatasetCopyDestinationDatasetHandle(this ArgMap p)
        {
            return (p[dataset_copy_destination_dataset_handle] as ArgMap).GetDatasetHandle();
        }

        internal static void AddDataBundle(this ArgMap p, BVDataBundle data)
        {
            data.AddToArgMap(p);
        }

        internal static BVDataBundle GetDataBundle(this ArgMap p)
        {
            return BVDataBundle.GetFromArgMap(p);
        }

        internal static void AddName(this ArgMap p, string name)
        {
            p.Put(name_string, name);
        }

        internal static string GetName(this ArgMap p)
        {
            return p.GetString(name_string);
        }

        internal static void AddPath(this ArgMap p, String path)
        {
            p.Put(path_string, path);
        }

        internal static String GetPath(this ArgMap p)
        {
            return p.GetString(path_string);
        }

        internal static void AddDataBufferSize(this ArgMap p, long size)
        {
            p.Put(data_buffer_size_string, size);
        }

        /// <summary>
        /// Returns 0 when no size was stored.
        /// </summary>
        internal static long GetDataBufferSize(this ArgMap p)
        {
            return p.GetLong(data_buffer_size_string, 0);
        }

        /// <summary>
        /// Stores the type's full name as text, for example "System.Double", so it can cross the
        /// map as a plain string.
        /// </summary>
        internal static void AddDataType(this ArgMap p, Type t)
        {
            p.Put(data_buffer_type_string, t.ToString());
        }

        /// <summary>
        /// Turns the stored name back into a Type. Type.GetType returns null for a name it cannot
        /// resolve, such as a type from an assembly that a plain full name does not locate. It
        /// throws when given null, for example when the key is absent or holds a non-string. The
        /// catch turns that case into a null result too.
        /// </summary>
        internal static Type GetDataType(this ArgMap p)
        {
            Type t = null;
            string s = p.Get(data_buffer_type_string) as string;
            try
            {
                t = Type.GetType(s);
            }
            catch
            {  
                t = null;
            }

            return t;
        }

        internal static void AddNewServiceName(this ArgMap p, string name)
        {
            p.Put(new_service_name_string, name);
        }

        internal static string GetNewServiceName(this ArgMap p)
        {
            // Returns null rather than throwing when no new service name was sent.
            return p.GetString(new_service_name_string, null);
        }

        internal static void AddAppendOption(this ArgMap p, bool append)
        {
            p.Put(append_string, append);
        }

        internal static bool GetAppendOption(this ArgMap p)
        {
            // An absent flag reads as false, so a sender that omits it gets non-append behaviour.
            return p.GetBool(append_string, false);
        }

        internal static bool GetDataOnlyOption(this ArgMap p)
        {
            return p.GetBool(get_data_only_string, false);
        }

        /// <summary>
        /// Writes the get-data-only flag that GetDataOnlyOption reads; an absent flag reads as
        /// false.
        /// </summary>
        internal static void AddDataOnlyOption(this ArgMap p, bool append)
        {
            p.Put(get_data_only_string, append);
        }

        internal static void AddThreadID(this ArgMap p, int id)
        {
            p.Put(thread_id_string, id);
        }

        internal static int GetThreadID(this ArgMap p)
        {
            return p.GetInt(thread_id_string, 0);
        }

        /// <summary>
        /// Writes this process's id under the same key as AddProcessID, so GetProcessId reads
        /// either one.
        /// </summary>
        internal static void AddCurrentProcessID(this ArgMap p)
        {
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            p.Put(process_id_string, pid);
        }

        internal static void AddProcessID(this ArgMap p, int id)
        {
            p.Put(process_id_string, id);
        }

        /// <summary>
        /// The data manager's process id has its own key, separate from the process id key, so both
        /// can travel in one map.
        /// </summary>
        internal static void AddDmProcessID(this ArgMap p, int id)
        {
            p.Put(dm_process_id_string, id);
        }

        /// <summary>
        /// Returns 0 when no process id was sent.
        /// </summary>
        internal static int GetProcessId(this ArgMap p)
        {
            return p.GetInt(process_id_string, 0);
        }

        internal static int GetDmProcessId(this ArgMap p)
        {
            return p.GetInt(dm_process_id_string, 0);
        }

        internal static void AddMaxItems(this ArgMap p, int items)
        {
            p.Add(max_items_to_return_string, items);
        }

        internal static int GetMaxItems(this ArgMap p)
        {
            // An absent limit reads as int.MaxValue, which callers get as no practical cap on the
            // item count.
            return p.GetInt(max_items_to_return_string, int.MaxValue);
        }
        internal static void AddIsMultidimensional(this ArgMap p, bool isMultidimensional)
        {
            p.Put(is_multidimensional_string, isMultidimensional);
        }

        internal static bool GetIsMultidimensional(this ArgMap p)
        {
            return p.GetBool(is_multidimensional_string, false);
        }

        internal static void AddNumMultidimensionalItems(this ArgMap p, int num)
        {
            p.Put(num_multidimensional_items_string, num);
        }

        internal static int GetNumMultidimensionalItems(this ArgMap p)
        {
            // Returns 0 when the item count was not sent.
            return p.GetInt(num_multidimensional_items_string, 0);
        }

        internal static void AddHasDependentData(this ArgMap p, bool has_it)
        {
            p.Put(has_dependent_data_string, has_it);
        }

        internal static bool GetHasDependentData(this ArgMap p)
        {
            return p.GetBool(has_dependent_data_string, false);
        }

        internal static void AddHasIndependentData(this ArgMap p, bool has_it)
        {
            p.Put(has_independent_data_string, has_it);
        }

        internal static bool GetHasIndependentData(this ArgMap p)
        {
            return p.GetBool(has_independent_data_string, false);
        }

        internal static void AddPublishVarUpdatesOption(this ArgMap p, bool publish)
        {
            p.Put(publish_var_updates_string, publish);
        }

        internal static bool GetPublishVarUpdatesOption(this ArgMap p)
        {
            return p.GetBool(publish_var_updates_string, false);
        }

        internal static void AddExpression(this ArgMap p, string expression)
        {
            p.Put(expression_string, expression);
        }

        internal static string GetExpression(this ArgMap p)
        {
            return p.GetString(expression_string, null);
        }
        
        /// <summary>
        /// Each name is wrapped in its own sub-map under the name key. GetNameList reads it back
        /// with GetName, keeping the list order.
        /// </summary>
        internal static void AddNameList(this ArgMap p, List<string> s)
        {
            ArgList namelist = new ArgList(s.Count());
            foreach (string item in s)
            {
                ArgMap mapp = new ArgMap();
                mapp.AddName(item);
                namelist.Add(mapp);
            }

            p.Put(name_list_string, namelist);

        }

        /// <summary>
        /// Does the same as the List overload; a List&lt;string&gt; argument binds to that
        /// overload. The capacity comes from the Count property rather than LINQ.
        /// </summary>
        internal static void AddNameList(this ArgMap p, ICollection<string> s)
        {
            ArgList namelist = new ArgList(s.Count);
            foreach (string item in s)
            {
                ArgMap mapp = new ArgMap();
                mapp.AddName(item);
                namelist.Add(mapp);
            }

            p.Put(name_list_string, namelist);

        }

        /// <summary>
        /// Returns null when no list was sent and an empty list when one was sent empty, so callers
        /// can tell the two apart. Each entry must be an ArgMap, because the foreach casts it.
        /// </summary>
        internal static List<string> GetNameList(this ArgMap p)
        {
            ArgList list = p.GetArgList(name_list_string, null);
            if (list == null)
                return null;
            List<string> retVal = new List<string>(list.Count);
            foreach (ArgMap map in list)
                retVal.Add(map.GetName());
            return retVal;
        }

        /// <summary>
        /// The export type is stored as a short. The handles go under the data handle array key,
        /// where null handles are dropped.
        /// </summary>
        internal static void AddFileExportData(this ArgMap p, DataHandle[] data, FileExportTypeEnum type)
        {
            p.Add(file_export_type_string, (short)type);
            p.AddDataHandleArray(data);
        }

        /// <summary>
        /// A missing key yields -1, which is narrowed to short and cast to the enum. The result is
        /// then the enum value -1, not one of the stored types.
        /// </summary>
        internal static FileExportTypeEnum GetFileExportType(this ArgMap p)
        {
            return (FileExportTypeEnum)(short)p.GetInt(file_export_type_string, -1);
        }


        /// <summary>
        /// The variable form wraps the handles in a BVVarArray that writes its own entries into p;
        /// GetVarArray reads them back.
        /// </summary>
        internal static void AddFileExportData(this ArgMap p, VarHandle[] vars, FileExportTypeEnum type)
        {
            p.Add(file_export_type_string, (short)type);
            new BVVarArray(vars).AddToArgMap(p);
        }


        internal static void AddFileExportType(this ArgMap p, FileExportTypeEnum type)
        {
            p.Add(file_export_type_string, (short)type);
        }

        internal static void AddDatasetExistence(this ArgMap p, bool exists)
        {
            p.Add(dataset_existence_string, exists);
        }

        internal static bool GetDatasetExistence(this ArgMap p)
        {
            return p.GetBool(dataset_existence_string, false);
        }

        /// <summary>
        /// Uses a literal key rather than one of the named constants, so the getter below must keep
        /// the same spelling.
        /// </summary>
        internal static void AddDatamanagerBusyStatus(this ArgMap p, bool is_busy)
        {
            p.Add("DataManagerBusy", is_busy);
        }

        internal static bool GetDatamanagerBusyStatus(this ArgMap p)
        {            
            return p.GetBool("DataManagerBusy");
        }

        /// <summary>
        /// The action is narrowed to short before storing; GetDatasetEvent relies on that.
        /// </summary>
        internal static void AddDatasetEvent(this ArgMap p, DatasetActionEnum e)
        {
            short s = (short)e;
            p.Add(dataset_event_string, s);
        }

        /// <summary>
        /// Unboxes the stored object directly as short, so the value must arrive boxed as a short,
        /// as AddDatasetEvent stores it. A boxed int would throw an invalid cast.
        /// </summary>
        internal static DatasetActionEnum GetDatasetEvent(this ArgMap p)
        {
            return (DatasetActionEnum)(short)p.Get(dataset_event_string);
        }

        internal static void AddDataConstantSizeFlag(this ArgMap p, bool is_constant)
        {
            p.Add(data_is_constant_string, is_constant);
        }

        internal static bool GetDataIsConstant(this ArgMap p)
        {
            return p.GetBool(data_is_constant_string, false);
        }

        internal static void AddAllowDataToSpoolAfterSave(this ArgMap p, bool allow)
        {
            p.Add(allow_data_to_spool_to_disk_after_datalog_write_string, allow);
        }

        internal static bool GetAllowDataToSpoolAfterSave(this ArgMap p)
        {
            return p.GetBool(allow_data_to_spool_to_disk_after_datalog_write_string, false);
        }

        internal static void AddUseSingleMemoryBufferOption(this ArgMap p, bool allow)
        {
            p.Add(use_single_memory_buffer_string, allow);
        }

        internal static bool GetUseSingleMemoryBufferOption(this ArgMap p)
        {
            // Unlike most flags here, an absent value reads as true, so single-buffer mode is on
            // unless a sender turns it off.
            return p.GetBool(use_single_memory_buffer_string, true);
        }

        internal static void AddVariableVisibilityFlag(this ArgMap p, bool visible)
        {
            p.Add(variable_visibility_flag_string, visible);
        }

        internal static bool GetVariableVisibilityFlag(this ArgMap p)
        {
            // An absent flag also reads as true, so variables count as visible by default.
            return p.GetBool(variable_visibility_flag_string, true);
        }


        /// <summary>
        /// Each entry becomes a sub-map holding the dataset handle, the owning process id and the
        /// owning data manager process id. GetDatasetInfo reads them back in the same order.
        /// </summary>
        internal static void AddDatasetInfo(this ArgMap p, DatasetInfoStruct[] info)
        {
            ArgList argList = new ArgList(info.Count());
            foreach (DatasetInfoStruct infoItem in info)
            {
                ArgMap subMap = new ArgMap();
                subMap.AddDatasetHandle(infoItem.handle);
                // Writes the process id with the raw key instead of AddProcessID; GetDatasetInfo
                // reads it back with that same key.
                subMap.Add(process_id_string, infoItem.owningProcessId);
                subMap.AddDmProcessID(infoItem.owningDataManagerProcessId);
                argList.Add(subMap);
            }


            p.Add(dataset_info_list_string, argList);
        }

        /// <summary>
        /// Every entry is rebuilt into a DatasetInfoStruct in list order. The process ids are read
        /// without a default, so each sub-map is expected to carry both.
        /// </summary>
        internal static DatasetInfoStruct[] GetDatasetInfo(this ArgMap p)
        {
            ArgList infoList = p.GetArgList(dataset_info_list_string);
            List<DatasetInfoStruct> info = new List<DatasetInfoStruct>();

            foreach (ArgMap infoItem in infoList)
            {
                DatasetHandle datasetHandle = infoItem.GetDatasetHandle();
                int owningProcessId = infoItem.GetInt(process_id_string);
                int dataManagerProcessId = infoItem.GetInt(dm_process_id_string);
                info.Add(new DatasetInfoStruct(datasetHandle, owningProcessId, dataManagerProcessId));
            }

            return info.ToArray();
        }

        internal static void AddPercentComplete(this ArgMap p, int pct)
        {
            p.Add(percent_complete_string, pct);
        }

        internal static int GetPercentComplete(this ArgMap p)
        {
            // An absent value reads as 100, so a message without progress counts as complete.
            return p.GetInt(percent_complete_string, 100);
        }

        internal static void AddCheckInMemoryOnlyFlag(this ArgMap p, bool flag)
        {
            p.Add(check_memory_only_string, flag);
        }

        internal static bool GetCheckInMemoryOnlyFlag(this ArgMap p)
        {
            return p.GetBool(check_memory_only_string, false);
        }

        internal static void AddMessageText(this ArgMap p, string msg)
        {
            p.Add(message_text_string, msg);
        }

        internal static string GetMessageText(this ArgMap p)
        {
            return p.GetString(message_text_string);
        }

        internal static void AddDriveName(this ArgMap p, string msg)
        {
            p.Add(drive_root_string, msg);
        }

        internal static string GetDriveName(this ArgMap p)
        {
            return p.GetString(drive_root_string);
        }

        internal static void AddDriveFreeBytes(this ArgMap p, long pct)
        {
            p.Add(drive_free_bytes_string, pct);
        }

        internal static long GetDriveFreeBytes(this ArgMap p)
        {
            // Returns 0 when the free-byte count was not sent.
            return p.GetLong(drive_free_bytes_string, 0);
        }

        /// <summary>
        /// Entries are stored under the keys "0", "1", "2" and so on in dictionary enumeration
        /// order. Each sub-map holds one handle and its bundle. GetMultipleUpdateData depends on
        /// that unbroken numbering.
        /// </summary>
        internal static void AddMultipleUpdateData(this ArgMap p, System.Collections.Generic.Dictionary<DataHandle, BVDataBundle> data)
        {
            ArgMap multiMap = new ArgMap();
            int i = 0;
            foreach(System.Collections.Generic.KeyValuePair<DataHandle, BVDataBundle> item in data)
            {
                ArgMap subMap = new ArgMap();
                subMap.AddDataHandle(item.Key);
                subMap.AddDataBundle(item.Value);
                multiMap.Add(i.ToString(), subMap);
                i++;
            }

            p.Add(multiple_update_data_string, multiMap);
        }

        /// <summary>
        /// Reads sub-maps by counting up from "0" and stops at the first missing key. For three
        /// stored entries it reads "0", "1" and "2", finds nothing at "3" and returns three pairs.
        /// A gap in the numbering would end the read early.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<DataHandle, BVDataBundle> GetMultipleUpdateData(this ArgMap p)
        {
            System.Collections.Generic.Dictionary<DataHandle, BVDataBundle> toReturn = new System.Collections.Generic.Dictionary<DataHandle, BVDataBundle>();
            ArgMap multiMap = p.GetArgMap(multiple_update_data_string);
            int i = 0;
            ArgMap subMap = null;
            do
            {
                subMap = multiMap.GetArgMap(i.ToString(), null);
                if (subMap != null)
                    toReturn.Add(subMap.GetDataHandle(), subMap.GetDataBundle());
                i++;
            }
            while (subMap != null);

            return toReturn;
        }

        internal static void AddDatasetContents(this ArgMap p, DatasetContents contents)
        {
            contents.AddToArgMap(p);
        }

        /// <summary>
        /// Any exception thrown while building DatasetContents from the map is swallowed, and the
        /// result is null. Callers must handle null and cannot tell which key was wrong.
        /// </summary>
        public static DatasetContents GetDatasetContents(this ArgMap p)
        {
            DatasetContents contents = null;
            
            try
            {
                contents = new DatasetContents(p);
            }
            catch
            {
                contents = null;
            }

            return contents;
        }

        /// <summary>
        /// The language is stored as an int; GetLanguage casts it back, treating an absent value as
        /// 0.
        /// </summary>
        internal static void AddLanguage(this ArgMap p, enumLanguages lang)
        {
            int l = (int)lang;
            p.Add(thread_language, l);
        }

        internal static enumLanguages GetLanguage(this ArgMap p)
        {
            return (enumLanguages)p.GetInt(thread_language, 0);
        }

        /// <summary>
        /// The error number is narrowed to short and then widened to int for storage. The message
        /// and stack trace go in as strings, all inside one sub-map under the exception key.
        /// </summary>
        internal static void AddException(this ArgMap p, DataManagerException e)
        {
            ArgMap sub = new ArgMap();
            sub.Add(exception_number_string, (int)(short)e.ErrorNumber);
            sub.Add(exception_message_string, e.Message);
            sub.Add(exception_stack_string, e.StackTrace);

            p.Put(exception_string, sub);
        }

        /// <summary>
        /// Returns null when no exception sub-map is present. Otherwise it builds a new
        /// DataManagerException from the stored number, message and stack text, so the stack it
        /// carries is the sender's text, not a live trace.
        /// </summary>
        internal static DataManagerException GetException(this ArgMap p)
        {
            ArgMap sub = (ArgMap)p.Get(exception_string, null);
            if (sub == null)
                return null;

            DataManagerException e = new DataManagerException((DataManagerException.ErrorNumberEnum) (short) sub.GetInt(exception_number_string),
                sub.GetString(exception_message_string), sub.GetString(exception_stack_string));
            return e;
        }
        /// <summary>
        /// Checks only whether the exception key is present, so it agrees with GetException
        /// returning non-null.
        /// </summary>
        internal static bool ContainsError(this ArgMap p)
        {
            return p.Contains(exception_string);
        }

        internal static void AddDataHandle(this ArgMap p, DataHandle d)
        {
            d.AddToArgMap(p);
        }

        internal static DataHandle GetDataHandle(this ArgMap p)
        {
            return DataHandle.GetDataHandleFromArgmap(p);
        }

        /// <summary>
        /// Null handles are skipped, so the stored list can be shorter than the input. For three
        /// handles with one null, two sub-maps are written and GetDataHandleArray returns two.
        /// </summary>
        internal static void AddDataHandleArray(this ArgMap p, DataHandle[] da)
        {
            ArgList dataList = new ArgList(da.Length);
            foreach (DataHandle data in da)
            {
                // Both sides are cast to BVHandle so that the comparison uses that type's equality
                // operator.
                if ((BVHandle)data == (BVHandle)null)
                    continue;
                ArgMap subMap = new ArgMap();
                subMap.AddDataHandle(data);
                dataList.Add(subMap);
            }

            p.Add(data_array_string, dataList);
        }

        /// <summary>
        /// Returns null when no array was sent, and otherwise one handle per sub-map in stored
        /// order.
        /// </summary>
        internal static DataHandle[] GetDataHandleArray(this ArgMap p)
        {
            ArgList dataList = (ArgList)p.Get(data_array_string, null);
            if (dataList == null)
                return null;

            DataHandle[] da = new DataHandle[dataList.Count];
            int i = 0;
            foreach (ArgMap dataMap in dataList)
                da[i++] = dataMap.GetDataHandle();

            return da;
        }

        /// <summary>
        /// The name and value are written as a pair; RemoveData clears both keys, so they are not
        /// left half set.
        /// </summary>
        internal static void AddData(this ArgMap p, string name, object data)
        {
            p.Put(data_name_string, name);
            p.Put(data_string, data);
        }

        internal static void RemoveData(this ArgMap p)
        {
            p.Remove(data_name_string);
            p.Remove(data_string);
        }

        internal static object GetData(this ArgMap p)
        {
            return p.Get(data_string);
        }

        internal static void AddDataName(this ArgMap p, string name)
        {
            p.Put(data_name_string, name);
        }

        /// <summary>
        /// The as cast yields null when the name is absent or is not a string.
        /// </summary>
        internal static string GetDataName(this ArgMap p)
        {
            return p.Get(data_name_string) as string;
        }

        /// <summary>
        /// Null requests are skipped, so GetDataCreationRequestArray can return fewer items than
        /// the list held.
        /// </summary>
        internal static void AddDataCreationRequestArray(this ArgMap p, List<DataCreationRequest> requestList)
        {
            ArgList list = new ArgList(requestList.Count);
            foreach (DataCreationRequest request in requestList)
            {
                if (request == null)
                    continue;
                list.Add(request.ToArgMap());
            }

            p.Add(data_creation_request_array_string, list);
        }

        /// <summary>
        /// Returns null when no list was sent. Each entry is cast to ArgMap and rebuilt by
        /// DataCreationRequest.FromArgMap in order.
        /// </summary>
        internal static DataCreationRequest[] GetDataCreationRequestArray(this ArgMap p)
        {
            ArgList requestList = (ArgList)p.Get(data_creation_request_array_string, null);
            if (requestList == null)
            {
                return null;
            }

            DataCreationRequest[] requests = new DataCreationRequest[requestList.Count];
            for (int i = 0; i < requestList.Count; i++)
            {
                ArgMap item = (ArgMap)requestList[i];
                requests[i] = DataCreationRequest.FromArgMap(item);
            }

            return requests;
        }

        internal static void AddDatasetHandle(this ArgMap p, DatasetHandle d)
        {
            d.AddToArgMap(p);
        }

        internal static DatasetHandle GetDatasetHandle(this ArgMap p)
        {
            return DatasetHandle.GetDatasetHandleFromArgmap(p);
        }

        internal static void AddVarHandle(this ArgMap p, VarHandle d)
        {
            d.AddToArgMap(p);
        }

        internal static VarHandle GetVarHandle(this ArgMap p)
        {
            return VarHandle.GetVarHandleFromArgmap(p);
        }
        
        internal static void AddVarName(this ArgMap p, string name)
        {
            p.Put(var_name_string, name);
        }

        internal static string GetVarName(this ArgMap p)
        {
            return p.Get(var_name_string) as string;
        }

        /// <summary>
        /// Null requests are dropped here too, so the read-back array may be shorter than the list.
        /// </summary>
        internal static void AddVariableCreationRequestArray(this ArgMap p, List<VariableCreationRequest> requestList)
        {
            ArgList list = new ArgList(requestList.Count);
            foreach (VariableCreationRequest request in requestList)
            {
                if (request == null)
                    continue;
                list.Add(request.ToArgMap());
            }

            p.Add(var_creation_request_array_string, list);
        }

        /// <summary>
        /// Returns null when no list was sent; otherwise each entry is rebuilt by
        /// VariableCreationRequest.FromArgMap in order.
        /// </summary>
        internal static VariableCreationRequest[] GetVariableCreationRequestArray(this ArgMap p)
        {
            ArgList requestList = (ArgList)p.Get(var_creation_request_array_string, null);
            if (requestList == null)
            {
                return null;
            }

            VariableCreationRequest[] requests = new VariableCreationRequest[requestList.Count];
            for (int i = 0; i < requestList.Count; i++)
            {
                ArgMap item = (ArgMap)requestList[i];
                requests[i] = VariableCreationRequest.FromArgMap(item);
            }

            return requests;
        }

        /// <summary>
        /// Each variable serialises itself to its own sub-map, and the list replaces whatever was
        /// under the key through the indexer.
        /// </summary>
        internal static void AddVarInfoArray(this ArgMap p, VariableInfo[] v)
        {
            ArgList argList = new ArgList();
            foreach (VariableInfo variableInfo in v)
            {
                argList.Add(variableInfo.ToArgMap());
            }

            p[_var_info_collection_string] = argList;
        }

        /// <summary>
        /// Returns an empty array, not null, when the key is absent, unlike the name and handle
        /// getters. Each entry goes to the VariableInfo constructor in order.
        /// </summary>
        internal static VariableInfo[] GetVarInfoArray(this ArgMap p)
        {
            if (p.ContainsKey(_var_info_collection_string))
            {
                ArgList argList = p[_var_info_collection_string] as ArgList;
                VariableInfo[] v = new VariableInfo[argList.Count];

                for (int i = 0; i < argList.Count; i++)
                {
                    ArgMap subMap = argList[i] as ArgMap;
                    v[i] = new VariableInfo(subMap);
                }

                return v;
            }

            return new VariableInfo[0];
        }

        /// <summary>
        /// Same layout as AddVarInfoArray, under the expression collection key.
        /// </summary>
        internal static void AddExpressionInfoArray(this ArgMap p, ExpressionInfo[] v)
        {
            ArgList argList = new ArgList();
            foreach (ExpressionInfo variableInfo in v)
            {
                argList.Add(variableInfo.ToArgMap());
            }

            p[_expression_info_collection_string] = argList;
        }

        /// <summary>
        /// As with GetVarInfoArray, an absent key yields an empty array, so callers need no null
        /// check.
        /// </summary>
        internal static ExpressionInfo[] GetExpressionInfoArray(this ArgMap p)
        {
            if (p.ContainsKey(_expression_info_collection_string))
            {
                ArgList argList = p[_expression_info_collection_string] as ArgList;
                ExpressionInfo[] expressionInfos = new ExpressionInfo[argList.Count];

                for (int i = 0; i < argList.Count; i++)
                {
                    ArgMap subMap = argList[i] as ArgMap;
                    expressionInfos[i] = new ExpressionInfo(subMap);
                }

                return expressionInfos;
            }

            return new ExpressionInfo[0];
        }


    }
}
