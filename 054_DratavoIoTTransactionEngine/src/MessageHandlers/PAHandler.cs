/*
 * Represents one connected protocol adapter and filters its messages before handing them on.
 * EnqueueMessage checks a message against the protocol definitions in ProtocolManager, then passes
 * it to PAManager. PAManager picks the handler named by the message's ProtocolAdapterId and calls
 * its ProcessMessage, which forwards to the MessageHandler singleton.
 */
using System;
using System.Reflection;
using Serilog;
using Dratavo.IoT.ProtocolDefinitions.Loader;
using Dratavo.IoT.TransactionEngine.Messages;

namespace Dratavo.IoT.TransactionEngine.MessageHandlers
{
    internal sealed class PAHandler : BaseHandler<BasePAMessage>, IPAHandler
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        internal PAHandler(string id, string paIp, string paType, string version)
        {
            Id = id;
            // A new handler starts connected; PAManager toggles Connected on disconnect and
            // reconnect.
            Connected = true;
            PaIp = paIp;
            PaType = paType;
            Version = version;
        }

        public bool Connected { get; internal set; }
        public string Id { get; }
        public string PaIp { get; }
        public string PaType { get; }
        public string Version { get; }

        internal override void EnqueueMessage(BasePAMessage msg)
        {
            Protocol paDefinition = null;
            // A message without a protocol id is still processed, with only a warning. It also
            // skips the message-id check below, because paDefinition stays null.
            if (string.IsNullOrWhiteSpace(msg.ProtocolId))
            {
                Log.Warning("Missing protocol id in message:{MsgMessageId}", msg.MessageId);
            }
            else if (!ProtocolManager.GetProtocol(msg.ProtocolId, out paDefinition))
            {
                // A message naming an unknown protocol is dropped.
                Log.Error("Invalid protocol id in message:{MsgMessageId}", msg.MessageId);
                return;
            }
            if(paDefinition != null && !paDefinition.JsonMessageFactory.MessageExists(msg.MessageId))
            {
                Log.Error("Failed to find json message corresponding to id:{MsgMessageId}", msg.MessageId);
                return;
            }
            PAManager.ProcessMessage(msg);
        }

        internal override void ProcessMessage(BaseMessage msg)
        {
            var paMessage = (BasePAMessage)msg;
            try
            {
                // Only ArgumentException is caught; any other exception reaches the caller.
                MessageHandler.Instance.ProcessPAMessage(paMessage);
            }
            catch (ArgumentException)
            {
                Log.Error("Failed to process protocol msg:{ProtocolMsgMessageId}", paMessage.MessageId);
            }
        }
    }
}
