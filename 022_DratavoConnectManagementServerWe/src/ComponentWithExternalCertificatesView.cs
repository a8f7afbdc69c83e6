using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// External certificates grouped by owning component. The three lists are computed on each read
    /// and serialized as output, and each owner appears only once.
    /// </summary>
    public class ComponentWithExternalCertificatesView
    {
        [JsonProperty("connectRootThumbprint")]
        [JsonPropertyName("connectRootThumbprint")]
        public string ConnectRootThumbprint { get; set; }

        [JsonProperty("connectRootValidationResult")]
        [JsonPropertyName("connectRootValidationResult")]
        public CertificateItemValidationResult ConnectRootValidationResult { get; set; }

        /// <summary>
        /// The list of <see cref="ComponentType"/> that have external non-static certificates deployed
        /// i.e. Certificate Store
        /// </summary>
        [JsonProperty("withThirdPartyCertificates")]
        [JsonPropertyName("withThirdPartyCertificates")]
        public IReadOnlyList<ComponentType> WithThirdPartyCertificates => 
            ExternalSystemCertificates
                .Where(x => !x.IsFromTrustStore)
                .Select(x => x.Owner)
                .Distinct()
                .ToList();

        /// <summary>
        /// The list of <see cref="ComponentType"/> that have external static certificates deployed 
        /// i.e. Trust Store
        /// </summary>
        [JsonProperty("withTrustStoreCertificates")]
        [JsonPropertyName("withTrustStoreCertificates")]
        public IReadOnlyList<ComponentType> WithTrustStoreCertificates => 
            ExternalSystemCertificates
                .Where(x => x.IsFromTrustStore)
                .Select(x => x.Owner)
                .Distinct()
                .ToList();

        /// <summary>
        /// The list of <see cref="ComponentType"/> that have any valid external certificates deployed in either certificate store or trust store
        /// </summary>
        [JsonProperty("allWithExternalCertificates")]
        [JsonPropertyName("allWithExternalCertificates")]
        public IReadOnlyList<ComponentType> AllWithExternalCertificates =>
            ExternalSystemCertificates
                .Select(x => x.Owner)
                .Distinct()
                .ToList();

        /// <summary>
        /// Initialised to an empty list so the computed lists above never see null by default.
        /// Setting it to null makes them throw.
        /// </summary>
        [JsonProperty("externalSystemCertificates")]
        [JsonPropertyName("externalSystemCertificates")]
        public List<ExternalSystemCertificateView> ExternalSystemCertificates { get; set; } = new List<ExternalSystemCertificateView>();
    }
}
