/*
 * Covers four areas of security data: role and API-client permission lookups, keeping externally
 * sourced users and groups in sync, removing deleted property names from stored user preferences,
 * and bulk-stamping users whose effective roles changed. Every method works on the caller's
 * ApplicationDbContext, and the write methods call SaveChangesAsync themselves, so the caller does
 * not need to save afterwards. The external upserts find a row by its external identity, create it
 * if missing, refresh its mutable fields, save, and then detach it. The preference cleanup parses
 * each stored JSON value according to its preference name, removes matching entries, and saves
 * once at the end.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    public partial class SecurityDatabaseService : ISecurityDatabaseService
    {
        /// <summary>
        /// Runs the three queries one after another on the same context, because a single DbContext
        /// cannot run concurrent operations. An unknown role id yields three empty lists.
        /// </summary>
        public async Task<(IReadOnlyList<RolePermission> Permissions, IReadOnlyList<int> DeviceGroupIds, IReadOnlyList<int> DeviceTypeIds)> GetPermissionsByRoleIdAsync(ApplicationDbContext context, int roleId)
        {
            var rolePermissions = await context.RolePermissions.Where(x => x.RoleId == roleId).ToListAsync().ConfigureAwait(false);
            var roleDeviceGroup = await context.SecurityRoleDeviceGroups.Where(x => x.SecurityRoleId == roleId).Select(x => x.DeviceGroupId).ToListAsync().ConfigureAwait(false);
            var roleDeviceTypes = await context.SecurityRoleDeviceTypes.Where(x => x.SecurityRoleId == roleId).Select(x => x.DeviceTypeId).ToListAsync().ConfigureAwait(false);
            return (rolePermissions, roleDeviceGroup, roleDeviceTypes);
        }

        /// <summary>
        /// Creates or updates one ApiClientPermission per view, keyed by client id and permission
        /// type. All additions and changes are committed by the single SaveChangesAsync after the
        /// loop.
        /// </summary>
        public async Task SetPermissionsForApiClientAsync(ApplicationDbContext context,
            int apiClientId,
            List<PermissionView> permissionViews)
        {
            foreach (var permissionView in permissionViews)
            {
                var apiClientPermission = await context.ApiClientPermissions
                    .FirstOrDefaultAsync(x => x.ApiClientId == apiClientId && x.PermissionType == permissionView.PermissionType)
                    .ConfigureAwait(false);
                // No stored row exists for this permission type yet, so a new one is added; the
                // access level below applies in both branches.
                if (apiClientPermission is null)
                {
                    apiClientPermission = new ApiClientPermission
                    {
                        ApiClientId = apiClientId,
                        PermissionType = permissionView.PermissionType
                    };
                    context.ApiClientPermissions.Add(apiClientPermission);
                }
                apiClientPermission.AccessLevel = permissionView.Access;
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns an empty dictionary when the client has no permissions. ToDictionaryAsync throws
        /// if two rows for the client share a permission type.
        /// </summary>
        public async Task<Dictionary<PermissionTypes, FunctionPermissions>> GetPermissionsByApiClientIdAsync(ApplicationDbContext context, string clientId)
        {
            return await context.ApiClientPermissions
                .Where(x => x.ApiClient.ClientId == clientId).ToDictionaryAsync(x => x.PermissionType, x => x.AccessLevel).ConfigureAwait(false);
        }

        /// <summary>
        /// A group is identified by ExternalId, Source (stored as the enum's name string) and LDAP
        /// connection id. The identity fields are written only on creation, while Name is refreshed
        /// on every call.
        /// </summary>
        public async Task<SecurityGroup> UpsertExternalGroupAsync(ApplicationDbContext context, SecurityGroup externalGroup)
        {
            var group = await context.SecurityGroups.FirstOrDefaultAsync(x => x.ExternalId == externalGroup.ExternalId
                                    && x.Source == externalGroup.Source.ToString() && x.LdapConnectionConfigurationId == externalGroup.LdapConnectionConfigurationId);

            if (group is null)
            {
                group = new SecurityGroup();
                group.ExternalId = externalGroup.ExternalId;
                group.DomainName = externalGroup.DomainName;
                group.Source = externalGroup.Source.ToString();
                group.LdapConnectionConfigurationId = externalGroup.LdapConnectionConfigurationId;
                context.SecurityGroups.Add(group);
            }
            group.Name = externalGroup.Name;

            await context.SaveChangesAsync();

            // After the save the group is detached, so later edits to the returned object are not
            // picked up by further SaveChanges calls on this context.
            context.Entry(group).State = EntityState.Detached;
            return group;
        }

        public async Task<SecurityUser> UpsertExternalUserAsync(ApplicationDbContext context, SecurityUser externalUser)
        {
            // Only enabled users match. A disabled user with the same identity is therefore not
            // reused, and a new enabled row is created instead.
            var user = await context.SecurityUsers
                .FirstOrDefaultAsync(x => x.IsEnabled == true && x.Source == externalUser.Source && x.LdapConnectionConfigurationId == externalUser.LdapConnectionConfigurationId && x.ExternalId == externalUser.ExternalId);

            if (user is null)
            {
                user = new SecurityUser();
                user.IsEnabled = true;
                user.LdapConnectionConfigurationId = externalUser.LdapConnectionConfigurationId;
                user.ExternalId = externalUser.ExternalId;
                context.SecurityUsers.Add(user);
            }
            // These profile fields are overwritten from the external record on every call, whether
            // the user was found or just created.
            user.UserName = externalUser.UserName;
            user.Source = externalUser.Source;
            user.Email = externalUser.Email;
            user.FullName = externalUser.FullName;
            user.DomainName = externalUser.DomainName;

            await context.SaveChangesAsync();

            // Detached for the same reason as in UpsertExternalGroupAsync, so the returned user is
            // no longer tracked.
            context.Entry(user).State = EntityState.Detached;

            return user;
        }

        /// <summary>
        /// Each filter is applied only when it has a value, so passing null for both returns every
        /// group. Source is matched against the enum's name string.
        /// </summary>
        public async Task<List<SecurityGroup>> GetExternalGroupAsync(ApplicationDbContext context, IDPSource? source, int? connectionId)
        {
            IQueryable<SecurityGroup> query = context.SecurityGroups.AsNoTracking().AsQueryable();
            if (source.HasValue)
            {
                query = query.Where(x => x.Source == source.Value.ToString());

            }
            if (connectionId.HasValue)
            {
                query = query.Where(x => x.LdapConnectionConfigurationId == connectionId.Value);
            }

            return await query.ToListAsync();
        }

        /// <summary>
        /// Filters combine with AND. With onlyActive false and both filters null, every user row is
        /// returned, disabled ones included.
        /// </summary>
        public async Task<List<SecurityUser>> GetExternalUsersAsync(
            ApplicationDbContext context,
            bool onlyActive,
            IDPSource? source,
            int? connectionId)
        {
            IQueryable<SecurityUser> query = context.SecurityUsers.AsNoTracking().AsQueryable();

            if (onlyActive)
            {
                query = query.Where(x => x.IsEnabled == true);
            }

            if (source.HasValue)
            {
                query = query.Where(x => x.Source == source.Value.ToString());

            }
            if (connectionId.HasValue)
            {
                query = query.Where(x => x.LdapConnectionConfigurationId == connectionId.Value);
            }

            return await query.ToListAsync();
        }

        /// <summary>
        /// Matches any chartInputs preference whose raw stored text contains one of the names as a
        /// substring. For example, the name "temp" also matches a chart that uses "temperature".
        /// Returns true on the first such row.
        /// </summary>
        public async Task<bool> CheckIfPropertiesUsedInChartsAsync(ApplicationDbContext context, List<string> propertyNames)
        {
            var preference =
                await context.UserPreferences.Where(c => c.PropertyName.Equals("chartInputs")
                && propertyNames.Any(propertyName => c.PropertyValue.Contains(propertyName))
                ).FirstOrDefaultAsync();

            if (preference is null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads every preference into memory with tracking on, and handles three JSON shapes by
        /// preference name. chartInputs is an array of objects keyed by statePropertyId;
        /// favoriteActionIds is an array of plain values; selectedColumnsDeviceGrid is an object
        /// whose "sets" each hold a "columns" array of objects keyed by id.
        /// </summary>
        public async Task DeletePropertiesFromPreferencesAsync(ApplicationDbContext context,
            List<string> propertyNames)
        {
            var preferences = await context.UserPreferences.ToListAsync();
            foreach (var preference in preferences)
            {
                List<JsonNode> selectedJsonNodes = null;
                try
                {
                    if (preference.PropertyName.Equals("chartInputs"))
                    {
                        var jsonArray = JsonNode.Parse(preference.PropertyValue) as JsonArray;
                        // Matches are copied into a list before removal, because removing nodes
                        // while enumerating the array would change the collection being
                        // enumerated.
                        selectedJsonNodes = jsonArray
                        .Where(obj => propertyNames.Any(propertyName => obj["statePropertyId"]?.ToString() == propertyName)).ToList();
                        if (!selectedJsonNodes.IsNullOrEmpty())
                        {
                            selectedJsonNodes.ForEach(node => node.Remove());

                            // PropertyValue is reassigned only when something was removed, so
                            // unchanged preferences are not marked as modified.
                            preference.PropertyValue = jsonArray.ToJsonString(JsonSerializerOptions);
                        }
                    }

                    if (preference.PropertyName.Equals("favoriteActionIds"))
                    {
                        var jsonArray = JsonNode.Parse(preference.PropertyValue) as JsonArray;
                        selectedJsonNodes = jsonArray
                        .Where(obj => propertyNames.Any(propertyName => obj.ToString() == propertyName)).ToList();
                        if (!selectedJsonNodes.IsNullOrEmpty())
                        {
                            selectedJsonNodes.ForEach(node => node.Remove());

                            preference.PropertyValue = jsonArray.ToJsonString(JsonSerializerOptions);
                        }
                    }

                    if (preference.PropertyName.Equals("selectedColumnsDeviceGrid"))
                    {
                        var jsonObject = JsonNode.Parse(preference.PropertyValue);

                        // Flattens the columns of every set into one list. Each node keeps its
                        // parent array, so Remove below deletes it from the set it came from
                        // inside jsonObject.
                        var columns = (jsonObject["sets"] as JsonArray).ToList()
                            .SelectMany(set => set["columns"] as JsonArray).ToList();

                        selectedJsonNodes = columns.Where(c => propertyNames.Any(propertyName => c["id"]?.ToString() == propertyName)).ToList();
                        if (!selectedJsonNodes.IsNullOrEmpty())
                        {
                            selectedJsonNodes.ForEach(node => node.Remove());

                            preference.PropertyValue = jsonObject.ToJsonString(JsonSerializerOptions);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Malformed JSON or a missing "sets" or "columns" entry lands here. Only this
                    // preference is skipped and the loop moves on to the rest.
                    Log.Error(ex, "Error occurred while parsing UserPreference {PreferencePropertyName}", preference.PropertyName);
                    continue;
                }
            }

            // One save commits every rewritten preference together.
            await context.SaveChangesAsync();
        }

        public async Task<int> UpdateLastEffectiveRoleListChangeByUserId(ApplicationDbContext context, IReadOnlyList<int> userIds)
        {
            // An empty list returns 0 without sending a query.
            if (userIds.Count < 1)
            {
                return 0;
            }

            // ExecuteUpdateAsync runs a single bulk UPDATE in the database, bypassing the change
            // tracker, and returns the number of affected rows. Any SecurityUser entities already
            // tracked by this context keep their old LastEffectiveRoleListChange value.
            return await context.SecurityUsers
                        .Where(x => userIds.Contains(x.Id))
                        .ExecuteUpdateAsync(s => s.SetProperty(e => e.LastEffectiveRoleListChange, DateTimeOffset.UtcNow));
        }
    }
}
