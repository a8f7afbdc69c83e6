namespace Dratavo.Connect.ProtocolDefinitions.Parser;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;

/// <summary>
/// A block of a meta transaction, which waits for alerts from the device.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.Fields)]
public class AlertBlock
{
    private FailureCase failureCaseField;
    private OperationIdEnum operationIdSourceField;

    /// <summary>
    /// The alert ids that end the transaction as failed.
    /// </summary>
    public FailureCase FailureCase
    {
        get => failureCaseField;
        set => failureCaseField = value;
    }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public OperationIdEnum operationIdSource
    {
        get => operationIdSourceField;
        set => operationIdSourceField = value;
    }

    public bool Initialize(IDomain domain, Transaction transaction) => FailureCase?.Initialize() ?? true;
}
