using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Class which defines the supported extends. 
    /// </summary>
    public class ExtendedResourceDefinition : ResourceTypeDefinition
    {
        /// <summary>
        /// The list starts empty and is only appended to, so a definition with no registered
        /// extensions serializes an empty "schemaExtensions" array rather than null.
        /// </summary>
        private IList<SchemaExtensionDefinition> _schemaExtensionDefinitions = new List<SchemaExtensionDefinition>();

        /// <summary>
        /// Constructor for Extended Resource Definition. 
        /// </summary>
        /// <param name="identifier">Name of the resource definition.</param>
        /// <param name="name">Name of Resource.</param>
        /// <param name="schema">Schema which resource support.</param>
        /// <param name="endPoint">EndPoint</param>
        /// <param name="description">Description</param>
        public ExtendedResourceDefinition(string identifier, string name, string schema, 
            string endPoint, string description): base(identifier, name, schema, endPoint, description)
        {
        }

        /// <summary>
        /// List of schema extensions. 
        /// </summary>
        [JsonProperty(PropertyName = "schemaExtensions")]
        public IEnumerable<SchemaExtensionDefinition> SchemaExtensions => _schemaExtensionDefinitions;

        /// <summary>
        /// Append extended schema to resource definition. 
        /// </summary>
        /// <param name="schemaExtensionsDefinition">SchemaExtendsDefinition which need to be appended.</param>
        public void AddSchemaExtension(SchemaExtensionDefinition schemaExtensionsDefinition)
        {
            // No duplicate check is made here; adding the same extension twice lists it twice.
            _schemaExtensionDefinitions.Add(schemaExtensionsDefinition);
        }
    }
}
