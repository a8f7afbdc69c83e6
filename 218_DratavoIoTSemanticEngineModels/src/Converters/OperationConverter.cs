/*
 * Operation-level converter: the base class resolves the function name, and this class keeps the
 * argument inputs and exposes them read-only.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dratavo.IoT.SemanticEngine.Conversions;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.SemanticEngine.Models.Converters
{
    public class OperationConverter : AbstractConverter, IOperationConverter
    {
        /// <summary>
        /// Holds the caller's list itself rather than a copy, so later changes to that list show
        /// through MappingFunctionArguments. Only the three-argument constructor assigns it, so it
        /// is null after the JSON constructor.
        /// </summary>
        private readonly List<IOperationInput> mappingFunctionArguments;

        [JsonConstructor]
        public OperationConverter() : base()
        {
        }

        public OperationConverter(IConversionEngine conversionEngine, string function,
            List<IOperationInput> arguments) : base(conversionEngine, function)
        {
            mappingFunctionArguments = arguments;
        }

        public IReadOnlyList<IOperationInput> MappingFunctionArguments => mappingFunctionArguments;
    }
}
