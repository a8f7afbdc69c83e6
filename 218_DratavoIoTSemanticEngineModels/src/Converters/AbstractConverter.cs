/*
 * Resolves a named conversion function through a conversion engine and keeps the converter it
 * returns. The parameterless constructor is the one used for JSON deserialization.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Conversions;

namespace Dratavo.IoT.SemanticEngine.Models.Converters
{
    public class AbstractConverter : IAbstractConverter
    {
        [JsonConstructor]
        public AbstractConverter() { }

        public AbstractConverter(IConversionEngine conversionEngine, string function)
        {
            // An unknown function name makes construction fail, rather than leaving Converter
            // unset.
            if (!conversionEngine.TryGetConverter(function, out var convertor))
            {
                throw new ArgumentException("Invalid converter function name");
            }

            Converter = convertor;
        }

        public IConverter Converter { get; }
    }
}
