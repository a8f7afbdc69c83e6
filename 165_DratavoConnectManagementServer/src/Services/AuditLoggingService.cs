/*
 * Records role, permission, device-group, device-type and device changes as audit events and hands
 * them to the audit log processor. It also passes queries for stored events and table statistics
 * straight to the audit database service. Each public logging method first asks ShouldLog, builds
 * a readable description, and wraps it with the new and old values through CreateLogEvent. It then
 * sends the event with AuditTarget entries naming the affected role, device or group. Update
 * methods compare old and new lists so that only real changes are logged, and one call may emit
 * several events. The acting user and remote address are read from the current execution context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.CertifiedDevices;
using Dratavo.Connect.ManagementServer.Services.Database.AuditLogging;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities.AuditLogging;

namespace Dratavo.Connect.ManagementServer.Services;

public partial class AuditLoggingService : IAuditLoggingService
{
    /// <summary>
    /// Name of the IDPSource.DRATAVO_Identity enum member, computed once per instance.
    /// </summary>
    private readonly string dratavoIdentiyIdpType = IDPSource.DRATAVO_Identity.ToString();
    private readonly JsonSerializerOptions JsonOptions;

    public AuditLoggingService(
        IAuditLogProcessorService auditLogProcessorService,
        IAuditLoggingDatabaseService auditLoggingDatabaseService,
        IExecutionContextService executionContextService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        ITranslationService translationService,
        ICertifiedDevicesService certifiedDevicesService)
    {
        AuditLogProcessorService = auditLogProcessorService;
        AuditLoggingDatabaseService = auditLoggingDatabaseService;
        ExecutionContextService = executionContextService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        TranslationService = translationService;
        CertifiedDevicesService = certifiedDevicesService;

        JsonOptions = JsonSerializerUtilities.CreateDefaultOptions();
        // IgnoreCycles makes System.Text.Json write null for a reference already being serialized
        // instead of throwing, so entity graphs with back-references can be stored as event
        // values.
        JsonOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles;
    }

    private IAuditLogProcessorService AuditLogProcessorService { get; }
    private IAuditLoggingDatabaseService AuditLoggingDatabaseService { get; }
    private IExecutionContextService ExecutionContextService { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private ITranslationService TranslationService { get; }
    private ICertifiedDevicesService CertifiedDevicesService { get; }

    /// <summary>
    /// Null-conditional chain: yields null when the context service, its context or its user is
    /// missing, and ContextUserId is then null as well.
    /// </summary>
    private TokenUser ContextUser => ExecutionContextService?.ExecutionContext?.User;
    private string RemoteIpAddress => ExecutionContextService?.ExecutionContext?.RemoteIpAddress;

    public int? ContextUserId => ContextUser?.UserId;

    public async Task<PaginatedItems<AuditLogEventView>> GetAuditEventsAsync(AuditLogEventPageOptions pageOptions)
    {
        // Pure pass-through: paging and filtering are done entirely by the database service.
        return await AuditLoggingDatabaseService.GetAuditEventsAsync(pageOptions)
            .ConfigureAwait(false);
    }

    public ValueTask<DBTableStats> GetTableStatsAsync()
    {
        return AuditLoggingDatabaseService.GetTableStatsAsync();
    }

    public void SecurityRoleCreated(int roleId, SecurityRole newValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // newValue must be non-null because its Name is read for the description; the whole role
        // object becomes the event's new value.
        var locationDescription = $"Created role '{newValue.Name}'";

        var @event = CreateLogEvent(
            AuditSource.UsersPermissions,
            AuditAction.SecurityRoleCreate,
            locationDescription,
            newValue);

        var target = new AuditTarget(
            roleId,
            AuditTargetType.SecurityRole);

        AuditLogProcessorService.LogEvent(@event, [target]);
    }

    public void SecurityRoleRenamed(int roleId, string newValue, string oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        var locationDescription = $"Renamed role '{oldValue}' to '{newValue}'";

        var @event = CreateLogEvent(
            AuditSource.UsersPermissions,
            AuditAction.SecurityRoleRename,
            locationDescription,
            newValue,
            oldValue);

        var target = new AuditTarget(
            roleId,
            AuditTargetType.SecurityRole);

        AuditLogProcessorService.LogEvent(@event, [target]);
    }

    public void SecurityRoleDeleted(int roleId, SecurityRole oldValue)
    {
        if (!ShouldLog())
        {
            return;
        }

        // The deleted role is stored as the old value with a null new value, mirroring the create
        // event.
        var locationDescription = $"Deleted role '{oldValue.Name}'";

        var @event = CreateLogEvent(
            AuditSource.UsersPermissions,
            AuditAction.SecurityRoleDelete,
            locationDescription,
            null,
            oldValue);

        var target = new AuditTarget(
            roleId,
            AuditTargetType.SecurityRole);

        AuditLogProcessorService.LogEvent(@event, [target]);
    }

    public void SecurityRolePermissionUpdated(
        int roleId,
        IReadOnlyList<RolePermission> newValues,
        IReadOnlyList<RolePermission> oldValues,
        string roleName,
        IList<string> deviceGroupNames)
    {
        if (!ShouldLog())
        {
            return;
        }

        // ToDictionary throws on a repeated PermissionType, so each list must hold every
        // permission type at most once.
        var newPermissionsDict = newValues.ToDictionary(
            x => x.PermissionType,
            x => x.AccessLevel);
        var oldPermissionsDict = oldValues.ToDictionary(x => x.PermissionType, x => x.AccessLevel);

        // A permission counts as changed when it is absent from the old set or has a different
        // level. Permissions present only in the old set are not reported. Example: old {A:1,
        // B:2}, new {A:1, B:0, C:1} gives B and C.
        var changedPermissions = newPermissionsDict
            .Where(kvp => !oldPermissionsDict.TryGetValue(kvp.Key, out var oldLevel) || oldLevel != kvp.Value)
            .ToList();

        // No differing permission means no event at all.
        if (changedPermissions.Count == 0)
        {
            return;
        }

        // One target list is built once and shared by every event the loop below emits.
        var auditTargets = new List<AuditTarget>
        {
            new AuditTarget(
                roleId,
                AuditTargetType.SecurityRole)
        };

        foreach (var permission in changedPermissions)
        {
            // Both "all groups" and "all device types" flags are skipped here; changes to group
            // and type access are logged by their own methods.
            if (permission.Key is PermissionTypes.AccessToAllDeviceGroups or PermissionTypes.AccessToAllDeviceTypes)
            {
                continue;
            }

            var permissionString = permission.Key.ToString();
            // The enum name stays as the label unless the translation service supplies a display
            // text for it.
            if (TranslationService.TryGetTranslatedValue(permissionString, out var translation))
            {
                permissionString = translation;
            }

            string locationDescription;
            if (PermissionTypesHelper.DeviceActionPermissions.Contains(permission.Key))
            {
                // For device action permissions any level above zero reads as Allowed. An empty
                // group name list is worded as applying to all groups of the role.
                var verb = permission.Value > 0 ? "Allowed" : "Disallowed";
                locationDescription = deviceGroupNames.Count > 0
                    ? $"{verb} '{permissionString}' permission for the following groups of role '{roleName}': {string.Join(", ", deviceGroupNames)}"
                    : $"{verb} '{permissionString}' permission for all groups of role '{roleName}'";
            }
            else
            {
                locationDescription =
                    $"Set '{permissionString}' permission for role '{roleName}' to: {PermissionTypesHelper.AccessLevelToString(permission.Key, permission.Value)}";
            }

            // Each per-permission event carries the full new list and the full old dictionary, not
            // only the single changed entry.
            var @event = CreateLogEvent(
                AuditSource.UsersPermissions,
                AuditAction.SecurityRolePermissionsUpdate,
                locationDescription,
                newValues,
                oldPermissionsDict);

            AuditLogProcessorService.LogEvent(@event, auditTargets);
        }
    }


    public void SecurityRoleDeviceGroupsUpdated(
        int roleId,
        IReadOnlyList<int> newValues,
        IReadOnlyList<int> oldValues,
        string roleName,
        IList<string> newGroupNames,
        IList<string> oldGroupNames)
    {
        if (!ShouldLog())
        {
            return;
        }

        // oldValues must be non-null here, since SequenceEqual throws on a null argument. The
        // comparison is order-sensitive, so a mere reordering passes this check, but the name
        // differences below are then empty and nothing is logged.
        if (newValues == null || newValues.SequenceEqual(oldValues))
        {
            return;
        }

        // Emptiness is tested on the group names, not the ids; an empty name list is logged as
        // access to all groups.
        if (newGroupNames.Count == 0)
        {
            var locationDescription = $"Allowed access to all groups for role '{roleName}'";

            var @event = CreateLogEvent(
                AuditSource.UsersPermissions,
                AuditAction.SecurityRoleDeviceGroupsUpdate,
                locationDescription,
                newValues,
                oldValues);

            var target = new AuditTarget(
                roleId,
                AuditTargetType.SecurityRole);

            AuditLogProcessorService.LogEvent(@event, [target]);

            return;
        }

        // Except gives distinct set differences. Example: old [A, B] and new [B, C] give added [C]
        // and removed [A], so one Disallowed and then one Allowed event are logged.
        var addedGroupNames = newGroupNames.Except(oldGroupNames).ToList();
        var removedGroupNames = oldGroupNames.Except(newGroupNames).ToList();

        LogSecurityRoleDeviceGroupsUpdated(roleId, newValues, oldValues, roleName, removedGroupNames, "Disallowed");
        LogSecurityRoleDeviceGroupsUpdated(roleId, newValues, oldValues, roleName, addedGroupNames, "Allowed");
    }

    private void LogSecurityRoleDeviceGroupsUpdated(
        int roleId,
        IReadOnlyList<int> newValues,
        IReadOnlyList<int> oldValues,
        string roleName,
        IList<string> groupNames,
        string verb)
    {
        // An empty name list produces no event, so callers may pass an empty difference freely.
        if (groupNames.Count > 0)
        {
            var locationDescription = $"{verb} access to the following groups for role '{roleName}': {string.Join(", ", groupNames)}";

            var targets = new[] { new AuditTarget(
                roleId,
                AuditTargetType.SecurityRole)
            };

            var @event = CreateLogEvent(
                AuditSource.UsersPermissions,
                AuditAction.SecurityRoleDeviceGroupsUpdate,
                locationDescription,
                newValues,
                oldValues);

            AuditLogProcessorService.LogEvent(@event, targets);
        }
    }

    public void SecurityRoleDeviceTypesUpdated(int roleId, IReadOnlyList<int> newValues, IReadOnlyList<int> oldValues,
        string roleName)
    {
        if (!ShouldLog())
        {
            return;
        }

        if (newValues == null || newValues.SequenceEqual(oldValues))
        {
            return;
        }

        // An empty new list is treated as access to all device types, logged as a single event.
        if (newValues.Count == 0)
        {
            var locationDescription = $"Allowed access to all device types for role '{roleName}'";

            var @event = CreateLogEvent(
                AuditSource.UsersPermissions,
                AuditAction.SecurityRoleDeviceTypesUpdate,
                locationDescription,
                newValues,
                oldValues);

            var target = new AuditTarget(
                roleId,
                AuditTargetType.SecurityRole);

            AuditLogProcessorService.LogEvent(@event, [target]);

            return;
        }

        // Only certified or abstract types are named in removal messages; this list is
        // materialised once for those filters.
        var certifiedDeviceTypes = CertifiedDevicesService.GetCertifiedTypes().ToList();
        // An empty old list meant every type was allowed. Every type outside the new list that is
        // abstract or certified is therefore reported as disallowed, and no Allowed event is
        // emitted in this branch.
        if (oldValues.Count == 0)
        {
            // This is the default permission when no device types are defined
            var removedDeviceIds = DeviceTypesInMemoryService.GetDeviceTypesNotInList(newValues)
                .Where(x => x.IsAbstract || certifiedDeviceTypes.Contains(x.Id))
                .Select(x => x.Id).ToList();
            LogSecurityRoleDeviceTypesUpdated(roleId, newValues, oldValues, roleName, removedDeviceIds, "Disallowed");
        }
        else
        {
            (List<int> addedDeviceIds, List<int> removedDeviceIds) =
                ComputeSecurityRoleDeviceTypesDiff(newValues, oldValues, certifiedDeviceTypes);

            LogSecurityRoleDeviceTypesUpdated(roleId, newValues, oldValues, roleName, removedDeviceIds, "Disallowed");
            LogSecurityRoleDeviceTypesUpdated(roleId, newValues, oldValues, roleName, addedDeviceIds, "Allowed");
        }
    }

    /// <summary>
    /// Returns the ids to report as allowed and as disallowed, folding parent and derived types
    /// together. The order of the two loops matters. The first loop reads addedDeviceIds before the
    /// second loop removes entries from it, and that reduced list is what gets returned.
    /// </summary>
    private (List<int> addedDeviceIds, List<int> removedDeviceIds) ComputeSecurityRoleDeviceTypesDiff(IReadOnlyList<int> newValues,
        IReadOnlyList<int> oldValues, IList<int> certifiedDeviceTypes)
    {
        var addedDeviceIds = newValues.Except(oldValues).ToList();
        var removedDeviceIdsTemp = oldValues.Except(newValues).ToList();
        foreach (var addedDeviceId in addedDeviceIds)
        {
            // Adding a type drops its derived type ids from the removal candidates, so switching
            // from listed derived types to their parent is not reported as removing them.
            DeviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(addedDeviceId).ForEach(x => removedDeviceIdsTemp.Remove(x));
        }

        var removedDeviceIds = new List<int>();
        foreach (var removedDeviceId in removedDeviceIdsTemp)
        {
            var removedDeviceIdDerivedTypes = DeviceTypesInMemoryService.GetDerivedTypeIdsWithoutParent(removedDeviceId);
            // Derived types of a removed type that were just added are the ones still allowed.
            // They are taken out of the added list, so narrowing a parent to some of its children
            // yields no separate Allowed event for those children.
            var removedDeviceIdOnlyDerivedTypes = removedDeviceIdDerivedTypes.Intersect(addedDeviceIds).ToList();
            removedDeviceIdDerivedTypes.ForEach(x => addedDeviceIds.Remove(x));

            // The removed type is described by what GetDeviceTypesNotInList returns for it while
            // excluding the still-allowed derived types, limited to abstract or certified ones.
            var missingTypes = DeviceTypesInMemoryService.GetDeviceTypesNotInList(removedDeviceIdOnlyDerivedTypes, removedDeviceId)
                .Where(x => x.IsAbstract || certifiedDeviceTypes.Contains(x.Id))
                .Select(x => x.Id).ToList();

            if (missingTypes.Count > 0)
            {
                removedDeviceIds.AddRange(missingTypes);
            }
            else
            {
                // If no missing types, log the parent instead
                removedDeviceIds.Add(removedDeviceId);
            }
        }

        return (addedDeviceIds, removedDeviceIds);
    }

    private void LogSecurityRoleDeviceTypesUpdated(int roleId, IReadOnlyList<int> newValues, IReadOnlyList<int> oldValues,
        string roleName, IList<int> deviceTypeIds, string verb)
    {
        if (deviceTypeIds.Count > 0)
        {
            // Ids are resolved to names for the message, while the event values keep the raw id
            // lists.
            var deviceTypeNames = DeviceTypesInMemoryService.FindByIds(deviceTypeIds).Select(x => x.Name);
            var locationDescription = $"{verb} access to the following device types for role '{roleName}': {string.Join(", ", deviceTypeNames)}";

            var targets = new[]
            {
                new AuditTarget(
                    roleId,
                    AuditTargetType.SecurityRole)
            };

            var @event = CreateLogEvent(
                AuditSource.UsersPermissions,
                AuditAction.SecurityRoleDeviceTypesUpdate,
                locationDescription,
                newValues,
                oldValues);

            AuditLogProcessorService.LogEvent(@event, targets);
        }
    }

    public void DevicePerformAction(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, IEnumerable<IDevice> devices, IDictionary<int, Dictionary<string, string>> oldDevicePropertyValues)
    {
        if (!ShouldLog())
        {
            return;
        }

        // Only inputs bound to a resource reference are kept, mapped to their first value. A null
        // Inputs gives a null map, and a repeated resource reference makes ToDictionary throw.
        var properties = action.Inputs?.Where(kvp => kvp.Value?.ResourceReference != null)
            .ToDictionary(
                kvp => kvp.Value.ResourceReference,
                kvp => kvp.Value.Values.Value?.FirstOrDefault());

        // An empty map is stored as null; the same new values are shared by every device's event.
        var newValues = properties is { Count: > 0 } ? properties : null;

        foreach (var device in devices)
        {
            // A device with no entry leaves oldValues null, and an empty entry is turned into null
            // too, so events never store empty dictionaries.
            oldDevicePropertyValues.TryGetValue(device.Id, out var oldValues);
            oldValues = oldValues is { Count: > 0 } ? oldValues : null;
            var locationDescription = $"Performed action '{action.Name}' on device '{device.Name}'";

            var @event = CreateLogEvent(
                AuditSource.Devices,
                AuditAction.DeviceAction,
                locationDescription,
                newValues,
                oldValues);

            var target = new AuditTarget(
                device.Id,
                AuditTargetType.Device);

            AuditLogProcessorService.LogEvent(@event, [target]);
        }
    }

    public void DeviceUpdateProperties(
        int deviceId,
        string deviceName,
        Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action,
        IDictionary<string, string> newValues,
        IDictionary<string, string> oldValues,
        int? userId = null)
    {
        // userId is passed to both ShouldLog and CreateLogEvent, so the caller can name the acting
        // user explicitly rather than relying on the execution context.
        if (!ShouldLog(userId))
        {
            return;
        }

        var locationDescription = $"Performed action '{action.Name}' on device '{deviceName}'";

        var @event = CreateLogEvent(
            AuditSource.Devices,
            AuditAction.DeviceUpdateProperties,
            locationDescription,
            newValues,
            oldValues,
            userId);

        var target = new AuditTarget(
            deviceId,
            AuditTargetType.Device);

        AuditLogProcessorService.LogEvent(@event, [target]);
    }

    public void DevicesMoveGroup(
        IEnumerable<IDevice> devices,
        int groupId,
        IDeviceGroup group,
        bool isMoveIn,
        bool isCopy = false)
    {
        if (!ShouldLog())
        {
            return;
        }

        // isCopy wins over isMoveIn for the verb only. A copy into a group reads "Copied device
        // 'X' into 'G'" and is still logged as DeviceAddToGroup.
        var commandDescription = isCopy ? "Copied" : isMoveIn ? "Moved" : "Removed";
        var directionWord = isMoveIn ? "into" : "from";
        var auditActionForGroup = isMoveIn
            ? AuditAction.DeviceAddToGroup
            : AuditAction.DeviceRemoveFromGroup;

        foreach (var device in devices)
        {
            var locationDescription = $"{commandDescription} device '{device.Name}' {directionWord} '{group.GroupName}'";

            var @event = CreateLogEvent(
                AuditSource.Devices,
                auditActionForGroup,
                locationDescription);

            // Each event targets both the device and the group. The group target uses the groupId
            // argument, while the group object supplies only the name in the text.
            var targets = new[]
            {
                new AuditTarget(
                    device.Id,
                    AuditTargetType.Device),
                new AuditTarget(
                    groupId,
                    AuditTargetType.Group)
            };

            AuditLogProcessorService.LogEvent(@event, targets);
        }
    }
}
