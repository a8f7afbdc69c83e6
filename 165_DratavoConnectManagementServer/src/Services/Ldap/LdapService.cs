/*
 * Connects an LDAP directory to the application's security database: it authenticates logins,
 * searches directory users and groups for import, imports them as external principals and keeps
 * group memberships in step. Most operations resolve a connection configuration through the
 * configuration manager, open a disposable directory context for it and pass the results to the
 * security service. Search results go into per-connection caches keyed by SID, so a later import
 * of the same principals can skip a directory lookup. Init must supply the security service before
 * any method that touches it runs. Activating or deactivating a connection writes an audit entry,
 * and activation also clears directory caches and triggers a cache preload job.
 */
using System.Reflection;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Directories;
using UnauthorizedException = Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions.UnauthorizedAccessException;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using UserPrincipal = Dratavo.Connect.Directories.Models.UserPrincipal;
using GroupPrincipal = Dratavo.Connect.Directories.Models.GroupPrincipal;
using Dratavo.Connect.Common;
using System.Diagnostics;
using Dratavo.Connect.Directories;
using Dratavo.Connect.Directories.Models;
using Ser = Serilog;

namespace Dratavo.Connect.ManagementServer.Services.Ldap;

public class LdapService : ILdapService
{
    /// <summary>
    /// The logger is resolved by reflection at static initialisation, so every entry carries this
    /// class as its source context.
    /// </summary>
    private static readonly Ser.ILogger Log = Ser.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

    private readonly ILdapConfigurationManager ldapConfigurationManager;
    private readonly IDirectoryService directoryService;
    private readonly IAuditLoggingService auditLoggingService;
    private readonly ILdapCachePreloadSchedulerService ldapCachePreloadSchedulerService;
    /// <summary>
    /// This field is not readonly and the constructor does not set it. It stays null until Init
    /// runs, so any call through it before then throws NullReferenceException.
    /// </summary>
    private ISecurityService securityService;
    /// <summary>
    /// Both caches are keyed by connection id plus SID. The search methods fill them, and the
    /// import methods read them before falling back to the directory.
    /// </summary>
    private readonly LdapResponseCache<UserPrincipal> userCache = new();
    private readonly LdapResponseCache<GroupPrincipal> groupCache = new();

    /// <summary>
    /// Caps search results. The cap is applied after sorting and after already-imported principals
    /// are removed.
    /// </summary>
    private const int CollectionMaxLimit = 1000;

    public LdapService(
        ILdapConfigurationManager ldapConfigurationManager,
        IDirectoryService directoryService,
        IAuditLoggingService auditLoggingService,
        ILdapCachePreloadSchedulerService ldapCachePreloadSchedulerService)
    {
        this.ldapConfigurationManager = ldapConfigurationManager;
        this.directoryService = directoryService;
        this.auditLoggingService = auditLoggingService;
        this.ldapCachePreloadSchedulerService = ldapCachePreloadSchedulerService;
    }

    /// <summary>
    /// Exposes the injected manager, so callers work with the same instance this service uses.
    /// </summary>
    public ILdapConfigurationManager ConfigurationManager => ldapConfigurationManager;

    public void Init(ISecurityService securityService) =>
        this.securityService = securityService;

    /// <summary>
    /// Returns null for every failure: no connection, rejected credentials, a user outside any
    /// imported group, or any exception. A known user is re-synchronised, and an unknown user is
    /// imported on first login.
    /// </summary>
    public async Task<SecurityUser> TryAuthenticateSyncWithDbUserAsync(ApplicationDbContext dbContext, string username, string password)
    {
        try
        {
            // Called without an id. Activation treats the same call's result as the currently
            // active connection.
            var connection = await ldapConfigurationManager.GetAsync(dbContext);
            if (connection is null)
                return null;

            using var directoryContext = directoryService.CreateContext(connection);
            // A null result means the directory rejected the credentials or found no matching
            // user.
            var ldapUser = directoryContext.Authenticate(username, password);
            if (ldapUser == null)
                return null;

            // The lookup matches on both SID and connection id, so the same SID under another
            // connection counts as a different user.
            var ldapUserInDb = await securityService.GetSecurityUserByLdapIdAsync(dbContext, ldapUser.Sid, connection.Id);

            // SyncUserWithLdapAsync can throw if the connection is inactive or the user has left
            // the directory. The catch below turns that into a null login result.
            if (ldapUserInDb is not null)
                await SyncUserWithLdapAsync(dbContext, ldapUserInDb);
            else
                return await ImportUserOnLoginAsync(dbContext, connection, directoryContext, ldapUser);

            return ldapUserInDb;
        }
        catch (Exception ex)
        {
            // Falls back to "?" so the log template never receives a null username.
            Log.Error(ex, "Failed to authenticate {Username}", username ?? "?");
            return null;
        }
    }

