/*
 * Adds an ordered list of operation inputs passed as arguments to the mapping function.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.SemanticEngine.Models.Converters
{
    public interface IOperationConverter : IAbstractConverter
    {
        IReadOnlyList<IOperationInput> MappingFunctionArguments { get; }
    }
}
