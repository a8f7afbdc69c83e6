using Dratavo.Connect.SemanticEngine.Conversions;

namespace Dratavo.Connect.SemanticEngine.Models.Converters
{
    /// <summary>
    /// Holds a converter resolved from a conversion engine.
    /// </summary>
    public interface IAbstractConverter
    {
        /// <summary>
        ///     Gets the converter.
        /// </summary>
        /// <value>
        ///     The converter.
        /// </value>
        IConverter Converter { get; }
    }
}