    /// <summary>
    /// Imports the user only if they belong to at least one group already imported from this
    /// connection. The import passes an empty role array.
    /// </summary>
    private async Task<SecurityUser> ImportUserOnLoginAsync(ApplicationDbContext dbContext, LdapConnectionConfiguration connection, IDirectoryServiceContext directoryContext, UserPrincipal ldapUser)
    {
        // Collects the SIDs of the directory groups the authenticated user belongs to.
        var adUserGroups = directoryContext.GetPrincipalGroups(ldapUser)?.Select(x => x.Sid).ToArray();
        var userGroupLdapSecurityGroups = await securityService.GetGroupsByLdapIdsAsync(dbContext, adUserGroups, connection.Id);
        if (!userGroupLdapSecurityGroups.Any())
        {
            // User is not a member of any groups imported from the same ldap server
            return null;
        }

        // Returns the upserted entity, which becomes the login result.
        return await ImportUsersAsync(dbContext, ldapUser, [], connection, directoryContext);
    }

    /// <summary>
    /// With groupsOnly set, profile fields are not rewritten and only group memberships are
    /// refreshed. Users from other sources, or with no connection id, are skipped silently.
    /// </summary>
    public async Task SyncUserWithLdapAsync(ApplicationDbContext dbContext, SecurityUser user, bool groupsOnly = false)
    {
        try
        {
            if (user.Source != IDPSource.Ldap.ToString() ||
                user.LdapConnectionConfigurationId == null)
                return;

            var connection = await ldapConfigurationManager.GetAsync(dbContext, user.LdapConnectionConfigurationId);
            if (!connection.IsActive)
            {
                var exception = new UnauthorizedException(ErrorCode.LdapConnectionNoLongerActive, "LDAP connection no longer active");
                Log.Error("LDAP connection no longer active");
                throw exception;
            }

            using var context = directoryService.CreateContext(connection);
            var ldapUser = context.GetUserBySid(user.ExternalId);
            if (ldapUser == null)
            {
                // The user is disabled before the exception is thrown, so the account stays
                // disabled even though the caller only sees the error.
                await securityService.DisableUsers(dbContext, [user.Id]);
                var exception = new UnauthorizedException(ErrorCode.LdapUserNotFoundInLdap, "User no longer available in LDAP");
                Log.Error("User no longer available in LDAP");
                throw exception;
            }

            if (!groupsOnly)
            {
                // Copies current directory attributes onto the existing entity and upserts it with
                // null role ids, whereas imports pass an array.
                LdapMapper.MapToSecurityUser(ldapUser, user);
                await securityService.UpsertExternalUserAsync(dbContext, user, null);
            }

            // Membership sync runs in both modes, using the directory user fetched above.
            await SyncUserWithAlreadyImportedLdapGroupsAsync(dbContext, context, ldapUser, user, connection);

            Log.Debug("LDAP user {UserUserName} synchronized", user?.UserName ?? "");
        }
        catch (Exception ex)
        {
            // Logs the error, then rethrows the original exception unchanged. The null-conditional
            // keeps logging working even when user is null.
            Log.Error(ex, "Failed to synchronize the LDAP user {UserUserName}", user?.UserName ?? "");
            throw;
        }
    }

    /// <summary>
    /// The previous active connection is read before activation, so the audit entry can record both
    /// the old and the new connection.
    /// </summary>
    public async Task<LdapConnectionConfiguration> ActivateDirectoryConnectionAsync(ApplicationDbContext context, int ldapConnectionId)
    {
        try
        {
            var previousActiveConnection = await ldapConfigurationManager.GetAsync(context);
            var result = await ldapConfigurationManager.ActivateAsync(context, ldapConnectionId);

            // This clears the directory service's caches, not userCache or groupCache here, which
            // are already separated by connection id. The preload job is triggered after clearing.
            directoryService.ClearCaches();
            ldapCachePreloadSchedulerService.TriggerJob();

            Log.Information("Ldap connection {ActiveConnectionName} (id = {LdapConnectionId}) is activated", result?.Name ?? "", ldapConnectionId);
            auditLoggingService.LdapConnectionActivated(previousActiveConnection, result);

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to activate LDAP connection (id = {LdapConnectionId})", ldapConnectionId);
            throw;
        }
    }

