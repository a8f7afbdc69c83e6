/*
 * Filter carrying an integer TenantId, which is 0 until set.
 */
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.DomainFilterModel
{
    public class DomainFilterModel
    {
        /// <summary>
        /// Tenant id
        /// </summary>
        [JsonProperty]
        public int TenantId { get; set; }
    }
}
