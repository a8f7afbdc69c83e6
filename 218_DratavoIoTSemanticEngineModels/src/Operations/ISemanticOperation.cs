/*
 * Read-only description of an operation: identity, domain, name, hint, severity and output data
 * type. It also carries flags for event, abstract, long-running and ping actions, a hide rule, a
 * dictionary of inputs, the action-abstract flag, overridden ids, the action's semantic type and
 * its connection-dependent execution setting.
 */
using System.Collections.Generic;
using Dratavo.IoT.SemanticEngine.Models.Data;
using Dratavo.IoT.SemanticEngine.Models.Hide;
using Dratavo.IoT.SemanticEngine.Parser;

namespace Dratavo.IoT.SemanticEngine.Models.Operations
{
    public interface ISemanticOperation
    {
        string Id { get; }

        string DomainId { get; }

        string Name { get; }

        string Hint { get; }

        Severity Severity { get; }

        IDataType Output { get; }

        bool IsEvent { get; }

        bool IsAbstract { get; }

        bool IsLongRunning { get; }

        bool IsPingAction { get; }

        IHideCondition HideCondition { get; }

        IReadOnlyDictionary<string, IOperationInput> InputsDict { get; }

        bool IsActionAbstract { get; }

        List<string> Overrides { get; }

        ActionSemanticType ActionSemanticType { get; }

        ConnectionDependantExecution ConnectionDependantExecution { get; }
    }
}
