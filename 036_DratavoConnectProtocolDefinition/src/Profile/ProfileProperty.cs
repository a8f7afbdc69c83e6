/*
 * Describes one property of a device profile: identity, names, resource type, inheritance and
 * override flags, semantic type and container type. It also keeps a dictionary of sub-property
 * details keyed by path, which callers fill with AddSubProperty and read with GetSubProperty.
 */
using System.Collections.Generic;

using System.Text.Json.Serialization;
using Dratavo.Connect.SemanticEngine.Parser;



namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    public class ProfileProperty : IProfileProperty, IProperty
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("longName")]
        public string LongName { get; set; }
        [JsonPropertyName("type")]
        public ResourceType Type { get; set; }
        [JsonPropertyName("isAbstract")]
        public bool IsAbstract { get; set; }
        [JsonPropertyName("isInherited")]
        public bool IsInherited { get; set; }
        [JsonPropertyName("hasConversion")]
        public bool HasConversion { get; set; }
        [JsonPropertyName("isActionAbstract")]
        public bool IsActionAbstract { get; set; }
        [JsonPropertyName("overrides")]
        public List<string> Overrides { get; set; }
        [JsonPropertyName("semanticType")]
        public DataPointSemanticType SemanticType { get; set; }
        [JsonPropertyName("isAnnotation")]
        public bool IsAnnotation { get; set; }
        [JsonPropertyName("isCalculated")]
        public bool IsCalculated { get; set; }
        [JsonPropertyName("containerPropertyType")]
        public ContainerPropertyType ContainerPropertyType { get; set; }

        /// <summary>
        /// A public field with no JSON attribute; System.Text.Json skips public fields unless its
        /// options include fields, so these details may not survive a JSON round trip.
        /// </summary>
        public Dictionary<string, ProfilePropertyDetail> PropertyDetails = new Dictionary<string, ProfilePropertyDetail>();
        /// <summary>
        /// Assigns through the indexer, so adding a path again replaces the earlier detail instead
        /// of throwing; a null path throws ArgumentNullException.
        /// </summary>
        public void AddSubProperty(string path, ProfilePropertyDetail detail) => this.PropertyDetails[path] = detail;

        /// <summary>
        /// Returns null for a path that was never added instead of throwing KeyNotFoundException.
        /// </summary>
        public ProfilePropertyDetail GetSubProperty(string path)
        {
            if (this.PropertyDetails.ContainsKey(path))
                return this.PropertyDetails[path];
            return null;
        }

        public override string ToString()
        {
            // Requires Type to be non-null, since Type.Type is read without a check.
            return $"{Id} | {Name} | {LongName} | {Type.Type}";
        }
    }
}
