using System.Collections.Specialized;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ITfoxtec.Identity.Saml2;
using Microsoft.Extensions.Primitives;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// SAML bindings the handler offers for the messages it creates.
/// </summary>
public enum SamlBindingTypes
{
    HttpPost
}

/// <summary>
/// Name-ID format asked for in the requests this service provider sends.
/// </summary>
public class RequestContext(Uri nameIdFormat)
{
    public Uri NameIdFormat { get; } = nameIdFormat;
}

/// <summary>
/// This server's side of the SAML exchange: its entity id, where assertions are posted back, and
/// the certificate that signs requests and decrypts assertions.
/// </summary>
public class ServiceProviderConfiguration(string issuer, Uri assertionConsumerServiceUrl)
{
    public string Issuer { get; } = issuer;
    public Uri AssertionConsumerServiceUrl { get; } = assertionConsumerServiceUrl;
    public X509Certificate2 DecryptionCertificate { get; set; }
    public bool SignedAuthRequest { get; set; }
    public X509Certificate2 SigningCertificate { get; set; }
    public string SigningAlgorithm { get; set; }
    public string RelayState { get; set; }
}

/// <summary>
/// The identity provider's side: its sign-on and sign-out URLs, entity id and signing certificates.
/// </summary>
public class SsoConfiguration(Uri singleSignOnUrl, string entityId)
{
    public Uri SingleSignOnUrl { get; } = singleSignOnUrl;
    public string EntityId { get; } = entityId;
    public Uri SingleSignoutUrl { get; set; }
    public X509Certificate2[] SignatureValidationCertificates { get; set; }
}

/// <summary>
/// A SAML message ready to send; Data is the self-posting HTML page of the HTTP POST binding.
/// </summary>
public class SamlMessageComponents(string data)
{
    public string Data { get; } = data;
}

/// <summary>
/// The identity read from a validated SAML login response, with the relay state it carried.
/// </summary>
public class UserIdentity(ClaimsIdentity identity, string relayState)
{
    public ClaimsIdentity Identity { get; } = identity;
    public string RelayState { get; } = relayState;
}

/// <summary>
/// A sign-out request received from the identity provider, with the relay state to send back.
/// </summary>
public class SamlLogoutRequest(Saml2Configuration config, ServiceProviderConfiguration spConfig) : Saml2LogoutRequest(config)
{
    public ServiceProviderConfiguration SPConfig { get; } = spConfig;
    public string RelayState { get; set; }
}

/// <summary>
/// A SAML login response read from its XML; the constructor checks its signature against the
/// identity provider's certificates and fails on an invalid response.
/// </summary>
public class Saml2AuthenticationResponse : Saml2AuthnResponse
{
    public Saml2AuthenticationResponse(string xml, List<X509Certificate2> signatureValidationCertificates, ServiceProviderConfiguration spConfiguration)
        : base(Saml2AuthenticationHandler.CreateConfiguration(spConfiguration, signatureValidationCertificates))
    {
        SignatureValidationCertificates = signatureValidationCertificates;
        // As the package's bindings do: the configured lists, else the configured algorithm alone.
        SignatureValidationAlgorithms = Config.SignatureValidationAlgorithms.Count > 0 ? Config.SignatureValidationAlgorithms : [Config.SignatureAlgorithm];
        XmlCanonicalizationValidationMethods = Config.XmlCanonicalizationValidationMethods.Count > 0 ? Config.XmlCanonicalizationValidationMethods : [Config.XmlCanonicalizationMethod];
        // Replay detection is off: the same response was already accepted by GetUserIdentity.
        Read(xml, true, false);
    }
}

public static class SamlFormDataExtensions
{
    /// <summary>
    /// The posted form as a NameValueCollection, or null when it holds no SAMLResponse field.
    /// </summary>
    public static NameValueCollection ExrtactSamlResponseToNameValueCollection(this List<KeyValuePair<string, StringValues>> formData)
    {
        if (!formData.Any(x => x.Key == "SAMLResponse"))
        {
            return null;
        }

        var collection = new NameValueCollection();
        foreach (var (key, value) in formData)
        {
            collection.Add(key, value.ToString());
        }
        return collection;
    }

    /// <summary>
    /// The XML of the base64-encoded message posted in the given form field.
    /// </summary>
    public static string Unbind(this Saml2PostBinding binding, NameValueCollection form, string messageName)
    {
        var encoded = form[messageName] ?? throw new Saml2BindingException($"HTTP Form does not contain {messageName}");
        return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
    }
}
