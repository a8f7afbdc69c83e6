/*
 * Reads device groups through Entity Framework Core and narrows every result to what the user-role
 * helper allows in the current execution context. Each method works on the context the caller
 * passes in, and the only state the service holds is that helper. The paged listing uses the
 * DeviceGroupClosure rows, which pair a group Id with a ParentId, to widen the user's root groups
 * to their related groups before paging and filtering by name. The device-type lookup runs one
 * query per batch of group ids and merges the results into one set.
 */
#pragma warning disable IDE0130

using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using System.Linq.Expressions;
using System.Reflection;
using DeviceModel = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Device;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public class DeviceGroupsDatabaseService : IDeviceGroupsDatabaseService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public DeviceGroupsDatabaseService(
        IUserRolesFilteringHelper userRolesFilteringHelper)
    {
        UserRolesFilteringHelper = userRolesFilteringHelper;
    }

    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

    public (PaginatedItems<DeviceGroup>, HashSet<int>?) GetDeviceGroupsWithParents(
        ApplicationDbContext context,
        string query,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take)
    {
        // note: if the current user has no global root groups, this becomes an empty list; if no user is involved it
        // becomes null
        var rootGroups = UserRolesFilteringHelper.GetRootDeviceGroupIdsForCurrentExecContext(
            context,
            out var userIsForbidden);
        // A forbidden user gets an empty page and a null ancestor set, and no query is run against
        // the groups.
        if (userIsForbidden)
            return (new PaginatedItems<DeviceGroup>(), default);

        var expression = GetQueryExpression(query);

        IQueryable<DeviceGroup> queryable;
        HashSet<int>? userGlobalRootGroups = null;
        // A null or empty root list takes the unrestricted branch: all groups are listed and
        // userGlobalRootGroups stays null.
        if (rootGroups == null || rootGroups.Count < 1)
        {
            queryable = context.DeviceGroups.Include(x => x.Parent);
        }
        else
        {
            // This collects the ParentIds of closure rows whose Id is a root group, skipping
            // ParentId 0 and self rows. For example, root 5 with rows (5,5), (5,2) and (5,0)
            // yields {2}.
            userGlobalRootGroups = context.DeviceGroupClosure
                .Where(c => rootGroups.Contains(c.Id) && c.ParentId != 0 && c.Id != c.ParentId)
                .Select(c => c.ParentId)
                .ToHashSet();

            // A group is kept if a closure row has it as Id under a root ParentId, or as ParentId
            // over a root Id. This covers the roots, the groups below them and the groups above
            // them.
            queryable = context.DeviceGroups
                .Include(x => x.Parent)
                .Where(dg =>
                    context.DeviceGroupClosure.Any(c => c.Id == dg.Id && rootGroups.Contains(c.ParentId))
                    || context.DeviceGroupClosure.Any(c => c.ParentId == dg.Id && rootGroups.Contains(c.Id)));
        }

        // The name filter is null when no query text was given.
        var result = queryable.Paginate(skip, take, expression, sortProperty, sortAsc);
        return (result, userGlobalRootGroups);
    }

    public List<DeviceGroup> FindByIds(ApplicationDbContext context, IEnumerable<int> ids)
    {
        // Ids that are not allowed for the user or do not exist are left out without error, so the
        // list can be shorter than ids.
        return UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context)
            .Where(g => ids.Contains(g.Id))
            .ToList();
    }

    public List<DeviceGroup> FindByIdsWithParent(ApplicationDbContext context, IEnumerable<int> ids)
    {
        return UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context)
            .Where(g => ids.Contains(g.Id))
            .Include(x => x.Parent)
            .ToList();
    }

    public IDictionary<IDevice, IEnumerable<DeviceGroup>> FindByDeviceIdsWithParent(
        ApplicationDbContext context,
        IEnumerable<int> deviceIds)
    {
        // Device ids are filtered by permission before the lookup, so devices the user may not see
        // never become keys.
        var deviceIdsAllowed = UserRolesFilteringHelper.FilterDeviceIdsAllowedForUser(context, deviceIds);

        var deviceIdSet = deviceIdsAllowed.Distinct().ToHashSet();
        // Including DeviceGroup.Parent loads each group and its parent. Devices with no group
        // membership produce no dictionary entry.
        return context.DeviceInDeviceGroups
            .Include(x => x.DeviceGroup.Parent)
            .Where(c => deviceIdSet.Contains(c.DeviceId))
            .GroupBy(s => s.Device)
            .ToDictionary(k => (IDevice)k.Key, k => k.Select(x => x.DeviceGroup));
    }

    /// <summary>
    /// Returns DeviceTypeIds directly assigned to any of the specified groupIds and which are allowed for the user in
    /// the current execution context
    /// </summary>
    public IReadOnlyCollection<int> GetDeviceTypeIdsInGroups(ApplicationDbContext context,
        IReadOnlyCollection<int> groupIds)
    {
        // When an out flag is true, the matching allowed query is added as a filter below. When it
        // is false, that dimension is not restricted.
        var allowedGroups = UserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery(context, out var forbiddenGroupsAll);
        var allowedTypes = UserRolesFilteringHelper.GetAllowedDeviceTypesAsQuery(context, out var forbiddenTypesAll);

        var result = new HashSet<int>();
        // An empty groupIds runs no query and returns an empty set. The HashSet merges type ids
        // found in more than one batch.
        foreach (var chunk in groupIds.SliceBatches())
        {
            // Since this query selects different values than there is in the entity (int vs entity),
            // this cannot easily be restructured with IQueryable combinations.
            // There was no measurable effect on execution time regardless.
            IQueryable<int> queryable = context.DeviceTypes.Select(dt => dt.Id);
            // A type id is kept only if some device of that type belongs to a group in this batch,
            // and, under restriction, that group is allowed.
            if (forbiddenGroupsAll)
                queryable = queryable.Where(dtId =>
                    (from device in context.Devices
                     join deviceInDeviceGroup in context.DeviceInDeviceGroups on device.Id equals deviceInDeviceGroup.DeviceId
                     where device.DeviceTypeId == dtId
                           && chunk.Contains(deviceInDeviceGroup.DeviceGroupId)
                           && allowedGroups.Any(ag => ag.Id == deviceInDeviceGroup.DeviceGroupId)
                     select 1).Any());
            else
                queryable = queryable.Where(dtId =>
                    (from device in context.Devices
                     join deviceInDeviceGroup in context.DeviceInDeviceGroups on device.Id equals deviceInDeviceGroup.DeviceId
                     where device.DeviceTypeId == dtId
                           && chunk.Contains(deviceInDeviceGroup.DeviceGroupId)
                     select 1).Any());
            // The type restriction is applied after the group check, so a type must pass both
            // filters.
            if (forbiddenTypesAll)
                queryable = queryable.Where(dtId => allowedTypes.Any(at => dtId == at.Id));

            foreach (var r in queryable) result.Add(r);
        }

        return result;
    }

    private Expression<Func<DeviceGroup, bool>>? GetQueryExpression(string? query)
    {
        // A null query turns off name filtering. Otherwise, groups match when the query text
        // occurs within GroupName.
        return query == null ? null : group => group.GroupName.Contains(query);
    }
}
