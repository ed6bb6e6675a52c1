/*
 * Exception type that only passes its message to the base Exception.
 */
using System;

namespace Keysight.BenchVue.Common.DefectReporter.Config
{
    class XsltFileNotFoundException : Exception
    {
        public XsltFileNotFoundException(string message)
            : base(message)
        {

        }
    }
}
