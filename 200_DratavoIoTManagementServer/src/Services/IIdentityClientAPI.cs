using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.Services.OAuthHelpers;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// Interface for Identity client API.
    /// </summary>
    public interface IIdentityClientAPI
    {
        /// <summary>
        /// Initialize the client with the given certificate.
        /// </summary>
        /// <param name="cert"></param>
        void Initialize(X509Certificate2 cert);

        /// <summary>
        /// Identity client API to get metadata xml.
        /// </summary>
        /// <returns></returns>
        XmlDocument GetMetadataXml();

        /// <summary>
        /// Identity client API to get user identity info.
        /// </summary>
        /// <param name="formData"></param>
        /// <param name="identitySettings"></param>
        /// <returns></returns>
        UserIdentityInfo GetUserIdentityInfo(List<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> formData, IdentitySettings identitySettings);

        /// <summary>
        /// Identity client API to process the logout request from Identity provider.
        /// </summary>
        /// <param name="formData"></param>
        string ProcessLogoutRequestFromIdentity(List<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> formData, IdentitySettings identitySettings);

        /// <summary>
        /// Identity client API to process the logout response from Identity provider.
        /// </summary>
        /// <param name="formData"></param>
        /// <param name="identitySettings"></param>
        /// <returns></returns>
        string ProcessLogoutResponseFromIdentity(List<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> formData, IdentitySettings identitySettings);

        /// <summary>
        /// Identity client API to get the login request.
        /// </summary>
        /// <param name="relayState"></param>
        /// <param name="identitySettings"></param>
        /// <returns></returns>
        string LoginRequest(string relayState, IdentitySettings identitySettings);

        /// <summary>
        /// Identity client API logout request
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="name"></param>
        /// <param name="identitySettings"></param>
        /// <returns></returns>
        string LogoutRequest(string sessionId, string name, IdentitySettings identitySettings);

        /// <summary>
        /// Identity client API to register with identity.
        /// </summary>
        /// <param name="identitySettings"></param>
        /// <returns></returns>
        Task<IdentitySettings> RegisterWithIdentity(IdentitySettings identitySettings);
        
        /// <summary>
        /// Identity client API to refetch identity metadata.
        /// </summary>
        /// <param name="identitySettings"></param>
        /// <returns></returns>
        Task<IdentitySettings> RefetchIdentityMetadata(IdentitySettings identitySettings);

        /// <summary>
        /// Identity client API to set the SalesForce asset ID extension.
        /// </summary>
        /// <param name="identitySettings"></param>
        /// <param name="salesForceAssetId"></param>
        /// <returns></returns>
        Task SetSalesForceAssetIdExtension(IdentitySettings identitySettings, string salesForceAssetId);

        /// <summary>
        /// Identity client API to construct the client.
        /// </summary>
        /// <param name="identitySettings"></param>
        void ConstructIdentitySDK(IdentitySettings identitySettings);

        /// <summary>
        /// Builds the resource client from the given settings; onlyForValidation defaults to false,
        /// so callers that only check the settings must pass true.
        /// </summary>
        void ConstructIdentityResourceClient(IdentitySettings identitySettings, bool onlyForValidation = false);

        /// <summary>
        /// Turns on dynamic client registration for the identity server described by the settings;
        /// completes asynchronously.
        /// </summary>
        Task EnableDynamicClientRegistration(IdentitySettings identitySettings);
    }
}
