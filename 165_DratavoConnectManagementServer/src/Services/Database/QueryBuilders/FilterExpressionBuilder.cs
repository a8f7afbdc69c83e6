using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Value;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;

/// <summary>
/// Base class that converts FilterEx expressions into SqExpress expressions used by the
/// database query builders. Concrete subclasses implement identifier resolution for
/// specific table layouts (e.g., device data vs. device history).
/// </summary>
/// <remarks>
/// The builder supports literals, comparisons, boolean logic, pattern matching,
/// and range checks. It counts the number of leaf conditions and maintains a set
/// of referenced custom attributes when applicable.
/// </remarks>
public abstract class FilterExpressionBuilder : IFilterExVisitor<IExpr>
{
    /// <summary>
    /// Internal counter for leaf conditions encountered while traversing the filter.
    /// Used by callers to decide query strategy (e.g. joins on custom attributes).
    /// </summary>
    protected int conditionsCount = 0;

    /// <summary>
    /// Set of referenced custom attribute column names encountered during resolution.
    /// </summary>
    protected readonly HashSet<string> customAttributeSet = [];

    /// <summary>
    /// Resolve a filter identifier into a database expression for the target table.
    /// </summary>
    /// <param name="node">The identifier node representing a column name in the filter.</param>
    /// <returns>A SqExpress expression representing the column, possibly casted or normalized.</returns>
    public abstract IExpr CaseIdentifier(FilterExIdentifier node);

    /// <summary>
    /// Convert an integer literal to an SqExpress value.
    /// </summary>
    /// <param name="node">The integer literal node.</param>
    /// <returns>A casted literal expression.</returns>
    public IExpr CaseIntLiteral(FilterExIntLiteral node)
    {
        // The explicit cast fixes the SQL type of the literal so comparisons use integer
        // semantics.
        return SqQueryBuilder.Cast(node.Value, SqQueryBuilder.SqlType.Int32);
    }

    /// <summary>
    /// Convert a floating-point literal to an SqExpress value.
    /// </summary>
    /// <param name="node">The float literal node.</param>
    /// <returns>A casted literal expression.</returns>
    public IExpr CaseFloatLiteral(FilterExFloatLiteral node)
    {
        // Cast to Double so float literals compare as floating point rather than taking a type
        // inferred from the text.
        return SqQueryBuilder.Cast(node.Value, SqQueryBuilder.SqlType.Double);
    }

    /// <summary>
    /// Convert a DateTime literal to an SqExpress literal value.
    /// </summary>
    /// <param name="node">The datetime literal node.</param>
    /// <returns>A literal expression.</returns>
    public IExpr CaseDateTimeLiteral(FilterExDateTimeLiteral node)
    {
        return SqQueryBuilder.Literal(node.Value);
    }

    /// <summary>
    /// Convert a string literal to an SqExpress literal value.
    /// </summary>
    /// <param name="node">The string literal node.</param>
    /// <returns>A literal expression.</returns>
    public IExpr CaseStringLiteral(FilterExStringLiteral node)
    {
        return SqQueryBuilder.Literal(node.Value);
    }

    /// <summary>
    /// Build a between expression (inclusive) for range-based filters.
    /// </summary>
    /// <typeparam name="T">The filter value type (FilterExValue).</typeparam>
    /// <param name="node">The between-range node containing left, before and after values.</param>
    /// <returns>A boolean expression representing inclusive range check.</returns>
    public IExpr CaseBetween<T>(FilterExBoolBetween<T> node) where T : FilterExValue
    {
        // The left operand is evaluated once and reused in both comparisons, so its identifier is
        // counted once.
        var left = (ExprValue)node.Left.Accept(this);
        var before = (ExprValue)node.Right.Before.Accept(this);
        var after = (ExprValue)node.Right.After.Accept(this);
        // Both bounds are inclusive, e.g. 5 between 1 and 5 is true; if before exceeds after, no
        // row matches.
        return (left >= before) & (left <= after);
    }

