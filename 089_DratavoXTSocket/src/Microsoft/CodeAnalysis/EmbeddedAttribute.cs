/*
 * Empty marker attribute whose only member is a parameterless constructor.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : global::System.Attribute
{
    public EmbeddedAttribute()
    {
    }
}
