/*
 * Holds the descriptive summary of a dataset, such as its app model, creation and stop times,
 * instruments, channel count, variable and display names, namespace names, a screen dump and a
 * data preview, and moves it through an ArgMap. AddToArgMap nests every field in one child map
 * under a single key of the payload. The ArgMap constructor reads that child map back, keeping the
 * defaults set by the parameterless constructor for any field that is absent. Optional parts are
 * written only when present and read only when their key exists, so both sides must use the same
 * key constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManagerShared
{
    // this is the class that a dataset knows about itself
    public class DatasetContents
    {
        /// <summary>
        /// Keys inside the nested contents map; DatasetContentsString is the only one used on the
        /// outer payload.
        /// </summary>
        const string DatasetContentsString = "__BV_contents_dataset_contents";
        const string NamespaceNamesString = "__BV_contents_namespace_names";
        const string AppModelString = "__BV__contents_app_model";
        const string CreationTimeString = "__BV__contents_creation_time";
        const string StoppedTimeString = "__BV__contents_stopped_time";
        const string InstrumentString = "__BV__contents_instrument";
        const string InstrumentListString = "__BV__contents_instrument_list";
        const string NumChannelsString = "__BV__contents_num_channels";
        const string NumdataPointsString = "__BV__contents_num_data_points";
        const string VariableHwChannelString = "__BV__contents_Variable_HwChannel";
        const string VariableTraceTypeString = "__BV__contents_Variable_TraceType";
        const string PrimaryFileString = "__BV__contents_primary_file";
        const string TestDescriptionString = "__BV__contents_test_description";
        const string TestNameString = "__BV__contents_test_name";
        const string TypeOfMeasDataString = "__BV__contents_type_of_data";
        const string VariableNamesString = "__BV__contents_variable_names";
        const string DisplayNamesString = "__BV__contents_display_names";
        const string ScreenDumpPreviewDataString = "__BV__screen_dump_preview_data";
        const string ScreenDumpDataTypeString = "__BV__screen_dump_preview_data_type";
        const string DataPreviewString = "__BV__data_preview";
        public String AppModel { get; internal set; }
        public DateTime DateAndTimeOfCreation { get; internal set; }
        public DateTime DateAndTimeWhenStopped { get; internal set; }
        public String Instrument { get; internal set; }
        public List<string> Instruments { get; internal set; }
        public Int32 NoOfChannel { get; internal set; }
        public List<String> VariableNames { get; internal set; }
        public List<String> DisplayNames { get; internal set; }
        /// <summary>
        /// The parameterless constructor does not set this, so it stays null unless the payload
        /// carries namespace names.
        /// </summary>
        public List<String> NamespaceNames { get; internal set; }
        public String PrimaryFile { get; internal set; }
        public byte[] ScreenDumpData { get; internal set; }
        public ScreenDumpType ScreenDumpDataType { get; internal set; }
        public BVMultidimensionalDataReadOnly PreviewData { get; internal set; }
        public String TestDescription { get; internal set; }
        public String TestName { get; internal set; }

        /// <summary>
        /// Supplies the defaults for a new object, which the reading constructor keeps for every
        /// field the payload lacks; ScreenDumpDataType is left at its enum default and
        /// NamespaceNames at null.
        /// </summary>
        internal DatasetContents()
        {
                AppModel = String.Empty;
                DateAndTimeOfCreation = DateTime.Now;
                DateAndTimeWhenStopped = DateTime.Now;
                Instrument = String.Empty;
                Instruments = new List<string>();
                NoOfChannel = 0;
                PrimaryFile = String.Empty;
                TestDescription = String.Empty;
                TestName = String.Empty;
                VariableNames = new List<string>();
                DisplayNames = new List<string>();
                ScreenDumpData = null;
                PreviewData = null;
        }
        internal void AddToArgMap(ArgMap payload)
        {
            ArgMap contents = new ArgMap();

            contents.Add(AppModelString, AppModel);
            // Times are stored as ticks, so the DateTimeKind is not carried; a value read back is
            // built with Unspecified kind.
            contents.Add(CreationTimeString, DateAndTimeOfCreation.Ticks);
            contents.Add(StoppedTimeString, DateAndTimeWhenStopped.Ticks);
            contents.Add(InstrumentString, Instrument);

            // An empty or null list writes no entry at all, and the reader then keeps its empty
            // default list.
            if (Instruments != null && Instruments.Count > 0)
            {
                ArgMap instr_list = new ArgMap();
                int i = 0;
                foreach (string instr in Instruments)
                {
                    // Each instrument gets its own key, made of the instrument key plus its index,
                    // so a list of two is stored under index 0 and index 1 in the child map.
                    instr_list.Add(InstrumentString + i.ToString(), instr);
                    i++;
                }
                contents.Add(InstrumentListString, instr_list);
            }

            contents.Add(NumChannelsString, NoOfChannel);
            contents.Add(PrimaryFileString, PrimaryFile);
            contents.Add(TestDescriptionString, TestDescription);
            contents.Add(TestNameString, TestName);

            // Display names are written only together with variable names; when they are absent,
            // the reader falls back to the variable names.
            if (VariableNames != null)
            {
                contents.Add(VariableNamesString, VariableNames.ToArray());
                contents.Add(DisplayNamesString, DisplayNames.ToArray());
            }
            if (ScreenDumpData != null)
            {
                // The screen dump type is written only with the image bytes, and the reader reads
                // it only under the same condition.
                contents.Add(ScreenDumpPreviewDataString, ScreenDumpData);
                contents.Add(ScreenDumpDataTypeString, (short)ScreenDumpDataType);
            }
            if (PreviewData != null)
            {
                // The preview adds its own entries to the same contents map, so its keys share
                // that map with the keys above.
                PreviewData.AddToArgMap(contents);
            }
            if (NamespaceNames != null && NamespaceNames.Count > 0)
            {
                contents.Add(NamespaceNamesString, NamespaceNames.ToArray());
            }
            // Everything goes under one key of the outer payload, the key the reading constructor
            // looks for.
            payload.Add(DatasetContentsString, contents);
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the early return below leaves a fully
        /// defaulted object rather than null fields.
        /// </summary>
        internal DatasetContents(ArgMap payload)
            : this()
        {
            // this implies that the payload is not intended for us.
            if (!payload.Contains(DatasetContentsString))
                return;
            ArgMap contents = payload.GetArgMap(DatasetContentsString);
            AppModel = contents.GetString(AppModelString, string.Empty);
            // A missing time reads as the current time at the moment of reading.
            DateAndTimeOfCreation = new DateTime(contents.GetLong(CreationTimeString, DateTime.Now.Ticks));
            DateAndTimeWhenStopped = new DateTime(contents.GetLong(StoppedTimeString, DateTime.Now.Ticks));
            Instrument = contents.GetString(InstrumentString, string.Empty);
            if (contents.ContainsKey(InstrumentListString))
            {
                Instruments = new List<string>();
                ArgMap instr_list = contents.GetArgMap(InstrumentListString);
                // Reads indices from 0 upward and stops at the first missing one; if indices 0, 1
                // and 3 were present, only the first two would be loaded.
                for (int i = 0; instr_list.ContainsKey(InstrumentString + i.ToString()); i++)
                {
                    Instruments.Add(instr_list.GetString(InstrumentString + i.ToString()));
                }
            }
            NoOfChannel = contents.GetInt(NumChannelsString, 0);

            // this line and the next are only for backwards compatibility 
            long[] loaded_measoffline_data = (long[])contents.Get(NumdataPointsString, null);
            loaded_measoffline_data = loaded_measoffline_data != null ? loaded_measoffline_data : new long[0];

            PrimaryFile = contents.GetString(PrimaryFileString, string.Empty);
            TestDescription = contents.GetString(TestDescriptionString, string.Empty);
            TestName = contents.GetString(TestNameString, string.Empty);

            // this line and the next are only for backwards compatibility 
            short[] loaded_type_of_meas_data = (short[])contents.Get(TypeOfMeasDataString, null);
            loaded_type_of_meas_data = loaded_type_of_meas_data != null ? loaded_type_of_meas_data : new short[0];

            UnitEnum[] type_of_meas_data = new UnitEnum[loaded_type_of_meas_data.Length];
            for (int i = 0; i < loaded_type_of_meas_data.Length; i++)
            {
                type_of_meas_data[i] = (UnitEnum)loaded_type_of_meas_data[i];
            }
            if (contents.ContainsKey(VariableNamesString))
            {
                // The stored value is a string array, which is copied into a new list.
                VariableNames = ((string[])contents.Get(VariableNamesString)).ToList<string>();
            }
            if (contents.ContainsKey(DisplayNamesString))
            {
                DisplayNames = ((string[])contents.Get(DisplayNamesString)).ToList<string>();
            }
            else
            {
                // The fallback shares the VariableNames list object, so a change made through
                // either property shows in both.
                DisplayNames = VariableNames;
            }
            if (contents.ContainsKey(ScreenDumpPreviewDataString))
            {
                ScreenDumpData = (byte[])contents.Get(ScreenDumpPreviewDataString);
                ScreenDumpDataType = (ScreenDumpType)contents.GetShort(ScreenDumpDataTypeString);
            }
            if (contents.ContainsKey(NamespaceNamesString))
            {
                NamespaceNames = ((string[])contents.Get(NamespaceNamesString)).ToList<string>();
            }
            // Reads the preview from the contents map that PreviewData.AddToArgMap wrote into.
            PreviewData = contents.GetVarData();
        }    
    }
}
