using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// Users controller.
/// </summary>
public class UsersController : BaseApiController
{
    /// <summary>
    /// The logger is tagged with this controller's type so its entries can be filtered by source.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Initializes a new instance of the <see cref="UsersController"/> class.
    /// </summary>
    /// <param name="securityService">The security service.</param>
    public UsersController(ISecurityService securityService)
    {
        SecurityService = securityService;
    }

    private ISecurityService SecurityService { get; }

    /// <summary>
    /// Gets all users based on the provided filters and pagination parameters.
    /// </summary>
    /// <param name="enabled">If true, returns only enabled users; if false, returns disabled users; if null, returns all users.</param>
    /// <param name="identity">If true, returns only users with identity type; if false, returns only standard users; if null, returns all users.</param>
    /// <param name="role">The unique identifier of the role to filter users by; if null, roles are not considered.</param>
    /// <param name="q">A search query string to match against user attributes such as full name, username, and user reference ID.</param>
    /// <param name="sort">The field to sort the results by; default is "fullname".</param>
    /// <param name="dir">The direction of sorting; valid values are "asc" for ascending or "desc" for descending; default is "asc".</param>
    /// <param name="skip">The number of users to skip for pagination purposes; default is 0.</param>
    /// <param name="take">The number of users to retrieve for pagination purposes; default is 1000.</param>
    /// <param name="ldapConnectionId">If not null, returns users from specific LDAP connection id.</param>
    /// <param name="source">If not null or empty, the source from which the user data is retrieved; for example developer-defined.</param>
    /// <returns>A list of users matching the specified filters and pagination parameters.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / View</b>
    /// </remarks>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<UserView>), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid query parameters.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute)]
    [HttpGet]
    [OmitQueryLogFilter]
    public async Task<IActionResult> GetAllUsers(
        [FromQuery] bool? enabled = null,
        [FromQuery] bool? identity = null,
        [FromQuery] int? role = null,
        [FromQuery] string q = "",
        [FromQuery] string sort = "fullname",
        [FromQuery] string dir = "asc",
        [FromQuery] int? skip = 0,
        [FromQuery] int? take = 1000,
        [FromQuery] int? ldapConnectionId = null,
        [FromQuery] string source = null)
    {
        // The service returns every matching user and paging happens in memory afterwards, so the
        // total-count header can report the full match count. Filters, search and sort are applied
        // by the service before paging; this method only slices the list.
        var usersList = (await SecurityService.GetAllUsers(DatabaseContext, enabled, identity, role, q, sort, dir, ldapConnectionId, source)).ToList();

        // A null skip counts as 0 and a null take falls back to 1000, so an empty query value
        // never means "no limit". A negative take yields an empty page, and a skip past the end
        // also returns an empty list rather than an error. Example: 2500 matches with skip=2000
        // and take=1000 returns 500 users and a total-count header of 2500.
        var result = usersList
            .Skip(skip.GetValueOrDefault())
            .Take(take.GetValueOrDefault(1000));

        // The response is built before the header is added. This works because headers are only
        // sent when the result executes after the action returns.
        var reply = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
        // The total is taken from the unpaged list, so a client can work out the number of pages.
        // For example, 2500 matches with take=100 gives 25 pages.
        Response.Headers.Add(ApiConstants.TotalCount, usersList.Count.ToString());

        return reply;
    }

