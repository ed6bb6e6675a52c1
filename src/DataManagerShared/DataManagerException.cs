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
        /// The codes are short. Only -1 and 0 are set explicitly; the rest count up from 1 in
        /// declaration order. Inserting or reordering an entry renumbers every later code, so add
        /// new codes at the end.
        /// </summary>
        public enum ErrorNumberEnum : short
        {
            /// <summary>
            /// This marks a wrapped exception that did not come from the data manager itself.
            /// </summary>
            systemException = -1,
            // we are trying to catch exceptions and stick them in here. this is needed for the long transfers 
            // so we can throw an exception somewhere it can be caught and put in a return value
            // sometime the actual exception just isn't returned any other way. we will probably need to make better code
            // for catching exceptions as a result
            unknownException = 0,
            /// <summary>
            /// Counting starts here at 1.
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
            argmapContentsNotComplete,
            invalidNumericConversion,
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
        }

        ErrorNumberEnum _errorNumber;
        public ErrorNumberEnum ErrorNumber { get { return _errorNumber; } }

        String _stackTrace;
        /// <summary>
        /// This hides Exception.StackTrace instead of overriding it. Code holding the object as
        /// System.Exception reads the base value, not this field.
        /// </summary>
        public String StackTrace { get { return _stackTrace; } }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        internal DataManagerException(ErrorNumberEnum error_number, string error_message) : base(error_message)
        {
            _errorNumber = error_number;
            _stackTrace = base.StackTrace;
        }
        /// <summary>
        /// Use this when the trace comes from elsewhere, such as another process, rather than from
        /// this object.
        /// </summary>
        internal DataManagerException(ErrorNumberEnum error_number, string error_message, string stack_trace) : base(error_message)
        {
            _errorNumber = error_number;
            _stackTrace = stack_trace;
        }
        /// <summary>
        /// Calls made through reflection wrap the real exception in TargetInvocationException. The
        /// message is taken from the inner exception so the real cause is reported.
        /// </summary>
        internal DataManagerException(System.Exception e) : base((e is System.Reflection.TargetInvocationException && e.InnerException != null) ? e.InnerException.Message : e.Message)
        {
            // extra work here to try to detect if the DataManagerException was thrown via REFLECTION
            // or was thrown directly.
            // if there was an invalid parameter thrown by DM we want to make sure we report that exception not a generic system exception
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null)
            {
                // A DataManagerException thrown inside the invoked method keeps its own code and
                // trace. For example, cannotFindVariable stays cannotFindVariable instead of
                // becoming systemException.
                if (e.InnerException is DataManagerException)
                {
                    DataManagerException dme = (DataManagerException)e.InnerException;
                    _errorNumber = dme._errorNumber;
                    _stackTrace = dme._stackTrace;
                }
                else
                {
                    // Any other inner exception is reported as systemException, carrying the inner
                    // exception's trace.
                    _errorNumber = ErrorNumberEnum.systemException;
                    _stackTrace = e.InnerException.StackTrace;
                }
            }
            else
            {
                // Only one level of TargetInvocationException is unwrapped. A direct exception or
                // a deeper wrapper becomes systemException.
                _errorNumber = ErrorNumberEnum.systemException;
                _stackTrace = e.StackTrace;
            }
        }

    }
}
