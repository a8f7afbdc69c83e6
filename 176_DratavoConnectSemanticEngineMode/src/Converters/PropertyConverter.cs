/*
 * Describes how one or more source properties map to a single target property, building its
 * converter from a parsed conversion definition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Converters
{
    /// <inheritdoc />
    public class PropertyConverter : IPropertyConverter
    {
        /// <summary>
        ///     The constructor used by the Json Converter
        /// </summary>
        [JsonConstructor]
        public PropertyConverter()
        {
        }
        public PropertyConverter(PropertyConversionSpecificToInherited propertyConversion,
            IConversionEngine conversionEngine)
        {
            // Each source data point contributes its long id, in the order the definition lists
            // them.
            FromPropertyIds = propertyConversion.FromDataPoints.Select(c=>c.LongId).ToList();
            ToPropertyId = propertyConversion.ToDataPoint.LongId;

            // The function name is resolved here, so an unknown name throws ArgumentException from
            // this constructor before the object exists.
            Converter = new AbstractConverter(conversionEngine, propertyConversion.function);
        }

        /// <inheritdoc />
        public IList<string> FromPropertyIds { get; }

        /// <inheritdoc />
        public string ToPropertyId { get; }

        /// <inheritdoc />
        public IAbstractConverter Converter { get; }
    }
}
