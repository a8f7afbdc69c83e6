using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.ApplicationDetails
{
    /// <summary>
    /// Application details.
    /// </summary>
    public class ApplicationDetailsV2
    {
        /// <summary>
        /// Application name
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ApplicationName { get; private set; }

        /// <summary>
        /// Application reference id.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ReferenceId { get; private set; }

        /// <summary>
        /// Tenant reference id.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TenantReferenceId { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public ApplicationDetailsV2()
        {
        }
    }
}
