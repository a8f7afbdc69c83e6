/*
 * Pairs a semantic property with whether any converter reads from it.
 */
namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public interface ISemanticEntityProperty
    {
        ISemanticProperty Property { get; }

        bool HasToInheritedConversion { get; }
    }
}
