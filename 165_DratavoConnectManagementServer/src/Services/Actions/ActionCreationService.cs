/*
 * Creates and clones protocol actions by handing the work to ActionCreationHelper. Only the
 * CreateAction overloads that build a new action from string inputs first pass those inputs
 * through the injected updater's FixFileStoreUrl. The overload without inputs and every clone or
 * update overload pass their arguments straight through.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Models.Operations;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

using IProtocolAction = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

public class ActionCreationService(IActionInputFileUpdater actionInputFileUpdater) : IActionCreationService
{
    public IProtocolAction CreateAction(string actionId, string name, IReadOnlyDictionary<string, string> inputs, Priorities? priority = null)
    {
        // The helper receives the rewritten dictionary, not the caller's original inputs.
        var fixedInputs = actionInputFileUpdater.FixFileStoreUrl(inputs);
        return ActionCreationHelper.CreateAction(actionId, name, fixedInputs, priority);
    }

    public IProtocolAction CreateAction(string actionId, string name, Priorities? priority = null)
    {
        return ActionCreationHelper.CreateAction(actionId, name, priority);
    }

    /// <summary>
    /// Each input key here can carry several values, while the string overloads carry one value per
    /// key.
    /// </summary>
    public IProtocolAction CloneAndUpdateAction(string actionId, IReadOnlyDictionary<string, IEnumerable<string>> inputs, IProtocolAction protocolAction, Priorities? priority = null)
    {
        return ActionCreationHelper.CloneAndUpdateAction(actionId, inputs, protocolAction, priority);
    }

    /// <summary>
    /// Unlike the CreateAction overloads, these string inputs reach the helper without
    /// FixFileStoreUrl.
    /// </summary>
    public IProtocolAction CloneAndUpdateAction(string actionId, IReadOnlyDictionary<string, string> inputs, IProtocolAction protocolAction, Priorities? priority = null)
    {
        return ActionCreationHelper.CloneAndUpdateAction(actionId, inputs, protocolAction, priority);
    }

    public IProtocolAction CreateAction(string actionId, string name, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<string, bool> optionalDict, Priorities? priority = null)
    {
        var fixedInputs = actionInputFileUpdater.FixFileStoreUrl(inputs);
        return ActionCreationHelper.CreateAction(actionId, name, fixedInputs, optionalDict, priority);
    }

    /// <summary>
    /// The action is built from the semantic operation instead of an explicit id and name, and
    /// still uses the fixed inputs.
    /// </summary>
    public IProtocolAction CreateAction(ISemanticOperation semanticOperation, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<string, bool> optionalDict, Priorities? priority = null)
    {
        var fixedInputs = actionInputFileUpdater.FixFileStoreUrl(inputs);
        return ActionCreationHelper.CreateAction(semanticOperation, fixedInputs, optionalDict, priority);
    }

    /// <summary>
    /// The clone takes its identity from parentAction rather than an actionId argument, and
    /// inputOverrides are passed on unchanged.
    /// </summary>
    public IProtocolAction CloneAndUpdateAction(IProtocolAction parentAction, IReadOnlyDictionary<string, IEnumerable<string>> inputOverrides, Priorities? priority = null)
    {
        return ActionCreationHelper.CloneAndUpdateAction(parentAction, inputOverrides, priority);
    }

    public IProtocolAction CloneAction(IProtocolAction protocolAction)
    {
        return ActionCreationHelper.CloneAction(protocolAction);
    }
}
