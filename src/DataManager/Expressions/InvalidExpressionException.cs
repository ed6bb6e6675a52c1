/*
 * Expression error that reuses DataManagerException's error numbers and message, or wraps another
 * exception.
 */
using System;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions
{
    [Serializable()]
    public class InvalidExpressionException : DataManagerException
    {
        internal InvalidExpressionException(DataManagerException.ErrorNumberEnum error_number,
            string error_message) :
            base(error_number, error_message)
        {
        }
        /// <summary>
        /// Passes the inner exception to the base constructor.
        /// </summary>
        internal InvalidExpressionException(Exception e)
            : base(e)
        {
        }
    }
}
