/*
 * Sends each incoming transaction engine message to one handler. Action invocations go to
 * PAManager to start a transaction, and protocol definitions go to ProtocolManager to reload the
 * known protocols. A message that matches no case is logged as an error and dropped.
 */
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.TransactionEngine.MessageHandlers;
internal static class MSManager
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    internal static void ProcessMessage(IncomingTransactionEngineMessage msg)
    {
        Log.Debug("Start Processing {IncomingTransactionEngineMessage}", msg);

        // Cases are tested in order, so a message with several non-null members is handled only
        // for the first one: device action, then protocol action, then adapter action, then
        // protocol definitions.
        switch (msg)
        {
            case { DeviceAction: { } deviceAction }:
                PAManager.StartTransaction(deviceAction);
                break;

            case { ProtocolAction: { } protocolAction }:
                PAManager.StartTransaction(protocolAction);
                break;

            case { ProtocolAdapterAction: { } protocolAdapterAction }:
                PAManager.StartTransaction(protocolAdapterAction);
                break;

            case { Protocols: { } protocols }:
                ProtocolManager.UpdateProtocolDefinitions(protocols);
                break;

            default:
                Log.Error("Unable to process message {IncomingTransactionEngineMessage}", msg);
                break;
        }
    }
}
