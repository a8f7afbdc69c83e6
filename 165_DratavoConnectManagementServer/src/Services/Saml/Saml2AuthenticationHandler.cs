using System.Collections.Specialized;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Claims;
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.Extensions.Primitives;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;
using Saml2HttpRequest = ITfoxtec.Identity.Saml2.Http.HttpRequest;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Service-provider side of SAML 2.0 single sign-on and single logout with one identity provider.
/// </summary>
public interface ISaml2AuthenticationHandler
{
    ServiceProviderConfiguration SPConfiguration { get; }
    SsoConfiguration SsoConfiguration { get; }
    SamlMessageComponents CreateSamlRequest(SamlBindingTypes binding);
    UserIdentity GetUserIdentity(List<KeyValuePair<string, StringValues>> formData, TokenValidationParameters tokenValidationParameters);
    SamlMessageComponents CreateSamlLogoutRequest(SamlBindingTypes binding, ClaimsPrincipal principal);
    SamlLogoutRequest ReadSamlLogoutRequest(List<KeyValuePair<string, StringValues>> formData);
    SamlMessageComponents CreateSamlLogoutResponse(SamlBindingTypes binding, SamlLogoutRequest logoutRequest);
    Saml2LogoutResponse ReadSamlLogoutResponse(List<KeyValuePair<string, StringValues>> formData);
}