    /// <summary>
    /// Build a logical AND expression from two sub-filters.
    /// </summary>
    /// <param name="node">AND node containing left and right sub-filters.</param>
    /// <returns>Combined boolean expression.</returns>
    public IExpr CaseBoolAnd(FilterExBoolAnd node)
    {
        // Both sides must produce boolean expressions; a bare value or identifier here fails the
        // cast at runtime.
        var left = (ExprBoolean)node.Left.Accept(this);
        var right = (ExprBoolean)node.Right.Accept(this);

        return left & right;
    }

    /// <summary>
    /// Build a logical OR expression from two sub-filters.
    /// </summary>
    /// <param name="node">OR node containing left and right sub-filters.</param>
    /// <returns>Combined boolean expression.</returns>
    public IExpr CaseBoolOr(FilterExBoolOr node)
    {
        var left = (ExprBoolean)node.Left.Accept(this);
        var right = (ExprBoolean)node.Right.Accept(this);

        return left | right;
    }

    /// <summary>
    /// Build an equality comparison expression.
    /// </summary>
    /// <param name="node">Equality node with left and right operands.</param>
    /// <returns>Boolean equality predicate.</returns>
    public IExpr CaseBoolEq(FilterExBoolEq node)
    {
        var left = (ExprValue)node.Left.Accept(this);
        var right = (ExprValue)node.Right.Accept(this);
        return left == right;
    }

    /// <summary>
    /// Build a not-equals comparison which also accounts for nullable DB columns.
    /// </summary>
    /// <param name="node">Not-equals node.</param>
    /// <returns>Boolean expression representing non-equality and optional null checks.</returns>
    /// <remarks>
    /// When comparing against nullable DB columns, the generated expression includes an
    /// IS NULL check to preserve device records that have no value for the compared column.
    /// This avoids surprising behavior when a column is sparsely populated.
    /// </remarks>
    public IExpr CaseBoolNotEq(FilterExBoolNotEq node)
    {
        var left = (ExprValue)node.Left.Accept(this);
        var right = (ExprValue)node.Right.Accept(this);
        //Create is null predicate for cases of null database values when we look for not equal values.
        var isNullPredicate = left is TableColumn { IsNullable: true } ? SqQueryBuilder.IsNull(left) : null;
        // Without the IS NULL branch, SQL three-valued logic would drop rows where a nullable
        // column is NULL, since NULL <> x is unknown; when the left side is not a nullable column,
        // the OR is applied with null.
        return (left != right) | isNullPredicate;
    }

    /// <summary>
    /// Build a greater-than comparison expression.
    /// </summary>
    /// <param name="node">Greater-than node.</param>
    /// <returns>Boolean expression for greater-than.</returns>
    public IExpr CaseBoolGt(FilterExBoolGt node)
    {
        var left = (ExprValue)node.Left.Accept(this);
        var right = (ExprValue)node.Right.Accept(this);
        return left > right;
    }

    /// <summary>
    /// Build a greater-than-or-equal comparison expression.
    /// </summary>
    /// <param name="node">Greater-than-or-equal node.</param>
    /// <returns>Boolean expression for >=.</returns>
    public IExpr CaseBoolGe(FilterExBoolGe node)
    {
        var left = (ExprValue)node.Left.Accept(this);
        var right = (ExprValue)node.Right.Accept(this);
        return left >= right;
    }

    /// <summary>
    /// Build a less-than comparison expression.
    /// </summary>
    /// <param name="node">Less-than node.</param>
    /// <returns>Boolean expression for less-than.</returns>
    public IExpr CaseBoolLt(FilterExBoolLt node)
    {
        var left = (ExprValue)node.Left.Accept(this);
        var right = (ExprValue)node.Right.Accept(this);
        return left < right;
    }

