using System.Collections.Generic;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.SemanticEngine.Models.Hide;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.SemanticEngine.Models.Operations
{
    /// <summary>
    ///     Represents the contract to access and operate on a combination of Operations and DataPoints.
    /// </summary>
    public interface ISemanticOperation
    {
        /// <summary>
        ///     Gets the Id.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the DomainId
        /// </summary>
        string DomainId { get; }

        /// <summary>
        ///     Gets the Name.
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Gets the Hint.
        /// </summary>
        string Hint { get; }

        /// <summary>
        ///     Summary of a Severity.
        /// </summary>
        Severity Severity { get; }

        /// <summary>
        ///     Summary of a SemanticDatatype.
        /// </summary>
        IDataType Output { get; }

        /// <summary>
        ///     Defines whether it is an Event type or not (like notification).
        /// </summary>
        bool IsEvent { get; }

        /// <summary>
        /// Whether the operation is abstract.
        /// </summary>
        bool IsAbstract { get; }

        /// <summary>
        /// Whether the operation runs for a long time.
        /// </summary>
        bool IsLongRunning { get; }

        /// <summary>
        /// Whether this is a ping action.
        /// </summary>
        bool IsPingAction { get; }

        /// <summary>
        /// Hide rule for this operation, if any.
        /// </summary>
        IHideCondition HideCondition { get; }
        

        /// <summary>
        ///     The Inputs of the Process
        /// </summary>
        IReadOnlyDictionary<string, IOperationInput> InputsDict { get; }

        /// <summary>
        ///     Returns whether the process is abstract or not.
        /// </summary>
        bool IsActionAbstract { get; }

        /// <summary>
        ///     Returns whether the process overrides an abstract process or not.
        /// </summary>
        List<string> Overrides { get; }

        /// <summary>
        ///     The Action Semantic Type
        /// </summary>
        ActionSemanticType ActionSemanticType { get; }

        /// <summary>
        /// Returns the <see cref="ConnectionDependantExecution"/> specifying if an action should be executed in a certain situation.
        /// </summary>
        ConnectionDependantExecution ConnectionDependantExecution { get; }
    }
}
