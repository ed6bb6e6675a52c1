using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Automation
{
	/// <summary>
	/// A automation verb call could return data that are in various types. CallResult is used to pass back error code, exception, message and data (in the form
	/// of an automation property).
	/// </summary>
	public class CallResult
	{
		/// <summary>
		/// The Arg Key that is used to identify the CallResult inside an ArgMap
		/// </summary>
		public const string CallResultArgKey = "CallResult";
		/// <summary>
		/// These key names are what ToArgMap writes and what the ArgMap constructor reads first.
		/// Changing one breaks exchange with any side that still uses the old name.
		/// </summary>
		private const string MessageArgKey = "MessageArgKey";
		private const string ErrorCodeArgKey = "ErrorCodeArgKey";
		private const string ExceptionArgKey = "ExceptionArgKey";
		private const string ResultPropertyArgKey = "ResultPropertyArgKey";

		/// <summary>
		/// Creates a new CallResult object with no values set except a OK (0) return code
		/// </summary>
		public CallResult()
		{
			_message = "";
			_errorCode = 0;
			_exception = null;
			_resultProperty = null;
		}

		/// <summary>
		/// Create a new call result with an property result, error code, message and exception
		/// </summary>
		/// <param name="resultProperty">The returned automation property</param>
		/// <param name="code">The error code, 0 indicates no error</param>
		/// <param name="message">A Message</param>
		/// <param name="exp">If an error: an exception</param>
		public CallResult(IBenchVueAutomationProperty resultProperty, int code = 0, string message = "", BenchVueException exp = null)
		{
			this._message = message;
			this._errorCode = code;
			this._exception = exp;
			this._resultProperty = resultProperty;
		}

		/// <summary>
		/// Create a new call result with an error code, message and exception
		/// </summary>
		/// <param name="nError">The error code, 0 indicates no error</param>
		/// <param name="message">A Message</param>
		/// <param name="exp">If an error: an exception</param>
		public CallResult(int nError, string message = "", BenchVueException exp = null)
		{
			this._message = message;
			this._errorCode = nError;
			this._exception = exp;
			this._resultProperty = null;
		}

		/// <summary>
		/// Creates a new call result using the exception, uses 100 for its error code and -1 for the error code of the wrapped exception
		/// </summary>
		/// <param name="exp">If an error: an exception</param>
		public CallResult(System.Exception exp)
		{
			_message = exp.Message;
			// Error code 100 marks a result built from a raw exception, and the wrapped
			// BenchVueException carries -1. A null exception throws here because Message is read
			// first.
			_errorCode = 100;

			_exception = new BenchVueException(exp, -1);
		}

		/// <summary>
		/// Converts an Wsl ArgMap object to a BenchVue CallResult, formats the Wsl ArgMap into CallResult
		/// </summary>
		public CallResult(ArgMap map)
		{
			// Message starts from MessageArgKey with an empty default. It is set again below,
			// where the legacy "ReturnMessage" is the fallback.
			_message = map.GetString(MessageArgKey, "");

			// The current key wins over the legacy "ReturnCode". With neither key present the
			// error code stays 0, so the result reads as OK.
			if (map.ContainsKey(ErrorCodeArgKey))
				_errorCode = map.GetInt(ErrorCodeArgKey);
			else if (map.ContainsKey("ReturnCode"))
				_errorCode = map.GetInt("ReturnCode");

			if (map.ContainsKey(MessageArgKey))
				_message = map.GetString(MessageArgKey);
			else if (map.ContainsKey("ReturnMessage"))
				_message = map.GetString("ReturnMessage");

			// The current key wins over the legacy "ReturnExpception", which only matches with
			// exactly that spelling.
			if (map.ContainsKey(ExceptionArgKey))
			{
				ArgMap exArgMap = map[ExceptionArgKey] as ArgMap;
				_exception = BenchVueException.GetExceptionObject(exArgMap);
			}
			else if (map.ContainsKey("ReturnExpception"))
			{
				ArgMap exArgMap = map["ReturnExpception"] as ArgMap;
				_exception = BenchVueException.GetExceptionObject(exArgMap);
			}

			// The current key wins over the legacy "Property" that the automation server's
			// return maps carry. If neither is present, ResultProperty stays null.
			if (map.ContainsKey(ResultPropertyArgKey))
			{
				ArgMap apMap = map[ResultPropertyArgKey] as ArgMap;
				_resultProperty = BenchVueAutomationProperty.FromArgMap(apMap);
			}
			else if (map.ContainsKey("Property"))
			{
				_resultProperty = BenchVueAutomationProperty.FromArgMap(map["Property"] as ArgMap);
			}
		}

		/// <summary>
		/// Error code of this call, 0 indicates OK
		/// </summary>
		public int ErrorCode
		{
			get { return _errorCode; }
		}
		private int _errorCode;

		/// <summary>
		/// Message indicating the resulted of this call
		/// </summary>
		public string Message
		{
			get { return _message; }
		}
		private string _message;

		/// <summary>
		/// Exception
		/// </summary>
		public BenchVueException Exception
		{
			get { return _exception; }
		}
		private BenchVueException _exception;

		/// <summary>
		/// User data that is returned from this call
		/// </summary>
		public IBenchVueAutomationProperty ResultProperty
		{
			get { return _resultProperty; }
			set { _resultProperty = value; }
		}
		private IBenchVueAutomationProperty _resultProperty;

		/// <summary>
		/// Converts a CallResult to a boolean based on if it has an error, 0 means OK
		/// </summary>
		/// <param name="result">The CallResult to convert</param>
		/// <returns>True if this call has no error</returns>
		public static bool operator true(CallResult result)
		{
			// Lets a CallResult stand in a condition, as in if (result); a null result throws
			// here. Only ErrorCode is checked, so a result with an Exception but code 0 still
			// counts as OK.
			if (result.ErrorCode == 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Converts a CallResult to a boolean based on if it has an error, not 0 means errors
		/// </summary>
		/// <param name="result">The CallResult to convert</param>
		/// <returns>False if this call has no error</returns>
		public static bool operator false(CallResult result)
		{
			if (result.ErrorCode != 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Converts this object to an Wsl protocol maps
		/// </summary>
		/// <returns>A protocol map</returns>
		public ArgMap ToArgMap()
		{
			// Only the current key names are written; the legacy names are read but never
			// produced.
			ArgMap am = new ArgMap();
			am[ErrorCodeArgKey] = _errorCode;
			am[MessageArgKey] = _message;

			// A null exception or property is left out of the map rather than written as a null
			// entry.
			if (_exception != null)
				am[ExceptionArgKey] = _exception.KingfisherObject;
			if (_resultProperty != null)
				am[ResultPropertyArgKey] = _resultProperty.ToArgMap();

			return am;
		}
	}
}
