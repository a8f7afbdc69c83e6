/*
 * Activity kinds as short values: Rule is 1, UserActivity 2 and Job 3, with Unknown as the zero
 * default.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTypes : short
    {
        Unknown = 0,
        Rule,
        UserActivity,
        Job,
    }
}
