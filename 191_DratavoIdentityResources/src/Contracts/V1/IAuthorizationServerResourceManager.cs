using Dratavo.Identity.Resources.Model;
using Dratavo.Identity.Resources.Model.ApplicationClaimsMappingApiResponse;
using Dratavo.Identity.Resources.Model.ApplicationRolesApiResponse;
using Dratavo.Identity.Resources.Model.Comm;
using Dratavo.Identity.Resources.Model.DeleteTenantResponse;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Identity.Resources.Contracts.V1
{
    /// <summary>
    /// Interface for managing authorization server resources.
    /// </summary>
    public interface IAuthorizationServerResourceManager: IBaseAuthorizationServerResourceManager
    {
        /// <summary>
        /// Assigns roles to a user asynchronously.
        /// </summary>
        /// <param name="userId">The ID of the user.</param>
        /// <param name="simRoleIds">Optional. The list of role IDs to assign to the user.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API response with user roles.</returns>
        Task<ApiDataResult<Model.UserRolesApiResponse.UserRolesApiResponse>> AssignRolesToUserAsync(int userId, List<int> simRoleIds = null);

        /// <summary>
        /// Creates application roles asynchronously.
        /// </summary>
        /// <param name="roles">The list of application roles to create.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API response with created application roles.</returns>
        Task<ApiDataResult<ApplicationRolesApiResponse>> CreateApplicationRolesAsync(List<ApplicationRolesRequest> roles);
        
        /// <summary>
        /// Creates a new tenant.
        /// </summary>
        /// <param name="tenantRequest">The tenant request object.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result.</returns>
        Task<ApiDataResult<Model.TenantApiResponse.TenantApiResponse>> CreateTenantAsync(TenantRequest tenantRequest);
       
        /// <summary>
        /// Creates a new application for a given tenant ID.
        /// </summary>
        /// <param name="tenantId">The ID of the tenant.</param>
        /// <param name="applicationRequest">The application request object.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result.</returns>
        Task<ApiDataResult<Model.ApplicationApiResponse.ApplicationApiResponse>> CreateApplicationAsync(int tenantId, ApplicationRequest applicationRequest);
        /// <summary>
        /// Deactivates the tenant with the given integer ID and returns its resulting status. This
        /// is the counterpart of ActivateTenantAsync, and both return the same response type.
        /// </summary>
        Task<ApiDataResult<Model.TenantStatusApiResponse.TenantStatusApiResponse>> DeactivateTenantAsync(int tenantId);

        /// <summary>
        /// Activates a tenant with the specified tenant ID asynchronously.
        /// </summary>
        /// <param name="tenantId">The ID of the tenant to activate.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains an <see cref="ApiDataResult{TenantStatusApiResponse}"/> object.</returns>
        Task<ApiDataResult<Model.TenantStatusApiResponse.TenantStatusApiResponse>> ActivateTenantAsync(int tenantId);


        /// <summary>
        /// Retrieves information about a specific tenant using the provided tenant ID.
        /// </summary>
        /// <param name="tenantId">The ID of the tenant.</param>
        /// <returns>An <see cref="ApiDataResult{TenantApiResponse}"/> containing the tenant information.</returns>
        Task<ApiDataResult<Model.TenantApiResponse.TenantApiResponse>> GetTenantAsync(int tenantId);

        /// <summary>
        /// Deletes a tenant with the specified tenant ID.
        /// </summary>
        /// <param name="tenantId">The ID of the tenant to be deleted.</param>
        /// <returns>An <see cref="ApiDataResult{DeleteTenantResponse}"/> object that represents the result of the deletion operation.</returns>
        Task<ApiDataResult<Model.DeleteTenantResponse.DeleteTenantResponse>> DeleteTenantAsync(int tenantId);

        /// <summary>
        /// Retrieves a list of DRATAVO identity directories.
        /// </summary>
        /// <returns>An ApiDataResult object containing the list of DRATAVO identity directories.</returns>
        Task<ApiDataResult<List<DratavoIdentityDirectory>>> GetDirectories();

        /// <summary>
        /// Retrieves the application roles asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation. The task result contains the application roles.</returns>
        Task<ApiDataResult<Model.RoleDetails.ApplicationRoles>> GetApplicationRolesAsync();

        /// <summary>
        /// Fetches user details for a given user ID.
        /// </summary>
        /// <param name="userId">The ID of the user.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the user's information.</returns>
        Task<ApiDataResult<Model.User>> GetUserByIdAsync(int userId);

        /// <summary>
        /// Retrieves a list of users asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the list of users.</returns>
        Task<ApiDataResult<List<Model.User>>> GetUsersAsync();

        /// <summary>
        /// Creates a user for the specified tenant.
        /// </summary>
        /// <param name="tenantId">The ID of the tenant.</param>
        /// <param name="userRequest">The user request model containing the user details.</param>
        /// <returns>An asynchronous task representing the result of the operation. The task returns an ApiDataResult containing the created user information.</returns>
        Task<ApiDataResult<Model.UserApiResponse.UserApiResponse>> CreateUserAsync(int tenantId, UserRequest userRequest);

        /// <summary>
        /// Retrieves the user roles for a specific user.
        /// </summary>
        /// <param name="userId">The ID of the user.</param>
        /// <returns>The user roles for the specified user.</returns>
        Task<ApiDataResult<Model.UserRoles.UserRoles>> GetUserRolesAsync(int userId);

        /// <summary>
        /// Updates the application extension mapping.
        /// </summary>
        /// <param name="applicationExtensionsMappingRequest">The application extensions mapping request.</param>
        /// <returns>The application extensions mapping response.</returns>
        Task<ApiDataResult<Model.ApplicationExtensionsMapping.ApplicationExtensionsMappingResponse>> UpdateApplicationExtensionMapping(Model.ApplicationExtensionsMapping.ApplicationExtensionsMappingRequest applicationExtensionsMappingRequest);

        /// <summary>
        /// Searches for users asynchronously based on the provided search criteria.
        /// </summary>
        /// <param name="term">The search term.</param>
        /// <param name="limit">The maximum number of results to return.</param>
        /// <param name="offset">The offset to start returning results from.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the search results.</returns>
        Task<ApiDataResult<List<SearchUserResponse>>> SearchUsersAsync(string term, int limit = 500, int offset = 0);

        /// <summary>
        /// Searches for users using the specified pagination link.
        /// </summary>
        /// <param name="paginationLink">The pagination link for searching users.</param>
        /// <returns>An ApiDataResult containing a list of SearchUserResponse objects representing the search results.</returns>
        Task<ApiDataResult<List<SearchUserResponse>>> SearchUsersAsync(System.Uri paginationLink);
       
        /// <summary>
        /// Retrieves the application credential for the specified request.
        /// </summary>
        /// <param name="applicationCredentialRequest">The request containing the application credential information.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the application credential.</returns>
        Task<ApiDataResult<Model.ApplicationClientCredentials.ApplicationClientCredentials>> GetApplicationCredentialAsync(Model.ApplicationCredentialRequest.ApplicationCredentialRequest applicationCredentialRequest);

        /// <summary>
        /// Creates application claims asynchronously.
        /// </summary>
        /// <param name="applicationClaimsMappingRequest">The list of application claims mapping requests.</param>
        /// <returns>
        /// A task representing the asynchronous operation. The task result contains the API response for creating application claims mapping.
        /// </returns>
        Task<ApiDataResult<ApplicationClaimsMappingApiResponse>> CreateApplicationClaimsAsync(List<ApplicationClaimsMappingRequest> applicationClaimsMappingRequest);

        /// <summary>
        /// Adds a SAML application to the identity provider asynchronously.
        /// </summary>
        /// <param name="samlMetadataExchangeRequest">The SAML metadata exchange request.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API response.</returns>
        Task<ApiDataResult<Model.SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponse>> AddSamlApplicationToIdentityProviderAsync(SamlMetadataExchangeRequest samlMetadataExchangeRequest);
        /// <summary>
        /// This overload takes a MetadataExchangeRequest instead of a SamlMetadataExchangeRequest
        /// but returns the same response type. Callers pick the overload by the static type of the
        /// argument, so changing either parameter type can silently move calls to the other
        /// overload.
        /// </summary>
        Task<ApiDataResult<Model.SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponse>> AddSamlApplicationToIdentityProviderAsync(MetadataExchangeRequest metadataExchangeRequest);

        /// <summary>
        /// Registers the tenant-specific URL with identity asynchronously.
        /// </summary>
        /// <param name="tenantSpecificUrlRegistrationRequest">The tenant-specific URL registration request.</param>
        /// <returns>
        /// A task representing the asynchronous operation. The task result contains the API response.
        /// </returns>
        Task<ApiDataResult<Model.TenantSpecificUrlRegistrationApiResponse.TenantSpecificUrlRegistrationApiResponse>> RegsiterTeanantSpecificUrlWithIdentityAsync(Model.TenantSpecificUrlRegistrationRequest.TenantSpecificUrlRegistrationRequest tenantSpecificUrlRegistrationRequest);

        /// <summary>
        /// Deletes an application asynchronously.
        /// </summary>
        /// <param name="applicationId">The ID of the application to delete.</param>
        /// <param name="tenantId">The ID of the tenant.</param>
        /// <returns>An object of type ApiDataResult containing the DeleteApplicationResponse.</returns>
        Task<ApiDataResult<Model.DeleteApplicationResponse.DeleteApplicationResponse>> DeleteApplicationAsync(int applicationId, int tenantId);

        /// <summary>
        /// Exchanges CloudLink agent information asynchronously.
        /// </summary>
        /// <param name="cloudLinkAgentMetadata">The CloudLink agent metadata.</param>
        /// <returns>
        /// An ApiDataResult containing the result of the operation.
        /// </returns>
        Task<ApiDataResult<CloudLinkAgentApiResponse>> ExchangeCloudLinkAgentMetadata(Model.CloudLinkAgentMetadata cloudLinkAgentMetadata);

        /// <summary>
        /// Retrieves the CLA-specific identity metadata certificates asynchronously.
        /// </summary>
        /// <returns>The API response containing the identity metadata certificates.</returns>
        Task<ApiDataResult<MetadataCertificatesApiResponse>> GetClaSpecificIdentityMetadataCertificates();

        /// <summary>
        /// Sets the address suffix for the API.
        /// </summary>
        /// <param name="url">The URL suffix to set.</param>
        void SetAddressSuffix(string url);

        /// <summary>
        /// Updates the status of an application asynchronously.
        /// </summary>
        /// <param name="applicationId">The ID of the application.</param>
        /// <param name="request">The update request containing the new status.</param>
        /// <returns>An <see cref="ApiDataResult{T}"/> object representing the updated application status.</returns>
        Task<ApiDataResult<Model.ApplicationStatusResponse.ApplicationStatusResponse>> UpdateApplicationStatusAsync(int applicationId, Model.ApplicationUpdateRequest.ApplicationUpdateRequest request);

        /// <summary>
        /// Retrieves a list of domains based on the provided filter.
        /// </summary>
        /// <param name="domainFilterModel">The filter for retrieving domains.</param>
        /// <returns>An ApiDataResult containing a list of DomainApiResponse.</returns>
        Task<ApiDataResult<List<Model.DomainApiResponse.DomainApiResponse>>> GetDomainsAsync(Model.DomainFilterModel.DomainFilterModel domainFilterModel);

        /// <summary>
        /// Updates a tenant asynchronously.
        /// </summary>
        /// <param name="updateTenantRequest">The request object containing the updated tenant information.</param>
        /// <returns>An ApiDataResult containing the updated tenant details.</returns>
        Task<ApiDataResult<Model.TenantDetailsApiResponse.TenantDetailsApiResponse>> UpdateTenantAsync(Model.UpdateTenantRequest.UpdateTenantRequest updateTenantRequest);

        /// <summary>
        /// Retrieves the consumer applications asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the list of consumer applications.</returns>
        Task<ApiDataResult<List<DRATAVOOneCommunicationConsumerAPIResponse>>> GetConsumerApplicationsAsync();

        /// <summary>
        /// Updates the application dynamic registration configuration.
        /// </summary>
        /// <param name="applicationDynamicRegistrationRequest">The application dynamic registration request.</param>
        /// <returns>The updated application dynamic registration configuration.</returns>
        Task<ApiDataResult<Model.ApplicationDynamicRegistrationResponse>> UpdateApplicationDynamicRegistrationConfiguration(
            Model.ApplicationDynamicRegistrationRequest applicationDynamicRegistrationRequest);

        /// <summary>
        /// Retrieves the integrated service provider applications asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation. The task result contains the API response with the integrated service provider applications.</returns>
        Task<ApiDataResult<Model.IntegratedProvidersConfigurationResponse>> GetProviderApplicationsAsync();

        /// <summary>
        /// Saves the role management configuration for an application asynchronously.
        /// </summary>
        /// <param name="applicationReferenceId">The reference ID of the application.</param>
        /// <param name="roleManagementRequest">The role management request.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API response.</returns>
        Task<ApiDataResult<Model.ApplicationRoleManagmentResponse>> SaveApplicationRoleManagementConfigurationAsync(string applicationReferenceId, Model.ApplicationRoleManagmentRequest roleManagementRequest);

        /// <summary>
        /// Retrieves the migration data for all tenants asynchronously.
        /// </summary>
        /// <param name="migrationFilterParams">The filter parameters for migration data.</param>
        /// <returns>An ApiDataResult containing an EntityListResponse of TenantMigrationApiResponse.</returns>
        Task<ApiDataResult<Model.EntityListResponse<Model.TenantApiResponse.TenantMigrationApiResponse>>>
            GetAllTenantsMigrationDataAsync(Model.MigrationFilterParams migrationFilterParams);

        /// <summary>
        /// Retrieves the migration data for a tenant with the specified ID.
        /// </summary>
        /// <param name="id">The ID of the tenant.</param>
        /// <returns>The migration data for the tenant.</returns>
        Task<ApiDataResult<Model.TenantApiResponse.TenantMigrationApiResponse>> GetTenantMigrationDataAsync(int id);

        /// <summary>
        /// Retrieves the migration data for all applications asynchronously.
        /// </summary>
        /// <param name="migrationFilterParams">The migration filter parameters.</param>
        /// <returns>The migration data for all applications.</returns>
        Task<ApiDataResult<Model.EntityListResponse<Model.ApplicationApiResponse.ApplicationMigrationApiResponse>>>
            GetAllApplicationsMigrationDataAsync(Model.MigrationFilterParams migrationFilterParams);

        /// <summary>
        /// Retrieves the migration data for an application with the specified ID.
        /// </summary>
        /// <param name="id">The ID of the application.</param>
        /// <returns>The migration data for the application.</returns>
        Task<ApiDataResult<Model.ApplicationApiResponse.ApplicationMigrationApiResponse>> GetApplicationMigrationDataAsync(int id);

        /// <summary>
        /// Retrieves the migration data for all users asynchronously.
        /// </summary>
        /// <param name="migrationFilterParams">The migration filter parameters.</param>
        /// <returns>The migration data for all users.</returns>
        Task<ApiDataResult<Model.EntityListResponse<Model.UserApiResponse.UserMigrationApiResponse>>>
            GetAllUsersMigrationDataAsync(Model.MigrationFilterParams migrationFilterParams);

        /// <summary>
        /// Retrieves the migration data for a user with the specified ID asynchronously.
        /// </summary>
        /// <param name="id">The ID of the user.</param>
        /// <returns>The migration data for the user.</returns>
        Task<ApiDataResult<Model.UserApiResponse.UserMigrationApiResponse>> GetUserMigrationDataAsync(int id);
        
        /// <summary>
        /// Updates the application DRATAVO one-communication compatibility.
        /// </summary>
        /// <param name="applicationReferenceId">The application reference ID.</param>
        /// <param name="oneCommunicationCompatibilityRequest">The one-communication compatibility request.</param>
        /// <returns>The application DRATAVO one-communication compatibility response.</returns>
        Task<ApiDataResult<Model.ApplicationOneCommunicationCompatibilityApiResponse>> UpdateApplicationOneCommunicationCompatibilityAsync(string applicationReferenceId,
            Model.ApplicationOneCommunicationCompatibilityRequest oneCommunicationCompatibilityRequest);

        /// <summary>
        /// Sets up DRATAVO one-communication asynchronously.
        /// </summary>
        /// <param name="oneCommunicationRequest">The one-communication request.</param>
        /// <returns>The result of the DRATAVO one-communication setup.</returns>
        Task<ApiDataResult<Model.ApplicationOneCommunicationApiResponse>> SetupDratavoOneCommunicationAsync(
            Model.ApplicationOneCommunicationRequest oneCommunicationRequest);

        /// <summary>
        /// Updates a SAML application to the identity provider asynchronously.
        /// </summary>
        /// <param name="samlMetadataExchangeBaseRequest">The SAML metadata exchange request.</param>
        /// <returns>The updated SAML metadata exchange API response.</returns>
        Task<ApiDataResult<Model.SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponseV2>> UpdateSamlApplicationToIdentityProviderAsync(
            Model.SamlMetadataExchangeBaseRequest samlMetadataExchangeBaseRequest);

        /// <summary>
        /// Assigns default roles to a user asynchronously.
        /// </summary>
        /// <param name="userId">The ID of the user.</param>
        /// <param name="applicationId">The ID of the application.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API response with user roles.</returns>
        Task<ApiDataResult<Model.UserRolesApiResponse.UserRolesApiResponseV2>> AssignDefaultRolesToUserAsync(int userId, int applicationId);

        /// <summary>
        /// Updates the tenant-specific logout endpoint.
        /// </summary>
        /// <param name="applicationReferenceId">The reference ID of the application.</param>
        /// <param name="updateLogoutUrlRequest">The update URL request.</param>
        /// <returns>An <see cref="ApiDataResult"/> containing the update URL response.</returns>
        Task<ApiDataResult<Model.UpdateUrlResponse>> UpdateTenantSpecificLogoutEndpoint(string applicationReferenceId,
            Model.UpdateUrlRequest updateLogoutUrlRequest);
       
        /// <summary>
        /// Retrieves the user manager asynchronously based on the user reference ID.
        /// </summary>
        /// <param name="userReferenceId">The reference ID of the user.</param>
        /// <returns>An <see cref="ApiDataResult{UserManagerModel}"/> containing the user manager.</returns>
        Task<ApiDataResult<Model.UserManagerModel>> GetUserManagerAsync(string userReferenceId);

        /// <summary>
        /// Retrieves the streaming metadata asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the streaming metadata.</returns>
        Task<ApiDataResult<Model.Streaming.StreamingMetadata>> GetStreamingMetadata();

        /// <summary>
        /// Synchronizes the compliance status of multiple devices asynchronously.
        /// </summary>
        /// <param name="deviceComplianceStatusRequest">The device compliance status request.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result.</returns>
        Task<ApiDataResult<Model.ApiResponse>> SyncDevicesCompliance(Model.Comm.DeviceComplianceStatusRequest deviceComplianceStatusRequest);

        /// <summary>
        /// Retrieves the system attributes asynchronously.
        /// </summary>
        /// <returns>The API data result containing the system attributes response array.</returns>
        Task<ApiDataResult<SystemAttributesResponse[]>> GetSystemAttributesInfoAsync();

        /// <summary>
        /// Retrieves the user details by user identifier asynchronously.
        /// </summary>
        /// <param name="userIdentifierRequest">The user identifier request.</param>
        /// <returns>An async task representing the API data result containing the user details.</returns>
        Task<ApiDataResult<User>> GetUserDetailsByIdentifier(UserIdentifierRequest userIdentifierRequest);

        /// <summary>
        /// Performs dynamic client registration asynchronously.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation. The task result contains the API data result.</returns>
        Task<ApiDataResult<Model.ApplicationClientCredentials.DynamicClientRegistrationResponse>> DynamicClientRegistration();

        /// <summary>
        /// Assigns an application to users asynchronously.
        /// </summary>
        /// <param name="applicationAssignmentRequest">The application assignment request.</param>
        /// <returns>An asynchronous task representing the API data result of the application assignment.</returns>
        Task<ApiDataResult<ApplicationAssignmentApiResponse>> AssignApplicationToUsersAsync(ApplicationAssignmentRequest applicationAssignmentRequest);

        /// <summary>
        /// Asynchronously dynamically registers the client with OIDC.
        /// </summary>
        /// <returns>
        /// A task representing the asynchronous operation. The task result contains the API data result of the registration.
        /// </returns>
        Task<ApiDataResult<Model.ApplicationClientCredentials.DynamicOidcClientRegistrationResponse>> RegisterMobileClient(
            Model.OIDCApplicationModel oidcAppdate);
    }
}
