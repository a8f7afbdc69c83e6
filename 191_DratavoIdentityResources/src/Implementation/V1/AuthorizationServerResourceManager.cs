/*
 * Wraps an identity authorization server's REST API in typed async calls. One of four internal
 * setup methods first fills the inherited connection state (service address, URL suffixes, token)
 * for a client-credentials, access-token, token-exchange or authorization-code flow, and returns
 * the same instance through the interface. Each public call then checks its inputs, hooks a
 * token-expiry handler onto the shared refresh handler, builds a fresh HttpRequestHandler typed to
 * its result, and sends a GET, POST, PUT, PATCH or DELETE to ApiAddressSuffix plus a relative
 * path. It returns the ApiDataResult unchanged and removes the expiry subscription in a finally
 * block, so the subscription lasts only for that one request.
 */
using Dratavo.Identity.Resources.Contracts;
using Dratavo.Identity.Resources.ApiUtility;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Collections.Generic;
using Dratavo.Identity.Resources.Exceptions;
using System.Net.Http;
using Dratavo.Identity.Resources.Contracts.V1;
using Dratavo.Identity.Resources.Model.UserRolesApiResponse;
using Dratavo.Identity.Resources.Model;
using Newtonsoft.Json;
using Dratavo.Identity.Resources.Model.ApplicationRolesApiResponse;
using Dratavo.Identity.Resources.Model.TenantApiResponse;
using Dratavo.Identity.Resources.Model.TenantStatusApiResponse;
using Dratavo.Identity.Resources.Model.RoleDetails;
using System.Linq;
using Dratavo.Identity.Resources.Model.ApplicationApiResponse;
using System.Net.Http.Headers;
using Dratavo.Identity.Resources.Model.DeleteTenantResponse;
using Dratavo.Identity.Resources.Model.ApplicationClaimsMappingApiResponse;
using Dratavo.Identity.Resources.Model.SamlMetadataExchangeApiResponse;
using System.Web;
using Dratavo.Identity.Resources.Model.ApplicationStatusResponse;
using Dratavo.Identity.Resources.Model.ApplicationUpdateRequest;
using Dratavo.Identity.Resources.Model.DeleteApplicationResponse;
using Dratavo.Identity.Resources.Model.ApplicationExtensionsMapping;
using Dratavo.Identity.Resources.Model.ApplicationClientCredentials;
using Dratavo.Identity.Resources.Model.DomainApiResponse;
using Dratavo.Identity.Resources.Model.DomainFilterModel;
using Dratavo.Identity.Resources.Model.ApplicationCredentialRequest;
using Dratavo.Identity.Resources.Model.TenantSpecificUrlRegistrationRequest;
using Dratavo.Identity.Resources.Model.TenantSpecificUrlRegistrationApiResponse;
using Dratavo.Identity.Resources.Model.UpdateTenantRequest;
using Dratavo.Identity.Resources.Model.TenantDetailsApiResponse;
using Dratavo.Identity.Resources.Model.UserApiResponse;
using Dratavo.Identity.Resources.Model.UserRoles;

