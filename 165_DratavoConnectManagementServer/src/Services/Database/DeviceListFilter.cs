/*
 * Carries the criteria for listing devices as get-only properties, set once from the primary
 * constructor. The arrays are kept as the same references, so later changes by the caller show
 * through.
 */
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public class DeviceListFilter(int[] deviceIds, int[] deviceTypeIds, int[] groupIds, bool includeSubGroups, FilterExBoolBase query)
{
    public int[] DeviceIds { get; } = deviceIds;
    public int[] DeviceTypeIds { get; } = deviceTypeIds;
    public int[] GroupIds { get; } = groupIds;
    public bool IncludeSubGroups { get; } = includeSubGroups;
    public FilterExBoolBase Query { get; } = query;
}
