using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Services.Actions.Global.Builders;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Profiles;

namespace Dratavo.Connect.ManagementServer.Services.Rules
{
    /// <summary>
    /// Preloads everything a permission check needs, so the returned checker can judge many actions
    /// without further queries. The access level picks the checker: full access, all groups, or per
    /// device and per group.
    /// </summary>
    internal class RulePermissionChecker : IRulePermissionChecker
    {
        private readonly ApplicationDbContext dbContext;
        private readonly IUserRolesFilteringHelper userRolesFilteringHelper;
        private readonly IProfileAndStateParserService profileAndStateParserService;
        private readonly IDeviceTypesInMemoryService deviceTypesInMemoryService;
        private readonly IActionConfigurationService actionConfigurationService;

        /// <summary>
        /// Provides access to a configured DB context.
        /// </summary>
        /// <param name="dbContext">Access to the DB.</param>
        public RulePermissionChecker(
            ApplicationDbContext dbContext,
            IUserRolesFilteringHelper userRolesFilteringHelper,
            IProfileAndStateParserService profileAndStateParserService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IActionConfigurationService actionConfigurationService)
        {
            this.dbContext = dbContext;
            this.userRolesFilteringHelper = userRolesFilteringHelper;
            this.profileAndStateParserService = profileAndStateParserService;
            this.deviceTypesInMemoryService = deviceTypesInMemoryService;
            this.actionConfigurationService = actionConfigurationService;
        }

        /// <inheritdoc cref="IRulePermissionChecker.PreLoadActionChecker"/>
        public async ValueTask<IActionChecker> PreLoadActionChecker(
            IReadOnlyCollection<int> deviceIds,
            IReadOnlyCollection<int> deviceGroupIds,
            IReadOnlyCollection<int> deviceTypeIds,
            IEnumerable<ActionWithInputs> actions)
        {
            (AccessToDeviceGroups accessToDeviceGroups, IReadOnlyDictionary<PermissionTypes, FunctionPermissions> allGroupPermissions) = userRolesFilteringHelper.GetAllDeviceGroupsPermissions(dbContext);

            // Full access skips every database query and returns the shared stateless checker, so
            // the targets and actions passed in are not inspected at all.
            if (accessToDeviceGroups == AccessToDeviceGroups.FullAccess)
            {
                return FullAccessChecker.Instance;
            }

            // Per-device and per-group permissions are loaded only for access levels other than
            // all-groups. With all-groups access, every target is judged by the merged
            // permissions, so each device type only needs to be checked once.
            bool enableLimitedChecks = accessToDeviceGroups != AccessToDeviceGroups.AllDeviceGroups;
            IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> devicePermissionsById = null;
            IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> groupPermissionsById = null;
            Dictionary<int, DeviceType> deviceTypesByDeviceId = null;
            IReadOnlyDictionary<int, DeviceType> deviceTypeById = null;
            if (deviceIds?.Count > 0)
            {
                if (enableLimitedChecks)
                {
                    devicePermissionsById = await userRolesFilteringHelper.GetDevicePermissions(dbContext, deviceIds);
                }

                // Cannot check all device groups related to device here due to that one device might be moved to another device group at any time,
                // however, its device type won't be changed anyway
                deviceTypesByDeviceId = new Dictionary<int, DeviceType>();

                // IDs are queried in slices so each IN list stays bounded. Each slice's query runs
                // while it is being enumerated, giving one round trip per slice.
                foreach (IReadOnlyList<int> sliceBatch in deviceIds.SliceBatches())
                {
                    var deviceAndDeviceTypeIds = dbContext.Devices.Where(d => sliceBatch.Contains(d.Id))
                        .Select(d => new { DeviceId = d.Id, d.DeviceTypeId });

                    foreach (var deviceAndDeviceTypeId in deviceAndDeviceTypeIds)
                    {
                        // A device with no device type ID is looked up with 0. Each device ID maps
                        // to exactly one type, and a later duplicate overwrites the earlier entry
                        // with the same value.
                        deviceTypesByDeviceId[deviceAndDeviceTypeId.DeviceId] = deviceTypesInMemoryService.FindById(deviceAndDeviceTypeId.DeviceTypeId.GetValueOrDefault());
                    }
                }
            }

            if (deviceGroupIds?.Count > 0 && enableLimitedChecks)
            {
                groupPermissionsById = await userRolesFilteringHelper.GetDeviceGroupPermissions(dbContext, deviceGroupIds);
            }

            if (deviceTypeIds?.Count > 0)
            {
                deviceTypeById = deviceTypeIds.ToDictionary(tId => tId, tId => deviceTypesInMemoryService.FindById(tId));
            }

            // Configurations are expanded up front for both checker kinds. Apply-configuration
            // actions can then be checked against their inner actions without querying the
            // database during a check.
            IReadOnlyDictionary<int, IReadOnlyList<ActionWithInputs>> configurationById = PreloadConfigurations(actions);

            if (!enableLimitedChecks)
            {
                // The all-groups checker never receives device or group permission dictionaries.
                // It relies only on the merged permissions and the device type maps.
                return new DeviceTypeActionChecker(accessToDeviceGroups, allGroupPermissions, deviceTypesByDeviceId, deviceTypeById, profileAndStateParserService, configurationById);
            }

            // Define action checker and always supply cached permission info instead of doing DB query in order to prevent unnecessary extra queries
            // Since cached permission might be reused several times in Rules Engine per one same batch iteration
            // which leads to significant performance improvements
            return new DeviceActionChecker(
                accessToDeviceGroups,
                accessToDeviceGroups != AccessToDeviceGroups.Limited ? allGroupPermissions : BuildLimitedAllGroupPermissions(allGroupPermissions),
                devicePermissionsById, groupPermissionsById, deviceTypesByDeviceId, deviceTypeById, profileAndStateParserService, configurationById);
        }

