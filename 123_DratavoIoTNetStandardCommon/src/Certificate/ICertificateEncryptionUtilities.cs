using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.NetStandardCommon.Certificate
{
    /// <summary>
    /// Each generated DEK comes in two forms: the encrypted one to store and the plain bytes to use
    /// in memory straight away.
    /// </summary>
    public interface ICertificateEncryptionUtilities
    {
        /// <summary>
        /// Generates an internal encryption DEK for a specific component by using the KEK encryption certificate, and reports back
        /// both the plain text and encrypted version of that DEK. The encrypted DEK is meant to be stored, and the plain text
        /// DEK is meant to be used immediately in this component's memory.
        /// </summary>
        /// <param name="cert">The component's encryption certificate</param>
        /// <param name="dataEncryptionKeySecured">The encrypted version of the generated DEK.</param>
        /// <param name="dataEncryptionKeyBytes">The plain text version of the generated DEK.</param>
        void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes);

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
        (X509Certificate2 cert, string secret) GenerateEncryptionCertForComponent(string componentName, int numYearsValid,
            ICertificateUtilities certificateUtilities, out string keyEncryptionKeySecured, out byte[] keyEncryptionKeyBytes,
            out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes);
        /// <summary>
        /// The same base string must produce the same password, or a stored encryption certificate
        /// can no longer be opened.
        /// </summary>
        string BuildEncryptionCertPassword(string baseString);
    }
}
