/*
 * Pairs a named conversion function, resolved by the base class through the conversion engine,
 * with the list of operation inputs that feed it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.Connect.SemanticEngine.Conversions;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.SemanticEngine.Models.Converters
{
    public class OperationConverter : AbstractConverter, IOperationConverter
    {
        private readonly List<IOperationInput> mappingFunctionArguments;

        /// <summary>
        ///     The constructor used by the Json Converter
        /// </summary>
        [JsonConstructor]
        public OperationConverter()
        {
        }
        
        /// <summary>
        /// The base constructor runs first and throws ArgumentException for an unknown function
        /// name, so the arguments are stored only after the function has been resolved.
        /// </summary>
        public OperationConverter(
            IConversionEngine conversionEngine,
            string function,
            List<IOperationInput> arguments) : base(conversionEngine, function)
        {
            this.mappingFunctionArguments = arguments;
        }

        /// <inheritdoc />
        public IReadOnlyList<IOperationInput> MappingFunctionArguments => mappingFunctionArguments;
    }
}
