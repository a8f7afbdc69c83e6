/*
 * Forwards certificate-authority work to a remote ADCS manager service reached through a cloud
 * link agent. The constructor builds one configuration model from the template. The first call to
 * GetCertificateForDeviceAsync or TestConnectionAsync creates the remote service and registers a
 * manager with that model. This returns a Guid, which every later request carries as its Id, and
 * the service–Guid pair is kept in a field. A certificate request resolves device macros into
 * subject lines, converts the template through AdcsProxyModelHelper, runs the blocking remote call
 * on the thread pool with cancellation, and loads the returned bytes as an X509Certificate2. The
 * SCEP accessors read straight from the template.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Serilog;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.Common.Concurrency;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using CertificateTemplate = Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.CertificateTemplate;
using RemoteCertificateTemplate = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.CertificateTemplate;
using AdcsProtocol = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.AdcsProtocol;
using AdcsAuthenticationType = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.AdcsAuthenticationType;
using RoutableRequest = Dratavo.CloudLink.Abstractions.LegacyContracts.RoutableRequest;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public class AdcsCertificationAuthorityManagerProxy : ICertificationAuthorityManager
{
    /// <summary>
    /// Logger scoped to the declaring type, found through reflection on the current method.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Null when the template has no SCEP part; the thumbprint, challenge and retry accessors then
    /// return null or zeros.
    /// </summary>
    private AdcsScepTemplate? ScepTemplate => adcsTemplate.AdcsScepTemplate;

    private readonly ICloudLinkConnectionFactory cloudLinkConnectionFactory;
    private readonly CloudLinkAgent cloudLinkAgent;
    private readonly AdcsTemplate adcsTemplate;
    private readonly string profile;
    private readonly AdcsCertificationAuthorityManagerConfiguration managerConfig;

    // The remote manager service and its ADCS Guid ideally will be cached here in scenario when
    // parallel calls will be made. This will reduce number of Remote manager services in use to single instance
    private (IRemoteAdcsManagerService? remoteManagerService, Guid adcsManagerGuid) remoteAdcsManager = (null, Guid.Empty);


    /// <summary>
    /// Builds the configuration model here, so UniqueCharacteristic is a fresh Guid per proxy
    /// instance. The enrollment agent certificate is base64-decoded only when non-empty, while its
    /// password is passed through unchanged. The root certificate goes through GetCertBytes, which
    /// throws on invalid base64 or certificate data, so a bad template fails construction.
    /// </summary>
    public AdcsCertificationAuthorityManagerProxy(string profile, AdcsTemplate adcsTemplate,
        ICloudLinkConnectionFactory cloudLinkConnectionFactory, CloudLinkAgent cloudLinkAgent)
    {
        this.profile = profile;
        this.cloudLinkConnectionFactory = cloudLinkConnectionFactory;
        this.cloudLinkAgent = cloudLinkAgent;
        this.adcsTemplate = adcsTemplate;

        // Create a Model for AdcsCertificationAuthorityManagerConfiguration
        // This is done once and can be cached here rather then regenerating it for every call
        managerConfig = new AdcsCertificationAuthorityManagerConfiguration
        {
            Profile = profile,
            UniqueCharacteristic = Guid.NewGuid(),
            AdcsConfiguration = AdcsProxyModelHelper.ConvertAdcsConfig(this.adcsTemplate),
            AdcsScepConfiguration = AdcsProxyModelHelper.ConvertAdcsScepConfig(this.adcsTemplate.AdcsScepTemplate),
            RootCertificate = GetCertBytes(this.adcsTemplate.TrustStoreCertificate),
            EnrollmentAgentCertificate = !string.IsNullOrEmpty(this.adcsTemplate.AdcsPkiTemplate?.EnrollmentCertificateInfo)
                    ? Convert.FromBase64String(this.adcsTemplate.AdcsPkiTemplate.EnrollmentCertificateInfo)
                    : null,
            EnrollmentAgentCertificatePassword = this.adcsTemplate.AdcsPkiTemplate?.EnrollmentCertificatePassword
        };
    }

    /// <summary>
    /// Returns the cached pair once a service exists. If creation throws, the assignment below
    /// never happens, so the next call tries again.
    /// </summary>
    private (IRemoteAdcsManagerService?, Guid) GetOrCreateRemoteAdcsManagerService()
    {
        if (remoteAdcsManager.remoteManagerService != null)
            return remoteAdcsManager;

        remoteAdcsManager = CreateRemoteAdcsManagerService();
        return remoteAdcsManager;
    }

    /// <summary>
    /// Two remote steps in order: open a service for the agent's ClaId, then register a manager
    /// with managerConfig. The returned Guid is the only handle later requests use to reach that
    /// manager.
    /// </summary>
    private (IRemoteAdcsManagerService? remoteManagerService, Guid adcsManagerGuid) CreateRemoteAdcsManagerService()
    {
        var result = cloudLinkConnectionFactory.CreateRemoteAdcsManagerService(cloudLinkAgent.ClaId);

        var adcsManagerGuid = result.CreateAdcsCertificationAuthorityManager(
            new CreateAdcsCertificationAuthorityManagerRequest
            {
                Configuration = managerConfig
            });

        Log.Information("Created Remote ADCS Manager with CLA {Name}", cloudLinkAgent.Name);
        return (result, adcsManagerGuid);
    }

    /// <summary>
    /// Validates the arguments, resolves the subject macros, and refuses unresolved subjects. It
    /// then sends one GetCertificateRequest and returns the parsed certificate, or null when the
    /// response is missing or unreadable.
    /// </summary>
    public async Task<X509Certificate2?> GetCertificateForDeviceAsync(IDeviceMacrosResolver macrosResolver,
        CertificateTemplate certificateTemplate, CancellationToken cancellationToken)
    {
        if (certificateTemplate == null)
        {
            Log.Error("Certificate template is null");
            throw new InvalidArgumentException(ErrorCode.NullCertificateTemplate, nameof(certificateTemplate));
        }

        if (macrosResolver == null)
        {
            Log.Error("MacrosResolver parameter is null");
            throw new InvalidArgumentException(ErrorCode.InvalidMacroParameter, nameof(macrosResolver));
        }

        var subjectLine = await macrosResolver
            .ResolveAsync(certificateTemplate.SubjectName, cancellationToken)
            .ConfigureAwait(false);

        // The alternative name is resolved only when the template has one; otherwise null goes
        // into the converted template.
        var subjectAltNameLine = !string.IsNullOrEmpty(certificateTemplate.SubjectAlternativeName)
            ? await macrosResolver
                .ResolveAsync(certificateTemplate.SubjectAlternativeName, cancellationToken)
                .ConfigureAwait(false)
            : null;

        // Any '%' left after resolution is treated as an unresolved reference. The request is
        // refused here, before any remote service is created.
        if (subjectLine.Contains('%'))
        {
            Log.Error("Subject parameter is invalid");
            throw new InvalidArgumentException(ErrorCode.InvalidSubjectName,
                "Cannot resolve all device/user references in the subject line.");
        }

        // The remote service is obtained only after validation, so invalid input never opens a
        // cloud link connection.
        var (remoteManagerService, adcsMangerGuid) = GetOrCreateRemoteAdcsManagerService();

        // The subject and alternative subject travel already resolved inside the converted
        // template, so no separate subject parameters are sent.
        var getCertificateRequest = new GetCertificateRequest
        {
            Id = adcsMangerGuid,
            CertificateTemplate = AdcsProxyModelHelper.ConvertCertTemplate(certificateTemplate, subjectLine,
                subjectAltNameLine),
            SubjectParameters = new Dictionary<string, string>()
        };

        // The remote call is synchronous. Running it on the thread pool lets the await observe
        // cancellationToken through WithCancellationAsync.
        var responseTask = Task.Run(() => remoteManagerService!.GetCertificate(getCertificateRequest));
        var response = await responseTask.WithCancellationAsync(cancellationToken)
            .ConfigureAwait(false);
        
        X509Certificate2? result;
        // A null response or null content is logged and yields null instead of an exception.
        if(response?.Content != null)
        {
            try
            {
                // The content is opened with the manager Guid's string form as password and an
                // exportable key. A parse failure is logged and turned into null.
                result = new X509Certificate2(response.Content, adcsMangerGuid.ToString(), X509KeyStorageFlags.Exportable);
            }
            catch (Exception e)
            {
                Log.Error("Failed to read certificate from CLA: {ExMessage}", e.Message);
                Log.Error("Certificate response from CLA is null or invalid");
                result = null;
            }
        }
        else
        {
            Log.Error("Certificate response from CLA is null or invalid");
            result = null;
        }

        return result;
    }

    /// <summary>
    /// Revocation is not offered by this manager; every call throws NotSupportedException whatever
    /// the target.
    /// </summary>
    public void RevokeCertificate(string target)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Any exception, whether from creating the remote service, the call itself or cancellation, is
    /// logged with profile and agent details and reported as false.
    /// </summary>
    public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken)
    {
        try
        {
            var (remoteManagerService, adcsMangerGuid) = GetOrCreateRemoteAdcsManagerService();

            var result = await Task.Run(() => remoteManagerService!.TestConnection(new RoutableRequest
            {
                Id = adcsMangerGuid
            })).WithCancellationAsync(cancellationToken);
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, "Test connection unsuccessful to CA {Profile} with CLA {Name} - {ClaId}", profile, cloudLinkAgent.Name, cloudLinkAgent.ClaId);
            return false;
        }
    }

    public string? GetThumbprint() => ScepTemplate?.Thumbprint;

    /// <summary>
    /// The challenge key is returned only when the SCEP template exists and enables a static
    /// challenge; otherwise null.
    /// </summary>
    public string? GetPasswordChallenge()
    {
        return ScepTemplate is { UseStaticChallenge: true } ? ScepTemplate.StaticChallengeKey : null;
    }

    /// <summary>
    /// Gives (0, 0) without a SCEP template; e.g. RetryAttempts 3 and RetryDelayInSeconds 10 give
    /// (3, 10).
    /// </summary>
    public (int RetryCount, int RetryInterval) GetRetryInfo()
    {
        return ScepTemplate == null ? (0, 0) : (ScepTemplate.RetryAttempts, ScepTemplate.RetryDelayInSeconds);
    }

    /// <summary>
    /// Null or empty input gives null. Otherwise the base64 data is loaded with an empty password
    /// and re-exported as a DER certificate, so only the public certificate, without a private key,
    /// is placed in the configuration.
    /// </summary>
    private static byte[]? GetCertBytes(string? certBase64)
    {
        if (string.IsNullOrEmpty(certBase64))
            return null;
        var certificate = new X509Certificate2(Convert.FromBase64String(certBase64),
            string.Empty, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        return certificate.Export(X509ContentType.Cert);
    }
}

/// <summary>
/// Maps local template types onto the remote contract types, encoding secrets as base64 and leaving
/// out unusable URIs.
/// </summary>
public static class AdcsProxyModelHelper
{
    /// <summary>
    /// A missing PKI part leaves protocol and authentication at the remote enums' defaults and host
    /// and addresses null. The password is sent as base64 of its UTF-8 bytes, e.g. "abc" becomes
    /// "YWJj", and an empty password is sent as null.
    /// </summary>
    public static AdcsConfiguration ConvertAdcsConfig(AdcsTemplate adcsTemplate)
    {
        return new AdcsConfiguration
        {
            Protocol = ConvertAdcsProtocol(adcsTemplate.AdcsPkiTemplate?.Protocol),
            ServerHostName = adcsTemplate.AdcsPkiTemplate?.ServerHostName,
            PolicyServiceAddress = GetAbsoluteUriOrNull(adcsTemplate.AdcsPkiTemplate?.PolicyUrl),
            EnrolmentServiceAddress = GetAbsoluteUriOrNull(adcsTemplate.AdcsPkiTemplate?.EnrollmentUrl),
            AuthenticationType = ConvertAdcsAuthenticationType(adcsTemplate.AdcsPkiTemplate?.AdcsAuthenticationType),
            UserName = adcsTemplate.Username,
            Password = !string.IsNullOrEmpty(adcsTemplate.Password)
                    ? Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(adcsTemplate.Password))
                    : null
        };
    }

    /// <summary>
    /// Null input gives null. UseClient is always true, the retry delay in seconds becomes
    /// RetryTimeout, and a non-empty static challenge key is base64-encoded like the password.
    /// </summary>
    public static AdcsScepConfiguration? ConvertAdcsScepConfig(AdcsScepTemplate? scepTemplate)
    {
        AdcsScepConfiguration? adcsScepConfiguration = null;
        if (scepTemplate != null)
        {
            adcsScepConfiguration = new AdcsScepConfiguration
            {
                ServiceAddress = scepTemplate.ServiceUrl,
                UseClient = true,
                RetryTimeout = scepTemplate.RetryDelayInSeconds,
                MaxRetries = scepTemplate.RetryAttempts,
                ChallengeAddress = GetAbsoluteUriOrNull(scepTemplate.ChallengeUrl),
                UseStaticChallenge = scepTemplate.UseStaticChallenge,
                StaticChallenge = !string.IsNullOrEmpty(scepTemplate.StaticChallengeKey)
                    ? Convert.ToBase64String(
                        System.Text.Encoding.UTF8.GetBytes(scepTemplate.StaticChallengeKey))
                    : null,
            };
        }

        return adcsScepConfiguration;
    }

    /// <summary>
    /// CertificateTarget is fixed to User for every template, and KeySize is converted to int by a
    /// plain cast.
    /// </summary>
    public static RemoteCertificateTemplate ConvertCertTemplate(CertificateTemplate certTemplate, string subjectLine, string altSubjectLine)
    {
        return new RemoteCertificateTemplate
            {
                Name = certTemplate.Name,
                CertificationAuthorityTemplateName = certTemplate.CaAuthorityName,
                CertificateTarget = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.CertificateTarget.User,
                SubjectTemplate = subjectLine,
                AlternativeSubjectTemplate = altSubjectLine,
                CertificateUsage = CertificateUsageExtension.ToKeyUsageFlags(certTemplate.CertificateUsage),
                KeySize = (int)certTemplate.KeySize
            };
    }

    /// <summary>
    /// Null or any unlisted value falls back to the remote enum's default.
    /// </summary>
    private static AdcsProtocol ConvertAdcsProtocol(Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.AdcsProtocol? protocol)
    {
        if (protocol == null)
            return default;
        return (protocol) switch
        {
            Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.AdcsProtocol.Http => AdcsProtocol.Http,
            Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.AdcsProtocol.Https => AdcsProtocol.Https,
            _ => default
        };
    }

    /// <summary>
    /// Null or any unlisted value falls back to the remote enum's default.
    /// </summary>
    private static AdcsAuthenticationType ConvertAdcsAuthenticationType(Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.AdcsAuthenticationType? type)
    {
        if (type == null)
            return default;
        
        return type switch
        {
            Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.AdcsAuthenticationType.Kerberos => AdcsAuthenticationType.Kerberos,
            Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.AdcsAuthenticationType.None => AdcsAuthenticationType.None,
            Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.AdcsAuthenticationType.UserNamePassword => AdcsAuthenticationType.UserNamePassword,
            _ => default
        };
    }

    /// <summary>
    /// Relative URIs and empty original strings give null, so only absolute addresses, in
    /// normalized AbsoluteUri form, reach the remote configuration.
    /// </summary>
    private static string? GetAbsoluteUriOrNull(Uri? uri)
    {
        return uri is null || !uri.IsAbsoluteUri || uri.OriginalString == string.Empty
            ? null
            : uri.AbsoluteUri;
    }
}
