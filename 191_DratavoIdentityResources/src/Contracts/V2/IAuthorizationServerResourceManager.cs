using Dratavo.Identity.Resources.Model;
using Dratavo.Identity.Resources.Model.ApplicationClaimsMappingApiResponse;
using Dratavo.Identity.Resources.Model.ApplicationRolesApiResponse;
using Dratavo.Identity.Resources.Model.DeleteTenantResponse;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Identity.Resources.Contracts.V2
{
    /// <summary>
    /// Interface for managing authorization server resources.
    /// </summary>
    public interface IAuthorizationServerResourceManager : IBaseAuthorizationServerResourceManager
    {
        /// <summary>
        /// Assigns roles to a user asynchronously.
        /// </summary>
        /// <param name="userReferenceId">The reference ID of the user.</param>
        /// <param name="simRoleIds">The list of role IDs to assign to the user.</param>
        /// <returns>An API data result containing user roles.</returns>
        Task<ApiDataResult<Model.UserRolesApiResponse.UserRolesApiResponseV2>> AssignRolesToUserAsync(string userReferenceId, List<string> simRoleIds = null);

        /// <summary>
        /// Creates application roles asynchronously.
        /// </summary>
        /// <param name="roles">The list of application roles to create.</param>
        /// <returns>An API data result containing the created application roles.</returns>
        Task<ApiDataResult<ApplicationRolesApiResponseV2>> CreateApplicationRolesAsync(List<ApplicationRolesRequest> roles);

        /// <summary>
        /// Creates a new tenant.
        /// </summary>
        /// <param name="tenantRequest">The tenant request object.</param>
        /// <returns>An asynchronous task with the result of the operation. The task returns an ApiDataResult containing the tenant response.</returns>
        Task<ApiDataResult<Model.TenantApiResponse.TenantApiResponseV2>> CreateTenantAsync(TenantRequest tenantRequest);

        /// <summary>
        /// Creates a new application for a given tenant ID.
        /// </summary>
        /// <param name="referenceTenantId">The reference tenant ID.</param>
        /// <param name="applicationRequest">The application request object.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result.</returns>
        Task<ApiDataResult<Model.ApplicationApiResponse.ApplicationApiResponseV2>> CreateApplicationAsync(string referenceTenantId, ApplicationRequest applicationRequest);

        /// <summary>
        /// Deactivates a tenant with the specified tenant ID.
        /// </summary>
        /// <param name="referenceTenantId">The ID of the tenant to deactivate.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the API data result.</returns>
        Task<ApiDataResult<Model.TenantStatusApiResponse.TenantStatusApiResponseV2>> DeactivateTenantAsync(string referenceTenantId);

        /// <summary>
        /// Activates a tenant with the specified tenant ID.
        /// </summary>
        /// <param name="referenceTenantId">The ID of the tenant to activate.</param>
        /// <returns>An asynchronous task that represents the activation operation.</returns>
        Task<ApiDataResult<Model.TenantStatusApiResponse.TenantStatusApiResponseV2>> ActivateTenantAsync(string referenceTenantId);

        /// <summary>
        /// Retrieves information about a tenant asynchronously.
        /// </summary>
        /// <param name="referenceTenantId">The ID of the tenant.</param>
        /// <returns>An ApiDataResult containing the tenant information.</returns>
        Task<ApiDataResult<Model.TenantApiResponse.TenantApiResponseV2>> GetTenantAsync(string referenceTenantId);

        /// <summary>
        /// Deletes a tenant with the specified reference tenant ID.
        /// </summary>
        /// <param name="referenceTenantId">The reference ID of the tenant to delete.</param>
        /// <returns>An <see cref="ApiDataResult{DeleteTenantResponse}"/> object representing the result of the delete operation.</returns>
        Task<ApiDataResult<Model.DeleteTenantResponse.DeleteTenantResponseV2>> DeleteTenantAsync(string referenceTenantId);

        /// <summary>
        /// Fetches user details for a given user ID.
        /// </summary>
        /// <param name="referenceUserId">The ID of the user.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the user's information.</returns>
        Task<ApiDataResult<Model.User>> GetUserByIdAsync(string referenceUserId);

        /// <summary>
        /// Retrieves a list of users asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the list of users.</returns>
        Task<ApiDataResult<List<Model.User>>> GetUsersAsync();

        /// <summary>
        /// Creates a new user for the specified tenant.
        /// </summary>
        /// <param name="referenceTenantId">The reference ID of the tenant.</param>
        /// <param name="userRequest">The user request model.</param>
        /// <returns>An asynchronous task representing the result of the operation. The task returns an ApiDataResult containing the created user information.</returns>
        Task<ApiDataResult<Model.UserApiResponse.UserApiResponseV2>> CreateUserAsync(string referenceTenantId, UserRequest userRequest);

        /// <summary>
        /// Retrieves the user roles for a specific user.
        /// </summary>
        /// <param name="userReferenceId">The reference ID of the user.</param>
        /// <returns>An <see cref="ApiDataResult{UserRolesV2}"/> object containing the user roles.</returns>
        Task<ApiDataResult<Model.UserRoles.UserRolesV2>> GetUserRolesAsync(string userReferenceId);

        /// <summary>
        /// Searches for users asynchronously based on the provided search criteria.
        /// </summary>
        /// <param name="term">The search term to filter users.</param>
        /// <param name="limit">The maximum number of results to return.</param>
        /// <param name="offset">The offset to start returning results from.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result with the search results.</returns>
        Task<ApiDataResult<List<SearchUserResponse>>> SearchUsersAsync(string term, int limit = 500, int offset = 0);
        
        /// <summary>
        /// Retrieves the application credential for the specified request.
        /// </summary>
        /// <param name="applicationCredentialRequest">The request object containing the application credential information.</param>
        /// <returns>An <see cref="ApiDataResult{ApplicationClientCredentialsV2}"/> object representing the result of the API call.</returns>
        Task<ApiDataResult<Model.ApplicationClientCredentials.ApplicationClientCredentialsV2>> GetApplicationCredentialAsync(Model.ApplicationCredentialRequest.ApplicationCredentialRequestV2 applicationCredentialRequest);

        /// <summary>
        /// Creates application claims asynchronously.
        /// </summary>
        /// <param name="applicationClaimsMappingRequest">The list of application claims mapping requests.</param>
        /// <returns>
        /// A task representing the asynchronous operation. The task result contains the API response for the application claims creation.
        /// </returns>
        Task<ApiDataResult<ApplicationClaimsMappingApiResponseV2>> CreateApplicationClaimsAsync(List<ApplicationClaimsMappingRequest> applicationClaimsMappingRequest);

        /// <summary>
        /// Adds a SAML application to the identity provider asynchronously.
        /// </summary>
        /// <param name="samlMetadataExchangeRequest">The SAML metadata exchange request.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result.</returns>
        Task<ApiDataResult<Model.SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponseV2>> AddSamlApplicationToIdentityProviderAsync(SamlMetadataExchangeRequest samlMetadataExchangeRequest);

        /// <summary>
        /// This is the V2 overload for a MetadataExchangeRequest. It returns
        /// SamlMetadataExchangeApiResponseV2, the same as the SamlMetadataExchangeRequest overload
        /// above. Overload selection depends on the argument's compile-time type.
        /// </summary>
        Task<ApiDataResult<Model.SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponseV2>> AddSamlApplicationToIdentityProviderAsync(MetadataExchangeRequest metadataExchangeRequest);

        /// <summary>
        /// Registers the tenant-specific URL with identity asynchronously.
        /// </summary>
        /// <param name="tenantSpecificUrlRegistrationRequest">The tenant-specific URL registration request.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains the API data result.</returns>
        Task<ApiDataResult<Model.TenantSpecificUrlRegistrationApiResponse.TenantSpecificUrlRegistrationApiResponseV2>>
            RegsiterTeanantSpecificUrlWithIdentityAsync(Model.TenantSpecificUrlRegistrationRequest.TenantSpecificUrlRegistrationRequestV2 tenantSpecificUrlRegistrationRequest);

        /// <summary>
        /// Deletes an application asynchronously.
        /// </summary>
        /// <param name="applicationReferenceId">The reference ID of the application.</param>
        /// <param name="tenantReferenceId">The reference ID of the tenant.</param>
        /// <returns>
        /// A task representing the asynchronous operation. The task result contains the API data result.
        /// </returns>
        Task<ApiDataResult<Model.DeleteApplicationResponse.DeleteApplicationResponseV2>> DeleteApplicationAsync(string applicationReferenceId, string tenantReferenceId);

        /// <summary>
        /// Updates the status of an application asynchronously.
        /// </summary>
        /// <param name="applicationReferenceId">The reference ID of the application.</param>
        /// <param name="request">The request object containing the updated application status.</param>
        /// <returns>An asynchronous task that represents the update operation and returns an <see cref="ApiDataResult{TResult}"/> object containing the response.</returns>
        Task<ApiDataResult<Model.ApplicationStatusResponse.ApplicationStatusResponseV2>> UpdateApplicationStatusAsync(string applicationReferenceId, Model.ApplicationUpdateRequest.ApplicationUpdateRequestV2 request);

        /// <summary>
        /// Retrieves a list of domains based on the provided filter.
        /// </summary>
        /// <param name="domainFilterModel">The filter for retrieving domains.</param>
        /// <returns>An ApiDataResult containing a list of DomainApiResponse.</returns>
        Task<ApiDataResult<List<Model.DomainApiResponse.DomainApiResponseV2>>> GetDomainsAsync(Model.DomainFilterModel.DomainFilterModelV2 domainFilterModel);

        /// <summary>
        /// Updates a tenant asynchronously.
        /// </summary>
        /// <param name="updateTenantRequest">The request object containing the updated tenant information.</param>
        /// <returns>An <see cref="ApiDataResult{TenantDetailsApiResponseV2}"/> object containing the updated tenant details.</returns>
        Task<ApiDataResult<Model.TenantDetailsApiResponse.TenantDetailsApiResponseV2>> UpdateTenantAsync(Model.UpdateTenantRequest.UpdateTenantRequestV2 updateTenantRequest);

        /// <summary>
        /// Retrieves the application roles asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation. The task result contains the application roles.</returns>
        Task<ApiDataResult<Model.ApplicationRoles.ApplicationRolesV2>> GetApplicationRolesAsync();
    }
}
