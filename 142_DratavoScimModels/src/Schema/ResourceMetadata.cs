using System;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which holds the metadata of a resource.
    /// </summary>
    public sealed class ResourceMetadata : Metadata
    {
        /// <summary>
        /// Date which resource created.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public DateTime  CreatedOn { get; set; }

        /// <summary>
        /// Date which resource modified finally.
        /// </summary>
        [JsonProperty(PropertyName = "lastModified")]
        public DateTime LastModifiedOn { get; set; }
    }
}
