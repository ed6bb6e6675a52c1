/*
 * Sends pop-in and pop-out requests from an application to the pop-in service, by default the one
 * named BenchInteropBenchPopServiceName. The constructor sets up the remote connection and waits,
 * with a limit of 1500, for that service to be ready, so creating an instance can block. PopIn is
 * sent without waiting for a reply, while PopOut waits up to Constant.DefaultKFCallTimeout.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    public class BenchPopInShellServiceProxy : IDisposable
    {
        ICommunicationManager _CommMgr;
        String _Server;

        #region Constructor
        public BenchPopInShellServiceProxy(String server = null)
        {
            if (server == null)
                server = BenchAppServiceConstants.BenchInteropBenchPopServiceName;

            this._Server = server;

            RemoteConnection.Establish();
            this._CommMgr = CommunicationManager.Instance;
            MUtilities.WaitForServiceReady(this._Server, 1500);
        }
        #endregion

        #region App Methods

        public void PopIn(String applicationName, ArgMap popInArgs)
        {
            var argmap = new ArgMap();
            argmap.Add("ApplicationName", applicationName);
            argmap.Add("BenchPopInClientArgs", popInArgs);
            this._CommMgr.Call(this._CommMgr.ServiceNode, this._Server,
                BenchAppServiceConstants.BenchInteropClientRequestPopIn, argmap);
        }

        public void PopOut(String applicationName)
        {
            var argmap = new ArgMap();
            argmap.Add("ApplicationName", applicationName);
            this._CommMgr.CallWait(this._CommMgr.ServiceNode, this._Server,
                BenchAppServiceConstants.BenchInteropClientRequestPopOut, argmap, Constant.DefaultKFCallTimeout);
        }

        #endregion

        /// <summary>
        /// The method is empty, so a using block only limits the object's scope.
        /// </summary>
        public void Dispose()
        {
        }


    }
}
