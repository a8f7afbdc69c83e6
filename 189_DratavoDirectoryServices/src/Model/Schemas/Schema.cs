using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DirectoryServices.Model.Schemas
{
    /// <summary>
    /// Represents LDAP schema.
    /// </summary>
    public class Schema
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Schema"/> class.
        /// </summary>
        /// <param name="generalAttributes">The general attributes.</param>
        /// <param name="rootDseAttributes">The RootDSE attributes.</param>
        /// <param name="userAttributes">The user attributes.</param>
        /// <param name="groupAttributes">The group attributes.</param>
        public Schema(GeneralAttributes generalAttributes, RootDseAttributes rootDseAttributes, UserAttributes userAttributes, GroupAttributes groupAttributes)
        {
            // Parts are stored unchecked, so any of them may be null.
            GeneralAttributes = generalAttributes;
            RootDseAttributes = rootDseAttributes;
            UserAttributes = userAttributes;
            GroupAttributes = groupAttributes;
        }

        /// <summary>
        /// Gets the general attributes.
        /// </summary>
        public GeneralAttributes GeneralAttributes { get; }

        /// <summary>
        /// Gets the RootDSE attributes.
        /// </summary>
        public RootDseAttributes RootDseAttributes { get; }

        /// <summary>
        /// Gets the user attributes.
        /// </summary>
        public UserAttributes UserAttributes { get; }

        /// <summary>
        /// Gets the group attributes.
        /// </summary>
        public GroupAttributes GroupAttributes { get; }
    }
}