    /// <summary>
    /// Build a less-than-or-equal comparison expression.
    /// </summary>
    /// <param name="node">Less-than-or-equal node.</param>
    /// <returns>Boolean expression for less-than-or-equal.</returns>
    public IExpr CaseBoolLe(FilterExBoolLe node)
    {
        var left = (ExprValue)node.Left.Accept(this);
        var right = (ExprValue)node.Right.Accept(this);
        return left <= right;
    }

    /// <summary>
    /// Build a starts-with (LIKE 'pattern%') expression with proper escaping for SQL LIKE.
    /// </summary>
    /// <param name="node">Starts-with node with left (field) and right (literal) string.</param>
    /// <returns>Boolean LIKE expression.</returns>
    public IExpr CaseBoolStartWith(FilterExBoolStartWith node)
    {
        // The escape runs before the trailing % is appended so only that added % acts as a
        // wildcard.
        return SqQueryBuilder.Like((ExprValue)node.Left.Accept(this), EscapeLikePatterns(node.Right.Value) + "%");
    }

    /// <summary>
    /// Build an ends-with (LIKE '%pattern') expression with proper escaping for SQL LIKE.
    /// </summary>
    /// <param name="node">Ends-with node with left (field) and right (literal) string.</param>
    /// <returns>Boolean LIKE expression.</returns>
    public IExpr CaseBoolEndsWith(FilterExBoolEndsWith node)
    {
        // The leading wildcard is added after escaping, keeping user % characters literal.
        return SqQueryBuilder.Like((ExprValue)node.Left.Accept(this), '%' + EscapeLikePatterns(node.Right.Value));
    }

    /// <summary>
    /// Build a contains (LIKE '%pattern%') expression with proper escaping for SQL LIKE.
    /// </summary>
    /// <param name="node">Contains node with left (field) and right (literal) string.</param>
    /// <returns>Boolean LIKE expression.</returns>
    public IExpr CaseBoolContains(FilterExBoolContains node)
    {
        // An empty search text gives "%%", which matches every non-null value.
        return SqQueryBuilder.Like((ExprValue)node.Left.Accept(this), '%' + EscapeLikePatterns(node.Right.Value) + '%');
    }

    /// <summary>
    /// Build NOT over an inner filter expression.
    /// </summary>
    /// <param name="node">NOT node containing inner expression.</param>
    /// <returns>Negated boolean expression.</returns>
    public IExpr CaseBoolNot(FilterExBoolNot node)
    {
        // The inner node must yield a boolean expression, otherwise the cast throws.
        return !(ExprBoolean)node.Expr.Accept(this);
    }

    /// <summary>
    /// Return the number of leaf conditions encountered (used to decide joins or optimization).
    /// </summary>
    /// <returns>Count of leaf conditions parsed by this builder.</returns>
    public int GetConditionsCount()
    {
        return conditionsCount;
    }

    /// <summary>
    /// Return the list of custom attribute column names referenced in the filter expression.
    /// </summary>
    /// <returns>List of custom attribute names.</returns>
    public List<string> GetCustomAttributesList()
    {
        // A new list is returned, so callers changing it do not affect the tracked set; order is
        // not defined.
        return [.. customAttributeSet];
    }

    /// <summary>
    /// Indicates whether the parsed filter referenced any custom attributes.
    /// </summary>
    /// <returns><c>true</c> if custom attributes were referenced; otherwise <c>false</c>.</returns>
    public bool ContainsCustomAttributes()
    {
        return customAttributeSet.Count > 0;
    }

    /// <summary>
    /// Escape LIKE patterns remove ambiguity between user-specified characters and SQL wildcards.
    /// </summary>
    /// <param name="clause">Clause string to escape.</param>
    /// <returns>Escaped clause safe for SQL LIKE operations.</returns>
    private static string EscapeLikePatterns(string clause)
    {
        // Brackets need to be wrapped in brackets in LIKE clauses
        return new Regex(@"([\[_\%])", RegexOptions.None, TimeSpan.FromMilliseconds(MSParameterInfo.RegexMatchTimeoutInMs)).Replace(clause, m => "[" + m.Value + "]");
    }
}
