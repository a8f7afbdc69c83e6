namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that encapsulates distinguishing attribute names and values of a group.
    /// </summary>
    [DataContract]
    public class GroupAttributes : PrincipalAttributes
    {
        /// <summary>
        /// Gets or sets the member attribute name.
        /// </summary>
        [DataMember]
        public string MemberAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the nested group attribute name.
        /// </summary>
        [DataMember]
        public string NestedGroupAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the group principal name search node.
        /// </summary>
        [DataMember]
        public string GroupPrincipalNameSearchNode { get; set; }

        /// <summary>
        /// Gets or sets the ldap batch query group search pattern.
        /// </summary>
        [DataMember]
        public string LdapBatchQueryGroupSearchPattern { get; set; }

        /// <summary>
        /// The shared principal members are checked first, then the group-specific ones. An object
        /// that is not GroupAttributes fails the second check.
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

            // The typed Equals below checks the base members again as well.
            return base.Equals(obj as PrincipalAttributes) && Equals(obj as GroupAttributes);
        }

        /// <summary>
        /// GroupPrincipalNameSearchNode and LdapBatchQueryGroupSearchPattern take no part in
        /// equality.
        /// </summary>
        public bool Equals(GroupAttributes other)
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

            // A UserAttributes passed to base.Equals can still match the base members, but it
            // cannot reach this typed overload as a GroupAttributes.
            return base.Equals(other) && Equals(other.MemberAttributeName, this.MemberAttributeName) &&
                   Equals(other.NestedGroupAttributeName, this.NestedGroupAttributeName);
        }

        /// <summary>
        /// Uses only the two member names and no base members; equal objects still hash alike
        /// because equality needs these two to match.
        /// </summary>
        public override int GetHashCode()
        {
            return ((this.MemberAttributeName != null ? this.MemberAttributeName.GetHashCode() : 1) * 397)
                   ^ (this.NestedGroupAttributeName != null ? this.NestedGroupAttributeName.GetHashCode() : 1);
        }
    }
}
