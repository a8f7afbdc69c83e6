/*
 * Builds protocol actions from an id and name or from a semantic operation, clones them, and
 * clones them with updated inputs. Every overload except CloneAction takes an optional priority
 * that defaults to null.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Models.Operations;
using System.Collections.Generic;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

public interface IActionCreationService
{
    Action CloneAction(Action protocolAction);
    Action CreateAction(string actionId, string name, Priorities? priority = null);
    Action CreateAction(string actionId, string name, IReadOnlyDictionary<string, string> inputs, Priorities? priority = null);
    /// <summary>
    /// Inputs come as one string per key here, while the next overload allows a sequence of strings
    /// per key.
    /// </summary>
    Action CloneAndUpdateAction(string actionId, IReadOnlyDictionary<string, string> inputs, Action protocolAction, Priorities? priority = null);
    Action CloneAndUpdateAction(string actionId, IReadOnlyDictionary<string, IEnumerable<string>> inputs, Action protocolAction, Priorities? priority = null);
    /// <summary>
    /// optionalDict is a string-to-bool map passed alongside the inputs.
    /// </summary>
    Action CreateAction(string actionId, string name, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<string, bool> optionalDict, Priorities? priority = null);
    Action CreateAction(ISemanticOperation semanticOperation, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<string, bool> optionalDict, Priorities? priority = null);
    /// <summary>
    /// Takes the parent action first, with no separate action id argument.
    /// </summary>
    Action CloneAndUpdateAction(Action parentAction, IReadOnlyDictionary<string, IEnumerable<string>> inputOverrides, Priorities? priority = null);
}
