/*
 * Fixes the base proxy to a single constant back-end service name, so creating one runs the base
 * constructor's connection logic for that service.
 */
using System.Linq.Expressions;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    ///<summary> Base proxy class for Connectivity Services</summary>
	public class BenchVueServiceProxyBase : ServiceProxyBase
    {
        public BenchVueServiceProxyBase()
            : base(Constant.InstStudio_BackEndServiceName)
        {
        }
    }
}
