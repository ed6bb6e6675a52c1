using System;

using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Creates a fake service proxy of the given type
    /// </summary>
    /// <param name="fakeProxyType">type of the fake proxy</param>
    /// <returns>the fake service proxy</returns>
    public delegate IBenchVueServiceProxyBase GetFakeServiceProxyDelegate(Type fakeProxyType);

    /// <summary>
    /// Handler for a service request
    /// </summary>
    /// <param name="args">service parameters</param>
    /// <returns>the return arguments</returns>
    public delegate ArgMap KCFServiceDelegate(ServiceParameters args);
}
