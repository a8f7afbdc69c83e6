/*
 * Decides which device groups, device types and devices the user of the current execution context
 * may see or act on, and which permissions apply to them. Every check starts from the context
 * user's security roles: root group ids come from the security database service, root type ids
 * come from the token user, and each is widened to its descendants through the group and type
 * closure tables. An empty root list means no restriction, while a roots lookup that flags nothing
 * accessible yields an empty result. Device filters are built as EF Core IQueryable expressions so
 * the database does the narrowing, and per-group and per-device permission maps are built with
 * SqExpress SQL that merges access bits across roles. When no user is set in the context, most
 * checks pass everything through unfiltered.
 */
using System.Reflection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.SemanticEngine.Parser;
using Microsoft.EntityFrameworkCore;
using Serilog;
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Value;
using Device = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Device;
using Array = System.Array;

namespace Dratavo.Connect.ManagementServer.Services.Database.Helpers;

/// <summary>
/// Reads the current user through ContextUser on every access, so one instance follows whatever
/// execution context the service reports at call time.
/// </summary>
public class UserRolesFilteringHelper : IUserRolesFilteringHelper
{
    public UserRolesFilteringHelper(ISecurityDatabaseService securityDatabaseService, IExecutionContextService executionContextService)
    {
        SecurityDatabaseService = securityDatabaseService;
        ExecutionContextService = executionContextService;
    }

    /// <summary>
    /// Null when there is no execution context or no user; several methods treat that as
    /// system-level execution and skip filtering.
    /// </summary>
    public int? ContextUserId => ContextUser?.UserId;

    /// <summary>
    /// Returns <c>null</c> if current user can view all devices (has no <see cref="PermissionTypes.AccessToAllDeviceTypes"/> restrictions)
    /// or <see cref="OAuthHelpers.TokenUser.UserId"/> if view-permission is restricted.
    /// </summary>
    /// <remarks>Should be used only on DB-level.</remarks>
    public int? PermissionFilterUserId => ContextUser is
        {
        // Only a single-role user who holds both the all-groups and the all-types permissions gets
        // null here; a user with two or more roles always gets the user id, and no user at all
        // gives null.
        SecurityRoleIds.Count: 1
        }
        && CheckPermission(PermissionTypes.AccessToAllDeviceGroups) && CheckPermission(PermissionTypes.AccessToAllDeviceTypes)
            ? null
            : ContextUser?.UserId;

    /// <summary>
    /// Null when no user is in context, which CheckPermission reads as filtering being disabled.
    /// </summary>
    public IReadOnlyDictionary<PermissionTypes, FunctionPermissions>? CurrentContextPermissions => ContextUser?.Permissions;

    public IQueryable<DeviceGroup> GetAllowedDeviceGroupsAsQuery(ApplicationDbContext context)
    {
        // Discards the restriction flag for callers that only need the query.
        return GetAllowedDeviceGroupsAsQuery(context, out _);
    }

    public IQueryable<DeviceGroup> GetAllowedDeviceGroupsAsQuery(ApplicationDbContext context, out bool accessIsRestricted)
    {
        // Starts as restricted, and only the unrestricted branch below clears it, so the
        // empty-result branch still reports restricted access.
        accessIsRestricted = true;

        var rootDeviceGroupIds = GetRootDeviceGroupIdsForCurrentExecContext(context, out var nothingIsAccessible);
        if (nothingIsAccessible)
        {
            // The roots lookup flagged a role set with no root groups, so an in-memory empty
            // queryable is returned instead of a database query.
            return Array.Empty<DeviceGroup>()
                        .AsQueryable();
        }

        // An empty root list comes from a user with no roles or with the all-groups permission, so
        // every group is allowed.
        if (IsNullOrEmpty(rootDeviceGroupIds))
        {
            accessIsRestricted = false;
            return context.DeviceGroups;
        }

        return GetGroupDescendantsAndSelfAsQuery(context, rootDeviceGroupIds);
    }

    public IQueryable<DeviceType> GetAllowedDeviceTypesAsQuery(ApplicationDbContext context, out bool accessIsRestricted)
    {
        accessIsRestricted = true;
        // Root type ids come from the token user, so the context is needed here only for the
        // descendant query.
        var rootDeviceTypeIds = GetRootDeviceTypeIdsForCurrentExecContext(out var nothingIsAccessible);
        if (nothingIsAccessible)
        {
            return Array.Empty<DeviceType>()
                        .AsQueryable();
        }

        if (IsNullOrEmpty(rootDeviceTypeIds))
        {
            accessIsRestricted = false;
            return context.DeviceTypes;
        }

        return GetTypeDescendantsAndSelfAsQuery(context, rootDeviceTypeIds);
    }

    public IQueryable<Device> GetAllowedDevicesAsQuery(ApplicationDbContext context, out bool accessIsRestricted)
    {
        // TryToFilterDeviceQuery returns true whenever it narrowed or emptied the query, which is
        // exactly the restricted case.
        accessIsRestricted = TryToFilterDeviceQuery(context, context.Devices, out var allDevicesForAllGroups);
        return allDevicesForAllGroups;
    }

    public IQueryable<DeviceGroup> FilterAllowedGroupsAsQuery(ApplicationDbContext context, IQueryable<DeviceGroup> deviceGroups)
    {
        // Unlike GetAllowedDeviceGroupsAsQuery, an absent user id short-circuits here before any
        // roots lookup, and the caller's query comes back as given.
        if (ContextUserId is null)
        {
            _logger.Information("User is null, returning all requested groups");
            return deviceGroups;
        }

        var rootDeviceGroupIds = GetRootDeviceGroupIdsForCurrentExecContext(context, out var nothingIsAccessible);
        if (nothingIsAccessible)
        {
            return Array.Empty<DeviceGroup>()
                        .AsQueryable();
        }

        if (IsNullOrEmpty(rootDeviceGroupIds))
        {
            return deviceGroups;
        }

        var groupsAllowedForUser = GetGroupDescendantsAndSelfAsQuery(context, rootDeviceGroupIds);
        // Keeps only requested groups that also lie at or below one of the user's root groups.
        return groupsAllowedForUser.Intersect(deviceGroups);
    }

