/*
 * Checks, sets and describes access levels held in dictionaries that map a permission type to
 * FunctionPermissions. Fixed lists group related permission types and match the list type that
 * CheckPermissions takes. CheckPermissions succeeds if any one type in the list grants the
 * requested levels, while CheckPermission tests a single type. GetDeviceFunctionalPermissions
 * reads through a per-device dictionary, and AccessLevelToString turns a level into display text.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.Permissions
{
    public static class PermissionTypesHelper
    {
        /// <summary>
        /// Holds the six device action types. Passed to CheckPermissions, a grant on any one of
        /// them is enough.
        /// </summary>
        public static readonly IReadOnlyList<PermissionTypes> DeviceActionPermissions = new[]
        {
            PermissionTypes.DeviceActionNormal,
            PermissionTypes.DeviceActionCheckIn,
            PermissionTypes.DeviceActionProducesDataFile,
            PermissionTypes.DeviceActionDownloadFile,
            PermissionTypes.DeviceActionApplyConfiguration,
            PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew
        };

        public static readonly IReadOnlyList<PermissionTypes>
            RuleRelatedPermissions = new[]
            {
                PermissionTypes.AutomationRules,
                PermissionTypes.ActionRules,
                PermissionTypes.DataCollectionRules,
                PermissionTypes.EnrollmentRules,
                PermissionTypes.ComplianceRules
            };

        public static readonly IReadOnlyList<PermissionTypes>
            CreateXsightIncidentActionPermissionsSet =
                new[] { PermissionTypes.Assist };

        public static readonly IReadOnlyList<PermissionTypes>
            AddDeviceToGroupActionPermissionsSet = new[] { PermissionTypes.Groups };

        public static readonly IReadOnlyList<PermissionTypes>
            EnrollActionPermissionsSet = new[] { PermissionTypes.Devices };

        public static readonly IReadOnlyList<PermissionTypes>
            UnenrollActionPermissionsSet = new[] { PermissionTypes.Devices };

        /// <summary>
        /// Returns false for a null dictionary or a missing type. With no requested levels, any
        /// stored level other than None passes; otherwise every requested bit must be held.
        /// Example: a stored Read|Update passes a request for Read but fails Read|Delete, since
        /// Delete is absent.
        /// </summary>
        public static bool CheckPermission(
            this IReadOnlyDictionary<PermissionTypes, FunctionPermissions> dictionary,
            PermissionTypes permissionType,
            FunctionPermissions? functionPermissions = null)
        {
            if (dictionary == null)
            {
                return false;
            }

            if (!dictionary.TryGetValue(permissionType, out var permission))
            {
                return false;
            }

            if (functionPermissions == null)
            {
                return permission != FunctionPermissions.None;
            }

            return (permission & functionPermissions) == functionPermissions;
        }

        /// <summary>
        /// Checks the listed types as an any-of. Types missing from the dictionary are skipped, and
        /// the first type that meets the same rule as CheckPermission returns true. A null or empty
        /// list returns false. Example: stored {Devices: Read} with list [Groups, Devices] and
        /// request Read gives true through Devices.
        /// </summary>
        public static bool CheckPermissions(
            this IReadOnlyDictionary<PermissionTypes, FunctionPermissions> dictionary,
            IReadOnlyList<PermissionTypes> permissionTypes,
            FunctionPermissions? functionPermissions = null)
        {
            if (dictionary == null)
            {
                return false;
            }

            if (permissionTypes == null || permissionTypes.Count == 0)
            {
                return false;
            }

            foreach (var permissionType in permissionTypes)
            {
                if (!dictionary.TryGetValue(permissionType, out var permission))
                {
                    continue;
                }

                if (functionPermissions == null && permission != FunctionPermissions.None)
                {
                    return true;
                }

                if (functionPermissions != null &&
                    (permission & functionPermissions.Value) == functionPermissions.Value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the type when absent and otherwise replaces its level, so the last call for a type
        /// wins rather than merging flags.
        /// </summary>
        public static void SetPermission(
            this IDictionary<PermissionTypes, FunctionPermissions> dictionary,
            PermissionTypes permissionType,
            FunctionPermissions functionPermissions)
        {
            if (!dictionary.ContainsKey(permissionType))
            {
                dictionary.Add(permissionType, functionPermissions);
                return;
            }

            dictionary[permissionType] = functionPermissions;
        }

        /// <summary>
        /// Has three outcomes. A null outer dictionary is treated as full access and returns All. A
        /// device absent from it returns None with deviceIsMissed true. A present device returns
        /// its level for the type, or None when the type is missing, with deviceIsMissed false. The
        /// out flag lets callers tell an unknown device from one that lacks the permission.
        /// </summary>
        public static FunctionPermissions GetDeviceFunctionalPermissions(
            this IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>
                devicePermDictionary,
            int deviceId,
            PermissionTypes permission,
            out bool deviceIsMissed)
        {
            deviceIsMissed = false;
            if (devicePermDictionary == null)
            {
                return FunctionPermissionsHelper.All;
            }

            if (!devicePermDictionary.TryGetValue(deviceId, out var devicePerms))
            {
                deviceIsMissed = true;
                return FunctionPermissions.None;
            }

            // RBAC - null perms should be filtered out when retrieving perms
            return devicePerms.TryGetValue(permission, out var devicePerm) ? devicePerm : FunctionPermissions.None;
        }

        /// <summary>
        /// Return human readable string for givein Permission Type and Access Level
        /// </summary>
        public static string AccessLevelToString(this PermissionTypes perm, FunctionPermissions accessLevel)
        {
            if (accessLevel == FunctionPermissions.None)
                return "None";
            // Renames Update to Modify first, so the NewDevices branch can match Modify. For a
            // value whose text reads "Create, Read, Update, Delete", Devices gives "Read, Modify,
            // Unenroll/Delete" and NewDevices gives "Approve, Read, Reject, Delete".
            var permString = accessLevel.ToString().Replace("Update", "Modify");
            if (perm == PermissionTypes.Devices)
            {
                // Removes only "Create, " with its trailing separator, so a lone Create stays in
                // the text.
                permString = permString
                    .Replace("Create, ", string.Empty)
                    .Replace("Delete", "Unenroll/Delete");
            }
            else if (perm == PermissionTypes.NewDevices)
            {
                permString = permString
                    .Replace("Create", "Approve")
                    .Replace("Modify", "Reject");
            }
            return permString;
        }

    }
}
