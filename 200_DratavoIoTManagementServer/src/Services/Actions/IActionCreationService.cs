/*
 * Builds protocol Action objects: it clones an existing action, creates one from an id and name or
 * from a semantic operation, and clones an action while overriding its inputs, each with an
 * optional priority.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.SemanticEngine.Models.Operations;

namespace Dratavo.IoT.ManagementServer.Services.Actions
{
    public interface IActionCreationService
    {
        Action CloneAction(Action protocolAction);
        Action CreateAction(string actionId, string name, Priorities? priority = null);
        Action CreateAction(string actionId, string name, IReadOnlyDictionary<string, string> inputs, Priorities? priority = null);
        /// <summary>
        /// Takes one string per input key here; the next overload takes a sequence of strings per
        /// key.
        /// </summary>
        Action CloneAndUpdateAction(string actionId, IReadOnlyDictionary<string, string> inputs, Action protocolAction, Priorities? priority = null);
        Action CloneAndUpdateAction(string actionId, IReadOnlyDictionary<string, IEnumerable<string>> inputs, Action protocolAction, Priorities? priority = null);
        /// <summary>
        /// optionalDict is passed next to the inputs and maps a name to a bool flag.
        /// </summary>
        Action CreateAction(string actionId, string name, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<string, bool> optionalDict, Priorities? priority = null);
        Action CreateAction(ISemanticOperation semanticOperation, IReadOnlyDictionary<string, string> inputs, IReadOnlyDictionary<string, bool> optionalDict, Priorities? priority = null);
        Action CloneAndUpdateAction(Action parentAction, IReadOnlyDictionary<string, IEnumerable<string>> inputOverrides, Priorities? priority = null);
    }
}
