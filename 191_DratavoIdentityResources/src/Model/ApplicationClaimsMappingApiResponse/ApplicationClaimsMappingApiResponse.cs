namespace Dratavo.Identity.Resources.Model.ApplicationClaimsMappingApiResponse
{
    using Newtonsoft.Json;
    using Dratavo.Identity.Resources.Model.ClaimMapping;

    /// <summary>
    /// Claims mapping saved intiall for the application
    /// </summary>
    public class ApplicationClaimsMappingApiResponse: ApplicationClaimsMappingApiResponseV2
    {
        /// <summary>
        /// Application Id.
        /// </summary>
        [JsonProperty]
        public int ApplicationId { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public ApplicationClaimsMappingApiResponse()
        {
        }
    }
}
