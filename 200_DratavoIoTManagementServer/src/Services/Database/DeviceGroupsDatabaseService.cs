/*
 * Reads device groups and related data through Entity Framework, limiting results to what the
 * injected user-roles filtering helper allows for the current execution context. Each public
 * method takes the caller's ApplicationDbContext, narrows its query by allowed groups, allowed
 * device ids or the group closure table, and then materializes a page, list, dictionary or set.
 * The helper is the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Services.Database.Helpers;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.Services.Database;

public class DeviceGroupsDatabaseService : IDeviceGroupsDatabaseService
{
    /// <summary>
    /// Logger context is the declaring type, found by reflection at type initialization.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    public DeviceGroupsDatabaseService(IUserRolesFilteringHelper userRolesFilteringHelper) =>
        UserRolesFilteringHelper = userRolesFilteringHelper;

    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

    public (PaginatedItems<DeviceGroup>, HashSet<int>?) GetDeviceGroupsWithParents(ApplicationDbContext context, string query,
        string sortProperty, bool sortAsc, int skip, int take)
    {
        var queryExpression = GetQueryExpression(query);

        // When the helper reports virtual groups, an empty page and a null set are returned and no
        // group query runs.
        var rootGroups = UserRolesFilteringHelper.GetRootDeviceGroupIdsForCurrentExecContext(context, out var anyVirtualGroups);
        if (anyVirtualGroups)
        {
            return (new PaginatedItems<DeviceGroup>(), null);
        }

        IQueryable<DeviceGroup> deviceGroups;
        HashSet<int>? childrenGroups = null;

        // A null or empty root list applies no closure restriction, so every group is paged.
        if (rootGroups == null || rootGroups.Count < 1)
        {
            deviceGroups = context.DeviceGroups
                .Include(x => x.Parent);
        }
        else
        {
            // Collects the ParentId of closure rows whose Id is a root group, leaving out self
            // rows and rows with ParentId 0; the set is returned next to the page.
            childrenGroups = context.DeviceGroupClosure
                .Where(c => rootGroups.Contains(c.Id) && c.ParentId != 0 && c.Id != c.ParentId)
                .Select(c => c.ParentId)
                .ToHashSet();

            // Keeps a group if a closure row links it as Id to a root as ParentId, or as ParentId
            // to a root as Id. With root 5 and rows (7,5) and (5,2), groups 7 and 2 both pass.
            deviceGroups = context.DeviceGroups
                .Include(x => x.Parent)
                .Where(dg => context.DeviceGroupClosure
                    .Any(c => c.Id == dg.Id && rootGroups.Contains(c.ParentId)) || context.DeviceGroupClosure.Any(c => c.ParentId == dg.Id && rootGroups.Contains(c.Id)));
        }

        // The name filter may be null, in which case Paginate receives no filter expression.
        return (deviceGroups.Paginate(skip, take, queryExpression, sortProperty, sortAsc), childrenGroups);
    }

    public List<DeviceGroup> FindByIds(ApplicationDbContext context, IEnumerable<int> ids)
    {
        // Ids that are unknown or not allowed are simply absent from the result, and a repeated id
        // still yields its group once.
        return UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context)
            .Where(g => ids.Contains(g.Id))
            .ToList();
    }

    public List<DeviceGroup> FindByIdsWithParent(ApplicationDbContext context, IEnumerable<int> ids)
    {
        var allowedGroups = UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context)
            .Where(g => ids.Contains(g.Id))
            .Include(x => x.Parent);
        return allowedGroups.ToList();
    }

    public IDictionary<IDevice, IEnumerable<DeviceGroup>> FindByDeviceIdsWithParent(ApplicationDbContext context,
        IEnumerable<int> deviceIds)
    {
        // Requested device ids are first filtered by the helper, then deduplicated before the
        // membership query.
        var filteredDeviceIds = UserRolesFilteringHelper.FilterDeviceIdsAllowedForUser(context, deviceIds);
        var deviceIdSet = filteredDeviceIds.Distinct().ToHashSet();

        // Devices without any group membership do not appear as keys in the dictionary.
        return context.DeviceInDeviceGroups
            .Include(x => x.DeviceGroup.Parent)
            .Where(c => deviceIdSet.Contains(c.DeviceId))
            .GroupBy(x => x.Device)
            .ToDictionary(k => (IDevice)k.Key, k => k.Select(x => x.DeviceGroup));
    }

    public IReadOnlyCollection<int> GetDeviceTypeIdsInGroups(
        ApplicationDbContext context,
        IReadOnlyList<int> groupIds)
    {
        // These out flags decide below whether the allowed-group and allowed-type queries are
        // joined in as extra conditions.
        var allowedGroups = UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context,
            out var noGroupsAllowed);

        var allowedTypes = UserRolesFilteringHelper.GetAllowedDeviceTypesAsQuery(context,
            out var noTypesAllowed);

        var deviceTypeIds = new HashSet<int>();

        // Each batch of group ids is a separate query, so the Contains list in SQL stays one batch
        // long.
        foreach (var chunk in groupIds.SliceBatches())
        {
            IQueryable<int> typeQuery = context.DeviceTypes
                .Select(dt => dt.Id);

            // When this flag is set, a membership only counts if its group is also in the
            // allowed-groups query.
            if (noGroupsAllowed)
            {
                typeQuery = typeQuery
                    .Where(dtId => context.Devices
                        .Join(context.DeviceInDeviceGroups,
                            device => device.Id,
                            deviceInDeviceGroup => deviceInDeviceGroup.DeviceId,
                            (device, deviceInDeviceGroup) => new { device, deviceInDeviceGroup })
                        .Where(x => x.device.DeviceTypeId == dtId
                                    && chunk.Contains(x.deviceInDeviceGroup.DeviceGroupId)
                                    && allowedGroups.Any(ag => ag.Id == x.deviceInDeviceGroup.DeviceGroupId))
                        .Select(_ => 1).Any()
                    );
            }
            else
            {
                typeQuery = typeQuery
                    .Where(dtId => context.Devices
                        .Join(context.DeviceInDeviceGroups,
                            device => device.Id,
                            deviceInDeviceGroup => deviceInDeviceGroup.DeviceId,
                            (device, deviceInDeviceGroup) => new { device, deviceInDeviceGroup })
                        .Where(x => x.device.DeviceTypeId == dtId && chunk.Contains(x.deviceInDeviceGroup.DeviceGroupId))
                        .Select(_ => 1).Any());
            }

            // When set, types are further limited to the allowed-types query.
            if (noTypesAllowed)
            {
                typeQuery = typeQuery
                    .Where(dtId => allowedTypes.Any(at => dtId == at.Id));
            }

            // Enumerating runs the batch query; adding to the HashSet merges a type found in
            // several batches into one entry.
            foreach (var dtId in typeQuery)
            {
                deviceTypeIds.Add(dtId);
            }
        }
        
        return deviceTypeIds;
    }

    /// <summary>
    /// A null query yields null, so no name filter is applied.
    /// </summary>
    private Expression<Func<DeviceGroup, bool>>? GetQueryExpression(string? query)
    {
        if (query != null)
        {
            return group => group.GroupName.Contains(query);
        }

        return null;
    }
}