        /// <summary>
        /// This method is supposed to obtain the configuration to all inner actions.
        /// E.g. ApplyConfigurationAction is supposed to be checked for its inner config actions.
        /// Because ApplyConfiguration action might invoke the other config action,
        /// it means "recursive" handling is supposed to be introduced here for checking all inner actions.
        /// </summary>
        /// <param name="actions">The initial set of actions.</param>
        private IReadOnlyDictionary<int, IReadOnlyList<ActionWithInputs>> PreloadConfigurations(IEnumerable<ActionWithInputs> actions)
        {
            Dictionary<int, IReadOnlyList<ActionWithInputs>> result = new Dictionary<int, IReadOnlyList<ActionWithInputs>>();
            if (actions == null)
            {
                return result;
            }

            foreach (ActionWithInputs action in actions)
            {
                string actionId = action.ActionId;
                IEnumerable<(string InputId, IReadOnlyList<string> Values)> inputs = action.Inputs?.Select(i => (i.InputId, i.Values));
                // Only the actions passed in are expanded. Actions found inside an extracted
                // configuration are not themselves expanded here.
                if (ApplyConfigurationActionBuilder.TryToExtractConfigurationId(actionId, inputs, out int configurationId))
                {
                    // Several actions can apply the same configuration. Each configuration is
                    // traversed once, and the first extraction is reused.
                    if (result.ContainsKey(configurationId))
                    {
                        // already extracted
                        continue;
                    }

                    // ToList materializes the traversal while the context is in use, so the stored
                    // list does not query again when it is read later.
                    List<ActionWithInputs> extractedActions = actionConfigurationService
                        .TraverseWorkflowActions(dbContext, configurationId)
                        .Select(operation => new ActionWithInputs(
                            operation.Action.Id,
                            operation.Action.Inputs?.Select(i => new ActionInputsValues(i.Key, i.Value?.Values?.Value))))
                        .ToList();

                    result.Add(configurationId, extractedActions);
                }
            }

            return result;
        }

