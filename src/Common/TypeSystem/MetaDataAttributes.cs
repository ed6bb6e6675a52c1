using System.Collections.Generic;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;

namespace Keysight.BenchVue.Common.TypeSystem
{
	/// <summary>
	/// Standard  MetaData Attirbute 
	/// </summary>
	public class MetaDataAttributes
	{
		/// <summary>
		/// The constants in this class are the key strings for data-log metadata. Readers match on
		/// the string values, not on the constant names. A constant can therefore be renamed, but
		/// changing a value breaks lookups by any component still using the old string. The class
		/// holds no state, and the constants are reached through the type.
		/// </summary>
		public MetaDataAttributes ()
		{
		}

		/// <summary>
		/// Return the last scan number 
		/// </summary>
		public const string LAST_SCAN_NO = "LastScanNo";

		/// <summary>
		/// No of Data Count
		/// </summary>
		public const string NO_OF_DATA_COUNT = "DataCount";

		/// <summary>
		/// Comma Separated List of Data Channel
		/// </summary>
		public const string DATA_CHANNELS = "DataChannels";

		/// <summary>
		/// Logging Start Date time
		/// </summary>
		public const string LOG_START_TIME = "LoggingStartTime";

		/// <summary>
		/// Logging Stop Date time
		/// </summary>
		public const string LOG_STOP_TIME = "LoggingStopTime";

		/// <summary>
		/// Data Log Channel Count
		/// </summary>
		public const string CHANNEL_COUNT = "ChannelCount";

		/// <summary>
		/// Data Log Channel Ordering for the Tracepoint data
		/// </summary>
		public const string CHANNEL_ORDER = "ChannelOrder";

		/// <summary>
		/// Data Log ID - Unique ID for the data log
		/// </summary>
		public const string DATALOG_ID = "DatalogID";

		/// <summary>
		/// Data Log Name
		/// </summary>
		public const string DATALOG_NAME = "DatalogName";

		/// <summary>
		/// Application Name
		/// </summary>
		public const string APP_NAME = "ApplicationName";

		/// <summary>
		/// Instrument Serial Number
		/// </summary>
		public const string SERIAL_NO = "SerialNumber";

		/// <summary>
		/// Instrument Model Number
		/// </summary>
		public const string INST_MODEL_NO = "InstrumentModelNo";

		/// <summary>
		/// Instrument Address
		/// </summary>
		public const string INST_ADDRESS = "InstrumentAddress";

		/// <summary>
		/// Sample Count per Trace
		/// </summary>
		public const string SAMPLE_COUNT_PER_TRACE = "SampleCountPerTrace";

		/// <summary>
		/// No of Available Traces
		/// </summary>
		public const string NO_OF_AVAILABLE_TRACE = "NoOfAvailableTrace";

		/// <summary>
		/// Total Sample Count
		/// </summary>
		public const string TOTAL_SAMPLE_COUNT_FOR_AVAILABLE_TRACES =
			"SampleCountForAvailableTrace";
	}
}
