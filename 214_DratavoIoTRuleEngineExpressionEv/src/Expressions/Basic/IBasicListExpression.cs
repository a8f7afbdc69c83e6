using System;
using System.Collections.Generic;

namespace Dratavo.IoT.RuleEngine.ExpressionEvaluator.Expressions.Basic
{
    /// <summary>
    /// Represents a Basic logic comparison (equals, not equals, greater than, greater than or equal, less than, less than or equal) that can be 
    /// applied to any list of values of type implementing the IComparable interface.
    /// </summary>
    /// <typeparam name="T">The type on which the mathematical comparison is to be made. There is no restriction as to the type that can be present save for the obvious constraint that the type must be comparable (`IComparable`).</typeparam>
    public interface IBasicListExpression<in T> : IBasicExpression where T : IComparable
    {
        /// <summary>
        /// Passing true for valuesHaveExcludedUnknowns starts evaluation from Unknown, so an anded
        /// list can never be True.
        /// </summary>
        void UpdateValues(IEnumerable<T> updatedValues, bool valuesHaveExcludedUnknowns = false);
        /// <summary>
        /// True combines per-value results with And, false with Or.
        /// </summary>
        bool AndedList { get; }
    }
}
