/*
 * Holds the criteria for filtering a device list: device ids, device type ids, group ids, whether
 * subgroups are included, and a query. All are set once in the constructor and exposed through
 * getter-only properties.
 */
namespace Dratavo.IoT.ManagementServer.Services.Database;

using WebEntities;

public class DeviceListFilter
{
    public DeviceListFilter(int[] deviceIds, int[] deviceTypeIds, int[] groupIds,
        bool includeSubGroups, FilterExBoolBase query)
    {
        DeviceIds = deviceIds;
        DeviceTypeIds = deviceTypeIds;
        GroupIds = groupIds;
        IncludeSubGroups = includeSubGroups;
        Query = query;
    }

    public int[] DeviceIds { get; }
    public int[] DeviceTypeIds { get; }
    public int[] GroupIds { get; }
    public bool IncludeSubGroups { get; }
    public FilterExBoolBase Query { get; }
}
