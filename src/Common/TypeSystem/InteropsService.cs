/*
 * Abstract base for interop services that records a communication id and a service type and
 * exposes both read-only. The two-argument constructor also calls RemoteConnection.Establish and
 * then takes the CommunicationManager singleton, while the parameterless one leaves all three
 * fields unset. Dispose and the four service lifecycle callbacks do nothing here, so subclasses
 * override what they need.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public abstract class InteropsService : BenchVueServiceBase,IInteropsServiceContract
    {
        protected string _CommUniqueId;
        protected InteropsServiceType _ServiceType;
        protected ICommunicationManager _CommManager;

        public InteropsService()
        {
        }
        public InteropsService(string commUniqueId,InteropsServiceType type)
        {
            _CommUniqueId = commUniqueId;
            _ServiceType = type;

            RemoteConnection.Establish();
            _CommManager = CommunicationManager.Instance;
        }

        public string CommUniqueId
        {
            get
            {
                return _CommUniqueId;
            }
        }

        public InteropsServiceType GetServiceType
        {
            get
            {
                return _ServiceType;
            }
        }

        public virtual void Dispose()
        {
        }

        public override void ServicesStopped()
        {
        }
        public override void ServicesStarted()
        {
        }
        public override void ServicesPaused()
        {
        }
        public override void ServicesContinued()
        {
        }
    }
}
