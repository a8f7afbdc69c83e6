/*
 * Wraps a property and records, once at construction, whether any converter lists the property's
 * id among its sources, using an exact, case-sensitive comparison.
 */
using Dratavo.Connect.SemanticEngine.Models.Converters;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    public class SemanticEntityProperty(List<IPropertyConverter> propertyConverters, ISemanticProperty property) : ISemanticEntityProperty
    {
        /// <inheritdoc />
        public ISemanticProperty Property { get; } = property;

        /// <inheritdoc />
        public bool HasToInheritedConversion { get; } = propertyConverters.Count(c => c.FromPropertyIds.Count(x => x.Equals(property.Id)) > 0) > 0;
    }
}
