/*
 * Gives a plugin a client for app events. Each topic name is prefixed with the base proxy's
 * serviceCommUniqueId and a dot, and the result is handed to the base Subscribe or Unsubscribe
 * together with the caller's callback.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.AppEvents
{
    public class AppEventsClient : TypeSystem.ServiceProxyBase
    {
        private static object syncRoot = new object();
        public AppEventsClient( string pluginName ) : base( pluginName, false )
        {
                
        }
        /// <summary>
        /// Subscribes to the UpdateAppEventsList topic, the name the server publishes under after
        /// its events list changes.
        /// </summary>
        public void SubscribeToEventsListChange( SubscriberCallback handlerDelegate )
        {            
            string uniqueId = this.GetEventUniqueID( AppEventsConstants.UpdateAppEventsList );
            base.Subscribe( uniqueId, handlerDelegate );
        }
        public void SubscribeEventListener( string topic, SubscriberCallback handlerDelegate )
        {
            string uniqueId = this.GetEventUniqueID( topic );
            base.Subscribe( uniqueId, handlerDelegate );
        }

        public void UnsubscribeEventListener( string topic, SubscriberCallback handlerDelegate )
        {
            string uniqueId = this.GetEventUniqueID( topic );
            base.Unsubscribe( uniqueId,handlerDelegate );
        }

        public string GetEventUniqueID( string appEventName )
        {
            // Example: prefix "p1" and event "Start" give "p1.Start".
            string uniqueId = $"{serviceCommUniqueId}.{appEventName}";
            return uniqueId;
        }
    }
}
