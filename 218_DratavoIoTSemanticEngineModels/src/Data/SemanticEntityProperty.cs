/*
 * Pairs a property with a flag that is computed once at construction from the entity's property
 * converters.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.SemanticEngine.Models.Converters;

namespace Dratavo.IoT.SemanticEngine.Models.Data
{
    public class SemanticEntityProperty : ISemanticEntityProperty
    {
        public SemanticEntityProperty(
            List<IPropertyConverter> propertyConverters,
            ISemanticProperty property)
        {
            Property = property;
            // The flag is true when at least one converter lists this property's id among its
            // source ids. String.Equals compares ordinally, so the match is case-sensitive.
            HasToInheritedConversion = propertyConverters.Count(c => c.FromPropertyIds.Count(x => x.Equals(Property.Id)) > 0) > 0;
        }

        public ISemanticProperty Property { get; }

        public bool HasToInheritedConversion { get; }
    }
}
