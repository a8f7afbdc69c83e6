using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;
using Dratavo.CloudLink.Common;
using Dratavo.DirectoryServices;
using LdapConnectionInfoContract = Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo;

namespace Dratavo.CloudLink.GrpcServer.Services.RemoteDirectoryServices
{
    /// <summary>
    /// The agent side of the remote context actions (as 157's WCF RemoteContextService): CreateContext
    /// registers connection settings under a Guid, and every other operation opens an LDAP context
    /// for the Guid in request.Id.
    /// </summary>
    public class RemoteContextService : IRemoteContextService
    {
        private readonly IDirectoryService _contextFactory;
        private readonly IHostAccessValidator _hostAccessValidator;
        /// <summary>
        /// Settings map to a Guid so that equal settings reuse one Guid; this relies on the
        /// contract's equality. The Guid maps to the entity used for lookups. Both maps are guarded
        /// by locking _connectionMap, and entries stay for the life of the service.
        /// </summary>
        private readonly Dictionary<LdapConnectionInfoContract, Guid> _connectionMap = new Dictionary<LdapConnectionInfoContract, Guid>();
        private readonly Dictionary<Guid, Dratavo.DirectoryServices.Model.LdapConnectionInfo> _connectionEntityMap = new Dictionary<Guid, Dratavo.DirectoryServices.Model.LdapConnectionInfo>();

        /// <summary>Without a host access validator every LDAP server may be named.</summary>
        public RemoteContextService(IDirectoryService contextFactory, IHostAccessValidator hostAccessValidator = null)
        {
            _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
            // With no validator, no host check is made.
            _hostAccessValidator = hostAccessValidator;
        }

        public SchemaResponse GetDefaultSchema(RoutableRequest request) =>
            Query(request, c => new SchemaResponse { Schema = c.GetDefaultSchema().ToContract() });

        /// <summary>
        /// Passwords arrive in the form TextUtils.FromUnreadableString turns back into text, and
        /// are converted only at the call.
        /// </summary>
        public UserPrincipalResponse Authenticate(AuthenticateRequest request) =>
            Query(request, c => new UserPrincipalResponse { UserPrincipal = c.Authenticate(request.UserName, TextUtils.FromUnreadableString(request.Password)).ToContract() });

        public SsoUserAuthenticationResponse AuthenticateSso(SsoAuthenticationRequest request) =>
            Query(request, c => new SsoUserAuthenticationResponse { PrincipalAttributeCollection = c.AuthenticateSsoUser(request.UserName, TextUtils.FromUnreadableString(request.Password)).ToContract() });

        public VoidResponse ChangePassword(ChangePasswordRequest request) => Query(request, c =>
        {
            c.ChangePassword(request.UserName, TextUtils.FromUnreadableString(request.OldPassword), TextUtils.FromUnreadableString(request.NewPassword));
            return new VoidResponse();
        });

        /// <summary>
        /// A missing user gives a null principal in the response rather than an exception.
        /// </summary>
        public UserPrincipalResponse GetUser(NameRequest request) =>
            Query(request, c => new UserPrincipalResponse { UserPrincipal = c.GetUser(request.Name)?.ToContract() });

        public UserPrincipalResponse GetUserByAccountName(NameRequest request) =>
            Query(request, c => new UserPrincipalResponse { UserPrincipal = c.GetUserByAccountName(request.Name)?.ToContract() });

        public UserPrincipalResponse GetUserByPrincipalName(NameRequest request) =>
            Query(request, c => new UserPrincipalResponse { UserPrincipal = c.GetUserByPrincipalName(request.Name)?.ToContract() });

        public UserPrincipalResponse GetUserBySid(SidRequest request) =>
            Query(request, c => new UserPrincipalResponse { UserPrincipal = c.GetUserBySid(request.Sid)?.ToContract() });

        public GroupPrincipalResponse GetGroupBySid(SidRequest request) =>
            Query(request, c => new GroupPrincipalResponse { GroupPrincipal = c.GetGroupBySid(request.Sid)?.ToContract() });

        /// <summary>
        /// True when the user's group SIDs and the requested SIDs share at least one; an empty
        /// GroupSids gives false.
        /// </summary>
        public IsMemberOfAnyGroupsResponse IsMemberOfAnyGroups(IsMemberOfAnyGroupsRequest request) =>
            Query(request, c => new IsMemberOfAnyGroupsResponse { Result = c.GetPrincipalGroupsSids(request.UserPrincipal.ToEntity()).Intersect(request.GroupSids).Any() });

        public GroupPrincipalsResponse GetGroupPrincipalGroups(GroupPrincipalRequest request) =>
            Query(request, c => new GroupPrincipalsResponse { GroupPrincipals = c.GetPrincipalGroups(request.GroupPrincipal.ToEntity(), request.RequiredNestedGroups).Select(g => g.ToContract()).ToArray() });

