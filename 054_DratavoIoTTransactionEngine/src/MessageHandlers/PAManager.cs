/*
 * Keeps a registry of PAHandler objects keyed by protocol adapter id and routes adapter messages
 * and action invocations through it. NewConnection creates or reactivates a handler and notifies
 * TSConnection. Disconnection only marks a handler disconnected, so no entry is ever removed and a
 * reconnecting adapter gets its original handler back. Transaction starts go to the MessageHandler
 * singleton, where ArgumentException is logged and other exceptions pass on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CommCommon;
using Serilog;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.TransactionEngine.Communication;
using Dratavo.IoT.TransactionEngine.Connections;
using Dratavo.IoT.TransactionEngine.Messages;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    internal static class PAManager
    {
        private static readonly Dictionary<string, PAHandler> Handlers = new Dictionary<string, PAHandler>();

        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only NewConnection and EnqueueMessage take this lock; the other members read Handlers without it.
        /// </summary>
        private static readonly object HandlersLock = new object();

        internal static void Disconnection(string protocolAdapterId)
        {
            // Unknown ids are ignored.
            if (Handlers.TryGetValue(protocolAdapterId, out var handler))
            {
                handler.Connected = false;
            }
        }

        internal static void EnqueueMessage(string id, BasePAMessage msg)
        {
            PAHandler handler;
            bool found;
            lock (HandlersLock)
            {
                // Only the lookup is under the lock; the handler's EnqueueMessage runs outside it.
                found = Handlers.TryGetValue(id, out handler);
            }
            if (!found)
            {
                Log.Error("Failed to find handle matching id:{Id}", id);
                return;
            }
            handler.EnqueueMessage(msg);
        }

        internal static IEnumerable<IPAHandler> Gethandlers()
        {
            // Returns the dictionary's live Values view, not a copy, including disconnected
            // handlers.
            return Handlers.Values;
        }

        internal static bool GetHandler(string protocolAdapterId, out IPAHandler handler)
        {
            if (Handlers.TryGetValue(protocolAdapterId, out var foundHandler))
            {
                handler = foundHandler;
                return true;
            }

            handler = null;
            return false;
        }

        internal static void NewConnection(string protocolAdapterId, string paIp, ProtocolAdapterInfoMessage m)
        {
            lock (HandlersLock)
            {
                // A reconnect only sets Connected. The handler keeps the IP, type and version from
                // its first connection, and the new ones go only to the notification below.
                if (Handlers.TryGetValue(protocolAdapterId, out var foundHandler))
                {
                    foundHandler.Connected = true;
                }
                else
                {
                    foundHandler = new PAHandler(protocolAdapterId, paIp, m.PaType, m.Version);
                    Handlers.Add(protocolAdapterId, foundHandler);
                }
            }

            // Runs outside the lock, for new and returning adapters alike.
            TSConnection.GetInstance().ProtocolAdapterConnectionNotification(protocolAdapterId, paIp, m);
        }

        internal static void ProcessMessage(BaseMessage msg)
        {
            var paMessage = (BasePAMessage)msg;
            // Routes by the ProtocolAdapterId in the message, not by the handler that enqueued it.
            if (!Handlers.TryGetValue(paMessage.ProtocolAdapterId, out var handler))
            {
                Log.Error("Failed to find handle matching id:{MessageProtocolAdapterId}", paMessage.ProtocolAdapterId);
                return;
            }
            handler.ProcessMessage(msg);
        }

        internal static void StartTransaction(DeviceActionInvocation invocation)
        {
            try
            {
                MessageHandler.Instance.StartTransaction(invocation);
            }
            catch (ArgumentException ex)
            {
                // All request ids of the invocation are logged, joined by commas.
                Log.Error(ex, "Failed to process start transaction command with trids:{RequestIds}", string.Join(",", invocation.RequestIds));
            }
        }

        internal static void StartTransaction(ProtocolActionInvocation invocation)
        {
            try
            {
                MessageHandler.Instance.StartTransaction(invocation);
            }
            catch (ArgumentException ex)
            {
                Log.Error(ex, "Failed to process start transaction command with trid:{InvocationRequestId}", invocation.RequestId);
            }
        }

        internal static void StartTransaction(ProtocolAdapterActionInvocation invocation)
        {
            try
            {
                // Adapter actions are resolved from the TELRIVIA definitions rather than a
                // per-message protocol.
                MessageHandler.Instance.StartProtocolAdapterTransactionFromTelriviaDefs(invocation);
            }
            catch (ArgumentException ex)
            {
                Log.Error(ex, "Failed to process start transaction command with trid:{InvocationRequestId}", invocation.RequestId);
            }
        }
    }
}
