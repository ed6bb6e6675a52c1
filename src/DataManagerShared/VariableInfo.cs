/*
 * Describes a variable for exchange with the DataManager: its name, owning dataset, independent
 * (X-axis) and dependent (Y-axis) data handles, optional extra dependent variables, visibility and
 * metadata. ToArgMap and the ArgMap constructor are the two halves of one format keyed by the
 * constants below. ExpressionInfo extends that format with an equation string under one more key.
 * Optional parts are written only when non-null, as nested ArgMaps or, for the extra variables, as
 * an ArgList of ArgMaps, and are read back only when their key is present.
 */
using Keysight.CommunicationsFabric.Protocol;
using System.Collections.Generic;

namespace Keysight.BenchVue.DataManagerShared
{

    public class VariableInfo
    {
        const string _var_name_string = "BVVarName";
        const string _var_owning_dataset_handle = "BVVarOwningDatasetHandle";
        const string _var_Indepdata_handle_string = "BVVarIndependentDataHandle";
        const string _var_Depdata_handle_string = "BVVarDependentDataHandle";
        const string _var_Multidimensional_dependent_data_string = "BVVarMultidimensionalDependentData";
        const string _var_is_visible_in_dataset_contents_string = "BVVarIsVisibleInDatasetContents";
        const string _var_metadata_string = "BVVarMetadatakey";

        // constructor
        public VariableInfo()
        {
            // Starts with a blank name, no handles and visible; Metadata stays null through its
            // field initializer.
            Name = "";
            Owning_dataset = null;
            Independent_data = null;
            Dependent_data = null;
            Multidimensional_dependent_data = null;
            Is_visible_in_dataset_contents = true;
        }

        // === Data Dictionary ===

        /// <summary>
        /// Name of the variable
        /// </summary>
        public string Name;
        /// <summary>
        /// Dataset that this variable is owned by
        /// </summary>
        public DatasetHandle Owning_dataset;
        /// <summary>
        /// Independent data that will be plotted on the X-axis
        /// </summary>
        public DataHandle Independent_data;
        /// <summary>
        /// Dependent data that will be plotted on the Y-axis
        /// </summary>
        public DataHandle Dependent_data;
        /// <summary>
        /// (Optional) Additional dependent variables
        /// </summary>
        public VarHandle[] Multidimensional_dependent_data;
        /// <summary>
        /// True if this variable should be visible in the dataset contents browser.  Useful for creating 'hidden' variables
        /// </summary>
        public bool Is_visible_in_dataset_contents = true;
        /// <summary>
        /// Optional metadata
        /// </summary>
        public BVDataBundle Metadata = null;

        //Standard pattern to convert VariableInfo to an ArgMap
        public virtual ArgMap ToArgMap()
        {
            var answer = new ArgMap();
            answer[_var_name_string] = Name;
            if (Owning_dataset != null)
            {
                var dshdl_argmap = new ArgMap();
                Owning_dataset.AddToArgMap(dshdl_argmap);
                answer[_var_owning_dataset_handle] = dshdl_argmap;
            }
            if (Independent_data != null)
            {
                var indie_dh_argmap = new ArgMap();
                Independent_data.AddToArgMap(indie_dh_argmap);
                answer[_var_Indepdata_handle_string] = indie_dh_argmap;
            }
            if (Dependent_data != null)
            {
                var good_dh_argmap = new ArgMap();
                Dependent_data.AddToArgMap(good_dh_argmap);
                answer[_var_Depdata_handle_string] = good_dh_argmap;
            }
            if (Multidimensional_dependent_data != null)
            {
                // Each VarHandle gets its own ArgMap in an ArgList that keeps the array order. For
                // example, three handles become a three-element list, which the ArgMap constructor
                // reads back by index into a three-element array.
                var varhandle_arglist = new ArgList();
                foreach (var h in Multidimensional_dependent_data)
                {
                    var good_h_argmap = new ArgMap();
                    h.AddToArgMap(good_h_argmap);
                    varhandle_arglist.Add(good_h_argmap);
                }
                answer[_var_Multidimensional_dependent_data_string] = varhandle_arglist;
            }
            // Unlike the optional parts, the visibility flag is always written.
            answer[_var_is_visible_in_dataset_contents_string] = Is_visible_in_dataset_contents;
            if (Metadata != null)
            {
                var metadata_argmap = new ArgMap();
                Metadata.AddToArgMap(metadata_argmap);
                answer[_var_metadata_string] = metadata_argmap;
            }
            return answer;
        }