        /// <summary>
        /// Transforms all group permissions into limited access permissions
        /// </summary>
        /// <param name="mergedPermissions">Group permissions to convert</param>
        /// <returns>Limited access permissions</returns>
        private static IReadOnlyDictionary<PermissionTypes, FunctionPermissions> BuildLimitedAllGroupPermissions(
            IReadOnlyDictionary<PermissionTypes, FunctionPermissions> mergedPermissions)
        {
            // With limited access, only scripting and profile permissions are carried over. A kind
            // missing from the merged set falls back to View, and every other permission kind is
            // absent from the result.
            return new Dictionary<PermissionTypes, FunctionPermissions>
            {
                { PermissionTypes.DeviceActionNormal, mergedPermissions.TryGetValue(PermissionTypes.DeviceActionNormal, out FunctionPermissions scriptingPermissions) ? scriptingPermissions : FunctionPermissions.Read },
                { PermissionTypes.DeviceActionApplyConfiguration, mergedPermissions.TryGetValue(PermissionTypes.DeviceActionApplyConfiguration, out FunctionPermissions profilePermissions) ? profilePermissions : FunctionPermissions.Read }
            };
        }

        /// <summary>
        /// ExecuteScriptFromFile must be checked the same way as a general ExecuteScript
        /// </summary>
        /// <param name="actionId">The action ID</param>
        /// <returns>Normalized action ID</returns>
        private static string NormalizeActionId(string actionId)
        {
            // Only a trailing suffix is stripped, ignoring case. For example,
            // "Foo&DataCollection()" becomes "Foo", so both forms share one permission check. An
            // ID without the suffix is returned unchanged.
            return (actionId.EndsWith("&datacollection()", StringComparison.InvariantCultureIgnoreCase)) ? actionId[..^"&datacollection()".Length] : actionId;
        }

        /// <summary>
        /// Checks if an action input is permitted
        /// </summary>
        /// <param name="actionId">The action ID</param>
        /// <param name="inputs">The inputs of the action</param>
        /// <param name="accessToDeviceGroups">The level of device group access of the logged user</param>
        /// <returns>Whether the input is permitted for the action or not</returns>
        private static bool IsActionInputsAllowed(string actionId, IReadOnlyDictionary<string, ActionInput> inputs, AccessToDeviceGroups accessToDeviceGroups)
        {
            // Only one combination is refused: Global_AddDeviceToGroup with
            // RemoveFromAllExistingAndFutureGroups parsed as true, when access is above Limited. A
            // missing input, an unparseable first value or false all count as allowed. Every other
            // action ID passes without reading the inputs.
            return actionId != "Global_AddDeviceToGroup" ||
                (accessToDeviceGroups <= AccessToDeviceGroups.Limited ||
                !inputs.TryGetValue("RemoveFromAllExistingAndFutureGroups",
                out ActionInput actionInput) ||
                !bool.TryParse(actionInput.Values.FirstOrDefault(), out bool removeFromAllExistingAndFutureGroups) ||
                !removeFromAllExistingAndFutureGroups);
        }

