/*
 * Maps integer message types to handler delegates and dispatches a message to the handler
 * registered for its Type. A shared GlobalInstance, created once by the static constructor, exists
 * alongside independently constructed instances.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Directory mapping messages to processors. Could be defined once, globally, and or used per CommClientBase.
    /// </summary>
    public sealed class MessageProcessorFactory
    {
        /// <summary>
        /// Keyed by message type, holding one handler per type.
        /// </summary>
        private readonly IDictionary<int, Func<Message, bool>> _dictionary;

        static MessageProcessorFactory()
        {
            GlobalInstance = new MessageProcessorFactory();
        }
        public MessageProcessorFactory()
        {
            _dictionary = new Dictionary<int, Func<Message, bool>>();
        }
        public MessageProcessorFactory(IDictionary<int, Func<Message, bool>> dictionary)
        {
            // Copies the entries so later changes to the caller's dictionary do not affect this
            // instance.
            _dictionary = new Dictionary<int, Func<Message, bool>>(dictionary);
        }
        public static MessageProcessorFactory GlobalInstance
        {
            get;
        }
        /// <summary>
        /// Defines messageType to Message type handler
        /// </summary>
        public bool Register(int messageType, Func<Message, bool> processor, bool replaceRegisteredProcessor = false)
        {
            // A duplicate type is refused with false, before the processor is checked, unless
            // replacement is requested.
            if (!replaceRegisteredProcessor && _dictionary.ContainsKey(messageType))
                return false;
            // A null processor throws before anything is stored.
            _dictionary[messageType] = processor ?? throw new ArgumentNullException("processor");
            return true;
        }
        public bool Register<T>(Func<T, bool> processor, bool replaceRegisteredProcessor = false)
            where T : Message
        {
            // Resolves the key from T through MessageFactory and wraps the handler with a cast to
            // T.
            return Register(MessageFactory.GetMessageType(typeof(T)), m => processor((T)m), replaceRegisteredProcessor);
        }
        public bool ProcessMessage(Message message)
        {
            // Returns false when no handler is registered; otherwise returns the handler's own
            // result.
            return _dictionary.TryGetValue(message.Type, out var processor) &&
                processor(message);
        }
    }
}
