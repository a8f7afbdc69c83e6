namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A class that represents attribute data about one or more Active Directory objects (principals).
    /// </summary>
    public class PrincipalAttributeCollection
    {
        /// <summary>
        /// Gets or sets an <see cref="IEnumerable{T}"/> of principal attributes and their values.
        /// </summary>
        public IDictionary<string, IList<string>> PrincipalAttributes { get; set; }

        /// <summary>
        /// Gets or sets the data type of the Active Directory object (principle). Such as a guid value or SID 
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the non-routable domain name of the Active Directory.
        /// </summary>
        public string DomainName { get; set; }

        /// <summary>
        /// Gets or sets the discinquished name for an object.
        /// </summary>
        public string DistinguishedName { get; set; }

        /// <summary>
        /// Gets or sets the user principal name.
        /// </summary>
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// Gets or sets the date that the password expires for the principal.
        /// </summary>
        public DateTime? PasswordExpiryDate { get; set; }
    }
}