    public List<IDevice> FilterDevicesAllowedForUser(ApplicationDbContext context, IQueryable<Device> devices)
    {
        // Materialises the filtered Device entities first, then upcasts each one to IDevice for
        // list-based callers.
        return FilterDevicesAllowedForUserAsQuery(context, devices)
               .ToList()
               .Cast<IDevice>()
               .ToList();
    }

    public IQueryable<Device> FilterDevicesAllowedForUserAsQuery(ApplicationDbContext context, IQueryable<Device> devices)
    {
        return TryToFilterDeviceQuery(context, devices, out var query) ? query : devices;
    }

    public List<IDevice> FilterDevicesAllowedForUser(ApplicationDbContext context, List<IDevice> devices)
    {
        // A null list comes back as a new empty list, while an empty list is returned as the same
        // instance.
        if (IsNullOrEmpty(devices))
        {
            return devices ?? [];
        }

        if (TryToFilterDeviceQuery(context, context.Devices, out var allDevicesAllowed))
        {
            var result = new List<IDevice>();
            // Ids are sent in slices from BatchingHelper, one query per slice; the result holds
            // the Device entities loaded by those queries rather than the caller's objects, and
            // drops every id the user may not see.
            foreach (var idsSlice in BatchingHelper.SliceBatches(devices))
            {
                var deviceIds = idsSlice.Select(d => d.Id);
                result.AddRange(allDevicesAllowed.Where(device => deviceIds.Contains(device.Id)));
            }
            return result;
            
        }

        // No filtering applies, so the caller's list itself is returned.
        return devices;
    }

    public List<int> FilterDeviceIdsAllowedForUser(ApplicationDbContext context, IEnumerable<int> devices)
    {
        if (!TryToFilterDeviceQuery(context, context.Devices, out var allDevicesAllowed))
        {
            // Unfiltered: the input is copied into a new list as it stands, duplicates and ids of
            // absent devices included.
            return [..devices];
        }

        // Filtered: only ids of existing, visible devices survive, each once because the query
        // runs over device rows; the whole input sequence goes into a single Contains.
        return allDevicesAllowed.Where(d => devices.Contains(d.Id))
                                .Select(d => d.Id)
                                .ToList();
    }

    public bool CheckDeviceIdIsAllowed(ApplicationDbContext context, int deviceId)
    {
        if (TryToFilterDeviceQuery(context, context.Devices, out var query))
        {
            // Any over the narrowed query; the nothing-accessible case gives an empty queryable,
            // so the answer is false.
            return query.Any(d => d.Id == deviceId);
        }

        // No filtering applies, so every id is allowed, even one that matches no device.
        return true;
    }

