/*
 * Builds Action models in two ways. One copies a semantic operation's flags and turns each
 * declared input into an ActionInput through the replaceable ActionInputFactory. The other reads a
 * protocol transaction reference and collects the user-assigned arguments from its send messages.
 * Both return a new Action with its Inputs keyed by input id.
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles;

public class ActionFactory : IActionFactory
{
    public ActionFactory()
    {
        // Default input factory, replaceable through the property; both Create overloads use it
        // for every input.
        ActionInputFactory = new ActionInputFactory();
    }

    /// <summary>
    /// Gets or sets the action input factory.
    /// </summary>
    /// <value>
    /// The action input factory.
    /// </value>
    public IActionInputFactory ActionInputFactory { get; set; }

    /// <summary>
    /// Creates an action from the specified operation.
    /// </summary>
    /// <param name="operation">The semantic operation.</param>
    /// <param name="isInherited">if set to <c>true</c> [is inherited].</param>
    /// <param name="hasConversion">if set to <c>true</c> [has conversion].</param>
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
            ActionSemanticType = operation.ActionSemanticType
        };

        // An operation without an inputs dictionary yields an action with no inputs rather than
        // failing.
        if (operation.InputsDict != null)
        {
            foreach (var input in operation.InputsDict.Values)
            {
                var actionInput = ActionInputFactory.Create(input);
                // Keyed by the input's Id, which the default ActionInputFactory sets from the
                // operation input's Name.
                action.Inputs.Add(actionInput.Id, actionInput);
            }
        }

        return action;
    }

    /// <summary>
    /// Creates the specified transaction.
    /// </summary>
    /// <param name="transaction">The transaction.</param>
    /// <returns></returns>
    public Action Create(TransactionReference transaction)
    {
        // Only Id, Hint, IsEvent, Hidden and InstanceIdRequired are filled here; Name, Severity
        // and the other flags keep the Action defaults. IsEvent comes from whether the referenced
        // transaction is receive-initiated.
        var action = new Action
        {
            Id = transaction.Reference.id,
            Hint = transaction.Reference.hint,
            IsEvent = transaction.Reference.IsReceiveInitiated,
            Hidden = transaction.hidden,
            InstanceIdRequired = transaction.instanceIdRequired
        };

        // Walks every block of the referenced transaction. Only SendMessage items contribute
        // inputs, one per user assignment, and other item kinds are ignored. For example, two send
        // messages with one assignment each give two inputs.
        foreach (var blocks in transaction.Reference.Blocks)
            foreach (var item in blocks.Items)
                if (item is SendMessage sendMessage)
                    foreach (var actionArg in sendMessage.UserAssignment)
                    {
                        var actionInput = ActionInputFactory.Create(actionArg.actionArgName, actionArg.Type, actionArg.Constraint, actionArg.defaultValue,
                            actionArg.hint, actionArg.optional, actionArg.secret);
                        // Keyed by argument name, so the same name assigned in two send messages
                        // targets the same key.
                        action.Inputs.Add(actionArg.actionArgName, actionInput);
                    }
        return action;
    }
}
