namespace Dratavo.Scim.Models.Validation
{
    /// <summary>
    /// Class which has basic validation attributes for a resource. 
    /// </summary>
    public class ValidationRule
    {
        /// <summary>
        /// Constructor for validation schema.
        /// </summary>
        /// <param name="propName">PropertyName in the response schema of the <see cref="Schema.Resource"/>.</param>
        /// <param name="ruleType"><see cref="ValidationRuleType"/> of the property.</param>
        public ValidationRule(string propName, ValidationRuleType ruleType)
        {
            // Both values are get-only, so a rule cannot be changed after it is created.
            PropName = propName;
            ValidationRuleType = ruleType;
        }

        /// <summary>
        /// PropertyName of the <see cref="Schema.Resource"/>.
        /// </summary>
        public string PropName { get; }

        /// <summary>
        /// <see cref="ValidationRuleType"/> of the prop.
        /// </summary>
        public ValidationRuleType ValidationRuleType { get; }
    }
}
