using Asp.Versioning;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Email;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;
using Dratavo.Connect.SemanticEngine.Parser;
using Dratavo.Utilities.Extensions;
using System.Reflection;
using System.Security.Cryptography;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.Services.Database;
using UnauthorizedAccessException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;
using Array = System.Array;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// SecurityService implementations.
/// </summary>
public class SecurityService : ISecurityService
{
    /// <summary> The no username template </summary>
    public const string NoUserNameTemplate = "None_Provided";

    /// <summary>
    /// A static logger tied to the declaring type through reflection, so every entry carries this
    /// class as its source context. It is shared by all instances.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Initializes a new instance of the <see cref="SecurityService" /> class.
    /// </summary>
    /// <param name="securityDatabaseService"></param>
    /// <param name="settingsDatabaseService"></param>
    /// <param name="auditLoggingService"></param>
    /// <param name="ldapService"></param>
    /// <param name="browserNotificationService"></param>
    /// <param name="cacheManager"></param>
    /// <param name="oAuthApiService"></param>
    /// <param name="executionContextService"></param>
    /// <param name="passwordHashingService"></param>
    public SecurityService(ISecurityDatabaseService securityDatabaseService,
        ISettingsDatabaseService settingsDatabaseService,
        IAuditLoggingService auditLoggingService,
        ILdapService ldapService,
        IBrowserNotificationService browserNotificationService,
        ICacheManager cacheManager, IOAuthApiService oAuthApiService, IExecutionContextService executionContextService, IPasswordHashingService passwordHashingService)
    {
        // Only the constructor-injected services are stored here. GraphProvider and
        // SettingsService stay null until Init supplies them.
        SecurityDatabaseService = securityDatabaseService;
        SettingsDatabaseService = settingsDatabaseService;
        AuditLoggingService = auditLoggingService;
        LdapService = ldapService;
        BrowserNotificationService = browserNotificationService;
        CacheManager = cacheManager;
        OAuthApiService = oAuthApiService;
        ExecutionContextService = executionContextService;
        PasswordHashingService = passwordHashingService;
    }

    private ISecurityDatabaseService SecurityDatabaseService { get; }
    private ISettingsDatabaseService SettingsDatabaseService { get; }
    private IAuditLoggingService AuditLoggingService { get; }
    private ILdapService LdapService { get; }
    private IBrowserNotificationService BrowserNotificationService { get; }
    private ICacheManager CacheManager { get; }
    /// <summary>
    /// These two properties have setters because Init assigns them after construction. Code that
    /// reads them checks for null and throws a NullReferenceException with an explanatory message.
    /// </summary>
    private IGraphProvider GraphProvider { get; set; }
    private ISettingsService SettingsService { get; set; }
    private IOAuthApiService OAuthApiService { get; set; }
    private IExecutionContextService ExecutionContextService { get; }
    private IPasswordHashingService PasswordHashingService { get; }

    /// <inheritdoc/>
    public void Init(ISettingsService settingsService, IGraphProvider graphProvider)
    {
        // There is no guard here, so a second call to Init replaces both references.
        SettingsService = settingsService;
        GraphProvider = graphProvider;
    }

    /// <summary>
    /// Returns all available permissions for set of given roles
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="roleNames">Collection of role names</param>
    /// <returns></returns>
    public PermissionAccessMappings GetAllPermissionAccessMappingsForRoles(ApplicationDbContext context, IList<string> roleNames)
    {
        // Builds one access value per permission type by OR-ing the flags of every role that has
        // that type. For example, Read on a type from one role and Update from another gives
        // Read|Update for that type.
        var permissionDict = new Dictionary<PermissionTypes, FunctionPermissions>();
        // The groups are materialised because they are enumerated twice: once for the merge loop
        // and again in the multi-role check below.
        var rolePermissionGroups = SecurityDatabaseService.GetPermissionsByRoleNames(context, roleNames).ToList();
        foreach (var permissionGroup in rolePermissionGroups)
        {
            var permissionType = permissionGroup.Key;
            var accessLevel = FunctionPermissions.None;
            foreach (var rolePermission in permissionGroup)
            {
                accessLevel |= rolePermission.AccessLevel;
            }

            permissionDict[permissionType] = accessLevel;
        }

        //In case there are multiple roles which have equal permissions,
        //we would like to apply maximum acl among those roles to all other roles as well
        bool heatMapDeviceGroupsEmpty = roleNames is { Count: > 1 };
        // Both heatmap flags start true only when more than one role name is given. With null,
        // zero or one role they start false and the loop below never runs, so a single role never
        // reports an empty group or type restriction.
        bool heatMapDeviceTypesEmpty = roleNames is { Count: > 1 };
        if (roleNames is { Count: > 1 })
        {
            // The groups are keyed by permission type. Flattening and regrouping them by RoleId
            // lets each role be judged on its own permissions instead of on the merged result.
            var rpFromAllRolesFromRoleNames = rolePermissionGroups.SelectMany(g => g);
            var rolePermissionsGroupedByRoleName = rpFromAllRolesFromRoleNames.GroupBy(p => p.RoleId);
            foreach (var rolePermissions in rolePermissionsGroupedByRoleName)
            {
                // Starts true and becomes false as soon as one device action permission in this
                // role lacks Read. A device action permission that has no row for this role does
                // not lower the value.
                var hasAccessToAllDevices = true;
                var hasHeatmapDeviceGroupsReadPermission = false;
                var hasHeatmapDeviceTypesReadPermission = false;
                foreach (var permission in rolePermissions)
                {
                    if (PermissionTypesHelper.DeviceActionPermissions.Contains(permission.PermissionType)
                        && !FunctionPermissionsHelper.CanRead(permission.AccessLevel))
                    {
                        hasAccessToAllDevices = false;
                    }

                    if (permission.PermissionType == PermissionTypes.AccessToAllDeviceGroups)
                    {
                        hasHeatmapDeviceGroupsReadPermission = FunctionPermissionsHelper.CanRead(permission.AccessLevel);
                    }
                    if (permission.PermissionType == PermissionTypes.AccessToAllDeviceTypes)
                    {
                        hasHeatmapDeviceTypesReadPermission = FunctionPermissionsHelper.CanRead(permission.AccessLevel);
                    }
                }

                // A user cannot use the heatmap with multiple roles where the group (or deviceType) restriction is only on one role.
                // The user must have access to all the groups (or deviceTypes) with at least one of the roles.
                if ((hasHeatmapDeviceGroupsReadPermission && hasAccessToAllDevices))
                {
                    // A single role is enough to clear the flag. For example, with two roles where
                    // role A can read AccessToAllDeviceGroups and every device action row it
                    // holds, and role B is restricted, the groups flag ends false. If neither role
                    // qualifies, it stays true.
                    heatMapDeviceGroupsEmpty = false;
                }

                if ((hasHeatmapDeviceGroupsReadPermission && hasHeatmapDeviceTypesReadPermission))
                {
                    // The types flag is cleared only by a role that can read both
                    // AccessToAllDeviceGroups and AccessToAllDeviceTypes. A role that can read
                    // only one of them leaves it set.
                    heatMapDeviceTypesEmpty = false;
                }
            }
        }

        return new PermissionAccessMappings(permissionDict, heatMapDeviceGroupsEmpty, heatMapDeviceTypesEmpty);
    }

    /// <summary>
    /// CreateRole
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="name">The role's name</param>
    /// <param name="rolePermissions">collection of permission views</param>
    /// <returns>Returns the created role</returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    public async Task<UserRoleView> CreateRole(ApplicationDbContext context, string name, RolePermissionsView rolePermissions)
    {
        // Rejects both a null view and a view with a null Permissions list before any database
        // work, so later code can enumerate Permissions without checks.
        if (rolePermissions?.Permissions == null)
        {
            throw new InvalidArgumentException(ErrorCode.RoleNullPermissions, nameof(rolePermissions));
        }

        // Name uniqueness is checked through the same GetRoles filter that callers use for lookups
        // by name. A match stops creation with RoleCreationNameExistsError.
        var roleExists = SecurityDatabaseService.GetRoles(context, name).Any();
        if (roleExists)
        {
            throw new InvalidArgumentException(ErrorCode.RoleCreationNameExistsError, nameof(name), $"Role {name} already exist.");
        }

        var now = DateTimeOffset.UtcNow;
        // A new role gets a fresh GUID as external id, one timestamp for both Created and
        // LastModified, and FixedPermissions false. That last value is what lets UpdateRole and
        // DeleteRole act on it later.
        var newRole = await SecurityDatabaseService.CreateRole(context, new SecurityRole
        {
            Name = name,
            ExternalId = Guid.NewGuid().ToString(),
            Created = now,
            LastModified = now,
            FixedPermissions = false
        });
        // Must run after the role is created because each permission row needs newRole.Id.
        // AddPermissions also normalises rolePermissions in place, so the Permissions in the
        // returned view are the adjusted list, not the raw input.
        AddPermissions(context, rolePermissions, newRole);
        // Device group and device type assignments are written after the permissions. In
        // CreateRole the values these calls return are not used.
        await SecurityDatabaseService.UpdateRoleDeviceGroupsAsync(context, newRole.Id, rolePermissions.DeviceGroupIds)
            .ConfigureAwait(false);
        await SecurityDatabaseService.UpdateRoleDeviceTypesAsync(context, newRole.Id, rolePermissions.DeviceTypeIds)
            .ConfigureAwait(false);

        AuditLoggingService.SecurityRoleCreated(newRole.Id, newRole);

        // A newly created role cannot have users yet, so UserCount is fixed at 0 instead of being
        // counted.
        return new UserRoleView
        {
            Id = newRole.Id,
            Name = newRole.Name,
            Permissions = rolePermissions.Permissions,
            UserCount = 0,
            FixedPermissions = newRole.FixedPermissions
        };
    }

    /// <summary>
    /// UpdateRole
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="roleId">The role identifier</param>
    /// <param name="rolePermissions">Collection of permissions</param>
    /// <param name="userId">The calling user's identifier</param>
    /// <returns>Returns the modified role</returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    /// <exception cref="EntityNotFoundException">EntityNotFoundException</exception>
    /// <exception cref="UnauthorizedAccessException">UnauthorizedAccessException</exception>
    public async Task<UserRoleView> UpdateRole(ApplicationDbContext context, int roleId, RolePermissionsView rolePermissions, int userId)
    {
        // The same null check as CreateRole. It runs before the role is looked up, so a bad
        // payload is reported ahead of a missing role.
        if (rolePermissions?.Permissions == null)
        {
            throw new InvalidArgumentException(ErrorCode.RoleNullPermissions, nameof(rolePermissions));
        }

        var role = SecurityDatabaseService.GetRoleById(context, roleId);
        if (role == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundRole, roleId, $"Role with id {roleId} does not exist.");
        }

        // Roles with FixedPermissions cannot be edited through this path; the method stops before
        // touching permissions or groups.
        if (role.FixedPermissions)
        {
            throw new UnauthorizedAccessException(ErrorCode.RoleFixedPermissionsUpdateError, $"Role {role.Name} cannot be updated.");
        }

        // check groups access
        var hasAccessToAllGroups = await CheckIfUserHasAccessToAllGroupsAsync(context, userId);
        // An empty, non-null DeviceGroupIds list makes EnsurePermissionsAreConsistent grant full
        // access on AccessToAllDeviceGroups. So only a caller with at least one role that can read
        // all device groups may save one. A null list skips this check.
        if (rolePermissions.DeviceGroupIds != null && rolePermissions.DeviceGroupIds.Count == 0 && !hasAccessToAllGroups)
        {
            throw new UnauthorizedAccessException(
                ErrorCode.UpdateRoleUpdateAllDeviceGroupsPermissionDenied,
                $"Cannot update groups for Role {role.Name} as user does not have access to all device groups.");
        }

        // The old permissions and device assignments are read before anything is deleted, so the
        // audit entries below can show a before/after comparison.
        var oldRolePermissions = await SecurityDatabaseService.GetPermissionsByRoleIdAsync(context, roleId)
            .ConfigureAwait(false);

        //Remove all permissions first
        await SecurityDatabaseService.DeletePermissionsByRoleId(context, roleId).ConfigureAwait(false);

        // The role's previous permission rows were deleted just above. This call inserts the
        // complete normalised set again and returns it for the audit log.
        var addedRolePermissions = AddPermissions(context, rolePermissions, role);
        // UpdateRoleDeviceGroupsAsync returns the group ids the role held before the update. They
        // are turned into names for the audit entry.
        var oldGroupIds = await SecurityDatabaseService.UpdateRoleDeviceGroupsAsync(context, roleId, rolePermissions.DeviceGroupIds).ConfigureAwait(false);
        await SecurityDatabaseService.UpdateRoleDeviceTypesAsync(context, roleId, rolePermissions.DeviceTypeIds).ConfigureAwait(false);

        await SecurityDatabaseService.UpdateRoleLastModifiedAsync(context, role, DateTimeOffset.UtcNow);
        var userCount = SecurityDatabaseService.CountUsersWithRole(context, role.Id);

        // Group names for the audit entries come from the device group cache, not from the
        // database. A null DeviceGroupIds list gives an empty list of new names.
        var oldGroupNames = CacheManager.GetCacheManagerDeviceGroup().GetGroupsByIds(oldGroupIds).Select(x => x.GroupName).ToList();
        var newGroupNames = rolePermissions.DeviceGroupIds != null
            ? CacheManager.GetCacheManagerDeviceGroup().GetGroupsByIds(rolePermissions.DeviceGroupIds).Select(x => x.GroupName).ToList()
            : new List<string>();

        AuditLoggingService.SecurityRolePermissionUpdated(roleId, addedRolePermissions, oldRolePermissions.Permissions,
            role.Name, newGroupNames);
        AuditLoggingService.SecurityRoleDeviceGroupsUpdated(roleId, rolePermissions.DeviceGroupIds, oldRolePermissions.DeviceGroupIds, role.Name,
            newGroupNames, oldGroupNames);
        AuditLoggingService.SecurityRoleDeviceTypesUpdated(roleId, rolePermissions.DeviceTypeIds, oldRolePermissions.DeviceTypeIds, role.Name);

