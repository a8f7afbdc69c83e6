using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common;

/// <summary>
/// Recursive-descent evaluator over a char array: every comparison and logical operator is two
/// characters except single &lt;, &gt;, =, and an operator with an operand on each side; a failure
/// at any depth returns false with result false.
/// </summary>
public static class LogicalExpressionEvaluator
{
    private const string DefaultValidateValue = "\"\"\"";
    private const string DefaultValidateString = "'hello'";
    private const string DefaultValidateNumber = "0";
    private const string DefaultValidateBoolean = "false";
    private const string LogicalCharacters = "&|";
    private const string ComparisonCharacters = "<=>!";
    private const char NegationCharacter = '!';
    private const char StringCharacter = '\'';
    private const char OpenParantheseCharacter = '(';
    private const char CloseParantheseCharacter = ')';
    private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodInfo.GetCurrentMethod()!.DeclaringType!);

    public static IEnumerable<string> ExtractDataPointReferences(string expression)
    {
        if (string.IsNullOrEmpty(expression))
        {
            yield break;
        }

        foreach (System.Text.RegularExpressions.Match match in RegexWrapper.DataPointRegex().Matches(expression))
        {
            yield return match.Value;
        }
    }

    public static bool IsValidExpression(string expression)
    {
        if (string.IsNullOrEmpty(expression))
        {
            // An empty or null expression is always rejected here, because TryEvaluateExpression
            // returns false for it.
            return TryEvaluateExpression(expression, out bool _);
        }

        // Need to do this otherwise a validate on it self will return true.
        return TryEvaluateExpression(
            RegexWrapper.DataPointRegex().Replace(
                expression,
                DefaultValidateValue),
            out bool _);
    }

    /// <summary>
    /// All-or-nothing: on the first failure, results are cleared so callers never see a partial
    /// list.
    /// </summary>
    public static bool TryEvaluateExpressions(IEnumerable<string> expressions, out List<bool> results)
    {
        results = [];

        if (expressions == null)
        {
            return false;
        }

        foreach (string expression in expressions)
        {
            if (!TryEvaluateExpression(expression, out bool result))
            {
                results.Clear();
                return false;
            }

            results.Add(result);
        }

        return true;
    }

    public static bool TryEvaluateExpression(string expression, out bool result)
    {
        if (expression == null || expression.Length == 0)
        {
            result = false;
            return false;
        }

        // The char-array overload advances startIndex as it consumes text; this top-level call
        // starts at zero with no open parenthesis.
        int startIndex = 0;
        bool evaluation = TryEvaluateExpression(
            expression.ToCharArray(),
            ref startIndex,
            false,
            out bool evaluatedExpression);

        result = evaluatedExpression;
        return evaluation;
    }

    private static bool TryEvaluateExpression(char[] expression, ref int startIndex, bool paranthesesSeen, out bool result)
    {
        bool negationSeen = false;

        // comparisonMode decides which expression we are currently adding to; lhs or rhs
        bool comparisonMode = false;

        // rhs is only needed for comparisons. Else, lhs is used instead.
        DynamicArraySegment<char> rhs = null;

        // lhs serves a double purpose; when in comparisonMode, it contains the left-hand side
        // expression of the comparison. Otherwise, it simply contains the expression.
        DynamicArraySegment<char> lhs = null;

        string comparisonOperator = null;

        for (int i = startIndex; i < expression.Length; i++)
        {
            // Encountered a logical operator
            if (LogicalCharacters.Contains(expression[i]))
            {
                // A trailing single & or | has no second character, so the expression is rejected.
                if (i + 1 >= expression.Length)
                {
                    Log.Error("Unsupported logical operator {LogicalOperator} used.", expression[i].ToString());
                    result = false;
                    return false;
                }

                string logicalOperator = new(
                    [
                        expression[i],
                        expression[i + 1]
                    ]
                );

                // If we're in a comparison, evaluate that comparison first
                // Otherwise, evaluate the boolean
                bool evaluationResult;
                if (comparisonMode)
                {
                    if (!TryEvaluateComparisons(lhs, rhs, comparisonOperator, out evaluationResult))
                    {
                        Log.Error(
                            "Unknown comparison expression: {DynamicArraySegment} {ComparisonOperator} {Rhs}",
                            lhs,
                            comparisonOperator,
                            rhs);
                        result = false;
                        return false;
                    }
                }
                else if (!TryEvaluateBoolean(lhs, out evaluationResult))
                {
                    Log.Error("Unknown left hand side expression: {DynamicArraySegment}", lhs);
                    result = false;
                    return false;
                }

                // Start evaluating the right hand expression; there should only be 1 more iteration
                // of the for loop, since all other cases are handled in recursive calls.
                startIndex = i + 2;
                if (!TryEvaluateExpression(expression, ref startIndex, paranthesesSeen, out result))
                {
                    Log.Error(
                        "The logical expression provided is invalid: {S}",
                        new string(expression));
                    result = false;
                    return false;
                }

                // Combine the results of evaluationResult and `result`
                switch (logicalOperator)
                {
                    case "&&":
                        // Negation applies only to the left operand; the right side already folded
                        // in its own negation in the recursive call. For example, !true && true
                        // gives (true ^ true) & true = false.
                        result = (negationSeen ^ evaluationResult) & result;
                        break;
                    case "||":
                        // A single & or | followed by another character reaches the default case,
                        // and the expression is rejected.
                        result = (negationSeen ^ evaluationResult) | result;
                        break;
                    default:
                        Log.Error("Unsupported logical operator {LogicalOperator} used.", logicalOperator);
                        result = false;
                        return false;
                }

                // Everything to the right was consumed recursively, so this frame ends here. The
                // operators associate to the right with no precedence: a && b || c means a && (b
                // || c).
                return true;
            }

            // Encountered a comparison operator
            if (ComparisonCharacters.Contains(expression[i]))
            {
                // Two comparison characters in a row form one operator, such as <=, ==, != or >=.
                // Unsupported pairs such as <> or =! reach the type-specific switch and fail
                // there.
                if (i + 1 >= expression.Length)
                {
                    Log.Error(
                        "The logical expression provided is invalid: {S}",
                        new string(expression));
                    result = false;
                    return false;
                }

                if (ComparisonCharacters.Contains(expression[i + 1]))
                {
                    comparisonOperator = new string([expression[i], expression[i + 1]]);
                    i++;
                }
                else
                {
                    // The evaluator does not support negation on the right-hand side.
                    // Transform statements `!a < b` to `a >= b`.
                    if (expression[i] == '!')
                    {
                        // A lone ! starts a new segment just past itself, so negation is kept only
                        // as a flag, never as text in the operand.
                        negationSeen = true;
                        if (comparisonMode)
                        {
                            // Within comparison mode, we need not to add the negation symbol, since we
                            // can transform a negated comparison.
                            rhs = new DynamicArraySegment<char>(expression, i + 1);
                        }
                        else
                        {
                            lhs = new DynamicArraySegment<char>(expression, i + 1);
                        }

                        continue;
                    }
                    else
                    {
                        comparisonOperator = expression[i].ToString();
                    }
                }

                comparisonMode = true;
            }
            else if (expression[i] == OpenParantheseCharacter)
            {
                // The nested call returns with startIndex on the matching ')'. Setting i to that
                // index lets the loop's i++ step past it.
                startIndex = i + 1;
                if (!TryEvaluateExpression(expression, ref startIndex, true, out result))
                {
                    Log.Error(
                        "The logical expression provided is invalid: {S}",
                        new string(expression));
                    result = false;
                    return false;
                }

                if (comparisonMode)
                {
                    // The sub-result is replaced with "true" or "false" text, so it can take part
                    // in a comparison or boolean check like any literal.
                    rhs = new DynamicArraySegment<char>(result.ToString().ToLower().ToCharArray());
                }
                else
                {
                    lhs = new DynamicArraySegment<char>(result.ToString().ToLower().ToCharArray());
                }

                i = startIndex;
            }
            else if (expression[i] == CloseParantheseCharacter)
            {
                if (!paranthesesSeen)
                {
                    Log.Error(
                        "Closing Paranthese found but no opening parantheses: {S}",
                        new string(expression));
                    result = false;
                    return false;
                }

                // Hands the position of ')' back to the caller, which resumes just after it.
                startIndex = i;
                break;
            }
            else
            {
                // Parse the lhs or rhs, depending on comparison mode
                if (comparisonMode)
                {
                    // A segment is created on the first operand character and grows by one per
                    // character, so an operand is a contiguous run. Spaces are included and
                    // trimmed later.
                    rhs ??= new DynamicArraySegment<char>(expression, i);
                    rhs.IncrementCount();
                }
                else
                {
                    lhs ??= new DynamicArraySegment<char>(expression, i);
                    lhs.IncrementCount();
                }
            }
        }

        // Prepare to evaluate
        if (comparisonMode)
        {
            // Take NOT operator into account by negating the result of a negated comparison operator.
            if (negationSeen)
            {
                // A negated equality turns into the opposite operator. For example, !a == b is
                // evaluated as a != b.
                if (comparisonOperator == "==")
                {
                    return TryEvaluateComparisons(lhs, rhs, "!=", out result);
                }

                if (comparisonOperator == "!=")
                {
                    return TryEvaluateComparisons(lhs, rhs, "==", out result);
                }

                // Currently no other operators are supported for negation, as it would be negating
                // a direction already. Mathematically, for numerals we'd always be able to negate the
                // comparison operator. Strings and booleans are limited to == and != comparisons only.
                Log.Error(
                    "The logical expression provided is invalid: {S}",
                    new string(expression));
                result = false;
                return false;
            }

            return TryEvaluateComparisons(lhs, rhs, comparisonOperator, out result);
        }

        if (TryEvaluateBoolean(lhs, out result))
        {
            // XOR applies a pending negation: !false becomes true.
            result = negationSeen ^ result;
            return true;
        }

        Log.Error(
            "The logical expression provided is invalid: {S}",
            new string(expression));
        result = false;
        return false;
    }

    private static bool TryEvaluateComparisons(DynamicArraySegment<char> lhs, DynamicArraySegment<char> rhs, string comparisonOperator, out bool result)
    {
        if (lhs == null || rhs == null)
        {
            Log.Error("The evaluator has been provided with nulls.");
            result = false;
            return false;
        }

        return TryEvaluateComparisons(lhs.ToString().Trim(), rhs.ToString().Trim(), comparisonOperator, out result);
    }

    private static bool TryEvaluateComparisons(string lhs, string rhs, string comparisonOperator, out bool result)
    {
        if (string.IsNullOrWhiteSpace(lhs) || string.IsNullOrWhiteSpace(rhs))
        {
            Log.Error("Cannot have empty expression compared.");
            result = false;
            return false;
        }

        // The validation placeholder is checked before any type test, so it can be compared
        // against a string, a number or a boolean.
        if (IsValidateValue(lhs) || IsValidateValue(rhs))
        {
            return TryEvaluateComparisonValidate(lhs, rhs, comparisonOperator, out result);
        }

        if (IsBoolean(lhs) && IsBoolean(rhs))
        {
            return TryEvaluateComparisonBoolean(lhs, rhs, comparisonOperator, out result);
        }

        if (IsString(lhs) && IsString(rhs))
        {
            return TryEvaluateComparisonString(lhs, rhs, comparisonOperator, out result);
        }

        // Checked last, so 'true'-style quoted strings and booleans never reach double parsing.
        // double.Parse uses the current culture, the same as IsDouble.
        if (IsDouble(lhs) && IsDouble(rhs))
        {
            return TryEvaluateComparisonDouble(lhs, rhs, comparisonOperator, out result);
        }

        Log.Warning(
            "Cannot compare different datatypes: {Lhs} {ComparisonOperator} {Rhs}.",
            lhs,
            comparisonOperator,
            rhs);
        result = false;
        return false;
    }

    private static bool TryEvaluateComparisonString(string lhs, string rhs, string comparisonOperator, out bool result)
    {
        switch (comparisonOperator)
        {
            case "==":
                result = lhs == rhs;
                return true;
            case "!=":
                result = lhs != rhs;
                return true;
            default:
                Log.Error("Comparison operator {ComparisonOperator} is not supported for strings.", comparisonOperator);
                result = false;
                return false;
        }
    }

    private static bool TryEvaluateComparisonDouble(string lhs, string rhs, string comparisonOperator, out bool result)
    {
        switch (comparisonOperator)
        {
            case "<":
                result = (double.Parse(lhs) < double.Parse(rhs));
                return true;
            case "<=":
                result = (double.Parse(lhs) <= double.Parse(rhs));
                return true;
            case ">":
                result = (double.Parse(lhs) > double.Parse(rhs));
                return true;
            case ">=":
                result = (double.Parse(lhs) >= double.Parse(rhs));
                return true;
            case "==":
                result = (double.Parse(lhs) == double.Parse(rhs));
                return true;
            case "!=":
                result = !(double.Parse(lhs) == double.Parse(rhs));
                return true;
            default:
                Log.Error("Comparison operator {ComparisonOperator} is not supported for doubles.", comparisonOperator);
                result = false;
                return false;
        }
    }

    private static bool TryEvaluateComparisonBoolean(string lhs, string rhs, string comparisonOperator, out bool result)
    {
        bool evaluation;
        switch (comparisonOperator)
        {
            case "==":
                evaluation = TryEvaluateBoolean(lhs, out bool parsedLhs);
                // Both sides are parsed even if the left fails; the result counts only when both
                // are valid booleans.
                evaluation = TryEvaluateBoolean(rhs, out bool parsedRhs) && evaluation;
                result = parsedLhs == parsedRhs;
                return evaluation;
            case "!=":
                evaluation = TryEvaluateBoolean(lhs, out parsedLhs);
                evaluation = TryEvaluateBoolean(rhs, out parsedRhs) && evaluation;
                result = parsedLhs != parsedRhs;
                return evaluation;
            default:
                Log.Error("Comparison operator {ComparisonOperator} is not supported for booleans.", comparisonOperator);
                result = false;
                return false;
        }
    }

    /// <summary>
    /// The placeholder is swapped for a sample string, then 0, then false, until one gives a
    /// comparison of compatible types. Only one side's placeholders are replaced, the side chosen
    /// by whether the left side is a placeholder.
    /// </summary>
    private static bool TryEvaluateComparisonValidate(string lhs, string rhs, string comparisonOperator, out bool result)
    {
        bool lhsIsValidate = IsValidateValue(lhs);

        // Try to parse it as a string.
        if (TryEvaluateComparisons(
                lhsIsValidate ? lhs.Replace(DefaultValidateValue, DefaultValidateString) : lhs,
                lhsIsValidate ? rhs : rhs.Replace(DefaultValidateValue, DefaultValidateString),
                comparisonOperator,
                out result))
        {
            return true;
        }

        // Try parsing the validate as a double
        if (TryEvaluateComparisons(
                lhsIsValidate ? lhs.Replace(DefaultValidateValue, DefaultValidateNumber) : lhs,
                lhsIsValidate ? rhs : rhs.Replace(DefaultValidateValue, DefaultValidateNumber),
                comparisonOperator,
                out result))
        {
            return true;
        }

        // Try parsing the validate as a boolean
        if (TryEvaluateComparisons(
                lhsIsValidate ? lhs.Replace(DefaultValidateValue, DefaultValidateBoolean) : lhs,
                lhsIsValidate ? rhs : rhs.Replace(DefaultValidateValue, DefaultValidateBoolean),
                comparisonOperator,
                out result))
        {
            return true;
        }

        return false;
    }

    private static bool TryEvaluateBoolean(DynamicArraySegment<char> expression, out bool result)
    {
        if (expression == null)
        {
            result = false;
            return false;
        }

        return TryEvaluateBoolean(expression.ToString().Trim(), out result);
    }

    private static bool TryEvaluateBoolean(string expression, out bool result)
    {
        if (expression is "true" or "True")
        {
            result = true;
            return true;
        }

        // The placeholder itself counts as a valid boolean false, so a bare reference validates
        // alone.
        if (expression is DefaultValidateBoolean or "False" or DefaultValidateValue)
        {
            result = false;
            return true;
        }

        result = false;
        return false;
    }

    private static bool IsString(string expression)
    {
        // Callers guarantee a non-empty string: empty or whitespace operands are rejected earlier,
        // and TryEvaluateBoolean never calls this.
        return expression[0] == StringCharacter && expression[^1] == StringCharacter;
    }

    private static bool IsDouble(string expression)
    {
        return double.TryParse(expression, out _);
    }

    private static bool IsBoolean(string expression)
    {
        return expression is "true" or DefaultValidateBoolean or "True" or "False";
    }

    private static bool IsValidateValue(string expression)
    {
        // Also matches any operand that contains the placeholder, such as a reference embedded in
        // other text.
        return expression == DefaultValidateValue || (IsString(DefaultValidateValue) && expression.Contains(DefaultValidateValue));
    }
}
