using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Models.Converters
{
    /// <summary>
    /// Converts values from one or more source properties into one target property.
    /// </summary>
    public interface IPropertyConverter
    {
        /// <summary>
        ///     Gets from property identifier.
        /// </summary>
        /// <value>
        ///     From property identifier.
        /// </value>
        IList<string> FromPropertyIds { get; }

        /// <summary>
        ///     Gets to property identifier.
        /// </summary>
        /// <value>
        ///     To property identifier.
        /// </value>
        string ToPropertyId { get; }

        /// <summary>
        ///     Gets the converter.
        /// </summary>
        /// <value>
        ///     The converter.
        /// </value>
        IAbstractConverter Converter { get; }
    }
}
