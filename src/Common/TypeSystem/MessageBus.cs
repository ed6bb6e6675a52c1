/*
 * Routes messages to handlers by message type, keeping each type's handlers in a list of plain
 * objects and calling them in subscription order when a message of that type is published.
 */
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// A minimalistic type-based messaging system to allow communication between different objects.
    /// </summary>
    public sealed class MessageBus : IMessageBus
    {
        private Dictionary<Type, List<object>> _Subscribers = new Dictionary<Type, List<object>>();

        /// <summary>
        /// Subscribing the same handler twice adds it twice, so it runs twice for each message.
        /// </summary>
        public void Subscribe<TMessage>(Action<TMessage> handler)
        {
            if (_Subscribers.ContainsKey(typeof(TMessage)))
            {
                _Subscribers[typeof(TMessage)].Add(handler);
            }
            else
            {
                var l = new List<object>();
                l.Add(handler);
                _Subscribers[typeof(TMessage)] = l;
            }
        }

        public void Unsubscribe<TMessage>(Action<TMessage> handler)
        {
            if (_Subscribers.ContainsKey(typeof(TMessage)))
            {
                var l = _Subscribers[typeof(TMessage)];
                // Removes only the first matching delegate, and the type's entry is dropped once
                // its list is empty.
                l.Remove(handler);
                if (l.Count == 0)
                    _Subscribers.Remove(typeof(TMessage));
            }
        }

        public void Publish<TMessage>(TMessage message)
        {
            // Looks up the compile-time type argument, so a message passed as a base type or
            // interface reaches only that type's subscribers.
            if (_Subscribers.ContainsKey(typeof(TMessage)))
            {
                // The list is copied first so handlers may subscribe or unsubscribe while delivery
                // is running.
                foreach (var o in _Subscribers[typeof(TMessage)].ToArray())
                {
                    ((Action<TMessage>)o).Invoke(message);
                }
            }
        }

        public void Publish(object message)
        {
            // Uses the runtime type instead and calls each handler's Invoke through reflection; a
            // null message throws here.
            var t = message.GetType();

            if (_Subscribers.ContainsKey(t))
            {
                foreach (var o in _Subscribers[t].ToArray())
                {
                    o.GetType().GetMethod("Invoke", new Type[] { t }).Invoke(o, new object[] { message });
                }
            }
        }
    }
}
