using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.SemanticEngine.Models.Data
{
    /// <inheritdoc cref="ICondition" />
    public class EnumCondition : ICondition
    {
        /// <summary>
        ///     The constructor used by the Json Converter
        /// </summary>
        [JsonConstructor]
        public EnumCondition()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnumCondition" /> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="enumeration">The condition enumeration value.</param>
        public EnumCondition(string expression, Enumeration enumeration)
        {
            // An empty or null default is rejected because Apply falls back to DefaultValue for
            // any value outside the list. Without a default, an unmatched value would come back as
            // nothing.
            if (string.IsNullOrEmpty(enumeration.defaultValue))
            {
                // The message is passed as the parameter name, so it shows up as ParamName in the
                // exception.
                throw new ArgumentNullException("An enumeration condition needs a default value set.");
            }

            Expression = expression;
            DefaultValue = enumeration.defaultValue;
            // The list is shared with the parsed enumeration, not copied. Changes on either side
            // show in both.
            AvailableValues = enumeration.Value;
        }

        /// <summary>
        ///     Gets or sets the expression.
        /// </summary>
        /// <value>
        ///     The expression.
        /// </value>
        public string Expression { get; set; }

        /// <summary>
        ///     Gets or sets the default value.
        /// </summary>
        /// <value>
        ///     The default value.
        /// </value>
        public string DefaultValue { get; set; }

        /// <summary>
        ///     Gets or sets the available values.
        /// </summary>
        /// <value>
        ///     The available values.
        /// </value>
        public List<string> AvailableValues { get; set; }

        /// <inheritdoc />
        public string Apply(string value)
        {
            // The match is ordinal and case-sensitive. For example "On" does not match "on", and
            // "on" is then replaced by the default.
            if (AvailableValues.Contains(value))
            {
                return value;
            }

            return DefaultValue;
        }

        public ICondition Clone()
        {
            // MemberwiseClone shares the list. Copying it below lets the clone's values change
            // without touching the original.
            var clone = (EnumCondition)this.MemberwiseClone();
            clone.AvailableValues = AvailableValues != null ? new List<string>(AvailableValues) : null;
            return clone;
        }
    }
}
