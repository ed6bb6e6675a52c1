/*
 * Defines the exception that data manager code throws and carries across process boundaries,
 * pairing a message with a short error number and a stack trace string. ErrorNumberEnum lists the
 * distinct codes first, then alias names that reuse those codes, so several spellings map to one
 * number. The stack trace is kept in its own field so that a trace captured in one process
 * survives serialization and reaches the catcher in another. The constructor taking a
 * System.Exception unwraps a reflection call to keep an inner DataManagerException's number and
 * trace, and labels everything else systemException.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Keysight.BenchVue.DataManagerShared
{
    // I've gone ahead and defined these as errors in BenchVue.idl but you can't tell COM to cast 
    // exceptions over multiple process boundaries so We have to revert to using the c# exceptions so we can track main architecture failures as well as C# errors. 
    [Serializable()]
    public class DataManagerException : System.Exception
    {
        /// <summary>
        /// Backed by short, the same width that GetObjectData writes, so every code must fit in
        /// -32768 to 32767. Members without an explicit value count up from the member before them.
        /// Inserting a member therefore shifts the number of every later unassigned member, and of
        /// each alias pointing at one, and so changes what already-serialized numbers mean.
        /// </summary>
        public enum ErrorNumberEnum : short
        {
            /// <summary>
            /// The System.Exception constructor below assigns this code to every exception it does
            /// not recognize as a wrapped DataManagerException.
            /// </summary>
            systemException = -1,
            // we are trying to catch exceptions and stick them in here. this is needed for the long transfers 
            // so we can throw an exception somewhere it can be caught and put in a return value
            // sometime the actual exception just isn't returned any other way. we will probably need to make better code
            // for catching exceptions as a result
            unknownException = 0,
            /// <summary>
            /// Counting starts here at 1, after unknownException = 0, and rises by one per member:
            /// cannotStartMoreThanOneDataManager is 2, and cannotOpenSpoolFile is 56.
            /// </summary>
            invalidOperation,
            cannotStartMoreThanOneDataManager,
            triedToCloseAServiceWithoutAName,
            triedToDeleteADatasetWithoutWriteAccess,
            calledEndUpdateWithoutBeginUpdate,
            triedToDeleteDataWithoutWriteAccess,
            triedToDeleteVariableWithoutWriteAccess,
            triedToAppendDataWithoutWriteAccess,
            triedToReplaceDataWithoutWriteAccess,
            startedDataTransferToObjectThatIsAlreadyAcceptingData,
            abortedDataTransferThatWasNotRunning,
            continuedDataTransferThatWasNotRunning,
            abortedVariableTransferThatWasNotRunning,
            finishedDataTransferThatWasNotRunning,
            finishedVariableTransferThatWasNotRunning,
            triedToAddIndependentDataWithoutWriteAccess,
            triedToAddDependentDataWithoutWriteAccess,
            noDependentDataSupplied,
            bothSingleAndMultidimensionalDataSupplied,	// can only use one or the other, not both. mixing makes no sense
            cannotDeleteBecauseOfDependencies,
            cannotFindExpression,
            cannotFindVariable,
            cannotFindData,
            cannotFindDataset,
            triedToChangeExpressionOnAVariable,
            noWriteAccess,
            invalidOperationOnExpression,
            notEnoughInformationToExportData,
            /// <summary>
            /// Value 29. GetDataHandleFromArgmap and GetDatasetHandleFromArgmap throw this when a
            /// required field is missing, and aliases such as BUNDLE_DATA_INVALID and
            /// badDataKeyOnGet carry the same number.
            /// </summary>
            argmapContentsNotComplete,
            invalidNumericConversion,
            /// <summary>
            /// Value 31; many of the aliases below resolve to it.
            /// </summary>
            typeMismatch,
            unknownDataType,
            invalidAppendOperation,
            invalidArrayAccess,
            bundleAlreadyContainsType,
            dataLengthMismatch,
            insufficientSpaceReserved,
            timeout,
            ipcError,
            noNameSupplied,
            nameConflict,
            cannotRetrieveMultidimensionalData,
            noDataFound,
            cannotReuseDataTransferObject,
            errorDuringLongDataTransfer,
            fileIsNotValid,
            fileIsNewerVersion,
            invalidFileOrPathName,
            reservedWord,
            dataInDifferentDatasets,
            illegalNumberOfParameters,
            illegalParameter,
            expressionEvaluationError,
            exportFileExist,
            matlabExportVariableDataTypeShouldBeSame,
            /// <summary>
            /// Value 56, the end of the unbroken run; the members after the comments keep counting
            /// on from here, so triedToSaveOrRestoreADatasetThatIsAlreadyBeingSavedOrRestored is
            /// 57.
            /// </summary>
            cannotOpenSpoolFile,
            // KSWS-14921
            triedToSaveOrRestoreADatasetThatIsAlreadyBeingSavedOrRestored,
            // KSWS-15956
            expressionEvaluationTookTooLong,
            // KSWS-18038
            // DataManager needs all the data in the dataset. 
            // need to do a save to the DM before we do this operation
            needToSaveEntireDataset,
            // 25/05/19 KSGW-23580 Need to return the correct error message to the UI
            illegalCharactersInDatasetName,
            // 12/01/21 KSGW-36462 Cannot evaluate expression during a datalog Operation
            noDataInVariableDuringExpressionEvaluation,
            // 01/09/2018 KSGW-30007
            // Error if an Append, or MultiDimensionalAppend is attempted on a Dataset that is been saved/restored 
            triedToWriteDataIntoADatasetThatIsBeingSavedOrRestored,
		    // 01/05/19. KSGW-23889. 
		    notEnoughDiskSpaceToSaveDataset,
            // 01/05/19 KSGW-23881. To add "dataset copy to namespace" support.
            cannotDirectlySaveDatasetNamespace,
            /// <summary>
            /// Value 65, one after cannotDirectlySaveDatasetNamespace; the namespace errors that
            /// follow run up to errorDuringDatasetCopyToNamespace at 71.
            /// </summary>
            cannotDirectlyReadDatasetNamespace,
            triedToDeleteADatasetNamespaceThatDoesntExist,
            triedToGetADatasetNamespaceHandleThatDoesntExist,
            triedToCreatedNestedNamespaces,
            triedToCreateTwoNamespacesWithTheSameName,
            triedToCopyDatasetIntoANamespaceWithoutWriteAccess,
            errorDuringDatasetCopyToNamespace,
            // KSGW-23885
		    errorDuringDataExportUsingInBuiltLayout,
            // KSGW-15872
            diskFullError,
            // KSGW-50583
            msOfficeLicenseExpired,
            // KSGW-15872
            genericFileIOError,
            // Errors that callers name and no other member covers.
            Cant_do_arithmatic_operations_with_strings, noSuchFunction, eINDEX_VAR_LAYOUT_NO_LABEL, CommaInAssignmentExpression, CONTAINING_DATASET_CANNOT_BE_SCOPED,
            /// <summary>
            /// These bare names continue the count after genericFileIOError, which is 75. The first
            /// name on the line above is 76, EInvalidLayout here is 81, and
            /// eAutoIndexCalculationError on the next line is 89.
            /// </summary>
            EInvalidLayout, ERROR_ASYNC_OPERATION_CANCELLED, ErrorLogFailedOnStart, HDF5DatasetExtensionFailed, Maximum_Search_Iterations_For_Music_Signal_Exceeded,
            NO_MORE_CUSTOM_SERVICES_AVAILABLE, NVMS_EXCEPTION_OUT_OF_MEMORY_NOT_EXPECTED_THREE, UnrecognizedToken, eAutoIndexCalculationError,
            // The same errors under the other spellings that callers use.
            eTypeMismatch = typeMismatch, badFileContents = fileIsNotValid,
            /// <summary>
            /// From here every member is an alias: it names an existing code rather than a new one,
            /// so an alias and its target are equal values, and Enum.ToString on such a value may
            /// return either name. A bare name added after an alias would count on from the alias
            /// target; one placed right after eTypeMismatch would get 32 and collide with
            /// unknownDataType.
            /// </summary>
            ERROR_NUMBER_DATA_ITEM_CONFLICTS_IN_LENGTH = dataLengthMismatch, TypesAreNotAllTheSame = typeMismatch,
            TypeUnknown = unknownDataType, VALUECONVERSION = invalidNumericConversion,
            ARRAY_TYPE_ERROR = illegalParameter, iMreqsEquivalentNumOfElements = dataLengthMismatch,
            TYPECONVERSION = typeMismatch, INVALID_ARRAY_SLICE = invalidArrayAccess,
            degreeOrRadian_IS_NOT_VALID = illegalParameter, NO_WRITE_ACCESS = noWriteAccess,
            METADATA_INDEX_OUT_OF_BOUNDS = invalidArrayAccess, LicenseExpired = msOfficeLicenseExpired,
            INVALID_FUNCTION_ARGS = illegalParameter, ERR_EXPR_INVALID_PARM = illegalParameter,
            DataAccessError = typeMismatch, DATASET_WRITE_TYPE_MISMATCH = typeMismatch,
            CannotTurnThisDataTypeIntoMinMaxAvgDataPointStructError = invalidNumericConversion,
            unsupportedFileVersion = fileIsNewerVersion, badExpression = expressionEvaluationError,
            /// <summary>
            /// UNKNOWN_ERROR, GenericError, UNDEFINED_ERROR, DM_FAILURE and Unknown all resolve to
            /// unknownException, value 0, which is also the default of an uninitialized
            /// ErrorNumberEnum field.
            /// </summary>
            UnableToAccessExportService = ipcError, UNKNOWN_ERROR = unknownException,
            NOT_IMPLEMENTED = invalidOperation, INVALID_ARGUMENT = illegalParameter,
            DataTransferAborted = errorDuringLongDataTransfer,
            DM_LONG_RETRIEVAL_ABORTED = errorDuringLongDataTransfer, CannotConvertDataType = invalidNumericConversion,
            BUNDLE_DATA_INVALID = argmapContentsNotComplete, dataItemNotFound = cannotFindData,
            VARIABLE_NOT_FOUND = cannotFindVariable, TYPE_OF_PARAMETER_IS_NOT_SUPPORTED = illegalParameter,
            OutOfRangeValue = illegalParameter, METADATA_TOO_LOW_OF_CAPACITY = insufficientSpaceReserved,
            LengthsOfArraysNotEqual = dataLengthMismatch, Invalid_array_lengths = dataLengthMismatch,
            InvalidType = typeMismatch, INSUFFICIENT_EXPORT_INFO = notEnoughInformationToExportData,
            GenericError = unknownException, FunctionInternalError = expressionEvaluationError,
            ArgInvalid_ExprMustBeType = illegalParameter,
            dataTransferInUse = startedDataTransferToObjectThatIsAlreadyAcceptingData,
            Unexpected_data_type = unknownDataType, TRIED_TO_ALLOCATE_LESS_THAN_EXISTING = insufficientSpaceReserved,
            TIMEOUT = timeout, ITEM_ACCESSED_OUT_OF_BOUNDS = invalidArrayAccess,
            INSUFFICIENT_DISK_SPACE_ALLOWABLE = notEnoughDiskSpaceToSaveDataset, FIRST_ARG_NOT_INT = illegalParameter,
            DM_INDEX_INVALID_TARGET = invalidArrayAccess, DMEBundleAppnedWrongDataType = invalidAppendOperation,
            /// <summary>
            /// Several transport failures, this missing-service case among them, collapse onto
            /// ipcError, so the number alone cannot tell them apart and only the message differs.
            /// </summary>
            DATA_MANAGER_SERVICE_DOESNT_EXIST = ipcError,
            DATA_MANAGER_LONG_RETRIEVAL_UNINITIALIZED = errorDuringLongDataTransfer,
            DATASET_FILE_OPERATION_ALREADY_IN_PROGRESS = triedToSaveOrRestoreADatasetThatIsAlreadyBeingSavedOrRestored,
            variableNotFound = cannotFindVariable, operationFailed = invalidOperation,
            kIndexOutOfBounds = invalidArrayAccess, kErrorWhileSpooling = cannotOpenSpoolFile,
            kCannotAppendToScalarValue = invalidAppendOperation, alreadyExists = nameConflict,
            UNDEFINED_ERROR = unknownException, UNABLE_TO_COMPLETE = invalidOperation,
            TRIED_TO_APPEND_MEASUREMENT_DATA_OF_WRONG_TYPE_TO_METADATA_ITEM = invalidAppendOperation,
            OBJECT_IS_INCOMPATIBLE = typeMismatch, NO_VARIABLE_WRITE_ACCESS = noWriteAccess,
            NO_REPLACE_ACCESS = triedToReplaceDataWithoutWriteAccess,
            NO_INDEPENDENT_DATA_ACCESS = triedToAddIndependentDataWithoutWriteAccess, NO_ACCESS = noWriteAccess,
            Invalid_Ast = expressionEvaluationError, INVALID_VALUE = illegalParameter,
            INVALID_INPUT = illegalParameter, DataNeedsToBeScalarValue = illegalParameter,
            DM_CANT_SUBTRACT_EMPTY_BUNDLES = invalidOperation, Array_Index_Must_Be_Scalar = illegalParameter,
            namespaceNotFound = triedToGetADatasetNamespaceHandleThatDoesntExist,
            namespaceNestingError = triedToCreatedNestedNamespaces,
            namespaceDeleteFailed = triedToDeleteADatasetNamespaceThatDoesntExist,
            namespaceAlreadyExists = triedToCreateTwoNamespacesWithTheSameName,
            kMismatchDataBlockTypes = typeMismatch, kCloneBundleItemIsNotLongEnough = insufficientSpaceReserved,
            kCannotGetPartialArraysOnScalar = invalidArrayAccess, emptyOrNullString = noNameSupplied,
            badDataTransferSequence = errorDuringLongDataTransfer,
            badDataTransferFinishSequence = finishedDataTransferThatWasNotRunning,
            badDataKeyOnGet = argmapContentsNotComplete, VariableNameNull = noNameSupplied,
            VariableContainsNoData = noDataFound, Unknown = unknownException,
            UPDATE_NOT_STARTED = calledEndUpdateWithoutBeginUpdate, TestMeasCommunicationFailed = ipcError,
            ScalarAccessError = invalidArrayAccess, SWEEP_ON_EXPRESSION = invalidOperationOnExpression,
            OTHERS_DEPEND = cannotDeleteBecauseOfDependencies,
            OBSOLETE_DATA_MODEL_METADATAITEM_DESERIALIZED_BAD = fileIsNotValid,
            NO_VARIABLE_DELETE_ACCESS = triedToDeleteVariableWithoutWriteAccess,
            NO_NAMESPACE_ACCESS = triedToCopyDatasetIntoANamespaceWithoutWriteAccess,
            NO_DEPENDENT_DATA_SUPPLIED = noDependentDataSupplied,
            NO_DEPENDENT_DATA_ACCESS = triedToAddDependentDataWithoutWriteAccess,
            NO_DELETE_ACCESS = triedToDeleteDataWithoutWriteAccess,
            NOT_AN_EXPRESSION = triedToChangeExpressionOnAVariable, MIXED_TYPES_IN_QUERY = typeMismatch,
            InvalidFileName = invalidFileOrPathName, InvalidCast = typeMismatch, IOGeneralError = genericFileIOError,
            IOError = genericFileIOError, INVALID_PROCEDURE_SEQ = invalidOperation,
            FunctionWithThisTypeOfData = typeMismatch, FilePathAlreadyExists = exportFileExist,
            FINISH_VAR_RETRIEVAL_NOT_RUNNING = finishedVariableTransferThatWasNotRunning,
            FINISH_RETRIEVAL_NOT_RUNNING = finishedDataTransferThatWasNotRunning,
            ExportOverwriteDenied = exportFileExist, ExportExcepDiskFull = diskFullError,
            EXPRESSION_NOT_FOUND = cannotFindExpression, ERR_WRONG_NUMBER_ATOMIC_OPERAND = illegalNumberOfParameters,
            EFileAlreadyExists = exportFileExist, DataSetIsLicenseExpired = msOfficeLicenseExpired,
            DM_VALUE_NOT_ATOMIC = illegalParameter, DM_LONG_RETRIEVAL_TIMEOUT = timeout,
            DM_INVALID_NUM_OF_PARAMETERS = illegalNumberOfParameters,
            DM_INVALID_EXPRESSION_OPERAND = illegalParameter, DM_FAILURE = unknownException,
            DMEBundleLoadFromArgMapTimestamp = argmapContentsNotComplete,
            DMEBundleGetTimestampSerializableSlice = invalidArrayAccess,
            DMEBundleCloneBadAlloc = insufficientSpaceReserved, DEGREE_OR_RADIAN_OUT_OF_RANGE = illegalParameter,
            DATA_MANAGER_DONT_REUSE_DATA_TRANSFER_OBJECT = cannotReuseDataTransferObject,
            DATA_MANAGER_COMMUNICATIONS_TIMEOUT_ERROR = timeout, DATASET_MISMATCH = dataInDifferentDatasets,
            CustomDMServiceAsyncCmdFailed = ipcError, CommunicationFabricError = ipcError,
            NamespaceServiceStartupFailure = ipcError, Cant_convert_type_to_other_type = invalidNumericConversion,
            CannotAppendThisTypeOfItemToDataItemError = invalidAppendOperation, CannotAppend = invalidAppendOperation,
            CONTAINING_DATASET_CANNOT_BE_READ_BY_ITSELF = cannotDirectlyReadDatasetNamespace,
            BundleKeyNull = noDataFound, BVDataItem_got_range_from_non_array = invalidArrayAccess,
            BUNDLE_ITEM_WRONG_TYPE = typeMismatch, ArgMap_not_initialized_with_item = argmapContentsNotComplete,
            AMBIGUOUS_DEPENDENT_DATA = bothSingleAndMultidimensionalDataSupplied,
            ACCESSED_LOCKED_DATA = noWriteAccess,
            ABORT_VAR_RETRIEVAL_NOT_RUNNING = abortedVariableTransferThatWasNotRunning,
            ABORT_RETRIEVAL_NOT_RUNNING = abortedDataTransferThatWasNotRunning,
            /// <summary>
            /// These aliases target Cant_do_arithmatic_operations_with_strings, one of the bare
            /// names above, so they evaluate to 76 and move with it if members are inserted before
            /// it.
            /// </summary>
            ERROR_NUMBER_CANNOT_ADD_STRINGS_TO_NUMERIC = Cant_do_arithmatic_operations_with_strings,
            ERROR_NUMBER_CANNOT_SUBTRACT_STRINGS_FROM_NUMERIC = Cant_do_arithmatic_operations_with_strings,
            ERROR_NUMBER_CANNOT_MULTIPLY_STRINGS_WITH_NUMERIC = Cant_do_arithmatic_operations_with_strings,
            ERROR_NUMBER_CANNOT_DIVIDE_NUMERIC_DATA_BY_A_STRING = Cant_do_arithmatic_operations_with_strings,
            DM_CANT_HANDLE_STRING_DATA = Cant_do_arithmatic_operations_with_strings,
            /// <summary>
            /// INVALID_FUNCTION and InputLayoutEntityLabelNotProvided point at the bare names
            /// noSuchFunction (77) and eINDEX_VAR_LAYOUT_NO_LABEL (78), so they depend on the same
            /// ordering.
            /// </summary>
            INVALID_FUNCTION = noSuchFunction, InputLayoutEntityLabelNotProvided = eINDEX_VAR_LAYOUT_NO_LABEL,
            MULTIPLE_CLIENTS_NOT_ALLOWED = cannotStartMoreThanOneDataManager, CANT_OPEN = argmapContentsNotComplete,
            INVALID_VAR_NAME = reservedWord,
        }

        /// <summary>Message numbers of the disk-full and licence-expired errors, as the export filters use them.</summary>
        public const int IOError_DiskFull = -7002, IOError_LicenseExpired = -10003;

        /// <summary>
        /// Set by every constructor and never changed afterwards; exposed through ErrorNumber.
        /// </summary>
        ErrorNumberEnum _errorNumber;
        public ErrorNumberEnum ErrorNumber { get { return _errorNumber; } }

        String _stackTrace;
        /// <summary>
        /// Returns the stored trace, which may come from another process, and falls back to the
        /// base trace when none was stored. It is declared without override, so the fallback
        /// applies only when the exception is used as a DataManagerException, not as a plain
        /// System.Exception.
        /// </summary>
        public String StackTrace { get { return _stackTrace ?? base.StackTrace; } }

        /// <summary>
        /// Deserialization constructor: reads back the two extra values written by GetObjectData
        /// under the same names, reading the number as Int16 to match the short that was written.
        /// </summary>
        protected DataManagerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _errorNumber = (ErrorNumberEnum)info.GetInt16("ErrorNumber");
            _stackTrace = info.GetString("DataManagerStackTrace");
        }

        /// <summary>
        /// Writes the base exception state first, then the number as a short, then the stored
        /// trace, which may be null.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorNumber", (short)_errorNumber);
            info.AddValue("DataManagerStackTrace", _stackTrace);
        }

        internal DataManagerException(ErrorNumberEnum error_number, string error_message) : base(error_message)
        {
            _errorNumber = error_number;
            // Until the exception is thrown, the base trace is null, so _stackTrace normally
            // starts out null here and the getter later returns the live trace from the throw.
            _stackTrace = base.StackTrace;
        }
        /// <summary>
        /// Keeps a trace string supplied by the caller in place of the trace this throw would
        /// produce.
        /// </summary>
        internal DataManagerException(ErrorNumberEnum error_number, string error_message, string stack_trace) : base(error_message)
        {
            _errorNumber = error_number;
            _stackTrace = stack_trace;
        }
        /// <summary>
        /// The message comes from the inner exception only when e is a TargetInvocationException
        /// that has one, the same test the body uses, so message, number and trace all come from
        /// the same exception. Only one level of wrapping is removed.
        /// </summary>
        internal DataManagerException(System.Exception e) : base((e is System.Reflection.TargetInvocationException && e.InnerException != null) ? e.InnerException.Message : e.Message)
        {
            // extra work here to try to detect if the DataManagerException was thrown via REFLECTION
            // or was thrown directly.
            // if there was an invalid parameter thrown by DM we want to make sure we report that exception not a generic system exception
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null)
            {
                // A DataManagerException raised inside a method called through reflection keeps
                // its own number and trace; for example, an argmapContentsNotComplete (29) thrown
                // by the invoked method stays 29 instead of becoming -1.
                if (e.InnerException is DataManagerException)
                {
                    DataManagerException dme = (DataManagerException)e.InnerException;
                    _errorNumber = dme._errorNumber;
                    _stackTrace = dme._stackTrace;
                }
                else
                {
                    // Any other exception from the invoked method is reported as systemException
                    // (-1) with the inner exception's trace, not the trace of the reflection
                    // wrapper.
                    _errorNumber = ErrorNumberEnum.systemException;
                    _stackTrace = e.InnerException.StackTrace;
                }
            }
            else
            {
                // Unwrapped exceptions, including a DataManagerException passed in directly, are
                // recorded as systemException with e's own trace.
                _errorNumber = ErrorNumberEnum.systemException;
                _stackTrace = e.StackTrace;
            }
        }

    }
}