        public GroupPrincipalsResponse GetUserPrincipalGroups(UserPrincipalRequest request) =>
            Query(request, c => new GroupPrincipalsResponse { GroupPrincipals = c.GetPrincipalGroups(request.UserPrincipal.ToEntity(), request.RequiredNestedGroups).Select(g => g.ToContract()).ToArray() });

        public UserPrincipalsResponse SearchUsers(SearchExpressionRequest request) =>
            Query(request, c => new UserPrincipalsResponse { UserPrincipals = c.SearchUsers(request.Expression).Select(u => u.ToContract()).ToArray() });

        public GroupPrincipalsResponse SearchGroups(SearchExpressionRequest request) =>
            Query(request, c => new GroupPrincipalsResponse { GroupPrincipals = c.SearchGroups(request.Expression).Select(g => g.ToContract()).ToArray() });

        public UserPrincipalsResponse GetGroupUsers(SidRequest request) =>
            Query(request, c => new UserPrincipalsResponse { UserPrincipals = c.GetGroupUsers(request.Sid).Select(u => u.ToContract()).ToArray() });

        public GetLdapObjectPropertiesResponse GetLdapObjectProperties(GetLdapObjectPropertiesRequest request) =>
            Query(request, c => new GetLdapObjectPropertiesResponse { Properties = c.GetLdapObjectProperties(request.Filter, request.PropertyNames.ToArray()) });

        public VoidResponse AddCertificate(AddCertificateRequest request) => Query(request, c =>
        {
            c.AddCertificate(request.UserName, request.CertificateContent);
            return new VoidResponse();
        });

        public List<string> GetGroupPrincipalGroupsSids(GroupPrincipalRequest principal) =>
            Query(principal, c => c.GetPrincipalGroupsSids(principal.GroupPrincipal.ToEntity()));

        public List<string> GetUserPrincipalGroupsSids(UserPrincipalRequest principal) =>
            Query(principal, c => c.GetPrincipalGroupsSids(principal.UserPrincipal.ToEntity()));

        public UserPrincipalResponse GetSsoUser(NameRequest request) =>
            Query(request, c => new UserPrincipalResponse { UserPrincipal = c.GetSsoUser(request.Name)?.ToContract() });

        public List<string> GetDisabledUserSids(SearchExpressionRequest request) => Query(request, c => c.GetDisabledUsersSids());

        /// <summary>
        /// Registers the connection settings and returns their Guid; equal settings get the Guid they
        /// got before. New settings are checked against the allowed hosts and probed with one context.
        /// </summary>
        public Guid CreateContext(LdapConnectionInfoRequest ldapConnectionInfoRequest)
        {
            // A null LdapConnectionInfo makes the dictionary lookup throw ArgumentNullException.
            var info = (ldapConnectionInfoRequest ?? throw new ArgumentNullException(nameof(ldapConnectionInfoRequest))).LdapConnectionInfo;
            // The lock spans the host check and the probe, so two callers with equal settings get
            // one Guid. Other CreateContext calls and Query lookups wait meanwhile.
            lock (_connectionMap)
            {
                if (!_connectionMap.TryGetValue(info, out var id))
                {
                    // Only unregistered settings are checked. Settings already registered get
                    // their Guid back without a new check.
                    if (_hostAccessValidator != null && !_hostAccessValidator.IsAccessible(info.Server))
                    {
                        throw new ArgumentException("Access to specified server was not enabled");
                    }

                    var entity = info.ToEntity();
                    // The probe throws for settings that cannot connect, and nothing is registered
                    // then. A Guid is stored only after a successful probe.
                    _contextFactory.CreateContext(entity).Dispose();
                    id = Guid.NewGuid();
                    _connectionEntityMap[id] = entity;
                    _connectionMap[info] = id;
                }

                return id;
            }
        }

        private T Query<T>(RoutableRequest request, Func<IDirectoryServiceContext, T> query)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            Dratavo.DirectoryServices.Model.LdapConnectionInfo connectionInfo;
            lock (_connectionMap)
            {
                // The lock covers only the lookup; context creation and the query run outside it,
                // so queries may run in parallel.
                if (!_connectionEntityMap.TryGetValue(request.Id, out connectionInfo))
                {
                    // The maps are held in memory, so a Guid issued before a restart is rejected
                    // here.
                    throw new ArgumentException("Invalid context identifier");
                }
            }

            // The result is complete before the context is disposed.
            using (var context = _contextFactory.CreateContext(connectionInfo))
            {
                return query(context);
            }
        }
    }
}
