/*
 * Turns a parsed FilterEx tree into an SqExpress expression by visiting each node. Literals become
 * typed SQL values, comparison and logical nodes recurse into their children and join the results
 * with SqExpress operators, and text-match nodes become LIKE patterns. Subclasses resolve
 * identifiers and update the shared condition counter and custom-attribute set. Those counters
 * build up over every Accept call on the same instance, so the getters give full results only
 * after the whole tree has been visited.
 */
using Dratavo.IoT.ManagementServer.WebEntities;
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Value;
using SqExpress.Syntax.Type;
using System.Text.RegularExpressions;
using static SqExpress.SqQueryBuilder;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    /// <summary>
    /// Expression builder for FilterEx collections.
    /// </summary>
    public abstract class FilterExpressionBuilder : IFilterExVisitor<IExpr>
    {
        /// <summary>
        /// Holds the distinct identifier names that subclasses flag as custom attributes; because
        /// it is a set, a name used twice is stored once.
        /// </summary>
        protected readonly HashSet<string> customAttributeSet = [];
        /// <summary>
        /// Subclasses raise this once per identifier visited, so a filter that names one column
        /// twice counts 2.
        /// </summary>
        protected int conditionsCount = 0;

        public abstract IExpr CaseIdentifier(FilterExIdentifier node);

        public IExpr CaseIntLiteral(FilterExIntLiteral node)
        {
            // Wraps the integer in an explicit CAST to a 32-bit SQL int, so the value takes that
            // type in comparisons.
            return Cast(node.Value, SqlType.Int32);
        }

        public IExpr CaseFloatLiteral(FilterExFloatLiteral node)
        {
            return Cast(node.Value, SqlType.Double);
        }

        public IExpr CaseDateTimeLiteral(FilterExDateTimeLiteral node)
        {
            return Literal(node.Value);
        }

        public IExpr CaseStringLiteral(FilterExStringLiteral node)
        {            
            return Literal(node.Value);
        }

        public IExpr CaseBetween<T>(FilterExBoolBetween<T> node) where T : FilterExValue
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            ExprValue rangeLeft = (node.Right.Before.Accept(this) as ExprValue)!;
            ExprValue rangeRight = (node.Right.After.Accept(this) as ExprValue)!;

            // Both bounds are inclusive: 'between 1 and 5' becomes left >= 1 AND left <= 5, and
            // the one left expression is used in both comparisons.
            return left >= rangeLeft & left <= rangeRight;
        }

        public IExpr CaseBoolAnd(FilterExBoolAnd node)
        {
            ExprBoolean left = (node.Left.Accept(this) as ExprBoolean)!;
            ExprBoolean right = (node.Right.Accept(this) as ExprBoolean)!;
            return left & right;
        }

        public IExpr CaseBoolOr(FilterExBoolOr node)
        {
            ExprBoolean left = (node.Left.Accept(this) as ExprBoolean)!;
            ExprBoolean right = (node.Right.Accept(this) as ExprBoolean)!;
            return left | right;
        }

        public IExpr CaseBoolEq(FilterExBoolEq node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            ExprValue right = (node.Right.Accept(this) as ExprValue)!;
            return left == right;
        }

        public IExpr CaseBoolNotEq(FilterExBoolNotEq node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            ExprValue right = (node.Right.Accept(this) as ExprValue)!;

            // In SQL a comparison with NULL is unknown, so a nullable column holding NULL would
            // fail left <> right; adding OR left IS NULL makes such rows count as not equal.
            ExprIsNull? isNull = left is TableColumn col && col.IsNullable ? 
                IsNull(left) : null;
            return left != right | isNull;
        }

        public IExpr CaseBoolGt(FilterExBoolGt node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            ExprValue right = (node.Right.Accept(this) as ExprValue)!;
            return left > right;
        }

        public IExpr CaseBoolGe(FilterExBoolGe node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            ExprValue right = (node.Right.Accept(this) as ExprValue)!;
            return left >= right;
        }

        public IExpr CaseBoolLt(FilterExBoolLt node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            ExprValue right = (node.Right.Accept(this) as ExprValue)!;
            return left < right;
        }

        public IExpr CaseBoolLe(FilterExBoolLe node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            ExprValue right = (node.Right.Accept(this) as ExprValue)!;
            return left <= right;
        }

        public IExpr CaseBoolStartWith(FilterExBoolStartWith node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            // The right side is read as a raw string and not visited, so its wildcard characters
            // can be escaped before the trailing % is added.
            return Like(left, EscapeLikePatterns(node.Right.Value) + "%");
        }

        public IExpr CaseBoolEndsWith(FilterExBoolEndsWith node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            return Like(left, "%" + EscapeLikePatterns(node.Right.Value));
        }

        public IExpr CaseBoolContains(FilterExBoolContains node)
        {
            ExprValue left = (node.Left.Accept(this) as ExprValue)!;
            return Like(left, "%" + EscapeLikePatterns(node.Right.Value) + "%");
        }

        public IExpr CaseBoolNot(FilterExBoolNot node)
        {
            var predicate = node.Expr.Accept(this) as ExprBoolean;
            return !predicate;
        }

        public int GetConditionsCount()
        {
            return conditionsCount;
        }

        public List<string> GetCustomAttributesList()
        {
            // Returns a new list, so callers can change it without touching the set; its order
            // follows the HashSet and is not defined.
            return customAttributeSet.ToList();
        }

        public bool ContainsCustomAttributes()
        {
            return customAttributeSet.Count > 0;
        }


        private static string EscapeLikePatterns(string clause)
        {
            // Each [, _ or % is wrapped in brackets so LIKE matches it literally: '50%_off'
            // becomes '50[%][_]off'.
            const string pattern = @"([\[_\%])";
            const string replacement = "[$1]";
            // The timeout comes from the configured millisecond setting; if it runs out, Replace
            // throws RegexMatchTimeoutException.
            var regex = new Regex(pattern, RegexOptions.None, TimeSpan.FromMilliseconds((double)MSParameterInfo.RegexMatchTimeoutInMs));
            return regex.Replace(clause, match => 
            replacement.Replace("$1", match.Value));
        }
    }
}
