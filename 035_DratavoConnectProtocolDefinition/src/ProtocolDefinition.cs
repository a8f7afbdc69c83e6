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
public class ProtocolDefinition
{
    private List<TransactionReference> protocolField;
    private List<Device> devicesField;
    private string idField;
    private string nameField;
    private bool linkedConnectionStatusField;
    private ProtocolCredentialType credentialTypeField;

    private readonly Dictionary<string, TransactionReference> transactions = [];
    private readonly Dictionary<string, Device> devices = [];
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// The protocol's own transactions (no device needed), by transaction id.
    /// </summary>
    [XmlIgnore]
    public IReadOnlyDictionary<string, TransactionReference> Transactions => transactions;

    /// <summary>
    /// The device types, by device id.
    /// </summary>
    [XmlIgnore]
    public IReadOnlyDictionary<string, Device> TDevices => devices;

    /// <remarks/>
    [XmlArrayItemAttribute("Transaction", IsNullable = false)]
    public List<TransactionReference> Protocol
    {
        get => protocolField;
        set => protocolField = value;
    }

    /// <remarks/>
    [XmlArrayItemAttribute("Device", IsNullable = false)]
    public List<Device> Devices
    {
        get => devicesField;
        set => devicesField = value;
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string id
    {
        get => idField;
        set => idField = value;
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string name
    {
        get => nameField;
        set => nameField = value;
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public bool linkedConnectionStatus
    {
        get => linkedConnectionStatusField;
        set => linkedConnectionStatusField = value;
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public ProtocolCredentialType credentialType
    {
        get => credentialTypeField;
        set => credentialTypeField = value;
    }

    /// <summary>
    /// Links the protocol's transactions and its devices. Protocol transactions must not carry
    /// device properties; device transactions are checked against the device's semantic entity.
    /// </summary>
    public bool Initialize(IDomain domain)
    {
        if (!id.Exists("id") || !name.Exists("name") || !Protocol.Exists("Protocol") || !Devices.Exists("Devices"))
        {
            Log.Error("{Type}:{Id} Initialization failed. Id, name, Protocol or Devices does not exist in ProtocolDefinition", GetType(), id);
            return false;
        }

        foreach (var transaction in Protocol)
        {
            if (!transaction.Initialize(domain) || !transaction.Reference.Validate(domain, null) || !transactions.TryAdd(transaction.Reference.id, transaction))
            {
                Log.Error("{Type}:{Id} Initialization failed. Protocol transaction:{Trid} could not be initialized", GetType(), id, transaction.trid);
                return false;
            }
        }

        if (!Devices.All(d => d.Initialize(domain)) || !devices.TryAddItems(Devices, "id"))
        {
            Log.Error("{Type}:{Id} Initialization failed. Devices could not be initialized", GetType(), id);
            return false;
        }

        return true;
    }
}
