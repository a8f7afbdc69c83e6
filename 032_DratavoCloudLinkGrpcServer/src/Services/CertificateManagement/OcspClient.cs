using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using Dratavo.CloudLink.Abstractions.Data;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    /// <summary>
    /// Asks an OCSP responder (RFC 6960, HTTP POST) for the revocation status of a certificate.
    /// </summary>
    public static class OcspClient
    {
        /// <summary>
        /// Shared by every check so connections are reused.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Checks the certificate, with its issuer taken from the certificate chain built on this machine.
        /// </summary>
        public static CertificateRevocationStatus CheckRevocationStatus(X509Certificate2 certificate, string ocspUrl)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            using (var chain = new X509Chain())
            {
                // The chain is only used to find the issuer, so revocation is not checked while
                // building it. The result of Build is ignored, so an untrusted chain still
                // supplies its issuer.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(certificate);
                // Element 0 is the certificate itself. A certificate whose issuer cannot be found
                // leaves a single element.
                if (chain.ChainElements.Count < 2)
                {
                    throw new InvalidOperationException("The issuer of the certificate could not be found.");
                }

                return CheckRevocationStatus(certificate, chain.ChainElements[1].Certificate, ocspUrl);
            }
        }

        /// <summary>
        /// Checks the certificate against the responder; the URL falls back to the one in the
        /// certificate's Authority Information Access extension.
        /// </summary>
        public static CertificateRevocationStatus CheckRevocationStatus(X509Certificate2 certificate, X509Certificate2 issuer, string ocspUrl)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));
            if (issuer == null) throw new ArgumentNullException(nameof(issuer));

            var parser = new X509CertificateParser();
            var bcCertificate = parser.ReadCertificate(certificate.RawData);
            var bcIssuer = parser.ReadCertificate(issuer.RawData);
            var url = string.IsNullOrWhiteSpace(ocspUrl) ? GetOcspUrl(bcCertificate) : ocspUrl;
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("No OCSP responder URL is given or found in the certificate.", nameof(ocspUrl));
            }

            // The id holds SHA-1 hashes of the issuer's name and key plus the serial number. The
            // reply is matched against this same id.
            var id = new CertificateID(CertificateID.HashSha1, bcIssuer, bcCertificate.SerialNumber);
            var generator = new OcspReqGenerator();
            generator.AddRequest(id);
            var request = generator.Generate();

            var content = new ByteArrayContent(request.GetEncoded());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/ocsp-request");
            // This blocks the calling thread for the whole round trip, bounded only by the shared
            // client's timeout.
            using (var response = HttpClient.PostAsync(url, content).GetAwaiter().GetResult())
            {
                // A non-2xx reply throws instead of returning Unknown.
                response.EnsureSuccessStatusCode();
                var ocspResponse = new OcspResp(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                // Responder errors such as malformed request, tryLater or unauthorized map to
                // Unknown.
                if (ocspResponse.Status != OcspRespStatus.Successful)
                {
                    return CertificateRevocationStatus.Unknown;
                }

                var basic = (BasicOcspResp)ocspResponse.GetResponseObject();
                // A reply may carry entries for other certificates; only the one matching the
                // requested id counts.
                var single = basic.Responses.FirstOrDefault(r => r.GetCertID().Equals(id));
                if (single == null)
                {
                    return CertificateRevocationStatus.Unknown;
                }

                var status = single.GetCertStatus();
                if (status == CertificateStatus.Good)
                {
                    return CertificateRevocationStatus.Good;
                }

                return status is RevokedStatus ? CertificateRevocationStatus.Revoked : CertificateRevocationStatus.Unknown;
            }
        }

        private static string GetOcspUrl(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            var extension = certificate.GetExtensionValue(X509Extensions.AuthorityInfoAccess);
            if (extension == null)
            {
                return null;
            }

            // The extension value is an OCTET STRING wrapping the AIA sequence. Only OCSP entries
            // with a URI location are taken, and the first one wins.
            var access = AuthorityInformationAccess.GetInstance(Asn1Object.FromByteArray(extension.GetOctets()));
            return access.GetAccessDescriptions()
                .Where(d => d.AccessMethod.Equals(AccessDescription.IdADOcsp) && d.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                .Select(d => DerIA5String.GetInstance(d.AccessLocation.Name).GetString())
                .FirstOrDefault();
        }
    }
}
