using Newtonsoft.Json;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Class which defines the attributes supported by the Schema Extension.
    /// </summary>
    public sealed class SchemaExtensionDefinition 
    {
        /// <summary>
        /// Schema Identifier.
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// Whether the extension is required or not. 
        /// </summary>
        public bool Required { get; set; }
    }
}
