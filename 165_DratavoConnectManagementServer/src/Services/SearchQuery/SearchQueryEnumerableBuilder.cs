/*
 * Turns one SearchQueryExpression into a lazy Where over in-memory entities. BuildWhereExpr picks
 * a builder by value type, and each builder picks a predicate by operation and reads field values
 * through a caller-supplied selector that takes the entity and the field name. Equality checks go
 * through AreEquals, and text matches ignore case. Unsupported type or operation pairs throw as
 * soon as the filter is built, while selector and conversion errors surface only when the result
 * is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.SearchQuery
{
    public static class SearchQueryEnumerableBuilder
    {
        public static IEnumerable<TEntity> BuildWhereExpr<TEntity>(IEnumerable<TEntity> entities,
            SearchQueryExpression searchExpression, Func<TEntity, string, object> valueSelector)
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
                    // Reached by any type value not handled above.
                    throw new ArgumentOutOfRangeException($"Unknown type {searchExpression.Type}");
            }
        }

        private static IEnumerable<TEntity> BuildWhereNumberExpr<TEntity>(IEnumerable<TEntity> entities,
            SearchQueryExpression searchExpression, Func<TEntity, string, object> valueSelector)
        {
            // Parsed with the current culture when the filter is built, even for Equal and
            // NotEqual, which never use it; text such as "abc" throws here.
            var constantValue = double.Parse(searchExpression.Value);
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
                case SearchQueryFilterOperation.Equal:
                    // Equality compares the raw text against the field's runtime type, so "3.0"
                    // does not equal an int field holding 3, because int.TryParse fails.
                    return entities.Where(x => AreEquals(searchExpression.Value, valueSelector(x, searchExpression.FieldName)));
                case SearchQueryFilterOperation.NotEqual:
                    return entities.Where(x => !AreEquals(searchExpression.Value, valueSelector(x, searchExpression.FieldName)));
            }
            // Any text operation, such as Contains, on a number field throws here.
            throw new InvalidOperationException();
        }

        private static IEnumerable<TEntity> BuildWhereStringExpr<TEntity>(IEnumerable<TEntity> entities,
            SearchQueryExpression searchExpression, Func<TEntity, string, object> valueSelector) {
            // A null Value makes the Contains, StartsWith and EndsWith family throw once the
            // predicate runs.
            var constantValue = searchExpression.Value;
            switch (searchExpression.Operation) {
                case SearchQueryFilterOperation.Equal:
                    return entities.Where(x => AreEquals(constantValue, valueSelector(x, searchExpression.FieldName)));
                case SearchQueryFilterOperation.NotEqual:
                    return entities.Where(x => !AreEquals(constantValue, valueSelector(x, searchExpression.FieldName)));
                case SearchQueryFilterOperation.Contains:
                    // The cast requires the field to be a string. A null field counts as an
                    // empty string.
                    return entities.Where(x => ((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).Contains(constantValue,
                        StringComparison.OrdinalIgnoreCase));
                case SearchQueryFilterOperation.NotContains:
                    return entities.Where(x => !((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).Contains(constantValue,
                        StringComparison.OrdinalIgnoreCase));
                case SearchQueryFilterOperation.StartsWith:
                    return entities.Where(x => ((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).StartsWith(constantValue,
                        StringComparison.OrdinalIgnoreCase));
                case SearchQueryFilterOperation.NotStartsWith:
                    return entities.Where(x => !((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).StartsWith(constantValue,
                        StringComparison.OrdinalIgnoreCase));
                case SearchQueryFilterOperation.EndsWith:
                    return entities.Where(x => ((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).EndsWith(constantValue,
                        StringComparison.OrdinalIgnoreCase));
                case SearchQueryFilterOperation.NotEndsWith:
                    return entities.Where(x => !((string)(valueSelector(x, searchExpression.FieldName) ?? string.Empty)).EndsWith(constantValue,
                        StringComparison.OrdinalIgnoreCase));
            }
            throw new InvalidOperationException();
        }

      /// <summary>
      /// Only equality is offered; AreEquals' type dispatch lets one expression cover enum, bool,
      /// number or string fields.
      /// </summary>
      private static IEnumerable<TEntity> BuildWhereCommonExpr<TEntity>(IEnumerable<TEntity> entities,
          SearchQueryExpression searchExpression, Func<TEntity, string, object> valueSelector) {
          var constantValue = searchExpression.Value;
          switch (searchExpression.Operation) {
              case SearchQueryFilterOperation.Equal:
                  return entities.Where(x => AreEquals(constantValue, valueSelector(x, searchExpression.FieldName)));
              case SearchQueryFilterOperation.NotEqual:
                  return entities.Where(x => !AreEquals(constantValue, valueSelector(x, searchExpression.FieldName)));
          }
          throw new InvalidOperationException();
      }

        /// <summary>
        /// The field must be an IEnumerable&lt;string&gt;. Positive operations need any element to
        /// match and negative ones need every element to pass. For ["Alpha","beta"], Equal "BETA"
        /// is true and NotEqual "beta" is false.
        /// </summary>
        private static IEnumerable<TEntity> BuildWhereListExpr<TEntity>(IEnumerable<TEntity> entities,
            SearchQueryExpression searchExpression, Func<TEntity, string, object> valueSelector) {
            var constantValue = searchExpression.Value;
            switch (searchExpression.Operation) {
                case SearchQueryFilterOperation.Equal:
                    return entities.Where(x =>
                    {
                        // With an empty list, Equal is false (no element matches) and NotEqual is
                        // true (no element fails).
                        var dynamicList = valueSelector(x, searchExpression.FieldName);
                        return AsEnumerableOrReturnFalse(dynamicList, val => AreEquals(constantValue, val));
                    });
                case SearchQueryFilterOperation.NotEqual:
                    return entities.Where(x =>
                    {
                        var dynamicList = valueSelector(x, searchExpression.FieldName);
                        return AsEnumerableOrReturnFalse(dynamicList, val => !AreEquals(constantValue, val), false);
                    });
                case SearchQueryFilterOperation.Contains:
                    return entities.Where(x =>
                    {
                        var dynamicList = valueSelector(x, searchExpression.FieldName);
                        // A null element reaching this predicate throws when it is called; in the
                        // equality cases AreEquals simply treats it as unequal.
                        return AsEnumerableOrReturnFalse(dynamicList, val => val
                            .Contains(constantValue, StringComparison.OrdinalIgnoreCase));
                    });
                case SearchQueryFilterOperation.NotContains:
                    return entities.Where(x =>
                    {
                        var dynamicList = valueSelector(x, searchExpression.FieldName);
                        return AsEnumerableOrReturnFalse(dynamicList, val => !val
                            .Contains(constantValue, StringComparison.OrdinalIgnoreCase), false);
                    });
                case SearchQueryFilterOperation.StartsWith:
                    return entities.Where(x =>
                    {
                        var dynamicList = valueSelector(x, searchExpression.FieldName);
                        return AsEnumerableOrReturnFalse(dynamicList, val => val
                            .StartsWith(constantValue, StringComparison.OrdinalIgnoreCase));
                    });
                case SearchQueryFilterOperation.NotStartsWith:
                    return entities.Where(x =>
                    {
                        var dynamicList = valueSelector(x, searchExpression.FieldName);
                        return AsEnumerableOrReturnFalse(dynamicList, val => !val
                            .StartsWith(constantValue, StringComparison.OrdinalIgnoreCase), false);
                    });
                case SearchQueryFilterOperation.EndsWith:
                    return entities.Where(x =>
                    {
                        var dynamicList = valueSelector(x, searchExpression.FieldName);
                        return AsEnumerableOrReturnFalse(dynamicList, val => val
                            .EndsWith(constantValue, StringComparison.OrdinalIgnoreCase));
                    });
                case SearchQueryFilterOperation.NotEndsWith:
                    return entities.Where(x =>
                    {
                        var dynamicList = valueSelector(x, searchExpression.FieldName);
                        return AsEnumerableOrReturnFalse(dynamicList, val => !val
                            .EndsWith(constantValue, StringComparison.OrdinalIgnoreCase), false);
                    });
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// A value that is not an IEnumerable&lt;string&gt;, including null, fails in both modes;
        /// covariance lets string arrays and List&lt;string&gt; match, but a List&lt;object&gt;
        /// does not.
        /// </summary>
        private static bool AsEnumerableOrReturnFalse(object obj, Func<string, bool> predicate, bool any = true)
        {
            if (any)
            {
                return obj is IEnumerable<string> strings && strings.Any(predicate);
            }
            return obj is IEnumerable<string> strings2 && strings2.All(predicate);
        }

        /// <summary>
        /// Compares the query text v1 with a field value according to the value's runtime type.
        /// Text that cannot be parsed into that type counts as not equal, so no exception is
        /// thrown. A null v2 reaches the default branch and counts as not equal.
        /// </summary>
        private static bool AreEquals(string v1, object v2)
        {
            // Only boxed string, Enum, bool, int, long and double get typed handling; a short,
            // decimal or other value falls to the default branch, so a decimal 1.50 against "1.5"
            // is unequal because the texts differ.
            switch (v2)
            {
                case string v:
                    return string.Equals(v, v1, StringComparison.OrdinalIgnoreCase);
                case Enum e:
                    // Parsing ignores case and also accepts numeric text, so "1" matches the
                    // member whose value is 1.
                    if (Enum.TryParse(v2.GetType(), v1, true, out var result))
                    {
                        return e.Equals(result);
                    }
                    return false;
                case bool b:
                    // bool.TryParse accepts "TRUE" or "false" in any casing, but "1" fails and
                    // counts as unequal.
                    if (bool.TryParse(v1, out var b2))
                    {
                        return b2 == b;
                    }
                    return false;
                // "7.0" fails int parsing and counts as unequal to 7.
                case int i:
                    if (int.TryParse(v1, out var i2))
                    {
                        return i2 == i;
                    }
                    return false;
                case long l:
                    if (long.TryParse(v1, out var l2))
                    {
                        return l2 == l;
                    }
                    return false;
                case double d:
                    if (double.TryParse(v1, out var d2))
                    {
                        // Tolerance of 0.001: a field of 2.0004 equals "2" (difference 0.0004),
                        // while 2.002 does not.
                        return Math.Abs(d2 - d) < .001;
                    }
                    return false;
                default:
                    // Unlike the string case, this is an ordinal, case-sensitive match against the
                    // value's ToString.
                    return v2 != null && string.Equals(v1, v2.ToString());
            }
        }
    }
}
