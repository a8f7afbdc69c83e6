/*
 * Converts a string map into protocol action inputs by putting each value in a ListOfValues as its
 * only entry, under the same key. For example, path → "a.txt" becomes path → ["a.txt"].
 */
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

public static class ActionExtensions
{
    public static Dictionary<string, ActionInput> ToActionInputDictionary(this IReadOnlyDictionary<string, string> actionInputStrings) =>
        actionInputStrings.ToDictionary(x => x.Key, x => new ActionInput
        {
            Values = new ListOfValues
            {
                Value =
                {
                    x.Value
                }
            }
        });
}
