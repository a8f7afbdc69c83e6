/*
 * Pairs an operation input with operation converters keyed by inherited operation id.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Models.Converters;

namespace Dratavo.IoT.SemanticEngine.Models.Operations
{
    public interface IEntityOperationInput
    {
        IOperationInput Input { get; }

        IReadOnlyDictionary<string, IOperationConverter> InheritedOperationIdAndConverterMap { get; }
    }
}
