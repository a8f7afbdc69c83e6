/*
 * Extends the shared principal fields with user-only name, contact, domain and password expiry
 * data, all serialized as data members; the base constructor creates the two empty dictionaries.
 */
namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that represents an Active Directory user object.
    /// </summary>
    [DataContract]
    public class UserPrincipal : PrincipalBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserPrincipal"/> class.
        /// </summary>
        public UserPrincipal()
            : base()
        { }

        [DataMember]
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// Nullable, so an absent expiry date stays null rather than DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? PasswordExpiryDate { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public string DomainName { get; set; }

        /// <summary>
        /// Plain strings with no logic attached here; whatever fills them sets their meaning.
        /// </summary>
        [DataMember]
        public string CustomProperty1 { get; set; }

        [DataMember]
        public string CustomProperty2 { get; set; }

        [DataMember]
        public string CustomProperty3 { get; set; }
    }
}
