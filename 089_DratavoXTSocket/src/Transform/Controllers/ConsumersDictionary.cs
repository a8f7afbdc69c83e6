/*
 * Registry of consumers keyed by connection id, built on a ConcurrentDictionary so that callers on
 * different threads can share it.
 */
using System.Collections.Concurrent;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Interfaces;

namespace Dratavo.XTSocket.Transform.Controllers
{
    internal sealed class ConsumersDictionary: IConsumersDictionary
    {
        private readonly ConcurrentDictionary<string, Consumer> consumers = new();

        public void Add(Consumer consumer)
        {
            // Indexer assignment replaces an existing consumer with the same connection id instead
            // of throwing.
            consumers[consumer.connectionData.connectionId] = consumer;
        }

        public Consumer? Remove(string connectionId)
        {
            // Returns null when the id is absent.
            consumers.TryRemove(connectionId, out var consumer);
            return consumer;
        }

        public void Clear()
        {
            consumers.Clear();
        }

        public ConcurrentDictionary<string, Consumer> GetAll()
        {
            // Returns the live dictionary, not a snapshot, so callers see later changes and can
            // change its contents.
            return consumers;
        }

        public Consumer? GetByConnectionId(string connectionId)
        {
            consumers.TryGetValue(connectionId, out var consumer);
            return consumer;
        }

        public bool Contains(string connectionId)
        {
            return consumers.ContainsKey(connectionId);
        }
    }
}
