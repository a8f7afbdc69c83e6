namespace Dratavo.Connect.SemanticEngine.Models.Data;

/// <summary>
/// This is built from the device definition <see cref="Dratavo.Connect.SemanticEngine.Parser.SupportedProtocol"/>
/// </summary>
public sealed class SupportedProtocolDataType
{
    /// <summary>
    /// The Name
    /// </summary>
    public string Name { get; set; } = "?";
    /// <summary>
    /// The label, if any
    /// </summary>
    public string? Label { get; set; }

    /// <summary>
    /// The protocol internal ID, so what would be provided if interfacing with one of the api directly.
    /// </summary>
    public string ProtocolInternalId { get; set; } = string.Empty;

    /// <summary>
    /// The protocol index, so what would be provided if interfacing through camel.
    /// </summary>
    public int ProtocolId { get; set; }

    /// <summary>
    /// Returns the Name, with the label in brackets if one is provided
    /// </summary>
    public string NameAndLabel
    {
        // A whitespace-only label counts as no label. For example Name "X" with Label " a " gives
        // "X (a)".
        get
        {
            return string.IsNullOrWhiteSpace(Label) ? Name : $"{Name} ({Label.Trim()})";
        }
    }

    public override string ToString()
    {
        return NameAndLabel;
    }
}
