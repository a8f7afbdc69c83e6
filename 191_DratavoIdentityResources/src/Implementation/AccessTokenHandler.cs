using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Newtonsoft.Json;
using Dratavo.Identity.Resources.Enums;
using Dratavo.Identity.Resources.Exceptions;
using Dratavo.Identity.Resources.Extensions;
using Dratavo.Identity.Resources.InternalFlows;
using Dratavo.Identity.Resources.Model;

namespace Dratavo.Identity.Resources.Implementation;

/// <summary>
/// Provides implementation to get token from identity server.
/// </summary>
[ExcludeFromCodeCoverage]
internal class AccessTokenHandler
{
    /// <summary>
    /// Gets or sets the authority base address.
    /// </summary>
    /// <value>
    /// The authority base address.
    /// </value>
    private string AuthorityBaseAddress { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the client.
    /// </summary>
    /// <value>
    /// The identifier of the client.
    /// </value>
    private string ClientId { get; set; }

    /// <summary>
    /// Gets or sets the client's secret key value.
    /// </summary>
    /// <value>
    /// The client secret.
    /// </value>
    private string ClientSecret { get; set; }

    /// <summary>
    /// Gets or sets the client's allowed scope.
    /// </summary>
    /// <value>
    /// The client scopes.
    /// </value>
    private string ClientScopes { get; set; }

    /// <summary>
    /// Gets or sets the client's subject token.
    /// </summary>
    /// <value>
    /// The subject token.
    /// </value>
    private string SubjectToken { get; set; }

    /// <summary>
    /// Gets or sets the audience.
    /// </summary>
    /// <value>
    /// The audience address.
    /// </value>
    private string Audience { get; set; }

    /// <summary>
    /// Gets or sets the authorization code.
    /// </summary>
    /// <value>
    /// The authorization code.
    /// </value>
    private string AuthorizationCode { get; set; }

    /// <summary>
    /// Gets or sets the redirect URI.
    /// </summary>
    /// <value>
    /// The redirect URI.
    /// </value>
    private string RedirectUri { get; set; }


    /// <summary>
    /// Gets the token for client credentials flow.
    /// </summary>
    /// <param name="authorityAddress">The authority address.</param>
    /// <param name="baseUrl">The application base URL suffix.</param>
    /// <param name="clientId">The client id.</param>
    /// <param name="clientSecret">The client secret.</param>
    /// <param name="clientScopes">The client scope.</param>
    /// <returns>Token response.</returns>
    internal TokenResponse GetTokenForClientCredentials(string authorityAddress, string baseUrl, string clientId, string clientSecret, string clientScopes)
    {
        // Every flow runs this first, so the client id, secret and token endpoint are stored
        // before GenerateToken reads them from the instance.
        ValidateAndAssignBasicRequestParams(authorityAddress, baseUrl, clientId, clientSecret);
        ClientScopes = clientScopes;
        // A null or empty scope falls back to the full default list, joined with single spaces as
        // "Users.GET Users.UPDATE ... Applications.INSERT".
        if (string.IsNullOrEmpty(clientScopes))
        {
            ClientScopes = string.Join(" ",
                                                "Users.GET", "Users.UPDATE", "Users.INSERT", "Users.AssignRoles",
                                                "Roles.GET", "Roles.INSERT",
                                                "Tenant.GET", "Tenant.INSERT", "Tenant.DELETE",
                                                "Applications.GET", "Applications.INSERT");
        }

        // No grant type is passed, so GenerateToken takes its default of client credentials.
        return GenerateToken();
    }

    /// <summary>
    /// Gets the token for token exchange flow.
    /// </summary>
    /// <param name="authorityAddress">The authority address.</param>
    /// <param name="baseUrl">The application base URL suffix.</param>
    /// <param name="clientId">The client id.</param>
    /// <param name="clientSecret">The client secret.</param>
    /// <param name="audience">The audience</param>
    /// <param name="subjectToken">The subject token.</param>
    /// <returns>Token response.</returns>
    internal TokenResponse GetTokenForTokenExchange(string authorityAddress, string baseUrl, string clientId, string clientSecret, string audience, string subjectToken)
    {
        ValidateAndAssignBasicRequestParams(authorityAddress, baseUrl, clientId, clientSecret);

        // Token exchange needs both audience and subject token; an empty string is rejected the
        // same as null.
        if (string.IsNullOrEmpty(audience))
        {
            throw new ArgumentNullException(nameof(audience));
        }

        if (string.IsNullOrEmpty(subjectToken))
        {
            throw new ArgumentNullException(nameof(subjectToken));
        }

        // The request builders read these from the instance rather than from parameters, so one
        // instance should serve one token call at a time.
        Audience = audience;
        SubjectToken = subjectToken;

        return GenerateToken(OpenIdGrantTypesEnum.TOKENEXCHANGE);
    }

    /// <summary>
    /// Gets the token for authorization code flow.
    /// </summary>
    /// <param name="authorityAddress">The authority address.</param>
    /// <param name="baseUrl">The application base URL suffix.</param>
    /// <param name="clientId">The client id.</param>
    /// <param name="clientSecret">The client secret.</param>
    /// <param name="authorizationCode">The authorization_code.</param>
    /// <param name="redirectUri">The redirect_uri.</param>
    /// <returns>Token response.</returns>
    internal TokenResponse GetTokenForAuthorizationCode(string authorityAddress, string baseUrl, string clientId, string clientSecret, string authorizationCode, string redirectUri)
    {
        ValidateAndAssignBasicRequestParams(authorityAddress, baseUrl, clientId, clientSecret);

        // The authorization code flow needs both the code and the redirect URI; an empty string is
        // rejected the same as null.
        if (string.IsNullOrEmpty(authorizationCode))
        {
            throw new ArgumentNullException(nameof(authorizationCode));
        }

        if (string.IsNullOrEmpty(redirectUri))
        {
            throw new ArgumentNullException(nameof(redirectUri));
        }

        AuthorizationCode = authorizationCode;
        RedirectUri = redirectUri;

        return GenerateToken(OpenIdGrantTypesEnum.AUTHORIZATIONCODE);
    }

    /// <summary>
    /// Validate and assign the basic required auth params in all of the flows.
    /// </summary>
    /// <param name="authorityAddress">The authority address.</param>
    /// <param name="baseUrl">The application base URL suffix.</param>
    /// <param name="clientId">The client id.</param>
    /// <param name="clientSecret">The client secret.</param>
    private void ValidateAndAssignBasicRequestParams(string authorityAddress, string baseUrl, string clientId, string clientSecret)
    {
        // The authority, client id and secret are required by every flow, while baseUrl may be
        // empty.
        if (string.IsNullOrEmpty(authorityAddress))
        {
            throw new ArgumentNullException("Authority address can't be blank");
        }

        if (string.IsNullOrEmpty(clientId))
        {
            throw new ArgumentNullException("clientId can't be blank");
        }

        if (string.IsNullOrEmpty(clientSecret))
        {
            throw new ArgumentNullException("clientSecret can't be blank");
        }

        ClientId = clientId;
        ClientSecret = clientSecret;
        // The parts are joined as given, so the authority must end with its own separator. For
        // example, "A/" with "app" gives "A/app/connect/token", and with an empty baseUrl it gives
        // "A/connect/token".
        string url = string.IsNullOrEmpty(baseUrl) ? "" : baseUrl + "/";
        AuthorityBaseAddress = authorityAddress + url + "connect/token";
    }

    /// <summary>
    /// Generate the token.
    /// </summary>
    /// <returns>Token response.</returns>
    private TokenResponse GenerateToken(OpenIdGrantTypesEnum grantType = OpenIdGrantTypesEnum.CLIENTCREDENTIALS)
    {
        // Any grant type other than token exchange or authorization code builds a client
        // credentials request.
        AuthorizationRequest authorizationRequest;
        if (grantType == OpenIdGrantTypesEnum.TOKENEXCHANGE)
        {
            authorizationRequest = GetTokenExchangeAuthorizationRequest();
        }
        else if (grantType == OpenIdGrantTypesEnum.AUTHORIZATIONCODE)
        {
            authorizationRequest = GetAuthorizationCodeAuthorizationRequest();
        }
        else
        {
            authorizationRequest = GetClientCredientialsAuthorizationRequest();
        }

        // The base address is the full token endpoint, and RequestToken posts to that same
        // absolute address.
        HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(authorizationRequest.Address)
        };

        return RequestToken(client, authorizationRequest);
    }

