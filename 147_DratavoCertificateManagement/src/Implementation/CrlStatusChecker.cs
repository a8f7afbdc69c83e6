/*
 * Decides whether an X.509 certificate is listed as revoked by checking the CRLs named in its
 * distribution-points extension. IsRevoked converts the platform certificate to a BouncyCastle one
 * and collects its URI distribution points. For each URL it downloads, parses and verifies the
 * CRL, then looks the certificate up in it. A failure on one URL is traced and skipped, so a later
 * URL can still report revocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Dratavo.Diagnostics;

namespace Dratavo.CertificateManagement.Implementation;

public static class CrlStatusChecker
{
    /// <summary>
    /// The prefix match is case-sensitive, so a URL with an upper-case scheme is treated as
    /// unsupported.
    /// </summary>
    private static readonly string[] SupportedProtocolsPrefixes = {
            "http://",
            "https://",
            "ftp://"
        };
    public static bool IsRevoked(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate2, IProgramTrace trace)
    {
        if (certificate2 == null)
            throw new ArgumentNullException(nameof(certificate2));

        var certificate = ConvertCertificate(certificate2);

        foreach (var crlUrl in GetCrlDistributionPoints(certificate))
        {
            try
            {
                var crl = DownloadCrl(crlUrl);

                if (crl != null)
                {
                    // Verification runs before the lookup; on an issuer mismatch, a bad signature
                    // or a stale CRL it throws into the catch, so that list is never consulted.
                    VerifyCrl(crl, certificate, certificate2);
                    if (crl.IsRevoked(certificate))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // If we can't download or trust the CRL, we assume the certificate is not revoked
                trace.WriteException(TraceLevel.Exception, "Exception while checking certificate status", e);
            }
        }

        // Reached when there are no URLs, when every download was skipped or failed, or when no
        // verified CRL lists the certificate.
        return false;
    }

    private static X509Certificate? ConvertCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2? certificate2)
    {
        if (certificate2 == null)
        {
            return null;
        }

        var der = certificate2.RawData;
        var certParser = new X509CertificateParser();
        var bouncyCastleCertificate = certParser.ReadCertificate(der);
        return bouncyCastleCertificate;
    }

    private static void VerifyCrl(X509Crl crl, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate2)
    {
        // The chain is built only to find the issuer, and revocation checking is off so that
        // building it does not itself consult CRLs.
        using var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
        chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
        chain.Build(certificate2);
        if (chain.ChainElements.Count == 0)
            throw new InvalidOperationException("CRL issuer certificate not found");
        // Element 1 is the direct issuer. When the chain holds only the certificate, element 0 is
        // used, which passes the check below only if the certificate's subject equals its issuer.
        var issuer = ConvertCertificate(chain.ChainElements[chain.ChainElements.Count > 1 ? 1 : 0].Certificate)!;
        if (!crl.IssuerDN.Equivalent(certificate.IssuerDN) || !issuer.SubjectDN.Equivalent(certificate.IssuerDN))
            throw new InvalidOperationException("CRL issuer does not match certificate issuer");
        crl.Verify(issuer.GetPublicKey());
        // A CRL with no next-update time is accepted whatever its age.
        if (crl.NextUpdate != null && crl.NextUpdate.Value < DateTime.UtcNow)
            throw new InvalidOperationException("CRL is outdated");
    }

    private static X509Crl? DownloadCrl(string crlUrl)
    {
        if (SupportedProtocolsPrefixes.Any(crlUrl.StartsWith))
        {
            using var webClient = new WebClient();
            var data = webClient.DownloadData(new Uri(crlUrl));
            var crlParser = new X509CrlParser();
            return crlParser.ReadCrl(data);
        }
        // Returns null quietly, with no trace entry.
        return null;
    }

    private static List<string> GetCrlDistributionPoints(X509Certificate cert)
    {
        var urls = new List<string>();

        // Returns the extension wrapped in an OCTET STRING, which FromExtensionValue unwraps.
        var crldpExtension = cert.GetExtensionValue(new DerObjectIdentifier(X509Extensions.CrlDistributionPoints.Id));
        if (crldpExtension is null)
        {
            return urls;
        }

        var crldpExtensionObject = X509ExtensionUtilities.FromExtensionValue(crldpExtension);
        if (crldpExtensionObject is null)
        {
            return urls;
        }

        foreach (var distributionPoint in CrlDistPoint.GetInstance(crldpExtensionObject).GetDistributionPoints())
        {
            var distributionPointName = distributionPoint.DistributionPointName;
            if (distributionPointName is null)
            {
                continue;
            }

            // Names relative to the CRL issuer carry no URL.
            if (distributionPointName.PointType != DistributionPointName.FullName)
            {
                continue;
            }

            var generalNames = GeneralNames.GetInstance(distributionPointName.Name);

            foreach (var currentName in generalNames.GetNames())
            {
                if (currentName.TagNo != GeneralName.UniformResourceIdentifier)
                {
                    continue;
                }

                // URI general names are encoded as IA5String.
                var url = DerIA5String.GetInstance(currentName.Name).GetString();
                urls.Add(url);
            }
        }

        return urls;
    }
}
