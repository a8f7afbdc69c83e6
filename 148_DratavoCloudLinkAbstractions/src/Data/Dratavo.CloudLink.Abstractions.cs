/*
 * Declares the shared contracts of a link layer: enums for message, delivery, certificate,
 * directory and token options, and interfaces for the services built on top of a transport. An
 * ITransportServiceFactory turns a cloudLinkId string into an ITransportService. The heartbeat,
 * remote-context and security-token factories each take such a transport and return a typed
 * service. A transport call carries a remote action name, a request and a RequestDeliveryType, and
 * returns a TransportResponse. An ITransportCallback receives that response for any response type.
 * Only interfaces and enums are declared here, so none of these types holds state.
 */
namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Both members have explicit values, so adding or reordering members leaves Request at 0 and
    /// Response at 1.
    /// </summary>
    public enum MessageType
    {
        Request = 0,
        Response = 1,
    }
    
    /// <summary>
    /// Passed to ITransportService.RequestResponse on every call; AnyNode is 0, so a
    /// default-initialized field of this type means AnyNode.
    /// </summary>
    public enum RequestDeliveryType
    {
        AnyNode = 0,
        Broadcast = 1,
    }
}

namespace Dratavo.CloudLink.Abstractions.Directory
{
    /// <summary>
    /// Each lookup takes a single request object. GetUsers and GetUsersByDN share
    /// DirectorySearchRequest, while the batch variants take DirectoryBulkSearchRequest. Results
    /// come back as IEnumerable sequences or attribute collections.
    /// </summary>
    public interface IDirectoryService
    {
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.DirectoryResponse AddDirectory(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection GetUserAttributes(UserAttributesRequest request);
        System.Collections.Generic.IEnumerable<Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal> GetUsers(DirectorySearchRequest request);
        System.Collections.Generic.IEnumerable<Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal> GetBatchUsers(DirectoryBulkSearchRequest request);
        System.Collections.Generic.IEnumerable<Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.UserPrincipal> GetUsersByDN(DirectorySearchRequest request);
        System.Collections.Generic.IEnumerable<Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal> GetGroups(DirectorySearchRequest request);
        System.Collections.Generic.IEnumerable<Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.GroupPrincipal> GetBatchGroups(DirectoryBulkSearchRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.PrincipalAttributeCollection GetPrincipalAttributeCollection(PrincipalAttributeCollectionRequest request);
        /// <summary>
        /// Takes the same LdapConnectionInfo type as AddDirectory but returns nothing, whereas
        /// AddDirectory returns a DirectoryResponse.
        /// </summary>
        void SetLdapConnectionInfoToBroadcast(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.LdapConnectionInfo ldapConnectionInfo);
    }
}

namespace Dratavo.CloudLink.Abstractions.DirectoryServices
{
    /// <summary>
    /// Despite its name, this factory returns IRemoteContextService, so a caller holding its result
    /// gets CreateContext as well as every IRemoteContext operation, all bound to the given
    /// transport.
    /// </summary>
    public interface IRemoteAdcsManagerServiceFactory
    {
        IRemoteContextService Create(Dratavo.CloudLink.Abstractions.Transport.ITransportService transportService);
    }
    
