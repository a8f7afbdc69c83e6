/*
 * Contract for the client side of SAML. It is initialized from a base64 certificate string, builds
 * login and logout request strings, and reads posted form data into user identity or logout
 * results. Every request and response method takes the IdentitySettings to use, and
 * ConstructIdentitySDK builds from those settings.
 */
using Microsoft.Extensions.Primitives;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Authentication;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Code relating to the SAML Identity Provider
/// </summary>
public interface ISAMLClientAPI
{
    void Initialize(string certBase64);

    UserIdentityInfo GetUserIdentityInfo(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings);

    IdpLogoutRequestProcessedDto ProcessLogoutRequestFromIdp(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings, bool extraLogging);

    string ProcessLogoutResponseFromIdP(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings);

    string LoginRequest(string relayState, IdentitySettings identitySettings);

    string LogoutRequest(string sessionIndex, string nameId, IdentitySettings identitySettings);

    void ConstructIdentitySDK(IdentitySettings identitySettings);
}
