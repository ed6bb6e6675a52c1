using System.Diagnostics;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Threading
{
    /// <summary>
    /// Who holds or asks for an instrument's lock: the owning program and process. Sent to the
    /// instrument service as a map.
    /// </summary>
    public class ResourceLockContext
    {
        public string Owner;
        public int ProcessId;

        /// <summary>The context of this process.</summary>
        public ResourceLockContext()
        {
            var process = Process.GetCurrentProcess();
            Owner = process.ProcessName;
            ProcessId = process.Id;
        }

        public ResourceLockContext(ArgMap map)
        {
            Owner = map.GetString("Owner", null);
            ProcessId = map.GetInt("ProcessId", 0);
        }

        public ArgMap ToArgArray()
        {
            var map = new ArgMap();
            map["Owner"] = Owner;
            map["ProcessId"] = ProcessId;
            return map;
        }
    }
}
