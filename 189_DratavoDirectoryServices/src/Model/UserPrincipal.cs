using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DirectoryServices.Model
{
    /// <summary>
    /// Represents a user principal.
    /// </summary>
    [SuppressMessage("Simplification", "RCS1197:Optimize StringBuilder.Append/AppendLine call.", Justification = "<Pending>")]
    public sealed class UserPrincipal : PrincipalBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserPrincipal"/> class.
        /// </summary>
        /// <param name="sid">The SID of the principal.</param>
        /// <param name="distinguishedName">The distinguished name of the principal.</param>
        /// <param name="accountName">The account name of the principal.</param>
        /// <param name="displayName">The display name of the principal.</param>
        /// <param name="emailAddress">The email address of the principal.</param>
        /// <param name="userPrincipalName">The user principal name of the principal.</param>
        /// <param name="passwordExpiryDate">The password expiry date of the principal. null value indicates that the password never expires.</param>
        /// <param name="firstName">The first name of the principal.</param>
        /// <param name="middleName">The middle name of the principal.</param>
        /// <param name="lastName">The last name of the principal.</param>
        /// <param name="phoneNumber">The phone number of the principal.</param>
        /// <param name="domainName">Defines the domain name of the user.</param>
        /// <param name="primaryGroupId">The primary group ID of the user.</param>
        public UserPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string userPrincipalName, DateTime? passwordExpiryDate, string firstName, string middleName, string lastName, string phoneNumber, string domainName, string primaryGroupId)
            : base(sid, distinguishedName, accountName, displayName, emailAddress, primaryGroupId)
        {
            // A non-UTC expiry date, Local or Unspecified, throws; null is allowed and means the
            // password never expires.
            if (passwordExpiryDate.HasValue)
            {
                if (passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
                {
                    throw new ArgumentException("The specified date must be in UTC format.", nameof(passwordExpiryDate));
                }
            }

            UserPrincipalName = userPrincipalName;
            PasswordExpiryDate = passwordExpiryDate;
            // UserName always mirrors the account name passed in.
            UserName = accountName;
            FirstName = firstName;
            MiddleName = middleName;
            LastName = lastName;
            PhoneNumber = phoneNumber;

            // A domain taken from the principal name wins over the domainName argument.
            if (!string.IsNullOrEmpty(userPrincipalName) && userPrincipalName.Contains("@"))
            {
                DomainName = userPrincipalName.Substring(userPrincipalName.IndexOf('@')+1);
            }
            else
            {
                DomainName = domainName;
            }
            CustomProperty1 = string.Empty;
            CustomProperty2 = string.Empty;
            CustomProperty3 = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPrincipal"/> class.
        /// </summary>
        /// <param name="distinguishedName">The distinguished name of the principal.</param>
        /// <param name="sid">The SID of the principal.</param>
        /// <param name="accountName">The account name of the principal.</param>
        /// <param name="displayName">The display name of the principal.</param>
        /// <param name="emailAddress">The email address of the principal.</param>
        /// <param name="userPrincipalName">The user principal name of the principal.</param>
        /// <param name="passwordExpiryDate">The password expiry date of the principal. null value indicates that the password never expires.</param>
        /// <param name="firstName">The first name of the principal.</param>
        /// <param name="middleName">The middle name of the principal.</param>
        /// <param name="lastName">The last name of the principal.</param>
        /// <param name="phoneNumber">The phone number of the principal.</param>
        /// <param name="domainName">Defines the domain name of the user.</param>
        /// <param name="primaryGroupId">The primary group ID.</param>
        /// <param name="guid">The GUID of the user.</param>
        public UserPrincipal(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string userPrincipalName, DateTime? passwordExpiryDate, string firstName, string middleName, string lastName, string phoneNumber, string domainName, string primaryGroupId, string guid)
            : base(sid, distinguishedName, accountName, displayName, emailAddress, primaryGroupId, guid)
        {
            if (passwordExpiryDate.HasValue)
            {
                if (passwordExpiryDate.Value.Kind != DateTimeKind.Utc)
                {
                    throw new ArgumentException("The specified date must be in UTC format.", nameof(passwordExpiryDate));
                }
            }

            UserPrincipalName = userPrincipalName;
            PasswordExpiryDate = passwordExpiryDate;
            UserName = accountName;
            FirstName = firstName;
            MiddleName = middleName;
            LastName = lastName;
            PhoneNumber = phoneNumber;

            if (!string.IsNullOrEmpty(userPrincipalName) && userPrincipalName.Contains("@"))
            {
                DomainName = userPrincipalName.Substring(userPrincipalName.IndexOf('@') + 1);
            }
            else
            {
                DomainName = domainName;
            }
            CustomProperty1 = string.Empty;
            CustomProperty2 = string.Empty;
            CustomProperty3 = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPrincipal"/> class.
        /// </summary>
        /// <param name="distinguishedName">The distinguished name of the principal.</param>
        public UserPrincipal(string distinguishedName)
        : base(distinguishedName)
        {
        }

        /// <summary>
        /// Retrieves the user principal name.
        /// </summary>
        public string UserPrincipalName
        {
            get
            {
                return string.IsNullOrEmpty(userPrincipalName) ? string.Empty : userPrincipalName;
            }
            private set
            {
                userPrincipalName = value;
            }
        }

        /// <summary>
        /// Gets or sets the password expiry date. null value indicates that the password never expires.
        /// </summary>
        public DateTime? PasswordExpiryDate { get; set; }

        /// <summary>
        /// Retrieves the first name.
        /// </summary>
        public string FirstName
        {
            get
            {
                return string.IsNullOrEmpty(firstName) ? string.Empty : firstName;
            }
            private set
            {
                firstName = value;
            }
        }

        /// <summary>
        /// Retrieves the middle name.
        /// </summary>
        public string MiddleName
        {
            get
            {
                return string.IsNullOrEmpty(middleName) ? string.Empty : middleName;
            }
            private set
            {
                middleName = value;
            }
        }

        /// <summary>
        /// Retrieves the last name.
        /// </summary>
        public string LastName
        {
            get
            {
                return string.IsNullOrEmpty(lastName) ? string.Empty : lastName;
            }
            private set
            {
                lastName = value;
            }
        }

        /// <summary>
        /// Retrieves the domain name.
        /// </summary>
        public string DomainName
        {
            get
            {
                return string.IsNullOrEmpty(domainName) ? string.Empty : domainName;
            }
            // Unlike the other name fields, the domain can be changed after construction.
            set
            {
                domainName = value;
            }
        }

        /// <summary>
        /// Retrieves the phone number.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                return string.IsNullOrEmpty(phoneNumber) ? string.Empty : phoneNumber;
            }
            private set
            {
                phoneNumber = value;
            }
        }

        /// <summary>
        /// Retrieves the first custom property.
        /// </summary>
        public string CustomProperty1
        {
            get
            {
                return string.IsNullOrEmpty(customProperty1) ? string.Empty : customProperty1;
            }
            set
            {
                customProperty1 = value;
            }
        }

        /// <summary>
        /// Retrieves the second custom property.
        /// </summary>
        public string CustomProperty2
        {
            get
            {
                return string.IsNullOrEmpty(customProperty2) ? string.Empty : customProperty2;
            }
            set
            {
                customProperty2 = value;
            }
        }

        /// <summary>
        /// Retrieves the third custom property.
        /// </summary>
        public string CustomProperty3
        {
            get
            {
                return string.IsNullOrEmpty(customProperty3) ? string.Empty : customProperty3;
            }
            set
            {
                customProperty3 = value;
            }
        }

        /// <summary>
        /// Retrieves the user name.
        /// </summary>
        public string UserName
        {
            get
            {
                return string.IsNullOrEmpty(userName) ? string.Empty : userName;
            }
            private set
            {
                userName = value;
            }
        }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string userPrincipalName;
        [SuppressMessage("Naming", "CA1719:Parameter names should not match member names", Justification = "<Pending>")]
        private string customProperty1;
        [SuppressMessage("Naming", "CA1719:Parameter names should not match member names", Justification = "<Pending>")]
        private string customProperty2;
        [SuppressMessage("Naming", "CA1719:Parameter names should not match member names", Justification = "<Pending>")]
        private string customProperty3;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string domainName;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string firstName;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string lastName;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string middleName;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string phoneNumber;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string userName;
    }
}
