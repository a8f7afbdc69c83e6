using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Database.Helpers
{
    /// <summary>
    /// Provides operations related to checking if a user has privileges over different entities.
    /// </summary>
    public interface IUserRolesFilteringHelper
    {
        /// <summary>
        /// User Id of the current context. Returns null if the execution context is virtual.
        /// </summary>
        int? ContextUserId { get; }

        /// <summary>
        /// UserId used on queries. May better represent who is making the query, if impersonation is enabled..
        /// </summary>
        int? PermissionFilterUserId { get; }

        /// <summary>
        /// Permissions of the current context. These are either the user's own permissions, or derived from
        /// other permissions - if impersonation is being used.
        /// </summary>
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> CurrentContextPermissions { get; }

        /// <summary>
        /// Filters out, as a list, the devices that are not accessible to the user according to group visibility and role permission
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="devices">Queryable list of devices</param>
        /// <returns>List of the devices to which the user has access</returns>
        List<IDevice> FilterDevicesAllowedForUser(ApplicationDbContext context, IQueryable<Device> devices);

        /// <summary>
        /// Filters out, as a queryable, the devices that are not accessible to the user according to group visibility and role permission
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="devices">Queryable list of devices</param>
        /// <returns>Queryable filtering the devices to which the user has access</returns>
        IQueryable<Device> FilterDevicesAllowedForUserAsQuery(ApplicationDbContext context, IQueryable<Device> devices);

        /// <summary>
        /// Filters out, as a list, the devices that are not accessible to the user according to group visibility and role permission
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="devices">List of devices</param>
        /// <returns>List of the devices to which the user has access</returns>
        List<IDevice> FilterDevicesAllowedForUser(ApplicationDbContext context, List<IDevice> devices);

        /// <summary>
        /// Filters out the devices in the input list which are not
        /// visible to the current user according to his group visibility and role permissions.
        /// Does not filter by any permission.
        /// </summary>
        /// <remarks>
        /// Use this method sparingly. If you need to filter a devices list try to do it at the DB stage
        /// using the <see cref="FilterDevicesAllowedForUser(ApplicationDbContext,IQueryable{Device})"/>
        /// overload instead.
        /// </remarks>
        List<int> FilterDeviceIdsAllowedForUser(ApplicationDbContext context, IEnumerable<int> devices);

        /// <summary>
        /// Checks whether the current user is allowed to access a device with the given device Id.
        /// The check does not account for any permissions, but verifies if any devices from database will
        /// actually be available with this ID - depending on the current user/impersonated groups and roles.
        /// </summary>
        /// <returns>True, if any device will be visible with the provided Id</returns>
        bool CheckDeviceIdIsAllowed(ApplicationDbContext context, int deviceId);

        /// <summary>
        /// Checks whether the current user is allowed to access the devices with the given device Ids.
        /// The check does not account for any permissions, but verifies if any devices from database will
        /// actually be available with these ID - depending on the current user/impersonated groups and roles.
        /// </summary>
        /// <returns>True, if at least one of the provided devices will be visible</returns>
        bool CheckDeviceIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceIds);

        /// <summary>
        /// Filters a collection of Device Groups, leaving only the Ids of groups visible to the
        /// current user or impersonated role.
        /// The check does not account for any permissions, but verifies if any devices from database will
        /// actually be available with these ID - depending on the current user/impersonated groups and roles.
        /// </summary>
        /// <returns>The Ids of the groups available for the user</returns>
        IReadOnlyList<int> GetGroupIdsAllowedForUser(ApplicationDbContext context, IReadOnlyCollection<int> groupIds);

        /// <summary>
        /// Filters a collection of device group IDs down to only those the current user can see.
        /// Does not account for permissions - only group hierarchy visibility.
        /// </summary>
        /// <param name="context">EF database context.</param>
        /// <param name="groupIds">Group IDs to filter.</param>
        /// <returns>Group IDs visible to the user.</returns>
        IReadOnlyList<int> FilterToAllowedGroupIdsForUser(ApplicationDbContext context, IReadOnlyCollection<int> groupIds);

        /// <summary>
        /// Filters a collection of DeviceType Ids, leaving only the Ids of DeviceTypes visible to the
        /// current user or impersonated role.
        /// The check does not account for any permissions, but verifies if any DeviceTypes from database will
        /// actually be available with these IDs - depending on the current user/impersonated roles.
        /// </summary>
        /// <returns>The Ids of the DeviceTypes available for the user</returns>
        IReadOnlyList<int> GetDeviceTypesIdsAllowedForUser(ApplicationDbContext context, IReadOnlyList<int> typeIds);

        /// <summary>
        /// Checks whether the current user is allowed to access a device with the given device Group Id.
        /// The check does not account for any permissions, but verifies if any device groups from database will
        /// actually be available with this ID - depending on the current user/impersonated groups and roles.
        /// </summary>
        /// <returns>True, if any device group will be visible with the provided Id. It returns True when <paramref name="groupId"/> is null</returns>
        bool CheckGroupIdIsAllowed(ApplicationDbContext context, int? groupId);

        /// <summary>
        /// Checks whether the current user is allowed to access device groups with the given device group Ids.
        /// The check does not account for any permissions, but verifies if any devices from database will
        /// actually be available with this ID - depending on the current user/impersonated groups and roles.
        /// </summary>
        /// <returns>True, if at least one of the provided device groups will be visible</returns>
        bool CheckDeviceGroupIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceGroupIds);

        /// <summary>
        /// Get groups visible to the current user or impersonated role as a queryable.
        /// The result is not materialized right away nor pre-filtered, so permissions
        /// can still be applied later before running the query.
        /// </summary>
        /// <param name="context">Database context</param>
        /// <returns>A queryable of the visible groups</returns>
        IQueryable<DeviceGroup> GetAllowedDeviceGroupsAsQuery(ApplicationDbContext context);

        /// <see cref="GetAllowedDeviceGroupsAsQuery" />
        /// <param name="accessIsRestricted">whether access to device groups is restricted by group visibility</param>
        IQueryable<DeviceGroup> GetAllowedDeviceGroupsAsQuery(ApplicationDbContext context, out bool accessIsRestricted);

        /// <summary>
        /// <see cref="GetAllowedDeviceGroupsAsQuery"/>
        /// </summary>
        /// <param name="accessIsRestricted">Whether the system restricts access</param>
        IQueryable<DeviceType> GetAllowedDeviceTypesAsQuery(ApplicationDbContext context, out bool accessIsRestricted);

        /// <summary>
        /// <see cref="GetAllowedDeviceGroupsAsQuery"/>
        /// </summary>
        /// <param name="accessIsRestricted">Whether the system restricts access</param>
        IQueryable<Device> GetAllowedDevicesAsQuery(ApplicationDbContext context, out bool accessIsRestricted);

        /// <summary>
        /// Filters a device groups queryable into one with only the groups visible to the current
        /// user/impersonated role.
        /// This function does not add restrictions by permissions, only considering the
        /// role's group visibility.
        /// </summary>
        /// <remarks>
        /// If you want to receive a list of the groups visible to a user, use the <see cref="GetGroupIdsAllowedForUser"/> function instead.
        /// </remarks>
        /// <returns>An IQueryable with just the intersection of the visible groups and those requested in the input queryable</returns>
        IQueryable<DeviceGroup> FilterAllowedGroupsAsQuery(ApplicationDbContext context, IQueryable<DeviceGroup> deviceGroups);

        /// <summary>
        /// Retrieves device IDs represented as a list, visible to the user or impersonated role, WITHOUT filtering by permissions.
        /// </summary>
        /// <remarks>
        /// Use this method sparingly. If you need to filter a devices collection try to do it at the DB stage
        /// using the <see cref="FilterDevicesAllowedForUser(ApplicationDbContext,IQueryable{Device})"/> overload instead.
        /// </remarks>
        List<int> GetAllowedDeviceIds(ApplicationDbContext context);

        /// <summary>
        /// Filters the actions of a list depending on the execution context permissions.
        /// Due to side effects: modifies the list in-place.
        /// </summary>
        int FilterNonAllowedActionsInPlace(List<Action> actions, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> contextPermissions);

        /// <summary>
        /// Determines if an action is being permitted for current execution context, given the input context permissions.
        /// </summary>
        bool IsActionCallPermitted(Action action, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> contextPermissions);

        /// <summary>
        /// Determines if the device type Id is available for the user given the roles assigned to him or groups assigned to his roles.
        /// </summary>
        /// <returns>True, if the device type is available. False if otherwise</returns>
        bool CheckDeviceTypeIdIsAllowed(ApplicationDbContext context, int typeId);

        /// <summary>
        /// Determines if all the device types are available for the user given the roles assigned to him or groups assigned to his roles.
        /// </summary>
        /// <returns>True, if all the device types are available. False if otherwise</returns>
        bool CheckDeviceTypeIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceTypeIds);

        /// <summary>
        /// Checks if execution context is a system level execution.
        /// </summary>
        void CheckIsSystemLevelExecution();

        /// <summary>
        /// Checks whether the current user has a permission
        /// </summary>
        /// <param name="permissionType"> Kind of permission</param>
        /// <param name="functionPermissions">Optional. If not included, and permission definition is part of "function permissions"
        /// Then the check only verifies if there is any permission kind of the specified type granted.</param>
        /// <returns> Permission status</returns>
        bool CheckPermission(PermissionTypes permissionType, FunctionPermissions? functionPermissions = default);

        /// <summary>
        /// Checks whether the current user has a permission on the specific RuleType
        /// </summary>
        /// <param name="ruleType">Type of the rule</param>
        /// <param name="functionPermissions">Specific permission on the rule</param>
        /// <returns>Permission status</returns>
        bool CheckPermissionForRuleType(RuleType ruleType, FunctionPermissions functionPermissions);

        /// <summary>
        /// Gets the current user's rule permissions
        /// </summary>
        /// <returns>The permissions related to rules, that the current user has assigned</returns>
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> GetRulePermissions();

        /// <summary>
        /// Computes, From all groups defined in the <paramref name="groupIds"/>,
        /// all the permissions that the current user has, considering exclusively the groups are specified
        /// and the visibility limits of the user's roles.
        /// <br />
        /// To get the full set of a user's group permissions, including implicit and superrole assignments,
        /// use the <see cref="GetAllDeviceGroupsPermissions"/>.
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="groupIds">Collection of group IDs for which to get the permissions</param>
        /// <returns>A map, ordered by group Id, with the rule types that are allowed on each group, while also accounting for the current user's visibility</returns>
        ValueTask<IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>> GetDeviceGroupPermissions(ApplicationDbContext context, IEnumerable<int> groupIds);

        /// <summary>
        /// Computes, for a given list of Device IDs,
        /// all the permissions that the current user has, while accounting for the current user's visibility
        /// limits of the user's roles.
        /// For each device Id, the applicable elements are its Device <see cref="DeviceType"/> and Device groups.
        /// <br/><br/>
        /// Note that the result set will always return an element for each requested Device ID. But an
        /// empty collection of permissions can mean either there are simply no permissions allowed or
        /// that the user has no visibility over the device ID.
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="deviceIds">Collection of group IDs for which to get the permissions</param>
        /// <param name="permissionFilter">Permissions to fetch. If null, then all available groups will be processed and all permissions returned</param>
        /// <returns>A map, ordered by group Id, with the rule types that are allowed on each group, while also accounting for the current user's visibility</returns>
        ValueTask<IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>> GetDevicePermissions(ApplicationDbContext context, IEnumerable<int> deviceIds, IEnumerable<PermissionTypes>? permissionFilter = null);

        /// <summary>
        /// Computes all the permissions that the current user has for each device group, including implicit,
        /// superrole assignments, user of role.
        /// Returns a tuple with bool indicating whether access is partially restricted, and a map
        /// where key is the device Group ID (0 being the root group), value is a map of function permissions
        /// with all the applicable permissions enabled.
        /// </summary>
        /// <param name="context">Database context</param>
        (AccessToDeviceGroups AccessToDeviceGroups, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> Permissions)
            GetAllDeviceGroupsPermissions(ApplicationDbContext context);

        /// <summary>
        /// Returns the root device group ids for the current execution context.
        /// Returns 0 (representing the hypothetical parent group of all the root groups) if
        /// the device group permissions don't apply for the current user
        /// and/or all groups are visible, as then any subset of all groups holds by definition.
        /// </summary>
        IReadOnlyList<int> GetRootDeviceGroupIdsForCurrentExecContext(ApplicationDbContext context, out bool nothingIsAccessible);
    }
}
