/*
 * Exposes HTTP endpoints that register LDAP connection settings and then query that directory by
 * the key handed back at registration. AddDirectory stores the settings in the repository and
 * returns the key as Token. Each GET endpoint first rejects blank arguments, then resolves the key
 * with GetByKey and answers 404 when the key is unknown. It converts the stored settings to an
 * entity, opens a disposable context through the directory service, and maps the results to
 * contract types before the context is disposed. The attribute lookup requires the "user" role,
 * and the other endpoints require the "service" role.
 */
namespace Dratavo.CloudLink.Services.Api.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Security.Claims;
    using System.Threading;
    using System.Web.Http;
    using Abstractions.LegacyContracts.DirectoryServices;
    using Dratavo.CloudLink.Services.Api.OAuth;
    using Dratavo.CloudLink.Services.Api.Services;
    using Dratavo.CloudLink.Services.DirectoryServices;
    using Dratavo.CloudLink.Services.DirectoryServices.Deprecated;
    using Dratavo.DirectoryServices;

    /// <summary>
    /// This provides a set of endpoints which handle directory services calls.
    /// </summary>
    [Authorize, RoutePrefix("directory")]
    public class DirectoryServicesController : ApiController, IDirectoryServicesController
    {
        /// <summary>
        /// Holds connection settings under the key returned from Add, and every GET route resolves
        /// its directoryIdentifier here.
        /// </summary>
        private readonly ILdapConnectionInfoRepository _ldapConnectionInfoRepository;
        private readonly IDirectoryService _directoryService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryServicesController" /> class.
        /// </summary>
        /// <param name="ldapConnectionInfoRepository">The LDAP connection information repository.</param>
        /// <param name="directoryService">The directory service.</param>
        /// <exception cref="System.ArgumentNullException">
        /// @ldapConnectionInfoRepository
        /// or
        /// @directoryService
        /// </exception>
        public DirectoryServicesController(
            ILdapConnectionInfoRepository ldapConnectionInfoRepository,
            IDirectoryService directoryService)
        {
            // Both dependencies are required, so a missing registration fails when the controller
            // is constructed rather than on the first request.
            _ldapConnectionInfoRepository = ldapConnectionInfoRepository ?? throw new ArgumentNullException(nameof(ldapConnectionInfoRepository));
            _directoryService = directoryService ?? throw new ArgumentNullException(nameof(directoryService));
        }

        /// <inheritdoc cref="IDirectoryServicesController.AddDirectory"/>
        [HttpPost]
        [Route("")]
        [Authorize(Roles = "service")]
        public Abstractions.LegacyContracts.DirectoryServices.Responses.DirectoryResponse AddDirectory([FromBody]LdapConnectionInfo ldapConnectionInfo)
        {
            if (ldapConnectionInfo == null)
            {
                throw new ArgumentNullException(nameof(ldapConnectionInfo));
            }

            // The key from the repository goes back to the caller as Token, and callers pass it as
            // directoryIdentifier in the GET routes.
            var identifier = _ldapConnectionInfoRepository.Add(ldapConnectionInfo);
            return new Abstractions.LegacyContracts.DirectoryServices.Responses.DirectoryResponse()
            {
                Token = identifier
            };
        }

        /// <inheritdoc cref="IDirectoryServicesController.GetUserAttributes"/>
        [HttpGet, Route("{directoryIdentifier}/currentUserAttributes"), Authorize(Roles = "user")]
        public PrincipalAttributeCollection GetUserAttributes([FromUri] string directoryIdentifier, [FromUri] string attributeNames)
        {
            if (string.IsNullOrWhiteSpace(directoryIdentifier))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace", nameof(directoryIdentifier));
            }

            if (string.IsNullOrWhiteSpace(attributeNames))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace", nameof(attributeNames));
            }

            // A key that is not found is reported as 404, separately from the blank-argument
            // checks above.
            var connectionInfo = _ldapConnectionInfoRepository.GetByKey(directoryIdentifier);
            if (connectionInfo == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The account comes from the UPN claim of the thread principal, not from a request
            // parameter. If the identity is not a ClaimsIdentity, the null-conditional yields
            // null, and the request gets 403.
            var claim = (Thread.CurrentPrincipal.Identity as ClaimsIdentity)?.FindFirst(OauthConstants.UserPrincipalName);
            if (claim == null || string.IsNullOrWhiteSpace(claim.Value))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            using (var dsContext = _directoryService.CreateContext(connectionInfo.ToEntity()))
            {
                // attributeNames is a comma-separated list with empty entries dropped, so
                // "mail,,cn" gives ["mail","cn"]. Spaces are not trimmed, so "mail, cn" gives
                // "mail" and " cn". The contract is built inside the using block, while the
                // context is still open.
                return dsContext.GetPrincipalAttributeCollection(claim.Value, attributeNames.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries)).ToContract();
            }
        }

        /// <inheritdoc cref="IDirectoryServicesController.GetUsers"/>
        [HttpGet, Route("{directoryIdentifier}/users"), Authorize(Roles = "service")]
        public IEnumerable<UserPrincipal> GetUsers([FromUri] string directoryIdentifier, [FromUri] string searchCriteria)
        {
            if (string.IsNullOrWhiteSpace(directoryIdentifier))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace", nameof(directoryIdentifier));
            }

            if (string.IsNullOrWhiteSpace(searchCriteria))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace", nameof(searchCriteria));
            }

            var connectionInfo = _ldapConnectionInfoRepository.GetByKey(directoryIdentifier);
            if (connectionInfo == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            using (var dsContext = _directoryService.CreateContext(connectionInfo.ToEntity()))
            {
                // ToArray runs the search and mapping before the using block disposes the context,
                // so enumeration does not happen after disposal.
                return dsContext.SearchUsers(searchCriteria)
                    .Select(u => u.ToContract())
                    .ToArray();
            }
        }

        /// <inheritdoc cref="IDirectoryServicesController.GetGroups"/>
        [HttpGet, Route("{directoryIdentifier}/groups"), Authorize(Roles = "service")]
        public IEnumerable<GroupPrincipal> GetGroups([FromUri] string directoryIdentifier, [FromUri] string searchCriteria)
        {
            if (string.IsNullOrWhiteSpace(directoryIdentifier))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace", nameof(directoryIdentifier));
            }

            if (string.IsNullOrWhiteSpace(searchCriteria))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace", nameof(searchCriteria));
            }

            var connectionInfo = _ldapConnectionInfoRepository.GetByKey(directoryIdentifier);
            if (connectionInfo == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            using (var dsContext = _directoryService.CreateContext(connectionInfo.ToEntity()))
            {
                // Materialised for the same reason as the user search: the results must be read
                // before the context is disposed.
                return dsContext.SearchGroups(searchCriteria)
                    .Select(u => u.ToContract())
                    .ToArray();
            }
        }
    }
}
