/*
 * Routes an incoming engine message to exactly one handler. The first non-null of DeviceAction,
 * ProtocolAction, ProtocolAdapterAction and Protocols, in that order, wins and the rest are
 * ignored. Actions start transactions through PAManager, and protocol lists reload definitions in
 * ProtocolManager. A message with none of these is logged as an error.
 */
using System.Reflection;
using Serilog;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    internal static class MSManager
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal static void ProcessMessage(IncomingTransactionEngineMessage msg)
        {
            Log.Debug("Start Processing {IncomingTransactionEngineMessage}", msg);
            if (msg.DeviceAction != null)
            {
                PAManager.StartTransaction(msg.DeviceAction);
                return;
            }
            if (msg.ProtocolAction != null)
            {
                PAManager.StartTransaction(msg.ProtocolAction);
                return;
            }
            if (msg.ProtocolAdapterAction != null)
            {
                PAManager.StartTransaction(msg.ProtocolAdapterAction);
                return;
            }
            if (msg.Protocols != null)
            {
                ProtocolManager.UpdateProtocolDefinitions(msg.Protocols);
                return;
            }
            Log.Error("Unable to process message {IncomingTransactionEngineMessage}", msg);
        }
    }
}
