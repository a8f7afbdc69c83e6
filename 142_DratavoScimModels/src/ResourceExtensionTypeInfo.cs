using System;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Object contains, extended resource type name and relation of extended type with root resource. 
    /// </summary>
    public sealed class ResourceExtensionTypeInfo
    {
        /// <summary>
        /// Schema identifier of the root resource.
        /// </summary>
        public string BaseResourceSchemaIdentifier { get; set; }

        /// <summary>
        /// SchemaIdentifier of extended schema.
        /// </summary>
        public string SchemaIdentifier { get; set; }

        /// <summary>
        /// Extended Schema type information.
        /// </summary>
        public Type Type { get; set; }
    }
}
