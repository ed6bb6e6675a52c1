using System;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// the common interface class which implements the bus
    /// </summary>
    public interface IMessageBus
    {
        /// <summary>
        /// subscribe the payload of the message
        /// </summary>
        /// <typeparam name="TMessage">type of the message</typeparam>
        /// <param name="handler">handler for the message</param>
        void Subscribe<TMessage>(Action<TMessage> handler);

        /// <summary>
        /// unsubscribe the payload of the message
        /// </summary>
        /// <typeparam name="TMessage">type of the message</typeparam>
        /// <param name="handler">handler for the message</param>
        void Unsubscribe<TMessage>(Action<TMessage> handler);

        /// <summary>
        /// publish the message
        /// </summary>
        /// <typeparam name="TMessage">The type of the message</typeparam>
        /// <param name="message">The message</param>
        void Publish<TMessage>(TMessage message);

        /// <summary>
        /// publish the message by specifying the handler
        /// </summary>
        /// <param name="message">the message in object</param>
        void Publish(object message);
    }
}
