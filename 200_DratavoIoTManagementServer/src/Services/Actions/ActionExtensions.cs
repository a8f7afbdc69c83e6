/*
 * Converts a map of input names to single string values into action inputs, wrapping each string
 * as the only entry of a value list under the same key.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Actions
{
    /// <summary>
    /// Provides methods for <see cref="ProtocolDefinitions.Models.Actions.Action"/>
    /// </summary>
    public static class ActionExtensions
    {
        /// <summary>
        /// Keys are copied unchanged, so an empty source gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, ActionInput> ToActionInputDictionary(this IReadOnlyDictionary<string, string> actionInputStrings) =>
            actionInputStrings.ToDictionary(
                static x => x.Key,
                static x => new ActionInput { Values = new ListOfValues { Value = { x.Value } } }
            );
    }
}