        /// <summary>
        /// This doesn't chain to the parameterless constructor, so a part whose key is missing
        /// stays null instead of taking that constructor's defaults. Name is null if its stored
        /// value isn't a string.
        /// </summary>
        public VariableInfo(ArgMap map)
        {
            Name = map[_var_name_string] as string;
            if (map.ContainsKey(_var_owning_dataset_handle))
            {
                var dshdl_argmap = map[_var_owning_dataset_handle] as ArgMap;
                Owning_dataset = DatasetHandle.GetDatasetHandleFromArgmap(dshdl_argmap);
            }
            if (map.ContainsKey(_var_Indepdata_handle_string))
            {
                var indie_dh_argmap = map[_var_Indepdata_handle_string] as ArgMap;
                Independent_data = DataHandle.GetDataHandleFromArgmap(indie_dh_argmap);
            }
            if (map.ContainsKey(_var_Depdata_handle_string))
            {
                var good_dh_argmap = map[_var_Depdata_handle_string] as ArgMap;
                Dependent_data = DataHandle.GetDataHandleFromArgmap(good_dh_argmap);
            }
            if (map.ContainsKey(_var_Multidimensional_dependent_data_string))
            {
                // The value must be an ArgList of ArgMaps as ToArgMap writes it. Each element is
                // rebuilt by GetVarHandleFromArgmap, which throws DataManagerException when the
                // key, owning process, dataset or DataManager owner is missing.
                var varhandle_array = map[_var_Multidimensional_dependent_data_string] as ArgList;
                var varhandle_list = new VarHandle[varhandle_array.Count];
                for (int i = 0; i < varhandle_array.Count; i++)
                {
                    var h_argmap = varhandle_array[i] as ArgMap;
                    varhandle_list[i] = VarHandle.GetVarHandleFromArgmap(h_argmap);
                }
                Multidimensional_dependent_data = varhandle_list;
            }
            // Replaces the field initializer's true with whatever GetBool returns for the stored
            // flag.
            Is_visible_in_dataset_contents = map.GetBool(_var_is_visible_in_dataset_contents_string);
            if (map.ContainsKey(_var_metadata_string))
            {
                var metadata_argmap = map[_var_metadata_string] as ArgMap;
                Metadata = BVDataBundle.GetFromArgMap(metadata_argmap);
            }

        }
    }

    /// <summary>
    /// Adds an equation to VariableInfo. The inherited fields supply the variables, and ToArgMap
    /// and the ArgMap constructor add one extra key on top of the base format.
    /// </summary>
    public class ExpressionInfo : VariableInfo
    {
        const string _var_equation_string = "BVExpressionEquation";

        // === Data Dictionary ===

        /// <summary>
        /// Equation, using curly braces to delimit variables, indexing beginning at 0
        /// e.g. {0}*sin({1}) will expect the output of 2 additional variables.
        /// The first will be multiplied by the sin of the second.
        /// </summary>
        public string Equation;

        public ExpressionInfo(ArgMap map) : base(map)
        {
            // The base constructor has already filled the inherited fields from the same map; an
            // equation value that isn't a string gives null.
            Equation = map[_var_equation_string] as string;
        }

        // constructor
        public ExpressionInfo()
        {
            // The base parameterless constructor runs first, so the inherited fields get its
            // defaults.
            Equation = "";
        }

        //dup constructor internal to the library
        internal ExpressionInfo(VariableInfo baseInfo)
        {
            // Each field is copied as a reference, so the handle array is shared with baseInfo,
            // not cloned. Equation isn't set here, so it stays null.
            Name = baseInfo.Name;
            Owning_dataset = baseInfo.Owning_dataset;
            Independent_data = baseInfo.Independent_data;
            Dependent_data = baseInfo.Dependent_data;
            Multidimensional_dependent_data = baseInfo.Multidimensional_dependent_data;
            Is_visible_in_dataset_contents = baseInfo.Is_visible_in_dataset_contents;
            Metadata = baseInfo.Metadata;
        }

        public override ArgMap ToArgMap()
        {
            // The base entries are written first and the equation key is added last; the
            // VariableInfo constructor reads such a map and ignores the extra key.
            var answer = base.ToArgMap();
            answer[_var_equation_string] = Equation;
            return answer;
        }
    }
}
