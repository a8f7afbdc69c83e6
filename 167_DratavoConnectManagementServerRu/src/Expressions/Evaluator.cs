/*
 * Turns a comparison token, a data type name and two operand strings into TRUE, FALSE or ERROR for
 * the device-property expressions. DoEval picks a branch by the exact data type name, parses both
 * strings into that type, and passes the typed pair to the generic DoEvalBasic for the six
 * ordering operators. For strings it first tries TryDoStringEval, which handles the substring,
 * prefix, suffix and regex tests. Each failure returns ERROR and sets the out error message, which
 * the callers log.
 */
using System;
using System.Text.RegularExpressions;
using Dratavo.Connect.Common; // CheckNowDifference

namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions
{
    /// <summary>
    /// Implements exhaustive logic for evaluating rule expressions.
    /// </summary>
    internal class Evaluator
    {
        /// <summary>
        /// Data type names are matched case-sensitively, so "Int" falls through to the
        /// unknown-datatype error. The error stays null whenever the result is TRUE or FALSE.
        /// </summary>
        internal static ExpressionEvalResultEnum DoEval(string comparison, string datatype,
            string left, string right, out string error)
        {
            error = null;

            // bools
            if (datatype == "bool")
            {
                // bool.TryParse accepts "true" and "false" in any letter case. When ordering,
                // false sorts below true, so true > false gives TRUE.
                if (!bool.TryParse(left, out var leftB) ||
                    !bool.TryParse(right, out var rightB))
                {
                    error = "could not parse bool";
                    return ExpressionEvalResultEnum.ERROR;
                }

                return DoEvalBasic(comparison, leftB, rightB, out error);
            }

            // strings
            if (datatype == "string")
            {
                // This check runs before any string method, because calls such as left.Contains
                // would throw on a null left operand.
                if (left == null || right == null)
                {
                    error = "could not parse null string";
                    return ExpressionEvalResultEnum.ERROR;
                }

                // A true return means the token was a string-only test and result is final.
                // Otherwise the token is taken as an ordering operator.
                if (TryDoStringEval(comparison, left, right, out var result))
                {
                    if (result == ExpressionEvalResultEnum.ERROR) error = "could not evaluate regex";
                    return result;
                }

                // Ordering uses string.CompareTo, which is culture-sensitive: left "apple" < right
                // "banana" gives a negative CompareTo, so the result is TRUE.
                return DoEvalBasic(comparison, left, right, out error);
            }

            // ints
            if (datatype == "int")
            {
                // int.TryParse uses the current culture and rejects decimals and out-of-range
                // values, so "3.5" or "3000000000" gives ERROR rather than a truncated number.
                if (!int.TryParse(left, out var leftI) ||
                    !int.TryParse(right, out var rightI))
                {
                    error = "could not parse int";
                    return ExpressionEvalResultEnum.ERROR;
                }

                return DoEvalBasic(comparison, leftI, rightI, out error);
            }

            // floats
            if (datatype == "float")
            {
                // float.TryParse also uses the current culture, so the decimal separator it
                // expects depends on the server's culture settings.
                if (!float.TryParse(left, out var leftF) ||
                    !float.TryParse(right, out var rightF))
                {
                    error = "could not parse float";
                    return ExpressionEvalResultEnum.ERROR;
                }

                return DoEvalBasic(comparison, leftF, rightF, out error);
            }

            if (datatype == "time")
            {
                // The left operand must be a concrete date and time. Only the right side may be
                // written relative to now.
                if (!DateTimeOffset.TryParse(left, out var leftT))
                {
                    error = "could not parse DateTimeOffset";
                    return ExpressionEvalResultEnum.ERROR;
                }

                DateTimeOffset rightT;

                // When the right string is recognised as relative to now, the base is the current
                // UTC time and the parsed difference is applied to it. A recognised but malformed
                // one gives ERROR rather than falling back to absolute parsing.
                if (DateTimeDifference.CheckNowDifferencePreamble(right))
                {
                    rightT = DateTimeOffset.UtcNow;
                    if (DateTimeDifference.TryParseNowDifference(right, out var now))
                    {
                        rightT = now.Apply(rightT);
                    }
                    else
                    {
                        error = "Could not parse current time correction";
                        return ExpressionEvalResultEnum.ERROR;
                    }
                }
                else
                {
                    if (!DateTimeOffset.TryParse(right, out rightT))
                    {
                        error = "could not parse DateTimeOffset";
                        return ExpressionEvalResultEnum.ERROR;
                    }
                }

                // DateTimeOffset values compare by their UTC instant, so two values with different
                // offsets that name the same moment are equal under ==.
                return DoEvalBasic(comparison, leftT, rightT, out error);
            }

            // Reached for any datatype not matched above, including null.
            error = "Unknown datatype '" + datatype + "'";
            return ExpressionEvalResultEnum.ERROR;
        }

        /// <summary>
        /// Shared by all the typed branches, with the sign of CompareTo driving each operator. For
        /// ints 5 and 3, &gt;= sees a positive result and returns TRUE, while &lt; breaks out and
        /// returns FALSE.
        /// </summary>
        private static ExpressionEvalResultEnum DoEvalBasic<T>(
            string comparison, T left, T right, out string error) where T : IComparable<T>
        {
            error = null;
            switch (comparison)
            {
                case "==":
                    if (left.CompareTo(right) == 0) return ExpressionEvalResultEnum.TRUE;
                    break;
                case "!=":
                    if (left.CompareTo(right) != 0) return ExpressionEvalResultEnum.TRUE;
                    break;
                case ">":
                    if (left.CompareTo(right) > 0) return ExpressionEvalResultEnum.TRUE;
                    break;
                case ">=":
                    if (left.CompareTo(right) >= 0) return ExpressionEvalResultEnum.TRUE;
                    break;
                case "<":
                    if (left.CompareTo(right) < 0) return ExpressionEvalResultEnum.TRUE;
                    break;
                case "<=":
                    if (left.CompareTo(right) <= 0) return ExpressionEvalResultEnum.TRUE;
                    break;
                // String-only tokens such as "contains" land here for non-string types and so give
                // ERROR.
                default:
                    error = "Unknown comparison '" + comparison + "'";
                    return ExpressionEvalResultEnum.ERROR;
            }

            return ExpressionEvalResultEnum.FALSE;
        }

        /// <summary>
        /// Returns false only for tokens it does not handle, leaving result as FALSE for the caller
        /// to ignore. Handled tokens return true even when result is ERROR.
        /// </summary>
        private static bool TryDoStringEval(string comparison, string left,
               string right, out ExpressionEvalResultEnum result)
        {
            result = ExpressionEvalResultEnum.FALSE;

            switch (comparison)
            {
                case "contains":
                    // Contains with a string argument is ordinal and case-sensitive. An empty
                    // right operand counts as contained in every string, and also as a prefix and
                    // a suffix of every string.
                    result = left.Contains(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    break;
                case "notcontains":
                    result = !left.Contains(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    break;
                case "startswith":
                    // StartsWith and EndsWith with a plain string argument use a culture-sensitive
                    // comparison, unlike Contains.
                    result = left.StartsWith(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    break;
                case "notstartswith":
                    result = !left.StartsWith(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    break;
                case "endswith":
                    result = left.EndsWith(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    break;
                case "notendswith":
                    result = !left.EndsWith(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    break;
                case "regex":
                    // right is the regex pattern. An invalid pattern or a match that runs past one
                    // second gives ERROR.
                    try
                    {
                        // With no options the match is case-sensitive, and the pattern can match
                        // anywhere in left unless it is anchored.
                        var m = Regex.Match(left, right, RegexOptions.None, TimeSpan.FromSeconds(1));
                        result = m.Success ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    }
                    catch (ArgumentException)
                    {
                        result = ExpressionEvalResultEnum.ERROR;
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        result = ExpressionEvalResultEnum.ERROR;
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
