using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Interface to provide functionalities to be only invoked by shell
    /// </summary>
    public interface IBenchVueService  
    {
        /// <summary>
        /// Checks if the operation can be handled by the given interface methods.
        /// </summary>
        /// <param name="OperationID"></param>
        /// <returns></returns>
        bool CanHandleServiceRequest(string OperationID);

        /// <summary>
        /// Call back delegate for borker functions.
        /// </summary>
        /// <param name="svcParms"></param>
        /// <returns></returns>
        ArgMap OnService(ServiceParameters svcParms);

        /// <summary>
        /// Method invoked when Service is stopped by Bench. Called when client disconnect without event.
        /// </summary>
        void ServicesStopped();

        /// <summary>
        /// Method invoked when Service is started by Bench
        /// </summary>
        void ServicesStarted();

        /// <summary>
        /// Method invoked when Service is Paused by Bench. Called when client disconnect event.
        /// </summary>
        void ServicesPaused();

        /// <summary>
        /// Method invoked when Service is Continued by Bench
        /// </summary>
        void ServicesContinued();

    }
}
