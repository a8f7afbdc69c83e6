/*
 * Same filter shape as DomainFilterModel, but TenantId is a string, null until set.
 */
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.DomainFilterModel
{
    public class DomainFilterModelV2
    {
        /// <summary>
        /// Tenant id
        /// </summary>
        [JsonProperty]
        public string TenantId { get; set; }
    }
}
