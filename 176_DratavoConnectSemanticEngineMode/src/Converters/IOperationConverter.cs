/*
 * Contract for a converter that also exposes the input descriptions passed to its mapping
 * function.
 */
using System.Collections.Generic;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.SemanticEngine.Models.Converters
{
    public interface IOperationConverter : IAbstractConverter
    {
        IReadOnlyList<IOperationInput> MappingFunctionArguments { get; }
    }
}
