using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Abstract class marks up all schema. 
    /// </summary>
    public abstract class Schema
    {
        /// <summary>
        /// Constructs the schema with its identifier.
        /// </summary>
        /// <param name="schemaIdentifier">Schema identifier.</param>
        protected Schema(string schemaIdentifier)
        {
            // The identifier is ignored by JSON serialization; only SupportedSchemas is written,
            // as "schemas".
            SchemaIdentifier = schemaIdentifier;
        }

        /// <summary>
        /// Schema name.
        /// </summary>
        [JsonIgnore]
        public string SchemaIdentifier { get; }

        /// <summary>
        /// Schema of the resource, identified by SchemaIdentifier defined in RFC 7643. 
        /// </summary>
        // Replace: reading "schemas" must not add to the list the constructor already filled.
        [JsonProperty(PropertyName = "schemas", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public IList<string> SupportedSchemas { get; private set; }

        /// <summary>
        /// Appends the schema uri to the supported schemas list. 
        /// </summary>
        /// <param name="schemaIdentifier">Represents URI to be added.</param>
        public void AddSchema(string schemaIdentifier)
        {
            // The list is created lazily, so a schema with no AddSchema call serializes "schemas"
            // as null.
            if (SupportedSchemas == null)
                SupportedSchemas = new List<string>();

            // Duplicates are skipped, so calling AddSchema again with the same URI, for example
            // from a derived constructor, still leaves one entry.
            if (!SupportedSchemas.Any(x => x == schemaIdentifier))
                SupportedSchemas.Add(schemaIdentifier);
        }
    }
}
