/*
 * Describes a conversion that computes one target property id from a list of source property ids
 * through a converter.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Models.Converters
{
    public interface IPropertyConverter
    {
        IList<string> FromPropertyIds { get; }

        string ToPropertyId { get; }

        IAbstractConverter Converter { get; }
    }
}
