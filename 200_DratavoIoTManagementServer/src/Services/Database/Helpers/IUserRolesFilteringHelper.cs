using System.Collections.Generic;
using System.Linq;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.ManagementServer.Authentication;
using Microsoft.AspNetCore.Http;
using Dratavo.IoT.ManagementServer.DataStructures.Exceptions;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Database.Helpers
{
    /// <summary>
    /// Permission filter used by services and API nodes. Methods with "AsQuery" return composable
    /// queries that stay untranslated until enumerated, so they can be combined with further
    /// database filters. The other methods return materialised lists or booleans. A null
    /// ContextUserId or PermissionFilterUserId marks a system-level call rather than a
    /// user-specific one.
    /// </summary>
    public interface IUserRolesFilteringHelper
    {
        /// <summary>
        /// Gets the user ID from the authenticated user that is performing an action.
        /// Triggered by API calls because SCC is being used.
        /// </summary>
        /// <remarks>
        /// This means it can be <see langword="null"/> if the app is calling it internally.
        /// </remarks>
        public int? ContextUserId { get; }

        /// <summary>
        /// Gets the user ID to filter needed to perform the action.
        /// </summary>
        /// <remarks>
        /// This means it can be <see langword="null"/> if the call is not user specific.
        /// Typically these are internal calls performed by the system, such as evaluating rules.
        /// </remarks>
        public int? PermissionFilterUserId { get; }

        /// <summary>
        /// Permissions for the current execution context.
        /// </summary>
        public IReadOnlyDictionary<PermissionTypes, FunctionPermissions> CurrentContextPermissions { get; }

        //
        // Devices
        //
        #region Devices

        /// <summary>
        /// Filters devices to those allowed for the user. Meant to be used by the API nodes for views and commands.
        /// For expressions that will translate into Database requests, use AsQuery or ForExpression methods below.
        /// </summary>
        List<IDevice> FilterDevicesAllowedForUser(ApplicationDbContext context, IQueryable<Device> devices);

        /// <summary>
        /// Applies this filtering directly to a query for database operations.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="devices">Query to filter.</param>
        /// <returns>A query that will expand into a big query with relevant permissions accounted.</returns>
        IQueryable<Device> FilterDevicesAllowedForUserAsQuery(ApplicationDbContext context, IQueryable<Device> devices);

        /// <inheritdoc cref="FilterDevicesAllowedForUser(ApplicationDbContext, IQueryable{Device})"/>
        List<IDevice> FilterDevicesAllowedForUser(ApplicationDbContext context, List<IDevice> devices);

        /// <inheritdoc cref="FilterDevicesAllowedForUser(ApplicationDbContext, IQueryable{Device})"/>
        /// <remarks>
        /// A list of <i>IDs</i> version of <see cref="FilterDevicesAllowedForUser(ApplicationDbContext, List{IDevice})"/>.
        /// For callers that only need unique device IDs from device groups (avoids materializing full device entities).
        /// </remarks>
        List<int> FilterDeviceIdsAllowedForUser(ApplicationDbContext context, IEnumerable<int> devices);

        /// <summary>
        /// Validates that the context user is allowed to access this device.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the user or system is allowed to access it,
        /// <see langword="false"/> otherwise.
        /// </returns>
        bool CheckDeviceIdIsAllowed(ApplicationDbContext context, int deviceId);

        /// <summary>
        /// Validates that the context user is allowed to access all those device IDs.
        /// </summary>
        bool CheckDeviceIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceIds);

        /// <summary>
        /// Returns all device groups that match against the criteria including unmanaged device group.
        /// </summary>
        /// <remarks>
        /// This is a "All Data" version of the only method allowed to call at the database level for generic collections.
        /// There are other device group specific methods, which are the ones to use by API nodes for views and commands.
        /// </remarks>
        IReadOnlyList<int> GetGroupIdsAllowedForUser(ApplicationDbContext context, IReadOnlyCollection<int> groupIds);

        /// <summary>
        /// Filters device groups to those allowed for the user.
        /// </summary>
        /// <remarks>
        /// This is a "All Data" version of the only method allowed to call at the database level for generic collections.
        /// There are other device group specific methods, which are the ones to use by API nodes for views and commands.
        /// </remarks>
        IReadOnlyList<int> FilterToAllowedGroupIdsForUser(ApplicationDbContext context, IReadOnlyCollection<int> groupIds);

        /// <summary>
        /// Filters device type IDs to those allowed for the class that is calling it.
        /// </summary>
        /// <returns>
        /// A list of directly allowed device types filtering the input.
        /// </returns>
        IReadOnlyList<int> GetDeviceTypesIdsAllowedForUser(ApplicationDbContext context, IReadOnlyList<int> typeIds);

        /// <summary>
        /// Validates that the user is allowed to access the device group.
        /// </summary>
        /// <remarks>
        /// This != <see cref="GetAllowedDeviceGroupsAsQuery(ApplicationDbContext)"/> because this is only used by the Device CRUD functions
        /// while the latter is used in case we need to list Device Groups.
        /// <para/>
        /// <c>groupId</c> being <see langword="null"/> is identified as the unmanaged group, so it's allowed.
        /// </remarks>
        bool CheckGroupIdIsAllowed(ApplicationDbContext context, int? groupId);

        /// <summary>
        /// Validates that the user is allowed to access those device groups.
        /// </summary>
        /// <remarks>
        /// This != <see cref="GetAllowedDeviceGroupsAsQuery(ApplicationDbContext)"/> because this is only used by the Device CRUD functions
        /// while the latter is used in case we need to list Device Groups.
        /// </remarks>
        bool CheckDeviceGroupIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceGroupIds);

        /// <summary>
        /// Gets the device groups directly allowed.
        /// </summary>
        IQueryable<DeviceGroup> GetAllowedDeviceGroupsAsQuery(ApplicationDbContext context);

        /// <summary>
        /// Gets the device groups that are directly allowed to access.
        /// </summary>
        /// <param name="accessIsRestricted">
        /// Whether the calling user cannot access all device groups.
        /// We could still not be able to access any group.
        /// </param>
        IQueryable<DeviceGroup> GetAllowedDeviceGroupsAsQuery(ApplicationDbContext context, out bool accessIsRestricted);

        /// <summary>
        /// Filters a custom query of Device Groups to an allowed Device Group subset.
        /// </summary>
        IQueryable<DeviceGroup> FilterAllowedGroupsAsQuery(ApplicationDbContext context, IQueryable<DeviceGroup> deviceGroups);

        /// <summary>
        /// Gets the devices directly within groups that are allowed to access.
        /// </summary>
        /// <param name="accessIsRestricted">
        /// Whether the calling user cannot access all device groups.
        /// We could still not be able to access any group.
        /// </param>
        IQueryable<Device> GetAllowedDevicesAsQuery(ApplicationDbContext context, out bool accessIsRestricted);

        /// <summary>
        /// Gets the device types directly within groups that are allowed to access.
        /// </summary>
        /// <param name="accessIsRestricted">
        /// Whether the calling user cannot access all device groups.
        /// We could still not be able to access any group.
        /// </param>
        IQueryable<DeviceType> GetAllowedDeviceTypesAsQuery(ApplicationDbContext context, out bool accessIsRestricted);

        /// <summary>
        /// Gets all device IDs directly allowed to access.
        /// </summary>
        /// <returns>
        /// The count of device IDs is the size of the collection queried.
        /// This means it could be the whole infrasctructure.
        /// </returns>
        List<int> GetAllowedDeviceIds(ApplicationDbContext context);

        #endregion
        //
        // Actions
        //
        #region Actions

        /// <summary>
        /// Filters the actions that are not permitted from the given actions container. Useful for REST API calls.
        /// </summary>
        int FilterNonAllowedActionsInPlace(List<Action> actions, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> contextPermissions);

        /// <summary>
        /// Filters the actions that are not permitted for an action call. Useful for executing actions or running policies.
        /// </summary>
        bool IsActionCallPermitted(Action action, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> contextPermissions);

        #endregion
        //
        // Device types
        //
        #region Device types

        /// <summary>
        /// Validates that the context user is allowed to access this device type Id.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the user or system is allowed to access it,
        /// <see langword="false"/> otherwise.
        /// </returns>
        bool CheckDeviceTypeIdIsAllowed(ApplicationDbContext context, int typeId);

        /// <summary>
        /// Validates that the context user is allowed to access all those device type Ids.
        /// </summary>
        bool CheckDeviceTypeIdsAreAllowed(ApplicationDbContext context, IEnumerable<int> deviceTypeIds);

        #endregion
        //
        // Permission checks
        //
        #region Permissions

        /// <summary>
        /// Method called when a function is required to be called at system level, because it's internal and
        /// cannot be triggered directly by users.
        /// </summary>
        /// <exception cref="AccessDeniedException">
        /// User is forbidden from calling this function at system level.
        /// </exception>
        void CheckIsSystemLevelExecution();

        /// <summary>
        /// Checks if the user is or is not allowed to execute a function.
        /// </summary>
        /// <param name="permissionType">Type of permission</param>
        /// <param name="functionPermissions">Function permission to verify. Some permissions do not have additional functions assigned to them.</param>
        bool CheckPermission(PermissionTypes permissionType, FunctionPermissions? functionPermissions = null);

        /// <summary>
        /// Checks if the rule type that is provided can be worked on.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> If it's allowed.
        /// <see langword="false"/> Otherwise.
        /// </returns>
        bool CheckPermissionForRuleType(RuleType ruleType, FunctionPermissions functionPermissions);

        /// <summary>
        /// Gets a bitfield representing which permission functions the user or system has access to.
        /// This bitfield is used for checking Rule permissions.
        /// </summary>
        /// <returns>Bit combination that represents the current user permissions on Rule Types.</returns>
        IReadOnlyDictionary<PermissionTypes, FunctionPermissions> GetRulePermissions();

        /// <summary>
        /// Gets all device group permissions for the user or system it belongs in this context of evaluation.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="groupIds">Device Group IDs to evaluate. Use <c>null</c> to query all available groups.</param>
        /// <returns>A collection of dictionaries representing Permission types and the functions performed on them.</returns>
        ValueTask<IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>> GetDeviceGroupPermissions(
            ApplicationDbContext context, IEnumerable<int> groupIds);

        /// <summary>
        /// Gets all device permissions for the user or system it belongs in this context of evaluation.
        /// </summary>
        /// <param name="context">Database context.</param>
        /// <param name="deviceIds">Device IDs to evaluate. Use <c>null</c> to query all available devices.</param>
        /// <returns>A collection of dictionaries representing Permission types and the functions performed on them.</returns>
        ValueTask<IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>> GetDevicePermissions(
            ApplicationDbContext context, IEnumerable<int> deviceIds, IEnumerable<PermissionTypes> permissionFilter = null);

        /// <summary>
        /// Gets all device group permissions for the user or system it belongs in this context of evaluation
        /// but also the root devices allocated.
        /// </summary>
        (AccessToDeviceGroups AccessState, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> Permissions) GetAllDeviceGroupsPermissions(
            ApplicationDbContext context);

        /// <summary>
        /// Gets the ID of the root Device Groups the current user has access to, including all Device Type permissions.
        /// </summary>
        /// <remarks>
        /// This method is typically used when filtering the infrastructure based on groups, meaning device or device types.
        /// However, when device type permissions have been selected instead, the root group filtering methods will not be able to work with
        /// those scenarios.
        /// </remarks>
        IReadOnlyList<int> GetRootDeviceGroupIdsForCurrentExecContext(ApplicationDbContext context, out bool nothingIsAccessible);

        #endregion
    }
}