    public bool CheckDeviceIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceIds)
    {
        // A null id sequence counts as allowed.
        if (deviceIds is null)
        {
            return true;
        }

        var allowedDevices = GetAllowedDevicesAsQuery(context, out var accessIsRestricted);

        // Unrestricted users pass without any per-id query.
        if (!accessIsRestricted)
        {
            return true;
        }

        foreach (var idsSlice in BatchingHelper.SliceBatches(deviceIds))
        {
            // Only ids that exist as devices are checked, so an unknown id never appears on either
            // side of the Except and cannot make the result false.
            IQueryable<int> checkedIds = context.Devices.Select(d => d.Id)
                                                .Where(dId => idsSlice.Contains(dId));

            // Example: slice {1, 2, 99} where devices 1 and 2 exist and only 1 is allowed:
            // checkedIds is {1, 2}, the allowed part of the slice is {1}, Except leaves {2}, so
            // false is returned; with 2 also allowed, the missing 99 would still give true.
            var notAllowed = checkedIds.Except(allowedDevices.Select(d => d.Id)
                                                              .Where(dId => idsSlice.Contains(dId)));
            // Stops at the first slice holding a forbidden id, so later slices are never queried.
            if (notAllowed.Any())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Limits the set of device group id to only ones that are allowed for current user.
    /// </summary>
    public IReadOnlyList<int> GetGroupIdsAllowedForUser(ApplicationDbContext context, IReadOnlyCollection<int> groupIds)
    {
        var rootAllowedGroups = GetRootDeviceGroupIdsForCurrentExecContext(context, out var nothingIsAccessible);
        if (nothingIsAccessible)
        {
            // Returns the roots list itself, which in this case is the [-1] list from the roots
            // lookup rather than an empty list.
            return rootAllowedGroups;
        }

        if (IsNullOrEmpty(rootAllowedGroups))
        {
            // Unrestricted: the request is returned as it is, reusing the caller's object when it
            // already is a list, or an empty list for null.
            return groupIds as IReadOnlyList<int> ?? groupIds?.ToList() ?? [];
        }


        if (IsNullOrEmpty(groupIds))
        {
            // With no requested ids, the user's root group ids are returned, not their
            // descendants.
            return rootAllowedGroups;
        }

        // Keeps requested ids that lie at or below a root group and drops the rest. Example: roots
        // {5}, closure rows with ParentId 5 for ids 5 and 7, request {7, 9}: the result is {7}.
        var allAllowedGroups = GetGroupDescendantsAndSelfAsQuery(context, rootAllowedGroups)
                               .Select(x => x.Id)
                               .Where(x => groupIds.Contains(x))
                               .ToList();

        return allAllowedGroups;
    }

    /// <summary>
    /// Limits the set of device group id to only ones that are allowed for current user.
    /// </summary>
    public IReadOnlyList<int> FilterToAllowedGroupIdsForUser(ApplicationDbContext context, IReadOnlyCollection<int> groupIds)
    {
        var rootAllowedGroups = GetRootDeviceGroupIdsForCurrentExecContext(context, out var nothingIsAccessible);
        if (nothingIsAccessible)
        {
            // Unlike GetGroupIdsAllowedForUser, nothing accessible gives an empty list here
            // instead of the roots list.
            return [];
        }

        if (IsNullOrEmpty(rootAllowedGroups))
        {
            return groupIds as IReadOnlyList<int> ?? groupIds?.ToList() ?? [];
        }


        if (IsNullOrEmpty(groupIds))
        {
            // An empty request also gives an empty list here, not the root ids.
            return [];
        }

        // Same closure-based narrowing as GetGroupIdsAllowedForUser, run in SQL and materialised
        // to a list.
        var allAllowedGroups = GetGroupDescendantsAndSelfAsQuery(context, rootAllowedGroups)
                               .Select(x => x.Id)
                               .Where(x => groupIds.Contains(x))
                               .ToList();

        return allAllowedGroups;
    }

    /// <summary>
    /// Checks if group id is allowed for current user.
    /// </summary>
    public bool CheckGroupIdIsAllowed(ApplicationDbContext context, int? groupId)
    {
        // No user id means system-level execution, so any group, including null, is allowed.
        if (ContextUserId is null)
        {
            _logger.Information("User is null, returning group allowed");
            return true;
        }

        var rootAllowedGroups = GetRootDeviceGroupIdsForCurrentExecContext(context, out var nothingIsAccessible);
        if (nothingIsAccessible)
        {
            // Roles without any root group allow no group at all.
            return false;
        }

        if (IsNullOrEmpty(rootAllowedGroups))
        {
            return true;
        }

        // A null group is allowed only while group access is unrestricted; once roots apply, it is
        // refused.
        if (groupId is null)
        {
            return false;
        }

        // The group is allowed when it is at or below one of the user's root groups.
        var allAllowedGroups = GetGroupDescendantsAndSelfAsQuery(context, rootAllowedGroups);
        return allAllowedGroups.Any(d => d.Id == groupId.Value);
    }


    public bool CheckDeviceGroupIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceGroupIds)
    {
        // A null id sequence counts as allowed.
        if (deviceGroupIds is null)
        {
            return true;
        }

        // The restriction flag stays true for the nothing-accessible case, so every existing group
        // in the request is then refused.
        var allowedDevicesGroups = GetAllowedDeviceGroupsAsQuery(context, out var accessIsRestricted);
        if (!accessIsRestricted)
        {
            return true;
        }

        // Same slice-by-slice Except check as CheckDeviceIdsAreAllowed: ids of groups that do not
        // exist are ignored, and the first forbidden existing group ends the loop with false.
        foreach (var idsSlice in BatchingHelper.SliceBatches(deviceGroupIds))
        {
            IQueryable<int> checkedIds = context.DeviceGroups.Select(d => d.Id)
                                                .Where(dId => idsSlice.Contains(dId));

            var notAllowed = checkedIds.Except(allowedDevicesGroups.Select(d => d.Id)
                                                                   .Where(dId => idsSlice.Contains(dId)));

            if (notAllowed.Any())
            {
                return false;
            }

        }

        return true;
    }

    public void CheckIsSystemLevelExecution()
    {
        // Any user id in the context means a user-driven call; the failure is logged as fatal
        // before the generic exception is thrown.
        if (ContextUserId.HasValue)
        {
            var message = "Operation allowed only for system level execution";
            _logger.Fatal(message);
            throw new Exception(message);
        }
    }

    /// <summary>Check a permission for the current execution context.</summary>
    /// <remarks>Returns true permission related filtering is not enabled.</remarks>
    public bool CheckPermission(PermissionTypes permissionType, FunctionPermissions? functionPermissions = null) => 
        CurrentContextPermissions is not { } currentContextPermissions ||
        PermissionTypesHelper.CheckPermission(currentContextPermissions, permissionType, functionPermissions);
    
    /// <see cref="RuleType"/> related permission checking
    /// <remarks>Returns true permission related filtering is not enabled.</remarks>
    public bool CheckPermissionForRuleType(RuleType ruleType, FunctionPermissions functionPermissions)
    {
        // The rule type is mapped before the permission map is consulted, so an unknown rule type
        // throws even when no permissions are in context.
        var permissionType = GetPermissionTypeForRuleType(ruleType);

        return CurrentContextPermissions is not { } currentContextPermissions ||
               PermissionTypesHelper.CheckPermission(currentContextPermissions, permissionType, functionPermissions);
    }

    public IReadOnlyDictionary<PermissionTypes, FunctionPermissions>? GetRulePermissions()
    {
        // Null without a user or without a permission map, matching the no-filtering meaning used
        // elsewhere.
        if (ContextUser is not { } || CurrentContextPermissions is null)
        {
            return null;
        }

        // Keeps only the rule-related permission types the user has entries for; missing types are
        // left out rather than mapped to None.
        var rulePermissions = PermissionTypesHelper.RuleRelatedPermissions
                                                      .Where(p => CurrentContextPermissions.ContainsKey(p))
                                                      .ToDictionary(p => p, p => CurrentContextPermissions[p]);

        return rulePermissions;
    }

    /// <summary>
    /// Gets effective permissions for device groups - a dictionary group id to permission.
    /// </summary>
    /// <returns>If device group id is not in the output, role permission do not restrict the group. If role restrict the group but no permissions - 
    /// empty dictionary. Can return null if <see cref="ExecutionContextService.ExecutionContext"/> is <c>null</c>.</returns>
    public async ValueTask<IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>?>
        GetDeviceGroupPermissions(ApplicationDbContext context, IEnumerable<int> groupIds)
    {
        // Null signals that there is no user to filter for.
        if (ContextUser is null)
        {
            return null;
        }

        // Each id becomes a SqExpress literal for the IN list; a null groupIds leaves the list
        // null, which the next check treats as empty.
        List<ExprInt32Literal>? deviceGroups = groupIds?.Select(SqQueryBuilder.Literal)
                                                        .ToList();

        // No ids or no roles give an empty map, distinct from the null returned when there is no
        // user.
        if (IsNullOrEmpty(deviceGroups) || IsNullOrEmpty(ContextUser.SecurityRoleIds))
        {
            return new Dictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>();
        }

        var rolePermissions = AllTables.GetRolePermissions();
        // deviceGroupClosure holds the device groups table, while the closure table itself is
        // deviceGroupClosureTable and is used only inside the EXISTS subquery.
        var deviceGroupClosure = AllTables.GetDeviceGroups();
        var securityRoleDeviceGroups = AllTables.GetSecurityRoleDeviceGroups();
        var deviceGroupClosureTable = AllTables.GetDeviceGroupClosure();
        // rolePerms is a second reference to the role permissions table, used inside the
        // correlated EXISTS so its rows can be matched to the outer rolePermissions row by RoleId.
        var rolePerms = AllTables.GetRolePermissions();
        //The union of 'PermissionTypes.AccessToAllDeviceGroups' with Every group being already handled by the 'Where' clause stops us 
        //retrieving more than is required (which would otherwise fail) if the user has access to all device groups
        var query =
            SqQueryBuilder
                .Select(deviceGroupClosure.Id, rolePermissions.PermissionType,
                        SqQueryBuilder.SumDistinct(rolePermissions.AccessLevel & 1).As("AccessLevelCreate"),
                        SqQueryBuilder.SumDistinct(rolePermissions.AccessLevel & 2).As("AccessLevelRead"),
                        SqQueryBuilder.SumDistinct(rolePermissions.AccessLevel & 4).As("AccessLevelUpdate"),
                        SqQueryBuilder.SumDistinct(rolePermissions.AccessLevel & 8).As("AccessLevelDelete"))
                .From(rolePermissions)
                .InnerJoin(deviceGroupClosure, deviceGroupClosure.Id.In(deviceGroups))
                .Where((rolePermissions.RoleId.In(ContextUser.SecurityRoleIds!))
                       & (SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(rolePerms)
                                                              .Where((rolePerms.RoleId == rolePermissions.RoleId)
                                                                     & (rolePerms.PermissionType == (int)PermissionTypes.AccessToAllDeviceGroups)
                                                                     & (rolePerms.AccessLevel != (int)FunctionPermissions.None)))
                          | SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(securityRoleDeviceGroups)
                                                                .InnerJoin(deviceGroupClosureTable,
                                                                           deviceGroupClosureTable.ParentId == securityRoleDeviceGroups.DeviceGroupId)
                                                                .Where((deviceGroupClosureTable.Id == deviceGroupClosure.Id)
                                                                       & (securityRoleDeviceGroups.SecurityRoleId == rolePermissions.RoleId)))))
                .GroupBy(deviceGroupClosure.Id, rolePermissions.PermissionType)
                .Done();

        // The SqExpress database wrapper is created from the EF context and disposed
        // asynchronously once the query has been read.
        await using var sqDatabase = context.CreateSqDatabase();
        // The aggregate starts from an empty map, and each row adds one permission type under its
        // group id; GROUP BY makes each group and permission pair unique, so the Add call never
        // meets a duplicate key.
        var securityRoleDeviceGroupPermissions = await query.Query(
            sqDatabase,
            new Dictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>(),
            (acc, r) =>
            {
                var deviceGroupId = deviceGroupClosure.Id.Read(r);
                var permissionType = rolePermissions.PermissionType.Read(r);
                // Adds the four bit sums back into one access level, which is cast to
                // FunctionPermissions below.
                var accessLevel = r.GetInt32("AccessLevelCreate")
                                  + r.GetInt32("AccessLevelRead")
                                  + r.GetInt32("AccessLevelUpdate")
                                  + r.GetInt32("AccessLevelDelete");

                // The inner map is created on the first row for a group and kept as a mutable
                // Dictionary, which PostProcessDevicePermissions later relies on.
                if (!acc.TryGetValue(deviceGroupId, out var permissions))
                {
                    permissions = new Dictionary<PermissionTypes, FunctionPermissions>();
                    acc.Add(deviceGroupId, permissions);
                }

                ((Dictionary<PermissionTypes, FunctionPermissions>) permissions).Add((PermissionTypes)permissionType,
                                                                                    (FunctionPermissions)accessLevel);

                return acc;
            }).ConfigureAwait(false);

        // Device action permissions are cleared here for users without device create rights.
        return PostProcessDevicePermissions(securityRoleDeviceGroupPermissions);
    }

    /// <summary>
    /// Gets effective permissions for device ids - a dictionary device id to permission.
    /// </summary>
    /// <param name="deviceIds">Should be batched in case it is huge.</param>
    /// <param name="permissionFilter">If not null, limits result to only allowed permissions.</param>
    /// <returns>If device id is not in the output, role permission do not restrict the device. If role restrict the device but no permissions - 
    /// empty dictionary. Can return null if <see cref="ExecutionContextService.ExecutionContext"/> is <c>null</c>.</returns>
    public async ValueTask<IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>?>
        GetDevicePermissions(ApplicationDbContext context, IEnumerable<int> deviceIds, IEnumerable<PermissionTypes>? permissionFilter = null)
    {
        // Null signals that there is no user to filter for.
        if (ContextUser is null)
        {
            return null;
        }

        List<ExprInt32Literal>? deviceIdLiterals = deviceIds?.Select(SqQueryBuilder.Literal)
                                                                                                  .ToList();

        // No ids or no roles give an empty map, distinct from the null returned when there is no
        // user.
        if (IsNullOrEmpty(deviceIdLiterals) || IsNullOrEmpty(ContextUser.SecurityRoleIds))
        {
            return new Dictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>();
        }

        // Enum values are cast to their integer codes for the SQL IN list.
        var permissionFilterTypes = permissionFilter?.Cast<int>()
                                                                .ToList();

        var rolePermissions = AllTables.GetRolePermissions();
        var devices = AllTables.GetDevices();

        // Same per-bit SUM DISTINCT merge as GetDeviceGroupPermissions, but rows are devices, and
        // whether a role sees a device is decided by the DeviceDataQueryBuilder predicate over
        // role id, device id and device type; when the filter is null or empty, the
        // permission-type condition is null.
        var query =
            SqQueryBuilder
                .Select(devices.Id, rolePermissions.PermissionType,
                        SqQueryBuilder.SumDistinct(rolePermissions.AccessLevel & 1).As("AccessLevelCreate"),
                        SqQueryBuilder.SumDistinct(rolePermissions.AccessLevel & 2).As("AccessLevelRead"),
                        SqQueryBuilder.SumDistinct(rolePermissions.AccessLevel & 4).As("AccessLevelUpdate"),
                        SqQueryBuilder.SumDistinct(rolePermissions.AccessLevel & 8).As("AccessLevelDelete"))
                .From(rolePermissions)
                .InnerJoin(devices, devices.Id.In(deviceIdLiterals!))
                .Where((permissionFilterTypes?.Count > 0 ? rolePermissions.PermissionType.In(permissionFilterTypes) : null)
                       & rolePermissions.RoleId.In(ContextUser.SecurityRoleIds)
                       & DeviceDataQueryBuilder.GetAllowedDevicesQueryPredicateBySecRole(rolePermissions.RoleId, devices.Id, devices.DeviceTypeId))
                .GroupBy(devices.Id, rolePermissions.PermissionType)
                .Done();

        await using var sqDatabase = context.CreateSqDatabase();
        // Builds the device id to permission map row by row, exactly as in
        // GetDeviceGroupPermissions.
        var securityRoleDeviceGroupPermissions = await query.Query(
            sqDatabase,
            new Dictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>(),
            (acc, r) =>
            {
                var deviceId = devices.Id.Read(r);
                var permissionType = rolePermissions.PermissionType.Read(r);
                // Adds the four bit sums back into one access level for this device and permission
                // type.
                var accessLevel = r.GetInt32("AccessLevelCreate")
                                  + r.GetInt32("AccessLevelRead")
                                  + r.GetInt32("AccessLevelUpdate")
                                  + r.GetInt32("AccessLevelDelete");

                if (!acc.TryGetValue(deviceId, out var permissions))
                {
                    permissions = new Dictionary<PermissionTypes, FunctionPermissions>();
                    acc.Add(deviceId, permissions);
                }

                ((Dictionary<PermissionTypes, FunctionPermissions>) permissions).Add((PermissionTypes) permissionType,
                                                                                    (FunctionPermissions) accessLevel);

                return acc;
            }).ConfigureAwait(false);

        // Clears device action permissions for users without device create rights.
        return PostProcessDevicePermissions(securityRoleDeviceGroupPermissions);
    }

    /// <returns>null if no user is set to the context or all available permissions of the user.</returns>
    public (AccessToDeviceGroups AccessToDeviceGroups, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> Permissions)
        GetAllDeviceGroupsPermissions(ApplicationDbContext context)
    {
        // Reads the roles once; the branches below compare role counts against this list.
        var userRolesIds = ContextUser?.SecurityRoleIds;
        if (userRolesIds is null || userRolesIds.Count < 1)
        {
            // No roles or no user gives full access, paired with the user's permission map, which
            // is null when there is no user.
            return (AccessToDeviceGroups.FullAccess, ContextUser?.Permissions);
        }

        // Asks the security database which of the user's roles grant access to all device groups.
        var rolesWithAllGroups = SecurityDatabaseService.GetRoleIdsWithAccessToAllDeviceGroups(context, userRolesIds);
        if (rolesWithAllGroups.Count == 0)
        {
            // None of the roles covers all groups, so access is limited and the user's combined
            // permissions are returned.
            return (AccessToDeviceGroups.Limited, ExecutionContextService.ExecutionContext.User.Permissions);
        }

        // Equal counts mean every role came back, provided the returned ids are distinct, so every
        // role covers all groups.
        if (rolesWithAllGroups.Count == userRolesIds.Count)
        {
            return (AccessToDeviceGroups.AllDeviceGroups, ExecutionContextService.ExecutionContext.User.Permissions);
        }

        // Mixed: only roles covering all groups contribute, and their access levels are ORed per
        // permission type. Example: one such role grants Devices Read and another grants Devices
        // Update, giving Read | Update.
        var allDevicePermissions = new Dictionary<PermissionTypes, FunctionPermissions>();
        foreach (var rolePermission in context.RolePermissions
                                              .Where(r => rolesWithAllGroups.Contains(r.RoleId)))
        {
            if (allDevicePermissions.TryGetValue(rolePermission.PermissionType, out var permissions))
            {
                allDevicePermissions[rolePermission.PermissionType] = permissions | rolePermission.AccessLevel;
                continue;
            }

            allDevicePermissions.Add(rolePermission.PermissionType, rolePermission.AccessLevel);
        }

        return (AccessToDeviceGroups.Mixed, allDevicePermissions);
    }

    public List<int> GetAllowedDeviceIds(ApplicationDbContext context)
    {
        // The result flag is ignored: without filtering every device id is loaded, and nothing
        // accessible gives an empty list.
        TryToFilterDeviceQuery(context, context.Devices, out var devices);
        return devices.Select(d => d.Id)
                          .ToList();
    }

    public IReadOnlyList<int> GetDeviceTypesIdsAllowedForUser(ApplicationDbContext context, IReadOnlyList<int> typeIds)
    {
        var rootAllowedTypes = GetRootDeviceTypeIdsForCurrentExecContext(out var nothingIsAccessible);
        if (nothingIsAccessible)
        {
            // Nothing accessible gives an empty list, not the negative marker held in the root
            // list.
            return [];
        }

        if (IsNullOrEmpty(rootAllowedTypes))
        {
            // Unrestricted: the request is returned unchanged, or an empty list for null.
            return typeIds ?? [];
        }

        if (IsNullOrEmpty(typeIds))
        {
            // With no requested ids, the root type ids are returned, not their descendants.
            return rootAllowedTypes;
        }

        // Intersect runs in SQL against typeIds, keeping only requested ids that lie at or below a
        // root type.
        var allAllowedTypes = GetTypeDescendantsAndSelfAsQuery(context, rootAllowedTypes)
                              .Select(x => x.Id)
                              .Intersect(typeIds)
                              .ToList();

        return allAllowedTypes;
    }

    /// <summary>
    /// Checks if type id is allowed for current user.
    /// </summary>
    public bool CheckDeviceTypeIdIsAllowed(ApplicationDbContext context, int typeId)
    {
        // Restricted also covers the nothing-accessible case, where the empty queryable makes Any
        // return false.
        var allTypeDescendants = GetAllowedDeviceTypesAsQuery(context, out var accessIsRestricted);
        if (!accessIsRestricted)
        {
            return true;
        }

        return allTypeDescendants.Any(t => t.Id == typeId);
    }


    public bool CheckDeviceTypeIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceTypeIds)
    {
        // A null id sequence counts as allowed.
        if (deviceTypeIds is null)
        {
            return true;
        }

        var allTypeDescendants = GetAllowedDeviceTypesAsQuery(context, out var accessIsRestricted);
        if (!accessIsRestricted)
        {
            return true;
        }

        // Same slice-by-slice Except check as for device ids: unknown type ids are ignored, and
        // the first forbidden existing type gives false.
        foreach (var idsSlice in BatchingHelper.SliceBatches(deviceTypeIds))
        {
            IQueryable<int> checkedIds = context.DeviceTypes.Select(d => d.Id)
                                                .Where(dId => idsSlice.Contains(dId));

            var notAllowed = checkedIds.Except(allTypeDescendants.Select(d => d.Id)
                                                                 .Where(dId => idsSlice.Contains(dId)));
            if (notAllowed.Any())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// RemoveAll returns how many actions were removed; the kept actions stay in their original
    /// order.
    /// </summary>
    public int FilterNonAllowedActionsInPlace(List<Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action> actions, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> contextPermissions)
        => actions.RemoveAll(a => !IsActionCallPermitted(a, contextPermissions));
    
    public bool IsActionCallPermitted(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> contextPermissions)
    {
        // Unlike CheckPermission, a null permission map here denies the action.
        if (contextPermissions is null)
        {
            return false;
        }

        IReadOnlyList<PermissionTypes> permissionTypes;
        FunctionPermissions? accessLevel = default;
        // Three global action ids map to fixed permission sets; Enroll also requires Create, while
        // the other two pass a null access level to the helper.
        switch (action.Id)
        {
        case "Global_CreateXsightIncident":
            permissionTypes = PermissionTypesHelper.CreateXsightIncidentActionPermissionsSet;
            break;
        case "Global_AddDeviceToGroup":
            permissionTypes = PermissionTypesHelper.AddDeviceToGroupActionPermissionsSet;
            break;
        case "Global_Enroll":
            permissionTypes = PermissionTypesHelper.EnrollActionPermissionsSet;
            accessLevel = FunctionPermissions.Create;
            break;
        default:
            // This gate reads the current context's permissions through CheckPermission, not the
            // contextPermissions argument, so a generic action needs both to allow it.
            if (!CheckPermission(PermissionTypes.Devices, FunctionPermissions.Create))
            {
                return false;
            }

            // Generic device actions derive their required permission types from the action's
            // semantic flags.
            permissionTypes = GetPermissionTypeFromActionSemanticType(action.ActionSemanticType);
            break;
        }

        return PermissionTypesHelper.CheckPermissions(contextPermissions, permissionTypes, accessLevel);
    }

    private static IReadOnlyList<PermissionTypes> GetPermissionTypeFromActionSemanticType(ActionSemanticType actionSemanticType)
    {
        // Collects one permission type for each recognised flag. Example: ProduceDataFile together
        // with DownloadFile yields DeviceActionProducesDataFile and DeviceActionDownloadFile.
        var permissionTypes = new List<PermissionTypes>(1);
        var genericSemanticTypeFound = false;

        if ((actionSemanticType & ActionSemanticType.ProduceDataFile) == ActionSemanticType.ProduceDataFile)
        {
            genericSemanticTypeFound = true;
            permissionTypes.Add(PermissionTypes.DeviceActionProducesDataFile);
        }

        if (actionSemanticType.HasFlag(ActionSemanticType.ApplyConfiguration) ||
            actionSemanticType.HasFlag(ActionSemanticType.ApplyConfiguration))
        {
            genericSemanticTypeFound = true;
            permissionTypes.Add(PermissionTypes.DeviceActionApplyConfiguration);
        }

        if (actionSemanticType.HasFlag(ActionSemanticType.DownloadFile))
        {
            genericSemanticTypeFound = true;
            permissionTypes.Add(PermissionTypes.DeviceActionDownloadFile);
        }

        if (actionSemanticType.HasFlag(ActionSemanticType.DeployCertificateDeviceAction))
        {
            genericSemanticTypeFound = true;
            permissionTypes.Add(PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew);
        }

        if (actionSemanticType.HasFlag(ActionSemanticType.RequestCheckIn))
        {
            genericSemanticTypeFound = true;
            permissionTypes.Add(PermissionTypes.DeviceActionCheckIn);
        }

        //General console device control
        if (!genericSemanticTypeFound)
        {
            // An action with none of the recognised flags falls back to the normal device action
            // permission alone.
            permissionTypes.Add(PermissionTypes.DeviceActionNormal);
        }

        return permissionTypes;
    }

    private static PermissionTypes GetPermissionTypeForRuleType(RuleType ruleType)
    {
        PermissionTypes permissionType;

        switch (ruleType)
        {
        case RuleType.Enrollment:
            permissionType = PermissionTypes.EnrollmentRules;

            break;
        case RuleType.Action:
            permissionType = PermissionTypes.ActionRules;

            break;
        case RuleType.DataCollection:
            permissionType = PermissionTypes.DataCollectionRules;

            break;
        case RuleType.Compliance:
            permissionType = PermissionTypes.ComplianceRules;

            break;
        case RuleType.IndividualAutomation:
            permissionType = PermissionTypes.AutomationRules;

            break;
        // Any rule type not listed above throws, so a new rule type needs a case here before
        // permission checks can use it.
        default:
            throw new ArgumentOutOfRangeException(nameof(ruleType), ruleType, $@"Unrecognized rule type {ruleType}");
        }

        return permissionType;
    }

    public IReadOnlyList<int> GetRootDeviceGroupIdsForCurrentExecContext(ApplicationDbContext context, out bool nothingIsAccessible)
    {
        // Three outcomes: an empty array means unrestricted (no roles, or the all-groups
        // permission), [-1] with nothingIsAccessible set means the roles have no root group, and
        // otherwise the roots come from the security database.
        nothingIsAccessible = false;
        var userRolesIds = ContextUser?.SecurityRoleIds;
        if (userRolesIds is null || userRolesIds.Count < 1)
        {
            _logger.Information("Current context is not associated with any security role");
            return Array.Empty<int>();
        }

        // Uses the user's permission map directly, without the CheckPermission wrapper that treats
        // a missing map as allowed.
        if (PermissionTypesHelper.CheckPermission(ContextUser.Permissions, PermissionTypes.AccessToAllDeviceGroups, null))
        {
            return Array.Empty<int>();
        }

        var rootAllowedGroups = SecurityDatabaseService.GetRootDeviceGroupsByRoleIds(context, userRolesIds);
        if (rootAllowedGroups is null || rootAllowedGroups.Count < 1)
        {
            nothingIsAccessible = true;
            // The -1 list is returned together with the flag, so callers that only test for
            // emptiness still treat the user as restricted.
            return [-1];
        }

        return rootAllowedGroups;
    }

    private IReadOnlyList<int> GetRootDeviceTypeIdsForCurrentExecContext(out bool nothingIsAccessible)
    {
        nothingIsAccessible = false;
        var userRolesIds = ContextUser?.SecurityRoleIds;
        if (userRolesIds is null || userRolesIds.Count < 1)
        {
            // No roles means no type restriction.
            return new List<int>();
        }

        // A single negative root type id marks that no type is accessible; the list is still
        // returned as it is.
        if (ContextUser.RootDeviceTypeIds.Count == 1 && ContextUser.RootDeviceTypeIds[0] < 0)
        {
            nothingIsAccessible = true;
        }

        return ContextUser.RootDeviceTypeIds;
    }

    private IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> PostProcessDevicePermissions(
        IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> devicePermissions)
    {
        // Without device create permission, every device action permission that is present and not
        // None is set to None in place, while absent entries stay absent.
        if (!CheckPermission(PermissionTypes.Devices, FunctionPermissions.Create))
        {
            foreach (var (id, permissions) in devicePermissions)
            {
                // Relies on the inner maps being the mutable dictionaries built by the query
                // readers; any other implementation throws.
                var mutablePermissions = permissions as Dictionary<PermissionTypes, FunctionPermissions>
                                         ?? throw new Exception("Could not convert into mutable dictionary");
                foreach (var deviceActionPermission in PermissionTypesHelper.DeviceActionPermissions)
                {
                    if (mutablePermissions.TryGetValue(deviceActionPermission, out var permission)
                        && permission != FunctionPermissions.None)
                    {
                        mutablePermissions[deviceActionPermission] = FunctionPermissions.None;
                    }
                }
            }
        }

        return devicePermissions;
    }

    private bool TryToFilterDeviceQuery(ApplicationDbContext context, IQueryable<Device> initialDevices, out IQueryable<Device> devices)
    {
        // Returns false when no filtering is needed, leaving devices as the input, and true when
        // devices now holds a narrowed or empty query.
        devices = initialDevices;
        if (ContextUser is null)
        {
            return false;
        }

        // Both root lookups run before either flag is checked.
        var rootAllowedGroups = GetRootDeviceGroupIdsForCurrentExecContext(context, out var nothingIsAccessibleG);
        var rootAllowedTypes = GetRootDeviceTypeIdsForCurrentExecContext(out var nothingIsAccessibleT);
        if (nothingIsAccessibleG || nothingIsAccessibleT)
        {
            devices = Array.Empty<Device>().AsQueryable();
            return true;
        }

        // Only a single-role user without group or type roots skips filtering; with two or more
        // roles, the per-role predicate below always applies.
        if (ContextUser.SecurityRoleIds.Count == 1 && IsNullOrEmpty(rootAllowedGroups) && IsNullOrEmpty(rootAllowedTypes))
        {
            return false;
        }

        // Read on Devices decides whether unapproved or deleted devices pass the group test
        // regardless of group membership.
        var applyAllDevices = CheckPermission(PermissionTypes.Devices, FunctionPermissions.Read);
        IReadOnlyList<int>? currentUserRoles = ContextUser.SecurityRoleIds;
        // Multiple roles: a device passes if any one role accepts it, each role judged by its own
        // groups and types, so one role's groups are never combined with another role's types.
        if (currentUserRoles?.Count > 1)
        {
            //All devices permission
            if (applyAllDevices)
            {
                // A role accepts a device when it has no groups or the device is in a group whose
                // closure has one of the role's groups as parent, and also when it has no types or
                // the device type descends from one of the role's types; unapproved or deleted
                // devices pass the group part here.
                devices = devices.Where(d => context.SecurityRoles!.Any(r => currentUserRoles.Contains(r.Id)
                                                                             && (!d.Approved
                                                                                 || d.Deleted
                                                                                 || !r.DeviceGroups.Any()
                                                                                 || d.DeviceInDeviceGroups.Any(dInG => r.DeviceGroups.Any(dg => context.DeviceGroupClosure
                                                                                                                                                       .Any(c => c.Id == dInG.DeviceGroupId
                                                                                                                                                                 && c.ParentId == dg.DeviceGroupId))))
                                                                             && (!r.DeviceTypes.Any()
                                                                                 || r.DeviceTypes.Any(dt => context.DeviceTypeClosure.Any(c => c.ParentId == dt.DeviceTypeId
                                                                                                                                               && c.Id == d.DeviceTypeId)))));
            }
            else
            {
                // Same per-role test, without the exception for unapproved or deleted devices.
                devices = devices.Where(d => context.SecurityRoles!.Any(r => currentUserRoles!.Contains(r.Id)
                                                                             && (!r.DeviceGroups.Any()
                                                                                 || d.DeviceInDeviceGroups.Any(dInG => r.DeviceGroups.Any(dg => context.DeviceGroupClosure
                                                                                                                                                       .Any(c => c.Id == dInG.DeviceGroupId
                                                                                                                                                                 && c.ParentId == dg.DeviceGroupId))))
                                                                             && (!r.DeviceTypes.Any()
                                                                                 || r.DeviceTypes.Any(dt => context.DeviceTypeClosure.Any(c => c.ParentId == dt.DeviceTypeId
                                                                                                                                               && c.Id == d.DeviceTypeId)))));
            }
        }
        else
        {
            // Single role or none: the group filter and the type filter are applied one after the
            // other; with zero roles both root lists are empty, so no filter is added, yet true is
            // still returned.
            if (!IsNullOrEmpty(rootAllowedGroups))
            {
                var queryAllGroupsForUser = GetGroupDescendantsAndSelfAsQuery(context, rootAllowedGroups)
                                                .Select(x => x.Id);
                //All devices permission
                if (applyAllDevices)
                {
                    // Deleted or unapproved devices bypass group membership when Devices Read is
                    // held.
                    devices = devices.Where(d => (d.Deleted || !d.Approved)
                                                 || d.DeviceInDeviceGroups.Any(di => queryAllGroupsForUser.Contains(di.DeviceGroupId)));
                }
                else
                {
                    devices = devices.Where(d => d.DeviceInDeviceGroups.Any(di => queryAllGroupsForUser.Contains(di.DeviceGroupId)));
                }
            }

            if (!IsNullOrEmpty(rootAllowedTypes))
            {
                var queryAllTypesForUser = GetTypeDescendantsAndSelfAsQuery(context, rootAllowedTypes)
                                               .Select(x => x.Id);

                // Devices with no type always pass the type filter.
                devices = devices.Where(d => d.DeviceTypeId == null || queryAllTypesForUser.Contains(d.DeviceTypeId.Value));
            }
        }

        return true;
    }

    private static IQueryable<DeviceGroup> GetGroupDescendantsAndSelfAsQuery(ApplicationDbContext context, IReadOnlyCollection<int> parentGroupIds)
    {
        // An empty parent list means all groups, matching the unrestricted meaning of an empty
        // root list elsewhere.
        if (IsNullOrEmpty(parentGroupIds))
        {
            return context.DeviceGroups;
        }

        // A group qualifies when a closure row has its id as Id and one of the given ids as
        // ParentId.
        return context.DeviceGroups
                      .Where(dg => context.DeviceGroupClosure.Any(c => c.Id == dg.Id && parentGroupIds.Contains(c.ParentId)));
    }

    private static IQueryable<DeviceType> GetTypeDescendantsAndSelfAsQuery(ApplicationDbContext context, IReadOnlyCollection<int> parentTypeIds)
    {
        // An empty parent list means all types, as for groups.
        if (IsNullOrEmpty(parentTypeIds))
        {
            return context.DeviceTypes;
        }

        // A type qualifies when a closure row has its id as Id and one of the given ids as
        // ParentId.
        return context.DeviceTypes
                      .Where(dt => context.DeviceTypeClosure.Any(c => c.Id == dt.Id && parentTypeIds.Contains(c.ParentId)));
    }

    /// <summary>
    /// Treats null and a zero count alike, for any IReadOnlyCollection.
    /// </summary>
    private static bool IsNullOrEmpty<T>(IReadOnlyCollection<T> list) => list is null || list.Count < 1;

    /// <summary>
    /// Null when the service, its execution context or the user is missing.
    /// </summary>
    private OAuthHelpers.TokenUser? ContextUser => ExecutionContextService?.ExecutionContext?.User;
    private ISecurityDatabaseService SecurityDatabaseService { get; }
    private IExecutionContextService ExecutionContextService { get; }

    /// <summary>
    /// Logger tagged with this class, resolved once for the type.
    /// </summary>
    private static readonly Serilog.ILogger _logger = Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
}