        /// <summary>
        /// Checks the inner actions of an apply configuration action with the given checker
        /// </summary>
        /// <param name="actionChecker">The checker to use for the inner actions</param>
        /// <param name="actionId">The action ID</param>
        /// <param name="deviceIds">Action targets by device IDs</param>
        /// <param name="deviceTypeIdToGroupIds">Action targets as device types</param>
        /// <param name="actionInputs">The inputs of the action</param>
        /// <param name="configurations">A dict with settings (where key - config ID, value - config actions list)</param>
        /// <returns>The first non-allowed result of the inner actions, otherwise allowed</returns>
        private static ActionAllowance CheckApplyConfigSubActionProhibited(
            IActionChecker actionChecker,
            string actionId,
            IReadOnlyCollection<int> deviceIds,
            Dictionary<int, List<int>> deviceTypeIdToGroupIds,
            IReadOnlyDictionary<string, ActionInput> actionInputs,
            IReadOnlyDictionary<int, IReadOnlyList<ActionWithInputs>> configurations)
        {
            // Inputs are reshaped to the tuple form that the configuration ID extractor expects,
            // which is the same shape built when configurations were preloaded.
            IEnumerable<(string InputId, IReadOnlyList<string> Values)> inputs = actionInputs?.Values?.Select(i => (i.Id, (IReadOnlyList<string>)i.Values));
            // An action that is not an apply-configuration action, or whose configuration was not
            // preloaded, adds no restriction here.
            if (!ApplyConfigurationActionBuilder.TryToExtractConfigurationId(actionId, inputs, out int configurationId)
                || !configurations.TryGetValue(configurationId, out IReadOnlyList<ActionWithInputs> configurationActions))
            {
                return ActionAllowance.Allowed;
            }

            foreach (ActionWithInputs configurationAction in configurationActions)
            {
                Dictionary<string, ActionInput> inputsById = null;
                if (configurationAction.Inputs != null)
                {
                    inputsById = new Dictionary<string, ActionInput>();
                    foreach (ActionInputsValues input in configurationAction.Inputs)
                    {
                        // If an inner action repeats an input ID, TryAdd keeps the first value and
                        // drops the later ones instead of throwing.
                        inputsById.TryAdd(input.InputId, new ActionInput { Id = input.InputId, Values = input.Values?.ToList() });
                    }
                }

                // Inner actions are checked with the same checker and the same targets as the
                // outer action, so an apply-configuration action is allowed only if every inner
                // action would be allowed on those targets. The first refusal is returned as is,
                // including Unauthorized.
                ActionAllowance allowance = actionChecker.IsActionAllowed(configurationAction.ActionId, deviceIds, deviceTypeIdToGroupIds, inputsById);
                if (allowance != ActionAllowance.Allowed)
                {
                    return allowance;
                }
            }

            return ActionAllowance.Allowed;
        }

        /// <summary>
        /// A checker of the full access allowance of the action.
        /// It is used for Admins and for empty device list if admin has full access of device group
        /// </summary>
        private class FullAccessChecker : IActionChecker
        {
            /// <summary>
            /// This checker keeps no state, so one shared instance serves every caller.
            /// </summary>
            public static readonly IActionChecker Instance = new FullAccessChecker();

            private FullAccessChecker()
            {
            }

            /// <inheritdoc cref="IActionChecker.IsActionAllowed"/>
            public ActionAllowance IsActionAllowed(string actionId, IReadOnlyCollection<int> deviceIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds, IReadOnlyDictionary<string, ActionInput> actionInputs = null)
            {
                return ActionAllowance.Allowed;
            }
        }

        /// <summary>
        /// A class to check action permission for a scenario when User has unlimited (all device groups) access to device groups
        /// </summary>
        private class DeviceTypeActionChecker : IActionChecker
        {
            private readonly AccessToDeviceGroups accessToDeviceGroups;
            private readonly IReadOnlyDictionary<PermissionTypes, FunctionPermissions> allGroupPermissions;
            private readonly IReadOnlyDictionary<int, DeviceType> deviceTypesByDeviceId;
            private readonly IReadOnlyDictionary<int, DeviceType> deviceTypeById;
            private readonly IProfileAndStateParserService profileAndStateParserService;
            private readonly IReadOnlyDictionary<int, IReadOnlyList<ActionWithInputs>> configurations;

            /// <summary>
            /// Initializes the checker with preloaded permission data.
            /// </summary>
            /// <param name="accessToDeviceGroups">System-wide access to device groups permission</param>
            /// <param name="allGroupPermissions">Permissions for access to all device groups.</param>
            /// <param name="deviceTypesByDeviceId">Device type IDs by device IDs</param>
            /// <param name="deviceTypeById">Device types by device type IDs</param>
            /// <param name="profileAndStateParserService">Parser for actions parameters</param>
            /// <param name="configurations">A dict with setings (where key - config ID, value - config actions list)</param>
            public DeviceTypeActionChecker(
                AccessToDeviceGroups accessToDeviceGroups,
                IReadOnlyDictionary<PermissionTypes, FunctionPermissions> allGroupPermissions,
                IReadOnlyDictionary<int, DeviceType> deviceTypesByDeviceId,
                IReadOnlyDictionary<int, DeviceType> deviceTypeById,
                IProfileAndStateParserService profileAndStateParserService,
                IReadOnlyDictionary<int, IReadOnlyList<ActionWithInputs>> configurations)
            {
                this.accessToDeviceGroups = accessToDeviceGroups;
                this.allGroupPermissions = allGroupPermissions;
                this.deviceTypesByDeviceId = deviceTypesByDeviceId;
                this.deviceTypeById = deviceTypeById;
                this.profileAndStateParserService = profileAndStateParserService;
                this.configurations = configurations;
            }

