using System.Text.Json.Serialization;
using Dratavo.Connect.SemanticEngine.Conversions;

namespace Dratavo.Connect.SemanticEngine.Models.Converters
{
    /// <summary>
    /// Wraps a converter resolved by function name from the conversion engine.
    /// </summary>
    public class AbstractConverter : IAbstractConverter
    {
        /// <summary>
        ///     The constructor used by the Json Converter
        /// </summary>
        [JsonConstructor]
        public AbstractConverter()
        {
        }

        /// <param name="conversionEngine">The conversion engine.</param>
        /// <param name="function">The function to be used in the to conversion.</param>
        /// <exception cref="System.ArgumentException">Invalid converter function name</exception>
        public AbstractConverter(IConversionEngine conversionEngine, string function)
        {
            // An unknown function name fails at construction time, not when the conversion runs.
            if (!conversionEngine.TryGetConverter(function, out var converter))
            {
                throw new ArgumentException("Invalid converter function name");
            }

            Converter = converter;
        }

        /// <inheritdoc />
        public IConverter Converter { get; }
    }
}
