using Newtonsoft.Json;
using System;

namespace Dratavo.Identity.Resources.Model.TenantAdminApiResponse
{
    /// <summary>
    /// Class for holding tenant admin api response
    /// </summary>
    public class TenantAdminApiResponseV2
    {
        /// <summary>
        /// Tenant admin reference id
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ReferenceId { get; private set; }

        /// <summary>
        /// Tenant admin first name
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ContactPersonFirstName { get; private set; }

        /// <summary>
        /// Tenant admin last name
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ContactPersonLastName { get; private set; }

        /// <summary>
        /// Tenant admin email
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ContactPersonEmail { get; private set; }

        /// <summary>
        /// Reset password link
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Uri ResetPasswordLink { get; private set; }
    }
}