            /// <inheritdoc cref="IActionChecker.IsActionAllowed"/>
            public ActionAllowance IsActionAllowed(string actionId, IReadOnlyCollection<int> deviceIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds, IReadOnlyDictionary<string, ActionInput> actionInputs = null)
            {
                // The action ID is normalized before the inputs check so the suffixed form of an
                // action gets the same input rule.
                actionId = NormalizeActionId(actionId);

                if (actionInputs != null && !IsActionInputsAllowed(actionId, actionInputs, accessToDeviceGroups))
                {
                    return ActionAllowance.NotAllowed;
                }

                // Every target is judged by the same merged permissions, so a result depends only
                // on the device type. The set ensures each type is checked once, whether it
                // arrives through a device or a device type ID.
                HashSet<DeviceType> allDeviceTypes = new HashSet<DeviceType>();

                if (deviceIds?.Count > 0)
                {
                    // Device IDs checked here must be a subset of those given to
                    // PreLoadActionChecker. Otherwise the map is null or lacks the key, and this
                    // throws instead of returning a result.
                    if (deviceTypesByDeviceId == null)
                    {
                        throw new Exception("Device information dictionaries are supposed to be initialized here");
                    }

                    foreach (int deviceId in deviceIds)
                    {
                        if (!deviceTypesByDeviceId.TryGetValue(deviceId, out var deviceType))
                        {
                            throw new Exception($"Could not find device type for device {deviceId}");
                        }

                        if (!allDeviceTypes.Contains(deviceType))
                        {
                            if (!profileAndStateParserService.IsActionCallPermitted(deviceType, actionId, [allGroupPermissions], out _))
                            {
                                return ActionAllowance.NotAllowed;
                            }

                            allDeviceTypes.Add(deviceType);
                        }
                    }
                }

                if (deviceTypeIdToGroupIds?.Count > 0)
                {
                    if (deviceTypeById == null)
                    {
                        throw new Exception("Device type information was supposed to be initialized here");
                    }

                    foreach (var item in deviceTypeIdToGroupIds)
                    {
                        // Device type IDs checked here must have been preloaded as well. Group
                        // lists are ignored in this checker because every group shares the merged
                        // permissions.
                        if (!deviceTypeById.TryGetValue(item.Key, out var deviceType))
                        {
                            throw new Exception($"Could not find device type for id {item.Key}");
                        }

                        if (!allDeviceTypes.Contains(deviceType))
                        {
                            if (!profileAndStateParserService.IsActionCallPermitted(deviceType, actionId, [allGroupPermissions], out _))
                            {
                                return ActionAllowance.NotAllowed;
                            }

                            allDeviceTypes.Add(deviceType);
                        }
                    }
                }

                var subActionProhibited = CheckApplyConfigSubActionProhibited(this, actionId, deviceIds, deviceTypeIdToGroupIds, actionInputs, configurations);
                if (subActionProhibited != ActionAllowance.Allowed)
                {
                    return subActionProhibited;
                }

                return ActionAllowance.Allowed;
            }
        }

        /// <summary>
        /// A class to check action permission for general case
        /// </summary>
        private class DeviceActionChecker : IActionChecker
        {
            private readonly AccessToDeviceGroups accessToDeviceGroups;
            private readonly IReadOnlyDictionary<PermissionTypes, FunctionPermissions> allGroupPermissions;
            private readonly IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> devicePermissionsById;
            private readonly IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> groupPermissionsById;
            private readonly IReadOnlyDictionary<int, DeviceType> deviceTypesByDeviceId;
            private readonly IReadOnlyDictionary<int, DeviceType> deviceTypeById;
            private readonly IProfileAndStateParserService profileAndStateParserService;
            private readonly IReadOnlyDictionary<int, IReadOnlyList<ActionWithInputs>> configurations;

