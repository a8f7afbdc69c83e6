namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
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
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.Fields)]
public class TransactionReference
{
    private string tridField;
    private bool hiddenField;
    private bool instanceIdRequiredField;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string trid
    {
        get => tridField;
        set => tridField = value;
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public bool hidden
    {
        get => hiddenField;
        set => hiddenField = value;
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public bool instanceIdRequired
    {
        get => instanceIdRequiredField;
        set => instanceIdRequiredField = value;
    }

    [XmlIgnore]
    public Transaction Reference { get; private set; }

    public bool Initialize(IDomain domain)
    {
        if (!trid.Exists("trid") || !domain.TryGetTransaction(trid, out var transaction))
        {
            Log.Error("{Type}:{Trid} Initialization failed. Transaction is not defined", GetType(), trid);
            return false;
        }

        Reference = transaction;
        return true;
    }
}
