using System;
using System.Collections.Generic;
using System.Threading;

using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Service Base class
    /// </summary>
    public abstract class SimpleServiceBase : ModelBase
    {
        #region Private Data

        /// <summary>
        /// Service
        /// </summary>
        protected MService _Service;

        /// <summary>
        /// Supported operations
        /// </summary>
        protected Dictionary<string, KCFServiceDelegate> _SupportedOperations;
        /// <summary>
        /// Communication channel name
        /// </summary>
        protected string _CommUniqueId;
        /// <summary>
        /// Service Display name
        /// </summary>
        protected string _DisplayName;

        #endregion

        #region Constructor
        /// <summary>
        /// SimpleServiceBase
        /// </summary>
        /// <param name="dispName">service name</param>
        public SimpleServiceBase(string dispName)
        {
            _DisplayName = dispName;
            // Each instance gets a unique service name, such as "AppCommSession" followed by a
            // 36-character GUID.
            _CommUniqueId = _DisplayName + Guid.NewGuid().ToString();
            _SupportedOperations = new Dictionary<string, KCFServiceDelegate>();
        }

        #endregion

        #region Communications Methods
        /// <summary>
        /// Start Comunication interop service to listen for application intiated request
        /// </summary>
        public void StartInterop()
        {
            _Service = new MService();
            _Service.ServiceName = _CommUniqueId;
            // The callback is attached before Start, so no request arrives without a handler.
            _Service.ServiceCalledCallback += OnServiceHandler;
            _Service.Start();

            // Make sure it is available before we try callbacks against it
            MUtilities.WaitForServiceReady(_CommUniqueId, 10000);
        }

        /// <summary>
        /// Add provided application operation to supported operations
        /// </summary>
        /// <param name="opId">Operation ID</param>
        /// <param name="handler">Kingfisher service delegate</param>
        public void AddSupportedOperation(string opId, KCFServiceDelegate handler)
        {
            // Dictionary.Add throws if the same opId is registered twice.
            _SupportedOperations.Add(opId, handler);
        }


        /// <summary>
        /// Handle KC operations sent by the application. Executes registed callback.
        /// </summary>
        /// <param name="svcParms">Input for registered callback from KC interop</param>
        protected virtual void OnServiceHandler(ServiceParameters svcParms)
        {
            // Technically we could run this inline, but creating a new Thread here (well, actually using the thread pool) will at least make sure that any
            // exceptions or very long-running handlers won't disrupt Kingfisher or leave hung responses by making sure it gets back to us.
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
            {
                ArgMap responseMap = null;
                try
                {
                    // Unknown or null operation ids get a null response map.
                    if ((svcParms.OperationId != null) && (_SupportedOperations.ContainsKey(svcParms.OperationId)))
                    {
                        responseMap = _SupportedOperations[svcParms.OperationId].Invoke(svcParms);
                    }

                    // No reply is sent once the remote connection is closed.
                    if (RemoteConnection.IsConnected())
                    {
                        svcParms.ResponseCallback(responseMap, null);
                    }
                }
                catch (Exception e)
                {
                    OnServiceExceptionOccurred(new Exception(string.Format("Keysight BenchVue encountered exception {0} handling request {1}. Stacktrace: " + e.StackTrace, e.Message, svcParms.OperationId), e));
                    try
                    {
                        if (RemoteConnection.IsConnected())
                        {
                            svcParms.ResponseCallback(null, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        OnServiceExceptionOccurred(ex);
                    }
                }
            });

        }

        /// <summary>
        /// Log exception ocuured while starting or handling service
        /// </summary>
        public virtual void OnServiceExceptionOccurred(Exception e)
        {
            BenchVueLogger.Instance.LogException(e,"Exception in the OnService handler");   
        }

        /// <summary>
        /// Diable communication interop
        /// </summary>
        public void DisposeKingfisher()
        {
            if (_Service != null)
            {
                _Service.Close();
            }

            // Also closes the remote connection, after which no handler replies are sent.
            RemoteConnection.Close();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Dispose currrent service
        /// </summary>
        protected override void OnDispose()
        {
            if (_Service != null)
            {
                _Service.Close();
            }            
        }

        #endregion

    }
}