/// <summary>
/// Builds and reads the SAML messages through the HTTP POST binding of ITfoxtec.Identity.Saml2.
/// The session index travels in a claim named "SessionIndex" both ways.
/// </summary>
public class Saml2AuthenticationHandler(RequestContext requestContext, ServiceProviderConfiguration spConfiguration, SsoConfiguration ssoConfiguration)
    : ISaml2AuthenticationHandler
{
    private const string SessionIndexClaimType = "SessionIndex";

    public ServiceProviderConfiguration SPConfiguration { get; } = spConfiguration;

    public SsoConfiguration SsoConfiguration { get; } = ssoConfiguration;

    public SamlMessageComponents CreateSamlRequest(SamlBindingTypes binding)
    {
        var request = new Saml2AuthnRequest(CreateConfiguration())
        {
            AssertionConsumerServiceUrl = SPConfiguration.AssertionConsumerServiceUrl,
            NameIdPolicy = new NameIdPolicy { AllowCreate = true, Format = requestContext.NameIdFormat.OriginalString }
        };
        return Post(request, SPConfiguration.RelayState);
    }

    public UserIdentity GetUserIdentity(List<KeyValuePair<string, StringValues>> formData, TokenValidationParameters tokenValidationParameters)
    {
        var config = CreateConfiguration();
        // A non-null ValidAudience replaces the default audience (the SP Issuer) with this single
        // value.
        if (tokenValidationParameters.ValidAudience != null)
        {
            config.AllowedAudienceUris = [tokenValidationParameters.ValidAudience];
        }
        // A null ValidIssuer keeps the provider EntityId set by CreateConfiguration.
        config.AllowedIssuer = tokenValidationParameters.ValidIssuer ?? config.AllowedIssuer;

        var response = new Saml2AuthnResponse(config);
        var binding = new Saml2PostBinding();
        binding.ReadSamlResponse(ToHttpRequest(formData), response);
        // The status is checked after ReadSamlResponse and before Unbind, so a non-success reply
        // throws with its status code.
        if (response.Status != Saml2StatusCodes.Success)
        {
            throw new Saml2RequestException($"SAML response status is {response.Status}");
        }
        // ToHttpRequest builds a fresh request for each read of the same form data.
        binding.Unbind(ToHttpRequest(formData), response);

        var identity = response.ClaimsIdentity;
        // The session index is copied into a claim of type "SessionIndex", which
        // CreateSamlLogoutRequest reads back when logging out.
        var sessionIndex = identity.FindFirst(Saml2ClaimTypes.SessionIndex);
        if (sessionIndex != null)
        {
            identity.AddClaim(new Claim(SessionIndexClaimType, sessionIndex.Value));
        }
        return new UserIdentity(identity, binding.RelayState);
    }

    public SamlMessageComponents CreateSamlLogoutRequest(SamlBindingTypes binding, ClaimsPrincipal principal)
    {
        var request = new Saml2LogoutRequest(CreateConfiguration())
        {
            NameId = new Saml2NameIdentifier(principal.FindFirst(ClaimTypes.NameIdentifier)?.Value, requestContext.NameIdFormat),
            SessionIndex = principal.FindFirst(SessionIndexClaimType)?.Value
        };
        // A logout request carries no relay state.
        return Post(request, null);
    }

    public SamlLogoutRequest ReadSamlLogoutRequest(List<KeyValuePair<string, StringValues>> formData)
    {
        var request = new SamlLogoutRequest(CreateConfiguration(), SPConfiguration);
        var binding = new Saml2PostBinding();
        binding.Unbind(ToHttpRequest(formData), request);
        // The relay state is kept on the request so CreateSamlLogoutResponse can send it back.
        request.RelayState = binding.RelayState;
        return request;
    }

    public SamlMessageComponents CreateSamlLogoutResponse(SamlBindingTypes binding, SamlLogoutRequest logoutRequest)
    {
        // Always answers Success, with InResponseTo set to the incoming request's Id.
        var response = new Saml2LogoutResponse(CreateConfiguration())
        {
            InResponseToAsString = logoutRequest.IdAsString,
            Status = Saml2StatusCodes.Success
        };
        return Post(response, logoutRequest.RelayState);
    }

    public Saml2LogoutResponse ReadSamlLogoutResponse(List<KeyValuePair<string, StringValues>> formData)
    {
        var response = new Saml2LogoutResponse(CreateConfiguration());
        new Saml2PostBinding().Unbind(ToHttpRequest(formData), response);
        return response;
    }

    /// <summary>
    /// Builds a new configuration on every call, so the per-call changes in GetUserIdentity never
    /// reach other messages.
    /// </summary>
    private Saml2Configuration CreateConfiguration()
    {
        // Null validation certificates become an empty list.
        var config = CreateConfiguration(SPConfiguration, SsoConfiguration.SignatureValidationCertificates ?? []);
        config.SingleSignOnDestination = SsoConfiguration.SingleSignOnUrl;
        config.SingleLogoutDestination = SsoConfiguration.SingleSignoutUrl;
        config.AllowedIssuer = SsoConfiguration.EntityId;
        return config;
    }

    internal static Saml2Configuration CreateConfiguration(ServiceProviderConfiguration spConfiguration, IEnumerable<X509Certificate2> signatureValidationCertificates)
    {
        var config = new Saml2Configuration
        {
            Issuer = spConfiguration.Issuer,
            SigningCertificate = spConfiguration.SigningCertificate,
            DecryptionCertificate = spConfiguration.DecryptionCertificate,
            SignAuthnRequest = spConfiguration.SignedAuthRequest,
            // The provider's certificates are pinned from its settings, not chained to a trusted root.
            CertificateValidationMode = X509CertificateValidationMode.None,
            RevocationMode = X509RevocationMode.NoCheck,
            AllowedAudienceUris = [spConfiguration.Issuer]
        };
        // A null algorithm keeps the library's default signature algorithm.
        if (spConfiguration.SigningAlgorithm != null)
        {
            config.SignatureAlgorithm = spConfiguration.SigningAlgorithm;
        }
        config.SignatureValidationCertificates.AddRange(signatureValidationCertificates);
        return config;
    }

    private static SamlMessageComponents Post(Saml2Request message, string relayState)
    {
        var binding = new Saml2PostBinding();
        // Null or empty relay state leaves it unset on the binding.
        if (!string.IsNullOrEmpty(relayState))
        {
            binding.RelayState = relayState;
        }
        binding.Bind(message);
        return new SamlMessageComponents(binding.PostContent);
    }

    private static Saml2HttpRequest ToHttpRequest(List<KeyValuePair<string, StringValues>> formData)
    {
        var form = new NameValueCollection();
        foreach (var (key, value) in formData)
        {
            // StringValues.ToString joins several values for one key with commas. A key repeated
            // in formData is also added again, and NameValueCollection comma-joins those too.
            form.Add(key, value.ToString());
        }
        // Only Form is filled; Query stays empty because only the POST binding is used.
        return new Saml2HttpRequest { Method = "POST", Form = form, Query = new NameValueCollection() };
    }
}
