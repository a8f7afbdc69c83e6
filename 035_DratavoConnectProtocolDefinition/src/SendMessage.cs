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
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
[JsonObject(MemberSerialization.Fields)]
public class SendMessage
{
    private List<ConstantAssignment> constantAssignmentField;
    private List<UserAssignment> userAssignmentField;
    private string idField;

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Fixed values written into the message.
    /// </summary>
    [XmlElementAttribute("ConstantAssignment")]
    public List<ConstantAssignment> ConstantAssignment
    {
        get => constantAssignmentField;
        set => constantAssignmentField = value;
    }

    /// <summary>
    /// Values taken from the action's inputs; each one is an input of the protocol action.
    /// </summary>
    [XmlElementAttribute("UserAssignment")]
    public List<UserAssignment> UserAssignment
    {
        get => userAssignmentField;
        set => userAssignmentField = value;
    }

    /// <summary>
    /// Variables of the transaction written into the message before it is sent.
    /// </summary>
    [XmlElementAttribute("VariableReference")]
    public List<VariableReference> VariableReference { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute(DataType = "IDREF")]
    public string id
    {
        get => idField;
        set => idField = value;
    }

    [XmlIgnore]
    public MessageCollection Reference { get; private set; }

    public bool Initialize(IDomain domain, Transaction transaction)
    {
        if (!id.Exists("id") || !domain.TryGetMessage(id, out MessageCollection message))
        {
            Log.Error("{Type}:{Id} Initialization failed. Could not get message from domain", GetType(), id);
            return false;
        }

        if (!ConstantAssignment.All(item => item.Initialize(message)) || !UserAssignment.All(item => item.Initialize(message))
            || !VariableReference.All(item => item.Initialize(message)))
        {
            Log.Error("{Type}:{Id} Initialization failed. Assignment could not be initialized", GetType(), id);
            return false;
        }

        Reference = message;
        return true;
    }

    public bool Validate(IDomain domain, string deviceId) => Reference.Validate(domain, deviceId);
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class ConstantAssignment
{
    /// <summary>
    /// Path of the field in the message, its parts joined by '/'.
    /// </summary>
    [XmlAttributeAttribute()]
    public string path { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string value { get; set; }

    /// <summary>
    /// The type of the field the path leads to.
    /// </summary>
    [XmlIgnore]
    public PropertyType Type { get; private set; }

    public bool Initialize(MessageCollection message)
    {
        var found = SchemaHelper.TryGetTargetPropertyType(path, message, out var type);
        Type = type;
        return found;
    }
}

/// <remarks/>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class UserAssignment
{
    /// <remarks/>
    public Constraint Constraint { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string actionArgName { get; set; }

    /// <summary>
    /// Path of the field in the message, its parts joined by '/'.
    /// </summary>
    [XmlAttributeAttribute()]
    public string path { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string defaultValue { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public string hint { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public bool optional { get; set; }

    /// <remarks/>
    [XmlAttributeAttribute()]
    public bool secret { get; set; }

    /// <summary>
    /// The type of the field the path leads to.
    /// </summary>
    [XmlIgnore]
    public PropertyType Type { get; private set; }

    /// <summary>
    /// Whether the field the path leads to holds a list.
    /// </summary>
    [XmlIgnore]
    public bool IsArray { get; private set; }

    public bool Initialize(MessageCollection message)
    {
        if (!actionArgName.Exists("actionArgName"))
            return false;

        var found = SchemaHelper.TryGetTargetPropertyType(path, message, out var type, out var isArray);
        Type = type;
        IsArray = isArray;
        return found;
    }
}

/// <summary>
/// Writes the value a receive message stored in a transaction variable to a field of the message.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class VariableReference
{
    [XmlAttributeAttribute()]
    public string variableId { get; set; }

    [XmlAttributeAttribute()]
    public string path { get; set; }

    public bool Initialize(MessageCollection message)
        => variableId.Exists("variableId") && SchemaHelper.TryGetTargetPropertyType(path, message, out _);
}
