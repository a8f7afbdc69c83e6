namespace Dratavo.Connect.Protocols.Definitions.Generator.Annotations.Attributes;

/// <summary>
/// Kind of definition element a generated class stands for (declared nowhere in the tree; written from its caller,
/// the generated MqttClusterSettings).
/// </summary>
public enum FactType
{
    Message
}

/// <summary>
/// Marks a generated class with the kind and id of the definition element it was generated from.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class FactAttribute(FactType factType, string id) : Attribute
{
    public FactType FactType { get; } = factType;

    public string Id { get; } = id;
}
