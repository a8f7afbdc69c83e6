/*
 * Exposes the identity service's version 2 endpoints for users, roles, tenants, applications, SAML
 * metadata exchange and domains as async methods that each return an ApiDataResult. An instance is
 * first prepared by one of the internal GetWith methods, which pass credentials or an access token
 * to the inherited Build methods and hand back the same object as the version 2 interface. Every
 * public call then runs one pattern. It attaches the inherited
 * AccessTokenRefreshHandler_OnTokenExpired to the refresh handler's OnTokenExpired event, builds a
 * new HttpRequestHandler from ServiceBaseAddress, ApplicationBaseUrlSuffix, the refresh handler,
 * Token and the "2.0" argument, sends one GET, POST, PUT or DELETE to a path starting with
 * ApiAddressSuffix, and detaches the handler in a finally block. Argument checks, where present,
 * throw before any request is built, and any exception is rethrown to the caller.
 */
using Dratavo.Identity.Resources.ApiUtility;
using Dratavo.Identity.Resources.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
// The model namespaces are named by their last part below.
using UserRolesApiResponse = Dratavo.Identity.Resources.Model.UserRolesApiResponse;
using UserRoles = Dratavo.Identity.Resources.Model.UserRoles;
using DeleteTenantResponse = Dratavo.Identity.Resources.Model.DeleteTenantResponse;
using ApplicationRolesApiResponse = Dratavo.Identity.Resources.Model.ApplicationRolesApiResponse;
using DeleteApplicationResponse = Dratavo.Identity.Resources.Model.DeleteApplicationResponse;
using TenantSpecificUrlRegistrationRequest = Dratavo.Identity.Resources.Model.TenantSpecificUrlRegistrationRequest;
using TenantSpecificUrlRegistrationApiResponse = Dratavo.Identity.Resources.Model.TenantSpecificUrlRegistrationApiResponse;
using TenantApiResponse = Dratavo.Identity.Resources.Model.TenantApiResponse;
using UserApiResponse = Dratavo.Identity.Resources.Model.UserApiResponse;
using ApplicationApiResponse = Dratavo.Identity.Resources.Model.ApplicationApiResponse;
using TenantStatusApiResponse = Dratavo.Identity.Resources.Model.TenantStatusApiResponse;
using ApplicationCredentialRequest = Dratavo.Identity.Resources.Model.ApplicationCredentialRequest;
using ApplicationClientCredentials = Dratavo.Identity.Resources.Model.ApplicationClientCredentials;
using SamlMetadataExchangeApiResponse = Dratavo.Identity.Resources.Model.SamlMetadataExchangeApiResponse;
using ApplicationClaimsMappingApiResponse = Dratavo.Identity.Resources.Model.ApplicationClaimsMappingApiResponse;
using ApplicationUpdateRequest = Dratavo.Identity.Resources.Model.ApplicationUpdateRequest;
using ApplicationStatusResponse = Dratavo.Identity.Resources.Model.ApplicationStatusResponse;
using DomainFilterModel = Dratavo.Identity.Resources.Model.DomainFilterModel;
using DomainApiResponse = Dratavo.Identity.Resources.Model.DomainApiResponse;
using UpdateTenantRequest = Dratavo.Identity.Resources.Model.UpdateTenantRequest;
using TenantDetailsApiResponse = Dratavo.Identity.Resources.Model.TenantDetailsApiResponse;
using ApplicationRoles = Dratavo.Identity.Resources.Model.ApplicationRoles;