    /// <summary>
    /// Requests the token.
    /// </summary>
    /// <param name="client">The client.</param>
    /// <param name="request">The request.</param>
    /// <returns>Token response.</returns>
    private TokenResponse RequestToken(HttpMessageInvoker client, AuthorizationRequest request)
    {
        CancellationToken cancellationToken = default;

        if (!request.Parameters.TryGetValue("client_id", out string clientId) && request.ClientId.IsExists())
        {
            throw new TokenRequestValidationException("client_id is missing");
        }

        var httpRequest = new HttpRequestMessage(HttpMethod.Post, request.Address);
        httpRequest.Headers.Accept.Clear();
        httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // Credentials are attached before the form body is encoded, so anything the helper adds to
        // request.Parameters is included in the content.
        ClientCredentialsFlowHelper.PopulateClientCredentials(request, httpRequest);
        httpRequest.Content = new FormUrlEncodedContent(request.Parameters);
        HttpResponseMessage response;
        try
        {
            // Result wraps failures in an AggregateException, which is then wrapped again, so the
            // original cause sits two levels down.
            response = client.SendAsync(httpRequest, cancellationToken).Result;
        }
        catch (System.Exception ex)
        {
            throw new TokenRequestValidationException(ex);
        }

        // The content stays null when the response has none, and null is then passed on to
        // TokenResponse or the exception.
        string responseContent = null;
        if (response.Content != null)
        {
            responseContent = response.Content.ReadAsStringAsync().Result;
        }

        // Only 200 counts as success, so other 2xx codes such as 201 fall through to the error
        // branch.
        if (response.StatusCode == HttpStatusCode.OK)
        {
            return new TokenResponse(responseContent);
        }
        else if (response.StatusCode == HttpStatusCode.ServiceUnavailable ||
            response.StatusCode == HttpStatusCode.GatewayTimeout)
        {
            // Only the delta-seconds form of Retry-After is used, and a date form or a missing
            // header gives 0. Convert.ToInt32 rounds half to even, so 90.4 s gives 90 and 91.5 s
            // gives 92.
            int retryAfter = response.Headers.RetryAfter?.Delta.HasValue == true
                                ? Convert.ToInt32(response.Headers.RetryAfter.Delta.Value.TotalSeconds)
                                : 0;
            throw new ServiceNotAvailableException("DRATAVO Identity is unavailable.", (int)response.StatusCode, retryAfter);
        }
        else
        {
            // Every other status is raised with its numeric code and the raw body, for example 400
            // with the server's error text.
            throw new TokenRequestValidationException(Convert.ToInt32(response.StatusCode), responseContent);
        }
    }

