using System.Diagnostics;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// These strings are what travel between processes, so every peer has to use the same value.
    /// Some values differ from their constant names; for example, GetVariableCommand sends
    /// "GetVariableHandle". Always match on the value, never on the name.
    /// </summary>
    internal static class DataManagerKeys
    {
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes, which is one MiB per transfer buffer.
        /// </summary>
        internal const int DEFAULT_TRANSFER_BUFFER_SIZE = 1024 * 1024;

        /// <summary>
        /// This is the base name for the service. The per-process name appends the process id, so
        /// "BenchVueDataManager" and 4242 give "BenchVueDataManager4242".
        /// </summary>
        internal const string DataManagerServiceName = "BenchVueDataManager";

        // notifications
        // These notifications will be sent out the the DM publisher
        internal const string VariableUpdateNotification = "VariableUpdateNotification";
        /// <summary>
        /// The value is spelled "DatasetUpdateNotification", unlike the constant name.
        /// </summary>
        internal const string DatasetUpdateNotifiction = "DatasetUpdateNotification";
        internal const string DataManagerBusyNotification = "DataManagerBusy";

        // Commands
        internal const string CreateNewServiceCommand = "CreateNewService";
        /// <summary>
        /// These values keep the "Command" suffix, unlike most others here, so they can't be
        /// derived from the constant name.
        /// </summary>
        internal const string RegisterSlaveDataManagerCommand = "RegisterSlaveDataManagerCommand";
        internal const string GetRegisterSlaveDataManagerCommand = "GetRegisterSlaveDataManagerCommand";

        internal const string UnRegisterSlaveDataManagerCommand = "UnRegisterSlaveDataManagerCommand";
        internal const string ShutDownDataManagerCommand = "ShutDownDataManagerCommand";
        internal const string CloseServiceCommand = "CloseService";

        // dataset operations
        internal const string CheckDatasetExistence = "CheckDatasetExistence";
        internal const string CreateDatasetCommand = "CreateDataset";
        internal const string GetDatasetInfoCommand = "GetDatasetInfo";
        internal const string DeleteDatasetCommand = "DeleteDataset";
        internal const string CreateDatasetNamespaceCommand = "CreateDatasetNamespace";
        internal const string DeleteDatasetNamespaceCommand = "DeleteDatasetNamespace";
        internal const string GetDatasetNamespaceListCommand = "GetDatasetNamespaceList";
        internal const string GetDatasetNamespaceHandleCommand = "GetDatasetNamespaceHandle";

        internal const string GetDatasetContentsCommand = "GetDatasetContents";
        // fork the work at the hands of another process
        internal const string GetDatasetContentsAsyncCommand = "GetDatasetContentsAsync";

        // 10/4/2016 fork save dataset because it can be very large
        internal const string SaveDatasetCommand = "SaveDataset";
        internal const string SaveDatasetAsyncCommand = "SaveDatasetAsync";

        // 10/9/2016 hook to support the UI
        internal const string GetDatasetFileProgressCommand = "GetDatasetFileProgress";
        /// <summary>
        /// The value's word order is "GetDatasetLastFileError", not the constant's.
        /// </summary>
        internal const string GetLastDatasetFileErrorCommand = "GetDatasetLastFileError";
        internal const string RestoreDatasetCommand = "RestoreDataset";
        internal const string RestoreDatasetAsyncCommand = "RestoreDatasetAsync";
        internal const string AbortRestoreCommand = "AbortRestore";

        // data operations
        internal const string CreateDataCommand = "CreateData";
        internal const string CreateEmptyDataCommand = "CreateEmptyData";
        internal const string CreateListOfDataCommand = "CreateListOfData";
        internal const string GetDataHandleByNameCommand = "GetDataHandleByName";
        internal const string DeleteDataCommand = "DeleteData";
        internal const string AppendDataCommand = "AppendData";
        internal const string ReplaceDataCommand = "ReplaceData";
        internal const string GetJustTheDataCommand = "GetJustTheData";
        internal const string GetEverythingCommand = "GetEverything";
        internal const string ListVariablesCommand = "ListVariables";
        internal const string ListVariableHandlesCommand = "ListVariableHandles";
        internal const string ListVariableInfoCommand = "ListVariableInfo";
        internal const string ListExpressionsCommand = "ListExpressions";
        internal const string ListExpressionsInfoCommand = "ListExpressionsInfo";
        internal const string ListDataCommand = "ListData";
        internal const string ListDataHandleCommand = "ListDataHandle";
        /// <summary>
        /// The value is "GetVariableHandle", not "GetVariable".
        /// </summary>
        internal const string GetVariableCommand = "GetVariableHandle";
        internal const string CreateVariableCommand = "CreateVariable";
        internal const string CreateListOfVariableCommand = "CreateListOfVariable";
        internal const string AddDependentDataCommand = "AddDependentData";
        internal const string AddIndependentDataCommand = "AddIndependentData";
        /// <summary>
        /// The value is the shorter "AddSweepToVariable".
        /// </summary>
        internal const string AddSweepToMultidimensionalVariableCommand = "AddSweepToVariable";
        internal const string DeleteVariableCommand = "DeleteVariable";
        internal const string PublishVariableUpdatesCommand = "PublishVariableUpdates";

        // these things are used to update and retrieve data
        // The way this works is this. The application front end will open a channel and keep the channel open through the entire transfer. 
        // this command will start the channel! All the other commands will continue the channel.
        internal const string StartLongTransferCommand = "StartLongTransfer";

        // Continue naming convention. These commands start with continue... and end with DataTransfer
        internal const string ContinueLongTransferCommand = "ContinueLongTransfer";
        /// <summary>
        /// A long transfer is Start, then any number of Continue, then one End or Abort, all on the
        /// same open channel.
        /// </summary>
        internal const string EndLongTransferCommand = "EndLongTransfer";
        internal const string AbortLongTransferCommand = "AbortLongTransfer";

        // LongRetrieval commands
        // these are start commands, all other are continue 
        internal const string StartLongRetrieveCommand = "StartLongRetrieval";
        /// <summary>
        /// A retrieval starts with one of these two Start values, continues with Continue, and
        /// closes with Finish or Abort.
        /// </summary>
        internal const string StartLongRetrieveJustTheDataCommand = "StartLongRetrievalJustTheData";
        internal const string ContinueLongRetrieveCommand = "ContinueLongRetrieval";
        internal const string AbortLongRetrieveCommand = "AbortLongRetrieval";
        internal const string FinishLongRetrieveCommand = "FinishLongRetrieval";

        // to prevent publication of notifications, ut will also confine changes to a particular service
        // it's good practice to wrap notification producing operations in these two commands so that we don't have a chance
        // of overflowing the event queue
        // example.
        // DataSetHandle ds= GetDataSet
        // BeginUpdate ds
        // AddVar ds
        // AddDependentData ds
        // EndUpdate ds
        internal const string BeginUpdateCommand = "BeginUpdate";
        /// <summary>
        /// Each EndUpdate pairs with an earlier BeginUpdate on the same dataset. The error code
        /// calledEndUpdateWithoutBeginUpdate covers an unmatched one.
        /// </summary>
        internal const string EndUpdateCommand = "EndUpdate";

        // these commands are used to update variables
        // This class has a handy method to let it send all the data that exists in the variable
        // GetVariableData
        internal const string GetVariableDataCommand = "GetVariableData";
        internal const string GetAllVariableDataCommand = "GetAllVariableData";

        // Start PreLongTranfer commands
        internal const string StartLongVariableRetrieveCommand = "StartLongVariableRetrieval";
        /// <summary>
        /// The values use "Retrieval" while the constant names use "Retrieve".
        /// </summary>
        internal const string StartLongVariableRetrieveJustTheDataCommand = "StartLongVariableRetrievalJustTheData";

        internal const string StartLongVariableTransferCommand = "StartLongVariableTransfer";
        internal const string StartIndependentDataTransferCommand = "StartIndependentDataTransfer";
        internal const string StartDependentDataTransferCommand = "StartDependentDataTransfer";
        /// <summary>
        /// The value is "StartVariableMetadataTransfer", not the constant name.
        /// </summary>
        internal const string StartMetadataTransferCommand = "StartVariableMetadataTransfer";

        // 3/16/16 
        // Update the number required for each dimension
        // start transfer with DimensionsCommand 
        // continue pass any amount of data transfer commands for each dimension
        // finish transfer with FinishLongVariableTransferCommand
        internal const string StartMultidimensionalDataTransferCommand = "StartMultidimensionalDataTransfer";
        /// <summary>
        /// This closes a variable transfer begun by any of the Start...Transfer commands above.
        /// </summary>
        internal const string FinishLongVariableTransferCommand = "FinishLongVariableTransfer";
        internal const string AbortLongVariableRetrieveCommand = "AbortLongVariableRetrieval";
        // End PreLongTransfer commands

        // these deal with expressions
        internal const string CreateExpressionCommand = "CreateExpression";
        internal const string ChangeExpressionCommand = "ChangeExpression";
        /// <summary>
        /// Like CheckDatasetExistence, this constant has no "Command" suffix, but it is still sent
        /// as a command string.
        /// </summary>
        internal const string CalculateExpression = "CalculateExpression";

        // read/write metadata operations.  Used when we want to store a small amount of metadata
        // with each variable
        internal const string AddMetadataToDatasetCommand = "AddMetadataToDataset";
        internal const string AppendMetadataToDatasetCommand = "AppendMetadataToDataset";
        internal const string GetMetadataFromDatasetCommand = "GetMetadataFromDataset";
        internal const string GetLargeMetadataFromDatasetCommand = "GetLargeMetadataFromDataset";

        internal const string AddMetadataToDataCommand = "AddMetadataToData";
        internal const string GetMetadataFromDataCommand = "GetMetadataFromData";
        internal const string GetLargeMetadataFromDataCommand = "GetLargeMetadataFromData";

        internal const string AddMetadataToVarCommand = "AddMetadataToVar";
        internal const string AppendMetadataToVarCommand = "AppendMetadataToVar";
        internal const string GetMetadataFromVarCommand = "GetMetadataFromVar";
        internal const string GetLargeMetadataFromVarCommand = "GetLargeMetadataFromVar";

        // these commands are used for exporting data.
        internal const string GetFileExportTypesCommand = "GetFileExportTypes";
        internal const string ExportVariablesCommand = "ExportVariables";
        internal const string ExportDataCommand = "ExportData";
        /// <summary>
        /// The value keeps the "Command" suffix.
        /// </summary>
        internal const string CancelExportDataCommand = "CancelExportDataCommand";

        // these commands will move data from the preview area to the variables if the
        // share memory is being used

        // appends everything in argmap's "BV_PREVIEW_DATA" to a hdf5 file
        internal const string AppendMultipleImmediateCommand = "AppendMultipleImmediate";
        internal const string AppendToHDF5FileCommand = "AppendToHDF5File";
        internal const string AppendToHDF5FileAsyncCommand = "AppendToHDF5FileAsync";
        /// <summary>
        /// The value drops the trailing "SaveCommand" part of the name.
        /// </summary>
        internal const string AllowSpoolToDiskAfterDatalogSaveCommand = "AllowSpoolToDiskAfterDatalog";
        internal const string UseSingleMemoryBufferCommand = "UseSingleMemoryBuffer";

        // 7/20/16 this will retrieve the small variable preview equal to the size of network buffer used to send data
        // In this list of arguments we list the exact variable and indices that we'd like to have
        // On return, that same list of variable and indices will be filled with values with values from the 
        // hdf5 file. it's up to the caller to manage the indices.
        internal const string GetVariablePreviewCommand = "BVGetVariablePreviewData";

        // These commands are used to report the size of the download or datalog operations using a percent complete.
        // Once the download or datalog operation is complete a BVAsyncCommandFinalize command is called with the appropriate parameters to complete
        // the download (save dataset).  
        internal const string SetPercentCompleteCommand = "BVPercentComplete";
        /// <summary>
        /// This is sent once, after the percent-complete reports, to finish the operation.
        /// </summary>
        internal const string AsyncCommandFinalizeCommand = "BVAsyncCommandFinalize";

        // 31/12/18 Added for KSGW-19766, expressionEval we do heavy RAM memory usages.            
        // Notification to the VM on change in disk space
        internal const string DiskSpaceUpdateNotification = "BVDiskSpaceUpdateNotification";
        internal const string DataManagerLowProcessMemoryNotification = "BVDataManagerLowProcessMemory";

        // 01/05/19 Added for KSGW-23889.
        internal const string SetVariableVisibilityCommand = "BVSetVariableVisibilityCommand";

        // 01/05/19 Added for KSGW-23881. To add "dataset copy to namespace" support.
        // DataManger internal commands for copy dataset to namespace process-control.
        internal const string CopyDatasetToNamespaceCommand = "CopyDatasetToNamespaceCommand";
        /// <summary>
        /// The process-control commands below are separate from the status reports that follow.
        /// </summary>
        internal const string AbortCopyDatasetToNamespaceCommand = "AbortCopyDatasetToNamespaceCommand";
        internal const string CompletedCopyDatasetToNamespaceCommand = "CompletedCopyDatasetToNamespaceCommand";

        // DataManger internal commands for copy dataset to namespace status-reporting.
        internal const string DatasetCopyToNamespaceStarted = "DatasetCopyToNamespaceStarted";
        internal const string DatasetCopyToNamespaceFinished = "DatasetCopyToNamespaceFinished";
        internal const string DatasetCopyToNamespaceAborted = "DatasetCopyToNamespaceAborted";
        internal const string DatasetCopyToNamespaceContinue = "DatasetCopyToNamespaceContinue";

        // 24/5/19 KSGW-23885. To make dataset exports to xls and matlab better performance, it will be using DM process use the inbuilt layout of these formats, instead of the inplace approach.
        // DataManger internal commands for DATA export using InBuiltLayout process control motivating commands.
        internal const string ExportDataUsingInbuiltLayoutCommand = "ExportDataUsingInbuiltLayout";
        internal const string AbortExportDataUsingInbuiltLayoutCommand = "AbortExportDataUsingInbuiltLayout";
        internal const string CompletedExportDataUsingInbuiltLayoutCommand = "CompletedExportDataUsingInbuiltLayout";

        // DataManger internal commands for DATA export using InBuiltLayout dataset-status-reporting commands.
        internal const string ExportDataUsingInbuiltLayoutStatusStarted = "ExportDataUsingInbuiltLayoutStatusStarted";
        internal const string ExportDataUsingInbuiltLayoutStatusContinue = "ExportDataUsingInbuiltLayoutStatusContinue";
        internal const string ExportDataUsingInbuiltLayoutStatusCompleted = "ExportDataUsingInbuiltLayoutStatusCompleted";
        internal const string ExportDataUsingInbuiltLayoutStatusAborted = "ExportDataUsingInbuiltLayoutStatusAborted";
        internal const string ExportDataUsingInbuiltLayoutStatusErrorOccured = "ExportDataUsingInbuiltLayoutStatusErrorOccured";

        /// <summary>
        /// This is rebuilt from the current process id on every read. It gives the same result as
        /// GetLocalDataManagerServiceName with that id.
        /// </summary>
        internal static string LocalDataManagerServiceName
        {
            get { return DataManagerServiceName + Process.GetCurrentProcess().Id.ToString(); }
        }
        /// <summary>
        /// Process id 4242 gives "BenchVueDataManager4242".
        /// </summary>
        internal static string GetLocalDataManagerServiceName(int ProcessId)
        {
            return DataManagerServiceName + ProcessId.ToString();
        }

    }
}
