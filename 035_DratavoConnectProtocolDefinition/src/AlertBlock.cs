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
using Dratavo.Connect.SemanticEngine.Parser;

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

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// The semantic types of the alert message's data points the meta transaction reads.
    /// </summary>
    private static readonly DataPointSemanticType[] AlertSemanticTypes =
        [DataPointSemanticType.AlertId, DataPointSemanticType.AlertMessage, DataPointSemanticType.AlertDescription, DataPointSemanticType.AlertTimeStamp];

    /// <summary>
    /// The alert ids that end the block as done.
    /// </summary>
    public SuccessCase SuccessCase { get; set; }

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

    /// <summary>
    /// The message that carries the alert.
    /// </summary>
    [XmlAttributeAttribute("messageId")]
    public string MessageId { get; set; }

    /// <summary>
    /// The block counts only when the action gives the input assigned to this path.
    /// </summary>
    [XmlAttributeAttribute()]
    public string requiredInputPath { get; set; }

    /// <summary>
    /// The alert id reported when the block times out.
    /// </summary>
    [XmlAttributeAttribute()]
    public string timeoutAlertId { get; set; }

    /// <summary>
    /// Seconds to wait for the alert.
    /// </summary>
    [XmlAttributeAttribute(DataType = "integer")]
    public string timeout { get; set; }

    /// <summary>
    /// Where the alert message holds its alert data points, by their semantic type.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public Dictionary<DataPointSemanticType, AlertBlockPathInfo> JsonPaths { get; } = new();

    public bool Initialize(IDomain domain, Transaction transaction)
    {
        if (string.IsNullOrEmpty(MessageId) || !domain.TryGetMessage(MessageId, out var message))
        {
            Log.Error("{Type}:{MessageId} Initialization failed. Alert message is not defined", GetType(), MessageId);
            return false;
        }

        AddJsonPaths(message, "$");
        return (FailureCase?.Initialize() ?? true) && (SuccessCase?.Enumeration?.Initialize() ?? true);
    }

    /// <summary>
    /// True when one of the inputs in use is assigned, in a send message of the transaction, to
    /// the required input path.
    /// </summary>
    public bool DoesTransactionContainRequiredInputPath(List<string> actionInputsInUse, Transaction transaction)
        => transaction.Blocks
            .Select(b => b.GetSendMessage())
            .Where(m => m?.UserAssignment != null)
            .SelectMany(m => m.UserAssignment)
            .Any(a => a.path == requiredInputPath && actionInputsInUse.Contains(a.actionArgName));

    private void AddJsonPaths(MessageCollection message, string jsonPath)
    {
        foreach (var dataPoint in message.DataPointReference ?? [])
        {
            var semanticType = dataPoint.Reference?.SemanticType ?? DataPointSemanticType.None;
            if (AlertSemanticTypes.Contains(semanticType))
                JsonPaths[semanticType] = new AlertBlockPathInfo { JsonPath = $"{jsonPath}.{dataPoint.id}", SemanticPropertyId = dataPoint.path };
        }

        foreach (var child in message.Object ?? [])
            AddJsonPaths(child, $"{jsonPath}.{child.id}");
    }
}

/// <summary>
/// The alert ids that end an alert block as done.
/// </summary>
[GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
[SerializableAttribute()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
public class SuccessCase
{
    /// <remarks/>
    public Enumeration Enumeration { get; set; }
}

/// <summary>
/// Where an alert data point is in the alert message (a JSON path into its body) and which
/// semantic property of the device it is.
/// </summary>
public class AlertBlockPathInfo
{
    public string JsonPath { get; set; }

    public string SemanticPropertyId { get; set; }
}
