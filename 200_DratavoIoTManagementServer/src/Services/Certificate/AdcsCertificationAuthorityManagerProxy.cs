/*
 * Passes certificate-authority operations to an ADCS manager hosted on a cloud link agent. The
 * constructor turns the template into one manager configuration, which gets a fresh GUID. Each
 * remote operation first asks the agent's service to create a manager from that configuration,
 * then sends its request addressed by the id that comes back. Device certificates are requested
 * with a subject resolved through the macros resolver, and a failed connection test returns false
 * instead of throwing. The SCEP accessors read local template values without any remote call, and
 * revocation is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;
using Dratavo.CloudLink.Abstractions.LegacyContracts.Services.Shared.Requests;
using Dratavo.IoT.CloudLinkIntegration;
using Dratavo.IoT.Common.Concurrency;
using Dratavo.IoT.Common.EntrustedDevice;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.WebEntities;
using CertificateTemplate = Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities.CertificateTemplate;
using RoutableRequest = Dratavo.CloudLink.Abstractions.LegacyContracts.RoutableRequest;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    /// <summary>
    /// Use the <see cref="ICertificationAuthorityManager"/> implementation to interface with CA.
    /// </summary>
    public class AdcsCertificationAuthorityManagerProxy : ICertificationAuthorityManager
    {
        /// <summary>
        /// The logger is tagged with the declaring type, so entries from this class can be filtered
        /// by source.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ICloudLinkConnectionFactory cloudLinkConnectionFactory;
        private readonly CloudLinkAgent cloudLinkAgent;
        private readonly AdcsTemplate adcsTemplate;

        private readonly string profile;
        private readonly AdcsCertificationAuthorityManagerConfiguration managerConfig;

        /// <summary>
        /// This is null when the template has no SCEP section; the thumbprint, challenge and retry
        /// accessors check for that case and fall back.
        /// </summary>
        private AdcsScepTemplate ScepTemplate => adcsTemplate.AdcsScepTemplate;


        /// <summary>
        /// Initializes a new instance of the <see cref="AdcsCertificationAuthorityManagerProxy"/> class.
        /// </summary>
        /// <param name="profile">The name of CA profile.</param>
        /// <param name="adcsTemplate">Ldap Adcs Template.</param>
        /// <param name="cloudLinkConnectionFactory">The cloud link connection factory.</param>
        /// <param name="cloudLinkAgent">Cloud link Agent.</param>
        public AdcsCertificationAuthorityManagerProxy(
            string profile, AdcsTemplate adcsTemplate,
            ICloudLinkConnectionFactory cloudLinkConnectionFactory, CloudLinkAgent cloudLinkAgent)
        {
            this.profile = profile;
            this.cloudLinkConnectionFactory = cloudLinkConnectionFactory;
            this.cloudLinkAgent = cloudLinkAgent;
            this.adcsTemplate = adcsTemplate;

            // Built once per instance and reused for every remote manager creation, so all calls
            // from this proxy send the same UniqueCharacteristic. The enrollment agent certificate
            // is base64-decoded only when present; a malformed string throws FormatException out
            // of the constructor.
            managerConfig = new AdcsCertificationAuthorityManagerConfiguration()
            {
                Profile = profile,
                UniqueCharacteristic = Guid.NewGuid(),
                AdcsConfiguration = AdcsProxyModelHelper.ConvertAdcsConfig(this.adcsTemplate),
                AdcsScepConfiguration = AdcsProxyModelHelper.ConvertAdcsScepConfig(this.adcsTemplate.AdcsScepTemplate),
                RootCertificate = GetCertBytes(this.adcsTemplate.TrustStoreCertificate),
                EnrollmentAgentCertificate = string.IsNullOrEmpty(this.adcsTemplate.AdcsPkiTemplate?.EnrollmentCertificateInfo)
                    ? null
                    : Convert.FromBase64String(this.adcsTemplate.AdcsPkiTemplate.EnrollmentCertificateInfo),
                EnrollmentAgentCertificatePassword = this.adcsTemplate.AdcsPkiTemplate?.EnrollmentCertificatePassword
            };
        }

        /// <inheritdoc />
        public async Task<System.Security.Cryptography.X509Certificates.X509Certificate2> GetCertificateForDeviceAsync(
            IDeviceMacrosResolver macrosResolver,
            CertificateTemplate certificateTemplate,
            CancellationToken cancellationToken)
        {
            if (certificateTemplate == null)
            {
                Log.Error("Certificate template is null");
                throw new InvalidArgumentException(ErrorCode.Agent_Enrollment_ADCS_Manager_Get_Certificate_CertificateTemplate_Null, nameof(certificateTemplate));
            }

            if (macrosResolver == null)
            {
                Log.Error("MacrosResolver parameter is null");
                throw new InvalidArgumentException(ErrorCode.Agent_Enrollment_ADCS_Manager_Get_Certificate_MacrosResolver_Null, nameof(macrosResolver));
            }

            // The subject is always resolved; the alternative name is resolved only when
            // non-empty, otherwise null is passed on to the converted template.
            string subjectLine = await macrosResolver.ResolveAsync(certificateTemplate.SubjectName, cancellationToken)
                .ConfigureAwait(false);

            string altSubjectLine = !string.IsNullOrEmpty(certificateTemplate.SubjectAlternativeName)
                    ? await macrosResolver.ResolveAsync(certificateTemplate.SubjectAlternativeName, cancellationToken)
                        .ConfigureAwait(false)
                    : null;

            // Any '%' left after resolution is treated as an unresolved reference, and the request
            // is rejected before the agent is contacted.
            if (subjectLine.Contains('%'))
            {
                Log.Error("Subject parameter is invalid");
                throw new InvalidArgumentException(ErrorCode.Agent_Enrollment_ADCS_Manager_Get_Certificate_Subject_Invalid,
                    $"Cannot resolve all device/user references in the subject line.");
            }

            // A new remote manager is created for this request. Its id addresses the request and
            // also serves as the password for decoding the returned certificate.
            var (remoteManagerService, adcsMangerGuid) = CreateRemoteAdcsManagerService();

            var getCertificateRequest = new GetCertificateRequest()
            {
                Id = adcsMangerGuid,
                CertificateTemplate = AdcsProxyModelHelper.ConvertCertTemplate(certificateTemplate, subjectLine, altSubjectLine),
                SubjectParameters = new Dictionary<string, string>()
            };

            // The blocking remote call runs on the thread pool and is awaited through
            // ConcurrencyHelper with the caller's token.
            var certificateResponse =
                await ConcurrencyHelper.WithCancellationAsync(
                    Task.Run(() => remoteManagerService.GetCertificate(getCertificateRequest)), cancellationToken);

            if (certificateResponse?.Content != null)
            {
                try
                {
                    // The content is decoded with the manager id as password, and the key is
                    // marked exportable so callers can move it elsewhere.
                    return new System.Security.Cryptography.X509Certificates.X509Certificate2(
                        certificateResponse.Content, adcsMangerGuid.ToString(),
                        System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
                }
                catch (Exception ex)
                {
                    // A decode failure is only logged and falls through to the null return, so
                    // callers see null rather than an exception for bad content.
                    Log.Error("Failed to read certificate from CLA: {ExMessage}", ex.Message);
                }
            }
            
            Log.Error("Certificate response from CLA is null or invalid");
            return null;

        }

        /// <inheritdoc />
        public void RevokeCertificate(string target)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public async Task<bool> TestConnectionAsync(CancellationToken cancellationToken)
        {
            // Every exception, whether from manager creation, the test call or cancellation, is
            // logged and turned into false.
            try
            {
                var (remoteManagerService, adcsMangerGuid) = CreateRemoteAdcsManagerService();
                
                return await ConcurrencyHelper.WithCancellationAsync(
                    Task.Run(() => remoteManagerService.TestConnection(new RoutableRequest()
                    {
                        Id = adcsMangerGuid
                    })),
                    cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Test connection unsuccessful to CA {Profile} with CLA {Name} - {ClaId}",
                    profile, cloudLinkAgent.Name, cloudLinkAgent.ClaId);

                return false;
            }
            
        }

        public string GetThumbprint()
        {
            return ScepTemplate?.Thumbprint;
        }

        public string GetPasswordChallenge()
        {
            // The static challenge key is returned only when a SCEP template exists and enables
            // it; every other case yields null.
            if (ScepTemplate is { UseStaticChallenge: true })
            {
                return ScepTemplate.StaticChallengeKey;
            }

            return null;
        }

        public (int retryAttempts, int retryDelayInSeconds) GetRetryInfo()
        {
            // With no SCEP template the result is (0, 0), meaning no retries and no delay.
            return ScepTemplate == null
                ? (0, 0)
                : (ScepTemplate.RetryAttempts, ScepTemplate.RetryDelayInSeconds);
        }

        /// <summary>
        /// Each call creates a separate manager on the agent. The returned service and id belong
        /// together and must be used as a pair.
        /// </summary>
        private (IRemoteAdcsManagerService, Guid) CreateRemoteAdcsManagerService()
        {
            var remoteService = cloudLinkConnectionFactory.CreateRemoteAdcsManagerService(cloudLinkAgent.ClaId);

            var adcsMangerGuid = remoteService.CreateAdcsCertificationAuthorityManager(
                new CreateAdcsCertificationAuthorityManagerRequest()
                { Configuration = managerConfig });

            Log.Information("Created Remote ADCS Manager with CLA {Name}", cloudLinkAgent.Name);

            return (remoteService, adcsMangerGuid);
        }

        /// <summary>
        /// Decodes base64 certificate data and re-exports only the public certificate as DER bytes.
        /// A null or empty input gives null, and an empty string is used as the password.
        /// </summary>
        private static byte[] GetCertBytes(string certBase64)
        {
            return !string.IsNullOrEmpty(certBase64)
                ? new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(certBase64),
                    string.Empty,
                    System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet)
                    .Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert)
                : null;
        }
    }
}
