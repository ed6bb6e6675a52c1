using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Interface, between client and Data Manager
    /// </summary>
    public interface IDataManager
    {
        /// <summary>
        /// Handles a request message received from a client.
        /// </summary>
        /// <param name="opId">The operation ID.</param>
        /// <param name="payload">The arguments that came with the message sent by the client.</param>
        /// <returns>The return arguments.</returns>
        ArgMap ServiceHandler(string opId, ArgMap payload); 
    }
}
