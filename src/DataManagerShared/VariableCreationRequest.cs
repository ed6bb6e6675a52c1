/*
 * Holds the parameters for creating a variable and converts them to and from an ArgMap: name,
 * visibility, independent data, dependent data and optional metadata. Dependent data is given as
 * one DataHandle, a BVVarArray or a list of variable names. ToArgMap writes each optional part as
 * a nested ArgMap under its own key, and only when the part is non-null. FromArgMap reads a part
 * back only when its key is present, so parts that were never set come back null. Name and
 * visibility are written every time.
 */
using Keysight.CommunicationsFabric.Protocol;
using System.Collections.Generic;

namespace Keysight.BenchVue.DataManagerShared
{
    public class VariableCreationRequest
    {
        /// <summary>
        /// Some of these key strings match keys used by VariableInfo, such as BVVarName and
        /// BVVarIndependentDataHandle.
        /// </summary>
        const string var_name_string = "BVVarName";
        const string var_visibility_string = "BVVarVisibility";
        const string var_independentData_string = "BVVarIndependentDataHandle";
        const string var_dependentData_string = "BVVarDependentDataHandle";
        const string var_metadata_string = "BVVarMetadata";
        const string var_dependentDataArray_string = "BVVarDependentDataHandleArray";
        const string var_dependentDataVarNameArray_string = "BVVarDependentDataVarNameArray";


        public string Name { set; get; }
        public DataHandle IndependentData { set; get; }
        public DataHandle DependentData { set; get; }
        public BVVarArray DependentDataArray { set; get; }
        public List<string> DependentVarNames { set; get; }
        public bool Visibility { set; get; }
        public BVDataBundle Metadata { set; get; } = null;
        /// <summary>
        /// Every other constructor chains here, so visibility starts true, while metadata and all
        /// data parts start null unless set.
        /// </summary>
        public VariableCreationRequest(string name)
        {
            Name = name;
            Visibility = true;
        }
        public VariableCreationRequest(string name, DataHandle indepdentData, DataHandle dependentData) : this(name)
        {
            IndependentData = indepdentData;
            DependentData = dependentData;
        }
        public VariableCreationRequest(string name, DataHandle indepdentData, DataHandle dependentData, BVDataBundle metadata) : this(name)
        {
            IndependentData = indepdentData;
            DependentData = dependentData;
            Metadata = metadata;
        }
        public VariableCreationRequest(string name, DataHandle indepdentData, BVVarArray dependentDatas):this(name)
        {
            IndependentData = indepdentData;
            DependentDataArray = dependentDatas;
        }
        public VariableCreationRequest(string name, DataHandle indepdentData, BVVarArray dependentDatas, BVDataBundle metadata) : this(name)
        {
            IndependentData = indepdentData;
            DependentDataArray = dependentDatas;
            Metadata = metadata;
        }
        /// <summary>
        /// Here dependent data is named by existing variables, not given as handles.
        /// DependentDataArray is set to null even though chaining has already left it null.
        /// </summary>
        public VariableCreationRequest(string name, DataHandle indepdentData, List<string> dependentVarNames, BVDataBundle metadata) : this(name)
        {
            IndependentData = indepdentData;
            DependentDataArray = null;
            DependentVarNames = dependentVarNames;
            Metadata = metadata;
        }

        public ArgMap ToArgMap()
        {
            var payload = new ArgMap();
            payload[var_name_string] = Name;
            payload[var_visibility_string] = Visibility;
            // Each part is wrapped in its own nested ArgMap, which keeps apart the entries that
            // AddDataHandle writes for the independent handle and for the dependent handle.
            if (IndependentData != null)
            {
                var independentDataArgs = new ArgMap();
                independentDataArgs.AddDataHandle(IndependentData);
                payload[var_independentData_string] = independentDataArgs;
            }
            if (DependentData != null)
            {
                var dependentDataArgs = new ArgMap();
                dependentDataArgs.AddDataHandle(DependentData);
                payload[var_dependentData_string] = dependentDataArgs;
            }
            // This check is separate from the DependentData check, so when both are set, both are
            // sent.
            if (DependentDataArray != null)
            {
                var dependentDataArrayArgs = new ArgMap();
                dependentDataArrayArgs.AddVarArray(DependentDataArray);
                payload[var_dependentDataArray_string] = dependentDataArrayArgs;
            }
            if (Metadata != null)
            {
                var metadataArgs = new ArgMap();
                metadataArgs.AddDataBundle(Metadata);
                payload[var_metadata_string] = metadataArgs;
            }
            if (DependentVarNames != null)
            {
                var dependentVarNames = new ArgMap();
                dependentVarNames.AddNameList(DependentVarNames);
                payload[var_dependentDataVarNameArray_string] = dependentVarNames;
            }
            return payload;
        }
        public static VariableCreationRequest FromArgMap(ArgMap payload)
        {
            var result = new VariableCreationRequest(payload.GetString(var_name_string));

            // The value read from the payload replaces the true set by the constructor.
            result.Visibility = payload.GetBool(var_visibility_string);
            if (payload.ContainsKey(var_independentData_string))
            {
                // The explicit cast expects the ArgMap that ToArgMap wrote; a value of any other
                // type throws InvalidCastException.
                var independentDataArgs = (ArgMap)payload[var_independentData_string];
                result.IndependentData = independentDataArgs.GetDataHandle();
            }
            if (payload.ContainsKey(var_dependentData_string))
            {
                var dependentDataArgs = (ArgMap)payload[var_dependentData_string];
                result.DependentData = dependentDataArgs.GetDataHandle();
            }
            if (payload.ContainsKey(var_dependentDataArray_string))
            {
                var dependentDataArray = (ArgMap)payload[var_dependentDataArray_string];
                result.DependentDataArray = dependentDataArray.GetVarArray();
            }
            if (payload.ContainsKey(var_metadata_string))
            {
                var metadataArg = (ArgMap)payload[var_metadata_string];
                result.Metadata = metadataArg.GetDataBundle();
            }
            if (payload.ContainsKey(var_dependentDataVarNameArray_string))
            {
                var dependentVarNamesArrayArg = (ArgMap)payload[var_dependentDataVarNameArray_string];
                result.DependentVarNames = dependentVarNamesArrayArg.GetNameList();
            }
            // Parts missing from the payload stay null. For example, a request built with the
            // list-of-names constructor comes back with DependentData and DependentDataArray both
            // null.
            return result;
        }
    }

}
