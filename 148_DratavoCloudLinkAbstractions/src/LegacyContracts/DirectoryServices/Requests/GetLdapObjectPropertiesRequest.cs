using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents the request for getting the ldap object properties
    /// </summary>
    [DataContract]
    public class GetLdapObjectPropertiesRequest : RoutableRequest
    {
        /// <summary>
        /// Gets or sets the filter
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        [DataMember]
        public string Filter { get; set; }

        /// <summary>
        /// Gets or sets the name of the properties.
        /// </summary>
        /// <value>
        /// The name of the properties.
        /// </value>
        [DataMember]
        public IEnumerable<string> PropertyNames { get; set; }
    }
}
