using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Protocols.Utilities.Messages;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public class WhrCertificateData
{
    public CertificateInfo? CertInfo { get; set; }
    public uint TransactionId { get; set; }
    public string? ApiId { get; set; }
    public CertActionStatus Status { get; set; }

    public WhrCertificateData()
    {
    }
}

/// <summary>
/// Defines how one kind of webhook notification is recognised and interpreted, keyed by property
/// name in PropertyInterpreters.
/// </summary>
public class WhrMsgDefinition
{
    public string? Name { get; set; }

    public string? MessageIdOverride { get; set; }

    public string? ConnectionStatusPath { get; set; }

    public string? ConnectionStatusValue { get; set; }

    public string? ErrorValue { get; set; }

    /// <summary>
    /// Defaults to true, matching the WebhookConverter default.
    /// </summary>
    public bool IsSubscriberIdRequired { get; set; } = true;

    public Dictionary<string, WhrValueInterpreter> PropertyInterpreters { get; set; } = new();
}

public enum WhrInterpreterValueType
{
    /// <summary>
    /// The value specifies a JSON path to extract property data.
    /// </summary>
    JsonPath,

    /// <summary>
    /// The value specifies a raw value that will be pasted into the property.
    /// </summary>
    ConstantValue,
}
public class WhrValueInterpreter
{
    /// <summary>
    /// Parameterless constructor kept private, presumably for serializers that need one; code
    /// should use the public constructor or the factory methods.
    /// </summary>
    [System.Text.Json.Serialization.JsonConstructor]
    private WhrValueInterpreter()
    { }

    public WhrValueInterpreter(WhrInterpreterValueType whrInterpreterValueType, string interpreterValue)
    {
        WhrInterpreterType = whrInterpreterValueType;
        InterpreterValue = interpreterValue;
    }

    /// <summary>
    /// Determines what type of value passed in <see cref="InterpreterValue"/>
    /// </summary>
    public WhrInterpreterValueType WhrInterpreterType { get; init; }

    /// <summary>
    /// A value passed for interpretation.
    /// If <see cref="WhrInterpreterType"/> <see cref="WhrInterpreterValueType.JsonPath"/> than this value species a JSON path to extract a property value data from JSON
    /// If <see cref="WhrInterpreterType"/> <see cref="WhrInterpreterValueType.ConstantValue"/> than raw value passed in InterpreterValue will be assigned to a property 
    /// </summary>
    public string InterpreterValue { get; init; }

    /// <summary>
    /// Shorthands, e.g. JsonPath("$.event.id") or ConstantValue("Alarm").
    /// </summary>
    public static WhrValueInterpreter JsonPath(string path) => new (WhrInterpreterValueType.JsonPath, path);
    public static WhrValueInterpreter ConstantValue(string value) => new (WhrInterpreterValueType.ConstantValue, value);
}
