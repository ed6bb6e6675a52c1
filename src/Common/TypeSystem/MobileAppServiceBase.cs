/*
 * Base for mobile-app interop services that maps three request names from
 * MobileAppServiceConstants onto Start, Stop and an IsRunning query, which subclasses implement.
 * The base InteropsService constructor runs first, storing the id with the MobileInterop type and
 * establishing the remote connection. PopulateOperations then fills the operation table.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Provide common implementation of interops service for Mobile App
    /// </summary>
    public abstract class MobileAppServiceBase : InteropsService, IDisposable
    {
        #region Constructor
        public MobileAppServiceBase(string commUniqueId) : base(commUniqueId, InteropsServiceType.MobileInterop)
        {
            PopulateOperations();
        }
        #endregion

        #region private functions

        private void KFDestroy()
        {

        }

        private void PopulateOperations()
        {
            // A new dictionary replaces whatever _SupportedOperations held, so these three
            // handlers are the only ones registered, and Add throws on a duplicate name.
            _SupportedOperations = new Dictionary<string, KCFServiceDelegate>();
            _SupportedOperations.Add(MobileAppServiceConstants.MobileInteropStartRequest, MobileInteropStartRequest);
            _SupportedOperations.Add(MobileAppServiceConstants.MobileInteropStopRequest, MobileInteropStopRequest);
            _SupportedOperations.Add(MobileAppServiceConstants.MobileInteropIsRunningRequest, MobileInteropIsRunningRequest);
        }
        #endregion

        #region  Service function map
        private ArgMap MobileInteropStartRequest(ServiceParameters parms)
        {
            // Start and Stop are not wrapped in try/catch, so their exceptions leave the handler;
            // on success an empty map is returned.
            Start();
            return new ArgMap();
        }

        private ArgMap MobileInteropStopRequest(ServiceParameters parms)
        {
            Stop();
            return new ArgMap();
        }

        private ArgMap MobileInteropIsRunningRequest(ServiceParameters parms)
        {
            // The reply carries ErrorCode 0 with IsRunning, or ErrorCode -1 with ErrorDescription
            // holding the exception message when the IsRunning getter throws.
            int ret = 0;
            ArgMap Result = new ArgMap();
            try
            {
                Result["IsRunning"] = IsRunning;
            }
            catch (System.Exception Ex)
            {
                ret = -1;
                Result.Add("ErrorDescription", Ex.Message);
            }
            Result.Add("ErrorCode", ret);

            return Result;
        }
        #endregion

        #region Public functions

        public abstract void Start();
        public abstract void Stop();
        public abstract bool IsRunning { get; }
        #endregion

        public override void Dispose()
        {
        }
    }
}
