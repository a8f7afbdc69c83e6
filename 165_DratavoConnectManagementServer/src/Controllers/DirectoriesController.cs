/*
 * Exposes HTTP endpoints for managing LDAP directory connections and for searching and importing
 * directory users and groups. Every action passes the inherited DatabaseContext to the injected
 * ILdapService: connection create, read, update, delete and default schemas go through its
 * ConfigurationManager, and search and import go through the service itself. Results are then
 * converted to view objects with LdapMapper. Most operations come in two forms: one takes an
 * explicit integer connection id from the route, and one under "current" supplies no id, so the
 * service chooses the connection. Import actions wrap single-connection requests into one-element
 * collections, so single and batch imports use the same service method. The controller catches no
 * exceptions, so any failure from the service propagates out of the action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;

using Dratavo.Connect.Common.Directories;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Directories;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Relies on BaseApiController for DatabaseContext, which every action passes as the first
    /// argument to the LDAP service, since no such member is declared here.
    /// </summary>
    public class DirectoriesController : BaseApiController
    {
        /// <summary>
        /// The only dependency; every action reaches connection storage, directory search and
        /// import through it, and it is assigned once in the constructor.
        /// </summary>
        private ILdapService ldapService;

        /// <summary>
        /// Receives the service through ASP.NET Core constructor injection, so one controller
        /// instance uses one service instance for the whole request.
        /// </summary>
        public DirectoriesController(ILdapService ldapService)
        {
            this.ldapService = ldapService;
        }

        /// <summary>
        /// Action method for to creates a LDAP connection.
        /// </summary>
        /// <param name="updateDirectoryRequest"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(LdapConnectionView), Description = "On success, returns created LDAP Connection")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid argument was supplied")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories")]
        [HttpPost]
        public async Task<IActionResult> CreateLdapConnection([FromBody]LdapUpdateDirectoryView updateDirectoryRequest)
        {
            // AddAsync receives the raw request view together with the database context and
            // returns the stored connection, which is mapped only after the await completes.
            // ConfigureAwait(false) only drops the captured context for the continuation.
            var result = LdapMapper.Map(await ldapService.ConfigurationManager.AddAsync(DatabaseContext, updateDirectoryRequest).ConfigureAwait(false));

            // Created responds with 201 and a Location header set to the collection route
            // "/api/directories", not to the new connection's id route, with the mapped connection
            // as the body.
            return Created("/api/directories", result);
        }

        /// <summary>
        /// Action method for to delete a LDAP connection.
        /// </summary>
        /// <param name="ldapConnectionId"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LDAP Connection id")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid argument was supplied")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/{ldapConnectionId:int}")]
        [HttpDelete]
        public async Task<IActionResult> DeleteLdapConnection([FromRoute(Name = "ldapConnectionId")] int ldapConnectionId)
        {
            // Nothing from the removal is used, so a completed call always yields 200 with an
            // empty body. An unknown id produces an error only if RemoveAsync itself fails.
            await ldapService.ConfigurationManager.RemoveAsync(DatabaseContext, ldapConnectionId).ConfigureAwait(false);

            return Ok();
        }

        /// <summary>
        /// Action method for to update a LDAP connection.
        /// </summary>
        /// <param name="ldapConnectionId"></param>
        /// <param name="updateDirectoryRequest"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(LdapConnectionView), Description = "On success, returns updated LDAP Connection")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LDAP Connection id")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid argument was supplied")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/{ldapConnectionId:int}")]
        [HttpPut]
        public async Task<IActionResult> UpdateLdapConnection([FromRoute(Name = "ldapConnectionId")] int ldapConnectionId,
            [FromBody]LdapUpdateDirectoryView updateDirectoryRequest)
        {
            // The id comes from the route and is passed separately from the body, so the body
            // carries only the new values. The updated connection returned by the service is
            // mapped the same way as on create.
            var result = LdapMapper.Map(await ldapService.ConfigurationManager.UpdateAsync(DatabaseContext, ldapConnectionId, updateDirectoryRequest)
                .ConfigureAwait(false));

            return Ok(result);
        }

        /// <summary>
        /// Action method for to get a LDAP connection by id.
        /// </summary>
        /// <param name="ldapConnectionId"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(LdapConnectionView), Description = "On success, returns LDAP Connection")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LdapConnection Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/directories/{ldapConnectionId:int}")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetLdapConnectionById([FromRoute(Name = "ldapConnectionId")] int ldapConnectionId)
        {
            // Uses the GetAsync overload that takes an id, and maps whatever it returns before the
            // response is written.
            var result = LdapMapper.Map(await ldapService.ConfigurationManager.GetAsync(DatabaseContext, ldapConnectionId).ConfigureAwait(false));

            return Ok(result);
        }

        /// <summary>
        /// Action method for to get current LDAP connection.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(LdapConnectionView), Description = "On success, returns LDAP Connection")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "There is no current connection")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/current")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetCurrentConnection()
        {
            // Uses the GetAsync overload with no id, which resolves the current connection. The
            // literal "current" segment never binds to the id routes, because the ":int"
            // constraint rejects non-numeric text; for example, "/api/directories/current" matches
            // here and "/api/directories/7" matches GetLdapConnectionById.
            var result = LdapMapper.Map(await ldapService.ConfigurationManager.GetAsync(DatabaseContext).ConfigureAwait(false));

            return Ok(result);
        }

        /// <summary>
        /// Action method for to get user list from LDAP connection.
        /// </summary>
        /// <param name="ldapConnectionId"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<LdapUserPrincipalView>), Description = "On success, returns Ldap users")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LDAP Connection Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/{ldapConnectionId:int}/users")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetUsersFromLdap([FromRoute(Name = "ldapConnectionId")] int ldapConnectionId,
            [FromQuery(Name = "expression")] string expression)
        {
            // The expression is forwarded unchanged; when the query string omits it, model binding
            // leaves it null. Each returned user principal is mapped individually and ToList
            // materialises the sequence before serialisation, so a search with no hits returns 200
            // with an empty array.
            var results = (await ldapService.SearchUsersAsync(DatabaseContext, expression, ldapConnectionId)
                .ConfigureAwait(false)).Select(x => LdapMapper.Map(x)).ToList();

            return Ok(results);
        }

        /// <summary>
        /// Action method for to get user list from current LDAP connection.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<LdapUserPrincipalView>), Description = "On success, returns Ldap users")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "There is no current connection")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/current/users")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetUsersFromCurrentLdap([FromQuery(Name = "expression")] string expression)
        {
            // Same flow as the id-based search, but the overload without a connection id is
            // called. The service decides which connection counts as current.
            var results = (await ldapService.SearchUsersAsync(DatabaseContext, expression)
                .ConfigureAwait(false)).Select(x => LdapMapper.Map(x)).ToList();

            return Ok(results);
        }

        /// <summary>
        /// Action method for to import user from LDAP connection.
        /// </summary>
        /// <param name="ldapConnectionId"></param>
        /// <param name="connectionUserImportForm"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LDAP Connection Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/{ldapConnectionId:int}/users/importForm")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> ImportUserFromLdap([FromRoute(Name = "ldapConnectionId")] int ldapConnectionId, [FromBody] LdapConnectionUsersImportView connectionUserImportForm)
        {
            // The request body has no connection id, so the service-level form is built here from
            // the route id plus the body's role ids and user SIDs. The body must be present,
            // because its properties are read without a null check.
            var form = new LdapUsersImportView
            {
                LdapConnectionId = ldapConnectionId,
                RoleIds = connectionUserImportForm.RoleIds,
                UserSids = connectionUserImportForm.UserSids,
            };

            // Wrapped in a one-element array so that single-connection and multi-connection
            // imports share ImportUsersAsync. The action returns 200 only after the import task
            // completes.
            await ldapService.ImportUsersAsync(DatabaseContext, new []{form});

            return Ok();
        }

        /// <summary>
        /// Action method for to import user from current LDAP connection.
        /// </summary>
        /// <param name="connectionUserImportForm"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "There is no current connection")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/current/users/importForm")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> ImportUserFromCurrentLdap([FromBody] LdapConnectionUsersImportView connectionUserImportForm)
        {
            // The explicit null LdapConnectionId is the only difference from the id-based import.
            // The choice of connection for a null id is left to ImportUsersAsync.
            var form = new LdapUsersImportView
            {
                LdapConnectionId = null,
                RoleIds = connectionUserImportForm.RoleIds,
                UserSids = connectionUserImportForm.UserSids,
            };

            await ldapService.ImportUsersAsync(DatabaseContext, new []{form});

            return Ok();
        }

        /// <summary>
        /// Action method for to import user from multiple LDAP connections.
        /// </summary>
        /// <param name="userImportForm"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LDAP Connection Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/users/importForm")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> ImportUserFromLdaps([FromBody] List<LdapUsersImportView> userImportForm)
        {
            // The deserialised list goes to the service as is. Each element carries its own
            // LdapConnectionId, so one request can import from several connections, for example
            // one element with id 1 and another with id 2. An empty list is forwarded unchanged.
            await ldapService.ImportUsersAsync(DatabaseContext, userImportForm);

            return Ok();
        }

        /// <summary>
        /// Action method for to get group list from Ldap connections.
        /// </summary>
        /// <param name="ldapConnectionId"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<LdapGroupPrincipalView>), Description = "On success, returns Ldap groups")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LDAP Connection Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/{ldapConnectionId:int}/groups")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetGroupsFromLdap([FromRoute(Name = "ldapConnectionId")] int ldapConnectionId,
            [FromQuery(Name = "expression")] string expression)
        {
            // Uses a method group instead of a lambda, so the compiler picks the LdapMapper.Map
            // overload whose parameter matches the group principal type returned by
            // SearchGroupsAsync.
            var results = (await ldapService.SearchGroupsAsync(DatabaseContext, expression, ldapConnectionId)
                .ConfigureAwait(false)).Select(LdapMapper.Map).ToList();

            return Ok(results);
        }

        /// <summary>
        /// Action method for to get group list from current Ldap connection.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<LdapGroupPrincipalView>), Description = "On success, returns Ldap groups")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "There is no current connection")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/current/groups")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetGroupsFromCurrentLdap([FromQuery(Name = "expression")] string expression)
        {
            // The group search without a connection id, with results mapped through the same
            // method group as the id-based variant.
            var results = (await ldapService.SearchGroupsAsync(DatabaseContext, expression)
                .ConfigureAwait(false)).Select(LdapMapper.Map).ToList();

            return Ok(results);
        }

        /// <summary>
        /// Action method for to import group from Ldap connection.
        /// </summary>
        /// <param name="ldapConnectionId"></param>
        /// <param name="groupImportForm"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Returns OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LDAP Connection Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/{ldapConnectionId:int}/groups/importForm")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> ImportGroupFromLdap([FromRoute(Name = "ldapConnectionId")] int ldapConnectionId,[FromBody] LdapConnectionGroupsImportView groupImportForm)
        {
            // Groups are wrapped in a List rather than an array, but either way ImportGroupsAsync
            // always receives a collection of exactly one form.
            var forms = new List<LdapGroupsImportView>
            {
                new LdapGroupsImportView
                {
                    // The route id is copied into the form because the request body type has no
                    // connection id of its own.
                    LdapConnectionId = ldapConnectionId,
                    GroupSids = groupImportForm.GroupSids,
                    RoleIds = groupImportForm.RoleIds,
                }
            };

            await ldapService.ImportGroupsAsync(DatabaseContext, forms);

            return Ok();
        }

        /// <summary>
        /// Action method for to import group from current Ldap connection.
        /// </summary>
        /// <param name="groupImportForm"></param>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Returns OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "There is no current connection")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/current/groups/importForm")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> ImportGroupFromCurrentLdap([FromBody] LdapConnectionGroupsImportView groupImportForm)
        {
            // Unlike the current-connection user import, LdapConnectionId is not assigned here, so
            // it keeps the type's default value. That default is what tells this request apart
            // from the id-based group import.
            var forms = new List<LdapGroupsImportView>
            {
                new LdapGroupsImportView
                {
                    GroupSids = groupImportForm.GroupSids,
                    RoleIds = groupImportForm.RoleIds,
                }
            };

            await ldapService.ImportGroupsAsync(DatabaseContext, forms);

            return Ok();
        }

        /// <summary>
        /// Batch group import with no XML summary. It mirrors ImportUserFromLdaps: the body is a
        /// list of full service forms, each naming its own connection, passed straight to
        /// ImportGroupsAsync.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid LDAP Connection Id")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories/groups/importForm")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> ImportGroupFromLdaps([FromBody] List<LdapGroupsImportView> groupImportForm)
        {
            // The list from the body goes to the service unchanged, including an empty list, and
            // 200 is returned after the import task finishes.
            await ldapService.ImportGroupsAsync(DatabaseContext, groupImportForm);
            return Ok();
        }

        /// <summary>
        /// Action method for to get LDAP connection list.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read,
            PermissionTypes.GlobalSettings, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(List<LdapConnectionView>), Description = "On success, returns LDAP Connection list")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors")]
        [Route("api/directories")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetLdapConnectionList()
        {
            // This is the only action whose authorisation attribute lists a second permission pair
            // (GlobalSettings read) beside UserSecurity read. Every stored connection returned by
            // GetAllAsync is mapped one by one, and an empty store yields an empty list.
            var result = (await ldapService.ConfigurationManager.GetAllAsync(DatabaseContext).ConfigureAwait(false)).Select(x => LdapMapper.Map(x)).ToList();

            return Ok(result);
        }

        /// <summary>
        /// Action method for to get LdapProvider's default schemas.
        /// </summary>
        /// <returns></returns>
        [ConnectAuthorize(PermissionTypes.UserSecurity, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Dictionary<DirectoriesProviderType, LdapSchemaDefaultView>), Description = "On success, return LdapProvider's default schemas")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/directories/default-schemas")]
        [HttpGet]
        [ConnectAuthorize]
        public IActionResult GetDefaultSchemas()
        {
            // A synchronous call that needs no database context; its result goes to Ok without any
            // mapping. The response attribute documents that result as a dictionary keyed by
            // DirectoriesProviderType.
            var result = ldapService.ConfigurationManager.GetDefaultSchemas();

            return Ok(result);
        }
    }
}
