/*
 * Kinds of activity action, stored as short; Action is implicitly 1 and RuleInitialization 2.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityActionTypes : short
    {
        Unknown = 0,
        Action,
        RuleInitialization
    }
}
