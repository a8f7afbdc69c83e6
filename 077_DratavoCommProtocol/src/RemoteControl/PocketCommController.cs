using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol.RemoteControl
{
    /// <summary>
    /// Processs commands for pocket console (remote control)
    /// </summary>
    public class PocketCommController : IRemoteConnection, IProtocolHandler, IMessageProcessor, IDisposable
    {
        private readonly ConcurrentPriorityQueue<PocketMessage> pocketCommMessageQueue;
        private TaskCompletionSource<PocketMessage> tcsWaitAsync;

        /// <summary>
        /// Constructor
        /// </summary>
        public PocketCommController(IConnection connection)
        {
            // Received messages wait here until a WaitAsync caller or a direct consumer of Queue
            // takes them.
            pocketCommMessageQueue = new ConcurrentPriorityQueue<PocketMessage>();
            // Both keys start at zero; callers set them once the connection has agreed on keys.
            EncryptionKey = DecryptionKey = 0;
            DataLink = connection;
            // Setup the current connection to handle messages automatically
            Processor = this;
        }

        /// <summary>
        /// Gets the queue for received remote control messages
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly")]
        public BlockingCollection<PocketMessage> Queue
        {
            get { return pocketCommMessageQueue.Queue; }
        }

        /// <summary>
        /// Encryption key for outgoing messages
        /// </summary>
        public byte EncryptionKey { get; set; }

        /// <summary>
        /// Decryption key for incoming messages
        /// </summary>
        public byte DecryptionKey { get; set; }

        /// <summary>
        /// Socket wait interval
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Message processor
        /// </summary>
        public IMessageProcessor Processor { get; set; }

        #region Private/protected

        /// <summary>
        /// The connection on which remote control messages are sent/received
        /// </summary>
        public IConnection DataLink { get; private set; }

        /// <summary>
        /// Derived classes override to provide the appropriate pocket message signature
        /// </summary>
        protected virtual int PocketMessageSignature
        {
            get { return PocketCommMsg.PocketCommMessageSignature; }
        }

        #endregion Private/protected

        #region IRemoteConnection

        /// <summary>
        /// Send a remote control message
        /// </summary>
        public void Send(PocketMessage message)
        {
            // The serialized stream is disposed after sending, so the buffer must not be kept past
            // this call.
            using (var stream = message.Serialize(true, EncryptionKey))
            {
                try
                {
                    // GetBuffer can be longer than the data written, so only Length bytes are
                    // sent.
                    DataLink.Send(stream.GetBuffer(), 0, (int)stream.Length);
                }
                catch (Exception)
                {
                    Log.Error("{0}: Error sending pocket message {1}", DataLink, message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Performs the waiting for a message asynchronously with the specified cancellation token.
        /// </summary>
        public async Task<PocketMessage> WaitAsync(CancellationToken cancellationToken)
        {
            Task<PocketMessage> task;
            TaskCompletionSource<PocketMessage> tcs;

            // Checking the queue and installing the waiter under the same lock that Process uses
            // stops a message from being queued between the two steps and never reaching this
            // waiter.
            lock (pocketCommMessageQueue)
            {
                // A zero timeout makes this a non-blocking check for a message already queued.
                if (pocketCommMessageQueue.Dequeue(out var result, 0, cancellationToken))
                {
                    return result;
                }

                // Only one pending waiter is kept; a second call would otherwise replace the
                // first, which would then never complete.
                if (tcsWaitAsync != null)
                {
                    throw new InvalidOperationException("A WaitAsync() call is already in progress.");
                }

                tcs = new TaskCompletionSource<PocketMessage>();
                tcsWaitAsync = tcs;
                task = tcs.Task;
            }

            // Cancelling removes the waiter if Process has not taken it yet, so a later message
            // goes to the queue and a later WaitAsync can register; once taken, the message is
            // still returned here.
            using (cancellationToken.Register(() =>
            {
                bool removed;
                lock (pocketCommMessageQueue)
                {
                    removed = tcsWaitAsync == tcs;
                    if (removed)
                    {
                        tcsWaitAsync = null;
                    }
                }

                if (removed)
                {
                    tcs.TrySetCanceled();
                }
            }))
            {
                return await task;
            }
        }

        public void Clear()
        {
            lock (pocketCommMessageQueue)
            {
                // Dropping the waiter leaves its task uncompleted, so a caller already awaiting it
                // finishes only through its cancellation token.
                tcsWaitAsync = null;
                pocketCommMessageQueue.Clear();
            }
        }

        #endregion IRemoteConnection

        #region IProtocolHandler

        [ExcludeFromCodeCoverage]
        public void OnConnected(IConnection connection)
        {
        }

        [ExcludeFromCodeCoverage]
        public void OnClosed(IConnection connection)
        {
        }

        #endregion IProtocolHandler

        #region IMessageProcessor

        /// <summary>
        /// Process the existing data in the input stream and return true if the processed data belongs to the controller
        /// </summary>
        public bool Process(IConnection connection, Stream stream)
        {
            // Only the header is read here; a different signature returns false so another
            // processor can claim the data.
            var signature = PocketMessage.GetMessageInfo(stream, out var length, out var type);
            if (signature != PocketMessageSignature)
            {
                return false;
            }

            // The declared length is checked before waiting for the rest of the message, so a bad
            // header does not make the connection wait for data that will never arrive.
            PocketMessage.CheckMessageLength(length);
            // Returning true without reading claims the partial data, so it is offered again when
            // more bytes arrive.
            if (stream.Length - stream.Position < length)
            {
                // Not all data is available yet
                return true;
            }

            // The virtual factory lets derived controllers deserialize into their own message
            // type.
            var message = CreatePocketMessage();
            message.Deserialize(stream, DecryptionKey);

            if (Processor != null)
            {
                // By default Processor is this controller, so the message goes to the waiter or
                // the queue below.
                Processor.Process(message);
            }
            else
            {
                message.Dispose();

                // Sanity check - should never happen
                Log.Error("{0}: Pocket message dropped - {1}", connection, message);
            }

            return true;
        }

        /// <summary>
        /// Default post-processing of remote control message
        /// </summary>
        public void Process(PocketMessage message)
        {
            TaskCompletionSource<PocketMessage> local;

            // The waiter is taken and cleared under the lock, so a message completes at most one
            // WaitAsync call and the next caller can register a new one.
            lock (pocketCommMessageQueue)
            {
                local = tcsWaitAsync;
                tcsWaitAsync = null;

                if (local != null)
                {
                    // We call this asynchronously because we don't know what continuation needs to happen after the TCS is resolved
                    // and we can't afford to be blocking this object when evaluating the continuation.
                    _ = Task.Run(() => local.TrySetResult(message));
                }
                else // Enqueue for processing
                {
                    // The message goes to the queue only when no waiter was registered at the moment
                    // it arrived.
                    pocketCommMessageQueue.Enqueue(message);
                }
            }
        }

        #endregion IMessageProcessor

        #region IDisposable

        /// <summary>
        /// Dispose the module
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable

        /// <summary>
        /// Derived classes should override this to provide a more specific message
        /// </summary>
        protected virtual PocketMessage CreatePocketMessage()
        {
            return new PocketCommMsg(MessageType.PC_UNDEF);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Clear runs first, so no waiter remains registered while the queue is disposed.
            Clear();
            pocketCommMessageQueue.Dispose();
        }
    }
}