    /// <summary>
    /// When no connection is found, this does nothing and writes no audit entry. Unlike activation,
    /// it neither clears caches nor triggers the preload.
    /// </summary>
    public async Task DeactivateDirectoryConnectionAsync(ApplicationDbContext context)
    {
        try
        {
            var previousActiveConnection = await ldapConfigurationManager.GetAsync(context);
            if (previousActiveConnection is null)
                return;

            await ldapConfigurationManager.DeactivateAsync(context);

            Log.Information("Active LDAP connection was deactivated");
            auditLoggingService.LdapConnectionDeactivated(previousActiveConnection);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to deactivate current active LDAP connection");
            throw;
        }
    }

    public async Task<List<UserPrincipal>> SearchUsersAsync(ApplicationDbContext dbContext, string expression, int? directoryId = null)
    {
        try
        {
            // directoryId is passed straight through, so null selects whatever the manager returns
            // when no id is given.
            var connection = await ldapConfigurationManager.GetAsync(dbContext, directoryId);

            using var context = directoryService.CreateContext(connection);
            var source = context.SearchUsers(expression);
            // Every hit is cached, including already-imported users and hits beyond the cap, so a
            // later import can reuse any of them.
            foreach (var ldapUser in source)
            {
                userCache.SetItem(connection.Id, ldapUser.Sid, ldapUser);
            }

            // Builds a hash set of the SIDs already imported for this connection, so each
            // exclusion check is constant-time.
            var importedUsers = await securityService.GetExternalUsersAsync(dbContext, true, IDPSource.Ldap, connection.Id);
            var importedUserSids = importedUsers.Select(x => x.ExternalId).ToHashSet();

            // Example: 1500 hits with 200 already imported are sorted by UserName, leaving 1300
            // candidates, and the first 1000 are returned.
            return source.OrderBy(x => x.UserName).Where(x => !importedUserSids.Contains(x.Sid)).Take(CollectionMaxLimit).ToList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to search users by expression: {Expression}", expression ?? "");
            throw;
        }
    }

    public async Task<List<GroupPrincipal>> SearchGroupsAsync(ApplicationDbContext dbContext, string expression, int? directoryId = null)
    {
        try
        {
            var connection = await ldapConfigurationManager.GetAsync(dbContext, directoryId);

            using var context = directoryService.CreateContext(connection);
            var source = context.SearchGroups(expression);
            foreach (var ldapGroup in source)
            {
                groupCache.SetItem(connection.Id, ldapGroup.Sid, ldapGroup);
            }

            // Same exclusion as for users, but checked against external groups of this connection.
            var importedGroups = await securityService.GetExternalGroupAsync(dbContext, IDPSource.Ldap, connection.Id);
            var importedGroupSids = importedGroups.Select(x => x.ExternalId).ToHashSet();

            // Sorted by DisplayName before the imported groups are removed and the cap is applied.
            return source.OrderBy(x => x.DisplayName).Where(x => !importedGroupSids.Contains(x.Sid)).Take(CollectionMaxLimit).ToList();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to search groups by expression: {Expression}", expression ?? "");
            throw;
        }
    }

    /// <summary>
    /// Opens one directory context per view. Distinct only removes duplicate SIDs within a single
    /// view. The first failure stops every remaining user and view, and the exception is rethrown.
    /// </summary>
    public async Task ImportUsersAsync(ApplicationDbContext dbContext, IReadOnlyList<LdapUsersImportView> usersImportViews)
    {
        // Declared outside the loops so the catch can report the user being processed when the
        // failure happened.
        string lastUserSid = null;
        string lastUserFirstName = null;
        string lastUserLastName = null;

        foreach (var importView in usersImportViews)
        {
            try
            {
                var connection = await ldapConfigurationManager.GetAsync(dbContext, importView.LdapConnectionId);

                using var context = directoryService.CreateContext(connection);

                foreach (var sid in importView.UserSids.Distinct())
                {
                    lastUserSid = sid;
                    // A cached search result is used first, and the directory is asked only on a
                    // cache miss.
                    var user = userCache.GetItem(connection.Id, sid) ?? context.GetUserBySid(sid);
                    lastUserFirstName = user.FirstName;
                    lastUserLastName = user.LastName;

                    await ImportUsersAsync(dbContext, user, importView.RoleIds.ToArray(), connection, context);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to a user (sid = {LastUserSid}, {LastUserFirstName} {LastUserLastName}) from LDAP source (id = {LdapConnectionId})",
                    lastUserSid ?? "-", lastUserFirstName ?? "", lastUserLastName ?? "", importView.LdapConnectionId ?? -1);
                throw;
            }
        }
    }

