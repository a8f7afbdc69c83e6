/*
 * Lightweight rule summary with id, name and type, settable only during initialization.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures
{
    public class RuleLightDto
    {
        public int Id { get; init; }
        public string Name { get; init; }
        public RuleType RuleType { get; init; }
    }
}
