/*
 * Short-backed activity kinds; Job is pinned at 3, which equals its implicit position after Rule
 * and UserActivity.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTypes : short
    {
        Unknown = 0,
        Rule,
        UserActivity,
        Job = 3,
    }
}
