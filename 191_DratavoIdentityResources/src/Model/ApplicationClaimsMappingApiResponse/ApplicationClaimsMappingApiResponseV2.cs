namespace Dratavo.Identity.Resources.Model.ApplicationClaimsMappingApiResponse
{
    using Newtonsoft.Json;
    using Dratavo.Identity.Resources.Model.ClaimMapping;
    using System.Collections.Generic;

    /// <summary>
    /// Claims mapping saved intiall for the application
    /// </summary>
    public class ApplicationClaimsMappingApiResponseV2
    {
        /// <summary>
        /// Application Reference Id.
        /// </summary>
        [JsonProperty]
        public string ApplicationReferenceId { get; private set; }

        /// <summary>
        /// List of Application to System Attributes.
        /// </summary>
        [JsonProperty]
        public List<AppliactionToSystemAttributeMapping> appliactionToSystemAttributeMappings { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public ApplicationClaimsMappingApiResponseV2()
        {
        }
    }
}
