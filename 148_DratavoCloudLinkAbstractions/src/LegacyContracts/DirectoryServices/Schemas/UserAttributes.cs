namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Schemas
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that encapsulates distinguishing attribute names and values of users.
    /// </summary>
    [DataContract]
    public class UserAttributes : PrincipalAttributes
    {
        /// <summary>
        /// Gets or sets the user principal name attribute name.
        /// </summary>
        [DataMember]
        public string UserPrincipalNameAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the pwd last set time attribute name.
        /// </summary>
        [DataMember]
        public string PasswordLastSetTimeAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the first name attribute name.
        /// </summary>
        [DataMember]
        public string FirstNameAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the middle name attribute name.
        /// </summary>
        [DataMember]
        public string MiddleNameAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the last name attribute name.
        /// </summary>
        [DataMember]
        public string LastNameAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the phone number attribute name.
        /// </summary>
        [DataMember]
        public string PhoneNumberAttributeName { get; set; }

        /// <summary>
        /// Gets or sets the SSO search pattern.
        /// </summary>
        [DataMember]
        public string SsoSearchPattern { get; set; }

        /// <summary>
        /// Gets or sets the user principal name search node.
        /// </summary>
        [DataMember]
        public string UserPrincipalNameSearchNode { get; set; }

        /// <summary>
        /// Gets or sets the ldap batch query users search pattern.
        /// </summary>
        [DataMember]
        public string LdapBatchQueryUsersSearchPattern { get; set; }

        /// <summary>
        /// The shared principal members are checked first, then the user-specific ones.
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

            // An object that is not UserAttributes fails the second check.
            return base.Equals(obj as PrincipalAttributes) && Equals(obj as UserAttributes);
        }

        /// <summary>
        /// UserPrincipalNameSearchNode and LdapBatchQueryUsersSearchPattern take no part in
        /// equality.
        /// </summary>
        public bool Equals(UserAttributes other)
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

            // The base members, custom names included, must match before the seven user members
            // are compared.
            return base.Equals(other) && Equals(other.UserPrincipalNameAttributeName, this.UserPrincipalNameAttributeName) && Equals(other.PasswordLastSetTimeAttributeName, this.PasswordLastSetTimeAttributeName) && Equals(other.FirstNameAttributeName, this.FirstNameAttributeName) && Equals(other.MiddleNameAttributeName, this.MiddleNameAttributeName) && Equals(other.LastNameAttributeName, this.LastNameAttributeName) && Equals(other.PhoneNumberAttributeName, this.PhoneNumberAttributeName) && Equals(other.SsoSearchPattern, this.SsoSearchPattern);
        }

        /// <summary>
        /// Uses only the seven user members and no base ones; they all have to match for equality,
        /// so equal objects still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // A null member adds 1 at its place in the chain.
            return ((((((this.UserPrincipalNameAttributeName != null ? this.UserPrincipalNameAttributeName.GetHashCode() : 1) * 397 ^
                       (this.PasswordLastSetTimeAttributeName != null ? this.PasswordLastSetTimeAttributeName.GetHashCode() : 1)) * 397 ^
                       (this.FirstNameAttributeName != null ? this.FirstNameAttributeName.GetHashCode() : 1)) * 397 ^
                       (this.MiddleNameAttributeName != null ? this.MiddleNameAttributeName.GetHashCode() : 1)) * 397 ^
                       (this.LastNameAttributeName != null ? this.LastNameAttributeName.GetHashCode() : 1)) * 397 ^
                       (this.PhoneNumberAttributeName != null ? this.PhoneNumberAttributeName.GetHashCode() : 1)) * 397 ^
                       (this.SsoSearchPattern != null ? this.SsoSearchPattern.GetHashCode() : 1);
        }
    }
}
