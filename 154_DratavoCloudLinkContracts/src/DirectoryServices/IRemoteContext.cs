namespace Dratavo.CloudLink.Contracts.DirectoryServices
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using Dratavo.CloudLink.Abstractions.LegacyContracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;

    /// <summary>
    /// CloudLink Directory Services Remote Context Service Contract.
    /// </summary>
    [ServiceContract]
    public interface IRemoteContext
    {
        /// <summary>
        /// Gets the default ldap schema
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="SchemaResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        SchemaResponse GetDefaultSchema(RoutableRequest request);

        /// <summary>
        /// Authenticates the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="UserPrincipalResponse"/> instance.</returns>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        UserPrincipalResponse Authenticate(AuthenticateRequest request);

        /// <summary>
        /// Authenticates the specified SSO authentication request.
        /// </summary>
        /// <param name="ssoAuthenticationRequest">The SSO authentication request.</param>
        /// <returns><see cref="SsoUserAuthenticationResponse"/> instance.</returns>
        [OperationContract(Name = "SSOAuthenticate")]
        [FaultContract(typeof(CloudLinkFault))]
        SsoUserAuthenticationResponse Authenticate(SsoAuthenticationRequest ssoAuthenticationRequest);
        
        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="request">The request.</param>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        void ChangePassword(ChangePasswordRequest request);

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="UserPrincipalResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        UserPrincipalResponse GetUser(NameRequest request);
        
        /// <summary>
        /// Gets the user by account name (SamAccountName for AD).
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="UserPrincipalResponse"/> instance.</returns>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        UserPrincipalResponse GetUserByAccountName(NameRequest request);

        /// <summary>
        /// Gets the user by principal name.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="UserPrincipalResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        UserPrincipalResponse GetUserByPrincipalName(NameRequest request);

        /// <summary>
        /// Gets the user by SID.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="UserPrincipalResponse"/> instance.</returns>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        UserPrincipalResponse GetUserBySid(SidRequest request);

        /// <summary>
        /// Gets the group by SID.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="GroupPrincipalResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        GroupPrincipalResponse GetGroupBySid(SidRequest request);
        
        /// <summary>
        /// Determines whether this instance is member of any group for a specific user.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="IsMemberOfAnyGroupsResponse"/> instance.</returns>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        IsMemberOfAnyGroupsResponse IsMemberOfAnyGroups(IsMemberOfAnyGroupsRequest request);

        /// <summary>
        /// Gets the principal groups.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="GroupPrincipalsResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        GroupPrincipalsResponse GetPrincipalGroups(PrincipalBaseRequest request);

        /// <summary>
        /// Searches the users.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="UserPrincipalsResponse"/> instance.</returns>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        UserPrincipalsResponse SearchUsers(SearchExpressionRequest request);
        
        /// <summary>
        /// Searches the groups.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="GroupPrincipalsResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        GroupPrincipalsResponse SearchGroups(SearchExpressionRequest request);

        /// <summary>
        /// Gets the group users.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="UserPrincipalsResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        UserPrincipalsResponse GetGroupUsers(SidRequest request);

        /// <summary>
        /// Gets the object properties.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="GetLdapObjectPropertiesResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        GetLdapObjectPropertiesResponse GetLdapObjectProperties(GetLdapObjectPropertiesRequest request);

        /// <summary>
        /// Adds the certificate used for authentication purposes.
        /// </summary>
        /// <param name="request">The request.</param>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        void AddCertificate(AddCertificateRequest request);

        /// <summary>
        /// Returns the security identifiers of all groups that the user represented by a LDAP path is a member of.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <returns>The group names for the puserName.</returns>
        [FaultContract(typeof(CloudLinkFault))]
        [OperationContract]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "As designed")]
        List<string> GetPrincipalGroupsSids(PrincipalBaseRequest principal);
        
        /// <summary>
        /// Gets the sso user.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="UserPrincipalResponse"/> instance.</returns>
        [OperationContract]
        [FaultContract(typeof(CloudLinkFault))]
        UserPrincipalResponse GetSsoUser(NameRequest request);
    }
}
