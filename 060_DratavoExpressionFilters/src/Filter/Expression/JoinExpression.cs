using System;

namespace Dratavo.ExpressionFilters.Filter.Expression
{
    /// <summary>
    /// Join expression - Can be used by solution-specific parsers to designate the filter expression must be also matched against the specified table
    /// similar to sub-selects in SQL queries.
    /// </summary>
    public sealed class JoinExpression : IFilterExpression
    {
        /// <summary>
        /// Initializes an instance of a join expression.
        /// </summary>
        /// <param name="tableName">Table name to be used for the join operation.</param>
        /// <param name="expression">The expression to be executed on the given symbol table.</param>
        public JoinExpression(string tableName, IFilterExpression expression = null)
        {
            // The name has to be present, since it selects the joined table; the inner expression
            // may be null.
            if (String.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException("Table name of a join expression must be specified.", nameof(tableName));
            }

            Name = tableName;
            // Can be null, meaning the join carries no condition of its own.
            Expression = expression;
        }

        /// <summary>
        /// Name of the join target.
        /// </summary>
        public String Name { get; }

        /// <summary>
        /// Boolean expression to be executed on the joined table.
        /// </summary>
        public IFilterExpression Expression { get; }

        /// <inheritdoc />
        public T Execute<T>(IExpressionVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Join(this);
        }
    }
}
