namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Runtime.Serialization;

    using Schemas;

    /// <summary>
    /// A class that represents an <see cref="ILdapAgent"/> schema object.
    /// </summary>
    [DataContract]
    public class SchemaResponse
    {
        /// <summary>
        /// Gets or sets the schema.
        /// </summary>
        [DataMember]
        public Schema Schema { get; set; }
    }
}
