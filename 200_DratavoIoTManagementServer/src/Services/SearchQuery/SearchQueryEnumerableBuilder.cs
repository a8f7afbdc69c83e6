/*
 * Turns one deserialized search expression into a LINQ Where filter over an in-memory sequence.
 * BuildWhereExpr picks a builder by the expression's value type, and each builder picks a
 * comparison by the expression's operation. The builders read the entity's field through the
 * caller's valueSelector, passing the expression's field name. The returned sequences are lazy, so
 * the selector and the comparisons run only when the result is enumerated. Equality for every type
 * goes through AreEquals, which parses the expression's string value into the runtime type of the
 * field value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.Services.SearchQuery;

public static class SearchQueryEnumerableBuilder
{
    /// <summary>
    /// Unsupported type and operation pairs throw. The Common type allows only Equal and NotEqual.
    /// Number adds the four ordering operations. String and List add the contains, starts-with and
    /// ends-with families with their negations.
    /// </summary>
    public static IEnumerable<TEntity> BuildWhereExpr<TEntity>(IEnumerable<TEntity> entities, SearchQueryExpression searchExpression, Func<TEntity, string, object?> valueSelector)
    {
        switch (searchExpression.Type)
        {
            case SearchQueryFieldValueType.String:
                return BuildWhereStringExpr(entities, searchExpression, valueSelector);
            case SearchQueryFieldValueType.Number:
                return BuildWhereNumberExpr(entities, searchExpression, valueSelector);
            case SearchQueryFieldValueType.Common:
                return BuildWhereCommonExpr(entities, searchExpression, valueSelector);
            case SearchQueryFieldValueType.List:
                return BuildWhereListExpr(entities, searchExpression, valueSelector);
            case SearchQueryFieldValueType.Date:
            case SearchQueryFieldValueType.DateTime:
                throw new NotImplementedException();
            default:
                throw new ArgumentOutOfRangeException($"Unknown type {searchExpression.Type}");
        }
    }

    private static IEnumerable<TEntity> BuildWhereNumberExpr<TEntity>(IEnumerable<TEntity> entities, SearchQueryExpression searchExpression, Func<TEntity, string, object?> valueSelector)
    {
        double constantValue = double.Parse(searchExpression.Value);

        switch (searchExpression.Operation)
        {
            case SearchQueryFilterOperation.Less:
                return entities.Where(x => Convert.ToDouble(valueSelector(x, searchExpression.FieldName)) < constantValue);
            case SearchQueryFilterOperation.Greater:
                return entities.Where(x => Convert.ToDouble(valueSelector(x, searchExpression.FieldName)) > constantValue);
            case SearchQueryFilterOperation.LessOrEqual:
                return entities.Where(x => Convert.ToDouble(valueSelector(x, searchExpression.FieldName)) <= constantValue);
            case SearchQueryFilterOperation.GreaterOrEqual:
                return entities.Where(x => Convert.ToDouble(valueSelector(x, searchExpression.FieldName)) >= constantValue);
            // Equality does not use the parsed double; it compares the raw string against the
            // field's runtime type through AreEquals.
            case SearchQueryFilterOperation.Equal:
                return entities.Where(x => AreEquals(searchExpression.Value, valueSelector(x, searchExpression.FieldName)));
            case SearchQueryFilterOperation.NotEqual:
                return entities.Where(x => !AreEquals(searchExpression.Value, valueSelector(x, searchExpression.FieldName)));
            default:
                throw new InvalidOperationException();
        }
    }

    private static IEnumerable<TEntity> BuildWhereStringExpr<TEntity>(IEnumerable<TEntity> entities, SearchQueryExpression searchExpression, Func<TEntity, string, object?> valueSelector)
    {
        string constantValue = searchExpression.Value;

        switch (searchExpression.Operation)
        {
            case SearchQueryFilterOperation.Equal:
                return entities.Where(x => AreEquals(constantValue, valueSelector(x, searchExpression.FieldName)));
            case SearchQueryFilterOperation.NotEqual:
                return entities.Where(x => !AreEquals(constantValue, valueSelector(x, searchExpression.FieldName)));
            case SearchQueryFilterOperation.Contains:
                // The field value is cast to string, with null treated as empty, and matching
                // ignores case: value "ab" matches a field holding "xABy".
                return entities.Where(x => ((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).Contains(constantValue, StringComparison.OrdinalIgnoreCase));
            case SearchQueryFilterOperation.NotContains:
                return entities.Where(x => !((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).Contains(constantValue, StringComparison.OrdinalIgnoreCase));
            case SearchQueryFilterOperation.StartsWith:
                return entities.Where(x => ((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).StartsWith(constantValue, StringComparison.OrdinalIgnoreCase));
            case SearchQueryFilterOperation.NotStartsWith:
                return entities.Where(x => !((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).StartsWith(constantValue, StringComparison.OrdinalIgnoreCase));
            case SearchQueryFilterOperation.EndsWith:
                return entities.Where(x => ((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).EndsWith(constantValue, StringComparison.OrdinalIgnoreCase));
            case SearchQueryFilterOperation.NotEndsWith:
                return entities.Where(x => !((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).EndsWith(constantValue, StringComparison.OrdinalIgnoreCase));
            default:
                throw new InvalidOperationException();
        }
    }

    private static IEnumerable<TEntity> BuildWhereCommonExpr<TEntity>(IEnumerable<TEntity> entities, SearchQueryExpression searchExpression, Func<TEntity, string, object?> valueSelector)
    {
        string constantValue = searchExpression.Value;

        switch (searchExpression.Operation)
        {
            case SearchQueryFilterOperation.Equal:
                return entities.Where(x => AreEquals(constantValue, valueSelector(x, searchExpression.FieldName)));
            case SearchQueryFilterOperation.NotEqual:
                return entities.Where(x => !AreEquals(constantValue, valueSelector(x, searchExpression.FieldName)));
            default:
                throw new InvalidOperationException();
        }
    }
    /// <summary>
    /// Treats the field as a collection of strings. Positive operations keep an entity when any
    /// element matches. Negative operations keep it only when every element passes the negated
    /// test, so value "a" with NotEqual drops an entity whose list is ["a","b"].
    /// </summary>
    private static IEnumerable<TEntity> BuildWhereListExpr<TEntity>(IEnumerable<TEntity> entities, SearchQueryExpression searchExpression, Func<TEntity, string, object?> valueSelector)
    {
        var constantValue = searchExpression.Value;

        switch (searchExpression.Operation)
        {
            case SearchQueryFilterOperation.Equal:
                return entities.Where(x => StringsPredicate(x, searchExpression.FieldName, true, val => AreEquals(constantValue, val)));
            case SearchQueryFilterOperation.NotEqual:
                return entities.Where(x => StringsPredicate(x, searchExpression.FieldName, false, val => !AreEquals(constantValue, val)));
            case SearchQueryFilterOperation.Contains:
                return entities.Where(x => StringsPredicate(x, searchExpression.FieldName, true, val => val.Contains(constantValue, StringComparison.OrdinalIgnoreCase)));
            case SearchQueryFilterOperation.NotContains:
                return entities.Where(x => StringsPredicate(x, searchExpression.FieldName, false, val => !val.Contains(constantValue, StringComparison.OrdinalIgnoreCase)));
            case SearchQueryFilterOperation.StartsWith:
                return entities.Where(x => StringsPredicate(x, searchExpression.FieldName, true, val => val.StartsWith(constantValue, StringComparison.OrdinalIgnoreCase)));
            case SearchQueryFilterOperation.NotStartsWith:
                return entities.Where(x => StringsPredicate(x, searchExpression.FieldName, false, val => !val.StartsWith(constantValue, StringComparison.OrdinalIgnoreCase)));
            case SearchQueryFilterOperation.EndsWith:
                return entities.Where(x => StringsPredicate(x, searchExpression.FieldName, true, val => val.EndsWith(constantValue, StringComparison.OrdinalIgnoreCase)));
            case SearchQueryFilterOperation.NotEndsWith:
                return entities.Where(x => StringsPredicate(x, searchExpression.FieldName, false, val => !val.EndsWith(constantValue, StringComparison.OrdinalIgnoreCase)));
            default:
                throw new InvalidOperationException();
        }

        // A field value that is null, or is not an IEnumerable<string>, yields false, which
        // excludes the entity for both positive and negative operations. An empty list fails Any
        // but passes All, so it survives only the negative operations.
        bool StringsPredicate(TEntity x, string fieldName, bool any, Func<string, bool> predicate)
        {
            var constantValues = valueSelector(x, fieldName) as IEnumerable<string>;

            return any ? constantValues?.Any(predicate) == true : constantValues?.All(predicate) == true;
        }
    }

    /// <summary>
    /// Compares the expression's string value v1 with a field value v2 according to v2's runtime
    /// type. It throws no exception on unparsable input: a failed parse simply counts as not equal.
    /// </summary>
    private static bool AreEquals(string v1, object? v2)
    {
        switch (v2)
        {
            case string s:
                // String fields compare ordinally, ignoring case.
                return string.Equals(s, v1, StringComparison.OrdinalIgnoreCase);
            case Enum e:
                // Enum names are matched ignoring case. Enum.TryParse also accepts numeric
                // strings, so "1" can match the member whose value is 1.
                return Enum.TryParse(v2.GetType(), v1, true, out var enumVal) && e.Equals(enumVal);
            case bool cb:
                return bool.TryParse(v1, out bool ecb) && ecb == cb;
            case int ci:
                return int.TryParse(v1, out int eci) && eci == ci;
            case long cl:
                return long.TryParse(v1, out long ecl) && ecl == cl;
            case double cd:
                // Doubles count as equal within 0.001: "2.5" matches 2.5004 (a difference of
                // 0.0004) but not 2.502.
                return double.TryParse(v1, out double ecd) && Math.Abs(ecd - cd) < 0.001;
            default:
                // Any other type, such as a Guid or a decimal, falls back to an exact,
                // case-sensitive comparison with its ToString text; a null field value never
                // matches.
                return v2 != null && string.Equals(v1, v2.ToString());
        }
    }
}
