/*
 * Holds which pocket message types a proxy should copy out, and the queue they are copied into;
 * the proxy checks IsSubscribed and ShouldIntercept for each message and adds complete messages to
 * Messages.
 */
using System;
using System.Collections.Concurrent;

namespace Dratavo.Comm.Protocol.RemoteControl.Proxy
{
    public sealed class Subscription : IDisposable
    {
        /// <summary>
        /// Maps a message type to an optional predicate; a null predicate means the type is copied
        /// but never swallowed.
        /// </summary>
        private readonly ConcurrentDictionary<int, Func<IConnection, bool>> _messages;
        private readonly ConcurrentPriorityQueue<PocketCommMsg> _queue;

        public Subscription()
        {
            _messages = new ConcurrentDictionary<int, Func<IConnection, bool>>();
            _queue = new ConcurrentPriorityQueue<PocketCommMsg>();
        }

        public BlockingCollection<PocketCommMsg> Messages => _queue.Queue;

        public void Subscribe(int messageType, Func<IConnection, bool> interception = null)
        {
            // Subscribing again to the same type replaces its predicate.
            _messages[messageType] = interception;
        }

        public void Unsubscribe(int messageType)
        {
            _messages.TryRemove(messageType, out _);
        }

        public bool IsSubscribed(int messageType)
        {
            return _messages.ContainsKey(messageType);
        }

        /// <summary>
        /// Returns false for unsubscribed types and whenever the predicate returns false.
        /// </summary>
        public bool ShouldIntercept(int messageType, IConnection connection)
        {
            // Subscribed messages will be intercepted only if the function returns true.
            return _messages.TryGetValue(messageType, out var func) && func?.Invoke(connection) == true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _queue.Dispose();
            }
        }
    }
}
