namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that encapsulates distinguishing attribute names and values of a principal.
    /// </summary>
    [DataContract]
    public abstract class PrincipalAttributes
    {
        /// <summary>
        /// Gets or sets the object id attribute name.
        /// </summary>
        [DataMember]
        public string IdAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the common name attribute name.
        /// </summary>
        [DataMember]
        public string CommonNameAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the account name attribute name.
        /// </summary>
        [DataMember]
        public string AccountNameAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the email attribute name.
        /// </summary>
        [DataMember]
        public string EmailAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the search pattern.
        /// </summary>
        [DataMember]
        public string SearchPattern { get; set; }

        /// <summary>
        /// Gets or sets the search patter for add user
        /// </summary>
        [DataMember]
        public string AddUserSearchPattern { get; set; }

        /// <summary>
        /// Gets or sets the guid attribute name.
        /// </summary>
        [DataMember]
        public string GuidAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the custom attribute names in order for this object to be retrieved from ldap 
        /// </summary>
        [DataMember]
        public IEnumerable<string> CustomAttributeNames { get; set; }

        /// <summary>
        /// Sets equality for both user and group attributes; derived classes add their own members
        /// on top.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null is never equal.
            if (obj == null)
            {
                return false;
            }

            // Same instance, so skip the field comparison.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Any other type casts to null and returns false.
            return this.Equals(obj as PrincipalAttributes);
        }

        /// <summary>
        /// The seven string members must match exactly, and the custom attribute names are compared
        /// as sorted lists.
        /// </summary>
        public bool Equals(PrincipalAttributes other)
        {
            // Null is never equal.
            if (other == null)
            {
                return false;
            }

            // Same instance, so skip the field comparison.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Every scalar member must match ordinally before the collection is checked.
            if (Equals(other.IdAttributeName, this.IdAttributeName) &&
                Equals(other.CommonNameAttributeName, this.CommonNameAttributeName) &&
                Equals(other.AccountNameAttributeName, this.AccountNameAttributeName) &&
                Equals(other.EmailAttributeName, this.EmailAttributeName) &&
                Equals(other.SearchPattern, this.SearchPattern) &&
                Equals(other.GuidAttributeName, this.GuidAttributeName) &&
                Equals(other.AddUserSearchPattern, this.AddUserSearchPattern))
            {
                // If either list is present, both must be present; an empty list never equals a
                // null one.
                if (other.CustomAttributeNames != null || this.CustomAttributeNames != null)
                {
                    // Sorting makes the order not matter, but duplicates still count:
                    // {"a","a","b"} does not equal {"a","b"}.
                    return other.CustomAttributeNames != null && CustomAttributeNames != null && other.CustomAttributeNames.OrderBy(s => s).SequenceEqual(this.CustomAttributeNames.OrderBy(s => s));
                }

                // Both lists are null.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hashes only GuidAttributeName, with 1 for null; that stays consistent with Equals but
        /// collides often.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GuidAttributeName != null ? this.GuidAttributeName.GetHashCode() : 1;
        }
    }
}
