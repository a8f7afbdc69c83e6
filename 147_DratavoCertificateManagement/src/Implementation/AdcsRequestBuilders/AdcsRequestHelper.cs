/*
 * Chooses the first ADCS request builder that reports support on the current OS and forwards
 * enrollment-agent and request-message calls to it. The candidate list holds just one builder,
 * CertEnroll, so the helper works only where that builder is supported. Each public method throws
 * PlatformNotSupportedException if no builder was selected.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Dratavo.CertificateManagement.Model;

namespace Dratavo.CertificateManagement.Implementation.AdcsRequestBuilders
{
    internal class AdcsRequestHelper
    {
        /// <summary>
        /// Stays null when no candidate supports the OS, which is why every method checks it before
        /// delegating.
        /// </summary>
        private readonly AdcsRequestBuilder? _requestBuilder;

        public AdcsRequestHelper(X509Certificate2 enrollmentAgentCertificate, ILogger trace)
        {
            // The candidates are listed in order of preference, and the loop keeps the first
            // supported one.
            var builders = new AdcsRequestBuilder[]
            {
                    new AdcsRequestBuilderCertEnroll(enrollmentAgentCertificate, trace),
            };

            foreach (var builder in builders)
            {
                if (builder.IsSupportedByOs)
                {
                    _requestBuilder = builder;
                    break;
                }
            }
        }

        public X509Certificate2 GetEnrollmentAgentCertificate()
        {
            if (_requestBuilder == null)
            {
                throw new PlatformNotSupportedException();
            }
            return _requestBuilder.EnrollmentAgentCertificate!;
        }

        public KeyRequestData GetRequestMessage(CertificateTemplate certificateTemplate, IDictionary<string, string?> subjectParameters, int providerType, bool machineContext)
        {
            if (_requestBuilder == null)
            {
                throw new PlatformNotSupportedException();
            }
            return _requestBuilder.GetRequestMessage(certificateTemplate, subjectParameters, providerType, machineContext);
        }

        /// <summary>
        /// Renewal works from an existing certificate, so it needs no template, subject parameters
        /// or provider type.
        /// </summary>
        public KeyRequestData GetRenewalRequestMessage(X509Certificate2 certificate, bool machineContext)
        {
            if (_requestBuilder == null)
            {
                throw new PlatformNotSupportedException();
            }
            return _requestBuilder.GetRenewalRequestMessage(certificate, machineContext);
        }
    }
}
