/*
 * Holds paging and sorting options for item list requests: sort direction and property, how many
 * items to skip and take, and two values kept out of the OpenAPI schema and out of both JSON
 * serializers.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using NSwag.Annotations;

namespace Dratavo.Connect.Common
{
    public class ItemsPaginateOpt
    {
        [Description("Flag to sort ascendingly/descendingly. Default = true")]
        public bool SortAsc { get; set; } = true;

        [Description("Property to sort by")]
        public string SortProperty { get; set; }

        [Description("Number of elements to skip. Default = 0")]
        public int Skip { get; set; } = 0;

        [Description("Number of elements to take. Default = 100")]
        public int Take { get; set; } = 100;

        /// <summary>
        /// Clients can neither see nor set this through JSON, so only server code assigns it.
        /// </summary>
        [OpenApiIgnore]
        [JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public bool IsChildRequired { get; set; } = false;
        
        [OpenApiIgnore]
        [JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public string ChildPostFix { get; set; } 
    }
}
