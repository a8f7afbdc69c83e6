/*
 * Validates a server-authentication certificate in the local machine's personal store, found by
 * subject name. Matches are filtered to those allowed for server authentication and holding a
 * private key, and the one with the latest expiry is kept. That certificate must then not be
 * expired, must be version 3 or later, and must not use a SHA-1 signature. Each failure writes its
 * own error text and returns Failed.
 */
using System.Management.Automation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.PowerShell;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>Tests Certificate by computer name.</summary>
[Cmdlet(VerbsDiagnostic.Test, "CloudLinkCertificate", SupportsShouldProcess = true)]
public sealed class TestCloudLinkCertificate : BaseShouldProcessCmdlet
{
    /// <summary>
    /// This is the standard extended key usage OID for TLS server authentication.
    /// </summary>
    private const string ServerAuthenticationOid = "1.3.6.1.5.5.7.3.1";

    public TestCloudLinkCertificate()
        : base(Listeners.FileAuditListener, "CloudLink Certificate")
    {
    }

    /// <summary>Certificate Subject.</summary>
    [Parameter(Mandatory = true, Position = 0)]
    [ValidateNotNullOrEmpty]
    public string CertificateSubject { get; set; }

    /// <inheritdoc />
    public override void CommandLineArgumentsForLogging(ICommandLineBuilder builder)
    {
        builder.Add(() => CertificateSubject);
    }

    /// <inheritdoc />
    protected override Result OperationImplementation()
    {
        // Only StoreName.My under LocalMachine is searched, which the not-found message repeats.
        using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        X509Certificate2 certificate = null;

        try
        {
            store.Open(OpenFlags.ReadOnly);
            // With validOnly false, expired or untrusted certificates are still returned, so
            // expiry is checked explicitly below.
            var certificates = store.Certificates.Find(X509FindType.FindBySubjectName, CertificateSubject, false);

            if (certificates.Count == 0)
            {
                WriteObject("Error: Certificate not found or installed in incorrect certificate store. (StoreName: My, StoreLocation: Local Machine)");
                return Result.Failed;
            }

            // Filtering happens before ordering, so a newer certificate without a private key
            // cannot hide an older usable one.
            certificate = certificates
                .OfType<X509Certificate2>()
                .Where(IsCertificateAllowedForServerAuth)
                .Where(DoesCertificateHaveAnAccessiblePrivateKey)
                .OrderByDescending(certificate => certificate.NotAfter)
                .FirstOrDefault();

            if (certificate == null)
            {
                WriteObject("Error: Found certificate did not pass validation. Possible reasons for failure are: No private key, extended key usage without server auth.");
                return Result.Failed;
            }

            // NotAfter and DateTime.Now are both local time, so the comparison is consistent.
            if (certificate.NotAfter < DateTime.Now)
            {
                WriteObject("Error: Found certificate is expired.");
                return Result.Failed;
            }

            if (certificate.Version < 3)
            {
                WriteObject("Error: Found certificate is not version 3.");
                return Result.Failed;
            }

            // The friendly name is compared in lowercase, so for example "sha1RSA" is rejected
            // while "sha256RSA" passes.
            if (certificate.SignatureAlgorithm.FriendlyName.ToLower().Contains("sha1"))
            {
                WriteObject("Error: Found certificate uses SHA-1 which has been deprecated.");
                return Result.Failed;
            }

            return Result.Succeeded;
        }
        catch (CryptographicException e)
        {
            // Cryptographic errors include the full exception text after a short prefix.
            WriteObject($"Failed to read certificate. {e}");
            return Result.Failed;
        }
        catch (Exception ex)
        {
            WriteObject(ex.ToString());
            return Result.Failed;
        }
    }

    /// <summary>
    /// A certificate with no enhanced key usage extension is accepted, since it is not restricted.
    /// If any such extension is present, the certificate passes only when one of them lists the
    /// server authentication OID. For example, a certificate with only client authentication is
    /// rejected.
    /// </summary>
    private static bool IsCertificateAllowedForServerAuth(X509Certificate2 certificate)
    {
        var forServerAuth = false;

        foreach (var extension in certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>())
        {
            forServerAuth = true;
            foreach (var oid in extension.EnhancedKeyUsages)
            {
                if (string.Equals(oid.Value, ServerAuthenticationOid, StringComparison.Ordinal))
                {
                    return true;
                }
            }
        }

        return !forServerAuth;
    }

    private static bool DoesCertificateHaveAnAccessiblePrivateKey(X509Certificate2 certificate)
    {
        // HasPrivateKey only shows that a key is associated with the certificate; the key itself
        // is not opened here.
        return certificate.HasPrivateKey;
    }
}
