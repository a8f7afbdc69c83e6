/*
 * Declares three overloads that build a protocol Action from an action id and its inputs: one
 * string per key, several strings per key, or single strings together with a given protocolAction.
 */
using System.Collections.Generic;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Rules.Engine.Helpers
{
    public interface IActionCreationHelper
    {
        Action CreateAction(string actionId, IReadOnlyDictionary<string, string> inputs);

        Action CreateAction(string actionId, IReadOnlyDictionary<string, IEnumerable<string>> inputs);
        
        Action CreateAction(string actionId, IReadOnlyDictionary<string, string> inputs, Action protocolAction);
    }
}
