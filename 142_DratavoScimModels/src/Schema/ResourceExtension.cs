namespace Dratavo.Scim.Models.Schema
{
    /// <summary>
    /// Class which marks the SchemaIdentifier and has common attributes. 
    /// </summary>
    public abstract class ResourceExtension : Schema
    {
        /// <summary>
        /// Constructs Schema class with Schema Identifier.
        /// </summary>
        /// <param name="extensionSchemaIdentifier">Schema identifier of the extension.</param>
        protected ResourceExtension(string extensionSchemaIdentifier) : base(extensionSchemaIdentifier)
        {

        }
    }
}
