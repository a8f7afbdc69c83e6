using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Scim.Models.Attributes;
using Dratavo.Scim.Models.Schema;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Class which holds the section "schemas" in <see cref="ServiceProviderConfiguration"/> response.
    /// </summary>
    public sealed class SchemaTypeDefinition : IResource
    {
        /// <summary>
        /// Attributes exposes this list directly, so it is created in the constructor to keep the
        /// property from ever being null.
        /// </summary>
        private List<AttributeCharacterstic> _attributes;

        /// <summary>
        /// Constructor to set the identifier and attribute.
        /// </summary>
        public SchemaTypeDefinition(string schemaIdentifier, string schemaName, string schemaDescription)
        {
            Identifier = schemaIdentifier;
            Name = schemaName;
            Description = schemaDescription;
            _attributes = new List<AttributeCharacterstic>();
            Metadata = new Metadata { ResourceType = "Schema" };
        }

        /// <summary>
        /// List of attributes in the schema.
        /// </summary>
        [JsonProperty(PropertyName = "attributes")]
        public IEnumerable<AttributeCharacterstic> Attributes => _attributes;

        /// <summary>
        /// The schema's human-readable description.
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; }

        /// <summary>
        /// The unique URI of the Schema.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Identifier { get; set; }

        /// <summary>
        /// The schema's human-readable name.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; }

        /// <summary>
        /// Resource metadata.
        /// </summary>
        [JsonProperty(PropertyName = "meta")]
        public Metadata Metadata { get; }

        /// <summary>
        /// Append attributes to the attribute list.
        /// </summary>
        /// <param name="list">List of attributes which need to be appended.</param>
        public void AddRange(IList<AttributeCharacterstic> list)
        {
            // Appends without removing duplicates; a null list argument makes AddRange throw.
            _attributes.AddRange(list);
        }
    }
}