    /// <summary>
    /// Each operation takes one request object and returns a typed response, a VoidResponse, or a
    /// list of strings. Pairs such as GetUserPrincipalGroups and GetUserPrincipalGroupsSids take
    /// the same request type and differ only in the shape of their result.
    /// </summary>
    public interface IRemoteContext
    {
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.SchemaResponse GetDefaultSchema(Dratavo.CloudLink.Abstractions.LegacyContracts.RoutableRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.UserPrincipalResponse Authenticate(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.AuthenticateRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.SsoUserAuthenticationResponse AuthenticateSso(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.SsoAuthenticationRequest ssoAuthenticationRequest);
        VoidResponse ChangePassword(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.ChangePasswordRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.UserPrincipalResponse GetUser(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.NameRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.UserPrincipalResponse GetUserByAccountName(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.NameRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.UserPrincipalResponse GetUserByPrincipalName(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.NameRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.UserPrincipalResponse GetUserBySid(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.SidRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.GroupPrincipalResponse GetGroupBySid(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.SidRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.IsMemberOfAnyGroupsResponse IsMemberOfAnyGroups(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.IsMemberOfAnyGroupsRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.GroupPrincipalsResponse GetGroupPrincipalGroups(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.GroupPrincipalRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.GroupPrincipalsResponse GetUserPrincipalGroups(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.UserPrincipalRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.UserPrincipalsResponse SearchUsers(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.SearchExpressionRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.GroupPrincipalsResponse SearchGroups(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.SearchExpressionRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.UserPrincipalsResponse GetGroupUsers(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.SidRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.GetLdapObjectPropertiesResponse GetLdapObjectProperties(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.GetLdapObjectPropertiesRequest request);
        VoidResponse AddCertificate(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.AddCertificateRequest request);
        System.Collections.Generic.List<string> GetGroupPrincipalGroupsSids(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.GroupPrincipalRequest principal);
        System.Collections.Generic.List<string> GetUserPrincipalGroupsSids(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.UserPrincipalRequest principal);
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.UserPrincipalResponse GetSsoUser(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.NameRequest request);
        System.Collections.Generic.List<string> GetDisabledUserSids(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.SearchExpressionRequest request);
    }
    
    /// <summary>
    /// Adds context creation to the IRemoteContext operations: an LdapConnectionInfoRequest goes in
    /// and a Guid comes out.
    /// </summary>
    public interface IRemoteContextService : IRemoteContext
    {
        System.Guid CreateContext(Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests.LdapConnectionInfoRequest ldapConnectionInfoRequest);
    }
}

namespace Dratavo.CloudLink.Abstractions.DiscoveryService
{
    /// <summary>
    /// Both lookups are asynchronous and take the endpoint as a plain string rather than a Uri. One
    /// yields an array of connection-info records and the other a list of Uris.
    /// </summary>
    public interface IDiscoveryServiceHandler
    {
        System.Threading.Tasks.Task<Dratavo.CloudLink.Abstractions.Data.CloudLinkAgentBrokerConnectionInfo[]> GetCloudLinkAgentBrokerConnectionInfo(string resourceEndPointUrl);
        System.Threading.Tasks.Task<System.Collections.Generic.List<System.Uri>> GetCloudLinkBrokerURIs(string resourceEndPointUrl);
    }
}

namespace Dratavo.CloudLink.Abstractions.Exceptions
{
    /// <summary>
    /// ConfigurationRequired is the only member and has value 0, so default(ExceptionCodes) equals
    /// it.
    /// </summary>
    public enum ExceptionCodes
    {
        ConfigurationRequired = 0,
    }
}

namespace Dratavo.CloudLink.Abstractions.Heartbeat
{
    /// <summary>
    /// Ping carries no payload in either direction: it takes a VoidRequest and returns a
    /// VoidResponse.
    /// </summary>
    public interface IHeartbeatService
    {
        VoidResponse Ping(VoidRequest request);
    }
    
    /// <summary>
    /// Has the same shape as the other factories here: it takes a transport and returns a service
    /// that talks over it.
    /// </summary>
    public interface IHeartbeatServiceFactory
    {
        IHeartbeatService Create(Dratavo.CloudLink.Abstractions.Transport.ITransportService transportService);
    }
}

namespace Dratavo.CloudLink.Abstractions.LegacyContracts
{
    public interface ICloudLinkConfigurationFactory
    {
        /// <summary>
        /// The type argument T appears in no parameter, so callers must supply it explicitly at
        /// each call. The two certificates are passed as X509Certificate2 instances alongside the
        /// Uri and a default path.
        /// </summary>
        Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration.IServiceConfiguration GetConfiguration<T>(System.Uri cloudLinkUrl, System.Security.Cryptography.X509Certificates.X509Certificate2 rootCertificate, System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate, string defaultServicePath);
    }
    
    public interface IHostAccessValidator
    {
        /// <summary>
        /// Answers a yes-or-no question for a single host name string.
        /// </summary>
        bool IsAccessible(string hostName);
    }
}

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement
{
    /// <summary>
    /// None is 0, so an unset value of this type reads as None rather than as any real
    /// authentication type.
    /// </summary>
    public enum AdcsAuthenticationType
    {
        None = 0,
        Certificate = 1,
        UserNamePassword = 2,
        Kerberos = 3,
    }
    
    /// <summary>
    /// Values are fixed explicitly: Https is 1, DCOM is 2 and Http is 3. The numbers therefore do
    /// not follow any grouping by protocol family.
    /// </summary>
    public enum AdcsProtocol
    {
        None = 0,
        Https = 1,
        DCOM = 2,
        Http = 3,
    }
    
    public enum CertificateTarget
    {
        Device = 0,
        User = 1,
    }
    
    /// <summary>
    /// SigningAndEncryption is 3, which equals Signing (1) | Encryption (2). The enum carries no
    /// Flags attribute, so only the listed members are named values.
    /// </summary>
    public enum CertificateUsage
    {
        None = 0,
        Signing = 1,
        Encryption = 2,
        SigningAndEncryption = 3,
    }
    
    public enum EjbcaEstOperationMode
    {
        Client = 0,
        RegistrationAuthority = 1,
    }
    
    /// <summary>
    /// This enum has no None member, so its default value 0 is Certificate.
    /// </summary>
    public enum EjbcaRaAuthenticationType
    {
        Certificate = 0,
        Basic = 1,
        CertificateAndBasic = 2,
    }
}

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration
{
    public interface IAccessibleHostConfiguration
    {
        string HostName { get; set; }
    }
    
    public interface IServiceAuthorizationConfiguration
    {
        string CertificateThumbprint { get; set; }
        string UserName { get; set; }
    }
    
    /// <summary>
    /// Several settings, such as ClientCredentialType, CertificateValidationMode and
    /// PrincipalPermissionMode, are plain ints rather than enums. The type system therefore does
    /// not check which values they hold.
    /// </summary>
    public interface IServiceConfiguration
    {
        string Name { get; set; }
        string Host { get; set; }
        string Path { get; set; }
        string Scheme { get; set; }
        int Port { get; set; }
        System.Type ContractType { get; set; }
        System.Type InstanceType { get; set; }
        System.Type FactoryType { get; set; }
        string SslCertificateThumbrint { get; set; }
        int ClientCredentialType { get; set; }
        int CertificateValidationMode { get; set; }
        int PrincipalPermissionMode { get; set; }
        int MaxConcurrentCalls { get; set; }
        int OpenTimeoutInSeconds { get; set; }
        int ReceiveTimeoutInSeconds { get; set; }
        int SentTimeoutInSeconds { get; set; }
        int MaxStringContentLength { get; set; }
        bool Enabled { get; set; }
    }
    
    /// <summary>
    /// Services is exposed only as an IEnumerable, while AccessibleHosts is an IList that callers
    /// can add to or remove from.
    /// </summary>
    public interface IServiceConfigurationSection
    {
        System.Collections.Generic.IEnumerable<IServiceConfiguration> Services { get; }
        System.Collections.Generic.IList<IAccessibleHostConfiguration> AccessibleHosts { get; }
        IServiceAuthorizationConfiguration ServiceAuthorizationConfiguration { get; }
        /// <summary>
        /// Both lookups take an interface type name. The Clone variant is named to return a copy,
        /// while the Get variant is named to return the stored entry.
        /// </summary>
        IServiceConfiguration CloneServiceConfigurationByName(string interfaceTypeName);
        IServiceConfiguration GetServiceConfigurationByName(string interfaceTypeName);
    }
}

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices
{
    /// <summary>
    /// Kerberos is 9, leaving 3 to 8 unnamed. Casting any of those ints to this type yields a value
    /// that matches no member.
    /// </summary>
    public enum AuthenticationType
    {
        Anonymous = 0,
        Basic = 1,
        Negotiate = 2,
        Kerberos = 9,
    }
    
    /// <summary>
    /// Undefined is 0, so a default-initialized provider type is Undefined.
    /// </summary>
    public enum ContextProviderType
    {
        Undefined = 0,
        ActiveDirectory = 1,
        OpenDirectory = 2,
        Domino = 3,
    }
    
    public enum EncryptionType
    {
        None = 0,
        Ssl = 1,
    }
    
    /// <summary>
    /// Unlike IDirectoryService, these methods take the directory identifier, attribute names and
    /// search criteria as plain strings instead of request objects.
    /// </summary>
    public interface IDirectoryServicesController
    {
        Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses.DirectoryResponse AddDirectory(LdapConnectionInfo ldapConnectionInfo);
        PrincipalAttributeCollection GetUserAttributes(string directoryIdentifier, string attributeNames);
        System.Collections.Generic.IEnumerable<UserPrincipal> GetUsers(string directoryIdentifier, string searchCriteria);
        System.Collections.Generic.IEnumerable<GroupPrincipal> GetGroups(string directoryIdentifier, string searchCriteria);
    }
}

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens
{
    /// <summary>
    /// With DataContract and EnumMember applied without explicit values, DataContractSerializer
    /// writes these members by name. Renaming a member therefore changes its serialized form.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public enum SecurityTokenServiceType
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MobiControl = 0,
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Adfs = 1,
    }
}

namespace Dratavo.CloudLink.Abstractions.Logger
{
    public interface ITransportCallback
    {
        /// <summary>
        /// The method is generic, so a single callback instance can receive transport responses of
        /// any response type.
        /// </summary>
        void OnTransportResponse<TResponse>(Dratavo.CloudLink.Abstractions.Data.TransportResponse<TResponse> transportResponse);
    }
}

namespace Dratavo.CloudLink.Abstractions.SecurityTokens
{
    /// <summary>
    /// CreateSecurityTokenServiceContext returns a Guid, and IssueToken takes its own request type
    /// and returns an IssueTokenResponse.
    /// </summary>
    public interface IRemoteSecurityTokenServiceContext
    {
        System.Guid CreateSecurityTokenServiceContext(Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Requests.CreateSecurityTokenServiceContextRequest request);
        Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Responses.IssueTokenResponse IssueToken(Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens.Requests.IssueTokenRequest request);
    }
    
    public interface IRemoteSecurityTokenServiceContextFactory
    {
        IRemoteSecurityTokenServiceContext Create(Dratavo.CloudLink.Abstractions.Transport.ITransportService transportService);
    }
}

namespace Dratavo.CloudLink.Abstractions.Transport
{
    public interface ITransportConfiguration
    {
        /// <summary>
        /// Declared as a method rather than a property, so the deadline is requested at the moment
        /// each call is made.
        /// </summary>
        System.DateTime GetCallDeadline();
        System.TimeSpan DelayBetweenReconnects { get; set; }
        /// <summary>
        /// The keep-alive settings are nullable ints, so an implementation can leave any of them
        /// without a value.
        /// </summary>
        int? KeepAliveTimeInMs { get; set; }
        int? KeepAliveTimeoutInMs { get; set; }
        int? MaxPingsWithoutData { get; set; }
    }
    
    public interface ITransportService
    {
        /// <summary>
        /// TRequest and TResponse are both chosen by the caller. The remote action is named by a
        /// string, and every call states its delivery type explicitly.
        /// </summary>
        Dratavo.CloudLink.Abstractions.Data.TransportResponse<TResponse> RequestResponse<TRequest, TResponse>(string remoteAction, TRequest request, Dratavo.CloudLink.Abstractions.Data.RequestDeliveryType requestDeliveryType);
    }
    
    public interface ITransportServiceFactory
    {
        /// <summary>
        /// Takes the cloudLinkId as a string and returns a transport service; the service factories
        /// above then wrap that transport.
        /// </summary>
        ITransportService Create(string cloudLinkId);
    }
}
