/*
 * Collects relative REST and OpenID Connect endpoint paths as string constants, grouped in two
 * nested static classes. Some paths are complete, and some end in a slash so a value can be
 * appended. Others carry {0}/{1} placeholders for string.Format, including query strings for
 * paging.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Identity.Resources.Utils
{
    /// <summary>
    /// Being internal, these paths are reachable only from code in the same assembly; the outer
    /// class holds no members of its own.
    /// </summary>
    internal static class UrlHelper
    {
        /// <summary>
        /// Coverage tooling skips this nested class; the OpenID class below carries no such
        /// attribute.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal static class ApisEndpoints
        {
            public const string GetUsers = "users";
            /// <summary>
            /// Ends in a slash so an id can be appended directly, e.g. GetUsersById + "42" gives
            /// "users/42"; GetUsersByEmail and ExchangeCloudLinkAgentMetadata follow the same
            /// pattern.
            /// </summary>
            public const string GetUsersById = "users/";
            public const string GetUsersByEmail = "search/users/";
            public const string GetApplicationRoles = "applications/roles";
            /// <summary>
            /// Holds the same path string as GetApplicationRoles; the two constants differ only in
            /// name.
            /// </summary>
            public const string CreateApplicationRoles = "applications/roles";
            /// <summary>
            /// Placeholder order is application then tenant: string.Format(DeleteApplication, "a1",
            /// "t1") gives "applications/a1/tenant/t1". GetAppplicationCredentials holds the
            /// identical template.
            /// </summary>
            public const string DeleteApplication = "applications/{0}/tenant/{1}";
            public const string AssignRolesToUser = "users/{0}/AssignRoles";
            public const string GetUserRoles = "users/{0}/roles";
            public const string CreateTenant = "tenant";
            public const string CreateTenantUser = "tenant/{0}/user";
            public const string CreateTenantApplication = "tenant/{0}/application";
            public const string PatchApplicationExtensionMapping = "applications/extensions";
            public const string DeactivateTenant = "tenant/{0}/deactivate";
            public const string ActivateTenant = "tenant/{0}/activate";
            public const string GetTenant = "tenant/{0}";
            public const string DeleteTenant = "tenant/{0}";
            public const string GetDirectories = "directory";
            public const string CreateLdaps = "connection/ldap";
            public const string CreateLdapUserGroups = "users/ldap";
            public const string CreateIdpGroups = "group/idp";
            public const string CreateExternalIdps = "connection/ExternalIDP";
            public const string GetAppplicationCredentials = "applications/{0}/tenant/{1}";
            public const string SetupApplicationToIdentityProvider = "applications/saml";
            public const string AddSamlMetadataAndUpdateVersion = "applications/metadataExchange";
            public const string CreateApplicationClaims = "applications/claims";
            public const string RegisterTenantSpecificUrl = "applications/{0}";
            public const string ExchangeCloudLinkAgentMetadata = "cloudlinkagent/";
            public const string GetClaSpecificCertificates = "cloudlinkagent/certificates";
            public const string UpdateApplicationStatus = "applications/{0}/Status";
            /// <summary>
            /// The tenant id lands inside a query string, and string.Format inserts it unchanged,
            /// so any escaping is left to the caller.
            /// </summary>
            public const string GetDomains = "domains?tenantId={0}";
            public const string UpdateTenant = "Tenant";
            public const string GetConsumerApplications = "applications/consumers";
            public const string UpdateApplicationsDynamicRegistrationConfiguration = "Applications/current";
            public const string GetProviderApplications = "applications/providers";
            /// <summary>
            /// {0} is the page size and {1} the page number:
            /// string.Format(GetAllTenantsMigrationData, 50, 2) gives
            /// "ReferenceIdMigrationData/Tenants?pageSize=50&amp;pageNumber=2". The application and
            /// user variants use the same order.
            /// </summary>
            public const string GetAllTenantsMigrationData = "ReferenceIdMigrationData/Tenants?pageSize={0}&pageNumber={1}";
            public const string GetTenantMigrationData = "ReferenceIdMigrationData/Tenants/{0}";
            public const string GetAllApplicationsMigrationData = "ReferenceIdMigrationData/Applications?pageSize={0}&pageNumber={1}";
            public const string GetApplicationMigrationData = "ReferenceIdMigrationData/Applications/{0}";
            public const string applicationRoleManagementConfiguration = "applications/{0}/RoleManagmentConfiguration";
            public const string GetAllUsersMigrationData = "ReferenceIdMigrationData/Users?pageSize={0}&pageNumber={1}";
            public const string GetUserMigrationData = "ReferenceIdMigrationData/Users/{0}";
            public const string applicationOneCommunicationCompatibility = "applications/{0}/OneCommunicationCompatibility";
            public const string applicationDratavoOneCommunication = "applications/DratavoOneCommunication";
            /// <summary>
            /// Takes the user as {0} and the application as {1}, unlike AssignRolesToUser, which
            /// needs only the user.
            /// </summary>
            public const string AssignDefaultRoleToUser = "users/{0}/Application/{1}/AssignRoles";
            public const string UpdateTenantSpecificLogoutEndpoint = "applications/{0}/saml";
            public const string GetStreamingMetadata = "streaming/metadata";
            public const string GetUserManagerEndpoint = "users/{0}/manager";
            public const string SyncDevicesCompliance = "device/complianceStatus";
            public const string GetSystemAttributes = "systeminfo/attributes";
            public const string GetUserDetailsByIdentifierEndpoint = "users/GetUserDetailsByIdentifier";
            public const string ApplicationRegisterClients = "applications/registerClient";
            public const string applicationAssignToUsers = "applications/assign";
            public const string ApplicationRegisterOIDCClients = "applications/registerMobileClient";
        }

        /// <summary>
        /// Paths for token, authorize and userinfo requests all sit under "connect/". Like the
        /// others they have no leading slash, so when combined with a base Uri they resolve against
        /// the base's path, which needs a trailing slash to keep its last segment.
        /// </summary>
        internal static class OpenIdEndpoints
        {
            public const string TokenEndpoint = "connect/token";
            public const string AuthorizeEndpoint = "connect/authorize";
            public const string UserInfoEndpoint = "connect/userinfo";
        }
    }
}