    /// <summary>
    /// Gets the client credientials authorization request.
    /// </summary>
    /// <returns>Authorization Request.</returns>
    private AuthorizationRequest GetClientCredientialsAuthorizationRequest()
    {
        var clientCredentialsTokenRequest = new ClientCredentialsTokenRequest()
        {
            Scope = this.ClientScopes,
            ClientSecret = this.ClientSecret,
            ClientId = this.ClientId
        };

        // The address is taken from AuthorityBaseAddress only when the request does not already
        // carry one.
        if (string.IsNullOrEmpty(clientCredentialsTokenRequest.Address))
        {
            clientCredentialsTokenRequest.SetAddress(AuthorityBaseAddress);
        }

        clientCredentialsTokenRequest.GrantType = "client_credentials";

        // The same default scope list is applied here, so this builder also covers an empty
        // ClientScopes.
        if (string.IsNullOrEmpty(clientCredentialsTokenRequest.Scope))
        {
            clientCredentialsTokenRequest.Scope = string.Join(" ",
                                                "Users.GET", "Users.UPDATE", "Users.INSERT", "Users.AssignRoles",
                                                "Roles.GET", "Roles.INSERT",
                                                "Tenant.GET", "Tenant.INSERT", "Tenant.DELETE",
                                                "Applications.GET", "Applications.INSERT");
        }

        // Parameters are added to the clone. grant_type is required and scope is optional.
        AuthorizationRequest clientTokenAuthorizationRequest = clientCredentialsTokenRequest.Clone();
        clientTokenAuthorizationRequest.Parameters.AddRequiredParameter("grant_type", clientCredentialsTokenRequest.GrantType);
        clientTokenAuthorizationRequest.Parameters.AddOptionalParameter("scope", clientCredentialsTokenRequest.Scope);

        return clientTokenAuthorizationRequest;
    }

