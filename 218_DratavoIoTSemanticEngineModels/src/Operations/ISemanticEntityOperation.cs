using System.Collections.Generic;

namespace Dratavo.IoT.SemanticEngine.Models.Operations
{
    public interface ISemanticEntityOperation
    {
        ISemanticOperation Operation { get; }

        /// <summary>
        /// The Key is the ID of the inherited operation this specific operation does a conversion to, and the value is the semantic operation
        /// of that inherited operation.
        /// </summary>
        IReadOnlyDictionary<string, ISemanticEntityOperation> InheritedOperations { get; }

        // Key is argId.
        IReadOnlyDictionary<string, IEntityOperationInput> InputsDict { get; }

        bool UsesDevicePropertyInConversion { get; }

        /// <summary>
        /// True when a conversion for any of the given arguments reads a device state property.
        /// </summary>
        bool AnyArgsUsingDeviceStatePropertyForConversions(IEnumerable<string> providedArguments);
    }
}
