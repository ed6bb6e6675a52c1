using Keysight.CommunicationsFabric.Protocol;using System;
using System.Text;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Argument that will be passed when the event @ApplicationCrashDetected happens.
    /// For example, we know which resource descriptor is involved in this transaction,
    /// so that the errors can immediately report back, which is better than using the time out.
    /// </summary>
    public class LaunchFailureArgs : EventArgs
    {
        /// <summary>
        /// Resource descriptor where to launch.
        /// </summary>
        public string ResourceDescriptor
        {
            // Both properties read and write the map directly, so the properties and
            // KingfisherObject never disagree.
            get { return KingfisherObject.GetString("ResourceDescriptor"); }
            set { KingfisherObject["ResourceDescriptor"] = value; }
        }

        /// <summary>
        /// PID for the process that this @ApplicationCrashDetected is related to.
        /// </summary>
        public int PID
        {
            get { return KingfisherObject.GetInt("PID"); }
            set { KingfisherObject["PID"] = value; }
        }

        /// <summary>
        /// ArgMap object.
        /// </summary>
        public ArgMap KingfisherObject = new ArgMap() 
        {
            {"ResourceDescriptor", null },
            {"PID", -1 } 
        };

        /// <summary>
        /// Constructor.
        /// </summary>
        public LaunchFailureArgs(ArgMap obj)
        {
            // Replaces the default map with the caller's map itself. Later setter calls therefore
            // write into the caller's map.
            KingfisherObject = obj;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public LaunchFailureArgs(string rd, int pid)
        {
            // Writes into the default map, whose entries start as null and -1 until these setters
            // run.
            ResourceDescriptor = rd;
            PID = pid;
        }
    }
}