    /// <summary>
    /// Add a new user.
    /// </summary>
    /// <param name="user">The <see cref="UserView"/> object.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Add</b>
    /// </remarks>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
    [SwaggerResponse(HttpStatusCode.Created, typeof(UserView), Description = "On success, return User View")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpPost]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute)]
    [DbContextTransactionFilter]
    public async Task<IActionResult> AddUser([FromBody] UserView user)
    {
        // This runs under the transaction filter, so the insert is part of the request's
        // transaction. The location points to the users collection, not to the new user.
        var resultUser = await SecurityService.AddUser(DatabaseContext, user);
        return Created(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute, resultUser);
    }

    /// <summary>
    /// Disable the given users.
    /// </summary>
    /// <param name="userIds">The user ids.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Edit</b>
    /// </remarks>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpDelete]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute)]
    [DbContextTransactionFilter]
    public async Task<IActionResult> DisableUsers([FromBody] int[] userIds)
    {
        // Users are disabled, not deleted, even though the verb is DELETE. The whole batch shares
        // one transaction.
        await SecurityService.DisableUsers(DatabaseContext, userIds);

        return Ok();
    }

    /// <summary>
    /// Update user info.
    /// </summary>
    /// <param name="user">The <see cref="UserView"/> object.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Edit</b>
    /// </remarks>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid user info.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpPut]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute)]
    [DbContextTransactionFilter]
    public async Task<IActionResult> UpdateUser([FromBody] UserView user)
    {
        await SecurityService.UpdateUserInfo(DatabaseContext, user);
        return Ok();
    }

    /// <summary>
    /// Anonymize the given users.
    /// </summary>
    /// <param name="userIds">The user ids.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Edit</b>
    /// </remarks>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpPut]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + "anonymize")]
    [DbContextTransactionFilter]
    public async Task<IActionResult> AnonymizeUsers([FromBody] int[] userIds)
    {
        // The whole batch runs in one request transaction.
        await SecurityService.AnonymizeUsers(DatabaseContext, userIds);

        return Ok();
    }

    /// <summary>
    /// Set the given user password without login.
    /// </summary>
    /// <param name="userView">the <see cref="UserView"/> object.</param>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid password.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpPut]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + "set-password")]
    [DbContextTransactionFilter]
    public async Task<IActionResult> SetUserPassword([FromBody] UserView userView)
    {
        // The caller's id is passed along so the service can tell who set the password, which
        // differs from the user whose password changes. Unlike ChangePassword, no current password
        // is needed; the Manage Account / Edit permission takes its place.
        var loggedInUserId = TokenUser.UserId;

        await SecurityService.SetAnyUserPassword(DatabaseContext, userView, loggedInUserId);

        return Ok();
    }

    /// <summary>
    /// Change the given user password using current user password.
    /// </summary>
    /// <param name="changePasswordView">the <see cref="ChangePasswordView"/> object.</param>
    /// <remarks>No special permission needed.</remarks>
    [HttpPut]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid user or current password or new password.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + "change-password")]
    [DbContextTransactionFilter]
    [AllowAnonymous]
    public async Task<IActionResult> ChangePassword([FromBody] ChangePasswordView changePasswordView)
    {
        // A value of 0 means no authenticated caller. This endpoint allows anonymous access, so a
        // user whose password must be changed before login can still reach it. How the service
        // handles 0, or a caller changing someone else's password, is decided inside
        // ChangePassword.
        var userWhoRequestedChangePassword = 0;

        // TokenUser is null on anonymous requests. Reading UserId without this check would throw
        // for every unauthenticated password change.
        if (TokenUser is not null)
        {
            userWhoRequestedChangePassword = TokenUser.UserId;
        }

        // The user is identified by the user name in the body, not by the token. The current
        // password in the body is what proves the request may change it.
        await SecurityService.ChangePassword(DatabaseContext, userWhoRequestedChangePassword, changePasswordView.UserName, changePasswordView.CurrentPassword, changePasswordView.NewPassword);

        return Ok();
    }

    /// <summary>
    /// Gets current user permissions.
    /// </summary>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>No special permission needed.</remarks>
    [SwaggerResponse(HttpStatusCode.OK, typeof(UserPermissionsView), Description = "On success, return current user permissions")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpGet]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/current/" + "permissions")]
    [ConnectAuthorize]
    public IActionResult GetCurrentUserPermissions()
    {
        // Built entirely from the token's claims, without a database call. Permission changes
        // therefore show here only after a new token is issued.
        var view = new UserPermissionsView
        {
            Permissions = TokenUser.Permissions,
            GroupSpecificActionPermissions = TokenUser.AccessToAllActionsInAllGroups,
            GroupSpecificDevTypePermissions = TokenUser.AccessToAllTypesInAllGroups
        };

        return Ok(view);
    }

    /// <summary>
    /// Gets current user.
    /// </summary>
    /// <remarks>
    /// Test ability.<br/>
    /// No special permission needed.
    /// </remarks>
    [HttpGet]
    [SwaggerResponse(HttpStatusCode.OK, typeof(UserView), Description = "On success, return user")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/current")]
    [ConnectAuthorize]
    public async Task<IActionResult> GetCurrentUser()
    {
        var currentUserId = TokenUser.UserId;
        // The user comes from the token's user id, so a caller can only read their own record
        // through this endpoint.
        var userView = await SecurityService.GetUserByUserId(DatabaseContext, currentUserId);

        // The header carries the token expiry as Unix seconds in UTC. For example, an expiry of 1
        // minute past the 1970 epoch would be sent as "60". Clients can use it to know when the
        // session ends without decoding the token.
        Response.Headers[HeaderConstants.XValidUntilHeader] = TokenUser.ValidUntilUTC.ToUnixTimeSeconds().ToString();

        return Ok(userView);
    }

    /// <summary>
    /// Gets the current user preferences.
    /// </summary>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>No special permission needed.</remarks>
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<UserPreferencesView>), Description = "On success, return the list of current user preferences")]
    [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpGet]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/current/" + ApiConstants.ApiUserPreferencesRoute)]
    [ConnectAuthorize]
    public IActionResult GetCurrentUserPreferences()
    {
        var loggedInUserId = TokenUser.UserId;

        var userPreferences = SecurityService.GetUserPreferences(DatabaseContext, loggedInUserId);

        // Materialized here so the query runs while the request's database context is still alive,
        // and the result is serialized as a list.
        return Ok(userPreferences.ToList());
    }

    /// <summary>
    /// Update user preferences.
    /// </summary>
    /// <param name="propertyList">The property list.</param>
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Null or invalid format property list.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [HttpPut]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/current/" + ApiConstants.ApiUserPreferencesRoute)]
    [DbContextTransactionFilter]
    [ConnectAuthorize]
    public async Task<IActionResult> SetCurrentUserPreferences([FromBody] IDictionary<string, string> propertyList)
    {
        // Preferences are always written for the token's own user. The body cannot target another
        // user.
        var loggedInUserId = TokenUser.UserId;

        await SecurityService.UpdateUserPreferences(DatabaseContext, loggedInUserId, propertyList);

        return Ok();
    }

    /// <summary>
    /// Get User Data As CSV.
    /// </summary>
    /// <param name="userId">The <see cref="UserView"/> id.</param>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return download csv file")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiIdRoute + "/" + ApiConstants.ApiCSVRoute)]
    [HttpPost]
    public async Task<IActionResult> GetUserDataAsCSV([FromRoute(Name = ApiConstants.Id)] int userId)
    {
        // The CSV text is encoded as UTF-8 without a byte-order mark, because GetBytes never emits
        // one.
        var csvString = await SecurityService.GetUserDataAsCSV(DatabaseContext, userId).ConfigureAwait(false);
        var csvData = Encoding.UTF8.GetBytes(csvString);

        // The octet-stream type with a file name makes the browser download the file instead of
        // showing it. The user id in the file name keeps exports of different users apart.
        // Example: user 42 gives UserData_42.csv.
        return File(csvData, MediaTypeNames.Application.Octet, $"UserData_{userId}.csv");
    }

    /// <summary>
    /// Assigns admin role to the user for the given idp reference id.
    /// </summary>
    /// <param name="idpUserRefId">The user reference id provided by identity provider.</param>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiIdentityAdminRoute)]
    [HttpPost]
    public async Task<IActionResult> AssignAdminToIdentityUser([FromQuery(Name = ApiConstants.IdpUserRefId)] string idpUserRefId)
    {
        // Only the reference id is logged, which leaves an audit trail of who was granted admin
        // rights.
        Log.Information("Assigning administrator role to IDP user {IdpUserRefId}...", idpUserRefId);
        // This needs the Manage Identity permission, not Manage Account, because it hands out
        // administrator rights. It runs without the transaction filter that the user edit
        // endpoints use.
        await SecurityService.AssignAdminRoleToIdentityUser(DatabaseContext, idpUserRefId);
        return Ok();
    }

    /// <summary>
    /// Batch update roles.
    /// </summary>
    /// <param name="updateRolesView">the <see cref="UpdateRolesView"/> object.</param>
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Bad request.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiUpdateRoles)]
    [HttpPost]
    public async Task<IActionResult> UpdateRoles([FromBody] UpdateRolesView updateRolesView)
    {
        // The caller's id goes to the service along with the batch, so the service can tell the
        // caller's own account apart from the others.
        await SecurityService.UpdateRolesForUsersOrGroupsAsync(DatabaseContext, TokenUser.UserId, updateRolesView);
        return Ok();
    }

    /// <summary>
    /// Query user groups paginated.
    /// </summary>
    /// <param name="roleId">The optional role id to filter by.</param>
    /// <param name="query">The optional search query.</param>
    /// <param name="sortProperty">The optional sort property.</param>
    /// <param name="sortAsc">optional (default = true) - asc/desc sorting.</param>
    /// <param name="skip">Optional number of items to skip (for pagination).</param>
    /// <param name="take">Optional number of items to take (requires skip to be present).</param>
    /// <param name="ldapConnectionId">If not null, returns users from specific LDAP connection id.</param>
    /// <param name="source">If not null or empty, the source from which the user data is retrieved; for example developer-defined.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / View</b>
    /// </remarks>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<UserGroupView>), Description = "On success, return paginated groups")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiGroupsRoute)]
    [HttpGet]
    public async Task<IActionResult> GetGroups(
        [FromQuery] int? roleId = null,
        [FromQuery] string query = null,
        [FromQuery] string sortProperty = null,
        [FromQuery] bool sortAsc = true,
        [FromQuery] int skip = 0,
        [FromQuery] int take = 100,
        [FromQuery] int? ldapConnectionId = null,
        [FromQuery] string source = null)
    {
        // Unlike GetAllUsers, paging is done by the service, which returns both the page and the
        // total count.
        var result = await SecurityService.GetGroupsAsync(DatabaseContext, roleId, query, sortProperty, sortAsc, skip, take, ldapConnectionId, source).ConfigureAwait(false);
        var reply = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);
        // The count is the total before paging, under the same header that GetAllUsers uses, so
        // clients can page users and groups the same way.
        Response.Headers.Add(ApiConstants.TotalCount, result.TotalCount.ToString());
        return reply;
    }

    /// <summary>
    /// Create a new group.
    /// </summary>
    /// <param name="input">The group input.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Add</b>
    /// </remarks>
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid source or group already exist")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiGroupsRoute)]
    [HttpPost]
    public async Task<IActionResult> CreateGroup([FromBody] UserGroupInputView input)
    {
        // Duplicate names or an invalid source are rejected by the service; this action adds no
        // check of its own.
        await SecurityService.CreateGroup(DatabaseContext, input);
        return Ok();
    }

    /// <summary>
    /// Update a group.
    /// </summary>
    /// <param name="input">The group input.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Edit</b>
    /// </remarks>
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid source or group does not exist")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiGroupsRoute)]
    [HttpPut]
    public async Task<IActionResult> UpdateGroup([FromBody] UserGroupUpdateView input)
    {
        await SecurityService.UpdateGroup(DatabaseContext, input);
        return Ok();
    }

    /// <summary>
    /// Delete groups.
    /// </summary>
    /// <param name="groupIds">The group ids.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Delete</b>
    /// </remarks>
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "One of the groups is not supported for deletion")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Delete)]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiGroupsRoute)]
    [HttpDelete]
    public async Task<IActionResult> DeleteGroups([FromBody] int[] groupIds)
    {
        // The service refuses the batch if any group cannot be deleted.
        await SecurityService.DeleteGroups(DatabaseContext, groupIds);
        return Ok();
    }

    /// <summary>
    /// Unlock the given users.
    /// </summary>
    /// <param name="userIds">The user ids.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Edit</b>
    /// </remarks>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Missing user id parameter")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiUnlock)]
    [HttpPut]
    public async Task<IActionResult> UnlockUsers([FromBody] int[] userIds)
    {
        // An empty or missing id list is reported by the service as a bad request.
        await SecurityService.UnlockUsersAsync(DatabaseContext, userIds).ConfigureAwait(false);

        return Ok();
    }

    /// <summary>
    /// Force logout logged-in users.
    /// </summary>
    /// <param name="userIds">The user ids.</param>
    /// <returns><see cref="IActionResult"/> object.</returns>
    /// <remarks>
    /// Permission required: <b>Manage Account / Edit</b>
    /// </remarks>
    [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Missing user id parameter")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid user id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route(ApiConstants.ApiRoute + "/" + ApiConstants.ApiUsersRoute + "/" + ApiConstants.ApiForceLogout)]
    [HttpPut]
    public async Task<IActionResult> ForceLogOutUsers([FromBody] IEnumerable<int> userIds)
    {
        // The service decides how sessions end; this action only passes the ids through.
        await SecurityService.ForceLogoutUsersAsync(DatabaseContext, userIds).ConfigureAwait(false);

        return Ok();
    }
}
