/*
 * Base class for ADCS request builders. It keeps the enrollment agent certificate given at
 * construction and declares the members that subclasses implement to build new and renewal request
 * messages. Its static helpers fill a subject template from parameters and pull the common name
 * out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Dratavo.CertificateManagement.Model;
using Dratavo.Utilities.Extensions;

namespace Dratavo.CertificateManagement.Implementation.AdcsRequestBuilders
{
    internal abstract class AdcsRequestBuilder
    {
        private readonly X509Certificate2 _enrollmentAgentCertificate;

        public abstract bool IsSupportedByOs { get; }

        public abstract KeyRequestData GetRequestMessage(
            CertificateTemplate certificateTemplate,
            IDictionary<string, string> subjectParameters,
            int providerType,
            bool machineContext);

        public abstract KeyRequestData GetRenewalRequestMessage(
            X509Certificate2 certificate,
            bool machineContext);

        protected AdcsRequestBuilder(X509Certificate2 enrollmentAgentCertificate)
        {
            _enrollmentAgentCertificate = enrollmentAgentCertificate;
        }

        public X509Certificate2 EnrollmentAgentCertificate => _enrollmentAgentCertificate;

        protected static string ProcessSubjectParameters(string subjectTemplate, IDictionary<string, string> subjectParameters)
        {
            string result = subjectTemplate.ReplaceParameters(subjectParameters);
            // Any '%' left after substitution is treated as an unresolved reference, so the method
            // throws.
            if (result.Contains('%'))
                throw new InvalidOperationException("Cannot resolve all device/user references in the subject line.");

            return result;
        }

        protected static string ExtractRequester(string subjectTemplate, IDictionary<string, string> subjectParameters)
        {
            // Returns the first CN value, trimmed. For example, "O=X, CN = host1" splits into
            // "O=X" and " CN = host1", and the second gives "host1". A value containing ',' or '='
            // is cut at that character.
            foreach (var name in ProcessSubjectParameters(subjectTemplate, subjectParameters).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
            {
                var tokens = name.Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                var hasValidTokens = tokens.Length >= 2;
                var isCommonNameTokenFound = hasValidTokens && string.Equals(tokens[0].Trim(), "cn", StringComparison.OrdinalIgnoreCase);
                if (hasValidTokens && isCommonNameTokenFound)
                {
                    return tokens[1].Trim();
                }
            }
            // When no CN entry exists, the raw template is returned rather than the substituted
            // subject.
            return subjectTemplate;
        }
    }
}
