using System;
using System.Diagnostics;

using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Proxy for v3.1 and beyond
    /// </summary>
    public class ApplicationCommunicationSessionProxy : ServiceProxyBase
    {
        /// <summary>
        /// Operation ID
        /// </summary>
        public string OpId;

        /// <summary>
        /// Session ID
        /// </summary>
        public string SessionId;

        /// <summary>
        /// Cancelled or not
        /// </summary>
        private bool _Cancelled;

        /// <summary>
        /// Timeout for waiting and session execution
        /// </summary>
        public TimeSpan SessionTimeout = TimeSpan.FromMilliseconds(10000);

        /// <summary>
        /// Initilize session
        /// </summary>
        /// <param name="sessionId"></param>
        public ApplicationCommunicationSessionProxy(string sessionId) : base (sessionId, true)
        {
            SessionId = sessionId;
        }

        /// <summary>
        /// Cancel the selected session
        /// </summary>
        public new void Cancel()
        {   
            // Set before the call, so a status poll during or after the cancel returns Cancelled
            // without a remote call.
            _Cancelled = true;
            CallWait("AppSessionCancel", null);
        }

        /// <summary>
        /// Get current application session status
        /// </summary>
        /// <returns></returns>
        public ApplicationCommunicationSessionStatus GetStatus()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();            

            // Up to 3 attempts. Each status call can wait the full SessionTimeout, so about 30 s
            // at the default before Bad is returned.
            int retryCount = 3;

            while (retryCount > 0)
            {
                retryCount--;

                try
                {
                    // If the device service is not there anymore, we know that the session is dead
                    if (CommunicationDirectory.GetInstance().FindServiceByName(SessionId, "service") == null)
                    {
                        // If the session service is no longer registered, its host has gone, and
                        // no retry is made.
                        BenchVueLogger.Instance.Log("[ApplicationCommunicationSessionProxy] Service not available, returning Bad Status.");
                        return ApplicationCommunicationSessionStatus.Bad;
                    }

                    // If cancelled, return it without making a call
                    if (_Cancelled)
                    {
                        return ApplicationCommunicationSessionStatus.Cancelled;
                    }

                    // Throws when the reply has no status key, which counts as a failed attempt
                    // and is retried.
                    return AppStatusHelper.ParseStatus(CallWait("AppSessionGetStatus", null, SessionTimeout));
                }
                catch (Exception e)
                {
                    BenchVueLogger.Instance.Log(e.Message);
                    BenchVueLogger.Instance.Log("[ApplicationCommunicationSessionProxy] GetStatus timed out and took longer than " + SessionTimeout + " ms");
                }    
            }

            // See what happened in the loop, if we have been cancelled we want to know about that
            if (_Cancelled)
            {
                // A cancel wins over Bad, even when every attempt failed.
                return ApplicationCommunicationSessionStatus.Cancelled;
            }

            return ApplicationCommunicationSessionStatus.Bad;            
        }

        /// <summary>
        /// Get async output
        /// </summary>
        /// <returns></returns>
        public ArgMap GetResult()
        {
            return CallWait("AppSessionGetResult", null);
        }
    }
}
