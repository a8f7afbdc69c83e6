/*
 * Holds the previous and next page links, which Json.NET fills through the private setters.
 */
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model
{
    public class PaginationLinkHelper
    {
        [JsonConstructor]
        public PaginationLinkHelper()
        {

        }

        /// <summary>
        /// Ignore default value handling leaves a null link out of serialized output.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Prev { get; private set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Next { get; private set; }
    }
}
