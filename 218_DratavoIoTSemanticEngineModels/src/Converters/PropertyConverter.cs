/*
 * Builds a property conversion from a parsed specific-to-inherited conversion. It collects the
 * long id of each source data point in order, takes the target data point's long id, and resolves
 * the named function into an AbstractConverter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Converters
{
    public class PropertyConverter : IPropertyConverter
    {
        [JsonConstructor]
        public PropertyConverter() : base() { }

        public PropertyConverter(
            PropertyConversionSpecificToInherited propertyConversion,
            IConversionEngine conversionEngine)
        {
            FromPropertyIds = propertyConversion.FromDataPoints
                .Select(c => c.LongId)
                .ToList();
            ToPropertyId = propertyConversion.ToDataPoint.LongId;
            // AbstractConverter throws ArgumentException here when the engine does not know the
            // function name.
            Converter = new AbstractConverter(conversionEngine, propertyConversion.function);
        }

        public IList<string> FromPropertyIds { get; }

        public string ToPropertyId { get; }

        public IAbstractConverter Converter { get;}
    }
}
