using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Dratavo.IoT.NetStandardCommon.Certificate
{
    /// <summary>
    /// Extends the lite interface with members that take dependencies the lite interface must not
    /// take.
    /// </summary>
    public interface ICertificateUtilities : ICertificateUtilitiesLite
    {
        /// <summary>
        /// When isClientCert is false, a server certificate is generated; alternateNames supplies
        /// the certificate's alternative names.
        /// </summary>
        X509Certificate2 GenerateCertificateFromRoot(X509Certificate2 rootCertificate, string subject, X500DistinguishedName issuerName, DateTimeOffset certificateExpiryDate, List<string> alternateNames, string friendlyName, bool isClientCert = false);
        (X509Certificate2 cert, RSAParameters privateKey) GenerateCACertificate(X500DistinguishedName subjectName, string friendlyName, int numYearsValid, string password = null, bool includeKey = false, int keyStrength = 2048);
        /// <summary>
        /// The key is returned as raw RSA parameters, so callers hold key material outside the
        /// certificate.
        /// </summary>
        RSAParameters GetPrivateKey(X509Certificate2 cert);
        /// <summary>
        /// rawData is written to certPath.
        /// </summary>
        void AddCertificateToDisk(byte[] rawData, string certPath);

        /// <summary>
        /// Generates an encryption certificate file for a specific component using the valid client certificate name and a generated secret, and
        /// reports back both the plain text and encrypted version of the generated KEK and generate internal DEK.
        /// Assumption is that the client certificates for the components are valid.
        /// </summary>
        /// <param name="componentName">The client certificate name of the component.</param>
        /// <param name="numYearsValid">The duration to keep the certificate valid for in years (0-100).</param>
        /// <param name="keyEncryptionKeySecured">The encrypted string for KEK.</param>
        /// <param name="keyEncryptionKeyBytes">The byte array (plain text) for KEK.</param>
        /// <param name="dataEncryptionKeySecured">The encrypted string for DEK.</param>
        /// <param name="dataEncryptionKeyBytes">The byte array (plain text) for DEK.</param>
        /// <returns>The generated encryption certificate and its secret.</returns>
        (X509Certificate2 cert, string secret) GenerateEncryptionCertForComponent(string componentName, int numYearsValid, out string keyEncryptionKeySecured,
            out byte[] keyEncryptionKeyBytes, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes);

        /// <summary>
        /// Generates an internal DEK for a specific component by using the KEK encryption certificate, and reports back
        /// both the plain text and encrypted version of that DEK. The encrypted DEK is meant to be stored, and the plain text
        /// DEK is meant to be used immediately in this component's memory.
        /// </summary>
        /// <param name="cert">The component's encryption certificate</param>
        /// <param name="dataEncryptionKeySecured">The encrypted version of the generated DEK.</param>
        /// <param name="dataEncryptionKeyBytes">The plain text version of the generated DEK.</param>
        void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes);
        /// <summary>
        /// Must produce the same password as the encryption-utilities variant, so that certificates
        /// built by either can be opened by the other.
        /// </summary>
        string BuildEncryptionCertPassword(string baseString);
    }
}
