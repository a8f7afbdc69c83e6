using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DirectoryServices.Model
{
    /// <summary>
    /// Represents a principal base.
    /// </summary>
    public abstract class PrincipalBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrincipalBase"/> class.
        /// </summary>
        /// <param name="sid">The SID of the principal.</param>
        /// <param name="distinguishedName">The distinguished name of the principal.</param>
        /// <param name="accountName">The account name of the principal.</param>
        /// <param name="displayName">The display name of the principal.</param>
        /// <param name="emailAddress">The email address of the principal.</param>
        /// <param name="primaryGroupId">The primary group ID of the principal.</param>
        internal PrincipalBase(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string primaryGroupId)
        {
            // An empty SID passes this check; only null is rejected.
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }
            if (string.IsNullOrWhiteSpace(distinguishedName))
            {
                throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(distinguishedName));
            }
            if (string.IsNullOrWhiteSpace(accountName))
            {
                throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(accountName));
            }

            Sid = sid;
            DistinguishedName = distinguishedName;
            AccountName = accountName;
            // A null display name falls back to the account name; an empty string is stored as
            // given and the getter returns it as empty.
            DisplayName = displayName ?? accountName;
            EmailAddress = emailAddress;
            // Both dictionaries start empty and are never null after this constructor.
            CustomAttributes = new Dictionary<string, string>();
            ExtraInformation = new Dictionary<string, object>();
            PrimaryGroupId = primaryGroupId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrincipalBase"/> class.
        /// </summary>
        /// <param name="distinguishedName">The distinguished name of the principal.</param>
        internal PrincipalBase(string distinguishedName)
        {
            // This constructor sets only the distinguished name. Sid, names, email and GUID read
            // as empty, and CustomAttributes and ExtraInformation stay null.
            if (String.IsNullOrEmpty(distinguishedName))
            {
                // Whitespace-only names pass this check, unlike the full constructors, which
                // reject them.
                throw new ArgumentNullException(nameof(distinguishedName));
            }

            this.distinguishedName = distinguishedName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrincipalBase"/> class.
        /// </summary>
        /// <param name="sid">The SID of the principal.</param>
        /// <param name="distinguishedName">The distinguished name of the principal.</param>
        /// <param name="accountName">The account name of the principal.</param>
        /// <param name="displayName">The display name of the principal.</param>
        /// <param name="emailAddress">The email address of the principal.</param>
        /// <param name="primaryGroupId">The primary group ID of the principal.</param>
        /// <param name="guid">The GUID of the principal.</param>
        internal PrincipalBase(string sid, string distinguishedName, string accountName, string displayName, string emailAddress, string primaryGroupId, string guid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }
            if (string.IsNullOrWhiteSpace(distinguishedName))
            {
                throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(distinguishedName));
            }
            if (string.IsNullOrWhiteSpace(accountName))
            {
                throw new ArgumentException("The value can be neither empty or whitespace-only string nor null.", nameof(accountName));
            }

            // A null GUID is stored as the all-zero GUID string, but an empty string passes
            // through and reads back as empty.
            Guid = guid ?? System.Guid.Empty.ToString();
            Sid = sid;
            DistinguishedName = distinguishedName;
            AccountName = accountName;
            DisplayName = displayName ?? accountName;
            EmailAddress = emailAddress;
            CustomAttributes = new Dictionary<string, string>();
            ExtraInformation = new Dictionary<string, object>();
            PrimaryGroupId = primaryGroupId;
        }

        /// <summary>
        /// Retrieves the primary group ID.
        /// </summary>
        public string PrimaryGroupId
        {
            get
            {
                // All the string getters below return empty in place of null, so callers never see
                // null.
                return string.IsNullOrEmpty(primaryGroupId) ? string.Empty : primaryGroupId;
            }
            private set
            {
                primaryGroupId = value;
            }
        }

        /// <summary>
        /// Retrieves the GUID of the object.
        /// </summary>
        public string Guid
        {
            get
            {
                return string.IsNullOrEmpty(guid) ? string.Empty : guid;
            }
            private set
            {
                guid = value;
            }
        }

        /// <summary>
        /// Retrieves the SID.
        /// </summary>
        public string Sid
        {
            get
            {
                return string.IsNullOrEmpty(sid) ? string.Empty : sid;
            }
            private set
            {
                sid = value;
            }
        }

        /// <summary>
        /// Retrieves the distinguished name.
        /// </summary>
        public string DistinguishedName
        {
            get
            {
                return string.IsNullOrEmpty(distinguishedName) ? string.Empty : distinguishedName;
            }
            private set
            {
                distinguishedName = value;
            }
        }

        /// <summary>
        /// Retrieves the account name.
        /// </summary>
        public string AccountName
        {
            get
            {
                return string.IsNullOrEmpty(accountName) ? string.Empty : accountName;
            }
            private set
            {
                accountName = value;
            }
        }

        /// <summary>
        /// Retrieves the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return string.IsNullOrEmpty(displayName) ? string.Empty : displayName;
            }
            private set
            {
                displayName = value;
            }
        }

        /// <summary>
        /// Retrieves the email address.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return string.IsNullOrEmpty(emailAddress) ? string.Empty : emailAddress;
            }
            private set
            {
                emailAddress = value;
            }
        }

        /// <summary>
        /// Retrieves the custom attributes.
        /// </summary>
        public Dictionary<string, string> CustomAttributes { get; }

        /// <summary>
        /// Retrieves the extra information in <see cref="object"/> format.
        /// </summary>
        public Dictionary<string, object> ExtraInformation { get; }

        /// <summary>
        /// Retrieves a <see cref="string"/> representation of the object.
        /// </summary>
        /// <returns>A <see cref="string"/> representation of the object.</returns>
        public override string ToString()
        {
            // Returns DisplayName, which is empty for principals built from a distinguished name
            // only.
            return DisplayName;
        }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string primaryGroupId;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string guid;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string sid;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string distinguishedName;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string accountName;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string displayName;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private string emailAddress;
    }
}
