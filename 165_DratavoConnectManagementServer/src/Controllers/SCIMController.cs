/*
 * Serves SCIM v2 endpoints through which an identity provider provisions users, groups and roles
 * into the server's security store. It also serves an anonymous registration endpoint that returns
 * the SCIM client credentials once the caller's bearer JWT validates. Write requests pass through
 * LogRequest, which can echo the buffered body, then ReadRequestBodyAsync, which deserializes with
 * the SCIM JSON wrapper. A validator then throws a 400 ScimException on bad input, and
 * SecurityService upserts entities by external id and rewrites their group and role links. Reads
 * map database entities to SCIM resources, stamp metadata through PopulateResourceMetadata and
 * serialize through JsonResource, with the ExtraIDPLogging toggle governing the extra debug
 * output.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using NJsonSchema;
using NSwag.Annotations;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Database;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Scim.Models.Schema.Error;

namespace Dratavo.Connect.ManagementServer.Controllers
{
/// <summary>
/// Hidden from the API explorer; the SCIM exception filter turns thrown ScimExceptions into SCIM
/// error responses. Every SCIM route requires the SCIM special access, while the registration route
/// authenticates the caller itself.
/// </summary>
[ApiExplorerSettings(IgnoreApi = true)]
[ScimExceptionFilter]
public class SCIMController : BaseApiController
    {
        /// <summary>
        /// ValidateIdentityTokenAsync builds the expected token audience from its own copy of this
        /// path, so a route change here must be mirrored there or every token fails the audience
        /// check.
        /// </summary>
        public const string                       DcrRegisterEndpoint = "api/dcr/register";
        /// <summary>
        /// Written into Source on every user and group this controller creates or updates.
        /// </summary>
        private readonly string IdentitySource = IDPSource.DRATAVO_Identity.ToString();
        public SCIMController(ISecurityService securityService, IIdentityDatabaseService identityDatabaseService, IMsUrlService msUrlService, IFeatureToggleService featureToggleService)
        {
            SecurityService = securityService;
            IdentityDatabaseService = identityDatabaseService;
            MsUrlService = msUrlService;
            FeatureToggleService = featureToggleService;
        }
        private ISecurityService SecurityService { get; }
        private IIdentityDatabaseService IdentityDatabaseService { get; }
        private IMsUrlService MsUrlService { get; }
        private IFeatureToggleService FeatureToggleService { get; }
        
        /// <summary>
        /// Routing lets anyone in, but ValidateIdentityTokenAsync throws before any credentials are
        /// assembled. Only a request whose bearer token passes signature, lifetime and audience
        /// checks reaches the Ok result.
        /// </summary>
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(string), Description = "SCIM data")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(Scim.Models.Schema.Error.ScimError), Description = "Error Data")]
        [Route(DcrRegisterEndpoint)]
        [HttpPost]
        [AllowAnonymous]
        public async Task<IActionResult> DCRRegister([FromBody] string payload)
        {
            // The second argument also logs header names and values, except the value of
            // Authorization, when extra logging is on.
            await LogRequest(Request, true).ConfigureAwait(false);
            var identitySettings = await IdentityDatabaseService.GetSettingsAsync(DatabaseContext,IDPSource.DRATAVO_Identity).ConfigureAwait(false);
            Log.Debug("scim clientId {IdentitySettingsScimClientId}", identitySettings.ScimClientId);
            // Must run before the response object is built: it throws UnauthorizedAccessException
            // on a missing or invalid token, which keeps the client secret out of any response to
            // such a caller.
            await ValidateIdentityTokenAsync(Request, identitySettings);
            var ret = new
            {
                client_name = "Connect",
                client_id = identitySettings.ScimClientId,
                client_secret = identitySettings.ScimClientSecret,
                scopes = new List<string> { "scope1","scope2"}
            };
            return Ok(ret);
        }

        /// <summary>
        /// Lists all roles returned by GetRoles, wrapped in a SCIM list response. Identifier
        /// carries the database id and ExternalIdentifier the stored external id.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(WebEntities.UserEntities.UserView), Description = "On success, return Roles")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Roles")]
        [HttpGet]
        public IActionResult GetRoles()
        {
            var scimRoles = new List<Scim.Models.Schema.Role>();
            var sqlStatusResults = SecurityService.GetRoles(DatabaseContext, null);
            foreach (var securityRole in sqlStatusResults)
            {
                var role = new Scim.Models.Schema.Role();
                role.DisplayName = securityRole.Name;
                role.ExternalIdentifier = securityRole.ExternalId;
                role.Identifier = securityRole.Id.ToString();
                PopulateResourceMetadata(role, securityRole.Created.DateTime, securityRole.LastModified.DateTime);
                scimRoles.Add(role);
            }

            var roleSchema = new Scim.Models.Schema.ResourceListSchema();
            roleSchema.Resources = scimRoles;
            return JsonResource(roleSchema);
        }

        /// <summary>
        /// The route id is matched by GetSecurityUserByIdentityId; an unknown id yields a SCIM 404
        /// error body instead of an exception.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(Scim.Models.Schema.User), Description = "On success, return User")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ScimError), Description = "Invalid user id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Users/{id}")]
        [HttpGet]
        public async Task<IActionResult> GetUserByUserId([FromRoute(Name = "id")] string userRefId)
        {
            var dbUser = await SecurityService.GetSecurityUserByIdentityId(DatabaseContext, userRefId).ConfigureAwait(false);
            if (dbUser == null)
            {
                return ResourceNotFound(userRefId);
            }

            var directRoles = await SecurityService.GetDirectSecurityRolesForUser(DatabaseContext, dbUser.Id).ConfigureAwait(false);
            var securityGroups = await SecurityService.GetSecurityGroupsForUser(DatabaseContext, dbUser).ConfigureAwait(false);

            // Inverts UpsertUser, which stores GivenName + " " + FamilyName. "Ann Marie Lee" gives
            // "Ann" and "Lee", dropping middle tokens, and "Cher" gives "Cher" and "". A user
            // stored with no name has FullName " ", which splits into two empty strings.
            var name = dbUser.FullName.Split(' ');
            var firstName = name.FirstOrDefault();
            var lastName = name.Length > 1 ? name.LastOrDefault() : "";

            var scimUser = new Scim.Models.Schema.User
            {
                Identifier = dbUser.Id.ToString(),
                ExternalIdentifier = dbUser.ExternalId,
                UserName = dbUser.UserName,
                Active = dbUser.IsEnabled,
                Name = new Scim.Models.Schema.UserName { GivenName = firstName, FamilyName = lastName },
                Emails = new[]
                {
                    new Scim.Models.Schema.Email { Primary = true, Value = dbUser.Email }
                },
                Roles = directRoles.Select(sr => new Scim.Models.Schema.UserRole { Display = sr.Name, Value = sr.Id.ToString() }),
                Groups = securityGroups.Select(sg => new Scim.Models.Schema.UserGroup { Display = sg.Name, Value = sg.ExternalId })
            };
            PopulateResourceMetadata(scimUser, dbUser.Created.DateTime, dbUser.LastModified.DateTime);
            return JsonResource(scimUser);
        }

        /// <summary>
        /// Creates or updates the user named by the body's ExternalIdentifier and answers 200 with
        /// no body.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Users")]
        [HttpPost]
        public async Task<IActionResult> PostUser()
        {
            await LogRequest(Request).ConfigureAwait(false);
            var c2u = await ReadRequestBodyAsync<Scim.Models.Schema.User>(Request).ConfigureAwait(false);

            ValidateUserInput(c2u);
            await UpsertUser(c2u).ConfigureAwait(false);

            return Ok();
        }

        /// <summary>
        /// The body must still carry a non-blank ExternalIdentifier to pass validation, even though
        /// the route id replaces it before the upsert.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Users/{id}")]
        [HttpPut]
        public async Task<IActionResult> UpdateUser([FromRoute(Name = "id")] string userRefId)
        {
            await LogRequest(Request).ConfigureAwait(false);
            var c2u = await ReadRequestBodyAsync<Scim.Models.Schema.User>(Request).ConfigureAwait(false);

            ValidateUserInput(c2u);

            c2u.ExternalIdentifier = userRefId;
            await UpsertUser(c2u).ConfigureAwait(false);

            return Ok();
        }

        /// <summary>
        /// Soft delete: the user is disabled rather than removed, then its direct roles and group
        /// memberships are cleared by assigning empty lists. The response is 204 whether or not a
        /// user matched; a miss is only logged.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Users/{id}")]
        [HttpDelete]
        public async Task<IActionResult> DeleteUser([FromRoute(Name = "id")] string userRefId)
        {
            var dbUser = await SecurityService.DisableUserByExternalId(DatabaseContext, userRefId, IDPSource.DRATAVO_Identity).ConfigureAwait(false);
            if (dbUser == null)
            {
                Log.Warning("User {UserRefId} not deleted", userRefId);
                return NoContent();
            }

            await SecurityService.AssignRolesToUserByRoleIdAsync(DatabaseContext, dbUser, new List<int>()).ConfigureAwait(false);
            await SecurityService.AssignUserToGroupsByExternalIds(DatabaseContext, dbUser, new List<string>()).ConfigureAwait(false);

            return NoContent();
        }
        
        /// <summary>
        /// Returns every group of the identity source, issuing one roles query per group to fill
        /// each group's extension.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, typeof(Scim.Models.Schema.ResourceListSchema), Description = "Return OK on success")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Groups")]
        [HttpGet]
        public async Task<IActionResult> GroupsGet()
        {
            var dbGroups = await SecurityService.GetIdentityGroupsAsync(DatabaseContext, IDPSource.DRATAVO_Identity).ConfigureAwait(false);
            var resources = new List<Scim.Models.IResource>();
            foreach (var group in dbGroups)
            {
                var securityRoles = await SecurityService.GetSecurityRolesForGroup(DatabaseContext, group).ConfigureAwait(false);
                resources.Add(ConvertSecurityGroupToGroup(group, securityRoles));
            }

            var response = new Scim.Models.Schema.ResourceListSchema
            {
                Resources = resources
            };
            return JsonResource(response);
        }

        /// <summary>
        /// Looks the group up by its identity id and answers with a SCIM 404 error body when none
        /// matches.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Groups/{id}")]
        [HttpGet]
        public async Task<IActionResult> GroupGet([FromRoute(Name = "id")] string groupRefId)
        {
            var securityGroup = await SecurityService.GetGroupByIdentityIdAsync(DatabaseContext, groupRefId).ConfigureAwait(false);
            if (securityGroup == null)
            {
                return ResourceNotFound(groupRefId);
            }

            var securityRoles = await SecurityService.GetSecurityRolesForGroup(DatabaseContext, securityGroup).ConfigureAwait(false);
            var ret = ConvertSecurityGroupToGroup(securityGroup, securityRoles);
            return JsonResource(ret);
        }

        /// <summary>
        /// Upserts the group keyed by the body's external id. Roles are reassigned only when the
        /// body carries a valid extension; otherwise this method makes no role call, so existing
        /// role links stay as they were.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Groups")]
        [HttpPost]
        public async Task<IActionResult> GroupPost()
        {
            await LogRequest(Request).ConfigureAwait(false);
            var c2g = await ReadRequestBodyAsync<Scim.Models.Schema.Group>(Request).ConfigureAwait(false);

            var groupExt = ParseValidateGroupInput(c2g);

            var dbGroup = new SecurityGroup
            {
                ExternalId = c2g.ExternalIdentifier,
                Name = c2g.DisplayName,
                Source = IdentitySource
            };
            dbGroup = await SecurityService.UpsertSecurityGroupByIDPId(DatabaseContext, dbGroup).ConfigureAwait(false);

            if (groupExt != null)
            {
                // int.Parse cannot fail here because ParseValidateGroupInput already rejected
                // blank or non-integer values.
                var roles = groupExt.roles.Select(r => int.Parse(r.value)).ToList();
                await SecurityService.AssignRolesToGroupByRoleIdAsync(DatabaseContext, dbGroup, roles).ConfigureAwait(false);
            }

            return Ok();
        }

        /// <summary>
        /// Same flow as GroupPost, but the route id becomes the external id. The body's own
        /// ExternalIdentifier must still be non-blank to pass validation.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Groups/{id}")]
        [HttpPut]
        public async Task<IActionResult> GroupUpdate([FromRoute(Name = "id")] string groupRefId)
        {
            await LogRequest(Request).ConfigureAwait(false);
            var c2g = await ReadRequestBodyAsync<Scim.Models.Schema.Group>(Request).ConfigureAwait(false);

            var groupExt = ParseValidateGroupInput(c2g);

            var dbGroup = new SecurityGroup
            {
                ExternalId = groupRefId,
                Name = c2g.DisplayName,
                Source = IdentitySource
            };
            dbGroup = await SecurityService.UpsertSecurityGroupByIDPId(DatabaseContext, dbGroup).ConfigureAwait(false);

            if (groupExt != null)
            {
                var roles = groupExt.roles.Select(r => int.Parse(r.value)).ToList();
                await SecurityService.AssignRolesToGroupByRoleIdAsync(DatabaseContext, dbGroup, roles).ConfigureAwait(false);
            }

            return Ok();
        }

        /// <summary>
        /// Answers 204 even when nothing was deleted; the false result is only logged.
        /// </summary>
        [ConnectAuthorize(Filters.SPECIALACCESS.SCIM)]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, typeof(ScimError), Description = "Internal system errors.")]
        [Route("api/scim/v2/Groups/{id}")]
        [HttpDelete]
        public async Task<IActionResult> GroupDelete([FromRoute(Name = "id")] string groupRefId)
        {
            var result = await SecurityService.DeleteGroupByExternalIdAsync(DatabaseContext, groupRefId).ConfigureAwait(false);
            if (!result)
            {
                Log.Warning("Group {GroupRefId} not deleted", groupRefId);
            }

            return NoContent();
        }
        
        #region Private Methods

        /// <summary>
        /// Does nothing unless the ExtraIDPLogging toggle is on.
        /// </summary>
        private async Task LogRequest(HttpRequest request, bool headersToo = false)
        {
            if (FeatureToggleService.TestFeatureEnabled(DatabaseContext, FeatureToggleEnum.ExtraIDPLogging))
            {
                if (headersToo)
                {
                    foreach(var h in request.Headers)
                    {
                        // The key is logged before the Authorization check, so that header's name
                        // appears in the log but its value never does.
                        Log.Debug("{HKey} = ", h.Key);
                        if (string.Equals(h.Key, "Authorization", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        foreach(var s in h.Value)
                        {
                            Log.Debug(s);
                        }
                    }
                }

                // Buffering plus leaveOpen plus the rewind let ReadRequestBodyAsync read the body
                // again. Without resetting Position, the later read would start at the end and see
                // no content.
                request.EnableBuffering();

                using var reader = new StreamReader(request.Body, leaveOpen: true);
                var bodyContent = await reader.ReadToEndAsync().ConfigureAwait(false);
                request.Body.Position = 0;

                Log.Debug("Content: {RequestBody}", bodyContent);
            }
        }
        /// <summary>
        /// Reads from the stream's current position, so it depends on LogRequest having rewound the
        /// body. The reader disposes the request stream afterwards, so no later step can read the
        /// body again. A null result is left for the validators, which reject it with 400.
        /// </summary>
        private async Task<T?> ReadRequestBodyAsync<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var body = await reader.ReadToEndAsync().ConfigureAwait(false);
            T? retValue = ScimJson.NewtonsoftScimWrapper.Deserialize<T>(body);
            
            return retValue;
        }
        /// <summary>
        /// Builds a SCIM error whose Status is the text "404" and returns it with a 404 status
        /// code.
        /// </summary>
        private IActionResult ResourceNotFound(string externalId)
        {
            var error = new ScimError
            {
                Detail = $"Resource {externalId} not found",
                Status = ((int) System.Net.HttpStatusCode.NotFound).ToString()
            };
            return JsonResource(error, System.Net.HttpStatusCode.NotFound);
        }
        /// <summary>
        /// Serializes through the SCIM JSON wrapper instead of MVC's formatters, so the wrapper's
        /// SCIM conventions shape the output. The status defaults to 200.
        /// </summary>
        private IActionResult JsonResource(object resource, System.Net.HttpStatusCode statusCode = System.Net.HttpStatusCode.OK)
        {
            var json = ScimJson.NewtonsoftScimWrapper.Serialize(resource);

            if (FeatureToggleService.TestFeatureEnabled(DatabaseContext, FeatureToggleEnum.ExtraIDPLogging))
            {
                Log.Debug("Returning {ResponseJson}", json);
            }

            return new ContentResult
            {
                Content = json,
                ContentType = "application/json",
                StatusCode = (int) statusCode
            };

        }
        /// <summary>
        /// Throws a 400 ScimException for a null group, a blank ExternalIdentifier or a blank
        /// DisplayName. Returns null when the extension is absent, cannot be read, or reads as
        /// null, and throws when any role value is blank or not an integer. For example, role
        /// values "3" and "x" give 400, while "3" and "7" are returned and later parsed to [3, 7].
        /// </summary>
        public static GroupExt? ParseValidateGroupInput(Scim.Models.Schema.Group? input)
        {
            if (input == null)
            {
                throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "Group is null or non-parsable");
            }
            
            if (string.IsNullOrWhiteSpace(input.ExternalIdentifier))
            {
                throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "ExternalIdentifier is null or whitespace");
            }
            
            if (string.IsNullOrWhiteSpace(input.DisplayName))
            {
                throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "DisplayName is null or whitespace");
            }

            if (input.CustomAttributes == null)
            {
                return null;
            }
            
            if (!ScimJson.NewtonsoftScimWrapper.TryGetValueFromJTokenDictionary<GroupExt>(input.CustomAttributes, GroupExt.Schema, out var roles))
            {
                return null;
            }

            if (roles == null)
            {    
                return null;
            }
            
            if (roles.roles.Any(x=>string.IsNullOrWhiteSpace(x.value) || !int.TryParse(x.value, out _) ))
            {
                throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "One of roles' value is null or not an int");
            }

            return roles;
        }
        
        /// <summary>
        /// Rejects a null user, a blank ExternalIdentifier, and a UserName that is null or longer
        /// than 256 characters; an empty UserName passes. When present, every group needs a
        /// non-blank value and display, and every role an integer value and a non-blank display.
        /// Emails are not checked here.
        /// </summary>
        private void ValidateUserInput(Scim.Models.Schema.User? input)
        {
            if (input == null)
            {
                throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "User is null or non-parsable");
            }
            
            if (string.IsNullOrWhiteSpace(input.ExternalIdentifier))
            {
                throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "ExternalIdentifier is null or whitespace");
            }
            
            if (input.UserName == null || input.UserName.Length > 256)
            {
                throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "Username is null or longer than 256 chars");
            }
            
            if (input.Groups != null)
            {
                if (input.Groups.Any(x=>string.IsNullOrWhiteSpace(x.Value)))
                {
                    throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "One of groups' value is null or whitespace");
                }
            }
            
            if (input.Groups != null)
            {
                if (input.Groups.Any(x=>string.IsNullOrWhiteSpace(x.Display)))
                {
                    throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "One of groups' display is null or whitespace");
                }
            }
            
            if (input.Roles != null)
            {
                if (input.Roles.Any(x=>string.IsNullOrWhiteSpace(x.Value) || !int.TryParse(x.Value,out _)))
                {
                    throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "One of roles' value is null or not an int");
                }
            }
            
            if (input.Roles != null)
            {
                if (input.Roles.Any(x=>string.IsNullOrWhiteSpace(x.Display)))
                {
                    throw new Scim.Models.ScimException(System.Net.HttpStatusCode.BadRequest, "One of roles' display is null or whitespace");
                }
            }
        }
        
        /// <summary>
        /// Builds a detached SecurityUser and upserts it by external id. The entity the upsert
        /// returns is then used for all link assignments.
        /// </summary>
        private async Task UpsertUser(Scim.Models.Schema.User c2u)
        {
            var dbUser = new SecurityUser();
            dbUser.IsEnabled = c2u.Active;
            dbUser.UserName = c2u.UserName;
            dbUser.Source = IdentitySource;
            // Only the first email is kept; the loop breaks after one pass.
            foreach (var email in c2u.Emails)
            {
                dbUser.Email = email.Value;
                break;
            }
            // With Name null both operands are null and concatenate as empty, so FullName becomes
            // " ".
            dbUser.FullName = c2u.Name?.GivenName + " " + c2u.Name?.FamilyName;
            dbUser.ExternalId = c2u.ExternalIdentifier;

            dbUser = await SecurityService.UpsertSecurityUserByIDPId(DatabaseContext, dbUser, IDPSource.DRATAVO_Identity).ConfigureAwait(false);

            var securityGroups = new List<SecurityGroup>();
            // When Groups is null no membership call is made and existing memberships stay. An
            // empty list still calls AssignUserToGroups with no groups.
            if (c2u.Groups != null)
            {
                foreach (var @group in c2u.Groups)
                {
                    var dbGroup = new SecurityGroup();
                    dbGroup.ExternalId = group.Value;
                    dbGroup.Source = IdentitySource;
                    dbGroup.Name = group.Display;
                    // Each referenced group is upserted first, so groups the provider names but
                    // this server has not yet seen are created before membership is assigned.
                    dbGroup = await SecurityService.UpsertSecurityGroupByIDPId(DatabaseContext, dbGroup).ConfigureAwait(false);
                    securityGroups.Add(dbGroup);
                }

                await SecurityService.AssignUserToGroups(DatabaseContext, dbUser, securityGroups).ConfigureAwait(false);
            }

            if (c2u.Roles != null)
            {
                // Safe to parse because ValidateUserInput rejected non-integer role values. A null
                // Roles leaves the user's direct roles untouched.
                var roles = c2u.Roles.Select(r => int.Parse(r.Value)).ToList();

                await SecurityService.AssignRolesToUserByRoleIdAsync(DatabaseContext, dbUser, roles).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Produces the SCIM group with an extension holding fixed connection fields and the
        /// group's roles as name and database-id pairs. Those role values are the integer form
        /// ParseValidateGroupInput accepts back.
        /// </summary>
        private Scim.Models.Schema.Group ConvertSecurityGroupToGroup(SecurityGroup sg, IEnumerable<SecurityRole> roles)
        {
            var groupExt = new GroupExt
            {
                connectionName = "connname",
                connectionType = "conntype",
                roles = roles.Select(r => new RoleSub
                {
                    display = r.Name,
                    value = r.Id.ToString()
                }).ToList()
            };
            var retVal = new Scim.Models.Schema.Group
            {
                DisplayName = sg.Name,
                Identifier = sg.Id.ToString(),
                ExternalIdentifier = sg.ExternalId,
                CustomAttributes = ScimJson.NewtonsoftScimWrapper.ToJTokenDictionary(GroupExt.Schema, groupExt),
            };
            retVal.AddSchema(GroupExt.Schema);
            PopulateResourceMetadata(retVal, sg.Created.DateTime, sg.LastModified.DateTime);
            return retVal;
        }

        /// <summary>
        /// Only acts when Metadata is a ResourceMetadata; any other metadata object is left
        /// unchanged. The Location path ends in the resource's external identifier, not the
        /// database id held in Identifier.
        /// </summary>
        private void PopulateResourceMetadata(Scim.Models.Schema.Resource resource, DateTime createdOn, DateTime modifiedOn)
        {
            var dataResource = resource.Metadata as Scim.Models.Schema.ResourceMetadata;
            if (dataResource != null)
            {
                dataResource.CreatedOn = createdOn;
                dataResource.LastModifiedOn = modifiedOn;
                dataResource.Location = SamlIdpDelegate.CONNECTSCIMBASE + resource.ResourceDefinition.Endpoint + "/" + resource.ExternalIdentifier;
            }
        }

        /// <summary>
        /// Authenticates the registration caller and throws on any failure. Success only logs.
        /// </summary>
        private async Task ValidateIdentityTokenAsync(HttpRequest request, IdentitySettings identitySettings)
        {
            var extraLogging = FeatureToggleService.TestFeatureEnabled(DatabaseContext, FeatureToggleEnum.ExtraIDPLogging);
            // Takes the first Authorization value that begins with the exact, case-sensitive
            // "Bearer " and strips that prefix. A lower-case scheme is treated as missing.
            var idpToken = request.Headers.Authorization.FirstOrDefault(x => x.StartsWith("Bearer "))?.Substring("Bearer ".Length);

            if (string.IsNullOrEmpty(idpToken))
            {
                throw new ErrorHandling.Exceptions.UnauthorizedAccessException(WebEntities.ErrorCode.IDPDcrRegisterTokenNotFound, "Expecting token bearer in Authorization header");
            }

            // Key loading failure throws a plain Exception rather than an unauthorized error,
            // because it reflects server configuration, not the caller's token.
            if (!TryGetTokenSecurityKeys(identitySettings, out var signKey, out var decryptKey))
            {
                throw new Exception("Identity settings is not configure properly");
            }

            var tokenHandler = new JsonWebTokenHandler();
            //Mgmt Server url
            var audience = MsUrlService.GetServerAccessUrl() + "/api/dcr/register";

            Log.Debug("Validating IDP token, expecting valid signature and audience = {Audience}", audience);
        
            // The token must be signed by the provider's certificate and be within its lifetime.
            // The issuer is not checked. TokenDecryptionKey lets encrypted tokens be decrypted
            // with the server's own certificate.
            var validationParameters = new TokenValidationParameters
            {
                TokenDecryptionKey = decryptKey,
                IssuerSigningKey = signKey, // Public key of SAML Identity provider
                ValidateIssuerSigningKey = true,
                ValidateLifetime = true,
                ValidateIssuer = false,
                AudienceValidator = (audiences, _, _) =>
                {
                    if (extraLogging)
                    {
                        Log.Debug("Audiences=[{Join}]", string.Join(',', audiences));
                    }
                    // Passes when any audience equals the expected URL, ignoring case.
                    return audiences.Any(c => string.Equals(c,audience, StringComparison.InvariantCultureIgnoreCase));
                }
            };

            // ValidateTokenAsync reports failure through the result instead of throwing, so the
            // IsValid check below is what enforces rejection.
            var result = await tokenHandler.ValidateTokenAsync(idpToken, validationParameters);
        
            if (extraLogging)
            {
                Log.Debug("Token Valid={IsValid} Claim count={ClaimsCount}", result.IsValid, result.Claims.Count);
                foreach (var (s, o) in result.Claims)
                {
                    Log.Debug("{S} = {O}", s, o);
                }
            }
        
            if (!result.IsValid)
            {
                Log.Warning(result.Exception, "Token provided by Identity is invalid");
                throw new ErrorHandling.Exceptions.UnauthorizedAccessException(WebEntities.ErrorCode.IDPDcrRegisterTokenInvalid);
            }
            Log.Information("IDP token is valid");
        }

        /// <summary>
        /// Decodes two base64 certificates from the settings: the provider's signing certificate
        /// and the certificate used for decryption. Bad base64 or certificate data makes it log and
        /// return false. If only the second step fails, signKey is already set, so callers must go
        /// by the return value, not the out values.
        /// </summary>
        private static bool TryGetTokenSecurityKeys(IdentitySettings identitySettings, out X509SecurityKey? signKey, out X509SecurityKey? decryptKey)
        {
            signKey = null;
            decryptKey = null;
            try
            {
                var signingCert = new X509Certificate2(Convert.FromBase64String(identitySettings.IDPSigningCertificateBase64));
                signKey = new X509SecurityKey(signingCert);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create security keys from Identity cert");
                return false;
            }

            try
            {
                var decryptionCert = new X509Certificate2(Convert.FromBase64String(identitySettings.CertificateBase64));
                decryptKey = new X509SecurityKey(decryptionCert);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create security keys from Identity signing cert");
                return false;
            }

            return true;
        }
        
         /// <summary>
         /// One static Serilog logger tagged with this class, shared by all requests.
         /// </summary>
         private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        #endregion
    }
}
