using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Abstract implementation of IBenchVueService providing standard CCL service management.
    /// </summary>
    public abstract class BenchVueServiceBase : IBenchVueService
    {
        #region Data Members

        /// <summary>
        /// The operations supported by the service.
        /// </summary>
        protected Dictionary<string, KCFServiceDelegate> _SupportedOperations;

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        public BenchVueServiceBase()
        {
            // Maps operation name to handler. Each name can be registered only once, because
            // AddOperationHandler uses Dictionary.Add.
            _SupportedOperations = new Dictionary<string, KCFServiceDelegate>();
        }

        #endregion

        #region Abstract Members

        /// <summary>
        /// Called when the services are stopped.
        /// </summary>
        public abstract void ServicesStopped();

        /// <summary>
        /// Called when the services are started.
        /// </summary>
        public abstract void ServicesStarted();

        /// <summary>
        /// Called when the services are paused.
        /// </summary>
        public abstract void ServicesPaused();

        /// <summary>
        /// Called when the services are continued.
        /// </summary>
        public abstract void ServicesContinued();

        #endregion

        #region IBenchVueService Members

        /// <summary>
        /// Indicates whether the service can handle the specific service request.
        /// </summary>
        /// <param name="opId">The operation ID.</param>
        /// <returns>True if the service can handle the service request, false otherwise.</returns>
        public virtual bool CanHandleServiceRequest(string opId)
        {
            // Exact, case-sensitive match with the default string comparer.
            return _SupportedOperations.Keys.Contains(opId);
        }

        /// <summary>
        /// Called when a Service must perform an operation.
        /// </summary>
        /// <param name="svcParms">The service parameter.</param>
        /// <returns>The result arg map or null.</returns>
        public virtual ArgMap OnService(ServiceParameters svcParms)
        {
            ArgMap returnArgs = null;

            // A null or unregistered operation id returns null rather than throwing, so callers
            // cannot tell it apart from a handler that returned null.
            if (null != svcParms.OperationId && _SupportedOperations.ContainsKey(svcParms.OperationId))
            {
                returnArgs = _SupportedOperations[svcParms.OperationId](svcParms);
            }

            return returnArgs;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Without an explicit delegate, the handler is found by name via reflection and must match
        /// the KCFServiceDelegate signature, or CreateDelegate throws. Registering the same
        /// operation twice throws ArgumentException.
        /// </summary>
        protected void AddOperationHandler<TProperty>(Expression<Func<TProperty>> operationNamePropertyExpression, KCFServiceDelegate handlerDelegate = null)
        {
            string opName = ServiceUtility.GetOperationNameFromEnum<TProperty>(operationNamePropertyExpression);

            if(handlerDelegate == null)
            {
                var methodName = ServiceUtility.GetOperationHandlerNameFromEnum<TProperty>(operationNamePropertyExpression);
                // GetType returns the runtime type, so handlers declared in derived classes are
                // found. Private methods declared in a base class are not, and overloads of the
                // name make GetMethod throw AmbiguousMatchException.
                MethodInfo methodInfo = (this.GetType()).GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (methodInfo != null)
                {
                    handlerDelegate = (KCFServiceDelegate)Delegate.CreateDelegate(typeof(KCFServiceDelegate), this, methodInfo);
                }

                else
                {
                    throw new Exception("Unable to find handle method " + methodName);
                }   
            }

            _SupportedOperations.Add(opName, handlerDelegate);
        }

        protected void Publish<TProperty>(Expression<Func<TProperty>> topicNamePropertyExpression, ArgMap parameters = null)
        {
            var topicName = ServiceUtility.GetOperationNameFromEnum<TProperty>(topicNamePropertyExpression);

            // A null payload becomes an empty map, so subscribers always get a map.
            if (parameters == null)
            {
                parameters = new ArgMap();
            }

            CommunicationManager.Instance.Publish(topicName, parameters);
        }
        #endregion

    }
}
