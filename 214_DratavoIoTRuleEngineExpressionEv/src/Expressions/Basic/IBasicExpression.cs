using System;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic
{
	/// <summary>
    /// Represents a Basic logic comparison (equals, not equals, greater than, greater than or equal, less than, less than or equal) that can be 
    /// applied to any type implementing the IComparable interface.
    /// </summary>
    public interface IBasicExpression : IExpression
    {
        /// <summary>
        /// Makes Evaluate return Unknown until a value is assigned again.
        /// </summary>
        void ClearAssignment();
    }
}
