/*
 * Holds an installation id and a product version. It can be built from JSON, from arguments or
 * from a ProductInformation entity, and it renders both values as two lines of text.
 */
using System;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities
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
        /// The class has no parameterless constructor, so both attributes direct their serializers
        /// to this constructor. Each serializer matches the installationId and productVersion keys
        /// to its parameters.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        [System.Text.Json.Serialization.JsonConstructor]
        public ProductInformationView(string installationId, string productVersion)
        {
            InstallationId = installationId;
            ProductVersion = productVersion;
        }

        /// <summary>
        /// pi is dereferenced without a null check, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public ProductInformationView(ProductInformation pi)
        {
            InstallationId = pi.InstallationId;
            ProductVersion = pi.ProductVersion;
        }

        public override string ToString()
        {
            // For example, id "abc" and version "1.2" give "InstallationId: abc", then a newline,
            // then "ProductVersion: 1.2".
            return $"InstallationId: {InstallationId}{Environment.NewLine}ProductVersion: {ProductVersion}";
        }
    }
}
