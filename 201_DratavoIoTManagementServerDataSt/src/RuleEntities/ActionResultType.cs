/*
 * Outcome of an action: Success is 0 and Failure is 1.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
    public enum ActionResultType
    {
        Success = 0,
        Failure = 1
    }
}