        // Every user holding the role is logged off, because their permissions have changed. If
        // the role is the configured default role, users with no role at all also receive it, so
        // they are added. Distinct stops a user from being listed twice.
        var affectedUsers = await SecurityDatabaseService.GetUserIdsByRoleId(context, role.Id);
        var defaultRoleId = SettingsDatabaseService.FindSettingByName<DefaultRoleConfig>(context,
            "DefaultRoleConfig").DefaultRoleId;
        if (defaultRoleId == roleId)
        {
            var usersWithoutRoles = await SecurityDatabaseService.GetUserIdsWithoutRoles(context);
            if (usersWithoutRoles.Count > 0)
            {
                affectedUsers = affectedUsers.Concat(usersWithoutRoles).Distinct().ToList();
            }
        }

        if (affectedUsers.Count > 0)
        {
            // The logoff request carries a message key that the browser side presumably resolves
            // into the shown explanation; it is sent only when at least one user is affected.
            BrowserNotificationService.SendLogoffUsersRequest(affectedUsers, "common_permission_change_forced_logout_explanation");
        }

        return new UserRoleView
        {
            Id = role.Id,
            Name = role.Name,
            Permissions = rolePermissions.Permissions,
            UserCount = userCount,
            FixedPermissions = role.FixedPermissions
        };
    }

    /// <summary>
    /// Returns true if any role assigned to the user grants Read on AccessToAllDeviceGroups, and
    /// false when the user has no roles or none of them can read it. UpdateRole uses this to gate
    /// saving an empty device group list.
    /// </summary>
    private async Task<bool> CheckIfUserHasAccessToAllGroupsAsync(ApplicationDbContext context, int userId)
    {
        var userRoles = SecurityDatabaseService.GetRolesByUserId(context, userId);
        var roleIds = userRoles.Select(role => role.Id).ToList();
        var rolePermissions = SecurityDatabaseService.GetPermissionsByRoleIdsAndPermissionType(context, roleIds, PermissionTypes.AccessToAllDeviceGroups);

        foreach (var rolePermission in rolePermissions)
        {
            if (rolePermission.AccessLevel.CanRead())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// DeleteRole
    /// </summary>
    /// <param name="roleId">The role identifier</param>
    /// <param name="dbContext">Database context</param>
    /// <returns></returns>
    /// <exception cref="EntityNotFoundException">EntityNotFoundException</exception>
    /// <exception cref="UnauthorizedAccessException">UnauthorizedAccessException</exception>
    public async Task DeleteRole(int roleId, ApplicationDbContext dbContext)
    {
        // Deletion is refused in order for a missing role, a role with fixed permissions, a role
        // still assigned to users, and a role still assigned to groups. Nothing is removed until
        // all four checks pass.
        var role = SecurityDatabaseService.GetRoleById(dbContext, roleId);
        if (role == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundRole, roleId, $"Role with id {roleId} does not exist.");
        }

        if (role.FixedPermissions)
        {
            throw new UnauthorizedAccessException(ErrorCode.RoleFixedPermissionsDeletionError, $"Role {role.Name} cannot be deleted.");
        }

        var numberOfUsers = SecurityDatabaseService.CountUsersWithRole(dbContext, roleId);
        if (numberOfUsers > 0)
        {
            throw new UnauthorizedAccessException(ErrorCode.RoleDeletionHasUsersAssignedError, $"Role {role.Name} has active users assigned to it, cannot be deleted.");
        }
        var numberOfGroups = SecurityDatabaseService.CountGroupsWithRole(dbContext, roleId);
        if (numberOfGroups > 0)
        {
            throw new UnauthorizedAccessException(ErrorCode.RoleDeletionHasGroupsAssignedError, $"Role {role.Name} has groups assigned to it, cannot be deleted.");
        }

        // Permission rows are deleted before the role row itself, so no permission is left
        // pointing at a deleted role.
        await SecurityDatabaseService.DeletePermissionsByRoleId(dbContext, role.Id);
        await SecurityDatabaseService.DeleteRoleById(dbContext, role.Id);
        AuditLoggingService.SecurityRoleDeleted(roleId, role);
    }

    /// <summary>
    /// RenameRole
    /// </summary>
    /// <param name="roleId">The role identifier</param>
    /// <param name="name">The new name</param>
    /// <param name="context">Database context</param>
    /// <returns></returns>
    /// <exception cref="EntityNotFoundException">EntityNotFoundException</exception>
    public async Task RenameRole(int roleId, string name, ApplicationDbContext context)
    {
        var role = SecurityDatabaseService.GetRoleById(context, roleId);
        if (role == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundRole, roleId, $"Role with id {roleId} does not exist.");
        }

        // The old name is kept so the audit entry can show the rename. The new name is written
        // through the tracked role entity and stored by SaveChangesAsync.
        var oldName = role.Name;
        role.Name = name;
        await context.SaveChangesAsync().ConfigureAwait(false);

        AuditLoggingService.SecurityRoleRenamed(roleId, role.Name, oldName);
    }

    /// <summary>
    /// Retrieves the role(s) from the Management Server
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="roleName">If present, select only one role with the given name</param>
    /// <returns>the role(s), or an empty collection</returns>
    public List<SecurityRole> GetRoles(ApplicationDbContext context, string roleName = null)
    {
        return SecurityDatabaseService.GetRoles(context, roleName).ToList();
    }

    public SecurityRole GetRoleById(ApplicationDbContext context, int roleId)
    {
        return SecurityDatabaseService.GetRoleById(context, roleId);
    }

    public async Task<List<SecurityRole>> GetRolesByExternalIdsAsync(ApplicationDbContext context, string[] externalIds)
    {
        return await SecurityDatabaseService.GetRolesByExternalIdsAsync(context, externalIds);
    }

    private IReadOnlyList<RolePermission> AddPermissions(ApplicationDbContext context, RolePermissionsView rolePermissionsView, SecurityRole role)
    {
        // Normalisation runs first. It sets the AccessToAllDeviceGroups and AccessToAllDeviceTypes
        // entries from the device lists and may append them to the list, and the range checks
        // below then cover those entries as well.
        EnsurePermissionsAreConsistent(rolePermissionsView);

        // Converts roles to list of query objects to insert

        // Max possible permissions accounting for bits
        var maxPossiblePermissions = 0;
        // OR-ing every FunctionPermissions value gives the widest valid bit mask. For example, if
        // the flags were 1, 2, 4 and 8, the mask would be 15, and an Access of 16 would be
        // rejected below.
        foreach (var fp in Enum.GetValues(typeof(FunctionPermissions)))
        {
            maxPossiblePermissions |= (int)fp!;
        }

        // Validate that Type and Access are within index
        var maxPermissionTypesIndex = Enum.GetValues(typeof(PermissionTypes)).Cast<int>().Max();
        var minPermissionTypesIndex = Enum.GetValues(typeof(PermissionTypes)).Cast<int>().Min();
        // The list capacity is set from the normalised permission count, so the list does not grow
        // while rows are added.
        var rolePermissionList = new List<RolePermission>(rolePermissionsView.Permissions.Count);
        foreach (var permission in rolePermissionsView.Permissions)
        {
            // An out-of-range type throws before any rows are handed to the database service, so
            // one bad entry rejects the whole set.
            if ((int)permission.PermissionType < minPermissionTypesIndex || (int)permission.PermissionType > maxPermissionTypesIndex)
            {
                throw new InvalidArgumentException(ErrorCode.RoleInvalidPermissionType, nameof(rolePermissionsView));
            }

            // Access is checked only against 0 and the combined mask. With a mask of 15, a value
            // such as 5 (two flags together) passes, while a negative value or 16 fails.
            if ((int)permission.Access < 0 || (int)permission.Access > maxPossiblePermissions)
            {
                throw new InvalidArgumentException(ErrorCode.RoleInvalidPermissionAccessLevel, nameof(rolePermissionsView));
            }

            rolePermissionList.Add(new RolePermission
            {
                AccessLevel = permission.Access,
                PermissionType = permission.PermissionType,
                RoleId = role.Id
            });
        }

        // The rows are handed to the database service in one call. The same list is returned so
        // UpdateRole can pass exactly what was written to the audit log.
        SecurityDatabaseService.AddPermissions(context, rolePermissionList);

        return rolePermissionList;
    }

    /// <summary>
    /// Add a new user
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="inputUser">the user to add</param>
    /// <returns></returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    /// <exception cref="FailedOperationException">FailedOperationException</exception>
    public async Task<UserView> AddUser(ApplicationDbContext context, UserView inputUser)
    {
        if (inputUser == null)
        {
            throw new InvalidArgumentException(ErrorCode.UserNullInputUser, nameof(inputUser));
        }

        // User names longer than 32 characters are rejected here. A null user name passes this
        // test and is then caught by ValidateAddUserInput as null or empty.
        if (inputUser.UserName?.Length > 32)
        {
            throw new InvalidArgumentException(ErrorCode.UserInvalidInputUserUserName, nameof(inputUser), "Username length is too long.");
        }

        // The email is trimmed before validation, so surrounding spaces neither fail the format
        // check nor end up in the stored row.
        inputUser.Email = inputUser.Email?.Trim();
        ValidateAddUserInput(context, inputUser);

        // The password is hashed only after all validation has passed, including the password
        // policy check inside ValidateAddUserInput.
        var securePassword = PasswordHashingService.HashPassword(inputUser.Password);

        var now = DateTimeOffset.UtcNow;
        // Users created here are always Local and must change their password at their first login.
        // They get a new GUID as external id and have no LastLogin or LastPasswordChange yet.
        var insertUser = new SecurityUser
        {
            UserName = inputUser.UserName,
            PasswordHash = securePassword,
            Email = inputUser.Email,
            FullName = inputUser.FullName,
            IsEnabled = inputUser.IsEnabled,
            IsPasswordChangeRequired = true,
            LastLogin = null,
            LastPasswordChange = null,
            Source = IDPSource.Local.ToString(),
            ExternalId = Guid.NewGuid().ToString(),
            Created = now,
            LastModified = now
        };

        var newUser = await SecurityDatabaseService.CreateUser(context, insertUser);
        if (newUser == null)
        {
            throw new FailedOperationException(ErrorCode.UserCreationError);
        }

        // Roles are assigned by name only when RoleNames is given. Without roles, the user may
        // later receive the configured default role through GetUserEffectiveRoles.
        if (inputUser.RoleNames != null)
        {
            await SecurityDatabaseService.AssignRolesToUserAsync(context, insertUser, inputUser.RoleNames);
        }

        AuditLoggingService.UserCreated(newUser.Id, newUser, inputUser.RoleNames);

        return new UserView(newUser, inputUser.RoleNames, null);
    }

    /// <summary>
    /// ADD a new user
    /// </summary>
    /// <param name="context">context Management Server database context</param>
    /// <param name="inputUser">inputUser SecurityUser to add</param>
    /// <returns>a Task to add a new security user</returns>
    public async Task AddSecurityUser(ApplicationDbContext context, SecurityUser inputUser)
    {
        // Saves at once, so EF Core fills in the generated Id. UpsertSecurityUserByIDPId depends
        // on this, because it passes user.Id to AddIdpSessionIndexAsync right afterwards.
        context.SecurityUsers.Add(inputUser);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Anonymizes users
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userIds">Collection of user ids</param>
    /// <returns></returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    /// <exception cref="FailedOperationException">FailedOperationException</exception>
    public async Task AnonymizeUsers(ApplicationDbContext context, int[] userIds)
    {
        if (userIds == null || userIds.Length == 0)
        {
            throw new InvalidArgumentException(ErrorCode.UserNullOrEmptyInputUserIds, nameof(userIds));
        }

        // The literal "anonymous" is passed to the database service together with the ids. The
        // affected users it returns are what the audit entry records.
        var users = await SecurityDatabaseService.AnonymizeUsers(context, userIds.ToList(), "anonymous").ConfigureAwait(false);
        AuditLoggingService.UserAnonymized(userIds, users);
    }

    /// <summary>
    /// DisableUsers
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userIds">Collection of user ids</param>
    /// <returns></returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    /// <exception cref="FailedOperationException">FailedOperationException</exception>
    public async Task DisableUsers(ApplicationDbContext context, int[] userIds)
    {
        if (userIds == null || userIds.Length == 0)
        {
            throw new InvalidArgumentException(ErrorCode.UserNullOrEmptyInputUserIds, nameof(userIds));
        }

        var users = await SecurityDatabaseService.DisableUsers(context, userIds.ToList()).ConfigureAwait(false);
        AuditLoggingService.UsersDisabled(users);

        // The logoff request uses the ids the caller passed in, not the users the database service
        // returned, so ids that matched no user are included too.
        BrowserNotificationService.SendLogoffUsersRequest(userIds, null);
    }

    /// <summary>
    /// Disables a user by external id
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userExternalId">User external id</param>
    /// <param name="source">User maintenance source</param>
    /// <returns>The disabled security user</returns>
    public async Task<SecurityUser> DisableUserByExternalId(ApplicationDbContext context, string userExternalId, IDPSource source)
    {
        var user = await SecurityDatabaseService.DisableUserByExternalId(context, userExternalId, source.ToString()).ConfigureAwait(false);
        // Audit logging and logoff happen only when a user with that external id and source was
        // found and disabled. Otherwise null is returned and nothing else happens.
        if (user != null)
        {
            AuditLoggingService.UsersDisabled(new List<SecurityUser>() { user });
            BrowserNotificationService.SendLogoffUsersRequest(new[] { user.Id }, null);
        }
        return user;
    }

    /// <summary>
    /// Unlock users
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userIds">Collection of user ids</param>
    public async Task UnlockUsersAsync(ApplicationDbContext context, int[] userIds)
    {
        if (userIds == null || userIds.Length == 0)
        {
            throw new InvalidArgumentException(ErrorCode.UserNullOrEmptyInputUserIds, nameof(userIds));
        }

        // Unlocking goes through the database service, and the audit entry gets both the requested
        // ids and the users it returned.
        var users = await SecurityDatabaseService.UnlockUsersAsync(context, userIds.ToList()).ConfigureAwait(false);
        AuditLoggingService.UserUnlocked(userIds, users);
    }

    /// <summary>
    /// GetUsersRoleInfo
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="identity">Filter by identity</param>
    /// <returns>a UsersRoleInfoView object</returns>
    public UsersRoleInfoView GetUsersRoleInfo(ApplicationDbContext context, bool? identity)
    {
        // The identity filter applies only to the total user count. The per-role counts and role
        // list below are not filtered by it.
        var totalUserCount = SecurityDatabaseService.CountUsers(context, identity);

        var info = new UsersRoleInfoView { TotalUserCount = totalUserCount };
        var userPerRole = SecurityDatabaseService.CountUserPerRole(context);
        // Permissions for all roles are loaded once and grouped by role id, then matched to each
        // role in the loop, instead of querying once per role.
        var roleIdRolePermissionsMappings = SecurityDatabaseService.GetAllPermissionsGroupedByRoleId(context).ToList();
        var allRoles = SecurityDatabaseService.GetRoles(context, null);
        info.Roles = allRoles.Select(x => new UserRoleView
        {
            Id = x.Id,
            Name = x.Name,
            FixedPermissions = x.FixedPermissions
        }).ToList();

        var roleIds = info.Roles.Select(r => r.Id).ToList();
        var deviceGroupsPerRoleMapping = SecurityDatabaseService.GetDeviceGroupsUserPerRoles(context, roleIds);
        var deviceTypesPerRoleMapping = SecurityDatabaseService.GetDeviceTypesPerUserRoles(context, roleIds);
        foreach (var role in info.Roles)
        {
            // Roles that no user holds are missing from the count dictionary, so they get 0
            // instead of failing.
            if (!userPerRole.TryGetValue(role.Id, out var countPerRole))
            {
                countPerRole = 0;
            }

            role.UserCount = countPerRole;
            // A role with no permission rows has no group, so FirstOrDefault returns null and
            // Permissions is left null rather than set to an empty list.
            role.Permissions = roleIdRolePermissionsMappings.FirstOrDefault(x => x.Key == role.Id)?.Select(x => new PermissionView
            {
                PermissionType = x.PermissionType,
                Access = x.AccessLevel
            }).ToList();
            // Roles without device group or device type mappings get null, not an empty list.
            role.DeviceGroupIds = deviceGroupsPerRoleMapping.TryGetValue(role.Id, out var groups) ? groups : null;
            role.DeviceTypeIds = deviceTypesPerRoleMapping.TryGetValue(role.Id, out var types) ? types : null;
        }

        return info;
    }

    /// <summary>
    /// GetAllUsers
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="enabled"></param>
    /// <param name="identity"></param>
    /// <param name="roleId">Id of the role to filter the retrieved users.</param>
    /// <param name="query">Filter term</param>
    /// <param name="sort">Column to sort the result by</param>
    /// <param name="direction">Column to sort the result by</param>
    /// <param name="ldapConnectionConfigurationId">Filter by LDAP connection ID</param>
    /// <param name="source">Filter by source</param>
    /// <returns>Collection of users</returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    public async Task<IEnumerable<UserView>> GetAllUsers(ApplicationDbContext context, bool? enabled, bool? identity, int? roleId, string query, string sort, string direction, int? ldapConnectionConfigurationId = null, string source = null)
    {

        // The filtered users are fetched first. The try block below turns any ArgumentException
        // from sorting or mapping into an InvalidSortProperty error.
        var users = SecurityDatabaseService.GetUsers(context, enabled, identity, roleId, query, ldapConnectionConfigurationId, source);

        try
        {
            // "roles" and "groups" are not user properties; they mean sorting by the number of
            // roles or groups. In that case the base order falls back to fullName, and the id list
            // is reordered below.
            var sortByRoles = sort.ToLower().Equals("roles");
            var sortByGroups = sort.ToLower().Equals("groups");
            var sortedUsers = users.OrderByProperty(sortByRoles || sortByGroups ? "fullName" : sort, direction).ToList();
            var sortedUserIds = sortedUsers.Select(x => x.Id).ToList();
            // The last argument passes whether a role filter was given. How it changes the role
            // name lookup is decided inside the database service.
            var userIdRoleMappings = SecurityDatabaseService.GetUserIdRoleNameMappings(context, sortedUserIds, roleId == null);
            var userIdGroupMappings = SecurityDatabaseService.GetUserIdGroupNameMappings(context, sortedUserIds);
            // A copy of the base order is kept, so users with no role or group mapping can still
            // be found and put back into the result.
            var sortedUserIdsFromDb = new List<int>(sortedUserIds);
            if (sortByRoles)
            {
                // The direction is compared case-sensitively with "desc", and any other value
                // sorts ascending. For ids [1,2,3] with roles {1:[a,b], 3:[a]}, descending gives
                // [1,3,2], with unmapped user 2 appended. Ascending gives [2,3,1], with the
                // unmapped user placed first.
                if (direction.Equals("desc"))
                {
                    userIdRoleMappings = userIdRoleMappings.OrderByDescending(mapping => mapping.Value.Count).ToDictionary(mapping => mapping.Key, mapping => mapping.Value);
                    sortedUserIds = userIdRoleMappings.Keys.ToList();
                    var excepted = sortedUserIdsFromDb.Except(sortedUserIds);
                    if (excepted.Any())
                    {
                        sortedUserIds.AddRange(excepted);
                    }
                }
                else
                {
                    // Ascending counterpart: the user with the fewest roles comes first. Users
                    // missing from the mapping are treated as having none and are inserted at the
                    // front.
                    userIdRoleMappings = userIdRoleMappings.OrderBy(mapping => mapping.Value.Count).ToDictionary(mapping => mapping.Key, mapping => mapping.Value);
                    sortedUserIds = userIdRoleMappings.Keys.ToList();
                    var excepted = sortedUserIdsFromDb.Except(sortedUserIds);
                    if (excepted.Any())
                    {
                        sortedUserIds.InsertRange(0, excepted);
                    }
                }
            }

            // Same reordering as for roles, but by the number of groups each user belongs to.
            // Users in no group go last when descending and first when ascending.
            if (sortByGroups)
            {
                if (direction.Equals("desc"))
                {
                    userIdGroupMappings = userIdGroupMappings.OrderByDescending(mapping => mapping.Value.Count).ToDictionary(mapping => mapping.Key, mapping => mapping.Value);
                    sortedUserIds = userIdGroupMappings.Keys.ToList();
                    var excepted = sortedUserIdsFromDb.Except(sortedUserIds);
                    if (excepted.Any())
                    {
                        sortedUserIds.AddRange(excepted);
                    }
                }
                else
                {
                    userIdGroupMappings = userIdGroupMappings.OrderBy(mapping => mapping.Value.Count).ToDictionary(mapping => mapping.Key, mapping => mapping.Value);
                    sortedUserIds = userIdGroupMappings.Keys.ToList();
                    var excepted = sortedUserIdsFromDb.Except(sortedUserIds);
                    if (excepted.Any())
                    {
                        sortedUserIds.InsertRange(0, excepted);
                    }
                }
            }

            // The views are built in sortedUserIds order, which is the database order unless the
            // roles or groups reordering above replaced it.
            return await CreateUserViews(sortedUsers, userIdRoleMappings, userIdGroupMappings, sortedUserIds);
        }
        catch (ArgumentException ex)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, null, "Invalid sort property.", ex);
        }
    }

    /// <summary>
    /// GetUserById
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userId">User id</param>
    /// <returns>User view</returns>
    public async Task<UserView> GetUserByUserId(ApplicationDbContext context, int userId)
    {
        // Throws for an unknown or anonymized user, because GetSecurityUserById is called with its
        // default of throwing.
        var user = await GetSecurityUserById(context, userId);
        // Effective roles can include roles obtained through graph groups and the configured
        // default role, so the returned view may list roles that are not directly assigned.
        var (roles, _) = await GetUserEffectiveRoles(context, user);
        var groups = await SecurityDatabaseService.GetGroupsByUserIdAsync(context, userId).ConfigureAwait(false);

        return new UserView(user, roles.Select(r => r.Name), groups.Select(g => g.Name));
    }

    /// <summary>
    /// Check if a user's permissions are up to date
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userId">User id</param>
    /// <param name="dateTime">Date & time to check '</param>
    /// <returns>True if up to date, false otherwise</returns>
    public async Task<bool> CheckUserPermissionsAreUpToDate(ApplicationDbContext context, int userId, DateTimeOffset dateTime)
    {
        var user = await GetSecurityUserById(context, userId);
        var (effectiveUserRoles, _) = await GetUserEffectiveRoles(context, user);

        return CheckUserPermissionsAreUpToDate(user, effectiveUserRoles, dateTime);
    }

    /// <inheritdoc/>
    public bool CheckUserPermissionsAreUpToDate(SecurityUser user, IReadOnlyList<SecurityRole> effectiveUserRoles, DateTimeOffset dateTime)
    {
        // A user with no effective roles is never reported as up to date, so callers treat their
        // permissions as stale.
        if (effectiveUserRoles.Count < 1)
        {
            return false;
        }

        // The reference time is the later of the newest role LastModified and the user's
        // LastEffectiveRoleListChange. Any change to a role or to the user's role list after the
        // given time makes the result false.
        DateTimeOffset modifiedRoleTime = effectiveUserRoles.Max(x => x.LastModified);
        if (modifiedRoleTime < user.LastEffectiveRoleListChange)
        {
            modifiedRoleTime = user.LastEffectiveRoleListChange;
        }

        // Both sides are cut to whole Unix seconds. A role changed at 10:00:00.700 therefore still
        // counts as up to date for a check time of 10:00:00.200.
        return modifiedRoleTime.ToUnixTimeSeconds() <= dateTime.ToUnixTimeSeconds();
    }

    /// <summary>
    /// Returns the security roles for Identity User (includes IDP and Global Extended Role)
    /// Returns if global IDP role was assigned
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="user">Security user to check.</param>
    /// <returns>(List of user roles, bool indicating global IDP role is assigned).</returns>
    /// <exception cref="NullReferenceException">Null Reference exception.</exception>
    public async Task<(List<SecurityRole>, bool)> GetUserEffectiveRoles(ApplicationDbContext context, SecurityUser user)
    {
        // These are the roles the database service returns for the user id. For users of the other
        // sources, they are the final list before the default role fallback.
        var roles = SecurityDatabaseService.GetRolesByUserId(context, user.Id);
        // Identity users may be given roles through their graph groups. When the graph API is
        // enabled, the list is rebuilt from the group-derived roles plus the direct roles.
        if (user.Source == IDPSource.DRATAVO_Identity.ToString())
        {
            // fetch groups from graph API, look up roles via groups.
            var graphProvider = GraphProvider ?? throw new NullReferenceException("GraphProvider was not initialised during app startup");
            // The provider is initialised on every call, before its IsGraphApiEnabled flag is
            // read.
            await graphProvider.InitializeAsync(context);
            if (graphProvider.IsGraphApiEnabled)
            {
                var groups = await graphProvider.GetUserGroupsByUserIdAsync(user.ExternalId);
                var indirectRoles = await GetRolesByExternalGroupIds(context, IDPSource.DRATAVO_Identity, groups.ToArray());
                var directRoles = await GetDirectSecurityRolesForUser(context, user.Id);

                // Group-derived roles come first. DistinctBy on Id removes a role that arrives
                // both through a group and directly.
                roles = indirectRoles.Concat(directRoles).DistinctBy(x => x.Id).ToList();
            }
        }

        var defaultRoleAssigned = false;
        // The default role is used only as a fallback when no role at all was found. A user with
        // any role never gets it added.
        if (roles.Count == 0)
        {
            var defaultRoleConfig = (SettingsService ?? throw new NullReferenceException("SettingsService was not initialised during app startup"))
                .GetDefaultRoleConfigView(context);
            // The flag turns true whenever a default role id is configured, even if that role row
            // is then not found and nothing is added to the list.
            if (defaultRoleConfig != null && defaultRoleConfig.DefaultRoleId != null)
            {
                defaultRoleAssigned = true;
                var defaultRoleId = defaultRoleConfig.DefaultRoleId.Value;
                // If the configured default role id has no row, GetRoleById can return null, and
                // then no role is added to the list.
                var role = GetRoleById(context, defaultRoleId);
                if (role != null)
                {
                    roles.Add(role);
                }
            }
        }

        return (roles, defaultRoleAssigned);
    }

    /// <summary>
    /// TryAuthenticateUser
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userNameOriginal">Input string from client</param>
    /// <param name="password">User's password</param>
    /// <returns>True if user's login was authenticated successfully</returns>
    public async Task<(bool, bool, SecurityUser)> AuthenticateLocalUserAsync(ApplicationDbContext context, string userNameOriginal, string password)
    {
        // Returns (success, isLastAttemptBeforeLockout, user copy). A user name that cannot be
        // parsed fails at once and touches no counters.
        if (!TryParseUserName(userNameOriginal, out var userName, out var parsedDomain))
        {
            Log.Warning("Could not parse username. Input is: " + userNameOriginal);
            return (false, false, null);
        }
        // The candidates are enabled users with exactly this user name, further narrowed by domain
        // when one was parsed.
        var potentialUsers = await GetPotentialUsersForLoginAsync(context, userName, parsedDomain);
        var activeLdapConnection = await LdapService.ConfigurationManager.GetAsync(context);

        // user not found in db and no active ldap connection exists - no need to authenticate
        if (!potentialUsers.Any() && activeLdapConnection == null)
        {
            // With no candidate and no active LDAP configuration there is nothing to check the
            // password against, so the method fails without touching any counter.
            return (false, false, null);
        }

        // Several matches are only logged. AuthenticateBestCandidateLdapOrLocalAsync then tries
        // the local ones in turn.
        if (potentialUsers.Count > 1)
        {
            // since if domain is missing, conditional where for users does include a where statement on users active state
            // there might be a local and a disabled ldap user with identical credentials in DB, we want to try both
            Log.Warning("Multiple local users with same username {UserName}: ids = {ToCommaSeparated}", userName, potentialUsers.Select(x => x.Id).ToCommaSeparated());
        }

        // Returns the user whose password matched, or the local user that failed to match, or the
        // LDAP result. A null user means no account could be held responsible for the attempt.
        var (isSuccessfulLogin, user) = await AuthenticateBestCandidateLdapOrLocalAsync(context, activeLdapConnection, potentialUsers, userName, parsedDomain, password);
        // With no matching user, no failed-attempt counter can be raised, so the method returns a
        // plain failure.
        if (user == null)
        {
            return (false, false, null);
        }
        var now = DateTimeOffset.UtcNow;

        // A locked account fails even with a correct password. A null LockedOutUntil counts as
        // locked with no end. Authentication has already run at this point, so a rehash may have
        // been saved, but the failure counter is not raised.
        if (user.IsLockedOut && (user.LockedOutUntil is null || user.LockedOutUntil > now))
        {
            return (false, false, Clone(user));
        }

        // A successful login clears the lockout state and the failure count and saves them before
        // the copy is returned.
        if (isSuccessfulLogin)
        {
            user.IsLockedOut = false;
            user.FailedLoginAttempts = 0;
            user.LockedOutUntil = null;
            await context.SaveChangesAsync().ConfigureAwait(false);

            return (true, false, Clone(user));
        }

        // Raises or resets the failure counter and may lock the account. The returned flag marks
        // the attempt that reached the allowed limit.
        var (isLastAttempt, autoResetLockoutAfterMinutes) = HandleMaxLoginAttemptsAndLockout(context, user, now);
        Log.Warning("{UserFailedLoginAttempts} consecutive failed login attempts with username = '{UserName}'. User locked out = {UserIsLockedOut}. Locked until = {NA}"
            , user.FailedLoginAttempts, userName, user.IsLockedOut, user.LockedOutUntil?.ToString() ?? "N/A");

        AuditLoggingService.UserLogin(user.Id, null, false, user.FailedLoginAttempts, user.IsLockedOut, autoResetLockoutAfterMinutes);
        // This single save stores the counter and lockout changes made by
        // HandleMaxLoginAttemptsAndLockout.
        await context.SaveChangesAsync().ConfigureAwait(false);

        return (false, isLastAttempt, Clone(user));
    }

    /// <summary>
    /// TryParse input string to get domain name, user name
    /// </summary>
    /// <param name="input">Input string from client</param>
    /// <param name="username">Out parameter: username</param>
    /// <param name="domain">Out parameter: domain</param>
    /// <returns>True if input was successfully parsed.</returns>
    public static bool TryParseUserName(string input, out string username, out string domain)
    {
        // Both outputs are set to null first, so a false result always leaves them null.
        username = null;
        domain = null;

        // Rejects null or blank input, and input made only of backslashes and whitespace, such as
        // "\\". Splitting that would leave no parts.
        if (string.IsNullOrWhiteSpace(input)
            || string.IsNullOrWhiteSpace(input.Replace("\\", string.Empty)))
        {
            return false;
        }

        // try to split into domain|username by token: \
        var parts = input.Trim().Split(['\\'], StringSplitOptions.RemoveEmptyEntries);

        // Splitting on backslash drops empty entries. "alice" and "\alice" both give user alice
        // with no domain, while "corp\alice" gives domain corp and user alice. Only the whole
        // input is trimmed, so "corp\ alice" keeps the leading space in the user name.
        if (parts.Length == 1)
        {
            username = parts[0];
            return true;
        }

        // For "a\b\c" the domain is a, the user name is b, and c is dropped after a warning.
        if (parts.Length > 2)
        {
            Log.Warning("Username contains more than 2 parts separated by backslash. Taking the first 2");
        }

        domain = parts[0];
        username = parts[1];
        return true;
    }

    private async Task<List<SecurityUser>> GetPotentialUsersForLoginAsync(ApplicationDbContext context, string userName, string domain)
    {
        // An empty or null domain means no domain filter, so local and directory users with the
        // same name can all be candidates.
        var hasDomain = !string.IsNullOrEmpty(domain);
        // Only enabled rows with exactly this user name are returned. When hasDomain is true,
        // ConditionalWhere is given the DomainName comparison.
        return await context.SecurityUsers
            .Where(u => u.UserName == userName && u.IsEnabled)
            .ConditionalWhere(hasDomain, u => u.DomainName == domain)
            .ToListAsync();
    }

    private async Task<(bool IsAuthenticationSuccessful, SecurityUser MatchingUser)> AuthenticateBestCandidateLdapOrLocalAsync(
        ApplicationDbContext context,
        LdapConnectionConfiguration activeLdapConnection,
        List<SecurityUser> potentialUsersInDb, string userName, string domain, string password)
    {
        // no Azure AD hybrid login support for case where domain is not given
        if (string.IsNullOrEmpty(domain))
        {
            // find the first potential user whose password matches
            var localUsers = potentialUsersInDb.Where(x => x.Source == IDPSource.Local.ToString()).ToList();
            // Holds the last local candidate whose password did not match, so a failed attempt can
            // be charged to a real account.
            SecurityUser mismatchingUserAttempt = null;
            // Only Local-source candidates are tried here, in the order the query returned them,
            // and the first match wins. When a domain is given this block is skipped and the
            // attempt goes straight to LDAP.
            foreach (var user in localUsers)
            {
                var pwdResult = PasswordHashingService.Verify(password, user.PasswordHash);
                // SuccessRehashNeeded counts as a successful login. The stored hash is only
                // refreshed before returning.
                if (pwdResult is PasswordVerifyResult.Success or PasswordVerifyResult.SuccessRehashNeeded)
                {
                    Log.Debug("Local user found and authentication succeeded");
                    if (pwdResult == PasswordVerifyResult.SuccessRehashNeeded)
                    {
                        await RehashPasswordAsync(context, user, password);
                    }
                    return (true, user);
                }

                // Overwritten on every mismatch, so with several local candidates the last one
                // tried is the one whose failed-attempt counter is raised.
                mismatchingUserAttempt = user;
            }

            // A known local user whose password failed stops here, so LDAP is not tried for a name
            // that matched a local account.
            if (mismatchingUserAttempt != null)
            {
                //there is a known local user, but password doesn't match
                Log.Debug("Local user found but authentication failed");
                return (false, mismatchingUserAttempt);
            }
        }

        // all local users have been tried and none of them resulted in a match
        // if there is no active LDAP connection we can't continue, return the failure (empty user)
        if (activeLdapConnection == null)
        {
            // Without an active LDAP configuration the result has no user, and the caller returns
            // a failure without changing any counters.
            Log.Debug("Can't sign in LDAP user as the LDAP connection is inactive");
            return (false, default);
        }

        Log.Debug("Trying to sign in ${UserName} from active LDAP connection with ID ${Id}", userName, activeLdapConnection.Id);

        // LDAP authentication also works with the database user. A null result means failure with
        // no user to charge; a non-null result is a success.
        var ldapUser = await LdapService.TryAuthenticateSyncWithDbUserAsync(context, userName, password);
        return (ldapUser != null, ldapUser);
    }

    private async Task RehashPasswordAsync(ApplicationDbContext context, SecurityUser user, string password)
    {
        // The new hash is saved on its own. Any other pending changes on the context are saved
        // with it, because SaveChangesAsync writes everything the context tracks.
        try
        {
            user.PasswordHash = PasswordHashingService.HashPassword(password);
            await context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            // we shouldn't break login process if this fails. report and continue
            Log.Error(ex, "Error rehashing password");
        }
    }

    /// <summary>
    /// Handles logic if the description below.
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="user">Corresponding user to update regarding number of failed login attempts, and lockout status.</param>
    /// <param name="now">The current timestamp</param>
    /// <returns>
    /// (true, int) if the failed login attempt is the last before lockout (or when reset will happen).
    /// (false, int) if the failed login attempt is NOT last before lockout.
    /// Also returns the number of minutes before reset will happen.
    /// </returns>
    private (bool, int?) HandleMaxLoginAttemptsAndLockout(ApplicationDbContext context, SecurityUser user, DateTimeOffset now)
    {
        // Reset lock-out if lockout period has expired.
        if (user.LockedOutUntil != null && user.LockedOutUntil <= now)
        {
            // An expired lockout is lifted, and the failure that triggered this call becomes
            // attempt 1 of a new run instead of adding to the old count.
            user.IsLockedOut = false;
            user.FailedLoginAttempts = 1; // If already locked out then we assume this is 1st failed login attempt
            user.LockedOutUntil = null;
        }
        else
        {
            user.FailedLoginAttempts += 1;
        }

        // When the policy setting is missing, lockout is treated as disabled. The returned minutes
        // are then null.
        var accessControlPolicyConfig = SettingsDatabaseService.FindSettingByName<AccessControlPolicyConfig>(context, "AccessControlPolicyConfig");
        // With lockout disabled the counter still goes up, for logging and auditing, but the
        // account is never locked and no attempt is reported as the last one.
        if (accessControlPolicyConfig == null || !accessControlPolicyConfig.EnableFailedLoginLockout)
        {
            return (false, accessControlPolicyConfig?.AutoResetLockoutAfterMinutes);
        }

        // Reaching the allowed count exactly marks the last permitted attempt. With 3 allowed,
        // attempts 1 and 2 return false, 3 returns true, and 4 locks the account.
        if (user.FailedLoginAttempts == accessControlPolicyConfig.FailedLoginAttemptsAllowed)
        {
            return (true, accessControlPolicyConfig.AutoResetLockoutAfterMinutes);
        }

        // Still under the limit, so the account is not locked. Together with the equality test
        // above, only counts above the limit reach the locking step.
        if (user.FailedLoginAttempts <= accessControlPolicyConfig.FailedLoginAttemptsAllowed)
        {
            return (false, accessControlPolicyConfig.AutoResetLockoutAfterMinutes);
        }

        // Lock out the user if lockout was not reset above.
        user.IsLockedOut = true;

        // Without auto-reset, LockedOutUntil stays null. AuthenticateLocalUserAsync treats that as
        // locked with no end.
        if (accessControlPolicyConfig.EnableAutoResetLockout)
        {
            // Set lock-out period.
            user.LockedOutUntil = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(accessControlPolicyConfig.AutoResetLockoutAfterMinutes);
        }

        // The minutes value is always the policy's setting, whether or not auto-reset is enabled,
        // so the audit entry gets the same number either way.
        return (false, accessControlPolicyConfig.AutoResetLockoutAfterMinutes);
    }

    /// <summary>
    /// SetAnyUserPassword
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userView">User view</param>
    /// <param name="currentUserId">The calling user's identifier</param>
    /// <returns></returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    /// <exception cref="EntityNotFoundException">EntityNotFoundException</exception>
    public async Task SetAnyUserPassword(ApplicationDbContext context, UserView userView, int currentUserId)
    {
        if (userView == null)
        {
            throw new InvalidArgumentException(ErrorCode.UserNullUserView, nameof(userView));
        }

        // Password policy problems are checked before the target user is looked up. Each failing
        // requirement code is reported as an integer, for example "0,2".
        var validation = ValidatePassword(context, userView.Password).ToArray();
        if (validation.Any())
        {
            var issues = string.Join(",", validation.Select(c => (int)c));
            throw new InvalidArgumentException(ErrorCode.PasswordDoesNotMatchRequirements, "Password",
                $"Password does not match requirement codes: {issues}");
        }

        // The calling user may not specify their own userId - they need to make a change-password request
        if (userView.Id == currentUserId)
        {
            // The caller cannot use this path on their own account; changing one's own password
            // goes through ChangePassword, which checks the current password.
            throw new InvalidArgumentException(ErrorCode.LoggedInUserSameAsSetPasswordUser, "Id", "Logged in user cannot set their passwords without entering the old password");
        }

        // A missing target user is reported as NotFoundUser only after the password policy and
        // self-target checks have passed.
        var user = SecurityDatabaseService.GetUserById(context, userView.Id);
        if (user == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundUser, userView.Id);
        }

        // The target gets a new hash and a fresh LastPasswordChange. IsPasswordChangeRequired is
        // derived from whether the target is the caller.
        user.PasswordHash = PasswordHashingService.HashPassword(userView.Password);
        user.IsPasswordChangeRequired = !userView.Id.Equals(currentUserId);
        user.LastPasswordChange = DateTimeOffset.UtcNow;

        await context.SaveChangesAsync();
        AuditLoggingService.UserPasswordChanged(userView.Id, user.UserName);
    }

    /// <summary>
    /// ResetPassword
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userId">User id</param>
    /// <param name="newPassword">User's new password</param>
    /// <returns></returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    /// <exception cref="EntityNotFoundException">EntityNotFoundException</exception>
    public async Task ResetPassword(ApplicationDbContext context, int userId, string newPassword)
    {
        // Unlike ChangePassword, this path needs no current password. It is looked up by id, and
        // anonymized users are refused.
        var user = SecurityDatabaseService.GetUserById(context, userId);
        if (user == null)
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: invalid user");
        }

        if (user.Anonymized)
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: user is anonymized");
        }

        try
        {
            // Size validation failures of any exception type are turned into a
            // UserAuthenticationException that carries the original message.
            InputValidationHelper.InputStringSizeValidation(newPassword);
        }
        catch (Exception ex)
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, $"Failed to change password for user: {ex.Message}");
        }

        // Only a yes/no policy result is reported here; the specific requirement codes are not
        // included in the message.
        var validation = ValidatePassword(context, newPassword);
        if (validation.Any())
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: new password invalid");
        }

        // A successful reset also clears IsPasswordChangeRequired, so the user is not asked for
        // another change at the next login.
        user.PasswordHash = PasswordHashingService.HashPassword(newPassword);
        user.LastPasswordChange = DateTimeOffset.UtcNow;
        user.IsPasswordChangeRequired = false;

        await context.SaveChangesAsync();
        AuditLoggingService.UserPasswordChanged(userId, user.UserName);
    }

    /// <summary>
    /// ChangePassword
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="currentUserId">The calling user's identifier</param>
    /// <param name="username">Login username </param>
    /// <param name="currentPassword">Login password</param>
    /// <param name="newPassword">User's new password</param>
    /// <returns></returns>
    /// <exception cref="UserAuthenticationException">UserAuthenticationException</exception>
    public async Task ChangePassword(ApplicationDbContext context, int currentUserId, string username, string currentPassword, string newPassword)
    {
        // The user is found by user name, not by the caller's id, so currentUserId is used only in
        // the permission test below and in the audit entry.
        var user = SecurityDatabaseService.GetUserByUserName(context, username);
        if (user == null)
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: invalid user");
        }

        // Anonymized accounts keep no usable credentials through this path and are refused before
        // any password checks.
        if (user.Anonymized)
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: user is anonymized");
        }

        // It is allowed to change the password without the old password iff the user's change was forced by the Admin.
        // This is detectable by checking if the logged-in user is changing their own password.
        if (user.IsPasswordChangeRequired || user.Id.Equals(currentUserId))
        {
            // Either condition lets the change go ahead: a required change, or the caller changing
            // their own account. In both cases the inputs are validated and the current password
            // must verify. Only Failed is rejected, so SuccessRehashNeeded counts as a match.
            ValidateChangePasswordInputs(context, username, currentPassword, newPassword);
            var verifyResult = PasswordHashingService.Verify(currentPassword, user.PasswordHash);
            if (verifyResult == PasswordVerifyResult.Failed)
            {
                throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: cannot authenticate user");
            }
        }
        else
        {
            // otherwise log the attempt as invalid user
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: cannot authenticate user");
        }

        // The new hash replaces the old one, and the required-change flag is cleared, so a forced
        // change is satisfied.
        user.PasswordHash = PasswordHashingService.HashPassword(newPassword);
        user.LastPasswordChange = DateTimeOffset.UtcNow;
        user.IsPasswordChangeRequired = false;

        await context.SaveChangesAsync();
        // The audit entry is recorded against the calling user's id, together with the changed
        // account's user name.
        AuditLoggingService.UserPasswordChanged(currentUserId, user.UserName);
    }

    /// <summary>
    /// UpdateUserInfo
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="updatedUser">User view with updated info</param>
    /// <returns></returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    /// <exception cref="FailedOperationException">FailedOperationException</exception>
    public async Task UpdateUserInfo(ApplicationDbContext context, UserView updatedUser)
    {
        if (updatedUser == null)
        {
            throw new InvalidArgumentException(ErrorCode.UserNullUpdateUserView, nameof(updatedUser));
        }

        // The user name must not belong to another account. Finding the same account under its own
        // name is allowed.
        var userWithUserName = SecurityDatabaseService.GetUserByUserName(context, updatedUser.UserName);
        if (userWithUserName != null && userWithUserName.Id != updatedUser.Id)
        {
            throw new InvalidArgumentException(ErrorCode.UserUserNameAlreadyTaken, nameof(updatedUser));
        }

        // The email is trimmed before validation, the same as in AddUser.
        updatedUser.Email = updatedUser.Email?.Trim();
        ValidateUpdateUserInput(updatedUser);

        // Only directly assigned roles are read. They feed both the last-holder check and the old
        // role names in the audit entry.
        var userOldRoles = await SecurityDatabaseService.GetDirectRolesByUserId(context, updatedUser.Id).ConfigureAwait(false);

        // A fixed-permissions role must keep at least one user. If this user is its only holder
        // and the new role names leave it out, the update fails with InvalidStateException.
        foreach (var userRole in userOldRoles.Where(x => x.FixedPermissions))
        {
            if (SecurityDatabaseService.CountUsersWithRole(context, userRole.Id) == 1 && !updatedUser.RoleNames.Contains(userRole.Name))
            {
                throw new InvalidStateException(ErrorCode.UserRoleRemovalError, $"Cannot unassign user from role {userRole.Name}; role must have at least 1 user");
            }
        }

        // Throws for an unknown or anonymized user, so anonymized accounts cannot be edited here.
        var user = await GetSecurityUserById(context, updatedUser.Id, true).ConfigureAwait(false);
        // The snapshot leaves out the password hash and keeps the previous field values for the
        // UserUpdated audit entry.
        var oldUser = Clone(user, skipPassword: true);

        user.Email = updatedUser.Email;
        user.FullName = updatedUser.FullName;
        user.UserName = updatedUser.UserName;
        user.IsEnabled = updatedUser.IsEnabled;

        // The edited profile fields and the new role names go through AssignRolesToUserAsync; this
        // method does not call SaveChangesAsync itself.
        await SecurityDatabaseService.AssignRolesToUserAsync(context, user, updatedUser.RoleNames);
        AuditLoggingService.UserUpdated(updatedUser.Id, user, oldUser);
        AuditLoggingService.UserRolesUpdated(updatedUser.Id, user.UserName, updatedUser.RoleNames, userOldRoles.Select(x => x.Name).ToList());
    }

    /// <summary>
    /// Assigns a single identity user to the SuperAdmin role
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="identityUserId">ID of the identity user to assign an admin role to</param>
    /// <returns>Task</returns>
    public async Task AssignAdminRoleToIdentityUser(ApplicationDbContext context, string identityUserId)
    {
        //Check if identity user already exists
        var user = await SecurityDatabaseService.GetUserByExternalIdAsync(context, identityUserId, isEnabled: true);

        //Insert identity user if not exists
        if (user == null)
        {
            // If no enabled user has this external id, one is created through the IDP upsert with
            // Saml as its source and only the external id filled in.
            user = await UpsertSecurityUserByIDPId(context, new SecurityUser { ExternalId = identityUserId }, IDPSource.Saml);
        }
        // The administrator role is read from the database service; its name is the single role
        // assigned below.
        var superAdminRole = await SecurityDatabaseService.GetAdministratorRole(context).ConfigureAwait(false);
        //Assign SuperAdmin role
        List<string> adminRoles = [superAdminRole.Name];
        // The role list passed in has only the administrator role.
        await SecurityDatabaseService.AssignRolesToUserAsync(context, user, adminRoles);

        var userOldRoles = await SecurityDatabaseService.GetDirectRolesByUserId(context, user.Id).ConfigureAwait(false);
        AuditLoggingService.UserRolesUpdated(user.Id, user.UserName, adminRoles, userOldRoles.Select(x => x.Name).ToList());
    }

    /// <summary>
    /// UpdateSecurityUserOnLogin
    /// </summary>
    /// <param name="context"></param>
    /// <param name="userId">The security user's identifier</param>
    /// <returns></returns>
    /// <exception cref="EntityNotFoundException">EntityNotFoundException</exception>
    public async Task UpdateSecurityUserOnLogin(ApplicationDbContext context, int userId)
    {
        // The user is read through the batch lookup with a single id. The first result, or null,
        // decides whether the login update can go ahead.
        var user = (await SecurityDatabaseService.GetUsersByIdAsync(context, new List<int> { userId })).FirstOrDefault();
        if (user == null)
        {
            throw new EntityNotFoundException(ErrorCode.NotFoundUser, userId);
        }
        // Login time and the logged-in flag are written on the tracked entity and saved straight
        // away.
        user.LastLogin = DateTimeOffset.UtcNow;
        user.IsLoggedIn = true;
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Update security user
    /// </summary>
    /// <param name="context">context Management Server database context</param>
    /// <param name="updatedUser">updatedUser to update</param>
    /// <returns>a task to update the IDP user</returns>
    public async Task UpdateSecurityUser(ApplicationDbContext context, SecurityUser updatedUser)
    {
        // Throws for an unknown or anonymized user. The snapshot taken next is used only for the
        // audit comparison.
        var user = await GetSecurityUserById(context, updatedUser.Id, true).ConfigureAwait(false);
        // The password hash is left out of the snapshot, so it never appears in the UserUpdated
        // audit entry.
        var oldUser = Clone(user, skipPassword: true);

        user.Email = updatedUser.Email;
        user.FullName = updatedUser.FullName;
        user.Anonymized = updatedUser.Anonymized;
        user.IsPasswordChangeRequired = updatedUser.IsPasswordChangeRequired;
        user.LastLogin = updatedUser.LastLogin;
        user.LastPasswordChange = updatedUser.LastPasswordChange;
        // LastModified is always set to now, whatever the incoming user carries. Password hash,
        // source, external id and lockout fields are not copied from updatedUser.
        user.LastModified = DateTimeOffset.UtcNow;
        user.UserName = updatedUser.UserName;
        user.IsEnabled = updatedUser.IsEnabled;
        user.IsLoggedIn = updatedUser.IsLoggedIn;

        await context.SaveChangesAsync().ConfigureAwait(false);

        AuditLoggingService.UserUpdated(user.Id, user, oldUser);
    }

    private async Task AddIdpSessionIndexAsync(ApplicationDbContext context, int securityUserId, IEnumerable<SecurityUserIdpSessionIndex> idpSessionIndexes)
    {
        // Either one or 0 idpSessionIndexes are expected

        var sessionIndexObject = idpSessionIndexes?.FirstOrDefault();
        // Only the first session index entry is used. A null collection, an empty one, or a blank
        // index value adds nothing and deletes nothing.
        if (sessionIndexObject == null || string.IsNullOrEmpty(sessionIndexObject.IdpSessionIndex))
        {
            return;
        }

        // Issuer and index are copied from the incoming entry; the creation time is taken at this
        // point.
        var sessionIndexRow = new SecurityUserIdpSessionIndex
        {
            SecurityUserId = securityUserId,
            IdpSessionIndex = sessionIndexObject.IdpSessionIndex,
            Issuer = sessionIndexObject.Issuer,
            CreatedAt = DateTimeOffset.UtcNow,
        };

        // Delete sessionIndex rows older than 60 days
        var oldTimestamp = DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(60));
        // The cleanup covers only this user's rows that are 60 or more days old.
        // ExecuteDeleteAsync runs straight against the database, while the new row below waits for
        // a later SaveChangesAsync.
        await context.SecurityUserIdpSessionIndexes
            .Where(x => x.SecurityUserId == securityUserId && x.CreatedAt <= oldTimestamp)
            .ExecuteDeleteAsync();

        // The row is only tracked here. UpsertSecurityUserByIDPId's final SaveChangesAsync writes
        // it.
        await context.SecurityUserIdpSessionIndexes.AddAsync(sessionIndexRow).ConfigureAwait(false);
    }

    /// <summary>
    /// Retrieve user preferences for a given user
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userId">The user identifier</param>
    /// <returns></returns>
    public IEnumerable<UserPreferencesView> GetUserPreferences(ApplicationDbContext context, int userId)
    {
        // The query runs when the loop enumerates it, and each stored row becomes one view. A user
        // with no preferences gets an empty list.
        var userPreferences = context.UserPreferences.Where(c => c.UserId == userId);
        var preferences = new List<UserPreferencesView>();
        foreach (var preference in userPreferences)
        {
            preferences.Add(new UserPreferencesView(preference));
        }

        return preferences;
    }

    /// <summary>
    /// Check if any of the properties are used in charts
    /// </summary>
    /// <param name="context">database context</param>
    /// <param name="propertyNames">List of properties</param>
    /// <returns>True if any of the properties are used in charts</returns>
    public async Task<bool> CheckIfPropertiesUsedInChartsAsync(ApplicationDbContext context, List<string> propertyNames)
    {
        return await SecurityDatabaseService.CheckIfPropertiesUsedInChartsAsync(context, propertyNames);
    }

    /// <summary>
    /// Delete preferences for given properties
    /// </summary>
    /// <param name="context">database context</param>
    /// <param name="propertyNames">List of properties</param>
    public async Task DeletePropertiesFromPreferencesAsync(ApplicationDbContext context, List<string> propertyNames)
    {
        await SecurityDatabaseService.DeletePropertiesFromPreferencesAsync(context, propertyNames);
    }

    /// <summary>
    /// Update existing user preferences
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userId">The user identifier</param>
    /// <param name="propertyListDic">Dictionary of a property's name and its value</param>
    /// <returns></returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    public async Task UpdateUserPreferences(ApplicationDbContext context, int userId, IDictionary<string, string> propertyListDic)
    {
        // A null dictionary is rejected. An empty one passes both checks and saves nothing.
        if (propertyListDic == null)
        {
            throw new InvalidArgumentException(ErrorCode.NullInput,
                "Null property list or invalid format.");
        }

        // The user must exist; a missing user is reported as InvalidArgumentException with
        // NotFoundUser, not as EntityNotFoundException.
        if (SecurityDatabaseService.GetUserById(context, userId) == null)
        {
            throw new InvalidArgumentException(ErrorCode.NotFoundUser, nameof(userId));
        }

        // Each key is an upsert: an existing row for that user and property gets the new value,
        // and a missing one is added. Each key costs one lookup query.
        foreach (var property in propertyListDic)
        {
            // Dictionary keys are unique, so a row added earlier in this loop is never looked up
            // again by a later key.
            var userPreferenceRow = context.UserPreferences.FirstOrDefault(c => c.UserId == userId && c.PropertyName == property.Key);
            if (userPreferenceRow != null)
            {
                userPreferenceRow.PropertyValue = property.Value;
            }
            else
            {
                var newPreferenceRow = new UserPreferences
                {
                    UserId = userId,
                    PropertyName = property.Key,
                    PropertyValue = property.Value
                };
                context.UserPreferences.Add(newPreferenceRow);
            }
        }
        // All updates and inserts from the loop are written in a single save at the end.
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// GetUserDataAsCSV
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userId">The user identifier</param>
    /// <returns>The user data as a csv string</returns>
    public async Task<string> GetUserDataAsCSV(ApplicationDbContext context, int userId)
    {
        // Throws for an unknown or anonymized user, so an export is only built for accessible
        // accounts.
        var user = await GetSecurityUserById(context, userId, true);
        return ConvertUserDataToCSV(user);
    }

    /// <summary>
    /// Add new security role
    /// </summary>
    /// <param name="context">context Management Server database context</param>
    /// <param name="securityRole">securityRole the Role to add</param>
    /// <returns>Task to add new role.</returns>
    public async Task AddRole(ApplicationDbContext context, SecurityRole securityRole)
    {
        context.SecurityRoles.Add(securityRole);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// GetPermissionsList
    /// </summary>
    /// <param name="initialAccess">Initial access level - FunctionPermissions</param>
    /// <returns>The list of all available permissions that need permission check</returns>
    public List<PermissionView> GetPermissionsList(FunctionPermissions initialAccess = FunctionPermissions.None)
    {
        var permissions = new List<PermissionView>();
        // Produces one entry per PermissionTypes value, each with the same initialAccess. With the
        // default this is every permission at None.
        foreach (var permissionType in Enum.GetValues(typeof(PermissionTypes)))
        {
            permissions.Add(new PermissionView
            {
                PermissionType = (PermissionTypes)permissionType!,
                Access = initialAccess
            });
        }

        return permissions;
    }

    /// <summary>
    /// Retrieve user preferred measurement systme,
    /// </summary>
    /// <param name="dbContext"></param>
    /// <param name="userId"></param>
    /// <returns>MeasurementSystem is preferences is not null and value is valid</returns>
    public MeasurementSystem? GetUserPreferredMeasurementSystem(ApplicationDbContext dbContext, int userId)
    {
        var preferenceName = GlobalConstants.UserPreferenceMeasurementUnit;
        // Looks up the measurement unit preference by its constant name. A missing row or a blank
        // value gives null.
        var measurementUnit = dbContext.UserPreferences.FirstOrDefault(x => x.UserId == userId && x.PropertyName.Equals(preferenceName))?.PropertyValue;
        if (!string.IsNullOrWhiteSpace(measurementUnit))
        {
            Enum.TryParse(measurementUnit, true, out MeasurementSystem measurementSystem);
            return measurementSystem;
        }

        return null;
    }

    private void ValidateAddUserInput(ApplicationDbContext context, UserView user)
    {
        // Name, user name and email are validated in this order, so the first failing field sets
        // the error code.
        ValidateUserField(user.FullName, ErrorCode.UserNullOrEmptyInputUserFullName);
        ValidateUserField(user.UserName, ErrorCode.UserNullOrEmptyInputUserUserName);
        ValidateEmailAddress(user.Email, ErrorCode.UserNullOrEmptyInputUserEmail);

        // The password policy comes from settings. All failing requirement codes are reported
        // together in one exception.
        var validation = ValidatePassword(context, user.Password).ToArray();
        if (validation.Any())
        {
            var issues = string.Join(",", validation.Select(c => (int)c));
            throw new InvalidArgumentException(ErrorCode.PasswordDoesNotMatchRequirements, "Password",
                $"Password does not match requirement codes: {issues}");
        }
    }

    /// <summary>
    /// Update input does not include a password, so only the profile fields are checked.
    /// </summary>
    private static void ValidateUpdateUserInput(UserView user)
    {
        ValidateUserField(user.FullName, ErrorCode.UserNullOrEmptyInputUserFullName);
        ValidateUserField(user.UserName, ErrorCode.UserNullOrEmptyInputUserUserName);
        ValidateEmailAddress(user.Email, ErrorCode.UserNullOrEmptyInputUserEmail);
    }

    private static void ValidateUserField(string input, ErrorCode errorCode)
    {
        // Whitespace-only values count as empty. The reported parameter name is always "input", so
        // the error code is what identifies the field.
        if (string.IsNullOrWhiteSpace(input))
        {
            throw new InvalidArgumentException(errorCode, nameof(input));
        }
    }

    private static void ValidateEmailAddress(string email, ErrorCode errorCode)
    {
        // Format checking is left entirely to the email library utility. Null handling depends on
        // that utility.
        if (!Dratavo.Connect.Email.Utilities.IsValidEmailAddress(email))
        {
            throw new InvalidArgumentException(errorCode, nameof(email));
        }
    }

    private void ValidateChangePasswordInputs(ApplicationDbContext context, string username, string currentPassword, string newPassword)
    {
        try
        {
            // All exceptions from these checks are turned into a UserAuthenticationException with
            // UserPasswordChangeError. The original message is kept in the text.
            ValidateUserField(username, ErrorCode.UserNullOrEmptyInputUserUserName);
            ValidateUserField(currentPassword, ErrorCode.UserNullOrEmptyInputCurrentPassword);
            InputValidationHelper.InputStringSizeValidation(username);
            InputValidationHelper.InputStringSizeValidation(currentPassword);
            InputValidationHelper.InputStringSizeValidation(newPassword);
        }
        catch (Exception ex)
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, $"Failed to change password for user: {ex.Message}");
        }

        // The comparison is ordinal and case-sensitive, so a new password that differs from the
        // current one only in letter case is accepted.
        if (currentPassword.Equals(newPassword))
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: new password same as current password.");
        }

        // The policy check comes last, after the presence, size and sameness checks.
        var validation = ValidatePassword(context, newPassword);
        if (validation.Any())
        {
            throw new UserAuthenticationException(ErrorCode.UserPasswordChangeError, "Failed to change password for user: new password invalid");
        }
    }

    /// <summary>
    /// Validates a password requirements given via password settings and compares it to the given password
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="password">Password to check</param>
    /// <returns>Password requirement codes which are mismatched</returns>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    public IEnumerable<PasswordRequirementCode> ValidatePassword(ApplicationDbContext context, string password)
    {
        var passwordSettings = SettingsDatabaseService.FindSettingByName<PasswordSecurityConfig>(
            context, "PasswordSecurityConfig");
        var validationList = new List<PasswordRequirementCode>();

        // A missing policy setting is treated as an error instead of a free pass, so callers
        // cannot set passwords while the setting is absent.
        if (passwordSettings == null)
        {
            throw new InvalidArgumentException(ErrorCode.NotFoundPasswordSecurityConfigSetting, nameof(passwordSettings));
        }

        // A null password is checked as an empty string. It fails the minimum length whenever that
        // is above zero, instead of throwing.
        password ??= string.Empty;

        // Each unmet rule adds its own code. With a minimum of 8 and upper case required, "abc"
        // gives HaveMinimumLength and HaveUppercaseLetter.
        if (password.Length < passwordSettings.MinimumLength)
        {
            validationList.Add(PasswordRequirementCode.HaveMinimumLength);
        }

        // char.IsLower and char.IsUpper follow Unicode categories, so non-ASCII letters also
        // satisfy these rules.
        if (passwordSettings.LowercaseRequired && !password.Any(char.IsLower))
        {
            validationList.Add(PasswordRequirementCode.HaveLowercaseLetter);
        }

        if (passwordSettings.UppercaseRequired && !password.Any(char.IsUpper))
        {
            validationList.Add(PasswordRequirementCode.HaveUppercaseLetter);
        }

        return validationList;
    }

    /// <summary>
    /// GetSecurityUserById
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userId">User's id</param>
    /// <param name="throwIfProblem">Throw exception if user not found.</param>
    /// <returns>Security user</returns>
    /// <exception cref="EntityNotFoundException">EntityNotFoundException</exception>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException</exception>
    public async Task<SecurityUser> GetSecurityUserById(ApplicationDbContext context, int userId, bool throwIfProblem = true)
    {
        var user = SecurityDatabaseService.GetUserById(context, userId);

        if (user == null)
        {
            // With throwIfProblem false, a missing user gives null instead of an exception.
            if (throwIfProblem)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundUser, userId, $"Invalid user id '{userId}'.");
            }

            return null;
        }

        // With throwIfProblem false, an anonymized user is still returned, so callers that pass
        // false must check Anonymized themselves.
        if (user.Anonymized)
        {
            if (throwIfProblem)
            {
                throw new InvalidArgumentException(ErrorCode.UserAccessAnonymizedUserError, $"Cannot access anonymized user.");
            }

            return user;
        }

        return user;
    }

    /// <summary>
    /// Retrieve SecurityUser ID by IDP session index
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="idpSessionIndex">IDP session index</param>
    /// <param name="issuer">IDP issuer</param>
    /// <returns>SecurityUser ID</returns>
    public async Task<int?> GetSecurityUserIdByIdpSessionIndexOnLogoutAsync(ApplicationDbContext context, string idpSessionIndex, string issuer)
    {
        return await SecurityDatabaseService.GetUserIdByIdpSessionIndexOnLogoutAsync(context, idpSessionIndex, issuer);
    }

    /// <summary>
    /// Retrieve security user by the identity ID
    /// </summary>
    /// <param name="context"></param>
    /// <param name="externalId">user id from IDP</param>
    public async Task<SecurityUser> GetSecurityUserByIdentityId(ApplicationDbContext context, string externalId)
    {
        return await SecurityDatabaseService.GetUserByExternalIdAsync(context, externalId, isEnabled: true);
    }

    public async Task<SecurityRole[]> GetUserRolesByExternalIdAsync(ApplicationDbContext context, string externalId, IDPSource source)
    {
        // Only an enabled user of the given source is matched. Otherwise an empty array is
        // returned instead of null.
        var user = await SecurityDatabaseService.GetUserByExternalIdAsync(context, externalId, source, isEnabled: true);

        if (user == null)
        {
            return Array.Empty<SecurityRole>();
        }

        return SecurityDatabaseService.GetRolesByUserId(context, user.Id).ToArray();
    }

    public async Task<SecurityUser> GetSecurityUserByLdapIdAsync(ApplicationDbContext context, string externalId, int connectionId)
    {
        return await SecurityDatabaseService.GetSecurityUserByLdapIdAsync(context, externalId, connectionId);
    }

    /// <summary>
    /// Update a security user for a given IDP id - create if it doesn't exist
    /// </summary>
    /// <param name="context"></param>
    /// <param name="securityUser">the updated user</param>
    /// <param name="source">the source of the user</param>
    /// <returns>the updated user</returns>
    public async Task<SecurityUser> UpsertSecurityUserByIDPId(ApplicationDbContext context, SecurityUser securityUser, IDPSource source)
    {
        // The existing user is looked up by external id alone, without a source filter.
        var user = await SecurityDatabaseService.GetUserByExternalIdAsync(context, securityUser.ExternalId);
        var theNow = DateTimeOffset.UtcNow;
        if (user == null)
        {
            Log.Debug("Adding new IDP User to local DB: {SecurityUserExternalId}", securityUser.ExternalId);

            // A new user is filled in by the local function, then saved through AddSecurityUser so
            // its generated Id exists before the session index row refers to it.
            user = new SecurityUser();

            await UpdateExistingSecurityUserBasedOnIdpUserAsync(user).ConfigureAwait(false);

            user.Created = theNow;
            await AddSecurityUser(context, user).ConfigureAwait(false);
            await AddIdpSessionIndexAsync(context, user.Id, securityUser.IdpSessionIndexes).ConfigureAwait(false);
        }
        else
        {
            Log.Debug("Updating existing Identity User in local DB: {SecurityUserExternalId}", securityUser.ExternalId);

            // An existing user is first adjusted in place, then passed to UpdateSecurityUser. That
            // method reloads it by Id, copies the fields across, saves and audits the change.
            await UpdateExistingSecurityUserBasedOnIdpUserAsync(user).ConfigureAwait(false);

            await UpdateSecurityUser(context, user).ConfigureAwait(false);
            await AddIdpSessionIndexAsync(context, user.Id, securityUser.IdpSessionIndexes).ConfigureAwait(false);
        }
        // This last save writes the session index row that AddIdpSessionIndexAsync only tracked.
        await context.SaveChangesAsync().ConfigureAwait(false);
        return user;

        // -------------------- Local Function(s) ----------------------

        // No other purpose than to improve readability
        async Task UpdateExistingSecurityUserBasedOnIdpUserAsync(SecurityUser updateMe)
        {
            // Every upsert enables the account, clears Anonymized, and takes the source and
            // external id from the identity provider. A disabled or anonymized row is therefore
            // reactivated.
            updateMe.IsEnabled = true;
            updateMe.Anonymized = false;
            updateMe.Source = source.ToString();
            updateMe.ExternalId = securityUser.ExternalId;
            // Profile fields, LastLogin and LastModified are rewritten only when the user name,
            // email or full name differ. A new user has an empty user name, so it always takes
            // this branch.
            if (AreSecurityUsersInconsistent(updateMe, securityUser))
            {
                // The current name is passed along so an unchanged candidate name is kept instead
                // of being made unique again.
                updateMe.UserName = await ComputeUniqueUserNameAsync(context, securityUser, updateMe.UserName).ConfigureAwait(false);
                updateMe.FullName = securityUser.FullName;
                updateMe.Email = securityUser.Email;
                updateMe.LastLogin = theNow;
                updateMe.LastModified = theNow;
            }

            // IsLoggedIn is set on every upsert, outside the inconsistency check.
            updateMe.IsLoggedIn = true;
        }
    }

    internal static bool AreSecurityUsersInconsistent(SecurityUser dbUser, SecurityUser idpUser)
    {
        // Null and empty compare as different here. A stored empty email against an incoming null
        // email therefore counts as a mismatch and causes a profile rewrite.
        return string.IsNullOrEmpty(dbUser.UserName)
               || dbUser.UserName != idpUser.UserName
               || dbUser.Email != idpUser.Email
               || dbUser.FullName != idpUser.FullName;
    }

    /// <summary>
    /// Upsert'd a security group for a given IDP id - create if it doesn't exist
    /// </summary>
    /// <param name="context"></param>
    /// <param name="securityGroup">the updated group</param>
    /// <returns>the updated group</returns>
    public async Task<SecurityGroup> UpsertSecurityGroupByIDPId(ApplicationDbContext context, SecurityGroup securityGroup)
    {
        // The group is found by its external id. Created is set only on insert, and every other
        // field comes from UpdateGroup in both branches.
        var group = await SecurityDatabaseService.GetGroupByIDPId(context, securityGroup.ExternalId);
        var theNow = DateTimeOffset.UtcNow;

        if (group == null)
        {
            Log.Debug("Adding new Identity Group to local DB: {SecurityGroupName} - {SecurityGroupExternalId}", securityGroup.Name, securityGroup.ExternalId);
            group = new SecurityGroup();

            // A new group gets its fields from the local function before Created is set. It is
            // then added to the context, not to the database service.
            UpdateGroup(group);

            group.Created = theNow;
            context.SecurityGroups.Add(group);
        }
        else
        {
            Log.Debug("Updating existing Identity Group in local DB: {SecurityGroupName} - {SecurityGroupExternalId}", securityGroup.Name, securityGroup.ExternalId);
            UpdateGroup(group);
        }
        // One save covers both the insert and the update path.
        await context.SaveChangesAsync();
        return group;

        // -------------------- Local Function(s) ----------------------

        // No other purpose than to improve readability
        void UpdateGroup(SecurityGroup updateMe)
        {
            // External id, source and name are overwritten with the incoming values, and
            // LastModified is always set to now.
            updateMe.ExternalId = securityGroup.ExternalId;
            updateMe.LastModified = theNow;
            updateMe.Source = securityGroup.Source;
            updateMe.Name = securityGroup.Name;
        }
    }

    /// <summary>
    /// Updates a user's roles based on their ID
    /// </summary>
    /// <param name="context"></param>
    /// <param name="user">The user to assign roles to</param>
    /// <param name="roleIds">List of Role Ids to assign to user</param>
    /// <returns></returns>
    public async Task AssignRolesToUserByRoleIdAsync(ApplicationDbContext context, SecurityUser user, List<int> roleIds)
    {
        // The user is logged off after every assignment, whether or not the role set actually
        // changed.
        await SecurityDatabaseService.AssignRolesToUserByRoleIdAsync(context, user, roleIds);

        BrowserNotificationService.SendLogoffUsersRequest(new[] { user.Id }, "common_permission_change_forced_logout_explanation");
    }

    /// <summary>
    /// Updates a group's roles based on its ID
    /// </summary>
    /// <param name="context"></param>
    /// <param name="group">The group whose roles to update</param>
    /// <param name="roleIds">List of Role Ids to assign to user</param>
    /// <returns></returns>
    public async Task AssignRolesToGroupByRoleIdAsync(ApplicationDbContext context, SecurityGroup group, IEnumerable<int> roleIds)
    {
        Log.Debug("Updating roles for existing Identity Group in local DB: {GroupName} - {GroupExternalId}; roleIds: {ToCommaSeparated}", group.Name, group.ExternalId, roleIds?.ToCommaSeparated());
        await SecurityDatabaseService.AssignRolesToGroupByRoleIdAsync(context, group, roleIds);

        // Every member of the group is logged off, since their effective roles may have changed.
        // No request is sent for an empty group.
        var userIds = await SecurityDatabaseService.GetUserIdsByGroupIds(context, [group.Id]);
        if (userIds.Count > 0)
        {
            BrowserNotificationService.SendLogoffUsersRequest(userIds, "common_permission_change_forced_logout_explanation");
        }
    }

    public async Task<IEnumerable<SecurityGroup>> GetIdentityGroupsAsync(ApplicationDbContext context, IDPSource source)
    {
        return await SecurityDatabaseService.GetGroupsBySource(context, source);
    }

    public async Task<SecurityGroup> GetGroupByIdentityIdAsync(ApplicationDbContext context, string id)
    {
        return await SecurityDatabaseService.GetGroupByIDPId(context, id);
    }

    public async Task<List<SecurityGroup>> GetGroupByExternalIdsAsync(ApplicationDbContext context, IEnumerable<string> ids, IDPSource? source)
    {
        return await SecurityDatabaseService.GetGroupsByExternalIdsAsync(context, ids, source);
    }

    public async Task<SecurityGroup> GetGroupByInternalIdAsync(ApplicationDbContext context, int internalId)
    {
        return await SecurityDatabaseService.GetGroupByInternalId(context, internalId);
    }

    public async Task<SecurityGroup> GetGroupByNameAsync(ApplicationDbContext context, string name)
    {
        return await SecurityDatabaseService.GetGroupByName(context, name);
    }

    public async Task<List<SecurityGroup>> GetGroupsByLdapIdsAsync(ApplicationDbContext context, string[] externalIds, int ldapConnectionConfigurationId)
    {
        return await SecurityDatabaseService.GetGroupsByLdapIdsAsync(context, externalIds, ldapConnectionConfigurationId);
    }

    public async Task<bool> DeleteGroupByExternalIdAsync(ApplicationDbContext context, string externalId)
    {
        // A missing group returns false instead of throwing, so callers can tell whether anything
        // was deleted.
        var group = await SecurityDatabaseService.GetGroupByIDPId(context, externalId);

        if (group == null)
        {
            //explicitly return false, meaning no deletion occurred
            return false;
        }

        await SecurityDatabaseService.DeleteGroupAsync(context, group);
        return true;
    }

    public async Task AssignUserToGroups(ApplicationDbContext context, SecurityUser user, List<SecurityGroup> groups)
    {
        await SecurityDatabaseService.AssignUserToGroups(context, user, groups);
    }

    public async Task AssignUserToGroupsByExternalIds(ApplicationDbContext context, SecurityUser user, List<string> groupExternalIds)
    {
        // The count is read from the list directly, so a null list fails here before the database
        // service is called.
        Log.Debug("Assigning user {UserId} to {Count} groups", user.Id, groupExternalIds.Count);
        await SecurityDatabaseService.AssignUserToGroupsByGroupExternalIds(context, user, groupExternalIds);
    }

    public async Task ReassignUserToLdapExternalGroupsAsync(ApplicationDbContext context, SecurityUser user, IEnumerable<string> groupExternalIds,
        int ldapConnectionConfigurationId)
    {
        await SecurityDatabaseService.ReassignUserToLdapExternalGroupsAsync(context, user, groupExternalIds, ldapConnectionConfigurationId);
    }

    public async Task ReassignUsersToLdapExternalGroupAsync(ApplicationDbContext context, SecurityGroup group,
        IEnumerable<string> userExternalIds, int ldapConnectionConfigurationId)
    {
        await SecurityDatabaseService.ReassignUsersToLdapExternalGroupAsync(context, group, userExternalIds, ldapConnectionConfigurationId);
    }

    public async Task<IEnumerable<SecurityRole>> GetDirectSecurityRolesForUser(ApplicationDbContext context, int userId)
    {
        return await SecurityDatabaseService.GetDirectRolesByUserId(context, userId);
    }

    public async Task<IEnumerable<SecurityGroup>> GetSecurityGroupsForUser(ApplicationDbContext context, SecurityUser user)
    {
        return await SecurityDatabaseService.GetGroupsByUserIdAsync(context, user.Id);
    }

    public async Task<IEnumerable<SecurityRole>> GetSecurityRolesForGroup(ApplicationDbContext context, SecurityGroup group)
    {
        return await SecurityDatabaseService.GetRolesByGroupId(context, group.Id);
    }

    /// <summary>
    /// Update roles for multiple users and groups based on their ID
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="currentUserId">The current user's id</param>
    /// <param name="updateRolesView"></param>
    /// <returns></returns>
    public async Task UpdateRolesForUsersOrGroupsAsync(ApplicationDbContext context, int currentUserId, UpdateRolesView updateRolesView)
    {
        // Exactly one of UserIds and GroupIds must be given. Neither and both are rejected with
        // the same error code.
        if (updateRolesView == null || (updateRolesView.UserIds == null && updateRolesView.GroupIds == null))
        {
            throw new InvalidArgumentException(ErrorCode.UserInvalidUpdateRolesView, nameof(updateRolesView));
        }

        if (updateRolesView.UserIds != null && updateRolesView.GroupIds != null)
        {
            throw new InvalidArgumentException(ErrorCode.UserInvalidUpdateRolesView, nameof(updateRolesView));
        }

        // to later add role names to audit logging
        var roleNameDict = context.SecurityRoles.ToDictionary(x => x.Id, x => x.Name);

        // Null added or removed lists become empty lists, so the database calls and the audit
        // helper can enumerate them without checks.
        var addedRoleIds = updateRolesView.AddedRoleIds?.ToList() ?? [];
        var removedRoleIds = updateRolesView.RemovedRoleIds?.ToList() ?? [];

        if (updateRolesView.UserIds != null)
        {
            // Callers cannot change their own roles through this bulk path; the whole request is
            // refused if their id is listed.
            if (updateRolesView.UserIds.Contains(currentUserId))
            {
                throw new InvalidArgumentException(ErrorCode.CanNotUpdateCurrentUserRoles, "UserIds", "Cannot change current user's role");
            }

            var users = (await SecurityDatabaseService.GetUsersByIdAsync(context, updateRolesView.UserIds).ConfigureAwait(false)).ToList();
            // Every requested id must match a user, or nothing is changed at all. The check runs
            // before any roles are updated.
            if (users.Count != updateRolesView.UserIds.Count())
            {
                throw new InvalidArgumentException(ErrorCode.NotFoundUser, "UserIds");
            }

            foreach (var user in users)
            {
                // The role ids held before the update are read first, so the audit entry can
                // compare old and new names.
                var oldRoleIds = SecurityDatabaseService.GetRolesByUserId(context, user.Id).Select(x => x.Id).ToList();
                await SecurityDatabaseService.UpdateRolesForUserByRoleIdAsync(context, user, addedRoleIds, removedRoleIds).ConfigureAwait(false);

                AuditLogRolesUpdated(roleNameDict, oldRoleIds, addedRoleIds, removedRoleIds, user);
            }

            // All updated users are logged off in one request after the loop.
            if (users.Count > 0)
            {
                BrowserNotificationService.SendLogoffUsersRequest(users.Select(x => x.Id), "common_permission_change_forced_logout_explanation");
            }
        }
        else if (updateRolesView.GroupIds != null)
        {

            var groups = (await SecurityDatabaseService.GetGroupsByIdAsync(context, updateRolesView.GroupIds).ConfigureAwait(false)).ToList();
            // The ids are materialised once and reused for the count check and for the member
            // lookup below.
            var groupsIds = updateRolesView.GroupIds as IReadOnlyList<int> ?? updateRolesView.GroupIds.ToList();
            if (groups.Count != groupsIds.Count)
            {
                throw new InvalidArgumentException(ErrorCode.GroupNotFound, "GroupIds");
            }

            foreach (var group in groups)
            {
                // The group's current role ids are captured before the update for the audit
                // comparison.
                var roleIds = (await SecurityDatabaseService.GetRolesByGroupId(context, group.Id).ConfigureAwait(false)).Select(x => x.Id).ToList();
                await SecurityDatabaseService.UpdateRolesForGroupByRoleIdAsync(context, group, addedRoleIds, removedRoleIds)
                    .ConfigureAwait(false);

                AuditLogRolesUpdated(roleNameDict, roleIds, addedRoleIds, removedRoleIds, group);
            }

            // Members of all the listed groups are collected in one query and logged off together.
            var userIds = await SecurityDatabaseService.GetUserIdsByGroupIds(context, groupsIds);
            if (userIds.Count > 0)
            {
                BrowserNotificationService.SendLogoffUsersRequest(userIds, "common_permission_change_forced_logout_explanation");
            }
        }
    }

    /// <summary>
    /// Retrieve groups.
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="roleId">Id of the role to filter the retrieved groups.</param>
    /// <param name="query">Filter term</param>
    /// <param name="sortProperty">Property to sort by</param>
    /// <param name="sortAsc">Sort ascending.</param>
    /// <param name="skip">Number of items to skip.</param>
    /// <param name="take">Number of items to take.</param>
    /// <param name="ldapConnectionConfigurationId">Filter by LDAP connection ID</param>
    /// <param name="source">Filter by source</param>
    /// <returns>Paginated result with groups</returns>
    public async Task<PaginatedItems<UserGroupView>> GetGroupsAsync(ApplicationDbContext context, int? roleId, string query,
        string sortProperty, bool sortAsc, int skip, int take, int? ldapConnectionConfigurationId = null,
        string source = null)
    {
        // Filtering, sorting and paging all happen in the database service. Role names are then
        // looked up only for the groups on the returned page.
        var groups = await SecurityDatabaseService.GetGroupsAsync(context, roleId, query, sortProperty, sortAsc, skip, take, ldapConnectionConfigurationId, source).ConfigureAwait(false);
        var groupRoleMappings = SecurityDatabaseService.GetGroupIdRoleNameMappings(context, groups.Items.Select(x => x.Id));

        return new PaginatedItems<UserGroupView>
        {
            TotalCount = groups.TotalCount,
            Items = CreateGroupViews(groups.Items, groupRoleMappings).ToList()
        };
    }

    /// <summary>
    /// Creates new user group.
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="groupInputView">Group input view object.</param>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException.</exception>
    public async Task<SecurityGroup> CreateGroup(ApplicationDbContext context, UserGroupInputView groupInputView)
    {
        if (groupInputView == null)
        {
            throw new InvalidArgumentException(ErrorCode.NullInput, nameof(groupInputView));
        }

        // Only groups of the DRATAVO_Identity source can be created here. Other sources are
        // rejected before the name is checked.
        if (groupInputView.Source != IDPSource.DRATAVO_Identity)
        {
            throw new InvalidArgumentException(ErrorCode.UserGroupUnsupportedSource, nameof(groupInputView.Source));
        }

        if (string.IsNullOrWhiteSpace(groupInputView.Name))
        {
            throw new InvalidArgumentException(ErrorCode.UserGroupInvalidName, $"Invalid user group name \"{groupInputView.Name}\"");
        }

        // Group names must be unique; an existing group with the same name stops creation.
        if (await SecurityDatabaseService.GetGroupByName(context, groupInputView.Name) != null)
        {
            throw new InvalidArgumentException(ErrorCode.UserGroupNameDuplicate, groupInputView.Name,
                $"User group with name {groupInputView.Name} already exists.");
        }

        // The name doubles as the external id, so for these groups a lookup by external id is the
        // same as a lookup by name.
        var securityGroup = new SecurityGroup
        {
            Name = groupInputView.Name,
            ExternalId = groupInputView.Name,
            Source = IDPSource.DRATAVO_Identity.ToString()
        };

        await SecurityDatabaseService.CreateGroup(context, securityGroup);

        return securityGroup;
    }

    /// <summary>
    /// Updates group.
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="groupView">Group update view.</param>
    /// <exception cref="InvalidArgumentException">InvalidArgumentException.</exception>
    /// <exception cref="InvalidStateException">InvalidStateException.</exception>
    /// <exception cref="EntityNotFoundException">EntityNotFoundException.</exception>
    public async Task UpdateGroup(ApplicationDbContext context, UserGroupUpdateView groupView)
    {
        if (groupView == null)
        {
            throw new InvalidArgumentException(ErrorCode.NullInput, nameof(groupView));
        }

        if (string.IsNullOrWhiteSpace(groupView.Name))
        {
            throw new InvalidArgumentException(ErrorCode.UserGroupInvalidName, $"Invalid user group name \"{groupView.Name}\"");
        }

        var groupByName = await SecurityDatabaseService.GetGroupByName(context, groupView.Name);
        // A group found under the new name that has the same id means the name is unchanged, so it
        // is not a duplicate.
        if (groupByName != null && groupByName.Id != groupView.Id)
        {
            throw new InvalidArgumentException(ErrorCode.UserGroupNameDuplicate, groupView.Name,
                $"User group with name {groupView.Name} alredy exists.");
        }

        // When the name is unchanged, the group found by name is reused. Otherwise it is loaded by
        // id, and a missing id is reported as GroupNotFound.
        var group = groupByName ?? await SecurityDatabaseService.GetGroupByInternalId(context, groupView.Id);
        if (group == null)
        {
            throw new EntityNotFoundException(ErrorCode.GroupNotFound, groupView.Id, $"User group with id {groupView.Id} does not exist.");
        }

        // Only DRATAVO_Identity groups can be edited; groups from other sources raise
        // InvalidStateException.
        if (group.Source != IDPSource.DRATAVO_Identity.ToString())
        {
            throw new InvalidStateException(ErrorCode.UserGroupUnsupportedSource, group.Source);
        }

        // The external id follows the name, keeping the rule that CreateGroup sets for these
        // groups.
        group.Name = groupView.Name;
        group.ExternalId = groupView.Name;
        await context.SaveChangesAsync();
    }

    public async Task DeleteGroups(ApplicationDbContext context, int[] groupIds)
    {
        // Only groups whose source is DRATAVO_Identity or Ldap are eligible for deletion. The
        // groups actually deleted are what the audit entry records.
        var deleted = await SecurityDatabaseService.DeleteGroupsByIdAsync(context, groupIds, [IDPSource.DRATAVO_Identity.ToString(), IDPSource.Ldap.ToString()]).ConfigureAwait(false);
        AuditLoggingService.UserGroupDeleted(deleted);
    }

    public async Task<SecurityGroup> UpsertExternalGroupAsync(ApplicationDbContext context, SecurityGroup externalGroup, IEnumerable<int> roleIds = null)
    {
        var upsertedGroup = await SecurityDatabaseService.UpsertExternalGroupAsync(context, externalGroup);
        // Roles are assigned only when roleIds is non-null. Passing null leaves the group's
        // existing roles unchanged.
        if (roleIds != null)
        {
            await SecurityDatabaseService.AssignRolesToGroupByRoleIdAsync(context, upsertedGroup, roleIds);
        }

        return upsertedGroup;
    }

    public async Task<SecurityUser> UpsertExternalUserAsync(ApplicationDbContext context, SecurityUser externalUser, IEnumerable<int> roleIds = null)
    {
        // Same pattern as the group upsert: roles are assigned only when a non-null roleIds is
        // given.
        var upsertedUser = await SecurityDatabaseService.UpsertExternalUserAsync(context, externalUser);
        if (roleIds != null)
        {
            await SecurityDatabaseService.AssignRolesToUserByRoleIdAsync(context, upsertedUser, roleIds);
        }

        return upsertedUser;
    }

    public async Task<List<SecurityGroup>> GetExternalGroupAsync(ApplicationDbContext context, IDPSource? source, int? connectionId)
    {
        return await SecurityDatabaseService.GetExternalGroupAsync(context, source, connectionId);
    }

    public async Task<List<SecurityRole>> GetRolesByExternalGroupIds(ApplicationDbContext context, IDPSource source, string[] externalGroupIds)
    {
        return await SecurityDatabaseService.GetRolesByExternalGroupIds(context, source, externalGroupIds);
    }

    public async Task<List<SecurityUser>> GetExternalUsersAsync(ApplicationDbContext context, bool onlyActive, IDPSource? source, int? connectionId)
    {
        return await SecurityDatabaseService.GetExternalUsersAsync(context, onlyActive, source, connectionId);
    }

    private async Task<IEnumerable<UserView>> CreateUserViews(IEnumerable<SecurityUser> users, Dictionary<int, List<string>> userRoleMappings, Dictionary<int, List<string>> userGroupMappings, IEnumerable<int> sortedUserIds)
    {
        var userViews = new List<UserView>();
        // The output follows sortedUserIds, not the order of users. An id with no matching user is
        // skipped, and a user with no mapping entry gets null roles or groups.
        foreach (var userId in sortedUserIds)
        {
            List<string> roles = null;
            if (userRoleMappings.ContainsKey(userId))
            {
                roles = userRoleMappings[userId];
            }

            List<string> groups = null;
            if (userGroupMappings.ContainsKey(userId))
            {
                groups = userGroupMappings[userId];
            }

            // FirstOrDefault scans the whole user list for each id, so the cost grows with users
            // times ids.
            var user = users.FirstOrDefault(x => x.Id == userId);
            if (user != null)
            {
                userViews.Add(new UserView(user, roles, groups));
            }
        }

        return userViews;
    }

    private IEnumerable<UserGroupView> CreateGroupViews(IEnumerable<SecurityGroup> groups, Dictionary<int, List<string>> groupRoleMappings)
    {
        var groupViews = new List<UserGroupView>();
        foreach (var group in groups)
        {
            List<string> roles = null;
            // A group with no role mapping gets null roles instead of an empty list.
            if (groupRoleMappings.ContainsKey(group.Id))
            {
                roles = groupRoleMappings[group.Id];
            }

            groupViews.Add(new UserGroupView(group, roles));
        }

        return groupViews;
    }

    private string ConvertUserDataToCSV(SecurityUser user)
    {
        // One CSV row is built from the user's readable and writable public properties, minus the
        // scrubbed names in SetupMapFromData.
        var dataMap = SetupMapFromData(user);

        // Headings are the property names in upper case. They keep the same order as the values,
        // because both come from the same dictionary.
        string[] headings = dataMap.Keys.ToArray();
        for (int i = 0; i < headings.Length; i++)
        {
            headings[i] = headings[i].ToUpper();
        }

        // The user's values form the only data row. Null property values are passed on as null
        // cells.
        var data = new List<string[]> { dataMap.Values.ToArray() };

        return CSVBuilder.Build(headings, data);
    }

    private Dictionary<string, string> SetupMapFromData<T>(T data)
    {
        var map = new Dictionary<string, string>();

        // Reflection reads the runtime type's public instance properties, so any such property
        // added to the user later is exported automatically unless its name is scrubbed.
        PropertyInfo[] properties = data.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

        //Fields that could potentially be in the SecurityUser object in the future and shouldn't be part of the profile data set
        var scrubbedFieldNamesSet = new List<string>() { "PasswordHash", "SecurityStamp" };

        foreach (var prop in properties)
        {
            // Only properties that can be both read and written are exported, and PasswordHash and
            // SecurityStamp are always left out.
            if (prop.CanRead && prop.CanWrite && !scrubbedFieldNamesSet.Contains(prop.Name))
            {
                map.Add(prop.Name, prop.GetValue(data, null)?.ToString());
            }
        }

        return map;
    }

    private async Task<string> ComputeUniqueUserNameAsync(ApplicationDbContext context, SecurityUser securityUser, string currentUsername)
    {
        // The first non-blank value wins: user name, then email, then full name with spaces turned
        // into dots ("First Last" becomes "First.Last"), and finally NoUserNameTemplate.
        var name = !string.IsNullOrWhiteSpace(securityUser.UserName) ? securityUser.UserName
            : !string.IsNullOrWhiteSpace(securityUser.Email) ? securityUser.Email
            : !string.IsNullOrWhiteSpace(securityUser.FullName) ? securityUser.FullName.Replace(' ', '.')
            : NoUserNameTemplate;

        // If the candidate already equals the stored name, it is kept without asking the database
        // service for a unique variant.
        if (!string.IsNullOrEmpty(currentUsername) && name == currentUsername)
        {
            return currentUsername;
        }

        // The uniqueness step, and any change it makes to the name, belongs to the database
        // service.
        return await SecurityDatabaseService.ComputeUniqueUserNameAsync(context, name).ConfigureAwait(false);
    }

    /// Ensures that the view object passed in is consistent in:
    /// Guaranteed that permission list given in input is enforced to be complete / independent of calling processes / thoughtfulness
    /// * permission list is complete
    /// * restricted access permissions are consistent with heat-mapped permission
    public static void EnsurePermissionsAreConsistent(RolePermissionsView rolePermissions)
    {
        // Dictionary.Add throws ArgumentException if the input lists the same permission type
        // twice, so duplicates are rejected instead of merged.
        IDictionary<PermissionTypes, FunctionPermissions> permissionDict = new Dictionary<PermissionTypes, FunctionPermissions>();
        foreach (var permission in rolePermissions.Permissions)
        {
            permissionDict.Add(permission.PermissionType, permission.Access);
        }

        // A null or empty DeviceGroupIds list means unrestricted groups, which gives full
        // Create|Read|Update|Delete on AccessToAllDeviceGroups. A non-empty list sets it to None.
        var deviceGroupsIsNotEmpty = rolePermissions.DeviceGroupIds is { Count: > 0 };
        PermissionTypesHelper.SetPermission(permissionDict, PermissionTypes.AccessToAllDeviceGroups,
            deviceGroupsIsNotEmpty ? FunctionPermissions.None : (FunctionPermissions.Create | FunctionPermissions.Read | FunctionPermissions.Update | FunctionPermissions.Delete));

        // The same rule applies to device types. A role restricted to specific types loses
        // AccessToAllDeviceTypes, and an unrestricted one gets full access to it.
        var deviceTypesIsNotEmpty = rolePermissions.DeviceTypeIds is { Count: > 0 };
        PermissionTypesHelper.SetPermission(permissionDict, PermissionTypes.AccessToAllDeviceTypes,
            deviceTypesIsNotEmpty ? FunctionPermissions.None : (FunctionPermissions.Create | FunctionPermissions.Read | FunctionPermissions.Update | FunctionPermissions.Delete));

        // Write back whatever you modified
        foreach (var permission in rolePermissions.Permissions)
        {
            // Each listed permission takes its possibly adjusted value, and its type is removed
            // from the dictionary. What remains are entries SetPermission added that were not in
            // the input.
            permission.Access = permissionDict[permission.PermissionType];
            permissionDict.Remove(permission.PermissionType);
        }

        // Add remaining permissions not in the list
        if (permissionDict.Count > 0)
        {
            // The existing List is reused when possible. Otherwise a copy is made, extended, and
            // assigned back, so the caller's view always ends up holding the added entries.
            var permissionsList = rolePermissions.Permissions as List<PermissionView> ?? [.. rolePermissions.Permissions];
            permissionsList.AddRange(permissionDict.Select(missedPermission => new PermissionView
            {
                PermissionType = missedPermission.Key,
                Access = missedPermission.Value
            }));
            rolePermissions.Permissions = permissionsList;
        }
    }

    public async Task<PermissionAccessMappings> GetAllPermissionAccessMappingsForApiClientAsync(
        ApplicationDbContext context, string clientId)
    {
        var permissionDict = await SecurityDatabaseService.GetPermissionsByApiClientIdAsync(context, clientId).ConfigureAwait(false);
        // A client with no permissions gets both heatmap flags false, the same as a single role in
        // the role-based method.
        if (permissionDict.Count == 0)
        {
            return new PermissionAccessMappings(permissionDict, false, false);
        }
        // Every device action permission must be present and readable. Unlike the role-based
        // method, a permission with no entry counts as no access here.
        var hasAccessToAllDevices = PermissionTypesHelper.DeviceActionPermissions.All(x =>
            permissionDict.TryGetValue(x, out var functionPermissions) && functionPermissions.CanRead());

        var hasHeatmapDeviceGroupsReadPermission = permissionDict.TryGetValue(PermissionTypes.AccessToAllDeviceGroups, out var heatmapDeviceGroupsFunctionPermissions) && heatmapDeviceGroupsFunctionPermissions.CanRead();
        var hasHeatmapDeviceTypesReadPermission = permissionDict.TryGetValue(PermissionTypes.AccessToAllDeviceTypes, out var heatmapDeviceTypesFunctionPermissions) && heatmapDeviceTypesFunctionPermissions.CanRead();

        // Device groups are reported empty unless the client can read AccessToAllDeviceGroups and
        // every device action permission.
        var deviceGroupIsEmpty = !(hasHeatmapDeviceGroupsReadPermission && hasAccessToAllDevices);
        var deviceTypeIsEmpty = !(hasHeatmapDeviceGroupsReadPermission && hasHeatmapDeviceTypesReadPermission);


        return new PermissionAccessMappings(permissionDict, deviceGroupIsEmpty, deviceTypeIsEmpty);
    }

    /// <summary>
    /// Forces logout of the local and LDAP users with the provided userIds
    /// and removes their refresh tokens
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="userIds">userIds to log out</param>
    /// <returns></returns>
    public async Task ForceLogoutUsersAsync(ApplicationDbContext context, IEnumerable<int> userIds)
    {
        // Duplicate ids collapse into one. A null or empty input returns quietly without touching
        // anything.
        var idSet = userIds?.ToHashSet();
        if (idSet == null || idSet.Count == 0)
        {
            return;
        }

        var users = (await SecurityDatabaseService.GetUsersByIdAsync(context, idSet)).ToDictionary(x => x.Id);
        foreach (var id in idSet)
        {
            // Every id must exist and belong to a Local or Ldap user. A single bad id rejects the
            // whole call before any logout happens.
            if (!users.TryGetValue(id, out var securityUser) || securityUser.Source != nameof(IDPSource.Local) && securityUser.Source != nameof(IDPSource.Ldap))
            {
                throw new InvalidArgumentException(ErrorCode.NotFoundUser, "userIds", $"Invalid user id {id}");
            }
        }

        Log.Debug("Force logout following users: {Users}", string.Join(", ", idSet));
        // Sessions are ended in the database first, then refresh tokens are deleted, then browsers
        // are notified, and finally the logout is audited.
        await SecurityDatabaseService.ForceLogoutUsersAsync(context, idSet);
        await OAuthApiService.DeleteRefreshTokensAsync(context, idSet);
        BrowserNotificationService.SendLogoffUsersRequest(idSet, "common_manually_forced_logout_explanation");

        AuditLoggingService.UsersForceLogout(users.Values.ToList());
    }

    // Return a copy of user with only the properties that we want to audit
    private static SecurityUser Clone(SecurityUser u, bool skipPassword = false) => new()
    {
        Id = u.Id,
        IsEnabled = u.IsEnabled,
        FullName = u.FullName,
        Email = u.Email,
        PasswordHash = skipPassword ? null : u.PasswordHash,
        UserName = u.UserName,
        Anonymized = u.Anonymized,
        IsPasswordChangeRequired = u.IsPasswordChangeRequired,
        LastLogin = u.LastLogin,
        LastPasswordChange = u.LastPasswordChange,
        Source = u.Source,
        ExternalId = u.ExternalId,
        Created = u.Created,
        LastModified = u.LastModified,
        IsLoggedIn = u.IsLoggedIn,
        FailedLoginAttempts = u.FailedLoginAttempts,
        IsLockedOut = u.IsLockedOut,
        LockedOutUntil = u.LockedOutUntil,
        DomainName = u.DomainName,
        LdapConnectionConfigurationId = u.LdapConnectionConfigurationId
    };

    /// <summary>
    /// Role ids not in roleNameDict are dropped from both name lists instead of raising an error.
    /// </summary>
    private void AuditLogRolesUpdated<T>(IDictionary<int, string> roleNameDict, IReadOnlyList<int> oldRoleIds, IEnumerable<int> addedRoleIds,
            IEnumerable<int> removedRoleIds, T entity)
    {
        // Including all admin roles in audit logs
        var oldRoleNames = oldRoleIds.Where(roleNameDict.ContainsKey).Select(id => roleNameDict[id]).ToList();
        // The new set is the old ids minus the removed ones plus the added ones, without
        // duplicates. For old [1,2], removed [2] and added [3], the new names are those of roles 1
        // and 3.
        var newRoleNames = oldRoleIds.Where(id => !removedRoleIds.Contains(id)).Concat(addedRoleIds).Distinct().ToList()
            .Where(roleNameDict.ContainsKey).Select(id => roleNameDict[id]).ToList();

        // Only groups and users are audited. Any other entity type passes through without an
        // entry.
        switch (entity)
        {
            case SecurityGroup group:
                AuditLoggingService.GroupRolesUpdated(group.Id, group.Name, newRoleNames, oldRoleNames);
                break;
            case SecurityUser user:
                AuditLoggingService.UserRolesUpdated(user.Id, user.UserName, newRoleNames, oldRoleNames);
                break;
        }
    }
}
