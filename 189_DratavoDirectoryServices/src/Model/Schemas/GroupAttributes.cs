using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DirectoryServices.Model.Schemas
{
    /// <summary>
    /// Represents a group attributes.
    /// </summary>
    public class GroupAttributes : PrincipalAttributes
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">Name of the id attribute.</param>
        /// <param name="commonNameAttributeName">Name of the common name attribute.</param>
        /// <param name="accountNameAttributeName">Name of the account name attribute.</param>
        /// <param name="emailAttributeName">Name of the email attribute.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="memberAttributeName">Name of the member attribute.</param>
        /// <param name="nestedGroupAttributeName">the name of the nested group attribute.</param>
        public GroupAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string memberAttributeName, string nestedGroupAttributeName)
            : base(idAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern)
        {
            // Through this overload GuidAttributeName and AddUserSearchPattern stay null.
            MemberAttributeName = memberAttributeName;
            NestedGroupAttributeName = nestedGroupAttributeName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">Name of the id attribute.</param>
        /// <param name="commonNameAttributeName">Name of the common name attribute.</param>
        /// <param name="accountNameAttributeName">Name of the account name attribute.</param>
        /// <param name="emailAttributeName">Name of the email attribute.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="memberAttributeName">Name of the member attribute.</param>
        /// <param name="nestedGroupAttributeName">the name of the nested group attribute.</param>
        /// <param name="guidAttributeName">The name of GUID attribute.</param>
        public GroupAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string memberAttributeName, string nestedGroupAttributeName, string guidAttributeName)
            : base(idAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern, null, guidAttributeName)
        {
            // The add-user pattern is passed as null on purpose; groups have no add-user search.
            MemberAttributeName = memberAttributeName;
            NestedGroupAttributeName = nestedGroupAttributeName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">Name of the id attribute.</param>
        /// <param name="commonNameAttributeName">Name of the common name attribute.</param>
        /// <param name="accountNameAttributeName">Name of the account name attribute.</param>
        /// <param name="emailAttributeName">Name of the email attribute.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="memberAttributeName">Name of the member attribute.</param>
        /// <param name="nestedGroupAttributeName">the name of the nested group attribute.</param>
        /// <param name="guidAttributeName">The name of GUID attribute.</param>
        /// <param name="groupPrincipalNameSearchNode">The search node used for custom attributes.</param>
        /// <param name="ldapBatchQueryGroupSearchPattern">The search pattern used for ldap batch query.</param>
        public GroupAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern,
            string memberAttributeName, string nestedGroupAttributeName, string guidAttributeName,
            string groupPrincipalNameSearchNode, string ldapBatchQueryGroupSearchPattern)
                : this(idAttributeName, commonNameAttributeName, accountNameAttributeName, emailAttributeName, searchPattern,
                     memberAttributeName, nestedGroupAttributeName, guidAttributeName)
        {
            // Both values are also settable later and may be null.
            GroupPrincipalNameSearchNode = groupPrincipalNameSearchNode;
            LdapBatchQueryGroupSearchPattern = ldapBatchQueryGroupSearchPattern;

        }

        /// <summary>
        /// Gets the name of the member attribute.
        /// </summary>
        public string MemberAttributeName { get; }

        /// <summary>
        /// gets the name of the nested group attribute.
        /// </summary>
        public string NestedGroupAttributeName { get; }

        /// <summary>
        /// Gets or sets the group principal name search node.
        /// </summary>
        [AllowNull]
        public string GroupPrincipalNameSearchNode { get; set; }

        /// <summary>
        /// Gets or sets the group search pattern used for ldap batch query.
        /// </summary>
        [AllowNull]
        public string LdapBatchQueryGroupSearchPattern { get; set; }
    }
}
