using System;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic
{
    /// <summary>
    /// Represents a Basic logic comparison (equals, not equals, greater than, greater than or equal, less than, less than or equal) that can be 
    /// applied to any type implementing the IComparable interface.
    /// </summary>
    /// <typeparam name="T">The type on which the mathematical comparison is to be made. There is no restriction as to the type that can be present save for the obvious constraint that the type must be comparable (`IComparable`).</typeparam>
    public interface IBasicSingularExpression<in T> : IBasicExpression where T : IComparable
    {
        /// <summary>
        /// Assigns the value, null included, and raises ExpressionUpdated. This ends the Unknown
        /// state left by ClearAssignment or by no prior assignment.
        /// </summary>
        void UpdateValue(T updatedValue);
    }
}
