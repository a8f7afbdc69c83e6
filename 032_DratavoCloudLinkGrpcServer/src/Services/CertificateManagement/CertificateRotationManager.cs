/*
 * Keeps the shared in-memory certificate map and the stored agent configuration in step as
 * certificate sets are exchanged, deleted and updated. An exchange generates a new agent signing
 * certificate and a new agent encryption certificate. It saves them, with the client's public
 * certificates, to configuration, then adds the loaded set to the map and returns the agent's
 * public halves. A deletion removes the map entry at once but hands the configuration change to
 * the task scheduler. An update writes straight to configuration and leaves the map as it is.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Server.CertificateManagement;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.CloudLinkAgent.NetCore;
using Dratavo.NetCore.X509.Abstractions;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    /// <inheritdoc />
    public class CertificateRotationManager : ICertificateRotationManager, IClaCertificateRotationManager
    {
        /// <summary>
        /// Keyed by EncryptionConfigurationIdentifier, the same key the stored configuration
        /// entries use, so both must be changed together.
        /// </summary>
        private readonly IDictionary<string, CryptographyCertificates> _certificates;
        private readonly ConfigurationCertificatesAccessor _configurationCertificatesAccessor;
        private readonly TaskScheduler _taskScheduler;

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateRotationManager"/> class.
        /// </summary>
        /// <param name="certificates">The certificates.</param>
        /// <param name="configurationCertificatesAccessor">The configuration certificates accessor.</param>
        /// <param name="taskScheduler">The task scheduler.</param>
        public CertificateRotationManager(IDictionary<string, CryptographyCertificates> certificates, ConfigurationCertificatesAccessor configurationCertificatesAccessor, TaskScheduler taskScheduler)
        {
            _certificates = certificates ?? throw new ArgumentNullException(nameof(certificates));
            _configurationCertificatesAccessor = configurationCertificatesAccessor ??
                                                 throw new ArgumentNullException(nameof(configurationCertificatesAccessor));
            _taskScheduler = taskScheduler;
        }

        /// <inheritdoc />
        public VoidResponse DeleteCloudLinkAgentCertificate(CloudLinkAgentCertificateDeletionRequest cloudLinkAgentCertificateDeletionRequest)
        {
            if (cloudLinkAgentCertificateDeletionRequest == null)
            {
                throw new ArgumentException(nameof(cloudLinkAgentCertificateDeletionRequest));
            }

            try
            {
                // Deletion is queued rather than run at once, so the response returns before the
                // configuration changes. The in-memory certificate map is updated at once.
                _certificates.Remove(cloudLinkAgentCertificateDeletionRequest.EncryptionConfigurationIdentifier);
                // The lambda captures the request. RemoveCertificatesFromConfig reads its
                // AgentName and EncryptionConfigurationIdentifier when the scheduler runs it.
                _taskScheduler.ScheduleDeletionTask( () =>
                    {
                        _configurationCertificatesAccessor.RemoveCertificatesFromConfig(cloudLinkAgentCertificateDeletionRequest);
                    }
                );

                var response = new VoidResponse();

                return response;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <inheritdoc />
        public CertificateExchangeResponse ExchangeClientCertificates(CertificateExchangeRequest certificateExchangeRequest)
        {
            if (certificateExchangeRequest == null)
            {
                throw new ArgumentException(nameof(certificateExchangeRequest));
            }

            // One certificate is built with the digital signature key usage and the other with
            // data encipherment.
            var signingCertificate = CertificateGenerator.BuildCertificateData(X509KeyUsageFlags.DigitalSignature);
            var encryptionCertificate = CertificateGenerator.BuildCertificateData(X509KeyUsageFlags.DataEncipherment);

            // Configuration is written before the map is changed, so if Write throws, the map
            // keeps its previous state.
            _configurationCertificatesAccessor.Write(certificateExchangeRequest, signingCertificate, encryptionCertificate);
            // Argument order is agent signing, client encryption, client signing, agent
            // encryption, the same order BuildCertificateObject uses when loading from
            // configuration. The agent certificates are loaded from private Base64 data with their
            // passwords, the client ones from public data.
            _certificates.Add(certificateExchangeRequest.EncryptionConfigurationIdentifier, new CryptographyCertificates(
                new X509Certificate2(Convert.FromBase64String(signingCertificate.PrivateCertificateBase64), signingCertificate.Password),
                new X509Certificate2(Convert.FromBase64String(certificateExchangeRequest.ClientEncryptionCertificatePublicBase64)),
                new X509Certificate2(Convert.FromBase64String(certificateExchangeRequest.ClientSigningCertificatePublicBase64)),
                new X509Certificate2(Convert.FromBase64String(encryptionCertificate.PrivateCertificateBase64), encryptionCertificate.Password)
            ));

            // Only the agent's public certificates are returned; the private data and passwords
            // stay in configuration and the map.
            var response = new CertificateExchangeResponse
            {
                AgentEncryptionCertificatePublicBase64 = encryptionCertificate.PublicCertificateBase64,
                AgentSigningCertificatePublicBase64 = signingCertificate.PublicCertificateBase64
            };

            return response;
        }

        /// <inheritdoc />
        public VoidResponse UpdateClientCertificates(IDictionary<string, CloudLinkAgentConfigurationCertificates> certificates)
        {
            // The map is not touched, so these entries are not in it after this call.
            _configurationCertificatesAccessor.UpdateCloudLinkAgentConfigurationCertificates(certificates);

            var response = new VoidResponse();

            return response;
        }
    }
}
