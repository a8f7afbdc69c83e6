namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A response object that contains a dictionary with all the queried object properties.
    /// </summary>
    [DataContract]
    public class GetLdapObjectPropertiesResponse
    {
        /// <summary>
        /// Gets or sets the dictionary of properties.
        /// </summary>
        [DataMember]
        public IDictionary<string, string> Properties { get; set; }
    }
}
