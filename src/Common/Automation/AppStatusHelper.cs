using Keysight.CommunicationsFabric.Protocol;
using System;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Assists in managing AppStatus updates in ArgMaps
    /// </summary>
    public static class AppStatusHelper
    {
        /// <summary>
        /// Parse app status from provided Argmap
        /// </summary>
        /// <param name="map">Argmap consist of status key</param>
        /// <returns>Returns current AppStatus</returns>
        public static ApplicationCommunicationSessionStatus ParseStatus(ArgMap map)
        {
            // A missing status key usually means the call failed or timed out.
            if (map.ContainsKey("SessionStatusKey"))
            {
                // The status is read as a long, though ToArgMap writes an int.
                return (ApplicationCommunicationSessionStatus)map.GetLong("SessionStatusKey");
            }
            
            throw new Exception("AppSessionKey not available in GetStatus() Argmap. Possibly a timeout.");
        }

        /// <summary>
        /// Convert a status into an ArgMap wrapper
        /// </summary>
        /// <param name="status">AppStatus</param>
        /// <param name="map">Argmap interop architecture in BenchVue abd App</param>
        public static void ToArgMap(ApplicationCommunicationSessionStatus status, ArgMap map)
        {
            // Written as an int. Readers must accept it coming back as a long.
            map["SessionStatusKey"] = (int)status;
        }

        /// <summary>
        /// Convert ArgMap into an application status
        /// </summary>
        /// <param name="obj">Input status</param>
        /// <returns>Returns correspond AppStatus</returns>
        public static ApplicationCommunicationSessionStatus FromArgMap(object obj)
        {
            // Accepts a boxed long or int. Anything else, including null, maps to Bad.
            if (obj is long)
            {
                return (ApplicationCommunicationSessionStatus)((long)obj);
            }
            else if (obj is int)
            {
                return (ApplicationCommunicationSessionStatus)((int)obj);
            }
            return ApplicationCommunicationSessionStatus.Bad;
        }
    }
}
