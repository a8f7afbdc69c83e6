using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Object contains the user data like name, type, isactive etc.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class McLdapUserModel
    {
        /// <summary>
        /// Gets or sets the User Principal Name.
        /// </summary>
        /// <value>
        /// The user principal name.
        /// </value>
        public string Upn { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>
        /// The last name.
        /// </value>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the middle name.
        /// </summary>
        /// <value>
        /// The middle name.
        /// </value>
        public string MiddleName { get; set; }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>
        /// The phone number.
        /// </value>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the domain name.
        /// </summary>
        /// <value>
        /// The domain name.
        /// </value>
        public string DomainName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the kind.
        /// </summary>
        /// <value>
        /// The kind.
        /// </value>
        public string Kind { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>
        /// The email address.
        /// </value>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the sid.
        /// </summary>
        /// <value>
        /// The sid.
        /// </value>
        public string Sid { get; set; }
    }
}
