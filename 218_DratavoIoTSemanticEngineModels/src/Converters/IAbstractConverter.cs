/*
 * Exposes the converter object that a conversion definition resolved to.
 */
using Dratavo.IoT.SemanticEngine.Conversions;

namespace Dratavo.IoT.SemanticEngine.Models.Converters
{
    public interface IAbstractConverter
    {
        IConverter Converter { get; }
    }
}
