/*
 * Turns the base64 certificate strings and passwords in CloudLinkAgentConfigurationData into
 * X509Certificate2 objects and bundles them into one CryptographyCertificates value. The agent's
 * two certificates are loaded together with their passwords, while the client's two are loaded
 * from their data alone. Blank input stops the load with an exception before a certificate is
 * built.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Dratavo.NetCore.X509.Abstractions;

namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    public static class CloudLinkAgentConfigurationDataExtensions
    {
        public static CryptographyCertificates GetCryptographyCertificates(this CloudLinkAgentConfigurationData configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Arguments are evaluated left to right, so a bad agent signing value fails before any
            // client certificate is read.
            return new CryptographyCertificates(
                GetPrivateCertificate(configuration.AgentSigningCertificate, configuration.AgentSigningCertificatePassword),
                GetPublicCertificate(configuration.ClientEncryptionCertificate),
                GetPublicCertificate(configuration.ClientSigningCertificate),
                GetPrivateCertificate(configuration.AgentEncryptionCertificate, configuration.AgentEncryptionCertificatePassword));
        }

        private static X509Certificate2 GetPublicCertificate(string base64Data)
        {
            // Null, empty or whitespace-only text is rejected here; text that is not valid base64
            // makes Convert.FromBase64String throw a FormatException instead.
            if (String.IsNullOrWhiteSpace(base64Data))
            {
                throw new ArgumentException(nameof(base64Data));
            }

            return new X509Certificate2(
                Convert.FromBase64String(base64Data));
        }

        private static X509Certificate2 GetPrivateCertificate(string base64Data, string password)
        {
            if (String.IsNullOrWhiteSpace(base64Data))
            {
                throw new ArgumentException(nameof(base64Data));
            }

            // A password is required, so certificate data with no password, or only whitespace,
            // cannot be loaded this way.
            if (String.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentException(nameof(password));
            }

            return new X509Certificate2(
                Convert.FromBase64String(base64Data),
                password);
        }
    }
}
