/*
 * Turns a comparison between two strings into TRUE, FALSE or ERROR. It first parses both sides
 * according to a named datatype, then applies the operator. DoEval handles the parsing and the
 * forms specific to each datatype. DoEvalBasic maps the ordering operators onto
 * IComparable<T>.CompareTo, and TryDoStringEval handles text-only operators that ordering cannot
 * express. Parse failures, unknown datatypes and unknown operators are reported as ERROR with a
 * message in error rather than thrown.
 */
using System;
using System.Text.RegularExpressions;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Rules.Engine2.CustomDataTypes;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions 
{
    internal class Evaluator
    {
        /// <summary>
        /// Here left is the device's current value and right is the rule's constant or second
        /// property. The out parameter error stays null unless ERROR is returned.
        /// </summary>
        internal static ExpressionEvalResultEnum DoEval(string comparison, string datatype, string left, string right, out string error)
        {
            error = null;
            switch (datatype)
            {
                case "bool":
                    // Both sides must parse. bool.TryParse accepts "true" and "false" in any
                    // letter case, and for ordering false counts below true.
                    if (!bool.TryParse(left, out bool bLeft) || !bool.TryParse(right, out bool bRight))
                    {
                        error = "could not parse bool";
                        return ExpressionEvalResultEnum.ERROR;
                    }
                    return DoEvalBasic<bool>(comparison, bLeft, bRight, out error);
                case "string":
                    // Null strings give ERROR here, because otherwise the string operators and
                    // CompareTo below would be called on null.
                    if (left == null || right == null)
                    {
                        error = "could not parse null string";
                        return ExpressionEvalResultEnum.ERROR;
                    }

                    // The string-only operators are tried first. Only when TryDoStringEval returns
                    // false do ==, !=, < and the others fall through to CompareTo, which orders
                    // strings culture-sensitively.
                    if (TryDoStringEval(comparison, left, right, out ExpressionEvalResultEnum stringResult)) 
                    {
                        if (stringResult == ExpressionEvalResultEnum.ERROR) error = "could not evaluate regex";
                        return stringResult;
                    }
                    return DoEvalBasic<string>(comparison, left, right, out error);

                case "int":
                    if (!int.TryParse(left, out int liLeft) || !int.TryParse(right, out int liRight))
                    {
                        error = "could not parse int";
                        return ExpressionEvalResultEnum.ERROR;
                    }
                    return DoEvalBasic<int>(comparison, liLeft, liRight, out error);
                case "float":
                    if (!float.TryParse(left, out float fLeft) || !float.TryParse(right, out float fRight))
                    {
                        error = "could not parse float";
                        return ExpressionEvalResultEnum.ERROR;
                    }
                    return DoEvalBasic<float>(comparison, fLeft, fRight, out error);
                case "time":
                    if (!DateTimeOffset.TryParse(left, out DateTimeOffset dtoLeft))
                    {
                        error = "could not parse DateTimeOffset";
                        return ExpressionEvalResultEnum.ERROR;
                    }
                    DateTimeOffset dtoRight;
                    // A right side that DateTimeDifference recognizes as relative to now is taken
                    // as the current UTC time shifted by the parsed difference. Any other right
                    // side must parse as an absolute date-time.
                    if (DateTimeDifference.CheckNowDifferencePreamble(right))
                    {
                        dtoRight = DateTimeOffset.UtcNow;

                        DateTimeDifference dif = new DateTimeDifference();
                        if (DateTimeDifference.TryParseNowDifference(right, ref dif))
                        {
                            dtoRight = dif.Apply(dtoRight);
                        }
                        else
                        {
                            error = "Could not parse current time correction";
                            return ExpressionEvalResultEnum.ERROR;
                        }
                    }
                    else
                    {
                        if (!DateTimeOffset.TryParse(right, out dtoRight))
                        {
                            error = "could not parse DateTimeOffset";
                            return ExpressionEvalResultEnum.ERROR;
                        }
                    }

                    return DoEvalBasic<DateTimeOffset>(comparison, dtoLeft, dtoRight, out error);
                case "soda":
                    // Soda values are built directly from the strings, so an unknown flavor throws
                    // from the Soda constructor instead of returning ERROR. Known flavors are
                    // ordered by their ranking.
                    var myLeft = new Soda(left);
                    var myRight = new Soda(right);
                    return DoEvalBasic<Soda>(comparison, myLeft, myRight, out error);
                default:
                    error = "Unknown datatype '" + datatype + "'";
                    return ExpressionEvalResultEnum.ERROR;
            }
        }
        /// <summary>
        /// Every operator reduces to the sign of left.CompareTo(right). For int "5" &gt;= "5",
        /// CompareTo returns 0, 0 &gt;= 0 holds, and the result is TRUE.
        /// </summary>
        static ExpressionEvalResultEnum DoEvalBasic<T>(string comparison, T left, T right, out string error) where T : IComparable<T>
        {
            error = null;
            switch (comparison)
            {
                case "==":
                    if (left.CompareTo(right) == 0)
                        return ExpressionEvalResultEnum.TRUE;
                    else
                        return ExpressionEvalResultEnum.FALSE;

                case "!=":
                    if (left.CompareTo(right) != 0)
                        return ExpressionEvalResultEnum.TRUE;
                    else
                        return ExpressionEvalResultEnum.FALSE;

                case ">":
                    if (left.CompareTo(right) > 0)
                        return ExpressionEvalResultEnum.TRUE;
                    else
                        return ExpressionEvalResultEnum.FALSE;

                case ">=":
                    if (left.CompareTo(right) >= 0)
                        return ExpressionEvalResultEnum.TRUE;
                    else
                        return ExpressionEvalResultEnum.FALSE;

                case "<":
                    if (left.CompareTo(right) < 0)
                        return ExpressionEvalResultEnum.TRUE;
                    else
                        return ExpressionEvalResultEnum.FALSE;

                case "<=":
                    if (left.CompareTo(right) <= 0)
                        return ExpressionEvalResultEnum.TRUE;
                    else
                        return ExpressionEvalResultEnum.FALSE;
            }
            // Reached only when no case matched, e.g. "=>", or a string-only operator such as
            // "contains" used with a datatype other than string.
            error = "Unknown comparison '" + comparison + "'";
            return ExpressionEvalResultEnum.ERROR;
        }

        /// <summary>
        /// Returns true when comparison is one of the text operators, with result set. False means
        /// the operator is not text-specific, and result is left at FALSE for the caller to ignore.
        /// </summary>
        static bool TryDoStringEval(string comparison, string left, string right, out ExpressionEvalResultEnum result)
        {
            result = ExpressionEvalResultEnum.FALSE;
            switch (comparison)
            {
                case "contains":
                    // Each not- variant is the exact negation of its positive form, so for left
                    // "abc" and right "b", contains gives TRUE and notcontains gives FALSE.
                    result = left.Contains(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    return true;

                case "notcontains":
                    result = !left.Contains(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    return true;

                case "startswith":
                    result = left.StartsWith(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    return true;

                case "notstartswith":
                    result = !left.StartsWith(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    return true;

                case "endswith":
                    result = left.EndsWith(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    return true;

                case "notendswith":
                    result = !left.EndsWith(right) ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    return true;

                case "regex":
                    // right is the pattern. A match running past one second or an invalid pattern
                    // gives ERROR.
                    try
                    {
                        result = Regex.Match(left, right, RegexOptions.None, TimeSpan.FromSeconds(1)).Success ? ExpressionEvalResultEnum.TRUE : ExpressionEvalResultEnum.FALSE;
                    }
                    catch (ArgumentException)
                    {
                        result = ExpressionEvalResultEnum.ERROR;
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        result = ExpressionEvalResultEnum.ERROR;
                    }
                    return true;
            }
            return false;
        }
    }
}
