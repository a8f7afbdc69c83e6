/*
 * Requests device certificates from an EJBCA server over EST and checks that its REST API can be
 * reached. The constructor builds the EST client, with a TLS handler that trusts the template's
 * root CA when one is present. Unless authentication is username/password only, it also loads the
 * client credential certificate from the template. Enrollment resolves the subject and SAN macros,
 * checks the credentials the authentication type needs, then passes a Basic header, the credential
 * certificate or both to the EST client. Revocation, CA listing and CSR-based operations are not
 * supported, and calling them throws.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.WebEntities.Certificates;
using Dratavo.Cryptography.Est;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public class EjbcaCertificationAuthorityManager : ICertificationAuthorityManager
{
    private readonly EjbcaTemplate _configuration;
    private readonly IEstClient _client;
    private readonly IEncryptionService _encryptionService;
    /// <summary>
    /// Passed to the EST client factory as its timeout value.
    /// </summary>
    private const int Timeout = 120;
    private readonly Uri _serviceUri;
    private readonly IEstClientFactory _clientFactory = new EstClientFactory();
    /// <summary>
    /// Null only when authentication is username/password only, or when the injected constructor is
    /// given no certificate.
    /// </summary>
    private X509Certificate2? _userCredentialsCertificate;
    /// <summary>
    /// Created on first use by GetHttpClient and then reused.
    /// </summary>
    private HttpClient _httpClient = null!;
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodInfo.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Appended to the service URL to build the connection-test request.
    /// </summary>
    private readonly string _statusApiPath = @"ejbca/ejbca-rest-api/v1/certificate/status";

    public EjbcaCertificationAuthorityManager(EjbcaTemplate configuration, IEncryptionService encryptionService)
    {
        _configuration = configuration;
        _serviceUri = configuration.ServiceUrl;
        // GetClientHandler runs here, so a malformed CARootCertificate makes construction fail.
        _client = _clientFactory.GetClient(configuration.ServiceUrl, configuration.Alias, Timeout, GetClientHandler());
        _encryptionService = encryptionService;
        // Both Certificate and CertificateAndUserNamePassword load the PFX from base64 and decrypt
        // its password first. A null decrypt result is treated as an empty passphrase.
        if (configuration.AuthenticationType != EjbcaAuthenticationType.UserNamePassword)
        {
            var certificateBytes = Convert.FromBase64String(configuration.AuthCredentialCertificate!);
            string passPhrase = encryptionService.Decrypt(configuration.AuthCredentialCertificatePassword!) ?? string.Empty;
            _userCredentialsCertificate = new X509Certificate2(certificateBytes, passPhrase, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        }
    }

    /// <summary>
    /// Takes an already-built EST client and credential certificate instead of creating them. The
    /// certificate is kept only when the authentication type needs one.
    /// </summary>
    public EjbcaCertificationAuthorityManager(EjbcaTemplate configuration, IEstClient estClient, X509Certificate2? credentialsCertificate, IEncryptionService encryptionService)
    {
        _configuration = configuration;
        _serviceUri = configuration.ServiceUrl;
        _client = estClient;
        _encryptionService = encryptionService;
        if (configuration.AuthenticationType != EjbcaAuthenticationType.UserNamePassword)
        {
            _userCredentialsCertificate = credentialsCertificate;
        }
    }

    public async Task<X509Certificate2> GetCertificateForDeviceAsync(IDeviceMacrosResolver macrosResolver, CertificateTemplate certificateTemplate, CancellationToken cancellationToken)
    {
        if (certificateTemplate == null)
        {
            throw new ArgumentNullException(nameof(certificateTemplate));
        }

        if (macrosResolver == null)
        {
            throw new ArgumentNullException(nameof(macrosResolver));
        }
        // The SAN is resolved only when the template has one, otherwise null is sent. The resolver
        // may already reject a leftover '%', and this method checks the subject again.
        var subjectLine = await macrosResolver.ResolveAsync(certificateTemplate.SubjectName, cancellationToken);
        var subjectAlternativeName = !string.IsNullOrEmpty(certificateTemplate.SubjectAlternativeName)
            ? await macrosResolver.ResolveAsync(certificateTemplate.SubjectAlternativeName, cancellationToken)
            : null;

        if (subjectLine.IndexOf('%') >= 0)
        {
            throw new InvalidOperationException("Cannot resolve all device/user references in the subject line.");
        }

        // Each case applies only when its credential check fails; a valid combination matches no
        // case and enrollment goes ahead.
        switch (_configuration.AuthenticationType)
        {
            case EjbcaAuthenticationType.Certificate when _userCredentialsCertificate == null:
                throw new InvalidOperationException("A client certificate is required for certificate authentication.");
            case EjbcaAuthenticationType.UserNamePassword when string.IsNullOrEmpty(_configuration.Username) || string.IsNullOrEmpty(_configuration.Password):
                throw new InvalidOperationException("Username/Password is required for basic authentication.");
            case EjbcaAuthenticationType.CertificateAndUserNamePassword when string.IsNullOrEmpty(_configuration.Username) || string.IsNullOrEmpty(_configuration.Password) || _userCredentialsCertificate == null:
                throw new InvalidOperationException("Both client certificate and Username/Password are required when certificate and basic authentication are selected.");
        }

        // Key usage comes from the template's usage flags. For example, Signing gives
        // DigitalSignature only.
        var result = await _client.Enroll((int)certificateTemplate.KeySize, subjectLine, subjectAlternativeName, certificateTemplate.CertificateUsage.ToKeyUsageFlags(), GetAuthenticationHeader(), _userCredentialsCertificate, cancellationToken);
        return result;
    }

    public X509Certificate2Collection GetCACertificates()
    {
        throw new NotSupportedException(nameof(GetCACertificates));
    }

    public SignedCms GetCertificateChainUsingBinaryCsr(byte[] pkcs10Buffer, CertificateTemplate certificateTemplate)
    {
        throw new NotSupportedException(nameof(GetCertificateChainUsingBinaryCsr));
    }

    public SignedCms GetCertificateChainUsingCsr(string csrData, CertificateTemplate certificateTemplate)
    {
        throw new NotSupportedException(nameof(GetCertificateChainUsingCsr));
    }

    public void RevokeCertificate(string target)
    {
        throw new NotSupportedException(nameof(RevokeCertificate));
    }

    public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken)
    {
        try
        {
            var client = GetHttpClient();
            // Builds the request from the service URL and the status path, using its own
            // HttpClient rather than the EST client.
            var request = new HttpRequestMessage(HttpMethod.Get, Path.Join(_serviceUri.ToString(), _statusApiPath));

            var response = await client.SendAsync(request, cancellationToken);

            // Returns true for 200 and also for 400, since either shows the endpoint answered. Any
            // other status returns false, and any exception is logged and returns false.
            return response.StatusCode == System.Net.HttpStatusCode.BadRequest || response.StatusCode == System.Net.HttpStatusCode.OK;
        }
        catch (Exception ex)
        {
            Log.Error("Error: {ExMessage}", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns null only for Certificate authentication. Both other types send Basic credentials
    /// built from the username and the decrypted password as ASCII. For example, user "a" with
    /// password "b" gives "a:b", encoded as "YTpi".
    /// </summary>
    private AuthenticationHeaderValue? GetAuthenticationHeader()
    {
        if (_configuration.AuthenticationType == EjbcaAuthenticationType.Certificate)
        {
            return null;
        }
        var decryptedPassword = _encryptionService.Decrypt(_configuration.Password!);
        return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{_configuration.Username}:{decryptedPassword}")));
    }

    public string GetThumbprint()
    {
        throw new NotImplementedException();
    }

    public string? GetPasswordChallenge()
    {
        return null;
    }

    public (int, int) GetRetryInfo()
    {
        return (0, 0);
    }

    /// <summary>
    /// The root CA is stored as a base64 certificate and loaded with an empty password.
    /// </summary>
    private X509Certificate2? getRootCACert()
    {
        if (_configuration.CARootCertificate == null)
        {
            return null;
        }

        return new X509Certificate2(Convert.FromBase64String(_configuration.CARootCertificate), string.Empty, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
    }

    /// <summary>
    /// Each call builds a new validation handler. TLS server certificates are checked by
    /// CertificateHandler, which is given the template's root CA as a trusted authority when one is
    /// configured.
    /// </summary>
    private HttpClientHandler GetClientHandler()
    {
        var handler = new CertificateHandler("EjbcaCaCertitifcateHandler");
        var rootCert = getRootCACert();
        if (rootCert != null)
        {
            handler.AddCACertificate(rootCert);
        }
        return new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = handler.VerifyCertificate
        };
    }

    /// <summary>
    /// Creates the client once and returns the same instance on later calls.
    /// </summary>
    private HttpClient GetHttpClient()
    {
        if (_httpClient != null)
            return _httpClient;

        var handler = GetClientHandler();

        _httpClient = new HttpClient(handler);

        return _httpClient;
    }
}
