/*
 * Pairs the id of the device and the ActionResponse that trigger a rule evaluation, in a
 * positional record with init-only members.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs
{
    public record RuleEvalTrigger(int deviceIdTrigger, ActionResponse actionResponseTrigger);
}
