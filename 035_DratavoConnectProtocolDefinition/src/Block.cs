namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.Fields)]
public class Block
{
    private List<object> itemsField;
    private BlockAction blockActionField;
    private string idField;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// The messages sent and received, in order.
    /// </summary>
    [XmlElementAttribute("SendMessage", typeof(SendMessage))]
    [XmlElementAttribute("ReceiveMessage", typeof(ReceiveMessage))]
    public List<object> Items
    {
        get => itemsField;
        set => itemsField = value;
    }

    /// <summary>
    /// Instead of a block action: waits for a message and takes the block action of the case it
    /// matches.
    /// </summary>
    public Switch Switch { get; set; }

    /// <summary>
    /// What follows once all items are done.
    /// </summary>
    public BlockAction BlockAction
    {
        get => blockActionField;
        set => blockActionField = value;
    }

    /// <remarks/>
    [XmlAttributeAttribute(DataType = "ID")]
    public string id
    {
        get => idField;
        set => idField = value;
    }

    /// <summary>
    /// A receive message that is the first item of the entry block starts the transaction.
    /// </summary>
    public bool Initialize(IDomain domain, Transaction transaction, bool isEntry)
    {
        if (!id.Exists("id") || !Items.Exists("Items") || (Switch == null && !BlockAction.Exists("BlockAction")))
        {
            Log.Error("{Type}:{Id} Initialization failed. Id, Items or BlockAction (or Switch) does not exist in Block", GetType(), id);
            return false;
        }

        for (var i = 0; i < Items.Count; i++)
        {
            var initialized = Items[i] switch
            {
                SendMessage send => send.Initialize(domain, transaction),
                ReceiveMessage receive => receive.Initialize(domain, transaction, isEntry && i == 0),
                _ => false
            };
            if (!initialized)
            {
                Log.Error("{Type}:{Id} Initialization failed. Item {Index} could not be initialized", GetType(), id, i);
                return false;
            }
        }

        if (Switch != null)
            return Switch.Initialize(domain, transaction, isEntry && Items.Count == 0);

        if (!BlockAction.Initialize(transaction))
        {
            Log.Error("{Type}:{Id} Initialization failed. BlockAction could not be initialized", GetType(), id);
            return false;
        }

        return true;
    }

    public bool Validate(IDomain domain, string deviceId)
        => Items.All(item => item is SendMessage send ? send.Validate(domain, deviceId) : ((ReceiveMessage)item).Validate(domain, deviceId))
           && (Switch?.Validate(domain, deviceId) ?? true);

    public bool IsReceivedInitiated(out string msgId)
    {
        msgId = (Items?.FirstOrDefault() as ReceiveMessage)?.id;
        return msgId != null;
    }

    public SendMessage GetSendMessage() => Items?.OfType<SendMessage>().FirstOrDefault();

    public List<ReceiveMessage> GetReceiveMessages() => Items?.OfType<ReceiveMessage>().Concat(Switch?.GetReceiveMessages() ?? []).ToList();
}
