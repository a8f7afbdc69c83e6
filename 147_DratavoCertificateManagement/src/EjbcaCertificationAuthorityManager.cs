/*
 * Enrolls certificates through an EST service: it fills the subject from a template, checks that
 * the credentials the configured authentication type demands are present, and hands everything to
 * an injected EST client. Enrollment and CA certificate retrieval both block on the client's
 * asynchronous calls. The CSR-based, revocation and credential-hash overloads throw
 * NotSupportedException, and both SCEP queries return null. TestConnection bypasses the EST client
 * and sends a plain HTTP GET to a status path under the configured service URL.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Dratavo.CertificateManagement.Model;
using Dratavo.Cryptography.Est;
using Dratavo.Utilities.Extensions;

namespace Dratavo.CertificateManagement;

/// <summary>
///     Provides an implementation of certification authority manager to interact with an <a href="https://www.primekey.com/products/ejbca-enterprise/">EJBCA</a> based PKI service.
/// </summary>
public sealed class EjbcaCertificationAuthorityManager : ICertificationAuthorityManager
{
    /// <summary>
    /// Relative path resolved against ServiceUrl; under standard URI resolution, a ServiceUrl
    /// without a trailing slash loses its last segment before this path is appended.
    /// </summary>
    private const string? StatusApiPath = "ejbca/ejbca-rest-api/v1/certificate/status";
    private readonly EstConfiguration _configuration;
    private readonly IEstClient _client;
    /// <summary>
    /// May stay null; it is only required when the authentication type asks for a client
    /// certificate.
    /// </summary>
    private X509Certificate2? _userCredentialsCertificate;

    /// <summary>
    /// Initializes a new instance of the <see cref="EjbcaCertificationAuthorityManager"/> class with the EST configuration object and X509 certificate.
    /// </summary>
    /// <param name="configuration">The <see cref="EstConfiguration"/> object containing the configuration parameters.</param>
    /// <param name="userCredentialsCertificate">The <see cref="X509Certificate2"/> object containing the client certificate.</param>
    [global::System.CLSCompliant(false)]
    public EjbcaCertificationAuthorityManager(EstConfiguration configuration, X509Certificate2? userCredentialsCertificate, IEstClient estClient)
    {
        _configuration = configuration;
        _userCredentialsCertificate = userCredentialsCertificate;
        _client = estClient;
    }

    /// <inheritdoc />
    public X509Certificate2? GetCertificate(CertificateTemplate certificateTemplate, IDictionary<string, string> subjectParameters, string userCertificateCredentialHash, string requestMessage)
    {
        // Only the overloads without a credential hash are supported by this manager.
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    public SignedCms? GetCertificateChainUsingBinaryCsr(byte[] pkcs10Buffer, CertificateTemplate certificateTemplate, string userCertificateCredentialHash)
    {
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    public bool TestConnection(string userCertificateCredentialHash)
    {
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    public SignedCms GetCertificateChainUsingCsr(string csrData, CertificateTemplate certificateTemplate, string userCertificateCredentialHash)
    {
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    public X509Certificate2 GetCertificate(CertificateTemplate certificateTemplate, IDictionary<string, string> subjectParameters)
    {
        if (certificateTemplate == null)
        {
            throw new ArgumentNullException(nameof(certificateTemplate));
        }

        if (subjectParameters == null)
        {
            throw new ArgumentNullException(nameof(subjectParameters));
        }

        // ReplaceParameters fills the subject template from subjectParameters; any '%' left in the
        // result is taken as an unresolved reference and rejected below.
        var subjectDistinguishedName = certificateTemplate.SubjectTemplate.ReplaceParameters(subjectParameters);
        // A null or empty alternative template yields a null subject alternative name, which is
        // passed to the client as is.
        var subjectAlternativeName = string.IsNullOrEmpty(certificateTemplate.AlternativeSubjectTemplate) ? null : certificateTemplate.AlternativeSubjectTemplate.ReplaceParameters(subjectParameters);
        if (subjectDistinguishedName.IndexOf('%') >= 0)
        {
            throw new InvalidOperationException("Cannot resolve all device/user references in the subject line.");
        }

        // Credentials are checked before any network call; an authentication type outside these
        // three cases skips the checks.
        switch (_configuration.AuthenticationType)
        {
            case EjbcaRaAuthenticationType.Certificate:
                if (_userCredentialsCertificate is null)
                {
                    throw new InvalidOperationException("A client certificate is required for certificate authentication.");
                }
                break;
            case EjbcaRaAuthenticationType.Basic:
                // The implicit Password-to-string conversion returns null for a null Password, so
                // a missing password fails this check just as an empty one does.
                if (string.IsNullOrEmpty(_configuration.UserName)  || string.IsNullOrEmpty(_configuration.Password!))
                {
                    throw new InvalidOperationException("Username/Password is required for basic authentication.");
                }
                break;
            case EjbcaRaAuthenticationType.CertificateAndBasic:
                if (string.IsNullOrEmpty(_configuration.UserName) || string.IsNullOrEmpty(_configuration.Password!) || _userCredentialsCertificate is null)
                {
                    throw new InvalidOperationException("Both client certificate and Username/Password are required when certificate and basic authentication are selected.");
                }
                break;
        }
        // The Basic header is built and sent for every authentication type;
        // GetAwaiter().GetResult() blocks until enrollment ends and rethrows the client's
        // exception without wrapping it.
        return _client.Enroll(certificateTemplate.KeySize, subjectDistinguishedName, subjectAlternativeName, certificateTemplate.CertificateUsage, GetAuthenticationHeader(), _userCredentialsCertificate, CancellationToken.None).GetAwaiter().GetResult();
    }

    /// <inheritdoc />
    public X509Certificate2Collection GetCACertificates()
    {
        return _client.GetCACertificates().GetAwaiter().GetResult();
    }

    public SignedCms? GetCertificateChainUsingBinaryCsr(byte[] pkcs10Buffer, CertificateTemplate certificateTemplate)
    {
        throw new NotSupportedException("GetCertificateChainUsingBinaryCsr");
    }

    public SignedCms? GetCertificateChainUsingCsr(string csrData, CertificateTemplate certificateTemplate)
    {
        throw new NotSupportedException("GetCertificateChainUsingCsr");
    }

    public void RevokeCertificate(string target)
    {
        throw new NotSupportedException("RevokeCertificate");
    }

    public bool TestConnection()
    {
        // A fresh HttpClient carrying neither the client certificate nor the Basic header, so only
        // reachability and the status response are tested.
        using var h = new HttpClient();
        h.BaseAddress = _configuration.ServiceUrl;
        // .Result blocks, and a transport failure such as an unreachable host surfaces as
        // AggregateException rather than a false result.
        using var httpResponseMessage = h.GetAsync(StatusApiPath).Result;
        // Any 2xx status counts as success.
        return httpResponseMessage.IsSuccessStatusCode;
    }

    public string? GetScepPasswordChallenge()
    {
        return null;
    }

    public string? GetScepFingerprint()
    {
        return null;
    }

    AuthenticationHeaderValue GetAuthenticationHeader()
    {
        // Username and password are joined with a colon, ASCII-encoded and Base64-encoded as the
        // Basic scheme requires; e.g. "a" and "b" give "a:b", encoded as "YTpi".
        return new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(Encoding.ASCII.GetBytes($"{_configuration.UserName}:{_configuration.Password}")));
    }
}
