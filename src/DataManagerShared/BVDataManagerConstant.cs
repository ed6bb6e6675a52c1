using System;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// DataManagerConstants
    /// 
    /// Centralized constants for the BenchVue Project
    /// </summary>
    public class BVDataManagerConstant
    {
        /// <summary>
        /// For validation of Data file. Dataset must have this key in its metadata
        /// </summary>
        public const string BENCHVUE_DATASET_IDENTIFIER_KEY = "Data logged by";
        /// <summary>
        /// For validation of Data File. Data file must have this value for Identifier key in metadata
        /// </summary>
        public const string BENCHVUE_DATASET_IDENTIFIER_VALUE = "Keysight BenchVue";
        /// <summary>
        /// For validation of Data file. Data File may have this value fo identifier key in metadata
        /// </summary>
        public const string BENCHVUE_AGILENT_DATASET_IDENTIFIER_VALUE = "Agilent BenchVue";
        /// <summary>
        /// Dataset's config metadata Identifier
        /// </summary>
        public const string CONFIG_METADATA_IDENTIFIER = "Configuration";
        /// <summary>
        /// /HDF5 file extension
        /// </summary>
        public const string HDF5EXtension = ".HDF5";
        /// <summary>
        /// Dataset version
        /// </summary>
        public const string DATASET_VERSION = "Version";
        /// <summary>
        /// Hardware Channel count
        /// </summary>
        public const string HW_CHANNEL_COUNT = "HWChannelCount";
        /// <summary>
        /// This constant is used for backward compatibility when reading the old dataset. It was used when a name is provided for an trace that wasnt unique   
        /// </summary>
        public const string DATALOG_INDEXED_TRACE_NAME_PREFIX = "Indexed";
    }
}
