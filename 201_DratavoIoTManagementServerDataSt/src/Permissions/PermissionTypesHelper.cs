using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.DataStructures.Permissions
{
    /// <summary>
    /// Lookups and display helpers over permission-type to function-permission maps.
    /// </summary>
    public static class PermissionTypesHelper
    {
        /// <summary>
        /// Checks to see if the specific permission type exists with the target functional permissions.
        /// </summary>
        /// <param name="dictionary">A Map of permission type to function permissions.</param>
        /// <param name="permissionType">The permission type.</param>
        /// <param name="functionPermissions">The function permissions; when set to null if will check if the permission type exists with any function permissions.</param>
        /// <returns>true if the map contains the target permission and the function permissions match; otherwise, false.</returns>
        public static bool CheckPermission(this IReadOnlyDictionary<PermissionTypes, FunctionPermissions> dictionary,
                                           PermissionTypes                                                permissionType,
                                           FunctionPermissions?                                           functionPermissions = null)
        {
            // A null map denies everything rather than throwing.
            if (dictionary == null)
            {
                return false;
            }

            if (!dictionary.TryGetValue(permissionType, out var storedPermissions))
            {
                return false;
            }

            if (functionPermissions == null)
            {
                // With no flags requested, any non-None value counts as holding the permission.
                return storedPermissions > FunctionPermissions.None;
            }

            var intendedPermissions = functionPermissions.Value;
            // All requested bits must be present: stored Read|Update passes a Read check but fails
            // Read|Delete.
            return ((storedPermissions & intendedPermissions) == intendedPermissions);
        }

        /// <summary>
        /// Checks to see if any of the permission types exists with the target functional permissions.
        /// </summary>
        /// <param name="dictionary">A Map of permission type to function permissions.</param>
        /// <param name="permissionTypes">The permission types.</param>
        /// <param name="functionPermissions">The function permissions; when set to null it will check if any of the permission types exists with any function permissions.</param>
        /// <returns>true if the map contains any of the target permissions and the function permissions match; otherwise, false.</returns>
        public static bool CheckPermissions(this IReadOnlyDictionary<PermissionTypes, FunctionPermissions> dictionary,
                                            IReadOnlyList<PermissionTypes>                                 permissionTypes,
                                            FunctionPermissions?                                           functionPermissions = null)
        {
            if (dictionary == null)
            {
                return false;
            }

            // A null or empty list of types always denies.
            if (permissionTypes == null || permissionTypes.Count == 0)
            {
                return false;
            }

            // Returns at the first type that qualifies; a type missing from the map is skipped,
            // not a denial.
            foreach (var permissionType in permissionTypes)
            {
                if (dictionary.TryGetValue(permissionType, out var storedPermissions))
                {
                    if (functionPermissions == null && storedPermissions > FunctionPermissions.None)
                    {
                        return true;
                    }

                    // ReSharper disable once UseNullPropagation
                    if (functionPermissions != null)
                    {
                        var intendedPermissions = functionPermissions.Value;
                        if ((storedPermissions & intendedPermissions) == intendedPermissions)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the function permission for the given permission type.
        /// 
        /// Updates the storage if the permission type exists.
        /// Adds the storage if the permission type doesn't exist.
        /// </summary>
        /// <param name="dictionary">A Map of permission type to function permissions.</param>
        /// <param name="permissionType">The permission type.</param>
        /// <param name="functionPermissions">The function permissions.</param>
        public static void SetPermission(this IDictionary<PermissionTypes, FunctionPermissions> dictionary,
                                         PermissionTypes                                        permissionType,
                                         FunctionPermissions                                    functionPermissions)
        {
            // Adds or overwrites, so the last value set for a type wins; throws if the map is
            // null.
            if (!dictionary.ContainsKey(permissionType))
            {
                dictionary.Add(permissionType, functionPermissions);
                return;
            }

            dictionary[permissionType] = functionPermissions;
        }

        /// <summary>
        /// Get the functional permissions for the device for the given permission type.
        /// </summary>
        /// <param name="devicePermDictionary">Device permissions.</param>
        /// <param name="deviceId">The device Id.</param>
        /// <param name="permission">The permission type.</param>
        /// <param name="deviceIsMissed">Flag that device isn't found in the dictionary.</param>
        /// <returns>Functional permissions for the specified permission type of the device.</returns>
        public static FunctionPermissions GetDeviceFunctionalPermissions(this IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> devicePermDictionary,
                                                                         int                                                                                  deviceId,
                                                                         PermissionTypes                                                                      permission,
                                                                         out bool                                                                             deviceIsMissed)
        {
            // Null map means no device filtering, so every device gets full rights; a device
            // missing from a non-null map gets None and is flagged.
            deviceIsMissed = false;
            FunctionPermissions result;
            if (devicePermDictionary == null)
            {
                result = FunctionPermissionsHelper.All;
            }
            else if (devicePermDictionary.TryGetValue(deviceId, out var deviceRights))
            {
                // A permission type missing from the device's map gives None.
                result = deviceRights.TryGetValue(permission, out var deviceRight) ? deviceRight : FunctionPermissions.None;
            }
            else
            {
                deviceIsMissed = true;
                result = FunctionPermissions.None;
            }

            return result;
        }

        /// <summary>
        /// Performs path the FunctionPermissions enum into a string for display
        /// There is no need for a symmetrical conversion going to the other direction.
        /// </summary>
        public static string AccessLevelToString(this PermissionTypes perm, FunctionPermissions accessLevel)
        {
            if (accessLevel == FunctionPermissions.None)
            {
                return "None";
            }

            // Relies on the flags enum's ToString text, for example "Create, Read, Update" becomes
            // "Create, Read, Modify"; renaming enum members changes the output.
            string result = accessLevel.ToString().Replace("Update", "Modify");
            if (perm == PermissionTypes.Devices)
            {
                // "Create, " is removed only when followed by another flag, so a lone Create stays
                // as "Create".
                result = result.Replace("Create, ", string.Empty)
                               .Replace("Delete", "Unenroll/Delete");
            }
            else if (perm == PermissionTypes.NewDevices)
            {
                // Runs after Update has become Modify, so Update shows as "Reject" for new
                // devices.
                result = result.Replace("Create", "Approve")
                               .Replace("Modify", "Reject");
            }

            return result;
        }

        /// <summary>
        /// Permission sets
        /// </summary>
        public static readonly IReadOnlyList<PermissionTypes> DeviceActionPermissions
            = new PermissionTypes[]
              {
                  PermissionTypes.DeviceActionNormal,
                  PermissionTypes.DeviceActionCheckIn,
                  PermissionTypes.DeviceActionProducesDataFile,
                  PermissionTypes.DeviceActionDownloadFile,
                  PermissionTypes.DeviceActionApplyConfiguration,
                  PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew,
              };

        /// <summary>
        /// Any of these types is meant for CheckPermissions, which passes if one of them matches.
        /// </summary>
        public static readonly IReadOnlyList<PermissionTypes> RuleRelatedPermissions
            = new PermissionTypes[]
              {
                  PermissionTypes.AutomationRules,
                  PermissionTypes.ActionRules,
                  PermissionTypes.DataCollectionRules,
                  PermissionTypes.EnrollmentRules,
                  PermissionTypes.ComplianceRules,
              };

        /// <summary>
        /// Permission sets
        /// </summary>
        public static readonly IReadOnlyList<PermissionTypes> CreateXsightIncidentActionPermissionsSet
            = new PermissionTypes[]
              {
                  PermissionTypes.Assist,
              };

        /// <summary>
        /// Single-entry set so the action can use the same list-based CheckPermissions call.
        /// </summary>
        public static readonly IReadOnlyList<PermissionTypes> AddDeviceToGroupActionPermissionsSet
            = new PermissionTypes[]
              {
                  PermissionTypes.Groups,
              };

        public static readonly IReadOnlyList<PermissionTypes> EnrollActionPermissionsSet
            = new PermissionTypes[]
              {
                  PermissionTypes.Devices,
              };
    }
}
