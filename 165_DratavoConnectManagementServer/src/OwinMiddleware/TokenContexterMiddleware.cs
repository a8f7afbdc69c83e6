/*
 * Resolves the caller of each request into a TokenUser and stores it, with the remote IP, in the
 * execution context that later filters such as ConnectAuthorizeFilter read. The token comes from
 * the connecttoken cookie or from a Bearer header. Users are looked up in a timeout cache shared
 * by all requests, with ComputeTokenUserAsync passed in to build an entry from the JWT, the
 * database user, its roles and its permission mappings. Requests without a usable token still get
 * a context with a null user, and then the next middleware runs.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.Primitives;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Caching;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using ExecutionContext = Dratavo.Connect.ManagementServer.Utilities.ExecutionContext;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.OwinMiddleware;

internal class TokenContexterMiddleware
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    private readonly RequestDelegate next;

    private IJwtService JwtService { get; }
    private ISecurityService SecurityService { get; }
    private ISecurityDatabaseService SecurityDatabaseService { get; }
    private IExecutionContextService ExecutionContextService { get; }
    private IMsDbContextFactory DbContextFactory { get; }
    private ILdapService LdapService { get; }

    /// <summary>
    /// Keyed by the raw token string and constructed with UserPermissionsCacheTimeSeconds as its
    /// timeout.
    /// </summary>
    private readonly NotBlockingTimeoutCache<string, TokenUser> tokenCache;
    private DateTimeOffset lastCacheCleanTime;

    /// <summary>
    /// Exact paths, compared ignoring case, that bypass token handling; this middleware defines no
    /// execution context for them.
    /// </summary>
    private readonly string[] skipEndpoints = ["/api/dcr/register"];

    public TokenContexterMiddleware(RequestDelegate next, IJwtService jwtService, ISecurityService securityService, ISecurityDatabaseService securityDatabaseService, IExecutionContextService executionContextService,
        IMsDbContextFactory dbContextFactory, ILdapService ldapService)
    {
        this.next = next;
        JwtService = jwtService;
        SecurityService = securityService;
        SecurityDatabaseService = securityDatabaseService;
        ExecutionContextService = executionContextService;
        DbContextFactory = dbContextFactory;
        LdapService = ldapService;

        tokenCache = new NotBlockingTimeoutCache<string, TokenUser>(TimeSpan.FromSeconds(MSParameterInfo.UserPermissionsCacheTimeSeconds));
        lastCacheCleanTime = DateTimeOffset.UtcNow;
    }

    public async Task Invoke(HttpContext context)
    {
        if (skipEndpoints.Any(x => string.Equals(x, context.Request.Path.Value, StringComparison.InvariantCultureIgnoreCase)))
        {
            await next(context).ConfigureAwait(false);
            return;
        }

        TokenUser tokenUser = null;

        // The cookie wins over the Authorization header when both are present.
        string jwtToken = context.Request.Cookies.Where(x => x.Key == "connecttoken").Select(x => x.Value).FirstOrDefault();
        if (jwtToken == null)
        {
            // Only a first header value starting with the exact, case-sensitive "Bearer " prefix
            // is used; "Bearer abc" yields the token "abc".
            if (context.Request.Headers.TryGetValue("Authorization", out StringValues values) && !StringValues.IsNullOrEmpty(values) && values.FirstOrDefault().StartsWith("Bearer "))
            {
                jwtToken = values.FirstOrDefault()["Bearer ".Length..];
            }
            else
            {
                jwtToken = null;
            }
        }

        if (jwtToken != null)
        {
            tokenUser = await tokenCache.Get(jwtToken, ComputeTokenUserAsync);
        }
        else
        {
            Log.Information("could not get token from cookie or auth header");
        }

        // Expired entries are removed on the first request after each full cache period, not on a
        // timer.
        if (DateTimeOffset.UtcNow.Subtract(lastCacheCleanTime).TotalSeconds > MSParameterInfo.UserPermissionsCacheTimeSeconds)
        {
            lastCacheCleanTime = DateTimeOffset.UtcNow;
            tokenCache.CleanExpired();
        }

        string ip = context.Connection.RemoteIpAddress?.ToString() ?? "";

        // Priority is High whenever a TokenUser exists, even one marked invalid.
        ExecutionContextService.DefineExecutionContext(new ExecutionContext { User = tokenUser, RemoteIpAddress = ip, Priority = tokenUser == null ? null : Common.ProcessingPriorities.Priorities.High });

        await next(context).ConfigureAwait(false);
    }

    private async Task<TokenUser> ComputeTokenUserAsync(string jwtToken)
    {
        var sw = Stopwatch.StartNew();
        var tokenUser = await JwtService.ReadJwtAsync(jwtToken).ConfigureAwait(false);
        // Null, invalid, SCIM and Connect results of ReadJwtAsync are returned as read, with no
        // database lookups; ConnectAuthorizeFilter handles them by those flags.
        if (tokenUser is { IsValid: true, IsScim: false, IsConnect: false })
        {
            try
            {
                using var dbContext = DbContextFactory.CreateNewApplicationDbContext();

                List<string> userRoleNames = null;

                // With UserId 0 the database user and role checks are skipped, and userRoleNames
                // stays null for the role-mapping lookup below.
                if (tokenUser.UserId != 0)
                {
                    var user = await SecurityService.GetSecurityUserById(dbContext, tokenUser.UserId, true);
                    // These checks only clear IsValid and keep computing permissions;
                    // ConnectAuthorizeFilter then answers 401 for the invalid user.
                    if (!user.IsEnabled)
                    {
                        Log.Information("user {TokenUserUserId} has been disabled.", tokenUser.UserId);
                        tokenUser.IsValid = false;
                    }

                    if (!user.IsLoggedIn)
                    {
                        Log.Information("user {TokenUserUserId} has been logged out.", tokenUser.UserId);
                        tokenUser.IsValid = false;
                    }

                    // An LDAP user is invalid when it has no LDAP configuration or that
                    // configuration is not active.
                    if (user.Source == IDPSource.Ldap.ToString())
                    {
                        if (user.LdapConnectionConfigurationId == null)
                        {
                            tokenUser.IsValid = false;
                        }
                        else if (!await LdapService.ConfigurationManager.IsActiveAsync(dbContext, user.LdapConnectionConfigurationId.Value))
                        {
                            tokenUser.IsValid = false;
                        }
                    }

                    (List<SecurityRole> roles, bool userHadNoRoles) = await SecurityService.GetUserEffectiveRoles(dbContext, user);

                    List<SecurityRole> userRolesWithOptionalDefault = roles;
                    // userHadNoRoles together with a non-empty list means GetUserEffectiveRoles
                    // supplied a default role, which is logged here as the first entry.
                    if (userHadNoRoles && userRolesWithOptionalDefault.Count > 0)
                    {
                        Log.Information("Local user has no roles. Will assign the default role \"{Name}\" with Id: {Id}", userRolesWithOptionalDefault[0].Name, userRolesWithOptionalDefault[0].Id);
                    }

                    if (userRolesWithOptionalDefault.Count == 0)
                    {
                        Log.Information("Local user has no roles and no default role is defined. User access denied.");
                        // Returning null leaves the request without a user, which the
                        // authorization filter rejects with 401.
                        return null;
                    }
                    else
                    {
                        tokenUser.SecurityRoleIds = userRolesWithOptionalDefault.Select(r => r.Id).ToList();

                        // A token created before the user's latest role or permission change is
                        // refused the same way.
                        if (!SecurityService.CheckUserPermissionsAreUpToDate(user, userRolesWithOptionalDefault, tokenUser.CreatedAtUTC))
                        {
                            Log.Information("The user's permissions were changed after the token was created, so it cannot be accepted at this time.");
                            return null;
                        }

                        userRoleNames = userRolesWithOptionalDefault.Select(r => r.Name).ToList();
                    }
                }

                PermissionAccessMappings? accesses = string.IsNullOrEmpty(tokenUser.ClientId)
                    ? null
                    : await SecurityService.GetAllPermissionAccessMappingsForApiClientAsync(dbContext, tokenUser.ClientId).ConfigureAwait(false);
                // Mappings of an API client take precedence over role mappings; SecurityRoleIds is
                // set to an empty list if still null so the device type lookup below receives a
                // list.
                if (accesses?.AccessMappings.Count > 0)
                {
                    tokenUser.SecurityRoleIds ??= [];
                }
                else
                {
                    accesses = SecurityService.GetAllPermissionAccessMappingsForRoles(dbContext, userRoleNames);
                }

                (Dictionary<PermissionTypes, FunctionPermissions> permissions, bool gotAccessToAllfromPerms, bool gotAccessToAllTypesfromPerms) = accesses!.Value;
                tokenUser.Permissions = permissions.AsReadOnly();
                tokenUser.AccessToAllActionsInAllGroups = gotAccessToAllfromPerms;
                tokenUser.AccessToAllTypesInAllGroups = gotAccessToAllTypesfromPerms;
                // Without AccessToAllDeviceGroups the user is limited to the root device types of
                // its roles. When there are none, the list holds a single -1 so it is never empty,
                // while full access sets an empty list.
                if (!tokenUser.Permissions.CheckPermission(PermissionTypes.AccessToAllDeviceGroups))
                {
                    tokenUser.RootDeviceTypeIds = SecurityDatabaseService.GetRootDeviceTypesByRoleIds(dbContext, tokenUser.SecurityRoleIds);
                    if (tokenUser.RootDeviceTypeIds.Count < 1)
                    {
                        tokenUser.RootDeviceTypeIds = [-1];
                    }
                }
                else
                {
                    tokenUser.RootDeviceTypeIds = [];
                }

                Log.Debug("got permissions for user={TokenUserUserId} clientId={TokenUserClientId} in {SwElapsedMilliseconds}ms.", tokenUser.UserId, tokenUser.ClientId, sw.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error when computing user token");
                // Rethrown after logging so the failure reaches the cache caller and the request.
                throw;
            }
        }

        return tokenUser;
    }
}
