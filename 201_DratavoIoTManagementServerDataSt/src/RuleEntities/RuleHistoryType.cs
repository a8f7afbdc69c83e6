/*
 * Kinds of rule history entry: a trigger or an action result.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
    public enum RuleHistoryType
    {
        Trigger,
        ActionResult
    }
}
