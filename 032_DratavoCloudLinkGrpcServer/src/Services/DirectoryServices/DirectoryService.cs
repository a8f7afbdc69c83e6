using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.CloudLink.Abstractions.Directory;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;
using Dratavo.CloudLink.Services.Api.Services;
using Dratavo.DirectoryServices;
using IDirectoryService = Dratavo.CloudLink.Abstractions.Directory.IDirectoryService;
using ILdapService = Dratavo.DirectoryServices.IDirectoryService;

namespace Dratavo.CloudLink.GrpcServer.Services.DirectoryServices
{
    /// <summary>
    /// The agent side of the remote directory actions: a directory added by the broker side is kept
    /// under a token, and each lookup opens an LDAP context for that token.
    /// </summary>
    public class DirectoryService : IDirectoryService
    {
        private readonly ILdapConnectionInfoRepository _repository;
        private readonly ILdapService _ldapService;

        public DirectoryService(ILdapConnectionInfoRepository repository, ILdapService ldapService)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _ldapService = ldapService ?? throw new ArgumentNullException(nameof(ldapService));
        }

        /// <summary>
        /// The repository chooses the token, and callers pass it back as DirectoryToken.
        /// </summary>
        public DirectoryResponse AddDirectory(LdapConnectionInfo request) => new DirectoryResponse { Token = _repository.Add(request) };

        /// <summary>
        /// Here SearchCriteria is a comma-separated attribute list with empty entries dropped, e.g.
        /// "mail,,cn" gives ["mail", "cn"]. A null list throws.
        /// </summary>
        public PrincipalAttributeCollection GetUserAttributes(UserAttributesRequest request) =>
            Query(request.DirectoryToken, c => c.GetPrincipalAttributeCollection(request.UserName, request.SearchCriteria.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).ToContract());

        /// <summary>
        /// ToArray materialises the results inside Query, so a lazy sequence is never enumerated
        /// against a context that has already been disposed.
        /// </summary>
        public IEnumerable<UserPrincipal> GetUsers(DirectorySearchRequest request) =>
            Query(request.DirectoryToken, c => c.SearchUsers(request.SearchCriteria).Select(u => u.ToContract()).ToArray());

        public IEnumerable<UserPrincipal> GetBatchUsers(DirectoryBulkSearchRequest request) =>
            Query(request.DirectoryToken, c => c.SearchBatchOfUsers(request.SearchCriteriaList).Select(u => u.ToContract()).ToArray());

        public IEnumerable<UserPrincipal> GetUsersByDN(DirectorySearchRequest request) =>
            Query(request.DirectoryToken, c => c.SearchUsersByDN(request.SearchCriteria).Select(u => u.ToContract()).ToArray());

        public IEnumerable<GroupPrincipal> GetGroups(DirectorySearchRequest request) =>
            Query(request.DirectoryToken, c => c.SearchGroups(request.SearchCriteria).Select(g => g.ToContract()).ToArray());

        public IEnumerable<GroupPrincipal> GetBatchGroups(DirectoryBulkSearchRequest request) =>
            Query(request.DirectoryToken, c => c.SearchBatchOfGroups(request.SearchCriteriaList).Select(g => g.ToContract()).ToArray());

        public PrincipalAttributeCollection GetPrincipalAttributeCollection(PrincipalAttributeCollectionRequest request) =>
            Query(request.DirectoryToken, c => c.GetPrincipalAttributeCollection(request.UserName, request.SearchCriteria.ToArray()).ToContract());

        /// <summary>Broadcasting is chosen by the broker-side proxy; the agent answers the request it gets.</summary>
        public void SetLdapConnectionInfoToBroadcast(LdapConnectionInfo ldapConnectionInfo) => throw new NotSupportedException();

        private T Query<T>(string directoryToken, Func<IDirectoryServiceContext, T> query)
        {
            // An unknown token throws KeyNotFoundException. Every call opens and closes its own
            // LDAP context; none is kept between calls.
            var connectionInfo = _repository.GetByKey(directoryToken) ?? throw new KeyNotFoundException("Unknown directory token");
            // The result is complete before the context is disposed.
            using (var context = _ldapService.CreateContext(connectionInfo.ToEntity()))
            {
                return query(context);
            }
        }
    }
}