namespace Dratavo.Identity.Resources.Implementation.V1
{
    /// <summary>
    /// Declares no fields of its own. Every request reads ServiceBaseAddress,
    /// ApplicationBaseUrlSuffix, ApiAddressSuffix, Token, accessTokenRefreshHandler and the expiry
    /// callbacks from BaseAuthorizationServerResourceManager, so any change to those base members
    /// changes every call below. Because of the attribute, coverage tools skip this class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class AuthorizationServerResourceManager : Contracts.BaseAuthorizationServerResourceManager, IAuthorizationServerResourceManager
    {
        /// <summary>
        /// Returns Iauthorization server resource manager with given parameter
        /// </summary>
        /// <param name="authorityAddress"></param>
        /// <param name="applicationBaseUrlSuffix"></param>
        /// <param name="apiAddressSuffix"></param>
        /// <param name="clientId"></param>
        /// <param name="clientSecret"></param>
        /// <param name="clientScopes"></param>
        /// <returns>IauthorizationServerResourceManager</returns>
        internal IAuthorizationServerResourceManager GetWithClientCredentials(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string clientScopes)
        {
            // Hands all six arguments to the inherited BuildWithClientCredentials, adding a fixed
            // false as its last argument. Nothing is stored in this class, so the addresses and
            // token that later requests use are whatever that builder sets.
            BuildWithClientCredentials(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret, clientScopes, false);
            // Returning this instead of a new object lets the caller chain setup straight into
            // requests. The configured object and the returned interface are the same instance.
            return this;
        }

        /// <summary>
        /// Returns Iauthorization server resource manager with given parameter
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="authorityAddress"></param>
        /// <param name="refreshTokenHandler"></param>
        /// <returns>IAuthorizationServerResourceManager</returns>
        internal IAuthorizationServerResourceManager GetWithAccessToken(string accessToken, string authorityAddress, Func<string> refreshTokenHandler)
        {
            // Unlike the other three setup methods, this one writes address state itself. The API
            // suffix is fixed to "api/" and the authority address becomes ServiceBaseAddress
            // before BuildWithAccessToken receives the token and the refresh callback.
            // ApplicationBaseUrlSuffix is not set here, so requests keep whatever value it already
            // holds.
            try
            {
                // The trailing slash matters because every request joins this suffix directly to a
                // relative path. For example, "tenant/5" becomes "api/tenant/5". SetAddressSuffix
                // can replace the value later and keeps the same single-slash form.
                ApiAddressSuffix = "api/";
                ServiceBaseAddress = authorityAddress;
                BuildWithAccessToken(accessToken, refreshTokenHandler);
                return this;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns Iauthorization server resource manager with given parameter
        /// </summary>
        /// <param name="authorityAddress"></param>
        /// <param name="applicationBaseUrlSuffix"></param>
        /// <param name="apiAddressSuffix"></param>
        /// <param name="clientId"></param>
        /// <param name="clientSecret"></param>
        /// <param name="audience"></param>
        /// <param name="subjectToken"></param>
        /// <returns></returns>
        internal IAuthorizationServerResourceManager GetWithTokenExchange(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string audience, string subjectToken)
        {
            // Follows the same pattern as the client-credentials setup, but audience and
            // subjectToken go to BuildWithTokenExchange. The returned interface is this same
            // instance, now configured by that builder.
            BuildWithTokenExchange(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret, audience, subjectToken);
            return this;
        }

        /// <summary>
        /// Returns Iauthorization server resource manager with given parameter
        /// </summary>
        /// <param name="authorityAddress"></param>
        /// <param name="applicationBaseUrlSuffix"></param>
        /// <param name="apiAddressSuffix"></param>
        /// <param name="clientId"></param>
        /// <param name="clientSecret"></param>
        /// <param name="authorizationCode"></param>
        /// <param name="redirectUri"></param>
        /// <returns></returns>
        internal IAuthorizationServerResourceManager GetWithAuthorizationCode(string authorityAddress, string applicationBaseUrlSuffix, string apiAddressSuffix, string clientId, string clientSecret, string authorizationCode, string redirectUri)
        {
            // Passes the authorization code and redirect URI to BuildWithAuthorizationCode without
            // any checks, so empty or null values reach the builder exactly as given.
            BuildWithAuthorizationCode(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret, authorizationCode, redirectUri);
            return this;
        }

        /// <summary>
        /// Creates a roles for the user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="simRoleIds"></param>
        /// <returns>ApiDataResult<UserRolesApiResponse></returns>
        public async Task<ApiDataResult<UserRolesApiResponse>> AssignRolesToUserAsync(int userId, List<int> simRoleIds = null)
        {
            // This is the pattern every request method below follows: validate, subscribe
            // AccessTokenRefreshHandler_OnTokenExpired to the shared refresh handler, build a
            // per-call HttpRequestHandler from the inherited connection state, send, and return
            // the result untouched. The finally block also runs when validation throws before the
            // subscription line is reached.
            try
            {

                // Ids of zero or below are rejected before any network work. A userId of 0 throws
                // here, while a userId of 12 goes on to POST to "users/12/AssignRoles" under the
                // API suffix.
                if (userId < 1)
                {
                    throw new ArgumentNullException(nameof(userId));
                }

                // The subscription is made per call, so the expiry callback is attached only while
                // this request is in flight. The refresh handler object is shared by all calls, so
                // the matching removal in finally keeps its invocation list from growing by one
                // entry per call.
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;

                // A new handler is built for each call from the current ServiceBaseAddress,
                // ApplicationBaseUrlSuffix and Token, so an address or token changed between calls
                // takes effect on the next request. The last argument here is "1.0", the same
                // value used by nearly every call in the class.
                HttpRequestHandler<ApiDataResult<UserRolesApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<UserRolesApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                //Ids cannot be null
                simRoleIds ??= new List<int>();
                // Because a null list was replaced by an empty one, the body sent is an empty
                // collection rather than null. This await has no ConfigureAwait(false), so the
                // continuation resumes on the caller's captured context when one exists.
                ApiDataResult<UserRolesApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + string.Format("users/{0}/AssignRoles", userId), simRoleIds);
                return response;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The removal mirrors the subscription on every exit path, including when the POST
                // throws.
                accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired;
            }
        }

        /// <summary>
        /// Creates a application roels
        /// </summary>
        /// <param name="roles"></param>
        /// <returns>ApiDataResult<ApplicationRolesApiResponse></returns>
        public async Task<ApiDataResult<ApplicationRolesApiResponse>> CreateApplicationRolesAsync(List<Dratavo.Identity.Resources.Model.ApplicationRolesRequest> roles)
        {
            try
            {
                // RoleName is trimmed before the emptiness test, so a name made only of spaces
                // such as "   " counts as empty and the whole batch is rejected. A null RoleName
                // makes Trim throw instead. A null roles list makes the LINQ Any call throw
                // ArgumentNullException, which is rethrown.
                if (roles.Any(x => string.IsNullOrEmpty(x.RoleName.Trim())))
                {
                    // ErrorMessages.ParamHvEmptyEntry is used as a format string whose placeholder
                    // receives "roles". A plain Exception is thrown, so callers can only tell this
                    // case from the duplicate case by its message.
                    throw new Exception(string.Format(ErrorMessages.ParamHvEmptyEntry, nameof(roles)));
                }

                // Duplicates are detected case-insensitively after trimming. "Admin" and " admin "
                // both map to "admin", form a group of two, and reject the batch before anything
                // is subscribed or sent.
                if (roles.GroupBy(x => x.RoleName.ToLower().Trim())
                         .Any(group => group.Count() > 1))
                {
                    throw new Exception(string.Format(ErrorMessages.ParamHvDuplicateEntry, nameof(roles)));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                // This is the only request in the class whose handler receives "1.1" as its last
                // argument instead of "1.0". GetApplicationRolesAsync reads the same path but
                // passes "1.0".
                HttpRequestHandler<ApiDataResult<ApplicationRolesApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<ApplicationRolesApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.1");
                // The original list is posted with its untrimmed names, because trimming and
                // lower-casing are used only for checking. The target is ApiAddressSuffix plus
                // "applications/roles".
                ApiDataResult<ApplicationRolesApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + string.Format("applications/roles"), roles).ConfigureAwait(false);
                return response;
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
        /// CREatES A TENANT
        /// </summary>
        /// <param name="tenantRequest"></param>
        /// <returns>ApiDataResult<TenantApiResponse></returns>
        public async Task<ApiDataResult<TenantApiResponse>> CreateTenantAsync(TenantRequest tenantRequest)
        {
            try
            {
            // tenantRequest is not checked, so a null request is passed to PostAsync as is. Any
            // validation is left to the handler or the server response.
            accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
            HttpRequestHandler<ApiDataResult<TenantApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<TenantApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
            // string.Format with no placeholders returns "tenant" unchanged. With an API suffix of
            // "api/", the POST goes to "api/tenant".
            ApiDataResult<TenantApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + string.Format("tenant"), tenantRequest).ConfigureAwait(false);
            return response;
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
        /// Differs from every other request here in two ways. It uses the fallback expiry callback
        /// instead of the usual one, and it attaches that callback only when
        /// AccessTokenHandlerByReference is set. When that property is null, this method subscribes
        /// no expiry callback for the PATCH at all.
        /// </summary>
        public async Task<ApiDataResult<ApplicationExtensionsMappingResponse>> UpdateApplicationExtensionMapping(ApplicationExtensionsMappingRequest applicationExtensionsMappingRequest)
        {
            try
            {
                // A null request fails fast with ArgumentNullException before any subscription.
                // The finally block still runs and applies its own AccessTokenHandlerByReference
                // test before removing the callback.
                if (applicationExtensionsMappingRequest == null)
                {
                    throw new ArgumentNullException(nameof(applicationExtensionsMappingRequest));
                }

                if (AccessTokenHandlerByReference != null)
                {
                    accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired_ByFallback;
                }

                // Uses target-typed new, with the same per-call connection state that the other
                // methods pass and the version value "1.0".
                HttpRequestHandler<ApiDataResult<ApplicationExtensionsMappingResponse>> APIHandler = new(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");

                // The mapping is sent as a PATCH to "applications/extensions" under the API
                // suffix.
                ApiDataResult<ApplicationExtensionsMappingResponse> response = await APIHandler.PatchAsync(ApiAddressSuffix + string.Format("applications/extensions"), applicationExtensionsMappingRequest).ConfigureAwait(false);
                return response;

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The condition is evaluated again here instead of being remembered from the
                // subscription step. The removal therefore pairs with the earlier subscription as
                // long as AccessTokenHandlerByReference keeps the same null-ness across the await.
                if (AccessTokenHandlerByReference != null)
                {
                    accessTokenRefreshHandler.OnTokenExpired -= AccessTokenRefreshHandler_OnTokenExpired_ByFallback;
                }
            }
        }

        /// <summary>
        /// CREatES A APPLICATION
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="applicationRequest"></param>
        /// <returns>ApiDataResult<ApplicationApiResponse></returns>
        public async Task<ApiDataResult<ApplicationApiResponse>> CreateApplicationAsync(int tenantId, ApplicationRequest applicationRequest)
        {
            try
            {
                // Only the tenant id is checked, and applicationRequest may be null. With a
                // tenantId of 3, the POST goes to "tenant/3/application" under the API suffix.
                if (tenantId < 1)
                {
                    throw new ArgumentNullException(nameof(tenantId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<ApplicationApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");

                ApiDataResult<ApplicationApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + string.Format("tenant/{0}/application", tenantId), applicationRequest).ConfigureAwait(false);
                return response;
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
        /// Deactivates the tenant
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns>ApiDataResult<TenantStatusApiResponse></returns>
        public async Task<ApiDataResult<TenantStatusApiResponse>> DeactivateTenantAsync(int tenantId)
        {
            try
            {
                if (tenantId < 1)
                {
                    throw new ArgumentNullException(nameof(tenantId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<TenantStatusApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<TenantStatusApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // The state change is carried entirely by the URL, and the PUT body is an empty
                // string. A tenantId of 8 gives "tenant/8/deactivate".
                ApiDataResult<TenantStatusApiResponse> response = await APIHandler.PutAsync(ApiAddressSuffix + string.Format("tenant/{0}/deactivate", tenantId), string.Empty).ConfigureAwait(false);
                return response;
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
        /// Activates the tenant
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns>ApiDataResult<TenantStatusApiResponse></returns>
        public async Task<ApiDataResult<TenantStatusApiResponse>> ActivateTenantAsync(int tenantId)
        {
            try
            {
                // Uses the same lower bound as deactivation, so ids below 1 never reach the
                // server.
                if (tenantId < 1)
                {
                    throw new ArgumentNullException(nameof(tenantId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<TenantStatusApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<TenantStatusApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Mirrors the deactivate call and differs only in the final path segment,
                // "activate". It likewise sends an empty-string body.
                ApiDataResult<TenantStatusApiResponse> response = await APIHandler.PutAsync(ApiAddressSuffix + string.Format("tenant/{0}/activate", tenantId), string.Empty).ConfigureAwait(false);
                return response;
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
        /// Gets the tenant details
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns>ApiDataResult<TenantApiResponse></returns>
        public async Task<ApiDataResult<TenantApiResponse>> GetTenantAsync(int tenantId)
        {
            try
            {
                if (tenantId < 1)
                {
                    throw new ArgumentNullException(nameof(tenantId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<TenantApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<TenantApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Sends a GET to "tenant/{id}". DeleteTenantAsync sends a DELETE to the same path,
                // so the verb alone separates reading a tenant from deleting it.
                ApiDataResult<TenantApiResponse> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("tenant/{0}", tenantId)).ConfigureAwait(false);
                return response;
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
        /// Deletes the Tenant
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<DeleteTenantResponse>> DeleteTenantAsync(int tenantId)
        {
            try
            {
                // Unlike GetTenantAsync, no id check runs first. An id of 0 or -1 is sent as
                // "tenant/0" or "tenant/-1", and the result depends on the server's answer.
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<DeleteTenantResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<DeleteTenantResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                ApiDataResult<DeleteTenantResponse> response = await APIHandler.DeleteAsync(ApiAddressSuffix + string.Format("tenant/{0}", tenantId)).ConfigureAwait(false);
                return response;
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
        /// Get all suppored directories
        /// </summary>
        /// <returns></returns>
        public async Task<ApiDataResult<List<DratavoIdentityDirectory>>> GetDirectories()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<List<DratavoIdentityDirectory>>> APIHandler = new HttpRequestHandler<ApiDataResult<List<DratavoIdentityDirectory>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // A literal with no placeholders passes through string.Format unchanged, giving
                // "directory". The handler's type parameter fixes the expected result as a list of
                // directories.
                ApiDataResult<List<DratavoIdentityDirectory>> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("directory")).ConfigureAwait(false);
                return response;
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
        /// Reads roles from the same "applications/roles" path that CreateApplicationRolesAsync
        /// posts to, but builds its handler with "1.0" rather than "1.1". It takes no arguments, so
        /// nothing is validated.
        /// </summary>
        public async Task<ApiDataResult<ApplicationRoles>> GetApplicationRolesAsync()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationRoles>> APIHandler = new HttpRequestHandler<ApiDataResult<ApplicationRoles>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                ApiDataResult<ApplicationRoles> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("applications/roles")).ConfigureAwait(false);
                return response;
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
        /// Gets the specified user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>ApiDataResult<User></returns>
        public async Task<ApiDataResult<User>> GetUserByIdAsync(int userId)
        {
            try
            {
                // Ids below 1 are rejected before the expiry callback is subscribed.
                if (userId < 1)
                {
                    throw new ArgumentNullException(nameof(userId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<User>> APIHandler = new HttpRequestHandler<ApiDataResult<User>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // string.Concat with userId.ToString() builds the same kind of path the other
                // methods build with string.Format. A userId of 42 gives "users/42". No
                // ConfigureAwait(false) is applied to this await.
                ApiDataResult<User> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Concat("users/", userId.ToString()));
                return response;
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
        /// Get all the user
        /// </summary>
        /// <returns></returns>
        public async Task<ApiDataResult<List<User>>> GetUsersAsync()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<List<User>>> APIHandler = new HttpRequestHandler<ApiDataResult<List<User>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Takes no paging or filter arguments, so everything returned for "users" comes
                // back as a single list. For bounded pages, SearchUsersAsync takes limit and
                // offset instead.
                ApiDataResult<List<User>> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("users")).ConfigureAwait(false);
                return response;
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
        /// Creates the user
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="userRequest"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<UserApiResponse>> CreateUserAsync(int tenantId, UserRequest userRequest)
        {
            try
            {
                // Only tenantId is validated. With a tenantId of 4, the user request is posted to
                // "tenant/4/user", and a null userRequest is sent as is.
                if (tenantId < 1)
                {
                    throw new ArgumentNullException(nameof(tenantId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<UserApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<UserApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                ApiDataResult<UserApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + string.Format("tenant/{0}/user", tenantId), userRequest).ConfigureAwait(false);
                return response;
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
        /// Get assigned roles to the user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<UserRoles>> GetUserRolesAsync(int userId)
        {
            try
            {
                if (userId < 1)
                {
                    throw new ArgumentNullException(nameof(userId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<UserRoles>> APIHandler = new HttpRequestHandler<ApiDataResult<UserRoles>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Reads from "users/{id}/roles", the read side of the "users/{id}/AssignRoles"
                // POST. A userId of 12 gives "users/12/roles".
                ApiDataResult<UserRoles> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("users/{0}/roles", userId)).ConfigureAwait(false);
                return response;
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
        /// Search users
        /// </summary>
        /// <param name="term"></param>
        /// <param name="limit"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<List<SearchUserResponse>>> SearchUsersAsync(string term, int limit, int offset = 0)
        {
            try
            {
                // limit and offset are not range-checked, so any int, including 0 or a negative
                // value, is written into the query.
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<List<SearchUserResponse>>> APIHandler = new HttpRequestHandler<ApiDataResult<List<SearchUserResponse>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Nested string.Join calls build the query. With ApiAddressSuffix "api/", limit 20
                // and offset 0, the inner join gives "limit=20" and the join with "?" gives
                // "api/search/users/?limit=20". Appending the offset part then adds "&offset=0".
                // The integers go through string.Join's object overload, which formats them with
                // ToString.
                string url = $"{string.Join("?", $"{ApiAddressSuffix}search/users/", string.Join("=", "limit", limit))}&{string.Join("=", "offset", offset)}";
                // A null, empty or whitespace-only term is left out, so the server sees only limit
                // and offset.
                if (!string.IsNullOrWhiteSpace(term))
                {
                    // Uri.EscapeDataString percent-encodes the term, so spaces and reserved
                    // characters cannot break the query apart. For example, "a b&c" becomes
                    // "a%20b%26c" and is appended as "&term=a%20b%26c".
                    url = $"{url}&{string.Join("=", "term", Uri.EscapeDataString(term))}";
                }

                // Awaited without ConfigureAwait(false), unlike most calls in this class.
                ApiDataResult<List<SearchUserResponse>> response = await APIHandler.GetAsync(url);
                return response;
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
        /// Search users
        /// </summary>
        /// <param name="paginationLink"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<List<SearchUserResponse>>> SearchUsersAsync(Uri paginationLink)
        {
            try
            {
                // Follows a link the caller already holds, such as one returned with an earlier
                // page. No term, limit or offset is added here.
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<List<SearchUserResponse>>> APIHandler = new HttpRequestHandler<ApiDataResult<List<SearchUserResponse>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // OriginalString is the exact text the Uri was created from. ApiAddressSuffix is
                // not prepended to it, so the link must already carry whatever path the handler
                // expects. A null paginationLink throws when this property is read, and the
                // exception is rethrown.
                ApiDataResult<List<SearchUserResponse>> response = await APIHandler.GetAsync(paginationLink.OriginalString);
                return response;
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
        /// Both path ids come from the request object: an ApplicationId of 5 and a TenantId of 3
        /// give "applications/5/tenant/3". A null request throws when those properties are read,
        /// and neither id is range-checked. DeleteApplicationAsync sends a DELETE to the same path
        /// shape.
        /// </summary>
        public async Task<ApiDataResult<ApplicationClientCredentials>> GetApplicationCredentialAsync(ApplicationCredentialRequest applicationCredentialRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationClientCredentials>> APIHandler = new HttpRequestHandler<ApiDataResult<ApplicationClientCredentials>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                ApiDataResult<ApplicationClientCredentials> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("applications/{0}/tenant/{1}", applicationCredentialRequest.ApplicationId, applicationCredentialRequest.TenantId)).ConfigureAwait(false);
                return response;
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
        /// Creates a application claims
        /// </summary>
        /// <param name="applicationClaimsMappingRequest"></param>
        /// <returns>ApiDataResult<ApplicationClaimsMappingApiResponse></returns>
        public async Task<ApiDataResult<ApplicationClaimsMappingApiResponse>> CreateApplicationClaimsAsync(List<ApplicationClaimsMappingRequest> applicationClaimsMappingRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationClaimsMappingApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<ApplicationClaimsMappingApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // The whole list is posted to "applications/claims" in one request. Unlike role
                // creation, the entries are not checked for empty or duplicate values first.
                ApiDataResult<ApplicationClaimsMappingApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + string.Format("applications/claims"), applicationClaimsMappingRequest).ConfigureAwait(false);
                return response;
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
        /// Adds saml application in indentity provider
        /// </summary>
        /// <param name="samlMetadataExchangeRequest"></param>
        /// <returns>ApiDataResult<SamlMetadataExchangeApiResponse></returns>
        public async Task<ApiDataResult<SamlMetadataExchangeApiResponse>> AddSamlApplicationToIdentityProviderAsync(SamlMetadataExchangeRequest samlMetadataExchangeRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<SamlMetadataExchangeApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<SamlMetadataExchangeApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // This overload and the MetadataExchangeRequest overload share a return type. The
                // compiler chooses between them by the argument's static type, and this one posts
                // to "applications/saml". The same path is used with PUT by
                // UpdateSamlApplicationToIdentityProviderAsync.
                ApiDataResult<SamlMetadataExchangeApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + "applications/saml", samlMetadataExchangeRequest).ConfigureAwait(false);
                return response;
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
        /// Adds saml application in indentity provider
        /// </summary>
        /// <param name="metadataExchangeRequest"></param>
        /// <returns>ApiDataResult<SamlMetadataExchangeApiResponse></returns>
        public async Task<ApiDataResult<SamlMetadataExchangeApiResponse>> AddSamlApplicationToIdentityProviderAsync(MetadataExchangeRequest metadataExchangeRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<SamlMetadataExchangeApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<SamlMetadataExchangeApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Chosen when the argument is a MetadataExchangeRequest, and posts to
                // "applications/metadataExchange" instead. Passing a null literal without a cast
                // would make the overload call ambiguous, so callers must type such an argument.
                ApiDataResult<SamlMetadataExchangeApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + "applications/metadataExchange", metadataExchangeRequest).ConfigureAwait(false);
                return response;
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
        /// Registers the tenant specific url of an application with identity
        /// </summary>
        /// <param name="tenantSpecificUrlRegistrationRequest"></param>
        /// <returns>ApiDataResult<TenantSpecificUrlRegistrationApiResponse></returns>
        public async Task<ApiDataResult<TenantSpecificUrlRegistrationApiResponse>> RegsiterTeanantSpecificUrlWithIdentityAsync(TenantSpecificUrlRegistrationRequest tenantSpecificUrlRegistrationRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<TenantSpecificUrlRegistrationApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<TenantSpecificUrlRegistrationApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // ApplicationId is read from the request to form the path, and the same request is
                // also the PUT body, so the id travels twice. An ApplicationId of 9 targets
                // "applications/9". A null request throws here before anything is sent.
                ApiDataResult<TenantSpecificUrlRegistrationApiResponse> response = await APIHandler.PutAsync(ApiAddressSuffix + string.Format("applications/{0}", tenantSpecificUrlRegistrationRequest.ApplicationId), tenantSpecificUrlRegistrationRequest).ConfigureAwait(false);
                return response;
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
        /// Deletes the specified application
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<DeleteApplicationResponse>> DeleteApplicationAsync(int applicationId, int tenantId)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<DeleteApplicationResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<DeleteApplicationResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Uses the same "applications/{app}/tenant/{tenant}" path as
                // GetApplicationCredentialAsync, so the verb alone chooses between reading
                // credentials and deleting. applicationId comes first in the path, and neither id
                // is range-checked.
                ApiDataResult<DeleteApplicationResponse> response = await APIHandler.DeleteAsync(ApiAddressSuffix + string.Format("applications/{0}/tenant/{1}", applicationId, tenantId)).ConfigureAwait(false);
                return response;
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
        /// Exchanges the CloudLinkAgent metadata between identity and cloud link agent
        /// </summary>
        /// <param name="cloudLinkAgentMetadata"></param>
        /// <returns>ApiDataResult<CloudLinkAgentApiResponse></returns>
        public async Task<ApiDataResult<CloudLinkAgentApiResponse>> ExchangeCloudLinkAgentMetadata(Model.CloudLinkAgentMetadata cloudLinkAgentMetadata)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<CloudLinkAgentApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<CloudLinkAgentApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // The path keeps its trailing slash, giving "api/cloudlinkagent/" with the suffix
                // "api/". The certificate read below uses "cloudlinkagent/certificates" with no
                // trailing slash.
                ApiDataResult<CloudLinkAgentApiResponse> response = await APIHandler.PutAsync(ApiAddressSuffix + "cloudlinkagent/", cloudLinkAgentMetadata).ConfigureAwait(false);
                return response;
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
        /// Gets all the CLA specific identity metadata certificates
        /// </summary>
        /// <returns></returns>
        public async Task<ApiDataResult<MetadataCertificatesApiResponse>> GetClaSpecificIdentityMetadataCertificates()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<MetadataCertificatesApiResponse>> apiHandler = new HttpRequestHandler<ApiDataResult<MetadataCertificatesApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Takes no arguments, so nothing is validated. The handler's type parameter fixes
                // the result type, and a GET is sent to "cloudlinkagent/certificates".
                ApiDataResult<MetadataCertificatesApiResponse> response = await apiHandler.GetAsync(ApiAddressSuffix + "cloudlinkagent/certificates").ConfigureAwait(false);
                return response;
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
        /// Normalizes the suffix so it ends in exactly one forward slash, which every request
        /// relies on when it appends a relative path. TrimEnd strips any mix of trailing forward
        /// slashes and backslashes, so "api/v2//" becomes "api/v2/". A null or empty url gives "/",
        /// because concatenating null with a string yields the string. Leading and inner characters
        /// are left unchanged.
        /// </summary>
        public void SetAddressSuffix(string url)
        {
            ApiAddressSuffix = url?.TrimEnd('/', '\\') + "/";
        }

        /// <summary>
        /// Updates application status, registration type and Authority Adress url.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="applicationStatusRequest"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<ApplicationStatusResponse>> UpdateApplicationStatusAsync(int applicationId, ApplicationUpdateRequest applicationStatusRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationStatusResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<ApplicationStatusResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // An applicationId of 6 gives "applications/6/Status". The id is not
                // range-checked, and the request body is sent as given, null included.
                ApiDataResult<ApplicationStatusResponse> response = await APIHandler.PutAsync(ApiAddressSuffix + string.Format("applications/{0}/Status", applicationId), applicationStatusRequest).ConfigureAwait(false);
                return response;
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
        /// Gets the domains associated with the tenant
        /// </summary>
        /// <param name="domainFilterModel">TenantId is mandatory</param>
        /// <returns></returns>
        public async Task<ApiDataResult<List<DomainApiResponse>>> GetDomainsAsync(DomainFilterModel domainFilterModel)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<List<DomainApiResponse>>> APIHandler = new HttpRequestHandler<ApiDataResult<List<DomainApiResponse>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // The null-conditional read means a null filter does not throw. string.Format
                // renders the null argument as empty, producing "domains?tenantId=". A TenantId of
                // 11 gives "domains?tenantId=11", and the value is inserted without URL-escaping.
                ApiDataResult<List<DomainApiResponse>> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("domains?tenantId={0}", domainFilterModel?.TenantId)).ConfigureAwait(false);
                return response;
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
        /// Updates tenant name
        /// </summary>
        /// <param name="updateTenantRequest"></param>
        /// <returns>ApiDataResult<TenantDetailsApiResponse></returns>
        public async Task<ApiDataResult<TenantDetailsApiResponse>> UpdateTenantAsync(UpdateTenantRequest updateTenantRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<TenantDetailsApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<TenantDetailsApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // No id appears in the path, so whatever identifies the tenant must travel in
                // updateTenantRequest. The PUT goes to "Tenant" with a capital T, while the other
                // tenant calls use lower-case "tenant/..." paths.
                ApiDataResult<TenantDetailsApiResponse> response = await APIHandler.PutAsync(ApiAddressSuffix + "Tenant", updateTenantRequest).ConfigureAwait(false);
                return response;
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
        /// Get All Applications for Appstore DRATAVO One Communcation Integration
        /// </summary>
        /// <returns>ApiDataResult<List<DRATAVOOneCommunicationConsumerAPIResponse>></returns>
        public async Task<ApiDataResult<List<DRATAVOOneCommunicationConsumerAPIResponse>>> GetConsumerApplicationsAsync()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<List<DRATAVOOneCommunicationConsumerAPIResponse>>> APIHandler = new HttpRequestHandler<ApiDataResult<List<DRATAVOOneCommunicationConsumerAPIResponse>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // A plain GET on "applications/consumers" with no arguments or paging, returning
                // one list.
                ApiDataResult<List<DRATAVOOneCommunicationConsumerAPIResponse>> response = await APIHandler.GetAsync(ApiAddressSuffix + "applications/consumers").ConfigureAwait(false);
                return response;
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
        /// Updates Application Dynamic Registration Api Response
        /// </summary>
        /// <param name="applicationDynamicRegistrationRequest"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<ApplicationDynamicRegistrationResponse>> UpdateApplicationDynamicRegistrationConfiguration(ApplicationDynamicRegistrationRequest applicationDynamicRegistrationRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationDynamicRegistrationResponse>> httpRequestHandler = new HttpRequestHandler<ApiDataResult<ApplicationDynamicRegistrationResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // No application id is passed. The PATCH targets the fixed "Applications/current"
                // path, so this method does not choose which application is affected.
                ApiDataResult<ApplicationDynamicRegistrationResponse> response = await httpRequestHandler.PatchAsync(ApiAddressSuffix + "Applications/current", applicationDynamicRegistrationRequest).ConfigureAwait(false);
                return response;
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
        /// Get All Applications for Supported Integrated providers
        /// </summary>
        /// <returns>ApiDataResult<IntegratedProvidersConfigurationResponse></returns>
        public async Task<ApiDataResult<IntegratedProvidersConfigurationResponse>> GetProviderApplicationsAsync()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<IntegratedProvidersConfigurationResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<IntegratedProvidersConfigurationResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // A plain GET on "applications/providers" with no arguments. The result is a
                // single configuration object rather than a list.
                ApiDataResult<IntegratedProvidersConfigurationResponse> response = await APIHandler.GetAsync(ApiAddressSuffix + "applications/providers").ConfigureAwait(false);
                return response;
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
        /// Updates Application Role Management Configuration API
        /// </summary>
        /// <param name="applicationReferenceId"></param>
        /// <param name="roleManagementRequest"></param>
        /// <returns>ApiDataResult<ApplicationRoleManagmentResponse></returns>
        public async Task<ApiDataResult<ApplicationRoleManagmentResponse>> SaveApplicationRoleManagementConfigurationAsync(string applicationReferenceId, ApplicationRoleManagmentRequest roleManagementRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationRoleManagmentResponse>> httpRequestHandler = new HttpRequestHandler<ApiDataResult<ApplicationRoleManagmentResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // applicationReferenceId is a string placed into the path without checks or
                // escaping. "abc" gives "applications/abc/RoleManagmentConfiguration", and a null
                // id leaves the segment empty, as in "applications//RoleManagmentConfiguration".
                ApiDataResult<ApplicationRoleManagmentResponse> response = await httpRequestHandler.PostAsync(ApiAddressSuffix + string.Format("applications/{0}/RoleManagmentConfiguration", applicationReferenceId), roleManagementRequest).ConfigureAwait(false);
                return response;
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
        /// Gets metadata of all tenants with pagination
        /// </summary>
        /// <param name="migrationFilterParams"></param>
        /// <returns>ApiDataResult<EntityListResponse<TenantMigrationApiResponse>></returns>
        public async Task<ApiDataResult<EntityListResponse<TenantMigrationApiResponse>>> GetAllTenantsMigrationDataAsync(MigrationFilterParams migrationFilterParams)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<EntityListResponse<TenantMigrationApiResponse>>> APIHandler = new HttpRequestHandler<ApiDataResult<EntityListResponse<TenantMigrationApiResponse>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // PageSize and PageNumber are copied into the query without validation. A PageSize
                // of 50 and a PageNumber of 2 give
                // "ReferenceIdMigrationData/Tenants?pageSize=50&pageNumber=2". A null filter
                // throws when its properties are read, whereas GetDomainsAsync tolerates a null
                // filter.
                ApiDataResult<EntityListResponse<TenantMigrationApiResponse>> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("ReferenceIdMigrationData/Tenants?pageSize={0}&pageNumber={1}", migrationFilterParams.PageSize, migrationFilterParams.PageNumber)).ConfigureAwait(false);
                return response;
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
        /// Gets metadata of the tenant specified.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>ApiDataResult<TenantMigrationApiResponse></returns>
        public async Task<ApiDataResult<TenantMigrationApiResponse>> GetTenantMigrationDataAsync(int id)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<TenantMigrationApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<TenantMigrationApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Single-tenant counterpart of the paged call. An id of 7 gives
                // "ReferenceIdMigrationData/Tenants/7", and the id is not range-checked.
                ApiDataResult<TenantMigrationApiResponse> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("ReferenceIdMigrationData/Tenants/{0}", id)).ConfigureAwait(false);
                return response;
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
        /// Gets the metadata of all the applications with pagination.
        /// </summary>
        /// <param name="migrationFilterParams"></param>
        /// <returns>ApiDataResult<EntityListResponse<ApplicationMigrationApiResponse>></returns>
        public async Task<ApiDataResult<EntityListResponse<ApplicationMigrationApiResponse>>> GetAllApplicationsMigrationDataAsync(MigrationFilterParams migrationFilterParams)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<EntityListResponse<ApplicationMigrationApiResponse>>> APIHandler = new HttpRequestHandler<ApiDataResult<EntityListResponse<ApplicationMigrationApiResponse>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Uses the same paging scheme as the tenant migration read, applied to the
                // Applications collection. The three paged migration methods differ only in the
                // collection segment and the result type.
                ApiDataResult<EntityListResponse<ApplicationMigrationApiResponse>> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("ReferenceIdMigrationData/Applications?pageSize={0}&pageNumber={1}", migrationFilterParams.PageSize, migrationFilterParams.PageNumber)).ConfigureAwait(false);
                return response;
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
        /// Gets the metadata of the specific application specified.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>ApiDataResult<ApplicationMigrationApiResponse></returns>
        public async Task<ApiDataResult<ApplicationMigrationApiResponse>> GetApplicationMigrationDataAsync(int id)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationMigrationApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<ApplicationMigrationApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // An id of 7 gives "ReferenceIdMigrationData/Applications/7". As with the other
                // single-item migration reads, there is no range check.
                ApiDataResult<ApplicationMigrationApiResponse> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("ReferenceIdMigrationData/Applications/{0}", id)).ConfigureAwait(false);
                return response;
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
        /// Gets the metadata of all the users with pagination.
        /// </summary>
        /// <param name="migrationFilterParams"></param>
        /// <returns>ApiDataResult<EntityListResponse<UserMigrationApiResponse>></returns>
        public async Task<ApiDataResult<EntityListResponse<UserMigrationApiResponse>>> GetAllUsersMigrationDataAsync(MigrationFilterParams migrationFilterParams)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<EntityListResponse<UserMigrationApiResponse>>> APIHandler = new HttpRequestHandler<ApiDataResult<EntityListResponse<UserMigrationApiResponse>>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Paged like the other two migration reads. A PageNumber of 1 and a PageSize of
                // 100 give "ReferenceIdMigrationData/Users?pageSize=100&pageNumber=1".
                ApiDataResult<EntityListResponse<UserMigrationApiResponse>> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("ReferenceIdMigrationData/Users?pageSize={0}&pageNumber={1}", migrationFilterParams.PageSize, migrationFilterParams.PageNumber)).ConfigureAwait(false);
                return response;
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
        /// Gets the metadata of the specific user specified.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>ApiDataResult<UserMigrationApiResponse></returns>
        public async Task<ApiDataResult<UserMigrationApiResponse>> GetUserMigrationDataAsync(int id)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<UserMigrationApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<UserMigrationApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Single-user migration read on "ReferenceIdMigrationData/Users/{id}". It takes an
                // int id, whereas GetUserManagerAsync takes a string reference id.
                ApiDataResult<UserMigrationApiResponse> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("ReferenceIdMigrationData/Users/{0}", id)).ConfigureAwait(false);
                return response;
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
        /// Updates DRATAVO One Communication Compatibility Api Response
        /// </summary>
        /// <param name="applicationReferenceId"></param>
        /// <param name="oneCommunicationCompatibilityRequest"></param>
        /// <returns>ApiDataResult<ApplicationOneCommunicationCompatibilityApiResponse></returns>
        public async Task<ApiDataResult<ApplicationOneCommunicationCompatibilityApiResponse>> UpdateApplicationOneCommunicationCompatibilityAsync(string applicationReferenceId, ApplicationOneCommunicationCompatibilityRequest oneCommunicationCompatibilityRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationOneCommunicationCompatibilityApiResponse>> httpRequestHandler = new HttpRequestHandler<ApiDataResult<ApplicationOneCommunicationCompatibilityApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Uses the same path shape as the role-management call, a string reference id
                // followed by a fixed segment, but sends a PUT. "abc" gives
                // "applications/abc/OneCommunicationCompatibility", and the id is neither checked
                // nor escaped.
                ApiDataResult<ApplicationOneCommunicationCompatibilityApiResponse> response = await httpRequestHandler.PutAsync(ApiAddressSuffix + string.Format("applications/{0}/OneCommunicationCompatibility", applicationReferenceId), oneCommunicationCompatibilityRequest).ConfigureAwait(false);
                return response;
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
        /// Setup DRATAVO One Communication 
        /// </summary>
        /// <returns>ApiDataResult<ApplicationOneCommunicationApiResponse></returns>
        public async Task<ApiDataResult<ApplicationOneCommunicationApiResponse>> SetupDratavoOneCommunicationAsync(ApplicationOneCommunicationRequest oneCommunicationRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationOneCommunicationApiResponse>> httpRequestHandler = new HttpRequestHandler<ApiDataResult<ApplicationOneCommunicationApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // POSTs the request to a fixed path with no id segment. oneCommunicationRequest is
                // not checked for null before it is sent.
                ApiDataResult<ApplicationOneCommunicationApiResponse> response = await httpRequestHandler.PostAsync(ApiAddressSuffix + "applications/DratavoOneCommunication", oneCommunicationRequest).ConfigureAwait(false);
                return response;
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
        /// Update application details in identity provider
        /// </summary>
        /// <param name="samlMetadataExchangeBaseRequest"></param>
        /// <returns>ApiDataResult<SamlMetadataExchangeApiResponseV2></returns>
        public async Task<ApiDataResult<SamlMetadataExchangeApiResponseV2>> UpdateSamlApplicationToIdentityProviderAsync(SamlMetadataExchangeBaseRequest samlMetadataExchangeBaseRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<SamlMetadataExchangeApiResponseV2>> APIHandler = new HttpRequestHandler<ApiDataResult<SamlMetadataExchangeApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Sends a PUT to the same "applications/saml" path that the first
                // AddSamlApplicationToIdentityProviderAsync overload POSTs to. The verb separates
                // create from update, and the response type differs as well.
                ApiDataResult<SamlMetadataExchangeApiResponseV2> response = await APIHandler.PutAsync(ApiAddressSuffix + "applications/saml", samlMetadataExchangeBaseRequest).ConfigureAwait(false);
                return response;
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
        /// Assign default roles to user
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="applicationId"></param>
        /// <returns>ApiDataResult<UserRolesApiResponseV2></returns>
        public async Task<ApiDataResult<UserRolesApiResponseV2>> AssignDefaultRolesToUserAsync(int userId, int applicationId)
        {
            try
            {
                // Both ids must be at least 1, and userId is checked first. With a userId of 0 and
                // an applicationId of 0, the exception names userId.
                if (userId < 1)
                {
                    throw new ArgumentNullException(nameof(userId));
                }

                if (applicationId < 1)
                {
                    throw new ArgumentNullException(nameof(applicationId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;

                HttpRequestHandler<ApiDataResult<UserRolesApiResponseV2>> APIHandler = new HttpRequestHandler<ApiDataResult<UserRolesApiResponseV2>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // applicationId appears both in the path and, as its decimal string, as the POST
                // body. A userId of 12 and an applicationId of 7 give
                // "users/12/Application/7/AssignRoles" with the body "7". This await has no
                // ConfigureAwait(false).
                ApiDataResult<UserRolesApiResponseV2> response = await APIHandler.PostAsync(ApiAddressSuffix + string.Format("users/{0}/Application/{1}/AssignRoles", userId, applicationId), applicationId.ToString());
                return response;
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
        ///  register tenant specific logout url
        /// </summary>
        /// <param name="applicationReferenceId"></param>
        /// <param name="updateLogoutUrlRequest"></param>
        /// <returns>ApiDataResult<UpdateUrlResponse></returns>
        public async Task<ApiDataResult<UpdateUrlResponse>> UpdateTenantSpecificLogoutEndpoint(string applicationReferenceId, UpdateUrlRequest updateLogoutUrlRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<UpdateUrlResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<UpdateUrlResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Sends a PATCH to "applications/{ref}/saml". The reference id is not checked, so
                // a null id gives "applications//saml".
                ApiDataResult<UpdateUrlResponse> response = await APIHandler.PatchAsync(ApiAddressSuffix + string.Format("applications/{0}/saml", applicationReferenceId), updateLogoutUrlRequest).ConfigureAwait(false);
                return response;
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
        /// Get streaming metadata.
        /// </summary>
        /// <returns></returns>
        public async Task<ApiDataResult<Model.Streaming.StreamingMetadata>> GetStreamingMetadata()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<Model.Streaming.StreamingMetadata>> apiHandler = new HttpRequestHandler<ApiDataResult<Model.Streaming.StreamingMetadata>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // The result type is qualified as Model.Streaming because that namespace is not
                // among the file's using directives. The GET goes to "streaming/metadata" and
                // takes no input.
                ApiDataResult<Model.Streaming.StreamingMetadata> response = await apiHandler.GetAsync(ApiAddressSuffix + "streaming/metadata").ConfigureAwait(false);
                return response;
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
        /// Gets line manager details of user
        /// </summary>
        /// <param name="userReferenceId"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<UserManagerModel>> GetUserManagerAsync(string userReferenceId)
        {
            try
            {
                // IsNullOrEmpty rejects null and "". A whitespace id such as " " still passes and
                // is inserted into "users/{0}/manager" without escaping.
                if (string.IsNullOrEmpty(userReferenceId))
                {
                    throw new ArgumentNullException(nameof(userReferenceId));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<UserManagerModel>> APIHandler = new HttpRequestHandler<ApiDataResult<UserManagerModel>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                ApiDataResult<UserManagerModel> response = await APIHandler.GetAsync(ApiAddressSuffix + string.Format("users/{0}/manager", userReferenceId)).ConfigureAwait(false);
                return response;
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
        /// Syncs the Compliance status of devices
        /// </summary>       
        /// <param name="deviceComplianceStatusRequest"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<ApiResponse>> SyncDevicesCompliance(Model.Comm.DeviceComplianceStatusRequest deviceComplianceStatusRequest)
        {
            try
            {
                // A null request, a null status list and an empty status list are all reported the
                // same way, as ArgumentNullException naming the request parameter. No subscription
                // has been made yet when this throws.
                if (deviceComplianceStatusRequest == null || deviceComplianceStatusRequest.DeviceComplianceStatuses == null || !deviceComplianceStatusRequest.DeviceComplianceStatuses.Any())
                {
                    throw new ArgumentNullException(nameof(deviceComplianceStatusRequest));
                }

                // Counts device ids across all statuses and treats a null DeviceIds as zero. For
                // example, statuses holding 4 ids, null and 3 ids give a total of 7.
                var totalDeviceIds = deviceComplianceStatusRequest.DeviceComplianceStatuses.Sum(d => d.DeviceIds?.Count ?? 0);
                // RequestBatchSize comes from the base class. A total equal to it still passes;
                // only a larger total is rejected, and this check runs before anything is
                // subscribed or sent. Callers with more ids must split them across several
                // requests.
                if (totalDeviceIds > RequestBatchSize)
                {
                    // The exception carries the parameter name, the actual total and a message
                    // quoting the limit, so the caller can see how far over the batch is.
                    throw new ArgumentOutOfRangeException($"{nameof(deviceComplianceStatusRequest.DeviceComplianceStatuses)}", totalDeviceIds, $"Number of device IDs received exceeds the permitted batch size ({RequestBatchSize}).");
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<ApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                
                // The whole request, with all statuses together, goes out as a single POST to
                // "device/complianceStatus".
                ApiDataResult<ApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + "device/complianceStatus", deviceComplianceStatusRequest).ConfigureAwait(false);
                
                return response;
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
        /// Gets Saml attributes used in identity
        /// </summary>
        /// <returns></returns>
        public async Task<ApiDataResult<SystemAttributesResponse[]>> GetSystemAttributesInfoAsync()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<SystemAttributesResponse[]>> apiHandler = new HttpRequestHandler<ApiDataResult<SystemAttributesResponse[]>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // The result is typed as an array rather than a List, unlike the other
                // collection-returning calls here. The GET goes to "systeminfo/attributes" with no
                // arguments.
                ApiDataResult<SystemAttributesResponse[]> response = await apiHandler.GetAsync(ApiAddressSuffix + "systeminfo/attributes").ConfigureAwait(false);
                return response;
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
        /// This API is used to fetch user details for the provided identifiers.
        /// </summary>
        /// <param name="userIdentifierRequest"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<User>> GetUserDetailsByIdentifier(UserIdentifierRequest userIdentifierRequest)
        {
            try
            {
                // Only a null request is rejected; the identifiers inside it are not inspected.
                if (userIdentifierRequest == null)
                {
                    throw new ArgumentNullException(nameof(userIdentifierRequest));
                }

                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<User>> APIHandler = new HttpRequestHandler<ApiDataResult<User>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Uses POST rather than GET for this read, carrying the identifiers in the body to
                // "users/GetUserDetailsByIdentifier". The result is a single User, the same type
                // GetUserByIdAsync returns.
                ApiDataResult<User> response = await APIHandler.PostAsync(ApiAddressSuffix + "users/GetUserDetailsByIdentifier", userIdentifierRequest).ConfigureAwait(false);
                return response;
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
        /// Demand-based dynamic registration of client credentials in IDP
        /// </summary>
        /// <returns>DynamicClientRegistrationResponse</returns>
        public async Task<ApiDataResult<DynamicClientRegistrationResponse>> DynamicClientRegistration()
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<DynamicClientRegistrationResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<DynamicClientRegistrationResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Registration is triggered by a GET with no body on
                // "applications/registerClient". Apart from the connection state and token,
                // nothing from the caller shapes the request.
                ApiDataResult<DynamicClientRegistrationResponse> response = await APIHandler.GetAsync(ApiAddressSuffix + "applications/registerClient").ConfigureAwait(false);
                return response;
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
        /// Assign selected app to user list
        /// </summary>
        /// <param name="applicationAssignmentRequest"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<ApplicationAssignmentApiResponse>> AssignApplicationToUsersAsync(ApplicationAssignmentRequest applicationAssignmentRequest)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<ApplicationAssignmentApiResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<ApplicationAssignmentApiResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Every user in the request is assigned in one POST to "applications/assign". No
                // null or size check runs here, unlike the batch limit in SyncDevicesCompliance.
                ApiDataResult<ApplicationAssignmentApiResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + "applications/assign", applicationAssignmentRequest).ConfigureAwait(false);
                return response;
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
        /// Demand-based dynamic registration of client credentials in IDP for Mobile SDK
        /// </summary>
        /// <param name="oidcAppdate"></param>
        /// <returns></returns>
        public async Task<ApiDataResult<DynamicOidcClientRegistrationResponse>> RegisterMobileClient(OIDCApplicationModel oidcAppdate)
        {
            try
            {
                accessTokenRefreshHandler.OnTokenExpired += AccessTokenRefreshHandler_OnTokenExpired;
                HttpRequestHandler<ApiDataResult<DynamicOidcClientRegistrationResponse>> APIHandler = new HttpRequestHandler<ApiDataResult<DynamicOidcClientRegistrationResponse>>(ServiceBaseAddress, ApplicationBaseUrlSuffix, accessTokenRefreshHandler, Token, "1.0");
                // Posts the caller's OIDC application model to
                // "applications/registerMobileClient". Unlike DynamicClientRegistration, the
                // caller supplies the registration data in the body, and that model is not checked
                // for null.
                ApiDataResult<DynamicOidcClientRegistrationResponse> response = await APIHandler.PostAsync(ApiAddressSuffix + "applications/registerMobileClient", oidcAppdate).ConfigureAwait(false);
                return response;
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
