/*
 * Short-backed kinds of outside object that an ExternalId or ExternalIdText pair refers to.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public enum ExternalObjectTypes : short
    {
        Unknown = 0,
        Device,
        Rule,
        Job,
        Action,
    }
}
