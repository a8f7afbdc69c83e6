/*
 * Requests device certificates from a SCEP service described by a GenericSCEPTemplate, and checks
 * whether the service URL answers. The constructor decodes an optional Base64 trust-store
 * certificate. GetHttpClientHandler turns that certificate into a server-certificate validation
 * callback through GetCertificateHandler, with proxying turned off. GetCertificateForDeviceAsync
 * resolves the template's subject and alternative-name macros and rejects any value that still
 * holds a '%'. It then passes the request to a SCEP client built on a fresh handler, while the
 * shared HttpClient field is used only by TestConnectionAsync.
 */
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Cryptography.Scep;
using Dratavo.Utilities.Extensions;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public class GenericScepCertificationAuthorityManager : ICertificationAuthorityManager
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly GenericSCEPTemplate configuration;

    /// <summary>
    /// Passed unchanged as the first argument to the SCEP client's GetCertificateAsync.
    /// </summary>
    private readonly string profile;

    /// <summary>
    /// Stays null when the template has no trust-store value, and GetCertificateHandler then adds
    /// no CA certificate.
    /// </summary>
    private readonly X509Certificate2 TrustStoreCertificate;

    private HttpClient HttpClient;

    public GenericScepCertificationAuthorityManager(string profile, GenericSCEPTemplate configuration)
    {
        this.profile = profile;
        this.configuration = configuration;
        // When a trust-store value is set, it is Base64-decoded and loaded with an empty password.
        // Convert.FromBase64String throws FormatException on malformed input, so construction
        // fails in that case.
        if (!configuration.TrustStoreCertificate.IsNullOrEmpty())
        {
            var trustStoreBytes = Convert.FromBase64String(configuration.TrustStoreCertificate!);
            TrustStoreCertificate = new X509Certificate2(trustStoreBytes, string.Empty, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        }

        // Built after TrustStoreCertificate is assigned, because GetCertificateHandler reads that
        // field when the handler is created.
        HttpClient = new HttpClient(GetHttpClientHandler());
    }

    public async Task<X509Certificate2> GetCertificateForDeviceAsync(
        IDeviceMacrosResolver macrosResolver,
        CertificateTemplate certificateTemplate,
        CancellationToken cancellationToken)
    {
        if (certificateTemplate == null)
        {
            throw new InvalidArgumentException(ErrorCode.NullInput, nameof(certificateTemplate));
        }

        if (macrosResolver == null)
        {
            throw new InvalidArgumentException(ErrorCode.CERT_CERTIFICATE_DEVICE_MACROS_RESOLVER_MISSING, nameof(macrosResolver));
        }

        var subjectLine = await macrosResolver.ResolveAsync(
            certificateTemplate.SubjectName,
            cancellationToken);

        string? subjectAlternativeName = null;
        if (!string.IsNullOrEmpty(certificateTemplate.SubjectAlternativeName))
        {
            subjectAlternativeName = await macrosResolver.ResolveAsync(
                certificateTemplate.SubjectAlternativeName!,
                cancellationToken);
        }

        // A '%' left after resolution marks a macro the resolver could not fill, such as
        // "CN=%DeviceName%". A null alternative name makes the lifted comparison false, so in that
        // case only the subject is checked.
        if (subjectLine.IndexOf('%') >= 0 ||
            subjectAlternativeName?.IndexOf('%') >= 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidMacroParameter, "Cannot resolve all device/user references in the subject line.");
        }

        // Each request gets its own handler and SCEP client rather than using the HttpClient
        // field, but with the same trust-store validation and no proxy.
        var httpClientHandler = GetHttpClientHandler();
        var client = new Dratavo.Cryptography.Scep.Client(new Uri(configuration.ServiceUrl!), httpClientHandler);
        // The template's usage is mapped to key-usage flags, and only KeyEncipherment and
        // DigitalSignature are passed on, as two booleans.
        var keyUsage = certificateTemplate.CertificateUsage.ToKeyUsageFlags();
        return await client.GetCertificateAsync(
            profile, subjectLine,
            (int)certificateTemplate.KeySize,
            keyUsage.HasFlag(X509KeyUsageFlags.KeyEncipherment),
            keyUsage.HasFlag(X509KeyUsageFlags.DigitalSignature),
            subjectAlternativeName,
            GetPasswordChallenge(),
            cancellationToken);
    }

    public void RevokeCertificate(string target)
    {
        // Revocation is not supported by this manager, and every call throws
        // NotSupportedException.
        throw new NotSupportedException();
    }

    public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken)
    {
        // With no service URL, the method reports false without sending any request.
        if (configuration.ServiceUrl == null)
        {
            return false;
        }

        var isOk = false;
        try
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, configuration.ServiceUrl);
            var response = await HttpClient.SendAsync(requestMessage, cancellationToken);
            // A 400 Bad Request counts as reachable just as 200 does; any other status leaves the
            // result false.
            isOk = response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.OK; //Address reachable
        }
        catch (Exception e) when (e is HttpRequestException or UriFormatException or InvalidOperationException ||
                                  (e is TaskCanceledException && !cancellationToken.IsCancellationRequested))
        {
            // Only the listed exception types are logged and turned into false. A
            // TaskCanceledException counts only when the caller's token was not cancelled, so
            // caller cancellation and all other exceptions propagate.
            Log.Error("Error: {ExMessage}", e.Message);
        }

        return isOk;
    }

    public string? GetPasswordChallenge()
    {
        // With the static challenge turned on, StaticChallengeKey is returned without a null
        // check; otherwise the result is null.
        return configuration.UseStaticChallenge ? configuration.StaticChallengeKey! : null;
    }

    public (int RetryCount, int RetryInterval) GetRetryInfo()
    {
        // The retry count and the delay in seconds are passed through unchanged.
        return (
            configuration.RetryAttempts,
            configuration.RetryDelayInSeconds
        );
    }

    public string? GetThumbprint()
    {
        // An empty thumbprint is normalised to null, so callers only need to test for null.
        return !string.IsNullOrEmpty(configuration.Thumbprint) ? configuration.Thumbprint : null;
    }

    /// <summary>
    /// Temporary Hook until Dratavo.Cryptography.Scep.Client also provides a way to validate the Cert
    /// </summary>
    private CertificateHandler GetCertificateHandler()
    {
        // A new handler is built on every call, so each HttpClientHandler gets its own validator,
        // and the trust store is added only if it was loaded.
        var certificateHandler = new CertificateHandler("GenericSCEPCertitifcateHandler");

        if (TrustStoreCertificate != null)
        {
            certificateHandler.AddCACertificate(TrustStoreCertificate);
        }

        return certificateHandler;
    }

    private HttpClientHandler GetHttpClientHandler()
    {
        // Server certificates are checked by VerifyCertificate, and the proxy is bypassed for both
        // test connections and SCEP requests.
        return new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = GetCertificateHandler().VerifyCertificate,
            UseProxy = false
        };
    }
}
