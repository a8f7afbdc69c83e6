using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Outputs
{
    /// <summary>
    /// Pairs the id of the device that caused an evaluation with the action response that came with
    /// it.
    /// </summary>
    public record RuleEvalTrigger(int deviceIdTrigger, ActionResponse actionResponseTrigger);
}
