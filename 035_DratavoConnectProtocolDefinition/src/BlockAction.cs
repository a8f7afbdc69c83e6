namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

/// <summary>
/// Either goes on to another block of the transaction or ends the transaction.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.Fields)]
public class BlockAction
{
    private GoToBlock goToBlockField;
    private Terminate terminateField;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <remarks/>
    public GoToBlock GoToBlock
    {
        get => goToBlockField;
        set => goToBlockField = value;
    }

    /// <remarks/>
    public Terminate Terminate
    {
        get => terminateField;
        set => terminateField = value;
    }

    public bool Initialize(Transaction transaction)
    {
        if (GoToBlock != null)
            return GoToBlock.Initialize(transaction);

        if (!Terminate.Exists("Terminate"))
        {
            Log.Error("{Type} Initialization failed. Neither GoToBlock nor Terminate exists in BlockAction", GetType());
            return false;
        }

        return true;
    }
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class Terminate
{
    /// <summary>
    /// A variable whose value is reported as the protocol adapter's message.
    /// </summary>
    public TerminateLog Log { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public bool success { get; set; }
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class TerminateLog
{
    /// <remarks/>
    [XmlAttributeAttribute()]
    public string variableId { get; set; }
}
