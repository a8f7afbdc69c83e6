namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// Route pieces and header/parameter names of the users API (UsersController builds its routes from them).
/// </summary>
public static class ApiConstants
{
    public const string ApiRoute = "api";
    public const string ApiUsersRoute = "users";
    public const string ApiGroupsRoute = "groups";
    public const string ApiUserPreferencesRoute = "preferences";
    public const string Id = "id";
    public const string ApiIdRoute = "{" + Id + "}";
    public const string ApiCSVRoute = "csv";
    public const string ApiIdentityAdminRoute = "identity-admin";
    public const string ApiUpdateRoles = "update-roles";
    public const string ApiUnlock = "unlock";
    public const string ApiForceLogout = "force-logout";
    public const string IdpUserRefId = "idpUserRefId";
    // The paged lists of the other controllers answer their count in this header too.
    public const string TotalCount = "total-count";
}

/// <summary>Response header names (UsersController sends the token expiry in XValidUntilHeader).</summary>
public static class HeaderConstants
{
    public const string XValidUntilHeader = "X-Valid-Until";
}
