using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DirectoryServices.Model.Schemas
{
    /// <summary>
    /// Represents a collection of principal attributes.
    /// </summary>
    public abstract class PrincipalAttributes
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrincipalAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">The ID attribute name.</param>
        /// <param name="commonNameAttributeName">The common name attribute name.</param>
        /// <param name="accountNameAttributeName">The account name attribute name.</param>
        /// <param name="emailAttributeName">The email attribute name.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="addUserSearchPattern">The search pattern for the add user operation.</param>
        protected PrincipalAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string addUserSearchPattern)
        {
            // Leaves GuidAttributeName null.
            IdAttributeName = idAttributeName;
            CommonNameAttributeName = commonNameAttributeName;
            AccountNameAttributeName = accountNameAttributeName;
            EmailAttributeName = emailAttributeName;
            SearchPattern = searchPattern;
            AddUserSearchPattern = addUserSearchPattern;
            // Every constructor creates an empty list, so CustomAttributeNames is never null.
            CustomAttributeNames = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrincipalAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">The ID attribute name.</param>
        /// <param name="commonNameAttributeName">The common name attribute name.</param>
        /// <param name="accountNameAttributeName">The account name attribute name.</param>
        /// <param name="emailAttributeName">The email attribute name.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="addUserSearchPattern">The search pattern for the add user operation.</param>
        /// <param name="guidAttributeName">The guid attribute name.</param>
        protected PrincipalAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern, string addUserSearchPattern, string guidAttributeName)
        {
            IdAttributeName = idAttributeName;
            CommonNameAttributeName = commonNameAttributeName;
            AccountNameAttributeName = accountNameAttributeName;
            EmailAttributeName = emailAttributeName;
            SearchPattern = searchPattern;
            AddUserSearchPattern = addUserSearchPattern;
            CustomAttributeNames = new List<string>();
            GuidAttributeName = guidAttributeName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrincipalAttributes"/> class.
        /// </summary>
        /// <param name="idAttributeName">The ID attribute name.</param>
        /// <param name="commonNameAttributeName">The common name attribute name.</param>
        /// <param name="accountNameAttributeName">The account name attribute name.</param>
        /// <param name="emailAttributeName">The email attribute name.</param>
        /// <param name="searchPattern">The search pattern.</param>
        protected PrincipalAttributes(string idAttributeName, string commonNameAttributeName, string accountNameAttributeName, string emailAttributeName, string searchPattern)
        {
            IdAttributeName = idAttributeName;
            CommonNameAttributeName = commonNameAttributeName;
            AccountNameAttributeName = accountNameAttributeName;
            EmailAttributeName = emailAttributeName;
            SearchPattern = searchPattern;
            // Leaves both AddUserSearchPattern and GuidAttributeName null; groups built with the
            // shortest overload use this path.
            CustomAttributeNames = new List<string>();
        }

        /// <summary>
        /// Gets the  GUID attribute name.
        /// </summary>
        [AllowNull]
        public string GuidAttributeName { get; }

        /// <summary>
        /// Gets the ID attribute name.
        /// </summary>
        public string IdAttributeName { get; }

        /// <summary>
        /// Gets the common name attribute name.
        /// </summary>
        public string CommonNameAttributeName { get; }

        /// <summary>
        /// Gets the account name attribute name.
        /// </summary>
        public string AccountNameAttributeName { get; }

        /// <summary>
        /// Gets the email attribute name.
        /// </summary>
        public string EmailAttributeName { get; }

        /// <summary>
        /// Gets the search pattern.
        /// </summary>
        public string SearchPattern { get; }

        /// <summary>
        /// Gets the search pattern for the add user operation.
        /// </summary>
        public string AddUserSearchPattern { get; }

        /// <summary>
        /// Gets the custom attribute names.
        /// </summary>
        public List<string> CustomAttributeNames { get; }
    }
}
