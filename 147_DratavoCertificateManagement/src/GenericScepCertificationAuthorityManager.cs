using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Dratavo.CertificateManagement.Model;
using Dratavo.Cryptography.Scep;
using Dratavo.Utilities.Extensions;

namespace Dratavo.CertificateManagement;

/// <summary>
///     Requests certificates from a generic SCEP service for one profile; CSR signing and revocation are not supported.
/// </summary>
public sealed class GenericScepCertificationAuthorityManager : ICertificationAuthorityManager
{
    private readonly string _profile;
    private readonly GenericScepConfiguration _configuration;

    public GenericScepCertificationAuthorityManager(string profile, GenericScepConfiguration configuration)
    {
        _profile = profile;
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public X509Certificate2 GetCertificate(CertificateTemplate certificateTemplate, IDictionary<string, string?> subjectParameters)
    {
        if (certificateTemplate == null)
        {
            throw new ArgumentNullException(nameof(certificateTemplate));
        }

        var subject = certificateTemplate.SubjectTemplate.ReplaceParameters(subjectParameters);
        var alternativeSubject = string.IsNullOrEmpty(certificateTemplate.AlternativeSubjectTemplate)
            ? null
            : certificateTemplate.AlternativeSubjectTemplate.ReplaceParameters(subjectParameters);
        // A '%' left after substitution is an unresolved device or user reference.
        if (subject.Contains('%') || alternativeSubject?.Contains('%') == true)
        {
            throw new InvalidOperationException("Cannot resolve all device/user references in the subject line.");
        }

        var usage = certificateTemplate.CertificateUsage;
        return CreateClient().GetCertificateAsync(
            _profile,
            subject,
            certificateTemplate.KeySize,
            (usage & (X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment)) != 0,
            (usage & X509KeyUsageFlags.DigitalSignature) != 0,
            alternativeSubject,
            GetScepPasswordChallenge(),
            CancellationToken.None).GetAwaiter().GetResult();
    }

    public X509Certificate2 GetCertificate(CertificateTemplate certificateTemplate, IDictionary<string, string?> subjectParameters, string? userCertificateCredentialHash, string? requestMessage)
    {
        return GetCertificate(certificateTemplate, subjectParameters);
    }

    public SignedCms GetCertificateChainUsingCsr(string csrData, CertificateTemplate certificateTemplate, string? userCertificateCredentialHash)
    {
        throw new NotSupportedException("GetCertificateChainUsingCsr");
    }

    public SignedCms GetCertificateChainUsingCsr(string csrData, CertificateTemplate certificateTemplate)
    {
        throw new NotSupportedException("GetCertificateChainUsingCsr");
    }

    public SignedCms GetCertificateChainUsingBinaryCsr(byte[] pkcs10Buffer, CertificateTemplate certificateTemplate)
    {
        throw new NotSupportedException("GetCertificateChainUsingBinaryCsr");
    }

    public SignedCms GetCertificateChainUsingBinaryCsr(byte[] pkcs10Buffer, CertificateTemplate certificateTemplate, string? userCertificateCredentialHash)
    {
        throw new NotSupportedException("GetCertificateChainUsingBinaryCsr");
    }

    /// <summary>
    ///     The GetCACert operation of the SCEP service for the profile.
    /// </summary>
    public X509Certificate2Collection GetCACertificates()
    {
        return CreateClient().GetCaCertificates(_profile, CancellationToken.None).GetAwaiter().GetResult();
    }

    public void RevokeCertificate(string target)
    {
        throw new NotSupportedException("RevokeCertificate");
    }

    public bool TestConnection()
    {
        if (_configuration.ServiceUrl == null)
        {
            return false;
        }

        try
        {
            using var client = new HttpClient(new HttpClientHandler { UseProxy = false });
            using var response = client.GetAsync(_configuration.ServiceUrl).GetAwaiter().GetResult();
            // A plain GET without a SCEP operation may be refused with 400; the service still answered.
            return response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.BadRequest;
        }
        catch (Exception e) when (e is HttpRequestException or OperationCanceledException or UriFormatException or InvalidOperationException)
        {
            return false;
        }
    }

    public bool TestConnection(string userCertificateCredentialHash)
    {
        return TestConnection();
    }

    /// <summary>
    ///     The static challenge when it is turned on, else null (no challenge password is sent).
    /// </summary>
    public string? GetScepPasswordChallenge()
    {
        return _configuration.UseStaticChallenge ? _configuration.StaticChallenge : null;
    }

    public string? GetScepFingerprint()
    {
        return string.IsNullOrEmpty(_configuration.Fingerprint) ? null : _configuration.Fingerprint;
    }

    private Client CreateClient()
    {
        return new Client(_configuration.ServiceUrl, new HttpClientHandler { UseProxy = false });
    }
}
