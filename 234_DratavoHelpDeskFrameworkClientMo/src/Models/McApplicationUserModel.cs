using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains the user data like name, type, isactive etc.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McApplicationUserModel
    {
        /// <summary>
        /// Gets or sets the Mobicontrol User Name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the user.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the source of the user.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        [DataMember]
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool? IsActive { get; set; }

        /// <summary>
        /// Gets or sets the name of the LDAP connection.
        /// </summary>
        /// <value>
        /// The name of the LDAP connection.
        /// </value>
        [DataMember]
        public string LdapConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the Security ID.
        /// </summary>
        /// <value>
        /// The Security ID.
        /// </value>
        [DataMember]
        public string Sid { get; set; }
        
        /// <summary>
        /// Gets or sets the domain name.
        /// </summary>
        /// <value>
        /// The Mobicontrol Domain Name.
        /// </value>
        [DataMember(Name = "DomainName")]
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets what kind of user it is.
        /// </summary>
        /// <value>
        /// The kind.
        /// </value>
        [DataMember]
        public string Kind { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>
        /// The email address.
        /// </value>
        [DataMember]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        [DataMember]
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>
        /// The last name.
        /// </value>
        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the middle name.
        /// </summary>
        /// <value>
        /// The middle name.
        /// </value>
        [DataMember]
        public string MiddleName { get; set; }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>
        /// The phone number.
        /// </value>
        [DataMember]
        public string PhoneNumber { get; set; }
    }
}
