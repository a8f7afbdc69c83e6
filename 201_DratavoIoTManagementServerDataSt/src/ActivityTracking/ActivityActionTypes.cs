/*
 * Short-backed kinds of activity action, with Unknown at zero, Action at 1 and RuleInitialization
 * at 2.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityActionTypes : short
    {
        Unknown = 0,
        Action,
        RuleInitialization
    }
}
