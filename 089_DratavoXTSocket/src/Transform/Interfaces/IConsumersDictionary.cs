using System.Collections.Concurrent;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Transform.Interfaces
{
    /// <summary>
    /// Consumers are keyed by connectionId in a ConcurrentDictionary.
    /// </summary>
    internal interface IConsumersDictionary
    {
        /// <summary>
        /// Adds a Consumer to the collection of subscribers.
        /// Race condition happens here when browser is subscribing a topic and service also publish the same topic.
        /// </summary>
        void Add(Consumer consumer);

        /// <summary>
        /// Removes a Consumer with specified connectionId
        /// </summary>
        /// <returns>The removed Consumer</returns>
        Consumer Remove(string connectionId);

        /// <summary>
        /// Removes all Consumers
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets all of the subscribers
        /// </summary>
        /// <returns>A thread safe dictionary of consumers</returns>
        ConcurrentDictionary<string, Consumer> GetAll();

        /// <summary>
        /// Gets the subscriber for the given connectionId
        /// </summary>
        /// <param name="connectionId">The connectionId</param>
        Consumer GetByConnectionId(string connectionId);

        /// <summary>
        /// Determines if the connectionId is a subscriber
        /// </summary>
        /// <param name="connectionId">The connectionId</param>
        bool Contains(string connectionId);

    }
}
