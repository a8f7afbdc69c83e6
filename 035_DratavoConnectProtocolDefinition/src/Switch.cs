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

/// <summary>
/// The tail of a block that waits for a message and picks the next block action from it: by the
/// message received, or by the value of a string, boolean or numeric field of that message. Only
/// one of the four is set.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.Fields)]
public class Switch
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <remarks/>
    public SwitchOnMessage OnMessage { get; set; }

    /// <remarks/>
    public SwitchOnStringField OnStringField { get; set; }

    /// <remarks/>
    public SwitchOnBooleanField OnBooleanField { get; set; }

    /// <remarks/>
    public SwitchOnNumericField OnNumericField { get; set; }

    /// <summary>
    /// Milliseconds the whole exchange may take from the send of this block on.
    /// </summary>
    [XmlAttributeAttribute(DataType = "integer")]
    public string timeout { get; set; }

    /// <summary>
    /// The switch of an entry block without items: its message starts the transaction, so it waits
    /// without a timer.
    /// </summary>
    [XmlIgnore]
    public bool InitiationSwitch { get; private set; }

    public bool TryGetTimeout(out int timeoutMs) => int.TryParse(timeout, out timeoutMs);

    public bool Initialize(IDomain domain, Transaction transaction, bool initiation)
    {
        InitiationSwitch = initiation;
        var count = new object[] { OnMessage, OnStringField, OnBooleanField, OnNumericField }.Count(x => x != null);
        if (count != 1)
        {
            Log.Error("{Type} Initialization failed. Exactly one of OnMessage, OnStringField, OnBooleanField, OnNumericField is required", GetType());
            return false;
        }

        return OnMessage?.Initialize(domain, transaction)
            ?? OnStringField?.Initialize(domain, transaction)
            ?? OnBooleanField?.Initialize(domain, transaction)
            ?? OnNumericField.Initialize(domain, transaction);
    }

    public bool Validate(IDomain domain, string deviceId) => GetReceiveMessages().All(m => m.Validate(domain, deviceId));

    public IEnumerable<ReceiveMessage> GetReceiveMessages()
        => OnMessage?.MessageCase.Select(c => c.ReceiveMessage)
           ?? new[] { OnStringField?.ReceiveMessage ?? OnBooleanField?.ReceiveMessage ?? OnNumericField?.ReceiveMessage };
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.Fields)]
public class SwitchOnMessage
{
    /// <summary>
    /// One case per message that may come; the first whose message arrives is taken.
    /// </summary>
    [XmlElementAttribute("MessageCase")]
    public List<MessageCase> MessageCase { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute(DataType = "integer")]
    public string timeout { get; set; }

    public bool Initialize(IDomain domain, Transaction transaction)
        => MessageCase.Count > 0 && MessageCase.All(c => c.Initialize(domain, transaction));
}

/// <summary>
/// The field of the received message the switch reads, as a path inside the message.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class SwitchOnField
{
    /// <remarks/>
    [XmlAttributeAttribute()]
    public string path { get; set; }
}

/// <summary>
/// A case that only names the block action to take.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.Fields)]
public class ActionCase
{
    /// <remarks/>
    public BlockAction BlockAction { get; set; }

    public bool Initialize(Transaction transaction) => BlockAction.Exists("BlockAction") && BlockAction.Initialize(transaction);
}

/// <summary>
/// Common part of the field switches: the message to wait for and the field to read.
/// </summary>
[JsonObject(MemberSerialization.Fields)]
public abstract class SwitchOnFieldBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <remarks/>
    public ReceiveMessage ReceiveMessage { get; set; }

    /// <remarks/>
    public SwitchOnField SwitchOnField { get; set; }

    public bool Initialize(IDomain domain, Transaction transaction)
    {
        if (!ReceiveMessage.Exists("ReceiveMessage") || string.IsNullOrEmpty(SwitchOnField?.path))
        {
            Log.Error("{Type} Initialization failed. ReceiveMessage or SwitchOnField path does not exist", GetType());
            return false;
        }

        return ReceiveMessage.Initialize(domain, transaction) && InitializeCases(transaction);
    }

    protected virtual bool InitializeCases(Transaction transaction) => Cases().All(c => c.Exists("Case") && c.Initialize(transaction));

    protected abstract IEnumerable<ActionCase> Cases();
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class SwitchOnStringField : SwitchOnFieldBase
{
    /// <remarks/>
    [XmlElementAttribute("StringCase")]
    public List<StringCase> StringCase { get; set; }

    /// <summary>
    /// Taken when no string case matches.
    /// </summary>
    public ActionCase DefaultCase { get; set; }

    protected override IEnumerable<ActionCase> Cases() => StringCase.Append(DefaultCase);
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class SwitchOnBooleanField : SwitchOnFieldBase
{
    /// <remarks/>
    public ActionCase CaseTrue { get; set; }

    /// <remarks/>
    public ActionCase CaseFalse { get; set; }

    protected override IEnumerable<ActionCase> Cases() => new[] { CaseTrue, CaseFalse };
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class SwitchOnNumericField : SwitchOnFieldBase
{
    /// <remarks/>
    [XmlElementAttribute("NumericCase")]
    public List<NumericCase> NumericCase { get; set; }

    /// <summary>
    /// Taken when no numeric case matches.
    /// </summary>
    public ActionCase DefaultCase { get; set; }

    protected override IEnumerable<ActionCase> Cases() => new[] { DefaultCase };

    protected override bool InitializeCases(Transaction transaction)
        => base.InitializeCases(transaction) && NumericCase.All(c => c.Initialize(transaction));
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class StringCase : ActionCase
{
    /// <remarks/>
    [XmlAttributeAttribute()]
    public StringComparator comparator { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string value { get; set; }
}

/// <summary>
/// How a string case compares the field with its value; only EqualIncase ignores case.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[XmlTypeAttribute(Namespace = "http://www.dratavo.net/connect-definitions")]
public enum StringComparator
{
    Equal,
    NotEqual,
    EqualIncase,
    Contains
}
