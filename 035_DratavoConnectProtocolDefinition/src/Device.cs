namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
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
public class Device
{
    private List<ApiTypeId> apiTypeIdField;
    private List<TransactionReference> transactionField;
    private string idField;

    private readonly Dictionary<string, TransactionReference> transactions = [];
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// The device's transactions, by the semantic operation they carry out.
    /// </summary>
    [XmlIgnore]
    public IReadOnlyDictionary<string, TransactionReference> Transactions => transactions;

    /// <remarks/>
    [XmlElementAttribute("ApiTypeId")]
    public List<ApiTypeId> ApiTypeId
    {
        get => apiTypeIdField;
        set => apiTypeIdField = value;
    }

    /// <remarks/>
    [XmlElementAttribute("Transaction")]
    public List<TransactionReference> Transaction
    {
        get => transactionField;
        set => transactionField = value;
    }

    /// <summary>
    /// The id of the semantic entity this device type represents.
    /// </summary>
    [XmlAttributeAttribute()]
    public string id
    {
        get => idField;
        set => idField = value;
    }

    public bool Initialize(IDomain domain)
    {
        if (!id.Exists("id") || !ApiTypeId.Exists("ApiTypeId"))
        {
            Log.Error("{Type}:{Id} Initialization failed. Id or ApiTypeId does not exist in Device", GetType(), id);
            return false;
        }

        foreach (var transaction in Transaction ?? [])
        {
            if (!transaction.Initialize(domain) || !transaction.Reference.Validate(domain, id) || !transactions.TryAdd(transaction.Reference.semanticid, transaction))
            {
                Log.Error("{Type}:{Id} Initialization failed. Transaction:{Trid} could not be initialized", GetType(), id, transaction.trid);
                return false;
            }
        }

        return true;
    }
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class ApiTypeId
{
    /// <summary>
    /// A device type id as the device's own API reports it.
    /// </summary>
    [XmlAttributeAttribute()]
    public string id { get; set; }
}
