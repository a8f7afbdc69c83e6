/*
 * Declares the client for an external identity exchange. It covers initialization with an X509
 * certificate, metadata as an XmlDocument, and reading posted form data into user identity and
 * logout results. It also builds login and logout requests as strings, and handles registration,
 * metadata refetch, an asset id extension and SDK or resource client construction. Almost every
 * method takes an IdentitySettings instance.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Dratavo.Connect.ManagementServer.DataStructures.Authentication;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IIdentityClientAPI
{
    /// <summary>
    /// Initialize identity client with the certificate to secure communication.
    /// </summary>
    /// <param name="cert">Client SS Certificate.</param>
    public void Initialize(X509Certificate2 cert);

    XmlDocument GetMetadataXml();
    /// <summary>
    /// Form data arrives as key and StringValues pairs, and StringValues can hold several values
    /// for one key.
    /// </summary>
    UserIdentityInfo GetUserIdentityInfo(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings);
    /// <summary>
    /// Returns null when there is no DTO to return. extraLogging has no default.
    /// </summary>
    IdpLogoutRequestProcessedDto? ProcessLogoutRequestFromIdentity(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings, bool extraLogging);
    /// <summary>
    /// Returns a nullable string.
    /// </summary>
    string? ProcessLogoutResponseFromIdentity(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings);
    string LoginRequest(string relayState, IdentitySettings identitySettings);
    string LogoutRequest(string sessionId, string name, IdentitySettings identitySettings);
    /// <summary>
    /// Returns null when there are no settings to return. RefetchIdentityMetadata below has the
    /// same shape.
    /// </summary>
    Task<IdentitySettings?> RegisterWithIdentity(IdentitySettings identitySettings);
    Task<IdentitySettings?> RefetchIdentityMetadata(IdentitySettings identitySettings);
    Task SetSalesForceAssetIdExtension(IdentitySettings identitySettings, string salesForceAssetId);
    void ConstructIdentitySDK(IdentitySettings identitySettings);
    /// <summary>
    /// onlyForValidation defaults to false.
    /// </summary>
    void ConstructIdentityResourceClient(IdentitySettings identitySettings, bool onlyForValidation = false);
    Task EnableDynamicClientRegistration(IdentitySettings identitySettings);
}
