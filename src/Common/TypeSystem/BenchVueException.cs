using System;
using System.Linq;
using System.Runtime.InteropServices;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.TypeSystem.Interop;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;

namespace Keysight.BenchVue.Common.TypeSystem
{    
	/// <summary>
	/// Custom exception class to handle general BenchVue exceptions.
	/// </summary>
    public class BenchVueException : Exception
    {
        /// <summary>
        /// Error description
        /// </summary>
        public override string Message
        {
            // Message, ErrorCode and StackTrace all read KingfisherObject, not the base Exception,
            // so replacing that map changes what they return.
            get
            {
                return (string)this.KingfisherObject["ErrorDescription"];
            }
        }

		/// <summary>
		/// Error Code.
		/// </summary>
        public int ErrorCode
        {
            get
            {
                // A null code, which the ArgMap constructor stores when ErrorCode is absent,
                // reads as -1.
                return (int?)this.KingfisherObject["ErrorCode"] ?? -1;

            }
        }

		/// <summary>
		/// Call stack.
		/// </summary>
        public override string StackTrace
        {
            get
            {
                return (string)this.KingfisherObject["CallStack"];

            }
        }

		/// <summary>
		/// This object contains ErrorCode, ErrorDescription and CallStack.
		/// </summary>
        public ArgMap KingfisherObject;

        /// <summary>
        /// Creates an exception from a COM exception.
        /// </summary>
        public BenchVueException(COMException comException)
            : base(comException.Message, comException)
        {
            // ErrorCode here is the COM HRESULT.
            KingfisherObject = new ArgMap();
            KingfisherObject["ErrorDescription"] = comException.Message;
            KingfisherObject["CallStack"] = comException.StackTrace;
            KingfisherObject["ErrorCode"] = comException.ErrorCode;
        }

        /// <summary>
        /// Creates an exception from a generic Exception object 
        /// </summary>
        /// <param name="e"></param>
        /// <param name="errorCode"></param>
        public BenchVueException(Exception e, int errorCode = -1)
            : base(ErrorMessageProvider.GetErrorString(errorCode), e)
        {
            // Message returns e.Message, not the text looked up for errorCode that goes to the
            // base constructor.
            KingfisherObject = new ArgMap();
            KingfisherObject["ErrorDescription"] = e.Message;
            KingfisherObject["CallStack"] = e.StackTrace;
            KingfisherObject["ErrorCode"] = errorCode;
        }

        /// <summary>
        /// Creates an exception from a generic Exception object 
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="oBaseException"></param>
        /// <param name="nErrorCode"></param>
        public BenchVueException(string Message, Exception oBaseException, int nErrorCode = -1)
            : base(Message, oBaseException)
        {
            KingfisherObject = new ArgMap();
            KingfisherObject["ErrorDescription"] = Message;
            // No call stack is kept, so StackTrace returns null here rather than the inner
            // exception's trace.
            KingfisherObject["CallStack"] = null; 
            KingfisherObject["ErrorCode"] = nErrorCode;
        }
        

        /// <summary>
        /// Creates an exception from an exception message.
        /// </summary>
        /// <param name="message"></param>
        public BenchVueException(string message, string stackTrace = null)
            : base(message)
        {
            KingfisherObject = new ArgMap();
            KingfisherObject["ErrorDescription"] = message;
            KingfisherObject["CallStack"] = stackTrace;
            KingfisherObject["ErrorCode"] = -1;
        }


        /// <summary>
        /// Creates an exception from an exception code.
        /// </summary>
        /// <param name="nErrorCode"></param>
        public BenchVueException(int nErrorCode)
            : base(ErrorMessageProvider.GetErrorString(nErrorCode))
        {
            KingfisherObject = new ArgMap();
            KingfisherObject["ErrorDescription"] = ErrorMessageProvider.GetErrorString(nErrorCode);
            KingfisherObject["CallStack"] = null;
            KingfisherObject["ErrorCode"] = nErrorCode;
        }


