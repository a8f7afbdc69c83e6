using System;
using System.Collections.Generic;

namespace Dratavo.DirectoryServices.Model
{
    /// <summary>
    /// Raw attribute values of one directory object, keyed by attribute name; each key can hold
    /// several values.
    /// </summary>
    public class PrincipalAttributeCollection
    {
        /// <summary>
        /// Attribute name and all possible attribute values.
        /// </summary>
        public IDictionary<string, string[]> PrincipalAttributes { get; set; }

        /// <summary>
        /// Defines the type of the AD object. e.g User, Group, Computer...
        /// </summary>
        public string Type { get; internal set; }

        /// <summary>
        /// Defines the domain of the object.
        /// </summary>
        public string DomainName { get; internal set; }

        /// <summary>
        /// Distinguished Name of the object or principal.
        /// </summary>
        public string DistinguishedName { get; internal set; }

        /// <summary>
        /// When against object is associated user - In this case UserPrincipalName holds the User Name.
        /// </summary>
        public string UserPrincipalName { get; internal set; }

        /// <summary>
        /// When against object is associated user - In this case PasswordExpiryDate holds the User Password Last Set Time Or Aging Date.
        /// </summary>
        public DateTime? PasswordExpiryDate { get; internal set; }
    }
}
