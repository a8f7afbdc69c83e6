/*
 * Exposes an installation id and a product version to web clients, built either by a serializer or
 * from a ProductInformation entity.
 */
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ProductInformationView
    {
        [JsonProperty("installationId")]
        [JsonPropertyName("installationId")]
        public string InstallationId { get; set; }

        [JsonProperty("productVersion")]
        [JsonPropertyName("productVersion")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// Both attributes mark this constructor, so Newtonsoft.Json and System.Text.Json each
        /// choose it over the entity constructor when deserializing and pass the JSON values as its
        /// arguments.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        [System.Text.Json.Serialization.JsonConstructor]
        public ProductInformationView(string installationId, string productVersion)
        {
            InstallationId = installationId;
            ProductVersion = productVersion;
        }

        /// <summary>
        /// Copies from the entity without a null check, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public ProductInformationView(ProductInformation pi)
        {
            InstallationId = pi.InstallationId;
            ProductVersion = pi.ProductVersion;
        }
    }
}
