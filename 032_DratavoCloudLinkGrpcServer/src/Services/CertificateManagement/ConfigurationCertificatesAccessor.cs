/*
 * Reads and rewrites the certificate sets kept in the executable's configuration file. Each broker
 * element in the "outbound" section holds a Value that is Base64 of UTF-8 JSON for a
 * CloudLinkAgentConfigurationData. Each method opens the file anew, decodes that value and works
 * on its Certificates map. Read loads the entries as X509Certificate2 sets through
 * BuildCertificateObject, while GetCloudLinkAgentConfigurationCertificates returns the stored
 * strings. Write, UpdateCloudLinkAgentConfigurationCertificates and RemoveCertificatesFromConfig
 * change the map, encode it back the same way, assign it to the same broker element and save.
 * Nothing is cached between calls, so each call sees what the previous save wrote.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Server.CertificateManagement;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.NetCore.X509.Abstractions;
using CloudLinkAgentConfigurationCertificates = Dratavo.CloudLinkAgent.NetCore.Setup.CloudLinkAgentConfigurationCertificates;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    /// <summary>
    /// Provides access to cloud link agent configuration files.
    /// </summary>
    public sealed class ConfigurationCertificatesAccessor
    {
        /// <summary>
        /// Selects the broker element for Read, GetCloudLinkAgentConfigurationCertificates and
        /// UpdateCloudLinkAgentConfigurationCertificates. Write and RemoveCertificatesFromConfig
        /// use the AgentName from their request instead.
        /// </summary>
        private readonly string _agentIdentifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationCertificatesAccessor"/> class.
        /// </summary>
        /// <param name="agentIdentifier">The agent identifier.</param>
        public ConfigurationCertificatesAccessor(string agentIdentifier)
        {
            // Null, empty and whitespace-only identifiers are rejected here, and the field is
            // readonly, so later lookups always have a non-blank key.
            _agentIdentifier = string.IsNullOrWhiteSpace(agentIdentifier) ? throw new ArgumentException(nameof(agentIdentifier)) : agentIdentifier;
        }

        /// <summary>
        /// Reads this instance.
        /// </summary>
        /// <returns>Returns a dictionary with the available certificates.</returns>
        public Dictionary<string, CryptographyCertificates> Read()
        {
            // ConfigurationUserLevel.None opens the configuration of the running executable, not a
            // per-user file.
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // This is a direct cast, so a section of another type throws InvalidCastException.
            var cloudLinkAgentConfiguration = (BrokerConfigurationSection)configuration.GetSection("outbound");
            // The value is decoded in two steps, Base64 to bytes and then UTF-8 to JSON text, so
            // base64Configuration actually holds JSON. For example, a stored Value of e30= decodes
            // to the bytes 0x7B 0x7D and then to the JSON {}.
            var base64Configuration = Encoding.UTF8.GetString(Convert.FromBase64String(cloudLinkAgentConfiguration.Brokers[_agentIdentifier].Value));

            var cloudLinkAgentConfigurationData = JsonConvert.DeserializeObject<CloudLinkAgentConfigurationData>(base64Configuration);

            // A malformed Base64 certificate string in any entry throws FormatException and fails
            // the whole read.
            return BuildCertificateObject(cloudLinkAgentConfigurationData);
        }

        /// <summary>
        /// Returns all certificates stored for the cloud link agent.
        /// </summary>
        /// <returns>The dictionary containing the cloud link agent certificates.</returns>
        public Dictionary<string, CloudLinkAgentConfigurationCertificates> GetCloudLinkAgentConfigurationCertificates()
        {
            // Unlike Read, this returns the stored Base64 strings and passwords as they are,
            // without loading certificates.
            var certificates = new Dictionary<string, CloudLinkAgentConfigurationCertificates>();

            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var cloudLinkAgentConfiguration = (BrokerConfigurationSection)configuration.GetSection("outbound");
            var base64Configuration = Encoding.UTF8.GetString(Convert.FromBase64String(cloudLinkAgentConfiguration.Brokers[_agentIdentifier].Value));

            var cloudLinkAgentConfigurationData = JsonConvert.DeserializeObject<CloudLinkAgentConfigurationData>(base64Configuration);

            foreach (var cloudLinkAgentConfigCertificates in cloudLinkAgentConfigurationData.Certificates)
            {
                // All six fields of each entry are copied into a new object under the same key.
                certificates.Add(cloudLinkAgentConfigCertificates.Key, new CloudLinkAgentConfigurationCertificates
                {
                    AgentEncryptionCertificate = cloudLinkAgentConfigCertificates.Value.AgentEncryptionCertificate,
                    AgentEncryptionCertificatePassword = cloudLinkAgentConfigCertificates.Value.AgentEncryptionCertificatePassword,
                    AgentSigningCertificate = cloudLinkAgentConfigCertificates.Value.AgentSigningCertificate,
                    AgentSigningCertificatePassword = cloudLinkAgentConfigCertificates.Value.AgentSigningCertificatePassword,
                    ClientEncryptionCertificate = cloudLinkAgentConfigCertificates.Value.ClientEncryptionCertificate,
                    ClientSigningCertificate = cloudLinkAgentConfigCertificates.Value.ClientSigningCertificate
                });
            }

            return certificates;
        }

        /// <summary>
        /// Writes the specified certificate exchange request.
        /// </summary>
        /// <param name="certificateExchangeRequest">The certificate exchange request.</param>
        /// <param name="signingCertificate">The signing certificate.</param>
        /// <param name="encryptionCertificate">The encryption certificate.</param>
        internal void Write(CertificateExchangeRequest certificateExchangeRequest, TransportCertificateConfigurationData signingCertificate,
            TransportCertificateConfigurationData encryptionCertificate)
        {
            // Uses the same open, decode and parse steps as Read, but the broker element is chosen
            // by the request's AgentName.
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            var cloudLinkAgentConfiguration = (BrokerConfigurationSection)configuration.GetSection("outbound");
            var base64Configuration = Encoding.UTF8.GetString(Convert.FromBase64String(cloudLinkAgentConfiguration.Brokers[certificateExchangeRequest.AgentName].Value));

            var cloudLinkAgentConfigurationData = JsonConvert.DeserializeObject<CloudLinkAgentConfigurationData>(base64Configuration);

            // The agent certificates are stored as private Base64 data with their passwords; the
            // client certificates are stored as public Base64 data only.
            cloudLinkAgentConfigurationData.Certificates.Add(certificateExchangeRequest.EncryptionConfigurationIdentifier,
                new Dratavo.CloudLinkAgent.NetCore.Setup.CloudLinkAgentConfigurationCertificates
                {
                    AgentEncryptionCertificate = encryptionCertificate.PrivateCertificateBase64,
                    AgentEncryptionCertificatePassword = encryptionCertificate.Password,
                    AgentSigningCertificate = signingCertificate.PrivateCertificateBase64,
                    AgentSigningCertificatePassword = signingCertificate.Password,
                    ClientEncryptionCertificate = certificateExchangeRequest.ClientEncryptionCertificatePublicBase64,
                    ClientSigningCertificate = certificateExchangeRequest.ClientSigningCertificatePublicBase64
                });

            // Reverses the decoding in Read (serialize to JSON, encode as UTF-8, then Base64) and
            // assigns the result to the element that was read, so the other entries in the map are
            // kept.
            cloudLinkAgentConfiguration.Brokers[certificateExchangeRequest.AgentName].Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cloudLinkAgentConfigurationData)));

            // Changes reach the file only here; until then they exist only in the opened
            // configuration object.
            configuration.Save();
        }

        /// <summary>
        /// Adds the provided certificates to the stored configuration.
        /// </summary>
        /// <param name="certificates">The certificates.</param>
        internal void UpdateCloudLinkAgentConfigurationCertificates(IDictionary<string, CloudLinkAgentConfigurationCertificates> certificates)
        {
            // Works on the broker element chosen by _agentIdentifier, not one named in a request.
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            var cloudLinkAgentConfiguration = (BrokerConfigurationSection)configuration.GetSection("outbound");
            var base64Configuration = Encoding.UTF8.GetString(Convert.FromBase64String(cloudLinkAgentConfiguration.Brokers[_agentIdentifier].Value));

            var cloudLinkAgentConfigurationData = JsonConvert.DeserializeObject<CloudLinkAgentConfigurationData>(base64Configuration);

            // Entries are added one by one under their incoming keys, with all six fields copied
            // across; nothing already stored is removed.
            foreach (var certificate in certificates)
            {
                cloudLinkAgentConfigurationData.Certificates.Add(certificate.Key,
                    new Dratavo.CloudLinkAgent.NetCore.Setup.CloudLinkAgentConfigurationCertificates
                    {
                        AgentEncryptionCertificate = certificate.Value.AgentEncryptionCertificate,
                        AgentEncryptionCertificatePassword = certificate.Value.AgentEncryptionCertificatePassword,
                        AgentSigningCertificate = certificate.Value.AgentSigningCertificate,
                        AgentSigningCertificatePassword = certificate.Value.AgentSigningCertificatePassword,
                        ClientEncryptionCertificate = certificate.Value.ClientEncryptionCertificate,
                        ClientSigningCertificate = certificate.Value.ClientSigningCertificate
                    });
            }

            cloudLinkAgentConfiguration.Brokers[_agentIdentifier].Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cloudLinkAgentConfigurationData)));
            configuration.Save();
        }

        /// <summary>
        /// Removes the certificates from configuration.
        /// </summary>
        /// <param name="cloudLinkAgentCertificateDeletionRequest">The cloud link agent certificate deletion request.</param>
        internal void RemoveCertificatesFromConfig(CloudLinkAgentCertificateDeletionRequest cloudLinkAgentCertificateDeletionRequest)
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            var cloudLinkAgentConfiguration = (BrokerConfigurationSection)configuration.GetSection("outbound");
            var base64Configuration = Encoding.UTF8.GetString(Convert.FromBase64String(cloudLinkAgentConfiguration.Brokers[cloudLinkAgentCertificateDeletionRequest.AgentName].Value));

            var cloudLinkAgentConfigurationData = JsonConvert.DeserializeObject<CloudLinkAgentConfigurationData>(base64Configuration);
            // Only the entry for the request's EncryptionConfigurationIdentifier is removed; the
            // other entries are re-serialized unchanged.
            cloudLinkAgentConfigurationData.Certificates.Remove(cloudLinkAgentCertificateDeletionRequest.EncryptionConfigurationIdentifier);

            cloudLinkAgentConfiguration.Brokers[cloudLinkAgentCertificateDeletionRequest.AgentName].Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cloudLinkAgentConfigurationData)));

            // Passing true for forceSaveAll writes the configuration even when no change is
            // recorded.
            configuration.Save(ConfigurationSaveMode.Modified, true);
        }

        /// <summary>
        /// Loads each stored entry into a CryptographyCertificates set. The constructor arguments
        /// follow the order CertificateRotationManager.ExchangeClientCertificates uses: agent
        /// signing, client encryption, client signing, agent encryption. The agent certificates are
        /// decoded from Base64 and opened with their stored passwords; the client certificates take
        /// no password.
        /// </summary>
        private Dictionary<string, CryptographyCertificates> BuildCertificateObject(CloudLinkAgentConfigurationData cloudLinkAgentConfigurationData)
        {
            var certificates = new Dictionary<string, CryptographyCertificates>();

            foreach (var localCertificate in cloudLinkAgentConfigurationData.Certificates)
            {
                certificates.Add(localCertificate.Key, new CryptographyCertificates(
                        new X509Certificate2(
                            Convert.FromBase64String(localCertificate.Value.AgentSigningCertificate),
                            localCertificate.Value.AgentSigningCertificatePassword),
                        new X509Certificate2(
                            Convert.FromBase64String(localCertificate.Value.ClientEncryptionCertificate)),
                        new X509Certificate2(
                            Convert.FromBase64String(localCertificate.Value.ClientSigningCertificate)),
                        new X509Certificate2(
                            Convert.FromBase64String(localCertificate.Value.AgentEncryptionCertificate),
                            localCertificate.Value.AgentEncryptionCertificatePassword)
                    ));
            }

            return certificates;
        }
    }
}
