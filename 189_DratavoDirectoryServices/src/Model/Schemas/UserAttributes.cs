using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DirectoryServices.Model.Schemas
{
    /// <summary>
    /// Represents a user attributes.
    /// </summary>
    public class UserAttributes : PrincipalAttributes
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">Name of the id attribute.</param>
        /// <param name="commonNameAttributeName">Name of the common name attribute.</param>
        /// <param name="accountNameAttributeName">Name of the account name attribute.</param>
        /// <param name="emailAttributeName">Name of the email attribute.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="addUserSearchPattern">The search pattern for the add user operation.</param>
        /// <param name="userPrincipalNameAttributeName">Name of the user principal name attribute.</param>
        /// <param name="passwordLastSetTimeAttributeName">Name of the password last set time attribute.</param>
        /// <param name="firstNameAttributeName">Name of the first name attribute.</param>
        /// <param name="middleNameAttributeName">Name of the middle name attribute.</param>
        /// <param name="lastNameAttributeName">Name of the last name attribute.</param>
        /// <param name="phoneNumberAttributeName">Name of the phone number attribute.</param>
        /// <param name="ssoSearchPattern">The SSO search pattern.</param>
        public UserAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string addUserSearchPattern, string userPrincipalNameAttributeName, string passwordLastSetTimeAttributeName, string firstNameAttributeName, string middleNameAttributeName, string lastNameAttributeName, string phoneNumberAttributeName, string ssoSearchPattern)
            : base(idAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, addUserSearchPattern)
        {
            // This overload leaves GuidAttributeName and the two search extras null; the default
            // schemas use it.
            UserPrincipalNameAttributeName = userPrincipalNameAttributeName;
            PasswordLastSetTimeAttributeName = passwordLastSetTimeAttributeName;
            FirstNameAttributeName = firstNameAttributeName;
            MiddleNameAttributeName = middleNameAttributeName;
            LastNameAttributeName = lastNameAttributeName;
            PhoneNumberAttributeName = phoneNumberAttributeName;
            SsoSearchPattern = ssoSearchPattern;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">Name of the id attribute.</param>
        /// <param name="commonNameAttributeName">Name of the common name attribute.</param>
        /// <param name="accountNameAttributeName">Name of the account name attribute.</param>
        /// <param name="emailAttributeName">Name of the email attribute.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="addUserSearchPattern">The search pattern for the add user operation.</param>
        /// <param name="userPrincipalNameAttributeName">Name of the user principal name attribute.</param>
        /// <param name="passwordLastSetTimeAttributeName">Name of the password last set time attribute.</param>
        /// <param name="firstNameAttributeName">Name of the first name attribute.</param>
        /// <param name="middleNameAttributeName">Name of the middle name attribute.</param>
        /// <param name="lastNameAttributeName">Name of the last name attribute.</param>
        /// <param name="phoneNumberAttributeName">Name of the phone number attribute.</param>
        /// <param name="ssoSearchPattern">The SSO search pattern.</param>
        /// <param name="guidAttributeName">The name of the GUID attribute.</param>
        public UserAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string addUserSearchPattern, string userPrincipalNameAttributeName, string passwordLastSetTimeAttributeName, string firstNameAttributeName, string middleNameAttributeName, string lastNameAttributeName, string phoneNumberAttributeName, string ssoSearchPattern, string guidAttributeName)
            : base(idAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, addUserSearchPattern, guidAttributeName)
        {
            // Same as the shorter overload, but the GUID attribute name is also stored on the
            // base.
            UserPrincipalNameAttributeName = userPrincipalNameAttributeName;
            PasswordLastSetTimeAttributeName = passwordLastSetTimeAttributeName;
            FirstNameAttributeName = firstNameAttributeName;
            MiddleNameAttributeName = middleNameAttributeName;
            LastNameAttributeName = lastNameAttributeName;
            PhoneNumberAttributeName = phoneNumberAttributeName;
            SsoSearchPattern = ssoSearchPattern;
        }

        
        /// <summary>
        /// Initializes a new instance of the <see cref="UserAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">Name of the id attribute.</param>
        /// <param name="commonNameAttributeName">Name of the common name attribute.</param>
        /// <param name="accountNameAttributeName">Name of the account name attribute.</param>
        /// <param name="emailAttributeName">Name of the email attribute.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="addUserSearchPattern">The search pattern for the add user operation.</param>
        /// <param name="userPrincipalNameAttributeName">Name of the user principal name attribute.</param>
        /// <param name="passwordLastSetTimeAttributeName">Name of the password last set time attribute.</param>
        /// <param name="firstNameAttributeName">Name of the first name attribute.</param>
        /// <param name="middleNameAttributeName">Name of the middle name attribute.</param>
        /// <param name="lastNameAttributeName">Name of the last name attribute.</param>
        /// <param name="phoneNumberAttributeName">Name of the phone number attribute.</param>
        /// <param name="ssoSearchPattern">The SSO search pattern.</param>
        /// <param name="guidAttributeName">The name of the GUID attribute.</param>
        /// <param name="userPrincipalNameSearchNode">The search node used for user principal names.</param>
        /// <param name="ldapBatchQueryUsersSearchPattern">The search pattern used for ldap batch query.</param>
        
        public UserAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName,
            string searchPattern, string addUserSearchPattern, string userPrincipalNameAttributeName, string passwordLastSetTimeAttributeName,
            string firstNameAttributeName, string middleNameAttributeName, string lastNameAttributeName, string phoneNumberAttributeName,
            string ssoSearchPattern, string guidAttributeName, string userPrincipalNameSearchNode, string ldapBatchQueryUsersSearchPattern)
                : this(idAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, addUserSearchPattern,
                     userPrincipalNameAttributeName, passwordLastSetTimeAttributeName, firstNameAttributeName, middleNameAttributeName, lastNameAttributeName,
                     phoneNumberAttributeName, ssoSearchPattern, guidAttributeName)
        {
            // The principal name search node and batch pattern may be null and can be reset later.
            UserPrincipalNameSearchNode = userPrincipalNameSearchNode;
            LdapBatchQueryUsersSearchPattern = ldapBatchQueryUsersSearchPattern;
        }

        /// <summary>
        /// Gets the name of the user principal name attribute.
        /// </summary>
        public string UserPrincipalNameAttributeName { get; }

        /// <summary>
        /// Gets the name of the password last set time attribute.
        /// </summary>
        public string PasswordLastSetTimeAttributeName { get; }

        /// <summary>
        /// Gets the name of the first name attribute.
        /// </summary>
        public string FirstNameAttributeName { get; }

        /// <summary>
        /// Gets the name of the middle name attribute.
        /// </summary>
        public string MiddleNameAttributeName { get; }

        /// <summary>
        /// Gets the name of the last name attribute.
        /// </summary>
        public string LastNameAttributeName { get; }

        /// <summary>
        /// Gets the name of the phone number attribute.
        /// </summary>
        public string PhoneNumberAttributeName { get; }

        /// <summary>
        /// Gets the SSO search pattern.
        /// </summary>
        public string SsoSearchPattern { get; }

        /// <summary>
        /// Gets the search node used in useraccountname attribute.
        /// </summary>
        [AllowNull]
        public string UserPrincipalNameSearchNode { get; set; }

        /// <summary>
        /// Gets the user search pattern used for ldap batch query.
        /// </summary>
        [AllowNull]
        public string LdapBatchQueryUsersSearchPattern { get; set; }

    }
}
