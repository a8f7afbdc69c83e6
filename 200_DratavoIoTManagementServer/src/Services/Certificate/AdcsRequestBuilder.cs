/*
 * Defines the base for request builders that produce key request data for a certificate template.
 * Each concrete builder reports whether it works on the current OS. The base keeps the enrollment
 * agent certificate given at construction and offers a shared helper that finds the common name in
 * a resolved subject.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public abstract class AdcsRequestBuilder
    {
        public abstract bool IsSupportedByOs { get; }
        private readonly X509Certificate2 enrollmentAgentCertificate;

        protected AdcsRequestBuilder(X509Certificate2 enrollmentAgentCertificate)
        {
            this.enrollmentAgentCertificate = enrollmentAgentCertificate;
        }

        public X509Certificate2 EnrollmentAgentCertificate => enrollmentAgentCertificate;

        public abstract Task<KeyRequestData> GetRequestMessageAsync(CertificateTemplate certificateTemplate,
            IDeviceMacrosResolver macrosResolver,
            int providerType,
            bool machineContext,
            CancellationToken cancellationToken);

        /// <summary>
        /// Example: "CN=dev01, O=Org" splits on commas into "CN=dev01" and " O=Org". The first part
        /// splits on '=' into "CN" and "dev01", the prefix matches case-insensitively, and "dev01"
        /// is returned. Only the text up to a second '=' is kept. If no CN is found, the unresolved
        /// template is returned, not the resolved subject.
        /// </summary>
        protected static async Task<string> ExtractRequesterAsync(string subjectTemplate, IDeviceMacrosResolver macrosResolver, CancellationToken cancellationToken)
        {
            const string CommonNamePrefix = "cn";

            string resolvedSubject = await macrosResolver.ResolveAsync(subjectTemplate, cancellationToken);

            foreach (var parts in resolvedSubject.Split(
                         new[] { "," },
                         StringSplitOptions.RemoveEmptyEntries))
            {
                var split = parts.Split(
                    new[] { "=" },
                    StringSplitOptions.RemoveEmptyEntries);

                if (split.Length < 2)
                {
                    continue;
                }

                if (!string.Equals(split[0].Trim(), CommonNamePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                return split[1].Trim();
            }

            return subjectTemplate;
        }
    }
}
