using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// This static class is used to create a Message instance for any given
    /// type if the Message is supported.  New messages and their type ids
    /// are added here to enable the serialization/deserialization.  If a message
    /// type is not registered here, it cannot be properly serialized/deserialized.
    /// </summary>
    public static class MessageFactory
    {
        /// <summary>
        /// Maps each message type id to the class created for it on receive.
        /// </summary>
        private static readonly Dictionary<int, Type> typeDictionary;
        /// <summary>
        /// One queue per type id, each locked on itself, because Queue&lt;T&gt; is not thread-safe.
        /// </summary>
        private static readonly ConcurrentDictionary<int, Queue<Message>> messagePool;

        /// <summary>
        /// Gets or sets the size of the message pool. The recycled messages can be created in
        /// <see cref="Create(int)"/>. A pool size of 0 disables this feature.
        /// </summary>
        public static int MessagePoolSize { get; set; }

        /// <summary>
        /// Gets if message pool is enabled.
        /// </summary>
        public static bool IsMessagePoolEnabled => MessagePoolSize > 0;

        /// <summary>
        /// Simple constructor.
        /// </summary>
        static MessageFactory()
        {
            typeDictionary = new Dictionary<int, Type>();
            messagePool = new ConcurrentDictionary<int, Queue<Message>>();
        }

        /// <summary>
        /// Registers a message type with the factory. This type is used
        /// for instantiation when a serialized representation of the Message
        /// is received over-the-wire.  You must register one instance of each
        /// message type that your application can receive.
        /// </summary>
        /// <param name="instanceType">Type info for the message.</param>
        /// <param name="replaceRegisteredType">Will always override the messages registered under same type id with the new one.</param>
        /// <returns>True if the message type was successfully registered.<br>
        /// False if another message type is already registered with the same <i>Type</i>.</br></returns>
        public static bool Register(Type instanceType, bool replaceRegisteredType = false)
        {
            // Only concrete types with a public parameterless constructor are accepted, since both
            // GetMessageType and Create instantiate them.
            if (instanceType.IsAbstract || instanceType.GetConstructor(Type.EmptyTypes) == null)
            {
                return false;
            }

            int type = GetMessageType(instanceType);

            // A duplicate type id is rejected unless replacement is asked for. With replacement,
            // the last registration wins.
            if (!replaceRegisteredType && typeDictionary.ContainsKey(type))
            {
                return false;
            }

            typeDictionary[type] = instanceType;
            return true;
        }

        /// <summary>
        /// Registers a message type with the factory. This type is used
        /// for instantiation when a serialized representation of the Message
        /// is received over-the-wire.  You must register one instance of each
        /// message type that your application can receive.
        /// </summary>
        /// <param name="replaceRegisteredType">Will always override the messages registered under same type id with the new one.</param>
        /// <returns>True if the message type was successfully registered.<br>
        /// False if another message type is already registered with the same <i>Type</i>.</br></returns>
        public static bool Register<T>(bool replaceRegisteredType = false) where T : Message
        {
            return Register(typeof(T), replaceRegisteredType);
        }

        /// <summary>
        /// Create a message instance based on registered message type for the given type id.
        /// </summary>
        /// <param name="type">Message type of the target to create.</param>
        /// <returns>A message instance.</returns>
        public static Message Create(int type)
        {
            // The pool is checked before the registry, so a pooled instance is returned without
            // consulting typeDictionary.
            if (IsMessagePoolEnabled && messagePool.TryGetValue(type, out var queue))
            {
                lock (queue)
                {
                    if (queue.Count > 0)
                    {
                        return queue.Dequeue();
                    }
                }
            }

            if (!typeDictionary.TryGetValue(type, out var messageType))
            {
                throw new ArgumentException($"Unknown message type {type}");
            }

            // A fresh instance is created on each call when the pool is empty or disabled.
            return (Message)Activator.CreateInstance(messageType);
        }

        /// <summary>
        /// Tries to return a message instance to pool.
        /// </summary>
        /// <remarks>
        /// The caller should discard the reference of the returned messages since the message objects are resuable and
        /// could be picked up by another thread any time.
        /// </remarks>
        /// <param name="message">Message object to recycle</param>
        /// <returns>True if message is recycled.</returns>
        public static bool Recycle(Message message)
        {
            // IDisposable messages are never pooled.
            if (IsMessagePoolEnabled && message != null && !(message is IDisposable /* to avoid performance penalty by default */))
            {
                var type = message.Type;
                var queue = messagePool.GetOrAdd(type, t => new Queue<Message>());

                lock (queue)
                {
                    // Each queue is capped at MessagePoolSize when a message is added. Lowering
                    // the size later does not shrink existing queues.
                    if (queue.Count < MessagePoolSize)
                    {
                        // Cleared before enqueueing, so Create hands out a reset instance.
                        message.Clear();
                        queue.Enqueue(message);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Deserializes a Message from the given stream.
        /// </summary>
        /// <param name="stream">stream to deserialize from.</param>
        /// <returns>Deserialized Message instance.</returns>
        public static Message Deserialize(Stream stream)
        {
            return Deserialize(stream, null);
        }

        /// <summary>
        /// Deserializes a Message from the given stream.
        /// </summary>
        /// <param name="stream">stream to deserialize from.</param>
        /// <param name="signingConfiguration">the message signing configuration to use</param>
        /// <returns>Deserialized Message instance.</returns>
        public static Message Deserialize(Stream stream, MessageSigningConfiguration signingConfiguration)
        {
            int messageLength, messageType;
            CommVersion messageVersion;

            // Returns null when the header cannot be read or the message has not fully arrived.
            if (!MessageHeader.GetMessageInfo(stream, out messageLength, out messageVersion, out messageType) || stream.Length - stream.Position < messageLength)
            {
                return null;
            }

            var message = Create(messageType);
            // Message.Deserialize reads the length prefix at the current position, so the stream
            // must still be at the message start here.
            message.Deserialize(stream, signingConfiguration);
            return message;
        }

        /// <summary>
        /// Gets the message type associated with this instance type
        /// </summary>
        /// <param name="instanceType">type of this instance</param>
        /// <returns>the message type</returns>
        internal static int GetMessageType(Type instanceType)
        {
            // A throwaway instance is built only to read its Type, and it is disposed when it is
            // IDisposable.
            var message = (Message)Activator.CreateInstance(instanceType);
            var id = message.Type;
            (message as IDisposable)?.Dispose();

            return id;
        }
    }
}
