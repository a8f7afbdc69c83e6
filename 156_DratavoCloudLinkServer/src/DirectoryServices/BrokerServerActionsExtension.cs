/*
 * Registers, on a BrokerServerActions instance, one remote action for each listed operation of
 * IDirectoryService and IRemoteContextService. Each registration gives three type arguments: the
 * service interface, the request type and the result type. It also gives two lambdas: one names
 * the service member, and the other calls that member with the typed request and returns its
 * result. The method calls AddAction on the instance it receives and returns that same instance.
 * This class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Directory;
using Dratavo.CloudLink.Abstractions.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;


namespace Dratavo.CloudLink.Server.DirectoryServices
{
    /// <summary>
    /// The attribute leaves this class out of code-coverage measurement; its only method does
    /// nothing but make registration calls.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class BrokerServerActionsExtension
    {
        #region Directory Services

        /// <summary>
        ///     Registers the remote actions of the directory service and the remote context service.
        /// </summary>
        public static BrokerServerActions AddDirectoryServicesRemoteActions(
            this BrokerServerActions actions)
        {
            // Directory Service Actions
            actions.AddAction<IDirectoryService, LdapConnectionInfo, DirectoryResponse>(ds => ds.AddDirectory, (ds, r) => ds.AddDirectory(r));
            // Every registration below has the same shape. When adding an operation, make the
            // selector lambda and the invoking lambda point at the same member, and make the type
            // arguments match that member's parameter and return types.
            actions.AddAction<IDirectoryService, UserAttributesRequest, PrincipalAttributeCollection>(ds => ds.GetUserAttributes, (ds, r) => ds.GetUserAttributes(r));
            actions.AddAction<IDirectoryService, DirectorySearchRequest, IEnumerable<UserPrincipal>>(ds => ds.GetUsers, (ds, r) => ds.GetUsers(r));
            // The bulk variants take DirectoryBulkSearchRequest instead of DirectorySearchRequest.
            // They return the same kind of principal sequence as their single-search counterparts.
            actions.AddAction<IDirectoryService, DirectoryBulkSearchRequest, IEnumerable<UserPrincipal>>(ds => ds.GetBatchUsers, (ds, r) => ds.GetBatchUsers(r));
            // GetUsersByDN has exactly the same request and result types as GetUsers. Only the
            // selected member tells these two registrations apart.
            actions.AddAction<IDirectoryService, DirectorySearchRequest, IEnumerable<UserPrincipal>>(ds => ds.GetUsersByDN, (ds, r) => ds.GetUsersByDN(r));
            actions.AddAction<IDirectoryService, DirectorySearchRequest, IEnumerable<GroupPrincipal>>(ds => ds.GetGroups, (ds, r) => ds.GetGroups(r));
            actions.AddAction<IDirectoryService, DirectoryBulkSearchRequest, IEnumerable<GroupPrincipal>>(ds => ds.GetBatchGroups, (ds, r) => ds.GetBatchGroups(r));
            actions.AddAction<IDirectoryService, PrincipalAttributeCollectionRequest, PrincipalAttributeCollection>(ds => ds.GetPrincipalAttributeCollection, (ds, r) => ds.GetPrincipalAttributeCollection(r));

            // Remote Context Actions
            actions.AddAction<IRemoteContextService, RoutableRequest, SchemaResponse>(rc => rc.GetDefaultSchema, (rc, r) => rc.GetDefaultSchema(r));
            actions.AddAction<IRemoteContextService, AuthenticateRequest, UserPrincipalResponse>(rc => rc.Authenticate, (rc, r) => rc.Authenticate(r));
            actions.AddAction<IRemoteContextService, SsoAuthenticationRequest, SsoUserAuthenticationResponse>(rc => rc.AuthenticateSso, (rc, r) => rc.AuthenticateSso(r));
            // VoidResponse is the result type for operations that return no data, here and for
            // AddCertificate.
            actions.AddAction<IRemoteContextService, ChangePasswordRequest, VoidResponse>(rc => rc.ChangePassword, (rc, r) => rc.ChangePassword(r));
            actions.AddAction<IRemoteContextService, NameRequest, UserPrincipalResponse>(rc => rc.GetUser, (rc, r) => rc.GetUser(r));
            // GetUser, GetUserByAccountName, GetUserByPrincipalName and GetSsoUser all map
            // NameRequest to UserPrincipalResponse. Because their type arguments are identical,
            // the selected member is the only part that differs.
            actions.AddAction<IRemoteContextService, NameRequest, UserPrincipalResponse>(rc => rc.GetUserByAccountName, (rc, r) => rc.GetUserByAccountName(r));
            actions.AddAction<IRemoteContextService, NameRequest, UserPrincipalResponse>(rc => rc.GetUserByPrincipalName, (rc, r) => rc.GetUserByPrincipalName(r));
            actions.AddAction<IRemoteContextService, SidRequest, UserPrincipalResponse>(rc => rc.GetUserBySid, (rc, r) => rc.GetUserBySid(r));
            // GetGroupBySid takes the same SidRequest as GetUserBySid but returns
            // GroupPrincipalResponse instead of a user response.
            actions.AddAction<IRemoteContextService, SidRequest, GroupPrincipalResponse>(rc => rc.GetGroupBySid, (rc, r) => rc.GetGroupBySid(r));
            actions.AddAction<IRemoteContextService, IsMemberOfAnyGroupsRequest, IsMemberOfAnyGroupsResponse>(rc => rc.IsMemberOfAnyGroups, (rc, r) => rc.IsMemberOfAnyGroups(r));
            actions.AddAction<IRemoteContextService, UserPrincipalRequest, GroupPrincipalsResponse>(rc => rc.GetUserPrincipalGroups, (rc, r) => rc.GetUserPrincipalGroups(r));
            actions.AddAction<IRemoteContextService, GroupPrincipalRequest, GroupPrincipalsResponse>(rc => rc.GetGroupPrincipalGroups, (rc, r) => rc.GetGroupPrincipalGroups(r));
            actions.AddAction<IRemoteContextService, SearchExpressionRequest, UserPrincipalsResponse>(rc => rc.SearchUsers, (rc, r) => rc.SearchUsers(r));
            actions.AddAction<IRemoteContextService, SearchExpressionRequest, GroupPrincipalsResponse>(rc => rc.SearchGroups, (rc, r) => rc.SearchGroups(r));
            // GetGroupUsers also takes a SidRequest, but it returns a collection response
            // (UserPrincipalsResponse) instead of a single principal.
            actions.AddAction<IRemoteContextService, SidRequest, UserPrincipalsResponse>(rc => rc.GetGroupUsers, (rc, r) => rc.GetGroupUsers(r));
            actions.AddAction<IRemoteContextService, GetLdapObjectPropertiesRequest, GetLdapObjectPropertiesResponse>(rc => rc.GetLdapObjectProperties, (rc, r) => rc.GetLdapObjectProperties(r));
            actions.AddAction<IRemoteContextService, AddCertificateRequest, VoidResponse>(rc => rc.AddCertificate, (rc, r) => rc.AddCertificate(r));
            // This action and the next return a plain List<string> rather than one of the response
            // wrapper types used by most remote context actions.
            actions.AddAction<IRemoteContextService, GroupPrincipalRequest, List<string>>(rc => rc.GetGroupPrincipalGroupsSids, (rc, r) => rc.GetGroupPrincipalGroupsSids(r));
            actions.AddAction<IRemoteContextService, UserPrincipalRequest, List<string>>(rc => rc.GetUserPrincipalGroupsSids, (rc, r) => rc.GetUserPrincipalGroupsSids(r));
            actions.AddAction<IRemoteContextService, NameRequest, UserPrincipalResponse>(rc => rc.GetSsoUser, (rc, r) => rc.GetSsoUser(r));
            // CreateContext returns a bare Guid rather than a response object.
            actions.AddAction<IRemoteContextService, LdapConnectionInfoRequest, Guid>(rc => rc.CreateContext, (rc, r) => rc.CreateContext(r));
            actions.AddAction<IRemoteContextService, SearchExpressionRequest, List<string>>(rc => rc.GetDisabledUserSids, (rc, r) => rc.GetDisabledUserSids(r));

            // Returning the same instance lets the caller chain further registrations on it.
            return actions;
        }

        #endregion
    }
}
