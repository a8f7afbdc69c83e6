/*
 * Binds a protocol session to one IConnection and the message handler that owns it. Outgoing
 * messages are serialized into a paged stream, rewound and handed to the connection, after which
 * PostSend records metrics, debug output and logs. Each request gets a nonzero sequential id and a
 * waiter in a lazily created waiting list before it is sent, so the reply can be matched by id.
 * IsWaiting checks a message against that list and then against the registered filters. One lock
 * guards the waiting list, the filters and the id counter; Close clears them, resets the pulse
 * state and closes the attached remote-control and tunnel contexts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.Comm.Protocol.Tunnelling;

namespace Dratavo.Comm.Protocol
{
    internal sealed class CommContext : ICommConnection
    {
        public CommContext(IConnection connection, MessageProtocolHandler handler)
        {
            this.DataLink = connection;
            this.MessageHandler = handler;
            // Stores this context on the connection so it can be reached from the connection
            // object.
            connection.UserContext = this;
            this.LastCheckPoint = Environment.TickCount;
            // Pulses start enabled only for connections whose ConnectionType is 0.
            this.PulseEnabled = (connection.ConnectionType == 0);
            this.LastActiveTime = DateTime.UtcNow;
        }

        public MessageProtocolHandler MessageHandler { get; }

        public RemoteControlContext RemoteControlContext { get; set; }

        public TunnelContext TunnelContext { get; set; }

        public bool IsCommConnection
        {
            get
            {
                CommVersion commVersion = this.CommVersion;
                // True only for the Comm1 and Comm2 versions.
                return commVersion == CommVersion.Comm1 || commVersion == CommVersion.Comm2;
            }
        }

        public bool PeerPulseEnabled { get; set; }

        public bool AutoUpgrade { get; set; }

        public bool AuthMessageReceived { get; set; }

        public short AttemptedPulses { get; set; }

        public short PendingPulses { get; set; }

        public TimeSpan PulseSentTime { get; set; }

        public int LastCheckPoint { get; set; }

        public int MessagesSinceLastCheckPoint { get; set; }

        public IConnection DataLink { get; }

        public object UserContext { get; set; }

        public bool IsAuthenticated { get; set; }

        public bool PulseEnabled { get; set; }

        public CommVersion CommVersion { get; set; }

        public DateTime LastActiveTime { get; set; }

        public int PulseLatency { get; set; }

        public MessageSigningConfiguration SigningConfiguration { get; set; }

        public void Disconnect()
        {
            // Clearing the version first makes IsCommConnection false before the link is closed.
            this.CommVersion = CommVersion.Undefined;
            this.DataLink.Close();
        }

        public void Send(Message message)
        {
            using (PagedMemoryStream stream = this.Serialize(message))
            {
                // Serialization leaves the position at the end; rewinding lets the connection read
                // the whole message.
                stream.Position = 0L;
                this.DataLink.Send(stream);
                this.PostSend(message);
            }
        }

        public async ValueTask SendAsync(Message message, CancellationToken cancellationToken)
        {
            ValueTask sendTask;
            using (PagedMemoryStream stream = this.Serialize(message))
            {
                stream.Position = 0L;
                // The stream is disposed only after the send task completes, because the await
                // sits inside the using block; PostSend runs as soon as the send has started.
                sendTask = this.DataLink.SendAsync(stream, cancellationToken);
                this.PostSend(message);
                await sendTask;
            }
        }

        public async ValueTask<Message> SendRequestAsync(Message request, int timeout, CancellationToken cancellationToken)
        {
            // The waiter is registered before sending, so a reply that arrives before the send
            // returns still finds it.
            ValueTuple<Task<Message>, uint> valueTuple = this.PreSendRequest(timeout);
            Task<Message> waiter = valueTuple.Item1;
            uint requestId = valueTuple.Item2;
            request.IsRequest = true;
            request.SequentialId = requestId;
            await this.SendAsync(request, cancellationToken);
            // Only a real token gets the WithCancellation wrapper; with the default token the
            // waiter is awaited directly.
            if (cancellationToken != default)
            {
                return await waiter.WithCancellation(cancellationToken);
            }
            return await waiter;
        }

        public void SendNotify(Message message)
        {
            message.IsRequest = false;
            this.Send(message);
        }

        public void SendReply(Message message)
        {
            message.IsResponse = true;
            this.Send(message);
        }

        public Message SendRequest(Message request, int timeout = -1)
        {
            Message result = null;
            bool isWaiterAdded = false;
            try
            {
                Task<Message> receiveTask = this.SendRequestAsync(request, timeout);
                // Only threads outside the thread pool are added to the handler queue's waiter
                // count while they block; the flag makes the decrement after the catch match it.
                if (isWaiterAdded = !Thread.CurrentThread.IsThreadPoolThread)
                {
                    this.MessageHandler.Queue.IncrementWaiter();
                }
                // Any failure, including one surfaced by Wait, is logged below and the method
                // returns null instead of throwing.
                receiveTask.Wait();
                result = receiveTask.Result;
            }
            catch (Exception exception)
            {
                Log.Error("{0}: Error sending request: {1}", new object[]
                {
                    this.DataLink,
                    request
                });
                Log.Error("{0}: Exception: {1}", new object[]
                {
                    this.DataLink,
                    exception
                });
            }
            if (isWaiterAdded)
            {
                this.MessageHandler.Queue.DecrementWaiter();
            }
            return result;
        }

        /// <summary>
        /// Sends synchronously and returns the waiter, which completes when a message with the same
        /// SequentialId is matched.
        /// </summary>
        public Task<Message> SendRequestAsync(Message request, int timeout = -1)
        {
            ValueTuple<Task<Message>, uint> valueTuple = this.PreSendRequest(timeout);
            Task<Message> waiter = valueTuple.Item1;
            uint requestId = valueTuple.Item2;
            request.IsRequest = true;
            request.SequentialId = requestId;
            this.Send(request);
            return waiter;
        }

        public Task<Message> WaitMessageAsync(int messageType, int timeout = -1)
        {
            Task<Message> waiter;
            lock (this.lockObject)
            {
                if (this.messageWaitingList == null)
                {
                    this.messageWaitingList = new WaitingList<Message>
                    {
                        SetResultAsync = true
                    };
                }
                // Matches any message of the given type, whatever its id.
                waiter = this.messageWaitingList.Add((Message m) => m.Type == messageType, timeout);
            }
            return waiter;
        }

        public void AddFilter(IMessageFilter filter)
        {
            lock (this.lockObject)
            {
                if (this.messageFilters == null)
                {
                    this.messageFilters = new List<IMessageFilter>();
                }
                this.messageFilters.Add(filter);
            }
        }

        public void RemoveFilter(IMessageFilter filter)
        {
            lock (this.lockObject)
            {
                // The list is dropped once it is empty, so IsWaiting and Close skip it entirely.
                if (this.messageFilters != null && this.messageFilters.Remove(filter) && this.messageFilters.Count == 0)
                {
                    this.messageFilters = null;
                }
            }
        }

        public override int GetHashCode()
        {
            // Hash and equality both come from DataLink, so two contexts over the same connection
            // are equal.
            return this.DataLink.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommContext commContext = obj as CommContext;
            // An object that is not a CommContext passes null to DataLink.Equals.
            return this.DataLink.Equals((commContext != null) ? commContext.DataLink : null);
        }

        public override string ToString()
        {
            return this.DataLink.ToString();
        }

        public void Close()
        {
            lock(this.lockObject)
            {
                if (this.messageFilters != null)
                {
                    foreach (IMessageFilter messageFilter in this.messageFilters)
                    {
                        // Each filter is handed a null message before the list is discarded.
                        messageFilter.Process(null);
                    }
                    this.messageFilters.Clear();
                    this.messageFilters = null;
                }
                if (this.messageWaitingList != null)
                {
                    this.messageWaitingList.Clear();
                    this.messageWaitingList = null;
                }
            }
            this.PulseEnabled = false;
            this.PeerPulseEnabled = false;
            this.PendingPulses = 0;
            // The request id counter restarts, so the next request gets id 1.
            this.sequentialId = 0U;
            this.AttemptedPulses = 0;
            if (this.RemoteControlContext != null)
            {
                this.RemoteControlContext.Close();
                this.RemoteControlContext = null;
            }
            if (this.TunnelContext != null)
            {
                this.TunnelContext.Close();
                this.TunnelContext = null;
            }
        }

        public bool IsWaiting(Message message)
        {
            lock (this.lockObject)
            {
                // The waiting list is checked first. Filters are consulted only if no waiter
                // matches, and the first filter that returns true ends the loop.
                if (this.messageWaitingList != null && this.messageWaitingList.IsWaiting(message))
                {
                    return true;
                }
                if (this.messageFilters != null)
                {
                    foreach (IMessageFilter messageFilter in this.messageFilters)
                    {
                        if (messageFilter.Process(message))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        private PagedMemoryStream Serialize(Message message)
        {
            // The caller owns and disposes the returned stream.
            PagedMemoryStream pagedMemoryStream = new PagedMemoryStream(SohBufferManager.Instance);
            message.Serialize(pagedMemoryStream, this.CommVersion, SigningConfiguration);
            // MessageLength records the full serialized size, and every send refreshes
            // LastActiveTime here.
            message.MessageLength = (int)pagedMemoryStream.Length;
            this.LastActiveTime = DateTime.UtcNow;
            return pagedMemoryStream;
        }

        private void PostSend(Message message)
        {
            this.MessageHandler.Queue.Metrics.OnMessageSent(message);
            // Fills in the connection only when the message has none yet.
            message.Connection = (message.Connection ?? this);
            this.MessageHandler.DebugHandler?.SendDebugMessage(message, CommDebugMsg.DebugFlags.Outbound, this.DataLink);
            // Message details are formatted only when Log.LogLevel is 0, and as JSON when
            // LogMessageDetails is set.
            if (Log.LogLevel == 0)
            {
                string arg = MessageProtocolHandler.LogMessageDetails ? message.ToDebugLogJsonString() : message.ToString();
                Log.Debug("{0}: Send message: {1}", new object[]
                {
                    this.DataLink,
                    arg
                });
            }
        }

        private ValueTuple<Task<Message>, uint> PreSendRequest(int timeout)
        {
            Task<Message> waiter;
            uint requestId;
            lock (this.lockObject)
            {
                if (this.messageWaitingList == null)
                {
                    this.messageWaitingList = new WaitingList<Message>
                    {
                        SetResultAsync = true
                    };
                }
                // Ids increase by one and 0 is skipped on wrap: after 4294967295 the counter
                // becomes 0, which is bumped to 1.
                uint num = this.sequentialId + 1;
                this.sequentialId = num;
                requestId = num;
                if (requestId == 0U)
                {
                    num = this.sequentialId + 1;
                    this.sequentialId = num;
                    requestId = num;
                }
                // The waiter completes on the message whose SequentialId equals this request's id.
                waiter = this.messageWaitingList.Add((Message m) => m.SequentialId == requestId, timeout);
            }
            return new ValueTuple<Task<Message>, uint>(waiter, requestId);
        }

        /// <summary>
        /// Guards sequentialId, messageWaitingList and messageFilters.
        /// </summary>
        private readonly object lockObject = new object();

        private uint sequentialId;

        /// <summary>
        /// Created by the first request or WaitMessageAsync call, and set back to null by Close.
        /// </summary>
        private WaitingList<Message> messageWaitingList;

        private List<IMessageFilter> messageFilters;
    }
}
