using System.Collections.Generic;
using Dratavo.Connect.SemanticEngine.Models.Converters;

namespace Dratavo.Connect.SemanticEngine.Models.Operations
{
    /// <summary>
    /// An operation input together with the converters of the inherited operations that map it.
    /// </summary>
    public interface IEntityOperationInput
    {
        /// <summary>
        ///     Represents the specific implementation of a semantic operation input
        /// </summary>
        IOperationInput Input { get; }

        /// <summary>
        /// Provides a dictionary, outer key being the InheritedOperation.Id
        /// Not to be confused with argument conversions
        /// </summary>
        IReadOnlyDictionary<string, IOperationConverter> InheritedOperationIdAndConverterMap { get; }

    }
}
