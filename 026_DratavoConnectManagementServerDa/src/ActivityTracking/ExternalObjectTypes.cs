/*
 * Kind of outside object that ExternalId or ExternalIdText refers to in the tracking interfaces:
 * Device 1, Rule 2, Job 3, Action 4.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ExternalObjectTypes : short
    {
        Unknown = 0,
        Device,
        Rule,
        Job,
        Action
    }
}
