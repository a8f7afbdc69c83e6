using System;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Identity.Resources.Configuration;
using Dratavo.Identity.Resources.Contracts;
using Dratavo.Identity.Resources.Contracts.V1;
using Dratavo.Identity.Resources.Contracts.V2;
using Dratavo.Identity.Resources.Implementation.V1;
using AuthResourceManagerV1 = Dratavo.Identity.Resources.Implementation.V1.AuthorizationServerResourceManager;
using AuthResourceManagerV2 = Dratavo.Identity.Resources.Implementation.V2.AuthorizationServerResourceManager;

namespace Dratavo.Identity.Resources.Implementation;

/// <summary>
/// Provides implementation for <see cref="IAuthorizationServerResourceManagerBuilder"/>.
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class AuthorizationServerResourceManagerBuilder<TVersion> :
    IAuthorizationServerResourceManagerBuilder<TVersion>
    where TVersion : IBaseAuthorizationServerResourceManager

{
    /// <summary>
    /// Get the AuthorizationServerResourceManager Resource With Client Credentials flow.
    /// </summary>
    /// <param name="authorityAddress">The authority address.</param>
    /// <param name="applicationBaseUrlSuffix">The application base URL suffix.</param>
    /// <param name="apiAddressSuffix">The API address suffix.</param>
    /// <param name="clientId">The client id.</param>
    /// <param name="clientSecret">The client secret.</param>
    /// <param name="clientScopes">client scopes</param>
    /// <returns>Returns client token request.</returns>
    /// <code>
    /// // An example for obtain token using client credentials flow .
    /// var  authorizationServerResourceManagerBuilder = new AuthorizationServerResourceManagerBuilder()
    ///                                          var authorizationServerResourceManager =
    ///                                          authorizationServerResourceManagerBuilder.GetAuthorizationServerReourceManagerWithClientCredentialsFlow(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret);
    /// </code>
    public TVersion GetAuthorizationServerReourceManagerWithClientCredentialsFlow(
        string authorityAddress,
        string applicationBaseUrlSuffix,
        string apiAddressSuffix,
        string clientId,
        string clientSecret,
        string clientScopes)
    {
        // TVersion must be exactly the V1 or V2 IAuthorizationServerResourceManager interface. The
        // check uses type equality, so any other implementation of
        // IBaseAuthorizationServerResourceManager reaches the throw.
        TVersion resourceManager = default;
        if (typeof(TVersion) == typeof(Dratavo.Identity.Resources.Contracts.V2.IAuthorizationServerResourceManager))
        {
            // The result is cast to TVersion through object, and the type check above is what lets
            // this cast succeed.
            resourceManager = (TVersion)(object)new AuthResourceManagerV2().GetWithClientCredentials(
                authorityAddress,
                applicationBaseUrlSuffix,
                apiAddressSuffix,
                clientId,
                clientSecret,
                clientScopes);
        }
        else if (typeof(TVersion) == typeof(Dratavo.Identity.Resources.Contracts.V1.IAuthorizationServerResourceManager))
        {
            resourceManager = (TVersion)(object)new AuthResourceManagerV1().GetWithClientCredentials(
                authorityAddress,
                applicationBaseUrlSuffix,
                apiAddressSuffix,
                clientId,
                clientSecret,
                clientScopes);
        }
        else
        {
            throw new InvalidOperationException("Implementation not found IBaseAuthorizationServerResourceManager");
        }

        return resourceManager;
    }

    /// <summary>
    /// Get the AuthorizationServerResourceManager Resource With Access Token.
    /// </summary>
    /// <param name="accessToken">The client access token.</param>
    /// <param name="authorityAddress">The authority address.</param>
    /// <param name="refreshTokenHandler">The result returned by refresh token Handler.</param>
    /// <returns>Returns client user token request.</returns>
    /// <code>
    /// // An example for obtain token using access token.
    /// var authorizationServerResourceManagerBuilder = new AuthorizationServerResourceManagerBuilder()
    ///                                          var authorizationServerResourceManager =
    ///                                          authorizationServerResourceManagerBuilder.GetAuthorizationServerReourceManagerWithAccessToken(accessToken, authorityAddress, refreshTokenHandler);
    /// </code>
    public TVersion GetAuthorizationServerReourceManagerWithAccessToken(
        string accessToken,
        string authorityAddress,
        Func<string> refreshTokenHandler)
    {
        // The V2 interface gets a V2 manager; for any other TVersion a V1 manager is built, and the
        // cast succeeds only when that result is assignable to TVersion.
        if (typeof(TVersion) == typeof(Dratavo.Identity.Resources.Contracts.V2.IAuthorizationServerResourceManager))
        {
            return (TVersion)(object)new AuthResourceManagerV2().GetWithAccessToken(
                accessToken,
                authorityAddress,
                refreshTokenHandler);
        }

        return (TVersion)(object)new AuthResourceManagerV1().GetWithAccessToken(
            accessToken,
            authorityAddress,
            refreshTokenHandler);
    }

    /// <summary>
    /// Get the AuthorizationServerResourceManager Resource With token exchange flow.
    /// </summary>
    /// <param name="authorityAddress">The authority address.</param>
    /// <param name="applicationBaseUrlSuffix">The application base URL suffix.</param>
    /// <param name="apiAddressSuffix">The API address suffix.</param>
    /// <param name="clientId">The client id.</param>
    /// <param name="clientSecret">The client secret.</param>
    /// <param name="audience">The audience(ClientID)</param>
    /// <param name="subjectToken">The subject token.</param>
    /// <returns>Returns client token request.</returns>
    /// <code>
    /// // An example for obtain token using client credentials flow .
    /// var  authorizationServerResourceManagerBuilder = new AuthorizationServerResourceManagerBuilder()
    ///                                          var authorizationServerResourceManager =
    ///                                          authorizationServerResourceManagerBuilder.GetAuthorizationServerReourceManagerWithTokenExchangeFlow(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret, audience, subjectToken);
    /// </code>
    public TVersion GetAuthorizationServerReourceManagerWithTokenExchangeFlow(
            string authorityAddress,
            string applicationBaseUrlSuffix,
            string apiAddressSuffix,
            string clientId,
            string clientSecret,
            string audience,
            string subjectToken)
    {
        TVersion resourceManager = default;
        // The version is chosen by the same exact type match as in the client credentials flow.
        if (typeof(TVersion) == typeof(Dratavo.Identity.Resources.Contracts.V2.IAuthorizationServerResourceManager))
        {
            resourceManager = (TVersion)(object)new AuthResourceManagerV2().GetWithTokenExchange(
                authorityAddress,
                applicationBaseUrlSuffix,
                apiAddressSuffix,
                clientId,
                clientSecret,
                audience,
                subjectToken);
        }
        else if (typeof(TVersion) == typeof(Dratavo.Identity.Resources.Contracts.V1.IAuthorizationServerResourceManager))
        {
            resourceManager = (TVersion)(object)new AuthResourceManagerV1().GetWithTokenExchange(
                authorityAddress,
                applicationBaseUrlSuffix,
                apiAddressSuffix,
                clientId,
                clientSecret,
                audience,
                subjectToken);
        }
        else
        {
            throw new InvalidOperationException("Implementation not found IBaseAuthorizationServerResourceManager");
        }
        return resourceManager;
    }

    /// <summary>
    /// Get the AuthorizationServerResourceManager Resource With authorization code flow.
    /// </summary>
    /// <param name="authorityAddress">The authority address.</param>
    /// <param name="applicationBaseUrlSuffix">The application base URL suffix.</param>
    /// <param name="apiAddressSuffix">The API address suffix.</param>
    /// <param name="clientId">The client id.</param>
    /// <param name="clientSecret">The client secret.</param>
    /// <param name="authorizationCode">The authorization_code</param>
    /// <param name="redirectUri">The redirect_uri.</param>
    /// <returns>Returns client token request.</returns>
    /// <code>
    /// // An example for obtain token using authorization code flow .
    /// var  authorizationServerResourceManagerBuilder = new AuthorizationServerResourceManagerBuilder()
    ///                                          var authorizationServerResourceManager =
    ///                                          authorizationServerResourceManagerBuilder.GetAuthorizationServerReourceManagerWithAuthorizationCodeFlow(authorityAddress, applicationBaseUrlSuffix, apiAddressSuffix, clientId, clientSecret, authorizationCode, redirectUri);
    /// </code>
    public TVersion GetAuthorizationServerReourceManagerWithAuthorizationCodeFlow(
                     string authorityAddress,
                     string applicationBaseUrlSuffix,
                     string apiAddressSuffix,
                     string clientId,
                     string clientSecret,
                     string authorizationCode,
                     string redirectUri)
    {
        TVersion resourceManager = default;
        // The version is chosen by the same exact type match as in the client credentials flow.
        if (typeof(TVersion) == typeof(Dratavo.Identity.Resources.Contracts.V2.IAuthorizationServerResourceManager))
        {
            resourceManager = (TVersion)(object)new AuthResourceManagerV2().GetWithAuthorizationCode(
                authorityAddress,
                applicationBaseUrlSuffix,
                apiAddressSuffix,
                clientId,
                clientSecret,
                authorizationCode,
                redirectUri);
        }
        else if (typeof(TVersion) == typeof(Dratavo.Identity.Resources.Contracts.V1.IAuthorizationServerResourceManager))
        {
            resourceManager = (TVersion)(object)new AuthResourceManagerV1().GetWithAuthorizationCode(
                authorityAddress,
                applicationBaseUrlSuffix,
                apiAddressSuffix,
                clientId,
                clientSecret,
                authorizationCode,
                redirectUri);
        }
        else
        {
            throw new InvalidOperationException("Implementation not found IBaseAuthorizationServerResourceManager");
        }
        return resourceManager;
    }

    /// <summary>
    /// Initializes a Authorization Server Resource Manager using configuration.
    /// </summary>
    /// <param name="dratavoIdentityConfig">The identity AuthorizationServerResourceManager configuration.</param>
    /// <returns>Authorization Server Resource Manager.</returns>
    /// <exception cref="ArgumentNullException">dratavoIdentityConfig</exception>
    public TVersion GetAuthorizationServerReourceManagerFromConfiguration(DratavoIdentityConfig dratavoIdentityConfig)
    {
        // Only a null configuration is rejected here, and the individual settings are passed on
        // unchecked.
        if (dratavoIdentityConfig == null)
        {
            throw new ArgumentNullException(nameof(dratavoIdentityConfig));
        }

        // A configuration always produces a manager through the client credentials flow, using the
        // configured scopes as they are.
        return GetAuthorizationServerReourceManagerWithClientCredentialsFlow(
            dratavoIdentityConfig.BaseAddress,
            dratavoIdentityConfig.ApplicationBaseUrlSuffix,
            dratavoIdentityConfig.ApiAddressSuffix,
            dratavoIdentityConfig.ClientId,
            dratavoIdentityConfig.ClientSecret,
            dratavoIdentityConfig.ClientScopes);
    }
}
