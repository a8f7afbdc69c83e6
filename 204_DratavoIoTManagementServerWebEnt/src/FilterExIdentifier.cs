/*
 * Leaf node of a FilterEx expression that names a field by string and can stand wherever a
 * FilterExValue is expected. All four Accept overrides dispatch to the visitor's CaseIdentifier
 * method; the by-ref overrides call it on the caller's own struct.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Represents an identifier of the form:
/// @"Name"
/// </summary>
public class FilterExIdentifier : FilterExValue
{
    public FilterExIdentifier()
    {
    }

    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Overrides inherit the base constraints, so TVisitor here is already a struct implementing
    /// IFilterExVisitor&lt;TRes&gt;.
    /// </summary>
    public override TRes Accept<TRes, TVisitor>(ref TVisitor visitor)
    {
        return visitor.CaseIdentifier(this);
    }

    public override TRes Accept<TRes>(IFilterExVisitor<TRes> visitor)
    {
        return visitor.CaseIdentifier(this);
    }

    public override void Accept<TVisitor>(ref TVisitor visitor)
    {
        visitor.CaseIdentifier(this);
    }

    public override void Accept(IFilterExVisitor visitor)
    {
        visitor.CaseIdentifier(this);
    }
}
