using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DirectoryServices.Model.Schemas
{
    /// <summary>
    /// Represents a collection of general attributes.
    /// </summary>
    public class GeneralAttributes
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralAttributes"/> class.
        /// </summary>
        /// <param name="objectClassAttributeName">The name of the 'ObjectClass' attribute.</param>
        /// <param name="objectClassUserAttributeValue">The 'ObjectClass' attribute value for users.</param>
        /// <param name="objectClassGroupAttributeValue">The 'ObjectClass' attribute value for groups.</param>
        public GeneralAttributes(string objectClassAttributeName, string objectClassUserAttributeValue, string objectClassGroupAttributeValue)
        {
            // Values are stored without checks, so any of them may be null.
            ObjectClassAttributeName = objectClassAttributeName;
            ObjectClassUserAttributeValue = objectClassUserAttributeValue;
            ObjectClassGroupAttributeValue = objectClassGroupAttributeValue;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralAttributes"/> class.
        /// </summary>
        /// <param name="objectClassAttributeName">The name of the 'ObjectClass' attribute.</param>
        /// <param name="objectClassUserAttributeValue">The 'ObjectClass' attribute value for users.</param>
        /// <param name="objectClassGroupAttributeValue">The 'ObjectClass' attribute value for groups.</param>
        /// <param name="customAttributeSearchNode">The search node used for custom attributes.</param>
        public GeneralAttributes(string objectClassAttributeName, string objectClassUserAttributeValue, string objectClassGroupAttributeValue, string customAttributeSearchNode)
            : this(objectClassAttributeName, objectClassUserAttributeValue, objectClassGroupAttributeValue)
        {
            // This node is the only value that can change after construction.
            CustomAttributeSearchNode = customAttributeSearchNode;
        }
        /// <summary>
        /// Gets the name of the 'ObjectClass' attribute.
        /// </summary>
        public string ObjectClassAttributeName { get; }

        /// <summary>
        /// Gets the 'ObjectClass' attribute value for users.
        /// </summary>
        public string ObjectClassUserAttributeValue { get; }

        /// <summary>
        /// Gets the 'ObjectClass' attribute value for groups.
        /// </summary>
        public string ObjectClassGroupAttributeValue { get; }

        /// <summary>
        /// Gets or sets the custom attribute search node.
        /// </summary>
        [AllowNull]
        public string CustomAttributeSearchNode { get; set; }
    }
}
