/*
 * Contract that takes a scheduling resource id and an item count and returns an int.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IResourceLoadTracker
{
    int ReleaseCapacityFor(ActionSchedulingResourceIds resourceId, int itemsCount);
}
