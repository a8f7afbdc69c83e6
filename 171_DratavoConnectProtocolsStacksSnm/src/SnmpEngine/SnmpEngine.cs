/*
 * Receives SNMP trap datagrams, keeps only those whose community string is registered, and passes
 * each trap to a handler the caller supplies. Start uses a given channel or creates one, then
 * launches worker tasks that read (sender, bytes) pairs from it. StartListeningIfNeeded opens one
 * SnmpTrapListener per port, and each listener writes into that channel, so Start must run before
 * any listener is added. Workers parse each datagram, turn v1 and v2 traps into IncomingSnmpTrap
 * objects and await the handler. Callers and workers share the community set under a lock, and
 * Stop cancels the workers, completes the channel and then stops every listener.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Threading.Channels;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.SnmpEngine
{
    public class SnmpEngine
    {
        #region Properties
        /// <summary>
        /// The log wrapper is keyed on the declaring type, which is found by reflection when the
        /// type initializes.
        /// </summary>
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Sets how many workers read the same channel; for example, 8 processors give 32 workers.
        /// </summary>
        private readonly int QueueProcessorDegreeOfParallelism = Environment.ProcessorCount * 4;

		/// <summary>
		/// HashSet is not thread-safe, so every read and write below locks on this instance, and
		/// lookups are case-sensitive.
		/// </summary>
		private readonly HashSet<string?> communityStrings = new HashSet<string?>();

        /// <summary>
        /// Listeners are keyed by port alone, so endpoints with different addresses and the same
        /// port share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<int, SnmpTrapListener> listeners = new ConcurrentDictionary<int, SnmpTrapListener> ();

        // Incoming traps are enqueued into here.
        private Channel<(IPEndPoint, byte[])>? IncomingMessages { get; set; }

        // Cancels the worker tasks that dequeue messages and run the trap handler.
        private CancellationTokenSource? QueueProcessorCts { get; set; }

        /// <summary>
        /// This registry is passed to the parser, and no users are added to it in this class.
        /// </summary>
        private readonly UserRegistry userRegistry = new ();

        // Callback function for received traps. Must be set before calling Start().
        public Func<IncomingSnmpTrap, Task>? SnmpTrapHandlerFunc { get; set; }
        


        #endregion Properties

        #region Public functions

        public void Start()
        {
            // An unbounded channel never makes listener writes wait for room, so the queue keeps
            // growing while traps arrive faster than workers handle them.
            Start(Channel.CreateUnbounded<(IPEndPoint, byte[])>());
        }

        /// <summary>
        /// A channel made by the caller, such as a bounded one, lets the caller control
        /// back-pressure, and listeners created later write into it.
        /// </summary>
        public void Start(Channel<(IPEndPoint, byte[])> incommingMessageQueue)
        {
            IncomingMessages = incommingMessageQueue;
            
            QueueProcessorCts = new CancellationTokenSource();
            // The workers run on the thread pool without being awaited, and each one catches its
            // own exceptions.
            for (var i = 0; i < QueueProcessorDegreeOfParallelism; i++)
            {
                // Start worker threads and returns immediately. Don't await - this method returns before worker threads finish.
                _ = Task.Run(async () => { await ProcessMessagesInQueueAsync(QueueProcessorCts.Token).ConfigureAwait(false); });
            }

            Log.Info($"SNMP Engine message workers started (count: {QueueProcessorDegreeOfParallelism}");
        }
        #endregion Public functions

        #region Private functions
        private async Task ProcessMessagesInQueueAsync(CancellationToken ctx)
        {
            try
            {
                // ReadAsync throws OperationCanceledException on cancel, and
                // ChannelClosedException once the channel is completed and drained; the latter
                // goes to the general catch.
                while (ctx.IsCancellationRequested == false)
                {
                    (var endpoint, var message) = await IncomingMessages!.Reader.ReadAsync(ctx).ConfigureAwait(false);
                    await HandleSnmpMessageAsync(endpoint, message).ConfigureAwait(false);
                    Log.Info($"Current queue size: {IncomingMessages.Reader.Count.ToString()}");
                }
            }
            catch (OperationCanceledException)
            {
                // ignored, triggered to stop
            }
            catch (Exception e)
            {
                // Any exception other than cancellation ends this worker for good, while the other
                // workers keep reading.
                Log.Error("Exception when processing queued message", e);
            }
        }

        // Parse our own message
        private async Task HandleSnmpMessageAsync(IPEndPoint sender, byte [ ] receivedData)
        {
            try
            {
                // One datagram can produce several messages, and a parse failure is caught below,
                // which drops the whole datagram.
                var messages = MessageFactory.ParseMessages(receivedData, userRegistry);

                foreach (var message in messages)
                {
                    Log.Debug($"Received trap from {sender.Address}: {message}");

                    // The community is checked before the message type, so unknown communities are
                    // dropped whatever kind of message they carry.
                    var community = message.Community().ToString();
                    if (HasCommunityString(community) == false)
                    {
                        // Ignore messages but don't throw exceptions. Nothing to do with the message, just drop it.
                        Log.Debug($"Dropping SNMP message with unrecognized community string '{community}'");
                        continue;
                    }

                    // Only v1 and v2 traps are mapped, and other message types become null; v2
                    // leaves GenericCode null and SpecificCode at 0.
                    var incomingMessage = message switch
                    {
                        TrapV1Message trapV1 => new IncomingSnmpTrap
                        {
                            EnterpriseOid = trapV1.Enterprise,
                            Variables = trapV1.Variables(),
                            GenericCode = trapV1.Generic,
                            SpecificCode = trapV1.Specific,
                        },

                        TrapV2Message trapV2 => new IncomingSnmpTrap
                        {
                            EnterpriseOid = trapV2.Enterprise,
                            Variables = trapV2.Variables(),
                        },

                        _ => null,
                    };

                    if (incomingMessage is not null)
                    {
                        // Dispatch the message to plugin
                        incomingMessage.Sender = sender;
                        incomingMessage.CommunityString = community;

                        if (HasCommunityString(incomingMessage.CommunityString))
                            await SnmpTrapHandlerFunc!.Invoke(incomingMessage).ConfigureAwait(false);
                    }
                    else
                    {
                        Log.Debug($"Dropping non-trap message from {sender}...");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by the handler also end up here, and any remaining messages
                // from this datagram are skipped.
                Log.Error($"Exception when parsing SNMP message from {sender}", e);
            }
        }

        public void StartListeningIfNeeded(IPEndPoint endPoint)
        {
            // Only the port is compared, so a second address on an already-used port is treated as
            // already served.
            if (listeners.ContainsKey(endPoint.Port))
            {
                // Already listening on this endpoint, note that different applications might want to listen at for the same Address:Port
                Log.Debug($"Another listener is listening on {endPoint.Port} already.");
                return;
            }

            Log.Info($"Starting SNMP Trap listener at {endPoint}...");
            // IncomingMessages must already be set by Start, because its writer is passed in here.
            var udpListener = new SnmpTrapListener(
                endPoint,
                IncomingMessages!.Writer
            );

            // Returns quickly, no need to run in another task
            udpListener.Start();

            // The listener is added only after its Start returns, so a bind that throws leaves no
            // entry and a later call can try again.
            listeners.TryAdd(endPoint.Port, udpListener);

            // Don't await udpListener.StartListeningAsync(), this method returns before every listener is stopped
            _ = Task.Run(async () => await udpListener.StartListeningAsync().ConfigureAwait(false));
        }

        /// <summary>
        /// Removing the entry first means a second call for the same port does nothing.
        /// </summary>
        public void StopListening(int port)
        {
            if (listeners.TryRemove(port, out var listener))
            {
                Log.Info($"Stopping SNMP Trap listener at port {port}");
                listener.Stop();
            }
        }

        public void Stop()
        {
            try
            {
                // The count is logged before cancelling, and items still queued are not processed
                // after the cancel.
                Log.Info($"Stopping... Current queue size: {IncomingMessages!.Reader.Count.ToString()}");

                QueueProcessorCts?.Cancel();
                QueueProcessorCts?.Dispose();

                // TryComplete returns false instead of throwing when the channel is already
                // completed, so calling Stop again does not fail here.
                IncomingMessages!.Writer.TryComplete();
            }
            catch (Exception e)
            {
                Log.Error("Exception when stopping queue processors", e);
            }

            // Listeners are stopped after the workers, and StopListening removes entries while
            // this loop enumerates them, which ConcurrentDictionary allows.
            foreach (var listener in listeners)
            {
                try
                {
                    StopListening(listener.Key);
                }
                catch (Exception e)
                {
                    Log.Error($"Exception when stopping SNMP Trap listener at port {listener.Key}", e);
                }
            }
        }

        /// <summary>
        /// A duplicate makes Add return false, so nothing changes and nothing is logged.
        /// </summary>
        public void AddCommunityString(string s)
        {
            lock (communityStrings)
                if(communityStrings.Add(s))
                    Log.Info($"Added trap community string '{s}'");
        }

        public void RemoveCommunityString(string s)
        {
            lock (communityStrings)
                if(communityStrings.Remove(s))
                    Log.Info($"Removed trap community string '{s}'");
        }

        /// <summary>
        /// The parameter accepts null, and the check succeeds only if null was added to the set.
        /// </summary>
        private bool HasCommunityString(string? s)
        {
            lock (communityStrings)
                return communityStrings.Contains(s);
        }
        #endregion Private functions
    }
}
