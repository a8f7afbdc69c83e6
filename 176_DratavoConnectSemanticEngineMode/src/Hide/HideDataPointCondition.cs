/*
 * Converts a parsed hide rule for one referenced data point into model form, turning each optional
 * part into a typed constraint or null.
 */
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.SemanticEngine.Models.Hide
{
    /// <inheritdoc />
    public class HideDataPointCondition : IHideDataPointCondition
    {
        /// <inheritdoc />
        public string DataPointReferenceId { get; }

        /// <inheritdoc />
        public bool? BooleanValue { get; }

        /// <inheritdoc />
        public ISimpleTypeRangeConstraint Range { get; }

        /// <inheritdoc />
        public ISimpleTypeEnumConstraint Enumeration { get; }
        public HideDataPointCondition(Parser.HideDataPointCondition hideCondition)
        {
            DataPointReferenceId = hideCondition.dataPointReferenceId;
            Range = (hideCondition.Range != null) ? new SimpleTypeRangeConstraint(hideCondition.Range) : null;
            Enumeration = (hideCondition.Enumeration != null) ? new SimpleTypeEnumConstraint(hideCondition.Enumeration) : null;
            // The specified flag separates an absent value from an explicit false, so BooleanValue
            // is null only when no value was given.
            BooleanValue = (hideCondition.booleanValueSpecified) ? hideCondition.booleanValue : null;
        }
    }
}