    /// <summary>
    /// Builds a fresh entity tagged with the LDAP source and this connection, fills it from the
    /// directory user and upserts it with the given roles. The returned entity is the one from the
    /// upsert, which is also the one synced and audited.
    /// </summary>
    public async Task<SecurityUser> ImportUsersAsync(ApplicationDbContext dbContext, UserPrincipal ldapUser, int[] roleIds, LdapConnectionConfiguration connection, IDirectoryServiceContext context)
    {
        var user = new SecurityUser { LdapConnectionConfigurationId = connection.Id, Source = IDPSource.Ldap.ToString()};
        LdapMapper.MapToSecurityUser(ldapUser, user);

        var importedUser = await securityService.UpsertExternalUserAsync(dbContext, user, roleIds);
        // Uses importedUser rather than the local object, so membership links attach to the entity
        // the security service returned.
        await SyncUserWithAlreadyImportedLdapGroupsAsync(dbContext, context, ldapUser, importedUser, connection);

        Log.Information("User (sid = {LdapUserSid}, {LdapUserFirstName} {LdapUserLastName} successfully imported) ", ldapUser.Sid ?? "?", ldapUser.FirstName ?? "", ldapUser.LastName ?? "");
        auditLoggingService.LdapUserImported(importedUser, connection);

        return importedUser;
    }

    /// <summary>
    /// Mirrors the user import. Each group is upserted, its already-imported members are linked and
    /// an audit entry is written. Any failure aborts the rest and is rethrown.
    /// </summary>
    public async Task ImportGroupsAsync(ApplicationDbContext dbContext, IReadOnlyList<LdapGroupsImportView> groupImportForms)
    {
        string lastGroupSid = null;
        string lastGroupName = null;

        foreach (var importForm in groupImportForms)
        {
            try
            {
                var connection = await ldapConfigurationManager.GetAsync(dbContext, importForm.LdapConnectionId);

                using var context = directoryService.CreateContext(connection);

                foreach (var sid in importForm.GroupSids.Distinct())
                {
                    lastGroupSid = sid;
                    // Checks the search cache first, then asks the directory.
                    var ldapGroup = groupCache.GetItem(connection.Id, sid) ?? context.GetGroupBySid(sid);
                    lastGroupName = ldapGroup.DisplayName;

                    // The domain name is set from the connection's display name.
                    var group = new SecurityGroup
                    {
                        Source = IDPSource.Ldap.ToString(),
                        Name = ldapGroup.DisplayName,
                        ExternalId = ldapGroup.Sid,
                        LdapConnectionConfigurationId = connection.Id,
                        DomainName = connection.Name
                    };
                    var importedGroup = await securityService.UpsertExternalGroupAsync(dbContext, group, importForm.RoleIds);
                    // Links the directory members of this group that exist as imported users to
                    // the upserted group.
                    await SyncGroupWithAlreadyImportedLdapUsersAsync(dbContext, context, ldapGroup, importedGroup, connection);

                    Log.Information("Group (sid = {LastGroupSid}, {LastGroupName} successfully imported) ", lastGroupSid ?? "?", lastGroupName ?? "");
                    auditLoggingService.LdapGroupImported(importedGroup, connection);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to import a group (sid = {LastGroupSid}, {LastGroupName}) from LDAP source (id = {LdapConnectionId})",
                    lastGroupSid ?? "-", lastGroupName ?? "", importForm.LdapConnectionId ?? -1);
                throw;
            }
        }
    }

    /// <summary>
    /// Passes the user's complete current list of directory group SIDs, so the security service can
    /// realign the user's LDAP group links for this connection.
    /// </summary>
    private async Task SyncUserWithAlreadyImportedLdapGroupsAsync(ApplicationDbContext dbContext, IDirectoryServiceContext context, UserPrincipal ldapUser, SecurityUser user, LdapConnectionConfiguration connection)
    {
        var ldapUserGroups = context.GetPrincipalGroups(ldapUser).Select(x => x.Sid).ToList();
        await securityService.ReassignUserToLdapExternalGroupsAsync(dbContext, user, ldapUserGroups, connection.Id);
    }

    private async Task SyncGroupWithAlreadyImportedLdapUsersAsync(ApplicationDbContext dbContext, IDirectoryServiceContext context, GroupPrincipal ldapGroup, SecurityGroup group, LdapConnectionConfiguration connection)
    {
        // Members are found by a directory search on the group SID, not read from the group object
        // itself.
        var groupMembersSids = context.SearchUsersByGroupSid(ldapGroup.Sid).Select(x => x.Sid).ToList();
        await securityService.ReassignUsersToLdapExternalGroupAsync(dbContext, group, groupMembersSids, connection.Id);
    }
}