namespace Dratavo.Identity.Resources.Implementation.V2
{
    /// <summary>
    /// Holds no fields of its own: the address parts, Token, accessTokenRefreshHandler and the
    /// expiry handler all come from BaseAuthorizationServerResourceManager. The public methods read
    /// these members, so the instance is configured through a GetWith method before use. The
    /// attribute keeps the class out of code coverage measurement.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class AuthorizationServerResourceManager : Contracts.BaseAuthorizationServerResourceManager, Contracts.V2.IAuthorizationServerResourceManager
    {
        /// <summary>
        /// Passes the client-credential settings through to BuildWithClientCredentials, with its
        /// final flag fixed to false, and returns this same instance typed as the version 2
        /// interface so the caller can issue requests straight away.
        /// </summary>
        internal Contracts.V2.IAuthorizationServerResourceManager GetWithClientCredentials(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string clientScopes)
        {
            BuildWithClientCredentials(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret, clientScopes, false);

            return this;
        }

        /// <summary>
        /// Same shape as GetWithClientCredentials, but forwards an audience and a subject token to
        /// BuildWithTokenExchange; the instance itself is returned, so later calls use whatever
        /// state that build left on it.
        /// </summary>
        internal Contracts.V2.IAuthorizationServerResourceManager GetWithTokenExchange(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string audience, string subjectToken)
        {
            BuildWithTokenExchange(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret, audience, subjectToken);

            return this;
        }

        /// <summary>
        /// Forwards an authorization code and its redirect URI to BuildWithAuthorizationCode and
        /// returns the same instance; like the other GetWith methods it creates no new object.
        /// </summary>
        internal Contracts.V2.IAuthorizationServerResourceManager GetWithAuthorizationCode(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string authorizationCode, string redirectUri)
        {
            BuildWithAuthorizationCode(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret, authorizationCode, redirectUri);
            return this;
        }

        /// <summary>
        /// Configures this instance with the caller's access token, as the version 1 manager does:
        /// the authority address is the service base and the API suffix is "api/". The instance is
        /// returned as the version 2 interface.
        /// </summary>
        internal Contracts.V2.IAuthorizationServerResourceManager GetWithAccessToken(string accessToken, string authorityAddress, Func<string> refreshTokenHandler)
        {
            // Both properties are assigned before BuildWithAccessToken runs. Setting
            // ApiAddressSuffix here makes every later path start with "api/", for example
            // "api/users". This method itself does not assign ApplicationBaseUrlSuffix.
            ApiAddressSuffix = "api/";
            ServiceBaseAddress = authorityAddress;
            BuildWithAccessToken(accessToken, refreshTokenHandler);
            return this;
        }

        /// <summary>
        /// Fetches the full user list with a GET on the users path; no paging or filter is sent,
        /// unlike SearchUsersAsync.
        /// </summary>
        public async Task<ApiDataResult<List<User>>> GetUsersAsync()
        {
            try
            {
                // The expiry handler is attached for the span of this one request; the matching
                // removal in the finally block runs whether the await returns, the request throws,
                // or building the handler fails.
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                // A new HttpRequestHandler is created per call and reads Token at that moment, so
                // a token changed between calls is used by the next request.
                var request = new HttpRequestHandler<ApiDataResult<List<User>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                // ConfigureAwait(false) lets the continuation run without returning to the
                // caller's synchronization context.
                return await request.GetAsync(string.Concat(ApiAddressSuffix, "users")).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Reads one user by reference id with a GET on users/{id}.
        /// </summary>
        public async Task<ApiDataResult<User>> GetUserByIdAsync(string userReferenceId)
        {
            try
            {
                // Only null or empty ids are rejected here; a whitespace-only id passes this check
                // and is placed in the path as is. The throw happens before the handler is
                // attached.
                if (string.IsNullOrEmpty(userReferenceId))
                {
                    throw new ArgumentNullException(nameof(userReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<User>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.GetAsync($"{ApiAddressSuffix}users/{userReferenceId}");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Pages through users matching an optional search term; limit and offset are always sent,
        /// and the term only when it has non-whitespace characters.
        /// </summary>
        public async Task<ApiDataResult<List<SearchUserResponse>>> SearchUsersAsync(string term, int limit, int offset = 0)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<List<SearchUserResponse>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                // The inner Join puts "?" between the path and the limit, and the outer one puts
                // "&" before the offset. With ApiAddressSuffix "api/", limit 10 and offset 0 this
                // gives "api/search/users/?limit=10&offset=0".
                var queryString = string.Join("&", string.Join("?", $"{ApiAddressSuffix}{"search/users/"}", $"limit={limit}"), $"offset={offset}");

                // Null, empty or whitespace terms leave the query as built above; otherwise the
                // term is escaped and appended, so "a b" adds "&term=a%20b".
                if (!string.IsNullOrWhiteSpace(term))
                {
                    queryString = string.Join("&", queryString, $"term={Uri.EscapeDataString(term)}");
                }
                return await request.GetAsync(queryString);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Posts the list of role ids to users/{id}/AssignRoles; the id check runs first and throws
        /// ArgumentNullException for a null or empty id.
        /// </summary>
        public async Task<ApiDataResult<UserRolesApiResponse.UserRolesApiResponseV2>> AssignRolesToUserAsync(string userReferenceId, List<string> simRoleIds = null)
        {
            try
            {
                if (string.IsNullOrEmpty(userReferenceId))
                {
                    throw new ArgumentNullException(nameof(userReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<UserRolesApiResponse.UserRolesApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                // A missing list becomes an empty one, so the body sent is an empty list rather
                // than null.
                simRoleIds = simRoleIds ?? new List<string>();
                return await request.PostAsync(ApiAddressSuffix + string.Format("users/{0}/AssignRoles", userReferenceId), simRoleIds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Reads the roles of one user with a GET on users/{id}/roles, after the same null-or-empty
        /// id check as GetUserByIdAsync.
        /// </summary>
        public async Task<ApiDataResult<UserRoles.UserRolesV2>> GetUserRolesAsync(string userReferenceId)
        {
            try
            {
                if (string.IsNullOrEmpty(userReferenceId))
                {
                    throw new ArgumentNullException(nameof(userReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<UserRoles.UserRolesV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.GetAsync(ApiAddressSuffix + string.Format("users/{0}/roles", userReferenceId)).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Deletes a tenant by reference id with a DELETE on tenant/{id}.
        /// </summary>
        public async Task<ApiDataResult<DeleteTenantResponse.DeleteTenantResponseV2>> DeleteTenantAsync(string tenantReferenceId)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<DeleteTenantResponse.DeleteTenantResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                // The id is not checked; string.Format writes a null argument as an empty string,
                // so a null id yields a path ending in "tenant/".
                return await request.DeleteAsync(ApiAddressSuffix + string.Format("tenant/{0}", tenantReferenceId)).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Creates application roles by posting the whole list to applications/roles after two
        /// checks on the role names; either failed check throws before the handler is attached or
        /// any request is made.
        /// </summary>
        public async Task<ApiDataResult<ApplicationRolesApiResponse.ApplicationRolesApiResponseV2>> CreateApplicationRolesAsync(List<ApplicationRolesRequest> roles)
    {
        try
        {
            // A name that is empty or only spaces after trimming fails this check and is reported
            // through the ParamHvEmptyEntry message with the parameter name. A null list makes Any
            // throw ArgumentNullException.
            if (roles.Any(x => string.IsNullOrEmpty(x.RoleName.Trim())))
            {
                throw new Exception(string.Format(ErrorMessages.ParamHvEmptyEntry, nameof(roles)));
            }
            else if (roles.GroupBy(x => x.RoleName.ToLower().Trim()).Any(group => group.Count() > 1))
            {
                throw new Exception(string.Format(ErrorMessages.ParamHvDuplicateEntry, nameof(roles)));
            }

            accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
            var request = new HttpRequestHandler<ApiDataResult<ApplicationRolesApiResponse.ApplicationRolesApiResponseV2>> (
                ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");

            return await request.PostAsync(ApiAddressSuffix + "applications/roles", roles).ConfigureAwait(false);
        }
        catch (Exception ex)
        {

            throw ex;
        }
        finally
        {
            accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
        }
    }

        /// <summary>
        /// Deletes an application within a tenant with a DELETE on
        /// applications/{app}/tenant/{tenant}. GetApplicationCredentialAsync uses the same path
        /// with GET, so the verb alone selects the operation. Neither id is checked here.
        /// </summary>
        public async Task<ApiDataResult<DeleteApplicationResponse.DeleteApplicationResponseV2>> DeleteApplicationAsync(string applicationReferenceId, string tenantReferenceId)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<DeleteApplicationResponse.DeleteApplicationResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.DeleteAsync(ApiAddressSuffix + string.Format("applications/{0}/tenant/{1}", applicationReferenceId, tenantReferenceId)).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Sends the whole registration request as the body of a PUT to
        /// applications/{ApplicationReferenceId}, taking the id from the request itself; there is
        /// no separate id parameter.
        /// </summary>
        public async Task<ApiDataResult<TenantSpecificUrlRegistrationApiResponse.TenantSpecificUrlRegistrationApiResponseV2>> RegsiterTeanantSpecificUrlWithIdentityAsync(TenantSpecificUrlRegistrationRequest.TenantSpecificUrlRegistrationRequestV2 tenantSpecificUrlRegistrationRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<TenantSpecificUrlRegistrationApiResponse.TenantSpecificUrlRegistrationApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PutAsync(ApiAddressSuffix + string.Format("applications/{0}", tenantSpecificUrlRegistrationRequest.ApplicationReferenceId), tenantSpecificUrlRegistrationRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Creates a tenant with a POST of the request to the tenant path; no fields are checked
        /// before sending.
        /// </summary>
        public async Task<ApiDataResult<TenantApiResponse.TenantApiResponseV2>> CreateTenantAsync(TenantRequest tenantRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<TenantApiResponse.TenantApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PostAsync(ApiAddressSuffix + "tenant", tenantRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Creates a user in a tenant with a POST to tenant/{id}/user.
        /// </summary>
        public async Task<ApiDataResult<UserApiResponse.UserApiResponseV2>> CreateUserAsync(string tenantReferenceId, UserRequest userRequest)
        {
            try
            {
                // This check and the tenant-id checks below use IsNullOrWhiteSpace, so a
                // whitespace-only id is rejected here, unlike the user-id checks above.
                if (string.IsNullOrWhiteSpace(tenantReferenceId))
                {
                    throw new ArgumentNullException(nameof(tenantReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<UserApiResponse.UserApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PostAsync(ApiAddressSuffix + string.Format("tenant/{0}/user", tenantReferenceId), userRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Creates an application in a tenant with a POST to tenant/{id}/application, after the
        /// same whitespace-aware tenant id check.
        /// </summary>
        public async Task<ApiDataResult<ApplicationApiResponse.ApplicationApiResponseV2>> CreateApplicationAsync(string tenantReferenceId, ApplicationRequest applicationRequest)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tenantReferenceId))
                {
                    throw new ArgumentNullException(nameof(tenantReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<ApplicationApiResponse.ApplicationApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PostAsync(ApiAddressSuffix + string.Format("tenant/{0}/application", tenantReferenceId), applicationRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Deactivates a tenant with a PUT to tenant/{id}/deactivate; ActivateTenantAsync is the
        /// same call with the activate path, and both return the same status type.
        /// </summary>
        public async Task<ApiDataResult<TenantStatusApiResponse.TenantStatusApiResponseV2>> DeactivateTenantAsync(string tenantReferenceId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tenantReferenceId))
                {
                    throw new ArgumentNullException(nameof(tenantReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<TenantStatusApiResponse.TenantStatusApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                // The operation is carried entirely by the path, so an empty string is sent as the
                // body.
                return await request.PutAsync(ApiAddressSuffix + string.Format("tenant/{0}/deactivate", tenantReferenceId), string.Empty).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Mirror of DeactivateTenantAsync; only the last path segment differs.
        /// </summary>
        public async Task<ApiDataResult<TenantStatusApiResponse.TenantStatusApiResponseV2>> ActivateTenantAsync(string tenantReferenceId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tenantReferenceId))
                {
                    throw new ArgumentNullException(nameof(tenantReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<TenantStatusApiResponse.TenantStatusApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PutAsync(ApiAddressSuffix + string.Format("tenant/{0}/activate", tenantReferenceId), string.Empty).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Reads one tenant with a GET on tenant/{id}; DeleteTenantAsync uses the same path with
        /// DELETE and has no id check.
        /// </summary>
        public async Task<ApiDataResult<TenantApiResponse.TenantApiResponseV2>> GetTenantAsync(string tenantReferenceId)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tenantReferenceId))
                {
                    throw new ArgumentNullException(nameof(tenantReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<TenantApiResponse.TenantApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.GetAsync(string.Format("{0}tenant/{1}", ApiAddressSuffix, tenantReferenceId)).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Reads the client credentials of an application in a tenant with a GET. Both ids come
        /// from the request object and are placed in the path, so nothing is sent in a body.
        /// </summary>
        public async Task<ApiDataResult<ApplicationClientCredentials.ApplicationClientCredentialsV2>> GetApplicationCredentialAsync(ApplicationCredentialRequest.ApplicationCredentialRequestV2 applicationCredentialRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<ApplicationClientCredentials.ApplicationClientCredentialsV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.GetAsync(string.Format("{0}applications/{1}/tenant/{2}", ApiAddressSuffix, applicationCredentialRequest.ApplicationReferenceId, applicationCredentialRequest.TenantReferenceId)).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// This overload and the next one differ only in argument type and path. A
        /// SamlMetadataExchangeRequest is posted to applications/saml, while a
        /// MetadataExchangeRequest goes to applications/metadataExchange. The overload is chosen at
        /// compile time from the argument's static type, and both return the same response type.
        /// </summary>
        public async Task<ApiDataResult<SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponseV2>> AddSamlApplicationToIdentityProviderAsync(SamlMetadataExchangeRequest samlMetadataExchangeRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PostAsync(ApiAddressSuffix + "applications/saml", samlMetadataExchangeRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        public async Task<ApiDataResult<SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponseV2>> AddSamlApplicationToIdentityProviderAsync(MetadataExchangeRequest metadataExchangeRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<SamlMetadataExchangeApiResponse.SamlMetadataExchangeApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PostAsync(ApiAddressSuffix + "applications/metadataExchange", metadataExchangeRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Posts the whole claims mapping list to applications/claims in one request; unlike
        /// CreateApplicationRolesAsync, the entries are not checked for empties or duplicates.
        /// </summary>
        public async Task<ApiDataResult<ApplicationClaimsMappingApiResponse.ApplicationClaimsMappingApiResponseV2>> CreateApplicationClaimsAsync(List<ApplicationClaimsMappingRequest> applicationClaimsMappingRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<ApplicationClaimsMappingApiResponse.ApplicationClaimsMappingApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PostAsync(ApiAddressSuffix + "applications/claims", applicationClaimsMappingRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Changes an application's status with a PUT to applications/{id}/Status. The id comes
        /// from the separate parameter rather than from the request body.
        /// </summary>
        public async Task<ApiDataResult<ApplicationStatusResponse.ApplicationStatusResponseV2>> UpdateApplicationStatusAsync(string applicationReferenceId, ApplicationUpdateRequest.ApplicationUpdateRequestV2 applicationStatusRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<ApplicationStatusResponse.ApplicationStatusResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PutAsync(ApiAddressSuffix + string.Format("applications/{0}/Status", applicationReferenceId), applicationStatusRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Lists domains with a GET whose tenant filter travels in the query string.
        /// </summary>
        public async Task<ApiDataResult<List<DomainApiResponse.DomainApiResponseV2>>> GetDomainsAsync(DomainFilterModel.DomainFilterModelV2 domainFilterModel)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<List<DomainApiResponse.DomainApiResponseV2>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                // The null-conditional access means a null filter model still sends a request with
                // an empty value, such as "api/domains?tenantId=" when the suffix is "api/".
                return await request.GetAsync(ApiAddressSuffix + string.Format("domains?tenantId={0}", domainFilterModel?.TenantId)).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Updates a tenant with a PUT to the Tenant path; the tenant to change is identified only
        /// by the body, since no id is put in the path.
        /// </summary>
        public async Task<ApiDataResult<TenantDetailsApiResponse.TenantDetailsApiResponseV2>> UpdateTenantAsync(UpdateTenantRequest.UpdateTenantRequestV2 updateTenantRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<TenantDetailsApiResponse.TenantDetailsApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.PutAsync(ApiAddressSuffix + "Tenant", updateTenantRequest).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Reads the application roles with a GET on applications/roles, the same path
        /// CreateApplicationRolesAsync posts to.
        /// </summary>
        public async Task<ApiDataResult<ApplicationRoles.ApplicationRolesV2>> GetApplicationRolesAsync()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                var request = new HttpRequestHandler<ApiDataResult<ApplicationRoles.ApplicationRolesV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "2.0");
                return await request.GetAsync(ApiAddressSuffix + "applications/roles").ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }
    }
}