            /// <summary>
            /// Initializes the checker with preloaded permission data.
            /// </summary>
            /// <param name="accessToDeviceGroups">System-wide access to device groups permission</param>
            /// <param name="allGroupPermissions">Permissions for access to all device groups.</param>
            /// <param name="devicePermissionsById">Permissions for devices</param>
            /// <param name="groupPermissionsById">Permissions for device groups</param>
            /// <param name="deviceTypesByDeviceId">Device type IDs by device IDs</param>
            /// <param name="deviceTypeById">Device types by device type IDs</param>
            /// <param name="profileAndStateParserService">Parser for actions parameters</param>
            /// <param name="configurations">A dict with setings (where key - config ID, value - config actions list)</param>
            public DeviceActionChecker(
                AccessToDeviceGroups accessToDeviceGroups,
                IReadOnlyDictionary<PermissionTypes, FunctionPermissions> allGroupPermissions,
                IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> devicePermissionsById,
                IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> groupPermissionsById,
                IReadOnlyDictionary<int, DeviceType> deviceTypesByDeviceId,
                IReadOnlyDictionary<int, DeviceType> deviceTypeById,
                IProfileAndStateParserService profileAndStateParserService,
                IReadOnlyDictionary<int, IReadOnlyList<ActionWithInputs>> configurations)
            {
                this.accessToDeviceGroups = accessToDeviceGroups;
                this.allGroupPermissions = allGroupPermissions;
                this.devicePermissionsById = devicePermissionsById;
                this.groupPermissionsById = groupPermissionsById;
                this.deviceTypesByDeviceId = deviceTypesByDeviceId;
                this.deviceTypeById = deviceTypeById;
                this.profileAndStateParserService = profileAndStateParserService;
                this.configurations = configurations;
            }

            /// <inheritdoc cref="IActionChecker.IsActionAllowed"/>
            public ActionAllowance IsActionAllowed(string actionId, IReadOnlyCollection<int> deviceIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds, IReadOnlyDictionary<string, ActionInput> actionInputs = null)
            {
                // Unauthorized is decided before the action ID is normalized or its inputs are
                // looked at. It differs from Prohibited in that the user cannot see any of the
                // targets at all, whereas Prohibited means the targets are visible but the action
                // is refused.
                if (AreAllActionTargetsInaccessible(deviceIds, deviceTypeIdToGroupIds))
                {
                    return ActionAllowance.NotAccessible;
                }

                actionId = NormalizeActionId(actionId);

                // Inputs are checked only when supplied. Without inputs, the
                // Global_AddDeviceToGroup rule cannot refuse anything.
                if (actionInputs != null && !IsActionInputsAllowed(actionId, actionInputs, accessToDeviceGroups))
                {
                    return ActionAllowance.NotAllowed;
                }

                if (deviceIds?.Count > 0)
                {
                    if (deviceTypesByDeviceId == null || devicePermissionsById == null)
                    {
                        throw new Exception("Device information dictionaries were supposed to be initialized here");
                    }

                    // Every device is checked with its own permissions, and the same type is not
                    // deduplicated, because permissions differ from device to device.
                    foreach (int deviceId in deviceIds)
                    {
                        if (!deviceTypesByDeviceId.TryGetValue(deviceId, out var deviceType))
                        {
                            throw new Exception($"Could not find device type for device {deviceId}");
                        }

                        // A device the user cannot access is refused here. The earlier
                        // Unauthorized test has already ensured that at least one targeted device
                        // is accessible.
                        if (!devicePermissionsById.TryGetValue(deviceId, out var permissions))
                        {
                            return ActionAllowance.NotAllowed;
                        }

                        // Check that all devices have permission for that actionId
                        if (!profileAndStateParserService.IsActionCallPermitted(deviceType, actionId, [permissions], out var _))
                        {
                            return ActionAllowance.NotAllowed;
                        }
                    }
                }

                if (deviceTypeIdToGroupIds?.Count > 0)
                {
                    if (deviceTypeById == null)
                    {
                        throw new Exception("Device type information was supposed to be initialized here");
                    }

                    foreach (var item in deviceTypeIdToGroupIds)
                    {
                        if (!deviceTypeById.TryGetValue(item.Key, out var deviceType))
                        {
                            throw new Exception($"Could not find device type for id {item.Key}");
                        }

                        // if only device types with empty group list provided, or device type doesn't contain
                        // any group in ruleAction as target, we will still need to check all group permissions.
                        if (item.Value?.Count > 0)
                        {
                            // Group permissions exist only if group IDs were given at preload. A
                            // group list that is not empty therefore needs its IDs in
                            // deviceGroupIds.
                            if (groupPermissionsById == null)
                            {
                                throw new Exception("Device group permissions were supposed to be initialized here");
                            }

                            foreach (int groupId in item.Value)
                            {
                                if (!groupPermissionsById.TryGetValue(groupId, out var groupPerms))
                                {
                                    return ActionAllowance.NotAllowed;
                                }

                                // Check that all device groups have requested permission to execute the action
                                if (!profileAndStateParserService.IsActionCallPermitted(deviceType, actionId, [groupPerms], out var _))
                                {
                                    return ActionAllowance.NotAllowed;
                                }
                            }
                        }
                        else if (!profileAndStateParserService.IsActionCallPermitted(deviceType, actionId, [allGroupPermissions], out var _))
                        {
                            return ActionAllowance.NotAllowed;
                        }
                    }
                }

                var subActionProhibited = CheckApplyConfigSubActionProhibited(this, actionId, deviceIds, deviceTypeIdToGroupIds, actionInputs, configurations);
                if (subActionProhibited != ActionAllowance.Allowed)
                {
                    return subActionProhibited;
                }

                return ActionAllowance.Allowed;
            }

