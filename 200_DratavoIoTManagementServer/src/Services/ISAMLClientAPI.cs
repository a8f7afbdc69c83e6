/*
 * Declares the SAML client calls that build login and logout requests and read the identity
 * provider's posted form fields into a user identity or a logout reply; each call takes the
 * IdentitySettings to use.
 */
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Microsoft.Extensions.Primitives;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ISAMLClientAPI
{
    void Initialize(string certBase64);

    /// <summary>
    /// The posted form fields arrive as a flat list of key/value pairs, so a field with several
    /// values stays grouped under one key.
    /// </summary>
    public UserIdentityInfo GetUserIdentityInfo(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings);

    public string ProcessLogoutRequestFromIdp(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings);

    public string ProcessLogoutResponseFromIdP(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings);

    public string LoginRequest(string? relayState, IdentitySettings identitySettings);

    string LogoutRequest(string? sessionIndex, string? nameId, IdentitySettings identitySettings);

    public void ConstructIdentitySDK(IdentitySettings identitySettings);
}
