/*
 * Registry of protocol adapter handlers keyed by adapter id and shared under HandlersLock. A
 * connection adds a handler or marks an existing one connected, and a disconnection only clears
 * the Connected flag, so nothing here removes an entry. Incoming adapter messages are routed to
 * their handler. The StartTransaction overloads pass action invocations to MessageHandler and log
 * argument failures instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CommCommon;
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.Messages;

namespace Dratavo.Connect.TransactionEngine.MessageHandlers;
internal static class PAManager
{
    private static readonly Dictionary<string, PAHandler> Handlers = new();
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Guards every read and write of Handlers, since a plain Dictionary is not safe for concurrent
    /// use.
    /// </summary>
    private static readonly object HandlersLock = new();

    private static bool TryGetPAHandler(string protocolAdapterId, out PAHandler handler)
    {
        lock (HandlersLock)
        {
            var found = Handlers.TryGetValue(protocolAdapterId, out var h);
            // On a miss, handler is set to null despite its non-nullable type, so callers must
            // check the return value before using it.
            handler = h!;
            return found;
        }
    }

    internal static void Disconnection(string protocolAdapterId)
    {
        if (TryGetPAHandler(protocolAdapterId, out var pm))
        {
            // The handler stays registered, so a later NewConnection with the same id reuses it.
            pm.Connected = false;
        }
    }

    internal static void EnqueueMessage(string id, BasePAMessage msg)
    {
        if(!TryGetPAHandler(id, out var handler))
        {
            Log.Error("Failed to find handle matching id:{Id}", id);
            return;
        }

        handler.EnqueueMessage(msg);
    }

    /// <summary>
    /// Returns a snapshot of the dictionary values, including disconnected adapters.
    /// </summary>
    internal static IEnumerable<IPAHandler> Gethandlers()
    {
        lock (HandlersLock)
        {
            return new List<IPAHandler>(Handlers.Values);
        }
    }

    internal static bool GetHandler(string protocolAdapterId, out IPAHandler handler)
    {
        if (TryGetPAHandler(protocolAdapterId, out var h))
        {
            handler = h;
            return true;
        }
        handler = null!;
        return false;
    }

    internal static void NewConnection(string protocolAdapterId, string paIp, ProtocolAdapterInfoMessage m)
    {
        lock (HandlersLock)
        {
            // A reconnecting adapter keeps its first handler, with the IP, type, version and
            // purpose recorded when it was created. The new paIp and m only lead to Connected
            // being set back to true.
            if (Handlers.TryGetValue(protocolAdapterId, out var pm))
            {
                pm.Connected = true;
            }
            else
            {
                pm = new PAHandler(protocolAdapterId, paIp, m.PaType, m.Version, m.RuntimeIdentifier, m.PaPurpose);
                Handlers.Add(protocolAdapterId, pm);
            }
        }

        // The notification runs after the lock is released, so no lock is held during that outside
        // call.
        TSConnection.GetInstance()
            .ProtocolAdapterConnectionNotification(protocolAdapterId, paIp, m);
    }

    internal static void ProcessMessage(BaseMessage msg)
    {
        var pamsg = (BasePAMessage)msg;
        // The handler is found from the message's own adapter id, which can differ from the id
        // that EnqueueMessage used to pick the validating handler.
        if(!TryGetPAHandler(pamsg.ProtocolAdapterId, out var handler))
        {
            Log.Error("Failed to find handle matching id:{MessageProtocolAdapterId}", pamsg.ProtocolAdapterId);
            return;
        }

        handler.ProcessMessage(msg);
    }

    internal static void StartTransaction(Communication.DeviceActionInvocation invocation)
    {
        try
        {
            MessageHandler.Instance.StartTransaction(invocation);
        }
        catch (FailedRequestsException e)
        {
            // FailedRequestsException carries the ids that failed, so only those are logged, while
            // a plain ArgumentException logs every request id of the invocation. Other exceptions
            // reach the caller.
            Log.Error(e, "Failed to process start transaction command with trids:{RequestIds}",
                string.Join(",", e.FailedRequestIds));
        }
        catch (ArgumentException e)
        {
            Log.Error(e, "Failed to process start transaction command with trids:{RequestIds}",
                string.Join(",", invocation.RequestIds));
        }
    }

    internal static void StartTransaction(Communication.ProtocolActionInvocation invocation)
    {
        try
        {
            MessageHandler.Instance.StartTransaction(invocation);
        }
        catch (ArgumentException e)
        {
            Log.Error(e, "Failed to process start transaction command with trid:{InvocationRequestId}",
                invocation.RequestId);
        }
    }

    internal static void StartTransaction(Communication.ProtocolAdapterActionInvocation invocation)
    {
        try
        {
            MessageHandler.Instance.StartProtocolAdapterTransactionFromTelriviaDefs(invocation);
        }
        catch (ArgumentException e)
        {
            Log.Error(e, "Failed to process start transaction command with trid:{InvocationRequestId}",
                invocation.RequestId);
        }
    }
}
