using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Common.Certificate;

/// <summary>
/// Helper methods and properties for encryption certificate generation and storage using its public bytes.
/// </summary>
public interface ICertificateEncryptionUtilities
{
    /// <summary>
    /// Creates a DEK (data encryption key) at random, then encrypts it with the KEK encryption cert and returns the protected key byte[] and secured password for the matching DEK private key encryption key certificate.
    /// </summary>
    /// <param name="cert">The encryption cert to be used to protect a DEK key. Must have already been created and saved to the trust store.</param>
    /// <param name="base64KekEncrypted">The encrypted (by a global secret key) contents of the KEK key base base64 encoded. Required to be passed in so we don't use stale keys if they're rotated while the component is running.</param>
    /// <param name="dataEncryptionKeySecured">Returns the password for the matching DEK private key encryption key certificate, which must already be created and saved to the trust store.</param>
    /// <param name="dataEncryptionKeyBytes">Returns the DEK key (in bytes) which has been encrypted with the KEK (also in bytes).</param>
    void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes);

    /// <summary>
    /// Creates a new KEK encryption cert/key as well as a DEK encryption key. <br />
    /// Returns the KEK key encryption cert, the password for the matching KEK private key encryption certificate, and the DEK key (which is encrypted with the KEK and encoded as a base 64 string).
    /// </summary>
    /// <param name="componentName">Name of the component using the encryption certificate</param>
    /// <param name="numYearsValid">How many years the cert will be valid</param>
    /// <param name="certificateUtilities">ICertificateUtilities instance</param>
    /// <param name="keyEncryptionKeySecured">Returns the password that can be used to read the KEK's private key certificate. Will be saved in the trust store.</param>
    /// <param name="keyEncryptionKeyBytes">Returns the KEK key (in bytes) which has been encrypted with the KEK (also in bytes).</param>
    /// <param name="dataEncryptionKeySecured">Returns the password for the matching DEK private key encryption key certificate, which must already be created and saved to the trust store.</param>
    /// <param name="dataEncryptionKeyBytes">Returns the DEK key (in bytes) which has been encrypted with the KEK (also in bytes).</param>
    /// <returns>Returns the KEK key encryption server cert/key from the trust store that exists or was generated if it didn't exist already. The password for the server cert is returned through `keyEncryptionKeySecured`.</returns>
    (X509Certificate2 EncryptionCert, string Password) GenerateEncryptionCertForComponent(string componentName,
                                                                                          int numYearsValid,
                                                                                          ICertificateUtilities certificateUtilities,
                                                                                          out string keyEncryptionKeySecured,
                                                                                          out byte[] keyEncryptionKeyBytes,
                                                                                          out string dataEncryptionKeySecured,
                                                                                          out byte[] dataEncryptionKeyBytes);

    /// <summary>
    /// The cert password is based on the thumbprint and a global encryption key defined in the appsettings. Keys are salted using the current user and machine name.
    /// </summary>
    string BuildEncryptionCertPassword(string baseString);
}
