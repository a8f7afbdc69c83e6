using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.TenantSpecificUrlRegistrationApiResponse
{
    /// <summary>
    /// Class for holding tenant specifc url registration api response
    /// </summary>
    public class TenantSpecificUrlRegistrationApiResponse: TenantSpecificUrlRegistrationApiResponseV2
    {
        /// <summary>
        ///  Tenant id
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int TenantId { get; private set; }

        /// <summary>
        ///  Application id
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int ApplicationId { get; private set; }
    }
}
