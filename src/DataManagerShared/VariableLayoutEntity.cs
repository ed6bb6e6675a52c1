/*
 * Holds the layout of one exported variable: a handle, a label for the independent data, labels
 * for the dependent data, and time settings. It converts that layout to an ArgMap and back. The
 * public constructors require both kinds of label. The protected ArgMap constructor reads back a
 * map shaped like the one ToArgMap builds and runs no label checks. It reads each key only when
 * present and otherwise keeps the field defaults. The properties assign fields directly, with no
 * checks.
 */
using System;
using System.Linq;

using Keysight.CommunicationsFabric.Protocol;

using Keysight.BenchVue.DataManagerShared;


namespace Keysight.BenchVue.DataManagerShared
{
    /*Data Model for Variable Layout entity shared by client stubs and server online module
     */


    public class VariableLayoutEntity
    {
        VarHandle _VarHandle;
        string _IndepLabel;
        string[] _DepenLabels;
        /// <summary>
        /// These initial values are what the first public constructor leaves in place, and what the
        /// ArgMap constructor keeps for any key absent from its map.
        /// </summary>
        bool _IsIndepdataATime = false;
        bool _timeInMicroSecondResolution = false;
        TimeFormat _TimeFormat = TimeFormat.eOleBinaryTime;
        bool _UseRelativeTime = false;

        //for serialization /deserialization purpose
        const string VariableLayoutEntityVarArgKey = "VariableLayoutEntityVarArgKey";
        /// <summary>
        /// ToArgMap writes under each key and the ArgMap constructor reads under the same one, so
        /// renaming a key on one side alone would drop that value when a map is read back.
        /// </summary>
        const string VariableLayoutEntityIndepLabelArgKey = "VariableLayoutEntityIndepLabelArgKey";
        const string VariableLayoutEntityDepenLabelArgKey = "VariableLayoutEntityDepenLabelArgKey";
		const string VariableLayoutEntityIsIndepdataATimeArgKey = "VariableLayoutEntityIsIndepdataATimeArgKey";
        const string VariableLayoutEntityTimeFormatArgKey = "VariableLayoutEntityTimeFormatArgKey";
        const string VariableLayoutEntityTimeResolutionArgKey = "VariableLayoutEntityTimeResolutionArgKey";
        const string VariableLayoutEntityUseRelativeTimeArgKey = "VariableLayoutEntityUseRelativeTimeArgKey";

