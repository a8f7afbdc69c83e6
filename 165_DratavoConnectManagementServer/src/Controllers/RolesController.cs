/*
 * Exposes REST endpoints for listing, creating, updating, deleting and renaming user roles. Each
 * action does no work of its own: it hands the request values and the inherited DatabaseContext to
 * ISecurityService and wraps the result in an HTTP response. Access is gated per action by
 * ConnectAuthorize, checked against the UserSecurity permission type. The four write actions also
 * carry DbContextTransactionFilter, so their database changes pass through that filter around the
 * service call.
 */
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.UserEntities;
using Dratavo.Connect.TransactionEngine.Communication;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class RolesController : BaseApiController
    {
        /// <summary>
        /// Static logger bound to the declaring type found by reflection, so every entry it writes
        /// carries RolesController as its source context without naming the type by hand.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ASP.NET Core supplies both services through dependency injection when it builds the
        /// controller for a request; they are kept in get-only properties and never reassigned.
        /// </summary>
        public RolesController(ISecurityService securityService, IIdentityService identityService)
        {
            SecurityService = securityService;
            IdentityService = identityService;
        }

        private ISecurityService SecurityService { get; }

        private IIdentityService IdentityService { get; }

        /// <summary>
        ///     Returns a list of roles <br />
        /// </summary>
        /// <param name="identity">
        ///     Whether the user is a group or individual user. If it is not informed all users are
        ///     returned
        /// </param>
        /// <returns>UsersRoleInfoView</returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(UsersRoleInfoView), Description = "On success, return list of user roles")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/roles")]
        [HttpGet]
        public async Task<IActionResult> GetUsersRoleInfo([FromQuery] bool? identity = null)
        {
            // The service call is not awaited, so this action completes synchronously. A missing
            // identity query value stays null and is passed through unchanged, which the parameter
            // docs describe as returning all users. The service result becomes the 200 body as is.
            var result = SecurityService.GetUsersRoleInfo(DatabaseContext, identity);
            return Ok(result);
        }

        /// <summary>
        ///     Create a new role <br />
        /// </summary>
        /// <returns>UserRoleView</returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(UserRoleView), Description = "On success, return the new role")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Role exist error")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        [Route("api/roles")]
        [DbContextTransactionFilter]
        public async Task<IActionResult> CreateRole([FromQuery(Name = "name")] string name, [FromBody] RolePermissionsView rolePermissions)
        {
            // The role name is read from the query string key "name", while the permission set
            // comes from the request body. Created answers 201 with a Location header built from
            // the new role's Id; for example, Id 7 gives api/roles/7.
            var result = await SecurityService.CreateRole(DatabaseContext, name, rolePermissions);
            return Created($"api/roles/{result.Id}", result);
        }

        /// <summary>
        ///     Update role permissions
        /// </summary>
        /// <param name="roleId">Role id</param>
        /// <param name="rolePermissions">Role permissions</param>
        /// <returns>UserRoleView</returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(UserRoleView), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid role")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "Role updating by this user is forbidden")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPut]
        [Route("api/roles/{roleId}")]
        [DbContextTransactionFilter]
        public async Task<IActionResult> UpdateRole([FromRoute(Name = "roleId")] int roleId, [FromBody] RolePermissionsView rolePermissions)
        {
            // Check to make sure that permissions can be updated for this role
            var userId = TokenUser.UserId;
            // The caller's id from the token is passed with the role id and permissions, so the
            // service can apply the per-user check behind the documented 403 response. The route's
            // roleId decides which role changes; the body only carries the permissions.
            var result = await SecurityService.UpdateRole(DatabaseContext, roleId, rolePermissions, userId);
            return Ok(result);
        }

        /// <summary>
        ///     Delete role
        /// </summary>
        /// <param name="roleId">Role id</param>
        /// <returns>Ok</returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid role")]
        [SwaggerResponse(HttpStatusCode.Forbidden, typeof(ErrorView), Description = "Role deletion by this user is forbidden")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/roles/{roleId}")]
        [HttpDelete]
        [DbContextTransactionFilter]
        public async Task<IActionResult> DeleteRole([FromRoute(Name = "roleId")] int roleId)
        {
            // Unlike UpdateRole, this service method takes the role id before the context. Keep
            // that order if the signature changes. The action is guarded by the Update permission,
            // not a separate delete permission. On success it returns 200 with an empty body.
            await SecurityService.DeleteRole(roleId, DatabaseContext);
            return Ok();
        }

        /// <summary>
        ///     Rename role
        /// </summary>
        /// <param name="roleId">Role id</param>
        /// <param name="name">Role name</param>
        /// <returns>Ok</returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid role")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/roles/{roleId}/name")]
        [HttpPut]
        [DbContextTransactionFilter]
        public async Task<IActionResult> RenameRole([FromRoute(Name = "roleId")] int roleId, [FromQuery] string name)
        {
            // The new name comes from the query string, while the role id comes from the route.
            // Only success is signalled, with an empty 200; any not-found outcome is left to the
            // service.
            await SecurityService.RenameRole(roleId, name, DatabaseContext);
            return Ok();
        }
    }
}