        /// <summary>
        /// Creates an exception from error code and error message.
        /// </summary>
        /// <param name="nErrorCode"></param>
        /// <param name="ErrorMessage"></param>
        public BenchVueException(int nErrorCode, string ErrorMessage)
            : base(ErrorMessage)
        {
            KingfisherObject = new ArgMap();
            KingfisherObject["ErrorDescription"] = ErrorMessage;
            KingfisherObject["CallStack"] = null;
            KingfisherObject["ErrorCode"] = nErrorCode;
        }
 

        /// <summary>
        /// Creates an exception from error code and error message and CallStack.
        /// </summary>
        /// <param name="nErrorCode"></param>
        /// <param name="errorMsg"></param>
        /// <param name="CallStack"></param>
        public BenchVueException(int nErrorCode, string errorMsg, string CallStack)
            : base(errorMsg)
        {
            KingfisherObject = new ArgMap();
            KingfisherObject["ErrorDescription"] = errorMsg;
            KingfisherObject["CallStack"] = CallStack;
            KingfisherObject["ErrorCode"] = nErrorCode;
        }

        /// <summary>
        /// Creates an exception from an ArgMap
        /// </summary>
        /// <param name="map"></param>
        public BenchVueException(ArgMap map)
        {
            // When the map holds "Error", that nested ArgMap itself is used with no key checks,
            // replacing the empty map made above.
            KingfisherObject = new ArgMap();
            if (map.ContainsKey("Error"))
            {
                KingfisherObject = (ArgMap)map["Error"];
                return;
            }
            else
            {
                // Otherwise all three keys are always set, null when absent, so later reads find
                // the keys present.
                if (map.ContainsKey("ErrorCode"))
                {
                    KingfisherObject["ErrorCode"] = map["ErrorCode"];
                }
                else
                    KingfisherObject["ErrorCode"] = null;

                if (map.ContainsKey("ErrorDescription"))
                {
                    KingfisherObject["ErrorDescription"] = map["ErrorDescription"];
                }
                else
                    KingfisherObject["ErrorDescription"] = null;

                if (map.ContainsKey("CallStack"))
                {
                    KingfisherObject["CallStack"] = map["CallStack"];
                }
                else
                    KingfisherObject["CallStack"] = null;
            }
        }

        /// <summary>
        /// Converts an argmap object to a BenchVueException
        /// </summary>
        /// <param name="returnValue"></param>
        /// <returns></returns>
        public static BenchVueException GetExceptionObject(ArgMap returnValue)
        {
            // Defaults to -1 when the map has no code. A code that is present must be a boxed int.
            int nErrorCode = -1;
            if (returnValue.ContainsKey("ErrorCode")) 
                nErrorCode = (int) returnValue["ErrorCode"];

            string strErrorMsg = null;
            if (returnValue.ContainsKey("ErrorDescription"))
                strErrorMsg = (string)returnValue["ErrorDescription"];

            // A missing or empty description becomes a code text, e.g. "Error code: -1" when both
            // are absent.
            if (string.IsNullOrEmpty(strErrorMsg))
                strErrorMsg = "Error code: " + nErrorCode;

            string strCallStack = null;
            if (returnValue.ContainsKey("CallStack"))
                strCallStack = (string)returnValue["CallStack"];

            // This logs where the map is turned into an exception. The CallStack from the map is
            // kept separately.
            BenchVueLogger.Instance.Log("[BenchVueException] Creating exception object at call stack: {0}", Environment.StackTrace);

            // Goes through the code, message and stack constructor, so all three keys are set.
            return new BenchVueException(nErrorCode, strErrorMsg, strCallStack);
        }

        public override string ToString()
        {
            // Joins code, message and stack with spaces; code 5, message "x" and no stack give "5
            // x ".
            return string.Format("{0} {1} {2}", this.ErrorCode, this.Message, this.StackTrace);
        }

        public void Test()
        {

        }

	}
}
