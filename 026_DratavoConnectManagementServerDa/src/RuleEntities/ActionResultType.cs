/*
 * Action outcome; Success is 0, so it is the default, and Failure is 1.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.RuleEntities
{
    public enum ActionResultType
    {
        Success = 0,
        Failure
    }
}
