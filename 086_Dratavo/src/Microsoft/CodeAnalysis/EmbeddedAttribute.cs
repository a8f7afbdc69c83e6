/*
 * Empty internal marker attribute that carries meaning only by being applied.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : System.Attribute
{

}