		/// <summary>
		/// Leaves the time flags false and the format at eOleBinaryTime. The handle is not checked.
		/// Only the array is checked, not its entries, so a label array holding a single null
		/// passes.
		/// </summary>
		public VariableLayoutEntity( VarHandle varHandle, string indepLabel, string[] depenLabels )
        {
            _VarHandle = varHandle;
            _IndepLabel = indepLabel;
            _UseRelativeTime = false;
            if( string.IsNullOrEmpty( _IndepLabel))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.eINDEX_VAR_LAYOUT_NO_LABEL,
                    "In variable layout, Label for Independent data is not provided");
            }
            _DepenLabels = depenLabels;
            // On an array, Count() returns its length. So both a null array and an empty array
            // raise eINDEX_VAR_LAYOUT_NO_LABEL.
            if ( ( _DepenLabels == null) || (_DepenLabels.Count() == 0))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.eINDEX_VAR_LAYOUT_NO_LABEL,
                   "In variable layout, Label for dependent data are not provided");
            }
        }

        /// <summary>
        /// Same label checks as the first constructor, with the time flag and format also set. The
        /// fields are assigned before validation, but a throw means the caller never receives the
        /// object.
        /// </summary>
        public VariableLayoutEntity(VarHandle varHandle,  bool IsIndepdataATime, TimeFormat otimeFormat, string indepLabel, string[] depenLabels)
        {
            _IsIndepdataATime = IsIndepdataATime;
            _UseRelativeTime = false;
            _TimeFormat = otimeFormat;

            _VarHandle = varHandle;
            _IndepLabel = indepLabel;
            _DepenLabels = depenLabels;

            if (string.IsNullOrEmpty(_IndepLabel))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.eINDEX_VAR_LAYOUT_NO_LABEL,
                    "In variable layout, Label for Independent data is not provided");
            }
            _DepenLabels = depenLabels;
            if ((_DepenLabels == null) || (_DepenLabels.Count() == 0))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.eINDEX_VAR_LAYOUT_NO_LABEL,
                   "In variable layout, Label for dependent data are not provided");
            }
        }

        /// <summary>
        /// Starts with the reference fields null, then fills only those whose keys exist. A map
        /// without the label keys therefore yields null labels instead of an exception.
        /// </summary>
        protected VariableLayoutEntity(ArgMap oKfmap)
        {
            _VarHandle = null;
            _DepenLabels = null;
            _IndepLabel = null;
            _UseRelativeTime = false;
            if (oKfmap.ContainsKey(VariableLayoutEntityVarArgKey) == true)
            {
                ArgMap oVarArgMap= oKfmap[VariableLayoutEntityVarArgKey] as ArgMap;
                _VarHandle = VarHandle.GetVarHandleFromArgmap(oVarArgMap);
            }
            if (oKfmap.ContainsKey(VariableLayoutEntityIndepLabelArgKey) == true)
            {
                _IndepLabel = oKfmap[VariableLayoutEntityIndepLabelArgKey] as string;
            }
            if (oKfmap.ContainsKey(VariableLayoutEntityIsIndepdataATimeArgKey) == true)
            {
                _IsIndepdataATime = oKfmap.GetBool(VariableLayoutEntityIsIndepdataATimeArgKey);
            }
            if (oKfmap.ContainsKey(VariableLayoutEntityTimeResolutionArgKey) == true)
            {
                _timeInMicroSecondResolution = oKfmap.GetBool(VariableLayoutEntityTimeResolutionArgKey);
            }
            if (oKfmap.ContainsKey(VariableLayoutEntityUseRelativeTimeArgKey) == true)
            {
                _UseRelativeTime = oKfmap.GetBool(VariableLayoutEntityUseRelativeTimeArgKey);
            }
            if (oKfmap.ContainsKey(VariableLayoutEntityTimeFormatArgKey) == true)
            {
                // The format travels as an int and is cast back. Any integer is accepted,
                // including one that matches no TimeFormat member.
                _TimeFormat =(TimeFormat)oKfmap.GetInt(VariableLayoutEntityTimeFormatArgKey);
            }

            if (oKfmap.ContainsKey(VariableLayoutEntityDepenLabelArgKey) == true)
            {
                ArgList oDepeStrList = oKfmap[VariableLayoutEntityDepenLabelArgKey] as ArgList;
                _DepenLabels = new string[oDepeStrList.Count];
                // Starts at -1 because the index is incremented before use. For a three-item list
                // the writes land at 0, 1 and 2. An item that is not a string becomes null.
                int i = -1;
                foreach (object obj in oDepeStrList)
                {
                    _DepenLabels[++i] = obj as string;
                }
            }
        }

        /// <summary>
        /// Exposes the handle that ToArgMap serializes. Setting it to null makes ToArgMap omit the
        /// handle key.
        /// </summary>
        public VarHandle ExportVariable
        {
            get { return _VarHandle; }
            set { _VarHandle = value; }
        }
        public string IndepLabel
        {
            get { return _IndepLabel; }
            set { _IndepLabel = value; }
        }

        public string[] DepenLabels
        {
            get { return _DepenLabels; }
            set { _DepenLabels = value; }
        }

        public TimeFormat timeFormat
        {
            get { return _TimeFormat; }
            set { _TimeFormat = value; }
        }

        public bool IsIndepdataATime
        {
            get { return _IsIndepdataATime; }
            set { _IsIndepdataATime = value; }
        }

        public bool TimeInMicroSecondResolution
        {
            get { return _timeInMicroSecondResolution; }
            set { _timeInMicroSecondResolution = value; }
        }

        public bool UseRelativeTime
        {
            get { return _UseRelativeTime; }
            set { _UseRelativeTime = value; }
        }

        /// <summary>
        /// Builds a fresh map on each call. Traced round trip: an empty IndepLabel is not written,
        /// so the ArgMap constructor reads it back as null. An empty dependent array is not written
        /// either and also comes back null.
        /// </summary>
        internal ArgMap ToArgMap()
        {
            ArgMap oVarLayoutArgMap = null;
            oVarLayoutArgMap = new ArgMap();
            if (_VarHandle != null)
            {
                ArgMap oVarLayoutVarArgMap = new ArgMap();
                // The handle writes itself into its own nested map. The ArgMap constructor passes
                // that nested map to VarHandle.GetVarHandleFromArgmap.
                _VarHandle.AddToArgMap(oVarLayoutVarArgMap);
                oVarLayoutArgMap[VariableLayoutEntityVarArgKey] = oVarLayoutVarArgMap;
            }
            if (string.IsNullOrEmpty(_IndepLabel) == false)
            {
                oVarLayoutArgMap[VariableLayoutEntityIndepLabelArgKey] = _IndepLabel;
            }
            if (_DepenLabels != null && _DepenLabels.Count() > 0)
            {
                ArgList oDepeStrList = new ArgList();
                // Copies each label in array order, so the ArgMap constructor rebuilds the array
                // in the same order.
                foreach (string str in _DepenLabels)
                {
                    oDepeStrList.Add(str);
                }
                oVarLayoutArgMap[VariableLayoutEntityDepenLabelArgKey] = oDepeStrList;
            }
            // These four values are written unconditionally, unlike the fields above. A map from
            // ToArgMap therefore always carries the flags and format, and the ArgMap constructor's
            // key checks for them find a value.
            oVarLayoutArgMap[VariableLayoutEntityIsIndepdataATimeArgKey] = _IsIndepdataATime; // true or false;
			oVarLayoutArgMap[VariableLayoutEntityTimeResolutionArgKey] = _timeInMicroSecondResolution; // true or false;
            oVarLayoutArgMap[VariableLayoutEntityUseRelativeTimeArgKey] = _UseRelativeTime; // true or false;
            // Stored as an int so that the ArgMap constructor can read it with GetInt.
            oVarLayoutArgMap[VariableLayoutEntityTimeFormatArgKey] = (int)_TimeFormat;
            return oVarLayoutArgMap;
        }
    }
}
