/*
 * Builds Action models from one of two sources. From a semantic operation, it copies the identity
 * and flags and converts each input through the replaceable ActionInputFactory. From a transaction
 * reference, the inputs come from the user assignments of its send messages. For operations, the
 * inherited and conversion flags are passed in rather than read from the operation.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Models.Operations;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles;

public class ActionFactory : IActionFactory
{
    public ActionFactory()
    {
        this.ActionInputFactory = new ActionInputFactory();
    }

    /// <summary>
    /// This is settable, so the input conversion used by both overloads can be replaced after
    /// construction.
    /// </summary>
    public IActionInputFactory ActionInputFactory { get; set; }

    public Action Create(ISemanticOperation operation, bool isInherited, bool hasConversion)
    {
        var action = new Action
        {
            Id = operation.Id,
            Name = operation.Name,
            Hint = operation.Hint,
            Severity = operation.Severity,
            IsEvent = operation.IsEvent,
            IsInherited = isInherited,
            HasConversion = hasConversion,
            IsAbstract = operation.IsAbstract,
            IsActionAbstract = operation.IsActionAbstract,
            IsLongRunning = operation.IsLongRunning,
            IsPingAction = operation.IsPingAction,
            Overrides = operation.Overrides,
            ActionSemanticType = operation.ActionSemanticType,
        };

        if (operation.InputsDict != null)
        {
            // Inputs are keyed by the created input's Id, which ActionInputFactory takes from the
            // operation input's Name.
            foreach (var input in operation.InputsDict.Values)
            {
                var actionInput = this.ActionInputFactory.Create(input);
                action.Inputs.Add(actionInput.Id, actionInput);
            }
        }

        return action;
    }

    public Action Create(TransactionReference transaction)
    {
        // Receive-initiated transactions are marked as events, and the hidden and instance-id
        // flags come from the transaction itself.
        var action = new Action
        {
            Id = transaction.Reference.id,
            Hint = transaction.Reference.hint,
            IsEvent = transaction.Reference.IsReceiveInitiated,
            Hidden = transaction.hidden,
            InstanceIdRequired = transaction.instanceIdRequired,
        };

        // only messages are translated into action input (not the response)
        foreach (var block in transaction.Reference.Blocks)
        {
            foreach (var o in block.Items)
            {
                // Any other kind of item adds no inputs.
                if (o is SendMessage send)
                {
                    foreach (var m in send.UserAssignment)
                    {
                        var input = this.ActionInputFactory.Create(m.actionArgName, m.Type, m.Constraint, m.defaultValue, m.hint, m.optional, m.secret);
                        // Each user assignment becomes an input keyed by its action argument name,
                        // with type, constraint, default, hint and flags taken from the
                        // assignment.
                        action.Inputs.Add(m.actionArgName, input);
                    }
                }
            }
        }

        return action;
    }
}
