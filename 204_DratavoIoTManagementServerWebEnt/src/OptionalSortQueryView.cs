using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    /// <summary>
    /// Sort criterion for a paged query.
    /// </summary>
    public class OptionalSortQueryView
    {
        /// <summary>
        /// The Id of the Property to search for e.g. powerLevel
        /// </summary>
        [JsonProperty("propertyId")]
        [JsonPropertyName("propertyId")]
        public string PropertyId { get; set; }

        /// <summary>
        /// <c>true</c> to sort ascending, <c>false</c> to sort Descending:</br>
        /// asc (ascending order) treats null as the first item when sorting</br>
        /// desc (descending order) treats null as the last item when sorting</br>
        /// <remarks>SQL convention for sortdirs is "ASC" and "DESC", where nulls are first in ascending order, and last in descending order.</remarks>
        /// </summary>
        [JsonProperty("isSortAscending")]
        [JsonPropertyName("isSortAscending")]
        public bool IsSortAscending { get; set; }

        /// <summary>
        /// If <c>true</c> sort by querying device state columns, otherwise; sort by querying JSon of states.
        /// </summary>
        [JsonProperty("isDeviceStateProperty")]
        [JsonPropertyName("isDeviceStateProperty")]
        public bool IsDeviceStateProperty { get; set; }

        /// <summary>
        /// Returns only the fixed literals "ASC" or "DESC", so the result can be placed straight
        /// into SQL text; any other direction cannot be produced.
        /// </summary>
        public string GetSortDirForSQL()
        {
            if (IsSortAscending)
                return "ASC";
            return "DESC";
        }

    }
}
