/*
 * Declares per-action authorization as attribute arguments and enforces it in a filter. Each
 * attribute constructor packs three values into Arguments: a permission list, a flag meaning any
 * permission will do, and a special access value. TypeFilterAttribute then creates
 * ConnectAuthorizeFilter from those values plus services from dependency injection. The filter
 * reads the user that was placed in the execution context earlier in the request. A denial becomes
 * a JSON message with status 401, or 403 when only the permission check fails. Listed permission
 * pairs are alternatives, so one granted pair lets the request through.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.ManagementServer.Filters;

public class ConnectAuthorizeAttribute : TypeFilterAttribute
{
    public ConnectAuthorizeAttribute(PermissionTypes permission, FunctionPermissions access) : base(typeof(ConnectAuthorizeFilter))
    {
        var permissionAccesses = new PermissionAccesse[]
        {
            new(permission, access)
        };
        SetArguments(permissionAccesses, false, SPECIALACCESS.NONE);
    }

    /// <summary>
    /// Either pair suffices: with (A, Read) and (B, Write), a user whose permissions pass
    /// CheckPermission for (B, Write) gets through even if (A, Read) fails.
    /// </summary>
    public ConnectAuthorizeAttribute(PermissionTypes permission, FunctionPermissions access, PermissionTypes alternativePermission, FunctionPermissions alternativeAccess) : base(
        typeof(ConnectAuthorizeFilter))
    {
        var permissionAccesses = new PermissionAccesse[]
        {
            new(permission, access),
            new(alternativePermission, alternativeAccess)
        };
        SetArguments(permissionAccesses, false, SPECIALACCESS.NONE);
    }

    /// <summary>
    /// Overload to not specify a specific permission, but instead let the request through if at least one permission is granted.
    /// </summary>
    public ConnectAuthorizeAttribute() : base(typeof(ConnectAuthorizeFilter))
    {
        SetArguments([], true, SPECIALACCESS.NONE);
    }

    public ConnectAuthorizeAttribute(SPECIALACCESS specialAccess) : base(typeof(ConnectAuthorizeFilter))
    {
        // The empty list makes CheckAccess pass, so beyond a valid user only the special access
        // value gates the request.
        SetArguments([], false, specialAccess);
    }

    public ConnectAuthorizeAttribute(PermissionTypes[] anyPermissions, FunctionPermissions access) : base(typeof(ConnectAuthorizeFilter))
    {
        var permissionAccesses = anyPermissions.Select(p => new PermissionAccesse(p, access)).ToArray();
        SetArguments(permissionAccesses, false, SPECIALACCESS.NONE);
    }

    private void SetArguments(PermissionAccesse[] permissionAccesses, bool noSpecificPermissionNeeded, SPECIALACCESS specialAccess)
    {
        // The order matches the first three parameters of ConnectAuthorizeFilter's constructor;
        // its remaining parameters come from dependency injection.
        Arguments = new object[] { permissionAccesses, noSpecificPermissionNeeded, specialAccess };
    }
}

public class ConnectAuthorizeFilter : IAsyncAuthorizationFilter
{
    private readonly PermissionAccesse[] permissionAccesses;
    private readonly SPECIALACCESS specialAccess;
    private readonly bool noSpecificPermissionNeeded;

    private ApplicationDbContext DbContext { get; }

    private IExecutionContextService ExecutionContextService { get; }
    private IIdentityService IdentityService { get; }
    private ISAMLService SAMLService { get; }

    private HttpStatusCode noAccessHttpCode = HttpStatusCode.Unauthorized;

    public ConnectAuthorizeFilter(PermissionAccesse[] permissionAccesses, bool noSpecificPermissionNeeded, SPECIALACCESS specialAccess,
        ApplicationDbContext dbContext, IExecutionContextService executionContextService, IIdentityService identityService, ISAMLService SAMLService)
    {
        this.permissionAccesses = permissionAccesses;
        this.noSpecificPermissionNeeded = noSpecificPermissionNeeded;
        this.specialAccess = specialAccess;
        DbContext = dbContext;
        ExecutionContextService = executionContextService;
        IdentityService = identityService;
        this.SAMLService = SAMLService;
    }

    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        // Reset on every call because SetUnauthorizedRequest reads this field, and only a failed
        // permission check raises it to 403.
        noAccessHttpCode = HttpStatusCode.Unauthorized;

        var user = ExecutionContextService.ExecutionContext?.User;
        if (user == null || !user.IsValid)
        {
            SetUnauthorizedRequest(context);
            return;
        }

        // SCIM routes admit only SCIM users and skip every later check, including permissions.
        if (specialAccess == SPECIALACCESS.SCIM)
        {
            if (!user.IsScim)
            {
                SetUnauthorizedRequest(context);
            }
            return;
        }

        // Connect users pass without the identity and permission checks below.
        if (user.IsConnect)
        {
            return;
        }

        // Users that are not local are rejected while neither identity nor SAML login is enabled.
        if (!user.IsLocal && !await IdentityService.IsIdentityOrSamlEnabled(DbContext).ConfigureAwait(false))
        {
            SetUnauthorizedRequest(context);
            return;
        }

        if (noSpecificPermissionNeeded)
        {
            return;
        }

        // A failed check here is the only path that answers 403 instead of 401.
        if (!CheckAccess(user.Permissions!))
        {
            noAccessHttpCode = HttpStatusCode.Forbidden;
            SetUnauthorizedRequest(context);
        }
    }

    private void SetUnauthorizedRequest(AuthorizationFilterContext context)
    {
        context.Result = new JsonResult(new { Message = "Authorization has been denied for this request." }) { StatusCode = (int)noAccessHttpCode };
    }

    /// <summary>
    /// Checks if the given user permissions are enough to get access for this controller.
    /// </summary>
    private bool CheckAccess(IReadOnlyDictionary<PermissionTypes, FunctionPermissions> userPermissions)
    {
        // No configured pairs means no permission restriction.
        if (permissionAccesses == null || permissionAccesses.Length == 0) return true;

        foreach (var pa in permissionAccesses)
        {
            if (userPermissions.CheckPermission(pa.PermissionType, pa.Access))
            {
                return true;
            }
        }

        return false;
    }
}

public class PermissionAccesse(PermissionTypes permission, FunctionPermissions access)
{
    public PermissionTypes PermissionType { get; } = permission;
    public FunctionPermissions Access { get; } = access;
}
