using System.Collections.Generic;

namespace Dratavo.Connect.SemanticEngine.Models.Operations
{
    /// <summary>
    /// An operation which is able to be performed by a semantic entity.
    /// </summary>
    public interface ISemanticEntityOperation
    {
        /// <summary>
        /// Gets the operation.
        /// </summary>
        ISemanticOperation Operation { get; }
        /// <summary>
        /// A dictionary of all operations which are inherited up the inheritance tree up to the inheritance parent.
        /// The key is the operation Id, the value is the operation.
        /// </summary>
        IReadOnlyDictionary<string, ISemanticEntityOperation> InheritedOperations { get; }

        /// <summary>
        /// A dictionary of all arguments in the operation.
        /// </summary>
        IReadOnlyDictionary<string, IEntityOperationInput> InputsDict { get; }

        /// <summary>
        /// Returns true if any args are using device conversions.
        /// </summary>
        bool UsesDevicePropertyInConversion { get; }

        /// <summary>
        /// Checks if the conversions for the supplued arguments use device state properties.
        /// </summary>
        /// <param name="providedArguments"></param>
        /// <returns></returns>
        bool AnyArgsUsingDeviceStatePropertyForConversions(IEnumerable<string> providedArguments);
    }
}
