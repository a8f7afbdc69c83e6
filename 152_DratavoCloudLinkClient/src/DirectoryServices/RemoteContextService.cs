using System;
using System.Collections.Generic;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;
using Dratavo.CloudLink.Abstractions.Transport;

namespace Dratavo.CloudLink.Client.DirectoryServices
{
    /// <summary>
    /// Remote context provider that can easily be replaced in testing classes.
    /// </summary>
    public class RemoteContextService : IRemoteContextService, IRemoteContext
    {
        private readonly ITransportService _transport;
        /// <summary>
        /// Holds the last request passed to CreateContext, which is needed to set up the agent
        /// again. It stays null until CreateContext is first called, and it is not synchronised
        /// between threads.
        /// </summary>
        private LdapConnectionInfoRequest ldapConnectionInfoReqeust;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="transport">The mifmm transport.</param>
        public RemoteContextService(ITransportService transport)
        {
            // A transport is required; there is no fallback for a null one.
            _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        /// <summary>
        /// Get the default ldap schema details.
        /// </summary>
        /// <param name="request">Request params</param>
        /// <returns>The ldap schema details.</returns>
        public SchemaResponse GetDefaultSchema(RoutableRequest request) =>
            GetResponse<RoutableRequest, SchemaResponse>(request, ds => ds.GetDefaultSchema);

        /// <summary>
        /// Authenticate a username/password pair against LDAP.
        /// </summary>
        /// <param name="request">The authentication request containing the username, password, and potential fallback authority.</param>
        /// <returns>The user principal.</returns>
        public UserPrincipalResponse Authenticate(AuthenticateRequest request) =>
            GetResponse<AuthenticateRequest, UserPrincipalResponse>(request, ds => ds.Authenticate);

        /// <summary>
        /// Authenticate a Single-Sign-On user token against LDAP.
        /// </summary>
        /// <param name="request">The authentication request containing the kerberos token and potential fallback authority.</param>
        /// <returns>The user principal.</returns>
        public SsoUserAuthenticationResponse AuthenticateSso(SsoAuthenticationRequest request) =>
            GetResponse<SsoAuthenticationRequest, SsoUserAuthenticationResponse>(request, ds => ds.AuthenticateSso);

        /// <summary>
        /// Changes the password of a user account.
        /// </summary>
        /// <param name="request">Change password request.</param>
        /// <returns>VoidResult.</returns>
        public VoidResponse ChangePassword(ChangePasswordRequest request) =>
            GetResponse<ChangePasswordRequest, VoidResponse>(request, ds => ds.ChangePassword);

        /// <summary>
        /// Get a user by their distinguished name.
        /// </summary>
        /// <param name="request">UserName request to get user object</param>
        /// <returns>The requested user, or <c>null</c> if that user does not exist or their DN fails to match the domain from <paramref name="request"/>.</returns>
        public UserPrincipalResponse GetUser(NameRequest request) =>
            GetResponse<NameRequest, UserPrincipalResponse>(request, ds => ds.GetUser);

        /// <summary>
        /// Get a user by their login name.
        /// </summary>
        /// <param name="request">UserName request to get user object by accountName</param>
        /// <returns>The requested user, or <c>null</c> if that user does not exist or their DN fails to match the domain from this context.</returns>
        public UserPrincipalResponse GetUserByAccountName(NameRequest request) =>
            GetResponse<NameRequest, UserPrincipalResponse>(request, ds => ds.GetUserByAccountName);

        /// <summary>
        /// Get a user by their principal name.
        /// </summary>
        /// <param name="request">UserName request to get user object by principalName</param>
        /// <returns>The requested user, or <c>null</c> if that user does not exist or their DN fails to match the domain of this context.</returns>
        public UserPrincipalResponse GetUserByPrincipalName(NameRequest request) =>
            GetResponse<NameRequest, UserPrincipalResponse>(request, ds => ds.GetUserByPrincipalName);

        /// <summary>
        /// Get a user by their SID.
        /// </summary>
        /// <param name="request">Request containing the SID string to lookup.</param>
        /// <returns>The requested user, or <c>null</c> if the user capable of being found by the provided SID.</returns>
        public UserPrincipalResponse GetUserBySid(SidRequest request) =>
            GetResponse<SidRequest, UserPrincipalResponse>(request, ds => ds.GetUserBySid);

        /// <summary>
        /// Get a group by it's SID
        /// </summary>
        /// <param name="request">Request containing the SID string to lookup.</param>
        /// <returns>The requested group, or <c>null</c> if the group capable of being found by the provided SID.</returns>
        public GroupPrincipalResponse GetGroupBySid(SidRequest request) =>
            GetResponse<SidRequest, GroupPrincipalResponse>(request, ds => ds.GetGroupBySid);

        /// <summary>
        /// Is the specified principal (user or group) a member of any of the specified groups?
        /// </summary>
        /// <param name="request">Request containing the principal and the groups to search.</param>
        /// <returns>True if the principal is a member of any of the specified groups; otherwise, false.</returns>
        public IsMemberOfAnyGroupsResponse IsMemberOfAnyGroups(IsMemberOfAnyGroupsRequest request) =>
            GetResponse<IsMemberOfAnyGroupsRequest, IsMemberOfAnyGroupsResponse>(request, ds => ds.IsMemberOfAnyGroups);

        /// <summary>
        /// Get a list of groups to which the specified group principal belongs.
        /// </summary>
        /// <param name="request">GroupPrincipal request containing principal (user or group) and the scope.</param>
        /// <returns>All group principals (recursively) to which the specified group principal belongs.</returns>
        public GroupPrincipalsResponse GetGroupPrincipalGroups(GroupPrincipalRequest request) =>
            GetResponse<GroupPrincipalRequest, GroupPrincipalsResponse>(request, ds => ds.GetGroupPrincipalGroups);

        /// <summary>
        /// Get a list of groups to which the specified user principal is a member.
        /// </summary>
        /// <param name="request">UserPrincipal request containing the principal name.</param>
        /// <returns>All group principals (recursively) to which the specified user principal is a member.</returns>
        public GroupPrincipalsResponse GetUserPrincipalGroups(UserPrincipalRequest request) =>
            GetResponse<UserPrincipalRequest, GroupPrincipalsResponse>(request, ds => ds.GetUserPrincipalGroups);

        /// <summary>
        /// Get a list of user principals matching the given search criteria.
        /// </summary>
        /// <param name="request">Request containing the search expression.</param>
        /// <returns>User Principal Collections within subtrees of context container.</returns>
        public UserPrincipalsResponse SearchUsers(SearchExpressionRequest request) =>
            GetResponse<SearchExpressionRequest, UserPrincipalsResponse>(request, ds => ds.SearchUsers);

        /// <summary>
        /// Get a list of group principals matching the given search criteria.
        /// </summary>
        /// <param name="request">Request containing the search expression.</param>
        /// <returns>The collection of group matching the given search criteria.</returns>
        public GroupPrincipalsResponse SearchGroups(SearchExpressionRequest request) =>
            GetResponse<SearchExpressionRequest, GroupPrincipalsResponse>(request, ds => ds.SearchGroups);

        /// <summary>
        /// Get a list of user principals belonging to the given group.
        /// </summary>
        /// <param name="request">Request containing the group SID.</param>
        /// <returns>User Principal Collections within group key.</returns>
        public UserPrincipalsResponse GetGroupUsers(SidRequest request) =>
            GetResponse<SidRequest, UserPrincipalsResponse>(request, ds => ds.GetGroupUsers);

        /// <summary>
        /// Get a list of user LDAP properties matching the given property.
        /// </summary>
        /// <param name="request">Request containing the search expression.</param>
        /// <returns>User LDAP proeprties.</returns>
        public GetLdapObjectPropertiesResponse GetLdapObjectProperties(GetLdapObjectPropertiesRequest request) =>
            GetResponse<GetLdapObjectPropertiesRequest, GetLdapObjectPropertiesResponse>(request, ds => ds.GetLdapObjectProperties);
        /// <summary>
        /// Add multiple certificates to an existing LDAP azure application.
        /// </summary>
        /// <param name="request">The add certificate request.</param>
        /// <returns>An empty respone to indicatee completion of adding certificates to an LDAP azure applicatoin.</returns>
        public VoidResponse AddCertificate(AddCertificateRequest request) =>
            GetResponse<AddCertificateRequest, VoidResponse>(request, ds => ds.AddCertificate);

        /// <summary>
        /// Get a list of group SIDs to which the specified group principal belongs.
        /// </summary>
        /// <param name="request">GroupPrincipal request containing principal (user or group) and the scope.</param>
        /// <returns>All group SIDs (recursively) to which the specified group principal belongs.</returns>
        public List<string> GetGroupPrincipalGroupsSids(GroupPrincipalRequest request) =>
            GetResponse<GroupPrincipalRequest, List<string>>(request, ds => ds.GetGroupPrincipalGroupsSids);

        /// <summary>
        /// Get the SIDs of the disabled users that match the search expression.
        /// </summary>
        public List<string> GetDisabledUserSids(SearchExpressionRequest request) =>
            GetResponse<SearchExpressionRequest, List<string>>(request, ds => ds.GetDisabledUserSids);

        /// <summary>
        /// Get a list of group SIDs to which the specified user principal is a member.
        /// </summary>
        /// <param name="request">UserPrincipal request containing the principal name.</param>
        /// <returns>All group SIDs (recursively) to which the specified user principal is a member.</returns>
        public List<string> GetUserPrincipalGroupsSids(UserPrincipalRequest request) =>
            GetResponse<UserPrincipalRequest, List<string>>(request, ds => ds.GetUserPrincipalGroupsSids);

        /// <summary>
        /// Gets the SSO user.
        /// </summary>
        /// <param name="request">UserName request to get user object</param>
        public UserPrincipalResponse GetSsoUser(NameRequest request) =>
            GetResponse<NameRequest, UserPrincipalResponse>(request, ds => ds.GetSsoUser);

        /// <summary>
        /// Create a unique identifier for the LDAP context.
        /// </summary>
        /// <param name="request">The connection request params.</param>
        /// <returns>The unique id for the LDAP context.</returns>
        public Guid CreateContext(LdapConnectionInfoRequest request)
        {
            // The request is stored before it is sent, so even a failed CreateContext call
            // replaces the settings that the configuration retry in GetResponse will send again.
            // With concurrent callers, the retry uses whichever request was stored last.
            ldapConnectionInfoReqeust = request;
            // Context creation goes to any one node, like the other operations (AnyNode default);
            // a node that lacks the context later asks for it through "ConfigurationRequired".
            return GetResponse<LdapConnectionInfoRequest, Guid>(request, ds => ds.CreateContext, RequestDeliveryType.AnyNode);
        }

        /// <summary>
        /// All public operations go through this method. The expression picks the interface member
        /// whose name, from RemoteAction.GetName, names the remote action, so renaming a member of
        /// IRemoteContextService changes the name that is sent to the agent.
        /// </summary>
        private TResponse GetResponse<TRequest, TResponse>(
            TRequest request,
            System.Linq.Expressions.Expression<Func<IRemoteContextService, Func<TRequest, TResponse>>> expression,
            RequestDeliveryType requestDeliveryType = RequestDeliveryType.AnyNode)
        {
            // A null request is rejected before anything is sent over the transport.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            TransportResponse<TResponse> response = _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request, requestDeliveryType);
            // A null response is not treated as an error here. It reaches the return below, which
            // would then fail when reading Response from it.
            if (response?.Exception != null)
            {
                // Exception.Data can be null, so it is checked before looking for the
                // "ConfigurationRequired" key. Any other exception from the agent is rethrown as
                // is.
                if (response.Exception.Data != null && response.Exception.Data.Contains("ConfigurationRequired"))
                {
                    // When the agent flags "ConfigurationRequired", the settings last passed to
                    // CreateContext are sent again before the original request is retried. If
                    // CreateContext has never been called on this instance, the stored request is
                    // still null and that null is what gets sent. The result of this call is
                    // ignored, so a failed or exception-bearing reply here is not checked before
                    // the retry.
                    _transport.RequestResponse<LdapConnectionInfoRequest, Guid>(
                        RemoteAction.GetName<IRemoteContextService, LdapConnectionInfoRequest, Guid>(ds => ds.CreateContext),
                        ldapConnectionInfoReqeust,
                        RequestDeliveryType.AnyNode);
                    // The original request is sent once more with the same action and delivery
                    // type. If that reply also carries an exception, it is thrown below.
                    response = _transport.RequestResponse<TRequest, TResponse>(RemoteAction.GetName(expression), request, requestDeliveryType);
                    if (response?.Exception == null)
                    {
                        return response.Response;
                    }
                }
                // Throwing the exception object taken from the response resets its stack trace to
                // this point.
                throw response.Exception;
            }

            // The response payload is returned unchanged. A null payload from the agent, such as
            // when a lookup finds nothing, reaches the caller as null.
            return response.Response;
        }
    }
}
