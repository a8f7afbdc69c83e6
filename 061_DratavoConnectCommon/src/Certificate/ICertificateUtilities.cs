using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.Certificate;

/// <summary>
/// Covers generation, validation, export and trust store lookup.
/// GenerateEncryptionCertForComponent, GenerateDekByEncryptionCertForComponent and
/// BuildEncryptionCertPassword match ICertificateEncryptionUtilities, except that the generate
/// method here takes no ICertificateUtilities argument.
/// </summary>
public interface ICertificateUtilities
{
    /// <summary>
    /// Validates the client cert (and private key) bytes against the root cert to perform full chain validation
    /// </summary>
    /// <returns>True if the certificate is valid and matches the given root</returns>
    bool ValidateClientCertificateWithRoot
    (
        X509Certificate2 clientCertificate, // Root + Client Cert with private key
        X509Certificate2Collection rootCertificate
    );

    /// <summary>
    /// Use the passed in values from outData to save the cert data byte[] to a .pfx file and the password and thumbprint as a text file.
    /// </summary>
    /// <param name="directoryName">The target directory (either fully rooted or relative to the execution path of the application</param>
    /// <param name="fileNameCertificate">The Pfx certificate file. Must have .pfx extension.</param>
    /// <param name="fileNamePassword">The conents of the password file.</param>
    /// <param name="certificateDataStream">The cert data to be saved. Throws an exception if it cannot be converted to a cert.</param>
    /// <param name="certificatePasswordSecured">The certificate password. Set to null or empty string to leave unprotected.</param>
    Task<bool> TryCopyCertificateByteDataToFile
    (
        string directoryName,
        string fileNameCertificate,
        string fileNamePassword,
        Stream certificateDataStream,
        string certificatePasswordSecured
    );

    /// <summary>
    /// Takes raw certificate bytes and no password argument.
    /// </summary>
    string GetThumbprintFromCertificateData(byte[] certificateData);

    /// <summary>
    /// Generates a server certificate (private and public key) using
    /// the specified root cert and values passed to Generate the cert.
    /// </summary>
    /// <param name="rootCertificate">Root CA Certificate that signs the server certificate</param>
    /// <param name="subject">Name of the cert to be created, usually matches the fqdn of the service as well as the AlternateNames if applicable</param>
    /// <param name="alternateNames">The server's alternate names (SubjectAlternateNames)</param>
    /// <param name="friendlyName">Whatever name you want. Usually set to the component name this certificate will be used with.</param>
    /// <param name="isClientCert">Whether this certificate is a client cert or not</param>
    /// <param name="extensions">Extensions to add to the certificate. Defaults to null.</param>
    /// <param name="keyStrength">The key length, defaults to 4096</param>
    /// <returns>Newly generated server certificate with both the public and private portion of the certificate</returns>
    X509Certificate2 GenerateCertificateFromRoot
    (
        X509Certificate2 rootCertificate,
        string subject,
        X500DistinguishedName issuerName,
        DateTimeOffset certificateExpiryDate,
        List<string> alternateNames,
        string friendlyName,
        bool isClientCert = false,
        IList<X509Extension> extensions = null,
        int keyStrength = 4096
    );

    /// <summary>
    /// Generates a Certificate Authority certificate (private and public key) using
    /// the specified values to Generate the cert
    /// </summary>
    /// <param name="subjectName">The subject of the certificate. Example: <i>"CN=DRATAVO One Calendar, OU=DRATAVO Connect, O=DRATAVO, C=CA"</i> </param>
    /// <param name="friendlyName">The friendly name</param>
    /// <param name="numYearsValid">Number of years to set for expiration from now</param>
    /// <param name="password">The certificate password</param>
    /// <param name="includeKey">Whether to include the key</param>
    /// <param name="keyStrength">Key strength in bits</param>
    /// <returns>Newly generated Certificate Authority certificate (cert, keys)</returns>
    (X509Certificate2 Certificate, RSAParameters CertificateKey) GenerateCACertificate(X500DistinguishedName subjectName, string friendlyName, int numYearsValid, string password = null, bool includeKey = false, int keyStrength = 4096);

    /// <summary>
    /// Retrieves the private key from a certificate.
    /// </summary>
    /// <param name="cert">The cert whose private key you want.</param>
    /// <returns>The parameters of the certificate.</returns>
    RSAParameters GetPrivateKey(X509Certificate2 cert);

    /// <summary>
    /// Creates a new encryption cert/key as well as a derived key from that key and returns both.
    /// </summary>
    (X509Certificate2 EncryptionCert, string Password) GenerateEncryptionCertForComponent(string componentName, int numYearsValid, out string keyEncryptionKeySecured, out byte[] keyEncryptionKeyBytes, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes);

    /// <summary>
    /// base64KekEncrypted is passed on each call rather than held, so a rotated KEK is used on the
    /// next call.
    /// </summary>
    void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes);

    /// <summary>
    /// The cert password is based on the thumbprint and a global encryption key defined in the appsettings. Keys are salted using the current user and machine name.
    /// </summary>
    string BuildEncryptionCertPassword(string baseString);
    /// <summary>
    /// Defaults to Pfx. Pass X509ContentType.Cert to get the public certificate only.
    /// </summary>
    string ConvertToBase64String(X509Certificate2 cert, X509ContentType contentType = X509ContentType.Pfx);

    /// <summary>
    /// Takes the password in plain form, unlike the Secured parameters elsewhere in this interface.
    /// </summary>
    Task<MemoryStream> ExportCertPfxInMemoryZipAsync(X509Certificate2 cert, string outputFileName, string plainPassword);

    /// <summary>
    /// Also takes a plain password. The password file name is password.txt unless another is given.
    /// </summary>
    Task<MemoryStream> ExportToZipStreamAsync(byte[] plainCertificateBytes, string certificateFileName, string plainPassword, string passwordFileName = "password.txt");

    (X509Certificate2 httpCertificate, X509Certificate2 httpRootCertificate) GetHttpCertificatesFromTrustStore
    (
        string httServerCertificateThumbprint,
        string httpRootCertificateThumbprint
    );

	/// <summary>
	/// Retrieves a specific certificate by thumbprint from the local machine certificate store. Returns null if not found.
	/// </summary>
	/// <param name="thumbprint">The thumbprint of the certificate to retrieve.</param>
	/// <param name="isRoot">Specify the certificate store.</param>
	/// <returns>The X509Certificate2 object matching the thumbprint, or null if not found.</returns>
	X509Certificate2 GetCertificateFromLocalTrustStore(string thumbprint, bool isRoot = false);
}
