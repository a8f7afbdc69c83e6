using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Primitives;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Authentication;


namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Define the SAMLClientAPI that share common identity code makes sense for MS
/// </summary>
public class SAMLClientAPI : ISAMLClientAPI
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Passed by ref to every delegate call so the delegate can assign it. The handler state
    /// persists across calls on this instance.
    /// </summary>
    private ISaml2AuthenticationHandler saml2AuthenticationHandler;
    private X509Certificate2 certificate;
    private readonly SamlIdpDelegate samlIdpDelegate;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="msUrlService">Ms URL service to get Ms FQDN</param>
    public SAMLClientAPI(IMsUrlService msUrlService)
    {
        // The delegate reads the FQDN from msUrlService.
        samlIdpDelegate = new SamlIdpDelegate(msUrlService);
    }

    /// <summary>
    /// Initialize server certificate from db with MS
    /// </summary>
    /// <param name="certificateBase64">base64 format certificate from database</param>
    public void Initialize(string certificateBase64)
    {
        // Must run before any other call, since every call passes this certificate. Invalid base64
        // throws FormatException.
        certificate = new X509Certificate2(Convert.FromBase64String(certificateBase64));
    }

    /// <summary>
    /// Return the UserIdentityInfo
    /// </summary>
    /// <param name="formData">The http response form data which performs self data validation according to identitySettings</param>
    /// <param name="identitySettings">The identity setting from db</param>
    /// <returns>UserIdentityInfo which contains idp information as well as the user id which may map to an existing connect account</returns>
    public UserIdentityInfo GetUserIdentityInfo(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings)
    {
        // Relies on the delegate returning info with a non-null securityUser.
        var info = samlIdpDelegate.GetUserIdentityInfo(ref saml2AuthenticationHandler, formData, SamlIdpDelegate.CONNECTENTITYID, identitySettings, certificate);

        // Always override any source from the IdP, since the Source is meant to represent the source/the FROM, not the IdP id
        info.securityUser.Source = IDPSource.Saml.ToString();

        return info;
    }

    /// <summary>
    /// Parse the logout request from idp
    /// </summary>
    /// <param name="formData">The http response form data</param>
    /// <param name="identitySettings">the identity setting from db</param>
    /// <param name="extraLogging">Log Redirect URI + base64 encoded SAML Request</param>
    /// <returns>IdpLogoutRequestProcessedDto which contains the sessionIds of Logout RelatesTo headers that match CN with MS's to remove, as well as the clientId and user at logout time </returns>
    public IdpLogoutRequestProcessedDto ProcessLogoutRequestFromIdp(List<KeyValuePair<string, StringValues>> formData,
        IdentitySettings identitySettings, bool extraLogging)
    {
        // Uses the same handler, certificate and entity id as the login path.
        var info = samlIdpDelegate.ProcessLogoutRequestFromIdp(ref saml2AuthenticationHandler, formData, identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID, extraLogging);

        return info;
    }

    /// <summary>
    /// Process the logout response from the idp and return the sessionId of Logout request
    /// </summary>
    /// <param name="formData">The http response form data which performs self data validation according to identitySettings</param>
    /// <param name="identitySettings">The identity setting from db</param>
    /// <returns>sessionId</returns>
    public string ProcessLogoutResponseFromIdP(List<KeyValuePair<string, StringValues>> formData, IdentitySettings identitySettings)
    {
        var info = samlIdpDelegate.ProcessLogoutResponseFromIdp(ref saml2AuthenticationHandler, formData, identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID);

        return info;
    }

    /// <summary>
    /// Generate the login request in form data format
    /// </summary>
    /// <param name="relayState">In practice we use the original url by server to sign up the request, so server can safely redirect the user to the original url in needed</param>
    /// <param name="identitySettings">The identity setting from db</param>
    /// <returns>form data string</returns>
    public string LoginRequest(string relayState, IdentitySettings identitySettings)
    {
        var responseValue =
            samlIdpDelegate.LoginRequest(ref saml2AuthenticationHandler, relayState, identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID);
        return responseValue;
    }

    /// <summary>
    /// Generate the logout request in form data respresentation
    /// </summary>
    /// <param name="sessionIndex">the session index of the sign in</param>
    /// <param name="nameId">the target client id</param>
    /// <param name="identitySettings">The identity setting from db</param>
    /// <returns>form data string</returns>
    public string LogoutRequest(string sessionIndex, string nameId, IdentitySettings identitySettings)
    {
        var responseValue = samlIdpDelegate.LogoutRequest(ref saml2AuthenticationHandler, sessionIndex, nameId, identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID);

        return responseValue;
    }

    /// <summary>
    /// Construct the identity SDK instance
    /// </summary>
    /// <param name="identitySettings">The identity setting from db</param>
    public void ConstructIdentitySDK(IdentitySettings identitySettings)
    {
        // Replaces the handler; all later calls on this instance use the new one.
        saml2AuthenticationHandler = samlIdpDelegate.ConstructIdentitySDK(identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID);
    }
}
