/*
 * Static profiling hooks with empty bodies, marked Conditional("DEBUG"), so the compiler drops
 * every call to them from builds without DEBUG defined.
 */
using System.Diagnostics;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class FunctionCallTimeProfiler
    {
        [Conditional("DEBUG")]
        public static void OpenSession(string FileName)
        {
        }

        [Conditional("DEBUG")]
        public static void Start()
        {
        }

        [Conditional("DEBUG")]
        public static void Stop(string Message = "")
        {
        }

        [Conditional("DEBUG")]
        public static void CloseSession()
        {

        }
    }
}
