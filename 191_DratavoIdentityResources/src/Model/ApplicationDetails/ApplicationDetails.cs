using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.ApplicationDetails
{
    /// <summary>
    /// Application details.
    /// </summary>
    public class ApplicationDetails: ApplicationDetailsV2
    {
        /// <summary>
        /// Application id.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Id { get; private set; }

        /// <summary>
        /// Tenant id.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int TenantId { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public ApplicationDetails()
        {
        }
    }
}
