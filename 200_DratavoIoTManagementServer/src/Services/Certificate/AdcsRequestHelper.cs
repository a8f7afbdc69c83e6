/*
 * Chooses one request builder for the current OS and forwards enrollment calls to it. The first
 * candidate that reports OS support is kept. When none qualifies, both public methods throw
 * PlatformNotSupportedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    internal class AdcsRequestHelper
    {
        private readonly AdcsRequestBuilder _requestBuilder;

        public AdcsRequestHelper(X509Certificate2 enrollmentAgentCertificate)
        {
            // The array order is the priority order; only one candidate is listed, so the field
            // stays null if it lacks OS support.
            var requestBuilders = new AdcsRequestBuilder[]
            {
                new AdcsRequestBuilderCertEnroll(enrollmentAgentCertificate),
            };

            for (var i = 0; i < requestBuilders.Length; i++)
            {
                if (requestBuilders[i].IsSupportedByOs)
                {
                    _requestBuilder = requestBuilders[i];
                    break;
                }
            }
        }

        public X509Certificate2 GetEnrollmentAgentCertificate()
        {
            if (_requestBuilder != null)
            {
                return _requestBuilder.EnrollmentAgentCertificate;
            }

            throw new PlatformNotSupportedException();
        }

        public async Task<KeyRequestData> GetRequestMessage(CertificateTemplate certificateTemplate,
            IDeviceMacrosResolver macrosResolver,
            int providerType,
            bool machineContext,
            CancellationToken cancellationToken)
        {
            // The chosen builder is fixed at construction, so an unsupported OS fails here on
            // every call.
            if (_requestBuilder != null)
            {
                return await _requestBuilder.GetRequestMessageAsync(certificateTemplate, macrosResolver, providerType, machineContext, cancellationToken);
            }

            throw new PlatformNotSupportedException();
        }
    }
}