            /// <summary>
            /// Checks whether all the action targets are inaccessible for the user.
            /// It means that the user view cannot affect the action targets.
            /// E.g., there is effort to execute action only for some device type, while the user doesn't have access on this device type view.
            /// </summary>
            /// <param name="deviceIds">Action targets by device IDs</param>
            /// <param name="deviceTypeIdToGroupIds">Action targets as device types.</param>
            /// <returns>Whether all the action targets are inaccessible for the user</returns>
            private bool AreAllActionTargetsInaccessible(IReadOnlyCollection<int> deviceIds, Dictionary<int, List<int>> deviceTypeIdToGroupIds)
            {
                bool? areDevicesInaccessible = null;
                if (deviceIds?.Count > 0)
                {
                    if (deviceTypesByDeviceId == null || devicePermissionsById == null)
                    {
                        throw new Exception("Device information dictionaries were supposed to be initialized here");
                    }

                    // True only when none of the devices has a permission entry. If one device of
                    // several is accessible, this is false, and the inaccessible devices are later
                    // refused as Prohibited.
                    areDevicesInaccessible = deviceIds.All(deviceId => !devicePermissionsById.ContainsKey(deviceId));
                }

                bool? areDeviceTypesInaccessible = null;
                // Device types that come only with empty or null group lists are left out of this
                // test. They are checked against the merged all-group permissions instead, so they
                // can never make the result Unauthorized.
                if (deviceTypeIdToGroupIds?.Count > 0
                    && deviceTypeIdToGroupIds.Values.Any(groupList => groupList is not null && groupList.Count > 0))
                {
                    if (groupPermissionsById == null)
                    {
                        throw new Exception("Device group permissions were supposed to be initialized here");
                    }

                    // Group lists that are null are treated as empty. Group IDs from every device
                    // type are pooled, so one accessible group anywhere makes this false.
                    areDeviceTypesInaccessible = deviceTypeIdToGroupIds.Values.SelectMany(v => v ?? [])
                        .All(groupId => !groupPermissionsById.ContainsKey(groupId));
                }

                // Either category being wholly inaccessible is enough. For example, devices {1, 2}
                // with no permission entries give Unauthorized even when some targeted group is
                // accessible. A category that was not targeted stays null and never counts.
                return (areDevicesInaccessible.HasValue && areDevicesInaccessible.Value)
                    || (areDeviceTypesInaccessible.HasValue && areDeviceTypesInaccessible.Value);
            }
        }
    }
}
