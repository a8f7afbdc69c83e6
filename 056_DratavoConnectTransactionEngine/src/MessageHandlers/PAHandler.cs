/*
 * Per-adapter handler that keeps a connected protocol adapter's identity and connection state and
 * screens its messages before processing. EnqueueMessage checks the message's protocol and JSON
 * message id, then hands the message to PAManager.ProcessMessage. That method looks up the handler
 * by the message's adapter id and calls ProcessMessage here, which passes it on to MessageHandler.
 */
using System;
using System.Reflection;
using Serilog;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.Messages;

namespace Dratavo.Connect.TransactionEngine.MessageHandlers;
internal sealed class PAHandler(
    string id,
    string paIp,
    string paType,
    string version,
    string runtimeIdentifier,
    string paPurpose)
    : BaseHandler<BasePAMessage>, IPAHandler
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    public bool Connected { get; internal set; } = true;
    public string Id { get; } = id;
    public string PaIp { get; } = paIp;
    public string PaType { get; } = paType;
    public string Version { get; } = version;
    public string RuntimeIdentifier { get; } = runtimeIdentifier;
    public string PaPurpose { get; } = paPurpose;

    internal override void EnqueueMessage(BasePAMessage msg)
    {
        ProtocolDefinitions.Loader.Protocol? pr = null;
        // A missing protocol id only logs a warning. pr stays null, so the JSON message check
        // below is skipped and the message is still processed.
        if (string.IsNullOrWhiteSpace(msg.ProtocolId))
        {
            Log.Warning("Missing protocol id in message:{MsgMessageId}", msg.MessageId);
        }
        else if (!ProtocolManager.GetProtocol(msg.ProtocolId, out pr))
        {
            Log.Error("Invalid protocol id in message:{MsgMessageId}", msg.MessageId);
            return;
        }

        if (pr is not null && !pr.JsonMessageFactory.MessageExists(msg.MessageId))
        {
            Log.Error("Failed to find json message corresponding to id:{MsgMessageId}", msg.MessageId);
            return;
        }

        PAManager.ProcessMessage(msg);
    }

    internal override void ProcessMessage(BaseMessage msg)
    {
        var pamsg = (BasePAMessage)msg;

        try
        {
            MessageHandler.Instance.ProcessPAMessage(pamsg);
        }
        catch (ArgumentException e)
        {
            // Only ArgumentException is caught and logged; any other exception reaches the caller.
            Log.Error("Failed to process protocol msg:{ProtocolMsgMessageId} (reason: {ExceptionMsg})", pamsg.MessageId, e.Message);
        }
    }
}
