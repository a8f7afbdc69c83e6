/*
 * Answers certificate revocation queries by turning the request's raw certificate data into
 * X509Certificate2 objects. These are passed, with the request's OCSP URL, to
 * OcspClient.CheckRevocationStatus. When an issuer certificate is supplied, both certificates go
 * to the call; otherwise the overload without an issuer is used. The status OcspClient returns is
 * placed unchanged in the response.
 */
using System;
using Dratavo.CertificateManagement.Implementation;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    public class CertificateRevocationCheckerService : ICertificateRevocationCheckerService
    {
        /// <inheritdoc />
        public CertificateRevocationStatusCheckResponse CheckRevocationStatus(
            CertificateRevocationStatusCheckRequest certificateRevocationStatusCheckRequest)
        {
            if (certificateRevocationStatusCheckRequest == null)
            {
                throw new ArgumentNullException(nameof(certificateRevocationStatusCheckRequest));
            }

            // Both branches below need the certificate to check, so a missing one is rejected here
            // before any X509 object is built.
            if (certificateRevocationStatusCheckRequest.CertificateToCheck == null)
            {
                throw new ArgumentNullException(nameof(certificateRevocationStatusCheckRequest.CertificateToCheck));
            }

            // construct X509 objects
            if (certificateRevocationStatusCheckRequest.IssuerCertificate != null &&
                certificateRevocationStatusCheckRequest.CertificateToCheck != null)
            {
                // The second test always holds after the guard above, so the branch is chosen by
                // IssuerCertificate alone.
                var response = new CertificateRevocationStatusCheckResponse
                {
                    CertificateRevocationStatus = OcspClient.CheckRevocationStatus(
                        new X509Certificate2(certificateRevocationStatusCheckRequest.CertificateToCheck),
                        new X509Certificate2(certificateRevocationStatusCheckRequest.IssuerCertificate),
                        certificateRevocationStatusCheckRequest.OcspUrl)
                };

                return response;
            }
            else
            {
                // Reached when IssuerCertificate is null. OcspUrl is passed on as given, with no
                // check here.
                var response = new CertificateRevocationStatusCheckResponse
                {
                    CertificateRevocationStatus = OcspClient.CheckRevocationStatus(
                        new X509Certificate2(certificateRevocationStatusCheckRequest.CertificateToCheck),
                        certificateRevocationStatusCheckRequest.OcspUrl)
                };

                return response;
            }
        }
    }
}