    /// <summary>
    /// Gets the token exchange authorization request.
    /// </summary>
    /// <returns>Authorization Request.</returns>
    private AuthorizationRequest GetTokenExchangeAuthorizationRequest()
    {
        var tokenExchangeTokenRequest = new TokenExchangeTokenRequest()
        {
            ClientCredentialType = ClientCredentialsTypes.AuthorizationHeader,
            ClientSecret = this.ClientSecret,
            ClientId = this.ClientId,
            Audience = this.Audience,
            SubjectToken = this.SubjectToken
        };

        if (string.IsNullOrEmpty(tokenExchangeTokenRequest.Address))
        {
            tokenExchangeTokenRequest.SetAddress(AuthorityBaseAddress);
        }

        tokenExchangeTokenRequest.GrantType = "urn:ietf:params:oauth:grant-type:token-exchange";

        AuthorizationRequest tokenExchangeTokenRequestClone = tokenExchangeTokenRequest.Clone();
        // Token exchange sends the client credentials in an Authorization header in RFC 2617 basic
        // form, while the client credentials request keeps its default credential type.
        tokenExchangeTokenRequestClone.BasicAuthenticationHeaderType = BasicAuthenticationHeaderTypes.Rfc2617;
        tokenExchangeTokenRequestClone.Parameters.AddRequiredParameter("grant_type", tokenExchangeTokenRequest.GrantType);
        tokenExchangeTokenRequestClone.Parameters.AddRequiredParameter("subject_token", tokenExchangeTokenRequest.SubjectToken);
        // The subject token type is fixed to JWT, so subjectToken has to be a JWT.
        tokenExchangeTokenRequestClone.Parameters.AddRequiredParameter("subject_token_type", "urn:ietf:params:oauth:token-type:jwt");
        tokenExchangeTokenRequestClone.Parameters.AddRequiredParameter("audience", tokenExchangeTokenRequest.Audience);

        return tokenExchangeTokenRequestClone;
    }

    /// <summary>
    /// Gets the authorization code authorization request.
    /// </summary>
    /// <returns>Authorization Request.</returns>
    private AuthorizationRequest GetAuthorizationCodeAuthorizationRequest()
    {
        var authorizationCodeTokenRequest = new AuthorizationCodeTokenRequest()
        {
            ClientCredentialType = ClientCredentialsTypes.AuthorizationHeader,
            ClientSecret = this.ClientSecret,
            ClientId = this.ClientId,
            Code = this.AuthorizationCode,
            RedirectUri = this.RedirectUri,
        };

        if (string.IsNullOrEmpty(authorizationCodeTokenRequest.Address))
        {
            authorizationCodeTokenRequest.SetAddress(AuthorityBaseAddress);
        }

        authorizationCodeTokenRequest.GrantType = "authorization_code";

        AuthorizationRequest authorizationCodeTokenRequestClone = authorizationCodeTokenRequest.Clone();
        // The authorization code flow also sends the client credentials as an RFC 2617 basic
        // Authorization header.
        authorizationCodeTokenRequestClone.BasicAuthenticationHeaderType = BasicAuthenticationHeaderTypes.Rfc2617;
        authorizationCodeTokenRequestClone.Parameters.AddRequiredParameter("grant_type", authorizationCodeTokenRequest.GrantType);
        authorizationCodeTokenRequestClone.Parameters.AddRequiredParameter("code", authorizationCodeTokenRequest.Code);
        authorizationCodeTokenRequestClone.Parameters.AddRequiredParameter("redirect_uri", authorizationCodeTokenRequest.RedirectUri);

        return authorizationCodeTokenRequestClone;
    }
}
