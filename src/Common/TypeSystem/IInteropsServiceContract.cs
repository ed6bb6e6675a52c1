namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Application interop service contract
    /// </summary>
    public interface IInteropsServiceContract : IBenchVueService
    {

        /// <summary>
        /// return the service type of the interop
        /// </summary>
        InteropsServiceType GetServiceType { get; }

        /// <summary>
        /// CommUniqueID 
        /// </summary>
        string CommUniqueId { get; }

        /// <summary>
        /// Gracefully stops the interop service
        /// </summary>
        void Dispose();
    }
}
