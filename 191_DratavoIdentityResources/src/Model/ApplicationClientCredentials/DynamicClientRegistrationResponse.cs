using Newtonsoft.Json;
using System;

namespace Dratavo.Identity.Resources.Model.ApplicationClientCredentials
{
    /// <summary>
    /// Dynamic Client Registration Response
    /// </summary>
    public class DynamicClientRegistrationResponse
    {
        /// <summary>
        /// Company Application ID
        /// </summary>
        [JsonProperty]
        public int CompanyApplicationId { get; set; }

        /// <summary>
        /// Type of Client
        /// </summary>
        [JsonProperty]
        public int Type { get; set; }

        /// <summary>
        /// Client Id
        /// </summary>
        [JsonProperty]
        public string ClientId { get; set; }

        /// <summary>
        /// Creation Date
        /// </summary>
        [JsonProperty]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Updated Date
        /// </summary>
        [JsonProperty]
        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        [JsonConstructor]
        public DynamicClientRegistrationResponse()
        {
        }
    }
}
