namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// What every backend service proxy is: the type BenchVueServiceProxyClassFactory creates and fakes.
    /// </summary>
    public interface IBenchVueServiceProxyBase
    {
    }
}
