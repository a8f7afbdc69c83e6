/*
 * Request body holding property filters, bound to the JSON key "propertyFilers" by both
 * Newtonsoft.Json and System.Text.Json.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Pagination
{
    using System.Collections.Concurrent;
    using Newtonsoft.Json;

    public class PageFilters
    {
        [JsonProperty("propertyFilers")]
        [System.Text.Json.Serialization.JsonPropertyName("propertyFilers")]
        public PagePropertyFilterModel[] PropertyFilers { get; set; }
    }
}
